/*
 * Gives one read-only view over either an editable or a read-only business-layer compensation
 * item, so callers can read quantities, prices, VAT and notes without knowing which kind they
 * hold. The constructor that is used sets _isReadOnlyItem, and members branch on it to choose the
 * wrapped object. Plain values are read directly. Related objects, batches, item data and field
 * labels are built inside CustomTaskScheduler.Schedule and returned through a local variable that
 * the lambda captures. Business-layer objects come back wrapped in new application-layer objects,
 * and a null underlying reference gives null.
 */
#region

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Products;
using Bl = Ixritec.BusinessLayer;

#endregion

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
	public class ReadOnlyCompensationItem
	{
		/// <summary>
		/// Each constructor sets only one of these two fields, and the other stays null.
		/// </summary>
		private readonly Bl.Documents.Compensations.EditableCompensationItem _editableCompensationItem;
		private readonly Bl.Documents.Compensations.ReadOnlyCompensationItem _readOnlyCompensationItem;
		/// <summary>
		/// Set once by the constructor, and it decides which wrapped item most members read.
		/// </summary>
		private readonly bool _isReadOnlyItem;

		internal ReadOnlyCompensationItem(Bl.Documents.Compensations.EditableCompensationItem editableCompensationItem)
		{
			_editableCompensationItem = editableCompensationItem;
			_isReadOnlyItem = false;
		}

		internal ReadOnlyCompensationItem(Bl.Documents.Compensations.ReadOnlyCompensationItem readOnlyCompensationItem)
		{
			_readOnlyCompensationItem = readOnlyCompensationItem;
			_isReadOnlyItem = true;
		}

		public decimal Quantity
		{
			get { return _isReadOnlyItem ? _readOnlyCompensationItem.Quantity : _editableCompensationItem.Quantity; }
		}

		public decimal BasePrice
		{
			get { return _isReadOnlyItem ? _readOnlyCompensationItem.BasePrice : _editableCompensationItem.BasePrice; }
		}

		public decimal? VAT
		{
			get { return _isReadOnlyItem ? _readOnlyCompensationItem.VAT : _editableCompensationItem.VAT; }
		}

		public decimal? VAT2
		{
			get { return _isReadOnlyItem ? _readOnlyCompensationItem.VAT2 : _editableCompensationItem.VAT2; }
		}

		public decimal? VAT3
		{
			get { return _isReadOnlyItem ? _readOnlyCompensationItem.VAT3 : _editableCompensationItem.VAT3; }
		}

		public decimal ValueWithoutVAT
		{
			get { return _isReadOnlyItem ? _readOnlyCompensationItem.ValueWithoutVAT : _editableCompensationItem.ValueWithoutVAT; }
		}

		public string Note
		{
			get { return _isReadOnlyItem ? _readOnlyCompensationItem.Note : _editableCompensationItem.Note; }
		}

		public string ProductName
		{
			// Product name, long name and unit name are exposed only for read-only items. A
			// wrapped editable item always yields null for these three.
			get { return _isReadOnlyItem ? _readOnlyCompensationItem.ProductName : null; }
		}

		public string ProductLongName
		{
			get { return _isReadOnlyItem ? _readOnlyCompensationItem.ProductLongName : null; }
		}

		public string UnitName
		{
			get { return _isReadOnlyItem ? _readOnlyCompensationItem.UnitName : null; }
		}

		internal Bl.Documents.Compensations.ReadOnlyCompensationItem BlReadOnlyCompensationItem
		{
			// This is null when the instance wraps an editable item.
			get { return _readOnlyCompensationItem; }
		}

		/// <summary>
		/// Builds the full item data (budget, six codelist values and custom fields) on the
		/// scheduler. The result is a ReadOnlyCompensationItemData or an
		/// EditableCompensationItemData, depending on the wrapped kind.
		/// </summary>
		public async Task<ICompensationItemData> GetCompensationItemDataAsync()
		{
			// The lambda assigns this, and it is read only after Schedule has been awaited, which
			// is when the value is in place.
			ICompensationItemData returnValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (this._isReadOnlyItem)
                {
                    returnValue = (this.GetReadOnlyCompensationItemData());
                    return;
                }
                returnValue = (this.GetEditableCompensationItemData());
                return;
            }
            );
			return returnValue;
		}

		/// <summary>
		/// Wraps the item's unit in a new ProductPackage on each call, or returns null when the
		/// wrapped item has no unit.
		/// </summary>
		public async Task<ProductPackage> GetUnitAsync()
        {
			ProductPackage returnValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (this._isReadOnlyItem)
                {
                    // A read-only item with no unit falls through to the final return and leaves
                    // null. The editable branch is not checked in that case.
                    if (this._readOnlyCompensationItem.Unit != null)
                    {
                        returnValue = new ProductPackage(this._readOnlyCompensationItem.Unit);
                        return;
                    }
                }
                else if (this._editableCompensationItem.Unit != null)
                {
                    returnValue = new ProductPackage(this._editableCompensationItem.Unit);
                    return;
                }
                return;
            }
            );
			return returnValue;
		}

		/// <summary>
		/// Same pattern as GetUnitAsync. It returns a new Product wrapper, or null when the item
		/// has no product.
		/// </summary>
		public async Task<Product> GetProductAsync()
        {
			Product returnValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (this._isReadOnlyItem)
                {
                    if (this._readOnlyCompensationItem.Product != null)
                    {
                        returnValue = new Product(this._readOnlyCompensationItem.Product);
                        return;
                    }
                }
                else if (this._editableCompensationItem.Product != null)
                {
                    returnValue = new Product(this._editableCompensationItem.Product);
                    return;
                }
                return;
            }
            );
			return returnValue;
		}

		/// <summary>
		/// Same pattern again. It wraps the reason in a new CodelistItem, or returns null when
		/// there is no reason.
		/// </summary>
		public async Task<CodelistItem> GetReasonAsync()
        {
			CodelistItem returnValue = null;
		    await CustomTaskScheduler.Schedule(() =>
		    {
                if (_isReadOnlyItem)
                {
                    if (this._readOnlyCompensationItem.Reason != null)
                    {
                        returnValue = new CodelistItem(_readOnlyCompensationItem.Reason);
                        return;
                    }
                }
                else if (this._editableCompensationItem.Reason != null)
                {
                    returnValue = new CodelistItem(_editableCompensationItem.Reason);
                    return;
                }
                return;
		    }
            );
			return returnValue;
		}

		/// <summary>
		/// Copies each batch of the wrapped item into a ReadOnlyCompensationItemBatch, keeping the
		/// collection's enumeration order. An item with no batches gives an empty presenter.
		/// </summary>
		public async Task<CollectionPresenter<ReadOnlyCompensationItemBatch>> GetBatchesAsync()
		{
		    List<ReadOnlyCompensationItemBatch> batches = new List<ReadOnlyCompensationItemBatch>();
			await CustomTaskScheduler.Schedule(() =>
			{
				if (_isReadOnlyItem)
				{
				    Bl.Documents.Compensations.ReadOnlyCompensationItemBatchCollection batchCollection = _readOnlyCompensationItem.Batches;
                    // LoadItems is called on every request, inside the scheduled work, before the
                    // loop enumerates the collection.
                    batchCollection.LoadItems();

					foreach (Bl.Documents.Compensations.ReadOnlyCompensationItemBatch bh in batchCollection)
					{
					    batches.Add(new ReadOnlyCompensationItemBatch(bh));
					}
				}
				else
				{
                    Bl.Documents.Compensations.EditableCompensationItemBatchCollection batchCollection = _editableCompensationItem.Batches;
                    batchCollection.LoadItems();

                    foreach (Bl.Documents.Compensations.EditableCompensationItemBatch bh in batchCollection)
                    {
                        batches.Add(new ReadOnlyCompensationItemBatch(bh));
                    }
			    }
            }
		    );
		    // The presenter is built after the await, from the list the lambda has finished
		    // filling.
		    return new CollectionPresenter<ReadOnlyCompensationItemBatch>(batches);
		}

		/// <summary>
		/// The labels are static members of the business-layer item classes, so the result depends
		/// only on which kind is wrapped and not on this item's values. Here the choice tests the
		/// read-only field for null rather than _isReadOnlyItem.
		/// </summary>
		public async Task<string> GetCodelist1LabelAsync()
		{
            string returnValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (this._readOnlyCompensationItem != null)
                {
                    returnValue = Bl.Documents.Compensations.ReadOnlyCompensationItem.Codelist1Label;
                    return;
                }
                returnValue = Bl.Documents.Compensations.EditableCompensationItem.Codelist1Label;
                return;
            }
            );
            return returnValue;
        }

		/// <summary>
		/// Same choice as the first codelist label, for the second codelist.
		/// </summary>
		public async Task<string> GetCodelist2LabelAsync()
		{
            string returnValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (this._readOnlyCompensationItem != null)
                {
                    returnValue = Bl.Documents.Compensations.ReadOnlyCompensationItem.Codelist2Label;
                    return;
                }
                returnValue = Bl.Documents.Compensations.EditableCompensationItem.Codelist2Label;
                return;
            }
            );
            return returnValue;
        }

		/// <summary>
		/// The third to sixth codelist labels repeat the same read-only-or-editable choice.
		/// </summary>
		public async Task<string> GetCodelist3LabelAsync()
		{
            string returnValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (this._readOnlyCompensationItem != null)
                {
                    returnValue = Bl.Documents.Compensations.ReadOnlyCompensationItem.Codelist3Label;
                    return;
                }
                returnValue = Bl.Documents.Compensations.EditableCompensationItem.Codelist3Label;
                return;
            }
            );
            return returnValue;
        }

		public async Task<string> GetCodelist4LabelAsync()
		{
            string returnValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (this._readOnlyCompensationItem != null)
                {
                    returnValue = Bl.Documents.Compensations.ReadOnlyCompensationItem.Codelist4Label;
                    return;
                }
                returnValue = Bl.Documents.Compensations.EditableCompensationItem.Codelist4Label;
                return;
            }
            );
            return returnValue;
        }

		public async Task<string> GetCodelist5LabelAsync()
		{
            string returnValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (this._readOnlyCompensationItem != null)
                {
                    returnValue = Bl.Documents.Compensations.ReadOnlyCompensationItem.Codelist5Label;
                    return;
                }
                returnValue = Bl.Documents.Compensations.EditableCompensationItem.Codelist5Label;
                return;
            }
            );
            return returnValue;
        }

		public async Task<string> GetCodelist6LabelAsync()
		{
            string returnValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (this._readOnlyCompensationItem != null)
                {
                    returnValue = Bl.Documents.Compensations.ReadOnlyCompensationItem.Codelist6Label;
                    return;
                }
                returnValue = Bl.Documents.Compensations.EditableCompensationItem.Codelist6Label;
                return;
            }
            );
            return returnValue;
        }

		/// <summary>
		/// The labels for the custom text, integer and decimal fields follow the same rule as the
		/// codelist labels.
		/// </summary>
		public async Task<string> GetTextFieldLabelAsync()
		{
            string returnValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (this._readOnlyCompensationItem != null)
                {
                    returnValue = Bl.Documents.Compensations.ReadOnlyCompensationItem.TextFieldLabel;
                    return;
                }
                returnValue = Bl.Documents.Compensations.EditableCompensationItem.TextFieldLabel;
                return;
            }
            );
            return returnValue;
        }

		public async Task<string> GetIntegerFieldLabelAsync()
		{
            string returnValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (this._readOnlyCompensationItem != null)
                {
                    returnValue = Bl.Documents.Compensations.ReadOnlyCompensationItem.IntegerFieldLabel;
                    return;
                }
                returnValue = Bl.Documents.Compensations.EditableCompensationItem.IntegerFieldLabel;
                return;
            }
            );
            return returnValue;
        }

		public async Task<string> GetDecimalFieldLabelAsync()
		{
            string returnValue = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (this._readOnlyCompensationItem != null)
                {
                    returnValue = Bl.Documents.Compensations.ReadOnlyCompensationItem.DecimalFieldLabel;
                    return;
                }
                returnValue = Bl.Documents.Compensations.EditableCompensationItem.DecimalFieldLabel;
                return;
            }
            );
            return returnValue;
        }

		/// <summary>
		/// Turns each nullable business-layer reference into its application-layer wrapper and
		/// keeps null where the source is null. It then passes them, with the item itself, to
		/// ReadOnlyCompensationItemData, which copies the text, integer, decimal and note values
		/// directly.
		/// </summary>
		private ICompensationItemData GetReadOnlyCompensationItemData()
		{
            BudgetData budget = null;

            // For read-only items the budget is wrapped with BudgetData.Create.
            if (this._readOnlyCompensationItem.Budget != null)
                budget = BudgetData.Create(this._readOnlyCompensationItem.Budget);

            // The six codelist slots are converted one by one. For example, if only Codelist2Value
            // and Codelist5Value are set, the data object receives null, item, null, null, item,
            // null.
            CodelistItem codelist1Value = null;
            if (this._readOnlyCompensationItem.Codelist1Value != null)
                codelist1Value = new CodelistItem(this._readOnlyCompensationItem.Codelist1Value);

            CodelistItem codelist2Value = null;
            if (this._readOnlyCompensationItem.Codelist2Value != null)
                codelist2Value = new CodelistItem(this._readOnlyCompensationItem.Codelist2Value);

            CodelistItem codelist3Value = null;
            if (this._readOnlyCompensationItem.Codelist3Value != null)
                codelist3Value = new CodelistItem(this._readOnlyCompensationItem.Codelist3Value);

            CodelistItem codelist4Value = null;
            if (this._readOnlyCompensationItem.Codelist4Value != null)
                codelist4Value = new CodelistItem(this._readOnlyCompensationItem.Codelist4Value);

            CodelistItem codelist5Value = null;
            if (this._readOnlyCompensationItem.Codelist5Value != null)
                codelist5Value = new CodelistItem(this._readOnlyCompensationItem.Codelist5Value);

            CodelistItem codelist6Value = null;
            if (this._readOnlyCompensationItem.Codelist6Value != null)
                codelist6Value = new CodelistItem(this._readOnlyCompensationItem.Codelist6Value);

            return new ReadOnlyCompensationItemData(this._readOnlyCompensationItem, budget, codelist1Value, codelist2Value, codelist3Value, codelist4Value, codelist5Value, codelist6Value);
        }

        /// <summary>
        /// Mirror of GetReadOnlyCompensationItemData for editable items. The differences are that
        /// the budget is wrapped with Budget.Create and the result is an
        /// EditableCompensationItemData.
        /// </summary>
        private ICompensationItemData GetEditableCompensationItemData()
        {
            Budget budget = null;
            if (this._editableCompensationItem.Budget != null)
                budget = Budget.Create(this._editableCompensationItem.Budget);

            CodelistItem codelist1Value = null;
            if (this._editableCompensationItem.Codelist1Value != null)
                codelist1Value = new CodelistItem(this._editableCompensationItem.Codelist1Value);

		    CodelistItem codelist2Value = null;
            if (this._editableCompensationItem.Codelist2Value != null)
                codelist2Value = new CodelistItem(this._editableCompensationItem.Codelist2Value);

            CodelistItem codelist3Value = null;
            if (this._editableCompensationItem.Codelist3Value != null)
                codelist3Value = new CodelistItem(this._editableCompensationItem.Codelist3Value);

            CodelistItem codelist4Value = null;
            if (this._editableCompensationItem.Codelist4Value != null)
                codelist4Value = new CodelistItem(this._editableCompensationItem.Codelist4Value);

            CodelistItem codelist5Value = null;
            if (this._editableCompensationItem.Codelist5Value != null)
                codelist5Value = new CodelistItem(this._editableCompensationItem.Codelist5Value);

            CodelistItem codelist6Value = null;
            if (this._editableCompensationItem.Codelist6Value != null)
                codelist6Value = new CodelistItem(this._editableCompensationItem.Codelist6Value);

            return new EditableCompensationItemData(this._editableCompensationItem, budget, codelist1Value, codelist2Value, codelist3Value, codelist4Value, codelist5Value, codelist6Value);
        }
    }
}
