/*
 * Item validation result that always carries the failure GivenProductIsInDifferentThanDefaultUnit,
 * together with the product's default unit of measure as a string.
 */
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Documents.Compensations
{
   public class CompensationItemDefaultUomValidationResult : CompensationItemValidationResult
   {
      internal CompensationItemDefaultUomValidationResult(ValidationResultType type, string defaultUom)
         : base(type, CompensationItemValidationFailure.GivenProductIsInDifferentThanDefaultUnit)
      {
         DefaultUom = defaultUom;
      }

      public string DefaultUom { get; }
   }
}
