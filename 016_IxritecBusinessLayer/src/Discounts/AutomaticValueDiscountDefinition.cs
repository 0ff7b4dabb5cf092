/*
 * Loads one automatic value discount row by its internal id and exposes it through the
 * DiscountDefinition contract. The base constructor reads the shared ProdDiscount columns, and
 * this constructor then queries the same row for the amount, which it takes from the PRDD_Price
 * column. Type and mode are fixed values, and IsSurcharge follows the sign of the loaded amount.
 */
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Discounts
{
    // for representation automatic value discount from internal db
    public class AutomaticValueDiscountDefinition : DiscountDefinition
    {
        private const string DiscountDefinitionStatement = @"
         SELECT ProdDiscount.PRDD_Price as Price
         FROM ProdDiscount
         WHERE ProdDiscount.PRDD_ID = @discountDefinitionInternalId";

        internal AutomaticValueDiscountDefinition(int discountDefinitionInternalId)
            : base(discountDefinitionInternalId)
        {
            // Database is already Initialized from DatabaseContext
            using (var readerRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(DiscountDefinitionStatement, true,
                                                                                new DbIntParameter(
                                                                                    "discountDefinitionInternalId",
                                                                                    discountDefinitionInternalId)))
            {
                // The base constructor has already thrown if the id had no row, so this only fires
                // if the row vanished before this second query.
                if (readerRow == null)
                {
                    throw new RecordNotFoundException();
                }

                this.FillFieldsFromDataReader(readerRow);
            }
        }

        public override DiscountType Type
        {
            get { return DiscountType.ValueDiscount; }
        }

        public override bool HasSetOfAllowedValues
        {
            get { return false; }
        }

        public override bool IsSurcharge
        {
            // Null compares as false, so a missing amount is treated as a discount; an amount of
            // -10 makes this a surcharge.
            get
            {
                // minus sign indicates surcharge
                return this.ValueDiscount < 0;
            }
        }

        public override DiscountMode Mode
        {
            get { return DiscountMode.Automatic; }
        }

        /// <summary>
        /// Filled from PRDD_Price, which the special price definition also reads, not from a
        /// separate value column.
        /// </summary>
        public decimal? ValueDiscount { get; private set; }

        private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
        {
            this.ValueDiscount = readerRow.GetDecimalValue("Price");
        }
    }
}
