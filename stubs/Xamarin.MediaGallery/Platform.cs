// Stand-in for Xamarin.MediaGallery's Android platform hooks (NativeMedia.Platform): the host has no gallery or camera, so no result is ever its own.
using Android.App;
using Android.Content;
using Android.OS;

namespace NativeMedia
{
    public static class Platform
    {
        internal static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            CurrentActivity = activity;
        }

        /// <summary>
        /// The gallery starts no activity here, so no request code belongs to it.
        /// </summary>
        public static bool CheckCanProcessResult(int requestCode, Result resultCode, Intent intent)
        {
            return false;
        }

        public static void OnActivityResult(int requestCode, Result resultCode, Intent intent)
        {
        }
    }
}
