namespace Ixritec.BusinessLayer.Documents.Orders
{
   using System;
   using System.Globalization;
   using Ixritec.BusinessLayer.Configurations;
   using Ixritec.BusinessLayer.Infrastructure.Pricing.Settings;
   using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

   /// <summary>
   /// <para>
   /// Represents an applied value discount in an <see cref="Order"/>.
   /// </para>
   /// </summary>
   /// <remarks>
   /// <para>
   /// Certain operations are only allowed if the assigned <see cref="Order"/> is in an editable state, see <see cref="Order.CanEditOrder"/>.
   /// </para>
   /// </remarks>
   public class AppliedValueDiscount : AppliedDiscount
   {
      /// <summary>
      /// The value and calculated amount must be invariant-culture decimals; otherwise the
      /// constructor throws FormatException.
      /// </summary>
      internal AppliedValueDiscount(string rawIsManual,
                                    string rawId,
                                    string rawDesc,
                                    string rawDiscount,
                                    string rawCalculatedDiscount,
                                    Order  order,
                                    int?   orderItemInternalId,
                                    int?   productInternalId,
                                    int?   comboMemberProductId)
         : base(rawIsManual, rawId, rawDesc, decimal.Parse(rawDiscount, CultureInfo.InvariantCulture), order, orderItemInternalId, productInternalId, comboMemberProductId)
      {
         ValueDiscount = decimal.Parse(rawDiscount, CultureInfo.InvariantCulture);
         CalculatedValueDiscountForOrderedUOM = decimal.Parse(rawCalculatedDiscount, CultureInfo.InvariantCulture);
      }

      /// <summary>
      /// Builds from pricing results; the values are taken as given.
      /// </summary>
      internal AppliedValueDiscount(bool isManual,
                                    int discountId,
                                    string description,
                                    decimal discountValue,
                                    decimal discountValueInMoney,
                                    Order  order,
                                    int?   orderItemInternalId,
                                    int?   productInternalId,
                                    int?   comboMemberProductId)
         : base(isManual, discountId, description, discountValue, order, orderItemInternalId, productInternalId, comboMemberProductId)
      {
         ValueDiscount = discountValue;
         CalculatedValueDiscountForOrderedUOM = discountValueInMoney;
      }

      /// <summary>
      /// <para>
      /// The absolute value of the discount. Negative values represent value 'markups'.
      /// </para>
      /// </summary>
      /// <seealso cref="CalculatedValueDiscountForOrderedUOM"/>
      public decimal ValueDiscount { get; }

      /// <summary>
      /// <para>
      /// The value discount monetary amount applied to price of the <see cref="Order"/>. It is calculated by the system when <see cref="ValueDiscount"/>
      /// is modified given the current state of the provided <see cref="Order"/> at the time of the call. The value will be calculated according
      /// to the <see cref="Order"/> level configuration found at: <see cref="OrderConfigurationRepository.IsCalculatedDiscountsRoundedAtUnitLevel"/>.
      /// </para>
      /// </summary>
      public decimal CalculatedValueDiscountForOrderedUOM { get; internal set; }

      /// <summary>
      /// <para>
      /// Returns: <see cref="DiscountType.ValueDiscount"/>.
      /// </para>
      /// </summary>
      public override DiscountType Type
      {
         get
         {
            return DiscountType.ValueDiscount;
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
            // A negative value counts as a surcharge here.
            return ValueDiscount < 0;
         }
      }

      /// <summary>
      /// Same rule as the percentage discount. Example: per-unit 1.20 and quantity 3 in
      /// UNIT mode give -3.60; in other modes the line amount 1.20 gives -1.20.
      /// </summary>
      internal override decimal GetBudgetSpending(decimal quantity)
      {
         decimal budgetSpending = 0;

         switch (Configuration.CalculateAndRoundDiscounts)
         {
            case CalculateAndRoundDiscounts.UNIT:
            {
               budgetSpending = CalculatedValueDiscountForOrderedUOM * quantity;
            }
            break;

            default:
            {
               budgetSpending = CalculatedValueDiscountForOrderedUOM;
            }
            break;
         }

         return -1 * budgetSpending;
      }
   }
}
