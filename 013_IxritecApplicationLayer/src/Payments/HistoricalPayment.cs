using System;
using Ixritec.ApplicationLayer.Customers;

namespace Ixritec.ApplicationLayer.Payments
{
    /// <summary>
    /// A settled past payment, always reported with History status, unlike other historical payment
    /// kinds.
    /// </summary>
    public class HistoricalPayment : HistoricalPaymentBase
    {
        private readonly BusinessLayer.Payments.HistoricalPayment _historicalPayment;
        private ApprovalPaymentStatus _approvalPaymentStatus;

        private
            HistoricalPayment(BusinessLayer.Payments.HistoricalPayment historicalPayment, Customer customer)
            : base(historicalPayment, customer)
        {
            _historicalPayment = historicalPayment;
        }

        public override HistoricalPaymentStatus Status
        {
            get { return HistoricalPaymentStatus.History; }
        }

        /// <summary>
        /// Retrieves the Approval Payment Status in DTO format
        /// </summary>
        public ApprovalPaymentStatus ApprovalPaymentStatus
        {
            // Set once in Create; null-free only when the instance was built through Create.
            get { return _approvalPaymentStatus; }
        }

        /// <summary>
        /// Retrieves the CanceledDate of the Historical payment if the payment is canceled
        /// Otherwise, If the payment is not canceled, it retrieves the value as null
        /// </summary>
        public DateTime? CanceledDate
        {
            // Passed straight through from the business layer, so null means not cancelled.
            get { return _historicalPayment.CanceledDate; }
        }

        /// <summary>
        /// Must run on the scheduler, since it reads business-layer state and calls
        /// InitBaseProperties.
        /// </summary>
        [Core.Attributes.SchedulerInvocationRequired]
        internal static HistoricalPayment Create(
            BusinessLayer.Payments.HistoricalPayment historicalPayment, Customer customer)
        {
            HistoricalPayment objectToCreate = new HistoricalPayment(historicalPayment, customer);
            // The status is set before InitBaseProperties runs, so base initialisation already
            // sees it.
            objectToCreate._approvalPaymentStatus = ApprovalPaymentStatusConverter(historicalPayment);
            objectToCreate.InitBaseProperties();
            return objectToCreate;
        }

        /// <summary>
        /// Retrieves the Approval Payment Status in DTO format
        /// </summary>
        private static ApprovalPaymentStatus ApprovalPaymentStatusConverter(BusinessLayer.Payments.HistoricalPayment payment)
        {
            ApprovalPaymentStatus returnValue;

            //if the payment is of Type Non-Check, then it is PAID
            if (payment.PaymentMethod.Type == BusinessLayer.Payments.PaymentMethodTypes.NonCheck)
            {
                returnValue = ApprovalPaymentStatus.Paid;
            }
            else
            {
                returnValue = ApprovalPaymentStatus.Approved;
            }

            return returnValue;
        }
    }
}
