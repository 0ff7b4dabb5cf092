using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using DalleZo.Core.Implementations.NetworkCommunication;
using DalleZo.Core.Interfaces.NetworkCommunication;
using Java.Net;

namespace DalleZo.Core.Implementations.Android.NetworkCommunication
{
    /// <summary>
    /// The response of an HttpURLConnection. The status is read in the constructor, which sends
    /// the request, so send failures surface inside the client's request handling.
    /// </summary>
    public class AndroidHttpResponseMessage : IHttpResponseMessage
    {
        private readonly HttpURLConnection _connection;
        private readonly HttpStatusCode _statusCode;

        public AndroidHttpResponseMessage(HttpURLConnection connection)
        {
            _connection = connection;
            _statusCode = (HttpStatusCode)(int)connection.ResponseCode;
        }

        public bool IsSuccessStatusCode => (int)_statusCode >= 200 && (int)_statusCode <= 299;

        public HttpStatusCode StatusCode => _statusCode;

        public ulong? ContentLength
        {
            get
            {
                long length = _connection.ContentLengthLong;
                return length < 0 ? (ulong?)null : (ulong)length;
            }
        }

        public async Task<string> ReadAsStringAsync()
        {
            using (var reader = new StreamReader(GetBodyStream()))
            {
                return await reader.ReadToEndAsync().ConfigureAwait(false);
            }
        }

        public Task<Stream> AsStreamForReadAsync()
        {
            return Task.FromResult(GetBodyStream());
        }

        /// <summary>
        /// An error status becomes a NetworkCommunicationException carrying the status.
        /// </summary>
        public IHttpResponseMessage EnsureSuccessStatusCode()
        {
            if (!IsSuccessStatusCode)
            {
                string message = $"Response status code does not indicate success: {(int)_statusCode} ({_connection.ResponseMessage}).";
                throw new NetworkCommunicationException(new HttpRequestException(message), (int)_statusCode, _connection.ResponseMessage);
            }

            return this;
        }

        public string GetHeaderValue(string key)
        {
            return _connection.GetHeaderField(key);
        }

        public string GetContentHeaderValue(string key)
        {
            return _connection.GetHeaderField(key);
        }

        public void Dispose()
        {
            _connection.Disconnect();
        }

        /// <summary>
        /// For an error status the body is the error stream, as the input stream throws then.
        /// </summary>
        private Stream GetBodyStream()
        {
            return IsSuccessStatusCode ? _connection.InputStream : (_connection.ErrorStream ?? Stream.Null);
        }
    }
}
