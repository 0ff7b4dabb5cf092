/*
 * Launches native Android screens from the shared UI by building explicit intents and starting
 * them from a WebViewActivity set up by InitNativeNavigation. Most calls go to one dispatcher
 * activity and carry a "NavigationType" extra naming the target screen, plus optional customer,
 * sales team and activity IDs. Customer detail is the exception: it goes straight to its own
 * activity. The external scene-capture call is the only one that waits for a result. It stores a
 * callback, subscribes to the activity's WebActivityResult event, starts the camera screen with a
 * fixed request code, and turns the returned extras into a MonitoringDirExternalCameraResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;
using REMUI.Common.Navigation;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Core.VisitModules;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.ApplicationLayer.StoreRatings;
using REMUI.Common.Pages;
using REMUI.Modules.Monitorings.Data;

namespace REMUI.Android.Lib.Navigation
{
    /// <summary>
    /// Holds no state of its own until InitNativeNavigation runs. Every navigation method reads
    /// _webViewActivity and _packageName, so that call must come first.
    /// </summary>
    internal class AndroidNativeNavigation : INativeNavigation
    {
        private const string CustomerDetailActivity = "com.ixritec.android.sfa.common.customers.newdetail.CustomerDetailActivity";

        private const string NavigationFromOneCodebaseActivity =
            "com.ixritec.android.sfa.application.onecodebase.NavigationFromOneCodebaseActivity";

        /// <summary>
        /// Request code passed to StartActivityForResult. The result handler compares incoming
        /// results against it, so only the scene-capture result is acted on.
        /// </summary>
        private const int RirExternalCameraRequestCode = 1500;

        private string _packageName;

        private WebViewActivity _webViewActivity;

        /// <summary>
        /// Callback kept between starting the scene capture and receiving its result. It is
        /// overwritten on each capture request.
        /// </summary>
        private Action<MonitoringDirExternalCameraResult> _resultFromNativeRirSceneCapture;
        
        /// <summary>
        /// Must be called before any navigation method. Intents are addressed to packageName, and
        /// activities are started from webViewActivity.
        /// </summary>
        internal void InitNativeNavigation(WebViewActivity webViewActivity, string packageName)
        {
            _webViewActivity = webViewActivity;
            _packageName = packageName;
        }

        /// <summary>
        /// These methods have no await, so each starts its activity synchronously and returns an
        /// already completed task.
        /// </summary>
        public async Task NavigateToFinalOrderAsync(FinalOrder finalOrder)
        {
            // Navigates only when the order has an internal ID. Without one the call does nothing.
            if (finalOrder.BlFinalOrder.OrderInternalId != null)
            {
                // No customer is passed, so the intent carries only the NavigationType and
                // DocumentInternalId extras.
                Intent intent = CreateIntentForCustomerMenuItem("FinalOrder", null, null);
                intent.PutExtra("DocumentInternalId", finalOrder.BlFinalOrder.OrderInternalId.Value);
                NavigateToNative(intent);
            }
        }

        public async Task NavigateToCustomerDetailAsync(Customer customer, bool isLowerLevelCustomer)
        {
            // Addresses the customer detail activity directly, bypassing the dispatcher. Its ID
            // extra therefore uses a different key, "Parameters#customerId".
            Intent intent = CreateNavigationIntent(CustomerDetailActivity);
            intent.PutExtra("Parameters#customerId", customer.CustomerInternalId);
            NavigateToNative(intent);
        }

        public async Task NavigateToCampaignsAsync(Customer customer)
        {
            NavigateToNative(CreateIntentForCustomerMenuItem("Campaigns", customer, null));
        }

        public async Task NavigateToListedProductsAsync(Customer customer, SalesTeam salesTeam)
        {
            NavigateToNative(CreateIntentForCustomerMenuItem("ListedProducts", customer, salesTeam));
        }

        public async Task NavigateToPowerProductsAsync(Customer customer, SalesTeam salesTeam)
        {
            NavigateToNative(CreateIntentForCustomerMenuItem("PowerProducts", customer, salesTeam));
        }

        public async Task NavigateToMonitoringsAsync(Customer customer, bool monitoringHistory)
        {
            NavigateToNative(CreateIntentForCustomerMenuItem("Monitorings", customer, null));
        }

        public async Task NavigateToFormsAsync(Customer customer, SalesTeam salesTeam, bool formHistory, bool onlyMandatory)
        {
            NavigateToNative(CreateIntentForCustomerMenuItem("Forms", customer, salesTeam));
        }

        public async Task NavigateToReceivablePaymentsAsync(Customer customer)
        {
            NavigateToNative(CreateIntentForCustomerMenuItem("ReceivablePayments", customer, null));
        }

        public async Task NavigateToReceivablesAsync(Customer customer)
        {
            NavigateToNative(CreateIntentForCustomerMenuItem("Receivables", customer, null));
        }

        public async Task NavigateToSalesFolderAsync(Customer customer)
        {
            NavigateToNative(CreateIntentForCustomerMenuItem("SalesFolder", customer, null));
        }

        public async Task NavigateToActivityHistoryAsync(Customer customer)
        {
            NavigateToNative(CreateIntentForCustomerMenuItem("ActivityHistory", customer, null));
        }

        public async Task NavigateToOrdersAsync(Customer customer, bool outOfActivity)
        {
            NavigateToNative(CreateIntentForCustomerMenuItem("Orders", customer, null));
        }

        public async Task NavigateToOrderHistoryAsync(Customer customer, bool canCancel)
        {
            NavigateToNative(CreateIntentForCustomerMenuItem("Orders", customer, null));
        }

        public async Task NavigateToContractsAsync(Customer customer, bool outOfActivity)
        {
            NavigateToNative(CreateIntentForCustomerMenuItem("Contracts", customer, null));
        }

        public async Task NavigateToBookingSheetsAsync(Customer customer, bool readOnly)
        {
            NavigateToNative(CreateIntentForCustomerMenuItem("BookingSheets", customer, null));
        }

        public async Task NavigateToOutgoingPaymentsAsync(Customer customer, bool readOnly)
        {
            NavigateToNative(CreateIntentForCustomerMenuItem("OutgoingPayments", customer, null));
        }

        public async Task NavigateToEditCustomerAsync(Customer customer)
        {
            NavigateToNative(CreateIntentForCustomerMenuItem("EditCustomer", customer, null));
        }

        public async Task NavigateToNoticesAsync(Customer customer)
        {
            NavigateToNative(CreateIntentForCustomerMenuItem("Notices", customer, null));
        }

        public async Task NavigateToTasksAsync(Customer customer, Activity activity)
        {
            NavigateToNative(CreateIntentForCustomerMenuItem("Tasks", customer, null));
        }

        public async Task NavigateToCompensationsAsync(Customer customer, Activity activity, bool navigatedFromCustomerInfo)
        {
            NavigateToNative(CreateIntentForCustomerMenuItem("Compensations", customer, null));
        }

        public async Task NavigateToStatisticsAsync(Ixritec.ApplicationLayer.Users.User user, Customer customer, Ixritec.ApplicationLayer.Statistics.StatisticsTimeSetLocation statisticsTimeSetLocation)
        {
            NavigateToNative(CreateIntentForCustomerMenuItem("Statistics", customer, null));
        }

        public async Task NavigateToTradeAssetsAsync(Customer customer, bool navigatedFromCustomer)
        {
            NavigateToNative(CreateIntentForCustomerMenuItem("TradeAssets", customer, null));
        }

        public async Task NavigateToShelfAuditAsync(Customer customer, bool readOnly)
        {
            NavigateToNative(CreateIntentForCustomerMenuItem("ShelfAudit", customer, null));
        }

        public async Task NavigateToKpiDetailsAsync(Customer customer, KeyPerformanceIndicator selectedKpi, List<KeyPerformanceIndicator> allKpis, SalesTeam salesTeam)
        {
            Intent intent = CreateIntentForCustomerMenuItem("KpiDetails", customer, salesTeam);
            // List.IndexOf matches by Equals. If selectedKpi is third in allKpis, Position is 2;
            // if it is absent, Position is -1.
            int position = allKpis.IndexOf(selectedKpi);
            intent.PutExtra("Position", position);
            NavigateToNative(intent);
        }

        /// <summary>
        /// For a reference type, default(Activity) is null, so the ActivityInternalId extra is
        /// added only when an activity with an ID is supplied.
        /// </summary>
        public async Task NavigateToStartActivityAsync(Customer customer, Activity activity = default(Activity))
        {
            NavigateToNative(CreateIntentForCustomerMenuItem("StartActivity", customer, null, activity));
        }

        public async Task NavigateToSetLocationAsync(Customer customer, Ixritec.ApplicationLayer.Activities.LocationTypePoint locationTypePoint)
        {
            NavigateToNative(CreateIntentForCustomerMenuItem("SetCustomerLocation", customer, null));
        }

        public async Task NavigateToCustomerRequestsAsync()
        {
            // Sends the "CreateCustomer" navigation type with no customer or sales team extras.
            NavigateToNative(CreateIntentForCustomerMenuItem("CreateCustomer", null, null));
        }

        public async Task NavigateToLoginAsync()
        {
            NavigateToNative(CreateIntentForCustomerMenuItem("Login", null, null));
        }

        public async Task NavigateToCreateTaskAsync(Customer customer, string note)
        {
            Intent intent = CreateIntentForCustomerMenuItem("CreateTask", customer, null);
            intent.PutExtra("Note", note);
            NavigateToNative(intent);
        }

        public async Task NavigateToCreateMessageAsync(Customer customer, string subject, string text)
        {
            Intent intent = CreateIntentForCustomerMenuItem("CreateMessage", customer, null);
            intent.PutExtra("Subject", subject);
            intent.PutExtra("Text", text);
            NavigateToNative(intent);
        }
        
        /// <summary>
        /// Called with a scene ID and a callback, which receives the captured photos or, when the
        /// screen ends without success, an empty result.
        /// </summary>
        public async Task NavigateToNativeRirExternalCameraAsync(Guid sceneId, Action<MonitoringDirExternalCameraResult> resultFromNativeRirSceneCapture)
        {
            await Ixritec.ApplicationLayer.ApplicationSessionContext.Instance.Logger.LogNoticeAsync("NavigateToNativeRirExternalCameraAsync start");
            // The callback and the event subscription are set before the activity starts, so the
            // result cannot arrive before anything is listening.
            this._resultFromNativeRirSceneCapture = resultFromNativeRirSceneCapture;
            this._webViewActivity.WebActivityResult += HandleOnAndroiActivityOnWebActivityResult;
            Intent intent = CreateIntentForNavigationType("RirSceneCapture");
            // The scene ID is sent as a string, and the handler parses it back with Guid.Parse.
            intent.PutExtra("SceneId", sceneId.ToString());
            NavigateForResultToNative(intent, RirExternalCameraRequestCode);
        }

        public async Task NavigateToTaskAsync(Customer customer, Ixritec.ApplicationLayer.Tasks.ExecutionTask task)
        {
            Intent intent = CreateIntentForCustomerMenuItem("Task", customer, null);
            // TaskInternalId.Value throws InvalidOperationException when the task has no internal
            // ID.
            intent.PutExtra("TaskInternalId", task.TaskInternalId.Value);
            NavigateToNative(intent);
        }

        public async Task NavigateToDepositAsync(bool isEndDay)
        {
            Intent intent = CreateIntentForNavigationType("Deposit");
            intent.PutExtra("IsEndDay", isEndDay);
            NavigateToNative(intent);
        }

        public async Task NavigateToActivityDashboardAsync()
        {
            Intent intent = CreateIntentForNavigationType("ActivityDashboard");
            NavigateToNative(intent);
        }

        /// <summary>
        /// Uses an explicit component of package plus class name, so the intent resolves only to
        /// that activity in the configured package.
        /// </summary>
        private Intent CreateNavigationIntent(string activityName)
        {
            Intent intent = new Intent();
            intent.SetComponent(new ComponentName(_packageName, activityName));
            return intent;
        }

        /// <summary>
        /// Every dispatcher intent names its target screen in the "NavigationType" extra.
        /// </summary>
        private Intent CreateIntentForNavigationType(string navigationType)
        {
            Intent intent = CreateNavigationIntent(NavigationFromOneCodebaseActivity);
            intent.PutExtra("NavigationType", navigationType);
            return intent;
        }

        /// <summary>
        /// Each ID extra is added only when its argument is non-null. The activity ID is added only
        /// when the activity also has a value for ActivityInternalId.
        /// </summary>
        private Intent CreateIntentForCustomerMenuItem(string navigationType, Customer customer, SalesTeam salesTeam,
            Activity activity = null)
        {
            Intent intent = CreateIntentForNavigationType(navigationType);
            if (customer != null)
            {
                intent.PutExtra("CustomerInternalId", customer.CustomerInternalId);
            }

            if (salesTeam != null)
            {
                intent.PutExtra("SalesTeamInternalId", salesTeam.BlSalesTeam.SalesTeamInternalId);
            }

            if (activity != null)
            {
                if (activity.ActivityInternalId != null)
                {
                    intent.PutExtra("ActivityInternalId", activity.ActivityInternalId.Value);
                }
            }

            return intent;
        }
        
        /// <summary>
        /// Item1 is the request code, Item2 the result code and Item3 the returned intent. Only
        /// results with RirExternalCameraRequestCode and a stored callback are handled.
        /// </summary>
        private async void HandleOnAndroiActivityOnWebActivityResult(object sender, Tuple<int, global::Android.App.Result, global::Android.Content.Intent> e)
        {
            if (_resultFromNativeRirSceneCapture != null && e.Item1 == RirExternalCameraRequestCode && e.Item2 == global::Android.App.Result.Ok)
            {
                await Ixritec.ApplicationLayer.ApplicationSessionContext.Instance.Logger.LogNoticeAsync("HandleOnAndroiActivityOnWebActivityResult start OK");
                Intent intent = e.Item3;
                global::Android.OS.Bundle extras = intent.Extras;
                // Copies every bundle entry into a dictionary keyed by extra name. If the intent
                // has no extras this is null and the callback is never invoked.
                Dictionary<string,object> parameters = extras?.KeySet().ToDictionary(key => key, key => extras.Get(key));
                if (parameters != null)
                {
                    // SceneId is required: the dictionary indexer throws KeyNotFoundException if
                    // it is missing, and Guid.Parse throws FormatException if it is malformed.
                    string sceneIdStr = parameters["SceneId"].ToString();
                    Guid? sceneId = Guid.Parse(sceneIdStr);
                    List<MonitoringDirExternalCameraPhoto> photosPath = new List<MonitoringDirExternalCameraPhoto>();
                    // Every extra whose key starts with "Photos" is read as one photo.
                    foreach (var photo in parameters.Where(x => x.Key.StartsWith("Photos")))
                    {
                        // Each value must be "path;x;y". For example, "p.jpg;10;20" gives Path
                        // "p.jpg", AxisX 10 and AxisY 20. Fewer than three parts, or non-integer
                        // axes, throw.
                        string[] photoData = photo.Value.ToString().Split(';');
                        MonitoringDirExternalCameraPhoto photoPath = new MonitoringDirExternalCameraPhoto
                        {
                            Path = photoData[0], AxisX = int.Parse(photoData[1]), AxisY = int.Parse(photoData[2])
                        };
                        photosPath.Add(photoPath);
                    }
                    decimal leftOverlapPercentage = 0;
                    decimal rightOverlapPercentage = 0;
                    // Overlap values are read only when more than one photo came back. Otherwise
                    // both stay 0, as they also do when a key is absent.
                    if (photosPath.Count > 1)
                    {
                        if (parameters.ContainsKey("LeftOverlapPercentage"))
                        {
                            // The extra is read as a float and converted to decimal. The
                            // dictionary is used only to check that the key exists.
                            leftOverlapPercentage = Convert.ToDecimal(extras.GetFloat("LeftOverlapPercentage"));
                            await Ixritec.ApplicationLayer.ApplicationSessionContext.Instance.Logger.LogNoticeAsync(
                                $"LeftOverlapPercentage value : {leftOverlapPercentage}");
                        }

                        if (parameters.ContainsKey("RightOverlapPercentage"))
                        {
                            rightOverlapPercentage = Convert.ToDecimal(extras.GetFloat(
                                "RightOverlapPercentage"));
                            await Ixritec.ApplicationLayer.ApplicationSessionContext.Instance.Logger.LogNoticeAsync(
                                $"RightOverlapPercentage value : {rightOverlapPercentage}");
                        }
                    }
                    // StitchedPhotoPath is required in a successful result; a missing key throws
                    // KeyNotFoundException.
                    var stitchedPhotoPath = parameters["StitchedPhotoPath"].ToString();

                    var result = new MonitoringDirExternalCameraResult
                    {
                        SceneId = sceneId.Value,
                        PhotosInfo = photosPath,
                        StitchedPhotoPath = stitchedPhotoPath,
                        LeftOverlapPercentage = leftOverlapPercentage,
                        RightOverlapPercentage = rightOverlapPercentage
                    };

                    _resultFromNativeRirSceneCapture.Invoke(result);
                }
            }
            else if (_resultFromNativeRirSceneCapture != null && e.Item1 == RirExternalCameraRequestCode)
            {
                await Ixritec.ApplicationLayer.ApplicationSessionContext.Instance.Logger.LogNoticeAsync("HandleOnAndroiActivityOnWebActivityResult start");
                var intent = e.Item3;
                var extras = intent?.Extras;
                var parameters = extras?.KeySet().ToDictionary(key => key, key => extras.Get(key));
                if(parameters != null)
                {
                    string sceneIdStr = parameters["SceneId"].ToString();
                    var sceneId = Guid.Parse(sceneIdStr);
                    // Reports the scene with an empty photo list. The stitched path and overlap
                    // values are left at their defaults.
                    var result = new MonitoringDirExternalCameraResult
                    {
                        SceneId = sceneId,
                        PhotosInfo = new List<MonitoringDirExternalCameraPhoto>()
                    };
                    this._resultFromNativeRirSceneCapture(result);
                }
            }

            // Runs after every event, matching or not, so each subscription is removed on the
            // first result the activity reports.
            _webViewActivity.WebActivityResult -= HandleOnAndroiActivityOnWebActivityResult;
        }

        /// <summary>
        /// The result comes back through WebActivityResult, which the scene-capture method
        /// subscribes to before calling this.
        /// </summary>
        private void NavigateForResultToNative(Intent intent, int requestCode)
        {
            this._webViewActivity.StartActivityForResult(intent, requestCode);
        }
        
        /// <summary>
        /// Fire-and-forget start: no result is expected.
        /// </summary>
        private void NavigateToNative(Intent intent)
        {
            _webViewActivity.StartActivity(intent);
        }
    }
}
