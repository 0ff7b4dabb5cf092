/*
 * Collects SQL where-clause fragments with their parameters for narrowing a FormAnswerCollection.
 * Most Filter methods add their Filter at once, while the read-only and editable requests only set
 * flags. SetParamtersForFilters, called from FormAnswerCollection.LoadItems, turns those flags
 * into filters once it knows whether the collection belongs to an activity. Customer and
 * sales-team filters write id lists straight into the SQL, and an empty list yields a condition
 * that matches no rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Recommendations;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.WorkingDay;

namespace Ixritec.BusinessLayer.Forms
{
    public class FormAnswerCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        private const string OnlyReadOnlyAnswersStatement = @"
         and FormAnswer.FA_ID not in (select EditableFormAnswers.ANS_ID
                                        from EditableFormAnswers)
         and FormAnswer.FA_Status <> @statusReadOnly";

        private static readonly string OnlyReadOnlyAnswersActivityStatement = string.Format(@"
         and ((FormAnswer.FA_ID not in (select EditableFormAnswers.ANS_ID 
                                        from EditableFormAnswers)
               and FormAnswer.FA_Status not in ({0}, {1}))
               or FormAnswer.APP_ID <> @activityIdReadOnly)", 1, 8);

        private const string OnlyFormAnswersFilledOnActivityStatement = @"
         and FormAnswer.APP_ID = @onlyActivityId";

        private const string OnlyFormAnswersFilledByStatement = @"
         and FormAnswer.USR_ID = @userId";

        private const string OnlyCustomersStatement = @"
         and FormAnswer.CUS_ID in (@customerId)";

        private const string OnlySalesTeamsStatement = @"
         and FormAnswer.FRM_ID in (select Form.FRM_ID
                                     from Form
                                    where Form.ST_ID in (@stId))";

        private const string OnlyNonSystemFormsStatement = @"
         and FormAnswer.FRM_ID in (select Form.FRM_ID
                                     from Form
                                    where Form.FRM_AvailableAt in (@availableAtVisit, @availableOutsideOfVisit, @availableViaTask))";

        private static readonly string OnlyEditableAnswersActivityStatement = string.Format(@"
         and (FormAnswer.FA_ID in (select EditableFormAnswers.ANS_ID from EditableFormAnswers) 
             or FormAnswer.FA_Status in({0}, {1}))
         and (FormAnswer.APP_ID = @activityId)", 1, 8);

        private const string OnlyEditableAnswersStatement = @"
         and (   (FormAnswer.FA_ID in (select EditableFormAnswers.ANS_ID
                                         from EditableFormAnswers))
              or (FormAnswer.FA_Status = @status)
             )";

        /// <summary>
        /// Compares the last-change time, else the posting time, in local time against both bounds
        /// inclusively; an answer with neither timestamp yields null and so never passes.
        /// </summary>
        private const string OnlyDateStatement = @"
         and datetime(coalesce(FormAnswer.FA_LastChanged, FormAnswer.FA_Posted),'localtime') >= datetime(@dateFrom,'localtime')
         and datetime(coalesce(FormAnswer.FA_LastChanged, FormAnswer.FA_Posted),'localtime') <= datetime(@dateTill,'localtime')";

        private const string OnlyFormAnswersBelongingToTripStatement = @"
         and FormAnswer.TRIP_ID = @tripId";

        private const string OnlyFormAnswersBelongingToRecommendationStatement = @"
         and FormAnswer.REC_ID = @recommendationId";

        /// <summary>
        /// Set by FilterReadOnlyAnswers and FilterEditableAnswers and read only in
        /// SetParamtersForFilters; setting both adds both conditions, combined with and.
        /// </summary>
        private bool _filterReadOnlyAnswers;
        private bool _filterEditableAnswers;

        /// <summary>
        /// Matches APP_ID exactly against the id from the activity's GetActivityInternalId.
        /// </summary>
        public void FilterFormAnswersFilledOnActivity(CustomerActivity activity)
        {
            AddFilter(new Filter(OnlyFormAnswersFilledOnActivityStatement, new DbIntParameter("onlyActivityId", activity.GetActivityInternalId())));
        }

        public void FilterFormAnswersFilledBy(User user)
        {
            AddFilter(new Filter(OnlyFormAnswersFilledByStatement, new DbIntParameter("userId", user.UserInternalId)));
        }

        public void FilterReadOnlyAnswers()
        {
            _filterReadOnlyAnswers = true;
        }

        public void FilterEditableAnswers()
        {
            _filterEditableAnswers = true;
        }

        /// <summary>
        /// Keeps answers whose form is available at a visit, outside a visit or via a task, using
        /// the stored strings from FormAvailableAtToDbValueConverter; forms with any other
        /// availability are excluded.
        /// </summary>
        public void FilterOnlyNonSystemForms()
        {
            AddFilter(new Filter(OnlyNonSystemFormsStatement,
                                 new DbStringParameter("availableAtVisit", FormAvailableAtToDbValueConverter.GetDbIdentifier(FormAvailableAt.Visit), true),
                                 new DbStringParameter("availableOutsideOfVisit", FormAvailableAtToDbValueConverter.GetDbIdentifier(FormAvailableAt.OutsideVisit), true),
                                 new DbStringParameter("availableViaTask", FormAvailableAtToDbValueConverter.GetDbIdentifier(FormAvailableAt.DrivenByTask), true)));
        }

        /// <summary>
        /// Open ends become fixed bounds: a missing start becomes DateTime.MinValue, and a missing
        /// end or DateTime.MaxValue becomes DateTime.MaxValue minus two days, so the end bound
        /// passed on is never MaxValue itself.
        /// </summary>
        public void FilterAnswersWhereCreatedDateIsBetween(DateTime? dateFrom, DateTime? dateTill)
        {
            if (!dateFrom.HasValue)
            {
                dateFrom = DateTime.MinValue;
            }
            if (!dateTill.HasValue || dateTill.Value.Equals(DateTime.MaxValue))
            {
                dateTill = DateTime.MaxValue.AddDays(-2);
            }

            AddFilter(new Filter(OnlyDateStatement, new DbDateTimeParameter("@dateFrom", dateFrom), new DbDateTimeParameter("@dateTill", dateTill)));
        }

        public void FilterAnswerByTrip(Trip trip)
        {
            AddFilter(new Filter(OnlyFormAnswersBelongingToTripStatement, new DbIntParameter("tripId", trip.TripInternalId)));
        }

        /// <summary>
        /// The recommendation id is bound as a big-integer parameter, unlike the int ids used by
        /// the other filters.
        /// </summary>
        public void FilterAnswerByRecommendation(Recommendation recommendation)
        {
            AddFilter(new Filter(OnlyFormAnswersBelongingToRecommendationStatement, new DbBigIntParameter("recommendationId", recommendation.RecommendationInternalId)));
        }

        /// <summary>
        /// Example: customers with ids 5 and 9 build "5,9,", the trailing comma is removed, and the
        /// SQL becomes "FormAnswer.CUS_ID in (5,9)". An empty sequence leaves ids empty and adds "1
        /// = 2", so no answer matches instead of the filter being dropped.
        /// </summary>
        public void FilterAnswersFilledForCustomers(IEnumerable<Customer> customers)
        {
            string ids = customers.Aggregate("", (current, customer) => current + customer.CustomerInternalId.ToString() + ",");
            if (ids != string.Empty)
            {
                AddFilter(new Filter(OnlyCustomersStatement.Replace("@customerId", ids.Remove(ids.Length - 1))));
            }
            else
            {
                AddFilter(new Filter(" and (1 = 2) "));
            }
        }

        /// <summary>
        /// Builds the list the same way as the customer filter, but matches it against Form.ST_ID
        /// through a subquery on Form; no sales teams means no results.
        /// </summary>
        public void FilterAnswersFilledForSalesTeams(IEnumerable<SalesTeam> salesTeams)
        {
            string ids = salesTeams.Aggregate("", (current, salesTeam) => current + salesTeam.SalesTeamInternalId.ToString() + ",");
            if (ids != string.Empty)
            {
                AddFilter(new Filter(OnlySalesTeamsStatement.Replace("@stId", ids.Remove(ids.Length - 1))));
            }
            else
            {
                AddFilter(new Filter(" and (1 = 2) "));
            }
        }

        /// <summary>
        /// FullTextSearchForm builds the Filter, matched against FormAnswer.FRM_ID.
        /// </summary>
        public void FilterFormsUsingFulltext(string searchText)
        {
            var ftsAdapter = new FullTextSearchForm();
            AddFilter(ftsAdapter.GetFilter(searchText, "FormAnswer.FRM_ID"));
        }

        /// <summary>
        /// Chooses the SQL for the deferred flags: without an activity owner both rules hinge on
        /// FormAnswerStatus.Delayed, and with one they hinge on statuses 1 and 8 and on the owner's
        /// activity id.
        /// </summary>
        internal void SetParamtersForFilters(Activity activityOwner)
        {
            if (activityOwner == null)
            {
                if (_filterReadOnlyAnswers)
                {
                    AddFilter(new Filter(OnlyReadOnlyAnswersStatement,
                        new DbIntParameter("statusReadOnly", (int)FormAnswerStatus.Delayed)));
                }
                if (_filterEditableAnswers)
                {
                    AddFilter(new Filter(OnlyEditableAnswersStatement,
                        new DbIntParameter("status", (int)FormAnswerStatus.Delayed)));
                }
            }
            else
            {
                if (_filterReadOnlyAnswers)
                {
                    AddFilter(new Filter(OnlyReadOnlyAnswersActivityStatement,
                        new DbIntParameter("activityIdReadOnly", activityOwner.GetActivityInternalId())));
                }
                if (_filterEditableAnswers)
                {
                    AddFilter(new Filter(OnlyEditableAnswersActivityStatement,
                        new DbIntParameter("activityId", activityOwner.GetActivityInternalId())));
                }
            }
        }
    }
}
