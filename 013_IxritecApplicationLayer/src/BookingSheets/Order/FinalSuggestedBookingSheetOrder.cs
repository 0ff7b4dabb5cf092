/*
 * Wraps a business-layer final suggested booking sheet order for the application layer, forwarding
 * its editable fields and running every business-layer call inside CustomTaskScheduler.Schedule.
 * Product groups are loaded on demand in three views: all groups, groups with confirmed
 * quantities, and groups with suggested quantities. Each load unhooks the previous groups of that
 * view, hooks the new ones and keeps them, so that later validation results can be pushed back to
 * them. Validation runs lazily on the first status or failed-list request, and again whenever
 * contact data changes or a hooked group asks for it. SaveAsync and CancelAsync each turn the
 * order into a new confirmed object, and flags make each of them a one-time step until
 * RevertChangesAsync reloads the order and clears those flags.
 */
namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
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

    using BlActivities = Ixritec.BusinessLayer.Activities;
    using BlBookingSheetsOrder = Ixritec.BusinessLayer.BookingSheets.Order;
    using BlCodelist = Ixritec.BusinessLayer.Codelists;
    using BlCustomers = Ixritec.BusinessLayer.Customers;
    using BlPrinting = Ixritec.BusinessLayer.Infrastructure.Printing;
    using BlPrintTemplates = Ixritec.BusinessLayer.PrintTemplates;
    using BlUsers = Ixritec.BusinessLayer.Users;

    /// <summary>
    /// Instances come only from the static Create, because the constructor is private; Create also
    /// builds the wrapper objects for codelist values, users and activity that the constructor
    /// leaves unset.
    /// </summary>
    public class FinalSuggestedBookingSheetOrder : EditableBookingSheetOrder
    {
        /// <summary>
        /// Business-layer customer received in Create. It is handed to the confirmed orders built
        /// by SaveAsync and CancelAsync, and RevertChangesAsync uses it to reload this order by its
        /// internal id.
        /// </summary>
        private readonly BlCustomers.Customer _customer;
        /// <summary>
        /// Wrapper copies of the six business-layer codelist values. Create and FillFields fill
        /// them, and each setter below writes the same value back into the business order so that
        /// both sides stay in step.
        /// </summary>
        private CodelistItem _codelist1Value;
        private CodelistItem _codelist2Value;
        private CodelistItem _codelist3Value;
        private CodelistItem _codelist4Value;
        private CodelistItem _codelist5Value;
        private CodelistItem _codelist6Value;
        /// <summary>
        /// Not readonly, because RevertChangesAsync replaces it with a freshly loaded instance;
        /// every forwarding property reads whichever instance is current at that moment.
        /// </summary>
        private BlBookingSheetsOrder.FinalSuggestedBookingSheetOrder _finalSuggestedBookingSheetOrder;
        /// <summary>
        /// Groups from the last GetAvailableProductGroupsAsync call, still hooked to this order's
        /// handlers. RefreshValidationResultToGroupsAsync pushes budget results to them. They are
        /// unhooked before being replaced, on revert and on dispose. The field is null until the
        /// first load.
        /// </summary>
        private IEnumerable<ConfirmedSuggestedBookingSheetOrderProductGroup> _availableProductGroups;
        /// <summary>
        /// Groups from the last GetConfirmedProductGroupsAsync call. SaveAsync also refreshes this
        /// field, because it loads the confirmed groups to check that the order is not empty.
        /// </summary>
        private IEnumerable<ConfirmedSuggestedBookingSheetOrderProductGroup> _confirmedProductGroups;
        /// <summary>
        /// Groups from the last GetSuggestedProductGroupsAsync call; the historical loaders do not
        /// touch this field.
        /// </summary>
        private IEnumerable<ConfirmedSuggestedBookingSheetOrderProductGroup> _suggestedProductGroups;
        /// <summary>
        /// Product internal ids of incentive products that are already filled, built once by
        /// InitFilledProductIdsInDraftIfNeeded. RevertChangesAsync sets it back to null so the next
        /// incentive load rebuilds it.
        /// </summary>
        private HashSet<int> _filledProductIdsInDraft;
        /// <summary>
        /// Set after a successful cancel or save, these two flags make a second cancel or save
        /// throw. CanAddProductToBasket also reads the cancel flag. RevertChangesAsync and
        /// FillFields clear both flags.
        /// </summary>
        private bool _wasCanceled;
        private bool _wasSaved;
        /// <summary>
        /// The failed list and the status start as null. InitValidationsIfNeededAsync treats either
        /// null as the signal to run validation before answering.
        /// </summary>
        private CollectionPresenter<BookingSheetOrderValidationResult> _failedValidations;
        private ValidationStatus? _validationStatus;

        /// <summary>
        /// Awaited by OnBookingSheetOrderSaved with this order and the newly created confirmed
        /// order before SaveAsync continues. Because it is a Func returning a Task, if several
        /// handlers are combined into it, only the task of the last handler is awaited.
        /// </summary>
        internal Func<FinalSuggestedBookingSheetOrder, BookingSheetOrder, Task> BookingSheetOrderSaved;

        /// <summary>
        /// Only stores references; Create finishes the setup by calling InitBaseProperties and
        /// filling the wrapper fields.
        /// </summary>
        private FinalSuggestedBookingSheetOrder(
            BlBookingSheetsOrder.FinalSuggestedBookingSheetOrder finalSuggestedBookingSheetOrder,
            BusinessLayer.Customers.Customer customer)
            : base(finalSuggestedBookingSheetOrder, customer)
        {
            _finalSuggestedBookingSheetOrder = finalSuggestedBookingSheetOrder;

            _customer = customer;
        }

        /// <summary>
        /// Raised synchronously on the caller's thread, and only when an earlier status existed and
        /// the newly computed one differs from it; the first computation raises nothing.
        /// </summary>
        public event EventHandler ValidationStatusChanged;

        /// <summary>
        /// Posted to the UI context by OnFailedValidationCollectionChanged whenever
        /// IsValidationsCollectionChanged reports a difference between the old and new failed
        /// lists.
        /// </summary>
        public event EventHandler FailedValidationCollectionChanged;

        /// <summary>
        /// Posted to the UI context when a hooked group reports a rebate change and at the end of
        /// RevertChangesAsync. InternalDispose clears all its subscribers.
        /// </summary>
        public event EventHandler ConfirmedRebateChanged;

        /// <summary>
        /// Raised synchronously by CancelAsync after the cancel succeeds, carrying both the old
        /// order and the new confirmed order.
        /// </summary>
        internal event EventHandler<BookingSheetOrderCanceledEventHandler> BookingSheetOrderCanceled;

        /// <summary>
        /// Read-only forward; the digit and decimal-place attributes describe the allowed shape of
        /// the value, and this type never writes it.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? SuggestedRebate => _finalSuggestedBookingSheetOrder.SuggestedRebate;
        
        public decimal? SuggestedValue => _finalSuggestedBookingSheetOrder.SuggestedValue;

        public User SuggestedBy { get; private set; }
        /// <summary>
        /// Overrides the base creator so that it reports the user who made the suggestion.
        /// </summary>
        public override User Creator => SuggestedBy;
        public User FinalizedBy { get; private set; }

        public CustomerActivity Activity { get; private set; }

        /// <summary>
        /// The setter stores the wrapper and writes its business item, or null, into the business
        /// order, so a later Save or Validate sees the new choice.
        /// </summary>
        public CodelistItem Codelist1Value
        {
            get
            {
                return _codelist1Value;
            }
            set
            {
                _codelist1Value = value;
                _finalSuggestedBookingSheetOrder.Codelist1Value = value == null ? null : value.BlCodelistItem;
            }
        }

        /// <summary>
        /// Same pattern as Codelist1Value, applied to the second codelist slot.
        /// </summary>
        public CodelistItem Codelist2Value
        {
            get
            {
                return _codelist2Value;
            }
            set
            {
                _codelist2Value = value;
                _finalSuggestedBookingSheetOrder.Codelist2Value = value == null ? null : value.BlCodelistItem;
            }
        }

        /// <summary>
        /// Same pattern as Codelist1Value, applied to the third codelist slot.
        /// </summary>
        public CodelistItem Codelist3Value
        {
            get
            {
                return _codelist3Value;
            }
            set
            {
                _codelist3Value = value;
                _finalSuggestedBookingSheetOrder.Codelist3Value = value == null ? null : value.BlCodelistItem;
            }
        }

        /// <summary>
        /// Same pattern as Codelist1Value, applied to the fourth codelist slot.
        /// </summary>
        public CodelistItem Codelist4Value
        {
            get
            {
                return _codelist4Value;
            }
            set
            {
                _codelist4Value = value;
                _finalSuggestedBookingSheetOrder.Codelist4Value = value == null ? null : value.BlCodelistItem;
            }
        }

        /// <summary>
        /// Same pattern as Codelist1Value, applied to the fifth codelist slot.
        /// </summary>
        public CodelistItem Codelist5Value
        {
            get
            {
                return _codelist5Value;
            }
            set
            {
                _codelist5Value = value;
                _finalSuggestedBookingSheetOrder.Codelist5Value = value == null ? null : value.BlCodelistItem;
            }
        }

        /// <summary>
        /// Same pattern as Codelist1Value, applied to the sixth codelist slot.
        /// </summary>
        public CodelistItem Codelist6Value
        {
            get
            {
                return _codelist6Value;
            }
            set
            {
                _codelist6Value = value;
                _finalSuggestedBookingSheetOrder.Codelist6Value = value == null ? null : value.BlCodelistItem;
            }
        }

        /// <summary>
        /// Read-only here; SetContactNameAsync is the only writer in this type, and it re-runs
        /// validation after the change.
        /// </summary>
        [StringLength(1024)]
        public string ContactName => _finalSuggestedBookingSheetOrder.ContactName;

        /// <summary>
        /// Read-only here; SetContactSignatureAsync is the only writer in this type, and it re-runs
        /// validation after the change.
        /// </summary>
        public byte[] ContactSignature => _finalSuggestedBookingSheetOrder.ContactSignature;

        /// <summary>
        /// Forwards straight to the business order without revalidating; the length attribute caps
        /// the value at 25 characters.
        /// </summary>
        [StringLength(25)]
        public string BookingSheetPONumber
        {
            get => _finalSuggestedBookingSheetOrder.BookingSheetPONumber;
            set => _finalSuggestedBookingSheetOrder.BookingSheetPONumber = value;
        }

        [StringLength(128)]
        public string TextField
        {
            get => _finalSuggestedBookingSheetOrder.TextField;
            set => _finalSuggestedBookingSheetOrder.TextField = value;
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField
        {
            get => _finalSuggestedBookingSheetOrder.DecimalField;
            set => _finalSuggestedBookingSheetOrder.DecimalField = value;
        }

        [StringLength(128)]
        public string TextField2
        {
            get => _finalSuggestedBookingSheetOrder.TextField2;
            set => _finalSuggestedBookingSheetOrder.TextField2 = value;
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField2
        {
            get => _finalSuggestedBookingSheetOrder.DecimalField2;
            set => _finalSuggestedBookingSheetOrder.DecimalField2 = value;
        }

        /// <summary>
        /// Fixes the order type reported to shared booking sheet code as FinalSuggested.
        /// </summary>
        public override BookingSheetOrderType Type => BookingSheetOrderType.FinalSuggested;

        /// <summary>
        /// The creation date reported to the base class is the date of the suggestion.
        /// </summary>
        public override DateTime? CreationDate => _finalSuggestedBookingSheetOrder.SuggestedDate;

        public DateTime? SuggestedDate => _finalSuggestedBookingSheetOrder.SuggestedDate;

        public DateTime? FinalizedDate => _finalSuggestedBookingSheetOrder.FinalizedDate;

        /// <summary>
        /// Reads the flag directly on the caller's thread;
        /// GetSomeProductsWithWrongBudgetRemovedAsync reads the same flag inside the scheduler
        /// instead.
        /// </summary>
        public bool SomeProductsWithWrongBudgetRemoved => _finalSuggestedBookingSheetOrder.SomeProductsWithWrongBudgetRemoved;

        public int? IntegerField
        {
            get
            {
                return _finalSuggestedBookingSheetOrder.IntegerField;
            }
            set
            {
                _finalSuggestedBookingSheetOrder.IntegerField = value;
            }
        }

        public int? IntegerField2
        {
            get
            {
                return _finalSuggestedBookingSheetOrder.IntegerField2;
            }
            set
            {
                _finalSuggestedBookingSheetOrder.IntegerField2 = value;
            }
        }

        public string Note
        {
            get
            {
                return _finalSuggestedBookingSheetOrder.Note;
            }
            set
            {
                _finalSuggestedBookingSheetOrder.Note = value;
            }
        }

        /// <summary>
        /// Gives the base class the business order's recipient collection; RevertRecipientsChanges
        /// and SaveRecipientsOnly act on that data.
        /// </summary>
        protected override BlBookingSheetsOrder.BookingSheetOrderRecipientCollection BookingSheetOrderRecipientCollection => _finalSuggestedBookingSheetOrder.BookingSheetOrderRecipients;

        /// <summary>
        /// Copies the suggested quantity into the confirmed quantity only where nothing is
        /// confirmed yet and the suggestion is positive. For example, confirmed 0 and suggested 5
        /// becomes 5; confirmed 2 and suggested 5 stays 2; confirmed 0 and suggested 0 is skipped.
        /// Going through GetAvaliableProductsAsync reloads and rehooks all available groups as a
        /// side effect.
        /// </summary>
        protected override async Task PrefillBookingSheetsConfirmedQtyAsync()
        {
            foreach (ConfirmedSuggestedBookingSheetOrderProduct orderProduct in await GetAvaliableProductsAsync())
            {
                if (orderProduct.ConfirmedQty == 0 && orderProduct.SuggestedQty > 0)
                {
                    await orderProduct.SetConfirmedQtyAsync(orderProduct.SuggestedQty);
                }
            }
        }

        public async Task<bool> GetSomeProductsWithWrongBudgetRemovedAsync()
        {
            bool result = false;
            // The value is captured in the closure and returned only after the scheduled work
            // completes.
            await CustomTaskScheduler.Schedule(() =>
            {
                result = _finalSuggestedBookingSheetOrder.SomeProductsWithWrongBudgetRemoved;
            });

            return result;
        }

        /// <summary>
        /// The name is written first, and validation then runs so that the status and the failed
        /// list reflect the new contact data.
        /// </summary>
        public async Task SetContactNameAsync(string contactName)
        {
            _finalSuggestedBookingSheetOrder.ContactName = contactName;
            await RefreshValidationResultAsync();
        }

        /// <summary>
        /// Same order as SetContactNameAsync: the signature is stored first and validation runs
        /// afterwards.
        /// </summary>
        public async Task SetContactSignatureAsync(byte[] contactSignature)
        {
            _finalSuggestedBookingSheetOrder.ContactSignature = contactSignature;
            await RefreshValidationResultAsync();
        }

        /// <summary>
        /// After InitValidationsIfNeededAsync returns, RefreshValidationResultAsync has set a
        /// status, so reading .Value does not meet a null.
        /// </summary>
        public async Task<ValidationStatus> GetValidationStatusAsync()
        {
            await InitValidationsIfNeededAsync();
            return _validationStatus.Value;
        }

        /// <summary>
        /// Returns the cached presenter instance; a later refresh replaces the field rather than
        /// changing this instance.
        /// </summary>
        public async Task<CollectionPresenter<BookingSheetOrderValidationResult>> GetFailedValidationsAsync()
        {
            await InitValidationsIfNeededAsync();
            return _failedValidations;
        }

        /// <summary>
        /// Loads the order's product groups with a filter that keeps only groups holding confirmed
        /// products; the order counts as empty when no such group is returned. Unlike the group
        /// getters, it creates no wrappers and hooks nothing.
        /// </summary>
        public async Task<bool> IsEmptyAsync()
        {
            BlBookingSheetsOrder.ConfirmedSuggestedBookingSheetOrderProductGroupCollection groups = null;
            BlBookingSheetsOrder.BookingSheetOrderProductGroupCollectionFilterBuilder filter = new BlBookingSheetsOrder.BookingSheetOrderProductGroupCollectionFilterBuilder();

            filter.FilterFilledBookingSheetProductGroupsOnly(BlBookingSheetsOrder.FilteredBookingSheetOrderProductsOnly.Confirmed);

            await CustomTaskScheduler.Schedule(() =>
            {
                groups = _finalSuggestedBookingSheetOrder.ProductGroups;
                groups.LoadItems(filter);
            });

            return groups.Count() == 0;
        }

        /// <summary>
        /// Refuses to run on an order that is already canceled or saved. The current customer
        /// activity is read from the session before scheduling, and the business Cancel then
        /// produces a final confirmed order. Only after that does it set the flag, raise
        /// BookingSheetOrderCanceled and run ExecuteAfterCancel, in that order.
        /// </summary>
        public async Task<FinalConfirmedSuggestedBookingSheetOrder> CancelAsync()
        {
            if (_wasCanceled)
            {
                throw new InvalidOperationException("Can not cancel allready canceled SuggestedBookingSheetOrder");
            }

            if (_wasSaved)
            {
                throw new InvalidOperationException("Can not cancel allready saved SuggestedBookingSheetOrder");
            }

            FinalConfirmedSuggestedBookingSheetOrder result = null;
            BlActivities.CustomerActivity activity = ApplicationSessionContext.Instance.CurrentCustomerActivity.CustomerActivityBl;

            await CustomTaskScheduler.Schedule(() =>
            {
                BlBookingSheetsOrder.FinalConfirmedSuggestedBookingSheetOrder finalConfirmedBookingSheetOrder =
                    _finalSuggestedBookingSheetOrder.Cancel(activity);
        
                result = FinalConfirmedSuggestedBookingSheetOrder.Create(finalConfirmedBookingSheetOrder, _customer);
            });

            _wasCanceled = true;
            OnBookingSheetOrderCanceled(this, result);
            ExecuteAfterCancel();

            return result;
        }

        /// <summary>
        /// The checks run in this order: already canceled, already saved, no group with confirmed
        /// products, and at least one failed error validation. An order with warnings only is still
        /// saved. The emptiness check reloads and rehooks the confirmed groups. After the business
        /// Save, the flags are updated, the saved handler is awaited and then ExecuteAfterSaveAsync
        /// runs.
        /// </summary>
        public async Task<ConfirmedSuggestedBookingSheetOrder> SaveAsync()
        {
            if (_wasCanceled)
            {
                throw new InvalidOperationException("Can not save allready canceled FinalSuggestedBookingSheetOrder");
            }

            if (_wasSaved)
            {
                throw new InvalidOperationException("Can not save allready saved FinalSuggestedBookingSheetOrder");
            }

            if ((await GetConfirmedProductGroupsAsync()).Count <= 0)
            {
                throw new InvalidOperationException("Can not save empty order");
            }

            if (await GetValidationStatusAsync() == ValidationStatus.OneOrMoreErrorValidationsFailed)
            {
                throw new InvalidOperationException("Can not save invalid order.");
            }

            ConfirmedSuggestedBookingSheetOrder result = null;

            await CustomTaskScheduler.Schedule(() =>
            { 
                BlBookingSheetsOrder.ConfirmedSuggestedBookingSheetOrder confirmedSuggestedSheetOrder = _finalSuggestedBookingSheetOrder.Save();
                result = ConfirmedSuggestedBookingSheetOrder.Create(confirmedSuggestedSheetOrder, _customer);
            });

            _wasSaved = true;
            // Clears the base class's prepared-for-edit state, because the order has now been
            // turned into a confirmed one.
            _isPreparedForEdit = false;
            await OnBookingSheetOrderSaved(result);
            await ExecuteAfterSaveAsync();

            return result;
        }

        /// <summary>
        /// Persists only the recipients. It does not check the canceled or saved flags, and it does
        /// not run validation.
        /// </summary>
        public async Task SaveRecipientsOnlyAsync()
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                _finalSuggestedBookingSheetOrder.SaveRecipientsOnly();
            });
        }

        /// <summary>
        /// Depends only on the current session user's permission to print document drafts, not on
        /// the state of this order.
        /// </summary>
        public override Task<bool> CanPrintAsync()
        {
            User currentUser = ApplicationSessionContext.Instance.CurrentUser;
            return currentUser.Permissions.HasPermissionToPrintDocumentDraftAsync();
        }

        /// <summary>
        /// An exception thrown by the business Print is caught inside the scheduled action and
        /// thrown again here, after the await, so it reaches the caller of PrintAsync. A null print
        /// file gives a null result. The export type is cast by its numeric value, so both enums
        /// must keep matching values.
        /// </summary>
        public async Task<PrintFile> PrintAsync(BookingSheetSuggestedPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
        {
            PrintFile result = null;
            BlPrinting.PrintFile printFile = null;
            Exception exception = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                try
                {
                    printFile = _finalSuggestedBookingSheetOrder.Print(printTemplate.BlBookingSheetSuggestedPrintTemplate, (Ixritec.BusinessLayer.Infrastructure.Printing.PrintEngineExportType)printEngineExportType);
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

        public async Task<CollectionPresenter<BookingSheetSuggestedPrintTemplate>> GetAvailablePrintTemplatesAsync()
        {
            List<BookingSheetSuggestedPrintTemplate> bookingSheetSuggestedPrintTemplates = null;
            // Keeps only booking sheet suggested templates whose format is among the session's
            // supported print template formats.
            BlPrintTemplates.PrintTemplateCollectionFilterBuilder filter = new BlPrintTemplates.PrintTemplateCollectionFilterBuilder();

            filter.FilterBookingSheetSuggestedPrintTemplates();
            filter.FilterSupportedPrintTemplateFormats(ApplicationSessionContext.Instance.SupportedPrintTemplateFormats);
            await CustomTaskScheduler.Schedule(() =>
            {
                BlPrintTemplates.PrintTemplateCollection printTemplateCollection = new BlPrintTemplates.PrintTemplateCollection();
                printTemplateCollection.LoadItems(filter);
                // Each loaded template is cast to the business suggested-template type; an item of
                // any other type would throw an InvalidCastException here.
                bookingSheetSuggestedPrintTemplates = printTemplateCollection.Select(x => new BookingSheetSuggestedPrintTemplate((BlPrintTemplates.BookingSheetSuggestedPrintTemplate)x)).ToList();
            });

            return new CollectionPresenter<BookingSheetSuggestedPrintTemplate>(bookingSheetSuggestedPrintTemplates);
        }

        /// <summary>
        /// Flattens the products of every available group into one list and orders it by
        /// BookingSheetSequenceNumber. A missing number is replaced by the type's default value and
        /// sorts together with it, and OrderBy keeps the original group order among equal keys.
        /// Calling this reloads the available groups.
        /// </summary>
        public async Task<CollectionPresenter<ConfirmedSuggestedBookingSheetOrderProduct>> GetAvaliableProductsAsync()
        {
            List<ConfirmedSuggestedBookingSheetOrderProduct> products = new List<ConfirmedSuggestedBookingSheetOrderProduct>();

            foreach (ConfirmedSuggestedBookingSheetOrderProductGroup group in await GetAvailableProductGroupsAsync())
            {
                products.AddRange(await group.GetProductsAsync());
            }

            return new CollectionPresenter<ConfirmedSuggestedBookingSheetOrderProduct>(products.OrderBy(x => x.BookingSheetSequenceNumber ?? default).ToList());
        }

        /// <summary>
        /// Same flattening and ordering as GetAvaliableProductsAsync, but over groups with
        /// confirmed products; this reloads the confirmed groups.
        /// </summary>
        public async Task<CollectionPresenter<ConfirmedSuggestedBookingSheetOrderProduct>> GetConfirmedProductsAsync()
        {
            List<ConfirmedSuggestedBookingSheetOrderProduct> products = new List<ConfirmedSuggestedBookingSheetOrderProduct>();

            foreach (ConfirmedSuggestedBookingSheetOrderProductGroup group in await GetConfirmedProductGroupsAsync())
            {
                products.AddRange(await group.GetProductsAsync());
            }

            return new CollectionPresenter<ConfirmedSuggestedBookingSheetOrderProduct>(products.OrderBy(x => x.BookingSheetSequenceNumber ?? default).ToList());
        }

        /// <summary>
        /// Same flattening and ordering, but over groups with suggested products; this reloads the
        /// suggested groups.
        /// </summary>
        public async Task<CollectionPresenter<ConfirmedSuggestedBookingSheetOrderProduct>> GetSuggestedProductsAsync()
        {
            List<ConfirmedSuggestedBookingSheetOrderProduct> products = new List<ConfirmedSuggestedBookingSheetOrderProduct>();

            foreach (ConfirmedSuggestedBookingSheetOrderProductGroup group in await GetSuggestedProductGroupsAsync())
            {
                products.AddRange(await group.GetProductsAsync());
            }

            return new CollectionPresenter<ConfirmedSuggestedBookingSheetOrderProduct>(products.OrderBy(x => x.BookingSheetSequenceNumber ?? default).ToList());
        }

        /// <summary>
        /// Builds the filled-id set first, then loads every editable incentive product without a
        /// filter. Each product receives CanAddProductToBasket as a delegate, so it checks the
        /// current state whenever it is asked rather than once at load time.
        /// </summary>
        public async Task<CollectionPresenter<EditableIncentiveProduct>> GetAvailableIncentiveProductsAsync()
        {
            List<EditableIncentiveProduct> products = new List<EditableIncentiveProduct>();

            await CustomTaskScheduler.Schedule(() =>
            {
                InitFilledProductIdsInDraftIfNeeded();
                BlBookingSheetsOrder.EditableIncentiveProductCollection incentiveProductCollection =
                    _finalSuggestedBookingSheetOrder.EditableIncentiveProducts;

                incentiveProductCollection.LoadItems();
                foreach (BlBookingSheetsOrder.EditableIncentiveProduct editableIncentiveProduct in incentiveProductCollection)
                {
                    products.Add(EditableIncentiveProduct.Create(editableIncentiveProduct, CanAddProductToBasket));
                }
            });

            return new CollectionPresenter<EditableIncentiveProduct>(products);
        }

        /// <summary>
        /// Like GetAvailableIncentiveProductsAsync, but the collection is loaded with the
        /// filled-only filter, so only incentive products that already have values are returned.
        /// </summary>
        public async Task<CollectionPresenter<EditableIncentiveProduct>> GetIncentiveProductsAsync()
        {
            List<EditableIncentiveProduct> products = new List<EditableIncentiveProduct>();
            BlBookingSheetsOrder.IncentiveProductCollectionFilterBuilder filterBuilder = new BlBookingSheetsOrder.IncentiveProductCollectionFilterBuilder();

            await CustomTaskScheduler.Schedule(() =>
            {
                InitFilledProductIdsInDraftIfNeeded();
                filterBuilder.FilterFilledIncentiveProductsOnly();
                BlBookingSheetsOrder.EditableIncentiveProductCollection incentiveProductCollection =
                    _finalSuggestedBookingSheetOrder.EditableIncentiveProducts;

                incentiveProductCollection.LoadItems(filterBuilder);
                foreach (BlBookingSheetsOrder.EditableIncentiveProduct editableIncentiveProduct in incentiveProductCollection)
                {
                    products.Add(EditableIncentiveProduct.Create(editableIncentiveProduct, CanAddProductToBasket));
                }
            });

            return new CollectionPresenter<EditableIncentiveProduct>(products);
        }

        /// <summary>
        /// The previous available groups are unhooked first, so replaced groups stop calling back
        /// into this order. A fresh GroupsIdGenerator per call turns each group's GroupsId guid
        /// into the id passed to Create. These groups get the None filter and a can-add delegate
        /// that always returns false.
        /// </summary>
        public async Task<CollectionPresenter<ConfirmedSuggestedBookingSheetOrderProductGroup>> GetAvailableProductGroupsAsync()
        {
            UnhookAvailableProductGropusEvents();
            GroupsIdGenerator groupsIdGenerator = new GroupsIdGenerator();
            var groups = new List<ConfirmedSuggestedBookingSheetOrderProductGroup>();

            await CustomTaskScheduler.Schedule(() =>
            {
                BlBookingSheetsOrder.ConfirmedSuggestedBookingSheetOrderProductGroupCollection productGroups = _finalSuggestedBookingSheetOrder.ProductGroups;
                productGroups.LoadItems();
                foreach (ConfirmedSuggestedBookingSheetOrderProductGroup group in productGroups.Select(x => ConfirmedSuggestedBookingSheetOrderProductGroup.Create(
                    x,
                    BookingSheetDefinition,
                    groupsIdGenerator.GenerateFromGuid(x.GroupsId),
                    SuggestedBookingSheetOrderProductGroupFilterType.None,
                    () => false)))
                {
                    HookEvents(group);
                    groups.Add(group);
                }
            });

            // Stored only after the scheduled load finishes; RefreshValidationResultToGroupsAsync
            // and the unhook methods use this stored list.
            _availableProductGroups = groups;

            return new CollectionPresenter<ConfirmedSuggestedBookingSheetOrderProductGroup>(groups);
        }

        /// <summary>
        /// Same steps as GetAvailableProductGroupsAsync, but the loaded groups are limited to those
        /// with confirmed products and are created with the Confirmed filter type.
        /// </summary>
        public async Task<CollectionPresenter<ConfirmedSuggestedBookingSheetOrderProductGroup>> GetConfirmedProductGroupsAsync()
        {
            UnhookConfirmedProductGroupsEvents();
            GroupsIdGenerator groupsIdGenerator = new GroupsIdGenerator();
            var groups = new List<ConfirmedSuggestedBookingSheetOrderProductGroup>();

            await CustomTaskScheduler.Schedule(() =>
            {
                BlBookingSheetsOrder.BookingSheetOrderProductGroupCollectionFilterBuilder filter = new BlBookingSheetsOrder.BookingSheetOrderProductGroupCollectionFilterBuilder();
                filter.FilterFilledBookingSheetProductGroupsOnly(BlBookingSheetsOrder.FilteredBookingSheetOrderProductsOnly.Confirmed);
                BlBookingSheetsOrder.ConfirmedSuggestedBookingSheetOrderProductGroupCollection productGroups = _finalSuggestedBookingSheetOrder.ProductGroups;

                productGroups.LoadItems(filter);
                foreach (ConfirmedSuggestedBookingSheetOrderProductGroup group in productGroups.Select(x => ConfirmedSuggestedBookingSheetOrderProductGroup.Create(
                    x,
                    BookingSheetDefinition,
                    groupsIdGenerator.GenerateFromGuid(x.GroupsId),
                    SuggestedBookingSheetOrderProductGroupFilterType.Confirmed,
                    () => false)))
                {
                    HookEvents(group);
                    groups.Add(group);
                }
            });

            _confirmedProductGroups = groups;

            return new CollectionPresenter<ConfirmedSuggestedBookingSheetOrderProductGroup>(groups);
        }

        /// <summary>
        /// Same steps as GetAvailableProductGroupsAsync, but the loaded groups are limited to those
        /// with suggested products and are created with the Suggested filter type.
        /// </summary>
        public async Task<CollectionPresenter<ConfirmedSuggestedBookingSheetOrderProductGroup>> GetSuggestedProductGroupsAsync()
        {
            UnhookSuggestedProductGroupsEvents();
            GroupsIdGenerator groupsIdGenerator = new GroupsIdGenerator();
            var groups = new List<ConfirmedSuggestedBookingSheetOrderProductGroup>();

            await CustomTaskScheduler.Schedule(() =>
            {
                BlBookingSheetsOrder.BookingSheetOrderProductGroupCollectionFilterBuilder filter = new BlBookingSheetsOrder.BookingSheetOrderProductGroupCollectionFilterBuilder();
                filter.FilterFilledBookingSheetProductGroupsOnly(BlBookingSheetsOrder.FilteredBookingSheetOrderProductsOnly.Suggested);
                BlBookingSheetsOrder.ConfirmedSuggestedBookingSheetOrderProductGroupCollection productGroups = _finalSuggestedBookingSheetOrder.ProductGroups;

                productGroups.LoadItems(filter);
                foreach (ConfirmedSuggestedBookingSheetOrderProductGroup group in productGroups.Select(x => ConfirmedSuggestedBookingSheetOrderProductGroup.Create(
                    x,
                    BookingSheetDefinition,
                    groupsIdGenerator.GenerateFromGuid(x.GroupsId),
                    SuggestedBookingSheetOrderProductGroupFilterType.Suggested,
                    () => false)))
                {
                    HookEvents(group);
                    groups.Add(group);
                }
            });

            _suggestedProductGroups = groups;

            return new CollectionPresenter<ConfirmedSuggestedBookingSheetOrderProductGroup>(groups);
        }

        /// <summary>
        /// Loads the same suggested-filled groups as GetSuggestedProductGroupsAsync, but passes
        /// CanAddProductToBasket as the can-add delegate. These groups are neither hooked nor
        /// stored, so validation refreshes never reach them.
        /// </summary>
        public async Task<CollectionPresenter<ConfirmedSuggestedBookingSheetOrderProductGroup>> GetSuggestedHistoricalProductGroupsAsync()
        {
            GroupsIdGenerator groupsIdGenerator = new GroupsIdGenerator();
            var groups = new List<ConfirmedSuggestedBookingSheetOrderProductGroup>();

            await CustomTaskScheduler.Schedule(() =>
            {
                BlBookingSheetsOrder.BookingSheetOrderProductGroupCollectionFilterBuilder filter = new BlBookingSheetsOrder.BookingSheetOrderProductGroupCollectionFilterBuilder();
                filter.FilterFilledBookingSheetProductGroupsOnly(BlBookingSheetsOrder.FilteredBookingSheetOrderProductsOnly.Suggested);
                BlBookingSheetsOrder.ConfirmedSuggestedBookingSheetOrderProductGroupCollection productGroups = _finalSuggestedBookingSheetOrder.ProductGroups;

                productGroups.LoadItems(filter);
                foreach (ConfirmedSuggestedBookingSheetOrderProductGroup group in productGroups.Select(x => ConfirmedSuggestedBookingSheetOrderProductGroup.Create(
                    x,
                    BookingSheetDefinition,
                    groupsIdGenerator.GenerateFromGuid(x.GroupsId),
                    SuggestedBookingSheetOrderProductGroupFilterType.Suggested,
                    CanAddProductToBasket)))
                {
                    groups.Add(group);
                }
            });

            return new CollectionPresenter<ConfirmedSuggestedBookingSheetOrderProductGroup>(groups);
        }

        /// <summary>
        /// Confirmed counterpart of GetSuggestedHistoricalProductGroupsAsync: the groups are not
        /// hooked or stored, and they use CanAddProductToBasket.
        /// </summary>
        public async Task<CollectionPresenter<ConfirmedSuggestedBookingSheetOrderProductGroup>> GetConfirmedHistoricalProductGroupsAsync()
        {
            GroupsIdGenerator groupsIdGenerator = new GroupsIdGenerator();
            var groups = new List<ConfirmedSuggestedBookingSheetOrderProductGroup>();

            await CustomTaskScheduler.Schedule(() =>
            {
                BlBookingSheetsOrder.BookingSheetOrderProductGroupCollectionFilterBuilder filter = new BlBookingSheetsOrder.BookingSheetOrderProductGroupCollectionFilterBuilder();
                filter.FilterFilledBookingSheetProductGroupsOnly(BlBookingSheetsOrder.FilteredBookingSheetOrderProductsOnly.Confirmed);
                BlBookingSheetsOrder.ConfirmedSuggestedBookingSheetOrderProductGroupCollection productGroups = _finalSuggestedBookingSheetOrder.ProductGroups;

                productGroups.LoadItems(filter);
                foreach (ConfirmedSuggestedBookingSheetOrderProductGroup group in productGroups.Select(x => ConfirmedSuggestedBookingSheetOrderProductGroup.Create(
                    x,
                    BookingSheetDefinition,
                    groupsIdGenerator.GenerateFromGuid(x.GroupsId),
                    SuggestedBookingSheetOrderProductGroupFilterType.Confirmed,
                    CanAddProductToBasket)))
                {
                    groups.Add(group);
                }
            });

            return new CollectionPresenter<ConfirmedSuggestedBookingSheetOrderProductGroup>(groups);
        }

        /// <summary>
        /// Forwards to the base class lookup; a null search text is passed on unchanged.
        /// </summary>
        public async Task<CollectionPresenter<CustomerContact>> GetCustomerContactsAsync(string searchText = null)
        {
            return await GetCustomerContacts(searchText);
        }

        /// <summary>
        /// Unhooks and drops all three cached group views, clears the filled-id set and the flags,
        /// and reverts the recipients. An order with an internal id is then reloaded from the
        /// customer's booking sheet orders for the current user and its fields are refilled. An
        /// order without an id keeps its current business object. ConfirmedRebateChanged is raised
        /// in both cases.
        /// </summary>
        public async Task RevertChangesAsync()
        {
            UnhookAvailableProductGropusEvents();
            _availableProductGroups = null;
            UnhookConfirmedProductGroupsEvents();
            _confirmedProductGroups = null;
            UnhookSuggestedProductGroupsEvents();
            _suggestedProductGroups = null;
            _filledProductIdsInDraft = null;

            _wasCanceled = false;
            _wasSaved = false;
            RevertRecipientsChanges();

            if (_finalSuggestedBookingSheetOrder.BookingSheetOrderInternalId.HasValue)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    BlBookingSheetsOrder.BookingSheetOrderCollection bookingSheetOrders =
                        _customer.GetBookingSheetOrders(ApplicationSessionContext.Instance.CurrentUser.BlUser);

                    bookingSheetOrders.LoadItems();
                    // The cast assumes the stored order with this id is still a final suggested
                    // order; any other type would throw an InvalidCastException.
                    _finalSuggestedBookingSheetOrder = (BlBookingSheetsOrder.FinalSuggestedBookingSheetOrder)
                        bookingSheetOrders.GetBookingSheetOrder(_finalSuggestedBookingSheetOrder.BookingSheetOrderInternalId.Value);

                    // Lets the base class rebind to the reloaded business object before FillFields
                    // rebuilds this type's wrappers from it.
                    UpdateAfterRevertChanges(_finalSuggestedBookingSheetOrder);
                    _isPreparedForEdit = false;
                    FillFields();
                });
            }

            OnConfirmedRebateChanged();
        }

        /// <summary>
        /// Reads the flag inside the scheduler, like the other async flag getters in this type.
        /// </summary>
        public async Task<bool> GetSomeProductsRemovedBecauseNotAvailableAsync()
        {
            bool result = false;
            await CustomTaskScheduler.Schedule(() =>
            {
                result = _finalSuggestedBookingSheetOrder.SomeNotAvailableProductsRemoved;
            });

            return result;
        }

        public async Task<bool> GetSomeProductsHaveBeenResetSuggestedQtyAsync()
        {
            bool result = false;
            await CustomTaskScheduler.Schedule(() =>
            {
                result = _finalSuggestedBookingSheetOrder.SomeProductsHaveSuggestedQtyReset;
            });

            return result;
        }

        /// <summary>
        /// Must run inside the scheduler, as the attribute marks. InitBaseProperties runs before
        /// the fields are filled. Each business codelist value, user and activity is wrapped, and a
        /// null business value stays null.
        /// </summary>
        [SchedulerInvocationRequired]
        internal static FinalSuggestedBookingSheetOrder Create(
            BlBookingSheetsOrder.FinalSuggestedBookingSheetOrder suggestedBookingSheetOrder,
            BusinessLayer.Customers.Customer customerWithST)
        {
            FinalSuggestedBookingSheetOrder result = new FinalSuggestedBookingSheetOrder(suggestedBookingSheetOrder, customerWithST);
            BlCodelist.CodelistItem codelistItem;

            result.InitBaseProperties();
            result._codelist1Value = (codelistItem = suggestedBookingSheetOrder.Codelist1Value) != null ? new CodelistItem(codelistItem) : null;
            result._codelist2Value = (codelistItem = suggestedBookingSheetOrder.Codelist2Value) != null ? new CodelistItem(codelistItem) : null;
            result._codelist3Value = (codelistItem = suggestedBookingSheetOrder.Codelist3Value) != null ? new CodelistItem(codelistItem) : null;
            result._codelist4Value = (codelistItem = suggestedBookingSheetOrder.Codelist4Value) != null ? new CodelistItem(codelistItem) : null;
            result._codelist5Value = (codelistItem = suggestedBookingSheetOrder.Codelist5Value) != null ? new CodelistItem(codelistItem) : null;
            result._codelist6Value = (codelistItem = suggestedBookingSheetOrder.Codelist6Value) != null ? new CodelistItem(codelistItem) : null;

            var blSuggestedBy = suggestedBookingSheetOrder.SuggestedBy;
            result.SuggestedBy = blSuggestedBy == null ? null : new User(blSuggestedBy);
            var blFinalizedBy = suggestedBookingSheetOrder.FinalizedBy;
            result.FinalizedBy = blFinalizedBy == null ? null : new User(blFinalizedBy);

            var blActivity = suggestedBookingSheetOrder.Activity;
            result.Activity = blActivity == null
                ? null
                : new CustomerActivity(blActivity);

            return result;
        }

        /// <summary>
        /// A final suggested order always reports zero unpaid confirmed rebate.
        /// </summary>
        internal override decimal GetUnpaidConfirmedRebate() => 0;

        /// <summary>
        /// Unhooks all three group views and clears the ConfirmedRebateChanged subscribers; the
        /// other events keep their subscribers.
        /// </summary>
        internal override void InternalDispose()
        {
            UnhookAvailableProductGropusEvents();
            UnhookConfirmedProductGroupsEvents();
            UnhookSuggestedProductGroupsEvents();
            ConfirmedRebateChanged = null;
        }

        /// <summary>
        /// Raised with this order as the sender; handlers run synchronously inside CancelAsync,
        /// before ExecuteAfterCancel.
        /// </summary>
        protected virtual void OnBookingSheetOrderCanceled(FinalSuggestedBookingSheetOrder oldOrder, FinalConfirmedSuggestedBookingSheetOrder newOrder)
        {
            BookingSheetOrderCanceled?.Invoke(this, new BookingSheetOrderCanceledEventHandler(oldOrder, newOrder));
        }

        /// <summary>
        /// The handler is copied into a local before posting. The UI-context call therefore uses
        /// the subscribers present at the moment of the change, even if the field changes before
        /// the post runs.
        /// </summary>
        protected virtual void OnFailedValidationCollectionChanged()
        {
            EventHandler handler = FailedValidationCollectionChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        /// <summary>
        /// Unlike the other notifications, this one is invoked directly rather than posted to the
        /// UI context.
        /// </summary>
        protected virtual void OnValidationStatusChanged()
        {
            ValidationStatusChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Uses the same snapshot-then-post pattern as OnFailedValidationCollectionChanged.
        /// </summary>
        protected virtual void OnConfirmedRebateChanged()
        {
            EventHandler handler = ConfirmedRebateChanged;

            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        /// <summary>
        /// A null delegate means nothing is awaited, and the save continues straight to
        /// ExecuteAfterSaveAsync.
        /// </summary>
        protected virtual async Task OnBookingSheetOrderSaved(BookingSheetOrder e)
        {
            if (BookingSheetOrderSaved != null)
            {
                await BookingSheetOrderSaved(this, e);
            }
        }

        /// <summary>
        /// Besides subscribing the three handlers, it gives the group RefreshValidationResultAsync
        /// as a task the group can await directly. The unhook methods reset that task to null.
        /// </summary>
        private void HookEvents(ConfirmedSuggestedBookingSheetOrderProductGroup group)
        {
            group.ConfirmedRebateChanged += HandleGroupConfirmedRebateChanged;
            group.RefreshValidationNeeded += HandleGroupRefreshValidationNeeded;
            group.ConfirmedQtyChanged += HandleGroupOnConfirmedQtyChanged;
            group.RefreshValidationResultTask = RefreshValidationResultAsync;
        }

        /// <summary>
        /// A confirmed quantity change in any hooked group is forwarded to the base class's
        /// OnConfirmedValueChanged.
        /// </summary>
        private void HandleGroupOnConfirmedQtyChanged(object sender, EventArgs e)
        {
            OnConfirmedValueChanged();
        }

        /// <summary>
        /// Either value missing triggers a full refresh, which sets both of them.
        /// </summary>
        private async Task InitValidationsIfNeededAsync()
        {
            if (_failedValidations == null || !_validationStatus.HasValue)
            {
                await RefreshValidationResultAsync();
            }
        }

        /// <summary>
        /// The business Validate runs inside the scheduler. The failed list must be set before the
        /// status, because GetNewValidationStatus reads _failedValidations; the results are then
        /// pushed to the cached groups.
        /// </summary>
        private async Task RefreshValidationResultAsync()
        {
            BlBookingSheetsOrder.BookingSheetOrderValidation validation = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                validation = _finalSuggestedBookingSheetOrder.Validate();
            });

            SetFailedValidationCollection(validation);
            SetValidationStatus();
            await RefreshValidationResultToGroupsAsync();
        }

        /// <summary>
        /// Only OverspentBudget failures are passed on, each cast to a budget result; an entry with
        /// that identification of another type would throw here. Every cached view is visited in
        /// turn, awaiting each group one at a time, and a view that was never loaded is skipped.
        /// </summary>
        private async Task RefreshValidationResultToGroupsAsync()
        {
            IList<BookingSheetOrderValidationBudgetResult> failedBudgetValidations = _failedValidations
                .Where(x => x.Identification == BookingSheetOrderValidationFailure.OverspentBudget)
                .Select(x => (BookingSheetOrderValidationBudgetResult)x)
                .ToList();

            if (_availableProductGroups != null)
            {
                foreach (ConfirmedSuggestedBookingSheetOrderProductGroup group in _availableProductGroups)
                {
                    await group.RefreshValidationResultAsync(failedBudgetValidations);
                }
            }

            if (_suggestedProductGroups != null)
            {
                foreach (ConfirmedSuggestedBookingSheetOrderProductGroup group in _suggestedProductGroups)
                {
                    await group.RefreshValidationResultAsync(failedBudgetValidations);
                }
            }

            if (_confirmedProductGroups != null)
            {
                foreach (ConfirmedSuggestedBookingSheetOrderProductGroup group in _confirmedProductGroups)
                {
                    await group.RefreshValidationResultAsync(failedBudgetValidations);
                }
            }
        }

        /// <summary>
        /// The first computation stores the status silently; after that, a status equal to the
        /// stored one raises nothing.
        /// </summary>
        private void SetValidationStatus()
        {
            ValidationStatus newValidationStatus = GetNewValidationStatus();

            if (_validationStatus.HasValue)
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
        /// The field is always replaced with the new list, but the change event fires only when
        /// IsValidationsCollectionChanged reports a difference.
        /// </summary>
        private void SetFailedValidationCollection(BlBookingSheetsOrder.BookingSheetOrderValidation validation)
        {
            BookingSheetOrderValidation bookingSheetOrderValidation = new BookingSheetOrderValidation(validation);
            CollectionPresenter<BookingSheetOrderValidationResult> failedValidations = bookingSheetOrderValidation.GetFailedValidations();

            if (IsValidationsCollectionChanged(_failedValidations, failedValidations))
            {
                _failedValidations = failedValidations;

                OnFailedValidationCollectionChanged();
            }
            else
            {
                _failedValidations = failedValidations;
            }
        }

        /// <summary>
        /// No failures gives IsValid; failures with none of type Error give
        /// FailedOnlyWarningValidations; one or more Error failures give
        /// OneOrMoreErrorValidationsFailed. For example, two warnings and one error give
        /// OneOrMoreErrorValidationsFailed.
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
        /// A null old list returns false, so the first validation raises no list event. Otherwise
        /// it compares the total count, the warning count, the ContactAndSignatureRequired count,
        /// the OverspentBudget count and the sum of overspent amounts. For example, one overspend
        /// of 100 replaced by one of 150 keeps every count but changes the sum, so the result is
        /// true.
        /// </summary>
        private bool IsValidationsCollectionChanged(CollectionPresenter<BookingSheetOrderValidationResult> oldCollection,
            CollectionPresenter<BookingSheetOrderValidationResult> newCollection)
        {
            bool result = false;

            if (oldCollection != null)
            {
                bool collectionSizeChanged = newCollection.Count != oldCollection.Count;
                bool warningsCountChanged = newCollection.Count(x => x.Type == ValidationResultType.Warning) !=
                    oldCollection.Count(x => x.Type == ValidationResultType.Warning);
                bool priceQualifierParticipationWarningChanged =
                    newCollection.Count(x => x.Identification == BookingSheetOrderValidationFailure.ContactAndSignatureRequired) !=
                    oldCollection.Count(x => x.Identification == BookingSheetOrderValidationFailure.ContactAndSignatureRequired);
                bool overspentBudgerWarningChanged =
                    newCollection.Count(x => x.Identification == BookingSheetOrderValidationFailure.OverspentBudget) !=
                    oldCollection.Count(x => x.Identification == BookingSheetOrderValidationFailure.OverspentBudget);
                bool overspentBudgetValueChanged = newCollection.Where(x => x.Identification == BookingSheetOrderValidationFailure.OverspentBudget)
                    .Sum(x => ((BookingSheetOrderValidationBudgetResult)x).OverspentAmount) !=
                    oldCollection.Where(x => x.Identification == BookingSheetOrderValidationFailure.OverspentBudget)
                    .Sum(x => ((BookingSheetOrderValidationBudgetResult)x).OverspentAmount);

                result = collectionSizeChanged || warningsCountChanged || priceQualifierParticipationWarningChanged
                    || overspentBudgerWarningChanged || overspentBudgetValueChanged;
            }

            return result;
        }

        /// <summary>
        /// Removes the three handlers, clears the refresh task and lets each group release its own
        /// hooks. The confirmed and suggested variants below do the same for their own fields.
        /// </summary>
        private void UnhookAvailableProductGropusEvents()
        {
            if (_availableProductGroups != null)
            {
                foreach (ConfirmedSuggestedBookingSheetOrderProductGroup item in _availableProductGroups)
                {
                    item.RefreshValidationNeeded -= HandleGroupRefreshValidationNeeded;
                    item.ConfirmedRebateChanged -= HandleGroupConfirmedRebateChanged;
                    item.ConfirmedQtyChanged -= HandleGroupOnConfirmedQtyChanged;
                    item.RefreshValidationResultTask = null;
                    item.UnHookEvents();
                }
            }
        }

        private void UnhookConfirmedProductGroupsEvents()
        {
            if (_confirmedProductGroups != null)
            {
                foreach (ConfirmedSuggestedBookingSheetOrderProductGroup item in _confirmedProductGroups)
                {
                    item.RefreshValidationNeeded -= HandleGroupRefreshValidationNeeded;
                    item.ConfirmedRebateChanged -= HandleGroupConfirmedRebateChanged;
                    item.ConfirmedQtyChanged -= HandleGroupOnConfirmedQtyChanged;
                    item.RefreshValidationResultTask = null;
                    item.UnHookEvents();
                }
            }
        }

        private void UnhookSuggestedProductGroupsEvents()
        {
            if (_suggestedProductGroups != null)
            {
                foreach (ConfirmedSuggestedBookingSheetOrderProductGroup item in _suggestedProductGroups)
                {
                    item.RefreshValidationNeeded -= HandleGroupRefreshValidationNeeded;
                    item.ConfirmedRebateChanged -= HandleGroupConfirmedRebateChanged;
                    item.ConfirmedQtyChanged -= HandleGroupOnConfirmedQtyChanged;
                    item.RefreshValidationResultTask = null;
                    item.UnHookEvents();
                }
            }
        }

        /// <summary>
        /// Because this handler is async void, the group raising the event does not wait for the
        /// validation refresh to finish.
        /// </summary>
        private async void HandleGroupRefreshValidationNeeded(object sender, EventArgs e)
        {
            await RefreshValidationResultAsync();
        }

        /// <summary>
        /// Forwards any group's rebate change as this order's ConfirmedRebateChanged, which is
        /// posted to the UI context.
        /// </summary>
        private void HandleGroupConfirmedRebateChanged(object sender, EventArgs e)
        {
            OnConfirmedRebateChanged();
        }

        /// <summary>
        /// Called from RevertChangesAsync inside the scheduler after the business object is
        /// replaced. It clears the flags, reinitialises the base properties and rebuilds the
        /// codelist and user wrappers from the reloaded order.
        /// </summary>
        private void FillFields()
        {
            _wasCanceled = false;
            _wasSaved = false;

            InitBaseProperties();
            BlCodelist.CodelistItem blCodelist1Value = _finalSuggestedBookingSheetOrder.Codelist1Value;
            _codelist1Value = blCodelist1Value != null ? new CodelistItem(blCodelist1Value) : null;
            BlCodelist.CodelistItem blCodelist2Value = _finalSuggestedBookingSheetOrder.Codelist2Value;
            _codelist2Value = blCodelist2Value != null ? new CodelistItem(blCodelist2Value) : null;
            BlCodelist.CodelistItem blCodelist3Value = _finalSuggestedBookingSheetOrder.Codelist3Value;
            _codelist3Value = blCodelist3Value != null ? new CodelistItem(blCodelist3Value) : null;
            BlCodelist.CodelistItem blCodelist4Value = _finalSuggestedBookingSheetOrder.Codelist4Value;
            _codelist4Value = blCodelist4Value != null ? new CodelistItem(blCodelist4Value) : null;
            BlCodelist.CodelistItem blCodelist5Value = _finalSuggestedBookingSheetOrder.Codelist5Value;
            _codelist5Value = blCodelist5Value != null ? new CodelistItem(blCodelist5Value) : null;
            BlCodelist.CodelistItem blCodelist6Value = _finalSuggestedBookingSheetOrder.Codelist6Value;
            _codelist6Value = blCodelist6Value != null ? new CodelistItem(blCodelist6Value) : null;

            BlUsers.User user = _finalSuggestedBookingSheetOrder.SuggestedBy;
            SuggestedBy = user != null ? new User(user) : null;
            user = _finalSuggestedBookingSheetOrder.FinalizedBy;
            FinalizedBy = user != null ? new User(user) : null;
        }

        /// <summary>
        /// Fills the set only once. It loads EditableIncentiveProducts with the filled-only filter;
        /// callers that need a different view load that collection again afterwards with their own
        /// filter. Entries without a Product are skipped, and a repeated id is stored only once.
        /// </summary>
        private void InitFilledProductIdsInDraftIfNeeded()
        {
            if (_filledProductIdsInDraft == null)
            {
                _filledProductIdsInDraft = new HashSet<int>();
                BlBookingSheetsOrder.EditableIncentiveProductCollection incentiveProductCollection =
                    _finalSuggestedBookingSheetOrder.EditableIncentiveProducts;
                BlBookingSheetsOrder.IncentiveProductCollectionFilterBuilder filterBuilder = new BlBookingSheetsOrder.IncentiveProductCollectionFilterBuilder();

                filterBuilder.FilterFilledIncentiveProductsOnly();

                incentiveProductCollection.LoadItems(filterBuilder);
                foreach (BlBookingSheetsOrder.EditableIncentiveProduct editableIncentiveProduct in incentiveProductCollection)
                {
                    if (editableIncentiveProduct.Product != null)
                    {
                        _filledProductIdsInDraft.Add(editableIncentiveProduct.Product.ProductInternalId);
                    }
                }
            }
        }

        /// <summary>
        /// Adding is allowed only while the order is not canceled and the base class's
        /// ConfirmedRebate is null; saving the order does not affect this check.
        /// </summary>
        private bool CanAddProductToBasket()
        {
            return !_wasCanceled && ConfirmedRebate == null;
        }
    }
}
