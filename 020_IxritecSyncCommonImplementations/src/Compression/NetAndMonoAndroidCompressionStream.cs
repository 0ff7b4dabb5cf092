/*
 * Wraps a stream in a GZip stream that either decompresses what is read or compresses what is
 * written, depending on the method called.
 */
using System.IO;
using System.IO.Compression;
using Ixritec.Sync.DataCommon.Compression;

namespace Ixritec.Sync.CommonImplementations.Compression
{
    public class NetAndMonoAndroidCompressionStream : ICompressionStream
    {
        const int BufferSize = 1024 * 50;

        public Stream GetStreamToDeccompress (Stream source)
        {
            // Only the decompress side buffers the source, in 51,200-byte chunks, before GZip
            // reads it.
            return new GZipStream (new BufferedStream (source, BufferSize), CompressionMode.Decompress);
        }

        public Stream GetStreamToCompress (Stream source)
        {
            return new GZipStream (source, CompressionMode.Compress);
        }
    }
}
