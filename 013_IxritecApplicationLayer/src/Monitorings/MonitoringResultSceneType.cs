/*
 * A scene type that also carries the result scenes recorded for it. The constructor wraps the
 * business-layer scenes once into MonitoringResultScene objects. GetResultScenes hands out a new
 * presenter over that same list on every call.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Core.Presenters;
using BL = Ixritec.BusinessLayer;

namespace Ixritec.ApplicationLayer.Monitorings
{
    public class MonitoringResultSceneType : MonitoringSceneType
    {
        private readonly List<MonitoringResultScene> _scenes;

        internal MonitoringResultSceneType(BL.Monitorings.MonitoringSceneType monitoringSceneType, IEnumerable<BL.Monitorings.MonitoringScene> scenes)
           : base(monitoringSceneType)
        {
            _scenes = new List<MonitoringResultScene>();
            _scenes.AddRange(scenes.Select(x => new MonitoringResultScene(x)));

        }

        public CollectionPresenter<MonitoringResultScene> GetResultScenes()
        {
            return new CollectionPresenter<MonitoringResultScene>(_scenes);
        }
    }
}
