/*
 * Lists every filter kind the customer list can use, from territory and codelists to visit,
 * rating, distance, quest, opportunity and route filters.
 */
namespace Ixritec.ApplicationLayer.Customers.Filters
{
    public enum CustomerFilterType
    {
        /// <summary>
        /// No values are assigned, so Territory is 0 and each member counts up by one: Codelist1 to
        /// Codelist12 are 3 to 14, and SalesTeamCodelist1 to SalesTeamCodelist12 are 15 to 26.
        /// </summary>
        Territory,
        Contract,
        Campaigns,
        Codelist1,
        Codelist2,
        Codelist3,
        Codelist4,
        Codelist5,
        Codelist6,
        Codelist7,
        Codelist8,
        Codelist9,
        Codelist10,
        Codelist11,
        Codelist12,
        SalesTeamCodelist1,
        SalesTeamCodelist2,
        SalesTeamCodelist3,
        SalesTeamCodelist4,
        SalesTeamCodelist5,
        SalesTeamCodelist6,
        SalesTeamCodelist7,
        SalesTeamCodelist8,
        SalesTeamCodelist9,
        SalesTeamCodelist10,
        SalesTeamCodelist11,
        SalesTeamCodelist12,
        GenInfoLogical,
        GenInfoDecimal,
        GenInfoText,
        GenInfoDate,
        GenInfoManyFromMany,
        DocumentBlock,
        LastVisit,
        NotVisitedSince,
        Prospect,
        Direct,
        ActivityBlock,
        CreditBlock,
        WholesalerStatus,
        StoreRating,
        Distance,
        GameQuests,
        OpportunityValue,
        OpportunityPriority,
        Route
    }
}
