/*
 * Builds validation results for booking sheet orders of four kinds (official, suggested, final
 * suggested and confirmed suggested) and for single products on the suggested kinds. Each order
 * check fills one BookingSheetOrderValidation by running, in order, the signature rule, the budget
 * overspending check, the rebate definition check and, except for official orders, a roll-up of
 * each product's own Validate result. The budget check first totals confirmed rebates per budget
 * and territory pair. It then compares each total with that budget's free amount, after removing
 * the order's own stored commitments from the budget's committed total. Two caches live in the
 * instance across calls: the Budget objects used for checking and the product validation
 * parameters read from configuration.
 */
using Ixritec.BusinessLayer.BookingSheets.Definition;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.PrimaryKeys;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.BookingSheets.Order.Repository
{
    internal class ValidationRepository
    {
        #region Private Fields

        /// <summary>
        /// Budgets reused across calls, at most one per budget and territory pair.
        /// GetValidationBudget looks here before creating one, and it changes TotalCommitment on
        /// the stored objects in place.
        /// </summary>
        private readonly List<Budget> _validationBudgets;
        /// <summary>
        /// Null until the first product check, then filled from the order's definition
        /// configuration and kept for the life of this instance. Later calls use that first list
        /// even when they are given an order from another definition.
        /// </summary>
        private List<BookingSheetOrderProductValidationParameters> _bookingSheetOrderProductValidationParameters;

        #endregion Private Fields

        #region Internal Constructors

        /// <summary>
        /// Only the budget cache is created here; the parameter list stays null until a product
        /// check needs it.
        /// </summary>
        internal ValidationRepository()
        {
            _validationBudgets = new List<Budget>();
        }

        #endregion Internal Constructors

        #region Internal Methods

        /// <summary>
        /// Official orders get the signature, budget and rebate checks but no product roll-up.
        /// </summary>
        internal BookingSheetOrderValidation GetSheetOrderValidation(OfficialBookingSheetOrder bookingSheetOrder)
        {
            // Starts empty; each check below only adds failed results, so an order that passes
            // every check comes back with none.
            var bookingSheetOrderValidation = new BookingSheetOrderValidation();

            SignatureValidation(bookingSheetOrderValidation, bookingSheetOrder, bookingSheetOrder.ContactSignature, bookingSheetOrder.ContactName);
            // GetBudgets builds the per-budget rebate totals, loading product groups and products
            // on demand, and ValidationBudgets then turns any overspending into results.
            ValidationBudgets(bookingSheetOrderValidation, GetBudgets(bookingSheetOrder));
            AreAllRebateDefinitionsValid(bookingSheetOrderValidation, bookingSheetOrder);

            return bookingSheetOrderValidation;
        }

        /// <summary>
        /// Adds the product roll-up, which only walks products when some product in the order has a
        /// confirmed quantity above zero.
        /// </summary>
        internal BookingSheetOrderValidation GetSheetOrderValidation(SuggestedBookingSheetOrder bookingSheetOrder)
        {
            var bookingSheetOrderValidation = new BookingSheetOrderValidation();

            SignatureValidation(bookingSheetOrderValidation, bookingSheetOrder, bookingSheetOrder.ContactSignature, bookingSheetOrder.ContactName);
            ValidationBudgets(bookingSheetOrderValidation, GetBudgets(bookingSheetOrder));
            AreAllRebateDefinitionsValid(bookingSheetOrderValidation, bookingSheetOrder);
            ValidationProducts(bookingSheetOrderValidation, bookingSheetOrder);

            return bookingSheetOrderValidation;
        }

        /// <summary>
        /// Runs the same four steps as the suggested overload, with the helpers chosen by overload
        /// for this order type.
        /// </summary>
        internal BookingSheetOrderValidation GetSheetOrderValidation(FinalSuggestedBookingSheetOrder bookingSheetOrder)
        {
            var bookingSheetOrderValidation = new BookingSheetOrderValidation();

            SignatureValidation(bookingSheetOrderValidation, bookingSheetOrder, bookingSheetOrder.ContactSignature, bookingSheetOrder.ContactName);
            ValidationBudgets(bookingSheetOrderValidation, GetBudgets(bookingSheetOrder));
            AreAllRebateDefinitionsValid(bookingSheetOrderValidation, bookingSheetOrder);
            ValidationProducts(bookingSheetOrderValidation, bookingSheetOrder);

            return bookingSheetOrderValidation;
        }

        /// <summary>
        /// Confirmed suggested orders go through the same four steps as final suggested ones.
        /// </summary>
        internal BookingSheetOrderValidation GetSheetOrderValidation(ConfirmedSuggestedBookingSheetOrder bookingSheetOrder)
        {
            var bookingSheetOrderValidation = new BookingSheetOrderValidation();

            SignatureValidation(bookingSheetOrderValidation, bookingSheetOrder, bookingSheetOrder.ContactSignature, bookingSheetOrder.ContactName);
            ValidationBudgets(bookingSheetOrderValidation, GetBudgets(bookingSheetOrder));
            AreAllRebateDefinitionsValid(bookingSheetOrderValidation, bookingSheetOrder);
            ValidationProducts(bookingSheetOrderValidation, bookingSheetOrder);

            return bookingSheetOrderValidation;
        }

        /// <summary>
        /// If confirmed quantity does not equal suggested quantity and any other confirmed quantity is provided, evaluate validations.
        /// </summary>
        internal BookingSheetOrderProductValidation GetSheetOrderProductValidation(SuggestedBookingSheetOrder bookingSheetOrder, SuggestedBookingSheetOrderProduct bookingSheetOrderProduct)
        {
            // Returned empty unless the quantity comparison below adds a failure.
            var bookingSheetOrderProductValidation = new BookingSheetOrderProductValidation();
            
            // A product with a null or zero suggested quantity gets no checks at all. For example,
            // SuggestedQty null with ConfirmedQty 3 yields an empty result.
            if ((bookingSheetOrderProduct.SuggestedQty ?? 0) > 0)
            {
                // The comparison only starts once some product in the order has a confirmed
                // quantity above zero, so while nothing is confirmed, no difference is reported.
                if (AnyConfirmedQty(bookingSheetOrder))
                {
                    // Loaded once and cached in the shared field; the other overload reads and
                    // fills the same field.
                    _bookingSheetOrderProductValidationParameters = _bookingSheetOrderProductValidationParameters ??
                        bookingSheetOrder.SuggestedBookingSheetDefinition.BookingSheetConfigurationRepository.GetBookingSheetOrderProductValidations().ToList();

                    foreach (BookingSheetOrderProductValidationParameters validation in _bookingSheetOrderProductValidationParameters)
                    {
                        // Parameter entries for any other failure kind are ignored here.
                        if (validation.BookingSheetOrderProductValidationFailure == BookingSheetOrderProductValidationFailure.ConfirmedQuantityIsDifferentThanSuggestedQuantity)
                        {
                            // The comparison is on nullable values. A product with SuggestedQty 5
                            // and no ConfirmedQty counts as different, while 5 and 5 does not.
                            // Each parameter entry of this kind adds its own result with
                            // that entry's severity.
                            if (bookingSheetOrderProduct.SuggestedQty != bookingSheetOrderProduct.ConfirmedQty)
                            {
                                var result = new BookingSheetOrderProductValidationResult(
                                    validation.ValidationResultType,
                                    validation.BookingSheetOrderProductValidationFailure);

                                bookingSheetOrderProductValidation.AddFailedValidation(result);
                            }
                        }
                    }
                }
            }

            return bookingSheetOrderProductValidation;
        }

        /// <summary>
        /// If confirmed quantity does not equal suggested quantity and any other confirmed quantity is provided, evaluate validations.
        /// </summary>
        internal BookingSheetOrderProductValidation GetSheetOrderProductValidation(EditableBookingSheetOrder bookingSheetOrder, ConfirmedSuggestedBookingSheetOrderProduct bookingSheetOrderProduct)
        {
            // Works like the suggested overload, but for products of final suggested and confirmed
            // suggested orders.
            var bookingSheetOrderProductValidation = new BookingSheetOrderProductValidation();

            if ((bookingSheetOrderProduct.SuggestedQty ?? 0) > 0)
            {
                // Only final suggested and confirmed suggested orders can pass; any other
                // EditableBookingSheetOrder gets an empty result. The `as` casts cannot give null
                // because each follows its own `is` test.
                if ((bookingSheetOrder is FinalSuggestedBookingSheetOrder && AnyConfirmedQty(bookingSheetOrder as FinalSuggestedBookingSheetOrder)) ||
                    (bookingSheetOrder is ConfirmedSuggestedBookingSheetOrder && AnyConfirmedQty(bookingSheetOrder as ConfirmedSuggestedBookingSheetOrder)))
                {
                    // Reads from BookingSheetDefinition rather than
                    // SuggestedBookingSheetDefinition, but fills the same cache, so whichever
                    // overload runs first decides the list.
                    _bookingSheetOrderProductValidationParameters = _bookingSheetOrderProductValidationParameters ??
                        bookingSheetOrder.BookingSheetDefinition.BookingSheetConfigurationRepository.GetBookingSheetOrderProductValidations().ToList();

                    foreach (BookingSheetOrderProductValidationParameters validation in _bookingSheetOrderProductValidationParameters)
                    {
                        if (validation.BookingSheetOrderProductValidationFailure == BookingSheetOrderProductValidationFailure.ConfirmedQuantityIsDifferentThanSuggestedQuantity)
                        {
                            // Same nullable comparison as in the suggested overload. A suggested 4
                            // with a null confirmed quantity counts as different, and 4 with 4
                            // does not.
                            if (bookingSheetOrderProduct.SuggestedQty != bookingSheetOrderProduct.ConfirmedQty)
                            {
                                var result = new BookingSheetOrderProductValidationResult(
                                    validation.ValidationResultType,
                                    validation.BookingSheetOrderProductValidationFailure);

                                bookingSheetOrderProductValidation.AddFailedValidation(result);
                            }
                        }
                    }
                }
            }

            return bookingSheetOrderProductValidation;
        }

        #endregion Internal Methods

        #region Private Methods

        /// <summary>
        /// Rolls each filled product's own Validate result into a single order-level entry, created
        /// through GetBookingSheetOrderValidationResult. Nothing is walked unless some product has
        /// a confirmed quantity above zero.
        /// </summary>
        private void ValidationProducts(BookingSheetOrderValidation bookingSheetOrderValidation, SuggestedBookingSheetOrder bookingSheetOrder)
        {
            if (AnyConfirmedQty(bookingSheetOrder))
            {
                // Holds the roll-up entry once the first product with failures creates it. It is
                // passed back in on each product, so later failures change this entry rather than
                // adding another.
                BookingSheetOrderValidationResult bookingSheetOrderValidationResult = null;

                foreach (SuggestedBookingSheetOrderProductGroup bookingSheetOrderProductGroup in bookingSheetOrder.ProductGroups.FilledProductGroups)
                {
                    foreach (SuggestedBookingSheetOrderProduct suggestedBookingSheetOrderProduct in bookingSheetOrderProductGroup.SuggestedBookingSheetOrderProducts.FilledProducts)
                    {
                        BookingSheetOrderProductValidation bookingSheetOrderProductValidation = suggestedBookingSheetOrderProduct.Validate();
                        bookingSheetOrderValidationResult = GetBookingSheetOrderValidationResult(bookingSheetOrderValidation, bookingSheetOrderProductValidation, bookingSheetOrderValidationResult);

                        // The break leaves only the inner loop. After a product fails, the rest of
                        // its group is skipped, but the next group is still checked, and the entry
                        // stays Error because later calls never lower it.
                        if (!bookingSheetOrderProductValidation.Result) { break; }
                    }
                }
            }
        }

        /// <summary>
        /// Same roll-up as the suggested overload, over confirmed suggested product groups and
        /// products.
        /// </summary>
        private void ValidationProducts(BookingSheetOrderValidation bookingSheetOrderValidation, FinalSuggestedBookingSheetOrder bookingSheetOrder)
        {
            if (AnyConfirmedQty(bookingSheetOrder))
            {
                BookingSheetOrderValidationResult bookingSheetOrderValidationResult = null;

                foreach (ConfirmedSuggestedBookingSheetOrderProductGroup bookingSheetOrderProductGroup in bookingSheetOrder.ProductGroups.FilledProducts)
                {
                    foreach (ConfirmedSuggestedBookingSheetOrderProduct confirmedSuggestedBookingSheetOrderProduct in bookingSheetOrderProductGroup.ConfirmedSuggestedBookingSheetOrderProducts.FilledProducts)
                    {
                        BookingSheetOrderProductValidation bookingSheetOrderProductValidation = confirmedSuggestedBookingSheetOrderProduct.Validate();
                        bookingSheetOrderValidationResult = GetBookingSheetOrderValidationResult(bookingSheetOrderValidation, bookingSheetOrderProductValidation, bookingSheetOrderValidationResult);

                        if (!bookingSheetOrderProductValidation.Result) { break; }
                    }
                }
            }
        }

        /// <summary>
        /// Same roll-up for confirmed suggested orders.
        /// </summary>
        private void ValidationProducts(BookingSheetOrderValidation bookingSheetOrderValidation, ConfirmedSuggestedBookingSheetOrder bookingSheetOrder)
        {
            if (AnyConfirmedQty(bookingSheetOrder))
            {
                BookingSheetOrderValidationResult bookingSheetOrderValidationResult = null;

                foreach (ConfirmedSuggestedBookingSheetOrderProductGroup bookingSheetOrderProductGroup in bookingSheetOrder.ProductGroups.FilledProducts)
                {
                    foreach (ConfirmedSuggestedBookingSheetOrderProduct confirmedSuggestedBookingSheetOrderProduct in bookingSheetOrderProductGroup.ConfirmedSuggestedBookingSheetOrderProducts.FilledProducts)
                    {
                        BookingSheetOrderProductValidation bookingSheetOrderProductValidation = confirmedSuggestedBookingSheetOrderProduct.Validate();
                        bookingSheetOrderValidationResult = GetBookingSheetOrderValidationResult(bookingSheetOrderValidation, bookingSheetOrderProductValidation, bookingSheetOrderValidationResult);

                        if (!bookingSheetOrderProductValidation.Result) { break; }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the roll-up entry so the caller can pass it back in for the next product.
        /// Example: product A has only warnings (failures present, Result true), so a Warning entry
        /// is created and added. Product B then has Result false, so that same entry is set to
        /// Error. A third product with only warnings leaves it at Error.
        /// </summary>
        private BookingSheetOrderValidationResult GetBookingSheetOrderValidationResult(
            BookingSheetOrderValidation bookingSheetOrderValidation, BookingSheetOrderProductValidation bookingSheetOrderProductValidation,
            BookingSheetOrderValidationResult bookingSheetOrderValidationResult)
        {
            // A product with no FailedValidations adds nothing, even if its Result is false.
            if (bookingSheetOrderProductValidation.FailedValidations.Any())
            {
                // A false Result marks an error-level failure; a true Result with failures present
                // counts as warnings only.
                if (!bookingSheetOrderProductValidation.Result)
                {
                    if (bookingSheetOrderValidationResult == null)
                    {
                        bookingSheetOrderValidationResult = new BookingSheetOrderValidationResult(
                        ValidationResultType.Error, BookingSheetOrderValidationFailure.OneOrMoreBookingSheetOrderProductValidationsFailed);
                        bookingSheetOrderValidation.AddFailedValidation(bookingSheetOrderValidationResult);
                    }
                    else
                    {
                        // Raises the existing entry, possibly a Warning, to Error in place instead
                        // of adding a second entry.
                        bookingSheetOrderValidationResult.Type = ValidationResultType.Error;
                    }
                }

                // Only reachable with a null entry when the product's failures left Result true,
                // so the first entry made here is a Warning.
                if (bookingSheetOrderValidationResult == null)
                {
                    bookingSheetOrderValidationResult = new BookingSheetOrderValidationResult(
                        ValidationResultType.Warning, BookingSheetOrderValidationFailure.OneOrMoreBookingSheetOrderProductValidationsFailed);
                    bookingSheetOrderValidation.AddFailedValidation(bookingSheetOrderValidationResult);
                }
            }

            return bookingSheetOrderValidationResult;
        }

        /// <summary>
        /// Loads the product groups and each group's rebate definitions when they are not yet
        /// loaded, then validates the definitions in every group, not only filled ones. The walk
        /// stops at the first definition whose Validate().Result is false and adds one
        /// OneOrMoreValidationsFailed error for the whole order. With no groups or no definitions,
        /// result stays true and nothing is added.
        /// </summary>
        private void AreAllRebateDefinitionsValid(BookingSheetOrderValidation bookingSheetOrderValidation, ConfirmedSuggestedBookingSheetOrder bookingSheetOrder)
        {
            var result = true;

            if (!bookingSheetOrder.ProductGroups.IsLoaded) { bookingSheetOrder.ProductGroups.LoadItems(); }

            foreach (ConfirmedSuggestedBookingSheetOrderProductGroup bookingSheetOrderProductGroup in bookingSheetOrder.ProductGroups)
            {
                // Checked at the top of each group because the inner break only leaves the
                // definition loop.
                if (!result) { break; }

                if (!bookingSheetOrderProductGroup.RebateDefinitions.IsLoaded) { bookingSheetOrderProductGroup.RebateDefinitions.LoadItems(); }

                foreach (EditableRebateDefinition rebateDefinition in bookingSheetOrderProductGroup.RebateDefinitions)
                {
                    result = rebateDefinition.Validate().Result;

                    if (!result) { break; }
                }
            }

            if (!result)
            {
                bookingSheetOrderValidation.AddFailedValidation(new BookingSheetOrderValidationResult(
                    ValidationResultType.Error, BookingSheetOrderValidationFailure.OneOrMoreValidationsFailed));
            }
        }

        /// <summary>
        /// Same rebate check over suggested product groups.
        /// </summary>
        private void AreAllRebateDefinitionsValid(BookingSheetOrderValidation bookingSheetOrderValidation, SuggestedBookingSheetOrder bookingSheetOrder)
        {
            var result = true;

            if (!bookingSheetOrder.ProductGroups.IsLoaded) { bookingSheetOrder.ProductGroups.LoadItems(); }

            foreach (SuggestedBookingSheetOrderProductGroup bookingSheetOrderProductGroup in bookingSheetOrder.ProductGroups)
            {
                if (!result) { break; }

                if (!bookingSheetOrderProductGroup.RebateDefinitions.IsLoaded) { bookingSheetOrderProductGroup.RebateDefinitions.LoadItems(); }

                foreach (EditableRebateDefinition rebateDefinition in bookingSheetOrderProductGroup.RebateDefinitions)
                {
                    result = rebateDefinition.Validate().Result;

                    if (!result) { break; }
                }
            }

            if (!result)
            {
                bookingSheetOrderValidation.AddFailedValidation(new BookingSheetOrderValidationResult(
                    ValidationResultType.Error, BookingSheetOrderValidationFailure.OneOrMoreValidationsFailed));
            }
        }

        /// <summary>
        /// Same rebate check over the groups of a final suggested order.
        /// </summary>
        private void AreAllRebateDefinitionsValid(BookingSheetOrderValidation bookingSheetOrderValidation, FinalSuggestedBookingSheetOrder bookingSheetOrder)
        {
            var result = true;

            if (!bookingSheetOrder.ProductGroups.IsLoaded) { bookingSheetOrder.ProductGroups.LoadItems(); }

            foreach (ConfirmedSuggestedBookingSheetOrderProductGroup bookingSheetOrderProductGroup in bookingSheetOrder.ProductGroups)
            {
                if (!result) { break; }

                if (!bookingSheetOrderProductGroup.RebateDefinitions.IsLoaded) { bookingSheetOrderProductGroup.RebateDefinitions.LoadItems(); }

                foreach (EditableRebateDefinition rebateDefinition in bookingSheetOrderProductGroup.RebateDefinitions)
                {
                    result = rebateDefinition.Validate().Result;

                    if (!result) { break; }
                }
            }

            if (!result)
            {
                bookingSheetOrderValidation.AddFailedValidation(new BookingSheetOrderValidationResult(
                    ValidationResultType.Error, BookingSheetOrderValidationFailure.OneOrMoreValidationsFailed));
            }
        }

        /// <summary>
        /// Same rebate check over official product groups.
        /// </summary>
        private void AreAllRebateDefinitionsValid(BookingSheetOrderValidation bookingSheetOrderValidation, OfficialBookingSheetOrder bookingSheetOrder)
        {
            var result = true;

            if (!bookingSheetOrder.ProductGroups.IsLoaded) { bookingSheetOrder.ProductGroups.LoadItems(); }

            foreach (OfficialBookingSheetOrderProductGroup bookingSheetOrderProductGroup in bookingSheetOrder.ProductGroups)
            {
                if (!result) { break; }

                if (!bookingSheetOrderProductGroup.RebateDefinitions.IsLoaded) { bookingSheetOrderProductGroup.RebateDefinitions.LoadItems(); }

                foreach (EditableRebateDefinition rebateDefinition in bookingSheetOrderProductGroup.RebateDefinitions)
                {
                    result = rebateDefinition.Validate().Result;

                    if (!result) { break; }
                }
            }

            if (!result)
            {
                bookingSheetOrderValidation.AddFailedValidation(new BookingSheetOrderValidationResult(
                    ValidationResultType.Error, BookingSheetOrderValidationFailure.OneOrMoreValidationsFailed));
            }
        }

        /// <summary>
        /// Adds at most one ContactAndSignatureRequired error.
        /// </summary>
        private void SignatureValidation(BookingSheetOrderValidation bookingSheetOrderValidation, BookingSheetOrder bookingSheetOrder, byte[] contactSignature, string contactName)
        {
            var signatureRequired = bookingSheetOrder.BookingSheetDefinition.SignatureRequired;

            // Only a SuggestedBookingSheetOrder has a SaveStatus here. Every other order type
            // gives null, so the signature is checked only for suggested orders being
            // saved as Final on a definition that requires a signature.
            if (((bookingSheetOrder as SuggestedBookingSheetOrder)?.SaveStatus).Equals(BookingSheetOrderStatus.Final) && signatureRequired)
            {
                // Only null counts as missing here. If either value is null, one error is added;
                // an empty name or an empty byte array passes this test.
                if (contactSignature == null || contactName == null)
                {
                    var bookingSheetOrderValidationResult = new BookingSheetOrderValidationResult(
                        ValidationResultType.Error,
                        BookingSheetOrderValidationFailure.ContactAndSignatureRequired);
                    bookingSheetOrderValidation.AddFailedValidation(bookingSheetOrderValidationResult);
                }
            }
        }

        /// <summary>
        /// Sums ConfirmedRebate per budget and territory pair over filled products that have a
        /// BudgetTerritoryAssignment. Example: products on pair (7, 3) with rebates 100 and null,
        /// and one on (7, 4) with 50, give two entries with spending 100 and 50.
        /// </summary>
        private Dictionary<BudgetPrimaryKey, BudgetParamters> GetBudgets(OfficialBookingSheetOrder officialBookingSheetOrder)
        {
            var budgets = new Dictionary<BudgetPrimaryKey, BudgetParamters>();

            if (!officialBookingSheetOrder.ProductGroups.IsLoaded)
            {
                officialBookingSheetOrder.ProductGroups.LoadItems();
            }

            foreach (OfficialBookingSheetOrderProductGroup productGroup in officialBookingSheetOrder.ProductGroups.FilledProductGroups)
            {
                if (!productGroup.OfficialBookingSheetOrderProducts.IsLoaded)
                {
                    productGroup.OfficialBookingSheetOrderProducts.LoadItems();
                }

                // Products without a BudgetTerritoryAssignment count toward no budget.
                foreach (OfficialBookingSheetOrderProduct product in productGroup.OfficialBookingSheetOrderProducts.FilledProducts.Where(x => x.BudgetTerritoryAssignment != null))
                {
                    var key = new BudgetPrimaryKey(product.BudgetTerritoryAssignment.BudgetInternalId, product.BudgetTerritoryAssignment.TerritoryInternalId);
                    // A repeated pair only adds to the running total, so GetValidationBudget runs
                    // once per pair in each call.
                    if (budgets.ContainsKey(key))
                    {
                        budgets[key].BudgetSpending += product.ConfirmedRebate ?? 0;
                    }
                    else
                    {
                        // The first product on a pair fetches the budget, which reloads or creates
                        // it and subtracts this order's stored commitments before any comparison.
                        var parameters = new BudgetParamters
                        {
                            Budget = GetValidationBudget(officialBookingSheetOrder,
                                product.BudgetTerritoryAssignment.BudgetInternalId, product.BudgetTerritoryAssignment.TerritoryInternalId),
                            BudgetSpending = product.ConfirmedRebate ?? 0
                        };
                        budgets.Add(key, parameters);
                    }
                }
            }

            return budgets;
        }

        /// <summary>
        /// Same totals as the official overload, over suggested product groups and products.
        /// </summary>
        private Dictionary<BudgetPrimaryKey, BudgetParamters> GetBudgets(SuggestedBookingSheetOrder suggestedBookingSheetOrder)
        {
            var budgets = new Dictionary<BudgetPrimaryKey, BudgetParamters>();

            if (!suggestedBookingSheetOrder.ProductGroups.IsLoaded)
            {
                suggestedBookingSheetOrder.ProductGroups.LoadItems();
            }

            foreach (SuggestedBookingSheetOrderProductGroup productGroup in suggestedBookingSheetOrder.ProductGroups.FilledProductGroups)
            {
                if (!productGroup.SuggestedBookingSheetOrderProducts.IsLoaded)
                {
                    productGroup.SuggestedBookingSheetOrderProducts.LoadItems();
                }

                foreach (SuggestedBookingSheetOrderProduct product in productGroup.SuggestedBookingSheetOrderProducts.FilledProducts.Where(x => x.BudgetTerritoryAssignment != null))
                {
                    var key = new BudgetPrimaryKey(product.BudgetTerritoryAssignment.BudgetInternalId, product.BudgetTerritoryAssignment.TerritoryInternalId);
                    if (budgets.ContainsKey(key))
                    {
                        budgets[key].BudgetSpending += product.ConfirmedRebate ?? 0;
                    }
                    else
                    {
                        var parameters = new BudgetParamters
                        {
                            Budget = GetValidationBudget(suggestedBookingSheetOrder,
                                product.BudgetTerritoryAssignment.BudgetInternalId, product.BudgetTerritoryAssignment.TerritoryInternalId),
                            BudgetSpending = product.ConfirmedRebate ?? 0
                        };
                        budgets.Add(key, parameters);
                    }
                }
            }

            return budgets;
        }

        /// <summary>
        /// Same totals for final suggested and confirmed suggested orders, through their shared
        /// interface.
        /// </summary>
        private Dictionary<BudgetPrimaryKey, BudgetParamters> GetBudgets(IConfirmedSuggestedBookingSheetOrder iConfirmedSuggestedBookingSheetOrder)
        {
            var budgets = new Dictionary<BudgetPrimaryKey, BudgetParamters>();

            if (!iConfirmedSuggestedBookingSheetOrder.ProductGroups.IsLoaded)
            {
                iConfirmedSuggestedBookingSheetOrder.ProductGroups.LoadItems();
            }

            foreach (ConfirmedSuggestedBookingSheetOrderProductGroup productGroup in iConfirmedSuggestedBookingSheetOrder.ProductGroups.FilledProductGroups)
            {
                if (!productGroup.ConfirmedSuggestedBookingSheetOrderProducts.IsLoaded)
                {
                    productGroup.ConfirmedSuggestedBookingSheetOrderProducts.LoadItems();
                }

                foreach (ConfirmedSuggestedBookingSheetOrderProduct product in productGroup.ConfirmedSuggestedBookingSheetOrderProducts.FilledProducts.Where(x => x.BudgetTerritoryAssignment != null))
                {
                    var key = new BudgetPrimaryKey(product.BudgetTerritoryAssignment.BudgetInternalId, product.BudgetTerritoryAssignment.TerritoryInternalId);
                    if (budgets.ContainsKey(key))
                    {
                        budgets[key].BudgetSpending += product.ConfirmedRebate ?? 0;
                    }
                    else
                    {
                        var parameters = new BudgetParamters
                        {
                            Budget = GetValidationBudget(iConfirmedSuggestedBookingSheetOrder as BookingSheetOrder,
                                product.BudgetTerritoryAssignment.BudgetInternalId, product.BudgetTerritoryAssignment.TerritoryInternalId),
                            BudgetSpending = product.ConfirmedRebate ?? 0
                        };
                        budgets.Add(key, parameters);
                    }
                }
            }

            return budgets;
        }

        /// <summary>
        /// For each pair, compares the order's rebate total with the budget's free amount and adds
        /// an OverspentBudget result that carries the budget and the overage.
        /// </summary>
        private void ValidationBudgets(BookingSheetOrderValidation bookingSheetOrderValidation, Dictionary<BudgetPrimaryKey, BudgetParamters> budgets)
        {
            foreach (BudgetParamters budgetParameters in budgets.Values)
            {
                // Totals of zero or below are skipped, such as a pair whose products all have a
                // null ConfirmedRebate.
                if (budgetParameters.BudgetSpending > 0)
                {
                    // Overage is spending minus free amount, where free amount is TotalAmount
                    // minus TotalCommitment and TotalSpending. Example: amount 1000, commitment
                    // 300, spending 500 leaves 200 free. An order total of 250 gives 50 over, and
                    // 150 gives -50, which adds nothing.
                    decimal spentFunds = budgetParameters.BudgetSpending - (budgetParameters.Budget.TotalAmount - (budgetParameters.Budget.TotalCommitment + budgetParameters.Budget.TotalSpending));
                    if (spentFunds > 0)
                    {
                        // The same overage is a Warning when the budget allows overspending and an
                        // Error otherwise.
                        if (budgetParameters.Budget.OverspendingAllowed)
                        {
                            bookingSheetOrderValidation.AddFailedValidation(new BookingSheetOrderValidationBudgetResult(
                                ValidationResultType.Warning, BookingSheetOrderValidationFailure.OverspentBudget, budgetParameters.Budget, spentFunds));
                        }
                        else
                        {
                            bookingSheetOrderValidation.AddFailedValidation(new BookingSheetOrderValidationBudgetResult(
                                ValidationResultType.Error, BookingSheetOrderValidationFailure.OverspentBudget, budgetParameters.Budget, spentFunds));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the budget used for checking a pair, with this order's own stored commitments
        /// removed from its TotalCommitment so they are not counted again next to the order's new
        /// rebate totals.
        /// </summary>
        private Budget GetValidationBudget(BookingSheetOrder bookingSheetOrder, int budgetInternalId, int territoryInternalId)
        {
            // SingleOrDefault finds at most one match, because a Budget is only added to the list
            // after this lookup finds none.
            Budget budget = _validationBudgets.SingleOrDefault(x => x.BudgetInternalId == budgetInternalId && x.TerritoryInternalId == territoryInternalId);
            if (budget == null)
            {
                budget = new Budget(budgetInternalId, territoryInternalId);
                _validationBudgets.Add(budget);
            }
            else
            {
                // The subtraction below changes TotalCommitment in place on the cached object.
                // ReloadTotals runs before it on reuse; without it, each call would subtract again
                // from an already reduced figure.
                budget.ReloadTotals();
            }

            // Order types other than the four listed leave the budget totals as loaded.
            switch (bookingSheetOrder.Type)
            {
                case BookingSheetType.Official:
                    BudgetTotalCommitmentOutBookingSheetOrderCommitments((OfficialBookingSheetOrder)bookingSheetOrder, budget);
                    break;
                case BookingSheetType.Suggested:
                    BudgetTotalCommitmentOutBookingSheetOrderCommitments((SuggestedBookingSheetOrder)bookingSheetOrder, budget);
                    break;
                case BookingSheetType.FinalSuggested:
                case BookingSheetType.ConfirmedSuggested:
                    BudgetTotalCommitmentOutBookingSheetOrderCommitments((IConfirmedSuggestedBookingSheetOrder)bookingSheetOrder, budget);
                    break;
            }

            return budget;
        }

        /// <summary>
        /// Subtracts from TotalCommitment the amounts of this order's commitments that belong to
        /// the given budget and territory. It walks all product groups and all products rather than
        /// only filled ones, loading products on demand.
        /// </summary>
        private void BudgetTotalCommitmentOutBookingSheetOrderCommitments(OfficialBookingSheetOrder officialBookingSheetOrder, Budget validationBudget)
        {
            foreach (OfficialBookingSheetOrderProductGroup productGroup in officialBookingSheetOrder.ProductGroups.AllProductGroups)
            {
                if (!productGroup.OfficialBookingSheetOrderProducts.IsLoaded)
                {
                    productGroup.OfficialBookingSheetOrderProducts.LoadItems();
                }

                // Products without a commitment, or with one on another budget or territory, are
                // left out. Example: a matching commitment of 120 lowers a TotalCommitment of 420
                // to 300, and with no match the sum is 0 and nothing changes.
                validationBudget.TotalCommitment -= productGroup.OfficialBookingSheetOrderProducts.AllProducts
                    .Where(x => x.ReadOnlyBookingSheetCommitment != null &&
                        x.ReadOnlyBookingSheetCommitment.Budget.BudgetInternalId == validationBudget.BudgetInternalId &&
                        x.ReadOnlyBookingSheetCommitment.Budget.TerritoryInternalId == validationBudget.TerritoryInternalId)
                    .Sum(x => x.ReadOnlyBookingSheetCommitment.Amount);
            }
        }

        /// <summary>
        /// Same subtraction over suggested product groups.
        /// </summary>
        private void BudgetTotalCommitmentOutBookingSheetOrderCommitments(SuggestedBookingSheetOrder suggestedBookingSheetOrder, Budget validationBudget)
        {
            foreach (SuggestedBookingSheetOrderProductGroup productGroup in suggestedBookingSheetOrder.ProductGroups.AllProductGroups)
            {
                if (!productGroup.SuggestedBookingSheetOrderProducts.IsLoaded)
                {
                    productGroup.SuggestedBookingSheetOrderProducts.LoadItems();
                }

                validationBudget.TotalCommitment -= productGroup.SuggestedBookingSheetOrderProducts.AllProducts
                    .Where(x => x.ReadOnlyBookingSheetCommitment != null &&
                        x.ReadOnlyBookingSheetCommitment.Budget.BudgetInternalId == validationBudget.BudgetInternalId &&
                        x.ReadOnlyBookingSheetCommitment.Budget.TerritoryInternalId == validationBudget.TerritoryInternalId)
                    .Sum(x => x.ReadOnlyBookingSheetCommitment.Amount);
            }
        }

        /// <summary>
        /// Same subtraction for final suggested and confirmed suggested orders.
        /// </summary>
        private void BudgetTotalCommitmentOutBookingSheetOrderCommitments(IConfirmedSuggestedBookingSheetOrder iConfirmedSuggestedBookingSheetOrder, Budget validationBudget)
        {
            foreach (ConfirmedSuggestedBookingSheetOrderProductGroup productGroup in iConfirmedSuggestedBookingSheetOrder.ProductGroups.AllProductGroups)
            {
                if (!productGroup.ConfirmedSuggestedBookingSheetOrderProducts.IsLoaded)
                {
                    productGroup.ConfirmedSuggestedBookingSheetOrderProducts.LoadItems();
                }

                validationBudget.TotalCommitment -= productGroup.ConfirmedSuggestedBookingSheetOrderProducts.AllProducts
                    .Where(x => x.ReadOnlyBookingSheetCommitment != null &&
                        x.ReadOnlyBookingSheetCommitment.Budget.BudgetInternalId == validationBudget.BudgetInternalId &&
                        x.ReadOnlyBookingSheetCommitment.Budget.TerritoryInternalId == validationBudget.TerritoryInternalId)
                    .Sum(x => x.ReadOnlyBookingSheetCommitment.Amount);
            }
        }

        /// <summary>
        /// True when any filled product has a confirmed quantity above zero; a null quantity counts
        /// as zero.
        /// </summary>
        private bool AnyConfirmedQty(SuggestedBookingSheetOrder bookingSheetOrder)
        {
            var anyConfirmedQty = false;
            foreach (SuggestedBookingSheetOrderProductGroup bookingSheetOrderProductGroup in bookingSheetOrder.ProductGroups.FilledProductGroups)
            {
                foreach (SuggestedBookingSheetOrderProduct product in bookingSheetOrderProductGroup.SuggestedBookingSheetOrderProducts.FilledProducts)
                {
                    if ((product.ConfirmedQty ?? 0) > 0)
                    {
                        anyConfirmedQty = true;
                        // Leaves only the inner loop, so later groups are still walked but cannot
                        // change the result.
                        break;
                    }
                }
            }

            return anyConfirmedQty;
        }

        /// <summary>
        /// Same test over the groups of a final suggested order.
        /// </summary>
        private bool AnyConfirmedQty(FinalSuggestedBookingSheetOrder bookingSheetOrder)
        {
            var anyConfirmedQty = false;

            foreach (ConfirmedSuggestedBookingSheetOrderProductGroup bookingSheetOrderProductGroup in bookingSheetOrder.ProductGroups.FilledProducts)
            {
                foreach (ConfirmedSuggestedBookingSheetOrderProduct confirmedSuggestedBookingSheetOrderProduct in bookingSheetOrderProductGroup.ConfirmedSuggestedBookingSheetOrderProducts.FilledProducts)
                {
                    if ((confirmedSuggestedBookingSheetOrderProduct.ConfirmedQty ?? 0) > 0)
                    {
                        anyConfirmedQty = true;
                        break;
                    }
                }
            }

            return anyConfirmedQty;
        }

        /// <summary>
        /// Same test over the groups of a confirmed suggested order.
        /// </summary>
        private bool AnyConfirmedQty(ConfirmedSuggestedBookingSheetOrder bookingSheetOrder)
        {
            var anyConfirmedQty = false;

            foreach (ConfirmedSuggestedBookingSheetOrderProductGroup bookingSheetOrderProductGroup in bookingSheetOrder.ProductGroups.FilledProducts)
            {
                foreach (ConfirmedSuggestedBookingSheetOrderProduct confirmedSuggestedBookingSheetOrderProduct in bookingSheetOrderProductGroup.ConfirmedSuggestedBookingSheetOrderProducts.FilledProducts)
                {
                    if ((confirmedSuggestedBookingSheetOrderProduct.ConfirmedQty ?? 0) > 0)
                    {
                        anyConfirmedQty = true;
                        break;
                    }
                }
            }

            return anyConfirmedQty;
        }

        #endregion Private Methods

        #region Structure

        /// <summary>
        /// Contains non public parameters for commitments connected budget.
        /// </summary>
        private class BudgetParamters
        {
            #region Internal Properties

            /// <summary>
            /// Validation budget.
            /// </summary>
            internal Budget Budget { get; set; }

            /// <summary>
            /// Booking sheet territory budget spending.
            /// </summary>
            internal decimal BudgetSpending { get; set; }

            #endregion Internal Properties
        }

        /// <summary>
        /// Containing non public parameters for booking sheet order product validation.
        /// </summary>
        internal struct BookingSheetOrderProductValidationParameters
        {
            #region Internal Fields

            /// <summary>
            /// Each entry pairs a failure kind with the severity to report. The product checks only
            /// act on ConfirmedQuantityIsDifferentThanSuggestedQuantity entries and copy
            /// ValidationResultType into the result.
            /// </summary>
            internal BookingSheetOrderProductValidationFailure BookingSheetOrderProductValidationFailure;
            internal ValidationResultType ValidationResultType;

            #endregion Internal Fields
        }

        #endregion Structure
    }
}
