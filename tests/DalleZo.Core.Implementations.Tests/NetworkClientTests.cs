using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using DalleZo.Core.Implementations.Android.NetworkCommunication;
using DalleZo.Core.Implementations.NetworkCommunication;
using DalleZo.Core.Interfaces.NetworkCommunication;
using Xunit;

namespace DalleZo.Core.Implementations.Tests
{
    /// <summary>
    /// Each test runs the client created by AndroidNetworkClientFactory against a bare HttpListener
    /// on a free loopback port. One test checks what a POST sends and reads the reply, one checks
    /// that an error status surfaces only when EnsureSuccessStatusCode is called, and one checks
    /// that a refused connection throws without any status. The listener side runs as its own task,
    /// and each test awaits it after the client call, so failures on the server side reach the
    /// test.
    /// </summary>
    public class NetworkClientTests
    {
        /// <summary>
        /// A TcpListener on port 0 finds a free port and frees it again, and the HttpListener then
        /// takes it. The URL ends with '/', which HttpListener prefixes require.
        /// </summary>
        private static HttpListener StartListener(out string baseUrl)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            baseUrl = $"http://127.0.0.1:{port}/";
            var listener = new HttpListener();
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            return listener;
        }

        [Fact]
        public async Task PostSendsBodyBasicAuthAndSessionIdAndReadsTheReply()
        {
            using (HttpListener listener = StartListener(out string baseUrl))
            {
                Task<string[]> server = Task.Run(async () =>
                {
                    HttpListenerContext context = await listener.GetContextAsync();
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    // The order of this array matches the expected array asserted at the end of
                    // the test.
                    string[] seen = { context.Request.HttpMethod, context.Request.Headers["Authorization"], context.Request.Headers["SessionId"], context.Request.ContentType, body };
                    byte[] reply = Encoding.UTF8.GetBytes("pong");
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                    context.Response.Close();
                    return seen;
                });

                var client = new AndroidNetworkClientFactory().Create(null, new ServerCredential { UserName = "a", Password = "b" });
                client.AddSessionIdToRequestHeader("s-1");
                // The 'é' checks that the body reaches the listener with the encoding that the
                // listener's StreamReader (UTF-8 by default) reads back.
                using (IHttpResponseMessage response = await client.PostAsync(baseUrl + "BeginSynchronization", new NetworkClientStringContent("ping é") { ContentType = "text/xml" }))
                {
                    Assert.Equal("pong", await response.EnsureSuccessStatusCode().ReadAsStringAsync());
                }

                // The Authorization header must be Basic with the credential's user name and
                // password, and the SessionId header must carry the value added above.
                Assert.Equal(new[] { "POST", "Basic YTpi", "s-1", "text/xml", "ping é" }, await server);
            }
        }

        [Fact]
        public async Task ErrorStatusBecomesNetworkCommunicationExceptionWithTheStatus()
        {
            using (HttpListener listener = StartListener(out string baseUrl))
            {
                Task server = Task.Run(async () =>
                {
                    HttpListenerContext context = await listener.GetContextAsync();
                    context.Response.StatusCode = 409;
                    context.Response.Close();
                });

                var client = new AndroidNetworkClientFactory().Create(null, null);
                // GetAsync returns the 409 response without throwing; the exception comes only
                // from EnsureSuccessStatusCode.
                IHttpResponseMessage response = await client.GetAsync(baseUrl + "Download");
                var exception = Assert.Throws<NetworkCommunicationException>(() => response.EnsureSuccessStatusCode());
                Assert.Equal(409, exception.HttpStatusCode);
                await server;
            }
        }

        [Fact]
        public async Task RefusedConnectionBecomesNetworkCommunicationExceptionWithoutStatus()
        {
            string baseUrl;
            // The empty using disposes the listener at once, so nothing is listening at that port
            // and the connection is refused.
            using (StartListener(out baseUrl))
            {
            }

            var client = new AndroidNetworkClientFactory().Create(null, null);
            var exception = await Assert.ThrowsAsync<NetworkCommunicationException>(() => client.GetAsync(baseUrl + "Download"));
            // No response ever arrives, so the exception carries no HTTP status.
            Assert.Null(exception.HttpStatusCode);
        }
    }
}
