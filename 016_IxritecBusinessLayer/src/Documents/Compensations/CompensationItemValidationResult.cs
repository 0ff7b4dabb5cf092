/*
 * Describes one failed check on a compensation item: its severity, its failure identifier, and
 * optionally a custom text and id.
 */
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Documents.Compensations
{
   public class CompensationItemValidationResult
   {
      internal CompensationItemValidationResult(ValidationResultType type, CompensationItemValidationFailure identification)
      {
         Type = type;
         Identification = identification;
      }

      /// <summary>
      /// Chains to the two-argument constructor and then sets the custom fields; results built with
      /// the shorter constructor leave both fields null.
      /// </summary>
      internal CompensationItemValidationResult(ValidationResultType type, CompensationItemValidationFailure identification, string customValidationText, string customValidationId)
         : this(type, identification)
      {
         CustomValidationId = customValidationId;
         CustomValidationText = customValidationText;
      }

      public ValidationResultType Type { get; private set; }
      public CompensationItemValidationFailure Identification { get; private set; }
      public string CustomValidationId { get; internal set; }
      public string CustomValidationText { get; internal set; }
   }
}
