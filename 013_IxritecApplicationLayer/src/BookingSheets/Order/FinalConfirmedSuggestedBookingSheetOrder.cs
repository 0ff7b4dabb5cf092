/*
 * Wraps a business-layer booking sheet order so the application layer can read it, print it, save
 * it and query its product groups. Most properties read straight through to the wrapped object.
 * Users, codelist items and the activity are instead copied into application-layer wrappers once,
 * in Create, so they reflect the state at creation time. Every method that touches business data
 * runs that work inside CustomTaskScheduler.Schedule and hands results back through locals
 * captured by the delegate. Instances exist only through Create, which must run where scheduler
 * invocation is required and which calls InitBaseProperties before filling the derived properties.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.BookingSheets.Definition;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Infrastructure.Printing;
using Ixritec.ApplicationLayer.PrintTemplates;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.BookingSheets.Order;
using BookingSheetOrderRecipientCollection = Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderRecipientCollection;

#endregion

namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    /// <summary>
    /// Application-layer view of an order that holds both a suggested and a finalized state, with
    /// its own dates, users and rebates for each stage.
    /// </summary>
    public class FinalConfirmedSuggestedBookingSheetOrder : BookingSheetOrder
    {
        #region Fields

        /// <summary>
        /// Typed reference to the same object passed to the base constructor, kept so members
        /// specific to this order kind can be read without casting.
        /// </summary>
        private readonly BusinessLayer.BookingSheets.Order.FinalConfirmedSuggestedBookingSheetOrder
            _finalConfirmedSuggestedBookingSheetOrder;

        #endregion

        #region Constructors

        /// <summary>
        /// Private so that callers must go through Create, which does the property initialisation
        /// this constructor leaves undone.
        /// </summary>
        private FinalConfirmedSuggestedBookingSheetOrder(
            BusinessLayer.BookingSheets.Order.FinalConfirmedSuggestedBookingSheetOrder bookingSheetOrder,
            BusinessLayer.Customers.Customer customer) : base(bookingSheetOrder, customer)
        {
            _finalConfirmedSuggestedBookingSheetOrder = bookingSheetOrder;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set only in Create, so it is a snapshot and does not follow later changes to the
        /// business object.
        /// </summary>
        public User SuggestedBy { get; private set; }

        public User FinalizedBy { get; private set; }

        public User CancelledBy { get; private set; }

        /// <summary>
        /// Hides the base Activity with a CustomerActivity-typed property that is filled in Create;
        /// code holding a base-typed reference sees the base member instead.
        /// </summary>
        public new CustomerActivity Activity { get; private set; }

        // FinalConfirmedSuggestedBookingSheet properties

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? SuggestedRebate => _finalConfirmedSuggestedBookingSheetOrder.SuggestedRebate;

        public decimal? SuggestedValue => _finalConfirmedSuggestedBookingSheetOrder.SuggestedValue;

        /// <summary>
        /// Prefers the finalized date and falls back to the suggested date, so an order that was
        /// suggested but never finalized reports its suggestion date; null only when both are null.
        /// </summary>
        public override DateTime? CreationDate =>
            _finalConfirmedSuggestedBookingSheetOrder.FinalizedDate ??
            _finalConfirmedSuggestedBookingSheetOrder.SuggestedDate;

        /// <summary>
        /// Mirrors the CreationDate fallback using the user snapshots from Create: FinalizedBy if
        /// present, otherwise SuggestedBy.
        /// </summary>
        public override User Creator => FinalizedBy ?? SuggestedBy;

        public override BookingSheetOrderType Type => BookingSheetOrderType.FinalConfirmedSuggested;

        /// <summary>
        /// Each codelist value is null when the business object had no value for it at creation
        /// time.
        /// </summary>
        public CodelistItem Codelist1Value { get; private set; }
        public CodelistItem Codelist2Value { get; private set; }
        public CodelistItem Codelist3Value { get; private set; }
        public CodelistItem Codelist4Value { get; private set; }
        public CodelistItem Codelist5Value { get; private set; }
        public CodelistItem Codelist6Value { get; private set; }

        /// <summary>
        /// The length and digit attributes on these pass-through properties describe the validation
        /// limits for the values they expose.
        /// </summary>
        [StringLength(25)]
        public string BookingSheetPONumber => _finalConfirmedSuggestedBookingSheetOrder.BookingSheetPONumber;
        [StringLength(128)]
        public string TextField => _finalConfirmedSuggestedBookingSheetOrder.TextField;

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField => _finalConfirmedSuggestedBookingSheetOrder.DecimalField;

        [StringLength(128)]
        public string TextField2 => _finalConfirmedSuggestedBookingSheetOrder.TextField2;

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField2 => _finalConfirmedSuggestedBookingSheetOrder.DecimalField2;

        [StringLength(1024)]
        public string ContactName => _finalConfirmedSuggestedBookingSheetOrder.ContactName;
        /// <summary>
        /// The remaining properties read the business object on every access, so unlike the user
        /// properties they always show its current values.
        /// </summary>
        public DateTime? SuggestedDate => _finalConfirmedSuggestedBookingSheetOrder.SuggestedDate;
        public DateTime? FinalizedDate => _finalConfirmedSuggestedBookingSheetOrder.FinalizedDate;
        public DateTime? CancelledDate => _finalConfirmedSuggestedBookingSheetOrder.CancelledDate;
        public int? IntegerField => _finalConfirmedSuggestedBookingSheetOrder.IntegerField;
        public int? IntegerField2 => _finalConfirmedSuggestedBookingSheetOrder.IntegerField2;
        public byte[] ContactSignature => _finalConfirmedSuggestedBookingSheetOrder.ContactSignature;
        public string Note => _finalConfirmedSuggestedBookingSheetOrder.Note;

        #endregion
        #region Methods

        /// <summary>
        /// Unlike the CancelledBy property, which is fixed at Create, this reads the business
        /// object's canceller at call time, so it also sees a cancellation made after this wrapper
        /// was built.
        /// </summary>
        public async Task<User> GetCancelledByAsync()
        {
            // Stays null when the order has no canceller; the delegate only assigns it when one
            // exists.
            User cancelledBy = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_finalConfirmedSuggestedBookingSheetOrder.CancelledBy != null)
                {
                    cancelledBy = new User(_finalConfirmedSuggestedBookingSheetOrder.CancelledBy);
                }
            });

            return cancelledBy;
        }

        /// <summary>
        /// Supplies the base class with this order's recipient collection from the wrapped object.
        /// </summary>
        protected override BookingSheetOrderRecipientCollection BookingSheetOrderRecipientCollection =>
            _finalConfirmedSuggestedBookingSheetOrder.BookingSheetOrderRecipients;

        /// <summary>
        /// Printing is allowed for this order kind without any check.
        /// </summary>
        public override Task<bool> CanPrintAsync() => Task.FromResult(true);

        /// <summary>
        /// Prints through the business object using the template's business-layer counterpart.
        /// </summary>
        public async Task<PrintFile> PrintAsync(BookingSheetSuggestedPrintTemplate printTemplate,
            PrintEngineExportType printEngineExportType)
        {
            BusinessLayer.Infrastructure.Printing.PrintFile printFile = null;
            // An exception thrown inside the scheduled delegate is caught and stored here, so that
            // it can be rethrown on the caller's side after the await.
            Exception exception = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                try
                {
                    // The export type is converted by an enum cast, which maps by underlying
                    // numeric value, so both enums must keep matching values.
                    printFile =
                        _finalConfirmedSuggestedBookingSheetOrder.Print(printTemplate.BlBookingSheetSuggestedPrintTemplate, (Ixritec.BusinessLayer.Infrastructure.Printing.PrintEngineExportType)printEngineExportType);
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

            // A null business print file gives a null result rather than an empty wrapper.
            return printFile != null ? new PrintFile(printFile) : null;
        }

        /// <summary>
        /// Returns the suggested-booking-sheet print templates limited to the formats the current
        /// session supports.
        /// </summary>
        public async Task<CollectionPresenter<BookingSheetSuggestedPrintTemplate>> GetAvailablePrintTemplatesAsync()
        {
            List<BookingSheetSuggestedPrintTemplate> bookingSheetSuggestedPrintTemplate = null;
            // The filter is built before scheduling; only the loading and mapping run on the
            // scheduler.
            var filter = new BusinessLayer.PrintTemplates.PrintTemplateCollectionFilterBuilder();
            filter.FilterBookingSheetSuggestedPrintTemplates();
            filter.FilterSupportedPrintTemplateFormats(ApplicationSessionContext.Instance.SupportedPrintTemplateFormats);

            await CustomTaskScheduler.Schedule(() =>
            {
                var templateCollection = new BusinessLayer.PrintTemplates.PrintTemplateCollection();
                templateCollection.LoadItems(filter);

                // Each loaded item is cast to the suggested template type, so the filter must
                // yield only that type or the cast throws.
                bookingSheetSuggestedPrintTemplate = templateCollection
                    .Select(x => new BookingSheetSuggestedPrintTemplate(
                        (BusinessLayer.PrintTemplates.BookingSheetSuggestedPrintTemplate)x)).ToList();
            });

            return new CollectionPresenter<BookingSheetSuggestedPrintTemplate>(bookingSheetSuggestedPrintTemplate);
        }

        public async Task SaveAsync()
        {
            // Persists the wrapped business object on the scheduler.
            await CustomTaskScheduler.Schedule(_finalConfirmedSuggestedBookingSheetOrder.Save);
        }

        /// <summary>
        /// Lists only filled incentive products of this order, each wrapped through
        /// ReadOnlyIncentiveProduct.Create.
        /// </summary>
        public async Task<CollectionPresenter<ReadOnlyIncentiveProduct>> GetIncentiveProductsAsync()
        {
            var incentiveProducts = new List<ReadOnlyIncentiveProduct>();
            var filterBuilder = new IncentiveProductCollectionFilterBuilder();
            filterBuilder.FilterFilledIncentiveProductsOnly();

            await CustomTaskScheduler.Schedule(() =>
            {
                var readOnlyIncentiveProductCollection = _finalConfirmedSuggestedBookingSheetOrder.ReadOnlyIncentiveProducts;
                // Loads into the collection returned by the business object, using the filled-only
                // filter built before scheduling.
                readOnlyIncentiveProductCollection.LoadItems(filterBuilder);
                incentiveProducts.AddRange(readOnlyIncentiveProductCollection.Select(ReadOnlyIncentiveProduct.Create));
            });

            return new CollectionPresenter<ReadOnlyIncentiveProduct>(incentiveProducts);
        }

        /// <summary>
        /// Lists filled product groups with no confirmed/suggested restriction; the two methods
        /// below differ only in the filter argument and the filter type handed to each group.
        /// </summary>
        public async Task<CollectionPresenter<FinalConfirmedSuggestedBookingSheetOrderProductGroup>>
            GetProductGroupsAsync()
        {
            var finalBookingSheetOrderProductGroups =
                new List<FinalConfirmedSuggestedBookingSheetOrderProductGroup>();
            // A new generator per call, shared by every group wrapped in this result.
            var groupsIdGenerator = new GroupsIdGenerator();
            var filter = new FinalBookingSheetOrderProductGroupCollectionFilterBuilder();
            // Passing null here, where the sibling methods pass Confirmed or Suggested, leaves the
            // fill check without that restriction.
            filter.FilterFilledBookingSheetProductGroupsOnly(null);

            await CustomTaskScheduler.Schedule(() =>
            {
                var finalBookingSheetOrderProductGroupCollection = _finalConfirmedSuggestedBookingSheetOrder.ProductGroups;
                finalBookingSheetOrderProductGroupCollection.LoadItems(filter);
                // Each group is wrapped together with the base BookingSheetDefinition and an id
                // generated from its GroupsId; the filter type None tells the wrapper which view
                // it belongs to.
                finalBookingSheetOrderProductGroups.AddRange(finalBookingSheetOrderProductGroupCollection
                    .Select(finalBookingSheetOrderProductGroup =>
                        FinalConfirmedSuggestedBookingSheetOrderProductGroup.Create(
                            finalBookingSheetOrderProductGroup, BookingSheetDefinition,
                            groupsIdGenerator.GenerateFromGuid(finalBookingSheetOrderProductGroup.GroupsId),
                            SuggestedBookingSheetOrderProductGroupFilterType.None)));
            });

            return
                new CollectionPresenter<FinalConfirmedSuggestedBookingSheetOrderProductGroup>(
                    finalBookingSheetOrderProductGroups);
        }

        /// <summary>
        /// Same as GetProductGroupsAsync, but the filter and the wrapper filter type are both
        /// Confirmed.
        /// </summary>
        public async Task<CollectionPresenter<FinalConfirmedSuggestedBookingSheetOrderProductGroup>>
            GetConfirmedProductGroupsAsync()
        {
            var finalBookingSheetOrderProductGroups =
                new List<FinalConfirmedSuggestedBookingSheetOrderProductGroup>();
            var groupsIdGenerator = new GroupsIdGenerator();
            var filter = new FinalBookingSheetOrderProductGroupCollectionFilterBuilder();
            filter.FilterFilledBookingSheetProductGroupsOnly(FilteredBookingSheetOrderProductsOnly.Confirmed);

            await CustomTaskScheduler.Schedule(() =>
            {
                var finalBookingSheetOrderProductGroupCollection = _finalConfirmedSuggestedBookingSheetOrder.ProductGroups;
                finalBookingSheetOrderProductGroupCollection.LoadItems(filter);
                finalBookingSheetOrderProductGroups.AddRange(finalBookingSheetOrderProductGroupCollection
                    .Select(finalBookingSheetOrderProductGroup =>
                        FinalConfirmedSuggestedBookingSheetOrderProductGroup.Create(
                            finalBookingSheetOrderProductGroup, BookingSheetDefinition,
                            groupsIdGenerator.GenerateFromGuid(finalBookingSheetOrderProductGroup.GroupsId),
                            SuggestedBookingSheetOrderProductGroupFilterType.Confirmed)));
            });

            return
                new CollectionPresenter<FinalConfirmedSuggestedBookingSheetOrderProductGroup>(
                    finalBookingSheetOrderProductGroups);
        }

        /// <summary>
        /// Same as GetProductGroupsAsync, but the filter and the wrapper filter type are both
        /// Suggested.
        /// </summary>
        public async Task<CollectionPresenter<FinalConfirmedSuggestedBookingSheetOrderProductGroup>>
            GetSuggestedProductGroupsAsync()
        {
            var finalBookingSheetOrderProductGroups =
                new List<FinalConfirmedSuggestedBookingSheetOrderProductGroup>();
            var groupsIdGenerator = new GroupsIdGenerator();
            var filter = new FinalBookingSheetOrderProductGroupCollectionFilterBuilder();
            filter.FilterFilledBookingSheetProductGroupsOnly(FilteredBookingSheetOrderProductsOnly.Suggested);

            await CustomTaskScheduler.Schedule(() =>
            {
                var finalBookingSheetOrderProductGroupCollection = _finalConfirmedSuggestedBookingSheetOrder.ProductGroups;
                finalBookingSheetOrderProductGroupCollection.LoadItems(filter);
                finalBookingSheetOrderProductGroups.AddRange(finalBookingSheetOrderProductGroupCollection
                    .Select(finalBookingSheetOrderProductGroup =>
                        FinalConfirmedSuggestedBookingSheetOrderProductGroup.Create(
                            finalBookingSheetOrderProductGroup, BookingSheetDefinition,
                            groupsIdGenerator.GenerateFromGuid(finalBookingSheetOrderProductGroup.GroupsId),
                            SuggestedBookingSheetOrderProductGroupFilterType.Suggested)));
            });

            return
                new CollectionPresenter<FinalConfirmedSuggestedBookingSheetOrderProductGroup>(
                    finalBookingSheetOrderProductGroups);
        }

        /// <summary>
        /// Delegates to the base helper; a null searchText is passed through as is.
        /// </summary>
        public async Task<CollectionPresenter<CustomerContact>> GetCustomerContactsAsync(string searchText = null)
        {
            return await GetCustomerContacts(searchText);
        }

        /// <summary>
        /// Sums the confirmed rebates of unpaid products in unpaid product groups, returning 0 for
        /// a cancelled order. It runs synchronously with no scheduler call, so callers must already
        /// be in a context where business objects may be read. Example: one group with products
        /// rebating 10 and null, another with 5.5, gives 10 + 0 + 5.5 = 15.5.
        /// </summary>
        internal override decimal GetUnpaidConfirmedRebate()
        {
            decimal rebate = 0;
            var filterProductGroup = new FinalBookingSheetOrderProductGroupCollectionFilterBuilder();
            filterProductGroup.FilterUnPaidBookingSheetProductGroupsOnly();
            var filterProduct = new FinalBookingSheetOrderProductCollectionFilterBuilder();
            filterProduct.FilterUnPaidBookingSheetProductsOnly();

            // A cancelled order contributes no rebate, whatever its products hold.
            if (!CancelledDate.HasValue)
            {
                var collection = _finalConfirmedSuggestedBookingSheetOrder.ProductGroups;
                collection.LoadItems(filterProductGroup);
                foreach (var productGroup in collection)
                {
                    var products = productGroup.FinalConfirmedSuggestedBookingSheetOrderProducts;
                    // Products are loaded per group with the unpaid-products filter, so only
                    // unpaid products inside unpaid groups are counted.
                    products.LoadItems(filterProduct);
                    // A product without a confirmed rebate counts as 0 instead of making the sum
                    // null.
                    rebate += products.Sum(x => x.ConfirmedRebate.GetValueOrDefault(0));
                }
            }

            return rebate;
        }

        #endregion
        #region Factory

        /// <summary>
        /// Must run under the scheduler because it reads the business object's users, codelists and
        /// activity directly.
        /// </summary>
        [SchedulerInvocationRequired]
        internal static FinalConfirmedSuggestedBookingSheetOrder Create(
            BusinessLayer.BookingSheets.Order.FinalConfirmedSuggestedBookingSheetOrder finalBookingSheetOrder,
            BusinessLayer.Customers.Customer customer)
        {
            var finalConfirmedSuggestedBookingSheetOrder = new FinalConfirmedSuggestedBookingSheetOrder(finalBookingSheetOrder, customer);
            // Base properties are initialised first, before the derived snapshot properties below
            // are filled.
            finalConfirmedSuggestedBookingSheetOrder.InitBaseProperties();

            // Each codelist item is wrapped only when present, so a missing value stays null
            // instead of becoming an empty wrapper.
            finalConfirmedSuggestedBookingSheetOrder.Codelist1Value = finalBookingSheetOrder.Codelist1Value != null ? new CodelistItem(finalBookingSheetOrder.Codelist1Value) : null;
            finalConfirmedSuggestedBookingSheetOrder.Codelist2Value = finalBookingSheetOrder.Codelist2Value != null ? new CodelistItem(finalBookingSheetOrder.Codelist2Value) : null;
            finalConfirmedSuggestedBookingSheetOrder.Codelist3Value = finalBookingSheetOrder.Codelist3Value != null ? new CodelistItem(finalBookingSheetOrder.Codelist3Value) : null;
            finalConfirmedSuggestedBookingSheetOrder.Codelist4Value = finalBookingSheetOrder.Codelist4Value != null ? new CodelistItem(finalBookingSheetOrder.Codelist4Value) : null;
            finalConfirmedSuggestedBookingSheetOrder.Codelist5Value = finalBookingSheetOrder.Codelist5Value != null ? new CodelistItem(finalBookingSheetOrder.Codelist5Value) : null;
            finalConfirmedSuggestedBookingSheetOrder.Codelist6Value = finalBookingSheetOrder.Codelist6Value != null ? new CodelistItem(finalBookingSheetOrder.Codelist6Value) : null;

            // The users and the activity are snapshotted here; only GetCancelledByAsync rereads a
            // user later.
            finalConfirmedSuggestedBookingSheetOrder.FinalizedBy = finalBookingSheetOrder.FinalizedBy != null ? new User(finalBookingSheetOrder.FinalizedBy) : null;
            finalConfirmedSuggestedBookingSheetOrder.SuggestedBy = finalBookingSheetOrder.SuggestedBy != null ? new User(finalBookingSheetOrder.SuggestedBy) : null;
            finalConfirmedSuggestedBookingSheetOrder.CancelledBy = finalBookingSheetOrder.CancelledBy != null ? new User(finalBookingSheetOrder.CancelledBy) : null;
            finalConfirmedSuggestedBookingSheetOrder.Activity = finalBookingSheetOrder.Activity != null ? new CustomerActivity(finalBookingSheetOrder.Activity) : null;

            return finalConfirmedSuggestedBookingSheetOrder;
        }

        #endregion
    }
}
