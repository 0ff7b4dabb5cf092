/*
 * Translates applied discounts between three shapes. The first is the stored text form, where one
 * discount is a line of five tab-separated fields and several discounts are joined by newlines.
 * The second is the pricing engine's discount objects, and the third is the percentage, value and
 * special-price subclasses of AppliedDiscount. The text Create parses a single line and picks the
 * subclass from the sign and trailing '%' of the fourth field, while the typed Create picks it
 * from a DiscountValueType. TranslateFromPricing feeds the typed Create, and Serialize writes
 * lines in the field order the text Create reads: manual flag, id, description, value, calculated
 * amount.
 */
namespace Ixritec.BusinessLayer.Documents.Orders
{
   using System;
   using System.Collections.Generic;
   using System.Globalization;
   using System.Linq;
   using System.Text;
   using Ixritec.BusinessLayer.Infrastructure;
   using Ixritec.BusinessLayer.Infrastructure.Pricing;
   using Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts;
   using Ixritec.BusinessLayer.Configurations;

   internal class AppliedDiscountFactory
   {
      /// <summary>
      /// <para>
      /// Internal factory method for <see cref="AppliedDiscount"/>.
      /// </para>
      /// </summary>
      /// <param name="rawAppliedDiscount">As found in the database.</param>
      /// <returns>A <see cref="AppliedDiscount"/> matching the raw string provided.</returns>
      internal static AppliedDiscount Create(string rawAppliedDiscount,
                                             Order  order,
                                             int?   orderItemInternalId,
                                             int?   productInternalId,
                                             int?   comboMemberProductInternalId)
      {
         // The tabs separate the different items of the string
         var split = rawAppliedDiscount.Split('\t');

         AppliedDiscount discount;

         // Exactly five fields are read by position. A line with fewer throws
         // IndexOutOfRangeException, which AddDiscounts in the collection catches and logs, so
         // only that line is lost; fields beyond the fifth are ignored.
         var rawIsManual              = split[0];
         var rawDiscountId            = split[1];
         var rawDiscountDescription   = split[2];
         var rawDiscountValue         = split[3];
         var rawCalculatedDiscount    = split[4];

         // The first character of the value field chooses the kind, so an empty value field throws
         // here. Example: with fields ' ', '7', 'Desc', '-0.05%', '-1.25', the value starts with
         // '-' and ends with '%', giving a percentage discount; '-3.00' gives a value discount and
         // '19.90' a special price.
         if (rawDiscountValue[0].Equals('+') || rawDiscountValue[0].Equals('-')) // Percentage or value
         {
            if (rawDiscountValue[rawDiscountValue.Length-1].Equals('%')) // Percentage
            {
               // Only trailing percent signs are removed and the leading sign stays, so '-0.05%'
               // becomes '-0.05' for the invariant decimal parse in the constructor.
               rawDiscountValue = rawDiscountValue.TrimEnd('%');

               discount = new AppliedPercentageDiscount(rawIsManual,
                                                        rawDiscountId,
                                                        rawDiscountDescription,
                                                        rawDiscountValue,
                                                        rawCalculatedDiscount,
                                                        order,
                                                        orderItemInternalId,
                                                        productInternalId,
                                                        comboMemberProductInternalId);
            }
            else // Value
            {
               discount = new AppliedValueDiscount(rawIsManual,
                                                   rawDiscountId,
                                                   rawDiscountDescription,
                                                   rawDiscountValue,
                                                   rawCalculatedDiscount,
                                                   order,
                                                   orderItemInternalId,
                                                   productInternalId,
                                                   comboMemberProductInternalId);
            }
         }
         else // Special Price: does not have +/- sign
         {
            // Any value field whose first character is neither '+' nor '-' lands here, such as a
            // plain number like '19.90'.
            discount = new AppliedSpecialPrice(rawIsManual,
                                               rawDiscountId,
                                               rawDiscountDescription,
                                               rawDiscountValue,
                                               rawCalculatedDiscount,
                                               order,
                                               orderItemInternalId,
                                               productInternalId,
                                               comboMemberProductInternalId);
         }

         return discount;
      }

      /// <summary>
      /// Builds a new list eagerly, one entry per pricing discount in input order, each with the
      /// same order and ids. A null input yields an empty list rather than null.
      /// </summary>
      internal static IEnumerable<AppliedDiscount> TranslateFromPricing(IEnumerable<Infrastructure.Pricing.Discounts.AppliedDiscount> appliedDiscounts,
                                                                        Order  order,                                                                        
                                                                        int?   orderItemInternalId,
                                                                        int?   productInternalId,
                                                                        int?   comboMemberProductInternalId)
      {
         List<AppliedDiscount>  discounts = new List<AppliedDiscount>();

         if (appliedDiscounts != null)
         {      
            foreach (Infrastructure.Pricing.Discounts.AppliedDiscount discount in appliedDiscounts)
            {
               // The pricing discount's own value and its money amount become the stored value and
               // calculated amount of the new object. The value type, manual flag, id and
               // description come from its Discount.
               discounts.Add(Create(discount.Discount.ValueType,
                                    discount.Discount.ManualDiscount,
                                    discount.Discount.DiscountInternalId,
                                    discount.Discount.Description,
                                    discount.DiscountValue,
                                    discount.DiscountValueInMoney,
                                    order,
                                    orderItemInternalId,
                                    productInternalId,
                                    comboMemberProductInternalId));
            }
         }
         
         return discounts;
      }

      internal static AppliedDiscount Create(DiscountValueType  valueType,
                                             bool               isManual,
                                             int                discountId,
                                             string             description,
                                             decimal            discountValue,
                                             decimal            discountValueInMoney,
                                             Order              order,
                                             int?               orderItemInternalId,
                                             int?               productInternalId,
                                             int?               comboMemberProductInternalId)
      {
         AppliedDiscount appliedDiscount;
         // Relative maps to a value discount and Percentage to a percentage discount. Every other
         // DiscountValueType falls through to a special price.
         if (valueType == DiscountValueType.Relative)
         {
            appliedDiscount = new AppliedValueDiscount(isManual,
                                                       discountId,
                                                       description,
                                                       discountValue,
                                                       discountValueInMoney,
                                                       order,
                                                       orderItemInternalId,
                                                       productInternalId,
                                                       comboMemberProductInternalId);
         }
         else if (valueType == DiscountValueType.Percentage)
         {
            appliedDiscount = new AppliedPercentageDiscount(isManual,
                                                            discountId,
                                                            description,
                                                            discountValue,
                                                            discountValueInMoney,
                                                            order,
                                                            orderItemInternalId,
                                                            productInternalId,
                                                            comboMemberProductInternalId);
         }
         else
         {
            appliedDiscount = new AppliedSpecialPrice(isManual,
                                                      discountId,
                                                      description,
                                                      discountValue,
                                                      discountValueInMoney,
                                                      order,
                                                      orderItemInternalId,
                                                      productInternalId,
                                                      comboMemberProductInternalId);
         }

         return appliedDiscount;
      }

      /// <summary>
      /// Returns null, not an empty string, for a null or empty sequence. Otherwise each discount
      /// becomes one line, and the lines are joined by '\n', the separator AddDiscounts splits on.
      /// Example: two discounts give 'line1\nline2'.
      /// </summary>
      internal static string Serialize(IEnumerable<AppliedDiscount> appliedDiscounts)
      {
         string serializedDiscount = null;

         if (appliedDiscounts != null && appliedDiscounts.Any())
         {
            StringBuilder builder = new StringBuilder();

            if (appliedDiscounts != null && appliedDiscounts.Any())
            {
               foreach (AppliedDiscount appliedDiscount in appliedDiscounts)
               {
                  builder.Append(SerializeOneDiscount(appliedDiscount));
                  // A newline follows every line, so the last one is removed after the loop. It
                  // always exists there because at least one discount was appended.
                  builder.Append("\n");
               }

               // Remove last newline
               builder.Remove(builder.Length-1,1);
            }

            serializedDiscount = builder.ToString();
         }

         return serializedDiscount;
      }

      /// <summary>
      /// Writes the five tab-separated fields in the order Create reads them. No tab follows the
      /// last field, so a line ends with the calculated amount.
      /// </summary>
      private static string SerializeOneDiscount(AppliedDiscount appliedDiscount)
      {
         StringBuilder builder = new StringBuilder();

         // '!' marks a manual discount and a space marks any other, so the first field is never
         // empty.
         builder.Append(appliedDiscount.IsManual ? "!" : " ");
         builder.Append("\t");

         builder.Append(appliedDiscount.AppliedDiscountInternalId);
         builder.Append("\t");

         builder.Append(appliedDiscount.Description);
         builder.Append("\t");

         // Percentage and value amounts get an explicit sign opposite to the stored number: zero
         // or positive values get '-', and negative values get '+' followed by the absolute value.
         // Example: a PercentageDiscount of 0.05 with a calculated amount of -1.25 is written as
         // '-0.05%' and '+1.25'.
         if (appliedDiscount.Type == DiscountType.PercentageDiscount)
         {
            if (((AppliedPercentageDiscount)appliedDiscount).PercentageDiscount >= 0)
            {
               builder.Append("-");
               // InvariantCulture keeps '.' as the decimal separator whatever the thread culture,
               // matching the invariant parse in the constructors.
               builder.Append(((AppliedPercentageDiscount)appliedDiscount).PercentageDiscount.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
               builder.Append("+");
               builder.Append((-(((AppliedPercentageDiscount)appliedDiscount)).PercentageDiscount).ToString(CultureInfo.InvariantCulture));
            }
            // The '%' suffix is what Create uses to tell a percentage from a value discount, since
            // both carry a leading sign.
            builder.Append("%");
            builder.Append("\t");

            if (((AppliedPercentageDiscount)appliedDiscount).DiscountValueForOrderedUOM >= 0)
            {
               builder.Append("-");
               builder.Append(((AppliedPercentageDiscount)appliedDiscount).DiscountValueForOrderedUOM.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
               builder.Append("+");
               builder.Append((-(((AppliedPercentageDiscount)appliedDiscount)).DiscountValueForOrderedUOM).ToString(CultureInfo.InvariantCulture));
            }
         }
         else if (appliedDiscount.Type == DiscountType.ValueDiscount)
         {
            if (((AppliedValueDiscount)appliedDiscount).ValueDiscount >= 0)
            {
               builder.Append("-");
               builder.Append(((AppliedValueDiscount)appliedDiscount).ValueDiscount.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
               builder.Append("+");
               builder.Append((-(((AppliedValueDiscount)appliedDiscount)).ValueDiscount).ToString(CultureInfo.InvariantCulture));
            }
            builder.Append("\t");

            if (((AppliedValueDiscount)appliedDiscount).CalculatedValueDiscountForOrderedUOM >= 0)
            {
               builder.Append("-");
               builder.Append(((AppliedValueDiscount)appliedDiscount).CalculatedValueDiscountForOrderedUOM.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
               builder.Append("+");
               builder.Append((-(((AppliedValueDiscount)appliedDiscount)).CalculatedValueDiscountForOrderedUOM).ToString(CultureInfo.InvariantCulture));
            }
         }
         else
         {
            // Both special-price amounts are written as plain invariant numbers with no added
            // sign. A non-negative price such as 19.90 therefore starts with a digit, and Create's
            // final branch reads it as a special price.
            builder.Append((((AppliedSpecialPrice)appliedDiscount)).SpecialPrice.ToString(CultureInfo.InvariantCulture));
            builder.Append("\t");

            builder.Append((((AppliedSpecialPrice)appliedDiscount)).CalculatedSpecialPriceForOrderedUOM.ToString(CultureInfo.InvariantCulture));
         }

         return builder.ToString();
      }
   }
}
