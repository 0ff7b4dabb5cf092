/*
 * Wraps one failed rebate validation. Its type is given as the application-layer enum, converted
 * by underlying value, so the two enums' members must line up. Identification is passed through
 * from the wrapped result without wrapping.
 */
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.BusinessLayer.BookingSheets.Definition;

namespace Ixritec.ApplicationLayer.BookingSheets.Definition
{
    public class RebateDefinitionValidationResult
    {
        private readonly Ixritec.BusinessLayer.BookingSheets.Definition.RebateDefinitionValidationResult _rebateDefinitionValidationResult;

        internal RebateDefinitionValidationResult(
            Ixritec.BusinessLayer.BookingSheets.Definition.RebateDefinitionValidationResult rebateDefinitionValidationResult)
        {
            _rebateDefinitionValidationResult = rebateDefinitionValidationResult;
        }

        public ValidationResultType Type => (Ixritec.ApplicationLayer.Infrastructure.ValidationResultType)_rebateDefinitionValidationResult.Type;

        public RebateDefinitionValidationFailure Identification => _rebateDefinitionValidationResult.Identification;
    }
}
