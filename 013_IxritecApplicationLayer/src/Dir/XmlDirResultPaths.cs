/*
 * Slash-separated element paths to the error, session id, monitoring definition id, monitoring
 * answer id and status nodes under a DirResult root.
 */
namespace Ixritec.ApplicationLayer.Dir
{
    internal class XmlDirResultPaths
    {
        public const string Error = "DirResult/Errors/Error";
        public const string SessionId = "DirResult/SessionId";
        public const string MonitoringDefinitionId = "DirResult/MonitoringDefinitionId";
        public const string MonitoringAnswerId = "DirResult/MonitoringAnswerId";
        public const string Status = "DirResult/Status";
    }
}
