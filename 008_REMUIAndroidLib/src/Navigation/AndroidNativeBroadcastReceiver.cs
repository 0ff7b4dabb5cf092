/*
 * Listens for broadcasts with the action "ixritec.oneCodebase.dir.test" and only logs a notice
 * saying whether the Android application layer has started. It never reads the intent's contents.
 */
using System;
using Android.App;
using Android.Content;
using Ixritec.ApplicationLayer.Android;
using Ixritec.ApplicationLayer;

namespace REMUI.Android.Lib.Navigation
{
    /// <summary>
    /// Exported = false means broadcasts from other apps are not delivered here.
    /// </summary>
    [BroadcastReceiver(Name = "REMUI.Android.Lib.Navigation.AndroidNativeBroadcastReceiver", Enabled = true, Exported = false)]
    [IntentFilter(new[] { "ixritec.oneCodebase.dir.test" })]
    public class AndroidNativeBroadcastReceiver : BroadcastReceiver
    {
        // The method is async void because the override must return void. Android treats the
        // receive as finished once this returns at its first await, which may be before the log
        // call completes.
        public override async void OnReceive(Context context, Intent intent)
        {
            if (AndroidApplicationLayerState.Instance.IsStarted)
            {
                await ApplicationSessionContext.Instance.Logger.LogNoticeAsync("AndroidNativeBroadcastReceiver OnReceive isStarted");
            }
            else
            {
                await ApplicationSessionContext.Instance.Logger.LogNoticeAsync("AndroidNativeBroadcastReceiver OnReceive isNotStarted");
            }
        }
    }
}
