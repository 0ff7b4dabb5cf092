/*
 * Converts a business-layer applicable manual discount into the matching application-layer
 * wrapper. The class is chosen from two facts: whether the discount has a set of allowed values,
 * and its discount type. Each of the six branches casts the argument to the business-layer subtype
 * it expects and passes it to that wrapper's constructor.
 */
using BlDocuments = Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Data
{
    internal class ApplicableManualDiscountFactory
    {
        internal ApplicableManualDiscount Create(BlDocuments.ApplicableManualDiscount discount)
        {
            ApplicableManualDiscount result = null;

            // Discounts limited to a set of allowed values get the RestrictedValue wrappers. For
            // example, a percentage discount with allowed values becomes
            // ApplicableManualPercentageDiscountWithRestrictedValue.
            if (discount.HasSetOfAllowedValues)
            {
                switch (discount.Type)
                {
                    case BlDocuments.DiscountType.PercentageDiscount:
                        // Each cast throws InvalidCastException if the object's runtime class does
                        // not match the subtype implied by Type and the allowed-values flag.
                        result = new ApplicableManualPercentageDiscountWithRestrictedValue(
                            (BlDocuments.ApplicableManualPercentageDiscountWithRestrictedValue) discount);
                        break;
                    case BlDocuments.DiscountType.SpecialPrice:
                        result = new ApplicableManualSpecialPriceWithRestrictedValue(
                            (BlDocuments.ApplicableManualSpecialPriceWithRestrictedValue) discount);
                        break;
                    case BlDocuments.DiscountType.ValueDiscount:
                        result = new ApplicableManualValueDiscountWithRestrictedValue(
                            (BlDocuments.ApplicableManualValueDiscountWithRestrictedValue) discount);
                        break;
                }
            }
            else
            {
                switch (discount.Type)
                {
                    case BlDocuments.DiscountType.PercentageDiscount:
                        result = new ApplicableManualPercentageDiscount((BlDocuments.ApplicableManualPercentageDiscount) discount);
                        break;
                    case BlDocuments.DiscountType.SpecialPrice:
                        result = new ApplicableManualSpecialPrice((BlDocuments.ApplicableManualSpecialPrice) discount);
                        break;
                    case BlDocuments.DiscountType.ValueDiscount:
                        result = new ApplicableManualValueDiscount((BlDocuments.ApplicableManualValueDiscount) discount);
                        break;
                }
            }            
            
            // Stays null when Type matches none of the three listed cases.
            return result;
        }
    }
}
