/*
 * Declares running a given action against the Intent that triggered it.
 */
using Android.Content;

namespace Ixritec.SalesFolderService.Client.MonoAndroid.SalesFolderActionExecuting
{
    public interface ISalesFolderActionExecutor
    {
        void Execute(ISalesFolderAction action, Intent intent);
    }
}
