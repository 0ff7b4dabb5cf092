/*
 * Keeps the RestrictedProducts rows for each customer and sales team pair and rebuilds them at
 * most once per day. A static dictionary mirrors the InsertedRestrictedProducts table, mapping
 * each pair to the date of its last rebuild. InsertRestrictedProducts checks that date and, when
 * it is not today, deletes the pair's rows. In Listings mode it then fills ListedProducts and runs
 * the two insert statements in order, and finally records today in both the table and the
 * dictionary. Clear, create and drop replace the lazy dictionary, so the next access reloads it
 * from whatever the marker table then holds.
 */
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables
{
    internal class RestrictedProducts
    {
        /// <summary>
        /// The marker table holds at most one row per customer and sales team pair because of the
        /// primary key, so a second insert for a pair would fail; the cache check in
        /// InsertRestrictedProducts chooses between insert and update for that reason.
        /// </summary>
        private const string CreateInsertedRestrictedProductsStatement = @"
         CREATE TABLE IF NOT EXISTS ""InsertedRestrictedProducts""
         (
           ""CustomerId""             integer NOT NULL ,
           ""SalesTeamId""            integer NOT NULL ,
           ""InsertDate""             datetime NOT NULL ,
            PRIMARY KEY (""CustomerId"", ""SalesTeamId"")
         );";

        /// <summary>
        /// Yields 1 when the table is listed in sqlite_master; the callers compare the scalar
        /// against 1 before touching the table, so a missing table is skipped instead of raising an
        /// error.
        /// </summary>
        private const string CheckIfTableInsertedRestrictedProductsExistsStatement = @"
         SELECT 1 
         FROM sqlite_master 
         WHERE type='table' 
           AND name='InsertedRestrictedProducts' ";

        private const string CheckIfTableRestrictedProductsExistsStatement = @"
         SELECT 1 
         FROM sqlite_master 
         WHERE type='table' 
           AND name='RestrictedProducts' ";

        private const string DropInsertedRestrictedProductsStatement = @"
         drop table if exists InsertedRestrictedProducts";

        private const string GetAllInsertedRestrictedProductsStatement = @"
         select InsertedRestrictedProducts.InsertDate,
                InsertedRestrictedProducts.CustomerId,
                InsertedRestrictedProducts.SalesTeamId
           from InsertedRestrictedProducts";

        /// <summary>
        /// Only the date part is stored, after SQLite's localtime modifier has shifted the passed
        /// value from UTC to local time.
        /// </summary>
        private const string InsertInsertedDateRestrictedProductsStatement = @"
         insert into InsertedRestrictedProducts (
            CustomerId,
            SalesTeamId,
            InsertDate)
         values (
            @customerId,
            @salesTeamId,
            date(@currentDateTime,'localtime'))";

        private const string UpdateInsertedDateRestrictedProductsStatement = @"
         update InsertedRestrictedProducts set
            InsertDate = date(@currentDateTime,'localtime')
         where CustomerId = @customerId
           and SalesTeamId = @salesTeamId";

        /// <summary>
        /// This common table expression is not a complete statement; it is prefixed to
        /// InsertRestrictedProductsStatement1 at run time, so the insert can join
        /// CustomerListingNode. It picks the nodes, valid on the current date, of hierarchies with
        /// the listing type that apply to the customer. A node applies when the customer is linked
        /// to it directly, which is only allowed when the node has no HQ customer, or when the
        /// customer's CST_IDPath starts with the HQ's path in the same sales team. For example, an
        /// HQ path of 1/5 matches a customer path of 1/5/9. The case expression limits the
        /// hierarchy to this sales team when the flag is 1, and to hierarchies without a sales team
        /// otherwise.
        /// </summary>
        private const string CustomerListingNodeStatement = @"with CustomerListingNode as (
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
            and coalesce(CustomerST.CUS_ID, Cus2Hierarchy.CUS_ID) is not null ) ";

        /// <summary>
        /// Collects products with a null LISTED value on the applicable nodes, both from listing
        /// rows and from product groups expanded to their products, each filtered by its own
        /// validity dates. The union removes duplicates between the two sources.
        /// </summary>
        private const string InsertRestrictedProductsStatement1 = @"
         insert into RestrictedProducts (
            CustomerId,
            SalesTeamId,            
            ProductId)
         select @customerId as CustomerId,
                @salesTeamId as SalesTeamId,
                ListingRow2Hierarchy.PRD_ID as ProductId
          from ListingRow2Hierarchy
             join CustomerListingNode
               on     CustomerListingNode.HieId = ListingRow2Hierarchy.HIE_ID
                  and CustomerListingNode.HinId = ListingRow2Hierarchy.HIN_ID
         where ListingRow2Hierarchy.LR2H_LISTED is null
           and (   ListingRow2Hierarchy.LR2H_VALIDFROM is NULL
                or date(ListingRow2Hierarchy.LR2H_VALIDFROM) <= date(@currentDateTime)
               )
           and (   ListingRow2Hierarchy.LR2H_VALIDTILL is NULL
                or date(ListingRow2Hierarchy.LR2H_VALIDTILL) >= date(@currentDateTime)
               )            
         union 
         select @customerId as CustomerId,
                @salesTeamId as SalesTeamId,
                ProdGroup.PRD_ID as ProductId
           from ProdGroup2Hierarchy         
              join ProdGroup
                on    ProdGroup.GRP_ID = ProdGroup2Hierarchy.GRP_ID
              join CustomerListingNode
                on     CustomerListingNode.HieId = ProdGroup2Hierarchy.HIE_ID
                  and CustomerListingNode.HinId = ProdGroup2Hierarchy.HIN_ID
         where ProdGroup2Hierarchy.PG2H_LISTED is null
           and (   ProdGroup2Hierarchy.PG2H_ValidFrom is NULL
                or date(ProdGroup2Hierarchy.PG2H_ValidFrom) <= date(@currentDateTime) 
               )                                   
           and (   ProdGroup2Hierarchy.PG2H_ValidTill is NULL
                or date(ProdGroup2Hierarchy.PG2H_ValidTill) >= date(@currentDateTime)
               )           
         group by CustomerId, ProductId;";

        /// <summary>
        /// Adds every product whose PRD_FLAGS contains all bits of the restriction flag, as long as
        /// it is neither listed for the pair nor already restricted for it. With a flag of 4, flags
        /// 6 give 6 &amp; 4 = 4 and the product is included, while flags 2 give 0 and it is
        /// skipped. The left join on RestrictedProducts is what stops rows from statement 1 from
        /// being inserted twice.
        /// </summary>
        private const string InsertRestrictedProductsStatement2 = @"
         insert into RestrictedProducts (
            CustomerId,            
            SalesTeamId,
            ProductId)
         select @customerId,
                @salesTeamId,
                Product.PRD_ID as ProductId
           from Product
                left outer join ListedProducts
                  on ListedProducts.ProductId = Product.PRD_ID
                 and ListedProducts.CustomerId = @customerId
                 and ListedProducts.SalesTeamId = @salesTeamId
                left outer join RestrictedProducts
                  on RestrictedProducts.ProductId = Product.PRD_ID
                 and RestrictedProducts.CustomerId = @customerId
                 and RestrictedProducts.SalesTeamId = @salesTeamId
          where (RestrictedProducts.ProductId is null)
            and (    (ListedProducts.ProductId is null)
                 and ((Product.PRD_FLAGS & @flagRestrictedProduct) = @flagRestrictedProduct)
                )";

        private const string DeleteRestrictedProductsStatement = @"
         delete from RestrictedProducts
         where CustomerId = @customerId
           and SalesTeamId = @salesTeamId";

        private const string DeleteAllInsertedRestrictedProductsStatement = @"
         delete from InsertedRestrictedProducts";

        private const string DeleteAllRestrictedProductsStatement = @"
         delete from RestrictedProducts";

       /// <summary>
       /// Removes markers dated before today. This must run after
       /// DeleteAllOldRestrictedProductsStatement, because that statement finds the stale pairs
       /// through these markers.
       /// </summary>
       private const string DeleteAllOldInsertedRestrictedProductsStatement = @"
         delete from InsertedRestrictedProducts
          where date(InsertDate,'localtime') < date(@currentDateTime,'localtime') ";

        /// <summary>
        /// Filters by customer and sales team, so an old marker removes rows only for its own pair.
        /// </summary>
        private const string DeleteAllOldRestrictedProductsStatement = @"
         delete from RestrictedProducts
          where exists (select 1
                          from InsertedRestrictedProducts
                         where InsertedRestrictedProducts.CustomerId = RestrictedProducts.CustomerId
                           and InsertedRestrictedProducts.SalesTeamId = RestrictedProducts.SalesTeamId
                           and date(InsertedRestrictedProducts.InsertDate,'localtime') < date(@currentDateTime,'localtime'))";
        
        /// <summary>
        /// This maps each pair to its last rebuild date. It is built lazily from
        /// InsertedRestrictedProducts on first use and is replaced rather than cleared when it is
        /// reset, so the next access reads the table again.
        /// </summary>
        private static Lazy<Dictionary<RestrictedPrimaryKey, DateTime>> _restrictedCache = new(SetRestrictedProductsCache);

        /// <summary>
        /// Method is inserting listed products, which aren't yet in database, and restricted products for given CustomerId and SalesTeamId
        /// into database for Assortment mode 0.
        /// For given CustomerId and SalesTeamId method first deletes restricted products if date, on which they were inserted, is
        /// different from the current date. Afterwards insert them based on possible listed products. Insert date of restricted products is kept in
        /// InsertedRestrictedProducts table.
        /// </summary>
        /// <param name="customerInternalId">Internal customer identifier</param>
        /// <param name="salesTeamInternalId">Internal sales team identifier</param>
        internal static void InsertRestrictedProducts(int customerInternalId, int salesTeamInternalId)
        {
            // The struct key compares by both ids, so the same pair finds the same dictionary
            // entry.
            RestrictedPrimaryKey key = new RestrictedPrimaryKey(customerInternalId, salesTeamInternalId);

            // The pair is rebuilt when it has no cached date or when that date differs from today.
            // For example, a pair cached yesterday is rebuilt, while one cached today is skipped
            // without any database call.
            if (!(_restrictedCache.Value.ContainsKey(key) && _restrictedCache.Value[key].Date == CurrentDateTime.Instance.Get().Date))
            {
                // The old rows are deleted before any insert, so a rebuild never stacks on stale
                // rows. This delete runs in every assortment mode, so outside Listings mode the
                // pair is left with no rows but still gets today's marker.
                DatabaseContext.Current.Database.ExecuteNonQuery(DeleteRestrictedProductsStatement, true,
                        new DbIntParameter("customerId", customerInternalId),
                        new DbIntParameter("salesTeamId", salesTeamInternalId));

                if (Configuration.AssortmentMode == AssortmentMode.Listings)
                {
                    // ListedProducts must be filled first, because
                    // InsertRestrictedProductsStatement2 excludes the products listed there for
                    // the pair.
                    ListedProducts.InsertListedProducts(customerInternalId, salesTeamInternalId);

                    // The CTE text is concatenated in front of the insert so that
                    // CustomerListingNode is defined for this one statement.
                    DatabaseContext.Current.Database.ExecuteNonQuery(CustomerListingNodeStatement + InsertRestrictedProductsStatement1, true,
                        new DbIntParameter("salesTeamId", salesTeamInternalId),
                        new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get()),
                        new DbIntParameter("listingIntType", Listings.Listing.IntType),
                        new DbBoolParamter("listingSalesTeamDependent", Configuration.ListingSalesTeamDependent),
                        new DbIntParameter("customerId", customerInternalId));

                    // This must follow statement 1, whose rows it joins against in order to avoid
                    // duplicates.
                    DatabaseContext.Current.Database.ExecuteNonQuery(InsertRestrictedProductsStatement2, true,
                        new DbIntParameter("customerId", customerInternalId),
                        new DbIntParameter("salesTeamId", salesTeamInternalId),
                        new DbIntParameter("@flagRestrictedProduct", Product.FlagRestrictedIfNotLister));
                }

                // The cache stands in for the marker table here. An existing key means a marker
                // row already exists, so an update is used; a new key means an insert, which keeps
                // the primary key intact.
                if (!_restrictedCache.Value.ContainsKey(key))
                {
                    DatabaseContext.Current.Database.ExecuteNonQuery(InsertInsertedDateRestrictedProductsStatement, true,
                        new DbIntParameter("customerId", customerInternalId),
                        new DbIntParameter("salesTeamId", salesTeamInternalId),
                        new DbDateTimeParameter("currentDateTime", CurrentDateTime.Instance.Get()));
                    // Only the date part is cached, which matches the Date comparison in the
                    // staleness check.
                    _restrictedCache.Value.Add(key, CurrentDateTime.Instance.Get().Date);
                }
                else
                {
                    DatabaseContext.Current.Database.ExecuteNonQuery(UpdateInsertedDateRestrictedProductsStatement, true,
                        new DbDateTimeParameter("currentDateTime", CurrentDateTime.Instance.Get()),
                       new DbIntParameter("customerId", customerInternalId),
                       new DbIntParameter("salesTeamId", salesTeamInternalId));
                    _restrictedCache.Value[key] = CurrentDateTime.Instance.Get().Date;
                }
            }
        }

        internal struct RestrictedPrimaryKey
        {
            /// <summary>
            /// Chaining to this() lets the struct constructor assign the auto-properties.
            /// </summary>
            internal RestrictedPrimaryKey(int customerInternalId, int salesTeamInternalId) : this()
            {
                CustomerInternalId = customerInternalId;
                SalesTeamInternalId = salesTeamInternalId;
            }

            internal int CustomerInternalId { get; private set; }
            internal int SalesTeamInternalId { get; private set; }
        }

        /// <summary>
        /// When onlyOldData is true, this removes only the pairs whose marker is older than today,
        /// deleting restricted rows before markers, since the row delete looks up the markers. When
        /// it is false, both tables are emptied. Each table is checked for existence first.
        /// </summary>
        internal static void ClearRestrictedProducts(bool onlyOldData)
        {
            if (onlyOldData)
            {
                if (DatabaseContext.Current.Database.ExecuteScalar<int>(CheckIfTableRestrictedProductsExistsStatement) == 1)
                {
                    DatabaseContext.Current.Database.ExecuteNonQuery(DeleteAllOldRestrictedProductsStatement, false,
                        new DbDateTimeParameter("currentDateTime", CurrentDateTime.Instance.Get()));
                }

                if (DatabaseContext.Current.Database.ExecuteScalar<int>(CheckIfTableInsertedRestrictedProductsExistsStatement) == 1)
                {
                    DatabaseContext.Current.Database.ExecuteNonQuery(DeleteAllOldInsertedRestrictedProductsStatement, false,
                        new DbDateTimeParameter("currentDateTime", CurrentDateTime.Instance.Get()));
                }
            }
            else
            {
                if (DatabaseContext.Current.Database.ExecuteScalar<int>(CheckIfTableRestrictedProductsExistsStatement) == 1)
                {
                    DatabaseContext.Current.Database.ExecuteNonQuery(DeleteAllRestrictedProductsStatement);
                }

                if (DatabaseContext.Current.Database.ExecuteScalar<int>(CheckIfTableInsertedRestrictedProductsExistsStatement) == 1)
                {
                    DatabaseContext.Current.Database.ExecuteNonQuery(DeleteAllInsertedRestrictedProductsStatement);
                }
            }

            // The reset forces the dictionary to reload from the table. After an old-data cleanup,
            // the reloaded dictionary holds only today's markers.
            _restrictedCache = new Lazy<Dictionary<RestrictedPrimaryKey, DateTime>>(SetRestrictedProductsCache);
        }

        internal static void CreateRestrictedProductsTables()
        {
            // IF NOT EXISTS keeps an existing marker table and its rows; only
            // InsertedRestrictedProducts is created here.
            DatabaseContext.Current.Database.ExecuteNonQuery(CreateInsertedRestrictedProductsStatement);

            _restrictedCache = new Lazy<Dictionary<RestrictedPrimaryKey, DateTime>>(SetRestrictedProductsCache);
        }

        internal static void DropRestrictedProductsTables()
        {
            // The marker table is dropped first, so the following clear finds it gone and deletes
            // only the RestrictedProducts rows before resetting the cache.
            DatabaseContext.Current.Database.ExecuteNonQuery(DropInsertedRestrictedProductsStatement);

            ClearRestrictedProducts(false);
        }

        /// <summary>
        /// This reads every marker into a dictionary. A null id becomes 0, and a null date becomes
        /// DateTime.MinValue, which never equals today, so such a pair is always rebuilt. The
        /// primary key guarantees unique pairs for the dictionary.
        /// </summary>
        private static Dictionary<RestrictedPrimaryKey, DateTime> SetRestrictedProductsCache()
        {
            using (DbDataReader readRestricted = DatabaseContext.Current.Database.ExecuteQuery(GetAllInsertedRestrictedProductsStatement))
            {
                return readRestricted.ToDictionary(readerData => new RestrictedPrimaryKey(readerData.GetIntValue("CustomerId") ?? 0, readerData.GetIntValue("SalesTeamId") ?? 0),
                    readerData => readerData.GetDateTimeValue("InsertDate") ?? DateTime.MinValue);
            }
        }
    }
}
