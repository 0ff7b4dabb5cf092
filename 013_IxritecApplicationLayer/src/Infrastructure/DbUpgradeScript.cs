namespace Ixritec.ApplicationLayer.Infrastructure
{
    /// <summary>
    /// Embedded upgrade script with its version and, if any, the check script paired with it.
    /// </summary>
    internal class DbUpgradeScript
    {
        internal int Version { get; set; }

        internal int BugFixVersion { get; set; }

        internal string ScriptName { get; set; }

        internal string CheckScriptName { get; set; }
    }
}
