/*
 * Builds the validation results for a whole receivable payment and for single cash movements.
 * GetReceivablePaymentValidation checks the payment balance first, then runs the configured custom
 * payment validations, and last folds the cash movements' own Validate results into one summary
 * entry. A custom validation looks up its SQL statement in the payment's
 * ReceivablePaymentConfigurationRepository, runs it, and records a failure when a named boolean
 * field of the returned row is true, with a message built by macro replacement against that same
 * row. The class keeps no state; all configuration and database access go through that repository.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.ReceivablePayments.Repository
{
   internal class ValidationRepository
   {
      /// <summary>
      /// One configured payment validation: the failure kind, the severity to report, and the
      /// CustomId used to look up the SQL for a custom check.
      /// </summary>
      internal struct ReceivablePaymentValidationParameters
      {
         internal ReceivablePaymentValidationFailure ReceivablePaymentValidationFailure;

         internal ValidationResultType ValidationResultType;

         internal string CustomId;
      }

      /// <summary>
      /// The cash movement counterpart of the struct above, with the same three parts.
      /// </summary>
      internal struct ReceivableCashMovementValidationParameters
      {
         internal ReceivableCashMovementValidationFailure ReceivableCashMovementValidationFailure;

         internal ValidationResultType ValidationResultType;

         internal string CustomId;
      }

      /// <summary>
      /// Failures are added in this order: the balance check, then custom checks in configuration
      /// order, then at most one cash movement summary.
      /// </summary>
      internal ReceivablePaymentValidation GetReceivablePaymentValidation(EditableReceivablePayment editableReceivablePayment)
      {
         var receivablePaymentValidation = new ReceivablePaymentValidation();

         ValidationCurrentBalanceOfEditableReceivablePayment(receivablePaymentValidation, editableReceivablePayment);

         // Only entries of kind CustomValidation do anything in this loop; configured entries of
         // any other kind are passed over.
         foreach (ReceivablePaymentValidationParameters getReceivablePaymentValidation in
            editableReceivablePayment.ReceivablePaymentConfigurationRepository.GetReceivablePaymentValidations())
         {
            if (getReceivablePaymentValidation.ReceivablePaymentValidationFailure == ReceivablePaymentValidationFailure.CustomValidation)
            {
               ValidationCustomValidation(receivablePaymentValidation, editableReceivablePayment,
                  getReceivablePaymentValidation.CustomId, getReceivablePaymentValidation.ValidationResultType);
            }
         }

         // Holds the single OneOrMoreCashMovementValidationsFailed entry, so at most one such
         // summary is added however many movements fail.
         ReceivablePaymentValidationResult receivablePaymentValidationResult = null;
         foreach (IReceivableCashMovement receivableCashMovement in editableReceivablePayment.CashMovements)
         {
            var receivableCashMovementValidation = receivableCashMovement.Validate();

            // A movement whose FailedValidations is empty adds nothing; a movement with failures
            // yields an Error path when Result is false and a Warning path otherwise.
            if (receivableCashMovementValidation.FailedValidations.Any())
            {
               if (!receivableCashMovementValidation.Result)
               {
                  // Example: if the first failing movement has Result false, an Error summary is
                  // added and the loop ends; if it has Result true, a Warning summary is added,
                  // and a later movement with Result false raises its Type to Error and ends the
                  // loop.
                  if (receivablePaymentValidationResult == null)
                  {
                     receivablePaymentValidationResult = new ReceivablePaymentValidationResult(ValidationResultType.Error,
                        ReceivablePaymentValidationFailure.OneOrMoreCashMovementValidationsFailed);
                     receivablePaymentValidation.AddFailedValidation(receivablePaymentValidationResult);
                     break;
                  }
                  receivablePaymentValidationResult.Type = ValidationResultType.Error; // Level to Error
                  break; // No more validations to do
               }
               if (receivablePaymentValidationResult == null)
               {
                  receivablePaymentValidationResult = new ReceivablePaymentValidationResult(ValidationResultType.Warning,
                     ReceivablePaymentValidationFailure.OneOrMoreCashMovementValidationsFailed);
                  receivablePaymentValidation.AddFailedValidation(receivablePaymentValidationResult);
               }
            }
         }

         return receivablePaymentValidation;
      }

      /// <summary>
      /// Only configured entries of kind CustomValidation are handled; the movement passed in is
      /// cast to EditableCashMovement, so any other implementation throws InvalidCastException.
      /// </summary>
      internal ReceivableCashMovementValidation GetReceivableCashMovementValidation(EditableReceivablePayment editableReceivablePayment, IReceivableCashMovement iReceivableCashMovement)
      {
         var receivableCashMovementValidation = new ReceivableCashMovementValidation();

         foreach (ReceivableCashMovementValidationParameters getReceivableCashMovementValidation in
            editableReceivablePayment.ReceivablePaymentConfigurationRepository.GetCashMovementValidations())
         {
            switch (getReceivableCashMovementValidation.ReceivableCashMovementValidationFailure)
            {
               case ReceivableCashMovementValidationFailure.CustomValidation:
                  ValidationCustomCashMovementValidation(receivableCashMovementValidation, editableReceivablePayment,
                     (EditableCashMovement)iReceivableCashMovement, getReceivableCashMovementValidation.CustomId, getReceivableCashMovementValidation.ValidationResultType);
                  break;
            }
         }

         return receivableCashMovementValidation;
      }

      /// <summary>
      /// Only a strictly negative CurrentBalance adds the Error; zero or positive adds nothing.
      /// Example: -0.01 fails, 0 passes.
      /// </summary>
      private void ValidationCurrentBalanceOfEditableReceivablePayment(ReceivablePaymentValidation receivablePaymentValidation, EditableReceivablePayment editableReceivablePayment)
      {
         if (editableReceivablePayment.CurrentBalance < 0)
         {
            receivablePaymentValidation.AddFailedValidation(new ReceivablePaymentValidationResult(ValidationResultType.Error,
               ReceivablePaymentValidationFailure.AvailableSumOfMoneyIsLowerThanAmountDistributedBetweenOpenItems));
         }
      }

      /// <summary>
      /// Payment-level check: the SQL runs with no cash movement id and with the payment's
      /// DisplayTypeData. If no configuration exists for customId, or no data row comes back,
      /// nothing is added.
      /// </summary>
      private void ValidationCustomValidation(ReceivablePaymentValidation receivablePaymentValidation,
         EditableReceivablePayment editableReceivablePayment, string customId, ValidationResultType validationResultType)
      {
         XmlConfigurationSqlParameters? xmlConfigurationSqlParameters =
            editableReceivablePayment.ReceivablePaymentConfigurationRepository.GetCustomReceivablePaymentValidation(customId);

         if (xmlConfigurationSqlParameters != null)
         {
            using (DbDataReaderRow dataReader = editableReceivablePayment.ReceivablePaymentConfigurationRepository.GetResultCustomSqlStatement(
               xmlConfigurationSqlParameters.Value.SqlStatement, null, editableReceivablePayment.DisplayTypeData))
            {
               if (dataReader != null)
               {
                  // Only a value equal to true adds the failure; false, or anything else not equal
                  // to true, leaves the result unchanged.
                  if (dataReader.GetBoolValue(xmlConfigurationSqlParameters.Value.SqlField) == true)
                  {
                     String message = editableReceivablePayment.ReceivablePaymentConfigurationRepository.ReplaceMacroValidation(xmlConfigurationSqlParameters.Value.Text, dataReader);
                     ReceivablePaymentValidationResult receivablePaymentValidationResult = new ReceivablePaymentValidationResult(validationResultType,
                        ReceivablePaymentValidationFailure.CustomValidation, message, customId);
                     receivablePaymentValidation.AddFailedValidation(receivablePaymentValidationResult);
                  }
               }
            }
         }
      }

      /// <summary>
      /// Same flow as ValidationCustomValidation, but the SQL gets the movement's
      /// TemporaryCashMovementInternalId and no display data, and the failure goes to the
      /// movement's validation.
      /// </summary>
      private void ValidationCustomCashMovementValidation(ReceivableCashMovementValidation receivableCashMovementValidation,
         EditableReceivablePayment editableReceivablePayment, EditableCashMovement editableCashMovement,
         string customId, ValidationResultType validationResultType)
      {
         XmlConfigurationSqlParameters? xmlConfigurationSqlParameters =
            editableReceivablePayment.ReceivablePaymentConfigurationRepository.GetCustomCashMovementValidation(customId);

         if (xmlConfigurationSqlParameters != null)
         {
            using (
               DbDataReaderRow dataReader = editableReceivablePayment.ReceivablePaymentConfigurationRepository.GetResultCustomSqlStatement(
                  xmlConfigurationSqlParameters.Value.SqlStatement, editableCashMovement.TemporaryCashMovementInternalId, null))
            {
               if (dataReader != null)
               {
                  if (dataReader.GetBoolValue(xmlConfigurationSqlParameters.Value.SqlField) == true)
                  {
                     String message = editableReceivablePayment.ReceivablePaymentConfigurationRepository.ReplaceMacroValidation(xmlConfigurationSqlParameters.Value.Text, dataReader);
                     ReceivableCashMovementValidationResult receivableCashMovementValidationResult = new ReceivableCashMovementValidationResult(validationResultType,
                        ReceivableCashMovementValidationFailure.CustomValidation, message, customId);
                     receivableCashMovementValidation.AddFailedValidation(receivableCashMovementValidationResult);
                  }
               }
            }
         }
      }
   }
}
