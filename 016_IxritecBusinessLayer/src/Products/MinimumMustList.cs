/*
 * Loads minimum-must-list nodes from the HierarchyNode table and builds the collection of those
 * nodes that apply to one customer. A MinimumMustList instance reads one node row by its pair of
 * internal ids in its constructor and copies the columns into properties.
 * MinimumMustListCollection first selects only the distinct (HIE_ID, HIN_ID) key pairs that pass
 * its hierarchy type, sales team, date and customer filters. It then builds each item through
 * Load, which runs the single-node query once per key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.PrimaryKeys;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.BusinessLayer.Products
{
    public class MinimumMustList
    {
        /// <summary>
        /// Matched against Hierarchy.HIE_INTTYPE by the collection query, so only hierarchies of
        /// this type count as minimum must lists.
        /// </summary>
        internal const int IntType = 4;
        /// <summary>
        /// The reserved columns are aliased here and mapped to the generic TextField, IntegerField
        /// and DecimalField properties in FillFieldsFromDataReader.
        /// </summary>
        private const string MinimumMustListStatement = @"
         select HierarchyNode.HIE_ID as MinimumMustListInternalId,
                HierarchyNode.HIN_ID as MinimumMustListNodeInternalId,
                HierarchyNode.HIN_REALID as Id, 
                HierarchyNode.HIN_Name as Name, 
                HierarchyNode.HIN_ValidFrom as ValidFrom,
                HierarchyNode.HIN_ValidTill as ValidTill,
                HierarchyNode.HIN_SUPERID as SuperId,
                HierarchyNode.HIN_IDPATH as IdPath,
                HierarchyNode.HIN_FLAGS as Flags,
                HierarchyNode.HIN_TReserved as TReserved,
                HierarchyNode.HIN_NReserved as NReserved,
                HierarchyNode.HIN_LReserved as LReserved,
                HierarchyNode.HIN_TReserved2 as TReserved2,
                HierarchyNode.HIN_NReserved2 as NReserved2,
                HierarchyNode.HIN_LReserved2 as LReserved2,
                HierarchyNode.GRP_IDCUS as CustomerGroupId,
                HierarchyNode.HIN_CustomerHQ as HeadquartersId,
                HierarchyNode.HIN_Note as Note
         from HierarchyNode as HierarchyNode
         where HierarchyNode.HIE_ID = @hie_id 
           and HierarchyNode.HIN_ID = @hin_id";

        internal MinimumMustList(int listingInternalId, int listingNodeInternalId)
        {
            // ExecuteQueryTopOne reads at most one row; the key pair (HIE_ID, HIN_ID) identifies
            // the node.
            using (DbDataReaderRow dataReaderRow =
            DatabaseContext.Current.Database.ExecuteQueryTopOne(MinimumMustListStatement, true,
            new DbIntParameter("hie_id", listingInternalId),
            new DbIntParameter("hin_id", listingNodeInternalId)))
            {
                // A key with no matching node raises RecordNotFoundException rather than leaving
                // an empty object, so a collection item whose row has disappeared fails on load.
                if (dataReaderRow == null)
                    throw new RecordNotFoundException();
                FillFieldsFromDataReader(dataReaderRow);
            }
        }

        public int MinimumMustListInternalId { get; internal set; }
        public int MinimumMustListNodeInternalId { get; internal set; }
        public string Name { get; internal set; }
        public string Id { get; internal set; }
        public DateTime? ValidFrom { get; internal set; }
        public DateTime? ValidTill { get; internal set; }
        public string IdPath { get; internal set; }
        public int? SuperId { get; internal set; }
        public Flags Flags { get; internal set; }
        public string TextField { get; internal set; }
        public int? IntegerField { get; internal set; }
        public decimal? DecimalField { get; internal set; }
        public string TextField2 { get; internal set; }
        public int? IntegerField2 { get; internal set; }
        public decimal? DecimalField2 { get; internal set; }
        public string Note { get; internal set; }
        internal int? CustomerGroupId { get; set; }
        internal int? HeadquartersId { get; set; }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // Null ids become 0 through GetValueOrDefault. Nullable columns such as SuperId,
            // ValidFrom and the reserved fields keep null.
            MinimumMustListInternalId = dataReaderRow.GetIntValue("MinimumMustListInternalId").GetValueOrDefault();
            MinimumMustListNodeInternalId = dataReaderRow.GetIntValue("MinimumMustListNodeInternalId").GetValueOrDefault();
            Id = dataReaderRow.GetStringValue("Id", trim: true);
            Name = dataReaderRow.GetStringValue("Name", trim: true);
            ValidFrom = dataReaderRow.GetDateTimeValue("ValidFrom");
            ValidTill = dataReaderRow.GetDateTimeValue("ValidTill");
            IdPath = dataReaderRow.GetStringValue("IdPath", trim: true);
            SuperId = dataReaderRow.GetIntValue("SuperId");
            // A null FLAGS column yields a Flags built from 0.
            Flags = new Flags(dataReaderRow.GetIntValue("Flags").GetValueOrDefault());
            // TReserved maps to TextField, LReserved (an int) to IntegerField and NReserved (a
            // decimal) to DecimalField; the same pattern holds for the "2" columns.
            TextField = dataReaderRow.GetStringValue("TReserved", trim: true);
            IntegerField = dataReaderRow.GetIntValue("LReserved");
            DecimalField = dataReaderRow.GetDecimalValue("NReserved");
            TextField2 = dataReaderRow.GetStringValue("TReserved2", trim: true);
            IntegerField2 = dataReaderRow.GetIntValue("LReserved2");
            DecimalField2 = dataReaderRow.GetDecimalValue("NReserved2");
            CustomerGroupId = dataReaderRow.GetIntValue("CustomerGroupId");
            HeadquartersId = dataReaderRow.GetIntValue("HeadquartersId");
            Note = dataReaderRow.GetStringValue("Note", trim: true);
        }
    }

    public class MinimumMustListCollection : BusinessObjectCollection<MinimumMustListPrimaryKey, MinimumMustList>
    {
        private const string OnlyListingsForCustomerStatement = @"
         HierarchyNode
             join Hierarchy 
               on     Hierarchy.HIE_ID = HierarchyNode.HIE_ID
                  and Hierarchy.HIE_INTTYPE = @hierarchyIntType
                  @salesTeamCondition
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
                  and CustomerHQST.ST_ID = Hierarchy.ST_ID                    
             left outer join CustomerST
               on    CustomerST.CUS_ID = @customerId
                 and CustomerST.ST_ID = CustomerHQST.ST_ID
                 and CustomerST.CST_IDPath like CustomerHQST.CST_IDPath || '%'";
        /// <summary>
        /// Keeps nodes that are current by date and that apply to the customer in one of two ways.
        /// A node with a headquarters needs the customer under that headquarters (CustomerST
        /// matched). A node without a headquarters needs a current direct Cus2Hierarchy assignment.
        /// </summary>
        private const string DefaultConditionStatement = @"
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
        /// Selects only the key pair; the left joins can repeat a node, for example with several
        /// assignment rows, so distinct plus the grouping below keep one key per node. The current
        /// date comes from CurrentDateTime at construction time, not at load time.
        /// </summary>
        internal MinimumMustListCollection(Customer customer, IEnumerable<SalesTeam> salesTeams)
            : base("distinct HierarchyNode.HIE_ID, HierarchyNode.HIN_ID", 
                  OnlyListingsForCustomerStatement.Replace("@salesTeamCondition", GetSalesTeamsStatement(salesTeams)), 
                  DefaultConditionStatement,
                  new DbIntParameter("hierarchyIntType", MinimumMustList.IntType),
                  new DbIntParameter("customerId", customer.CustomerInternalId),
                  new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get()))
        {
            // Items are ordered by node name ascending.
            SetItemsOrder(new SortingDescription("HIN_Name", SortingDirection.Ascending));
            SetItemsGroup("HierarchyNode.HIE_ID, HierarchyNode.HIN_ID");
        }

        public MinimumMustList GetMinimumMustList(int minimumMustListInternalId, int minimumMustListNodeInternalId)
        {
            return GetObjectByInternalId(new MinimumMustListPrimaryKey(minimumMustListInternalId, minimumMustListNodeInternalId));
        }

        public MinimumMustList GetMinimumMustListAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// Builds the collection key from the HIE_ID and HIN_ID columns of each selected row; a
        /// null id becomes 0.
        /// </summary>
        internal override MinimumMustListPrimaryKey CreatePrimaryKey(DbDataReaderData dataReaderData)
        {
            return new MinimumMustListPrimaryKey(dataReaderData.GetIntValue("HIE_ID").GetValueOrDefault(),
                                            dataReaderData.GetIntValue("HIN_ID").GetValueOrDefault());
        }

        /// <summary>
        /// Each item costs its own single-row query through the MinimumMustList constructor.
        /// </summary>
        protected override MinimumMustList Load(MinimumMustListPrimaryKey primaryKey)
        {
            return new MinimumMustList(primaryKey.MinimumMustListId, primaryKey.MinimumMustListNodeId);
        }

        private static string GetSalesTeamsStatement(IEnumerable<SalesTeam> salesTeams)
        {
            // Builds a comma-separated id list with a trailing comma. For example, teams 3 and 7
            // give "3,7,", trimmed below to " and Hierarchy.ST_ID in (3,7)".
            var salesTeamsString = salesTeams.Aggregate("", (current, salesTeam) => current + salesTeam.SalesTeamInternalId + ",");
            // With no sales teams the join condition becomes always false (1 = 2), so the inner
            // join to Hierarchy returns no nodes and the collection is empty.
            return salesTeamsString == string.Empty
                       ? " and (1 = 2) "
                       : " and Hierarchy.ST_ID in (" + salesTeamsString.Remove(salesTeamsString.Length - 1) + ")";
        }
    }
}
