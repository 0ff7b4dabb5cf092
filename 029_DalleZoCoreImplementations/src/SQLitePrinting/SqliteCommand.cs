/*
 * Holds SQL text, a connection and a parameter list, and runs them by handing itself to a new
 * SqliteDataReader. That reader prepares and steps each statement of the text in turn and calls
 * back into BindParameters for each one. ExecuteNonQuery and ExecuteScalar are both built on the
 * reader: the first drains every result to total the changes, and the second reads one value from
 * the first result set. The connection must be open before any execute call, and statements are
 * prepared only when the reader reaches them.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using SQLitePCL;

namespace DalleZo.Core.Implementations.SQLitePrinting
{
    /// <summary>
    /// A SQL text of one or more statements run on a SqliteConnection.
    /// </summary>
    public class SqliteCommand : DbCommand
    {
        /// <summary>
        /// One collection for the command's whole life: Parameters and the base-class
        /// DbParameterCollection return this same instance, and every statement in the text is
        /// bound from it.
        /// </summary>
        private readonly SqliteParameterCollection _parameters = new SqliteParameterCollection();

        public SqliteCommand()
        {
        }

        public SqliteCommand(string commandText, SqliteConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public override string CommandText { get; set; }

        public override int CommandTimeout { get; set; }

        public override CommandType CommandType { get; set; } = CommandType.Text;

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        /// <summary>
        /// Hides the base Connection with the concrete type. DbConnection below maps onto this same
        /// property, so setting either sets both, and its setter throws InvalidCastException for a
        /// connection of another type.
        /// </summary>
        public new SqliteConnection Connection { get; set; }

        protected override DbConnection DbConnection
        {
            get { return Connection; }
            set { Connection = (SqliteConnection)value; }
        }

        public new SqliteParameterCollection Parameters
        {
            get { return _parameters; }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return _parameters; }
        }

        protected override DbTransaction DbTransaction { get; set; }

        public override void Cancel()
        {
            // Asks SQLite to interrupt whatever is running on the connection's handle; a statement
            // stopped this way fails its step, which the reader reports as a SqliteException.
            raw.sqlite3_interrupt(Connection.Handle);
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return new SqliteParameter();
        }

        public override int ExecuteNonQuery()
        {
            using (var reader = ExecuteReader())
            {
                // The reader's constructor already ran the statements before the first result set;
                // looping NextResult until false runs the rest. RecordsAffected then holds the sum
                // of changes over all statements without columns, or -1 if none ran. For example,
                // an UPDATE changing 3 rows and then a DELETE removing 2 gives 5.
                while (reader.NextResult())
                {
                }
                return reader.RecordsAffected;
            }
        }

        public override object ExecuteScalar()
        {
            using (var reader = ExecuteReader())
            {
                // Returns only the first column of the first row of the first result set. It
                // returns null when that result set has no rows or the text yields no result set,
                // and DBNull.Value when the column holds SQL NULL.
                return reader.Read() ? reader.GetValue(0) : null;
            }
        }

        public new SqliteDataReader ExecuteReader()
        {
            return ExecuteReader(CommandBehavior.Default);
        }

        public new SqliteDataReader ExecuteReader(CommandBehavior behavior)
        {
            // The reader starts preparing and running statements in its constructor, so the open
            // check has to come first.
            if (Connection == null || Connection.State != ConnectionState.Open)
            {
                throw new InvalidOperationException("The connection is not open.");
            }
            return new SqliteDataReader(this, behavior);
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return ExecuteReader(behavior);
        }

        /// <summary>
        /// Binds the parameters to one prepared statement: named ones by their name with or without
        /// the prefix, unnamed ones by their position.
        /// </summary>
        internal void BindParameters(sqlite3_stmt stmt)
        {
            // Unnamed parameters take SQLite's 1-based indexes in list order, counted only among
            // unnamed ones. With [unnamed, "@a", unnamed], the two unnamed ones bind to 1 and 2
            // whatever index "@a" has.
            var position = 1;
            foreach (SqliteParameter parameter in _parameters)
            {
                int index;
                if (string.IsNullOrEmpty(parameter.ParameterName))
                {
                    index = position++;
                }
                else if ("@:$".IndexOf(parameter.ParameterName[0]) >= 0)
                {
                    // A name already carrying one of SQLite's prefixes is looked up as is.
                    index = raw.sqlite3_bind_parameter_index(stmt, parameter.ParameterName);
                }
                else
                {
                    // A bare name is tried with "@", then ":", then "$".
                    // sqlite3_bind_parameter_index returns 0 when the statement has no such
                    // parameter, which triggers the next try.
                    index = raw.sqlite3_bind_parameter_index(stmt, "@" + parameter.ParameterName);
                    if (index == 0)
                    {
                        index = raw.sqlite3_bind_parameter_index(stmt, ":" + parameter.ParameterName);
                    }
                    if (index == 0)
                    {
                        index = raw.sqlite3_bind_parameter_index(stmt, "$" + parameter.ParameterName);
                    }
                }
                // The same collection is bound into every statement of a multi-statement text, so
                // a parameter the current statement lacks (index 0) is skipped rather than treated
                // as an error.
                if (index > 0 && index <= raw.sqlite3_bind_parameter_count(stmt))
                {
                    Bind(stmt, index, parameter.Value);
                }
            }
        }

        /// <summary>
        /// Picks the SQLite storage class from the runtime type, and the order of the checks
        /// matters. String and bool are IConvertible and decimal converts to Int64, so each must be
        /// caught before the integer branch. The outcomes are: null and DBNull as NULL, strings as
        /// text, byte arrays as blobs, bool as 0 or 1, floating and decimal as double, and DateTime
        /// as invariant text with up to seven fraction digits (trailing zeros dropped). Other
        /// IConvertible values except char become 64-bit integers, and anything else becomes its
        /// invariant string.
        /// </summary>
        private static void Bind(sqlite3_stmt stmt, int index, object value)
        {
            if (value == null || value is DBNull)
            {
                raw.sqlite3_bind_null(stmt, index);
            }
            else if (value is string)
            {
                raw.sqlite3_bind_text(stmt, index, (string)value);
            }
            else if (value is byte[])
            {
                raw.sqlite3_bind_blob(stmt, index, (byte[])value);
            }
            else if (value is bool)
            {
                raw.sqlite3_bind_int64(stmt, index, (bool)value ? 1 : 0);
            }
            else if (value is double || value is float || value is decimal)
            {
                raw.sqlite3_bind_double(stmt, index, Convert.ToDouble(value, CultureInfo.InvariantCulture));
            }
            else if (value is DateTime)
            {
                raw.sqlite3_bind_text(stmt, index, ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture));
            }
            else if (value is IConvertible && !(value is char))
            {
                // Integral types land here; an enum converts to its underlying number, and a ulong
                // above long.MaxValue makes Convert.ToInt64 throw OverflowException.
                raw.sqlite3_bind_int64(stmt, index, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            else
            {
                raw.sqlite3_bind_text(stmt, index, Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }
    }
}
