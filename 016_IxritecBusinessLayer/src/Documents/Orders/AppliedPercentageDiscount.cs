namespace Ixritec.BusinessLayer.Documents.Orders
{
   using System;
   using System.Globalization;
   using Ixritec.BusinessLayer.Configurations;
   using Ixritec.BusinessLayer.Infrastructure;
   using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
   using Ixritec.BusinessLayer.Infrastructure.Pricing.Settings;

   /// <summary>
   /// <para>
   /// Represents an applied percentage discount in an <see cref="Order"/>.
   /// </para>
   /// </summary>
   /// <remarks>
   /// <para>
   /// Certain operations are only allowed if the assigned <see cref="Order"/> is in an editable state, see <see cref="Order.CanEditOrder"/>.
   /// </para>
   /// </remarks>
   public class AppliedPercentageDiscount : AppliedDiscount
   {
      /// <summary>
      /// The value and calculated amount must be invariant-culture decimals; anything else throws
      /// FormatException, which AddDiscounts logs and drops.
      /// </summary>
      internal AppliedPercentageDiscount(string rawIsManual,
                                         string rawId,
                                         string rawDesc,
                                         string rawDiscount,
                                         string rawCalculatedDiscount,
                                         Order  order,
                                         int?   orderItemInternalId,
                                         int?   productInternalId,
                                         int?   comboMemberProductInternalId)
         : base(rawIsManual, rawId, rawDesc, decimal.Parse(rawDiscount, CultureInfo.InvariantCulture), order, orderItemInternalId, productInternalId, comboMemberProductInternalId)

      {
         PercentageDiscount = decimal.Parse(rawDiscount, CultureInfo.InvariantCulture);
         DiscountValueForOrderedUOM = decimal.Parse(rawCalculatedDiscount, CultureInfo.InvariantCulture);
      }

      /// <summary>
      /// Builds from pricing results; the values are taken as given, with no sign change.
      /// </summary>
      internal AppliedPercentageDiscount(bool   isManual,
                                         int    discountId,
                                         string description,
                                         decimal discountValue,
                                         decimal discountValueInMoney,
                                         Order  order,
                                         int?   orderItemInternalId,
                                         int?   productInternalId,
                                         int?   comboMemberProductInternalId)
         : base(isManual, discountId, description, discountValue, order, orderItemInternalId, productInternalId, comboMemberProductInternalId)
      {
         PercentageDiscount = discountValue;
         DiscountValueForOrderedUOM = discountValueInMoney;
      }

      /// <summary>
      /// <para>
      /// The percentage decimal amount of the applied discount. Negative values represent markups. Example: A value of 0.0500 represents 
      /// a 5.00% 'reduction' in the total price of the <see cref="Order"/> and the <see cref="Order"/> ends up containing a negative discount
      /// with a monetary value equal to -5.00% of the value of this <see cref="Order"/>.
      /// </para>
      /// </summary>
      /// <seealso cref="DiscountValueForOrderedUOM"/>
      public decimal PercentageDiscount { get; }

      /// <summary>
      /// <para>
      /// The discount monetary amount applied to price of the <see cref="Order"/>. It is calculated by the system when <see cref="PercentageDiscount"/>
      /// is modified given the current state of the provided <see cref="Order"/> at the time of the call. The value will be calculated according
      /// to the <see cref="Order"/> level configuration found at: <see cref="OrderConfigurationRepository.IsCalculatedDiscountsRoundedAtUnitLevel"/>.
      /// Positive values represent 'markups'.
      /// </para>
      /// </summary>
      public decimal DiscountValueForOrderedUOM { get; internal set; }

      /// <summary>
      /// <para>
      /// Returns: <see cref="DiscountType.PercentageDiscount"/>.
      /// </para>
      /// </summary>
      public override DiscountType Type
      {
         get
         {
            return DiscountType.PercentageDiscount;
         }
      }

      /// <summary>
      /// <para>
      /// Indicates whether or not the applied discount represents a price 'markup' to increase the price of the <see cref="Order"/> and
      /// thus the end-consumer's expense.
      /// </para>
      /// </summary>
      public override bool IsSurcharge
      {
         get
         {
            // A negative percentage counts as a surcharge here.
            return PercentageDiscount < 0;
         }
      }

      /// <summary>
      /// In UNIT mode the stored amount is per unit and is multiplied by the quantity;
      /// otherwise it already covers the whole line. The sign is then inverted. Example: per-unit
      /// 0.50 and quantity 4 give -2.00.
      /// </summary>
      internal override decimal GetBudgetSpending(decimal quantity)
      {
         decimal budgetSpending = 0;

         switch (Configuration.CalculateAndRoundDiscounts)
         {
            case CalculateAndRoundDiscounts.UNIT:
            {
               budgetSpending = DiscountValueForOrderedUOM * quantity;
            }
            break;

            default:
            {
               budgetSpending = DiscountValueForOrderedUOM;
            }
            break;
         }

         return -1 * budgetSpending;
      }
   }
}
