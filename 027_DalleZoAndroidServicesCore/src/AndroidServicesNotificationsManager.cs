/*
 * Keeps one shared record per background service kind of whether that service is active and what
 * status line it reports, and turns those records into one combined Android status-bar
 * notification. Callers use the Instance singleton and call GetUpdatedNotification whenever a
 * service changes state. That call stores the new state first, then either builds a notification
 * listing every active service's text or cancels it when none is active. All services share one
 * NotificationId, so each update replaces the same notification, and tapping it opens the package
 * given by ParentAppPackageName.
 */
using Android.App;
using Android.Content;
using Android.OS;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalleZo.AndroidServices.Core
{
    public class AndroidServicesNotificationsManager
    {
        /// <summary>
        /// Channel id that is registered on API 26 and later and attached to the builder; it is a
        /// public mutable field, so changing it makes later calls create and use a channel with the
        /// new id.
        /// </summary>
        public string CHANNEL_ID = "com.syrinex.re.services.foregroundservicechannel";
        private const string NotificationTitle = "Zalnovan RE Enterprise Services";

        // these tuples hold a boolean value that denotes the active state of the service and a string which holds the updated info message
        Tuple<bool, string> _rallatoServiceActivityAndText;
        Tuple<bool, string> _syncServiceActivityAndText;
        Tuple<bool, string> _printServiceActivityAndText;
        Tuple<bool, string> _salesFolderServiceActivityAndText;
        Tuple<bool, string> _pushNotificationServiceActivityAndText;
        Tuple<bool, string> _remuiServiceActivityAndText;

        /// <summary>
        /// Created on first read of Instance; all per-service state lives in this one object, so
        /// every caller updates the same combined status.
        /// </summary>
        private static AndroidServicesNotificationsManager _instance;
        private AndroidServicesNotificationsManager()
        {
            // Every service starts inactive with empty text, so MustNotificationRemainVisible is
            // false until some service reports itself active.
            _rallatoServiceActivityAndText = new Tuple<bool, string>(false, string.Empty);
            _syncServiceActivityAndText = new Tuple<bool, string>(false, string.Empty);
            _printServiceActivityAndText = new Tuple<bool, string>(false, string.Empty);
            _salesFolderServiceActivityAndText = new Tuple<bool, string>(false, string.Empty);
            _pushNotificationServiceActivityAndText = new Tuple<bool, string>(false, string.Empty);
            _remuiServiceActivityAndText = new Tuple<bool, string>(false, string.Empty);
        }

        public static AndroidServicesNotificationsManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AndroidServicesNotificationsManager();
                }
                return _instance;
            }
        }

        public int NotificationId
        {
            // Fixed id shared by every service; Notify and Cancel both use it, so one service's
            // update or cancel acts on the single combined notification.
            get { return 1000; }
        }

        /// <summary>
        /// Records the new state for serviceType, then either returns a freshly built notification
        /// when at least one service is active, or cancels the notification and returns null. The
        /// logger is optional, and each log call checks it for null.
        /// </summary>
        public Notification GetUpdatedNotification(Context context, NotificationManager notificationManager, AndroidServiceType serviceType, bool isActive, string text, AndroidLogger logger)
        {
            Notification notification = null;

            if (logger != null)
            {
                logger.LogNotice("GetUpdatedNotification AndroidServiceType : " + serviceType.ToString());
            }

            // update the notification texts based on the servicetype
            SetTextAndActivityForService(serviceType, text, isActive);

            // get parent app package name 
            var parentAppPackage = ParentAppPackageName.Instance.Get();

            if (logger != null)
            {
                logger.LogNotice("GetUpdatedNotification parentAppPackage : " + parentAppPackage);
            }

            // check if any services are active to make it necessary to show an active notification
            var mustNotificationRemainVisible = MustNotificationRemainVisible();

            if (logger != null)
            {
                logger.LogNotice("GetUpdatedNotification mustNotificationRemainVisible : " + mustNotificationRemainVisible.ToString());
            }

            // Example: if only Printing was active and Printing now reports isActive false, every
            // flag is false, so the else branch cancels the notification and null is returned.
            if (mustNotificationRemainVisible)
            {
                if (logger != null)
                {
                    logger.LogNotice("GetUpdatedNotification MustNotificationRemainVisible");
                }

                // text for notification
                var notificationText = GetTextForNotification();

                // intent for notification
                var notificationIntent = context.PackageManager
                                         .GetLaunchIntentForPackage(parentAppPackage);

                notificationIntent.SetPackage(null);
                notificationIntent.AddFlags(ActivityFlags.ResetTaskIfNeeded);

                // Request code 0 with the Immutable flag; tapping the notification starts the
                // parent app's launch activity.
                var pendingIntent = PendingIntent.GetActivity(context, 0, notificationIntent, PendingIntentFlags.Immutable);

                var notificationBuilder = new Notification.Builder(context);
                // The list cannot be empty here because at least one service is active, so First()
                // succeeds. The collapsed view shows the first active service's text, and the
                // expanded BigTextStyle shows them all, one per line. Example: sync reports
                // "Syncing 3 orders" and print reports "Printing", giving collapsed "Syncing 3
                // orders" and two expanded lines.
                notificationBuilder.SetContentText(notificationText.First());
                notificationBuilder.SetStyle(new Notification.BigTextStyle().BigText(string.Join(Environment.NewLine, notificationText)));
                notificationBuilder.SetContentTitle(NotificationTitle);
                notificationBuilder.SetSmallIcon(Resource.Drawable.ic_syrinex_spark);
                notificationBuilder.SetContentIntent(pendingIntent);

                // check api level
                if ((int)Build.VERSION.SdkInt >= 26)
                {

                    if (logger != null)
                    {
                        logger.LogNotice("GetUpdatedNotification with channel");
                    }

                    // Creating the channel on every call is allowed, because Android keeps an
                    // existing channel with the same id and does not change its importance.
                    var channel = new NotificationChannel(CHANNEL_ID, NotificationTitle, NotificationImportance.Low);
                    channel.Description = NotificationTitle;

                    notificationManager.CreateNotificationChannel(channel);

                    notificationBuilder.SetChannelId(CHANNEL_ID);

                    // On this branch the notification is only built and returned; Notify is called
                    // only in the older-API branch.
                    notification = notificationBuilder.Build();
                }
                else
                {
                    if (logger != null)
                    {
                        logger.LogNotice("GetUpdatedNotification withot channel");
                    }

                    // Before channels existed, importance is set per notification through its
                    // priority, and this branch posts the notification itself under
                    // NotificationId.
                    notificationBuilder.SetPriority((int)NotificationPriority.Low);
                    notification = notificationBuilder.Build();
                    notificationManager.Notify(NotificationId, notification);
                }
            }
            else
            {
                // remove notification if none of the service require it anymore
                notificationManager.Cancel(NotificationId);
            }
            if (logger != null)
            {
                logger.LogNotice("GetUpdatedNotification Ended");
            }

            return notification;
        }

        /// <summary>
        /// True if any of the six services is marked active; the stored texts play no part.
        /// </summary>
        public bool MustNotificationRemainVisible()
        {
            return _rallatoServiceActivityAndText.Item1 ||
                   _syncServiceActivityAndText.Item1 ||
                   _printServiceActivityAndText.Item1 ||
                   _salesFolderServiceActivityAndText.Item1 ||
                   _pushNotificationServiceActivityAndText.Item1 ||
                   _remuiServiceActivityAndText.Item1;
        }

        /// <summary>
        /// Gathers the text of each active service in a fixed order (sync, Rallato, print, sales
        /// folder, push, Remui), which differs from the field order. Null text becomes an empty
        /// string, so string.Join and First never see null.
        /// </summary>
        private List<string> GetTextForNotification()
        {
            var notificationText = new List<string>();

            if (_syncServiceActivityAndText.Item1)
            {
                notificationText.Add(_syncServiceActivityAndText.Item2 ?? string.Empty);
            }
            if (_rallatoServiceActivityAndText.Item1)
            {
                notificationText.Add(_rallatoServiceActivityAndText.Item2 ?? string.Empty);
            }
            if (_printServiceActivityAndText.Item1)
            {
                notificationText.Add(_printServiceActivityAndText.Item2 ?? string.Empty);
            }
            if (_salesFolderServiceActivityAndText.Item1)
            {
                notificationText.Add(_salesFolderServiceActivityAndText.Item2 ?? string.Empty);
            }
            if (_pushNotificationServiceActivityAndText.Item1)
            {
                notificationText.Add(_pushNotificationServiceActivityAndText.Item2 ?? string.Empty);
            }
            if (_remuiServiceActivityAndText.Item1)
            {
                notificationText.Add(_remuiServiceActivityAndText.Item2 ?? string.Empty);
            }

            return notificationText;
        }

        /// <summary>
        /// Replaces the tuple of the matching service with the new flag and text. A serviceType
        /// with no case leaves all state unchanged, so the following decision uses the old flags.
        /// </summary>
        private void SetTextAndActivityForService(AndroidServiceType serviceType, string text, bool isActive)
        {
            switch (serviceType)
            {
                case AndroidServiceType.Rallato:
                    _rallatoServiceActivityAndText = new Tuple<bool, string>(isActive, text);
                    break;
                case AndroidServiceType.Printing:
                    _printServiceActivityAndText = new Tuple<bool, string>(isActive, text);
                    break;
                case AndroidServiceType.Synchronization:
                    _syncServiceActivityAndText = new Tuple<bool, string>(isActive, text);
                    break;
                case AndroidServiceType.SalesFolder:
                    _salesFolderServiceActivityAndText = new Tuple<bool, string>(isActive, text);
                    break;
                case AndroidServiceType.PushNotification:
                    _pushNotificationServiceActivityAndText = new Tuple<bool, string>(isActive, text);
                    break;
                case AndroidServiceType.Remui:
                    _remuiServiceActivityAndText = new Tuple<bool, string>(isActive, text);
                    break;
            }
        }
    }
}
