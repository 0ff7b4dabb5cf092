// Stand-in for Android.Views, Android.Webkit and the display parts of Android.Util: the host has no screen; a WebView only logs the pages it would show, and the window reports a fixed 1920x1200 display at density 1.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View()
        {
        }

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; private set; }

        public View RootView
        {
            // This is always the view itself, because the stub keeps no view tree. Android returns
            // the topmost view of the hierarchy the view is attached to.
            get { return this; }
        }

        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();

        public WindowInsets RootWindowInsets
        {
            get { return new WindowInsets(); }
        }

        public void GetWindowVisibleDisplayFrame(Rect outRect)
        {
            outRect.Left = 0;
            outRect.Top = 0;
            outRect.Right = Display.WidthPixels;
            outRect.Bottom = Display.HeightPixels;
        }
    }

    public class WindowInsets : Java.Lang.Object
    {
        public DisplayCutout DisplayCutout
        {
            get { return null; }
        }
    }

    public class DisplayCutout : Java.Lang.Object
    {
        public int SafeInsetTop { get; private set; }

        public int SafeInsetBottom { get; private set; }
    }

    public class ViewTreeObserver : Java.Lang.Object
    {
        private readonly List<IOnGlobalLayoutListener> _listeners = new List<IOnGlobalLayoutListener>();

        public bool IsAlive
        {
            get { return true; }
        }

        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener)
        {
            // Listeners are only stored, and nothing here ever calls OnGlobalLayout. Android calls
            // each one after every global layout pass.
            _listeners.Add(listener);
        }

        public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener listener)
        {
            _listeners.Remove(listener);
        }

        public interface IOnGlobalLayoutListener
        {
            void OnGlobalLayout();
        }
    }

    public class Display : Java.Lang.Object
    {
        internal const int WidthPixels = 1920;
        internal const int HeightPixels = 1200;

        public void GetSize(Point outSize)
        {
            outSize.X = WidthPixels;
            outSize.Y = HeightPixels;
        }
    }

    public class WindowManager : Java.Lang.Object
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    public class Window : Java.Lang.Object
    {
        public View DecorView { get; } = new View();

        public void SetSoftInputMode(SoftInput mode)
        {
        }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
    }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEventActions Action { get; set; }

        public float X { get; set; }

        public float Y { get; set; }

        public float GetX()
        {
            return X;
        }

        public float GetY()
        {
            return Y;
        }
    }
}

namespace Android.Views.InputMethods
{
    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>
        /// The host has no soft keyboard.
        /// </summary>
        public bool IsAcceptingText
        {
            get { return false; }
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 1;

        public int WidthPixels { get; set; } = Android.Views.Display.WidthPixels;

        public int HeightPixels { get; set; } = Android.Views.Display.HeightPixels;
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            // Sp is scaled by Density just like Dip. Android scales Sp by the metrics' scaled
            // density instead, which also follows the user's font size setting.
            return unit == ComplexUnitType.Px ? value : value * metrics.Density;
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string ReadCalendar = "android.permission.READ_CALENDAR";
        }
    }
}

namespace Android.Webkit
{
    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }

        public bool DomStorageEnabled { get; set; }

        public bool MediaPlaybackRequiresUserGesture { get; set; }
    }

    /// <summary>
    /// No page is rendered; each page asked for is written to the log.
    /// </summary>
    public class WebView : Android.Views.View
    {
        public WebView(Context context)
            : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        public string Url { get; private set; }

        public static void SetWebContentsDebuggingEnabled(bool enabled)
        {
        }

        public void LoadUrl(string url)
        {
            Url = url;
            Android.Util.Log.Info("WebView", "LoadUrl " + url);
        }

        /// <summary>
        /// The client is dropped, so its ShouldOverrideUrlLoading is never called. In Android the
        /// view asks the client before following a navigation.
        /// </summary>
        public void SetWebViewClient(WebViewClient client)
        {
        }

        public void SetWebChromeClient(WebChromeClient client)
        {
        }

        public void Destroy()
        {
        }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            return false;
        }
    }

    public class PermissionRequest : Java.Lang.Object
    {
        public const string ResourceVideoCapture = "android.webkit.resource.VIDEO_CAPTURE";

        private readonly string[] _resources;

        public PermissionRequest(string[] resources)
        {
            _resources = resources;
        }

        public string[] GetResources()
        {
            return _resources;
        }

        public void Grant(string[] resources)
        {
        }

        public void Deny()
        {
        }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual void OnPermissionRequest(PermissionRequest request)
        {
            request.Deny();
        }

        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams)
        {
            return false;
        }

        public abstract class FileChooserParams : Java.Lang.Object
        {
            public abstract Intent CreateIntent();

            /// <summary>
            /// The chosen file's URI from the result intent, or null when nothing was chosen.
            /// </summary>
            public static Android.Net.Uri[] ParseResult(int resultCode, Intent data)
            {
                if (resultCode != (int)Android.App.Result.Ok || data?.Data == null)
                {
                    return null;
                }

                return new[] { data.Data };
            }
        }
    }

    public class CookieManager : Java.Lang.Object
    {
        private readonly Dictionary<string, List<string>> _cookies = new Dictionary<string, List<string>>();

        public static CookieManager Instance { get; } = new CookieManager();

        public void SetAcceptCookie(bool accept)
        {
        }

        public void SetAcceptThirdPartyCookies(WebView webView, bool accept)
        {
        }

        public void SetCookie(string url, string value)
        {
            lock (_cookies)
            {
                List<string> values;
                if (!_cookies.TryGetValue(url, out values))
                {
                    values = new List<string>();
                    _cookies.Add(url, values);
                }

                // Each value is appended under the exact URL string given, so setting the same
                // cookie again adds a second copy. Android instead replaces a cookie of the same
                // name, and when reading it matches URLs by domain and path.
                values.Add(value);
            }
        }

        public string GetCookie(string url)
        {
            lock (_cookies)
            {
                List<string> values;
                return _cookies.TryGetValue(url, out values) ? string.Join("; ", values) : null;
            }
        }
    }
}
