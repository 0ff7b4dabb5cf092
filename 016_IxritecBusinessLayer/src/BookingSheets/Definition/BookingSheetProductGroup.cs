/*
 * Loads one BookingSheetProductGroup row by its id and exposes its columns as properties with
 * internal setters. The constructor runs the query and hands the row to FillFieldsFromDataReader.
 * That method copies the plain columns at once but turns the six codelist keys into lazy lookups,
 * which call CodelistItemCollection only when a CodelistNValue property is first read. The class
 * is abstract: each subclass adds its own RebateDefinitions and runs this base constructor first,
 * so all loaded fields are set before the subclass body uses them.
 */
using System;

using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
    public abstract class BookingSheetProductGroup
    {
        /// <summary>
        /// Reads one product group by its primary key and renames the columns to the names
        /// FillFieldsFromDataReader asks the reader for, so an alias changed here must be changed
        /// there too.
        /// </summary>
        private const string BookingSheetProductGroupStatement =
       @"
         select BookingSheetProductGroup.BSPG_ID as ProductGroupInternalId,
                BookingSheetProductGroup.BSPG_Name as Name,
                BookingSheetProductGroup.BSPG_PackagingUnit as Unit,
                BookingSheetProductGroup.BSPG_DiscountType as RebateType,
                BookingSheetProductGroup.BSPG_JoinedGroupsID as GroupsId,
                BookingSheetProductGroup.BSPG_RebateCap as RebateCap,
                BookingSheetProductGroup.BSPG_CL1 as Codelist1,
                BookingSheetProductGroup.BSPG_CL2 as Codelist2,
                BookingSheetProductGroup.BSPG_CL3 as Codelist3,
                BookingSheetProductGroup.BSPG_CL4 as Codelist4,
                BookingSheetProductGroup.BSPG_CL5 as Codelist5,
                BookingSheetProductGroup.BSPG_CL6 as Codelist6,
                BookingSheetProductGroup.BSPG_TReserved as TextField,
                BookingSheetProductGroup.BSPG_LReserved as IntegerField,
                BookingSheetProductGroup.BSPG_NReserved as DecimalField,
                BookingSheetProductGroup.BSPG_TReserved2 as TextField2,
                BookingSheetProductGroup.BSPG_LReserved2 as IntegerField2,
                BookingSheetProductGroup.BSPG_NReserved2 as DecimalField2
           from BookingSheetProductGroup
          where BookingSheetProductGroup.BSPG_ID = @bookingSheeProductGrouptId";

        /// <summary>
        /// Set in FillFieldsFromDataReader, which the constructor always calls before returning, so
        /// the CodelistNValue getters never see them unset on a built object. Each wraps one
        /// codelist lookup that runs on first access and is then cached, a null result included.
        /// </summary>
        private Lazy<CodelistItem> _codelist1Value;
        private Lazy<CodelistItem> _codelist2Value;
        private Lazy<CodelistItem> _codelist3Value;
        private Lazy<CodelistItem> _codelist4Value;
        private Lazy<CodelistItem> _codelist5Value;
        private Lazy<CodelistItem> _codelist6Value;

        public int ProductGroupInternalId { get; internal set; }
        public string Name { get; internal set; }
        public string Unit { get; internal set; }
        public RebateType RebateType { get; internal set; }
        public int? RebateCap { get; internal set; }
        public Guid GroupsId { get; internal set; }

        /// <summary>
        /// Supplied by each subclass; the base class neither loads nor caches rebate definitions.
        /// </summary>
        public abstract RebateDefinitionCollection RebateDefinitions { get; }

        /// <summary>
        /// The first read runs the codelist lookup and later reads return the cached item; the
        /// result is null when the Codelist1 column was null. The other five CodelistNValue
        /// properties work the same way against their own column and codelist.
        /// </summary>
        public CodelistItem Codelist1Value
        {
            get
            {
                return _codelist1Value.Value;
            }
        }

        public CodelistItem Codelist2Value
        {
            get
            {
                return _codelist2Value.Value;
            }
        }

        public CodelistItem Codelist3Value
        {
            get
            {
                return _codelist3Value.Value;
            }
        }

        public CodelistItem Codelist4Value
        {
            get
            {
                return _codelist4Value.Value;
            }
        }

        public CodelistItem Codelist5Value
        {
            get
            {
                return _codelist5Value.Value;
            }
        }

        public CodelistItem Codelist6Value
        {
            get
            {
                return _codelist6Value.Value;
            }
        }

        public string TextField { get; internal set; }
        public int? IntegerField { get; internal set; }
        public decimal? DecimalField { get; internal set; }

        public string TextField2 { get; internal set; }
        public int? IntegerField2 { get; internal set; }
        public decimal? DecimalField2 { get; internal set; }

        /// <summary>
        /// Keeps the given id and queries the row, throwing RecordNotFoundException when no row
        /// matches; otherwise the row is copied in and the reader is disposed at the end of the
        /// using block.
        /// </summary>
        internal BookingSheetProductGroup(int bookingSheeProductGroupInternalId)
        {
            ProductGroupInternalId = bookingSheeProductGroupInternalId;
            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(BookingSheetProductGroupStatement, true,
                                                    new DbIntParameter("bookingSheeProductGrouptId", bookingSheeProductGroupInternalId)))
            {
                if (dataReaderRow == null) { throw new RecordNotFoundException(); }
                FillFieldsFromDataReader(dataReaderRow);
            }
        }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // Replaces the id set by the constructor with the stored one; a null column would
            // yield 0 through GetValueOrDefault.
            ProductGroupInternalId = dataReaderRow.GetIntValue("ProductGroupInternalId").GetValueOrDefault();
            Name = dataReaderRow.GetStringValue("Name", true);
            Unit = dataReaderRow.GetStringValue("Unit", true);
            // The rebate type is stored as a string and mapped to the RebateType enum by
            // BookingSheetRebateTypeToDbValueConverter.
            var rebateDbValue = dataReaderRow.GetStringValue("RebateType", true);
            var rebateTypeConverter = new BookingSheetRebateTypeToDbValueConverter();
            RebateType = rebateTypeConverter.Convert(rebateDbValue);
            var groupsIdDb = dataReaderRow.GetStringValue("GroupsId", true);
            // A null GroupsId column becomes Guid.Empty; a non-null value must be a valid Guid
            // string, or the Guid constructor throws FormatException and the object is not built.
            GroupsId = groupsIdDb != null ? new Guid(groupsIdDb) : Guid.Empty; 

            // The keys are read now, while the row is open, so the lazy factories below capture
            // plain nullable ints and never touch the reader after it is disposed.
            var codelist1Key = dataReaderRow.GetIntValue("Codelist1");
            var codelist2Key = dataReaderRow.GetIntValue("Codelist2");
            var codelist3Key = dataReaderRow.GetIntValue("Codelist3");
            var codelist4Key = dataReaderRow.GetIntValue("Codelist4");
            var codelist5Key = dataReaderRow.GetIntValue("Codelist5");
            var codelist6Key = dataReaderRow.GetIntValue("Codelist6");

            // Each factory returns null for a missing key without calling CodelistItemCollection;
            // only the codelist id differs between slots 1 to 6.
            _codelist1Value = new Lazy<CodelistItem>(() =>
            {
                if (!codelist1Key.HasValue) { return null;}
                return CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist1, codelist1Key.Value);
            });

            _codelist2Value = new Lazy<CodelistItem>(() =>
            {
                if (!codelist2Key.HasValue) { return null; }
                return CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist2, codelist2Key.Value);
            });

            _codelist3Value = new Lazy<CodelistItem>(() =>
            {
                if (!codelist3Key.HasValue) { return null; }
                return CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist3, codelist3Key.Value);
            });

            _codelist4Value = new Lazy<CodelistItem>(() =>
            {
                if (!codelist4Key.HasValue) { return null; }
                return CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist4, codelist4Key.Value);
            });

            _codelist5Value = new Lazy<CodelistItem>(() =>
            {
                if (!codelist5Key.HasValue) { return null; }
                return CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist5, codelist5Key.Value);
            });

            _codelist6Value = new Lazy<CodelistItem>(() =>
            {
                if (!codelist6Key.HasValue) { return null; }
                return CodelistItemCollection.GetCodelistItem(CodelistItemId.BookingSheetProductAssignmentCodelist6, codelist6Key.Value);
            });

            // The reserved extra columns and the rebate cap are nullable and copied unchanged, so
            // a null column stays null.
            DecimalField = dataReaderRow.GetDecimalValue("DecimalField");
            DecimalField2 = dataReaderRow.GetDecimalValue("DecimalField2");
            IntegerField = dataReaderRow.GetIntValue("IntegerField");
            IntegerField2 = dataReaderRow.GetIntValue("IntegerField2");
            TextField = dataReaderRow.GetStringValue("TextField", true);
            TextField2 = dataReaderRow.GetStringValue("TextField2", true);
            RebateCap = dataReaderRow.GetIntValue("RebateCap");
        }
    }
}
