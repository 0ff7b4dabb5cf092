/*
 * Identifiers for one-from-many fields: parties, payment term, six codelists, gen-info kinds,
 * package, budget and discounts. OneFromManySearchFieldName reuses some names with different
 * values, so BillTo is 3 here but 1 there.
 */
namespace Ixritec.ApplicationLayer.Core.Fields
{
    public enum OneFromManyFieldName
    {
        Wholesaler,

        OrderType,

        OrderItemType,

        BillTo,

        SoldTo,

        ShipTo,

        Payer,

        PaymentTerm,

        Codelist1,
        Codelist2,
        Codelist3,
        Codelist4,
        Codelist5,
        Codelist6,

        OneFromManyGenInfo,

        CustomerGenInfo,

        ContactGenInfo,

        ProductGenInfo,

        ProductPackage,

        CommitmentBudget,

        PercentageDiscount,

        SpecialPriceDiscount
    }
}
