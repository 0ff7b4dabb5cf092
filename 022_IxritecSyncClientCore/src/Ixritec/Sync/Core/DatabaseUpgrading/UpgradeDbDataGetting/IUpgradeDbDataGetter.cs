/*
 * Reads the stored version rows, either as a flat list or split into a default and custom
 * definitions.
 */
namespace Ixritec.Sync.Core.DatabaseUpgrading.UpgradeDbDataGetting
{
    using System.Collections.Generic;

    using Ixritec.Sync.Client.Core.SyncDefinitionsGetting;
    using Ixritec.Sync.Contract;

    public interface IUpgradeDbDataGetter
    {
        IEnumerable<UpgradeDefinition> GetUpgradeDbData(string connectionString, string key);

        /// <summary>
        /// Selects the default and custom entries named by syncDefinitions.
        /// </summary>
        UpgradeDbData GetUpgradeDbData(string connectionString, string key, SyncDefinitions syncDefinitions);
    }
}
