namespace DalleZo.Core.Implementations.Android.SQLiteDatabase
{
    using DalleZo.Core.Interfaces.Database;

    /// <summary>
    /// Adapts the SQLite connection to the shared IDbConnection. The connection string is the
    /// database file path; no temp folder is needed on Android.
    /// </summary>
    public class SQLiteConnection : IDbConnection
    {
        private readonly Ixritec.SQLite.SQLiteConnection _connection;

        public SQLiteConnection(string connectionString)
        {
            _connection = new Ixritec.SQLite.SQLiteConnection(connectionString, null);
        }

        public void Open()
        {
            _connection.Open();
        }

        public IDbTransaction BeginTransaction()
        {
            return new SQLiteTransaction(this, _connection.BeginTransaction());
        }

        public IDbCommand CreateCommand()
        {
            return new SQLiteCommand(this, _connection.CreateCommand());
        }

        /// <summary>
        /// The destination must be another connection of this type.
        /// </summary>
        public void Backup(IDbConnection connection, string destinationName, string sourceName, int numberOfPages)
        {
            _connection.Backup(((SQLiteConnection)connection)._connection, destinationName, sourceName, numberOfPages);
        }

        public void Key(string key)
        {
            _connection.Key(key);
        }

        public void Rekey(string newKey)
        {
            _connection.Rekey(newKey);
        }

        public void Dispose()
        {
            _connection.Dispose();
        }
    }
}
