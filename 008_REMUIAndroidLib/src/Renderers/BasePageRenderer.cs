/*
 * Page renderer that reports each touch-down to pages implementing ITouchingTracker with capture
 * enabled. It converts pixel coordinates to device-independent units, subtracting the top
 * safe-area inset, and then lets normal dispatch continue.
 */
using System;
using Android.Content;
using Android.Views;
using REMUI.Common.Infrastructure;
using REMUI.Xamarin.Common.Pages.TouchingTracker;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace REMUI.Android.Lib.Renderers
{
    internal class BasePageRenderer : PageRenderer
    {
        private readonly IScreenInfo _screenInfo;

        public BasePageRenderer(Context context) : base(context)
        {
            // The screen info is resolved once from the DI container when the renderer is
            // constructed.
            _screenInfo = Common.DI.Container.Instance.Resolve<IScreenInfo>();
        }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            if (Element is ITouchingTracker touchingTracker)
            {
                if (touchingTracker.CaptureTouchEvents && e.Action == MotionEventActions.Down)
                {
                    // Raw pixels are divided by density, then the inset is subtracted from Y. For
                    // example, density 2.75 and raw (275, 550) with an inset of 24 give (100,
                    // 176).
                    touchingTracker.Touch(new TouchingTrackerEventArgs(new Point(e.GetX() / DeviceDisplay.MainDisplayInfo.Density, e.GetY() / DeviceDisplay.MainDisplayInfo.Density - _screenInfo.SafeAreaTopInset), TouchTrackingActionType.AndroidPageRenderer));
                }
            }

            // Base dispatch always runs, so tracking never consumes the event.
            return base.DispatchTouchEvent(e);
        }
    }

}
