/*
 * Wraps a business-layer editable delivery movement for the application layer. Header properties
 * pass straight through to it, while business-layer reads and writes run inside
 * CustomTaskScheduler.Schedule, with results captured in locals before being wrapped. Delivery
 * items load lazily into _currentItems, and items without a serial number are also indexed by
 * product internal id in _addedItemsWithoutSn, so one product gets a single such line. Item
 * wrappers call back into this class to check serial number duplicates and to remove themselves
 * after reverting changes. SaveAsync validates, saves at most once, synchronizes the shared blob
 * uploader and then invokes the saved callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.ApplicationLayer.Infrastructure.Printing;
using Ixritec.ApplicationLayer.PrintTemplates;
using Ixritec.BusinessLayer.PosMaterials;
using BusinessLayerCodelists = Ixritec.BusinessLayer.Codelists;
using BusinessLayerProduct = Ixritec.BusinessLayer.Products;
using BusinessLayerInfrastructure = Ixritec.BusinessLayer.Infrastructure;
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.PosMaterials
{
    public class EditablePosMaterialDeliveryMovement : IDisposable
    {
        /// <summary>
        /// Serial-numbered materials that exist outside this movement; CheckDuplicateSerialNumber
        /// counts a match here as a duplicate even when no current item carries that serial number.
        /// </summary>
        private readonly List<BusinessLayer.PosMaterials.PosMaterialWithSerialNumber> _posMaterialsWithSerialNumber;
        /// <summary>
        /// Decides which serial number types GetAvailableProducts offers; see the two type filters
        /// there.
        /// </summary>
        private readonly EditablePosMaterialMovementAvailableType _availableType;
        private readonly BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovement _editablePosMaterialDeliveryMovement;
        /// <summary>
        /// Invoked with the wrapped movement after a successful save; InternalDispose sets it to
        /// null.
        /// </summary>
        private Func<PosMaterialDeliveryMovement, Task> _savedAction;
        /// <summary>
        /// Index of items without a serial number, keyed by product internal id. Null means items
        /// are not loaded yet, which is the trigger LoadDeliveryItemsIfNeeded checks;
        /// GetDeliveryItemsAsync rebuilds it on every call.
        /// </summary>
        private Dictionary<int, EditablePosMaterialDeliveryMovementItemWithoutSerialNumber> _addedItemsWithoutSn;
        /// <summary>
        /// Every item wrapper currently in the movement, of both serial number types; HasAnyItems,
        /// validation, duplicate checks and disposal all walk this list.
        /// </summary>
        private List<EditablePosMaterialDeliveryMovementItem> _currentItems;
        /// <summary>
        /// Cache of POS, non-combo product wrappers by product internal id, filled once, so
        /// repeated searches return the same wrapper instances.
        /// </summary>
        private Dictionary<int, PosMaterialProduct> _posMaterialProducts;
        private PosMaterialDeliveryMovementBarcodeProcessor _barcodeProcessor;
        private string _currentAvailableProductsFullTextSearch;
        /// <summary>
        /// Result of the latest GetAvailableProducts call; GetPosMaterialProduct searches only this
        /// list.
        /// </summary>
        private List<PosMaterialProduct> _currenPosMaterialProducts;
        /// <summary>
        /// Set before the business-layer save, so any later SaveAsync throws, including after a
        /// save that failed.
        /// </summary>
        private bool _alreadySaved;
        /// <summary>
        /// One uploader per instance, shared with every serial-numbered item wrapper; SaveAsync
        /// awaits its background synchronization after the business-layer save.
        /// </summary>
        private readonly BlobUploader _blobUploader;


        /// <summary>
        /// Only stores its arguments and creates the blob uploader; items and products are loaded
        /// on first use, not here.
        /// </summary>
        internal EditablePosMaterialDeliveryMovement(BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovement editablePosMaterialDeliveryMovement,Func<PosMaterialDeliveryMovement, Task> savedAction, List<BusinessLayer.PosMaterials.PosMaterialWithSerialNumber> posMaterialsWithSerialNumber, EditablePosMaterialMovementAvailableType availableType)
        {
            _editablePosMaterialDeliveryMovement = editablePosMaterialDeliveryMovement;
            _savedAction = savedAction;
            _posMaterialsWithSerialNumber = posMaterialsWithSerialNumber;
            _availableType = availableType;
            _blobUploader = new BlobUploader();
        }

        internal string CurrentAvailableProductsFullTextSearch { get { return _currentAvailableProductsFullTextSearch; } }

        public event EventHandler<BarcodeScannerDeliveryProductFoundEventArgs> BarcodeScannerProductFound;

        /// <summary>
        /// The enum cast maps by underlying numeric value, so both enums must keep matching values.
        /// </summary>
        public PosMaterialMovementType Type { get { return (Ixritec.ApplicationLayer.PosMaterials.PosMaterialMovementType)_editablePosMaterialDeliveryMovement.Type; } }

        public DateTime DeliveryDate {
            get { return _editablePosMaterialDeliveryMovement.ProposedDate; }
            set { _editablePosMaterialDeliveryMovement.ProposedDate = value; }
        }
        /// <summary>
        /// Each read builds a new CodelistItem around the business-layer value, so two reads return
        /// different instances; assigning null clears the value. The other five codelist properties
        /// work the same way.
        /// </summary>
        public CodelistItem Codelist1Value {
            get { return _editablePosMaterialDeliveryMovement.Codelist1Value != null ? new CodelistItem(_editablePosMaterialDeliveryMovement.Codelist1Value) : null; }
            set { _editablePosMaterialDeliveryMovement.Codelist1Value = value != null ? value.BlCodelistItem : null; }
        }
        public CodelistItem Codelist2Value {
            get { return _editablePosMaterialDeliveryMovement.Codelist2Value != null ? new CodelistItem(_editablePosMaterialDeliveryMovement.Codelist2Value) : null; }
            set { _editablePosMaterialDeliveryMovement.Codelist2Value = value != null ? value.BlCodelistItem : null; }
        }
        public CodelistItem Codelist3Value {
            get { return _editablePosMaterialDeliveryMovement.Codelist3Value != null ? new CodelistItem(_editablePosMaterialDeliveryMovement.Codelist3Value) : null; }
            set { _editablePosMaterialDeliveryMovement.Codelist3Value = value != null ? value.BlCodelistItem : null; }
        }
        public CodelistItem Codelist4Value {
            get { return _editablePosMaterialDeliveryMovement.Codelist4Value != null ? new CodelistItem(_editablePosMaterialDeliveryMovement.Codelist4Value) : null; }
            set { _editablePosMaterialDeliveryMovement.Codelist4Value = value != null ? value.BlCodelistItem : null; }
        }
        public CodelistItem Codelist5Value {
            get { return _editablePosMaterialDeliveryMovement.Codelist5Value != null ? new CodelistItem(_editablePosMaterialDeliveryMovement.Codelist5Value) : null; }
            set { _editablePosMaterialDeliveryMovement.Codelist5Value = value != null ? value.BlCodelistItem : null; }
        }
        public CodelistItem Codelist6Value {
            get { return _editablePosMaterialDeliveryMovement.Codelist6Value != null ? new CodelistItem(_editablePosMaterialDeliveryMovement.Codelist6Value) : null; }
            set { _editablePosMaterialDeliveryMovement.Codelist6Value = value != null ? value.BlCodelistItem : null; }
        }
        public string TextField {
            get { return _editablePosMaterialDeliveryMovement.TextField; }
            set { _editablePosMaterialDeliveryMovement.TextField = value; }
        }
        public int? IntegerField {
            get { return _editablePosMaterialDeliveryMovement.IntegerField; }
            set { _editablePosMaterialDeliveryMovement.IntegerField = value; }
        }
        public decimal? DecimalField {
            get { return _editablePosMaterialDeliveryMovement.DecimalField; }
            set { _editablePosMaterialDeliveryMovement.DecimalField = value; }
        }
        public string Note {
            get { return _editablePosMaterialDeliveryMovement.Note; }
            set { _editablePosMaterialDeliveryMovement.Note = value; }
        }
        /// <summary>
        /// Created on first access and bound to this movement plus the session's scanner and audio
        /// player; InternalDispose disposes it only if it was created.
        /// </summary>
        public PosMaterialDeliveryMovementBarcodeProcessor BarcodeScanner {
            get {
                if (_barcodeProcessor == null)
                {
                    // The processor receives this instance, which lets it call back into
                    // ProcessProductFindByBarcodeScanerAsync and the product lookups below.
                    _barcodeProcessor =
                        new PosMaterialDeliveryMovementBarcodeProcessor(this,
                            ApplicationSessionContext.Instance.BarcodeScanner,
                            ApplicationSessionContext.Instance.AudioPlayer);
                }
                return _barcodeProcessor;
            }
        }

        /// <summary>
        /// Counts only loaded wrappers, so it returns false until GetDeliveryItemsAsync,
        /// AddDeliveryItemAsync or RemoveDeliveryItemAsync has loaded items, even if the
        /// business-layer movement already holds some; SaveAsync refuses to save in that case.
        /// </summary>
        public bool HasAnyItems()
        {
            var result = false;
            if (_currentItems != null)
            {
                result = _currentItems.Count > 0;
            }
            return result;
        }

        public bool CanEditDeliveryDate()
        {
            return _editablePosMaterialDeliveryMovement.CanEditProposedDate();
        }

        /// <summary>
        /// The label is a static business-layer property; it is read on the scheduler like the
        /// other business-layer reads here, and the local is assigned before the await returns.
        /// </summary>
        public async Task<string> GetCodelist1LabelAsync()
        {
            string label = null;
            await
                CustomTaskScheduler.Schedule(() =>
                {
                    label = BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovement.Codelist1Label;
                });
            return label;
        }
        public async Task<string> GetCodelist2LabelAsync()
        {
            string label = null;
            await
                CustomTaskScheduler.Schedule(() =>
                {
                    label = BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovement.Codelist2Label;
                });
            return label;
        }
        public async Task<string> GetCodelist3LabelAsync()
        {
            string label = null;
            await
                CustomTaskScheduler.Schedule(() =>
                {
                    label = BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovement.Codelist3Label;
                });
            return label;
        }
        public async Task<string> GetCodelist4LabelAsync()
        {
            string label = null;
            await
                CustomTaskScheduler.Schedule(() =>
                {
                    label = BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovement.Codelist4Label;
                });
            return label;
        }
        public async Task<string> GetCodelist5LabelAsync()
        {
            string label = null;
            await
                CustomTaskScheduler.Schedule(() =>
                {
                    label = BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovement.Codelist5Label;
                });
            return label;
        }
        public async Task<string> GetCodelist6LabelAsync()
        {
            string label = null;
            await
                CustomTaskScheduler.Schedule(() =>
                {
                    label = BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovement.Codelist6Label;
                });
            return label;
        }
        public async Task<string> GetTextFieldLabelAsync()
        {
            string label = null;
            await
                CustomTaskScheduler.Schedule(() =>
                {
                    label = BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovement.TextFieldLabel;
                });
            return label;
        }
        public async Task<string> GetIntegerFieldLabelAsync()
        {
            string label = null;
            await
                CustomTaskScheduler.Schedule(() =>
                {
                    label = BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovement.IntegerFieldLabel;
                });
            return label;
        }
        public async Task<string> GetDecimalFieldLabelAsync()
        {
            string label = null;
            await
                CustomTaskScheduler.Schedule(() =>
                {
                    label = BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovement.DecimalFieldLabel;
                });
            return label;
        }

        /// <summary>
        /// Reads the business-layer collection on the scheduler, then converts it to a presenter
        /// with GetCodelistValuesAsync after the scheduled work has finished.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetCodelist1PossibleValuesAsync()
        {
            BusinessLayerCodelists.CodelistItemCollection possibleValues = null;
            await
                CustomTaskScheduler.Schedule(() =>
                {
                    possibleValues = _editablePosMaterialDeliveryMovement.Codelist1PossibleValues;
                });
            return await possibleValues.GetCodelistValuesAsync();
        }
        public async Task<CollectionPresenter<CodelistItem>> GetCodelist2PossibleValuesAsync()
        {
            BusinessLayerCodelists.CodelistItemCollection possibleValues = null;
            await
                CustomTaskScheduler.Schedule(() =>
                {
                    possibleValues = _editablePosMaterialDeliveryMovement.Codelist2PossibleValues;
                });
            return await possibleValues.GetCodelistValuesAsync();
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist3PossibleValuesAsync()
        {
            BusinessLayerCodelists.CodelistItemCollection possibleValues = null;
            await
                CustomTaskScheduler.Schedule(() =>
                {
                    possibleValues = _editablePosMaterialDeliveryMovement.Codelist3PossibleValues;
                });
            return await possibleValues.GetCodelistValuesAsync();
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist4PossibleValuesAsync()
        {
            BusinessLayerCodelists.CodelistItemCollection possibleValues = null;
            await
                CustomTaskScheduler.Schedule(() =>
                {
                    possibleValues = _editablePosMaterialDeliveryMovement.Codelist4PossibleValues;
                });
            return await possibleValues.GetCodelistValuesAsync();
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist5PossibleValuesAsync()
        {
            BusinessLayerCodelists.CodelistItemCollection possibleValues = null;
            await
                CustomTaskScheduler.Schedule(() =>
                {
                    possibleValues = _editablePosMaterialDeliveryMovement.Codelist5PossibleValues;
                });
            return await possibleValues.GetCodelistValuesAsync();
        }

        public async Task<CollectionPresenter<CodelistItem>> GetCodelist6PossibleValuesAsync()
        {
            BusinessLayerCodelists.CodelistItemCollection possibleValues = null;
            await
                CustomTaskScheduler.Schedule(() =>
                {
                    possibleValues = _editablePosMaterialDeliveryMovement.Codelist6PossibleValues;
                });
            return await possibleValues.GetCodelistValuesAsync();
        }

        /// <summary>
        /// Rebuilds both item caches from scratch each call: old wrappers are disposed, the
        /// business-layer collection is reloaded, and each item is wrapped according to its serial
        /// number type.
        /// </summary>
        public async Task<CollectionPresenter<EditablePosMaterialDeliveryMovementItem>> GetDeliveryItemsAsync()
        {
            List<EditablePosMaterialDeliveryMovementItem> items = new List<EditablePosMaterialDeliveryMovementItem>();
            await
                CustomTaskScheduler.Schedule(() =>
                {
                    // The index is replaced before DisposeItems runs; DisposeItems walks only
                    // _currentItems, which is replaced right after.
                    _addedItemsWithoutSn = new Dictionary<int, EditablePosMaterialDeliveryMovementItemWithoutSerialNumber>();
                    DisposeItems();
                    _currentItems = new List<EditablePosMaterialDeliveryMovementItem>();

                    var editablePosMaterialDeliveryMovementItemCollection = _editablePosMaterialDeliveryMovement.DeliveryItems;
                    // Reloading here means any unsaved in-memory items in the business-layer
                    // collection are whatever LoadItems leaves, and the wrappers match that state.
                    editablePosMaterialDeliveryMovementItemCollection.LoadItems();
                    foreach (var editablePosMaterialDeliveryMovementItem in editablePosMaterialDeliveryMovementItemCollection)
                    {
                        // Serial-numbered items get the shared blob uploader and the duplicate
                        // check callback; they are not put into _addedItemsWithoutSn, so one
                        // product can appear on several such lines.
                        if (editablePosMaterialDeliveryMovementItem.PosMaterialSerialNumberType == BusinessLayer.PosMaterials.PosMaterialSerialNumberType.WithSerialNumber)
                        {
                            var item = new EditablePosMaterialDeliveryMovementItemWithSerialNumber(_blobUploader, (BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovementItemWithSerialNumber)editablePosMaterialDeliveryMovementItem,
                                    CheckDuplicateSerialNumber, RemoveAfterRevertChangesAsync);
                            items.Add(item);
                            _currentItems.Add(item);
                        }
                        else
                        {
                            var item = new EditablePosMaterialDeliveryMovementItemWithoutSerialNumber((BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovementItemWithoutSerialNumber)editablePosMaterialDeliveryMovementItem, false, RemoveAfterRevertChangesAsync);
                            // Dictionary.Add throws if two loaded items without a serial number
                            // share a product internal id.
                            _addedItemsWithoutSn.Add(editablePosMaterialDeliveryMovementItem.Product.ProductInternalId, item);
                            items.Add(item);
                            _currentItems.Add(item);
                        }
                    }
                });
            // The presenter is built from items, a separate list from _currentItems, so later adds
            // and removals change _currentItems but not this list.
            return new CollectionPresenter<EditablePosMaterialDeliveryMovementItem>(items);
        }

        /// <summary>
        /// For a product without a serial number that is already in the movement, the existing
        /// wrapper is returned and nothing is added, so scanning it twice yields one line.
        /// Otherwise a business-layer item is added and wrapped; serial-numbered products are never
        /// in the index, so each call adds a new line.
        /// </summary>
        public async Task<EditablePosMaterialDeliveryMovementItem> AddDeliveryItemAsync(PosMaterialProduct product)
        {
            // Ensures _addedItemsWithoutSn and _currentItems exist before they are read below.
            await CustomTaskScheduler.Schedule(LoadDeliveryItemsIfNeeded);
            EditablePosMaterialDeliveryMovementItem itemResult;
            if (_addedItemsWithoutSn.ContainsKey(product.BlProduct.ProductInternalId))
            {
                itemResult = _addedItemsWithoutSn[product.BlProduct.ProductInternalId];
            }
            else
            {
                BusinessLayer.PosMaterials.EditablePosMaterialMovementItem editablePosMaterialMovementItem = null;
                await
                    CustomTaskScheduler.Schedule(() =>
                    {
                        // Adding goes through the business-layer collection first; the wrapper is
                        // created from the item it returns.
                        editablePosMaterialMovementItem = _editablePosMaterialDeliveryMovement.DeliveryItems.AddDeliveryItem(product.BlProduct);
                    });

                // The wrapper type follows the serial number type of the returned business-layer
                // item.
                if (editablePosMaterialMovementItem.PosMaterialSerialNumberType == BusinessLayer.PosMaterials.PosMaterialSerialNumberType.WithSerialNumber)
                {
                    var item = new EditablePosMaterialDeliveryMovementItemWithSerialNumber(_blobUploader, (BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovementItemWithSerialNumber)editablePosMaterialMovementItem,
                            CheckDuplicateSerialNumber, RemoveAfterRevertChangesAsync);
                    _currentItems.Add(item);
                    itemResult = item;
                }
                else
                {
                    // New items without a serial number get true as the second constructor
                    // argument, where loaded items get false.
                    var item = new EditablePosMaterialDeliveryMovementItemWithoutSerialNumber((BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovementItemWithoutSerialNumber)editablePosMaterialMovementItem, true, RemoveAfterRevertChangesAsync);
                    _addedItemsWithoutSn.Add(product.BlProduct.ProductInternalId, item);
                    _currentItems.Add(item);
                    itemResult = item;
                }
            }
            return itemResult;
        }

        /// <summary>
        /// Removal order: drop from the product index (items without a serial number only), drop
        /// from _currentItems, remove from the business-layer collection, and dispose the wrapper
        /// last, after the business-layer removal has read its
        /// BlEditablePosMaterialDeliveryMovementItem.
        /// </summary>
        public async Task RemoveDeliveryItemAsync(EditablePosMaterialDeliveryMovementItem item)
        {
            await CustomTaskScheduler.Schedule(LoadDeliveryItemsIfNeeded);
            if (item.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithoutSerialNumber &&
                _addedItemsWithoutSn.ContainsKey(item.Product.BlProduct.ProductInternalId))
            {
                _addedItemsWithoutSn.Remove(item.Product.BlProduct.ProductInternalId);
            }
            // List.Remove returns false rather than throwing when the item is not in the list.
            _currentItems.Remove(item);
            await
                CustomTaskScheduler.Schedule(() =>
                {
                    _editablePosMaterialDeliveryMovement.DeliveryItems.RemoveDeliveryItem(item.BlEditablePosMaterialDeliveryMovementItem);
                });
            item.InternalDispose();
        }

        /// <summary>
        /// Combines a local check of the item wrappers with a business-layer validation run on the
        /// scheduler; the result carries every collected failure.
        /// </summary>
        public async Task<ValidationResult<PosMaterialDeliveryMovementFailedValidation>> ValidateAsync()
        {
            List<PosMaterialDeliveryMovementFailedValidation> failedValidations = new List<PosMaterialDeliveryMovementFailedValidation>();

            // A single entry stands for any number of failing items, since ValidateItems stops at
            // the first one.
            if (!ValidateItems())
            {
                failedValidations.Add(PosMaterialDeliveryMovementFailedValidation.OneOrMoreDeliveryMovementItemValidationsFailed);
            }
            
            BusinessLayer.PosMaterials.PosMaterialDeliveryMovementValidation deliveryMovementValidation = null;
            await
                CustomTaskScheduler.Schedule(() =>
                {
                    deliveryMovementValidation = _editablePosMaterialDeliveryMovement.Validate();
                });
            // Each business-layer failure identified as a proposed date in the past becomes
            // DeliveryDateInThePastIsNotAllowed; other identifications add no entry.
            foreach (var bvalidation in deliveryMovementValidation.FailedValidations)
            {
                if (bvalidation.Identification.Equals(BusinessLayer.PosMaterials.PosMaterialDeliveryMovementValidationFailure.ProposedDateInThePastIsNotAllowed))
                {
                    failedValidations.Add(PosMaterialDeliveryMovementFailedValidation.DeliveryDateInThePastIsNotAllowed);
                }
            }
            return new ValidationResult<PosMaterialDeliveryMovementFailedValidation>(
               failedValidations);
        }

        /// <summary>
        /// Checks run in order: validation, then at least one loaded item, then not saved before;
        /// any failure throws InvalidOperationException before the business layer is touched.
        /// </summary>
        public async Task<PosMaterialDeliveryMovement> SaveAsync()
        {
            var validation = await ValidateAsync();
            if (!validation.Result)
            {
                throw new InvalidOperationException("Can not save !");
            }
            if (!HasAnyItems() || _alreadySaved)
            {
                throw new InvalidOperationException();
            }
            // Set ahead of the save, so if Save throws, the instance still counts as saved and
            // later calls throw.
            _alreadySaved = true;
            BusinessLayer.PosMaterials.PosMaterialMovement movement = null;
            await
                CustomTaskScheduler.Schedule(() =>
                {
                    movement = _editablePosMaterialDeliveryMovement.Save();
                });
            // The callback runs only after both the save and the awaited blob synchronization have
            // finished; an exception from either skips it.
            await _blobUploader.BackgroundSynchronizationAsync();
            var result = new PosMaterialDeliveryMovement(movement);
            await _savedAction.Invoke(result);
            return result;
        }

        /// <summary>
        /// Builds a filter and loads products on the scheduler, then maps each result to its cached
        /// wrapper; a returned product missing from _posMaterialProducts makes the dictionary
        /// lookup throw KeyNotFoundException.
        /// </summary>
        public async Task<CollectionPresenter<PosMaterialProduct>> GetAvailableProducts(string searchText = null)
        {
            var user = ApplicationSessionContext.Instance.CurrentUser;
            // Replaced by a new empty list before loading, so GetPosMaterialProduct sees an empty
            // list until the load fills it.
            _currenPosMaterialProducts = new List<PosMaterialProduct>();
            _currentAvailableProductsFullTextSearch = searchText;
            await
                CustomTaskScheduler.Schedule(() =>
                {
                    // The cache must exist before the mapping loop below reads it.
                    InintPosMaterialProductsIfNeeded();
                    BusinessLayerProduct.ProductCollection products = new BusinessLayerProduct.ProductCollection();
                    var filter = new BusinessLayerProduct.ProductCollectionFilterBuilder();
                    filter.FilterNonComboProducts();
                    // Null or empty search text skips the full-text filter, so all products
                    // passing the other filters are listed.
                    if (!string.IsNullOrEmpty(searchText))
                    {
                        filter.FilterProductsForNewPosMaterialItemUsingFulltext(searchText);
                    }
                    // With _availableType WithSerialNumber the first type filter is skipped and
                    // the second keeps only serial-numbered products; with WithoutSerialNumber it
                    // is the reverse; any other value applies both type filters.
                    bool availableTypeWithSn = _availableType == EditablePosMaterialMovementAvailableType.WithSerialNumber;
                    if (!availableTypeWithSn)
                    {
                        filter.FilterPOSProductsWithType(BusinessLayer.PosMaterials.PosMaterialSerialNumberType.WithoutSerialNumber);
                    }
                    bool availableTypeWithoutSn = _availableType == EditablePosMaterialMovementAvailableType.WithoutSerialNumber;
                    if (!availableTypeWithoutSn)
                    {
                        filter.FilterPOSProductsWithType(BusinessLayer.PosMaterials.PosMaterialSerialNumberType.WithSerialNumber);
                    }
                    if (availableTypeWithSn && availableTypeWithoutSn)
                    {
                        filter.FilterPOSProducts();
                    }
                    BusinessLayerProduct.ProductSortingBuilder orderByExpression = new BusinessLayerProduct.ProductSortingBuilder();
                    // Results come back sorted by product name, ascending, and keep that order in
                    // the presenter.
                    orderByExpression.AddSortingByProductName(BusinessLayer.Infrastructure.SortingDirection.Ascending);
                    products.LoadItems(filter, orderByExpression);
                    foreach (var product in products)
                    {
                        _currenPosMaterialProducts.Add(_posMaterialProducts[product.ProductInternalId]);
                    }
                });
            
            return new CollectionPresenter<PosMaterialProduct>(_currenPosMaterialProducts);
        }

        /// <summary>
        /// Asks the business layer, on the scheduler, for the next movement number of the current
        /// session user; no state of this instance is used.
        /// </summary>
        public async Task<string> GetFollowingPosMaterialMovementNumberForUser()
        {
            string result = null;
            await
                CustomTaskScheduler.Schedule(() =>
                {
                    result = BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovement.GetFollowingPosMaterialMovementNumberForUser(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                });
            return result;
        }

        /// <summary>
        /// Exceptions from the business-layer print are caught inside the scheduled work and
        /// rethrown here after the await, so they reach the caller of this method. The export type
        /// is cast by numeric value, and a null business-layer print file gives a null result.
        /// </summary>
        public async Task<PrintFile> PrintAsync(PosMaterialMovementGivePrintTemplate givePrintTemplate, PrintEngineExportType printEngineExportType)
        { 
            PrintFile result = null;
            BusinessLayerInfrastructure.Printing.PrintFile printFile = null;
            Exception exception = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                try
                {
                    printFile =
                        _editablePosMaterialDeliveryMovement.Print(
                            givePrintTemplate.BlPosMaterialMovementPrintTemplate,
                            (Ixritec.BusinessLayer.Infrastructure.Printing.PrintEngineExportType)printEngineExportType);
                }
                catch (Exception e)
                {
                    exception = e;
                }
            });

            if (exception != null)
            {
                throw exception;
            }

            if (printFile != null)
            {
                result = new PrintFile(printFile);
            }
            return result;
        }

        public async Task<CollectionPresenter<PosMaterialMovementGivePrintTemplate>>
            GetAvailablePrintTemplatesAsync()
        {
            List<PosMaterialMovementGivePrintTemplate> printtemplates =
                new List<PosMaterialMovementGivePrintTemplate>();
            
            // The filter is built before scheduling and only the load runs on the scheduler. Each
            // loaded template is cast to the give-template type below, so the filter must return
            // only that type or the cast throws.
            var filter = new BusinessLayer.PrintTemplates.PrintTemplateCollectionFilterBuilder();
            filter.FilterPosMaterialMovementGivePrintTemplates();
            filter.FilterSupportedPrintTemplateFormats(ApplicationSessionContext.Instance.SupportedPrintTemplateFormats);
            await
                CustomTaskScheduler.Schedule(() =>
                {
                    var templates = new BusinessLayer.PrintTemplates.PrintTemplateCollection();
                    templates.LoadItems(filter);
                    foreach (BusinessLayer.PrintTemplates.PrintTemplate blPrintTemplate in templates)
                    {
                        printtemplates.Add(new PosMaterialMovementGivePrintTemplate(
                            (BusinessLayer.PrintTemplates.PosMaterialMovementGivePrintTemplate) blPrintTemplate));
                    }
                });

            return new CollectionPresenter<PosMaterialMovementGivePrintTemplate>(printtemplates);
        }

        /// <summary>
        /// Disposes item wrappers, disposes the barcode processor if one was created, and drops the
        /// saved callback; the caches and the business-layer movement stay in place.
        /// </summary>
        internal void InternalDispose()
        {
            DisposeItems();
            if (_barcodeProcessor != null)
            {
                _barcodeProcessor.Dispose();
            }
            _savedAction = null;
        }

        public void Dispose()
        {
            InternalDispose();
        }

        /// <summary>
        /// Raises BarcodeScannerProductFound synchronously; there is no await in the body, so the
        /// returned task is already complete once the handlers have run.
        /// </summary>
        internal async Task ProcessProductFindByBarcodeScanerAsync(PosMaterialProduct product)
        {
            OnBarcodeScannerProductFound(new BarcodeScannerDeliveryProductFoundEventArgs(product));
        }

        /// <summary>
        /// Loads the cache once, on first call; later calls return at once. Runs inside the
        /// scheduled work of GetAvailableProducts.
        /// </summary>
        internal void InintPosMaterialProductsIfNeeded()
        {
            if (_posMaterialProducts == null)
            {
                _posMaterialProducts = new Dictionary<int, PosMaterialProduct>();
                var products = new BusinessLayerProduct.ProductCollection();
                var posProductsFilter = new BusinessLayerProduct.ProductCollectionFilterBuilder();
                posProductsFilter.FilterPOSProducts();
                posProductsFilter.FilterNonComboProducts();
                products.LoadItems(posProductsFilter);
                foreach (BusinessLayerProduct.Product product in products)
                {
                    _posMaterialProducts.Add(product.ProductInternalId, new PosMaterialProduct(product));
                }
            }
        }

        /// <summary>
        /// Searches only the latest GetAvailableProducts result, not the full cache, so it returns
        /// null before any search or for products the last search text or type filter excluded.
        /// </summary>
        internal PosMaterialProduct GetPosMaterialProduct(int productInternalId)
        {
            PosMaterialProduct products = null;
            if (_currenPosMaterialProducts != null)
            {
                products = _currenPosMaterialProducts.FirstOrDefault(x => x.BlProduct.ProductInternalId == productInternalId);
            }
            return products;
        }

        protected virtual void OnBarcodeScannerProductFound(BarcodeScannerDeliveryProductFoundEventArgs e)
        {
            // Copying the delegate to a local means a handler removed on another thread between
            // the null check and the call cannot cause a NullReferenceException.
            EventHandler<BarcodeScannerDeliveryProductFoundEventArgs> handler = BarcodeScannerProductFound;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Disposes the wrappers but leaves the list itself untouched; both loaders assign a new
        /// list right after calling this.
        /// </summary>
        private void DisposeItems()
        {
            if (_currentItems != null)
            {
                foreach (EditablePosMaterialDeliveryMovementItem item in _currentItems)
                {
                    item.InternalDispose();
                }
            }
        }

        /// <summary>
        /// Same rebuild as GetDeliveryItemsAsync but only while _addedItemsWithoutSn is null, that
        /// is before the first load; afterwards it does nothing, so adds and removals keep working
        /// on the existing wrappers. It builds no presenter list.
        /// </summary>
        private void LoadDeliveryItemsIfNeeded()
        {
            if (_addedItemsWithoutSn == null)
            {
                _addedItemsWithoutSn = new Dictionary<int, EditablePosMaterialDeliveryMovementItemWithoutSerialNumber>();
                DisposeItems();
                _currentItems = new List<EditablePosMaterialDeliveryMovementItem>();
                var editablePosMaterialDeliveryMovementItemCollection = _editablePosMaterialDeliveryMovement.DeliveryItems;
                editablePosMaterialDeliveryMovementItemCollection.LoadItems();
                foreach (var editablePosMaterialDeliveryMovementItem in editablePosMaterialDeliveryMovementItemCollection)
                {
                    if (editablePosMaterialDeliveryMovementItem.PosMaterialSerialNumberType == BusinessLayer.PosMaterials.PosMaterialSerialNumberType.WithoutSerialNumber)
                    {
                        var item = new EditablePosMaterialDeliveryMovementItemWithoutSerialNumber((BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovementItemWithoutSerialNumber)editablePosMaterialDeliveryMovementItem, false, RemoveAfterRevertChangesAsync);
                        _addedItemsWithoutSn.Add(editablePosMaterialDeliveryMovementItem.Product.ProductInternalId, item);
                        _currentItems.Add(item);
                    }
                    else
                    {
                        var item = new EditablePosMaterialDeliveryMovementItemWithSerialNumber(_blobUploader, (BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovementItemWithSerialNumber)editablePosMaterialDeliveryMovementItem,
                            CheckDuplicateSerialNumber, RemoveAfterRevertChangesAsync);
                        _currentItems.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when no items are loaded. Each item is cast to its concrete type by serial
        /// number type, its validation result is read synchronously, and the loop stops at the
        /// first invalid item.
        /// </summary>
        private bool ValidateItems()
        {
            bool result = true;
            if (_currentItems != null)
            {
                foreach (EditablePosMaterialDeliveryMovementItem item in _currentItems)
                {
                    bool valid;
                    if (item.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithSerialNumber)
                    {
                        valid = ((EditablePosMaterialDeliveryMovementItemWithSerialNumber)item).Validate().Result;
                    }
                    else
                    {
                        valid = ((EditablePosMaterialDeliveryMovementItemWithoutSerialNumber)item).Validate().Result;
                    }
                    if (!valid)
                    {
                        result = false;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Example: an item with hash code 17 checks serial number SN1 for product 5. The item
        /// itself is skipped because its hash code is 17; another current item of product 5 with
        /// SN1 has a different hash code, so the result is true. Only if no current item matches
        /// are the outside serial-numbered materials searched.
        /// </summary>
        private bool CheckDuplicateSerialNumber(string serialNumber, int productInternalId, int hashCode)
        {
            bool result = false;
            if (_currentItems != null)
            {

                result = _currentItems.Any(x => EqualItemWithSn(x, serialNumber, productInternalId) && x.GetHashCode() != hashCode);
            }
            if (!result)
            {
                result = _posMaterialsWithSerialNumber.Any(x => EqualPosMaterialWithSn(x, serialNumber, productInternalId));

            }
            return result;
        }

        /// <summary>
        /// Items without a serial number never match. Strings are compared with ==, which is
        /// ordinal and case-sensitive, so SN1 and sn1 differ.
        /// </summary>
        private bool EqualItemWithSn(EditablePosMaterialDeliveryMovementItem editablePosMaterialDeliveryMovementItem, string serialNumber, int productInternalId)
        {
            bool result = false;
            if (editablePosMaterialDeliveryMovementItem.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithSerialNumber)
            {
                EditablePosMaterialDeliveryMovementItemWithSerialNumber itemWithSn =
                    (EditablePosMaterialDeliveryMovementItemWithSerialNumber)editablePosMaterialDeliveryMovementItem;
                result = itemWithSn.Product.BlProduct.ProductInternalId == productInternalId &&
                         itemWithSn.SerialNumber == serialNumber;
            }
            return result;
        }

        /// <summary>
        /// Same product-and-serial comparison, applied to entries of _posMaterialsWithSerialNumber.
        /// </summary>
        private bool EqualPosMaterialWithSn(BusinessLayer.PosMaterials.PosMaterialWithSerialNumber editablePosMaterialDeliveryMovementItem, string serialNumber, int productInternalId)
        {
            return editablePosMaterialDeliveryMovementItem.ProductInternalId == productInternalId &&
                       editablePosMaterialDeliveryMovementItem.SerialNumber == serialNumber;
          }

        /// <summary>
        /// Given to each item wrapper as its removal callback; it sends the item through
        /// RemoveDeliveryItemAsync, so the index, list, business-layer and dispose steps all run.
        /// </summary>
        private async Task RemoveAfterRevertChangesAsync(EditablePosMaterialMovementItem movementItem)
        {
            await RemoveDeliveryItemAsync((EditablePosMaterialDeliveryMovementItem)movementItem);
        }
    }
}
