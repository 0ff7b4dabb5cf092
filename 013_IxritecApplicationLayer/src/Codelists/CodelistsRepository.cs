/*
 * Loads codelist items inside work queued through CustomTaskScheduler.Schedule and wraps each
 * business-layer item in a CodelistItem. The result is returned as a CollectionPresenter once the
 * work has finished. The two methods differ only in whether LoadItems receives a filter. Callers
 * pass delegates, so the collection and the filter are both obtained inside the scheduled work and
 * not on the caller's context.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BlCodelists = Ixritec.BusinessLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using System;
using Ixritec.BusinessLayer.Codelists;

namespace Ixritec.ApplicationLayer.Codelists
{
    class CodelistsRepository
    {
        internal async Task<CollectionPresenter<CodelistItem>> GetCodelistValuesAsync(Func<BlCodelists.CodelistItemCollection> getCodelistItemCollectionFunc)
        {
            // This list is filled inside the scheduled delegate and is read only after the await
            // completes.
            List<CodelistItem> codelistItems = new List<CodelistItem>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var databaseSearch = getCodelistItemCollectionFunc.Invoke();
                // LoadItems runs before enumeration, so the foreach sees the loaded items.
                databaseSearch.LoadItems();
                foreach (var codelistItem in databaseSearch)
                {
                    codelistItems.Add(new CodelistItem(codelistItem));
                }
            });
            return new CollectionPresenter<CodelistItem>(codelistItems);
        }

        internal async Task<CollectionPresenter<CodelistItem>> GetCodelistValueWithFilterAsync(Func<BlCodelists.CodelistItemCollection> getCodelistItemCollectionFunc, Func<CodelistItemCollectionFilterBuilder> getFilterFunc)
        {
            var codelistItems = new List<CodelistItem>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var databaseSearch = getCodelistItemCollectionFunc.Invoke();
                // The filter delegate is invoked only here, inside the scheduled work and after
                // the collection has been obtained.
                databaseSearch.LoadItems(getFilterFunc.Invoke());
                foreach (var codelistItem in databaseSearch)
                {
                    codelistItems.Add(new CodelistItem(codelistItem));
                }
            });
            return new CollectionPresenter<CodelistItem>(codelistItems);
        }
    }
}
