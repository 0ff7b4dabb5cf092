using REMUI.Common.Infrastructure.Web.IO;

namespace REMUI.Android.Lib.Infrastructure.IO;

/// <summary>
/// Picks files for the web UI; the WebView's own file chooser (ExtendedWebChromeClient) does the
/// picking, so there is nothing platform specific left here.
/// </summary>
public class AndroidFilePicker : IFilePicker
{
}
