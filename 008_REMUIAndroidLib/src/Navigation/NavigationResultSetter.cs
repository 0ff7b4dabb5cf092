using System.Threading.Tasks;
using REMUI.Common.Navigation;
using Xamarin.Essentials;

namespace REMUI.Android.Lib.Navigation
{
    /// <summary>
    /// Sets the current activity's result, which the activity that started it for a result
    /// receives.
    /// </summary>
    internal class NavigationResultSetter : INavigationResultSetter
    {
        public Task SetASync(int resultCode)
        {
            // The integer is cast directly to Android's Result enum. For example, -1 is Ok and 0
            // is Canceled.
            Platform.CurrentActivity.SetResult((global::Android.App.Result)resultCode);
            return Task.CompletedTask;
        }
    }
}
