/*
 * Downloads the documents attached to recommendations into local storage and reports progress as a
 * status with a change event. A single lazily created instance runs at most one download pass at a
 * time, tracked by a list of cancellation token sources guarded by a lock. A pass first prunes or
 * wipes the stored documents, then works out which recommendations lack a local file, and
 * downloads each one into a temporary file. That file is renamed after the recommendation id, with
 * an extension taken from the response Content-Type. The status depends on whether a pass is
 * running, how many documents remain and a persisted flag. That flag is set while downloading and
 * cleared by ConfirmDownloadDocuments, so a finished pass shows AllDone until it is confirmed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalleZo.Core.Interfaces;
using DalleZo.Core.Interfaces.IO;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.NetworkCommunication;
using Ixritec.ApplicationLayer.Recommendations;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.Recommendations;

namespace Ixritec.ApplicationLayer.Recommendations
{
    public class RecommendationsDownloadManager
    {
        /// <summary>
        /// Created on first access through Instance and reset only by ClearInstanceForTest.
        /// </summary>
        private static RecommendationsDownloadManager _instance;

        private readonly IApplicationSettings _applicationSettings;
        private const string ApplicationRecommendationsSettings = "ApplicationRecommendationsSettings";
        /// <summary>
        /// Settings key holding the confirmation flag as a boolean string, read and written only
        /// through the two helpers at the end of the class.
        /// </summary>
        private const string NeedDownloadDocumentsConfirmationKey = "NeedDownloadDocumentsConfirmationKey";

        private const string PdfContentType = "application/pdf";
        private const string JpegContentType = "image/jpeg";
        private const string PngContentType = "image/png";
        private const string PdfExtension = "pdf";
        private const string JpegExtension = "jpeg";
        private const string PngExtension = "png";
        /// <summary>
        /// Header name both requested from the downloader and read from its result to pick the file
        /// extension.
        /// </summary>
        private const string ContentTypeKey = "Content-Type";

        private RecommendationsLocalStorageService _localStorageService;

        /// <summary>
        /// Guards every read and write of _cancellationTokenSources; Init replaces it with a new
        /// object.
        /// </summary>
        private object _lockObjectForCancelingDownload;
        /// <summary>
        /// Non-empty means a pass is running; DownloadDocumentsInternal adds a source only when the
        /// list is empty, so it holds at most one entry that way.
        /// </summary>
        private List<CancellationTokenSource> _cancellationTokenSources;

        /// <summary>
        /// Ids whose documents are still missing; replaced at the start of each pass and shrunk
        /// after each successful download, so after a pass it keeps the failed and skipped ones.
        /// </summary>
        private List<string> _recommendationsToDownload;

        private RecommendationsDownloadManager()
        {
            // Uses a dedicated settings group, so the confirmation key survives across instances.
            _applicationSettings = ApplicationSessionContext.Instance.ApplicationSettingsFactory.CreateWithGroup(ApplicationRecommendationsSettings);

            Init();
        }

        public event EventHandler DownloadStatusChanged;

        public RecommendationsDownloadStatus DownloadStatus { get; private set; }
        public int NotDownloadedDocumentsCount => _recommendationsToDownload.Count;

        public static RecommendationsDownloadManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new RecommendationsDownloadManager();
                }
                return _instance;
            }
        }

        public void DownloadDocuments()
        {
            // Uses the current session user and keeps valid local documents, pruning only those
            // whose recommendation no longer has a document URL.
            DownloadDocumentsInternal(ApplicationSessionContext.Instance.CurrentUser, false);
        }

        public void ConfirmDownloadDocuments()
        {
            // Clearing the flag lets the status drop from AllDone to None once nothing is left to
            // download.
            SetNeedDownloadDocumentsConfirmation(false);
            UpdateDownloadStatusIfNeeded();
        }

        /// <summary>
        /// async void, so callers cannot await it and every failure is caught inside. When another
        /// pass is registered, it returns at once. With initLocalDocuments true, all stored
        /// documents are removed first, so every current document is downloaded again.
        /// </summary>
        internal async void DownloadDocumentsInternal(User user, bool initLocalDocuments = false)
        {
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            var isAnySourcesRunning = false;
            // The check and the add share one lock, so two concurrent calls cannot both start a
            // pass.
            lock (_lockObjectForCancelingDownload)
            {
                isAnySourcesRunning = _cancellationTokenSources.Any();

                if (!isAnySourcesRunning)
                {
                    _cancellationTokenSources.Add(cancellationTokenSource);
                }
            }

            if (isAnySourcesRunning)
            {
                return;
            }

            try
            {
                if (initLocalDocuments)
                {
                    await _localStorageService.RemoveAllDocumentsAsync(cancellationTokenSource.Token);
                }
                else
                {
                    // Collects ids of every recommendation with a document URL, whatever its
                    // completion state, so local files outside that set are deleted.
                    HashSet<string> recommendations = await GetAllRecommendationsWithDocumentUrlAsync(user);
                    await _localStorageService.RemoveNotExistingDocumentsAsync(recommendations, cancellationTokenSource.Token);
                }

                var notDownloadedRecommendations = await GetMissingDocumentsForDownload(user);
                _recommendationsToDownload = notDownloadedRecommendations.Keys.ToList();
                // The source is registered at this point, so a non-empty list gives Downloading
                // and sets the confirmation flag.
                UpdateDownloadStatusIfNeeded();

                foreach (var nameAndUrl in notDownloadedRecommendations)
                {
                    // Stops on network loss; the remaining ids stay in the list and the final
                    // status becomes NotDownloaded.
                    if (NetworkConnectivityRepository.GetIsNetworkAvailable() == false)
                    {
                        break;
                    }

                    // Only a successful download removes the id; failed ones remain counted in
                    // NotDownloadedDocumentsCount.
                    if (await DownloadDocumentToFileAsync(nameAndUrl.Key, nameAndUrl.Value, cancellationTokenSource.Token))
                    {
                        _recommendationsToDownload.Remove(nameAndUrl.Key);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                //Nothing to do just finish
            }
            catch (Exception e)
            {
                await ApplicationSessionContext.Instance.Logger.LogErrorAsync("Downloading offline documents exception: {0}", e);
            }
            finally
            {
                // Removal runs in finally, so a failed pass never blocks later ones. Disposal
                // happens under the same lock as CancelDownloading, so a source is never cancelled
                // after disposal.
                lock (_lockObjectForCancelingDownload)
                {
                    _cancellationTokenSources.Remove(cancellationTokenSource);
                    cancellationTokenSource.Dispose();
                }
            }
            
            // Recomputed after the source is removed: with ids left the status is NotDownloaded;
            // with none left and the flag set it is AllDone.
            UpdateDownloadStatusIfNeeded();
        }

        internal static void ClearInstanceForTest()
        {
            // Clears the persisted flag so the next instance does not start in AllDone.
            _instance?.ConfirmDownloadDocuments();
            _instance = null;
        }

        /// <summary>
        /// Only signals cancellation; the running pass removes and disposes its own source in its
        /// finally block.
        /// </summary>
        internal void CancelDownloading()
        {
            lock (_lockObjectForCancelingDownload)
            {
                foreach (var cancellationTokenSource in _cancellationTokenSources)
                {
                    cancellationTokenSource.Cancel();
                }
            }
        }

        /// <summary>
        /// Re-runs Init, which creates a new storage service, cancels any registered pass and
        /// empties both lists.
        /// </summary>
        internal void InitAfterAlStart()
        {
            Init();
        }

        private void Init()
        {
            _localStorageService = new RecommendationsLocalStorageService();
            _lockObjectForCancelingDownload = new object();
            // On the first call from the constructor the list is still null, so nothing is
            // cancelled.
            if (_cancellationTokenSources != null && _cancellationTokenSources.Count > 0)
            {
                CancelDownloading();
            }
            _cancellationTokenSources = new List<CancellationTokenSource>();
            _recommendationsToDownload = new List<string>();
            // With empty lists the status becomes AllDone if the flag persisted from an earlier
            // pass, otherwise None.
            UpdateDownloadStatusIfNeeded();
        }

        /// <summary>
        /// Returns true only when the file was saved as "name.extension". A missing or unsupported
        /// Content-Type deletes the temporary file. Cancellation and network errors return false
        /// without rethrowing, so one failure does not stop the loop.
        /// </summary>
        private async Task<bool> DownloadDocumentToFileAsync(string name, string url, CancellationToken cancellation = default(CancellationToken))
        {
            bool downloaded = false;

            await ApplicationSessionContext.Instance.Logger.LogDebugAsync("Downloading offline document for recommendation {0}", name);

            IFile temporaryFile = await _localStorageService.GetTemporaryFileForDownload(cancellation);

            Downloader downloader = new Downloader();

            try 
            {
                // Relative URLs pass this check as well as absolute ones.
                if (Uri.IsWellFormedUriString(url, UriKind.RelativeOrAbsolute))
                {
                    DownloadHttpResponseResult result = await downloader.DownloadToFileAsync(temporaryFile, url, null, cancellation, null, new List<string> {ContentTypeKey});

                    if (result != null)
                    {
                        var contentType = result.ContentHeaders[ContentTypeKey];

                        if (string.IsNullOrWhiteSpace(contentType))
                        {
                            await temporaryFile.DeleteAsync(cancellation);
                        }
                        else
                        {
                            // For example, name "42" with "application/pdf" gives "42.pdf".
                            var fileExtension = GetFileExtensionIfSupported(contentType);
                            if (fileExtension != null)
                            {
                                await temporaryFile.RenameAsync($"{name}.{fileExtension}", true, cancellation);
                                downloaded = true;
                            }
                            else
                            {
                                await temporaryFile.DeleteAsync(cancellation);
                            }
                        }
                    }

                    await ApplicationSessionContext.Instance.Logger.LogDebugAsync("Offline document for recommendation {0} downloaded successfully", name);
                }
                else
                {
                    await ApplicationSessionContext.Instance.Logger.LogWarningAsync("Downloading offline document for recommendation {0} failed. Invalid URL: {1}", name, url);
                }
            }
            catch (TaskCanceledException)
            {
                downloaded = false;
            }
            catch (DalleZo.Core.Implementations.NetworkCommunication.NetworkCommunicationException e)
            {
                await ApplicationSessionContext.Instance.Logger.LogWarningAsync("Downloading offline document for recommendation {0} exception: {1}", name, e);
            }
            catch (Exception e)
            {
                await ApplicationSessionContext.Instance.Logger.LogErrorAsync("Downloading offline document for recommendation {0} exception: {1}", name, e);
            }

            return downloaded;
        }

        /// <summary>
        /// Keeps the id-to-URL pairs whose document is not yet stored locally; an empty result
        /// makes the pass download nothing.
        /// </summary>
        private async Task<Dictionary<string, string>> GetMissingDocumentsForDownload(User user)
        {
            Dictionary<string, string> recommendationWithoutDownloadedFile = new Dictionary<string, string>();

            Dictionary<string, string> recommendationsToDownload = await GetRecommendationsToDownloadDocumentsAsync(user);

            foreach (var recommendationInternalIdAndDocumentUrl in recommendationsToDownload)
            {
                bool docExists = await _localStorageService.GetIfDocumentExistsAsync(recommendationInternalIdAndDocumentUrl.Key);

                if (!docExists)
                {
                    recommendationWithoutDownloadedFile.Add(recommendationInternalIdAndDocumentUrl.Key, recommendationInternalIdAndDocumentUrl.Value);
                }
            }

            return recommendationWithoutDownloadedFile;
        }

        /// <summary>
        /// Runs the query through CustomTaskScheduler. It keeps recommendations with a document URL
        /// that are not completed, on the current customer activity when there is one, and relevant
        /// to activities planned in the next three days. Keys are internal ids as strings.
        /// </summary>
        private async Task<Dictionary<string, string>> GetRecommendationsToDownloadDocumentsAsync(User user)
        {
            Dictionary<string, string> recommendations = new Dictionary<string, string>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var recommendationCollection = new RecommendationCollection(user.BlUser);
                RecommendationCollectionFilterBuilder recommendationCollectionFilterBuilder = new RecommendationCollectionFilterBuilder();
                recommendationCollectionFilterBuilder.FilterOnlyRecommendationWithDocumentUrl();
                if (ApplicationSessionContext.Instance.CurrentCustomerActivity != null)
                {
                    recommendationCollectionFilterBuilder.FilterOnlyNotCompletedRecommendationsOnActivity(ApplicationSessionContext.Instance.CurrentCustomerActivity.CustomerActivityBl);
                }
                else
                {
                    recommendationCollectionFilterBuilder.FilterOnlyNotCompletedRecommendations();
                }
                recommendationCollectionFilterBuilder.FilterOnlyRecommendationsRelevantToActivitiesPlannedToNextThreeDays();
                recommendationCollection.LoadItems(recommendationCollectionFilterBuilder);
                foreach (BusinessLayer.Recommendations.Recommendation recommendation in recommendationCollection)
                {
                    recommendations.Add($"{recommendation.RecommendationInternalId}", recommendation.DocumentUrl);
                }
            });
            return recommendations;
        }

        private async Task<HashSet<string>> GetAllRecommendationsWithDocumentUrlAsync(User user)
        {
            HashSet<string> recommendations = new HashSet<string>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var recommendationCollection = new RecommendationCollection(user.BlUser);
                RecommendationCollectionFilterBuilder recommendationCollectionFilterBuilder = new RecommendationCollectionFilterBuilder();
                recommendationCollectionFilterBuilder.FilterOnlyRecommendationWithDocumentUrl();
                recommendationCollection.LoadItems(recommendationCollectionFilterBuilder);
                // Uses the collection's primary keys, formatted as strings, rather than
                // RecommendationInternalId.
                foreach (var recommendationId in recommendationCollection.GetPrimaryKeys())
                {
                    recommendations.Add($"{recommendationId}");
                }
            });
            return recommendations;
        }

        private string GetFileExtensionIfSupported(string contentType)
        {
            // PDF matches by prefix, so "application/pdf; name=x" still gives pdf. JPEG and PNG
            // need an exact case-insensitive match, so "image/png; charset=x" returns null and the
            // file is deleted.
            if (contentType.ToLower().StartsWith(PdfContentType))
            {
                return PdfExtension;
            }
            if (contentType.ToLower().Equals(JpegContentType))
            {
                return JpegExtension;
            }
            if (contentType.ToLower().Equals(PngContentType))
            {
                return PngExtension;
            }
            return null;
        }

        /// <summary>
        /// A missing or blank setting reads as false; any other value goes through
        /// Convert.ToBoolean, which throws on text other than true/false.
        /// </summary>
        private bool GetNeedDownloadDocumentsConfirmation()
        {
            var confirmed = false;
            var confirmedAsString = _applicationSettings.GetSettingAsString(NeedDownloadDocumentsConfirmationKey);
            if (!string.IsNullOrWhiteSpace(confirmedAsString))
            {
                confirmed = Convert.ToBoolean(confirmedAsString);
            }
            return confirmed;
        }

        private void SetNeedDownloadDocumentsConfirmation(bool needConfirmation)
        {
            // Stored as "True" or "False", which Convert.ToBoolean reads back.
            _applicationSettings.SetSettingAsString(NeedDownloadDocumentsConfirmationKey, needConfirmation.ToString());
        }

        /// <summary>
        /// Rules in order: offline authentication always gives None. A running pass with ids left
        /// gives Downloading and sets the flag. Ids left without a pass give NotDownloaded.
        /// Otherwise a set flag gives AllDone. The event is posted to the UI context only when the
        /// value actually changes.
        /// </summary>
        private void UpdateDownloadStatusIfNeeded()
        {
            var status = RecommendationsDownloadStatus.None;

            bool isDownloading = _cancellationTokenSources != null && _cancellationTokenSources.Any();
            bool isAnyDocumentToDownload = _recommendationsToDownload != null && _recommendationsToDownload.Any();
            bool needDownloadConfirmation = GetNeedDownloadDocumentsConfirmation();

            if (ApplicationSessionContext.Instance.IsAuthenticationOfflineMode)
            {
                status = RecommendationsDownloadStatus.None;
            }
            else if (isDownloading && isAnyDocumentToDownload)
            {
                status = RecommendationsDownloadStatus.Downloading;
                SetNeedDownloadDocumentsConfirmation(true);
            }
            else if (isAnyDocumentToDownload)
            {
                status = RecommendationsDownloadStatus.NotDownloaded;
            }
            else if (needDownloadConfirmation)
            {
                status = RecommendationsDownloadStatus.AllDone;
            }
            else if (isDownloading)
            {
                // Same as the default; a running pass with nothing left to download is shown as no
                // status.
                status = RecommendationsDownloadStatus.None;
            }

            if (DownloadStatus != status)
            {
                DownloadStatus = status;
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                {
                    DownloadStatusChanged?.Invoke(this, EventArgs.Empty);
                });
            }
        }
    }
}
