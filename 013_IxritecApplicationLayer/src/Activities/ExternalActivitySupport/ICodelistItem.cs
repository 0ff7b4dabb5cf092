/*
 * Read-only view of a codelist item with optional numeric values, sales teams and a sequence
 * number. It is a different interface from DefaultActivityTypeSelector.ICodelistItem despite the
 * shared name.
 */
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Activities.ExternalActivitySupport
{
    internal interface ICodelistItem
    {
        #region Public members

        int CodelistItemInternalId { get; }

        decimal? DecimalValue { get; }

        int? IntegerValue { get; }

        SalesTeamCollection SalesTeams { get; }

        int? SequenceNumber { get; }

        string Value { get; }

        #endregion
    }
}
