/*
 * Wraps each stream passed to Create in a new BufferedStream with the framework's default buffer
 * size.
 */
using System.IO;
using Ixritec.Sync.Client.Core.Downloading;

namespace Ixritec.Sync.Client.MonoAndroid
{
    public class AndroidBufferedStreamFactory : IBufferedStreamFactory
    {
        public Stream Create(Stream stream)
        {
            return new BufferedStream(stream);
        }
    }
}
