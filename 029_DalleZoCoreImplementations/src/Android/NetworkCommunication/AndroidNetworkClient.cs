/*
 * Sends HTTP requests through the platform's HttpURLConnection, adding per-instance default
 * headers, optional Basic credentials and, for https, a TLS context built from an optional client
 * certificate. Each public request method passes a lambda to IssueHttpRequest, which disposes the
 * previous connection, opens a new one, applies timeouts and headers, then runs the lambda to set
 * the method and write the body. Failures come back as NetworkCommunicationException, or as
 * OperationCanceledException once the token is cancelled. The instance holds one connection at a
 * time, so requests on it are meant to follow one another. Work runs synchronously on the caller's
 * thread and the returned tasks are already completed.
 */
using Android.Util;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using DalleZo.Core.Interfaces.NetworkCommunication;
using System.Net.Http;
using System.Threading.Tasks;
using HttpCompletionOption = DalleZo.Core.Interfaces.NetworkCommunication.HttpCompletionOption;
using Java.Net;
using System.Net.Http.Headers;
using Javax.Net.Ssl;
using Java.Security;
using DalleZo.Core.Implementations.NetworkCommunication;
using Java.Security.Cert;
using Uri = System.Uri;
using Java.IO;
using System.IO;
using System.Threading;

namespace DalleZo.Core.Implementations.Android.NetworkCommunication
{
	public class AndroidNetworkClient : INetworkClient, IDisposable
	{
		/// <summary>
		/// Copy buffer of 10 * 1024 = 10240 bytes, used by CopyStream and by multipart stream
		/// parts; each read moves at most this many bytes.
		/// </summary>
		private const int BufferSize = 10 * 1024;

		private readonly ClientCertificate _clientCertificate;

		private readonly ServerCredential _serverCredential;

		/// <summary>
		/// One TLS context per client certificate, keyed by the certificate object, so its key
		/// store is built only on the first https request that uses it.
		/// </summary>
		private readonly Dictionary<AndroidClientCertificate, SSLContext> _contextStores;

		/// <summary>
		/// Default headers are set on every request after the Authorization header, so a default
		/// named Authorization replaces the credential header, because SetRequestProperty
		/// overwrites.
		/// </summary>
		private readonly Dictionary<string, string> _headers;

		/// <summary>
		/// Connection of the latest request; responses are built on it, so the next request or
		/// Dispose disposes the connection an earlier response was built on.
		/// </summary>
		private HttpURLConnection _connection;
		/// <summary>
		/// Links the current request's token to disconnecting _connection; a default-valued
		/// registration disposes as a no-op, so it can be disposed before any request has run.
		/// </summary>
		private CancellationTokenRegistration _cancellationTokenRegistration;

		public AndroidNetworkClient(ClientCertificate clientCertificate, ServerCredential serverCredential)
		{
			_clientCertificate = clientCertificate;
			_serverCredential = serverCredential;

			_contextStores = new Dictionary<AndroidClientCertificate, SSLContext>();
			_headers = new Dictionary<string, string>();
		}

		public void Dispose()
		{
			_contextStores.Clear();
			_headers.Clear();

			_cancellationTokenRegistration.Dispose();

			if (_connection != null)
			{
				_connection.Dispose();
				_connection = null;
			}
		}

		/// <summary>
		/// The request runs synchronously; cancellation is checked once more just before the
		/// response object is built on the connection.
		/// </summary>
		public Task<IHttpResponseMessage> GetAsync(string requestUri, CancellationToken cancellationToken)
		{
			IHttpResponseMessage response = null;
			IssueHttpRequest(requestUri, connection =>
			{
				cancellationToken.ThrowIfCancellationRequested();

				response = new AndroidHttpResponseMessage(connection);
			}, cancellationToken);

			return Task.FromResult(response);
		}

		public Task<IHttpResponseMessage> GetAsync(string requestUri, HttpCompletionOption completionOption,
			CancellationToken cancellationToken)
		{
			IHttpResponseMessage response = null;
			IssueHttpRequest(requestUri, connection =>
			{
				cancellationToken.ThrowIfCancellationRequested();

				response = new AndroidHttpResponseMessage(connection);
			}, cancellationToken);

			return Task.FromResult(response);
		}

		public Task<IHttpResponseMessage> PostAsync(string requestUri, NetworkClientStringContent content,
			CancellationToken cancellationToken)
		{
			IHttpResponseMessage response = null;
			IssueHttpRequest(requestUri, connection =>
			{
				cancellationToken.ThrowIfCancellationRequested();

				connection.RequestMethod = "POST";
				connection.DoOutput = true;

				// Content-Type is sent only when the content sets one.
				if (content.ContentType != null)
				{
					connection.SetRequestProperty("Content-Type", content.ContentType);
				}

				try
				{
					// Declares the body length in UTF-8 bytes, which matches what the StreamWriter
					// below writes, since it encodes UTF-8 by default; "héllo" is 5 characters but
					// 6 bytes. If this throws, for example on null text, the catch switches to
					// chunked mode, where 0 lets the platform pick the chunk size.
					connection.SetFixedLengthStreamingMode(Encoding.UTF8.GetBytes(content.Content).Length);
				}
				catch
				{
					connection.SetChunkedStreamingMode(0);
				}

				// Disposing the writer flushes the text and closes the connection's output stream,
				// which ends the request body.
				using (StreamWriter writer = new StreamWriter(connection.OutputStream))
				{
					writer.Write(content.Content);
				}

				response = new AndroidHttpResponseMessage(connection);
			}, cancellationToken);

			return Task.FromResult(response);
		}

		public Task<IHttpResponseMessage> PostAsync(string requestUri, NetworkClientStreamContent content, CancellationToken cancellationToken)
		{
			IHttpResponseMessage response = null;
			IssueHttpRequest(requestUri, connection =>
			{
				cancellationToken.ThrowIfCancellationRequested();

				connection.RequestMethod = "POST";
				connection.DoOutput = true;

				if (content.ContentType != null)
				{
					connection.SetRequestProperty("Content-Type", content.ContentType);
				}

				try
				{
					// Stream.Length throws NotSupportedException on streams that cannot seek, so
					// such bodies fall back to chunked transfer.
					connection.SetFixedLengthStreamingMode(content.Content.Length);
				}
				catch
				{
					connection.SetChunkedStreamingMode(0);
				}

				using (Stream outputStream = connection.OutputStream)
				{
					CopyStream(content.Content, outputStream, cancellationToken);
				}

				response = new AndroidHttpResponseMessage(connection);
			}, cancellationToken);

			return Task.FromResult(response);
		}

		public Task<IHttpResponseMessage> PostAsync(string requestUri, NetworkClientChunkedDataContent content, CancellationToken cancellationToken)
		{
			IHttpResponseMessage response = null;
			IssueHttpRequest(requestUri, connection =>
			{
				cancellationToken.ThrowIfCancellationRequested();

				connection.RequestMethod = "POST";
				connection.DoOutput = true;

				if (content.ContentType != null)
				{
					connection.SetRequestProperty("Content-Type", content.ContentType);
				}

				try
				{
					connection.SetFixedLengthStreamingMode(content.Content.Length);
				}
				catch
				{
					connection.SetChunkedStreamingMode(0);
				}

				using (connection.OutputStream)
				{
					// Cancellation is checked before each chunk, so a cancelled token stops the
					// upload between chunks.
					foreach (var chunk in content.Content.GetChunks())
					{
						cancellationToken.ThrowIfCancellationRequested();
						connection.OutputStream.Write(chunk, 0, chunk.Length);
					}
				}

				response = new AndroidHttpResponseMessage(connection);
			}, cancellationToken);

			return Task.FromResult(response);
		}

		public Task<IHttpResponseMessage> PostAsync(string requestUri, NetworkClientMultipartContent content, CancellationToken cancellationToken)
		{
			IHttpResponseMessage response = null;

			// Each part is framed as --boundary CRLF, optional Content-Disposition and
			// Content-Type lines, a blank line, the data and CRLF, and the body ends with
			// --boundary-- CRLF. For boundary B and a form-data field x with value 1 this gives
			// "--B\r\nContent-Disposition: form-data; name=\"x\"\r\n\r\n1\r\n--B--\r\n".
			const string lineEnd = "\r\n";
			const string twoHyphens = "--";

			IssueHttpRequest(requestUri, connection =>
			{
				// No streaming mode is set for multipart, so the platform buffers the whole body
				// in memory before sending it.
				connection.RequestMethod = "POST";
				connection.DoOutput = true;
				connection.DoInput = true;
				connection.UseCaches = false;
				connection.SetRequestProperty("Content-Type", "multipart/form-data; boundary=" + content.Boundary);

				// WriteBytes writes only the low byte of each char, so boundary and header strings
				// go out one byte per character; part data is written as raw bytes.
				DataOutputStream request = new DataOutputStream(connection.OutputStream);

				// Items of any type other than the three handled below write nothing.
				foreach (var item in content)
				{
					if (item is NetworkClientStringContent)
					{
						NetworkClientStringContent stringContent = (NetworkClientStringContent)item;

						request.WriteBytes(twoHyphens + content.Boundary);
						request.WriteBytes(lineEnd);

						if (stringContent.ContentDispositionType != null)
						{
							request.WriteBytes("Content-Disposition: "
								+ stringContent.ContentDispositionType
								+ "; name=\"" + stringContent.ContentDispositionName
								+ "\"");
							request.WriteBytes(lineEnd);
						}

						if (stringContent.ContentType != null)
						{
							request.WriteBytes("Content-Type: " + stringContent.ContentType);
							request.WriteBytes(lineEnd);
						}

						request.WriteBytes(lineEnd);
						// The text is sent as UTF-8 bytes.
						byte[] stringBytes = Encoding.UTF8.GetBytes(stringContent.Content);
						request.Write(stringBytes, 0, stringBytes.Length);
						request.WriteBytes(lineEnd);
					}
					else if (item is NetworkClientStreamContent)
					{
						NetworkClientStreamContent streamContent = (NetworkClientStreamContent)item;
						request.WriteBytes(twoHyphens + content.Boundary);
						request.WriteBytes(lineEnd);
						if (streamContent.ContentDispositionType != null)
						{
							request.WriteBytes("Content-Disposition: "
								+ streamContent.ContentDispositionType
								+ "; name=\"" + streamContent.ContentDispositionName
								+ "\"");
							request.WriteBytes(lineEnd);
						}

						if (streamContent.ContentType != null)
						{
							request.WriteBytes("Content-Type: " + streamContent.ContentType);
							request.WriteBytes(lineEnd);
						}

						request.WriteBytes(lineEnd);

						// create a buffer of maximum size
						byte[] buffer = new byte[BufferSize];
						int bytesRead;
						// Cancellation is checked after each read of up to BufferSize bytes,
						// before that block is written.
						while ((bytesRead = streamContent.Content.Read(buffer, 0, buffer.Length)) > 0)
						{
							cancellationToken.ThrowIfCancellationRequested();
							request.Write(buffer, 0, bytesRead);
						}

						request.WriteBytes(lineEnd);
					}
					else if (item is NetworkClientChunkedDataContent)
					{
						NetworkClientChunkedDataContent chunkedContent = (NetworkClientChunkedDataContent)item;
						request.WriteBytes(twoHyphens + content.Boundary);
						request.WriteBytes(lineEnd);
						if (chunkedContent.ContentDispositionType != null)
						{
							request.WriteBytes("Content-Disposition: "
								+ chunkedContent.ContentDispositionType
								+ "; name=\"" + chunkedContent.ContentDispositionName
								+ "\"");
							request.WriteBytes(lineEnd);
						}

						if (chunkedContent.ContentType != null)
						{
							request.WriteBytes("Content-Type: " + chunkedContent.ContentType);
							request.WriteBytes(lineEnd);
						}

						request.WriteBytes(lineEnd);

						foreach (var chunk in chunkedContent.Content.GetChunks())
						{
							cancellationToken.ThrowIfCancellationRequested();
							request.Write(chunk, 0, chunk.Length);
						}

						request.WriteBytes(lineEnd);
					}
				}

				// The boundary followed by two hyphens closes the body.
				request.WriteBytes(twoHyphens + content.Boundary + twoHyphens + lineEnd);

				response = new AndroidHttpResponseMessage(connection);
			}, cancellationToken);

			return Task.FromResult(response);
		}

		public Task<IHttpResponseMessage> PutAsync(string requestUri, NetworkClientStreamContent content, CancellationToken cancellationToken)
		{
			IHttpResponseMessage response = null;
			// Same body handling as the stream POST, with the method set to PUT.
			IssueHttpRequest(requestUri, connection =>
			{
				cancellationToken.ThrowIfCancellationRequested();

				connection.RequestMethod = "PUT";
				connection.DoOutput = true;

				if (content.ContentType != null)
				{
					connection.SetRequestProperty("Content-Type", content.ContentType);
				}

				try
				{
					connection.SetFixedLengthStreamingMode(content.Content.Length);
				}
				catch
				{
					connection.SetChunkedStreamingMode(0);
				}

				using (Stream outputStream = connection.OutputStream)
				{
					CopyStream(content.Content, outputStream, cancellationToken);
				}

				response = new AndroidHttpResponseMessage(connection);
			}, cancellationToken);
			return Task.FromResult(response);
		}

		public Task<IHttpResponseMessage> DeleteAsync(string requestUri, CancellationToken cancellationToken)
		{
			IHttpResponseMessage response = null;
			IssueHttpRequest(requestUri, connection =>
			{
				// DELETE sends no body; only the method changes from the default GET.
				cancellationToken.ThrowIfCancellationRequested();

				connection.RequestMethod = "DELETE";
				response = new AndroidHttpResponseMessage(connection);
			}, cancellationToken);

			return Task.FromResult(response);
		}

		/// <summary>
		/// This and the following overloads pass CancellationToken.None, so their requests cannot
		/// be cancelled.
		/// </summary>
		public async Task<IHttpResponseMessage> GetAsync(string requestUri)
		{
			return await GetAsync(requestUri, CancellationToken.None).ConfigureAwait(false);
		}

		public async Task<IHttpResponseMessage> GetAsync(string requestUri, HttpCompletionOption completionOption)
		{
			return await GetAsync(requestUri, completionOption, CancellationToken.None).ConfigureAwait(false);
		}

		public async Task<IHttpResponseMessage> PostAsync(string requestUri, NetworkClientStringContent content)
		{
			return await PostAsync(requestUri, content, CancellationToken.None).ConfigureAwait(false);
		}

		public async Task<IHttpResponseMessage> PostAsync(string requestUri, NetworkClientStreamContent content)
		{
			return await PostAsync(requestUri, content, CancellationToken.None).ConfigureAwait(false);
		}

		public async Task<IHttpResponseMessage> PostAsync(string requestUri, NetworkClientChunkedDataContent content)
		{
			return await PostAsync(requestUri, content, CancellationToken.None).ConfigureAwait(false);
		}

		public async Task<IHttpResponseMessage> PostAsync(string requestUri, NetworkClientMultipartContent content)
		{
			return await PostAsync(requestUri, content, CancellationToken.None).ConfigureAwait(false);
		}

		public async Task<IHttpResponseMessage> PutAsync(string requestUri, NetworkClientStreamContent content)
		{
			return await PutAsync(requestUri, content, CancellationToken.None).ConfigureAwait(false);
		}

		public async Task<IHttpResponseMessage> DeleteAsync(string requestUri)
		{
			return await DeleteAsync(requestUri, CancellationToken.None).ConfigureAwait(false);
		}

		public void AddSessionIdToRequestHeader(string sessionId)
		{
			AddDefaultRequestHeader("SessionId", sessionId);
		}

		/// <summary>
		/// Adds or replaces a header for all later requests on this instance; the last value given
		/// for a name wins.
		/// </summary>
		public void AddDefaultRequestHeader(string name, string value)
		{
			if (!_headers.ContainsKey(name))
			{
				_headers.Add(name, value);
			}
			else
			{
				_headers[name] = value;
			}
		}

		private void IssueHttpRequest(string url, System.Action<HttpURLConnection> action, CancellationToken cancellationToken)
		{
			// The old connection is disposed first, then the old registration is replaced, so a
			// late cancel of an earlier call cannot disconnect the new connection.
			if (_connection != null)
			{
				_connection.Dispose();
				_connection = null;
			}

			_cancellationTokenRegistration.Dispose();
			// Cancelling disconnects the connection, which makes a blocked read or write fail; the
			// catch blocks below then report OperationCanceledException. ObjectDisposedException
			// is ignored for a connection already disposed.
			_cancellationTokenRegistration = cancellationToken.Register(() =>
			{
				try
				{
					_connection?.Disconnect();
				}
				catch (System.ObjectDisposedException) { }
			});
			try
			{
				_connection = OpenConnection(url);

				if (_serverCredential != null)
				{
					_connection.SetRequestProperty("Authorization", GetValueForHttpHeader(_serverCredential));
				}

				// 600000 ms is ten minutes, both for connecting and for each read.
				_connection.ConnectTimeout = 600000;
				_connection.ReadTimeout = 600000;

				foreach (var header in _headers)
				{
					_connection.SetRequestProperty(header.Key, header.Value);
				}

				action.Invoke(_connection);
			}
			catch (AggregateException ex)
			{
				// AggregateException is unwrapped, so the caller sees its inner exception inside
				// NetworkCommunicationException.
				if (cancellationToken.IsCancellationRequested)
				{
					throw new OperationCanceledException();
				}

				throw new NetworkCommunicationException(ex.InnerException);
			}
			catch (System.Exception ex)
			{
				if (cancellationToken.IsCancellationRequested)
				{
					throw new OperationCanceledException();
				}

				// If opening failed, _connection is still null and only the exception is wrapped;
				// otherwise status code and message are added when they can be read.
				if (_connection != null)
				{
                    System.Int32? statusCode = TryGetResponseCode();
					string responseMessage = TryGetResponseMessage();

					throw new NetworkCommunicationException(ex, statusCode, responseMessage);
				}

				throw new NetworkCommunicationException(ex);
			}
		}

		private string TryGetResponseMessage()
		{
			try
			{
				return _connection.ResponseMessage;
			}
			catch (System.Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Reading ResponseCode may contact the server, so any failure here yields null instead of
		/// a second exception.
		/// </summary>
		private System.Int32? TryGetResponseCode()
		{
			try
			{
				return (System.Int32)_connection.ResponseCode;
			}
			catch (System.Exception)
			{
				return null;
			}
		}

		private HttpURLConnection OpenConnection(string address)
		{
			// The https branch is picked by a case-sensitive prefix test. Both branches parse the
			// address with System.Uri first, so a relative or malformed address throws
			// UriFormatException, which IssueHttpRequest wraps.
			if (address.StartsWith("https"))
			{
				SSLContext context;

				if (_clientCertificate != null)
				{
					AndroidClientCertificate certificate = (AndroidClientCertificate)_clientCertificate;
					if (!_contextStores.ContainsKey(certificate))
					{
						// Builds an in-memory PKCS12 store holding only the certificate's private
						// key and chain under its alias, with no password, and turns it into key
						// managers for the TLS context.
						KeyManagerFactory kmf = KeyManagerFactory.GetInstance("X509");
						KeyStore clientKeyStore = KeyStore.GetInstance("PKCS12");

						clientKeyStore.Load(null, null);
						clientKeyStore.SetKeyEntry(certificate.Alias, certificate.PrivateKey, null,
							certificate.Chain);
						kmf.Init(clientKeyStore, null);
						_contextStores.Add(certificate, GetSslContextForClientKeyManagers(kmf.GetKeyManagers()));
					}
					context = _contextStores[certificate];
				}
				else
				{
					// Without a client certificate, a fresh context with no key managers is made
					// on every https request.
					context = GetSslContextForClientKeyManagers(null);
				}

				Uri uri = new Uri(address);
				URL url = new URL(uri.AbsoluteUri);
				HttpsURLConnection httpsUrlConnection = (HttpsURLConnection)url.OpenConnection();
				httpsUrlConnection.SSLSocketFactory = context.SocketFactory;

				return httpsUrlConnection;
			}
			else
			{
				Uri uri = new Uri(address);
				URL url = new URL(uri.AbsoluteUri);
				return (HttpURLConnection)url.OpenConnection();
			}
		}

		private static SSLContext GetSslContextForClientKeyManagers(IKeyManager[] clientKeyManagers)
		{
			// Null trust managers make the TLS context use the platform's default trust store.
			SSLContext context = SSLContext.GetInstance("TLS");
			context.Init(
				clientKeyManagers,
				null,
				new SecureRandom());

			return context;
		}

		private string GetValueForHttpHeader(ServerCredential serverCredential)
		{
			// Basic scheme: base64 of the UTF-8 text "user:password"; user a with password b gives
			// "a:b", encoded "YTpi", so the header is "Basic YTpi".
			string credentials = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(serverCredential.UserName + ":" + serverCredential.Password));
			return "Basic " + credentials;
		}

		/// <summary>
		/// Copies until Read returns 0, checking cancellation before each block is written; the
		/// input is read from its current position and is not rewound.
		/// </summary>
		public static void CopyStream(Stream input, Stream output, CancellationToken cancellationToken)
		{
			byte[] buffer = new byte[BufferSize];
			int bytesRead;
			while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
			{
				cancellationToken.ThrowIfCancellationRequested();
				output.Write(buffer, 0, bytesRead);
			}
		}
	}
}
