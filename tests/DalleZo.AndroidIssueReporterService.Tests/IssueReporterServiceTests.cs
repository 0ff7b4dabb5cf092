/*
 * Starts the issue reporter service through an upload-package intent, with a local server writing
 * into this test's own temporary folder. The intent's XML names one file and one folder, the
 * service packs them into a zip and uploads it, and it reports the package name in a broadcast
 * that the test waits for. The stored zip is opened from the server's issuereporter folder, and
 * its entries and one file's content are checked. Direct HTTP calls then show that the server
 * confirms an upload only for the session that stored a package. The server lives for a single
 * test, because xUnit builds a new instance of the class for each test.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Xunit;

namespace DalleZo.AndroidIssueReporterService.Tests
{
    /// <summary>
    /// Starts the issue reporter service the way the launcher does, against stubs/Servers.
    /// </summary>
    public class IssueReporterServiceTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID gives each test instance its own root, so neither device files nor server
        /// files left by earlier runs can be read here.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "issueservice-" + Guid.NewGuid().ToString("N"));
        private readonly Microsoft.AspNetCore.Builder.WebApplication _server;
        private readonly string _baseUrl;

        public IssueReporterServiceTests()
        {
            // The service's device files go under the same root as the server's data.
            Application.RootFolder = Path.Combine(_root, "device");
            // Binding to port 0 lets the system pick a free port; the listener is stopped before
            // the server binds that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The server's data folder is root/server, which is where the package is looked for
            // below.
            _server = Servers.ServersHost.Create(new[] { "--Port=" + port, "--DataFolder=" + Path.Combine(_root, "server") });
            _server.StartAsync().Wait();
            _baseUrl = "http://127.0.0.1:" + port;
        }

        public void Dispose()
        {
            _server.StopAsync().Wait();
        }

        [Fact]
        public async Task UploadPackageIntentUploadsThePackageOfTheGivenFiles()
        {
            Directory.CreateDirectory(_root);
            var logFile = Path.Combine(_root, "crash.log");
            File.WriteAllText(logFile, "crash details");
            var syncLogs = Path.Combine(_root, "SyncLogs");
            Directory.CreateDirectory(syncLogs);
            File.WriteAllText(Path.Combine(syncLogs, "sync.log"), "sync details");
            var userSessionId = Guid.NewGuid().ToString();
            // UserSessionId is sent with the upload, and the final requests use it to ask the
            // server for a confirmation.
            var uploadPackageData = new XElement("UploadPackageData",
                new XElement("Files", new XElement("File", logFile)),
                new XElement("Folders", new XElement("Folder", syncLogs)),
                new XElement("Identifier", "normal"),
                new XElement("Platform", "androidPhone"),
                new XElement("UserLoginName", "user1"),
                new XElement("UserSessionId", userSessionId),
                new XElement("BaseUrl", _baseUrl),
                new XElement("AllowMobileConnection", true));
            // TrySetResult is used in the listener, so a repeated broadcast does not throw on a
            // source that has already completed.
            var uploaded = new TaskCompletionSource<Intent>();
            Action<Intent> listener = x =>
            {
                if (x.Action == "dalleZo.androidIssueReporterService.packageUploaded")
                {
                    uploaded.TrySetResult(x);
                }
            };
            // Subscribing before the service is started means a fast broadcast cannot be missed.
            Application.BroadcastSent += listener;
            try
            {
                var intent = new Intent("dalleZo.issueReporter.uploadPackage");
                intent.PutExtra("UploadPackageData", uploadPackageData.ToString());
                Application.Components.StartService(Application.Components.FindService("dallezo.androidissuereporterservice.IssueReporterService"), intent);
                // WhenAny finishes with whichever task ends first, so after 60 seconds the delay
                // wins and the assertion fails with its message.
                Assert.True(await Task.WhenAny(uploaded.Task, Task.Delay(TimeSpan.FromSeconds(60))) == uploaded.Task, "no upload was broadcast");
            }
            finally
            {
                // BroadcastSent is static, so removing the handler keeps it from running during
                // other tests.
                Application.BroadcastSent -= listener;
            }

            // The broadcast's PackageFileName extra names the zip inside the server's
            // issuereporter folder.
            var package = Path.Combine(_root, "server", "issuereporter", uploaded.Task.Result.GetStringExtra("PackageFileName"));
            using (var archive = ZipFile.OpenRead(package))
            {
                // Entries ending in '/' are folder entries and are skipped. The folder keeps its
                // name as a prefix, while the single file sits at the top. Ordinal order puts
                // "SyncLogs/sync.log" first because 'S' (0x53) sorts before 'c' (0x63).
                Assert.Equal(new[] { "SyncLogs/sync.log", "crash.log" }, archive.Entries.Select(x => x.FullName).Where(x => !x.EndsWith("/")).OrderBy(x => x, StringComparer.Ordinal));
                using (var reader = new StreamReader(archive.GetEntry("crash.log").Open()))
                {
                    Assert.Equal("crash details", reader.ReadToEnd());
                }
            }

            // The server confirms an upload only for a package it stores.
            var otherSessionId = Guid.NewGuid().ToString();
            // The other session only asks for a storage connection to a file that it never
            // uploads.
            Assert.Equal(HttpStatusCode.OK, (await SendAsync(HttpMethod.Get, "/GetStorageConnection_v2?fileName_v2=never-sent.zip", otherSessionId)).StatusCode);
            Assert.Contains("<IsSuccessful>true</IsSuccessful>", await (await SendAsync(HttpMethod.Post, "/FileWasSuccessfullyUploaded_v2", userSessionId)).Content.ReadAsStringAsync());
            // This session got a storage connection but stored no package, so its confirmation
            // must be false.
            Assert.Contains("<IsSuccessful>false</IsSuccessful>", await (await SendAsync(HttpMethod.Post, "/FileWasSuccessfullyUploaded_v2", otherSessionId)).Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Sends a body-less request to an address under the issue reporter service, with the
        /// session given in a SessionId header.
        /// </summary>
        private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, string sessionId)
        {
            using (var client = new HttpClient())
            {
                var request = new HttpRequestMessage(method, _baseUrl + "/WebConsole/Addons/IssueReporterService/IssueReporterservice.svc" + path);
                request.Headers.Add("SessionId", sessionId);
                var response = await client.SendAsync(request);
                // The content is buffered before the client is disposed, so callers can still read
                // the body after the using block.
                await response.Content.LoadIntoBufferAsync();
                return response;
            }
        }
    }
}
