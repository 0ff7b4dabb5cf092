/*
 * Source with a total Length that yields its bytes as a sequence of byte-array chunks.
 */
#region REFERENCES

using System.Collections.Generic;

#endregion

namespace DalleZo.Core.Interfaces.NetworkCommunication
{
    public interface IChunkedDataSource
    {
        long Length { get; }

        IEnumerable<byte[]> GetChunks();
    }
}
