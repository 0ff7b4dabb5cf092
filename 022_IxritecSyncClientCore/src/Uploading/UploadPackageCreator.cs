/*
 * Creates one upload package from the client database and clears the uploaded changes only when
 * the package is valid. The package is built in the temporary folder under a new id, filled with
 * table data and then checked for a GZip header. A valid package is copied to the package folder.
 * After that, the upload tables are emptied and the change flags are reset in one transaction. The
 * temporary file is deleted whether or not these steps succeed.
 */
using System;
using DalleZo.Core.Interfaces.IO;
using Ixritec.Sync.Client.Core.Uploading.FileWriting;
using Ixritec.Sync.Client.Core.Uploading.PackageCreating;
using Ixritec.Sync.Client.Core.Uploading.UploadTablesCleaning;
using Ixritec.Sync.Client.Core.ClientDatabase.Transaction;
using Ixritec.Sync.Client.Core.Logging;
using Ixritec.Sync.Contract;
using Ixritec.Sync.DataCommon.Database;

namespace Ixritec.Sync.Client.Core.Uploading
{
	public class UploadPackageCreator : IUploadPackageCreator
	{
		private readonly IUploadPackageFactory uploadPackageFactory;
		private readonly ITransactionCommandsExecutor transactionCommandsExecutor;
		private readonly IUploadFileWriter uploadFileWriter;
		private readonly IUploadTablesCleaner uploadTablesCleaner;

		public UploadPackageCreator(IUploadPackageFactory uploadPackageFactory, IUploadFileWriter uploadFileWriter,
			ITransactionCommandsExecutor transactionCommandsExecutor, IUploadTablesCleaner uploadTablesCleaner)
		{
			this.uploadPackageFactory = uploadPackageFactory;
			this.uploadFileWriter = uploadFileWriter;
			this.transactionCommandsExecutor = transactionCommandsExecutor;
			this.uploadTablesCleaner = uploadTablesCleaner;
		}

		public void Create(IFolder packageFolder, IFolder tempFolder, IDatabaseConnection databaseConnection,
			SyncMode syncMode, object packageFolderSyncKey)
		{
            var packageId = Guid.NewGuid();

            ClientLogger.LogNotice("Create upload package id: {0} started.", packageId);
            using (var uploadPackage = uploadPackageFactory.Create(packageFolder, tempFolder, syncMode, packageId))
			{
			    try
			    {
			        ClientLogger.LogNotice("Processing tables started.");
			        uploadFileWriter.Write(uploadPackage, databaseConnection, packageId);
                    ClientLogger.LogNotice("Processing tables finished.");

                    // The check closes the writer, so the file is complete before it is copied.
                    if (uploadPackage.IsGZipHeader())
			        {
			            uploadPackage.CopyTo(packageFolder);
			            // Cleaning follows the copy, so upload table rows are removed only once
			            // the package is in the package folder. If cleaning fails, it is rolled
			            // back and the exception propagates.
			            ClientLogger.LogNotice("Cleaning tables started.");
			            var transactionCommands = uploadTablesCleaner.GetTransactionCommands(databaseConnection);
			            transactionCommandsExecutor.Execute(databaseConnection, transactionCommands);
			            ClientLogger.LogNotice("Cleaning tables finished.");
			        }
			        else
			        {
                        ClientLogger.LogNotice("Upload package is corrupted.");
			        }
			    }
			    finally
			    {
			        // Removes only the temporary file; the copy in the package folder stays.
			        uploadPackage.Delete();
			    }
			}
            ClientLogger.LogNotice("Create upload package id: {0} finished.", packageId);
        }
	}
}
