/*
 * Adds an editable percentage to the manual discount model. Surcharges are stored with a negative
 * sign in the business layer but shown as positive. A wrapper built from a definition has no
 * business discount at first. The first SetPercentageDiscountAsync call uses the supplied factory
 * with the definition id to create one, then hands it to the base class so budgets become
 * available. Value changes are written on the custom scheduler and announced through
 * OnValuesChanged.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.BusinessLayer.Discounts;
using Ixritec.BusinessLayer.Documents.Orders;
using ApplicableManualPercentageDiscountBusinessLayer = Ixritec.BusinessLayer.Documents.Orders.ApplicableManualPercentageDiscount;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
	public class ApplicableManualPercentageDiscount : ApplicableManualDiscount
	{
		private ApplicableManualPercentageDiscountBusinessLayer _applicableManualPercentageDiscount;
		private readonly ManualPercentageDiscountDefinition _discountDefinition;
		/// <summary>
		/// Factory that receives the definition id. It is null for wrappers built from an already
		/// applied discount.
		/// </summary>
		private readonly Func<int, Task<ApplicableManualPercentageDiscountBusinessLayer>> _createEditableOrderItemAndGetDiscount;

		internal ApplicableManualPercentageDiscount(ApplicableManualPercentageDiscountBusinessLayer applicableManualPercentageDiscount) : base(applicableManualPercentageDiscount)
		{
			_applicableManualPercentageDiscount = applicableManualPercentageDiscount;
			MinMaxRange = new DecimalRange(_applicableManualPercentageDiscount.MinMaxRange, true);
		}

		internal ApplicableManualPercentageDiscount(ManualPercentageDiscountDefinition discountDefinition, Func<int, Task<ApplicableManualPercentageDiscountBusinessLayer>> createEditableOrderItemAndGetDiscount) : base(discountDefinition)
		{
			_discountDefinition = discountDefinition;
			_createEditableOrderItemAndGetDiscount = createEditableOrderItemAndGetDiscount;
			MinMaxRange = new DecimalRange(_discountDefinition.MinMaxRange, true);
		}

		[MaxCountOfDigits(5)]
		[MaxCountOfDecimalPlaces(2)]
		public decimal? PercentageDiscount
		{
			get {
				// Null until a business discount exists, so a definition-based wrapper reports no
				// percentage before its first set.
				decimal? percentageDiscount = _applicableManualPercentageDiscount?.PercentageDiscount;
				if (!IsSurcharge)
				{
					return percentageDiscount;
				}
				if (!percentageDiscount.HasValue)
				{
					return default(decimal?);
				}
				return Math.Abs(percentageDiscount.Value);
			} 
		}

		public DecimalRange MinMaxRange { get; private set; }

		public async Task SetPercentageDiscountAsync(decimal? percentageDiscount)
		{
			// The business discount is created only while none exists; later calls reuse the same
			// object.
			if (_applicableManualPercentageDiscount == null && _createEditableOrderItemAndGetDiscount != null)
			{
				_applicableManualPercentageDiscount = await _createEditableOrderItemAndGetDiscount(_discountDefinition.DiscountDefinitionInternalId);
				BlApplicableManualDiscountBl = _applicableManualPercentageDiscount;
			}
			await CustomTaskScheduler.Schedule(() =>
			{
				int surchargeSignMultiplier = -1;
				// The comparison uses the shown, absolute value, so setting a surcharge to the
				// percentage it already shows raises no ValuesChanged.
				if (percentageDiscount != PercentageDiscount)
				{
					// Example: a surcharge set to 4 is stored as -4 and read back as 4.
					_applicableManualPercentageDiscount.PercentageDiscount = !IsSurcharge ? percentageDiscount : percentageDiscount * surchargeSignMultiplier;
					OnValuesChanged();
				}
			});
		}
	}
}
