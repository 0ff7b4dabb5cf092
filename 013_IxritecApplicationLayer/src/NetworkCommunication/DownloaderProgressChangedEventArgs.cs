using System;

namespace Ixritec.ApplicationLayer.NetworkCommunication
{
	/// <summary>
	/// Bytes written so far and the expected total; the total is 0 when the server sends no length.
	/// </summary>
	public class DownloaderProgressChangedEventArgs : EventArgs
	{
		internal DownloaderProgressChangedEventArgs(ulong processedLength, ulong totalLength)
		{
			ProcessedLength = processedLength;
			TotalLength = totalLength;
		}

		public ulong ProcessedLength { get; }

		public ulong TotalLength { get; }
	}
}
