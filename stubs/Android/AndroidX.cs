// Stand-in for the AndroidX bindings: WorkManager runs enqueued workers on the thread pool once the host's network is up; ContextCompat grants every permission; FileProvider gives file URIs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;

namespace AndroidX.Work
{
    public enum NetworkType
    {
        NotRequired = 0,
        Connected = 1,
        Unmetered = 2,
    }

    public class Constraints : Java.Lang.Object
    {
        public NetworkType RequiredNetworkType { get; private set; }

        public class Builder : Java.Lang.Object
        {
            private readonly Constraints _constraints = new Constraints();

            public Builder SetRequiredNetworkType(NetworkType networkType)
            {
                _constraints.RequiredNetworkType = networkType;
                return this;
            }

            public Constraints Build()
            {
                return _constraints;
            }
        }
    }

    public class Data : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public static Data Empty
        {
            get { return new Data(); }
        }

        public string GetString(string key)
        {
            object value;
            return _values.TryGetValue(key, out value) ? value as string : null;
        }

        public bool GetBoolean(string key, bool defaultValue)
        {
            object value;
            return _values.TryGetValue(key, out value) && value is bool ? (bool)value : defaultValue;
        }

        public int GetInt(string key, int defaultValue)
        {
            object value;
            return _values.TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Data _data = new Data();

            public Builder PutString(string key, string value)
            {
                _data._values[key] = value;
                return this;
            }

            public Builder PutBoolean(string key, bool value)
            {
                _data._values[key] = value;
                return this;
            }

            public Builder PutInt(string key, int value)
            {
                _data._values[key] = value;
                return this;
            }

            public Data Build()
            {
                return _data;
            }
        }
    }

    public class WorkerParameters : Java.Lang.Object
    {
        internal WorkerParameters(Guid id, Data inputData, IEnumerable<string> tags)
        {
            Id = id;
            InputData = inputData;
            Tags = tags.ToList();
        }

        public Guid Id { get; private set; }

        public Data InputData { get; private set; }

        public ICollection<string> Tags { get; private set; }
    }

    public abstract class ListenableWorker : Java.Lang.Object
    {
        protected ListenableWorker(Context context, WorkerParameters workerParams)
        {
            ApplicationContext = context;
            InputData = workerParams.InputData;
        }

        public Context ApplicationContext { get; private set; }

        public Data InputData { get; private set; }

        public class Result : Java.Lang.Object
        {
            private Result(string kind)
            {
                Kind = kind;
            }

            internal string Kind { get; private set; }

            public static Result InvokeSuccess()
            {
                return new Result("success");
            }

            public static Result InvokeFailure()
            {
                return new Result("failure");
            }

            public static Result InvokeRetry()
            {
                return new Result("retry");
            }
        }
    }

    public abstract class Worker : ListenableWorker
    {
        protected Worker(Context context, WorkerParameters workerParams)
            : base(context, workerParams)
        {
        }

        public abstract Result DoWork();
    }

    public abstract class WorkRequest : Java.Lang.Object
    {
        internal Type WorkerType { get; set; }

        internal Constraints Constraints { get; set; } = new Constraints();

        internal Data InputData { get; set; } = new Data();

        internal List<string> Tags { get; } = new List<string>();

        internal TimeSpan? RepeatInterval { get; set; }

        public Guid Id { get; } = Guid.NewGuid();

        public abstract class Builder : Java.Lang.Object
        {
            internal abstract WorkRequest Request { get; }

            public Builder SetConstraints(Constraints constraints)
            {
                Request.Constraints = constraints;
                return this;
            }

            public Builder SetInputData(Data inputData)
            {
                Request.InputData = inputData;
                return this;
            }

            public Builder AddTag(string tag)
            {
                Request.Tags.Add(tag);
                return this;
            }

            public WorkRequest Build()
            {
                return Request;
            }
        }
    }

    public class OneTimeWorkRequest : WorkRequest
    {
        public new class Builder : WorkRequest.Builder
        {
            private readonly OneTimeWorkRequest _request = new OneTimeWorkRequest();

            public Builder(Type workerType)
            {
                _request.WorkerType = workerType;
            }

            internal override WorkRequest Request
            {
                get { return _request; }
            }

            public static Builder From<T>() where T : ListenableWorker
            {
                return new Builder(typeof(T));
            }
        }
    }

    public class PeriodicWorkRequest : WorkRequest
    {
        /// <summary>
        /// Android's shortest period.
        /// </summary>
        private static readonly TimeSpan MinimumInterval = TimeSpan.FromMinutes(15);

        public new class Builder : WorkRequest.Builder
        {
            private readonly PeriodicWorkRequest _request = new PeriodicWorkRequest();

            public Builder(Type workerType, TimeSpan repeatInterval)
            {
                _request.WorkerType = workerType;
                _request.RepeatInterval = repeatInterval < MinimumInterval ? MinimumInterval : repeatInterval;
            }

            internal override WorkRequest Request
            {
                get { return _request; }
            }

            public static Builder From<T>(TimeSpan repeatInterval) where T : ListenableWorker
            {
                return new Builder(typeof(T), repeatInterval);
            }
        }
    }

    /// <summary>
    /// Runs each request on the thread pool when its network constraint holds (checked every
    /// 30 seconds); a retry result runs it again after 30 seconds, a periodic request after its
    /// interval, until its tag is cancelled.
    /// </summary>
    public class WorkManager : Java.Lang.Object
    {
        private static readonly TimeSpan Backoff = TimeSpan.FromSeconds(30);
        private static readonly WorkManager Default = new WorkManager();

        private readonly Dictionary<Guid, CancellationTokenSource> _running = new Dictionary<Guid, CancellationTokenSource>();
        private readonly Dictionary<Guid, WorkRequest> _requests = new Dictionary<Guid, WorkRequest>();

        public static WorkManager Instance
        {
            get { return Default; }
        }

        public static WorkManager GetInstance(Context context)
        {
            return Default;
        }

        public void Enqueue(WorkRequest request)
        {
            // Requests live only in this process's memory and start at once on the thread pool.
            // Android's WorkManager stores them in a database, so they outlast a restart.
            var cancellation = new CancellationTokenSource();
            lock (_running)
            {
                _running[request.Id] = cancellation;
                _requests[request.Id] = request;
            }

            Task.Run(() => RunAsync(request, cancellation.Token));
        }

        public void CancelAllWorkByTag(string tag)
        {
            lock (_running)
            {
                foreach (var request in _requests.Values.Where(x => x.Tags.Contains(tag)).ToList())
                {
                    _running[request.Id].Cancel();
                    _running.Remove(request.Id);
                    _requests.Remove(request.Id);
                }
            }
        }

        private async Task RunAsync(WorkRequest request, CancellationToken cancellationToken)
        {
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    if (!IsConstraintMet(request.Constraints))
                    {
                        // Here an unmet network constraint is polled every 30 seconds. Android
                        // starts the work as soon as the system reports the required network.
                        await Task.Delay(Backoff, cancellationToken).ConfigureAwait(false);
                        continue;
                    }

                    var parameters = new WorkerParameters(request.Id, request.InputData, request.Tags);
                    var worker = (Worker)Activator.CreateInstance(request.WorkerType, Android.App.Application.Context, parameters);
                    ListenableWorker.Result result;
                    try
                    {
                        result = worker.DoWork();
                    }
                    catch (Exception ex)
                    {
                        Android.Util.Log.Error("WM-WorkerWrapper", request.WorkerType.Name + " failed: " + ex);
                        result = ListenableWorker.Result.InvokeFailure();
                    }

                    if (result.Kind == "retry")
                    {
                        // A retry always waits the fixed 30 seconds. Android's default backoff is
                        // exponential from 30 seconds, so the wait grows with each attempt.
                        await Task.Delay(Backoff, cancellationToken).ConfigureAwait(false);
                    }
                    else if (request.RepeatInterval.HasValue)
                    {
                        await Task.Delay(request.RepeatInterval.Value, cancellationToken).ConfigureAwait(false);
                    }
                    else
                    {
                        break;
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                lock (_running)
                {
                    if (!request.RepeatInterval.HasValue)
                    {
                        _running.Remove(request.Id);
                        _requests.Remove(request.Id);
                    }
                }
            }
        }

        private static bool IsConstraintMet(Constraints constraints)
        {
            if (constraints.RequiredNetworkType == NetworkType.NotRequired)
            {
                return true;
            }

            var connectivity = (Android.Net.ConnectivityManager)Android.App.Application.Context.GetSystemService(Context.ConnectivityService);
            Android.Net.NetworkInfo info = connectivity.ActiveNetworkInfo;
            return info != null && info.IsConnected && (constraints.RequiredNetworkType != NetworkType.Unmetered || !connectivity.IsActiveNetworkMetered);
        }
    }
}

namespace AndroidX.Core.Content
{
    /// <summary>
    /// The host grants every permission.
    /// </summary>
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            return Permission.Granted;
        }
    }

    public class FileProvider : Java.Lang.Object
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            // This returns a file: URI of the path and ignores the authority. The AndroidX
            // FileProvider gives a content: URI under that authority, which other apps can open
            // once granted permission.
            return Android.Net.Uri.FromFile(file);
        }
    }
}
