/*
 * Application-layer view of an open item that is a credit, reporting its overall and paid sums as
 * absolute values, so a stored -120.50 shows as 120.50.
 */
using System;
using Ixritec.BusinessLayer.ReceivablePayments;
using Ixritec.ApplicationLayer.Customers;

namespace Ixritec.ApplicationLayer.ReceivablePayments
{
    public class Credit : OpenItemBase
    {
        private readonly OpenItem _openItem;


        public decimal SumOverall => Math.Abs(_openItem.SumOverall);

        public decimal SumPaid => Math.Abs(_openItem.SumPaid);


        internal Credit(OpenItem openItem, Customer customer) : base(openItem, customer)
        {
            _openItem = openItem;
        }
    }
}
