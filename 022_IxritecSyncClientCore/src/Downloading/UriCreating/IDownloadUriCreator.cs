/*
 * Contract for building the download URI from a server address and a session id.
 */
using System;

namespace Ixritec.Sync.Client.Core.Downloading.UriCreating
{
    public interface IDownloadUriCreator
    {
        string Create(string serverUri, Guid sessionId);
    }
}
