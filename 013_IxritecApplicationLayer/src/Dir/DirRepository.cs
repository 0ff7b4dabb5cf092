/*
 * Connects monitoring answers to a remote DIR/RIR image recognition service through one
 * process-wide instance. Outbound, the Send methods collect the current customer, device id and
 * product list, then hand them to the session context's DirUploader. Inbound, a push notification
 * is parsed by ToDirResult, the full result is fetched with PostAsync, written into the user's
 * stored historical answer on CustomTaskScheduler, and reported through the success or failure
 * event on the UI context. Intermediate RIR results are fetched, stored, merged by
 * StitchDirManager, stored in merged form, sent and then removed. Entries left in storage are
 * merged again by MergeNotProcessedIntermediateResults and sent again by
 * UploadMergedIntermediateResults, each pass guarded by its own one-slot semaphore.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Logging;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Dir.IntermediateResults;
using Ixritec.ApplicationLayer.Monitorings;
using Ixritec.ApplicationLayer.Monitorings.Hierarchies;
using Ixritec.ApplicationLayer.Products;
using Ixritec.ApplicationLayer.PushNotifications;
using Ixritec.ApplicationLayer.Users;
using DalleZo.Core.Implementations.NetworkCommunication;
using DalleZo.Core.Implementations.Xml;
using DalleZo.Core.Interfaces.NetworkCommunication;
using DalleZo.Core.Interfaces.Xml;
using DalleZo.Dir.Contract;

namespace Ixritec.ApplicationLayer.Dir
{
    /// <summary>
    /// Holds the upload, notification processing and intermediate-result logic for DIR and RIR
    /// sessions. It is reached only through Instance, because the constructor is private.
    /// </summary>
    public class DirRepository
    {
        /// <summary>
        /// Created on the first read of Instance and then reused, so the connectivity subscription
        /// made in the constructor exists once per process.
        /// </summary>
        private static DirRepository _instance;

        /// <summary>
        /// Parses the message text of a push notification into an XML document for ToDirResult.
        /// </summary>
        private readonly XmlDocumentFactory _xmlDocumentFactory;
        /// <summary>
        /// Created once in the constructor. Its NetworkStatusChanged event is what starts uploads
        /// of pending DIR data and stored merged results.
        /// </summary>
        private readonly INetworkConnectivity _networkConnectivity;

        /// <summary>
        /// One-slot semaphore that lets only one UploadMergedIntermediateResults pass run at a
        /// time. A second pass waits, so two passes cannot send and remove the same stored merged
        /// results together.
        /// </summary>
        private readonly SemaphoreSlim _uploadMergedResultLock;
        /// <summary>
        /// One-slot semaphore that serializes MergeNotProcessedIntermediateResults passes, so the
        /// same stored intermediate result is not merged by two passes at once.
        /// </summary>
        private readonly SemaphoreSlim _mergeResultLock;

        /// <summary>
        /// Raised through OnDirMonitoringSuccessful on the UI context after a notification with a
        /// true status has been processed for an answer the current user owns.
        /// </summary>
        internal event EventHandler<MonitoringDigitalMerchandisingAnaliseFinishEventArgs> DirMonitoringSuccessful;

        /// <summary>
        /// Raised through OnDirMonitoringFailed on the UI context when the notification status is
        /// false. The answer is still saved in that case, but no DIR data is filled in.
        /// </summary>
        internal event EventHandler<MonitoringDigitalMerchandisingAnaliseFinishEventArgs> DirMonitoringFailed;

        public static DirRepository Instance
        {
            get
            {
                // The first caller creates the instance, and with it the network subscription.
                // ApplicationSessionContext.Instance must already supply a
                // NetworkConnectivityFactory at that point.
                if (_instance == null)
                {
                    _instance = new DirRepository();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Builds the XML factory, creates a connectivity object and subscribes to its status
        /// changes. Both semaphores start with one free slot. The handler stays subscribed for the
        /// life of the singleton.
        /// </summary>
        private DirRepository()
        {
            _xmlDocumentFactory = new XmlDocumentFactory();
            _networkConnectivity = ApplicationSessionContext.Instance.NetworkConnectivityFactory.Create();
            _networkConnectivity.NetworkStatusChanged += NetworkConnectivityHandleOnNetworkStatusChanged;

            _uploadMergedResultLock = new SemaphoreSlim(1);
            _mergeResultLock = new SemaphoreSlim(1);
        }

        /// <summary>
        /// Send DIR scene to backend
        /// </summary>
        internal async Task SendDirSceneAsync(int monitoringDefId, EditableMonitoringAnswer monitoringAnswer, int sceneTypeId,
            int sceneSeqNo, IEnumerable<DirPhotoFileData> photos)
        {
            // The customer is resolved first and passed with the scene.
            // MonitoringAnswerInternalId.Value throws InvalidOperationException when the answer
            // has no internal id yet, so the answer must already be stored.
            var customer = await ApplicationSessionContext.Instance.CurrentCustomerActivity.GetCustomerAsync();
            await ApplicationSessionContext.Instance.DirUploader.SubmitDirScene(
                monitoringDefId,
                monitoringAnswer.MonitoringAnswerInternalId.Value,
                sceneTypeId,
                sceneSeqNo,
                customer,
                photos);
        }

        /// <summary>
        /// Send DIR session to backend
        /// </summary>
        internal async Task SendDirSessionAsync(int monitoringDefId, EditableMonitoringAnswer monitoringAnswer, int sceneCount)
        {
            // The customer is fetched before the products because GetDirSessionProductsAsync uses
            // it to decide whether each product is listed. The device id is read on
            // CustomTaskScheduler inside GetDeviceIdAsync.
            var user = ApplicationSessionContext.Instance.CurrentUser;
            var customer = await ApplicationSessionContext
                .Instance.CurrentCustomerActivity.GetCustomerAsync();
            var products = await GetDirSessionProductsAsync(monitoringAnswer, customer);
            var deviceInternalId = await GetDeviceIdAsync(user);

            await ApplicationSessionContext.Instance.DirUploader.SubmitDirSession(
                monitoringDefId,
                monitoringAnswer.MonitoringAnswerInternalId.Value,
                sceneCount,
                customer,
                deviceInternalId,
                products);
        }

        /// <summary>
        /// Send RIR scene to backend
        /// </summary>
        internal async Task SendRirSceneAsync(int monitoringDefId, EditableMonitoringAnswer monitoringAnswer, int sceneTypeId,
            Guid sceneId, IEnumerable<DirPhotoFileData> photos, DirStitchedPhotoFileData stitchedPhoto)
        {
            // Unlike the DIR scene call, no customer is looked up. The scene is identified by a
            // Guid rather than a sequence number, and it carries the stitched photo data alongside
            // the single photos.
            ApplicationSessionContext.Instance.DirUploader.SubmitRirScene(
                monitoringDefId,
                monitoringAnswer.MonitoringAnswerInternalId.Value,
                sceneTypeId,
                sceneId,
                photos,
                stitchedPhoto);
        }

        /// <summary>
        /// Send RIR session to backend
        /// </summary>
        internal async Task SendRirSessionAsync(int monitoringDefId, EditableMonitoringAnswer monitoringAnswer)
        {
            // Gathers the same customer, products and device id as the DIR session, but without a
            // scene count.
            var user = ApplicationSessionContext.Instance.CurrentUser;
            var customer = await ApplicationSessionContext.Instance.CurrentCustomerActivity.GetCustomerAsync();
            var products = await GetDirSessionProductsAsync(monitoringAnswer, customer);
            var deviceInternalId = await GetDeviceIdAsync(user);

            ApplicationSessionContext.Instance.DirUploader.SubmitRirSession(
                monitoringDefId,
                monitoringAnswer.MonitoringAnswerInternalId.Value,
                customer,
                deviceInternalId,
                products);
        }

        /// <summary>
        /// Process DIR push notification
        /// </summary>
        public async Task ProcessDirPushNotificationAsync(StoredPushNotification storedPushNotification,
            Action<StoredPushNotification> removePushNotification)
        {
            // The outer catch logs failures from parsing, answer lookup or the token fetch. When
            // any of these throws, the notification is not removed, because removal happens only
            // after a response has arrived.
            try
            {
                // Throws on malformed XML or unparsable values. That exception goes to the outer
                // catch, and the notification stays stored.
                var dirResult = ToDirResult(storedPushNotification);

                // Looked up before the response is fetched. It is null when the answer id is not
                // among the current user's answers. In that case the notification is still removed
                // below, but nothing is processed and no event is raised.
                var monitoringAnswer = await GetHistoricalMonitoringAnswerAsync(dirResult.MonitoringAnswerId);
                var dirMonitoringResponse = await GetDirMonitoringResponseAsync(dirResult);
                // Null when the GetMonitoring request failed, because
                // GetDirMonitoringResponseAsync logs and swallows that error. Removal is then
                // skipped and the notification remains stored.
                if (dirMonitoringResponse != null)
                {
                    try
                    {
                        // Removal comes before processing. An exception while filling or saving
                        // the answer is only logged by the inner catch, and the notification is
                        // not processed again.
                        removePushNotification?.Invoke(storedPushNotification);

                        if (monitoringAnswer != null)
                        {
                            // ProcessDirMonitoringResponseAsync looks the answer up again, using
                            // the id carried in the response rather than the one parsed from the
                            // notification.
                            await ProcessDirMonitoringResponseAsync(dirMonitoringResponse, dirResult.Status);
                            // Only the background presenter tracks the processing duration and
                            // keeps a local stitched session. Both are closed here once the result
                            // has been written.
                            if (ApplicationSessionContext.Instance.UploadDirDataPresenter.Type.Equals(
                                UploadDirDataPresenterType.Background))
                            {
                                DigitalProcessDuration.Instance.SetEnd(monitoringAnswer.MonitoringAnswerInternalId);
                                if (ApplicationSessionContext.Instance.AllowStitchDirPhoto)
                                {
                                    // DeleteStitchedSessionAsync logs and swallows its own errors,
                                    // so a failed delete does not stop the event below from being
                                    // raised.
                                    await DeleteStitchedSessionAsync(dirResult.SessionId);
                                }
                            }

                            // The parsed status chooses the event. Handlers are posted to the UI
                            // context rather than run on this thread.
                            if (dirResult.Status)
                            {
                                ApplicationSessionContext.Instance.PostInUiContext(async () =>
                                {
                                    await OnDirMonitoringSuccessful(new MonitoringDigitalMerchandisingAnaliseFinishEventArgs(monitoringAnswer));
                                });
                            }
                            else
                            {
                                ApplicationSessionContext.Instance.PostInUiContext(async () =>
                                {
                                    await OnDirMonitoringFailed(new MonitoringDigitalMerchandisingAnaliseFinishEventArgs(monitoringAnswer));
                                });
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        // The message uses the answer id from the fetched response, which is the
                        // id used for processing.
                        await ApplicationSessionContext.Instance.Logger.LogWarningAsync(string.Format("Processing of DIR monitoring result failed MTA_ID: {0} on exception: {1}", dirMonitoringResponse.MonitoringAnsId, exc.ToString()));
                    }
                }
            }
            catch (Exception exc)
            {
                await ApplicationSessionContext.Instance.Logger.LogWarningAsync(string.Format("Processing of push notification for session id {0} failed on exception: {1}", storedPushNotification.SessionId, exc.ToString()));
            }
        }

        /// <summary>
        /// Process DIR push notifications with intermediate results
        /// </summary>
        internal async Task ProcessDirIntermediateResultsAsync(StoredPushNotification storedPushNotification,
            Action<StoredPushNotification> removePushNotification)
        {
            // Intermediate results are handled only for the background presenter with stitching
            // allowed. Otherwise the notification is simply removed at the else branch.
            if (ApplicationSessionContext.Instance.UploadDirDataPresenter.Type.Equals(UploadDirDataPresenterType.Background) && ApplicationSessionContext.Instance.AllowStitchDirPhoto)
            {
                try
                {
                    // Null when the request failed, because the error is logged and swallowed by
                    // the fetch method. The notification then stays stored and nothing else
                    // happens.
                    var recognitionDataResult = await GetIntermediateRecognitionDataResultAsync(storedPushNotification.SessionId);
                    if (recognitionDataResult != null)
                    {
                        // The raw result is stored before the notification is removed. If a later
                        // step throws, MergeNotProcessedIntermediateResults can still find it in
                        // the intermediate store.
                        var intermediateResult = await IntermediateResultStore.Instance.SaveIntermediateResultAsync(recognitionDataResult, storedPushNotification.SessionId);

                        // The callback must not be null here. A null callback throws, and the
                        // catch below only logs it.
                        removePushNotification.Invoke(storedPushNotification);

                        // Merges using the session id and data of the stored copy, so this pass
                        // and the replay pass work from the same input.
                        var mergeStitchedResult = await ApplicationSessionContext.Instance.StitchDirManager.MergeStitchedResultAsync(intermediateResult.SessionId, intermediateResult.Data);

                        // The token's SessionId becomes UserSessionId in the stitch data. The
                        // notification's SessionId identifies the recognition session itself.
                        var token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();
                        var stitchData = ToRirFrontendStitchData(mergeStitchedResult, storedPushNotification.SessionId, token.SessionId);

                        // The merged form is saved before the raw form is removed, so at every
                        // step at least one stored copy exists for the session.
                        await IntermediateResultStore.Instance.SaveMergedIntermediateResultAsync(storedPushNotification.SessionId, stitchData);
                        await IntermediateResultStore.Instance.RemoveIntermediateResultAsync(storedPushNotification.SessionId);

                        // Rethrows on failure. The merged entry then stays stored, the catch below
                        // logs the error, and UploadMergedIntermediateResults sends it on a later
                        // network status change.
                        await SendMergedIntermediateResultAsync(stitchData);

                        // Reached only after the send succeeded, so a stored merged entry always
                        // means it has not been delivered yet.
                        await IntermediateResultStore.Instance.RemoveMergedIntermediateResultAsync(storedPushNotification.SessionId);
                    }
                }
                catch (Exception ex)
                {
                    await ApplicationSessionContext.Instance.Logger.LogWarningAsync(string.Format("Processing of push notification with intermediate results for session id {0} failed on exception: {1}", storedPushNotification.SessionId, ex.ToString()));
                }
            }
            else
            {
                // Without background upload or stitching, intermediate results have no use, so the
                // notification is discarded unread.
                removePushNotification.Invoke(storedPushNotification);
            }
        }

        /// <summary>
        /// Merge intermediate data.
        /// All intermediate data result in storage is merged and put to merged intermediate result store.
        /// </summary>
        internal async void MergeNotProcessedIntermediateResults()
        {
            // Returns void, so callers cannot await it. Completion and errors show up only in the
            // log. It converts every raw intermediate result still stored into merged form, and it
            // does not send them.
            if (ApplicationSessionContext.Instance.UploadDirDataPresenter.Type.Equals(UploadDirDataPresenterType.Background) && ApplicationSessionContext.Instance.AllowStitchDirPhoto)
            {
                try
                {
                    // Waits for any running merge pass to finish before reading the store, so two
                    // passes do not merge the same entry.
                    await _mergeResultLock.WaitAsync();

                    // These are raw results that ProcessDirIntermediateResultsAsync saved but did
                    // not get to merge, because a later step threw.
                    var intermediateResults = await IntermediateResultStore.Instance.GetIntermediateResultsAsync();

                    // Entries are handled one at a time. The first exception ends the pass, and
                    // the current entry and any later ones stay in the raw store for the next
                    // call.
                    foreach (var intermediateResult in intermediateResults)
                    {
                        var mergeStitchedResult = await ApplicationSessionContext.Instance.StitchDirManager.MergeStitchedResultAsync(intermediateResult.SessionId, intermediateResult.Data);

                        // The token is fetched for each entry, and its session id is stamped into
                        // that entry's stitch data.
                        var token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();
                        var stitchData = ToRirFrontendStitchData(mergeStitchedResult, intermediateResult.SessionId, token.SessionId);

                        // Saved in merged form before the raw entry is deleted, in the same order
                        // used by ProcessDirIntermediateResultsAsync.
                        await IntermediateResultStore.Instance.SaveMergedIntermediateResultAsync(intermediateResult.SessionId, stitchData);
                        await IntermediateResultStore.Instance.RemoveIntermediateResultAsync(intermediateResult.SessionId);
                    }
                }
                catch (Exception ex)
                {
                    await ApplicationSessionContext.Instance.Logger.LogWarningAsync(string.Format("Merging of stored intermediate results failed on exception: {0}", ex.ToString()));
                }
                finally
                {
                    _mergeResultLock.Release();
                }
            }
        }

        /// <summary>
        /// Copies the delegate to a local before the null check, so an unsubscribe between the
        /// check and the call cannot leave a null handler. The debug log is written only when there
        /// are subscribers, and an answer without an internal id is logged as 0.
        /// </summary>
        protected virtual async Task OnDirMonitoringSuccessful(MonitoringDigitalMerchandisingAnaliseFinishEventArgs eventArgs)
        {
            EventHandler<MonitoringDigitalMerchandisingAnaliseFinishEventArgs> handler = DirMonitoringSuccessful;
            if (handler != null)
            {
                var monitoringAnswerId = eventArgs.MonitoringAnswer.MonitoringAnswerInternalId.GetValueOrDefault(0);
                await ApplicationSessionContext.Instance.Logger.LogDebugAsync(string.Format("DIR MonitoringSuccessful : MonitoringAnswerId = {0}", monitoringAnswerId));
                handler(this, eventArgs);
            }
        }

        /// <summary>
        /// Same pattern as OnDirMonitoringSuccessful, for the failure event.
        /// </summary>
        protected virtual async Task OnDirMonitoringFailed(MonitoringDigitalMerchandisingAnaliseFinishEventArgs eventArgs)
        {
            EventHandler<MonitoringDigitalMerchandisingAnaliseFinishEventArgs> handler = DirMonitoringFailed;
            if (handler != null)
            {
                var monitoringAnswerId = eventArgs.MonitoringAnswer.MonitoringAnswerInternalId.GetValueOrDefault(0);
                await ApplicationSessionContext.Instance.Logger.LogDebugAsync(string.Format("DIR MonitoringFailed : MonitoringAnswerId = {0}", monitoringAnswerId));
                handler(this, eventArgs);
            }
        }

        /// <summary>
        /// Removes every trailing '/' from the server base path and appends the fixed service path,
        /// then the method. For example, base "srv//" with "/GetMonitoring" gives
        /// "srv/WebConsole/Addons/DigitalImageRecognitionService/DigitalImageRecognitionService.svc/GetMonitoring".
        /// The method must start with '/', because no separator is added before it.
        /// </summary>
        private static string CreateDirServiceUrl(string method)
        {
            string appSpaceServerUrl = ApplicationSessionContext.Instance.ServerBasePath;
            appSpaceServerUrl = appSpaceServerUrl.TrimEnd(new[] { '/' });
            return string.Format("{0}/WebConsole/Addons/DigitalImageRecognitionService/DigitalImageRecognitionService.svc{1}", appSpaceServerUrl, method);
        }

        /// <summary>
        /// Expects a DirResult root with SessionId, MonitoringDefinitionId, MonitoringAnswerId and
        /// Status children, and an optional Errors/Error list with Code and Message children. Parse
        /// failures throw FormatException. bool.Parse accepts "True" or "false" in any letter case,
        /// but "1" is rejected.
        /// </summary>
        public DirResult ToDirResult(DalleZo.PushNotifications.Contract.PushNotification pushNotification)
        {
            IXmlDocument xmlDocument = _xmlDocumentFactory.Create(pushNotification.Message);
            var dirResultErrors = new List<DirResultError>();
            // The error list is optional. When selecting it throws XmlDocumentException,
            // TrySelectNodes returns null and Errors stays an empty list.
            IXmlNodeList xmlNodeList = TrySelectNodes(xmlDocument, "DirResult/Errors/Error");
            if (xmlNodeList != null)
            {
                foreach (IXmlNodeElement node in xmlNodeList)
                {
                    // Child ids are matched case-insensitively with the current culture. First
                    // throws InvalidOperationException when an Error lacks Code or Message, and
                    // int.Parse throws when Code is not integer text.
                    var childNodes = node.ChildNodes.ToList();
                    int code = int.Parse(childNodes.First(x => x.Id.Equals("Code", System.StringComparison.CurrentCultureIgnoreCase)).InnerText);
                    string message = childNodes.First(x => x.Id.Equals("Message", System.StringComparison.CurrentCultureIgnoreCase)).InnerText;
                    dirResultErrors.Add(new DirResultError() { Code = code, Message = message });
                }
            }

            // Each of these four values is required, and any one of them failing to parse aborts
            // the whole conversion.
            Guid sessionId = Guid.Parse(xmlDocument.SelectSingleNode("DirResult/SessionId").InnerText);
            int monitoringDefId = int.Parse(xmlDocument.SelectSingleNode("DirResult/MonitoringDefinitionId").InnerText);
            int monitoringAnsId = int.Parse(xmlDocument.SelectSingleNode("DirResult/MonitoringAnswerId").InnerText);
            bool status = bool.Parse(xmlDocument.SelectSingleNode("DirResult/Status").InnerText);
            return new DirResult()
            {
                SessionId = sessionId,
                MonitoringDefinitionId = monitoringDefId,
                MonitoringAnswerId = monitoringAnsId,
                Status = status,
                Errors = dirResultErrors
            };
        }

        /// <summary>
        /// Maps only XmlDocumentException to null. Any other exception from SelectNodes reaches the
        /// caller.
        /// </summary>
        private IXmlNodeList TrySelectNodes(IXmlDocument xmlDocument, string path)
        {
            try
            {
                return xmlDocument.SelectNodes(path);
            }
            catch (XmlDocumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// The token is fetched outside the try, so a token failure reaches the caller's catch. A
        /// failed request, including a non-success HTTP status, is logged here and returns null
        /// instead.
        /// </summary>
        private async Task<MonitoringResponse> GetDirMonitoringResponseAsync(DirResult dirResult)
        {
            MonitoringResponse result = null;

            var token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();
            var serviceUrl = CreateDirServiceUrl("/GetMonitoring");
            try
            {
                // Identifies the result by user session, monitoring definition, monitoring answer
                // and recognition session, and stamps it with the current time.
                var request = new MonitoringRequest
                {
                    UserSessionId = token.SessionId,
                    MonitoringDefId = dirResult.MonitoringDefinitionId,
                    MonitoringAnsId = dirResult.MonitoringAnswerId,
                    SessionId = dirResult.SessionId,
                    TimeStamp = CurrentDateTime.Instance.Get()
                };
                result = await PostAsync<MonitoringResponse, MonitoringRequest>(request, serviceUrl);
            }
            catch (Exception ex)
            {
                ApplicationSessionContext.Instance.Logger.LogWarningAsync(ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Serializes the request into memory and posts it as application/xml.
        /// EnsureSuccessStatusCode turns a non-success status into an exception. The response is
        /// copied into a memory stream and deserialized with the same serializer instance.
        /// </summary>
        private async Task<TResponse> PostAsync<TResponse, TRequest>(TRequest request, string url)
        {
            NetworkDataSerializer serializer = new NetworkDataSerializer();
            using (Stream streamToSend = new MemoryStream())
            {
                serializer.Serialize(streamToSend, request);
                // Rewinds after serialization. Otherwise the content would be read from the end of
                // the stream and the body would be empty.
                streamToSend.Position = 0;

                NetworkClientStreamContent requestContent = new NetworkClientStreamContent(streamToSend);
                requestContent.ContentType = "application/xml";

                var clientFactory = ApplicationSessionContext.Instance.NetworkClientFactory;
                using (var networkClient = clientFactory.Create(null, null))
                {
                    using (IHttpResponseMessage httpResponseMessage = await networkClient.PostAsync(url, requestContent))
                    {
                        httpResponseMessage.EnsureSuccessStatusCode();

                        using (var streamToReceive = await httpResponseMessage.AsStreamForReadAsync())
                        using (var position0Stream = ToMemoryStreamForReadAsync(streamToReceive))
                        {
                            return serializer.Deserialize<TResponse>(position0Stream);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the configured default hierarchy type first, then does all business-layer work
        /// inside one scheduled action. A notification for an answer already marked
        /// FinishedByDigitalMerchandising changes nothing, so a repeated notification does not
        /// overwrite results.
        /// </summary>
        private async Task ProcessDirMonitoringResponseAsync(MonitoringResponse dirMonitoringResponse, bool dirMonitoringSuccessful)
        {
            MonitoringHierarchyNodeType hierarchyType = await ApplicationSessionContext.Instance.CurrentUser
                .Configuration.GetConfiguredDefaultHierarchyTypeAsync();

            //Direct UI access must be on threads scheduled on CustomTaskScheduler.
            await CustomTaskScheduler.Schedule(() =>
            {
                var blUser = ApplicationSessionContext.Instance.CurrentUser.BlUser;
                // Found by the id in the response. If the user has no such answer, the call on the
                // null result throws, and the caller's inner catch logs it.
                var historicalMonitoringAnswer = GetHistoricalMonitoringAnswer(dirMonitoringResponse.MonitoringAnsId, blUser);
                historicalMonitoringAnswer.Edit();

                // Already-finished answers are skipped entirely, including the save.
                if (!historicalMonitoringAnswer.DigitalProcessStatus.Equals(BusinessLayer.Monitorings.DigitalProcessStatus.FinishedByDigitalMerchandising))
                {
                    if (dirMonitoringSuccessful)
                    {
                        var monitoringDefinition = historicalMonitoringAnswer.MonitoringDefinition;

                        // Scenes are filled first, then product questions, then exactly one
                        // hierarchy level. An exception in any filler skips the save at the end.
                        FillMonitoringScenesFromDirResult(dirMonitoringResponse, historicalMonitoringAnswer, monitoringDefinition);
                        FillDigitalMerchandisingMonitoringQuestionFromDirResult(dirMonitoringResponse, historicalMonitoringAnswer, monitoringDefinition);
                       
                        // Brand, Category and Codelist1 through Codelist12 each choose a filler.
                        // Any other hierarchy type leaves hierarchy answers untouched, but scenes
                        // and product answers are still filled.
                        switch (hierarchyType)
                        {
                            case MonitoringHierarchyNodeType.Brand:
                                FillDigitalMerchandisingMonitoringBrandHierarchyQuestionFromDirResult(dirMonitoringResponse,
                                historicalMonitoringAnswer, monitoringDefinition);
                                break;

                            case MonitoringHierarchyNodeType.Category:
                                FillDigitalMerchandisingMonitoringCategoryQuestionFromDirResult(dirMonitoringResponse,
                                historicalMonitoringAnswer, monitoringDefinition);
                                break;

                            case MonitoringHierarchyNodeType.Codelist1:
                            case MonitoringHierarchyNodeType.Codelist2:
                            case MonitoringHierarchyNodeType.Codelist3:
                            case MonitoringHierarchyNodeType.Codelist4:
                            case MonitoringHierarchyNodeType.Codelist5:
                            case MonitoringHierarchyNodeType.Codelist6:
                            case MonitoringHierarchyNodeType.Codelist7:
                            case MonitoringHierarchyNodeType.Codelist8:
                            case MonitoringHierarchyNodeType.Codelist9:
                            case MonitoringHierarchyNodeType.Codelist10:
                            case MonitoringHierarchyNodeType.Codelist11:
                            case MonitoringHierarchyNodeType.Codelist12:
                                FillDigitalMerchandisingMonitoringCodelistHierarchyQuestionFromDirResult(dirMonitoringResponse,
                                historicalMonitoringAnswer, monitoringDefinition);
                                break;
                        }
                    }
                    // Runs for both statuses. With a false status, only the state entered by Edit
                    // is saved, and no DIR data has been added.
                    historicalMonitoringAnswer.SaveDigitalData();
                }
            });
        }

        /// <summary>
        /// For each scene in the response, finds the scene type by id and the scene by type and
        /// sequence number. A missing scene is added, then its heat map and stitched photo URLs are
        /// copied. Scenes absent from the response are left as they are.
        /// </summary>
        private void FillMonitoringScenesFromDirResult(MonitoringResponse dirMonitoringResponse,
            Ixritec.BusinessLayer.Monitorings.HistoricalMonitoringAnswer historicalMonitoringAnswer,
            Ixritec.BusinessLayer.Monitorings.MonitoringDefinition monitoringDefinition)
        {
            var scenes = historicalMonitoringAnswer.MonitoringScenes;
            scenes.LoadItems();
            var sceneTypes = monitoringDefinition.MonitoringSceneTypes;
            sceneTypes.LoadItems();

            foreach (var dirScene in dirMonitoringResponse.Scenes)
            {
                var sceneType = sceneTypes.GetMonitoringSceneType(dirScene.SceneTypeId);
                var scene = scenes.GetMonitoringScene(sceneType, dirScene.SeqNo);
                if (scene == null)
                {
                    scene = scenes.AddMonitoringScene(sceneType, dirScene.SeqNo);
                }

                scene.HeatMapUrl = dirScene.HeatMapUrl;
                scene.StitchedPhotoUrl = dirScene.StitchedPhotoUrl;
            }
        }

        /// <summary>
        /// Products not in the answer and questions not in the definition are skipped. Each
        /// supported data type casts the question to its concrete class and converts the
        /// AutomaticAnswer text with that class's StringToAnswer.
        /// </summary>
        private static void FillDigitalMerchandisingMonitoringQuestionFromDirResult(MonitoringResponse dirMonitoringResponse,
            Ixritec.BusinessLayer.Monitorings.HistoricalMonitoringAnswer historicalMonitoringAnswer,
            Ixritec.BusinessLayer.Monitorings.MonitoringDefinition monitoringDefinition)
        {
            var monitoringProducts = historicalMonitoringAnswer.MonitoringProducts;
            monitoringProducts.LoadItems();
            var monitoringQuestions = monitoringDefinition.MonitoringQuestions;
            monitoringQuestions.LoadItems();

            foreach (var dirMonitoringProduct in dirMonitoringResponse.Products)
            {
                var historicalMonitoringProduct = monitoringProducts.GetMonitoringProduct(dirMonitoringProduct.ProductId);
                if (historicalMonitoringProduct != null)
                {
                    foreach (var dirMonitoringQuestion in dirMonitoringProduct.Questions)
                    {
                        var question = monitoringQuestions.GetMonitoringQuestion(dirMonitoringQuestion.QuestionId);
                        if (question != null)
                        {
                            switch (question.DataType)
                            {
                                case Ixritec.BusinessLayer.Monitorings.MonitoringQuestionDataType.Facings:
                                    Ixritec.BusinessLayer.Monitorings.FacingsMonitoringQuestion facingsQuestion =
                                        (Ixritec.BusinessLayer.Monitorings.FacingsMonitoringQuestion)question;
                                    // Each case below repeats this pattern: cast to the class
                                    // matching DataType, then convert AutomaticAnswer with that
                                    // class's StringToAnswer.
                                    historicalMonitoringProduct.SetAnswerFromDigitalMerchandising(facingsQuestion,
                                        facingsQuestion.StringToAnswer(dirMonitoringQuestion.AutomaticAnswer));
                                    break;

                                case Ixritec.BusinessLayer.Monitorings.MonitoringQuestionDataType.Distribution:
                                    Ixritec.BusinessLayer.Monitorings.DistributionMonitoringQuestion listingQuestion =
                                        (Ixritec.BusinessLayer.Monitorings.DistributionMonitoringQuestion)question;
                                    historicalMonitoringProduct.SetAnswerFromDigitalMerchandising(listingQuestion,
                                        listingQuestion.StringToAnswer(dirMonitoringQuestion.AutomaticAnswer));
                                    break;

                                case Ixritec.BusinessLayer.Monitorings.MonitoringQuestionDataType.ShelfLevelCompliance:
                                    Ixritec.BusinessLayer.Monitorings.ShelfLevelComplianceMonitoringQuestion shelfLevelComplianceQuestion =
                                        (Ixritec.BusinessLayer.Monitorings.ShelfLevelComplianceMonitoringQuestion)question;
                                    historicalMonitoringProduct.SetAnswerFromDigitalMerchandising(shelfLevelComplianceQuestion,
                                        shelfLevelComplianceQuestion.StringToAnswer(dirMonitoringQuestion.AutomaticAnswer));
                                    break;

                                case Ixritec.BusinessLayer.Monitorings.MonitoringQuestionDataType.Price:
                                    Ixritec.BusinessLayer.Monitorings.PriceMonitoringQuestion priceQuestion =
                                        (Ixritec.BusinessLayer.Monitorings.PriceMonitoringQuestion)question;
                                    historicalMonitoringProduct.SetAnswerFromDigitalMerchandising(priceQuestion,
                                        priceQuestion.StringToAnswer(dirMonitoringQuestion.AutomaticAnswer));
                                    break;

                                case Ixritec.BusinessLayer.Monitorings.MonitoringQuestionDataType.OutOfStock:
                                    Ixritec.BusinessLayer.Monitorings.OutOfStockMonitoringQuestion outOfStockQuestion =
                                        (Ixritec.BusinessLayer.Monitorings.OutOfStockMonitoringQuestion)question;
                                    historicalMonitoringProduct.SetAnswerFromDigitalMerchandising(outOfStockQuestion,
                                        outOfStockQuestion.StringToAnswer(dirMonitoringQuestion.AutomaticAnswer));
                                    break;

                                case Ixritec.BusinessLayer.Monitorings.MonitoringQuestionDataType.LinearSpace:
                                    Ixritec.BusinessLayer.Monitorings.LinearSpaceMonitoringQuestion linearSpaceQuestion =
                                        (Ixritec.BusinessLayer.Monitorings.LinearSpaceMonitoringQuestion)question;
                                    // LinearSpace is the only type set through the three-argument
                                    // overload, with null as the third argument.
                                    historicalMonitoringProduct.SetAnswerFromDigitalMerchandising(
                                        linearSpaceQuestion,
                                        linearSpaceQuestion.StringToAnswer(dirMonitoringQuestion.AutomaticAnswer),
                                        null);
                                    break;
                                case Ixritec.BusinessLayer.Monitorings.MonitoringQuestionDataType.Text:
                                    Ixritec.BusinessLayer.Monitorings.TextMonitoringQuestion textQuestion =
                                        (Ixritec.BusinessLayer.Monitorings.TextMonitoringQuestion)question;
                                    historicalMonitoringProduct.SetAnswerFromDigitalMerchandising(textQuestion,
                                        textQuestion.StringToAnswer(dirMonitoringQuestion.AutomaticAnswer));
                                    break;

                                case Ixritec.BusinessLayer.Monitorings.MonitoringQuestionDataType.Decimal:
                                    Ixritec.BusinessLayer.Monitorings.DecimalMonitoringQuestion decimalQuestion =
                                        (Ixritec.BusinessLayer.Monitorings.DecimalMonitoringQuestion)question;
                                    historicalMonitoringProduct.SetAnswerFromDigitalMerchandising(decimalQuestion,
                                        decimalQuestion.StringToAnswer(dirMonitoringQuestion.AutomaticAnswer));
                                    break;

                                case Ixritec.BusinessLayer.Monitorings.MonitoringQuestionDataType.Integer:
                                    Ixritec.BusinessLayer.Monitorings.IntegerMonitoringQuestion integerQuestion =
                                        (Ixritec.BusinessLayer.Monitorings.IntegerMonitoringQuestion)question;
                                    historicalMonitoringProduct.SetAnswerFromDigitalMerchandising(integerQuestion,
                                        integerQuestion.StringToAnswer(dirMonitoringQuestion.AutomaticAnswer));
                                    break;

                                case Ixritec.BusinessLayer.Monitorings.MonitoringQuestionDataType.Logical:
                                    Ixritec.BusinessLayer.Monitorings.LogicalMonitoringQuestion logicalQuestion =
                                        (Ixritec.BusinessLayer.Monitorings.LogicalMonitoringQuestion)question;
                                    historicalMonitoringProduct.SetAnswerFromDigitalMerchandising(logicalQuestion,
                                        logicalQuestion.StringToAnswer(dirMonitoringQuestion.AutomaticAnswer));
                                    break;

                                case Ixritec.BusinessLayer.Monitorings.MonitoringQuestionDataType.Date:
                                    Ixritec.BusinessLayer.Monitorings.DateMonitoringQuestion dateQuestion =
                                        (Ixritec.BusinessLayer.Monitorings.DateMonitoringQuestion)question;
                                    historicalMonitoringProduct.SetAnswerFromDigitalMerchandising(dateQuestion,
                                        dateQuestion.StringToAnswer(dirMonitoringQuestion.AutomaticAnswer));
                                    break;

                                case Ixritec.BusinessLayer.Monitorings.MonitoringQuestionDataType.OneFromMany:
                                    Ixritec.BusinessLayer.Monitorings.OneFromManyMonitoringQuestion oneFromManyQuestion =
                                        (Ixritec.BusinessLayer.Monitorings.OneFromManyMonitoringQuestion)question;
                                    historicalMonitoringProduct.SetAnswerFromDigitalMerchandising(oneFromManyQuestion,
                                        oneFromManyQuestion.StringToAnswer(dirMonitoringQuestion.AutomaticAnswer));
                                    break;

                                default:
                                    // Any other data type throws and aborts the whole fill.
                                    // Answers set earlier in the loop are then left unsaved,
                                    // because SaveDigitalData is not reached.
                                    throw new InvalidDataException(string.Format("Invalid digital merchandising monitoring question type: {0}", question.DataType));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Category answers are searched recursively through the category tree. Only ShareOfShelf
        /// category questions are accepted, and any other type throws InvalidDataException.
        /// </summary>
        private static void FillDigitalMerchandisingMonitoringCategoryQuestionFromDirResult(MonitoringResponse dirMonitoringResponse,
            Ixritec.BusinessLayer.Monitorings.HistoricalMonitoringAnswer historicalMonitoringAnswer,
            Ixritec.BusinessLayer.Monitorings.MonitoringDefinition monitoringDefinition)
        {
            var monitoringProductCategories = historicalMonitoringAnswer.MonitoringProductCategories;
            monitoringProductCategories.LoadItems();
            var monitoringCategoryQuestions = monitoringDefinition.MonitoringCategoryQuestions;
            monitoringCategoryQuestions.LoadItems();

            foreach (var dirMonitoringProductCategory in dirMonitoringResponse.ProductCategories)
            {
                var historicalMonitoringProductCategory = GetMonitoringProductCategory(
                    monitoringProductCategories, dirMonitoringProductCategory.ProductCategoryId);
                if (historicalMonitoringProductCategory != null)
                {
                    foreach (var dirMonitoringQuestion in dirMonitoringProductCategory.Questions)
                    {
                        var question = monitoringCategoryQuestions.GetMonitoringCategoryQuestion(dirMonitoringQuestion.QuestionId);
                        if (question != null)
                        {
                            if (question.DataType == Ixritec.BusinessLayer.Monitorings.MonitoringCategoryQuestionDataType.ShareOfShelf)
                            {
                                Ixritec.BusinessLayer.Monitorings.ShareOfShelfMonitoringCategoryQuestion shareOfShelfQuestion =
                                    (Ixritec.BusinessLayer.Monitorings.ShareOfShelfMonitoringCategoryQuestion)question;
                                historicalMonitoringProductCategory.SetAnswerFromDigitalMerchandising(shareOfShelfQuestion,
                                    shareOfShelfQuestion.StringToAnswer(dirMonitoringQuestion.AutomaticAnswer));
                            }
                            else
                            {
                                throw new InvalidDataException(string.Format("Invalid digital merchandising monitoring category question type: {0}", question.DataType));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search. It checks the current level, then each child's subtree in turn,
        /// loading children only when they are not loaded yet. It stops at the first match, and
        /// returns null when the id appears nowhere. For example, an id two levels down is missed
        /// at the top level and found in the first child subtree that contains it.
        /// </summary>
        private static Ixritec.BusinessLayer.Monitorings.HistoricalMonitoringProductCategory GetMonitoringProductCategory(
            Ixritec.BusinessLayer.Monitorings.HistoricalMonitoringProductCategoryCollection productCategoryCollection, int productCategoryId)
        {
            var monitoringProductCategory = productCategoryCollection.GetMonitoringProductCategory(productCategoryId);
            if (monitoringProductCategory == null)
            {
                //If not found in current level look recursively to children to find it somewhere at lower levels
                foreach (Ixritec.BusinessLayer.Monitorings.HistoricalMonitoringProductCategory child in productCategoryCollection)
                {
                    if (!child.MonitoringProductCategoryChildren.IsLoaded)
                    {
                        child.MonitoringProductCategoryChildren.LoadItems();
                    }
                    monitoringProductCategory = GetMonitoringProductCategory(child.MonitoringProductCategoryChildren, productCategoryId);
                    if (monitoringProductCategory != null)
                    {
                        break;
                    }
                }
            }
            return monitoringProductCategory;
        }

        /// <summary>
        /// Same pattern as the category filler, but brand nodes are matched by NodeId and answered
        /// from the definition's category questions.
        /// </summary>
        private static void FillDigitalMerchandisingMonitoringBrandHierarchyQuestionFromDirResult(MonitoringResponse dirMonitoringResponse,
            Ixritec.BusinessLayer.Monitorings.HistoricalMonitoringAnswer historicalMonitoringAnswer,
            Ixritec.BusinessLayer.Monitorings.MonitoringDefinition monitoringDefinition)
        {
            var monitoringProductBrands = historicalMonitoringAnswer.MonitoringProductBrands;
            monitoringProductBrands.LoadItems();
            var monitoringCategoryQuestions = monitoringDefinition.MonitoringCategoryQuestions;
            monitoringCategoryQuestions.LoadItems();

            foreach (var dirMonitoringBrandHierarchy in dirMonitoringResponse.BrandHierarchies)
            {
                var historicalMonitoringProductBrand = GetMonitoringProductBrand(
                    monitoringProductBrands, dirMonitoringBrandHierarchy.NodeId);
                if (historicalMonitoringProductBrand != null)
                {
                    foreach (var dirMonitoringQuestion in dirMonitoringBrandHierarchy.Questions)
                    {
                        var question = monitoringCategoryQuestions.GetMonitoringCategoryQuestion(dirMonitoringQuestion.QuestionId);
                        if (question != null)
                        {
                            if (question.DataType == Ixritec.BusinessLayer.Monitorings.MonitoringCategoryQuestionDataType.ShareOfShelf)
                            {
                                Ixritec.BusinessLayer.Monitorings.ShareOfShelfMonitoringCategoryQuestion shareOfShelfQuestion =
                                    (Ixritec.BusinessLayer.Monitorings.ShareOfShelfMonitoringCategoryQuestion)question;
                                historicalMonitoringProductBrand.SetAnswerFromDigitalMerchandising(shareOfShelfQuestion,
                                    shareOfShelfQuestion.StringToAnswer(dirMonitoringQuestion.AutomaticAnswer));
                            }
                            else
                            {
                                throw new InvalidDataException(string.Format("Invalid digital merchandising monitoring category question type: {0}", question.DataType));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The codelist collection may be null. Then the null-conditional lookup returns null for
        /// every entry, and all codelist answers are skipped.
        /// </summary>
        private static void FillDigitalMerchandisingMonitoringCodelistHierarchyQuestionFromDirResult(MonitoringResponse dirMonitoringResponse,
            Ixritec.BusinessLayer.Monitorings.HistoricalMonitoringAnswer historicalMonitoringAnswer,
            Ixritec.BusinessLayer.Monitorings.MonitoringDefinition monitoringDefinition)
        {
            var monitoringProductCodelist = historicalMonitoringAnswer.MonitoringProductCodelist;
            if (monitoringProductCodelist != null)
            {
                monitoringProductCodelist.LoadItems();
            }
            var monitoringCategoryQuestions = monitoringDefinition.MonitoringCategoryQuestions;
            monitoringCategoryQuestions.LoadItems();

            foreach (var dirProductCodelist in dirMonitoringResponse.ProductCodelists)
            {
                // The codelist key from the response is cast to int before the lookup.
                var historicalMonitoringProductCodelist = monitoringProductCodelist?.GetMonitoringProductCodelist(
                    (int)dirProductCodelist.ProductCodelistKey);
                if (historicalMonitoringProductCodelist != null)
                {
                    foreach (var dirMonitoringQuestion in dirProductCodelist.Questions)
                    {
                        var question = monitoringCategoryQuestions.GetMonitoringCategoryQuestion(dirMonitoringQuestion.QuestionId);
                        if (question != null)
                        {
                            if (question.DataType == Ixritec.BusinessLayer.Monitorings.MonitoringCategoryQuestionDataType.ShareOfShelf)
                            {
                                Ixritec.BusinessLayer.Monitorings.ShareOfShelfMonitoringCategoryQuestion shareOfShelfQuestion =
                                    (Ixritec.BusinessLayer.Monitorings.ShareOfShelfMonitoringCategoryQuestion)question;
                                historicalMonitoringProductCodelist.SetAnswerFromDigitalMerchandising(shareOfShelfQuestion,
                                    shareOfShelfQuestion.StringToAnswer(dirMonitoringQuestion.AutomaticAnswer));
                            }
                            else
                            {
                                throw new InvalidDataException(string.Format("Invalid digital merchandising monitoring category question type: {0}", question.DataType));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same depth-first search as GetMonitoringProductCategory, over brand nodes keyed by node
        /// id.
        /// </summary>
        private static Ixritec.BusinessLayer.Monitorings.HistoricalMonitoringProductBrand GetMonitoringProductBrand(
            Ixritec.BusinessLayer.Monitorings.HistoricalMonitoringProductBrandCollection productBrandCollection, int nodeId)
        {
            var monitoringProductBrand = productBrandCollection.GetMonitoringProductBrand(nodeId);
            if (monitoringProductBrand == null)
            {
                //If not found in current level look recursively to children to find it somewhere at lower levels
                foreach (Ixritec.BusinessLayer.Monitorings.HistoricalMonitoringProductBrand child in productBrandCollection)
                {
                    if (!child.MonitoringProductBrandChildren.IsLoaded)
                    {
                        child.MonitoringProductBrandChildren.LoadItems();
                    }
                    monitoringProductBrand = GetMonitoringProductBrand(child.MonitoringProductBrandChildren, nodeId);
                    if (monitoringProductBrand != null)
                    {
                        break;
                    }
                }
            }
            return monitoringProductBrand;
        }

        /// <summary>
        /// Synchronous lookup that loads every answer of the user. It is called from inside the
        /// scheduled action, so it already runs on CustomTaskScheduler.
        /// </summary>
        private static Ixritec.BusinessLayer.Monitorings.HistoricalMonitoringAnswer GetHistoricalMonitoringAnswer(int monitoringAnsId, Ixritec.BusinessLayer.Users.User user)
        {
            var historicalMonitoringAnswers = user.MonitoringAnswers;
            historicalMonitoringAnswers.LoadItems();
            return historicalMonitoringAnswers.GetMonitoringAnswer(monitoringAnsId);
        }

        /// <summary>
        /// Wraps the found business-layer answer in an application-layer answer with its definition
        /// and the answer's own customer. The result is null when the id is not found. The user is
        /// read before scheduling, but the lookup runs on CustomTaskScheduler.
        /// </summary>
        private static async Task<HistoricalMonitoringAnswer> GetHistoricalMonitoringAnswerAsync(int monitoringAnsId)
        {
            var user = ApplicationSessionContext.Instance.CurrentUser.BlUser;
            ApplicationLayer.Monitorings.HistoricalMonitoringAnswer result = null;
            // Direct UI access must be on threads scheduled on CustomTaskScheduler.
            await CustomTaskScheduler.Schedule(() =>
            {
                var historicalMonitoringAnswers = user.MonitoringAnswers;
                historicalMonitoringAnswers.LoadItems();
                var monitoringAnswer = historicalMonitoringAnswers.GetMonitoringAnswer(monitoringAnsId);
                if (monitoringAnswer != null)
                {
                    var customer = monitoringAnswer.Customer;
                    result = new HistoricalMonitoringAnswer(monitoringAnswer,
                        new MonitoringDefinition(monitoringAnswer.MonitoringDefinition, customer));
                }
            });
            return result;
        }

        /// <summary>
        /// Builds one entry per product in the monitoring, marking whether the customer has it
        /// listed for the definition's sales team and whether it is an Extension product. For
        /// example, products 1, 2 and 3 with only 2 returned by the Extension load give (1,false),
        /// (2,true) and (3,false).
        /// </summary>
        internal async Task<IEnumerable<DirSessionProduct>> GetDirSessionProductsAsync(EditableMonitoringAnswer monitoringAnswer,
            Customer customer)
        {
            var result = new List<DirSessionProduct>();

            // Direct UI access must be on threads scheduled on CustomTaskScheduler.
            await CustomTaskScheduler.Schedule(() =>
            {
                // Works on a clone, so the filtered loads below do not change the product
                // collection of the answer being edited.
                var monitoringProducts = monitoringAnswer.BlEditableMonitoringAnswer.MonitoringProducts.Clone();

                var monitoringProductFilter = new BusinessLayer.Monitorings.MonitoringProductCollectionFilterBuilder();
                monitoringProductFilter.FilterMonitoringProductsInMonitoring();
                monitoringProducts.LoadItems(monitoringProductFilter, null);
                // A snapshot of the in-monitoring products, taken before the same collection is
                // reloaded with the Extension filter added to the builder.
                var monitoringProducsts = monitoringProducts.ToList();

                monitoringProductFilter.FilterAdditionalMonitoringProducts(BusinessLayer.Monitorings.AdditionalMonitoringProductState.Extension);
                monitoringProducts.LoadItems(monitoringProductFilter, null);
                // The product ids returned by the second load. Membership in this set decides the
                // Extending flag.
                var extendingProductKeys = new HashSet<int>();
                foreach (var monitoringProduct in monitoringProducts)
                {
                    extendingProductKeys.Add(monitoringProduct.ProductInternalId);
                }

                var salesTeam = monitoringAnswer.BlEditableMonitoringAnswer.MonitoringDefinition.SalesTeam;

                foreach (var monitoringProduct in monitoringProducsts)
                {
                    result.Add(new DirSessionProduct()
                    {
                        Id = monitoringProduct.ProductInternalId,
                        IsListed = monitoringProduct.CheckIfIsListedAtCustomer(customer.BlCustomer, new[] { salesTeam }),
                        Extending = extendingProductKeys.Contains(monitoringProduct.ProductInternalId)
                    });
                }
            });
            return result;
        }

        /// <summary>
        /// Reads the device's internal id on CustomTaskScheduler. An exception inside the action is
        /// passed on to the caller.
        /// </summary>
        private async Task<int> GetDeviceIdAsync(User user)
        {
            int result = 0;
            // Direct UI access must be on threads scheduled on CustomTaskScheduler.
            await CustomTaskScheduler.Schedule(() =>
            {
                result = user.BlUser.Device.DeviceInternalId;
            });
            return result;
        }

        /// <summary>
        /// Copies the response stream in 32768-byte chunks until Read returns 0, then rewinds to
        /// position 0 so deserialization starts at the first byte. The caller disposes the returned
        /// stream.
        /// </summary>
        private Stream ToMemoryStreamForReadAsync(Stream responseStream)
        {
            var result = new MemoryStream();
            byte[] buffer = new byte[32768];
            int readBytes;
            while ((readBytes = responseStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                result.Write(buffer, 0, readBytes);
            }
            result.Flush();
            result.Position = 0;
            return result;
        }

        /// <summary>
        /// Runs on every status change. It acts only for the background presenter, with the network
        /// available, on platforms other than iPhone and AndroidTablet. Pending DIR metadata and
        /// photos are uploaded first, then a pass over stored merged results starts, which this
        /// handler does not await.
        /// </summary>
        private void NetworkConnectivityHandleOnNetworkStatusChanged(object sender, EventArgs e)
        {
            if (ApplicationSessionContext.Instance.UploadDirDataPresenter.Type.Equals(UploadDirDataPresenterType.Background) && _networkConnectivity.GetIsNetworkAvailable() && ApplicationSessionContext.Instance.PlatformType != PlatformType.iPhone &&
                ApplicationSessionContext.Instance.PlatformType != PlatformType.AndroidTablet)
            {
                ApplicationSessionContext.Instance.DirUploader.UploadMetaDataAndPhotos();
                UploadMergedIntermediateResults();
            }
        }

        /// <summary>
        /// Same pattern as GetDirMonitoringResponseAsync. A token failure reaches the caller, and a
        /// failed request is logged and returns null.
        /// </summary>
        private async Task<RirIntermediateRecognitionDataResult> GetIntermediateRecognitionDataResultAsync(Guid sessionId)
        {
            RirIntermediateRecognitionDataResult result = null;

            var token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();
            var serviceUrl = CreateDirServiceUrl("/GetIntermediateRecognitionResults");
            try
            {
                var request = new RirIntermediateRecognitionDataRequest
                {
                    UserSessionId = token.SessionId,
                    SessionId = sessionId,
                };
                result = await PostAsync<RirIntermediateRecognitionDataResult, RirIntermediateRecognitionDataRequest>(request, serviceUrl);
            }
            catch (Exception ex)
            {
                ApplicationSessionContext.Instance.Logger.LogWarningAsync(ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Copies the merge error, the merged locations and the stitched photo size into the
        /// payload for SendStitchedData.
        /// </summary>
        private RirFrontendStitchData ToRirFrontendStitchData(MergedStitchedResult mergeStitchedResult, Guid sessionId, Guid userSessionId)
        {
            return new RirFrontendStitchData
            {
                UserSessionId = userSessionId,
                SessionId = sessionId,
                Error = mergeStitchedResult.Error,
                MergedRecognizedLocations = mergeStitchedResult.MergedData,
                PhotoWidth = mergeStitchedResult.StitchedPhotoWidth,
                PhotoHeight = mergeStitchedResult.StitchedPhotoHeight,
            };
        }

        /// <summary>
        /// Errors are logged and rethrown, so callers keep the stored result when sending fails.
        /// </summary>
        private async Task SendMergedIntermediateResultAsync(RirFrontendStitchData rirFrontendStitchData)
        {
            // The response is read as a bool, but its value is not used. Only an exception,
            // including a non-success HTTP status, counts as a failed send.
            var serviceUrl = CreateDirServiceUrl("/SendStitchedData");
            try
            {
                await PostAsync<bool, RirFrontendStitchData>(rirFrontendStitchData, serviceUrl);
            }
            catch (Exception ex)
            {
                ApplicationSessionContext.Instance.Logger.LogWarningAsync(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Try to upload merged intermediate results
        /// </summary>
        private async void UploadMergedIntermediateResults()
        {
            try
            {
                // Waits for any running upload pass, so an entry is not sent twice at the same
                // time.
                await _uploadMergedResultLock.WaitAsync();

                var mergedIntermediateResults = await IntermediateResultStore.Instance.GetMergedIntermediateResultsAsync();

                foreach (var mergedIntermediateResult in mergedIntermediateResults)
                {
                    await SendMergedIntermediateResultAsync(mergedIntermediateResult.Data);

                    await IntermediateResultStore.Instance.RemoveMergedIntermediateResultAsync(mergedIntermediateResult.SessionId);
                }
            }
            catch (Exception ex)
            {
                await ApplicationSessionContext.Instance.Logger.LogWarningAsync(string.Format("Upload of merged intermediate results failed on exception: {0}", ex.ToString()));
            }
            finally
            {
                _uploadMergedResultLock.Release();
            }
        }

        /// <summary>
        /// Removes the local stitched session once its result has been processed. Failures are only
        /// logged, so the caller goes on to raise the monitoring event.
        /// </summary>
        private async Task DeleteStitchedSessionAsync(Guid sessionId)
        {
            try
            {
                await ApplicationSessionContext.Instance.StitchDirManager.DeleteSessionAsync(sessionId);
            }
            catch (Exception ex)
            {
                await ApplicationSessionContext.Instance.Logger.LogWarningAsync(string.Format("Delete stitched photo session failed sessionId: {0} on exception: {1}", sessionId, ex));
            }
        }
    }
}
