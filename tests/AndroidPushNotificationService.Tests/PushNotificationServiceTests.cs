using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using DalleZo.PushNotifications.Contract;
using Xunit;

namespace AndroidPushNotificationService.Tests
{
    /// <summary>
    /// Starts the push notification service the way the launcher does, against stubs/Servers over
    /// HTTPS (the service's hub client speaks HTTPS only); the server's certificate is trusted for
    /// the test's duration.
    /// </summary>
    public class PushNotificationServiceTests : IDisposable
    {
        /// <summary>
        /// Each instance gets its own folder, holding the device root, the server's data folder and
        /// the PFX, so test runs do not share files.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "push-" + Guid.NewGuid().ToString("N"));
        private readonly X509Certificate2 _certificate;
        private readonly Microsoft.AspNetCore.Builder.WebApplication _server;
        private readonly string _baseUrl;

        public PushNotificationServiceTests()
        {
            // Set first, so the service's device files, including the log read in the test, land
            // in this instance's folder.
            Application.RootFolder = Path.Combine(_root, "device");
            Directory.CreateDirectory(_root);
            using (var key = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var san = new SubjectAlternativeNameBuilder();
                san.AddIpAddress(IPAddress.Loopback);
                request.CertificateExtensions.Add(san.Build());
                using (var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1)))
                {
                    // The PFX export keeps the private key Kestrel needs to serve TLS; its
                    // password matches the one passed to the host below.
                    File.WriteAllBytes(Path.Combine(_root, "server.pfx"), certificate.Export(X509ContentType.Pfx, "pw"));
                    // A Cert export holds only the public part; that copy is what gets trusted
                    // here and removed again in Dispose.
                    _certificate = X509CertificateLoader.LoadCertificate(certificate.Export(X509ContentType.Cert));
                }
            }
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(_certificate);
            }

            // Port 0 lets the system pick a free port; stopping the listener at once frees it for
            // Kestrel to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _baseUrl = "https://127.0.0.1:" + port;
            _server = Servers.ServersHost.Create(new[] { "--Port=" + port, "--DataFolder=" + Path.Combine(_root, "server"),
                "--Kestrel:Endpoints:Https:Url=" + _baseUrl, "--Kestrel:Endpoints:Https:Certificate:Path=" + Path.Combine(_root, "server.pfx"),
                "--Kestrel:Endpoints:Https:Certificate:Password=pw" });
            // Blocks until the host listens, so the test's first request finds it.
            _server.StartAsync().Wait();
        }

        public void Dispose()
        {
            _server.StopAsync().Wait();
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Remove(_certificate);
            }
        }

        /// <summary>
        /// Subscribes before calling start, so a broadcast raised while start still runs is not
        /// missed; TrySetResult keeps the first matching intent and ignores later ones.
        /// </summary>
        private static async Task<Intent> WaitForBroadcastAsync(string action, Action start)
        {
            var broadcast = new TaskCompletionSource<Intent>();
            Action<Intent> listener = x =>
            {
                if (x.Action == action)
                {
                    broadcast.TrySetResult(x);
                }
            };
            Application.BroadcastSent += listener;
            try
            {
                start();
                // If the 60-second delay finishes before the broadcast, WhenAny returns the delay
                // and the assertion fails, naming the action.
                Assert.True(await Task.WhenAny(broadcast.Task, Task.Delay(TimeSpan.FromSeconds(60))) == broadcast.Task, "no " + action + " was broadcast");
                return broadcast.Task.Result;
            }
            finally
            {
                Application.BroadcastSent -= listener;
            }
        }

        [Fact]
        public async Task NotificationSentByTheServerIsBroadcastAndAcknowledged()
        {
            // A connect that fails (a session id that is no GUID) is logged with its reason.
            var wrongConnect = new Intent("ixritec.pushNotification.connect");
            wrongConnect.PutExtra("ServerPath", _baseUrl);
            wrongConnect.PutExtra("SessionId", "no-guid");
            Application.Components.StartService(Application.Components.FindService("androidPushNotificationService.PushNotificationService"), wrongConnect);
            var log = Path.Combine(_root, "device", "external", "files", "PushNotification", "Log", "PushNotification.log");
            // Polls every 100 ms, at most 100 times (about 10 seconds), until the failure line
            // appears; the assertion after the loop then reports a timeout.
            for (int i = 0; i < 100 && !File.ReadAllText(log).Contains("Connect failed. Details: System.FormatException"); i++)
            {
                await Task.Delay(100);
            }
            Assert.Contains("Connect failed. Details: System.FormatException", File.ReadAllText(log));

            var userSessionId = Guid.NewGuid();
            var connect = new Intent("ixritec.pushNotification.connect");
            connect.PutExtra("ServerPath", _baseUrl);
            connect.PutExtra("SessionId", userSessionId.ToString());
            connect.PutExtra("DeviceSerialNumber", "device-1");
            var connectionState = await WaitForBroadcastAsync("ixritec.pushNotification.connectionState",
                () => Application.Components.StartService(Application.Components.FindService("androidPushNotificationService.PushNotificationService"), connect));
            // The default true makes a missing extra fail the check rather than pass it.
            Assert.False(connectionState.GetBooleanExtra("isAnotherUserSynchronized", true));

            // The notification's SessionId is a second GUID, separate from the user session; the
            // processed broadcast carries it back and the acknowledge URL uses it as
            // pushNotificationId.
            var notification = new PushNotification { SessionId = Guid.NewGuid(), Message = "{\"CustomerName\":\"Shop 1\",\"ProcessState\":\"Created\"}", Type = PushNotificationType.CustomerCreation };
            using (var client = new HttpClient())
            {
                // The POST runs inside start, after the listener is attached;
                // EnsureSuccessStatusCode throws on a non-success status, which fails the test.
                var processed = await WaitForBroadcastAsync("ixritec.pushNotification.customerRequestProcessed",
                    () => client.PostAsync(_baseUrl + "/WebConsole/Addons/PushNotificationService/SendPushNotification?userSessionId=" + userSessionId,
                        new StringContent(notification.Serialize())).Result.EnsureSuccessStatusCode());

                Assert.Equal(notification.Message, processed.GetStringExtra("FiredEventMessage"));
                Assert.Equal(notification.SessionId.ToString(), processed.GetStringExtra("SessionId"));
                // Acknowledged: the server no longer holds it.
                var acknowledgeAgain = await client.DeleteAsync(_baseUrl + "/WebConsole/Addons/PushNotificationService/PushNotificationService.svc/AcknowledgePushNotification?pushNotificationId=" + notification.SessionId);
                Assert.Equal(HttpStatusCode.NotFound, acknowledgeAgain.StatusCode);
            }
        }
    }
}
