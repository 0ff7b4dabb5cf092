/*
 * Wraps one business-layer sales folder file and tracks the locally stored copy of that file and
 * its download state. The constructor subscribes to six events of the shared
 * SalesFolderDownloadManager, and DisposeInternal removes those subscriptions. Each handler
 * ignores events for other documents, matching on internal id, and re-raises the matching event of
 * this class on the UI context. GetStatusAsync caches whether a local copy exists and is fresh;
 * GetFileAsync finds the best local copy and copies it to a temp folder. A successful download
 * sets the cached status to Fresh.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Attachments;
using Ixritec.ApplicationLayer.Attachments.Data;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.ApplicationLayer.SalesFolder.Data;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.SalesFolder;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.ApplicationLayer.SalesFolder
{
    public class SalesFolderFileDocument : SalesFolderDocument
    {
        #region Private fields
        /// <summary>
        /// Created in the constructor, so each document has its own storage service instance.
        /// </summary>
        private readonly ISalesFolderLocalStorageService _salesFolderLocalStorage;
        /// <summary>
        /// Cached local-copy status; null until first computed. GetStatusAsync, SetDocumentStatus
        /// and the download-finished handler write it.
        /// </summary>
        private SalesFolderDocumentStatus? _folderDocumentStatus;
        #endregion

        #region Ctors
        public SalesFolderFileDocument(User user, Ixritec.BusinessLayer.SalesFolder.SalesFolderDocument salesFolderDocument, int documentHighlightingDays)
            : base(user, salesFolderDocument, documentHighlightingDays)
        {
            _salesFolderLocalStorage = new SalesFolderLocalStorageService();
            // Worked out once from the file name at construction and not recomputed later.
            FileType = GetAttachmentType(salesFolderDocument.FileName);

            // The singleton keeps a reference to this instance until DisposeInternal unsubscribes.
            // Every instance receives events for all documents, so each handler filters by
            // internal id.
            SalesFolderDownloadManager.Instance.WaitingForDownload += HandleSalesFolderDownloadManagerWaitingForDownload;
            SalesFolderDownloadManager.Instance.DownloadingStarted += HandleSalesFolderDownloadManagerDownloadingStarted;
            SalesFolderDownloadManager.Instance.DownloadFinished += HandleSalesFolderDownloadManagerDownloadFinished;
            SalesFolderDownloadManager.Instance.CancelDownloadStarted += HandleSalesFolderDownloadManagerCancelDownloadStartedCancellingStarted;
            SalesFolderDownloadManager.Instance.DownloadingCancelled += HandleSalesFolderDownloadManagerOnDownloadingCancelled;
            SalesFolderDownloadManager.Instance.ProgressOfDownloadChanged += HandleSalesFolderDownloadManagerOnProgressOfDownloadChanged;
        }
        #endregion

        #region Events
        public event EventHandler WaitingForUpdate;

        public event EventHandler<UpdatingStartedEventArgs> UpdatingStarted;

        public event EventHandler<UpdateFinishedEventArgs> UpdateFinished;

        public event EventHandler CancelUpdateStarted;

        public event EventHandler UpdatingCancelled;

        public event EventHandler<UpdateProgressChangedEventArgs> ProgressOfUpdateChanged;
        #endregion

        #region Public properties
        public override SalesFolderDocumentDataType DataType { get { return SalesFolderDocumentDataType.File; } }

        public string FileName { get { return _salesFolderDocument.FileName; } }

        public int Size { get { return _salesFolderDocument.Size; } }

        public AttachmentType FileType { get; private set; }

        public SalesFolderDocumentUpdateStatus UpdateStatus
        {
            get
            {
                // The checks run in a fixed priority: an active download wins over waiting, which
                // wins over waiting for cancel. NotUpdating is returned only if none of the three
                // applies.
                var status = SalesFolderDocumentUpdateStatus.NotUpdating;

                if (SalesFolderDownloadManager.Instance.IsDownloading(this))
                {
                    status = SalesFolderDocumentUpdateStatus.Updating;
                }
                else if (SalesFolderDownloadManager.Instance.IsWaitingForDownload(this))
                {
                    status = SalesFolderDocumentUpdateStatus.WaitingForUpdate;
                }
                else if (SalesFolderDownloadManager.Instance.IsWaitingForCancel(this))
                {
                    status = SalesFolderDocumentUpdateStatus.WaitingForCancel;
                }

                return status;
            }
        }
        #endregion

        public async Task<SalesFolderDocumentStatus> GetStatusAsync(bool freshValue = false)
        {
            // Recomputes when nothing is cached yet or when the caller asks for a fresh value;
            // otherwise it returns the cached value without touching storage.
            if (!_folderDocumentStatus.HasValue | freshValue)
            {
                var returnValue = SalesFolderDocumentStatus.NotExists;

                var salesDocumentFolder = await GetDirectoryAsync();

                if (salesDocumentFolder != null)
                {
                    // Looks the document up with a null name inside the per-document directory.
                    // Freshness is then judged against the Updated timestamp using the found
                    // file's name.
                    var file =
                        await _salesFolderLocalStorage.GetSalesFolderDocumentAsync(null, salesDocumentFolder);

                    if (file != null)
                    {
                        var isFresh = await _salesFolderLocalStorage.IsSalesFolderDocumentFreshAsync(file.Name, Updated, salesDocumentFolder);
                        returnValue = isFresh ? SalesFolderDocumentStatus.Fresh : SalesFolderDocumentStatus.Old;
                    }
                }

                // NotExists is cached as well, so later calls without freshValue keep returning it
                // until a download or SetDocumentStatus changes it.
                _folderDocumentStatus = returnValue;
            }

            return _folderDocumentStatus.Value;
        }

        public async Task<IFile> GetFileAsync(CancellationToken cancellationToken = new CancellationToken())
        {
            IFile file = null;
            var salesDocumentFolder = await GetDirectoryAsync();

            if (salesDocumentFolder != null)
            {
                // The short name, without the internal id, is used when the session has a
                // SalesFolderFolder set. See GetAssembledFileName for both forms.
                var fileName = GetAssembledFileName(ApplicationSessionContext.Instance.SalesFolderFolder != null);
                var copyOfSalesDocument = await _salesFolderLocalStorage.GetSalesFolderDocumentAsync(
                    fileName,
                    salesDocumentFolder,
                    cancellationToken);

                // Falls back to an older stored copy when the current version is absent, so the
                // caller can receive outdated content rather than nothing.
                if (copyOfSalesDocument == null)
                    copyOfSalesDocument = await _salesFolderLocalStorage.GetOldSalesFolderDocumentAsync(
                        salesDocumentFolder,
                        cancellationToken);
                // The caller gets a temp-folder copy, not the stored file. The result stays null
                // when there is no directory or no copy.
                if (copyOfSalesDocument != null)
                 file = (await _salesFolderLocalStorage.CopyToTempFolderAsync(copyOfSalesDocument, cancellationToken));
            }

            return file;
        }

        internal void SetDocumentStatus(SalesFolderDocumentStatus salesFolderDocumentStatus)
        {
            _folderDocumentStatus = salesFolderDocumentStatus;
        }

        /// <summary>
        /// Builds the stored name from the UTC Updated time formatted as 14 digits with the
        /// invariant culture. For id 42 and file report.pdf, the short form is
        /// "&lt;stamp&gt;_report.pdf" and the long form is "42_&lt;stamp&gt;_report.pdf".
        /// </summary>
        internal string GetAssembledFileName(bool shortName)
        {
            string assembledFileName;

            if (shortName)
            {
                assembledFileName = string.Format("{0}_{1}", _salesFolderDocument.Updated.ToUniversalTime().ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture), _salesFolderDocument.FileName);
            }
            else
            {
                assembledFileName = string.Format("{0}_{1}_{2}", _salesFolderDocument.SalesFolderDocumentInternalId, _salesFolderDocument.Updated.ToUniversalTime().ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture), _salesFolderDocument.FileName);
            }

            return assembledFileName;
        }

        internal static AttachmentType GetAttachmentType(string filename)
        {
            var attachmentTypeConverter = new FileNameToAttachmentTypeConverter();
            return attachmentTypeConverter.GetAttachmentType(filename);
        }

        internal static async Task<BlobFile> GetThumbnailAsync(string filename)
        {
            return (await BlobFile.LoadExistingFileAsync(filename, true));
        }

        protected override void DisposeInternal()
        {
            // The base cleanup runs first, then the six singleton subscriptions from the
            // constructor are removed so the manager no longer holds this instance.
            base.DisposeInternal();
            SalesFolderDownloadManager.Instance.WaitingForDownload -= HandleSalesFolderDownloadManagerWaitingForDownload;
            SalesFolderDownloadManager.Instance.DownloadingStarted -= HandleSalesFolderDownloadManagerDownloadingStarted;
            SalesFolderDownloadManager.Instance.DownloadFinished -= HandleSalesFolderDownloadManagerDownloadFinished;
            SalesFolderDownloadManager.Instance.CancelDownloadStarted -= HandleSalesFolderDownloadManagerCancelDownloadStartedCancellingStarted;
            SalesFolderDownloadManager.Instance.DownloadingCancelled -= HandleSalesFolderDownloadManagerOnDownloadingCancelled;
            SalesFolderDownloadManager.Instance.ProgressOfDownloadChanged -= HandleSalesFolderDownloadManagerOnProgressOfDownloadChanged;
        }

        /// <summary>
        /// The directory is keyed by the internal id as a string. The method returns null when the
        /// directory does not exist, and callers treat null as "no local copy".
        /// </summary>
        private async Task<IFolder> GetDirectoryAsync()
        {
            IFolder directory = null;

            if (await _salesFolderLocalStorage.ExistSalesFolderDocumentDirectoryAsync(_salesFolderDocument.SalesFolderDocumentInternalId.ToString()))
            {
                directory = await _salesFolderLocalStorage.GetSalesFolderDocumentDirectoryAsync(_salesFolderDocument.SalesFolderDocumentInternalId.ToString());
            }

            return directory;
        }

        // Event handlers

        private void HandleSalesFolderDownloadManagerWaitingForDownload(object sender, WaitingForDownloadEventArgs e)
        {
            // The event delegate is copied into a local before the null check, so the lambda
            // posted below invokes the same snapshot that was checked.
            EventHandler handler = WaitingForUpdate;

            if (e.SalesFolderDocument.SalesFolderDocumentInternalId == this.SalesFolderDocumentInternalId && handler != null)
            {
                // Posting means subscribers run later on the UI context, with this wrapper as
                // sender rather than the download manager.
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        private void HandleSalesFolderDownloadManagerDownloadingStarted(object sender, DownloadingStartedEventArgs e)
        {
            EventHandler<UpdatingStartedEventArgs> handler = UpdatingStarted;

            if (e.SalesFolderDocument.SalesFolderDocumentInternalId == this.SalesFolderDocumentInternalId && handler != null)
            {
                // The manager's IsFirst flag is passed through unchanged to UI subscribers.
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, new UpdatingStartedEventArgs(e.IsFirst)));
            }
        }

        private void HandleSalesFolderDownloadManagerDownloadFinished(object sender, DownloadFinishedEventArgs e)
        {
            EventHandler<UpdateFinishedEventArgs> handler;

            if (e.SalesFolderDocument.SalesFolderDocumentInternalId == this.SalesFolderDocumentInternalId)
            {
                // The status is marked Fresh only when there is no network error and the network
                // was available. Failed downloads leave the cached status as it was.
                if (e.NetworkError == null && e.NetworkStatus == NetworkCommunication.NetworkStatus.Available)
                {
                    // The event's document may be another wrapper for the same id, so both that
                    // instance and this one are set to Fresh to keep their caches in step.
                    e.SalesFolderDocument.SetDocumentStatus(SalesFolderDocumentStatus.Fresh);
                    _folderDocumentStatus = SalesFolderDocumentStatus.Fresh;
                }

                // Raised on success and on failure alike; subscribers read NetworkError and
                // NetworkStatus to tell the two apart.
                handler = UpdateFinished;
                if (handler != null)
                {
                    ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, new UpdateFinishedEventArgs(e.NetworkError, e.NetworkStatus)));
                }
            }
        }

        private void HandleSalesFolderDownloadManagerCancelDownloadStartedCancellingStarted(object sender, CancelDownloadStartedEventArgs e)
        {
            var handler = CancelUpdateStarted;

            if (e.SalesFolderDocument.SalesFolderDocumentInternalId == this.SalesFolderDocumentInternalId && handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        private void HandleSalesFolderDownloadManagerOnDownloadingCancelled(object sender, DownloadingCancelledEventArgs e)
        {
            EventHandler handler = UpdatingCancelled;

            if (e.SalesFolderDocument.SalesFolderDocumentInternalId == this.SalesFolderDocumentInternalId && handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        private void HandleSalesFolderDownloadManagerOnProgressOfDownloadChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            EventHandler<UpdateProgressChangedEventArgs> handler = ProgressOfUpdateChanged;

            if (e.SalesFolderDocument.SalesFolderDocumentInternalId == this.SalesFolderDocumentInternalId && handler != null)
            {
                // Progress is forwarded as processed and total lengths; any percentage is left to
                // the subscriber.
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, new UpdateProgressChangedEventArgs(e.ProcessedLength, e.TotalLength)));
            }
        }
    }
}
