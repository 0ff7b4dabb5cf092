/*
 * Static column kinds for monitorings, numbered in bands by source: small values for column
 * behaviours, the 100s for product fields, 200s for listing, 300s for campaign, 400s for general
 * info, 500s for assortment, and 600 to 604 for realized, shelf and cold figures. ActionColumnType
 * starts at 30001, so its values never collide with these.
 */
namespace Ixritec.BusinessLayer.Monitorings
{
    public enum MonitoringStaticColumnType
    {
        /// <summary>
        /// The behaviour values 1, 3, 4 and 8 are not consecutive; 2, 5, 6 and 7 are not assigned
        /// in this enum.
        /// </summary>
        Constant = 1,
        Validation = 3,
        HistoricalAnswer = 4,
        Calculated = 8,
        ProductId = 100,
        ProductName = 101,
        PLU = 102,
        ProductSeqno = 103,
        ProductUnitMinimal = 104,
        ProductUnitDefault = 105,
        ProductPrice = 106,
        ProductRPrice = 107,
        ProductOutOfStock = 108,
        ProductNReserved = 109,
        ProductNReserved2 = 110,
        ProductLReserved = 111,
        ProductLReserved2 = 112,
        ProductTReserved = 113,
        ProductTReserved2 = 114,
        ProductCodelist1 = 115,
        ProductCodelist2 = 116,
        ProductCodelist3 = 117,
        ProductCodelist4 = 118,
        ProductCodelist5 = 119,
        ProductCodelist6 = 120,
        ProductUnitWidthOfUnitDefault = 121,
        ProductUnitHeightOfUnitDefault = 122,
        ProductUnitDepthOfUnitDefault = 123,
        ProductCode = 124,
        ProductCodelist7 = 125,
        ProductCodelist8 = 126,
        /// <summary>
        /// Value 127 is skipped here, so a codelist number is not a fixed offset from its value:
        /// Codelist1 to Codelist6 are number plus 114, Codelist7 and Codelist8 plus 118, and
        /// Codelist9 to Codelist12 plus 119.
        /// </summary>
        ProductCodelist9 = 128,
        ProductCodelist10 = 129,
        ProductCodelist11 = 130,
        ProductCodelist12 = 131,
        ProductMinimalUnitBarcode = 132,
        ProductDefaultUnitBarcode = 133,
        ListingMaxRPrice = 200,
        ListingMinRPrice = 201,
        ListingRPrice = 202,
        ListingMustList = 203,
        ListingSeqno = 204,
        ListingNReserved = 205,
        ListingNReserved2 = 206,
        ListingLReserved = 207,
        ListingLReserved2 = 208,
        ListingTReserved = 209,
        ListingTReserved2 = 210,
        ListingValidFrom = 211,
        ListingValidTill = 212,
        CampaignRPrice = 300,
        CampaignNReserved = 301,
        CampaignNReserved2 = 302,
        CampaignLReserved = 303,
        CampaignLReserved2 = 304,
        CampaignTReserved = 305,
        CampaignTReserved2 = 306,
        /// <summary>
        /// Only two general info columns exist, at 400 and 401.
        /// </summary>
        ProductGenInfo = 400,
        ProductAtCustomerGenInfo = 401,
        AssortmentRank = 500,
        AssortmentStatus = 501,
        AssortmentNextStatus = 502,
        AssortmentNextStatusDate = 503,
        /// <summary>
        /// Ranking row fields start at 516, leaving 504 to 515 unassigned; assortment row fields
        /// start at 552, exactly 36 higher, and repeat the same order: TReserved, LReserved,
        /// NReserved, their second variants, then Codelist1 to Codelist6.
        /// </summary>
        AssortmentRankingRowTReserved = 516,
        AssortmentRankingRowLReserved = 517,
        AssortmentRankingRowNReserved = 518,
        AssortmentRankingRowTReserved2 = 519,
        AssortmentRankingRowLReserved2 = 520,
        AssortmentRankingRowNReserved2 = 521,
        AssortmentRankingRowCodelist1 = 522,
        AssortmentRankingRowCodelist2 = 523,
        AssortmentRankingRowCodelist3 = 524,
        AssortmentRankingRowCodelist4 = 525,
        AssortmentRankingRowCodelist5 = 526,
        AssortmentRankingRowCodelist6 = 527,
        AssortmentRowTReserved = 552,
        AssortmentRowLReserved = 553,
        AssortmentRowNReserved = 554,
        AssortmentRowTReserved2 = 555,
        AssortmentRowLReserved2 = 556,
        AssortmentRowNReserved2 = 557,
        AssortmentRowCodelist1 = 558,
        AssortmentRowCodelist2 = 559,
        AssortmentRowCodelist3 = 560,
        AssortmentRowCodelist4 = 561,
        AssortmentRowCodelist5 = 562,
        AssortmentRowCodelist6 = 563,
        /// <summary>
        /// Although it is declared among the assortment members, ProductCode2 takes 134 in the
        /// product band, right after ProductDefaultUnitBarcode at 133; source position does not
        /// affect explicit values.
        /// </summary>
        ProductCode2 = 134,
        /// <summary>
        /// Realized, shelf and cold figures form their own band from 600.
        /// </summary>
        RealizedQuantity = 600,
        RealizedValue = 601,
        ShelfQuantity = 602,
        ShelfValue = 603,
        ColdValue = 604
    }
}
