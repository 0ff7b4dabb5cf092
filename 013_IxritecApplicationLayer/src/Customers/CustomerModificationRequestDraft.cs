using System;
using System.Collections.Generic;

using VAS = Ixritec.ApplicationLayer.SalesTeams;
using VABL = Ixritec.BusinessLayer;
using VABLC = Ixritec.BusinessLayer.Customers;
using VACR = Ixritec.ApplicationLayer.Core.Attributes;

namespace Ixritec.ApplicationLayer.Customers
{
    /// <summary>
    /// A customer modification request that is still being edited (the draft of a new or edited
    /// customer).
    /// </summary>
    public class CustomerModificationRequestDraft : CustomerModificationRequest
    {
        internal CustomerModificationRequestDraft(Customer customerForEdit, IEnumerable<VAS.SalesTeam> initiallyAssignedSalesTeams, VABL.Users.SecurityPermissionCollection permissions, VABLC.CustomerModificationRequest customerModificationRequest, Dictionary<VABLC.CustomerField, VABLC.CustomerModification> customerModificationsFieldDictionary, Dictionary<Int32, Dictionary<VABLC.CustomerField, VABLC.CustomerModification>> salesTeamCustomerModificationsFieldDictionary, Dictionary<Int32, Dictionary<Int32, VABLC.CustomerModificationOfTypeClassificationNode>> salesTeamCustomerModificationsClassificationFieldDictionary)
            : base(customerForEdit, initiallyAssignedSalesTeams, permissions, customerModificationRequest, customerModificationsFieldDictionary, salesTeamCustomerModificationsFieldDictionary, salesTeamCustomerModificationsClassificationFieldDictionary)
        {
        }

        public override CustomerModificationRequestType RequestType
        {
            get { return CustomerModificationRequestType.CustomerModificationRequestDraft; }
        }

        [VACR.SchedulerInvocationRequired]
        internal static CustomerModificationRequestDraft Create(Customer customer, VABL.Users.SecurityPermissionCollection permissions, VABLC.CustomerModificationRequestDraft customerModificationRequestDraft)
        {
            return (CustomerModificationRequestDraft)CustomerModificationRequest.Create(customer, permissions, customerModificationRequestDraft);
        }
    }
}
