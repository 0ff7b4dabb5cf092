using Ixritec.BusinessLayer.Infrastructure;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Campaigns
{
    /// <summary>
    /// Represents the collection of all campaign products
    /// </summary>
    public class CampaignProductCollection : BusinessObjectCollection<int, CampaignProduct>
    {
        #region Private constants

        /// <summary>
        /// Columns that are common for all select statements when loading product identifiers.
        /// </summary>
        private const string ProductIdInSelect = @"MarkActRow.PRD_ID as ProductId";

        /// <summary>
        /// The join for all product loading.
        /// </summary>
        private const string DataSourceStatement = @"
         MarkActRow 
            join Product 
              on Product.PRD_ID = MarkActRow.PRD_ID";
        
        /// <summary>
        /// The statement to limit the products by the campaign
        /// </summary>
        private const string OnlyCampaignStatement = @"
         AND MA_ID = @markActId";

        /// <summary>
        /// The statement to limit the products by the campaign group
        /// </summary>
        private const string OnlyCampaignGroupStatement = @"
         AND MAG_ID = @markActGroupId";

        /// <summary>
        /// The statement to limit the products by the null campaign group
        /// </summary>
        private const string OnlyNullCampaignGroupStatement = @"
         AND MAG_ID is null";
        #endregion

        #region Private fields

        /// <summary>
        /// The campaign.
        /// </summary>
        private readonly Campaign _campaign;
        #endregion

        #region Constructors
        /// <summary>
        /// A group identifier of -1 selects the products that belong to no group (MAG_ID is null).
        /// Any other value filters on that group. The group parameter is still bound when it is not
        /// used.
        /// </summary>
        internal CampaignProductCollection(Campaign campaign, CampaignProductGroup campaignProductGroup)
            : base(
                  ProductIdInSelect, 
                  DataSourceStatement,
                  OnlyCampaignStatement + ((campaignProductGroup.CampaignProductGroupInternalId.Equals(int.Parse("-1"))) ? OnlyNullCampaignGroupStatement : OnlyCampaignGroupStatement),
                  new DbIntParameter("markActId", campaign.CampaignInternalId),
                  new DbIntParameter("markActGroupId", campaignProductGroup.CampaignProductGroupInternalId))
        {
            this._campaign = campaign;
        }

        /// <summary>
        /// Covers every product in the campaign, whatever its group.
        /// </summary>
        internal CampaignProductCollection(Campaign campaign)
            : base(
                  ProductIdInSelect, 
                  DataSourceStatement,
                  OnlyCampaignStatement,
                  new DbIntParameter("markActId", campaign.CampaignInternalId))
        {
            this._campaign = campaign;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Returns the <see cref="CampaignProduct"/> object at the index specified
        /// </summary>
        /// <param name="index">The index in the collection</param>
        /// <returns>The object</returns>
        public CampaignProduct GetCampaignProductAtIndex(int index)
        {
            return this.GetObjectAtIndex(index);
        }

        /// <summary>
        /// Returns the <see cref="CampaignProduct"/> object with the given internal identifier
        /// </summary>
        /// <param name="productInternalId">The object internal identifier</param>
        /// <returns>The object</returns>
        public CampaignProduct GetCampaignProduct(int productInternalId)
        {
            return this.GetObjectByInternalId(productInternalId);
        }

        /// <summary>
        /// Loads all items for the current filter and sorting
        /// </summary>
        /// <returns>Loaded items</returns>
        public IEnumerable<int> LoadItems(CampaignProductSortingBuilder sortingBuilder)
        {
            // The sorting is reapplied on each load, replacing the earlier sorting parameters,
            // join and order.
            ApplySorting(sortingBuilder);
            return base.LoadItems();
        }

        /// <summary>
        /// Loads all items for the current collection and filter.
        /// </summary>
        /// <param name="filterBuilder">The filter to use</param>
        /// <param name="sortingBuilder">The sorting to use</param>
        /// <returns>Loaded items</returns>
        public IEnumerable<int> LoadItems(CampaignProductCollectionFilterBuilder filterBuilder, CampaignProductSortingBuilder sortingBuilder)
        {
            ApplySorting(sortingBuilder);

            // The full-text filter has to be initialised before the base load builds the query
            // from the filter.
            filterBuilder.InitFullTextSearchFilter();
            return base.LoadItems(filterBuilder);
        }

        #endregion
        #region Protected methods

        /// <summary>
        /// Returns the <see cref="CampaignProduct"/> object with the given primary key
        /// </summary>
        /// <param name="primaryKey">The primary key</param>
        /// <returns>The <see cref="CampaignProduct"/> object</returns>
        protected override CampaignProduct Load(int primaryKey)
        {
            // IsOrderable is checked against the campaign's draft order; a campaign without a
            // draft order gives a null order identifier and so no orderable items.
            return new CampaignProduct(primaryKey, _campaign.CampaignInternalId, _campaign.DocumentSettings?.TemporaryDocumentId);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Applies the sorting.
        /// </summary>
        /// <param name="sortingBuilder">The sorting builder.</param>
        private void ApplySorting(CampaignProductSortingBuilder sortingBuilder)
        {
            // Parameters are cleared before the new ones are added, so parameters from an earlier
            // sorting cannot linger.
            ClearSortingParameter();
            foreach (DbParameter sortingParameter in sortingBuilder.GetDbParameters())
            {
                AddSortingParameter(sortingParameter);
            }
            SetJoinConditionStatement(sortingBuilder.GetJoinConditionStatement());
            SetItemsOrder(sortingBuilder.GetSortings());
        }
        #endregion
    }
}
