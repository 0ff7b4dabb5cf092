namespace DalleZo.Core.Implementations.Logging
{
    /// <summary>
    /// Severity of a log entry, lowest first; a logger writes entries at or above its level. The
    /// value is stored as its integer in ExtendedConfiguration.xml. Root (0) writes everything.
    /// </summary>
    public enum LogLevel
    {
        Root,
        Trace,
        Debug,
        Info,
        Notice,
        Warning,
        Error,
        Critical,
        Alert,
        Fatal,
        Detailed = Trace,
        Information = Info
    }
}
