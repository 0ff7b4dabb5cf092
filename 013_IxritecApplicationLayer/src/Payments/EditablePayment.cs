/*
 * Wraps a business-layer editable payment for one customer and turns its unpaid booking sheet
 * products, order items and compensated items into cached groups that the user edits to build a
 * payment. Each group load goes through a filter builder, then a two-level dictionary (group key,
 * then document id), then a merge into the cached group lists, so repeated loads with different
 * filters add to one shared set of groups. Business-layer work runs inside
 * CustomTaskScheduler.Schedule. Item and group events feed handlers that keep _budgetsItems
 * current, re-run budget and day-limit validation, clear the cached validation and raise the
 * public change events. Instances come only from Create, and InternalDispose detaches every
 * handler this class attached.
 */
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Documents.Compensations;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.ApplicationLayer.Payments.Configuration;
using Ixritec.ApplicationLayer.PrintTemplates;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Payments;
using Ixritec.ApplicationLayer.BookingSheets.Order;
using Ixritec.ApplicationLayer.BookingSheets.Definition;
using Ixritec.ApplicationLayer.Infrastructure.Printing;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.BusinessLayer.BookingSheets.Definition;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.BookingSheets.Order;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Documents.Compensations;
using Ixritec.ApplicationLayer.Payments.Configuration.ProductFilters;
using Ixritec.BusinessLayer.PrintTemplates;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.BusinessLayer.Infrastructure;
using System.ComponentModel.DataAnnotations;
using Ixritec.ApplicationLayer.Core.Attributes;
using Customer = Ixritec.ApplicationLayer.Customers.Customer;
using Contact = Ixritec.ApplicationLayer.Customers.Contact;
using CodelistItem = Ixritec.ApplicationLayer.Codelists.CodelistItem;
using PaymentPrintTemplate = Ixritec.ApplicationLayer.PrintTemplates.PaymentPrintTemplate;
using BookingSheetDefinition = Ixritec.ApplicationLayer.BookingSheets.Definition.BookingSheetDefinition;
using OfficialBookingSheetDefinition = Ixritec.ApplicationLayer.BookingSheets.Definition.OfficialBookingSheetDefinition;
using SuggestedBookingSheetDefinition = Ixritec.ApplicationLayer.BookingSheets.Definition.SuggestedBookingSheetDefinition;
using FinalOfficialBookingSheetOrder = Ixritec.BusinessLayer.BookingSheets.Order.FinalOfficialBookingSheetOrder;
using FinalConfirmedSuggestedBookingSheetOrder = Ixritec.BusinessLayer.BookingSheets.Order.FinalConfirmedSuggestedBookingSheetOrder;
using FinalOrder = Ixritec.BusinessLayer.Documents.Orders.FinalOrder;
using ReadOnlyOrderItem = Ixritec.BusinessLayer.Documents.Orders.ReadOnlyOrderItem;
using FinalCompensation = Ixritec.BusinessLayer.Documents.Compensations.FinalCompensation;
using ReadOnlyCompensatedItem = Ixritec.BusinessLayer.Documents.Compensations.ReadOnlyCompensatedItem;
using BookingSheetOrder = Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrder;
using BookingSheetType = Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetType;
using CustomerContact = Ixritec.ApplicationLayer.Customers.CustomerContact;
using ValidationResultType = Ixritec.ApplicationLayer.Infrastructure.ValidationResultType;


namespace Ixritec.ApplicationLayer.Payments
{
    /// <summary>
    /// Has only a private constructor, so instances come from Create, which also sets the sales
    /// team and hooks the payment method. The group lists, the filter builders, the budget filter
    /// and the validation snapshots are shared mutable state. They are changed by the public load
    /// and filter methods and by event handlers, so results depend on the order in which callers
    /// invoke them.
    /// </summary>
    public class EditablePayment
    {
        /// <summary>
        /// Business-layer payment that this class delegates to. Contact data, totals, payment
        /// items, the available documents, validation, saving and printing all go through it.
        /// </summary>
        private readonly Ixritec.BusinessLayer.Payments.EditablePayment _editablePayment;
        private readonly TaxSummaryRepository _taxSummaryRepository;
        /// <summary>
        /// Maps a budget internal id to the items currently assigned to that budget.
        /// UpdateActualBudgets fills it from RequestBudgetValidation events and deletes a key once
        /// its set is empty. Budget validation uses it to mark items and to decide which
        /// overspent-budget failures are shown.
        /// </summary>
        private readonly Dictionary<int, HashSet<IEditableBudgetPaymentItem>> _budgetsItems;
        private readonly Customer _customer;
        /// <summary>
        /// Set only through SetEditablePaymentMethod, so that the RequestValidation handler moves
        /// from the old method to the new one.
        /// </summary>
        private EditablePaymentMethod _editablePaymentMethod;
        private SalesTeam _salesTeam;
        /// <summary>
        /// Budget picked by an active budget product filter, or null when no budget filter is
        /// active. When set, only products whose budget equals it become the "actual" items of an
        /// order or compensation.
        /// </summary>
        private BudgetData _budgetFilter;
        /// <summary>
        /// Cached booking sheet definition groups, null until the first load. Later loads merge new
        /// orders and products into this list rather than replacing it, so it grows across filter
        /// changes.
        /// </summary>
        private List<EditablePaymentBookingSheetDefinitionGroup> _editablePaymentBookingSheetDefinitionGroups;
        private List<EditablePaymentOrderTypeGroup> _editablePaymentOrderTypeGroups;
        private List<EditablePaymentCompensationTypeGroup> _editablePaymentCompensationTypeGroups;
        /// <summary>
        /// Payment method types, loaded once by GetAvailablePaymentMethodTypesAsync. After that,
        /// UpdateAvailablePaymentMethods pushes each new total into them.
        /// </summary>
        private List<EditablePaymentMethodType> _paymentMethodTypes;
        /// <summary>
        /// Local mirror of the business-layer recipient collection, null until
        /// InitPaymentEmailRecipientCollectionIfNeededAsync runs. New recipients go to index 0, and
        /// only GetRecipientsAsync sorts it.
        /// </summary>
        private List<PaymentEmailRecipient> _recipients;
        private bool _isPaymentEmailRecipientCollectionLoaded;
        /// <summary>
        /// Last creating-validation snapshot that was reported through an event. It is replaced
        /// only when a budget or day-limit check finds a changed status or a changed set of
        /// failures. Both checks compare against it, so a snapshot stored by one check is also the
        /// baseline for the other.
        /// </summary>
        private PaymentValidation _lastPaymentCreatingValidation;
        /// <summary>
        /// Cached result of ValidateAsync, reused by GetFailedValidationsAsync until
        /// RaiseValidationChanged sets it back to null.
        /// </summary>
        private PaymentValidation _paymentValidation;
        /// <summary>
        /// Becomes true once any loaded document has unpaid products with an inaccessible budget.
        /// It is never reset to false.
        /// </summary>
        private bool _someProductsWithWrongBudgetRemoved;
        /// <summary>
        /// Null means the configuration has not been checked yet; a value means
        /// GetConfigurationErrorAsync has already run.
        /// </summary>
        private PaymentConfigurationError? _paymentConfigurationError;
        private PaymentConfiguration _paymentConfiguration;
        /// <summary>
        /// Caches the sum of today's non-cancelled payments for the customer. It is recomputed when
        /// the current date moves to another day.
        /// </summary>
        private PaymentsSumData _paymentsSumData;
        /// <summary>
        /// Filter builders used by the GetEditablePayment*GroupsAsync methods. The constructor sets
        /// them to the defaults, and SetProductsFiltersAsync replaces them.
        /// </summary>
        private IPaymentProductCollectionFilterBuilder _bookingSheetOrderFilterBuilder;
        private IPaymentProductCollectionFilterBuilder _orderFilterBuilder;
        private IPaymentProductCollectionFilterBuilder _compensationFilterBuilder;
        private bool _isAnyFilterActive;

        public event EventHandler<PaymentEmailRecipient> PaymentEmailRecipientAdded;
        public event EventHandler<CollectionItemRemoveEventArgs<PaymentEmailRecipient>> PaymentEmailRecipientRemoved;
        public event EventHandler TotalValueChanged;
        public event EventHandler PaidItemCountChanged;
        public event EventHandler TaxSumaryChanged;
        /// <summary>
        /// Raised when the overall status (valid, warnings only, errors) of the budget or day-limit
        /// failures changes between checks. CreatingFailedValidationsChanged is raised instead when
        /// the status stays the same but the failures themselves differ.
        /// </summary>
        public event EventHandler CreatingValidationStatusChanged;
        public event EventHandler CreatingFailedValidationsChanged;
        /// <summary>
        /// Raised by RaiseValidationChanged after any edit that can change validation. The cached
        /// validation is already cleared when handlers run.
        /// </summary>
        public event EventHandler ValidationChanged;

        internal event EventHandler<HistoricalPaymentBase> PaymentSaved;

        /// <summary>
        /// Writes go through SetEditablePaymentMethod, which detaches the old method's
        /// RequestValidation handler, attaches the new one and assigns the business-layer method,
        /// or null, to the payment.
        /// </summary>
        public EditablePaymentMethod PaymentMethod
        {
            get { return _editablePaymentMethod; }
            set { SetEditablePaymentMethod(value); }
        }

        public SalesTeam SalesTeam
        {
            get { return _salesTeam; }
        }

        public bool IsAnyFilterActive
        {
            get { return _isAnyFilterActive; }
        }

        /// <summary>
        /// The setter raises ValidationChanged, which drops the cached validation so that the next
        /// GetFailedValidationsAsync validates again.
        /// </summary>
        [StringLength(1024)]
        public string ContactName
        {
            get { return _editablePayment.ContactName; }
            set
            {
                _editablePayment.ContactName = value;
                RaiseValidationChanged();
            }
        }

        [MaxCountOfDigits(17)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal TotalValue
        {
            // Read straight from the business-layer payment. Listeners learn about changes through
            // TotalValueChanged, which HandleGroupValueChanged raises.
            get { return _editablePayment.TotalValue; }
        }

        [MaxCountOfDigits(17)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal TotalValueWithoutVAT
        {
            get { return _editablePayment.TotalValueWithoutVAT; }
        }

        public byte[] ContactSignature
        {
            get { return _editablePayment.ContactSignature; }
            // Like ContactName, storing a signature invalidates the cached validation.
            set
            {
                _editablePayment.ContactSignature = value;
                RaiseValidationChanged();
            }
        }

        /// <summary>
        /// Adds up the paid item counts of every loaded group list and skips lists not yet loaded.
        /// It returns 0 before any load; for example, 2 booking sheet items, 3 order items and no
        /// compensation list loaded gives 5.
        /// </summary>
        public int PaidItemCount
        {
            get
            {
                var result = 0;

                if (_editablePaymentBookingSheetDefinitionGroups != null)
                {
                    result += _editablePaymentBookingSheetDefinitionGroups.Sum(x => x.PaidItemCount);
                }

                if (_editablePaymentOrderTypeGroups != null)
                {
                    result += _editablePaymentOrderTypeGroups.Sum(x => x.PaidItemCount);
                }

                if (_editablePaymentCompensationTypeGroups != null)
                {
                    result += _editablePaymentCompensationTypeGroups.Sum(x => x.PaidItemCount);
                }

                return result;
            }
        }

        public bool SomeProductsWithWrongBudgetRemoved
        {
            get { return _someProductsWithWrongBudgetRemoved; }
        }

        /// <summary>
        /// Created in the constructor and passed to check payment methods and check payment method
        /// types. SaveAsync waits for its background synchronization before raising PaymentSaved.
        /// </summary>
        internal BlobUploader BlobUploader { get; }

        /// <summary>
        /// Runs the business-layer configuration check only once and caches the result in
        /// _paymentConfigurationError. When the result is CorruptedConfiguration or
        /// MissingConfiguration, the payment switches its actual configuration to the default one
        /// in the same scheduled step.
        /// </summary>
        public async Task<PaymentConfigurationError> GetConfigurationErrorAsync()
        {
            if (!_paymentConfigurationError.HasValue)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    // The cast turns the business-layer enum into this layer's nullable enum by
                    // its underlying numeric value.
                    _paymentConfigurationError = (Ixritec.ApplicationLayer.Payments.PaymentConfigurationError?)_editablePayment.ValidateConfiguration();

                    // Equals on the nullable compares the stored value with the given enum member,
                    // and is false while the value is null.
                    if ((_paymentConfigurationError.Equals(PaymentConfigurationError.CorruptedConfiguration)) ||
                        (_paymentConfigurationError.Equals(PaymentConfigurationError.MissingConfiguration)))
                    {
                        _editablePayment.SwitchActualConfigurationToDefaultConfiguration();
                    }
                });
            }

            return _paymentConfigurationError.Value;
        }

        /// <summary>
        /// Returns the filters offered by the payment configuration, keeping only those with
        /// HasAvailableItems set.
        /// </summary>
        public async Task<CollectionPresenter<PaymentProductFilter>> GetAvailableProductFiltersAsync()
        {
            // The configuration check, which may switch to the default configuration, runs before
            // GetPaymentConfigurationAsync builds and caches the configuration object.
            var error = await GetConfigurationErrorAsync();

            var availableFilterFromConfiguration = await (await GetPaymentConfigurationAsync()).GetAvailableProductFiltersAsync();

            var filters = new List<PaymentProductFilter>();

            await CustomTaskScheduler.Schedule(() =>
            {
                foreach (var filter in availableFilterFromConfiguration)
                {
                    if (filter.HasAvailableItems)
                    {
                        filters.Add(filter);
                    }
                }
            });

            return new CollectionPresenter<PaymentProductFilter>(filters);
        }

        /// <summary>
        /// Starts from fresh default builders, so filters from an earlier call are dropped, not
        /// combined. Full-text search and each given filter are applied to all three builders. The
        /// fields are assigned only at the end, so an exception part-way leaves the previous
        /// builders and flag unchanged. Cached groups are not reloaded here; the new builders take
        /// effect on the next GetEditablePayment*GroupsAsync call.
        /// </summary>
        public async Task SetProductsFiltersAsync(string fulltextSearch, IEnumerable<PaymentProductFilter> filters)
        {
            var isAnyFilterActive = false;
            var bookingSheetOrderFilterBuilder = GetDefaultBookingSheetFilterBuilder();
            var orderFilterBuilder = GetDefaultOrderFilterBuilder();
            var compensationFilterBuilder = GetDefaultCompenstionFilterBuilder();

            // A blank or whitespace-only search adds no full-text condition and does not mark a
            // filter as active.
            if (!string.IsNullOrWhiteSpace(fulltextSearch))
            {
                bookingSheetOrderFilterBuilder.FilterProductFullText(fulltextSearch, _customer.BlCustomer, _salesTeam?.BlSalesTeam);
                orderFilterBuilder.FilterProductFullText(fulltextSearch, _customer.BlCustomer, _salesTeam?.BlSalesTeam);
                compensationFilterBuilder.FilterProductFullText(fulltextSearch, _customer.BlCustomer, _salesTeam?.BlSalesTeam);

                isAnyFilterActive = true;
            }

            if (filters != null)
            {
                // Only the first filter of type Budget is used for _budgetFilter, and it must be a
                // BudgetPaymentProductFilter for the cast to succeed. With no budget filter, or an
                // inactive one, _budgetFilter is cleared so every loaded item becomes actual
                // again.
                var budgetFilter = filters.FirstOrDefault(x => x.Type == PaymentProductFilterType.Budget);

                if (budgetFilter != null)
                {
                    var budgetProductFilter = (BudgetPaymentProductFilter)budgetFilter;

                    if (budgetProductFilter.IsActive)
                    {
                        _budgetFilter = budgetProductFilter.Value;
                    }
                    else
                    {
                        _budgetFilter = null;
                    }
                }
                else
                {
                    _budgetFilter = null;
                }

                // Every filter, the budget filter included, is offered to each builder. The result
                // is true only if at least one SetFilter call reports that it applied a condition.
                foreach (var productFilter in filters)
                {
                    if (await productFilter.SetFilter(bookingSheetOrderFilterBuilder))
                    {
                        isAnyFilterActive = true;
                    }

                    if (await productFilter.SetFilter(orderFilterBuilder))
                    {
                        isAnyFilterActive = true;
                    }

                    if (await productFilter.SetFilter(compensationFilterBuilder))
                    {
                        isAnyFilterActive = true;
                    }
                }
            }

            _isAnyFilterActive = isAnyFilterActive;
            _bookingSheetOrderFilterBuilder = bookingSheetOrderFilterBuilder;
            _compensationFilterBuilder = compensationFilterBuilder;
            _orderFilterBuilder = orderFilterBuilder;
        }

        /// <summary>
        /// Loads with the builder currently stored for booking sheets, merges the result into the
        /// cache and returns the groups touched by this load that still contain items.
        /// </summary>
        public async Task<CollectionPresenter<EditablePaymentBookingSheetDefinitionGroup>> GetEditablePaymentBookingSheetDefinitionGroupsAsync()
        {
            List<EditablePaymentBookingSheetDefinitionGroup> definitionGroups = null;

            await CustomTaskScheduler.Schedule(() => { definitionGroups = LoadEditablePaymentBookingSheetDefinitionGroups(_bookingSheetOrderFilterBuilder); });

            return new CollectionPresenter<EditablePaymentBookingSheetDefinitionGroup>(definitionGroups);
        }

        public async Task<CollectionPresenter<EditablePaymentOrderTypeGroup>> GetEditablePaymentOrderTypeGroupsAsync()
        {
            List<EditablePaymentOrderTypeGroup> orderTypeGroups = null;

            await CustomTaskScheduler.Schedule(() => { orderTypeGroups = LoadEditablePaymentOrderTypeGroups(_orderFilterBuilder); });

            return new CollectionPresenter<EditablePaymentOrderTypeGroup>(orderTypeGroups);
        }

        public async Task<CollectionPresenter<EditablePaymentCompensationTypeGroup>> GetEditablePaymentCompensationTypeGroupsAsync()
        {
            List<EditablePaymentCompensationTypeGroup> compensationTypeGroups = null;

            await CustomTaskScheduler.Schedule(() => { compensationTypeGroups = LoadEditablePaymentCompensationTypeGroups(_compensationFilterBuilder); });

            return new CollectionPresenter<EditablePaymentCompensationTypeGroup>(compensationTypeGroups);
        }

        /// <summary>
        /// Reloads with a default builder that ignores the user's filters, so the cache holds every
        /// unpaid product. It then returns, from the cache rather than from the load result, the
        /// groups that have at least one paid item.
        /// </summary>
        public async Task<CollectionPresenter<EditablePaymentBookingSheetDefinitionGroup>> GetPaidPaymentBookingSheetDefinitionGroupsAsync()
        {
            await CustomTaskScheduler.Schedule(() => { LoadEditablePaymentBookingSheetDefinitionGroups(GetDefaultBookingSheetFilterBuilder()); });

            return new CollectionPresenter<EditablePaymentBookingSheetDefinitionGroup>(_editablePaymentBookingSheetDefinitionGroups.Where(x => x.PaidItemCount > 0).ToList());
        }

        public async Task<CollectionPresenter<EditablePaymentOrderTypeGroup>> GetPaidPaymentOrderTypeGroupsAsync()
        {
            await CustomTaskScheduler.Schedule(() => { LoadEditablePaymentOrderTypeGroups(GetDefaultOrderFilterBuilder()); });

            return new CollectionPresenter<EditablePaymentOrderTypeGroup>(_editablePaymentOrderTypeGroups.Where(x => x.PaidItemCount > 0).ToList());
        }

        public async Task<CollectionPresenter<EditablePaymentCompensationTypeGroup>> GetPaidPaymentCompensationTypeGroup()
        {
            await CustomTaskScheduler.Schedule(() => { LoadEditablePaymentCompensationTypeGroups(GetDefaultCompenstionFilterBuilder()); });

            return new CollectionPresenter<EditablePaymentCompensationTypeGroup>(_editablePaymentCompensationTypeGroups.Where(editablePaymentCompensationTypeGroup => editablePaymentCompensationTypeGroup.PaidItemCount > 0).ToList());
        }

        /// <summary>
        /// Takes the payer partners from the customer's data for the payment's sales team and loads
        /// them, narrowed by full text only when searchText is not blank.
        /// </summary>
        public async Task<PayersPresenter> GetAvailablePayersAsync(string searchText = null)
        {
            CustomerCollection availablePayers = null;
            var filter = new CustomerCollectionFilterBuilder();

            if (!String.IsNullOrWhiteSpace(searchText))
            {
                filter.FilterCustomersUsingFulltext(searchText);
            }

            await CustomTaskScheduler.Schedule(() => {
                var customerSTData = _customer.BlCustomer.GetSTData(_editablePayment.SalesTeam);
                
                availablePayers = customerSTData.PayerPartners;
                availablePayers.LoadItems(filter);
            });

            return new PayersPresenter(availablePayers);
        }

        /// <summary>
        /// The types are built once from the payment's possible values, each with the total at that
        /// moment. UpdateAvailablePaymentMethods keeps them current afterwards.
        /// </summary>
        public async Task<CollectionPresenter<EditablePaymentMethodType>> GetAvailablePaymentMethodTypesAsync()
        {
            if (_paymentMethodTypes == null)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    var paymentMethodTypesBl = _editablePayment.PaymentMethodTypePossibleValues;

                    paymentMethodTypesBl.LoadItems();

                    _paymentMethodTypes = paymentMethodTypesBl.Select(CreateEditablePaymentMethodTypeFor).ToList();
                });
            }

            return new CollectionPresenter<EditablePaymentMethodType>(_paymentMethodTypes);
        }

        /// <summary>
        /// Returns null when the customer has no payment limit. Otherwise the result is limit −
        /// (today's saved non-cancelled payments without VAT + this payment's total without VAT).
        /// For example, a limit of 1000, 600 already paid today and 150 in this payment gives 250;
        /// the result is negative once the limit is exceeded.
        /// </summary>
        public async Task<decimal?> GetRemainingLimitAsync()
        {
            decimal? remainingLimit = null;

            if (_customer.PaymentLimit != null)
            {
                // The cached sum is reused only if it was computed for the current date. A new
                // day, or no cache yet, forces a reload of the day's payments.
                if (_paymentsSumData == null || !_paymentsSumData.Date.Date.Equals(CurrentDateTime.Instance.Get().Date))
                {
                    await CustomTaskScheduler.Schedule(() =>
                    {
                        decimal paymentsSum = 0;

                        var paymentsList = _customer.BlCustomer.HistoricalPayments;
                        var filter = new HistoricalPaymentCollectionFilterBuilder();
                        filter.FilterPaymentsNotCancelled();
                        // The window covers the current date from 00:00:00 to 23:59:59.
                        filter.FilterPaymentsOnlyCreatedDateBetween(CurrentDateTime.Instance.Get().Date, CurrentDateTime.Instance.Get().Date.AddHours(23).AddMinutes(59).AddSeconds(59));

                        paymentsList.LoadItems(filter);

                        foreach (var paymentBl in paymentsList)
                        {
                            paymentsSum += paymentBl.TotalValueWithoutVAT;
                        }

                        // The existing cache object is updated in place after the first
                        // computation.
                        if (_paymentsSumData == null)
                        {
                            _paymentsSumData = new PaymentsSumData()
                            {
                                Date = CurrentDateTime.Instance.Get().Date,
                                PaymentsSum = paymentsSum
                            };
                        }
                        else
                        {
                            _paymentsSumData.Date = CurrentDateTime.Instance.Get().Date;
                            _paymentsSumData.PaymentsSum = paymentsSum;
                        }
                    });
                }

                var currentLimitValue = _customer.PaymentLimit.Value;
                var paymentsSumValue = _paymentsSumData.PaymentsSum;
                var currentTotalWithoutVat = TotalValueWithoutVAT;
                decimal? totalSumOfProducts = paymentsSumValue + currentTotalWithoutVat;

                remainingLimit = currentLimitValue - totalSumOfProducts;
            }

            return remainingLimit;
        }

        /// <summary>
        /// Runs a full business-layer validation on every call. Caching is done only by
        /// GetFailedValidationsAsync through _paymentValidation.
        /// </summary>
        public async Task<PaymentValidation> ValidateAsync()
        {
            BusinessLayer.Payments.PaymentValidation result = null;

            await CustomTaskScheduler.Schedule(() => { result = _editablePayment.Validate(); });

            return new PaymentValidation(result);
        }

        /// <summary>
        /// The current customer activity is read before the scheduled save and passed to it. After
        /// the save, the result is wrapped by approval state, pending blob uploads are
        /// synchronized, and only then do PaymentSaved listeners get the wrapped payment.
        /// </summary>
        public async Task<HistoricalPaymentBase> SaveAsync()
        {
            BusinessLayer.Payments.HistoricalPayment historicalPayment = null;
            var activity = ApplicationSessionContext.Instance.CurrentCustomerActivity.CustomerActivityBl;

            HistoricalPaymentBase result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                historicalPayment = _editablePayment.Save(activity);
                result = CreateHistoricalPayment(historicalPayment);
            });
            await BlobUploader.BackgroundSynchronizationAsync();
            RaisePaymentSavedEvent(result);

            return result;
        }

        /// <summary>
        /// The print call's exception is caught inside the scheduled work and thrown again on the
        /// caller's side after the await. A null print file from the business layer becomes a null
        /// result.
        /// </summary>
        public async Task<PrintFile> PrintAsync(PaymentPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
        {
            BusinessLayer.Infrastructure.Printing.PrintFile printFile = null;
            var activity = ApplicationSessionContext.Instance.CurrentCustomerActivity.CustomerActivityBl;
            Exception exception = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                try
                {
                    // The export type is cast to the business-layer enum by its underlying value.
                    printFile = _editablePayment.Print(activity, printTemplate.BlPaymentPrintTemplate, (Ixritec.BusinessLayer.Infrastructure.Printing.PrintEngineExportType)printEngineExportType);
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
            });

            if (exception != null)
            {
                throw exception;
            }

            return printFile != null ? new PrintFile(printFile) : null;
        }

        /// <summary>
        /// Lists print templates restricted to payment templates in the formats the session
        /// supports. Each result is wrapped as a payment template, which relies on the filter
        /// returning only that kind.
        /// </summary>
        public async Task<CollectionPresenter<PaymentPrintTemplate>> GetAvailablePrintTemplates()
        {
            var printtemplates = new List<PaymentPrintTemplate>();
            var filter = new PrintTemplateCollectionFilterBuilder();

            filter.FilterPaymentPrintTemplates();
            filter.FilterSupportedPrintTemplateFormats(ApplicationSessionContext.Instance.SupportedPrintTemplateFormats);

            await CustomTaskScheduler.Schedule(() =>
            {
                var templateSystem = new PrintTemplateCollection();

                templateSystem.LoadItems(filter);

                printtemplates.AddRange(templateSystem.Select(printTemplate => new PaymentPrintTemplate((BusinessLayer.PrintTemplates.PaymentPrintTemplate)printTemplate)));
            });

            return new CollectionPresenter<PaymentPrintTemplate>(printtemplates);
        }

        /// <summary>
        /// Loads the payment items of the listed item types and passes them to the tax summary
        /// repository, which produces the rows.
        /// </summary>
        public async Task<CollectionPresenter<TaxSummaryItem>> GetTaxSummaryAsync()
        {
            List<TaxSummaryItem> taxSummaryItems = null;

            var filter = new PaymentItemCollectionFilterBuilder();
            filter.FilterPaymentItemsWithTypes(new[]
                                               {
                                                   BusinessLayer.Payments.PaymentItemType.BookingSheet,
                                                   BusinessLayer.Payments.PaymentItemType.BookingSheet
                                               });

            await CustomTaskScheduler.Schedule(() =>
                                               {
                                                   var availablePaymentItems = _editablePayment.PaymentItems;
                                                   availablePaymentItems.LoadItems(filter);
                                                   taxSummaryItems = _taxSummaryRepository.Calculate(availablePaymentItems);
                                               });


            return new CollectionPresenter<TaxSummaryItem>(taxSummaryItems);
        }

        /// <summary>
        /// Makes sure the local list exists, adds the address to the business-layer collection and
        /// puts the wrapper at the front of the local list so that it appears first until the next
        /// sort. Listeners are then notified.
        /// </summary>
        public async Task<PaymentEmailRecipient> CreateRecipientAsync(string email)
        {
            await InitPaymentEmailRecipientCollectionIfNeededAsync();

            var result = new PaymentEmailRecipient(_editablePayment.PaymentEmailRecipients.AddItem(email));

            _recipients.Insert(0, result);

            RaisePaymentEmailRecipientAddedEvent(result);

            return result;
        }

        /// <summary>
        /// Same flow as the e-mail overload, but the new recipient is created from the contact's
        /// business-layer object.
        /// </summary>
        public async Task<PaymentEmailRecipient> CreateRecipientAsync(Contact contact)
        {
            await InitPaymentEmailRecipientCollectionIfNeededAsync();

            var result = new PaymentEmailRecipient(_editablePayment.PaymentEmailRecipients.AddItem(contact.BlContact));

            _recipients.Insert(0, result);

            RaisePaymentEmailRecipientAddedEvent(result);

            return result;
        }

        /// <summary>
        /// The index is read before removal so that the event reports where the recipient was. The
        /// index is -1 if the recipient was not in the local list.
        /// </summary>
        public async Task RemoveRecipientAsync(PaymentEmailRecipient recipient)
        {
            await InitPaymentEmailRecipientCollectionIfNeededAsync();

            _editablePayment.PaymentEmailRecipients.RemoveItem(recipient.BlPaymentEmailRecipient);

            var index = _recipients.IndexOf(recipient);

            _recipients.Remove(recipient);

            RaisePaymentEmailRecipientRemovedEvent(recipient, index);
        }

        /// <summary>
        /// Sorts on every call. Editable recipients come before read-only ones, named before
        /// unnamed, then by name and then by e-mail.
        /// </summary>
        public async Task<CollectionPresenter<PaymentEmailRecipient>> GetRecipientsAsync()
        {
            await InitPaymentEmailRecipientCollectionIfNeededAsync(true);

            return new CollectionPresenter<PaymentEmailRecipient>(_recipients);
        }

        /// <summary>
        /// Loads the recipient collection if needed and passes the current recipients, with the
        /// search string, to the customer, which returns the contacts to offer.
        /// </summary>
        public async Task<CollectionPresenter<Contact>> GetAvailableContactsAsync(string searchString = null)
        {
            List<Contact> availableContacts = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                var blPaymentEmailRecipientCollection = _editablePayment.PaymentEmailRecipients;

                if (!blPaymentEmailRecipientCollection.IsLoaded)
                {
                    blPaymentEmailRecipientCollection.LoadItems();
                }

                var blPaymentEmailRecipients = blPaymentEmailRecipientCollection.Select(paymentEmailRecipient => new EmailRecipient(paymentEmailRecipient)).ToList();

                availableContacts = _customer.GetAvailableContacts(blPaymentEmailRecipients, searchString);
            });

            return new CollectionPresenter<Contact>(availableContacts);
        }

        /// <summary>
        /// Reads the customer's relations as seen by the current user, keeps only relationships to
        /// contacts, adds full text when searchText is not blank, and casts each relation to
        /// CustomerToContactRelation. The cast relies on the contact-only filter.
        /// </summary>
        public async Task<CollectionPresenter<CustomerContact>> GetCustomerContactsAsync(string searchText)
        {
            var customerContacts = new List<CustomerContact>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var relations = _customer.BlCustomer.GetRelationsFromCustomer(ApplicationSessionContext.Instance.CurrentUser.BlUser, true);
                var filter = new RelationFromCustomerCollectionFilterBuilder();

                filter.FilterRelationshipsToContact();

                if (!string.IsNullOrWhiteSpace(searchText))
                {
                    filter.FilterCustomersUsingFulltext(searchText);
                }

                relations.LoadItems(filter);

                customerContacts.AddRange(relations.Select(x => new CustomerContact(((CustomerToContactRelation)x).Contact, null)));
            });

            return new CollectionPresenter<CustomerContact>(customerContacts);
        }

        /// <summary>
        /// An error outranks warnings. One warning and one error gives
        /// OneOrMoreErrorValidationsFailed, warnings alone give FailedOnlyWarningValidations, and
        /// no failures give IsValid.
        /// </summary>
        public async Task<ValidationStatus> GetValidationStatusAsync()
        {
            var result = ValidationStatus.IsValid;
            var failedValidationsPresenter = await GetFailedValidationsAsync();

            if (failedValidationsPresenter.Any(x => x.Type == ValidationResultType.Error))
            {
                result = ValidationStatus.OneOrMoreErrorValidationsFailed;
            }
            else if (failedValidationsPresenter.Count > 0)
            {
                result = ValidationStatus.FailedOnlyWarningValidations;
            }

            return result;
        }

        public async Task<CollectionPresenter<PaymentValidationResult>> GetFailedValidationsAsync()
        {
            // Validates only when the cache is empty. RaiseValidationChanged empties it after any
            // relevant edit.
            _paymentValidation = _paymentValidation ?? await ValidateAsync();

            return new CollectionPresenter<PaymentValidationResult>(_paymentValidation.GetFailedValidations().ToList());
        }

        /// <summary>
        /// Uses the same error-over-warning mapping as GetValidationStatusAsync, applied to the
        /// creating failures that GetFailedCreatingValidationsAsync lets through.
        /// </summary>
        public async Task<ValidationStatus> GetCreatingValidationStatusAsync()
        {
            var result = ValidationStatus.IsValid;
            var failedValidationsPresenter = await GetFailedCreatingValidationsAsync();

            if (failedValidationsPresenter.Any(x => x.Type == ValidationResultType.Error))
            {
                result = ValidationStatus.OneOrMoreErrorValidationsFailed;
            }
            else if (failedValidationsPresenter.Count > 0)
            {
                result = ValidationStatus.FailedOnlyWarningValidations;
            }

            return result;
        }

        /// <summary>
        /// Uses the last stored snapshot, not a fresh validation, so it returns nothing until a
        /// budget or day-limit check has stored one. Overspent-budget failures pass only if some
        /// item tracked for that budget has a value above zero. For example, if budget 7 is
        /// overspent but its only item has value 0, that failure is hidden. All other failures pass
        /// unchanged.
        /// </summary>
        public async Task<CollectionPresenter<PaymentValidationResult>> GetFailedCreatingValidationsAsync()
        {
            var collectionToPresent = new List<PaymentValidationResult>();

            if (_lastPaymentCreatingValidation != null)
            {
                var failedValidations = _lastPaymentCreatingValidation.GetFailedCreatingValidations();

                foreach (var failedValidation in failedValidations)
                {
                    if (failedValidation.Identification == PaymentValidationFailure.OverspentBudget)
                    {
                        var budgetResult = (PaymentValidationBudgetResult)failedValidation;
                        
                        if (_budgetsItems.ContainsKey(budgetResult.BudgetInternalId))
                        {
                            if (_budgetsItems[budgetResult.BudgetInternalId].Any(x =>
                            {
                                var value = x.Value;
                                // A null value gives 0 from GetValueOrDefault and fails the > 0
                                // test, so the HasValue check never changes the outcome.
                                return value.GetValueOrDefault() > 0 && value.HasValue;
                            }))
                            {
                                collectionToPresent.Add(budgetResult);
                            }
                        }                        
                    }
                    else
                    {
                        collectionToPresent.Add(failedValidation);
                    }
                }
            }

            return new CollectionPresenter<PaymentValidationResult>(collectionToPresent);
        }

        /// <summary>
        /// The object initializer can set the private _salesTeam because it runs inside the class.
        /// The payment method is then assigned through the property, which attaches the validation
        /// handler and writes the method back to the business-layer payment.
        /// </summary>
        internal static EditablePayment Create(BusinessLayer.Payments.EditablePayment editablePayment, Customer customer)
        {
            var result = new EditablePayment(editablePayment, customer)
                   {
                       _salesTeam = editablePayment.SalesTeam != null ? new SalesTeam(editablePayment.SalesTeam) : null,
                   };

            result.PaymentMethod = CreateEditablePaymentMethod(result.BlobUploader, editablePayment.PaymentMethod);

            return result;
        }

        /// <summary>
        /// Detaches every handler this object attached to groups, items and the payment method, and
        /// disposes the groups. Subscribers to this object's own events are left attached.
        /// </summary>
        internal void InternalDispose()
        {
            CleanBookingSheetDefinitionsGroup();
            CleanOrderTypeGroups();
            CleanCompensationTypeGroups();
            CleanEditablePaymentMethod();
        }

        /// <summary>
        /// Default builders are set here so that the group loads work even if
        /// SetProductsFiltersAsync is never called.
        /// </summary>
        private EditablePayment(Ixritec.BusinessLayer.Payments.EditablePayment editablePayment, Customer customer)
        {
            _editablePayment = editablePayment;
            _customer = customer;

            _taxSummaryRepository = new TaxSummaryRepository();
            _budgetsItems = new Dictionary<int, HashSet<IEditableBudgetPaymentItem>>();

            _bookingSheetOrderFilterBuilder = GetDefaultBookingSheetFilterBuilder();
            _compensationFilterBuilder = GetDefaultCompenstionFilterBuilder();
            _orderFilterBuilder = GetDefaultOrderFilterBuilder();

            BlobUploader = new BlobUploader();
        }

        /// <summary>
        /// Picks the wrapper by the business-layer type and seeds it with the current total. Any
        /// type other than NonCheck or Check throws.
        /// </summary>
        private EditablePaymentMethodType CreateEditablePaymentMethodTypeFor(Ixritec.BusinessLayer.Payments.PaymentMethodType paymentMethodType)
        {
            EditablePaymentMethodType result;

            switch (paymentMethodType.Type)
            {
                case BusinessLayer.Payments.PaymentMethodTypes.NonCheck:
                    result = new NonCheckPaymentMethodType((BusinessLayer.Payments.NonCheckPaymentMethodType)paymentMethodType, _editablePayment.TotalValue);
                    break;
                case BusinessLayer.Payments.PaymentMethodTypes.Check:
                    result = new CheckPaymentMethodType(BlobUploader, (BusinessLayer.Payments.CheckPaymentMethodType) paymentMethodType, _editablePayment.TotalValue);
                    break;
                default:
                    throw new InvalidOperationException("Invalid payment method type" + paymentMethodType.Type);
            }

            return result;
        }

        /// <summary>
        /// Built once from the payment's actual and default configuration XML, with the customer
        /// and sales team, then reused.
        /// </summary>
        private async Task<PaymentConfiguration> GetPaymentConfigurationAsync()
        {
            if (_paymentConfiguration == null)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    _paymentConfiguration = new PaymentConfiguration(_editablePayment.ActualConfigurationXml, _editablePayment.DefaultConfigurationXml, _customer, _salesTeam);
                });
            }

            return _paymentConfiguration;
        }

        /// <summary>
        /// Default booking sheet conditions: filled products only, unpaid only, and no product
        /// whose budget is inaccessible.
        /// </summary>
        private IPaymentProductCollectionFilterBuilder GetDefaultBookingSheetFilterBuilder()
        {
            var filter = new FinalBookingSheetOrderProductCollectionFilterBuilder();

            filter.FilterFilledBookingSheetOrderProductsOnly(null);
            filter.FilterUnPaidBookingSheetProductsOnly();
            filter.FilterProductsWithoutInaccessibleBudgetOnly();

            return filter;
        }

        private IPaymentProductCollectionFilterBuilder GetDefaultOrderFilterBuilder()
        {
            var filter = new ReadOnlyOrderItemCollectionFilterBuilder();

            filter.FilterUnPaidOrderItemsOnly();

            return filter;
        }

        /// <summary>
        /// The inaccessible-budget condition is checked against the current user, then limited to
        /// unpaid compensated items.
        /// </summary>
        private IPaymentProductCollectionFilterBuilder GetDefaultCompenstionFilterBuilder()
        {
            var filter = new ReadOnlyCompensatedItemCollectionFilterBuilder();

            filter.FilterCompensatedItemsWithoutInaccessibleBudgetOnly(ApplicationSessionContext.Instance.CurrentUser.BlUser);
            filter.FilterUnPaidCompensatedItemsOnly();

            return filter;
        }

        /// <summary>
        /// Re-validates and takes only the overspent-budget failures. Items tracked under a failing
        /// budget are marked with the failure's type if their value is above zero and cleared
        /// otherwise. Budgets that failed last time but pass now have all their items cleared. The
        /// result is then compared with the snapshot to pick which event to raise, and
        /// ValidationChanged is raised in every case.
        /// </summary>
        private async Task ExecuteBudgetValidationAsync()
        {
            var paymentValidation = await ValidateAsync();
            var failedValidations = paymentValidation.GetFailedCreatingValidations().Where(x => x.Identification == PaymentValidationFailure.OverspentBudget).Cast<PaymentValidationBudgetResult>().ToList();
            // Null when no snapshot exists yet. CheckCreatingValidations then reports a status
            // change, so the first check always stores a snapshot.
            var lastFailedValidations = (_lastPaymentCreatingValidation?.GetFailedCreatingValidations().Where(x => x.Identification == PaymentValidationFailure.OverspentBudget).Cast<PaymentValidationBudgetResult>().ToList());

            foreach (var validationBudget in failedValidations)
            {
                if (_budgetsItems.ContainsKey(validationBudget.BudgetInternalId))
                {
                    foreach (var editableBudgetItem in _budgetsItems[validationBudget.BudgetInternalId])
                    {
                        var value = editableBudgetItem.Value;

                        if (value.HasValue && value.GetValueOrDefault() > 0)
                        {
                            editableBudgetItem.SetValidationResultType(validationBudget.Type);
                        }
                        else
                        {
                            editableBudgetItem.SetValidationResultType(null);
                        }
                    }
                }
            }

            // Without this pass, items of a budget that is no longer overspent would keep their
            // earlier warning or error mark.
            if (lastFailedValidations != null)
            {
                foreach (var lastFailedValidation in lastFailedValidations)
                {
                    if (!failedValidations.Any(x => x.BudgetInternalId == lastFailedValidation.BudgetInternalId))
                    {
                        if (_budgetsItems.ContainsKey(lastFailedValidation.BudgetInternalId))
                        {
                            foreach (var editableBudgetItem in _budgetsItems[lastFailedValidation.BudgetInternalId])
                            {
                                editableBudgetItem.SetValidationResultType(null);
                            }
                        }
                    }
                }
            }

            // The snapshot is replaced only when something changed. Otherwise the older one stays
            // as the baseline for the next comparison.
            var checkResult = await CheckCreatingValidations(lastFailedValidations, failedValidations);

            if (checkResult == PaymentValidationCheckResult.FailedValidationsChanged)
            {
                _lastPaymentCreatingValidation = paymentValidation;
                RaiseCreatingFailedValidationsChanged();
            }
            else if (checkResult == PaymentValidationCheckResult.ValidationStatusChanged)
            {
                _lastPaymentCreatingValidation = paymentValidation;
                RaiseCreatingValidationStatusChanged();
            }

            RaiseValidationChanged();
        }

        /// <summary>
        /// Compares the overall status first. For example, 1 warning before and 1 error now gives
        /// ValidationStatusChanged. Only when the status is the same are the details compared: 2
        /// warnings totalling 100 before and 2 warnings totalling 150 now gives
        /// FailedValidationsChanged. Identical results give IsValid.
        /// </summary>
        private async Task<PaymentValidationCheckResult> CheckCreatingValidations(List<PaymentValidationBudgetResult> lastFailedValidations, List<PaymentValidationBudgetResult> failedValidations)
        {
            var result = PaymentValidationCheckResult.IsValid;

            if (lastFailedValidations == null || ValidationResultToValidationStatus(lastFailedValidations) != ValidationResultToValidationStatus(failedValidations))
            {
                result = PaymentValidationCheckResult.ValidationStatusChanged;
            }
            else
            {
                if (await IsCreatingValidationsCollectionChanged(lastFailedValidations, failedValidations))
                {
                    result = PaymentValidationCheckResult.FailedValidationsChanged;
                }
            }

            return result;
        }

        /// <summary>
        /// Day-limit counterpart with the same rules. A null baseline or a different status wins
        /// over a detail change.
        /// </summary>
        private async Task<PaymentValidationCheckResult> CheckCreatingValidations(List<PaymentValidationDayLimitResult> lastFailedValidations, List<PaymentValidationDayLimitResult> failedValidations)
        {
            var result = PaymentValidationCheckResult.IsValid;

            if (lastFailedValidations == null || ValidationResultToValidationStatus(lastFailedValidations) != ValidationResultToValidationStatus(failedValidations))
            {
                result = PaymentValidationCheckResult.ValidationStatusChanged;
            }
            else
            {
                if (await IsCreatingValidationsCollectionChanged(lastFailedValidations, failedValidations))
                {
                    result = PaymentValidationCheckResult.FailedValidationsChanged;
                }
            }

            return result;
        }

        /// <summary>
        /// Maps a list of budget failures to a status in the same order as
        /// GetValidationStatusAsync: any error first, then any entry, then IsValid for an empty
        /// list.
        /// </summary>
        private ValidationStatus ValidationResultToValidationStatus(List<PaymentValidationBudgetResult> failedValidations)
        {
            var result = ValidationStatus.IsValid;

            if (failedValidations.Any(x => x.Type == ValidationResultType.Error))
            {
                result = ValidationStatus.OneOrMoreErrorValidationsFailed;
            }
            else if (failedValidations.Count > 0)
            {
                result = ValidationStatus.FailedOnlyWarningValidations;
            }

            return result;
        }

        private ValidationStatus ValidationResultToValidationStatus(List<PaymentValidationDayLimitResult> failedValidations)
        {
            var result = ValidationStatus.IsValid;

            if (failedValidations.Any(x => x.Type == ValidationResultType.Error))
            {
                result = ValidationStatus.OneOrMoreErrorValidationsFailed;
            }
            else if (failedValidations.Count > 0)
            {
                result = ValidationStatus.FailedOnlyWarningValidations;
            }

            return result;
        }

        /// <summary>
        /// Reports a change when the total count, the warning count or the summed overspent amount
        /// differs. For example, old {warning 50, error 30} and new {warning 50, error 40} have
        /// equal counts but sums of 80 and 90, so the result is true. A null old list gives false.
        /// </summary>
        private async Task<bool> IsCreatingValidationsCollectionChanged(List<PaymentValidationBudgetResult> oldCollection, List<PaymentValidationBudgetResult> newCollection)
        {
            var result = false;

            if (oldCollection != null)
            {
                var resultCount = newCollection.Count() != oldCollection.Count();

                var resultWarningCount = newCollection.Count(x => x.Type == ValidationResultType.Warning) != oldCollection.Count(x => x.Type == ValidationResultType.Warning);

                var resultOverspentAmount = newCollection.Sum(x => x.OverspentBudgetAmount) != oldCollection.Sum(x => x.OverspentBudgetAmount);

                result = resultCount || resultWarningCount || resultOverspentAmount;
            }

            return result;
        }

        /// <summary>
        /// Same idea for day-limit failures, comparing counts, error counts and the summed
        /// ExceededLimit.
        /// </summary>
        private async Task<bool> IsCreatingValidationsCollectionChanged(List<PaymentValidationDayLimitResult> oldCollection, List<PaymentValidationDayLimitResult> newCollection)
        {
            var result = false;

            if (oldCollection != null)
            {
                var resultCount = newCollection.Count() != oldCollection.Count();

                var resultErrorCount = newCollection.Count(x => x.Type == ValidationResultType.Error) != oldCollection.Count(x => x.Type == ValidationResultType.Error);

                var resultOverspentAmount = newCollection.Sum(x => x.ExceededLimit) != oldCollection.Sum(x => x.ExceededLimit);

                result = resultCount || resultErrorCount || resultOverspentAmount;
            }

            return result;
        }

        private void RaiseTotalValueChangedEvent()
        {
            if (TotalValueChanged != null)
            {
                TotalValueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Groups the products as definition id → booking sheet order id → wrapped order, then
        /// merges that into the cached definition groups.
        /// </summary>
        private List<EditablePaymentBookingSheetDefinitionGroup> LoadEditablePaymentBookingSheetDefinitionGroups(IPaymentProductCollectionFilterBuilder filter)
        {
            var groups = FillDictionaryForBookingSheetDefinitionGroup(filter);

            return GenerateEditablePaymentBookingSheetDefinitionGroupsFromDictionary(groups);
        }

        /// <summary>
        /// Loads the available orders and the payment items only if they are not loaded yet. For
        /// each order it updates the inaccessible-budget flag, reads its unpaid products and, when
        /// any exist, files them under the order's definition. Every product gets the budget
        /// validation handler, which the Clean methods remove again on dispose.
        /// </summary>
        private Dictionary<int, Dictionary<int, EditablePaymentFinalBookingSheetOrder>> FillDictionaryForBookingSheetDefinitionGroup(IPaymentProductCollectionFilterBuilder filter)
        {
            var groups = new Dictionary<int, Dictionary<int, EditablePaymentFinalBookingSheetOrder>>();
            var availableBookingSheetOrders = _editablePayment.AvailableFinalBookingSheetOrders;

            if (!availableBookingSheetOrders.IsLoaded)
            {
                availableBookingSheetOrders.LoadItems();
            }

            var editablePaymentItemCollection = _editablePayment.PaymentItems;

            if (!_editablePayment.PaymentItems.IsLoaded)
            {
                editablePaymentItemCollection.LoadItems();
            }

            foreach (var bookingSheetOrder in availableBookingSheetOrders)
            {
                var bookingSheetDefinitionInternalId = bookingSheetOrder.BookingSheetDefinition.BookingSheetDefinitionInternalId;

                // Runs for every order, even one that ends up with no products, so the flag
                // reflects all available orders.
                UpdateSomeProductsWithUnaccessibleBudget(bookingSheetOrder);

                var availableBookingSheetOrderProducts = GetUnPaidBookingSheetProducts(bookingSheetOrder, editablePaymentItemCollection, filter).ToList();

                // A definition or order entry is created only when at least one product exists, so
                // every inner dictionary is non-empty.
                if (availableBookingSheetOrderProducts.Any())
                {
                    var definitionGroup = AddDefinitionGroupIfNeeded(groups, bookingSheetDefinitionInternalId);

                    foreach (var editablePaymentBookingSheetOrderProduct in availableBookingSheetOrderProducts)
                    {
                        editablePaymentBookingSheetOrderProduct.RequestBudgetValidation += HandleOnBudgetValidationRequest;
                        AddBookingSheetOrderToDefinitionGroupIfNeeded(definitionGroup, bookingSheetOrder).AddProduct(editablePaymentBookingSheetOrderProduct);
                    }
                }
            }

            return groups;
        }

        /// <summary>
        /// Once the flag is true, further orders are not checked. Order types other than the two
        /// final types leave it unchanged.
        /// </summary>
        private void UpdateSomeProductsWithUnaccessibleBudget(BookingSheetOrder bookingSheetOrder)
        {
            if (!_someProductsWithWrongBudgetRemoved)
			{
				switch (bookingSheetOrder.Type)
				{
				    case BookingSheetType.FinalOfficial:
				        var finalBookingSheetOrder = (FinalOfficialBookingSheetOrder)bookingSheetOrder;

                        if (finalBookingSheetOrder.ContainsSomeUnPaidProductsWithNonZeroRebateAndInaccessibleBudget(ApplicationSessionContext.Instance.CurrentUser.BlUser))
                        {
                            _someProductsWithWrongBudgetRemoved = true;
                        }

						break;
					case BookingSheetType.FinalConfirmedSuggested:
					    var finalConfirmedSuggestedBookingSheetOrder =((FinalConfirmedSuggestedBookingSheetOrder)bookingSheetOrder);

                        if (finalConfirmedSuggestedBookingSheetOrder.ContainsSomeUnPaidProductsWithNonZeroRebateAndInaccessibleBudget(ApplicationSessionContext.Instance.CurrentUser.BlUser))
                        {
                            _someProductsWithWrongBudgetRemoved = true;
                        }

						break;
				}
			}
        }

        /// <summary>
        /// On the first call the cache is built from this load, and every non-empty group is
        /// returned. On later calls, a new definition gets a new group, and an existing one gains
        /// missing orders or missing products in existing orders, after which its actual orders are
        /// recomputed. Only groups whose definition id appears in this load and that still have
        /// items are returned.
        /// </summary>
        private List<EditablePaymentBookingSheetDefinitionGroup> GenerateEditablePaymentBookingSheetDefinitionGroupsFromDictionary(Dictionary<int, Dictionary<int, EditablePaymentFinalBookingSheetOrder>> groups)
        {
            List<EditablePaymentBookingSheetDefinitionGroup> result;

            if (_editablePaymentBookingSheetDefinitionGroups == null)
            {
                _editablePaymentBookingSheetDefinitionGroups = groups.Values.Select(definition =>
                                                                                    {
                                                                                        // First() cannot fail, because
                                                                                        // FillDictionaryForBookingSheetDefinitionGroup adds
                                                                                        // an inner dictionary only together with an order.
                                                                                        var bookingSheetDefinition = definition.First().Value.BookingSheetOrder.BookingSheetDefinition;
                                                                                        var finalOrders = new List<EditablePaymentFinalBookingSheetOrder>(definition.Values);
                                                                                        var paymentDefinitionGroup = new EditablePaymentBookingSheetDefinitionGroup(bookingSheetDefinition, finalOrders);

                                                                                        paymentDefinitionGroup.PaidItemCountChanged += HandleGroupPaidItemCountChanged;
                                                                                        paymentDefinitionGroup.ValueChanged += HandleGroupValueChanged;

                                                                                        List<int> actualBookingSheetOrderInternalIdCollection = null;
                                                                                        // Restricts the actual orders and items to
                                                                                        // _budgetFilter when one is set, and uses all orders
                                                                                        // otherwise.
                                                                                        actualBookingSheetOrderInternalIdCollection = SetActaulBookingSheetOrdersWithBudget(finalOrders);

                                                                                        paymentDefinitionGroup.SetActualBookingSheetOrders(actualBookingSheetOrderInternalIdCollection);

                                                                                        return paymentDefinitionGroup;
                                                                                    }).ToList();

                result = _editablePaymentBookingSheetDefinitionGroups.Where(x => x.Count > 0).ToList();
            }
            else
            {
                foreach (var definition in groups.Values)
                {
                    var bookingSheetDefinition = definition.First().Value.BookingSheetOrder.BookingSheetDefinition;
                    var finalOrders = new List<EditablePaymentFinalBookingSheetOrder>(definition.Values);

                    // A cached group is matched by the group's own Equals, applied to the
                    // business-layer definition.
                    if (!_editablePaymentBookingSheetDefinitionGroups.Any(x => x.Equals(bookingSheetDefinition)))
                    {
                        var paymentDefinitionGroup = new EditablePaymentBookingSheetDefinitionGroup(bookingSheetDefinition, finalOrders);

                        paymentDefinitionGroup.PaidItemCountChanged += HandleGroupPaidItemCountChanged;
                        paymentDefinitionGroup.ValueChanged += HandleGroupValueChanged;

                        paymentDefinitionGroup.SetActualBookingSheetOrders(SetActaulBookingSheetOrdersWithBudget(finalOrders));

                        _editablePaymentBookingSheetDefinitionGroups.Add(paymentDefinitionGroup);
                    }
                    else
                    {
                        var paymentDefinitionGroup = _editablePaymentBookingSheetDefinitionGroups.First(x => x.Equals(bookingSheetDefinition));

                        foreach (var finalOrder in definition.Values)
                        {
                            if (!paymentDefinitionGroup.ContainsBookingSheetOrder(finalOrder))
                            {
                                paymentDefinitionGroup.AddBookingSheetOrder(finalOrder);
                            }
                            else
                            {
                                var editablePaymentFinalBookingSheetOrder = paymentDefinitionGroup.GetBookingSheetOrder(finalOrder);

                                foreach (var item in finalOrder.GetAllBookingSheetOrderItems())
                                {
                                    if (!editablePaymentFinalBookingSheetOrder.ContainsItem(item))
                                    {
                                        editablePaymentFinalBookingSheetOrder.AddProduct(item);
                                    }
                                }
                            }
                        }

                        // Merges over every order the group holds after the additions above, using
                        // this load's orders to decide which items count as actual.
                        paymentDefinitionGroup.SetActualBookingSheetOrders(MergeActaulBookingSheetOrdersWithBudget(paymentDefinitionGroup.GetAllFinalBookingSheetOrders(), new List<EditablePaymentFinalBookingSheetOrder>(definition.Values)));
                    }
                }

                // Cached groups of definitions absent from this load are left out of the result,
                // though they stay in the cache.
                result = _editablePaymentBookingSheetDefinitionGroups.Where(x => groups.Keys.Contains(x.BookingSheetDefinition.BookingSheetDefinitionInternalId) && x.Count > 0).ToList();
            }

            return result;
        }

        /// <summary>
        /// With a budget filter, keeps the orders that have at least one product in that budget and
        /// narrows each one's actual items to that budget. Without a filter, all items are actual.
        /// For example, orders A (budgets 1 and 2) and B (budget 3) with filter 1 give A with only
        /// its budget-1 items and return [A]. Orders left out keep their earlier actual items.
        /// </summary>
        private List<int> SetActaulBookingSheetOrdersWithBudget(List<EditablePaymentFinalBookingSheetOrder> orders)
        {
            List<int> actualBookingSheetOrderInternalIdCollection = null;

            if (_budgetFilter != null)
            {
                var participableOrders = orders.Where(x => x.GetAllProducts().Any(product => product.GetBudget() != null && product.GetBudget().Equals(_budgetFilter))).Select(x => x).ToList();

                foreach (var participableOrder in participableOrders)
                {
                    participableOrder.SetActualBookingSheetOrderItems(participableOrder.GetAllBookingSheetOrderItems().Where(product => product.GetBudget() != null && product.GetBudget().Equals(_budgetFilter)));
                }

                actualBookingSheetOrderInternalIdCollection = participableOrders.Select(x => x.BookingSheetOrder.BookingSheetOrderInternalId.Value).ToList();
            }
            else
            {
                foreach (var order in orders)
                {
                    order.SetActualBookingSheetOrderItems(order.GetAllBookingSheetOrderItems());
                }

                actualBookingSheetOrderInternalIdCollection = orders.Select(x => x.BookingSheetOrder.BookingSheetOrderInternalId.Value).ToList();
            }

            return actualBookingSheetOrderInternalIdCollection;
        }

        /// <summary>
        /// Works on the cached orders matched by order id to this load's orders. With a budget
        /// filter, a cached order's actual items are its items that also appear in this load and
        /// belong to that budget. An order with none gets an empty actual set and is not returned.
        /// Without a filter, each matched cached order takes this load's items as actual, and every
        /// order id of the load is returned.
        /// </summary>
        private List<int> MergeActaulBookingSheetOrdersWithBudget(List<EditablePaymentFinalBookingSheetOrder> cacheOrders, List<EditablePaymentFinalBookingSheetOrder> orders)
        {
            List<int> actualBookingSheetOrderInternalIdCollection = null;

            if (_budgetFilter != null)
            {
                var participableOrders = new List<EditablePaymentFinalBookingSheetOrder>();

                foreach (var sheetOrder in orders)
                {
                    var cacheEditablePaymentFinalBookingSheetOrder = cacheOrders.FirstOrDefault(x => x.BookingSheetOrder.BookingSheetOrderInternalId.Equals(sheetOrder.BookingSheetOrder.BookingSheetOrderInternalId));

                    if (cacheEditablePaymentFinalBookingSheetOrder != null)
                    {
                        var products = cacheEditablePaymentFinalBookingSheetOrder.GetAllBookingSheetOrderItems().Where(x => sheetOrder.GetAllBookingSheetOrderItems().Any(y => x.BookingSheetOrderProduct.BlBookingSheetOrderProduct.Equals(y.BookingSheetOrderProduct.BlBookingSheetOrderProduct)))
                                                                                                                .Where(product => product.GetBudget() != null && product.GetBudget().Equals(_budgetFilter)).ToList();

                        if (products.Any())
                        {
                            participableOrders.Add(cacheEditablePaymentFinalBookingSheetOrder);
                        }

                        cacheEditablePaymentFinalBookingSheetOrder.SetActualBookingSheetOrderItems(products);
                    }
                }

                actualBookingSheetOrderInternalIdCollection = participableOrders.Select(x => x.BookingSheetOrder.BookingSheetOrderInternalId.Value).ToList();
            }
            else
            {
                foreach (var order in orders)
                {
                    var cacheEditablePaymentFinalBookingSheetOrder = cacheOrders.FirstOrDefault(x => x.BookingSheetOrder.BookingSheetOrderInternalId.Equals(order.BookingSheetOrder.BookingSheetOrderInternalId));

                    if (cacheEditablePaymentFinalBookingSheetOrder != null)
                    {
                        cacheEditablePaymentFinalBookingSheetOrder.SetActualBookingSheetOrderItems(order.GetAllBookingSheetOrderItems());
                    }
                }

                actualBookingSheetOrderInternalIdCollection = orders.Select(x => x.BookingSheetOrder.BookingSheetOrderInternalId.Value).ToList();
            }

            return actualBookingSheetOrderInternalIdCollection;
        }

        /// <summary>
        /// Order-item counterpart of SetActaulBookingSheetOrdersWithBudget. With a budget filter,
        /// only orders holding an item of that budget take part, and their actual items are
        /// narrowed to it; otherwise every order and item is actual. Returns final order internal
        /// ids.
        /// </summary>
        private List<int> SetActaulReadOnlyOrdersWithBudget(List<EditablePaymentFinalOrder> orders)
        {
            List<int> actualReadOnlyOrderInternalIdCollection = null;

            if (_budgetFilter != null)
            {
                var participableOrders = orders.Where(x => x.GetAllOrderItems().Any(product => product.GetBudget() != null && product.GetBudget().Equals(_budgetFilter))).Select(x => x).ToList();

                foreach (var participableOrder in participableOrders)
                {
                    participableOrder.SetActualOrderItems(participableOrder.GetAllOrderItems().Where(product => product.GetBudget() != null && product.GetBudget().Equals(_budgetFilter)));
                }

                actualReadOnlyOrderInternalIdCollection = participableOrders.Select(x => x.FinalOrder.FinalOrderInternalId.Value).ToList();
            }
            else
            {
                foreach (var order in orders)
                {
                    order.SetActualOrderItems(order.GetAllOrderItems());
                }

                actualReadOnlyOrderInternalIdCollection = orders.Select(x => x.FinalOrder.FinalOrderInternalId.Value).ToList();
            }

            return actualReadOnlyOrderInternalIdCollection;
        }

        /// <summary>
        /// Order-item counterpart of MergeActaulBookingSheetOrdersWithBudget. Matching is by final
        /// order id, and items are compared through their business-layer order item objects.
        /// </summary>
        private List<int> MergeActaulReadOnlyOrdersWithBudget(List<EditablePaymentFinalOrder> cacheOrders, List<EditablePaymentFinalOrder> orders)
        {
            List<int> actualReadOnlyOrderInternalIdCollection = null;

            if (_budgetFilter != null)
            {
                var participableOrders = new List<EditablePaymentFinalOrder>();

                foreach (var sheetOrder in orders)
                {
                    var cacheEditablePaymentFinalBookingSheetOrder = cacheOrders.FirstOrDefault(x => x.FinalOrder.FinalOrderInternalId.Equals(sheetOrder.FinalOrder.FinalOrderInternalId));

                    if (cacheEditablePaymentFinalBookingSheetOrder != null)
                    {
                        var products = cacheEditablePaymentFinalBookingSheetOrder.GetAllOrderItems().Where(x => sheetOrder.GetAllOrderItems().Any(y => x.ReadOnlyOrderItem.BlIReadOnlyOrderItem.Equals(y.ReadOnlyOrderItem.BlIReadOnlyOrderItem)))
                                                                                  .Where(product => product.GetBudget() != null && product.GetBudget().Equals(_budgetFilter)).ToList();

                        if (products.Any())
                        {
                            participableOrders.Add(cacheEditablePaymentFinalBookingSheetOrder);
                        }

                        cacheEditablePaymentFinalBookingSheetOrder.SetActualOrderItems(products);
                    }
                }

                actualReadOnlyOrderInternalIdCollection = participableOrders.Select(x => x.FinalOrder.FinalOrderInternalId.Value).ToList();
            }
            else
            {
                foreach (var order in orders)
                {
                    var cacheEditablePaymentFinalBookingSheetOrder = cacheOrders.FirstOrDefault(x => x.FinalOrder.FinalOrderInternalId.Equals(order.FinalOrder.FinalOrderInternalId));

                    if (cacheEditablePaymentFinalBookingSheetOrder != null)
                    {
                        cacheEditablePaymentFinalBookingSheetOrder.SetActualOrderItems(order.GetAllOrderItems());
                    }
                }

                actualReadOnlyOrderInternalIdCollection = orders.Select(x => x.FinalOrder.FinalOrderInternalId.Value).ToList();
            }

            return actualReadOnlyOrderInternalIdCollection;
        }

        /// <summary>
        /// Compensation counterpart of SetActaulBookingSheetOrdersWithBudget. It returns the
        /// business-layer compensation ids of the compensations that take part: all of them without
        /// a budget filter, and only those with an item in the budget otherwise.
        /// </summary>
        private List<int> SetActaulReadOnlyCompensationsWithBudget(List<EditablePaymentFinalCompensation> compensations)
        {
            List<int> actualReadOnlyCompensationInternalIdCollection = null;

            if (_budgetFilter != null)
            {
                var participableCompensations = compensations.Where(x => x.GetAllCompensatedItems().Any(product => product.GetBudget() != null && product.GetBudget().Equals(_budgetFilter))).Select(x => x).ToList();

                foreach (var participableCompensation in participableCompensations)
                {
                    participableCompensation.SetActualCompensatedItems(participableCompensation.GetAllCompensatedItems().Where(product => product.GetBudget() != null && product.GetBudget().Equals(_budgetFilter)));
                }

                actualReadOnlyCompensationInternalIdCollection = participableCompensations.Select(x => x.FinalCompensation.BlFinalCompensation.CompensationInternalId).ToList();
            }
            else
            {
                foreach (var compensation in compensations)
                {
                    compensation.SetActualCompensatedItems(compensation.GetAllCompensatedItems());
                }

                actualReadOnlyCompensationInternalIdCollection = compensations.Select(x => x.FinalCompensation.BlFinalCompensation.CompensationInternalId).ToList();
            }

            return actualReadOnlyCompensationInternalIdCollection;
        }

        /// <summary>
        /// Compensation counterpart of MergeActaulBookingSheetOrdersWithBudget. Cached
        /// compensations are matched by compensation id, and items by their business-layer
        /// compensated item objects.
        /// </summary>
        private List<int> MergeActaulReadOnlyCompensationsWithBudget(List<EditablePaymentFinalCompensation> cachecompensations, List<EditablePaymentFinalCompensation> compensations)
        {
            List<int> actualReadOnlyCompensationInternalIdCollection = null;

            if (_budgetFilter != null)
            {
                var participableCompensations = new List<EditablePaymentFinalCompensation>();

                foreach (var compensation in compensations)
                {
                    var cacheEditablePaymentFinalCompensation = cachecompensations.FirstOrDefault(x => x.FinalCompensation.BlFinalCompensation.CompensationInternalId.Equals(compensation.FinalCompensation.BlFinalCompensation.CompensationInternalId));

                    if (cacheEditablePaymentFinalCompensation != null)
                    {
                        var products = cacheEditablePaymentFinalCompensation.GetAllCompensatedItems().Where(x => compensation.GetAllCompensatedItems().Any(y => x.ReadOnlyCompensatedItem.BlReadOnlyCompensatedItem.Equals(y.ReadOnlyCompensatedItem.BlReadOnlyCompensatedItem)))
                                                                                                            .Where(product => product.GetBudget() != null && product.GetBudget().Equals(_budgetFilter)).ToList();

                        if (products.Any())
                        {
                            participableCompensations.Add(cacheEditablePaymentFinalCompensation);
                        }

                        cacheEditablePaymentFinalCompensation.SetActualCompensatedItems(products);
                    }
                }

                actualReadOnlyCompensationInternalIdCollection = participableCompensations.Select(x => x.FinalCompensation.BlFinalCompensation.CompensationInternalId).ToList();
            }
            else
            {
                foreach (var compensation in compensations)
                {
                    var cacheEditablePaymentFinalCompensation = cachecompensations.FirstOrDefault(x => x.FinalCompensation.BlFinalCompensation.CompensationInternalId.Equals(compensation.FinalCompensation.BlFinalCompensation.CompensationInternalId));

                    if (cacheEditablePaymentFinalCompensation != null)
                    {
                        cacheEditablePaymentFinalCompensation.SetActualCompensatedItems(compensation.GetAllCompensatedItems());
                    }
                }

                actualReadOnlyCompensationInternalIdCollection = compensations.Select(x => x.FinalCompensation.BlFinalCompensation.CompensationInternalId).ToList();
            }

            return actualReadOnlyCompensationInternalIdCollection;
        }

        /// <summary>
        /// Returns the inner dictionary for the definition id and creates and registers an empty
        /// one the first time the id is seen.
        /// </summary>
        private Dictionary<int, EditablePaymentFinalBookingSheetOrder> AddDefinitionGroupIfNeeded(Dictionary<int, Dictionary<int, EditablePaymentFinalBookingSheetOrder>> allGroups, int bookingSheetDefinitionInternalId)
        {
            Dictionary<int, EditablePaymentFinalBookingSheetOrder> definitionGroup;

            if (allGroups.ContainsKey(bookingSheetDefinitionInternalId))
            {
                definitionGroup = allGroups[bookingSheetDefinitionInternalId];
            }
            else
            {
                definitionGroup = new Dictionary<int, EditablePaymentFinalBookingSheetOrder>();
                allGroups.Add(bookingSheetDefinitionInternalId, definitionGroup);
            }

            return definitionGroup;
        }

        /// <summary>
        /// Sends the two final order types to their own loaders. Any other order type throws.
        /// </summary>
        private IEnumerable<EditablePaymentBookingSheetOrderItem> GetUnPaidBookingSheetProducts(BookingSheetOrder bookingSheetOrder, EditablePaymentItemCollection editablePaymentItemCollection, IPaymentProductCollectionFilterBuilder filter)
        {
            var editablePaymentBookingSheetOrderItemCollection = new List<EditablePaymentBookingSheetOrderItem>();
            var bookingSheetOrderType = bookingSheetOrder.Type;

            switch (bookingSheetOrderType)
            {
                case BookingSheetType.FinalOfficial:
                    ProcessFinalOfficialBookingSheetOrder(bookingSheetOrder, editablePaymentBookingSheetOrderItemCollection, editablePaymentItemCollection);
                    break;
                case BookingSheetType.FinalConfirmedSuggested:
                    ProcessFinalConfirmedSuggestedBookingSheetOrder(bookingSheetOrder, editablePaymentBookingSheetOrderItemCollection, editablePaymentItemCollection, filter);
                    break;
                default:
                    throw new Exception("Unable to proces type '" + bookingSheetOrder.Type + "'!");
            }

            return editablePaymentBookingSheetOrderItemCollection;
        }

        /// <summary>
        /// Loads the product groups that are filled and unpaid, wraps the definition once per
        /// order, and takes products only from groups whose confirmed rebate is above zero. Their
        /// products are loaded with the builder stored in _bookingSheetOrderFilterBuilder, which
        /// must be a FinalBookingSheetOrderProductCollectionFilterBuilder for the cast to succeed.
        /// </summary>
        private void ProcessFinalOfficialBookingSheetOrder(BookingSheetOrder bookingSheetOrder, List<EditablePaymentBookingSheetOrderItem> editablePaymentBookingSheetOrderItemCollection, EditablePaymentItemCollection editablePaymentItemCollection)
        {
            var editablePaymentBookingSheetOrderItemFactory = new EditablePaymentBookingSheetOrderItemFactory(editablePaymentItemCollection, _customer, _salesTeam);
            var finalOfficialBookingSheetOrder = (FinalOfficialBookingSheetOrder)bookingSheetOrder;
            var finalOfficialBookingSheetOrderProductGroupCollection = finalOfficialBookingSheetOrder.ProductGroups;
            var filter = new FinalBookingSheetOrderProductGroupCollectionFilterBuilder();

            filter.FilterFilledBookingSheetProductGroupsOnly(null);
            filter.FilterUnPaidBookingSheetProductGroupsOnly();

            finalOfficialBookingSheetOrderProductGroupCollection.LoadItems(filter);

            var bookingSheetDefinition = CreateBookingSheetDefinition(_customer, finalOfficialBookingSheetOrder.BookingSheetDefinition);

            foreach (var finalOfficialBookingSheetOrderProductGroup in finalOfficialBookingSheetOrderProductGroupCollection)
            {
                var value = finalOfficialBookingSheetOrderProductGroup.ConfirmedRebate;

                if (value.GetValueOrDefault() > 0 && value.HasValue)
                {
                    var finalOfficialBookingSheetOrderProductCollection = finalOfficialBookingSheetOrderProductGroup.FinalOfficialBookingSheetOrderProducts;
                    finalOfficialBookingSheetOrderProductCollection.LoadItems((FinalBookingSheetOrderProductCollectionFilterBuilder)_bookingSheetOrderFilterBuilder);

                    // Local copy captured by the Select lambda, which runs while AddRange
                    // enumerates.
                    var group = finalOfficialBookingSheetOrderProductGroup;

                    editablePaymentBookingSheetOrderItemCollection.AddRange(finalOfficialBookingSheetOrderProductCollection.Select(finalOfficialBookingSheetOrderProduct => editablePaymentBookingSheetOrderItemFactory.Create(finalOfficialBookingSheetOrderProduct, group, bookingSheetDefinition)));
                }
            }
        }

        /// <summary>
        /// Same steps as the official variant, except that the products are loaded with the builder
        /// passed in as filter.
        /// </summary>
        private void ProcessFinalConfirmedSuggestedBookingSheetOrder(BookingSheetOrder bookingSheetOrder, List<EditablePaymentBookingSheetOrderItem> editablePaymentBookingSheetOrderItemCollection, EditablePaymentItemCollection editablePaymentItemCollection, IPaymentProductCollectionFilterBuilder filter)
        {
            var editablePaymentBookingSheetOrderItemFactory = new EditablePaymentBookingSheetOrderItemFactory(editablePaymentItemCollection, _customer, _salesTeam);
            var finalConfirmedSuggestedBookingSheetOrderProductGroupCollection = ((FinalConfirmedSuggestedBookingSheetOrder)bookingSheetOrder).ProductGroups;

            var filterGroup = new FinalBookingSheetOrderProductGroupCollectionFilterBuilder();
            filterGroup.FilterUnPaidBookingSheetProductGroupsOnly();
            filterGroup.FilterFilledBookingSheetProductGroupsOnly(null);

            finalConfirmedSuggestedBookingSheetOrderProductGroupCollection.LoadItems(filterGroup);

            var bookingSheetDefinition = CreateBookingSheetDefinition(_customer, bookingSheetOrder.BookingSheetDefinition);

            foreach (var finalConfirmedSuggestedBookingSheetOrderProductGroup in finalConfirmedSuggestedBookingSheetOrderProductGroupCollection)
            {
                var value = finalConfirmedSuggestedBookingSheetOrderProductGroup.ConfirmedRebate;

                if (value.GetValueOrDefault() > 0 && value.HasValue)
                {
                    var finalConfirmedSuggestedBookingSheetOrderProductCollection = finalConfirmedSuggestedBookingSheetOrderProductGroup.FinalConfirmedSuggestedBookingSheetOrderProducts;
                    finalConfirmedSuggestedBookingSheetOrderProductCollection.LoadItems((FinalBookingSheetOrderProductCollectionFilterBuilder)filter);

                    var group = finalConfirmedSuggestedBookingSheetOrderProductGroup;

                    editablePaymentBookingSheetOrderItemCollection.AddRange(finalConfirmedSuggestedBookingSheetOrderProductCollection.Select(finalConfirmedSuggestedBookingSheetOrderProduct => editablePaymentBookingSheetOrderItemFactory.Create(finalConfirmedSuggestedBookingSheetOrderProduct, group, bookingSheetDefinition)));
                }
            }
        }

        /// <summary>
        /// A booking sheet order without an internal id cannot be keyed and throws. Otherwise the
        /// existing wrapper for that id is reused, or a new one is created for the order's type and
        /// registered.
        /// </summary>
        private EditablePaymentFinalBookingSheetOrder AddBookingSheetOrderToDefinitionGroupIfNeeded(Dictionary<int, EditablePaymentFinalBookingSheetOrder> definitionGroup, BookingSheetOrder bookingSheetOrder)
        {
            EditablePaymentFinalBookingSheetOrder result;

            if (!bookingSheetOrder.BookingSheetOrderInternalId.HasValue)
            {
                throw new InvalidOperationException("Booking sheet order Id can not be null!");
            }

            var bookingSheetOrderInternalId = bookingSheetOrder.BookingSheetOrderInternalId.Value;

            if (definitionGroup.ContainsKey(bookingSheetOrderInternalId))
            {
                result = definitionGroup[bookingSheetOrderInternalId];
            }
            else
            {
                switch (bookingSheetOrder.Type)
                {
                    case BookingSheetType.FinalOfficial:
                        result = new EditablePaymentFinalBookingSheetOrder(Ixritec.ApplicationLayer.BookingSheets.Order.FinalOfficialBookingSheetOrder.Create((FinalOfficialBookingSheetOrder)bookingSheetOrder, _customer.BlCustomer));
                        break;
                    case BookingSheetType.FinalConfirmedSuggested:
                        result = new EditablePaymentFinalBookingSheetOrder(Ixritec.ApplicationLayer.BookingSheets.Order.FinalConfirmedSuggestedBookingSheetOrder.Create((FinalConfirmedSuggestedBookingSheetOrder)bookingSheetOrder, _customer.BlCustomer));
                        break;
                    default:
                        throw new Exception("Unable to proces type '" + bookingSheetOrder.Type + "'!");
                }

                definitionGroup.Add(bookingSheetOrderInternalId, result);
            }

            return result;
        }

        /// <summary>
        /// Pushes the new total into the payment method types, raises TotalValueChanged and
        /// ValidationChanged, then re-checks the day payment limit. The handler is async void, so
        /// the group raising ValueChanged does not wait for the limit check.
        /// </summary>
        private async void HandleGroupValueChanged(object sender, EventArgs eventArgs)
        {
            UpdateAvailablePaymentMethods();
            RaiseTotalValueChangedEvent();
            RaiseValidationChanged();

            await ValidateDayPaymentLimitAsync();
        }

        /// <summary>
        /// Like ExecuteBudgetValidationAsync but for PaymentDayLimitExceeded failures. It marks no
        /// items and raises no ValidationChanged, and changes the shared snapshot only when the
        /// status or details differ.
        /// </summary>
        private async Task ValidateDayPaymentLimitAsync()
        {
            var paymentValidation = await ValidateAsync();
            var failedValidations = paymentValidation.GetFailedCreatingValidations().Where(x => x.Identification == PaymentValidationFailure.PaymentDayLimitExceeded)
                .Cast<PaymentValidationDayLimitResult>().ToList();
            var lastFailedValidations =
                (_lastPaymentCreatingValidation?.GetFailedCreatingValidations()
                    .Where(x => x.Identification == PaymentValidationFailure.PaymentDayLimitExceeded)
                    .Cast<PaymentValidationDayLimitResult>().ToList());


            var checkResult = await CheckCreatingValidations(lastFailedValidations, failedValidations);

            if (checkResult == PaymentValidationCheckResult.FailedValidationsChanged)
            {
                _lastPaymentCreatingValidation = paymentValidation;
                RaiseCreatingFailedValidationsChanged();
            }
            else if (checkResult == PaymentValidationCheckResult.ValidationStatusChanged)
            {
                _lastPaymentCreatingValidation = paymentValidation;
                RaiseCreatingValidationStatusChanged();
            }
        }

        /// <summary>
        /// A change in paid items affects the count, the tax summary and validation, so all three
        /// notifications go out.
        /// </summary>
        private void HandleGroupPaidItemCountChanged(object sender, EventArgs eventArgs)
        {
            RaisePaidItemCountChangedEvent();
            RaiseTaxSumaryChangedEvent();
            RaiseValidationChanged();
        }

        private void RaisePaidItemCountChangedEvent()
        {
            if (PaidItemCountChanged != null)
            {
                PaidItemCountChanged(this, EventArgs.Empty);
            }
        }

        private List<EditablePaymentOrderTypeGroup> LoadEditablePaymentOrderTypeGroups(IPaymentProductCollectionFilterBuilder filter)
        {
            var groups = FillDictionaryForOrderTypeGroup(filter);

            return GenerateEditablePaymentOrderTypeGroupsFromDictionary(groups);
        }

        private List<EditablePaymentCompensationTypeGroup> LoadEditablePaymentCompensationTypeGroups(IPaymentProductCollectionFilterBuilder filter)
        {
            var groups = FillDictionaryForCompensationTypeGroup(filter);

            return GenerateEditablePaymentCompensationTypeGroupsFromDictionary(groups);
        }

        /// <summary>
        /// Groups order items by order type codelist id, using -1 for orders without a type, and
        /// then by order id. Each item is wrapped, given the budget validation handler and
        /// initialised before being added. If initialisation raises RequestBudgetValidation, the
        /// handler is already attached and _budgetsItems is updated.
        /// </summary>
        private Dictionary<int, Dictionary<int, EditablePaymentFinalOrder>> FillDictionaryForOrderTypeGroup(IPaymentProductCollectionFilterBuilder filter)
        {
            var groups = new Dictionary<int, Dictionary<int, EditablePaymentFinalOrder>>();
            var availableFinalOrders = _editablePayment.AvailableFinalOrders;

            if (!availableFinalOrders.IsLoaded)
            {
                availableFinalOrders.LoadItems();
            }

            var editablePaymentItemCollection = _editablePayment.PaymentItems;

            if (!editablePaymentItemCollection.IsLoaded)
            {
                editablePaymentItemCollection.LoadItems();
            }

            foreach (var finalOrder in availableFinalOrders)
            {
                var finalOrderTypeInternalId = finalOrder.Type != null ? finalOrder.Type.CodelistItemInternalId : -1;

                var availableFinalOrderOrderItems = GetUnPaidOrderItems(finalOrder, filter).ToList();

                if (availableFinalOrderOrderItems.Any())
                {
                    var definitionGroup = AddOrderTypeGroupIfNeeded(groups, finalOrderTypeInternalId);

                    foreach (var readOnlyOrderItem in availableFinalOrderOrderItems)
                    {
                        var editablePaymentReadOnlyOrderItem = new EditablePaymentReadOnlyOrderItem(Ixritec.ApplicationLayer.Documents.Orders.ReadOnlyOrderItem.Create(readOnlyOrderItem), editablePaymentItemCollection, _customer, _salesTeam);

                        editablePaymentReadOnlyOrderItem.RequestBudgetValidation += HandleOnBudgetValidationRequest;
                        editablePaymentReadOnlyOrderItem.InitBaseProperties();
                        AddOrderToTypeGroupIfNeeded(definitionGroup, finalOrder).AddReadOnlyOrderItem(editablePaymentReadOnlyOrderItem);
                    }
                }
            }

            return groups;
        }

        /// <summary>
        /// The sender must implement IEditableBudgetPaymentItem or the cast throws. The item is
        /// moved between budget sets first, so the validation that follows marks it under its new
        /// budget.
        /// </summary>
        private async void HandleOnBudgetValidationRequest(object sender, RequestBudgetValidationEventArgs args)
        {
            var editableBudgetItem = (IEditableBudgetPaymentItem) sender;

            UpdateActualBudgets(args.NewBudgetInternalId, args.PreviousBudgetInternalId, editableBudgetItem);

            await ExecuteBudgetValidationAsync();
        }

        /// <summary>
        /// Raised by the payment method through RequestValidation. It only invalidates the cached
        /// validation and notifies listeners.
        /// </summary>
        private void HandleOnValidationRequest(object sender, EventArgs args)
        {
            RaiseValidationChanged();
        }

        private void RaiseCreatingValidationStatusChanged()
        {
            if (CreatingValidationStatusChanged != null)
            {
                CreatingValidationStatusChanged(this, EventArgs.Empty);
            }
        }

        private void RaiseCreatingFailedValidationsChanged()
        {
            if (CreatingFailedValidationsChanged != null)
            {
                CreatingFailedValidationsChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The cache is cleared before listeners run, so a listener that calls
        /// GetFailedValidationsAsync gets a fresh validation.
        /// </summary>
        private void RaiseValidationChanged()
        {
            _paymentValidation = null;

            if (ValidationChanged != null)
            {
                ValidationChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Groups compensated items by compensation type id, using -1 for no type, and then by
        /// compensation id, and updates the inaccessible-budget flag for each compensation. Besides
        /// the budget handler, each item gets a ValueChanged handler that raises TaxSumaryChanged.
        /// </summary>
        private Dictionary<int, Dictionary<int, EditablePaymentFinalCompensation>> FillDictionaryForCompensationTypeGroup(IPaymentProductCollectionFilterBuilder filter)
        {
            var groups = new Dictionary<int, Dictionary<int, EditablePaymentFinalCompensation>>();
            var availableReadOnlyCompensations = _editablePayment.AvailableFinalCompensations;

            if (!availableReadOnlyCompensations.IsLoaded)
            {
                availableReadOnlyCompensations.LoadItems();
            }

            var editablePaymentItemCollection = _editablePayment.PaymentItems;

            if (!_editablePayment.PaymentItems.IsLoaded)
            {
                editablePaymentItemCollection.LoadItems();
            }

            foreach (var finalCompensation in availableReadOnlyCompensations)
            {
                var finalOrderTypeInternalId = finalCompensation.Type != null ? finalCompensation.Type.CodelistItemInternalId : -1;
                var finalOrderTypeCompensationInternalId = finalCompensation.CompensationInternalId;

                UpdateSomeProductsWithUnaccessibleBudget(finalCompensation);

                var availableFinalCompensationCompensatedItems = GetUnPaidCompensatedItems(finalCompensation, filter).ToList();

                if (availableFinalCompensationCompensatedItems.Any())
                {
                    var definitionGroup = AddCompensationTypeGroupIfNeeded(groups, finalOrderTypeInternalId);

                    foreach (var readOnlyOrderItem in availableFinalCompensationCompensatedItems)
                    {
                        var editablePaymentReadOnlyOrderItem = new EditablePaymentReadOnlyCompensatedItem(new Ixritec.ApplicationLayer.Documents.Compensations.ReadOnlyCompensatedItem(readOnlyOrderItem), editablePaymentItemCollection, _customer, _salesTeam);

                        editablePaymentReadOnlyOrderItem.RequestBudgetValidation += HandleOnBudgetValidationRequest;
                        editablePaymentReadOnlyOrderItem.ValueChanged += HandleOnPaymentReadOnlyCompensatedItemValueChanged;
                        editablePaymentReadOnlyOrderItem.InitBaseProperties();
                        AddCompensationToTypeGroupIfNeeded(definitionGroup, finalOrderTypeCompensationInternalId, finalCompensation).AddReadOnlyCompensatedItem(editablePaymentReadOnlyOrderItem);
                    }
                }
            }

            return groups;
        }

        private void HandleOnPaymentReadOnlyCompensatedItemValueChanged(object sender, EventArgs eventArgs)
        {
            RaiseTaxSumaryChangedEvent();
        }

        /// <summary>
        /// Compensation counterpart of the booking sheet check, which also stops checking once the
        /// flag is set.
        /// </summary>
        private void UpdateSomeProductsWithUnaccessibleBudget(Ixritec.BusinessLayer.Documents.Compensations.FinalCompensation finalCompensation)
        {
            if (!_someProductsWithWrongBudgetRemoved)
            {
                if (finalCompensation.ContainsSomeUnPaidProductsWithInaccessibleBudget(ApplicationSessionContext.Instance.CurrentUser.BlUser))
                {
                    _someProductsWithWrongBudgetRemoved = true;
                }
            }
        }

        private Dictionary<int, EditablePaymentFinalOrder> AddOrderTypeGroupIfNeeded(Dictionary<int, Dictionary<int, EditablePaymentFinalOrder>> allGroups, int finalOrderTypeInternalId)
        {
            Dictionary<int, EditablePaymentFinalOrder> orderTypeGroup;

            if (allGroups.ContainsKey(finalOrderTypeInternalId))
            {
                orderTypeGroup = allGroups[finalOrderTypeInternalId];
            }
            else
            {
                orderTypeGroup = new Dictionary<int, EditablePaymentFinalOrder>();
                allGroups.Add(finalOrderTypeInternalId, orderTypeGroup);
            }

            return orderTypeGroup;
        }

        private Dictionary<int, EditablePaymentFinalCompensation> AddCompensationTypeGroupIfNeeded(Dictionary<int, Dictionary<int, EditablePaymentFinalCompensation>> allGroups, int finalCompensationTypeInternalId)
        {
            Dictionary<int, EditablePaymentFinalCompensation> orderTypeGroup;

            if (allGroups.ContainsKey(finalCompensationTypeInternalId))
            {
                orderTypeGroup = allGroups[finalCompensationTypeInternalId];
            }
            else
            {
                orderTypeGroup = new Dictionary<int, EditablePaymentFinalCompensation>();
                allGroups.Add(finalCompensationTypeInternalId, orderTypeGroup);
            }

            return orderTypeGroup;
        }

        /// <summary>
        /// Loads the order's items with the given builder, which must be a
        /// ReadOnlyOrderItemCollectionFilterBuilder, and returns the loaded collection itself.
        /// </summary>
        private IEnumerable<ReadOnlyOrderItem> GetUnPaidOrderItems(FinalOrder finalOrder, IPaymentProductCollectionFilterBuilder filter)
        {
            var readOnlyOrderItemCollection = finalOrder.OrderItems;

            readOnlyOrderItemCollection.LoadItems((ReadOnlyOrderItemCollectionFilterBuilder)filter);

            return readOnlyOrderItemCollection;
        }

        private IEnumerable<ReadOnlyCompensatedItem> GetUnPaidCompensatedItems(FinalCompensation finalCompnesation, IPaymentProductCollectionFilterBuilder filter)
        {
            var readOnlyCompensatedItemCollection = finalCompnesation.CompensatedItems;

            readOnlyCompensatedItemCollection.LoadItems((ReadOnlyCompensatedItemCollectionFilterBuilder)filter);

            return readOnlyCompensatedItemCollection;
        }

        /// <summary>
        /// An order without an internal id throws. Otherwise the wrapper is reused or created and
        /// registered under that id.
        /// </summary>
        private EditablePaymentFinalOrder AddOrderToTypeGroupIfNeeded(Dictionary<int, EditablePaymentFinalOrder> typeGroup, FinalOrder finalOrder)
        {
            EditablePaymentFinalOrder result;

            if (!finalOrder.OrderInternalId.HasValue)
            {
                throw new InvalidOperationException("Final Order internal Id can not be null!");
            }

            var orderInternalId = finalOrder.OrderInternalId.Value;

            if (typeGroup.ContainsKey(orderInternalId))
            {
                result = typeGroup[orderInternalId];
            }
            else
            {
                result = new EditablePaymentFinalOrder(new Ixritec.ApplicationLayer.Documents.Orders.FinalOrder(finalOrder));
                typeGroup.Add(orderInternalId, result);
            }

            return result;
        }

        /// <summary>
        /// Keyed by the compensation id the caller passes in, which the caller reads from the same
        /// compensation.
        /// </summary>
        private EditablePaymentFinalCompensation AddCompensationToTypeGroupIfNeeded(Dictionary<int, EditablePaymentFinalCompensation> typeGroup, int compensationInternalId, FinalCompensation finalCompensation)
        {
            EditablePaymentFinalCompensation result;

            if (typeGroup.ContainsKey(compensationInternalId))
            {
                result = typeGroup[compensationInternalId];
            }
            else
            {
                result = new EditablePaymentFinalCompensation(new Ixritec.ApplicationLayer.Documents.Compensations.FinalCompensation(finalCompensation));
                typeGroup.Add(compensationInternalId, result);
            }

            return result;
        }

        /// <summary>
        /// Same build-or-merge logic as the booking sheet version, keyed by order type. A null
        /// order type becomes a null codelist item and maps back to key -1 in the result filter,
        /// matching the -1 used when filling the dictionary.
        /// </summary>
        private List<EditablePaymentOrderTypeGroup> GenerateEditablePaymentOrderTypeGroupsFromDictionary(Dictionary<int, Dictionary<int, EditablePaymentFinalOrder>> groups)
        {
            List<EditablePaymentOrderTypeGroup> result = null;

            if (_editablePaymentOrderTypeGroups == null)
            {
                _editablePaymentOrderTypeGroups = groups.Values.Select(definition =>
                                                                      {
                                                                          var orderType = definition.First().Value.FinalOrder.BlFinalOrder.Type != null ? new CodelistItem(definition.First().Value.FinalOrder.BlFinalOrder.Type) : null;
                                                                          var finalOrders = new List<EditablePaymentFinalOrder>(definition.Values);


                                                                          var paymentOrderTypeGroup = new EditablePaymentOrderTypeGroup(orderType, finalOrders);

                                                                          paymentOrderTypeGroup.PaidItemCountChanged += HandleGroupPaidItemCountChanged;
                                                                          paymentOrderTypeGroup.ValueChanged += HandleGroupValueChanged;

                                                                          paymentOrderTypeGroup.SetActualOrders(SetActaulReadOnlyOrdersWithBudget(finalOrders));

                                                                          return paymentOrderTypeGroup;
                                                                      }).ToList();

                result = _editablePaymentOrderTypeGroups.Where(x => x.Count > 0).ToList();
            }
            else
            {
                foreach (var definition in groups.Values)
                {
                    var orderType = definition.First().Value.FinalOrder.BlFinalOrder.Type != null ? new CodelistItem(definition.First().Value.FinalOrder.BlFinalOrder.Type) : null;
                    var finalOrders = new List<EditablePaymentFinalOrder>(definition.Values);

                    if (!_editablePaymentOrderTypeGroups.Any(x => x.Equals(orderType)))
                    {
                        var paymentOrderTypeGroup = new EditablePaymentOrderTypeGroup(orderType, finalOrders);

                        paymentOrderTypeGroup.PaidItemCountChanged += HandleGroupPaidItemCountChanged;
                        paymentOrderTypeGroup.ValueChanged += HandleGroupValueChanged;

                        paymentOrderTypeGroup.SetActualOrders(SetActaulReadOnlyOrdersWithBudget(finalOrders));

                        _editablePaymentOrderTypeGroups.Add(paymentOrderTypeGroup);
                    }
                    else
                    {
                        var paymentOrderTypeGroup = _editablePaymentOrderTypeGroups.First(x => x.Equals(orderType));

                        foreach (var finalOrder in definition.Values)
                        {
                            if (!paymentOrderTypeGroup.ContainsBookingSheetOrder(finalOrder))
                            {
                                paymentOrderTypeGroup.AddBookingSheetOrder(finalOrder);
                            }
                            else
                            {
                                var editablePaymentFinalOrder = paymentOrderTypeGroup.GetFinalOrder(finalOrder);

                                foreach (var readOnlyOrderItem in finalOrder.GetAllOrderItems())
                                {
                                    if (!editablePaymentFinalOrder.ContainsItem(readOnlyOrderItem))
                                    {
                                        editablePaymentFinalOrder.AddReadOnlyOrderItem(readOnlyOrderItem);
                                    }
                                }
                            }
                        }

                        paymentOrderTypeGroup.SetActualOrders(MergeActaulReadOnlyOrdersWithBudget(paymentOrderTypeGroup.GetAllOrders(), new List<EditablePaymentFinalOrder>(definition.Values)));
                    }
                }

                result = _editablePaymentOrderTypeGroups.Where(x => groups.Keys.Contains(x.OrderType != null ? x.OrderType.CodelistItemInternalId : -1) && x.Count > 0).ToList();
            }

            return result;
        }

        /// <summary>
        /// Same build-or-merge logic for compensation types, with -1 standing for compensations
        /// without a type on both sides of the match.
        /// </summary>
        private List<EditablePaymentCompensationTypeGroup> GenerateEditablePaymentCompensationTypeGroupsFromDictionary(Dictionary<int, Dictionary<int, EditablePaymentFinalCompensation>> groups)
        {
            List<EditablePaymentCompensationTypeGroup> result = null;

            if (_editablePaymentCompensationTypeGroups == null)
            {
                _editablePaymentCompensationTypeGroups = groups.Values.Select(definition =>
                                                                              {
                                                                                  var compensationType = definition.First().Value.FinalCompensation.BlFinalCompensation.Type != null ? new CodelistItem(definition.First().Value.FinalCompensation.BlFinalCompensation.Type) : null;
                                                                                  var finalOrders = new List<EditablePaymentFinalCompensation>(definition.Values);
                                                                                  var paymentOrderTypeGroup = new EditablePaymentCompensationTypeGroup(compensationType, finalOrders);

                                                                                  paymentOrderTypeGroup.PaidItemCountChanged += HandleGroupPaidItemCountChanged;
                                                                                  paymentOrderTypeGroup.ValueChanged += HandleGroupValueChanged;

                                                                                  paymentOrderTypeGroup.SetActualCompensations(SetActaulReadOnlyCompensationsWithBudget(finalOrders));

                                                                                  return paymentOrderTypeGroup;
                                                                              }).ToList();

                result = _editablePaymentCompensationTypeGroups.Where(x => x.Count > 0).ToList();
            }
            else
            {
                foreach (var definition in groups.Values)
                {
                    var compensationType = definition.First().Value.FinalCompensation.BlFinalCompensation.Type != null ? new CodelistItem(definition.First().Value.FinalCompensation.BlFinalCompensation.Type) : null;
                    var finalCompensations = new List<EditablePaymentFinalCompensation>(definition.Values);

                    if (!_editablePaymentCompensationTypeGroups.Any(x => x.Equals(compensationType)))
                    {
                        var paymentOrderTypeGroup = new EditablePaymentCompensationTypeGroup(compensationType, finalCompensations);

                        paymentOrderTypeGroup.PaidItemCountChanged += HandleGroupPaidItemCountChanged;
                        paymentOrderTypeGroup.ValueChanged += HandleGroupValueChanged;

                        paymentOrderTypeGroup.SetActualCompensations(SetActaulReadOnlyCompensationsWithBudget(finalCompensations));

                        _editablePaymentCompensationTypeGroups.Add(paymentOrderTypeGroup);
                    }
                    else
                    {
                        var paymentOrderTypeGroup = _editablePaymentCompensationTypeGroups.First(x => x.Equals(compensationType));

                        foreach (var finalCompensation in definition.Values)
                        {
                            if (!paymentOrderTypeGroup.ContainsCompensation(finalCompensation))
                            {
                                paymentOrderTypeGroup.AddBookingSheetOrder(finalCompensation);
                            }
                            else
                            {
                                var editablePaymentFinalCompensation = paymentOrderTypeGroup.GetFinalCompensation(finalCompensation);

                                foreach (var readOnlyOrderItem in finalCompensation.GetAllCompensatedItems())
                                {
                                    if (!editablePaymentFinalCompensation.ContainsItem(readOnlyOrderItem))
                                    {
                                        editablePaymentFinalCompensation.AddReadOnlyCompensatedItem(readOnlyOrderItem);
                                    }
                                }
                            }
                        }

                        paymentOrderTypeGroup.SetActualCompensations(MergeActaulReadOnlyCompensationsWithBudget(paymentOrderTypeGroup.GetAllCompensations(), new List<EditablePaymentFinalCompensation>(definition.Values)));
                    }
                }

                result = _editablePaymentCompensationTypeGroups.Where(x => groups.Keys.Contains(x.CompensationType != null ? x.CompensationType.CodelistItemInternalId : -1) && x.Count > 0).ToList();
            }

            return result;
        }

        /// <summary>
        /// A null business-layer method gives null. Otherwise the wrapper is chosen by type, and
        /// only the check wrapper receives the blob uploader. Any other type throws.
        /// </summary>
        private static EditablePaymentMethod CreateEditablePaymentMethod(BlobUploader blobUploader, BusinessLayer.Payments.PaymentMethod paymentMethod)
        {
            EditablePaymentMethod result = null;

            if (paymentMethod != null)
            {
                switch (paymentMethod.Type)
                {
                    case BusinessLayer.Payments.PaymentMethodTypes.NonCheck:
                        result = NonCheckPaymentMethod.Create((BusinessLayer.Payments.NonCheckPaymentMethod)paymentMethod);
                        break;
                    case BusinessLayer.Payments.PaymentMethodTypes.Check:
                        result = CheckPaymentMethod.Create(blobUploader, (BusinessLayer.Payments.CheckPaymentMethod)paymentMethod);
                        break;
                    default:
                        throw new InvalidOperationException("Invalid payment method type.");
                }
            }

            return result;
        }

        /// <summary>
        /// A payment that is not cancelled and is Rejected becomes a RejectedPayment. One that is
        /// not cancelled, pending approval and paid by a non-check method becomes a
        /// WaitingForApprovalPayment. Every other case, including any cancelled payment and any
        /// pending check payment, becomes a plain HistoricalPayment.
        /// </summary>
        private HistoricalPaymentBase CreateHistoricalPayment(BusinessLayer.Payments.HistoricalPayment historicalPayment)
        {
            HistoricalPaymentBase result;

            if ((!historicalPayment.CanceledDate.HasValue) && historicalPayment.ApprovalStatus == BusinessLayer.Payments.ApprovalPaymentStatus.Rejected )
            {
                result = RejectedPayment.Create(historicalPayment, _customer);
            }
            else if ((!historicalPayment.CanceledDate.HasValue) && (historicalPayment.ApprovalStatus == BusinessLayer.Payments.ApprovalPaymentStatus.NotDetermined || historicalPayment.ApprovalStatus == BusinessLayer.Payments.ApprovalPaymentStatus.WaitingForApproval || historicalPayment.ApprovalStatus == BusinessLayer.Payments.ApprovalPaymentStatus.NotDetermined) && historicalPayment.PaymentMethod.Type == BusinessLayer.Payments.PaymentMethodTypes.NonCheck)
            {
                result = WaitingForApprovalPayment.Create(historicalPayment, _customer);
            }
            else
            {
                result = HistoricalPayment.Create(historicalPayment, _customer);
            }

            return result;
        }

        private void RaisePaymentSavedEvent(HistoricalPaymentBase historicalPayment)
        {
            if (PaymentSaved != null)
            {
                PaymentSaved(this, historicalPayment);
            }
        }

        /// <summary>
        /// Does nothing before the payment method types are loaded, since those are created with
        /// the total current at load time.
        /// </summary>
        private void UpdateAvailablePaymentMethods()
        {
            if (_paymentMethodTypes != null)
            {
                foreach (var paymentMethodType in _paymentMethodTypes)
                {
                    paymentMethodType.UpdateAfterTotalChanged(TotalValue);
                }
            }
        }

        /// <summary>
        /// Detaches the group events and every product's budget handler before disposing each
        /// group, so disposed objects no longer call back into this payment.
        /// </summary>
        private void CleanBookingSheetDefinitionsGroup()
        {
            if (_editablePaymentBookingSheetDefinitionGroups != null)
            {
                foreach (var editablePaymentBookingSheetDefinitionGroup in _editablePaymentBookingSheetDefinitionGroups)
                {
                    editablePaymentBookingSheetDefinitionGroup.PaidItemCountChanged -= HandleGroupPaidItemCountChanged;
                    editablePaymentBookingSheetDefinitionGroup.ValueChanged -= HandleGroupValueChanged;

                    UnhookRequestBudgetValidationFromBookingSheetDefinitionGroup(editablePaymentBookingSheetDefinitionGroup);

                    editablePaymentBookingSheetDefinitionGroup.InternalDispose();
                }
            }
        }

        /// <summary>
        /// Walks every product of every order the group holds, which covers products added by later
        /// merges.
        /// </summary>
        private void UnhookRequestBudgetValidationFromBookingSheetDefinitionGroup(EditablePaymentBookingSheetDefinitionGroup paymentBookingSheetDefinitionGroup)
        {
            foreach (var product in paymentBookingSheetDefinitionGroup.GetAllFinalBookingSheetOrders().SelectMany(x => x.GetAllProducts()))
            {
                product.RequestBudgetValidation -= HandleOnBudgetValidationRequest;
            }
        }

        private void CleanOrderTypeGroups()
        {
            if (_editablePaymentOrderTypeGroups != null)
            {
                foreach (var editablePaymentOrderTypeGroup in _editablePaymentOrderTypeGroups)
                {
                    editablePaymentOrderTypeGroup.PaidItemCountChanged -= HandleGroupPaidItemCountChanged;
                    editablePaymentOrderTypeGroup.ValueChanged -= HandleGroupValueChanged;

                    UnhookRequestBudgetValidationFromOrderTypeGroup(editablePaymentOrderTypeGroup);

                    editablePaymentOrderTypeGroup.InternalDispose();
                }
            }
        }

        private void UnhookRequestBudgetValidationFromOrderTypeGroup(EditablePaymentOrderTypeGroup group)
        {
            foreach (var product in group.GetAllOrders().SelectMany(x => x.GetAllOrderItems()))
            {
                product.RequestBudgetValidation -= HandleOnBudgetValidationRequest;
            }
        }

        private void CleanCompensationTypeGroups()
        {
            if (_editablePaymentCompensationTypeGroups != null)
            {
                foreach (var editablePaymentCompensationTypeGroup in _editablePaymentCompensationTypeGroups)
                {
                    editablePaymentCompensationTypeGroup.PaidItemCountChanged -= HandleGroupPaidItemCountChanged;
                    editablePaymentCompensationTypeGroup.ValueChanged -= HandleGroupValueChanged;

                    UnhookRequestBudgetValidationFromEditablePaymentCompensationTypeGroup(editablePaymentCompensationTypeGroup);

                    editablePaymentCompensationTypeGroup.InternalDispose();
                }
            }
        }

        /// <summary>
        /// Compensated items also carry the ValueChanged handler added when the compensation
        /// dictionary was filled, so both handlers are removed.
        /// </summary>
        private void UnhookRequestBudgetValidationFromEditablePaymentCompensationTypeGroup(EditablePaymentCompensationTypeGroup group)
        {
            foreach (var product in group.GetAllCompensations().SelectMany(x => x.GetAllCompensatedItems()))
            {
                product.RequestBudgetValidation -= HandleOnBudgetValidationRequest;
                product.ValueChanged -= HandleOnPaymentReadOnlyCompensatedItemValueChanged;
            }
        }

        private void CleanEditablePaymentMethod()
        {
            if (_editablePaymentMethod != null)
            {
                _editablePaymentMethod.RequestValidation -= HandleOnValidationRequest;
            }
        }

        /// <summary>
        /// The old method is detached first so that it can no longer trigger validation. The
        /// business-layer payment receives the new method's business object, or null when the
        /// method is cleared.
        /// </summary>
        private void SetEditablePaymentMethod(EditablePaymentMethod paymentMethod)
        {
            CleanEditablePaymentMethod();

            _editablePaymentMethod = paymentMethod;

            if (_editablePaymentMethod != null)
            {
                _editablePaymentMethod.RequestValidation += HandleOnValidationRequest;
            }

            _editablePayment.PaymentMethod = paymentMethod?.BlPaymentMethod;
        }

        /// <summary>
        /// The list is built once from the business-layer recipients, which are loaded at most
        /// once. Sorting happens only when asked for, so insertions at index 0 keep new recipients
        /// first until the next GetRecipientsAsync.
        /// </summary>
        private async Task InitPaymentEmailRecipientCollectionIfNeededAsync(bool sorting = false)
        {
            if (_recipients == null)
            {
                await CustomTaskScheduler.Schedule(() => {
                                                       _recipients = new List<PaymentEmailRecipient>();

                                                       var availablePaymentEmailRecipient = _editablePayment.PaymentEmailRecipients;

                                                       if (!_isPaymentEmailRecipientCollectionLoaded)
                                                       {
                                                           availablePaymentEmailRecipient.LoadItems();
                                                           _isPaymentEmailRecipientCollectionLoaded = true;
                                                       }

                                                       foreach (var paymentEmailRecipient in availablePaymentEmailRecipient)
                                                       {
                                                           _recipients.Add(new PaymentEmailRecipient(paymentEmailRecipient));
                                                       }
                                                   });
            }

            if (sorting)
            {
                SortRecipients();
            }
        }

        /// <summary>
        /// OrderBy on a bool puts false first, so editable recipients precede read-only ones and
        /// named ones precede unnamed ones.
        /// </summary>
        private void SortRecipients()
        {
            _recipients = _recipients.OrderBy(x => x.IsReadOnly).ThenBy(x => String.IsNullOrEmpty(x.Name)).ThenBy(x => x.Name).ThenBy(x => x.Email).ToList();
        }

        private void RaisePaymentEmailRecipientAddedEvent(PaymentEmailRecipient recipient)
        {
            if (PaymentEmailRecipientAdded != null)
            {
                PaymentEmailRecipientAdded(this, recipient);
            }
        }

        private void RaisePaymentEmailRecipientRemovedEvent(PaymentEmailRecipient recipient, int oldIndex)
        {
            if (PaymentEmailRecipientRemoved != null)
            {
                PaymentEmailRecipientRemoved(this, new CollectionItemRemoveEventArgs<PaymentEmailRecipient>(recipient, oldIndex));
            }
        }

        private void RaiseTaxSumaryChangedEvent()
        {
            if (TaxSumaryChanged != null)
            {
                TaxSumaryChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Moves an item between budget sets. For example, from budget 3 to 5 it leaves set 3,
        /// losing its mark and dropping the set if it is now empty, and joins set 5. Cleared from 3
        /// to none, it only leaves set 3. When the budget stays the same, nothing is removed and
        /// Contains prevents a second add.
        /// </summary>
        private void UpdateActualBudgets(int? newBudgetId, int? oldBudgetId, IEditableBudgetPaymentItem editableBudgetItem)
        {
            if (!newBudgetId.HasValue && oldBudgetId.HasValue && _budgetsItems.ContainsKey(oldBudgetId.Value))
            {
                UpdateOrRemoveBudgetInBudgetsItems(oldBudgetId.Value, editableBudgetItem);
            }

            if (newBudgetId.HasValue)
            {
                if (oldBudgetId.HasValue && newBudgetId.Value != oldBudgetId.Value && _budgetsItems.ContainsKey(oldBudgetId.Value))
                {
                    UpdateOrRemoveBudgetInBudgetsItems(oldBudgetId.Value, editableBudgetItem);
                }

                if (_budgetsItems.ContainsKey(newBudgetId.Value))
                {
                    if (!_budgetsItems[newBudgetId.Value].Contains(editableBudgetItem))
                    {
                        _budgetsItems[newBudgetId.Value].Add(editableBudgetItem);
                    }
                }
                else
                {
                    _budgetsItems.Add(newBudgetId.Value, new HashSet<IEditableBudgetPaymentItem>() {editableBudgetItem});
                }
            }
        }

        /// <summary>
        /// The item's validation mark is cleared because its old budget's result no longer applies.
        /// An emptied set is removed so that the ContainsKey checks treat the budget as untracked.
        /// </summary>
        private void UpdateOrRemoveBudgetInBudgetsItems(int oldBudgetId, IEditableBudgetPaymentItem editableBudgetItem)
        {
            editableBudgetItem.SetValidationResultType(null);
            _budgetsItems[oldBudgetId].Remove(editableBudgetItem);

            if (_budgetsItems[oldBudgetId].Count == 0)
            {
                _budgetsItems.Remove(oldBudgetId);
            }
        }

        /// <summary>
        /// Chooses the definition wrapper by definition type. Only Official and Suggested are
        /// handled, and any other type throws NotImplementedException.
        /// </summary>
        private static BookingSheetDefinition CreateBookingSheetDefinition(Customer customer, Ixritec.BusinessLayer.BookingSheets.Definition.BookingSheetDefinition bookingSheetDefinitionBl)
        {
            BookingSheetDefinition result;

            switch (bookingSheetDefinitionBl.Type)
            {
                case BookingSheetType.Official:
                    result = OfficialBookingSheetDefinition.Create((Ixritec.BusinessLayer.BookingSheets.Definition.OfficialBookingSheetDefinition)bookingSheetDefinitionBl, customer.BlCustomer);
                    break;
                case BookingSheetType.Suggested:
                    result = SuggestedBookingSheetDefinition.Create((Ixritec.BusinessLayer.BookingSheets.Definition.SuggestedBookingSheetDefinition)bookingSheetDefinitionBl, customer.BlCustomer);
                    break;
                default:
                    throw new NotImplementedException();
            }

            return result;
        }
    }
}
