/*
 * Loads one VAT level of a document from OrderVat: the assessment base, the VAT total, the
 * percentage and the VAT type. A row is found by the document id, the VAT type and the percentage.
 * The VAT type is turned into its database string for the query and turned back into the enum from
 * the returned row. That enum then picks a custom label for VAT types one to three.
 */
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Documents;

namespace Ixritec.BusinessLayer.Documents
{
    public class VatRate
    {
        /// <summary>
        /// The percentage column OV_VATP is also part of the key. For example, order 42 with
        /// TypeOne and 20 selects the TypeOne row of order 42 whose OV_VATP equals 20.
        /// </summary>
        private const string SqlStatement = @"
         select OrderVat.OV_Total as VatAssessmentBase,
                OrderVat.OV_VATS as TotalVatPerLevel,
                OrderVat.OV_VATP as PercentualVatRate,
                OrderVat.OV_VATType as VatType
         from OrderVat
         where OrderVat.ORD_TID = @orderInternalId 
           and OrderVat.OV_VATType = @vatType
           and OrderVat.OV_VATP = @vatRateIdentifier";

        private readonly VatTypesToDbValueConverter _vatTypesToDbValueConverter;
        private VatType _vatType;

        internal VatRate(int orderInternalId, VatType vatType, decimal vatRateIdentifier)
        {
            // The converter is created before the query because it is needed to build the @vatType
            // parameter. FillFieldsFromDataReader then uses it again to read the type back.
            _vatTypesToDbValueConverter = new VatTypesToDbValueConverter();
            using (DbDataReaderRow dataReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(SqlStatement, true, new DbIntParameter("@orderInternalId", orderInternalId)
                                                                                                                             , new DbStringParameter("@vatType", _vatTypesToDbValueConverter.Convert(vatType), true)
                                                                                                                             , new DbDecimalParameter("vatRateIdentifier", vatRateIdentifier)))
            {
                // When no row matches, the constructor throws instead of returning a VatRate with
                // empty values.
                if (dataReader == null)
                {
                    throw new RecordNotFoundException();
                }
                FillFieldsFromDataReader(dataReader);
            }
        }

        public decimal PercentualVatRate { get; internal set; }
        public decimal TotalVatPerLevel { get; internal set; }
        public decimal VatAssessmentBase { get; internal set; }
        public string VatTypeLabel { get; internal set; }
        internal VatType VatType => _vatType;

        private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
        {
            // Null database values become 0 in the three amounts, so a missing total reads as zero
            // VAT.
            PercentualVatRate = readerRow.GetDecimalValue("PercentualVatRate").GetValueOrDefault();
            TotalVatPerLevel = readerRow.GetDecimalValue("TotalVatPerLevel").GetValueOrDefault();
            VatAssessmentBase = readerRow.GetDecimalValue("VatAssessmentBase").GetValueOrDefault();
            // The type stored on the object comes from the row, not from the constructor argument.
            _vatType = _vatTypesToDbValueConverter.Convert(readerRow.GetStringValue("VatType", true));

            // Only the three listed types get a label. For any other value, VatTypeLabel stays
            // null.
            switch (_vatType)
            {
                case VatType.TypeOne:
                    VatTypeLabel = CustomLabelLoader.GetLabel(CustomLabel.CustomerVat1);
                    break;
                case VatType.TypeTwo:
                    VatTypeLabel = CustomLabelLoader.GetLabel(CustomLabel.CustomerVat2);
                    break;
                case VatType.TypeThree:
                    VatTypeLabel = CustomLabelLoader.GetLabel(CustomLabel.CustomerVat3);
                    break;
            }
        }

    }
}
