// Stand-in for Xamarin.Forms' Android platform start (Forms.Init): the host has no screen, so it only keeps the activity.
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static Context Context { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            Context = activity;
            IsInitialized = true;
        }
    }
}
