/*
 * Immutable pair of a severity type and a failure identifier; it is created only inside this
 * assembly and its Type is read by RebateDefinitionValidation.
 */
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
   public class RebateDefinitionValidationResult
   {
      internal RebateDefinitionValidationResult(ValidationResultType type, RebateDefinitionValidationFailure identification)
      {
         this.Type = type;
         this.Identification = identification;
      }

      public ValidationResultType Type { get; private set; }
      public RebateDefinitionValidationFailure Identification { get; private set; }
   }
}
