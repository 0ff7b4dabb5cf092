/*
 * Application-layer view of a business-layer scene type that passes through its name, string id
 * and internal integer id. Every property reads the wrapped object on each access.
 */
using Ixritec.ApplicationLayer.Core.Presenters;
using BL = Ixritec.BusinessLayer;

namespace Ixritec.ApplicationLayer.Monitorings
{
    public class MonitoringSceneType
    {
        private readonly BL.Monitorings.MonitoringSceneType _monitoringSceneType;

        internal MonitoringSceneType(BL.Monitorings.MonitoringSceneType monitoringSceneType)
        {
            _monitoringSceneType = monitoringSceneType;
        }

        public string Name
        {
            get { return _monitoringSceneType.Name; }
        }

        public string Id
        {
            get { return _monitoringSceneType.Id; }
        }

        public int MonitoringSceneTypeInternalId
        {
            get { return _monitoringSceneType.MonitoringSceneTypeInternalId; }
        }
    }
}
