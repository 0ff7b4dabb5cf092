/*
 * Presents one business-layer POS audit to the UI and keeps every audit item it creates in one of
 * three groups: new, found or missing. Each Add method adds a business item through
 * CustomTaskScheduler.Schedule, wraps it and registers the wrapper by its item id. The wrapper
 * gets SaveItemAsync and RemoveItemAfterRevertAsync as callbacks, so later list moves and events
 * go through this class. The Get methods load sorted "current" lists that back the displayed
 * collections, and add/remove events carry indices into those lists; while a list has not been
 * loaded, the matching events are not raised. A found item without serial number whose count
 * differs from the expected total gets a linked missing or new item, and removing either side
 * removes its partner. SaveAsync checks every item first, then saves, synchronizes blobs and runs
 * the saved callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.ApplicationLayer.Infrastructure.Printing;
using Ixritec.ApplicationLayer.PrintTemplates;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.PosMaterials.PosAudits;
using Ixritec.BusinessLayer.PrintTemplates;
using Ixritec.BusinessLayer.Products;
using PosAuditPrintTemplate = Ixritec.ApplicationLayer.PrintTemplates.PosAuditPrintTemplate;

namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
    public class EditablePosAudit
    {
        /// <summary>
        /// Business-layer audit behind every item add and remove, the validation, printing and the
        /// final save.
        /// </summary>
        private readonly BusinessLayer.PosMaterials.PosAudits.EditablePosAudit _editablePosAudit;
        /// <summary>
        /// Awaited by SaveAsync with the wrapped saved audit; skipped when null.
        /// </summary>
        private readonly Func<PosAudit, Task> _savedAction;
        /// <summary>
        /// Product ids that already have a new item without serial number. AddNewItemAsync and
        /// UpdateRefItemsAsync throw InvalidOperationException when the id is already here, so each
        /// such product has at most one new item; GetAvailableProductsForNewItem hides these
        /// products.
        /// </summary>
        private readonly HashSet<int> _newItemsProductIdWithoutSn;
        /// <summary>
        /// Wrappers for new items, keyed by PosAuditItemInternalId; the Get methods use these keys
        /// to decide which business items belong to the new group.
        /// </summary>
        private readonly Dictionary<int, EditableNewPosAuditItem> _newItems;
        /// <summary>
        /// Wrappers for found items, keyed by PosAuditItemInternalId; GetFoundPosAuditItemsAsync
        /// keeps only business items whose id is a key here.
        /// </summary>
        private readonly Dictionary<int, EditableFoundPosAuditItem> _foundItems;
        /// <summary>
        /// Wrappers for missing items, keyed by PosAuditItemInternalId. A missing item made by
        /// UpdateRefItemsAsync shares its business item, and so its id, with a found item, so one
        /// id can be a key in both this and _foundItems.
        /// </summary>
        private readonly Dictionary<int, EditableMissingPosAuditItem> _missingItems;
        /// <summary>
        /// Internal ids of POS materials that already have a found or missing item;
        /// GetAvailablePosMaterials leaves them out of the selectable list.
        /// </summary>
        private readonly HashSet<int> _posMaterialIdsInAudit;
        /// <summary>
        /// Product ids of loaded POS materials without serial number, filled during
        /// InintPosMaterialsIfNeededAsync; GetAvailableProductsForNewItem uses them to keep such
        /// products out of the new-item choices.
        /// </summary>
        private readonly HashSet<int> _posMaterialProductIdsWithoutSn;
        /// <summary>
        /// New serial-number items that have gone through SaveItemAsync; CheckDuplicateSerialNumber
        /// compares against them.
        /// </summary>
        private readonly List<EditableNewPosAuditItemWithSerialNumber> _newItemsWithSn;
        /// <summary>
        /// POS materials from the last load, keyed by internal id; null until
        /// InintPosMaterialsIfNeededAsync first runs.
        /// </summary>
        private Dictionary<int, PosMaterial> _posMaterials;
        /// <summary>
        /// Sorted list last returned by GetAvailablePosMaterials. Indices in PosMaterialAdded and
        /// PosMaterialRemoved events point into it, and GetPosMaterial(int) searches only this
        /// list.
        /// </summary>
        private List<PosMaterial> _currentPosMaterials;
        /// <summary>
        /// Sorted list behind the displayed new items; null until GetNewPosAuditItemsAsync runs,
        /// and while null no new-item events are raised.
        /// </summary>
        private List<EditableNewPosAuditItem> _currentNewItems;
        private List<EditableFoundPosAuditItem> _currentFoundItems;
        private List<EditableMissingPosAuditItem> _currentMissingItems;
        /// <summary>
        /// Search text used for the last POS material load; a different value passed to
        /// GetAvailablePosMaterials forces a reload.
        /// </summary>
        private string _currentSearchText;
        /// <summary>
        /// Set when the search text changes, so that the next InintPosMaterialsIfNeededAsync
        /// reloads even though _posMaterials is already filled.
        /// </summary>
        private bool _shouldInitPosMaterials;
        private PosAuditBarcodeProcessor _barcodeProcessor;
        private string _currentAvailablePosMaterialsFullTextSearch;
        /// <summary>
        /// One uploader shared by every serial-number found and new item this audit creates;
        /// SaveAsync awaits its background synchronization.
        /// </summary>
        private readonly BlobUploader _blobUploader;

        /// <summary>
        /// Only stores the audit and the callback and creates empty collections; the POS materials
        /// and the displayed lists are loaded later, on first request.
        /// </summary>
        internal EditablePosAudit(BusinessLayer.PosMaterials.PosAudits.EditablePosAudit editablePosAudit, Func<PosAudit, Task> savedAction)
        {
            _editablePosAudit = editablePosAudit;
            _savedAction = savedAction;
            _newItemsProductIdWithoutSn = new HashSet<int>();
            _newItems = new Dictionary<int, EditableNewPosAuditItem>();
            _foundItems = new Dictionary<int, EditableFoundPosAuditItem>();
            _missingItems = new Dictionary<int, EditableMissingPosAuditItem>();
            _posMaterialIdsInAudit = new HashSet<int>();
            _posMaterialProductIdsWithoutSn = new HashSet<int>();
            _newItemsWithSn = new List<EditableNewPosAuditItemWithSerialNumber>();
            _shouldInitPosMaterials = false;
            _blobUploader = new BlobUploader();
        }

        /// <summary>
        /// Add and remove events for each displayed list. Each event carries the item and its index
        /// in the matching current list, measured after the list was sorted for an add and before
        /// removal for a remove.
        /// </summary>
        public event EventHandler<CollectionItemAddEventArgs<PosMaterial>> PosMaterialAdded;
        public event EventHandler<CollectionItemRemoveEventArgs<PosMaterial>> PosMaterialRemoved;

        public event EventHandler<CollectionItemAddEventArgs<EditableNewPosAuditItem>> NewPosAuditItemAdded;
        public event EventHandler<CollectionItemRemoveEventArgs<EditableNewPosAuditItem>> NewPosAuditItemRemoved;

        public event EventHandler<CollectionItemAddEventArgs<EditableMissingPosAuditItem>> MissingPosAuditItemAdded;
        public event EventHandler<CollectionItemRemoveEventArgs<EditableMissingPosAuditItem>>
                       MissingPosAuditItemRemoved;

        public event EventHandler<CollectionItemAddEventArgs<EditableFoundPosAuditItem>> FoundPosAuditItemAdded;
        public event EventHandler<CollectionItemRemoveEventArgs<EditableFoundPosAuditItem>> FoundPosAuditItemRemoved;

        /// <summary>
        /// Raised when the barcode processor reports a POS material through
        /// ProcessPosmaterialFindByBarcodeScanerAsync.
        /// </summary>
        public event EventHandler<BarcodeScannerAuditProductFoundEventArgs> BarcodeScannerPosMaterialFound;

        /// <summary>
        /// Built lazily on first access from the session-wide scanner and audio player, and passed
        /// this audit. InternalDispose disposes it only if it was ever created.
        /// </summary>
        public PosAuditBarcodeProcessor BarcodeScanner
        {
            get
            {
                if (_barcodeProcessor == null)
                {
                    _barcodeProcessor = new PosAuditBarcodeProcessor(this, ApplicationSessionContext.Instance.BarcodeScanner, ApplicationSessionContext.Instance.AudioPlayer);
                }
                return _barcodeProcessor;
            }
        }

        /// <summary>
        /// Business audit exposed inside the assembly, so that helpers such as the barcode
        /// processor can reach it.
        /// </summary>
        internal BusinessLayer.PosMaterials.PosAudits.EditablePosAudit BlPosAudit => _editablePosAudit;
        internal string CurrentAvailablePosMaterialsFullTextSearch => _currentAvailablePosMaterialsFullTextSearch;
        /// <summary>
        /// When true, product and POS material queries skip the filter on the audit's POS material
        /// type.
        /// </summary>
        internal bool IsFullAudit => _editablePosAudit.IsFullAudit;


        /// <summary>
        /// Adds a business item for the material and wraps it as a missing item. The cast of the
        /// returned business item follows the material's serial-number type. The material is then
        /// marked as audited so GetAvailablePosMaterials hides it. No list or event changes happen
        /// here; those come from SaveItemAsync, which the wrapper receives as a callback.
        /// </summary>
        public async Task<EditableMissingPosAuditItem> AddMissingItemAsync(PosMaterial posMaterial)
        {
            BusinessLayer.PosMaterials.PosAudits.EditablePosAuditItem newItem = null;
            await CustomTaskScheduler.Schedule(() => newItem = _editablePosAudit.PosAuditItems.AddItem(posMaterial.BlPosMaterial));
            EditableMissingPosAuditItem missingItem = posMaterial.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithSerialNumber ? new EditableMissingPosAuditItemWithSerialNumber((BusinessLayer.PosMaterials.PosAudits.EditablePosAuditItemWithSerialNumber)newItem, (PosMaterialWithSerialNumber)posMaterial, RemoveItemAfterRevertAsync, SaveItemAsync) : new EditableMissingPosAuditItemWithoutSerialNumber((BusinessLayer.PosMaterials.PosAudits.EditablePosAuditItemWithoutSerialNumber)newItem, (PosMaterialWithoutSerialNumber)posMaterial, RemoveItemAfterRevertAsync, SaveItemAsync, true, false);
            // Dictionary.Add throws ArgumentException if a wrapper with this item id is already
            // registered.
            _missingItems.Add(missingItem.BlEditablePosAuditItem.PosAuditItemInternalId, missingItem);
            _posMaterialIdsInAudit.Add(posMaterial.BlPosMaterial.PosMaterialInternalId);
            return missingItem;
        }

        /// <summary>
        /// Same flow as AddMissingItemAsync, plus the adjust-after-audit option that found wrappers
        /// take. Serial-number found items also get the shared blob uploader.
        /// </summary>
        public async Task<EditableFoundPosAuditItem> AddFoundItemAsync(PosMaterial posMaterial)
        {
            BusinessLayer.PosMaterials.PosAudits.EditablePosAuditItem newItem = null;
            await CustomTaskScheduler.Schedule(() => newItem = _editablePosAudit.PosAuditItems.AddItem(posMaterial.BlPosMaterial));
            bool adjustPosMaterialAfterAudit = await ApplicationOptions.Instance.GetAdjustPosMaterialAfterAuditAsync();
            EditableFoundPosAuditItem foundItem = posMaterial.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithSerialNumber ? new EditableFoundPosAuditItemWithSerialNumber(_blobUploader, (BusinessLayer.PosMaterials.PosAudits.EditablePosAuditItemWithSerialNumber)newItem, adjustPosMaterialAfterAudit, (PosMaterialWithSerialNumber)posMaterial, RemoveItemAfterRevertAsync, SaveItemAsync) : new EditableFoundPosAuditItemWithoutSerialNumber((BusinessLayer.PosMaterials.PosAudits.EditablePosAuditItemWithoutSerialNumber)newItem, adjustPosMaterialAfterAudit, (PosMaterialWithoutSerialNumber)posMaterial, RemoveItemAfterRevertAsync, SaveItemAsync);
            _foundItems.Add(foundItem.BlEditablePosAuditItem.PosAuditItemInternalId, foundItem);
            _posMaterialIdsInAudit.Add(posMaterial.BlPosMaterial.PosMaterialInternalId);
            return foundItem;
        }

        /// <summary>
        /// Adds a business item built from a product rather than from an existing POS material, so
        /// nothing is added to _posMaterialIdsInAudit. Serial-number items get
        /// CheckDuplicateSerialNumber as a callback. Products without serial number are limited to
        /// one new item each through _newItemsProductIdWithoutSn.
        /// </summary>
        public async Task<EditableNewPosAuditItem> AddNewItemAsync(PosMaterialProduct product)
        {
            BusinessLayer.PosMaterials.PosAudits.EditablePosAuditItem newItem = null;
            await CustomTaskScheduler.Schedule(() => newItem = _editablePosAudit.PosAuditItems.AddNewItem(product.BlProduct));
            bool adjustPosMaterialAfterAudit = await ApplicationOptions.Instance.GetAdjustPosMaterialAfterAuditAsync();
            EditableNewPosAuditItem auditItem;
            if (product.IsProductWithSerialNumber)
            {
                auditItem = new EditableNewPosAuditItemWithSerialNumber(_blobUploader, (BusinessLayer.PosMaterials.PosAudits.EditablePosAuditItemWithSerialNumber)newItem, adjustPosMaterialAfterAudit, product, RemoveItemAfterRevertAsync, CheckDuplicateSerialNumber, SaveItemAsync);
            }
            else
            {
                if (_newItemsProductIdWithoutSn.Contains(product.BlProduct.ProductInternalId))
                {
                    throw new InvalidOperationException();
                }
                _newItemsProductIdWithoutSn.Add(product.BlProduct.ProductInternalId);
                auditItem = new EditableNewPosAuditItemWithoutSerialNumber((BusinessLayer.PosMaterials.PosAudits.EditablePosAuditItemWithoutSerialNumber)newItem, adjustPosMaterialAfterAudit, product, RemoveItemAfterRevertAsync, SaveItemAsync, true, false);
            }
            _newItems.Add(auditItem.BlEditablePosAuditItem.PosAuditItemInternalId, auditItem);
            return auditItem;
        }

        /// <summary>
        /// Public removal: puts the item's POS material back in the available list, raises the
        /// remove event and also removes any linked item without serial number.
        /// </summary>
        public async Task RemoveItemAsync(EditablePosAuditItem item)
        {
            await RemoveItemAsync(item, true, true);
        }

        /// <summary>
        /// Reloads every business audit item and keeps those registered in _newItems, in the
        /// business collection's order, then sorts them. The sorted list becomes _currentNewItems,
        /// which later add and remove events index into. Calling this again replaces that list.
        /// </summary>
        public async Task<CollectionPresenter<EditableNewPosAuditItem>> GetNewPosAuditItemsAsync()
        {
            List<EditableNewPosAuditItem> auditItems = new List<EditableNewPosAuditItem>();
            await CustomTaskScheduler.Schedule(() =>
            {
                BusinessLayer.PosMaterials.PosAudits.EditablePosAuditItemCollection editablePosAuditItems = _editablePosAudit.PosAuditItems;
                editablePosAuditItems.LoadItems();
                foreach (BusinessLayer.PosMaterials.PosAudits.EditablePosAuditItem editablePosAuditItem in editablePosAuditItems)
                {
                    EditableNewPosAuditItem auditItem = GetNewPosAuditItem(editablePosAuditItem);
                    if (auditItem != null)
                    {
                        auditItems.Add(auditItem);
                    }
                }
            });
            List<EditableNewPosAuditItem> sortedPosMaterials = await PosMaterialListSorter.SortEditableNewPosAuditItemsAsync(auditItems);
            _currentNewItems = sortedPosMaterials;
            return new CollectionPresenter<EditableNewPosAuditItem>(sortedPosMaterials);
        }

        /// <summary>
        /// Same pattern as GetNewPosAuditItemsAsync, for items registered in _missingItems; the
        /// sorted result becomes _currentMissingItems.
        /// </summary>
        public async Task<CollectionPresenter<EditableMissingPosAuditItem>> GetMissingPosAuditItemsAsync()
        {
            List<EditableMissingPosAuditItem> auditItems = new List<EditableMissingPosAuditItem>();
            await CustomTaskScheduler.Schedule(() =>
            {
                BusinessLayer.PosMaterials.PosAudits.EditablePosAuditItemCollection editablePosAuditItems = _editablePosAudit.PosAuditItems;
                editablePosAuditItems.LoadItems();
                foreach (BusinessLayer.PosMaterials.PosAudits.EditablePosAuditItem editablePosAuditItem in editablePosAuditItems)
                {
                    EditableMissingPosAuditItem auditItem = GetMissingPosAuditItem(editablePosAuditItem);
                    if (auditItem != null)
                    {
                        auditItems.Add(auditItem);
                    }
                }
            });
            List<EditableMissingPosAuditItem> sortedPosMaterials = await PosMaterialListSorter.SortEditableMissingPosAuditItemsAsync(auditItems);
            _currentMissingItems = sortedPosMaterials;
            return new CollectionPresenter<EditableMissingPosAuditItem>(sortedPosMaterials);
        }

        /// <summary>
        /// Same pattern for items registered in _foundItems; the sorted result becomes
        /// _currentFoundItems.
        /// </summary>
        public async Task<CollectionPresenter<EditableFoundPosAuditItem>> GetFoundPosAuditItemsAsync()
        {
            List<EditableFoundPosAuditItem> auditItems = new List<EditableFoundPosAuditItem>();
            await CustomTaskScheduler.Schedule(() =>
            {
                BusinessLayer.PosMaterials.PosAudits.EditablePosAuditItemCollection editablePosAuditItems = _editablePosAudit.PosAuditItems;
                editablePosAuditItems.LoadItems();
                foreach (BusinessLayer.PosMaterials.PosAudits.EditablePosAuditItem editablePosAuditItem in editablePosAuditItems)
                {
                    EditableFoundPosAuditItem auditItem = GetFoundPosAuditItem(editablePosAuditItem);
                    if (auditItem != null)
                    {
                        auditItems.Add(auditItem);
                    }
                }
            });
            List<EditableFoundPosAuditItem> sortedPosMaterials = await PosMaterialListSorter.SortEditableFoundPosAuditItemsAsync(auditItems);
            _currentFoundItems = sortedPosMaterials;
            return new CollectionPresenter<EditableFoundPosAuditItem>(sortedPosMaterials);
        }

        /// <summary>
        /// POS materials are loaded first because that load fills _posMaterialProductIdsWithoutSn,
        /// which the loop below needs. The query uses full text only when searchText is non-empty,
        /// narrows to the audit's material type unless this is a full audit, and excludes combo
        /// products. Serial-number products stay listed even when already used, because duplicates
        /// are checked per serial number instead.
        /// </summary>
        public async Task<CollectionPresenter<PosMaterialProduct>> GetAvailableProductsForNewItem(string searchText = null)
        {
            await InintPosMaterialsIfNeededAsync();
            List<PosMaterialProduct> products = new List<PosMaterialProduct>();
            await CustomTaskScheduler.Schedule(() =>
            {
                ProductCollection productCollection = new ProductCollection();
                ProductCollectionFilterBuilder filter = new ProductCollectionFilterBuilder();
                if (!string.IsNullOrEmpty(searchText))
                {
                    filter.FilterProductsForNewPosMaterialItemUsingFulltext(searchText);
                }
                if (!IsFullAudit)
                {
                    filter.FilterPOSProductsWithPOSMaterialType(_editablePosAudit.PosMaterialType);
                }
                else
                {
                    filter.FilterPOSProducts();
                }
                filter.FilterNonComboProducts();
                productCollection.LoadItems(filter);
                foreach (BusinessLayer.Products.Product blProduct in productCollection)
                {
                    // A product without serial number is skipped when it already has a new item or
                    // already exists as a POS material of the customer.
                    if (_newItemsProductIdWithoutSn.Contains(blProduct.ProductInternalId) || _posMaterialProductIdsWithoutSn.Contains(blProduct.ProductInternalId))
                    {
                        //not add product without Sn as new item
                        continue;
                    }
                    products.Add(new PosMaterialProduct(blProduct));
                }
            });
            return new CollectionPresenter<PosMaterialProduct>(products);
        }

        /// <summary>
        /// Reloads only when the search text differs from the last one. For example, a first call
        /// with null still loads because _posMaterials is null; "ab" then reloads; "ab" again
        /// reuses the cache. An empty string differs from null and reloads with a full-text filter
        /// on "".
        /// </summary>
        public async Task<CollectionPresenter<PosMaterial>> GetAvailablePosMaterials(string searchText = null)
        {
            if (_currentSearchText != searchText)
            {
                _currentAvailablePosMaterialsFullTextSearch = searchText;
                _currentSearchText = searchText;
                _shouldInitPosMaterials = true;
            }
            await InintPosMaterialsIfNeededAsync();
            List<PosMaterial> posMaterialsToSort = new List<PosMaterial>();
            // Materials that already have a found or missing item are left out before sorting.
            foreach (PosMaterial posMaterial in _posMaterials.Values)
            {
                if (!_posMaterialIdsInAudit.Contains(posMaterial.BlPosMaterial.PosMaterialInternalId))
                {
                    posMaterialsToSort.Add(posMaterial);
                }
            }
            List<PosMaterial> sortedPosMaterials = await PosMaterialListSorter.SortPosMaterialsAsync(posMaterialsToSort);
            // Kept so later SaveItemAsync and RaisePosMaterialAddIfNeeded calls can move materials
            // out of and back into the list, with event indices.
            _currentPosMaterials = sortedPosMaterials;
            return new CollectionPresenter<PosMaterial>(sortedPosMaterials);
        }

        /// <summary>
        /// Prints the business audit with the given template. The enum is cast to the
        /// business-layer type by its numeric value. An exception thrown inside the scheduled work
        /// is captured and rethrown after the await. A null print file is returned as null rather
        /// than wrapped.
        /// </summary>
        public async Task<PrintFile> PrintAsync(PosAuditPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
        {
            BusinessLayer.Infrastructure.Printing.PrintFile printFile = null;
            Exception exception = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                try
                {
                    printFile = _editablePosAudit.Print(printTemplate.BlPosAuditPrintTemplate, (Ixritec.BusinessLayer.Infrastructure.Printing.PrintEngineExportType)printEngineExportType);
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
            if (printFile == null)
            {
                return null;
            }
            return new PrintFile(printFile);
        }

        /// <summary>
        /// The filter is built before scheduling and limits the result to POS audit templates in
        /// the formats the session supports; each loaded template is cast to the business POS audit
        /// template type.
        /// </summary>
        public async Task<CollectionPresenter<PosAuditPrintTemplate>> GetAvailablePrintTemplates()
        {
            List<PosAuditPrintTemplate> printtemplates = new List<PosAuditPrintTemplate>();

            PrintTemplateCollectionFilterBuilder filter = new PrintTemplateCollectionFilterBuilder();
            filter.FilterPosAuditPrintTemplates();
            filter.FilterSupportedPrintTemplateFormats(ApplicationSessionContext.Instance.SupportedPrintTemplateFormats);
            await CustomTaskScheduler.Schedule(() =>
            {
                PrintTemplateCollection printTemplates = new PrintTemplateCollection();
                printTemplates.LoadItems(filter);
                foreach (BusinessLayer.PrintTemplates.PrintTemplate printTemplate in printTemplates)
                {
                    printtemplates.Add(new PosAuditPrintTemplate((BusinessLayer.PrintTemplates.PosAuditPrintTemplate)printTemplate));
                }
            });
            return new CollectionPresenter<PosAuditPrintTemplate>(printtemplates);
        }

        /// <summary>
        /// Order matters: ValidateItemsAsync throws on the first invalid item before anything is
        /// saved. Only then are the business save and the blob synchronization run, and the saved
        /// callback is awaited with the wrapped result.
        /// </summary>
        public async Task<PosAudit> SaveAsync()
        {
            await ValidateItemsAsync();
            FinalPosAudit posAudit = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                posAudit = _editablePosAudit.Save();
            });
            await _blobUploader.BackgroundSynchronizationAsync();
            PosAudit result = new PosAudit(posAudit);
            if (_savedAction != null)
            {
                await _savedAction(result);
            }
            return result;
        }

        /// <summary>
        /// Runs the business validation and maps only the OneOrMorePosMaterialsAreNotAudited
        /// failure; other failure kinds are not carried into the result. If nothing failed, the
        /// list is empty.
        /// </summary>
        public async Task<ValidationResult<PosAuditFailedValidation>> ValidateAsync()
        {
            List<PosAuditFailedValidation> failedValidations = new List<PosAuditFailedValidation>();
            await CustomTaskScheduler.Schedule(() =>
            {
                BusinessLayer.PosMaterials.PosAudits.PosAuditValidation blValidationResult = _editablePosAudit.Validate();
                foreach (BusinessLayer.PosMaterials.PosAudits.PosAuditValidationResult item in blValidationResult.FailedValidations)
                {
                    if (item.Identification == BusinessLayer.PosMaterials.PosAudits.PosAuditValidationFailure.OneOrMorePosMaterialsAreNotAudited)
                    {
                        failedValidations.Add(PosAuditFailedValidation.OneOrMorePosMaterialsAreNotAudited);
                    }
                }
            });
            return new ValidationResult<PosAuditFailedValidation>(failedValidations);
        }

        /// <summary>
        /// Disposes each registered wrapper, then empties all collections. The lazily set lists use
        /// ?. because they stay null if never loaded, and the barcode processor is disposed only if
        /// it was created.
        /// </summary>
        internal void InternalDispose()
        {
            DisposeItems();
            _newItemsProductIdWithoutSn.Clear();
            _newItems.Clear();
            _foundItems.Clear();
            _missingItems.Clear();
            _posMaterialIdsInAudit.Clear();
            _posMaterialProductIdsWithoutSn.Clear();
            _posMaterials?.Clear();
            _currentPosMaterials?.Clear();
            _currentNewItems?.Clear();
            _currentFoundItems?.Clear();
            _currentMissingItems?.Clear();
            _newItemsWithSn.Clear();
            if (_barcodeProcessor != null)
            {
                _barcodeProcessor.Dispose();
            }
        }

        /// <summary>
        /// Searches only the displayed available list, so it returns null before
        /// GetAvailablePosMaterials has run and for materials already in the audit, which that list
        /// excludes.
        /// </summary>
        internal PosMaterial GetPosMaterial(int posMaterialInternalId)
        {
            PosMaterial posMaterial = null;
            if (_currentPosMaterials != null)
            {
                posMaterial = _currentPosMaterials.FirstOrDefault(x => x.BlPosMaterial.PosMaterialInternalId == posMaterialInternalId);
            }
            return posMaterial;
        }

        /// <summary>
        /// Only raises BarcodeScannerPosMaterialFound; there is no await, so the returned task is
        /// already complete.
        /// </summary>
        internal async Task ProcessPosmaterialFindByBarcodeScanerAsync(PosMaterial posMaterial)
        {
            OnBarcodeScannerPosMaterialFound(new BarcodeScannerAuditProductFoundEventArgs(posMaterial));
        }

        /// <summary>
        /// Loads the customer's POS materials in two passes, first with serial number and then
        /// without, and applies the same search and type filters to both. The flag is reset and the
        /// dictionary replaced before the scheduled load. Each pass casts to the subtype its filter
        /// selects.
        /// </summary>
        internal async Task InintPosMaterialsIfNeededAsync()
        {
            if (_posMaterials != null && !_shouldInitPosMaterials)
            {
                return;
            }

            _shouldInitPosMaterials = false;

            _posMaterials = new Dictionary<int, PosMaterial>();

            await CustomTaskScheduler.Schedule(() =>
            {
                // The same collection object is reloaded with the second filter below, so its
                // contents are replaced between the two passes.
                BusinessLayer.PosMaterials.PosMaterialCollection posMaterials = _editablePosAudit.Customer.PosMaterials;

                BusinessLayer.PosMaterials.PosMaterialCollectionFilterBuilder posMaterialCollectionFilterBuilder = new BusinessLayer.PosMaterials.PosMaterialCollectionFilterBuilder();
                posMaterialCollectionFilterBuilder.FilterPosMaterialsWithPosMaterialSerialNumberType(BusinessLayer.PosMaterials.PosMaterialSerialNumberType.WithSerialNumber);
                if (_currentSearchText != null)
                {
                    posMaterialCollectionFilterBuilder.FilterPosMaterialsUsingFulltext(_currentSearchText);
                }
                if (!IsFullAudit)
                {
                    posMaterialCollectionFilterBuilder.FilterPosMaterialsWithPosMaterialType(_editablePosAudit.PosMaterialType);
                }
                posMaterials.LoadItems(posMaterialCollectionFilterBuilder);
                foreach (BusinessLayer.PosMaterials.PosMaterial posMaterial in posMaterials)
                {
                    // Dictionary.Add throws ArgumentException if one internal id comes back in
                    // both passes.
                    _posMaterials.Add(posMaterial.PosMaterialInternalId, new PosMaterialWithSerialNumber((BusinessLayer.PosMaterials.PosMaterialWithSerialNumber)posMaterial));
                }

                posMaterialCollectionFilterBuilder = new BusinessLayer.PosMaterials.PosMaterialCollectionFilterBuilder();
                posMaterialCollectionFilterBuilder.FilterPosMaterialsWithPosMaterialSerialNumberType(BusinessLayer.PosMaterials.PosMaterialSerialNumberType.WithoutSerialNumber);
                if (_currentSearchText != null)
                {
                    posMaterialCollectionFilterBuilder.FilterPosMaterialsUsingFulltext(_currentSearchText);
                }
                if (!IsFullAudit)
                {
                    posMaterialCollectionFilterBuilder.FilterPosMaterialsWithPosMaterialType(_editablePosAudit.PosMaterialType);
                }
                posMaterials.LoadItems(posMaterialCollectionFilterBuilder);
                foreach (BusinessLayer.PosMaterials.PosMaterial posMaterial in posMaterials)
                {
                    _posMaterials.Add(posMaterial.PosMaterialInternalId, new PosMaterialWithoutSerialNumber((BusinessLayer.PosMaterials.PosMaterialWithoutSerialNumber)posMaterial));
                    // Product ids are recorded only for materials without serial number, which
                    // GetAvailableProductsForNewItem uses to hide those products.
                    _posMaterialProductIdsWithoutSn.Add(posMaterial.ProductInternalId);
                }
            });
        }

        /// <summary>
        /// Each On... method copies its event to a local before the null-conditional invoke, so a
        /// handler removed between the check and the call does not cause a NullReferenceException.
        /// </summary>
        protected virtual void OnBarcodeScannerPosMaterialFound(BarcodeScannerAuditProductFoundEventArgs e)
        {
            EventHandler<BarcodeScannerAuditProductFoundEventArgs> handler = BarcodeScannerPosMaterialFound;
            handler?.Invoke(this, e);
        }

        protected virtual void OnFoundPosAuditItemRemoved(CollectionItemRemoveEventArgs<EditableFoundPosAuditItem> e)
        {
            EventHandler<CollectionItemRemoveEventArgs<EditableFoundPosAuditItem>> handler = FoundPosAuditItemRemoved;
            handler?.Invoke(this, e);
        }

        protected virtual void OnFoundPosAuditItemAdded(CollectionItemAddEventArgs<EditableFoundPosAuditItem> e)
        {
            EventHandler<CollectionItemAddEventArgs<EditableFoundPosAuditItem>> handler = FoundPosAuditItemAdded;
            handler?.Invoke(this, e);
        }

        protected virtual void OnMissingPosAuditItemRemoved(CollectionItemRemoveEventArgs<EditableMissingPosAuditItem> e)
        {
            EventHandler<CollectionItemRemoveEventArgs<EditableMissingPosAuditItem>> handler = MissingPosAuditItemRemoved;
            handler?.Invoke(this, e);
        }

        protected virtual void OnMissingPosAuditItemAdded(CollectionItemAddEventArgs<EditableMissingPosAuditItem> e)
        {
            EventHandler<CollectionItemAddEventArgs<EditableMissingPosAuditItem>> handler = MissingPosAuditItemAdded;
            handler?.Invoke(this, e);
        }

        protected virtual void OnNewPosAuditItemRemoved(CollectionItemRemoveEventArgs<EditableNewPosAuditItem> e)
        {
            EventHandler<CollectionItemRemoveEventArgs<EditableNewPosAuditItem>> handler = NewPosAuditItemRemoved;
            handler?.Invoke(this, e);
        }

        protected virtual void OnNewPosAuditItemAdded(CollectionItemAddEventArgs<EditableNewPosAuditItem> e)
        {
            EventHandler<CollectionItemAddEventArgs<EditableNewPosAuditItem>> handler = NewPosAuditItemAdded;
            handler?.Invoke(this, e);
        }

        protected virtual void OnPosMaterialRemoved(CollectionItemRemoveEventArgs<PosMaterial> e)
        {
            EventHandler<CollectionItemRemoveEventArgs<PosMaterial>> handler = PosMaterialRemoved;
            handler?.Invoke(this, e);
        }

        protected virtual void OnPosMaterialAdded(CollectionItemAddEventArgs<PosMaterial> e)
        {
            EventHandler<CollectionItemAddEventArgs<PosMaterial>> handler = PosMaterialAdded;
            handler?.Invoke(this, e);
        }

        /// <summary>
        /// Called only from InternalDispose, before the dictionaries are cleared.
        /// </summary>
        private void DisposeItems()
        {
            foreach (EditableNewPosAuditItem posAuditItem in _newItems.Values)
            {
                posAuditItem.InternalDispose();
            }
            foreach (EditableFoundPosAuditItem posAuditItem in _foundItems.Values)
            {
                posAuditItem.InternalDispose();
            }
            foreach (EditableMissingPosAuditItem posAuditItem in _missingItems.Values)
            {
                posAuditItem.InternalDispose();
            }
        }

        /// <summary>
        /// Returns null for business items not registered as new, which is how the list loaders
        /// drop items from other groups.
        /// </summary>
        private EditableNewPosAuditItem GetNewPosAuditItem(BusinessLayer.PosMaterials.PosAudits.EditablePosAuditItem editablePosAuditItem)
        {
            EditableNewPosAuditItem auditItem = null;
            if (_newItems.ContainsKey(editablePosAuditItem.PosAuditItemInternalId))
            {
                auditItem = _newItems[editablePosAuditItem.PosAuditItemInternalId];
            }
            return auditItem;
        }

        private EditableFoundPosAuditItem GetFoundPosAuditItem(BusinessLayer.PosMaterials.PosAudits.EditablePosAuditItem editablePosAuditItem)
        {
            EditableFoundPosAuditItem auditItem = null;
            if (_foundItems.ContainsKey(editablePosAuditItem.PosAuditItemInternalId))
            {
                auditItem = _foundItems[editablePosAuditItem.PosAuditItemInternalId];
            }
            return auditItem;
        }

        private EditableMissingPosAuditItem GetMissingPosAuditItem(BusinessLayer.PosMaterials.PosAudits.EditablePosAuditItem editablePosAuditItem)
        {
            EditableMissingPosAuditItem auditItem = null;
            if (_missingItems.ContainsKey(editablePosAuditItem.PosAuditItemInternalId))
            {
                auditItem = _missingItems[editablePosAuditItem.PosAuditItemInternalId];
            }
            return auditItem;
        }

        /// <summary>
        /// Goes through new, found and missing items in that order. Each item is cast by its
        /// serial-number type so the matching ValidateAsync runs. The first false result throws
        /// InvalidOperationException with no message, which stops SaveAsync before the business
        /// save.
        /// </summary>
        private async Task ValidateItemsAsync()
        {
            foreach (EditableNewPosAuditItem item in _newItems.Values)
            {
                bool validation;
                if (item.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithSerialNumber)
                {
                    validation = (await ((EditableNewPosAuditItemWithSerialNumber)item).ValidateAsync()).Result;
                }
                else
                {
                    validation = (await ((EditableNewPosAuditItemWithoutSerialNumber)item).ValidateAsync()).Result;
                }
                if (!validation)
                {
                    throw new InvalidOperationException();
                }
            }
            foreach (EditableFoundPosAuditItem item in _foundItems.Values)
            {
                bool validation;
                if (item.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithSerialNumber)
                {
                    validation = (await ((EditableFoundPosAuditItemWithSerialNumber)item).ValidateAsync()).Result;
                }
                else
                {
                    validation = (await ((EditableFoundPosAuditItemWithoutSerialNumber)item).ValidateAsync()).Result;
                }
                if (!validation)
                {
                    throw new InvalidOperationException();
                }
            }
            foreach (EditableMissingPosAuditItem item in _missingItems.Values)
            {
                bool validation;
                if (item.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithSerialNumber)
                {
                    validation = (await ((EditableMissingPosAuditItemWithSerialNumber)item).ValidateAsync()).Result;
                }
                else
                {
                    validation = (await ((EditableMissingPosAuditItemWithoutSerialNumber)item).ValidateAsync()).Result;
                }
                if (!validation)
                {
                    throw new InvalidOperationException();
                }
            }
        }

        /// <summary>
        /// Passed to each serial-number new item. It returns true when another saved new item, or
        /// any loaded POS material with serial number, has the same product id and serial number.
        /// For example, a material with product 7 and serial "abc" makes a new item with product 7
        /// and "ABC" a duplicate. Only materials from the last load are checked, and that load
        /// depends on the search text.
        /// </summary>
        private bool CheckDuplicateSerialNumber(EditableNewPosAuditItemWithSerialNumber editablePosAuditItemWithSerialNumber)
        {
            if (_newItemsWithSn.Any(x => EqualNewItemWithSn(x, editablePosAuditItemWithSerialNumber)))
            {
                return true;
            }
            if (_posMaterials.Where(x => x.Value.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithSerialNumber).Any(x => EqualPosMaterialtemWithSn((PosMaterialWithSerialNumber)x.Value, editablePosAuditItemWithSerialNumber)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Serial numbers match regardless of case under the current culture; the last test stops
        /// an item from matching itself.
        /// </summary>
        private bool EqualNewItemWithSn(EditableNewPosAuditItemWithSerialNumber editableNewPosAuditItemWithSerialNumber1, EditableNewPosAuditItemWithSerialNumber editableNewPosAuditItemWithSerialNumber2)
        {
            return editableNewPosAuditItemWithSerialNumber1.Product.BlProduct.ProductInternalId == editableNewPosAuditItemWithSerialNumber2.Product.BlProduct.ProductInternalId
                && string.Equals(editableNewPosAuditItemWithSerialNumber1.SerialNumber, editableNewPosAuditItemWithSerialNumber2.SerialNumber, StringComparison.CurrentCultureIgnoreCase)
                && editableNewPosAuditItemWithSerialNumber1 != editableNewPosAuditItemWithSerialNumber2;
        }

        /// <summary>
        /// Same product-and-serial test as EqualNewItemWithSn, without the identity check, since a
        /// loaded material is never one of the new items.
        /// </summary>
        private bool EqualPosMaterialtemWithSn(PosMaterialWithSerialNumber posMaterialWithSerialNumber, EditableNewPosAuditItemWithSerialNumber editableNewPosAuditItemWithSerialNumber2)
        {
            return posMaterialWithSerialNumber.BlProduct.ProductInternalId == editableNewPosAuditItemWithSerialNumber2.Product.BlProduct.ProductInternalId
                && string.Equals(posMaterialWithSerialNumber.SerialNumber, editableNewPosAuditItemWithSerialNumber2.SerialNumber, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Callback given to every wrapper. First removes the item's POS material from the
        /// displayed available list and raises the remove event at the material's old index. It
        /// then adds the item to its group's list, re-sorts it and raises the add event at the
        /// sorted index. For example, adding B to [A, C] gives [A, B, C] and index 1. Each step is
        /// skipped while its list is not loaded.
        /// </summary>
        private async Task SaveItemAsync(EditablePosAuditItem item)
        {
            PosMaterial posMaterial = GetPosMaterial(item);
            if (posMaterial != null && _currentPosMaterials != null)
            {
                int index = _currentPosMaterials.IndexOf(posMaterial);
                if (index >= 0)
                {
                    _currentPosMaterials.RemoveAt(index);
                    OnPosMaterialRemoved(new CollectionItemRemoveEventArgs<PosMaterial>(posMaterial, index));
                }
            }
            if (item.Type == PosAuditItemType.Found)
            {
                if (_currentFoundItems != null)
                {
                    EditableFoundPosAuditItem editableFoundPosAuditItem = (EditableFoundPosAuditItem)item;
                    _currentFoundItems.Add(editableFoundPosAuditItem);
                    // The sorter returns a list that replaces the field, so the index must be
                    // looked up in the new list after sorting.
                    _currentFoundItems = await PosMaterialListSorter.SortEditableFoundPosAuditItemsAsync(_currentFoundItems);
                    OnFoundPosAuditItemAdded(new CollectionItemAddEventArgs<EditableFoundPosAuditItem>(editableFoundPosAuditItem, _currentFoundItems.IndexOf(editableFoundPosAuditItem)));
                    // Only found items without serial number can spawn a linked missing or new
                    // item, based on the counted quantity.
                    if (item.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithoutSerialNumber)
                    {
                        await UpdateRefItemsAsync((EditableFoundPosAuditItemWithoutSerialNumber)item);
                    }
                }
            }
            else if (item.Type == PosAuditItemType.Missing)
            {
                if (_currentMissingItems != null)
                {
                    EditableMissingPosAuditItem editableMissingPosAuditItem = (EditableMissingPosAuditItem)item;
                    _currentMissingItems.Add(editableMissingPosAuditItem);
                    _currentMissingItems = await PosMaterialListSorter.SortEditableMissingPosAuditItemsAsync(_currentMissingItems);
                    OnMissingPosAuditItemAdded(new CollectionItemAddEventArgs<EditableMissingPosAuditItem>(editableMissingPosAuditItem, _currentMissingItems.IndexOf(editableMissingPosAuditItem)));
                }
            }
            else
            {
                // Serial-number new items are recorded here even when the new list is not loaded,
                // so duplicate checks still see them.
                if (item.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithSerialNumber)
                {
                    _newItemsWithSn.Add((EditableNewPosAuditItemWithSerialNumber)item);
                }
                if (_currentNewItems != null)
                {
                    EditableNewPosAuditItem editableNewPosAuditItem = (EditableNewPosAuditItem)item;
                    _currentNewItems.Add(editableNewPosAuditItem);
                    _currentNewItems = await PosMaterialListSorter.SortEditableNewPosAuditItemsAsync(_currentNewItems);
                    OnNewPosAuditItemAdded(new CollectionItemAddEventArgs<EditableNewPosAuditItem>((EditableNewPosAuditItem)item, _currentNewItems.IndexOf(editableNewPosAuditItem)));
                }
            }
        }

        /// <summary>
        /// Compares the found quantity with the expected total. With a total of 5 and 3 found, a
        /// linked missing item is created; with 7 found, a linked new item is created; with exactly
        /// 5 found, nothing happens. The linked wrapper wraps the same business item, copies the
        /// form answer, marks it as loaded and links both sides so removal can cascade.
        /// </summary>
        private async Task UpdateRefItemsAsync(EditableFoundPosAuditItemWithoutSerialNumber item)
        {
            if (item.FoundQuantity < item.TotalQuantity)
            {
                EditableMissingPosAuditItemWithoutSerialNumber missingItem = new EditableMissingPosAuditItemWithoutSerialNumber((BusinessLayer.PosMaterials.PosAudits.EditablePosAuditItemWithoutSerialNumber)item.BlEditablePosAuditItem, (PosMaterialWithoutSerialNumber)item.PosMaterial, RemoveItemAfterRevertAsync, SaveItemAsync, false, true)
                {
                    FormAnswer = item.FormAnswer,
                    IsAnswerLoaded = true
                };
                // Uses the found item's own id as key; that works because found and missing items
                // are kept in separate dictionaries.
                _missingItems.Add(missingItem.BlEditablePosAuditItem.PosAuditItemInternalId, missingItem);

                missingItem.RefFoundItem = item;
                item.RefMissingItem = missingItem;
                if (_currentMissingItems != null)
                {
                    _currentMissingItems.Add(missingItem);
                    _currentMissingItems = await PosMaterialListSorter.SortEditableMissingPosAuditItemsAsync(_currentMissingItems);
                    OnMissingPosAuditItemAdded(new CollectionItemAddEventArgs<EditableMissingPosAuditItem>(missingItem, _currentMissingItems.IndexOf(missingItem)));
                }
            }
            else if (item.FoundQuantity > item.TotalQuantity)
            {
                // The extra quantity becomes a new item for the product, so the
                // one-new-item-per-product rule applies and an existing new item for it throws.
                if (_newItemsProductIdWithoutSn.Contains(item.Product.BlProduct.ProductInternalId))
                {
                    throw new InvalidOperationException();
                }
                bool adjustPosMaterialAfterAudit = await ApplicationOptions.Instance.GetAdjustPosMaterialAfterAuditAsync();
                _newItemsProductIdWithoutSn.Add(item.Product.BlProduct.ProductInternalId);
                EditableNewPosAuditItemWithoutSerialNumber newItem = new EditableNewPosAuditItemWithoutSerialNumber((BusinessLayer.PosMaterials.PosAudits.EditablePosAuditItemWithoutSerialNumber)item.BlEditablePosAuditItem, adjustPosMaterialAfterAudit, item.Product, RemoveItemAfterRevertAsync, SaveItemAsync, false, true)
                {
                    FormAnswer = item.FormAnswer,
                    IsAnswerLoaded = true
                };
                _newItems.Add(newItem.BlEditablePosAuditItem.PosAuditItemInternalId, newItem);

                newItem.RefFoundItem = item;
                item.RefNewItem = newItem;
                if (_currentNewItems != null)
                {
                    _currentNewItems.Add(newItem);
                    _currentNewItems = await PosMaterialListSorter.SortEditableNewPosAuditItemsAsync(_currentNewItems);
                    OnNewPosAuditItemAdded(new CollectionItemAddEventArgs<EditableNewPosAuditItem>(newItem, _currentNewItems.IndexOf(newItem)));
                }
            }
        }

        /// <summary>
        /// Callback used by wrappers on revert: bookkeeping, business removal and disposal happen,
        /// but no list changes, no events and no cascade to linked items.
        /// </summary>
        private async Task RemoveItemAfterRevertAsync(EditablePosAuditItem item)
        {
            await RemoveItemAsync(item, false, true);
        }

        /// <summary>
        /// Removes the item from its group's bookkeeping, then from the business audit. When
        /// raiseEvents is set, raiseDeleteEvent controls whether the item's POS material goes back
        /// into the available list; the remove event is raised and linked items without serial
        /// number are removed too. The item is disposed last in every case.
        /// </summary>
        private async Task RemoveItemAsync(EditablePosAuditItem item, bool raiseEvents, bool raiseDeleteEvent)
        {
            if (item.Type == PosAuditItemType.New)
            {
                _newItems.Remove(item.BlEditablePosAuditItem.PosAuditItemInternalId);
                if (item.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithoutSerialNumber)
                {
                    // Frees the product for another new item without serial number.
                    _newItemsProductIdWithoutSn.Remove(item.Product.BlProduct.ProductInternalId);
                }
                else
                {
                    _newItemsWithSn.Remove((EditableNewPosAuditItemWithSerialNumber)item);
                }
            }
            else if (item.Type == PosAuditItemType.Missing)
            {
                _missingItems.Remove(item.BlEditablePosAuditItem.PosAuditItemInternalId);
                // Found and missing items release their material id so the material can be chosen
                // again.
                _posMaterialIdsInAudit.Remove(((EditableMissingPosAuditItem)item).PosMaterial.BlPosMaterial.PosMaterialInternalId);
            }
            else
            {
                _foundItems.Remove(item.BlEditablePosAuditItem.PosAuditItemInternalId);
                _posMaterialIdsInAudit.Remove(((EditableFoundPosAuditItem)item).PosMaterial.BlPosMaterial.PosMaterialInternalId);
            }
            await CustomTaskScheduler.Schedule(() =>
            {
                _editablePosAudit.PosAuditItems.RemoveItem(item.BlEditablePosAuditItem);
            });
            if (raiseEvents)
            {
                if (raiseDeleteEvent)
                {
                    await RaisePosMaterialAddIfNeeded(item);
                }
                RaiseDeleteItemEventIfNeeded(item);
                if (item.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithoutSerialNumber)
                {
                    await RemoveRefItemWithoutSnAsync(item);
                }
            }
            item.InternalDispose();
        }

        /// <summary>
        /// Removes the partner of an item without serial number. Both links are cleared before the
        /// recursive call, so the partner's own cascade finds no link and stops. A found or missing
        /// partner of a missing or found item is removed without returning its POS material,
        /// because the item being removed has already returned the material they share. A new item
        /// has no POS material, so its found partner is removed with the material returned.
        /// </summary>
        private async Task RemoveRefItemWithoutSnAsync(EditablePosAuditItem item)
        {
            if (item.Type == PosAuditItemType.Found)
            {
                EditableFoundPosAuditItemWithoutSerialNumber foundItem = (EditableFoundPosAuditItemWithoutSerialNumber)item;
                if (foundItem.RefNewItem != null)
                {
                    EditableNewPosAuditItemWithoutSerialNumber refNewItem = foundItem.RefNewItem;
                    foundItem.RefNewItem = null;
                    refNewItem.RefFoundItem = null;
                    await RemoveItemAsync(refNewItem, true, false);
                }
                if (foundItem.RefMissingItem != null)
                {
                    EditableMissingPosAuditItemWithoutSerialNumber refMissingItem = foundItem.RefMissingItem;
                    foundItem.RefMissingItem = null;
                    refMissingItem.RefFoundItem = null;
                    await RemoveItemAsync(refMissingItem, true, false);
                }
            }
            else if (item.Type == PosAuditItemType.Missing)
            {
                EditableMissingPosAuditItemWithoutSerialNumber missingItem = (EditableMissingPosAuditItemWithoutSerialNumber)item;
                if (missingItem.RefFoundItem != null)
                {
                    EditableFoundPosAuditItemWithoutSerialNumber refFoundItem = missingItem.RefFoundItem;
                    missingItem.RefFoundItem = null;
                    refFoundItem.RefMissingItem = null;
                    await RemoveItemAsync(refFoundItem, true, false);
                }
            }
            else
            {
                EditableNewPosAuditItemWithoutSerialNumber newItem = (EditableNewPosAuditItemWithoutSerialNumber)item;
                if (newItem.RefFoundItem != null)
                {
                    EditableFoundPosAuditItemWithoutSerialNumber refFoundItem = newItem.RefFoundItem;
                    newItem.RefFoundItem = null;
                    refFoundItem.RefNewItem = null;
                    await RemoveItemAsync(refFoundItem, true, true);
                }
            }
        }

        /// <summary>
        /// Removes the item from its displayed list and raises the remove event with its index from
        /// before removal; nothing happens if the list is not loaded or the item is not in it.
        /// </summary>
        private void RaiseDeleteItemEventIfNeeded(EditablePosAuditItem item)
        {
            if (item.Type == PosAuditItemType.Found)
            {
                if (_currentFoundItems != null)
                {
                    int index = _currentFoundItems.IndexOf((EditableFoundPosAuditItem)item);
                    if (index >= 0)
                    {
                        _currentFoundItems.RemoveAt(index);
                        OnFoundPosAuditItemRemoved(new CollectionItemRemoveEventArgs<EditableFoundPosAuditItem>((EditableFoundPosAuditItem)item, index));
                    }
                }
            }
            else if (item.Type == PosAuditItemType.Missing)
            {
                if (_currentMissingItems != null)
                {
                    int index = _currentMissingItems.IndexOf((EditableMissingPosAuditItem)item);
                    if (index >= 0)
                    {
                        _currentMissingItems.RemoveAt(index);
                        OnMissingPosAuditItemRemoved(new CollectionItemRemoveEventArgs<EditableMissingPosAuditItem>((EditableMissingPosAuditItem)item, index));
                    }
                }
            }
            else
            {
                if (_currentNewItems != null)
                {
                    int index = _currentNewItems.IndexOf((EditableNewPosAuditItem)item);
                    if (index >= 0)
                    {
                        _currentNewItems.RemoveAt(index);
                        OnNewPosAuditItemRemoved(new CollectionItemRemoveEventArgs<EditableNewPosAuditItem>((EditableNewPosAuditItem)item, index));
                    }
                }
            }
        }

        /// <summary>
        /// Only found and missing items carry a POS material; a new item gives null, so the callers
        /// change nothing in the available list for it.
        /// </summary>
        private PosMaterial GetPosMaterial(EditablePosAuditItem item)
        {
            PosMaterial posMaterial = null;
            if (item.Type == PosAuditItemType.Found)
            {
                posMaterial = ((EditableFoundPosAuditItem)item).PosMaterial;
            }
            else if (item.Type == PosAuditItemType.Missing)
            {
                posMaterial = ((EditableMissingPosAuditItem)item).PosMaterial;
            }
            return posMaterial;
        }

        /// <summary>
        /// Puts the material back into the displayed available list, re-sorts it and raises
        /// PosMaterialAdded at the material's sorted index. This is skipped for new items and while
        /// the list is not loaded.
        /// </summary>
        private async Task RaisePosMaterialAddIfNeeded(EditablePosAuditItem item)
        {
            PosMaterial posMaterial = GetPosMaterial(item);
            if (posMaterial != null && _currentPosMaterials != null)
            {
                _currentPosMaterials.Add(posMaterial);
                _currentPosMaterials = await PosMaterialListSorter.SortPosMaterialsAsync(_currentPosMaterials);
                OnPosMaterialAdded(new CollectionItemAddEventArgs<PosMaterial>(posMaterial, _currentPosMaterials.IndexOf(posMaterial)));
            }
        }
    }
}
