/*
 * Opens a connection through the injected factory, reads all sync definition names in sequence
 * order, and splits them into the first one and the rest. The connection is disposed when the read
 * finishes, and an empty table raises an exception.
 */
using System;
using System.Linq;
using Ixritec.Sync.Client.Core.ClientDatabase;

namespace Ixritec.Sync.Client.Core.SyncDefinitionsGetting
{
    public class SyncDefinitionGeter : ISyncDefinitionGeter
    {
        private readonly IDatabaseConnectionFactory _databaseConnectionFactory;

        public SyncDefinitionGeter(IDatabaseConnectionFactory databaseConnectionFactory)
        {
            _databaseConnectionFactory = databaseConnectionFactory;
        }

        public SyncDefinitions GetSyncDefinition(string connectionString, string key)
        {
            SyncDefinitions results;

            using (var dbConnection = _databaseConnectionFactory.Create(connectionString, key))
            {
                var allSyncDefinitions = dbConnection.GetColumnValues<string>(Statement.SelectSyncDefinitions).ToArray();
                if (allSyncDefinitions.Any())
                {
                    // For example, ["A","B","C"] gives Default "A" and Custom ["B","C"]. A single
                    // row gives an empty Custom array.
                    results = new SyncDefinitions()
                    {
                        Default = allSyncDefinitions[0],
                        Custom = allSyncDefinitions.Skip(1).ToArray()
                    };
                }
                else
                    throw new Exception("Missing sync definition in database!");
            }

            return results;
        }
    }

    /// <summary>
    /// Holds the default sync definition and any others that follow it in sequence order.
    /// </summary>
    public class SyncDefinitions
    {
        public string Default { get; set; }
        public string[] Custom { get; set; }
    }
}
