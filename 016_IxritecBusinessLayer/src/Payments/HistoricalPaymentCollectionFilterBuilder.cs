/*
 * Builds SQL condition fragments that narrow a payment query, each public method handing one
 * fragment to the inherited AddFilter. The "and"-prefixed fragments chain onto the base query and
 * narrow its result. The approval-status filter assembles its own parenthesized group out of "or"
 * pieces. Id lists for customers, sales teams and payment types are written into the SQL text by
 * replacing a macro token, while dates, statuses and the activity id travel as database
 * parameters. The methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.BusinessLayer.Payments
{
    public class HistoricalPaymentCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        #region Consts
        /// <summary>
        /// Placeholder tokens that the filter methods replace with a comma-separated list of
        /// internal ids; each must match, character for character, the token embedded in its
        /// statement below.
        /// </summary>
        private const string HistoricalPaymentCustomerMacro = "%CustomersMacro%";
        private const string HistoricalPaymentSalesTeamMacro = "%SalesTeamsMacro%";
        private const string HistoricalPaymentTypesMacro = "%PaymentTypesMacro%";
        /// <summary>
        /// Each status fragment starts with "or" and is only meaningful when appended inside the
        /// group that FilterPaymentsWithApprovalStatuses opens with its (1 = 2) seed.
        /// </summary>
        private const string OnlyNotDeterminedStatement = @"
         or ApprovalItem.AI_ApprovalStatus = @statusNotDetermined";
        private const string OnlyWaitingForApprovalStatement = @"
         or ApprovalItem.AI_ApprovalStatus = @statusWaitingForApproval";
        private const string OnlyApprovedStatement = @"
         or ApprovalItem.AI_ApprovalStatus = @statusApproved";
        private const string OnlyPaymenTypesStatement = @"
         and Payment.PMTT_ID in (" + HistoricalPaymentTypesMacro + ")";
        private const string OnlyRejectedStatement = @"
         or ApprovalItem.AI_ApprovalStatus = @statusRejected";
        private const string OnlyNotApplicableStatement = @"
         or ApprovalItem.AI_ApprovalStatus = @statusNotApplicable";
        private const string OnlyCustomerstatement = @"
         and Payment.CUS_ID in (" + HistoricalPaymentCustomerMacro + ")";
        private const string OnlySalesTeamstatement = @"
         and Payment.ST_ID in (" + HistoricalPaymentSalesTeamMacro + ")";
        /// <summary>
        /// Both bounds are inclusive, and both the stored creation date and the parameters pass
        /// through datetime(...,'localtime'), so they are compared in the same local-time form.
        /// </summary>
        private const string OnlyCreatedDateBetweentatement = @"
         and (    (datetime(Payment.PMT_DateCreated,'localtime') >= datetime(@fromDate,'localtime'))
              and (datetime(Payment.PMT_DateCreated,'localtime') <= datetime(@tillDate,'localtime')) 
             )";
        /// <summary>
        /// Matches payments that have no ApprovalItem row at all; the not-null check matters
        /// because a NULL inside a not-in list would make the test match nothing.
        /// </summary>
        private const string OnlyNoStatusStatement = @"
         or Payment.PMT_ID not in (select ApprovalItem.PMT_ID
                                     from ApprovalItem
                                    where ApprovalItem.PMT_ID is not null) ";
        private const string OnlyNotCancelledStatement = @"
         and Payment.PMT_DateCancelled is null";
        private const string OnlyActivityStatement = @"
         and Payment.APP_ID = @activityId";
        #endregion

        public void FilterPaymentsUsingFulltext(string searchText)
        {
            FullTextSearchPayment fullTextSearchPayment = new FullTextSearchPayment();
            // The full-text helper builds its filter keyed on the PMT_ID column, so matches are
            // applied to payments by their id.
            AddFilter(fullTextSearchPayment.GetFilter(searchText, "PMT_ID"));
        }

        public void FilterPaymentsOnlyCustomers(params Customer[] customers)
        {
            // Joins the customers' internal ids with commas and substitutes them for the macro;
            // for example, ids 4 and 9 give "and Payment.CUS_ID in (4,9)".
            AddFilter(new Filter(OnlyCustomerstatement.Replace(HistoricalPaymentCustomerMacro, 
                string.Join(",", customers.Select(x => x.CustomerInternalId)))));
        }

        public void FilterPaymentsOnlySalesTeams(params SalesTeam[] salesTeams)
        {
            // Same macro substitution as for customers, here over the sales teams' internal ids
            // against Payment.ST_ID.
            AddFilter(new Filter(OnlySalesTeamstatement.Replace(HistoricalPaymentSalesTeamMacro,
                string.Join(",", salesTeams.Select(x => x.SalesTeamInternalId)))));
        }

        public void FilterPaymentsOnlyWithPaymentTypes(params PaymentMethodType[] paymentTypes)
        {
            // Same macro substitution, over the payment types' internal ids against
            // Payment.PMTT_ID.
            AddFilter(new Filter(OnlyPaymenTypesStatement.Replace(HistoricalPaymentTypesMacro,
                string.Join(",", paymentTypes.Select(x => x.PaymentTypeInternalId)))));
        }

        public void FilterPaymentsOnlyCreatedDateBetween(DateTime? from, DateTime? till)
        {
            // A missing lower bound becomes DateTime.MinValue, so only the upper bound restricts
            // the range.
            if (!from.HasValue)
            {
                from = DateTime.MinValue;
            }

            // A missing upper bound, or one equal to DateTime.MaxValue, is replaced by the date
            // two days before DateTime.MaxValue, so both parameters always carry a concrete date.
            if (!till.HasValue || till.Value.Equals(DateTime.MaxValue))
            {
                till = DateTime.MaxValue.AddDays(-2);
            }

            AddFilter(new Filter(OnlyCreatedDateBetweentatement, new DbDateTimeParameter("@fromDate", from), new DbDateTimeParameter("@tillDate", till)));
        }

        public void FilterPaymentsWithApprovalStatuses(IEnumerable<ApprovalPaymentStatus> statuses)
        {
            List<DbParameter> parameters = new List<DbParameter>();
            ApprovalPaymentStatusToDbValueConverter statusToStringConverter = new ApprovalPaymentStatusToDbValueConverter();
            List<ApprovalPaymentStatus> statusesList = statuses.ToList();

            // The group opens with (1 = 2), which is always false, so every status fragment can be
            // appended as "or ..." without tracking whether it is the first.
            string filterStatement = @" and (Payment.PMT_ID in (select ApprovalItem.PMT_ID
                                                                  from ApprovalItem
                                                                 where ApprovalItem.PMT_ID is not null
                                                                   and ((1 = 2) ";

            // Each recognized status appends its fragment and adds a string parameter holding the
            // converted database value; NoStatus has no case here and is handled after the loop.
            foreach(ApprovalPaymentStatus status in statusesList)
            {
                switch(status)
                {
                    case ApprovalPaymentStatus.NotDetermined:
                        filterStatement += OnlyNotDeterminedStatement;
                        parameters.Add(new DbStringParameter("statusNotDetermined", statusToStringConverter.Convert(ApprovalPaymentStatus.NotDetermined), true));
                        break;
                    case ApprovalPaymentStatus.WaitingForApproval:
                        filterStatement += OnlyWaitingForApprovalStatement;
                        parameters.Add(new DbStringParameter("statusWaitingForApproval", statusToStringConverter.Convert(ApprovalPaymentStatus.WaitingForApproval), true));
                        break;
                    case ApprovalPaymentStatus.Approved:
                        filterStatement += OnlyApprovedStatement;
                        parameters.Add(new DbStringParameter("statusApproved", statusToStringConverter.Convert(ApprovalPaymentStatus.Approved), true));
                        break;
                    case ApprovalPaymentStatus.Rejected:
                        filterStatement += OnlyRejectedStatement;
                        parameters.Add(new DbStringParameter("statusRejected", statusToStringConverter.Convert(ApprovalPaymentStatus.Rejected), true));
                        break;
                    case ApprovalPaymentStatus.NotApplicable:
                        filterStatement += OnlyNotApplicableStatement;
                        parameters.Add(new DbStringParameter("statusNotApplicable", statusToStringConverter.Convert(ApprovalPaymentStatus.NotApplicable), true));
                        break;
				}
            }

            // Closes the status condition and the in-subquery but leaves the outer parenthesis
            // open, so the NoStatus branch can be or-ed at the same level. Example: Approved plus
            // NoStatus yields "and (PMT_ID in (... and ((1 = 2) or status = @statusApproved)) or
            // PMT_ID not in (...))".
            filterStatement += ")) ";

            // With NoStatus alone, the in-branch reduces to (1 = 2) and matches nothing, so only
            // payments without any approval item pass.
            if(statusesList.Contains(ApprovalPaymentStatus.NoStatus))
            {
                filterStatement += OnlyNoStatusStatement;
            }

            filterStatement += ") ";

            // The filter is added only when at least one status was given. An empty list adds no
            // filter, and every payment stays in the result.
            if(parameters.Count > 0 || statusesList.Contains(ApprovalPaymentStatus.NoStatus))
            {
                AddFilter(new Filter(filterStatement, parameters.ToArray()));
            }
        }

        public void FilterPaymentsNotCancelled()
        {
            // Keeps only payments whose cancellation date is unset.
            AddFilter(new Filter(OnlyNotCancelledStatement));
        }

        public void FilterPaymentsCreatedOnActivity(CustomerActivity activity)
        {
            // Restricts the result to payments whose APP_ID equals the activity's internal id.
            AddFilter(new Filter(OnlyActivityStatement,
                new DbIntParameter("activityId", activity.GetActivityInternalId())));
        }
    }
}
