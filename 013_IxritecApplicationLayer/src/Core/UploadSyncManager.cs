/*
 * Decides whether to start an upload-only background synchronization, reports whether upload data
 * is pending, and raises a status-changed event through the UI context. An upload starts only when
 * a BackgroundSynchronization object exists, the user's mode is not Off, authentication is not in
 * offline mode and the current user has no paused customer activity. Database and activity queries
 * run through CustomTaskScheduler, with their results captured in closures. The upload-package
 * check runs on the thread pool.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Sync;
using Ixritec.Sync.Contract;
using Ixritec.BusinessLayer.Activities;

namespace Ixritec.ApplicationLayer.Core
{
    public class UploadSyncManager
    {
        public event EventHandler UploadSyncStatusChanged;

        internal UploadSyncManager()
        {
        }

        public async Task RunBackgroundUploadOnlySyncIfNeededAsync()
        {
            BackgroundSynchronizationMode mode = await GetBackgroundSynchronizationModeAsync();
            BackgroundSynchronization backgroundSynchronization = ApplicationSessionContext.Instance.BackgroundSynchronization;

            if (backgroundSynchronization != null && mode != BackgroundSynchronizationMode.Off)
            {
                // The paused-activity query runs before the offline check, so it is executed even
                // in offline mode.
                var isPaused = await this.ExistPausedActivity();

                if (!ApplicationSessionContext.Instance.IsAuthenticationOfflineMode && !isPaused)
                {
                    // Unsent database data takes precedence. When it exists, only SynchronizeAsync
                    // runs, and ExecuteSyncAsync runs only for leftover unprocessed packages.
                    if (await this.ExistsDataToUploadInDatabaseAsync())
                    {
                        await backgroundSynchronization.SynchronizeAsync(SyncMode.AutomaticUploadOnly);
                    }
                    else if (await ExistsNotProcessedUploadPackageAsync())
                    {
                        await backgroundSynchronization.ExecuteSyncAsync();
                    }
                }
            }
        }

        public async Task<UploadSyncStatus> GetUploadSyncStatusAsync()
        {
            var returnStatus = UploadSyncStatus.None;

            BackgroundSynchronization backgroundSynchronization = ApplicationSessionContext.Instance.BackgroundSynchronization;
            // A running upload wins over everything else. Otherwise the result is ExistsUploadData
            // or None.
            if (backgroundSynchronization != null && backgroundSynchronization.IsUploadDataRunning())
            {
                returnStatus = UploadSyncStatus.UploadRunning;
            }
            else
            {
                // Until ApplicationLayerState reports started, no query runs and the status stays
                // None. Example: started, no database data, a pending package and online gives
                // ExistsUploadData, while the same situation offline gives None.
                bool existsUploadData = ApplicationLayerState.IsStarted;

                if (existsUploadData)
                {
                    existsUploadData = await this.ExistsDataToUploadInDatabaseAsync();

                    if (!existsUploadData)
                    {
                        existsUploadData = await ExistsNotProcessedUploadPackageAsync();
                    }
                }

                if (existsUploadData && !ApplicationSessionContext.Instance.IsAuthenticationOfflineMode)
                {
                    returnStatus = UploadSyncStatus.ExistsUploadData;
                }
            }

            return returnStatus;
        }

        public async Task<bool> IsBackgroundSyncEnabledAsync()
        {
            var result = false;

            if (ApplicationSessionContext.Instance.IsBackgroundSyncEnabled)
            {
                // Enabled means the session flag is set and the current user has no paused
                // customer activity. The query is skipped when the flag is off.
                result = !await ExistPausedActivity();
            }

            return result;
        }

        private async Task<bool> ExistsDataToUploadInDatabaseAsync()
        {
            bool result = false;
            // BlUser is read on the calling thread, and only ExistAnyUploadData runs on
            // CustomTaskScheduler. The result is valid once the await returns.
            var user = ApplicationSessionContext.Instance.CurrentUser.BlUser;

            await CustomTaskScheduler.Schedule(() =>
            {
                result = user.ExistAnyUploadData();
            });

            return result;
        }

        private static async Task<BackgroundSynchronizationMode> GetBackgroundSynchronizationModeAsync()
        {
            return await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetBackgroundSynchronizationModeAsync();
        }

        /// <summary>
        /// Any existence value other than No counts as a pending package.
        /// </summary>
        private static async Task<bool> ExistsNotProcessedUploadPackageAsync()
        {
            bool result = false;

            // This check runs on the thread pool through Task.Run rather than through
            // CustomTaskScheduler.
            await Task.Run(() =>
            {
                result = ApplicationSessionContext.Instance.SynchronizationEngine.ExistsNotProcessedUploadPackage() != Ixritec.Sync.Client.Core.Uploading.ExistUploadPackages.No;
            });

            return result;
        }

        internal void RaiseOnUploadSyncStatusChanged()
        {
            // Handlers run inside the delegate handed to PostInUiContext. With no subscribers,
            // nothing is invoked.
            ApplicationSessionContext.Instance.PostInUiContext(() =>
            {
                this.UploadSyncStatusChanged?.Invoke(this, EventArgs.Empty);
            });
        }

        private async Task<bool> ExistPausedActivity()
        {
            bool result = false;
            var currentUser = ApplicationSessionContext.Instance.CurrentUser;

            await CustomTaskScheduler.Schedule(() =>
            {
                // The filter keeps paused activities, narrowed by FilterCustomerActivites and by
                // the current user. Any returns true at the first match.
                var acFilter = new ActivityCollectionFilterBuilder();
                acFilter.FilterActivitiesWithStatuses(new[] { ActivityStatus.Paused });
                acFilter.FilterCustomerActivites();
                acFilter.FilterActivitiesForUser(currentUser.BlUser);
                var activities = new ActivityCollection(currentUser.BlUser);
                var iterator = activities.LoadItems(acFilter);

                result = iterator.Any();
            });

            return result;
        }
    }
}
