/*
 * Represents one compensation line item that can be edited while its draft is open, loaded as a
 * single row of TemporaryCompensationItem keyed by the draft's temporary id and the item id. The
 * constructor copies scalar columns into fields and wraps each lookup (product, unit, reason,
 * budget, codelist values) in a Lazy, so those objects load only on first access. Every setter
 * writes the new value to the temporary table through the owning CompensationDraft's repositories
 * at once and then clears the item's custom and batch validation results. Quantity and Unit also
 * re-price the item, update the warehouse unload item and recompute the draft totals, in that
 * order.
 */
using System;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Documents.Compensations
{
    /// <summary>
    /// Tato třída reprezentuje jednu editovatelnou položku kompenzace. 
    /// Je to dočasná položka, kterou zákazník může upravit před uložením dokladu. 
    /// </summary>
    public class EditableCompensationItem
    {
        private const string CompensationItemStatement = @"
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
				 	 	 TemporaryCompensationItem.Note as OrdrNote
         from TemporaryCompensationItem
         where TemporaryCompensationItem.CompensationInternalId = @ordTid
           and TemporaryCompensationItem.CompensationItemInternalId = @ordrId";

        /// <summary>
        /// Quantity changes only through its setter, which persists and re-prices. The base price
        /// is read from the row or replaced by InitializationItem, and has no public setter.
        /// </summary>
        private decimal _quantity;
        private decimal _basePrice;
        /// <summary>
        /// These lookups are deferred. Setters replace the whole Lazy with one wrapping the
        /// assigned value, so a later get returns that object without another query.
        /// </summary>
        private Lazy<Product> _product;
        private Lazy<ProductPackage> _productPackageUnit;
        private Lazy<CodelistItem> _reason;
        private Lazy<Budget> _budget;
        /// <summary>
        /// Created once in the constructor and never replaced, so the batch collection and codelist
        /// option lists are each built at most once per item.
        /// </summary>
        private readonly Lazy<EditableCompensationItemBatchCollection> _editableCompensationItemBatchCollection;
        /// <summary>
        /// The owning draft supplies the temporary compensation id used in every write, the
        /// repositories that persist, price and validate, and the sales team that filters codelist
        /// options.
        /// </summary>
        private readonly CompensationDraft _compensationDraft;
        private readonly Lazy<CodelistItemCollection> _codelist1Collection;
        private readonly Lazy<CodelistItemCollection> _codelist2Collection;
        private readonly Lazy<CodelistItemCollection> _codelist3Collection;
        private readonly Lazy<CodelistItemCollection> _codelist4Collection;
        private readonly Lazy<CodelistItemCollection> _codelist5Collection;
        private readonly Lazy<CodelistItemCollection> _codelist6Collection;
        private Lazy<CodelistItem> _codelist1Value;
        private Lazy<CodelistItem> _codelist2Value;
        private Lazy<CodelistItem> _codelist3Value;
        private Lazy<CodelistItem> _codelist4Value;
        private Lazy<CodelistItem> _codelist5Value;
        private Lazy<CodelistItem> _codelist6Value;
        /// <summary>
        /// Backing fields for the reserved text, integer and decimal columns and the note. Each can
        /// be null when the column is null.
        /// </summary>
        private string _stringField;
        private int? _integerField;
        private decimal? _decimalField;
        private string _note;

        /// <summary>
        /// Loads the item from the temporary table or throws RecordNotFoundException when no row
        /// matches the draft and item id.
        /// </summary>
        internal EditableCompensationItem(CompensationDraft compensationDraft, int compensationItemInternalId)
        {
            var database = DatabaseContext.Current.Database;

            // This must be set before the query runs, because the query parameter reads
            // TemporaryCompensationInternalId from it.
            _compensationDraft = compensationDraft;

            using (var reader = database.ExecuteQueryTopOne(CompensationItemStatement, true,
                new DbStringParameter("ordTid", _compensationDraft.TemporaryCompensationInternalId),
                new DbIntParameter("ordrId", compensationItemInternalId)))
            {
                // A null reader means no row matched, so no field is filled.
                if (reader == null)
                {
                    throw new RecordNotFoundException();
                }

                // Fields are filled while the reader is still open inside the using block. The
                // lookups in FillFieldsFromDataReader capture plain local values, so they stay
                // usable after the reader is disposed.
                FillFieldsFromDataReader(reader);
            }

            // These factories capture the constructor arguments. SalesTeam is read from the draft
            // only when a collection is first accessed, not at construction.
            _editableCompensationItemBatchCollection = new Lazy<EditableCompensationItemBatchCollection>(() => new EditableCompensationItemBatchCollection(compensationDraft, compensationItemInternalId));
            _codelist1Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.CompensationItemCodelist1, compensationDraft.SalesTeam));
            _codelist2Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.CompensationItemCodelist2, compensationDraft.SalesTeam));
            _codelist3Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.CompensationItemCodelist3, compensationDraft.SalesTeam));
            _codelist4Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.CompensationItemCodelist4, compensationDraft.SalesTeam));
            _codelist5Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.CompensationItemCodelist5, compensationDraft.SalesTeam));
            _codelist6Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.CompensationItemCodelist6, compensationDraft.SalesTeam));
        }

        /// <summary>
        /// Filled from the row; a missing id becomes 0 through GetValueOrDefault.
        /// </summary>
        public int CompensationItemInternalId { get; internal set; }

        public decimal Quantity
        {
            get { return _quantity; }
            // Assigning the current value returns without touching the database. Any real change
            // runs the full chain: persist quantity, re-price this item, update the warehouse
            // unload item, clear validation, then recompute draft totals last so they follow the
            // re-priced item.
            set
            {
                if (_quantity != value)
                {
                    _quantity = value;

                    _compensationDraft.CompensationTemporaryRepository.UpdateCompensationItemChangeQty(_compensationDraft.TemporaryCompensationInternalId, CompensationItemInternalId, _quantity);
                    _compensationDraft.CompensationPricingRepository.RecalculateCompensationItem(this);
                    _compensationDraft.CompensationWarehouseRepository.SetEditableUnloadItem(this);
                    _compensationDraft.ValidationRepository.ClearCompensationItemCustomAndBatchValidationResults(CompensationItemInternalId);
                    _compensationDraft.CompensationTemporaryRepository.SetTotalsCompensation(_compensationDraft);
                }
            }
        }

        public decimal BasePrice
        {
            get
            {
                return _basePrice;
            }
        }

        /// <summary>
        /// Unlike Quantity, this setter has no equality check, so assigning the same package still
        /// rewrites the row and re-prices.
        /// </summary>
        [MandatoryField]
        public ProductPackage Unit
        {
            get { return _productPackageUnit.Value; }
            // Product must be non-null here, because its ProductInternalId is passed along with
            // the new unit.
            set
            {
                _productPackageUnit = new Lazy<ProductPackage>(() => value);
                // Weight and Volume follow the package's Gweight and Volume. A null package sets
                // both to null.
                Weight = _productPackageUnit.Value?.Gweight;
                Volume = _productPackageUnit.Value?.Volume;
                _compensationDraft.CompensationTemporaryRepository.UpdateCompensationItemChangeUnit(_compensationDraft.TemporaryCompensationInternalId, CompensationItemInternalId, Product.ProductInternalId, value);
                _compensationDraft.CompensationPricingRepository.RecalculateCompensationItem(this);
                _compensationDraft.CompensationWarehouseRepository.SetEditableUnloadItem(this);
                _compensationDraft.ValidationRepository.ClearCompensationItemCustomAndBatchValidationResults(CompensationItemInternalId);
                _compensationDraft.CompensationTemporaryRepository.SetTotalsCompensation(_compensationDraft);
            }
        }

        /// <summary>
        /// Read-only; resolved on first access from the CompensationRowType codelist using the
        /// row's ReasonType id, or null when that id is null.
        /// </summary>
        public CodelistItem Reason
        {
            get { return _reason.Value; }
        }

        public Budget Budget
        {
            get { return _budget.Value; }
            // Changing the budget persists it and clears validation but does not re-price the item
            // or recompute totals.
            set
            {
                _budget = new Lazy<Budget>(() => value);
                _compensationDraft.CompensationTemporaryRepository.UpdateCompensationItemBudget(_compensationDraft.TemporaryCompensationInternalId, CompensationItemInternalId, value);
                _compensationDraft.ValidationRepository.ClearCompensationItemCustomAndBatchValidationResults(CompensationItemInternalId);
            }
        }

        /// <summary>
        /// The batch collection is built on first access for this draft and item id.
        /// </summary>
        public EditableCompensationItemBatchCollection Batches
        {
            get { return _editableCompensationItemBatchCollection.Value; }
        }

        /// <summary>
        /// The allowed values for each of the six item codelists are filtered by the draft's sales
        /// team and loaded once, on first access.
        /// </summary>
        public CodelistItemCollection Codelist1PossibleValues
        {
            get { return _codelist1Collection.Value; }
        }
        public CodelistItemCollection Codelist2PossibleValues
        {
            get { return _codelist2Collection.Value; }
        }
        public CodelistItemCollection Codelist3PossibleValues
        {
            get { return _codelist3Collection.Value; }
        }
        public CodelistItemCollection Codelist4PossibleValues
        {
            get { return _codelist4Collection.Value; }
        }
        public CodelistItemCollection Codelist5PossibleValues
        {
            get { return _codelist5Collection.Value; }
        }
        public CodelistItemCollection Codelist6PossibleValues
        {
            get { return _codelist6Collection.Value; }
        }
        /// <summary>
        /// The labels are static and do not depend on any item; each get asks CustomLabelLoader
        /// again for the configured caption.
        /// </summary>
        public static string Codelist1Label
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCodelist1);
            }
        }
        public static string Codelist2Label
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCodelist2);
            }
        }
        public static string Codelist3Label
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCodelist3);
            }
        }
        public static string Codelist4Label
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCodelist4);
            }
        }
        public static string Codelist5Label
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCodelist5);
            }
        }
        public static string Codelist6Label
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCodelist6);
            }
        }
        public static string TextFieldLabel
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCustomText);
            }
        }

        public static string IntegerFieldLabel
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCustomInteger);
            }
        }

        public static string DecimalFieldLabel
        {
            get
            {
                return CustomLabelLoader.GetLabel(CustomLabel.CompensationItemCustomDecimal);
            }
        }
        /// <summary>
        /// All six codelist setters follow the same pattern: replace the deferred value, persist it
        /// through the matching UpdateCompensationItemCodelistN call, then clear validation. A null
        /// value is passed on to the repository as given.
        /// </summary>
        public CodelistItem Codelist1Value
        {
            get { return _codelist1Value.Value; }
            set
            {
                _codelist1Value = new Lazy<CodelistItem>(() => value);
                _compensationDraft.CompensationTemporaryRepository.UpdateCompensationItemCodelist1(_compensationDraft.TemporaryCompensationInternalId, CompensationItemInternalId, value);
                _compensationDraft.ValidationRepository.ClearCompensationItemCustomAndBatchValidationResults(CompensationItemInternalId);
            }
        }
        public CodelistItem Codelist2Value
        {
            get { return _codelist2Value.Value; }
            set
            {
                _codelist2Value = new Lazy<CodelistItem>(() => value);
                _compensationDraft.CompensationTemporaryRepository.UpdateCompensationItemCodelist2(_compensationDraft.TemporaryCompensationInternalId, CompensationItemInternalId, value);
                _compensationDraft.ValidationRepository.ClearCompensationItemCustomAndBatchValidationResults(CompensationItemInternalId);
            }
        }
        public CodelistItem Codelist3Value
        {
            get { return _codelist3Value.Value; }
            set
            {
                _codelist3Value = new Lazy<CodelistItem>(() => value);
                _compensationDraft.CompensationTemporaryRepository.UpdateCompensationItemCodelist3(_compensationDraft.TemporaryCompensationInternalId, CompensationItemInternalId, value);
                _compensationDraft.ValidationRepository.ClearCompensationItemCustomAndBatchValidationResults(CompensationItemInternalId);
            }
        }
        public CodelistItem Codelist4Value
        {
            get { return _codelist4Value.Value; }
            set
            {
                _codelist4Value = new Lazy<CodelistItem>(() => value);
                _compensationDraft.CompensationTemporaryRepository.UpdateCompensationItemCodelist4(_compensationDraft.TemporaryCompensationInternalId, CompensationItemInternalId, value);
                _compensationDraft.ValidationRepository.ClearCompensationItemCustomAndBatchValidationResults(CompensationItemInternalId);
            }
        }
        public CodelistItem Codelist5Value
        {
            get { return _codelist5Value.Value; }
            set
            {
                _codelist5Value = new Lazy<CodelistItem>(() => value);
                _compensationDraft.CompensationTemporaryRepository.UpdateCompensationItemCodelist5(_compensationDraft.TemporaryCompensationInternalId, CompensationItemInternalId, value);
                _compensationDraft.ValidationRepository.ClearCompensationItemCustomAndBatchValidationResults(CompensationItemInternalId);
            }
        }
        public CodelistItem Codelist6Value
        {
            get { return _codelist6Value.Value; }
            set
            {
                _codelist6Value = new Lazy<CodelistItem>(() => value);
                _compensationDraft.CompensationTemporaryRepository.UpdateCompensationItemCodelist6(_compensationDraft.TemporaryCompensationInternalId, CompensationItemInternalId, value);
                _compensationDraft.ValidationRepository.ClearCompensationItemCustomAndBatchValidationResults(CompensationItemInternalId);
            }
        }
        /// <summary>
        /// The three reserved-field setters call UpdateCompensationItemReserveds with a string,
        /// int? or decimal? argument, so C# overload resolution picks the method by argument type.
        /// None of them re-price.
        /// </summary>
        public string TextField
        {
            get { return _stringField; }
            set
            {
                _stringField = value;
                _compensationDraft.CompensationTemporaryRepository.UpdateCompensationItemReserveds(_compensationDraft.TemporaryCompensationInternalId, CompensationItemInternalId, value);
                _compensationDraft.ValidationRepository.ClearCompensationItemCustomAndBatchValidationResults(CompensationItemInternalId);
            }
        }
        /// <summary>
        /// The value is stored in the field before the repository call, so the getter returns the
        /// new value even if persisting fails.
        /// </summary>
        public int? IntegerField
        {
            get { return _integerField; }
            set
            {
                _integerField = value;
                _compensationDraft.CompensationTemporaryRepository.UpdateCompensationItemReserveds(_compensationDraft.TemporaryCompensationInternalId, CompensationItemInternalId, value);
                _compensationDraft.ValidationRepository.ClearCompensationItemCustomAndBatchValidationResults(CompensationItemInternalId);
            }
        }
        public decimal? DecimalField
        {
            get { return _decimalField; }
            set
            {
                _decimalField = value;
                _compensationDraft.CompensationTemporaryRepository.UpdateCompensationItemReserveds(_compensationDraft.TemporaryCompensationInternalId, CompensationItemInternalId, value);
                _compensationDraft.ValidationRepository.ClearCompensationItemCustomAndBatchValidationResults(CompensationItemInternalId);
            }
        }

        /// <summary>
        /// Saves the note to the temporary row and clears validation; pricing and totals are left
        /// unchanged.
        /// </summary>
        public string Note
        {
            get { return _note; }
            set
            {
                _note = value;

                _compensationDraft.CompensationTemporaryRepository.UpdateCompensationItemNote(_compensationDraft.TemporaryCompensationInternalId, CompensationItemInternalId, _note);
                _compensationDraft.ValidationRepository.ClearCompensationItemCustomAndBatchValidationResults(CompensationItemInternalId);
            }
        }

        /// <summary>
        /// Resolved on first access as a new Product from the row's ProductId, or null when that
        /// column is null.
        /// </summary>
        public Product Product
        {
            get
            {
                return _product.Value;
            }
        }

        /// <summary>
        /// The amounts have internal setters so other business-layer code can update them. The VAT
        /// rates have private setters and are set only from the row.
        /// </summary>
        public decimal ValueWithoutVAT { get; internal set; }
        public decimal? VAT { get; internal set; }
        public decimal? VATRate { get; private set; }
        public decimal? VAT2 { get; internal set; }
        public decimal? VAT2Rate { get; private set; }
        public decimal? VAT3 { get; internal set; }
        public decimal? VAT3Rate { get; private set; }

        /// <summary>
        /// Set from the row or by the Unit setter whenever a new package is assigned.
        /// </summary>
        internal decimal? Weight { get; private set; }
        internal decimal? Volume { get; private set; }

        /// <summary>
        /// Missing VAT amounts count as zero. For example, ValueWithoutVAT 100, VAT 21, VAT2 null
        /// and VAT3 5 give 100 + 21 + 0 + 5 = 126.
        /// </summary>
        internal decimal Value
        {
            get { return ValueWithoutVAT + (VAT ?? decimal.Zero) + (VAT2 ?? decimal.Zero) + (VAT3 ?? decimal.Zero); }
        }

        /// <summary>
        /// The repository gets the item id, product id and current quantity, so Product must be
        /// resolvable before validating.
        /// </summary>
        public CompensationItemValidation Validate()
        {
            return _compensationDraft.ValidationRepository.GetCompensationItemValidation(CompensationItemInternalId, Product.ProductInternalId, Quantity);
        }

        /// <summary>
        /// Replaces the base price with the value returned by the pricing repository for this item
        /// id, overwriting the one read from the row.
        /// </summary>
        internal void InitializationItem()
        {
            _basePrice = _compensationDraft.CompensationPricingRepository.InitializationItem(CompensationItemInternalId);
        }
        
        /// <summary>
        /// GetValueOrDefault turns a null id, total, base price or quantity into 0. The nullable
        /// fields keep null when the column is null.
        /// </summary>
        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            CompensationItemInternalId = dataReaderRow.GetIntValue("CompensationItemInternalId").GetValueOrDefault();
            ValueWithoutVAT = dataReaderRow.GetDecimalValue("OrdrTotalValueWithoutVAT").GetValueOrDefault();
            VATRate = dataReaderRow.GetDecimalValue("OrdrTaxP");
            VAT = dataReaderRow.GetDecimalValue("OrdrTaxS");
            VAT2Rate = dataReaderRow.GetDecimalValue("VAT2Rate");
            VAT2 = dataReaderRow.GetDecimalValue("VAT2");
            VAT3Rate = dataReaderRow.GetDecimalValue("VAT3Rate");
            VAT3 = dataReaderRow.GetDecimalValue("VAT3");
            Weight = dataReaderRow.GetDecimalValue("OrdrWeight");
            Volume = dataReaderRow.GetDecimalValue("OrdrVolume");
            _basePrice = dataReaderRow.GetDecimalValue("BasePrice").GetValueOrDefault();
            _quantity = dataReaderRow.GetDecimalValue("OrdrQuantity").GetValueOrDefault();
            _stringField = dataReaderRow.GetStringValue("TextField");
            _integerField = dataReaderRow.GetIntValue("IntegerField");
            _decimalField = dataReaderRow.GetDecimalValue("DecimalField");
            _note = dataReaderRow.GetStringValue("OrdrNote");

            // The ids are copied into locals so each Lazy captures a value rather than the reader.
            // A null id yields a null codelist value instead of a lookup.
            var codelist1 = dataReaderRow.GetIntValue("Codelist1");
            var codelist2 = dataReaderRow.GetIntValue("Codelist2");
            var codelist3 = dataReaderRow.GetIntValue("Codelist3");
            var codelist4 = dataReaderRow.GetIntValue("Codelist4");
            var codelist5 = dataReaderRow.GetIntValue("Codelist5");
            var codelist6 = dataReaderRow.GetIntValue("Codelist6");
            _codelist1Value = new Lazy<CodelistItem>(() => codelist1 != null ? CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensationItemCodelist1, codelist1.Value) : null);
            _codelist2Value = new Lazy<CodelistItem>(() => codelist2 != null ? CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensationItemCodelist2, codelist2.Value) : null);
            _codelist3Value = new Lazy<CodelistItem>(() => codelist3 != null ? CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensationItemCodelist3, codelist3.Value) : null);
            _codelist4Value = new Lazy<CodelistItem>(() => codelist4 != null ? CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensationItemCodelist4, codelist4.Value) : null);
            _codelist5Value = new Lazy<CodelistItem>(() => codelist5 != null ? CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensationItemCodelist5, codelist5.Value) : null);
            _codelist6Value = new Lazy<CodelistItem>(() => codelist6 != null ? CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensationItemCodelist6, codelist6.Value) : null);

            var productUnitId = dataReaderRow.GetStringValue("ProductUnit");
            // This lambda reads _product, which is assigned only a few lines below. That works
            // because the Lazy runs on first access, after both fields exist. The product loads
            // first, then the package is looked up on it by unit id.
            _productPackageUnit = new Lazy<ProductPackage>(() => productUnitId != null ? _product.Value.GetPackage(productUnitId) : null);

            var productId = dataReaderRow.GetIntValue("ProductId");
            _product = new Lazy<Product>(() => productId != null ? new Product(productId.Value) : null);

            var rowTypeId = dataReaderRow.GetIntValue("ReasonType");
            // The reason id is resolved against the CompensationRowType codelist, not against the
            // item codelists above.
            _reason = new Lazy<CodelistItem>(() => rowTypeId != null ? CodelistItemCollection.GetCodelistItem(CodelistItemId.CompensationRowType, rowTypeId.Value) : null);

            var budgetId = dataReaderRow.GetIntValue("BudgetInternalId");
            var budgetTerritoryId = dataReaderRow.GetIntValue("BudgetTerritoryInternalId");
            // A budget needs both the budget id and the territory id. If either is null, Budget
            // returns null rather than a partial object.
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
