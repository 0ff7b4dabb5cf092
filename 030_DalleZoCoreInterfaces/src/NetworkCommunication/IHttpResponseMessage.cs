/*
 * HTTP response contract covering the status, an optional content length, the body read as a
 * string or a stream, and header lookups. EnsureSuccessStatusCode returns the response type, so
 * calls can chain.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace DalleZo.Core.Interfaces.NetworkCommunication
{
    public interface IHttpResponseMessage : IDisposable
    {
        bool IsSuccessStatusCode { get; }
        HttpStatusCode StatusCode { get; }
        ulong? ContentLength { get; }
		Task<string> ReadAsStringAsync();
        Task<Stream> AsStreamForReadAsync();
        IHttpResponseMessage EnsureSuccessStatusCode();
        string GetHeaderValue(string key);
        string GetContentHeaderValue(string key);
    }
}
