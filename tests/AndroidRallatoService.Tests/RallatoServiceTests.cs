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
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so parallel or repeated runs never
        /// share a folder.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "rallato-" + Guid.NewGuid().ToString("N"));
        private readonly Microsoft.AspNetCore.Builder.WebApplication _server;
        private readonly string _baseUrl;

        public RallatoServiceTests()
        {
            Application.RootFolder = Path.Combine(_root, "device");
            // The upload queue is kept in the personal (documents) folder.
            Environment.SetEnvironmentVariable("HOME", Path.Combine(_root, "home"));
            Directory.CreateDirectory(Path.Combine(_root, "home", "Documents"));
            // Port 0 lets the operating system pick a free port; the listener is stopped at once
            // so the servers can bind that port themselves.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The servers take Port and DataFolder from these command-line arguments; the tests
            // later read server/dir and server/storage/DIR under this data folder.
            _server = Servers.ServersHost.Create(new[] { "--Port=" + port, "--DataFolder=" + Path.Combine(_root, "server") });
            // Blocks until the host is listening, so the first intent's requests find the server
            // up.
            _server.StartAsync().Wait();
            _baseUrl = "http://127.0.0.1:" + port;
        }

        public void Dispose()
        {
            _server.StopAsync().Wait();
        }

        /// <summary>
        /// Builds an intent whose extras are all strings and hands it to the service component
        /// registered under that name.
        /// </summary>
        private static void Start(string action, params (string Key, string Value)[] extras)
        {
            var intent = new Intent(action);
            foreach (var extra in extras)
            {
                intent.PutExtra(extra.Key, extra.Value);
            }
            Application.Components.StartService(Application.Components.FindService("androidRallatoService.RallatoService"), intent);
        }

        private async Task InitializeAsync()
        {
            // UploadManager is not public, so its static Requests property is reached by
            // reflection and compared by reference.
            var requests = typeof(RallatoService).Assembly.GetType("AndroidRallatoService.Monitorings.UploadManager")
                .GetProperty("Requests", BindingFlags.Static | BindingFlags.NonPublic);
            var before = requests.GetValue(null);
            Start("ixritec.rallato.client.initialize", ("ServerPath", _baseUrl), ("SessionId", Guid.NewGuid().ToString()), ("DeviceId", "7"));
            // The connect runs in the background; a new queue exists once it is done.
            for (var i = 0; i < 300 && requests.GetValue(null) == before; i++)
            {
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// Completes with the first broadcast of the given action that match accepts; it fails the
        /// test if none arrives within 60 s.
        /// </summary>
        private static async Task<Intent> WaitForBroadcastAsync(string action, Func<Intent, bool> match, Action start)
        {
            var broadcast = new TaskCompletionSource<Intent>();
            Action<Intent> listener = x =>
            {
                if (x.Action == action && match(x))
                {
                    // TrySetResult ignores later matching broadcasts instead of throwing.
                    broadcast.TrySetResult(x);
                }
            };
            Application.BroadcastSent += listener;
            try
            {
                start();
                Assert.True(await Task.WhenAny(broadcast.Task, Task.Delay(TimeSpan.FromSeconds(60))) == broadcast.Task, "no " + action + " was broadcast");
                // The task has already completed here, so Result does not block.
                return broadcast.Task.Result;
            }
            finally
            {
                // Unsubscribes even when the assertion throws, so listeners from earlier tests
                // never complete later tasks.
                Application.BroadcastSent -= listener;
            }
        }

        [Fact]
        public async Task SubmittedScenePhotoAndSceneInfoAreUploadedAndBroadcast()
        {
            await InitializeAsync();

            var photo = Path.Combine(_root, "shelf.jpg");
            // A tiny body between the JPEG start and end markers; the test compares these exact
            // bytes with what the server stored.
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 });
            var sceneInfo = new XElement("SceneInfo",
                new XElement("SceneTypeId", 3),
                new XElement("MonitoringDefinitionId", 11),
                new XElement("MonitoringAnswerId", 42),
                new XElement("CustomerId", 5),
                new XElement("Images", new XElement("Image", new XElement("FilePath", photo), new XElement("StitchX", 0), new XElement("StitchY", 1))));
            // Any sceneTypeUploaded broadcast is accepted, since this test submits only one scene.
            var uploaded = await WaitForBroadcastAsync("ixritec.rallato.client.sceneTypeUploaded", x => true,
                () => Start("ixritec.rallato.client.submitScene", ("SceneInfo", sceneInfo.ToString())));

            var broadcast = XElement.Parse(uploaded.GetStringExtra("FiredEventMessage"));
            Assert.Equal("42", broadcast.Element("MonitoringAnswerId").Value);
            Assert.Equal("3", broadcast.Element("SceneTypeId").Value);
            // One connect creates exactly one session folder; its photos folder must hold a
            // byte-identical copy of the photo.
            var session = Assert.Single(Directory.GetDirectories(Path.Combine(_root, "server", "dir")));
            Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(Assert.Single(Directory.GetFiles(Path.Combine(session, "photos")))));
            var stored = XElement.Load(Assert.Single(Directory.GetFiles(session, "SceneInfo_*.xml")));
            // Matched by local name because the stored element may carry a namespace; one Image
            // element gives NumberOfPhoto 1.
            Assert.Equal("1", stored.Elements().Single(x => x.Name.LocalName == "NumberOfPhoto").Value);
        }

        [Fact]
        public async Task AScenePhotoTheServerKeepsRejectingDoesNotHoldUpTheNextScene()
        {
            await InitializeAsync();
            // The server refuses an empty photo every time.
            var rejected = Path.Combine(_root, "empty.jpg");
            File.WriteAllBytes(rejected, new byte[0]);
            var photo = Path.Combine(_root, "shelf3.jpg");
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 7, 8, 9, 0xFF, 0xD9 });
            Func<int, string, string> scene = (answerId, path) => new XElement("SceneInfo",
                new XElement("SceneTypeId", 3), new XElement("MonitoringDefinitionId", 11), new XElement("MonitoringAnswerId", answerId), new XElement("CustomerId", 5),
                new XElement("Images", new XElement("Image", new XElement("FilePath", path), new XElement("StitchX", 0), new XElement("StitchY", 0)))).ToString();
            // The rejected scene (answer 46) is submitted first and not awaited; the test passes
            // only if scene 47 is still uploaded within the 60 s wait.
            Start("ixritec.rallato.client.submitScene", ("SceneInfo", scene(46, rejected)));

            var uploaded = await WaitForBroadcastAsync("ixritec.rallato.client.sceneTypeUploaded", x => true,
                () => Start("ixritec.rallato.client.submitScene", ("SceneInfo", scene(47, photo))));

            Assert.Equal("47", XElement.Parse(uploaded.GetStringExtra("FiredEventMessage")).Element("MonitoringAnswerId").Value);
        }

        [Fact]
        public async Task SubmittedMonitoringPhotosAndMetaDataAreUploadedWithProgress()
        {
            await InitializeAsync();
            var photo = Path.Combine(_root, "shelf2.jpg");
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 4, 5, 6, 0xFF, 0xD9 });
            var monitoring = new XElement("Monitoring",
                new XElement("MonitoringAnswerId", 43),
                new XElement("MonitoringDefinitionId", 11),
                new XElement("CustomerId", 5),
                new XElement("SceneTypeId", 3),
                new XElement("Images", new XElement("Image", new XElement("FilePath", photo), new XElement("StitchX", 0), new XElement("StitchY", 0))));

            // Progress is broadcast more than once, so the match waits for the message whose
            // MetaDataUploaded is true.
            var done = await WaitForBroadcastAsync("ixritec.rallato.client.monitoringProgress",
                x => XElement.Parse(x.GetStringExtra("FiredEventMessage")).Element("MetaDataUploaded").Value == "true",
                () => Start("ixritec.rallato.client.submitMonitoring", ("MonitoringMetaData", monitoring.ToString())));

            var progress = XElement.Parse(done.GetStringExtra("FiredEventMessage"));
            Assert.Equal("43", progress.Element("MonitoringAnswerId").Value);
            // The Result attribute tells whether the metadata upload succeeded, apart from the
            // element's own value.
            Assert.Equal("true", progress.Element("MetaDataUploaded").Attribute("Result").Value);
            var session = Assert.Single(Directory.GetDirectories(Path.Combine(_root, "server", "dir")));
            var metaData = XElement.Load(Path.Combine(session, "MultipleScenes.xml"));
            var photoName = metaData.Descendants().Single(x => x.Name.LocalName == "PhotoName").Value;
            // The photo is stored under the name MultipleScenes.xml gives it, in the storage
            // manager's DIR folder.
            Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(Path.Combine(_root, "server", "storage", "DIR", photoName)));
        }

        [Fact]
        public void CleanInAProcessNotYetInitializedDropsTheScenesOfAnswersNoLongerListed()
        {
            // A new process: no connection and no request cache yet; the queue is left from an earlier run.
            typeof(AndroidRallato).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            // Clearing the cached request list by reflection forces the queue to be loaded from
            // the file below.
            typeof(RallatoService).Assembly.GetType("AndroidRallatoService.Monitorings.UploadManager")
                .GetField("_uploadRequests", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            var queue = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "UploadRequests.xml");
            new XElement("UploadRequests",
                new XElement("UploadScene", new XAttribute("SceneId", Guid.NewGuid()), new XElement("SceneInfo", new XElement("MonitoringAnswerId", 44))),
                new XElement("UploadScene", new XAttribute("SceneId", Guid.NewGuid()), new XElement("SceneInfo", new XElement("MonitoringAnswerId", 45)))).Save(queue);

            // Only answer 45 is listed, so the scene for answer 44 must be dropped from the queue.
            Start("ixritec.rallato.client.clean", ("MonitoringAnsIdList", "<MonitoringAnswerIds><Id>45</Id></MonitoringAnswerIds>"),
                ("SessionId", Guid.NewGuid().ToString()), ("DeviceId", "7"));

            // Asserted right after Start, so the test expects the clean to have rewritten the
            // queue file by the time StartService returns.
            Assert.Equal(new[] { "45" }, XElement.Load(queue).Descendants("MonitoringAnswerId").Select(x => x.Value));
        }
    }
}
