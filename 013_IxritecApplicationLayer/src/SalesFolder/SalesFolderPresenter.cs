/*
 * Builds sales-folder filters and document lists for one user, scoped to the user's own folder, a
 * campaign or a customer. The scope is fixed at construction as two delegates, and the
 * business-layer collections are fetched lazily on first use and then reused. Each public list
 * method first disposes the previous shared list presenter. It then saves the chosen filter and
 * sorting to ApplicationSettings, loads and maps documents inside CustomTaskScheduler.Schedule,
 * and publishes a new SalesFolderDocumentListPresenter. The saved settings are read back later to
 * rebuild the filter, the sort order and the display data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Campaigns;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.SalesFolder.Data;
using Ixritec.ApplicationLayer.SalesFolder.Filters;
using Ixritec.ApplicationLayer.Users;

using Ixritec.BusinessLayer.SalesFolder;

namespace Ixritec.ApplicationLayer.SalesFolder
{
    public class SalesFolderPresenter : SalesFolderPresenterBase, IDisposable
    {
        #region Constants and Fields

        /// <summary>
        /// Settings key for the sort order; its value is the integer of a
        /// SalesFolderDocumentSorting member written as text.
        /// </summary>
        private const string SalesFolderListSortingOption = "SalesFolderListSortingOption";

        /// <summary>
        /// Deferred source of the document collection; it is called only when the
        /// SalesFolderDocumentCollection property first finds no cached value.
        /// </summary>
        private readonly Func<SalesFolderDocumentCollection> _getSalesFolderDocumentCollectionFunc;

        /// <summary>
        /// Deferred source of the label-node collection, used the same way by the
        /// SalesFolderLabelNodeCollection property.
        /// </summary>
        private readonly Func<SalesFolderLabelNodeCollection> _getSalesFolderLabelNodeCollectionFunc;

        /// <summary>
        /// Cache filled on first access and then shared by every load in this instance; LoadItems
        /// refills its contents rather than replacing it.
        /// </summary>
        private SalesFolderDocumentCollection _salesFolderDocumentCollection;

        private SalesFolderLabelNodeCollection _salesFolderLabelNodeCollection;

        /// <summary>
        /// Passed to every SalesFolderDocumentFactory.Create call and to each list presenter this
        /// class builds.
        /// </summary>
        private readonly User _user;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Scopes the presenter to the user's own folder; the lambdas only read BlUser properties
        /// when first invoked.
        /// </summary>
        internal SalesFolderPresenter(User user)
            : this(user, () => user.BlUser.SalesFolderDocuments, () => user.BlUser.SalesFolderLabelNodes)
        {
        }

        /// <summary>
        /// Scopes the presenter to a campaign; the campaign asks for documents and label nodes on
        /// behalf of the given user.
        /// </summary>
        internal SalesFolderPresenter(User user, Campaign campaign)
            : this(
                user, () => campaign.BlCampaign.GetSalesFolderDocuments(user.BlUser), 
                () => campaign.BlCampaign.GetSalesFolderLabelNodes(user.BlUser))
        {
            
        }

        /// <summary>
        /// Scopes the presenter to a customer, mirroring the campaign constructor.
        /// </summary>
        internal SalesFolderPresenter(User user, Customer customer)
            : this(
                user, () => customer.BlCustomer.GetSalesFolderDocuments(user.BlUser), 
                () => customer.BlCustomer.GetSalesFolderLabelNodes(user.BlUser))
        {
        }

        /// <summary>
        /// Shared target of the other constructors; it only stores the delegates, so nothing is
        /// fetched until a property is read.
        /// </summary>
        private SalesFolderPresenter(
            User user, Func<SalesFolderDocumentCollection> getSalesFolderDocumentCollectionFunc, 
            Func<SalesFolderLabelNodeCollection> getSalesFolderLabelNodeCollectionFunc)
        {
            _getSalesFolderDocumentCollectionFunc = getSalesFolderDocumentCollectionFunc;
            _getSalesFolderLabelNodeCollectionFunc = getSalesFolderLabelNodeCollectionFunc;

            _user = user;
        }

        #endregion

        #region Properties

        private SalesFolderDocumentCollection SalesFolderDocumentCollection
        {
            get
            {
                // If the delegate returns null, nothing is cached and the delegate is called again
                // on the next access.
                if (_salesFolderDocumentCollection == null)
                {
                    _salesFolderDocumentCollection = _getSalesFolderDocumentCollectionFunc();
                }

                return _salesFolderDocumentCollection;
            }
        }

        private SalesFolderLabelNodeCollection SalesFolderLabelNodeCollection
        {
            get
            {
                // Same lazy rule as the document collection: fetched once, then reused until the
                // instance is dropped.
                if (_salesFolderLabelNodeCollection == null)
                {
                    _salesFolderLabelNodeCollection = _getSalesFolderLabelNodeCollectionFunc();
                }

                return _salesFolderLabelNodeCollection;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Rebuilds the category or label filter from the saved setting and initialises it for the
        /// user. With nothing saved, it starts on Category with value 0.
        /// </summary>
        public async Task<SalesFolderFilter> GetSalesFolderFilterAsync()
        {
            var filter = new SalesFolderFilter(SalesFolderDocumentCollection, SalesFolderLabelNodeCollection);

            var savedFilter = GetSavedFilter();

            var filterType = SalesFolderDocumentListFilterType.Category;
            var value = 0;
            if (savedFilter.Item1 != null)
            {
                // Any saved type is taken as it stands, including the search-text types, and the
                // filter's InitFilter receives it unchanged.
                filterType = savedFilter.Item1.Value;

                // The value is a category number or label-node id written by SaveFilter. Free
                // search text fails TryParse, which leaves value at 0, and so does a value too
                // large for int.
                if (!string.IsNullOrEmpty(savedFilter.Item2))
                {
                    int.TryParse(savedFilter.Item2, out value);
                }
            }

            await filter.InitFilter(filterType, value, _user);
            return filter;
        }

        
        /// <summary>
        /// Rebuilds the full-text search filter. Only a saved document or label-node search is
        /// restored; any other saved type falls back to Document with no selected value.
        /// </summary>
        public async Task<SalesFolderFullTextSearchFilter> GetSalesFolderFullTextSearchFilterAsync()
        {
            var filter = new SalesFolderFullTextSearchFilter(SalesFolderDocumentCollection, SalesFolderLabelNodeCollection);

            var savedFilter = GetSavedFilter();

            var filterType = SalesFolderFullTextSearchFilterItemType.Document;
            int? value = null;
            if (savedFilter.Item1 != null)
            {                
                // Category, LabelNode and plain SearchText settings are ignored here, so this
                // filter and GetSalesFolderFilterAsync can read the same setting differently.
                if (
                    savedFilter.Item1.Value == SalesFolderDocumentListFilterType.SearchTextDocument ||
                    savedFilter.Item1.Value == SalesFolderDocumentListFilterType.SearchTextLabelNode)
                {
                    filterType = savedFilter.Item1.Value == SalesFolderDocumentListFilterType.SearchTextDocument
                                     ? SalesFolderFullTextSearchFilterItemType.Document
                                     : SalesFolderFullTextSearchFilterItemType.LabelNode;
                    // An empty stored value leaves value null. A non-numeric one makes int.Parse
                    // throw a FormatException out of this method.
                    if (!string.IsNullOrEmpty(savedFilter.Item2))
                    {
                        value = int.Parse(savedFilter.Item2);
                    }
                }
                
            }

            await filter.InitFilter(filterType, value);
            return filter;
        }

        /// <summary>
        /// Gathers the saved UI state into one object. GetSavedSortingOption and
        /// GetSavedSearchTextFilter read this class's settings, and the other two values come from
        /// the base.
        /// </summary>
        public SalesFolderDocumentListDisplayData GetListDisplayData()
        {
            return new SalesFolderDocumentListDisplayData
                       {
                           DisplayType = GetSavedListDisplayType(),
                           Sorting = GetSavedSortingOption(),
                           LabelFilterType = GetSavedLabelFilterType(),
                           SearchTextFilter = GetSavedSearchTextFilter()
                       };
        }
        #endregion

        #region Filters

        /// <summary>
        /// Free-text search path: saves the text as a SearchText filter, loads the matching
        /// documents with the requested sort, and returns a new list presenter.
        /// </summary>
        public async Task<SalesFolderDocumentListPresenter> GetSalesFolderDocumentsAsync(
            String fullTextSearch, SalesFolderDocumentSorting sorting)
        {
            // The previous presenter is disposed before the new list is built, and the shared
            // field is only replaced once loading finishes.
            if (CurrentSalesFolderDocumentListPresenter != null)
            {
                CurrentSalesFolderDocumentListPresenter.Dispose();
            }

            // Stored as the SearchText type followed by the raw text, which
            // GetSavedSearchTextFilter later returns as it stands.
            SaveFilter(SalesFolderDocumentListFilterType.SearchText, fullTextSearch);
            List<SalesFolderDocument> filteredDocuments = new List<SalesFolderDocument>();

            var filterBuilder = new SalesFolderDocumentCollectionFilterBuilder();
            filterBuilder.FilterSalesFolderDocumentsUsingFulltext(fullTextSearch);

            // Besides building the sort, this saves the sorting option, so the choice persists
            // even if loading later fails.
            SalesFolderDocumentSortingBuilder sortingBuilder = CreateSortingBuilder(sorting);

            int documentHighlightingPeriodInDays = await GetHighlightingPeriodInDaysAsync();

            // LoadItems and the factory calls run through the custom scheduler; filteredDocuments
            // is only read after the await returns.
            await CustomTaskScheduler.Schedule(() =>
            {
                SalesFolderDocumentCollection.LoadItems(filterBuilder, sortingBuilder);
                foreach (var item in SalesFolderDocumentCollection)
                {
                    var domainObject = SalesFolderDocumentFactory.Create(
                        this._user, item, documentHighlightingPeriodInDays);
                    filteredDocuments.Add(domainObject);
                }
            });

            CurrentSalesFolderDocumentListPresenter = 
                new SalesFolderDocumentListPresenter(_user,filteredDocuments, documentHighlightingPeriodInDays);

            return CurrentSalesFolderDocumentListPresenter;
        }

        /// <summary>
        /// Full-text path driven by a selected search hit, either a single document or a label
        /// node; the matching id is saved so the hit can be restored.
        /// </summary>
        public async Task<SalesFolderDocumentListPresenter> GetSalesFolderDocumentsAsync(
            SalesFolderFullTextSearchFilter fullTextSearchFilter, SalesFolderDocumentSorting sorting)
        {
            // A null filter is reported as a NullReferenceException named after the filter type,
            // not as an ArgumentNullException.
            if (fullTextSearchFilter == null)
            {
                throw new NullReferenceException("SalesFolderFullTextSearchFilter");
            }
            
            List<SalesFolderDocument> filteredDocuments = new List<SalesFolderDocument>();

            if (CurrentSalesFolderDocumentListPresenter != null)
            {
                CurrentSalesFolderDocumentListPresenter.Dispose();
            }

            int documentHighlightingPeriodInDays = await GetHighlightingPeriodInDaysAsync();

            // With no selected hit, nothing is saved and the new presenter is built over an empty
            // list.
            if (fullTextSearchFilter.Value != null)
            {
                // The item type decides the concrete class for the cast below, so Type and the
                // runtime class must agree or the cast throws InvalidCastException.
                if (fullTextSearchFilter.Value.Type == SalesFolderFullTextSearchFilterItemType.Document)
                {
                    var salesFolderDocumentTextSearchFilterItem =
                        (SalesFolderFullTextSearchFilterDocumentItem)fullTextSearchFilter.Value;
                    SaveFilter(
                        SalesFolderDocumentListFilterType.SearchTextDocument,
                        salesFolderDocumentTextSearchFilterItem.BlSalesFolderDocument.SalesFolderDocumentInternalId.
                            ToString());
                    // A single-document hit yields at most one document. The sorting argument is
                    // not used on this branch and the sort option is not saved.
                    filteredDocuments = await GetSalesFolderDocumentsFilteredByDocumentAsync(
                        salesFolderDocumentTextSearchFilterItem.BlSalesFolderDocument,
                        documentHighlightingPeriodInDays);
                }
                else
                {
                    var salesFolderLabelNodeTextSearchFilterItem =
                        (SalesFolderFullTextSearchFilterLabelNodeItem)fullTextSearchFilter.Value;
                    // Saved as SearchTextLabelNode plus the node's internal id, which
                    // GetSalesFolderFullTextSearchFilterAsync parses back.
                    SaveFilter(
                        SalesFolderDocumentListFilterType.SearchTextLabelNode,
                        salesFolderLabelNodeTextSearchFilterItem.LabelNode.BlLabelNode.
                            SalesFolderLabelNodeInternalId.ToString());
                    // Unlike the document branch, this one sorts the result and saves the sort
                    // option.
                    filteredDocuments = await GetSalesFolderDocumentsFilteredByLabelNodeAsync(
                        salesFolderLabelNodeTextSearchFilterItem.LabelNode, sorting, documentHighlightingPeriodInDays);
                }
            }

            CurrentSalesFolderDocumentListPresenter =
                new SalesFolderDocumentListPresenter(
                    _user,filteredDocuments, documentHighlightingPeriodInDays);

            return CurrentSalesFolderDocumentListPresenter;
        }
        

        /// <summary>
        /// Reports whether any file document is missing locally or outdated. It uses the status
        /// filter with DocumentNameAscending, so calling it also overwrites the saved sort option
        /// with that value.
        /// </summary>
        public async Task<bool> HasSalesFolderDocumentsToUpdateOrDownloadAsync()
        {
            int documentHighlightingPeriodInDays = await GetHighlightingPeriodInDaysAsync();

            return (await
                    GetSalesFolderDocumentsFilteredByStatusAsync(
                        new List<SalesFolderDocumentStatus> { SalesFolderDocumentStatus.NotExists, SalesFolderDocumentStatus.Old },
                        SalesFolderDocumentSorting.DocumentNameAscending, documentHighlightingPeriodInDays)).Any();
        }

        /// <summary>
        /// Main list path for the category and label-node filter. It saves the selected item, then
        /// picks a loader for each category or filters by label node.
        /// </summary>
        public async Task<SalesFolderDocumentListPresenter> GetSalesFolderDocumentsAsync(
            SalesFolderFilter salesFolderFilter, SalesFolderDocumentSorting sorting)
        {
            if (salesFolderFilter == null)
            {
                throw new NullReferenceException("SalesFolderFilter");
            }

            if (CurrentSalesFolderDocumentListPresenter != null)
            {
                CurrentSalesFolderDocumentListPresenter.Dispose();
            }

            List<SalesFolderDocument> filteredDocuments;

            int documentHighlightingPeriodInDays = await GetHighlightingPeriodInDaysAsync();

            // Any non-category value is treated as a label-node item, so a Value of another class
            // would fail at the cast in the else branch.
            if (salesFolderFilter.Value.Type == SalesFolderFilterItemType.Category)
            {
                var item = (SalesFolderFilterCategoryItem)salesFolderFilter.Value;
                // Stored as the Category type followed by the category's integer. For example, a
                // category whose value is 4 is saved as the type digit followed by "4".
                SaveFilter(
                    SalesFolderDocumentListFilterType.Category, ((int)item.CategoryType).ToString());

                switch (item.CategoryType)
                {
                    case SalesFolderCategoryType.AllFiles:
                        filteredDocuments = await GetAllSalesFolderDocumentsAsync(sorting, documentHighlightingPeriodInDays);
                        break;
                    // Only file documents can match a status filter, so this category never lists
                    // non-file documents.
                    case SalesFolderCategoryType.AvailableForDownload:
                        filteredDocuments =
                            await
                            GetSalesFolderDocumentsFilteredByStatusAsync(
                                new List<SalesFolderDocumentStatus> { SalesFolderDocumentStatus.NotExists }, sorting, documentHighlightingPeriodInDays);
                        break;
                    // Both Fresh and Old count as downloaded, while the update check above looks
                    // for NotExists and Old.
                    case SalesFolderCategoryType.Downloaded:
                        filteredDocuments =
                            await
                            GetSalesFolderDocumentsFilteredByStatusAsync(
                                new List<SalesFolderDocumentStatus>
                                    {SalesFolderDocumentStatus.Fresh, SalesFolderDocumentStatus.Old}, sorting, documentHighlightingPeriodInDays);
                        break;
                    case SalesFolderCategoryType.New:
                        filteredDocuments = await GetNewSalesFolderDocumentsAsync(sorting, documentHighlightingPeriodInDays);
                        break;
                    case SalesFolderCategoryType.Favorites:
                        filteredDocuments = await GetFavouriteSalesFolderDocumentsAsync(sorting, documentHighlightingPeriodInDays);
                        break;
                    case SalesFolderCategoryType.Recent:
                        filteredDocuments = await GetRecentSalesFolderDocumentsAsync(sorting, documentHighlightingPeriodInDays);
                        break;
                    // Both document-type categories share the generic loader and differ only in
                    // the type filter passed to the builder.
                    case SalesFolderCategoryType.SalesDocuments:
                        var filterBuilder = new SalesFolderDocumentCollectionFilterBuilder();
                        filterBuilder.FilterSalesFolderDocumentsByType(BusinessLayer.SalesFolder.SalesFolderDocumentType.SalesFolderDocument);
                        filteredDocuments = await
                            GetSalesFolderDocumentsAsync(sorting, filterBuilder, documentHighlightingPeriodInDays);
                        break;
                    case SalesFolderCategoryType.TrainingMaterials:
                        var filterBuilderTraining = new SalesFolderDocumentCollectionFilterBuilder();
                        filterBuilderTraining.FilterSalesFolderDocumentsByType(BusinessLayer.SalesFolder.SalesFolderDocumentType.TrainingDocument);
                        filteredDocuments = await
                            GetSalesFolderDocumentsAsync(sorting, filterBuilderTraining, documentHighlightingPeriodInDays);
                        break;
                    // A category added to the enum without a case here throws
                    // NotSupportedException after the filter has already been saved.
                    default: 
                        throw new NotSupportedException();
                }                
            }
            else
            {
                var item = (SalesFolderFilterLabelNodeItem)salesFolderFilter.Value;
                SaveFilter(
                    SalesFolderDocumentListFilterType.LabelNode,
                    item.LabelNode.BlLabelNode.SalesFolderLabelNodeInternalId.ToString());

                filteredDocuments = await GetSalesFolderDocumentsFilteredByLabelNodeAsync(
                    item.LabelNode, sorting, documentHighlightingPeriodInDays);
            }

            CurrentSalesFolderDocumentListPresenter =
                new SalesFolderDocumentListPresenter(_user, filteredDocuments, documentHighlightingPeriodInDays);

            return CurrentSalesFolderDocumentListPresenter;
        }
        
        /// <summary>
        /// Loads every document sorted by name for internal callers. It saves no filter but does
        /// save DocumentNameAscending as the sort option.
        /// </summary>
        internal async Task<SalesFolderDocumentListPresenter> GetSalesFolderDocumentsAsync()
        {   
            if (CurrentSalesFolderDocumentListPresenter != null)
            {
                CurrentSalesFolderDocumentListPresenter.Dispose();
            }

            int documentHighlightingPeriodInDays = await GetHighlightingPeriodInDaysAsync();
            var filteredDocuments = await GetAllSalesFolderDocumentsAsync(
                SalesFolderDocumentSorting.DocumentNameAscending, documentHighlightingPeriodInDays);

            CurrentSalesFolderDocumentListPresenter =
                new SalesFolderDocumentListPresenter(_user, filteredDocuments, documentHighlightingPeriodInDays);

            return CurrentSalesFolderDocumentListPresenter;
        }

        /// <summary>
        /// Static, so it clears the presenter shared by all instances; nulling it stops the next
        /// list call from disposing it a second time.
        /// </summary>
        internal static void StopNotification()
        {
            if (CurrentSalesFolderDocumentListPresenter != null)
            {
                CurrentSalesFolderDocumentListPresenter.Dispose();
                CurrentSalesFolderDocumentListPresenter = null;
            }
        }

        #region Private helpers

        /// <summary>
        /// Lets the business layer filter by label node and sort, then maps every returned item
        /// without further filtering.
        /// </summary>
        private async Task<List<SalesFolderDocument>> GetSalesFolderDocumentsFilteredByLabelNodeAsync(
            SalesFolderLabelNode labelNode, SalesFolderDocumentSorting sorting, int documentHighlightingInDays)
        {
            var filteredDocuments = new List<SalesFolderDocument>();
                
            var filterBuilder = new SalesFolderDocumentCollectionFilterBuilder();
            filterBuilder.FilterSalesFolderDocumentsWithLabelNode(labelNode.BlLabelNode);
            SalesFolderDocumentSortingBuilder sortingBuilder = CreateSortingBuilder(sorting);

            await CustomTaskScheduler.Schedule(() =>
                {
                    SalesFolderDocumentCollection.LoadItems(filterBuilder, sortingBuilder);
                    foreach (var item in SalesFolderDocumentCollection)
                    {
                        var domainObject = SalesFolderDocumentFactory.Create(
                            this._user, item, documentHighlightingInDays);
                        filteredDocuments.Add(domainObject);
                    }
                });
           
            return filteredDocuments;
        }

        /// <summary>
        /// Loads the whole collection and picks one document by internal id. If it is no longer
        /// present, the list stays empty.
        /// </summary>
        private async Task<List<SalesFolderDocument>> GetSalesFolderDocumentsFilteredByDocumentAsync(
            Ixritec.BusinessLayer.SalesFolder.SalesFolderDocument document, int documentHighlightingInDays)
        {
            var filteredDocuments = new List<SalesFolderDocument>();
            await CustomTaskScheduler.Schedule(() =>
            {
                SalesFolderDocumentCollection.LoadItems();
                var result = SalesFolderDocumentCollection.GetSalesFolderDocument(
                    document.SalesFolderDocumentInternalId);
                if(result != null)
                {
                    var domainObject = SalesFolderDocumentFactory.Create(
                        this._user, result, documentHighlightingInDays);
            
                    filteredDocuments.Add(domainObject);
                }
            });

            return filteredDocuments;
        }

        /// <summary>
        /// A null builder makes the loader below call the sort-only LoadItems overload, which
        /// returns every document.
        /// </summary>
        private async Task<List<SalesFolderDocument>> GetAllSalesFolderDocumentsAsync(
            SalesFolderDocumentSorting sorting, int documentHighlightingInDays)
        {
            return await GetSalesFolderDocumentsAsync(sorting, null, documentHighlightingInDays);
        }

        /// <summary>
        /// Common loader for unfiltered and type-filtered lists; every loaded item is mapped and
        /// kept.
        /// </summary>
        private async Task<List<SalesFolderDocument>> GetSalesFolderDocumentsAsync(SalesFolderDocumentSorting sorting, 
            SalesFolderDocumentCollectionFilterBuilder filterBuilder, int documentHighlightingInDays)
        {
            var filteredDocuments = new List<SalesFolderDocument>();
            SalesFolderDocumentSortingBuilder sortingBuilder = CreateSortingBuilder(sorting);

            await CustomTaskScheduler.Schedule(() =>
            {
                if (filterBuilder != null)
                {
                    SalesFolderDocumentCollection.LoadItems(filterBuilder, sortingBuilder);
                }
                else
                {
                    SalesFolderDocumentCollection.LoadItems(sortingBuilder);
                }
                
                foreach (var item in SalesFolderDocumentCollection)
                {
                    var domainObject = SalesFolderDocumentFactory.Create(
                        this._user, item, documentHighlightingInDays);
                    filteredDocuments.Add(domainObject);
                }
            });

            return filteredDocuments;
        }

        /// <summary>
        /// Loads all documents sorted, then filters by status after scheduling. Status is read
        /// through GetStatusAsync, which is awaited, so the check cannot run inside the scheduled
        /// action.
        /// </summary>
        private async Task<List<SalesFolderDocument>> GetSalesFolderDocumentsFilteredByStatusAsync(
            List<SalesFolderDocumentStatus> statuses, 
            SalesFolderDocumentSorting sorting, int documentHighlightingInDays)
        {
            var filteredDocuments = new List<SalesFolderDocument>();
            var allDocuments = new List<SalesFolderDocument>();

            SalesFolderDocumentSortingBuilder sortingBuilder = CreateSortingBuilder(sorting);

            await CustomTaskScheduler.Schedule(() =>
            {
                SalesFolderDocumentCollection.LoadItems(sortingBuilder);
                foreach (var item in SalesFolderDocumentCollection)
                {
                    var domainObject = SalesFolderDocumentFactory.Create(
                        this._user, item, documentHighlightingInDays);
                    allDocuments.Add(domainObject);
                }
            });

            // Non-file documents are skipped by Where before the loop, so the
            // SalesFolderFileDocument cast only meets file documents.
            foreach (SalesFolderFileDocument document in allDocuments.Where(x => x.DataType == SalesFolderDocumentDataType.File))
            {
                if (statuses.Contains(await document.GetStatusAsync(false)))
                {
                    filteredDocuments.Add(document);
                }
                else
                {
                    // File documents whose status does not match are disposed here, since they are
                    // not handed to any presenter.
                    document.Dispose();
                }
            }

            return filteredDocuments;  
        }

        /// <summary>
        /// Keeps documents whose highlighting status is anything but None, a status computed by the
        /// factory-built object from the highlighting period passed in.
        /// </summary>
        private async Task<List<SalesFolderDocument>> GetNewSalesFolderDocumentsAsync(
            SalesFolderDocumentSorting sorting, int documentHighlightingInDays)
        {
            var filteredDocuments = new List<SalesFolderDocument>();
            SalesFolderDocumentSortingBuilder sortingBuilder = CreateSortingBuilder(sorting);

            await CustomTaskScheduler.Schedule(() =>
            {
                SalesFolderDocumentCollection.LoadItems(sortingBuilder);
                foreach (var item in SalesFolderDocumentCollection)
                {
                    var domainObject = SalesFolderDocumentFactory.Create(
                        this._user, item, documentHighlightingInDays);
                    if (domainObject.GetHighlightingStatus() != SalesFolderDocumentHighlightingStatus.None)
                    {
                        filteredDocuments.Add(domainObject);
                    }
                    else
                    {
                        domainObject.Dispose();
                    }
                }
            });

            return filteredDocuments; 
        }

        /// <summary>
        /// Keeps only documents marked as favourites and disposes the rest as it goes.
        /// </summary>
        private async Task<List<SalesFolderDocument>> GetFavouriteSalesFolderDocumentsAsync(
            SalesFolderDocumentSorting sorting, int documentHighlightingInDays)
        {
            var filteredDocuments = new List<SalesFolderDocument>();
            SalesFolderDocumentSortingBuilder sortingBuilder = CreateSortingBuilder(sorting);

            await CustomTaskScheduler.Schedule(() =>
            {
                SalesFolderDocumentCollection.LoadItems(sortingBuilder);
                foreach (var item in SalesFolderDocumentCollection)
                {
                    var domainObject = SalesFolderDocumentFactory.Create(
                        this._user, item, documentHighlightingInDays);
                    if (domainObject.IsFavourite)
                    {
                        filteredDocuments.Add(domainObject);
                    }
                    else
                    {
                        domainObject.Dispose();
                    }
                }
            });

            return filteredDocuments;
        }

        /// <summary>
        /// Keeps documents that have a RecentDate, then re-sorts them newest first.
        /// </summary>
        private async Task<List<SalesFolderDocument>> GetRecentSalesFolderDocumentsAsync(
            SalesFolderDocumentSorting sorting, int documentHighlightingInDays)
        {
            var filteredDocuments = new List<SalesFolderDocument>();
            SalesFolderDocumentSortingBuilder sortingBuilder = CreateSortingBuilder(sorting);

            await CustomTaskScheduler.Schedule(() =>
            {
                SalesFolderDocumentCollection.LoadItems(sortingBuilder);
                foreach (var item in SalesFolderDocumentCollection)
                {
                    var domainObject = SalesFolderDocumentFactory.Create(
                        this._user, item, documentHighlightingInDays);
                    if (domainObject.RecentDate != null)
                    {
                        filteredDocuments.Add(domainObject);
                    }
                    else
                    {
                        domainObject.Dispose();
                    }
                }
            });

            // This final order replaces the requested sort, though that sort was still saved.
            // OrderByDescending is stable, so documents with equal dates keep their loaded order.
            // The Value access is safe because null dates were removed above.
            return filteredDocuments.OrderByDescending(x => x.RecentDate.Value).ToList();
        }

        /// <summary>
        /// Every loader that sorts goes through here, which is why loading a list also saves the
        /// sort option.
        /// </summary>
        private SalesFolderDocumentSortingBuilder CreateSortingBuilder(SalesFolderDocumentSorting sorting)
        {
            SalesFolderDocumentSortingBuilder sortingBuilder = CreateSortingBuilderInternal(sorting);
            SaveSortingOption(sorting);
            return sortingBuilder;
        }

        /// <summary>
        /// Falls back to DocumentNameAscending when nothing is stored; a non-numeric stored value
        /// makes int.Parse throw.
        /// </summary>
        private SalesFolderDocumentSorting GetSavedSortingOption()
        {
            var sorting = SalesFolderDocumentSorting.DocumentNameAscending;

            var settingsValue = ApplicationSettings.GetSettingAsString(SalesFolderListSortingOption);
            if (!string.IsNullOrEmpty(settingsValue))
            {
                sorting = (SalesFolderDocumentSorting) int.Parse(settingsValue);
            }

            return sorting;
        }

        /// <summary>
        /// Returns the saved text only for a plain SearchText filter. With nothing saved, Item1 is
        /// null, which never equals SearchText, so the result is null.
        /// </summary>
        private string GetSavedSearchTextFilter()
        {
            var savedFilter = GetSavedFilter();

            return savedFilter.Item1 == SalesFolderDocumentListFilterType.SearchText 
                ? savedFilter.Item2 : null;
        }

        private void SaveSortingOption(SalesFolderDocumentSorting sortingOption)
        {
            ApplicationSettings.SetSettingAsString(SalesFolderListSortingOption, ((int)sortingOption).ToString());
        }

        /// <summary>
        /// Key and format are shared with GetSavedFilter. The key comes from
        /// GetKeyWithCurrentActivityId, and the value is the filter type's integer followed
        /// directly by the search value, with no separator.
        /// </summary>
        private void SaveFilter(SalesFolderDocumentListFilterType filterType, string searchValue)
        {
            var key = GetKeyWithCurrentActivityId(SalesFolderListFilter);
            // Example: if the type's value were 3 and the id "17", the stored text is "317". A
            // null search value is concatenated as empty, giving just "3".
            var value = ((int)filterType).ToString() + searchValue;            

            ApplicationSettings.SetSettingAsString(key, value);
        }
        
        /// <summary>
        /// Splits the stored text back into type and value; both stay null when the setting is
        /// missing or empty.
        /// </summary>
        private Tuple<SalesFolderDocumentListFilterType?, string> GetSavedFilter()
        {
            SalesFolderDocumentListFilterType? filterType = null;
            string searchValue = null;

            var key = GetKeyWithCurrentActivityId(SalesFolderListFilter);
            var settingValue = ApplicationSettings.GetSettingAsString(key);

            if (!string.IsNullOrEmpty(settingValue))
            {
                // Only the first character is read as the type, so this encoding holds only while
                // every filter type's integer is a single digit. For "317", this gives type 3 and
                // value "17", and for "3" the value is an empty string.
                filterType = (SalesFolderDocumentListFilterType)int.Parse(settingValue.Substring(0, 1));
                searchValue = settingValue.Substring(1);
            }

            return new Tuple<SalesFolderDocumentListFilterType?, string>(filterType, searchValue);
        }
        #endregion

        #endregion
    }
}
