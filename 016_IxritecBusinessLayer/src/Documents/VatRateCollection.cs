/*
 * Lists the VAT levels of a document as VatRate objects. It does this through a generic collection
 * base that takes key columns, a table, an extra filter and query parameters. Each key pairs the
 * VAT type string with the percentage, and Load builds the full VatRate for a key. Items are
 * ordered by VAT type one, two, three through a CASE expression. That expression's level
 * parameters are passed to the base along with the document filter.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.PrimaryKeys;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Documents;


namespace Ixritec.BusinessLayer.Documents
{
    public class VatRateCollection : BusinessObjectCollection<VatRatePrimaryKey, VatRate>
    {
        /// <summary>
        /// The CASE turns each type's database string into a rank from 1 to 3. A type that matches
        /// none of the three gets no rank.
        /// </summary>
        private const string SortingStatement = @"
         (case 
            when OrderVat.OV_VATType = @vatLevel1 then 1
            when OrderVat.OV_VATType = @vatLevel2 then 2
            when OrderVat.OV_VATType = @vatLevel3 then 3
         end)";
        private readonly int _doucmentInternalId;
        private readonly VatTypesToDbValueConverter _vatTypesToDbValueConverter;

        /// <summary>
        /// The public constructor chains to the private one, so that a single converter can build
        /// the base arguments and also be kept in a field. A field cannot be used inside the base
        /// call itself.
        /// </summary>
        internal VatRateCollection(int doucmentInternalId) : this(doucmentInternalId, new VatTypesToDbValueConverter())
        {
        }

        private VatRateCollection(int doucmentInternalId, VatTypesToDbValueConverter vatTypesToDbValueConverter) :
            base("OV_VATType, OV_VATP"
                 , "OrderVat"
                 , " AND ORD_TID = @orderInternalId"
                 , new DbIntParameter("orderInternalId", doucmentInternalId)
                 , new DbStringParameter("vatLevel1", vatTypesToDbValueConverter.Convert(VatType.TypeOne), true)
                 , new DbStringParameter("vatLevel2", vatTypesToDbValueConverter.Convert(VatType.TypeTwo), true)
                 , new DbStringParameter("vatLevel3", vatTypesToDbValueConverter.Convert(VatType.TypeThree), true))
        {
            _doucmentInternalId = doucmentInternalId;
            _vatTypesToDbValueConverter = vatTypesToDbValueConverter;

            SetItemsOrder(new SortingDescription(SortingStatement, SortingDirection.Ascending));
        }

        public VatRate GetVatRateAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// The stored type string is converted to the enum here. VatRate then converts it back to a
        /// string for its own query.
        /// </summary>
        protected override VatRate Load(VatRatePrimaryKey vatRateId)
        {
            return new VatRate(_doucmentInternalId, _vatTypesToDbValueConverter.Convert(vatRateId.VatType), vatRateId.VatRateIdentifier);
        }

        internal override VatRatePrimaryKey CreatePrimaryKey(DbDataReaderData dataReaderData)
        {
            // A null OV_VATP becomes 0 in the key.
            return new VatRatePrimaryKey(dataReaderData.GetStringValue("OV_VATType", true), dataReaderData.GetDecimalValue("OV_VATP").GetValueOrDefault());
        }
    }
}
