/*
 * Loads one product group of a campaign. This is either a named group from MarkActGroup or, for
 * the reserved default id, the campaign-level quantity limits from MarkAct. It fills the name, the
 * maximal quantity and its unit, and for scaled campaigns it prepares a lazily loaded condition
 * group. The product and scale collections are built lazily and receive this group. CheckIfExists
 * lets callers test an id first, because the constructor throws RecordNotFoundException when no
 * row is found.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;


namespace Ixritec.BusinessLayer.Campaigns
{
    public class CampaignProductGroup
    {
        private readonly Lazy<CampaignProductCollection> _campaignProductCollection;
        private readonly Lazy<CampaignGroupScaleCollection> _campaignGroupScaleCollection;

        private readonly Campaign _campaign;

        /// <summary>
        /// The subquery picks one condition group linked to this group and campaign; limit 1 takes
        /// a single id if several exist, and it yields null if none do.
        /// </summary>
        private const string CampaignProductGroupStatement =
          "\r\n         select MarkActGroup.MAG_Name as Name,\r\n                MarkActGroup.MAG_MaxQty as MaximalQuantity,\r\n                MarkActGroup.MAG_MaxQtyUnit as MaximalQuantityUnit," +
          "\r\n                (select MACG_ID" +
          "\r\n                from MarkActConditionGroup" +
          "\r\n                  where MarkActConditionGroup.MAG_ID = MarkActGroup.MAG_ID " +
          "\r\n                   and MarkActConditionGroup.MA_ID = @maId " +
          "\r\n               limit 1) as CampaignConditionGroupInternalId " +
          "\r\n           from MarkActGroup\r\n          where MarkActGroup.MA_ID = @maId\r\n            and MarkActGroup.MAG_ID = @groupId";

        /// <summary>
        /// The default group has no row of its own, so name and condition group are null and the
        /// quantity limit comes from the campaign itself.
        /// </summary>
        private const string CampaignProductDefaultGroupStatement =
           "\r\n         select null as Name,\r\n                MarkAct.MA_CampaignProductsMaxQty as MaximalQuantity,\r\n                MarkAct.MA_CampaignProductsMaxQtyUnit as MaximalQuantityUnit,\r\n                null as CampaignConditionGroupInternalId  " +
           "\r\n          from MarkAct\r\n         where MarkAct.MA_ID = @maId";

        private const string CampaignProductGroupCheckCampaignStatement =
           "\r\n         select 1\r\n         from MarkActGroup\r\n         where MarkActGroup.MA_ID = @maId\r\n           and MarkActGroup.MAG_ID = @groupId";

        internal CampaignProductGroup(Campaign campaign, int groupInternalId)
        {
            _campaign = campaign;
            CampaignProductGroupInternalId = groupInternalId;

            // DefaultGroup is the string "-1"; that id selects the campaign-level query instead of
            // a MarkActGroup lookup.
            if (groupInternalId.Equals(int.Parse(CampaignProductGroupCollection.DefaultGroup)))
            {
                using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(CampaignProductDefaultGroupStatement, true,
                          new DbIntParameter[] { new DbIntParameter("maId", campaign.CampaignInternalId) }))
                {
                    if (dataReaderRow == null)
                    {
                        throw new RecordNotFoundException();
                    }

                    FillFieldsFromDataReader(dataReaderRow);
                }

            }
            else
            {
                using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(CampaignProductGroupStatement, true,
                          new DbIntParameter[] { new DbIntParameter("maId", campaign.CampaignInternalId), new DbIntParameter("groupId", groupInternalId) }))
                {
                    if (dataReaderRow == null)
                    {
                        throw new RecordNotFoundException();
                    }
                    FillFieldsFromDataReader(dataReaderRow);
                }
            }
            // Created after the fields are loaded; the lambdas capture the campaign and this
            // instance, so the collections query only when first read.
            _campaignProductCollection = new Lazy<CampaignProductCollection>(() =>
            {
                return new CampaignProductCollection(campaign, this);
            });

            _campaignGroupScaleCollection = new Lazy<CampaignGroupScaleCollection>(() =>
            {
                return new CampaignGroupScaleCollection(this);
            });
        }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            Name = dataReaderRow.GetStringValue("Name", true);

            MaximalQuantity = dataReaderRow.GetIntValue("MaximalQuantity");

            UnitName = dataReaderRow.GetStringValue("MaximalQuantityUnit", true);

            // Only scaled campaigns get a lazy condition group; for other campaign types the field
            // stays unassigned.
            if (_campaign.Type == CampaignType.Scaled)
            {
                // Read now, while the reader is open; the lambda captures only this value, so it
                // stays usable after the reader is disposed.
                int? scaleCampaignGroupInternalId = dataReaderRow.GetIntValue("CampaignConditionGroupInternalId");

                _scaleCampaignGroup = new Lazy<CampaignConditionGroup>(() =>
                {
                    // The default group always lands here, because its query selects null for the
                    // condition group id.
                    if (!scaleCampaignGroupInternalId.HasValue)
                    {
                        return null;
                    }
                    return new CampaignConditionGroup(_campaign, scaleCampaignGroupInternalId.Value);
                });
            }
        }

        internal Campaign Campaign => _campaign;

        public int CampaignProductGroupInternalId { get; }

        public string Name { get; private set; }

        public int? MaximalQuantity { get; private set; }

        public string UnitName { get; private set; }

        private Lazy<CampaignConditionGroup> _scaleCampaignGroup;

        public CampaignConditionGroup ScaleCampaignGroup
        {
            get
            {
                return _scaleCampaignGroup.Value;
            }
        }

        public CampaignProductCollection CampaignProducts
        {
            get
            {
                return _campaignProductCollection.Value;
            }
        }

        public CampaignGroupScaleCollection Scales
        {
            get
            {
                return _campaignGroupScaleCollection.Value;
            }
        }

        /// <summary>
        /// The default id counts as existing without a query, even when the campaign has no
        /// ungrouped rows.
        /// </summary>
        internal static bool CheckIfExists(Campaign campaign, int groupInternalId)
        {
            var result = groupInternalId.Equals(int.Parse(CampaignProductGroupCollection.DefaultGroup));
            if (!result)
            {
                using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(CampaignProductGroupCheckCampaignStatement, true,
                       new DbIntParameter[] { new DbIntParameter("maId", campaign.CampaignInternalId), new DbIntParameter("groupId", groupInternalId) }))
                {
                    // Any returned row proves that the group belongs to this campaign.
                    result = dataReaderRow != null;
                }
            }

            return result;
        }
    }
}
