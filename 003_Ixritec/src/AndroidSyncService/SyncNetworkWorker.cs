using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Work;
using static AndroidX.Work.ListenableWorker;
using DalleZo.AndroidServices.Core;
using Ixritec.Sync.CommonImplementations;
using DalleZo.BlobSynchronization.Core;
using Ixritec.Sync.Core.Synchronization;
using DalleZo.Core.Implementations.NetworkCommunication;
using DalleZo.Core.Implementations.Environment;
using DalleZo.AndroidServices.Core;
using DalleZo.WebClient.Core;
using DalleZo.Core.Implementations.IO;
using Ixritec.Sync.Contract.Synchronization;
using DalleZo.Core.Implementations.Logging;
using DalleZo.Core.Interfaces.NetworkCommunication;
using DalleZo.Core.Implementations.Android.NetworkCommunication;
using Ixritec.Sync.Log;
using Ixritec.Sync.Core;
using Ixritec.Sync.DataCommon;
using Ixritec.Sync.Client.MonoAndroid;
using Ixritec.Sync.Client.MonoAndroid.SyncInfoCreating;
using Newtonsoft.Json;
using DalleZo.Core.Interfaces.SyncStructure;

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

        public override Result DoWork()
        {
            Ixritec.Sync.Client.MonoAndroid.SyncService.Logger.LogNotice($"SyncNetworkWorker DoWork Start");
            AndroidSync androidSync = AndroidSync.Instance;
            androidSync.Init(_context, null);
            androidSync.ProcessUploadPackages();
            Ixritec.Sync.Client.MonoAndroid.SyncService.Logger.LogNotice($"SyncNetworkWorker DoWork End");
            return Result.InvokeSuccess();
        }
    }

}
