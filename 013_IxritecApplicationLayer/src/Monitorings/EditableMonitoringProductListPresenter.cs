/*
 * Presents the products of one editable monitoring answer, either as a flat list or as a brand,
 * category or codelist tree whose nodes and products are returned in pages. Each query clones
 * _loadedEditableMonitoringProductCollection, adds node-specific filters on top of the shared
 * _filters and loads the clone with _sorting, so counts and pages come from the clone rather than
 * from the shared collection. Business-layer products are wrapped on first use and kept in
 * _loadedProducts, which bulk answers, checked-state changes and visibility events then reuse.
 * Hiding and showing a product updates _editableMonitoringProductIds, the shared collection, the
 * cached root collection and the two hidden-index dictionaries together, and raises
 * MonitoringProductHidden or MonitoringProductShown. HookEvents subscribes to product basket
 * additions and UnHookEvents removes that subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Ixritec.BusinessLayer.Monitorings;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Core.ProductBasket;
using Ixritec.ApplicationLayer.Monitorings.Data;
using Ixritec.ApplicationLayer.Monitorings.Filters;
using Ixritec.ApplicationLayer.Monitorings.Hierarchies;
using Ixritec.ApplicationLayer.Monitorings.Questions;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;
using DateMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.DateMonitoringQuestion;
using DecimalMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.DecimalMonitoringQuestion;
using DistributionMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.DistributionMonitoringQuestion;
using FacingsMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.FacingsMonitoringQuestion;
using IntegerMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.IntegerMonitoringQuestion;
using LinearSpaceMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.LinearSpaceMonitoringQuestion;
using LogicalMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.LogicalMonitoringQuestion;
using MonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.MonitoringQuestion;
using OneFromManyMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.OneFromManyMonitoringQuestion;
using OneFromManyMonitoringQuestionOption = Ixritec.ApplicationLayer.Monitorings.Questions.OneFromManyMonitoringQuestionOption;
using OutOfStockMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.OutOfStockMonitoringQuestion;
using PriceMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.PriceMonitoringQuestion;
using ShelfLevelComplianceMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.ShelfLevelComplianceMonitoringQuestion;
using TextMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.TextMonitoringQuestion;

namespace Ixritec.ApplicationLayer.Monitorings
{
    /// <summary>
    /// The filter, sorting and status options are fixed by the constructor and stored in readonly
    /// fields, so a different filter set needs a new presenter. The caches it fills
    /// (_loadedProducts, the loaded node lists, the root collection and the index dictionary)
    /// change as pages are requested, so results of index lookups depend on which node content was
    /// fetched last.
    /// </summary>
    public class EditableMonitoringProductListPresenter : IDisposable
    {
        #region Events

        /// <summary>
        /// Raised only by HideEditableMonitoringProductAsync, and only when the hidden product had
        /// already been wrapped and cached in _loadedProducts.
        /// </summary>
        public event EventHandler<MonitoringProductVisibilityChangedEventArgs> MonitoringProductHidden;
        /// <summary>
        /// Raised by ShowEditableMonitoringProductAsync after the product is back in the id list,
        /// the cache and the shared collection.
        /// </summary>
        public event EventHandler<MonitoringProductVisibilityChangedEventArgs> MonitoringProductShown;

        #endregion

        #region Members

        /// <summary>
        /// The shared product collection every count and page is derived from; queries clone it and
        /// load the clone, while hide and show change this instance directly.
        /// </summary>
        private readonly EditableMonitoringProductCollection _loadedEditableMonitoringProductCollection;
        /// <summary>
        /// Source of questions, campaign, sales team, the business-layer answer and the validation
        /// callbacks passed to every wrapped product and hierarchy node.
        /// </summary>
        private readonly EditableMonitoringAnswer _editableMonitoringAnswer;
        /// <summary>
        /// Cache of wrapped products keyed by ProductInternalId; filled lazily by
        /// CacheLoadedProduct, emptied by Dispose and edited by hide and show.
        /// </summary>
        private readonly Dictionary<int, EditableMonitoringProduct> _loadedProducts;
        /// <summary>
        /// Base filter set; each query builds a new MonitoringProductCollectionFilterBuilder from
        /// it and adds node filters to that copy rather than to this instance.
        /// </summary>
        private readonly MonitoringProductCollectionFilterBuilder _filters;
        /// <summary>
        /// Sorting applied whenever a product page or node collection is loaded; the count-only
        /// queries pass null instead.
        /// </summary>
        private readonly MonitoringProductSortingBuilder _sorting;
        /// <summary>
        /// Decides which status filter the brand, category and codelist sub-collections use, and
        /// makes the updatable counts count added additional products when it is Additional.
        /// </summary>
        private readonly FilterProductStatus _filterProductStatus;
        /// <summary>
        /// When set to NotOnShoppingList, products added to the product basket are hidden from the
        /// list.
        /// </summary>
        private readonly FilterShoppingListOption _filterShoppingListOption;
        /// <summary>
        /// Only CheckedProducts and NotCheckedProducts make a checked-state change hide or show a
        /// product.
        /// </summary>
        private readonly FilterCheckedProductOption _filterCheckedProductOption;
        private readonly bool _isAnyFilterActive;

        /// <summary>
        /// Ordered product ids of the list, held by reference, so removals and insertions done here
        /// are visible to whoever supplied the list; used for index lookups and ContainsProduct.
        /// </summary>
        private readonly List<int> _editableMonitoringProductIds;
        /// <summary>
        /// Maps a hidden product id to the position it had in _editableMonitoringProductIds, so
        /// showing it again can reinsert it there.
        /// </summary>
        private Dictionary<int, int> _hiddenProducts;
        /// <summary>
        /// Same as _hiddenProducts but for positions inside the cached root hierarchy collection.
        /// </summary>
        private Dictionary<int, int> _hiddenProductsFromRootHierarchyNode;

        /// <summary>
        /// Lazily built root collection for the Brand and Codelist views; stays null until
        /// GetRootHierarchyNodeContentAsync builds it, and once set it is reused for every later
        /// root request.
        /// </summary>
        private EditableMonitoringProductCollection _loadedEditableMonitoringProductCollectionForRootHierarchyNode;
        /// <summary>
        /// Nodes of the last brand page; rebuilt on every Brand content request and searched first
        /// by GetBrandHierarchyNodeAsync.
        /// </summary>
        private List<IEditableHierarchyNode> _loadedBrands;
        private List<IEditableHierarchyNode> _loadedCategories;
        private List<IEditableHierarchyNode> _loadedCodelists;

        //Stores ids and indexes of product inside currently used hierarchy item
        //This dictionary will act as a replacement for _editableMonitoringProductIds, which holds a list of all product in answer + filtered by selected hierarchy item
        private Dictionary<int, int> _lastUsedHierarchyItemIdsAndIndexes;

        #endregion

        #region Constructor

        /// <summary>
        /// Construct new instance of <see cref="EditableMonitoringProductListPresenter"/>
        /// </summary>
        internal EditableMonitoringProductListPresenter(
            EditableMonitoringProductCollection loadedEditableMonitoringProductCollection,
            MonitoringProductCollectionFilterBuilder collectionFilters,
            MonitoringProductSortingBuilder collectionSorting,
            EditableMonitoringAnswer editableMonitoringAnswer,
            FilterProductStatus filterProductStatus,
            FilterShoppingListOption filterShoppingListOption,
            FilterCheckedProductOption filterCheckedProductOption,
            bool isAnyFilterActive,
            List<int> editableMonitoringProductIds)
        {
            // Only references are stored; nothing is copied, so the id list and the collection
            // remain shared with the caller.
            _loadedEditableMonitoringProductCollection = loadedEditableMonitoringProductCollection;
            _editableMonitoringAnswer = editableMonitoringAnswer;
            // The caches start empty; products are wrapped on demand and hidden positions are
            // recorded only when a product is hidden.
            _loadedProducts = new Dictionary<int, EditableMonitoringProduct>();
            _hiddenProducts = new Dictionary<int, int>();
            _hiddenProductsFromRootHierarchyNode = new Dictionary<int, int>();
            _editableMonitoringProductIds = editableMonitoringProductIds;
            _isAnyFilterActive = isAnyFilterActive;
            _filterProductStatus = filterProductStatus;
            _filterShoppingListOption = filterShoppingListOption;
            _filterCheckedProductOption = filterCheckedProductOption;
            _filters = collectionFilters;
            _sorting = collectionSorting;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Determines if any filtering option is active
        /// </summary>
        public bool IsAnyFilterActive
        {
            get { return _isAnyFilterActive; }
        }

        /// <summary>
        /// Exposes the live cache dictionary itself, so internal callers see and can change the
        /// same entries.
        /// </summary>
        internal Dictionary<int, EditableMonitoringProduct> EditableMonitoringProducts => _loadedProducts;

        #endregion
        #region Public Methods

        /// <summary>
        /// Get count of products in this <see cref="EditableMonitoringAnswer"/> asynchronously
        /// </summary>
        /// <param name="onlyUpdatableItems">Flag whether to compute only updatable items</param>
        /// <returns></returns>
        public async Task<int> GetCountAsync(bool onlyUpdatableItems)
        {
            // Written inside the scheduled delegate and read after the await, which is why it is
            // declared outside the lambda.
            int result = 0;

            await CustomTaskScheduler.Schedule(() =>
            {
                // With onlyUpdatableItems false the count is simply the size of the shared
                // collection as loaded.
                if (onlyUpdatableItems)
                {
                    // For the Additional status the updatable count comes from the wrapper cache,
                    // not the collection: only cached additional products whose IsAdded is true
                    // count, so products not yet wrapped are not counted.
                    if (_filterProductStatus == FilterProductStatus.Additional)
                    {
                        result = _loadedProducts.Values.Count(x => x.Type.Equals(EditableMonitoringProductType.Additional) && ((EditableAdditionalMonitoringProduct) x).IsAdded);
                    }

                    else
                    {


                    // A clone is loaded with an extra in-monitoring filter so the shared
                    // collection keeps its own loaded content; sorting is irrelevant for a count,
                    // hence null.
                    EditableMonitoringProductCollection loadedCollectionCopy = _loadedEditableMonitoringProductCollection.Clone();
                    // Copying the builder keeps the extra filter out of _filters, which every
                    // other query builds on.
                    MonitoringProductCollectionFilterBuilder filters = new MonitoringProductCollectionFilterBuilder(_filters);
                    filters.FilterMonitoringProductsInMonitoring();
                    loadedCollectionCopy.LoadItems(filters, null);
                    result = loadedCollectionCopy.Count;
                    }
                }
                else
                {
                    result = _loadedEditableMonitoringProductCollection.Count;
                }
            });

            return result;
        }

        /// <summary>
        /// Counts the total number of monitoring products assigned to the brand root asynchronously
        /// </summary>
        /// <param name="onlyUpdatableItems">flag whether to compute only updatable items</param>
        /// <returns></returns>
        public async Task<int> GetBrandRootProductCountAsync(bool onlyUpdatableItems)
        {
            int result = 0;

            await CustomTaskScheduler.Schedule(() =>
            {
                // Mirrors GetCountAsync: the Additional shortcut counts cached, added additional
                // products regardless of brand.
                if (onlyUpdatableItems && _filterProductStatus == FilterProductStatus.Additional)
                {
                    result = _loadedProducts.Values.Count(x => x.Type.Equals(EditableMonitoringProductType.Additional) && ((EditableAdditionalMonitoringProduct) x).IsAdded);
                }
                else
                {
                    // Counts products that have no brand, optionally restricted to those in
                    // monitoring; these are the products shown at the top level of the brand tree.
                    EditableMonitoringProductCollection loadedCollectionCopy = _loadedEditableMonitoringProductCollection.Clone();
                    MonitoringProductCollectionFilterBuilder filters = new MonitoringProductCollectionFilterBuilder(_filters);
                    filters.FilterMonitoringProductsWithoutBrand();
                    if (onlyUpdatableItems)
                    {
                        filters.FilterMonitoringProductsInMonitoring();
                    }
                    loadedCollectionCopy.LoadItems(filters, null);
                    result = loadedCollectionCopy.Count;
                }
            });

            return result;
        }


        /// <summary>
        /// Counts the total number of monitoring products assigned to the given brand and its child brands asynchronously
        /// </summary>
        /// <param name="hierarchyNode">the brand</param>
        /// <param name="onlyUpdatableItems">flag whether to compute only updatable items</param>
        /// <returns></returns>
        public async Task<int> GetDirectChildProductsCountAsync(IReadOnlyHierarchyNode hierarchyNode, bool onlyUpdatableItems)
        {
            int result = 0;
            // The clone is created before the status check, so it is made even when the Additional
            // shortcut returns early.
            var filteredCollection = _loadedEditableMonitoringProductCollection.Clone();

            if (onlyUpdatableItems)
            {
                // With the Additional status the result does not depend on the node at all: it is
                // the number of cached additional products with IsAdded set.
                if (_filterProductStatus == FilterProductStatus.Additional)
                {
                    result = _loadedProducts.Values.Count(x => x.Type.Equals(EditableMonitoringProductType.Additional) && ((EditableAdditionalMonitoringProduct)x).IsAdded);
                    return result;
                }
            }

            // Node types other than Brand, Category and the twelve codelists fall through the
            // switch and the method returns 0.
            switch (hierarchyNode.NodeType)
            {
                case MonitoringHierarchyNodeType.Brand:
                    await CustomTaskScheduler.Schedule(() =>
                {
                    MonitoringProductCollectionFilterBuilder filters = new MonitoringProductCollectionFilterBuilder(_filters);
                    // The cast assumes a Brand node is an EditableBrandHierarchyNode; any other
                    // implementation with that node type would throw InvalidCastException.
                    filters.FilterMonitoringProductsWhereBrandIs(((EditableBrandHierarchyNode)hierarchyNode).Brand.BlMonitoringProductBrand);

                    if (onlyUpdatableItems)
                    {
                        filters.FilterMonitoringProductsInMonitoring();
                    }

                    filteredCollection.LoadItems(filters, null);
                    result = filteredCollection.Count;
                });
                    break;

                case MonitoringHierarchyNodeType.Category:
                    await CustomTaskScheduler.Schedule(() =>
                {
                    MonitoringProductCollectionFilterBuilder filters = new MonitoringProductCollectionFilterBuilder(_filters);
                    filters.FilterMonitoringProductsWhereCategoryIs(((EditableCategoryHierarchyNode)hierarchyNode).Category.BlMonitoringProductCategory);

                    if (onlyUpdatableItems)
                    {
                        filters.FilterMonitoringProductsInMonitoring();
                    }

                    filteredCollection.LoadItems(filters, null);
                    result = filteredCollection.Count;
                });
                    break;

                // Codelist nodes are counted through LoadEditableMonitoringProductCollectionAsync,
                // which applies the sorting as well and resolves the codelist column from the node
                // itself.
                case MonitoringHierarchyNodeType.Codelist1:
                case MonitoringHierarchyNodeType.Codelist2:
                case MonitoringHierarchyNodeType.Codelist3:
                case MonitoringHierarchyNodeType.Codelist4:
                case MonitoringHierarchyNodeType.Codelist5:
                case MonitoringHierarchyNodeType.Codelist6:
                case MonitoringHierarchyNodeType.Codelist7:
                case MonitoringHierarchyNodeType.Codelist8:
                case MonitoringHierarchyNodeType.Codelist9:
                case MonitoringHierarchyNodeType.Codelist10:
                case MonitoringHierarchyNodeType.Codelist11:
                case MonitoringHierarchyNodeType.Codelist12:
                    // The configured default hierarchy type is passed only as a fallback; it is
                    // used when the node carries no business-layer codelist.
                    var defaultSosCalculationHierarchyType = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetConfiguredDefaultHierarchyTypeAsync();
                    var codelistCollection = await LoadEditableMonitoringProductCollectionAsync((EditableCodelistHierarchyNode)hierarchyNode, defaultSosCalculationHierarchyType, onlyUpdatableItems);
                    result = codelistCollection.Count;
                    break;
            }
            // Stays 0 for unrecognised node types.
            return result;
        }


        /// <summary>
        /// Get count of subitems for given <see cref="IReadOnlyHierarchyNode"/> asynchronously
        /// </summary>
        /// <param name="type">Type of requested hierarchy items</param>
        /// <param name="parentNode">Optional parent <see cref="IReadOnlyHierarchyNode"/></param>
        public async Task<int> GetHierarchyItemsCountAsync(MonitoringHierarchyType type, IEditableHierarchyNode parentNode)
        {
            // Each hierarchy count is sub-nodes plus products directly attached to the parent,
            // matching the order GetHierarchyNodeContentInternalAsync pages them in: nodes first,
            // then products.
            switch (type)
            {
                case MonitoringHierarchyType.Brand:
                    // With a null parent this is the top-level brand collection; a parent that is
                    // not a brand node makes GetBrandCollection throw ArgumentException.
                    var subBrands = await LoadEditableMonitoringProductBrandCollectionAsync(parentNode);
                    var count = subBrands.Count;

                    // The as-cast yields null for a null parent, and a null brand filters products
                    // without a brand, so the root count adds the unbranded products.
                    var totalProductsAssignedToBrand = await LoadEditableMonitoringProductCollectionAsync(parentNode as EditableBrandHierarchyNode);
                    count += totalProductsAssignedToBrand.Count;

                    return count;

                case MonitoringHierarchyType.Category:
                    // A non-category parent makes GetCategoryCollection throw ArgumentException.
                    var subCategories = await LoadEditableMonitoringProductCategoryCollectionAsync(parentNode);
                    count = subCategories.Count;

                    // Unlike brands, the category root adds no products, which matches the content
                    // query showing no products at the category root.
                    if (parentNode != null)
                    {
                        var totalProductsAssignedToCategory =
                            await LoadEditableMonitoringProductCollectionAsync(parentNode as EditableCategoryHierarchyNode);
                        count += totalProductsAssignedToCategory.Count;
                    }

                    return count;

                case MonitoringHierarchyType.Codelist1:
                case MonitoringHierarchyType.Codelist2:
                case MonitoringHierarchyType.Codelist3:
                case MonitoringHierarchyType.Codelist4:
                case MonitoringHierarchyType.Codelist5:
                case MonitoringHierarchyType.Codelist6:
                case MonitoringHierarchyType.Codelist7:
                case MonitoringHierarchyType.Codelist8:
                case MonitoringHierarchyType.Codelist9:
                case MonitoringHierarchyType.Codelist10:
                case MonitoringHierarchyType.Codelist11:
                case MonitoringHierarchyType.Codelist12:
                    // GetCodelistCollection returns null for any non-null parent, so below the
                    // root only products are counted here.
                    var subCodelists = await LoadEditableMonitoringProductCodelistCollectionAsync(parentNode, type);
                    count = subCodelists != null ? subCodelists.Count : 0;

                    // The default hierarchy type decides the codelist column when the parent is
                    // null or carries no codelist; a non-codelist value makes the product load
                    // throw InvalidOperationException.
                    var defaultSosCalculationHierarchyType = await
                        ApplicationSessionContext.Instance.CurrentUser.Configuration.GetConfiguredDefaultHierarchyTypeAsync();
                    // Passing false counts every product in the codelist, not only updatable ones,
                    // unlike GetDirectChildProductsCountAsync with its flag set.
                    var totalProductsAssignedToCodelist =
                        await LoadEditableMonitoringProductCollectionAsync(parentNode as EditableCodelistHierarchyNode,
                            defaultSosCalculationHierarchyType, false);
                    count += totalProductsAssignedToCodelist.Count;

                    return count;
                // None and unknown types count the whole loaded collection, without the
                // in-monitoring restriction.
                case MonitoringHierarchyType.None:
                default:
                    return await GetCountAsync(false);
            }
        }

        /// <summary>
        /// Gets index of given product in the hierarchical product list
        /// </summary>
        /// <param name="product">product to get index of</param>
        public int GetIndexPerProduct(Ixritec.ApplicationLayer.Products.Product product)
        {
            int index;
            // With the monitoring module disabled the position comes from the id list of the
            // current selection.
            if (!ApplicationSessionContext.Instance.OneCodebaseModulesConfiguration.IsMonitoringsModuleEnabled)
            {
                // OLD HIERARCHY LOGIC
                //_editableMonitoringProductIds is list of all products in currently selected brand, category or codelist
                index = _editableMonitoringProductIds.IndexOf(product.BlProduct.ProductInternalId);
            }
            else if (_lastUsedHierarchyItemIdsAndIndexes != null)//Check is here, so return -1 if there is not found product
            {
                // After node content was loaded in the module, positions come from the dictionary
                // built by SetLastUsedHierarchyItems; a product outside the last loaded node
                // yields -1.
                if(_lastUsedHierarchyItemIdsAndIndexes.TryGetValue(product.ProductInternalId, out int outIndex))
                {
                    index = outIndex;
                }
                else
                {
                    // Matches what List.IndexOf returns for an absent id, so callers see the same
                    // not-found value on every path.
                    index = -1;
                }
            }
            else
            {
                // NEW HIERARCHY LOGIC
                //_editableMonitoringProductIds is list of all products in currently selected hierarchy item and its sub-items
                index = _editableMonitoringProductIds.IndexOf(product.BlProduct.ProductInternalId);
            }

            // For example, with ids [7, 9, 4] and no node dictionary, product 9 gives 1; with the
            // dictionary {9: 12}, the same product gives 12.
            return index;
        }

        /// <summary>
        /// Get <see cref="EditableMonitoringProduct"/> in loaded collection
        /// </summary>
        /// <param name="productInternalId">Internal (DB) id of product</param>
        /// <returns></returns>
        public async Task<EditableMonitoringProduct> GetProductAsync(int productInternalId)
        {
            // The cache is searched by value, so a hit skips all questions, campaign and sales
            // team loading.
            var result = _loadedProducts.Values.FirstOrDefault(x => x.ProductInternalId == productInternalId);
            if (result == null)
            {
                // These three are fetched before scheduling because they are awaited; the
                // scheduled delegate itself is synchronous.
                var monitoringQuestions = await _editableMonitoringAnswer.GetQuestionsAsync();
                var campaign = await _editableMonitoringAnswer.GetCampaignAsync();
                var salesTeam = await _editableMonitoringAnswer.GetSalesTeamAsync();

                await CustomTaskScheduler.Schedule(() =>
                {
                    // A product absent from the shared collection leaves result null, so callers
                    // get null for unknown or hidden ids.
                    var monitoringProduct = _loadedEditableMonitoringProductCollection.GetMonitoringProduct(productInternalId);
                    if (monitoringProduct != null)
                    {
                        CacheLoadedProduct(monitoringProduct, monitoringQuestions, campaign, salesTeam);
                        // Read back from the cache rather than kept from CacheLoadedProduct, which
                        // returns nothing and skips types it does not wrap.
                        result = _loadedProducts.Values.FirstOrDefault(x => x.ProductInternalId == productInternalId);
                    }
                });
            }

            return result;
        }

        /// <summary>
        /// Returns the node from the last loaded brand page when present; otherwise builds the node
        /// together with a chain of ancestor nodes so its parent links are complete.
        /// </summary>
        public async Task<IEditableHierarchyNode> GetBrandHierarchyNodeAsync(int productBrandInternalId)
        {
            // _loadedBrands is null until a brand page has been requested, hence the
            // null-conditional.
            IEditableHierarchyNode result = _loadedBrands?.FirstOrDefault(x => x.InternalId == productBrandInternalId);
            if (result == null)
            {
                // The share-of-shelf question and default hierarchy type are passed into every
                // node built below.
                var sosCalculationQuestion = await _editableMonitoringAnswer.MonitoringDefinition.GetShareOfShelfCalculationQuestionAsync();
                var totalSpaceFillType = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetConfiguredDefaultHierarchyTypeAsync();

                // Collected from the nearest parent upwards to the top-level brand.
                var parents = new List<Ixritec.BusinessLayer.Monitorings.EditableMonitoringProductBrand>();
                await CustomTaskScheduler.Schedule(() =>
                {
                    var brand = EditableMonitoringProductBrandCollection.GetMonitoringProductBrand(_editableMonitoringAnswer.BlEditableMonitoringAnswer, productBrandInternalId);
                    // Assumes the id resolves to a brand; a null brand here would throw
                    // NullReferenceException on the Parent check.
                    if (brand.Parent != null)
                    {
                        var parent = EditableMonitoringProductBrandCollection.GetMonitoringProductBrand(_editableMonitoringAnswer.BlEditableMonitoringAnswer, brand.Parent.ProductBrandInternalId);
                        // Each step looks the parent up again by id in the answer's brand
                        // collection; the loop ends when a brand has no parent or the lookup
                        // returns null.
                        while (parent != null)
                        {
                            parents.Add(parent);
                            parent = parent.Parent != null
                                ? EditableMonitoringProductBrandCollection.GetMonitoringProductBrand(_editableMonitoringAnswer.BlEditableMonitoringAnswer, parent.Parent.ProductBrandInternalId)
                                : null;
                        }
                    }

                    // Resets result, which may hold a node of another level from the cache check,
                    // so the chain starts with a null parent.
                    result = null;
                    // Reversed to top-down order so each node is built with its already-built
                    // parent; for brand C under B under A the list [B, A] becomes [A, B].
                    parents.Reverse();
                    foreach (var parent in parents)
                    {
                        // Continuing the example, A is built with parent null, then B with parent
                        // A's node, and the loop leaves B's node in result.
                        result = GetEditableBrandHierarchyNode(parent, sosCalculationQuestion, totalSpaceFillType, result);
                    }

                    // C is built last with B's node as parent; every node in the chain is newly
                    // built, so building each also clones and loads its product collection.
                    result = GetEditableBrandHierarchyNode(brand, sosCalculationQuestion, totalSpaceFillType, result);
                });
            }

            return result;
        }

        /// <summary>
        /// Same pattern as the brand lookup: cache hit from the last category page, otherwise a
        /// freshly built chain from the top-level category down.
        /// </summary>
        public async Task<IEditableHierarchyNode> GetCategoryNodeAsync(int productCategoryInternalId)
        {
            // The as-cast turns a cached entry of another node class into null, which forces the
            // rebuild path.
            var result = _loadedCategories?.FirstOrDefault(x => x.InternalId == productCategoryInternalId) as EditableCategoryHierarchyNode;
            if (result == null)
            {
                var sosCalculationQuestion = await _editableMonitoringAnswer.MonitoringDefinition.GetShareOfShelfCalculationQuestionAsync();
                var totalSpaceFillType = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetConfiguredDefaultHierarchyTypeAsync();

                var parents = new List<Ixritec.BusinessLayer.Monitorings.EditableMonitoringProductCategory>();
                await CustomTaskScheduler.Schedule(() =>
                {
                    var category = EditableMonitoringProductCategoryCollection.GetMonitoringProductCategory(_editableMonitoringAnswer.BlEditableMonitoringAnswer, productCategoryInternalId);
                    // Assumes the id resolves to a category; a null category would throw here.
                    if (category.Parent != null)
                    {
                        var parent = EditableMonitoringProductCategoryCollection.GetMonitoringProductCategory(_editableMonitoringAnswer.BlEditableMonitoringAnswer, category.Parent.ProductCategoryInternalId);
                        while (parent != null)
                        {
                            parents.Add(parent);
                            parent = parent.Parent != null
                                ? EditableMonitoringProductCategoryCollection.GetMonitoringProductCategory(_editableMonitoringAnswer.BlEditableMonitoringAnswer, parent.Parent.ProductCategoryInternalId)
                                : null;
                        }
                    }

                    result = null;
                    // Puts ancestors top-down so each category node gets its real parent node; the
                    // requested category is added after the loop.
                    parents.Reverse();
                    foreach (var parent in parents)
                    {
                        result = GetEditableCategoryHierarchyNode(parent, sosCalculationQuestion, totalSpaceFillType, result);
                    }

                    result = GetEditableCategoryHierarchyNode(category, sosCalculationQuestion, totalSpaceFillType, result);
                });
            }

            return result;
        }

        /// <summary>
        /// Codelist nodes have no parent chain, so a cache miss builds only the requested node.
        /// </summary>
        public async Task<IEditableHierarchyNode> GetCodelistNodeAsync(MonitoringHierarchyType monitoringHierarchyType, int productCodelistInternalId)
        {
            // The cache check uses only the internal id, not monitoringHierarchyType, so a cached
            // node from any codelist column with that id is returned.
            var result = (_loadedCodelists?.FirstOrDefault(x => x.InternalId == productCodelistInternalId)) as EditableCodelistHierarchyNode;
            if (result == null)
            {
                var sosCalculationQuestion = await _editableMonitoringAnswer.MonitoringDefinition.GetShareOfShelfCalculationQuestionAsync();
                var totalSpaceFillType = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetConfiguredDefaultHierarchyTypeAsync();

                await CustomTaskScheduler.Schedule(() =>
                {
                    var codelistCollection = _editableMonitoringAnswer.BlEditableMonitoringAnswer.MonitoringProductCodelists;
                    // LoadItems is called with no filter before the lookup, so the codelist is
                    // found regardless of status filters.
                    codelistCollection.LoadItems();
                    var codelist = codelistCollection.GetMonitoringProductCodelist(productCodelistInternalId);
                    // monitoringHierarchyType picks which codelist column filters the node's
                    // product collection.
                    result = GetEditableCodelistHierarchyNode(codelist, sosCalculationQuestion, totalSpaceFillType, monitoringHierarchyType);
                });
            }

            return result;
        }

        #region Bulk answers

        /// <summary>
        /// Set bulk answer for given <see cref="LogicalMonitoringQuestion"/> for products in all hierarchies
        /// </summary>
        /// <param name="question">Question to set bulk answer to</param>
        /// <param name="answer">Answer value</param>
        /// <param name="type">Type of requested hierarchy items</param>
        public async Task SetBulkAnswerAsync(LogicalMonitoringQuestion question, bool? answer, MonitoringHierarchyType type)
        {
            // A null parent means the answer is applied at the root of the chosen hierarchy; see
            // SetBulkAnswerInternal for which collection that is.
            await SetBulkAnswerAsync(question, answer, type, null);
        }

        /// <summary>
        /// Set bulk answer for given <see cref="LogicalMonitoringQuestion"/> for products in specific hierarchy <see cref="IEditableHierarchyNode"/>
        /// </summary>
        /// <param name="question">Question to set bulk answer to</param>
        /// <param name="answer">Answer value</param>
        /// <param name="type">Type of requested hierarchy items</param>
        /// <param name="parentNode">Parent hierarchy item</param>
        public async Task SetBulkAnswerAsync(LogicalMonitoringQuestion question, bool? answer, MonitoringHierarchyType type, IEditableHierarchyNode parentNode)
        {
            // Only initial products and additional products with IsAdded set take part, and only
            // if already wrapped in the cache; uncached products are still updated in the business
            // layer through the collection but get no wrapper refresh.
            var editableMonitoringProducts = _loadedProducts
                .Where(x => x.Value.Type.Equals(EditableMonitoringProductType.Initial) || ( x.Value.Type.Equals(EditableMonitoringProductType.Additional) && ((EditableAdditionalMonitoringProduct) x.Value).IsAdded))
                .Select(x => x.Value)
                .ToList();

            // Filled inside the scheduled delegate with the ids of the collection the answer went
            // to, or an empty list when no collection applied.
            IEnumerable<int> editedProductInternalIds = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // The business-layer collection chosen by type and parentNode receives the answer
                // together with the eligible business-layer products.
                editedProductInternalIds = SetBulkAnswerInternal(question, type, parentNode, collection => collection.SetBulkAnswer(question.BlLogicalMonitoringQuestion, answer,
                    editableMonitoringProducts.Select(editableMonitoringProduct => editableMonitoringProduct.MonitoringProduct).ToList()));
            });

            // Only wrappers whose product is in the targeted collection are refreshed; with ids
            // [3, 5] and cached products 3, 4, 5, products 3 and 5 are updated.
            foreach (var editableMonitoringProduct in editableMonitoringProducts.Where(x => editedProductInternalIds.Contains(x.MonitoringProduct.ProductInternalId)))
            {
                // The wrapper is updated one product at a time after the business-layer bulk write
                // has finished.
                await editableMonitoringProduct.SetAnswerInternalAsync(question, answer, false);
            }

            // Runs once after all wrappers are updated, not per product.
            _editableMonitoringAnswer.ExecuteAfterBulkAnswer();
        }

        /// <summary>
        /// Set bulk answer for given <see cref="DateMonitoringQuestion"/> for products in all hierarchies
        /// </summary>
        /// <param name="question">Question to set bulk answer to</param>
        /// <param name="answer">Answer value</param>
        /// <param name="type">Type of requested hierarchy items</param>
        public async Task SetBulkAnswerAsync(DateMonitoringQuestion question, DateTime? answer, MonitoringHierarchyType type)
        {
            await SetBulkAnswerAsync(question, answer, type, null);
        }

        /// <summary>
        /// Set bulk answer for given <see cref="DateMonitoringQuestion"/> for products in specific hierarchy <see cref="IEditableHierarchyNode"/>
        /// </summary>
        /// <param name="question">Question to set bulk answer to</param>
        /// <param name="answer">Answer value</param>
        /// <param name="type">Type of requested hierarchy items</param>
        /// <param name="parentNode">Parent hierarchy item</param>
        public async Task SetBulkAnswerAsync(DateMonitoringQuestion question, DateTime? answer, MonitoringHierarchyType type, IEditableHierarchyNode parentNode)
        {
            // Same eligibility rule as the logical overload: initial products, plus additional
            // products that are added.
            var editableMonitoringProducts = _loadedProducts
                .Where(x => x.Value.Type.Equals(EditableMonitoringProductType.Initial) || (x.Value.Type.Equals(EditableMonitoringProductType.Additional) && ((EditableAdditionalMonitoringProduct)x.Value).IsAdded))
                .Select(x => x.Value)
                .ToList();

            IEnumerable<int> editedProductInternalIds = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // Uses the date question's business-layer counterpart; a null answer is passed
                // through unchanged.
                editedProductInternalIds = SetBulkAnswerInternal(question, type, parentNode, collection => collection.SetBulkAnswer(question.BlDateMonitoringQuestion, answer,
                    editableMonitoringProducts.Select(editableMonitoringProduct => editableMonitoringProduct.MonitoringProduct).ToList()));
            });

            foreach (var editableMonitoringProduct in editableMonitoringProducts.Where(x => editedProductInternalIds.Contains(x.MonitoringProduct.ProductInternalId)))
            {
                await editableMonitoringProduct.SetAnswerInternalAsync(question, answer, false);
            }

            // Post-processing runs only after every matching wrapper has the new value.
            _editableMonitoringAnswer.ExecuteAfterBulkAnswer();
        }

        /// <summary>
        /// Set bulk answer for given <see cref="DecimalMonitoringQuestion"/> for products in all hierarchies
        /// </summary>
        /// <param name="question">Question to set bulk answer to</param>
        /// <param name="answer">Answer value</param>
        /// <param name="type">Type of requested hierarchy items</param>
        public async Task SetBulkAnswerAsync(DecimalMonitoringQuestion question, decimal? answer, MonitoringHierarchyType type)
        {
            await SetBulkAnswerAsync(question, answer, type, null);
        }

        /// <summary>
        /// Set bulk answer for given <see cref="DecimalMonitoringQuestion"/> for products in specific hierarchy <see cref="IEditableHierarchyNode"/>
        /// </summary>
        /// <param name="question">Question to set bulk answer to</param>
        /// <param name="answer">Answer value</param>
        /// <param name="type">Type of requested hierarchy items</param>
        /// <param name="parentNode">Parent hierarchy item</param>
        public async Task SetBulkAnswerAsync(DecimalMonitoringQuestion question, decimal? answer, MonitoringHierarchyType type, IEditableHierarchyNode parentNode)
        {
            // Eligible wrappers are collected before the scheduled work so the list is fixed
            // during the bulk write.
            var editableMonitoringProducts = _loadedProducts
                .Where(x => x.Value.Type.Equals(EditableMonitoringProductType.Initial) || (x.Value.Type.Equals(EditableMonitoringProductType.Additional) && ((EditableAdditionalMonitoringProduct)x.Value).IsAdded))
                .Select(x => x.Value)
                .ToList();

            IEnumerable<int> editedProductInternalIds = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // The decimal answer goes to the collection picked by SetBulkAnswerInternal; an
                // empty id list there means no wrapper is touched.
                editedProductInternalIds = SetBulkAnswerInternal(question, type, parentNode, collection => collection.SetBulkAnswer(question.BlDecimalMonitoringQuestion, answer,
                    editableMonitoringProducts.Select(editableMonitoringProduct => editableMonitoringProduct.MonitoringProduct).ToList()));
            });

            foreach (var editableMonitoringProduct in editableMonitoringProducts.Where(x => editedProductInternalIds.Contains(x.MonitoringProduct.ProductInternalId)))
            {
                await editableMonitoringProduct.SetAnswerInternalAsync(question, answer, false);
            }

            _editableMonitoringAnswer.ExecuteAfterBulkAnswer();
        }

        /// <summary>
        /// Set bulk answer for given <see cref="IntegerMonitoringQuestion"/> for products in all hierarchies
        /// </summary>
        /// <param name="question">Question to set bulk answer to</param>
        /// <param name="answer">Answer value</param>
        /// <param name="type">Type of requested hierarchy items</param>
        public async Task SetBulkAnswerAsync(IntegerMonitoringQuestion question, int? answer, MonitoringHierarchyType type)
        {
            await SetBulkAnswerAsync(question, answer, type, null);
        }

        /// <summary>
        /// Set bulk answer for given <see cref="IntegerMonitoringQuestion"/> for products in specific hierarchy <see cref="IEditableHierarchyNode"/>
        /// </summary>
        /// <param name="question">Question to set bulk answer to</param>
        /// <param name="answer">Answer value</param>
        /// <param name="type">Type of requested hierarchy items</param>
        /// <param name="parentNode">Parent hierarchy item</param>
        public async Task SetBulkAnswerAsync(IntegerMonitoringQuestion question, int? answer, MonitoringHierarchyType type, IEditableHierarchyNode parentNode)
        {
            // Same filtering of wrappers as the other bulk overloads.
            var editableMonitoringProducts = _loadedProducts
                .Where(x => x.Value.Type.Equals(EditableMonitoringProductType.Initial) || (x.Value.Type.Equals(EditableMonitoringProductType.Additional) && ((EditableAdditionalMonitoringProduct)x.Value).IsAdded))
                .Select(x => x.Value)
                .ToList();

            IEnumerable<int> editedProductInternalIds = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // Integer answers, including null, are written through the business-layer integer
                // question.
                editedProductInternalIds = SetBulkAnswerInternal(question, type, parentNode, collection => collection.SetBulkAnswer(question.BlIntegerMonitoringQuestion, answer,
                    editableMonitoringProducts.Select(editableMonitoringProduct => editableMonitoringProduct.MonitoringProduct).ToList()));
            });

            foreach (var editableMonitoringProduct in editableMonitoringProducts.Where(x => editedProductInternalIds.Contains(x.MonitoringProduct.ProductInternalId)))
            {
                await editableMonitoringProduct.SetAnswerInternalAsync(question, answer, false);
            }

            _editableMonitoringAnswer.ExecuteAfterBulkAnswer();
        }

        /// <summary>
        /// Set bulk answer for given <see cref="TextMonitoringQuestion"/> for products in all hierarchies
        /// </summary>
        /// <param name="question">Question to set bulk answer to</param>
        /// <param name="answer">Answer value</param>
        /// <param name="type">Type of requested hierarchy items</param>
        public async Task SetBulkAnswerAsync(TextMonitoringQuestion question, string answer, MonitoringHierarchyType type)
        {
            await SetBulkAnswerAsync(question, answer, type, null);
        }

        /// <summary>
        /// Set bulk answer for given <see cref="TextMonitoringQuestion"/> for products in specific hierarchy <see cref="IEditableHierarchyNode"/>
        /// </summary>
        /// <param name="question">Question to set bulk answer to</param>
        /// <param name="answer">Answer value</param>
        /// <param name="type">Type of requested hierarchy items</param>
        /// <param name="parentNode">Parent hierarchy item</param>
        public async Task SetBulkAnswerAsync(TextMonitoringQuestion question, string answer, MonitoringHierarchyType type, IEditableHierarchyNode parentNode)
        {
            // Same eligibility rule; the answer string is passed as given, null included.
            var editableMonitoringProducts = _loadedProducts
                .Where(x => x.Value.Type.Equals(EditableMonitoringProductType.Initial) || (x.Value.Type.Equals(EditableMonitoringProductType.Additional) && ((EditableAdditionalMonitoringProduct)x.Value).IsAdded))
                .Select(x => x.Value)
                .ToList();

            IEnumerable<int> editedProductInternalIds = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // The text answer is written to the chosen collection in one call.
                editedProductInternalIds = SetBulkAnswerInternal(question, type, parentNode, collection => collection.SetBulkAnswer(question.BlTextMonitoringQuestion, answer,
                    editableMonitoringProducts.Select(editableMonitoringProduct => editableMonitoringProduct.MonitoringProduct).ToList()));
            });

            foreach (var editableMonitoringProduct in editableMonitoringProducts.Where(x => editedProductInternalIds.Contains(x.MonitoringProduct.ProductInternalId)))
            {
                await editableMonitoringProduct.SetAnswerInternalAsync(question, answer, false);
            }

            _editableMonitoringAnswer.ExecuteAfterBulkAnswer();
        }

        /// <summary>
        /// Set bulk answer for given <see cref="OneFromManyMonitoringQuestion"/> for products in all hierarchies
        /// </summary>
        /// <param name="question">Question to set bulk answer to</param>
        /// <param name="answer">Answer value</param>
        /// <param name="type">Type of requested hierarchy items</param>
        public async Task SetBulkAnswerAsync(OneFromManyMonitoringQuestion question, OneFromManyMonitoringQuestionOption answer, MonitoringHierarchyType type)
        {
            await SetBulkAnswerAsync(question, answer, type, null);
        }

        /// <summary>
        /// Set bulk answer for given <see cref="OneFromManyMonitoringQuestion"/> for products in specific hierarchy <see cref="IEditableHierarchyNode"/>
        /// </summary>
        /// <param name="question">Question to set bulk answer to</param>
        /// <param name="answer">Answer value</param>
        /// <param name="type">Type of requested hierarchy items</param>
        /// <param name="parentNode">Parent hierarchy item</param>
        public async Task SetBulkAnswerAsync(OneFromManyMonitoringQuestion question, OneFromManyMonitoringQuestionOption answer, MonitoringHierarchyType type, IEditableHierarchyNode parentNode)
        {
            // Same eligibility rule as the other overloads.
            var editableMonitoringProducts = _loadedProducts
                .Where(x => x.Value.Type.Equals(EditableMonitoringProductType.Initial) || (x.Value.Type.Equals(EditableMonitoringProductType.Additional) && ((EditableAdditionalMonitoringProduct)x.Value).IsAdded))
                .Select(x => x.Value)
                .ToList();

            IEnumerable<int> editedProductInternalIds = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // A null option maps to a null business-layer option through the null-conditional,
                // so clearing the answer is possible.
                editedProductInternalIds = SetBulkAnswerInternal(question, type, parentNode, collection => collection.SetBulkAnswer(question.BlOneFromManyMonitoringQuestion, answer?.BlOneFromManyMonitoringQuestionOption,
                    editableMonitoringProducts.Select(editableMonitoringProduct => editableMonitoringProduct.MonitoringProduct).ToList()));
            });

            foreach (var editableMonitoringProduct in editableMonitoringProducts.Where(x => editedProductInternalIds.Contains(x.MonitoringProduct.ProductInternalId)))
            {
                // The wrapper receives the application-layer option, not its business-layer
                // counterpart.
                await editableMonitoringProduct.SetAnswerInternalAsync(question, answer, false);
            }

            _editableMonitoringAnswer.ExecuteAfterBulkAnswer();
        }

        /// <summary>
        /// Set bulk answer for given <see cref="DistributionMonitoringQuestion"/> for products in all hierarchies
        /// </summary>
        /// <param name="question">Question to set bulk answer to</param>
        /// <param name="answer">Answer value</param>
        /// <param name="type">Type of requested hierarchy items</param>
        public async Task SetBulkAnswerAsync(DistributionMonitoringQuestion question, bool? answer, MonitoringHierarchyType type)
        {
            await SetBulkAnswerAsync(question, answer, type, null);
        }

        /// <summary>
        /// Set bulk answer for given <see cref="ShelfLevelComplianceMonitoringQuestion"/> for products in all hierarchies
        /// </summary>
        /// <param name="question">Question to set bulk answer to</param>
        /// <param name="answer">Answer value</param>
        /// <param name="type">Type of requested hierarchy items</param>
        public async Task SetBulkAnswerAsync(ShelfLevelComplianceMonitoringQuestion question, bool? answer, MonitoringHierarchyType type)
        {
            await SetBulkAnswerAsync(question, answer, type, null);
        }

        /// <summary>
        /// Set bulk answer for given <see cref="PriceMonitoringQuestion"/> for products in all hierarchies
        /// </summary>
        /// <param name="question">Question to set bulk answer to</param>
        /// <param name="answer">Answer value</param>
        /// <param name="type">Type of requested hierarchy items</param>
        public async Task SetBulkAnswerAsync(PriceMonitoringQuestion question, decimal? answer, MonitoringHierarchyType type)
        {
            await SetBulkAnswerAsync(question, answer, type, null);
        }

        /// <summary>
        /// Set bulk answer for given <see cref="DistributionMonitoringQuestion"/> for products in specific hierarchy <see cref="IEditableHierarchyNode"/>
        /// </summary>
        /// <param name="question">Question to set bulk answer to</param>
        /// <param name="answer">Answer value</param>
        /// <param name="type">Type of requested hierarchy items</param>
        /// <param name="parentNode">Parent hierarchy item</param>
        public async Task SetBulkAnswerAsync(DistributionMonitoringQuestion question, bool? answer, MonitoringHierarchyType type, IEditableHierarchyNode parentNode)
        {
            // Same selection of initial and added additional wrappers.
            var editableMonitoringProducts = _loadedProducts
                .Where(x => x.Value.Type.Equals(EditableMonitoringProductType.Initial) || (x.Value.Type.Equals(EditableMonitoringProductType.Additional) && ((EditableAdditionalMonitoringProduct)x.Value).IsAdded))
                .Select(x => x.Value)
                .ToList();

            IEnumerable<int> editedProductInternalIds = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // The distribution answer is written to the collection chosen by type and parent.
                editedProductInternalIds = SetBulkAnswerInternal(question, type, parentNode, collection => collection.SetBulkAnswer(question.BlDistributionMonitoringQuestion, answer,
                    editableMonitoringProducts.Select(editableMonitoringProduct => editableMonitoringProduct.MonitoringProduct).ToList()));
            });

            foreach (var editableMonitoringProduct in editableMonitoringProducts.Where(x => editedProductInternalIds.Contains(x.MonitoringProduct.ProductInternalId)))
            {
                await editableMonitoringProduct.SetAnswerInternalAsync(question, answer, false);
            }

            _editableMonitoringAnswer.ExecuteAfterBulkAnswer();
        }

        /// <summary>
        /// Set bulk answer for given <see cref="ShelfLevelComplianceMonitoringQuestion"/> for products in specific hierarchy <see cref="IEditableHierarchyNode"/>
        /// </summary>
        /// <param name="question">Question to set bulk answer to</param>
        /// <param name="answer">Answer value</param>
        /// <param name="type">Type of requested hierarchy items</param>
        /// <param name="parentNode">Parent hierarchy item</param>
        public async Task SetBulkAnswerAsync(ShelfLevelComplianceMonitoringQuestion question, bool? answer, MonitoringHierarchyType type, IEditableHierarchyNode parentNode)
        {
            // Same selection of eligible wrappers.
            var editableMonitoringProducts = _loadedProducts
                .Where(x => x.Value.Type.Equals(EditableMonitoringProductType.Initial) || (x.Value.Type.Equals(EditableMonitoringProductType.Additional) && ((EditableAdditionalMonitoringProduct)x.Value).IsAdded))
                .Select(x => x.Value)
                .ToList();

            IEnumerable<int> editedProductInternalIds = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // Shelf-level compliance answers follow the same collection choice.
                editedProductInternalIds = SetBulkAnswerInternal(question, type, parentNode, collection => collection.SetBulkAnswer(question.BlShelfLevelComplianceMonitoringQuestion, answer,
                    editableMonitoringProducts.Select(editableMonitoringProduct => editableMonitoringProduct.MonitoringProduct).ToList()));
            });

            foreach (var editableMonitoringProduct in editableMonitoringProducts.Where(x => editedProductInternalIds.Contains(x.MonitoringProduct.ProductInternalId)))
            {
                await editableMonitoringProduct.SetAnswerInternalAsync(question, answer, false);
            }

            _editableMonitoringAnswer.ExecuteAfterBulkAnswer();
        }


        /// <summary>
        /// Set bulk answer for given <see cref="PriceMonitoringQuestion"/> for products in specific hierarchy <see cref="IEditableHierarchyNode"/>
        /// </summary>
        /// <param name="question">Question to set bulk answer to</param>
        /// <param name="answer">Answer value</param>
        /// <param name="type">Type of requested hierarchy items</param>
        /// <param name="parentNode">Parent hierarchy item</param>
        public async Task SetBulkAnswerAsync(PriceMonitoringQuestion question, decimal? answer, MonitoringHierarchyType type, IEditableHierarchyNode parentNode)
        {
            // Same selection of eligible wrappers.
            var editableMonitoringProducts = _loadedProducts
                .Where(x => x.Value.Type.Equals(EditableMonitoringProductType.Initial) || (x.Value.Type.Equals(EditableMonitoringProductType.Additional) && ((EditableAdditionalMonitoringProduct)x.Value).IsAdded))
                .Select(x => x.Value)
                .ToList();

            IEnumerable<int> editedProductInternalIds = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // The price answer is written through the business-layer price question.
                editedProductInternalIds = SetBulkAnswerInternal(question, type, parentNode, collection => collection.SetBulkAnswer(question.BlPriceMonitoringQuestion, answer,
                    editableMonitoringProducts.Select(editableMonitoringProduct => editableMonitoringProduct.MonitoringProduct).ToList()));
            });

            foreach (var editableMonitoringProduct in editableMonitoringProducts.Where(x => editedProductInternalIds.Contains(x.MonitoringProduct.ProductInternalId)))
            {
                await editableMonitoringProduct.SetAnswerInternalAsync(question, answer, false);
            }

            _editableMonitoringAnswer.ExecuteAfterBulkAnswer();
        }

        /// <summary>
        /// Set bulk answer for given <see cref="OutOfStockMonitoringQuestion"/> for products in all hierarchies
        /// </summary>
        /// <param name="question">Question to set bulk answer to</param>
        /// <param name="answer">Answer value</param>
        /// <param name="type">Type of requested hierarchy items</param>
        public async Task SetBulkAnswerAsync(OutOfStockMonitoringQuestion question, bool? answer, MonitoringHierarchyType type)
        {
            await SetBulkAnswerAsync(question, answer, type, null);
        }

        /// <summary>
        /// Set bulk answer for given <see cref="OutOfStockMonitoringQuestion"/> for products in specific hierarchy <see cref="IEditableHierarchyNode"/>
        /// </summary>
        /// <param name="question">Question to set bulk answer to</param>
        /// <param name="answer">Answer value</param>
        /// <param name="type">Type of requested hierarchy items</param>
        /// <param name="parentNode">Parent hierarchy item</param>
        public async Task SetBulkAnswerAsync(OutOfStockMonitoringQuestion question, bool? answer, MonitoringHierarchyType type, IEditableHierarchyNode parentNode)
        {
            // Same selection of eligible wrappers.
            var editableMonitoringProducts = _loadedProducts
                .Where(x => x.Value.Type.Equals(EditableMonitoringProductType.Initial) || (x.Value.Type.Equals(EditableMonitoringProductType.Additional) && ((EditableAdditionalMonitoringProduct)x.Value).IsAdded))
                .Select(x => x.Value)
                .ToList();

            IEnumerable<int> editedProductInternalIds = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // Out-of-stock answers follow the same collection choice as the others.
                editedProductInternalIds = SetBulkAnswerInternal(question, type, parentNode, collection => collection.SetBulkAnswer(question.BlOutOfStockMonitoringQuestion, answer,
                    editableMonitoringProducts.Select(editableMonitoringProduct => editableMonitoringProduct.MonitoringProduct).ToList()));
            });

            foreach (var editableMonitoringProduct in editableMonitoringProducts.Where(x => editedProductInternalIds.Contains(x.MonitoringProduct.ProductInternalId)))
            {
                await editableMonitoringProduct.SetAnswerInternalAsync(question, answer, false);
            }

            _editableMonitoringAnswer.ExecuteAfterBulkAnswer();
        }

        /// <summary>
        /// Set bulk answer for given <see cref="FacingsMonitoringQuestion"/> for products in all hierarchies
        /// </summary>
        /// <param name="question">Question to set bulk answer to</param>
        /// <param name="answer">Answer value</param>
        /// <param name="type">Type of requested hierarchy items</param>
        public async Task SetBulkAnswerAsync(FacingsMonitoringQuestion question, int? answer, MonitoringHierarchyType type)
        {
            await SetBulkAnswerAsync(question, answer, type, null);
        }

        /// <summary>
        /// Set bulk answer for given <see cref="FacingsMonitoringQuestion"/> for products in specific hierarchy <see cref="IEditableHierarchyNode"/>
        /// </summary>
        /// <param name="question">Question to set bulk answer to</param>
        /// <param name="answer">Answer value</param>
        /// <param name="type">Type of requested hierarchy items</param>
        /// <param name="parentNode">Parent hierarchy item</param>
        public async Task SetBulkAnswerAsync(FacingsMonitoringQuestion question, int? answer, MonitoringHierarchyType type, IEditableHierarchyNode parentNode)
        {
            // Same selection of eligible wrappers.
            var editableMonitoringProducts = _loadedProducts
                .Where(x => x.Value.Type.Equals(EditableMonitoringProductType.Initial) ||(x.Value.Type.Equals(EditableMonitoringProductType.Additional) && ((EditableAdditionalMonitoringProduct)x.Value).IsAdded))
                .Select(x => x.Value)
                .ToList();

            // Facings need the monitoring definition's default hierarchy type for the
            // business-layer write.
            var hierarchyType = await _editableMonitoringAnswer.MonitoringDefinition.GetDefaultHierarchyTypeAsync();
            // None is sent as null, any other type as its integer value; for example a Brand
            // default becomes (int)MonitoringHierarchyType.Brand.
            int? hierarchyTypeBL = hierarchyType != MonitoringHierarchyType.None ? (int?) hierarchyType : null;
            IEnumerable<int> editedProductInternalIds = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // The nullable hierarchy type is passed between the answer and the product list.
                editedProductInternalIds = SetBulkAnswerInternal(question, type, parentNode, collection => collection.SetBulkAnswer(question.BlFacingsMonitoringQuestion, answer,
                    hierarchyTypeBL, editableMonitoringProducts.Select(editableMonitoringProduct => editableMonitoringProduct.MonitoringProduct).ToList()));
            });

            foreach (var editableMonitoringProduct in editableMonitoringProducts.Where(x => editedProductInternalIds.Contains(x.MonitoringProduct.ProductInternalId)))
            {
                await editableMonitoringProduct.SetAnswerInternalAsync(question, answer, false);
            }

            // Hierarchy validation is awaited before the general post-processing, so both see the
            // updated facings.
            await _editableMonitoringAnswer.ValidateHierarchy();
            _editableMonitoringAnswer.ExecuteAfterBulkAnswer();
        }

        /// <summary>
        /// Set bulk answer for given <see cref="LinearSpaceMonitoringQuestion"/> for products in all hierarchies
        /// </summary>
        /// <param name="question">Question to set bulk answer to</param>
        /// <param name="answer">Answer value</param>
        /// <param name="type">Type of requested hierarchy items</param>
        public async Task SetBulkAnswerAsync(LinearSpaceMonitoringQuestion question, decimal? answer, MonitoringHierarchyType type)
        {
            await SetBulkAnswerAsync(question, answer, type, null);
        }

        /// <summary>
        /// Set bulk answer for given <see cref="LinearSpaceMonitoringQuestion"/> for products in specific hierarchy <see cref="IEditableHierarchyNode"/>
        /// </summary>
        /// <param name="question">Question to set bulk answer to</param>
        /// <param name="answer">Answer value</param>
        /// <param name="type">Type of requested hierarchy items</param>
        /// <param name="parentNode">Parent hierarchy item</param>
        public async Task SetBulkAnswerAsync(LinearSpaceMonitoringQuestion question, decimal? answer, MonitoringHierarchyType type, IEditableHierarchyNode parentNode)
        {
            // Same selection of eligible wrappers.
            var editableMonitoringProducts = _loadedProducts
                .Where(x => x.Value.Type.Equals(EditableMonitoringProductType.Initial) || (x.Value.Type.Equals(EditableMonitoringProductType.Additional) && ((EditableAdditionalMonitoringProduct)x.Value).IsAdded))
                .Select(x => x.Value)
                .ToList();

            // As with facings, None becomes null and other types their integer value.
            var hierarchyType = await _editableMonitoringAnswer.MonitoringDefinition.GetDefaultHierarchyTypeAsync();
            int? hierarchyType2 = hierarchyType != MonitoringHierarchyType.None ? (int?)hierarchyType : null;
            IEnumerable<int> editedProductInternalIds = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                editedProductInternalIds = SetBulkAnswerInternal(question, type, parentNode, collection => collection.SetBulkAnswer(question.BlLinearSpaceMonitoringQuestion, answer,
                    hierarchyType2, editableMonitoringProducts.Select(editableMonitoringProduct => editableMonitoringProduct.MonitoringProduct).ToList()));
            });

            foreach (var editableMonitoringProduct in editableMonitoringProducts.Where(x => editedProductInternalIds.Contains(x.MonitoringProduct.ProductInternalId)))
            {
                // The explicit null cast picks the overload taking an orientation and leaves the
                // orientation unset.
                await editableMonitoringProduct.SetAnswerInternalAsync(question, answer, (BusinessLayer.Monitorings.FacingOrientations)null, false);
            }

            // Linear-space answers also revalidate the hierarchy before the post-processing step.
            await _editableMonitoringAnswer.ValidateHierarchy();
            _editableMonitoringAnswer.ExecuteAfterBulkAnswer();
        }

        #endregion

        /// <summary>
        /// Gets sub items for given <see cref="IReadOnlyHierarchyNode"/> asynchronously
        /// </summary>
        /// <param name="type">Type of requested hierarchy items</param>
        /// <param name="parentNode">Optional parent <see cref="IReadOnlyHierarchyNode"/></param>
        /// <param name="startIndex">Start index</param>
        /// <param name="length">Length of collection</param>
        public async Task<EditableHierarchyNodeContent> GetHierarchyNodeContentAsync(MonitoringHierarchyType type, IEditableHierarchyNode parentNode, int startIndex, int length)
        {
            // Unlike the root variant, this does not prepare the cached root collection.
            return await GetHierarchyNodeContentInternalAsync(type, parentNode, startIndex, length);
        }



        /// <summary>
        /// Gets sub items for given root <see cref="IReadOnlyHierarchyNode"/> asynchronously
        /// </summary>
        /// <param name="type">Type of requested hierarchy items</param>
        /// <param name="startIndex">Start index</param>
        /// <param name="length">Length of collection</param>
        public async Task<EditableHierarchyNodeContent> GetRootHierarchyNodeContentAsync(MonitoringHierarchyType type, int startIndex, int length)
        {
            // Builds the cached root collection at most once; later root requests and bulk answers
            // at the root reuse it.
            await CustomTaskScheduler.Schedule(() =>
            {
                // The brand root holds products without a brand, sorted, matching what
                // GetBrandRootProductCountAsync counts.
                if (type.Equals(MonitoringHierarchyType.Brand) && _loadedEditableMonitoringProductCollectionForRootHierarchyNode == null)
                {
                    _loadedEditableMonitoringProductCollectionForRootHierarchyNode = _loadedEditableMonitoringProductCollection.Clone();
                    MonitoringProductCollectionFilterBuilder filters = new MonitoringProductCollectionFilterBuilder(_filters);
                    filters.FilterMonitoringProductsWithoutBrand();
                    _loadedEditableMonitoringProductCollectionForRootHierarchyNode.LoadItems(filters, _sorting);
                }

                // A root collection already built for any type is kept, so a codelist root built
                // first stays in use for a later brand root and the reverse.
                if (_loadedEditableMonitoringProductCollectionForRootHierarchyNode == null)
                {
                    if (type.Equals(MonitoringHierarchyType.Codelist1) ||
                        type.Equals(MonitoringHierarchyType.Codelist2) ||
                        type.Equals(MonitoringHierarchyType.Codelist3) ||
                        type.Equals(MonitoringHierarchyType.Codelist4) ||
                        type.Equals(MonitoringHierarchyType.Codelist5) ||
                        type.Equals(MonitoringHierarchyType.Codelist6) ||
                        type.Equals(MonitoringHierarchyType.Codelist7) ||
                        type.Equals(MonitoringHierarchyType.Codelist8) ||
                        type.Equals(MonitoringHierarchyType.Codelist9) ||
                        type.Equals(MonitoringHierarchyType.Codelist10) ||
                        type.Equals(MonitoringHierarchyType.Codelist11) ||
                        type.Equals(MonitoringHierarchyType.Codelist12))
                    {
                        _loadedEditableMonitoringProductCollectionForRootHierarchyNode = _loadedEditableMonitoringProductCollection.Clone();
                        MonitoringProductCollectionFilterBuilder filters =
                            new MonitoringProductCollectionFilterBuilder(_filters);
                        // A null codelist is passed for the column of the chosen type, so the root
                        // codelist collection holds products filtered on an empty value in that
                        // column.
                        FilterCodelistByHierarchyType(type, filters, null);
                        _loadedEditableMonitoringProductCollectionForRootHierarchyNode.LoadItems(filters, _sorting);
                    }
                }
            });

            // The content itself is loaded with a null parent after the root collection is ready.
            return await GetHierarchyNodeContentInternalAsync(type, null, startIndex, length);
        }

        /// <summary>
        /// Free up all resources and unsubscribe from events
        /// </summary>
        public void Dispose()
        {
            // Only the caches are emptied; the collections and fields stay, and the basket handler
            // remains attached until UnHookEvents is called.
            _loadedProducts.Clear();
            _hiddenProductsFromRootHierarchyNode.Clear();
            _hiddenProducts.Clear();
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Subscribes to the single basket instance; calling it twice would attach the handler
        /// twice, and each attachment needs one UnHookEvents.
        /// </summary>
        internal void HookEvents()
        {
            ProductBasket.Instance.ProductBasketItemAdded += HandleOnProductBasketItemAdded;
        }

        internal void UnHookEvents()
        {
            ProductBasket.Instance.ProductBasketItemAdded -= HandleOnProductBasketItemAdded;
        }

        /// <summary>
        /// An async void handler: exceptions from hiding are not observed by the basket that raised
        /// the event.
        /// </summary>
        private async void HandleOnProductBasketItemAdded(object sender, CollectionItemAddEventArgs<ProductBasketItem> e)
        {
            // Only the not-on-shopping-list view hides products put into the basket; other views
            // ignore the event.
            if (_filterShoppingListOption.Equals(FilterShoppingListOption.NotOnShoppingList))
            {
                await HideEditableMonitoringProductAsync(e.Item.Product.BlProduct.ProductInternalId, MonitoringProductVisibilityChangedAction.AddedToShoppingList, null);
            }
        }

        /// <summary>
        /// Called when a product's checked state changes; in checked or unchecked views the product
        /// leaves or re-enters the list.
        /// </summary>
        internal async Task CheckedProductChangedAsync(EditableMonitoringProduct editableMonitoringProduct, bool value, MonitoringQuestion question)
        {
            if (_filterCheckedProductOption.Equals(FilterCheckedProductOption.NotCheckedProducts) ||
                _filterCheckedProductOption.Equals(FilterCheckedProductOption.CheckedProducts))
            {
                // A cached product is taken as visible and is hidden; an uncached one is taken as
                // hidden and is shown again, so a product never wrapped is shown rather than
                // hidden.
                if (_loadedProducts.ContainsKey(editableMonitoringProduct.BlProduct.ProductInternalId))
                {
                    await HideEditableMonitoringProductAsync(editableMonitoringProduct.BlProduct.ProductInternalId,
                        value ? MonitoringProductVisibilityChangedAction.Checked : MonitoringProductVisibilityChangedAction.Unchecked, question);
                }
                else
                {
                    // The action reports the new checked value, so listeners can tell why
                    // visibility changed.
                    await ShowEditableMonitoringProductAsync(editableMonitoringProduct,
                        value ? MonitoringProductVisibilityChangedAction.Checked : MonitoringProductVisibilityChangedAction.Unchecked, question);
                }
            }
        }

        /// <summary>
        /// Determines if given product is contained in the list of products, which the answer contains
        /// The check is done on the full BL monitoring product collection of the given answer, including customer filter
        /// </summary>
        /// <param name="product">product to check</param>
        /// <returns>true if the product is contained in monitoring, according to the issues above</returns>
        internal bool ContainsProduct(Product product)
        {
            // Looks in the current id list, so products hidden through
            // HideEditableMonitoringProductAsync are reported as not contained.
            return _editableMonitoringProductIds.Contains(product.ProductInternalId);
        }

        /// <summary>
        /// Wraps and caches one product; a product missing from the shared collection passes null
        /// to CacheLoadedProduct, which would throw there.
        /// </summary>
        internal async Task AddProductsAsync(Product product)
        {
            // Awaited outside the scheduled delegate because the delegate is synchronous.
            var monitoringQuestions = await _editableMonitoringAnswer.GetQuestionsAsync();
            var campaign = await _editableMonitoringAnswer.GetCampaignAsync();
            var salesTeam = await _editableMonitoringAnswer.GetSalesTeamAsync();

            await CustomTaskScheduler.Schedule(() =>
            {
                CacheLoadedProduct(_loadedEditableMonitoringProductCollection.GetMonitoringProduct(product.ProductInternalId),
                    monitoringQuestions, campaign, salesTeam);
            });
        }

        internal async Task<CollectionPresenter<EditableMonitoringProduct>> GetMonitoringProductCollectionAsync(int startIndex, int length)
        {
            // Pages the shared collection directly, without node filters, in its loaded order.
            return new CollectionPresenter<EditableMonitoringProduct>(await GetProductCollectionInternalAsync(startIndex, length, _loadedEditableMonitoringProductCollection));
        }

        #endregion

        #region Private methods

        ///Sets last used hierarchy items, these items are used for indexing products
        ///@param startIndex - where to start, used to allow for loading products via pagination
        ///@param ids - list of products that are loaded, in the currently selected graph
        private void SetLastUsedHierarchyItems(int startIndex, List<int> ids)
        {
            // Nothing is recorded when the monitoring module is off; GetIndexPerProduct then uses
            // the id list.
            if (ApplicationSessionContext.Instance.OneCodebaseModulesConfiguration.IsMonitoringsModuleEnabled)
            {
                // A null list clears the dictionary, sending GetIndexPerProduct back to the id
                // list.
                if (ids != null)
                {
                    this._lastUsedHierarchyItemIdsAndIndexes = new Dictionary<int, int>();
                    for (int i = 0; i < ids.Count; i++)
                    {
                        // Indices are offset by the sub-node count so products follow the nodes;
                        // with startIndex 3 and ids [10, 20] the result is {10: 3, 20: 4}, and -1
                        // is treated as 0. Ids must be distinct, since Dictionary.Add throws on a
                        // repeated key.
                        var index = Math.Max(startIndex, 0) + i;
                        this._lastUsedHierarchyItemIdsAndIndexes.Add(ids[i], index);
                    }
                }
                else
                {
                    this._lastUsedHierarchyItemIdsAndIndexes = null;
                }
            }
        }
        /// <summary>
        /// Returns one page mixing sub-nodes and products: nodes fill the page first, then products
        /// of the parent fill what is left, with startIndex counted across both.
        /// </summary>
        private async Task<EditableHierarchyNodeContent> GetHierarchyNodeContentInternalAsync(MonitoringHierarchyType type, IEditableHierarchyNode parentNode, int startIndex, int length)
        {
            // Both values are passed to every node built for this page.
            var sosCalculationQuestion = await _editableMonitoringAnswer.MonitoringDefinition.GetShareOfShelfCalculationQuestionAsync();
            var totalSpaceFillType = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetConfiguredDefaultHierarchyTypeAsync();
            CollectionPresenter<IEditableHierarchyNode> subNodes;
            CollectionPresenter<EditableMonitoringProduct> products;

            switch (type)
            {
                case MonitoringHierarchyType.Brand:
                    // Replaced on every brand request, so only the last page's nodes are available
                    // to GetBrandHierarchyNodeAsync.
                    _loadedBrands = new List<IEditableHierarchyNode>();

                    // Returns the total number of sub-brands, not the number loaded, so the
                    // product offset can be computed.
                    int allBrandsCount = await LoadBrandNodeCollectionAsync(_loadedBrands, parentNode, startIndex, length, sosCalculationQuestion, totalSpaceFillType);


                    products = new CollectionPresenter<EditableMonitoringProduct>(new List<EditableMonitoringProduct>());
                    List<int> brandIds = null;

                    // Products are loaded only when the nodes did not fill the page.
                    if (_loadedBrands.Count < length)
                    {
                        // Worked example with 20 sub-brands and length 10: startIndex 15 loads
                        // brands 15 to 19 and products from 0 with length 5; startIndex 25 loads
                        // no brands and products from 5 with length 10.
                        var startIndexAfterBrands = startIndex - allBrandsCount;
                        var product = await GetFilteredProductsInBrandAsync(startIndexAfterBrands > 0 ? startIndexAfterBrands : 0, length - _loadedBrands.Count, (EditableBrandHierarchyNode)parentNode);
                        products = product.products;
                        brandIds = product.ids;
                    }

                    // When the page was full of brands, the ids are still loaded so the index
                    // dictionary covers all products of this node.
                    if (brandIds == null && ApplicationSessionContext.Instance.OneCodebaseModulesConfiguration.IsMonitoringsModuleEnabled)
                    {
                        var productCollection = await LoadEditableMonitoringProductCollectionAsync((EditableBrandHierarchyNode)parentNode);
                        brandIds = productCollection.GetPrimaryKeys().ToList();
                    }

                    // allBrandsCount is the offset, so each product's index is its position after
                    // all sub-brands of the node.
                    SetLastUsedHierarchyItems(allBrandsCount, brandIds);

                    subNodes = new CollectionPresenter<IEditableHierarchyNode>(_loadedBrands);
                    break;

                case MonitoringHierarchyType.Category:
                    _loadedCategories = new List<IEditableHierarchyNode>();

                    // Same paging as brands, using the category sub-collection.
                    int allCategoriesCount =  await LoadCategoryCollectionAsync(_loadedCategories, parentNode, startIndex, length, sosCalculationQuestion, totalSpaceFillType);
                    
                    products = new CollectionPresenter<EditableMonitoringProduct>(new List<EditableMonitoringProduct>());
                    List<int> categoryIds = null;

                    // At the category root (null parent) no products are listed, matching
                    // GetHierarchyItemsCountAsync.
                    if (_loadedCategories.Count < length && parentNode != null)
                    {
                        var startIndexAfterCategories = startIndex - allCategoriesCount;
                        var product = await GetFilteredProductsInCategoryAsync(startIndexAfterCategories > 0 ? startIndexAfterCategories : 0, length - _loadedCategories.Count, (EditableCategoryHierarchyNode)parentNode);
                        categoryIds = product.ids;
                        products = product.products;
                    }

                    if (categoryIds == null && ApplicationSessionContext.Instance.OneCodebaseModulesConfiguration.IsMonitoringsModuleEnabled)
                    {
                        if (parentNode != null)
                        {
                            var productCollection = await LoadEditableMonitoringProductCollectionAsync((EditableCategoryHierarchyNode)parentNode);
                            categoryIds = productCollection.GetPrimaryKeys().ToList();
                        }
                        else
                        {
                            // An empty list, not null, so the index dictionary is reset to empty
                            // and every lookup returns -1.
                            categoryIds = new List<int>();
                        }
                    }

                    SetLastUsedHierarchyItems(allCategoriesCount, categoryIds);

                    subNodes = new CollectionPresenter<IEditableHierarchyNode>(_loadedCategories);
                    break;

                case MonitoringHierarchyType.Codelist1:
                case MonitoringHierarchyType.Codelist2:
                case MonitoringHierarchyType.Codelist3:
                case MonitoringHierarchyType.Codelist4:
                case MonitoringHierarchyType.Codelist5:
                case MonitoringHierarchyType.Codelist6:
                case MonitoringHierarchyType.Codelist7:
                case MonitoringHierarchyType.Codelist8:
                case MonitoringHierarchyType.Codelist9:
                case MonitoringHierarchyType.Codelist10:
                case MonitoringHierarchyType.Codelist11:
                case MonitoringHierarchyType.Codelist12:
                    _loadedCodelists = new List<IEditableHierarchyNode>();

                    // Below the root GetCodelistCollection yields no sub-items, so the count is 0
                    // and the page is filled with products only.
                    int allCodelistCount = await LoadCodelistNodeCollectionAsync(_loadedCodelists, parentNode, type, startIndex, length, sosCalculationQuestion, totalSpaceFillType);

                    products = new CollectionPresenter<EditableMonitoringProduct>(new List<EditableMonitoringProduct>());
                    List<int> codelistIds = null;

                    if (_loadedCodelists.Count < length)
                    {
                        var startIndexAfterCodelist = startIndex - allCodelistCount;
                        // The default hierarchy type chooses the codelist column when the parent
                        // is null or carries no codelist.
                        var product = await GetFilteredProductsInCodelistAsync(startIndexAfterCodelist > 0 ? startIndexAfterCodelist : 0, length - _loadedCodelists.Count, (EditableCodelistHierarchyNode)parentNode, totalSpaceFillType);
                        products = product.products;
                        codelistIds = product.ids;
                    }

                    if (codelistIds == null && ApplicationSessionContext.Instance.OneCodebaseModulesConfiguration.IsMonitoringsModuleEnabled)
                    {
                        // Loads all products of the codelist, not only updatable ones, to build
                        // the index dictionary.
                        var productCollection = await LoadEditableMonitoringProductCollectionAsync((EditableCodelistHierarchyNode)parentNode, totalSpaceFillType, false);
                        codelistIds = productCollection.GetPrimaryKeys().ToList();
                    }

                    SetLastUsedHierarchyItems(allCodelistCount, codelistIds);

                    subNodes = new CollectionPresenter<IEditableHierarchyNode>(_loadedCodelists);
                    break;

                case MonitoringHierarchyType.None:
                default:
                    // The flat view pages the shared collection and returns no sub-nodes.
                    products = await GetMonitoringProductCollectionAsync(startIndex, length);
                    subNodes = new CollectionPresenter<IEditableHierarchyNode>(new List<IEditableHierarchyNode>());

                    // Passing null drops the node index dictionary so GetIndexPerProduct falls
                    // back to the id list.
                    SetLastUsedHierarchyItems(-1, null);

                    break;
            }

            return new EditableHierarchyNodeContent
            {
                Products = products,
                SubNodes = subNodes
            };
        }

        /// <summary>
        /// A null parent gives the answer's top-level brands; otherwise the children of the parent
        /// brand.
        /// </summary>
        private EditableMonitoringProductBrandCollection GetBrandCollection(IEditableHierarchyNode parentNode)
        {
            EditableMonitoringProductBrandCollection collection;

            if (parentNode == null)
            {
                collection = _editableMonitoringAnswer.BlEditableMonitoringAnswer.MonitoringProductBrands;
            }
            else
            {
                // Guards the cast below; asking for brands under a category or codelist node
                // throws ArgumentException.
                if (!(parentNode is EditableBrandHierarchyNode))
                {
                    throw new ArgumentException("Type of parent node does not match requested type of hierarchy");
                }

                collection = ((EditableBrandHierarchyNode)parentNode).Brand.BlMonitoringProductBrand.MonitoringProductBrandChildren;
            }

            return collection;
        }

        /// <summary>
        /// Returns the answer's codelists at the root and null below it; every caller of this
        /// method handles the null.
        /// </summary>
        private EditableMonitoringProductCodelistCollection GetCodelistCollection(IEditableHierarchyNode parentNode)
        {
            EditableMonitoringProductCodelistCollection collection;

            if (parentNode == null)
            {
                collection = _editableMonitoringAnswer.BlEditableMonitoringAnswer.MonitoringProductCodelists;
            }
            else
            {
                collection = null;
            }

            return collection;
        }

        /// <summary>
        /// Same rule as GetBrandCollection: top-level categories for null, children for a category
        /// parent, ArgumentException otherwise.
        /// </summary>
        private EditableMonitoringProductCategoryCollection GetCategoryCollection(IEditableHierarchyNode parentNode)
        {
            EditableMonitoringProductCategoryCollection collection;

            if (parentNode == null)
            {
                collection = _editableMonitoringAnswer.BlEditableMonitoringAnswer.MonitoringProductCategories;
            }
            else
            {
                if (!(parentNode is EditableCategoryHierarchyNode))
                {
                    throw new ArgumentException("Type of parent node does not match requested type of hierarchy");
                }

                collection = ((EditableCategoryHierarchyNode)parentNode).Category.BlMonitoringProductCategory.MonitoringProductCategoryChildren;
            }

            return collection;
        }

        /// <summary>
        /// A null category applies only the shared filters, so the result then holds every filtered
        /// product.
        /// </summary>
        private async Task<EditableMonitoringProductCollection> LoadEditableMonitoringProductCollectionAsync(EditableCategoryHierarchyNode category)
        {
            MonitoringProductCollectionFilterBuilder filters = new MonitoringProductCollectionFilterBuilder(_filters);
            if (category != null)
            {
                filters.FilterMonitoringProductsWhereCategoryIs(category.Category.BlMonitoringProductCategory);
            }

            EditableMonitoringProductCollection productCollection = null;
            // The clone is loaded with the filters and sorting, leaving the shared collection's
            // loaded content as it was.
            await CustomTaskScheduler.Schedule(() =>
            {
                productCollection = _loadedEditableMonitoringProductCollection.Clone();
                productCollection.LoadItems(filters, _sorting);
            });

            return productCollection;
        }

        /// <summary>
        /// Returns one page of wrapped products plus the ids of every product in the category,
        /// which the caller turns into the index dictionary.
        /// </summary>
        private async Task<(CollectionPresenter<EditableMonitoringProduct> products, List<int> ids)> GetFilteredProductsInCategoryAsync(int startIndex, int length, EditableCategoryHierarchyNode category)
        {
            var productCollection = await LoadEditableMonitoringProductCollectionAsync(category);
            //Select products from current collection according to parametres
            var productList = await GetProductCollectionAndInitProductsAsync(startIndex, length, productCollection);
            // The ids come from the whole filtered collection, not only the page, so index lookups
            // work for products outside it.
            return (new CollectionPresenter<EditableMonitoringProduct>(productList), productCollection.GetPrimaryKeys().ToList());
        }

        /// <summary>
        /// Unlike the category variant, a null brand means products with no brand rather than all
        /// products.
        /// </summary>
        private async Task<EditableMonitoringProductCollection> LoadEditableMonitoringProductCollectionAsync(EditableBrandHierarchyNode brand)
        {
            MonitoringProductCollectionFilterBuilder filters = new MonitoringProductCollectionFilterBuilder(_filters);
            if (brand != null)
            {
                filters.FilterMonitoringProductsWhereBrandIs(brand.Brand.BlMonitoringProductBrand);
            }
            else
            {
                //Filtering products without brand
                filters.FilterMonitoringProductsWithoutBrand();
            }

            EditableMonitoringProductCollection productCollection = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                productCollection = _loadedEditableMonitoringProductCollection.Clone();
                productCollection.LoadItems(filters, _sorting);
            });

            return productCollection;
        }

        /// <summary>
        /// Same page-plus-ids result as the category variant, for a brand or for the unbranded root
        /// products.
        /// </summary>
        private async Task<(CollectionPresenter<EditableMonitoringProduct> products, List<int> ids)> GetFilteredProductsInBrandAsync(int startIndex, int length, EditableBrandHierarchyNode brand)
        {
            var productCollection = await LoadEditableMonitoringProductCollectionAsync(brand);
            //Select products from current collection according to parametres
            var productList = await GetProductCollectionAndInitProductsAsync(startIndex, length, productCollection);
            return (new CollectionPresenter<EditableMonitoringProduct>(productList), productCollection.GetPrimaryKeys().ToList());
        }

        /// <summary>
        /// Resolves which of the twelve codelist columns to filter and filters that column by the
        /// node's codelist.
        /// </summary>
        private async Task<EditableMonitoringProductCollection> LoadEditableMonitoringProductCollectionAsync(EditableCodelistHierarchyNode codelist, MonitoringHierarchyNodeType monitoringHierarchyNodeType, bool onlyUpdatableItems)
        {
            MonitoringProductCollectionFilterBuilder filters = new MonitoringProductCollectionFilterBuilder(_filters);
            // Adds the in-monitoring filter when only updatable items are wanted.
            if (onlyUpdatableItems)
            {
                filters.FilterMonitoringProductsInMonitoring();
            }
            // Null when no node is given, in which case the filter below compares against null.
            var codelistToFilter = codelist?.Codelist.BlMonitoringProductCodelist;
            // The codelist's own type wins; only without one is the node type mapped, for example
            // Codelist3 to ProductCodelist3. A non-codelist node type throws
            // InvalidOperationException.
            var codelistType = codelistToFilter?.Type ?? monitoringHierarchyNodeType switch
            {
                MonitoringHierarchyNodeType.Codelist1 => CodelistItemId.ProductCodelist1,
                MonitoringHierarchyNodeType.Codelist2 => CodelistItemId.ProductCodelist2,
                MonitoringHierarchyNodeType.Codelist3 => CodelistItemId.ProductCodelist3,
                MonitoringHierarchyNodeType.Codelist4 => CodelistItemId.ProductCodelist4,
                MonitoringHierarchyNodeType.Codelist5 => CodelistItemId.ProductCodelist5,
                MonitoringHierarchyNodeType.Codelist6 => CodelistItemId.ProductCodelist6,
                MonitoringHierarchyNodeType.Codelist7 => CodelistItemId.ProductCodelist7,
                MonitoringHierarchyNodeType.Codelist8 => CodelistItemId.ProductCodelist8,
                MonitoringHierarchyNodeType.Codelist9 => CodelistItemId.ProductCodelist9,
                MonitoringHierarchyNodeType.Codelist10 => CodelistItemId.ProductCodelist10,
                MonitoringHierarchyNodeType.Codelist11 => CodelistItemId.ProductCodelist11,
                MonitoringHierarchyNodeType.Codelist12 => CodelistItemId.ProductCodelist12,
                _ => throw new InvalidOperationException(),
            };
            // A codelist type outside the twelve listed adds no column filter, leaving only the
            // shared filters.
            switch (codelistType)
            {
                case CodelistItemId.ProductCodelist1:
                    filters.FilterMonitoringProductsWhereCodelist1Is(codelistToFilter);
                    break;
                case CodelistItemId.ProductCodelist2:
                    filters.FilterMonitoringProductsWhereCodelist2Is(codelistToFilter);
                    break;
                case CodelistItemId.ProductCodelist3:
                    filters.FilterMonitoringProductsWhereCodelist3Is(codelistToFilter);
                    break;
                case CodelistItemId.ProductCodelist4:
                    filters.FilterMonitoringProductsWhereCodelist4Is(codelistToFilter);
                    break;
                case CodelistItemId.ProductCodelist5:
                    filters.FilterMonitoringProductsWhereCodelist5Is(codelistToFilter);
                    break;
                case CodelistItemId.ProductCodelist6:
                    filters.FilterMonitoringProductsWhereCodelist6Is(codelistToFilter);
                    break;
                case CodelistItemId.ProductCodelist7:
                    filters.FilterMonitoringProductsWhereCodelist7Is(codelistToFilter);
                    break;
                case CodelistItemId.ProductCodelist8:
                    filters.FilterMonitoringProductsWhereCodelist8Is(codelistToFilter);
                    break;
                case CodelistItemId.ProductCodelist9:
                    filters.FilterMonitoringProductsWhereCodelist9Is(codelistToFilter);
                    break;
                case CodelistItemId.ProductCodelist10:
                    filters.FilterMonitoringProductsWhereCodelist10Is(codelistToFilter);
                    break;
                case CodelistItemId.ProductCodelist11:
                    filters.FilterMonitoringProductsWhereCodelist11Is(codelistToFilter);
                    break;
                case CodelistItemId.ProductCodelist12:
                    filters.FilterMonitoringProductsWhereCodelist12Is(codelistToFilter);
                    break;
            }
            // Filtered and sorted on a clone like the brand and category loads.
            EditableMonitoringProductCollection productCollection = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                productCollection = _loadedEditableMonitoringProductCollection.Clone();
                productCollection.LoadItems(filters, _sorting);
            });

            return productCollection;
        }

        private async Task<(CollectionPresenter<EditableMonitoringProduct> products, List<int> ids)> GetFilteredProductsInCodelistAsync(int startIndex, int length, EditableCodelistHierarchyNode codelist, MonitoringHierarchyNodeType monitoringHierarchyNodeType)
        {
            // Loads all codelist products, not only updatable ones, before taking the requested
            // page.
            var productCollection = await LoadEditableMonitoringProductCollectionAsync(codelist, monitoringHierarchyNodeType, false);
            //Select products from current collection according to parametres
            var productList = await GetProductCollectionAndInitProductsAsync(startIndex, length, productCollection);
            return (new CollectionPresenter<EditableMonitoringProduct>(productList), productCollection.GetPrimaryKeys().ToList());
        }

        /// <summary>
        /// Picks the business-layer collection that a bulk answer targets, applies the answer
        /// through the callback and returns that collection's product ids.
        /// </summary>
        private IEnumerable<int> SetBulkAnswerInternal(MonitoringQuestion monitoringQuestion, MonitoringHierarchyType type, IEditableHierarchyNode parentNode, Action<EditableMonitoringProductCollection> setBulkAnswer)
        {
            EditableMonitoringProductCollection collection = null;
            // A brand parent targets its node collection; at the brand root the cached root
            // collection is used, which is null until GetRootHierarchyNodeContentAsync has run.
            if (type == MonitoringHierarchyType.Brand)
            {
                if (parentNode != null)
                {
                    collection = ((EditableBrandHierarchyNode)parentNode).EditableMonitoringProductCollection;
                }
                else
                {
                    collection = _loadedEditableMonitoringProductCollectionForRootHierarchyNode;
                }

                // The cached answer for this question is cleared in items created by the shared
                // collection whichever branch is taken.
                _loadedEditableMonitoringProductCollection.ClearCacheAnswerInCreatedItems(monitoringQuestion.BlMonitoringQuestion);
            }
            else if (type == MonitoringHierarchyType.Category)
            {
                // A null category parent leaves collection null, so a category-root bulk answer
                // writes nothing and returns no ids.
                if (parentNode != null)
                {
                    collection = ((EditableCategoryHierarchyNode)parentNode).EditableMonitoringProductCollection;
                }

                _loadedEditableMonitoringProductCollection.ClearCacheAnswerInCreatedItems(monitoringQuestion.BlMonitoringQuestion);
            }
            else
            {
                // Codelist nodes target their own collection; any other case, including the None
                // type and a null parent, targets the whole shared collection.
                if (parentNode is EditableCodelistHierarchyNode node)
                {
                    collection = node.EditableMonitoringProductCollection;
                }
                else
                {
                    collection = _loadedEditableMonitoringProductCollection;
                }

                _loadedEditableMonitoringProductCollection.ClearCacheAnswerInCreatedItems(monitoringQuestion.BlMonitoringQuestion);
            }

            // Skipping a null collection keeps the root-without-collection cases from throwing.
            if (collection != null)
            {
                setBulkAnswer(collection);
            }

            // An empty list when nothing was targeted, so the callers' Contains filter matches no
            // wrapper.
            return collection?.GetPrimaryKeys() ?? new List<int>();
        }

        /// <summary>
        /// Loads the sub-brands of the parent (or the top level) filtered by the presenter's
        /// product status.
        /// </summary>
        private async Task<EditableMonitoringProductBrandCollection> LoadEditableMonitoringProductBrandCollectionAsync(IEditableHierarchyNode parentNode)
        {
            EditableMonitoringProductBrandCollection subBrands = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                subBrands = GetBrandCollection(parentNode);

                MonitoringProductBrandCollectionFilterBuilder brandFilters = new MonitoringProductBrandCollectionFilterBuilder();
                // Three statuses map to a filter; All and Additional add none, so every brand is
                // loaded for them.
                switch (_filterProductStatus)
                {
                    case FilterProductStatus.InMonitoring:
                        brandFilters.FilterMonitoringProductsInMonitoring();
                        break;
                    case FilterProductStatus.ProductList:
                        brandFilters.FilterProductListMonitoringProducts();
                        break;
                    case FilterProductStatus.Added:
                        brandFilters.FilterAdditionalMonitoringProducts(AdditionalMonitoringProductState.Added);
                        break;
                    case FilterProductStatus.All:
                        break;
                    case FilterProductStatus.Additional:
                        break;
                }
                // Loads the collection in place, so it is the same instance GetBrandCollection
                // returned, not a clone.
                subBrands.LoadItems(brandFilters);
            });


            return subBrands;
        }

        /// <summary>
        /// Appends up to length nodes starting at startIndex to loadedBrands and returns the total
        /// sub-brand count.
        /// </summary>
        private async Task<int> LoadBrandNodeCollectionAsync(
            List<IEditableHierarchyNode> loadedBrands, IEditableHierarchyNode parentNode, int startIndex, int length, MonitoringQuestion sosCalculationQuestion,
            MonitoringHierarchyNodeType totalSpaceFillType)
        {
            int allBrandsCount = 0;
            var subBrands = await LoadEditableMonitoringProductBrandCollectionAsync(parentNode);
            await CustomTaskScheduler.Schedule(() =>
            {
                // The total is taken before paging so the caller can offset products past all
                // brands.
                allBrandsCount = subBrands.Count;

                // Stops at the page size or the end; with 12 brands, startIndex 10 and length 5,
                // brands 10 and 11 are added and 12 is returned.
                for (int i = startIndex; loadedBrands.Count < length && i < allBrandsCount; i++)
                {
                    Ixritec.BusinessLayer.Monitorings.EditableMonitoringProductBrand brand = subBrands.GetMonitoringProductBrandAtIndex(i);
                    loadedBrands.Add(GetEditableBrandHierarchyNode(brand, sosCalculationQuestion, totalSpaceFillType, parentNode));
                }
            });

            return allBrandsCount;
        }

        private async Task<EditableMonitoringProductCodelistCollection> LoadEditableMonitoringProductCodelistCollectionAsync(IEditableHierarchyNode parentNode, MonitoringHierarchyType monitoringHierarchyType)
        {
            EditableMonitoringProductCodelistCollection subItems = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                subItems = GetCodelistCollection(parentNode);

                // The status mapping is the same as for brands; All and Additional add no filter.
                MonitoringProductCodelistCollectionFilterBuilder brandFilters = new MonitoringProductCodelistCollectionFilterBuilder();
                switch (_filterProductStatus)
                {
                    case FilterProductStatus.InMonitoring:
                        brandFilters.FilterMonitoringProductsInMonitoring();
                        break;
                    case FilterProductStatus.ProductList:
                        brandFilters.FilterProductListMonitoringProducts();
                        break;
                    case FilterProductStatus.Added:
                        brandFilters.FilterAdditionalMonitoringProducts(AdditionalMonitoringProductState.Added);
                        break;
                    case FilterProductStatus.All:
                        break;
                    case FilterProductStatus.Additional:
                        break;
                }

                // Below the root the collection is null and loading is skipped.
                subItems?.LoadItems(brandFilters);
            });

            return subItems;
        }

        private async Task<int> LoadCodelistNodeCollectionAsync(
            List<IEditableHierarchyNode> loadedCodelists, IEditableHierarchyNode parentNode, MonitoringHierarchyType monitoringHierarchyType, int startIndex, int length, MonitoringQuestion sosCalculationQuestion,
            MonitoringHierarchyNodeType totalSpaceFillType)
        {
            int allCodelistCount = 0;
            var subItems = await LoadEditableMonitoringProductCodelistCollectionAsync(parentNode, monitoringHierarchyType);
            await CustomTaskScheduler.Schedule(() =>
            {
                // A null sub-collection counts as 0, so the loop below adds nothing.
                allCodelistCount = subItems?.Count() ?? 0;

                // Same paging rule as the brand loader, over the codelists of the chosen column.
                for (int i = startIndex; loadedCodelists.Count < length && i < allCodelistCount; i++)
                {
                    Ixritec.BusinessLayer.Monitorings.EditableMonitoringProductCodelist codelist = subItems?.GetMonitoringProductCodelistAtIndex(i);
                    loadedCodelists.Add
                        (GetEditableCodelistHierarchyNode(codelist, sosCalculationQuestion, totalSpaceFillType, monitoringHierarchyType));
                }
            });

            return allCodelistCount;
        }

        /// <summary>
        /// Adds the filter for the codelist column matching the hierarchy type; a null codelist is
        /// passed straight to that filter.
        /// </summary>
        private static void FilterCodelistByHierarchyType(MonitoringHierarchyType monitoringHierarchyType, MonitoringProductCollectionFilterBuilder filter, Ixritec.BusinessLayer.Monitorings.EditableMonitoringProductCodelist codelist)
        {
            // Brand, Category, None or any other type adds no codelist filter.
            switch (monitoringHierarchyType)
            {
                case MonitoringHierarchyType.Codelist1:
                    filter.FilterMonitoringProductsWhereCodelist1Is(codelist);
                    break;
                case MonitoringHierarchyType.Codelist2:
                    filter.FilterMonitoringProductsWhereCodelist2Is(codelist);
                    break;
                case MonitoringHierarchyType.Codelist3:
                    filter.FilterMonitoringProductsWhereCodelist3Is(codelist);
                    break;
                case MonitoringHierarchyType.Codelist4:
                    filter.FilterMonitoringProductsWhereCodelist4Is(codelist);
                    break;
                case MonitoringHierarchyType.Codelist5:
                    filter.FilterMonitoringProductsWhereCodelist5Is(codelist);
                    break;
                case MonitoringHierarchyType.Codelist6:
                    filter.FilterMonitoringProductsWhereCodelist6Is(codelist);
                    break;
                case MonitoringHierarchyType.Codelist7:
                    filter.FilterMonitoringProductsWhereCodelist7Is(codelist);
                    break;
                case MonitoringHierarchyType.Codelist8:
                    filter.FilterMonitoringProductsWhereCodelist8Is(codelist);
                    break;
                case MonitoringHierarchyType.Codelist9:
                    filter.FilterMonitoringProductsWhereCodelist9Is(codelist);
                    break;
                case MonitoringHierarchyType.Codelist10:
                    filter.FilterMonitoringProductsWhereCodelist10Is(codelist);
                    break;
                case MonitoringHierarchyType.Codelist11:
                    filter.FilterMonitoringProductsWhereCodelist11Is(codelist);
                    break;
                case MonitoringHierarchyType.Codelist12:
                    filter.FilterMonitoringProductsWhereCodelist12Is(codelist);
                    break;
            }
        }

        /// <summary>
        /// Same as the brand loader, over the category sub-collection.
        /// </summary>
        private async Task<EditableMonitoringProductCategoryCollection> LoadEditableMonitoringProductCategoryCollectionAsync(IEditableHierarchyNode parentNode)
        {
            EditableMonitoringProductCategoryCollection subCategories = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                subCategories = GetCategoryCollection(parentNode);

                MonitoringProductCategoryCollectionFilterBuilder brandFilters = new MonitoringProductCategoryCollectionFilterBuilder();
                switch (_filterProductStatus)
                {
                    case FilterProductStatus.InMonitoring:
                        brandFilters.FilterMonitoringProductsInMonitoring();
                        break;
                    case FilterProductStatus.ProductList:
                        brandFilters.FilterProductListMonitoringProducts();
                        break;
                    case FilterProductStatus.Added:
                        brandFilters.FilterAdditionalMonitoringProducts(AdditionalMonitoringProductState.Added);
                        break;
                    case FilterProductStatus.All:
                        break;
                    case FilterProductStatus.Additional:
                        break;
                }

                // A null collection is not guarded here, unlike the codelist loader;
                // GetCategoryCollection never returns null, so none reaches this line.
                subCategories.LoadItems(brandFilters);
            });

            return subCategories;
        }

        /// <summary>
        /// Appends up to length category nodes from startIndex and returns the total sub-category
        /// count.
        /// </summary>
        private async Task<int> LoadCategoryCollectionAsync(
            List<IEditableHierarchyNode> loadedCategories, IEditableHierarchyNode parentNode, int startIndex, int length, MonitoringQuestion sosCalculationQuestion,
            MonitoringHierarchyNodeType totalSpaceFillType)
        {
            int allCategoriesCount = 0;
            var subCategories = await LoadEditableMonitoringProductCategoryCollectionAsync(parentNode);
            
            await CustomTaskScheduler.Schedule(() =>
            {
                allCategoriesCount = subCategories.Count;

                for (int i = startIndex; loadedCategories.Count < length && i < allCategoriesCount; i++)
                {
                    Ixritec.BusinessLayer.Monitorings.EditableMonitoringProductCategory category = subCategories.GetMonitoringProductCategoryAtIndex(i);
                    loadedCategories.Add(GetEditableCategoryHierarchyNode(category, sosCalculationQuestion, totalSpaceFillType, parentNode));
                }
            });

            return allCategoriesCount;
        }

        /// <summary>
        /// Builds a brand node: the total count under its sub-hierarchy, a filtered and sorted
        /// product collection of its own, and a child count.
        /// </summary>
        private EditableBrandHierarchyNode GetEditableBrandHierarchyNode(Ixritec.BusinessLayer.Monitorings.EditableMonitoringProductBrand brand, MonitoringQuestion sosCalculationQuestion, MonitoringHierarchyNodeType totalSpaceFillType, IEditableHierarchyNode parentNode)
        {
            // Counted over the shared collection as loaded, using the sub-hierarchy test, so this
            // number can differ from the size of the node's own filtered collection.
            int counter = _loadedEditableMonitoringProductCollection.Count(p => p.IsInBrandSubHierarchy(brand));
            // Each node gets its own clone, so building many nodes loads as many collections.
            EditableMonitoringProductCollection brandNodeCollection = _loadedEditableMonitoringProductCollection.Clone();

            MonitoringProductCollectionFilterBuilder filter = new MonitoringProductCollectionFilterBuilder(_filters);
            filter.FilterMonitoringProductsWhereBrandIs(brand);

            brandNodeCollection.LoadItems(filter, _sorting);

            // The page-loading method is handed over so the node can fetch its products through
            // the same cache.
            Hierarchies.EditableMonitoringProductBrand prd = new Hierarchies.EditableMonitoringProductBrand(
                brand, 
                _editableMonitoringAnswer, 
                GetProductCollectionAndInitProductsAsync);
            // Children are loaded without filters before being counted, so the child count ignores
            // the status filter used for sub-brand pages.
            brand.MonitoringProductBrandChildren.LoadItems();

            // The validation callback lets edits made through the node update the answer's
            // hierarchy validation.
            return new EditableBrandHierarchyNode(prd, counter, brandNodeCollection, brand.MonitoringProductBrandChildren.Count, sosCalculationQuestion, totalSpaceFillType, _editableMonitoringAnswer.UpdateHierarchyValidationStatus, parentNode);
        }

        private EditableCategoryHierarchyNode GetEditableCategoryHierarchyNode(Ixritec.BusinessLayer.Monitorings.EditableMonitoringProductCategory category, MonitoringQuestion sosCalculationQuestion, MonitoringHierarchyNodeType totalSpaceFillType, IEditableHierarchyNode parentNode)
        {
            // Same counting rule as brands, with the category sub-hierarchy test.
            int counter = _loadedEditableMonitoringProductCollection.Count(p => p.IsInCategorySubHierarchy(category));
            EditableMonitoringProductCollection categoryNodeCollection = _loadedEditableMonitoringProductCollection.Clone();

            MonitoringProductCollectionFilterBuilder filter = new MonitoringProductCollectionFilterBuilder(_filters);
            filter.FilterMonitoringProductsWhereCategoryIs(category);

            categoryNodeCollection.LoadItems(filter, _sorting);

            Hierarchies.EditableMonitoringProductCategory prd = new Hierarchies.EditableMonitoringProductCategory(category, 
                _editableMonitoringAnswer, 
                GetProductCollectionAndInitProductsAsync);
            // Child categories are loaded unfiltered before their count is read.
            category.MonitoringProductCategoryChildren.LoadItems();

            return new EditableCategoryHierarchyNode(prd, counter, categoryNodeCollection, category.MonitoringProductCategoryChildren.Count, sosCalculationQuestion, totalSpaceFillType, _editableMonitoringAnswer.UpdateHierarchyValidationStatus, parentNode);
        }
        private EditableCodelistHierarchyNode GetEditableCodelistHierarchyNode(Ixritec.BusinessLayer.Monitorings.EditableMonitoringProductCodelist codelist, MonitoringQuestion sosCalculationQuestion, MonitoringHierarchyNodeType totalSpaceFillType, MonitoringHierarchyType monitoringHierarchyType)
        {
            // Counted over the shared collection with the codelist sub-hierarchy test.
            int counter = _loadedEditableMonitoringProductCollection.Count(p => p.IsInCodelistSubHierarchy(codelist));
            EditableMonitoringProductCollection codelistNodeCollection = _loadedEditableMonitoringProductCollection.Clone();

            MonitoringProductCollectionFilterBuilder filter = new MonitoringProductCollectionFilterBuilder(_filters);
            FilterCodelistByHierarchyType(monitoringHierarchyType, filter, codelist);
            codelistNodeCollection.LoadItems(filter, _sorting);

            // Codelist nodes get 0 children and no parent node, which matches
            // GetCodelistCollection returning nothing below the root.
            return new EditableCodelistHierarchyNode(
                new Hierarchies.EditableMonitoringProductCodelist(codelist, _editableMonitoringAnswer, GetProductCollectionAndInitProductsAsync),
                counter, codelistNodeCollection, 0, sosCalculationQuestion,
                totalSpaceFillType, _editableMonitoringAnswer.UpdateHierarchyValidationStatus);
        }

        /// <summary>
        /// Wraps a business-layer product in the matching application-layer class and caches it
        /// under its ProductInternalId.
        /// </summary>
        private void CacheLoadedProduct(
            Ixritec.BusinessLayer.Monitorings.EditableMonitoringProduct editableMonitoringProduct,
            CollectionPresenter<MonitoringQuestion> monitoringQuestions,
            Campaign campaign,
            SalesTeam salesTeam)
        {
            // An existing entry is kept, so wrappers and their state survive repeated page loads.
            if (!_loadedProducts.ContainsKey(editableMonitoringProduct.ProductInternalId))
            {
                // Only Initial and Additional products are cached; callers that read
                // _loadedProducts by id right after this call rely on the product being one of the
                // two.
                switch (editableMonitoringProduct.Type)
                {
                    case MonitoringProductType.Initial:
                        _loadedProducts.Add(editableMonitoringProduct.ProductInternalId,
                            new EditableInitialMonitoringProduct(_editableMonitoringAnswer.BlobUploader,
                                (Ixritec.BusinessLayer.Monitorings.EditableInitialMonitoringProduct)editableMonitoringProduct,
                                monitoringQuestions,
                                _editableMonitoringAnswer.UpdateValidationStatus,
                                _editableMonitoringAnswer.BlCustomer,
                                campaign,
                                salesTeam,
                                _editableMonitoringAnswer));
                        break;

                    case MonitoringProductType.Additional:
                        _loadedProducts.Add(editableMonitoringProduct.ProductInternalId,
                            new EditableAdditionalMonitoringProduct(_editableMonitoringAnswer.BlobUploader,
                                (Ixritec.BusinessLayer.Monitorings.EditableAdditionalMonitoringProduct)editableMonitoringProduct,
                                monitoringQuestions,
                                _editableMonitoringAnswer.UpdateValidationStatus,
                                _editableMonitoringAnswer.BlCustomer,
                                campaign,
                                salesTeam,
                                _editableMonitoringAnswer));
                        break;
                }
            }
        }

        /// <summary>
        /// Used by the hierarchy nodes: fills the whole cache first if it is empty, then returns
        /// the requested page.
        /// </summary>
        private async Task<List<EditableMonitoringProduct>> GetProductCollectionAndInitProductsAsync(int startIndex, int length, EditableMonitoringProductCollection productCollection)
        {
            // Makes bulk answers, which use only cached wrappers, cover all products once any node
            // page was loaded.
            await InitProductCacheIfNeededAsync();
            return await GetProductCollectionInternalAsync(startIndex, length, productCollection);
        }

        /// <summary>
        /// Returns wrappers for up to length products from startIndex in the given collection's
        /// order, wrapping any not yet cached.
        /// </summary>
        private async Task<List<EditableMonitoringProduct>> GetProductCollectionInternalAsync(int startIndex, int length, EditableMonitoringProductCollection productCollection)
        {
            List<EditableMonitoringProduct> result = new List<EditableMonitoringProduct>();
            // Awaited before scheduling since they are needed to wrap products.
            var monitoringQuestions = await _editableMonitoringAnswer.GetQuestionsAsync();
            var campaign = await _editableMonitoringAnswer.GetCampaignAsync();
            var salesTeam = await _editableMonitoringAnswer.GetSalesTeamAsync();

            await CustomTaskScheduler.Schedule(() =>
            {
                // Read once; a page past the end returns an empty list.
                int resultCount = productCollection.Count();
                int dbIndex = startIndex;
                // With 7 products, startIndex 5 and length 4, positions 5 and 6 are returned and
                // the loop stops at the end.
                for (int i = 0; i < length && dbIndex < resultCount; i++)
                {
                    Ixritec.BusinessLayer.Monitorings.EditableMonitoringProduct monitoringProduct = productCollection.GetMonitoringProductAtIndex(dbIndex);
                    CacheLoadedProduct(monitoringProduct, monitoringQuestions, campaign, salesTeam);
                    dbIndex++;
                    // The cached wrapper is returned, so an already wrapped product is reused
                    // rather than wrapped again.
                    result.Add(_loadedProducts[monitoringProduct.ProductInternalId]);
                }
            });

            return result;
        }

        private void OnMonitoringProductHidden(MonitoringProductVisibilityChangedEventArgs monitoringProductVisibilityChangedEventArgs)
        {
            // The null-conditional skips raising when no listener is attached.
            MonitoringProductHidden?.Invoke(this, monitoringProductVisibilityChangedEventArgs);
        }

        private void OnMonitoringProductShown(MonitoringProductVisibilityChangedEventArgs monitoringProductVisibilityChangedEventArgs)
        {
            MonitoringProductShown?.Invoke(this, monitoringProductVisibilityChangedEventArgs);
        }

        /// <summary>
        /// Puts a hidden product back into the id list, the cache and both collections, then raises
        /// MonitoringProductShown.
        /// </summary>
        private async Task ShowEditableMonitoringProductAsync(
            EditableMonitoringProduct editableMonitoringProduct,
            MonitoringProductVisibilityChangedAction action,
            MonitoringQuestion question)
        {
            int productInternalId = editableMonitoringProduct.BlProduct.ProductInternalId;

            // Uses the recorded position when there is one; otherwise Count - 1, so with 5 ids the
            // product is inserted at position 4, ahead of the current last id.
            int previousIndex = _hiddenProducts.ContainsKey(productInternalId)
                ? _hiddenProducts[editableMonitoringProduct.BlProduct.ProductInternalId]
                : _editableMonitoringProductIds.Count - 1;

            // Mutates the caller's list, since the field holds it by reference.
            _editableMonitoringProductIds.Insert(previousIndex, productInternalId);
            // Dictionary.Add throws if the id is already cached; CheckedProductChangedAsync calls
            // this only after finding the id absent.
            _loadedProducts.Add(productInternalId, editableMonitoringProduct);

            // The shared collection gets the same index as the id list, keeping the two in
            // matching order.
            await CustomTaskScheduler.Schedule(() =>
            {
                _loadedEditableMonitoringProductCollection.ShowMonitoringProduct(editableMonitoringProduct.BlEditableMonitoringProduct, previousIndex);
                // The root collection is updated only if it exists and is loaded; its own recorded
                // index, or Count - 1, is used.
                if (_loadedEditableMonitoringProductCollectionForRootHierarchyNode != null && _loadedEditableMonitoringProductCollectionForRootHierarchyNode.IsLoaded)
                {
                    int previousIndexInRoot = _hiddenProductsFromRootHierarchyNode.ContainsKey(productInternalId)
                        ? _hiddenProductsFromRootHierarchyNode[editableMonitoringProduct.BlProduct.ProductInternalId]
                        : _loadedEditableMonitoringProductCollectionForRootHierarchyNode.Count - 1;

                    _loadedEditableMonitoringProductCollectionForRootHierarchyNode.ShowMonitoringProduct(editableMonitoringProduct.BlEditableMonitoringProduct, previousIndexInRoot);
                }
            });

            // Raised after the scheduled update completes, so listeners see the product already
            // restored.
            OnMonitoringProductShown(new MonitoringProductVisibilityChangedEventArgs
            {
                Product = editableMonitoringProduct,
                Action = action,
                Question = question
            });
        }

        /// <summary>
        /// Removes a product from the cache, the id list and both collections, recording its
        /// positions so showing it can restore them.
        /// </summary>
        private async Task HideEditableMonitoringProductAsync(
            int productInternalId,
            MonitoringProductVisibilityChangedAction action,
            MonitoringQuestion question)
        {
            EditableMonitoringProduct editableMonitoringProduct = null;
            // The wrapper is kept aside for the event before the entry is removed.
            if (_loadedProducts.ContainsKey(productInternalId))
            {
                editableMonitoringProduct = _loadedProducts[productInternalId];
                _loadedProducts.Remove(productInternalId);
            }

            // The index is recorded before removal; with ids [4, 8, 6], hiding 8 stores 1 and
            // leaves [4, 6].
            if (_editableMonitoringProductIds.Contains(productInternalId))
            {
                _hiddenProducts[productInternalId] = _editableMonitoringProductIds.IndexOf(productInternalId);
                _editableMonitoringProductIds.Remove(productInternalId);
            }

            // The shared collection hides the product only if it still holds it.
            await CustomTaskScheduler.Schedule(() =>
            {
                Ixritec.BusinessLayer.Monitorings.EditableMonitoringProduct monitoringProduct = _loadedEditableMonitoringProductCollection.GetMonitoringProduct(productInternalId);
                if (monitoringProduct != null)
                {
                    _loadedEditableMonitoringProductCollection.HideMonitoringProduct(monitoringProduct);
                }

                // The root collection is touched only when it exists and is loaded.
                if (_loadedEditableMonitoringProductCollectionForRootHierarchyNode != null && _loadedEditableMonitoringProductCollectionForRootHierarchyNode.IsLoaded)
                {
                    monitoringProduct = _loadedEditableMonitoringProductCollectionForRootHierarchyNode.GetMonitoringProduct(productInternalId);
                    // The root position is stored before hiding, mirroring the id-list step above.
                    _hiddenProductsFromRootHierarchyNode[productInternalId] =
                        _loadedEditableMonitoringProductCollectionForRootHierarchyNode.GetIndexOfMonitoringProduct(monitoringProduct);

                    if (monitoringProduct != null)
                    {
                        _loadedEditableMonitoringProductCollectionForRootHierarchyNode.HideMonitoringProduct(monitoringProduct);
                    }
                }
            });

            // Products never wrapped are still removed from the lists and collections, but no
            // event is raised for them.
            if (editableMonitoringProduct != null)
            {
                OnMonitoringProductHidden(new MonitoringProductVisibilityChangedEventArgs
                {
                    Product = editableMonitoringProduct,
                    Action = action,
                    Question = question
                });
            }
        }

        /// <summary>
        /// Wraps every product of the shared collection when the cache is empty.
        /// </summary>
        private async Task InitProductCacheIfNeededAsync()
        {
            // Runs only on an empty cache and a non-empty collection, so once any product is
            // cached the full fill is skipped.
            if (_loadedProducts.Count == 0 && _loadedEditableMonitoringProductCollection.Count > 0)
            {
                // One page covering the whole collection, from 0 to its Count, wraps every
                // product.
                await GetProductCollectionInternalAsync(0, _loadedEditableMonitoringProductCollection.Count, _loadedEditableMonitoringProductCollection);
            }
        }
        #endregion
    }
}
