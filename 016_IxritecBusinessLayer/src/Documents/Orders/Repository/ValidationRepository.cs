/*
 * Validates an order draft and collects every failed check into one OrderValidation.
 * GetOrderValidation first runs fixed checks: order items through the ValidationManager, mandatory
 * fields, one-time partners, the optional signature check, payer order block, empty payer and
 * campaign limits. It then runs each check named by the order configuration, and finally checks
 * discount budget spending. Configured checks, signature requirement settings, the order type and
 * the customer's sales-team data are cached in fields by InitOrderValidationsIfNeeded, which must
 * run before any code reads them. The campaign collection is loaded on first use and then reused
 * by this instance. GetOrderDraftValidation and GetSignatureMandatoriness reuse parts of the same
 * machinery.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Documents.Orders.Repository
{
    internal class ValidationRepository
    {
        /// <summary>
        /// Selects the draft's temporary items whose quantity is positive or whose reason is the
        /// rejection codelist item, so a rejected row with zero quantity is still validated while
        /// other zero-quantity rows are skipped.
        /// </summary>
        private const string AllTemporaryOrderItemStatement =
            @"
         select TemporaryOrderItem.OrderItemInternalId as OrderItemInternalId,
                TemporaryOrderItem.ProductInternalId as ProductInternalId 
           from TemporaryOrderItem
          where TemporaryOrderItem.OrderInternalId = @OrderInternalId                          
            and (   TemporaryOrderItem.Quantity > 0
                 or TemporaryOrderItem.ReasonCodelistId = @rejectedReasonId)";

        /// <summary>
        /// Created on the first mandatory-field check and reused for later drafts handled by this
        /// instance.
        /// </summary>
        private readonly Lazy<CheckFields> _checkFields;
        /// <summary>
        /// Decides whether any item-level validation exists and validates each order item in
        /// ValidationItems.
        /// </summary>
        private readonly ValidationManager _validationManager;
        /// <summary>
        /// Only stores the manager and prepares the lazy field checker; configuration and customer
        /// data are loaded later, on first validation.
        /// </summary>
        internal ValidationRepository(ValidationManager validationManager)
        {
            _validationManager = validationManager;

            _checkFields = new Lazy<CheckFields>(() =>
            {
                return new CheckFields();
            });
        }
        /// <summary>
        /// Configured checks for the order type in _orderType; null until
        /// InitOrderValidationsIfNeeded first runs.
        /// </summary>
        private IEnumerable<OrderValidationParameters> _orderValidations;
        /// <summary>
        /// Nullable so that null can mean "not loaded yet"; readers take .Value only after
        /// InitOrderValidationsIfNeeded.
        /// </summary>
        private OrderSignatureRequirementParameters? _orderSignatureRequirementParameters;

        /// <summary>
        /// Order type that _orderValidations was loaded for; a draft of another type triggers a
        /// reload.
        /// </summary>
        private CodelistItem _orderType;

        /// <summary>
        /// Customer data for the draft's sales team, read by the delivery-day, PO number and
        /// built-in signature checks.
        /// </summary>
        private CustomerSTData _customerSTData;

        /// <summary>
        /// Loaded once from the first draft passed to ValidationCampaignOrder and reused for later
        /// calls.
        /// </summary>
        private CampaignCollection _campaignCollection;

        /// <summary>
        /// One configured check: its failure kind, whether it reports an error or a warning, and
        /// CustomId, which only the CustomValidation case reads.
        /// </summary>
        internal struct OrderValidationParameters
        {
            internal OrderValidationFailure OrderValidationFailure;
            internal ValidationResultType ValidationResultType;
            internal string CustomId;
        }

        /// <summary>
        /// Results accumulate in one OrderValidation, so one draft can yield several failures,
        /// errors and warnings mixed; includeSignatureConfiguration only decides whether a missing
        /// signature is checked.
        /// </summary>
        internal OrderValidation GetOrderValidation(OrderDraft orderDraft, bool includeSignatureConfiguration)
        {
            var orderValidation = new OrderValidation();

            // Adds at most one combined result for all items, however many items fail.
            ValidationItems(orderDraft, orderValidation);
            ValidationMandatoryFieldHasNoValue(orderDraft, orderValidation, ValidationResultType.Error);

            ValidationPartnersMandatoryHasNoValue(orderDraft, orderValidation, ValidationResultType.Error);

            if (includeSignatureConfiguration)
            {
                // Calls InitOrderValidationsIfNeeded itself, because it runs before the shared
                // call below.
                ValidationSignatureIsMandatory(orderDraft, orderValidation);
            }

            // Must come before the loop over _orderValidations and before any check that reads
            // _customerSTData, because both stay null or stale until this call.
            InitOrderValidationsIfNeeded(orderDraft);
            ValidationPayerIsOrderBlocked(orderDraft, orderValidation);
            ValidateEmptyPayer(orderDraft, orderValidation);
            ValidationCampaignOrder(orderDraft, orderValidation, ValidationResultType.Error);

            foreach (var orderValidationParameters in _orderValidations)
            {

                // Each configured entry maps to one check and passes its configured result type;
                // failure kinds without a case here are skipped silently.
                switch (orderValidationParameters.OrderValidationFailure)
                {
                    case OrderValidationFailure.DeliveryDateInThePastIsNotAllowed:
                        ValidationDeliveryDateInThePastIsNotAllowed(orderDraft, orderValidation, orderValidationParameters.ValidationResultType);
                        break;
                    case OrderValidationFailure.DeliveryDateBeyondDeliveryDaysForCustomer:
                        ValidationDeliveryDateBeyondDeliveryDaysForCustomer(orderDraft, orderValidation, orderValidationParameters.ValidationResultType);
                        break;
                    case OrderValidationFailure.DisallowToCreateOrderForCustomerWithCreditBlock:
                        ValidationDisallowToCreateOrderForCustomerWithCreditBlock(orderDraft, orderValidation, orderValidationParameters.ValidationResultType);
                        break;
                    case OrderValidationFailure.DisallowDeliveryDateForNonWorkingDaysAndWeekends:
                        ValidationDisallowDeliveryDateForNonWorkingDaysAndWeekends(orderDraft, orderValidation, orderValidationParameters.ValidationResultType);
                        break;
                    case OrderValidationFailure.CustomValidation:
                        ValidationCustomValidation(orderDraft, orderValidation, orderValidationParameters.CustomId, orderValidationParameters.ValidationResultType);
                        break;
                    case OrderValidationFailure.DisallowEmptyPONumberForCustomersWithMandatoryPONumber:
                        ValidationDisallowEmptyPONumberForCustomersWithMandatoryPONumber(orderDraft, orderValidation, orderValidationParameters.ValidationResultType);
                        break;
                }
            }

            // Only items matched by the budget discount filter are loaded, so budget spending
            // below covers those rows alone.
            var orderItemCollection = new EditableOrderItemCollection(orderDraft);
            var orderItemCollectionFilterBuilder = new OrderItemCollectionFilterBuilder();

            orderItemCollectionFilterBuilder.FilterOrderItemsWithBudgetDiscount();
            orderItemCollection.LoadItems(orderItemCollectionFilterBuilder);

            var budgetSpendingCollection = new BudgetSpendingCollection(orderDraft, true);
            budgetSpendingCollection.LoadItemsWithCommitment(orderItemCollection);

            // Allowed spendings feed both the zero-budget check and the overspending check;
            // disallowed ones only produce the secondary-territory error.
            var budgetSpendings = budgetSpendingCollection.Where(x => x.IsSpendingAllowed).ToList();
            // A spending against a budget whose total is zero means no budget was allocated; one
            // such budget is enough for a single error.
            if (budgetSpendings.Where(x => x.Budget.TotalAmount == 0).ToList().Count > 0)
            {
                orderValidation.AddFailedValidation(new OrderValidationResult(ValidationResultType.Error, OrderValidationFailure.DiscountBudgtNotAllocatedForTerritory));
            }

            if (budgetSpendingCollection.Any(x => x.IsSpendingAllowed == false))
            {
                orderValidation.AddFailedValidation(new OrderValidationResult(ValidationResultType.Error, OrderValidationFailure.SpendingBudgedNotAllowedForSecondaryTerritoryUser));
            }

            foreach (var budgetSpending in budgetSpendings)
            {
                // Totals are refreshed here so that the overspending filter below reads current
                // commitment and spending; the zero-total check above ran before this refresh.
                budgetSpending.Budget.ReloadTotals();
            }

            // Available amount is TotalAmount plus what this draft had originally spent from the
            // budget, minus commitment and spending. Example: total 1000, original 100, commitment
            // 600, spending 300 gives 200 available, so an Amount of 250 is flagged; zero amounts
            // are never flagged.
            var budgetSpendingsWithNotAllowedOverspending = budgetSpendings
                .Where(x => x.Amount != 0 && x.Budget.TotalAmount + orderDraft.GetOriginalTotalSpentAmount(x.Budget) - (x.Budget.TotalCommitment + x.Budget.TotalSpending) < x.Amount)
                .ToList();

            // Only one OverspentBudget result is added: an error when any flagged budget forbids
            // overspending, otherwise a warning when all flagged budgets allow it.
            if (budgetSpendingsWithNotAllowedOverspending.Any(x => x.Budget.OverspendingAllowed == false))
            {
                orderValidation.AddFailedValidation(new OrderValidationResult(ValidationResultType.Error, OrderValidationFailure.OverspentBudget));
            }
            else if (budgetSpendingsWithNotAllowedOverspending.Any(x => x.Budget.OverspendingAllowed == true))
            {
                orderValidation.AddFailedValidation(new OrderValidationResult(ValidationResultType.Warning, OrderValidationFailure.OverspentBudget));
            }

            return orderValidation;
        }

        /// <summary>
        /// Needs _customerSTData from InitOrderValidationsIfNeeded; fails only when the PO number
        /// is null or empty and the customer's sales-team data marks it mandatory.
        /// </summary>
        private void ValidationDisallowEmptyPONumberForCustomersWithMandatoryPONumber(OrderDraft orderDraft, OrderValidation result, ValidationResultType validationResultType)
        {
            if (string.IsNullOrEmpty(orderDraft.OrderPONumber) && _customerSTData.DocumentPONumberIsMandatory)
            {
                var validationFailure = new OrderValidationResult(validationResultType, OrderValidationFailure.DisallowEmptyPONumberForCustomersWithMandatoryPONumber);
                result.AddFailedValidation(validationFailure);
            }
        }

        /// <summary>
        /// Runs only the mandatory-field and one-time partner checks as errors, and touches none of
        /// the cached configuration or customer data.
        /// </summary>
        internal OrderValidation GetOrderDraftValidation(OrderDraft orderDraft)
        {
            var orderValidation = new OrderValidation();

            ValidationMandatoryFieldHasNoValue(orderDraft, orderValidation, ValidationResultType.Error);

            ValidationPartnersMandatoryHasNoValue(orderDraft, orderValidation, ValidationResultType.Error);

            return orderValidation;
        }

        /// <summary>
        /// NoSignature gives NotAllowed. Otherwise the result is Mandatory when either the built-in
        /// rule or the custom SQL rule says so, and Optional when neither does.
        /// </summary>
        internal OrderSignatureMandatoriness GetSignatureMandatoriness(OrderDraft orderDraft)
        {
            InitOrderValidationsIfNeeded(orderDraft);

            var orderSignatureRequirementParameters = _orderSignatureRequirementParameters.Value;

            if (orderSignatureRequirementParameters.SignatureRequirement == OrderSignatureRequirement.NoSignature)
            {
                return OrderSignatureMandatoriness.NotAllowed;
            }

            // The custom SQL rule runs only when the built-in rule is false and the requirement is
            // Custom, because of short-circuit evaluation.
            return IsBuiltInSignatureMandatory(orderSignatureRequirementParameters) || IsCustomSignatureMandatory(orderDraft, orderSignatureRequirementParameters) ? OrderSignatureMandatoriness.Mandatory : OrderSignatureMandatoriness.Optional;
        }

        /// <summary>
        /// The combined result starts as a warning and is created only when the first failing item
        /// is met, so a draft with no failing items adds nothing.
        /// </summary>
        private void ValidationItems(OrderDraft orderDraft, OrderValidation orderValidation)
        {
            OrderValidationItemsFailedResult orderValidationItemsFailedResult = null;
            if (_validationManager.IsAnyOrderItemValidation())
            {
                // The temporary order id is sent as a string parameter and the rejection codelist
                // id is sent as an int for @rejectedReasonId.
                using (DbDataReader dr = DatabaseContext.Current.Database.ExecuteQuery(AllTemporaryOrderItemStatement
                    , true
                    , new DbStringParameter("OrderInternalId", orderDraft.TemporaryOrderInternalId, true)
                    , new DbIntParameter("rejectedReasonId", (int)CodelistItemId.OrderRowRejectionReason)))
                {
                    // navezo na bazu nazaj in vsaki posamezni izdelek validiram        
                    foreach (var row in dr)
                    {
                        // A null item id is passed to the manager as 0; the product id is passed
                        // as read, null included.
                        var orderItemValidation = _validationManager.GetOrderItemValidation(row.GetIntValue("OrderItemInternalId") ?? 0, row.GetIntValue("ProductInternalId"));

                        // če je na izdelku kakršnakoli validacija, jo prikažem kot 1 validacijo
                        if (orderItemValidation.FailedValidations.Any())
                        {
                            if (orderValidationItemsFailedResult == null)
                            {
                                orderValidationItemsFailedResult = new OrderValidationItemsFailedResult(ValidationResultType.Warning, OrderValidationFailure.OneOrMoreOrderItemValidationsFailed);
                                // The result is added before its counts are set; later changes to
                                // the same object still show in orderValidation.
                                orderValidation.AddFailedValidation(orderValidationItemsFailedResult);
                            }

                            // Counts items, not failures. Example: item A has only a warning, B
                            // has an error and a warning, C passes, giving type Error, ErrorCount
                            // 1 and WarningCount 2.
                            if (orderItemValidation.FailedValidations.Any(x => x.Type.Equals(ValidationResultType.Error)))
                            {
                                // Once any item has an error, the combined result stays an error
                                // for the rest of the loop.
                                orderValidationItemsFailedResult.Type = ValidationResultType.Error;
                                orderValidationItemsFailedResult.ErrorCount++;
                            }

                            if (orderItemValidation.FailedValidations.Any(x => x.Type.Equals(ValidationResultType.Warning)))
                            {
                                orderValidationItemsFailedResult.WarningCount++;
                            }
                        }
                    }
                }
            }
        }

        private void ValidationMandatoryFieldHasNoValue(OrderDraft orderDraft, OrderValidation orderValidation, ValidationResultType validationResultType)
        {
            // The field rules themselves live in CheckFields; this method only turns a false
            // result into one MandatoryFieldHasNoValue entry.
            if (!_checkFields.Value.AreMandatoryFieldsFilled(orderDraft))
            {
                var validationFailure = new OrderValidationResult(validationResultType, OrderValidationFailure.MandatoryFieldHasNoValue);
                orderValidation.AddFailedValidation(validationFailure);
            }
        }

        private void ValidationSignatureIsMandatory(OrderDraft orderDraft, OrderValidation orderValidation)
        {
            // A draft that already carries a signature passes without loading any signature
            // configuration.
            if (orderDraft.Signature == null)
            {
                InitOrderValidationsIfNeeded(orderDraft);

                var orderSignatureRequirementParameters = _orderSignatureRequirementParameters.Value;

                // Uses the same rule as GetSignatureMandatoriness, but the failure is always an
                // error whatever the configured result type.
                if (IsBuiltInSignatureMandatory(orderSignatureRequirementParameters) || IsCustomSignatureMandatory(orderDraft, orderSignatureRequirementParameters))
                {
                    var validationFailure = new OrderValidationResult(ValidationResultType.Error, OrderValidationFailure.SignatureIsMandatory);
                    orderValidation.AddFailedValidation(validationFailure);
                }
            }
        }


        private void ValidationPayerIsOrderBlocked(OrderDraft orderDraft, OrderValidation orderValidation)
        {
            // Only a payer of the Customer type is cast and checked; a null payer or another
            // customer-info type passes.
            if (orderDraft.Payer != null && orderDraft.Payer.Type == CustomerInfoType.Customer && ((Customer)orderDraft.Payer).GetSTData(orderDraft.SalesTeam).HasOrdersBlocked)
            {
                var validationFailure = new OrderValidationResult(ValidationResultType.Error, OrderValidationFailure.PayerWithOrderBlock);
                orderValidation.AddFailedValidation(validationFailure);
            }
        }

        private void ValidationDeliveryDateInThePastIsNotAllowed(OrderDraft orderDraft, OrderValidation orderValidation, ValidationResultType validationResultType)
        {
            // A missing delivery date fails too. Only calendar dates are compared, so any time
            // today passes.
            if (!orderDraft.DeliveryDate.HasValue || orderDraft.DeliveryDate.Value.Date < CurrentDateTime.Instance.Get().Date)
            {
                var validationFailure = new OrderValidationResult(validationResultType, OrderValidationFailure.DeliveryDateInThePastIsNotAllowed);
                orderValidation.AddFailedValidation(validationFailure);
            }
        }

        /// <summary>
        /// A missing delivery date passes here, because the past-date check already covers it.
        /// </summary>
        private void ValidationDeliveryDateBeyondDeliveryDaysForCustomer(OrderDraft orderDraft, OrderValidation orderValidation, ValidationResultType validationResultType)
        {
            if (orderDraft.DeliveryDate.HasValue)
            {
                // Fails when the customer's flag for the delivery date's weekday is false.
                // Example: a Saturday date with IsDeliveryDayAlsoOnSaturday false fails, while the
                // other six flags do not matter.
                if ((DayOfWeek.Monday == orderDraft.DeliveryDate.Value.DayOfWeek && _customerSTData.IsDeliveryDayAlsoOnMonday == false) ||
                    (DayOfWeek.Tuesday == orderDraft.DeliveryDate.Value.DayOfWeek && _customerSTData.IsDeliveryDayAlsoOnTuesday == false) ||
                    (DayOfWeek.Wednesday == orderDraft.DeliveryDate.Value.DayOfWeek && _customerSTData.IsDeliveryDayAlsoOnWednesday == false) ||
                    (DayOfWeek.Thursday == orderDraft.DeliveryDate.Value.DayOfWeek && _customerSTData.IsDeliveryDayAlsoOnThursday == false) ||
                    (DayOfWeek.Friday == orderDraft.DeliveryDate.Value.DayOfWeek && _customerSTData.IsDeliveryDayAlsoOnFriday == false) ||
                    (DayOfWeek.Saturday == orderDraft.DeliveryDate.Value.DayOfWeek && _customerSTData.IsDeliveryDayAlsoOnSaturday == false) ||
                    (DayOfWeek.Sunday == orderDraft.DeliveryDate.Value.DayOfWeek && _customerSTData.IsDeliveryDayAlsoOnSunday == false))
                {

                    var validationFailure = new OrderValidationResult(validationResultType, OrderValidationFailure.DeliveryDateBeyondDeliveryDaysForCustomer);
                    orderValidation.AddFailedValidation(validationFailure);
                }
            }
        }

        private void ValidationDisallowToCreateOrderForCustomerWithCreditBlock(OrderDraft orderDraft, OrderValidation orderValidation, ValidationResultType validationResultType)
        {
            // Payer partners are loaded only if not loaded yet, because the second case below
            // counts them.
            var payerPartners = orderDraft.Customer.GetSTData(orderDraft.SalesTeam).PayerPartners;
            if (!payerPartners.IsLoaded)
            {
                payerPartners.LoadItems();
            }

            // Because && binds tighter than ||, there are two failing cases: a chosen Customer
            // payer that is credit blocked, or no payer, no payer partners and a credit-blocked
            // customer.
            if (orderDraft.Payer != null && orderDraft.Payer.Type == CustomerInfoType.Customer && ((Customer)orderDraft.Payer).IsCreditBlocked
                || orderDraft.Payer == null && payerPartners.Count == 0 && orderDraft.Customer.IsCreditBlocked)
            {

                var validationFailure = new OrderValidationResult(validationResultType, OrderValidationFailure.DisallowToCreateOrderForCustomerWithCreditBlock);
                orderValidation.AddFailedValidation(validationFailure);
            }
        }

        private void ValidationDisallowDeliveryDateForNonWorkingDaysAndWeekends(OrderDraft orderDraft, OrderValidation orderValidation, ValidationResultType validationResultType)
        {
            if (orderDraft.DeliveryDate.HasValue)
            {
                var deliveryDateCalculator = new DeliveryDateCalculator();
                // Takes the first default delivery date entry of type BuiltInDeliveryDate, and
                // only its SkipDays is passed to the calculator.
                var defaultDeliveryDateParameters = orderDraft.OrderConfigurationRepository.Value.GetDefaultDeliveryDate().FirstOrDefault(x => x.Type == "BuiltInDeliveryDate");

                // The weekend and non-working-day rules are applied by DeliveryDateCalculator for
                // the draft's user; this method only reports its false result.
                if (!deliveryDateCalculator.CanDeliverOnDayConsideringWeekendsAndNonWorkingDays(orderDraft.DeliveryDate.Value, defaultDeliveryDateParameters.SkipDays, orderDraft.User))
                {

                    var validationFailure = new OrderValidationResult(validationResultType, OrderValidationFailure.DisallowDeliveryDateForNonWorkingDaysAndWeekends);
                    orderValidation.AddFailedValidation(validationFailure);
                }
            }
        }

        private void ValidationCustomValidation(OrderDraft orderDraft, OrderValidation orderValidation, string customId, ValidationResultType validationResultType)
        {
            // An unknown customId gives null, and then nothing is added.
            var orderCustomValidationSqlParameters = orderDraft.OrderConfigurationRepository.Value.GetCustomOrderValidation(customId);

            if (orderCustomValidationSqlParameters != null)
            {
                using (DbDataReaderRow dbDataReaderRow = orderDraft.OrderConfigurationRepository.Value.GetResultCustomSqlStatement(orderCustomValidationSqlParameters.SqlStatement))
                {
                    // No row passes; a row fails when the configured field reads as anything other
                    // than "0".
                    if (dbDataReaderRow != null && dbDataReaderRow.GetStringValue(orderCustomValidationSqlParameters.SqlField, true) != "0")
                    {
                        // Macros in the configured message are replaced with values from the same
                        // result row, so the message can show the numbers that made the check
                        // fail.
                        string resultValidation = orderDraft.OrderConfigurationRepository.Value.ReplaceMacroValidation(orderCustomValidationSqlParameters.Text, dbDataReaderRow);

                        var validationFailure = new OrderValidationResult(validationResultType, OrderValidationFailure.CustomValidation, customId, resultValidation, GetOrderCustomValidationNavigationActionType(orderCustomValidationSqlParameters.NavigationAction));
                        orderValidation.AddFailedValidation(validationFailure);
                    }
                }
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive. Null, blank or unknown names all give None, as in
        /// "orderrows" giving None.
        /// </summary>
        private OrderCustomValidationNavigationActionType GetOrderCustomValidationNavigationActionType(string navigationAction)
        {
            var result = OrderCustomValidationNavigationActionType.None;
            if (!string.IsNullOrWhiteSpace(navigationAction))
            {
                switch (navigationAction)
                {
                    case "OrderHeaderDiscounts":
                        result = OrderCustomValidationNavigationActionType.OrderHeaderDiscounts;
                        break;
                    case "OrderHeaderOverview":
                        result = OrderCustomValidationNavigationActionType.OrderHeaderOverview;
                        break;
                    case "OrderRows":
                        result = OrderCustomValidationNavigationActionType.OrderRows;
                        break;
                }
            }
            return result;
        }

        private void InitOrderValidationsIfNeeded(OrderDraft orderDraft)
        {
            // The configured checks are reloaded for the first draft and whenever the draft's
            // order type differs from the cached one.
            if (_orderValidations == null || orderDraft.Type != _orderType)
            {
                _orderValidations = orderDraft.OrderConfigurationRepository.Value.GetOrderValidations();
                _orderType = orderDraft.Type;
            }

            if (_orderSignatureRequirementParameters == null || orderDraft.Type != _orderType)
            {
                _orderSignatureRequirementParameters = orderDraft.OrderConfigurationRepository.Value.GetOrderSignatureRequirementParameters();
            }

            // Customer sales-team data is fetched again only when nothing is cached or the sales
            // team id differs; otherwise the cached data is kept.
            _customerSTData = _customerSTData == null || _customerSTData.SalesTeam.SalesTeamInternalId != orderDraft.SalesTeam.SalesTeamInternalId ? orderDraft.Customer.GetSTData(orderDraft.SalesTeam) : _customerSTData;
        }

        /// <summary>
        /// The partners are checked in a fixed order, and checking stops at the first invalid one;
        /// several invalid partners still add only one failure.
        /// </summary>
        private void ValidationPartnersMandatoryHasNoValue(OrderDraft orderDraft, OrderValidation orderValidation, ValidationResultType validationResultType)
        {
            bool isValid = true;

            if (orderDraft.OneTimeCustomer != null)
            {
                // A separate one-time customer on the draft is validated first, before the partner
                // roles that may hold one-time customers.
                isValid = orderDraft.OneTimeCustomer.Validate().Result;
            }

            if (isValid && orderDraft.BillTo is OneTimeCustomer)
            {
                isValid = ((OneTimeCustomer)orderDraft.BillTo).Validate().Result;
            }

            if (isValid && orderDraft.Payer is OneTimeCustomer)
            {
                isValid = ((OneTimeCustomer)orderDraft.Payer).Validate().Result;
            }

            if (isValid && orderDraft.ShipTo is OneTimeCustomer)
            {
                isValid = ((OneTimeCustomer)orderDraft.ShipTo).Validate().Result;
            }

            if (!isValid)
            {
                var validationFailure = new OrderValidationResult(validationResultType, OrderValidationFailure.OneOrMoreOneTimePartnerValidationsFailed);
                orderValidation.AddFailedValidation(validationFailure);
            }
        }

        /// <summary>
        /// Returns false when no custom requirement exists for the CustomId or the statement
        /// returns no row; otherwise returns the boolean read from the configured field.
        /// </summary>
        private bool ExecuteCustomSignatureRequirementStatement(OrderDraft orderDraft, OrderSignatureRequirementParameters orderSignatureRequirementParameters)
        {
            bool executeCustomSignatureRequirementStatement = false;

            var orderCustomSqlParameters = orderDraft.OrderConfigurationRepository.Value.GetCustomOrderSignatureRequirement(orderSignatureRequirementParameters.CustomId);
            if (orderCustomSqlParameters.HasValue)
            {
                using (DbDataReaderRow dbDataReaderRow = orderDraft.OrderConfigurationRepository.Value.GetResultCustomSqlStatement(orderCustomSqlParameters.Value.SqlStatement))
                {
                    if (dbDataReaderRow != null)
                    {
                        executeCustomSignatureRequirementStatement = dbDataReaderRow.GetBoolValue(orderCustomSqlParameters.Value.SqlField).Value;
                    }
                }
            }

            return executeCustomSignatureRequirementStatement;
        }

        /// <summary>
        /// Mandatory always requires a signature, and BaseOnCustomer requires one only when the
        /// customer's sales-team data says so; &amp;&amp; binds first, so the customer flag matters
        /// only for BaseOnCustomer.
        /// </summary>
        private bool IsBuiltInSignatureMandatory(OrderSignatureRequirementParameters orderSignatureRequirementParameters)
        {
            return orderSignatureRequirementParameters.SignatureRequirement == OrderSignatureRequirement.Mandatory
                   || orderSignatureRequirementParameters.SignatureRequirement == OrderSignatureRequirement.BaseOnCustomer && _customerSTData.DocumentSignatureIsMandatory;
        }

        /// <summary>
        /// The custom SQL statement is executed only when the requirement is Custom, because of
        /// short-circuit evaluation.
        /// </summary>
        private bool IsCustomSignatureMandatory(OrderDraft orderDraft, OrderSignatureRequirementParameters orderSignatureRequirementParameters)
        {
            return orderSignatureRequirementParameters.SignatureRequirement == OrderSignatureRequirement.Custom && ExecuteCustomSignatureRequirementStatement(orderDraft, orderSignatureRequirementParameters);
        }

        /// <summary>
        /// Only campaigns that the draft's campaign repository reports as applied are checked; each
        /// check can add failures that name their campaign.
        /// </summary>
        private void ValidationCampaignOrder(OrderDraft orderDraft, OrderValidation orderValidation, ValidationResultType validationResultType)
        {
            if (_campaignCollection == null)
            {
                _campaignCollection = new CampaignCollection(orderDraft);
                _campaignCollection.LoadItems();
            }

            foreach (Campaign campaign in _campaignCollection)
            {
                if (orderDraft.CampaignOrderRepository.IsAppliedCampaign(campaign))
                {
                    int currentCustomerCount = 0;
                    // The allowed product count may be null; a null count stays null through the
                    // cap below, since the lifted comparison then is false.
                    int? maxProductCampaignCount = orderDraft.CampaignOrderRepository.GetMaxCampaignProduct(campaign);

                    if (campaign.MaximalUsagePerCustomer != null)
                    {
                        currentCustomerCount = campaign.GetNumberOfUsesPerCustomer(orderDraft.Customer);

                        // Caps the count at the uses left for this customer. Example: limit 5,
                        // used 3, allowed 4 gives 3 + 4 = 7 > 5, so the count becomes 2.
                        if (currentCustomerCount + maxProductCampaignCount > campaign.MaximalUsagePerCustomer)
                        {
                            maxProductCampaignCount = campaign.MaximalUsagePerCustomer - currentCustomerCount;
                        }
                    }

                    // A campaign applied with zero quantity reports ZeroCampaignProducts and skips
                    // the over-limit and usage checks.
                    if (orderDraft.CampaignOrderRepository.GetCampaignProductTotalQty(campaign) == 0)
                    {
                        var validationFailure = new OrderValidationResult(validationResultType, OrderValidationFailure.ZeroCampaignProducts);
                        validationFailure.Campaign = campaign;
                        orderValidation.AddFailedValidation(validationFailure);
                    }
                    else
                    {
                        // Zero means no use is left. Example: limit 5 and 5 used caps the count to
                        // 0, which fails here, and the usage check below fails too.
                        if (maxProductCampaignCount == 0)
                        {
                            var validationFailure = new OrderValidationResult(validationResultType, OrderValidationFailure.MoreCampaignProductsThanPossible);
                            validationFailure.Campaign = campaign;
                            orderValidation.AddFailedValidation(validationFailure);
                        }
                        else if (campaign.Type == CampaignType.Multiplicated)
                        {
                            // Preverimo število posamičnih izdelkov kampanije ki jih lahko še koristimo
                            int noOfProductCampaign = 0;
                            // Each product group with quantity counts as ceil(quantity /
                            // MaximalQuantity) uses, or 1 use when the group has no maximum.
                            var campaignGroups = new CampaignProductGroupCollection(campaign);
                            campaignGroups.LoadItems();
                            foreach (CampaignProductGroup group in campaignGroups)
                            {
                                decimal productCount = orderDraft.CampaignOrderRepository.GetCampaignProductTotalQty(campaign, group);
                                if (productCount > 0)
                                {
                                    int divide;
                                    if (group.MaximalQuantity != null)
                                    {
                                        divide = (int)Math.Ceiling(productCount / group.MaximalQuantity.Value);
                                    }
                                    else
                                    {
                                        divide = 1;
                                    }
                                    // OneGroup adds the uses of all groups, and AllGroups takes
                                    // the largest. Example: quantity 7 with maximum 3 gives 3 uses
                                    // and quantity 2 with maximum 5 gives 1, so OneGroup counts 4
                                    // and AllGroups counts 3.
                                    if (campaign.FulfillmentUsageType.Equals(CampaignFulfillmentUsageType.OneGroup))
                                    {
                                        noOfProductCampaign += divide;
                                    }
                                    else if (campaign.FulfillmentUsageType.Equals(CampaignFulfillmentUsageType.AllGroups))
                                    {
                                        noOfProductCampaign = divide > noOfProductCampaign ? divide : noOfProductCampaign;
                                    }
                                }
                            }

                            // Če je več kot je še dovoljenja jih lahko uporabimo, je prišlo do prekoračitve
                            if (noOfProductCampaign > (maxProductCampaignCount ?? 1))
                            {
                                var validationFailure = new OrderValidationResult(validationResultType, OrderValidationFailure.MoreCampaignProductsThanPossible);                           
                                validationFailure.Campaign = campaign;
                                orderValidation.AddFailedValidation(validationFailure);
                            }
                        }
                        else
                        {
                            // Preverimo število scale paketov ki jih lahko še koristimo
                            var campaignGroups = new CampaignConditionGroupCollection(campaign);
                            campaignGroups.LoadItems();
                            foreach (CampaignConditionGroup group in campaignGroups)
                            {
                                // A null maximum scale quantity counts as 0, so any positive
                                // scaled quantity in that group fails.
                                int maxActualQuantity = orderDraft.CampaignOrderRepository.GetMaxActualScaleQuantity(campaign, group) ?? 0;
                                if (orderDraft.CampaignOrderRepository.GetScaledCampaignTotalQty(campaign, group.ScaleCampaignGroup) > maxActualQuantity)
                                {
                                    var validationFailure = new OrderValidationResult(validationResultType, OrderValidationFailure.MoreCampaignProductsThanPossible);
                                    validationFailure.Campaign = campaign;
                                    orderValidation.AddFailedValidation(validationFailure);
                                    // Stops at the first group over its maximum, so a scale
                                    // campaign adds at most one such failure.
                                    break;
                                }
                            }
                        }

                        // Runs after the quantity checks and can add a second failure for the same
                        // campaign when the customer's recorded uses already reach the limit.
                        if (campaign.MaximalUsagePerCustomer != null && currentCustomerCount >= campaign.MaximalUsagePerCustomer)
                        {
                            var validationFailure = new OrderValidationResult(validationResultType, OrderValidationFailure.MaximalUsageOfCampaignHasBeenReached);
                            validationFailure.Campaign = campaign;
                            orderValidation.AddFailedValidation(validationFailure);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// CustomId is read only when SignatureRequirement is Custom, to find the custom SQL
        /// statement.
        /// </summary>
        internal struct OrderSignatureRequirementParameters
        {
            internal OrderSignatureRequirement SignatureRequirement;
            internal string CustomId;
        }

        /// <summary>
        /// Each configured order-entry check of the credit-block kind runs the empty-payer check
        /// with its own result type; two such entries would add two failures.
        /// </summary>
        private void ValidateEmptyPayer(OrderDraft orderDraft, OrderValidation result)
        {
            var orderConfiguationRepository = orderDraft.OrderConfigurationRepository.Value;
            var validations = orderConfiguationRepository.GetOrderEntryValidations();

            foreach (var validation in validations)
            {
                if (validation.OrderValidationFailure == OrderEntryValidationFailure.CreateDocumentsForCustomersWithCreditBlock)
                {
                    ValidateEmptyPayer(orderDraft, result, validation.ValidationResultType);
                }
            }
        }

        /// <summary>
        /// Covers the credit-blocked customer who has payer partners but no payer chosen on the
        /// draft; with no partners, the credit-block check earlier in this class handles the case.
        /// </summary>
        private void ValidateEmptyPayer(OrderDraft orderDraft, OrderValidation orderValidation, ValidationResultType validationResultType)
        {
            if (orderDraft.Customer.IsCreditBlocked)
            {

                var payerPartners = orderDraft.Customer.GetSTData(orderDraft.SalesTeam).PayerPartners;

                if (!payerPartners.IsLoaded)
                {
                    payerPartners.LoadItems();
                }

                if (orderDraft.Payer == null && payerPartners.Count > 0)
                {
                    var validationFailure = new OrderValidationResult(validationResultType, OrderValidationFailure.EmptyPayer);
                    orderValidation.AddFailedValidation(validationFailure);
                }
            }
        }

        /// <summary>
        /// Holds one order-entry check: its failure kind, whether it reports an error or a warning,
        /// and a custom id.
        /// </summary>
        internal struct OrderEntryValidationParameters
        {
            internal OrderEntryValidationFailure OrderValidationFailure;
            internal ValidationResultType ValidationResultType;
            internal string CustomId;
        }
    }
}
