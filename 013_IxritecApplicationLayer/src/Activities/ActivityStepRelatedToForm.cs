/*
 * Represents an activity step tied to a business-layer form, exposing the form's name, validity
 * date and enabled state through a FormDefinition that LoadForm builds once inside
 * CustomTaskScheduler.Schedule and caches. Every getter awaits LoadForm first. The step counts as
 * completed only when a newest answer for the form exists on the current activity, and only then
 * is the enabled state checked.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Forms;

namespace Ixritec.ApplicationLayer.Activities
{
    public class ActivityStepRelatedToForm : ActivityStepRelatedToObject
    {
        private readonly Ixritec.BusinessLayer.Activities.ActivityStepAssignmentOfTypeForm _activityStepAssignmentOfTypeForm;
        private FormDefinition _form;

        internal ActivityStepRelatedToForm(Ixritec.BusinessLayer.Activities.ActivityStepAssignmentOfTypeForm activityStepAssignmentOfTypeForm, Ixritec.BusinessLayer.Activities.ActivityStepWithCommand parentActivityStepWithCommand, CustomerActivity activity) : base(activityStepAssignmentOfTypeForm, parentActivityStepWithCommand, activity)
        {
            _activityStepAssignmentOfTypeForm = activityStepAssignmentOfTypeForm;
        }

        #region Properties

        public override ActivityStepType Type { get { return ActivityStepType.RelatedToForm; } }


        #endregion

        #region Public methods

        public override async Task<DateTime?> GetValidityDateAsync()
        {
            await LoadForm();
            return _form.ValidTill;
        }

        public override async Task<string> GetDescriptionAsync()
        {
            await LoadForm();
            return _form.Name;
        }

        public override async Task<bool> MarkAsCompletedAsync()
        {
            // Filling is checked before enabled state, so an unfilled form returns false without
            // throwing even when disabled; a filled but disabled form throws and is not marked.
            var result = await CheckIfFormWasFilledOnActivity();
            if (result == true)
            {
                if (await GetIsEnabledAsync() == false)
                {
                    throw new InvalidOperationException("Form is disabled");
                }

                await MarkAsCompletedOnBlAsync();
            }

            return result;
        }

        public async Task<FormDefinition> GetFormAsync()
        {
            await LoadForm();
            return _form;
        }

        public override async Task<bool> GetIsEnabledAsync()
        {
            // A missing definition is treated as enabled.
            return (await GetFormAsync())?.Enabled ?? true;
        }

        public override async Task<string> GetDisabledMessageAsync()
        {
            return (await GetFormAsync())?.DisabledMessage ?? null;
        }
        
        #endregion

        #region Private methods

        private async Task LoadForm()
        {
            if (_form == null)
            {
                // No customer is needed here, so unlike the other steps the definition is built
                // without a session lookup.
                await CustomTaskScheduler.Schedule(()=> 
                {
                    _form = new FormDefinition(_activityStepAssignmentOfTypeForm.Form);
                });
            }
        }

        private async Task<bool> CheckIfFormWasFilledOnActivity()
        {
            await LoadForm();
            // Any non-null newest answer filled on the current activity counts as filled; its
            // contents are not inspected.
            return await _form.GetNewestAnswerFilledOnCurrentActivity() != null;
        }
        #endregion
    }
}
