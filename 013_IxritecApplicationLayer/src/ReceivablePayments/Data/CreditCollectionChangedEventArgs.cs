/*
 * Event data for a change to a credit collection: the affected credit and the kind of change, set
 * once.
 */
using Ixritec.BusinessLayer.ReceivablePayments;

namespace Ixritec.ApplicationLayer.ReceivablePayments.Data
{
    public class CreditCollectionChangedEventArgs
    {
        internal CreditCollectionChangedEventArgs(Credit credit, CreditCollectionAction action)
        {
            Credit = credit;
            Action = action;
        }

        public Credit Credit { get; private set; }
        public CreditCollectionAction Action { get; private set; }
    }
}
