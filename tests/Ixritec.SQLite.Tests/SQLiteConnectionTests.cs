/*
 * Each xUnit fact gets a new class instance, so every test works on its own temporary database
 * file under a GUID name, and Dispose deletes that file afterwards. The helpers open a connection
 * and optionally key it, run statements with bound parameters, read the Name of customer 7, and
 * check whether the file starts with the plain SQLite header. Together they test encryption with
 * Key and Rekey, reuse of a command after its text changes, duplicate column names in a join,
 * 64-bit parameters, and a backup into a locked target.
 */
using System;
using System.IO;
using System.Text;
using Ixritec.SQLite;
using Ixritec.SQLite.Parameters;
using Xunit;

namespace Ixritec.SQLite.Tests
{
    public class SQLiteConnectionTests : IDisposable
    {
        /// <summary>
        /// The GUID makes the path unique per test instance, so no two facts share a database file.
        /// </summary>
        private readonly string _path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

        public void Dispose()
        {
            File.Delete(_path);
        }

        private SQLiteConnection Open(string key)
        {
            var connection = new SQLiteConnection(_path, null);
            connection.Open();
            // A null key leaves the database unencrypted. When a key is given, Key is called right
            // after Open and before any statement runs on the connection.
            if (key != null)
            {
                connection.Key(key);
            }
            return connection;
        }

        private static void Execute(SQLiteConnection connection, string sql, params SQLiteParameter[] parameters)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                // Parameters are added in the order they are given. With none, the SQL runs as
                // written.
                foreach (var parameter in parameters)
                {
                    command.Parameters.Add(parameter);
                }
                command.ExecuteNonQuery();
            }
        }

        private static object ReadName(SQLiteConnection connection)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT Name FROM Customer WHERE Id = @id";
                command.Parameters.Add(new SQLiteIntParameter("id", 7));
                using (var reader = command.ExecuteQuery())
                {
                    // This returns null when no row has Id 7. The column value comes back as an
                    // object, so Assert.Equal compares boxed values.
                    return reader.Read() ? reader["Name"] : null;
                }
            }
        }

        private bool FileIsPlainSQLite()
        {
            // An unencrypted SQLite file begins with the 16-byte ASCII text "SQLite format 3"
            // followed by a NUL. Any other start, including a file shorter than 16 bytes whose
            // unread bytes stay zero, makes this return false.
            var header = new byte[16];
            using (var file = File.OpenRead(_path))
            {
                file.Read(header, 0, header.Length);
            }
            return Encoding.ASCII.GetString(header) == "SQLite format 3\0";
        }

        [Fact]
        public void KeyedDatabaseIsEncryptedAndOpensOnlyWithItsKey()
        {
            using (var connection = Open("first key"))
            {
                Execute(connection, "CREATE TABLE Customer (Id INTEGER PRIMARY KEY, Name TEXT)");
                Execute(connection, "INSERT INTO Customer (Id, Name) VALUES (@id, @name)", new SQLiteIntParameter("id", 7), new SQLiteTextParameter("name", "Alpha"));
            }

            // This check runs after the keyed connection is disposed, so it sees the file as it
            // was written to disk.
            Assert.False(FileIsPlainSQLite());
            using (var connection = Open("first key"))
            {
                Assert.Equal("Alpha", ReadName(connection));
            }
            using (var connection = Open("wrong key"))
            {
                // Opening the file and applying the wrong key both succeed. The failure only shows
                // at the first read, which must throw SQLiteException.
                Assert.Throws<SQLiteException>(() => ReadName(connection));
            }
        }

        [Fact]
        public void RekeyChangesTheKeyAndBlankKeyDecrypts()
        {
            using (var connection = Open(null))
            {
                Execute(connection, "CREATE TABLE Customer (Id INTEGER PRIMARY KEY, Name TEXT)");
                Execute(connection, "INSERT INTO Customer (Id, Name) VALUES (7, 'Alpha')");
                // Rekey on a database that was never keyed encrypts it in place, as the header
                // check after the block shows.
                connection.Rekey("new key");
            }
            Assert.False(FileIsPlainSQLite());
            using (var connection = Open("new key"))
            {
                Assert.Equal("Alpha", ReadName(connection));
                // After a Rekey to a single space, the test expects the file to have the plain
                // header again, meaning the database has been decrypted.
                connection.Rekey(" ");
            }
            Assert.True(FileIsPlainSQLite());
        }

        [Fact]
        public void ACommandRunsItsNewTextAfterTheTextIsChanged()
        {
            using (var connection = Open(null))
            using (var command = connection.CreateCommand())
            {
                Execute(connection, "CREATE TABLE Customer (Id INTEGER PRIMARY KEY, Name TEXT)");
                // The same command object runs two different texts. The test checks that the
                // UPDATE runs instead of the earlier INSERT.
                command.CommandText = "INSERT INTO Customer (Id, Name) VALUES (7, 'Alpha')";
                command.ExecuteNonQuery();
                command.CommandText = "UPDATE Customer SET Name = 'Beta' WHERE Id = 7";
                command.ExecuteNonQuery();
                Assert.Equal("Beta", ReadName(connection));
            }
        }

        [Fact]
        public void AJoinSelectingTwoColumnsOfOneNameIsRead()
        {
            using (var connection = Open(null))
            using (var command = connection.CreateCommand())
            {
                Execute(connection, "CREATE TABLE Customer (Id INTEGER PRIMARY KEY, Name TEXT)");
                Execute(connection, "CREATE TABLE Contact (Id INTEGER PRIMARY KEY, CustomerId INTEGER, Name TEXT)");
                Execute(connection, "INSERT INTO Customer VALUES (7, 'Alpha')");
                Execute(connection, "INSERT INTO Contact VALUES (1, 7, 'Jana')");
                command.CommandText = "SELECT Customer.Name, Contact.Name FROM Customer JOIN Contact ON Contact.CustomerId = Customer.Id";
                using (var reader = command.ExecuteQuery())
                {
                    Assert.True(reader.Read());
                    // Both selected columns are named Name, so the values are read by ordinal. A
                    // lookup by name could not tell the two apart.
                    Assert.Equal("Alpha", reader.GetText(0));
                    Assert.Equal("Jana", reader.GetText(1));
                }
            }
        }

        [Fact]
        public void AnInt64ParameterBindsAValueBeyondTheInt32Range()
        {
            using (var connection = Open(null))
            using (var command = connection.CreateCommand())
            {
                Execute(connection, "CREATE TABLE Visit (Ticks INTEGER)");
                // 5000000000 is larger than Int32.MaxValue (2147483647), so it only survives the
                // round trip if it is bound and read as a 64-bit value. The reader must return a
                // long for the Assert.Equal below to pass.
                Execute(connection, "INSERT INTO Visit (Ticks) VALUES (@ticks)", new SQLiteInt64Parameter("ticks", 5000000000L));
                command.CommandText = "SELECT Ticks FROM Visit";
                using (var reader = command.ExecuteQuery())
                {
                    Assert.True(reader.Read());
                    Assert.Equal(5000000000L, reader["Ticks"]);
                }
            }
        }

        [Fact]
        public void ABackupIntoALockedDatabaseThrows()
        {
            var copyPath = _path + ".copy";
            using (var connection = Open(null))
            using (var locker = new SQLiteConnection(copyPath, null))
            using (var copy = new SQLiteConnection(copyPath, null))
            {
                Execute(connection, "CREATE TABLE Customer (Id INTEGER PRIMARY KEY, Name TEXT)");
                locker.Open();
                // The exclusive transaction holds a lock on the copy file until COMMIT, so the
                // backup cannot write into it.
                Execute(locker, "BEGIN EXCLUSIVE");
                copy.Open();
                Assert.Throws<SQLiteException>(() => connection.Backup(copy, "main", "main", -1));
                // COMMIT releases the lock before the using block disposes all three connections.
                Execute(locker, "COMMIT");
            }
            // Dispose only removes _path, so the copy file is deleted here.
            File.Delete(copyPath);
        }
    }
}
