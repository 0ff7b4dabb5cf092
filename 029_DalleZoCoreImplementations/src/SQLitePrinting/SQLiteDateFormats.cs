namespace DalleZo.Core.Implementations.SQLitePrinting
{
    /// <summary>
    /// Determines how SQLiteBase treats DateTime structures passed in from a parameter.
    /// </summary>
    public enum SQLiteDateFormats
    {
        /// <summary>
        /// This allows SQLiteBase to store DateTime structures through ADO.NET as a 64-bit signed integer in UTC format, which has the highest resolution and is most accurate and faster across cultures.
        /// </summary>
        Ticks = 0,
        /// <summary>
        /// This allows SQLiteBase to store DateTime structures through ADO.NET as an ISO8601-formatted string, with millisecond resolution.  Dates are converted to UTC before storing, and it handles
        /// UTC and Local kinds when reading dates back.  DateTimeKind.Unspecified is treated as local time, similar to how .Net treats the DateTimeKind.
        /// </summary>
        ISO8601 = 1,
        /// <summary>
        /// This allows SQLiteBase to store DateTime structures as a double precision floating point number, which is the way SQLite's native date and time
        /// functions expect them.  Using this format, SQLiteBase can directly process DateTime columns with the native date and time functions.
        /// </summary>
        JulianDay = 2,
        /// <summary>
        /// This allows SQLiteBase to store DateTime structures as the number of seconds since January 1, 1970, which is the "Unix Epoch".  Using this format, SQLiteBase can directly process DateTime columns with the native date and time functions.
        /// </summary>
        UnixEpoch = 3,
    }
}
