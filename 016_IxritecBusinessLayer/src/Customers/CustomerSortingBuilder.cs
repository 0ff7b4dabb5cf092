/*
 * Builds the ORDER BY pieces, extra joins and bound parameters for a customer query. Each public
 * AddSortingBy call appends one SortingDescription to an ordered list, and some calls also grow a
 * shared join string or a shared parameter list. The internal getters then hand those three pieces
 * out together, so every Add call must come before they are read. Joins are added only once, by a
 * text check, while most parameters are appended on every call. Several sorts splice sales team
 * ids into the SQL text, and others bind values as named parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Customers
{
    /// <summary>
    /// Mutable builder whose three pieces of state only grow; nothing in the class removes or
    /// resets an entry once added.
    /// </summary>
    public class CustomerSortingBuilder
    {
        #region private readonly fields

        /// <summary>
        /// Replaced with the comma-separated SalesTeamInternalId values from string.Join, so the
        /// ids become literal SQL text inside an "in (...)" list rather than bound parameters.
        /// </summary>
        private const string SalesTeamsMacro = "%salesTeamIds%";

        /// <summary>
        /// Replaced in VisitPrioritySortStatement by the whole OnlyMaxVisitPriorityFromSalesTeams
        /// subquery, so that subquery appears three times in the final expression.
        /// </summary>
        private const string MaxVisitPriorityFromSalesTeamsMacro = "%maxVisitPriority%";

        /// <summary>
        /// Correlated subquery giving the largest CST_Frequency among the current customer's
        /// CustomerST rows for the listed teams; it yields null when no row matches.
        /// </summary>
        private const string OnlyMaxVisitPriorityFromSalesTeams =
            @"
         (select Max(CustomerST.CST_Frequency) 
                     from CustomerST 
                    where CustomerST.CUS_Id = Customer.CUS_ID 
                      and CustomerSt.ST_ID in (%salesTeamIds%))";

        private const string OnlyMinStoreRatingFromSalesTeams =
            @"
         Coalesce((select %@minMaxStoreRating% 
            from StoreRatingHistory 
            join Appointment
              on Appointment.APP_ID = StoreRatingHistory.APP_ID 
             and Appointment.CUS_ID = Customer.CUS_ID                                     
             and Appointment.USR_ID = @userIdStoreRatingSorting
            join CustomerST
              on CustomerST.CUS_ID = Customer.CUS_ID
             and CustomerST.ST_ID = StoreRatingHistory.ST_ID
           where StoreRatingHistory.APP_ID = (select Appointment.APP_ID
                                                from Appointment                                                            
                                                join StoreRatingHistory as SRHistory
                                                  on SRHistory.APP_ID = Appointment.APP_ID
                                                 and SRHistory.ST_ID = StoreRatingHistory.ST_ID
                                               where Appointment.CUS_ID = Customer.CUS_ID
                                                 and Appointment.USR_ID = @userIdStoreRatingSorting
                                            order by datetime(Appointment.APP_START,'localtime') desc, Appointment.APP_ID desc limit 1)  
             and StoreRatingHistory.ST_ID in (%salesTeamIds%)), @nullStoreRatingHistory)";

        /// <summary>
        /// Swapped for MinStoreRating or MaxStoreRating, so the same subquery serves both the
        /// lowest and the highest rating choice.
        /// </summary>
        private const string MinMaxStoreRatingMacro = "%@minMaxStoreRating%";

        private const string MinStoreRating = "Min(StoreRatingHistory.SRH_StoreRating)";

        private const string MaxStoreRating = "Max(StoreRatingHistory.SRH_StoreRating)";

        /// <summary>
        /// Parameters collected across all Add calls, in call order; GetDbParameters copies them
        /// into an array.
        /// </summary>
        private readonly List<DbParameter> _dbParameters = new List<DbParameter>();

        /// <summary>
        /// Sort descriptions in the order the Add methods were called.
        /// </summary>
        private readonly List<SortingDescription> _sortings = new List<SortingDescription>();

        private const string JoinConditionForLastVisit =
            @"
         left outer join CustomerExt
              on      Customer.CUS_ID = CustomerExt.CUS_ID
                  and CustomerExt.USR_ID = @lastVisitUsrId";

        /// <summary>
        /// The {0} slot is filled by string.Format with one of three user-selection expressions.
        /// The VisitPriorityLastVisitDate alias keeps this join apart from the last-visit join on
        /// the same table.
        /// </summary>
        private const string JoinConditionForVisitPriority =
            @"
         left outer join CustomerExt as VisitPriorityLastVisitDate
                  on     Customer.CUS_ID = VisitPriorityLastVisitDate.CUS_ID
                     and VisitPriorityLastVisitDate.USR_ID = ({0})";

        /// <summary>
        /// Plain parameter reference: the join uses the given user's own CustomerExt row.
        /// </summary>
        private const string SelectLastVisitForUserStatement =
            @"
        @usrId";

        private const string SelectLastVisitForAnyUserFromSameSalesTeamStatement =
            @"
         select CustomerExt.USR_ID 
         from CustomerExt 
         join User_tabST 
            on    User_tabST.USR_ID = CustomerExt.USR_ID 
               and User_tabST.ST_ID in (select ST_ID 
                                       from User_tabST 
                                       where USR_ID = @usrId)
         where CustomerExt.CUS_ID = Customer.CUS_ID 
         order by CustomerExt.CUE_LastVisit desc limit 1";

        /// <summary>
        /// Chooses whichever user has the latest CUE_LastVisit for this customer, whatever their
        /// team.
        /// </summary>
        private const string SelectLastVisitForAnyUserStatement =
            @"
         select USR_ID 
         from CustomerExt
         where CUS_ID = Customer.CUS_ID 
         order by CUE_LastVisit desc limit 1";

        /// <summary>
        /// Yields -1 when the max frequency is null or 0, and 100 when there is no last visit.
        /// Otherwise it computes days since the last visit times the frequency, divided by 365,
        /// times 100, floored at 0. For example, frequency 12 and a visit 30 days ago gives
        /// 30*12/365*100 ≈ 98.6, while a visit today gives 0.
        /// </summary>
        private const string VisitPrioritySortStatement =
            @"case when %maxVisitPriority% is null or %maxVisitPriority% = 0 then -1
                when VisitPriorityLastVisitDate.CUE_LastVisit is null then 100 
                else max(0, (((julianday(date('now', 'localtime')) - julianday(date(VisitPriorityLastVisitDate.CUE_LastVisit))) * %maxVisitPriority%) / 365.0) * 100) 
           end";

        private const string OpportunityValueSortStatement =
            @"
      Coalesce(( select sum(Recommendation.REC_Value) 
           from Recommendation
           join RecommendationType on RecommendationType.RECT_ID = Recommendation.RECT_ID
           left outer join ActiveDeployment 
              on  Recommendation.REC_ID = ActiveDeployment.REC_ID
              and ActiveDeployment.CUS_ID = Customer.CUS_ID
              and (ActiveDeployment.AD_ValidFrom is null or date(ActiveDeployment.AD_ValidFrom) <= date('now', 'localtime'))
              and (ActiveDeployment.AD_ValidTill is null or date(ActiveDeployment.AD_ValidTill) >= date('now', 'localtime'))
          where Recommendation.CUS_ID = Customer.CUS_ID
            and (Recommendation.REC_ValidFrom is null or date(Recommendation.REC_ValidFrom) <= date('now', 'localtime'))
            and (Recommendation.REC_ValidTill is null or date(Recommendation.REC_ValidTill) >= date('now', 'localtime'))
            and exists( select 1
                          from CustomerST
                         where CustomerST.CUS_ID = Customer.CUS_ID
                           and CustomerST.ST_ID = Recommendation.ST_ID)
            and exists( select 1
                          from User_tabST
                         where User_tabST.USR_ID = %@userId%
                           and User_tabST.ST_ID = Recommendation.ST_ID)
            and (RecommendationType.GRP_IDUsr is null or exists(    select 1
                                                                      from UserGroup
                                                                inner join GroupDefinition GroupDefinition
                                                                        on UserGroup.GRP_ID = GroupDefinition.GRP_ID
                                                                       and GroupDefinition.GRP_INTTYPE = 3
                                                                       and date(Coalesce(GroupDefinition.GRP_FROM, date('now', 'localtime'))) <= date('now', 'localtime')
                                                                       and date(Coalesce(GroupDefinition.GRP_TILL, date('now', 'localtime'))) >= date('now', 'localtime')
                                                                     where UserGroup.GRP_ID = RecommendationType.GRP_IDUsr
                                                                       and UserGroup.USR_ID = %@userId%))
            and Recommendation.REC_Status = 1
                   ), @nullOpportunityValue) ";

        private const string UserIdOpportunitySortParameter = "@userIdOppSort";

        /// <summary>
        /// Concatenated join clauses; callers check it with Contains before appending, so identical
        /// join text appears once.
        /// </summary>
        private string _joinConditionStatement = string.Empty;

        #endregion

        #region public methods

        /// <summary>
        /// The leading case expression maps a present city to 0 and a missing one to 1, keeping
        /// null cities in a group apart from named ones before the cities themselves are compared.
        /// </summary>
        public void AddSortingByCity(SortingDirection direction)
        {
            SortingDescription sortingDescription = null;

            switch (direction)
            {
                case SortingDirection.Ascending:
                    {
                        sortingDescription = new SortingDescription(
                                "(case when (Customer.CUS_City is not null) then 0 when (Customer.CUS_City is null) then 1  end), Customer.CUS_City",
                                SortingDirection.Ascending);
                    }

                    break;

                case SortingDirection.Descending:
                    {
                        sortingDescription = new SortingDescription(
                                "(case when (Customer.CUS_City is not null) then 0 when (Customer.CUS_City is null) then 1  end), Customer.CUS_City",
                                SortingDirection.Descending);
                    }

                    break;
            }

            // A direction matching neither case leaves sortingDescription null, and that null is
            // still added to the list.
            _sortings.Add(sortingDescription);
        }

        /// <summary>
        /// Same null grouping as the city sort, applied to CUS_REALID.
        /// </summary>
        public void AddSortingById(SortingDirection direction)
        {
            SortingDescription sortingDescription = null;

            switch (direction)
            {
                case SortingDirection.Ascending:
                    {
                        sortingDescription = new SortingDescription(
                                "(case when (Customer.CUS_REALID is not null) then 0 when (Customer.CUS_REALID is null) then 1  end), Customer.CUS_REALID",
                                SortingDirection.Ascending);
                    }

                    break;

                case SortingDirection.Descending:
                    {
                        sortingDescription = new SortingDescription(
                                "(case when (Customer.CUS_REALID is not null) then 0 when (Customer.CUS_REALID is null) then 1  end), Customer.CUS_REALID",
                                SortingDirection.Descending);
                    }

                    break;
            }

            _sortings.Add(sortingDescription);
        }

        /// <summary>
        /// The expression reads CustomerExt without an alias, so it depends on
        /// JoinConditionForLastVisit being present in the join string.
        /// </summary>
        public void AddSortingByLastVisit(User user, SortingDirection direction)
        {
            SortingDescription sortingDescription = null;
            switch (direction)
            {
                case SortingDirection.Ascending:
                    {
                        sortingDescription = new SortingDescription(
                                "(case when (CustomerExt.CUE_LastVisit is not null) then 0 when (CustomerExt.CUE_LastVisit is null) then 1  end), datetime(CustomerExt.CUE_LastVisit,'localtime')",
                                SortingDirection.Ascending);
                    }

                    break;

                case SortingDirection.Descending:
                    {
                        sortingDescription = new SortingDescription(
                                "(case when (CustomerExt.CUE_LastVisit is not null) then 0 when (CustomerExt.CUE_LastVisit is null) then 1  end), datetime(CustomerExt.CUE_LastVisit,'localtime')",
                                SortingDirection.Descending);
                    }

                    break;
            }

            _sortings.Add(sortingDescription);

            // Prevents a second identical join on repeated calls. Because the join text never
            // changes, a later call with another user keeps the first user's lastVisitUsrId.
            if (!_joinConditionStatement.Contains(JoinConditionForLastVisit))
            {
                _joinConditionStatement += JoinConditionForLastVisit;
                _dbParameters.Add(new DbIntParameter("lastVisitUsrId", user.UserInternalId));
            }
        }

        /// <summary>
        /// No null grouping here; the direction is passed through unchanged.
        /// </summary>
        public void AddSortingByName(SortingDirection direction)
        {
            var sortingDescription = new SortingDescription("Customer.CUS_NAME", direction);
            _sortings.Add(sortingDescription);
        }

        /// <summary>
        /// Requires the VisitPriorityLastVisitDate join; which user's last visit it uses comes from
        /// visitPriorityData.
        /// </summary>
        public void AddSortingByVisitPriority(
            User user, 
            IEnumerable<SalesTeam> salesTeam, 
            SortingDirection direction,
            CustomerVisitPriorityData visitPriorityData)
        {
            // Only null is rejected. An empty sequence still proceeds and yields an empty id list.
            if (salesTeam == null)
            {
                throw new InvalidOperationException("Sorting by visit priority requires sales team.");
            }

            SortingDescription sortingDescription = null;
            switch (direction)
            {
                case SortingDirection.Ascending:
                    {
                        // Inner Replace puts the team ids into the max-frequency subquery; the
                        // outer Replace puts that subquery into each of the three
                        // %maxVisitPriority% places. With teams 3 and 7 the text becomes
                        // "CustomerSt.ST_ID in (3,7)".
                        sortingDescription = new SortingDescription(
                            VisitPrioritySortStatement.Replace(
                                MaxVisitPriorityFromSalesTeamsMacro,
                                OnlyMaxVisitPriorityFromSalesTeams.Replace(
                                    SalesTeamsMacro,
                                    string.Join(",", salesTeam.Select(x => x.SalesTeamInternalId)))),
                                    SortingDirection.Ascending);
                    }

                    break;

                case SortingDirection.Descending:
                    {
                        sortingDescription = new SortingDescription(
                            VisitPrioritySortStatement.Replace(
                                MaxVisitPriorityFromSalesTeamsMacro, 
                                OnlyMaxVisitPriorityFromSalesTeams.Replace(
                                    SalesTeamsMacro,
                                    string.Join(",", salesTeam.Select(x => x.SalesTeamInternalId)))),
                                        SortingDirection.Descending);
                    }

                    break;
            }

            _sortings.Add(sortingDescription);

            // The join text depends on PerformedBy, so calls with different PerformedBy values
            // produce different text and each passes the Contains check.
            var newJoinStatement = GetJoinConditionForVisitPriority(visitPriorityData);

            if (!_joinConditionStatement.Contains(newJoinStatement))
            {
                _joinConditionStatement += newJoinStatement;
                // Bound whenever the join is new, including the any-user variant whose subquery
                // does not reference @usrId.
                _dbParameters.Add(new DbIntParameter("usrId", user.UserInternalId));
            }
        }

        /// <summary>
        /// Same null grouping as the city sort, applied to CUS_ZIP.
        /// </summary>
        public void AddSortingByZip(SortingDirection direction)
        {
            SortingDescription sortingDescription = null;

            switch (direction)
            {
                case SortingDirection.Ascending:
                    {
                        sortingDescription = new SortingDescription(
                                    "(case when (Customer.CUS_ZIP is not null) then 0 when (Customer.CUS_ZIP is null) then 1  end), Customer.CUS_ZIP",
                                    SortingDirection.Ascending);
                    }

                    break;

                case SortingDirection.Descending:
                    {
                        sortingDescription = new SortingDescription(
                                    "(case when (Customer.CUS_ZIP is not null) then 0 when (Customer.CUS_ZIP is null) then 1  end), Customer.CUS_ZIP",
                                    SortingDirection.Descending);
                    }
                    break;
            }

            _sortings.Add(sortingDescription);
        }

        /// <summary>
        /// The rated appointment is limited to those of this user, and the null fallback is chosen
        /// so unrated customers land at the end in either direction.
        /// </summary>
        public void AddSortingByStoreRating(User user, IEnumerable<SalesTeam> salesTeams, SortingDirection direction)
        {
            // Only null is rejected. When the score mode is SalesTeamSequence, the given teams are
            // ignored further down in favour of the user's default team.
            if (salesTeams == null)
            {
                throw new InvalidOperationException("Sorting by store rating requires sales team.");
            }

            SortingDescription sortingDescription = null;

            DbIntParameter nullStoreRatingHistoryParameter = null;
            
            // Highest selects the Max aggregate, and any other score selects Min.
            // SalesTeamSequence narrows the team list to user.DefaultSalesTeam; otherwise every id
            // in salesTeams is joined with commas.
            var sqlSortingForSalesTeams = OnlyMinStoreRatingFromSalesTeams
                .Replace(
                    MinMaxStoreRatingMacro,
                    user.StoreRatingScore == Ixritec.BusinessLayer.StoreRatings.StoreRatingScore.Highest
                        ? MaxStoreRating
                        : MinStoreRating)
                .Replace(
                    SalesTeamsMacro,
                    user.StoreRatingScore == Ixritec.BusinessLayer.StoreRatings.StoreRatingScore.SalesTeamSequence
                        ? user.DefaultSalesTeam.SalesTeamInternalId.ToString()
                        : string.Join(",", salesTeams.Select(x => x.SalesTeamInternalId)));

            switch (direction)
            {
                case SortingDirection.Ascending:
                    sortingDescription = new SortingDescription(
                        sqlSortingForSalesTeams,
                        SortingDirection.Ascending);
                    // Int32.MaxValue makes customers without a rating sort after every rated one
                    // when ascending.
                    nullStoreRatingHistoryParameter = new DbIntParameter(
                        "nullStoreRatingHistory",
                        Int32.MaxValue);

                    break;

                case SortingDirection.Descending:
                    sortingDescription = new SortingDescription(
                        sqlSortingForSalesTeams,
                        SortingDirection.Descending);
                    // Int32.MinValue puts customers without a rating after every rated one when
                    // descending.
                    nullStoreRatingHistoryParameter = new DbIntParameter(
                            "nullStoreRatingHistory",
                            Int32.MinValue);
                    break;
            }

            // Both parameters are appended on every call, with no check for an existing entry of
            // the same name.
            _dbParameters.Add(new DbIntParameter("userIdStoreRatingSorting", user.UserInternalId));
            _dbParameters.Add(nullStoreRatingHistoryParameter);
            _sortings.Add(sortingDescription);
        }

        /// <summary>
        /// Orders by squared degree differences, always ascending, with customers missing either
        /// coordinate flagged 1. Longitude difference d is taken as min(d, 360 − d), so 179 and
        /// −179 are 2 apart, not 358. The result is not scaled by latitude, so it ranks by degrees
        /// rather than true distance.
        /// </summary>
        public void AddSortingByDistance(GeographicCoordinates currentCoordinates)
        {
            const string sortingByDistanceExpression = @"(case when (Customer.CUS_Lat is null or Customer.CUS_Long is null) then 1 else 0 end), ((Customer.CUS_Lat - @currLat) * (Customer.CUS_Lat - @currLat))  + ((min(abs(Customer.CUS_Long - @currLong), 360 - abs(Customer.CUS_Long - @currLong)))  * (min(abs(Customer.CUS_Long - @currLong), 360 - abs(Customer.CUS_Long - @currLong))))";

            var sortingDescription = new SortingDescription(sortingByDistanceExpression, SortingDirection.Ascending);

            // Both coordinates are bound as parameters on each call and referenced by name in the
            // expression.
            _dbParameters.Add(new DbDoubleParameter("currLat", currentCoordinates.Latitude));
            _dbParameters.Add(new DbDoubleParameter("currLong", currentCoordinates.Longitude));
            _sortings.Add(sortingDescription);
        }

        /// <summary>
        /// The query text is used as it stands, always descending, with its parameters; no joins are
        /// added for it.
        /// </summary>
        public void AddSortingByQuests(string sortingByQuestsQuery, IEnumerable<DbParameter> sortingByQuestsParameters)
        {
            var sortingDescription = new SortingDescription(sortingByQuestsQuery, SortingDirection.Descending);
            // Caller-supplied parameters join the shared list unchanged, so their names must not
            // clash with those bound by other sorts.
            _dbParameters.AddRange(sortingByQuestsParameters);
            _sortings.Add(sortingDescription);
        }

        /// <summary>
        /// The user id is bound as a parameter rather than spliced into the text, and the null
        /// fallback depends on direction.
        /// </summary>
        public void AddSortingByOpportunityValue(SortingDirection direction, User user)
        {
            SortingDescription sortingDescription = null;

            DbDecimalParameter nullOpportunityValue = null;

            // Turns both %@userId% placeholders into the @userIdOppSort parameter reference.
            var sqlSortingForOpportunityValue = OpportunityValueSortStatement.Replace(
                "%@userId%",
                UserIdOpportunitySortParameter);

            switch (direction)
            {
                case SortingDirection.Ascending:
                    sortingDescription = new SortingDescription(
                        sqlSortingForOpportunityValue,
                        SortingDirection.Ascending);
                    // decimal.MaxValue puts customers without a qualifying value after all others
                    // when ascending.
                    nullOpportunityValue = new DbDecimalParameter(
                        "nullOpportunityValue",
                        decimal.MaxValue);

                    break;

                case SortingDirection.Descending:
                    sortingDescription = new SortingDescription(
                        sqlSortingForOpportunityValue,
                        SortingDirection.Descending);
                    // A null fallback relies on SQLite ordering nulls lowest, which places these
                    // customers last when descending.
                    nullOpportunityValue = new DbDecimalParameter(
                            "nullOpportunityValue",
                            null);
                    break;
            }

            // Both parameters are appended on every call, with no check for an existing entry.
            _dbParameters.Add(nullOpportunityValue);
            _dbParameters.Add(new DbIntParameter(UserIdOpportunitySortParameter, user.UserInternalId));
            _sortings.Add(sortingDescription);
        }

        #endregion

        #region internal methods

        /// <summary>
        /// Returns a new array, so later Add calls do not change an array already handed out.
        /// </summary>
        internal DbParameter[] GetDbParameters()
        {
            return _dbParameters.ToArray();
        }

        internal string GetJoinConditionStatement()
        {
            return _joinConditionStatement;
        }

        /// <summary>
        /// Returns the live list rather than a copy, so it reflects Add calls made after it was
        /// obtained.
        /// </summary>
        internal IEnumerable<SortingDescription> GetSortings()
        {
            return _sortings;
        }

        #endregion

        #region private methods

        /// <summary>
        /// AnyUserFromSameSalesTeam and AnyUser choose their own subqueries, and any other
        /// PerformedBy value falls back to the user's own id.
        /// </summary>
        private static string GetJoinConditionForVisitPriority(CustomerVisitPriorityData customerVisitPriorityData)
        {
            var sqlStatement = SelectLastVisitForUserStatement;
            if (customerVisitPriorityData.PerformedBy == CustomerLastVisitPerformedBy.AnyUserFromSameSalesTeam)
            {
                sqlStatement = SelectLastVisitForAnyUserFromSameSalesTeamStatement;
            }
            else if (customerVisitPriorityData.PerformedBy == CustomerLastVisitPerformedBy.AnyUser)
            {
                sqlStatement = SelectLastVisitForAnyUserStatement;
            }

            return string.Format(JoinConditionForVisitPriority, sqlStatement);
        }

        #endregion
    }
}
