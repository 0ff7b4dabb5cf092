/*
 * Static entry points that take download, monitoring status and push notification events from the
 * host app and pass them to the application layer. All three methods share a single semaphore, so
 * they run one at a time and each releases it in a finally block. Application settings under the
 * key MonitoringDirStatus_{answerId} are updated whether or not the application layer is started.
 * The refresh or processing step runs only when AndroidApplicationLayerState reports that the
 * layer has started.
 */
using Ixritec.ApplicationLayer;
using Ixritec.ApplicationLayer.Android;
using System.Threading;
using System.Threading.Tasks;
using REMUI.Modules.Monitorings.Data;
using DalleZo.Core.Implementations.Logging;
using Ixritec.ApplicationLayer.Dir;
using DalleZo.PushNotifications.Contract;
using Ixritec.ApplicationLayer.Monitorings;
using Ixritec.ApplicationLayer.Core;
using REMUI.Modules.SalesFolder.Data.Helpers;
using Ixritec.ApplicationLayer.PushNotifications;

namespace REMUI.Android.Lib.Infrastructure
{
    public static class RemuiExternalCommunication
    {
        /// <summary>
        /// An initial count of 1 makes this a mutex across all three methods; SemaphoreSlim is not
        /// reentrant, so code run under it must not call back into these methods.
        /// </summary>
        static readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);

        public static async Task SalesFolderFileDownloadedAsync(int documentInternalId)
        {
            await _semaphore.WaitAsync();

            try
            {
                // Logging is skipped when no logger is available.
                if (ApplicationSessionContext.Instance.IsAvailableLogger)
                {
                    await ApplicationSessionContext.Instance.Logger.LogNoticeAsync(string.Format("SalesFolderFileDownloaded start : {0}",
                                                                                                           documentInternalId));
                }

                // Before the application layer has started, the download notification is dropped
                // without any retry or stored state.
                if (AndroidApplicationLayerState.Instance.IsStarted)
                {
                    await SalesFolderExternalCommunicationHelper.RefreshFileDownloaded(documentInternalId);
                }
            }
            finally
            {
                // Releasing in finally keeps the semaphore free even when logging or the refresh
                // throws.
                _semaphore.Release();
            }
        }

        public static async Task SetDirStatusAsync(int monitoringDefinitionInternalId, int monitoringAnswerInternalId, MonitoringDirStatus monitoringDirStatus)
        {
            await _semaphore.WaitAsync();

            try
            {
                if (ApplicationSessionContext.Instance.IsAvailableLogger)
                {
                    await ApplicationSessionContext.Instance.Logger.LogNoticeAsync(string.Format("SetDirStatus start : {0},{1},{2}",
                                                                                                           monitoringDefinitionInternalId,
                                                                                                           monitoringAnswerInternalId,
                                                                                                           monitoringDirStatus));
                }

                IApplicationSettings applicationSettings = new ApplicationSettingsFactory().Create();

                // Sent or Closed clears the stored status and the process duration for that
                // answer; any other status is saved by its enum name, e.g. answer 42 with a status
                // other than Sent or Closed writes that name under MonitoringDirStatus_42.
                if ((monitoringDirStatus == MonitoringDirStatus.Sent) ||
                    (monitoringDirStatus == MonitoringDirStatus.Closed))
                {
                    applicationSettings.DiscardSetting($"MonitoringDirStatus_{monitoringAnswerInternalId}");

                    DigitalProcessDuration.Discard(applicationSettings, monitoringAnswerInternalId);
                }
                else
                {
                    applicationSettings.SetSettingAsString($"MonitoringDirStatus_{monitoringAnswerInternalId}",
                                                           monitoringDirStatus.ToString());
                }

                // The setting has already been written by this point, so the stored status changes
                // even when the layer is not started and no refresh happens.
                if (AndroidApplicationLayerState.Instance.IsStarted)
                {
                    await MonitoringDirExternalCommunicationHelper.RefreshMonitoringDirStatus(monitoringDefinitionInternalId,
                                                                                              monitoringAnswerInternalId,
                                                                                              monitoringDirStatus);
                }
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public static async Task<bool> ProcessDirPushNotificationAsync(StoredPushNotification storedPushNotification)
        {
            bool result = false;

            await _semaphore.WaitAsync();

            try
            {
                // The result becomes true only when the layer has started and processing finished
                // without throwing; otherwise it stays false.
                if (AndroidApplicationLayerState.Instance.IsStarted)
                {
                    await ApplicationSessionContext.Instance.Logger.LogNoticeAsync("ProcessDirPushNotificationAsync");

                    await DirRepository.Instance.ProcessDirPushNotificationAsync(storedPushNotification, null);

                    result = true;
                }

                // This runs whether or not the layer started, so the stored status for the
                // notification's answer is cleared in both cases.
                DirResult dirResult = DirRepository.Instance.ToDirResult(storedPushNotification);

                IApplicationSettings applicationSettings = new ApplicationSettingsFactory().Create();
                applicationSettings.DiscardSetting($"MonitoringDirStatus_{dirResult.MonitoringAnswerId}");
            }
            finally
            {
                _semaphore.Release();
            }

            // False tells the caller the notification was not processed because the layer was not
            // started; exceptions propagate after the semaphore is released.
            return result;
        }
    }
}
