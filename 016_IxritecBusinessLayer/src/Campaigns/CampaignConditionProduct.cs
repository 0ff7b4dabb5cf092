/*
 * Extends Product with the product's membership in one campaign condition group. It adds the
 * product's own minimal quantity and whether it can be ordered in the campaign's temporary
 * document. The constructor runs one query that joins the group-product row to its campaign and
 * group, and computes IsOrderable as a SQL exists against TemporaryOrderAvailableProducts. It
 * throws RecordNotFoundException when the product is not in the group.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Campaigns
{
	public class CampaignConditionProduct : Product
	{
		/// <summary>
		/// This fragment refers to TemporaryOrderAvailableProducts, MarkAct and
		/// MarkActConditionGroup, so any query using it must have all three in scope. For a
		/// non-scaled campaign, the product needs a pack unit named after the campaign's minimum
		/// unit and after the group's minimum unit. Each of these checks is skipped when both the
		/// quantity and the unit are null. For a scaled campaign, the product needs a pack unit
		/// named after the group's scale unit. That subquery is compared with =, so the scales of
		/// one group are expected to share a single unit.
		/// </summary>
		internal const string OnlyOrderableProductsStatement = @"
       and (    (   (   (    MarkAct.MA_ConditionProductsMinQty is null 
                         and MarkAct.MA_ConditionProductsMinQtyUnit is null)
                     or (exists (select 1
                                 from ProdPackU as ProdPackUMin
                                 where ProdPackUMin.PRD_ID = TemporaryOrderAvailableProducts.ProductInternalId
                                   and ProdPackUMin.PPU_Name = MarkAct.MA_ConditionProductsMinQtyUnit))
                     )
                 and (  (    MarkActConditionGroup.MACG_MinQty is null 
                         and MarkActConditionGroup.MACG_MinQtyUnit is null)
                     or (exists (select 1
                                 from ProdPackU as ProdPackUMinGroup
                                 where ProdPackUMinGroup.PRD_ID = TemporaryOrderAvailableProducts.ProductInternalId
                                   and ProdPackUMinGroup.PPU_Name = MarkActConditionGroup.MACG_MinQtyUnit))
                      )
                 and MarkAct.MA_ScaledCampaign = 0
                 )
              or (    exists (select 1
                               from ProdPackU as ProdPackUMinGroup
                               where ProdPackUMinGroup.PRD_ID = TemporaryOrderAvailableProducts.ProductInternalId
                                 and ProdPackUMinGroup.PPU_Name = (select MACGS_ScaleUnit 
                                                                   from MarkActConditionGroupScale 
                                                                   where     MarkActConditionGroupScale.MA_ID = MarkActConditionGroup.MA_ID
                                                                         and MarkActConditionGroupScale.MACG_ID = MarkActConditionGroup.MACG_ID))
                  and MarkAct.MA_ScaledCampaign = 1
                  )
           )";

		/// <summary>
		/// The subquery is correlated on MarkActConditionGroupProduct.PRD_ID, so it is valid only
		/// inside a select over that table.
		/// </summary>
		private const string IsOrderableStatement = @"exists (select 1
                          from TemporaryOrderAvailableProducts
                         where TemporaryOrderAvailableProducts.OrderInternalId = @orderInternalId 
                           and TemporaryOrderAvailableProducts.ProductInternalId = MarkActConditionGroupProduct.PRD_ID
                           " + OnlyOrderableProductsStatement + "\r\n                       )";

		/// <summary>
		/// With outer joins, a missing campaign or group row leaves its columns null.
		/// MA_ScaledCampaign is then neither 0 nor 1, so IsOrderable comes back false, not as a
		/// missing row.
		/// </summary>
		private const string CampaignConditionProductStatement = @"
         select MarkActConditionGroupProduct.MACGP_MinQty as MinimalQuantity,
                " + IsOrderableStatement + @" as IsOrderable
           from MarkActConditionGroupProduct
                left outer join MarkAct
                  on MarkAct.MA_ID = MarkActConditionGroupProduct.MA_ID
                left outer join MarkActConditionGroup
                  on MarkActConditionGroup.MA_ID = MarkActConditionGroupProduct.MA_ID
                 and MarkActConditionGroup.MACG_ID = MarkActConditionGroupProduct.MACG_ID
          where MarkActConditionGroupProduct.MA_ID = @ma_id
            and MarkActConditionGroupProduct.MACG_ID = @groupId
            and MarkActConditionGroupProduct.PRD_ID = @prd_id";

		public CampaignConditionProduct(Campaign campaign, CampaignConditionGroup campaignConditionGroup, int productId) : base(productId)
		{
			CampaignInternalId = campaign.CampaignInternalId;
			CampaignConditionGroupInternalId = campaignConditionGroup.CampaignConditionGroupInternalId;

			using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(CampaignConditionProductStatement, true,
				new DbIntParameter("ma_id", campaign.CampaignInternalId),
				new DbIntParameter("groupId", campaignConditionGroup.CampaignConditionGroupInternalId),
				new DbIntParameter("prd_id", productId),
				new DbStringParameter("orderInternalId", campaign.DocumentSettings?.TemporaryDocumentId, true)))
			{
				if (dataReaderRow == null)
					throw new RecordNotFoundException();

				FillFieldsFromDataReader(dataReaderRow);
			}
		}

		public bool IsOrderable { get; private set; }

		public int? MinimalQuantity { get; private set; }

		public int CampaignConditionGroupInternalId { get; }

		internal int CampaignInternalId { get; }

		private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
		{
			MinimalQuantity = dataReaderRow.GetIntValue("MinimalQuantity");
			// A null result is treated as not orderable.
			IsOrderable = dataReaderRow.GetBoolValue("IsOrderable") ?? false;
		}
	}
}
