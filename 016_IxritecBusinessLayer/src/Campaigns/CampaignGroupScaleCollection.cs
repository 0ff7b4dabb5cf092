using Ixritec.BusinessLayer.Infrastructure;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Campaigns
{
    /// <summary>
    /// Represents the collection of all scales of a campaign group
    /// </summary>
    public class CampaignGroupScaleCollection : BusinessObjectCollection<int, CampaignGroupScale>
    {
        #region Private constants

        /// <summary>
        /// Columns that are common for all select statements when loading scale identifiers.
        /// </summary>
        private const string ScaleIdInSelect = @"MarkActGroupScale.MAGS_ID as ScaleId";

        /// <summary>
        /// The data source for all scale loading.
        /// </summary>
        private const string DataSourceStatement = @"MarkActGroupScale";

        /// <summary>
        /// The statement to limit the scales by the group
        /// </summary>
        private const string OnlyGroupStatement = @"
         and MarkActGroupScale.MAG_ID = @groupId
         and @groupId is not null";

        #endregion

        #region Private fields

        /// <summary>
        /// The campaign group internal identifier.
        /// </summary>
        private readonly int _campaignGroupInternalId;
        #endregion

        #region Constructors

        /// <summary>
        /// The group identifier is bound once here and kept for loading each scale. Scales are
        /// ordered by ascending quantity, smallest scale first.
        /// </summary>
        internal CampaignGroupScaleCollection(CampaignProductGroup group)
            : base(
                  ScaleIdInSelect,
                  DataSourceStatement, 
                  OnlyGroupStatement,
                  new DbIntParameter("groupId", group.CampaignProductGroupInternalId))
        {
            this._campaignGroupInternalId = group.CampaignProductGroupInternalId;
            this.SetItemsOrder(new List<SortingDescription>() { new SortingDescription(@"MarkActGroupScale.MAGS_ScaleQty", SortingDirection.Ascending) });
        }
        #endregion 

        #region Public methods

        /// <summary>
        /// Returns the <see cref="CampaignGroupScale"/> object at the index specified
        /// </summary>
        /// <param name="index">The index in the collection</param>
        /// <returns>The object</returns>
        public CampaignGroupScale GetCampaignGroupScaleAtIndex(int index)
        {
            return this.GetObjectAtIndex(index);
        }

        /// <summary>
        /// Returns the <see cref="CampaignGroupScale"/> object with the given internal identifier
        /// </summary>
        /// <param name="scaleInternalId">The object internal identifier</param>
        /// <returns>The object</returns>
        public CampaignGroupScale GetCampaignGroupScale(int scaleInternalId)
        {
            return this.GetObjectByInternalId(scaleInternalId);
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Returns the <see cref="CampaignGroupScale"/> object with the given primary key
        /// </summary>
        /// <param name="primaryKey">The primary key</param>
        /// <returns>The <see cref="CampaignGroupScale"/> object</returns>
        protected override CampaignGroupScale Load(int primaryKey)
        {
            // The primary key is the scale identifier, and it is looked up inside the group this
            // collection was built for.
            return new CampaignGroupScale(_campaignGroupInternalId, primaryKey);
        }

        #endregion
    }
}
