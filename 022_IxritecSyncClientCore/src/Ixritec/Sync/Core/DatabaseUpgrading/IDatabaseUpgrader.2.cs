/*
 * Database upgrade contract in two calls. DownloadScripts takes SyncInfo, a session id, the
 * scripts and temp folders, a sync key object and UpgradeDbData. UpgradeDatabase takes the scripts
 * folder, a connection string and key, and a sync key object. Events mark the start and end of
 * upgrading.
 */
using System;
using DalleZo.Core.Interfaces.IO;
using Ixritec.Sync.Client.Core;
using Ixritec.Sync.Core.DatabaseUpgrading.UpgradeDbDataGetting;

namespace Ixritec.Sync.Core.DatabaseUpgrading
{
    public interface IDatabaseUpgrader
    {
        event EventHandler DatabaseUpgrading;
        event EventHandler DatabaseUpgraded;
        void DownloadScripts(SyncInfo syncInfo, Guid sessionId, IFolder upgradeScriptsFolder, IFolder tempFolder, object scriptsFolderSyncKey, UpgradeDbData upgradeDbData);
        void UpgradeDatabase(IFolder upgradeScriptsFolder, string connectionString, string key, object upgradeScriptsFolderSyncKey);
    }
}
