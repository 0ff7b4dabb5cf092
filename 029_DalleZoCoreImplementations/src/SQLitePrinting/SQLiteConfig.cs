namespace DalleZo.Core.Implementations.SQLitePrinting
{
    /// <summary>
    /// Passed as an option to the static Sqlite.Config() method, this controls thread safety.
    /// </summary>
    public enum SQLiteConfig
    {
        /// <summary>
        /// SQLite is single threaded and no database operations can be performed by more than one threadat a time.
        /// </summary>
        SingleThread = 1,
        /// <summary>
        /// SQLite is multi-threaded and multiple database operations can be performed by separate threads at the same time, provided a single connection object is only used by a single thread.
        /// </summary>
        MultiThread = 2,
        /// <summary>
        /// SQLite is multi-threaded and multiple database operations can be performed by separate threads on the same connection object at the same time.
        /// </summary>
        Serialized = 3,
    }
}
