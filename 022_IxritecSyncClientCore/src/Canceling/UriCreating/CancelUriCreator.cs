/*
 * Trailing slashes are trimmed first, so both "base" and "base/" give "base/Cancel?sessionId="
 * followed by the Guid.
 */
namespace Ixritec.Sync.Client.Core.Canceling.UriCreating
{
    public class CancelUriCreator : ICancelUriCreator
    {
        public string Create(string serverUri, System.Guid sessionId)
        {
            return serverUri.TrimEnd('/') + @"/Cancel?sessionId=" + sessionId;
        }
    }
}
