namespace DalleZo.Core.Implementations.SQLitePrinting
{
    /// <summary>
    /// Synchronization modes for the SynchronousMode pragma
    /// </summary>
    public enum SynchronizationModes
    {
        /// <summary>
        /// Normal file synchronization -- the operating system is told to ensure the file has been completely written before proceeding
        /// </summary>
        Normal = 0,
        /// <summary>
        /// Full file synchronization -- the operating system is told to ensure the file has been completely written through all system caches before proceeding
        /// </summary>
        Full = 1,
        /// <summary>
        /// No synchronization -- the operating system is not involved; this causes faster performance but may result in data loss if the
        /// machine loses power after a write.
        /// </summary>
        Off = 2,
    }
}
