using System.Data.Common;

namespace DalleZo.Core.Implementations.SQLitePrinting
{
    /// <summary>
    /// A failed native SQLite call, with its result code.
    /// </summary>
    public class SqliteException : DbException
    {
        public SqliteException(int errorCode, string message) : base(message, errorCode)
        {
        }
    }
}
