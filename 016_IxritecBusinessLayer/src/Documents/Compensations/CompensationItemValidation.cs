/*
 * Gathers the failed checks for a single compensation item.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Documents.Compensations
{
   public class CompensationItemValidation
   {
      private readonly List<CompensationItemValidationResult> _failedValidations;

      internal CompensationItemValidation()
      {
         _failedValidations = new List<CompensationItemValidationResult>();
      }

      public bool Result
      {
         // Passes unless some entry has Error severity, so warnings do not cause a failure, and an
         // empty list yields true.
         get { return _failedValidations.All(x => x.Type != Infrastructure.ValidationResultType.Error); }
      }

      public System.Collections.Generic.IEnumerable<CompensationItemValidationResult> FailedValidations
      {
         get { return _failedValidations; }
      }

      internal void AddFailedValidation(CompensationItemValidationResult validationResult)
      {
         _failedValidations.Add(validationResult);
      }
   }
}
