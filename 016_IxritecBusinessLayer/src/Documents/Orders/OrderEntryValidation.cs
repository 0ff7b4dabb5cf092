/*
 * Gathers the failed checks for an order entry. Result is true unless some failure has the Error
 * type, so an empty list, or a list with only non-error failures, counts as passing.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Documents.Orders
{
  public class OrderEntryValidation
  {
    private readonly List<OrderEntryValidationResult> _failedValidations;

    internal OrderEntryValidation()
    {
      _failedValidations = new List<OrderEntryValidationResult>();
    }

    public bool Result
    {
      get { return FailedValidations.All(x => x.Type != Infrastructure.ValidationResultType.Error); }
    }

    public IEnumerable<OrderEntryValidationResult> FailedValidations
    {
      get
      {
        // Returns the live list, so failures added later appear here.
        return _failedValidations;
      }
    }

    internal void AddFailedValidation(OrderEntryValidationResult validationResult)
    {
      _failedValidations.Add(validationResult);

    }
  }
}
