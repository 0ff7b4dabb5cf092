/*
 * Trailing slashes are trimmed, so "srv/" and "srv" both give
 * "srv/Upload?sessionId=…&packageSize=…".
 */
using System;

namespace Ixritec.Sync.Client.Core.Uploading.FileSending.UriCreating
{
	public class UploadUriCreator : IUploadUriCreator
	{
		public string Create(string serverUri, Guid sessionId, int packageSize)
		{
			return serverUri.TrimEnd('/') + "/Upload?sessionId=" + sessionId + "&packageSize=" + packageSize;
		}
	}
}
