using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Xunit;

namespace AndroidRallatoService.Tests
{
    /// <summary>
    /// Starts the photo recognition service the way the launcher does, against stubs/Servers.
    /// </summary>
    public class RallatoServiceTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "rallato-" + Guid.NewGuid().ToString("N"));
        private readonly Microsoft.AspNetCore.Builder.WebApplication _server;
        private readonly string _baseUrl;

        public RallatoServiceTests()
        {
            Application.RootFolder = Path.Combine(_root, "device");
            // The upload queue is kept in the personal folder.
            Environment.SetEnvironmentVariable("HOME", Path.Combine(_root, "home"));
            Directory.CreateDirectory(Path.Combine(_root, "home"));
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _server = Servers.ServersHost.Create(new[] { "--Port=" + port, "--DataFolder=" + Path.Combine(_root, "server") });
            _server.StartAsync().Wait();
            _baseUrl = "http://127.0.0.1:" + port;
        }

        public void Dispose()
        {
            _server.StopAsync().Wait();
        }

        private static void Start(string action, params (string Key, string Value)[] extras)
        {
            var intent = new Intent(action);
            foreach (var extra in extras)
            {
                intent.PutExtra(extra.Key, extra.Value);
            }
            Application.Components.StartService(Application.Components.FindService("androidRallatoService.RallatoService"), intent);
        }

        [Fact]
        public async Task SubmittedScenePhotoAndSceneInfoAreUploadedAndBroadcast()
        {
            var sessionId = Guid.NewGuid();
            Start("ixritec.rallato.client.initialize", ("ServerPath", _baseUrl), ("SessionId", sessionId.ToString()), ("DeviceId", "7"));
            // The connect runs in the background; the queue exists once it is done.
            var requests = typeof(RallatoService).Assembly.GetType("AndroidRallatoService.Monitorings.UploadManager")
                .GetProperty("Requests", BindingFlags.Static | BindingFlags.NonPublic);
            for (var i = 0; i < 300 && requests.GetValue(null) == null; i++)
            {
                await Task.Delay(100);
            }

            var photo = Path.Combine(_root, "shelf.jpg");
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 });
            var sceneInfo = new XElement("SceneInfo",
                new XElement("SceneTypeId", 3),
                new XElement("MonitoringDefinitionId", 11),
                new XElement("MonitoringAnswerId", 42),
                new XElement("CustomerId", 5),
                new XElement("Images", new XElement("Image", new XElement("FilePath", photo), new XElement("StitchX", 0), new XElement("StitchY", 1))));
            var uploaded = new TaskCompletionSource<Intent>();
            Action<Intent> listener = x =>
            {
                if (x.Action == "ixritec.rallato.client.sceneTypeUploaded")
                {
                    uploaded.TrySetResult(x);
                }
            };
            Application.BroadcastSent += listener;
            try
            {
                Start("ixritec.rallato.client.submitScene", ("SceneInfo", sceneInfo.ToString()));
                Assert.True(await Task.WhenAny(uploaded.Task, Task.Delay(TimeSpan.FromSeconds(60))) == uploaded.Task, "no upload was broadcast");
            }
            finally
            {
                Application.BroadcastSent -= listener;
            }

            var broadcast = XElement.Parse(uploaded.Task.Result.GetStringExtra("FiredEventMessage"));
            Assert.Equal("42", broadcast.Element("MonitoringAnswerId").Value);
            Assert.Equal("3", broadcast.Element("SceneTypeId").Value);
            var session = Assert.Single(Directory.GetDirectories(Path.Combine(_root, "server", "dir")));
            Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(Assert.Single(Directory.GetFiles(Path.Combine(session, "photos")))));
            var stored = XElement.Load(Assert.Single(Directory.GetFiles(session, "SceneInfo_*.xml")));
            Assert.Equal("1", stored.Elements().Single(x => x.Name.LocalName == "NumberOfPhoto").Value);
        }
    }
}
