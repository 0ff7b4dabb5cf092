/*
 * Read-only snapshot of a scene, built either from stored scene data or from an editable scene at
 * submit time. Both paths split the photos into rows. Stored data is grouped by each image's Y
 * coordinate, while a submitted scene takes each row of the editable scene. A scene built at
 * submit time is marked Submited and uses the sequence number passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Monitorings.Data;

namespace Ixritec.ApplicationLayer.Monitorings
{
    public class ReadOnlyMonitoringScene
    {
        private readonly List<ReadOnlyMonitoringSceneRow> _rows;

        /// <summary>
        /// Scene Id
        /// </summary>
        public Guid Id { get; private set; }

        internal ReadOnlyMonitoringScene(SceneData sceneData)
        {

            SequenceNumber = sceneData.SceneSeqno;
            Status = sceneData.SceneStatus;
            Id = sceneData.SceneId;
            _rows = new List<ReadOnlyMonitoringSceneRow>();
            // Rows follow the order in which each Y value first appears, not sorted order; for
            // example, images with Y values 1, 0, 1 give a row for Y 1 holding two images, then a
            // row for Y 0.
            foreach (var y in sceneData.Images.Select(x=> x.Y).Distinct())
            {
                _rows.Add(new ReadOnlyMonitoringSceneRow(y, sceneData.Images.Where(x=> x.Y == y).ToArray()));
            }
        }

        internal ReadOnlyMonitoringScene(EditableMonitoringScene scene, int sequenceNumber)
        {
            Status = MonitoringSceneStatus.Submited;
            SequenceNumber = sequenceNumber;
            Id = scene.Id;
            _rows = new List<ReadOnlyMonitoringSceneRow>();
            foreach (var row in scene.GetSceneRows())
            {
                // Only the photos whose AxisY equals the row's AxisY are kept in each row.
                _rows.Add(new ReadOnlyMonitoringSceneRow(row.GetScenePhotos().Where(x => x.AxisY == row.AxisY).ToList()));
            }
        }

        internal int SequenceNumber { get; private set; }

        internal MonitoringSceneStatus Status { get; set; }

        public CollectionPresenter<ReadOnlyMonitoringSceneRow> GetSceneRows()
        {
            return new CollectionPresenter<ReadOnlyMonitoringSceneRow>(_rows);
        }
    }
}
