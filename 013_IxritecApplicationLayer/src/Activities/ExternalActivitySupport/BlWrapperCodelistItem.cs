/*
 * Exposes a business-layer codelist item through the ICodelistItem interface as a read-only view,
 * with each property reading the wrapped item at call time. The original item stays reachable
 * inside the assembly through the internal CodelistItem property.
 */
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Activities.ExternalActivitySupport
{
    internal class BlWrapperCodelistItem : ICodelistItem
    {
        internal BlWrapperCodelistItem(CodelistItem codelistItem)
        {
            this.CodelistItem = codelistItem;
        }

        public int CodelistItemInternalId
        {
            get
            {
                return this.CodelistItem.CodelistItemInternalId;
            }
        }

        /// <summary>
        /// Set once in the constructor. If it is null, every public property throws
        /// NullReferenceException on access.
        /// </summary>
        internal CodelistItem CodelistItem { get; }

        public decimal? DecimalValue
        {
            get
            {
                return this.CodelistItem.DecimalValue;
            }
        }

        public int? IntegerValue
        {
            get
            {
                return this.CodelistItem.IntegerValue;
            }
        }

        public SalesTeamCollection SalesTeams
        {
            get
            {
                return this.CodelistItem.SalesTeams;
            }
        }

        public int? SequenceNumber
        {
            get
            {
                return this.CodelistItem.SequenceNumber;
            }
        }

        public string Value
        {
            get
            {
                return this.CodelistItem.Value;
            }
        }
    }
}
