/*
 * One validation finding, pairing a severity type with an identification of which check failed.
 */
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.PosMaterials
{
      public class PosMaterialPickupMovementValidationResult
      {
            internal PosMaterialPickupMovementValidationResult(ValidationResultType type,
                  PosMaterialPickupMovementValidationFailure identification)
            {
                  Type = type;
                  Identification = identification;
            }

            /// <summary>
            /// Code inside the assembly can still change it after construction, unlike
            /// Identification.
            /// </summary>
            public ValidationResultType Type { get; internal set; }

            public PosMaterialPickupMovementValidationFailure Identification { get; private set; }
      }
}
