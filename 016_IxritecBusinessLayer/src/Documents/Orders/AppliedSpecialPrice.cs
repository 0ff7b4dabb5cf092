namespace Ixritec.BusinessLayer.Documents.Orders
{
   using System;
   using System.Globalization;
   using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

   /// <summary>
   /// <para>
   /// Represents an applied special price in an <see cref="Order"/>.
   /// </para>
   /// </summary>
   /// <remarks>
   /// <para>
   /// Certain operations are only allowed if the assigned <see cref="Order"/> is in an editable state, see <see cref="Order.CanEditOrder"/>.
   /// </para>
   /// </remarks>
   public class AppliedSpecialPrice : AppliedDiscount
   {
      /// <summary>
      /// The value and calculated price must be invariant-culture decimals; otherwise the
      /// constructor throws FormatException.
      /// </summary>
      internal AppliedSpecialPrice(string rawIsManual,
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
         SpecialPrice = decimal.Parse(rawDiscount, CultureInfo.InvariantCulture);
         CalculatedSpecialPriceForOrderedUOM = decimal.Parse(rawCalculatedDiscount, CultureInfo.InvariantCulture);
      }

      /// <summary>
      /// Builds from pricing results; the values are taken as given.
      /// </summary>
      internal AppliedSpecialPrice(bool   isManual,
                                   int    discountId,
                                   string description,
                                   decimal discountValue,
                                   decimal discountValueInMoney,
                                   Order  order,
                                   int?   orderItemInternalId,
                                   int?   productInternalId,
                                   int?   comboMemberProductId)
         : base(isManual, discountId, description, discountValue, order, orderItemInternalId, productInternalId, comboMemberProductId)
      {
         SpecialPrice = discountValue;
         CalculatedSpecialPriceForOrderedUOM = discountValueInMoney;
      }

      /// <summary>
      /// <para>
      /// The special price amount as provided by the user
      /// </para>
      /// </summary>
      /// <remarks>
      /// <para>
      /// Negative values are not applicable.
      /// </para>
      /// </remarks>
      /// <seealso cref="CalculatedSpecialPriceForOrderedUOM"/>
      public decimal SpecialPrice { get; }

      /// <summary>
      /// <para>
      /// The special price monetary amount calculated by the user. It is calculated by the system when <see cref="SpecialPrice"/> is modified
      /// given the current state of the provided <see cref="Order"/> at the time of the call.
      /// </para>
      /// </summary>
      public decimal CalculatedSpecialPriceForOrderedUOM { get; internal set; }

      /// <summary>
      /// <para>
      /// Returns: <see cref="DiscountType.SpecialPrice"/>.
      /// </para>
      /// </summary>
      public override DiscountType Type
      {
         get
         {
            return DiscountType.SpecialPrice;
         }
      }

      /// <summary>
      /// <para>
      /// Returns: false. Because a "special price" is not available for the 'markups'.
      /// </para>
      /// </summary>
      public override bool IsSurcharge
      {
         get
         {
            // A special price is never reported as a surcharge.
            return false;
         }
      }

      /// <summary>
      /// A special price never spends budget, whatever the quantity.
      /// </summary>
      internal override decimal GetBudgetSpending(decimal quantity)
      {
         return 0;
      }
   }
}
