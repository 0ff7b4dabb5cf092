/*
 * Serves paged views of a historical monitoring answer's products, either as a flat list or
 * grouped under a brand, category or codelist hierarchy. The constructor takes a product
 * collection that is already loaded, plus the filters, sorting and answer it belongs to. Most
 * later queries clone that collection and reload the clone, often with the base filters narrowed
 * to one hierarchy node. A hierarchy page lists the child nodes first and then the parent node's
 * own products, so counts and page offsets cover both. Business-layer loading runs inside
 * delegates passed to CustomTaskScheduler.Schedule, and results come back through captured locals,
 * wrapped in application-layer objects bound to the same answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Monitorings.Hierarchies;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Monitorings;
using MonitoingProductBrand = Ixritec.ApplicationLayer.Monitorings.Hierarchies.HistoricalMonitoringProductBrand;
using MonitoingProductCategory = Ixritec.ApplicationLayer.Monitorings.Hierarchies.HistoricalMonitoringProductCategory;
using MonitoingProductCodelist = Ixritec.ApplicationLayer.Monitorings.Hierarchies.HistoricalMonitoringProductCodelist;

namespace Ixritec.ApplicationLayer.Monitorings
{
    public class HistoricalMonitoringProductListPresenter
    {
        /// <summary>
        /// Template for every product query in this class: each query clones it before loading.
        /// Node product counts are also computed by enumerating it directly.
        /// </summary>
        private readonly HistoricalMonitoringProductCollection _loadedHistoricalMonitoringProductCollection;
        private readonly HistoricalMonitoringAnswer _historicalMonitoringAnswer;
        /// <summary>
        /// Base filters supplied by the caller; each node-restricted load builds a new
        /// MonitoringProductCollectionFilterBuilder from these and adds the node condition to that
        /// builder.
        /// </summary>
        private readonly MonitoringProductCollectionFilterBuilder _filters;
        private readonly MonitoringProductSortingBuilder _sorting;
        /// <summary>
        /// Supplied by the caller and only exposed through IsAnyFilterActive; nothing in this class
        /// reads it otherwise.
        /// </summary>
        private readonly bool _isAnyFilterActive;
        /// <summary>
        /// Count of the loaded collection taken once in the constructor; later reloads of clones do
        /// not change it.
        /// </summary>
        private readonly int _count;
        /// <summary>
        /// Product ids whose positions GetIndexPerProduct reports; the list is kept exactly as
        /// given.
        /// </summary>
        private readonly List<int> _productIds;

        /// <summary>
        /// Internal, so instances come from within the application layer with a collection that is
        /// already loaded; _count is fixed here from that collection.
        /// </summary>
        internal HistoricalMonitoringProductListPresenter(
            HistoricalMonitoringProductCollection loadedHistoricalMonitoringProductCollection,
            MonitoringProductCollectionFilterBuilder collectionFilters,
            HistoricalMonitoringAnswer answer,
            MonitoringProductSortingBuilder collectionSorting,
            bool isAnyFilterActive,
            List<int> productIds)
        {
            _loadedHistoricalMonitoringProductCollection = loadedHistoricalMonitoringProductCollection;
            _count = _loadedHistoricalMonitoringProductCollection.Count;
            _productIds = productIds;
            _isAnyFilterActive = isAnyFilterActive;
            _filters = collectionFilters;
            _sorting = collectionSorting;
            _historicalMonitoringAnswer = answer;
        }

        public bool IsAnyFilterActive => _isAnyFilterActive;

        public int Count => _count;

        /// <summary>
        /// Returns one page of the unfiltered loaded collection, which is the product list used
        /// when the hierarchy type is None.
        /// </summary>
        internal async Task<CollectionPresenter<Ixritec.ApplicationLayer.Monitorings.HistoricalMonitoringProduct>> GetProductCollectionAsync(
            int startIndex,
            int length)
        {
            return new CollectionPresenter<HistoricalMonitoringProduct>(
                await GetProductCollectionInternalAsync(
                    startIndex,
                    length,
                    _loadedHistoricalMonitoringProductCollection));
        }

        /// <summary>
        /// Total number of rows under a node, counting sub-nodes plus the node's own products, so a
        /// caller can size the paged list that GetHierarchyNodeContentAsync fills.
        /// </summary>
        public async Task<int> GetHierarchyItemsCountAsync(
            MonitoringHierarchyType type,
            IReadOnlyHierarchyNode parentNode)
        {
            // Root handling differs by type. For Brand, the root counts top brands plus products
            // without a brand. For Category, the root counts top categories only. For codelists,
            // the root counts codelists plus products selected by the user's configured default
            // hierarchy type.
            switch (type)
            {
                case MonitoringHierarchyType.Brand:
                    {
                        HistoricalMonitoringProductBrandCollection brands = await LoadHistoricalMonitoringProductBrandCollectionAsync(parentNode);
                        int itemsCount = brands.Count;

                        // A null parent gives a null node here, which selects products without any
                        // brand. A parent of another node type never gets this far, because
                        // GetBrandCollection has already thrown an ArgumentException.
                        HistoricalMonitoringProductCollection products = await LoadHistoricalMonitoringProductCollectionAsync(parentNode as HistoricalBrandHierarchyNode);
                        itemsCount += products.Count;
                        return itemsCount;
                    }
                case MonitoringHierarchyType.Category:
                    {
                        HistoricalMonitoringProductCategoryCollection categories = await LoadHistoricalMonitoringProductCategoryCollectionAsync(parentNode);
                        int itemsCount = categories.Count;

                        // Products are added only below a category node, which matches the
                        // parentNode check in GetHierarchyNodeContentInternalAsync.
                        if (null != parentNode)
                        {
                            HistoricalMonitoringProductCollection products = await LoadHistoricalMonitoringProductCollectionAsync(parentNode as HistoricalCategoryHierarchyNode);
                            itemsCount += products.Count;
                        }

                        return itemsCount;
                    }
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
                    {
                        HistoricalMonitoringProductCodelistCollection codelists = await LoadHistoricalMonitoringProductCodelistCollectionAsync(parentNode);
                        // GetCodelistCollection returns null for any non-null parent, so a
                        // codelist node contributes no sub-nodes and only its products are
                        // counted.
                        int itemsCount = codelists != null ? codelists.Count : 0;

                        // A parent that is not a codelist node becomes null through 'as' and takes
                        // the same root path as a null parent.
                        HistoricalMonitoringProductCollection products = await LoadHistoricalMonitoringProductCollectionAsync(parentNode as HistoricalCodelistHierarchyNode);
                        itemsCount += products.Count;
                        return itemsCount;
                    }
                case MonitoringHierarchyType.None:
                default:
                    // For None, and for any type not listed above, the result is the whole loaded
                    // collection counted at construction, whatever parentNode is.
                    return Count;
            }
        }

        public async Task<HistoricalHierarchyNodeContent> GetHierarchyNodeContentAsync(
            MonitoringHierarchyType type,
            IReadOnlyHierarchyNode parentNode,
            int startIndex,
            int length)
        {
            return await GetHierarchyNodeContentInternalAsync(type, parentNode, startIndex, length);
        }

        /// <summary>
        /// Same as GetHierarchyNodeContentAsync with a null parent. Brand, category and codelist
        /// collections then come from the answer itself rather than from a node.
        /// </summary>
        public async Task<HistoricalHierarchyNodeContent> GetRootHierarchyNodeContentAsync(
            MonitoringHierarchyType type,
            int startIndex,
            int length)
        {
            return await GetHierarchyNodeContentInternalAsync(type, null, startIndex, length);
        }

        /// <summary>
        /// Returns -1 when the product's internal id is not in the list passed to the constructor.
        /// </summary>
        public int GetIndexPerProduct(Product product)
        {
            return _productIds.IndexOf(product.BlProduct.ProductInternalId);
        }

        /// <summary>
        /// Clones the loaded collection and loads it with no filters or sorting, then finds the
        /// product by internal id. The business product is wrapped together with the answer.
        /// </summary>
        public async Task<HistoricalMonitoringProduct> GetProductAsync(int productInternalId)
        {
            HistoricalMonitoringProduct resultProduct = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    HistoricalMonitoringProductCollection historicalMonitoringProductCollection = _loadedHistoricalMonitoringProductCollection.Clone();
                    historicalMonitoringProductCollection.LoadItems();
                    Ixritec.BusinessLayer.Monitorings.HistoricalMonitoringProduct monitoringProduct = historicalMonitoringProductCollection.GetMonitoringProduct(productInternalId);
                    resultProduct = new HistoricalMonitoringProduct(monitoringProduct, _historicalMonitoringAnswer);
                });
            return resultProduct;
        }

        /// <summary>
        /// Builds a single brand node by id, looked up from the answer rather than from a page.
        /// This lets a caller get a parent node without paging through its siblings.
        /// </summary>
        public async Task<IReadOnlyHierarchyNode> GetBrandHierarchyNodeAsync(int productBrandInternalId)
        {
            IReadOnlyHierarchyNode parentBrandNode = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    Ixritec.BusinessLayer.Monitorings.HistoricalMonitoringProductBrand brand = HistoricalMonitoringProductBrandCollection.GetMonitoringProductBrand(
                        _historicalMonitoringAnswer.BlHistoricalMonitoringAnswer,
                        productBrandInternalId);
                    // Children are loaded here so that their count can be passed to the node as
                    // its number of sub-nodes.
                    brand.MonitoringProductBrandChildren.LoadItems();

                    // Counts products in the loaded collection that fall anywhere in this brand's
                    // subtree, not only those directly under it.
                    int loadedProductsCount = _loadedHistoricalMonitoringProductCollection.Count(p => p.IsInBrandSubHierarchy(brand));
                    MonitoingProductBrand monitoringProductBrand = new MonitoingProductBrand(brand, _historicalMonitoringAnswer);
                    parentBrandNode = new HistoricalBrandHierarchyNode(
                        monitoringProductBrand,
                        loadedProductsCount,
                        brand.MonitoringProductBrandChildren.Count);
                });
            return parentBrandNode;
        }

        /// <summary>
        /// Category counterpart of GetBrandHierarchyNodeAsync: looks up by id, counts loaded
        /// products in the subtree and records the number of child categories.
        /// </summary>
        public async Task<IReadOnlyHierarchyNode> GetCategoryNodeAsync(int productCategoryInternalId)
        {
            IReadOnlyHierarchyNode resultCategory = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    Ixritec.BusinessLayer.Monitorings.HistoricalMonitoringProductCategory category = HistoricalMonitoringProductCategoryCollection.GetMonitoringProductCategory(
                        _historicalMonitoringAnswer.BlHistoricalMonitoringAnswer,
                        productCategoryInternalId);
                    category.MonitoringProductCategoryChildren.LoadItems();

                    int loadedProductsCount = _loadedHistoricalMonitoringProductCollection.Count(p => p.IsInCategorySubHierarchy(category));
                    MonitoingProductCategory monitoringProductCategory = new MonitoingProductCategory(category, _historicalMonitoringAnswer);
                    category.MonitoringProductCategoryChildren.LoadItems();
                    resultCategory = new HistoricalCategoryHierarchyNode(
                        monitoringProductCategory,
                        loadedProductsCount,
                        category.MonitoringProductCategoryChildren.Count);
                });
            return resultCategory;
        }

        /// <summary>
        /// Loads the answer's full codelist collection before looking up the id. The node always
        /// gets 0 sub-nodes, because GetCodelistCollection never yields children for a codelist
        /// parent.
        /// </summary>
        public async Task<IReadOnlyHierarchyNode> GetCodelistNodeAsync(int productCodelistInternalId)
        {
            IReadOnlyHierarchyNode resultCodelist = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    HistoricalMonitoringProductCodelistCollection codelists = _historicalMonitoringAnswer.BlHistoricalMonitoringAnswer.MonitoringProductCodelist;
                    codelists.LoadItems();
                    Ixritec.BusinessLayer.Monitorings.HistoricalMonitoringProductCodelist codelist = codelists.GetMonitoringProductCodelist(productCodelistInternalId);
                    int loadedProductsCount = _loadedHistoricalMonitoringProductCollection.Count(p => p.IsInCodelistSubHierarchy(codelist));
                    MonitoingProductCodelist monitoingProductCodelist = new MonitoingProductCodelist(codelist, _historicalMonitoringAnswer);
                    resultCodelist = new HistoricalCodelistHierarchyNode(
                        monitoingProductCodelist,
                        loadedProductsCount,
                        0);
                });
            return resultCodelist;
        }

        /// <summary>
        /// Converts a window of business products into application products bound to the answer.
        /// The window is clamped to the end of the collection, so a start past the end gives an
        /// empty list.
        /// </summary>
        internal async Task<List<HistoricalMonitoringProduct>> GetProductCollectionInternalAsync(
            int startIndex,
            int length,
            HistoricalMonitoringProductCollection collection)
        {
            List<HistoricalMonitoringProduct> parentProductCollection = new List<HistoricalMonitoringProduct>();
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    int count = collection.Count;
                    // The loop stops at whichever bound comes first. For example, with 25 items,
                    // startIndex 20 and length 10, only indices 20 to 24 are read and 5 products
                    // are returned.
                    for (int i = startIndex; i < startIndex + length && i < count; i++)
                    {
                        int itemIndex = i;
                        Ixritec.BusinessLayer.Monitorings.HistoricalMonitoringProduct monitoringProduct = collection.GetMonitoringProductAtIndex(itemIndex);
                        parentProductCollection.Add(new HistoricalMonitoringProduct(monitoringProduct, _historicalMonitoringAnswer));
                    }
                });
            return parentProductCollection;
        }

        /// <summary>
        /// Fills one page in which sub-nodes come before products. Rows startIndex to
        /// startIndex+length-1 are taken from the sub-nodes first, and the remainder of the page
        /// comes from the parent's products.
        /// </summary>
        private async Task<HistoricalHierarchyNodeContent> GetHierarchyNodeContentInternalAsync(
            MonitoringHierarchyType type,
            IReadOnlyHierarchyNode parentNode,
            int startIndex,
            int length)
        {
            CollectionPresenter<HistoricalMonitoringProduct> productsCollection = null;
            CollectionPresenter<IReadOnlyHierarchyNode> subNodesCollection = null;
            switch (type)
            {
                case MonitoringHierarchyType.Brand:

                    List<IReadOnlyHierarchyNode> loadedBrands = new List<IReadOnlyHierarchyNode>();
                    // Appends at most length brand nodes, starting at startIndex, into
                    // loadedBrands. It returns the total number of brands at this level, which is
                    // used to shift the product offset.
                    int allBrandsCount = await LoadBrandCollectionAsync(loadedBrands, parentNode, startIndex, length);

                    productsCollection = new CollectionPresenter<HistoricalMonitoringProduct>(new List<HistoricalMonitoringProduct>());
                    // Products are fetched only when the brand nodes did not fill the page. A full
                    // page of brands leaves Products empty.
                    if (loadedBrands.Count < length)
                    {
                        // This offset maps the page start into the product list. Example: with 3
                        // brands, startIndex 2 and length 2, the page gets brand 2, then products
                        // from offset -1, clamped to 0, with length 1. With startIndex 5 and
                        // length 10, no brands are added and products start at offset 2.
                        int productsStartIndex = startIndex - allBrandsCount;
                        productsCollection = await GetFilteredProductsInBrandAsync(
                            productsStartIndex > 0 ? productsStartIndex : 0,
                            length - loadedBrands.Count,
                            (HistoricalBrandHierarchyNode)parentNode);
                    }

                    subNodesCollection = new CollectionPresenter<IReadOnlyHierarchyNode>(loadedBrands);
                    break;
                case MonitoringHierarchyType.Category:

                    List<IReadOnlyHierarchyNode> loadedCategories = new List<IReadOnlyHierarchyNode>();
                    int allCategoriesCount = await LoadCategoryCollectionAsync(loadedCategories, parentNode, startIndex, length);

                    productsCollection = new CollectionPresenter<HistoricalMonitoringProduct>(new List<HistoricalMonitoringProduct>());
                    // At the root of the category hierarchy no products are listed, so the root
                    // shows top-level categories only. GetHierarchyItemsCountAsync counts it the
                    // same way.
                    if (loadedCategories.Count < length && parentNode != null)
                    {
                        int productsStartIndex = startIndex - allCategoriesCount;
                        productsCollection = await GetFilteredProductsInCategoryAsync(
                            productsStartIndex > 0 ? productsStartIndex : 0,
                            length - loadedCategories.Count,
                            (HistoricalCategoryHierarchyNode)parentNode);
                    }

                    subNodesCollection = new CollectionPresenter<IReadOnlyHierarchyNode>(loadedCategories);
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
                    {
                        List<IReadOnlyHierarchyNode> loadedCodelists = new List<IReadOnlyHierarchyNode>();
                        // At any non-null parent this count is 0, so every row of the page comes
                        // from the codelist node's products.
                        int allCodelistsCount = await LoadCodelistCollectionAsync(loadedCodelists, parentNode, startIndex, length);

                        productsCollection = new CollectionPresenter<HistoricalMonitoringProduct>(new List<HistoricalMonitoringProduct>());
                        if (loadedCodelists.Count < length)
                        {
                            int productsStartIndex = startIndex - allCodelistsCount;
                            productsCollection = await GetFilteredProductsInCodelistAsync(
                                productsStartIndex > 0 ? productsStartIndex : 0,
                                length - loadedCodelists.Count,
                                (HistoricalCodelistHierarchyNode)parentNode);
                        }

                        subNodesCollection = new CollectionPresenter<IReadOnlyHierarchyNode>(loadedCodelists);
                    }
                    break;
                // The flat view: products are taken straight from the loaded collection without
                // re-filtering, and the sub-node list is empty.
                case MonitoringHierarchyType.None:
                    productsCollection = await GetProductCollectionAsync(startIndex, length);
                    subNodesCollection = new CollectionPresenter<IReadOnlyHierarchyNode>(new List<IReadOnlyHierarchyNode>());
                    break;
            }

            // For a type outside the cases above, both Products and SubNodes stay null.
            return new HistoricalHierarchyNodeContent
            {
                Products = productsCollection,
                SubNodes = subNodesCollection
            };
        }

        /// <summary>
        /// Picks the brand level to list: the answer's top brands for a null parent, or a brand
        /// node's children. Any other node type throws an ArgumentException.
        /// </summary>
        private HistoricalMonitoringProductBrandCollection GetBrandCollection(IReadOnlyHierarchyNode parentNode)
        {
            HistoricalMonitoringProductBrandCollection brands;
            if (parentNode == null)
            {
                brands = _historicalMonitoringAnswer.BlHistoricalMonitoringAnswer.MonitoringProductBrands;
            }
            else if (parentNode is HistoricalBrandHierarchyNode)
            {
                brands = ((HistoricalBrandHierarchyNode)parentNode).Brand.BlMonitoringProductBrand.MonitoringProductBrandChildren;
            }
            else
            {
                throw new ArgumentException("Type of parent node does not match requested type of hierarchy");
            }
            return brands;
        }

        /// <summary>
        /// Codelists form a single level: only a null parent yields the answer's codelists, and
        /// every other parent yields null. Callers guard against that null with ?. and ??.
        /// </summary>
        private HistoricalMonitoringProductCodelistCollection GetCodelistCollection(IReadOnlyHierarchyNode parentNode)
        {
            HistoricalMonitoringProductCodelistCollection codelists;
            if (parentNode == null)
            {
                codelists = _historicalMonitoringAnswer.BlHistoricalMonitoringAnswer.MonitoringProductCodelist;
            }
            else
            {
                codelists = null;
            }
            return codelists;
        }

        /// <summary>
        /// Category counterpart of GetBrandCollection: top categories for a null parent, a category
        /// node's children otherwise, and an ArgumentException for any other node type.
        /// </summary>
        private HistoricalMonitoringProductCategoryCollection GetCategoryCollection(IReadOnlyHierarchyNode parentNode)
        {
            HistoricalMonitoringProductCategoryCollection categories;
            if (parentNode == null)
            {
                categories = _historicalMonitoringAnswer.BlHistoricalMonitoringAnswer.MonitoringProductCategories;
            }
            else if (parentNode is HistoricalCategoryHierarchyNode)
            {
                categories = ((HistoricalCategoryHierarchyNode)parentNode).Category.BlMonitoringProductCategory.MonitoringProductCategoryChildren;
            }
            else
            {
                throw new ArgumentException("Type of parent node does not match requested type of hierarchy");
            }
            return categories;
        }

        /// <summary>
        /// Loads the products of one category. For a null node only the base filters and sorting
        /// apply, but that case is reached only from the item count.
        /// </summary>
        private async Task<HistoricalMonitoringProductCollection> LoadHistoricalMonitoringProductCollectionAsync(HistoricalCategoryHierarchyNode category)
        {
            HistoricalMonitoringProductCollection collection = null;
            MonitoringProductCollectionFilterBuilder filters = new MonitoringProductCollectionFilterBuilder(_filters);
            if (category != null)
            {
                filters.FilterMonitoringProductsWhereCategoryIs(category.Category.BlMonitoringProductCategory);
            }
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    // Loading goes into a clone so that the shared collection field is not the one
                    // passed the node filters. That field keeps serving later queries and node
                    // counts.
                    collection = _loadedHistoricalMonitoringProductCollection.Clone();
                    collection.LoadItems(filters, _sorting);
                });
            return collection;
        }

        private async Task<CollectionPresenter<HistoricalMonitoringProduct>> GetFilteredProductsInCategoryAsync(
            int startIndex,
            int length,
            HistoricalCategoryHierarchyNode categoryHierarchyNode)
        {
            HistoricalMonitoringProductCollection filteredProductCollection = await LoadHistoricalMonitoringProductCollectionAsync(
                categoryHierarchyNode);

            return new CollectionPresenter<HistoricalMonitoringProduct>(
                await GetProductCollectionInternalAsync(startIndex, length, filteredProductCollection));
        }

        /// <summary>
        /// Loads the products of one brand. A null node adds the without-brand filter instead,
        /// which gives the products listed at the brand root.
        /// </summary>
        private async Task<HistoricalMonitoringProductCollection> LoadHistoricalMonitoringProductCollectionAsync(HistoricalBrandHierarchyNode brand)
        {
            HistoricalMonitoringProductCollection collection = null;
            MonitoringProductCollectionFilterBuilder filters = new MonitoringProductCollectionFilterBuilder(_filters);
            if (brand != null)
            {
                filters.FilterMonitoringProductsWhereBrandIs(brand.Brand.BlMonitoringProductBrand);
            }
            else
            {
                filters.FilterMonitoringProductsWithoutBrand();
            }
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    collection = _loadedHistoricalMonitoringProductCollection.Clone();
                    collection.LoadItems(filters, _sorting);
                });
            return collection;
        }

        private async Task<CollectionPresenter<HistoricalMonitoringProduct>> GetFilteredProductsInBrandAsync(
            int startIndex,
            int length,
            HistoricalBrandHierarchyNode brand)
        {
            HistoricalMonitoringProductCollection filteredProductCollection = await LoadHistoricalMonitoringProductCollectionAsync(brand);
            return new CollectionPresenter<HistoricalMonitoringProduct>(
                await GetProductCollectionInternalAsync(startIndex, length, filteredProductCollection));
        }

        /// <summary>
        /// Loads the products of one codelist node. The filter method is chosen from the codelist's
        /// own Type, so codelist slots 1 to 12 each use their matching filter.
        /// </summary>
        private async Task<HistoricalMonitoringProductCollection> LoadHistoricalMonitoringProductCollectionAsync(HistoricalCodelistHierarchyNode codelist)
        {
            HistoricalMonitoringProductCollection collection = null;
            MonitoringProductCollectionFilterBuilder filters = new MonitoringProductCollectionFilterBuilder(_filters);
            if (codelist != null)
            {
                var monitoringProductCodelist = codelist.Codelist.BlMonitoringProductCodelist;

                // If the business codelist is null, or its Type matches none of the twelve cases,
                // nothing is added and only the base filters apply.
                switch (monitoringProductCodelist?.Type)
                {
                    case CodelistItemId.ProductCodelist1:
                        filters.FilterMonitoringProductsWhereCodelist1Is(monitoringProductCodelist);
                        break;
                    case CodelistItemId.ProductCodelist2:
                        filters.FilterMonitoringProductsWhereCodelist2Is(monitoringProductCodelist);
                        break;
                    case CodelistItemId.ProductCodelist3:
                        filters.FilterMonitoringProductsWhereCodelist3Is(monitoringProductCodelist);
                        break;
                    case CodelistItemId.ProductCodelist4:
                        filters.FilterMonitoringProductsWhereCodelist4Is(monitoringProductCodelist);
                        break;
                    case CodelistItemId.ProductCodelist5:
                        filters.FilterMonitoringProductsWhereCodelist5Is(monitoringProductCodelist);
                        break;
                    case CodelistItemId.ProductCodelist6:
                        filters.FilterMonitoringProductsWhereCodelist6Is(monitoringProductCodelist);
                        break;
                    case CodelistItemId.ProductCodelist7:
                        filters.FilterMonitoringProductsWhereCodelist7Is(monitoringProductCodelist);
                        break;
                    case CodelistItemId.ProductCodelist8:
                        filters.FilterMonitoringProductsWhereCodelist8Is(monitoringProductCodelist);
                        break;
                    case CodelistItemId.ProductCodelist9:
                        filters.FilterMonitoringProductsWhereCodelist9Is(monitoringProductCodelist);
                        break;
                    case CodelistItemId.ProductCodelist10:
                        filters.FilterMonitoringProductsWhereCodelist10Is(monitoringProductCodelist);
                        break;
                    case CodelistItemId.ProductCodelist11:
                        filters.FilterMonitoringProductsWhereCodelist11Is(monitoringProductCodelist);
                        break;
                    case CodelistItemId.ProductCodelist12:
                        filters.FilterMonitoringProductsWhereCodelist12Is(monitoringProductCodelist);
                        break;
                }
            }
            else
            {
                // At the root, the user's configured default hierarchy type chooses which codelist
                // filter receives null. A default that is not one of the twelve codelist types
                // throws ArgumentOutOfRangeException.
                switch (await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetConfiguredDefaultHierarchyTypeAsync())
                {
                    case MonitoringHierarchyNodeType.Codelist1:
                        filters.FilterMonitoringProductsWhereCodelist1Is(null);
                        break;
                    case MonitoringHierarchyNodeType.Codelist2:
                        filters.FilterMonitoringProductsWhereCodelist2Is(null);
                        break;
                    case MonitoringHierarchyNodeType.Codelist3:
                        filters.FilterMonitoringProductsWhereCodelist3Is(null);
                        break;
                    case MonitoringHierarchyNodeType.Codelist4:
                        filters.FilterMonitoringProductsWhereCodelist4Is(null);
                        break;
                    case MonitoringHierarchyNodeType.Codelist5:
                        filters.FilterMonitoringProductsWhereCodelist5Is(null);
                        break;
                    case MonitoringHierarchyNodeType.Codelist6:
                        filters.FilterMonitoringProductsWhereCodelist6Is(null);
                        break;
                    case MonitoringHierarchyNodeType.Codelist7:
                        filters.FilterMonitoringProductsWhereCodelist7Is(null);
                        break;
                    case MonitoringHierarchyNodeType.Codelist8:
                        filters.FilterMonitoringProductsWhereCodelist8Is(null);
                        break;
                    case MonitoringHierarchyNodeType.Codelist9:
                        filters.FilterMonitoringProductsWhereCodelist9Is(null);
                        break;
                    case MonitoringHierarchyNodeType.Codelist10:
                        filters.FilterMonitoringProductsWhereCodelist10Is(null);
                        break;
                    case MonitoringHierarchyNodeType.Codelist11:
                        filters.FilterMonitoringProductsWhereCodelist11Is(null);
                        break;
                    case MonitoringHierarchyNodeType.Codelist12:
                        filters.FilterMonitoringProductsWhereCodelist12Is(null);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // This is the same clone-then-load step used by the brand and category loaders, now
            // with the codelist filters added.
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    collection = _loadedHistoricalMonitoringProductCollection.Clone();
                    collection.LoadItems(filters, _sorting);
                });
            return collection;
        }

        private async Task<CollectionPresenter<HistoricalMonitoringProduct>> GetFilteredProductsInCodelistAsync(
            int startIndex,
            int length,
            HistoricalCodelistHierarchyNode codelistHierarchyNode)
        {
            HistoricalMonitoringProductCollection filteredProductCollection = await LoadHistoricalMonitoringProductCollectionAsync(
                codelistHierarchyNode);

            return new CollectionPresenter<HistoricalMonitoringProduct>(
                await GetProductCollectionInternalAsync(startIndex, length, filteredProductCollection));
        }

        /// <summary>
        /// Resolves the brand level for the parent through GetBrandCollection, so a mismatched node
        /// type throws inside the scheduled delegate, and then loads its items.
        /// </summary>
        private async Task<HistoricalMonitoringProductBrandCollection> LoadHistoricalMonitoringProductBrandCollectionAsync(IReadOnlyHierarchyNode parentNode)
        {
            HistoricalMonitoringProductBrandCollection subBrands = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    subBrands = GetBrandCollection(parentNode);
                    subBrands.LoadItems();
                });
            return subBrands;
        }

        /// <summary>
        /// Fills loadedBrands with one page of brand nodes and returns the total number of brands
        /// at that level. Callers need that total even when the page starts past the last brand.
        /// </summary>
        private async Task<int> LoadBrandCollectionAsync(
            List<IReadOnlyHierarchyNode> loadedBrands,
            IReadOnlyHierarchyNode parentNode,
            int startIndex,
            int length)
        {
            int allBrandsCount = 0;
            HistoricalMonitoringProductBrandCollection subBrands = await LoadHistoricalMonitoringProductBrandCollectionAsync(parentNode);

            await CustomTaskScheduler.Schedule(
               () =>
               {
                   allBrandsCount = subBrands.Count;
                   // The loop ends when the page is full or the brands run out. A startIndex at or
                   // beyond the total adds nothing but still returns the total.
                   for (int i = startIndex; loadedBrands.Count < length && i < allBrandsCount; i++)
                   {
                       Ixritec.BusinessLayer.Monitorings.HistoricalMonitoringProductBrand brand = subBrands.GetMonitoringProductBrandAtIndex(i);
                       // Each node carries the number of loaded products anywhere in its subtree.
                       // This counts the shared collection, not a filtered clone.
                       int loadedProductsCount = _loadedHistoricalMonitoringProductCollection.Count(p => p.IsInBrandSubHierarchy(brand));
                       MonitoingProductBrand monitoringProductBrand = new MonitoingProductBrand(brand, _historicalMonitoringAnswer);
                       // Children are loaded only to report their count; the child nodes
                       // themselves are built when that brand is expanded.
                       brand.MonitoringProductBrandChildren.LoadItems();
                       loadedBrands.Add(new HistoricalBrandHierarchyNode(
                           monitoringProductBrand,
                           loadedProductsCount,
                           brand.MonitoringProductBrandChildren.Count));
                   }
               });
            return allBrandsCount;
        }

        /// <summary>
        /// Returns null for any non-null parent, because GetCodelistCollection does, and loading is
        /// skipped in that case through the null-conditional call.
        /// </summary>
        private async Task<HistoricalMonitoringProductCodelistCollection> LoadHistoricalMonitoringProductCodelistCollectionAsync(IReadOnlyHierarchyNode parentNode)
        {
            HistoricalMonitoringProductCodelistCollection subItems = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    subItems = GetCodelistCollection(parentNode);
                    subItems?.LoadItems();
                });
            return subItems;
        }

        /// <summary>
        /// Codelist counterpart of LoadBrandCollectionAsync. Nodes are built with 0 sub-nodes, and
        /// the total is 0 whenever the parent is non-null.
        /// </summary>
        private async Task<int> LoadCodelistCollectionAsync(
            List<IReadOnlyHierarchyNode> loadedCodelists,
            IReadOnlyHierarchyNode parentNode,
            int startIndex,
            int length)
        {
            int allCodelists = 0;
            HistoricalMonitoringProductCodelistCollection subItems = await LoadHistoricalMonitoringProductCodelistCollectionAsync(parentNode);

            await CustomTaskScheduler.Schedule(
               () =>
               {
                   // A null collection counts as 0, so the loop does not run and subItems is never
                   // indexed.
                   allCodelists = subItems?.Count ?? 0;
                   for (int i = startIndex; loadedCodelists.Count < length && i < allCodelists; i++)
                   {
                       Ixritec.BusinessLayer.Monitorings.HistoricalMonitoringProductCodelist codelist = subItems.GetMonitoringProductCodelistAtIndex(i);
                       int loadedProductsCount = _loadedHistoricalMonitoringProductCollection.Count(p => p.IsInCodelistSubHierarchy(codelist));
                       MonitoingProductCodelist monitoingProductCodelist = new MonitoingProductCodelist(codelist, _historicalMonitoringAnswer);
                       loadedCodelists.Add(new HistoricalCodelistHierarchyNode(
                           monitoingProductCodelist,
                           loadedProductsCount,
                           0));
                   }
               });
            return allCodelists;
        }

        /// <summary>
        /// Resolves the category level through GetCategoryCollection, which throws for a
        /// non-category parent, and then loads its items.
        /// </summary>
        private async Task<HistoricalMonitoringProductCategoryCollection> LoadHistoricalMonitoringProductCategoryCollectionAsync(IReadOnlyHierarchyNode parentNode)
        {
            HistoricalMonitoringProductCategoryCollection subCategories = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    subCategories = GetCategoryCollection(parentNode);
                    subCategories.LoadItems();
                });
            return subCategories;
        }

        /// <summary>
        /// Category counterpart of LoadBrandCollectionAsync. It adds at most length category nodes
        /// starting at startIndex and returns the total number of categories at that level.
        /// </summary>
        private async Task<int> LoadCategoryCollectionAsync(
            List<IReadOnlyHierarchyNode> loadedCategories,
            IReadOnlyHierarchyNode parentNode,
            int startIndex,
            int length)
        {
            int allCategoriesCount = 0;
            HistoricalMonitoringProductCategoryCollection subCategories = await LoadHistoricalMonitoringProductCategoryCollectionAsync(parentNode);

            await CustomTaskScheduler.Schedule(
               () =>
               {
                   allCategoriesCount = subCategories.Count;
                   for (int i = startIndex; loadedCategories.Count < length && i < allCategoriesCount; i++)
                   {
                       Ixritec.BusinessLayer.Monitorings.HistoricalMonitoringProductCategory category = subCategories.GetMonitoringProductCategoryAtIndex(i);
                       int loadedProductsCount = _loadedHistoricalMonitoringProductCollection.Count(p => p.IsInCategorySubHierarchy(category));
                       MonitoingProductCategory monitoringProductCategory = new MonitoingProductCategory(category, _historicalMonitoringAnswer);
                       // Child categories are loaded only so that their count can be given to the
                       // node as its number of sub-nodes.
                       category.MonitoringProductCategoryChildren.LoadItems();
                       loadedCategories.Add(new HistoricalCategoryHierarchyNode(
                           monitoringProductCategory,
                           loadedProductsCount,
                           category.MonitoringProductCategoryChildren.Count));
                   }
               });
            return allCategoriesCount;
        }
    }
}
