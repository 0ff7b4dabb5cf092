/*
 * An upload file is a named chunked data source that can be deleted.
 */
using DalleZo.Core.Interfaces.NetworkCommunication;

namespace Ixritec.Sync.Client.Core.Uploading
{
    public interface IUploadFile : IChunkedDataSource
    {
        string Name { get; }

        void Delete();
    }
}
