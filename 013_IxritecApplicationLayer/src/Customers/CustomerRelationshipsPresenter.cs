/*
 * Gives the relations of one customer or one contact as RelationToContact and RelationToCustomer
 * objects, whose save, remove and revert actions call back into this presenter.
 * RelatableObjectType decides the path: Customer uses the customer's relation collection, and any
 * other value uses the contact's. That collection is read once and kept, so relations from the Get
 * and Add methods share it and the delete actions act on it. All business-layer work runs inside
 * CustomTaskScheduler.Schedule; the Create helpers are called only from such scheduled work, and
 * the actions they set schedule their own work when invoked.
 */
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
        /// <summary>
        /// Holds a Customer after the first constructor and a CustomerContact after the second. The
        /// casts in the two properties and the LoadStored methods throw InvalidCastException if the
        /// other kind is held.
        /// </summary>
        private readonly IRelatableObject _relatableObject;
        private readonly CustomerContactListPresenter _customerContactListPresenter;

        /// <summary>
        /// Null until first read through the properties below. Only the one matching the held
        /// object can be filled, because the other property's cast would throw first.
        /// </summary>
        private RelationsFromCustomerCollection _relationsFromCustomer;
        private RelationsFromContactCollection _relationsFromContact;

        /// <summary>
        /// Customer-side presenter; the contact list presenter stays null here.
        /// </summary>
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

        /// <summary>
        /// Contact-side counterpart of RelationsFromCustomer, read for the current user and kept
        /// the same way.
        /// </summary>
        private RelationsFromContactCollection RelationsFromContact =>
            _relationsFromContact ?? (_relationsFromContact = ((CustomerContact)_relatableObject).BlCustomerContact.GetRelationsFromContact(ApplicationSessionContext.Instance.CurrentUser.BlUser));

        /// <summary>
        /// Relations to contacts valid today, whose contacts are in the user's default sales team.
        /// </summary>
        public async Task<CollectionPresenter<RelationToContact>> GetRelationsToContactsAsync()
        {
            var relations = new List<RelationToContact>();
            // The list is filled inside the scheduled work and read only after the await, once
            // that work has finished.
            await CustomTaskScheduler.Schedule(() =>
            {
                // Customer takes the customer path; every other object type is treated as a
                // contact.
                if (_relatableObject.RelatableObjectType.Equals(RelatableObjectType.Customer))
                {
                    var filterBuilder = new RelationFromCustomerCollectionFilterBuilder();
                    filterBuilder.FilterRelationshipsToContact();
                    // Both Get methods load into the one kept collection, each with its own filter
                    // builder.
                    RelationsFromCustomer.LoadItems(filterBuilder);
                    // The foreach casts each item to CustomerToContactRelation, so any other
                    // relation type left in the loaded collection throws InvalidCastException. The
                    // loop relies on the filter leaving only contact relations.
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

            // Each call builds a new list, so a presenter returned earlier does not see later
            // loads.
            return new CollectionPresenter<RelationToContact>(relations);
        }

        /// <summary>
        /// New relation without contact and type; it is written by its SaveAsync.
        /// </summary>
        public async Task<RelationToContact> AddRelationToContactAsync()
        {
            RelationToContact result = null;
            // The new relation is added to the kept collection and wrapped like loaded ones, so it
            // gets the same save, remove and revert actions.
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_relatableObject.RelatableObjectType.Equals(RelatableObjectType.Customer))
                    result = CreateRelationToContact(RelationsFromCustomer.AddContactRelation());
                else
                    result = CreateRelationToContact(RelationsFromContact.AddContactRelation());
            });

            // The await guarantees that result was assigned by the scheduled work before it is
            // returned.
            return result;
        }

        /// <summary>
        /// Relations to customers valid today, whose customers are in the user's default sales team.
        /// </summary>
        public async Task<CollectionPresenter<RelationToCustomer>> GetRelationsToCustomersAsync()
        {
            var relations = new List<RelationToCustomer>();
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_relatableObject.RelatableObjectType.Equals(RelatableObjectType.Customer))
                {
                    var filterBuilder = new RelationFromCustomerCollectionFilterBuilder();
                    filterBuilder.FilterRelationshipsToCustomer();
                    RelationsFromCustomer.LoadItems(filterBuilder);
                    // Same cast rule as above: every loaded item must be a
                    // CustomerToCustomerRelation.
                    foreach (CustomerToCustomerRelation relation in RelationsFromCustomer)
                    {
                        relations.Add(CreateRelationToCustomer(relation));
                    }
                }
                else
                {
                    var filterBuilder = new RelationFromContactCollectionFilterBuilder();
                    filterBuilder.FilterRelationshipsToCustomer();
                    RelationsFromContact.LoadItems(filterBuilder);
                    // Every loaded item must be a ContactToCustomerRelation here, or the cast
                    // throws.
                    foreach (ContactToCustomerRelation relation in RelationsFromContact)
                    {
                        relations.Add(CreateRelationToCustomer(relation));
                    }
                }
            });

            return new CollectionPresenter<RelationToCustomer>(relations);
        }

        /// <summary>
        /// New relation without customer and type; it is written by its SaveAsync.
        /// </summary>
        public async Task<RelationToCustomer> AddRelationToCustomerAsync()
        {
            RelationToCustomer result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_relatableObject.RelatableObjectType.Equals(RelatableObjectType.Customer))
                    result = CreateRelationToCustomer(RelationsFromCustomer.AddCustomerRelation());
                else
                    result = CreateRelationToCustomer(RelationsFromContact.AddCustomerRelation());
            });

            return result;
        }

        /// <summary>
        /// The relation saves itself for the current user, is removed (with its contact) from the
        /// collection it came from, and is reverted to the stored relation of its id.
        /// </summary>
        [SchedulerInvocationRequired]
        private RelationToContact CreateRelationToContact(CustomerToContactRelation customerToContactRelation)
        {
            var relationToContact = RelationToContact.Create(_relatableObject, customerToContactRelation);
            // SaveAction saves the relation it is handed, not the captured one, for the current
            // user, and passes the password-policy flag on.
            relationToContact.SaveAction = (relation, withConfirmPasswordPolicy) => CustomTaskScheduler.Schedule(() =>
                relation.BlCustomerToContactRelation.Save(ApplicationSessionContext.Instance.CurrentUser.BlUser, withConfirmPasswordPolicy));
            // The remove actions read BlCustomerToContactRelation when they run, not when they are
            // set. After a revert they therefore delete the reloaded relation object from the kept
            // collection.
            relationToContact.RemoveRelationshipAction = () => CustomTaskScheduler.Schedule(() =>
                RelationsFromCustomer.DeleteRelation(relationToContact.BlCustomerToContactRelation));
            relationToContact.RemoveCustomerContactWithRelationshipAction = () => CustomTaskScheduler.Schedule(() =>
                RelationsFromCustomer.DeleteContactWithRelation(relationToContact.BlCustomerToContactRelation));
            // RelationInternalId must have a value when the revert runs, or .Value throws
            // InvalidOperationException. The relation found under that id is cast back to
            // CustomerToContactRelation, so a different relation type under the id throws.
            relationToContact.RevertedAction = () => CustomTaskScheduler.Schedule(() =>
                relationToContact.BlCustomerToContactRelation = (CustomerToContactRelation)LoadStoredRelationFromCustomer(relationToContact.RelationInternalId.Value));

            return relationToContact;
        }

        /// <summary>
        /// Contact-side twin of the overload above: the same four actions, each going through the
        /// contact's collection and LoadStoredRelationFromContact.
        /// </summary>
        [SchedulerInvocationRequired]
        private RelationToContact CreateRelationToContact(ContactToContactRelation contactToContactRelation)
        {
            var relationToContact = RelationToContact.Create(_relatableObject, contactToContactRelation);
            relationToContact.SaveAction = (relation, withConfirmPasswordPolicy) => CustomTaskScheduler.Schedule(() =>
                relation.BlContactToContactRelation.Save(ApplicationSessionContext.Instance.CurrentUser.BlUser, withConfirmPasswordPolicy));
            relationToContact.RemoveRelationshipAction = () => CustomTaskScheduler.Schedule(() =>
                RelationsFromContact.DeleteRelation(relationToContact.BlContactToContactRelation));
            relationToContact.RemoveCustomerContactWithRelationshipAction = () => CustomTaskScheduler.Schedule(() =>
                RelationsFromContact.DeleteContactWithRelation(relationToContact.BlContactToContactRelation));
            relationToContact.RevertedAction = () => CustomTaskScheduler.Schedule(() =>
                relationToContact.BlContactToContactRelation = (ContactToContactRelation)LoadStoredRelationFromContact(relationToContact.RelationInternalId.Value));

            return relationToContact;
        }

        /// <summary>
        /// Relations to customers get no RemoveCustomerContactWithRelationshipAction; only save,
        /// remove and revert are wired.
        /// </summary>
        [SchedulerInvocationRequired]
        private RelationToCustomer CreateRelationToCustomer(CustomerToCustomerRelation customerToCustomerRelation)
        {
            var relationToCustomer = RelationToCustomer.Create(_relatableObject, customerToCustomerRelation);
            relationToCustomer.SaveAction = (relation, withConfirmPasswordPolicy) => CustomTaskScheduler.Schedule(() =>
                relation.BlCustomerToCustomerRelation.Save(ApplicationSessionContext.Instance.CurrentUser.BlUser, withConfirmPasswordPolicy));
            relationToCustomer.RemoveRelationshipAction = () => CustomTaskScheduler.Schedule(() =>
                RelationsFromCustomer.DeleteRelation(relationToCustomer.BlCustomerToCustomerRelation));
            relationToCustomer.RevertedAction = () => CustomTaskScheduler.Schedule(() =>
                relationToCustomer.BlCustomerToCustomerRelation = (CustomerToCustomerRelation)LoadStoredRelationFromCustomer(relationToCustomer.RelationInternalId.Value));

            return relationToCustomer;
        }

        /// <summary>
        /// Contact-side version of the customer relation wrapper, using RelationsFromContact and
        /// LoadStoredRelationFromContact.
        /// </summary>
        [SchedulerInvocationRequired]
        private RelationToCustomer CreateRelationToCustomer(ContactToCustomerRelation contactToCustomerRelation)
        {
            var relationToCustomer = RelationToCustomer.Create(_relatableObject, contactToCustomerRelation);
            relationToCustomer.SaveAction = (relation, withConfirmPasswordPolicy) => CustomTaskScheduler.Schedule(() =>
                relation.BlContactToCustomerRelation.Save(ApplicationSessionContext.Instance.CurrentUser.BlUser, withConfirmPasswordPolicy));
            relationToCustomer.RemoveRelationshipAction = () => CustomTaskScheduler.Schedule(() =>
                RelationsFromContact.DeleteRelation(relationToCustomer.BlContactToCustomerRelation));
            relationToCustomer.RevertedAction = () => CustomTaskScheduler.Schedule(() =>
                relationToCustomer.BlContactToCustomerRelation = (ContactToCustomerRelation)LoadStoredRelationFromContact(relationToCustomer.RelationInternalId.Value));

            return relationToCustomer;
        }

        /// <summary>
        /// The relation as stored, read by its id from a newly loaded collection, so that the edited
        /// relation and the kept collection stay as they are.
        /// </summary>
        [SchedulerInvocationRequired]
        private RelationFromCustomer LoadStoredRelationFromCustomer(int relationInternalId)
        {
            // A fresh collection is read on each call instead of the kept one, so every revert
            // costs a full read.
            var relations = ((Customer)_relatableObject).BlCustomer.GetRelationsFromCustomer(ApplicationSessionContext.Instance.CurrentUser.BlUser);
            // Loaded with a builder on which no filter method is called, unlike in the Get
            // methods, before the lookup by id.
            relations.LoadItems(new RelationFromCustomerCollectionFilterBuilder());
            return relations.GetRelationFromCustomerByInternalId(relationInternalId);
        }

        [SchedulerInvocationRequired]
        private RelationFromContact LoadStoredRelationFromContact(int relationInternalId)
        {
            // Same as LoadStoredRelationFromCustomer, through the contact's own relations.
            var relations = ((CustomerContact)_relatableObject).BlCustomerContact.GetRelationsFromContact(ApplicationSessionContext.Instance.CurrentUser.BlUser);
            relations.LoadItems(new RelationFromContactCollectionFilterBuilder());
            return relations.GetRelationFromContactByInternalId(relationInternalId);
        }
    }
}
