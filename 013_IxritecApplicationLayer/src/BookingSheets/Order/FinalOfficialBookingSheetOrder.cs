/*
 * Exposes a finalized official booking sheet order from the business layer to the application
 * layer, wrapping its data and operations in application-layer types. Most properties read
 * straight through to the wrapped business order, while the codelist values, users and activity
 * are copied once when Create builds the instance. Each async method runs its business-layer loads
 * or calls inside CustomTaskScheduler.Schedule and wraps the results in CollectionPresenter or
 * PrintFile objects after the await. The delivery-date view is built lazily on the first request
 * and cached. It regroups confirmed products by delivery date and product group, spreads each
 * group's confirmed rebate and value across the entries, and puts the rounding remainder on the
 * entry with the latest date.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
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
using Ixritec.ApplicationLayer.Products;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.BookingSheets.Order;

namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    public class FinalOfficialBookingSheetOrder : BookingSheetOrder
    {
        /// <summary>
        /// The wrapped business-layer order; the pass-through getters read it on every access, so
        /// they show its current state rather than a copy.
        /// </summary>
        private readonly BusinessLayer.BookingSheets.Order.FinalOfficialBookingSheetOrder
            _finalOfficialBookingSheetOrder;

        /// <summary>
        /// Cache for the delivery-date view, null until
        /// LoadOfficialBookingSheetOrderDeliveryDateGroupsIfNeeded builds it, and reused from then
        /// on for the life of this object.
        /// </summary>
        private List<OfficialBookingSheetOrderDeliveryDateGroup> _officialBookingSheetOrderDeliveryDateGroups;

        /// <summary>
        /// Private so that instances come only from Create, which fills the properties the base
        /// constructor leaves unset.
        /// </summary>
        private FinalOfficialBookingSheetOrder(
            BusinessLayer.BookingSheets.Order.FinalOfficialBookingSheetOrder finalOfficialBookingSheetOrder,
            BusinessLayer.Customers.Customer customer) : base(finalOfficialBookingSheetOrder, customer)
        {
            _finalOfficialBookingSheetOrder = finalOfficialBookingSheetOrder;
        }

        /// <summary>
        /// Set only in Create; null when the business order has no activity.
        /// </summary>
        public CustomerActivity Activity { get; private set; }
        public User FinalizedBy { get; private set; }
        public User CancelledBy { get; private set; }
        /// <summary>
        /// For this order type, the creation date reported to base-class consumers is the
        /// finalization date, so it is null until the order is finalized.
        /// </summary>
        public override DateTime? CreationDate => _finalOfficialBookingSheetOrder.FinalizedDate;
        /// <summary>
        /// Mirrors CreationDate: the user who finalized the order counts as its creator.
        /// </summary>
        public override User Creator => FinalizedBy;
        /// <summary>
        /// The six codelist values are wrapped once in Create and stay null where the business
        /// order has no value.
        /// </summary>
        public CodelistItem Codelist1Value { get; private set; }
        public CodelistItem Codelist2Value { get; private set; }
        public CodelistItem Codelist3Value { get; private set; }
        public CodelistItem Codelist4Value { get; private set; }
        public CodelistItem Codelist5Value { get; private set; }
        public CodelistItem Codelist6Value { get; private set; }

        /// <summary>
        /// The length and digit attributes are validation metadata only; the getters just read
        /// through to the business order and do not enforce them.
        /// </summary>
        [StringLength(25)]
        public string BookingSheetPONumber => _finalOfficialBookingSheetOrder.BookingSheetPONumber;

        [StringLength(128)]
        public string TextField => _finalOfficialBookingSheetOrder.TextField;

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField => _finalOfficialBookingSheetOrder.DecimalField;

        [StringLength(128)]
        public string TextField2 => _finalOfficialBookingSheetOrder.TextField2;

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField2 => _finalOfficialBookingSheetOrder.DecimalField2;

        [StringLength(1024)]
        public string ContactName => _finalOfficialBookingSheetOrder.ContactName;

        public override BookingSheetOrderType Type => BookingSheetOrderType.FinalOfficial;

        public DateTime? CancelledDate => _finalOfficialBookingSheetOrder.CancelledDate;

        public DateTime? FinalizedDate => _finalOfficialBookingSheetOrder.FinalizedDate;

        public int? IntegerField => _finalOfficialBookingSheetOrder.IntegerField;

        public int? IntegerField2 => _finalOfficialBookingSheetOrder.IntegerField2;

        public byte[] ContactSignature => _finalOfficialBookingSheetOrder.ContactSignature;

        public string Note => _finalOfficialBookingSheetOrder.Note;

        /// <summary>
        /// Hands the base class the business order's own recipient collection, so recipient
        /// operations in the base act on that collection.
        /// </summary>
        protected override BookingSheetOrderRecipientCollection BookingSheetOrderRecipientCollection =>
            _finalOfficialBookingSheetOrder.BookingSheetOrderRecipients;

        public async Task<CollectionPresenter<OfficialBookingSheetOrderDeliveryDateGroup>>
            GetProductGroupsGroupByDeliveryDateAsync()
        {
            // Builds the cached groups on the scheduler the first time; later calls return the
            // cached list without reloading from the business layer.
            await CustomTaskScheduler.Schedule(LoadOfficialBookingSheetOrderDeliveryDateGroupsIfNeeded);

            // OrderBy on HasValue puts groups without a date first (false sorts before true), and
            // then dated groups follow in ascending order; for example, null, 1 Jan, 5 Mar.
            return new CollectionPresenter<OfficialBookingSheetOrderDeliveryDateGroup>(
                _officialBookingSheetOrderDeliveryDateGroups.OrderBy(x => x.DeliveryDate.HasValue)
                    .ThenBy(x => x.DeliveryDate), _officialBookingSheetOrderDeliveryDateGroups.Count);
        }

        public async Task SaveAsync()
        {
            // Save runs on the scheduler like every other business-layer call here, and the task
            // completes once the save has finished.
            await CustomTaskScheduler.Schedule(() => { _finalOfficialBookingSheetOrder.Save(); });
        }

        public async Task<bool> HasConfirmedGroupsAsync()
        {
            // Assigned inside the scheduled lambda and read only after the await, so the count
            // below sees the loaded, confirmed-only collection.
            BusinessLayer.BookingSheets.Order.FinalOfficialBookingSheetOrderProductGroupCollection productGroups = null;

            var filter = new FinalBookingSheetOrderProductGroupCollectionFilterBuilder();
            filter.FilterFilledBookingSheetProductGroupsOnly(
                FilteredBookingSheetOrderProductsOnly.Confirmed);

            await CustomTaskScheduler.Schedule(() =>
            {
                productGroups = _finalOfficialBookingSheetOrder.ProductGroups;
                productGroups.LoadItems(filter);
            });

            // True as soon as at least one filled group passes the Confirmed filter.
            return productGroups.Count() > 0;
        }

        public async Task<CollectionPresenter<ReadOnlyIncentiveProduct>> GetIncentiveProductsAsync()
        {
            var incentiveProducts = new List<ReadOnlyIncentiveProduct>();
            var filterBuilder = new IncentiveProductCollectionFilterBuilder();
            // Only filled incentive products are loaded, so the presenter holds only those.
            filterBuilder.FilterFilledIncentiveProductsOnly();

            await CustomTaskScheduler.Schedule(() =>
            {
                var readOnlyIncentiveProductCollection =
                    _finalOfficialBookingSheetOrder.ReadOnlyIncentiveProducts;
                readOnlyIncentiveProductCollection.LoadItems(filterBuilder);

                // Each business item is converted inside the scheduled work, while the collection
                // is still loaded, and the list itself is returned after the await.
                incentiveProducts.AddRange(
                    readOnlyIncentiveProductCollection.Select(ReadOnlyIncentiveProduct.Create));
            });

            return new CollectionPresenter<ReadOnlyIncentiveProduct>(incentiveProducts);
        }

        #region Groups

        public async Task<CollectionPresenter<FinalOfficialBookingSheetOrderProductGroup>> GetProductGroupsAsync()
        {
            var finalBookingSheetOrderProductGroups = new List<FinalOfficialBookingSheetOrderProductGroup>();
            // One generator is shared by every group in this call, so GenerateFromGuid is applied
            // through the same instance to each group's GroupsId.
            var groupsIdGenerator = new GroupsIdGenerator();

            var filter = new FinalBookingSheetOrderProductGroupCollectionFilterBuilder();
            // Passes null where GetConfirmedProductGroupsAsync passes Confirmed; this is the only
            // difference between the two methods.
            filter.FilterFilledBookingSheetProductGroupsOnly(null);

            await CustomTaskScheduler.Schedule(() =>
            {
                var productGroups =
                    _finalOfficialBookingSheetOrder.ProductGroups;
                productGroups.LoadItems(filter);

                finalBookingSheetOrderProductGroups.AddRange(
                    productGroups.Select(finalBookingSheetOrderProductGroup =>
                        FinalOfficialBookingSheetOrderProductGroup.Create(finalBookingSheetOrderProductGroup,
                            BookingSheetDefinition,
                            groupsIdGenerator.GenerateFromGuid(
                                finalBookingSheetOrderProductGroup.GroupsId))));
            });

            return new CollectionPresenter<FinalOfficialBookingSheetOrderProductGroup>(
                finalBookingSheetOrderProductGroups);
        }

        public async Task<CollectionPresenter<FinalOfficialBookingSheetOrderProductGroup>>
            GetConfirmedProductGroupsAsync()
        {
            var finalBookingSheetOrderProductGroups = new List<FinalOfficialBookingSheetOrderProductGroup>();
            var groupsIdGenerator = new GroupsIdGenerator();

            var filter = new FinalBookingSheetOrderProductGroupCollectionFilterBuilder();
            // Same as GetProductGroupsAsync, except that the filter is restricted to Confirmed.
            filter.FilterFilledBookingSheetProductGroupsOnly(
                FilteredBookingSheetOrderProductsOnly.Confirmed);

            await CustomTaskScheduler.Schedule(() =>
            {
                var productGroups =
                    _finalOfficialBookingSheetOrder.ProductGroups;
                productGroups.LoadItems(filter);

                finalBookingSheetOrderProductGroups.AddRange(
                    productGroups.Select(finalBookingSheetOrderProductGroup =>
                        FinalOfficialBookingSheetOrderProductGroup.Create(finalBookingSheetOrderProductGroup,
                            BookingSheetDefinition,
                            groupsIdGenerator.GenerateFromGuid(
                                finalBookingSheetOrderProductGroup.GroupsId))));
            });

            return new CollectionPresenter<FinalOfficialBookingSheetOrderProductGroup>(
                finalBookingSheetOrderProductGroups);
        }

        #endregion

        public async Task<CollectionPresenter<BookingSheetOfficialPrintTemplate>>
            GetAvailablePrintTemplatesAsync()
        {
            var bookingSheetOfficialPrintTemplates = new List<BookingSheetOfficialPrintTemplate>();

            var filter = new BusinessLayer.PrintTemplates.PrintTemplateCollectionFilterBuilder();
            // Two filters are combined: official booking sheet templates only, and only formats
            // the current session reports as supported.
            filter.FilterBookingSheetOfficialPrintTemplates();
            filter.FilterSupportedPrintTemplateFormats(ApplicationSessionContext.Instance
                .SupportedPrintTemplateFormats);

            await CustomTaskScheduler.Schedule(() =>
            {
                var bookingSheetOfficialPrintTemplateCollection =
                    new BusinessLayer.PrintTemplates.PrintTemplateCollection();

                bookingSheetOfficialPrintTemplateCollection.LoadItems(filter);

                // The cast relies on the filter returning only official booking sheet templates;
                // any other type in the collection would make it throw InvalidCastException.
                bookingSheetOfficialPrintTemplates.AddRange(
                    bookingSheetOfficialPrintTemplateCollection.Select(printTemplate =>
                        new BookingSheetOfficialPrintTemplate((BusinessLayer.PrintTemplates
                            .BookingSheetOfficialPrintTemplate) printTemplate)));
            });

            return new CollectionPresenter<BookingSheetOfficialPrintTemplate>(
                bookingSheetOfficialPrintTemplates);
        }

        /// <summary>
        /// A final official order can always be printed, so no check is made and the task is
        /// already completed.
        /// </summary>
        public override Task<bool> CanPrintAsync()
        {
            return Task.FromResult(true);
        }

        public async Task<PrintFile> PrintAsync(BookingSheetOfficialPrintTemplate printTemplate,
            PrintEngineExportType printEngineExportType)
        {
            BusinessLayer.Infrastructure.Printing.PrintFile printFile = null;
            Exception exception = null;

            // Any exception from Print is caught inside the scheduled work and kept, so that it
            // can be thrown again on the caller's side after the await.
            await CustomTaskScheduler.Schedule(() =>
            {
                try
                {
                    printFile = _finalOfficialBookingSheetOrder.Print(
                        printTemplate.BlBookingSheetOfficialPrintTemplate,
                        (Ixritec.BusinessLayer.Infrastructure.Printing.PrintEngineExportType)printEngineExportType);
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

            // If Print returns no file, the caller receives null rather than an empty PrintFile.
            PrintFile result = null;
            if (printFile != null)
            {
                result = new PrintFile(printFile);
            }

            return result;
        }

        public async Task<CollectionPresenter<CustomerContact>> GetCustomerContactsAsync(string searchText = null)
        {
            // Delegates to the base class, and a null searchText is passed through unchanged.
            return await GetCustomerContacts(searchText);
        }


        /// <summary>
        /// Runs synchronously with no scheduler call, so a caller must already be in a context
        /// where business-layer loads are allowed. Both filters keep only unpaid items: groups
        /// first, then products inside each group.
        /// </summary>
        internal override decimal GetUnpaidConfirmedRebate()
        {
            var unPaidRebate = new decimal();
            var filterBuilder = new FinalBookingSheetOrderProductGroupCollectionFilterBuilder();
            filterBuilder.FilterUnPaidBookingSheetProductGroupsOnly();

            var filterProductBuilder = new FinalBookingSheetOrderProductCollectionFilterBuilder();
            filterProductBuilder.FilterUnPaidBookingSheetProductsOnly();

            // A cancelled order contributes nothing and returns 0.
            if (_finalOfficialBookingSheetOrder.CancelledDate == null)
            {
                var productGroups =
                    _finalOfficialBookingSheetOrder.ProductGroups;
                productGroups.LoadItems(filterBuilder);
                foreach (var productGroup in productGroups)
                {
                    var productCollection = productGroup.FinalOfficialBookingSheetOrderProducts;
                    productCollection.LoadItems(filterProductBuilder);
                    // A null product rebate counts as 0; for example, products with 10, null and 5
                    // add 15 to the total.
                    unPaidRebate += productCollection.Sum(x =>
                        x.ConfirmedRebate.GetValueOrDefault(decimal.Zero));
                }
            }

            return unPaidRebate;
        }

        #region Static methods

        /// <summary>
        /// Must be invoked on the scheduler because it reads business-layer references.
        /// InitBaseProperties runs first so that the base state is ready before this class's own
        /// properties are set.
        /// </summary>
        [SchedulerInvocationRequired]
        internal static FinalOfficialBookingSheetOrder Create(
            BusinessLayer.BookingSheets.Order.FinalOfficialBookingSheetOrder finalBookingSheetOrder,
            BusinessLayer.Customers.Customer customer)
        {
            var finalOfficialBookingSheetOrder = new FinalOfficialBookingSheetOrder(finalBookingSheetOrder, customer);
            finalOfficialBookingSheetOrder.InitBaseProperties();

            // Each nullable business reference is wrapped only when present; otherwise the
            // property stays null rather than holding an empty wrapper.
            finalOfficialBookingSheetOrder.Codelist1Value = finalBookingSheetOrder.Codelist1Value != null
                ? new CodelistItem(finalBookingSheetOrder.Codelist1Value)
                : null;
            finalOfficialBookingSheetOrder.Codelist2Value = finalBookingSheetOrder.Codelist2Value != null
                ? new CodelistItem(finalBookingSheetOrder.Codelist2Value)
                : null;
            finalOfficialBookingSheetOrder.Codelist3Value = finalBookingSheetOrder.Codelist3Value != null
                ? new CodelistItem(finalBookingSheetOrder.Codelist3Value)
                : null;
            finalOfficialBookingSheetOrder.Codelist4Value = finalBookingSheetOrder.Codelist4Value != null
                ? new CodelistItem(finalBookingSheetOrder.Codelist4Value)
                : null;
            finalOfficialBookingSheetOrder.Codelist5Value = finalBookingSheetOrder.Codelist5Value != null
                ? new CodelistItem(finalBookingSheetOrder.Codelist5Value)
                : null;
            finalOfficialBookingSheetOrder.Codelist6Value = finalBookingSheetOrder.Codelist6Value != null
                ? new CodelistItem(finalBookingSheetOrder.Codelist6Value)
                : null;
            finalOfficialBookingSheetOrder.FinalizedBy = finalBookingSheetOrder.FinalizedBy != null
                ? new User(finalBookingSheetOrder.FinalizedBy)
                : null;
            finalOfficialBookingSheetOrder.Activity =
                finalBookingSheetOrder.Activity != null
                    ? new CustomerActivity(finalBookingSheetOrder.Activity)
                    : null;
            finalOfficialBookingSheetOrder.CancelledBy = finalBookingSheetOrder.CancelledBy != null
                ? new User(finalBookingSheetOrder.CancelledBy)
                : null;

            return finalOfficialBookingSheetOrder;
        }

        /// <summary>
        /// Guards the cache: the dictionary is built and converted only while the list is null, so
        /// repeat calls cost nothing.
        /// </summary>
        private void LoadOfficialBookingSheetOrderDeliveryDateGroupsIfNeeded()
        {
            if (_officialBookingSheetOrderDeliveryDateGroups == null)
            {
                var productGroups = _finalOfficialBookingSheetOrder.ProductGroups;
                var deliveryDateGroups = FillDictionaryForOfficialBookingSheetOrderDeliveryDateProductGroups(productGroups);
                GenerateOfficialBookingSheetOrderDeliveryDateGrousFromDictionary(deliveryDateGroups);
            }
        }

        /// <summary>
        /// The outer key is the delivery date, wrapped so that a missing date can still be a key.
        /// The inner key is ProductGroupInternalId, so each product group appears at most once per
        /// date.
        /// </summary>
        private Dictionary<DateTimeWithNull, Dictionary<int, OfficialBookingSheetOrderDeliveryDateProductGroup>>
            FillDictionaryForOfficialBookingSheetOrderDeliveryDateProductGroups(
                BusinessLayer.BookingSheets.Order.FinalOfficialBookingSheetOrderProductGroupCollection productGroups)
        {
            var deliveryDateGroups =
                new Dictionary<DateTimeWithNull, Dictionary<int, OfficialBookingSheetOrderDeliveryDateProductGroup>>();
            // Shared across all product groups of the build so that every entry's id comes from
            // the same generator instance.
            var groupsIdGenerator = new GroupsIdGenerator();

            // Only filled confirmed product groups are loaded before the loop iterates them.
            LoadProductGroups(productGroups);

            foreach (var finalBookingSheetOrderProductGroup in productGroups)
            {
                FillProductGroup(finalBookingSheetOrderProductGroup, deliveryDateGroups, groupsIdGenerator);
            }

            return deliveryDateGroups;
        }

        /// <summary>
        /// Splits one product group into per-date entries and distributes its confirmed rebate and
        /// value. What each entry reports as deducted is subtracted from the group totals. After
        /// the loop the remainder goes to the entry with the latest date, so that the entries add
        /// back up to the group's figures.
        /// </summary>
        private void FillProductGroup(BusinessLayer.BookingSheets.Order.FinalOfficialBookingSheetOrderProductGroup
                finalBookingSheetOrderProductGroup,
            Dictionary<DateTimeWithNull, Dictionary<int, OfficialBookingSheetOrderDeliveryDateProductGroup>>
                deliveryDateGroups,
            GroupsIdGenerator groupsIdGenerator)
        {
            var productGroupInternalId = finalBookingSheetOrderProductGroup.ProductGroupInternalId;
            // ToArray takes a snapshot, so the loop below iterates a fixed array and not the
            // collection, which is loaded again later in
            // AddOfficialBookingSheetOrderDeliveryDateProductGroupIfNeeded.
            var finalBookingSheetOrderProducts =
                GetLoadedFinalBookingSheetOrderProductCollection(finalBookingSheetOrderProductGroup).ToArray();

            var confirmedValueToDivide = finalBookingSheetOrderProductGroup.ConfirmedValue.GetValueOrDefault();
            var otherThanProductRebateToDevide = finalBookingSheetOrderProductGroup.ConfirmedRebate.GetValueOrDefault();
            // Starts at the full group rebate; each deducted amount is subtracted from it, and
            // whatever is left is the correction applied at the end.
            var rebateDelta = otherThanProductRebateToDevide;

            // The cast to object makes this a plain reference null check. Rebates already carried
            // by product-less lines are removed from the pool that is shared among real products;
            // for example, a group rebate of 100 with 20 on such lines leaves 80.
            otherThanProductRebateToDevide -= finalBookingSheetOrderProducts
                .Where(x => (object) x.Product == null).Sum(x => x.ConfirmedRebate.GetValueOrDefault());

            var totalConfirmedQtyForDevidingRebate = new decimal();
            // The total quantity is needed only when there is a positive pool to share; otherwise
            // it stays 0 and is still passed to AddProduct.
            if (otherThanProductRebateToDevide > 0)
            {
                totalConfirmedQtyForDevidingRebate =
                    GetTotalConfirmedQty(finalBookingSheetOrderProducts, finalBookingSheetOrderProductGroup.Unit);
            }

            // Tracks the entry with the latest delivery date seen so far, which receives the final
            // corrections.
            DateTime? lastOrderDate = null;
            OfficialBookingSheetOrderDeliveryDateProductGroup lastOfficialBookingSheetOrderDeliveryDateProductGroup = null;

            foreach (var finalBookingSheetOrderProduct in finalBookingSheetOrderProducts)
            {
                var confirmedRebate =
                    finalBookingSheetOrderProduct.ConfirmedRebate.GetValueOrDefault(); // Or default is a must
                var confirmedQty = finalBookingSheetOrderProduct.ConfirmedQty.GetValueOrDefault();

                foreach (var finalBookingSheetDeliveryDate in GetLoadedFinalBookingSheetDeliveryDateCollection(
                    finalBookingSheetOrderProduct).ToArray())
                {
                    var deliveryDateGroup =
                        AddOfficialBookingSheetOrderDeliveryDateGroupIfNeeded(deliveryDateGroups,
                            finalBookingSheetDeliveryDate);
                    var officialBookingSheetOrderDeliveryDateProductGroup =
                        AddOfficialBookingSheetOrderDeliveryDateProductGroupIfNeeded(deliveryDateGroup,
                            productGroupInternalId, finalBookingSheetOrderProductGroup, groupsIdGenerator);

                    // Each entry line carries only the quantity of this one delivery date,
                    // expressed in the group's unit.
                    var officialBookingSheetOrderDeliveryDateProduct = OfficialBookingSheetOrderDeliveryDateProduct
                        .Create(finalBookingSheetOrderProduct,
                            BookingSheetDefinition, finalBookingSheetDeliveryDate.Quantity,
                            finalBookingSheetOrderProductGroup.Unit);

                    decimal rebateDeducted, confirmedValueDeducted;
                    // Lines with a product take a share of the remaining pool, based on the total
                    // confirmed quantity. Lines without a product carry their own rebate and
                    // quantity instead.
                    if (finalBookingSheetOrderProduct.Product != null) // Product
                    {
                        officialBookingSheetOrderDeliveryDateProductGroup.AddProduct(
                            officialBookingSheetOrderDeliveryDateProduct, otherThanProductRebateToDevide,
                            totalConfirmedQtyForDevidingRebate,
                            out rebateDeducted, out confirmedValueDeducted);
                    }
                    else
                    {
                        officialBookingSheetOrderDeliveryDateProductGroup
                            .AddProductWithProdcutRebateAndQty(officialBookingSheetOrderDeliveryDateProduct,
                                confirmedRebate,
                                confirmedQty,
                                out rebateDeducted, out confirmedValueDeducted);
                    }

                    // The amounts deducted are taken from the running remainders for both rebate
                    // and value.
                    rebateDelta -= rebateDeducted;
                    confirmedValueToDivide -= confirmedValueDeducted;

                    if (lastOrderDate != null)
                    {
                        // Because of <=, a later-visited entry with an equal date replaces the
                        // earlier one; for dates 1 Mar, 1 Feb, 1 Mar, the third entry wins. A null
                        // date makes the comparison false, so it never replaces a date that is
                        // already set.
                        if (lastOrderDate <= finalBookingSheetDeliveryDate.Date)
                        {
                            lastOrderDate = finalBookingSheetDeliveryDate.Date;
                            lastOfficialBookingSheetOrderDeliveryDateProductGroup =
                                officialBookingSheetOrderDeliveryDateProductGroup;
                        }
                    }
                    else
                    {
                        // Also reached while lastOrderDate is still null after a null-dated entry,
                        // so the next entry with a date takes over.
                        lastOrderDate = finalBookingSheetDeliveryDate.Date;
                        lastOfficialBookingSheetOrderDeliveryDateProductGroup =
                            officialBookingSheetOrderDeliveryDateProductGroup;
                    }
                }
            }

            // Null when no product had any delivery date, and then no correction is made.
            // Otherwise, for a group rebate of 100 with 99.99 deducted, the remaining 0.01 goes to
            // this entry.
            if (lastOfficialBookingSheetOrderDeliveryDateProductGroup != null)
            {
                lastOfficialBookingSheetOrderDeliveryDateProductGroup.UpdateConfirmedRebateByDelta(rebateDelta);
                lastOfficialBookingSheetOrderDeliveryDateProductGroup.UpdateConfirmedValueByDelta(
                    confirmedValueToDivide);
            }
        }

        /// <summary>
        /// Sums confirmed quantities in the group's unit, counting only lines that have both a
        /// product and a confirmed quantity.
        /// </summary>
        private decimal GetTotalConfirmedQty(
            IEnumerable<BusinessLayer.BookingSheets.Order.FinalOfficialBookingSheetOrderProduct>
                finalBookingSheetOrderProducts, string groupUnit)
        {
            var totalConfirmedQty = new decimal();
            foreach (var finalBookingSheetOrderProductGroup in finalBookingSheetOrderProducts)
            {
                if (finalBookingSheetOrderProductGroup.ConfirmedQty.HasValue &&
                    finalBookingSheetOrderProductGroup.Product != null)
                {
                    ProductPackage productPackage = null;
                    // Loads all packages of the product on each call and matches the group unit by
                    // package name.
                    var productPackageCollection = finalBookingSheetOrderProductGroup.Product.GetAllPackages();
                    productPackageCollection.LoadItems();
                    var blProductPackage = productPackageCollection.FirstOrDefault(x => x.Name == groupUnit);
                    if (blProductPackage != null)
                    {
                        productPackage = new ProductPackage(blProductPackage);
                    }

                    var confirmedQty = finalBookingSheetOrderProductGroup.ConfirmedQty.Value;
                    // A conversion happens only when the line's unit and a matching package both
                    // exist and have different ids; otherwise the quantity is used as it is.
                    if (finalBookingSheetOrderProductGroup.Unit != null && productPackage != null && finalBookingSheetOrderProductGroup.Unit.ProductPackageInternalId != productPackage.BlProductPackage.ProductPackageInternalId)
                    {
                        // Converts through piece counts; for example, 10 of a 6-piece unit into a
                        // 12-piece group package gives 10 × 6 / 12 = 5.
                        confirmedQty = finalBookingSheetOrderProductGroup.ConfirmedQty.Value *
                                       (decimal) finalBookingSheetOrderProductGroup.Unit.Qty / (decimal) productPackage.Qty;
                    }

                    totalConfirmedQty += confirmedQty;
                }
            }

            return totalConfirmedQty;
        }

        private OfficialBookingSheetOrderDeliveryDateProductGroup
            AddOfficialBookingSheetOrderDeliveryDateProductGroupIfNeeded(
                Dictionary<int, OfficialBookingSheetOrderDeliveryDateProductGroup> deliveryDateGroup,
                int productGroupInternalId,
                BusinessLayer.BookingSheets.Order.FinalOfficialBookingSheetOrderProductGroup
                    finalBookingSheetOrderProductGroup,
                GroupsIdGenerator groupsIdGenerator)
        {
            OfficialBookingSheetOrderDeliveryDateProductGroup deliveryDateProductGroup;
            // Reuses the entry when this product group already appears under the same date, so
            // quantities from several products accumulate in one entry.
            if (deliveryDateGroup.ContainsKey(productGroupInternalId))
            {
                deliveryDateProductGroup = deliveryDateGroup[productGroupInternalId];
            }
            else
            {
                var orderProductGroup = finalBookingSheetOrderProductGroup.FinalOfficialBookingSheetOrderProducts;
                // Loads the group's products without a filter, so the count includes every
                // product, not only confirmed ones. The flag is true when that count is exactly 1.
                orderProductGroup.LoadItems();
                var isSecondProductConcidered = orderProductGroup.Count() == 1;
                deliveryDateProductGroup = new OfficialBookingSheetOrderDeliveryDateProductGroup(
                    finalBookingSheetOrderProductGroup,
                    groupsIdGenerator.GenerateFromGuid(finalBookingSheetOrderProductGroup.GroupsId), isSecondProductConcidered);
                deliveryDateGroup.Add(productGroupInternalId, deliveryDateProductGroup);
            }

            return deliveryDateProductGroup;
        }

        private void LoadProductGroups(BusinessLayer.BookingSheets.Order.FinalOfficialBookingSheetOrderProductGroupCollection productGroups)
        {
            var filter = new FinalBookingSheetOrderProductGroupCollectionFilterBuilder();
            filter.FilterFilledBookingSheetProductGroupsOnly(
                FilteredBookingSheetOrderProductsOnly.Confirmed);
            // Filled groups with confirmed products only; unconfirmed groups never appear in the
            // delivery-date view.
            productGroups.LoadItems(filter);
        }

        private IEnumerable<BusinessLayer.BookingSheets.Order.FinalOfficialBookingSheetOrderProduct>
            GetLoadedFinalBookingSheetOrderProductCollection(
                BusinessLayer.BookingSheets.Order.FinalOfficialBookingSheetOrderProductGroup
                    finalBookingSheetOrderProductGroup)
        {
            var productCollection = finalBookingSheetOrderProductGroup.FinalOfficialBookingSheetOrderProducts;
            var filter = new FinalBookingSheetOrderProductCollectionFilterBuilder();
            // Within a group, only filled confirmed products are loaded.
            filter.FilterFilledBookingSheetOrderProductsOnly(
                FilteredBookingSheetOrderProductsOnly.Confirmed);
            productCollection.LoadItems(filter);
            return productCollection;
        }

        private static IEnumerable<BusinessLayer.BookingSheets.Order.FinalBookingSheetDeliveryDate>
            GetLoadedFinalBookingSheetDeliveryDateCollection(
                BusinessLayer.BookingSheets.Order.FinalOfficialBookingSheetOrderProduct
                    finalOfficialBookingSheetOrderProduct)
        {
            var finalBookingSheetDeliveryDateCollection = finalOfficialBookingSheetOrderProduct
                .DeliveryDates;
            // All delivery dates of the product are loaded, with no filter.
            finalBookingSheetDeliveryDateCollection.LoadItems();
            return finalBookingSheetDeliveryDateCollection;
        }

        private static Dictionary<int, OfficialBookingSheetOrderDeliveryDateProductGroup>
            AddOfficialBookingSheetOrderDeliveryDateGroupIfNeeded(
                Dictionary<DateTimeWithNull, Dictionary<int, OfficialBookingSheetOrderDeliveryDateProductGroup>>
                    deliveryDateGroups, BusinessLayer.BookingSheets.Order.FinalBookingSheetDeliveryDate finalBookingSheetDeliveryDate)
        {
            Dictionary<int, OfficialBookingSheetOrderDeliveryDateProductGroup> deliveryDateGroup;
            // The struct wrapper lets a null date serve as a key. Dictionary rejects a null key,
            // but a struct is never null, and its default value equality makes two wrappers with
            // the same date match.
            var dateTimeWithNull = new DateTimeWithNull(finalBookingSheetDeliveryDate.Date);
            if (deliveryDateGroups.ContainsKey(dateTimeWithNull))
            {
                deliveryDateGroup = deliveryDateGroups[dateTimeWithNull];
            }
            else
            {
                // The first delivery date seen for a day creates that day's inner dictionary.
                deliveryDateGroup = new Dictionary<int, OfficialBookingSheetOrderDeliveryDateProductGroup>();
                deliveryDateGroups.Add(dateTimeWithNull, deliveryDateGroup);
            }

            return deliveryDateGroup;
        }

        private void GenerateOfficialBookingSheetOrderDeliveryDateGrousFromDictionary(
            Dictionary<DateTimeWithNull, Dictionary<int, OfficialBookingSheetOrderDeliveryDateProductGroup>>
                deliveryDateGroups)
        {
            _officialBookingSheetOrderDeliveryDateGroups =
                new List<OfficialBookingSheetOrderDeliveryDateGroup>();
            // The dictionary's order is not relied on, because
            // GetProductGroupsGroupByDeliveryDateAsync sorts the resulting list.
            foreach (var deliveryDateGroup in deliveryDateGroups)
            {
                _officialBookingSheetOrderDeliveryDateGroups.Add(
                    new OfficialBookingSheetOrderDeliveryDateGroup(deliveryDateGroup.Key.DateTime,
                        new CollectionPresenter<OfficialBookingSheetOrderDeliveryDateProductGroup>(
                            deliveryDateGroup.Value.Values, deliveryDateGroup.Value.Count)));
            }
        }

        /// <summary>
        /// A value-type key around a nullable date, so that entries without a date are grouped
        /// together under one key.
        /// </summary>
        private struct DateTimeWithNull
        {
            internal DateTimeWithNull(DateTime? dateTime)
            {
                DateTime = dateTime;
            }

            internal DateTime? DateTime { get; }
        }

        #endregion
    }
}
