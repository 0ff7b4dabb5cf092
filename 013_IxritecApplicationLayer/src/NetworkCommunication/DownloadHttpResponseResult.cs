using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.NetworkCommunication
{
	/// <summary>
	/// The response headers a download asked for, by name; a header the response lacks holds null.
	/// </summary>
	public class DownloadHttpResponseResult
	{
		internal DownloadHttpResponseResult(Dictionary<string, string> headers, Dictionary<string, string> contentHeaders)
		{
			Headers = headers;
			ContentHeaders = contentHeaders;
		}

		public Dictionary<string, string> Headers { get; }

		public Dictionary<string, string> ContentHeaders { get; }
	}
}
