// Stand-in for Java.Net: URL and HttpURLConnection do real HTTP through HttpClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;

namespace Java.Net
{
    public enum HttpStatus
    {
        Ok = 200,
        Created = 201,
        Accepted = 202,
        NoContent = 204,
        Partial = 206,
        MovedPerm = 301,
        MovedTemp = 302,
        NotModified = 304,
        BadRequest = 400,
        Unauthorized = 401,
        Forbidden = 403,
        NotFound = 404,
        Conflict = 409,
        InternalError = 500,
        Unavailable = 503,
    }

    public class ProtocolException : Java.IO.IOException
    {
        public ProtocolException(string message)
            : base(message)
        {
        }
    }

    public class SocketTimeoutException : Java.IO.IOException
    {
        public SocketTimeoutException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class URL : Java.Lang.Object
    {
        private readonly Uri _uri;

        public URL(string spec)
        {
            // A malformed spec throws .NET's UriFormatException here, while Java throws
            // MalformedURLException.
            _uri = new Uri(spec);
        }

        public string Protocol
        {
            get { return _uri.Scheme; }
        }

        public string Host
        {
            get { return _uri.Host; }
        }

        /// <summary>
        /// Any scheme other than https gets an HttpURLConnection here, whereas Java picks a handler
        /// per protocol, such as file or ftp.
        /// </summary>
        public URLConnection OpenConnection()
        {
            if (_uri.Scheme == Uri.UriSchemeHttps)
            {
                return new Javax.Net.Ssl.HttpsURLConnection(_uri);
            }

            return new HttpURLConnection(_uri);
        }

        public override string ToString()
        {
            return _uri.AbsoluteUri;
        }
    }

    public abstract class URLConnection : Java.Lang.Object
    {
        protected URLConnection(Uri uri)
        {
            Url = uri;
        }

        public Uri Url { get; private set; }

        public int ConnectTimeout { get; set; }

        public int ReadTimeout { get; set; }

        public bool DoInput { get; set; } = true;

        public bool DoOutput { get; set; }

        /// <summary>
        /// DoInput and UseCaches are stored but never read by this stub. UseCaches starts false
        /// here, while Java takes its default from defaultUseCaches.
        /// </summary>
        public bool UseCaches { get; set; }
    }

    /// <summary>
    /// The request goes out when the response is first asked for (ResponseCode, InputStream,
    /// headers); the body written to OutputStream is sent with it.
    /// </summary>
    public class HttpURLConnection : URLConnection
    {
        private readonly List<KeyValuePair<string, string>> _requestProperties = new List<KeyValuePair<string, string>>();
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        /// <summary>
        /// The whole body is buffered in memory and sent in one go by Connect, unlike Java, which
        /// streams it to the socket when fixed-length or chunked mode is set.
        /// </summary>
        private MemoryStream _outputStream;
        private long _fixedLength = -1;
        private bool _chunked;
        private HttpClient _client;
        private HttpResponseMessage _response;
        private Stream _responseStream;
        private Java.IO.IOException _connectException;

        public HttpURLConnection(Uri uri)
            : base(uri)
        {
        }

        public string RequestMethod { get; set; } = "GET";

        public bool InstanceFollowRedirects { get; set; } = true;

        public void SetRequestProperty(string key, string value)
        {
            _requestProperties.RemoveAll(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase));
            _requestProperties.Add(new KeyValuePair<string, string>(key, value));
        }

        public void AddRequestProperty(string key, string value)
        {
            _requestProperties.Add(new KeyValuePair<string, string>(key, value));
        }

        public string GetRequestProperty(string key)
        {
            return _requestProperties.LastOrDefault(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase)).Value;
        }

        public void SetFixedLengthStreamingMode(int contentLength)
        {
            SetFixedLengthStreamingMode((long)contentLength);
        }

        public void SetFixedLengthStreamingMode(long contentLength)
        {
            ThrowIfConnected();
            // The length only stops chunked mode. Whatever bytes were written are sent, whereas
            // Java rejects a body whose byte count differs from this length.
            _fixedLength = contentLength;
        }

        /// <summary>
        /// chunkLength is ignored. Only chunked transfer itself is requested.
        /// </summary>
        public void SetChunkedStreamingMode(int chunkLength)
        {
            ThrowIfConnected();
            _chunked = true;
        }

        public Stream OutputStream
        {
            get
            {
                if (!DoOutput)
                {
                    throw new ProtocolException("cannot write to a URLConnection if doOutput=false - call setDoOutput(true)");
                }

                ThrowIfConnected();
                if (_outputStream == null)
                {
                    _outputStream = new MemoryStream();
                }

                return _outputStream;
            }
        }

        public HttpStatus ResponseCode
        {
            get
            {
                Connect();
                return (HttpStatus)(int)_response.StatusCode;
            }
        }

        public string ResponseMessage
        {
            get
            {
                Connect();
                return _response.ReasonPhrase;
            }
        }

        /// <summary>
        /// Throws for an error status, as Java does; the body is then in ErrorStream.
        /// </summary>
        public Stream InputStream
        {
            get
            {
                Connect();
                int code = (int)_response.StatusCode;
                if (code >= 400)
                {
                    if (code == 404 || code == 410)
                    {
                        throw new Java.IO.FileNotFoundException(Url.AbsoluteUri);
                    }

                    throw new Java.IO.IOException("Server returned HTTP response code: " + code + " for URL: " + Url.AbsoluteUri);
                }

                return _responseStream;
            }
        }

        public Stream ErrorStream
        {
            get
            {
                if (_response == null || (int)_response.StatusCode < 400)
                {
                    return null;
                }

                return _responseStream;
            }
        }

        /// <summary>
        /// Unlike Java, the map has no null key holding the status line.
        /// </summary>
        public IDictionary<string, IList<string>> HeaderFields
        {
            get
            {
                Connect();
                var result = new Dictionary<string, IList<string>>(StringComparer.OrdinalIgnoreCase);
                foreach (var header in _response.Headers.Concat(_response.Content.Headers))
                {
                    result[header.Key] = header.Value.ToList();
                }

                // The response's headers, read-only as in Java.
                return new System.Collections.ObjectModel.ReadOnlyDictionary<string, IList<string>>(result);
            }
        }

        public string GetHeaderField(string name)
        {
            IList<string> values;
            return HeaderFields.TryGetValue(name, out values) ? values.LastOrDefault() : null;
        }

        public long ContentLengthLong
        {
            get
            {
                Connect();
                return _response.Content.Headers.ContentLength ?? -1;
            }
        }

        /// <summary>
        /// A length above int.MaxValue wraps around in this cast, where Java's getContentLength
        /// returns -1.
        /// </summary>
        public int ContentLength
        {
            get { return (int)ContentLengthLong; }
        }

        public string ContentType
        {
            get { return GetHeaderField("Content-Type"); }
        }

        public string ContentEncoding
        {
            get { return GetHeaderField("Content-Encoding"); }
        }

        public void Connect()
        {
            if (_response != null)
            {
                return;
            }

            // As in Java, a failed attempt is remembered and not sent again.
            if (_connectException != null)
            {
                throw _connectException;
            }

            var handler = new SocketsHttpHandler();
            handler.AllowAutoRedirect = InstanceFollowRedirects;
            if (ConnectTimeout > 0)
            {
                handler.ConnectTimeout = TimeSpan.FromMilliseconds(ConnectTimeout);
            }

            // Like Java, gzip is asked for and unpacked only when the caller did not ask for an
            // encoding itself.
            if (GetRequestProperty("Accept-Encoding") == null)
            {
                handler.AutomaticDecompression = DecompressionMethods.GZip;
            }

            ApplyTls(handler);

            _client = new HttpClient(handler);
            // The ReadTimeout value bounds the whole exchange here, together with ConnectTimeout
            // (for example, 5000 + 10000 gives 15 seconds in total). Java applies ReadTimeout to
            // each blocking read instead.
            _client.Timeout = ReadTimeout > 0 ? TimeSpan.FromMilliseconds((long)ConnectTimeout + ReadTimeout) : Timeout.InfiniteTimeSpan;

            var request = new HttpRequestMessage(new HttpMethod(RequestMethod), Url);
            if (_outputStream != null || RequestMethod == "POST" || RequestMethod == "PUT")
            {
                request.Content = new ByteArrayContent(_outputStream != null ? _outputStream.ToArray() : new byte[0]);
            }

            foreach (var property in _requestProperties)
            {
                if (!request.Headers.TryAddWithoutValidation(property.Key, property.Value) && request.Content != null)
                {
                    request.Content.Headers.Remove(property.Key);
                    request.Content.Headers.TryAddWithoutValidation(property.Key, property.Value);
                }
            }

            if (_chunked && _fixedLength < 0)
            {
                request.Headers.TransferEncodingChunked = true;
            }

            try
            {
                _response = _client.Send(request, HttpCompletionOption.ResponseHeadersRead, _cancellation.Token);
                _responseStream = _response.Content.ReadAsStream();
            }
            catch (System.Threading.Tasks.TaskCanceledException ex) when (!_cancellation.IsCancellationRequested)
            {
                _connectException = new SocketTimeoutException(ex.Message, ex);
                throw _connectException;
            }
            catch (System.Exception ex) when (!(ex is Java.Lang.Throwable))
            {
                _connectException = new Java.IO.IOException(ex.Message, ex);
                throw _connectException;
            }
        }

        public void Disconnect()
        {
            _cancellation.Cancel();
            _responseStream?.Dispose();
            _response?.Dispose();
            _client?.Dispose();
        }

        internal virtual void ApplyTls(SocketsHttpHandler handler)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Disconnect();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Throws the general Java.Lang.Exception, whereas Java throws
        /// IllegalStateException("Already connected").
        /// </summary>
        private void ThrowIfConnected()
        {
            if (_response != null)
            {
                throw new Java.Lang.Exception("Already connected");
            }
        }
    }
}
