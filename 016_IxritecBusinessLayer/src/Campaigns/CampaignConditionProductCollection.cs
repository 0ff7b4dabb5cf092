using Ixritec.BusinessLayer.Infrastructure;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Campaigns
{
    /// <summary>
    /// Represents the collection of all campaign product conditions
    /// </summary>
    public class CampaignConditionProductCollection : BusinessObjectCollection<int, CampaignConditionProduct>
    {
        #region Private constants

        /// <summary>
        /// Columns that are common for all select statements when loading product identifiers.
        /// </summary>
        private const string ProductIdInSelect = @"MarkActConditionGroupProduct.PRD_ID as ProductId";

        /// <summary>
        /// The join for all product loading.
        /// </summary>
        private const string DataSourceStatement = @"
         MarkActConditionGroupProduct 
            join Product 
              on Product.PRD_ID = MarkActConditionGroupProduct.PRD_ID";

        /// <summary>
        /// The statement to limit the products by the campaign and group
        /// </summary>
        private const string OnlyGroupStatement = @"
         and MarkActConditionGroupProduct.MA_ID = @markActId
         and MarkActConditionGroupProduct.MACG_ID = @groupId";

        #endregion

        #region Private fields

        /// <summary>
        /// The campaign.
        /// </summary>
        private readonly Campaign _campaign;

        /// <summary>
        /// The campaign condition group.
        /// </summary>
        private readonly CampaignConditionGroup _campaignConditionGroup;

        #endregion
        
        #region Constructors

        /// <summary>
        /// Builds the list of products in one condition group of one campaign. Both identifiers are
        /// bound as parameters, so the campaign and the group must be loaded before this collection
        /// is created.
        /// </summary>
        internal CampaignConditionProductCollection(Campaign campaign, CampaignConditionGroup campaignConditionGroup)
            : base(
                  ProductIdInSelect, 
                  DataSourceStatement, 
                  OnlyGroupStatement,
                  new DbIntParameter("markActId", campaign.CampaignInternalId),
                  new DbIntParameter("groupId", campaignConditionGroup.CampaignConditionGroupInternalId))
        {
            this._campaign = campaign;
            this._campaignConditionGroup = campaignConditionGroup;
            // Sorts by product name until LoadItems replaces the order with the sorting builder's
            // orderings.
            this.SetItemsOrder(new List<SortingDescription>() { new SortingDescription(@"Product.PRD_Name", SortingDirection.Ascending) });
        }
        #endregion 

        #region Public methods

        /// <summary>
        /// Returns the <see cref="CampaignConditionProduct"/> object at the index specified
        /// </summary>
        /// <param name="index">The index in the collection</param>
        /// <returns>The object</returns>
        public CampaignConditionProduct GetCampaignConditionProductAtIndex(int index)
        {
            return this.GetObjectAtIndex(index);
        }

        /// <summary>
        /// Returns the <see cref="CampaignConditionProduct"/> object with the given internal identifier
        /// </summary>
        /// <param name="productInternalId">The object internal identifier</param>
        /// <returns>The object</returns>
        public CampaignConditionProduct GetCampaignConditionProduct(int productInternalId)
        {
            return this.GetObjectByInternalId(productInternalId);
        }

        /// <summary>
        /// Loads all items for the current collection and filter.
        /// </summary>
        /// <param name="filterBuilder">The filter to use</param>
        /// <param name="sortingBuilder">The sorting to use</param>
        /// <returns>Loaded items</returns>
        public IEnumerable<int> LoadItems(CampaignConditionProductCollectionFilterBuilder filterBuilder, CampaignProductSortingBuilder sortingBuilder)
        {
            // Sorting parameters from an earlier call are cleared first. Otherwise they would
            // build up across calls and be bound alongside the new sorting's parameters.
            ClearSortingParameter();
            foreach (var sortingParameter in sortingBuilder.GetDbParameters())
            {
                AddSortingParameter(sortingParameter);
            }
            // The sorting can reference tables outside the base join, so its join condition has to
            // be set along with its orderings before the query runs.
            SetJoinConditionStatement(sortingBuilder.GetJoinConditionStatement());
            SetItemsOrder(sortingBuilder.GetSortings());

            // The full-text filter is set up here, just before loading, so it reflects the search
            // terms as they stand at this point.
            filterBuilder.InitFullTextSearchFilter();
            return base.LoadItems(filterBuilder);
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Returns the <see cref="CampaignConditionProduct"/> object with the given primary key
        /// </summary>
        /// <param name="primaryKey">The primary key</param>
        /// <returns>The <see cref="CampaignConditionProduct"/> object</returns>
        protected override CampaignConditionProduct Load(int primaryKey)
        {
            // Each item reuses the campaign and group held by this collection; only the product
            // identifier varies.
            return new CampaignConditionProduct(_campaign, _campaignConditionGroup, primaryKey);
        }

        #endregion
    }
}
