/*
 * Wraps a business-layer historical payment and its customer as an application-layer payment whose
 * status is always Rejected. The rejection reason is exposed as a codelist item, built once in the
 * factory.
 */
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.BusinessLayer.Payments;
using Ixritec.ApplicationLayer.Customers;

namespace Ixritec.ApplicationLayer.Payments
{
    public class RejectedPayment: HistoricalPaymentBase
    {
        private CodelistItem _codelistItem;

        /// <summary>
        /// Private, so instances come only from Create, which also runs InitBaseProperties.
        /// </summary>
        private RejectedPayment(BusinessLayer.Payments.HistoricalPayment historicalPayment, Customer customer) 
            : base(historicalPayment, customer)
        {
        }

        public override HistoricalPaymentStatus Status => HistoricalPaymentStatus.Rejected;
        
        public CodelistItem RejectedReason => _codelistItem;


        [SchedulerInvocationRequired]
        internal static RejectedPayment Create(BusinessLayer.Payments.HistoricalPayment historicalPayment,
            Customer customer)
        {
            // A null RejectionReason gives a null RejectedReason rather than an empty item. The
            // field is set in the initializer, before InitBaseProperties runs, and is never
            // reassigned afterwards.
            var returnValue = new RejectedPayment(historicalPayment, customer)
            {
                _codelistItem = historicalPayment.RejectionReason == null ? null : new CodelistItem(historicalPayment.RejectionReason)
            };
            returnValue.InitBaseProperties();

            return returnValue;
        }
    }
}
