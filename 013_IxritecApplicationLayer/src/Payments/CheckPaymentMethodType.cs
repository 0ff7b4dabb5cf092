/*
 * Exposes a business-layer check payment method type to the application layer. It forwards the
 * check-digit limits and casts the three field requirement settings to the application-layer enum
 * by numeric value, so both enums must keep matching values. Work that touches the business object
 * is run through CustomTaskScheduler and awaited.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;

namespace Ixritec.ApplicationLayer.Payments
{
    public class CheckPaymentMethodType : EditablePaymentMethodType
    {
        #region Private Data

        private readonly BusinessLayer.Payments.CheckPaymentMethodType _checkPaymentMethodType;
        private readonly BlobUploader _blobUploader;

        #endregion

        /// <summary>
        /// The blob uploader is kept so that payment methods produced by GetPaymentMethodAsync can
        /// upload photos.
        /// </summary>
        internal CheckPaymentMethodType(BlobUploader blobUploader, BusinessLayer.Payments.CheckPaymentMethodType checkPaymentMethodType, decimal? totalValue) : base(checkPaymentMethodType, totalValue)
        {
            _checkPaymentMethodType = checkPaymentMethodType;
            _blobUploader = blobUploader;
        }

        public int? MinCheckDigit => _checkPaymentMethodType.MinCheckDigit;

        public int? MaxCheckDigit => _checkPaymentMethodType.MaxCheckDigit;

        public PaymentFieldRequirementType NumberRequirementType => (Ixritec.ApplicationLayer.Payments.PaymentFieldRequirementType)_checkPaymentMethodType.NumberRequirementType;

        public PaymentFieldRequirementType BankRequirementType => (Ixritec.ApplicationLayer.Payments.PaymentFieldRequirementType)_checkPaymentMethodType.BankRequirementType;

        public PaymentFieldRequirementType PhotoRequirementType => (Ixritec.ApplicationLayer.Payments.PaymentFieldRequirementType)_checkPaymentMethodType.PhotoRequirementType;

        public async Task<CollectionPresenter<string>> GetHistoryNumbersAsync()
        {
            // The sequence assigned inside the scheduled work replaces this empty list.
            IEnumerable<string> numbers = new List<string>();
            await CustomTaskScheduler.Schedule(() => numbers = _checkPaymentMethodType.HistoryNumbers);
            // Count() enumerates the history sequence once more to give the presenter its total.
            return new CollectionPresenter<string>(numbers, numbers.Count());
        }

        /// <summary>
        /// The business payment method is fetched and wrapped inside the scheduled work. It is
        /// returned only after that work has finished, and it shares this type's uploader.
        /// </summary>
        public async Task<CheckPaymentMethod> GetPaymentMethodAsync()
        {
            CheckPaymentMethod result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                var checkPaymentMethod = _checkPaymentMethodType.GetPaymentMethod();
                result = CheckPaymentMethod.Create(_blobUploader, checkPaymentMethod);
            });
            return result;
        }
    }
}
