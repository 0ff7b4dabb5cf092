/*
 * Lists the ids of customer groups whose GRP_FROM to GRP_TILL span contains today's local date,
 * and builds a CustomerGroup for each id. The constructor passes the base collection the id
 * column, the table, the fixed conditions and the group type parameter. Callers may narrow the
 * list with a GroupCollectionFilterBuilder.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Groups
{
    /// <summary>
    /// The customer groups valid today.
    /// </summary>
    public class CustomerGroupCollection : BusinessObjectCollection<int, CustomerGroup>
    {
        private const string DataSourceStatement = @"
         GroupDefinition";

        /// <summary>
        /// A missing GRP_FROM or GRP_TILL is replaced by today, so open ends always pass, while a
        /// GRP_TILL of yesterday drops the group.
        /// </summary>
        private const string ValidCustomerGroupsStatement = @"
         and GroupDefinition.GRP_INTTYPE = @groupType
         and date(Coalesce(GroupDefinition.GRP_FROM, date('now', 'localtime'))) <= date('now', 'localtime')
         and date(Coalesce(GroupDefinition.GRP_TILL, date('now', 'localtime'))) >= date('now', 'localtime')";

        public CustomerGroupCollection()
            : base(@"GroupDefinition.GRP_ID as GroupId", DataSourceStatement, ValidCustomerGroupsStatement,
                   new DbIntParameter("groupType", (int)GroupType.Customer))
        {
        }

        public IEnumerable<int> LoadItems(GroupCollectionFilterBuilder filterBuilder)
        {
            return base.LoadItems(filterBuilder);
        }

        protected override CustomerGroup Load(int primaryKey)
        {
            return new CustomerGroup(primaryKey);
        }
    }
}
