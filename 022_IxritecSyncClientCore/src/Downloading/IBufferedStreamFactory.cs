/*
 * Contract returning a Stream that wraps the given stream.
 */
using System.IO;

namespace Ixritec.Sync.Client.Core.Downloading
{
    public interface IBufferedStreamFactory
    {
        Stream Create(Stream stream);
    }
}
