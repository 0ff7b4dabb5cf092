/*
 * Applies one downloaded package file to the client database per call and then removes it. Under
 * the download folder lock it picks a package, reads the user id and sync mode back from the file
 * name, and executes a lazy command sequence wrapped between inserting and deleting the
 * sync-in-progress flag. Once the package is applied it is deleted, and the download folder is
 * removed when it is empty or after a full sync. A full sync also removes the upload and
 * upgrade-scripts folders under their own locks.
 */
using Ixritec.Sync.Client.Core.ClientDatabase.Transaction;
using DalleZo.Core.Interfaces.IO;
using Ixritec.Sync.Client.Core.Downloading.EventsGetting;
using Ixritec.Sync.Client.Core.Logging;
using Ixritec.Sync.Client.Core.SyncInProgressTransactionCommands;
using Ixritec.Sync.Contract;
using Ixritec.Sync.DataCommon.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Ixritec.Sync.Client.Core.Downloading.PackageProcessing
{
    public class DownloadPackageProcessor : IDownloadPackageProcessor
    {
        private readonly IDownloadEventsGetter downloadEventsGetter;
        private readonly ITransactionCommandsExecutor transactionCommandsExecutor;


        public DownloadPackageProcessor(IDownloadEventsGetter downloadEventsGetter, ITransactionCommandsExecutor transactionCommandsExecutor)
        {
            this.downloadEventsGetter = downloadEventsGetter;
            this.transactionCommandsExecutor = transactionCommandsExecutor;
        }

        public void Process(IFolder downloadPackageFolder, IFolder uploadPackageFolder, IFolder upgradeScriptsFolder, IDatabaseConnection databaseConnection, object downloadPackageFolderSyncKey, 
            object uploadPackageFolderSyncKey, object upgradeScriptsSyncKey, string defaultSyncDefinition, bool isFullSync)
        {
            ClientLogger.LogNotice("Processing download data started.");

            IFile downloadPackage = null;

            // Full sync only takes names containing the Full mode; other syncs take every
            // other package.
            lock (downloadPackageFolderSyncKey)
            {
                // Only .xml files are listed, so packages still under their .tmp name while being
                // copied in are not picked up.
                var files = downloadPackageFolder.GetFilesAsync(CancellationToken.None, ".xml").Result;

                var exisingPackages = isFullSync ?
                    files.Where(x => x.Name.Contains(SyncMode.Full.ToString())).OrderByDescending(x => x.DateCreated).ToList() :
                    files.Where(x => !x.Name.Contains(SyncMode.Full.ToString())).OrderBy(x => x.DateCreated).ToList();
                // More than one matching package is only logged; processing continues with the
                // first one.
                if (exisingPackages.Count > 1)
                {
                    var packages = exisingPackages.Select(x => x.Name);
                    ClientLogger.LogNotice("!Exist more than one download package: {0}", string.Join(",", packages));
                }

                // One package is applied per call: the newest full package, or the oldest other
                // package, so the others stay in the folder for the next calls in turn.
                downloadPackage = exisingPackages.FirstOrDefault();
            }

            // With no matching package nothing is changed, and only the start and finish notices
            // are logged.
            if (downloadPackage != null)
            {
                lock (downloadPackageFolderSyncKey)
                {
                    SyncMode syncMode;
                    // Relies on the userId_mode_stamp.xml layout written by Downloader: for
                    // u1_Full_<stamp>.xml, paths[0] is u1 and paths[1] is Full. Enum.Parse throws
                    // if the second part is not a SyncMode name.
                    var paths = downloadPackage.Name.Split('_');
                    var userId = paths[0];
                    syncMode = (SyncMode) Enum.Parse(typeof(SyncMode), paths[1]);
                    ClientLogger.LogNotice("Processing download package {0} started.", downloadPackage.Name);
                    var transactionCommands = GetAllCommands(userId, syncMode, downloadPackage, databaseConnection, defaultSyncDefinition);
                    // Execute consumes the lazy sequence, so the package file is read while this
                    // lock is held. If it throws, the package is not deleted, its folder stays,
                    // and the exception leaves Process.
                    this.transactionCommandsExecutor.Execute(databaseConnection, transactionCommands);
                    ClientLogger.LogNotice("Processing download package {0} finished.", downloadPackage.Name);
                    ClientLogger.LogNotice("Processing download package {0} removed.", downloadPackage.Name);
                    downloadPackage.DeleteAsync().Wait();
                    // For a normal sync the folder is kept while other .xml packages remain for
                    // later calls; a full sync removes it regardless.
                    if (isFullSync || !downloadPackageFolder.GetFilesAsync(CancellationToken.None, ".xml").Result.Any())
                    {
                        downloadPackageFolder.DeleteAsync().Wait();
                    }
                }
                
                if (isFullSync)
                {
                    lock (uploadPackageFolderSyncKey)
                    {
                        uploadPackageFolder.DeleteAsync().Wait();
                    }

                    lock (upgradeScriptsSyncKey)
                    {
                        // The upgrade scripts folder may be null, in which case nothing is
                        // deleted.
                        upgradeScriptsFolder?.DeleteAsync().Wait();
                    }
                }
            }

            ClientLogger.LogNotice("Processing download data finished.");
        }

        /// <summary>
        /// Execution order is flag insert, begin events, data rows, end events, flag delete. The
        /// flag delete is reached only if the executor enumerates the sequence to its end.
        /// </summary>
        private IEnumerable<ITransactionCommand> GetAllCommands(string userId, SyncMode syncMode, IFile downloadPackage, IDatabaseConnection databaseConnection, string defaultSyncDefinition)
        {
            yield return new InsertSyncInProgressFlagCommand();

            var dataCommands = this.downloadEventsGetter.Get(userId, syncMode, downloadPackage, databaseConnection, defaultSyncDefinition);
            foreach (var command in dataCommands)
            {
                yield return command;
            }

            yield return new DeleteSyncInProgressFlagCommand();
        }
    }
}
