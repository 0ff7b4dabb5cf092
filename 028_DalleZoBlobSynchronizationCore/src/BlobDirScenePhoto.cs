/*
 * A photo whose upload name joins session id, photo id, stitch Y and stitch X with underscores.
 * Y=1, X=2 gives "{session}_{photo}_1_2" plus the extension.
 */
using System;
using DalleZo.Core.Interfaces.IO;

namespace DalleZo.BlobSynchronization.Core
{
    public class BlobDirScenePhoto : BlobDirPhoto
    {
        public BlobDirScenePhoto(IFile file, Guid sessionId, Guid photoId, int stitchY, int stitchX)
            : base(file, sessionId, photoId, $"{sessionId}_{photoId}_{stitchY}_{stitchX}")
        {
            StitchY = stitchY;
            StitchX = stitchX;
        }

        public int StitchY { get; }
        public int StitchX { get; }
    }
}
