/*
 * Builds flat lists of share-of-shelf brand presenters for a category question through four entry
 * points, which pair a historical or editable answer with either one collection level or a whole
 * brand tree. Each entry point builds a filter that keeps only brands where the question is
 * answered in the subtree. Inside a delegate handed to CustomTaskScheduler.Schedule, it loads a
 * business-layer brand collection with that filter and passes it to one of two recursive walkers.
 * The walkers append one wrapper per brand to a shared list and load each brand's children with
 * the same filter. The list is wrapped in a CollectionPresenter only after the awaited work
 * finishes.
 */
using System;
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Monitorings.CategoryQuestions;
using Ixritec.BusinessLayer.Monitorings;
using ShareOfShelfMonitoringCategoryQuestion = Ixritec.ApplicationLayer.Monitorings.CategoryQuestions.ShareOfShelfMonitoringCategoryQuestion;

namespace Ixritec.ApplicationLayer.Monitorings
{
    internal class MonitoringProductBrandRepository
    {
        /// <summary>
        /// Returns only the brands in the collection produced by getBrandCollectionFunc, not their
        /// descendants, because the walker is called with subBrandsIncluded false. The function is
        /// invoked inside the scheduled delegate, so the collection is obtained and loaded in the
        /// same step.
        /// </summary>
        internal static async System.Threading.Tasks.Task<CollectionPresenter<IShareOfShelfMonitoringProductBrand>>
            GetProductBrandSubbrandsAsync(ShareOfShelfMonitoringCategoryQuestion sosMonitoringQuestion, HistoricalMonitoringAnswer historicalMonitoringAnswer, Func<HistoricalMonitoringProductBrandCollection> getBrandCollectionFunc)
        {
            // The scheduled delegate fills this list and it is read only after the await, so the
            // presenter receives the complete list.
            List<IShareOfShelfMonitoringProductBrand> productBrands = new List<IShareOfShelfMonitoringProductBrand>();

            MonitoringProductBrandCollectionFilterBuilder filter = new MonitoringProductBrandCollectionFilterBuilder();
            // The same filter object is used for the top level and, in the walkers, for every
            // child collection, so descendants are narrowed by the same question.
            filter.FilterMonitoringProductBrandsWhereQuestionIsAnsweredInSubtree(sosMonitoringQuestion.BlShareOfShelfMonitoringCategoryQuestion);

            await CustomTaskScheduler.Schedule(() =>
            {
                HistoricalMonitoringProductBrandCollection historicalBrandCollection = getBrandCollectionFunc();

                historicalBrandCollection.LoadItems(filter);

                GetAllHistoricalProductBrands(productBrands, historicalBrandCollection,
                    (brand) => { return new HistoricalShareOfShelfMonitoringProductBrand(brand, sosMonitoringQuestion, historicalMonitoringAnswer); },
                    filter, false);
            });

            return new CollectionPresenter<IShareOfShelfMonitoringProductBrand>(productBrands);
        }
        /// <summary>
        /// Editable counterpart of the method above: it uses the same filter and single-level walk,
        /// but wraps brands as editable presenters bound to the editable answer.
        /// </summary>
        internal static async System.Threading.Tasks.Task<CollectionPresenter<IShareOfShelfMonitoringProductBrand>>
            GetProductBrandSubbrandsAsync(ShareOfShelfMonitoringCategoryQuestion sosMonitoringQuestion, EditableMonitoringAnswer editableMonitoringAnswer, Func<EditableMonitoringProductBrandCollection> getBrandCollectionFunc)
        {
            List<IShareOfShelfMonitoringProductBrand> productBrands = new List<IShareOfShelfMonitoringProductBrand>();

            MonitoringProductBrandCollectionFilterBuilder filter = new MonitoringProductBrandCollectionFilterBuilder();
            filter.FilterMonitoringProductBrandsWhereQuestionIsAnsweredInSubtree(sosMonitoringQuestion.BlShareOfShelfMonitoringCategoryQuestion);

            await CustomTaskScheduler.Schedule(() =>
            {
                EditableMonitoringProductBrandCollection editableBrandCollection = getBrandCollectionFunc();

                editableBrandCollection.LoadItems(filter);

                GetAllEditableProductBrands(productBrands, editableBrandCollection,
                    (brand) => { return new EditableShareOfShelfMonitoringProductBrand(brand, sosMonitoringQuestion, editableMonitoringAnswer); },
                    filter, false);
            });

            return new CollectionPresenter<IShareOfShelfMonitoringProductBrand>(productBrands);
        }
        /// <summary>
        /// Walks the answer's whole brand tree, because subBrandsIncluded true makes the walker
        /// recurse into each brand's children.
        /// </summary>
        internal static async System.Threading.Tasks.Task<CollectionPresenter<IShareOfShelfMonitoringProductBrand>>
            GetAllProductBrandsAsync(ShareOfShelfMonitoringCategoryQuestion sosMonitoringQuestion, HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            List<IShareOfShelfMonitoringProductBrand> productBrands = new List<IShareOfShelfMonitoringProductBrand>();

            MonitoringProductBrandCollectionFilterBuilder filter = new MonitoringProductBrandCollectionFilterBuilder();
            filter.FilterMonitoringProductBrandsWhereQuestionIsAnsweredInSubtree(sosMonitoringQuestion.BlShareOfShelfMonitoringCategoryQuestion);

            await CustomTaskScheduler.Schedule(() =>
            {
                // The answer's root collection is loaded with the filter before the walk, because
                // the walker only loads child collections.
                historicalMonitoringAnswer.BlHistoricalMonitoringAnswer.MonitoringProductBrands.LoadItems(filter);
                GetAllHistoricalProductBrands(productBrands, historicalMonitoringAnswer.BlHistoricalMonitoringAnswer.MonitoringProductBrands,
                    (brand) => { return new HistoricalShareOfShelfMonitoringProductBrand(brand, sosMonitoringQuestion, historicalMonitoringAnswer); },
                    filter, true);
            });

            return new CollectionPresenter<IShareOfShelfMonitoringProductBrand>(productBrands);
        }
        /// <summary>
        /// Editable counterpart of the full-tree walk, rooted at the editable answer's brand
        /// collection.
        /// </summary>
        internal static async System.Threading.Tasks.Task<CollectionPresenter<IShareOfShelfMonitoringProductBrand>>
            GetAllProductBrandsAsync(ShareOfShelfMonitoringCategoryQuestion sosMonitoringQuestion, EditableMonitoringAnswer editableMonitoringAnswer)
        {
            List<IShareOfShelfMonitoringProductBrand> productBrands = new List<IShareOfShelfMonitoringProductBrand>();

            MonitoringProductBrandCollectionFilterBuilder filter = new MonitoringProductBrandCollectionFilterBuilder();
            filter.FilterMonitoringProductBrandsWhereQuestionIsAnsweredInSubtree(sosMonitoringQuestion.BlShareOfShelfMonitoringCategoryQuestion);

            await CustomTaskScheduler.Schedule(() =>
            {
                editableMonitoringAnswer.BlEditableMonitoringAnswer.MonitoringProductBrands.LoadItems(filter);
                GetAllEditableProductBrands(productBrands, editableMonitoringAnswer.BlEditableMonitoringAnswer.MonitoringProductBrands,
                    (brand) => { return new EditableShareOfShelfMonitoringProductBrand(brand, sosMonitoringQuestion, editableMonitoringAnswer); },
                    filter, true);
            });

            return new CollectionPresenter<IShareOfShelfMonitoringProductBrand>(productBrands);
        }
        /// <summary>
        /// Walks depth-first, adding each parent before its children. For a tree of A (children A1
        /// and A2, with A1 holding A1a) and B, the list becomes A, A1, A1a, A2, B when
        /// subBrandsIncluded is true, and A, B when it is false. Each child collection is loaded
        /// with the filter even when the recursion is skipped. createBrand builds the presenters,
        /// so the caller decides which question and answer each wrapper is bound to.
        /// </summary>
        private static void GetAllHistoricalProductBrands(List<IShareOfShelfMonitoringProductBrand> productBrands,
            HistoricalMonitoringProductBrandCollection productBrandCollection, Func<HistoricalMonitoringProductBrand, HistoricalShareOfShelfMonitoringProductBrand> createBrand,
            MonitoringProductBrandCollectionFilterBuilder filter, bool subBrandsIncluded)
        {
            foreach (HistoricalMonitoringProductBrand brand in productBrandCollection)
            {
                productBrands.Add(createBrand(brand));

                HistoricalMonitoringProductBrandCollection children = brand.MonitoringProductBrandChildren;
                children.LoadItems(filter);
                if (subBrandsIncluded) GetAllHistoricalProductBrands(productBrands, children, createBrand, filter, true);
            }
        }
        /// <summary>
        /// Same walk and ordering as GetAllHistoricalProductBrands, over editable business-layer
        /// brands.
        /// </summary>
        private static void GetAllEditableProductBrands(List<IShareOfShelfMonitoringProductBrand> productBrands,
            EditableMonitoringProductBrandCollection productBrandCollection, Func<EditableMonitoringProductBrand, EditableShareOfShelfMonitoringProductBrand> createBrand,
            MonitoringProductBrandCollectionFilterBuilder filter, bool subBrandsIncluded)
        {
            foreach (EditableMonitoringProductBrand brand in productBrandCollection)
            {
                productBrands.Add(createBrand(brand));

                EditableMonitoringProductBrandCollection children = brand.MonitoringProductBrandChildren;
                children.LoadItems(filter);
                if (subBrandsIncluded) GetAllEditableProductBrands(productBrands, children, createBrand, filter, true);
            }
        }
    }
}
