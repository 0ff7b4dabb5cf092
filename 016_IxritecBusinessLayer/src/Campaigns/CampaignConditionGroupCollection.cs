/*
 * Lists a campaign's condition groups, keyed by MACG_ID and restricted to that campaign's MA_ID.
 * The items are ordered by group name, and each one is built on demand by Load as a
 * CampaignConditionGroup. The campaign's minimal quantity and unit are copied onto the collection
 * when it is constructed.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Campaigns
{
	public class CampaignConditionGroupCollection : BusinessObjectCollection<int, CampaignConditionGroup>
	{
		private const string DataSourceStatement = @"
         MarkActConditionGroup";

		private const string OnlyCampaignStatement = @"
         and MarkActConditionGroup.MA_ID = @markActId";

		private readonly Campaign _campaign;

		internal CampaignConditionGroupCollection(Campaign campaign)
			: base("MarkActConditionGroup.MACG_ID", DataSourceStatement, OnlyCampaignStatement, new DbIntParameter("markActId", campaign.CampaignInternalId))
		{
			_campaign = campaign;
			// These values are read once here, so they reflect the campaign's values at the time
			// the collection was created.
			MinimalQuantity = campaign.MinimalQuantity;
			UnitName = campaign.MinimalQuantityUnit;

			SetItemsOrder(new List<SortingDescription> { new SortingDescription("MarkActConditionGroup.MACG_Name", SortingDirection.Ascending) });
		}

		public int? MinimalQuantity { get; }

		public string UnitName { get; }

		public CampaignConditionGroup GetCampaignConditionGroupAtIndex(int index)
		{
			return GetObjectAtIndex(index);
		}

		public CampaignConditionGroup GetCampaignConditionGroup(int campaignConditionGroupInternalId)
		{
			return GetObjectByInternalId(campaignConditionGroupInternalId);
		}

		/// <summary>
		/// Hides the base LoadItems so callers can pass only a condition-group filter builder.
		/// </summary>
		public new IEnumerable<int> LoadItems(CampaignConditionGroupCollectionFilterBuilder filterBuilder)
		{
			return base.LoadItems(filterBuilder);
		}

		protected override CampaignConditionGroup Load(int primaryKey)
		{
			return new CampaignConditionGroup(_campaign, primaryKey);
		}
	}
}
