/*
 * Immutable pair of severity and failure identifier describing one issue found when validating a
 * batch of compensation items; only this assembly can create it.
 */
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Documents.Compensations
{
   public class CompensationItemBatchValidationResult
   {
      internal CompensationItemBatchValidationResult(ValidationResultType type, CompensationItemBatchValidationFailure identification)
      {
         Type = type;
         Identification = identification;
      }

      public ValidationResultType Type { get; private set; }
      public CompensationItemBatchValidationFailure Identification { get; private set; }
   }
}
