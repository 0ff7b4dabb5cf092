/*
 * Application-layer view of a business-layer historical payment and its customer whose status is
 * always WaitingForApproval. It adds no data beyond the base class.
 */
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.BusinessLayer.Payments;
using Ixritec.ApplicationLayer.Customers;

namespace Ixritec.ApplicationLayer.Payments
{
    public class WaitingForApprovalPayment: HistoricalPaymentBase
    {
        /// <summary>
        /// Private, so the factory below is the only way to obtain an instance.
        /// </summary>
        private WaitingForApprovalPayment(BusinessLayer.Payments.HistoricalPayment historicalPayment, Customer customer) 
            : base(historicalPayment, customer)
        {
        }

        public override HistoricalPaymentStatus Status => HistoricalPaymentStatus.WaitingForApproval;
        
        
        [SchedulerInvocationRequired]
        internal static WaitingForApprovalPayment Create(BusinessLayer.Payments.HistoricalPayment historicalPayment,
            Customer customer)
        {
            var returnValue = new WaitingForApprovalPayment(historicalPayment, customer);
            // Create is the only caller of InitBaseProperties here, so every instance handed out
            // has been initialized.
            returnValue.InitBaseProperties();

            return returnValue;
        }
    }
}
