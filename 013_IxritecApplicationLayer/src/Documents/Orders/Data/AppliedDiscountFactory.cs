/*
 * Wraps a business-layer applied discount in the application-layer class for its discount type.
 * The class is picked by Type and built from the argument cast to the matching business-layer
 * subtype. A Type outside the three listed cases returns null, and a cast to the wrong subtype
 * throws.
 */
using BlDocuments = Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Data
{
    internal class AppliedDiscountFactory
    {
        internal AppliedDiscount Create(BlDocuments.AppliedDiscount discount)
        {
            AppliedDiscount result = null;

            switch (discount.Type)
            {
                case BlDocuments.DiscountType.PercentageDiscount:
                    result = new AppliedPercentageDiscount((BlDocuments.AppliedPercentageDiscount) discount);
                    break;
                case BlDocuments.DiscountType.SpecialPrice:
                    result = new AppliedSpecialPrice((BlDocuments.AppliedSpecialPrice) discount);
                    break;
                case BlDocuments.DiscountType.ValueDiscount:
                    result = new AppliedValueDiscount((BlDocuments.AppliedValueDiscount) discount);
                    break;
            }

            return result;
        }
    }
}
