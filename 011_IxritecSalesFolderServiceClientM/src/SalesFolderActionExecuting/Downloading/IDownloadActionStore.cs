/*
 * Declares the download action store as an IActionStore that adds no members of its own.
 */
namespace Ixritec.SalesFolderService.Client.MonoAndroid.SalesFolderActionExecuting.Downloading
{
    public interface IDownloadActionStore : IActionStore
    {
    }
}
