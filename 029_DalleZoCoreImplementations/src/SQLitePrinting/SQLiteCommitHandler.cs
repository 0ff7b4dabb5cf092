/*
 * Managed event handler signature delivering CommitEventArgs with the sender object.
 */
namespace DalleZo.Core.Implementations.SQLitePrinting
{
    public delegate void SQLiteCommitHandler(object sender, CommitEventArgs e);
}
