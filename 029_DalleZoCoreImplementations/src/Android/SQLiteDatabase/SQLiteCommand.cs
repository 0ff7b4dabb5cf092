/*
 * Adapts a SQLite command to the shared IDbCommand. Text, preparation and execution pass straight
 * to the inner command, parameters are wrapped once at construction, and query results come back
 * wrapped in a SQLiteDataReader.
 */
namespace DalleZo.Core.Implementations.Android.SQLiteDatabase
{
    using DalleZo.Core.Interfaces.Database;

    public class SQLiteCommand : IDbCommand
    {
        private readonly Ixritec.SQLite.SQLiteCommand _command;

        public SQLiteCommand(SQLiteConnection connection, Ixritec.SQLite.SQLiteCommand command)
        {
            Connection = connection;
            _command = command;
            Parameters = new SQLiteParameterCollection(command.Parameters);
        }

        /// <summary>
        /// The wrapping connection that created this command, not the inner SQLite connection.
        /// </summary>
        public IDbConnection Connection { get; private set; }

        public string CommandText
        {
            get { return _command.CommandText; }
            set { _command.CommandText = value; }
        }

        public IDbParameterCollection Parameters { get; private set; }

        public bool IsPrepared
        {
            get { return _command.IsPrepared; }
        }

        public void Prepare()
        {
            _command.Prepare();
        }

        public void ExecuteNonQuery()
        {
            _command.ExecuteNonQuery();
        }

        public IDbDataReader ExecuteQuery()
        {
            // Each call wraps a new reader around the inner query result.
            return new SQLiteDataReader(_command.ExecuteQuery());
        }

        /// <summary>
        /// Releases the inner command as well.
        /// </summary>
        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
