/*
 * Runs as an Android service that, on an upload intent, builds an issue package and hands its
 * upload to WorkManager. OnStartCommand moves the work to a thread pool thread. Start checks the
 * action, and UploadPackageAsync creates the package and enqueues a one-time upload job. Each
 * instance, at construction, also schedules a recurring job that retries uploads, replacing any
 * earlier one. A shared, lazily built logger is guarded by one lock and is disposed when the
 * service is destroyed.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.Work;
using DalleZo.AndroidIssueReporterService.Implementations;
using DalleZo.AndroidServices.Core;
using DalleZo.Core.Implementations.Logging;

namespace DalleZo.AndroidIssueReporterService
{
    [IntentFilter(new[] { ActionTypeName.UploadPackage })]
    [Service(ForegroundServiceType = ForegroundService.TypeDataSync,
        Name = "dallezo.androidissuereporterservice.IssueReporterService", Exported = true)]
    public class IssueReporterService : Service
    {
        // Guards both creating the static logger and disposing it, so neither can run while the
        // other is in progress.
        private static readonly object _syncKey = new object();
        private readonly ExplicitBroadcastSender _explicitBroadcastSender;
        private static AndroidLogger _logger;

        public IssueReporterService()
        {
            _explicitBroadcastSender = new ExplicitBroadcastSender(this);
            // Runs on every construction of the service; the cancel-then-enqueue inside keeps only
            // one recurring job with the tag.
            UploadNotUploadedPackageAsync();
        }

        // Builds the logger on first use after startup or after OnDestroy has cleared it.
        public static AndroidLogger Logger
        {
            get
            {
                lock (_syncKey)
                {
                    if (_logger == null)
                    {
                        _logger = new AndroidServicesEnvironment("IssueReporter", LogLevel.Debug).GetLogger(
                            "IssueReporter"
                        );
                    }
                }

                return _logger;
            }
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            LocalizationPreferences.PreventLinkerFromStrippingCommonLocalizationReferences();

            // Start runs off the main thread because it blocks on the upload; returning Sticky
            // asks the system to restart the service if it is killed.
            Task.Run(() => Start(intent));

            return StartCommandResult.Sticky;
        }

        // Disposes the shared logger under the lock; a later Logger call creates a new one.
        public override void OnDestroy()
        {
            lock (_syncKey)
            {
                _logger?.Dispose();
                _logger = null;
            }

            base.OnDestroy();
        }

        private void Start(Intent intent)
        {
            try
            {
                if (intent != null)
                {
                    if (intent.Action == ActionTypeName.UploadPackage)
                    {
                        Logger.LogInfo("UploadPackageAsync started");
                        // Blocks this pool thread until the package is created and queued; any
                        // failure reaches the catch below wrapped in an AggregateException.
                        UploadPackageAsync(intent).Wait();
                        Logger.LogInfo("UploadPackageAsync ended");
                    }
                }
            }
            catch (Exception exception)
            {
                Logger?.LogInfo(exception.ToString());
                // Reports the failure to listeners instead of letting it end the background task.
                SendExceptionBroadcast(exception);
            }
        }

        // The package's path and file name, from the returned pair, go to the worker with the
        // original XML; the job waits for any network connection.
        private async Task UploadPackageAsync(Intent intent)
        {
            Logger.LogInfo("Started UploadPackageAsync");
            var uploadPackageDataXml = TryGetStringExtra(intent, ServiceExtraDataName.UploadPackageData);

            AndroidIssueReporter.Instance.Init(this);
            var archiveInfo = await AndroidIssueReporter.Instance.CreatePackageAsync(uploadPackageDataXml);
            var constraint = new Constraints.Builder().SetRequiredNetworkType(NetworkType.Connected).Build();
            var work = OneTimeWorkRequest.Builder.From<UploadWorker>();
            var data = new Data.Builder().PutString("uploadPackageDataXml", uploadPackageDataXml)
                .PutString("archiveFilePath", archiveInfo.Item1)
                .PutString("archiveFileName", archiveInfo.Item2).Build();
            work.SetConstraints(constraint);
            work.SetInputData(data);
            WorkManager.Instance.Enqueue(work.Build());
            Logger.LogInfo("Ended UploadPackageAsync");
        }

        private void UploadNotUploadedPackageAsync()
        {
            WorkManager.Instance.CancelAllWorkByTag("IssueReporter");
            var constraint = new Constraints.Builder().SetRequiredNetworkType(NetworkType.Connected).Build();
            // A periodic job that runs every 30 minutes while connected.
            var work = PeriodicWorkRequest.Builder.From<UploadWorker>(TimeSpan.FromMinutes(30));
            // The key name must match, letter for letter, the name the upload worker reads.
            var data = new Data.Builder().PutBoolean("uploadNotUploade", true).Build();
            work.AddTag("IssueReporter");
            work.SetConstraints(constraint);
            work.SetInputData(data);
            WorkManager.Instance.Enqueue(work.Build());
        }

        // A null or empty extra throws an ArgumentException whose message is the extra's name,
        // which Start then broadcasts.
        private string TryGetStringExtra(Intent intent, string extraDataName)
        {
            var result = intent.GetStringExtra(extraDataName);
            if (string.IsNullOrEmpty(result))
            {
                throw new ArgumentException(extraDataName);
            }

            return result;
        }

        private void SendExceptionBroadcast(Exception exception)
        {
            var broadcast = new Intent(BroadcastAction.UnhandledException);
            broadcast.PutExtra(ServiceExtraDataName.Exception, exception.ToString());
            _explicitBroadcastSender.Send(broadcast);
        }
    }
}
