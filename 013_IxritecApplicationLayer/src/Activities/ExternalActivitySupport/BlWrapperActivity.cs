/*
 * Adapts a business-layer activity to the application-layer IActivity interface by forwarding each
 * property to the wrapped object, so reads and writes act on that object directly and nothing is
 * copied or cached. The wrapper always reports a database source. Start and End are read-only
 * here. They change only through the async setters, which check the activity's status and, for
 * confirmed activities, the current user's permission first.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.ApplicationLayer.Activities.ExternalActivitySupport
{
    using ActivityStatus = Ixritec.BusinessLayer.Activities.ActivityStatus;
    using ActivityPriority = Ixritec.BusinessLayer.Activities.ActivityPriority;
    using RelatedEntity = Ixritec.BusinessLayer.Activities.RelatedEntity;
    internal class BlWrapperActivity : IActivity
    {
        /// <summary>
        /// The wrapped business-layer activity. Every forwarding member reads or writes it at call
        /// time, so a null passed to the constructor surfaces only when a member is first used.
        /// </summary>
        private readonly Ixritec.BusinessLayer.Activities.Activity _activity;

        internal BlWrapperActivity(Ixritec.BusinessLayer.Activities.Activity activity)
        {
            _activity = activity;
            // Each wrapper gets its own source object. Derived wrappers declare their own Source,
            // which hides this one.
            this.Source = new ActivityDatabaseSource();
        }

        public int? ActivityInternalId
        {
            get
            {
                return _activity.ActivityInternalId;
            }
        }

        public TimeSpan ActualDuration
        {
            get
            {
                return _activity.ActualDuration;
            }
        }

        public string Id
        {
            get { return this._activity.Id; }
        }

        public bool IsFromLocalDatabase
        {
            get
            {
                // Fixed regardless of the wrapped activity, together with the constant Database
                // SourceType below.
                return true;
            }
        }

        public RelatedEntity RelatedEntity
        {
            get
            {
                return _activity.RelatedEntity;
            }
        }

        public IActivitySource Source { get; }

        public ActivitySourceType SourceType
        {
            get
            {
                return ActivitySourceType.Database;
            }
        }

        public DateTime StartOfInProgressActivity
        {
            get
            {
                return _activity.StartOfInProgressActivity;
            }
        }

        /// <summary>
        /// Null when the internal id is null, otherwise its decimal text; for example 42 gives
        /// "42".
        /// </summary>
        public string UniqueIdentifier { get => this._activity.ActivityInternalId?.ToString(); }

        public CodelistItem Codelist1Value { get => this._activity.Codelist1Value; set => this._activity.Codelist1Value = value; }
        public CodelistItem Codelist2Value { get => this._activity.Codelist2Value; set => this._activity.Codelist2Value = value; }
        public CodelistItem Codelist3Value { get => this._activity.Codelist3Value; set => this._activity.Codelist3Value = value; }
        public CodelistItem Codelist4Value { get => this._activity.Codelist4Value; set => this._activity.Codelist4Value = value; }
        public CodelistItem Codelist5Value { get => this._activity.Codelist5Value; set => this._activity.Codelist5Value = value; }
        public CodelistItem Codelist6Value { get => this._activity.Codelist6Value; set => this._activity.Codelist6Value = value; }
        public decimal? DecimalField { get => this._activity.DecimalField; set => this._activity.DecimalField = value; }
        public string Description { get => this._activity.Description; set => this._activity.Description = value; }
        public DateTime? End { get => this._activity.End; }
        public int? IntegerField { get => this._activity.IntegerField; set => this._activity.IntegerField = value; }
        public string Note { get => this._activity.Note; set => this._activity.Note = value; }
        public CodelistItem NoVisitReason { get => this._activity.NoVisitReason; set => this._activity.NoVisitReason = value; }
        public ActivityPriority Priority { get => this._activity.Priority; set => this._activity.Priority = value; }
        public CodelistItem Purpose { get => this._activity.Purpose; set => this._activity.Purpose = value; }
        public DateTime? Start { get => this._activity.Start; }
        public ActivityStatus Status { get => this._activity.Status; set => this._activity.Status = value; }
        public string TextField { get => this._activity.TextField; set => this._activity.TextField = value; }
        public CodelistItem Type { get => this._activity.Type; set => this._activity.Type = value; }

        /// <summary>
        /// Scheduled activities accept any value, including null. A confirmed activity first needs
        /// the edit permission, which is awaited only in that case. It then needs either no current
        /// start, or a new non-null start on the same calendar day, such as moving 09:00 to 15:00
        /// on one day. Anything else, including clearing an existing confirmed start, throws
        /// InvalidOperationException and leaves Start unchanged.
        /// </summary>
        public async Task SetStartDateAsync(DateTime? startDate)
        {
            if (this.Status == BusinessLayer.Activities.ActivityStatus.Scheduled)
            {
                this._activity.Start = startDate;
            }
            else if (this.Status == ActivityStatus.Confirmed && await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToEditConfirmedActivityStartTimeAsync()
                && (!this._activity.Start.HasValue || startDate.HasValue && this._activity.Start.Value.Date == startDate.Value.Date))
            {
                this._activity.Start = startDate;
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Works like the start setter but without the same-day rule. Scheduled activities accept
        /// any value, confirmed ones need the same permission the start setter checks, and every
        /// other status throws InvalidOperationException.
        /// </summary>
        public async Task SetEndDateAsync(DateTime? endDate)
        {
            if (this.Status == BusinessLayer.Activities.ActivityStatus.Scheduled
                || this.Status == ActivityStatus.Confirmed && await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToEditConfirmedActivityStartTimeAsync())
            {
                this._activity.End = endDate;
            }
            else
            {
                throw new InvalidOperationException();
            }
        }
    }
}
