/*
 * Performs one lazy GET against a fixed address and exposes the response body and its length. The
 * first call to either GetStreamForRead or ContentLenght sends the request and keeps the response,
 * so later calls reuse it. Dispose releases the response and then the client, which this reader
 * owns.
 */
using System;
using System.IO;
using DalleZo.Core.Interfaces.NetworkCommunication;

namespace Ixritec.SalesFolderService.Client.Core.NetworkCommunication.Reading
{
    public class HttpNetworkReader : INetworkReader
    {
        readonly INetworkClient _networkClient;
        readonly string _address;
        IHttpResponseMessage _httpResponseMessage;

        public HttpNetworkReader( 
            INetworkClient networkClient,
            string address)
        {
            _networkClient = networkClient;
            _address = address;
        }

        public void Dispose()
        {
            if (_httpResponseMessage != null)
            {
                _httpResponseMessage.Dispose();
                _httpResponseMessage = null;
            }

            _networkClient.Dispose();
        }

        public Stream GetStreamForRead()
        {
            InitializeResponseStreamIfNecessary();

            return _httpResponseMessage.AsStreamForReadAsync().Result;
        }

        public long ContentLenght => GetContentLength();

        void InitializeResponseStreamIfNecessary()
        {
            if (_httpResponseMessage == null)
            {
                // Blocks on the request. The success check runs once, right after the response
                // arrives.
                _httpResponseMessage = _networkClient.GetAsync(_address).Result;
                _httpResponseMessage.EnsureSuccessStatusCode();
            }
        }

        long GetContentLength()
        {
            InitializeResponseStreamIfNecessary();
            // The typed length wins, and the header lookups run only when it is absent.
            ulong? contentLength = _httpResponseMessage.ContentLength;
            if (contentLength.HasValue)
            {
                return (long)contentLength;
            }
            return GetContentLentgthFromResponseHeader();
        }

        long GetContentLentgthFromResponseHeader()
        {
            // Tries the response headers first, then the content headers, both under the name as
            // written. A result of -1 means no parseable length, and Downloader treats that as
            // unknown and does not verify it.
            var responseHeaderValue = _httpResponseMessage.GetHeaderValue("ContentLength");
            if (!Int64.TryParse(responseHeaderValue, out long contetLength))
            {
                var contentHeaderValue = _httpResponseMessage.GetContentHeaderValue("ContentLength");
                if (!Int64.TryParse(contentHeaderValue, out contetLength))
                {
                    return -1;
                }
            }
            return contetLength;
        }
    }
}
