/*
 * Wraps a business-layer order and exposes its identifiers, weights and totals as read-only
 * properties. Its async accessors run business-layer reads through CustomTaskScheduler.Schedule,
 * capture the value in a local variable and return it after the await. Derived order types supply
 * the configuration, the order type and a cleanup action for drafts. Some state is filled lazily
 * and then reused: the general-info collection, the mail notification recipients and the cached
 * result of configuration validation. Tile rows are built in a fixed order: first a broken or
 * missing configuration is switched to the default, then the already known contexts (customer,
 * sales team) are worked out, and those are passed to the derived configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations;
using Ixritec.ApplicationLayer.Documents.Orders.Data;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.BusinessLayer.GeneralInfo;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// Represents a base class for an order.
    /// </summary>
    public abstract class Order
    {
        #region Public properties

        /// <summary>
        /// Returns the wrapped business-layer order as it is right now. SetBlOrder and
        /// ResetConfigurationToDefaultConfiguration can replace it, so a reference taken earlier
        /// may no longer be the wrapped order.
        /// </summary>
        public BusinessLayer.Documents.Orders.Order BlOrder => _order;

        /// <summary>Order internal identifier</summary>
        public int? OrderInternalId => _order.OrderInternalId;

        /// <summary>Order number</summary>
        public string OrderNumber => _order.OrderNumber;

        /// <summary>Net weight (kg)</summary>
        public decimal? NettoWeight => _order.NettoWeight;

        /// <summary>Total number of eaches</summary>
        public decimal TotalNumberOfEaches => _order.TotalNumberOfEaches;

        /// <summary>Gross weight (kg)</summary>
        [MaxCountOfDigits(14), MaxCountOfDecimalPlaces(4)]
        public decimal? GrossWeight => _order.GrossWeight;

        /// <summary>Total volume (m3)</summary>
        [MaxCountOfDigits(14), MaxCountOfDecimalPlaces(4)]
        public decimal? TotalVolume => _order.TotalVolume;

        /// <summary>Total order value (including VAT)</summary>
        [MaxCountOfDigits(17), MaxCountOfDecimalPlaces(4)]
        public decimal TotalValue => _order.TotalValue;

        /// <summary>Value of VAT</summary>
        [MaxCountOfDigits(17), MaxCountOfDecimalPlaces(4)]
        public decimal TotalVAT => TotalValue - TotalValueWithoutVAT;

        /// <summary>Total value without VAT</summary>
        [MaxCountOfDigits(17), MaxCountOfDecimalPlaces(4)]
        public decimal TotalValueWithoutVAT => _order.TotalValueWithoutVAT;

        /// <summary> Total value of all products in the order without discounts and VAT.
        /// Note: discounts are exclusive with surcharges (the sales team and/or particular terms of supply)</summary>
        [MaxCountOfDigits(17), MaxCountOfDecimalPlaces(4)]
        public decimal TotalValueWithoutDiscountsAndVAT => _order.TotalValueWithoutDiscountsAndVAT;

        /// <summary>
        /// Built on first read and kept for the lifetime of this wrapper, so every caller works on
        /// the same collection instance.
        /// </summary>
        internal GenInfoCollection GenInfoCollection
        {
            get
            {
                // Cas 10613 - Order edition - Save any data -> Order update : genInfo
                if (_genInfoCollection == null)
                {
                    // Uses the order's current general info and only creates a new collection when
                    // there is none. Neither SetBlOrder nor
                    // ResetConfigurationToDefaultConfiguration clears this cache, so it stays tied
                    // to the order that was wrapped when it was first read.
                    _genInfoCollection = _order.CurrentGenInfo ?? _order.CreateGenInfo();
                }
                return _genInfoCollection;
            }
        }

        #endregion

        #region fields

        /// <summary>
        /// Cached result of ValidateConfigurationAndCustomization, where null means not validated
        /// yet. ResetConfigurationToDefaultConfiguration clears it.
        /// </summary>
        private OrderConfigurationAndCustomizationError? _configurationAndCustomizationError;
        private BusinessLayer.Documents.Orders.Order _order;
        /// <summary>
        /// Set by the first call to SwitchActualConfigurationToDefaultConfigurationIfNecessary, so
        /// the switch to the default configuration is tried at most once per loaded order, until
        /// ResetConfigurationToDefaultConfiguration clears the flag.
        /// </summary>
        private bool _isOrderConfigurationAndCustomizationChecked;

        private GenInfoCollection _genInfoCollection;

        #endregion

        #region Internal methods and properties

        #region Constructor

        /// <summary>
        /// Only stores the given order; nothing is loaded or validated until a member asks for it.
        /// </summary>
        internal Order(BusinessLayer.Documents.Orders.Order order)
        {
            _order = order;
        }

        #endregion

        #region /Abstract methods/

        /// <summary>
        /// To be overriden by childs
        /// </summary>
        internal abstract void FreeUpOrderDraftCreatedAction();

        /// <summary>
        /// To be overriden by childs
        /// </summary>
        /// <returns>The order configuration.</returns>
        internal abstract OrderConfiguration GetConfiguration();

        /// <summary>
        /// To be overriden by childs
        /// </summary>
        /// <returns>The order type.</returns>
        public abstract System.Threading.Tasks.Task<OrderTypeSTData> GetTypeAsync();

        #endregion /Abstract methods/

        protected List<Contact> AvailableContacts { get; set; }
        /// <summary>
        /// Null until InitRecipientCollectionIfNeededAsync loads it, then reused. The private
        /// setter means derived classes can read the list but not replace it.
        /// </summary>
        protected List<OrderMailNotificationRecipient> Recipients { get; private set; }

        /// <summary>
        /// Gets the order customer.
        /// </summary>
        /// <returns>The order customer.</returns>
        public async System.Threading.Tasks.Task<Customer> GetCustomerAsync()
        {
            Customer customer = null;
            // The business-layer read runs inside the scheduled delegate and its result is
            // captured in the local variable. The returned customer is null when the order has no
            // customer, as GetCustomer shows.
            await CustomTaskScheduler.Schedule(() =>
            {
                customer = GetCustomer();
            });
            return customer;
        }

        /// <summary>
        /// Gets following order number for logged user
        /// </summary>
        /// <returns>The following order number.</returns>
        public async System.Threading.Tasks.Task<string> GetFollowingOrderNumberForCurrentlySignedUser()
        {
            string followingOrderNumber = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                // A static lookup keyed on the signed-in user rather than on this order, so it
                // needs ApplicationSessionContext to hold a current user. The value does not
                // depend on which order instance it is called on.
                followingOrderNumber = BusinessLayer.Documents.Orders.Order.GetFollowingOrderNumberForUser(
                    ApplicationSessionContext.Instance.CurrentUser.BlUser);
            });

            return followingOrderNumber;
        }

        /// <summary>
        /// Gets the order sales team.
        /// </summary>
        /// <returns>The order sales team.</returns>
        public async System.Threading.Tasks.Task<SalesTeam> GetSalesTeamAsync()
        {
            SalesTeam result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                result = GetSalesTeam();
            });
            return result;
        }

        /// <summary>
        /// Gets the label of codelist 1.
        /// </summary>
        /// <returns>The codelist 1 label.</returns>
        public async System.Threading.Tasks.Task<string> GetCodelist1LabelAsync()
        {
            string codelist1Label = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // Like the other label getters, this reads a static property of the business-layer
                // order class, so the label is the same for every order instance.
                codelist1Label = BusinessLayer.Documents.Orders.Order.Codelist1Label;
            });
            return codelist1Label;
        }

        /// <summary>
        /// Gets the label of codelist 2.
        /// </summary>
        /// <returns>The codelist 2 label.</returns>
        public async System.Threading.Tasks.Task<string> GetCodelist2LabelAsync()
        {
            string codelist2Label = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                codelist2Label = BusinessLayer.Documents.Orders.Order.Codelist2Label;
            });
            return codelist2Label;
        }

        /// <summary>
        /// Gets the label of codelist 3.
        /// </summary>
        /// <returns>The codelist 3 label.</returns>
        public async System.Threading.Tasks.Task<string> GetCodelist3LabelAsync()
        {
            string codelist3Label = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                codelist3Label = BusinessLayer.Documents.Orders.Order.Codelist3Label;
            });
            return codelist3Label;
        }

        /// <summary>
        /// Gets the label of codelist 4.
        /// </summary>
        /// <returns>The codelist 4 label.</returns>
        public async System.Threading.Tasks.Task<string> GetCodelist4LabelAsync()
        {
            string codelist4Label = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                codelist4Label = BusinessLayer.Documents.Orders.Order.Codelist4Label;
            });
            return codelist4Label;
        }

        /// <summary>
        /// Gets the label of codelist 5.
        /// </summary>
        /// <returns>The codelist 5 label.</returns>
        public async System.Threading.Tasks.Task<string> GetCodelist5LabelAsync()
        {
            string codelist5Label = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                codelist5Label = BusinessLayer.Documents.Orders.Order.Codelist5Label;
            });
            return codelist5Label;
        }

        /// <summary>
        /// Gets the label of codelist 6.
        /// </summary>
        /// <returns>The codelist 6 label.</returns>
        public async System.Threading.Tasks.Task<string> GetCodelist6LabelAsync()
        {
            string codelist6Label = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                codelist6Label = BusinessLayer.Documents.Orders.Order.Codelist6Label;
            });
            return codelist6Label;
        }

        /// <summary>
        /// Gets the label of the text field.
        /// </summary>
        /// <returns>The text field label.</returns>
        public async System.Threading.Tasks.Task<string> GetTextFieldLabelAsync()
        {
            string textFieldLabel = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                textFieldLabel = BusinessLayer.Documents.Orders.Order.TextFieldLabel;
            });
            return textFieldLabel;
        }

        /// <summary>
        /// Gets the label of the integer field.
        /// </summary>
        /// <returns>The integer field label.</returns>
        public async System.Threading.Tasks.Task<string> GetIntegerFieldLabelAsync()
        {
            string integerFieldLabel = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                integerFieldLabel = BusinessLayer.Documents.Orders.Order.IntegerFieldLabel;
            });
            return integerFieldLabel;
        }

        /// <summary>
        /// Gets the label of the decimal field.
        /// </summary>
        /// <returns>The decimal field label.</returns>
        public async System.Threading.Tasks.Task<string> GetDecimalFieldLabelAsync()
        {
            string decimalFieldLabel = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                decimalFieldLabel = BusinessLayer.Documents.Orders.Order.DecimalFieldLabel;
            });
            return decimalFieldLabel;
        }

        /// <summary>
        /// Gets order mail notification recipients
        /// </summary>
        /// <returns>The recipients of the order mail.</returns>
        public async System.Threading.Tasks.Task<CollectionPresenter<OrderMailNotificationRecipient>> GetRecipientsAsync()
        {
            // Recipients are loaded on the first call only. Later calls wrap the same cached list
            // in a new presenter, so changes made through one presenter's list are seen by the
            // next.
            await InitRecipientCollectionIfNeededAsync();
            return new CollectionPresenter<OrderMailNotificationRecipient>(Recipients);
        }

        /// <summary>
        /// Two wrappers are equal when both business-layer orders have an internal id and the ids
        /// match. If either id is missing, they are equal when their temporary internal ids match.
        /// When either wrapper has no business-layer order, the result falls back to object
        /// reference equality from base.Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            var result = false;
            var other = obj as Order;
            if (other != null)
            {
                result = base.Equals(obj);
                if (BlOrder != null && other.BlOrder != null)
                {
                    if (BlOrder.OrderInternalId != null && other.BlOrder.OrderInternalId != null)
                    {
                        result = BlOrder.OrderInternalId == other.BlOrder.OrderInternalId;
                    }
                    else
                    {
                        // Example: a saved order with internal id 5 compared with a new draft
                        // whose id is null ends up here, so the two are equal only if their
                        // temporary ids match.
                        result = BlOrder.TemporaryOrderInternalId == other.BlOrder.TemporaryOrderInternalId;
                    }
                }
            }

            return result;
        }

        public async System.Threading.Tasks.Task<CollectionPresenter<Configurations.OrderTile.OrderTileRow>> GetTileRowsAsync(
            bool isCustomerContext)
        {
            // Runs before the known contexts are collected, so the derived configuration builds
            // its rows from a configuration that has already been checked and, if needed, replaced
            // by the default.
            await CustomTaskScheduler.Schedule(SwitchActualConfigurationToDefaultConfigurationIfNecessary);
            var knownContexts = await GetKnownContexts(isCustomerContext);
            return await GetConfiguration().GetTileRowsAsync(knownContexts);
        }

        /// <summary>
        /// In customer context the customer is always known, and the sales team is added only when
        /// the customer has exactly one sales team. Outside customer context, the sales team is
        /// known only when the signed-in user belongs to exactly one. Example: a customer with two
        /// sales teams yields just [Customer], and a user with one team outside customer context
        /// yields [SalesTeam].
        /// </summary>
        internal async System.Threading.Tasks.Task<List<Configurations.OrderTile.FinalOrderKnownContext>> GetKnownContexts(bool isCustomerContext)
        {
            var knownContexts = new List<Configurations.OrderTile.FinalOrderKnownContext>();
            // Fetched in both branches, but only used in customer context, where the order needs a
            // customer because GetAllSalesTeamsAsync is called on it.
            var customer = await GetCustomerAsync();

            if (isCustomerContext)
            {
                knownContexts.Add(Configurations.OrderTile.FinalOrderKnownContext.Customer);

                var count = (await customer.GetAllSalesTeamsAsync()).Count();
                if (count == 1)
                {
                    knownContexts.Add(Configurations.OrderTile.FinalOrderKnownContext.SalesTeam);
                }
            }
            else
            {
                var count = (await ApplicationSessionContext.Instance.CurrentUser.GetSalesTeamsForUserOnlyAsync()).Count();
                if (count == 1)
                {
                    knownContexts.Add(Configurations.OrderTile.FinalOrderKnownContext.SalesTeam);
                }
            }

            return knownContexts;
        }

        /// <summary>
        /// Builds a new wrapper on each call, so two calls give distinct instances for the same
        /// sales team. Returns null when the order has no sales team.
        /// </summary>
        internal SalesTeam GetSalesTeam()
        {
            SalesTeam salesTeam = null;
            if (_order.SalesTeam != null)
            {
                salesTeam = new SalesTeam(_order.SalesTeam);
            }
            return salesTeam;
        }

        /// <summary>
        /// Builds a new wrapper on each call, and returns null when the order has no customer.
        /// GetCustomerAsync relies on this null case.
        /// </summary>
        internal Customer GetCustomer()
        {
            Customer customer = null;
            if (_order.Customer != null)
            {
                customer = new Customer(_order.Customer);
            }
            return customer;
        }

        /// <summary>
        /// Replaces the wrapped order but keeps the cached validation result and the
        /// configuration-checked flag, unlike ResetConfigurationToDefaultConfiguration.
        /// </summary>
        internal void SetBlOrder(BusinessLayer.Documents.Orders.Order order)
        {
            _order = order;
        }

        protected async System.Threading.Tasks.Task InitRecipientCollectionIfNeededAsync()
        {
            if (Recipients == null)
            {
                // The load runs on the scheduler. The collection's items are loaded only if they
                // are not loaded yet, and then each business-layer recipient is wrapped into a new
                // list.
                await CustomTaskScheduler.Schedule(() =>
                {
                    var orderBlOrderMailNotificationRecipients = _order.OrderMailNotificationRecipients;
                    if (!orderBlOrderMailNotificationRecipients.IsLoaded)
                    {
                        orderBlOrderMailNotificationRecipients.LoadItems();
                    }

                    Recipients = orderBlOrderMailNotificationRecipients.Select(x => new OrderMailNotificationRecipient(x)).ToList();
                });
            }
        }

        /// <summary>
        /// Validates once and caches the result; pass revalidate to force a fresh business-layer
        /// call. The business-layer value is cast straight to the application-layer enum, so it is
        /// mapped by its numeric value.
        /// </summary>
        protected OrderConfigurationAndCustomizationError GetOrderConfigurationAndCustomizationError(bool revalidate = false )
        {
            if (!_configurationAndCustomizationError.HasValue || revalidate)
            {
                _configurationAndCustomizationError = (OrderConfigurationAndCustomizationError)_order.ValidateConfigurationAndCustomization();
            }
            return _configurationAndCustomizationError.Value;
        }

        protected void SwitchActualConfigurationToDefaultConfigurationIfNecessary()
        {
            // The validation result is read, and cached on first use, even when the checked flag
            // is already set.
            var customizationValidationError = GetOrderConfigurationAndCustomizationError();
            //Update configuration, only once (when the order is loaded (not for a search)).
            if (!_isOrderConfigurationAndCustomizationChecked)
            {
                // Only a corrupted or missing configuration triggers the switch; any other
                // validation result leaves the current configuration in place.
                if (customizationValidationError ==
                        OrderConfigurationAndCustomizationError.CorruptedConfigurationOrCustomization ||
                    customizationValidationError == OrderConfigurationAndCustomizationError.MissingConfiguration)
                {
                    _order.SwitchActualConfigurationToDefaultConfiguration();
                }
            }
            // Set whatever the outcome, so later calls, for example from repeated
            // GetTileRowsAsync, skip the switch.
            _isOrderConfigurationAndCustomizationChecked = true;
        }

        /// <summary>
        /// Swaps in a new order and clears both the cached validation and the checked flag. The
        /// next SwitchActualConfigurationToDefaultConfigurationIfNecessary then validates the new
        /// order and may switch its configuration again.
        /// </summary>
        protected void ResetConfigurationToDefaultConfiguration(
            BusinessLayer.Documents.Orders.Order order)
        {
            _order = order;
            _configurationAndCustomizationError = null;
            _isOrderConfigurationAndCustomizationChecked = false;
        }

        /// <summary>
        /// Runs synchronously on the caller's thread, not through the scheduler. The order's mail
        /// recipients are loaded if needed and wrapped as email recipients, then passed with
        /// searchString to the customer's contact lookup.
        /// </summary>
        protected CollectionPresenter<Contact> GetAvailableContacts(string searchString)
        {
            var recipients = new List<EmailRecipient>();
            if (!_order.OrderMailNotificationRecipients.IsLoaded)
            {
                _order.OrderMailNotificationRecipients.LoadItems();
            }

            foreach (var recipient in _order.OrderMailNotificationRecipients)
            {
                recipients.Add(new EmailRecipient(recipient));
            }

            // Builds the customer wrapper directly from the order's customer, without the null
            // check that GetCustomer applies.
            var cust = new Customer(_order.Customer);
            var contacts = cust.GetAvailableContacts(recipients, searchString);
            return new CollectionPresenter<Contact>(contacts);
        }
        #endregion
    }
}
