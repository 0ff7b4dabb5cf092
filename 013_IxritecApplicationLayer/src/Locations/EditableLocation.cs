/*
 * Wraps one business-layer location so it can be edited, and exposes its elements, the products
 * listed in them, its POS materials and the product filters as presenter collections. Each
 * business-layer load or change runs inside CustomTaskScheduler.Schedule, and the awaiting code
 * then updates wrapper lists held in fields. Those lists are built on first request and reused
 * until ResetElementsToDatabseStateAsync clears the element and product caches. Adding or removing
 * elements or POS materials changes the wrapper list and the business-layer collection together,
 * then posts an event to the UI context with the item's index. Product add and remove events from
 * hooked elements are forwarded the same way. Saving validates first, then stores the location,
 * synchronizes pending blob uploads and, for a location built as new, raises LocationCreated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Products;
using Ixritec.NetworkStorageHashing;

using BlLocation = Ixritec.BusinessLayer.Locations.Location;
using BlLocationCollection = Ixritec.BusinessLayer.Locations.LocationCollection;
using BlLocationArea = Ixritec.BusinessLayer.Locations.LocationArea;
using BlLocationAreaGroup = Ixritec.BusinessLayer.Locations.LocationAreaGroup;
using BlLocationAreaGroupCollection = Ixritec.BusinessLayer.Locations.LocationAreaGroupCollection;
using BlLocationElement = Ixritec.BusinessLayer.Locations.LocationElement;
using BlLocationElementCollection = Ixritec.BusinessLayer.Locations.LocationElementCollection;
using BlLocationElementDefinition = Ixritec.BusinessLayer.Locations.LocationElementDefinition;
using BlLocationElementDefinitionCollection = Ixritec.BusinessLayer.Locations.LocationElementDefinitionCollection;
using BlLocationPOSMaterial = Ixritec.BusinessLayer.Locations.LocationPOSMaterial;
using BlLocationPOSMaterialCollection = Ixritec.BusinessLayer.Locations.LocationPOSMaterialCollection;
using BlLocationPOSMaterialDefinitionCollection = Ixritec.BusinessLayer.Locations.LocationPOSMaterialDefinitionCollection;
using BlLocationProduct = Ixritec.BusinessLayer.Locations.LocationProduct;
using BlLocationProductCollection = Ixritec.BusinessLayer.Locations.LocationProductCollection;
using BlLocationValidation = Ixritec.BusinessLayer.Locations.LocationValidation;
using BlLocationValidationFailure = Ixritec.BusinessLayer.Locations.LocationValidationFailure;
using BlLocationQuestion = Ixritec.BusinessLayer.Locations.LocationQuestion;
using BlNumericLocationQuestion = Ixritec.BusinessLayer.Locations.NumericLocationQuestion;
using BlDecimalLocationQuestion = Ixritec.BusinessLayer.Locations.DecimalLocationQuestion;
using BlOneFromManyLocationQuestion = Ixritec.BusinessLayer.Locations.OneFromManyLocationQuestion;
using Ixritec.ApplicationLayer.Locations.Data;
using Ixritec.ApplicationLayer.Locations.Filters;
using Ixritec.ApplicationLayer.Locations.Questions;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;


namespace Ixritec.ApplicationLayer.Locations
{
    /// <summary>
    /// A <see cref="Location"/> that may be edited.
    /// </summary>
    public class EditableLocation : Location
    {       
        #region Private fields

        /// <summary>
        /// The wrapped business-layer location; every read and write in this class goes through it.
        /// </summary>
        private readonly BlLocation _location;
        /// <summary>
        /// The collection that owns the location; RemoveAsync removes the location from it.
        /// </summary>
        private readonly BlLocationCollection _locationCollection;
        /// <summary>
        /// Fixed at construction and never changed afterwards; it decides whether SaveAsync raises
        /// LocationCreated and whether RemoveAsync raises LocationDeleted, independently of what
        /// IsNew reports later.
        /// </summary>
        private readonly bool _newLocation;
        private readonly ProductSortingConverter _productSortingConverter;
        /// <summary>
        /// Cached filter list for available products; it is built on first need and may be replaced
        /// wholesale by SetAvailableProductsFilter, where passing null makes the next request
        /// rebuild it.
        /// </summary>
        private CollectionPresenter<EditableLocationProductFilter> _availableLocationProductFilter;
        /// <summary>
        /// The three count fields only carry a value out of the scheduled work back to the awaiting
        /// method; they are overwritten on every count request and are not a cache.
        /// </summary>
        private int? _countElements;
        private int? _countPOSMaterials;
        private int? _countProducts;
        /// <summary>
        /// Element wrappers in business-layer order; null until first needed, and RemoveElement and
        /// SwapElementsAsync expect it to be loaded already.
        /// </summary>
        private List<EditableLocationElement> _editableLocationElements;
        private List<LocationPOSMaterial> _editableLocationPOSMaterials;
        /// <summary>
        /// Flat list of product wrappers across all elements, built by GetProductsAsync and cleared
        /// by ResetElementsToDatabseStateAsync.
        /// </summary>
        private List<EditableLocationProduct> _editableLocationProducts;
        /// <summary>
        /// Full text typed for the available products; only applied when
        /// GetAvailableProductsForElementAsync next builds its filter.
        /// </summary>
        private string _fullTextSearch;
        private LocationBarcodeProcessor _barcodeProcessor;
        /// <summary>
        /// Sort order for available products; starts as product name ascending and is replaced by
        /// SetAvailableProductSorting.
        /// </summary>
        private BusinessLayer.Products.ProductSortingBuilder _sorting;
        /// <summary>
        /// One uploader is shared by SetPhotoAsync, which creates the photo blob, and SaveAsync,
        /// which synchronizes it after the location is saved.
        /// </summary>
        private readonly BlobUploader _blobUploader;

        #endregion

        #region Internal Constructor

        /// <summary>
        /// [For infrastucture bruk] Internal constructor that returns a new
        /// instance of the <see cref="EditableLocation"/> class.
        /// </summary>
        /// <param name="location">
        ///     The business layer <see cref="BlLocation"/>
        ///     object that will be wrapped and encapsulated by the
        ///     <see cref="EditableLocation"/> object.
        /// </param>
        /// <param name="locationCollection">
        ///     The business layer <see cref="BlLocationCollection"/>.
        /// </param>        
        internal EditableLocation(
            BlLocation location,
            BlLocationCollection locationCollection,
            bool newLocation)
            : base(location)
        {
            _location = location;
            _locationCollection = locationCollection;
            _newLocation = newLocation;
            // The default sorting builder is created and given product name ascending here, so
            // available products are ordered even if SetAvailableProductSorting is never called.
            _sorting = new BusinessLayer.Products.ProductSortingBuilder();
            _productSortingConverter = new ProductSortingConverter();
            _sorting.AddSortingByProductName(BusinessLayer.Infrastructure.SortingDirection.Ascending);

            _blobUploader = new BlobUploader();
        }
        #endregion

        #region Events

        /// <summary>
        /// Occurs when a location POS material is added to this <see cref="EditableLocation"/>.
        /// </summary>
        public event EventHandler<CollectionItemAddEventArgs<LocationPOSMaterial>> LocationPOSMaterialAdded;

        /// <summary>
        /// Occurs when a location POS material is removed from this <see cref="EditableLocation"/>.
        /// </summary>
        public event EventHandler<CollectionItemRemoveEventArgs<LocationPOSMaterial>> LocationPOSMaterialRemoved;

        /// <summary>
        /// Occurs when a location element is added to this <see cref="EditableLocation"/>.
        /// </summary>
        public event EventHandler<CollectionItemAddEventArgs<EditableLocationElement>> LocationElementAdded;

        /// <summary>
        /// Occurs when a location element is removed from this <see cref="EditableLocation"/>.
        /// </summary>
        public event EventHandler<CollectionItemRemoveEventArgs<EditableLocationElement>> LocationElementRemoved;
        
        /// <summary>
        /// Occurs when a location product is listed in an <see cref="EditableLocationElement"/> in this <see cref="EditableLocation"/>.
        /// </summary>
        public event EventHandler<CollectionItemAddEventArgs<EditableLocationProduct>> LocationProductAdded;

        /// <summary>
        /// Occurs when a location product is removed from an <see cref="EditableLocationElement"/> in this <see cref="EditableLocation"/>.
        /// </summary>
        public event EventHandler<CollectionItemRemoveEventArgs<EditableLocationProduct>> LocationProductRemoved;

        /// <summary>
        /// Occurs when the <see cref="EditableLocation"/> is created, persisted to the database.
        /// </summary>
        internal event EventHandler<EditableLocationEventsArgs> LocationCreated;

        /// <summary>
        /// Occurs when the <see cref="EditableLocation"/> has been deleted, persisted to the database.
        /// </summary>
        internal event EventHandler<EditableLocationEventsArgs> LocationDeleted;

        #endregion

        #region Public properties

        /// <summary>
        /// Gets a value that determines if this <see cref="EditableLocation"/> does not represent an existing stored location.
        /// </summary>
        public bool IsNew
        {
            // A location counts as new only while its internal id has no value.
            get { return !_location.LocationInternalId.HasValue; }
        }

        /// <summary>
        /// Gets a value that determines if this <see cref="Location"/> is a read-only object.
        /// <para/>
        /// </summary>
        public override bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the location barcode scanner for the location.
        /// </summary>
        public LocationBarcodeProcessor LocationBarcodeScanner
        {
            get
            {
                // Created on first access and kept, so every caller shares one processor, and the
                // product-set switches made by the element product getters below reach the same
                // instance.
                if(_barcodeProcessor == null)
                {
                    _barcodeProcessor = new LocationBarcodeProcessor(this);
                }

                return _barcodeProcessor;
            }
        }

        #endregion
        
        #region Internal properties

        /// <summary>
        /// Gets the available products of the <see cref="EditableLocation"/> based on the available filters.
        /// </summary>
        internal EditableLocationProductListPresenter AvailableProducts { get; private set; }

        /// <summary>
        /// Gets the previous location products of the <see cref="EditableLocation"/>.
        /// </summary>
        internal CollectionPresenter<EditableLocationProduct> PreviousProducts { get; private set; }

        /// <summary>
        /// Gets the current location products of the <see cref="EditableLocation"/>.
        /// </summary>
        internal CollectionPresenter<EditableLocationProduct> CurrentProducts { get; private set; }
        
        /// <summary>
        /// Gets the selected location element of this <see cref="EditableLocation"/>.
        /// </summary>
        internal EditableLocationElement SelectedElement { get; private set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets no. of products listed in all elements in this <see cref="EditableLocation"/>.
        /// </summary>
        public override async Task<int> GetProductsCountAsync()
        {
            // Reset before the scheduled work, because the loop adds to the field instead of
            // assigning it; without this a second call would add the new total to the old one.
            _countProducts = 0;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    BlLocationElementCollection elements = _location.Elements;
                    // Collections are loaded only when not loaded yet, so counts reflect any
                    // unsaved additions already present in memory.
                    if (!elements.IsLoaded)
                    {
                        elements.LoadItems();
                    }

                    foreach (BlLocationElement element in elements)
                    {
                        BlLocationProductCollection products = element.Products;
                        if (!products.IsLoaded)
                        {
                            products.LoadItems();
                        }

                        // Sums per element; for example elements with 3, 0 and 2 products give 5.
                        _countProducts = _countProducts + products.Count();
                    }
                });

            return _countProducts.Value;
        }

        /// <summary>
        /// Gets no. of POS materials listed in this <see cref="EditableLocation"/>.
        /// </summary>
        public override async Task<int> GetPOSMaterialsCountAsync()
        {
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    BlLocationPOSMaterialCollection posMaterials = _location.POSMaterials;
                    if (!posMaterials.IsLoaded)
                    {
                        posMaterials.LoadItems();
                    }

                    // Counts the business-layer collection, not the cached wrapper list, so it
                    // matches the location even if the wrapper list has not been built.
                    _countPOSMaterials = posMaterials.Count();
                });

            return _countPOSMaterials.Value;
        }

        /// <summary>
        /// Gets no. of elements listed in this <see cref="EditableLocation"/>.
        /// </summary>
        public override async Task<int> GetElementsCountAsync()
        {
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    BlLocationElementCollection elements = _location.Elements;
                    if (!elements.IsLoaded)
                    {
                        elements.LoadItems();
                    }

                    // Like the POS material count, this reads the business-layer collection rather
                    // than the wrapper list.
                    _countElements = elements.Count();
                });

            return _countElements.Value;
        }

        /// <summary>
        /// Gets a collection of POS material listed in this location.
        /// </summary>
        public override async Task<CollectionPresenter<LocationPOSMaterial>> GetPOSMaterialsAsync()
        {
            // Each call returns a new presenter over the same cached list, so presenters share
            // later additions and removals made through this class.
            await InintEditableLocationPosMaterilsIfNeededAsync();
            return new CollectionPresenter<LocationPOSMaterial>(_editableLocationPOSMaterials);
        }

        /// <summary>
        /// Gets a collection of all elements in this location.
        /// </summary>
        /// <returns></returns>
        public async Task<CollectionPresenter<EditableLocationElement>> GetElementsAsync()
        {
            // Unhooking first and hooking again afterwards keeps each element subscribed exactly
            // once; since delegates can be added twice, repeated calls without the unhook would
            // forward each product event more than once.
            UnhookEvents(); //Always unhook events before reseting elements list
            // The wrapper list is reused once built, so element wrappers and their hooked events
            // stay the same between calls.
            if (_editableLocationElements == null)
            {
                _editableLocationElements = await GetEditableElementsAsync();
            }
            HookEvents();
            return new CollectionPresenter<EditableLocationElement>(_editableLocationElements);
        }

        /// <summary>
        /// Gets a collection of all products available or listed in this location.
        /// </summary>
        /// <returns></returns>
        public async Task<CollectionPresenter<EditableLocationProduct>> GetProductsAsync()
        {
            // Built from every element's products in one pass and kept until
            // ResetElementsToDatabseStateAsync clears it; products added to elements later are not
            // reflected here.
            if (_editableLocationProducts == null)
            {
                _editableLocationProducts = await GetEditableProductsAsync();
            }

            return new CollectionPresenter<EditableLocationProduct>(_editableLocationProducts);
        }

        /// <summary>
        /// Gets the available filters for the available <see cref="EditableLocationProduct"/> collection.
        /// </summary>
        public async Task<CollectionPresenter<EditableLocationProductFilter>> GetAvailableEditableLocationProductFiltersAsync()
        {
            // Building the filters loads brands, categories, twelve codelists and a customer
            // product check, so it happens once and the result is cached.
            if (_availableLocationProductFilter == null)
            {
                await CustomTaskScheduler.Schedule(
                    () =>
                    {
                        _availableLocationProductFilter = GetAvailableEditableLocationProductFilters();
                    });
            }
            return _availableLocationProductFilter;
        }
        
        /// <summary>
        /// Sets the filters and full text search for the available products in this <see cref="EditableLocation"/>.
        /// <para/>
        /// Used for WPF binding scenarios.
        /// </summary>
        public void SetAvailableProductsFilter(
            string fullTextSearch,
            CollectionPresenter<EditableLocationProductFilter> productsFilters)
        {
            // Replaces the cached filter list rather than merging, so the presenter passed here is
            // what GetAvailableProductsForElementAsync iterates next time.
            _availableLocationProductFilter = productsFilters;
            _fullTextSearch = fullTextSearch;
        }

        /// <summary>
        /// Converts the public sorting value into a business-layer sorting builder used by the next
        /// available products load.
        /// </summary>
        public void SetAvailableProductSorting(ProductSorting sorting)
        {
            _sorting = _productSortingConverter.GetSortingBuilder(sorting);
        }

        /// <summary>
        /// Gets the collection of products listed in a <see cref="EditableLocationElement"/> for this location.
        /// </summary>        
        /// <param name="locationElement">An <see cref="EditableLocationElement"/> of this location.</param>
        /// <returns></returns>
        public async Task<CollectionPresenter<EditableLocationProduct>> GetProductsForElementAsync(EditableLocationElement locationElement)
        {
            // SelectedElement and the scanner's product set follow whichever of the three element
            // product getters ran last.
            SelectedElement = locationElement;
            List<EditableLocationProduct> products = new List<EditableLocationProduct>();

            await CustomTaskScheduler.Schedule(
                () =>
                {
                    // Only products of the current user's default sales team are loaded, and each
                    // listed product is paired with its entry from that collection by internal id.
                    var productCollection = new BusinessLayer.Products.ProductCollection();
                    var productBuilder = new BusinessLayer.Products.ProductCollectionFilterBuilder();

                    productBuilder.FilterProductsForSalesTeams(ApplicationSessionContext.Instance.CurrentUser.BlUser.DefaultSalesTeam);

                    productCollection.LoadItems(productBuilder);
                    BlLocationProductCollection locationProductCollection = locationElement.BlLocationElement.Products;

                    if (!locationProductCollection.IsLoaded)
                    {
                        locationProductCollection.LoadItems();
                    }

                    // Unlike the previous products lookup, every listed product of the element is
                    // wrapped, in the element's order.
                    foreach (var locationProducts in locationProductCollection)
                    {
                        var product = productCollection.GetProductByInternalId(locationProducts.ProductInternalId);
                        products.Add(new EditableLocationProduct(locationProducts, product));
                    }
                });

            CollectionPresenter<EditableLocationProduct> result = new CollectionPresenter<EditableLocationProduct>(products);
            CurrentProducts = result;
            // Points the barcode scanner at the current products so a scan is resolved against
            // this set.
            LocationBarcodeScanner.EditableLocationProductSet = EditableLocationProductSet.Current;
            return result;
        }

        /// <summary>
        /// Gets the collection of products listed in the same <see cref="EditableLocationElement"/> for this location
        /// since the beginning of the activity.
        /// </summary>        
        /// <param name="locationElement">An <see cref="EditableLocationElement"/> of this location.</param>
        /// <returns></returns>
        public async Task<CollectionPresenter<EditableLocationProduct>> GetPreviousProductsForElementAsync(EditableLocationElement locationElement)
        {
            SelectedElement = locationElement;
            // Keyed by product internal id so a product listed in several previous locations or
            // elements appears only once, the first one found winning.
            Dictionary<int, EditableLocationProduct> products = new Dictionary<int, EditableLocationProduct>();

            // Without an area no previous locations are searched and the result is an empty
            // presenter, though the selected element and scanner set are still updated.
            if (await GetLocationAreaAsync() != null)
            {
                CustomerActivity currentActivity = ApplicationSessionContext.Instance.CurrentCustomerActivity;
                await CustomTaskScheduler.Schedule(() =>
                {
                    var productCollection = new BusinessLayer.Products.ProductCollection();
                    var productBuilder = new BusinessLayer.Products.ProductCollectionFilterBuilder();

                    productBuilder.FilterProductsForSalesTeams(ApplicationSessionContext.Instance.CurrentUser.BlUser.DefaultSalesTeam);

                    productCollection.LoadItems(productBuilder);

                    // The element's own listed products, keyed by product id, so a previous
                    // product that is already listed reuses its existing business-layer listing.
                    Dictionary<int, BlLocationProduct> currentProducts = GetElementCurrentProducts(locationElement);

                    // Looks only at locations of the one previous activity chosen by
                    // GetLocationsCreatedInPreviousActivity.
                    foreach (BlLocation location in GetLocationsCreatedInPreviousActivity(currentActivity))
                    {
                        BlLocationElementCollection elements = location.Elements;
                        elements.LoadItems();

                        foreach (BlLocationElement element in elements)
                        {
                            // Previous elements match by element definition, not by element
                            // instance; for example a shelf definition in the current element
                            // picks up products from every previous element of that definition.
                            if (element.LocationElementDefinitionInternalId ==
                                locationElement.BlLocationElement.LocationElementDefinitionInternalId)
                            {
                                BlLocationProductCollection locationProducts = element.Products;
                                // Loaded unconditionally, which also reloads a collection that was
                                // already loaded.
                                locationProducts.LoadItems();

                                foreach (BlLocationProduct locationProduct in locationProducts)
                                {
                                    if (!products.ContainsKey(locationProduct.ProductInternalId))
                                    {
                                        var product = productCollection.GetProductByInternalId(locationProduct.ProductInternalId);
                                        // Products missing from the current user's sales team
                                        // collection are skipped entirely.
                                        if (product != null)
                                        {
                                            // Example: previous products 7 and 9 with product 7
                                            // already listed now give a wrapper over the current
                                            // listing of 7 and a product-only wrapper for 9.
                                            if (currentProducts.ContainsKey(locationProduct.ProductInternalId))
                                            {
                                                products.Add(
                                                    locationProduct.ProductInternalId,
                                                    new EditableLocationProduct(
                                                        currentProducts[locationProduct.ProductInternalId],
                                                        product));
                                            }
                                            else
                                            {
                                                products.Add(
                                                    locationProduct.ProductInternalId,
                                                    new EditableLocationProduct(product));
                                            }
                                        }
                                    }
                                }
                            }
                        }                        
                    }
                });
            }

            CollectionPresenter<EditableLocationProduct> result = new CollectionPresenter<EditableLocationProduct>(products.Values.ToList());
            PreviousProducts = result;
            // Scans now resolve against the previous products set.
            LocationBarcodeScanner.EditableLocationProductSet = EditableLocationProductSet.Previous;
            return result;
        }

        /// <summary>
        /// Gets the collection of available products that may be listed in a <see cref="EditableLocationElement"/> for this location.
        /// </summary>        
        /// <param name="locationElement">An <see cref="EditableLocationElement"/> of this location.</param>
        public async Task<EditableLocationProductListPresenter> GetAvailableProductsForElementAsync(EditableLocationElement locationElement)
        {
            // All available products are loaded, not only those missing from the element; the
            // presenter receives the element's listed products as well to work with both.
            SelectedElement = locationElement;
            BlLocationProductCollection locationProductCollection = null;
            BusinessLayer.Products.ProductCollection productCollection = null;
            List<int> productIds = null;
            bool isAnyFilterActive = false;

            // Filters are built on demand if neither an earlier request nor
            // SetAvailableProductsFilter provided them.
            if (_availableLocationProductFilter == null)
            {
                await CustomTaskScheduler.Schedule(
                    () =>
                    {
                        _availableLocationProductFilter = GetAvailableEditableLocationProductFilters();
                    });
            }

            var filterBuilder = new BusinessLayer.Products.ProductCollectionFilterBuilder();

            // A blank or whitespace search text adds no full text filter and does not count as an
            // active filter.
            if (!String.IsNullOrWhiteSpace(_fullTextSearch))
            {
                filterBuilder.FilterProductsUsingFulltext(_fullTextSearch);
                isAnyFilterActive = true;
            }

            foreach (var filter in _availableLocationProductFilter)
            {
                // SetFilter is the left operand, so it runs for every filter even after one
                // reports active; swapping the operands would skip applying later filters.
                if (await filter.SetFilter(filterBuilder) && !isAnyFilterActive)
                {
                    isAnyFilterActive = true;
                }
            }

            await CustomTaskScheduler.Schedule(() =>
            {
                locationProductCollection = locationElement.BlLocationElement.Products;
                // The sales team filter is added after the user filters, so it narrows whatever
                // they selected, and it does not make isAnyFilterActive true.
                filterBuilder.FilterProductsForSalesTeams(ApplicationSessionContext.Instance.CurrentUser.BlUser.DefaultSalesTeam);
                if (!locationProductCollection.IsLoaded)
                {
                    locationProductCollection.LoadItems();
                }
                productCollection = new BusinessLayer.Products.ProductCollection();                
                // The ids come back from LoadItems in the order given by the current sorting
                // builder and are copied into a new list for the presenter.
                productIds = new List<int>(productCollection.LoadItems(filterBuilder, _sorting));
            });           

            EditableLocationProductListPresenter result =
                new EditableLocationProductListPresenter(
                    productCollection,
                    locationProductCollection,
                    isAnyFilterActive,
                    productIds);

            AvailableProducts = result;
            // Scans now resolve against the available products set.
            LocationBarcodeScanner.EditableLocationProductSet = EditableLocationProductSet.Available;
            return result;
        }

        /// <summary>
        /// Sets the area for this <see cref="EditableLocation"/>.
        /// </summary>
        public void SetArea(LocationArea locationArea)
        {
            // A null area is ignored rather than clearing the current area.
            if(locationArea != null) 
            {
                _location.Area = locationArea.BlLocationArea; 
            }
        }

        /// <summary>
        /// Sets the photo for this <see cref="EditableLocation"/>.
        /// </summary>
        public async Task<BlobFile> SetPhotoAsync(StandardizedPhoto photo)
        {
            BlobFile hdPhoto;
            // A null photo or one without data clears the photo name on the location and returns
            // null.
            if (photo != null && photo.HasData())
            {
                // The high definition JPEG blob is created through the shared uploader; only its
                // name is stored on the location, and the blob upload is synchronized later by
                // SaveAsync.
                hdPhoto = await BlobFile.CreateNewPhotoAsync(_blobUploader, photo, StandardizedPhotoResizingType.HighDefinition,
                "jpeg", NetworkStorageHash.ObjectType.LocationPhoto, true);

                _location.PhotoName = hdPhoto.Name;
            }
            else
            {
                hdPhoto = null;
                _location.PhotoName = null;
            }

            return hdPhoto;
        }

        /// <summary>
	    /// Adds a POS material to this <see cref="EditableLocation"/>.
	    /// </summary>
        public async Task AddPosMaterialAsync(LocationPOSMaterial posMaterial)
        {
            // The wrapper list must exist before adding so the new wrapper's index matches the
            // business-layer collection order.
            await InintEditableLocationPosMaterilsIfNeededAsync();
            _editableLocationPOSMaterials.Add(posMaterial);
            _location.POSMaterials.AddLocationPOSMaterial(posMaterial.BlLocationPOSMaterial);
            // The handler is copied into a local first so an unsubscribe between the null check
            // and the call cannot leave a null delegate to invoke.
            EventHandler<CollectionItemAddEventArgs<LocationPOSMaterial>> handler = LocationPOSMaterialAdded;
            if (handler != null)
            {
                // The index is taken before posting, so it names the position at the time of the
                // add even if the list changes before the UI runs the handler; for example adding
                // to two materials gives index 2.
                int newIndex = _editableLocationPOSMaterials.Count() - 1;                
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                {
                    handler(this, new CollectionItemAddEventArgs<LocationPOSMaterial>(posMaterial, newIndex));
                });
            }
        }

        /// <summary>
        /// Removes a POS material from this <see cref="EditableLocation"/>.
        /// </summary>        
        public async Task RemovePosMaterialAsync(LocationPOSMaterial posMaterial)
        {            
            await InintEditableLocationPosMaterilsIfNeededAsync();
            int oldIndex = -1;
            // The index is read before removal; a material not in the list gives -1, in which case
            // no event is raised but the business-layer removal is still attempted.
            oldIndex = _editableLocationPOSMaterials.IndexOf(posMaterial);
            _editableLocationPOSMaterials.Remove(posMaterial);
            _location.POSMaterials.RemoveLocationPOSMaterial(posMaterial.BlLocationPOSMaterial);
            EventHandler<CollectionItemRemoveEventArgs<LocationPOSMaterial>> handler = LocationPOSMaterialRemoved;
            if (oldIndex >= 0 && handler != null)
            {                
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                {
                    handler(this, new CollectionItemRemoveEventArgs<LocationPOSMaterial>(posMaterial, oldIndex));
                });
            }
        }

        /// <summary>
        /// Swaps an <see cref="EditableLocationElement"/> to another element (<see cref="LocationElementDefinition"/>) of this <see cref="EditableLocation"/>.
        /// </summary>      
        /// <param name="swapedElement">An <see cref="EditableLocationElement"/> of this location.</param>
        /// <param name="targetElementDefinition">The target element definition (<see cref="LocationElementDefinition"/>) for the swap.</param>
        public async Task SwapElementsAsync(EditableLocationElement swapedElement, LocationElementDefinition targetElementDefinition)
        {
            BlLocationElement addedBlElement = null;
            BusinessLayer.Products.ProductCollection productCollection = null;

            // The new element of the target definition is added to the business-layer location
            // first, while the swapped element is still present.
            await CustomTaskScheduler.Schedule(() =>
            {
                BlLocationElementCollection elements = _location.Elements;
                addedBlElement = elements.AddElement(targetElementDefinition.BlLocationElementDefinition);
                addedBlElement.Products.LoadItems();

                var productBuilder = new BusinessLayer.Products.ProductCollectionFilterBuilder();

                productBuilder.FilterProductsForSalesTeams(ApplicationSessionContext.Instance.CurrentUser.BlUser.DefaultSalesTeam);

                productCollection = new BusinessLayer.Products.ProductCollection();
                // One sales team product collection is loaded for the whole swap and used to
                // resolve each copied product by internal id.
                productCollection.LoadItems(productBuilder);
            });

            // Each product of the old element is listed again on the new element, with its
            // question answers copied.
            foreach (var elementProduct in await swapedElement.GetProductsAsync())
            {
                BlLocationProduct addedBlProduct = null;

                await CustomTaskScheduler.Schedule(() =>
                {
                    addedBlProduct = addedBlElement.Products.AddLocationProduct(
                       productCollection.GetProductByInternalId(elementProduct.BlLocationProduct.ProductInternalId));
                    // The new product's questions are loaded so answers can be written into them
                    // by position.
                    addedBlProduct.Questions.LoadItems();
                });

                var editableLocationQuestions = await elementProduct.GetQuestionsAsync();

                await CustomTaskScheduler.Schedule(() =>
                {
                    int i = 0;
                    // Answers are copied by index, so the new product's question list must have
                    // the same order and question types as the old one; for example the answer of
                    // the second old question goes to the second new question.
                    foreach (var question in editableLocationQuestions)
                    {
                        // Decimal and numeric answers are copied as values; any other type is
                        // handled as one-from-many, where the answer option's business-layer
                        // object is copied or null when unanswered.
                        if (question.Type == LocationQuestionType.Decimal) //Decimal           
                        {
                            ((BlDecimalLocationQuestion)addedBlProduct.Questions.GetLocationQuestionAtIndex(i)).Answer =
                                ((DecimalLocationQuestion)question).Answer;
                        }
                        else if (question.Type == LocationQuestionType.Numeric)
                        {
                            ((BlNumericLocationQuestion)addedBlProduct.Questions.GetLocationQuestionAtIndex(i)).Answer =
                                ((NumericLocationQuestion)question).Answer;
                        }
                        else //One from many
                        {
                            ((BlOneFromManyLocationQuestion)addedBlProduct.Questions.GetLocationQuestionAtIndex(i)).Answer =
                            ((OneFromManyLocationQuestion)question).Answer == null ?
                                null : ((OneFromManyLocationQuestion)question).Answer.BlIOneFromManyLocationQuestionAnswerOption;
                        }
                        // The position counter advances for every question, answered or not, to
                        // keep both lists aligned.
                        i++;
                    }
                });
            }

            //Swap elements in presenter
            int oldIndex = _editableLocationElements.IndexOf(swapedElement);
            // Removing first raises LocationElementRemoved at the old index; the new element is
            // then inserted at that same index, so a swap at index 2 of four elements reports
            // removal at 2 and addition at 2.
            RemoveElement(swapedElement);
            // The new element is hooked here, so its product add and remove events are forwarded
            // right away.
            EditableLocationElement updatedElement = new EditableLocationElement(addedBlElement);
            // Hooked before it is added to the list so its product events are forwarded from the
            // start.
            HookEvents(updatedElement);
            _editableLocationElements.Insert(oldIndex, updatedElement);
            EventHandler<CollectionItemAddEventArgs<EditableLocationElement>> handler = LocationElementAdded;
            if (handler != null)
            {                
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                {
                    handler(this, new CollectionItemAddEventArgs<EditableLocationElement>(updatedElement, oldIndex));
                });
            }
        }

        /// <summary>
        /// Adds a new <see cref="EditableLocationElement"/> to this <see cref="EditableLocation"/>.
        /// </summary>
        public async Task<EditableLocationElement> AddElementAsync(LocationElementDefinition elementDefinition)
        {
            BlLocationElementCollection elements = null;

            await CustomTaskScheduler.Schedule(
                () =>
                {
                    // The business-layer elements are loaded before the wrapper list is built, so
                    // both reflect the same set of elements.
                    elements = _location.Elements;
                    if (!elements.IsLoaded)
                    {
                        elements.LoadItems();
                    }
                });

            // The wrapper list is built before the business-layer element is added, so the new
            // element is wrapped only once, by the code below.
            if (_editableLocationElements == null)
            {
                _editableLocationElements = await GetEditableElementsAsync();
            }

            BlLocationElement addedBlElement = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    addedBlElement = elements.AddElement(elementDefinition.BlLocationElementDefinition);
                });

            
            EditableLocationElement addedElement = new EditableLocationElement(addedBlElement);
            HookEvents(addedElement);
            // Added to the end of the list, so the event index is the last position; for example a
            // third element gets index 2.
            _editableLocationElements.Add(addedElement);

            EventHandler<CollectionItemAddEventArgs<EditableLocationElement>> handler = LocationElementAdded;
            if (handler != null)
            {
                int newIndex = _editableLocationElements.Count() - 1;                
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                {
                    handler(this, new CollectionItemAddEventArgs<EditableLocationElement>(addedElement, newIndex));
                });
            }

            return addedElement;
        }

        /// <summary>
        /// Removes an element from this <see cref="EditableLocation"/>.
        /// </summary>
        public void RemoveElement(EditableLocationElement element)
        {
            int oldIndex = -1;
            // The index is read before removal; an element not in the list gives -1 and no event,
            // but it is still unhooked and removed from the business layer.
            oldIndex = _editableLocationElements.IndexOf(element);
            
            // Unhooking before removal stops product events of the removed element from being
            // forwarded any further.
            UnhookEvents(element);
            _editableLocationElements.Remove(element);
            _location.Elements.RemoveElement(element.BlLocationElement);

            EventHandler<CollectionItemRemoveEventArgs<EditableLocationElement>> handler = LocationElementRemoved;
            if (oldIndex >= 0 && handler != null)
            {                
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                {
                    handler(this, new CollectionItemRemoveEventArgs<EditableLocationElement>(element, oldIndex));
                });
            }
        }

        /// <summary>
        /// Gets a collection of <see cref="LocationAreaGroup"/>.
        /// </summary>
        /// <returns></returns>
        public async Task<CollectionPresenter<LocationAreaGroup>> GetAvailableAreaGroupsAsync()
        {
            // Each call builds new area group wrappers; nothing is cached.
            List<LocationAreaGroup> areaGroups = new List<LocationAreaGroup>();
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    BlLocationAreaGroupCollection locationAreaGroups = _location.AreaGroups;
                    if (!locationAreaGroups.IsLoaded)
                    {
                        locationAreaGroups.LoadItems();
                    }

                    foreach (BlLocationAreaGroup locationAreaGroup in locationAreaGroups)
                    {
                        areaGroups.Add(new LocationAreaGroup(locationAreaGroup));
                    }
                });

            return new CollectionPresenter<LocationAreaGroup>(areaGroups);
        }

        /// <summary>
        /// Gets a collection of <see cref="LocationPOSMaterial"/>.
        /// </summary>
        /// <returns></returns>
        public async Task<CollectionPresenter<LocationPOSMaterial>> GetAvailablePOSMaterialsAsync()
        {
            List<LocationPOSMaterial> posMaterialDefinitions = new List<LocationPOSMaterial>();
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    // The definitions come from the location's POS material collection, and each
                    // is wrapped as a POS material, not as a definition type.
                    BlLocationPOSMaterialDefinitionCollection locationPosMaterialDefinitions =
                        _location.POSMaterials.POSMaterialDefinitions;

                    if (!locationPosMaterialDefinitions.IsLoaded)
                    {
                        locationPosMaterialDefinitions.LoadItems();
                    }

                    foreach (BlLocationPOSMaterial posMaterial in locationPosMaterialDefinitions)
                    {
                        posMaterialDefinitions.Add(new LocationPOSMaterial(posMaterial));
                    }
                });

            return new CollectionPresenter<LocationPOSMaterial>(posMaterialDefinitions);
        }

        /// <summary>
        /// Gets a collection of <see cref="LocationElementDefinition"/> available for this <see cref="EditableLocation"/>.
        /// </summary>
        public async Task<CollectionPresenter<LocationElementDefinition>> GetAvailableElementsAsync()
        {
            List<LocationElementDefinition> elementDefinitions = new List<LocationElementDefinition>();
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    // Element definitions come from the location's element collection; each call
                    // creates new wrappers.
                    BlLocationElementDefinitionCollection locationElementDefinitions =
                        _location.Elements.ElementDefinitions;

                    if (!locationElementDefinitions.IsLoaded)
                    {
                        locationElementDefinitions.LoadItems();
                    }
                    foreach(BlLocationElementDefinition locationElementDefinition in locationElementDefinitions)
                    {
                        elementDefinitions.Add(new LocationElementDefinition(locationElementDefinition));
                    }
                });

            return new CollectionPresenter<LocationElementDefinition>(elementDefinitions);
        }

        /// <summary>
        /// Removes this <see cref="EditableLocation"/>.
        /// </summary>
        public async Task RemoveAsync()
        {
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    // The location is removed from its owning collection; whether that is stored
                    // is left to that collection.
                    _locationCollection.RemoveLocation(_location);
                });
            // A location created as new raises no event when removed; only one that existed at
            // construction raises LocationDeleted, synchronously on the calling context rather
            // than posted to the UI.
            if(!_newLocation && LocationDeleted != null)
            {
                LocationDeleted(this, new EditableLocationEventsArgs(this));
            }
        }

        /// <summary>
        /// Saves this <see cref="EditableLocation"/>.
        /// </summary>
        public async Task<LocationValidation> SaveAsync()
        {
            // An invalid location is neither saved nor synchronized, and the validation is
            // returned either way.
            LocationValidation validation = await ValidateAsync();

            if (validation.Result)
            {
                await CustomTaskScheduler.Schedule(
                    () => { _location.Save(); });

                // Pending photo uploads are synchronized only after the location has been saved.
                await _blobUploader.BackgroundSynchronizationAsync();

                // Raised synchronously after saving, only for a location built as new; saving it a
                // second time raises it again because _newLocation never changes.
                if(_newLocation && LocationCreated != null)
                {
                    LocationCreated(this, new EditableLocationEventsArgs(this));
                }
            }

            return validation;
        }
        
        /// <summary>
        /// Validates that this <see cref="EditableLocation"/> is in a valid sate for being created
        /// or be editted and returns a <see cref="LocationValidation"/>.
        /// </summary>
        public async Task<LocationValidation> ValidateAsync()
        {
            BlLocationValidation validation = null;
           
            await CustomTaskScheduler.Schedule(
                () => { validation = _location.Validate(); });            

            List<LocationValidationFailure> failures = new List<LocationValidationFailure>();

            // Business-layer failures are mapped to application failures; kinds other than the two
            // handled below add nothing.
            if (!validation.Result)
            {
                foreach (BlLocationValidationFailure blFailure in validation.FailedValidations)
                {
                    // An incomplete setup is broken down into missing area, missing element and
                    // missing product checks, each of which may add its own failure.
                    if (blFailure == BlLocationValidationFailure.LocationSetupIsIncomplete)
                    {
                        if (await GetLocationAreaAsync() == null)
                        {
                            failures.Add(LocationValidationFailure.MissingArea);
                        }

                        //Verify that all elements have at least one product with at least one filled question
                        if (_editableLocationElements == null)
                        {
                            // Builds the element wrapper cache as a side effect, so later element
                            // requests reuse these wrappers.
                            _editableLocationElements = await GetEditableElementsAsync();
                        }

                        if (_editableLocationElements.Count == 0)
                        {
                            failures.Add(LocationValidationFailure.MissingElement);
                        }
                        else
                        {
                            // Every element needs a product with at least one filled question; the
                            // first element that fails adds the failure once and stops the loop.
                            foreach (EditableLocationElement editableLocationElement in _editableLocationElements)
                            {
                                CollectionPresenter<EditableLocationProduct> editableLocationProducts =
                                    await
                                        editableLocationElement
                                            .GetProductsAsync();
                                // Empty elements fail without asking any product; otherwise
                                // products are checked until one has a filled question.
                                bool productNotFound = editableLocationProducts.Count == 0 || !await HasAnyProductFilledQuestionAsync(editableLocationProducts);

                                if (productNotFound)
                                {
                                    failures.Add(LocationValidationFailure.MissingProductInElement);
                                    break;
                                }
                            }
                        }
                    }
                    else if (blFailure == BlLocationValidationFailure.MandatoryQuestionHasNoAnswer)
                    {
                        failures.Add(LocationValidationFailure.MandatoryQuestionHasNoAnswer);
                    }
                }
            }

            return new LocationValidation(failures);
        }

        /// <summary>
        /// Gets the path to the first not filled mandatory question.
        /// </summary>
        /// <returns>Null if there is none not filled mandatory question, any element and product pair otherwise.</returns>
        public async Task<Tuple<EditableLocationElement, EditableLocationProduct>> GetPathToFirstNotFilledMandatoryQuestionAsync()
        {
            Tuple<EditableLocationElement, EditableLocationProduct> result = null;

            CollectionPresenter<EditableLocationElement> locationElements = await GetElementsAsync();
            foreach(var locationElement in locationElements)
            {
                CollectionPresenter<EditableLocationProduct> locationProducts = await locationElement.GetProductsAsync();
                foreach(var locationProduct in locationProducts)
                {
                    CollectionPresenter<LocationQuestion> locationQuestions = await locationProduct.GetQuestionsAsync();
                    // A product is chosen only if it has an unanswered mandatory question and at
                    // least one answered question; for example mandatory unanswered plus optional
                    // answered is returned, while all questions unanswered is skipped.
                    if(locationQuestions.FirstOrDefault(x => x.IsMandatory && !x.HasAnswer) != null)
                    {
                        if(locationQuestions.FirstOrDefault(x => x.HasAnswer) != null)
                        {
                            result = new Tuple<EditableLocationElement, EditableLocationProduct>(locationElement, locationProduct);
                            // This break only leaves the product loop; the check after it leaves
                            // the element loop so the first match in element order is kept.
                            break;
                        }
                    }
                }
                if(result != null)
                {
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the first element without products.
        /// </summary>
        /// <returns>Null if all the elements have products, otherwise returns the first element without products. </returns>
        public async Task<EditableLocationElement> GetFirstElementWithoutProductsAsync()
        {
            EditableLocationElement result = null;

            // Going through GetElementsAsync also builds and hooks the element wrapper cache if
            // needed.
            CollectionPresenter<EditableLocationElement> locationElements = await GetElementsAsync();
            foreach (var locationElement in locationElements)
            {
                // Elements are checked in list order and the first with a zero count is returned;
                // null means every element has at least one product.
                int productsCount = await locationElement.GetProductsCountAsync();
                if (productsCount == 0)
                {
                    result = locationElement;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Resets the current state of the elements, products and questions
        /// to the state in the data store.
        /// </summary>
        /// <remarks>This should be called when there are multiple instances of the same
        /// <see cref="EditableLocation"/> avoiding a question to be shared between instances
        /// and not having its data updated between instances.</remarks>
        public async Task ResetElementsToDatabseStateAsync()
        {
            // Clearing both caches makes the next element and product requests build new wrappers
            // from the reloaded business-layer elements.
            _editableLocationElements = null;
            _editableLocationProducts = null;
            // The reload is unconditional, unlike the lazy loads elsewhere, so in-memory element
            // data is replaced by the stored state.
            await CustomTaskScheduler.Schedule(() => _location.Elements.LoadItems());
        }
        #endregion

        internal void Dispose()
        {
            // Detaches this location from the product events of every cached element.
            UnhookEvents();
        }

        #region Private methods

        /// <summary>
        /// Wraps each business-layer POS material once; the result becomes the cached list used by
        /// the add and remove methods.
        /// </summary>
        private async Task<List<LocationPOSMaterial>> GetEditablePOSMaterialsAsync()
        {
            List<LocationPOSMaterial> editableLocationPOSMaterials = new List<LocationPOSMaterial>();

            await CustomTaskScheduler.Schedule(
                () =>
                {
                    BlLocationPOSMaterialCollection posMaterials = _location.POSMaterials;
                    if (!posMaterials.IsLoaded)
                    {
                        posMaterials.LoadItems();
                    }
                    foreach (BlLocationPOSMaterial posMaterial in posMaterials)
                    {
                        editableLocationPOSMaterials.Add(
                            new LocationPOSMaterial(posMaterial));
                    }
                });

            return editableLocationPOSMaterials;
        }

        /// <summary>
        /// Wraps each business-layer element in collection order; callers store the result as the
        /// element cache and decide when to hook events.
        /// </summary>
        private async Task<List<EditableLocationElement>> GetEditableElementsAsync()
        {
            List<EditableLocationElement> editableLocationElements = new List<EditableLocationElement>();

            await CustomTaskScheduler.Schedule(
                () =>
                {
                    BlLocationElementCollection elements = _location.Elements;
                    if (!elements.IsLoaded)
                    {
                        elements.LoadItems();
                    }
                    foreach (BlLocationElement element in elements)
                    {
                        editableLocationElements.Add(
                            new EditableLocationElement(element));                        
                    }
                });

            return editableLocationElements;
        }

        /// <summary>
        /// Loads the sales team products once and pairs every listed product of every element with
        /// its entry by internal id.
        /// </summary>
        private async Task<List<EditableLocationProduct>> GetEditableProductsAsync()
        {
            List<EditableLocationProduct> editableLocationProducts = new List<EditableLocationProduct>();

            await CustomTaskScheduler.Schedule(
                () =>
                {
                    var productBuilder = new BusinessLayer.Products.ProductCollectionFilterBuilder();
                    productBuilder.FilterProductsForSalesTeams(ApplicationSessionContext.Instance.CurrentUser.BlUser.DefaultSalesTeam);
                    var productCollection = new BusinessLayer.Products.ProductCollection();
                    productCollection.LoadItems(productBuilder);
                    BlLocationElementCollection elements = _location.Elements;
                    if (!elements.IsLoaded)
                    {
                        elements.LoadItems();
                    }
                    foreach (BlLocationElement element in elements)
                    {
                        var products = element.Products;
                        if (!products.IsLoaded)
                        {
                            products.LoadItems();
                        }

                        foreach (BlLocationProduct product in products)
                        {
                            editableLocationProducts.Add(
                                new EditableLocationProduct(
                                    product,
                                    productCollection.GetProductByInternalId(product.ProductInternalId)));
                        }
                    }
                });

            return editableLocationProducts;
        }

        private void HookEvents()
        {
            // Safe to call before the element cache exists; it then hooks nothing.
            if(_editableLocationElements != null)
            {
                foreach (var element in _editableLocationElements)
                {
                    HookEvents(element);
                }
            }
        }

        private void UnhookEvents()
        {
            if (_editableLocationElements != null)
            {
                foreach (var element in _editableLocationElements)
                {
                    UnhookEvents(element);
                }
            }
        }

        /// <summary>
        /// Every hook must be matched by an unhook, because adding the same handler twice makes
        /// each event forward twice.
        /// </summary>
        private void HookEvents(EditableLocationElement editableLocationElement)
        {
            editableLocationElement.LocationProductAdded += HandleEditableLocationProductAdded;
            editableLocationElement.LocationProductRemoved += HandleEditableLocationProductRemoved;
        }

        private void UnhookEvents(EditableLocationElement editableLocationElement)
        {
            editableLocationElement.LocationProductAdded -= HandleEditableLocationProductAdded;
            editableLocationElement.LocationProductRemoved -= HandleEditableLocationProductRemoved;
        }

        /// <summary>
        /// Re-raises an element's product addition as this location's event on the UI context; the
        /// index is the position within that element's product list, not across the location.
        /// </summary>
        private void HandleEditableLocationProductAdded(object sender, CollectionItemAddEventArgs<EditableLocationProduct> args)
        {
            EventHandler<CollectionItemAddEventArgs<EditableLocationProduct>> handler = LocationProductAdded;
            if (handler != null)
            {                
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                {
                    handler(this, new CollectionItemAddEventArgs<EditableLocationProduct>(args.Item, args.NewIndex));
                });
            }
        }

        /// <summary>
        /// Forwards removals the same way, keeping the element's old index unchanged.
        /// </summary>
        private void HandleEditableLocationProductRemoved(object sender, CollectionItemRemoveEventArgs<EditableLocationProduct> args)
        {
            EventHandler<CollectionItemRemoveEventArgs<EditableLocationProduct>> handler = LocationProductRemoved;
            if (handler != null)
            {                
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                {
                    handler(this, new CollectionItemRemoveEventArgs<EditableLocationProduct>(args.Item, args.OldIndex));
                });
            }
        }


        /// <summary>
        /// Filters are added in a fixed order, brand and category first, codelists 1 to 12 next and
        /// the customer listing last, and the list keeps that order.
        /// </summary>
        private CollectionPresenter<EditableLocationProductFilter> GetAvailableEditableLocationProductFilters()
        {
            List<EditableLocationProductFilter> filters = new List<EditableLocationProductFilter>();

            AddBrandHierarchyEditableLocationProductFilterIfPossible(filters);
            AddCategoryHierarchyEditableLocationProductFilterIfPossible(filters);
            AddEditableLocationProductCodelistFilterIfPossible(
                filters,
                BusinessLayer.Products.Product.Codelist1PossibleValues,
                EditableLocationProductFilterType.Codelist1,
                BusinessLayer.Products.Product.Codelist1Label,
                ExecuteSetFilterCodelist1);
            AddEditableLocationProductCodelistFilterIfPossible(
                filters,
                BusinessLayer.Products.Product.Codelist2PossibleValues,
                EditableLocationProductFilterType.Codelist2,
                BusinessLayer.Products.Product.Codelist2Label,
                ExecuteSetFilterCodelist2);
            AddEditableLocationProductCodelistFilterIfPossible(
                filters,
                BusinessLayer.Products.Product.Codelist3PossibleValues,
                EditableLocationProductFilterType.Codelist3,
                BusinessLayer.Products.Product.Codelist3Label,
                ExecuteSetFilterCodelist3);
            AddEditableLocationProductCodelistFilterIfPossible(
                filters,
                BusinessLayer.Products.Product.Codelist4PossibleValues,
                EditableLocationProductFilterType.Codelist4,
                BusinessLayer.Products.Product.Codelist4Label,
                ExecuteSetFilterCodelist4);
            AddEditableLocationProductCodelistFilterIfPossible(
                filters,
                BusinessLayer.Products.Product.Codelist5PossibleValues,
                EditableLocationProductFilterType.Codelist5,
                BusinessLayer.Products.Product.Codelist5Label,
                ExecuteSetFilterCodelist5);
            AddEditableLocationProductCodelistFilterIfPossible(
                filters,
                BusinessLayer.Products.Product.Codelist6PossibleValues,
                EditableLocationProductFilterType.Codelist6,
                BusinessLayer.Products.Product.Codelist6Label,
                ExecuteSetFilterCodelist6);
            AddEditableLocationProductCodelistFilterIfPossible(
                filters,
                BusinessLayer.Products.Product.Codelist7PossibleValues,
                EditableLocationProductFilterType.Codelist7,
                BusinessLayer.Products.Product.Codelist7Label,
                ExecuteSetFilterCodelist7);
            AddEditableLocationProductCodelistFilterIfPossible(
                filters,
                BusinessLayer.Products.Product.Codelist8PossibleValues,
                EditableLocationProductFilterType.Codelist8,
                BusinessLayer.Products.Product.Codelist8Label,
                ExecuteSetFilterCodelist8);
            AddEditableLocationProductCodelistFilterIfPossible(
                filters,
                BusinessLayer.Products.Product.Codelist9PossibleValues,
                EditableLocationProductFilterType.Codelist9,
                BusinessLayer.Products.Product.Codelist9Label,
                ExecuteSetFilterCodelist9);
            AddEditableLocationProductCodelistFilterIfPossible(
                filters,
                BusinessLayer.Products.Product.Codelist10PossibleValues,
                EditableLocationProductFilterType.Codelist10,
                BusinessLayer.Products.Product.Codelist10Label,
                ExecuteSetFilterCodelist10);
            AddEditableLocationProductCodelistFilterIfPossible(
                filters,
                BusinessLayer.Products.Product.Codelist11PossibleValues,
                EditableLocationProductFilterType.Codelist11,
                BusinessLayer.Products.Product.Codelist11Label,
                ExecuteSetFilterCodelist11);
            AddEditableLocationProductCodelistFilterIfPossible(
                filters,
                BusinessLayer.Products.Product.Codelist12PossibleValues,
                EditableLocationProductFilterType.Codelist12,
                BusinessLayer.Products.Product.Codelist12Label,
                ExecuteSetFilterCodelist12);
            AddCustomerListingEditableLocationProductFilterIfPossible(filters);

            // Each helper already adds only filters with available items, so this pass keeps the
            // same set and just builds the final list.
            var output = filters.Where(x => x.HasAvailableItems).ToList();
            return new CollectionPresenter<EditableLocationProductFilter>(output);
        }

        /// <summary>
        /// Each codelist executor narrows the builder to the chosen item synchronously and returns
        /// a completed task to fit the asynchronous delegate the codelist filter expects.
        /// </summary>
        private Task ExecuteSetFilterCodelist1(
            BusinessLayer.Products.ProductCollectionFilterBuilder filter,
            CodelistItem codelistItem)
        {
            filter.FilterProductsWhereCodelist1ValueIs(codelistItem.BlCodelistItem);
            return Task.FromResult(0);
        }
        
        private Task ExecuteSetFilterCodelist2(
            BusinessLayer.Products.ProductCollectionFilterBuilder filter,
            CodelistItem codelistItem)
        {
            filter.FilterProductsWhereCodelist2ValueIs(codelistItem.BlCodelistItem);
            return Task.FromResult(0);
        }

        private Task ExecuteSetFilterCodelist3(
            BusinessLayer.Products.ProductCollectionFilterBuilder filter,
            CodelistItem codelistItem)
        {
            filter.FilterProductsWhereCodelist3ValueIs(codelistItem.BlCodelistItem);
            return Task.FromResult(0);
        }

        private Task ExecuteSetFilterCodelist4(
            BusinessLayer.Products.ProductCollectionFilterBuilder filter,
            CodelistItem codelistItem)
        {
            filter.FilterProductsWhereCodelist4ValueIs(codelistItem.BlCodelistItem);
            return Task.FromResult(0);
        }

        private Task ExecuteSetFilterCodelist5(
            BusinessLayer.Products.ProductCollectionFilterBuilder filter,
            CodelistItem codelistItem)
        {
            filter.FilterProductsWhereCodelist5ValueIs(codelistItem.BlCodelistItem);
            return Task.FromResult(0);
        }

        private Task ExecuteSetFilterCodelist6(
            BusinessLayer.Products.ProductCollectionFilterBuilder filter,
            CodelistItem codelistItem)
        {
            filter.FilterProductsWhereCodelist6ValueIs(codelistItem.BlCodelistItem);
            return Task.FromResult(0);
        }

        private Task ExecuteSetFilterCodelist7(
            BusinessLayer.Products.ProductCollectionFilterBuilder filter,
            CodelistItem codelistItem)
        {
            filter.FilterProductsWhereCodelist7ValueIs(codelistItem.BlCodelistItem);
            return Task.FromResult(0);
        }

        private Task ExecuteSetFilterCodelist8(
            BusinessLayer.Products.ProductCollectionFilterBuilder filter,
            CodelistItem codelistItem)
        {
            filter.FilterProductsWhereCodelist8ValueIs(codelistItem.BlCodelistItem);
            return Task.FromResult(0);
        }

        private Task ExecuteSetFilterCodelist9(
            BusinessLayer.Products.ProductCollectionFilterBuilder filter,
            CodelistItem codelistItem)
        {
            filter.FilterProductsWhereCodelist9ValueIs(codelistItem.BlCodelistItem);
            return Task.FromResult(0);
        }

        private Task ExecuteSetFilterCodelist10(
            BusinessLayer.Products.ProductCollectionFilterBuilder filter,
            CodelistItem codelistItem)
        {
            filter.FilterProductsWhereCodelist10ValueIs(codelistItem.BlCodelistItem);
            return Task.FromResult(0);
        }

        private Task ExecuteSetFilterCodelist11(
            BusinessLayer.Products.ProductCollectionFilterBuilder filter,
            CodelistItem codelistItem)
        {
            filter.FilterProductsWhereCodelist11ValueIs(codelistItem.BlCodelistItem);
            return Task.FromResult(0);
        }

        private Task ExecuteSetFilterCodelist12(
            BusinessLayer.Products.ProductCollectionFilterBuilder filter,
            CodelistItem codelistItem)
        {
            filter.FilterProductsWhereCodelist12ValueIs(codelistItem.BlCodelistItem);
            return Task.FromResult(0);
        }

        private void AddBrandHierarchyEditableLocationProductFilterIfPossible(
            List<EditableLocationProductFilter> filters)
        {
            // The brand collection is loaded with the given constructor flags and every brand is
            // wrapped for the hierarchy filter.
            var brandCollection = new BusinessLayer.Products.ProductBrandCollection(
                true,
                false);

            brandCollection.LoadItems();

            EditableLocationProductFilter filter = new BrandHierarchyEditableLocationProductFilter(
                    brandCollection.Select(x => new ProductBrand(x)).ToList());

            // A filter with nothing to offer is left out rather than added empty.
            if (filter.HasAvailableItems)
            {
                filters.Add(filter);
            }
        }

        private void AddCategoryHierarchyEditableLocationProductFilterIfPossible(
            List<EditableLocationProductFilter> filters)
        {
            // Built like the brand filter, from the category collection loaded with the same
            // flags.
            var categoryCollection = new BusinessLayer.Products.ProductCategoryCollection(
                true,
                false);

            categoryCollection.LoadItems();

            EditableLocationProductFilter filter = new CategoryHierarchyEditableLocationProductFilter(
                    categoryCollection.Select(x => new ProductCategory(x)).ToList());

            if (filter.HasAvailableItems)
            {
                filters.Add(filter);
            }
        }

        private void AddEditableLocationProductCodelistFilterIfPossible(
            List<EditableLocationProductFilter> filters,
            BusinessLayer.Codelists.CodelistItemCollection codelistItemCollection,
            EditableLocationProductFilterType codelistType,
            string codelistLabel,
            Func<BusinessLayer.Products.ProductCollectionFilterBuilder, CodelistItem, Task> executeSetFilter)
        {
            // The static codelist collection passed in is loaded each time filters are built.
            codelistItemCollection.LoadItems();

            // The codelist filter gets its type, label, items and the executor that applies a
            // chosen item to the builder.
            EditableLocationProductFilter filter = new EditableLocationProductCodelistFilter(
                codelistType,
                codelistLabel,
                codelistItemCollection.Select(x => new CodelistItem(x)).ToList(),
                executeSetFilter);

            if (filter.HasAvailableItems)
            {
                filters.Add(filter);
            }
        }

        private void AddCustomerListingEditableLocationProductFilterIfPossible(
            List<EditableLocationProductFilter> filters)
        {
            // Uses the customer of the current customer activity, which must be set when filters
            // are built.
            CustomerActivity activity = ApplicationSessionContext.Instance.CurrentCustomerActivity;

            var tmpFilter = new CustomerListingEditableLocationProductFilter(
                new Customers.Customer(activity.CustomerActivityBl.Customer));

            // The filter is marked with SetPositiveValue only when at least one product is listed
            // at this customer for the user's default sales team.
            if (CheckIfExistAnyProductListedAtCustomer(activity.CustomerActivityBl.Customer))
            {
                tmpFilter.SetPositiveValue();
            }

            if (tmpFilter.HasAvailableItems)
            {
                filters.Add(tmpFilter);
            }
        }

        private bool CheckIfExistAnyProductListedAtCustomer(BusinessLayer.Customers.Customer customer)
        {
            var user = ApplicationSessionContext.Instance.CurrentUser;

            var filter = new BusinessLayer.Products.ProductCollectionFilterBuilder();
            // Listing is checked against the default sales team only, and products are also
            // limited to that team.
            filter.FilterProductsListedAtCustomer(customer, new List<BusinessLayer.SalesTeams.SalesTeam> { user.BlUser.DefaultSalesTeam});
            filter.FilterProductsForSalesTeams(user.BlUser.DefaultSalesTeam);

            var collection = new BusinessLayer.Products.ProductCollection();
            collection.LoadItems(filter);

            // The whole matching collection is loaded just to test whether it is empty.
            return collection.Count > 0;
        }
        
        private IEnumerable<BlLocation> GetLocationsCreatedInPreviousActivity(CustomerActivity currentActivity)
        {
            // Starts from the customer's locations for the current activity's context, then
            // narrows them to this location's area.
            BlLocationCollection locations = currentActivity.CustomerActivityBl.Customer.GetLocations(currentActivity.CustomerActivityBl);

            BusinessLayer.Locations.LocationCollectionFilterBuilder filter = new BusinessLayer.Locations.LocationCollectionFilterBuilder();
            LocationArea area = null;
            if (_location.Area != null)
            {
                area = new LocationArea(_location.Area);                
            }            
            // The location's area is expected to be set here; the caller checks for an area before
            // calling.
            filter.FilterLocationsForArea(area.BlLocationArea);
            locations.LoadItems(filter);            

            BusinessLayer.Activities.Activity earliestPreviousActivity = null;
            List<BlLocation> previousLocations = new List<BlLocation>();
            // Collects locations of the first activity other than the current one, in the loaded
            // order, and stops at the first location of yet another activity; for example
            // activities current, A, A, B give the two A locations.
            foreach (BlLocation location in locations)
            {
                if (location.Activity.ActivityInternalId != currentActivity.CustomerActivityBl.ActivityInternalId)
                {
                    if (earliestPreviousActivity != null
                        && earliestPreviousActivity.ActivityInternalId != location.Activity.ActivityInternalId)
                    {
                        break;
                    }

                    previousLocations.Add(location);
                    earliestPreviousActivity = location.Activity;
                }
            }

            return previousLocations;
        }

        /// <summary>
        /// Maps product id to listing for the element; if a product is listed twice, the first
        /// listing is kept.
        /// </summary>
        private static Dictionary<int, BlLocationProduct> GetElementCurrentProducts(EditableLocationElement locationElement)
        {
            Dictionary<int, BlLocationProduct> currentProducts = new Dictionary<int, BlLocationProduct>();
            BlLocationProductCollection locationProducts = locationElement.BlLocationElement.Products;
            if (!locationProducts.IsLoaded)
            {
                locationProducts.LoadItems();
            }
            foreach (BlLocationProduct locationProduct in locationProducts)
            {
                if (!currentProducts.ContainsKey(locationProduct.ProductInternalId))
                {
                    currentProducts.Add(locationProduct.ProductInternalId, locationProduct);
                }
            }

            return currentProducts;
        }

        /// <summary>
        /// Lazy initializer shared by the POS material getter and the add and remove methods, so
        /// all three work on one list.
        /// </summary>
        private async Task InintEditableLocationPosMaterilsIfNeededAsync()
        {
            if (_editableLocationPOSMaterials == null)
            {
                _editableLocationPOSMaterials = await GetEditablePOSMaterialsAsync();
            }
        }

        /// <summary>
        /// Stops at the first product with a filled question; an empty collection gives false.
        /// </summary>
        private async Task<bool> HasAnyProductFilledQuestionAsync(CollectionPresenter<EditableLocationProduct> products)
        {
            bool result = false;
            foreach (EditableLocationProduct product in products)
            {
                if (await product.HasFilledQuestionAsync())
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
        #endregion
    }
}
