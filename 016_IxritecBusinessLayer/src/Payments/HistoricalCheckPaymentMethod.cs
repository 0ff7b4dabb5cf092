/*
 * Reads the check details of one stored payment in the constructor, using a single-row query keyed
 * on the payment's internal id. If no row comes back, it throws RecordNotFoundException. The
 * payment method type is built only when PaymentMethodTypeCheck is first read, and that type's
 * constructor runs a query of its own.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Payments
{
    public class HistoricalCheckPaymentMethod : PaymentMethod
    {
        #region Queries definition

        private const string CheckPaymentStatement = @"
         select CheckPayment.CHPMT_Number as Number,
                CheckPayment.CHPMT_Date as Date,
                CheckPayment.CHPMT_BankName as BankName,
                CheckPayment.CHPMT_Photo_StorageFileName as Photo
         from CheckPayment
         where CheckPayment.PMT_ID = @paymentInternalId";

        #endregion

        private readonly Lazy<HistoricalCheckPaymentMethodType> _paymentMethodTypeCheck;

        internal HistoricalCheckPaymentMethod(HistoricalPayment historicalPayment)
        {
            using (DbDataReaderRow checkDataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                        CheckPaymentStatement, true,
                        new DbIntParameter("paymentInternalId", historicalPayment.PaymentInternalId)))
            {
                if (checkDataReaderRow == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(checkDataReaderRow);
            }

            // The lambda captures the payment; the type it builds is cached after the first read.
            _paymentMethodTypeCheck = new Lazy<HistoricalCheckPaymentMethodType>(() => new HistoricalCheckPaymentMethodType(historicalPayment.PaymentTypeInternalId));
        }

        public HistoricalCheckPaymentMethodType PaymentMethodTypeCheck => _paymentMethodTypeCheck.Value;

        public string Number { get; private set; }

        public DateTime Date { get; private set; }

        public string BankName { get; private set; }

        public string PhotoName { get; private set; }

        public override PaymentMethodTypes Type => PaymentMethodTypes.Check;

        private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
        {
            Number = readerRow.GetStringValue("Number");
            // A null date becomes DateTime.MinValue.
            Date = readerRow.GetDateTimeValue("Date") ?? DateTime.MinValue;
            BankName = readerRow.GetStringValue("BankName");
            // Holds the storage file name read from the photo column.
            PhotoName = readerRow.GetStringValue("Photo");
        }
    }
}
