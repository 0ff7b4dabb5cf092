/*
 * Answers campaign questions about one order by running SQL against the TemporaryOrderItem rows
 * stored under the order's TemporaryOrderInternalId. The SQL constants are built by string
 * concatenation. A header query, a per-condition-group query and a per-product query each count
 * how many times the ordered condition products meet a minimum quantity. Wrapper statements then
 * combine those counts by min, sum or max. Campaign, condition group and product group objects are
 * created on first request and cached in lists on the instance, so repeated lookups for one order
 * reuse the same objects. Usage counts derived from campaign product quantities are recorded for
 * draft orders and removed for final orders.
 */
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Campaigns.Repository;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Pricing;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Settings;
using Ixritec.BusinessLayer.Products;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Documents.Orders.Repository
{
    /// <summary>
    /// One instance is bound to a single order, and its caches live only as long as the instance.
    /// </summary>
    internal class CampaignOrderRepository
    {
        #region Constants

        /// <summary>
        /// Placeholder token embedded in CheckForCampaignOrderRowsJoinsStatement. It is not SQL,
        /// and nothing in this class replaces it, so whoever runs that statement must substitute
        /// the token first.
        /// </summary>
        internal const string MacroSpecificAvailableCampaignTypes = "%MACRO_SPECIFICCAMPTYPE%";

        internal const string CheckForCampaignOrderRowsJoinsStatement = @"
         left outer join MarkAct
           on MarkAct.MA_ID = OrderRow.MA_ID 
         and (MarkAct.MA_WholesalerBuyingPeriodStart is not null and date(MarkAct.MA_WholesalerBuyingPeriodStart) <= date(@dateForOnlyOrderCampaign)) 
         and (MarkAct.MA_WholesalerBuyingPeriodEnd is not null and date(MarkAct.MA_WholesalerBuyingPeriodEnd) >= date(@dateForOnlyOrderCampaign))
           " + MacroSpecificAvailableCampaignTypes + @"
         left outer join MarkActRow
           on OrderRow.ORDR_CampaignProduct = 1
          and MarkActRow.MA_ID = MarkAct.MA_ID
          and MarkActRow.PRD_ID = OrderRow.PRD_ID
         left outer join MarkActConditionGroupProduct
           on OrderRow.ORDR_CampaignProduct = 0
          and MarkActConditionGroupProduct.MA_ID = MarkAct.MA_ID
          and MarkActConditionGroupProduct.PRD_ID = OrderRow.PRD_ID";

        /// <summary>
        /// Starts with "and" so it can be appended to an existing where clause built on the joins
        /// above. It keeps rows with no campaign, and rows whose product was found in the matching
        /// campaign or condition table.
        /// </summary>
        internal const string CheckForCampaignOrderRowsAvailableStatement = @"
         and (   OrderRow.MA_ID is null
              or MarkActRow.PRD_ID is not null
              or MarkActConditionGroupProduct.PRD_ID is not null)";

        /// <summary>
        /// Starts with "or" and is the complement of the available filter. It selects rows that
        /// name a campaign but matched neither a campaign product row nor a condition group
        /// product, for example because the buying period excluded the campaign.
        /// </summary>
        internal const string CheckForCampaignOrderRowsUnavailableStatement = @"
         or (    OrderRow.MA_ID is not null
             and MarkActRow.PRD_ID is null
             and MarkActConditionGroupProduct.PRD_ID is null)";

        /// <summary>
        /// Same number the SQL below returns as its "no limit" value. The Get methods compare the
        /// query result against int.Parse of this string and map a match to null.
        /// </summary>
        private const string MaxInt = "999999999";

        /// <summary>
        /// Counts how many times the campaign header's minimum quantity is met by the ordered
        /// condition products. A null or zero minimum yields the no-limit sentinel, and the join
        /// condition then also keeps items out. Quantities are converted to the minimum's unit as
        /// Quantity * EachesPerUoM / PPU_Qty. The 1.0000 factor forces decimal division. For
        /// example, 3 units of 12 eaches in a pack of 6 gives 6; with a minimum of 4, 6 / 4 = 1.5
        /// is cast to 1. If no items match, coalesce returns 0.
        /// </summary>
        private const string MaxCampaignProductHeaderStatement = @"
         select case when coalesce(MarkActHeader.MA_ConditionProductsMinQty, 0) = 0
                  then 999999999
                  else coalesce(cast(sum(1.0000 * TemporaryOrderItem.Quantity * TemporaryOrderItem.EachesPerUoM / ProdPackUMin.PPU_Qty) / MarkActHeader.MA_ConditionProductsMinQty as int), 0) 
                end as Result
           from MarkAct as MarkActHeader
                left outer join TemporaryOrderItem
                  on TemporaryOrderItem.OrderInternalId = @orderInternalId
                 and TemporaryOrderItem.CampaignInternalId = MarkActHeader.MA_ID
                 and TemporaryOrderItem.CampaignItemType = 'ConditionProduct'
                 and coalesce(MarkActHeader.MA_ConditionProductsMinQty, 0) > 0
                left outer join ProdPackU as ProdPackUMin
                     on ProdPackUMin.PRD_ID = TemporaryOrderItem.ProductInternalId
                    and ProdPackUMin.PPU_Name = MarkActHeader.MA_ConditionProductsMinQtyUnit
          where MarkActHeader.MA_ID = @campaignInternalId";

        /// <summary>
        /// Produces one row per condition group. ResultWithoutProducts is the group-level count,
        /// computed like the header count against MACG_MinQty, or the sentinel when the group has
        /// no minimum. Result is the lower of that count and the smallest per-product count from
        /// MinProductItems. When the group has no minimum, Result is the per-product count alone,
        /// which is null if no product in the group has its own minimum. Items whose product has no
        /// pack unit named MACG_MinQtyUnit give a null term, which sum skips.
        /// </summary>
        private const string MaxCampaignProductGroupStatement = @"
         select case when coalesce(MarkActConditionGroup.MACG_MinQty, 0) = 0
                  then MinProductItems.Result
                  else (case when (    MinProductItems.Result is null 
                                    or MinProductItems.Result > coalesce(cast(sum(1.0000 * TemporaryOrderItem.Quantity * TemporaryOrderItem.EachesPerUoM / ProdPackUMin.PPU_Qty) / MarkActConditionGroup.MACG_MinQty as int), 0)
                                  )
                          then coalesce(cast(sum(1.0000 * TemporaryOrderItem.Quantity * TemporaryOrderItem.EachesPerUoM / ProdPackUMin.PPU_Qty) / MarkActConditionGroup.MACG_MinQty as int), 0)
                          else MinProductItems.Result
                       end)
                end as Result,
                case when coalesce(MarkActConditionGroup.MACG_MinQty, 0) = 0
                  then 999999999
                  else coalesce(cast(sum(1.0000 * TemporaryOrderItem.Quantity * TemporaryOrderItem.EachesPerUoM / ProdPackUMin.PPU_Qty) / MarkActConditionGroup.MACG_MinQty as int), 0)
                end as ResultWithoutProducts
           from MarkActConditionGroup
                join MarkActConditionGroupProduct
                  on MarkActConditionGroupProduct.MA_ID = MarkActConditionGroup.MA_ID
                 and MarkActConditionGroupProduct.MACG_ID = MarkActConditionGroup.MACG_ID
                left outer join TemporaryOrderItem
                  on TemporaryOrderItem.OrderInternalId = @orderInternalId
                 and TemporaryOrderItem.CampaignInternalId = @campaignInternalId
                 and TemporaryOrderItem.CampaignItemType = 'ConditionProduct'
                 and TemporaryOrderItem.ProductInternalId = MarkActConditionGroupProduct.PRD_ID
                left outer join ProdPackU as ProdPackUMin
                     on ProdPackUMin.PRD_ID = TemporaryOrderItem.ProductInternalId
                    and ProdPackUMin.PPU_Name = MarkActConditionGroup.MACG_MinQtyUnit
                left outer join (select min(ProductItems.Result) as Result, 
                                        ProductItems.GroupId 
                                   from (
         select case when coalesce(MarkActConditionGroupProduct.MACGP_MinQty, 0) = 0
                  then 999999999
                  else coalesce(cast(sum(1.0000 * TemporaryOrderItem.Quantity * TemporaryOrderItem.EachesPerUoM / ProdPackUMin.PPU_Qty) / MarkActConditionGroupProduct.MACGP_MinQty as int), 0) 
                end as Result,
                MarkActConditionGroup.MACG_ID as GroupId
           from MarkActConditionGroup
                join MarkActConditionGroupProduct
                  on MarkActConditionGroupProduct.MA_ID = MarkActConditionGroup.MA_ID
                 and MarkActConditionGroupProduct.MACG_ID = MarkActConditionGroup.MACG_ID
                 and MarkActConditionGroupProduct.MACGP_MinQty is not null
                 and (   @productId is null
                      or MarkActConditionGroupProduct.PRD_ID = @productId)
                left outer join TemporaryOrderItem
                  on TemporaryOrderItem.OrderInternalId = @orderInternalId
                 and TemporaryOrderItem.CampaignInternalId = @campaignInternalId
                 and TemporaryOrderItem.CampaignItemType = 'ConditionProduct'
                 and TemporaryOrderItem.ProductInternalId = MarkActConditionGroupProduct.PRD_ID
                left outer join ProdPackU as ProdPackUMin
                     on ProdPackUMin.PRD_ID = TemporaryOrderItem.ProductInternalId
                    and ProdPackUMin.PPU_Name = MarkActConditionGroup.MACG_MinQtyUnit
           where MarkActConditionGroup.MA_ID = @campaignInternalId
            and (   @groupId is null
                 or MarkActConditionGroup.MACG_ID = @groupId)
           group by MarkActConditionGroupProduct.PRD_ID, MarkActConditionGroupProduct.MACGP_MinQty) as ProductItems 
                                 group by ProductItems.GroupId) as MinProductItems
                             on MinProductItems.GroupId = MarkActConditionGroup.MACG_ID
          where MarkActConditionGroup.MA_ID = @campaignInternalId
            and (   @groupId is null
                 or MarkActConditionGroup.MACG_ID = @groupId)
          group by MarkActConditionGroup.MACG_ID, MarkActConditionGroup.MACG_MinQty";

        private const string MaxCampaignProductItemStatement = @"
         select case when coalesce(MarkActConditionGroupProduct.MACGP_MinQty, 0) = 0
                  then 999999999
                  else coalesce(cast(sum(1.0000 * TemporaryOrderItem.Quantity * TemporaryOrderItem.EachesPerUoM / ProdPackUMin.PPU_Qty) / MarkActConditionGroupProduct.MACGP_MinQty as int), 0) 
                end as Result,
                MarkActConditionGroup.MACG_ID as GroupId
           from MarkActConditionGroup
                join MarkActConditionGroupProduct
                  on MarkActConditionGroupProduct.MA_ID = MarkActConditionGroup.MA_ID
                 and MarkActConditionGroupProduct.MACG_ID = MarkActConditionGroup.MACG_ID
                 and MarkActConditionGroupProduct.MACGP_MinQty is not null
                 and (   @productId is null
                      or MarkActConditionGroupProduct.PRD_ID = @productId)
                left outer join TemporaryOrderItem
                  on TemporaryOrderItem.OrderInternalId = @orderInternalId
                 and TemporaryOrderItem.CampaignInternalId = @campaignInternalId
                 and TemporaryOrderItem.CampaignItemType = 'ConditionProduct'
                 and TemporaryOrderItem.ProductInternalId = MarkActConditionGroupProduct.PRD_ID
                left outer join ProdPackU as ProdPackUMin
                     on ProdPackUMin.PRD_ID = TemporaryOrderItem.ProductInternalId
                    and ProdPackUMin.PPU_Name = MarkActConditionGroup.MACG_MinQtyUnit
           where MarkActConditionGroup.MA_ID = @campaignInternalId
            and (   @groupId is null
                 or MarkActConditionGroup.MACG_ID = @groupId)
           group by MarkActConditionGroupProduct.PRD_ID, MarkActConditionGroupProduct.MACGP_MinQty";

        /// <summary>
        /// Used when every condition group must be met. The header statement and the minimum of the
        /// group results are unioned inside a scalar subquery, which is wrapped in min().
        /// </summary>
        private const string MaxCampaignProductForAllGroupStatement = @"
        select min((
            " + MaxCampaignProductHeaderStatement + @"
            union
            select min(ProductGroup.Result) as Result
              from (" + MaxCampaignProductGroupStatement + @") as ProductGroup
            ))" +
        " as Result";

        /// <summary>
        /// Same shape as the all-groups statement, but the group results are summed, so counts from
        /// different groups add up instead of the weakest group capping them.
        /// </summary>
        private const string MaxCampaignProductForEitherGroupStatement = @"
        select min((
            " + MaxCampaignProductHeaderStatement + @"
            union
            select sum(ProductGroup.Result) as Result
              from (" + MaxCampaignProductGroupStatement + @") as ProductGroup
            ))" +
         " as Result";

        /// <summary>
        /// Wraps the header count in a select, so the result column is named Result like the other
        /// statements.
        /// </summary>
        private const string MaxCampaignProductOnlyHeaderStatement = @"
        select (" + MaxCampaignProductHeaderStatement + @") as Result";

        private const string MaxCampaignProductOnlyAllGroupsStatement = @"
        select sum(ProductGroup.Result) as Result
        from (" + MaxCampaignProductGroupStatement + @") as ProductGroup";

        /// <summary>
        /// Adds only the group-level counts. The sentinel is turned into null so that sum skips it:
        /// groups 2, sentinel and 3 give 5. If every group is sentinel, the sum is null.
        /// </summary>
        private const string MaxCampaignProductOnlyAllGroupsWithoutProductsStatement = @"
        select sum(case when ProductGroup.ResultWithoutProducts = 999999999 then null else ProductGroup.ResultWithoutProducts end) as Result
        from (" + MaxCampaignProductGroupStatement + @") as ProductGroup";

        /// <summary>
        /// Takes the larger of the header count and the best group-level count. The sentinel is
        /// excluded from the group side only, so a header without a minimum still makes the max
        /// equal the sentinel, which the caller reads as null.
        /// </summary>
        private const string MaxCampaignProductOnlyMaxGroupOrHeaderStatement = @"
        select max(ProductGroupAndHeader.Result) as Result
        from (" + MaxCampaignProductHeaderStatement + @"
              union 
              select max(case when ProductGroup.ResultWithoutProducts = 999999999 then null else ProductGroup.ResultWithoutProducts end) as Result
                from (" + MaxCampaignProductGroupStatement + @") as ProductGroup) as ProductGroupAndHeader";

        /// <summary>
        /// Returns the largest per-product count among the filtered products.
        /// </summary>
        private const string MaxCampaignProductOnlyItemStatement = @"
        select max(ProductItems.Result) as Result
        from (" + MaxCampaignProductItemStatement + @") as ProductItems";

        private const string CampaignProductTotalQtyStatement = @"
         select sum(case when TemporaryOrderItem.CampaignItemType = 'CampaignProduct'
                      then (case when @maximalQuantityUnit is null
                              then TemporaryOrderItem.Quantity * TemporaryOrderItem.EachesPerUoM
                              else 1.0000 * TemporaryOrderItem.Quantity * TemporaryOrderItem.EachesPerUoM / ProdPackUMax.PPU_Qty
                            end)
                      else 0
                    end) as CampaignProductTotalQuantity 
           from MarkActRow
                left outer join TemporaryOrderItem
                  on TemporaryOrderItem.OrderInternalId = @orderInternalId
                 and TemporaryOrderItem.CampaignInternalId = MarkActRow.MA_ID
                 and TemporaryOrderItem.ProductInternalId = MarkActRow.PRD_ID
                left outer join ProdPackU as ProdPackUMax
                     on ProdPackUMax.PRD_ID = TemporaryOrderItem.ProductInternalId
                    and ProdPackUMax.PPU_Name = @maximalQuantityUnit
          where MarkActRow.MA_ID = @campaignInternalId           
            and (   @groupId is null
                 or MarkActRow.MAG_ID = @groupId
                 or (    @groupId = -1
                     and MarkActRow.MAG_ID is null)
                )";

        /// <summary>
        /// Like the total above, but converts to the scale unit of the product group, taken from
        /// the first MarkActGroupScale row for that group. When the group has no scale, or the
        /// product lacks that pack unit, PPU_Qty is null and the item adds nothing to the sum.
        /// </summary>
        private const string ScaledCampaignProductGroupTotalQtyStatement = @"
         select sum(case when TemporaryOrderItem.CampaignItemType = 'CampaignProduct'
                      then 1.0000 * TemporaryOrderItem.Quantity * TemporaryOrderItem.EachesPerUoM / ProdPackUMax.PPU_Qty
                      else 0
                    end) as CampaignProductTotalQuantity 
           from MarkActRow
                left outer join TemporaryOrderItem
                  on TemporaryOrderItem.OrderInternalId = @orderInternalId
                 and TemporaryOrderItem.CampaignInternalId = MarkActRow.MA_ID
                 and TemporaryOrderItem.ProductInternalId = MarkActRow.PRD_ID
                left outer join ProdPackU as ProdPackUMax
                     on ProdPackUMax.PRD_ID = TemporaryOrderItem.ProductInternalId
                    and ProdPackUMax.PPU_Name = (select MAGS_ScaleUnit
                                                 from MarkActGroupScale
                                                 where MarkActGroupScale.MAG_ID = MarkActRow.MAG_ID
                                                 limit 1)
          where MarkActRow.MA_ID = @campaignInternalId           
            and MarkActRow.MAG_ID = @groupId";

        /// <summary>
        /// Condition-side counterpart of the scaled product total. It sums 'ConditionProduct' items
        /// of one condition group in the unit of the first MarkActConditionGroupScale row for that
        /// group.
        /// </summary>
        private const string ScaledCampaignConditionGroupTotalQtyStatement = @"
         select sum(case when TemporaryOrderItem.CampaignItemType = 'ConditionProduct'
                      then 1.0000 * TemporaryOrderItem.Quantity * TemporaryOrderItem.EachesPerUoM / ProdPackUMax.PPU_Qty
                      else 0
                    end) as CampaignProductTotalQuantity 
           from MarkActConditionGroupProduct
                left outer join TemporaryOrderItem
                  on TemporaryOrderItem.OrderInternalId = @orderInternalId
                 and TemporaryOrderItem.CampaignInternalId = MarkActConditionGroupProduct.MA_ID
                 and TemporaryOrderItem.ProductInternalId = MarkActConditionGroupProduct.PRD_ID
                left outer join ProdPackU as ProdPackUMax
                     on ProdPackUMax.PRD_ID = TemporaryOrderItem.ProductInternalId
                    and ProdPackUMax.PPU_Name = (select MACGS_ScaleUnit
                                                 from MarkActConditionGroupScale
                                                 where MarkActConditionGroupScale.MA_ID = MarkActConditionGroupProduct.MA_ID
                                                   and MarkActConditionGroupScale.MACG_ID = MarkActConditionGroupProduct.MACG_ID
                                                 limit 1)
          where MarkActConditionGroupProduct.MA_ID = @campaignInternalId           
            and MarkActConditionGroupProduct.MACG_ID = @groupId";

        /// <summary>
        /// A campaign counts as applied only if at least one of its items on this order has a
        /// positive quantity. Rows with zero quantity do not count.
        /// </summary>
        private const string IsAppliedCampaignStatement = @"
         select 1
           from TemporaryOrderItem
          where TemporaryOrderItem.OrderInternalId = @orderInternalId
            and TemporaryOrderItem.CampaignInternalId = @campaignInternalId
            and TemporaryOrderItem.Quantity > 0 limit 1";

        /// <summary>
        /// Removes every temporary item of the campaign on the order, whatever its item type or
        /// quantity.
        /// </summary>
        private const string DeleteAppliedCampaignStatement = @"
         delete from TemporaryOrderItem
          where TemporaryOrderItem.OrderInternalId = @orderInternalId
            and TemporaryOrderItem.CampaignInternalId = @campaignInternalId";

        #endregion
        #region Private fields

        /// <summary>
        /// Supplies TemporaryOrderInternalId for every query, and its runtime type (OrderDraft or
        /// FinalOrder) selects the pricing settings and the usage behaviour.
        /// </summary>
        private readonly Order _order;
        /// <summary>
        /// Used only to write and delete campaign usage records.
        /// </summary>
        private readonly CampaignRepository _campaignRepository;
        /// <summary>
        /// Per-instance cache of campaigns, searched by CampaignInternalId before any new Campaign
        /// is constructed.
        /// </summary>
        private readonly List<Campaign> _campaigns;
        /// <summary>
        /// Cache of condition groups. Entries are matched on both campaign id and group id.
        /// </summary>
        private readonly List<CampaignConditionGroup> _campaignConditionGroups;
        /// <summary>
        /// Cache of product groups, matched on both campaign id and group id like the condition
        /// group cache.
        /// </summary>
        private readonly List<CampaignProductGroup> _campaignProductGroups;

        #endregion

        #region Constructors        

        /// <summary>
        /// Only stores the order and creates empty caches. No database work happens until a method
        /// is called.
        /// </summary>
        internal CampaignOrderRepository(Order order)
        {
            _order = order;
            _campaigns = new List<Campaign>();
            _campaignConditionGroups = new List<CampaignConditionGroup>();
            _campaignProductGroups = new List<CampaignProductGroup>();
            _campaignRepository = new CampaignRepository();
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Returns null when the id is null or the campaign does not exist; otherwise it returns
        /// the cached campaign or builds and caches a new one. Later calls with the same id return
        /// the same object.
        /// </summary>
        internal Campaign GetCampaign(int? campaignInternalId)
        {
            Campaign campaign = null;

            if (campaignInternalId != null)
            {
                campaign = _campaigns.FirstOrDefault(x => x.CampaignInternalId.Equals(campaignInternalId));

                // CheckIfExists runs only on a cache miss, so an id that does not exist is checked
                // again on every call, because nothing is cached for it.
                if (campaign == null
                    && Campaign.CheckIfExists(campaignInternalId.Value))
                {
                    // A draft or final order fills the settings from the order. Any other Order
                    // subtype gets default settings with only the campaign id set.
                    DocumentSettings pricingSettings = new DocumentSettings();

                    if (_order is OrderDraft)
                    {
                        CommonPricingRepository.SetDocumentSettings(_order as OrderDraft, pricingSettings);
                    }
                    else
                    {
                        if (_order is FinalOrder)
                        {
                            CommonPricingRepository.SetDocumentSettings(_order as FinalOrder, pricingSettings);
                        }
                    }
                    pricingSettings.CampaignInternalId = campaignInternalId;

                    campaign = new Campaign(campaignInternalId.Value, pricingSettings);
                    _campaigns.Add(campaign);
                }
            }

            return campaign;
        }

        /// <summary>
        /// Both ids must be non-null and the campaign must resolve through GetCampaign, which may
        /// load and cache the campaign as a side effect. Otherwise the result is null.
        /// </summary>
        internal CampaignConditionGroup GetCampaignConditionGroup(int? campaignInternalId, int? campaignConditionGroupInternalId)
        {
            CampaignConditionGroup campaignConditionGroup = null;

            if (campaignInternalId != null
                && campaignConditionGroupInternalId != null)
            {
                var campaign = GetCampaign(campaignInternalId);
                if (campaign != null)
                {
                    // The cache is searched by group id paired with the campaign id, as group ids
                    // repeat across campaigns.
                    campaignConditionGroup = _campaignConditionGroups.FirstOrDefault(x => x.Campaign.CampaignInternalId == campaign.CampaignInternalId && x.CampaignConditionGroupInternalId.Equals(campaignConditionGroupInternalId));

                    // Only a group that exists in the database is constructed and cached; for a
                    // missing group the method returns null.
                    if (campaignConditionGroup == null
                        && CampaignConditionGroup.CheckIfExists(campaign, campaignConditionGroupInternalId.Value))
                    {
                        campaignConditionGroup = new CampaignConditionGroup(campaign, campaignConditionGroupInternalId.Value);
                        _campaignConditionGroups.Add(campaignConditionGroup);
                    }
                }
            }

            return campaignConditionGroup;
        }

        /// <summary>
        /// Works the same way as GetCampaignConditionGroup, but for campaign product groups.
        /// </summary>
        internal CampaignProductGroup GetCampaignProductGroup(int? campaignInternalId, int? campaignGroupInternalId)
        {
            CampaignProductGroup campaignProductGroup = null;

            if (campaignInternalId != null
                && campaignGroupInternalId != null)
            {
                var campaign = GetCampaign(campaignInternalId);
                if (campaign != null)
                {
                    // As with condition groups, the cache is keyed by campaign and group id.
                    campaignProductGroup = _campaignProductGroups.FirstOrDefault(x => x.Campaign.CampaignInternalId == campaign.CampaignInternalId && x.CampaignProductGroupInternalId.Equals(campaignGroupInternalId));

                    if (campaignProductGroup == null
                        && CampaignProductGroup.CheckIfExists(campaign, campaignGroupInternalId.Value))
                    {
                        campaignProductGroup = new CampaignProductGroup(campaign, campaignGroupInternalId.Value);
                        _campaignProductGroups.Add(campaignProductGroup);
                    }
                }
            }

            return campaignProductGroup;
        }

        /// <summary>
        /// Removes all of the campaign's temporary items from this order, which makes
        /// IsAppliedCampaign return false afterwards.
        /// </summary>
        internal void DeleteAppliedCampaign(Campaign campaign)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(
                DeleteAppliedCampaignStatement,
                false,
                new DbStringParameter("orderInternalId", _order.TemporaryOrderInternalId, true),
                new DbIntParameter("campaignInternalId", campaign.CampaignInternalId));
        }

        /// <summary>
        /// A null row means no item of the campaign has a positive quantity on this order.
        /// </summary>
        internal bool IsAppliedCampaign(Campaign campaign)
        {
            using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                IsAppliedCampaignStatement,
                true,
                new DbStringParameter("orderInternalId", _order.TemporaryOrderInternalId, true),
                new DbIntParameter("campaignInternalId", campaign.CampaignInternalId)))
            {
                return (row != null);
            }
        }

        /// <summary>
        /// Without a group, both parameters are null, so the query sums all campaign products of
        /// the campaign in eaches. With a group, it sums only that group, converted to the group's
        /// UnitName, or in eaches when UnitName is null. A missing row or a null sum gives 0.
        /// </summary>
        internal decimal GetCampaignProductTotalQty(Campaign campaign, CampaignProductGroup campaignProductGroup = null)
        {
            decimal result = decimal.Zero;

            using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                CampaignProductTotalQtyStatement,
                true,
                new DbStringParameter("maximalQuantityUnit", campaignProductGroup?.UnitName, true),
                new DbStringParameter("orderInternalId", _order.TemporaryOrderInternalId, true),
                new DbIntParameter("groupId", campaignProductGroup?.CampaignProductGroupInternalId),
                new DbIntParameter("campaignInternalId", campaign.CampaignInternalId)))
            {
                if (row != null)
                {
                    result = row.GetDecimalValue("CampaignProductTotalQuantity") ?? decimal.Zero;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the product group's campaign-product quantity in the group's scale unit, or 0
        /// when nothing matches.
        /// </summary>
        internal decimal GetScaledCampaignTotalQty(Campaign campaign, CampaignProductGroup campaignProductGroup)
        {
            decimal result = decimal.Zero;

            using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                ScaledCampaignProductGroupTotalQtyStatement,
                true,
                new DbStringParameter("orderInternalId", _order.TemporaryOrderInternalId, true),
                new DbIntParameter("groupId", campaignProductGroup.CampaignProductGroupInternalId),
                new DbIntParameter("campaignInternalId", campaign.CampaignInternalId)))
            {
                if (row != null)
                {
                    result = row.GetDecimalValue("CampaignProductTotalQuantity") ?? decimal.Zero;
                }
            }

            return result;
        }

        /// <summary>
        /// Finds the highest condition group scale that the ordered quantity reaches and returns
        /// the quantity of the campaign group scale at the same rank. Both lists are sorted
        /// descending, so rank 0 is the largest scale. For example, with condition scales 10 and 5,
        /// group scales 3 and 1, and a total of 7: 10 is not reached, the counter becomes 1, 5 is
        /// reached, and the result is 1. If no scale is reached, the result is null.
        /// </summary>
        internal int? GetMaxActualScaleQuantity(Campaign campaign, CampaignConditionGroup campaignConditionGroup)
        {
            int? result = null;

            // Goes through the order's repository to reach the private condition-group overload of
            // GetScaledCampaignTotalQty.
            var totalQty = _order.CampaignOrderRepository.GetScaledCampaignTotalQty(campaign, campaignConditionGroup);

            var conditionGroupScales = campaignConditionGroup.Scales;
            // Scales are loaded explicitly before sorting. descendingScaleQtys must hold an entry
            // at every rank the loop reaches, otherwise the indexing throws.
            conditionGroupScales.LoadItems();
            var conditionGroupScalesOrdered = conditionGroupScales.OrderByDescending(x => x.Quantity).ToArray();

            var campaignGroupScales = campaignConditionGroup.ScaleCampaignGroup.Scales;
            campaignGroupScales.LoadItems();
            var descendingScaleQtys = campaignGroupScales.OrderByDescending(x => x.Quantity).ToArray();

            int counter = 0;

            foreach (var conditionGroupScale in conditionGroupScalesOrdered)
            {
                if (totalQty >= conditionGroupScale.Quantity)
                {
                    result = descendingScaleQtys[counter].Quantity;
                    break;
                }
                counter++;
            }

            return result;
        }

        /// <summary>
        /// Adds up per-group usage counts for the OneGroup fulfillment type and takes the largest
        /// for AllGroups. Groups with 2 and 3 uses give 5 and 3 respectively. Any other type leaves
        /// the result at 0, and a campaign without product groups also gives 0.
        /// </summary>
        internal int GetNumberOfUsesPerCampaign(Campaign campaign)
        {
            int result = 0;

            CampaignProductGroupCollection campaignProductGroups = new CampaignProductGroupCollection(campaign);
            campaignProductGroups.LoadItems();

            foreach (CampaignProductGroup campaignProductGroup in campaignProductGroups)
            {
                // Runs the quantity query for every group, whatever the usage type.
                int maxNumberOfUsesInGroup = GetNumberOfUsesPerGroup(campaign, campaignProductGroup);

                if (campaign.FulfillmentUsageType.Equals(CampaignFulfillmentUsageType.OneGroup))
                {
                    result += maxNumberOfUsesInGroup;
                }
                else if (campaign.FulfillmentUsageType.Equals(CampaignFulfillmentUsageType.AllGroups))
                {
                    result = maxNumberOfUsesInGroup > result
                        ? maxNumberOfUsesInGroup
                        : result;
                }
            }

            return result;
        }

        /// <summary>
        /// A group with no ordered quantity counts 0 uses. When both a maximal quantity and a unit
        /// are set, the count is the total in that unit divided by the maximum, rounded up: 7 units
        /// with a maximum of 3 give 3 uses. Otherwise any positive quantity counts as one use.
        /// </summary>
        internal int GetNumberOfUsesPerGroup(Campaign campaign, CampaignProductGroup campaignProductGroup)
        {
            int result = 0;
            decimal totalQty = GetCampaignProductTotalQty(campaign, campaignProductGroup);
            if (totalQty > decimal.Zero)
            {
                if (campaignProductGroup.MaximalQuantity != null
                    && campaignProductGroup.UnitName != null)
                {
                    result = (int)Math.Ceiling(totalQty / campaignProductGroup.MaximalQuantity.Value);
                }
                else
                {
                    result = 1;
                }
            }

            return result;
        }

        /// <summary>
        /// Chooses the combining statement from ConditionsMetByType: minimum for AllGroups, sum for
        /// EitherGroup. For any other type it runs no query and returns null. The sentinel
        /// 999999999 is returned as null, meaning no limit.
        /// </summary>
        internal int? GetMaxCampaignProduct(Campaign campaign)
        {
            int? result = null;

            if (campaign.ConditionsMetByType.Equals(CampaignConditionsMetByType.AllGroups))
            {
                using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                    MaxCampaignProductForAllGroupStatement,
                    true,
                    new DbStringParameter("orderInternalId", _order.TemporaryOrderInternalId, true),
                    new DbIntParameter("groupId", null),
                    new DbIntParameter("productId", null),
                    new DbIntParameter("campaignInternalId", campaign.CampaignInternalId)))
                {
                    // The value is read twice from the same row: once to compare with the sentinel
                    // and once to return it.
                    result = (row.GetIntValue("Result") == int.Parse(MaxInt) ? null : row.GetIntValue("Result"));
                }
            }
            else
            {
                if (campaign.ConditionsMetByType.Equals(CampaignConditionsMetByType.EitherGroup))
                {
                    using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                        MaxCampaignProductForEitherGroupStatement,
                        true,
                        new DbStringParameter("orderInternalId", _order.TemporaryOrderInternalId, true),
                        new DbIntParameter("groupId", null),
                        new DbIntParameter("productId", null),
                        new DbIntParameter("campaignInternalId", campaign.CampaignInternalId)))
                    {
                        result = (row.GetIntValue("Result") == int.Parse(MaxInt) ? null : row.GetIntValue("Result"));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the header-only count, with the sentinel, meaning the header has no minimum,
        /// returned as null.
        /// </summary>
        internal int? GetMaxCampaignProductByOnlyHeader(Campaign campaign)
        {
            using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                MaxCampaignProductOnlyHeaderStatement,
                true,
                new DbStringParameter("orderInternalId", _order.TemporaryOrderInternalId, true),
                new DbIntParameter("groupId", null),
                new DbIntParameter("productId", null),
                new DbIntParameter("campaignInternalId", campaign.CampaignInternalId)))
            {
                return (row.GetIntValue("Result") == int.Parse(MaxInt) ? null : row.GetIntValue("Result"));
            }
        }

        /// <summary>
        /// Passing null for groupId and productId makes the group statement cover every condition
        /// group. withoutProducts chooses between summing the combined Result and summing only the
        /// group-level counts.
        /// </summary>
        internal int? GetMaxCampaignProductByOnlyAllGroups(Campaign campaign, bool withoutProducts)
        {
            using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                withoutProducts
                    ? MaxCampaignProductOnlyAllGroupsWithoutProductsStatement
                    : MaxCampaignProductOnlyAllGroupsStatement,
                true,
                new DbStringParameter("orderInternalId", _order.TemporaryOrderInternalId, true),
                new DbIntParameter("groupId", null),
                new DbIntParameter("productId", null),
                new DbIntParameter("campaignInternalId", campaign.CampaignInternalId)))
            {
                return (row.GetIntValue("Result") == int.Parse(MaxInt) ? null : row.GetIntValue("Result"));
            }
        }

        /// <summary>
        /// Returns the larger of the header count and the best group-level count, with the sentinel
        /// mapped to null.
        /// </summary>
        internal int? GetMaxCampaignProductByOnlyMaxGroupOrHeader(Campaign campaign)
        {
            using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                MaxCampaignProductOnlyMaxGroupOrHeaderStatement,
                true,
                new DbStringParameter("orderInternalId", _order.TemporaryOrderInternalId, true),
                new DbIntParameter("groupId", null),
                new DbIntParameter("productId", null),
                new DbIntParameter("campaignInternalId", campaign.CampaignInternalId)))
            {
                return (row.GetIntValue("Result") == int.Parse(MaxInt) ? null : row.GetIntValue("Result"));
            }
        }

        /// <summary>
        /// Reuses the all-groups statements, but the groupId parameter limits the sum to the one
        /// condition group.
        /// </summary>
        internal int? GetMaxCampaignProductByOnlyGroup(Campaign campaign, CampaignConditionGroup campaignConditionGroup, bool withoutProducts)
        {
            using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                withoutProducts 
                    ? MaxCampaignProductOnlyAllGroupsWithoutProductsStatement 
                    : MaxCampaignProductOnlyAllGroupsStatement,
                true,
                new DbStringParameter("orderInternalId", _order.TemporaryOrderInternalId, true),
                new DbIntParameter("groupId", campaignConditionGroup.CampaignConditionGroupInternalId),
                new DbIntParameter("productId", null),
                new DbIntParameter("campaignInternalId", campaign.CampaignInternalId)))
            {
                return (row.GetIntValue("Result") == int.Parse(MaxInt) ? null : row.GetIntValue("Result"));
            }
        }

        /// <summary>
        /// Restricts the per-product statement to one group and one product. The result is null
        /// when the product has a minimum of zero or no row matches.
        /// </summary>
        internal int? GetMaxCampaignProductByOnlyProduct(Campaign campaign, CampaignConditionGroup campaignConditionGroup, Product product)
        {
            using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                MaxCampaignProductOnlyItemStatement,
                true,
                new DbStringParameter("orderInternalId", _order.TemporaryOrderInternalId, true),
                new DbIntParameter("groupId", campaignConditionGroup.CampaignConditionGroupInternalId),
                new DbIntParameter("productId", product.ProductInternalId),
                new DbIntParameter("campaignInternalId", campaign.CampaignInternalId)))
            {
                return (row.GetIntValue("Result") == int.Parse(MaxInt) ? null : row.GetIntValue("Result"));
            }
        }

        /// <summary>
        /// Only draft orders record usage. For each campaign loaded for the draft, a usage record
        /// is saved only when the computed number of uses is positive.
        /// </summary>
        internal void SaveUsageCampaign()
        {
            if (_order is OrderDraft)
            {
                OrderDraft draftOrder = _order as OrderDraft;
                CampaignCollection campaigns = new CampaignCollection(draftOrder);
                campaigns.LoadItems();
                foreach(Campaign campaign in campaigns)
                {
                    int numberOfUses = GetNumberOfUsesPerCampaign(campaign);
                    if (numberOfUses > 0)
                    {
                        _campaignRepository.SaveOrder(campaign, draftOrder, numberOfUses);
                    }
                }
            }
        }

        /// <summary>
        /// Only final orders are handled. Usage is removed by the order's OrderInternalId, not by
        /// its temporary id.
        /// </summary>
        internal void CancelUsageCampaign()
        {
            if (_order is FinalOrder)
            {
                _campaignRepository.DeleteOrderUsageCampaign((_order as FinalOrder).OrderInternalId);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Condition-side overload of the scaled total. It returns the ordered condition products
        /// of one condition group in the group's scale unit, or 0 when nothing matches. It is
        /// reached through GetMaxActualScaleQuantity.
        /// </summary>
        private decimal GetScaledCampaignTotalQty(Campaign campaign, CampaignConditionGroup campaignConditionGroup)
        {
            decimal result = decimal.Zero;

            using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                ScaledCampaignConditionGroupTotalQtyStatement,
                true,
                new DbStringParameter("orderInternalId", _order.TemporaryOrderInternalId, true),
                new DbIntParameter("groupId", campaignConditionGroup.CampaignConditionGroupInternalId),
                new DbIntParameter("campaignInternalId", campaign.CampaignInternalId)))
            {
                if (row != null)
                {
                    result = row.GetDecimalValue("CampaignProductTotalQuantity") ?? decimal.Zero;
                }
            }

            return result;
        }

        #endregion

    }
}
