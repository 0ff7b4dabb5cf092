/*
 * Wraps a business-layer final official booking sheet order product for the application layer and
 * exposes its values as read-only properties. Most getters read the wrapped object on every
 * access, while the codelist values and Unit are copied once into application-layer wrappers.
 * Budget data and delivery dates are fetched through CustomTaskScheduler.Schedule, and the budget
 * result is cached. Instances must come from Create, which runs the base initialisation and then
 * the final-specific one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.BookingSheets.Definition;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.BookingSheets.Order;

namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
	public class FinalOfficialBookingSheetOrderProduct : BookingSheetOrderProduct
	{
		/// <summary>
		/// Wrapped business object; the pass-through getters read it on each access instead of
		/// keeping their own copies.
		/// </summary>
		private readonly Ixritec.BusinessLayer.BookingSheets.Order.FinalOfficialBookingSheetOrderProduct
			_finalOfficialBookingSheetOrderProduct;

		/// <summary>
		/// Cache for GetBudgetDataAsync; it stays null for as long as the business object has no
		/// budget.
		/// </summary>
		private Ixritec.ApplicationLayer.Budgets.BudgetData _budgetData;

		private FinalOfficialBookingSheetOrderProduct(
			Ixritec.BusinessLayer.BookingSheets.Order.FinalOfficialBookingSheetOrderProduct
				finalOfficialBookingSheetOrderProduct, BookingSheetDefinition bookingSheetDefinition,
			string groupUnit) : base(finalOfficialBookingSheetOrderProduct, bookingSheetDefinition,
			groupUnit)
		{
			_finalOfficialBookingSheetOrderProduct = finalOfficialBookingSheetOrderProduct;
		}

		[MaxCountOfDigits(10)]
		[MaxCountOfDecimalPlaces(3)]
		public decimal ConfirmedQty
		{
			// A null confirmed quantity reads as 0.
			get { return _finalOfficialBookingSheetOrderProduct.ConfirmedQty.GetValueOrDefault(); }
		}

		[MaxCountOfDigits(14)]
		[MaxCountOfDecimalPlaces(4)]
		public Decimal? ConfirmedRebate
		{
			// GetValueOrDefault turns a null rebate into 0 before the value is lifted back to
			// Decimal?, so this property yields 0 instead of null.
			get { return _finalOfficialBookingSheetOrderProduct.ConfirmedRebate.GetValueOrDefault(); }
		}

		public override BookingSheetType BookingSheetType
		{
			get { return BookingSheetType.FinalOfficial; }
		}

		[MaxCountOfDigits(14)]
		[MaxCountOfDecimalPlaces(4)]
		public Decimal? DecimalField
		{
			get { return _finalOfficialBookingSheetOrderProduct.DecimalField; }
		}

		[MaxCountOfDigits(14)]
		[MaxCountOfDecimalPlaces(4)]
		public Decimal? DecimalField2
		{
			get { return _finalOfficialBookingSheetOrderProduct.DecimalField2; }
		}

		/// <summary>
		/// These properties and Unit are assigned only by InitFinalProperties during Create, and
		/// each stays null when its business-layer value is null.
		/// </summary>
		public CodelistItem Codelist1Value { get; private set; }
		public CodelistItem Codelist2Value { get; private set; }
		public CodelistItem Codelist3Value { get; private set; }
		public CodelistItem Codelist4Value { get; private set; }
		public CodelistItem Codelist5Value { get; private set; }
		public CodelistItem Codelist6Value { get; private set; }
		public ProductPackage Unit { get; private set; }
		public DateTime? PaidDate => _finalOfficialBookingSheetOrderProduct.PaidDate;
		public string TextField => _finalOfficialBookingSheetOrderProduct.TextField;
		public Int32? IntegerField => _finalOfficialBookingSheetOrderProduct.IntegerField;
		public String TextField2 => _finalOfficialBookingSheetOrderProduct.TextField2;
		public Int32? IntegerField2 => _finalOfficialBookingSheetOrderProduct.IntegerField2;

		internal override
			Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderProduct BlBookingSheetOrderProduct
		{
			get { return _finalOfficialBookingSheetOrderProduct; }
		}

		public async Task<BudgetData> GetBudgetDataAsync()
		{
			// Once a budget is found the wrapper is built and later calls reuse it; while Budget
			// is null, null is returned and the next call schedules the check again.
			if (_budgetData == null)
				await CustomTaskScheduler.Schedule(() =>
				{
					if (_finalOfficialBookingSheetOrderProduct.Budget != null)
						_budgetData = BudgetData.Create(_finalOfficialBookingSheetOrderProduct.Budget);
				});

			return _budgetData;
		}

		public async Task<CollectionPresenter<FinalBookingSheetDeliveryDate>> GetDeliveryDatesAsync()
		{
			var finalBookingSheetDeliveryDates = new List<FinalBookingSheetDeliveryDate>();

			await CustomTaskScheduler.Schedule(() =>
            {
                // Each call loads the items inside the scheduled work, wraps each of them and
                // builds a new list; nothing is cached here.
                var deliveryDates = _finalOfficialBookingSheetOrderProduct.DeliveryDates;
                deliveryDates.LoadItems();
                
                finalBookingSheetDeliveryDates = deliveryDates.Select(x => new FinalBookingSheetDeliveryDate(x))
                    .ToList();
			});

            return new CollectionPresenter<FinalBookingSheetDeliveryDate>
                (finalBookingSheetDeliveryDates);
		}

		/// <summary>
		/// Expresses ConfirmedQty in the group package as quantity times this unit's Qty divided by
		/// the group package's Qty. Example: 4 confirmed of a unit with Qty 6 and a group package
		/// Qty of 12 gives 4*6/12 = 2. If either package is null or both share the same internal
		/// id, the quantity is returned unchanged. Unit is only set after Create has run
		/// InitFinalProperties.
		/// </summary>
		internal decimal GetConfirmedQuantyToGroupUnit()
		{
			var confirmedQty = ConfirmedQty;
			if (Unit != null && GroupPackage != null && Unit.BlProductPackage.ProductPackageInternalId !=
			    GroupPackage.BlProductPackage.ProductPackageInternalId)
				confirmedQty = (ConfirmedQty * (decimal)Unit.Qty) / (decimal)GroupPackage.Qty;
			return confirmedQty;
		}
		
		[SchedulerInvocationRequired]
		internal static FinalOfficialBookingSheetOrderProduct Create(
			Ixritec.BusinessLayer.BookingSheets.Order.FinalOfficialBookingSheetOrderProduct
				finalOfficialBookingSheetOrderProduct, BookingSheetDefinition bookingSheetDefinition,
			string groupUnit)
		{
			// The constructor is private and leaves Unit and the codelist values unset, so this
			// factory is the only way to get a usable instance; base properties are initialised
			// before the final-specific ones.
			var finalBookingSheetOrderProduct =
				new FinalOfficialBookingSheetOrderProduct(finalOfficialBookingSheetOrderProduct,
                    bookingSheetDefinition, groupUnit);
			finalBookingSheetOrderProduct.InitBaseProperties();
			finalBookingSheetOrderProduct.InitFinalProperties();
			return finalBookingSheetOrderProduct;
		}

		private void InitFinalProperties()
		{
			Codelist1Value = _finalOfficialBookingSheetOrderProduct.Codelist1Value != null
				? new CodelistItem(_finalOfficialBookingSheetOrderProduct.Codelist1Value)
				: null;
			Codelist2Value = _finalOfficialBookingSheetOrderProduct.Codelist2Value != null
				? new CodelistItem(_finalOfficialBookingSheetOrderProduct.Codelist2Value)
				: null;
			Codelist3Value = _finalOfficialBookingSheetOrderProduct.Codelist3Value != null
				? new CodelistItem(_finalOfficialBookingSheetOrderProduct.Codelist3Value)
				: null;
			Codelist4Value = _finalOfficialBookingSheetOrderProduct.Codelist4Value != null
				? new CodelistItem(_finalOfficialBookingSheetOrderProduct.Codelist4Value)
				: null;
			Codelist5Value = _finalOfficialBookingSheetOrderProduct.Codelist5Value != null
				? new CodelistItem(_finalOfficialBookingSheetOrderProduct.Codelist5Value)
				: null;
			Codelist6Value = _finalOfficialBookingSheetOrderProduct.Codelist6Value != null
				? new CodelistItem(_finalOfficialBookingSheetOrderProduct.Codelist6Value)
				: null;
			Unit = _finalOfficialBookingSheetOrderProduct.Unit != null
				? new ProductPackage(_finalOfficialBookingSheetOrderProduct.Unit)
				: null;
		}
	}
}
