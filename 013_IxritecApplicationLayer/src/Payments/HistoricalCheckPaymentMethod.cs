/*
 * Exposes a recorded check payment to the application layer as a read-only wrapper over its
 * business-layer object. It gives the check number, date and bank name, loads the check photo as a
 * blob by its stored name, and can wrap the optional check payment method type.
 * `HistoricalCheckPaymentMethodType` gives the minimum and maximum check digit and the history
 * numbers, which it copies once and then reuses.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;

namespace Ixritec.ApplicationLayer.Payments
{
    public class HistoricalCheckPaymentMethod : HistoricalPaymentMethod
    {
        private readonly BusinessLayer.Payments.HistoricalCheckPaymentMethod _historicalCheckPaymentMethod;

        internal HistoricalCheckPaymentMethod(BusinessLayer.Payments.HistoricalCheckPaymentMethod historicalCheckPaymentMethod)
            : base(historicalCheckPaymentMethod)
        {
            this._historicalCheckPaymentMethod = historicalCheckPaymentMethod;
        }

        public override PaymentMethodTypes Type
        {
            // Fixed to Check for every instance, whatever the wrapped object holds.
            get { return PaymentMethodTypes.Check; }
        }

        public string Number
        {
            get
            {
                return this._historicalCheckPaymentMethod.Number;
            }
        }

        public DateTime Date
        {
            get
            {
                return this._historicalCheckPaymentMethod.Date;
            }
        }

        public string BankName
        {
            get
            {
                return this._historicalCheckPaymentMethod.BankName;
            }
        }

        public async Task<BlobFile> GetPhotoAsync()
        {
            // Loads the stored photo by the name kept on the business object.
            return await BlobFile.LoadExistingFileAsync(this._historicalCheckPaymentMethod.PhotoName, true);
        }

        /// <summary>
        /// Returns null when the business object has no check type. Otherwise it builds a new
        /// wrapper on each call, inside the scheduler.
        /// </summary>
        public async Task<HistoricalCheckPaymentMethodType> GetPaymentMethodTypeCheckAsync()
        {
            HistoricalCheckPaymentMethodType result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (this._historicalCheckPaymentMethod.PaymentMethodTypeCheck != null)
                {
                    result = new HistoricalCheckPaymentMethodType(this._historicalCheckPaymentMethod.PaymentMethodTypeCheck);
                }
            });

            return result;
        }
    }

    public class HistoricalCheckPaymentMethodType : PaymentMethodType 
    {
        private readonly BusinessLayer.Payments.HistoricalCheckPaymentMethodType _historicalCheckPaymentMethodType;
        /// <summary>
        /// Null until the first `GetHistoryNumbersAsync` call fills it, and reused after that.
        /// </summary>
        private List<string> _historyNumbers;

        internal HistoricalCheckPaymentMethodType(BusinessLayer.Payments.HistoricalCheckPaymentMethodType paymentMethodType) : base(paymentMethodType)
        {
            this._historicalCheckPaymentMethodType = paymentMethodType;
        }

        public int? MinCheckDigit
        {
            get
            {
                return this._historicalCheckPaymentMethodType.MinCheckDigit;
            }
        }

        public int? MaxCheckDigit
        {
            get
            {
                return this._historicalCheckPaymentMethodType.MaxCheckDigit;
            }
        }

        /// <summary>
        /// The first call copies the business history numbers into a list inside the scheduler.
        /// Each call returns a new presenter over that same cached list, so later changes on the
        /// business object are not picked up.
        /// </summary>
        public async Task<Core.Presenters.CollectionPresenter<string>> GetHistoryNumbersAsync()
        {
            if (_historyNumbers == null)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    this._historyNumbers = new List<string>(this._historicalCheckPaymentMethodType.HistoryNumbers);
                });
            }

            return new Core.Presenters.CollectionPresenter<string>(_historyNumbers);
        }
    }
}
