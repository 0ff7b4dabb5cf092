/*
 * Loads the check rules of one payment type in the constructor: optional minimum and maximum digit
 * bounds, plus requirement values for number, bank and photo parsed from text columns. A missing
 * row throws RecordNotFoundException. The earlier check numbers are fetched through the repository
 * only when HistoryNumbers is first read, and are then kept for this instance's lifetime.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Payments.Repository;

namespace Ixritec.BusinessLayer.Payments
{
    /// <summary>
    /// Represent payment method type for 'Check' type of document for historical data
    /// </summary>
    public class HistoricalCheckPaymentMethodType : PaymentMethodType
    {
        #region Private queries definition

        private const string SelectPaymentTypeStatement = @"
         SELECT PaymentType.PMTT_MinCheckDigit as MinCheckDigit,
                PaymentType.PMTT_MaxCheckDigit as MaxCheckDigit,
                PaymentType.PMTT_MandatoryCheck as MandatoryCheck,
                PaymentType.PMTT_MandatoryBank as MandatoryBank,
                PaymentType.PMTT_MandatoryCheckPhoto as MandatoryCheckPhoto
         from PaymentType
         where PaymentType.PMTT_ID = @paymentTypeInternalId";

        #endregion

        private readonly PaymentHistoryNumbersRepository _paymentHistoryNumbersRepository;

        private readonly Lazy<List<string>> _historyNumbers;

        internal HistoricalCheckPaymentMethodType(int paymentTypeInternalId) : base(paymentTypeInternalId)
        {
            using (DbDataReaderRow paymentTypeDataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                        SelectPaymentTypeStatement, true,
                        new DbIntParameter("paymentTypeInternalId", paymentTypeInternalId)))
            {
                if (paymentTypeDataReaderRow == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(paymentTypeDataReaderRow);

                _paymentHistoryNumbersRepository = new PaymentHistoryNumbersRepository();
                // The lambda uses only the repository, not the reader, so it stays valid after the
                // using block disposes the row.
                _historyNumbers = new Lazy<List<string>>(() => _paymentHistoryNumbersRepository.GetHistoryNumbers());
            }
        }

        public int? MinCheckDigit { get; private set; }

        public int? MaxCheckDigit { get; private set; }

        public PaymentFieldRequirementType NumberRequirementType { get; private set; }

        public PaymentFieldRequirementType BankRequirementType { get; private set; }

        public PaymentFieldRequirementType PhotoRequirementType { get; private set; }

        /// <summary>
        /// Every read returns the same cached list, so numbers saved after the first read are not
        /// seen.
        /// </summary>
        public IEnumerable<string> HistoryNumbers => _historyNumbers.Value;

        public override PaymentMethodTypes Type => PaymentMethodTypes.Check;

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            MinCheckDigit = dataReaderRow.GetIntValue("MinCheckDigit");
            MaxCheckDigit = dataReaderRow.GetIntValue("MaxCheckDigit");
            // Enum.Parse is case-sensitive and also accepts a numeric string. Text that matches no
            // member throws ArgumentException, and null throws ArgumentNullException.
            NumberRequirementType =
                (PaymentFieldRequirementType)
                Enum.Parse(typeof(PaymentFieldRequirementType), dataReaderRow.GetStringValue("MandatoryCheck"));
            BankRequirementType =
                (PaymentFieldRequirementType)
                Enum.Parse(typeof(PaymentFieldRequirementType), dataReaderRow.GetStringValue("MandatoryBank"));
            PhotoRequirementType = (PaymentFieldRequirementType)Enum.Parse(typeof(PaymentFieldRequirementType), dataReaderRow.GetStringValue("MandatoryCheckPhoto"));
        }
    }
}
