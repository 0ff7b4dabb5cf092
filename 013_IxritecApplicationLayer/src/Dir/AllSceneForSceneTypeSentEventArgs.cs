/*
 * Immutable event data naming the monitoring answer and scene type a send concerned, with flags
 * for whether the answer was submitted and whether its activity was closed. All four values are
 * set once by the internal constructor.
 */
using System;
using DalleZo.Dir.Contract;

namespace Ixritec.ApplicationLayer.Dir
{
    internal class AllSceneForSceneTypeSentEventArgs : EventArgs
    {
        internal AllSceneForSceneTypeSentEventArgs(int monitoringAnsId, int sceneTypeId, bool isAnswerSubmitted, bool isAnswerActivityClosed)
        {
            MonitoringAnsId = monitoringAnsId;
            SceneTypeId = sceneTypeId;
            IsAnswerSubmitted = isAnswerSubmitted;
            IsAnswerActivityClosed = isAnswerActivityClosed;
        }

        internal int MonitoringAnsId { get; private set; }
        internal int SceneTypeId { get; private set; }
        internal bool IsAnswerSubmitted { get; private set; }
        internal bool IsAnswerActivityClosed { get; private set; }
    }
}
