/*
 * Wraps a business-layer contact for the application layer, and most properties pass straight
 * through to it, so edits change that object directly. When the contact comes from a
 * CustomerContactListPresenter, that presenter is kept and used to update the count on save, to
 * revert edits and to announce a newly created contact. Saving runs the business save, then copies
 * the edited fields onto the matching attending contact of the session's current activity, if
 * there is one. Validation turns business error codes into application-level ones, and the privacy
 * policy methods read the shared configuration again on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
namespace Ixritec.ApplicationLayer.Customers
{
    /// <summary>
    /// Reprezentuje kontakt.
    /// </summary>
    public class CustomerContact : IRelatableObject
    {
        /// <summary>
        /// Null when the contact was built outside a list presenter; then SaveAsync skips the count
        /// update, RaiseCreatedEvent does nothing and RevertChangesAsync throws.
        /// </summary>
        private readonly CustomerContactListPresenter _customerContactListPresenter;
        /// <summary>
        /// Not readonly because the list presenter rebinds it to a freshly loaded business object
        /// after a reload or a creation.
        /// </summary>
        private BusinessLayer.Customers.CustomerContact _customerContact;
        internal CustomerContact(BusinessLayer.Customers.CustomerContact customerContact,
            CustomerContactListPresenter customerContactListPresenter = null)
        {
            _customerContact = customerContact;
            _customerContactListPresenter = customerContactListPresenter;
        }

        /// <summary>
        /// Telefonní číslo.
        /// </summary>
        [StringLength(25)]
        public string Phone { get { return _customerContact.Phone; } set { _customerContact.Phone = value; } }

        /// <summary>
        /// Prezentér přiřazených zákazníků. Zde se pracuje s  "vazbou" kontaktu na zákazníka.
        /// </summary>
        public Customers.CustomerRelationshipsPresenter CustomerRelationshipsPresenter { get { return new CustomerRelationshipsPresenter(this, _customerContactListPresenter); } }

        /// <summary>
        /// Vrátí URL odkaz na Privacy Policy.
        /// </summary>
        public async Task<string> GetPrivacyPolicyUrlAsync()
        {
            // A new configuration object is created on every call, so nothing is cached on the
            // contact.
            var privacyPolicyConfiguration = new Core.PrivacyPolicyConfiguration();
            return await privacyPolicyConfiguration.GetUrlLinkAsync();
        }

        /// <summary>
        /// Příznak, zda má být zobrazen dialog s potvrzením editace kontaktu pro Privacy Policy
        /// </summary>
        public async Task<bool> IsConfirmPrivacyPolicyNeededForEditAsync()
        {
            // Stays false when no privacy policy URL is configured, so the edit flag alone never
            // brings up the dialog. For example, an empty URL with the edit flag on still gives
            // false.
            var showConfirmPrivacyPolicyNeededForEdit = false;

            var privacyPolicyConfiguration = new Core.PrivacyPolicyConfiguration();
            if (!string.IsNullOrEmpty(await privacyPolicyConfiguration.GetUrlLinkAsync()))
            {
                showConfirmPrivacyPolicyNeededForEdit = await privacyPolicyConfiguration.GetShowOnContactEditAsync();
            }

            return showConfirmPrivacyPolicyNeededForEdit;
        }

        /// <summary>
        /// Příznak, zda má být zobrazen dialog s potvrzením uložení nového kontaktu pro Privacy Policy
        /// </summary>
        public async Task<bool> IsConfirmPrivacyPolicyNeededForSaveAsync()
        {
            // Follows the same rule as the edit check but reads the creation flag, so a null or
            // empty URL gives false.
            var showConfirmPrivacyPolicyNeededForSave = false;

            var privacyPolicyConfiguration = new Core.PrivacyPolicyConfiguration();
            if (!string.IsNullOrEmpty(await privacyPolicyConfiguration.GetUrlLinkAsync()))
            {
                showConfirmPrivacyPolicyNeededForSave = await privacyPolicyConfiguration.GetShowOnContactCreationAsync();
            }

            return showConfirmPrivacyPolicyNeededForSave;

        }


        /// <summary>
        /// Jméno.
        /// </summary>
        [StringLength(128)]
        public string Name { get { return _customerContact.Name; } set { _customerContact.Name = value; } }

        /// <summary>
        /// Příjmení.
        /// </summary>
        [StringLength(128)]
        public string Surname { get { return _customerContact.Surname; } set { _customerContact.Surname = value; } }

        /// <summary>
        /// Salutation.
        /// </summary>
        [StringLength(128)]
        public string Salutation { get { return _customerContact.Salutation; } set { _customerContact.Salutation = value; } }

        /// <summary>
        /// Titul.
        /// </summary>
        [StringLength(128)]
        public string Title { get { return _customerContact.Title; } set { _customerContact.Title = value; } }

        /// <summary>
        /// Mobilní telefon.
        /// </summary>
        [StringLength(25)]
        public string Mobile { get { return _customerContact.Mobile; } set { _customerContact.Mobile = value; } }

        /// <summary>
        /// Fax.
        /// </summary>
        [StringLength(25)]
        public string Fax { get { return _customerContact.Fax; } set { _customerContact.Fax = value; } }

        /// <summary>
        /// E-mail.
        /// </summary>
        [StringLength(255)]
        public string Email { get { return _customerContact.Email; } set { _customerContact.Email = value; } }

        /// <summary>
        /// Poznámka.
        /// </summary>
        public string Note { get { return _customerContact.Note; } set { _customerContact.Note = value; } }

        /// <summary>
        /// Typ objektu umístěný v listu "Vztah k dalším objektům" detailu zákazníka nebo kontaktu
        /// </summary>
        public ApplicationLayer.Customers.RelatableObjectType RelatableObjectType { get { return ApplicationLayer.Customers.RelatableObjectType.CustomerContact; } }

        /// <summary>
        /// The setter lets CustomerContactListPresenter swap in a reloaded business object while
        /// this wrapper instance stays in the cached page.
        /// </summary>
        internal BusinessLayer.Customers.CustomerContact BlCustomerContact { get { return _customerContact; } set { _customerContact = value; } }

        /// <summary>
        /// Unlike InternalId, this throws InvalidOperationException for a contact that has no id,
        /// so the list presenter must only use it on saved contacts.
        /// </summary>
        internal int ContactInternalId
        {
            get
            {
                if (!_customerContact.ContactInternalId.HasValue)
                {
                    throw new InvalidOperationException();
                }

                return _customerContact.ContactInternalId.Value;
            }
        }

        /// <summary>
        /// Vrací ID končtaktu, pokud kontakt nebyl syncnutý, je null.
        /// </summary>
        public int? InternalId { get { return _customerContact.ContactInternalId; } }

        /// <summary>
        /// Uloží kontakt.
        /// </summary>
        public async Task SaveAsync(bool withConfirmPasswordPolicy = false)
        {
            // The current user is read before the scheduled work starts, and the lambda captures
            // it.
            var user = ApplicationSessionContext.Instance.CurrentUser;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_customerContactListPresenter != null)
                {
                    // A missing id marks a contact that has not been saved yet. The count is
                    // raised before Save runs, so this test still sees the unsaved state. For
                    // example, a list showing 40 contacts reports Count 41 after a new contact is
                    // saved.
                    if (!_customerContact.ContactInternalId.HasValue)
                    {
                        _customerContactListPresenter.IncrementCount();
                    }
                }

                // withConfirmPasswordPolicy is passed unchanged to the business save.
                _customerContact.Save(user.BlUser, withConfirmPasswordPolicy);
            });

            //Ak je kontakt ulozeny v aktualnej aktivite,
            //potom zaktualizuj zobrazene udaje aj v aktualnej aktivite
            if (ApplicationSessionContext.Instance.CurrentCustomerActivity != null)
            {
                // Looks for the same contact among the attending contacts of the current activity
                // using EqualsToCustomerContact. FirstOrDefault gives null when it is not there,
                // and then nothing is copied.
                var blContact =
                    (await (await ApplicationSessionContext.Instance.CurrentCustomerActivity.GetAttendingContactsPresenterAsync()).GetAttendingContacts())
                        .FirstOrDefault(x => x.EqualsToCustomerContact(this));
                if (blContact != null)
                {
                    // Copies the eight displayed fields so the activity shows the saved values;
                    // Note is not copied.
                    blContact.Mobile = Mobile;
                    blContact.Salutation = Salutation;
                    blContact.Phone = Phone;
                    blContact.Name = Name;
                    blContact.Surname = Surname;
                    blContact.Title = Title;
                    blContact.Fax = Fax;
                    blContact.Email = Email;
                }
            }
        }

        /// <summary>
        /// Vrátí nenalodovaný objekt vracný predstavuje object pred jeho modifikáciami.
        /// </summary>
        public async Task RevertChangesAsync()
        {
            // Reverting needs the list presenter, which reloads the collection and rebinds this
            // wrapper to a fresh business object, so unsaved edits held on the old object are
            // dropped.
            if (_customerContactListPresenter == null)
            {
                throw new InvalidOperationException();
            }

            await _customerContactListPresenter.RevertChangesAsync();
        }

        /// <summary>
        /// Validuje aktuálne nastavené hodnoty kontaktu.
        /// </summary>
        public async Task<CustomerContactValidationResult> ValidateAsync()
        {
            // Filled inside the scheduled work and read only after it has been awaited; an empty
            // list makes Result true.
            var failedValidations = new List<CustomerContactValidationError>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var res = _customerContact.ValidateCustomerParams();
                // Each business error code maps to the application enum value with the same
                // meaning, in the order GetErrorCodes returns them. A code not listed in the
                // switch adds nothing.
                foreach (var errorType in res.GetErrorCodes())
                {
                    switch (errorType)
                    {
                        case CustomerContactParamsValidationError.NameOrSurnameMustBeFilled:
                            failedValidations.Add(CustomerContactValidationError.NameOrSurnameMustBeFilled);
                            break;
                        case CustomerContactParamsValidationError.SurnameTooLong:
                            failedValidations.Add(CustomerContactValidationError.SurnameTooLong);
                            break;
                        case CustomerContactParamsValidationError.NameTooLong:
                            failedValidations.Add(CustomerContactValidationError.NameTooLong);
                            break;
                        case CustomerContactParamsValidationError.TitleTooLong:
                            failedValidations.Add(CustomerContactValidationError.TitleTooLong);
                            break;
                        case CustomerContactParamsValidationError.SalutationTooLong:
                            failedValidations.Add(CustomerContactValidationError.SalutationTooLong);
                            break;
                        case CustomerContactParamsValidationError.PhoneTooLong:
                            failedValidations.Add(CustomerContactValidationError.PhoneTooLong);
                            break;
                        case CustomerContactParamsValidationError.MobileTooLong:
                            failedValidations.Add(CustomerContactValidationError.MobileTooLong);
                            break;
                        case CustomerContactParamsValidationError.FaxTooLong:
                            failedValidations.Add(CustomerContactValidationError.FaxTooLong);
                            break;
                        case CustomerContactParamsValidationError.EmailTooLong:
                            failedValidations.Add(CustomerContactValidationError.EmailTooLong);
                            break;
                    }
                }
            });

            return new CustomerContactValidationResult(failedValidations);
        }

        /// <summary>
        /// Porovnaé object nebo object a aktualne zvislý.
        /// </summary>
        /// <param name="obj">Objekt na porovnání.</param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Starts as false, so any object that is not a CustomerContact, null included,
            // compares unequal.
            var res = false;

            var customerContact = obj as CustomerContact;
            if (customerContact != null)
            {
                // Reference equality is the fallback when either side has no id yet, so two
                // unsaved wrappers are equal only when they are the same instance.
                res = base.Equals(obj);

                // When both sides have ids, the ids decide and override reference equality. For
                // example, two different wrappers with id 7 are equal, while a wrapper with id 7
                // and an unsaved one fall back to reference comparison and are unequal.
                if (customerContact.BlCustomerContact.ContactInternalId.HasValue)
                {
                    if (BlCustomerContact.ContactInternalId.HasValue)
                    {
                        res = customerContact.BlCustomerContact.ContactInternalId.Value == BlCustomerContact.ContactInternalId.Value;
                    }
                }
            }

            return res;
        }


        /// <summary>
        /// Does nothing without a list presenter; otherwise the presenter reloads, finds this
        /// contact's position and raises ContactAdded.
        /// </summary>
        internal void RaiseCreatedEvent()
        {
            if (_customerContactListPresenter != null)
            {
                _customerContactListPresenter.RaiseCustomerContactOnCreatedEvent(this);
            }
        }

        /// <summary>
        /// Aktualizuje BL instanci. Zabranuje Block resetu listy na strane Detailu.
        /// </summary>
        /// <param name="customerContact"></param>
        protected void UpdateCustomerContact(BusinessLayer.Customers.CustomerContact customerContact)
        {
            // Only the wrapped instance is replaced and this wrapper object stays the same, so
            // lists on the detail side that hold it are not reset.
            _customerContact = customerContact;
        }
    }
}
