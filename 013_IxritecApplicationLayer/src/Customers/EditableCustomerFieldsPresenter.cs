/*
 * Saves a customer's editable field groups. SaveAsync runs on CustomTaskScheduler, calls Save on
 * every writable field, then saves the customer's general info under the current session user.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Customers
{
    public class EditableCustomerFieldsPresenter : EditableFieldsPresenter
    {
        readonly CollectionPresenter<FieldGroup> _groups;
        readonly CustomerSTData _customerSTData;

        internal EditableCustomerFieldsPresenter(CollectionPresenter<FieldGroup> groups, CustomerSTData productSTData)
            : base(groups)
        {
            _groups = groups;
            _customerSTData = productSTData;
        }

        public override async Task SaveAsync()
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                // This loop runs before SaveGenInfo, so every writable field's Save has finished
                // when the general info is written. Read-only fields are skipped, and a writable
                // field that isn't an EditableFieldBase makes the cast throw InvalidCastException.
                foreach (var fieldGroup in _groups)
                    foreach (var field in fieldGroup.Fields)
                        if (!field.IsReadOnly)
                            ((EditableFieldBase)field).Save();

                _customerSTData.BlCustomerSTData.SaveGenInfo(ApplicationSessionContext.Instance.CurrentUser.BlUser);
            });
        }
    }
}
