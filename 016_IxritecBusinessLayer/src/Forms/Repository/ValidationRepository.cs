/*
 * Validates a form answer and its questions: mandatory signature, mandatory answers, custom
 * validations stored per question, and numeric answer format. Custom validation functions and
 * messages are evaluated as SQL expressions through InitFunctionRepository against the current
 * answers. Question-level failures are summed up into one answer-level entry whose type is Warning
 * or Error.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Forms.Repository
{
   internal class ValidationRepository
   {
      /// <summary>
      /// Loads every custom validation defined for one question of one form.
      /// </summary>
      private const string AvailableFormQuestions = @"
         select FormRowValidation.FRV_ValidationMessage as ValidationMessage,
                FormRowValidation.FRV_Type as Type,
                FormRowValidation.FRV_ValidationFunction as ValidationFunction
           from FormRowValidation   
          where FormRowValidation.FRM_ID = @formId
            and FormRowValidation.FQ_ID = @questionId";

      private readonly InitFunctionRepository _initFunctionRepository;
      internal ValidationRepository(CustomerSTData customerSTData, Dictionary<int, FormQuestion> formQuestions)
      {
          _initFunctionRepository = new InitFunctionRepository(customerSTData, formQuestions);
      }

      /// <summary>
      /// Drafts skip the signature check; question validations run either way.
      /// </summary>
      internal FormAnswerValidation GetFormAnswerValidation(FormAnswer formAnswer,bool isDraft)
      {
         FormAnswerValidation result = new FormAnswerValidation();
         // formAnswer.FormDefinition must be non-null here when isDraft is false.
         if (!isDraft &&  formAnswer.FormDefinition.SignatureIsMandatory && formAnswer.Signature == null)
         {
            FormAnswerValidationResult failure =
               new FormAnswerValidationResult(ValidationResultType.Error, FormAnswerValidationFailure.SignatureIsMandatory);
            result.AddFailedValidation(failure);
         }

         FormAnswerValidationResult questionValidationFailure = null;
         // Hidden questions are never validated.
         foreach (FormQuestion formQuestion in formAnswer.FormQuestionRepository.Value.QuestionStorage.Values.Where(x => x.Visible))
         {
            FormQuestionValidation formQuestionValidation = GetFormQuestionValidation(formQuestion);

            // A question with no failures leaves the summary unchanged.
            if (formQuestionValidation.FailedValidations.Any())
            {
               // When Result is false the loop stops, so questions after the first failing one are
               // not checked.
               if (!formQuestionValidation.Result)
               {
                  if (questionValidationFailure == null)
                  {
                     questionValidationFailure =
                        new FormAnswerValidationResult(ValidationResultType.Error,
                           FormAnswerValidationFailure.OneOrMoreQuestionValidationsFailed);
                     result.AddFailedValidation(questionValidationFailure);
                     break;
                  }

                  // Reached when a warning summary already exists; trace: question 1 has only
                  // warnings, so a Warning entry is added, then question 2 fails and that same
                  // entry becomes Error.
                  questionValidationFailure.Type = ValidationResultType.Error;
                  break;
               }

               // Questions with failures but a true Result add one shared Warning entry; later
               // warning-only questions reuse it.
               if (questionValidationFailure == null)
               {
                  questionValidationFailure = new FormAnswerValidationResult(ValidationResultType.Warning,
                     FormAnswerValidationFailure.OneOrMoreQuestionValidationsFailed);
                  result.AddFailedValidation(questionValidationFailure);
               }
            }
         }
         return result;
      }
      /// <summary>
      /// Mandatory and custom checks run independently, so a question can collect several failures.
      /// </summary>
      internal FormQuestionValidation GetFormQuestionValidation(FormQuestion formQuestion)
      {
         FormQuestionValidation validationResult = new FormQuestionValidation();

         // Whitespace-only answers count as missing.
         if (formQuestion.IsMandatory && string.IsNullOrWhiteSpace(formQuestion.AnswerData))
         {
            FormQuestionValidationResult failure =
               new FormQuestionValidationResult(ValidationResultType.Error, FormQuestionValidationFailure.QuestionIsMandatory, string.Empty);

            validationResult.AddFailedValidation(failure);
         }

         
         // Custom and format checks run only when there is an answer, so an empty optional
         // question never fails them.
         if (!string.IsNullOrWhiteSpace(formQuestion.AnswerData))
         {
            
            foreach (FormQuestionAvailableValidation availableValidation in formQuestion.AvailableValidations.Value)
            {
               // A result of true (exactly 1) means the validation condition was hit and a failure
               // is recorded; null, from an error or any other value, records nothing.
               bool? evaluatedValidation = _initFunctionRepository.EvaluateLogical(availableValidation.ValidationFunction, null);
               if (evaluatedValidation != null && evaluatedValidation.Value)
               {
                  // The message is itself evaluated as an expression; if evaluation gives null,
                  // the stored message text is used as it stands, including the quotes added in
                  // GetAvailableValidations.
                  string evaluatedValidationMessage = _initFunctionRepository.EvaluateMessage(availableValidation.ValidationMessage) ?? availableValidation.ValidationMessage;
                  FormQuestionValidationResult failure = new FormQuestionValidationResult(availableValidation.Type, FormQuestionValidationFailure.Custom,evaluatedValidationMessage);
                  validationResult.AddFailedValidation(failure);
               }
            }

            ValidateAnswerFormat(formQuestion,validationResult);
         }
          
         return validationResult;
      }

      /// <summary>
      /// Each row becomes one FormQuestionAvailableValidation, in query order.
      /// </summary>
      internal List<FormQuestionAvailableValidation> GetAvailableValidations(int formId,FormQuestion formQuestion)
      {
         List<FormQuestionAvailableValidation> availableValidations = new List<FormQuestionAvailableValidation>();
         using (DbDataReader formDataReader = DatabaseContext.Current.Database.ExecuteQuery(
            AvailableFormQuestions,
            true,
            new DbIntParameter("formId", formId), 
            new DbIntParameter("questionId", formQuestion.QuestionInternalId)))
         {
            foreach (DbDataReaderData formQuestionDataReader in formDataReader)
            {
               // Wraps the message in single quotes and doubles embedded quotes, so it is an SQL
               // string literal when EvaluateMessage selects it; "it's" becomes "'it''s'".
               string validationMessage = "'" + formQuestionDataReader.GetStringValue("ValidationMessage",true).Replace("'","''") + "'";
               string type = formQuestionDataReader.GetStringValue("Type",true);
               string validationFunction = formQuestionDataReader.GetStringValue("ValidationFunction", true); 

               FormQuestionAvailableValidation availableValidation = new FormQuestionAvailableValidation(validationMessage,type,validationFunction);

               availableValidations.Add(availableValidation);
            }
         }

         return availableValidations;
      }

      /// <summary>
      /// Only numeric questions are checked; each failed rule adds its own Error entry.
      /// </summary>
      private void ValidateAnswerFormat(FormQuestion formQuestion,FormQuestionValidation formQuestionValidation)
      {
         if (formQuestion.Type == FormQuestionType.Numeric)
         {
            NumericFormQuestion numericFormQuestion = (NumericFormQuestion)formQuestion;
            if (!numericFormQuestion.HasAnswerValidRange)
            {
               FormQuestionValidationResult result = new FormQuestionValidationResult(ValidationResultType.Error,FormQuestionValidationFailure.NumericAnswerNotValidRange,string.Empty);
               formQuestionValidation.AddFailedValidation(result);
            }

            if (!numericFormQuestion.HasValidDecimalPlaces)
            {
               FormQuestionValidationResult result = new FormQuestionValidationResult(ValidationResultType.Error, FormQuestionValidationFailure.NumericAnswerNotValidDecimalPlaces, string.Empty);
               formQuestionValidation.AddFailedValidation(result);
            }

            if (!numericFormQuestion.HasValidNumbeOfDigits)
            {
               FormQuestionValidationResult result = new FormQuestionValidationResult(ValidationResultType.Error, FormQuestionValidationFailure.NumericAnswerNotValidNumbeOfDigits, string.Empty);
               formQuestionValidation.AddFailedValidation(result);
            }
         }
      }
   }
}
