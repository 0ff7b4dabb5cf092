/*
 * Streams HTTP response bodies into files. Each method opens its own network client and hands a
 * successful response to CopyToFileAsync, which copies the body in chunks and raises
 * ProgressOfDownloadChanged after each chunk. DownloadBlobToFile first asks the storage manager
 * for a read connection and builds the blob URL from it, wrapping any failure other than
 * cancellation in NetworkCommunicationException. DownloadToFileAsync takes a ready URI, adds the
 * session id and caller headers, and returns the response headers the caller named.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DalleZo.BlobSynchronization.Core;
using DalleZo.Core.Implementations.NetworkCommunication;
using DalleZo.Core.Interfaces.IO;
using DalleZo.Core.Interfaces.NetworkCommunication;
using DalleZo.StorageManager.Contract.UrlLinkCreator;

namespace Ixritec.ApplicationLayer.NetworkCommunication
{
	/// <summary>
	/// Downloads a response body into a file, reporting progress after each written chunk.
	/// </summary>
	internal class Downloader
	{
		/// <summary>
		/// Each read fills at most this many bytes, so progress is raised at most once per 81920
		/// bytes written.
		/// </summary>
		private const int BufferSize = 81920;
		/// <summary>
		/// Passed to the storage manager so the returned connection allows reading only.
		/// </summary>
		private const string ReadPermission = "r";

		/// <summary>
		/// Raised on the thread doing the copy, with the bytes written so far and the total length.
		/// </summary>
		public event EventHandler<DownloaderProgressChangedEventArgs> ProgressOfDownloadChanged;

		/// <summary>
		/// Asks the storage manager for a read connection to the given object type and downloads
		/// the named blob through it. Failures throw NetworkCommunicationException.
		/// </summary>
		internal async Task DownloadBlobToFile(IFile file, string fileName, string serverBasePath, string objectType, CancellationToken cancellationToken)
		{
			var networkClientFactory = ApplicationSessionContext.Instance.NetworkClientFactory;
			var token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();
			var storageConnection = await new BlobStorageUrlProvider(networkClientFactory).GetBlobStorageServiceUrlAsync(
				token.SessionId, serverBasePath, new NetworkCommunicationParams(), cancellationToken, ReadPermission, objectType);
			var url = new UrlLinkCreatorFactory().Create(storageConnection.Type, serverBasePath)
				.CreateDownloadUrl(storageConnection.Url, Uri.EscapeDataString(fileName));

			using (INetworkClient networkClient = networkClientFactory.Create(null, null))
			{
				// Stays null when the request fails before a response arrives, so the wrapped
				// exception then carries no status code.
				int? statusCode = null;
				try
				{
					using (IHttpResponseMessage response = await networkClient.GetAsync(url, HttpCompletionOption.Streamed, cancellationToken))
					{
						statusCode = (int)response.StatusCode;
						response.EnsureSuccessStatusCode();
						await CopyToFileAsync(response, file, cancellationToken);
					}
				}
				catch (OperationCanceledException)
				{
					// Cancellation passes through unchanged, so callers see it as cancellation and
					// not as a network error.
					throw;
				}
				catch (Exception ex) when (!(ex is NetworkCommunicationException))
				{
					// A 404 caught from EnsureSuccessStatusCode is wrapped with status 404; a
					// NetworkCommunicationException that is already thrown passes through as it
					// is.
					throw new NetworkCommunicationException(ex, statusCode);
				}
			}
		}

		/// <summary>
		/// Sends a GET with the session id and the given headers. An error status throws
		/// UnauthorizedAccessException for 401/403 and NetworkCommunicationException otherwise;
		/// on success the body is in the file and the asked-for headers are returned.
		/// </summary>
		internal async Task<DownloadHttpResponseResult> DownloadToFileAsync(IFile file, string uri, Guid? sessionId, CancellationToken cancellationToken,
			Dictionary<string, string> headers, List<string> responseHeaderNames)
		{
			using (INetworkClient networkClient = ApplicationSessionContext.Instance.NetworkClientFactory.Create(null, null))
			{
				if (sessionId.HasValue)
				{
					// Headers are added to this client only, which is disposed when the download
					// ends.
					networkClient.AddSessionIdToRequestHeader(sessionId.Value.ToString());
				}

				if (headers != null)
				{
					foreach (var header in headers)
					{
						networkClient.AddDefaultRequestHeader(header.Key, header.Value);
					}
				}

				using (IHttpResponseMessage response = await networkClient.GetAsync(uri, HttpCompletionOption.Streamed, cancellationToken))
				{
					if (!response.IsSuccessStatusCode)
					{
						if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
						{
							throw new UnauthorizedAccessException($"The server refused the download ({(int)response.StatusCode}).");
						}
						// The response body is read as the message text, with the status code
						// attached.
						throw new NetworkCommunicationException(new System.Net.Http.HttpRequestException(await response.ReadAsStringAsync()), (int)response.StatusCode);
					}

					await CopyToFileAsync(response, file, cancellationToken);

					var responseHeaders = new Dictionary<string, string>();
					var contentHeaders = new Dictionary<string, string>();
					// A null name list gives two empty dictionaries; each name is looked up both
					// among the response headers and the content headers.
					foreach (var name in responseHeaderNames ?? new List<string>())
					{
						responseHeaders[name] = response.GetHeaderValue(name);
						contentHeaders[name] = response.GetContentHeaderValue(name);
					}

					return new DownloadHttpResponseResult(responseHeaders, contentHeaders);
				}
			}
		}

		private async Task CopyToFileAsync(IHttpResponseMessage response, IFile file, CancellationToken cancellationToken)
		{
			// A response without a content length reports a total of 0 in every progress event.
			ulong totalLength = response.ContentLength ?? 0;
			ulong processedLength = 0;
			var buffer = new byte[BufferSize];
			using (Stream stream = await response.AsStreamForReadAsync())
			using (Stream fileStream = await file.OpenStreamForWriteAsync(cancellationToken))
			{
				int read;
				// The loop ends when a read returns 0, which marks the end of the body.
				while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
				{
					await fileStream.WriteAsync(buffer, 0, read, cancellationToken);
					processedLength += (ulong)read;
					ProgressOfDownloadChanged?.Invoke(this, new DownloaderProgressChangedEventArgs(processedLength, totalLength));
				}
			}
		}
	}
}
