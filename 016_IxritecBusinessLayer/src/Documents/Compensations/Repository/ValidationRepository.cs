/*
 * Validates a compensation draft and its lines, and returns result objects that list each failed
 * check with a severity. GetCompensationValidation runs the fixed header checks, the budget check,
 * an optional signature check and the configured custom SQL checks. It then walks the non-empty
 * compensation and compensated lines in TemporaryCompensationItem and folds each line's outcome
 * into one aggregate result per line type. The per-line checks in GetCompensationItemValidation
 * and GetCompensatedItemValidation cache their batch and configured results by line id until a
 * Clear method drops them. Configuration parameter lists are read from the draft's configuration
 * repository on first use and reused for the life of the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.PrimaryKeys;
using Ixritec.BusinessLayer.Warehouses;

namespace Ixritec.BusinessLayer.Documents.Compensations.Repository
{
    /// <summary>
    /// One instance serves a single draft and keeps state between calls: the per-line cache and the
    /// lazily loaded configuration. Callers that edit a line, its batches or its quantity must
    /// clear that line's cached results before validating again.
    /// </summary>
    internal class ValidationRepository
    {
        private const string NotEmptyCompensationItemsStatement = @"
         select TemporaryCompensationItem.CompensationItemInternalId as CompensationItemInternalId,
                TemporaryCompensationItem.ProductInternalId as ProductInternalId,
                TemporaryCompensationItem.Quantity as Quantity 
           from TemporaryCompensationItem
          where TemporaryCompensationItem.CompensationInternalId = @compensationInternalId
            and TemporaryCompensationItem.CompensationItemType = @cmpIntType
            and TemporaryCompensationItem.Quantity > 0";

        /// <summary>
        /// Selects positive-quantity lines of either type that name both a budget and a budget
        /// territory. TotalValue adds the net value and three VAT values, and a null VAT counts as
        /// 0: net 100 with VAT 21 and two null VATs gives 121. Lines whose total is not positive
        /// are left out, so they never count toward budget spending.
        /// </summary>
        private const string NotEmptyCompensationItemsWithBudgetStatement = @"
         select TemporaryCompensationItem.CompensationItemInternalId as CompensationItemInternalId,
                TemporaryCompensationItem.ProductInternalId as ProductInternalId,
                TemporaryCompensationItem.Quantity as Quantity,
                TemporaryCompensationItem.BudgetInternalId as BudgetInternalId,
                TemporaryCompensationItem.BudgetTerritoryInternalId as BudgetTerritoryInternalId,
                (TemporaryCompensationItem.TotalValueWithoutVAT + coalesce(TemporaryCompensationItem.VATValue, 0) + coalesce(TemporaryCompensationItem.VAT2Value, 0) + coalesce(TemporaryCompensationItem.VAT3Value, 0)) as TotalValue  
           from TemporaryCompensationItem
          where TemporaryCompensationItem.CompensationInternalId = @compensationInternalId
            and TemporaryCompensationItem.BudgetInternalId is not null
            and TemporaryCompensationItem.BudgetTerritoryInternalId is not null
            and TemporaryCompensationItem.Quantity > 0
            and TotalValue > 0";

        /// <summary>
        /// Returns a row holding the product's default packaging unit only when the product has a
        /// default unit and the line's UoM differs from it. No row means the line already uses the
        /// default unit, or the product has none.
        /// </summary>
        private const string DefaultUomStatement = @"
         select Product.PRD_DefaultPackagingUnit as DefaultUom
           from TemporaryCompensationItem
left outer join Product
             on Product.PRD_ID = TemporaryCompensationItem.ProductInternalId
          where TemporaryCompensationItem.CompensationInternalId = @compensationInternalId
            and TemporaryCompensationItem.CompensationItemInternalId = @compensationItemInternalId
            and TemporaryCompensationItem.CompensationItemType = @compensationIntType
            and TemporaryCompensationItem.Quantity > 0
            and Product.PRD_DefaultPackagingUnit is not null
            and TemporaryCompensationItem.UoM <> Product.PRD_DefaultPackagingUnit";

        /// <summary>
        /// Finds the unit a compensated line should be taken in. AllPPU spans every packaging unit
        /// of the product, and a row survives only when the line's own unit has a larger PPU_Qty
        /// than that unit and the chosen name differs from the line's UoM. The name is the
        /// product's configured minimal unit when it exists in ProdPackU, otherwise the AllPPU
        /// unit. Sorting by PPU_Qty ascending with limit 1 keeps the smallest. Example: units PCS
        /// (1) and BOX (12), line in BOX, minimal PCS: 12 &gt; 1, so PCS is returned; a line in PCS
        /// yields no row.
        /// </summary>
        private const string MinimumUomStatement = @"
         select Coalesce(MinPPU.PPU_NAME, AllPPU.PPU_NAME) as MinimalUom
           from TemporaryCompensationItem
left outer join Product
             on Product.PRD_ID = TemporaryCompensationItem.ProductInternalId
left outer join ProdPackU as MinPPU
             on MinPPU.PRD_ID = Product.PRD_ID
            and MinPPU.PPU_NAME = Product.PRD_MinimalPackagingUnit
left outer join ProdPackU as MinTempPPU
             on MinTempPPU.PRD_ID = Product.PRD_ID
            and MinTempPPU.PPU_NAME = TemporaryCompensationItem.UoM
left outer join ProdPackU as AllPPU
             on AllPPU.PRD_ID = Product.PRD_ID
          where TemporaryCompensationItem.CompensationInternalId = @compensationInternalId
            and TemporaryCompensationItem.CompensationItemInternalId = @compensationItemInternalId
            and TemporaryCompensationItem.CompensationItemType = @compensationIntType
            and TemporaryCompensationItem.Quantity > 0
            and MinTempPPU.PPU_Qty > AllPPU.PPU_Qty
            and (Coalesce(MinPPU.PPU_NAME, AllPPU.PPU_NAME) <> TemporaryCompensationItem.UoM)
       order by AllPPU.PPU_QTY asc limit 1";

        /// <summary>
        /// The draft being validated. It supplies the temporary document id used in every query,
        /// the header values, the unload and the configuration repository.
        /// </summary>
        private readonly CompensationDraft _compensationDraft;

        /// <summary>
        /// Cache of batch and configured results per compensation line id. The warehouse check is
        /// not stored here and is recomputed on every call.
        /// </summary>
        private readonly Dictionary<int, CompensationItemValidation> _compensationItemCustomAndBatchValidationResults;
        /// <summary>
        /// Same cache for compensated lines. Both caches are keyed by CompensationItemInternalId
        /// from the same table, so one id can be cleared from both at once.
        /// </summary>
        private readonly Dictionary<int, CompensatedItemValidation> _compensatedItemCustomAndBatchValidationResults;

        /// <summary>
        /// Recreated at the start of each validation run. A CheckFields is therefore built at most
        /// once per run, and only if the mandatory-field check reads it; that check needs this
        /// field assigned first.
        /// </summary>
        private Lazy<CheckFields> _checkFields;

        /// <summary>
        /// This field and the three below are filled from configuration on first use through ?? and
        /// never reset here. Configuration changes made after the first load are not seen by this
        /// instance.
        /// </summary>
        private IEnumerable<CompensationValidationParameters> _compensationValidationsParameter;
        /// <summary>
        /// Null until first loaded; the code reads .Value only after the ?? assignment has run.
        /// </summary>
        private CompensationSignatureRequirementParameters? _compensationSignatureRequirementParameters;
        private IEnumerable<CompensationItemValidationParameters> _compensationItemValidationsParameter;
        private IEnumerable<CompensatedItemValidationParameters> _compensatedItemValidationsParameter;

        /// <summary>
        /// Starts with empty caches. No configuration is read until a validation needs it.
        /// </summary>
        internal ValidationRepository(CompensationDraft compensationDraft)
        {
            _compensationDraft = compensationDraft;
            _compensationItemCustomAndBatchValidationResults = new Dictionary<int, CompensationItemValidation>();
            _compensatedItemCustomAndBatchValidationResults = new Dictionary<int, CompensatedItemValidation>();
        }

        /// <summary>
        /// Drops every cached line result. The next per-line validation of each line then reruns
        /// the batch checks, the configured custom SQL and the unit checks.
        /// </summary>
        internal void ClearAllItemCustomAndBatchValidationResults()
        {
            _compensationItemCustomAndBatchValidationResults.Clear();
            _compensatedItemCustomAndBatchValidationResults.Clear();
        }

        /// <summary>
        /// Clears the id from both caches, so the caller does not need to know whether the line is
        /// a compensation or a compensated line.
        /// </summary>
        internal void ClearItemCustomAndBatchValidationResults(int itemInternalId)
        {
            ClearCompensationItemCustomAndBatchValidationResults(itemInternalId);
            ClearCompensatedItemCustomAndBatchValidationResults(itemInternalId);
        }

        /// <summary>
        /// Removing an id that is not cached changes nothing.
        /// </summary>
        internal void ClearCompensationItemCustomAndBatchValidationResults(int compensationItemInternalId)
        {
            if (_compensationItemCustomAndBatchValidationResults.ContainsKey(compensationItemInternalId))
                _compensationItemCustomAndBatchValidationResults.Remove(compensationItemInternalId);
        }

        internal void ClearCompensatedItemCustomAndBatchValidationResults(int compensatedItemInternalId)
        {
            if (_compensatedItemCustomAndBatchValidationResults.ContainsKey(compensatedItemInternalId))
                _compensatedItemCustomAndBatchValidationResults.Remove(compensatedItemInternalId);
        }

        /// <summary>
        /// Mandatory fields, delivery date, payer block and budgets always run and are added in
        /// that order. Then come the signature check when requested, the configured custom checks
        /// and the two line passes. Everything goes into the same CompensationValidation, with at
        /// most one aggregate result per line type.
        /// </summary>
        internal CompensationValidation GetCompensationValidation(bool includeSignatureConfiguration)
        {
            // A fresh Lazy per run, so the mandatory-field check works from a new CheckFields
            // rather than one left over from an earlier run.
            _checkFields = new Lazy<CheckFields>(() => new CheckFields());

            var compensationValidation = new CompensationValidation();

            ValidationMandatoryFieldHasNoValue(compensationValidation, ValidationResultType.Error);
            ValidationDeliveryDateInThePastIsNotAllowed(compensationValidation, ValidationResultType.Error);
            ValidationPayerIsCompensationBlocked(compensationValidation, ValidationResultType.Error);
            ValidationBudgets(compensationValidation);

            // Passing false skips the signature requirement entirely, so neither the signature
            // configuration nor the custom signature SQL is read on this path.
            if (includeSignatureConfiguration)
            {
                ValidationSignatureIsMandatory(compensationValidation);
            }

            // At document level only CustomValidation entries are acted on; the switch ignores
            // other failure kinds in the list. Each custom entry carries its own configured
            // severity.
            _compensationValidationsParameter = _compensationValidationsParameter ?? _compensationDraft.CompensationConfigurationRepository.GetCompensationValidations();
            foreach (var parameter in _compensationValidationsParameter)
            {
                switch (parameter.CompensationValidationFailure)
                {
                    case CompensationValidationFailure.CustomValidation:
                        ValidationCustomValidation(compensationValidation, parameter.CustomId, parameter.ValidationResultType);
                        break;
                }
            }

            // Aggregate result for compensation lines, created on the first line that fails
            // anything. Trace: line A fails only with Result true, so a Warning is added. Line B
            // then fails with Result false, so the same object is raised to Error and the loop
            // stops. If the first failing line already has Result false, an Error is added and the
            // loop stops at once, and later lines are not validated in this pass.
            CompensationValidationResult compensationItemValidationResult = null;
            // The outer query stays open while each line is validated, and that per-line
            // validation may run further queries for the same draft.
            using (var compensationItems = DatabaseContext.Current.Database.ExecuteQuery(NotEmptyCompensationItemsStatement, true,
                new DbStringParameter("compensationInternalId", _compensationDraft.TemporaryCompensationInternalId, true),
                new DbIntParameter("cmpIntType", (int)CompensationItemType.Compensation)))
            {
                foreach (var compensationItem in compensationItems)
                {
                    // GetValueOrDefault turns a null column into 0. The query keeps only positive
                    // quantities, so quantity is above zero here.
                    var compensationItemInternalId = compensationItem.GetIntValue("CompensationItemInternalId").GetValueOrDefault();
                    var productInternalId = compensationItem.GetIntValue("ProductInternalId").GetValueOrDefault();
                    var quantity = compensationItem.GetDecimalValue("Quantity").GetValueOrDefault();

                    var validateCompensationItems = GetCompensationItemValidation(compensationItemInternalId, productInternalId, quantity);
                    // A line with no failures leaves the aggregate untouched.
                    if (validateCompensationItems.FailedValidations.Any())
                    {
                        if (!validateCompensationItems.Result)
                        {
                            if (compensationItemValidationResult == null)
                            {
                                compensationItemValidationResult = new CompensationValidationResult(ValidationResultType.Error, CompensationValidationFailure.OneOrMoreCompensationItemValidationsFailed);
                                compensationValidation.AddFailedValidation(compensationItemValidationResult);
                                // break ends the foreach and leaves the using block, which
                                // disposes the query result.
                                break;
                            }
                            // Reached only when a Warning aggregate already exists. Type is
                            // changed on the object passed to AddFailedValidation earlier, instead
                            // of adding a second result.
                            compensationItemValidationResult.Type = ValidationResultType.Error;

                            break;
                        }
                        // Failures with Result true record a Warning once, and scanning continues
                        // so a later line can still raise it to Error.
                        if (compensationItemValidationResult == null)
                        {
                            compensationItemValidationResult = new CompensationValidationResult(ValidationResultType.Warning, CompensationValidationFailure.OneOrMoreCompensationItemValidationsFailed);
                            compensationValidation.AddFailedValidation(compensationItemValidationResult);
                        }
                    }
                }
            }

            // Same aggregation for compensated lines, with its own aggregate and failure kind, so
            // one document can report both line types.
            CompensationValidationResult compensatedItemValidationResult = null;
            using (var compensationItems = DatabaseContext.Current.Database.ExecuteQuery(NotEmptyCompensationItemsStatement, true,
                new DbStringParameter("compensationInternalId", _compensationDraft.TemporaryCompensationInternalId, true),
                new DbIntParameter("cmpIntType", (int)CompensationItemType.Compensated)))
            {
                foreach (var compensationItem in compensationItems)
                {
                    var compensationItemInternalId = compensationItem.GetIntValue("CompensationItemInternalId").GetValueOrDefault();
                    var productInternalId = compensationItem.GetIntValue("ProductInternalId").GetValueOrDefault();
                    var quantity = compensationItem.GetDecimalValue("Quantity").GetValueOrDefault();

                    var validateCompensationItems = GetCompensatedItemValidation(compensationItemInternalId, productInternalId, quantity);
                    if (validateCompensationItems.FailedValidations.Any())
                    {
                        if (!validateCompensationItems.Result)
                        {
                            if (compensatedItemValidationResult == null)
                            {
                                compensatedItemValidationResult = new CompensationValidationResult(ValidationResultType.Error, CompensationValidationFailure.OneOrMoreCompensatedItemValidationsFailed);
                                compensationValidation.AddFailedValidation(compensatedItemValidationResult);
                                break;
                            }

                            compensatedItemValidationResult.Type = ValidationResultType.Error;

                            break;
                        }
                        if (compensatedItemValidationResult == null)
                        {
                            compensatedItemValidationResult = new CompensationValidationResult(ValidationResultType.Warning, CompensationValidationFailure.OneOrMoreCompensatedItemValidationsFailed);
                            compensationValidation.AddFailedValidation(compensatedItemValidationResult);
                        }
                    }
                }
            }

            return compensationValidation;
        }

        /// <summary>
        /// A lighter check that runs only the mandatory-field check, at Error severity. Dates,
        /// payer, budgets, signature, custom and line checks are skipped.
        /// </summary>
        internal CompensationValidation GetCompensationDraftValidation()
        {
            _checkFields = new Lazy<CheckFields>(() => new CheckFields());

            var compensationValidation = new CompensationValidation();

            ValidationMandatoryFieldHasNoValue(compensationValidation, ValidationResultType.Error);

            return compensationValidation;
        }

        /// <summary>
        /// Says whether a signature is required whether or not one is present, unlike
        /// ValidationSignatureIsMandatory, which checks only when the draft has none. Only the
        /// parameters are cached; a Custom requirement runs its SQL on every call.
        /// </summary>
        internal bool GetIsSignatureMandatory()
        {
            _compensationSignatureRequirementParameters = _compensationSignatureRequirementParameters ?? _compensationDraft.CompensationConfigurationRepository.GetCompensationSignatureRequirementParameters();

            return IsBuiltInSignatureMandatory(_compensationSignatureRequirementParameters.Value) || IsCustomSignatureMandatory(_compensationSignatureRequirementParameters.Value);
        }

        /// <summary>
        /// Returns an empty validation for quantity zero or below. Otherwise the warehouse check
        /// runs every time, while batch, configured custom and default-unit results are computed
        /// once per line id and then copied from the cache. The cache ignores productInternalId and
        /// quantity, so after a quantity change call
        /// ClearCompensationItemCustomAndBatchValidationResults first, or the old batch-sum results
        /// come back.
        /// </summary>
        internal CompensationItemValidation GetCompensationItemValidation(int editableCompensationItemInternalId, int productInternalId, decimal quantity)
        {
            var compensationItemValidation = new CompensationItemValidation();

            if (quantity > 0)
            {
                // Without an unload, the warehouse availability check is skipped.
                if (_compensationDraft.EditableUnload != null)
                {
                    // SingleOrDefault expects at most one unload line per product and throws if
                    // more than one matches.
                    var unloadPurchaseItemWithTheSameProduct = _compensationDraft.EditableUnload.EditableUnloadItems.SingleOrDefault(x => x.Product.ProductInternalId == productInternalId);
                    if (unloadPurchaseItemWithTheSameProduct != null)
                    {
                        // The line is flagged when the matching unload line's own validation
                        // fails, and the failure is reported as exceeding warehouse stock. The
                        // unload line's individual failures are not copied.
                        if (!unloadPurchaseItemWithTheSameProduct.Validate().Result)
                        {
                            var compensationItemValidationResult = new CompensationItemValidationResult(ValidationResultType.Error, CompensationItemValidationFailure.QuantityIsGreaterThanAvailableQuantityInWarehouse);
                            compensationItemValidation.AddFailedValidation(compensationItemValidationResult);
                        }
                    }
                }

                // Cache hit: the stored failures are appended after any warehouse failure found on
                // this call.
                if (_compensationItemCustomAndBatchValidationResults.ContainsKey(editableCompensationItemInternalId))
                {
                    foreach (var compensationItemValidationResult in _compensationItemCustomAndBatchValidationResults[editableCompensationItemInternalId].FailedValidations)
                    {
                        compensationItemValidation.AddFailedValidation(compensationItemValidationResult);
                    }
                }
                else
                {
                    var compensationItemCustomAndBatchValidation = new CompensationItemValidation();

                    // Loads the batches stored for this line and keeps only the non-empty ones for
                    // every batch check below.
                    var compensatedItemBatches = new EditableCompensationItemBatchCollection(_compensationDraft, editableCompensationItemInternalId);
                    var notEmptyCompensatedItemBatches = compensatedItemBatches.NotEmptyCompensatedItemmBatches;

                    // Example: quantity 5 with batches of 3 and 4 sums to 7, and 5 < 7 records an
                    // Error. Having fewer batched units than the quantity is not an error here.
                    if (IsQuantityIsLowerThanBatchesQuantity(quantity, notEmptyCompensatedItemBatches))
                    {
                        var compensationItemValidationResult = new CompensationItemValidationResult(ValidationResultType.Error, CompensationItemValidationFailure.QuantityIsLowerThanBatchesQuantity);
                        compensationItemCustomAndBatchValidation.AddFailedValidation(compensationItemValidationResult);
                    }

                    // An empty batch list counts as valid.
                    if (!AreBatchesValid(notEmptyCompensatedItemBatches))
                    {
                        var compensationItemValidationResult = new CompensationItemValidationResult(ValidationResultType.Error, CompensationItemValidationFailure.OneOrMoreCompensationItemBatchValidationsFailed);
                        compensationItemCustomAndBatchValidation.AddFailedValidation(compensationItemValidationResult);
                    }

                    // Configured checks run in configuration order, each with its configured
                    // severity. Failure kinds without a case here are ignored.
                    _compensationItemValidationsParameter = _compensationItemValidationsParameter ?? _compensationDraft.CompensationConfigurationRepository.GetCompensationItemValidations();
                    foreach (var parameter in _compensationItemValidationsParameter)
                    {
                        switch (parameter.CompensationItemValidationFailure)
                        {
                            case CompensationItemValidationFailure.CustomValidation:
                                ValidationCustomValidation(compensationItemCustomAndBatchValidation, editableCompensationItemInternalId, productInternalId, parameter.CustomId, parameter.ValidationResultType);
                                break;
                            case CompensationItemValidationFailure.BatchNumbersAreNotSpecified:
                                if (!AreBatchNumbersSpecified(quantity, notEmptyCompensatedItemBatches))
                                {
                                    var compensationItemValidationResult = new CompensationItemValidationResult(parameter.ValidationResultType, CompensationItemValidationFailure.BatchNumbersAreNotSpecified);
                                    compensationItemCustomAndBatchValidation.AddFailedValidation(compensationItemValidationResult);
                                }
                                break;
                            case CompensationItemValidationFailure.BestBeforeDatesAreNotSpecified:
                                if (!AreBestBeforeDatesSpecified(quantity, notEmptyCompensatedItemBatches))
                                {
                                    var compensationItemValidationResult = new CompensationItemValidationResult(parameter.ValidationResultType, CompensationItemValidationFailure.BestBeforeDatesAreNotSpecified);
                                    compensationItemCustomAndBatchValidation.AddFailedValidation(compensationItemValidationResult);
                                }
                                break;
                            case CompensationItemValidationFailure.GivenProductIsInDifferentThanDefaultUnit:
                                ValidationGivenProductIsInDifferentThanDefaultUom(compensationItemCustomAndBatchValidation, editableCompensationItemInternalId, parameter.ValidationResultType);
                                break;
                        }
                    }

                    // The results are stored before being copied out. Add cannot meet an existing
                    // key, because this branch runs only when the id is absent.
                    _compensationItemCustomAndBatchValidationResults.Add(editableCompensationItemInternalId, compensationItemCustomAndBatchValidation);

                    foreach (var compensationItemValidationResult in compensationItemCustomAndBatchValidation.FailedValidations)
                    {
                        compensationItemValidation.AddFailedValidation(compensationItemValidationResult);
                    }
                }
            }

            return compensationItemValidation;
        }

        /// <summary>
        /// Same flow as GetCompensationItemValidation without the warehouse check. The configured
        /// unit check compares against the product's minimal unit rather than its default unit, and
        /// results are cached in the compensated-line dictionary.
        /// </summary>
        internal CompensatedItemValidation GetCompensatedItemValidation(int editableCompensatedItemInternalId, int productInternalId, decimal quantity)
        {
            var compensatedItemValidation = new CompensatedItemValidation();

            if (quantity > 0)
            {
                if (_compensatedItemCustomAndBatchValidationResults.ContainsKey(editableCompensatedItemInternalId))
                {
                    foreach (var compensatedItemValidationResult in _compensatedItemCustomAndBatchValidationResults[editableCompensatedItemInternalId].FailedValidations)
                    {
                        compensatedItemValidation.AddFailedValidation(compensatedItemValidationResult);
                    }
                }
                else
                {
                    var compensatedItemCustomAndBatchValidation = new CompensatedItemValidation();

                    // Batches are read with the same collection type used for compensation lines,
                    // keyed by this compensated line's id.
                    var compensatedItemBatches = new EditableCompensationItemBatchCollection(_compensationDraft, editableCompensatedItemInternalId);
                    var notEmptyCompensatedItemBatches = compensatedItemBatches.NotEmptyCompensatedItemmBatches;

                    if (IsQuantityIsLowerThanBatchesQuantity(quantity, notEmptyCompensatedItemBatches))
                    {
                        var compensatedItemValidationResult = new CompensatedItemValidationResult(ValidationResultType.Error, CompensatedItemValidationFailure.QuantityIsLowerThanBatchesQuantity);
                        compensatedItemCustomAndBatchValidation.AddFailedValidation(compensatedItemValidationResult);
                    }

                    if (!AreBatchesValid(notEmptyCompensatedItemBatches))
                    {
                        var compensatedItemValidationResult = new CompensatedItemValidationResult(ValidationResultType.Error, CompensatedItemValidationFailure.OneOrMoreCompensationItemBatchValidationsFailed);
                        compensatedItemCustomAndBatchValidation.AddFailedValidation(compensatedItemValidationResult);
                    }

                    _compensatedItemValidationsParameter = _compensatedItemValidationsParameter ?? _compensationDraft.CompensationConfigurationRepository.GetCompensatedItemValidations();
                    foreach (var parameter in _compensatedItemValidationsParameter)
                    {
                        switch (parameter.CompensatedItemValidationFailure)
                        {
                            case CompensatedItemValidationFailure.CustomValidation:
                                ValidationCustomValidation(compensatedItemCustomAndBatchValidation, editableCompensatedItemInternalId, productInternalId, parameter.CustomId, parameter.ValidationResultType);
                                break;
                            case CompensatedItemValidationFailure.BatchNumbersAreNotSpecified:
                                if (!AreBatchNumbersSpecified(quantity, notEmptyCompensatedItemBatches))
                                {
                                    var compensatedItemValidationResult = new CompensatedItemValidationResult(parameter.ValidationResultType, CompensatedItemValidationFailure.BatchNumbersAreNotSpecified);
                                    compensatedItemCustomAndBatchValidation.AddFailedValidation(compensatedItemValidationResult);
                                }
                                break;
                            case CompensatedItemValidationFailure.BestBeforeDatesAreNotSpecified:
                                if (!AreBestBeforeDatesSpecified(quantity, notEmptyCompensatedItemBatches))
                                {
                                    var compensatedItemValidationResult = new CompensatedItemValidationResult(parameter.ValidationResultType, CompensatedItemValidationFailure.BestBeforeDatesAreNotSpecified);
                                    compensatedItemCustomAndBatchValidation.AddFailedValidation(compensatedItemValidationResult);
                                }
                                break;
                            // Adds a failure carrying the minimal unit name, but only when
                            // MinimumUomStatement returns a row.
                            case CompensatedItemValidationFailure.TakenProductIsInDifferentThanMinimalUom:
                                ValidationTakenProductIsInDifferentThanMinimumUom(compensatedItemCustomAndBatchValidation, editableCompensatedItemInternalId, parameter.ValidationResultType);
                                break;
                        }
                    }

                    _compensatedItemCustomAndBatchValidationResults.Add(editableCompensatedItemInternalId, compensatedItemCustomAndBatchValidation);

                    foreach (var compensatedItemValidationResult in compensatedItemCustomAndBatchValidation.FailedValidations)
                    {
                        compensatedItemValidation.AddFailedValidation(compensatedItemValidationResult);
                    }
                }
            }

            return compensatedItemValidation;
        }

        /// <summary>
        /// True for an empty list, since All over no elements is true; otherwise each batch's own
        /// Validate decides.
        /// </summary>
        private bool AreBatchesValid(List<EditableCompensationItemBatch> compensationBatches)
        {
            return compensationBatches.All(x => x.Validate().Result);
        }

        /// <summary>
        /// An empty list sums to 0, so with the positive quantities the callers pass, this returns
        /// false.
        /// </summary>
        private bool IsQuantityIsLowerThanBatchesQuantity(decimal quantity, List<EditableCompensationItemBatch> compensationBatches)
        {
            return quantity < compensationBatches.Sum(x => x.Quantity);
        }

        /// <summary>
        /// Batch numbers count as specified only when the batches cover the quantity exactly and
        /// each has a non-empty number. Example: quantity 10 with numbered batches 6 and 4 passes.
        /// Batch 6 alone, or no batches, fails even though no number is missing, because 6 or 0 is
        /// not 10.
        /// </summary>
        private bool AreBatchNumbersSpecified(decimal quantity, List<EditableCompensationItemBatch> compensationBatches)
        {
            if(quantity == compensationBatches.Sum(x => x.Quantity))
            {
                return compensationBatches.All(x => !string.IsNullOrEmpty(x.BatchNumber));
            }

            return false;
        }

        /// <summary>
        /// Same exact-coverage rule as AreBatchNumbersSpecified, except that each batch needs a
        /// best-before date.
        /// </summary>
        private bool AreBestBeforeDatesSpecified(decimal quantity, List<EditableCompensationItemBatch> compensationBatches)
        {
            if (quantity == compensationBatches.Sum(x => x.Quantity))
            {
                return compensationBatches.All(x => x.BestBeforeDate != null);
            }

            return false;
        }

        /// <summary>
        /// Needs _checkFields assigned by the caller; both entry points that call this set it
        /// first.
        /// </summary>
        private void ValidationMandatoryFieldHasNoValue(CompensationValidation compensationValidation, ValidationResultType validationResultType)
        {
            if (!_checkFields.Value.AreMandatoryFieldsFilled(_compensationDraft))
            {
                var compensationValidationResult = new CompensationValidationResult(validationResultType, CompensationValidationFailure.MandatoryFieldHasNoValue);
                compensationValidation.AddFailedValidation(compensationValidationResult);
            }
        }

        /// <summary>
        /// Compares dates only, so any time today passes and yesterday fails. Today is taken from
        /// CurrentDateTime, so the check follows whatever that provider returns.
        /// </summary>
        private void ValidationDeliveryDateInThePastIsNotAllowed(CompensationValidation compensationValidation, ValidationResultType validationResultType)
        {
            if (_compensationDraft.DeliveryDate.Date < CurrentDateTime.Instance.Get().Date)
            {
                var compensationValidationResult = new CompensationValidationResult(validationResultType, CompensationValidationFailure.DeliveryDateInThePastIsNotAllowed);
                compensationValidation.AddFailedValidation(compensationValidationResult);
            }
        }

        /// <summary>
        /// A null payer, or a payer whose type is not Customer, is never blocked here. For a
        /// customer, the block flag is read from its data for the draft's sales team.
        /// </summary>
        private void ValidationPayerIsCompensationBlocked(CompensationValidation compensationValidation, ValidationResultType validationResultType)
        {
            if (_compensationDraft.Payer != null)
            {
                if (_compensationDraft.Payer.Type == Customers.CustomerInfoType.Customer)
                {
                    if (_compensationDraft.Payer.GetSTData(_compensationDraft.SalesTeam).HasCompensationsBlocked)
                    {
                        var compensationValidationResult = new CompensationValidationResult(validationResultType, CompensationValidationFailure.PayerWithCompensationBlock);
                        compensationValidation.AddFailedValidation(compensationValidationResult);
                    }
                }
            }
        }

        /// <summary>
        /// Sums the draft's line totals per budget and territory and compares each sum with what
        /// the budget has left after its totals are reloaded. Severity is fixed, not configured:
        /// Warning when the budget allows overspending, Error otherwise. One result is added per
        /// overspent budget.
        /// </summary>
        private void ValidationBudgets(CompensationValidation compensationValidation)
        {
            var budgetPrimaryKeyParameters = new Dictionary<BudgetPrimaryKey, BudgetParamters>();

            using (var compensationItems = DatabaseContext.Current.Database.ExecuteQuery(NotEmptyCompensationItemsWithBudgetStatement, true,
                new DbStringParameter("compensationInternalId", _compensationDraft.TemporaryCompensationInternalId, true)))
            {
                foreach (var compensationItem in compensationItems)
                {
                    // The query excludes null budget and territory ids, so the 0 from
                    // GetValueOrDefault never stands for a missing budget.
                    var budgetInternalId = compensationItem.GetIntValue("BudgetInternalId").GetValueOrDefault();
                    var budgetTerritoryInternalId = compensationItem.GetIntValue("BudgetTerritoryInternalId").GetValueOrDefault();
                    var totalValue = compensationItem.GetDecimalValue("TotalValue").GetValueOrDefault();

                    var budgetPrimaryKey = new BudgetPrimaryKey(budgetInternalId, budgetTerritoryInternalId);
                    // Lines that share a budget and territory accumulate into one entry: two lines
                    // of 60 and 40 on the same budget give spending 100.
                    if (budgetPrimaryKeyParameters.ContainsKey(budgetPrimaryKey))
                    {
                        budgetPrimaryKeyParameters[budgetPrimaryKey].BudgetSpending += totalValue;
                    }
                    else
                    {
                        var budgetParamters = new BudgetParamters
                        {
                            Budget = new Budget(budgetInternalId, budgetTerritoryInternalId),
                            BudgetSpending = totalValue
                        };
                        budgetPrimaryKeyParameters.Add(budgetPrimaryKey, budgetParamters);
                    }
                }
            }

            foreach (var budgetPrimaryKeyParameter in budgetPrimaryKeyParameters.Values)
            {
                // Totals are reloaded before the comparison, so commitment and spending reflect
                // the currently stored data.
                budgetPrimaryKeyParameter.Budget.ReloadTotals();

                // The remainder is TotalAmount - (TotalCommitment + TotalSpending), and
                // overspending is this draft's spending beyond it. Example: amount 1000,
                // commitment 300 and spending 500 leave 200; a draft spending 250 overspends by
                // 50, and 50 is reported. Spending exactly equal to the remainder gives 0 and
                // passes.
                var overspendingLimit = budgetPrimaryKeyParameter.BudgetSpending - (budgetPrimaryKeyParameter.Budget.TotalAmount - (budgetPrimaryKeyParameter.Budget.TotalCommitment + budgetPrimaryKeyParameter.Budget.TotalSpending));
                if (overspendingLimit > 0)
                {
                    if (budgetPrimaryKeyParameter.Budget.OverspendingAllowed)
                    {
                        compensationValidation.AddFailedValidation(new CompensationValidationBudgetResult(ValidationResultType.Warning, CompensationValidationFailure.OverspentBudget, budgetPrimaryKeyParameter.Budget, overspendingLimit));
                    }
                    else
                    {
                        compensationValidation.AddFailedValidation(new CompensationValidationBudgetResult(ValidationResultType.Error, CompensationValidationFailure.OverspentBudget, budgetPrimaryKeyParameter.Budget, overspendingLimit));
                    }
                }
            }
        }

        /// <summary>
        /// Pairs a budget with the draft's summed spending against it while ValidationBudgets
        /// aggregates the lines.
        /// </summary>
        private class BudgetParamters
        {
            internal Budget Budget { get; set; }

            internal decimal BudgetSpending { get; set; }
        }

        /// <summary>
        /// Runs one configured document-level check. The definition is looked up by customId and
        /// its SQL is run. When the named boolean field in the returned row is true, a failure is
        /// added whose text has its macros filled from that row. An unknown definition or an empty
        /// result adds nothing.
        /// </summary>
        private void ValidationCustomValidation(CompensationValidation compensationValidation, string customId, ValidationResultType validationResultType)
        {
            var compensationConfigurationXmlParameters = _compensationDraft.CompensationConfigurationRepository.GetCustomCompensationValidation(customId);
            if (compensationConfigurationXmlParameters != null)
            {
                using (var sqlResult = _compensationDraft.CompensationConfigurationRepository.GetResultCustomSqlStatement(compensationConfigurationXmlParameters.Value.SqlStatement))
                {
                    if (sqlResult != null)
                    {
                        if (sqlResult.GetBoolValue(compensationConfigurationXmlParameters.Value.SqlField).Value)
                        {
                            var text = _compensationDraft.CompensationConfigurationRepository.ReplaceMacroValidation(compensationConfigurationXmlParameters.Value.Text, sqlResult);
                            var compensationValidationResult = new CompensationValidationResult(validationResultType, CompensationValidationFailure.CustomValidation, text, customId);
                            compensationValidation.AddFailedValidation(compensationValidationResult);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Line-level variant. The configured SQL runs with the product and line ids so it can
        /// target this line, and a true field again means failure.
        /// </summary>
        private void ValidationCustomValidation(CompensationItemValidation compensationItemValidation, int compensationItemInternalId, int productInternalId, string customId, ValidationResultType validationResultType)
        {
            var compensationConfigurationXmlParameters = _compensationDraft.CompensationConfigurationRepository.GetCustomCompensationItemValidation(customId);
            if (compensationConfigurationXmlParameters != null)
            {
                using (var sqlResult = _compensationDraft.CompensationConfigurationRepository.GetResultCustomSqlStatement(compensationConfigurationXmlParameters.Value.SqlStatement, productInternalId, compensationItemInternalId))
                {
                    if (sqlResult != null)
                    {
                        if (sqlResult.GetBoolValue(compensationConfigurationXmlParameters.Value.SqlField).Value)
                        {
                            var text = _compensationDraft.CompensationConfigurationRepository.ReplaceMacroValidation(compensationConfigurationXmlParameters.Value.Text, sqlResult);
                            var compensationItemValidationResult = new CompensationItemValidationResult(validationResultType, CompensationItemValidationFailure.CustomValidation, text, customId);
                            compensationItemValidation.AddFailedValidation(compensationItemValidationResult);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compensated-line variant. It uses the same item-validation definition lookup and passes
        /// the product and line ids the same way.
        /// </summary>
        private void ValidationCustomValidation(CompensatedItemValidation compensatedItemValidation, int compensatedItemInternalId, int productInternalId, string customId, ValidationResultType validationResultType)
        {
            var compensationConfigurationXmlParameters = _compensationDraft.CompensationConfigurationRepository.GetCustomCompensationItemValidation(customId);
            if (compensationConfigurationXmlParameters != null)
            {
                using (var sqlResult = _compensationDraft.CompensationConfigurationRepository.GetResultCustomSqlStatement(compensationConfigurationXmlParameters.Value.SqlStatement, productInternalId, compensatedItemInternalId))
                {
                    if (sqlResult != null)
                    {
                        if (sqlResult.GetBoolValue(compensationConfigurationXmlParameters.Value.SqlField).Value)
                        {
                            var text = _compensationDraft.CompensationConfigurationRepository.ReplaceMacroValidation(compensationConfigurationXmlParameters.Value.Text, sqlResult);
                            var compensatedItemValidationResult = new CompensatedItemValidationResult(validationResultType, CompensatedItemValidationFailure.CustomValidation, text, customId);
                            compensatedItemValidation.AddFailedValidation(compensatedItemValidationResult);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only a draft without a signature can fail here. The requirement is then decided as in
        /// GetIsSignatureMandatory, and the failure is always an Error.
        /// </summary>
        private void ValidationSignatureIsMandatory(CompensationValidation compensationValidation)
        {
            if (_compensationDraft.Signature == null)
            {
                _compensationSignatureRequirementParameters = _compensationSignatureRequirementParameters ?? _compensationDraft.CompensationConfigurationRepository.GetCompensationSignatureRequirementParameters();

                if (IsBuiltInSignatureMandatory(_compensationSignatureRequirementParameters.Value) || IsCustomSignatureMandatory(_compensationSignatureRequirementParameters.Value))
                {
                    var compensationValidationResult = new CompensationValidationResult(ValidationResultType.Error, CompensationValidationFailure.SignatureIsMandatory);
                    compensationValidation.AddFailedValidation(compensationValidationResult);
                }
            }
        }

        private static bool IsBuiltInSignatureMandatory(CompensationSignatureRequirementParameters compensationSignatureRequirementParameters)
        {
            return compensationSignatureRequirementParameters.SignatureRequirement == CompensationSignatureRequirement.Mandatory;
        }

        /// <summary>
        /// The &amp;&amp; keeps the custom SQL from running unless the requirement is Custom.
        /// </summary>
        private bool IsCustomSignatureMandatory(CompensationSignatureRequirementParameters compensationSignatureRequirementParameters)
        {
            return compensationSignatureRequirementParameters.SignatureRequirement == CompensationSignatureRequirement.Custom && ExecuteCustomSignatureRequirementStatement(compensationSignatureRequirementParameters);
        }

        /// <summary>
        /// Returns false when the custom definition is not found or its SQL returns no row;
        /// otherwise the configured boolean field decides.
        /// </summary>
        private bool ExecuteCustomSignatureRequirementStatement(CompensationSignatureRequirementParameters compensationSignatureRequirementParameters)
        {
            var result = false;

            var compensationConfigurationXmlParameters = _compensationDraft.CompensationConfigurationRepository.GetCustomCompensationSignatureRequirement(compensationSignatureRequirementParameters.CustomId);
            if (compensationConfigurationXmlParameters != null)
            {
                using (var sqlResult = _compensationDraft.CompensationConfigurationRepository.GetResultCustomSqlStatement(compensationConfigurationXmlParameters.Value.SqlStatement))
                {
                    if (sqlResult != null)
                    {
                        result = sqlResult.GetBoolValue(compensationConfigurationXmlParameters.Value.SqlField).Value;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Binds the Compensated line type, so the query matches only a compensated line with this
        /// id.
        /// </summary>
        private void ValidationTakenProductIsInDifferentThanMinimumUom(CompensatedItemValidation compensatedItemValidation, int compensationItemInternalId, ValidationResultType validationResultType)
        {
            var dbParameters = new List<DbParameter>
            {
                new DbStringParameter("compensationInternalId", _compensationDraft.TemporaryCompensationInternalId, true),
                new DbIntParameter("compensationItemInternalId", compensationItemInternalId),
                new DbIntParameter("compensationIntType", (int)CompensationItemType.Compensated)
            };

            // A null result is treated as no unit mismatch, and nothing is added.
            using (var sqlResult = DatabaseContext.Current.Database.ExecuteQueryTopOne(MinimumUomStatement, true, dbParameters.ToArray()))
            {
                if (sqlResult != null)
                {
                    var minimalUom = sqlResult.GetStringValue("MinimalUom", true);
                    var compensatedItemMinimalUomValidationResult = new CompensatedItemMinimalUomValidationResult(validationResultType, minimalUom);
                    compensatedItemValidation.AddFailedValidation(compensatedItemMinimalUomValidationResult);
                }
            }
        }

        /// <summary>
        /// Adds a failure carrying the product's default unit name when DefaultUomStatement returns
        /// a row. The line type is bound to Compensation.
        /// </summary>
        private void ValidationGivenProductIsInDifferentThanDefaultUom(CompensationItemValidation compensationItemValidation, int compensationItemInternalId, ValidationResultType validationResultType)
        {
            var dbParameters = new List<DbParameter>
            {
                new DbStringParameter("compensationInternalId", _compensationDraft.TemporaryCompensationInternalId, true),
                new DbIntParameter("compensationItemInternalId", compensationItemInternalId),
                new DbIntParameter("compensationIntType", (int)CompensationItemType.Compensation)
            };

            using (var sqlResult = DatabaseContext.Current.Database.ExecuteQueryTopOne(DefaultUomStatement, true, dbParameters.ToArray()))
            {
                if (sqlResult != null)
                {
                    var defaultUom = sqlResult.GetStringValue("DefaultUom", true);
                    var compensationItemDefaultUomValidationResult = new CompensationItemDefaultUomValidationResult(validationResultType, defaultUom);
                    compensationItemValidation.AddFailedValidation(compensationItemDefaultUomValidationResult);
                }
            }
        }

        /// <summary>
        /// Configuration entry for a document-level check. CustomId is read only when the failure
        /// kind is CustomValidation.
        /// </summary>
        internal struct CompensationValidationParameters
        {
            internal CompensationValidationFailure CompensationValidationFailure;
            internal ValidationResultType ValidationResultType;
            internal string CustomId;
        }

        /// <summary>
        /// Signature requirement read from configuration. CustomId names the custom SQL definition
        /// and is used only when the requirement is Custom.
        /// </summary>
        internal struct CompensationSignatureRequirementParameters
        {
            internal CompensationSignatureRequirement SignatureRequirement;
            internal string CustomId;
        }

        /// <summary>
        /// Configured per-line check for compensation lines. ValidationResultType gives its
        /// severity, and CustomId is used only for CustomValidation entries.
        /// </summary>
        internal struct CompensationItemValidationParameters
        {
            internal CompensationItemValidationFailure CompensationItemValidationFailure;
            internal ValidationResultType ValidationResultType;
            internal string CustomId;
        }

        /// <summary>
        /// The same for compensated lines, with TakenProductIsInDifferentThanMinimalUom in place of
        /// the default-unit check.
        /// </summary>
        internal struct CompensatedItemValidationParameters
        {
            internal CompensatedItemValidationFailure CompensatedItemValidationFailure;
            internal ValidationResultType ValidationResultType;
            internal string CustomId;
        }
    }
}
