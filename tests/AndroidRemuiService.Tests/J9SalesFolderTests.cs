/*
 * Tests the sales folder download flow. A JobServer serves files from storage/SalesFolder named
 * id_timestamp_name. The list presenter's UpdateDocument queues downloads that end in
 * DocumentUpdateFinished or DocumentUpdatingCancelled. Tests hold a request whose path contains a
 * file name through HoldRequestsContaining and release it with SetResult, which makes cancelling
 * during a download and queueing behind it deterministic. Each event is awaited against a
 * ten-second delay with Task.WhenAny and Assert.Same, so a missing event fails the test instead of
 * hanging it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.SalesFolder;
using Ixritec.ApplicationLayer.SalesFolder.Data;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J9SalesFolderTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J9SalesFolderTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// A file document of user 7's sales team; the server holds it as id_updatedUtc_name.
        /// </summary>
        private void InsertDocument(int id, string fileName)
        {
            // Each document gets a sales team with the same id, linked to the user, so the
            // document is in that user's folder.
            _fixture.Insert("User_TabST", ("ST_ID", id), ("USR_ID", ApplicationLayerFixture.UserId));
            // The digits in the server file names are this SFD_FileUpdated value without
            // separators.
            _fixture.Insert("SalesFolderDocument", ("SFD_ID", id), ("SFD_Description", "J9 " + fileName), ("SFD_FileName", fileName), ("SFD_FileUpdated", "2026-01-02 03:04:05"),
                ("SFD_Size", 11), ("SFD_IntType", "SalesFolderDocument"));
            _fixture.Insert("SalesFolderDocumentST", ("SFD_ID", id), ("ST_ID", id));
        }

        /// <summary>
        /// Returns the list as well as the document, because events are attached to the list and
        /// downloads are started through it.
        /// </summary>
        private async Task<(SalesFolderDocumentListPresenter List, SalesFolderFileDocument Document)> GetDocumentAsync(int id)
        {
            var presenter = _fixture.Context.CurrentUser.SalesFolderPresenter;
            var list = await presenter.GetSalesFolderDocumentsAsync(await presenter.GetSalesFolderFilterAsync(), SalesFolderDocumentSorting.DocumentNameAscending);
            // Reloads the whole list with the current filter and picks the file document by id.
            return (list, list.OfType<SalesFolderFileDocument>().Single(x => x.SalesFolderDocumentInternalId == id));
        }

        [Fact]
        public async Task DownloadingADocumentStoresTheServerFileOnTheDevice()
        {
            InsertDocument(9001, "j9-price-list.pdf");
            using (var server = new JobServer(_fixture, prepare: dir =>
            {
                Directory.CreateDirectory(Path.Combine(dir, "storage", "SalesFolder"));
                File.WriteAllText(Path.Combine(dir, "storage", "SalesFolder", "9001_20260102030405_j9-price-list.pdf"), "price list");
            }))
            {
                await server.SignInAsync();
                var (list, document) = await GetDocumentAsync(9001);
                // No local copy exists before the first download.
                Assert.Equal(SalesFolderDocumentStatus.NotExists, await document.GetStatusAsync());
                var finished = new TaskCompletionSource<DocumentUpdateFinishedEventArgs>();
                list.DocumentUpdateFinished += (s, e) => finished.TrySetResult(e);

                list.UpdateDocument(document);

                Assert.Same(finished.Task, await Task.WhenAny(finished.Task, Task.Delay(10000)));
                Assert.Null(finished.Task.Result.NetworkError);
                // Once the download is finished and the status is read again with true, the
                // document is Fresh and its file holds the served text.
                Assert.Equal(SalesFolderDocumentStatus.Fresh, await document.GetStatusAsync(true));
                Assert.Equal("price list", File.ReadAllText((await document.GetFileAsync()).Path));
            }
        }

        [Fact]
        public async Task CancellingARunningDownloadLeavesNoFile()
        {
            InsertDocument(9002, "j9-training.pdf");
            using (var server = new JobServer(_fixture, prepare: dir =>
            {
                Directory.CreateDirectory(Path.Combine(dir, "storage", "SalesFolder"));
                File.WriteAllText(Path.Combine(dir, "storage", "SalesFolder", "9002_20260102030405_j9-training.pdf"), "training");
            }))
            {
                await server.SignInAsync();
                var (list, document) = await GetDocumentAsync(9002);
                var cancelled = new TaskCompletionSource<DocumentUpdatingCancelledEventArgs>();
                list.DocumentUpdatingCancelled += (s, e) => cancelled.TrySetResult(e);

                // Holds the request for this file, so the cancel below happens while the download
                // is still in flight.
                var download = server.HoldRequestsContaining("j9-training");
                list.UpdateDocument(document);
                list.CancelUpdatingDocument(document);
                // The request is released only after the cancel, so the server response arrives
                // for a download that has already been cancelled.
                download.SetResult(true);

                Assert.Same(cancelled.Task, await Task.WhenAny(cancelled.Task, Task.Delay(10000)));
                Assert.Equal(9002, cancelled.Task.Result.Document.SalesFolderDocumentInternalId);
                Assert.Equal(SalesFolderDocumentStatus.NotExists, await document.GetStatusAsync(true));
                // Cancelling also removes the document from the queue of documents to update.
                Assert.Equal(0, list.GetDocumentForUpdateCount());
            }
        }

        [Fact]
        public async Task ADocumentAskedForWhileACancelledOneEndsIsDownloadedOnce()
        {
            // Document 9003 has no file on the server; only 9004 can be downloaded.
            InsertDocument(9003, "j9-old-offer.pdf");
            InsertDocument(9004, "j9-new-offer.pdf");
            using (var server = new JobServer(_fixture, prepare: dir =>
            {
                Directory.CreateDirectory(Path.Combine(dir, "storage", "SalesFolder"));
                File.WriteAllText(Path.Combine(dir, "storage", "SalesFolder", "9004_20260102030405_j9-new-offer.pdf"), "new offer");
            }))
            {
                await server.SignInAsync();
                var (list, cancelledDocument) = await GetDocumentAsync(9003);
                var document = list.OfType<SalesFolderFileDocument>().Single(x => x.SalesFolderDocumentInternalId == 9004);
                var cancelled = new TaskCompletionSource<bool>();
                var finished = new TaskCompletionSource<bool>();
                var starts = 0;
                // Counts DownloadingStarted events for 9004 only; a value above one would mean the
                // document was started twice.
                EventHandler<DownloadingStartedEventArgs> started = (s, e) => starts += e.SalesFolderDocument.SalesFolderDocumentInternalId == 9004 ? 1 : 0;
                // The download manager is a singleton, so the handler is removed again before the
                // assertions to keep it from reaching later tests.
                SalesFolderDownloadManager.Instance.DownloadingStarted += started;
                list.DocumentUpdatingCancelled += (s, e) => cancelled.TrySetResult(true);
                list.DocumentUpdateFinished += (s, e) => finished.TrySetResult(true);

                var download = server.HoldRequestsContaining("j9-new-offer");
                list.UpdateDocument(cancelledDocument);
                list.CancelUpdatingDocument(cancelledDocument);
                list.UpdateDocument(document);
                // Waits for the cancel to complete before releasing the held request for 9004.
                Assert.Same(cancelled.Task, await Task.WhenAny(cancelled.Task, Task.Delay(10000)));
                download.SetResult(true);

                Assert.Same(finished.Task, await Task.WhenAny(finished.Task, Task.Delay(10000)));
                SalesFolderDownloadManager.Instance.DownloadingStarted -= started;
                Assert.Equal(1, starts);
                Assert.Equal("new offer", File.ReadAllText((await document.GetFileAsync()).Path));
            }
        }

        [Fact]
        public async Task ADocumentThatCannotBeSavedIsReportedAsFailedAndTheNextOneStillDownloads()
        {
            InsertDocument(9005, "j9-blocked.pdf");
            InsertDocument(9006, "j9-after-blocked.pdf");
            using (var server = new JobServer(_fixture, prepare: dir =>
            {
                Directory.CreateDirectory(Path.Combine(dir, "storage", "SalesFolder"));
                File.WriteAllText(Path.Combine(dir, "storage", "SalesFolder", "9005_20260102030405_j9-blocked.pdf"), "blocked");
                File.WriteAllText(Path.Combine(dir, "storage", "SalesFolder", "9006_20260102030405_j9-after-blocked.pdf"), "after blocked");
            }))
            {
                await server.SignInAsync();
                var (list, blocked) = await GetDocumentAsync(9005);
                var document = list.OfType<SalesFolderFileDocument>().Single(x => x.SalesFolderDocumentInternalId == 9006);
                // A file where the document's folder goes makes saving it fail.
                Directory.CreateDirectory(Path.Combine(_fixture.Root, "salesfolder"));
                // The empty file takes the name the folder for document 9005 would get.
                File.WriteAllText(Path.Combine(_fixture.Root, "salesfolder", "9005"), "");
                var blockedFinished = new TaskCompletionSource<DocumentUpdateFinishedEventArgs>();
                var finished = new TaskCompletionSource<DocumentUpdateFinishedEventArgs>();
                // One handler sends the finish of 9005 and of any other document to separate
                // sources.
                list.DocumentUpdateFinished += (s, e) => (e.Document.SalesFolderDocumentInternalId == 9005 ? blockedFinished : finished).TrySetResult(e);

                list.UpdateDocument(blocked);
                list.UpdateDocument(document);

                Assert.Same(blockedFinished.Task, await Task.WhenAny(blockedFinished.Task, Task.Delay(10000)));
                Assert.Same(finished.Task, await Task.WhenAny(finished.Task, Task.Delay(10000)));
                // A document that cannot be saved is still reported as finished, with NetworkError
                // set.
                Assert.NotNull(blockedFinished.Task.Result.NetworkError);
                Assert.Equal("after blocked", File.ReadAllText((await document.GetFileAsync()).Path));
                // Both documents leave the update queue, the failed one included.
                Assert.Equal(0, list.GetDocumentForUpdateCount());
            }
        }
    }
}
