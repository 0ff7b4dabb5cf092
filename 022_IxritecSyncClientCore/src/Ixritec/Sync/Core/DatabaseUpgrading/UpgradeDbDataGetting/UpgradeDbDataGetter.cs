/*
 * Reads the per-definition versions from the client database's DatabaseInfo table and maps each
 * row to an UpgradeDefinition. One overload returns every row; the other matches the rows against
 * the names in a SyncDefinitions object to pick one default entry and any custom entries, ignoring
 * case. Both overloads open a fresh connection per call and close it before returning.
 */
namespace Ixritec.Sync.Core.DatabaseUpgrading.UpgradeDbDataGetting
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Ixritec.Sync.Client.Core.ClientDatabase;
    using Ixritec.Sync.Client.Core.SyncDefinitionsGetting;
    using Ixritec.Sync.Contract;
    using Ixritec.Sync.DataCommon.Database;

    public class UpgradeDbDataGetter : IUpgradeDbDataGetter
    {
        #region Constants

        /// <summary>
        /// Column order matters: ToUpgradeDefinition reads the fields by position 0, 1 and 2.
        /// </summary>
        public const string SelectDbVersions = @"
                                    SELECT DI_SyncDefinition, DI_Version,  DI_BugfixVersion
                                    FROM DatabaseInfo";

        #endregion Constants

        #region Fields

        private readonly IDatabaseConnectionFactory _databaseConnectionFactory;

        #endregion Fields

        #region Constructor

        public UpgradeDbDataGetter(IDatabaseConnectionFactory databaseConnectionFactory)
        {
            _databaseConnectionFactory = databaseConnectionFactory;
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Returns every row unfiltered; UpgradeDatabase turns them into a dictionary keyed by sync
        /// definition.
        /// </summary>
        public IEnumerable<UpgradeDefinition> GetUpgradeDbData(string connectionString, string key)
        {
            return GetUpgradeDefinitionsFromDb(connectionString, key);
        }

        /// <summary>
        /// Throws when the table is empty; custom names without a stored row are left out.
        /// </summary>
        public UpgradeDbData GetUpgradeDbData(string connectionString, string key, SyncDefinitions syncDefinitions)
        {
            var upgradeDefinitions = GetUpgradeDefinitionsFromDb(connectionString, key);
            var defaultUpgradeDefinition = GetDefaultUpgradeDefinition(syncDefinitions, upgradeDefinitions);

            var customUpgradeDefinitions = GetCustomUpgradeDefinitions(syncDefinitions, upgradeDefinitions);

            return new UpgradeDbData()
                                    {
                                        DefaultUpgradeDefinition = defaultUpgradeDefinition,
                                        CustomUpgradeDefinitions = customUpgradeDefinitions
                                    };
        }

        /// <summary>
        /// Materializes the rows with ToList before the connection is disposed.
        /// </summary>
        private List<UpgradeDefinition> GetUpgradeDefinitionsFromDb(string connectionString, string key)
        {
            List<UpgradeDefinition> upgradeDefinitions;
            using (var databaseConnection = _databaseConnectionFactory.Create(connectionString, key))
            {
                upgradeDefinitions = databaseConnection.ExecuteQuery(
                    SelectDbVersions, 
                    new DatabaseField[]{},
                    ToUpgradeDefinition).ToList();
            }

            return upgradeDefinitions;
        }

        /// <summary>
        /// The casts throw InvalidCastException when a field value is not exactly a string or a
        /// boxed int, for example a database null.
        /// </summary>
        private UpgradeDefinition ToUpgradeDefinition(IDatabaseRow databaseRow)
        {
            return new UpgradeDefinition
                              {
                                  SyncDefinition = (string)databaseRow.GetFieldValue(0),
                                  FeDbVersion = (int)databaseRow.GetFieldValue(1),
                                  BugFixVersion = (int)databaseRow.GetFieldValue(2)
                              };
        }

        /// <summary>
        /// Uses the row whose name equals syncDefinitions.Default ignoring case; if none matches,
        /// the first row stands in, and only an empty table throws.
        /// </summary>
        private static UpgradeDefinition GetDefaultUpgradeDefinition(
            SyncDefinitions syncDefinitions,
            List<UpgradeDefinition> upgradeDefinitions)
        {
            var defaultUpgradeDefinition =
                upgradeDefinitions.FirstOrDefault(
                    x => x.SyncDefinition.Equals(syncDefinitions.Default, StringComparison.InvariantCultureIgnoreCase));
            if (defaultUpgradeDefinition == null)
            {
                defaultUpgradeDefinition = upgradeDefinitions.FirstOrDefault();
            }

            if (defaultUpgradeDefinition == null)
            {
                throw new Exception("Missing default SyncDefinition record in _dbinfo table");
            }

            return defaultUpgradeDefinition;
        }

        /// <summary>
        /// Keeps the order of syncDefinitions.Custom; a name listed twice adds its row twice, and a
        /// name with no row is dropped.
        /// </summary>
        private static List<UpgradeDefinition> GetCustomUpgradeDefinitions(
            SyncDefinitions syncDefinitions,
            List<UpgradeDefinition> upgradeDefinitions)
        {
            var customUpgradeDefinitions = new List<UpgradeDefinition>();
            foreach (var customSyncDefinition in syncDefinitions.Custom)
            {
                var customUpgradeDefinition =
                    upgradeDefinitions.FirstOrDefault(
                        x =>
                        x.SyncDefinition.Equals(
                            customSyncDefinition,
                            StringComparison.InvariantCultureIgnoreCase));
                if (customUpgradeDefinition != null)
                {
                    customUpgradeDefinitions.Add(customUpgradeDefinition);
                }
            }

            return customUpgradeDefinitions;
        }
        #endregion Methods
    }
}
