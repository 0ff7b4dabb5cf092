/*
 * Common contract for an activity whatever its source, covering identity, timing, status,
 * priority, codelist values and free text, integer and decimal fields. Start and End are read-only
 * here and change only through SetStartDateAsync and SetEndDateAsync.
 */
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.BusinessLayer;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using System;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Activities.ExternalActivitySupport
{
    internal interface IActivity
    {
        #region Public members

        /// <summary>
        /// Nullable, unlike the string Id and UniqueIdentifier.
        /// </summary>
        int? ActivityInternalId { get; }

        TimeSpan ActualDuration { get; }

        string Id { get; }

        bool IsFromLocalDatabase { get; }

        BusinessLayer.Activities.RelatedEntity RelatedEntity { get; }

        IActivitySource Source { get; }

        /// <summary>
        /// One of Database, Subordinate or ExternalCalendar.
        /// </summary>
        ActivitySourceType SourceType { get; }

        DateTime StartOfInProgressActivity { get; }

        string UniqueIdentifier { get; }

        CodelistItem Codelist1Value { get; set; }

        CodelistItem Codelist2Value { get; set; }

        CodelistItem Codelist3Value { get; set; }

        CodelistItem Codelist4Value { get; set; }

        CodelistItem Codelist5Value { get; set; }

        CodelistItem Codelist6Value { get; set; }

        decimal? DecimalField { get; set; }

        string Description { get; set; }

        /// <summary>
        /// Nullable, like Start, so either end of the time range may be unset.
        /// </summary>
        DateTime? End { get; }

        int? IntegerField { get; set; }

        string Note { get; set; }

        CodelistItem NoVisitReason { get; set; }

        BusinessLayer.Activities.ActivityPriority Priority { get; set; }

        CodelistItem Purpose { get; set; }

        DateTime? Start { get; }

        BusinessLayer.Activities.ActivityStatus Status { get; set; }

        string TextField { get; set; }

        CodelistItem Type { get; set; }

        #endregion

        #region Public methods

        Task SetStartDateAsync(DateTime? startDate);

        Task SetEndDateAsync(DateTime? endDate);

        #endregion
    }
}
