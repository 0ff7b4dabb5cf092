/*
 * Hosts a WebView whose page is picked by the "ViewType" intent extra. OnCreate starts the
 * infrastructure, resolves the web context and page-source factory from the container, builds the
 * page source from the intent extras, registers its view context, creates the WebView and adds a
 * notification client before loading the URL with its cookies. Resume-after-native-navigation and
 * back presses are sent as notification messages to that client, keyed by _hashCode.
 * OnActivityResult hands file-chooser results back to the page and passes other results to the
 * media handler and WebActivityResult subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using REMUI.Android.Lib.Infrastructure;
using REMUI.Android.Lib.Infrastructure.Extensions;
using REMUI.Common.Data.Web.Helpers;
using REMUI.Common.Data.Web.Notifications;
using REMUI.Common.DI;
using REMUI.Common.Infrastructure.Web.Contexts;
using REMUI.Common.Infrastructure.Web.Data;
using REMUI.Common.Infrastructure.Web.Notifications;
using REMUI.Common.Navigation;
using Ixritec.ApplicationLayer;
using Ixritec.ApplicationLayer.Android;
using Xamarin.Essentials;
using Config = Android.Content.Res.Configuration;

namespace REMUI.Android.Lib.Navigation
{
    [Activity(Label = "WebViewActivity", Name = "com.remui.WebViewActivity", Exported = true, WindowSoftInputMode = SoftInput.AdjustResize, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.ScreenLayout | ConfigChanges.KeyboardHidden | ConfigChanges.Keyboard | ConfigChanges.Density | ConfigChanges.FontScale)]
    public class WebViewActivity : Activity
    {
        /// <summary>
        /// Tags the file chooser's StartActivityForResult call so OnActivityResult can tell its
        /// result apart from every other request.
        /// </summary>
        private const int FILE_CHOOSER_REQUEST_CODE = 1000;

        private WebView? _webView;

        private IWebPageSourceBuilderFactory? _webPageSourceBuilderFactory;
        private WebPageSource? _webPageSource;

        private IWebContext? _webContext;

        /// <summary>
        /// Pending callback from the page's file chooser; OnFileChooserOpen sets it, and
        /// OnActivityResult consumes it once and clears it.
        /// </summary>
        private IValueCallback? _filePathCallback;

        /// <summary>
        /// Set by HandleOnNavigatedToNative and consumed by the next OnResume; _wasRemuiStoped
        /// additionally records that the handler stopped RemuiStartup and a restart is due.
        /// </summary>
        private bool _wasNavigatedToNative;

        private bool _wasRemuiStoped;

        /// <summary>
        /// Key for this activity's client on the notification channel; the ??= in OnCreate keeps
        /// the first value, and the later uses of .Value assume OnCreate has already assigned it.
        /// </summary>
        private int? _hashCode;

        private bool _isDisposed;

        public event EventHandler<Tuple<int, Result, Intent?>>? WebActivityResult;

        protected override async void OnResume()
        {
            base.OnResume();
            // Only a resume that follows a navigation to native is reported; the flag is cleared
            // first so a later plain resume does not notify again.
            if (_webContext != null && _wasNavigatedToNative)
            {
                _wasNavigatedToNative = false;
                // Restarts only when HandleOnNavigatedToNative stopped RemuiStartup, then clears
                // the flag so the next return does not restart again.
                if (_wasRemuiStoped)
                {
                    await RemuiStartup.StartWaitIfNeededAsync(Intent, this); 
                    _wasRemuiStoped = false;
                }
                await _webContext.NotificationChannel.NotifyAsync(
                    _hashCode!.Value,
                    new NotificationMessage { Message = NavigationNotificationMessageType.NativeForegrounded.ToString() });
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// base.OnBackPressed is not called, so the default close does not happen; the press is
        /// only forwarded to the page as a notification.
        /// </summary>
        public override async void OnBackPressed()
        {
            if (_webContext != null)
            {
                await _webContext.NotificationChannel.NotifyAsync(_hashCode!.Value,
                    new NotificationMessage
                    {
                        Message = NavigationNotificationMessageType.HardwareBackButtonPressed.ToString()
                    });
            }
        }

        protected override async void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The order matters: InitRemuiInfrastructureThings must run before
            // CreateWebPageSourceAsync, which uses the resolved factory. The web context must also
            // exist before SetWebApiViewContext and AddClient use it.
            _hashCode ??= GetHashCode();
            ActionBar?.Hide();
            Platform.Init(this, savedInstanceState);
            await RemuiStartup.StartWaitIfNeededAsync(Intent, this);
            NativeMedia.Platform.Init(this, savedInstanceState);
            InitRemuiInfrastructureThings();
            await CreateWebPageSourceAsync();
            SetWebApiViewContext();
            InitWebView();
            _webContext!.NotificationChannel.AddClient(_hashCode!.Value);
            SetWebViewSource();
        }

        protected override async void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent? intent)
        {
            // The parsed chooser result goes straight back to the page, and the early return keeps
            // it from reaching the media handler or WebActivityResult subscribers.
            if (requestCode == FILE_CHOOSER_REQUEST_CODE)
            {
                var result = WebChromeClient.FileChooserParams.ParseResult((int)resultCode, intent);
                _filePathCallback!.OnReceiveValue(result);
                _filePathCallback = null;
                return;
            }

            if (NativeMedia.Platform.CheckCanProcessResult(requestCode,resultCode,intent))
            {
                NativeMedia.Platform.OnActivityResult(requestCode, resultCode, intent);
            }

            // Holds the result until the application layer reports it has started, so subscribers
            // are not invoked before CORE is up.
            if (!AndroidApplicationLayerState.Instance.IsStarted)
            {
                await ApplicationSessionContext.Instance.Logger.LogNoticeAsync("CORE is not started and waiting to start!");
                await TaskHelper.WaitWhileAsync(() => !AndroidApplicationLayerState.Instance.IsStarted, "CORE is not started!");
            }
            await ApplicationSessionContext.Instance.Logger.LogNoticeAsync(string.Format("OnActivityResult {0} start", requestCode));
            WebActivityResult?.Invoke(this, new Tuple<int, Result, Intent?>(requestCode, resultCode, intent));
            base.OnActivityResult(requestCode, resultCode, intent);
        }

        private void SetWebApiViewContext()
        {
            if (_webPageSource?.Context != null)
            {
                _webContext!.SetViewContext<IWebApiViewContext>(_webPageSource!.Context!);
            }
        }

        protected override async void OnDestroy()
        {
            base.OnDestroy();
            // A finishing activity disposes everything and stops RemuiStartup. Otherwise only the
            // view context and the navigation handler are detached, while the WebView and the
            // channel client are left in place.
            if (IsFinishing)
            {
                Dispose(false);
                await RemuiStartup.StopAsync(this);
            }
            else
            {
                RemoveCurrentWebViewContext();
                NavigationService.Instance.NavigatedToNative -= HandleOnNavigatedToNative;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            DisposeInternal();
        }

        private void DisposeInternal()
        {
            // The guard lets cleanup run once, even though Dispose is reached both from OnDestroy
            // and from other Dispose calls.
            if (!_isDisposed)
            {
                _isDisposed = true;
                _webPageSource?.Context?.Dispose();
                _webView?.Destroy();
                _webView?.Dispose();
                NavigationService.Instance.NavigatedToNative -= HandleOnNavigatedToNative;
                _webContext!.NotificationChannel.RemoveClient(_hashCode!.Value);
            }
        }

        private void RemoveCurrentWebViewContext()
        {
            if (_webPageSource?.Context != null)
            {
                _webContext!.RemoveViewContext<IWebApiViewContext>(_webPageSource!.Context!);
            }
        }

        private void SetWebViewSource()
        {
            // Without a URL, nothing is loaded and the cookies are not set either.
            if (_webPageSource!.Url != null)
            {
                foreach (var cookie in _webPageSource.Cookies)
                {
                    CookieManager.Instance!.SetCookie(cookie.Secure && !cookie.Domain.StartsWith("https") ? "https://" + cookie.Domain : cookie.Domain, cookie.ToPlatform());
                }
                _webView!.LoadUrl(_webPageSource.Url.AbsoluteUri);
            }
        }

        private void InitWebView()
        {
            // The WebView is created once per activity instance; later calls keep the existing
            // view and its settings.
            if (_webView == null)
            {
                WebView.SetWebContentsDebuggingEnabled(false);
                _webView = new WebView(this);
                _webView.Settings!.JavaScriptEnabled = true;
                _webView.Settings!.DomStorageEnabled = true;
                _webView.Settings!.MediaPlaybackRequiresUserGesture = false;
                _webView.SetWebViewClient(new ExtendedWebViewClient());
                _webView.SetWebChromeClient(new ExtendedWebChromeClient(OnFileChooserOpen));
                CookieManager.Instance?.SetAcceptCookie(true);
                CookieManager.Instance?.SetAcceptThirdPartyCookies(_webView, true);
                SetContentView(_webView);
            }
        }

        private void OnFileChooserOpen(Intent intent, IValueCallback filePathCallback)
        {
            _filePathCallback = filePathCallback;
            StartActivityForResult(intent, FILE_CHOOSER_REQUEST_CODE);
        }

        private async Task CreateWebPageSourceAsync()
        {
            var intentBundle = Intent!.Extras;
            // Flattens the intent extras into a key-to-value map; when there are no extras,
            // parameters is null and the check below throws.
            Dictionary<string, object>? parameters = intentBundle?.KeySet()?.ToDictionary(key => key, key => intentBundle.Get(key)!);
            if (parameters == null || !parameters.ContainsKey("ViewType") || parameters["ViewType"] == null)
            {
                throw new ArgumentException("Required intent parameter 'ViewType' is missing!");
            }
            // The ViewType text is parsed into the enum, so an unknown name makes Enum.Parse
            // throw. The full parameter map is then passed to the builder for that view type.
            _webPageSource = await _webPageSourceBuilderFactory!.Create((ViewType)Enum.Parse(typeof(ViewType), parameters["ViewType"]!.ToString()!)).BuildAsync(parameters);
        }

        private void InitRemuiInfrastructureThings()
        {
            _webContext = Container.Instance.Resolve<IWebContext>();
            _webPageSourceBuilderFactory = Container.Instance.Resolve<IWebPageSourceBuilderFactory>();
            // Removing before adding keeps exactly one subscription of this handler, even if this
            // method runs more than once on the same instance.
            NavigationService.Instance.NavigatedToNative -= HandleOnNavigatedToNative;
            NavigationService.Instance.NavigatedToNative += HandleOnNavigatedToNative;
        }

        private async void HandleOnNavigatedToNative(object? sender, bool withStopRemui)
        { 
            _wasNavigatedToNative = true;
            // Only a navigation that requests a stop shuts down RemuiStartup; the flag tells
            // OnResume to start it again.
            if (withStopRemui)
            {
                await RemuiStartup.StopAsync(this);
                _wasRemuiStoped = true;
            }
        }
    }


}
