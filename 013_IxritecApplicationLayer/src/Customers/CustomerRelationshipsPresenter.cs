using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Customers
{
    /// <summary>
    /// Presenter of the relationships of one customer, or of one contact shown in a contact list.
    /// </summary>
    public class CustomerRelationshipsPresenter
    {
        private readonly IRelatableObject _relatableObject;
        private readonly CustomerContactListPresenter _customerContactListPresenter;

        private RelationsFromCustomerCollection _relationsFromCustomer;
        private RelationsFromContactCollection _relationsFromContact;

        internal CustomerRelationshipsPresenter(Customer customer)
        {
            _relatableObject = customer;
        }

        internal CustomerRelationshipsPresenter(CustomerContact customerContact, CustomerContactListPresenter customerContactListPresenter)
        {
            _relatableObject = customerContact;
            _customerContactListPresenter = customerContactListPresenter;
        }

        /// <summary>
        /// The business-layer relations of the customer or the contact, read for the current user
        /// on first use and kept, so that added and removed relations stay in the same collection.
        /// </summary>
        private RelationsFromCustomerCollection RelationsFromCustomer =>
            _relationsFromCustomer ?? (_relationsFromCustomer = ((Customer)_relatableObject).BlCustomer.GetRelationsFromCustomer(ApplicationSessionContext.Instance.CurrentUser.BlUser));

        private RelationsFromContactCollection RelationsFromContact =>
            _relationsFromContact ?? (_relationsFromContact = ((CustomerContact)_relatableObject).BlCustomerContact.GetRelationsFromContact(ApplicationSessionContext.Instance.CurrentUser.BlUser));

        /// <summary>
        /// Relations to contacts valid today, whose contacts are in the user's default sales team.
        /// </summary>
        public async Task<CollectionPresenter<RelationToContact>> GetRelationsToContactsAsync()
        {
            var relations = new List<RelationToContact>();
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_relatableObject.RelatableObjectType.Equals(RelatableObjectType.Customer))
                {
                    var filterBuilder = new RelationFromCustomerCollectionFilterBuilder();
                    filterBuilder.FilterRelationshipsToContact();
                    RelationsFromCustomer.LoadItems(filterBuilder);
                    foreach (CustomerToContactRelation relation in RelationsFromCustomer)
                    {
                        relations.Add(CreateRelationToContact(relation));
                    }
                }
                else
                {
                    var filterBuilder = new RelationFromContactCollectionFilterBuilder();
                    filterBuilder.FilterRelationshipsToContact();
                    RelationsFromContact.LoadItems(filterBuilder);
                    foreach (ContactToContactRelation relation in RelationsFromContact)
                    {
                        relations.Add(CreateRelationToContact(relation));
                    }
                }
            });

            return new CollectionPresenter<RelationToContact>(relations);
        }

        /// <summary>
        /// New relation without contact and type; it is written by its SaveAsync.
        /// </summary>
        public async Task<RelationToContact> AddRelationToContactAsync()
        {
            RelationToContact result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_relatableObject.RelatableObjectType.Equals(RelatableObjectType.Customer))
                    result = CreateRelationToContact(RelationsFromCustomer.AddContactRelation());
                else
                    result = CreateRelationToContact(RelationsFromContact.AddContactRelation());
            });

            return result;
        }

        /// <summary>
        /// The relation saves itself for the current user and is removed from the collection it
        /// came from.
        /// </summary>
        [SchedulerInvocationRequired]
        private RelationToContact CreateRelationToContact(CustomerToContactRelation customerToContactRelation)
        {
            var relationToContact = RelationToContact.Create(_relatableObject, customerToContactRelation);
            relationToContact.SaveAction = (relation, withConfirmPasswordPolicy) => CustomTaskScheduler.Schedule(() =>
                relation.BlCustomerToContactRelation.Save(ApplicationSessionContext.Instance.CurrentUser.BlUser, withConfirmPasswordPolicy));
            relationToContact.RemoveRelationshipAction = () => CustomTaskScheduler.Schedule(() =>
                RelationsFromCustomer.DeleteRelation(relationToContact.BlCustomerToContactRelation));

            return relationToContact;
        }

        [SchedulerInvocationRequired]
        private RelationToContact CreateRelationToContact(ContactToContactRelation contactToContactRelation)
        {
            var relationToContact = RelationToContact.Create(_relatableObject, contactToContactRelation);
            relationToContact.SaveAction = (relation, withConfirmPasswordPolicy) => CustomTaskScheduler.Schedule(() =>
                relation.BlContactToContactRelation.Save(ApplicationSessionContext.Instance.CurrentUser.BlUser, withConfirmPasswordPolicy));
            relationToContact.RemoveRelationshipAction = () => CustomTaskScheduler.Schedule(() =>
                RelationsFromContact.DeleteRelation(relationToContact.BlContactToContactRelation));

            return relationToContact;
        }
    }
}
