/*
 * Extends the file-keyed action store with recording an action that applies to no single file.
 */
namespace Ixritec.SalesFolderService.Client.MonoAndroid.SalesFolderActionExecuting.Cancelling
{
    public interface ICancelActionStore : IActionStore
    {
        void AddWithoutFileId(string actionId);
    }
}
