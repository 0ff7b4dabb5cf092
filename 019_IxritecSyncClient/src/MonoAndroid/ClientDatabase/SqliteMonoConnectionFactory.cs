/*
 * Creates each database connection as a SQLiteDatabaseConnection around a new Ixritec.SQLite
 * connection, passing the key to the wrapper and the connection string to the inner connection.
 */
using Ixritec.Sync.Client.Core.ClientDatabase;
using Ixritec.Sync.CommonImplementations.SQLiteDatabase;
using Ixritec.Sync.DataCommon.Database;
using Ixritec.SQLite;

namespace Ixritec.Sync.Client.MonoAndroid.ClientDatabase
{
    public class SqliteMonoConnectionFactory : IDatabaseConnectionFactory
    {
        /// <summary>
        /// Set once in the constructor, so every connection from this factory gets the same folder.
        /// </summary>
        private readonly string _tempFolderPath;

        public SqliteMonoConnectionFactory(string tempFolderPath)
        {
            _tempFolderPath = tempFolderPath;
        }

        public IDatabaseConnection Create(string connectionString, string key)
        {
            return new SQLiteDatabaseConnection(new Ixritec.SQLite.SQLiteConnection(connectionString, _tempFolderPath), key);
        }
    }
}
