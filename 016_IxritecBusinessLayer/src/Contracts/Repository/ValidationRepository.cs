/*
 * Turns a form answer's validation into contract validation results before a contract is saved.
 * The two methods run the same steps and differ only in the flag they pass to
 * ValidateForContractAnswer: false for a final save, true for a draft. When there is no form
 * answer, both return an empty ContractValidation. Only two form failure kinds are carried over,
 * and each keeps the severity the form answer reported.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.Forms;

namespace Ixritec.BusinessLayer.Contracts.Repository
{
   /// <summary>
   /// Repository for validating contracts before they are saved.
   /// </summary>
   internal class ValidationRepository
   {
      /// <summary>
      /// Validates the contract's form answer for saving as a final contract.
      /// </summary>
      internal ContractValidation ValidateForFinal(ContractDraft contractDraft, FormAnswer formAnswer)
      {
         ContractValidation contractValidation = new ContractValidation();
         if (formAnswer != null)
         {
            // When the form answer has AllowedSave set, an Error result is added, and the form's
            // own checks still run afterwards.
            if (formAnswer.AllowedSave)
            {
               ContractValidationResult contractValidationResult = new ContractValidationResult(ValidationResultType.Error,
                                                   ContractValidationFailure.FormAnswerNotFromContract);
               contractValidation.AddFailedValidation(contractValidationResult);
            }

            FormAnswerValidation formAnswerValidation =
                      formAnswer.ValidateForContractAnswer(false);
            // Each form failure is mapped one to one onto a contract failure with the same result
            // type.
            foreach(FormAnswerValidationResult formAnswerValidationResult in formAnswerValidation.FailedValidations)
            {
               ContractValidationResult contractValidationResult;
               // Identifications other than these two cases add nothing, so such form failures do
               // not appear in the contract validation.
               switch (formAnswerValidationResult.Identification)
               {
                  case FormAnswerValidationFailure.OneOrMoreQuestionValidationsFailed:
                     contractValidationResult = new ContractValidationResult(formAnswerValidationResult.Type,
                                               ContractValidationFailure.OneOrMoreFormQuestionValidationsFailed);
                     contractValidation.AddFailedValidation(contractValidationResult);
                     break;
                  case FormAnswerValidationFailure.SignatureIsMandatory:
                     contractValidationResult = new ContractValidationResult(formAnswerValidationResult.Type,
                                               ContractValidationFailure.SignatureIsMandatory);
                     contractValidation.AddFailedValidation(contractValidationResult);
                     break;
               }
            }
         }
         return contractValidation;
      }

      /// <summary>
      /// Validates the contract's form answer for saving as a draft.
      /// </summary>
      internal ContractValidation ValidateForDraft(ContractDraft contractDraft, FormAnswer formAnswer)
      {
         ContractValidation contractValidation = new ContractValidation();
         if (formAnswer != null)
         {
            // Same check as for a final save: AllowedSave being set adds an Error result, whatever
            // the draft status.
            if (formAnswer.AllowedSave)
            {
               ContractValidationResult contractValidationResult = new ContractValidationResult(ValidationResultType.Error,
                                                   ContractValidationFailure.FormAnswerNotFromContract);
               contractValidation.AddFailedValidation(contractValidationResult);
            }

            FormAnswerValidation formAnswerValidation =
                      formAnswer.ValidateForContractAnswer(true);
            foreach (FormAnswerValidationResult formAnswerValidationResult in formAnswerValidation.FailedValidations)
            {
               ContractValidationResult contractValidationResult;
               // As for a final save, only these two identifications are mapped and all other
               // failures are dropped.
               switch (formAnswerValidationResult.Identification)
               {
                  case FormAnswerValidationFailure.OneOrMoreQuestionValidationsFailed:
                     contractValidationResult = new ContractValidationResult(formAnswerValidationResult.Type,
                                               ContractValidationFailure.OneOrMoreFormQuestionValidationsFailed);
                     contractValidation.AddFailedValidation(contractValidationResult);
                     break;
                  case FormAnswerValidationFailure.SignatureIsMandatory:
                     contractValidationResult = new ContractValidationResult(formAnswerValidationResult.Type,
                                               ContractValidationFailure.SignatureIsMandatory);
                     contractValidation.AddFailedValidation(contractValidationResult);
                     break;
               }
            }
         }
         // The result is empty when there is no form answer or nothing failed.
         return contractValidation;
      }
   }
}
