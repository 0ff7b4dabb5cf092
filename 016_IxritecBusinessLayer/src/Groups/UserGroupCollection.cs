/*
 * Lists the ids of user groups that are linked to one sales team through GroupDefinitionST and are
 * valid today, and builds a UserGroup for each id. The sales team id and the user group type are
 * bound as parameters at construction. An optional GroupCollectionFilterBuilder narrows the list
 * further.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.BusinessLayer.Groups
{
    /// <summary>
    /// The user groups of a sales team valid today.
    /// </summary>
    public class UserGroupCollection : BusinessObjectCollection<int, UserGroup>
    {
        private const string DataSourceStatement = @"
         GroupDefinition
         join GroupDefinitionST
           on GroupDefinitionST.GRP_ID = GroupDefinition.GRP_ID";

        /// <summary>
        /// Open dates count as today, so a group with neither GRP_FROM nor GRP_TILL is always
        /// valid.
        /// </summary>
        private const string ValidUserGroupsOfSalesTeamStatement = @"
         and GroupDefinitionST.ST_ID = @salesTeamId
         and GroupDefinition.GRP_INTTYPE = @groupType
         and date(Coalesce(GroupDefinition.GRP_FROM, date('now', 'localtime'))) <= date('now', 'localtime')
         and date(Coalesce(GroupDefinition.GRP_TILL, date('now', 'localtime'))) >= date('now', 'localtime')";

        /// <summary>
        /// salesTeam is dereferenced here, so it must not be null.
        /// </summary>
        public UserGroupCollection(SalesTeam salesTeam)
            : base(@"GroupDefinition.GRP_ID as GroupId", DataSourceStatement, ValidUserGroupsOfSalesTeamStatement,
                   new DbIntParameter("salesTeamId", salesTeam.SalesTeamInternalId),
                   new DbIntParameter("groupType", (int)GroupType.User))
        {
        }

        public IEnumerable<int> LoadItems(GroupCollectionFilterBuilder filterBuilder)
        {
            return base.LoadItems(filterBuilder);
        }

        protected override UserGroup Load(int primaryKey)
        {
            return new UserGroup(primaryKey);
        }
    }
}
