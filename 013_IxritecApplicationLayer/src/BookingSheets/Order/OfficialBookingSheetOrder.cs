/*
 * Wraps a business-layer official booking sheet order for the application layer. Simple property
 * setters write straight through to the wrapped object, while loading, validation, saving,
 * cancelling, printing and reverting run their business-layer work through
 * CustomTaskScheduler.Schedule. Validation results are cached in _failedValidations and
 * _validationStatus, filled on first request and refreshed when the contact name or signature is
 * set or when a hooked product group asks for it. Each refresh also pushes overspent-budget
 * results down to the groups built by the last available and confirmed group calls. Instances come
 * from Create, and SaveAsync and RevertChangesAsync swap in a new business object. Delivery-date
 * grouping splits each group's confirmed rebate and value across its delivery dates and puts any
 * remainder on the latest date.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.BookingSheets.Definition;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Infrastructure.Printing;
using Ixritec.ApplicationLayer.PrintTemplates;
using Ixritec.ApplicationLayer.Products;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.BookingSheets.Order;
using Ixritec.BusinessLayer.Customers;
using Ixritec.ApplicationLayer.Infrastructure;
using Customer = Ixritec.BusinessLayer.Customers.Customer;
using CustomerContact = Ixritec.ApplicationLayer.Customers.CustomerContact;

namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    /// <summary>
    /// Responsible for operations with official booking sheet order
    /// </summary>
    public class OfficialBookingSheetOrder : EditableBookingSheetOrder
    {
        /// <summary>
        /// Business-layer customer given to Create. RevertChangesAsync reloads the order through
        /// it, and CancelAsync passes it on when wrapping the cancelled result.
        /// </summary>
        private readonly Customer _customer;
        /// <summary>
        /// Not readonly because SaveAsync and RevertChangesAsync replace it with the object the
        /// business layer returns. Pass-through properties read this field on each access, so they
        /// follow the replacement.
        /// </summary>
        private BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrder _officialBookingSheetOrder;
        /// <summary>
        /// Application-layer wrappers of the business codelist items. Create and FillFields build
        /// them from the wrapped order, and the Codelist setters keep wrapper and business value in
        /// step.
        /// </summary>
        private CodelistItem _codelist1Value;
        private CodelistItem _codelist2Value;
        private CodelistItem _codelist3Value;
        private CodelistItem _codelist4Value;
        private CodelistItem _codelist5Value;
        private CodelistItem _codelist6Value;
        /// <summary>
        /// Set only in Create; FillFields after a revert leaves it unchanged.
        /// </summary>
        private CustomerActivity _activity;
        /// <summary>
        /// Holds the last list built by GetAvailableProductGroupsAsync. Its groups carry this
        /// order's handlers, so the list is kept to unhook them later and to forward validation
        /// results. It is null until first built and again after a revert.
        /// </summary>
        private IEnumerable<OfficialBookingSheetOrderProductGroup> _availableProductGroups;
        /// <summary>
        /// Same role as _availableProductGroups, for the list built by
        /// GetConfirmedProductGroupsAsync.
        /// </summary>
        private IEnumerable<OfficialBookingSheetOrderProductGroup> _confirmedProductGroups;
        /// <summary>
        /// Makes a second CancelAsync throw. RevertChangesAsync and FillFields reset it.
        /// </summary>
        private bool _wasCanceled;
        /// <summary>
        /// Rebuilt by LoadOfficialBookingSheetOrderDeliveryDateGrousIfNeeded. It stays null until
        /// GetProductGroupsGroupByDeliveryDateAsync first runs.
        /// </summary>
        private List<OfficialBookingSheetOrderDeliveryDateGroup> _officialBookingSheetOrderDeliveryDateGroups;
        /// <summary>
        /// Wrapper of the business order's FinalizedBy user, rebuilt after Save and after a reload.
        /// Creator returns it.
        /// </summary>
        private User _finalizedBy;
        /// <summary>
        /// Both validation caches stay null until the first RefreshValidationResultAsync, which
        /// InitValidationsIfNeededAsync triggers on first read. Each later refresh replaces them.
        /// </summary>
        private CollectionPresenter<BookingSheetOrderValidationResult> _failedValidations;
        private ValidationStatus? _validationStatus;

        /// <summary>
        /// Declared as a Func returning Task, not as an event, so OnBookingSheetOrderSaved can
        /// await the subscriber. SaveAsync therefore finishes that work before it runs
        /// ExecuteAfterSaveAsync.
        /// </summary>
        internal Func<OfficialBookingSheetOrder, BookingSheetOrder, Task> BookingSheetOrderSaved;

        /// <summary>
        /// Fires when <see cref="ValidationStatus"/> changes
        /// </summary>
        public event EventHandler ValidationStatusChanged;

        /// <summary>
        /// Fires when failed validation collection changes
        /// </summary>
        public event EventHandler FailedValidationCollectionChanged;

        /// <summary>
        /// Fires when confirmed rebate changes
        /// </summary>
        public event EventHandler ConfirmedRebateChanged;

        /// <summary>
        /// Fires when bookingsheet order is cancelled
        /// </summary>
        internal event EventHandler<BookingSheetOrderCanceledEventHandler> BookingSheetOrderCanceled;

        /// <summary>
        /// Private so that instances are made through Create. Create fills the codelist, user and
        /// activity wrappers, which this constructor leaves null.
        /// </summary>
        private OfficialBookingSheetOrder(BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrder officialBookingSheetOrder, Customer customer) : base(officialBookingSheetOrder, customer)
        {
            // Kept beside the base class's reference because this type needs the official-order
            // members of the business object.
            _officialBookingSheetOrder = officialBookingSheetOrder;
            _customer = customer;
        }

        /// <summary>
        /// Activity which is create of order
        /// </summary>
        public CustomerActivity Activity => _activity;

        /// <summary>
        /// Use <see cref="Creator"/> to get creator user.
        /// Current user that create this order
        /// </summary>
        public User FinalizedBy => _finalizedBy;

        /// <summary>
        /// Creator
        /// </summary>
        public override User Creator => FinalizedBy;

        /// <summary>
        /// Creation date time of final order
        /// </summary>
        public override DateTime? CreationDate => _officialBookingSheetOrder.FinalizedDate;

        #region Other fields

        /// <summary>
        /// Codelist1Value
        /// </summary>
        public CodelistItem Codelist1Value
        {
            get { return _codelist1Value; }
            // Stores the wrapper and writes its business item to the wrapped order. Setting null
            // clears both sides, because ?. yields null.
            set
            {
                _codelist1Value = value;
                _officialBookingSheetOrder.Codelist1Value = value?.BlCodelistItem;
            }
        }

        /// <summary>
        /// Codelist2Value
        /// </summary>
        public CodelistItem Codelist2Value
        {
            get { return _codelist2Value; }
            // Same two-sided write as Codelist1Value. The other codelist setters work the same
            // way.
            set
            {
                _codelist2Value = value;
                _officialBookingSheetOrder.Codelist2Value = value?.BlCodelistItem;
            }
        }

        /// <summary>
        /// Codelist3Value
        /// </summary>
        public CodelistItem Codelist3Value
        {
            get { return _codelist3Value; }
            set
            {
                _codelist3Value = value;
                _officialBookingSheetOrder.Codelist3Value = value?.BlCodelistItem;
            }
        }

        /// <summary>
        /// Codelist4Value
        /// </summary>
        public CodelistItem Codelist4Value
        {
            get { return _codelist4Value; }
            set
            {
                _codelist4Value = value;
                _officialBookingSheetOrder.Codelist4Value = value?.BlCodelistItem;
            }
        }

        /// <summary>
        /// Codelist5Value
        /// </summary>
        public CodelistItem Codelist5Value
        {
            get { return _codelist5Value; }
            set
            {
                _codelist5Value = value;
                _officialBookingSheetOrder.Codelist5Value = value?.BlCodelistItem;
            }
        }

        /// <summary>
        /// Codelist6Value
        /// </summary>
        public CodelistItem Codelist6Value
        {
            get { return _codelist6Value; }
            set
            {
                _codelist6Value = value;
                _officialBookingSheetOrder.Codelist6Value = value?.BlCodelistItem;
            }
        }

        #endregion

        #region Overrides of BookingSheetOrder

        /// <summary>
        /// Order Type
        /// </summary>
        public override BookingSheetOrderType Type => BookingSheetOrderType.Official;

        /// <summary>
        /// Name of contact person confirmed by customer
        /// </summary>
        [StringLength(1024)]
        public string ContactName => _officialBookingSheetOrder.ContactName;

        /// <summary>
        /// Signature of contact person represented by bit image
        /// </summary>
        public Byte[] ContactSignature => _officialBookingSheetOrder.ContactSignature;

        /// <summary>
        /// Can be used for example to link this order with other systems 
        /// </summary>
        [StringLength(25)]
        public string BookingSheetPONumber { get => _officialBookingSheetOrder.BookingSheetPONumber; set => _officialBookingSheetOrder.BookingSheetPONumber = value; }

        /// <summary>
        /// Other text field which can be used for example to store information about budget payment or something else
        /// </summary>
        [StringLength(128)]
        public string TextField { get => _officialBookingSheetOrder.TextField; set => _officialBookingSheetOrder.TextField = value; }

        /// <summary>
        /// Other decimal field which can be used for example to store total rebate of budget payments
        /// </summary>
        [MaxCountOfDigits(14), MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField { get => _officialBookingSheetOrder.DecimalField; set => _officialBookingSheetOrder.DecimalField = value; }

        /// <summary>
        /// Other text field which can be used for example to store information about budget payment or something else
        /// </summary>
        [StringLength(128)]
        public string TextField2 { get => _officialBookingSheetOrder.TextField2; set => _officialBookingSheetOrder.TextField2 = value; }

        /// <summary>
        /// Other decimal field which can be used for example to store total rebate of budget payments
        /// </summary>
        [MaxCountOfDigits(14), MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField2 { get => _officialBookingSheetOrder.DecimalField2; set => _officialBookingSheetOrder.DecimalField2 = value; }

        /// <summary>
        /// Indicates if some budget products were removed
        /// </summary>
        public bool SomeProductsWithWrongBudgetRemoved => _officialBookingSheetOrder.SomeProductsWithWrongBudgetRemoved;

        /// <summary>
        /// Other integer which is reserved for customers
        /// </summary>
        public int? IntegerField { get => _officialBookingSheetOrder.IntegerField; set => _officialBookingSheetOrder.IntegerField = value; }

        /// <summary>
        /// Other integer which is reserved for customers
        /// </summary>
        public int? IntegerField2 { get => _officialBookingSheetOrder.IntegerField2; set => _officialBookingSheetOrder.IntegerField2 = value; }

        /// <summary>
        /// Note field
        /// </summary>
        public string Note { get => _officialBookingSheetOrder.Note; set => _officialBookingSheetOrder.Note = value; }

        /// <summary>
        /// Returns date and time of finalization
        /// </summary>
        public DateTime? FinalizedDate => _officialBookingSheetOrder.FinalizedDate;

        #endregion

        /// <summary>
        /// Exposes the current wrapped business object to other application-layer types. After
        /// SaveAsync or RevertChangesAsync it returns the replacement.
        /// </summary>
        internal BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrder BlBookingSheetOrder => _officialBookingSheetOrder;

        /// <summary>
        /// Gives the base class the recipient collection of whichever business object is current.
        /// It is read anew on each access.
        /// </summary>
        protected override BookingSheetOrderRecipientCollection BookingSheetOrderRecipientCollection => _officialBookingSheetOrder.BookingSheetOrderRecipients;

        /// <summary>
        /// Confirmed Qty can be prefilled only for suggested bookingsheets
        /// </summary>
        /// <returns></returns>
        protected override Task PrefillBookingSheetsConfirmedQtyAsync()
        {
            // Official orders don't support prefill, so every call throws. Callers must check the
            // order type first.
            throw new InvalidOperationException("Confirmed Qty can be prefilled only for suggested bookingsheets");
        }

        /// <summary>
        /// Sets Contact Name of bookingsheet order and refreshes validation
        /// </summary>
        /// <param name="contactName"></param>
        /// <returns></returns>
        public async Task SetContactNameAsync(string contactName)
        {
            // The name is written before validating, so the refresh sees it. The returned task
            // completes only after validation and the group refresh have finished.
            _officialBookingSheetOrder.ContactName = contactName;
            await RefreshValidationResultAsync();
        }

        /// <summary>
        /// Sets Contact Signature of bookingsheet order and refreshes validation
        /// </summary>
        /// <param name="contactSignature"></param>
        /// <returns></returns>
        public async Task SetContactSignatureAsync(byte[] contactSignature)
        {
            // Same ordering as SetContactNameAsync: write the signature, then re-validate.
            _officialBookingSheetOrder.ContactSignature = contactSignature;
            await RefreshValidationResultAsync();
        }

        /// <summary>
        /// Return current validation status
        /// </summary>
        /// <returns>If draft order is invalid it returns ValidationStatus != ValidationStatus.IsValid</returns>
        public async Task<ValidationStatus> GetValidationStatusAsync()
        {
            // InitValidationsIfNeededAsync ensures the status is filled, so reading Value below
            // does not throw.
            await InitValidationsIfNeededAsync();
            return _validationStatus.Value;
        }

        /// <summary>
        /// Gets failed validations. Strict and non strict validations are together in collection
        /// </summary>
        public async Task<CollectionPresenter<BookingSheetOrderValidationResult>> GetFailedValidationsAsync()
        {
            // Returns the cached presenter. A later refresh replaces the field with a new
            // presenter, so callers should fetch again after FailedValidationCollectionChanged.
            await InitValidationsIfNeededAsync();
            return _failedValidations;
        }

        /// <summary>
        /// Indicates if some budget products were removed
        /// </summary>
        /// <returns></returns>
        public async Task<bool> GetSomeProductsWithWrongBudgetRemovedAsync()
        {
            bool result = false;
            // Reads the flag inside the scheduler, unlike the synchronous
            // SomeProductsWithWrongBudgetRemoved property. The closure writes the local that is
            // returned after the await.
            await CustomTaskScheduler.Schedule(() => result = _officialBookingSheetOrder.SomeProductsWithWrongBudgetRemoved);
            return result;
        }

        /// <summary>
        /// Indicates weather bookingsheet is empty. Bookingsheet products canot be empty so confirmed qty must be empty or equals zero.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> IsEmptyAsync()
        {
            BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrderProductGroupCollection groups = null;
            BookingSheetOrderProductGroupCollectionFilterBuilder filter = new BookingSheetOrderProductGroupCollectionFilterBuilder();
            // Only groups kept by the filled-groups filter are loaded. The order counts as empty
            // when the filter keeps none.
            filter.FilterFilledBookingSheetProductGroupsOnly(null);
            await CustomTaskScheduler.Schedule(() =>
            {
                groups = _officialBookingSheetOrder.ProductGroups;
                groups.LoadItems(filter);
            });
            // Count runs after the await, on the collection the scheduled work loaded.
            return groups.Count() == 0;
        }

        /// <summary>
        /// Validate and saves changes to EditableBookingSheetOrder object and its childs
        /// </summary>
        /// <returns></returns>
        public async Task<OfficialBookingSheetOrder> SaveAsync()
        {
            // Only error-level failures block saving. An order with
            // ValidationStatus.FailedOnlyWarningValidations is saved. Validation runs first if the
            // cache is empty.
            if (await GetValidationStatusAsync() == ValidationStatus.OneOrMoreErrorValidationsFailed)
                throw new InvalidOperationException("Can not save invalid order draft.");

            // Besides counting, this call rebuilds _confirmedProductGroups and rehooks their
            // events.
            var confirmedProductGroups = await GetConfirmedProductGroupsAsync();
            if (confirmedProductGroups.Count <= 0)
                throw new InvalidOperationException("Can not save empty order");

            await CustomTaskScheduler.Schedule(() =>
            {
                // Save returns the business object to use from now on. The field is replaced, and
                // FinalizedBy is read from the returned object so Creator reflects the save.
                _officialBookingSheetOrder = _officialBookingSheetOrder.Save();
                _finalizedBy = _officialBookingSheetOrder.FinalizedBy != null ? new User(_officialBookingSheetOrder.FinalizedBy) : null;
            });
            // The saved callback is awaited before the base after-save step. The method returns
            // this same instance, now wrapping the saved object.
            await OnBookingSheetOrderSaved(this);
            await ExecuteAfterSaveAsync();
            return this;
        }

        /// <summary>
        /// Save recipients changes at current OfficialBookingSheetOrder.
        /// </summary>
        /// <returns></returns>
        public async Task SaveRecipientsOnlyAsync()
        {
            await CustomTaskScheduler.Schedule(() => _officialBookingSheetOrder.SaveRecipientsOnly());
        }

        /// <summary>
        /// Sets BookingSheetActualState to BusinessLayer.BookingSheets.Order.BookingSheetActualState.Canceled and create <see cref="BusinessLayer.BookingSheets.Order.FinalOfficialBookingSheetOrder"/>/>
        /// </summary>
        /// <returns></returns>
        public async Task<FinalOfficialBookingSheetOrder> CancelAsync()
        {
            // Once a cancel has completed, further calls throw until RevertChangesAsync or
            // FillFields clears the flag.
            if (_wasCanceled )
                throw new InvalidOperationException("Can not cancel allready canceled SuggestedBookingSheetOrder");
            FinalOfficialBookingSheetOrder result = null;
            // Read from the session's current customer activity before scheduling. Its
            // business-layer object is passed to Cancel.
            var activity = ApplicationSessionContext.Instance.CurrentCustomerActivity.CustomerActivityBl;

            await CustomTaskScheduler.Schedule(() =>
            {
                // Cancel returns a new business order. Create wraps it as a
                // FinalOfficialBookingSheetOrder for the same customer.
                var a = this._officialBookingSheetOrder.Cancel(activity);
                result = FinalOfficialBookingSheetOrder.Create(a, _customer);
            });
            // Set only after the scheduled work has completed. The cancel event then carries both
            // the old and the new order, followed by the base after-cancel step.
            _wasCanceled = true;
            OnBookingSheetOrderCanceled(this, result);
            ExecuteAfterCancel();
            return result;
        }

        /// <summary>
        /// Runs synchronously, without the scheduler. It sums ConfirmedRebate over unpaid products
        /// inside unpaid groups, counting null as 0. For example, unpaid products with 12.5, null
        /// and 7.5 give 20.
        /// </summary>
        internal override decimal GetUnpaidConfirmedRebate()
        {
            decimal result = 0;
            FinalBookingSheetOrderProductGroupCollectionFilterBuilder filterGroup = new FinalBookingSheetOrderProductGroupCollectionFilterBuilder();
            filterGroup.FilterUnPaidBookingSheetProductGroupsOnly();

            FinalBookingSheetOrderProductCollectionFilterBuilder filter = new FinalBookingSheetOrderProductCollectionFilterBuilder();
            filter.FilterUnPaidBookingSheetProductsOnly();
            BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrderProductGroupCollection officialBookingSheetOrderDraftProductGroups = _officialBookingSheetOrder.ProductGroups;
            // Groups are loaded with the unpaid-group filter. Each group's products are then
            // loaded with the unpaid-product filter, which is reused for every group.
            officialBookingSheetOrderDraftProductGroups.LoadItems(filterGroup);
            foreach (BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrderProductGroup officialBookingSheetOrderDraftProductGroup in officialBookingSheetOrderDraftProductGroups)
            {
                BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrderProductCollection officialBookingSheetOrderDraftProductCollection = officialBookingSheetOrderDraftProductGroup.OfficialBookingSheetOrderProducts;
                officialBookingSheetOrderDraftProductCollection.LoadItems(filter);
                result += officialBookingSheetOrderDraftProductCollection.Sum(x => x.ConfirmedRebate ?? 0);
            }
            return result;
        }

        /// <summary>
        /// Prints booking sheet official order draft
        /// </summary>
        /// <param name="printTemplate"></param>
        /// <param name="printEngineExportType"></param>
        /// <returns></returns>
        public async Task<PrintFile> PrintAsync(BookingSheetOfficialPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
        {
            // Stays null when Print returns null, so callers may receive null without an
            // exception.
            PrintFile result = null;
            BusinessLayer.Infrastructure.Printing.PrintFile printFile = null;
            Exception exception = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                try
                {
                    // The explicit cast maps the application-layer export type to the business one
                    // by underlying numeric value. The two enums must therefore keep matching
                    // values.
                    printFile = this._officialBookingSheetOrder.Print(printTemplate.BlBookingSheetOfficialPrintTemplate, (Ixritec.BusinessLayer.Infrastructure.Printing.PrintEngineExportType)printEngineExportType);
                }
                catch (Exception e)
                {
                    // The failure is kept here and rethrown after the await, so the caller
                    // receives the exception that Print raised.
                    exception = e;
                }
            });
            if (exception != null)
                throw exception;
            if (printFile != null)
                result = new PrintFile(printFile);
            return result;
        }
        
        /// <summary>
        /// Indicates whether the order can be printed
        /// </summary>
        /// <returns></returns>
        public override async Task<bool> CanPrintAsync()
        {
            // The permission check is awaited first, and through || the finalized date is read
            // only when the user lacks the permission. An order with FinalizedDate set is
            // printable without draft-print permission.
            return await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToPrintDocumentDraftAsync() || _officialBookingSheetOrder.FinalizedDate != null;
        }

        /// <summary>
        /// Returns all available print templates
        /// </summary>
        /// <returns></returns>
        public async Task<CollectionPresenter<BookingSheetOfficialPrintTemplate>> GetAvailablePrintTemplatesAsync()
        {
            List<BookingSheetOfficialPrintTemplate> list = null;

            BusinessLayer.PrintTemplates.PrintTemplateCollectionFilterBuilder filter = new BusinessLayer.PrintTemplates.PrintTemplateCollectionFilterBuilder();
            // Restricts the list to official booking sheet templates in formats the current
            // session reports as supported.
            filter.FilterBookingSheetOfficialPrintTemplates();
            filter.FilterSupportedPrintTemplateFormats(ApplicationSessionContext.Instance.SupportedPrintTemplateFormats);
            await CustomTaskScheduler.Schedule(() =>
            {
                BusinessLayer.PrintTemplates.PrintTemplateCollection printTemplateCollection = new BusinessLayer.PrintTemplates.PrintTemplateCollection();
                printTemplateCollection.LoadItems(filter);
                // Each loaded template is cast to the business BookingSheetOfficialPrintTemplate.
                // This relies on the filter returning only that type; any other type would throw
                // InvalidCastException.
                list = printTemplateCollection.Select(x => new BookingSheetOfficialPrintTemplate((BusinessLayer.PrintTemplates.BookingSheetOfficialPrintTemplate)x)).ToList();
            });
            return new CollectionPresenter<BookingSheetOfficialPrintTemplate>(list);
        }

        /// <summary>
        /// Get available incentive product.
        /// </summary>
        /// <returns></returns>
        public async Task<CollectionPresenter<EditableIncentiveProduct>> GetAvailableIncentiveProductsAsync()
        {
            List<EditableIncentiveProduct> products = new List<EditableIncentiveProduct>();
            await CustomTaskScheduler.Schedule(() =>
            {
                // Loads every editable incentive product without a filter, unlike
                // GetIncentiveProductsAsync. Each one is wrapped with a delegate that always
                // returns false.
                var tempProducts = _officialBookingSheetOrder.EditableIncentiveProducts;
                tempProducts.LoadItems();
                foreach (var product in tempProducts)
                    products.Add(EditableIncentiveProduct.Create(product, () => false));
            });
            return new CollectionPresenter<EditableIncentiveProduct>(products);
        }

        /// <summary>
        /// Get incentive product.
        /// </summary>
        /// <returns></returns>
        public async Task<CollectionPresenter<EditableIncentiveProduct>> GetIncentiveProductsAsync()
        {
            List<EditableIncentiveProduct> products = new List<EditableIncentiveProduct>();
            var filterBuilder = new IncentiveProductCollectionFilterBuilder();
            await CustomTaskScheduler.Schedule(() =>
            {
                // Restricts loading to filled incentive products. The wrapping is the same as in
                // GetAvailableIncentiveProductsAsync.
                filterBuilder.FilterFilledIncentiveProductsOnly();
                var tempProducts = _officialBookingSheetOrder.EditableIncentiveProducts;
                tempProducts.LoadItems(filterBuilder);
                foreach (var product in tempProducts)
                    products.Add(EditableIncentiveProduct.Create(product, () => false));
            });
            return new CollectionPresenter<EditableIncentiveProduct>(products);
        }

        /// <summary>
        /// Get available products in each group that are available to be added into final booking sheet order
        /// </summary>
        /// <returns></returns>
        public async Task<CollectionPresenter<OfficialBookingSheetOrderProduct>> GetAvaliableProductsAsync()
        {
            List<OfficialBookingSheetOrderProduct> products = new List<OfficialBookingSheetOrderProduct>();
            // Calls GetAvailableProductGroupsAsync, which rebuilds and rehooks the available
            // groups. Products are then fetched one group at a time.
            foreach (var group in await GetAvailableProductGroupsAsync())
                products.AddRange(await group.GetProductsAsync());
            // Sorts by BookingSheetSequenceNumber with null treated as 0. For example, 3, null, 1
            // becomes null, 1, 3. OrderBy is stable, so equal numbers keep their group order.
            return new CollectionPresenter<OfficialBookingSheetOrderProduct>(products.OrderBy(x => x.BookingSheetSequenceNumber ?? 0).ToList());
        }

        /// <summary>
        /// Get available products that are confirmed to be added into final booking sheet order
        /// </summary>
        /// <returns></returns>
        public async Task<CollectionPresenter<OfficialBookingSheetOrderProduct>> GetConfirmedProductsAsync()
        {
            List<OfficialBookingSheetOrderProduct> products = new List<OfficialBookingSheetOrderProduct>();
            // Uses GetConfirmedProductGroupsAsync, so the confirmed groups are rebuilt and
            // rehooked. Sorting matches GetAvaliableProductsAsync.
            foreach (var group in await GetConfirmedProductGroupsAsync())
                products.AddRange(await group.GetProductsAsync());
            return new CollectionPresenter<OfficialBookingSheetOrderProduct>(products.OrderBy(x => x.BookingSheetSequenceNumber ?? 0).ToList());
        }

        /// <summary>
        /// It shows all available booking sheet products into final booking sheet order. For example available booking sheet 
        /// orders that are not already confirmed
        /// </summary>
        /// <returns></returns>
        public async Task<CollectionPresenter<OfficialBookingSheetOrderProductGroup>> GetAvailableProductGroupsAsync()
        {
            // Handlers on the previous list are removed first, so stale groups stop triggering
            // validation or rebate events on this order.
            UnhookAvailableProductGropusEvents();
            // A fresh generator per call turns each group's GroupsId Guid into the id passed to
            // the group wrapper.
            GroupsIdGenerator groupsIdGenerator = new GroupsIdGenerator();
            List<OfficialBookingSheetOrderProductGroup> availableGroups = new List<OfficialBookingSheetOrderProductGroup>();
            await CustomTaskScheduler.Schedule(() =>
            {
                BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrderProductGroupCollection officialBookingSheetOrderDraftProductGroups = _officialBookingSheetOrder.ProductGroups;
                // Loads every product group without a filter. The last argument to Create is false
                // here and true for the confirmed groups.
                officialBookingSheetOrderDraftProductGroups.LoadItems();
                foreach (var group in officialBookingSheetOrderDraftProductGroups.Select(bookingSheetOrderProductGroup => OfficialBookingSheetOrderProductGroup.Create(bookingSheetOrderProductGroup, BookingSheetDefinition, groupsIdGenerator.GenerateFromGuid(bookingSheetOrderProductGroup.GroupsId), false)))
                {
                    HookEvents(group);
                    availableGroups.Add(group);
                }
            });
            // Stored only after every group is hooked, so RefreshValidationResultToGroupsAsync and
            // the next unhook see the full list.
            _availableProductGroups = availableGroups;
            return new CollectionPresenter<OfficialBookingSheetOrderProductGroup>(availableGroups);
        }

        /// <summary>
        /// Product groups confirmed for official order
        /// </summary>
        /// <returns></returns>
        public async Task<CollectionPresenter<OfficialBookingSheetOrderProductGroup>> GetConfirmedProductGroupsAsync()
        {
            // Unhooks the previous confirmed list before building a new one, as
            // GetAvailableProductGroupsAsync does for its list.
            UnhookConfirmedProductGroupsEvents();
            GroupsIdGenerator groupsIdGenerator = new GroupsIdGenerator();
            List<OfficialBookingSheetOrderProductGroup> confirmedGroups = new List<OfficialBookingSheetOrderProductGroup>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var filter = new BookingSheetOrderProductGroupCollectionFilterBuilder();
                // Only filled groups are loaded, so SaveAsync treats an order whose filter keeps
                // no group as empty.
                filter.FilterFilledBookingSheetProductGroupsOnly(null);
                var officialBookingSheetOrderDraftProductGroups = _officialBookingSheetOrder.ProductGroups;
                officialBookingSheetOrderDraftProductGroups.LoadItems(filter);
                foreach (var group in officialBookingSheetOrderDraftProductGroups.Select(bookingSheetOrderProductGroup => OfficialBookingSheetOrderProductGroup.Create(bookingSheetOrderProductGroup, BookingSheetDefinition, groupsIdGenerator.GenerateFromGuid(bookingSheetOrderProductGroup.GroupsId), true)))
                {
                    HookEvents(group);
                    confirmedGroups.Add(group);
                }
            });
            // Replaces the cached confirmed list. The old groups were already unhooked at the
            // start of the call.
            _confirmedProductGroups = confirmedGroups;
            return new CollectionPresenter<OfficialBookingSheetOrderProductGroup>(confirmedGroups);
        }

        /// <summary>
        /// Returns customer contacts, optionally filtered by search text
        /// </summary>
        /// <returns></returns>
        public async Task<CollectionPresenter<CustomerContact>> GetCustomerContactsAsync(string searchText = null)
        {
            // Delegates to the base implementation. A null searchText passes through unchanged.
            return await base.GetCustomerContacts(searchText);
        }

        /// <summary>
        /// Group
        /// </summary>
        /// <returns></returns>
        public async Task<CollectionPresenter<OfficialBookingSheetOrderDeliveryDateGroup>> GetProductGroupsGroupByDeliveryDateAsync()
        {
            // The grouping is rebuilt through the scheduler on every call, replacing
            // _officialBookingSheetOrderDeliveryDateGroups.
            await CustomTaskScheduler.Schedule(LoadOfficialBookingSheetOrderDeliveryDateGrousIfNeeded);

            // OrderBy on HasValue puts false before true, so the group with no date comes first
            // and dated groups follow in ascending order. For example, days 10, none, 5 give none,
            // 5, 10.
            return new CollectionPresenter<OfficialBookingSheetOrderDeliveryDateGroup>(_officialBookingSheetOrderDeliveryDateGroups.OrderBy(x => x.DeliveryDate.HasValue).ThenBy(x => x.DeliveryDate), _officialBookingSheetOrderDeliveryDateGroups.Count);
        }

        /// <summary>
        /// Revert all changes that were done with booking sheets at final order and reload them from server
        /// </summary>
        /// <returns></returns>
        public async Task RevertChangesAsync()
        {
            // The cached groups are unhooked and dropped, the cancel flag is cleared and recipient
            // edits are reverted before any reload, so no old group stays wired to this order.
            UnhookAvailableProductGropusEvents();
            _availableProductGroups = null;
            UnhookConfirmedProductGroupsEvents();
            _confirmedProductGroups = null;
            _wasCanceled = false;
            RevertRecipientsChanges();

            // Only an order with an internal id can be found again. One without an id keeps its
            // current business object and only loses the local caches.
            if (this._officialBookingSheetOrder.BookingSheetOrderInternalId != null)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    // Loads the customer's booking sheet orders for the current user and picks
                    // this order by internal id. The cast expects the result to be an official
                    // order.
                    var bookingSheetOrders = this._customer.GetBookingSheetOrders(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                    bookingSheetOrders.LoadItems();
                    this._officialBookingSheetOrder = (BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrder)bookingSheetOrders.GetBookingSheetOrder(this._officialBookingSheetOrder.BookingSheetOrderInternalId.Value);
                    // After the swap, the base class is updated from the reloaded object and its
                    // edit preparation is reset. FillFields then rebuilds the codelist and user
                    // wrappers.
                    UpdateAfterRevertChanges(this._officialBookingSheetOrder);
                    this._isPreparedForEdit = false;
                    this.FillFields();
                });

            }

            // Raised whether or not a reload happened, because the cached groups and their rebates
            // were discarded either way.
            OnConfirmedRebateChanged();
        }
        
        /// <summary>
        /// Creates and fill instance of OfficialBookingSheetOrder
        /// </summary>
        /// <param name="officialBookingSheetOrderDraft"></param>
        /// <param name="customer"></param>
        /// <returns></returns>
        [SchedulerInvocationRequired]
        internal static OfficialBookingSheetOrder Create(BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrder officialBookingSheetOrderDraft, Customer customer)
        {
            // Marked SchedulerInvocationRequired because it reads the business object directly.
            // Each null business value leaves its wrapper null.
            OfficialBookingSheetOrder instance = new OfficialBookingSheetOrder(officialBookingSheetOrderDraft, customer);
            instance.InitBaseProperties();
            instance._codelist1Value = officialBookingSheetOrderDraft.Codelist1Value != null ? new CodelistItem(officialBookingSheetOrderDraft.Codelist1Value) : null;
            instance._codelist2Value = officialBookingSheetOrderDraft.Codelist2Value != null ? new CodelistItem(officialBookingSheetOrderDraft.Codelist2Value) : null;
            instance._codelist3Value = officialBookingSheetOrderDraft.Codelist3Value != null ? new CodelistItem(officialBookingSheetOrderDraft.Codelist3Value) : null;
            instance._codelist4Value = officialBookingSheetOrderDraft.Codelist4Value != null ? new CodelistItem(officialBookingSheetOrderDraft.Codelist4Value) : null;
            instance._codelist5Value = officialBookingSheetOrderDraft.Codelist5Value != null ? new CodelistItem(officialBookingSheetOrderDraft.Codelist5Value) : null;
            instance._codelist6Value = officialBookingSheetOrderDraft.Codelist6Value != null ? new CodelistItem(officialBookingSheetOrderDraft.Codelist6Value) : null;
            instance._finalizedBy = officialBookingSheetOrderDraft.FinalizedBy != null ? new User(officialBookingSheetOrderDraft.FinalizedBy) : null;
            // The activity is set only here; FillFields does not touch it.
            instance._activity = officialBookingSheetOrderDraft.Activity != null ? new CustomerActivity(officialBookingSheetOrderDraft.Activity) : null;
            return instance;
        }

        internal override void InternalDispose()
        {
            // Detaches both group lists and drops ConfirmedRebateChanged subscribers. The other
            // events keep their subscribers.
            UnhookAvailableProductGropusEvents();
            UnhookConfirmedProductGroupsEvents();
            ConfirmedRebateChanged = null;
        }

        /// <summary>
        /// Wraps a nullable date so it can be a dictionary key. Dictionary rejects a null key, so a
        /// bare DateTime? without a value could not be used. Default struct equality compares the
        /// field, so deliveries with the same date, or with none, share one entry.
        /// </summary>
        struct DateTimeWithNull
        {
            internal DateTimeWithNull(DateTime? dateTime)
                : this()
            {
                DateTime = dateTime;
            }

            /// <summary>
            /// Set only by the constructor; the private setter keeps the key unchanged after it is
            /// stored.
            /// </summary>
            internal DateTime? DateTime { get; private set; }
        }

        /// <summary>
        /// Call when <see cref="ConfirmedRebateChanged"/> changes
        /// </summary>
        protected virtual void OnConfirmedRebateChanged()
        {
            // Copied to a local before the null check, so the posted lambda uses the handler seen
            // at check time. The call is posted through PostInUiContext rather than made directly.
            EventHandler handler = ConfirmedRebateChanged;
            if (handler != null)
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, System.EventArgs.Empty));
        }

        protected virtual async Task OnBookingSheetOrderSaved(BookingSheetOrder e)
        {
            // Awaited when set. With no subscriber, saving continues straight away.
            if (this.BookingSheetOrderSaved != null)
                await this.BookingSheetOrderSaved(this, e);
        }

        protected virtual void OnBookingSheetOrderCanceled(OfficialBookingSheetOrder oldOrder, FinalOfficialBookingSheetOrder newOrder)
        {
            // The event arguments carry the original order and the FinalOfficialBookingSheetOrder
            // that replaced it.
            this.BookingSheetOrderCanceled?.Invoke(this, new BookingSheetOrderCanceledEventHandler(oldOrder, newOrder));
        }

        #region PrivateMethods
        /// <summary>
        /// Every subscription made here must be undone in both unhook methods, or a group that has
        /// been dropped keeps calling into this order.
        /// </summary>
        private void HookEvents(OfficialBookingSheetOrderProductGroup group)
        {
            group.RefreshValidationNeeded += HandleGroupRefreshValidationNeeded;
            group.ConfirmedRebateChanged += HandleGroupConfirmedRebateChanged;
            group.ConfirmedQtyChanged += HandleGroupOnConfirmedQtyChanged;
            // Gives the group a way to trigger this order's full validation refresh directly. The
            // unhook methods set it back to null.
            group.RefreshValidationResultTask = RefreshValidationResultAsync;
        }

        private void HandleGroupOnConfirmedQtyChanged(object sender, EventArgs e)
        {
            // Turns a group's confirmed-quantity change into this order's confirmed-value
            // notification.
            OnConfirmedValueChanged();
        }

        private void FillFields()
        {
            // Resets the cancel flag and base state after a reload, then rebuilds the codelist and
            // finalized-by wrappers from the current business object.
            this._wasCanceled = false;
            InitBaseProperties();
            this._codelist1Value = this._officialBookingSheetOrder.Codelist1Value != null ? new CodelistItem(this._officialBookingSheetOrder.Codelist1Value) : null;
            this._codelist2Value = this._officialBookingSheetOrder.Codelist2Value != null ? new CodelistItem(this._officialBookingSheetOrder.Codelist2Value) : null;
            this._codelist3Value = this._officialBookingSheetOrder.Codelist3Value != null ? new CodelistItem(this._officialBookingSheetOrder.Codelist3Value) : null;
            this._codelist4Value = this._officialBookingSheetOrder.Codelist4Value != null ? new CodelistItem(this._officialBookingSheetOrder.Codelist4Value) : null;
            this._codelist5Value = this._officialBookingSheetOrder.Codelist5Value != null ? new CodelistItem(this._officialBookingSheetOrder.Codelist5Value) : null;
            this._codelist6Value = this._officialBookingSheetOrder.Codelist6Value != null ? new CodelistItem(this._officialBookingSheetOrder.Codelist6Value) : null;
            this._finalizedBy = this._officialBookingSheetOrder.FinalizedBy != null ? new User(this._officialBookingSheetOrder.FinalizedBy) : null;
        }
        
        private async Task InitValidationsIfNeededAsync()
        {
            // If either cache is missing, a full refresh runs, which fills both.
            if (_failedValidations == null || _validationStatus == null)
                await RefreshValidationResultAsync();
        }

        private async Task RefreshValidationResultAsync()
        {
            BusinessLayer.BookingSheets.Order.BookingSheetOrderValidation validation = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                // Only Validate runs inside the scheduler. Wrapping, status computation and group
                // updates run after the await.
                validation = _officialBookingSheetOrder.Validate();
            });

            // The order matters: SetValidationStatus reads _failedValidations, and the group
            // refresh reads the new collection, so the collection is set first.
            SetFailedValidationCollection(validation);
            SetValidationStatus();
            await RefreshValidationResultToGroupsAsync();
        }

        private async Task RefreshValidationResultToGroupsAsync()
        {
            // OverspentBudget results are cast to BookingSheetOrderValidationBudgetResult. The
            // filtered list is built once and given to every group in both cached lists.
            IList<BookingSheetOrderValidationBudgetResult> failedBudgetValidations = _failedValidations.Where(x => x.Identification == BookingSheetOrderValidationFailure.OverspentBudget).Select(x => (BookingSheetOrderValidationBudgetResult)x).ToList();
            // A list that is null, because it was never built or was dropped by a revert, is
            // skipped. Groups are refreshed one after another.
            if (_availableProductGroups != null)
                foreach (OfficialBookingSheetOrderProductGroup bookingSheetOrderProductGroup in _availableProductGroups)
                {
                    await bookingSheetOrderProductGroup.RefreshValidationResultAsync(failedBudgetValidations);
                }

            if (_confirmedProductGroups != null)
                foreach (OfficialBookingSheetOrderProductGroup bookingSheetOrderProductGroup in _confirmedProductGroups)
                {
                    await bookingSheetOrderProductGroup.RefreshValidationResultAsync(failedBudgetValidations);
                }
        }

        private void SetFailedValidationCollection(BusinessLayer.BookingSheets.Order.BookingSheetOrderValidation validation)
        {
            BookingSheetOrderValidation bookingSheetOrderValidation = new BookingSheetOrderValidation(validation);
            var newValidationCollection = bookingSheetOrderValidation.GetFailedValidations();

            // The field is replaced either way. The event fires only when
            // IsValidationsCollectionChanged reports a difference.
            if (IsValidationsCollectionChanged(_failedValidations, newValidationCollection))
            {
                _failedValidations = newValidationCollection;
                RaiseFailedValidationCollectionChanged();
            }
            else
                _failedValidations = newValidationCollection;
        }

        private bool IsValidationsCollectionChanged(CollectionPresenter<BookingSheetOrderValidationResult> oldCollection, CollectionPresenter<BookingSheetOrderValidationResult> newCollection)
        {
            bool result = false;
            // When no previous collection exists, as on the first refresh, the result stays false,
            // so first population raises no event.
            if (_failedValidations != null)
            {
                // Compares totals, warnings, ContactAndSignatureRequired entries, OverspentBudget
                // entries and the sum of overspent amounts. Two budget overruns of 10 and 5
                // replaced by 12 and 3 keep both count and sum (15), so this returns false.
                result =
                    (newCollection.Count != oldCollection.Count)
                 || (newCollection.Count(x => x.Type == ValidationResultType.Warning) != oldCollection.Count(x => x.Type == ValidationResultType.Warning))
                 || (newCollection.Count(x => x.Identification == BookingSheetOrderValidationFailure.ContactAndSignatureRequired) != oldCollection.Count(x => x.Identification == BookingSheetOrderValidationFailure.ContactAndSignatureRequired))
                 || (newCollection.Count(x => x.Identification == BookingSheetOrderValidationFailure.OverspentBudget) != oldCollection.Count(x => x.Identification == BookingSheetOrderValidationFailure.OverspentBudget))
                 || (newCollection.Where(x => x.Identification == BookingSheetOrderValidationFailure.OverspentBudget).Sum(x => ((BookingSheetOrderValidationBudgetResult)x).OverspentAmount) != oldCollection.Where(x => x.Identification == BookingSheetOrderValidationFailure.OverspentBudget).Sum(x => ((BookingSheetOrderValidationBudgetResult)x).OverspentAmount));
            }
            return result;
        }

        private void SetValidationStatus()
        {
            ValidationStatus newValidationStatus;
            // No failures gives IsValid; only non-error results give FailedOnlyWarningValidations;
            // any Error result gives OneOrMoreErrorValidationsFailed. For example, [Warning,
            // Error] yields the error status.
            if (_failedValidations.Any() == false)
                newValidationStatus = ValidationStatus.IsValid;
            else if (_failedValidations.All(x => x.Type != ValidationResultType.Error))
                newValidationStatus = ValidationStatus.FailedOnlyWarningValidations;
            else
                newValidationStatus = ValidationStatus.OneOrMoreErrorValidationsFailed;

            // The first status is stored without an event. Later, ValidationStatusChanged fires
            // only when the status differs from the stored one.
            if (_validationStatus != null)
            {
                if (newValidationStatus != _validationStatus)
                {
                    _validationStatus = newValidationStatus;
                    RaiseValidationStatusChanged();
                }
                else
                    _validationStatus = newValidationStatus;
            }
            else
                _validationStatus = newValidationStatus;
        }
        
        private void RaiseFailedValidationCollectionChanged()
        {
            // Posted through PostInUiContext, whereas RaiseValidationStatusChanged invokes its
            // handlers directly in the caller's context.
            if (this.FailedValidationCollectionChanged != null)
                ApplicationSessionContext.Instance.PostInUiContext(() => this.FailedValidationCollectionChanged(this, System.EventArgs.Empty));
        }

        private void RaiseValidationStatusChanged()
        {
            if (ValidationStatusChanged != null)
                ValidationStatusChanged(this, System.EventArgs.Empty);
        }

        private void UnhookAvailableProductGropusEvents()
        {
            // Removes exactly the handlers HookEvents added, clears the validation delegate and
            // lets each group detach its own handlers.
            if (_availableProductGroups != null)
                foreach (OfficialBookingSheetOrderProductGroup group in _availableProductGroups)
                {
                    group.RefreshValidationNeeded -= HandleGroupRefreshValidationNeeded;
                    group.ConfirmedRebateChanged -= HandleGroupConfirmedRebateChanged;
                    group.ConfirmedQtyChanged -= HandleGroupOnConfirmedQtyChanged;
                    group.RefreshValidationResultTask = null;
                    group.UnHookEvents();
                }
        }

        private void UnhookConfirmedProductGroupsEvents()
        {
            // Mirror of UnhookAvailableProductGropusEvents for the confirmed list.
            if (_confirmedProductGroups != null)
                foreach (OfficialBookingSheetOrderProductGroup group in _confirmedProductGroups)
                {
                    group.RefreshValidationNeeded -= HandleGroupRefreshValidationNeeded;
                    group.ConfirmedRebateChanged -= HandleGroupConfirmedRebateChanged;
                    group.ConfirmedQtyChanged -= HandleGroupOnConfirmedQtyChanged;
                    group.RefreshValidationResultTask = null;
                    group.UnHookEvents();
                }
        }

        /// <summary>
        /// An event handler, so it is async void and the group raising the event cannot await the
        /// refresh.
        /// </summary>
        private async void HandleGroupRefreshValidationNeeded(object sender, EventArgs e)
        {
            await RefreshValidationResultAsync();
        }

        private void HandleGroupConfirmedRebateChanged(object sender, System.EventArgs eventArgs)
        {
            // A group's rebate change is re-raised as this order's ConfirmedRebateChanged.
            this.OnConfirmedRebateChanged();
        }

        /// <summary>
        /// Builds a map from delivery date to product group id to delivery-date group. Each filled
        /// group's products are walked; every delivery with Quantity above zero adds a product
        /// entry that takes its share of the group's confirmed rebate and value. Whatever rebate
        /// and value are left after all deliveries are added to the group entry with the latest
        /// date.
        /// </summary>
        private Dictionary<DateTimeWithNull, Dictionary<int, OfficialBookingSheetOrderDeliveryDateProductGroup>> FillDictionaryForOfficialBookingSheetOrderDeliveryDateProductGroups(BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrderProductGroupCollection productGroups)
        {
            Dictionary<DateTimeWithNull, Dictionary<int, OfficialBookingSheetOrderDeliveryDateProductGroup>> deliveryDateGroups = new Dictionary<DateTimeWithNull, Dictionary<int, OfficialBookingSheetOrderDeliveryDateProductGroup>>();
            HashSet<int> productGroupIds = new HashSet<int>();
            GroupsIdGenerator groupsIdGenerator = new GroupsIdGenerator();

            // The collection passed in is loaded with the filled-groups filter before iteration,
            // so unfilled groups never appear.
            LoadProductGroups(productGroups);

            foreach (BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrderProductGroup officialBookingSheetOrderDraftProductGroup in productGroups)
            {
                decimal officialBookingSheetOrderDraftProductGroupConfirmedValue = officialBookingSheetOrderDraftProductGroup.ConfirmedValue ?? 0;
                decimal officialBookingSheetOrderDraftProductGroupConfirmedRebate = officialBookingSheetOrderDraftProductGroup.ConfirmedRebate ?? 0;
                // Starts at the full confirmed rebate; each delivery's share is subtracted,
                // leaving the undistributed rest.
                decimal stillToPay = officialBookingSheetOrderDraftProductGroupConfirmedRebate;
                int productGroupInternalId = officialBookingSheetOrderDraftProductGroup.ProductGroupInternalId;

                IEnumerable<BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrderProduct> officialBookingSheetOrderDraftProducts = GetLoadedBookingSheetOrderProductCollection(officialBookingSheetOrderDraftProductGroup).ToArray();
                decimal groupQtyTotal = 0;
                // The total quantity in the group's unit is computed only when there is a rebate
                // to split. Otherwise 0 is passed to AddProduct.
                if (officialBookingSheetOrderDraftProductGroupConfirmedRebate > 0)
                    groupQtyTotal = GetTotalConfirmedQty(officialBookingSheetOrderDraftProducts, officialBookingSheetOrderDraftProductGroup.Unit);

                DateTime? maxConfirmedDate = null;
                OfficialBookingSheetOrderDeliveryDateProductGroup officialBookingSheetOrderDeliveryDateProductGroupWithMaxDate = null;

                foreach (BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrderProduct officialBookingSheetOrderDraftProduct in officialBookingSheetOrderDraftProducts)
                {
                    // A delivery whose Quantity is null is skipped too, because the lifted
                    // comparison null > 0 is false.
                    foreach (BusinessLayer.BookingSheets.Order.BookingSheetDeliveryDate bookingSheetDeliveryDate in GetLoadedBookingSheetDeliveryDateCollection(officialBookingSheetOrderDraftProduct).ToArray().Where(x => x.Quantity > 0))
                    {
                        Dictionary<int, OfficialBookingSheetOrderDeliveryDateProductGroup> officialBookingSheetOrderDeliveryDateGroup = AddOfficialBookingSheetOrderDeliveryDateGroupIfNeeded(deliveryDateGroups, bookingSheetDeliveryDate);
                        OfficialBookingSheetOrderDeliveryDateProductGroup officialBookingSheetOrderDeliveryDateProductGroup = AddOfficialBookingSheetOrderDeliveryDateProductGroupIfNeeded(officialBookingSheetOrderDeliveryDateGroup, productGroupInternalId, officialBookingSheetOrderDraftProductGroup, productGroupIds, groupsIdGenerator);
                        // The delivery quantity, with null taken as 0, and the group's unit become
                        // the entry's quantity and unit.
                        OfficialBookingSheetOrderDeliveryDateProduct officialBookingSheetOrderDeliveryDateProduct = OfficialBookingSheetOrderDeliveryDateProduct.Create(officialBookingSheetOrderDraftProduct, BookingSheetDefinition, bookingSheetDeliveryDate.Quantity ?? 0, officialBookingSheetOrderDraftProductGroup.Unit);
                        // AddProduct reports the rebate and value it assigned to this delivery
                        // through the out parameters, which drive the subtractions below.
                        officialBookingSheetOrderDeliveryDateProductGroup.AddProduct(officialBookingSheetOrderDeliveryDateProduct, officialBookingSheetOrderDraftProductGroupConfirmedRebate, groupQtyTotal, out var rebate, out var value);

                        stillToPay -= rebate;
                        officialBookingSheetOrderDraftProductGroupConfirmedValue -= value;

                        // With <=, a later delivery on an equal date takes over. A null date never
                        // compares as latest; it is chosen only while nothing has been chosen yet,
                        // so any dated delivery seen later replaces it.
                        if ((maxConfirmedDate == null || maxConfirmedDate <= bookingSheetDeliveryDate.Date))
                        {
                            maxConfirmedDate = bookingSheetDeliveryDate.Date;
                            officialBookingSheetOrderDeliveryDateProductGroupWithMaxDate = officialBookingSheetOrderDeliveryDateProductGroup;
                        }
                    }
                }
               
                if (officialBookingSheetOrderDeliveryDateProductGroupWithMaxDate != null)
                {
                    // The leftover goes to the latest-date entry. For example, if the shares of a
                    // rebate of 100 add up to 99.99, that entry gets the remaining 0.01.
                    officialBookingSheetOrderDeliveryDateProductGroupWithMaxDate.UpdateConfirmedRebateByDelta(stillToPay);
                    officialBookingSheetOrderDeliveryDateProductGroupWithMaxDate.UpdateConfirmedValueByDelta(officialBookingSheetOrderDraftProductGroupConfirmedValue);
                }
            }
            return deliveryDateGroups;
        }

        /// <summary>
        /// Sums ConfirmedQty over the products, converted into the group's unit. Products with null
        /// ConfirmedQty contribute nothing.
        /// </summary>
        private decimal GetTotalConfirmedQty(IEnumerable<BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrderProduct> officialBookingSheetOrderDraftProducts, string groupUnit)
        {
            decimal totalQty = 0;
            foreach (BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrderProduct officialBookingSheetOrderDraftProduct in officialBookingSheetOrderDraftProducts)
            {
                if (officialBookingSheetOrderDraftProduct.ConfirmedQty != null)
                {
                    ProductPackage groupPackage = null;
                    BusinessLayer.Products.ProductPackageCollection packages = officialBookingSheetOrderDraftProduct.Product.GetAllPackages();
                    packages.LoadItems();
                    // The group unit is matched by package name among all of the product's
                    // packages. If none matches, the quantity is used unconverted.
                    var bsGroupPackage = packages.FirstOrDefault(x => x.Name == groupUnit);
                    if (bsGroupPackage != null)
                        groupPackage = new ProductPackage(bsGroupPackage);
                    decimal qty= officialBookingSheetOrderDraftProduct.ConfirmedQty.Value;
                    // Conversion happens only when the product has a unit, a matching group
                    // package exists and the two are different packages.
                    if (officialBookingSheetOrderDraftProduct.Unit != null && groupPackage != null  && officialBookingSheetOrderDraftProduct.Unit.ProductPackageInternalId != groupPackage.BlProductPackage.ProductPackageInternalId)
                    {
                        // Converts through the package quantities. For example, 3 confirmed in a
                        // package of 12 into a group package of 6 gives 3*12/6 = 6.
                        qty = (officialBookingSheetOrderDraftProduct.ConfirmedQty.Value * officialBookingSheetOrderDraftProduct.Unit.Qty) / groupPackage.Qty;
                    }
                    totalQty += qty;
                }
            }
            return totalQty;
        }

        private void LoadProductGroups(BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrderProductGroupCollection productGroups)
        {
            BookingSheetOrderProductGroupCollectionFilterBuilder filterGroup = new BookingSheetOrderProductGroupCollectionFilterBuilder();
            // Same filled-groups filter as IsEmptyAsync and GetConfirmedProductGroupsAsync, so the
            // delivery view covers those same groups.
            filterGroup.FilterFilledBookingSheetProductGroupsOnly(null);
            productGroups.LoadItems(filterGroup);
        }

        private IEnumerable<BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrderProduct> GetLoadedBookingSheetOrderProductCollection(BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrderProductGroup officialBookingSheetOrderProductGroup)
        {
            BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrderProductCollection officialBookingSheetOrderDraftProducts = officialBookingSheetOrderProductGroup.OfficialBookingSheetOrderProducts;
            BookingSheetOrderProductCollectionFilterBuilder filter = new BookingSheetOrderProductCollectionFilterBuilder();
            // Loads only filled products of the group. The ToArray in the caller fixes this set
            // before the loop.
            filter.FilterFilledBookingSheetOrderProductsOnly(null);
            officialBookingSheetOrderDraftProducts.LoadItems(filter);
            return officialBookingSheetOrderDraftProducts;
        }

        private static IEnumerable<BusinessLayer.BookingSheets.Order.BookingSheetDeliveryDate> GetLoadedBookingSheetDeliveryDateCollection(BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrderProduct officialBookingSheetOrderDraftProduct)
        {
            BusinessLayer.BookingSheets.Order.BookingSheetDeliveryDateCollection bookingSheetDeliveryDates = officialBookingSheetOrderDraftProduct.DeliveryDates;
            // Delivery dates are loaded without a filter; the caller keeps only positive
            // quantities.
            bookingSheetDeliveryDates.LoadItems();
            return bookingSheetDeliveryDates;
        }

        private void LoadOfficialBookingSheetOrderDeliveryDateGrousIfNeeded()
        {
            // Builds the grouping afresh each time from the current business object's groups.
            BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrderProductGroupCollection productGroups = _officialBookingSheetOrder.ProductGroups;
            Dictionary<DateTimeWithNull, Dictionary<int, OfficialBookingSheetOrderDeliveryDateProductGroup>> deliveryDateGroups = FillDictionaryForOfficialBookingSheetOrderDeliveryDateProductGroups(productGroups);
            GenerateOfficialBookingSheetOrderDeliveryDateGrousFromDictionary(deliveryDateGroups);
        }

        private void GenerateOfficialBookingSheetOrderDeliveryDateGrousFromDictionary(Dictionary<DateTimeWithNull, Dictionary<int, OfficialBookingSheetOrderDeliveryDateProductGroup>> deliveryDateGroups)
        {
            // Always starts with a new list, so groups from an earlier call don't remain.
            _officialBookingSheetOrderDeliveryDateGroups = new List<OfficialBookingSheetOrderDeliveryDateGroup>();

            foreach (KeyValuePair<DateTimeWithNull, Dictionary<int, OfficialBookingSheetOrderDeliveryDateProductGroup>> item in deliveryDateGroups)
            {
                // Dictionary enumeration order doesn't matter here, because
                // GetProductGroupsGroupByDeliveryDateAsync sorts the groups by date afterwards.
                _officialBookingSheetOrderDeliveryDateGroups.Add(new OfficialBookingSheetOrderDeliveryDateGroup(item.Key.DateTime, new CollectionPresenter<OfficialBookingSheetOrderDeliveryDateProductGroup>(item.Value.Values, item.Value.Count)));
            }
        }

        private OfficialBookingSheetOrderDeliveryDateProductGroup AddOfficialBookingSheetOrderDeliveryDateProductGroupIfNeeded(Dictionary<int, OfficialBookingSheetOrderDeliveryDateProductGroup> deliveryDateGroup, int productGroupInternalId, BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrderProductGroup officialBookingSheetOrderDraftProductGroup, HashSet<int> productGroupIds, GroupsIdGenerator groupsIdGenerator)
        {
            OfficialBookingSheetOrderDeliveryDateProductGroup officialBookingSheetOrderDeliveryDateProductGroup;
            // Within one date, entries are keyed by ProductGroupInternalId, so a group's several
            // products on the same date share one entry.
            if (deliveryDateGroup.ContainsKey(productGroupInternalId))
                officialBookingSheetOrderDeliveryDateProductGroup = deliveryDateGroup[productGroupInternalId];
            else
            {
                BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrderProductCollection bookingSheetOrderDraftProductsCollections = officialBookingSheetOrderDraftProductGroup.OfficialBookingSheetOrderProducts;
                bookingSheetOrderDraftProductsCollections.LoadItems();
                // The counter is shown when the group's unfiltered product collection holds
                // exactly one product.
                bool displayProductCounter = bookingSheetOrderDraftProductsCollections.Count() == 1;
                officialBookingSheetOrderDeliveryDateProductGroup = new OfficialBookingSheetOrderDeliveryDateProductGroup(officialBookingSheetOrderDraftProductGroup, groupsIdGenerator.GenerateFromGuid(officialBookingSheetOrderDraftProductGroup.GroupsId), displayProductCounter);
                deliveryDateGroup.Add(productGroupInternalId, officialBookingSheetOrderDeliveryDateProductGroup);
            }
            productGroupIds.Add(productGroupInternalId);
            return officialBookingSheetOrderDeliveryDateProductGroup;
        }

        private static Dictionary<int, OfficialBookingSheetOrderDeliveryDateProductGroup> AddOfficialBookingSheetOrderDeliveryDateGroupIfNeeded(Dictionary<DateTimeWithNull, Dictionary<int, OfficialBookingSheetOrderDeliveryDateProductGroup>> deliveryDateGroups, BusinessLayer.BookingSheets.Order.BookingSheetDeliveryDate bookingSheetDeliveryDate)
        {
            Dictionary<int, OfficialBookingSheetOrderDeliveryDateProductGroup> officialBookingSheetOrderDeliveryDateGroup;
            // A new key is built for each delivery. Because struct equality compares the date,
            // deliveries on the same date still find the existing entry.
            DateTimeWithNull dateTimeWithNull = new DateTimeWithNull(bookingSheetDeliveryDate.Date);
            if (deliveryDateGroups.ContainsKey(dateTimeWithNull))
                officialBookingSheetOrderDeliveryDateGroup = deliveryDateGroups[dateTimeWithNull];
            else
            {
                officialBookingSheetOrderDeliveryDateGroup = new Dictionary<int, OfficialBookingSheetOrderDeliveryDateProductGroup>();
                deliveryDateGroups.Add(dateTimeWithNull, officialBookingSheetOrderDeliveryDateGroup);
            }
            return officialBookingSheetOrderDeliveryDateGroup;
        }
        #endregion
    }
}
