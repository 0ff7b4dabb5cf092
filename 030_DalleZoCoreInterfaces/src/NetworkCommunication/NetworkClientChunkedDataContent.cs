/*
 * Request content wrapping an IChunkedDataSource that is set once at construction and read-only
 * afterwards.
 */
namespace DalleZo.Core.Interfaces.NetworkCommunication
{
    public class NetworkClientChunkedDataContent:NetworkClientContent
    {
        public NetworkClientChunkedDataContent(IChunkedDataSource stream)
        {
            Content = stream;
        }

        public IChunkedDataSource Content { get; }
    }
}
