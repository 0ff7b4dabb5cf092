/*
 * Two overloads work from a connection string and key: one returns a sequence of
 * UpgradeDefinition, and the other, also given SyncDefinitions, returns a single UpgradeDbData.
 */
using System.Collections.Generic;
using Ixritec.Sync.Client.Core.SyncDefinitionsGetting;
using Ixritec.Sync.Contract;
using Ixritec.Sync.DataCommon.Database;

namespace Ixritec.Sync.Core.DatabaseUpgrading.UpgradeDbDataGetting
{
    public interface IUpgradeDbDataGetter
    {
        IEnumerable<UpgradeDefinition> GetUpgradeDbData(string connectionString, string key);
        UpgradeDbData GetUpgradeDbData(string connectionString, string key, SyncDefinitions syncDefinitions);
    }
}
