/*
 * Keeps, in memory, the intent id of each pending cancel keyed by file id, with int.MinValue as
 * the key for a cancel of all files. Lookups and removals fall back to that key.
 */
using System.Collections.Generic;

namespace Ixritec.SalesFolderService.Client.MonoAndroid.SalesFolderActionExecuting.Cancelling
{
    public class CancelActionStore : ICancelActionStore
    {
        private const int CancelAllId = int.MinValue;
        private readonly Dictionary<int, string> cancelActionStore = new Dictionary<int, string>();

        public void Add(int fileId, string cancleActionId)
        {
            cancelActionStore.Add(fileId, cancleActionId);
        }

        public void AddWithoutFileId(string cancleActionId)
        {
            Add(CancelAllId, cancleActionId);
        }

        /// <summary>
        /// Example: with {5:"a", MinValue:"b"}, GetActionId(5) is "a" and GetActionId(7) is "b";
        /// with neither key present the indexer throws KeyNotFoundException.
        /// </summary>
        public string GetActionId(int fileId)
        {
            return cancelActionStore.ContainsKey(fileId)
                ? cancelActionStore[fileId]
                : cancelActionStore[CancelAllId];
        }

        public void Remove(int fileId)
        {
            if (cancelActionStore.ContainsKey(fileId))
            {
                cancelActionStore.Remove(fileId);
            }
            else
            {
                cancelActionStore.Remove(CancelAllId);
            }
        }

        public void RemoveAll()
        {
            cancelActionStore.Clear();
        }       
    }
}
