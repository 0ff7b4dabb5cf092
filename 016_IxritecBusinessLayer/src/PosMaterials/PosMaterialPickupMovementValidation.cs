/*
 * Collects the failures found while validating a pickup. Only code inside the assembly can add
 * entries, and anything outside reads the overall outcome and the list.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.PosMaterials
{
      public class PosMaterialPickupMovementValidation
      {
            private readonly List<PosMaterialPickupMovementValidationResult> _failedValidations;

            internal PosMaterialPickupMovementValidation()
            {
                  _failedValidations = new List<PosMaterialPickupMovementValidationResult>();
            }

            public bool Result
            {
                  get
                  {
                        // True unless at least one entry has type Error. An empty list gives true,
                        // and a list holding only non-Error entries also passes.
                        return FailedValidations.All(x => x.Type != Infrastructure.ValidationResultType.Error);
                  }
            }

            public IEnumerable<PosMaterialPickupMovementValidationResult> FailedValidations
            {
                  get { return _failedValidations; }
            }

            internal void AddFailedValidation(Ixritec.BusinessLayer.PosMaterials.PosMaterialPickupMovementValidationResult validationResult)
            {
                  _failedValidations.Add(validationResult);
            }
      }
}
