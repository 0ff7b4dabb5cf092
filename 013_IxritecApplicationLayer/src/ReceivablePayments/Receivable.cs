/*
 * Wraps a business-layer open item as a receivable.
 */
using Ixritec.ApplicationLayer.Customers;

using BlOpenItem = Ixritec.BusinessLayer.ReceivablePayments.OpenItem;

namespace Ixritec.ApplicationLayer.ReceivablePayments
{
    public class Receivable : OpenItemBase
    {
        private readonly BlOpenItem _openItem;

        internal Receivable(BlOpenItem openItem, Customer customer) : base(openItem, customer)
        {
            _openItem = openItem;
        }

        public decimal SumOverall => _openItem.SumOverall;

        public decimal SumPaid => _openItem.SumPaid;

        /// <summary>
        /// Paid only when nothing remains: 100 overall and 100 paid gives true, while 60 paid or
        /// 120 paid leaves a non-zero difference and gives false.
        /// </summary>
        public bool IsPaid => _openItem.SumOverall - _openItem.SumPaid == decimal.Zero;
    }
}
