/*
 * Loads one compensation row, an OrderRow of a final compensation, with a single query. Scalar
 * columns are copied into properties at once, while product, package, budget, codelist values and
 * batches are wrapped in Lazy objects and fetched only on first access. The constructor throws
 * RecordNotFoundException when the row is missing, so a constructed instance always holds data.
 * Product, budget and territory ids come from left-joined tables: a reference with no matching row
 * yields a null id and a null related object, not an error. Value adds the net amount and the
 * three VAT parts.
 */
namespace Ixritec.BusinessLayer.Documents.Compensations
{
    using System;
    using Ixritec.BusinessLayer.Budgets;
    using Ixritec.BusinessLayer.Codelists;
    using Ixritec.BusinessLayer.Infrastructure;
    using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
    using Ixritec.BusinessLayer.Products;

    public class ReadOnlyCompensationItem
    {
        /// <summary>
        /// Selects by compensation id (ORD_TID) and row id (ORDR_ID). TerritoryInternalId comes
        /// from BudgetTerritoryAssignment, not OrderRow, so it is null whenever the row's budget
        /// and territory pair has no assignment.
        /// </summary>
        private const string CompensationRowStatement = @"
         select OrderRow.ORDR_ID as CompensationItemInternalId,
                Product.PRD_ID as ProductId,
                OrderRow.ORDR_Qty as Quantity,
                OrderRow.ORDR_ProductName as ProductName,
                OrderRow.ORDR_ProductLongName as ProductLongName,
                OrderRow.ORDR_Unit as ProductUnit,
                OrderRow.ORDR_UnitQty as ProductUnitQty,
                OrderRow.ORDR_UnitPrice as ProductUnitPrice,
                OrderRow.ORDR_TaxS as VATValue,
                OrderRow.ORDR_TaxS2 as VAT2Value,
                OrderRow.ORDR_TaxS3 as VAT3Value,
                OrderRow.ORDR_TaxP as VATRate,
                OrderRow.ORDR_TaxP2 as VAT2Rate,
                OrderRow.ORDR_TaxP3 as VAT3Rate,
                OrderRow.ORDR_Total as ValueWithoutVAT,
                OrderRow.ORDR_Type as RowType,
                Budget.BUD_ID as BudgetInternalId,
                BudgetTerritoryAssignment.TER_ID as TerritoryInternalId,
                OrderRow.ORDR_CL1 as Codelist1,
                OrderRow.ORDR_CL2 as Codelist2,
                OrderRow.ORDR_CL3 as Codelist3,
                OrderRow.ORDR_CL4 as Codelist4,
                OrderRow.ORDR_CL5 as Codelist5,
                OrderRow.ORDR_CL6 as Codelist6,
                OrderRow.ORDR_TReserved as TextField,
                OrderRow.ORDR_LReserved as IntegerField,
                OrderRow.ORDR_NReserved as DecimalField,
                OrderRow.ORDR_Note as Note             
          from OrderRow              
            left outer join Product
              on Product.PRD_ID = OrderRow.PRD_ID
            left outer join Budget
              on Budget.BUD_ID = OrderRow.BudgetTerritory_BUD_ID
            left outer join BudgetTerritoryAssignment
              on BudgetTerritoryAssignment.BUD_ID = Budget.BUD_ID
             and BudgetTerritoryAssignment.TER_ID = OrderRow.BudgetTerritory_TER_ID
          where OrderRow.ORD_TID = @ordTid
            and OrderRow.ORDR_ID = @ordrId";

        /// <summary>
        /// Assigned in the constructor rather than in FillFieldsFromDataReader, which lets it be
        /// readonly; all other lazies are set while the row is read.
        /// </summary>
        private readonly Lazy<ReadOnlyCompensationItemBatchCollection> _readOnlyCompensationItemBatchCollection;
        private Lazy<Product> _product;
        private Lazy<CodelistItem> _rowType;
        private Lazy<ProductPackage> _productPackageUnit;
        private Lazy<Budget> _budget;
        private Lazy<BudgetData> _budgetData;
        private Lazy<CodelistItem> _codelist1Value;
        private Lazy<CodelistItem> _codelist2Value;
        private Lazy<CodelistItem> _codelist3Value;
        private Lazy<CodelistItem> _codelist4Value;
        private Lazy<CodelistItem> _codelist5Value;
        private Lazy<CodelistItem> _codelist6Value;
            
        /// <summary>
        /// Only CompensationInternalId of finalCompensation is used, both for the query and for the
        /// batch collection.
        /// </summary>
        internal ReadOnlyCompensationItem(FinalCompensation finalCompensation, int compensationItemInternalId)
        {
            using(DbDataReaderRow dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                CompensationRowStatement,
                true,
                new DbIntParameter("ordTid", finalCompensation.CompensationInternalId),
                new DbIntParameter("ordrId", compensationItemInternalId)))
            {
                // The null check turns a missing row into RecordNotFoundException.
                if (dataReaderRow == null)
	            {
                    throw new RecordNotFoundException();
	            }

                // All values are read before the using block disposes the row; the lazies capture
                // local copies of the ids, not the reader.
                this.FillFieldsFromDataReader(dataReaderRow);
                // Built from the constructor arguments rather than the id read back; they are
                // equal because the query filters on that id.
                this._readOnlyCompensationItemBatchCollection = new Lazy<ReadOnlyCompensationItemBatchCollection>(
                    () => new ReadOnlyCompensationItemBatchCollection(finalCompensation.CompensationInternalId, compensationItemInternalId));
            }
        }
        
        public int CompensationItemInternalId { get; private set; }

        public decimal Quantity { get; private set; }

        /// <summary>
        /// Read from ORDR_UnitPrice; a null price becomes 0.
        /// </summary>
        public decimal BasePrice { get; private set; }

        /// <summary>
        /// Resolved through Product, so it is null when the row has no matching product or no unit
        /// name.
        /// </summary>
        public ProductPackage Unit
        {
            get { return _productPackageUnit.Value; }
        }

        public Product Product
        {
            get { return _product.Value; }
        }

        public string ProductName { get; private set; }

        public string ProductLongName { get; private set; }

        public string UnitName { get; private set; }

        /// <summary>
        /// Resolved from ORDR_Type in the CompensationRowType codelist.
        /// </summary>
        public CodelistItem Reason
        {
            get { return _rowType.Value; }
        }

        public decimal? VATRate { get; private set; }

        public decimal? VAT { get; private set; }

        public decimal? VAT2Rate { get; private set; }

        public decimal? VAT2 { get; private set; }

        public decimal? VAT3Rate { get; private set; }

        public decimal? VAT3 { get; private set; }

        public decimal ValueWithoutVAT { get; private set; }

        /// <summary>
        /// Each static label property reads the configured custom label on every access; nothing is
        /// cached here.
        /// </summary>
        public static string Codelist1Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCodelist1); }
        }
        
        public static string Codelist2Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCodelist2); }
        }
        
        public static string Codelist3Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCodelist3); }
        }
        
        public static string Codelist4Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCodelist4); }
        }
        
        public static string Codelist5Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCodelist5); }
        }
        
        public static string Codelist6Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCodelist6); }
        }

        public static string TextFieldLabel
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCustomText); }
        }

        public static string IntegerFieldLabel
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCustomInteger); }
        }

        public static string DecimalFieldLabel
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCustomDecimal); }
        }

        /// <summary>
        /// Can hold a full Budget when the assignment exists, a plain BudgetData when only the
        /// budget exists, or null.
        /// </summary>
        public BudgetData Budget
        {
            get { return _budgetData.Value; }
        }

        public ReadOnlyCompensationItemBatchCollection Batches
        {
            get { return _readOnlyCompensationItemBatchCollection.Value; }
        }

        public CodelistItem Codelist1Value
        {
            get { return _codelist1Value.Value; }
        }

        public CodelistItem Codelist2Value
        {
            get { return _codelist2Value.Value; }
        }

        public CodelistItem Codelist3Value
        {
            get { return _codelist3Value.Value; }
        }

        public CodelistItem Codelist4Value
        {
            get { return _codelist4Value.Value; }
        }

        public CodelistItem Codelist5Value
        {
            get { return _codelist5Value.Value; }
        }

        public CodelistItem Codelist6Value
        {
            get { return _codelist6Value.Value; }
        }

        public string TextField { get; private set; }

        public int? IntegerField { get; private set; }

        public decimal? DecimalField { get; private set; }

        public string Note { get; private set; }

        /// <summary>
        /// Null unless both the budget and its territory assignment were found, whereas Budget
        /// falls back to BudgetData.
        /// </summary>
        internal Budget BudgetTerritoryAssignment
        {
            get { return _budget.Value; }
        }

        internal int? UnitQuantity { get; private set; }

        /// <summary>
        /// Null VAT parts count as zero: net 100 with VAT 21, VAT2 null and VAT3 5 gives 126.
        /// </summary>
        internal decimal Value
        {
            get { return this.ValueWithoutVAT + this.VAT.GetValueOrDefault() + this.VAT2.GetValueOrDefault() + this.VAT3.GetValueOrDefault(); }
        }
                                                                                                            
        /// <summary>
        /// Fills the scalars directly and sets up the lazies. Each lambda captures a local copy of
        /// its id, so the values outlive the disposed reader row.
        /// </summary>
        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // A null id, quantity, price or net value becomes 0; the VAT values and rates stay
            // nullable.
            this.CompensationItemInternalId = dataReaderRow.GetIntValue("CompensationItemInternalId").GetValueOrDefault();
            this.Quantity = dataReaderRow.GetDecimalValue("Quantity").GetValueOrDefault();
            this.BasePrice = dataReaderRow.GetDecimalValue("ProductUnitPrice").GetValueOrDefault();

            this.VAT = dataReaderRow.GetDecimalValue("VATValue");
            this.VAT2 = dataReaderRow.GetDecimalValue("VAT2Value");
            this.VAT3 = dataReaderRow.GetDecimalValue("VAT3Value");
            this.VATRate = dataReaderRow.GetDecimalValue("VATRate");
            this.VAT2Rate = dataReaderRow.GetDecimalValue("VAT2Rate");
            this.VAT3Rate = dataReaderRow.GetDecimalValue("VAT3Rate");
            this.ValueWithoutVAT = dataReaderRow.GetDecimalValue("ValueWithoutVAT").GetValueOrDefault();
            this.TextField = dataReaderRow.GetStringValue("TextField", true);
            this.IntegerField = dataReaderRow.GetIntValue("IntegerField");
            this.DecimalField = dataReaderRow.GetDecimalValue("DecimalField");
            this.Note = dataReaderRow.GetStringValue("Note", true);

            this.ProductName = dataReaderRow.GetStringValue("ProductName", true);
            this.ProductLongName = dataReaderRow.GetStringValue("ProductLongName", true);
            // UnitName and the package lookup below both read the ORDR_Unit column.
            this.UnitName = dataReaderRow.GetStringValue("ProductUnit", true);
            this.UnitQuantity = dataReaderRow.GetIntValue("ProductUnitQty");

            // Each codelist lazy returns null for a null column and otherwise looks the value up
            // in its own CompensationItemCodelist list, 1 to 6.
            int? codelist1 = dataReaderRow.GetIntValue("Codelist1");
            int? codelist2 = dataReaderRow.GetIntValue("Codelist2");
            int? codelist3 = dataReaderRow.GetIntValue("Codelist3");
            int? codelist4 = dataReaderRow.GetIntValue("Codelist4");
            int? codelist5 = dataReaderRow.GetIntValue("Codelist5");
            int? codelist6 = dataReaderRow.GetIntValue("Codelist6");
            this._codelist1Value = new Lazy<CodelistItem>(() =>
            {
                if (!codelist1.HasValue)
                {
                    return null;
                }

                return CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensationItemCodelist1, codelist1.Value);
            });
            this._codelist2Value = new Lazy<CodelistItem>(() =>
            {
                if (!codelist2.HasValue)
                {
                    return null;
                }

                return CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensationItemCodelist2, codelist2.Value);
            });
            this._codelist3Value = new Lazy<CodelistItem>(() =>
            {
                if (!codelist3.HasValue)
                {
                    return null;
                }

                return CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensationItemCodelist3, codelist3.Value);
            });
            this._codelist4Value = new Lazy<CodelistItem>(() =>
            {
                if (!codelist4.HasValue)
                {
                    return null;
                }

                return CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensationItemCodelist4, codelist4.Value);
            });
            this._codelist5Value = new Lazy<CodelistItem>(() =>
            {
                if (!codelist5.HasValue)
                {
                    return null;
                }

                return CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensationItemCodelist5, codelist5.Value);
            });
            this._codelist6Value = new Lazy<CodelistItem>(() =>
            {
                if (!codelist6.HasValue)
                {
                    return null;
                }

                return CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensationItemCodelist6, codelist6.Value);
            });

            string productUnitId = dataReaderRow.GetStringValue("ProductUnit", true);
            // The lambda reads the _product field when it runs, not when it is created, so
            // _product being assigned a few lines later does no harm. Reading Unit first also
            // loads the Product.
            this._productPackageUnit = new Lazy<ProductPackage>(() =>

            {
                if (_product.Value == null
                    || productUnitId == null)
                {
                    return null;
                }

                return _product.Value.GetPackage(productUnitId);
            });

            // An OrderRow.PRD_ID with no matching Product row comes back as null here, so Product
            // stays null instead of being built from an unknown id.
            int? productId = dataReaderRow.GetIntValue("ProductId");
            this._product = new Lazy<Product>(() =>
            {
                if (!productId.HasValue)
                {
                    return null;
                }

                // A new Product is built from the id on first access and then cached by the Lazy.
                return new Product(productId.Value);
            });

            int? rowType = dataReaderRow.GetIntValue("RowType");
            this._rowType = new Lazy<CodelistItem>(() =>
            {
                if (!rowType.HasValue)
	            {
                    return null;
	            }

                return CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensationRowType, rowType.Value);
            });

            // Both ids are null when no Budget row matches; the territory id alone is null when
            // only the assignment is missing.
            int? budgetId = dataReaderRow.GetIntValue("BudgetInternalId");
            int? territoryInternalId = dataReaderRow.GetIntValue("TerritoryInternalId");
            // Three outcomes: no budget id gives null, a budget id without an assignment territory
            // gives BudgetData, and both ids give a Budget for that territory.
            this._budgetData = new Lazy<BudgetData>(
                () =>
                {
                    if (!budgetId.HasValue || !territoryInternalId.HasValue)
                    {
                        if (!budgetId.HasValue)
	                    {
                            return null;
	                    }

                        return new BudgetData(budgetId.Value);
                    }

                    return new Budget(budgetId.Value, territoryInternalId.Value);
                });

            // A separate Budget instance, not shared with _budgetData even when both ids are
            // present, so each property loads its own.
            this._budget = new Lazy<Budget>(
                () =>
                {
                    if (!budgetId.HasValue || !territoryInternalId.HasValue)
                    {
                        return null;
                    }

                    return new Budget(budgetId.Value, territoryInternalId.Value);
                });
        }
    }
}
