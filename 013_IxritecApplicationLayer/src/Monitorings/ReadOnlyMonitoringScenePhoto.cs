/*
 * Fixed cell of a read-only scene: a photo file, its thumbnail file, and the X and Y position
 * where it sits, all set in the constructor.
 */
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.ApplicationLayer.Monitorings
{
    public class ReadOnlyMonitoringScenePhoto
    {
        internal ReadOnlyMonitoringScenePhoto(int x, int y, IFile photo, IFile thumbnail)
        {
            AxisX = x;
            AxisY = y;
            Photo = photo;
            Thumbnail = thumbnail;
        }

        public IFile Photo { get; private set; }

        public IFile Thumbnail { get; private set; }

        public int AxisX { get; private set; }

        public int AxisY { get; private set; }
    }
}
