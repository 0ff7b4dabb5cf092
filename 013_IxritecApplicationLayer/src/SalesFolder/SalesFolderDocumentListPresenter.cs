/*
 * Presents a user's sales folder documents and drives their downloads through the shared
 * SalesFolderDownloadManager singleton. The full document set is loaded once, on first need, from
 * the user's business-layer collection and then reused. Update requests filter file documents by
 * status and pass the rest to the download manager. The manager's waiting, finished and cancelled
 * notifications are posted to the UI context, where the available-update count is recomputed and
 * re-raised as this presenter's own events. Dispose must be called to detach from the singleton's
 * events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.NetworkCommunication;
using Ixritec.ApplicationLayer.SalesFolder.Data;
using Ixritec.ApplicationLayer.Users;
using DocumentBlo = Ixritec.BusinessLayer.SalesFolder.SalesFolderDocument;
using DocumentCollectionBlo = Ixritec.BusinessLayer.SalesFolder.SalesFolderDocumentCollection;

namespace Ixritec.ApplicationLayer.SalesFolder
{
    /// <summary>
    /// Wraps the documents passed to the constructor; the separate _allDocuments list holds every
    /// document of the user and backs update counts and "update all".
    /// </summary>
    public class SalesFolderDocumentListPresenter : CollectionPresenter<SalesFolderDocument>
    {
        /// <summary>
        /// Guards reads and replacement of _allDocuments and the loops that start updates.
        /// </summary>
        private readonly Object _syncKey = new Object();
        /// <summary>
        /// Stays null until LoadAllDocumentsIfNecessary runs; null is the "not loaded yet" marker.
        /// </summary>
        private List<SalesFolderDocument> _allDocuments;
        /// <summary>
        /// Created with an initial count of 1, so only one waiting or finished handler body runs at
        /// a time.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim;
        private readonly User _user;
        /// <summary>
        /// Passed unchanged to SalesFolderDocumentFactory.Create for every loaded document.
        /// </summary>
        private readonly int _documentHighlightingDays;

        internal SalesFolderDocumentListPresenter(User user, List<SalesFolderDocument> sourceCollection, int documentHighlightingDays)
            :base(sourceCollection)
        {
            _user = user;
            _documentHighlightingDays = documentHighlightingDays;

            // These subscriptions keep this instance reachable from the singleton until Dispose
            // removes them.
            SalesFolderDownloadManager.Instance.WaitingForDownload +=HandleDownloadManagerWaitingForDownload;
            SalesFolderDownloadManager.Instance.DownloadFinished +=HandleDownloadManagerDownloadFinished;
            SalesFolderDownloadManager.Instance.DownloadingCancelled +=HandleDownloadManagerDownloadingCancelled;

            _semaphoreSlim = new SemaphoreSlim(1);
        }

        public event EventHandler<AvailableUpdatesCountChangedEventArgs> AvailableUpdatesCountChanged;
        public event EventHandler<DocumentWaitingForUpdateEventArgs> DocumentWaitingForUpdate;
        public event EventHandler<DocumentUpdatingCancelledEventArgs> DocumentUpdatingCancelled;
        public event EventHandler<DocumentUpdateFinishedEventArgs> DocumentUpdateFinished;

        /// <summary>
        /// With no statuses, every file document is handed to Update, which still starts downloads
        /// only for NotExists or Old ones. With Old given, only documents whose cached status is
        /// Old pass the filter.
        /// </summary>
        public async Task UpdateAllDocumentsAsync(params SalesFolderDocumentStatus[] onlyStatuses)
        {
            await LoadAllDocumentsIfNecessary();

            List<SalesFolderFileDocument> documents;
            lock (_syncKey)
            {
                documents = new List<SalesFolderFileDocument>();
                // Only File entries are kept, so the Cast cannot meet another data type.
                documents.AddRange(_allDocuments
                    .Where(x=>x.DataType==SalesFolderDocumentDataType.File)
                    .Cast<SalesFolderFileDocument>());
            }
         
            await UpdateDocumentsAsync(documents, onlyStatuses);
        }

        public void UpdateDocument(SalesFolderFileDocument salesFolderDocument)
        {
            SalesFolderDownloadManager.Instance.DownloadDocument(salesFolderDocument);
        }

        public void CancelUpdatingDocument(SalesFolderFileDocument salesFolderDocument)
        {
            SalesFolderDownloadManager.Instance.CancelDownloadingDocument(salesFolderDocument);
        }

        public void CancelAllUpdatingDocuments()
        {
            SalesFolderDownloadManager.Instance.CancelAllDownloads();
        }

        /// <summary>
        /// Counts documents in the full set whose cached status is Old and that are not already
        /// updating. NotExists documents are not counted.
        /// </summary>
        public async Task<int> GetAvailableUpdatesCount()
        {
            await LoadAllDocumentsIfNecessary();

            // freshValue false lets each document return its cached status.
            return (await GetDocumentsByStatusAsync(_allDocuments, false, SalesFolderDocumentStatus.Old)).Count;
        }

        /// <summary>
        /// Unlike the count, this works on the presenter's own collection and includes NotExists
        /// documents, so its result can be longer than GetAvailableUpdatesCount.
        /// </summary>
        public async Task<List<SalesFolderFileDocument>> GetAvailableDocumentsToDownloadAsync(bool freshValue = false)
        {
           return await GetDocumentsByStatusAsync(this, freshValue, SalesFolderDocumentStatus.Old, SalesFolderDocumentStatus.NotExists);
        }

        public int GetDocumentForUpdateCount()
        {
            return SalesFolderDownloadManager.Instance.GetDocumentForUpdateCount();
        }

        public async Task UpdateDocumentsAsync(List<SalesFolderFileDocument> salesFolderDocuments)
        {
            await UpdateSelectedDocumentsAsync(salesFolderDocuments);
        }

        public async Task UpdateDocumentsAsync(List<SalesFolderFileDocument> salesFolderDocuments, params SalesFolderDocumentStatus[] onlyStatuses)
        {
            await UpdateSelectedDocumentsAsync(salesFolderDocuments, onlyStatuses);
        }

        /// <summary>
        /// Detaches from the singleton first so no handler posts work after disposal, then disposes
        /// documents in both the wrapped collection and the loaded set.
        /// </summary>
        internal void Dispose()
        {
            SalesFolderDownloadManager.Instance.WaitingForDownload -= HandleDownloadManagerWaitingForDownload;
            SalesFolderDownloadManager.Instance.DownloadFinished -= HandleDownloadManagerDownloadFinished;
            SalesFolderDownloadManager.Instance.DownloadingCancelled -= HandleDownloadManagerDownloadingCancelled;

            foreach (var doc in this)
            {
                doc.Dispose();
            }

            lock (_syncKey)
            {
                // The full set may never have been loaded, in which case only the wrapped
                // collection needs disposing.
                if (_allDocuments != null)
                {
                    foreach (var doc in _allDocuments)
                    {
                        doc.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Each Update call returns at its first await, so the lock covers starting the status
        /// checks, not the downloads themselves.
        /// </summary>
        internal void UpdateDocuments(List<SalesFolderFileDocument> documentWithStatus)
        {
            lock (_syncKey)
            {
                foreach (var salesFolderDocument in documentWithStatus)
                {
                    Update(salesFolderDocument);
                }
            }
        }

        private async Task UpdateSelectedDocumentsAsync(List<SalesFolderFileDocument> salesFolderDocuments, params SalesFolderDocumentStatus[] onlyStatuses)
        {
            var documentWithStatus = new List<SalesFolderFileDocument>();

            foreach (var document in salesFolderDocuments)
            {
                // An empty onlyStatuses array matches every document without querying its status.
                bool matchesDocumentStatus = (onlyStatuses.Length == 0 || (await MatchesDocumentStatusAsync(onlyStatuses, document)));

                if (matchesDocumentStatus)
                {
                    documentWithStatus.Add(document);
                }
            }

            UpdateDocuments(documentWithStatus);
        }

        private async Task LoadAllDocumentsIfNecessary()
        {
            // The null check is made before taking the lock, and the list is assigned only after
            // the whole load has finished.
            if (_allDocuments == null)
            {
                var documents = new List<DocumentBlo>();
                // Reading the business-layer collection runs on CustomTaskScheduler; the loop only
                // gathers the items, and wrapping them happens afterwards under the lock.
                await CustomTaskScheduler.Schedule(()=>
                {
                    var source = _user.BlUser.SalesFolderDocuments;
                    source.LoadItems();
                    foreach (var document in source)
                    {
                        documents.Add(document);
                    }
                });

                lock (_syncKey)
                {
                    // A new list is built and assigned in one step, so readers holding the lock
                    // never see a half-filled list.
                    _allDocuments = new List<SalesFolderDocument>();
                    foreach (DocumentBlo documentBlo in documents)
                    {
                        SalesFolderDocument salesFolderDocument = SalesFolderDocumentFactory.Create(_user, documentBlo, _documentHighlightingDays);
                        _allDocuments.Add(salesFolderDocument);
                    }
                }
            }
        }

        private void HandleDownloadManagerWaitingForDownload(object sender, WaitingForDownloadEventArgs e)
        {
            // Work is posted to the UI context so the raised events reach subscribers there.
            ApplicationSessionContext.Instance.PostInUiContext(async () =>
            {
                await _semaphoreSlim.WaitAsync();

                // The count is recomputed from the full set rather than adjusted, so it reflects
                // each document's current status and UpdateStatus.
                int availableUpdatesCount = await GetAvailableUpdatesCount();
                RaiseAvailableUpdatesCountChangedEvent(availableUpdatesCount);
                RaiseDocumentWaitingForUpdateEvent(e.SalesFolderDocument);

                _semaphoreSlim.Release();
            });
        }

        private void HandleDownloadManagerDownloadFinished(object sender, DownloadFinishedEventArgs e)
        {
            ApplicationSessionContext.Instance.PostInUiContext(async () =>
            {
                await _semaphoreSlim.WaitAsync();

                // The count is refreshed only after a failed download, when the document is still
                // waiting for its update. Example: NetworkError null but NetworkStatus not
                // Available counts as failed, so the count event is raised before the finished
                // event.
                if (!IsDownloadSuccessful(e))
                {
                    int availableUpdatesCount = await GetAvailableUpdatesCount();
                    RaiseAvailableUpdatesCountChangedEvent(availableUpdatesCount);
                }
                RaiseDocumentUpdateFinishedEvent(e);

                _semaphoreSlim.Release();
            });
        }

        private void HandleDownloadManagerDownloadingCancelled(object sender, DownloadingCancelledEventArgs e)
        {
            ApplicationSessionContext.Instance.PostInUiContext(async () =>
            {
                // This handler does not wait on the semaphore; it always republishes the count
                // before reporting the cancelled document.
                int availableUpdatesCount = await GetAvailableUpdatesCount();
                RaiseAvailableUpdatesCountChangedEvent(availableUpdatesCount);
                RaiseDocumentUpdatingCancelledEvent(e.SalesFolderDocument);
            });
        }

        private bool IsDownloadSuccessful(DownloadFinishedEventArgs eventArgs)
        {
            // Both conditions must hold; either a non-null error or any status other than
            // Available marks the download as failed.
            return eventArgs.NetworkError == null && eventArgs.NetworkStatus == NetworkStatus.Available;
        }

        private void RaiseAvailableUpdatesCountChangedEvent(int availableUpdatesCount)
        {
            // The null-conditional invoke makes raising with no subscribers a no-op.
            this.AvailableUpdatesCountChanged?.Invoke(this, new AvailableUpdatesCountChangedEventArgs(availableUpdatesCount));
        }

        private void RaiseDocumentWaitingForUpdateEvent(SalesFolderDocument salesFolderDocument)
        {
            this.DocumentWaitingForUpdate?.Invoke(this, new DocumentWaitingForUpdateEventArgs(salesFolderDocument));
        }

        private void RaiseDocumentUpdatingCancelledEvent(SalesFolderDocument salesFolderDocument)
        {
            this.DocumentUpdatingCancelled?.Invoke(this, new DocumentUpdatingCancelledEventArgs(salesFolderDocument));
        }

        private void RaiseDocumentUpdateFinishedEvent(DownloadFinishedEventArgs downloadFinishedEventArgs)
        {
            // Copies the manager's result, including IsLast, so subscribers can tell when the
            // final download of a batch has ended.
            this.DocumentUpdateFinished?.Invoke(this, new DocumentUpdateFinishedEventArgs(downloadFinishedEventArgs.SalesFolderDocument, downloadFinishedEventArgs.IsLast, downloadFinishedEventArgs.NetworkError, downloadFinishedEventArgs.NetworkStatus));
        }

        private async Task<List<SalesFolderFileDocument>> GetDocumentsByStatusAsync(IEnumerable<SalesFolderDocument> allDocuments, bool freshValue, params SalesFolderDocumentStatus[] statuses)
        {
            List<SalesFolderFileDocument> result = new List<SalesFolderFileDocument>();
       
            List<SalesFolderFileDocument> documents;

            // A snapshot is taken under the lock so the status awaits below run outside it and do
            // not hold it across awaits.
            lock (_syncKey)
            {
                documents = new List<SalesFolderFileDocument>();
                documents.AddRange(allDocuments
                    .Where(x => x.DataType == SalesFolderDocumentDataType.File)
                    .Cast<SalesFolderFileDocument>());
            }

            foreach (SalesFolderFileDocument salesFolderDocument in documents)
            {
                SalesFolderDocumentStatus status = await salesFolderDocument.GetStatusAsync(freshValue);
                SalesFolderDocumentUpdateStatus updateStatus = salesFolderDocument.UpdateStatus;

                
                // A document whose status matches is still skipped while it is updating, so queued
                // or running downloads are not offered again.
                if (statuses.Contains(status) && updateStatus == SalesFolderDocumentUpdateStatus.NotUpdating)
                {
                    result.Add(salesFolderDocument);
                }
            }

            return result;
        }

        private async void Update(SalesFolderFileDocument document)
        {
            var status = await document.GetStatusAsync(false);
            // Only missing or outdated documents are sent to the download manager; any other
            // status leaves the document untouched.
            if (status == SalesFolderDocumentStatus.NotExists
                || status == SalesFolderDocumentStatus.Old)
            {
                UpdateDocument(document);
            }
        }

        private async Task<bool> MatchesDocumentStatusAsync(SalesFolderDocumentStatus[] onlyStatuses, SalesFolderFileDocument document)
        {
            SalesFolderDocumentStatus documentStatus = await document.GetStatusAsync(false);

            // Uses the cached status, the same value Update reads afterwards.
            return onlyStatuses.Any(x => x == documentStatus);
        }
    }
}
