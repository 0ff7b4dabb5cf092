/*
 * Loads one automatic percentage discount row by its internal id and exposes it through the
 * DiscountDefinition contract. The base constructor first reads the shared ProdDiscount columns,
 * then this constructor queries the same row again for the percentage column only. Type and mode
 * are fixed values, while IsSurcharge depends on the sign of the loaded percentage.
 */
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Discounts
{
    // for representation automatic percentage discount from internal db
    public class AutomaticPercentageDiscountDefinition : DiscountDefinition
    {
        /// <summary>
        /// Reads only the percentage column, because the shared columns come from the base class
        /// query for the same PRDD_ID.
        /// </summary>
        private const string DiscountDefinitionStatement = @"
         SELECT ProdDiscount.PRDD_Disc as Disc
         FROM ProdDiscount
         WHERE ProdDiscount.PRDD_ID = @discountDefinitionInternalId";

        internal AutomaticPercentageDiscountDefinition(int discountDefinitionInternalId)
            : base(discountDefinitionInternalId)
        {
            // Database is already Initialized from DatabaseContext
            using (var readerRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(DiscountDefinitionStatement, true,
                                                                                new DbIntParameter(
                                                                                    "discountDefinitionInternalId",
                                                                                    discountDefinitionInternalId)))
            {
                // The base constructor has already thrown if the id had no row, so this branch is
                // reached only if the row is gone by the time of this second query.
                if (readerRow == null)
                {
                    throw new RecordNotFoundException();
                }

                this.FillFieldsFromDataReader(readerRow);
            }
        }

        public override DiscountType Type
        {
            get { return DiscountType.PercentageDiscount; }
        }

        public override bool HasSetOfAllowedValues
        {
            // available is entering percentage from - to
            get { return false; }
        }

        public override bool IsSurcharge
        {
            // A null percentage compares as false, so a definition with no stored value counts as
            // a discount; -5 gives true and 5 gives false.
            get
            {
                // minus sign indicates surcharge
                return this.PercentageDiscount < 0;
            }
        }

        public override DiscountMode Mode
        {
            get { return DiscountMode.Automatic; }
        }

        public decimal? PercentageDiscount { get; private set; }

        private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
        {
            this.PercentageDiscount = readerRow.GetDecimalValue("Disc");
        }
    }
}
