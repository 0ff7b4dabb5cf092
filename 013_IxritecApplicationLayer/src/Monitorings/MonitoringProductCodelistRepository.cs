/*
 * Loads share-of-shelf product codelists for a category question and wraps them as
 * IShareOfShelfMonitoringProductCodelist items in a CollectionPresenter. Every entry point first
 * builds a codelist filter for codelists where the question's business-layer share-of-shelf
 * question is answered in the subtree. Inside CustomTaskScheduler.Schedule it then obtains the
 * collection, either from a caller-supplied function or from the answer's business object, loads
 * it with that filter, and wraps each item in a historical or editable wrapper bound to the
 * question. Only one level of each collection is read. The editable mapping helper returns early
 * on a null collection, which leaves the result empty.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Monitorings.Questions;
using Ixritec.ApplicationLayer.Monitorings.CategoryQuestions;
using Ixritec.BusinessLayer.Monitorings;
using BlMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.MonitoringQuestion;

namespace Ixritec.ApplicationLayer.Monitorings
{
    internal class MonitoringProductCodelistRepository
    {
        /// <summary>
        /// Historical overload that takes its collection from getCodelistCollectionFunc. The
        /// function is called inside the scheduled work, not on the calling thread. Each loaded
        /// codelist is wrapped as a HistoricalShareOfShelfMonitoringProductCodelist bound to
        /// sosMonitoringQuestion.
        /// </summary>
        internal static async Task<CollectionPresenter<IShareOfShelfMonitoringProductCodelist>> GetProductCodelistSubCodelistsAsync(CategoryQuestions.ShareOfShelfMonitoringCategoryQuestion sosMonitoringQuestion,
                                                                                                                                HistoricalMonitoringAnswer historicalMonitoringAnswer,
                                                                                                                                Func<HistoricalMonitoringProductCodelistCollection> getCodelistCollectionFunc)
        {
            List<IShareOfShelfMonitoringProductCodelist> productCodelists = new();

            MonitoringProductCodelistCollectionFilterBuilder filter = new();
            // The filter is configured on the calling thread before scheduling; the scheduled
            // delegate only reads it when loading.
            filter.FilterMonitoringProductCodelistsWhereQuestionIsAnsweredInSubtree(sosMonitoringQuestion.BlShareOfShelfMonitoringCategoryQuestion);

            await CustomTaskScheduler.Schedule(() =>
            {
                HistoricalMonitoringProductCodelistCollection productBrandCollection = getCodelistCollectionFunc();
                productBrandCollection.LoadItems(filter);

                // The wrapper lambda captures sosMonitoringQuestion, so every returned item refers
                // to the same question.
                GetAllHistoricalProductCodelists(productCodelists, productBrandCollection, (codelist) => new HistoricalShareOfShelfMonitoringProductCodelist(codelist, sosMonitoringQuestion));
            });

            return new CollectionPresenter<IShareOfShelfMonitoringProductCodelist>(productCodelists);
        }

        /// <summary>
        /// Editable overload that takes its collection from getCodelistsCollectionFunc. It applies
        /// the same answered-in-subtree filter and produces
        /// EditableShareOfShelfMonitoringProductCodelist wrappers.
        /// </summary>
        internal static async Task<CollectionPresenter<IShareOfShelfMonitoringProductCodelist>> GetProductCodelistSubCodelistsAsync(CategoryQuestions.ShareOfShelfMonitoringCategoryQuestion sosMonitoringQuestion, Func<EditableMonitoringProductCodelistCollection> getCodelistsCollectionFunc)
        {
            List<IShareOfShelfMonitoringProductCodelist> productCodelists = new();

            MonitoringProductCodelistCollectionFilterBuilder filter = new();
            filter.FilterMonitoringProductCodelistsWhereQuestionIsAnsweredInSubtree(sosMonitoringQuestion.BlShareOfShelfMonitoringCategoryQuestion);

            await CustomTaskScheduler.Schedule(() =>
            {
                EditableMonitoringProductCodelistCollection productBrandCollection = getCodelistsCollectionFunc();
                productBrandCollection.LoadItems(filter);

                GetAllEditableProductCodelists(productCodelists, productBrandCollection, (codelist) => new EditableShareOfShelfMonitoringProductCodelist(codelist, sosMonitoringQuestion));
            });

            return new CollectionPresenter<IShareOfShelfMonitoringProductCodelist>(productCodelists);
        }

        /// <summary>
        /// Adds one wrapper per item of an already loaded collection, in enumeration order. It does
        /// not descend into children; the caller must call LoadItems first.
        /// </summary>
        private static void GetAllHistoricalProductCodelists(List<IShareOfShelfMonitoringProductCodelist> productCodelists,
                                                                HistoricalMonitoringProductCodelistCollection codelistCollection,
                                                                Func<HistoricalMonitoringProductCodelist, HistoricalShareOfShelfMonitoringProductCodelist> createCodelist)
        {
            foreach (var codelist in codelistCollection)
            {
                productCodelists.Add(createCodelist(codelist));
            }
        }

        /// <summary>
        /// A null collection returns immediately and leaves productBrands unchanged, so the
        /// caller's presenter ends up empty instead of the call throwing.
        /// </summary>
        private static void GetAllEditableProductCodelists(List<IShareOfShelfMonitoringProductCodelist> productBrands,
                                                            EditableMonitoringProductCodelistCollection productCodelistCollection,
                                                            Func<EditableMonitoringProductCodelist, EditableShareOfShelfMonitoringProductCodelist> createCodelist)
        {
            if (productCodelistCollection is null)
            {
                return;
            }

            foreach (var brand in productCodelistCollection)
            {
                productBrands.Add(createCodelist(brand));
            }
        }

        /// <summary>
        /// Reads the codelists from the editable answer's business object. The null-conditional
        /// load and the helper's null check together turn a missing collection into an empty
        /// presenter.
        /// </summary>
        internal static async Task<CollectionPresenter<IShareOfShelfMonitoringProductCodelist>> GetAllProductCodelistAsync(CategoryQuestions.ShareOfShelfMonitoringCategoryQuestion sosMonitoringQuestion,
                                                                                                                                EditableMonitoringAnswer editableMonitoringAnswer)
        {
            List<IShareOfShelfMonitoringProductCodelist> productCodelists = new();

            MonitoringProductCodelistCollectionFilterBuilder filter = new();
            filter.FilterMonitoringProductCodelistsWhereQuestionIsAnsweredInSubtree(sosMonitoringQuestion.BlShareOfShelfMonitoringCategoryQuestion);

            await CustomTaskScheduler.Schedule(() =>
            {
                editableMonitoringAnswer.BlEditableMonitoringAnswer.MonitoringProductCodelists?.LoadItems(filter);

                GetAllEditableProductCodelists(productCodelists, editableMonitoringAnswer.BlEditableMonitoringAnswer.MonitoringProductCodelists, (codelist) => new EditableShareOfShelfMonitoringProductCodelist(codelist, sosMonitoringQuestion));
            });

            return new CollectionPresenter<IShareOfShelfMonitoringProductCodelist>(productCodelists);
        }

        /// <summary>
        /// Reads the codelists from the historical answer's business object. Unlike the editable
        /// overload, there is no null guard on MonitoringProductCodelist before LoadItems.
        /// </summary>
        internal static async Task<CollectionPresenter<IShareOfShelfMonitoringProductCodelist>> GetAllProductCodelistAsync(CategoryQuestions.ShareOfShelfMonitoringCategoryQuestion sosMonitoringQuestion,
                                                                                                                                HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            List<IShareOfShelfMonitoringProductCodelist> productCodelists = new();

            MonitoringProductCodelistCollectionFilterBuilder filter = new();
            filter.FilterMonitoringProductCodelistsWhereQuestionIsAnsweredInSubtree(sosMonitoringQuestion.BlShareOfShelfMonitoringCategoryQuestion);

            await CustomTaskScheduler.Schedule(() =>
            {
                historicalMonitoringAnswer.BlHistoricalMonitoringAnswer.MonitoringProductCodelist.LoadItems(filter);

                GetAllHistoricalProductCodelists(productCodelists, historicalMonitoringAnswer.BlHistoricalMonitoringAnswer.MonitoringProductCodelist, (codelist) => new HistoricalShareOfShelfMonitoringProductCodelist(codelist, sosMonitoringQuestion));
            });

            return new CollectionPresenter<IShareOfShelfMonitoringProductCodelist>(productCodelists);
        }
    }
}
