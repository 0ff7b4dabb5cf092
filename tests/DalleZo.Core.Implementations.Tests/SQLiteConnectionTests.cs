/*
 * Exercises the SQLite connection wrapper on a file database in a fresh temporary folder. It
 * creates a table, inserts two rows through one prepared command inside a transaction, and reads
 * the second row back. The point is that values changed through the parameter collection after
 * Prepare are the ones bound on the next execution, whether they are reached by index or by name.
 */
using System.IO;
using DalleZo.Core.Implementations.Android.SQLiteDatabase;
using DalleZo.Core.Interfaces.Database;
using Xunit;

namespace DalleZo.Core.Implementations.Tests
{
    public class SQLiteConnectionTests
    {
        [Fact]
        public void ValueSetThroughTheCollectionIsWhatThePreparedCommandBinds()
        {
            // CreateTempSubdirectory gives each run its own folder, so no client.db from an
            // earlier run can bring rows in.
            string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "client.db");
            using (IDbConnection connection = new SQLiteConnection(path))
            {
                connection.Open();
                using (IDbCommand create = connection.CreateCommand())
                {
                    create.CommandText = "CREATE TABLE Customer (Id INTEGER, Name TEXT)";
                    create.ExecuteNonQuery();
                }

                // Both inserts run inside this transaction and are committed before the select, so
                // the select sees both rows.
                IDbTransaction transaction = connection.BeginTransaction();
                using (IDbCommand insert = connection.CreateCommand())
                {
                    insert.CommandText = "INSERT INTO Customer (Id, Name) VALUES (@id, @name)";
                    insert.Parameters.Add(insert.Parameters.CreateIntParameter("id", 1));
                    insert.Parameters.Add(insert.Parameters.CreateTextParameter("name", "first"));
                    insert.Prepare();
                    insert.ExecuteNonQuery();

                    ((IDbIntParameter)insert.Parameters[0]).Value = 2;
                    ((IDbTextParameter)insert.Parameters["name"]).Value = "second";
                    // If this run still used the values bound at Prepare, no row with Id 2 would
                    // exist and reader.Read below would return false.
                    insert.ExecuteNonQuery();
                }

                transaction.CommitTransaction();

                using (IDbCommand select = connection.CreateCommand())
                {
                    select.CommandText = "SELECT Name FROM Customer WHERE Id = 2";
                    using (IDbDataReader reader = select.ExecuteQuery())
                    {
                        Assert.True(reader.Read());
                        Assert.Equal("second", reader.GetText(0));
                    }
                }
            }
        }
    }
}
