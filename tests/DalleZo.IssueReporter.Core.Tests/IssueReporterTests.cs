/*
 * Runs the issue reporter against a real server host started on a free loopback port, with working
 * and server folders under one temporary root. Each test creates an encrypted package from text
 * files and uploads it with storage settings pointing at that server. It then inspects the
 * server's issuereporter folder and the client's Upload queue folder. The cases are a plain
 * upload, an upload with a small package size limit, and an upload that fails while the server is
 * stopped and succeeds when the queue is retried after a restart. The constructor starts the
 * server, and Dispose stops it and deletes the root.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using DalleZo.Core.Implementations.Android.IO;
using DalleZo.Core.Implementations.Android.NetworkCommunication;
using DalleZo.Core.Implementations.Logging;
using DalleZo.Core.Interfaces.IO;
using DalleZo.IssueReporter.Core.Packages;
using DalleZo.IssueReporter.Core.StorageServices;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace DalleZo.IssueReporter.Core.Tests
{
    public class IssueReporterTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "issuetest-" + Guid.NewGuid().ToString("N"));
        private readonly int _port;
        private readonly string _baseUrl;
        private WebApplication _server;

        public IssueReporterTests()
        {
            // Binding to port 0 makes the operating system pick a free port; the listener is
            // stopped at once so the server can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _baseUrl = "http://127.0.0.1:" + _port;
            StartServer();
        }

        private void StartServer()
        {
            _server = Servers.ServersHost.Create(new[] { "--Port=" + _port, "--DataFolder=" + Path.Combine(_root, "server") });
            // Blocks until the server has started, so requests never reach a closed port; the
            // queue test calls this again to restart on the same port.
            _server.StartAsync().Wait();
        }

        public void Dispose()
        {
            _server.StopAsync().Wait();
            // An IOException while deleting the root is swallowed, so cleanup does not turn a
            // passing test into a failure.
            try
            {
                Directory.Delete(_root, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// The platform's AES for the stored upload settings (the services pass their own).
        /// </summary>
        private class Aes256 : IAesEncryption
        {
            /// <summary>
            /// Text is converted to UTF-16 bytes before encryption, and Decrypt reads the bytes
            /// back the same way, so a value only round-trips with the same password and salt.
            /// </summary>
            public byte[] Encrypt(string dataToEncrypt, string password, string salt)
            {
                using (var aes = Create(password, salt))
                {
                    var clear = Encoding.Unicode.GetBytes(dataToEncrypt);
                    return aes.CreateEncryptor().TransformFinalBlock(clear, 0, clear.Length);
                }
            }

            public string Decrypt(byte[] dataToDecrypt, string password, string salt)
            {
                using (var aes = Create(password, salt))
                {
                    return Encoding.Unicode.GetString(aes.CreateDecryptor().TransformFinalBlock(dataToDecrypt, 0, dataToDecrypt.Length));
                }
            }

            private static Aes Create(string password, string salt)
            {
                var aes = Aes.Create();
                // PBKDF2 with SHA-1, 1000 iterations and the UTF-16 salt yields 32 bytes, giving
                // AES a 256-bit key.
                aes.Key = Rfc2898DeriveBytes.Pbkdf2(password, Encoding.Unicode.GetBytes(salt), 1000, HashAlgorithmName.SHA1, 32);
                aes.IV = new byte[16];
                return aes;
            }
        }

        private IssueReporter CreateIssueReporter(string workingFolder)
        {
            Directory.CreateDirectory(workingFolder);
            // The second argument is null, and the logger writes into the same working folder that
            // holds the packages.
            return new IssueReporter(new AndroidFolder(workingFolder), null, new AndroidNetworkClientFactory(), new Aes256(),
                new AndroidNetworkConnectivityFactory(), new AndroidClientCertificateFactory(Android.App.Application.Context),
                new Logger(new AndroidFolder(workingFolder), "IssueReporter", LogLevel.Debug));
        }

        private StorageServiceData CreateStorageServiceData(long? packageSizeLimit)
        {
            // BaseUrl gets a trailing slash. The tests pass null as the limit for single uploads
            // and 1000 for the chunked one.
            return new StorageServiceData { UserSessionId = Guid.NewGuid(), BaseUrl = _baseUrl + "/", AllowMobileConnection = true, PackageSizeLimit = packageSizeLimit };
        }

        private PackageData CreatePackageData(params string[] contents)
        {
            var folder = Path.Combine(_root, "files");
            Directory.CreateDirectory(folder);
            // Each content string becomes fileN.txt, where N is its index, in a shared files
            // folder; this is why the archive later lists exactly file0.txt and file1.txt.
            var files = contents.Select((x, i) =>
            {
                var path = Path.Combine(folder, "file" + i + ".txt");
                File.WriteAllText(path, x);
                return (IFile)new AndroidFile(path);
            }).ToList();
            return new PackageData { Files = files, Folders = new IFolder[0], Identifier = "normal", Platform = "androidPhone", UserLoginName = "user1" };
        }

        private string[] GetServerPackages()
        {
            var folder = Path.Combine(_root, "server", "issuereporter");
            // The folder only exists after a first upload, so a missing folder counts as no
            // packages.
            return Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
        }

        [Fact]
        public async Task CreatedPackageIsEncryptedAndUploadedWithItsFiles()
        {
            var issueReporter = CreateIssueReporter(Path.Combine(_root, "work"));
            string uploaded = null;
            // The handler records the file name reported for the upload, so it can be compared
            // with the name the server stored.
            issueReporter.Uploaded += (sender, e) => uploaded = e.PackageFileName;

            var package = await issueReporter.CreatePackageAsync(CreatePackageData("first log", "second log"));
            Assert.NotNull(package);
            // Extracting an entry without a password must throw BadPasswordException, which shows
            // that the local package is password-protected.
            Assert.Throws<Ionic.Zip.BadPasswordException>(() =>
            {
                using (var zip = Ionic.Zip.ZipFile.Read(package.Path))
                {
                    zip.Entries.First().Extract(Stream.Null);
                }
            });

            await issueReporter.UploadPackageAsync(CreateStorageServiceData(null), package);

            // The server copy is opened with the standard ZipFile and no password, so what arrives
            // is a plain archive of the original files.
            var stored = Assert.Single(GetServerPackages());
            Assert.Equal(uploaded, Path.GetFileName(stored));
            // The stored name starts with the local date in yyyyMMdd form.
            Assert.StartsWith(DateTime.Now.ToString("yyyyMMdd"), uploaded);
            using (var archive = ZipFile.OpenRead(stored))
            {
                Assert.Equal(new[] { "file0.txt", "file1.txt" }, archive.Entries.Select(x => x.FullName).OrderBy(x => x));
                using (var reader = new StreamReader(archive.GetEntry("file1.txt").Open()))
                {
                    Assert.Equal("second log", reader.ReadToEnd());
                }
            }
            // A successful upload leaves the Upload queue folder empty.
            Assert.Empty(Directory.GetFiles(Path.Combine(_root, "work", "Upload")));
        }

        [Fact]
        public async Task PackageOverTheSizeLimitArrivesWholeInChunks()
        {
            var issueReporter = CreateIssueReporter(Path.Combine(_root, "work"));
            // 2000 GUIDs of 36 characters make 72000 characters, so the package is far larger than
            // the limit of 1000 passed below.
            var content = string.Concat(Enumerable.Range(0, 2000).Select(x => Guid.NewGuid().ToString()));
            var package = await issueReporter.CreatePackageAsync(CreatePackageData(content));

            await issueReporter.UploadPackageAsync(CreateStorageServiceData(1000), package);

            using (var archive = ZipFile.OpenRead(Assert.Single(GetServerPackages())))
            using (var reader = new StreamReader(archive.GetEntry("file0.txt").Open()))
            {
                // Getting back the whole content unchanged shows that the chunks were joined in
                // order on the server.
                Assert.Equal(content, reader.ReadToEnd());
            }
        }

        [Fact]
        public async Task FailedUploadStaysQueuedAndIsSentLater()
        {
            var issueReporter = CreateIssueReporter(Path.Combine(_root, "work"));
            var package = await issueReporter.CreatePackageAsync(CreatePackageData("log"));
            // Stopping the server first makes the upload below fail.
            await _server.StopAsync();

            await issueReporter.UploadPackageAsync(CreateStorageServiceData(null), package);
            // The failed upload returns without throwing and leaves two files queued for the
            // single package.
            Assert.Equal(2, Directory.GetFiles(Path.Combine(_root, "work", "Upload")).Length);

            StartServer();
            // With the server back on the same port, retrying the queue stores exactly one package
            // and empties the folder.
            await issueReporter.UploadNotUploadedPackagesAsync();
            Assert.Single(GetServerPackages());
            Assert.Empty(Directory.GetFiles(Path.Combine(_root, "work", "Upload")));
        }
    }
}
