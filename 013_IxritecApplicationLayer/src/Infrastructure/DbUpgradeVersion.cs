namespace Ixritec.ApplicationLayer.Infrastructure
{
    /// <summary>
    /// Upgrade version and bug-fix version the local database is on.
    /// </summary>
    internal class DbUpgradeVersion
    {
        internal int Version { get; set; }

        internal int BugFixVersion { get; set; }
    }
}
