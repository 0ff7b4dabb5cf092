/*
 * Sort orders for order products, all ascending, numbered from 0.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public enum OrderProductSorting
    {
        ProductNameAscending = 0,
        
        ProductIdAscending,

        ProductSequenceNumberAscending,

        ProductListingSequenceNumberAscending,

        ProductPowerSequenceNumberAscending,

        ProductTemplateSequenceNumberAscending,

        /// <summary>
        /// CustomSorting comes after ProductAsOrderedAscending (6), so it takes value 7.
        /// </summary>
        ProductAsOrderedAscending,

        /// <summary>
        /// Custom user defined sorting.
        /// </summary>
        CustomSorting
    }
}
