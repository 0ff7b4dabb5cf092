/*
 * Lets WorkManager run the upload step outside the service. The worker initialises the shared
 * AndroidSync singleton with its own context and no service, then processes pending upload
 * packages. SyncService makes the same call when it gets a null intent or a ProcessUploadPackages
 * intent.
 */
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.Work;
using static AndroidX.Work.ListenableWorker;
using DalleZo.AndroidServices.Core;
using Ixritec.Sync.CommonImplementations;
using DalleZo.BlobSynchronization.Core;
using DalleZo.Core.Implementations.NetworkCommunication;
using DalleZo.AndroidServices.Core;
using DalleZo.Core.Implementations.IO;
using DalleZo.Core.Implementations.Logging;
using DalleZo.Core.Interfaces.NetworkCommunication;
using DalleZo.Core.Implementations.Android.NetworkCommunication;
using Ixritec.Sync.Core;
using Ixritec.Sync.DataCommon;
using Ixritec.Sync.Client.MonoAndroid;
using Ixritec.Sync.Client.MonoAndroid.SyncInfoCreating;
using Newtonsoft.Json;

namespace AndroidSyncService
{
    public class SyncNetworkWorker : Worker
    {
        private Context _context;

        public SyncNetworkWorker(Context context, WorkerParameters workerParameters) : base(context, workerParameters)
        {
            _context = context;
            Ixritec.Sync.Client.MonoAndroid.SyncService.Logger.LogNotice($"Created SyncNetworkWorker");
        }

        /// <summary>
        /// WorkManager calls this on a background thread. Success is returned whenever
        /// ProcessUploadPackages returns, so a completed run is not retried.
        /// </summary>
        public override Result DoWork()
        {
            Ixritec.Sync.Client.MonoAndroid.SyncService.Logger.LogNotice($"SyncNetworkWorker DoWork Start");
            AndroidSync androidSync = AndroidSync.Instance;
            // Passing null as the second argument initialises the singleton without a service
            // instance, where SyncService passes itself.
            androidSync.Init(_context, null);
            androidSync.ProcessUploadPackages();
            Ixritec.Sync.Client.MonoAndroid.SyncService.Logger.LogNotice($"SyncNetworkWorker DoWork End");
            return Result.InvokeSuccess();
        }
    }

}
