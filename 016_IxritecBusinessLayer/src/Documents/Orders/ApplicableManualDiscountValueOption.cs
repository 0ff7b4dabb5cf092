/*
 * Adds a GUID identifier to a manual discount value option, storing Guid.Empty when none is given.
 */
using System;
using Ixritec.BusinessLayer.Discounts;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    public class ApplicableManualDiscountValueOption : ManualDiscountValueOption
    {
        internal ApplicableManualDiscountValueOption(Guid? guidIdentifier, int applicableManualDiscountValueOptionInternalId, int discountInternalId)
            : base(applicableManualDiscountValueOptionInternalId, discountInternalId)
        {
            this.GuidIdentifier = guidIdentifier ?? Guid.Empty;
        }

        public Guid GuidIdentifier { get; private set; }
    }
}
