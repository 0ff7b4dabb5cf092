/*
 * Holds the parameter dictionary for a web view page. Disposing it releases nothing.
 */
using System.Collections.Generic;
using REMUI.Common.Pages;
using REMUI.Android.Lib.Navigation;

namespace REMUI.Android.Lib
{
    internal class WebViewActivityProvider : IWebViewActivityProvider
    {
        public Dictionary<string, object> Parameters { get; set; }


        public void Dispose()
        {
        }
    }
}
