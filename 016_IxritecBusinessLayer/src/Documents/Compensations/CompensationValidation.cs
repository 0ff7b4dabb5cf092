/*
 * Accumulates failed validations for a whole compensation document.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Documents.Compensations
{
   public class CompensationValidation
   {
      private readonly List<CompensationValidationResult> _failedValidations;

      internal CompensationValidation()
      {
         _failedValidations = new List<CompensationValidationResult>();
      }

      public bool Result
      {
         // Only Error entries make this false; an empty list or warnings alone return true.
         get { return _failedValidations.All(x => x.Type != Infrastructure.ValidationResultType.Error); }
      }

      public System.Collections.Generic.IEnumerable<CompensationValidationResult> FailedValidations
      {
         get { return _failedValidations; }
      }

      internal void AddFailedValidation(CompensationValidationResult validationResult)
      {
         _failedValidations.Add(validationResult);
      }
   }
}
