/*
 * Builds SQL where-clause fragments that limit a product query to products listed in campaign rows
 * (MarkActRow), and hands them with their parameters to the Filter base. Each constructor picks
 * one subquery: all products of a campaign, one product of a campaign, products of any of several
 * campaigns, or products of campaigns active on a date for a chosen period, optionally narrowed to
 * one campaign. The caller's primaryKeyField text is spliced straight into the SQL, so it must
 * name the product id column of the outer query. The date conditions come from
 * GetMarActValidCondition.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Campaigns
{
    internal class CampaignProductFilter : Filter
    {
        private const string ProductsInCampaignStatement =
           "\r\n         select MarkActRow.PRD_ID\r\n           from MarkActRow\r\n          where MarkActRow.MA_ID = @maId";

        private const string ProductInCampaignStatement =
           "\r\n         select MarkActRow.PRD_ID\r\n           from MarkActRow\r\n          where MarkActRow.MA_ID = @maId\r\n            and MarkActRow.PRD_ID = @prdId";

        /// <summary>
        /// Template for one campaign in the multi-campaign filter; each copy is joined with "or"
        /// and has both placeholders replaced per campaign.
        /// </summary>
        private const string ProductsInCampaignsStatement =
           "\r\n         or exists(select 1\r\n                     from MarkActRow\r\n                    where MarkActRow.MA_ID = @maId " +
           "\r\n                      and MarkActRow.PRD_ID = %PrimaryKeyField%)";
        /// <summary>
        /// Joins MarkAct so the period date columns are available to the appended condition.
        /// </summary>
        private const string ProductsInCampaignWithSpecificDateStatement =
           "\r\n         select MarkActRow.PRD_ID\r\n           from MarkAct" +
           "\r\n           join MarkActRow on MarkActRow.MA_ID = MarkAct.MA_ID" +
           "\r\n          where MarkActRow.MA_ID = @maId";
        /// <summary>
        /// The always-true "1 = 1" lets the period condition, which begins with "and", be appended
        /// without special casing.
        /// </summary>
        private const string ProductsInCampaignsWithSpecificDateStatement =
           "\r\n         select MarkActRow.PRD_ID\r\n           from MarkAct" +
           "\r\n           join MarkActRow on MarkActRow.MA_ID = MarkAct.MA_ID" +
           "\r\n          where 1 = 1";

        private const string OnlyInStorePeriodStatement =
          "\r\n         and (   (date(MarkAct.MA_InstorePeriodEnd) >= date(@date))" +
          "\r\n              or (MarkAct.MA_InstorePeriodEnd is null))" +
          "\r\n         and (   (date(MarkAct.MA_InstorePeriodStart) <= date(@date))" +
          "\r\n              or (MarkAct.MA_InstorePeriodStart is null))";

        private const string OnlyWholesalerBuyingPeriodStatement =
          "\r\n         and (   (date(MarkAct.MA_WholesalerBuyingPeriodEnd) >= date(@date))" +
          "\r\n              or (MarkAct.MA_WholesalerBuyingPeriodEnd is null))" +
          "\r\n         and (   (date(MarkAct.MA_WholesalerBuyingPeriodStart) <= date(@date))" +
          "\r\n              or (MarkAct.MA_WholesalerBuyingPeriodStart is null))";
        private const string OnlyPlanningPeriodStatement =
          "\r\n         and (   (date(MarkAct.MA_PlanningPeriodEnd) >= date(@date))" +
          "\r\n              or (MarkAct.MA_PlanningPeriodEnd is null))" +
          "\r\n         and (   (date(MarkAct.MA_PlanningPeriodStart) <= date(@date))" +
          "\r\n              or (MarkAct.MA_PlanningPeriodStart is null))";

        /// <summary>
        /// Matches when the date lies within at least one of the in-store, wholesaler buying or
        /// planning periods, each with the same null-as-open rule.
        /// </summary>
        private const string OnlyAnyPeriodStartEndStatement =
          "\r\n         and (   (   (   (date(MarkAct.MA_InstorePeriodEnd) >= date(@date))" +
          "\r\n                      or (MarkAct.MA_InstorePeriodEnd is null))" +
          "\r\n                  and(   (date(MarkAct.MA_InstorePeriodStart) <= date(@date))" +
          "\r\n                      or (MarkAct.MA_InstorePeriodStart is null))" +
          "\r\n                 )    " +
          "\r\n              or (   (   (date(MarkAct.MA_WholesalerBuyingPeriodEnd) >= date(@date))" +
          "\r\n                      or (MarkAct.MA_WholesalerBuyingPeriodEnd is null))" +
          "\r\n                  and(   (date(MarkAct.MA_WholesalerBuyingPeriodStart) <= date(@date))" +
          "\r\n                      or (MarkAct.MA_WholesalerBuyingPeriodStart is null))" +
          "\r\n                 )" +
          "\r\n              or (   (   (date(MarkAct.MA_PlanningPeriodEnd) >= date(@date))" +
          "\r\n                      or (MarkAct.MA_PlanningPeriodEnd is null))" +
          "\r\n                  and(   (date(MarkAct.MA_PlanningPeriodStart) <= date(@date))" +
          "\r\n                      or (MarkAct.MA_PlanningPeriodStart is null))" +
          "\r\n                 )" +
          "\r\n             )";

        /// <summary>
        /// Used both as the parameter name and as the text replaced in
        /// ProductsInCampaignsStatement.
        /// </summary>
        private const string CampaignInternalIdMacro = "@maId";
        private const string DateMacro = "@date";
        private const string PrimaryKeyFieldMacro = "%PrimaryKeyField%";

        internal CampaignProductFilter(int campaignId, string primaryKeyField)
            : base(" and " + primaryKeyField + " in (" + ProductsInCampaignStatement + ")",
                   new DbParameter[] { new DbIntParameter(CampaignInternalIdMacro, campaignId) })
        { }

        internal CampaignProductFilter(int campaignId, int productId, string primaryKeyField)
           : base(" and " + primaryKeyField + " in (" + ProductInCampaignStatement + ")",
                  new DbParameter[] { new DbIntParameter(CampaignInternalIdMacro, campaignId),
                                      new DbIntParameter("@prdId", productId) })
        { }

        /// <summary>
        /// The base gets an empty clause and no parameters; both are replaced below once the
        /// per-campaign fragments are built.
        /// </summary>
        internal CampaignProductFilter(IEnumerable<int> campaigns, string primaryKeyField)
           : base(String.Empty, new DbParameter[] { })
        {
            var parameters = new List<DbParameter>();

            // Seeds the OR chain with a false term, so an empty campaign list gives " and ((1 = 2)
            // )", which matches no product.
            WhereStatement = " and ((1 = 2) ";

            foreach (var campaignId in campaigns)
            {
                // Gives each campaign its own parameter name; campaign id 7 gets "@maId7".
                var macrosId = CampaignInternalIdMacro + campaignId;

                // For campaign 7 and field Product.PRD_ID this yields "or exists(select 1 from
                // MarkActRow where MarkActRow.MA_ID = @maId7 and MarkActRow.PRD_ID =
                // Product.PRD_ID)".
                var statement = ProductsInCampaignsStatement.Replace(PrimaryKeyFieldMacro, primaryKeyField);

                statement = statement.Replace(CampaignInternalIdMacro, macrosId);

                WhereStatement += statement;

                parameters.Add(new DbIntParameter(macrosId, campaignId));
            }

            WhereStatement += ")";

            Parameters = parameters;
        }

        /// <summary>
        /// Not limited to one campaign: any campaign active on the date for the chosen period
        /// contributes its products.
        /// </summary>
        internal CampaignProductFilter(DateTime date, CampaignPeriod campaignPeriod, string primaryKeyField)
            : base(" and " + primaryKeyField + " in (" + ProductsInCampaignsWithSpecificDateStatement + GetMarActValidCondition(campaignPeriod) + ")",
                   new DbParameter[] {
                                      new DbDateParameter(DateMacro, date)})
        { }

        internal CampaignProductFilter(int campaignId, CampaignPeriod campaignPeriod, DateTime date, string primaryKeyField)
            : base(" and " + primaryKeyField + " in (" + ProductsInCampaignWithSpecificDateStatement + GetMarActValidCondition(campaignPeriod) + ")",
                   new DbParameter[] { new DbIntParameter(CampaignInternalIdMacro, campaignId),
                                       new DbDateParameter(DateMacro, date)})
        { }


        /// <summary>
        /// Maps the period choice to its SQL condition; a value other than the four listed returns
        /// an empty string, so no date restriction is applied, though the date parameter is still
        /// passed.
        /// </summary>
        private static string GetMarActValidCondition(CampaignPeriod campaignPeriod)
        {
            var condition = string.Empty;

            switch (campaignPeriod)
            {
                case CampaignPeriod.InStore:
                    condition += OnlyInStorePeriodStatement;
                    break;
                case CampaignPeriod.WholesalerBuying:
                    condition += OnlyWholesalerBuyingPeriodStatement;
                    break;
                case CampaignPeriod.Planning:
                    condition += OnlyPlanningPeriodStatement;
                    break;
                case CampaignPeriod.Any:
                    condition += OnlyAnyPeriodStartEndStatement;
                    break;
            }

            return condition;
        }
    }
}
