/*
 * Loads business-layer codelist collections on CustomTaskScheduler and returns their items as
 * application-layer items inside a CollectionPresenter. Each method fills a local list inside the
 * scheduled delegate and builds the presenter only after the await, so the list is complete before
 * it is exposed. The collection passed in is itself reloaded, either with or without the given
 * filter builder.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Codelists;
using CodelistItem = Ixritec.ApplicationLayer.Codelists.CodelistItem;

namespace Ixritec.ApplicationLayer.Core
{
    static class CodelistItemCollectionExtensions
    {
        /// <summary>
        /// Loads all items without a filter. An empty collection yields an empty presenter.
        /// </summary>
        internal static async Task<CollectionPresenter<CodelistItem>> GetCodelistValuesAsync(this CodelistItemCollection collection)
        {
            List<CodelistItem> codelistItems = new List<CodelistItem>();

            await CustomTaskScheduler.Schedule(delegate
            {
                CodelistItemCollection blCollection = collection;

                blCollection.LoadItems();
                codelistItems.AddRange(blCollection.Select(x => new CodelistItem(x)));

            });

            return new CollectionPresenter<CodelistItem>(codelistItems);
        }

        /// <summary>
        /// Follows the same pattern as GetCodelistValuesAsync, but loads no-visit reasons through
        /// the filter builder and wraps each one as an ActivityNoVisitReasonCodelistItem.
        /// </summary>
        internal static async Task<CollectionPresenter<ActivityNoVisitReasonCodelistItem>> GetActivityNoVisitReasonCodelistValuesAsync(this NoVisitReasonCodelistItemCollection collection, NoVisitReasonCodelistItemCollectionFilterBuilder filterBuilder)
        {
            List<ActivityNoVisitReasonCodelistItem> codelistItems = new List<ActivityNoVisitReasonCodelistItem>();

            await CustomTaskScheduler.Schedule(delegate
            {
                NoVisitReasonCodelistItemCollection blCollection = collection;
                blCollection.LoadItems(filterBuilder);
                codelistItems.AddRange(blCollection.Select(x => new ActivityNoVisitReasonCodelistItem(x)));

            });

            return new CollectionPresenter<ActivityNoVisitReasonCodelistItem>(codelistItems);
        }

        /// <summary>
        /// Loads only the items the filter builder selects and wraps each one as a CodelistItem.
        /// </summary>
        internal static async Task<CollectionPresenter<CodelistItem>> GetFilteredCodelistValuesAsync(this CodelistItemCollection collection, CodelistItemCollectionFilterBuilder filterBuilder)
        {
            List<CodelistItem> codelists = new List<CodelistItem>();
            await CustomTaskScheduler.Schedule(delegate
            {
                CodelistItemCollection blCollection = collection;
                blCollection.LoadItems(filterBuilder);
                codelists.AddRange(blCollection.Select(x => new CodelistItem(x)));

            });

            return new CollectionPresenter<CodelistItem>(codelists);
        }
    }
}
