/*
 * Prepares SQL text on a connection, binds the parameter collection, then either steps the
 * statement to completion or passes it to a data reader. Parameter slots are assigned only during
 * Prepare, and binding needs them. So both execute methods prepare again whenever there is no
 * handle or CommandText differs from the text last prepared. The statement handle and the
 * parameter indexes are the state these methods share.
 */
using System;
using System.Collections.Generic;
using Ixritec.SQLite.Parameters;
using Ixritec.SQLite.Core;

namespace Ixritec.SQLite
{
    /// <summary>
    /// Wraps one prepared statement. The handle is reused across executions until CommandText
    /// changes or Dispose finalizes it.
    /// </summary>
    public class SQLiteCommand : IDisposable
    {
        IntPtr _stmt;
        string _preparedText;
        SQLiteParameterCollection _parameters;

        public SQLiteCommand(SQLiteConnection connection)
        {
            Connection = connection;
        }

        public SQLiteConnection Connection { get; private set; }
        public string CommandText { get; set; }
        public SQLiteParameterCollection Parameters
        {
            get
            {
                // Created on first access, so later reads return the same collection instance.
                if (_parameters == null)
                {
                    _parameters = new SQLiteParameterCollection(this);
                }
                return _parameters;
            }
        }

        public bool IsPrepared
        {
            get { return _stmt != IntPtr.Zero; }
        }

        public void Prepare()
        {
            // An existing handle is finalized before the new one is prepared, so the old statement
            // is not left open when CommandText has changed.
            if (IsPrepared)
            {
                SQLiteInterface.Finalize(_stmt);
            }
            _stmt = SQLiteInterface.Prepare2(Connection.Handle, CommandText);
            _preparedText = CommandText;
            // Slot indexes belong to the newly prepared statement, so they are worked out again
            // after every prepare.
            PrepareParameters();
        }

        public void ExecuteNonQuery()
        {
            if (!IsPrepared || _preparedText != CommandText)
            {
                Prepare();
            }

            // Every parameter is rebound on each execution, using the slot assigned at prepare
            // time.
            foreach (SQLiteParameter param in Parameters)
            {
                param.Bind(Connection.Handle, _stmt, param.SQLiteIndex);
            }

            SQLiteMessage stepResult = SQLiteInterface.Step(_stmt);
            // Any result other than Done counts as a failure, including Row from a statement that
            // returns rows; the statement is not reset before the exception.
            if (stepResult != SQLiteMessage.Done)
            {
                throw new SQLiteException(stepResult, SQLiteInterface.GetErrmsg(Connection.Handle));
            }

            // Reset moves the statement back to its start so the same handle can run again on the
            // next call.
            SQLiteMessage resetResult = SQLiteInterface.Reset(_stmt);
            if (resetResult != SQLiteMessage.OK)
            {
                throw new SQLiteException(resetResult, SQLiteInterface.GetErrmsg(Connection.Handle));
            }
        }

        public SQLiteDataReader ExecuteQuery()
        {
            if (!IsPrepared || _preparedText != CommandText)
            {
                Prepare();
            }

            foreach (SQLiteParameter param in Parameters)
            {
                param.Bind(Connection.Handle, _stmt, param.SQLiteIndex);
            }

            var columnCount = SQLiteInterface.ColumnCount(_stmt);
            var columnNames = new string[columnCount];
            var columnOrdinals = new Dictionary<string, int>();
            for (var i = 0; i < columnCount; i++)
            {
                var columnName = SQLiteInterface.ColumnName16(_stmt, i);
                columnNames[i] = columnName;
                // A repeated column name, such as two unaliased columns sharing a name in a join,
                // maps to its first ordinal.
                if (!columnOrdinals.ContainsKey(columnName))
                {
                    columnOrdinals.Add(columnName, i);
                }
            }

            // The reader gets the handle before any step; Dispose on this command is what
            // finalizes it.
            return new SQLiteDataReader(Connection.Handle, _stmt, columnNames, columnOrdinals);
        }

        public void Dispose()
        {
            var result = SQLiteInterface.Finalize(_stmt);
            if (result != SQLiteMessage.OK)
            {
                throw new SQLiteException(result, SQLiteInterface.GetErrmsg(Connection.Handle));
            }
        }

        void PrepareParameters()
        {
            // Unnamed parameters take positional slots counting up from 1 in collection order, and
            // named ones do not advance the counter. For example, [unnamed, id, unnamed] gives
            // slot 1, the index found for @id, then slot 2.
            int currentIndex = 1;
            foreach (SQLiteParameter param in Parameters)
            {
                if (param.Name != null)
                {
                    // Names are stored without the @ prefix and matched against @name placeholders
                    // in the SQL text.
                    param.SQLiteIndex = SQLiteInterface.BindParameterIndex(_stmt, "@" + param.Name);
                }
                else
                {
                    param.SQLiteIndex = currentIndex++;
                }
            }
        }
    }
}
