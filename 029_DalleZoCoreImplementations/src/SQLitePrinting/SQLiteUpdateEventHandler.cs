/*
 * Managed event handler signature delivering UpdateEventArgs with the sender object.
 */
namespace DalleZo.Core.Implementations.SQLitePrinting
{
    public delegate void SQLiteUpdateEventHandler(object sender, UpdateEventArgs e);
}
