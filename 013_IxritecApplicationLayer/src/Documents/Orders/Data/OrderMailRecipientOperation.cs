/*
 * Names the two edits made to an order's mail recipients: adding one or removing one.
 */
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.GeneralInfo;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;

namespace Ixritec.ApplicationLayer.Documents.Orders.Data
{
    public enum OrderMailRecipientOperation
    {
        Add,
        Remove
    }
}
