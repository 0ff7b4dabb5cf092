/*
 * Wraps the business layer's validation result for a rebate definition and exposes only its failed
 * validations. GetFailedValidations builds a new list of wrapped entries on every call, so an
 * empty presenter means no failures were reported; EditableRebateDefinition ranks these entries by
 * type.
 */
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.BookingSheets.Definition;

namespace Ixritec.ApplicationLayer.BookingSheets.Definition
{
    public class RebateDefinitionValidation
    {
        private readonly Ixritec.BusinessLayer.BookingSheets.Definition.RebateDefinitionValidation _rebateDefinitionValidation;

        internal RebateDefinitionValidation(
            Ixritec.BusinessLayer.BookingSheets.Definition.RebateDefinitionValidation rebateDefinitionValidation)
        {
            _rebateDefinitionValidation = rebateDefinitionValidation;
        }

        internal CollectionPresenter<RebateDefinitionValidationResult> GetFailedValidations()
        {
            var list = new List<RebateDefinitionValidationResult>();
            foreach (Ixritec.BusinessLayer.BookingSheets.Definition.RebateDefinitionValidationResult rebateDefinitionValidationResult in _rebateDefinitionValidation.FailedValidations)
            {
                list.Add(new RebateDefinitionValidationResult(rebateDefinitionValidationResult));
            }
            return new CollectionPresenter<RebateDefinitionValidationResult>(list);
        }
    }
}
