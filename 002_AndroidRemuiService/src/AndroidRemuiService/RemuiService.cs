/*
 * An exported Android service takes start, stop and initialize intents and drives RemuiStartup to
 * match. OnStartCommand hands each intent to StartAsync without awaiting it, and a static one-slot
 * semaphore makes the handlers run one at a time. If the intent carries a notification
 * description, the service moves to the foreground before starting or initializing. After each
 * command it sends a broadcast: Started after start, and Stopped after stop or initialize.
 * Failures are logged and are not rethrown.
 */
using Android.App;
using Android.Content;
using Android.OS;
using System;
using DalleZo.AndroidServices.Core;

// logging
using DalleZo.Core.Implementations.Logging;
using REMUI.Android.Lib.Infrastructure;
using System.Threading;
using System.Threading.Tasks;
using Android.Content.PM;

namespace AndroidRemuiService;

[Service
    (Name = "androidRemuiService.RemuiService",
    Exported = true,
    ForegroundServiceType = ForegroundService.TypeDataSync)]
[IntentFilter
    (new[] { ActionTypeName.Start, ActionTypeName.Stop, ActionTypeName.Initialize })]
internal class RemuiService : Service
{
    private const string ServiceFolderName = "OCB";
    private const string ServiceLoggerName = "RemuiService";
    private const string NotificationDescriptionExtraName = "NotificationDescription";
    private static AndroidLogger _logger;
    private Context _context;
    private ExplicitBroadcastSender _broadcastSender;
    // True only between a completed RemuiStartup.StartAsync and the next completed StopAsync, so
    // repeated Start or Stop intents skip the startup call.
    private bool _isStarted;
    // Static with a count of 1, so command handling is serialized across every instance, and each
    // intent waits until the previous handler releases it.
    private readonly static SemaphoreSlim Semaphore = new SemaphoreSlim(1);

    public override void OnCreate()
    {
        base.OnCreate();

        _isStarted = false;
        _context = Application.Context;
        _logger = new AndroidServicesEnvironment(ServiceFolderName, LogLevel.Information)
            .GetLogger(ServiceLoggerName);
        _broadcastSender = new ExplicitBroadcastSender(_context);
    }

    public override IBinder OnBind(Intent intent)
    {
        // Returning null means clients cannot bind, so they control the service only through start
        // intents.
        return null;
    }

    public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
    {
        // Not awaited, so this returns before the command is handled, and StartAsync must catch
        // its own exceptions.
        StartAsync(intent);

        // With Sticky, the system may recreate the service with a null intent, and StartAsync then
        // only logs.
        return StartCommandResult.Sticky;
    }

    private async Task StartAsync(Intent intent)
    {
        await Semaphore.WaitAsync();
        try
        {
            LocalizationPreferences.PreventLinkerFromStrippingCommonLocalizationReferences();

            _logger.LogNotice("OnStartCommand started with action: " + intent?.Action);

            if (intent != null)
            {
                if (intent.Action == ActionTypeName.Start)
                {
                        // A duplicate Start skips the startup call but still sends Started, so
                        // callers get a reply either way.
                        if (_isStarted == false)
                        {
                            var NotificationDescription = TryGetStringExtra(intent, NotificationDescriptionExtraName);

                            // With no description, the service starts without a foreground
                            // notification.
                            if (!String.IsNullOrEmpty(NotificationDescription))
                            {
                                StartServiceInForeground(NotificationDescription);
                            }
                        
                            await RemuiStartup.StartAsync(intent, _context);
                            // Set only after startup succeeds, so if StartAsync throws, the flag
                            // stays false, no Started broadcast is sent, and the next Start
                            // retries.
                            _isStarted = true;
                        }
                        
                        SendBroadCast(BroadcastAction.Started);
                }
                else if (intent.Action == ActionTypeName.Stop)
                {
                        if (_isStarted == true)
                        {
                            await RemuiStartup.StopAsync();
                            _isStarted = false;
                        }

                        SendBroadCast(BroadcastAction.Stopped);
                }
                else if (intent.Action == ActionTypeName.Initialize)
                {
                    // Initialize neither checks nor changes _isStarted, so it runs InitAsync every
                    // time.
                    var NotificationDescription = TryGetStringExtra(intent, NotificationDescriptionExtraName);

                    if (!String.IsNullOrEmpty(NotificationDescription))
                    {
                        StartServiceInForeground(NotificationDescription);
                    }

                    await RemuiStartup.InitAsync(intent, _context);

                    SendBroadCast(BroadcastAction.Stopped);
                }
            }

            _logger.LogNotice("OnStartCommand end");
        }
        catch (Exception ex)
        {
            // Nobody awaits the task, so logging is the only record of a failure.
            _logger.LogError($"OnStartCommand failed: {ex}");
        }
        finally
        {
            // Released in finally so that a failed command does not block later ones.
            Semaphore.Release();
        }
    }

    private void StartServiceInForeground(string notificationDescription)
    {
        var notificationsManager = AndroidServicesNotificationsManager.Instance;
        var notificationManager = (NotificationManager)_context.GetSystemService(Context.NotificationService);

        var notification = notificationsManager.GetUpdatedNotification(
            Application, notificationManager, AndroidServiceType.LocationBackground,
            isActive: true, notificationDescription, _logger);

        StartForeground(notificationsManager.NotificationId, notification);
    }

    private void SendBroadCast(string broadCastAction)
    {
        // The intent carries only the action and no extras.
        var intent = new Intent(broadCastAction);
        _broadcastSender.Send(intent);
    }

    private static string TryGetStringExtra(Intent intent, string extraDataName)
    {
        // Returns null when the extra is absent, and callers treat null and empty alike through
        // IsNullOrEmpty.
        return intent.GetStringExtra(extraDataName);
    }
}
