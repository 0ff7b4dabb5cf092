/*
 * WebView client that handles link navigation by loading each requested URL into the same view.
 */
using Android.Graphics;
using Android.Webkit;

namespace REMUI.Android.Lib
{
    public class ExtendedWebViewClient : WebViewClient
    {
        public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            view.LoadUrl(request.Url.ToString());
            return false;
        }
    }
}
