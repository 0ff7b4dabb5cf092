/*
 * Abstract base for discount definitions stored in the ProdDiscount table, holding the columns
 * that every kind shares. Its constructor reads the row for the given id through the current
 * DatabaseContext and fills the common properties, throwing RecordNotFoundException when no row
 * exists. Subclasses supply the type, the mode and the two flags, and they run their own query for
 * the column specific to their kind after this constructor completes.
 */
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts;

namespace Ixritec.BusinessLayer.Discounts
{
    public abstract class DiscountDefinition
    {
        private const string DiscountDefinitionStatement = @"
         SELECT ProdDiscount.PRDD_Desc as Description,
                ProdDiscount.PRDD_Priority as Priority,
                ProdDiscount.PRDD_Initialized as Initialized,
                ProdDiscount.PRDD_MinQty as MinQty,
                ProdDiscount.PRDD_MaxQty as MaxQty,
                ProdDiscount.PRDD_QtyUnit as QtyUnit,
                ProdDiscount.PRDD_IntType as IntType
         FROM ProdDiscount
         WHERE ProdDiscount.PRDD_ID = @discountDefinitionInternalId";

        public abstract DiscountType Type { get; }
        public abstract bool HasSetOfAllowedValues { get; }
        public abstract bool IsSurcharge { get; }
        public abstract DiscountMode Mode { get; }

        /// <summary>
        /// Runs before any subclass constructor body, so a subclass's own query never starts for an
        /// id that has no row.
        /// </summary>
        internal DiscountDefinition(int discountDefinitionInternalId)
        {
            var database = DatabaseContext.Current.Database;
            this.DiscountDefinitionInternalId = discountDefinitionInternalId;
            using (var readerRow = database.ExecuteQueryTopOne(DiscountDefinitionStatement, true,
                                                               new DbIntParameter("discountDefinitionInternalId",
                                                                                  discountDefinitionInternalId)))
            {
                if (readerRow == null)
                {
                    throw new RecordNotFoundException();
                }

                this.FillFieldsFromDataReader(readerRow);
            }
        }

        public int DiscountDefinitionInternalId { get; private set; }
        public string Description { get; private set; }
        public long Priority { get; private set; }
        public bool Initialized { get; private set; }
        /// <summary>
        /// IntType and the quantity fields have public setters, unlike the identity fields above,
        /// so callers may change them after loading; nothing in this class writes them back.
        /// </summary>
        public DiscountIntType IntType { get; set; }
        public decimal? MinQty { get; set; }
        public decimal? MaxQty { get; set; }
        public string QtyUnit { get; set; }

        private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
        {
            this.Description = readerRow.GetStringValue("Description", true);
            // Null database values fall back to defaults: priority 0, not initialized, and IntType
            // cast from 0, whichever enum member 0 is.
            this.Priority = readerRow.GetBigIntValue("Priority") ?? 0;
            this.Initialized = readerRow.GetBoolValue("Initialized") ?? false;
            // The quantity bounds stay null when the column is null, rather than taking a default
            // like the fields around them.
            this.MinQty = readerRow.GetDecimalValue("MinQty");
            this.MaxQty = readerRow.GetDecimalValue("MaxQty");
            this.QtyUnit = readerRow.GetStringValue("QtyUnit", true);
            this.IntType = (DiscountIntType)(readerRow.GetIntValue("IntType") ?? 0);
        }
    }
}
