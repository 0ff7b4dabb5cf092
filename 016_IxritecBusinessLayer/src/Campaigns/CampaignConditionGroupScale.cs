/*
 * Loads one quantity scale of a campaign condition group, identified by campaign id, group id and
 * scale id, when it is constructed. It reads the scale quantity and unit, and throws
 * RecordNotFoundException when no row matches.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Campaigns
{
	public class CampaignConditionGroupScale
	{
		private const string CampaignConditionGroupScaleStatement = @"
         select MarkActConditionGroupScale.MACGS_ScaleQty as ScaleQty,
              MarkActConditionGroupScale.MACGS_ScaleUnit as ScaleUnit
           from MarkActConditionGroupScale
          where MarkActConditionGroupScale.MA_ID = @ma_id
            and MarkActConditionGroupScale.MACG_ID = @group_Id
            and MarkActConditionGroupScale.MACGS_ID = @scale_Id";

		public CampaignConditionGroupScale(Campaign campaign, int campaignConditionGroupInternalId, int scaleId)
		{
			// Only the ids are kept, not the Campaign object itself.
			CampaignInternalId = campaign.CampaignInternalId;
			CampaignConditionGroupInternalId = campaignConditionGroupInternalId;
			CampaignConditionGroupScaleInternalId = scaleId;

			using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(CampaignConditionGroupScaleStatement, true,
				new DbIntParameter("ma_id", campaign.CampaignInternalId),
				new DbIntParameter("group_Id", campaignConditionGroupInternalId),
				new DbIntParameter("scale_Id", scaleId)))
			{
				if (dataReaderRow == null)
					throw new RecordNotFoundException();

				FillFieldsFromDataReader(dataReaderRow);
			}
		}

		public int Quantity { get; private set; }

		public string UnitName { get; private set; }

		public int CampaignConditionGroupInternalId { get; }

		public int CampaignConditionGroupScaleInternalId { get; }

		internal int CampaignInternalId { get; }

		private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
		{
			// A null scale quantity becomes 0, so Quantity is always defined.
			Quantity = dataReaderRow.GetIntValue("ScaleQty") ?? 0;
			UnitName = dataReaderRow.GetStringValue("ScaleUnit", true);
		}
	}
}
