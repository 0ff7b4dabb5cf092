/*
 * An application-layer view of one relation that links a relatable object to a contact. When that
 * object's RelatableObjectType is Customer it wraps a CustomerToContactRelation, otherwise a
 * ContactToContactRelation, and each property and validation call branches the same way. The
 * setters and InitBaseProperties keep the cached Contact and RelationType wrappers in step with
 * the business relation. Saving, removing and reverting go to delegates that internal code must
 * assign before those methods are called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Customers
{
    public class RelationToContact
    {
        /// <summary>
        /// This is the owner of the relation. Its RelatableObjectType decides which of the two
        /// relation fields every member of this class uses.
        /// </summary>
        readonly IRelatableObject _relatableObject;

        /// <summary>
        /// Only one of these is set, by a constructor or the matching Bl* property, and the other
        /// stays null. The relation given must match the owner's type, or the branches below
        /// dereference null.
        /// </summary>
        CustomerToContactRelation _customerToContactRelation;
        ContactToContactRelation _contactToContactRelation;

        /// <summary>
        /// These application-layer wrappers are rebuilt by InitBaseProperties whenever a business
        /// relation is assigned.
        /// </summary>
        CustomerContact _customerContact;
        CodelistItem _relationType;

        RelationToContact(IRelatableObject relatableObject, CustomerToContactRelation customerToContactRelation)
        {
            _relatableObject = relatableObject;
            _customerToContactRelation = customerToContactRelation;
        }

        RelationToContact(IRelatableObject relatableObject, ContactToContactRelation contactToContactRelation)
        {
            _relatableObject = relatableObject;
            _contactToContactRelation = contactToContactRelation;
        }

        #region domain delegates
        /// <summary>
        /// Internal code sets these. SaveAsync, RemoveRelationshipAsync,
        /// RemoveCustomerContactWithRelationshipAsync and RevertChangesAsync only await them, so
        /// each must be assigned before its method is called.
        /// </summary>
        internal Func<RelationToContact, bool, Task> SaveAction { get; set; }
        internal Func<Task> RemoveRelationshipAction { get; set; }
        internal Func<Task> RemoveCustomerContactWithRelationshipAction { get; set; }
        internal Func<Task> RevertedAction { get; set; }
        #endregion

        public CustomerContact Contact
        {
            get => _customerContact;
            set
            {
                // Updates both the cached wrapper and the business relation. A null value passes
                // null to the business relation, so the two stay consistent.
                _customerContact = value;

                if (_relatableObject.RelatableObjectType.Equals(RelatableObjectType.Customer))
                    _customerToContactRelation.Contact = value?.BlCustomerContact;
                else
                    _contactToContactRelation.Contact = value?.BlCustomerContact;
            }
        }

        public CodelistItem RelationType
        {
            get => _relationType;
            set
            {
                // Works like the Contact setter: the cached item and the business relation's
                // Relationship change together, and null clears both.
                _relationType = value;

                if (_relatableObject.RelatableObjectType.Equals(RelatableObjectType.Customer))
                    _customerToContactRelation.Relationship = value?.BlCodelistItem;
                else
                    _contactToContactRelation.Relationship = value?.BlCodelistItem;
            }
        }

        public IRelatableObject RelatableObject => _relatableObject;

        /// <summary>
        /// Read from the active business relation on every call, with no caching here.
        /// </summary>
        public int? RelationInternalId
        {
            get
            {
                if (_relatableObject.RelatableObjectType.Equals(RelatableObjectType.Customer))
                    return _customerToContactRelation.RelationInternalId;
                else
                    return _contactToContactRelation.RelationInternalId;
            }
        }

        internal CustomerToContactRelation BlCustomerToContactRelation
        {
            get => _customerToContactRelation;
            set
            {
                // Replacing the business relation also rebuilds Contact and RelationType from it,
                // discarding the cached wrappers.
                _customerToContactRelation = value;
                InitBaseProperties(_customerToContactRelation.Contact, _customerToContactRelation.Relationship);
            }
        }

        internal ContactToContactRelation BlContactToContactRelation
        {
            get => _contactToContactRelation;
            set
            {
                _contactToContactRelation = value;
                InitBaseProperties(_contactToContactRelation.Contact, _contactToContactRelation.Relationship);
            }
        }

        /// <summary>
        /// Validates this relationship
        /// </summary>
        /// <returns>List of validation errors in <see cref="CustomerRelationshipValidationResult"/> class object</returns>
        public async Task<CustomerRelationshipValidationResult> ValidateAsync()
        {
            // Business validation runs on CustomTaskScheduler and its result is captured in this
            // local. The conversion below happens after the await, outside the scheduler.
            BusinessLayer.Customers.RelationshipValidationResult blValidationResult = null;
            await CustomTaskScheduler.Schedule(() => { blValidationResult = GetValidationResult(); });

            return ToCustomerRelationshipValidationResult(blValidationResult);
        }

        /// <summary>
        /// Saves this relationship into database.
        /// </summary>
        /// <param name="withConfirmPasswordPolicy"></param>
        public async Task SaveAsync(bool withConfirmPasswordPolicy = false)
        {
            // Passes this instance and the flag to the delegate, so the code that assigned the
            // delegate performs the actual save.
            await SaveAction(this, withConfirmPasswordPolicy);
        }

        /// <summary>
        /// Removes this relationship from database.
        /// If entity that is referenced in this relationship is new and wasn't saved yet, it is removed too and also his possible contacts are deleted.
        /// </summary>
        public async Task RemoveRelationshipAsync()
        {
            await RemoveRelationshipAction();
        }

        /// <summary>
        /// Removes this relationship from database.
        /// If entity that is referenced in this relationship is new and wasn't saved yet, it is removed too and also his possible contacts are deleted.
        /// </summary>
        public async Task RemoveCustomerContactWithRelationshipAsync()
        {
            // RelationToCustomer has no counterpart to this delegate. What it deletes is decided
            // by the code that assigned it.
            await RemoveCustomerContactWithRelationshipAction();
        }

        /// <summary>
        /// Cancels edit, data are loaded from database according to property RelationInternalId.
        /// Property RelationInternalId must have a value!!!! (Item with id RelationInternalId is loaded from database.)
        /// </summary>
        /// <returns></returns>
        public async Task RevertChangesAsync()
        {
            await RevertedAction();
        }

        /// <summary>
        /// Returns <see cref="CodelistItem"/> objects that can be selected as possible relationship types.
        /// (This method is <see cref="BUSINESS_SCHEDULER"/>.)
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetTypeRelationshipPossibleValuesAsync()
        {
            BusinessLayer.Codelists.CodelistItemCollection bItemCollection = null;
            // Picks, on the scheduler, the static list of permitted relationship types for the
            // owner's type. The conversion to application-layer items is awaited afterwards.
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_relatableObject.RelatableObjectType.Equals(RelatableObjectType.Customer))
                    bItemCollection = CustomerToContactRelation.RelationshipPossibleValues;
                else
                    bItemCollection = ContactToContactRelation.RelationshipPossibleValues;
            });

            return await bItemCollection.GetCodelistValuesAsync();
        }

        /// <summary>
        /// Calls Validate on the active relation and returns the business result unconverted.
        /// ValidateAsync wraps this call in CustomTaskScheduler.Schedule.
        /// </summary>
        internal BusinessLayer.Customers.RelationshipValidationResult GetValidationResult()
        {
            BusinessLayer.Customers.RelationshipValidationResult bCustomerRelationshipValidationResults;
            if (_relatableObject.RelatableObjectType.Equals(RelatableObjectType.Customer))
                bCustomerRelationshipValidationResults = _customerToContactRelation.Validate();
            else
                bCustomerRelationshipValidationResults = _contactToContactRelation.Validate();

            return bCustomerRelationshipValidationResults;
        }

        /// <summary>
        /// Factory for a customer owner. The private constructor only stores the relation, so this
        /// also fills the cached Contact and RelationType from it.
        /// </summary>
        [SchedulerInvocationRequired]
        internal static RelationToContact Create(IRelatableObject relatableObject,
            CustomerToContactRelation customerToContactRelation)
        {
            RelationToContact toReturn = new RelationToContact(relatableObject, customerToContactRelation);
            toReturn.InitBaseProperties(customerToContactRelation.Contact, customerToContactRelation.Relationship);

            return toReturn;
        }

        /// <summary>
        /// Same as above for a non-customer owner, wrapping a ContactToContactRelation.
        /// </summary>
        [SchedulerInvocationRequired]
        internal static RelationToContact Create(IRelatableObject relatableObject,
            ContactToContactRelation contactToContactRelation)
        {
            RelationToContact toReturn = new RelationToContact(relatableObject, contactToContactRelation);
            toReturn.InitBaseProperties(contactToContactRelation.Contact, contactToContactRelation.Relationship);

            return toReturn;
        }

        void InitBaseProperties(
            BusinessLayer.Customers.CustomerContact customerContact,
            BusinessLayer.Codelists.CodelistItem relationType)
        {
            // Null business objects stay null. Otherwise new wrappers are created, so wrappers
            // handed out earlier are no longer the ones this object returns.
            _customerContact = customerContact != null ? new CustomerContact(customerContact, null) : null;
            _relationType = relationType != null ? new CodelistItem(relationType) : null;
        }

        /// <summary>
        /// Maps business error codes to CustomerRelationShipValidationError values in the order
        /// they are returned. Codes without a case are dropped.
        /// </summary>
        CustomerRelationshipValidationResult ToCustomerRelationshipValidationResult(
            BusinessLayer.Customers.RelationshipValidationResult relationshipsValidationResults)
        {
            var validationErrors = new List<CustomerRelationShipValidationError>();

            foreach (var error in relationshipsValidationResults.GetErrorCodes())
            {
                switch (error)
                {
                    case BusinessLayer.Customers.RelationshipValidationError.ContactIsMandatory:
                        validationErrors.Add(CustomerRelationShipValidationError.ContactIsMandatory);
                        break;
                    case BusinessLayer.Customers.RelationshipValidationError.ContactParamsErrors:
                        // Added only when at least one contact parameter error exists. Example:
                        // the codes ContactIsMandatory and ContactParamsErrors, with an empty
                        // ContactParamsErrors list, yield just ContactIsMandatory.
                        if (relationshipsValidationResults.ContactParamsErrors.Any())
                            validationErrors.Add(CustomerRelationShipValidationError
                                .OneOrMoreCustomerContactValidationsFailed);
                        break;
                    case BusinessLayer.Customers.RelationshipValidationError.CustomerIsMandatory:
                        validationErrors.Add(CustomerRelationShipValidationError.CustomerIsMandatory);
                        break;
                    case BusinessLayer.Customers.RelationshipValidationError.TheSameRelationAlreadyExists:
                        validationErrors.Add(
                            CustomerRelationShipValidationError.TheSameRelationshipAlreadyExists);
                        break;
                }
            }

            // The result is built even when no code mapped; it then holds an empty list.
            return new CustomerRelationshipValidationResult(validationErrors);
        }
    }
}
