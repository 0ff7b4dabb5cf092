/*
 * Contract for fetching database upgrade scripts from the server into a folder and later applying
 * one of them to the client database, raising events before and after applying.
 */
namespace Ixritec.Sync.Core.DatabaseUpgrading
{
    using System;

    using Ixritec.Sync.Client.Core;
    using Ixritec.Sync.Core.DatabaseUpgrading.UpgradeDbDataGetting;

    using DalleZo.Core.Interfaces.IO;

    public interface IDatabaseUpgrader
    {
        #region Events

        event EventHandler DatabaseUpgrading;

        event EventHandler DatabaseUpgraded;

        #endregion Events

        #region Methods

        /// <summary>
        /// The key object is locked while the scripts folder is listed and the script is deleted.
        /// </summary>
        void UpgradeDatabase(
            IFolder upgradeScriptsFolder,
            string connectionString,
            string key,
            object upgradeScriptsFolderSyncKey);


        /// <summary>
        /// The key object is locked while the downloaded script is copied into the scripts folder.
        /// </summary>
        void DownloadScripts(
            SyncInfo syncInfo,
            Guid sessionId,
            IFolder upgradeScriptsFolder,
            IFolder tempFolder,
            object scriptsFolderSyncKey,
            UpgradeDbData upgradeDbData);

        #endregion Methods
    }
}
