/*
 * Presents one compensated item of a compensation document to the application layer by wrapping
 * one of two business-layer objects: an editable item together with a blob uploader, or a
 * read-only item. Which one it wraps is recorded in _isReadOnlyItem at construction. Synchronous
 * properties pass numeric values through from whichever object is wrapped. The async getters run
 * their lookups through CustomTaskScheduler.Schedule, store the outcome in a local captured by the
 * lambda, and return it once the scheduled work completes. Business references such as unit,
 * reason, product, budget and batches are turned into application-layer wrappers, and null
 * references stay null. GetCompensatedItemDataAsync picks one of two private builders that gather
 * budget and codelist values into a data object matching the wrapped kind.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    public class ReadOnlyCompensatedItem
    {
        /// <summary>
        /// Set only by the editable constructor; stays null for read-only instances.
        /// </summary>
        private readonly Ixritec.BusinessLayer.Documents.Compensations.EditableCompensatedItem _editableCompensatedItem;
        /// <summary>
        /// Set only by the read-only constructor and null for editable instances.
        /// GetBudgetDataAsync and the label getters test this field for null instead of reading the
        /// flag.
        /// </summary>
        private readonly Ixritec.BusinessLayer.Documents.Compensations.ReadOnlyCompensatedItem _readOnlyCompensatedItem;
        /// <summary>
        /// Chooses the backing object in every forwarding property and in the unit, reason,
        /// product, batch and item-data getters.
        /// </summary>
        private readonly bool _isReadOnlyItem;
        /// <summary>
        /// Used only on the editable path, where it is handed to EditableCompensatedItemData; the
        /// read-only constructor leaves it null.
        /// </summary>
        private readonly BlobUploader _blobUploader;

        /// <summary>
        /// Wraps an editable business item, and the false flag routes all forwarding to it. Nothing
        /// here checks the arguments, so a null item only shows up as a NullReferenceException on
        /// first access.
        /// </summary>
        internal ReadOnlyCompensatedItem(BlobUploader blobUploader, Ixritec.BusinessLayer.Documents.Compensations.EditableCompensatedItem editableCompensatedItem)
        {
            _editableCompensatedItem = editableCompensatedItem;
            _isReadOnlyItem = false;
            _blobUploader = blobUploader;
        }

        /// <summary>
        /// Wraps a read-only business item and keeps no blob uploader, so data built from this
        /// instance never carries one.
        /// </summary>
        internal ReadOnlyCompensatedItem(Ixritec.BusinessLayer.Documents.Compensations.ReadOnlyCompensatedItem readOnlyCompensatedItem)
        {
            _readOnlyCompensatedItem = readOnlyCompensatedItem;
            _isReadOnlyItem = true;
        }

        [MaxCountOfDigits(10)]
        [MaxCountOfDecimalPlaces(3)]
        public decimal Quantity
        {
            get
            {
                // Reads from whichever business object the constructor stored; the other field is
                // null, so the flag must match the stored object.
                return _isReadOnlyItem ? _readOnlyCompensatedItem.Quantity : _editableCompensatedItem.Quantity;
            }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal BasePrice
        {
            get
            {
                return _isReadOnlyItem ? _readOnlyCompensatedItem.BasePrice : _editableCompensatedItem.BasePrice;
            }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? VAT
        {
            get
            {
                return _isReadOnlyItem ? _readOnlyCompensatedItem.VAT : _editableCompensatedItem.VAT;
            }
        }

        /// <summary>
        /// Unlike VAT, VAT2 and VAT3 carry no digit or decimal-place attributes. Each yields null
        /// whenever the backing object's value is null.
        /// </summary>
        public decimal? VAT2
        {
            get
            {
                return _isReadOnlyItem ? _readOnlyCompensatedItem.VAT2 : _editableCompensatedItem.VAT2;
            }
        }

        public decimal? VAT3
        {
            get
            {
                return _isReadOnlyItem ? _readOnlyCompensatedItem.VAT3 : _editableCompensatedItem.VAT3;
            }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal ValueWithoutVAT
        {
            get
            {
                return _isReadOnlyItem ? _readOnlyCompensatedItem.ValueWithoutVAT : _editableCompensatedItem.ValueWithoutVAT;
            }
        }

        /// <summary>
        /// Only the read-only business item exposes a product name, so an editable-backed instance
        /// returns null here. GetProductAsync still yields the product for both kinds.
        /// </summary>
        public string ProductName
        {
            get
            {
                return _isReadOnlyItem ? _readOnlyCompensatedItem.ProductName : null;
            }
        }

        /// <summary>
        /// Null for editable-backed instances, as with ProductName.
        /// </summary>
        public string ProductLongName
        {
            get
            {
                return _isReadOnlyItem ? _readOnlyCompensatedItem.ProductLongName : null;
            }
        }

        /// <summary>
        /// Null for editable-backed instances; GetUnitAsync returns the unit as a ProductPackage
        /// for either kind.
        /// </summary>
        public string UnitName
        {
            get
            {
                return _isReadOnlyItem ? _readOnlyCompensatedItem.UnitName : null;
            }
        }

        /// <summary>
        /// Exposes the wrapped read-only business item inside the assembly; it is null when this
        /// instance wraps an editable item.
        /// </summary>
        internal Ixritec.BusinessLayer.Documents.Compensations.ReadOnlyCompensatedItem BlReadOnlyCompensatedItem
        {
            get
            {
                return _readOnlyCompensatedItem;
            }
        }

        /// <summary>
        /// Runs the chosen builder on the custom scheduler. result is written inside the lambda and
        /// read only after the await, so the task yields what the builder produced.
        /// </summary>
        public async Task<ICompensationItemData> GetCompensatedItemDataAsync()
        {
            ICompensationItemData result = null;
            await CustomTaskScheduler.Schedule(() => {
                result = _isReadOnlyItem ? GetReadOnlyCompensatedItemData()
                    : GetEditableCompensatedItemData();
            });
            return result;
        }

        /// <summary>
        /// Wraps the business unit in a new ProductPackage. When the backing object has no unit,
        /// the task yields null rather than an empty package.
        /// </summary>
        public async Task<ProductPackage> GetUnitAsync()
        {
            ProductPackage result = null;
            await CustomTaskScheduler.Schedule(() => {
                if (_isReadOnlyItem)
                {
                    if (_readOnlyCompensatedItem.Unit != null)
                    {
                        result = new ProductPackage(_readOnlyCompensatedItem.Unit);
                    }
                }
                else
                {
                    if (_editableCompensatedItem.Unit != null)
                    {
                        result = new ProductPackage(_editableCompensatedItem.Unit);
                    }
                }
            });
            return result;
        }

        /// <summary>
        /// Same pattern for the reason: a missing reason gives null, otherwise a new CodelistItem
        /// built from the backing object's reason.
        /// </summary>
        public async Task<CodelistItem> GetReasonAsync()
        {
            CodelistItem result = null;
            await CustomTaskScheduler.Schedule(() => {
                if (_isReadOnlyItem)
                {
                    if (_readOnlyCompensatedItem.Reason != null)
                    {
                        result = new CodelistItem(_readOnlyCompensatedItem.Reason);
                    }
                }
                else
                {
                    if (_editableCompensatedItem.Reason != null)
                    {
                        result = new CodelistItem(_editableCompensatedItem.Reason);
                    }
                }
            });
            return result;
        }

        /// <summary>
        /// Builds a new Product wrapper on each call, or yields null when the backing item has no
        /// product.
        /// </summary>
        public async Task<Product> GetProductAsync()
        {
            Product result = null;
            await CustomTaskScheduler.Schedule(() => {
                if (_isReadOnlyItem)
                {
                    if (_readOnlyCompensatedItem.Product != null)
                    {
                        result = new Product(_readOnlyCompensatedItem.Product);
                    }
                }
                else
                {
                    if (_editableCompensatedItem.Product != null)
                    {
                        result = new Product(_editableCompensatedItem.Product);
                    }
                }
            });
            return result;
        }

        /// <summary>
        /// For an editable-backed instance _readOnlyCompensatedItem is null, so this task yields
        /// null. The editable item's budget appears only in the data from
        /// GetCompensatedItemDataAsync, wrapped as a Budget.
        /// </summary>
        public async Task<BudgetData> GetBudgetDataAsync()
        {
            BudgetData result = null;
            await CustomTaskScheduler.Schedule(() => {
                if (_readOnlyCompensatedItem != null)
                {
                    if (_readOnlyCompensatedItem.Budget != null)
                    {
                        result = BudgetData.Create(_readOnlyCompensatedItem.Budget);
                    }
                }
            });
            return result;
        }

        /// <summary>
        /// Calls LoadItems on the business batch collection before enumerating it, then copies each
        /// batch into a ReadOnlyCompensationItemBatch. With no batches the presenter wraps an empty
        /// list, never null.
        /// </summary>
        public async Task<CollectionPresenter<ReadOnlyCompensationItemBatch>> GetBatchesAsync()
        {
            var batches = new System.Collections.Generic.List<ReadOnlyCompensationItemBatch>();
            await CustomTaskScheduler.Schedule(() => {
                if (_isReadOnlyItem)
                {
                    var collection = _readOnlyCompensatedItem.Batches;
                    collection.LoadItems();
                    foreach (var b in collection)
                    {
                        batches.Add(new ReadOnlyCompensationItemBatch(b));
                    }
                }
                else
                {
                    var collection = _editableCompensatedItem.Batches;
                    collection.LoadItems();
                    foreach (var b in collection)
                    {
                        batches.Add(new ReadOnlyCompensationItemBatch(b));
                    }
                }
            });
            // The presenter is built after the await, from the list filled inside the scheduled
            // action.
            return new CollectionPresenter<ReadOnlyCompensationItemBatch>(batches);
        }

        /// <summary>
        /// Reads a static label from the business type that matches the wrapped object, chosen by
        /// whether _readOnlyCompensatedItem is null. No instance data is involved, so all items of
        /// the same kind share the label.
        /// </summary>
        public async Task<string> GetCodelist1LabelAsync()
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                result = _readOnlyCompensatedItem == null ? 
                    Ixritec.BusinessLayer.Documents.Compensations.EditableCompensatedItem.Codelist1Label
                    : Ixritec.BusinessLayer.Documents.Compensations.ReadOnlyCompensatedItem.Codelist1Label;
            });
            return result;
        }

        /// <summary>
        /// Same type selection as GetCodelist1LabelAsync, for the second codelist's label.
        /// </summary>
        public async Task<string> GetCodelist2LabelAsync()
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                result = _readOnlyCompensatedItem == null ? 
                    Ixritec.BusinessLayer.Documents.Compensations.EditableCompensatedItem.Codelist2Label
                    : Ixritec.BusinessLayer.Documents.Compensations.ReadOnlyCompensatedItem.Codelist2Label;

            });
            return result;
        }

        /// <summary>
        /// Same type selection, for the third codelist's label.
        /// </summary>
        public async Task<string> GetCodelist3LabelAsync()
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                result = _readOnlyCompensatedItem == null ? 
                    Ixritec.BusinessLayer.Documents.Compensations.EditableCompensatedItem.Codelist3Label
                    : Ixritec.BusinessLayer.Documents.Compensations.ReadOnlyCompensatedItem.Codelist3Label;

            });
            return result;
        }

        /// <summary>
        /// Same type selection, for the fourth codelist's label.
        /// </summary>
        public async Task<string> GetCodelist4LabelAsync()
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                result = _readOnlyCompensatedItem == null ? 
                    Ixritec.BusinessLayer.Documents.Compensations.EditableCompensatedItem.Codelist4Label
                    : Ixritec.BusinessLayer.Documents.Compensations.ReadOnlyCompensatedItem.Codelist4Label;

            });
            return result;
        }

        /// <summary>
        /// Same type selection, for the fifth codelist's label.
        /// </summary>
        public async Task<string> GetCodelist5LabelAsync()
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                result = _readOnlyCompensatedItem == null ? 
                    Ixritec.BusinessLayer.Documents.Compensations.EditableCompensatedItem.Codelist5Label
                    : Ixritec.BusinessLayer.Documents.Compensations.ReadOnlyCompensatedItem.Codelist5Label;

            });
            return result;
        }

        /// <summary>
        /// Same type selection, for the sixth codelist's label.
        /// </summary>
        public async Task<string> GetCodelist6LabelAsync()
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                result = _readOnlyCompensatedItem == null ? 
                    Ixritec.BusinessLayer.Documents.Compensations.EditableCompensatedItem.Codelist6Label
                    : Ixritec.BusinessLayer.Documents.Compensations.ReadOnlyCompensatedItem.Codelist6Label;

            });
            return result;
        }

        /// <summary>
        /// Same type selection, for the label of the free text field.
        /// </summary>
        public async Task<string> GetTextFieldLabelAsync()
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                result = _readOnlyCompensatedItem == null ? 
                    Ixritec.BusinessLayer.Documents.Compensations.EditableCompensatedItem.TextFieldLabel
                    : Ixritec.BusinessLayer.Documents.Compensations.ReadOnlyCompensatedItem.TextFieldLabel;

            });
            return result;
        }

        /// <summary>
        /// Same type selection, for the label of the integer field.
        /// </summary>
        public async Task<string> GetIntegerFieldLabelAsync()
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                result = _readOnlyCompensatedItem == null ? 
                    Ixritec.BusinessLayer.Documents.Compensations.EditableCompensatedItem.IntegerFieldLabel
                    : Ixritec.BusinessLayer.Documents.Compensations.ReadOnlyCompensatedItem.IntegerFieldLabel;

            });
            return result;
        }

        /// <summary>
        /// Same type selection, for the label of the decimal field.
        /// </summary>
        public async Task<string> GetDecimalFieldLabelAsync()
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                result = _readOnlyCompensatedItem == null ? 
                    Ixritec.BusinessLayer.Documents.Compensations.EditableCompensatedItem.DecimalFieldLabel
                    : Ixritec.BusinessLayer.Documents.Compensations.ReadOnlyCompensatedItem.DecimalFieldLabel;

            });
            return result;
        }

        /// <summary>
        /// Turns each non-null business reference into an application-layer wrapper and leaves the
        /// rest null. For example, an item with only Codelist3Value set produces data whose other
        /// five codelist values are null. The budget is wrapped as BudgetData here.
        /// </summary>
        private ICompensationItemData GetReadOnlyCompensatedItemData()
        {
            BudgetData budget = null;
            if (_readOnlyCompensatedItem.Budget != null)
            {
                budget = BudgetData.Create(_readOnlyCompensatedItem.Budget);
            }

            CodelistItem codelist1Value = null;
            if (_readOnlyCompensatedItem.Codelist1Value != null)
            {
                codelist1Value = new CodelistItem(_readOnlyCompensatedItem.Codelist1Value);
            }

            CodelistItem codelist2Value = null;
            if (_readOnlyCompensatedItem.Codelist2Value != null)
            {
                codelist2Value = new CodelistItem(_readOnlyCompensatedItem.Codelist2Value);
            }

            CodelistItem codelist3Value = null;
            if (_readOnlyCompensatedItem.Codelist3Value != null)
            {
                codelist3Value = new CodelistItem(_readOnlyCompensatedItem.Codelist3Value);
            }

            CodelistItem codelist4Value = null;
            if (_readOnlyCompensatedItem.Codelist4Value != null)
            {
                codelist4Value = new CodelistItem(_readOnlyCompensatedItem.Codelist4Value);
            }

            CodelistItem codelist5Value = null;
            if (_readOnlyCompensatedItem.Codelist5Value != null)
            {
                codelist5Value = new CodelistItem(_readOnlyCompensatedItem.Codelist5Value);
            }

            CodelistItem codelist6Value = null;
            if (_readOnlyCompensatedItem.Codelist6Value != null)
            {
                codelist6Value = new CodelistItem(_readOnlyCompensatedItem.Codelist6Value);
            }

            // The text, integer, decimal, note and photo values are read from the business item by
            // the ReadOnlyCompensatedItemData constructor itself.
            return new ReadOnlyCompensatedItemData(_readOnlyCompensatedItem, budget, codelist1Value, codelist2Value, codelist3Value,
                codelist4Value, codelist5Value, codelist6Value);
        }

        /// <summary>
        /// Mirrors the read-only builder, but wraps the budget with Budget.Create instead of
        /// BudgetData.Create. It also passes the blob uploader to EditableCompensatedItemData
        /// together with the editable business item.
        /// </summary>
        private ICompensationItemData GetEditableCompensatedItemData()
        {
            Budget budget = null;
            if (_editableCompensatedItem.Budget != null)
            {
                budget = Budget.Create(_editableCompensatedItem.Budget);
            }

            CodelistItem codelist1Value = null;
            if (_editableCompensatedItem.Codelist1Value != null)
            {
                codelist1Value = new CodelistItem(_editableCompensatedItem.Codelist1Value);
            }

            CodelistItem codelist2Value = null;
            if (_editableCompensatedItem.Codelist2Value != null)
            {
                codelist2Value = new CodelistItem(_editableCompensatedItem.Codelist2Value);
            }

            CodelistItem codelist3Value = null;
            if (_editableCompensatedItem.Codelist3Value != null)
            {
                codelist3Value = new CodelistItem(_editableCompensatedItem.Codelist3Value);
            }

            CodelistItem codelist4Value = null;
            if (_editableCompensatedItem.Codelist4Value != null)
            {
                codelist4Value = new CodelistItem(_editableCompensatedItem.Codelist4Value);
            }

            CodelistItem codelist5Value = null;
            if (_editableCompensatedItem.Codelist5Value != null)
            {
                codelist5Value = new CodelistItem(_editableCompensatedItem.Codelist5Value);
            }

            CodelistItem codelist6Value = null;
            if (_editableCompensatedItem.Codelist6Value != null)
            {
                codelist6Value = new CodelistItem(_editableCompensatedItem.Codelist6Value);
            }

            return new EditableCompensatedItemData(_blobUploader, _editableCompensatedItem, budget, codelist1Value, codelist2Value, codelist3Value,
                codelist4Value, codelist5Value, codelist6Value);
        }
    }
}
