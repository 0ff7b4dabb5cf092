/*
 * Holds a file to upload with its session and photo ids. The upload name is the given base name
 * plus the extension of the file's path, so base "s_p" with path "x/y.jpg" gives "s_p.jpg".
 */
using System;
using System.IO;
using DalleZo.Core.Interfaces.IO;

namespace DalleZo.BlobSynchronization.Core
{
    public abstract class BlobDirPhoto
    {
        protected BlobDirPhoto(IFile file, Guid sessionId, Guid photoId, string fileName)
        {
            SessionId = sessionId;
            PhotoId = photoId;
            File = file;

            var extension = Path.GetExtension(file.Path);
            FileName = $"{fileName}{extension}";
        }

        public Guid SessionId { get; }
        public Guid PhotoId { get; }
        public IFile File { get; }
        public string FileName { get; }
    }
}
