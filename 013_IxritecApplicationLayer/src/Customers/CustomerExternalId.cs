/*
 * Read-only wrapper for a business-layer customer external id. The plain properties read straight
 * through, and the three async getters build a codelist item or Customer wrappers inside
 * CustomTaskScheduler work. Each getter returns null when the business reference is null, and
 * every call creates a new wrapper object.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;

namespace Ixritec.ApplicationLayer.Customers
{
    /// <summary>
    /// Reprezentuje externí ID zákazníka.
    /// </summary>
    public class CustomerExternalId
    {
        /// <summary>
        /// The only state held here; every property reads through it.
        /// </summary>
        private readonly BusinessLayer.Customers.CustomerExternalId _customerExternalId;

        /// <summary>
        /// The business object is stored as given, and only code in the same assembly can create
        /// these wrappers.
        /// </summary>
        internal CustomerExternalId(BusinessLayer.Customers.CustomerExternalId customerExternalId)
        {
            _customerExternalId = customerExternalId;
        }

        /// <summary>
        /// ID externího identifikátoru.
        /// </summary>
        public int CustomerExternalIdInternalId
        {
            get
            {
                return _customerExternalId.CustomerExternalIdInternalId;
            }
        }

        /// <summary>
        /// Interní ID zákazníka.
        /// </summary>
        public string Id
        {
            get
            {
                return _customerExternalId.Id;
            }
        }

        /// <summary>
        /// Externí ID zákazníka.
        /// </summary>
        public string ExternalId
        {
            get
            {
                return _customerExternalId.ExternalId;
            }
        }

        /// <summary>
        /// Poznámka k ID zákazníka.
        /// </summary>
        public string Note
        {
            get
            {
                return _customerExternalId.Note;
            }
        }

        /// <summary>
        /// Vrátí typ externího ID zákazníka.
        /// </summary>
        public async Task<ApplicationLayer.Codelists.CodelistItem> GetExternalIdTypeAsync()
        {
            // Stays null when the business object has no external id type, so callers must handle
            // a null result.
            ApplicationLayer.Codelists.CodelistItem codelistItem = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_customerExternalId.ExternalIdType != null)
                {
                    codelistItem = new ApplicationLayer.Codelists.CodelistItem(_customerExternalId.ExternalIdType);
                }
            });

            return codelistItem;
        }

        /// <summary>
        /// Vrátí zákazníka v externím ID.
        /// </summary>
        public async Task<Customer> GetCustomerAsync()
        {
            // The result is captured from the scheduled work and is null when the external id has
            // no customer.
            Customer customer = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_customerExternalId.Customer != null)
                {
                    customer = new Customer(_customerExternalId.Customer);
                }
            });

            return customer;
        }

        /// <summary>
        /// Vrátí velkoobchodníka v externím ID.
        /// </summary>
        public async Task<Customer> GetWholesalerAsync()
        {
            // The same pattern as GetCustomerAsync, but for the wholesaler, which is also wrapped
            // as a Customer.
            Customer customer = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_customerExternalId.Wholesaler != null)
                {
                    customer = new Customer(_customerExternalId.Wholesaler);
                }
            });

            return customer;
        }
    }
}
