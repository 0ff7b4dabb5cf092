// Stand-in for REMUI.Modules: the monitoring (photo recognition) and sales folder data the native side hands to the web UI.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Monitorings;
using REMUI.Common.Data.Web.Notifications;
using REMUI.Common.DI;
using REMUI.Common.Infrastructure.Web.Contexts;
using REMUI.Modules.Monitorings.Data;
using REMUI.Xamarin.Common.Infrastructure;

namespace REMUI.Modules.Monitorings.Data
{
    public enum MonitoringDirStatus
    {
        InProgress,
        CreatingSession,
        Analyzing,
        FinishedVerification,
        Completed,
        Sent,
        Closed
    }

    public class MonitoringDirExternalCameraPhoto
    {
        public string Path { get; set; }

        public int AxisX { get; set; }

        public int AxisY { get; set; }
    }

    public class MonitoringDirExternalCameraResult
    {
        public Guid SceneId { get; set; }

        public List<MonitoringDirExternalCameraPhoto> PhotosInfo { get; set; }

        public string StitchedPhotoPath { get; set; }

        public decimal LeftOverlapPercentage { get; set; }

        public decimal RightOverlapPercentage { get; set; }
    }

}

namespace REMUI.Modules
{
    /// <summary>
    /// Native events kept for the web UI of the signed-in user (AppInitializer.ClearCache drops
    /// them) and announced to the open pages.
    /// </summary>
    internal static class ExternalCommunication
    {
        internal static async Task NotifyAsync(string message, string data)
        {
            var webContext = Container.Instance.TryResolve<IWebContext>();
            if (webContext != null)
            {
                await webContext.NotificationChannel.NotifyAllAsync(new NotificationMessage { Message = message, Data = data });
            }
        }
    }
}

namespace REMUI.Modules.Monitorings
{
    public class MonitoringDirSubmitResultData
    {
        public EditableMonitoringAnswer EditableMonitoringAnswer { get; set; }

        public List<EditableMonitoringScene> MonitoringScenes { get; set; }
    }
}

namespace REMUI.Modules.Monitorings.Data
{
    public static class MonitoringDirExternalCommunicationHelper
    {
        private const string StatusesCacheKey = "MonitoringDirStatuses";
        private const string MonitoringDirStatusChangedMessage = "MonitoringDirStatusChanged";

        public static async Task RefreshMonitoringDirStatus(int monitoringDefinitionInternalId, int monitoringAnswerInternalId, MonitoringDirStatus monitoringDirStatus)
        {
            var statuses = AppInitializer.Instance.GetOrAdd(StatusesCacheKey, () => new ConcurrentDictionary<int, MonitoringDirStatus>());
            statuses[monitoringAnswerInternalId] = monitoringDirStatus;

            await ExternalCommunication.NotifyAsync(MonitoringDirStatusChangedMessage,
                $"{monitoringDefinitionInternalId};{monitoringAnswerInternalId};{monitoringDirStatus}");
        }
    }
}

namespace REMUI.Modules.SalesFolder.Data.Helpers
{
    public static class SalesFolderExternalCommunicationHelper
    {
        private const string DownloadedFilesCacheKey = "SalesFolderDownloadedFiles";
        private const string FileDownloadedMessage = "SalesFolderFileDownloaded";

        public static async Task RefreshFileDownloaded(int documentInternalId)
        {
            var downloadedFiles = AppInitializer.Instance.GetOrAdd(DownloadedFilesCacheKey, () => new ConcurrentDictionary<int, bool>());
            downloadedFiles[documentInternalId] = true;

            await ExternalCommunication.NotifyAsync(FileDownloadedMessage, documentInternalId.ToString());
        }
    }
}
