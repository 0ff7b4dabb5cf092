/*
 * Provides the listings visible to one customer by handing its base collection SQL pieces: the
 * selected key columns, a join clause, a where clause and bound parameters. The sales team ids are
 * spliced into the join text before the base constructor runs, and the other values go in as
 * parameters. Each result row becomes a ListingPrimaryKey through CreatePrimaryKey, and Load turns
 * a key into a Listing, so lookups by key or by index go through the base class.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.PrimaryKeys;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Configurations;

namespace Ixritec.BusinessLayer.Listings
{
    public class ListingCollection : BusinessObjectCollection<ListingPrimaryKey, Listing>
    {
        private const string SalesTeamIdsMacro = "@salesTeamIds";

        /// <summary>
        /// Limits hierarchies to the listing type and, depending on the configuration flag, to the
        /// given sales teams or to hierarchies with no sales team. A node matches the customer
        /// either by a date-valid direct assignment in Cus2Hierarchy, or through the node's
        /// headquarters customer, where CustomerST finds the customer in the same sales team with
        /// an ID path starting with the headquarters' path.
        /// </summary>
        private const string OnlyListingsForCustomerStatement = @"
         HierarchyNode
             join Hierarchy 
               on     Hierarchy.HIE_ID = HierarchyNode.HIE_ID
                  and Hierarchy.HIE_INTTYPE = @hierarchyIntType
                  and case when @listingSalesTeamDependent = 1
                        then Hierarchy.ST_ID in (@salesTeamIds)
                        else Hierarchy.ST_ID is null
                      end
             left outer join Cus2Hierarchy
               on     HierarchyNode.HIE_ID = Cus2Hierarchy.HIE_ID
                  and HierarchyNode.HIN_ID = Cus2Hierarchy.HIN_ID
                  and (   Cus2Hierarchy.C2H_VALIDFROM is NULL
                       or date(Cus2Hierarchy.C2H_VALIDFROM) <= date(@currentDateTime)
                      )
                  and (   Cus2Hierarchy.C2H_VALIDTILL is NULL
                       or date(Cus2Hierarchy.C2H_VALIDTILL) >= date(@currentDateTime)
                      )
                  and (Cus2Hierarchy.CUS_ID = @customerId)
             left outer join CustomerST as CustomerHQST
               on     CustomerHQST.CUS_ID = HierarchyNode.HIN_CustomerHQ
                  and case when Hierarchy.ST_ID is not null
                        then CustomerHQST.ST_ID = Hierarchy.ST_ID
                        else CustomerHQST.ST_ID in (@salesTeamIds)   
                      end                  
             left outer join CustomerST
               on    CustomerST.CUS_ID = @customerId
                 and CustomerST.ST_ID = CustomerHQST.ST_ID
                 and CustomerST.CST_IDPath like CustomerHQST.CST_IDPath || '%'";

        /// <summary>
        /// Keeps nodes valid on the current date, compared by day, and requires the matching route:
        /// a node with a headquarters needs the customer under it, and a node without one needs a
        /// direct assignment.
        /// </summary>
        private const string ListingDefaultConditionStatement = @"
        and
           ( HierarchyNode.HIN_VALIDFROM is NULL
             or date(HierarchyNode.HIN_VALIDFROM) <= date(@currentDateTime)
           )
        and 
           ( HierarchyNode.HIN_VALIDTILL is NULL
             or date(HierarchyNode.HIN_VALIDTILL) >= date(@currentDateTime)
           )
        and 
            (    (HierarchyNode.HIN_CustomerHQ is not null and CustomerST.CUS_ID is not null)
              or (HierarchyNode.HIN_CustomerHQ is null and Cus2Hierarchy.CUS_ID is not null)
            )";

        /// <summary>
        /// A list can't be bound to a single parameter, so the sales team ids replace the macro as
        /// literal text in both places it appears.
        /// </summary>
        internal ListingCollection(Customer customer, IEnumerable<SalesTeam> salesTeams) 
            : base(
                  "distinct HierarchyNode.HIE_ID, HierarchyNode.HIN_ID",
                  OnlyListingsForCustomerStatement.Replace(SalesTeamIdsMacro, GetSalesTeamsStatement(salesTeams)),
                  ListingDefaultConditionStatement,
                  new DbParameter[]
                  {
                      new DbIntParameter("hierarchyIntType", Listing.IntType),
                      new DbBoolParamter("listingSalesTeamDependent", Configuration.ListingSalesTeamDependent),
                      new DbIntParameter("customerId", customer.CustomerInternalId),
                      new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get())
                  }
                 )
        {
            this.SetItemsOrder(new SortingDescription("HIN_Name", SortingDirection.Ascending));

            // Grouping by both key columns keeps one row per listing key even when several join
            // routes match.
            this.SetItemsGroup("HierarchyNode.HIE_ID, HierarchyNode.HIN_ID");
        }

        public Listing GetListing(int listingInternalId, int listingNodeInternalId)
        {
            return this.GetObjectByInternalId(new ListingPrimaryKey(listingInternalId, listingNodeInternalId));
        }

        public Listing GetListingAtIndex(int index)
        {
            return this.GetObjectAtIndex(index);
        }

        internal override ListingPrimaryKey CreatePrimaryKey(DbDataReaderData dataReaderData)
        {
            // Null key columns become 0 through GetValueOrDefault.
            return new ListingPrimaryKey(dataReaderData.GetIntValue("HIE_ID").GetValueOrDefault(), dataReaderData.GetIntValue("HIN_ID").GetValueOrDefault());
        }

        protected override Listing Load(ListingPrimaryKey primaryKey)
        {
            return new Listing(primaryKey.ListingId, primaryKey.ListingNodeId);
        }

        private static string GetSalesTeamsStatement(IEnumerable<SalesTeam> salesTeams)
        {
            // For teams 3 and 7 this builds "3,7," and then drops the last comma.
            var salesTeamsStatement = salesTeams.Aggregate("", (current, salesTeam) => current + salesTeam.SalesTeamInternalId + ",");

            // With no teams it returns "null", so "in (null)" matches no row and the statement
            // still parses.
            return salesTeamsStatement != string.Empty ? salesTeamsStatement.Remove(salesTeamsStatement.Length - 1) : "null";
        }
    }
}
