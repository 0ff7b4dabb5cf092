/*
 * Key made of a monitoring scene type id and a scene id. The internal constructor sets both; other
 * assemblies can only use setters.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.PrimaryKeys
{
    public struct MonitoringScenePrimaryKey
    {
        internal MonitoringScenePrimaryKey(int monitoringSceneTypeInternalId, int monitoringSceneInternalId) : this()
        {
            MonitoringSceneTypeInternalId = monitoringSceneTypeInternalId;
            MonitoringSceneInternalId = monitoringSceneInternalId;
        }

        public int MonitoringSceneTypeInternalId { get; set; }

        public int MonitoringSceneInternalId { get; set; }
    }
}
