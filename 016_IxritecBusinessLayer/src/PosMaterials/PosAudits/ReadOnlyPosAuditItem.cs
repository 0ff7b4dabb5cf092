/*
 * Reads stored audit rows from POSAuditRow. ReadOnlyPosAuditItemCollection lists one audit's row
 * ids ordered by product name and, for each id, checks the serial number column to choose between
 * an item with or without a serial number. The abstract base constructor loads the shared row
 * fields and defers product, reason and form answer. The serial-number subclass then reads its
 * extra columns with a second query. The filter builder narrows the list to rows with or without a
 * serial number.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Forms;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.PosMaterials.PosAudits
{
    public abstract class ReadOnlyPosAuditItem
    {
        /// <summary>
        /// Matches on both audit id and row id, so a row id that belongs to another audit is
        /// reported as not found.
        /// </summary>
        private const string PosAuditItemStatement = @"
         select POSAuditRow.PA_ID as PosAuditInternalId,
                POSAuditRow.PAR_ID as PosAuditItemInternalId,
                POSAuditRow.PAR_ExpectedQuantity as ExpectedQuantity,
                POSAuditRow.PAR_Quantity as Quantity,
                POSAuditRow.PAR_MissingReason as Reason,
                POSAuditRow.PRD_ID as ProductId,
                POSAuditRow.FA_ID as ForAnswerId
         from POSAuditRow
         where POSAuditRow.PA_ID = @posAuditId
           and POSAuditRow.PAR_ID = @posAuditItemId";

        protected ReadOnlyPosAuditItem(int posAuditInternalId, FinalPosAudit finalPosAudit)
        {
            _finalPosAudit = finalPosAudit;

            using (DbDataReaderRow dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(PosAuditItemStatement, true, new DbIntParameter("posAuditItemId", posAuditInternalId), new DbIntParameter("posAuditId", _finalPosAudit.PosDetailInternalId)))
            {
                // Throwing here means a partly filled item is never returned.
                if (dataReaderRow == null)
                    throw new RecordNotFoundException();

                FillFieldsFromDataReader(dataReaderRow);
            }
        }

        private readonly FinalPosAudit _finalPosAudit;
        /// <summary>
        /// Not readonly because FillFieldsFromDataReader, not the constructor, assigns them.
        /// </summary>
        private Lazy<CodelistItem> _reason;
        private Lazy<Product> _product;
        private Lazy<FormAnswer> _formAnswer;

        public int PosAuditInternalId { get; internal set; }
        public int PosAuditItemInternalId { get; internal set; }
        public Product Product => _product.Value;
        public decimal Quantity { get; internal set; }
        public decimal ExpectedQuantity { get; internal set; }
        public CodelistItem Reason => _reason.Value;
        public FormAnswer FormAnswer => _formAnswer.Value;
        /// <summary>
        /// Each access fetches the label again through CustomLabelLoader; nothing is cached in this
        /// class.
        /// </summary>
        public static string Codelist1Label => CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCodelist1);
        public static string Codelist2Label => CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCodelist2);
        public static string Codelist3Label => CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCodelist3);
        public static string Codelist4Label => CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCodelist4);
        public static string Codelist5Label => CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCodelist5);
        public static string Codelist6Label => CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCodelist6);
        public static string TextFieldLabel => CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCustomText);
        public static string IntegerFieldLabel => CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCustomInteger);
        public static string DecimalFieldLabel => CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCustomDecimal);

        /// <summary>
        /// Lets callers tell the concrete kind apart without a type check;
        /// ReadOnlyPosAuditItemWithSerialNumber returns WithSerialNumber.
        /// </summary>
        public abstract PosMaterialSerialNumberType PosMaterialSerialNumberType { get; }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // Null ids and quantities become 0. For example, a row with a null PAR_Quantity
            // reports Quantity 0, the same as a counted zero.
            PosAuditInternalId = dataReaderRow.GetIntValue("PosAuditInternalId") ?? 0;
            PosAuditItemInternalId = dataReaderRow.GetIntValue("PosAuditItemInternalId") ?? 0;
            Quantity = dataReaderRow.GetDecimalValue("Quantity") ?? 0;
            ExpectedQuantity = dataReaderRow.GetDecimalValue("ExpectedQuantity") ?? 0;
            // A null product id becomes 0, and a Product is still constructed for it on first
            // read. Reason and form answer yield null instead.
            int prdId = dataReaderRow.GetIntValue("ProductId") ?? 0;
            _product = new Lazy<Product>(() => new Product(prdId));

            // The reason column holds a key that is looked up in the PosAuditItemReason codelist
            // on first access. A null key gives a null Reason.
            int? reasonKey = dataReaderRow.GetIntValue("Reason");
            _reason = new Lazy<CodelistItem>(() =>
            {
                if (!reasonKey.HasValue)
                    return null;

                return CodelistItemCollection.GetCodelistItem(CodelistItemId.PosAuditItemReason, reasonKey.Value);
            });

            int? frmId = dataReaderRow.GetIntValue("ForAnswerId");
            _formAnswer = new Lazy<FormAnswer>(() =>
            {
                if (!frmId.HasValue)
                    return null;

                // Reading FormAnswer also loads the audit's User and Activity, since both are
                // passed to this constructor.
                return new FormAnswer(frmId.Value, _finalPosAudit.User, _finalPosAudit.Activity, false, false, true, null);
            });
        }
    }

    public class ReadOnlyPosAuditItemCollection : BusinessObjectCollection<int, ReadOnlyPosAuditItem>
    {
        private readonly FinalPosAudit _finalPosAudit;

        /// <summary>
        /// The pa_id value is read from the audit when the collection is built, so the audit's
        /// header must already be loaded.
        /// </summary>
        internal ReadOnlyPosAuditItemCollection(FinalPosAudit finalPosAudit)
            : base("POSAuditRow.PAR_ID as PosAuditItemId", DataSourceStatement, OnlyHeaderRowsStatement, new DbIntParameter("pa_id", finalPosAudit.PosDetailInternalId))
        {
            _finalPosAudit = finalPosAudit;

            // Ascending by the joined product name.
            SetItemsOrder(new SortingDescription("Product.PRD_NAME", SortingDirection.Ascending));
        }

        /// <summary>
        /// An inner join, so rows whose product id matches no Product row are left out of the list.
        /// </summary>
        private const string DataSourceStatement = @"
         POSAuditRow 
            join Product as Product 
              on Product.PRD_ID = POSAuditRow.PRD_ID";
        private const string OnlyHeaderRowsStatement = @" AND
         POSAuditRow.PA_ID = @pa_id";
        /// <summary>
        /// Read once per key in Load, only to choose the concrete item type.
        /// </summary>
        private const string SelectSerialNumberStatement = @"
         select POSAuditRow.PAR_SerialNumber as SerialNumber
         from POSAuditRow
         where POSAuditRow.PA_ID = @pa_id
           and POSAuditRow.PAR_ID = @par_id";

        /// <summary>
        /// Get ReadOnlyPosAuditItem on specified collection index.
        /// </summary>
        /// <param name="index">Collection index</param>
        /// <returns>ReadOnlyPosAuditItem</returns>
        public ReadOnlyPosAuditItem GetPosAuditItem(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// Get ReadOnlyPosAuditItem by internal id.
        /// </summary>
        /// <param name="posAuditItemByInternalId">ReadOnlyPosAuditItem internal id</param>
        /// <returns>ReadOnlyPosAuditItem</returns>
        public ReadOnlyPosAuditItem GetPosAuditItemByInternalId(int posAuditItemByInternalId)
        {
            return GetObjectByInternalId(posAuditItemByInternalId);
        }

        /// <summary>
        /// Load Items into the collection.
        /// </summary>
        /// <param name="filterBuilder">Filter to use when loading items.</param>
        /// <returns>IEnumerable of ReadOnlyPosAuditItem primary keys</returns>
        public new IEnumerable<int> LoadItems(ReadOnlyPosAuditItemCollectionFilterBuilder filterBuilder)
        {
            // Hides the base overload so that only this collection's filter builder, whose
            // conditions refer to POSAuditRow, can be passed.
            return base.LoadItems(filterBuilder);
        }

        /// <summary>
        /// Create ReadOnlyPosAuditItem instance from primary key.
        /// </summary>
        /// <param name="primaryKey">ReadOnlyPosAuditItem primary key</param>
        /// <returns>ReadOnlyPosAuditItem instance</returns>
        protected override ReadOnlyPosAuditItem Load(int primaryKey)
        {
            // An item loads with up to three queries: this serial check, the base row query, and,
            // for serial items, a second query for serial, tag and photo.
            using (DbDataReaderRow dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(SelectSerialNumberStatement, true, new DbIntParameter("pa_id", _finalPosAudit.PosDetailInternalId), new DbIntParameter("par_id", primaryKey)))
            {
                string serialNumber = dataReaderRow.GetStringValue("SerialNumber", true);
                // Null, empty and whitespace-only serial numbers all choose the item without a
                // serial number; any other text chooses the serial item.
                if (string.IsNullOrWhiteSpace(serialNumber))
                    return new ReadOnlyPosAuditItemWithoutSerialNumber(primaryKey, _finalPosAudit);
                else
                    return new ReadOnlyPosAuditItemWithSerialNumber(primaryKey, _finalPosAudit);
            }
        }
    }

    public class ReadOnlyPosAuditItemCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        private const string OnlyWithSerialNumberStatement = @"
         and POSAuditRow.PAR_SerialNumber is not null ";
        private const string OnlyWithoutSerialNumberStatement = @"
         and POSAuditRow.PAR_SerialNumber is null ";

        /// <summary>
        /// Filter the ReadOnlyPosAuditItem on specified PosMaterialType.
        /// </summary>
        /// <param name="posMaterialSerialNumberType">PosMaterialSerialNumberType</param>
        public void FilterPosAuditItemsWithPosMaterialType(PosMaterialSerialNumberType posMaterialSerialNumberType)
        {
            // Defaults to the null test, so every value other than WithSerialNumber filters for
            // rows whose serial column is SQL NULL.
            string condition = OnlyWithoutSerialNumberStatement;
            if (posMaterialSerialNumberType == PosMaterialSerialNumberType.WithSerialNumber)
                condition = OnlyWithSerialNumberStatement;

            AddFilter(new Filter(condition));
        }
    }

    public class ReadOnlyPosAuditItemWithSerialNumber : ReadOnlyPosAuditItem
    {
        /// <summary>
        /// The base constructor runs first and loads the shared fields, then this constructor runs
        /// its own query for the serial-specific columns. Either step throws
        /// RecordNotFoundException if no row matches.
        /// </summary>
        internal ReadOnlyPosAuditItemWithSerialNumber(int posAuditInternalId, FinalPosAudit finalPosAudit)
            : base(posAuditInternalId, finalPosAudit)
        {
            using (DbDataReaderRow dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(PosAuditItemStatement, true, new DbIntParameter("posAuditItemId", posAuditInternalId), new DbIntParameter("posAuditId", finalPosAudit.PosDetailInternalId)))
            {
                if (dataReaderRow == null)
                    throw new RecordNotFoundException();

                FillItemFieldsFromDataReader(dataReaderRow);
            }
        }

        /// <summary>
        /// This is a separate constant from the base class's private field of the same name, which
        /// is not visible here. It uses the same two parameter names.
        /// </summary>
        private const string PosAuditItemStatement = @"
         select POSAuditRow.PAR_SerialNumber as SerialNumber,
                POSAuditRow.PAR_TagNumber as TagNumber,
                POSAuditRow.PAR_Photo_StorageFileName as Photo
         from POSAuditRow
         where POSAuditRow.PA_ID = @posAuditId
           and POSAuditRow.PAR_ID = @posAuditItemId";
        public override PosMaterialSerialNumberType PosMaterialSerialNumberType => PosMaterialSerialNumberType.WithSerialNumber;
        /// <summary>
        /// Holds the stored photo file name from PAR_Photo_StorageFileName, not the image data.
        /// </summary>
        public string ImageName { get; internal set; }
        public string SerialNumber { get; internal set; }
        public string TagNumber { get; internal set; }

        private void FillItemFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            SerialNumber = dataReaderRow.GetStringValue("SerialNumber", true);
            TagNumber = dataReaderRow.GetStringValue("TagNumber", true);
            ImageName = dataReaderRow.GetStringValue("Photo", true);
        }
    }
}
