/*
 * Queues sales folder file documents for download one at a time, keyed by their internal id, and
 * reports each stage through events. DownloadDocument adds a task and starts Execute when nothing
 * is queued or running. Execute awaits the task's action (UpdateDocumentAsync, which fetches into
 * a temporary file and hands saving to the dispatcher), removes the task from the queue, raises a
 * finished or cancelled event and calls itself again while entries remain. A cancel marks the id
 * in a set, removes it from the queue and cancels the token if the document is current, so Execute
 * reports it when it ends. Failed and cancelled documents are counted per batch, and the count is
 * stored in settings and restored by the constructor of the single instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.NetworkCommunication;
using Ixritec.ApplicationLayer.SalesFolder.Data;
using DalleZo.Core.Implementations.NetworkCommunication;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.ApplicationLayer.SalesFolder
{
    /// <summary>
    /// Used through Instance; of its state, only the not-downloaded count outlives the instance,
    /// through application settings.
    /// </summary>
    public class SalesFolderDownloadManager
    {
        /// <summary>
        /// Settings group that holds the stored not-downloaded count; the constructor opens
        /// settings with this group.
        /// </summary>
        private const string ApplicationSalesFolderSettings = "ApplicationSalesFolderSettings";
        /// <summary>
        /// Key of the not-downloaded count within that group; SetNotDownloadDocumentsCount writes
        /// or discards it and GetNotDownloadDocumentsCount reads it back.
        /// </summary>
        private const string NotDownloadDocumentsCountKey = "NotDownloadDocumentsCountKey";
        private static SalesFolderDownloadManager _instance;
        private readonly ISalesFolderLocalStorageService _salesFolderLocalStorage;
        /// <summary>
        /// Ids of documents whose cancel was requested while they were current; Execute removes
        /// such an id when that download ends and reports it as cancelled. Ids of documents that
        /// are not current are added and removed again within the same cancel call.
        /// </summary>
        private readonly HashSet<int> _canceledDocuments;
        /// <summary>
        /// Waiting tasks plus the running one, keyed by document internal id, so a document is in
        /// it at most once. The running task stays here until its action ends, unless it is
        /// cancelled.
        /// </summary>
        private readonly ConcurrentDictionary<int, DownloadTask> _queue;
        /// <summary>
        /// Task whose action Execute is awaiting; null between downloads. Progress events are
        /// tagged with its document.
        /// </summary>
        private DownloadTask _currentDowloadingTask;
        /// <summary>
        /// Result of the last UpdateDocumentAsync, shared with Execute: reset at the start of each
        /// download and read by Execute after the action ends, to count failures and fill
        /// DownloadFinished.
        /// </summary>
        private NetworkStatus _networkStatus;
        private NetworkCommunicationException _networkException;
        private readonly IApplicationSettings _applicationSettings;

        private SalesFolderDownloadManager()
        {
            _salesFolderLocalStorage = new SalesFolderLocalStorageService();
            _queue = new ConcurrentDictionary<int, DownloadTask>();
            _canceledDocuments = new HashSet<int>();
            // Settings are scoped to this group, so the count key is read and written within it.
            _applicationSettings = ApplicationSessionContext.Instance.ApplicationSettingsFactory.CreateWithGroup(ApplicationSalesFolderSettings);

            // Must run after the settings are created, since it reads the stored count from them.
            InitDownloadStatus();
        }

        /// <summary>
        /// Событие постановки документа в очередь загрузки
        /// </summary>
        public event EventHandler<WaitingForDownloadEventArgs> WaitingForDownload;
        
        /// <summary>
        /// Событие начала загрузки
        /// </summary>
        public event EventHandler<DownloadingStartedEventArgs> DownloadingStarted;
        
        /// <summary>
        /// Событие завершения загрузки
        /// </summary>
        public event EventHandler<DownloadFinishedEventArgs> DownloadFinished;
        
        /// <summary>
        /// Событие начала отмены загрузки
        /// </summary>
        public event EventHandler<CancelDownloadStartedEventArgs> CancelDownloadStarted;
        
        /// <summary>
        /// Событие отмены загрузки
        /// </summary>
        public event EventHandler<DownloadingCancelledEventArgs> DownloadingCancelled;
        
        /// <summary>
        /// Событие изменения прогресса загрузки
        /// </summary>
        public event EventHandler<DownloadProgressChangedEventArgs> ProgressOfDownloadChanged;

        /// <summary>
        /// Событие изменения статуса кнопки загрузки файлов
        /// </summary>
        public event EventHandler DownloadStatusChanged;

        /// <summary>
        /// Экземпляр менеджера загрузки
        /// </summary>
        public static SalesFolderDownloadManager Instance
        {
            get
            {
                // Created on first access and kept until Clear sets it to null; a new instance
                // rereads the stored status.
                if (_instance == null)
                {
                    _instance = new SalesFolderDownloadManager();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Статус кнопки загрузки файлов
        /// </summary>
        public SalesFolderDownloadStatus DownloadStatus { get; private set; }

        /// <summary>
        /// Documents of the current batch that failed or were cancelled. DownloadDocument resets it
        /// to zero when it starts a new batch, and UpdateDownloadEndStatus stores it when the queue
        /// empties.
        /// </summary>
        private int NotDownloadedDocumentsCount { get; set; }

        /// <summary>
        /// Проверяет, находится ли документ в очереди загрузки
        /// </summary>
        /// <param name="salesFolderDocument">Документ отдела продаж</param>
        public bool IsWaitingForDownload(SalesFolderDocument salesFolderDocument)
        {
            // True also for the document currently downloading, since it stays in the queue until
            // its action ends.
            return _queue.ContainsKey(salesFolderDocument.SalesFolderDocumentInternalId);
        }

        /// <summary>
        /// Проверяет, запущена ли на данный момент загрузка документа
        /// </summary>
        /// <param name="salesFolderDocument">Документ отдела продаж</param>
        public bool IsDownloading(SalesFolderDocument salesFolderDocument)
        {
            // A cancelled document still counts as downloading until its Execute ends, because the
            // current task is cleared only then.
            return _currentDowloadingTask != null && _currentDowloadingTask.SalesFolderDocument.SalesFolderDocumentInternalId == salesFolderDocument.SalesFolderDocumentInternalId;
        }

        /// <summary>
        /// Проверяет, ожидает ли документ отмены загрузки
        /// </summary>
        /// <param name="salesFolderDocument">Документ отдела продаж</param>
        public bool IsWaitingForCancel(SalesFolderDocument salesFolderDocument)
        {
            // True only while a cancelled running download is winding down; for a document that
            // was not current, the id is removed before the cancel call returns.
            return _canceledDocuments.Contains(salesFolderDocument.SalesFolderDocumentInternalId);
        }

        /// <summary>
        /// Выполняет операцию загрузки документа
        /// </summary>
        /// <param name="salesFolderDocument">Документ отдела продаж</param>
        public void DownloadDocument(SalesFolderFileDocument salesFolderDocument)
        {
            // Each call builds its own token source and task, even when the document is already
            // queued and the task is then dropped.
            var cancellationTokenSource = new CancellationTokenSource();
            // The lambda defers the work: UpdateDocumentAsync runs only when Execute awaits the
            // task's DownloadAction.
            var task = new DownloadTask(salesFolderDocument, () => UpdateDocumentAsync(salesFolderDocument, cancellationTokenSource.Token), cancellationTokenSource);

            // если документа еще нет в очереди - обрабатываем его
            if (!_queue.ContainsKey(salesFolderDocument.SalesFolderDocumentInternalId))
            {
                // Raised before queuing or starting, and only for a document not yet in the queue;
                // a repeated request for a queued document does nothing.
                RaiseWaitingForDownload(salesFolderDocument);

                // если очередь не пуста - документ попадет в очередь загрузки
                // в противном случае он сразу начнет загружаться
                if (_queue.Count > 0 || _currentDowloadingTask != null)
                {
                    // Another download is already running, because the running task stays in the
                    // queue until it completes, and a cancelled one, already out of the queue,
                    // stays current until its Execute ends. The document is only added here; the
                    // Execute chain picks it up when the current one ends.
                    _queue[salesFolderDocument.SalesFolderDocumentInternalId] = task;
                    return;
                }

                // Starting from idle begins a new batch, so the previous batch no longer counts.
                // Example: a batch ended with 2 not downloaded; a new single-document batch that
                // succeeds ends with 0 and AllDone.
                NotDownloadedDocumentsCount = 0;
                _queue[salesFolderDocument.SalesFolderDocumentInternalId] = task;
                // Execute is async void, so this call returns at its first unfinished await and
                // the rest of the batch continues through the Execute chain.
                Execute(true);
                // Also discards the stored count, since no count is passed.
                UpdateDownloadStatusIfNeeded(SalesFolderDownloadStatus.Downloading);
            }
        }

        /// <summary>
        /// Отменить скачивание документа, если он скачивается
        /// </summary>
        /// <param name="salesFolderDocument">Документ отдела продаж</param>
        public void CancelDownloadingDocument(SalesFolderFileDocument salesFolderDocument)
        {
            // Marked before the token is cancelled so that Execute, on ending, sees the id and
            // raises DownloadingCancelled instead of DownloadFinished.
            _canceledDocuments.Add(salesFolderDocument.SalesFolderDocumentInternalId);
            RaiseCancelDownloadStarted(salesFolderDocument);

            // Removed first so the Execute chain does not pick this document up and its isLast
            // reflects only the remaining documents.
            _queue.TryRemove(salesFolderDocument.SalesFolderDocumentInternalId, out var task);
            // Counted even when the document was neither queued nor running.
            NotDownloadedDocumentsCount++;

            // если текущая задача - задача с данным документом, отменяем выполнение задачи
            if (IsDownloadDocumentInProgress(salesFolderDocument))
            {
                // Only signals the token; the cancelled event is raised later by Execute once the
                // action stops.
                _currentDowloadingTask.Cancel();
            }
            else
            {
                // A document that never started has no Execute to report it, so it is unmarked and
                // reported as cancelled here.
                _canceledDocuments.Remove(salesFolderDocument.SalesFolderDocumentInternalId);
                RaiseDownloadingCancelled(salesFolderDocument);
            }
        }

        /// <summary>
        /// Отменить все текущие загрузки
        /// </summary>
        public void CancelAllDownloads()
        {
            // Cancelled events for waiting documents are collected and raised only after the queue
            // is cleared, so handlers already see those documents as no longer waiting.
            var receiptsForCancel = new List<SalesFolderFileDocument>();
            // отменяем все задачи
            foreach (var task in _queue.Values)
            {
                _canceledDocuments.Add(task.SalesFolderDocument.SalesFolderDocumentInternalId);
                RaiseCancelDownloadStarted(task.SalesFolderDocument);

                // если это документ, который сейчас загружается,
                // отменяем выполнение задачи
                if (IsDownloadDocumentInProgress(task.SalesFolderDocument))
                {
                    // The running document is reported later by Execute, because its id stays in
                    // the cancelled set.
                    _currentDowloadingTask.Cancel();
                }
                else
                {
                    _canceledDocuments.Remove(task.SalesFolderDocument.SalesFolderDocumentInternalId);
                    receiptsForCancel.Add(task.SalesFolderDocument);
                }
            }

            // Every entry, including the running one, counts as not downloaded. Example: one
            // running and two waiting adds three.
            NotDownloadedDocumentsCount += _queue.Count;
            _queue.Clear();
            foreach (var receipt in receiptsForCancel)
            {
                RaiseDownloadingCancelled(receipt);
            }
        }

        /// <summary>
        /// Returns a new list of the ids waiting or downloading, in the dictionary's enumeration
        /// order.
        /// </summary>
        public List<int> GetDocumentIdsForUpdate()
        {
            return _queue.Keys.ToList();
        }

        public int GetDocumentForUpdateCount()
        {
            // Includes the running task, which stays in the queue until its action ends.
            return _queue.Count();
        }

        /// <summary>
        /// Событие подтверждения, что пользователя перешел во вкладку с документами
        /// отдела продаж или во вкладку с загружаемыми документами отдела продаж
        /// </summary>
        public void ConfirmDownloadDocuments()
        {
            // если в данный момент производится ручаная загрузка документов отдела продаж,
            // то сбрасывать нотификейшн не требуется
            if (DownloadStatus != SalesFolderDownloadStatus.Downloading)
            {
                // Discarding the stored count and setting None clears the notification; the
                // in-memory count is left as is and reset at the next batch start.
                SetNotDownloadDocumentsCount(null);
                UpdateDownloadStatusIfNeeded(SalesFolderDownloadStatus.None);
            }
        }

        internal async Task UpdateStatusAfterDownloadDataProcessedAsync()
        {
            // Clears the notification only when the user's configuration does not download sales
            // folder documents during synchronization; in other modes the status stays as it is.
            var downloadMode = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetDownloadSalesFolderDuringSynchronizationModeAsync();
            if (downloadMode == BusinessLayer.Configurations.DownloadSalesFolderDuringSynchronizationMode.None)
            {
                SetNotDownloadDocumentsCount(null);
                UpdateDownloadStatusIfNeeded(SalesFolderDownloadStatus.None);
            }
        }

        internal static void Clear()
        {
            // The next Instance access builds a new instance with an empty queue and rereads the
            // stored status; handlers attached to the old instance are not carried over.
            _instance = null;
        }

        private async Task UpdateDocumentAsync(SalesFolderFileDocument salesFolderDocument, CancellationToken cancellationToken)
        {
            // A new downloader per document; its progress is forwarded by
            // HandleDownloaderProgressOfDownloadChanged under the current task's document.
            var downloader = new Downloader();
            downloader.ProgressOfDownloadChanged += HandleDownloaderProgressOfDownloadChanged;
            var wasDownloaded = true;
            IFile tempFile = null;
            ISalesFolderRemoteStorageService salesFolderRemoteStorage = new SalesFolderRemoteStorageService(downloader);
            // Starts as NotAvailable, so without a connection the method ends with no file, no
            // exception and this status, and Execute reports it as finished without counting it as
            // not downloaded.
            _networkStatus = NetworkStatus.NotAvailable;
            _networkException = null;

            try
            {
                if (NetworkConnectivityRepository.GetIsNetworkAvailable())
                {
                    _networkStatus = NetworkStatus.Available;
                    // Temporary file name from the first ten characters of a new GUID string.
                    tempFile = await _salesFolderLocalStorage.GetTemporaryFileForSalesFolderDocumentSheetAsync(Guid.NewGuid().ToString().Substring(0, 10), cancellationToken);
                    // GetAssembledFileName(false) gives the name to fetch; the local save passes a
                    // flag that depends on SalesFolderFolder.
                    await salesFolderRemoteStorage.DownloadSalesFolderToFileAsync(tempFile, salesFolderDocument.GetAssembledFileName(false), cancellationToken);
                }
            }
            catch (NetworkCommunicationException ex)
            {
                // Only NetworkCommunicationException is handled here; cancellation and other
                // exceptions propagate to Execute.
                _currentDowloadingTask.Finished();
                wasDownloaded = false;
                _networkException = ex;
                await ApplicationSessionContext.Instance.Logger.LogErrorAsync($"SalesFolderDownloadManager : {ex.ToString()}");
            }

            // Saving goes through the dispatcher with the same token, and only when a file was
            // fetched without a network error.
            if (wasDownloaded && tempFile != null)
            {
                await SalesFolderDispatcher.Instance.DispatchSaveFileAsync(SaveSalesFolderDocumentAsync, salesFolderDocument, tempFile, cancellationToken);
            }
        }

        private async Task SaveSalesFolderDocumentAsync(SalesFolderFileDocument salesFolderDocument, IFile tempFile, CancellationToken cancellationToken)
        {
            // Directory named after the document's internal id as a string.
            var documentFolder = await _salesFolderLocalStorage.GetSalesFolderDocumentDirectoryAsync(salesFolderDocument.SalesFolderDocumentBl.SalesFolderDocumentInternalId.ToString(), cancellationToken);
            await _salesFolderLocalStorage.SaveSalesFolderDocumentAsync(salesFolderDocument.GetAssembledFileName((ApplicationSessionContext.Instance.SalesFolderFolder != null)), tempFile, documentFolder, cancellationToken);
        }

        private void RaiseWaitingForDownload(SalesFolderFileDocument salesFolderDocument)
        {
            if (WaitingForDownload != null)
                WaitingForDownload(this, new WaitingForDownloadEventArgs(salesFolderDocument));
        }

        private void HandleDownloaderProgressOfDownloadChanged(object sender, DownloaderProgressChangedEventArgs e)
        {
            // Progress arriving while no task is current is dropped.
            if (ProgressOfDownloadChanged != null && _currentDowloadingTask != null)
                ProgressOfDownloadChanged(this, new DownloadProgressChangedEventArgs(_currentDowloadingTask.SalesFolderDocument, e.ProcessedLength, e.TotalLength));
        }

        private void RaiseDownloadingStarted(bool isFirst, SalesFolderFileDocument salesFolderDocument)
        {
            if (DownloadingStarted != null)
                DownloadingStarted(this, new DownloadingStartedEventArgs(isFirst, salesFolderDocument));
        }

        private void RaiseDownloadFinished(bool isLast, NetworkCommunicationException networkError, NetworkStatus networkStatus, SalesFolderFileDocument salesFolderDocument)
        {
            if (DownloadFinished != null)
                DownloadFinished(this, new DownloadFinishedEventArgs(isLast, networkError, networkStatus, salesFolderDocument));
        }

        /// <summary>
        /// Runs one queued task and then starts the next through its own call. Being async void, it
        /// cannot be awaited by callers; isFirst is only passed on to DownloadingStarted.
        /// </summary>
        private async void Execute(bool isFirst = false)
        {
            // Takes the entry the dictionary enumerates first; ConcurrentDictionary does not
            // promise insertion order, so downloads need not follow request order. Both callers
            // call this only with a non-empty queue.
            var downloadTask = _queue.Values.First();
            _currentDowloadingTask = downloadTask;

            RaiseDownloadingStarted(isFirst, downloadTask.SalesFolderDocument);
            var isCancelled = false;
            try
            {
                await downloadTask.DownloadAction();
                downloadTask.Finished();

                // The task leaves the queue only after its action completes. So while a document
                // downloads, the queue is never empty unless it was cancelled, which DownloadDocument
                // relies on, with the current task, to decide between queueing and starting.
                _queue.TryRemove(downloadTask.SalesFolderDocument.SalesFolderDocumentInternalId, out var _);

                // A network error caught inside UpdateDocumentAsync does not arrive here as an
                // exception; it is seen through this field.
                if (_networkException != null)
                {
                    NotDownloadedDocumentsCount++;
                }
            }
            catch (OperationCanceledException)
            {
                // Nothing is removed from the queue here: the cancel call has already removed the
                // entry.
                isCancelled = true;
            }
            catch (Exception ex)
            {
                // Any other failure, such as a file error while saving, ends the task as a network
                // error does: it leaves the queue, counts as not downloaded and is reported with
                // the error, and the next document still starts.
                downloadTask.Finished();
                _queue.TryRemove(downloadTask.SalesFolderDocument.SalesFolderDocumentInternalId, out var _);
                _networkException = new NetworkCommunicationException(ex);
                NotDownloadedDocumentsCount++;
                await ApplicationSessionContext.Instance.Logger.LogErrorAsync($"SalesFolderDownloadManager : {ex.ToString()}");
            }

            // Cleared before events are raised, so handlers and a new DownloadDocument see no
            // download running.
            _currentDowloadingTask = null;
            // Covers cancels whose action still ended normally, as well as those that threw.
            if (_canceledDocuments.Contains(downloadTask.SalesFolderDocument.SalesFolderDocumentInternalId))
            {
                isCancelled = true;
                _canceledDocuments.Remove(downloadTask.SalesFolderDocument.SalesFolderDocumentInternalId);
            }

            // Measured after this task left the queue; a document added while this one ran makes
            // it false.
            var isLast = _queue.Count == 0;
            if (isCancelled)
            {
                RaiseDownloadingCancelled(downloadTask.SalesFolderDocument);
            }
            else
            {
                RaiseDownloadFinished(isLast, _networkException, _networkStatus, downloadTask.SalesFolderDocument);
            }

            // если очередь пуста, обновляем итоговый статус загрузки
            if (isLast)
            {
                // Example: a batch of four where one fails with a network error and one is
                // cancelled ends with count 2, status NotDownloaded and "2" stored.
                UpdateDownloadEndStatus();
            }

            // если очередь не пуста - обрабатываем документы из очереди
            if (_queue.Count > 0)
            {
                // Not awaited; each link returns at its first unfinished await while the next
                // download runs.
                Execute();
            }
        }

        private bool IsDownloadDocumentInProgress(SalesFolderDocument salesFolderDocument)
        {
            return _currentDowloadingTask != null && _currentDowloadingTask.SalesFolderDocument.SalesFolderDocumentInternalId == salesFolderDocument.SalesFolderDocumentInternalId;
        }

        private void RaiseDownloadingCancelled(SalesFolderFileDocument salesFolderDocument)
        {
            if (DownloadingCancelled != null)
                DownloadingCancelled(this, new DownloadingCancelledEventArgs(salesFolderDocument));
        }

        private void RaiseCancelDownloadStarted(SalesFolderFileDocument salesFolderDocument)
        {
            if (CancelDownloadStarted != null)
                CancelDownloadStarted(this, new CancelDownloadStartedEventArgs(salesFolderDocument));
        }

        /// <summary>
        /// A value stores the count as a string; null removes the key.
        /// </summary>
        private void SetNotDownloadDocumentsCount(int? notDownloadCount)
        {
            if (notDownloadCount.HasValue)
            {
                _applicationSettings.SetSettingAsString(NotDownloadDocumentsCountKey, notDownloadCount.Value.ToString());
            }
            else
            {
                _applicationSettings.DiscardSetting(NotDownloadDocumentsCountKey);
            }
        }

        private void UpdateDownloadEndStatus()
        {
            // Zero gives AllDone, and because 0 is still stored, AllDone is restored after a
            // restart until confirmed.
            var documentStatus = NotDownloadedDocumentsCount > 0 ? SalesFolderDownloadStatus.NotDownloaded : SalesFolderDownloadStatus.AllDone;
            UpdateDownloadStatusIfNeeded(documentStatus, NotDownloadedDocumentsCount);
        }

        private void UpdateDownloadStatusIfNeeded(SalesFolderDownloadStatus downloadStatus, int? notDownloadCount = null)
        {
            // The stored count is written or discarded on every call, even when the status does
            // not change or is forced to None.
            SetNotDownloadDocumentsCount(notDownloadCount);
            // In offline authentication mode the button status is always None.
            if (ApplicationSessionContext.Instance.IsAuthenticationOfflineMode)
            {
                downloadStatus = SalesFolderDownloadStatus.None;
            }

            if (DownloadStatus != downloadStatus)
            {
                DownloadStatus = downloadStatus;
                // Raised only on a real change, and posted to the UI context instead of being
                // raised on the calling thread.
                ApplicationSessionContext.Instance.PostInUiContext(() => DownloadStatusChanged?.Invoke(this, EventArgs.Empty));
            }
        }

        private int? GetNotDownloadDocumentsCount()
        {
            int? notDownloadDocumentsCount = null;
            var notDownloadDocumentsCountStr = _applicationSettings.GetSettingAsString(NotDownloadDocumentsCountKey);
            // A missing or blank value means no stored count; Convert.ToInt32 throws on a value
            // that is not a number.
            if (!string.IsNullOrWhiteSpace(notDownloadDocumentsCountStr))
            {
                notDownloadDocumentsCount = Convert.ToInt32(notDownloadDocumentsCountStr);
            }

            return notDownloadDocumentsCount;
        }

        private void InitDownloadStatus()
        {
            // Offline mode ignores any stored count.
            if (ApplicationSessionContext.Instance.IsAuthenticationOfflineMode)
            {
                DownloadStatus = SalesFolderDownloadStatus.None;
                NotDownloadedDocumentsCount = 0;
                return;
            }

            DownloadStatus = SalesFolderDownloadStatus.None;
            NotDownloadedDocumentsCount = 0;
            var notDownloadCount = GetNotDownloadDocumentsCount();
            if (notDownloadCount.HasValue)
            {
                NotDownloadedDocumentsCount = notDownloadCount.Value;
                // Example: a stored "3" gives count 3 and NotDownloaded; a stored "0" gives
                // AllDone.
                DownloadStatus = notDownloadCount.Value == 0 ? SalesFolderDownloadStatus.AllDone : SalesFolderDownloadStatus.NotDownloaded;
            }
        }
    }
}
