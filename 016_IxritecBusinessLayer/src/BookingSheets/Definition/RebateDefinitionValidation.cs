/*
 * Accumulates rebate validation results in the order they are added and derives an overall verdict
 * from them.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
   /// <summary>
   /// Collects validation results; only results of type Error make Result false.
   /// </summary>
   public class RebateDefinitionValidation
   {
      private readonly List<RebateDefinitionValidationResult> _failedValidations;
      internal RebateDefinitionValidation()
      {
         _failedValidations = new List<RebateDefinitionValidationResult>();
      }

      public bool Result
      {
         get
         {
            // All is true on an empty list, so having no results, or only non-Error ones, gives
            // true; a single Error gives false.
            return this.FailedValidations.All(x => x.Type != ValidationResultType.Error);
         }
      }

      public IEnumerable<RebateDefinitionValidationResult> FailedValidations
      {
         get
         {
            return _failedValidations;
         }
      }

      internal void AddFailedValidation(RebateDefinitionValidationResult validationResult)
      {
         _failedValidations.Add(validationResult);
      }
   }
}
