/*
 * WebView chrome client that grants a page's camera request only when the app already holds the
 * Android camera permission. File-chooser requests go to a caller-supplied action, together with
 * the callback that receives the chosen files.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Webkit;
using AndroidX.Core.Content;
using Application = Android.App.Application;

namespace REMUI.Android.Lib
{
    internal class ExtendedWebChromeClient : WebChromeClient
    {
        private readonly Action<Intent, IValueCallback> _callback;

        public ExtendedWebChromeClient(Action<Intent, IValueCallback> callback) => _callback = callback;

        public override void OnPermissionRequest(global::Android.Webkit.PermissionRequest request)
        {
            if (request != null)
            {
                bool grant = false;
                // A null resource list is treated as empty, so the request falls through to the
                // base handling.
                var resources = request.GetResources() ?? new string[] { };
                foreach (string resource in resources)
                {
                    if (resource == PermissionRequest.ResourceVideoCapture &&
                        ContextCompat.CheckSelfPermission(Application.Context, global::Android.Manifest.Permission.Camera) == Permission.Granted)
                    {
                        grant = true;
                    }
                }

                if (grant)
                {
                    // Only video capture is granted; other resources requested alongside it, such
                    // as audio, are not granted.
                    request.Grant(new string[] { PermissionRequest.ResourceVideoCapture });
                    return;
                }

                // Reached when video capture was not requested or camera permission is missing,
                // for example for an audio-only request.
                base.OnPermissionRequest(request);
            }
        }
        public override bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams)
        {
            var intent = fileChooserParams.CreateIntent();
            _callback(intent, filePathCallback);

            // Returning true tells WebView the chooser is handled, so the supplied action is
            // responsible for invoking filePathCallback.
            return true;
        }
    }
}
