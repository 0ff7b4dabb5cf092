/*
 * An application-layer view of one relation that links a relatable object to a customer. When the
 * object's RelatableObjectType is Customer it wraps a CustomerToCustomerRelation, otherwise a
 * ContactToCustomerRelation, and every property and validation call branches the same way. The
 * cached Customer and RelationType wrappers are rebuilt whenever a business relation is assigned,
 * and the setters update them together with it. Save, remove and revert go to delegates that
 * internal code assigns.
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
    public class RelationToCustomer
    {
        /// <summary>
        /// Its RelatableObjectType is checked on each access to pick the relation field, so it
        /// decides which of the two fields below must be non-null.
        /// </summary>
        readonly IRelatableObject _relatableObject;

        /// <summary>
        /// The constructors and Bl* setters fill only one of these. A relation that doesn't match
        /// the owner's type leaves the field the branches use null.
        /// </summary>
        CustomerToCustomerRelation _customerToCustomerRelation;
        ContactToCustomerRelation _contactToCustomerRelation;

        /// <summary>
        /// InitBaseProperties creates these wrappers, and the Customer and RelationType getters
        /// return them.
        /// </summary>
        Customer _customer;
        CodelistItem _relationType;

        RelationToCustomer(IRelatableObject relatableObject, CustomerToCustomerRelation customerToCustomerRelation)
        {
            _relatableObject = relatableObject;
            _customerToCustomerRelation = customerToCustomerRelation;
        }

        RelationToCustomer(IRelatableObject relatableObject, ContactToCustomerRelation contactToCustomerRelation)
        {
            _relatableObject = relatableObject;
            _contactToCustomerRelation = contactToCustomerRelation;
        }

        #region domain delegates
        /// <summary>
        /// SaveAsync, RemoveRelationshipAsync and RevertChangesAsync await these as they are, so
        /// each must be assigned before its public method is called. Unlike RelationToContact,
        /// there is no delegate for removing the linked entity together with the relation.
        /// </summary>
        internal Func<RelationToCustomer, bool, Task> SaveAction { get; set; }
        internal Func<Task> RemoveRelationshipAction { get; set; }
        internal Func<Task> RevertedAction { get; set; }
        #endregion

        public Customer Customer
        {
            get => _customer;
            set
            {
                // Sets the cached wrapper and the active business relation's Customer together. A
                // null value clears both.
                _customer = value;

                if (_relatableObject.RelatableObjectType.Equals(RelatableObjectType.Customer))
                    _customerToCustomerRelation.Customer = value?.BlCustomer;
                else
                    _contactToCustomerRelation.Customer = value?.BlCustomer;
            }
        }

        public CodelistItem RelationType
        {
            get => _relationType;
            set
            {
                // Mirrors the Customer setter: the cached item and the business Relationship
                // change together, and null clears both.
                _relationType = value;

                if (_relatableObject.RelatableObjectType.Equals(RelatableObjectType.Customer))
                    _customerToCustomerRelation.Relationship = value?.BlCodelistItem;
                else
                    _contactToCustomerRelation.Relationship = value?.BlCodelistItem;
            }
        }
        public IRelatableObject RelatableObject => _relatableObject;

        /// <summary>
        /// Read from the active business relation on every call and never cached.
        /// </summary>
        public int? RelationInternalId
        {
            get
            {
                if (_relatableObject.RelatableObjectType.Equals(RelatableObjectType.Customer))
                    return _customerToCustomerRelation.RelationInternalId;
                else
                    return _contactToCustomerRelation.RelationInternalId;
            }
        }

        internal CustomerToCustomerRelation BlCustomerToCustomerRelation
        {
            get => _customerToCustomerRelation;
            set
            {
                // Assigning a business relation rebuilds the cached Customer and RelationType from
                // it.
                _customerToCustomerRelation = value;
                InitBaseProperties(_customerToCustomerRelation.Customer, _customerToCustomerRelation.Relationship);
            }
        }
        internal ContactToCustomerRelation BlContactToCustomerRelation
        {
            get => _contactToCustomerRelation;
            set
            {
                // Does the same rebuild for the non-customer owner case.
                _contactToCustomerRelation = value;
                InitBaseProperties(_contactToCustomerRelation.Customer, _contactToCustomerRelation.Relationship);
            }
        }

        /// <summary>
        /// Validates this relationship
        /// </summary>
        /// <returns>List of validation errors in <see cref="CustomerRelationshipValidationResult"/> class object</returns>
        public async Task<CustomerRelationshipValidationResult> ValidateAsync()
        {
            BusinessLayer.Customers.RelationshipValidationResult blValidationResult = null;
            // Validation runs inside CustomTaskScheduler.Schedule. The captured result is
            // converted to application-layer errors once the await returns.
            await CustomTaskScheduler.Schedule(() => { blValidationResult = GetValidationResult(); });

            return ToCustomerRelationshipValidationResult(blValidationResult);
        }

        /// <summary>
        /// Saves this relationship into database.
        /// </summary>
        /// <param name="withConfirmPasswordPolicy"></param>
        public async Task SaveAsync(bool withConfirmPasswordPolicy = false)
        {
            // The delegate receives this instance and the flag, and it performs the actual save.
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
        /// Cancels edit, data are loaded from database according to property RelationInternalId.
        /// Property RelationInternalId must have a value!!!! (Item with id RelationInternalId is loaded from database.)
        /// </summary>
        /// <returns></returns>
        public async Task RevertChangesAsync()
        {
            // Awaits whatever the assigned delegate does; this class itself reloads nothing.
            await RevertedAction();
        }

        /// <summary>
        /// Returns <see cref="CodelistItem"/> objects that can be selected as possible relationship types.
        /// (This method is <see cref="BUSINESS_SCHEDULER"/>.)
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetTypeRelationshipPossibleValuesAsync()
        {
            BusinessLayer.Codelists.CodelistItemCollection bItemCollection = null;

            // Only the choice of the static possible-values collection runs on the scheduler.
            // GetCodelistValuesAsync is awaited after that completes.
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_relatableObject.RelatableObjectType.Equals(RelatableObjectType.Customer))
                    bItemCollection = CustomerToCustomerRelation.RelationshipPossibleValues;
                else
                    bItemCollection = ContactToCustomerRelation.RelationshipPossibleValues;
            });

            return await bItemCollection.GetCodelistValuesAsync();
        }

        /// <summary>
        /// Returns the business result of Validate on the active relation without mapping it.
        /// ValidateAsync calls this on the scheduler.
        /// </summary>
        internal BusinessLayer.Customers.RelationshipValidationResult GetValidationResult()
        {
            BusinessLayer.Customers.RelationshipValidationResult bCustomerRelationshipValidationResults;
            if (_relatableObject.RelatableObjectType.Equals(RelatableObjectType.Customer))
                bCustomerRelationshipValidationResults = _customerToCustomerRelation.Validate();
            else
                bCustomerRelationshipValidationResults = _contactToCustomerRelation.Validate();

            return bCustomerRelationshipValidationResults;
        }

        /// <summary>
        /// The private constructor stores only the relation, so this factory also fills the cached
        /// Customer and RelationType from it.
        /// </summary>
        [SchedulerInvocationRequired]
        internal static RelationToCustomer Create(IRelatableObject relatableObject,
            CustomerToCustomerRelation customerToCustomerRelation)
        {
            RelationToCustomer toReturn = new RelationToCustomer(relatableObject, customerToCustomerRelation);
            toReturn.InitBaseProperties(customerToCustomerRelation.Customer, customerToCustomerRelation.Relationship);

            return toReturn;
        }

        /// <summary>
        /// Overload for a non-customer owner, taking a ContactToCustomerRelation.
        /// </summary>
        [SchedulerInvocationRequired]
        internal static RelationToCustomer Create(IRelatableObject relatableObject,
            ContactToCustomerRelation customerToContactRelation)
        {
            RelationToCustomer toReturn = new RelationToCustomer(relatableObject, customerToContactRelation);
            toReturn.InitBaseProperties(customerToContactRelation.Customer, customerToContactRelation.Relationship);

            return toReturn;
        }

        void InitBaseProperties(
            BusinessLayer.Customers.Customer customer,
            BusinessLayer.Codelists.CodelistItem relationType)
        {
            // Null stays null. Otherwise a new Customer and CodelistItem wrapper are made each
            // time, replacing instances returned earlier.
            _customer = customer != null ? new Customer(customer) : null;
            _relationType = relationType != null ? new CodelistItem(relationType) : null;
        }

        /// <summary>
        /// Translates each business error code, keeping their order. Codes with no case are left
        /// out of the result.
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
                        // Counted only when ContactParamsErrors has entries. Example: the codes
                        // CustomerIsMandatory and ContactParamsErrors, with none listed, give a
                        // result with CustomerIsMandatory alone.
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

            // Built even when nothing mapped, in which case the list is empty.
            return new CustomerRelationshipValidationResult(validationErrors);
        }
    }
}
