/*
 * Collects failed validations for a batch of compensation items, each with a severity and a
 * failure identifier.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Documents.Compensations
{
   public class CompensationItemBatchValidation
   {
      private readonly List<CompensationItemBatchValidationResult> _failedValidations;

      internal CompensationItemBatchValidation()
      {
         _failedValidations = new List<CompensationItemBatchValidationResult>();
      }

      public bool Result
      {
         // True when no entry has Error severity, so an empty list or a list of warnings only
         // still counts as a pass.
         get { return _failedValidations.All(x => x.Type != Infrastructure.ValidationResultType.Error); }
      }

      public System.Collections.Generic.IEnumerable<CompensationItemBatchValidationResult> FailedValidations
      {
         get { return _failedValidations; }
      }

      internal void AddFailedValidation(CompensationItemBatchValidationResult validationResult)
      {
         _failedValidations.Add(validationResult);
      }
   }
}
