/*
 * An upload package backed by a file and read in 4096-byte chunks for sending; Length and
 * GetChunks each open the file anew rather than keeping a stream.
 */
using System.Collections.Generic;
using System.IO;
using Ixritec.Sync.Client.Core.Logging;
using DalleZo.Core.Interfaces.IO;
using DalleZo.Core.Interfaces.NetworkCommunication;

namespace Ixritec.Sync.Client.Core.Uploading
{
    public class UploadFile : IUploadFile, IChunkedDataSource
    {
        private readonly IFile _uploadPackageFile;

        public UploadFile(IFile uploadPackageFile)
        {
            _uploadPackageFile = uploadPackageFile;
        }

        public long Length
        {
            get
            {
                long length = 0;
                // Opens the file every time this property is read, just to get its length.
                using (var stream = _uploadPackageFile.OpenStreamForReadAsync().Result)
                {
                    length = stream.Length;
                }
                return length;
            }
        }

        public string Name
        {
            get { return _uploadPackageFile.Name; }
        }

        public void Delete()
        {
            _uploadPackageFile.DeleteAsync().Wait();
        }

        /// <summary>
        /// Iterator: the file is opened at the first MoveNext and closed when enumeration ends or
        /// the enumerator is disposed. An empty file yields nothing.
        /// </summary>
        public IEnumerable<byte[]> GetChunks()
        {
          
            using (Stream fileReaderStream = _uploadPackageFile.OpenStreamForReadAsync().Result)
            {
                ClientLogger.LogNotice("Uploading file length: {0}", fileReaderStream.Length);
                if (fileReaderStream.Length > 0L)
                {
                    byte[] buffer = new byte[1024 * 4];

                    int bytes;
                    while ((bytes = fileReaderStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if (bytes < 4096)
                        {
                            byte[] chunk = new byte[bytes];
                            for (int i = 0; i < bytes; i++)
                            {
                                chunk[i] = buffer[i];
                            }
                            yield return chunk;
                        }
                        else
                        {
                            // A full read yields the shared buffer itself, which the next read
                            // overwrites, so each chunk must be used or copied before the next is
                            // requested. Short reads get a fresh copy. A 10000-byte file gives
                            // 4096, 4096 (the same array) and then a new 1808-byte array.
                            yield return buffer;
                        }
                    }
                }
                fileReaderStream.Dispose();
            }
            
        }

        public override bool Equals(object obj)
        {
            bool result = false;
            UploadFile item = obj as UploadFile;
            // Two packages are equal when their files have the same Path; anything that is not an
            // UploadFile is unequal.
            if (item != null) result = item._uploadPackageFile.Path == _uploadPackageFile.Path;

            return result;
        }
    }
}
