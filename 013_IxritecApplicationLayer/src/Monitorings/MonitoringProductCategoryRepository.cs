/*
 * Loads product categories for historical or editable monitoring answers and returns them wrapped
 * in a CollectionPresenter. The internal entry points only choose a filter: either categories
 * whose subtree answer is true for a given question, or, for editable questions, products in the
 * monitoring. They pass that filter to one of three private loaders. Each loader builds a
 * MonitoringProductCategoryCollectionFilterBuilder on the calling thread, then inside
 * CustomTaskScheduler.Schedule loads the business-layer collection and turns every item into a
 * TProductCategory through createCategory. The "All" historical variants also descend recursively
 * into each category's children, while the other variants return only the top level of the
 * collection.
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
using BlHistoricalMonitoringProductCategory = Ixritec.BusinessLayer.Monitorings.HistoricalMonitoringProductCategory;
using BlEditableMonitoringProductCategory = Ixritec.BusinessLayer.Monitorings.EditableMonitoringProductCategory;

namespace Ixritec.ApplicationLayer.Monitorings
{
    internal class MonitoringProductCategoryRepository
    {
        /// <summary>
        /// Returns only the top-level categories of the historical collection that pass the
        /// subtree-answer filter for the question's business-layer question; children are not
        /// visited. createCategory receives each business item together with historicalMonitoring,
        /// so every wrapper is tied to that same answer.
        /// </summary>
        internal static async Task<CollectionPresenter<TProductCategory>> GetHistoricalProductCategoriesForQuestionAsync<TProductCategory, TQuestion>(HistoricalMonitoringAnswer historicalMonitoring,
                                                                                       HistoricalMonitoringProductCategoryCollection historicalMonitoringProductCategoryCollection,
                                                                                       TQuestion question,
                                                                                       Func<BlHistoricalMonitoringProductCategory, HistoricalMonitoringAnswer, TProductCategory> createCategory)
                                                                                       where TProductCategory : HistoricalMonitoringProductCategory
                                                                                       where TQuestion : Questions.MonitoringQuestion
        {
            // The filter lambda captures question and is invoked by the private loader before the
            // scheduled work starts, so question.BlMonitoringQuestion is read on the calling
            // thread.
            return await GetHistoricalProductCategoriesAsync(historicalMonitoring
                                                                    , historicalMonitoringProductCategoryCollection
                                                                    , filter => filter.FilterMonitoringProductCategoriesWhereAnswerOfSubtreeIs(true, question.BlMonitoringQuestion)
                                                                    , createCategory
                                                                    );
        }

        /// <summary>
        /// Uses the same filter as the top-level variant but flattens the whole category tree. Each
        /// matching category is followed by its matching descendants, depth first.
        /// </summary>
        internal static async Task<CollectionPresenter<TProductCategory>> GetAllHistoricalProductCategoriesForQuestionAsync<TProductCategory, TQuestion>(HistoricalMonitoringAnswer historicalMonitoring,
                                                                                     HistoricalMonitoringProductCategoryCollection historicalMonitoringProductCategoryCollection,
                                                                                     TQuestion question,
                                                                                     Func<BlHistoricalMonitoringProductCategory, HistoricalMonitoringAnswer, TProductCategory> createCategory)
                                                                                     where TProductCategory : HistoricalMonitoringProductCategory
                                                                                     where TQuestion : Questions.MonitoringQuestion
        {
            return await GetAllHistoricalProductCategoriesAsync(historicalMonitoring
                                                                    , historicalMonitoringProductCategoryCollection
                                                                    , filter => filter.FilterMonitoringProductCategoriesWhereAnswerOfSubtreeIs(true, question.BlMonitoringQuestion)
                                                                    , createCategory
                                                                    );
        }

        /// <summary>
        /// Category-question counterpart of the flattening variant. The filter uses the question's
        /// share-of-shelf business question instead of a plain monitoring question, and descendants
        /// are included depth first.
        /// </summary>
        internal static async Task<CollectionPresenter<TProductCategory>> GetAllHistoricalProductCategoriesForCategoryQuestionAsync<TProductCategory, TQuestion>(HistoricalMonitoringAnswer historicalMonitoring,
                                                                                HistoricalMonitoringProductCategoryCollection historicalMonitoringProductCategoryCollection,
                                                                                TQuestion question,
                                                                                Func<BlHistoricalMonitoringProductCategory, HistoricalMonitoringAnswer, TProductCategory> createCategory)
                                                                                where TProductCategory : HistoricalMonitoringProductCategory
                                                                                where TQuestion : CategoryQuestions.ShareOfShelfMonitoringCategoryQuestion
        {
            return await GetAllHistoricalProductCategoriesAsync(historicalMonitoring
                                                                    , historicalMonitoringProductCategoryCollection
                                                                    , filter => filter.FilterMonitoringProductCategoriesWhereAnswerOfSubtreeIs(true, question.BlShareOfShelfMonitoringCategoryQuestion)
                                                                    , createCategory
                                                                    );
        }

        /// <summary>
        /// Category-question counterpart of the top-level variant: only the first level of the
        /// historical collection is returned, filtered by the share-of-shelf business question.
        /// </summary>
        internal static async Task<CollectionPresenter<TProductCategory>> GetHistoricalProductCategoriesForCategoryQuestionAsync<TProductCategory, TQuestion>(HistoricalMonitoringAnswer historicalMonitoring,
                                                                        HistoricalMonitoringProductCategoryCollection historicalMonitoringProductCategoryCollection,
                                                                        TQuestion question,
                                                                        Func<BlHistoricalMonitoringProductCategory, HistoricalMonitoringAnswer, TProductCategory> createCategory)
                                                                        where TProductCategory : HistoricalMonitoringProductCategory
                                                                        where TQuestion : CategoryQuestions.ShareOfShelfMonitoringCategoryQuestion
        {
            return await GetHistoricalProductCategoriesAsync(historicalMonitoring
                                                                    , historicalMonitoringProductCategoryCollection
                                                                    , filter => filter.FilterMonitoringProductCategoriesWhereAnswerOfSubtreeIs(true, question.BlShareOfShelfMonitoringCategoryQuestion)
                                                                    , createCategory
                                                                    );
        }

        /// <summary>
        /// Takes no question. The filter is FilterMonitoringProductsInMonitoring, so the result is
        /// independent of any question's answers, and only the top level of the editable collection
        /// is returned.
        /// </summary>
        internal static async Task<CollectionPresenter<TProductCategory>> GetEditableProductCategoriesForQuestionAsync<TProductCategory>(EditableMonitoringAnswer editableMonitoring
                                                                                                                                        , EditableMonitoringProductCategoryCollection editableMonitoringProductCategoryCollection
                                                                                                                                        , Func<BlEditableMonitoringProductCategory, EditableMonitoringAnswer, TProductCategory> createCategory)
                                                                                                                                        where TProductCategory : EditableMonitoringProductCategory
        {
            return await GetEditableProductCategories(editableMonitoring
                                                                        , editableMonitoringProductCategoryCollection
                                                                        , createCategory
                                                                        , filter => filter.FilterMonitoringProductsInMonitoring()
                                                        );
        }

        /// <summary>
        /// The parameter order differs from the historical methods: createCategory comes before
        /// question. Only the top level of the editable collection is returned, filtered by the
        /// share-of-shelf business question.
        /// </summary>
        internal static async Task<CollectionPresenter<TProductCategory>> GetEditableProductCategoriesForCategoryQuestionAsync<TProductCategory, TQuestion>(EditableMonitoringAnswer editableMonitoring
                                                                                                                                        , EditableMonitoringProductCategoryCollection editableMonitoringProductCategoryCollection
                                                                                                                                        , Func<BlEditableMonitoringProductCategory, EditableMonitoringAnswer, TProductCategory> createCategory
                                                                                                                                        , TQuestion question)
                                                                                                                                        where TProductCategory : EditableMonitoringProductCategory
                                                                                                                                        where TQuestion : CategoryQuestions.ShareOfShelfMonitoringCategoryQuestion
        {
            return await GetEditableProductCategories(editableMonitoring
                                                                        , editableMonitoringProductCategoryCollection
                                                                        , createCategory
                                                                        , filter => filter.FilterMonitoringProductCategoriesWhereAnswerOfSubtreeIs(true, question.BlShareOfShelfMonitoringCategoryQuestion)
                                                        );
        }

        /// <summary>
        /// Shared loader for the editable entry points. setFilter is optional: when it is null the
        /// collection is loaded with no filter at all. The method does not recurse into children.
        /// </summary>
        private static async Task<CollectionPresenter<TProductCategory>> GetEditableProductCategories<TProductCategory>(EditableMonitoringAnswer editableMonitoring
                                                                                                                                    , EditableMonitoringProductCategoryCollection editableMonitoringProductCategoryCollection
                                                                                                                                    , Func<BlEditableMonitoringProductCategory, EditableMonitoringAnswer, TProductCategory> createCategory
                                                                                                                                    , Action<MonitoringProductCategoryCollectionFilterBuilder> setFilter)
                                                                                                                                    where TProductCategory : EditableMonitoringProductCategory
        {
            List<TProductCategory> productCategories = new();

            // Stays null when no filter callback was given; the scheduled work uses this null to
            // choose the parameterless LoadItems overload.
            MonitoringProductCategoryCollectionFilterBuilder filter = null;
            if (setFilter != null)
            {
                filter = new MonitoringProductCategoryCollectionFilterBuilder();
                setFilter(filter);
            }

            // Loading, enumeration and createCategory all run inside the scheduled delegate.
            // Awaiting it ensures productCategories is fully filled before the presenter is built
            // from it.
            await CustomTaskScheduler.Schedule(() =>
            {
                if (filter != null)
                {
                    editableMonitoringProductCategoryCollection.LoadItems(filter);
                }
                else
                {
                    editableMonitoringProductCategoryCollection.LoadItems();
                }

                // Enumeration follows the LoadItems call, so it sees the items that load produced,
                // with the filter applied when one was given.
                foreach (var productCategory in editableMonitoringProductCategoryCollection)
                {
                    productCategories.Add(createCategory(productCategory, editableMonitoring));
                }
            });

            // An empty collection yields a presenter over an empty list rather than null.
            return new CollectionPresenter<TProductCategory>(productCategories);
        }

        /// <summary>
        /// Top-level historical loader. setFilter is invoked directly with no null check, so every
        /// caller must supply one. Items are mapped in enumeration order and their children are not
        /// loaded.
        /// </summary>
        private static async Task<CollectionPresenter<TProductCategory>> GetHistoricalProductCategoriesAsync<TProductCategory>(HistoricalMonitoringAnswer historicalMonitoring,
                                                                            HistoricalMonitoringProductCategoryCollection historicalMonitoringProductCategoryCollection,
                                                                            Action<MonitoringProductCategoryCollectionFilterBuilder> setFilter,
                                                                            Func<BlHistoricalMonitoringProductCategory, HistoricalMonitoringAnswer, TProductCategory> createCategory)
                                                                            where TProductCategory : HistoricalMonitoringProductCategory
        {
            List<TProductCategory> productCategories = new();

            var filter = new MonitoringProductCategoryCollectionFilterBuilder();
            setFilter(filter);

            await CustomTaskScheduler.Schedule(() =>
            {
                // The same builder instance configured on the calling thread is used here inside
                // the scheduled work.
                historicalMonitoringProductCategoryCollection.LoadItems(filter);

                foreach (var productCategory in historicalMonitoringProductCategoryCollection)
                {
                    productCategories.Add(createCategory(productCategory, historicalMonitoring));
                }
            });

            return new CollectionPresenter<TProductCategory>(productCategories);
        }

        /// <summary>
        /// Flattening historical loader. Unlike the top-level loader, it hands the filter to the
        /// recursive walk so that every level of the tree is loaded with the same criteria.
        /// </summary>
        private static async Task<CollectionPresenter<TProductCategory>> GetAllHistoricalProductCategoriesAsync<TProductCategory>(HistoricalMonitoringAnswer historicalMonitoring,
                                                                            HistoricalMonitoringProductCategoryCollection historicalMonitoringProductCategoryCollection,
                                                                            Action<MonitoringProductCategoryCollectionFilterBuilder> setFilter,
                                                                            Func<BlHistoricalMonitoringProductCategory, HistoricalMonitoringAnswer, TProductCategory> createCategory)
                                                                            where TProductCategory : HistoricalMonitoringProductCategory
        {
            List<TProductCategory> productCategories = new();

            var filter = new MonitoringProductCategoryCollectionFilterBuilder();
            setFilter(filter);

            await CustomTaskScheduler.Schedule(() =>
            {
                historicalMonitoringProductCategoryCollection.LoadItems(filter);

                // Runs inside the scheduled delegate, so the whole recursive walk, including each
                // child collection's LoadItems, finishes before the await completes.
                GetAllHistoricalProductCategories(productCategories, historicalMonitoringProductCategoryCollection, createCategory, historicalMonitoring, filter);
            });

            return new CollectionPresenter<TProductCategory>(productCategories);
        }

        /// <summary>
        /// Walks the tree in pre-order. Each category is added before its descendants. For example,
        /// root items A and C, with B under A and D under B, produce A, B, D, C. Each child
        /// collection is loaded with the shared filter before it is enumerated. The recursion is as
        /// deep as the category tree, and all results go into the single productCategories list.
        /// </summary>
        private static void GetAllHistoricalProductCategories<TProductCategory>(List<TProductCategory> productCategories,
                                                    HistoricalMonitoringProductCategoryCollection productCategoryCollection,
                                                    Func<BlHistoricalMonitoringProductCategory, HistoricalMonitoringAnswer, TProductCategory> createCategory,
                                                    HistoricalMonitoringAnswer historicalMonitoring,
                                                    MonitoringProductCategoryCollectionFilterBuilder filter)
        {
            foreach (var productCategory in productCategoryCollection)
            {
                productCategories.Add(createCategory(productCategory, historicalMonitoring));

                var productCategoriesCollection = productCategory.MonitoringProductCategoryChildren;
                // Loading the children with the same filter restricts descendants by the same
                // criteria as the top level before the recursive call enumerates them.
                productCategoriesCollection.LoadItems(filter);
                GetAllHistoricalProductCategories(productCategories, productCategoriesCollection, createCategory, historicalMonitoring, filter);
            }
        }
    }
}
