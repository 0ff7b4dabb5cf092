/*
 * Lists the sales teams that have at least one user with a device whose DEV_FLAGS has bit 2 set.
 * Teams are keyed by SalesTeam.ST_ID and ordered by UST_SeqNo, then by ST_Name. The base
 * collection receives the key column, the source text and an extra condition. The internal
 * constructor appends a join on CodelistST, so only teams attached to one codelist item remain.
 * Load turns a key into a SalesTeam through that class's constructor whenever the base asks for an
 * object.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.SalesTeams
{
    public class SalesTeamCollection : BusinessObjectCollection<int, SalesTeam>
    {
        #region Constants

        /// <summary>
        /// Inner joins mean a team with no user, or whose users have no device row, never appears.
        /// </summary>
        private const string DataSourceStatement = @"
        SalesTeam
   join User_tabst
     on User_tabst.ST_ID = SalesTeam.ST_ID
   join Devices
     on Devices.USR_ID = User_tabst.USR_ID";

        /// <summary>
        /// Starts with "and", so it is appended after other conditions. The mask keeps flags with
        /// bit 2 set: 6 (binary 110) passes, 5 (binary 101) does not.
        /// </summary>
        private const string DefaultConditionStatement = @"
         and (Devices.DEV_FLAGS & 2) = 2";

        private const string OnlyCodelistSalesTeamStatement = @"
            join CodelistST
              on CodelistST.CL_ID = @clId
             and CodelistST.CL_KEY = @clKey             
             and CodelistST.ST_ID = SalesTeam.ST_ID";

        #endregion
        
        
        public SalesTeamCollection() : base("SalesTeam.ST_ID", DataSourceStatement, DefaultConditionStatement)
        {
            // Teams are sorted by their sequence number first, and ties are broken by team name.
            this.SetItemsOrder(new SortingDescription[]
            {
                new SortingDescription("UST_SeqNo", SortingDirection.Ascending),
                new SortingDescription("ST_Name", SortingDirection.Ascending)
            });
        }

        /// <summary>
        /// Binds clKey to the item's own internal id and clId to its codelist's internal id.
        /// </summary>
        internal SalesTeamCollection(CodelistItem codelistItem) : base("SalesTeam.ST_ID", DataSourceStatement + OnlyCodelistSalesTeamStatement, DefaultConditionStatement, 
            new DbIntParameter("clKey", codelistItem.CodelistItemInternalId), new DbIntParameter("clId", codelistItem.CodelistInternalId))
        {
            this.SetItemsOrder(new SortingDescription[]
            {
                new SortingDescription("UST_SeqNo", SortingDirection.Ascending),
                new SortingDescription("ST_Name", SortingDirection.Ascending)
            });
        }

        public SalesTeam GetSalesTeam(int salesTeamInternalId)
        {
            return GetObjectByInternalId(salesTeamInternalId);
        }

        public SalesTeam GetSalesTeamAtIndex(int index)
        {
            return this.GetObjectAtIndex(index);
        }

        /// <summary>
        /// Hides the base LoadItems so callers must pass a sales-team filter builder. It returns
        /// the keys of the matching teams.
        /// </summary>
        public new IEnumerable<int> LoadItems(SalesTeamCollectionFilterBuilder filterBuilder)
        {
            return base.LoadItems(filterBuilder);
        }

        protected override SalesTeam Load(int primaryKey)
        {
            return new SalesTeam(primaryKey);
        }
    }
}
