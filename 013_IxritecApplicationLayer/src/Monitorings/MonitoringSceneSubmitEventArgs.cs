/*
 * Event payload that pairs the editable scene being submitted with the read-only scene built from
 * it; both values are set once in the constructor.
 */
using System;

namespace Ixritec.ApplicationLayer.Monitorings
{

    internal class MonitoringSceneSubmitEventArgs : EventArgs
    {
        public MonitoringSceneSubmitEventArgs(EditableMonitoringScene scene, ReadOnlyMonitoringScene readOnlyScene)
        {
            SourceScene = scene;
            ReadOnlyScene = readOnlyScene;
        }

        public EditableMonitoringScene SourceScene { get; private set; }

        public ReadOnlyMonitoringScene ReadOnlyScene { get; private set; }
    }
}
