/*
 * Wraps a business payment validation and turns its failed checks into application-layer results
 * for presenters. Each call builds a fresh list and presenter from the business FailedValidations,
 * so nothing is cached between calls.
 */
using Ixritec.ApplicationLayer.Core.Presenters;
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Payments
{
    public class PaymentValidation
    {
        private readonly BusinessLayer.Payments.PaymentValidation _paymentValidation;

        internal PaymentValidation(BusinessLayer.Payments.PaymentValidation paymentValidation)
        {
            _paymentValidation = paymentValidation;
        }

        public bool Result => _paymentValidation.Result;

        /// <summary>
        /// Wraps every failure as the base PaymentValidationResult, so subtype data such as the
        /// overspent budget amount is not exposed through this list.
        /// </summary>
        public CollectionPresenter<PaymentValidationResult> GetFailedValidations()
        {
            var paymentValidationResults = new List<PaymentValidationResult>();
            foreach (var validationResult in _paymentValidation.FailedValidations)
            {
                paymentValidationResults.Add(new PaymentValidationResult(validationResult));
            }
            return new CollectionPresenter<PaymentValidationResult>(paymentValidationResults);
        }

        /// <summary>
        /// Keeps only overspent-budget and day-limit failures, each wrapped in its specific type;
        /// any other failure is dropped. Each cast relies on the Identification matching the
        /// business object's runtime type, otherwise it throws InvalidCastException.
        /// </summary>
        public CollectionPresenter<PaymentValidationResult> GetFailedCreatingValidations()
        {
            var paymentValidationResults = new List<PaymentValidationResult>();
            foreach (var validationResult in _paymentValidation.FailedValidations)
            {
                switch (validationResult.Identification)
                {
                    case BusinessLayer.Payments.PaymentValidationFailure.OverspentBudget:
                        paymentValidationResults.Add(new PaymentValidationBudgetResult((BusinessLayer.Payments.PaymentValidationBudgetResult)validationResult));
                        break;
                    case BusinessLayer.Payments.PaymentValidationFailure.PaymentDayLimitExceeded:
                        paymentValidationResults.Add(new PaymentValidationDayLimitResult((BusinessLayer.Payments.PaymentValidationDayLimitResult)validationResult));
                        break;
                }
            }
            return new CollectionPresenter<PaymentValidationResult>(paymentValidationResults);
        }
    }
}
