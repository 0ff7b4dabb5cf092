/*
 * Lets the base DbDataAdapter fill data sets by giving it a SqliteCommand as its select command.
 * The constructor that takes a string builds a new connection from that connection string for the
 * command.
 */
using System.Data.Common;

namespace DalleZo.Core.Implementations.SQLitePrinting
{
    /// <summary>
    /// Fills data sets from a SqliteCommand select.
    /// </summary>
    public class SqliteDataAdapter : DbDataAdapter
    {
        public SqliteDataAdapter()
        {
        }

        public SqliteDataAdapter(string commandText, SqliteConnection connection)
        {
            SelectCommand = new SqliteCommand(commandText, connection);
        }

        public SqliteDataAdapter(string commandText, string connectionString)
            : this(commandText, new SqliteConnection(connectionString))
        {
        }
    }
}
