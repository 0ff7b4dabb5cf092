/*
 * Contract for creating a database connection from a connection string and a key.
 */
using Ixritec.Sync.DataCommon.Database;

namespace Ixritec.Sync.Client.Core.ClientDatabase
{
    public interface IDatabaseConnectionFactory
    {
        IDatabaseConnection Create(string connectionString, string key);
    }
}
