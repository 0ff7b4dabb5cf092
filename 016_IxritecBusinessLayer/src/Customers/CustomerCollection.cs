/*
 * Builds filtered, sortable collections of customers keyed by CUS_ID on top of
 * BusinessObjectCollection, by handing the base class a select column, table, WHERE fragment and
 * its parameters. The public constructor limits results to the fixed internal type value and to
 * customers having a CustomerST row; the group constructor swaps the type filter for CusGroup
 * membership; the sales-team constructor joins CustomerST for one team. The partner methods add
 * further default conditions that reference CustomerST and @stId, so they fit only a collection
 * built from a sales team. LoadItems with a sorting builder resets and applies sorting state
 * before delegating to the base load.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.BusinessLayer.Customers
{
    public class CustomerCollection : BusinessObjectCollection<int, Customer>
    {
        /// <summary>
        /// Uses the unqualified CUS_INTTYPE filter, as no join is set here; the sales-team variant
        /// qualifies it with Customer.
        /// </summary>
        public CustomerCollection() : base(CustomerIdInSelect, CustomerTableInSelect, OnlyCustomerIntTypeShortStatement + OnlyCustomersWithSTStatement,
            new DbParameter[]
            {
                new DbIntParameter(CustomerIntTypeConstraintParameter, CustomerByInternalIdConstraintValue)
            })
        {
        }

        /// <summary>
        /// Selects customers belonging to the given CusGroup, still requiring a CustomerST row; no
        /// internal-type filter applies here.
        /// </summary>
        internal CustomerCollection(int customerGroupId) : base(CustomerIdInSelect, CustomerTableInSelect,
            OnlyGroupCustomersStatement + OnlyCustomersWithSTStatement,
            new DbParameter[]
            {
                new DbIntParameter(GroupParameter, customerGroupId)
            })
        {
        }

        /// <summary>
        /// Replaces the existence check with an inner join to CustomerST restricted to the team's
        /// internal id, so rows come only from that team's CustomerST entries.
        /// </summary>
        internal CustomerCollection(SalesTeam salesTeam) : base(CustomerIdInSelect, CustomerTableInSelect, OnlyCustomerIntTypeStatement,
            new DbParameter[]
            {
                new DbIntParameter(CustomerIntTypeConstraintParameter, CustomerByInternalIdConstraintValue)
            })
        {
            _salesTeam = salesTeam;
            base.SetJoinConditionStatement(OnlySalesTeamToCustomerStatement, new DbIntParameter(SalesTeamIdParameter, _salesTeam.SalesTeamInternalId));
        }

        public Customer GetCustomer(int index)
        {
            return GetObjectAtIndex(index);
        }

        public IEnumerable<int> LoadItems(CustomerCollectionFilterBuilder filterBuilder)
        {
            return base.LoadItems(filterBuilder);
        }

        public IEnumerable<int> LoadItems(CustomerCollectionFilterBuilder filterBuilder,
            CustomerSortingBuilder sortingBuilder)
        {
            // Clears previously added sorting parameters first, so repeated calls do not pile up
            // stale values from an earlier sorting builder.
            ClearSortingParameter();

            var joinCondition = sortingBuilder.GetJoinConditionStatement();

            // A blank join from the builder leaves the existing join statement, such as the
            // sales-team join, as it was.
            if (!String.IsNullOrWhiteSpace(joinCondition))
                SetJoinConditionStatement(joinCondition);

            var dbParameters = sortingBuilder.GetDbParameters();
            foreach (var dbParameter in dbParameters)
            {
                // Each builder parameter is registered as a sorting parameter, which the
                // ClearSortingParameter call above discards on the next call.
                AddSortingParameter(dbParameter);
            }

            SetItemsOrder(sortingBuilder.GetSortings());

            return base.LoadItems(filterBuilder);
        }

        public Customer GetCustomerByInternalId(int customerInternalId)
        {
            return GetObjectByInternalId(customerInternalId);
        }

        internal void SetBillToPartnersForCustomerOnly(Customer customer)
        {
            // Limits results to bill-to partners of the given customer; the SQL also needs @stId
            // and the CustomerST alias, both supplied only by the sales-team constructor.
            AddDefaultCondition(BillToPartnersForCustomerOnlyStatement, new DbIntParameter(ParentCustomerIdParameter, customer.CustomerInternalId));
        }

        internal void SetShipToPartnersForCustomerOnly(Customer customer)
        {
            AddDefaultCondition(ShipToPartnersForCustomerOnlyStatement, new DbIntParameter(ParentCustomerIdParameter, customer.CustomerInternalId));
        }

        internal void SetPayerPartnersForCustomerOnly(Customer customer)
        {
            AddDefaultCondition(PayerPartnersForCustomerOnlyStatement, new DbIntParameter(ParentCustomerIdParameter, customer.CustomerInternalId));
        }

        internal void SetWholeSalerPartnersForCustomerOnly(Customer customer)
        {
            // Works like the other partner filters, but goes through CustomerDistributor and also
            // keeps only customers flagged CUS_Distrib = 1.
            AddDefaultCondition(WholeSalerPartnersForCustomerOnlyStatement, new DbIntParameter(ParentCustomerIdParameter, customer.CustomerInternalId));
        }
        
        /// <summary>
        /// Creates the Customer for one CUS_ID key when the base collection asks for it.
        /// </summary>
        protected override Customer Load(int primaryKey)
        {
            return new Customer(primaryKey);
        }

        private const string CustomerIdInSelect = @"Customer.CUS_ID as CustomerId";
        private const string CustomerTableInSelect =@"Customer";
        private const string SalesTeamIdParameter = "stId";
        private const string GroupParameter = "grpId";
        private const string CustomerIntTypeConstraintParameter = "customerIntType";
        private const int CustomerByInternalIdConstraintValue = 1;
        private const string ParentCustomerIdParameter = "parentCustomerId";
        private readonly SalesTeam _salesTeam;

        private const string OnlyCustomerIntTypeStatement =
            "AND Customer.CUS_INTTYPE = @customerIntType";

        private const string OnlyCustomerIntTypeShortStatement =
            "AND CUS_INTTYPE = @customerIntType";

        private const string OnlyGroupCustomersStatement =
            @" AND
         Customer.CUS_ID in (select CusGroup.CUS_ID
                      from CusGroup 
                     where CusGroup.GRP_ID = @grpId)";

        private const string OnlySalesTeamToCustomerStatement =
            " join CustomerST on CustomerST.CUS_ID = Customer.CUS_ID and CustomerST.ST_ID = @stId";

        private const string BillToPartnersForCustomerOnlyStatement =
    @"
         and CustomerST.CUS_ID in (select CustomerBillTo.CBT_BillTo
                                      from CustomerBillTo
                                      where   CustomerBillTo.CUS_ID = @parentCustomerId
                                          and CustomerBillTo.ST_ID = @stId
                                  )";

        private const string ShipToPartnersForCustomerOnlyStatement =
            @"
               and CustomerST.CUS_ID in (select CustomerShipTo.CSH_ShipTo
                                           from CustomerShipTo
                                          where    CustomerShipTo.CUS_ID = @parentCustomerId
                                              and  CustomerShipTo.ST_ID = @stId
                                         )";

        private const string PayerPartnersForCustomerOnlyStatement =
            @"
               and CustomerST.CUS_ID in  (select CustomerPayer.CP_Payer
                                            from CustomerPayer
                                           where    CustomerPayer.CUS_ID = @parentCustomerId
                                               and  CustomerPayer.ST_ID = @stId
                                          )";

        private const string WholeSalerPartnersForCustomerOnlyStatement =
            @"
                and CustomerST.CUS_ID in (select CustomerDistributor.CD_Distributor
                                            from CustomerDistributor
                                           where    CustomerDistributor.CUS_ID = @parentCustomerId
                                               and  CustomerDistributor.ST_ID = @stId
                                          )
                and   Customer.CUS_Distrib =1";

        /// <summary>
        /// The leading space keeps this fragment separated from the preceding condition when the
        /// two are concatenated.
        /// </summary>
        private const string OnlyCustomersWithSTStatement =
            @" AND exists (select 1 from CustomerST where Customer.CUS_ID = CustomerST.CUS_Id)";

    }
}
