/*
 * Gives application code one shared object whose async getters each read a single setting from the
 * current user's configuration, found through the session context singleton. No value is cached,
 * so every call asks the configuration again and reflects the user signed in at that moment. A
 * current user must be set before any getter is called.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.ShelfAudits;
using Ixritec.BusinessLayer.Activities;

namespace Ixritec.ApplicationLayer.Core
{
    public class ApplicationOptions
    {
        /// <summary>
        /// Backing field for the shared instance, left empty until Instance is first read.
        /// </summary>
        private static ApplicationOptions _instance;

        public static ApplicationOptions Instance
        {
            // Builds the instance on first read and returns that same object on every later read.
            get { return _instance ?? (_instance = new ApplicationOptions()); }
        }

        /// <summary>
        /// The day start time comes from the configuration's work start value.
        /// </summary>
        public async Task<TimeSpan> GetDayStartTimeAsync()
        {
            return await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetWorkStartAsync();
        }

        public async Task<bool> GetShowTimeTrackingAsync()
        {
            return await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetShowTimeTrackingAsync();
        }

        public async Task<bool> GetShowInfoAboutNotDownloadedSalesfolderAsync()
        {
            return await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetShowInfoAboutNotDownloadedSalesfolderAsync();
        }

        public async Task<bool> GetAdjustPosMaterialAfterAuditAsync()
        {
            return await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetAdjustPosMaterialAfterAuditAsync();
        }

        public async Task<MonitoringResultDefaultScreen> GetMonitoringResultDefaultScreenAsync()
        {
            return await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetMonitoringResultDefaultScreenAsync();
        }

        public async Task<bool> GetMonitoringMultimediaUploadingAsync()
        {
            return await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetMonitoringMultimediaUploadingAsync();
        }

        public async Task<int> GetNumberOfDecimalPlacesAsync()
        {
            return await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetNumberOfDecimalPlacesAsync();
        }

        /// <summary>
        /// Internal, so only code in this assembly can read the activity time split.
        /// </summary>
        internal async Task<ActivityTimeSplit> GetActivityTimeSplitAsync()
        {
            return await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetActivityTimeSplitAsync();
        }
    }
}
