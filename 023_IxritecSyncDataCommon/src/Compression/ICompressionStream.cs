using System.IO;

namespace Ixritec.Sync.DataCommon.Compression
{
    /// <summary>
    /// Class that generate the compressed/decompressed stream
    /// </summary>
    public interface ICompressionStream
    {
        Stream GetStreamToDeccompress(Stream source);
        Stream GetStreamToCompress(Stream source);
    }
}
