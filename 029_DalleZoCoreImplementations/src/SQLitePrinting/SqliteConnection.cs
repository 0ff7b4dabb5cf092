/*
 * Parses a connection string into a file path and an optional key and opens the native database
 * with read-write-create flags. It exposes the native handle that SqliteCommand and
 * SqliteDataReader use for every call. Open and Close move the state between Closed and Open, and
 * Open applies the key right after opening so it comes before any statement runs. Transactions and
 * changing the database are not supported, and disposing closes the connection.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Text;
using SQLitePCL;

namespace DalleZo.Core.Implementations.SQLitePrinting
{
    /// <summary>
    /// ADO.NET connection to a SQLite database (the native SQLite of Ixritec.SQLite). The connection
    /// string takes "Data Source=path;Version=3;TextPassword=key;" or "URI=file:path,version=3".
    /// </summary>
    public class SqliteConnection : DbConnection
    {
        /// <summary>
        /// SQLITE_OPEN_READWRITE (0x2) combined with SQLITE_OPEN_CREATE (0x4), so a missing
        /// database file is created.
        /// </summary>
        private const int OpenReadWriteCreate = 0x00000002 | 0x00000004;

        private string _connectionString;
        private string _dataSource;
        private string _password;
        private ConnectionState _state = ConnectionState.Closed;

        static SqliteConnection()
        {
            // Initializes the SQLitePCL provider once per process, before any instance makes a raw
            // call.
            Batteries_V2.Init();
        }

        public SqliteConnection()
        {
        }

        public SqliteConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>
        /// Null whenever the connection is closed; commands and readers read it on each native
        /// call.
        /// </summary>
        internal sqlite3 Handle { get; private set; }

        public override string ConnectionString
        {
            get { return _connectionString; }
            set
            {
                // Both parsed values are reset first, so a key absent from the new string does not
                // keep an older value. Parts without "=" are skipped, keys are trimmed and
                // compared in lower case, and a later duplicate key overwrites an earlier one.
                _connectionString = value;
                _dataSource = null;
                _password = null;
                foreach (var part in (value ?? string.Empty).Split(';'))
                {
                    var separator = part.IndexOf('=');
                    if (separator < 0)
                    {
                        continue;
                    }
                    var key = part.Substring(0, separator).Trim().ToLowerInvariant();
                    var partValue = part.Substring(separator + 1).Trim();
                    if (key == "data source")
                    {
                        _dataSource = partValue;
                    }
                    else if (key == "uri")
                    {
                        // "file:path,version=3"
                        var comma = partValue.IndexOf(',');
                        // Example: "URI=file:data.db,version=3" keeps "file:data.db" up to the
                        // comma, then drops "file:" to leave "data.db".
                        _dataSource = comma < 0 ? partValue : partValue.Substring(0, comma);
                        if (_dataSource.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                        {
                            _dataSource = _dataSource.Substring("file:".Length);
                        }
                    }
                    else if (key == "textpassword" || key == "password")
                    {
                        _password = partValue;
                    }
                }
            }
        }

        public override string Database
        {
            get { return "main"; }
        }

        public override string DataSource
        {
            get { return _dataSource; }
        }

        public override string ServerVersion
        {
            get { return raw.sqlite3_libversion().utf8_to_string(); }
        }

        public override ConnectionState State
        {
            get { return _state; }
        }

        public override void Open()
        {
            if (_state == ConnectionState.Open)
            {
                throw new InvalidOperationException("The connection is already open.");
            }
            sqlite3 handle;
            // The parsed path is the filename; the null last argument selects SQLite's default
            // VFS.
            var result = raw.sqlite3_open_v2(_dataSource, out handle, OpenReadWriteCreate, null);
            if (result != raw.SQLITE_OK)
            {
                // The message is read before the handle is disposed, since sqlite3_open_v2 can
                // hand back a handle even on failure and the error text lives on it.
                var message = raw.sqlite3_errmsg(handle).utf8_to_string();
                handle.Dispose();
                throw new SqliteException(result, message);
            }
            if (!string.IsNullOrEmpty(_password))
            {
                // The key is the UTF-8 bytes of the password, applied before any statement reads
                // the file.
                raw.sqlite3_key(handle, Encoding.UTF8.GetBytes(_password));
            }
            // Handle and state are set only after every step succeeded, so a failed Open leaves
            // the connection closed.
            Handle = handle;
            _state = ConnectionState.Open;
        }

        public override void Close()
        {
            if (Handle != null)
            {
                // sqlite3_close_v2 defers the real close while statements are still unfinalized,
                // so closing before readers are disposed does not fail here.
                raw.sqlite3_close_v2(Handle);
                Handle = null;
            }
            // Repeated calls only set the state again, which lets Dispose call Close
            // unconditionally.
            _state = ConnectionState.Closed;
        }

        public new SqliteCommand CreateCommand()
        {
            // The new command has no text yet; CommandText must be set before executing.
            return new SqliteCommand(null, this);
        }

        protected override DbCommand CreateDbCommand()
        {
            return CreateCommand();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            throw new NotSupportedException();
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
            base.Dispose(disposing);
        }
    }
}
