using System;

using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.WorkingDay;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.BusinessLayer.Activities
{
   /// <summary>
   /// Builds SQL fragments over the Appointment table; each Filter call appends its own condition,
   /// and all conditions start with "and" so they chain onto the base query.
   /// </summary>
   public class ActivityCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
   {
      #region Statement constatnts
      private const string OnlyCustomerStatement = @"
         and Appointment.CUS_ID = @customerId";

      private const string OnlyCustomerActivitesStatement = @"
         and Appointment.CUS_ID is not null";

      private const string OnlyNonCustomerActivitesStatement = @"
         and Appointment.CUS_ID is null";

      /// <summary>
      /// The status fragments start with "or" because they are appended inside the "(1 = 2)" group
      /// built by FilterActivitiesWithStatuses, never straight onto the query.
      /// </summary>
      private const string OnlyScheduledStatement = @"
         or Appointment.APP_Status = @statusScheduled";

      private const string OnlyConfirmedStatement = @"
         or Appointment.APP_Status = @statusConfirmed";

      private const string OnlyOpenedStatement = @"
         or Appointment.APP_Status = @statusOpened";

      private const string OnlyInProgressStatement = @"
         or Appointment.APP_Status = @statusInProgress";

      private const string OnlyCancelledStatement = @"
         or Appointment.APP_Status = @statusCancelled";

      private const string OnlyClosedStatement = @"
         or Appointment.APP_Status = @statusClosed";

      private const string OnlyTypeStatement = @"
         and Appointment.APP_Type = @onlyTypeId";

      /// <summary>
      /// Compares full date and time, so only activities whose start lies inside the range match;
      /// the end time is not checked.
      /// </summary>
      private const string OnlyActivitiesWitihinTimeSpanStatement = @"
         and datetime(Appointment.APP_Start,'localtime') >= datetime(@dateStart,'localtime')
         and datetime(Appointment.APP_Start,'localtime') <= datetime(@dateEnd,'localtime')";

      /// <summary>
      /// Overlap test: an activity matches when it starts before the range ends and ends after the
      /// range starts, so multi-day activities touching the range are included.
      /// </summary>
      private const string OnlyMultidaysActivitiesWitihinTimeSpanStatement = @"
         and datetime(Appointment.APP_Start,'localtime') <= datetime(@dateEnd,'localtime')
         and datetime(Appointment.APP_End,'localtime') >= datetime(@dateStart,'localtime')";

      /// <summary>
      /// Customer activities match only on their owner; non-customer activities also match when the
      /// user is listed in EventUser for that appointment.
      /// </summary>
      private const string OnlyUserStatement = @"
         and (    (    Appointment.CUS_ID is not null 
                   and Appointment.USR_ID = @onlyUserId)
               or (    Appointment.CUS_ID is null
                   and (   (Appointment.USR_ID = @onlyUserId)
                        OR (    Appointment.USR_ID <> @onlyUserId 
	                         and exists (select 1 
                                          from EventUser 
                                         where EventUser.APP_ID = Appointment.APP_ID 
		                                     and EventUser.USR_ID = @onlyUserId)
		                     )
		                )
	               )
            )";

      /// <summary>
      /// Uses date() rather than datetime(), so any overlap by calendar day counts, ignoring the
      /// time of day.
      /// </summary>
      private const string OnlyActivitiesCrossingTimeSpanStatement = @"
         and date(Appointment.APP_End,'localtime') >= date(@dateStart,'localtime')
         and date(Appointment.APP_Start,'localtime') <= date(@dateEnd,'localtime')";

      private const string OnlyActivitiesWhereTripIsStatement = @"
         and Appointment.TRIP_ID = @tripId";

      private const string OnlyActivitiesWhereTripIsEmptyStatement = @"
         and Appointment.TRIP_ID is null";

      private const string OnlyActivitiesWhereTripIsEmptyOrIsStatement = @"
         and (Appointment.TRIP_ID = @tripId or Appointment.TRIP_ID is null)";

      /// <summary>
      /// Activities without a trip must start inside the range; activities on the given trip are
      /// included regardless of dates.
      /// </summary>
      private const string OnlyMultidayTripActivitiesStatement = @"
         and ((Appointment.TRIP_ID is null
              and datetime(Appointment.APP_Start,'localtime') >= datetime(@dateStart,'localtime')
              and datetime(Appointment.APP_Start,'localtime') <= datetime(@dateEnd,'localtime'))
          or Appointment.TRIP_ID = @tripId)
         ";

      /// <summary>
      /// Matches when the appointment has any monitoring answer whose definition contains a row of
      /// one of the five listed answer types.
      /// </summary>
      private const string OnlyActivitiesWithFilledMonitoringContainingAtLeastOneKPIQuestion = @"
         and exists ( select 1
                      from MonitoringAns
                      join MonitoringDefRow on MonitoringAns.MTD_ID = MonitoringDefRow.MTD_ID
                      where MonitoringAns.APP_ID == Appointment.APP_ID
                            and MonitoringDefRow.MTDR_AnsType in (@QFacings, @QOutOfStock, @QDistribution, @QLinearSpace, @ShareOfShelf)
                    ) ";
      #endregion

      /// <summary>
      /// Moznost filtrovat aktivity ktere maji datem event. Hour zacatku a konce v urcitem rozmezi "start" az "end". Slouzi pro nacitani aktivit v danem textu formulare s vyuzitim custom filters.
      /// Poznamka: Parametry mohou byt null.
      /// </summary>
      /// <param name="start">Datum a hodina eventu musi byt pozdejc nez start</param>
      /// <param name="end">Datum a hodina eventu musi byt drive nez end</param>
      public void FilterActivitiesWitihinTimeSpan(DateTime? start, DateTime? end)
      {
        // A missing start means no lower bound.
        if (!start.HasValue)
            start = DateTime.MinValue;

         // MaxValue is pulled back two days so the value stays in range when converted or shifted
         // to local time; without it the date conversion could overflow.
         if (!end.HasValue || end.Value.Equals(DateTime.MaxValue))
            end = DateTime.MaxValue.AddDays(-2);

         var filter = new Filter(OnlyActivitiesWitihinTimeSpanStatement,
                                 new DbDateTimeParameter("dateStart", start),
                                 new DbDateTimeParameter("dateEnd", end));
         AddFilter(filter);
      }

      /// <summary>
      /// Moznost filtrovat multi-denni aktivity ktere se protinaji v urcitem rozmezi start.
      ///  Protina-li se alespon jedna minuta, aktivita je obsazena ve vysledku.
      /// </summary>
      /// <param name="start">Datum a hodina eventu musi byt pozdejc nez start</param>
      /// <param name="end">Datum a hodina eventu musi byt drive nez end</param>
      public void FilterMultidaysActivitiesWitihinTimeSpan(DateTime? start, DateTime? end)
      {
         // Same open-bound handling as FilterActivitiesWitihinTimeSpan.
         if (!start.HasValue)
            start = DateTime.MinValue;

         if (!end.HasValue || end.Value.Equals(DateTime.MaxValue))
            end = DateTime.MaxValue.AddDays(-2);

         var filter = new Filter(OnlyMultidaysActivitiesWitihinTimeSpanStatement,
                                 new DbDateTimeParameter("dateStart", start),
                                 new DbDateTimeParameter("dateEnd", end));
         AddFilter(filter);
      }


      /// <summary>
      /// Moznost filtrovat aktivity ktere se protinaji v urcitem rozmezi start. Toto zahrnuje i aktivity ktere trvaji vice dni.
      ///  Protina-li se alespoň jeden den, aktivita je obsazena ve výsledku.
      /// </summary>
      /// <param name="start">Startovací datum kdy by ma aktivita nejdriv zacit.</param>
      /// <param name="end">Posledni pripustne datum kdy by ma aktivita skoncit.</param>
      public void FilterActivitiesCrossingTimeSpan(DateTime start, DateTime end)
      {
         // Both bounds are required here; there is no open-range fallback.
         var filter = new Filter(OnlyActivitiesCrossingTimeSpanStatement,
                                 new DbDateTimeParameter("dateStart", start),
                                 new DbDateTimeParameter("dateEnd", end));
         AddFilter(filter);
      }

      /// <summary>
      /// Leave only activity with given status
      /// </summary>
      public void FilterActivitiesWithStatuses(params System.Collections.Generic.IEnumerable<ActivityStatus> statuses)
      {
         var parameters = new System.Collections.Generic.List<DbParameter>();

         // "1 = 2" is always false, so the group starts empty and each appended "or" adds one
         // allowed status; the parameter names differ per status so several can be combined.
         var textFilter = " and ((1 = 2) ";
         // A status listed twice appends its clause and parameter twice with the same name.
         foreach (var status in statuses)
         {
            // Statuses not in this switch add nothing.
            switch (status)
            {
               case ActivityStatus.Scheduled:
                  textFilter += OnlyScheduledStatement;
                  parameters.Add(new DbIntParameter("statusScheduled", (int)ActivityStatus.Scheduled));
                  break;
               case ActivityStatus.Confirmed:
                  textFilter += OnlyConfirmedStatement;
                  parameters.Add(new DbIntParameter("statusConfirmed", (int)ActivityStatus.Confirmed));
                  break;
               case ActivityStatus.Opened:
                  textFilter += OnlyOpenedStatement;
                  parameters.Add(new DbIntParameter("statusOpened", (int)ActivityStatus.Opened));
                  break;
               case ActivityStatus.InProgress:
                  textFilter += OnlyInProgressStatement;
                  parameters.Add(new DbIntParameter("statusInProgress", (int)ActivityStatus.InProgress));
                  break;
               case ActivityStatus.Cancelled:
                  textFilter += OnlyCancelledStatement;
                  parameters.Add(new DbIntParameter("statusCancelled", (int)ActivityStatus.Cancelled));
                  break;
               case ActivityStatus.Closed:
                  textFilter += OnlyClosedStatement;
                  parameters.Add(new DbIntParameter("statusClosed", (int)ActivityStatus.Closed));
                  break;
            }
         }
         textFilter += ") ";

         // When no known status was given the filter is skipped entirely, so an empty list leaves
         // every status in the result rather than none.
         if (parameters.Count > 0)
         {
            var filter = new Filter(textFilter, parameters.ToArray());
            AddFilter(filter);
         }
      }

      /// <summary>
      /// Moznost filtrovat pouze pro jednoho zakaznika dle Id. Slouzi pro nacitani aktivit v danem textu formulare s vyuzitim custom filters.
      /// </summary>
      public void FilterActivitesForCustomer(Customer customer)
      {
         // Throws if customer is null; the same applies to user, codelistItem and trip in the
         // methods below.
         var filter = new Filter(OnlyCustomerStatement,
                                 new DbIntParameter("customerId", customer.CustomerInternalId));

         AddFilter(filter);
      }

      /// <summary>
      /// Moznost filtrovat jen aktivity s pripojenym zakaznikem.
      /// </summary>
      public void FilterCustomerActivites()
      {
         var filter = new Filter(OnlyCustomerActivitesStatement);
         AddFilter(filter);
      }

      /// <summary>
      /// Moznost filtrovat jen aktivity bez pripojenych zakazniku.
      /// </summary>
      public void FilterNonCustomerActivities()
      {
         var filter = new Filter(OnlyNonCustomerActivitesStatement);
         AddFilter(filter);
      }

      /// <summary>
      /// Possibility to filter only for one user by Id.
      /// </summary>
      public void FilterActivitiesForUser(User user)
      {
         var filter = new Filter(OnlyUserStatement,
                                 new DbIntParameter("onlyUserId", user.UserInternalId));

         AddFilter(filter);
      }

      /// <summary>
      /// Possibility to filter only for one activity type by Id.
      /// </summary>
      public void FilterActivitiesForType(CodelistItem codelistItem)
      {
         var filter = new Filter(OnlyTypeStatement,
                                 new DbIntParameter("onlyTypeId", codelistItem.CodelistItemInternalId));

         AddFilter(filter);
      }

      /// <summary>
      /// Leave only activity within given trip
      /// </summary>
      public void FilterActivitiesWhereTripIs(Trip trip)
      {
         var filter = new Filter(OnlyActivitiesWhereTripIsStatement,
            new DbIntParameter("tripId", trip.TripInternalId));

         AddFilter(filter);
      }

      /// <summary>
      /// Leave only activities without any trip
      /// </summary>
      public void FilterActivitiesWhereTripIsEmpty()
      {
         var filter = new Filter(OnlyActivitiesWhereTripIsEmptyStatement);

         AddFilter(filter);
      }

      /// <summary>
      /// Leave only activities without any trip or within the given trip
      /// </summary>
      public void FilterActivitiesWhereTripIsEmptyOrIs(Trip trip)
      {
         var filter = new Filter(OnlyActivitiesWhereTripIsEmptyOrIsStatement,
            new DbIntParameter("tripId", trip.TripInternalId));

         AddFilter(filter);
      }

      /// <summary>
      /// Include all activities within the given timespan whose Trip is set to null or to the given trip.
      /// </summary>
      public void FilterActivitiesWithinTimespanWithEmptyTripOrWhereTripIs(DateTime? start, DateTime? end, Trip trip)
      {
         if (!start.HasValue)
            start = DateTime.MinValue;

         if (!end.HasValue || end.Value.Equals(DateTime.MaxValue))
            end = DateTime.MaxValue.AddDays(-2);

         // Shares the parameter names dateStart, dateEnd and tripId with other filters, so
         // combining it with another filter using those names binds the same names twice.
         var filter = new Filter(OnlyMultidayTripActivitiesStatement,
                                 new DbDateTimeParameter("dateStart", start),
                                 new DbDateTimeParameter("dateEnd", end),
                                 new DbIntParameter("tripId", trip.TripInternalId));
         AddFilter(filter);
      }

      /// <summary>
      /// Leave only activities where, at the same time, at least one KPI Monitoring answer is filled and the activity also contains a Monitoring questionnaire.
      /// Example: assigned KPI questions are: Story, Facings, Out of Stock. If Story is filled and Monitoring Questionnaire is filled,
      /// then activity is valid since it contains a KPI element from the assigned KPI elements. If neither a Monitoring Questionnaire,
      /// or any KPI question have been filled, then the activity does not pass.
      /// </summary>
      public void FilterActivitiesWithFilledMonitoringContainingAtLeastOneKPIQuestion()
      {
         // These names include the "@" prefix, unlike the other parameters in this class, and
         // match the placeholders in the statement as written.
         var filter = new Filter(OnlyActivitiesWithFilledMonitoringContainingAtLeastOneKPIQuestion,
                                 new DbIntParameter("@QFacings", (int)MonitoringQuestionDataType.Facings),
                                 new DbIntParameter("@QOutOfStock", (int)MonitoringQuestionDataType.OutOfStock),
                                 new DbIntParameter("@QDistribution", (int)MonitoringQuestionDataType.Distribution),
                                 new DbIntParameter("@QLinearSpace", (int)MonitoringQuestionDataType.LinearSpace),
                                 new DbIntParameter("@ShareOfShelf", (int)MonitoringCategoryQuestionDataType.ShareOfShelf));

         AddFilter(filter);
      }
   }
}
