/*
 * Holds the display data of a manual discount that can be applied to an order. It is built either
 * from a business discount already applied to an order or from a bare discount definition. Both
 * constructors copy the same fields into properties once, so later changes to the source do not
 * show here. Subclasses keep the value being edited and call OnValuesChanged to raise
 * ValuesChanged. GetBudgetsAsync returns budgets only when an applied business discount is
 * present, either from the first constructor or by assigning BlApplicableManualDiscountBl.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Discounts;
using Ixritec.BusinessLayer.Documents.Orders;
using ApplicableManualDiscountBusinessLayer = Ixritec.BusinessLayer.Documents.Orders.ApplicableManualDiscount;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
	public abstract class ApplicableManualDiscount
	{
		private ApplicableManualDiscountBusinessLayer _applicableManualDiscount;
		private readonly BusinessLayer.Discounts.DiscountDefinition _manualDiscountDefinition;

		protected ApplicableManualDiscount(ApplicableManualDiscountBusinessLayer applicableManualDiscount)
		{
			_applicableManualDiscount = applicableManualDiscount;
			ManualDiscountInternalId = _applicableManualDiscount.ManualDiscountInternalId;
			Priority = _applicableManualDiscount.Priority;
			MinQty = _applicableManualDiscount.MinQty;
			Description = _applicableManualDiscount.Description;
			MaxQty = _applicableManualDiscount.MaxQty;
			QtyUnit = _applicableManualDiscount.QtyUnit;
			// The business type is cast to DiscountType by its underlying numeric value, so the
			// cast relies on both enums using the same numbers.
			Type = (DiscountType)_applicableManualDiscount.Type;
			HasSetOfAllowedValues = _applicableManualDiscount.HasSetOfAllowedValues;
			IsSurcharge = _applicableManualDiscount.IsSurcharge;
		}

		protected ApplicableManualDiscount(BusinessLayer.Discounts.DiscountDefinition discountDefinition)
		{
			_manualDiscountDefinition = discountDefinition;
			ManualDiscountInternalId = _manualDiscountDefinition.DiscountDefinitionInternalId;
			Priority = _manualDiscountDefinition.Priority;
			MinQty = _manualDiscountDefinition.MinQty;
			Description = _manualDiscountDefinition.Description;
			MaxQty = _manualDiscountDefinition.MaxQty;
			QtyUnit = _manualDiscountDefinition.QtyUnit;
			Type = (DiscountType)_manualDiscountDefinition.Type;
			HasSetOfAllowedValues = _manualDiscountDefinition.HasSetOfAllowedValues;
			IsSurcharge = _manualDiscountDefinition.IsSurcharge;
		}

		internal event EventHandler ValuesChanged;

		public int ManualDiscountInternalId { get; }

		public long Priority { get; }

		public string Description { get; }

		public decimal? MinQty { get; }

		public decimal? MaxQty { get; }

		public string QtyUnit { get; }

		public DiscountType Type { get; }

		public bool HasSetOfAllowedValues { get; set; }

		public bool IsSurcharge { get; }

		/// <summary>
		/// Subclasses assign a lazily created business discount here. Only the backing object
		/// changes; the properties copied in the constructor keep their values.
		/// </summary>
		internal ApplicableManualDiscountBusinessLayer BlApplicableManualDiscountBl
		{
			get
			{
				return _applicableManualDiscount;
			}

			set
			{
				this._applicableManualDiscount = value;
			}
		}

		public async Task<IEnumerable<BudgetData>> GetBudgetsAsync()
		{
			List<BudgetData> result = new List<BudgetData>();
			// A discount built from a definition has no business discount until one is assigned,
			// so the result is then an empty list rather than an exception.
			if (_applicableManualDiscount != null)
			{
				await CustomTaskScheduler.Schedule(() =>
				{
					// Budgets are read and converted on the custom scheduler; a null Budgets
					// collection also yields an empty list.
					if (_applicableManualDiscount.Budgets != null)
					{
						foreach (BusinessLayer.Budgets.BudgetData budgetData in _applicableManualDiscount.Budgets)
						{
							result.Add(BudgetData.Create(budgetData));
						}
					}
				});
			}
			return result;
		}

		/// <summary>
		/// Null or non-discount objects compare unequal. Two discounts are equal when their
		/// ManualDiscountInternalId numbers match, whichever constructor filled them.
		/// </summary>
		public override bool Equals(object obj)
		{
			var result = false;
			ApplicableManualDiscount otherApplicableManualDiscount = obj as ApplicableManualDiscount;
			if (otherApplicableManualDiscount != null)
			{
				result = ManualDiscountInternalId == otherApplicableManualDiscount.ManualDiscountInternalId;
			}
			return result;
		}

		protected virtual void OnValuesChanged()
		{
			// The handler is copied to a local first, so an unsubscribe between the null check and
			// the call cannot leave a null delegate.
			EventHandler handler = this.ValuesChanged;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
	}
}
