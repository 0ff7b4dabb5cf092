namespace DalleZo.Core.Implementations.SQLitePrinting
{
    /// <summary>
    /// Collation types known by SQLite
    /// </summary>
    public enum CollationTypeEnum
    {
        /// <summary>
        /// String comparison is done byte-by-byte using memcmp() (the default)
        /// </summary>
        Binary = 1,
        /// <summary>
        /// String compariosn ignores case -- the default for String.Compare()
        /// </summary>
        NoCase = 2,
        /// <summary>
        /// String comparisons happen exactly opposite to how they would normally work, i.e. the left string is treated as though it were on the right, and the right string is treated as if it were on the left.
        /// </summary>
        Reverse = 3,
        /// <summary>
        /// Custom is zero, so an unset CollationTypeEnum field defaults to Custom, not Binary.
        /// </summary>
        Custom = 0,
    }
}
