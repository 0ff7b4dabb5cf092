/*
 * Turns a shared page abstraction into the Android-specific provider with a plain cast.
 */
using REMUI.Android.Lib.Navigation;
using REMUI.Common.Pages;

namespace REMUI.Android.Lib.Infrastructure.Extensions;

public static class RemuiBasePageExtensions
{
    public static IWebViewActivityProvider ToPlatform(this IRemuiBasePage remuiBasePage)
    {
        // A page that does not implement IWebViewActivityProvider throws InvalidCastException, and
        // a null page comes back as null.
        return (IWebViewActivityProvider)remuiBasePage;
    }
}
