/*
 * Checks a payment that is being edited and collects every failed rule into one PaymentValidation,
 * rather than stopping at the first failure. First, item values are compared with their maximums.
 * When a payment method is set, its method-specific requirements are checked, and for checks the
 * number is validated. Budget overspending and the paid amount's min/max range are checked in
 * every case. The daily limit is checked only when the customer has one. Each failure carries an
 * Error or Warning level, and only the budget check can produce a Warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.PrimaryKeys;
using Ixritec.BusinessLayer.Payments;
using Ixritec.BusinessLayer.Budgets;

namespace Ixritec.BusinessLayer.Payments.Repository
{
    internal class ValidationRepository
    {
        internal PaymentValidation GetPaymentValidation(EditablePayment editablePayment)
        {

            PaymentValidation result = new PaymentValidation();
            ValidationPaymentBookingSheetItems(result, ValidationResultType.Error, editablePayment);
            ValidationPaymentCompensatedItems(result, ValidationResultType.Error, editablePayment);
            // This returns true when a payment method is present, so the checks that read
            // PaymentMethod run only when it is not null. Without this gate, the signature check
            // would fail on a missing method.
            if (ValidationPaymentMethodHasNoValue(result, ValidationResultType.Error, editablePayment))
            {
                if (editablePayment.PaymentMethod.Type == PaymentMethodTypes.Check)
                {
                    // Type Check is treated as a CheckPaymentMethod instance.
                    CheckPaymentMethod checkPaymentMethod = (CheckPaymentMethod)editablePayment.PaymentMethod;

                    // The duplicate and length checks run only when this returns true, meaning a
                    // non-blank number was entered. Both checks read Number, so they never see a
                    // blank value.
                    if (ValidationCheckNumberIsMandatoryForCheckPaymentType(result, ValidationResultType.Error, checkPaymentMethod))
                    {
                        ValidationCheckNumberHasBeenAlreadyUsedInOtherPayment(result, ValidationResultType.Error, checkPaymentMethod);
                        ValidationCheckNumberLengthIsBetweenMinAndMaxValues(result, ValidationResultType.Error, checkPaymentMethod);
                    }
                }
                ValidationCheckPhotoIsMandatory(result, ValidationResultType.Error, editablePayment);
                ValidationCheckBankNameIsMandatory(result, ValidationResultType.Error, editablePayment);

                ValidationContactSignatureOrContactNameIsMandatory(result, ValidationResultType.Error, editablePayment);

            }

            // These checks run even without a payment method. The range check skips itself in that
            // case.
            ValidationBudgets(result, editablePayment);
            ValidationValuePaidInPaymentIsBetweenMinAndMaxValues(result, ValidationResultType.Error, editablePayment);


            if (editablePayment.Customer.PaymentLimit != null)
            {
                ValidationPaymentDayLimit(result, editablePayment);
            }


            return result;
        }

        /// <summary>
        /// Adds this customer's historical payments that are not cancelled and were created today,
        /// using their values without VAT. It then adds the current payment and compares the result
        /// with the customer's limit. For example, 800 already paid today plus 300 now, against a
        /// limit of 1000, gives a delta of 100 and an Error that carries 100.
        /// </summary>
        private void ValidationPaymentDayLimit(PaymentValidation paymentValidation, EditablePayment editablePayment)
        {
            var paymentCollection = new HistoricalPaymentCollection(editablePayment.Customer);
            var filters = new HistoricalPaymentCollectionFilterBuilder();
            filters.FilterPaymentsNotCancelled();
            // Today's window runs from midnight to 23:59:59 of the current date.
            filters.FilterPaymentsOnlyCreatedDateBetween(
               CurrentDateTime.Instance.Get().Date,
                CurrentDateTime.Instance.Get().Date.AddHours(23).AddMinutes(59).AddSeconds(59));

            paymentCollection.LoadItems(filters);

            decimal sumPaymentLimitDay = 0;
            foreach (HistoricalPayment payment in paymentCollection)
            {
                sumPaymentLimitDay += payment.TotalValueWithoutVAT;
            }

            // A delta of 0 means the limit is reached exactly, and this is still accepted.
            decimal delta = sumPaymentLimitDay + editablePayment.TotalValueWithoutVAT - editablePayment.Customer.PaymentLimit.Value;

            if (delta > 0)
            {
                paymentValidation.AddFailedValidation(new PaymentValidationDayLimitResult(ValidationResultType.Error, PaymentValidationFailure.PaymentDayLimitExceeded, delta));
            }

        }

        /// <summary>
        /// Groups the payment's items by budget, using the budget id and territory as the key, and
        /// sums what each budget would spend. It then compares that sum with the room left in a
        /// second Budget instance built from the same ids. That remaining room is TotalAmount minus
        /// (TotalCommitment plus TotalSpending).
        /// </summary>
        private void ValidationBudgets(PaymentValidation paymentValidation, EditablePayment editablePayment)
        {
            Dictionary<BudgetPrimaryKey, BudgetParamters> validationBudgets = new Dictionary<BudgetPrimaryKey, BudgetParamters>();

            foreach (EditablePaymentItem editablePaymentItem in editablePayment.PaymentItems.AlllEditablePaymentItems)
            {
                Ixritec.BusinessLayer.Budgets.Budget itemBudget = null;
                Ixritec.BusinessLayer.Budgets.ReadOnlyCommitment readOnlyCommitment = null;

                // Stays null for items that have no budget. The check at the end of the switch
                // then skips those items.
                decimal? itemTotalValue = null;

                switch (editablePaymentItem.Type)
                {
                    case PaymentItemType.BookingSheet:

                        EditablePaymentBookingSheetItem editablePaymentBookingSheetItem = editablePaymentItem as EditablePaymentBookingSheetItem;
                        if (editablePaymentBookingSheetItem != null)
                        {
                            if (editablePaymentBookingSheetItem.Budget != null)
                            {
                                if (editablePaymentBookingSheetItem.Value != null)
                                {
                                    // Booking-sheet items count only when they have a budget and a
                                    // positive value.
                                    if (editablePaymentBookingSheetItem.Value.Value > decimal.Zero)
                                    {
                                        itemBudget = editablePaymentBookingSheetItem.Budget;
                                        itemTotalValue = editablePaymentBookingSheetItem.Value.Value;
                                        // Booking-sheet and compensation items also carry a
                                        // commitment amount, and later steps deduct it from the
                                        // budget's committed total. Order items carry none.
                                        readOnlyCommitment = editablePaymentBookingSheetItem.BookingSheetOrderProduct.ReadOnlyBookingSheetCommitment;
                                    }
                                }
                            }
                        }
                        break;
                    case PaymentItemType.Order:

                        EditablePaymentOrderItem editablePaymentOrderItem = editablePaymentItem as EditablePaymentOrderItem;
                        if (editablePaymentOrderItem != null)
                        {
                            if (editablePaymentOrderItem.Budget != null)
                            {
                                itemBudget = editablePaymentOrderItem.Budget;
                                itemTotalValue = editablePaymentOrderItem.TotalValue;
                            }
                        }

                        break;
                    case PaymentItemType.Compensation:
                        EditablePaymentCompensatedItem editablePaymentCompensatedItem = editablePaymentItem as EditablePaymentCompensatedItem;
                        if (editablePaymentCompensatedItem != null)
                        {
                            if (editablePaymentCompensatedItem.Budget != null)
                            {
                                itemBudget = editablePaymentCompensatedItem.Budget;
                                itemTotalValue = editablePaymentCompensatedItem.TotalValue;
                                readOnlyCommitment = editablePaymentCompensatedItem.ReadOnlyCompensatedItem.ReadOnlyCompensationCommitment;

                            }

                        }
                        break;
                }

                // The first item seen for a budget key creates its entry and supplies
                // OriginalBudget. Later items with the same key only add to BudgetSpending.
                if ((itemBudget != null) && (itemTotalValue.HasValue))
                {
                    BudgetPrimaryKey budgetPrimaryKey = new BudgetPrimaryKey(itemBudget.BudgetInternalId, itemBudget.TerritoryInternalId);
                    if (validationBudgets.ContainsKey(budgetPrimaryKey))
                    {
                        validationBudgets[budgetPrimaryKey].BudgetSpending += itemTotalValue.Value;
                    }
                    else
                    {
                        BudgetParamters budgetParamters = new BudgetParamters()
                        {
                            OriginalBudget = itemBudget,
                            ValidateBudget = new Ixritec.BusinessLayer.Budgets.Budget(itemBudget.BudgetInternalId, itemBudget.TerritoryInternalId),
                            BudgetSpending = itemTotalValue.Value
                        };

                        validationBudgets.Add(budgetPrimaryKey, budgetParamters);
                    }

                    // Each item's commitment is deducted from ValidateBudget, not from the item's
                    // own budget object, so the room available grows by that amount. For example,
                    // with TotalAmount 1000, TotalCommitment 300 and TotalSpending 500, a
                    // commitment of 100 drops the commitment to 200. The room becomes 300, so a
                    // spending of 350 gives a delta of 50.
                    if (readOnlyCommitment != null)
                    {
                        validationBudgets[budgetPrimaryKey].ValidateBudget.TotalCommitment -= readOnlyCommitment.Amount;
                    }
                }
            }

            foreach (var budgetParameters in validationBudgets.Values)
            {
                // A positive delta is the amount by which this payment would exceed what is left
                // in the budget.
                decimal delta = budgetParameters.BudgetSpending - (budgetParameters.ValidateBudget.TotalAmount - (budgetParameters.ValidateBudget.TotalCommitment + budgetParameters.ValidateBudget.TotalSpending));
                if (delta > 0)
                {
                    // When overspending is allowed, the failure is recorded as a Warning instead
                    // of an Error, but it is still recorded.
                    if (budgetParameters.OriginalBudget.OverspendingAllowed)
                    {
                        paymentValidation.AddFailedValidation(new PaymentValidationBudgetResult(ValidationResultType.Warning, PaymentValidationFailure.OverspentBudget, budgetParameters.OriginalBudget, delta));
                    }
                    else
                    {
                        paymentValidation.AddFailedValidation(new PaymentValidationBudgetResult(ValidationResultType.Error, PaymentValidationFailure.OverspentBudget, budgetParameters.OriginalBudget, delta));
                    }
                }
            }
        }

        /// <summary>
        /// Per-budget accumulator for the budget check. OriginalBudget is reported in the result,
        /// ValidateBudget holds the amounts the comparison uses, and BudgetSpending is this
        /// payment's total against the budget.
        /// </summary>
        private class BudgetParamters
        {
            internal Ixritec.BusinessLayer.Budgets.Budget OriginalBudget { get; set; }
            internal Ixritec.BusinessLayer.Budgets.Budget ValidateBudget { get; set; }
            internal decimal BudgetSpending { get; set; }
        }

        /// <summary>
        /// Records at most one failure, even when several booking-sheet items exceed their maximum.
        /// </summary>
        private void ValidationPaymentBookingSheetItems(PaymentValidation paymentValidation, ValidationResultType validationResultType, EditablePayment editablePayment)
        {
            foreach (EditablePaymentItem editablePaymentItem in editablePayment.PaymentItems.AlllEditablePaymentItems.Where(x => x.Type.Equals(PaymentItemType.BookingSheet)))
            {
                var editablePaymentBookingSheetItem = editablePaymentItem as EditablePaymentBookingSheetItem;
                if (editablePaymentBookingSheetItem != null)
                {
                    // An item with no value entered is skipped.
                    if (editablePaymentBookingSheetItem.Value != null && editablePaymentBookingSheetItem.Value > editablePaymentBookingSheetItem.MaxValue)
                    {
                        PaymentValidationResult paymentValidationResult = new PaymentValidationResult(validationResultType, PaymentValidationFailure.OneOrMorePaymentItemHigherThanMaxValue);
                        paymentValidation.AddFailedValidation(paymentValidationResult);
                        // Returning here stops the loop after the first item over its maximum, so
                        // no duplicate failure is added.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Works the same way as the booking-sheet check, but compares values without VAT and also
        /// stops at the first offending item.
        /// </summary>
        private void ValidationPaymentCompensatedItems(PaymentValidation paymentValidation, ValidationResultType validationResultType, EditablePayment editablePayment)
        {
            foreach (EditablePaymentItem editablePaymentItem in editablePayment.PaymentItems.AlllEditablePaymentItems.Where(x => x.Type.Equals(PaymentItemType.Compensation)))
            {
                var editablePaymentCompensatedItem = editablePaymentItem as EditablePaymentCompensatedItem;
                if (editablePaymentCompensatedItem != null)
                {
                    if (editablePaymentCompensatedItem.ValueWithoutVAT > editablePaymentCompensatedItem.MaxValueWithoutVAT)
                    {
                        PaymentValidationResult paymentValidationResult = new PaymentValidationResult(validationResultType, PaymentValidationFailure.OneOrMorePaymentItemHigherThanMaxValue);
                        paymentValidation.AddFailedValidation(paymentValidationResult);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Records a failure and returns false only when PaymentMethod is null. Otherwise it
        /// returns true.
        /// </summary>
        private bool ValidationPaymentMethodHasNoValue(PaymentValidation paymentValidation, ValidationResultType validationResultType, EditablePayment editablePayment)
        {
            bool result = true;

            if (editablePayment.PaymentMethod == null)
            {
                PaymentValidationResult paymentValidationResult = new PaymentValidationResult(validationResultType, PaymentValidationFailure.PaymentMethodHasNoValue);
                paymentValidation.AddFailedValidation(paymentValidationResult);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Reads the signature requirement from the method type. Mandatory needs both a non-blank
        /// contact name and a signature. Optional accepts both or neither, but not just one of the
        /// two. Any other requirement skips the check. This is called only when a payment method is
        /// set, and a method that is neither check nor non-check throws.
        /// </summary>
        private void ValidationContactSignatureOrContactNameIsMandatory(PaymentValidation paymentValidation, ValidationResultType validationResultType, EditablePayment editablePayment)
        {
            PaymentSignatureFieldRequirementType signatureFieldRequirementType;

            var checkPaymentMethod = editablePayment.PaymentMethod as CheckPaymentMethod;

            if (checkPaymentMethod != null)
            {
                signatureFieldRequirementType = checkPaymentMethod.PaymentMethodType.SignatureRequirementType;
            }
            else
            {
                var nonCheckPaymentMethod = editablePayment.PaymentMethod as NonCheckPaymentMethod;
                if (nonCheckPaymentMethod != null)
                {
                    signatureFieldRequirementType = nonCheckPaymentMethod.PaymentMethodTypeNonCheck.SignatureRequirementType;
                }
                else
                {
                    throw new System.InvalidCastException($"Unknown PaymentMethod type {editablePayment.PaymentMethod.Type}");
                }
            }

            if (signatureFieldRequirementType == PaymentSignatureFieldRequirementType.Mandatory)
            {
                if (string.IsNullOrWhiteSpace(editablePayment.ContactName) || editablePayment.ContactSignature == null)
                {
                    PaymentValidationResult paymentValidationResult = new PaymentValidationResult(validationResultType, PaymentValidationFailure.ContactSignatureOrContactNameIsMandatory);
                    paymentValidation.AddFailedValidation(paymentValidationResult);
                }
            }
            else if (signatureFieldRequirementType == PaymentSignatureFieldRequirementType.Optional)
            {
                // True when exactly one of the two is supplied. For example, a name without a
                // signature makes the left side false and the right side true, so the failure is
                // recorded.
                if (string.IsNullOrWhiteSpace(editablePayment.ContactName) != (editablePayment.ContactSignature == null))
                {
                    PaymentValidationResult paymentValidationResult = new PaymentValidationResult(validationResultType, PaymentValidationFailure.ContactSignatureOrContactNameIsMandatory);
                    paymentValidation.AddFailedValidation(paymentValidationResult);
                }
            }
        }

        /// <summary>
        /// Returns false whenever the number is blank, but records a failure only when the number
        /// is mandatory. A blank optional number is therefore accepted and skips the later number
        /// checks.
        /// </summary>
        private bool ValidationCheckNumberIsMandatoryForCheckPaymentType(PaymentValidation paymentValidation, ValidationResultType validationResultType, CheckPaymentMethod checkPaymentMethod)
        {
            bool result = true;

            if (checkPaymentMethod.PaymentMethodType.NumberRequirementType == PaymentFieldRequirementType.Mandatory)
            {
                if (string.IsNullOrWhiteSpace(checkPaymentMethod.Number))
                {
                    PaymentValidationResult paymentValidationResult = new PaymentValidationResult(validationResultType, PaymentValidationFailure.CheckNumberIsMandatory);
                    paymentValidation.AddFailedValidation(paymentValidationResult);
                    result = false;
                }
            }
            else
            {
                if (string.IsNullOrWhiteSpace(checkPaymentMethod.Number))
                {
                    result = false;
                }
            }

            return result;
        }

        private void ValidationCheckNumberHasBeenAlreadyUsedInOtherPayment(PaymentValidation paymentValidation, ValidationResultType validationResultType, CheckPaymentMethod checkPaymentMethod)
        {
            // Compares the number with the numbers already recorded for this check type.
            if (checkPaymentMethod.PaymentMethodType.HistoryNumbers.Contains(checkPaymentMethod.Number))
            {
                PaymentValidationResult paymentValidationResult = new PaymentValidationResult(validationResultType, PaymentValidationFailure.CheckNumberHasBeenAlreadyUsed);
                paymentValidation.AddFailedValidation(paymentValidationResult);
            }

        }

        /// <summary>
        /// Each bound applies only when it is set. For example, with a minimum of 6 and a maximum
        /// of 10, the number "12345" has length 5 and fails. A null bound makes its comparison
        /// false, so that side never triggers.
        /// </summary>
        private void ValidationCheckNumberLengthIsBetweenMinAndMaxValues(PaymentValidation paymentValidation, ValidationResultType validationResultType, CheckPaymentMethod checkPaymentMethod)
        {
            CheckPaymentMethodType checkPaymentMethodType = checkPaymentMethod.PaymentMethodType;
            if (    ((checkPaymentMethod.Number.Length < checkPaymentMethodType.MinCheckDigit) && (checkPaymentMethodType.MinCheckDigit != null))
                  ||((checkPaymentMethod.Number.Length > checkPaymentMethodType.MaxCheckDigit) && (checkPaymentMethodType.MaxCheckDigit != null)))
              {
                 PaymentValidationResult paymentValidationResult = new PaymentValidationResult(validationResultType, PaymentValidationFailure.CheckNumberLengthIsNotBetweenMinValueAndMaxValue);
                 paymentValidation.AddFailedValidation(paymentValidationResult);
            }
        }

        private void ValidationCheckPhotoIsMandatory(PaymentValidation paymentValidation, ValidationResultType validationResultType, EditablePayment editablePayment)
        {
            var checkPaymentMethod = editablePayment.PaymentMethod as CheckPaymentMethod;
            // The photo check applies only to check payments whose type requires a photo, and a
            // blank photo name counts as missing.
            if (checkPaymentMethod != null && checkPaymentMethod.PaymentMethodType.PhotoRequirementType == PaymentFieldRequirementType.Mandatory)
            {
                if (string.IsNullOrWhiteSpace(checkPaymentMethod.PhotoName))
                {
                    PaymentValidationResult paymentValidationResult = new PaymentValidationResult(validationResultType, PaymentValidationFailure.CheckPhotoIsMandatory);
                    paymentValidation.AddFailedValidation(paymentValidationResult);
                }
            }
        }

        private void ValidationCheckBankNameIsMandatory(PaymentValidation paymentValidation, ValidationResultType validationResultType, EditablePayment editablePayment)
        {
            var checkPaymentMethod = editablePayment.PaymentMethod as CheckPaymentMethod;
            // The bank check applies only to check payments whose type requires a bank name, and a
            // blank name fails.
            if (checkPaymentMethod != null && checkPaymentMethod.PaymentMethodType.BankRequirementType == PaymentFieldRequirementType.Mandatory)
            {
                if (string.IsNullOrWhiteSpace(checkPaymentMethod.BankName))
                {
                    PaymentValidationResult paymentValidationResult = new PaymentValidationResult(validationResultType, PaymentValidationFailure.CheckBankNameIsMandatory);
                    paymentValidation.AddFailedValidation(paymentValidationResult);
                }
            }
        }

        /// <summary>
        /// Compares the payment's total with the range allowed by its method type. The total
        /// includes VAT. A null maximum means there is no upper bound. For example, a minimum of 10
        /// with no maximum rejects a total of 5 and accepts any total of 10 or more. The check is
        /// skipped when no payment method is set.
        /// </summary>
        private void ValidationValuePaidInPaymentIsBetweenMinAndMaxValues(PaymentValidation paymentValidation, ValidationResultType validationResultType, EditablePayment editablePayment)
        {
            decimal paidValue = editablePayment.TotalValue;
            if (editablePayment.PaymentMethod != null)
            {
                PaymentMethodType paymentMethodType;
                if (editablePayment.PaymentMethod.Type == PaymentMethodTypes.Check)
                {
                    paymentMethodType = ((CheckPaymentMethod)editablePayment.PaymentMethod).PaymentMethodType;
                }
                else
                {
                    // Any method whose type is not Check is treated as a NonCheckPaymentMethod
                    // here.
                    paymentMethodType = ((NonCheckPaymentMethod)editablePayment.PaymentMethod).PaymentMethodTypeNonCheck;
                }

                decimal minValue = paymentMethodType.MinValue;
                decimal? maxValue = paymentMethodType.MaxValue;

                if ((paidValue < minValue) || ((maxValue != null ) && (paidValue > maxValue)))
                {
                    PaymentValidationResult paymentValidationResult = new PaymentValidationResult(validationResultType, PaymentValidationFailure.ValuePaidInPaymentIsLowerThanMinValueOrHigherThanMaxValue);
                    paymentValidation.AddFailedValidation(paymentValidationResult);
                }
            }
        }
    }
}
