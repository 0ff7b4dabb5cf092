namespace Ixritec.ApplicationLayer.Customers
{
    /// <summary>
    /// Presenter of the relationships of one customer, or of one contact shown in a contact list.
    /// </summary>
    public class CustomerRelationshipsPresenter
    {
        private readonly IRelatableObject _relatableObject;
        private readonly CustomerContactListPresenter _customerContactListPresenter;

        internal CustomerRelationshipsPresenter(Customer customer)
        {
            _relatableObject = customer;
        }

        internal CustomerRelationshipsPresenter(CustomerContact customerContact, CustomerContactListPresenter customerContactListPresenter)
        {
            _relatableObject = customerContact;
            _customerContactListPresenter = customerContactListPresenter;
        }
    }
}
