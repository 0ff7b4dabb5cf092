/*
 * Lets a visit start a full POS audit for its customer, adding to what the base customer POS
 * materials presenter offers.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Customers;
using EditablePosAudit = Ixritec.ApplicationLayer.PosMaterials.PosAudits.EditablePosAudit;

namespace Ixritec.ApplicationLayer.PosMaterials
{
    /// <summary>
    /// POS materials of the customer of one visit; POS audits created here belong to the visit.
    /// </summary>
    public class ActivityPosMaterialsPresenter : CustomerPosMaterialsPresenter
    {
        readonly CustomerActivity _customerActivity;
        readonly Customer _customer;

        internal ActivityPosMaterialsPresenter(CustomerActivity customerActivity, Customer customer)
            : base(customer)
        {
            _customerActivity = customerActivity;
            _customer = customer;
        }

        public async Task<EditablePosAudit> CreateFullPosAuditAsync()
        {
            EditablePosAudit result = null;
            // The business-layer call runs inside CustomTaskScheduler.Schedule. Schedule returns
            // no value, so the delegate stores the new audit in a local. The audit is created
            // through the customer for the visit's business activity, and the editable audit gets
            // null as its second argument.
            await CustomTaskScheduler.Schedule(() =>
            {
                result = new EditablePosAudit(_customer.BlCustomer.AddFullPosAudit(_customerActivity.CustomerActivityBl), null);
            });
            return result;
        }
    }
}
