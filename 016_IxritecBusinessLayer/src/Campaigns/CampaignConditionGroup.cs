/*
 * Loads one condition group of a campaign from MarkActConditionGroup by campaign id and group id
 * when it is constructed, and throws RecordNotFoundException if no row matches. Its products and
 * scales are built lazily on first access by collections that receive this group and its campaign.
 * A scale campaign group is prepared only for scaled campaigns. CheckIfExists runs a lighter query
 * that tests for the row without loading the group.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Campaigns
{
	public class CampaignConditionGroup
	{
		private const string CampaignConditionGroupStatement = @"
         select MarkActConditionGroup.MACG_Name as Name,
                MarkActConditionGroup.MACG_MinQty as MinimalQuantity,
                MarkActConditionGroup.MACG_MinQtyUnit as MinimalQuantityUnit,
                MarkActConditionGroup.MAG_ID as CampaignGroupInternalId
         from MarkActConditionGroup
         where MarkActConditionGroup.MA_ID = @maId
           and MarkActConditionGroup.MACG_ID = @groupId";

		private const string CampaignConditionGroupCheckCampaignStatement = @"
         select 1
         from MarkActConditionGroup
         where MarkActConditionGroup.MA_ID = @maId
           and MarkActConditionGroup.MACG_ID = @groupId";

		private readonly Campaign _campaign;
		private readonly Lazy<CampaignConditionProductCollection> _campaignConditionProductCollection;
		private readonly Lazy<CampaignConditionGroupScaleCollection> _campaignConditionGroupScaleCollection;

		/// <summary>
		/// Not readonly because it is assigned in FillFieldsFromDataReader. It stays null for
		/// campaigns that are not scaled.
		/// </summary>
		private Lazy<CampaignProductGroup> _scaleCampaignGroup;

		internal CampaignConditionGroup(Campaign campaign, int groupInternalId)
		{
			_campaign = campaign;
			CampaignConditionGroupInternalId = groupInternalId;

			using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(CampaignConditionGroupStatement, true,
				new DbIntParameter("maId", campaign.CampaignInternalId),
				new DbIntParameter("groupId", groupInternalId)))
			{
				if (dataReaderRow == null)
					throw new RecordNotFoundException();

				FillFieldsFromDataReader(dataReaderRow);
			}

			// The Lazy wrappers only capture the delegates here. The collections are created on
			// the first read of CampaignConditionProducts or Scales, after this group's fields are
			// already filled.
			_campaignConditionProductCollection = new Lazy<CampaignConditionProductCollection>(() => new CampaignConditionProductCollection(campaign, this));
			_campaignConditionGroupScaleCollection = new Lazy<CampaignConditionGroupScaleCollection>(() => new CampaignConditionGroupScaleCollection(campaign, this));
		}

		internal Campaign Campaign => _campaign;

		public int CampaignConditionGroupInternalId { get; }

		public string Name { get; private set; }

		public int? MinimalQuantity { get; private set; }

		public string UnitName { get; private set; }

		/// <summary>
		/// Returns null when the campaign is not scaled, or when the row had no group id.
		/// </summary>
		public CampaignProductGroup ScaleCampaignGroup => _scaleCampaignGroup?.Value;

		public CampaignConditionProductCollection CampaignConditionProducts => _campaignConditionProductCollection.Value;

		public CampaignConditionGroupScaleCollection Scales => _campaignConditionGroupScaleCollection.Value;

		internal static bool CheckIfExists(Campaign campaign, int groupInternalId)
		{
			using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(CampaignConditionGroupCheckCampaignStatement, true,
				new DbIntParameter("maId", campaign.CampaignInternalId),
				new DbIntParameter("groupId", groupInternalId)))
			{
				// Only the presence of a row matters; the selected constant is never read.
				return dataReaderRow != null;
			}
		}

		private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
		{
			Name = dataReaderRow.GetStringValue("Name", true);
			MinimalQuantity = dataReaderRow.GetIntValue("MinimalQuantity");
			UnitName = dataReaderRow.GetStringValue("MinimalQuantityUnit", true);

			if (_campaign.Type == CampaignType.Scaled)
			{
				// The id is copied into a local before the lambda captures it, because the reader
				// is disposed when the constructor's using block ends.
				var scaleCampaignGroupInternalId = dataReaderRow.GetIntValue("CampaignGroupInternalId");
				_scaleCampaignGroup = new Lazy<CampaignProductGroup>(() => scaleCampaignGroupInternalId == null ? null : new CampaignProductGroup(_campaign, scaleCampaignGroupInternalId.Value));
			}
		}
	}
}
