/*
 * Pairs a sequence of byte chunks with a declared total length. GetChunks returns the stored
 * sequence itself, so a lazy sequence is produced only when the caller enumerates it.
 */
using System.Collections.Generic;
using DalleZo.Core.Interfaces.NetworkCommunication;

namespace Ixritec.SalesFolderService.Client.Core.ContentCopying
{
    public class ChunkedDataSource: IChunkedDataSource
    {
        readonly IEnumerable<byte[]> _chunks;
        readonly long _length;

        public ChunkedDataSource(IEnumerable<byte[]> chunks, long length)
        {
            _chunks = chunks;
            _length = length;
        }

        public IEnumerable<byte[]> GetChunks()
        {
            return _chunks;
        }

        public long Length => _length;
    }
}
