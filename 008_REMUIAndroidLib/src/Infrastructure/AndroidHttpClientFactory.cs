/*
 * Builds each HttpClient on a fresh AndroidClientHandler, so requests go through Android's native
 * HTTP stack.
 */
using System.Net.Http;
using Xamarin.Android.Net;
using REMUI.Common.Infrastructure.Web;

namespace REMUI.Android.Lib.Infrastructure
{
    internal class AndroidHttpClientFactory : IHttpClientFactory
    {
        public HttpClient Create()
        {
            return new HttpClient(new AndroidClientHandler());
        }
    }
}
