/*
 * Builds SQL filter fragments that narrow a campaign query over the MarkAct table by period
 * overlap, customer group, campaign type, a product in a condition group, and the wizard flag.
 * Each public method adds one fragment and its named parameters through AddFilter. Every fragment
 * begins with "and", so each call narrows the query further. Only
 * FilterCampaignsWherePeriodIntersects assembles its text at run time, from the period constants
 * chosen by the requested periods and by which dates are given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Groups;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Campaigns
{
	public class CampaignCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
	{
		/// <summary>
		/// Together with the end statement this forms an overlap test. A campaign's in-store period
		/// meets the range [start, end] when it ends on or after start and starts on or before end,
		/// with both sides compared through date().
		/// </summary>
		private const string OnlyInStorePeriodStartStatement = @"
         and (   (date(MarkAct.MA_InstorePeriodEnd) >= date(@MAInstorePeriodStart)))";

		private const string OnlyInStorePeriodEndStatement = @"
         and (   (date(MarkAct.MA_InstorePeriodStart) <= date(@MAInstorePeriodEnd)))";

		/// <summary>
		/// Unlike the in-store checks, the wholesaler and planning checks require the column to be
		/// non-null. Once a bound is given, a campaign with no such period never matches.
		/// </summary>
		private const string OnlyWholesalerBuyingPeriodStartStatement = @"
         and (   (MarkAct.MA_WholesalerBuyingPeriodEnd is not null and date(MarkAct.MA_WholesalerBuyingPeriodEnd) >= date(@MAWholesalerBuyingPeriodStart)))";

		private const string OnlyWholesalerBuyingPeriodEndStatement = @"
         and (   (MarkAct.MA_WholesalerBuyingPeriodStart is not null and date(MarkAct.MA_WholesalerBuyingPeriodStart) <= date(@MAWholesalerBuyingPeriodEnd)))";

		private const string OnlyPlanningPeriodStartStatement = @"
         and (   (MarkAct.MA_PlanningPeriodEnd is not null and date(MarkAct.MA_PlanningPeriodEnd) >= date(@MAPlanningPeriodStart)))";

		private const string OnlyPlanningPeriodEndStatement = @"
         and (   (MarkAct.MA_PlanningPeriodStart is not null and date(MarkAct.MA_PlanningPeriodStart) <= date(@MAPlanningPeriodEnd)))";

		private const string OnlyCustomerGroupStatement = @"
         and MarkAct.GRP_IDCus = @GRPIDCus ";

		private const string OnlyCampaignTypeStatement = @"
         and MarkAct.MA_Type = @MAType ";

		private const string OnlyCampaignWithProductInConditionGroupStatement = @"
         and exists (select 1 
                     from MarkActConditionGroupProduct
                     where MarkActConditionGroupProduct.MA_ID = MarkAct.MA_ID
                       and MarkActConditionGroupProduct.PRD_ID = @productId)";

		/// <summary>
		/// This is a bit-mask test. It holds only when every bit of the flag value is set in
		/// MA_Flags, whatever the other bits are.
		/// </summary>
		private const string OnlyCampaignWithAllowedWizardStatement = @"
         and (MarkAct.MA_Flags & @flagIsWizardAllowed) = @flagIsWizardAllowed";

		public void FilterCampaignsWherePeriodIntersects(IEnumerable<CampaignPeriod> periods, DateTime? startDate, DateTime? endDate)
		{
			var parameters = new List<DbParameter>();
			// Starting from the always-false (1 = 2) lets each period be appended with a leading
			// "or". With an empty period list the whole fragment stays false, and no campaign
			// matches.
			var statement = " and ((1 = 2) ";

			List<CampaignPeriod> periodsList;

			// Any expands to all three concrete periods, and any other entries in the list are
			// ignored.
			if (periods.Any(x => x == CampaignPeriod.Any))
			{
				periodsList = new List<CampaignPeriod>
				{
					CampaignPeriod.InStore,
					CampaignPeriod.Planning,
					CampaignPeriod.WholesalerBuying
				};
			}
			else
				periodsList = new List<CampaignPeriod>(periods);

			foreach (var period in periodsList)
			{
				statement += " or ";
				switch (period)
				{
					case CampaignPeriod.InStore:
						// 1=1 gives the optional and-conditions something to attach to, so with
						// both dates null this branch matches every campaign. For InStore plus
						// Planning with only a start date, the result is "and ((1 = 2) or 1=1 and
						// (InstoreEnd >= start) or 1=1 and (PlanningEnd is not null and
						// PlanningEnd >= start))". Because "and" binds tighter than "or", this
						// gives the intended result.
						statement += "1=1 ";
						if (startDate != null)
						{
							statement += OnlyInStorePeriodStartStatement;
							parameters.Add(new DbDateParameter("MAInstorePeriodStart", startDate));
						}
						if (endDate != null)
						{
							statement += OnlyInStorePeriodEndStatement;
							parameters.Add(new DbDateParameter("MAInstorePeriodEnd", endDate));
						}
						break;
					case CampaignPeriod.WholesalerBuying:
						statement += "1=1 ";
						if (startDate != null)
						{
							statement += OnlyWholesalerBuyingPeriodStartStatement;
							parameters.Add(new DbDateParameter("MAWholesalerBuyingPeriodStart", startDate));
						}
						if (endDate != null)
						{
							statement += OnlyWholesalerBuyingPeriodEndStatement;
							parameters.Add(new DbDateParameter("MAWholesalerBuyingPeriodEnd", endDate));
						}
						break;
					case CampaignPeriod.Planning:
						statement += "1=1 ";
						if (startDate != null)
						{
							statement += OnlyPlanningPeriodStartStatement;
							parameters.Add(new DbDateParameter("MAPlanningPeriodStart", startDate));
						}
						if (endDate != null)
						{
							statement += OnlyPlanningPeriodEndStatement;
							parameters.Add(new DbDateParameter("MAPlanningPeriodEnd", endDate));
						}
						break;
				}
			}

			// Closes the parenthesis opened before (1 = 2), so the "or" branches stay grouped
			// under the leading "and".
			statement += ")";
			AddFilter(new Filter(statement, parameters.ToArray()));
		}

		public void FilterCampaignsWhereCustomerGroupIs(CustomerGroup group)
		{
			AddFilter(new Filter(OnlyCustomerGroupStatement, new DbIntParameter("GRPIDCus", group.GroupInternalId)));
		}

		public void FilterCampaignsWhereCampaignTypeIs(CodelistItem campaignType)
		{
			// Only items from the campaign-type codelist are accepted. An item from any other
			// codelist throws before a filter is added.
			if (campaignType.CodelistInternalId != (int)CodelistItemId.CampaignType)
				throw new InvalidOperationException();

			AddFilter(new Filter(OnlyCampaignTypeStatement, new DbIntParameter("MAType", campaignType.CodelistItemInternalId)));
		}


		public void FilterCampaignsWhereConditionGroupContainsProduct(Product product)
		{
			AddFilter(new Filter(OnlyCampaignWithProductInConditionGroupStatement, new DbIntParameter("productId", product.ProductInternalId)));
		}

		public void FilterCampaignsWhereCampaignWizardIsAllowed()
		{
			AddFilter(new Filter(OnlyCampaignWithAllowedWizardStatement, new DbIntParameter("flagIsWizardAllowed", Campaign.FlagIsWizardAllowed)));
		}

	}
}
