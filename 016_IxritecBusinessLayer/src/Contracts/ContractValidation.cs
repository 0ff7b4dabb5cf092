using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Contracts
{
  /// <summary>
  /// Class representing contract 'Validation'.
  /// </summary>
  public class ContractValidation
  {
    /// <summary>
    /// list of failed validate checks
    /// </summary>
    private readonly List<ContractValidationResult> _failedValidations;

    /// <summary>
    /// Starts with no failures, so a new instance reports Result as true.
    /// </summary>
    internal ContractValidation()
    {
      _failedValidations = new List<ContractValidationResult>();
    }

    /// <summary>
    /// Returns final result of valid (true/false)
    /// </summary>
    public bool Result => FailedValidations.All(x => x.Type != ValidationResultType.Error);

    /// <summary>
    /// Returns list of failed validations.
    /// </summary>
    public IEnumerable<ContractValidationResult> FailedValidations => _failedValidations;

    /// <summary>
    /// metoda pro pridani failed validace.
    /// </summary>
    /// <param name="validationResult"></param>
    internal void AddFailedValidation(ContractValidationResult validationResult)
    {
      // Entries are kept in the order they were added, and duplicates are not filtered out.
      _failedValidations.Add(validationResult);
    }
  }
}
