/*
 * Runs one blob round trip through the running program against a local server. The server's sync
 * database lists one storage file name and its Blob folder holds the matching bytes, so a full
 * synchronization must download that file into the program's blob storage. A photo saved
 * afterwards is then queued in the program's StorageFileNames and Upload_Blob tables, and an
 * upload-only synchronization must copy it into the server's Blob folder and empty Upload_Blob.
 * With keepDatabase, JobServer puts the program's database back on disposal, because a
 * synchronization replaces or upgrades it.
 */
using System.IO;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Sync;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.NetworkStorageHashing;
using Xunit;

namespace AndroidRemuiService.Tests
{
    /// <summary>
    /// Every class in this xUnit collection shares one ApplicationLayerFixture and one running
    /// program, and xUnit does not run the collection's tests in parallel.
    /// </summary>
    [Collection(ApplicationLayerCollection.Name)]
    public class J5BlobTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J5BlobTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task SyncDownloadsTheServerFilesAndUploadsANewPhotoFile()
        {
            var serverFile = new byte[] { 5, 0, 0, 1 };
            using (var server = new JobServer(_fixture, prepare: data =>
            {
                // The extra statement goes into the server's sync.db, so the client receives
                // 'j5-server.jpeg' as a storage file name and asks for that blob.
                JobServer.PrepareSync(data, "INSERT INTO StorageFileNames VALUES ('j5-server.jpeg')");
                Directory.CreateDirectory(Path.Combine(data, "storage", "Blob"));
                File.WriteAllBytes(Path.Combine(data, "storage", "Blob", "j5-server.jpeg"), serverFile);
            }, keepDatabase: true))
            {
                await server.SignInAsync();
                var synchronization = new Synchronization();

                var full = await synchronization.FullSync(false);

                Assert.Equal(0, full.CoreSyncResult.ReturnCode);
                Assert.Equal(0, full.DownloadBlobsResult.ResultCode);
                // The bytes must equal the server's file exactly, so a truncated or re-encoded
                // download fails here.
                Assert.Equal(serverFile, (await BlobFile.LoadExistingFileAsync("j5-server.jpeg")).Data);

                var photo = new byte[] { 5, 0, 0, 2 };
                var file = await BlobFile.CreateNewFileAsync(new BlobUploader(), photo, "jpeg", NetworkStorageHash.ObjectType.Photo);
                // The synchronized triggers list a saved photo's file for upload and as a storage file.
                JobServer.Execute(_fixture.DatabasePath, ApplicationLayerFixture.Key, "INSERT INTO StorageFileNames VALUES ('" + file.Name + "')");
                // Upload_Blob is the queue the upload reads, and StorageFileNames must list the
                // same name as well.
                JobServer.Execute(_fixture.DatabasePath, ApplicationLayerFixture.Key, "INSERT INTO Upload_Blob VALUES ('" + file.Name + "')");

                var upload = await synchronization.UploadOnlyAsync();

                Assert.Equal(0, upload.CoreSyncResult.ReturnCode);
                Assert.Equal(photo, File.ReadAllBytes(Path.Combine(server.DataFolder, "storage", "Blob", file.Name)));
                // A successful upload deletes the queued row, so the scalar query finds no row and
                // yields null.
                Assert.Null(JobServer.Scalar(_fixture.DatabasePath, ApplicationLayerFixture.Key, "select BT_StorageFileName from Upload_Blob"));
            }
        }
    }
}
