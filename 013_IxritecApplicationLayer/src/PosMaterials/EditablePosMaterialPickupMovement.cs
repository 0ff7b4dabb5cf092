/*
 * Wraps a business-layer pickup movement for the application layer. Header values such as the
 * date, codelist values and free fields pass straight through to it, while pickup items and the
 * customer's available POS materials are wrapped and cached here. Calls into the business layer
 * that load, add, remove, validate, save or print are run through CustomTaskScheduler, and their
 * results come back through captured locals. Items are loaded lazily into _currentItems and
 * _addedItemsWithoutSn. Quantity changes reported by non-serial items update the available
 * materials and raise PosMaterialAdded or PosMaterialRemoved. SaveAsync validates, saves once,
 * runs the blob uploader and then hands the saved movement to the callback given at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.ApplicationLayer.Infrastructure.Printing;
using Ixritec.ApplicationLayer.PrintTemplates;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.PosMaterials;

namespace Ixritec.ApplicationLayer.PosMaterials
{
    public class EditablePosMaterialPickupMovement : IDisposable
    {
        private readonly BusinessLayer.PosMaterials.EditablePosMaterialPickupMovement _editablePosMaterialPickupMovement;
        /// <summary>
        /// Filled only by AddPickupItemAsync and emptied by RemovePickupItemAsync, so items loaded
        /// from the business layer are not in it; GetPosMaterial reads its values to hide materials
        /// that were added in this session.
        /// </summary>
        private readonly Dictionary<int, int> _addedPosmaterials; //<PosMaterialMovementItemInternalId,PosMaterialInternalId>
        private readonly Customer _customer;
        /// <summary>
        /// Callback awaited at the end of SaveAsync with the saved movement; InternalDispose sets
        /// it to null.
        /// </summary>
        private Func<PosMaterialPickupMovement, System.Threading.Tasks.Task> _savedAction;
        private readonly EditablePosMaterialMovementAvailableType _availableType;

        /// <summary>
        /// Non-serial pickup items keyed by ProductInternalId, so each product has at most one such
        /// item; null until items are first loaded, which is the signal LoadPickupItemsIfNeeded
        /// checks.
        /// </summary>
        private Dictionary<int, EditablePosMaterialPickupMovementItemWithoutSerialNumber> _addedItemsWithoutSn;
        /// <summary>
        /// Every wrapped pickup item, both serial and non-serial, that DisposeItems disposes and
        /// ValidateItems checks.
        /// </summary>
        private List<EditablePosMaterialPickupMovementItem> _currentItems;
        /// <summary>
        /// The materials shown by the last GetAvailablePosMaterials call, as the same wrapper
        /// instances held in _posMaterials, so IndexOf in GetAddPosMaterilIndex can compare by
        /// reference.
        /// </summary>
        private List<PosMaterial> _currentPosMaterials;
        /// <summary>
        /// One-time cache of wrappers for all of the customer's POS materials keyed by
        /// PosMaterialInternalId, built by InintPosMaterialsIfNeeded.
        /// </summary>
        private Dictionary<int, PosMaterial> _posMaterials;
        private PosMaterialPickupMovementBarcodeProcessor _barcodeProcessor;
        private string _currentAvailablePosMaterialsFullTextSearch;
        /// <summary>
        /// Set before the business-layer save so that a second SaveAsync call throws instead of
        /// saving again.
        /// </summary>
        private bool _alreadySaved;
        private readonly BlobUploader _blobUploader;
        /// <summary>
        /// Also decides IsReasonMandatory (any reasons at all), and when exactly one exists
        /// AddPickupItemAsync preselects it.
        /// </summary>
        private readonly List<BusinessLayer.Codelists.CodelistItem> _availableReasons;

        /// <summary>
        /// Only stores its arguments; nothing is loaded until one of the async methods runs.
        /// </summary>
        internal EditablePosMaterialPickupMovement(BusinessLayer.PosMaterials.EditablePosMaterialPickupMovement editablePosMaterialPickupMovement,Customer customer, Func<PosMaterialPickupMovement, System.Threading.Tasks.Task> savedAction, EditablePosMaterialMovementAvailableType availableType, List<BusinessLayer.Codelists.CodelistItem> availableReasons)
        {
            _editablePosMaterialPickupMovement = editablePosMaterialPickupMovement;
            _customer = customer;
            _savedAction = savedAction;
            _availableType = availableType;
            _addedPosmaterials = new Dictionary<int, int>();
            _blobUploader = new BlobUploader();
            _availableReasons = availableReasons;
        }

        public event EventHandler<BarcodeScannerPickupProductFoundEventArgs> BarcodeScannerPosMaterialFound;
        public event EventHandler<CollectionItemAddEventArgs<PosMaterial>> PosMaterialAdded;
        public event EventHandler<CollectionItemRemoveEventArgs<PosMaterial>> PosMaterialRemoved;

        /// <summary>
        /// Exposes the customer's business-layer collection that GetAvailablePosMaterials reloads
        /// with a filter, so its content reflects the last load.
        /// </summary>
        internal BusinessLayer.PosMaterials.PosMaterialCollection PosMaterials => _customer.BlCustomer.PosMaterials;
        internal string CurrentAvailablePosMaterialsFullTextSearch => _currentAvailablePosMaterialsFullTextSearch;

        /// <summary>
        /// Casts the business-layer enum value straight to the application-layer enum, so the two
        /// enums must keep matching numeric values.
        /// </summary>
        public PosMaterialMovementType Type => (Ixritec.ApplicationLayer.PosMaterials.PosMaterialMovementType)_editablePosMaterialPickupMovement.Type;

        public DateTime DeliveryDate
        {
            get
            {
                return _editablePosMaterialPickupMovement.ProposedDate;
            }

            set
            {
                _editablePosMaterialPickupMovement.ProposedDate = value;
            }
        }

        /// <summary>
        /// Each get builds a new CodelistItem wrapper around the stored business value, and null
        /// stays null; the setter stores the wrapped business item, or null. Codelist2Value to
        /// Codelist6Value follow the same pattern.
        /// </summary>
        public CodelistItem Codelist1Value
        {
            get
            {
                if (_editablePosMaterialPickupMovement.Codelist1Value == null) return null;
                return new CodelistItem(_editablePosMaterialPickupMovement.Codelist1Value);
            }
            set
            {
                _editablePosMaterialPickupMovement.Codelist1Value = value?.BlCodelistItem;
            }
        }

        public CodelistItem Codelist2Value
        {
            get
            {
                if (_editablePosMaterialPickupMovement.Codelist2Value == null) return null;
                return new CodelistItem(_editablePosMaterialPickupMovement.Codelist2Value);
            }
            set
            {
                _editablePosMaterialPickupMovement.Codelist2Value = value?.BlCodelistItem;
            }
        }

        public CodelistItem Codelist3Value
        {
            get
            {
                if (_editablePosMaterialPickupMovement.Codelist3Value == null) return null;
                return new CodelistItem(_editablePosMaterialPickupMovement.Codelist3Value);
            }
            set
            {
                _editablePosMaterialPickupMovement.Codelist3Value = value?.BlCodelistItem;
            }
        }

        public CodelistItem Codelist4Value
        {
            get
            {
                if (_editablePosMaterialPickupMovement.Codelist4Value == null) return null;
                return new CodelistItem(_editablePosMaterialPickupMovement.Codelist4Value);
            }
            set
            {
                _editablePosMaterialPickupMovement.Codelist4Value = value?.BlCodelistItem;
            }
        }

        public CodelistItem Codelist5Value
        {
            get
            {
                if (_editablePosMaterialPickupMovement.Codelist5Value == null) return null;
                return new CodelistItem(_editablePosMaterialPickupMovement.Codelist5Value);
            }
            set
            {
                _editablePosMaterialPickupMovement.Codelist5Value = value?.BlCodelistItem;
            }
        }

        public CodelistItem Codelist6Value
        {
            get
            {
                if (_editablePosMaterialPickupMovement.Codelist6Value == null) return null;
                return new CodelistItem(_editablePosMaterialPickupMovement.Codelist6Value);
            }
            set
            {
                _editablePosMaterialPickupMovement.Codelist6Value = value?.BlCodelistItem;
            }
        }

        public string TextField
        {
            get
            {
                return _editablePosMaterialPickupMovement.TextField;
            }
            set
            {
                _editablePosMaterialPickupMovement.TextField = value;
            }
        }

        public int? IntegerField
        {
            get
            {
                return _editablePosMaterialPickupMovement.IntegerField;
            }
            set
            {
                _editablePosMaterialPickupMovement.IntegerField = value;
            }
        }
        public decimal? DecimalField
        {
            get
            {
                return _editablePosMaterialPickupMovement.DecimalField;
            }
            set
            {
                _editablePosMaterialPickupMovement.DecimalField = value;
            }
        }

        public string Note
        {
            get
            {
                return _editablePosMaterialPickupMovement.Note;
            }
            set
            {
                _editablePosMaterialPickupMovement.Note = value;
            }
        }
        /// <summary>
        /// Created lazily on first access with this movement and the session's scanner and audio
        /// player; later reads return the same instance, which InternalDispose disposes.
        /// </summary>
        public PosMaterialPickupMovementBarcodeProcessor BarcodeScanner
        {
            get
            {
                if (_barcodeProcessor == null)
                {
                    _barcodeProcessor = new PosMaterialPickupMovementBarcodeProcessor(this,
                        ApplicationSessionContext.Instance.BarcodeScanner, ApplicationSessionContext.Instance.AudioPlayer);
                }
                return _barcodeProcessor;
            }
        }

        /// <summary>
        /// Returns false when items were never loaded, as well as when the loaded list is empty;
        /// SaveAsync uses it to refuse an empty movement.
        /// </summary>
        public bool HasAnyItems()
        {
            bool result = false;
            if (_currentItems != null)
            {
                result = _currentItems.Count > 0;
            }
            return result;
        }

        public bool CanEditDeliveryDate()
        {
            return _editablePosMaterialPickupMovement.CanEditProposedDate();
        }

        /// <summary>
        /// Reads the label inside CustomTaskScheduler and carries it out through the captured
        /// local. The other label getters below work the same way.
        /// </summary>
        public async System.Threading.Tasks.Task<string> GetCodelist1LabelAsync()
        {
            string label = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovement.Codelist1Label;
            });
            return label;
        }

        public async System.Threading.Tasks.Task<string> GetCodelist2LabelAsync()
        {
            string label = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovement.Codelist2Label;
            });
            return label;
        }

        public async System.Threading.Tasks.Task<string> GetCodelist3LabelAsync()
        {
            string label = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovement.Codelist3Label;
            });
            return label;
        }

        public async System.Threading.Tasks.Task<string> GetCodelist4LabelAsync()
        {
            string label = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovement.Codelist4Label;
            });
            return label;
        }

        public async System.Threading.Tasks.Task<string> GetCodelist5LabelAsync()
        {
            string label = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovement.Codelist5Label;
            });
            return label;
        }

        public async System.Threading.Tasks.Task<string> GetCodelist6LabelAsync()
        {
            string label = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovement.Codelist6Label;
            });
            return label;
        }

        public async System.Threading.Tasks.Task<string> GetTextFieldLabelAsync()
        {
            string label = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovement.TextFieldLabel;
            });
            return label;
        }

        public async System.Threading.Tasks.Task<string> GetIntegerFieldLabelAsync()
        {
            string label = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovement.IntegerFieldLabel;
            });
            return label;
        }

        public async System.Threading.Tasks.Task<string> GetDecimalFieldLabelAsync()
        {
            string label = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                label = BusinessLayer.PosMaterials.EditablePosMaterialDeliveryMovement.DecimalFieldLabel;
            });
            return label;
        }

        /// <summary>
        /// Only the collection lookup runs on the scheduler; GetCodelistValuesAsync is then awaited
        /// outside it to build the presenter. Codelist2 to Codelist6 follow the same pattern.
        /// </summary>
        public async System.Threading.Tasks.Task<CollectionPresenter<CodelistItem>> GetCodelist1PossibleValuesAsync()
        {
            BusinessLayer.Codelists.CodelistItemCollection codelistItemCollection = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                codelistItemCollection = _editablePosMaterialPickupMovement.Codelist1PossibleValues;
            });
            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        public async System.Threading.Tasks.Task<CollectionPresenter<CodelistItem>> GetCodelist2PossibleValuesAsync()
        {
            BusinessLayer.Codelists.CodelistItemCollection codelistItemCollection = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                codelistItemCollection = _editablePosMaterialPickupMovement.Codelist2PossibleValues;
            });
            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        public async System.Threading.Tasks.Task<CollectionPresenter<CodelistItem>> GetCodelist3PossibleValuesAsync()
        {
            BusinessLayer.Codelists.CodelistItemCollection codelistItemCollection = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                codelistItemCollection = _editablePosMaterialPickupMovement.Codelist3PossibleValues;
            });
            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        public async System.Threading.Tasks.Task<CollectionPresenter<CodelistItem>> GetCodelist4PossibleValuesAsync()
        {
            BusinessLayer.Codelists.CodelistItemCollection codelistItemCollection = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                codelistItemCollection = _editablePosMaterialPickupMovement.Codelist4PossibleValues;
            });
            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        public async System.Threading.Tasks.Task<CollectionPresenter<CodelistItem>> GetCodelist5PossibleValuesAsync()
        {
            BusinessLayer.Codelists.CodelistItemCollection codelistItemCollection = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                codelistItemCollection = _editablePosMaterialPickupMovement.Codelist5PossibleValues;
            });
            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        public async System.Threading.Tasks.Task<CollectionPresenter<CodelistItem>> GetCodelist6PossibleValuesAsync()
        {
            BusinessLayer.Codelists.CodelistItemCollection codelistItemCollection = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                codelistItemCollection = _editablePosMaterialPickupMovement.Codelist6PossibleValues;
            });
            return await codelistItemCollection.GetCodelistValuesAsync();
        }

        /// <summary>
        /// Rebuilds the item caches on every call: old wrappers are disposed, the business items
        /// are reloaded, and each is wrapped according to its serial-number type. Loaded non-serial
        /// items get false as their second constructor argument, while AddPickupItemAsync passes
        /// true for new ones. Both kinds get RemoveAfterRevertChangesAsync as a callback;
        /// non-serial items also get UpdatePosMaterialQuantity. Only non-serial items are indexed
        /// by product id.
        /// </summary>
        public async System.Threading.Tasks.Task<CollectionPresenter<EditablePosMaterialPickupMovementItem>> GetPickupItemsAsync()
        {
            List<EditablePosMaterialPickupMovementItem> items = new List<EditablePosMaterialPickupMovementItem>();
            await CustomTaskScheduler.Schedule(() =>
            {
                // The dictionary is created before DisposeItems so that LoadPickupItemsIfNeeded
                // sees it as loaded from here on.
                _addedItemsWithoutSn = new Dictionary<int, EditablePosMaterialPickupMovementItemWithoutSerialNumber>();
                DisposeItems();
                _currentItems = new List<EditablePosMaterialPickupMovementItem>();
                var blEditablePickupItems = _editablePosMaterialPickupMovement.PickupItems;
                blEditablePickupItems.LoadItems();
                foreach (var blPickupItem in blEditablePickupItems)
                {
                    if (blPickupItem.PosMaterialSerialNumberType == Ixritec.BusinessLayer.PosMaterials.PosMaterialSerialNumberType.WithSerialNumber)
                    {
                        var pickupItem = new EditablePosMaterialPickupMovementItemWithSerialNumber(_blobUploader, (Ixritec.BusinessLayer.PosMaterials.EditablePosMaterialPickupMovementItemWithSerialNumber)blPickupItem, RemoveAfterRevertChangesAsync, IsReasonMandatory());
                        items.Add(pickupItem);
                        _currentItems.Add(pickupItem);
                    }
                    else
                    {
                        var pickupItem = new EditablePosMaterialPickupMovementItemWithoutSerialNumber((Ixritec.BusinessLayer.PosMaterials.EditablePosMaterialPickupMovementItemWithoutSerialNumber)blPickupItem, false, RemoveAfterRevertChangesAsync, UpdatePosMaterialQuantity, IsReasonMandatory());
                        items.Add(pickupItem);
                        // Dictionary.Add throws if two loaded non-serial items share a product id,
                        // which keeps the one-item-per-product rule.
                        _addedItemsWithoutSn.Add(blPickupItem.Product.ProductInternalId, pickupItem);
                        _currentItems.Add(pickupItem);
                    }
                }
            });
            return new CollectionPresenter<EditablePosMaterialPickupMovementItem>(items);
        }

        /// <summary>
        /// Returns the existing non-serial item for the material's product, or null for serial
        /// materials and for products with no item yet. The lookup runs after the lazy load so an
        /// untouched movement is still searched.
        /// </summary>
        public async System.Threading.Tasks.Task<EditablePosMaterialPickupMovementItem> GetPickupItemAsync(PosMaterial product)
        {
            EditablePosMaterialPickupMovementItem result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                LoadPickupItemsIfNeeded();
            });
            if (product.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithoutSerialNumber &&
                _addedItemsWithoutSn.ContainsKey(product.BlProduct.ProductInternalId))
            {
                result = _addedItemsWithoutSn[product.BlProduct.ProductInternalId];
            }
            return result;
        }

        /// <summary>
        /// Adds a business-layer pickup item for the material, wraps it and records it in the
        /// caches. A non-serial product that already has an item throws InvalidOperationException
        /// before anything is added. Serial materials can be added repeatedly, each producing a
        /// separate item.
        /// </summary>
        public async System.Threading.Tasks.Task<EditablePosMaterialPickupMovementItem> AddPickupItemAsync(PosMaterial posMaterial)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                LoadPickupItemsIfNeeded();
            });
            if (posMaterial.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithoutSerialNumber &&
                _addedItemsWithoutSn.ContainsKey(posMaterial.BlProduct.ProductInternalId))
            {
                //there is already a pickup item for this pos material ! 
                throw new InvalidOperationException();
            }

            EditablePosMaterialPickupMovementItem addedPosMaterialItem;

            //has to be on CustomTaskScheduler because BL can access OpenDataBase. Allways access to Openbase must be from CustomTaskScheduler
            BusinessLayer.PosMaterials.EditablePosMaterialMovementItem blEditablePosMaterialMovementItem = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                blEditablePosMaterialMovementItem = _editablePosMaterialPickupMovement.PickupItems.AddPickupItem(posMaterial.BlPosMaterial);
                // With a single available reason the new item gets it up front; with none or
                // several, the reason stays unset here.
                if (_availableReasons.Count == 1)
                {
                    ((Ixritec.BusinessLayer.PosMaterials.EditablePosMaterialPickupMovementItem)blEditablePosMaterialMovementItem).Reason = _availableReasons.First();
                }
            });

            // Read after the scheduled block has finished, so blEditablePosMaterialMovementItem is
            // already assigned; a duplicate movement item id would make Add throw.
            _addedPosmaterials.Add(blEditablePosMaterialMovementItem.PosMaterialMovementItemInternalId, posMaterial.BlPosMaterial.PosMaterialInternalId);

            if (blEditablePosMaterialMovementItem.PosMaterialSerialNumberType == BusinessLayer.PosMaterials.PosMaterialSerialNumberType.WithSerialNumber)
            {
                var pickupItem = new EditablePosMaterialPickupMovementItemWithSerialNumber(_blobUploader, (BusinessLayer.PosMaterials.EditablePosMaterialPickupMovementItemWithSerialNumber)blEditablePosMaterialMovementItem, RemoveAfterRevertChangesAsync, IsReasonMandatory());
                _currentItems.Add(pickupItem);
                addedPosMaterialItem = pickupItem;
            }
            else
            {
                var pickupItem = new EditablePosMaterialPickupMovementItemWithoutSerialNumber((Ixritec.BusinessLayer.PosMaterials.EditablePosMaterialPickupMovementItemWithoutSerialNumber)blEditablePosMaterialMovementItem, true, RemoveAfterRevertChangesAsync, UpdatePosMaterialQuantity, IsReasonMandatory());
                // Keyed by the application-layer product id, the same key GetPickupItemAsync and
                // RemovePickupItemAsync look up.
                _addedItemsWithoutSn.Add(posMaterial.BlProduct.ProductInternalId, pickupItem);
                _currentItems.Add(pickupItem);
                addedPosMaterialItem = pickupItem;
            }

            return addedPosMaterialItem;
        }

        /// <summary>
        /// Undoes AddPickupItemAsync in the reverse order: cache entries first, then the
        /// business-layer removal on the scheduler, then the id mapping, and finally the wrapper is
        /// disposed. Items may also call this through RemoveAfterRevertChangesAsync.
        /// </summary>
        public async System.Threading.Tasks.Task RemovePickupItemAsync(EditablePosMaterialPickupMovementItem item)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                LoadPickupItemsIfNeeded();
            });
            if (item.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithoutSerialNumber)
            {
                if (_addedItemsWithoutSn.ContainsKey(item.Product.BlProduct.ProductInternalId))
                {
                    _addedItemsWithoutSn.Remove(item.Product.BlProduct.ProductInternalId);
                }

                // For a non-serial item, the matching available material gets its pickup quantity
                // reset to zero directly. Unlike UpdatePosMaterialQuantity, this raises no
                // PosMaterialAdded or PosMaterialRemoved event.
                if (_currentPosMaterials != null)
                {
                    // The cast assumes the material with this product id is non-serial, which
                    // holds because the item itself is non-serial.
                    var itemToUpdate =
                        (PosMaterialWithoutSerialNumber)_currentPosMaterials.FirstOrDefault(x => x.BlPosMaterial.ProductInternalId == item.Product.BlProduct.ProductInternalId);

                    if (itemToUpdate != null)
                    {
                        itemToUpdate.UpdateCurrentPickupQuantity(0);
                    }
                }
            }

            _currentItems.Remove(item);

            await CustomTaskScheduler.Schedule(() =>
            {
                _editablePosMaterialPickupMovement.PickupItems.RemovePickupItem(item.BlEditablePosMaterialPickupMovementItem);
            });

            _addedPosmaterials.Remove(item.BlEditablePosMaterialPickupMovementItem.PosMaterialMovementItemInternalId);

            item.InternalDispose();
        }

        /// <summary>
        /// Combines item-level checks with the business-layer movement validation. Any failed item
        /// adds a single OneOrMore entry, and only the proposed-date-in-past business failure is
        /// mapped, to DeliveryDateInThePastIsNotAllowed. Other business failures do not appear in
        /// the returned list.
        /// </summary>
        public async System.Threading.Tasks.Task<ValidationResult<PosMaterialPickupMovementFailedValidation>> ValidateAsync()
        {
            List<PosMaterialPickupMovementFailedValidation> failedValidations = new List<PosMaterialPickupMovementFailedValidation>();
            if (!ValidateItems())
            {
                failedValidations.Add(PosMaterialPickupMovementFailedValidation.OneOrMorePickupMovementItemValidationsFailed);
            }

            PosMaterialPickupMovementValidation validation = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                validation = _editablePosMaterialPickupMovement.Validate();
            });

            foreach (var validationResult in validation.FailedValidations)
            {
                if (validationResult.Identification.Equals(PosMaterialPickupMovementValidationFailure.ProposedDateInThePastIsNotAllowed))
                {
                    failedValidations.Add(PosMaterialPickupMovementFailedValidation.DeliveryDateInThePastIsNotAllowed);
                }
            }

            return new ValidationResult<PosMaterialPickupMovementFailedValidation>(failedValidations);
        }

        /// <summary>
        /// Order matters here. Validation must pass, there must be at least one item, and the
        /// movement must not have been saved before; each failure throws InvalidOperationException.
        /// The flag is set before the awaited save, so a concurrent second call also fails. After
        /// saving, the blob uploader runs before the callback sees the result.
        /// </summary>
        public async System.Threading.Tasks.Task<PosMaterialPickupMovement> SaveAsync()
        {
            var validation = await ValidateAsync();
            if (!validation.Result) throw new InvalidOperationException("Can not save !");

            //The following code must always be asynchronous.
            if (!HasAnyItems() || _alreadySaved) throw new InvalidOperationException();
            _alreadySaved = true;

            BusinessLayer.PosMaterials.PosMaterialMovement blPosMaterialMovement = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                blPosMaterialMovement = _editablePosMaterialPickupMovement.Save();
            });

            //UPLOADING OF SIGNATURES
            await _blobUploader.BackgroundSynchronizationAsync();

            var result = new PosMaterialPickupMovement(blPosMaterialMovement);
            await _savedAction(result);
            return result;
        }

        /// <summary>
        /// All pos materials are not loaded so it doesn't load all pos materials if are not needed.
        /// </summary>
        public async System.Threading.Tasks.Task<CollectionPresenter<PosMaterial>> GetAvailablePosMaterials(string searchText = null)
        {
            _currentPosMaterials = new List<PosMaterial>();
            var currentUser = ApplicationSessionContext.Instance.CurrentUser;
            // Stored even when null or empty; an empty search adds no fulltext filter.
            _currentAvailablePosMaterialsFullTextSearch = searchText;

            //all methods which use db must be scheduled
            await CustomTaskScheduler.Schedule(() =>
            {
                InintPosMaterialsIfNeeded();
                var blPosMaterials = _customer.BlCustomer.PosMaterials;

                PosMaterialCollectionFilterBuilder filter = new PosMaterialCollectionFilterBuilder();
                if (!string.IsNullOrEmpty(searchText))
                {
                    filter.FilterPosMaterialsUsingFulltext(searchText);
                }
                // The serial-number filters come from _availableType: WithSerialNumber adds only
                // the serial filter, WithoutSerialNumber adds only the non-serial filter, and any
                // other value adds both.
                if (_availableType != EditablePosMaterialMovementAvailableType.WithSerialNumber)
                {
                    filter.FilterPosMaterialsWithPosMaterialSerialNumberType(BusinessLayer.PosMaterials.PosMaterialSerialNumberType.WithoutSerialNumber);
                }
                if (_availableType != EditablePosMaterialMovementAvailableType.WithoutSerialNumber)
                {
                    filter.FilterPosMaterialsWithPosMaterialSerialNumberType(BusinessLayer.PosMaterials.PosMaterialSerialNumberType.WithSerialNumber);
                }

                // This reloads the same business collection that InintPosMaterialsIfNeeded loaded
                // unfiltered, so the full cache must be built first, as the previous call does.
                blPosMaterials.LoadItems(filter);

                foreach (var blPosMaterial in blPosMaterials)
                {
                    // The indexer throws KeyNotFoundException if the filtered load returns a
                    // material missing from the cache built earlier.
                    var item = _posMaterials[blPosMaterial.PosMaterialInternalId];
                    _currentPosMaterials.Add(item);
                }
            });

            return new CollectionPresenter<PosMaterial>(_currentPosMaterials);
        }

        /// <summary>
        /// Asks the business layer for the next movement number of the session's current user,
        /// running the call on the scheduler.
        /// </summary>
        public async System.Threading.Tasks.Task<string> GetFollowingPosMaterialMovementNumberForUser()
        {
            string nr = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                nr = BusinessLayer.PosMaterials.EditablePosMaterialPickupMovement.GetFollowingPosMaterialMovementNumberForUser(ApplicationSessionContext.Instance.CurrentUser.BlUser);
            });
            return nr;
        }

        /// <summary>
        /// Any exception from the business-layer print is caught inside the scheduled delegate and
        /// rethrown here on the caller's side. A null business print file gives a null result
        /// rather than an empty wrapper.
        /// </summary>
        public async System.Threading.Tasks.Task<PrintFile> PrintAsync(PosMaterialMovementTakePrintTemplate takePrintTemplate, PrintEngineExportType printEngineExportType)
        {
            BusinessLayer.Infrastructure.Printing.PrintFile printFile = null;
            Exception exception = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                try
                {
                    printFile = _editablePosMaterialPickupMovement.Print(takePrintTemplate.BlPosMaterialMovementPrintTemplate, (Ixritec.BusinessLayer.Infrastructure.Printing.PrintEngineExportType)printEngineExportType);
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
            });
            if (exception != null)
            {
                throw exception;
            }
            PrintFile resultPrintFile = null;
            if (printFile != null)
            {
                resultPrintFile = new Infrastructure.Printing.PrintFile(printFile);
            }
            return resultPrintFile;
        }

        /// <summary>
        /// The filter is built outside the scheduler, since only loading touches the database. It
        /// limits the templates to take templates in formats the session supports, and each loaded
        /// template is cast to the take type.
        /// </summary>
        public async System.Threading.Tasks.Task<CollectionPresenter<PosMaterialMovementTakePrintTemplate>> GetAvailablePrintTemplatesAsync()
        {
            List<PosMaterialMovementTakePrintTemplate> printtemplates = new List<PosMaterialMovementTakePrintTemplate>();
            BusinessLayer.PrintTemplates.PrintTemplateCollectionFilterBuilder filter = new BusinessLayer.PrintTemplates.PrintTemplateCollectionFilterBuilder();
            filter.FilterPosMaterialMovementTakePrintTemplates();
            filter.FilterSupportedPrintTemplateFormats(ApplicationSessionContext.Instance.SupportedPrintTemplateFormats);

            //all methods (which use db) must be scheduled
            await CustomTaskScheduler.Schedule(() =>
            {
                BusinessLayer.PrintTemplates.PrintTemplateCollection blPrintTemplates = new BusinessLayer.PrintTemplates.PrintTemplateCollection();
                blPrintTemplates.LoadItems(filter);

                foreach (BusinessLayer.PrintTemplates.PrintTemplate blprintTemplate in blPrintTemplates)
                {
                    printtemplates.Add(new PosMaterialMovementTakePrintTemplate((BusinessLayer.PrintTemplates.PosMaterialMovementTakePrintTemplate)blprintTemplate));

                }
            });

            return new CollectionPresenter<PosMaterialMovementTakePrintTemplate>(printtemplates);
        }

        /// <summary>
        /// Disposes the item wrappers and the barcode processor if one was created, and drops the
        /// saved callback. Event subscriptions are left in place.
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
        /// Raises BarcodeScannerPosMaterialFound synchronously with the found material; nothing is
        /// awaited.
        /// </summary>
        internal async System.Threading.Tasks.Task ProcessPosmaterialFindByBarcodeScanerAsync(PosMaterial posMaterial)
        {
            OnBarcodeScannerPosMaterialFound(new BarcodeScannerPickupProductFoundEventArgs(posMaterial));
        }

        /// <summary>
        /// Copies the delegate to a local before the null check, so an unsubscribe between check
        /// and call cannot cause a null invocation. OnPosMaterialRemoved and
        /// OnBarcodeScannerPosMaterialFound do the same.
        /// </summary>
        protected virtual void OnPosMaterialAdded(CollectionItemAddEventArgs<PosMaterial> e)
        {
            var handler = PosMaterialAdded;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnPosMaterialRemoved(CollectionItemRemoveEventArgs<PosMaterial> e)
        {
            var handler = PosMaterialRemoved;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnBarcodeScannerPosMaterialFound(BarcodeScannerPickupProductFoundEventArgs e)
        {
            var handler = BarcodeScannerPosMaterialFound;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Disposes the wrappers but leaves them in the list; callers replace or keep _currentItems
        /// themselves.
        /// </summary>
        private void DisposeItems()
        {
            if (_currentItems != null)
            {
                foreach (var item in _currentItems)
                {
                    item.InternalDispose();
                }
            }
        }

        /// <summary>
        /// Builds the full wrapper cache once by loading the customer's POS materials without a
        /// filter. Later calls do nothing, so materials added to the business layer afterwards are
        /// not picked up. Must run on the scheduler because it loads from the business layer.
        /// </summary>
        internal void InintPosMaterialsIfNeeded()
        {
            if (_posMaterials == null)
            {
                _posMaterials = new Dictionary<int, PosMaterial>();
                var collection = _customer.BlCustomer.PosMaterials;
                collection.LoadItems();
                foreach (var posMaterial in collection)
                {
                    var item = CreatePosMaterial(posMaterial);
                    _posMaterials.Add(item.BlPosMaterial.PosMaterialInternalId, item);
                }
            }
        }

        /// <summary>
        /// Returns the wrapper from the current available list, or null when no list was loaded,
        /// when the id is not in it, or when the material was already added in this session. For
        /// example, after adding material 7 as movement item 42, _addedPosmaterials holds 42 to 7,
        /// so GetPosMaterial(7) returns null.
        /// </summary>
        internal PosMaterial GetPosMaterial(int posMaterialInternalId)
        {
            PosMaterial result = null;
            if (_currentPosMaterials != null && _addedPosmaterials.Values.All(x => x != posMaterialInternalId))
            {
                result = _currentPosMaterials.FirstOrDefault(x => x.BlPosMaterial.PosMaterialInternalId == posMaterialInternalId);
            }

            return result;
        }

        /// <summary>
        /// Performs the same load as GetPickupItemsAsync, but only while _addedItemsWithoutSn is
        /// null. Add, get and remove therefore work on a movement whose items were never listed.
        /// Callers run it on the scheduler because it loads business items.
        /// </summary>
        private void LoadPickupItemsIfNeeded()
        {
            if (_addedItemsWithoutSn == null)//if it doesn't come from GetPickupItemsAsync this was never loaded
            {
                _addedItemsWithoutSn = new Dictionary<int, EditablePosMaterialPickupMovementItemWithoutSerialNumber>();
                DisposeItems();
                _currentItems = new List<EditablePosMaterialPickupMovementItem>();
                var blEditablePickupItems = _editablePosMaterialPickupMovement.PickupItems;
                blEditablePickupItems.LoadItems();
                foreach (var blPickupItem in blEditablePickupItems)
                {
                    if (blPickupItem.PosMaterialSerialNumberType == Ixritec.BusinessLayer.PosMaterials.PosMaterialSerialNumberType.WithoutSerialNumber)
                    {
                        var pickupItem = new EditablePosMaterialPickupMovementItemWithoutSerialNumber((Ixritec.BusinessLayer.PosMaterials.EditablePosMaterialPickupMovementItemWithoutSerialNumber)blPickupItem, false, RemoveAfterRevertChangesAsync, UpdatePosMaterialQuantity, IsReasonMandatory());
                        _addedItemsWithoutSn.Add(blPickupItem.Product.ProductInternalId, pickupItem);
                        _currentItems.Add(pickupItem);
                    }
                    else
                    {
                        var pickupItem = new EditablePosMaterialPickupMovementItemWithSerialNumber(_blobUploader, (Ixritec.BusinessLayer.PosMaterials.EditablePosMaterialPickupMovementItemWithSerialNumber)blPickupItem, RemoveAfterRevertChangesAsync, IsReasonMandatory());
                        _currentItems.Add(pickupItem);
                    }
                }
            }
        }

        /// <summary>
        /// Validates the items in list order and stops at the first failure. Items of any other
        /// serial-number type are skipped, and an unloaded list counts as valid.
        /// </summary>
        private bool ValidateItems()
        {
            bool result = true;
            if (_currentItems != null)
            {
                foreach (var item in _currentItems)
                {
                    if (item.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithoutSerialNumber)
                    {
                        var currentItem = (EditablePosMaterialPickupMovementItemWithoutSerialNumber)item;
                        var itemValidation = currentItem.Validate();
                        if (!itemValidation.Result)
                        {
                            result = false;
                            break;//one validation has failed no need to check others
                        }
                    }
                    else if (item.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithSerialNumber)
                    {
                        var currentItem = (EditablePosMaterialPickupMovementItemWithSerialNumber)item;
                        var itemValidation = currentItem.Validate();
                        if (!itemValidation.Result)
                        {
                            result = false;
                            break;//one validation has failed no need to check others
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Chooses the wrapper type from the business material's serial-number type; anything other
        /// than WithSerialNumber is treated as non-serial.
        /// </summary>
        private PosMaterial CreatePosMaterial(BusinessLayer.PosMaterials.PosMaterial posMaterial)
        {
            PosMaterial result;
            if (posMaterial.PosMaterialSerialNumberType == BusinessLayer.PosMaterials.PosMaterialSerialNumberType.WithSerialNumber)
            {
                result = new PosMaterialWithSerialNumber((BusinessLayer.PosMaterials.PosMaterialWithSerialNumber)posMaterial);
            }
            else
            {
                result = new PosMaterialWithoutSerialNumber((BusinessLayer.PosMaterials.PosMaterialWithoutSerialNumber)posMaterial);
            }
            return result;
        }

        /// <summary>
        /// Callback handed to every item wrapper so that an item can remove itself through the
        /// normal removal path.
        /// </summary>
        private async System.Threading.Tasks.Task RemoveAfterRevertChangesAsync(EditablePosMaterialMovementItem movementItem)
        {
            await RemovePickupItemAsync((EditablePosMaterialPickupMovementItem)movementItem);
        }

        /// <summary>
        /// Called by non-serial items with their new pickup quantity and product id. A limit counts
        /// as reached when CurrentPickupQuantity &gt;= Quantity. Crossing it downward raises
        /// PosMaterialAdded; crossing it upward raises PosMaterialRemoved. For example, with
        /// Quantity 5, a change from 5 to 3 goes from reached to not reached, so the material is
        /// inserted into the list and announced as added. A change from 4 to 5 raises the removed
        /// event instead.
        /// </summary>
        private void UpdatePosMaterialQuantity(decimal newValue, int productId)
        {
            if (_currentPosMaterials != null)
            {
                var posMaterialWhichNewValueIsSet = _currentPosMaterials.FirstOrDefault(x => x.BlProduct.ProductInternalId == productId
                && x.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithoutSerialNumber)
                as PosMaterialWithoutSerialNumber;
                if (posMaterialWhichNewValueIsSet != null)
                {
                    bool atAddQuantityConstraintBeforeUpdate = posMaterialWhichNewValueIsSet.CurrentPickupQuantity >= posMaterialWhichNewValueIsSet.Quantity;
                    posMaterialWhichNewValueIsSet.UpdateCurrentPickupQuantity(newValue);
                    bool atAddQuantityConstraintAfterUpdate = posMaterialWhichNewValueIsSet.CurrentPickupQuantity >= posMaterialWhichNewValueIsSet.Quantity;

                    if (atAddQuantityConstraintBeforeUpdate && !atAddQuantityConstraintAfterUpdate)
                    {
                        var index = GetAddPosMaterilIndex(posMaterialWhichNewValueIsSet);
                        if (index >= 0)
                        {
                            OnPosMaterialAdded(new CollectionItemAddEventArgs<PosMaterial>(posMaterialWhichNewValueIsSet, index));
                        }
                    }
                    // The non-short-circuit & gives the same result here as &&, because both
                    // operands are plain bool locals.
                    if (!atAddQuantityConstraintBeforeUpdate & atAddQuantityConstraintAfterUpdate)
                    {
                        // Only looks up the current position; _currentPosMaterials itself is left
                        // unchanged here.
                        var index = GetRemovePosMaterilIndex(posMaterialWhichNewValueIsSet);
                        if (index >= 0)
                        {
                            OnPosMaterialRemoved(new CollectionItemRemoveEventArgs<PosMaterial>(posMaterialWhichNewValueIsSet, index));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds where the material belongs in _currentPosMaterials by the order of the full cache,
        /// then inserts it there and returns that index, or -1 when either list is missing. For
        /// example, with cache order A,B,C,D and current list A,D, inserting C (cache position 2)
        /// passes A (0) and stops at D (3), giving index 1 and the list A,C,D. A material missing
        /// from the cache has position -1 and is inserted at 0.
        /// </summary>
        private int GetAddPosMaterilIndex(PosMaterialWithoutSerialNumber posMaterial)
        {
            int result = -1;
            if (_currentPosMaterials != null && _posMaterials != null)
            {
                result = 0;
                var generalPosMaterialList = _posMaterials.Values.ToList();
                int posMaterialPosition = generalPosMaterialList.IndexOf(posMaterial);
                foreach (var posMaterialItem in _currentPosMaterials)
                {
                    if (generalPosMaterialList.IndexOf(posMaterialItem) >= posMaterialPosition)
                    {
                        break;
                    }
                    else
                    {
                        result++;
                    }
                }
                _currentPosMaterials.Insert(result, posMaterial);
            }
            return result;
        }

        /// <summary>
        /// Returns the material's position by reference, or -1 if it is absent or no list is
        /// loaded.
        /// </summary>
        private int GetRemovePosMaterilIndex(PosMaterialWithoutSerialNumber posMaterial)
        {
            int result = -1;
            if (_currentPosMaterials != null)
            {
                result = _currentPosMaterials.IndexOf(posMaterial);
            }
            return result;
        }

        /// <summary>
        /// A reason is required whenever at least one reason is available; the flag is passed to
        /// each item wrapper at creation.
        /// </summary>
        private bool IsReasonMandatory()
        {
            return _availableReasons.Count > 0;
        }
    }
}
