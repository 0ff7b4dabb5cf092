/*
 * Pairs a photo file with its thumbnail file; both are set once in the constructor and read-only
 * afterwards.
 */
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.ApplicationLayer.Monitorings.Data
{
    internal class PhotoStorageData
    {
        internal PhotoStorageData(IFile photo, IFile thumbnail)
        {
            Photo = photo;
            Thumbnail = thumbnail;
        }

        public IFile Photo { get; }

        public IFile Thumbnail { get; }
    }
}
