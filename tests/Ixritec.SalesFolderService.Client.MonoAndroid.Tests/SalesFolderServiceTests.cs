/*
 * Runs the Android sales folder service end to end against a local HTTP server, which serves one
 * seeded file from a temporary data folder. Each test builds a start intent, starts the service,
 * and waits for the matching end broadcast through Start. The constructor seeds the file and
 * starts the server, and Dispose stops it. The tests then check the return codes and details on
 * the broadcast and the files left under the storage root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Ixritec.SalesFolderService.Client.MonoAndroid.Tests
{
    /// <summary>
    /// Starts the sales folder service the way the launcher does and waits for its end broadcasts.
    /// </summary>
    public class SalesFolderServiceTests : IDisposable
    {
        /// <summary>
        /// Shared by every instance and handed to Application.RootFolder; each test instance works
        /// in its own subfolder of it (_root), so parallel or repeated runs do not see each other's
        /// files.
        /// </summary>
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "salesfolder-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string _root = Path.Combine(Root, Guid.NewGuid().ToString("N"));
        private readonly WebApplication _server;
        private readonly string _serverUri;

        public SalesFolderServiceTests()
        {
            // Set before anything else, because the service under test resolves its folders
            // through Application.RootFolder.
            Application.RootFolder = Root;
            var dataFolder = Path.Combine(_root, "server");
            Directory.CreateDirectory(Path.Combine(dataFolder, "storage", "SalesFolder"));
            // The server-side name joins file id, update date and file name with underscores; the
            // download test asks for id 5, date 20240101 and "price list.txt" to hit this file.
            File.WriteAllText(Path.Combine(dataFolder, "storage", "SalesFolder", "5_20240101_price list.txt"), "prices from server");

            // Binding to port 0 lets the OS pick a free loopback port; the listener is stopped at
            // once so the server can bind that same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _server = Servers.ServersHost.Create(new[] { "--Port=" + port, "--DataFolder=" + dataFolder });
            // Blocks until the server listens, so the first service request cannot arrive before
            // it is ready.
            _server.StartAsync().Wait();
            _serverUri = "http://127.0.0.1:" + port;
        }

        public void Dispose()
        {
            // The server is stopped before the folder is deleted, so it no longer holds files in
            // the data folder.
            _server.StopAsync().Wait();
            try
            {
                // Only this instance's subfolder is removed; an IOException (for example a file
                // still open) is swallowed so cleanup never fails a passing test.
                Directory.Delete(_root, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Sends one start intent and returns the first end broadcast with action endAction whose
        /// intent id equals extras[IntentId]. Every caller must put IntentId in extras, because the
        /// listener reads it by key.
        /// </summary>
        private static async Task<Intent> Start(string action, string endAction, Dictionary<string, string> extras, int fileId)
        {
            var intent = new Intent(action);
            foreach (var extra in extras)
            {
                intent.PutExtra(extra.Key, extra.Value);
            }
            // FileId goes in as an int extra, unlike the string extras above.
            intent.PutExtra(ServiceStartExtraDataName.FileId, fileId);
            var end = new TaskCompletionSource<Intent>();
            Action<Intent> listener = x =>
            {
                // Filtering on the intent id as well as the action keeps a broadcast from another
                // request from completing this wait.
                if (x.Action == endAction && x.GetStringExtra(BroadcastExtraDataName.IntentId) == extras[ServiceStartExtraDataName.IntentId])
                {
                    // TrySetResult, not SetResult, because a second matching broadcast must not
                    // throw inside the broadcast sender.
                    end.TrySetResult(x);
                }
            };
            // Subscribed before StartService, so a broadcast raised while the service is still
            // starting is not missed.
            Application.BroadcastSent += listener;
            try
            {
                Application.Components.StartService(Application.Components.FindService("ixritec.salesfolderservice.client.monoandroid.SalesFolderService"), intent);
                // Waits up to 60 seconds; if the delay wins, the assertion fails with the missing
                // action in its message.
                var done = await Task.WhenAny(end.Task, Task.Delay(TimeSpan.FromSeconds(60)));
                Assert.True(done == end.Task, "no " + endAction + " was broadcast");
                return end.Task.Result;
            }
            finally
            {
                // Always unsubscribed, even on timeout, so a late broadcast cannot reach this
                // test's listener.
                Application.BroadcastSent -= listener;
            }
        }

        [Fact]
        public async Task DownloadsTheServerFileIntoStorageRootThenRemovesIt()
        {
            var storageRoot = Path.Combine(_root, "SalesFolder");

            var downloaded = await Start(SalesFolderActionName.DownloadStart, BroadcastAction.DownloadEnd, new Dictionary<string, string>
            {
                [ServiceStartExtraDataName.IntentId] = "download-1",
                [ServiceStartExtraDataName.StorageRoot] = storageRoot,
                [ServiceStartExtraDataName.FileUpdated] = "20240101",
                [ServiceStartExtraDataName.FileName] = "price list.txt",
                [ServiceStartExtraDataName.ServerUri] = _serverUri,
                [ServiceStartExtraDataName.SessionId] = Guid.NewGuid().ToString()
            }, 5);

            Assert.True(downloaded.GetIntExtra(BroadcastExtraDataName.ReturnCode, -1) == ReturnCode.DownloadOk, downloaded.GetStringExtra(BroadcastExtraDataName.ReturnCodeDetails));
            // The service stores the download under storageRoot/<fileId>/<date>_<name>, so id 5
            // ends up as 5/20240101_price list.txt.
            Assert.Equal("prices from server", File.ReadAllText(Path.Combine(storageRoot, "5", "20240101_price list.txt")));

            var removed = await Start(SalesFolderActionName.RemoveStart, BroadcastAction.RemoveEnd, new Dictionary<string, string>
            {
                [ServiceStartExtraDataName.IntentId] = "remove-1",
                [ServiceStartExtraDataName.StorageRoot] = storageRoot
            }, 5);

            Assert.Equal(ReturnCode.RemoveOk, removed.GetIntExtra(BroadcastExtraDataName.ReturnCode, -1));
            // Removing by file id deletes the whole id folder, not just the file.
            Assert.False(Directory.Exists(Path.Combine(storageRoot, "5")));

            // Refused with the service's own codes and messages: the file is gone, the intent id missing.
            var removedAgain = await Start(SalesFolderActionName.RemoveStart, BroadcastAction.RemoveEnd, new Dictionary<string, string>
            {
                [ServiceStartExtraDataName.IntentId] = "remove-2",
                [ServiceStartExtraDataName.StorageRoot] = storageRoot
            }, 5);
            Assert.Equal(ReturnCode.RemoveFileNotFound, removedAgain.GetIntExtra(BroadcastExtraDataName.ReturnCode, -1));
            Assert.Equal("Remove file not found", removedAgain.GetStringExtra(BroadcastExtraDataName.ReturnCodeDetails));
            var withoutIntentId = await Start(SalesFolderActionName.RemoveStart, BroadcastAction.RemoveEnd, new Dictionary<string, string>
            {
                [ServiceStartExtraDataName.IntentId] = "",
                [ServiceStartExtraDataName.StorageRoot] = storageRoot
            }, 5);
            Assert.Equal(ReturnCode.RemoveFailed, withoutIntentId.GetIntExtra(BroadcastExtraDataName.ReturnCode, -1));
            // An empty intent id counts as missing, and the details carry the exception text, so
            // only its start is checked.
            Assert.StartsWith("System.Exception: Mandatory parameters missing: " + ServiceStartExtraDataName.IntentId, withoutIntentId.GetStringExtra(BroadcastExtraDataName.ReturnCodeDetails));
        }

        [Fact]
        public async Task FileMissingOnTheServerBroadcastsNotFound()
        {
            var downloaded = await Start(SalesFolderActionName.DownloadStart, BroadcastAction.DownloadEnd, new Dictionary<string, string>
            {
                [ServiceStartExtraDataName.IntentId] = "download-2",
                [ServiceStartExtraDataName.StorageRoot] = Path.Combine(_root, "SalesFolder"),
                [ServiceStartExtraDataName.FileUpdated] = "20240101",
                [ServiceStartExtraDataName.FileName] = "missing.txt",
                [ServiceStartExtraDataName.ServerUri] = _serverUri,
                [ServiceStartExtraDataName.SessionId] = Guid.NewGuid().ToString()
            }, 6);

            // File id 6 with name missing.txt matches nothing seeded on the server.
            Assert.Equal(ReturnCode.DownloadFileNotFound, downloaded.GetIntExtra(BroadcastExtraDataName.ReturnCode, -1));
        }
    }
}
