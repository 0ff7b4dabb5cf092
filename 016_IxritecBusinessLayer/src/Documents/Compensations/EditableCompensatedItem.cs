/*
 * Loads one item row of a compensation draft's temporary item table into an editable object and
 * writes each edit straight back through the draft's repositories. The constructor runs a
 * single-row query, fills the scalar fields at once, and defers the product, unit, reason, budget,
 * codelist values, possible-value lists and batches behind Lazy wrappers. Setters update the
 * cached field and then persist it through CompensationTemporaryRepository. Quantity, base price
 * and unit also trigger repricing, and quantity and unit recompute draft totals. Most setters end
 * by clearing the item's custom and batch validation results. Every write is keyed by the draft's
 * temporary id plus this item's internal id.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Documents.Compensations
{
    /// <summary>
    /// Editable view of one compensated item bound to its owning CompensationDraft; values are read
    /// from the temporary tables once, and edits go back through the draft rather than being held
    /// for a later save.
    /// </summary>
    public class EditableCompensatedItem
    {
        /// <summary>
        /// Selects a single item by draft temporary id and item id. The column aliases are the
        /// exact names FillFieldsFromDataReader reads, so renaming an alias here needs the matching
        /// change there.
        /// </summary>
        private const string CompensatedItemStatement = @"
         select TemporaryCompensationItem.CompensationItemInternalId as CompensationItemInternalId,              
                TemporaryCompensationItem.ProductInternalId as ProductId,
				 	 TemporaryCompensationItem.UoM as ProductUnit,
					 TemporaryCompensationItem.Quantity as OrdrQuantity,
  			       TemporaryCompensationItem.PriceOfEach as BasePrice,
  			       TemporaryCompensationItem.ReasonType as ReasonType,
  			       TemporaryCompensationItem.VATRate as OrdrTaxP,
  			       TemporaryCompensationItem.VATValue as OrdrTaxS,
                TemporaryCompensationItem.VAT2Rate as VAT2Rate,
                TemporaryCompensationItem.VAT2Value as VAT2,
                TemporaryCompensationItem.VAT3Rate as VAT3Rate,
                TemporaryCompensationItem.VAT3Value as VAT3,
  			       TemporaryCompensationItem.TotalValueWithoutVAT as OrdrTotalValueWithoutVAT,
  			       TemporaryCompensationItem.UoMWeight as OrdrWeight,
  			       TemporaryCompensationItem.UoMVolume as OrdrVolume,
                TemporaryCompensationItem.BudgetInternalId as BudgetInternalId,
                TemporaryCompensationItem.BudgetTerritoryInternalId as BudgetTerritoryInternalId,
                TemporaryCompensationItem.Codelist1 as Codelist1,
                TemporaryCompensationItem.Codelist2 as Codelist2,
                TemporaryCompensationItem.Codelist3 as Codelist3,
                TemporaryCompensationItem.Codelist4 as Codelist4,
                TemporaryCompensationItem.Codelist5 as Codelist5,
                TemporaryCompensationItem.Codelist6 as Codelist6,
                TemporaryCompensationItem.ReservedText as TextField,
                TemporaryCompensationItem.ReservedInteger as IntegerField,
                TemporaryCompensationItem.ReservedDecimal as DecimalField,
					 TemporaryCompensationItem.Note as OrdrNote,
                TemporaryCompensationItem.PhotoName as PhotoName
         from TemporaryCompensationItem
         where TemporaryCompensationItem.CompensationInternalId = @ordTid
           and TemporaryCompensationItem.CompensationItemInternalId = @ordrId";

        /// <summary>
        /// Possible-value lists, one per codelist slot, built on first access from the draft's
        /// sales team; readonly because they depend only on constructor arguments.
        /// </summary>
        private readonly Lazy<CodelistItemCollection> _codelist1Collection;
        private readonly Lazy<CodelistItemCollection> _codelist2Collection;
        private readonly Lazy<CodelistItemCollection> _codelist3Collection;
        private readonly Lazy<CodelistItemCollection> _codelist4Collection;
        private readonly Lazy<CodelistItemCollection> _codelist5Collection;
        private readonly Lazy<CodelistItemCollection> _codelist6Collection;
        /// <summary>
        /// Owning draft; it supplies the temporary id and every repository this class calls, so it
        /// is shared by all items of the same draft.
        /// </summary>
        private readonly CompensationDraft _compensationDraft;
        private readonly Lazy<EditableCompensationItemBatchCollection> _editableCompensationItemBatchCollection;
        /// <summary>
        /// Not readonly: setters replace these with a Lazy that wraps the newly assigned object, so
        /// getters always read through .Value whether the value came from the row or from an edit.
        /// </summary>
        private Lazy<Product> _product;
        private Lazy<ProductPackage> _productPackageUnit;
        private Lazy<CodelistItem> _reason;
        private Lazy<Budget> _budget;
        private Lazy<CodelistItem> _codelist1Value;
        private Lazy<CodelistItem> _codelist2Value;
        private Lazy<CodelistItem> _codelist3Value;
        private Lazy<CodelistItem> _codelist4Value;
        private Lazy<CodelistItem> _codelist5Value;
        private Lazy<CodelistItem> _codelist6Value;
        /// <summary>
        /// Plain backing fields filled from the row; their setters write through to the database,
        /// while FillFieldsFromDataReader and InitializationItem assign them directly without
        /// persisting.
        /// </summary>
        private decimal _quantity;
        private decimal _basePrice;
        private string _stringField;
        private int? _integerField;
        private decimal? _decimalField;
        private string _note;
        private string _photoName;

        /// <summary>
        /// Needs an ambient DatabaseContext.Current. The reader row is disposed after filling,
        /// which is why every Lazy captures copied column values in locals rather than the row
        /// itself.
        /// </summary>
        internal EditableCompensatedItem(CompensationDraft compensationDraft, int compensationItemInternalId)
        {
            Database database = DatabaseContext.Current.Database;
            _compensationDraft = compensationDraft;

            using (DbDataReaderRow dataReaderRow = database.ExecuteQueryTopOne(
                CompensatedItemStatement, cacheCommand: true, parameters: new DbParameter[]
                {
                    new DbStringParameter("ordTid", _compensationDraft.TemporaryCompensationInternalId, true),
                    new DbIntParameter("ordrId", compensationItemInternalId),
                }))
            {
                // No matching row, for example an item id that belongs to another draft, raises
                // RecordNotFoundException and no object is built.
                if (dataReaderRow == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(dataReaderRow);
            }

            // Batches and codelist lists capture the constructor arguments, so their queries run
            // only when a caller first reads Batches or a CodelistNPossibleValues property.
            _editableCompensationItemBatchCollection = new Lazy<EditableCompensationItemBatchCollection>(
                () => new EditableCompensationItemBatchCollection(compensationDraft, compensationItemInternalId));
            _codelist1Collection = new Lazy<CodelistItemCollection>(
                () => new CodelistItemCollection(CodelistItemId.CompensationItemCodelist1, compensationDraft.SalesTeam));
            _codelist2Collection = new Lazy<CodelistItemCollection>(
                () => new CodelistItemCollection(CodelistItemId.CompensationItemCodelist2, compensationDraft.SalesTeam));
            _codelist3Collection = new Lazy<CodelistItemCollection>(
                () => new CodelistItemCollection(CodelistItemId.CompensationItemCodelist3, compensationDraft.SalesTeam));
            _codelist4Collection = new Lazy<CodelistItemCollection>(
                () => new CodelistItemCollection(CodelistItemId.CompensationItemCodelist4, compensationDraft.SalesTeam));
            _codelist5Collection = new Lazy<CodelistItemCollection>(
                () => new CodelistItemCollection(CodelistItemId.CompensationItemCodelist5, compensationDraft.SalesTeam));
            _codelist6Collection = new Lazy<CodelistItemCollection>(
                () => new CodelistItemCollection(CodelistItemId.CompensationItemCodelist6, compensationDraft.SalesTeam));
        }

        /// <summary>
        /// Filled from CompensationItemInternalId in the row, or 0 if that column is null; used as
        /// the key for every repository call below.
        /// </summary>
        public int CompensatedItemInternalId { get; internal set; }

        public decimal Quantity
        {
            get
            {
                return _quantity;
            }

            set
            {
                // Assigning the current quantity again does nothing, which avoids a needless
                // write, reprice and totals pass. The new quantity is stored and persisted before
                // RecalculateCompensatedItem receives this item.
                if (_quantity != value)
                {
                    _quantity = value;
                    _compensationDraft.CompensationTemporaryRepository.UpdateCompensationItemChangeQty(
                        _compensationDraft.TemporaryCompensationInternalId, CompensatedItemInternalId, _quantity);
                    _compensationDraft.CompensationPricingRepository.RecalculateCompensatedItem(this);
                    // Draft totals are recomputed only after the item itself has been repriced, so
                    // they include its new value.
                    _compensationDraft.CompensationTemporaryRepository.SetTotalsCompensation(_compensationDraft);
                    _compensationDraft.ValidationRepository.ClearCompensatedItemCustomAndBatchValidationResults(
                        CompensatedItemInternalId);
                }
            }
        }

        public decimal BasePrice
        {
            get
            {
                return _basePrice;
            }

            set
            {
                // Same equality guard as Quantity. After repricing, the product's initialization
                // base price is looked up and passed with the new price to
                // AddPercentageReasonManualyItem. Reading Product.ProductInternalId requires the
                // row to have had a product id, otherwise Product is null.
                if (_basePrice != value)
                {
                    _basePrice = value;
                    _compensationDraft.CompensationTemporaryRepository.UpdateCompensationItemChangeBasePrice(
                        _compensationDraft.TemporaryCompensationInternalId, CompensatedItemInternalId, _basePrice);
                    _compensationDraft.CompensationPricingRepository.RecalculateCompensatedItem(this);
                    var initBasePrice = _compensationDraft.CompensationInitializationRepository.InitializationBasePrice(Product.ProductInternalId);
                    _compensationDraft.CompensationPricingRepository.AddPercentageReasonManualyItem(CompensatedItemInternalId, initBasePrice, _basePrice);
                    _compensationDraft.ValidationRepository.ClearCompensatedItemCustomAndBatchValidationResults(
                       CompensatedItemInternalId);
                }
            }
        }

        /// <summary>
        /// The setter has no equality guard, so every assignment persists, reprices, recomputes
        /// totals and clears validation results.
        /// </summary>
        [MandatoryField]
        public ProductPackage Unit
        {
            get
            {
                return _productPackageUnit.Value;
            }

            set
            {
                // Replacing the Lazy drops the deferred lookup built from the row; Weight and
                // Volume then come from the new package, and both become null when the value is
                // null because of the ?. access.
                _productPackageUnit = new Lazy<ProductPackage>(() => value);
                Weight = _productPackageUnit.Value?.Gweight;
                Volume = _productPackageUnit.Value?.Volume;
                // The product id is passed along with the package, so this setter also needs a
                // non-null Product.
                _compensationDraft.CompensationTemporaryRepository.UpdateCompensationItemChangeUnit(
                    _compensationDraft.TemporaryCompensationInternalId, CompensatedItemInternalId,
                    Product.ProductInternalId, value);
                _compensationDraft.CompensationPricingRepository.RecalculateCompensatedItem(this);
                _compensationDraft.CompensationTemporaryRepository.SetTotalsCompensation(_compensationDraft);
                _compensationDraft.ValidationRepository.ClearCompensatedItemCustomAndBatchValidationResults(
                    CompensatedItemInternalId);
            }
        }

        /// <summary>
        /// Read-only; resolved on first access from the ReasonType column in the CompensatedRowType
        /// codelist, or null when that column is null.
        /// </summary>
        public CodelistItem Reason => _reason.Value;

        /// <summary>
        /// Changing the budget only persists it and clears validation results; it triggers no
        /// repricing or totals update.
        /// </summary>
        public Budget Budget
        {
            get
            {
                return _budget.Value;
            }

            set
            {
                _budget = new Lazy<Budget>(() => value);
                _compensationDraft.CompensationTemporaryRepository.UpdateCompensationItemBudget(
                    _compensationDraft.TemporaryCompensationInternalId, CompensatedItemInternalId, value);
                _compensationDraft.ValidationRepository.ClearCompensatedItemCustomAndBatchValidationResults(
                    CompensatedItemInternalId);
            }
        }

        /// <summary>
        /// Loaded once on first access from the draft's temporary id and this item's id.
        /// </summary>
        public EditableCompensationItemBatchCollection Batches => _editableCompensationItemBatchCollection.Value;

        /// <summary>
        /// Stored and persisted as given; the row value was trimmed on load, but assigned values
        /// are not trimmed here.
        /// </summary>
        public string PhotoName
        {
            get
            {
                return _photoName;
            }

            set
            {
                _photoName = value;
                _compensationDraft.CompensationTemporaryRepository.UpdateCompensationItemPhoto(
                    _compensationDraft.TemporaryCompensationInternalId, CompensatedItemInternalId, value);
                _compensationDraft.ValidationRepository.ClearCompensatedItemCustomAndBatchValidationResults(
                    CompensatedItemInternalId);
            }
        }

        /// <summary>
        /// Each list is filtered by the draft's sales team and created at most once per item
        /// instance.
        /// </summary>
        public CodelistItemCollection Codelist1PossibleValues => _codelist1Collection.Value;

        public CodelistItemCollection Codelist2PossibleValues => _codelist2Collection.Value;

        public CodelistItemCollection Codelist3PossibleValues => _codelist3Collection.Value;

        public CodelistItemCollection Codelist4PossibleValues => _codelist4Collection.Value;

        public CodelistItemCollection Codelist5PossibleValues => _codelist5Collection.Value;

        public CodelistItemCollection Codelist6PossibleValues => _codelist6Collection.Value;

        /// <summary>
        /// Static labels looked up through CustomLabelLoader on every read; nothing is cached in
        /// this class.
        /// </summary>
        public static string Codelist1Label => CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCodelist1);

        public static string Codelist2Label => CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCodelist2);

        public static string Codelist3Label => CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCodelist3);

        public static string Codelist4Label => CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCodelist4);

        public static string Codelist5Label => CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCodelist5);

        public static string Codelist6Label => CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCodelist6);

        public static string TextFieldLabel => CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCustomText);

        public static string IntegerFieldLabel => CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCustomInteger);

        public static string DecimalFieldLabel => CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCustomDecimal);

        /// <summary>
        /// Codelist1Value through Codelist6Value share one pattern: wrap the new item in a Lazy,
        /// persist it with the slot-specific update method, then clear validation results. Only the
        /// slot number differs.
        /// </summary>
        public CodelistItem Codelist1Value
        {
            get
            {
                return _codelist1Value.Value;
            }

            set
            {
                _codelist1Value = new Lazy<CodelistItem>(() => value);
                _compensationDraft.CompensationTemporaryRepository.UpdateCompensationItemCodelist1(
                    _compensationDraft.TemporaryCompensationInternalId, CompensatedItemInternalId, value);
                _compensationDraft.ValidationRepository.ClearCompensatedItemCustomAndBatchValidationResults(
                    CompensatedItemInternalId);
            }
        }

        public CodelistItem Codelist2Value
        {
            get
            {
                return _codelist2Value.Value;
            }

            set
            {
                _codelist2Value = new Lazy<CodelistItem>(() => value);
                _compensationDraft.CompensationTemporaryRepository.UpdateCompensationItemCodelist2(
                    _compensationDraft.TemporaryCompensationInternalId, CompensatedItemInternalId, value);
                _compensationDraft.ValidationRepository.ClearCompensatedItemCustomAndBatchValidationResults(
                    CompensatedItemInternalId);
            }
        }

        public CodelistItem Codelist3Value
        {
            get
            {
                return _codelist3Value.Value;
            }

            set
            {
                _codelist3Value = new Lazy<CodelistItem>(() => value);
                _compensationDraft.CompensationTemporaryRepository.UpdateCompensationItemCodelist3(
                    _compensationDraft.TemporaryCompensationInternalId, CompensatedItemInternalId, value);
                _compensationDraft.ValidationRepository.ClearCompensatedItemCustomAndBatchValidationResults(
                    CompensatedItemInternalId);
            }
        }

        public CodelistItem Codelist4Value
        {
            get
            {
                return _codelist4Value.Value;
            }

            set
            {
                _codelist4Value = new Lazy<CodelistItem>(() => value);
                _compensationDraft.CompensationTemporaryRepository.UpdateCompensationItemCodelist4(
                    _compensationDraft.TemporaryCompensationInternalId, CompensatedItemInternalId, value);
                _compensationDraft.ValidationRepository.ClearCompensatedItemCustomAndBatchValidationResults(
                    CompensatedItemInternalId);
            }
        }

        public CodelistItem Codelist5Value
        {
            get
            {
                return _codelist5Value.Value;
            }

            set
            {
                _codelist5Value = new Lazy<CodelistItem>(() => value);
                _compensationDraft.CompensationTemporaryRepository.UpdateCompensationItemCodelist5(
                    _compensationDraft.TemporaryCompensationInternalId, CompensatedItemInternalId, value);
                _compensationDraft.ValidationRepository.ClearCompensatedItemCustomAndBatchValidationResults(
                    CompensatedItemInternalId);
            }
        }

        public CodelistItem Codelist6Value
        {
            get
            {
                return _codelist6Value.Value;
            }

            set
            {
                _codelist6Value = new Lazy<CodelistItem>(() => value);
                _compensationDraft.CompensationTemporaryRepository.UpdateCompensationItemCodelist6(
                    _compensationDraft.TemporaryCompensationInternalId, CompensatedItemInternalId, value);
                _compensationDraft.ValidationRepository.ClearCompensatedItemCustomAndBatchValidationResults(
                    CompensatedItemInternalId);
            }
        }

        /// <summary>
        /// TextField, IntegerField and DecimalField all call UpdateCompensationItemReserveds; the
        /// overload is chosen at compile time by the argument type, which is string, int? or
        /// decimal? respectively.
        /// </summary>
        public string TextField
        {
            get
            {
                return _stringField;
            }

            set
            {
                _stringField = value;
                _compensationDraft.CompensationTemporaryRepository.UpdateCompensationItemReserveds(
                    _compensationDraft.TemporaryCompensationInternalId, CompensatedItemInternalId, value);
                _compensationDraft.ValidationRepository.ClearCompensatedItemCustomAndBatchValidationResults(
                    CompensatedItemInternalId);
            }
        }

        public int? IntegerField
        {
            get
            {
                return _integerField;
            }

            set
            {
                _integerField = value;
                _compensationDraft.CompensationTemporaryRepository.UpdateCompensationItemReserveds(
                    _compensationDraft.TemporaryCompensationInternalId, CompensatedItemInternalId, value);
                _compensationDraft.ValidationRepository.ClearCompensatedItemCustomAndBatchValidationResults(
                    CompensatedItemInternalId);
            }
        }

        public decimal? DecimalField
        {
            get
            {
                return _decimalField;
            }

            set
            {
                _decimalField = value;
                _compensationDraft.CompensationTemporaryRepository.UpdateCompensationItemReserveds(
                    _compensationDraft.TemporaryCompensationInternalId, CompensatedItemInternalId, value);
                _compensationDraft.ValidationRepository.ClearCompensatedItemCustomAndBatchValidationResults(
                    CompensatedItemInternalId);
            }
        }

        /// <summary>
        /// Persists the cached _note, which holds the same value just assigned, so the stored and
        /// cached notes stay equal.
        /// </summary>
        public string Note
        {
            get
            {
                return _note;
            }

            set
            {
                _note = value;
                _compensationDraft.CompensationTemporaryRepository.UpdateCompensationItemNote(
                    _compensationDraft.TemporaryCompensationInternalId, CompensatedItemInternalId, _note);
                _compensationDraft.ValidationRepository.ClearCompensatedItemCustomAndBatchValidationResults(
                    CompensatedItemInternalId);
            }
        }

        /// <summary>
        /// A new Product is built on first access from ProductId; it is null when the row had no
        /// product id.
        /// </summary>
        public Product Product => _product.Value;

        /// <summary>
        /// Loaded from OrdrTotalValueWithoutVAT, with 0 when that column is null.
        /// </summary>
        public decimal ValueWithoutVAT { get; internal set; }

        public decimal? VAT { get; internal set; }

        /// <summary>
        /// The rate properties have private setters and are only assigned while loading the row,
        /// whereas the VAT amounts can be assigned by other code in this assembly.
        /// </summary>
        public decimal? VATRate { get; private set; }

        public decimal? VAT2 { get; internal set; }

        public decimal? VAT2Rate { get; private set; }

        public decimal? VAT3 { get; internal set; }

        public decimal? VAT3Rate { get; private set; }

        /// <summary>
        /// Loaded from the row and replaced whenever Unit is set.
        /// </summary>
        internal decimal? Weight { get; private set; }

        internal decimal? Volume { get; private set; }

        /// <summary>
        /// Missing VAT parts count as zero, e.g. 100 without VAT, VAT 21, VAT2 and VAT3 null gives
        /// 100 + 21 + 0 + 0 = 121.
        /// </summary>
        internal decimal Value => ValueWithoutVAT + VAT.GetValueOrDefault() + VAT2.GetValueOrDefault() + VAT3.GetValueOrDefault();

        /// <summary>
        /// Validation runs against the current product id and quantity; Product must be non-null
        /// here.
        /// </summary>
        public CompensatedItemValidation Validate() =>
            _compensationDraft.ValidationRepository.GetCompensatedItemValidation(
                CompensatedItemInternalId, Product.ProductInternalId, Quantity);

        internal string GetActualDiscountDesc()
            => _compensationDraft.CompensationPricingRepository.GetDiscountDesc(this);

        /// <summary>
        /// Assigns _basePrice directly instead of going through the BasePrice setter, so this call
        /// does no persistence, repricing or validation clearing of its own.
        /// </summary>
        internal void InitializationItem()
        {
            _basePrice = _compensationDraft.CompensationPricingRepository.InitializationItem(CompensatedItemInternalId);
        }

        /// <summary>
        /// Non-nullable targets use GetValueOrDefault, so a null quantity, price or total loads as
        /// 0. Nullable ones keep null, and strings are trimmed.
        /// </summary>
        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            CompensatedItemInternalId = dataReaderRow.GetIntValue("CompensationItemInternalId").GetValueOrDefault();
            ValueWithoutVAT = dataReaderRow.GetDecimalValue("OrdrTotalValueWithoutVAT").GetValueOrDefault();
            VATRate = dataReaderRow.GetDecimalValue("OrdrTaxP");
            VAT = dataReaderRow.GetDecimalValue("OrdrTaxS");
            VAT2Rate = dataReaderRow.GetDecimalValue("VAT2Rate");
            VAT2 = dataReaderRow.GetDecimalValue("VAT2");
            VAT3Rate = dataReaderRow.GetDecimalValue("VAT3Rate");
            VAT3 = dataReaderRow.GetDecimalValue("VAT3");
            Weight = dataReaderRow.GetDecimalValue("OrdrWeight");
            Volume = dataReaderRow.GetDecimalValue("OrdrVolume");
            _photoName = dataReaderRow.GetStringValue("PhotoName", trim: true);
            _basePrice = dataReaderRow.GetDecimalValue("BasePrice").GetValueOrDefault();
            _quantity = dataReaderRow.GetDecimalValue("OrdrQuantity").GetValueOrDefault();
            _stringField = dataReaderRow.GetStringValue("TextField", trim: true);
            _integerField = dataReaderRow.GetIntValue("IntegerField");
            _decimalField = dataReaderRow.GetDecimalValue("DecimalField");
            _note = dataReaderRow.GetStringValue("OrdrNote", trim: true);
            // Codelist ids are copied into locals so each Lazy closure keeps its own value after
            // the reader row is disposed.
            int? codelist1 = dataReaderRow.GetIntValue("Codelist1");
            int? codelist2 = dataReaderRow.GetIntValue("Codelist2");
            int? codelist3 = dataReaderRow.GetIntValue("Codelist3");
            int? codelist4 = dataReaderRow.GetIntValue("Codelist4");
            int? codelist5 = dataReaderRow.GetIntValue("Codelist5");
            int? codelist6 = dataReaderRow.GetIntValue("Codelist6");
            // A null id yields a null item without any lookup; otherwise the item is fetched from
            // the codelist for its slot when first read.
            _codelist1Value = new Lazy<CodelistItem>(
                () => codelist1 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensationItemCodelist1, codelist1.Value));
            _codelist2Value = new Lazy<CodelistItem>(
                () => codelist2 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensationItemCodelist2, codelist2.Value));
            _codelist3Value = new Lazy<CodelistItem>(
                () => codelist3 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensationItemCodelist3, codelist3.Value));
            _codelist4Value = new Lazy<CodelistItem>(
                () => codelist4 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensationItemCodelist4, codelist4.Value));
            _codelist5Value = new Lazy<CodelistItem>(
                () => codelist5 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensationItemCodelist5, codelist5.Value));
            _codelist6Value = new Lazy<CodelistItem>(
                () => codelist6 == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensationItemCodelist6, codelist6.Value));
            // The unit lookup goes through _product.Value, so reading Unit also loads the Product,
            // and a unit id needs a product id alongside it. Assigning _product below is fine,
            // since the closure reads the field only when evaluated.
            string productUnitId = dataReaderRow.GetStringValue("ProductUnit", trim: true);
            _productPackageUnit = new Lazy<ProductPackage>(
                () => productUnitId == null ? null : _product.Value.GetPackage(productUnitId));

            int? productId = dataReaderRow.GetIntValue("ProductId");
            _product = new Lazy<Product>(
                () => productId == null ? null : new Product(productId.Value));

            int? rowTypeId = dataReaderRow.GetIntValue("ReasonType");
            _reason = new Lazy<CodelistItem>(() =>
                rowTypeId == null ? null : CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensatedRowType, rowTypeId.Value));

            int? budgetId = dataReaderRow.GetIntValue("BudgetInternalId");
            int? budgetTerritoryId = dataReaderRow.GetIntValue("BudgetTerritoryInternalId");

            // A budget exists only when both its id and its territory id are present; if either is
            // null, Budget returns null.
            if (budgetId != null && budgetTerritoryId != null)
            { 
                _budget = new Lazy<Budget>(() => new Budget(budgetId.Value, budgetTerritoryId.Value));
            }
            else
            {
                _budget = new Lazy<Budget>(() => null);
            }
        }
    }
}
