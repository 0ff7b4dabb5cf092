/*
 * Holds SQL fragments for reading temporary compensation items and for checking their reason
 * codes. The fragments that begin with "and" narrow a condition by compensation id and by item
 * type.
 */
namespace Ixritec.BusinessLayer.Documents.Compensations
{
   internal class CompensationItemCollectionStatements
   {
      internal const string DataSourceStatement = @"
         TemporaryCompensationItem
            left outer join Product 
              on Product.PRD_ID = TemporaryCompensationItem.ProductInternalId
            left outer join ProductST
              on ProductST.PRD_ID = TemporaryCompensationItem.ProductInternalId
             and ProductST.ST_ID = @stId";

      internal const string OnlyCompensationStatement = @"
         and TemporaryCompensationItem.CompensationInternalId = @guId";

      internal const string OnlyCompensatedItemStatement = @"
         and TemporaryCompensationItem.CompensationItemType = @IntItemType";

      internal const string ItemsWithInvalidReasonStatement = @"select 1 from OrderRow
           left outer join Codelist as CodelistType
                  on CodelistType.CL_ID = @CodelistId
                  and CodelistType.CL_KEY = OrderRow.ORDR_Type
                  and CodelistType.CL_KEY in (select CL_Key from Codelist 
                                        where Codelist.CL_ID = @CodelistId AND Exists (
                                                select 1 from CodelistST 
                                                where CodelistST.CL_ID = Codelist.CL_ID 
                                                      and CodelistST.CL_KEY = Codelist.CL_KEY 
                                                      and CodelistST.ST_ID = @SalesTeamInternalId)
                                        order by 
                                            coalesce(CL_SeqNo,32768) COLLATE NOCASE ASC,
                                            CL_TParam COLLATE NOCASE ASC)
            where
                 OrderRow.ORD_TID = @CompensationInternalId 
                 and OrderRow.ORDR_IntType = @CompensatedEnumValue
                 and OrderRow.ORDR_Type is not null
                 and CodeListType.CL_KEY is null";
   }
}
