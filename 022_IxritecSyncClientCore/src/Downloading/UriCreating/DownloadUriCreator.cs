/*
 * Builds the session download address by trimming trailing slashes, so server/api/ and server/api
 * both give server/api/Download?sessionId=<guid>.
 */
using System;

namespace Ixritec.Sync.Client.Core.Downloading.UriCreating
{
    public class DownloadUriCreator : IDownloadUriCreator
    {
        public string Create(string serverUri, Guid sessionId)
        {
            var trimmedUri = serverUri.TrimEnd('/');
            return $"{trimmedUri}/Download?sessionId={sessionId}";
        }
    }
}
