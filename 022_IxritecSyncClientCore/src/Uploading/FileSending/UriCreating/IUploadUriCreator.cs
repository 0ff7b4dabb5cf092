/*
 * Contract for building the upload URI from a server address, a session id and a package size.
 */
namespace Ixritec.Sync.Client.Core.Uploading.FileSending.UriCreating
{
    public interface IUploadUriCreator
    {
        string Create(string serverUri, System.Guid sessionId, int packageSize);
    }
}
