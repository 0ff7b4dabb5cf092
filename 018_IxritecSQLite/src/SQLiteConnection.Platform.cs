/*
 * Gives the constructor's platform setup step an empty body, so it does nothing.
 */
namespace Ixritec.SQLite
{
    /// <summary>
    /// Connection class
    /// </summary>
    public partial class SQLiteConnection
    {
        /// <summary>
        /// Called by the constructor after ConnectionString is set; both arguments go unused here.
        /// </summary>
        partial void PlatformSpecificSetup(string connectionString, string tempFolderPath)
        {
        }
    }
}
