/*
 * Wraps a business-layer confirmed/suggested booking sheet order for the application layer. Most
 * properties read or write straight through to the wrapped object, while codelist values, users
 * and the activity are cached as application-layer wrappers. Business-layer work such as loading,
 * validating, saving, cancelling and printing runs inside CustomTaskScheduler.Schedule, and
 * results are captured in locals before the await returns. Product group lists loaded with the
 * none, confirmed or suggested filter are kept in fields with handlers hooked, so a change in any
 * group can trigger revalidation and rebate notifications; each reload or revert unhooks the
 * previous list first. Validation results are computed lazily and cached, and SaveAsync depends on
 * them.
 */
#region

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
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.ApplicationLayer.Infrastructure.Printing;
using Ixritec.ApplicationLayer.PrintTemplates;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.BookingSheets.Order;
using Ixritec.BusinessLayer.Customers;
using Customer = Ixritec.BusinessLayer.Customers.Customer;
using CustomerContact = Ixritec.ApplicationLayer.Customers.CustomerContact;

#endregion

namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    /// <summary>
    /// Application-layer order that holds both the business-layer order and its customer, so it can
    /// save, cancel into a final order and reload the order on revert.
    /// </summary>
    public class ConfirmedSuggestedBookingSheetOrder : EditableBookingSheetOrder
    {
        #region Constructors

        /// <summary>
        /// Passes both arguments to the base class and also stores them here. The codelist, user
        /// and activity wrappers stay null until Create or FillFields sets them.
        /// </summary>
        public ConfirmedSuggestedBookingSheetOrder(BusinessLayer.BookingSheets.Order.ConfirmedSuggestedBookingSheetOrder order,
            Customer customer)
            : base(order, customer)
        {
            _confirmedSuggestedBookingSheetOrder = order;
            _customer = customer;
        }

        #endregion

        #region Public events

        /// <summary>
        /// Raised synchronously by SetValidationStatus, and only when an already computed status
        /// changes to a different value; the first computed status raises nothing.
        /// </summary>
        public event EventHandler ValidationStatusChanged;
        /// <summary>
        /// Posted to the UI context whenever a revalidation yields failures that
        /// IsValidationsCollectionChanged reports as different from the previous set.
        /// </summary>
        public event EventHandler FailedValidationCollectionChanged;
        /// <summary>
        /// Posted to the UI context when a hooked group reports a rebate change and at the end of
        /// RevertChangesAsync. InternalDispose removes all of its subscribers.
        /// </summary>
        public event EventHandler ConfirmedRebateChanged;

        #endregion

        #region Internal events

        /// <summary>
        /// Raised synchronously from CancelAsync. Its arguments carry both this order and the final
        /// order that Cancel produced.
        /// </summary>
        internal event EventHandler<BookingSheetOrderCanceledEventHandler> BookingSheetOrderCanceled;

        #endregion 

        #region Public properties

        #region ConfirmedSuggestedBookingSheetOrder public properties

        /// <summary>
        /// Set only in Create. FillFields does not rebuild it, so after a revert it keeps the
        /// wrapper built at creation.
        /// </summary>
        public CustomerActivity Activity
        {
            get { return _activity; }
        }

        public User SuggestedBy
        {
            get { return _suggestedBy; }
        }

        /// <summary>
        /// The finaliser wins over the suggester. For example, an order suggested by user A and
        /// finalised by user B reports B, and an order not yet finalised reports A.
        /// </summary>
        public override User Creator
        {
            get { return FinalizedBy ?? SuggestedBy; }
        }
      
        /// <summary>
        /// Read-only pass-through of the wrapped value. The attributes declare limits of 14 digits
        /// with at most 4 decimal places for validation.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? SuggestedRebate
        {
            get { return _confirmedSuggestedBookingSheetOrder.SuggestedRebate; }
        }

        public decimal? SuggestedValue
        {
            get { return _confirmedSuggestedBookingSheetOrder.SuggestedValue; }
        }

        /// <summary>
        /// Uses the same precedence as Creator: the finalised date if present, otherwise the
        /// suggested date, otherwise null.
        /// </summary>
        public override DateTime? CreationDate
        {
            get
            {
                return _confirmedSuggestedBookingSheetOrder.FinalizedDate ?? _confirmedSuggestedBookingSheetOrder.SuggestedDate;
            }
        }

        /// <summary>
        /// Cached wrapper that is rebuilt from the wrapped order by Create, FillFields and
        /// SaveAsync.
        /// </summary>
        public User FinalizedBy
        {
            get { return _finalizedBy; }
        }

        /// <summary>
        /// Each of the six codelist setters updates the cached wrapper and the business value
        /// together, so both stay in step. Assigning null clears both; no validation refresh is
        /// triggered.
        /// </summary>
        public CodelistItem Codelist1Value
        {
            get { return _codelist1Value; }
            set
            {
                _codelist1Value = value;
                _confirmedSuggestedBookingSheetOrder.Codelist1Value = value == null ? null : value.BlCodelistItem;
            }
        }

        public CodelistItem Codelist2Value
        {
            get { return _codelist2Value; }
            set
            {
                _codelist2Value = value;
                _confirmedSuggestedBookingSheetOrder.Codelist2Value = value == null ? null : value.BlCodelistItem;
            }
        }

        public CodelistItem Codelist3Value
        {
            get { return _codelist3Value; }
            set
            {
                _codelist3Value = value;
                _confirmedSuggestedBookingSheetOrder.Codelist3Value = value == null ? null : value.BlCodelistItem;
            }
        }

        public CodelistItem Codelist4Value
        {
            get { return _codelist4Value; }
            set
            {
                _codelist4Value = value;
                _confirmedSuggestedBookingSheetOrder.Codelist4Value = value == null ? null : value.BlCodelistItem;
            }
        }

        public CodelistItem Codelist5Value
        {
            get { return _codelist5Value; }
            set
            {
                _codelist5Value = value;
                _confirmedSuggestedBookingSheetOrder.Codelist5Value = value == null ? null : value.BlCodelistItem;
            }
        }

        public CodelistItem Codelist6Value
        {
            get { return _codelist6Value; }
            set
            {
                _codelist6Value = value;
                _confirmedSuggestedBookingSheetOrder.Codelist6Value = value == null ? null : value.BlCodelistItem;
            }
        }

        /// <summary>
        /// Constant for this subclass, independent of the wrapped order's state.
        /// </summary>
        public override BookingSheetOrderType Type
        {
            get { return BookingSheetOrderType.ConfirmedSuggested; }
        }

        /// <summary>
        /// Has no setter, so changes go through SetContactNameAsync, which also reruns validation.
        /// </summary>
        [StringLength(1024)]
        public string ContactName
        {
            get { return _confirmedSuggestedBookingSheetOrder.ContactName; }
        }

        /// <summary>
        /// Changed only through SetContactSignatureAsync, which reruns validation after assigning.
        /// </summary>
        public byte[] ContactSignature
        {
            get { return _confirmedSuggestedBookingSheetOrder.ContactSignature; }
        }

        /// <summary>
        /// Unlike the contact setters, this setter and the other plain field setters below write
        /// straight through without revalidating.
        /// </summary>
        [StringLength(25)]
        public string BookingSheetPONumber
        {
            get { return _confirmedSuggestedBookingSheetOrder.BookingSheetPONumber; }
            set { _confirmedSuggestedBookingSheetOrder.BookingSheetPONumber = value; }
        }

        [StringLength(128)]
        public string TextField
        {
            get { return _confirmedSuggestedBookingSheetOrder.TextField; }
            set { _confirmedSuggestedBookingSheetOrder.TextField = value; }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField
        {
            get { return _confirmedSuggestedBookingSheetOrder.DecimalField; }
            set { _confirmedSuggestedBookingSheetOrder.DecimalField = value; }
        }

        [StringLength(128)]
        public string TextField2
        {
            get { return _confirmedSuggestedBookingSheetOrder.TextField2; }
            set { _confirmedSuggestedBookingSheetOrder.TextField2 = value; }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField2
        {
            get { return _confirmedSuggestedBookingSheetOrder.DecimalField2; }
            set { _confirmedSuggestedBookingSheetOrder.DecimalField2 = value; }
        }

        /// <summary>
        /// Synchronous read on the calling thread; GetSomeProductsWithWrongBudgetRemovedAsync reads
        /// the same value inside the scheduler.
        /// </summary>
        public bool SomeProductsWithWrongBudgetRemoved
        {
            get { return _confirmedSuggestedBookingSheetOrder.SomeProductsWithWrongBudgetRemoved; }
        }

        public DateTime? SuggestedDate
        {
            get { return _confirmedSuggestedBookingSheetOrder.SuggestedDate; }
        }

        public DateTime? FinalizedDate
        {
            get { return _confirmedSuggestedBookingSheetOrder.FinalizedDate; }
        }

        public int? IntegerField
        {
            get { return _confirmedSuggestedBookingSheetOrder.IntegerField; }
            set { _confirmedSuggestedBookingSheetOrder.IntegerField = value; }
        }

        public int? IntegerField2
        {
            get { return _confirmedSuggestedBookingSheetOrder.IntegerField2; }
            set { _confirmedSuggestedBookingSheetOrder.IntegerField2 = value; }
        }

        public string Note
        {
            get { return _confirmedSuggestedBookingSheetOrder.Note; }
            set { _confirmedSuggestedBookingSheetOrder.Note = value; }
        }

        #endregion

        #endregion

        #region Internal properties

        /// <summary>
        /// Returns whichever business object is currently wrapped. SaveAsync and RevertChangesAsync
        /// replace it, so a reference taken earlier can point to an outdated instance.
        /// </summary>
        internal BusinessLayer.BookingSheets.Order.ConfirmedSuggestedBookingSheetOrder BlBookingSheetOrder
        {
            get { return _confirmedSuggestedBookingSheetOrder; }
        }

        /// <summary>
        /// Supplies the base class with the recipients of the currently wrapped order.
        /// </summary>
        protected override BookingSheetOrderRecipientCollection BookingSheetOrderRecipientCollection
        {
            get { return _confirmedSuggestedBookingSheetOrder.BookingSheetOrderRecipients; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// The scheduled action returns nothing, so the value is written into a captured local and
        /// read after the await.
        /// </summary>
        public async Task<bool> GetSomeProductsWithWrongBudgetRemovedAsync()
        {
            var result = false;

            await CustomTaskScheduler.Schedule(() => { result = _confirmedSuggestedBookingSheetOrder.SomeProductsWithWrongBudgetRemoved; });

            return result;
        }

        /// <summary>
        /// Assigns first and then revalidates, so failures such as a missing contact or signature
        /// are recomputed with the new value.
        /// </summary>
        public async Task SetContactNameAsync(string contactName)
        {
            _confirmedSuggestedBookingSheetOrder.ContactName = contactName;

            await RefreshValidationResultAsync();
        }

        public async Task SetContactSignatureAsync(byte[] contactSignature)
        {
            _confirmedSuggestedBookingSheetOrder.ContactSignature = contactSignature;

            await RefreshValidationResultAsync();
        }

        /// <summary>
        /// If either validation cache is still null, InitValidationsIfNeededAsync runs a full
        /// refresh, and SetValidationStatus assigns the status on every path, so Value is set by
        /// the time it is read.
        /// </summary>
        public async Task<ValidationStatus> GetValidationStatusAsync()
        {
            await InitValidationsIfNeededAsync();

            return _validationStatus.Value;
        }

        /// <summary>
        /// Returns the cached presenter instance. A later revalidation replaces the field with a
        /// new presenter, so a caller holding this one does not see newer results.
        /// </summary>
        public async Task<CollectionPresenter<BookingSheetOrderValidationResult>> GetFailedValidationsAsync()
        {
            await InitValidationsIfNeededAsync();

            return _failedValidations;
        }

        /// <summary>
        /// Loads only groups that contain confirmed products. An order holding only suggested
        /// products therefore reports empty here, although SaveAsync accepts it. The filter is
        /// built before scheduling, and the load runs inside the scheduler.
        /// </summary>
        public async Task<bool> IsEmptyAsync()
        {
            BusinessLayer.BookingSheets.Order.ConfirmedSuggestedBookingSheetOrderProductGroupCollection groups = null;
            var filter = new BusinessLayer.BookingSheets.Order.BookingSheetOrderProductGroupCollectionFilterBuilder();

            filter.FilterFilledBookingSheetProductGroupsOnly(BusinessLayer.BookingSheets.Order.FilteredBookingSheetOrderProductsOnly.Confirmed);
            await CustomTaskScheduler.Schedule(() =>
            {
                groups = _confirmedSuggestedBookingSheetOrder.ProductGroups;
                groups.LoadItems(filter);
            });

            return !groups.Any();
        }

        /// <summary>
        /// Steps run in this order: validation gate, emptiness gate, save, user refresh, saved
        /// callback, after-save work. A warnings-only status does not block saving. The emptiness
        /// check rebuilds and rehooks the cached confirmed and suggested group lists as a side
        /// effect.
        /// </summary>
        public async Task<ConfirmedSuggestedBookingSheetOrder> SaveAsync()
        {
            if (await GetValidationStatusAsync() == ValidationStatus.OneOrMoreErrorValidationsFailed)
            {
                throw new InvalidOperationException("Can not save invalid order.");
            }

            // Throws only when there are neither confirmed nor suggested groups; having either one
            // is enough to save.
            if (!(await GetConfirmedProductGroupsAsync()).Any() && !(await GetSuggestedProductGroupsAsync()).Any())
            {
                throw new InvalidOperationException("Can not save empty order");
            }

            // Save returns an object that replaces the wrapped reference, so every later call
            // works on the saved instance.
            await CustomTaskScheduler.Schedule(() => { _confirmedSuggestedBookingSheetOrder = _confirmedSuggestedBookingSheetOrder.Save(); });

            // The user wrappers are rebuilt from the saved object because saving can set who
            // suggested or finalised the order.
            _suggestedBy = _confirmedSuggestedBookingSheetOrder.SuggestedBy != null ? new User(_confirmedSuggestedBookingSheetOrder.SuggestedBy) : null;
            _finalizedBy = _confirmedSuggestedBookingSheetOrder.FinalizedBy != null ? new User(_confirmedSuggestedBookingSheetOrder.FinalizedBy) : null;

            // The saved callback is awaited before ExecuteAfterSaveAsync, so callback work
            // finishes before the base class's after-save step starts.
            await OnBookingSheetOrderSaved(this);
            await ExecuteAfterSaveAsync();

            return this;
        }

        /// <summary>
        /// Persists only the recipients, with no validation gate and no saved callback.
        /// </summary>
        public async Task SaveRecipientsOnlyAsync()
        {
            await CustomTaskScheduler.Schedule(() => { _confirmedSuggestedBookingSheetOrder.SaveRecipientsOnly(); });
        }

        /// <summary>
        /// A second call after a successful cancel throws. If Cancel itself throws, _wasCanceled
        /// stays false and no event is raised, so the call can be retried. The activity is read
        /// from the session context before scheduling.
        /// </summary>
        public async Task<FinalConfirmedSuggestedBookingSheetOrder> CancelAsync()
        {
            if (_wasCanceled)
            {
                throw new InvalidOperationException("Can not cancel allready canceled SuggestedBookingSheetOrder");
            }

            FinalConfirmedSuggestedBookingSheetOrder result = null;

            var activity = ApplicationSessionContext.Instance.CurrentCustomerActivity.CustomerActivityBl;

            await CustomTaskScheduler.Schedule(() =>
            {
                var bookingSheetOrderBl = _confirmedSuggestedBookingSheetOrder.Cancel(activity);
                result = FinalConfirmedSuggestedBookingSheetOrder.Create(bookingSheetOrderBl, _customer);
            });

            // The flag is set only after the scheduled work succeeds. From then on
            // CanAddProductToBasket returns false for incentive products created earlier.
            _wasCanceled = true;
            OnBookingSheetOrderCanceled(this, result);
            ExecuteAfterCancel();

            return result;
        }

        /// <summary>
        /// Printing is always allowed for this order type, whatever its state.
        /// </summary>
        public override Task<bool> CanPrintAsync()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// An exception thrown inside the scheduled action is stored and rethrown after the await,
        /// so it reaches the caller of this method. The export type is converted to the
        /// business-layer enum by its numeric value. A null print file from the business layer
        /// gives a null result.
        /// </summary>
        public async Task<PrintFile> PrintAsync(BookingSheetSuggestedPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
        {
            PrintFile result = null;
            BusinessLayer.Infrastructure.Printing.PrintFile printFile = null;

            Exception exception = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                try
                {
                    printFile = _confirmedSuggestedBookingSheetOrder.Print(printTemplate.BlBookingSheetSuggestedPrintTemplate, (Ixritec.BusinessLayer.Infrastructure.Printing.PrintEngineExportType)printEngineExportType);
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

            if (printFile != null)
            {
                result = new PrintFile(printFile);
            }

            return result;
        }

        /// <summary>
        /// Restricts templates to the booking-sheet-suggested kind and to the formats the session
        /// supports. Each loaded item is cast to the business-layer suggested template type before
        /// it is wrapped.
        /// </summary>
        public async Task<CollectionPresenter<BookingSheetSuggestedPrintTemplate>> GetAvailablePrintTemplatesAsync()
        {
            var printTemplates = new List<BookingSheetSuggestedPrintTemplate>();
            var filter = new BusinessLayer.PrintTemplates.PrintTemplateCollectionFilterBuilder();
            filter.FilterBookingSheetSuggestedPrintTemplates();
            filter.FilterSupportedPrintTemplateFormats(ApplicationSessionContext.Instance.SupportedPrintTemplateFormats);

            await CustomTaskScheduler.Schedule(() =>
            {
                var printTemplatesBl = new BusinessLayer.PrintTemplates.PrintTemplateCollection();
                printTemplatesBl.LoadItems(filter);

                printTemplates.AddRange(printTemplatesBl.Select(x => new BookingSheetSuggestedPrintTemplate((BusinessLayer.PrintTemplates.BookingSheetSuggestedPrintTemplate) x)));
            });

            return new CollectionPresenter<BookingSheetSuggestedPrintTemplate>(printTemplates);
        }

        /// <summary>
        /// Reloads and rehooks the available groups and then flattens their products. Products are
        /// sorted by sequence number with null treated as 0, and OrderBy keeps ties in group order.
        /// For example, sequences 3, null, 1 come out as null, 1, 3.
        /// </summary>
        public async Task<CollectionPresenter<ConfirmedSuggestedBookingSheetOrderProduct>> GetAvaliableProductsAsync()
        {
            var products = new List<ConfirmedSuggestedBookingSheetOrderProduct>();
            foreach (var group in await GetAvailableProductGroupsAsync())
            {
                products.AddRange(await group.GetProductsAsync());
            }

            var orderedProducts = products.OrderBy(x => x.BookingSheetSequenceNumber ?? 0);

            return new CollectionPresenter<ConfirmedSuggestedBookingSheetOrderProduct>(orderedProducts.ToList());
        }

        /// <summary>
        /// Same flattening and sort as above, but over the suggested-filtered groups, whose cached
        /// list is rebuilt as a side effect.
        /// </summary>
        public async Task<CollectionPresenter<ConfirmedSuggestedBookingSheetOrderProduct>> GetSuggestedProductsAsync()
        {
            var products = new List<ConfirmedSuggestedBookingSheetOrderProduct>();
            foreach (var group in await GetSuggestedProductGroupsAsync())
            {
                products.AddRange(await group.GetProductsAsync());
            }

            var orderedProducts = products.OrderBy(x => x.BookingSheetSequenceNumber ?? 0);

            return new CollectionPresenter<ConfirmedSuggestedBookingSheetOrderProduct>(orderedProducts.ToList());
        }

        /// <summary>
        /// Same flattening and sort over the confirmed-filtered groups; the cached confirmed list
        /// is rebuilt and rehooked.
        /// </summary>
        public async Task<CollectionPresenter<ConfirmedSuggestedBookingSheetOrderProduct>> GetConfirmedProductsAsync()
        {
            var products = new List<ConfirmedSuggestedBookingSheetOrderProduct>();
            foreach (var group in await GetConfirmedProductGroupsAsync())
            {
                products.AddRange(await group.GetProductsAsync());
            }

            var orderedProducts = products.OrderBy(x => x.BookingSheetSequenceNumber ?? 0);

            return new CollectionPresenter<ConfirmedSuggestedBookingSheetOrderProduct>(orderedProducts.ToList());
        }

        /// <summary>
        /// Loads every incentive product without a filter. Each one receives the
        /// CanAddProductToBasket delegate, so its permission is evaluated later, not fixed at
        /// creation.
        /// </summary>
        public async Task<CollectionPresenter<EditableIncentiveProduct>> GetAvailableIncentiveProductsAsync()
        {
            var products = new List<EditableIncentiveProduct>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var productsBl = _confirmedSuggestedBookingSheetOrder.EditableIncentiveProducts;
                productsBl.LoadItems();
                foreach (var product in productsBl)
                {
                    products.Add(EditableIncentiveProduct.Create(product, CanAddProductToBasket));
                }
            });

            return new CollectionPresenter<EditableIncentiveProduct>(products);
        }

        /// <summary>
        /// Loads only filled incentive products. The filter is configured inside the scheduled
        /// action just before the load.
        /// </summary>
        public async Task<CollectionPresenter<EditableIncentiveProduct>> GetIncentiveProductsAsync()
        {
            var products = new List<EditableIncentiveProduct>();
            var filterBuilder = new BusinessLayer.BookingSheets.Order.IncentiveProductCollectionFilterBuilder();

            await CustomTaskScheduler.Schedule(() =>
            {
                var productsBl = _confirmedSuggestedBookingSheetOrder.EditableIncentiveProducts;

                filterBuilder.FilterFilledIncentiveProductsOnly();
                productsBl.LoadItems(filterBuilder);

                foreach (var product in productsBl)
                {
                    products.Add(EditableIncentiveProduct.Create(product, CanAddProductToBasket));
                }
            });

            return new CollectionPresenter<EditableIncentiveProduct>(products);
        }

        /// <summary>
        /// Unhooks all three cached group lists and drops them, so a later revalidation pushes
        /// results to no stale group. It then clears the cancel flag and reverts the recipients.
        /// Only an order with an internal id is reloaded; an unsaved order keeps its current
        /// wrapped object. The cached validation results are not cleared here.
        /// </summary>
        public async Task RevertChangesAsync()
        {
            UnhookAvailableProductGropusEvents();
            _availableProductGroups = null;

            UnhookConfirmedProductGroupsEvents();
            _confirmedProductGroups = null;

            UnhookSuggestedProductGroupsEvents();
            _suggestedProductGroups = null;


            _wasCanceled = false;
            RevertRecipientsChanges();
            if (_confirmedSuggestedBookingSheetOrder.BookingSheetOrderInternalId.HasValue)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    // Loads the customer's orders visible to the current session user and picks
                    // this order by its internal id. The result is cast back to the
                    // confirmed/suggested business type.
                    var bookingSheetOrdersBl = _customer.GetBookingSheetOrders(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                    bookingSheetOrdersBl.LoadItems();

                    _confirmedSuggestedBookingSheetOrder = (BusinessLayer.BookingSheets.Order.ConfirmedSuggestedBookingSheetOrder)
                        bookingSheetOrdersBl.GetBookingSheetOrder(_confirmedSuggestedBookingSheetOrder.BookingSheetOrderInternalId.Value);


                    // Runs the base class's update, marks the order as not prepared for edit and
                    // rebuilds the cached wrappers, all inside the same scheduled action as the
                    // reload.
                    UpdateAfterRevertChanges(_confirmedSuggestedBookingSheetOrder);
                    _isPreparedForEdit = false;
                    FillFields();
                });
            }

            // Posted on every revert, even when no reload happened, so listeners re-read the
            // rebate.
            OnConfirmedRebateChanged();
        }

        /// <summary>
        /// Unhooks the previously cached list before building a new one. A fresh GroupsIdGenerator
        /// is created for each call, so group ids are generated within the scope of one load. The
        /// groups are created with filter type None and are hooked before being cached.
        /// </summary>
        public async Task<CollectionPresenter<ConfirmedSuggestedBookingSheetOrderProductGroup>> GetAvailableProductGroupsAsync()
        {
            UnhookAvailableProductGropusEvents();
            var groupsIdGenerator = new GroupsIdGenerator();
            var groups = new List<ConfirmedSuggestedBookingSheetOrderProductGroup>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var productGroupOrdersBl = _confirmedSuggestedBookingSheetOrder.ProductGroups;
                productGroupOrdersBl.LoadItems();

                foreach (var group in productGroupOrdersBl.Select(bookingSheetOrderProductGroup =>
                    ConfirmedSuggestedBookingSheetOrderProductGroup.Create(bookingSheetOrderProductGroup, BookingSheetDefinition,
                        groupsIdGenerator.GenerateFromGuid(bookingSheetOrderProductGroup.GroupsId),
                        SuggestedBookingSheetOrderProductGroupFilterType.None, () => false)))
                {
                    HookEvents(group);
                    groups.Add(group);
                }
            });

            // The cached field and the returned presenter are built over the same list, so
            // revalidation reaches exactly the groups handed out.
            _availableProductGroups = groups;

            return new CollectionPresenter<ConfirmedSuggestedBookingSheetOrderProductGroup>(groups);
        }

        /// <summary>
        /// Same build as the available groups but loads only groups with confirmed products and
        /// tags them with the Confirmed filter type.
        /// </summary>
        public async Task<CollectionPresenter<ConfirmedSuggestedBookingSheetOrderProductGroup>> GetConfirmedProductGroupsAsync()
        {
            UnhookConfirmedProductGroupsEvents();
            var groupsIdGenerator = new GroupsIdGenerator();
            var groups = new List<ConfirmedSuggestedBookingSheetOrderProductGroup>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var productGroupOrdersBl = _confirmedSuggestedBookingSheetOrder.ProductGroups;

                var filter = new BusinessLayer.BookingSheets.Order.BookingSheetOrderProductGroupCollectionFilterBuilder();
                filter.FilterFilledBookingSheetProductGroupsOnly(BusinessLayer.BookingSheets.Order.FilteredBookingSheetOrderProductsOnly.Confirmed);

                productGroupOrdersBl.LoadItems(filter);

                foreach (var group in productGroupOrdersBl.Select(bookingSheetOrderProductGroup =>
                    ConfirmedSuggestedBookingSheetOrderProductGroup.Create(bookingSheetOrderProductGroup, BookingSheetDefinition,
                        groupsIdGenerator.GenerateFromGuid(bookingSheetOrderProductGroup.GroupsId),
                        SuggestedBookingSheetOrderProductGroupFilterType.Confirmed, () => false)))
                {
                    HookEvents(group);
                    groups.Add(group);
                }
            });

            _confirmedProductGroups = groups;

            return new CollectionPresenter<ConfirmedSuggestedBookingSheetOrderProductGroup>(groups);
        }

        /// <summary>
        /// Same build again, limited to groups with suggested products and tagged with the
        /// Suggested filter type.
        /// </summary>
        public async Task<CollectionPresenter<ConfirmedSuggestedBookingSheetOrderProductGroup>> GetSuggestedProductGroupsAsync()
        {
            UnhookSuggestedProductGroupsEvents();
            var groupsIdGenerator = new GroupsIdGenerator();
            var groups = new List<ConfirmedSuggestedBookingSheetOrderProductGroup>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var productGroupOrdersBl = _confirmedSuggestedBookingSheetOrder.ProductGroups;

                var filter = new BusinessLayer.BookingSheets.Order.BookingSheetOrderProductGroupCollectionFilterBuilder();
                filter.FilterFilledBookingSheetProductGroupsOnly(BusinessLayer.BookingSheets.Order.FilteredBookingSheetOrderProductsOnly.Suggested);

                productGroupOrdersBl.LoadItems(filter);

                foreach (var group in productGroupOrdersBl.Select(bookingSheetOrderProductGroup =>
                    ConfirmedSuggestedBookingSheetOrderProductGroup.Create(bookingSheetOrderProductGroup, BookingSheetDefinition,
                        groupsIdGenerator.GenerateFromGuid(bookingSheetOrderProductGroup.GroupsId),
                        SuggestedBookingSheetOrderProductGroupFilterType.Suggested, () => false)))
                {
                    HookEvents(group);
                    groups.Add(group);
                }
            });

            _suggestedProductGroups = groups;

            return new CollectionPresenter<ConfirmedSuggestedBookingSheetOrderProductGroup>(groups);
        }

        /// <summary>
        /// Forwards the optional search text to the base class lookup.
        /// </summary>
        public async Task<CollectionPresenter<CustomerContact>> GetCustomerContactsAsync(string searchText = null)
        {
            return await GetCustomerContacts(searchText);
        }

        /// <summary>
        /// The attribute marks this method as one that must run under the scheduler; it reads
        /// business-layer properties directly. It is the only place that sets _activity.
        /// </summary>
        [SchedulerInvocationRequired]
        internal static ConfirmedSuggestedBookingSheetOrder Create(BusinessLayer.BookingSheets.Order.ConfirmedSuggestedBookingSheetOrder suggestedBookingSheetOrder,
            Customer customer)
        {
            var importedBookingSheetOrder = new ConfirmedSuggestedBookingSheetOrder(suggestedBookingSheetOrder, customer);
            importedBookingSheetOrder.InitBaseProperties();

            importedBookingSheetOrder._codelist1Value = suggestedBookingSheetOrder.Codelist1Value != null ? new CodelistItem(suggestedBookingSheetOrder.Codelist1Value) : null;
            importedBookingSheetOrder._codelist2Value = suggestedBookingSheetOrder.Codelist2Value != null ? new CodelistItem(suggestedBookingSheetOrder.Codelist2Value) : null;
            importedBookingSheetOrder._codelist3Value = suggestedBookingSheetOrder.Codelist3Value != null ? new CodelistItem(suggestedBookingSheetOrder.Codelist3Value) : null;
            importedBookingSheetOrder._codelist4Value = suggestedBookingSheetOrder.Codelist4Value != null ? new CodelistItem(suggestedBookingSheetOrder.Codelist4Value) : null;
            importedBookingSheetOrder._codelist5Value = suggestedBookingSheetOrder.Codelist5Value != null ? new CodelistItem(suggestedBookingSheetOrder.Codelist5Value) : null;
            importedBookingSheetOrder._codelist6Value = suggestedBookingSheetOrder.Codelist6Value != null ? new CodelistItem(suggestedBookingSheetOrder.Codelist6Value) : null;

            importedBookingSheetOrder._suggestedBy = suggestedBookingSheetOrder.SuggestedBy != null ? new User(suggestedBookingSheetOrder.SuggestedBy) : null;
            importedBookingSheetOrder._finalizedBy = suggestedBookingSheetOrder.FinalizedBy != null ? new User(suggestedBookingSheetOrder.FinalizedBy) : null;
            importedBookingSheetOrder._activity = suggestedBookingSheetOrder.Activity != null ? new CustomerActivity(suggestedBookingSheetOrder.Activity) : null;

            return importedBookingSheetOrder;
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Sums ConfirmedRebate over unpaid products in unpaid groups, counting a null rebate as 0.
        /// For example, products with 10, null and 2.5 give 12.5. It loads synchronously on the
        /// calling thread, with no scheduler call of its own.
        /// </summary>
        internal override decimal GetUnpaidConfirmedRebate()
        {
            decimal result;

            result = 0;

            var productGroupRestriction = new BusinessLayer.BookingSheets.Order.FinalBookingSheetOrderProductGroupCollectionFilterBuilder();
            productGroupRestriction.FilterUnPaidBookingSheetProductGroupsOnly();

            var productRestriction = new BusinessLayer.BookingSheets.Order.FinalBookingSheetOrderProductCollectionFilterBuilder();
            productRestriction.FilterUnPaidBookingSheetProductsOnly();

            var confirmedGroups = _confirmedSuggestedBookingSheetOrder.ProductGroups;
            confirmedGroups.LoadItems(productGroupRestriction);

            foreach (var item in confirmedGroups)
            {
                var products = item.ConfirmedSuggestedBookingSheetOrderProducts;
                products.LoadItems(productRestriction);

                result += products.Sum(x => x.ConfirmedRebate ?? 0);
            }

            return result;
        }

        /// <summary>
        /// Detaches from every cached group and clears ConfirmedRebateChanged. The other events
        /// keep their subscribers.
        /// </summary>
        internal override void InternalDispose()
        {
            UnhookAvailableProductGropusEvents();
            UnhookConfirmedProductGroupsEvents();
            UnhookSuggestedProductGroupsEvents();

            ConfirmedRebateChanged = null;
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Always throws. Because the method is async, the exception is carried by the returned
        /// task rather than thrown at the call.
        /// </summary>
        protected override async Task PrefillBookingSheetsConfirmedQtyAsync()
        {
            throw new InvalidOperationException("Confirmed Qty can be prefilled only for suggested bookingsheets");
        }

        /// <summary>
        /// The handler is copied to a local before the null check, so an unsubscribe after the
        /// check cannot null it. The invocation is posted to the UI context.
        /// </summary>
        protected virtual void OnConfirmedRebateChanged()
        {
            var handler = ConfirmedRebateChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        /// <summary>
        /// Follows the same copy-then-post pattern as the rebate notification.
        /// </summary>
        protected virtual void OnFailedValidationCollectionChanged()
        {
            var handler = FailedValidationCollectionChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        /// <summary>
        /// BookingSheetOrderSaved is a delegate field, not an event, so it is awaited here.
        /// SaveAsync passes this order as the second argument too.
        /// </summary>
        protected virtual async Task OnBookingSheetOrderSaved(BookingSheetOrder e)
        {
            if (BookingSheetOrderSaved != null)
            {
                await BookingSheetOrderSaved(this, e);
            }
        }

        /// <summary>
        /// Invoked synchronously on the calling thread, with the old and new orders packed into the
        /// event arguments.
        /// </summary>
        protected virtual void OnBookingSheetOrderCanceled(ConfirmedSuggestedBookingSheetOrder oldOrder,
            FinalConfirmedSuggestedBookingSheetOrder newOrder)
        {
            var handler = BookingSheetOrderCanceled;
            handler?.Invoke(this, new BookingSheetOrderCanceledEventHandler(oldOrder, newOrder));
        }

        /// <summary>
        /// Runs synchronously, unlike the UI-posted notifications above.
        /// </summary>
        protected virtual void OnValidationStatusChanged()
        {
            var handler = ValidationStatusChanged;
            handler?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Each hook here is undone by the three unhook methods. The group also receives this
        /// order's refresh method as its RefreshValidationResultTask.
        /// </summary>
        private void HookEvents(ConfirmedSuggestedBookingSheetOrderProductGroup group)
        {
            group.ConfirmedRebateChanged += HandleGroupConfirmedRebateChanged;
            group.ConfirmedQtyChanged += HandleGroupOnConfirmedQtyChanged;

            group.RefreshValidationNeeded += HandleGroupRefreshValidationNeeded;
            group.RefreshValidationResultTask = RefreshValidationResultAsync;
        }

        /// <summary>
        /// Forwards a quantity change to the base class's confirmed-value notification.
        /// </summary>
        private void HandleGroupOnConfirmedQtyChanged(object sender, EventArgs e)
        {
            OnConfirmedValueChanged();
        }

        /// <summary>
        /// The failed collection must be set before the status, because GetNewValidationStatus
        /// reads _failedValidations. Budget failures are then pushed to the cached groups.
        /// </summary>
        private async Task RefreshValidationResultAsync()
        {
            BusinessLayer.BookingSheets.Order.BookingSheetOrderValidation validation = null;

            await CustomTaskScheduler.Schedule(() => { validation = _confirmedSuggestedBookingSheetOrder.Validate(); });

            SetFailedValidationCollection(validation);
            SetValidationStatus();

            await RefreshValidationResultToGroupsAsync();
        }

        /// <summary>
        /// Selects OverspentBudget failures and casts each to the budget result type. The same list
        /// goes to every group in the available, suggested and confirmed lists, in that order; a
        /// list that was never loaded is skipped.
        /// </summary>
        private async Task RefreshValidationResultToGroupsAsync()
        {
            var failedBudgetValidations = _failedValidations.Where(x => x.Identification == BookingSheetOrderValidationFailure.OverspentBudget)
                .Select(x => (BookingSheetOrderValidationBudgetResult) x).ToList();

            if (_availableProductGroups != null)
            {
                foreach (var group in _availableProductGroups)
                {
                    await group.RefreshValidationResultAsync(failedBudgetValidations);
                }
            }

            if (_suggestedProductGroups != null)
            {
                foreach (var group in _suggestedProductGroups)
                {
                    await group.RefreshValidationResultAsync(failedBudgetValidations);
                }
            }

            if (_confirmedProductGroups != null)
            {
                foreach (var group in _confirmedProductGroups)
                {
                    await group.RefreshValidationResultAsync(failedBudgetValidations);
                }
            }
        }

        /// <summary>
        /// The first computation only stores the status. After that, an event is raised only on a
        /// real change. For example, null to IsValid raises nothing, while IsValid to
        /// FailedOnlyWarningValidations raises ValidationStatusChanged.
        /// </summary>
        private void SetValidationStatus()
        {
            var newValidationStatus = GetNewValidationStatus();

            if (_validationStatus != null)
            {
                if (newValidationStatus != _validationStatus)
                {
                    _validationStatus = newValidationStatus;
                    OnValidationStatusChanged();
                }
            }
            else
            {
                _validationStatus = newValidationStatus;
            }
        }

        /// <summary>
        /// The new presenter is stored in both branches; only the change notification depends on
        /// the comparison.
        /// </summary>
        private void SetFailedValidationCollection(BusinessLayer.BookingSheets.Order.BookingSheetOrderValidation validation)
        {
            var newValidation = new BookingSheetOrderValidation(validation);
            var newFailedValidations = newValidation.GetFailedValidations();

            if (IsValidationsCollectionChanged(_failedValidations, newFailedValidations))
            {
                _failedValidations = newFailedValidations;
                OnFailedValidationCollectionChanged();
            }
            else
            {
                _failedValidations = newFailedValidations;
            }
        }

        /// <summary>
        /// No failures gives IsValid, failures without any Error give FailedOnlyWarningValidations,
        /// and at least one Error gives OneOrMoreErrorValidationsFailed. For example, one warning
        /// plus one error yields the last.
        /// </summary>
        private ValidationStatus GetNewValidationStatus()
        {
            ValidationStatus result;

            if (!_failedValidations.Any())
            {
                result = ValidationStatus.IsValid;
            }
            else if (_failedValidations.All(x => x.Type != ValidationResultType.Error))
            {
                result = ValidationStatus.FailedOnlyWarningValidations;
            }
            else
            {
                result = ValidationStatus.OneOrMoreErrorValidationsFailed;
            }

            return result;
        }

        /// <summary>
        /// Compares aggregates rather than individual items: total count, warning count,
        /// contact-and-signature count, overspent count and the sum of overspent amounts. For
        /// example, one overspent failure of 50 replaced by one of 80 counts as changed, because
        /// the sums differ. A null old collection yields false, so the first computation raises no
        /// event.
        /// </summary>
        private bool IsValidationsCollectionChanged(CollectionPresenter<BookingSheetOrderValidationResult> oldCollection,
            CollectionPresenter<BookingSheetOrderValidationResult> newCollection)
        {
            var result = false;

            if (oldCollection != null)
            {
                var differentCount = newCollection.Count != oldCollection.Count;

                var differentCountOfWarnings = newCollection.Count(x => x.Type == ValidationResultType.Warning) !=
                                                oldCollection.Count(x => x.Type == ValidationResultType.Warning);

                var differentCountOfContactAndSignatureRequired = newCollection.Count(x => x.Identification == BookingSheetOrderValidationFailure.ContactAndSignatureRequired) !=
                                                                   oldCollection.Count(x => x.Identification == BookingSheetOrderValidationFailure.ContactAndSignatureRequired);

                var differentCountOfOverspentBudget = newCollection.Count(x => x.Identification == BookingSheetOrderValidationFailure.OverspentBudget) !=
                                                       oldCollection.Count(x => x.Identification == BookingSheetOrderValidationFailure.OverspentBudget);

                var differentAmountsOfOverspentBudget = newCollection.Where(x => x.Identification == BookingSheetOrderValidationFailure.OverspentBudget).Sum(x => ((BookingSheetOrderValidationBudgetResult) x).OverspentAmount) !=
                                                         oldCollection.Where(x => x.Identification == BookingSheetOrderValidationFailure.OverspentBudget).Sum(x => ((BookingSheetOrderValidationBudgetResult) x).OverspentAmount);

                result = differentCount || differentCountOfWarnings || differentCountOfContactAndSignatureRequired || differentCountOfOverspentBudget || differentAmountsOfOverspentBudget;
            }

            return result;
        }

        /// <summary>
        /// Either cache being null triggers a full refresh, which fills both.
        /// </summary>
        private async Task InitValidationsIfNeededAsync()
        {
            if (_failedValidations == null || _validationStatus == null)
            {
                await RefreshValidationResultAsync();
            }
        }

        /// <summary>
        /// Rebuilds the cancel flag, the base properties, the codelist wrappers and the user
        /// wrappers from the currently wrapped order. The activity wrapper is left untouched.
        /// </summary>
        private void FillFields()
        {
            _wasCanceled = false;

            InitBaseProperties();

            _codelist1Value = _confirmedSuggestedBookingSheetOrder.Codelist1Value != null ? new CodelistItem(_confirmedSuggestedBookingSheetOrder.Codelist1Value) : null;
            _codelist2Value = _confirmedSuggestedBookingSheetOrder.Codelist2Value != null ? new CodelistItem(_confirmedSuggestedBookingSheetOrder.Codelist2Value) : null;
            _codelist3Value = _confirmedSuggestedBookingSheetOrder.Codelist3Value != null ? new CodelistItem(_confirmedSuggestedBookingSheetOrder.Codelist3Value) : null;
            _codelist4Value = _confirmedSuggestedBookingSheetOrder.Codelist4Value != null ? new CodelistItem(_confirmedSuggestedBookingSheetOrder.Codelist4Value) : null;
            _codelist5Value = _confirmedSuggestedBookingSheetOrder.Codelist5Value != null ? new CodelistItem(_confirmedSuggestedBookingSheetOrder.Codelist5Value) : null;
            _codelist6Value = _confirmedSuggestedBookingSheetOrder.Codelist6Value != null ? new CodelistItem(_confirmedSuggestedBookingSheetOrder.Codelist6Value) : null;

            _suggestedBy = _confirmedSuggestedBookingSheetOrder.SuggestedBy != null ? new User(_confirmedSuggestedBookingSheetOrder.SuggestedBy) : null;
            _finalizedBy = _confirmedSuggestedBookingSheetOrder.FinalizedBy != null ? new User(_confirmedSuggestedBookingSheetOrder.FinalizedBy) : null;
        }

        /// <summary>
        /// This event handler is async void, so the refresh runs with nothing awaiting it.
        /// </summary>
        private async void HandleGroupRefreshValidationNeeded(object sender, EventArgs e)
        {
            await RefreshValidationResultAsync();
        }

        private void HandleGroupConfirmedRebateChanged(object sender, EventArgs e)
        {
            OnConfirmedRebateChanged();
        }

        /// <summary>
        /// Undoes every hook that HookEvents set and also lets the group unhook its own events. The
        /// list field itself is left as it is for the caller to replace or clear.
        /// </summary>
        private void UnhookAvailableProductGropusEvents()
        {
            if (_availableProductGroups != null)
            {
                foreach (var productGroup in _availableProductGroups)
                {
                    productGroup.RefreshValidationNeeded -= HandleGroupRefreshValidationNeeded;
                    productGroup.ConfirmedRebateChanged -= HandleGroupConfirmedRebateChanged;
                    productGroup.ConfirmedQtyChanged -= HandleGroupOnConfirmedQtyChanged;
                    productGroup.RefreshValidationResultTask = null;
                    productGroup.UnHookEvents();
                }
            }
        }

        /// <summary>
        /// Same unhooking for the confirmed list.
        /// </summary>
        private void UnhookConfirmedProductGroupsEvents()
        {
            if (_confirmedProductGroups != null)
            {
                foreach (var productGroup in _confirmedProductGroups)
                {
                    productGroup.RefreshValidationNeeded -= HandleGroupRefreshValidationNeeded;
                    productGroup.ConfirmedRebateChanged -= HandleGroupConfirmedRebateChanged;
                    productGroup.ConfirmedQtyChanged -= HandleGroupOnConfirmedQtyChanged;
                    productGroup.RefreshValidationResultTask = null;
                    productGroup.UnHookEvents();
                }
            }
        }

        /// <summary>
        /// Same unhooking for the suggested list.
        /// </summary>
        private void UnhookSuggestedProductGroupsEvents()
        {
            if (_suggestedProductGroups != null)
            {
                foreach (var productGroup in _suggestedProductGroups)
                {
                    productGroup.RefreshValidationNeeded -= HandleGroupRefreshValidationNeeded;
                    productGroup.ConfirmedRebateChanged -= HandleGroupConfirmedRebateChanged;
                    productGroup.ConfirmedQtyChanged -= HandleGroupOnConfirmedQtyChanged;
                    productGroup.RefreshValidationResultTask = null;
                    productGroup.UnHookEvents();
                }
            }
        }

        /// <summary>
        /// Evaluated on each call because it is passed around as a delegate. It returns false once
        /// the order is cancelled or once the base class ConfirmedRebate has a value.
        /// </summary>
        private bool CanAddProductToBasket()
        {
            return _wasCanceled == false && ConfirmedRebate == null;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Used when creating the final order on cancel and when reloading the customer's orders on
        /// revert.
        /// </summary>
        private readonly Customer _customer;
        private CustomerActivity _activity;
        /// <summary>
        /// The current business-layer order, replaced by SaveAsync and RevertChangesAsync.
        /// </summary>
        private BusinessLayer.BookingSheets.Order.ConfirmedSuggestedBookingSheetOrder _confirmedSuggestedBookingSheetOrder;

        private CodelistItem _codelist1Value;
        private CodelistItem _codelist2Value;
        private CodelistItem _codelist3Value;
        private CodelistItem _codelist4Value;
        private CodelistItem _codelist5Value;
        private CodelistItem _codelist6Value;

        /// <summary>
        /// The three cached group lists stay null until their loader runs. Only non-null lists are
        /// revalidated and unhooked.
        /// </summary>
        private List<ConfirmedSuggestedBookingSheetOrderProductGroup> _availableProductGroups;
        private List<ConfirmedSuggestedBookingSheetOrderProductGroup> _confirmedProductGroups;
        private List<ConfirmedSuggestedBookingSheetOrderProductGroup> _suggestedProductGroups;

        /// <summary>
        /// Set by CancelAsync and cleared by RevertChangesAsync and FillFields.
        /// </summary>
        private bool _wasCanceled;

        private User _suggestedBy;
        private User _finalizedBy;

        /// <summary>
        /// Both validation caches stay null until the first refresh; InitValidationsIfNeededAsync
        /// checks them.
        /// </summary>
        private CollectionPresenter<BookingSheetOrderValidationResult> _failedValidations;
        private ValidationStatus? _validationStatus;

        #endregion

        /// <summary>
        /// Awaited by OnBookingSheetOrderSaved after a successful save.
        /// </summary>
        internal Func<ConfirmedSuggestedBookingSheetOrder, BookingSheetOrder, Task> BookingSheetOrderSaved;
    }
}
