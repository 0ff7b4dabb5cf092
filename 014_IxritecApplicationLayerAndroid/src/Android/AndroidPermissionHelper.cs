using Android;
using Android.App;
using Android.Content.PM;
using AndroidX.Core.Content;

namespace Ixritec.ApplicationLayer.Android.Android
{
    /// <summary>
    /// Android permission helper class. Permissions are same as specified on Android for internal enum <code>Manifest.Permission</code>.
    /// </summary>
    class AndroidPermissionHelper
    {
        public const string PermissionAccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";

        /// <summary>
        /// Only fine location is checked; coarse permission alone reports false.
        /// </summary>
        internal static bool HasLocationPermission()
        {
            return HasPermissionTo(PermissionAccessFineLocation);
        }

        private static bool HasPermissionTo(string permissionName)
        {
            Permission permissionResult = ContextCompat.CheckSelfPermission(Application.Context, permissionName);
            return permissionResult == Permission.Granted;
        }
    }
}
