/*
 * Represents an activity step for point-of-sale audits, built on ActivityStepWithChildren instead
 * of ActivityStepRelatedToObject, so it does not inherit that class's settings-backed to-do flag
 * or validity reminders. It can create a full audit through the activity's POS materials presenter
 * and reads its description from the business-layer step. It counts as completed once an audit
 * created on the activity exists.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.PosMaterials.PosAudits;
using Ixritec.BusinessLayer.PosMaterials.PosAudits;
using EditablePosAudit = Ixritec.ApplicationLayer.PosMaterials.PosAudits.EditablePosAudit;

namespace Ixritec.ApplicationLayer.Activities
{
    public class ActivityStepRelatedToPosAudit : ActivityStepWithChildren
    {
        readonly Ixritec.BusinessLayer.Activities.ActivityStepWithCommand _activityStepWithCommand;
        readonly Ixritec.ApplicationLayer.Activities.CustomerActivity _customerActivity;

        public ActivityStepRelatedToPosAudit(Ixritec.BusinessLayer.Activities.ActivityStepWithCommand activityStepWithCommand, Ixritec.ApplicationLayer.Activities.CustomerActivity customerActivity) : base(activityStepWithCommand,customerActivity)
        {
            _activityStepWithCommand = activityStepWithCommand;
            _customerActivity = customerActivity;
        }

        public override ActivityStepType Type { get { return Activities.ActivityStepType.RelatedToPosAudit; } }

        public async Task<EditablePosAudit> CreatePosAuditAsync()
        {
            var additionalMaterial = await this._customerActivity.GetActivityPosMaterialsPresenterAsync();

            return  await additionalMaterial.CreateFullPosAuditAsync();
        }

        public override async Task<string> GetDescriptionAsync()
        {
            string result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                // The business-layer description is read inside the scheduled delegate and handed
                // back through the captured local.
                result = _activityStepWithCommand.Description;
            });

            return result;
        }

        public override async Task<bool> MarkAsCompletedAsync()
        {
            // Completion needs only some audit from GetPosAudit; the audit's contents are not
            // checked.
            var res = await this.GetPosAudit();
            bool result = res != null;

            if (result == true)
            {
                await MarkAsCompletedOnBlAsync();
            }

            return result;
        }

        /// <summary>
        /// Return PosAudit if exists (This PosAuditStep has same UniqueIdentifier like PosAudit) otherwise return null
        /// </summary>
        public async Task<PosAudit> GetPosAudit()
        {
            PosAudit result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                var customer = _customerActivity.CustomerActivityBl.Customer;

                var builder = new FinalPosAuditCollectionFilterBuilder();
                // Audits are filtered to those created on this activity and loaded into the
                // customer's PosAudits collection; the first loaded item is wrapped, and zero
                // items leave the result null.
                builder.FilterPosAuditsCreatedOnActivity(_customerActivity.CustomerActivityBl);

                customer.PosAudits.LoadItems(builder);

                if (customer.PosAudits.Count > 0)
                {
                    result = new Ixritec.ApplicationLayer.PosMaterials.PosAudits.PosAudit(customer.PosAudits.GetPosAudit(0));
                }
            });

            return result;
        }
    }
}
