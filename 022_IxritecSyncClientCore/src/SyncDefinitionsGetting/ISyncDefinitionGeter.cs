/*
 * Contract returning the SyncDefinitions for the database named by a connection string and a key.
 */
namespace Ixritec.Sync.Client.Core.SyncDefinitionsGetting
{
    public interface ISyncDefinitionGeter
    {
        SyncDefinitions GetSyncDefinition(string connectionString, string key);
    }
}
