using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.PosMaterials
{
   /// <summary>
   /// Contains the results of the pos material delivery validation
   /// </summary>
   public class PosMaterialDeliveryMovementValidation
   {
      private readonly List<PosMaterialDeliveryMovementValidationResult> _failedValidations;

      internal PosMaterialDeliveryMovementValidation()
      {
         _failedValidations = new List<PosMaterialDeliveryMovementValidationResult>();
      }

      /// <summary>
      /// Is the validation pass
      /// </summary>
      public bool Result
      {
         // Passes when no failure has Error type, so warnings alone still pass and an empty list
         // passes too.
         get { return FailedValidations.All(x => x.Type != ValidationResultType.Error); }
      }

      /// <summary>
      /// Returns all the failed validations, along as their warning type
      /// Empty enumerator instance if there is no failed validations
      /// </summary>
      public IEnumerable<PosMaterialDeliveryMovementValidationResult> FailedValidations
      {
         get { return _failedValidations; }
      }

      /// <summary>
      /// Failures are kept in the order they were added; duplicates are not removed.
      /// </summary>
      internal void AddFailedValidation(PosMaterialDeliveryMovementValidationResult validationResult)
      {
         _failedValidations.Add(validationResult);
      }
   }

   /// <summary>
   /// Encapsulates the information about the failed validation
   /// (validation result type and the identification of the failure)
   /// </summary>
   public class PosMaterialDeliveryMovementValidationResult
   {
      internal PosMaterialDeliveryMovementValidationResult(ValidationResultType type, PosMaterialDeliveryMovementValidationFailure identification)
      {
         Type = type;
         Identification = identification;
      }

      /// <summary>
      /// Validation result type
      /// </summary>
      public ValidationResultType Type { get; internal set; }

      /// <summary>
      /// Identifies the cause of the failed validation
      /// </summary>
      public PosMaterialDeliveryMovementValidationFailure Identification { get; private set; }
   }
}
