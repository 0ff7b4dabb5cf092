/*
 * An upload package with no content: it has no chunks, zero length and a fixed name, and its
 * Delete does nothing. Uploader sends one of these when the folder holds no packages.
 */
using System.Collections.Generic;
using DalleZo.Core.Interfaces.NetworkCommunication;

namespace Ixritec.Sync.Client.Core.Uploading
{
    public class EmptyUploadFile : IUploadFile, IChunkedDataSource
    {
        public IEnumerable<byte[]> GetChunks()
        {
            return new byte[0][];
        }

        public long Length
        {
            get { return 0; }
        }

        public string Name
        {
            get { return "Empty upload file"; }
        }

        public void Delete()
        {
        }
    }
}
