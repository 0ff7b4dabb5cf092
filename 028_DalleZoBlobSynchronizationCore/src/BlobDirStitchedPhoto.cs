/*
 * A photo named from the session id and the two monitoring numbers joined by underscores. The
 * photo id is stored but is not part of the name.
 */
using System;
using DalleZo.Core.Interfaces.IO;

namespace DalleZo.BlobSynchronization.Core
{
    public class BlobDirStitchedPhoto : BlobDirPhoto
    {
        public BlobDirStitchedPhoto(IFile file, Guid sessionId, Guid photoId, int monitoringId, int monitoringAndId)
            : base(file, sessionId, photoId, $"{sessionId}_{monitoringId}_{monitoringAndId}")
        {

        }
    }
}
