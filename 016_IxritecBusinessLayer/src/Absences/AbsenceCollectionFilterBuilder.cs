/*
 * Adds conditions and a date sort direction to an absence collection query. The status filter
 * turns each status into its quoted stored name inside an IN list, and AbsenceCollection reads
 * DateSorting when it sets its item order.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Absences
{
    public class AbsenceCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        #region Statements

        private const string AbsenceStatusesMacro = @"%AbsenceStatuses%";

        private const string OnlyWithStatusStatement = @"
                and Absence.ABS_Status in (%AbsenceStatuses%)";

        #endregion

        /// <summary>
        /// Holds default(SortingDirection) until OrderByDateDirection is called.
        /// </summary>
        private SortingDirection _dateSorting;

        public void FilterOnlyAbsencesWithStatuses(params AbsenceStatus[] statuses)
        {
            var converter = new AbsenceStatusToDbValueConverter();
            // For Pending and Approved this adds "and Absence.ABS_Status in
            // ('Pending','Approved')".
            AddFilter(new Filter(OnlyWithStatusStatement.Replace(AbsenceStatusesMacro, string.Join(",", statuses.Select(x => $"'{converter.Convert(x)}'")))));
        }

        public void OrderByDateDirection(SortingDirection sortingDirection)
        {
            _dateSorting = sortingDirection;
        }

        public SortingDirection DateSorting => _dateSorting;
    }
}
