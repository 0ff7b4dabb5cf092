/*
 * Describes one failed check on a compensation, optionally with a custom text and id. Type has an
 * internal setter, so code inside the assembly can change the severity after the result is
 * created.
 */
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Documents.Compensations
{
   public class CompensationValidationResult
   {
      internal CompensationValidationResult(ValidationResultType type, CompensationValidationFailure identification)
      {
         Type = type;
         Identification = identification;
      }

      /// <summary>
      /// Runs the two-argument constructor first; with the shorter constructor both custom fields
      /// stay null.
      /// </summary>
      internal CompensationValidationResult(ValidationResultType type, CompensationValidationFailure identification, string customValidationText, string customValidationId)
         : this(type, identification)
      {
         CustomValidationId = customValidationId;
         CustomValidationText = customValidationText;
      }

      public ValidationResultType Type { get; internal set; }
      public CompensationValidationFailure Identification { get; private set; }
      public string CustomValidationId { get; internal set; }
      public string CustomValidationText { get; internal set; }
   }
}
