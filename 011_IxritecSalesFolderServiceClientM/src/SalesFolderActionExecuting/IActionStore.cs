/*
 * Declares a store that links file ids to action ids, with lookup, per-file removal and clearing.
 */
using Android.Content;
using Android.OS;
using Java.IO;

namespace Ixritec.SalesFolderService.Client.MonoAndroid.SalesFolderActionExecuting
{
    public interface IActionStore
    {
        void Add(int fileId, string actionId);
        string GetActionId(int fileId);
        void Remove(int fileId);
        void RemoveAll();
    }
}
