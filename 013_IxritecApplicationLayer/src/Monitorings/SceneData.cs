/*
 * Carries a stored scene's id, sequence number, status and image records into
 * ReadOnlyMonitoringScene; the image sequence is kept as given.
 */
using System;
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Monitorings
{
    internal class SceneData
    {
        public SceneData(Guid sceneId, int sceneSeqno, MonitoringSceneStatus sceneStatus, IEnumerable<ImageData> images)
        {
            SceneId = sceneId;
            SceneSeqno = sceneSeqno;
            SceneStatus = sceneStatus;
            Images = images;
        }

        public IEnumerable<ImageData> Images { get; private set; }

        public Guid SceneId { get; private set; }

        public int SceneSeqno { get; private set; }

        public MonitoringSceneStatus SceneStatus { get; private set; }
    }
}
