/*
 * Starts the Android platform in two phases. InitAsync needs no activity and registers the
 * platform's service implementations as singletons in the shared container. FormsInitAsync runs
 * once an activity and its saved state exist: it sets up image loading, registers screen info
 * bound to that activity, and then initializes Xamarin.Essentials and Xamarin.Forms. Neither
 * method awaits anything, so both finish synchronously.
 */
using Android.App;
using Android.OS;
using REMUI.Common.Infrastructure;
using Xamarin.Forms;
using Xamarin.Essentials;
using FFImageLoading.Forms.Platform;
using System.Threading.Tasks;
using REMUI.Android.Lib.Navigation;
using REMUI.Common.DI;
using REMUI.Common.Infrastructure.Web;
using REMUI.Xamarin.Common.Media;
using REMUI.Common.Infrastructure.Web.IO;
using REMUI.Android.Lib.Infrastructure.IO;
using REMUI.Common.Media;
using REMUI.Common.Navigation;
using REMUI.Common.Pages;

namespace REMUI.Android.Lib.Infrastructure
{
    public class AndroidInitializer : IPlatformInitializer
    {
        public async Task InitAsync()
        {
            // Every registration here goes through TryRegisterSingleton with a factory delegate,
            // unlike the plain RegisterSingleton used for IScreenInfo in FormsInitAsync.
            Container.Instance.TryRegisterSingleton<IRemuiBasePageFactory>(() => new RemuiBasePageFactory());
            Container.Instance.TryRegisterSingleton<IFormsNavigation>(() => new AndroidXamarinFormsNavigation());
            Container.Instance.TryRegisterSingleton<INativeNavigation>(() => new AndroidNativeNavigation());
            Container.Instance.TryRegisterSingleton<INativeCommunication>(() => new AndroidNativeCommunication());
            Container.Instance.TryRegisterSingleton<ICoreState>(() => new AndroidCoreState());
            Container.Instance.TryRegisterSingleton<IHttpClientFactory>(() => new AndroidHttpClientFactory());
            Container.Instance.TryRegisterSingleton<ICamera>(() => new MediaGalleryCamera());
            Container.Instance.TryRegisterSingleton<IPlatform>(() => new AndroidPlatform());
            Container.Instance.TryRegisterSingleton<INavigationResultSetter>(() => new NavigationResultSetter());
            Container.Instance.TryRegisterSingleton<IFileLauncher>(() => new AndroidFileLauncher());
            Container.Instance.TryRegisterSingleton<IFileGetter>(() => new FileGetter());
            Container.Instance.TryRegisterSingleton<IFilePicker>(() => new AndroidFilePicker());
        }

        public async Task FormsInitAsync(Activity activity, Bundle bundle)
        {
            // The flag is passed to CachedImageRenderer.Init, which sets up FFImageLoading's
            // cached image rendering for Forms.
            bool useDiskForHttpsCache = true;

            CachedImageRenderer.Init(useDiskForHttpsCache);

            // This is registered here rather than in InitAsync because ScreenInfo is built from
            // the activity passed to this method.
            Container.Instance.RegisterSingleton<IScreenInfo>(() => new ScreenInfo(activity));

            // Essentials is initialized before Forms, and both calls receive the same activity and
            // bundle.
            global::Xamarin.Essentials.Platform.Init(activity, bundle);

            global::Xamarin.Forms.Forms.Init(activity, bundle);
        }
    }
}
