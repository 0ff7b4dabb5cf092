namespace DalleZo.Core.Implementations.SQLitePrinting
{
    /// <summary>
    /// Values must equal SQLite's native action codes; don't renumber them.
    /// </summary>
    public enum UpdateEventType
    {
        Delete = 9,
        Insert = 18,
        /// <summary>
        /// Indicates an UPDATE row callback
        /// </summary>
        Update = 23,
    }
}
