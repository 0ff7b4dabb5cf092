/*
 * Operands a question validation can compare against: the answer, the last answer, and fields of
 * the product, listing, Mml, campaign and general info records. Values are implicit, so inserting
 * a member renumbers every member after it.
 */
namespace Ixritec.BusinessLayer.Monitorings
{
    public enum MonitoringQuestionValidationColumn
    {
        Answer,
        LastAnswer,
        ProductPrice,
        ProductPrice2,
        ProductID,
        ProductShortProductName,
        ProductCategory,
        ProductFractional,
        ProductOutOfStock,
        ProductPOS,
        ProductHighlighted,
        ProductPromo,
        ProductService,
        ProductDiscounted,
        ProductCompetitive,
        ProductVirtual,
        ListingIsListed,
        ListingSuggestedPrice,
        ListingMinPrice,
        ListingMaxPrice,
        ListingMustList,
        MmlIsInMml,
        CampaignIsInCampaign,
        CampaignPrice,
        GenInfoProduct,
        GenInfoProductAtCustomer
    }
}
