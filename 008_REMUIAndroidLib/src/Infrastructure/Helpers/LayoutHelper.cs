/*
 * Reads system bar heights in pixels from the platform's own "android" dimension resources. Each
 * method returns 0 when the device defines no such resource.
 */
using Android.Content;

namespace REMUI.Android.Lib.Infrastructure.Helpers;

internal static class LayoutHelper
{
    internal static int GetStatusBarHeight(Context context)
    {
        var height = 0;
        // GetIdentifier returns 0 when the name is not found, which the check below treats as "no
        // status bar size".
        var resourceId = context.Resources.GetIdentifier("status_bar_height", "dimen", "android");

        if (resourceId > 0)
        {
            height = context.Resources.GetDimensionPixelSize(resourceId);
        }

        return height;
    }

    internal static int GetHomeBarHeight(Context context)
    {
        var height = 0;
        // Devices without a navigation bar resource fall through and report 0, so callers subtract
        // nothing.
        var resourceId = context.Resources.GetIdentifier("navigation_bar_height", "dimen", "android");

        if (resourceId > 0)
        {
            height = context.Resources.GetDimensionPixelSize(resourceId);
        }

        return height;
    }
}
