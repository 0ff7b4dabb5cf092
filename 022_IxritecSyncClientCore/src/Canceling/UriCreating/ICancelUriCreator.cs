/*
 * Contract for building the cancel URI from a server address and a session id.
 */
namespace Ixritec.Sync.Client.Core.Canceling.UriCreating
{
    public interface ICancelUriCreator
    {
        string Create(string serverUri, System.Guid sessionId);
    }
}
