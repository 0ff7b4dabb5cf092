/*
 * Maps an action name to an ISalesFolderAction that an executor can then run against an Intent.
 */
using Ixritec.SalesFolderService.Client.MonoAndroid.SalesFolderActionExecuting;

namespace Ixritec.SalesFolderService.Client.MonoAndroid.SalesFolderActionCreating
{
    public interface ISalesFolderActionFactory
    {
        ISalesFolderAction Create(string actionName);
    }
}
