/*
 * Wraps a business-layer compensation draft for editing. It exposes totals and header fields,
 * lists candidate partners, products, filters and sortings, edits header data and items,
 * validates, prints, and saves the draft as a draft or as a final document. Blocking
 * business-layer work runs inside CustomTaskScheduler.Schedule, and results come back through
 * captured locals. Item wrappers are created per product on demand and kept in two dictionaries
 * keyed by item id, together with per-product loaded lists and a map of overspent budgets taken
 * from the last validation. The wrappers call back into the draft to refresh validation and
 * totals, and RevertChangesAsync sets a cancel flag that later item operations check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.Logging;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.PaymentTerms;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.ApplicationLayer.Users;
using Ixritec.ApplicationLayer.Documents.Compensations.ProductFilters;
using Ixritec.ApplicationLayer.Documents.Compensations.Data;
using Ixritec.ApplicationLayer.Documents.Compensations.Configurations;

using Ixritec.BusinessLayer.Documents.Compensations;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.PaymentTerms;
using Ixritec.BusinessLayer.PrintTemplates;

using Ixritec.ApplicationLayer.Infrastructure.Printing;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.PrintTemplates;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    /// <summary> Describes a Compensation Draft in an editable mode. </summary>
    public class EditableCompensationDraft : Compensation, IDisposable
    {
        #region Events
        /// <summary> Event raised when the failed validations changed. </summary>
        public event EventHandler FailedValidationsChanged;

        /// <summary> Event raised when the total value has been changed. </summary>
        public event EventHandler TotalValuesChanged;

        /// <summary> Event raised when the compensation total validation status has been changed. </summary>
        public event EventHandler ValidationStatusChanged;
        #endregion

        #region Fields
        /// <summary>
        /// Activity whose business-layer customer supplies the sales-team-specific partner lists,
        /// read through GetSTData for the draft's sales team in the Get...PartnersAsync methods.
        /// </summary>
        private readonly CustomerActivity _activity;
        /// <summary>
        /// _customer and _salesTeam go to the configuration object, to the sortings offered by
        /// GetAvailableSortingsAsync, and to the listing and minimum-must-list sortings built in
        /// GetSortingBuilder.
        /// </summary>
        private readonly Ixritec.BusinessLayer.Customers.Customer _customer;
        private readonly Ixritec.BusinessLayer.SalesTeams.SalesTeam _salesTeam;
        private readonly ValueComparer _valueComparer;
        /// <summary>
        /// Editable wrappers for the compensated items created so far, keyed by
        /// CompensatedItemInternalId. Entries are added per product by
        /// InitEditableCompensatedItemsIfNeeded and by item creation. The draft owns them: removal,
        /// revert, a wholesaler or delivery-date change and Dispose all call Dispose on the
        /// wrappers.
        /// </summary>
        private readonly Dictionary<int, EditableCompensatedItem> _actualCompensatedItems;
        /// <summary>
        /// Counterpart of _actualCompensatedItems for compensation items, keyed by
        /// CompensationItemInternalId and filled and emptied in the same way.
        /// </summary>
        private readonly Dictionary<int, EditableCompensationItem> _actualCompensationItems;
        private readonly CompensationProductsCache _compensationProductsCache;
        private readonly CompensationDraft _compensationDraft;
        private readonly CompensationConfigurationAndCustomizationError _configurationAndCustomizationError;
        /// <summary>
        /// Called by SaveAsFinalAsync with the draft and false, only for drafts that were not newly
        /// created, and before the final-save callback.
        /// </summary>
        private readonly Func<CompensationDraft, bool, Task> _deleteDraftExecuted;
        /// <summary>
        /// True when this editor was opened for a new draft. It decides which callbacks run after
        /// saving: SaveAsDraftAsync reports only new drafts, and SaveAsFinalAsync asks to delete
        /// only existing ones.
        /// </summary>
        private readonly bool _newDraft;
        /// <summary>
        /// Called first in RevertChangesAsync, before the editable items are dropped and the cancel
        /// flag is set.
        /// </summary>
        private readonly Action _revertChangesCompensationDraft;
        private readonly Func<CompensationDraft, Task> _saveDraftExecuted;
        private readonly Func<FinalCompensation, CompensationDraft, Task> _saveFinalExecuted;
        /// <summary>
        /// Product ids whose compensated items are already wrapped in _actualCompensatedItems. A
        /// product id is added before its items load. The list is cleared together with the
        /// dictionary, so the next access reloads from the business layer.
        /// </summary>
        private readonly List<int> _compensatedProductLoaded;
        /// <summary>
        /// Same bookkeeping for compensation items and _actualCompensationItems.
        /// </summary>
        private readonly List<int> _compensationProductLoaded;
        /// <summary>
        /// Fixed at construction and only exposed through ItemsRemovedDueToInvalidReason.
        /// </summary>
        private readonly bool _itemsRemovedForInvalidReasons;
        /// <summary>
        /// Built on the first call to GetAvailableCompensationProductFiltersAsync and reused
        /// afterwards. Null means it has not been built yet; an empty list means no filter
        /// qualified.
        /// </summary>
        private List<CompensationProductFilter> _availableCompensationProductFilters;
        private CompensationBarcodeProcessor _barcodeProcessor;
        private IEnumerable<CompensatedProductFilter> _compensatedProductFilters;
        private IEnumerable<CompensationProductFilter> _compensationProductFilters;
        /// <summary>
        /// Last draft-level validation result. RefreshValidationStatus compares each new result
        /// with it to decide which events to raise, GetFailedValidations reads it, and the budget
        /// refreshes build the overspent-budget map from it. It stays null until
        /// RefreshValidationStatus or GetValidationStatusAsync runs.
        /// </summary>
        private CompensationValidation _compensationValidationResult;
        private EditableCompensationDraftConfiguration _editableCompensationDraftConfiguration;
        /// <summary>
        /// Full-text filter set by SetProductsFullTextFilter. Null or whitespace means the next
        /// product list load applies no text filter.
        /// </summary>
        private string _fullText;
        /// <summary>
        /// Shared by both product list methods. Each call resets it to false, sets it when text, a
        /// filter or a validation filter takes effect, and passes the value to the presenter it
        /// creates.
        /// </summary>
        private bool _isAnyFilterActive;
        /// <summary>
        /// Set only by RevertChangesAsync. After that, item creation returns null, removal and lazy
        /// item loading do nothing, and the item list getters return empty presenters with zero
        /// sums.
        /// </summary>
        private bool _isCanceled;
        /// <summary>
        /// Set by GetOverspentBudgetIds whenever it gets a non-null validation. While it is false,
        /// the first lazy item load for a product runs a full Validate(false) to build
        /// _overspentBudgetIds.
        /// </summary>
        private bool _isOverspentBudgetIdsInitialized;
        /// <summary>
        /// Tri-state cache for each partner role. Null means not checked yet; true means the
        /// customer has related partners of this kind for the draft's sales team; false means
        /// lookups fall back to all customers of that sales team. The value is set once, on the
        /// first lookup.
        /// </summary>
        private bool? _hasAnyRelatedPayer;
        private bool? _hasAnyRelatedWholesaler;
        private bool? _hasAnyRelatedBillTo;
        private bool? _hasAnyRelatedShipTo;
        /// <summary>
        /// Budget validation results by GetKey key, e.g. "12.3" for budget 12 in territory 3. New
        /// item wrappers take their initial budget status from this map, and the refresh methods
        /// replace it after each item budget change.
        /// </summary>
        private Dictionary<string, CompensationValidationBudgetResult> _overspentBudgetIds;
        /// <summary>
        /// Sort order for the next product list load. It is product name ascending until
        /// SetProductsSorting replaces it.
        /// </summary>
        private ProductSortingBuilder _productSorting;
        /// <summary>
        /// One uploader shared with the item wrappers and the header data object. Both save methods
        /// run its background synchronization after the business-layer save.
        /// </summary>
        private readonly BlobUploader _blobUploader;
        #endregion

        #region Constructors
        /// <summary>
        /// Only stores the arguments and creates empty collections. Nothing is loaded from the
        /// business layer here; the lazy members do that work on first use. creatingNewDraft and
        /// the three save and delete callbacks decide what happens after saving.
        /// </summary>
        internal EditableCompensationDraft(CompensationDraft compensationDraft,
            CustomerActivity activity,
            Ixritec.BusinessLayer.Customers.Customer customer,
            Ixritec.BusinessLayer.SalesTeams.SalesTeam salesTeam,
            bool creatingNewDraft,
            Func<FinalCompensation, CompensationDraft, Task> saveFinalExecuted,
            Func<CompensationDraft, Task> saveDraftExecuted,
            Func<CompensationDraft, bool, Task> deleteDraftExecuted,
            Action revertChangesCompensationDraft,
            CompensationConfigurationAndCustomizationError configurationAndCustomizationError,
            bool itemsRemovedDueToInvalidReason)
        {
            _compensationDraft = compensationDraft;
            _activity = activity;
            _customer = customer;
            _salesTeam = salesTeam;
            _newDraft = creatingNewDraft;
            _saveFinalExecuted = saveFinalExecuted;
            _saveDraftExecuted = saveDraftExecuted;
            _deleteDraftExecuted = deleteDraftExecuted;

            _productSorting = new ProductSortingBuilder();
            _productSorting.AddSortingByProductName(Ixritec.BusinessLayer.Infrastructure.SortingDirection.Ascending);

            _revertChangesCompensationDraft = revertChangesCompensationDraft;
            _configurationAndCustomizationError = configurationAndCustomizationError;

            _actualCompensatedItems = new Dictionary<int, EditableCompensatedItem>();
            _actualCompensationItems = new Dictionary<int, EditableCompensationItem>();
            _overspentBudgetIds = new Dictionary<string, CompensationValidationBudgetResult>();
            _valueComparer = new ValueComparer();
            _isOverspentBudgetIdsInitialized = false;
            _itemsRemovedForInvalidReasons = itemsRemovedDueToInvalidReason;

            _compensatedProductLoaded = new List<int>();
            _compensationProductLoaded = new List<int>();
            _compensationProductsCache = new CompensationProductsCache();
            _blobUploader = new BlobUploader();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the total value of the CompensationDrafts CompensatedItems. 
        /// </summary>
        [Core.Attributes.MaxCountOfDigits(17)]
        [Core.Attributes.MaxCountOfDecimalPlaces(4)]
        public override decimal CompensatedTotalValue
        {
            get
            {
                // The four item totals come from the application-layer draft wrapper.
                // CompensationNumber, the dates, notes, signature and the overall totals below
                // read the business-layer draft through CompensationBlDraft. None of these getters
                // go through CustomTaskScheduler.
                return _compensationDraft.CompensatedTotalValue;
            }
        }
        /// <summary>
        /// Gets the total value without VAT of the CompensationDrafts CompensatedItems. 
        /// </summary>
        [Core.Attributes.MaxCountOfDigits(17)]
        [Core.Attributes.MaxCountOfDecimalPlaces(4)]
        public override decimal CompensatedTotalValueWithoutVAT
        {
            get
            {
                return _compensationDraft.CompensatedTotalValueWithoutVAT;
            }
        }
        /// <summary>
        /// Gets the total value of the CompensationDrafts CompensationItems.
        /// </summary>
        [Core.Attributes.MaxCountOfDigits(17)]
        [Core.Attributes.MaxCountOfDecimalPlaces(4)]
        public override decimal CompensatingTotalValue
        {
            get
            {
                return _compensationDraft.CompensatingTotalValue;
            }
        }
        /// <summary>
        /// Gets the total value without VAT of the CompensationDrafts CompensationItems.
        /// </summary>
        [Core.Attributes.MaxCountOfDigits(17)]
        [Core.Attributes.MaxCountOfDecimalPlaces(4)]
        public override decimal CompensatingTotalValueWithoutVAT
        {
            get
            {
                return _compensationDraft.CompensatingTotalValueWithoutVAT;
            }
        }
        /// <summary> Gets the barcode reader able to provide the scanned products. </summary>
        public CompensationBarcodeProcessor CompensationBarcodeProcessor
        {
            get
            {
                // Created on first access and reused. On iPad and iPhone the scanner mode is
                // forced to FocusOnProduct. Other platforms use the global setting as it is at
                // that first access, so later changes to the setting do not reach the existing
                // processor.
                if (_barcodeProcessor == null)
                {
                    bool focusOnProductAlways = ApplicationSessionContext.Instance.PlatformType == Core.PlatformType.iPad || ApplicationSessionContext.Instance.PlatformType == Core.PlatformType.iPhone;
                    _barcodeProcessor = new CompensationBarcodeProcessor(this, ApplicationSessionContext.Instance.BarcodeScanner, ApplicationSessionContext.Instance.AudioPlayer, focusOnProductAlways ? Core.Barcodes.BarcodeScannerMode.FocusOnProduct : Core.GlobalSettings.Current.GetBarcodeScannerMode());
                }

                return _barcodeProcessor;
            }
        }
        /// <summary>
        /// Gets the Compensation Number.
        /// </summary>
        public override string CompensationNumber
        {
            get
            {
                // Header getters such as this one read the business-layer draft on every access;
                // nothing is cached in this class.
                return CompensationBlDraft.CompensationNumber;
            }
        }
        /// <summary>
        /// Gets the PO number of the compensation.
        /// </summary>
        public override string CompensationPONumber
        {
            get
            {
                return CompensationBlDraft.CompensationPONumber;
            }
        }
        /// <summary>
        /// Gets the ConfigurationAndCustomizationError. 
        /// </summary>
        public CompensationConfigurationAndCustomizationError ConfigurationAndCustomizationError
        {
            get
            {
                return _configurationAndCustomizationError;
            }
        }
        /// <summary>
        /// Gets the Delivery Date.
        /// </summary>
        public override DateTime DeliveryDate
        {
            get
            {
                return CompensationBlDraft.DeliveryDate;
            }
        }
        /// <summary>
        /// Gets the Delivery Note.
        /// </summary>
        public override string DeliveryNote
        {
            get
            {
                return CompensationBlDraft.DeliveryNote;
            }
        }
        /// <summary>
        /// Gets the Last Changed Date.
        /// </summary>
        public DateTime? LastChangedDate
        {
            get
            {
                return CompensationBlDraft.LastChangedDate;
            }
        }
        /// <summary>
        /// Gets the Note.
        /// </summary>
        public string Note
        {
            get
            {
                return CompensationBlDraft.Note;
            }
        }
        /// <summary>
        /// Gets the Signature.
        /// </summary>
        public override byte[] Signature
        {
            get
            {
                return CompensationBlDraft.Signature;
            }
        }
        /// <summary>
        /// Gets the total value with VAT of the CompensationDrafts CompensatedItems and CompensationItems. 
        /// </summary>
        [Core.Attributes.MaxCountOfDigits(17)]
        [Core.Attributes.MaxCountOfDecimalPlaces(4)]
        public override decimal TotalValue
        {
            get
            {
                // Combined value of both item kinds with VAT, read directly from the
                // business-layer draft. It is not recomputed from the loaded wrappers, unlike the
                // sums that GetCompensatedItemsAsync and GetCompensationItemsAsync build.
                return CompensationBlDraft.TotalValue;
            }
        }
        /// <summary>
        /// Gets the total value without VAT of the CompensationDrafts CompensatedItems and CompensationItems. 
        /// </summary>
        [Core.Attributes.MaxCountOfDigits(17)]
        [Core.Attributes.MaxCountOfDecimalPlaces(4)]
        public override decimal TotalValueWithoutVAT
        {
            get
            {
                return CompensationBlDraft.TotalValueWithoutVAT;
            }
        }
        /// <summary> Gets value indicating whether items were requested to be removed, but were not removed due to invalid reason.  </summary>
        public bool ItemsRemovedDueToInvalidReason
        {
            get
            {
                return _itemsRemovedForInvalidReasons;
            }
        }
        /// <summary>
        /// Gets the Budget Deduction Type.
        /// </summary>
        public BudgetDeductionType BudgetDeductionType
        {
            get
            {
                // Direct cast between the business-layer and application-layer enums, so the two
                // must keep matching underlying values.
                return (BudgetDeductionType)CompensationBlDraft.BudgetDeductionType;
            }
        }
        /// <summary>
        /// Each presenter is replaced on every call of the matching Get...ProductsAsync, which
        /// disposes the previous one first. Both are null until the first call, and UpdateProducts
        /// and Dispose read them.
        /// </summary>
        internal CompensatedProductListPresenter AvailableCompensatedProducts { get; private set; }
        internal CompensationProductListPresenter AvailableCompensationProducts { get; private set; }
        internal CompensationProductsCache CompensationProductsCache
        {
            get
            {
                return _compensationProductsCache;
            }
        }
        /// <summary>
        /// Every business-layer read and write on the draft goes through this property. It is
        /// evaluated on each access through the application-layer wrapper.
        /// </summary>
        internal Ixritec.BusinessLayer.Documents.Compensations.CompensationDraft CompensationBlDraft
        {
            get
            {
                return _compensationDraft.BlCompensationDraft;
            }
        }
        /// <summary>
        /// Created once on first access and reused; it receives this draft, the customer and the
        /// sales team.
        /// </summary>
        internal EditableCompensationDraftConfiguration Configuration
        {
            get
            {
                return GetEditableCompensationDraftConfiguration();
            }
        }
        /// <summary>
        /// Each read asks the configuration, which creates it on first use.
        /// </summary>
        internal bool IsAutomaticallyBarcodeDefaultSelectionAllowed
        {
            get
            {
                return Configuration.IsAllowedDefaultBarcodeProductSelection();
            }
        }
        #endregion

        #region Public Methods
        /// <summary> Dispose object. </summary>
        public void Dispose()
        {
            // Items are handled first: their removal disposes every wrapper and clears the
            // per-product loaded lists. The products cache and the two product presenters are
            // disposed afterwards, and the presenter properties keep their references.
            RemoveEditableCompensatedItems();
            RemoveEditableCompensationItems();
            CompensationProductsCache.Dispose();
            DisposeAvailableCompensationProducts();
            DisposeAvailableCompensatedProducts();
        }
        /// <summary>
        /// Gets the available customers that can be used as Bill To Party.
        /// </summary>
        /// <returns>Customer List</returns>
        public async Task<CustomerListPresenter> GetAvailableBillToPartnersAsync(string searchText)
        {
            // Customer lookup for the bill-to role. The first call queries the customer's bill-to
            // partners for the draft's sales team and records whether any matched. If none did,
            // this call and all later ones search every customer of that sales team instead.
            // Results are sorted by name, and a non-blank search text applies in both paths.
            CustomerListPresenter customers = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                CustomerCollection customerCollection = null;
                var customerCollectionFilterBuilder = new CustomerCollectionFilterBuilder();
                var customerSorting = new CustomerSortingBuilder();
                customerSorting.AddSortingByName(Ixritec.BusinessLayer.Infrastructure.SortingDirection.Ascending);

                // Null (the first call) or true: query the related bill-to partners.
                if (!_hasAnyRelatedBillTo.HasValue || _hasAnyRelatedBillTo.Value)
                {
                    customerCollection = _activity.CustomerActivityBl.Customer.GetSTData(_compensationDraft.BlCompensationDraft.SalesTeam).BillToPartners;
                    customerCollectionFilterBuilder = new CustomerCollectionFilterBuilder();

                    if (!string.IsNullOrWhiteSpace(searchText))
                        customerCollectionFilterBuilder.FilterCustomersUsingFulltext(searchText);

                    customerCollection.LoadItems(customerCollectionFilterBuilder, customerSorting);

                    // Only the first call sets the flag, and it counts after the search filter. A
                    // first search for text that matches none of the related partners sets the
                    // flag to false, and every later call then uses the sales-team fallback, even
                    // with an empty search.
                    if (!_hasAnyRelatedBillTo.HasValue)
                        _hasAnyRelatedBillTo = (customerCollection.Count > 0);
                }

                // The flag has a value here on every path, because a null flag enters the block
                // above, which assigns it.
                if ((!_hasAnyRelatedBillTo.Value))
                {
                    customerCollection = new CustomerCollection();
                    customerCollectionFilterBuilder = new CustomerCollectionFilterBuilder();
                    customerCollectionFilterBuilder.FilterCustomersForSalesTeams(new Ixritec.BusinessLayer.SalesTeams.SalesTeam[] { _compensationDraft.BlCompensationDraft.SalesTeam });

                    if (!string.IsNullOrWhiteSpace(searchText))
                        customerCollectionFilterBuilder.FilterCustomersUsingFulltext(searchText);

                    customerCollection.LoadItems(customerCollectionFilterBuilder, customerSorting);
                }

                customers = new CustomerListPresenter(customerCollection);
            });

            return customers;
        }
        /// <summary>
        /// Gets list of all available item filters for compensated items.
        /// </summary>
        /// <returns>Collection presenter of filters</returns>
        public async Task<CollectionPresenter<CompensatedProductFilter>> GetAvailableCompensatedProductFiltersAsync()
        {
            // Not cached: every call asks the configuration again and keeps only filters that
            // report HasAvailableItems, so the result can be empty. The compensation-side
            // counterpart builds its list only once.
            List<CompensatedProductFilter> availableFilters = new List<CompensatedProductFilter>();

            List<CompensatedProductFilter> filters = await Configuration.GetAvailableProductFiltersAsync();
            foreach (var filter in filters)
            {
                if (filter.HasAvailableItems)
                    availableFilters.Add(filter);
            }

            return new CollectionPresenter<CompensatedProductFilter>(availableFilters);
        }
        /// <summary>
        /// Gets the available product sortings.
        /// </summary>
        /// <returns>enumeration of product sortings</returns>
        public async Task<IEnumerable<ProductSorting>> GetAvailableSortingsAsync()
        {
            // The six id, name and sequence sortings are offered every time. Listing-sequence
            // sortings are added only when the customer has a listed product, and power-sequence
            // sortings only when the customer has a product on its minimum must list.
            // GetSortingBuilder handles all ten values.
            List<ProductSorting> result = new List<ProductSorting>();
            await CustomTaskScheduler.Schedule(() =>
            {
                result.Add(ProductSorting.ProductNameAscending);
                result.Add(ProductSorting.ProductNameDescending);
                result.Add(ProductSorting.ProductIdAscending);
                result.Add(ProductSorting.ProductIdDescending);
                result.Add(ProductSorting.ProductSequenceNumberAscending);
                result.Add(ProductSorting.ProductSequenceNumberDescending);
                if (_customer.CheckExistAnyProductListedAtCustomer())
                {
                    result.Add(ProductSorting.ProductListingSequenceNumberAscending);
                    result.Add(ProductSorting.ProductListingSequenceNumberDescending);
                }
                if (_customer.CheckExistAnyProductOnCustomerMinimumMustList())
                {
                    result.Add(ProductSorting.ProductPowerSequenceNumberAscending);
                    result.Add(ProductSorting.ProductPowerSequenceNumberDescending);
                }
            });
            return result;
        }
        /// <summary>
        /// Gets the compensated products for the compensation draft.
        /// </summary>
        /// <returns>Presenter for product collection</returns>
        public async Task<CompensatedProductListPresenter> GetAvailableCompensatedProductsAsync()
        {
            // The flag is reset and the old presenter disposed before anything else. If a later
            // step throws, AvailableCompensatedProducts is left null rather than pointing at a
            // disposed presenter.
            _isAnyFilterActive = false;
            DisposeAvailableCompensatedProducts();
            AvailableCompensatedProducts = null;
            var filterBuilder = new ProductCollectionFilterBuilder();
            if (!string.IsNullOrWhiteSpace(_fullText))
            {
                filterBuilder.FilterProductsUsingFulltext(_fullText);
                _isAnyFilterActive = true;
            }
            // Each filter writes its condition into the builder and reports whether it added one.
            // These awaits happen before scheduling, so the builder is complete when LoadItems
            // runs.
            if (_compensatedProductFilters != null)
                foreach (var filter in _compensatedProductFilters)
                {
                    if (await filter.SetFilter(filterBuilder))
                        _isAnyFilterActive = true;
                }
            await CustomTaskScheduler.Schedule(() =>
            {
                // LoadItems returns the ids of the products that pass the builder, in the current
                // sort order. The presenter gets both the whole collection and this filtered id
                // list.
                var allProducts = CompensationBlDraft.AvailableCompensatedProducts;
                var filteredProducts = new List<int>(allProducts.LoadItems(filterBuilder, _productSorting));

                List<int> failedCompensatedItemValidationIds = null;
                CompensatedProductValidationFilter validationFilter;
                // The validation filter does not narrow LoadItems. Instead it produces a separate
                // list of product ids whose items fail validation.
                if (_compensatedProductFilters != null)
                    validationFilter = _compensatedProductFilters.FirstOrDefault(x => x.Type == CompensatedProductFilterType.ValidationItem) as CompensatedProductValidationFilter;
                else
                    validationFilter = null;
                if (validationFilter != null)
                {
                    // A validation filter with no selected value does not mark the list as
                    // filtered.
                    if (validationFilter.Value != null)
                    {
                        var compensatedItems = CompensationBlDraft.CompensatedItems;
                        compensatedItems.LoadItems();

                        // All compensated items of the draft are loaded and classified, and the
                        // product ids of the items the filter keeps are de-duplicated, so a
                        // product with three failing items appears once. Budget problems count
                        // only if _compensationValidationResult already holds a validation.
                        failedCompensatedItemValidationIds = FilterCompensatedItems(compensatedItems)
                            .GroupBy(x => x.Product.ProductInternalId)
                            .Select(g => g.Key)
                            .ToList();

                        _isAnyFilterActive = true;
                    }
                }

                // failedCompensatedItemValidationIds stays null when no validation filter value is
                // set, which the presenter receives as such.
                AvailableCompensatedProducts = new CompensatedProductListPresenter(allProducts, _activity, this, _isAnyFilterActive, failedCompensatedItemValidationIds, filteredProducts);
            });

            return AvailableCompensatedProducts;
        }
        /// <summary>
        /// Update info about compensation items.
        /// </summary>
        public async Task<bool> HasAnyCompensationItemsAsync()
        {
            // Loads every compensation item and counts only positive quantities, so items stored
            // with quantity zero still give false.
            bool itemsExists = false;
            await CustomTaskScheduler.Schedule(() =>
            {
                var collection = CompensationBlDraft.CompensationItems;
                collection.LoadItems();
                itemsExists = collection.Any(x => x.Quantity > 0);
            });
            return itemsExists;
        }
        /// <summary>
        /// Update info about compensated items.
        /// </summary>
        public async Task<bool> HasAnyCompensatedItemsAsync()
        {
            // Same check for compensated items.
            bool itemsExists = false;
            await CustomTaskScheduler.Schedule(() =>
            {
                var collection = CompensationBlDraft.CompensatedItems;
                collection.LoadItems();
                itemsExists = collection.Any(x => x.Quantity > 0);
            });
            return itemsExists;
        }
        /// <summary>
        /// Gets the collection of the available filters for compensation products.
        /// </summary>
        /// <returns> all available products filters </returns>
        public async Task<CollectionPresenter<CompensationProductFilter>> GetAvailableCompensationProductFiltersAsync()
        {
            // Only the first call builds the list, and the validation filter is its only
            // candidate. Later calls wrap the same list in a new presenter.
            if (_availableCompensationProductFilters == null)
            {
                _availableCompensationProductFilters = new List<CompensationProductFilter>();

                await CustomTaskScheduler.Schedule(() =>
                {
                    AddValidationCompensationProductFilterIfPossible();
                });
            }
            return new CollectionPresenter<CompensationProductFilter>(_availableCompensationProductFilters);
        }
        /// <summary>
        /// Gets the compensation products for the compensation draft.
        /// </summary>
        /// <returns>Presenter for product collection</returns>
        public async Task<CompensationProductListPresenter> GetAvailableCompensationProductsAsync()
        {
            // Mirror of GetAvailableCompensatedProductsAsync for compensation products, using
            // _compensationProductFilters and the compensation-item validation path. It shares
            // _isAnyFilterActive with that method, so each call overwrites the value the other one
            // computed.
            _isAnyFilterActive = false;
            DisposeAvailableCompensationProducts();
            AvailableCompensationProducts = null;
            var filterBuilder = new ProductCollectionFilterBuilder();
            if (!string.IsNullOrWhiteSpace(_fullText))
            {
                filterBuilder.FilterProductsUsingFulltext(_fullText);
                _isAnyFilterActive = true;
            }
            if (_compensationProductFilters != null)
                foreach (var filter in _compensationProductFilters)
                {
                    if (await filter.SetFilter(filterBuilder))
                        _isAnyFilterActive = true;
                }
            await CustomTaskScheduler.Schedule(() =>
            {
                var allProducts = CompensationBlDraft.AvailableCompensationProducts;
                var filteredProducts = new List<int>(allProducts.LoadItems(filterBuilder, _productSorting));

                List<int> failedItemCompensationValidationIds = null;
                CompensationProductValidationFilter validationFilter;
                if (_compensationProductFilters != null)
                    validationFilter = _compensationProductFilters.FirstOrDefault(x => x.Type == CompensationProductFilterType.ValidationItem) as CompensationProductValidationFilter;
                else
                    validationFilter = null;
                if (validationFilter != null)
                {
                    if (validationFilter.Value != null)
                    {
                        var itemsWithValidationIssues = CompensationBlDraft.CompensationItems;
                        itemsWithValidationIssues.LoadItems();

                        // Product ids whose compensation items pass the selected validation
                        // filter, one entry per product.
                        failedItemCompensationValidationIds = FilterCompensationItems(itemsWithValidationIssues)
                            .GroupBy(x => x.Product.ProductInternalId)
                            .Select(g => g.Key)
                            .ToList();

                        _isAnyFilterActive = true;
                    }
                }

                AvailableCompensationProducts = new CompensationProductListPresenter(allProducts, _activity, this, _isAnyFilterActive, failedItemCompensationValidationIds, filteredProducts);
            });

            return AvailableCompensationProducts;
        }
        /// <summary>
        /// Gets the available Customers that can be used as Payer.
        /// </summary>
        /// <returns>Customer List</returns>
        public async Task<CustomerListPresenter> GetAvailablePayerPartnersAsync(string searchText)
        {
            // Same lookup and fallback as the bill-to method, for payer partners, with its own
            // cached flag.
            CustomerListPresenter customers = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                CustomerCollection customerCollection = null;
                var customerCollectionFilterBuilder = new CustomerCollectionFilterBuilder();
                var customerSorting = new CustomerSortingBuilder();
                customerSorting.AddSortingByName(Ixritec.BusinessLayer.Infrastructure.SortingDirection.Ascending);

                if (!_hasAnyRelatedPayer.HasValue || _hasAnyRelatedPayer.Value)
                {
                    customerCollection = _activity.CustomerActivityBl.Customer.GetSTData(_compensationDraft.BlCompensationDraft.SalesTeam).PayerPartners;
                    customerCollectionFilterBuilder = new CustomerCollectionFilterBuilder();

                    if (!string.IsNullOrWhiteSpace(searchText))
                        customerCollectionFilterBuilder.FilterCustomersUsingFulltext(searchText);

                    customerCollection.LoadItems(customerCollectionFilterBuilder, customerSorting);
                    
                    if (!_hasAnyRelatedPayer.HasValue)
                        _hasAnyRelatedPayer = (customerCollection.Count > 0);
                }

                if ((!_hasAnyRelatedPayer.Value))
                {
                    customerCollection = new CustomerCollection();
                    customerCollectionFilterBuilder = new CustomerCollectionFilterBuilder();
                    customerCollectionFilterBuilder.FilterCustomersForSalesTeams(new Ixritec.BusinessLayer.SalesTeams.SalesTeam[] { _compensationDraft.BlCompensationDraft.SalesTeam });

                    if (!string.IsNullOrWhiteSpace(searchText))
                        customerCollectionFilterBuilder.FilterCustomersUsingFulltext(searchText);

                    customerCollection.LoadItems(customerCollectionFilterBuilder, customerSorting);
                }

                customers = new CustomerListPresenter(customerCollection);
            });

            return customers;
        }
        /// <summary>
        /// Gets the available PaymentTerms.
        /// </summary>
        /// <returns>PaymentTerm List</returns>
        public async Task<CollectionPresenter<Ixritec.ApplicationLayer.PaymentTerms.PaymentTerm>> GetAvailablePaymentTermsAsync()
        {
            // Loads every payment term without a filter and wraps each business-layer term.
            List<Ixritec.ApplicationLayer.PaymentTerms.PaymentTerm> paymentTerms = new List<Ixritec.ApplicationLayer.PaymentTerms.PaymentTerm>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var paymentTermCollection = new PaymentTermCollection();
                paymentTermCollection.LoadItems();

                foreach (Ixritec.BusinessLayer.PaymentTerms.PaymentTerm paymentTermBl in paymentTermCollection)
                {
                    paymentTerms.Add(new Ixritec.ApplicationLayer.PaymentTerms.PaymentTerm(paymentTermBl));
                }
            });

            return new CollectionPresenter<Ixritec.ApplicationLayer.PaymentTerms.PaymentTerm>(paymentTerms);
        }
        /// <summary>
        /// Gets the available PrintTemplates of type Compensation Print Templlate that can be viewed on the device.
        /// </summary>
        /// <returns>List of available print templates</returns>
        public async Task<CollectionPresenter<PrintTemplates.CompensationPrintTemplate>> GetAvailablePrintTemplates()
        {
            List<PrintTemplates.CompensationPrintTemplate> printtemplates = new List<PrintTemplates.CompensationPrintTemplate>();
            // The filter is built before scheduling: compensation templates only, in the formats
            // the session supports.
            PrintTemplateCollectionFilterBuilder filter = new PrintTemplateCollectionFilterBuilder();
            filter.FilterCompensationPrintTemplates();
            filter.FilterSupportedPrintTemplateFormats(ApplicationSessionContext.Instance.SupportedPrintTemplateFormats);
            await CustomTaskScheduler.Schedule(() =>
            {
                var printTemplateCollection = new PrintTemplateCollection();
                printTemplateCollection.LoadItems(filter);

                foreach (BusinessLayer.PrintTemplates.PrintTemplate printTemplateBl in printTemplateCollection)
                {
                    // The cast to the business-layer compensation template depends on the filter
                    // above having excluded other template kinds.
                    printtemplates.Add(new ApplicationLayer.PrintTemplates.CompensationPrintTemplate((BusinessLayer.PrintTemplates.CompensationPrintTemplate)printTemplateBl));
                }
            });
            return new CollectionPresenter<PrintTemplates.CompensationPrintTemplate>(printtemplates);
        }
        /// <summary>
        /// Gets the available Customers that can be used as Ship To Party.
        /// </summary>
        /// <returns>Customer List</returns>
        public async Task<CustomerListPresenter> GetAvailableShipToPartnersAsync(string searchText)
        {
            // Same lookup and fallback as the bill-to method, for ship-to partners, with its own
            // cached flag.
            CustomerListPresenter customers = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                CustomerCollection customerCollection = null;
                var customerCollectionFilterBuilder = new CustomerCollectionFilterBuilder();
                var customerSorting = new CustomerSortingBuilder();
                customerSorting.AddSortingByName(Ixritec.BusinessLayer.Infrastructure.SortingDirection.Ascending);

                if (!_hasAnyRelatedShipTo.HasValue || _hasAnyRelatedShipTo.Value)
                {
                    customerCollection = _activity.CustomerActivityBl.Customer.GetSTData(_compensationDraft.BlCompensationDraft.SalesTeam).ShipToPartners;
                    customerCollectionFilterBuilder = new CustomerCollectionFilterBuilder();

                    if (!string.IsNullOrWhiteSpace(searchText))
                        customerCollectionFilterBuilder.FilterCustomersUsingFulltext(searchText);

                    customerCollection.LoadItems(customerCollectionFilterBuilder, customerSorting);

                    if (!_hasAnyRelatedShipTo.HasValue)
                        _hasAnyRelatedShipTo = (customerCollection.Count > 0);
                }

                if ((!_hasAnyRelatedShipTo.Value))
                {
                    customerCollection = new CustomerCollection();
                    customerCollectionFilterBuilder = new CustomerCollectionFilterBuilder();
                    customerCollectionFilterBuilder.FilterCustomersForSalesTeams(new Ixritec.BusinessLayer.SalesTeams.SalesTeam[] { _compensationDraft.BlCompensationDraft.SalesTeam });

                    if (!string.IsNullOrWhiteSpace(searchText))
                        customerCollectionFilterBuilder.FilterCustomersUsingFulltext(searchText);

                    customerCollection.LoadItems(customerCollectionFilterBuilder, customerSorting);
                }

                customers = new CustomerListPresenter(customerCollection);
            });

            return customers;
        }
        /// <summary>
        /// Gets the available Customers that can be used as Wholesaler.
        /// </summary>
        /// <returns>Customer List</returns>
        public async Task<CustomerListPresenter> GetAvailableWholesalersAsync(string searchText)
        {
            // Same pattern again for wholesalers, with its own cached flag.
            CustomerListPresenter customers = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                CustomerCollection customerCollection = null;
                var customerCollectionFilterBuilder = new CustomerCollectionFilterBuilder();
                var customerSorting = new CustomerSortingBuilder();
                customerSorting.AddSortingByName(Ixritec.BusinessLayer.Infrastructure.SortingDirection.Ascending);

                if (!_hasAnyRelatedWholesaler.HasValue || _hasAnyRelatedWholesaler.Value)
                {
                    customerCollection = _activity.CustomerActivityBl.Customer.GetSTData(_compensationDraft.BlCompensationDraft.SalesTeam).Wholesalers;
                    customerCollectionFilterBuilder = new CustomerCollectionFilterBuilder();

                    if (!string.IsNullOrWhiteSpace(searchText))
                        customerCollectionFilterBuilder.FilterCustomersUsingFulltext(searchText);

                    customerCollection.LoadItems(customerCollectionFilterBuilder, customerSorting);

                    if (!_hasAnyRelatedWholesaler.HasValue)
                        _hasAnyRelatedWholesaler = (customerCollection.Count > 0);
                }

                if ((!_hasAnyRelatedWholesaler.Value))
                {
                    customerCollection = new CustomerCollection();
                    customerCollectionFilterBuilder = new CustomerCollectionFilterBuilder();
                    customerCollectionFilterBuilder.FilterCustomersForSalesTeams(new Ixritec.BusinessLayer.SalesTeams.SalesTeam[] { _compensationDraft.BlCompensationDraft.SalesTeam });
                    // Unlike the other roles, the wholesaler fallback also limits the sales-team
                    // customers to those flagged as wholesalers.
                    customerCollectionFilterBuilder.FilterCustomersWhereCustomerIsWholesaler();

                    if (!string.IsNullOrWhiteSpace(searchText))
                        customerCollectionFilterBuilder.FilterCustomersUsingFulltext(searchText);

                    customerCollection.LoadItems(customerCollectionFilterBuilder, customerSorting);
                }

                customers = new CustomerListPresenter(customerCollection);
            });

            return customers;
        }
        /// <summary> Gets CodeListLabel 1. </summary>
        public override async Task<string> GetCodelist1LabelAsync()
        {
            // Labels come from static members of the business-layer draft type, so they are the
            // same for every draft. This also holds for the other codelist labels and for the
            // text, integer and decimal field labels.
            string value = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                value = Ixritec.BusinessLayer.Documents.Compensations.CompensationDraft.Codelist1Label;
            });
            return value;
        }
        /// <summary> Gets CodelistPossibleValues 1. </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetCodelist1PossibleValuesAsync()
        {
            // Only the reading of the possible values happens in the scheduler.
            // GetCodelistValuesAsync is awaited afterwards and builds the presenter. Codelists 2
            // to 6 repeat this pattern with their own slot.
            Ixritec.BusinessLayer.Codelists.CodelistItemCollection codeListValues = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                codeListValues = this.CompensationBlDraft.Codelist1PossibleValues;
            });
            return await codeListValues.GetCodelistValuesAsync();
        }
        /// <summary> Gets CodeListLabel 2. </summary>
        public override async Task<string> GetCodelist2LabelAsync()
        {
            string value = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                value = Ixritec.BusinessLayer.Documents.Compensations.CompensationDraft.Codelist2Label;
            });
            return value;
        }
        /// <summary> Gets CodelistPossibleValues 2. </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetCodelist2PossibleValuesAsync()
        {
            Ixritec.BusinessLayer.Codelists.CodelistItemCollection codeListValues = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                codeListValues = this.CompensationBlDraft.Codelist2PossibleValues;
            });
            return await codeListValues.GetCodelistValuesAsync();
        }
        /// <summary> Gets CodeListLabel 3. </summary>
        public override async Task<string> GetCodelist3LabelAsync()
        {
            string value = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                value = Ixritec.BusinessLayer.Documents.Compensations.CompensationDraft.Codelist3Label;
            });
            return value;
        }
        /// <summary> Gets CodelistPossibleValues 3. </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetCodelist3PossibleValuesAsync()
        {
            Ixritec.BusinessLayer.Codelists.CodelistItemCollection codeListValues = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                codeListValues = this.CompensationBlDraft.Codelist3PossibleValues;
            });
            return await codeListValues.GetCodelistValuesAsync();
        }
        /// <summary> Gets CodeListLabel 4. </summary>
        public override async Task<string> GetCodelist4LabelAsync()
        {
            string value = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                value = Ixritec.BusinessLayer.Documents.Compensations.CompensationDraft.Codelist4Label;
            });
            return value;
        }
        /// <summary> Gets CodelistPossibleValues 4. </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetCodelist4PossibleValuesAsync()
        {
            Ixritec.BusinessLayer.Codelists.CodelistItemCollection codeListValues = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                codeListValues = this.CompensationBlDraft.Codelist4PossibleValues;
            });
            return await codeListValues.GetCodelistValuesAsync();
        }
        /// <summary> Gets CodeListLabel 5. </summary>
        public override async Task<string> GetCodelist5LabelAsync()
        {
            string value = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                value = Ixritec.BusinessLayer.Documents.Compensations.CompensationDraft.Codelist5Label;
            });
            return value;
        }
        /// <summary> Gets CodelistPossibleValues 5. </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetCodelist5PossibleValuesAsync()
        {
            Ixritec.BusinessLayer.Codelists.CodelistItemCollection codeListValues = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                codeListValues = this.CompensationBlDraft.Codelist5PossibleValues;
            });
            return await codeListValues.GetCodelistValuesAsync();
        }
        /// <summary> Gets CodeListLabel 6. </summary>
        public override async Task<string> GetCodelist6LabelAsync()
        {
            string value = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                value = Ixritec.BusinessLayer.Documents.Compensations.CompensationDraft.Codelist6Label;
            });
            return value;
        }
        /// <summary> Gets CodelistPossibleValues 6. </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetCodelist6PossibleValuesAsync()
        {
            Ixritec.BusinessLayer.Codelists.CodelistItemCollection codeListValues = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                codeListValues = this.CompensationBlDraft.Codelist6PossibleValues;
            });
            return await codeListValues.GetCodelistValuesAsync();
        }
        /// <summary>
        /// Gets the compensated items of the compensation draft.
        /// </summary>
        /// <returns>Presenter for read only compensated items collection</returns>
        public async Task<ReadOnlyCompensatedItemCollectionPresenter> GetCompensatedItemsAsync()
        {
            // Returns an empty presenter with zero sums after a revert. Otherwise every stored
            // item is loaded, and only positive quantities are listed and summed. For example, an
            // item at 10.00 with VAT 2.00 and one at 5.00 with VAT null give 15.00 without VAT and
            // 17.00 with VAT, because missing VAT counts as zero.
            decimal sumTotalValue = 0m;
            decimal sumTotalValueWithoutVAT = 0m;

            var res = new List<ReadOnlyCompensatedItem>();

            if (!_isCanceled)
                await CustomTaskScheduler.Schedule(() =>
                {
                    var items = CompensationBlDraft.CompensatedItems;
                    items.LoadItems();

                    foreach (var item in items)
                    {
                        if (item.Quantity > 0m)
                        {
                            sumTotalValueWithoutVAT += item.ValueWithoutVAT;
                            sumTotalValue += item.ValueWithoutVAT + (item.VAT ?? 0);
                            res.Add(new ReadOnlyCompensatedItem(_blobUploader, item));
                        }
                    }
                });

            return new ReadOnlyCompensatedItemCollectionPresenter(res, sumTotalValue, sumTotalValueWithoutVAT);
        }
        /// <summary>
        /// Gets the compensation items of the compensation draft.
        /// </summary>
        /// <returns>Presenter for read only compensation items collection</returns>
        public async Task<ReadOnlyCompensationItemCollectionPresenter> GetCompensationItemsAsync()
        {
            // Same filtering and summing for compensation items; these read-only wrappers do not
            // receive the blob uploader.
            decimal sumTotalValue = 0m;
            decimal sumTotalValueWithoutVAT = 0m;

            var res = new List<ReadOnlyCompensationItem>();

            if (!_isCanceled)
                await CustomTaskScheduler.Schedule(() =>
                {
                    var items = CompensationBlDraft.CompensationItems;
                    items.LoadItems();

                    foreach (var item in items)
                    {
                        if (item.Quantity > 0m)
                        {
                            sumTotalValueWithoutVAT += item.ValueWithoutVAT;
                            sumTotalValue += item.ValueWithoutVAT + (item.VAT ?? 0);
                            res.Add(new ReadOnlyCompensationItem(item));
                        }
                    }
                });

            return new ReadOnlyCompensationItemCollectionPresenter(res, sumTotalValue, sumTotalValueWithoutVAT);
        }
        /// <summary> Gets the DecimalFieldLabel. </summary>
        public override async Task<string> GetDecimalFieldLabelAsync()
        {
            string decimalFieldLabel = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                decimalFieldLabel = Ixritec.BusinessLayer.Documents.Compensations.CompensationDraft.DecimalFieldLabel;
            });

            return decimalFieldLabel;
        }
        /// <summary>
        /// Gets an EditableCompensationDraftData object.
        /// </summary>
        /// <returns></returns>
        public async Task<EditableCompensationDraftData> GetEditableCompensationDraftData()
        {
            // Builds a snapshot for the header editor. Each business-layer partner, codelist value
            // and payment term is wrapped in its application-layer type, and a null stays null.
            // SetEditableCompensationDraftDataAsync later compares such a snapshot with the draft
            // field by field.
            EditableCompensationDraftData compensationDraftData = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                Ixritec.ApplicationLayer.Customers.Customer Wholesaler = null;
                if (this._compensationDraft.BlCompensationDraft.Wholesaler != null)
                    Wholesaler = new Ixritec.ApplicationLayer.Customers.Customer(this._compensationDraft.BlCompensationDraft.Wholesaler);

                Ixritec.ApplicationLayer.Customers.Customer billTo = null;
                if (this._compensationDraft.BlCompensationDraft.BillTo != null)
                    billTo = new Ixritec.ApplicationLayer.Customers.Customer(this._compensationDraft.BlCompensationDraft.BillTo);

                Ixritec.ApplicationLayer.Customers.Customer shipTo = null;
                if (this._compensationDraft.BlCompensationDraft.ShipTo != null)
                    shipTo = new Ixritec.ApplicationLayer.Customers.Customer(this._compensationDraft.BlCompensationDraft.ShipTo);

                Ixritec.ApplicationLayer.Customers.Customer payer = null;
                if (this._compensationDraft.BlCompensationDraft.Payer != null)
                    payer = new Ixritec.ApplicationLayer.Customers.Customer(this._compensationDraft.BlCompensationDraft.Payer);

                CodelistItem Codelist1Value = null;
                if (this._compensationDraft.BlCompensationDraft.Codelist1Value != null)
                    Codelist1Value = new CodelistItem(this._compensationDraft.BlCompensationDraft.Codelist1Value);

                CodelistItem Codelist2Value = null;
                if (this._compensationDraft.BlCompensationDraft.Codelist2Value != null)
                    Codelist2Value = new CodelistItem(this._compensationDraft.BlCompensationDraft.Codelist2Value);

                CodelistItem Codelist3Value = null;
                if (this._compensationDraft.BlCompensationDraft.Codelist3Value != null)
                    Codelist3Value = new CodelistItem(this._compensationDraft.BlCompensationDraft.Codelist3Value);

                CodelistItem Codelist4Value = null;
                if (this._compensationDraft.BlCompensationDraft.Codelist4Value != null)
                    Codelist4Value = new CodelistItem(this._compensationDraft.BlCompensationDraft.Codelist4Value);

                CodelistItem Codelist5Value = null;
                if (this._compensationDraft.BlCompensationDraft.Codelist5Value != null)
                    Codelist5Value = new CodelistItem(this._compensationDraft.BlCompensationDraft.Codelist5Value);

                CodelistItem Codelist6Value = null;
                if (this._compensationDraft.BlCompensationDraft.Codelist6Value != null)
                    Codelist6Value = new CodelistItem(this._compensationDraft.BlCompensationDraft.Codelist6Value);

                Ixritec.ApplicationLayer.PaymentTerms.PaymentTerm paymentTerm = null;
                if (this._compensationDraft.BlCompensationDraft.PaymentTerm != null)
                    paymentTerm = new Ixritec.ApplicationLayer.PaymentTerms.PaymentTerm(this._compensationDraft.BlCompensationDraft.PaymentTerm);

                // The blob uploader and the business-layer draft are passed along with the wrapped
                // references.
                compensationDraftData = new EditableCompensationDraftData(_blobUploader,
                                                                          this._compensationDraft.BlCompensationDraft,
                                                                          Wholesaler,
                                                                          billTo, shipTo,
                                                                          payer,
                                                                          Codelist1Value,
                                                                          Codelist2Value,
                                                                          Codelist3Value,
                                                                          Codelist4Value,
                                                                          Codelist5Value,
                                                                          Codelist6Value,
                                                                          paymentTerm);
            });

            return compensationDraftData;
        }
        /// <summary> Gets the IntegerFieldLabel. </summary>
        public override async Task<string> GetIntegerFieldLabelAsync()
        {
            string integerFieldLabel = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                integerFieldLabel = Ixritec.BusinessLayer.Documents.Compensations.CompensationDraft.IntegerFieldLabel;
            });

            return integerFieldLabel;
        }
        /// <summary> Gets the TextFieldLabel. </summary>
        public override async Task<string> GetTextFieldLabelAsync()
        {
            string textFieldLabel = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                textFieldLabel = Ixritec.BusinessLayer.Documents.Compensations.CompensationDraft.TextFieldLabel;
            });

            return textFieldLabel;
        }
        /// <summary> Gets the compensation Type. </summary>
        public override async Task<CompensationTypeSTData> GetTypeAsync()
        {
            // Returns null when the draft has no business-layer object. The type and the sales
            // team are each wrapped only when present.
            CompensationTypeSTData compensationTypeSTData = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (this._compensationDraft.BlCompensationDraft != null)
                {
                    var codelistItem = this._compensationDraft.BlCompensationDraft.Type != null ? new Ixritec.ApplicationLayer.Codelists.CodelistItem(this._compensationDraft.BlCompensationDraft.Type) : null;
                    var salesTeam = this._compensationDraft.BlCompensationDraft.SalesTeam != null ? new SalesTeam(this._compensationDraft.BlCompensationDraft.SalesTeam) : null;
                    compensationTypeSTData = new CompensationTypeSTData(codelistItem, salesTeam);
                }
            });

            return compensationTypeSTData;
        }
        /// <summary> Gets the User who created this compensation. </summary>
        public override async Task<User> GetUserAsync()
        {
            User user = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (this._compensationDraft.BlCompensationDraft.User != null)
                    user = new User(this._compensationDraft.BlCompensationDraft.User);
            });

            return user;
        }
        /// <summary> Gets the SalesTeam. </summary>
        public override async Task<SalesTeam> GetSalesTeamAsync()
        {
            SalesTeam salesTeam = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (this._compensationDraft.BlCompensationDraft.SalesTeam != null)
                    salesTeam = new SalesTeam(this._compensationDraft.BlCompensationDraft.SalesTeam);
            });

            return salesTeam;
        }
        /// <summary>
        /// Creates a file for printing that is based on the compensation draft and the print engine export format.
        /// </summary>
        /// <returns>A file for printing</returns>
        public async Task<PrintFile> PrintAsync(PrintTemplates.CompensationPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
        {
            BusinessLayer.Infrastructure.Printing.PrintFile renderedPrintFile = null;
            Exception exception = null;

            // Cannot await blocking methods on UI thread, see https://docs.microsoft.com/en-us/previous-versions/msp-n-p/dn385653(v%3dpandp.10)
            await CustomTaskScheduler.Schedule(() =>
            {
                // An exception thrown by Print is captured in a local and rethrown to the caller
                // after the scheduled action completes. A null print result gives a null
                // PrintFile.
                try
                {
                    renderedPrintFile = _compensationDraft.BlCompensationDraft.Print(printTemplate.BlCompensationPrintTemplate, (BusinessLayer.Infrastructure.Printing.PrintEngineExportType)printEngineExportType);
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
            });

            if (exception != null)
                throw exception;

            PrintFile printFile = null;
            if (renderedPrintFile != null)
                printFile = new PrintFile(renderedPrintFile);

            return printFile;
        }
        /// <summary>
        /// Reverts all changes.
        /// Corresponding document class must not be used any more after call of this method.
        /// </summary>
        public async Task RevertChangesAsync()
        {
            // The revert callback runs first; then the editable wrappers are disposed and the
            // cancel flag is set, all in one scheduled action. After this the item methods stop
            // touching the business-layer collections.
            await CustomTaskScheduler.Schedule(() =>
            {
                _revertChangesCompensationDraft();
                RemoveEditableCompensatedItems();
                RemoveEditableCompensationItems();
                _isCanceled = true;
            });
        }
        /// <summary>
        /// Saves the compensation as a draft.
        /// </summary>
        public async Task SaveAsDraftAsync()
        {
            // The business-layer save completes before blobs are synchronized. The draft callback
            // runs last, and only for a new draft that was given a callback.
            await CustomTaskScheduler.Schedule(() =>
            {
                CompensationBlDraft.SaveAsDraft();
            });

            await _blobUploader.BackgroundSynchronizationAsync();

            if (_newDraft && _saveDraftExecuted != null)
                await _saveDraftExecuted(_compensationDraft);
        }
        /// <summary>
        /// Saves the compensation as a final.
        /// </summary>
        /// <returns>Final compensation document</returns>
        public async Task<FinalCompensation> SaveAsFinalAsync()
        {
            // The business-layer save returns the final document, which is wrapped here. After
            // blob synchronization, an existing draft is first reported for deletion with false,
            // and then the final-save callback receives both documents. A new draft skips the
            // deletion callback.
            FinalCompensation finalCompensation = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                var resultFinalCompensation = CompensationBlDraft.SaveAsFinal();
                finalCompensation = new FinalCompensation(resultFinalCompensation);
            });

            await _blobUploader.BackgroundSynchronizationAsync();

            if (!_newDraft && _deleteDraftExecuted != null)
                await _deleteDraftExecuted(_compensationDraft, false);

            if (_saveFinalExecuted != null)
                await _saveFinalExecuted(finalCompensation, _compensationDraft);

            return finalCompensation;
        }
        /// <summary>
        /// Sets the products filters for compensated items that will be used for filtering the products in next GetXXX method.
        /// </summary>
        /// <param name="compensatedProductFilters">list of filters which will be used for filtering</param>
        public void SetCompensatedProductsFilters(IEnumerable<CompensatedProductFilter> compensatedProductFilters)
        {
            // Only the reference is stored. It is enumerated on the next
            // GetAvailableCompensatedProductsAsync and again when validation filtering runs; null
            // means no filters.
            _compensatedProductFilters = compensatedProductFilters;
        }
        /// <summary>
        /// Sets the products filters for compensation products that will be used for filtering the products in next GetXXX method.
        /// </summary>
        /// <param name="compensationProductFilters">list of filters which will be used for filtering</param>
        public void SetCompensationProductsFilters(IEnumerable<CompensationProductFilter> compensationProductFilters)
        {
            // Same as above for compensation products; the sequence is read on the next
            // GetAvailableCompensationProductsAsync and during compensation validation filtering.
            _compensationProductFilters = compensationProductFilters;
        }
        /// <summary>
        /// Sets an EditableCompensationDraftData object.
        /// </summary>
        public async Task SetEditableCompensationDraftDataAsync(EditableCompensationDraftData editableCompensationDraftData)
        {
            // Each header field is written only when ValueComparer reports a difference between
            // the draft and the snapshot. Writes map application-layer wrappers back to their
            // business-layer objects, and null clears the field. Only wholesaler and delivery-date
            // changes are tracked, because they trigger the item reset after the scheduled block.
            var isWholesalerChanged = false;
            var deliveryDateHasChanged = false;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (!_valueComparer.Equals(_compensationDraft.BlCompensationDraft.Wholesaler, editableCompensationDraftData.Wholesaler))
                {
                    _compensationDraft.BlCompensationDraft.Wholesaler = editableCompensationDraftData.Wholesaler != null ?
                        editableCompensationDraftData.Wholesaler.BlCustomer : null;
                    isWholesalerChanged = true;
                }

                if (!_valueComparer.Equals(_compensationDraft.BlCompensationDraft.BillTo, editableCompensationDraftData.BillTo))
                {
                    _compensationDraft.BlCompensationDraft.BillTo = editableCompensationDraftData.BillTo != null ?
                         editableCompensationDraftData.BillTo.BlCustomer : null;
                }

                if (!_valueComparer.Equals(_compensationDraft.BlCompensationDraft.ShipTo, editableCompensationDraftData.ShipTo))
                {
                    _compensationDraft.BlCompensationDraft.ShipTo = editableCompensationDraftData.ShipTo != null ?
                         editableCompensationDraftData.ShipTo.BlCustomer : null;
                }

                if (!_valueComparer.Equals(_compensationDraft.BlCompensationDraft.Payer, editableCompensationDraftData.Payer))
                {
                    _compensationDraft.BlCompensationDraft.Payer = editableCompensationDraftData.Payer != null ?
                        editableCompensationDraftData.Payer.BlCustomer : null;
                }

                // The delivery date is one of the two fields whose change resets all item wrappers
                // below.
                if (!_valueComparer.Equals(_compensationDraft.BlCompensationDraft.DeliveryDate, editableCompensationDraftData.DeliveryDate))
                {
                    _compensationDraft.BlCompensationDraft.DeliveryDate = editableCompensationDraftData.DeliveryDate;
                    deliveryDateHasChanged = true;
                }

                if (!_valueComparer.Equals(_compensationDraft.BlCompensationDraft.Codelist1Value, editableCompensationDraftData.Codelist1Value))
                {
                    _compensationDraft.BlCompensationDraft.Codelist1Value = editableCompensationDraftData.Codelist1Value != null ?
                        editableCompensationDraftData.Codelist1Value.BlCodelistItem : null;
                }

                if (!_valueComparer.Equals(_compensationDraft.BlCompensationDraft.Codelist2Value, editableCompensationDraftData.Codelist2Value))
                {
                    _compensationDraft.BlCompensationDraft.Codelist2Value = editableCompensationDraftData.Codelist2Value != null ?
                        editableCompensationDraftData.Codelist2Value.BlCodelistItem : null;
                }

                if (!_valueComparer.Equals(_compensationDraft.BlCompensationDraft.Codelist3Value, editableCompensationDraftData.Codelist3Value))
                {
                    _compensationDraft.BlCompensationDraft.Codelist3Value = editableCompensationDraftData.Codelist3Value != null ?
                        editableCompensationDraftData.Codelist3Value.BlCodelistItem : null;
                }

                if (!_valueComparer.Equals(_compensationDraft.BlCompensationDraft.Codelist4Value, editableCompensationDraftData.Codelist4Value))
                {
                    _compensationDraft.BlCompensationDraft.Codelist4Value = editableCompensationDraftData.Codelist4Value != null ?
                        editableCompensationDraftData.Codelist4Value.BlCodelistItem : null;
                }

                if (!_valueComparer.Equals(_compensationDraft.BlCompensationDraft.Codelist5Value, editableCompensationDraftData.Codelist5Value))
                {
                    _compensationDraft.BlCompensationDraft.Codelist5Value = editableCompensationDraftData.Codelist5Value != null ?
                        editableCompensationDraftData.Codelist5Value.BlCodelistItem : null;
                }

                if (!_valueComparer.Equals(_compensationDraft.BlCompensationDraft.Codelist6Value, editableCompensationDraftData.Codelist6Value))
                {
                    _compensationDraft.BlCompensationDraft.Codelist6Value = editableCompensationDraftData.Codelist6Value != null ?
                        editableCompensationDraftData.Codelist6Value.BlCodelistItem : null;
                }

                if (!_valueComparer.Equals(_compensationDraft.BlCompensationDraft.PaymentTerm, editableCompensationDraftData.PaymentTerm))
                {
                    _compensationDraft.BlCompensationDraft.PaymentTerm = editableCompensationDraftData.PaymentTerm != null ?
                        editableCompensationDraftData.PaymentTerm.BlPaymentTerm : null;
                }

                if (!_valueComparer.Equals(_compensationDraft.BlCompensationDraft.DeliveryDate, editableCompensationDraftData.DeliveryDate))
                {
                    _compensationDraft.BlCompensationDraft.DeliveryDate = editableCompensationDraftData.DeliveryDate;
                }

                if (!_valueComparer.Equals(_compensationDraft.BlCompensationDraft.DeliveryNote, editableCompensationDraftData.DeliveryRemark))
                {
                    _compensationDraft.BlCompensationDraft.DeliveryNote = editableCompensationDraftData.DeliveryRemark;
                }

                if (!_valueComparer.Equals(_compensationDraft.BlCompensationDraft.CompensationPONumber, editableCompensationDraftData.CompensationPONumber))
                {
                    _compensationDraft.BlCompensationDraft.CompensationPONumber = editableCompensationDraftData.CompensationPONumber;
                }

                // The snapshot's generic text, integer and decimal fields are stored in TReserved,
                // LReserved and NReserved.
                if (!_valueComparer.Equals(_compensationDraft.BlCompensationDraft.TReserved, editableCompensationDraftData.TextField))
                {
                    _compensationDraft.BlCompensationDraft.TReserved = editableCompensationDraftData.TextField;
                }

                if (!_valueComparer.Equals(_compensationDraft.BlCompensationDraft.LReserved, editableCompensationDraftData.IntegerField))
                {
                    _compensationDraft.BlCompensationDraft.LReserved = editableCompensationDraftData.IntegerField;
                }

                if (!_valueComparer.Equals(_compensationDraft.BlCompensationDraft.NReserved, editableCompensationDraftData.DecimalField))
                {
                    _compensationDraft.BlCompensationDraft.NReserved = editableCompensationDraftData.DecimalField;
                }

                if (!_valueComparer.Equals(_compensationDraft.BlCompensationDraft.Note, editableCompensationDraftData.Note))
                {
                    _compensationDraft.BlCompensationDraft.Note = editableCompensationDraftData.Note;
                }

                // The snapshot's PhotoFileName is stored as PhotoName.
                if (!_valueComparer.Equals(_compensationDraft.BlCompensationDraft.PhotoName, editableCompensationDraftData.PhotoFileName))
                {
                    _compensationDraft.BlCompensationDraft.PhotoName = editableCompensationDraftData.PhotoFileName;
                }

                // After all writes, the draft is revalidated, which raises the status and failure
                // events when needed. Then every loaded item wrapper refreshes its own status.
                RefreshValidationStatus();
                OnRefreshItemsValidationStatus();
            });

            // On a wholesaler or delivery-date change, every item wrapper is disposed and the
            // loaded lists are cleared. The next access rebuilds wrappers from the business layer
            // and looks up base prices again. The product presenters are told to update, and
            // TotalValuesChanged is raised. This part runs after the scheduled block.
            if (isWholesalerChanged || deliveryDateHasChanged)
            {
                RemoveEditableCompensatedItems();
                RemoveEditableCompensationItems();
                UpdateProducts();
                OnRaiseTotalValuesChangedEvent();
            }
        }
        /// <summary>
        /// Sets the products full text filter that will be used for filtering the products in next GetXXX method.
        /// </summary>
        /// <param name="fullText">free text based on which the products will be filtered</param>
        public void SetProductsFullTextFilter(string fullText)
        {
            // Stored only; it applies on the next load of either product list.
            _fullText = fullText;
        }
        /// <summary>
        /// Sets the products sorting that will be used for sorting the products in next GetXXX method.
        /// </summary>
        /// <param name="productSorting">set of criteria based on which the products will be sorted</param>
        public void SetProductsSorting(ProductSorting productSorting)
        {
            // A value that GetSortingBuilder does not handle gives an empty builder, so the next
            // load uses no explicit sort.
            _productSorting = GetSortingBuilder(productSorting);
        }
        /// <summary>
        /// Gets the information if the signature is mandatory or not based on whether draft contains items with signature required flag.
        /// </summary>
        /// <returns true if it is mandatory; otherwise false</returns>
        public async Task<bool> GetIsSignatureMandatoryAsync()
        {
            bool result = false;
            await CustomTaskScheduler.Schedule(() =>
            {
                result = _compensationDraft.BlCompensationDraft.IsSignatureMandatory;
            });
            return result;
        }
        
        /// <summary>
        /// Sets a new signature.
        /// </summary>
        /// <param name="signature">The new signature.</param>
        public async Task SetSignatureAsync(byte[] signature)
        {
            // A new signature can change validation, so the draft is revalidated and each loaded
            // item refreshed in the same scheduled action.
            await CustomTaskScheduler.Schedule(() =>
            {
                CompensationBlDraft.Signature = signature;
                RefreshValidationStatus();
                OnRefreshItemsValidationStatus();
            });
        }
        /// <summary>
        /// Gets product validation status.
        /// </summary>
        /// <returns>Product validation status</returns>
        public async Task<ValidationStatus> GetValidationStatusAsync()
        {
            // Stores the fresh validation in _compensationValidationResult without raising any
            // event. A later RefreshValidationStatus then compares against this result rather than
            // the earlier one.
            await CustomTaskScheduler.Schedule(() =>
            {
                _compensationValidationResult = _compensationDraft.BlCompensationDraft.Validate(false);
            });

            return ValidationResultToValidationStatus(_compensationValidationResult);
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Returns null after a revert. reason is dereferenced directly, so it must not be null
        /// here, unlike in the compensation counterpart. The product's stored items are wrapped
        /// first; then the new business-layer item is added, priced with the business-layer draft's
        /// base price and registered. It starts with no overspent-budget result.
        /// </summary>
        internal async Task<EditableCompensatedItem> CreateNewEditableCompensatedItemAsync(CodelistItem reason, Product product)
        {
            EditableCompensatedItem editableCompensatedItem = null;

            if (!_isCanceled)
            {
                // The collection reference is taken before scheduling; the add itself happens
                // inside the scheduled action.
                var editableCompensatedItemCollection = CompensationBlDraft.CompensatedItems;
                await CustomTaskScheduler.Schedule(() =>
                {
                    InitEditableCompensatedItemsIfNeeded(product);

                    var editableCompensatedItemBl = editableCompensatedItemCollection.AddCompensatedItem(product, reason.BlCodelistItem);
                    var basePrice = CompensationBlDraft.GetBasePrice(product);
                    // The three callbacks let the wrapper report total changes, ask for a full
                    // revalidation plus its own budget status, or ask for its budget status alone.
                    editableCompensatedItem = new EditableCompensatedItem(_blobUploader, editableCompensatedItemBl, null, OnRaiseTotalValuesChangedEvent, RefreshValidationAndCompensatedItemBudgetValidationStatus, RefreshCompensatedItemBudgetValidationStatus, basePrice);
                    AddActualCompensatedItem(editableCompensatedItem);
                });
            }
            return editableCompensatedItem;
        }
        /// <summary>
        /// The package comes from the configuration or from the product's first package, and it is
        /// resolved before the revert check. reason may be null here and is passed on as null.
        /// </summary>
        internal async Task<EditableCompensationItem> CreateNewEditableCompensationItemAsync(CodelistItem reason, Product product)
        {
            var package = await GetDefaultPackageUnitBlAsync(product);
            EditableCompensationItem editableCompensationItem = null;

            if (!_isCanceled)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    InitEditableCompensationItemsIfNeeded(product);

                    var compensationItemBl = _compensationDraft.BlCompensationDraft.CompensationItems.AddCompensationItem(product, reason?.BlCodelistItem, package);
                    editableCompensationItem = new EditableCompensationItem(compensationItemBl, null, OnRaiseTotalValuesChangedEvent, RefreshValidationAndCompensationItemBudgetValidationStatus, RefreshCompensationItemBudgetValidationStatus);
                    AddActualCompensationItem(editableCompensationItem);
                });
            }
            return editableCompensationItem;
        }
        /// <summary>
        /// Makes sure the product's stored items are wrapped, then returns every registered wrapper
        /// for that product id, including ones created in this session. The list is new, but the
        /// wrappers stay owned by the draft.
        /// </summary>
        internal async Task<List<EditableCompensatedItem>> GetActualCompensatedItemsForProductAsync(Product product)
        {
            var compensatedItems = new List<EditableCompensatedItem>();

            await CustomTaskScheduler.Schedule(() =>
            {
                InitEditableCompensatedItemsIfNeeded(product);

                // Matching uses the product id of each wrapper's business-layer item.
                foreach (var item in _actualCompensatedItems.Values.Where(x => x.BlEditableCompensatedItem.Product.ProductInternalId == product.ProductInternalId))
                {
                    compensatedItems.Add(item);
                }
            });

            return compensatedItems;
        }
        internal async Task<List<EditableCompensationItem>> GetActualCompensationItemsForProductAsync(Product product)
        {
            var compensationItems = new List<EditableCompensationItem>();

            await CustomTaskScheduler.Schedule(() =>
            {
                InitEditableCompensationItemsIfNeeded(product);

                foreach (var item in _actualCompensationItems.Values.Where(x => x.BlEditableCompensationItem.Product.ProductInternalId == product.ProductInternalId))
                {
                    compensationItems.Add(item);
                }
            });

            return compensationItems;
        }
        /// <summary>
        /// Returns 0 when there is no draft wrapper. This path prices through the application-layer
        /// draft, whereas item creation and lazy loading call GetBasePrice on the business-layer
        /// draft.
        /// </summary>
        internal async Task<decimal> GetBasePrice(Product product)
        {
            decimal basePrice = 0m;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_compensationDraft != null)
                    basePrice = _compensationDraft.GetBasePrice(product);
            });

            return basePrice;
        }
        /// <summary>
        /// Has no effect after a revert. The business-layer item is removed first; then the wrapper
        /// is disposed, and its registry entry, found by item id, is disposed and dropped.
        /// </summary>
        internal async Task RemoveEditableCompensatedItemAsync(EditableCompensatedItem editableCompensatedItem)
        {
            if (!_isCanceled)
            {
                var editableCompensatedItemCollection = CompensationBlDraft.CompensatedItems;
                await CustomTaskScheduler.Schedule(() =>
                {
                    editableCompensatedItemCollection.RemoveCompensatedItem(editableCompensatedItem.BlEditableCompensatedItem);
                    editableCompensatedItem.Dispose();
                    RemoveActualCompensatedItem(editableCompensatedItem);
                });
            }
        }
        internal async Task RemoveEditableCompensationItemAsync(EditableCompensationItem editableCompensationItem)
        {
            if (!_isCanceled)
            {
                var editableCompensationItemCollection = _compensationDraft.BlCompensationDraft.CompensationItems;
                await CustomTaskScheduler.Schedule(() =>
                {
                    editableCompensationItemCollection.RemoveCompensationItem(editableCompensationItem.BlEditableCompensationItem);
                    editableCompensationItem.Dispose();
                    RemoveActualCompensationItem(editableCompensationItem);
                });
            }
        }
        #endregion

        #region Private Members
        #region Actual Items
        /// <summary>
        /// Adds or replaces the wrapper under its business-layer item id, so each id maps to at
        /// most one wrapper.
        /// </summary>
        private void AddActualCompensatedItem(EditableCompensatedItem editableCompensatedItem)
        {
            var key = editableCompensatedItem.BlEditableCompensatedItem.CompensatedItemInternalId;
            if (_actualCompensatedItems.ContainsKey(key))
                _actualCompensatedItems[key] = editableCompensatedItem;
            else
                _actualCompensatedItems.Add(key, editableCompensatedItem);
        }
        private void AddActualCompensationItem(EditableCompensationItem editableCompensationItem)
        {
            var key = editableCompensationItem.BlEditableCompensationItem.CompensationItemInternalId;
            if (_actualCompensationItems.ContainsKey(key))
                _actualCompensationItems[key] = editableCompensationItem;
            else
                _actualCompensationItems.Add(key, editableCompensationItem);
        }
        /// <summary>
        /// An id that is not registered is ignored.
        /// </summary>
        private void RemoveActualCompensatedItem(EditableCompensatedItem editableCompensatedItem)
        {
            var key = editableCompensatedItem.BlEditableCompensatedItem.CompensatedItemInternalId;
            if (_actualCompensatedItems.ContainsKey(key))
            {
                _actualCompensatedItems[key].Dispose();
                _actualCompensatedItems.Remove(key);
            }
        }
        private void RemoveActualCompensationItem(EditableCompensationItem editableCompensationItem)
        {
            var key = editableCompensationItem.BlEditableCompensationItem.CompensationItemInternalId;
            if (_actualCompensationItems.ContainsKey(key))
            {
                _actualCompensationItems[key].Dispose();
                _actualCompensationItems.Remove(key);
            }
        }
        /// <summary>
        /// Disposes every compensated wrapper, then empties both the registry and the
        /// loaded-product list, so InitEditableCompensatedItemsIfNeeded reloads each product on its
        /// next access.
        /// </summary>
        private void RemoveEditableCompensatedItems()
        {
            if (_actualCompensatedItems != null)
            {
                foreach (var item in _actualCompensatedItems.Values)
                {
                    item.Dispose();
                }
                _actualCompensatedItems.Clear();
                _compensatedProductLoaded.Clear();
            }
        }
        /// <summary>
        /// Same reset for compensation wrappers and their loaded-product list.
        /// </summary>
        private void RemoveEditableCompensationItems()
        {
            if (_actualCompensationItems != null)
            {
                foreach (var item in _actualCompensationItems.Values)
                {
                    item.Dispose();
                }
                _actualCompensationItems.Clear();
                _compensationProductLoaded.Clear();
            }
        }

        // searching in actual items and initialize them when needed
        private void InitEditableCompensatedItemsIfNeeded(Product product)
        {
            // Does nothing after a revert or when the product is already loaded. The product id is
            // recorded before loading, and the product's stored items are loaded through a product
            // filter. If no overspent-budget map exists yet, one full Validate(false) builds it.
            // Each item becomes a wrapper with its base price and the budget result stored under
            // its budget's key, or null when it has no budget or the budget is not overspent.
            if (!_isCanceled)
                if (!_compensatedProductLoaded.Contains(product.ProductInternalId))
                {
                    _compensatedProductLoaded.Add(product.ProductInternalId);

                    var items = CompensationBlDraft.CompensatedItems;
                    var filterBuilder = new EditableCompensatedItemCollectionFilterBuilder();
                    filterBuilder.FilterCompensatedItemsForProduct(product);
                    items.LoadItems(filterBuilder);

                    if (!_isOverspentBudgetIdsInitialized)
                    {
                        var compensationValidation = _compensationDraft.BlCompensationDraft.Validate(false);
                        _overspentBudgetIds = GetOverspentBudgetIds(compensationValidation);
                    }

                    foreach (var itemBl in items)
                    {
                        var basePrice = CompensationBlDraft.GetBasePrice(itemBl.Product);
                        var overspentBudgetIdsKey = (itemBl.Budget != null && _overspentBudgetIds.ContainsKey(GetKey(itemBl.Budget))) ? _overspentBudgetIds[GetKey(itemBl.Budget)] : null;
                        var item = new EditableCompensatedItem(_blobUploader, itemBl, overspentBudgetIdsKey, OnRaiseTotalValuesChangedEvent, RefreshValidationAndCompensatedItemBudgetValidationStatus, RefreshCompensatedItemBudgetValidationStatus, basePrice);
                        AddActualCompensatedItem(item);
                    }
                }
        }
        private void InitEditableCompensationItemsIfNeeded(Product product)
        {
            // Same steps as the compensated version, except that the overspent-budget map is built
            // before the items are loaded, and the wrappers get no base price or blob uploader.
            if (!_isCanceled)
                if (!_compensationProductLoaded.Contains(product.ProductInternalId))
                {
                    _compensationProductLoaded.Add(product.ProductInternalId);

                    var items = CompensationBlDraft.CompensationItems;
                    var filterBuilder = new EditableCompensationItemCollectionFilterBuilder();

                    if (!_isOverspentBudgetIdsInitialized)
                    {
                        var compensationValidation = _compensationDraft.BlCompensationDraft.Validate(false);
                        _overspentBudgetIds = GetOverspentBudgetIds(compensationValidation);
                    }

                    filterBuilder.FilterCompensationItemsForProduct(product);
                    items.LoadItems(filterBuilder);

                    foreach (var itemBl in items)
                    {
                        var overspentBudgetIdsKey = (itemBl.Budget != null && _overspentBudgetIds.ContainsKey(GetKey(itemBl.Budget))) ? _overspentBudgetIds[GetKey(itemBl.Budget)] : null;
                        var item = new EditableCompensationItem(itemBl, overspentBudgetIdsKey, OnRaiseTotalValuesChangedEvent, RefreshValidationAndCompensationItemBudgetValidationStatus, RefreshCompensationItemBudgetValidationStatus);
                        AddActualCompensationItem(item);
                    }
                }
        }
        #endregion

        /// <summary>
        /// The validation filter is the only candidate, and it is added only when it reports
        /// available items.
        /// </summary>
        private void AddValidationCompensationProductFilterIfPossible()
        {
            var filter = new CompensationProductValidationFilter();
            if (filter.HasAvailableItems)
                _availableCompensationProductFilters.Add(filter);
        }

        /// <summary>
        /// The key is BudgetInternalId, a dot and the territory's internal id; e.g. budget 12 in
        /// territory 3 gives "12.3", so the same budget in two territories gets two keys. A null
        /// budget gives a null key, which matches no entry in the key lookups.
        /// </summary>
        private string GetKey(Ixritec.BusinessLayer.Budgets.Budget budget)
        {
            string key = null;
            if (budget != null)
                key = String.Format("{0}.{1}", budget.BudgetInternalId, budget.Territory.TerritoryInternalId);

            return key;
        }

        /// <summary>
        /// Two steps: every item is sorted into error and warning id lists, then the current
        /// compensated validation filter decides which items to keep. FilterCompensationItems below
        /// does the same for compensation items.
        /// </summary>
        private IEnumerable<Ixritec.BusinessLayer.Documents.Compensations.EditableCompensatedItem> FilterCompensatedItems(IEnumerable<Ixritec.BusinessLayer.Documents.Compensations.EditableCompensatedItem> compensatedItemsCollection)
        {
            var compensatedItems = new List<Ixritec.BusinessLayer.Documents.Compensations.EditableCompensatedItem>();
            var compensatedItemsWithErrors = new List<int>();
            var compensatedItemsWithWarnings = new List<int>();

            GetFailedCompensatedItemValidations(compensatedItemsCollection, compensatedItems, compensatedItemsWithErrors, compensatedItemsWithWarnings);
            compensatedItems = GetFilterCompensatedItems(compensatedItems, compensatedItemsWithErrors, compensatedItemsWithWarnings);

            return compensatedItems;
        }
        private IEnumerable<Ixritec.BusinessLayer.Documents.Compensations.EditableCompensationItem> FilterCompensationItems(IEnumerable<Ixritec.BusinessLayer.Documents.Compensations.EditableCompensationItem> compensationItemsCollection)
        {
            var compensationItems = new List<Ixritec.BusinessLayer.Documents.Compensations.EditableCompensationItem>();
            var compensationItemsWithErrors = new List<int>();
            var compensationItemsWithWarnings = new List<int>();

            GetFailedCompensationItemValidations(compensationItemsCollection, compensationItems, compensationItemsWithErrors, compensationItemsWithWarnings);
            compensationItems = GetFilterCompensationItems(compensationItems, compensationItemsWithErrors, compensationItemsWithWarnings);

            return compensationItems;
        }

        private EditableCompensationDraftConfiguration GetEditableCompensationDraftConfiguration()
        {
            if (_editableCompensationDraftConfiguration == null)
                _editableCompensationDraftConfiguration = new EditableCompensationDraftConfiguration(this, _customer, _salesTeam);

            return _editableCompensationDraftConfiguration;
        }

        /// <summary>
        /// Tells the existing product presenters to update their products; presenters that have not
        /// been created yet are skipped.
        /// </summary>
        private void UpdateProducts()
        {
            if (AvailableCompensatedProducts != null)
                AvailableCompensatedProducts.UpdateProductsAfterWholesalerChangedUnHookEvents();

            if (AvailableCompensationProducts != null)
                AvailableCompensationProducts.UpdateProductsAfterWholesalerChangedUnHookEvents();
        }

        private void DisposeAvailableCompensationProducts()
        {
            if (AvailableCompensationProducts != null)
                AvailableCompensationProducts.Dispose();
        }
        private void DisposeAvailableCompensatedProducts()
        {
            if (AvailableCompensatedProducts != null)
                AvailableCompensatedProducts.Dispose();
        }
        /// <summary>
        /// Every sort other than by id or plain name adds product name ascending as a tie-breaker.
        /// Listing and power sortings rank products by the customer's listing or minimum-must-list
        /// sequence for the editor's sales team.
        /// </summary>
        private ProductSortingBuilder GetSortingBuilder(ProductSorting sorting)
        {
            var builder = new ProductSortingBuilder();
            switch (sorting)
            {
                case ProductSorting.ProductIdAscending:
                    builder.AddSortingByProductId(Ixritec.BusinessLayer.Infrastructure.SortingDirection.Ascending);
                    break;
                case ProductSorting.ProductIdDescending:
                    builder.AddSortingByProductId(Ixritec.BusinessLayer.Infrastructure.SortingDirection.Descending);
                    break;
                case ProductSorting.ProductNameAscending:
                    builder.AddSortingByProductName(Ixritec.BusinessLayer.Infrastructure.SortingDirection.Ascending);
                    break;
                case ProductSorting.ProductNameDescending:
                    builder.AddSortingByProductName(Ixritec.BusinessLayer.Infrastructure.SortingDirection.Descending);
                    break;
                case ProductSorting.ProductSequenceNumberAscending:
                    builder.AddSortingByProductSequenceNumber(Ixritec.BusinessLayer.Infrastructure.SortingDirection.Ascending);
                    builder.AddSortingByProductName(Ixritec.BusinessLayer.Infrastructure.SortingDirection.Ascending);
                    break;
                case ProductSorting.ProductSequenceNumberDescending:
                    builder.AddSortingByProductSequenceNumber(Ixritec.BusinessLayer.Infrastructure.SortingDirection.Descending);
                    builder.AddSortingByProductName(Ixritec.BusinessLayer.Infrastructure.SortingDirection.Ascending);
                    break;
                case ProductSorting.ProductListingSequenceNumberAscending:
                    builder.AddSortingByProductListingSequenceNumber(_customer, new Ixritec.BusinessLayer.SalesTeams.SalesTeam[] { _salesTeam }, Ixritec.BusinessLayer.Infrastructure.SortingDirection.Ascending);
                    builder.AddSortingByProductName(Ixritec.BusinessLayer.Infrastructure.SortingDirection.Ascending);
                    break;
                case ProductSorting.ProductListingSequenceNumberDescending:
                    builder.AddSortingByProductListingSequenceNumber(_customer, new Ixritec.BusinessLayer.SalesTeams.SalesTeam[] { _salesTeam }, Ixritec.BusinessLayer.Infrastructure.SortingDirection.Descending);
                    builder.AddSortingByProductName(Ixritec.BusinessLayer.Infrastructure.SortingDirection.Ascending);
                    break;
                case ProductSorting.ProductPowerSequenceNumberAscending:
                    builder.AddSortingByProductMinimumMustListSequenceNumber(_customer, new Ixritec.BusinessLayer.SalesTeams.SalesTeam[] { _salesTeam }, Ixritec.BusinessLayer.Infrastructure.SortingDirection.Ascending);
                    builder.AddSortingByProductName(Ixritec.BusinessLayer.Infrastructure.SortingDirection.Ascending);
                    break;
                case ProductSorting.ProductPowerSequenceNumberDescending:
                    builder.AddSortingByProductMinimumMustListSequenceNumber(_customer, new Ixritec.BusinessLayer.SalesTeams.SalesTeam[] { _salesTeam }, Ixritec.BusinessLayer.Infrastructure.SortingDirection.Descending);
                    builder.AddSortingByProductName(Ixritec.BusinessLayer.Infrastructure.SortingDirection.Ascending);
                    break;
            }
            return builder;
        }
        /// <summary>
        /// The configuration's unit of measurement takes precedence. Otherwise all packages of the
        /// product are loaded and the first one is used; null is returned when the product has
        /// none.
        /// </summary>
        private async Task<ProductPackage> GetDefaultPackageUnitBlAsync(Product product)
        {
            Products.ProductPackage defaultProductPackage = await this.Configuration.GetUnitOfMeasurementAsync(product);

            ProductPackage package = null;
            if (defaultProductPackage != null)
            {
                package = defaultProductPackage.BlProductPackage;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    var packageCollection = product.GetAllPackages();
                    packageCollection.LoadItems();
                    package = packageCollection.FirstOrDefault();
                });
            }

            return package;
        }
        #endregion

        #region CompensationDraftValidation
        /// <summary>
        /// Gets a list of failure validations.
        /// </summary>
        /// <returns></returns>
        public CollectionPresenter<CompensationValidationResult<CompensationValidationFailure>> GetFailedValidations()
        {
            // Synchronous: it converts the last stored validation and returns an empty list when
            // no validation has run yet. Budget failures keep their budget detail through
            // CompensationValidationBudgetResult; any other failure is copied by type,
            // identification, custom text and custom id.
            List<CompensationValidationResult<CompensationValidationFailure>> failedValidations = new List<CompensationValidationResult<CompensationValidationFailure>>();

            if (_compensationValidationResult != null)
            {
                foreach (Ixritec.BusinessLayer.Documents.Compensations.CompensationValidationResult failedValidation in _compensationValidationResult.FailedValidations)
                {
                    var failedValidationBudget = failedValidation as Ixritec.BusinessLayer.Documents.Compensations.CompensationValidationBudgetResult;
                    if (failedValidationBudget != null)
                        failedValidations.Add(new CompensationValidationBudgetResult(failedValidationBudget));
                    else
                        failedValidations.Add(new CompensationValidationResult<CompensationValidationFailure>(failedValidation.Type, failedValidation.Identification, failedValidation.CustomValidationText, failedValidation.CustomValidationId));
                }
            }

            return new CollectionPresenter<CompensationValidationResult<CompensationValidationFailure>>(failedValidations);
        }

        /// <summary>
        /// Gets a list of failure validations for save as draft.
        /// </summary>
        /// <returns></returns>
        public async Task<CollectionPresenter<CompensationValidationResult<CompensationSaveAsDraftValidationFailure>>> GetFailedValidationBeforeSaveAsDraft()
        {
            // Runs the save-as-draft validation and keeps only missing-mandatory-field failures;
            // every other failure is left out. It does not change _compensationValidationResult.
            CompensationValidation saveAsDraftValidation = null;

            List<CompensationValidationResult<CompensationSaveAsDraftValidationFailure>> failedValidations = new List<CompensationValidationResult<CompensationSaveAsDraftValidationFailure>>();

            await CustomTaskScheduler.Schedule(() =>
            {
                saveAsDraftValidation = _compensationDraft.BlCompensationDraft.ValidateAsDraft();
            });

            if (saveAsDraftValidation != null)
            {
                foreach (var failedValidation in saveAsDraftValidation.FailedValidations)
                {
                    // The business-layer identification maps to the save-as-draft enum value of
                    // the same name; the failure type is carried over as it is.
                    if (failedValidation.Identification == BusinessLayer.Documents.Compensations.CompensationValidationFailure.MandatoryFieldHasNoValue)
                        failedValidations.Add(new CompensationValidationResult<CompensationSaveAsDraftValidationFailure>(failedValidation.Type, CompensationSaveAsDraftValidationFailure.MandatoryFieldHasNoValue));
                }
            }

            return new CollectionPresenter<CompensationValidationResult<CompensationSaveAsDraftValidationFailure>>(failedValidations);
        }

        /// <summary>
        /// Gets a list of failure validations for finalized document.
        /// </summary>
        /// <returns></returns>
        public async Task<CollectionPresenter<CompensationValidationResult<CompensationFinalizedDocumentValidationFailure>>> GetFailedValidationForFinalizedDocument()
        {
            // Validates with true and keeps only signature-is-mandatory failures. The stored
            // validation result is not updated.
            CompensationValidation finalizedDocumentValidation = null;

            List<CompensationValidationResult<CompensationFinalizedDocumentValidationFailure>> failedValidations = new List<CompensationValidationResult<CompensationFinalizedDocumentValidationFailure>>();

            await CustomTaskScheduler.Schedule(() =>
            {
                finalizedDocumentValidation = _compensationDraft.BlCompensationDraft.Validate(true);
            });

            if (finalizedDocumentValidation != null)
            {
                foreach (var failedValidation in finalizedDocumentValidation.FailedValidations)
                {
                    if (failedValidation.Identification == BusinessLayer.Documents.Compensations.CompensationValidationFailure.SignatureIsMandatory)
                        failedValidations.Add(new CompensationValidationResult<CompensationFinalizedDocumentValidationFailure>(failedValidation.Type, CompensationFinalizedDocumentValidationFailure.SignatureIsMandatory));
                }
            }

            return new CollectionPresenter<CompensationValidationResult<CompensationFinalizedDocumentValidationFailure>>(failedValidations);
        }
        #endregion

        #region Validation Status

        /// <summary>
        /// Refreshes the budget validation status for compensated items and overspent budget.
        /// </summary>
        /// <param name="budget">Budget of extended item.</param>
        /// <param name="editableCompensatedItem">Extended compensated item.</param>
        private void RefreshValidationAndCompensatedItemBudgetValidationStatus(Budget budget, EditableCompensatedItem editableCompensatedItem)
        {
            // Revalidation runs before the budget refresh, because the budget refresh reads
            // overspent budgets from the result that RefreshValidationStatus has just stored.
            RefreshValidationStatus();
            RefreshCompensatedItemBudgetValidationStatus(budget, editableCompensatedItem);
        }

        /// <summary>
        /// Refreshes the budget validation status for compensated items and overspent budget.
        /// </summary>
        /// <param name="budget">Budget of extended item.</param>
        /// <param name="editableCompensatedItem">Extended compensated item.</param>
        private void RefreshCompensatedItemBudgetValidationStatus(Budget budget, EditableCompensatedItem editableCompensatedItem)
        {
            // Builds a fresh overspent map from the stored validation, updates only the item that
            // changed, then replaces _overspentBudgetIds. Other wrappers keep their budget status
            // until their own refresh. With no stored validation the map is empty and the item is
            // marked valid.
            var overspentBudgetIds = GetOverspentBudgetIds(_compensationValidationResult);
            UpdateCompensatedItemsWithChangedBudgetValidation(overspentBudgetIds, budget, editableCompensatedItem);
            _overspentBudgetIds = overspentBudgetIds;
        }

        /// <summary>
        /// Refreshes the budget validation status for compensation items and overspent budget.
        /// </summary>
        /// <param name="budget">Budget of extended item.</param>
        /// <param name="editableCompensationItem">Extended compensation item.</param>
        private void RefreshCompensationItemBudgetValidationStatus(Budget budget, EditableCompensationItem editableCompensationItem)
        {
            // Compensation-item counterpart of the method above, in the same order.
            var overspentBudgetIds = GetOverspentBudgetIds(_compensationValidationResult);
            UpdateCompensationItemsWithChangedBudgetValidation(overspentBudgetIds, budget, editableCompensationItem);
            _overspentBudgetIds = overspentBudgetIds;
        }

        /// <summary>
        /// Refreshes the budget validation status for compensation items and overspent budget.
        /// </summary>
        /// <param name="budget">Budget of extended item.</param>
        /// <param name="editableCompensationItem">Extended compensation item.</param>
        private void RefreshValidationAndCompensationItemBudgetValidationStatus(Budget budget, EditableCompensationItem editableCompensationItem)
        {
            // Same order as the compensated version: revalidate first, then refresh the item's
            // budget status.
            RefreshValidationStatus();
            RefreshCompensationItemBudgetValidationStatus(budget, editableCompensationItem);
        }

        // Determines whether failed validation results are relevant by comparing types and content of the validations.
        private bool FailedValidationsResultWasChanged(CompensationValidation compensationValidationResult)
        {
            // Compares the stored validation with a new one. Different counts mean changed, and
            // equal counts of zero mean unchanged. Equal non-zero counts compare the failures as
            // sets built from type, identification, custom text and custom id; e.g. stored {A, B}
            // and new {A, C} leave {B} after removing the new ones, so the result counts as
            // changed. The comparison uses the equality that CompensationValidationResult defines.
            bool wasChanged = false;

            var lastValidationCount = 0;
            var actualValidationCount = 0;

            if (_compensationValidationResult != null)
                lastValidationCount = _compensationValidationResult.FailedValidations.Count();

            if (compensationValidationResult != null)
                actualValidationCount = compensationValidationResult.FailedValidations.Count();

            if (lastValidationCount == actualValidationCount && lastValidationCount > 0)
            {
                if (_compensationValidationResult != null && compensationValidationResult != null)
                {
                    HashSet<CompensationValidationResult<CompensationValidationFailure>> lastValidation = new HashSet<CompensationValidationResult<CompensationValidationFailure>>();
                    HashSet<CompensationValidationResult<CompensationValidationFailure>> actualValidation = new HashSet<CompensationValidationResult<CompensationValidationFailure>>();

                    foreach (var lastFailedValidation in _compensationValidationResult.FailedValidations)
                    {
                        lastValidation.Add(new CompensationValidationResult<CompensationValidationFailure>(lastFailedValidation.Type, lastFailedValidation.Identification, lastFailedValidation.CustomValidationText, lastFailedValidation.CustomValidationId));
                    }
                    foreach (var actualFailedValidation in compensationValidationResult.FailedValidations)
                    {
                        actualValidation.Add(new CompensationValidationResult<CompensationValidationFailure>(actualFailedValidation.Type, actualFailedValidation.Identification, actualFailedValidation.CustomValidationText, actualFailedValidation.CustomValidationId));
                    }

                    lastValidation.ExceptWith(actualValidation);

                    if (lastValidation.Count > 0)
                        wasChanged = true;
                }
            }
            else if (lastValidationCount != actualValidationCount)
            {
                wasChanged = true;
            }

            return wasChanged;
        }

        // Gets failed validations for the compensated items and sets nullable additional information as errors or warnings.
        private void GetFailedCompensatedItemValidations(IEnumerable<Ixritec.BusinessLayer.Documents.Compensations.EditableCompensatedItem> compensatedItemsCollection, List<Ixritec.BusinessLayer.Documents.Compensations.EditableCompensatedItem> compensatedItems, List<int> compensatedItemsWithErrors, List<int> compensatedItemsWithWarnings)
        {
            // An item's own validation puts it in the error list if any failure is an error, and
            // otherwise in the warning list. Its budget result, looked up in a map built from the
            // stored draft validation, can add it to either list again, so one item may end up in
            // both.
            var overspentBudgetIds = GetOverspentBudgetIds(_compensationValidationResult);

            foreach (var item in compensatedItemsCollection)
            {
                compensatedItems.Add(item);

                var itemValidation = item.Validate();
                if (itemValidation.FailedValidations.Any())
                {
                    if (itemValidation.FailedValidations.Any(x => x.Type == BusinessLayer.Infrastructure.ValidationResultType.Error))
                        compensatedItemsWithErrors.Add(item.CompensatedItemInternalId);
                    else
                        compensatedItemsWithWarnings.Add(item.CompensatedItemInternalId);
                }

                // For an item without a budget the key is null, so no pair matches and
                // FirstOrDefault returns the default pair, whose Value is null.
                var budgetValidationIds = overspentBudgetIds.FirstOrDefault(x => x.Key.Equals(GetKey(item.Budget))).Value;
                if (budgetValidationIds != null)
                {
                    if (budgetValidationIds.Type == Ixritec.ApplicationLayer.Infrastructure.ValidationResultType.Error)
                        compensatedItemsWithErrors.Add(item.CompensatedItemInternalId);
                    if (budgetValidationIds.Type == Ixritec.ApplicationLayer.Infrastructure.ValidationResultType.Warning)
                        compensatedItemsWithWarnings.Add(item.CompensatedItemInternalId);
                }
            }
        }

        // Gets failed validations for the compensation items and sets nullable additional information as errors or warnings.
        private void GetFailedCompensationItemValidations(IEnumerable<Ixritec.BusinessLayer.Documents.Compensations.EditableCompensationItem> compensationItemsCollection, List<Ixritec.BusinessLayer.Documents.Compensations.EditableCompensationItem> compensationItems, List<int> compensationItemsWithErrors, List<int> compensationItemsWithWarnings)
        {
            // Same classification for compensation items, against the same stored draft
            // validation.
            var overspentBudgetIds = GetOverspentBudgetIds(_compensationValidationResult);

            foreach (var item in compensationItemsCollection)
            {
                compensationItems.Add(item);

                var itemValidation = item.Validate();
                if (itemValidation.FailedValidations.Any())
                {
                    if (itemValidation.FailedValidations.Any(x => x.Type == BusinessLayer.Infrastructure.ValidationResultType.Error))
                        compensationItemsWithErrors.Add(item.CompensationItemInternalId);
                    else
                        compensationItemsWithWarnings.Add(item.CompensationItemInternalId);
                }

                var budgetValidationIds = overspentBudgetIds.FirstOrDefault(x => x.Key.Equals(GetKey(item.Budget))).Value;
                if (budgetValidationIds != null)
                {
                    if (budgetValidationIds.Type == Ixritec.ApplicationLayer.Infrastructure.ValidationResultType.Error)
                        compensationItemsWithErrors.Add(item.CompensationItemInternalId);
                    if (budgetValidationIds.Type == Ixritec.ApplicationLayer.Infrastructure.ValidationResultType.Warning)
                        compensationItemsWithWarnings.Add(item.CompensationItemInternalId);
                }
            }
        }

        // Filters a list of compensated items based on failed validation results.
        private List<Ixritec.BusinessLayer.Documents.Compensations.EditableCompensatedItem> GetFilterCompensatedItems(List<Ixritec.BusinessLayer.Documents.Compensations.EditableCompensatedItem> compensatedItems, List<int> compensatedItemsWithErrors, List<int> compensatedItemsWithWarnings)
        {
            // With no validation filter or no selected value, the list is returned unchanged.
            // ErrorsOnly keeps items in the error list, WarningsOnly keeps those in the warning
            // list, and WarningsOrErrors keeps those in either; an item in both lists passes every
            // choice.
            var compensatedValidationFilter = _compensatedProductFilters?.FirstOrDefault(x => x.Type == CompensatedProductFilterType.ValidationItem) as CompensatedProductValidationFilter;
            if (compensatedValidationFilter != null)
            {
                if (compensatedValidationFilter.Value.HasValue)
                {
                    switch (compensatedValidationFilter.Value.Value)
                    {
                        case ValidationResultFilterType.ErrorsOnly:
                            compensatedItems = compensatedItems.Where(x => compensatedItemsWithErrors.Contains(x.CompensatedItemInternalId)).ToList();
                            break;
                        case ValidationResultFilterType.WarningsOnly:
                            compensatedItems = compensatedItems.Where(x => compensatedItemsWithWarnings.Contains(x.CompensatedItemInternalId)).ToList();
                            break;
                        case ValidationResultFilterType.WarningsOrErrors:
                            compensatedItems = compensatedItems.Where(x => compensatedItemsWithWarnings.Contains(x.CompensatedItemInternalId) || compensatedItemsWithErrors.Contains(x.CompensatedItemInternalId)).ToList();
                            break;
                    }
                }
            }

            return compensatedItems;
        }

        // Filters a list of compensation items based on failed validation results.
        private List<Ixritec.BusinessLayer.Documents.Compensations.EditableCompensationItem> GetFilterCompensationItems(List<Ixritec.BusinessLayer.Documents.Compensations.EditableCompensationItem> compensationItems, List<int> compensationItemsWithErrors, List<int> compensationItemsWithWarnings)
        {
            // Same selection for compensation items, driven by the compensation validation filter.
            var compensationValidationFilter = _compensationProductFilters?.FirstOrDefault(x => x.Type == CompensationProductFilterType.ValidationItem) as CompensationProductValidationFilter;
            if (compensationValidationFilter != null)
            {
                if (compensationValidationFilter.Value.HasValue)
                {
                    switch (compensationValidationFilter.Value.Value)
                    {
                        case ValidationResultFilterType.ErrorsOnly:
                            compensationItems = compensationItems.Where(x => compensationItemsWithErrors.Contains(x.CompensationItemInternalId)).ToList();
                            break;
                        case ValidationResultFilterType.WarningsOnly:
                            compensationItems = compensationItems.Where(x => compensationItemsWithWarnings.Contains(x.CompensationItemInternalId)).ToList();
                            break;
                        case ValidationResultFilterType.WarningsOrErrors:
                            compensationItems = compensationItems.Where(x => compensationItemsWithWarnings.Contains(x.CompensationItemInternalId) || compensationItemsWithErrors.Contains(x.CompensationItemInternalId)).ToList();
                            break;
                    }
                }
            }

            return compensationItems;
        }

        // Gets a collection of overspent compensation budgets.
        private Dictionary<string, CompensationValidationBudgetResult> GetOverspentBudgetIds(CompensationValidation compensationValidation)
        {
            // A null validation gives an empty map and leaves the initialized flag unchanged. Only
            // budget failures are collected. Dictionary.Add throws on a repeated key, so each
            // budget and territory pair may appear only once among the failures.
            var overspendValidations = new Dictionary<string, CompensationValidationBudgetResult>();
            if (compensationValidation == null)
                return overspendValidations;
            foreach (var invalidValidation in compensationValidation.FailedValidations)
            {
                var validationResult = invalidValidation as Ixritec.BusinessLayer.Documents.Compensations.CompensationValidationBudgetResult;
                if (validationResult != null)
                {
                    // Each business-layer budget failure is re-wrapped in the application-layer
                    // CompensationValidationBudgetResult, whose Type the item lookups read.
                    overspendValidations.Add(GetKey(validationResult.Budget), new CompensationValidationBudgetResult(validationResult));
                }
            }
            // The map is marked initialized even when no budget failed, so an empty map still
            // stops the one-time validation in the lazy loaders.
            _isOverspentBudgetIdsInitialized = true;
            return overspendValidations;
        }

        // Triggers products validation and budget evaluation.
        private void OnRefreshItemsValidationStatus()
        {
            // Only wrappers that have already been created are refreshed; products that were never
            // opened are not touched.
            foreach (var item in _actualCompensatedItems.Values)
            {
                item.RefreshValidationStatus();
            }      

            foreach (var item in _actualCompensationItems.Values)
            {
                item.RefreshValidationStatus();
            }
        }

        // Triggers compensation draft validation status.
        private void RefreshValidationStatus()
        {
            // Validates as non-final. A change of overall status, or the first validation, raises
            // both ValidationStatusChanged and FailedValidationsChanged; the same status with
            // different failures raises only FailedValidationsChanged. E.g. going from one warning
            // to one error raises both, while replacing one warning with another raises one. The
            // new result is stored last because the comparisons need the old one.
            var compensationValidation = _compensationDraft.BlCompensationDraft.Validate(false);
            if (_compensationValidationResult == null || ValidationResultToValidationStatus(_compensationValidationResult) != ValidationResultToValidationStatus(compensationValidation))
            {
                OnRaiseValidationStatusChangedEvent();
                OnRaiseFailedValidationsChangedEvent();
            }
            else if (FailedValidationsResultWasChanged(compensationValidation))
            {
                OnRaiseFailedValidationsChangedEvent();
            }

            _compensationValidationResult = compensationValidation;
        }

        // Updates the failed validations compensated item collection with new budget validation.
        private void UpdateCompensatedItemsWithChangedBudgetValidation(Dictionary<string, CompensationValidationBudgetResult> actualOverspendBudgetIds, Ixritec.BusinessLayer.Budgets.Budget actualItemBudget, EditableCompensatedItem compensatedItem)
        {
            // An item gets the overspent status only when it has a budget, a positive quantity and
            // an entry for its budget key. Anything else, such as quantity zero on an overspent
            // budget, marks it valid.
            CompensationValidationBudgetResult budgetValidationIds = null;

            if (actualItemBudget != null && compensatedItem.Quantity > 0)
                budgetValidationIds = actualOverspendBudgetIds.FirstOrDefault(x => x.Key.Equals(GetKey(actualItemBudget))).Value;

            if (budgetValidationIds != null)
                compensatedItem.UpdateOverspendBudgetValidationStatus(budgetValidationIds);
            else
                compensatedItem.UpdateValidBudgetValidationStatus();
        }

        // Updates the failed validations compensation item collection with new budget validation.
        private void UpdateCompensationItemsWithChangedBudgetValidation(Dictionary<string, CompensationValidationBudgetResult> actualOverspendBudgetIds, Ixritec.BusinessLayer.Budgets.Budget actualItemBudget, EditableCompensationItem compensationItem)
        {
            // Same rule for compensation items.
            CompensationValidationBudgetResult budgetValidationIds = null;

            if (actualItemBudget != null && compensationItem.Quantity > 0)
                budgetValidationIds = actualOverspendBudgetIds.FirstOrDefault(x => x.Key.Equals(GetKey(actualItemBudget))).Value;

            if (budgetValidationIds != null)
                compensationItem.UpdateOverspentBudgetValidationStatus(budgetValidationIds);
            else
                compensationItem.UpdateValidBudgetValidationStatus();
        }

        // Converts compensation validation to compensation validation status.
        private ValidationStatus ValidationResultToValidationStatus(Ixritec.BusinessLayer.Documents.Compensations.CompensationValidation compensationValidation)
        {
            // Any error gives OneOrMoreErrorValidationsFailed, failures that are all warnings give
            // FailedOnlyWarningValidations, and no failures or a null validation give IsValid.
            var validationResult = ValidationStatus.IsValid;
            if (compensationValidation != null)
            {
                if (compensationValidation.FailedValidations.Any(x => x.Type == BusinessLayer.Infrastructure.ValidationResultType.Error))
                    validationResult = ValidationStatus.OneOrMoreErrorValidationsFailed;
                else if (compensationValidation.FailedValidations.Any())
                    validationResult = ValidationStatus.FailedOnlyWarningValidations;
            }

            return validationResult;
        }
        #endregion
        
        #region Public Events
        protected virtual void OnRaiseFailedValidationsChangedEvent()
        {
            // The handler is copied before the null check and invoked later through
            // PostInUiContext, so subscribers run in the UI context rather than the caller's.
            EventHandler handler = FailedValidationsChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }
        protected virtual void OnRaiseTotalValuesChangedEvent()
        {
            // Unlike the two validation events, this one is raised directly in the caller's
            // context. Item wrappers reach it through the callback passed when they are
            // constructed.
            if (TotalValuesChanged != null)
            {
                TotalValuesChanged(this, EventArgs.Empty);
            }
        }
        protected virtual void OnRaiseValidationStatusChangedEvent()
        {
            // Posted to the UI context in the same way as FailedValidationsChanged.
            EventHandler handler = ValidationStatusChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }
        #endregion
    }
}
