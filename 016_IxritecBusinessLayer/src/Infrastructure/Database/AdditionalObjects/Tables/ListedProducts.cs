/*
 * Builds, for one customer and sales team at a time, the product rows in the ListedProducts table,
 * and records in InsertedListedProducts and an in-memory cache the day each pair was last built. A
 * build first clears the pair's rows and the shared temp tables. It then fills ListedProducts from
 * listing hierarchies (node selection, listing and product-group candidates, then single and
 * merged products) or from assortment hierarchies through TemporaryAssortmentProductRow, depending
 * on Configuration.AssortmentMode. A pair is rebuilt only when the cache has no entry for it or
 * the entry's date is not today, unless a temporary typology id forces it. Builds run either on
 * the caller's thread or from a background task that hands each database step to a dispatcher and
 * stops when a newer request cancels it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables
{
   /// <summary>
   /// Every field and method is static, so the tables, the day cache and the cancellation source
   /// are shared by all callers in the process.
   /// </summary>
   internal class ListedProducts
   {
      #region constants
      /// <summary>
      /// Bit mask tested against LR2H_Flags: with value 1, flags 5 give 5 &amp; 1 = 1 and mark the
      /// row new in listing, while flags 4 give 0 and do not.
      /// </summary>
      private const int NewInListingFlagValue = 1;
      /// <summary>
      /// Kept as a bare select; it is the same node selection that
      /// InsertCustomerListingNodeStatement writes into CustomerListingNodeTemp. A listing node
      /// matches the customer through a Cus2Hierarchy row, which only counts on nodes without a
      /// headquarter customer. It also matches when the customer's CST_IDPath in this sales team
      /// starts with the CST_IDPath of the node's headquarter customer. The final coalesce keeps a
      /// node when either route found a row.
      /// </summary>
      internal const string CustomerListingNodeStatement = @"
         select HierarchyNode.HIE_ID as HieId, 
                HierarchyNode.HIN_ID as HinId
           from Hierarchy             
                join HierarchyNode
                  on HierarchyNode.HIE_ID = Hierarchy.HIE_ID
                 and (   HierarchyNode.HIN_VALIDFROM is NULL
                      or date(HierarchyNode.HIN_VALIDFROM) <= date(@currentDateTime)
                     )
                 and (   HierarchyNode.HIN_VALIDTILL is NULL
                      or date(HierarchyNode.HIN_VALIDTILL) >= date(@currentDateTime)
                     )
                left outer join Cus2Hierarchy
                  on HierarchyNode.HIE_ID = Cus2Hierarchy.HIE_ID
                 and HierarchyNode.HIN_ID = Cus2Hierarchy.HIN_ID
                 and (   Cus2Hierarchy.C2H_VALIDFROM is NULL
                      or date(Cus2Hierarchy.C2H_VALIDFROM) <= date(@currentDateTime)
                     )
                 and (   Cus2Hierarchy.C2H_VALIDTILL is NULL
                      or date(Cus2Hierarchy.C2H_VALIDTILL) >= date(@currentDateTime)
                     )
                 and (Cus2Hierarchy.CUS_ID = @customerId)                  
                 and (HierarchyNode.HIN_CustomerHQ is null)
                left outer join CustomerST as CustomerHQST
                  on CustomerHQST.CUS_ID = HierarchyNode.HIN_CustomerHQ    
                 and CustomerHQST.ST_ID = @salesTeamId
                left outer join CustomerST
                  on CustomerST.CUS_ID = @customerId
                 and CustomerST.ST_ID = @salesTeamId
                 and CustomerST.CST_IDPath like CustomerHQST.CST_IDPath || '%'                 
          where Hierarchy.HIE_INTTYPE = @listingIntType 
            and case when @listingSalesTeamDependent = 1
                  then Hierarchy.ST_ID = @salesTeamId
                  else Hierarchy.ST_ID is null
                end
            and coalesce(CustomerST.CUS_ID, Cus2Hierarchy.CUS_ID) is not null ";

      internal const string AssortmentStatemet = @"
              from CustomerST
                   left outer join ProdCat 
                     on @hierarchyIntType is null
                   left outer join Hierarchy as ProductHierarchy
                     on @hierarchyIntType is not null 
                    and ProductHierarchy.HIE_ID = (select FirstHierarchy.HIE_ID
                                                     from Hierarchy as FirstHierarchy
                                                    where FirstHierarchy.HIE_INTTYPE = @hierarchyIntType
                                                      and (   (    FirstHierarchy.HIE_IntType = @brandIntType 
                                                               and FirstHierarchy.ST_ID is null)
                                                           or (    FirstHierarchy.HIE_IntType = @assortmentProductIntType 
                                                               and FirstHierarchy.ST_ID = CustomerST.ST_ID)
                                                          )
                                                    order by FirstHierarchy.HIE_ID limit 1)
                   left outer join HierarchyNode as ProductHierarchyNode
                     on ProductHierarchyNode.HIE_ID = ProductHierarchy.HIE_ID
                    and (   ProductHierarchyNode.HIN_VALIDFROM is NULL
                         or date(ProductHierarchyNode.HIN_VALIDFROM) <= date(@currentDateTime)
                        )
                    and (   ProductHierarchyNode.HIN_VALIDTILL is NULL
                         or date(ProductHierarchyNode.HIN_VALIDTILL) >= date(@currentDateTime)
                        )
                   left outer join Prod2Hierarchy
                     on Prod2Hierarchy.HIE_ID = ProductHierarchyNode.HIE_ID
                    and Prod2Hierarchy.HIN_ID = ProductHierarchyNode.HIN_ID
                    and (   Prod2Hierarchy.P2H_ValidFrom is NULL
                         or date(Prod2Hierarchy.P2H_ValidFrom) <= date(@currentDateTime)
                        )
                    and (   Prod2Hierarchy.P2H_ValidTill is NULL
                         or date(Prod2Hierarchy.P2H_ValidTill) >= date(@currentDateTime)
                        )
                   join Product 
                     on (   Product.PRD_ID = Prod2Hierarchy.PRD_ID                     
                         or Product.PRC_ID = ProdCat.PRC_ID)
                   left outer join AssortmentToCustomer
                     on AssortmentToCustomer.ST_ID = CustomerST.ST_ID
		              and AssortmentToCustomer.CUS_ID = CustomerST.CUS_ID
                    and AssortmentToCustomer.PRC_ID is ProdCat.PRC_ID
                    and AssortmentToCustomer.HIE_ID_Category is Prod2Hierarchy.HIE_ID
                    and AssortmentToCustomer.HIN_ID_Category is Prod2Hierarchy.HIN_ID
                   left outer join AssortmentToCustomerChangeRequest
                     on AssortmentToCustomerChangeRequest.ST_ID = CustomerST.ST_ID
		              and AssortmentToCustomerChangeRequest.CUS_ID = CustomerST.CUS_ID
                    and AssortmentToCustomerChangeRequest.PRC_ID is ProdCat.PRC_ID
                    and AssortmentToCustomerChangeRequest.HIE_ID_Category is Prod2Hierarchy.HIE_ID
                    and AssortmentToCustomerChangeRequest.HIN_ID_Category is Prod2Hierarchy.HIN_ID
                   left outer join TemporaryAssortmentToCustomerChangeRequest
                     on TemporaryAssortmentToCustomerChangeRequest.GuID = @temporaryAnswerId
                    and TemporaryAssortmentToCustomerChangeRequest.PRC_ID is ProdCat.PRC_ID
                    and TemporaryAssortmentToCustomerChangeRequest.HIE_ID_Category is Prod2Hierarchy.HIE_ID
                    and TemporaryAssortmentToCustomerChangeRequest.HIN_ID_Category is Prod2Hierarchy.HIN_ID
                   join Hierarchy as TypologyHierarchy
                     on TypologyHierarchy.HIE_IntType = @typologyIntType
                    and TypologyHierarchy.ST_ID = CustomerST.ST_ID
                    and TypologyHierarchy.HIE_ID = coalesce(TemporaryAssortmentToCustomerChangeRequest.HIE_ID_Typology, 
                                                            AssortmentToCustomerChangeRequest.HIE_ID_Typology, 
                                                            AssortmentToCustomer.HIE_ID_Typology)
                   join HierarchyNode as TypologyHierarchyNode
                     on TypologyHierarchyNode.HIE_ID = TypologyHierarchy.HIE_ID
                    and TypologyHierarchyNode.HIE_ID = CustomerST.HIE_ID_AssortmentBanner
                    and TypologyHierarchyNode.HIN_SuperID = CustomerST.HIN_ID_AssortmentBanner
                    and (   TypologyHierarchyNode.HIN_VALIDFROM is NULL
                         or date(TypologyHierarchyNode.HIN_VALIDFROM) <= date(@currentDateTime)
                        )
                    and (   TypologyHierarchyNode.HIN_VALIDTILL is NULL
                         or date(TypologyHierarchyNode.HIN_VALIDTILL) >= date(@currentDateTime)
                        )
                    and TypologyHierarchyNode.HIN_ID = (case when TemporaryAssortmentToCustomerChangeRequest.HIE_ID_Typology is not null
                                                               then TemporaryAssortmentToCustomerChangeRequest.HIN_ID_Typology_New
                                                             when AssortmentToCustomerChangeRequest.HIE_ID_Typology is not null
                                                               then AssortmentToCustomerChangeRequest.HIN_ID_Typology_New
                                                             else AssortmentToCustomer.HIN_ID_Typology
                                                        end) 
                   join Assortment
                     on Assortment.ST_ID = CustomerST.ST_ID
                    and Coalesce(date(Assortment.ASS_ValidFrom), date(@currentDateTime)) <= date(@currentDateTime) 
                    and Coalesce(date(Assortment.ASS_ValidTill), date(@currentDateTime)) >= date(@currentDateTime)
                   left outer join AssortmentHeader
                     on AssortmentHeader.ASS_ID = Assortment.ASS_ID
                    and AssortmentHeader.ASSH_Status = 'Consolidated'
                   left outer join AssortmentRow 
                     on AssortmentRow.ASS_ID = Assortment.ASS_ID 
                    and AssortmentRow.PRD_ID = Product.PRD_ID
                    and AssortmentRow.HIE_ID_Typology = TypologyHierarchyNode.HIE_ID
                    and AssortmentRow.HIN_ID_Typology = TypologyHierarchyNode.HIN_ID 
                    and AssortmentRow.ASSH_ID = AssortmentHeader.ASSH_ID
                    and (   AssortmentRow.ASSR_ValidFrom is NULL
                         or date(AssortmentRow.ASSR_ValidFrom) <= date(@currentDateTime)
                        )
                    and (   AssortmentRow.ASSR_ValidTill is NULL
                         or date(AssortmentRow.ASSR_ValidTill) >= date(@currentDateTime)
                        )
              where CustomerST.CUS_ID = @customerId
                and CustomerST.ST_ID = @salesTeamId
                and AssortmentRow.ASSR_ID is not null";

      /// <summary>
      /// Persistent marker table, one row per customer and sales team, whose InsertDate records
      /// when that pair's ListedProducts rows were last built. The primary key rejects a second
      /// insert for the same pair, so a rebuild of a pair already in the cache updates the row
      /// instead.
      /// </summary>
      private const string CreateInsertedListedProductsStatement = @"
         CREATE TABLE IF NOT EXISTS ""InsertedListedProducts""
         (
           ""CustomerId""             integer NOT NULL ,
           ""SalesTeamId""            integer NOT NULL ,
           ""InsertDate""             datetime NOT NULL ,
            PRIMARY KEY (""CustomerId"", ""SalesTeamId"")
         );";

      /// <summary>
      /// Per-connection temp work table for a listing build. InsertListedProducts1 and 2 append
      /// candidate rows here, possibly several per product, and InsertListedProducts3 and 4 reduce
      /// them into ListedProducts. Listed and Restricted only exist here and drive that reduction.
      /// </summary>
      private const string CreateListedProductsTempStatement = @"
         CREATE TEMP TABLE IF NOT EXISTS ""ListedProductsTemp""
         (
           ""ProductId""              integer NOT NULL ,           
           ""RecommendedPrice""       numeric(14,4) NULL ,
           ""Seqno""                  integer NULL ,
           ""RecommendedPriceMin""    numeric(14,4) NULL ,
           ""RecommendedPriceMax""    numeric(14,4) NULL ,
           ""NReserved""              numeric(14,4) NULL ,
           ""LReserved""              integer NULL ,
           ""TReserved""              varchar(128) NULL ,
           ""NReserved2""             numeric(14,4) NULL ,
           ""LReserved2""             integer NULL ,
           ""TReserved2""             varchar(128) NULL ,
           ""ValidFrom""              datetime NULL ,
           ""ValidTill""              datetime NULL ,
           ""MustList""               bit NULL ,
           ""Note""                   text NULL ,
           ""NewInListing""           bit NULL ,
           ""Listed""                 bit NULL ,
           ""Restricted""             bit NULL 
         );";

      /// <summary>
      /// Serves the correlated count(*) per ProductId in InsertListedProducts3Statement and
      /// InsertListedProducts4Statement, which runs once for every temp row.
      /// </summary>
      private const string CreateIndexListedProductsTempStatement = @"
         CREATE INDEX IF NOT EXISTS IndexListedProductsTempProduct
           on ListedProductsTemp(ProductId);";

      /// <summary>
      /// Temp table of the listing hierarchy nodes that apply to the customer and sales team being
      /// built. Both candidate inserts join against it, and the primary key holds each node once.
      /// </summary>
      private const string CreateCustomerListingNodeTempStatement = @"
         CREATE TEMP TABLE IF NOT EXISTS ""CustomerListingNodeTemp""
         (
           ""HieId""                  integer NOT NULL ,           
           ""HinId""                  integer NOT NULL ,
           PRIMARY KEY (""HieId"",""HinId"")
         );";

      private const string InsertCustomerListingNodeStatement = @"
         insert into CustomerListingNodeTemp(
            HieId,
            HinId
         ) 
         select HierarchyNode.HIE_ID as HieId, 
                HierarchyNode.HIN_ID as HinId
           from Hierarchy             
                join HierarchyNode
                  on HierarchyNode.HIE_ID = Hierarchy.HIE_ID
                 and (   HierarchyNode.HIN_VALIDFROM is NULL
                      or date(HierarchyNode.HIN_VALIDFROM) <= date(@currentDateTime)
                     )
                 and (   HierarchyNode.HIN_VALIDTILL is NULL
                      or date(HierarchyNode.HIN_VALIDTILL) >= date(@currentDateTime)
                     )
                left outer join Cus2Hierarchy
                  on HierarchyNode.HIE_ID = Cus2Hierarchy.HIE_ID
                 and HierarchyNode.HIN_ID = Cus2Hierarchy.HIN_ID
                 and (   Cus2Hierarchy.C2H_VALIDFROM is NULL
                      or date(Cus2Hierarchy.C2H_VALIDFROM) <= date(@currentDateTime)
                     )
                 and (   Cus2Hierarchy.C2H_VALIDTILL is NULL
                      or date(Cus2Hierarchy.C2H_VALIDTILL) >= date(@currentDateTime)
                     )
                 and (Cus2Hierarchy.CUS_ID = @customerId)                  
                 and (HierarchyNode.HIN_CustomerHQ is null)
                left outer join CustomerST as CustomerHQST
                  on CustomerHQST.CUS_ID = HierarchyNode.HIN_CustomerHQ    
                 and CustomerHQST.ST_ID = @salesTeamId
                left outer join CustomerST
                  on CustomerST.CUS_ID = @customerId
                 and CustomerST.ST_ID = @salesTeamId
                 and CustomerST.CST_IDPath like CustomerHQST.CST_IDPath || '%'                 
          where Hierarchy.HIE_INTTYPE = @listingIntType 
            and case when @listingSalesTeamDependent = 1
                  then Hierarchy.ST_ID = @salesTeamId
                  else Hierarchy.ST_ID is null
                end
            and coalesce(CustomerST.CUS_ID, Cus2Hierarchy.CUS_ID) is not null ";

      /// <summary>
      /// Copies every listing row valid today on a selected node into ListedProductsTemp. In SQLite
      /// &amp; binds tighter than &gt;, so NewInListing is (LR2H_Flags &amp; flag) &gt; 0; null
      /// flags give null. Restricted is 1 exactly when LR2H_LISTED is null, and such a row later
      /// keeps the product out of ListedProducts.
      /// </summary>
      private const string InsertListedProducts1Statement = @"
         insert into ListedProductsTemp(
            ProductId,
            RecommendedPrice,
            Seqno,
            RecommendedPriceMin,
            RecommendedPriceMax,
            NReserved,
            LReserved,
            TReserved,
            NReserved2,
            LReserved2,
            TReserved2,
            ValidFrom,
            ValidTill,
            MustList,
            Note,
            NewInListing,
            Listed,
            Restricted)                 
                      select ListingRow2Hierarchy.PRD_ID as ProductId,
                             ListingRow2Hierarchy.LR2H_RRPRICE as RecommendedPrice,
                             ListingRow2Hierarchy.LR2H_SEQNO as Seqno,
                             ListingRow2Hierarchy.LR2H_MINRRPRICE as RecommendedPriceMin,
                             ListingRow2Hierarchy.LR2H_MAXRRPRICE as RecommendedPriceMax,
                             ListingRow2Hierarchy.LR2H_NRESERVED as NReserved,
                             ListingRow2Hierarchy.LR2H_LRESERVED as LReserved,
                             ListingRow2Hierarchy.LR2H_TRESERVED as TReserved,
                             ListingRow2Hierarchy.LR2H_NRESERVED2 as NReserved2,
                             ListingRow2Hierarchy.LR2H_LRESERVED2 as LReserved2,
                             ListingRow2Hierarchy.LR2H_TRESERVED2 as TReserved2,
                             ListingRow2Hierarchy.LR2H_VALIDFROM as ValidFrom,
                             ListingRow2Hierarchy.LR2H_VALIDTILL as ValidTill,
                             ListingRow2Hierarchy.LR2H_MUSTLIST as MustList,
                             ListingRow2Hierarchy.LR2H_Note as Note,
                             ListingRow2Hierarchy.LR2H_Flags & @newInListingFlag > 0 as NewInListing,
                             ListingRow2Hierarchy.LR2H_LISTED as Listed,
                             case when(ListingRow2Hierarchy.LR2H_LISTED is null)
                               then 1
                               else 0
                             end as Restricted
                        from ListingRow2Hierarchy
                           join CustomerListingNodeTemp
                             on     CustomerListingNodeTemp.HieId = ListingRow2Hierarchy.HIE_ID
                                and CustomerListingNodeTemp.HinId = ListingRow2Hierarchy.HIN_ID
                       where (   ListingRow2Hierarchy.LR2H_VALIDFROM is NULL
                              or date(ListingRow2Hierarchy.LR2H_VALIDFROM) <= date(@currentDateTime)
                             )
                         and (   ListingRow2Hierarchy.LR2H_VALIDTILL is NULL
                              or date(ListingRow2Hierarchy.LR2H_VALIDTILL) >= date(@currentDateTime)
                             )";

      /// <summary>
      /// Adds one row for each product of each product group attached to a selected node and valid
      /// today. Group rows carry no prices, sequence number or note and never count as new in
      /// listing. Listed and the same null-to-Restricted rule apply as for listing rows. A product
      /// reached through both a listing row and a group ends up with several rows, which
      /// InsertListedProducts4Statement merges.
      /// </summary>
      private const string InsertListedProducts2Statement = @"
         insert into ListedProductsTemp(
            ProductId,
            RecommendedPrice,
            Seqno,
            RecommendedPriceMin,
            RecommendedPriceMax,
            NReserved,
            LReserved,
            TReserved,
            NReserved2,
            LReserved2,
            TReserved2,
            ValidFrom,
            ValidTill,
            MustList,
            Note,
            NewInListing,
            Listed,
            Restricted)                        
                      select ProdGroup.PRD_ID as ProductId,
                             null as RecommendedPrice,
                             null as Seqno,
                             null as RecommendedPriceMin,
                             null as RecommendedPriceMax,
                             ProdGroup2Hierarchy.PG2H_NRESERVED as NReserved,
                             ProdGroup2Hierarchy.PG2H_LRESERVED as LReserved,
                             ProdGroup2Hierarchy.PG2H_TRESERVED as TReserved,
                             ProdGroup2Hierarchy.PG2H_NRESERVED2 as NReserved2,
                             ProdGroup2Hierarchy.PG2H_LRESERVED2 as LReserved2,
                             ProdGroup2Hierarchy.PG2H_TRESERVED2 as TReserved2,
                             ProdGroup2Hierarchy.PG2H_VALIDFROM as ValidFrom,
                             ProdGroup2Hierarchy.PG2H_VALIDTILL as ValidTill,
                             ProdGroup2Hierarchy.PG2H_MUSTLIST as MustList,
                             null as Note,
                             0 as NewInListing,
                             ProdGroup2Hierarchy.PG2H_LISTED as Listed,
                             case when(ProdGroup2Hierarchy.PG2H_LISTED is null)
                               then 1
                               else 0
                             end as Restricted
                        from ProdGroup2Hierarchy         
                           join ProdGroup
                             on    ProdGroup.GRP_ID = ProdGroup2Hierarchy.GRP_ID
                           join CustomerListingNodeTemp
                             on     CustomerListingNodeTemp.HieId = ProdGroup2Hierarchy.HIE_ID
                                and CustomerListingNodeTemp.HinId = ProdGroup2Hierarchy.HIN_ID
                       where (   ProdGroup2Hierarchy.PG2H_ValidFrom is NULL
                              or date(ProdGroup2Hierarchy.PG2H_ValidFrom) <= date(@currentDateTime) 
                             )                                   
                         and (   ProdGroup2Hierarchy.PG2H_ValidTill is NULL
                              or date(ProdGroup2Hierarchy.PG2H_ValidTill) >= date(@currentDateTime)
                             )";

      /// <summary>
      /// Copies products that occur exactly once in ListedProductsTemp into ListedProducts for the
      /// given pair, keeping only rows with Listed = 1 and Restricted = 0. A product whose single
      /// row has Listed 0 or null gets no row at all. Listed and Restricted are selected in the
      /// inner query only for this filter and are not inserted.
      /// </summary>
      private const string InsertListedProducts3Statement = @"
         insert into ListedProducts(
            CustomerId,
            ProductId,
            SalesTeamId,
            RecommendedPrice,
            Seqno,
            RecommendedPriceMin,
            RecommendedPriceMax,
            NReserved,
            LReserved,
            TReserved,
            NReserved2,
            LReserved2,
            TReserved2,
            ValidFrom,
            ValidTill,
            MustList,
            Note,
            NewInListing)
         select CustomerId, 
                ProductId, 
                SalesTeamId,
                RecommendedPrice, 
                Seqno, 
                RecommendedPriceMin, 
                RecommendedPriceMax, 
                NReserved,
                LReserved, 
                TReserved, 
                NReserved2, 
                LReserved2, 
                TReserved2, 
                ValidFrom, 
                ValidTill, 
                MustList, 
                Note,
                NewInListing
         from(select @customerId as CustomerId,
                     ProductId,
                     @salesTeamId as SalesTeamId,
                     RecommendedPrice as RecommendedPrice,
                     Seqno as Seqno,
                     RecommendedPriceMin as RecommendedPriceMin,
                     RecommendedPriceMax as RecommendedPriceMax,
                     NReserved as NReserved,
                     LReserved as LReserved,
                     TReserved as TReserved,
                     NReserved2 as NReserved2,
                     LReserved2 as LReserved2,
                     TReserved2 as TReserved2,
                     ValidFrom as ValidFrom,
                     ValidTill as ValidTill,
                     MustList as MustList,
                     Note as Note,
                     NewInListing as NewInListing,
                     Listed as Listed,
                     Restricted as Restricted 
                 from ListedProductsTemp
                where (select count(*) 
                         from ListedProductsTemp as ListedProductsTemp2
                        where ListedProductsTemp2.ProductId = ListedProductsTemp.ProductId) = 1
              )
         where Listed = 1
           and Restricted = 0;";

      /// <summary>
      /// Merges products that occur more than once. Prices, sequence number, ValidFrom, note and
      /// reserved fields take the minimum; RecommendedPriceMax, ValidTill, MustList, NewInListing,
      /// Listed and Restricted take the maximum. Example: rows (Listed 1, Restricted 0) and (Listed
      /// 0, Restricted 0) give 1 and 0, so the product is inserted. A third row with Listed null
      /// adds Restricted 1 and drops it. SQLite's min and max skip nulls, so a group row's null
      /// price does not hide a listing row's price.
      /// </summary>
      private const string InsertListedProducts4Statement = @"
         insert into ListedProducts(
            CustomerId,
            ProductId,
            SalesTeamId,
            RecommendedPrice,
            Seqno,
            RecommendedPriceMin,
            RecommendedPriceMax,
            NReserved,
            LReserved,
            TReserved,
            NReserved2,
            LReserved2,
            TReserved2,
            ValidFrom,
            ValidTill,
            MustList,
            Note,
            NewInListing)
         select CustomerId, 
                ProductId, 
                SalesTeamId,
                RecommendedPrice, 
                Seqno, 
                RecommendedPriceMin, 
                RecommendedPriceMax, 
                NReserved,
                LReserved, 
                TReserved, 
                NReserved2, 
                LReserved2, 
                TReserved2, 
                ValidFrom, 
                ValidTill, 
                MustList, 
                Note,
                NewInListing
         from(select @customerId as CustomerId,
                     ProductId,
                     @salesTeamId as SalesTeamId,
                     min(RecommendedPrice) as RecommendedPrice,
                     min(Seqno) as Seqno,
                     min(RecommendedPriceMin) as RecommendedPriceMin,
                     max(RecommendedPriceMax) as RecommendedPriceMax,
                     min(NReserved) as NReserved,
                     min(LReserved) as LReserved,
                     min(TReserved) as TReserved,
                     min(NReserved2) as NReserved2,
                     min(LReserved2) as LReserved2,
                     min(TReserved2) as TReserved2,
                     min(ValidFrom) as ValidFrom,
                     max(ValidTill) as ValidTill,
                     max(MustList) as MustList,
                     min(Note) as Note,
                     max(NewInListing) as NewInListing,
                     max(Listed) as Listed,
                     max(Restricted) as Restricted 
                 from ListedProductsTemp
                where (select count(*) 
                         from ListedProductsTemp as ListedProductsTemp2
                        where ListedProductsTemp2.ProductId = ListedProductsTemp.ProductId) > 1                               
                   group by ProductId
              )
         where Listed = 1
           and Restricted = 0;";

      /// <summary>
      /// Second half of an assortment build: copies the pair's TemporaryAssortmentProductRow rows
      /// into ListedProducts, with IsNew becoming NewInListing, so it must run after
      /// InsertTemporaryAssortmentProductRowsStatement. Prices, validity and reserved columns are
      /// not part of the insert list.
      /// </summary>
      private const string InsertAssortmentProductsStatement = @"
         insert into ListedProducts(
            CustomerId,
            ProductId,
            SalesTeamId,
            NewInListing)
         select TemporaryAssortmentProductRow.CustomerId,
                TemporaryAssortmentProductRow.ProductId,
                TemporaryAssortmentProductRow.SalesTeamId,
                TemporaryAssortmentProductRow.IsNew
           from TemporaryAssortmentProductRow
          where TemporaryAssortmentProductRow.CustomerId = @customerId
            and TemporaryAssortmentProductRow.SalesTeamId = @salesTeamId";

      private const string InsertTemporaryAssortmentProductRowsStatement = @"
         insert into TemporaryAssortmentProductRow(
            CustomerId,
            ProductId,
            SalesTeamId,
            NReserved,
            LReserved,
            TReserved,
            NReserved2,
            LReserved2,
            TReserved2,
            Codelist1,
            Codelist2,
            Codelist3,
            Codelist4,
            Codelist5,
            Codelist6,
            AssortmentStatus,
            IsNew)
              select @customerId,
                     Product.PRD_ID,
                     @salesTeamId, 
                     min(AssortmentRow.ASSR_NReserved) as NReserved,
                     min(AssortmentRow.ASSR_LReserved) as LReserved,
                     min(AssortmentRow.ASSR_TReserved) as TReserved,
                     min(AssortmentRow.ASSR_NReserved2) as NReserved2,
                     min(AssortmentRow.ASSR_LReserved2) as LReserved2,
                     min(AssortmentRow.ASSR_TReserved2) as TReserved2,
                     min(AssortmentRow.ASSR_CL1) as Codelist1,
                     min(AssortmentRow.ASSR_CL2) as Codelist2,
                     min(AssortmentRow.ASSR_CL3) as Codelist3,
                     min(AssortmentRow.ASSR_CL4) as Codelist4,
                     min(AssortmentRow.ASSR_CL5) as Codelist5,
                     min(AssortmentRow.ASSR_CL6) as Codelist6,
                     min(AssortmentRow.ASSR_AssortmentStatus),
                     (case when (not exists (select 1
                                   from AssortmentRow as AssortmentRowOld 
                                  where AssortmentRowOld.ASS_ID = AssortmentRow.ASS_ID 
                                    and AssortmentRowOld.ASSH_ID = AssortmentRow.ASSH_ID
                                    and AssortmentRowOld.PRD_ID = AssortmentRow.PRD_ID
                                    and AssortmentRowOld.HIE_ID_Typology = AssortmentToCustomer.HIE_ID_Typology
                                    and AssortmentRowOld.HIN_ID_Typology = AssortmentToCustomer.HIN_ID_Typology)
                                 )
                             then 1
                           else null
                     end)
           
              from CustomerST
                   left outer join ProdCat 
                     on @hierarchyIntType is null
                   left outer join Hierarchy as ProductHierarchy
                     on @hierarchyIntType is not null 
                    and ProductHierarchy.HIE_ID = (select FirstHierarchy.HIE_ID
                                                     from Hierarchy as FirstHierarchy
                                                    where FirstHierarchy.HIE_INTTYPE = @hierarchyIntType
                                                      and (   (    FirstHierarchy.HIE_IntType = @brandIntType 
                                                               and FirstHierarchy.ST_ID is null)
                                                           or (    FirstHierarchy.HIE_IntType = @assortmentProductIntType 
                                                               and FirstHierarchy.ST_ID = CustomerST.ST_ID)
                                                          )
                                                    order by FirstHierarchy.HIE_ID limit 1)
                   left outer join HierarchyNode as ProductHierarchyNode
                     on ProductHierarchyNode.HIE_ID = ProductHierarchy.HIE_ID
                    and (   ProductHierarchyNode.HIN_VALIDFROM is NULL
                         or date(ProductHierarchyNode.HIN_VALIDFROM) <= date(@currentDateTime)
                        )
                    and (   ProductHierarchyNode.HIN_VALIDTILL is NULL
                         or date(ProductHierarchyNode.HIN_VALIDTILL) >= date(@currentDateTime)
                        )
                   left outer join Prod2Hierarchy
                     on Prod2Hierarchy.HIE_ID = ProductHierarchyNode.HIE_ID
                    and Prod2Hierarchy.HIN_ID = ProductHierarchyNode.HIN_ID
                    and (   Prod2Hierarchy.P2H_ValidFrom is NULL
                         or date(Prod2Hierarchy.P2H_ValidFrom) <= date(@currentDateTime)
                        )
                    and (   Prod2Hierarchy.P2H_ValidTill is NULL
                         or date(Prod2Hierarchy.P2H_ValidTill) >= date(@currentDateTime)
                        )
                   join Product 
                     on (   Product.PRD_ID = Prod2Hierarchy.PRD_ID                     
                         or Product.PRC_ID = ProdCat.PRC_ID)
                   left outer join AssortmentToCustomer
                     on AssortmentToCustomer.ST_ID = CustomerST.ST_ID
		              and AssortmentToCustomer.CUS_ID = CustomerST.CUS_ID
                    and AssortmentToCustomer.PRC_ID is ProdCat.PRC_ID
                    and AssortmentToCustomer.HIE_ID_Category is Prod2Hierarchy.HIE_ID
                    and AssortmentToCustomer.HIN_ID_Category is Prod2Hierarchy.HIN_ID
                   left outer join AssortmentToCustomerChangeRequest
                     on AssortmentToCustomerChangeRequest.ST_ID = CustomerST.ST_ID
		              and AssortmentToCustomerChangeRequest.CUS_ID = CustomerST.CUS_ID
                    and AssortmentToCustomerChangeRequest.PRC_ID is ProdCat.PRC_ID
                    and AssortmentToCustomerChangeRequest.HIE_ID_Category is Prod2Hierarchy.HIE_ID
                    and AssortmentToCustomerChangeRequest.HIN_ID_Category is Prod2Hierarchy.HIN_ID
                   left outer join TemporaryAssortmentToCustomerChangeRequest
                     on TemporaryAssortmentToCustomerChangeRequest.GuID = @temporaryAnswerId
                    and TemporaryAssortmentToCustomerChangeRequest.PRC_ID is ProdCat.PRC_ID
                    and TemporaryAssortmentToCustomerChangeRequest.HIE_ID_Category is Prod2Hierarchy.HIE_ID
                    and TemporaryAssortmentToCustomerChangeRequest.HIN_ID_Category is Prod2Hierarchy.HIN_ID
                   join Hierarchy as TypologyHierarchy
                     on TypologyHierarchy.HIE_IntType = @typologyIntType
                    and TypologyHierarchy.ST_ID = CustomerST.ST_ID
                    and TypologyHierarchy.HIE_ID = coalesce(TemporaryAssortmentToCustomerChangeRequest.HIE_ID_Typology, 
                                                            AssortmentToCustomerChangeRequest.HIE_ID_Typology, 
                                                            AssortmentToCustomer.HIE_ID_Typology)
                   join HierarchyNode as TypologyHierarchyNode
                     on TypologyHierarchyNode.HIE_ID = TypologyHierarchy.HIE_ID
                    and TypologyHierarchyNode.HIE_ID = CustomerST.HIE_ID_AssortmentBanner
                    and TypologyHierarchyNode.HIN_SuperID = CustomerST.HIN_ID_AssortmentBanner
                    and (   TypologyHierarchyNode.HIN_VALIDFROM is NULL
                         or date(TypologyHierarchyNode.HIN_VALIDFROM) <= date(@currentDateTime)
                        )
                    and (   TypologyHierarchyNode.HIN_VALIDTILL is NULL
                         or date(TypologyHierarchyNode.HIN_VALIDTILL) >= date(@currentDateTime)
                        )
                    and TypologyHierarchyNode.HIN_ID = (case when TemporaryAssortmentToCustomerChangeRequest.HIE_ID_Typology is not null
                                                               then TemporaryAssortmentToCustomerChangeRequest.HIN_ID_Typology_New
                                                             when AssortmentToCustomerChangeRequest.HIE_ID_Typology is not null
                                                               then AssortmentToCustomerChangeRequest.HIN_ID_Typology_New
                                                             else AssortmentToCustomer.HIN_ID_Typology
                                                        end) 
                   join Assortment
                     on Assortment.ST_ID = CustomerST.ST_ID
                    and Coalesce(date(Assortment.ASS_ValidFrom), date(@currentDateTime)) <= date(@currentDateTime) 
                    and Coalesce(date(Assortment.ASS_ValidTill), date(@currentDateTime)) >= date(@currentDateTime)
                   left outer join AssortmentHeader
                     on AssortmentHeader.ASS_ID = Assortment.ASS_ID
                    and AssortmentHeader.ASSH_Status = 'Consolidated'
                   left outer join AssortmentRow 
                     on AssortmentRow.ASS_ID = Assortment.ASS_ID 
                    and AssortmentRow.PRD_ID = Product.PRD_ID
                    and AssortmentRow.HIE_ID_Typology = TypologyHierarchyNode.HIE_ID
                    and AssortmentRow.HIN_ID_Typology = TypologyHierarchyNode.HIN_ID 
                    and AssortmentRow.ASSH_ID = AssortmentHeader.ASSH_ID
                    and (   AssortmentRow.ASSR_ValidFrom is NULL
                         or date(AssortmentRow.ASSR_ValidFrom) <= date(@currentDateTime)
                        )
                    and (   AssortmentRow.ASSR_ValidTill is NULL
                         or date(AssortmentRow.ASSR_ValidTill) >= date(@currentDateTime)
                        )
              where CustomerST.CUS_ID = @customerId
                and CustomerST.ST_ID = @salesTeamId
                and AssortmentRow.ASSR_ID is not null 
           group by Product.PRD_ID";

      /// <summary>
      /// Returns 1 when the main database lists the table, letting the clear methods skip tables
      /// not created yet. Temp tables are not listed in sqlite_master, so this probe is not used
      /// for them.
      /// </summary>
      private const string CheckIfTableInsertedListedProductsExistsStatement = @"
         SELECT 1 
         FROM sqlite_master 
         WHERE type='table' 
           AND name='InsertedListedProducts' ";

      private const string CheckIfTableListedProductsExistsStatement = @"
         SELECT 1 
         FROM sqlite_master 
         WHERE type='table' 
           AND name='ListedProducts' ";

      private const string CheckIfTableTemporaryAssortmentProductRowExistsStatement = @"
         SELECT 1 
         FROM sqlite_master 
         WHERE type='table' 
           AND name='TemporaryAssortmentProductRow' ";

      /// <summary>
      /// Used only by DropListedProductsTables, before it empties the remaining tables.
      /// </summary>
      private const string DropInsertedListedProductsStatement = @"
         drop table if exists InsertedListedProducts";

      /// <summary>
      /// Source of the in-memory cache: one row per customer and sales team with the time of its
      /// last build.
      /// </summary>
      private const string GetAllInsertedListedProductsStatement = @"
         select InsertedListedProducts.InsertDate,
                InsertedListedProducts.CustomerId,
                InsertedListedProducts.SalesTeamId
           from InsertedListedProducts";

      private const string InsertInsertedDateListedProductsStatement = @"
         insert into InsertedListedProducts (
            CustomerId,
            SalesTeamId,
            InsertDate)
         values (
            @customerId,
            @salesTeamId,
            @currentDateTime)";

      /// <summary>
      /// Runs when the cache already holds the pair, which, with cache and table kept in step,
      /// means the marker row exists.
      /// </summary>
      private const string UpdateInsertedDateListedProductsStatement = @"
         update InsertedListedProducts set
            InsertDate = date(@currentDateTime,'localtime')
         where CustomerId = @customerId
           and SalesTeamId = @salesTeamId";

      /// <summary>
      /// Removes one pair's marker so that its next ordinary build request recalculates; used after
      /// a build made with a temporary typology id.
      /// </summary>
      private const string DeleteInsertedListedProductsStatement = @"
         delete from InsertedListedProducts
         where CustomerId = @customerId
           and SalesTeamId = @salesTeamId";

      /// <summary>
      /// Together with DeleteTemporaryAssortmentProductRow, removes everything an earlier build
      /// wrote for the pair, whichever mode wrote it.
      /// </summary>
      private const string DeleteListedProductsStatement = @"
         delete from ListedProducts
         where CustomerId = @customerId
           and SalesTeamId = @salesTeamId";

      private const string DeleteTemporaryAssortmentProductRow = @"
         delete from TemporaryAssortmentProductRow
         where CustomerId = @customerId
           and SalesTeamId = @salesTeamId";

      private const string DeleteAllInsertedListedProductsStatement = @"
         delete from InsertedListedProducts";

      private const string DeleteAllListedProductsStatement = @"
         delete from ListedProducts";

      private const string DeleteAllTemporaryAssortmentProductRowStatement = @"
         delete from TemporaryAssortmentProductRow";

      /// <summary>
      /// The two temp tables are emptied whole, not per pair, because they only hold the build in
      /// progress.
      /// </summary>
      private const string DeleteAllListedProductsTempStatement = @"
         delete from ListedProductsTemp";

      private const string DeleteCustomerListingNodeTempStatement = @"
         delete from CustomerListingNodeTemp";

      /// <summary>
      /// Stale means stamped on a local date before today's local date; markers stamped earlier
      /// today are kept.
      /// </summary>
      private const string DeleteAllOldInsertedListedProductsStatement = @"
         delete from InsertedListedProducts
          where date(InsertDate,'localtime') < date(@currentDateTime,'localtime') ";

      /// <summary>
      /// Rows are picked by the customer and sales team of stale entries in InsertedListedProducts
      /// (the next statement picks them by CustomerId alone). For that reason this statement, and
      /// the next one, must run before DeleteAllOldInsertedListedProductsStatement removes those
      /// entries.
      /// </summary>
      private const string DeleteAllOldListedProductsStatement = @"
         delete from ListedProducts
          where (CustomerId, SalesTeamId) in (select InsertedListedProducts.CustomerId, InsertedListedProducts.SalesTeamId
                                 from InsertedListedProducts
                                where date(InsertedListedProducts.InsertDate,'localtime') < date(@currentDateTime,'localtime'))";

      private const string DeleteAllOldTemporaryAssortmentProductRowStatement = @"
         delete from TemporaryAssortmentProductRow
          where CustomerId in (select InsertedListedProducts.CustomerId
                                 from InsertedListedProducts
                                where date(InsertedListedProducts.InsertDate,'localtime') < date(@currentDateTime,'localtime'))";

      /// <summary>
      /// Lists every sales team the customer belongs to; the all-sales-teams methods build one
      /// listing for each row returned.
      /// </summary>
      private const string CustomerStStatement = @"
         select CustomerST.ST_ID as SalesTeamId
           from CustomerST
          where CustomerST.CUS_ID = @customerId";
      #endregion

      /// <summary>
      /// Dictionary key for the day cache, made of a customer id and a sales team id. As a struct
      /// with no Equals override, two keys are equal when both ids match.
      /// </summary>
      internal struct ListedPrimaryKey
      {
         /// <summary>
         /// Chaining to this() zero-fills the struct first, which lets the constructor assign the
         /// auto-properties through their setters.
         /// </summary>
         internal ListedPrimaryKey(int customerInternalId, int salesTeamInternalId)
            : this()
         {
            CustomerInternalId = customerInternalId;
            SalesTeamInternalId = salesTeamInternalId;
         }

         internal int CustomerInternalId { get; private set; }
         internal int SalesTeamInternalId { get; private set; }
      }

      #region private static fields
      /// <summary>
      /// Day of the last build per pair, loaded from InsertedListedProducts on the first access to
      /// Value. Clear and create methods replace the Lazy rather than the dictionary, so the next
      /// access reloads from the table. InsertedDateListedProducts adds or updates an entry
      /// together with its row, and DeleteInsertedListedProducts removes both. On the background
      /// path the cache is only read or written inside dispatched actions.
      /// </summary>
      private static Lazy<Dictionary<ListedPrimaryKey, DateTime>> _listingCache =
         new Lazy<Dictionary<ListedPrimaryKey, DateTime>>(SetListingCache);

      /// <summary>
      /// Source of the current background run. Each build entry point cancels it before its own
      /// work, and the task entry point does so only when it is allowed to run, so a newer request
      /// stops the dispatched steps of an older run.
      /// </summary>
      private static CancellationTokenSource _cancellationTokenSource;

      /// <summary>
      /// When false, InsertListedProductsAllSalesTeamsThroughTask does nothing at all; the
      /// synchronous entry points do not look at it.
      /// </summary>
      internal static bool AllowedThroughTask = true;
      #endregion

      #region private static methods
      /// <summary>
      /// Reads the customer's sales teams on the calling thread, then builds each team's listing on
      /// a thread-pool task that hands every database step to the dispatcher. Returns without
      /// waiting, and the task's outcome is not observed here.
      /// </summary>
      internal static void InsertListedProductsAllSalesTeamsThroughTask(int customerInternalId)
      {
         if (AllowedThroughTask)
         {
            // Filled before the task starts, so the sales-team query runs on the calling thread.
            var salesTeamId = new List<int>();

            using (var reader = DatabaseContext.Current.Database.ExecuteQuery(
                  CustomerStStatement,
                  true,
                  new DbIntParameter("customerId", customerInternalId)))
            {
               // A null sales team id is read as 0.
               foreach (var readerData in reader)
                  salesTeamId.Add(readerData.GetIntValue("SalesTeamId").GetValueOrDefault());
            }

            // Cancelling the older run makes its remaining dispatched steps return without
            // touching the database.
            if (_cancellationTokenSource != null)
            {
               _cancellationTokenSource.Cancel();
            }
            _cancellationTokenSource = new CancellationTokenSource();
            // The task and its steps use this local copy, so a later call that replaces the static
            // field does not make this run check the newer, uncancelled source.
            var cancellationTokenSource = _cancellationTokenSource;
            // Passing the token also keeps the task from starting at all if it is cancelled before
            // the thread pool picks it up.
            Task.Run(() =>
            {
               foreach (var stInternalId in salesTeamId)
                  InsertListedProductsForSt(customerInternalId, stInternalId, BusinessLayerStateInternal.Instance.Dispatcher,
                     cancellationTokenSource);
            }, cancellationTokenSource.Token);
         }
      }

      /// <summary>
      /// Synchronous variant: cancels any background run first so that its remaining dispatched
      /// steps are skipped, then builds each sales team in turn on the caller's thread.
      /// </summary>
      internal static void InsertListedProductsAllSalesTeams(int customerInternalId)
      {
         if (_cancellationTokenSource != null)
         {
            _cancellationTokenSource.Cancel();
         }
         var salesTeamId = new List<int>();

         using (var reader = DatabaseContext.Current.Database.ExecuteQuery(
               CustomerStStatement,
               true,
               new DbIntParameter("customerId", customerInternalId)))
         {
            foreach (var readerData in reader)
               salesTeamId.Add(readerData.GetIntValue("SalesTeamId").GetValueOrDefault());
         }

         // Each call cancels the source again, which has no further effect once it is cancelled.
         foreach (var stInternalId in salesTeamId)
            InsertListedProducts(customerInternalId, stInternalId);
      }

      /// <summary>
      /// Builds one pair on the caller's thread with no dispatcher and no cancellation source. The
      /// pair is skipped when it was already built today.
      /// </summary>
      internal static void InsertListedProducts(int customerInternalId, int salesTeamInternalId)
      {
         // Stops a running background build so that its remaining dispatched steps are skipped
         // instead of running alongside this one.
         _cancellationTokenSource?.Cancel();

         InsertListedProductsForSt(customerInternalId, salesTeamInternalId, null, null);
      }

      /// <summary>
      /// With a temporary id, forces a rebuild of one pair even if it was built today, using the
      /// typology of the temporary change request with that id. The marker is then removed, so the
      /// next ordinary request rebuilds. With a null id it behaves like InsertListedProducts.
      /// </summary>
      internal static void InsertListedProductsForMonitorings(int customerInternalId, int salesTeamInternalId,
            Guid? typologyChangedWithTemporaryId)
      {
         _cancellationTokenSource?.Cancel();

         InsertListedProductsForSt(customerInternalId, salesTeamInternalId, null, null, typologyChangedWithTemporaryId);
      }

      /// <summary>
      /// Core build for one pair. Without a dispatcher every step runs on the calling thread. With
      /// one, each step goes to dispatcher.Dispatch and first checks cancellationTokenSource, which
      /// must then be non-null. Values set inside dispatched actions, recalculateListing and mode,
      /// are read right after Dispatch returns.
      /// </summary>
      private static void InsertListedProductsForSt(int customerInternalId, int salesTeamInternalId,
            IDispatcher dispatcher, CancellationTokenSource cancellationTokenSource, Guid? typologyChangedWithTemporaryId = null)
      {
         var recalculateListing = false;
         // The same key serves the cache lookup, the deletes, the inserts and the marker.
         var listedPrimaryKey = new ListedPrimaryKey(customerInternalId, salesTeamInternalId);

         // Rebuild when the pair has no cache entry or its entry's date is not today. Example: an
         // entry stamped on the previous day fails the date comparison and triggers a rebuild,
         // while one stamped earlier today does not.
         if (dispatcher == null)
            recalculateListing = !_listingCache.Value.ContainsKey(listedPrimaryKey)
               || _listingCache.Value[listedPrimaryKey].Date != CurrentDateTime.Instance.Get().Date;
         else
            dispatcher.Dispatch(() =>
               recalculateListing = !_listingCache.Value.ContainsKey(listedPrimaryKey)
                  || _listingCache.Value[listedPrimaryKey].Date != CurrentDateTime.Instance.Get().Date);

         // A temporary typology id forces the rebuild even when the pair is current.
         if (recalculateListing || typologyChangedWithTemporaryId.HasValue)
         {
            if (dispatcher == null)
            {
               // Deleting first is required: the insert steps append to shared temp tables and to
               // ListedProducts, so rows left from another pair or an earlier build would be mixed
               // in.
               DeleteListedProducts(listedPrimaryKey);

               // The mode is read on every rebuild, so a configuration change takes effect the
               // next time a pair is rebuilt.
               var mode = Configuration.AssortmentMode;
               switch (mode)
               {
                  case AssortmentMode.Listings :
                  {
                     // Order matters: nodes first, then both candidate inserts, then the
                     // single-row and merged copies. The date marker comes last, so a pair is
                     // marked built only once its rows exist.
                     InsertCustomerListingNode(listedPrimaryKey);
                     InsertListedProducts1();
                     InsertListedProducts2();
                     InsertListedProducts3(listedPrimaryKey);
                     InsertListedProducts4(listedPrimaryKey);
                     InsertedDateListedProducts(listedPrimaryKey);
                     break;
                  }
                  case AssortmentMode.ProductHierarchy:
                  case AssortmentMode.BrandHierarchy:
                  case AssortmentMode.AssortmentProductHierarchy :
                  {
                     // A build with a temporary typology reflects the temporary change request, so
                     // its marker is removed instead of stamped and the next ordinary request
                     // rebuilds.
                     InsertAssortmentProducts(listedPrimaryKey, mode, typologyChangedWithTemporaryId);
                     if (typologyChangedWithTemporaryId.HasValue)
                        DeleteInsertedListedProducts(listedPrimaryKey);
                     else
                        InsertedDateListedProducts(listedPrimaryKey);
                     break;
                  }
               }
            }
            else
            {
               // Default kept if the first dispatched step is skipped on cancellation; every
               // listing step then returns early as well.
               var mode = AssortmentMode.Listings;
               dispatcher.Dispatch(() =>
               {
                  // A cancelled run skips the deletion, leaving the pair's existing rows as they
                  // were.
                  if (cancellationTokenSource.IsCancellationRequested)
                     return;
                  DeleteListedProducts(listedPrimaryKey);
                  mode = Configuration.AssortmentMode;
               });

               // Each listing step is dispatched separately and rechecks cancellation, so a newer
               // request can stop the build between steps; steps already run keep their rows until
               // the pair is rebuilt.
               switch (mode)
               {
                  case AssortmentMode.Listings :
                  {
                     dispatcher.Dispatch(() =>
                     {
                        if (cancellationTokenSource.IsCancellationRequested)
                           return;
                        InsertCustomerListingNode(listedPrimaryKey);
                     });
                     dispatcher.Dispatch(() =>
                     {
                        if (cancellationTokenSource.IsCancellationRequested)
                           return;
                        InsertListedProducts1();
                     });
                     dispatcher.Dispatch(() =>
                     {
                        if (cancellationTokenSource.IsCancellationRequested)
                           return;
                        InsertListedProducts2();
                     });
                     dispatcher.Dispatch(() =>
                     {
                        if (cancellationTokenSource.IsCancellationRequested)
                           return;
                        InsertListedProducts3(listedPrimaryKey);
                     });
                     dispatcher.Dispatch(() =>
                     {
                        if (cancellationTokenSource.IsCancellationRequested)
                           return;
                        InsertListedProducts4(listedPrimaryKey);
                     });
                     dispatcher.Dispatch(() =>
                     {
                        if (cancellationTokenSource.IsCancellationRequested)
                           return;
                        InsertedDateListedProducts(listedPrimaryKey);
                     });
                     break;
                  }
                  case AssortmentMode.ProductHierarchy:
                  case AssortmentMode.BrandHierarchy:
                  case AssortmentMode.AssortmentProductHierarchy :
                  {
                     // The assortment inserts and the marker update run in one dispatched action,
                     // so cancellation can only skip them as a whole.
                     dispatcher.Dispatch(() =>
                     {
                        if (cancellationTokenSource.IsCancellationRequested)
                           return;
                        InsertAssortmentProducts(listedPrimaryKey, mode, typologyChangedWithTemporaryId);
                        if (typologyChangedWithTemporaryId.HasValue)
                           DeleteInsertedListedProducts(listedPrimaryKey);
                        else
                           InsertedDateListedProducts(listedPrimaryKey);
                     });
                     break;
                  }
               }
            }
         }
      }

      /// <summary>
      /// Removes the pair's marker row and cache entry together, keeping cache and table in step.
      /// The pair's ListedProducts rows stay, but the pair is rebuilt on its next request.
      /// </summary>
      private static void DeleteInsertedListedProducts(ListedPrimaryKey listedPrimaryKey)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(
            DeleteInsertedListedProductsStatement,
            true,
            new DbIntParameter("customerId", listedPrimaryKey.CustomerInternalId),
            new DbIntParameter("salesTeamId", listedPrimaryKey.SalesTeamInternalId));

         if (_listingCache.Value.ContainsKey(listedPrimaryKey))
            _listingCache.Value.Remove(listedPrimaryKey);
      }

      /// <summary>
      /// Empties both temp tables and removes the pair's rows from ListedProducts and
      /// TemporaryAssortmentProductRow, whichever mode wrote them. The marker row is left alone;
      /// InsertedDateListedProducts or DeleteInsertedListedProducts deals with it after the
      /// inserts.
      /// </summary>
      private static void DeleteListedProducts(ListedPrimaryKey listedPrimaryKey)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(
            DeleteAllListedProductsTempStatement,
            true);

         DatabaseContext.Current.Database.ExecuteNonQuery(
            DeleteCustomerListingNodeTempStatement,
            true);

         DatabaseContext.Current.Database.ExecuteNonQuery(
            DeleteListedProductsStatement,
            true,
            new DbIntParameter("customerId", listedPrimaryKey.CustomerInternalId),
            new DbIntParameter("salesTeamId", listedPrimaryKey.SalesTeamInternalId));

         DatabaseContext.Current.Database.ExecuteNonQuery(
            DeleteTemporaryAssortmentProductRow,
            true,
            new DbIntParameter("customerId", listedPrimaryKey.CustomerInternalId),
            new DbIntParameter("salesTeamId", listedPrimaryKey.SalesTeamInternalId));
      }

      /// <summary>
      /// Fills CustomerListingNodeTemp for the pair, binding the current date, the listing
      /// hierarchy type and the configured sales-team dependency.
      /// </summary>
      private static void InsertCustomerListingNode(ListedPrimaryKey listedPrimaryKey)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(
            InsertCustomerListingNodeStatement,
            true,
            new DbIntParameter("salesTeamId", listedPrimaryKey.SalesTeamInternalId),
            new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get()),
            new DbIntParameter("listingIntType", Listings.Listing.IntType),
            new DbBoolParamter("listingSalesTeamDependent", Configuration.ListingSalesTeamDependent),
            new DbIntParameter("customerId", listedPrimaryKey.CustomerInternalId));
      }

      /// <summary>
      /// Takes no key because it only works from the nodes already stored in
      /// CustomerListingNodeTemp.
      /// </summary>
      private static void InsertListedProducts1()
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(
            InsertListedProducts1Statement,
            true,
            new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get()),
            new DbIntParameter("newInListingFlag", NewInListingFlagValue));
      }

      /// <summary>
      /// Also keyed only by CustomerListingNodeTemp. It runs after InsertListedProducts1, so both
      /// sources are in ListedProductsTemp before the reduction.
      /// </summary>
      private static void InsertListedProducts2()
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(
            InsertListedProducts2Statement,
            true,
            new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get()));
      }

      /// <summary>
      /// The pair ids are written into every inserted row because ListedProductsTemp carries none.
      /// </summary>
      private static void InsertListedProducts3(ListedPrimaryKey listedPrimaryKey)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(
            InsertListedProducts3Statement,
            true,
            new DbIntParameter("salesTeamId", listedPrimaryKey.SalesTeamInternalId),
            new DbIntParameter("customerId", listedPrimaryKey.CustomerInternalId));
      }

      /// <summary>
      /// Must see the same temp contents as InsertListedProducts3. Together they handle each
      /// product exactly once, one by a count of 1 and the other by a count above 1.
      /// </summary>
      private static void InsertListedProducts4(ListedPrimaryKey listedPrimaryKey)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(
            InsertListedProducts4Statement,
            true,
            new DbIntParameter("salesTeamId", listedPrimaryKey.SalesTeamInternalId),
            new DbIntParameter("customerId", listedPrimaryKey.CustomerInternalId));
      }

      /// <summary>
      /// Runs two statements: first the pair's temporary assortment rows, then their copy into
      /// ListedProducts. The brand and assortment product type ids are always bound, because the
      /// hierarchy selection compares against both.
      /// </summary>
      private static void InsertAssortmentProducts(ListedPrimaryKey listedPrimaryKey, AssortmentMode assortmentMode,
         Guid? typologyChangedWithTemporaryId)
      {
         var dbParameterList = new List<DbParameter>
         {
            new DbIntParameter("customerId", listedPrimaryKey.CustomerInternalId),
            new DbIntParameter("salesTeamId", listedPrimaryKey.SalesTeamInternalId),
            new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get()),
            new DbIntParameter("typologyIntType", Customers.Assortment.AssortmentTypology.IntType),
            new DbGuidParameter("temporaryAnswerId", typologyChangedWithTemporaryId ?? Guid.Empty),
            new DbIntParameter("brandIntType", Products.ProductBrand.IntType),
            new DbIntParameter("assortmentProductIntType", Products.AssortmentProductCategory.IntType)
         };
         switch (assortmentMode)
         {
            // A null hierarchy type selects the ProdCat branch of the query. The brand and assortment
            // types are the same values passed as brandIntType and assortmentProductIntType.
            case AssortmentMode.ProductHierarchy :
               dbParameterList.Add(new DbIntParameter("hierarchyIntType", null));
               break;
            case AssortmentMode.BrandHierarchy :
               dbParameterList.Add(new DbIntParameter("hierarchyIntType", Products.ProductBrand.IntType));
               break;
            case AssortmentMode.AssortmentProductHierarchy :
               dbParameterList.Add(new DbIntParameter("hierarchyIntType", Products.AssortmentProductCategory.IntType));
               break;
         }

         // Fills TemporaryAssortmentProductRow for the pair; the next statement reads back only
         // this pair's rows.
         DatabaseContext.Current.Database.ExecuteNonQuery(
            InsertTemporaryAssortmentProductRowsStatement,
            true,
            dbParameterList.ToArray());

         DatabaseContext.Current.Database.ExecuteNonQuery(
            InsertAssortmentProductsStatement,
            true,
            new DbIntParameter("customerId", listedPrimaryKey.CustomerInternalId),
            new DbIntParameter("salesTeamId", listedPrimaryKey.SalesTeamInternalId));
      }

      /// <summary>
      /// Stamps the pair as built today in table and cache. It relies on the cache mirroring the
      /// table: a missing key means no marker row, so the row is inserted, and an existing key
      /// means the row is updated.
      /// </summary>
      private static void InsertedDateListedProducts(ListedPrimaryKey listedPrimaryKey)
      {
         if (!_listingCache.Value.ContainsKey(listedPrimaryKey))
         {
            DatabaseContext.Current.Database.ExecuteNonQuery(
               InsertInsertedDateListedProductsStatement,
               true,
               new DbIntParameter("customerId", listedPrimaryKey.CustomerInternalId),
               new DbIntParameter("salesTeamId", listedPrimaryKey.SalesTeamInternalId),
               new DbDateTimeParameter("currentDateTime", CurrentDateTime.Instance.Get()));

            // The cache keeps only the date, matching the date-only comparison in
            // InsertListedProductsForSt.
            _listingCache.Value.Add(listedPrimaryKey, CurrentDateTime.Instance.Get().Date);
         }
         else
         {
            DatabaseContext.Current.Database.ExecuteNonQuery(
               UpdateInsertedDateListedProductsStatement,
               true,
               new DbDateTimeParameter("currentDateTime", CurrentDateTime.Instance.Get()),
               new DbIntParameter("customerId", listedPrimaryKey.CustomerInternalId),
               new DbIntParameter("salesTeamId", listedPrimaryKey.SalesTeamInternalId));

            // Updates the entry in place so the pair counts as current for the rest of today.
            _listingCache.Value[listedPrimaryKey] = CurrentDateTime.Instance.Get().Date;
         }
      }

      /// <summary>
      /// Removes all markers and resets the cache while leaving ListedProducts in place. Every pair
      /// is rebuilt on its next request because the reloaded cache is empty.
      /// </summary>
      internal static void ClearInsertListedProducts()
      {
         if (DatabaseContext.Current.Database.ExecuteScalar<int>(
               CheckIfTableInsertedListedProductsExistsStatement,
               false) == 1)
            DatabaseContext.Current.Database.ExecuteNonQuery(
               DeleteAllInsertedListedProductsStatement);

         // Replacing the Lazy drops the old dictionary; the next access reads the now empty marker
         // table.
         _listingCache = new Lazy<Dictionary<ListedPrimaryKey, DateTime>>(SetListingCache);
      }

      /// <summary>
      /// With onlyOldData, removes data whose marker is from an earlier day; otherwise empties all
      /// three tables. Each table is touched only if the main database lists it.
      /// </summary>
      internal static void ClearListedProducts(bool onlyOldData)
      {
         if (onlyOldData)
         {
            // Runs before the stale markers are deleted, since it selects its rows through them.
            if (DatabaseContext.Current.Database.ExecuteScalar<int>(
                  CheckIfTableListedProductsExistsStatement,
                  false) == 1)
               DatabaseContext.Current.Database.ExecuteNonQuery(
                  DeleteAllOldListedProductsStatement,
                  false,
                  new DbDateTimeParameter("currentDateTime", CurrentDateTime.Instance.Get()));

            // Deletes markers stamped before today's local date. Pairs removed this way have no
            // cache entry after the reset below and are rebuilt on request.
            if (DatabaseContext.Current.Database.ExecuteScalar<int>(
                  CheckIfTableInsertedListedProductsExistsStatement,
                  false) == 1)
               DatabaseContext.Current.Database.ExecuteNonQuery(
                  DeleteAllOldInsertedListedProductsStatement,
                  false,
                  new DbDateTimeParameter("currentDateTime", CurrentDateTime.Instance.Get()));

            if (DatabaseContext.Current.Database.ExecuteScalar<int>(
                  CheckIfTableTemporaryAssortmentProductRowExistsStatement,
                  false) == 1)
               DatabaseContext.Current.Database.ExecuteNonQuery(
                  DeleteAllOldTemporaryAssortmentProductRowStatement,
                  false,
                  new DbDateTimeParameter("currentDateTime", CurrentDateTime.Instance.Get()));
         }
         else
         {
            if (DatabaseContext.Current.Database.ExecuteScalar<int>(
                  CheckIfTableListedProductsExistsStatement,
                  false) == 1)
               DatabaseContext.Current.Database.ExecuteNonQuery(
                  DeleteAllListedProductsStatement);

            if (DatabaseContext.Current.Database.ExecuteScalar<int>(
                  CheckIfTableInsertedListedProductsExistsStatement,
                  false) == 1)
               DatabaseContext.Current.Database.ExecuteNonQuery(
                  DeleteAllInsertedListedProductsStatement);

            if (DatabaseContext.Current.Database.ExecuteScalar<int>(
                  CheckIfTableTemporaryAssortmentProductRowExistsStatement,
                  false) == 1)
               DatabaseContext.Current.Database.ExecuteNonQuery(
                  DeleteAllTemporaryAssortmentProductRowStatement);
         }

         // Replacing the Lazy discards the cached days; the dictionary is reloaded from
         // InsertedListedProducts on next access.
         _listingCache = new Lazy<Dictionary<ListedPrimaryKey, DateTime>>(SetListingCache);
      }

      /// <summary>
      /// Creates the marker table, the two temp tables and their index; IF NOT EXISTS makes
      /// repeated calls harmless. The temp tables exist only on the connection that runs these
      /// statements.
      /// </summary>
      internal static void CreateListedProductsTables()
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(
            CreateInsertedListedProductsStatement);
         DatabaseContext.Current.Database.ExecuteNonQuery(
            CreateListedProductsTempStatement);
         DatabaseContext.Current.Database.ExecuteNonQuery(
            CreateIndexListedProductsTempStatement);
         DatabaseContext.Current.Database.ExecuteNonQuery(
            CreateCustomerListingNodeTempStatement);

         // Reset after creation so the first access reads the new marker table.
         _listingCache = new Lazy<Dictionary<ListedPrimaryKey, DateTime>>(SetListingCache);
      }

      /// <summary>
      /// Dropping the marker table first means the clear step's existence check skips it.
      /// ListedProducts and TemporaryAssortmentProductRow are only emptied, and the cache is reset.
      /// </summary>
      internal static void DropListedProductsTables()
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(
            DropInsertedListedProductsStatement);

         ClearListedProducts(false);
      }

      /// <summary>
      /// Factory for the Lazy cache. Null ids become 0 and a null InsertDate becomes
      /// default(DateTime). The primary key on (CustomerId, SalesTeamId) keeps ToDictionary from
      /// meeting a duplicate key, which would throw.
      /// </summary>
      private static Dictionary<ListedPrimaryKey, DateTime> SetListingCache()
      {
         using (var reader = DatabaseContext.Current.Database.ExecuteQuery(
               GetAllInsertedListedProductsStatement))
            return reader.ToDictionary(
               readerData => new ListedPrimaryKey(
                  readerData.GetIntValue("CustomerId").GetValueOrDefault(),
                  readerData.GetIntValue("SalesTeamId").GetValueOrDefault()),
               readerData => readerData.GetDateTimeValue("InsertDate").GetValueOrDefault());
      }
      #endregion
   }
}
