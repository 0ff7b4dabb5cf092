/*
 * Lists the scales of one condition group, restricted by both the campaign id and the group id and
 * ordered by scale quantity. Each item is built on demand by Load from the ScaleId key together
 * with the owning group's id.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Campaigns
{
	public class CampaignConditionGroupScaleCollection : BusinessObjectCollection<int, CampaignConditionGroupScale>
	{
		/// <summary>
		/// This is the key expression handed to the base collection, aliased as ScaleId. The
		/// condition-group collection instead passes a bare column.
		/// </summary>
		private const string ScaleIdInSelect = "MarkActConditionGroupScale.MACGS_ID as ScaleId";
		private const string DataSourceStatement = "MarkActConditionGroupScale";

		private const string OnlyGroupStatement = @"
         and MarkActConditionGroupScale.MA_ID = @markActId
         and MarkActConditionGroupScale.MACG_ID = @groupId";

		private readonly Campaign _campaign;
		private readonly CampaignConditionGroup _campaignConditionGroup;

		internal CampaignConditionGroupScaleCollection(Campaign campaign, CampaignConditionGroup campaignConditionGroup) 
			: base(ScaleIdInSelect, DataSourceStatement, OnlyGroupStatement, 
				  new DbIntParameter("markActId", campaign.CampaignInternalId), 
				  new DbIntParameter("groupId", campaignConditionGroup.CampaignConditionGroupInternalId))
		{
			_campaign = campaign;
			_campaignConditionGroup = campaignConditionGroup;

			// Ascending quantity puts the smallest step first. For scales with quantities 10, 5
			// and 20, index 0 is the scale with 5.
			SetItemsOrder(new List<SortingDescription> { new SortingDescription("MarkActConditionGroupScale.MACGS_ScaleQty", SortingDirection.Ascending) });
		}

		public CampaignConditionGroupScale GetCampaignConditionGroupScaleAtIndex(int index)
		{
			return GetObjectAtIndex(index);
		}

		public CampaignConditionGroupScale GetCampaignConditionGroupScale(int scaleInternalId)
		{
			return GetObjectByInternalId(scaleInternalId);
		}

		protected override CampaignConditionGroupScale Load(int primaryKey)
		{
			// Only the group's id is passed on; the scale does not hold a reference to the group.
			return new CampaignConditionGroupScale(_campaign, _campaignConditionGroup.CampaignConditionGroupInternalId, primaryKey);
		}
	}
}
