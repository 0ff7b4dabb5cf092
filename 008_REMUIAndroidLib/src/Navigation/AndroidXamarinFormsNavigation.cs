/*
 * Goes back by finishing the current Android activity, and reports no current page to callers.
 */
using System.Threading.Tasks;
using REMUI.Common;
using REMUI.Common.Navigation;
using Xamarin.Essentials;

namespace REMUI.Android.Lib.Navigation
{
    internal class AndroidXamarinFormsNavigation : IFormsNavigation
    {
        public Task NavigateBackAsync(int count = 1)
        {
            Platform.CurrentActivity.Finish();
            return Task.CompletedTask;
        }

        public Task<IBasePage> GetCurrentPageAsync()
        {
            return Task.FromResult<IBasePage>(null);
        }
    }
}
