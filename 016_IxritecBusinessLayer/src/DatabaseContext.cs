/*
 * Static holder for the current database wrapper and file path, which is turned into a SQLite
 * connection string.
 */
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer;

internal class DatabaseContext
{
    public static DatabaseContext Current { get; internal set; }
    public Database Database { get; set; }
    public string ConnectionString => $"Data Source={PathToDatabase};Version=3;";
    public string PathToDatabase { get; internal set; }
}
