/*
 * Loads one PaymentType row by internal id and exposes its name, value limits and signature
 * requirement; subclasses supply the kind through Type. The constructor queries the row and throws
 * RecordNotFoundException when it is missing, then FillFieldsFromDataReader copies the columns
 * into properties.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using System;

namespace Ixritec.BusinessLayer.Payments
{
    public abstract class PaymentMethodType
    {
        #region Members

        #region · Constants ·

        private const string SelectStatement =
            @"
         SELECT PaymentType.PMTT_ID as PaymentTypeInternalId,
                PaymentType.PMTT_Name as Name,
                PaymentType.PMTT_MinValue as MinValue,
                PaymentType.PMTT_MaxValue as MaxValue,
                PaymentType.PMTT_MandatorySignature as MandatorySignature
         from PaymentType
         where PaymentType.PMTT_ID = @paymentTypeInternalId";

        #endregion
        #endregion
        #region Properties

        #region · Properties ·

        public abstract PaymentMethodTypes Type { get; }

        public int PaymentTypeInternalId { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// A null MinValue column is read as 0, while a null MaxValue stays null.
        /// </summary>
        public decimal MinValue { get; private set; }

        public decimal? MaxValue { get; private set; }

        public PaymentSignatureFieldRequirementType SignatureRequirementType { get; private set; }

        #endregion
        #endregion
        #region Methods

        #region · Internal Constructors ·

        internal PaymentMethodType(int paymentTypeInternalId)
        {
            using (DbDataReaderRow readerRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(SelectStatement, true, new DbIntParameter("paymentTypeInternalId", paymentTypeInternalId)))
            {
                if (readerRow == null)
                    throw new RecordNotFoundException();

                FillFieldsFromDataReader(readerRow);
            }
        }

        #endregion

        #region · Private Methods ·

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            PaymentTypeInternalId = dataReaderRow.GetIntValue("PaymentTypeInternalId").GetValueOrDefault();
            Name = dataReaderRow.GetStringValue("Name", true);
            MinValue = dataReaderRow.GetDecimalValue("MinValue").GetValueOrDefault();
            MaxValue = dataReaderRow.GetDecimalValue("MaxValue");
            // Enum.Parse converts the MandatorySignature text to the enum and throws when the text
            // is null or is neither a member name nor a number.
            SignatureRequirementType = (PaymentSignatureFieldRequirementType)Enum.Parse(typeof(PaymentSignatureFieldRequirementType), dataReaderRow.GetStringValue("MandatorySignature", true));
        }

        #endregion

        #endregion
    }
}
