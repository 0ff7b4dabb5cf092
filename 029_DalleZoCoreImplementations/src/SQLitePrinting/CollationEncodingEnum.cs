namespace DalleZo.Core.Implementations.SQLitePrinting
{
    /// <summary>
    /// If supplied to a Sqlite3.CreateCollation method, indicates which text encoding the collation expects.
    /// </summary>
    public enum CollationEncodingEnum
    {
        /// <summary>
        /// All strings will be in UTF8 format
        /// </summary>
        UTF8 = 1,
        /// <summary>
        /// All strings will be in little-endian UTF16 format
        /// </summary>
        UTF16LE = 2,
        /// <summary>
        /// All strings will be in big-endian UTF16 format
        /// </summary>
        UTF16BE = 3,
    }
}
