using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Contracts
{
  /// <summary>
  /// Class representing 'ContractValidationResult'.
  /// </summary>
  public class ContractValidationResult
  {
    /// <summary>
    /// Pairs the severity with what failed; ContractValidation.Result looks only at the type.
    /// </summary>
    internal ContractValidationResult(ValidationResultType type, ContractValidationFailure identification)
    {
      Type = type;
      Identification = identification;
    }

    /// <summary>
    /// property just validation result type
    /// </summary>
    public ValidationResultType Type { get; internal set; }

    /// <summary>
    /// identification failed validation
    /// </summary>
    public ContractValidationFailure Identification { get; internal set; }
  }
}
