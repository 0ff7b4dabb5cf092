/*
 * Pairs the customer a receivable was sold to with the way receivables should be displayed. The
 * internal constructor gives the default of no customer and ReceivableDisplayType.All, and neither
 * value can change after construction.
 */
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public class ReceivableDisplayTypeData
    {
        internal ReceivableDisplayTypeData()
        {
            SoldTo = null;
            DisplayType = ReceivableDisplayType.All;
        }

        public ReceivableDisplayTypeData(Customer soldTo, ReceivableDisplayType receivableDisplayType)
        {
            SoldTo = soldTo;
            DisplayType = receivableDisplayType;
        }

        public Customer SoldTo { get; }

        public ReceivableDisplayType DisplayType { get; }
    }
}
