/*
 * Lists a campaign's product groups, keyed by MarkActGroupInternalId and ordered by name, and
 * creates each group object on demand through Load. The data source unions the campaign's real
 * groups with a synthetic row whose id is -1. That row stands for the campaign rows that belong to
 * no group.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;


namespace Ixritec.BusinessLayer.Campaigns
{
    public class CampaignProductGroupCollection : BusinessObjectCollection<int, CampaignProductGroup>
    {
        /// <summary>
        /// Must match the -1 literal in DataSourceStatement, and CampaignProductGroup parses it to
        /// recognise the default group.
        /// </summary>
        internal const string DefaultGroup = "-1";

        private readonly Campaign _campaign;

        /// <summary>
        /// The -1 row appears only when at least one product row of the campaign has a null group;
        /// otherwise the list holds only real groups.
        /// </summary>
        private const string DataSourceStatement =
           "\r\n         (select -1 as MarkActGroupInternalId,\r\n                 null as Name\r\n            from MarkAct\r\n           where MarkAct.MA_ID = @markActId\r\n             and exists(select 1\r\n                          from MarkActRow\r\n                         where MarkActRow.MA_ID = MarkAct.MA_ID\r\n                           and MarkActRow.MAG_ID is null)" +
           "\r\n          union" +
           "\r\n          select MarkActGroup.MAG_ID as MarkActGroupInternalId,\r\n                 MarkActGroup.MAG_Name as Name" +
           "\r\n            from MarkActGroup\r\n           where MarkActGroup.MA_ID = @markActId)";

        internal CampaignProductGroupCollection(Campaign campaign)
            : base("MarkActGroupInternalId", DataSourceStatement, string.Empty,
                   new DbParameter[] { new DbIntParameter("markActId", campaign.CampaignInternalId) })
        {
            _campaign = campaign;
            // Orders items by the Name column of the data source; the default group's name there
            // is null.
            SetItemsOrder(new List<SortingDescription> { new SortingDescription("Name", SortingDirection.Ascending) });
        }

        public CampaignProductGroup GetCampaignProductGroupAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        public CampaignProductGroup GetCampaignProductGroup(int campaignProductGroupInternalId)
        {
            return GetObjectByInternalId(campaignProductGroupInternalId);
        }

        /// <summary>
        /// Loads the campaign product group with the specified internal ID.
        /// </summary>
        protected override CampaignProductGroup Load(int primaryKey)
        {
            // The stored campaign is passed so the group can query with its id; a key of -1 makes
            // the group load campaign-level limits.
            return new CampaignProductGroup(_campaign, primaryKey);
        }
    }
}
