/*
 * Loads one automatic special price discount row by its internal id and exposes it through the
 * DiscountDefinition contract. The base constructor reads the shared ProdDiscount columns, then
 * this constructor queries the same row again for the price. Type, mode and both flags are fixed
 * values, so only SpecialPrice varies between instances.
 */
using System.Linq;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Discounts
{
    // for representation automatic special price discount from internal db
    public class AutomaticSpecialPriceDiscountDefinition : DiscountDefinition
    {
        /// <summary>
        /// Reads PRDD_Price, the same column that AutomaticValueDiscountDefinition reads as its
        /// ValueDiscount.
        /// </summary>
        private const string DiscountDefinitionStatement = @"
         SELECT ProdDiscount.PRDD_Price as Price
         FROM ProdDiscount
         WHERE ProdDiscount.PRDD_ID = @discountDefinitionInternalId";

        internal AutomaticSpecialPriceDiscountDefinition(int discountDefinitionInternalId)
            : base(discountDefinitionInternalId)
        {
            // Database is already Initialized from DatabaseContext
            using (var readerRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(DiscountDefinitionStatement, true,
                                                                                new DbIntParameter(
                                                                                    "discountDefinitionInternalId",
                                                                                    discountDefinitionInternalId)))
            {
                // Reached only when the row has disappeared after the base constructor's query,
                // because that query already throws for a missing id.
                if (readerRow == null)
                {
                    throw new RecordNotFoundException();
                }

                this.FillFieldsFromDataReader(readerRow);
            }
        }

        public override DiscountType Type
        {
            get { return DiscountType.SpecialPrice; }
        }

        public override bool HasSetOfAllowedValues
        {
            get { return false; }
        }

        public override bool IsSurcharge
        {
            // Fixed to false whatever the stored price is, unlike the percentage and value
            // definitions, which check the sign.
            get { return false; }
        }

        public override DiscountMode Mode
        {
            get { return DiscountMode.Automatic; }
        }

        public decimal? SpecialPrice { get; private set; }

        private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
        {
            this.SpecialPrice = readerRow.GetDecimalValue("Price");
        }
    }
}
