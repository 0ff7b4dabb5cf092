using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using System;
using Object = Java.Lang.Object;

namespace REMUI.Android.Lib.Infrastructure.Keyboard;

/// <summary>
/// Works out the on-screen keyboard height in density-independent units on every global layout pass
/// of the activity's decor view. It raises KeyboardHeightChanged only when the value changes. The
/// height is the display height minus the bottom of the visible window frame, adjusted for a
/// display cutout on API 28 and higher. The result is then divided by screen density. When the
/// input method is not accepting text, the height is reported as 0, once. Registration happens in
/// the constructor, and removal happens in Dispose.
/// </summary>
internal class KeyboardListener : Object, ViewTreeObserver.IOnGlobalLayoutListener
{
    private readonly Activity _activity;
    private InputMethodManager _inputMethodManager;
    /// <summary>
    /// Last height that was raised, used to drop repeated layout passes with no change. It starts
    /// at 0, so a first height of 0 is never raised.
    /// </summary>
    private double _actualKeyboardHeight;

    public KeyboardListener(Activity activity)
    {
        _activity = activity;
        ObtainInputManager();
        // Fails fast rather than registering a listener that could never fire.
        if (_activity?.Window?.DecorView?.ViewTreeObserver == null)
        {
            throw new InvalidOperationException($"{GetType().FullName}.Constructor: The _activity or a follow up variable is null!");
        }

        _activity.Window.DecorView.ViewTreeObserver.AddOnGlobalLayoutListener(this);
    }

    private void ObtainInputManager()
    {
        _inputMethodManager = (InputMethodManager)_activity.GetSystemService(Context.InputMethodService);
    }

    internal event EventHandler<double> KeyboardHeightChanged;

    /// <summary>
    /// Layout passes happen very often, so the method exits early while nobody is subscribed.
    /// During that time _actualKeyboardHeight is not updated.
    /// </summary>
    public void OnGlobalLayout()
    {
        if (KeyboardHeightChanged == null)
        {
            return;
        }

        // A zero handle means the Java peer of the service was released, so the manager is fetched
        // again before it is used.
        if (_inputMethodManager.Handle == IntPtr.Zero)
        {
            ObtainInputManager();
        }

        if (_inputMethodManager.IsAcceptingText)
        {
            var size = new Point();
            _activity.WindowManager?.DefaultDisplay?.GetSize(size);
            // Despite its name, statusBarHeight holds the full display height in pixels from
            // GetSize. It stays 0 if the window manager or display is null.
            var statusBarHeight = size.Y;

            var view = _activity.Window.DecorView.RootView;
            if (view == null)
            {
                return;
            }

            var frame = new Rect();
            view.GetWindowVisibleDisplayFrame(frame);

            float height;

            if (Build.VERSION.SdkInt >= BuildVersionCodes.P)
            {
                var cutout = view.RootWindowInsets?.DisplayCutout;
                // If the cutout has a bottom safe inset, that inset is added; otherwise the top
                // inset is added. For example, a display height of 2000 with bottom inset 50 and
                // frame bottom 1200 gives 850 pixels.
                height = cutout == null ? statusBarHeight - frame.Bottom : cutout.SafeInsetBottom > 0 ? statusBarHeight + cutout.SafeInsetBottom - frame.Bottom : statusBarHeight + cutout.SafeInsetTop - frame.Bottom;
            }
            else
            {
                height = statusBarHeight - frame.Bottom;
            }

            // Converts pixels to dp. For example, 800 pixels at density 2.5 becomes 320. If the
            // system density cannot be read, the value falls back to 1.
            var val = global::Android.Content.Res.Resources.System?.DisplayMetrics?.Density;
            var convertedValue = val == null ? (float?)null : height / val;
            var value = convertedValue ?? 1;
            // A visible frame lower than the display height would give a negative number, so the
            // value is clamped to 0.
            if (value < 0)
            {
                value = 0;
            }

            //this condition prevent sending the same event again and again when layout is called which is mainly to keyboard show\keyboard hide\split window scenario
            if (Math.Abs(value - _actualKeyboardHeight) > double.Epsilon)
            {
                _actualKeyboardHeight = value;
                OnKeyboardHeightChanged(value);
            }
        }
        else
        {
            // Reports the keyboard as hidden only if a non-zero height was reported before.
            if (_actualKeyboardHeight > double.Epsilon)
            {
                _actualKeyboardHeight = 0;
                OnKeyboardHeightChanged(0);
            }
        }
    }

    protected virtual void OnKeyboardHeightChanged(double e)
    {
        var handler = KeyboardHeightChanged;
        handler?.Invoke(this, e);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The decor view may already be gone during teardown, so removal is skipped rather
            // than throwing.
            if (_activity?.Window?.DecorView?.ViewTreeObserver != null)
            {
                _activity.Window.DecorView.ViewTreeObserver.RemoveOnGlobalLayoutListener(this);
            }

            _inputMethodManager?.Dispose();

            _actualKeyboardHeight = 0;
        }

        base.Dispose(disposing);
    }
}
