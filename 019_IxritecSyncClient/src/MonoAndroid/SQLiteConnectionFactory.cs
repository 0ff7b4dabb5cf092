/*
 * Returns a new DalleZo Android SQLiteConnection, built from only the connection string, on every
 * Create call.
 */
using DalleZo.Core.Implementations.Android.SQLiteDatabase;
using DalleZo.Core.Interfaces.Database;

namespace Ixritec.Sync.Client.MonoAndroid
{
    public class SQLiteConnectionFactory : IDbConnectionFactory
    {
        public IDbConnection Create(string connectionString)
        {
            return new SQLiteConnection(connectionString);
        }
    }
}
