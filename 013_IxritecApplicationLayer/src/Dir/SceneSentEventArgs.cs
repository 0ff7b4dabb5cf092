/*
 * EventArgs carrying three integers, a monitoring answer id, a scene type id and a scene sequence
 * number, fixed at construction and visible only within this assembly.
 */
using System;

namespace Ixritec.ApplicationLayer.Dir
{
    internal class SceneSentEventArgs : EventArgs
    {
        internal SceneSentEventArgs(int monitoringAnsId, int sceneTypeId, int sceneSeqNo)
        {
            this.MonitoringAnsId = monitoringAnsId;
            this.SceneTypeId = sceneTypeId;
            this.SceneSeqNo = sceneSeqNo;
        }

        internal int MonitoringAnsId { get; private set; }

        internal int SceneTypeId { get; private set; }

        internal int SceneSeqNo { get; private set; }
    }
}
