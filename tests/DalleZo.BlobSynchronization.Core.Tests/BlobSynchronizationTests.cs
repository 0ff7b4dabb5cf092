/*
 * Runs BlobSynchronization directly against a local server whose Blob folder holds photo1.jpg. The
 * client database is opened with a key; it lists photo1 and photo2 as storage files and queues
 * photo2 in Upload_Blob, while photo2 exists only in the local blobs folder. The download reads
 * its list from that database and must fetch photo1. The upload must send photo2 to the server and
 * leave Upload_Blob empty. The download runs before the upload and both use the same local blobs
 * folder. The server and the temporary root belong to one test instance.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using DalleZo.BlobSynchronization.Core;
using DalleZo.Core.Implementations.Android.IO;
using DalleZo.Core.Implementations.Android.NetworkCommunication;
using Ixritec.SQLite;
using Ixritec.Sync.Client.MonoAndroid;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace DalleZo.BlobSynchronization.Core.Tests
{
    public class BlobSynchronizationTests : IDisposable
    {
        /// <summary>
        /// The same key is passed each time the database is opened, here and in CountUploadRows.
        /// </summary>
        private const string Key = "client key";

        private readonly string _root = Path.Combine(Path.GetTempPath(), "blobtest-" + Guid.NewGuid().ToString("N"));
        private readonly WebApplication _server;
        private readonly string _baseUrl;

        public BlobSynchronizationTests()
        {
            var dataFolder = Path.Combine(_root, "server");
            Directory.CreateDirectory(Path.Combine(dataFolder, "storage", "Blob"));
            File.WriteAllText(Path.Combine(dataFolder, "storage", "Blob", "photo1.jpg"), "from server");

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _server = Servers.ServersHost.Create(new[] { "--Port=" + port, "--DataFolder=" + dataFolder });
            _server.StartAsync().Wait();
            _baseUrl = "http://127.0.0.1:" + port;
        }

        public void Dispose()
        {
            _server.StopAsync().Wait();
            // Deletion is best effort: an IOException, which can come from a file that is still
            // held open, leaves the folder behind instead of failing the test.
            try
            {
                Directory.Delete(_root, true);
            }
            catch (IOException)
            {
            }
        }

        private string CreateClientDatabase()
        {
            var path = Path.Combine(_root, "client.db");
            using (var connection = new SQLiteConnection(path, null))
            {
                connection.Open();
                // The key is given right after Open and before any statement runs on the
                // connection.
                connection.Key(Key);
                foreach (var statement in new[]
                {
                    "CREATE TABLE StorageFileNames (StorageFilename TEXT)",
                    "CREATE TABLE Upload_Blob (BT_StorageFileName TEXT)",
                    "INSERT INTO StorageFileNames VALUES ('photo1.jpg')",
                    "INSERT INTO StorageFileNames VALUES ('photo2.jpg')",
                    "INSERT INTO Upload_Blob VALUES ('photo2.jpg')"
                })
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = statement;
                        command.ExecuteNonQuery();
                    }
                }
            }
            return path;
        }

        private static int CountUploadRows(string path)
        {
            using (var connection = new SQLiteConnection(path, null))
            {
                connection.Open();
                connection.Key(Key);
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT COUNT(*) FROM Upload_Blob";
                    using (var reader = command.ExecuteQuery())
                    {
                        reader.Read();
                        // GetInt returns a nullable value; COUNT(*) always yields a row with a
                        // number, so Value is read directly.
                        return reader.GetInt(0).Value;
                    }
                }
            }
        }

        [Fact]
        public async Task DownloadsListedBlobAndUploadsBlobOfUploadTable()
        {
            var database = CreateClientDatabase();
            var blobsFolder = Path.Combine(_root, "blobs");
            Directory.CreateDirectory(blobsFolder);
            // The work folder is created before it is handed to the BlobSynchronization
            // constructor.
            Directory.CreateDirectory(Path.Combine(_root, "work"));
            File.WriteAllText(Path.Combine(blobsFolder, "photo2.jpg"), "from client");
            var networkClientFactory = new AndroidNetworkClientFactory();
            var blobSynchronization = new BlobSynchronization(new SQLiteConnectionFactory(), new BlobStorageUrlProvider(networkClientFactory),
                new BlobStorageService(networkClientFactory), new AndroidFolder(Path.Combine(_root, "work")), null);
            var folder = new AndroidFolder(blobsFolder);

            // The blob list comes from the client database, which is opened with the same key.
            var blobs = blobSynchronization.GetBlobsForDownload(database, Key);
            await blobSynchronization.DownloadBlobsAsync(folder, Guid.NewGuid(), blobs, _baseUrl, new NetworkCommunicationParams(), CancellationToken.None, false);
            await blobSynchronization.UploadBlobsAsync(folder, Guid.NewGuid(), database, Key, _baseUrl, new NetworkCommunicationParams(), CancellationToken.None);

            Assert.Equal("from server", File.ReadAllText(Path.Combine(blobsFolder, "photo1.jpg")));
            Assert.Equal("from client", File.ReadAllText(Path.Combine(_root, "server", "storage", "Blob", "photo2.jpg")));
            // Zero rows shows the upload removed photo2's queue entry after sending the file.
            Assert.Equal(0, CountUploadRows(database));
        }
    }
}
