/*
 * Carries the validation result for a relation; besides the base result it can hold
 * contact-parameter errors, which only this assembly can assign.
 */
using Ixritec.BusinessLayer.Infrastructure;
using System.Collections.Generic;

namespace Ixritec.BusinessLayer.Customers
{
  public class RelationshipValidationResult : ValidationResult<Relation, RelationshipValidationError>
  {
    internal RelationshipValidationResult(Relation item) : base(item)
    {
    }

    public IEnumerable<CustomerContactParamsValidationError> ContactParamsErrors { get; internal set; }
  }
}
