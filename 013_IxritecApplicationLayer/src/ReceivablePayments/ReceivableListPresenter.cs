/*
 * Presents a customer's open receivables and credits to the UI and prepares payments against them.
 * Blocking business-layer work, such as loading open items and cash desks or creating a payment,
 * runs inside CustomTaskScheduler.Schedule. Receivable and credit lists come from a
 * ReceivableListRepository built from the same customer and open-item collection. Payments receive
 * callbacks into this presenter, so changes to receivables or available credit surface as events
 * posted to the UI context. The shared OpenItemCollection is loaded by two methods with different
 * filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.ReceivablePayments;
using CashDesk = Ixritec.BusinessLayer.ReceivablePayments.CashDesk;
using CashDeskCollection = Ixritec.BusinessLayer.ReceivablePayments.CashDeskCollection;
using EditableReceivablePayment = Ixritec.BusinessLayer.ReceivablePayments.EditableReceivablePayment;
using OpenItem = Ixritec.BusinessLayer.ReceivablePayments.OpenItem;
using OpenItemCollection = Ixritec.BusinessLayer.ReceivablePayments.OpenItemCollection;
using OpenItemCollectionFilterBuilder = Ixritec.BusinessLayer.ReceivablePayments.OpenItemCollectionFilterBuilder;

namespace Ixritec.ApplicationLayer.ReceivablePayments
{
    public class ReceivableListPresenter
    {
        private readonly Customer _customer;
        private readonly OpenItemCollection _openItemCollection;
        private readonly Users.User _currentUser;
        private readonly ReceivableListRepository _receivableListRepository;

        internal ReceivableListPresenter(OpenItemCollection openItemCollection, Customer customer)
            : this(openItemCollection, ApplicationSessionContext.Instance, customer)
        {
        }

        /// <summary>
        /// The session context is read only here, to capture the current user and the cash desks
        /// reached through it.
        /// </summary>
        internal ReceivableListPresenter(OpenItemCollection openItemCollection, ApplicationSessionContext sessionContext, Customer customer)
        {
            _openItemCollection = openItemCollection;
            _customer = customer;
            _currentUser = sessionContext.CurrentUser;
            _receivableListRepository = new ReceivableListRepository(customer, openItemCollection);
        }

        public event EventHandler ReceivableCollectionChanged;

        public event EventHandler AvailableCreditChanged;

        /// <summary>
        /// Gathers every failure that applies instead of stopping at the first one, so the caller
        /// can report all reasons at once; the list may end up empty.
        /// </summary>
        public async Task<PayReceivableValidation> CanPayAnyReceivableAsync()
        {
            var result = new List<PayReceivableValidationFailure>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var filter = new OpenItemCollectionFilterBuilder();
                filter.FilterOpenItemsWhereOpenItemIs((Ixritec.BusinessLayer.ReceivablePayments.OpenItemType)OpenItemType.Receivable);
                _openItemCollection.LoadItems(filter);
                CashDeskCollection cashDeskCollection = _currentUser.CashDesks;
                cashDeskCollection.LoadItems();

                // A missing cash desk blocks payment only when the customer also has no positive
                // credit. With no cash desks, AvailableCredit 0 adds the failure, while
                // AvailableCredit 10 does not. A payment is created through AddReceivablePayment
                // just to read that credit.
                if (!cashDeskCollection.Any() && _customer.AddReceivablePayment().AvailableCredit <= 0)
                {
                    result.Add(PayReceivableValidationFailure.CashDeskMissingAndCreditNotAvailable);
                }

                // The count reflects the receivable-only filter loaded just above.
                if (_openItemCollection.Count == 0)
                {
                    result.Add(PayReceivableValidationFailure.ReceivablesNotAvailable);
                }

                if (ApplicationSessionContext.Instance.CurrentTrip == null)
                {
                    result.Add(PayReceivableValidationFailure.NoRunningTrip);
                }
            });

            // This check runs outside the scheduled work because it awaits its own configuration
            // lookup. It applies only when no customer activity is current.
            if (ApplicationSessionContext.Instance.CurrentCustomerActivity == null)
            {
                if (!(await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetCanPayAndCancelReceivablePaymentOutsideVisitAsync()))
                {
                    result.Add(PayReceivableValidationFailure.CanNotPayOutsideVisit);
                }
            }

            return new PayReceivableValidation(result);
        }

        public Task<bool> IsReceivablePayersPayEnabledAsync()
        {
            return ApplicationSessionContext.Instance.CurrentUser.Configuration.GetIsReceivablePayersPayEnabledAsync();
        }

        public async Task<ReceivableCollectionPresenter> GetReceivableCollectionAsync(ReceivableFilter receivableFilter)
        {
            return await _receivableListRepository.GetReceivableCollectionAsync(receivableFilter);
        }

        /// <summary>
        /// Returns each other customer found on the open items once, matched by CustomerInternalId
        /// and excluding this presenter's customer. Items for A, B, B and the customer itself yield
        /// A and B. Each entry is wrapped in a new application-layer Customer.
        /// </summary>
        public async Task<CollectionPresenter<Customer>> GetAvailableOtherCustomersFromReceivablesAndCreditsAsync()
        {
            var customers = new List<Customer>();

            await CustomTaskScheduler.Schedule(() =>
            {
                // Loads without a filter, unlike the receivable-only load in
                // CanPayAnyReceivableAsync.
                _openItemCollection.LoadItems();
                var customerCollection = _openItemCollection.Where(x => x.Customer != null && !x.Customer.CustomerInternalId.Equals(_customer.CustomerInternalId)).Select(x => x.Customer);

                foreach (var customer in customerCollection)
                {
                    // Linear search through the result so far, so the first occurrence of each
                    // customer is the one kept.
                    var existing = customers.FirstOrDefault(x => x.CustomerInternalId.Equals(customer.CustomerInternalId));
                    if (existing == null)
                    {
                        customers.Add(new Customer(customer));
                    }
                }
            });

            return new CollectionPresenter<Customer>(customers);
        }

        /// <summary>
        /// Builds a new payment for the customer, repairing its configuration first if needed, and
        /// returns null only if the scheduled work never assigns the result.
        /// </summary>
        public async Task<ReceivablePayment> GetPayment()
        {
            ReceivablePayment result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                EditableReceivablePayment payment = _customer.AddReceivablePayment();

                ReceivablePaymentConfigurationAndCustomizationError configurationError = this.SwitchActualConfigurationToDefaultConfigurationIfNecessary(payment);

                // The two raise methods are passed as callbacks, which lets the payment notify
                // this presenter's subscribers when receivables or credit change.
                result = ReceivablePayment.Create(this.RaiseReceivableCollectionChangedEvent, this.RaiseAvailableCreditChangedEvent, new ReceivablePaymentMechanism(), payment, configurationError, _receivableListRepository);
            });

            return result;
        }

        public async Task<CreditCollectionPresenter> GetCreditCollectionAsync(ReceivableFilter receivableFilter)
        {
            return await _receivableListRepository.GetCreditCollectionAsync(receivableFilter);
        }

        /// <summary>
        /// Falls back to the default configuration only for corrupted or missing configuration; any
        /// other error leaves the configuration untouched. The original error is returned even
        /// after switching, so the caller can still report it.
        /// </summary>
        private ReceivablePaymentConfigurationAndCustomizationError SwitchActualConfigurationToDefaultConfigurationIfNecessary(EditableReceivablePayment receivablePayment)
        {
            ReceivablePaymentConfigurationAndCustomizationError configurationError = (Ixritec.ApplicationLayer.ReceivablePayments.ReceivablePaymentConfigurationAndCustomizationError)receivablePayment.ValidateConfigurationAndCustomization();

            if (configurationError == ReceivablePaymentConfigurationAndCustomizationError.CorruptedConfigurationOrCustomization || configurationError == ReceivablePaymentConfigurationAndCustomizationError.MissingConfiguration)
            {
                receivablePayment.SwitchActualConfigurationToDefaultConfiguration();
            }

            return configurationError;
        }

        private void RaiseReceivableCollectionChangedEvent()
        {
            // Copying the delegate to a local keeps the null check and the invocation on the same
            // handler list, even if subscribers change in between. Posting to the UI context lets
            // handlers update the UI when the callback fires from scheduled work.
            EventHandler handler = this.ReceivableCollectionChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        private void RaiseAvailableCreditChangedEvent()
        {
            // Same pattern as the receivable event, for credit changes.
            EventHandler handler = this.AvailableCreditChanged;

            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }
    }
}
