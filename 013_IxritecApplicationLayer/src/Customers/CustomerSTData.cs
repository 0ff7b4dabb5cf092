/*
 * Wraps one business-layer sales-team data record for a single customer and presents its fields
 * and related business objects to the application layer. Create builds an instance and wraps the
 * twelve codelist values and four preferred partners once, while most other properties read
 * straight from the wrapped record on every access. Each async method does its business-layer
 * loading inside CustomTaskScheduler.Schedule, then returns application-layer wrappers or
 * collection presenters. CalculateVisitPriorityAsync turns the expected visit frequency and the
 * days since the last visit into a priority value and a color.
 */
namespace Ixritec.ApplicationLayer.Customers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Ixritec.ApplicationLayer.Codelists;
    using Ixritec.ApplicationLayer.Core;
    using Ixritec.ApplicationLayer.Core.Attributes;
    using Ixritec.ApplicationLayer.Core.AyncSupport;
    using Ixritec.ApplicationLayer.Core.Fields;
    using Ixritec.ApplicationLayer.Core.Presenters;
    using Ixritec.ApplicationLayer.Customers.Classifications;
    using Ixritec.ApplicationLayer.GeneralInfo;
    using Ixritec.ApplicationLayer.Payments;
    using Ixritec.ApplicationLayer.PaymentTerms;
    using Ixritec.ApplicationLayer.StoreRatings;
    using Ixritec.BusinessLayer.Customers;
    using Ixritec.BusinessLayer.GeneralInfo;
    using SalesTeams = Ixritec.BusinessLayer.SalesTeams;

    /// <summary>
    ///     Provides a way to access sales team specific data for a given customer.
    /// </summary>
    public class CustomerSTData
    {
        /// <summary>
        /// Customer this data belongs to; it supplies the internal id for Equals, the last visit
        /// date for visit priority and the external ids paired with wholesalers.
        /// </summary>
        private readonly Customer _customer;
        /// <summary>
        /// Wrapped business record; the pass-through properties read it on each access, so they
        /// show its current values rather than values captured at creation.
        /// </summary>
        private readonly BusinessLayer.Customers.CustomerSTData _customerSTData;
        /// <summary>
        /// Created once per instance and used only by GetGenInfoFieldsAsync to turn loaded gen info
        /// items into groups.
        /// </summary>
        private readonly GenInfoFieldRepository _genInfoFieldRepository;
        /// <summary>
        /// Read from the record in the constructor; its internal id is handed to every
        /// StoreRatingPresenter this class builds.
        /// </summary>
        private readonly SalesTeams.SalesTeam _salesTeam;

        /// <summary>
        /// The twelve codelist fields are assigned only in Create's object initializer and are
        /// never re-read from the record afterwards; a field is null when the record had no value
        /// for it.
        /// </summary>
        private CodelistItem _sTCodelist1Value;
        private CodelistItem _sTCodelist2Value;
        private CodelistItem _sTCodelist3Value;
        private CodelistItem _sTCodelist4Value;
        private CodelistItem _sTCodelist5Value;
        private CodelistItem _sTCodelist6Value;
        private CodelistItem _sTCodelist7Value;
        private CodelistItem _sTCodelist8Value;
        private CodelistItem _sTCodelist9Value;
        private CodelistItem _sTCodelist10Value;
        private CodelistItem _sTCodelist11Value;
        private CodelistItem _sTCodelist12Value;

        /// <summary>
        /// Preferred partners are wrapped once in Create, like the codelist fields, and stay null
        /// when the record has none.
        /// </summary>
        private Customer _preferredWholesaler;
        private Customer _preferredBillTo;
        private Customer _preferredShipTo;
        private Customer _preferredPayer;

        /// <summary>
        /// Only Create calls this constructor; it dereferences customerSTData.SalesTeam, so the
        /// record must not be null.
        /// </summary>
        private CustomerSTData(Customer customer, BusinessLayer.Customers.CustomerSTData customerSTData)
        {
            _customer = customer;
            _customerSTData = customerSTData;
            _salesTeam = customerSTData.SalesTeam;
            _genInfoFieldRepository = new GenInfoFieldRepository();
        }

        /// <summary>
        ///     Gets the value of sales team codelist 1.
        /// </summary>
        public Codelists.CodelistItem STCodelist1Value => _sTCodelist1Value;

        /// <summary>
        ///     Gets the value of sales team codelist 2.
        /// </summary>
        public Codelists.CodelistItem STCodelist2Value => _sTCodelist2Value;

        /// <summary>
        ///     Gets the value of sales team codelist 3.
        /// </summary>
        public Codelists.CodelistItem STCodelist3Value => _sTCodelist3Value;

        /// <summary>
        ///     Gets the value of sales team codelist 4.
        /// </summary>
        public Codelists.CodelistItem STCodelist4Value => _sTCodelist4Value;

        /// <summary>
        ///     Gets the value of sales team codelist 5.
        /// </summary>
        public Codelists.CodelistItem STCodelist5Value => _sTCodelist5Value;

        /// <summary>
        ///     Gets the value of sales team codelist 6.
        /// </summary>
        public Codelists.CodelistItem STCodelist6Value => _sTCodelist6Value;

        /// <summary>
        ///     Gets the value of sales team codelist 7.
        /// </summary>
        public Codelists.CodelistItem STCodelist7Value => _sTCodelist7Value;

        /// <summary>
        ///     Gets the value of sales team codelist 8.
        /// </summary>
        public Codelists.CodelistItem STCodelist8Value => _sTCodelist8Value;

        /// <summary>
        ///     Gets the value of sales team codelist 9.
        /// </summary>
        public Codelists.CodelistItem STCodelist9Value => _sTCodelist9Value;

        /// <summary>
        ///     Gets the value of sales team codelist 10.
        /// </summary>
        public Codelists.CodelistItem STCodelist10Value => _sTCodelist10Value;

        /// <summary>
        ///     Gets the value of sales team codelist 11.
        /// </summary>
        public Codelists.CodelistItem STCodelist11Value => _sTCodelist11Value;

        /// <summary>
        ///     Gets the value of sales team codelist 12.
        /// </summary>
        public Codelists.CodelistItem STCodelist12Value => _sTCodelist12Value;

        /// <summary>
        ///     Gets the preferred wholesaler.
        /// </summary>
        public Customer PreferredWholesaler => _preferredWholesaler;

        /// <summary>
        ///     Gets the preferred bill to.
        /// </summary>
        public Customer PreferredBillTo => _preferredBillTo;

        /// <summary>
        ///     Gets the preferred ship to.
        /// </summary>
        public Customer PreferredShipTo => _preferredShipTo;

        /// <summary>
        ///     Gets the preferred payer.
        /// </summary>
        public Customer PreferredPayer => _preferredPayer;

        /// <summary>
        /// Read through to the record; the attributes attach a limit of 14 digits, 4 of them
        /// decimal places, to this value.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? STDecimalField => _customerSTData.STDecimalField;

        /// <summary>
        /// Same limits as STDecimalField, applied to the second decimal field.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? STDecimalField2 => _customerSTData.STDecimalField2;

        /// <summary>
        ///     Gets a store rating presenter.
        /// </summary>
        public StoreRatingPresenter StoreRatingPresenter => new StoreRatingPresenter(_customer, _customerSTData, _salesTeam.SalesTeamInternalId);

        /// <summary>
        /// From here on, the note, text, number and flag properties simply forward the record's
        /// current value, null included.
        /// </summary>
        public string STNote => _customerSTData.STNote;

        public string ReadOnlySTNote => _customerSTData.ReadOnlySTNote;

        public string STTextField => _customerSTData.STTextField;

        public int? STIntegerField => _customerSTData.STIntegerField;

        public int? STIntegerField2 => _customerSTData.STIntegerField2;

        public string STTextField2 => _customerSTData.STTextField2;

        /// <summary>
        /// Nullable order sums: null from the record passes through unchanged.
        /// </summary>
        public decimal? LimitOrderSum => _customerSTData.LimitOrderSum;

        public decimal? MinOrderSum => _customerSTData.MinOrderSum;

        /// <summary>
        /// Boolean flags forwarded from the record; this class adds no rules of its own on top of
        /// them.
        /// </summary>
        public bool IsIndirect => _customerSTData.IsIndirect;

        public bool HasOrdersBlocked => _customerSTData.HasOrdersBlocked;

        public bool HasCompensationsBlocked => _customerSTData.HasCompensationsBlocked;

        public bool HasPaymentsBlocked => _customerSTData.HasPaymentsBlocked;

        public bool HasBookingSheetsBlocked => _customerSTData.HasBookingSheetsBlocked;

        public bool IsCashPaymentOnly => _customerSTData.IsCashPaymentOnly;

        public bool IsProspect => _customerSTData.IsProspect;

        public bool IsUsingSoftListing => _customerSTData.IsUsingSoftListing;

        public bool IsUsingHardListing => _customerSTData.IsUsingHardListing;

        public bool IsUsingAggregatedInvoices => _customerSTData.IsUsingAggregatedInvoices;

        /// <summary>
        /// One flag per weekday, Monday through Sunday, each forwarded separately from the record.
        /// </summary>
        public bool IsDeliveryDayAlsoOnMonday => _customerSTData.IsDeliveryDayAlsoOnMonday;

        public bool IsDeliveryDayAlsoOnTuesday => _customerSTData.IsDeliveryDayAlsoOnTuesday;

        public bool IsDeliveryDayAlsoOnWednesday => _customerSTData.IsDeliveryDayAlsoOnWednesday;

        public bool IsDeliveryDayAlsoOnThursday => _customerSTData.IsDeliveryDayAlsoOnThursday;

        public bool IsDeliveryDayAlsoOnFriday => _customerSTData.IsDeliveryDayAlsoOnFriday;

        public bool IsDeliveryDayAlsoOnSaturday => _customerSTData.IsDeliveryDayAlsoOnSaturday;

        public bool IsDeliveryDayAlsoOnSunday => _customerSTData.IsDeliveryDayAlsoOnSunday;

        /// <summary>
        ///     Gets the expected visit frequency.
        /// </summary>
        public int? ExpectedVisitFrequency => _customerSTData.ExpectedVisitFrequency;

        /// <summary>
        /// Lets Equals compare the customers of two instances and gives other application-layer
        /// code access to the owning customer.
        /// </summary>
        internal Customer Customer => _customer;

        /// <summary>
        /// Gives other application-layer code access to the wrapped business record.
        /// </summary>
        internal BusinessLayer.Customers.CustomerSTData BlCustomerSTData => _customerSTData;

        /// <summary>
        /// Returns null unless the expected visit frequency is above zero; otherwise it picks
        /// between a days-left value and a percentage value, depending on the configured
        /// calculation method.
        /// </summary>
        public async Task<VisitPriority> CalculateVisitPriorityAsync()
        {
            VisitPriority result = null;
            DateTime? lastVisit = null;

            // A missing frequency becomes 0, which skips every branch below, so the result stays
            // null.
            var expectedVisitFrequency = ExpectedVisitFrequency ?? 0;
            CustomerVisitPriorityData customerVisitPriorityData = null;

            // Both the visit priority configuration and the last visit lookup run on the
            // scheduler; the configuration supplies who counts as the visitor, the calculation
            // method and the color intervals used below.
            await CustomTaskScheduler.Schedule(() =>
            {
                customerVisitPriorityData = BusinessLayer.Customers.Customer.GetVisitPriorityData();
                lastVisit = _customer.GetLastVisitAccordingConfig(customerVisitPriorityData.PerformedBy, ApplicationSessionContext.Instance.CurrentUser);
            });

            if (expectedVisitFrequency > 0)
            {
                // No recorded visit is treated as fully overdue: the color is always taken at 100,
                // and only Value and IsDaysLeft depend on the method.
                if (!lastVisit.HasValue)
                {
                    // With the Percentage method, a missing visit yields Value 0 flagged as days
                    // left.
                    if (customerVisitPriorityData.CalculationMethod == CustomerVisitPriorityCalculationMethod.Percentage)
                    {
                        result = new VisitPriority
                        {
                            Value = 0,
                            IsDaysLeft = true,
                            Color = _customer.GetColorFromInterval(100, customerVisitPriorityData.Intervals)
                        };
                    }
                    else
                    {
                        // With any other method, a missing visit yields Value 100 flagged as not
                        // days left.
                        result = new VisitPriority
                        {
                            Value = 100,
                            IsDaysLeft = false,
                            Color = _customer.GetColorFromInterval(100, customerVisitPriorityData.Intervals)
                        };
                    }
                }
                else
                {
                    // Only the date parts are subtracted, so the time of day has no effect; a last
                    // visit later than today gives a negative count.
                    var daysPassedFromLastVisit = (CurrentDateTime.Instance.Get().Date - lastVisit.Value.Date).Days;
                    // percent = floor(days × frequency / 365 × 100), clamped at 0. Example:
                    // frequency 12 and 45 days gives 540 / 365.0 = 1.479, so percent is 147. The
                    // product is integer arithmetic before the division.
                    var percent = Math.Max(0, Convert.ToInt32(Math.Floor((daysPassedFromLastVisit * expectedVisitFrequency / 365.0) * 100)));
                    if (customerVisitPriorityData.CalculationMethod == CustomerVisitPriorityCalculationMethod.Percentage)
                    {
                        // Days left = floor(365 / frequency) minus days passed, with no clamp.
                        // Example: frequency 12 gives 30; after 45 days the value is -15, while
                        // the color still comes from the percent of 147.
                        var value = Convert.ToInt32(Math.Floor(365.0 / expectedVisitFrequency) - daysPassedFromLastVisit);
                        result = new VisitPriority
                        {
                            Value = value,
                            IsDaysLeft = true,
                            Color = _customer.GetColorFromInterval(percent, customerVisitPriorityData.Intervals)
                        };
                    }
                    else
                    {
                        // Any other method reports the percent itself, which can exceed 100 (147
                        // in the example above).
                        result = new VisitPriority
                        {
                            Value = percent,
                            IsDaysLeft = false,
                            Color = _customer.GetColorFromInterval(percent, customerVisitPriorityData.Intervals)
                        };
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Takes the record's current gen info, or creates one when there is none, loads its items
        /// sorted by group and then by position, groups them and wraps the groups in an editable
        /// presenter bound to this instance.
        /// </summary>
        public async Task<EditableFieldsPresenter> GetGenInfoFieldsAsync()
        {
            EditableFieldsPresenter result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                // CreateGenInfo is called only when CurrentGenInfo is null.
                var genInfo = _customerSTData.CurrentGenInfo ?? _customerSTData.CreateGenInfo();
                // An empty filter builder places no filter on the items; only the two-key sort
                // applies.
                genInfo.LoadItems(
                    new GenInfoCollectionFilterBuilder(),
                    new GenInfoSorting[]
                    {
                        GenInfoSorting.Group,
                        GenInfoSorting.Position
                    });

                var genInfoGroups = _genInfoFieldRepository.GetGenInfoGroups(genInfo, false);
                // This instance is passed to the presenter along with the groups.
                result = new EditableCustomerFieldsPresenter(genInfoGroups, this);
            });

            return result;
        }

        /// <summary>
        /// Lists the wholesalers linked to this record, sorted by name, each paired with the owning
        /// customer's external ids that point to that wholesaler.
        /// </summary>
        public async Task<CollectionPresenter<WholesalerPartnerInfoData>> GetRelatedWholesalersAsync()
        {
            var customerRelatedWholesalers = new List<WholesalerPartnerInfoData>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var wholesalers = _customerSTData.Wholesalers;
                var wholesalerSorting = new CustomerSortingBuilder();
                wholesalerSorting.AddSortingByName(BusinessLayer.Infrastructure.SortingDirection.Ascending);
                // An empty filter builder adds no filter; only the name sort applies.
                wholesalers.LoadItems(new CustomerCollectionFilterBuilder(), wholesalerSorting);

                // The customer's external ids are loaded again on each call, filtered to this
                // customer.
                var externalIds = _customer.BlCustomer.ExternalIds;
                var externalIdsFilter = new CustomerExternalIdCollectionFilterBuilder();
                externalIdsFilter.FilterWhereCustomerIs(_customer.BlCustomer);
                externalIds.LoadItems(externalIdsFilter);

                // Nested loop: each wholesaler scans every external id, so the cost is wholesalers
                // × ids; a wholesaler with no matching ids gets an empty list.
                foreach (var wholesaler in wholesalers)
                {
                    var wholesalerExternalIds = new List<CustomerExternalId>();
                    foreach (var externalId in externalIds)
                    {
                        // Matching compares customer internal ids, not object identity.
                        if (wholesaler.CustomerInternalId == externalId.Wholesaler.CustomerInternalId)
                        {
                            wholesalerExternalIds.Add(new CustomerExternalId(externalId));
                        }
                    }
                    customerRelatedWholesalers.Add(new WholesalerPartnerInfoData(new Customer(wholesaler), wholesalerExternalIds));
                }
            });

            return new CollectionPresenter<WholesalerPartnerInfoData>(customerRelatedWholesalers);
        }

        /// <summary>
        /// Same pairing as GetRelatedWholesalersAsync, but over every customer flagged as a
        /// wholesaler rather than only those linked to this record.
        /// </summary>
        public async Task<CollectionPresenter<WholesalerPartnerInfoData>> GetAvailableWholesalersAsync()
        {
            var allWholesalers = new List<WholesalerPartnerInfoData>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var allWholesalersCollection = new CustomerCollection();
                var wholesalerFilter = new CustomerCollectionFilterBuilder();
                var wholesalerSorting = new CustomerSortingBuilder();
                wholesalerSorting.AddSortingByName(BusinessLayer.Infrastructure.SortingDirection.Ascending);
                // This filter is the only difference from the related-wholesalers query.
                wholesalerFilter.FilterCustomersWhereCustomerIsWholesaler();
                allWholesalersCollection.LoadItems(wholesalerFilter, wholesalerSorting);

                // External ids are still those of this customer, so wholesalers it has no ids for
                // get empty lists.
                var externalIds = _customer.BlCustomer.ExternalIds;
                var externalIdsFilter = new CustomerExternalIdCollectionFilterBuilder();
                externalIdsFilter.FilterWhereCustomerIs(_customer.BlCustomer);
                externalIds.LoadItems(externalIdsFilter);

                foreach (var wholesaler in allWholesalersCollection)
                {
                    var wholesalerExternalIds = new List<CustomerExternalId>();
                    foreach (var externalId in externalIds)
                    {
                        if (wholesaler.CustomerInternalId == externalId.Wholesaler.CustomerInternalId)
                        {
                            wholesalerExternalIds.Add(new CustomerExternalId(externalId));
                        }
                    }
                    allWholesalers.Add(new WholesalerPartnerInfoData(new Customer(wholesaler), wholesalerExternalIds));
                }
            });

            return new CollectionPresenter<WholesalerPartnerInfoData>(allWholesalers);
        }

        /// <summary>
        /// Loads the record's payer partners sorted by name with no extra filter and wraps each one
        /// as an application-layer Customer.
        /// </summary>
        public async Task<CollectionPresenter<Customer>> GetAvailablePayerPartnersAsync()
        {
            CollectionPresenter<Customer> result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                var payerPartners = _customerSTData.PayerPartners;
                var builder = new CustomerSortingBuilder();
                builder.AddSortingByName(BusinessLayer.Infrastructure.SortingDirection.Ascending);
                payerPartners.LoadItems(
                    new CustomerCollectionFilterBuilder(),
                    builder);

                // The wrapped list is built inside the scheduled work, so result stays null until
                // the await completes.
                result = new CollectionPresenter<Customer>(payerPartners.Select(x => new Customer(x)).ToList());
            });

            return result;
        }

        /// <summary>
        /// Same pattern as the payer query, applied to the record's ship-to partners.
        /// </summary>
        public async Task<CollectionPresenter<Customer>> GetAvailableShipToPartnersAsync()
        {
            CollectionPresenter<Customer> result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                var shipToPartners = _customerSTData.ShipToPartners;
                var builder = new CustomerSortingBuilder();
                builder.AddSortingByName(BusinessLayer.Infrastructure.SortingDirection.Ascending);
                shipToPartners.LoadItems(
                    new CustomerCollectionFilterBuilder(),
                    builder);

                result = new CollectionPresenter<Customer>(shipToPartners.Select(x => new Customer(x)).ToList());
            });

            return result;
        }

        /// <summary>
        /// Same pattern as the payer query, applied to the record's bill-to partners.
        /// </summary>
        public async Task<CollectionPresenter<Customer>> GetAvailableBillToPartnersAsync()
        {
            CollectionPresenter<Customer> result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                var billToPartners = _customerSTData.BillToPartners;
                var builder = new CustomerSortingBuilder();
                builder.AddSortingByName(BusinessLayer.Infrastructure.SortingDirection.Ascending);
                billToPartners.LoadItems(
                    new CustomerCollectionFilterBuilder(),
                    builder);

                result = new CollectionPresenter<Customer>(billToPartners.Select(x => new Customer(x)).ToList());
            });

            return result;
        }

        /// <summary>
        /// Loads the record's payment types and converts each one through
        /// CreateEditablePaymentMethodTypeFor.
        /// </summary>
        public async Task<CollectionPresenter<PaymentMethodType>> GetAvailablePaymentMethodTypesAsync()
        {
            List<PaymentMethodType> paymentMethodTypes = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                var paymentMethods = _customerSTData.PaymentTypes;
                paymentMethods.LoadItems();
                // A type other than NonCheck or Check throws during this mapping, so the list is
                // not built.
                paymentMethodTypes = paymentMethods.Select(CreateEditablePaymentMethodTypeFor).ToList();
            });

            return new CollectionPresenter<PaymentMethodType>(paymentMethodTypes);
        }

        /// <summary>
        /// Returns null when the record has no default payment term; otherwise it wraps that term.
        /// </summary>
        public async Task<PaymentTerm> GetDefaultPaymentTermAsync()
        {
            PaymentTerm result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                var paymentTerms = _customerSTData.DefaultPaymentTerm;

                if (paymentTerms != null)
                {
                    result = new PaymentTerm(paymentTerms);
                }
            });

            return result;
        }

        /// <summary>
        /// Loads the record's classifications and wraps each one; with no classifications the
        /// presenter is empty, not null.
        /// </summary>
        public async Task<CollectionPresenter<CustomerClassification>> GetCustomerClassificationsAsync()
        {
            var customerClassifications = new List<CustomerClassification>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var classifications = _customerSTData.CustomerClassification;
                classifications.LoadItems();
                foreach (var classification in classifications)
                {
                    customerClassifications.Add(new CustomerClassification(classification));
                }
            });

            return new CollectionPresenter<CustomerClassification>(customerClassifications);
        }

        /// <summary>
        ///     Determines if the specified object is equal to the current object.
        /// </summary>
        /// <returns>
        ///     True if the specified object is  equal to the current object; otherwise, false.
        /// </returns>
        /// <param name="obj">The object to compare with the current object.</param>
        public override bool Equals(object obj)
        {
            // Equality depends only on the customer internal id, so two instances for the same
            // customer under different sales teams compare equal.
            var result = false;
            // The as cast yields null for null or any other type, which leaves the result false.
            var customer = obj as CustomerSTData;

            if (customer != null)
            {
                result = customer.Customer.CustomerInternalId == Customer.CustomerInternalId;
            }

            return result;
        }

        /// <summary>
        /// Marked SchedulerInvocationRequired; it reads the record's codelist and preferred partner
        /// properties and wraps each non-null one, leaving the others null.
        /// </summary>
        [SchedulerInvocationRequired]
        internal static CustomerSTData Create(Customer customer, BusinessLayer.Customers.CustomerSTData customerSTData)
        {
            return new CustomerSTData(customer, customerSTData)
            {
                _sTCodelist1Value = customerSTData.STCodelist1Value != null
                ? new CodelistItem(customerSTData.STCodelist1Value)
                : null,
                _sTCodelist2Value = customerSTData.STCodelist2Value != null
                ? new CodelistItem(customerSTData.STCodelist2Value)
                : null,
                _sTCodelist3Value = customerSTData.STCodelist3Value != null
                ? new CodelistItem(customerSTData.STCodelist3Value)
                : null,
                _sTCodelist4Value = customerSTData.STCodelist4Value != null
                ? new CodelistItem(customerSTData.STCodelist4Value)
                : null,
                _sTCodelist5Value = customerSTData.STCodelist5Value != null
                ? new CodelistItem(customerSTData.STCodelist5Value)
                : null,
                _sTCodelist6Value = customerSTData.STCodelist6Value != null
                ? new CodelistItem(customerSTData.STCodelist6Value)
                : null,
                _sTCodelist7Value = customerSTData.STCodelist7Value != null
                ? new CodelistItem(customerSTData.STCodelist7Value)
                : null,
                _sTCodelist8Value = customerSTData.STCodelist8Value != null
                ? new CodelistItem(customerSTData.STCodelist8Value)
                : null,
                _sTCodelist9Value = customerSTData.STCodelist9Value != null
                ? new CodelistItem(customerSTData.STCodelist9Value)
                : null,
                _sTCodelist10Value = customerSTData.STCodelist10Value != null
                ? new CodelistItem(customerSTData.STCodelist10Value)
                : null,
                _sTCodelist11Value = customerSTData.STCodelist11Value != null
                ? new CodelistItem(customerSTData.STCodelist11Value)
                : null,
                _sTCodelist12Value = customerSTData.STCodelist12Value != null
                ? new CodelistItem(customerSTData.STCodelist12Value)
                : null,
                _preferredWholesaler = customerSTData.PreferredWholesaler != null
                ? new Customer(customerSTData.PreferredWholesaler)
                : null,
                _preferredBillTo = customerSTData.PreferredBillTo != null
               ? new Customer(customerSTData.PreferredBillTo)
               : null,
                _preferredShipTo = customerSTData.PreferredShipTo != null
               ? new Customer(customerSTData.PreferredShipTo)
               : null,
                _preferredPayer = customerSTData.PreferredPayer != null
               ? new Customer(customerSTData.PreferredPayer)
               : null
            };
        }

        /// <summary>
        /// Chooses the application-layer wrapper from the Type property, then casts to the matching
        /// historical subclass; if Type disagrees with the object's runtime class, the cast throws
        /// InvalidCastException.
        /// </summary>
        private PaymentMethodType CreateEditablePaymentMethodTypeFor(Ixritec.BusinessLayer.Payments.PaymentMethodType paymentMethodType)
        {
            PaymentMethodType result;
            switch (paymentMethodType.Type)
            {
                case BusinessLayer.Payments.PaymentMethodTypes.NonCheck:
                    result = new HistoricalNonCheckPaymentMethodType((BusinessLayer.Payments.HistoricalNonCheckPaymentMethodType)paymentMethodType);
                    break;
                case BusinessLayer.Payments.PaymentMethodTypes.Check:
                    result = new HistoricalCheckPaymentMethodType((BusinessLayer.Payments.HistoricalCheckPaymentMethodType)paymentMethodType);
                    break;
                // Any value other than NonCheck or Check throws InvalidOperationException naming
                // that type.
                default:
                    throw new InvalidOperationException($"Invalid payment method type{paymentMethodType.Type}");
            }

            return result;
        }
    }
}
