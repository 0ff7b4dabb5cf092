/*
 * HTTP client contract that sends the NetworkClientContent types. Default headers, including a
 * session id, are set on the client itself rather than passed per call. DELETE, GET, POST and PUT
 * each come with and without a CancellationToken, GET can also choose buffered or streamed
 * reading, and POST has one overload per content kind. The client is disposable.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DalleZo.Core.Interfaces.NetworkCommunication
{
    public interface INetworkClient : IDisposable
    {
        void AddDefaultRequestHeader(string name, string value);

        void AddSessionIdToRequestHeader(string sessionId);

        Task<IHttpResponseMessage> DeleteAsync(string requestUri, CancellationToken cancellationToken);

        Task<IHttpResponseMessage> DeleteAsync(string requestUri);

        Task<IHttpResponseMessage> GetAsync(string requestUri, CancellationToken cancellationToken);

        Task<IHttpResponseMessage> GetAsync(string requestUri, HttpCompletionOption completionOption, CancellationToken cancellationToken);

        Task<IHttpResponseMessage> GetAsync(string requestUri);

        Task<IHttpResponseMessage> GetAsync(string requestUri, HttpCompletionOption completionOption);

        /// <summary>
        /// The overload is picked at compile time from the static type of the content, and none
        /// takes the NetworkClientContent base, so a variable of that base type cannot be passed.
        /// </summary>
        Task<IHttpResponseMessage> PostAsync(string requestUri, NetworkClientStringContent content, CancellationToken cancellationToken);

        Task<IHttpResponseMessage> PostAsync(string requestUri, NetworkClientStreamContent content, CancellationToken cancellationToken);

        Task<IHttpResponseMessage> PostAsync(string requestUri, NetworkClientChunkedDataContent content, CancellationToken cancellationToken);

        Task<IHttpResponseMessage> PostAsync(string requestUri, NetworkClientMultipartContent content, CancellationToken cancellationToken);

        Task<IHttpResponseMessage> PostAsync(string requestUri, NetworkClientStringContent content);

        Task<IHttpResponseMessage> PostAsync(string requestUri, NetworkClientStreamContent content);

        Task<IHttpResponseMessage> PostAsync(string requestUri, NetworkClientChunkedDataContent content);

        Task<IHttpResponseMessage> PostAsync(string requestUri, NetworkClientMultipartContent content);

        /// <summary>
        /// PUT accepts only stream content.
        /// </summary>
        Task<IHttpResponseMessage> PutAsync(string requestUri, NetworkClientStreamContent content, CancellationToken cancellationToken);

        Task<IHttpResponseMessage> PutAsync(string requestUri, NetworkClientStreamContent content);
    }
}
