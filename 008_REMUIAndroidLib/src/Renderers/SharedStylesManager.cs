/*
 * Converts density-independent units to pixels with the context's display metrics. For example, 10
 * dp at density 3 gives 30 px.
 */
using Android.Content;
using Android.Util;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace REMUI.Android.Lib.Renderers
{
    public static class SharedStylesManager
    {
        public static float DpToPixels(Context context, float valueInDp)
        {
            DisplayMetrics metrics = context.Resources.DisplayMetrics;
            return TypedValue.ApplyDimension(ComplexUnitType.Dip, valueInDp, metrics);
        }
    }
}
