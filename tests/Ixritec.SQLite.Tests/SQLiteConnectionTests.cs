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
        private readonly string _path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

        public void Dispose()
        {
            File.Delete(_path);
        }

        private SQLiteConnection Open(string key)
        {
            var connection = new SQLiteConnection(_path, null);
            connection.Open();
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
                    return reader.Read() ? reader["Name"] : null;
                }
            }
        }

        private bool FileIsPlainSQLite()
        {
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

            Assert.False(FileIsPlainSQLite());
            using (var connection = Open("first key"))
            {
                Assert.Equal("Alpha", ReadName(connection));
            }
            using (var connection = Open("wrong key"))
            {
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
                connection.Rekey("new key");
            }
            Assert.False(FileIsPlainSQLite());
            using (var connection = Open("new key"))
            {
                Assert.Equal("Alpha", ReadName(connection));
                connection.Rekey(" ");
            }
            Assert.True(FileIsPlainSQLite());
        }
    }
}
