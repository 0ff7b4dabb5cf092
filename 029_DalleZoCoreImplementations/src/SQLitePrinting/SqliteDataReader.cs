/*
 * Walks a command's SQL text one statement at a time. Each NextResult finalizes the current
 * statement, prepares the next from the remaining text, binds the command's parameters and steps
 * it once. A statement with columns stops there and becomes the current result set, and its first
 * step is held back for the next Read. A statement without columns has already run to completion,
 * adds its change count to RecordsAffected and is finalized. The constructor makes the first
 * NextResult call, so statements before the first result set run as soon as the reader is created.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;
using SQLitePCL;

namespace DalleZo.Core.Implementations.SQLitePrinting
{
    /// <summary>
    /// Reads the rows of a SqliteCommand statement by statement; statements without columns are
    /// run when reached.
    /// </summary>
    public class SqliteDataReader : DbDataReader
    {
        private readonly SqliteCommand _command;
        private readonly CommandBehavior _behavior;
        /// <summary>
        /// SQL not yet prepared; each prepare replaces it with SQLite's tail, the text after the
        /// statement just compiled.
        /// </summary>
        private string _remainingText;
        private sqlite3_stmt _stmt;
        /// <summary>
        /// _hasRow is the outcome of the latest Read. _firstStepDone marks that NextResult already
        /// stepped the current statement and no Read has consumed that step yet, and
        /// _firstStepHadRow keeps whether that step found a row.
        /// </summary>
        private bool _hasRow;
        private bool _firstStepDone;
        private bool _firstStepHadRow;
        /// <summary>
        /// Starts at -1 and, once a statement without columns runs, becomes the running total of
        /// sqlite3_changes over all such statements.
        /// </summary>
        private int _recordsAffected = -1;
        private bool _closed;

        internal SqliteDataReader(SqliteCommand command, CommandBehavior behavior)
        {
            _command = command;
            _behavior = behavior;
            _remainingText = command.CommandText ?? string.Empty;
            NextResult();
        }

        private sqlite3 Db
        {
            get { return _command.Connection.Handle; }
        }

        public override int Depth
        {
            get { return 0; }
        }

        public override int FieldCount
        {
            get { return _stmt == null ? 0 : raw.sqlite3_column_count(_stmt); }
        }

        public override bool HasRows
        {
            // True when the last Read found a row, or before the first Read when the held-back
            // first step found one.
            get { return _hasRow || (_firstStepDone && _firstStepHadRow); }
        }

        public override bool IsClosed
        {
            get { return _closed; }
        }

        public override int RecordsAffected
        {
            get { return _recordsAffected; }
        }

        public override object this[int ordinal]
        {
            get { return GetValue(ordinal); }
        }

        public override object this[string name]
        {
            get { return GetValue(GetOrdinal(name)); }
        }

        public override bool NextResult()
        {
            FinalizeStatement();
            while (true)
            {
                // Trimming first means whitespace after the last statement ends the loop with
                // false instead of another prepare call.
                _remainingText = _remainingText.Trim();
                if (_remainingText.Length == 0)
                {
                    return false;
                }
                sqlite3_stmt stmt;
                string tail;
                // Compiles only the first statement of the text and puts the rest in tail, so the
                // loop advances one statement per prepare.
                var result = raw.sqlite3_prepare_v2(Db, _remainingText, out stmt, out tail);
                if (result != raw.SQLITE_OK)
                {
                    throw new SqliteException(result, raw.sqlite3_errmsg(Db).utf8_to_string());
                }
                _remainingText = tail ?? string.Empty;
                // The tail was already stored, so continuing cannot loop forever on the same text.
                if (stmt.IsInvalid)
                {
                    // only a comment or whitespace was left
                    continue;
                }
                // Parameters must be bound before the first step, because a step runs the
                // statement with whatever is bound at that moment.
                _command.BindParameters(stmt);
                _stmt = stmt;
                // Each statement is stepped once here, both to run statements without columns and
                // to learn whether a query has a first row. For a query, Read replays that step
                // instead of repeating it.
                var hadRow = Step();
                if (raw.sqlite3_column_count(stmt) > 0)
                {
                    _firstStepDone = true;
                    _firstStepHadRow = hadRow;
                    return true;
                }
                // Example: an INSERT changing 1 row and then an UPDATE changing 4 move the total
                // from -1 to 1 to 5.
                _recordsAffected = (_recordsAffected < 0 ? 0 : _recordsAffected) + raw.sqlite3_changes(Db);
                // Finalized at once, so the next prepare starts with no open statement on this
                // reader.
                FinalizeStatement();
            }
        }

        /// <summary>
        /// Example, a query with two rows: the first Read returns the held-back true without
        /// stepping, and the second steps and returns true. The third steps, gets SQLITE_DONE and
        /// returns false.
        /// </summary>
        public override bool Read()
        {
            if (_stmt == null)
            {
                return false;
            }
            if (_firstStepDone)
            {
                _firstStepDone = false;
                _hasRow = _firstStepHadRow;
                return _hasRow;
            }
            _hasRow = Step();
            return _hasRow;
        }

        private bool Step()
        {
            // Any result other than ROW or DONE, such as a constraint failure or an interrupt from
            // Cancel, becomes a SqliteException carrying the connection's error text.
            var result = raw.sqlite3_step(_stmt);
            if (result == raw.SQLITE_ROW)
            {
                return true;
            }
            if (result != raw.SQLITE_DONE)
            {
                throw new SqliteException(result, raw.sqlite3_errmsg(Db).utf8_to_string());
            }
            return false;
        }

        private void FinalizeStatement()
        {
            if (_stmt != null)
            {
                raw.sqlite3_finalize(_stmt);
                _stmt = null;
            }
            // Row flags are cleared even when there was no statement, so HasRows and Read see no
            // row once the result set is left.
            _hasRow = false;
            _firstStepDone = false;
        }

        public override void Close()
        {
            // Close runs once; later calls, including the one from Dispose, return here.
            if (_closed)
            {
                return;
            }
            FinalizeStatement();
            _closed = true;
            // Only CommandBehavior.CloseConnection makes closing the reader close the connection.
            // ExecuteReader() without arguments uses Default, which leaves it open.
            if ((_behavior & CommandBehavior.CloseConnection) != 0)
            {
                _command.Connection.Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
            base.Dispose(disposing);
        }

        public override string GetName(int ordinal)
        {
            return raw.sqlite3_column_name(_stmt, ordinal).utf8_to_string();
        }

        public override int GetOrdinal(string name)
        {
            // Linear scan with case-insensitive comparison. When two columns share a name the
            // first one wins, and a missing name throws IndexOutOfRangeException.
            for (var i = 0; i < FieldCount; i++)
            {
                if (string.Equals(GetName(i), name, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            throw new IndexOutOfRangeException(name);
        }

        public override string GetDataTypeName(int ordinal)
        {
            // Gives the type as declared in the table's column definition, not the type of the
            // value in the current row.
            return raw.sqlite3_column_decltype(_stmt, ordinal).utf8_to_string();
        }

        /// <summary>
        /// SQLite columns have no fixed type: each value keeps the type it is stored with.
        /// </summary>
        public override Type GetFieldType(int ordinal)
        {
            return typeof(object);
        }

        public override object GetValue(int ordinal)
        {
            // The value's own storage class picks the CLR type: integers come back as long, floats
            // as double, text as string, blobs as a byte array, and NULL as DBNull.Value.
            switch (raw.sqlite3_column_type(_stmt, ordinal))
            {
                case raw.SQLITE_INTEGER:
                    return raw.sqlite3_column_int64(_stmt, ordinal);
                case raw.SQLITE_FLOAT:
                    return raw.sqlite3_column_double(_stmt, ordinal);
                case raw.SQLITE_TEXT:
                    return raw.sqlite3_column_text(_stmt, ordinal).utf8_to_string();
                case raw.SQLITE_BLOB:
                    return raw.sqlite3_column_blob(_stmt, ordinal).ToArray();
                default:
                    return DBNull.Value;
            }
        }

        public override int GetValues(object[] values)
        {
            // Fills as many slots as both the array and the row have; a three-slot array on a
            // five-column row gets three values, and the method returns 3.
            var count = Math.Min(values.Length, FieldCount);
            for (var i = 0; i < count; i++)
            {
                values[i] = GetValue(i);
            }
            return count;
        }

        public override bool IsDBNull(int ordinal)
        {
            return raw.sqlite3_column_type(_stmt, ordinal) == raw.SQLITE_NULL;
        }

        public override bool GetBoolean(int ordinal)
        {
            // Typed getters convert the stored value with invariant culture, so an integer 0 or 1
            // gives false or true here, while a NULL (DBNull) makes Convert.ToBoolean throw
            // InvalidCastException.
            return Convert.ToBoolean(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override byte GetByte(int ordinal)
        {
            return Convert.ToByte(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            // The whole blob is fetched on each call. With a null buffer only its length is
            // returned; otherwise up to length bytes from dataOffset are copied. Example: a
            // 10-byte blob read at offset 4 with length 8 copies 6 bytes and returns 6.
            var bytes = (byte[])GetValue(ordinal);
            if (buffer == null)
            {
                return bytes.Length;
            }
            var count = (int)Math.Min(length, bytes.Length - dataOffset);
            Array.Copy(bytes, dataOffset, buffer, bufferOffset, count);
            return count;
        }

        public override char GetChar(int ordinal)
        {
            return Convert.ToChar(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            // Same scheme as GetBytes, applied to the characters of the value as converted by
            // GetString.
            var chars = GetString(ordinal).ToCharArray();
            if (buffer == null)
            {
                return chars.Length;
            }
            var count = (int)Math.Min(length, chars.Length - dataOffset);
            Array.Copy(chars, dataOffset, buffer, bufferOffset, count);
            return count;
        }

        public override DateTime GetDateTime(int ordinal)
        {
            // Text is parsed with invariant culture, so the date format written by SqliteCommand's
            // Bind reads back as a DateTime.
            return Convert.ToDateTime(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override decimal GetDecimal(int ordinal)
        {
            return Convert.ToDecimal(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override double GetDouble(int ordinal)
        {
            return Convert.ToDouble(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override float GetFloat(int ordinal)
        {
            return Convert.ToSingle(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override Guid GetGuid(int ordinal)
        {
            // Only values whose text form Guid.Parse accepts succeed; any other stored form throws
            // FormatException.
            return Guid.Parse(GetString(ordinal));
        }

        public override short GetInt16(int ordinal)
        {
            return Convert.ToInt16(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override int GetInt32(int ordinal)
        {
            return Convert.ToInt32(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override long GetInt64(int ordinal)
        {
            return Convert.ToInt64(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override string GetString(int ordinal)
        {
            return Convert.ToString(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override IEnumerator GetEnumerator()
        {
            // The reader is closed at the end of enumeration only when CloseConnection was
            // requested, and closing it then closes the connection too.
            return new DbEnumerator(this, (_behavior & CommandBehavior.CloseConnection) != 0);
        }
    }
}
