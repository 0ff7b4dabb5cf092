/*
 * Tests of order taking and of the business layer's internal pricing calculator, all on the shared
 * fixture database. Order tests seed a sales team with a market, a default wholesaler, order and
 * row types, products and TABID ranges, then open a trip. Within that trip they build a draft
 * through the presenters and check saving as draft and final, history, combo members, bulk
 * surcharges, ordered counts and the import template. Tests that add a global option delete its
 * config row in finally and restart clearing caches, so later tests see the default settings
 * again. Pricing tests build PricingCalculator by reflection, wait on its non-public
 * ManualDiscountsLoaded event through a TaskCompletionSource, and inspect its private fields after
 * Initialize, RequestManualDiscounts and CancelRunningOperations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.Core.Sync;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderScreenFlow;
using Ixritec.ApplicationLayer.Documents.Orders.RapidOrderTaking;
using Ixritec.ApplicationLayer.WorkingDay;
using Xunit;

namespace AndroidRemuiService.Tests
{
    /// <summary>
    /// Shares the fixture with the other tests of the collection and runs serially with them.
    /// </summary>
    [Collection(ApplicationLayerCollection.Name)]
    public class J23OrderTests
    {
        /// <summary>
        /// Answers each message of the import (and each field label) with its own name.
        /// </summary>
        public class MessageNames : DispatchProxy
        {
            /// <summary>
            /// The first four characters are dropped from whatever member is called, so
            /// get_ProductNotFoundErrorMessage yields ProductNotFoundErrorMessage, the text the
            /// upload test later reads from the exported sheet.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) => targetMethod.Name.Substring("get_".Length);
        }

        private readonly ApplicationLayerFixture _fixture;

        public J23OrderTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Writes an order header directly into the table, bypassing the presenters; the status is
        /// passed as text so the history test can seed one Created and one Storno order.
        /// </summary>
        private void InsertOrder(int id, int customerId, string status)
        {
            _fixture.Insert("Order_tab", ("ORD_TID", id), ("CUS_ID", customerId), ("ST_ID", 23000), ("USR_ID", ApplicationLayerFixture.UserId), ("ORD_IntType", "Order"),
                ("ORD_Status", status), ("ORD_OrderID", "J23-" + id), ("ORD_Flags", 0), ("ORD_Total", 12.5), ("ORD_ExternalyPriced", 0), ("ORD_LastChange", DateTime.Today.ToString("yyyy-MM-dd")));
        }

        /// <summary>
        /// Sales team <paramref name="id"/> of the user with its market (id + 1) and default
        /// wholesaler (id + 2), a standard order type and row type (key id) and orders outside a
        /// visit allowed; trip and order ids are numbered from id.
        /// </summary>
        internal static void InsertOrderingCustomer(ApplicationLayerFixture fixture, int id, string job)
        {
            // The user joins the team, so the team's customers and types are visible to the user.
            fixture.Insert("SalesTeam", ("ST_ID", id), ("ST_Name", job + " team"), ("ST_RealID", "ST" + id));
            fixture.Insert("User_TabST", ("USR_ID", ApplicationLayerFixture.UserId), ("ST_ID", id));
            fixture.Insert("Customer", ("CUS_ID", id + 1), ("CUS_INTTYPE", 1), ("CUS_Distrib", 0), ("CUS_Flags", 0), ("CUS_Name", job + " Market"), ("CUS_RealID", "C" + (id + 1)));
            // Marked as distributor and default distributor; the upload test expects this id + 2
            // customer as the draft's wholesaler.
            fixture.Insert("Customer", ("CUS_ID", id + 2), ("CUS_INTTYPE", 1), ("CUS_Distrib", 1), ("CUS_DefaultDistributor", 1), ("CUS_Flags", 0), ("CUS_Name", job + " Wholesaler"), ("CUS_RealID", "C" + (id + 2)));
            // Both customers are linked to the team.
            foreach (var customerId in new[] { id + 1, id + 2 })
            {
                fixture.Insert("CustomerST", ("CUS_ID", customerId), ("ST_ID", id), ("CST_Flags", 0), ("CST_HardListing", 0), ("CST_DocumentSignatureIsMandatory", 0), ("CST_DocumentPONumberIsMandatory", 0));
            }
            // Order type 210 with key id; tests pick it by this text, "<job> standard order".
            fixture.Insert("CodeList", ("CL_ID", 210), ("CL_KEY", id), ("CL_TParam", job + " standard order"), ("CL_Flags", 0));
            // A bare configuration element with only a version attribute.
            fixture.Insert("DocumentTypeConfiguration", ("CL_ID", 210), ("CL_KEY", id), ("DTC_Configuration", "<Configuration version=\"1.30\" />"));
            fixture.Insert("CodelistST", ("CL_ID", 210), ("CL_KEY", id), ("ST_ID", id));
            // Row type 822 with key id, linked to the team just after.
            fixture.Insert("CodeList", ("CL_ID", 822), ("CL_KEY", id), ("CL_TParam", job + " standard row"), ("CL_Flags", 0));
            fixture.Insert("CodelistST", ("CL_ID", 822), ("CL_KEY", id), ("ST_ID", id));
            // A global option with its ENABLED item, set in the global config.
            fixture.Insert("HamOptionDef", ("HOD_ID", id), ("HOD_Global", 1), ("HOD_IntID", "SR_CREATE_ORDER_OUTSIDE_VISIT"));
            fixture.Insert("HamOptionItemDef", ("HOD_ID", id), ("HOID_ID", id + 1), ("HOID_IntID", "SR_CREATE_ORDER_OUTSIDE_VISIT.ENABLED"), ("HOID_Default", 0));
            fixture.Insert("HamOptGlbConfig", ("HOD_ID", id), ("HOID_ID", id + 1));
            // TABID rows id and id + 1 give TRIP_ID and ORD_TID the range id to id + 99; each test
            // passes its own hundred, as in 23100 to 23199, so ranges do not overlap.
            fixture.Insert("TABID", ("TB_ID", id), ("DEV_ID", 1), ("TB_NAME", "TRIP_ID"), ("TB_MINID", id), ("TB_ACTUALID", id), ("TB_MAXID", id + 99));
            fixture.Insert("TABID", ("TB_ID", id + 1), ("DEV_ID", 1), ("TB_NAME", "ORD_TID"), ("TB_MINID", id), ("TB_ACTUALID", id), ("TB_MAXID", id + 99));
        }

        /// <summary>
        /// The layer starts anew clearing its caches, as after a synchronization, so it reads the
        /// global settings again.
        /// </summary>
        private static async Task RestartClearingCachesAsync()
        {
            // Stopping before starting is the order the restart needs; the second call's flags are
            // passed as given.
            var repository = new SynchronizationRepository();
            await repository.StopApplicationLayerAsync();
            await repository.StartApplicationLayerAsync(false, true);
        }

        /// <summary>
        /// Namespace prefix of the calculator types loaded by name below.
        /// </summary>
        private const string Calculators = "Ixritec.BusinessLayer.Infrastructure.Pricing.Calculators.";

        /// <summary>
        /// An internal type of the business layer (the order's pricing), built with its internal
        /// constructor.
        /// </summary>
        private static object CreateInternal(string typeName, params object[] args) =>
            Activator.CreateInstance(typeof(Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers.Database).Assembly.GetType(typeName), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);

        /// <summary>
        /// Looks up a non-public instance method by name alone, so the name must not be overloaded;
        /// if it is not found the lookup returns null and the call fails.
        /// </summary>
        private static object CallInternal(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);

        /// <summary>
        /// Only fields declared on the object's own runtime type are found, not private fields of a
        /// base class.
        /// </summary>
        private static FieldInfo InternalField(object target, string name) =>
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// A calculator built around a fresh PricingSettings, with no document yet.
        /// </summary>
        private static object CreatePricingCalculator() =>
            CreateInternal(Calculators + "PricingCalculator", CreateInternal("Ixritec.BusinessLayer.Infrastructure.Pricing.Settings.PricingSettings"));

        /// <summary>
        /// Closed over its first argument, so as a delegate it takes sender and args like the
        /// event's handler; TrySetResult keeps later raises from throwing once the task is done.
        /// </summary>
        private static void SetLoaded(TaskCompletionSource<object> loaded, object sender, EventArgs args) => loaded.TrySetResult(args);

        /// <summary>
        /// Completes with the next manual discounts the calculator hands out.
        /// </summary>
        private static Task<object> ManualDiscountsLoaded(object calculator)
        {
            var loaded = new TaskCompletionSource<object>();
            // The event is non-public, so its add method is fetched with nonPublic set to true.
            var loadedEvent = calculator.GetType().GetEvent("ManualDiscountsLoaded", BindingFlags.Instance | BindingFlags.NonPublic);
            // The handler is never removed: each call adds one more, and handlers whose task is
            // already complete ignore later raises.
            loadedEvent.GetAddMethod(true).Invoke(calculator, new object[] { Delegate.CreateDelegate(loadedEvent.EventHandlerType, loaded, typeof(J23OrderTests).GetMethod(nameof(SetLoaded), BindingFlags.Static | BindingFlags.NonPublic)) });
            return loaded.Task;
        }

        [Fact]
        public async Task OrderHistoryOfACustomerHoldsItsSentOrders()
        {
            // Helper from the draft-and-permission tests.
            var customer = await J46DraftAndPermissionTests.InsertCustomerAsync(_fixture, 23001, 23000);
            // Two orders of customer 23001; only the Created one is expected in the history, not
            // the Storno one.
            InsertOrder(23001, 23001, "Created");
            InsertOrder(23002, 23001, "Storno");

            var history = await (await customer.GetFinalOrdersListPresenterAsync()).GetAllFinalOrdersAsync();

            var order = Assert.Single(history);
            Assert.Equal(23001, order.OrderInternalId);
            Assert.Equal("J23-23001", order.OrderNumber);
        }

        [Fact]
        public async Task AnOrderCreatedOutsideAVisitIsSavedAsDraftThenSent()
        {
            J46DraftAndPermissionTests.AllowAll(_fixture);
            InsertOrderingCustomer(_fixture, 23100, "J23");
            // A third TABID row, 23102, for ORD_OrderID in the same range as the other two from
            // InsertOrderingCustomer.
            _fixture.Insert("TABID", ("TB_ID", 23102), ("DEV_ID", 1), ("TB_NAME", "ORD_OrderID"), ("TB_MINID", 23100), ("TB_ACTUALID", 23100), ("TB_MAXID", 23199));
            // One product at price 2 with a PCS packaging of quantity 1 and a barcode, all on team
            // 23100.
            _fixture.Insert("Product", ("prd_id", 23100), ("prd_realid", "P23100"), ("prd_name", "J23 Water"), ("prd_price", 2), ("prd_flags", 0), ("prd_comboproduct", 0), ("PRD_BarcodeDefault", 0), ("PRD_DefaultPackagingUnit", "PCS"));
            _fixture.Insert("ProductST", ("PRD_ID", 23100), ("ST_ID", 23100), ("PST_Flags", 0));
            _fixture.Insert("ProdPackU", ("PPU_ID", 23100), ("PRD_ID", 23100), ("PPU_Name", "PCS"), ("PPU_Qty", 1m));
            _fixture.Insert("ProdBarCode", ("PRD_ID", 23100), ("PRDBC_ID", "2310000000001"));
            _fixture.Restart();
            var customer = await J46DraftAndPermissionTests.GetCustomerAsync(23101);
            await new TripPresenter().StartNewTripAsync();
            try
            {
                var orders = await customer.GetOrdersPresenterAsync();
                // The order type is picked by the codelist text seeded in InsertOrderingCustomer.
                var type = (await orders.GetAvailableOrderTypesAsync()).Single(x => x.Value == "J23 standard order");
                var typeSTData = (await orders.GetAvailableOrderTypesSTDataForNewDraftAsync(type)).Single();
                var draft = await orders.CreateNewOrderDraftAsync(typeSTData);
                await draft.SetIdentifierAsync("J23 PO 1");
                Assert.Equal(OrderInitializationScreenType.OrderRows, await draft.GetOrderInitializationScreenTypeAsync());
                Assert.Equal(OrderFinalizationScreenType.CheckoutOnly, await draft.GetOrderFinalizationScreenTypeAsync());
                Assert.True(await draft.GetDisplayOrderTotalValueIsAllowedAsync());
                // 23102 is the id + 2 customer seeded as default wholesaler.
                Assert.Equal(23102, (await draft.GetWholesalerAsync()).CustomerInternalId);
                Assert.Single(Assert.Single((await draft.GetAvailableFieldsAsync()).FieldGroups).Fields);
                var product = (OrderProductAggregated)Assert.Single(await (await draft.GetAvailableProductsAsync()).GetProductCollectionAsync(0, 10));
                var items = product.GetEditableOrderItemListPresenter();
                // A first row with quantity 3.
                var item = await items.CreateNewEditableOrderItemAsync((await items.GetAvailableTypesAsync()).First(), 3, null);
                // The timeout makes a stuck discount load fail the test instead of hanging it.
                Assert.Empty(await item.GetApplicableManualDiscountsAsync().WaitAsync(TimeSpan.FromSeconds(30)));
                Assert.True(await items.GetDisplayAppliedDiscountValueIsAllowedAsync());
                draft.OrderBarcodeScanner.StartBarcodeScanning();
                // Scanning the product's barcode raises the existing row's quantity from 3 to 4
                // rather than adding a row.
                ApplicationSessionContext.Instance.BarcodeScanner.SetScannedBarcode("2310000000001");
                // Scanning stops only after all pending scan operations have finished.
                await draft.OrderBarcodeScanner.WaitForAllOperationFinishedAsync();
                draft.OrderBarcodeScanner.StopBarcodeScanning();
                Assert.Equal(4, item.Quantity);
                Assert.Equal(product.UniqueIdentifier, Assert.Single(await (await draft.GetOrderedProductsAsync()).GetProductCollectionAsync(0, 10)).UniqueIdentifier);
                var template = await _fixture.Context.ExcelWorkbookFactory.CreateAsync(await draft.GetImportTemplateAsync());
                var rows = (await template.GetWorksheetsAsync()).Single(x => x.Name == "RapidOrderTaking");
                // The template's header has Product ID in row 1, column 1.
                Assert.Equal("Product ID", (await rows.ReadCellValueAsync(1, 1)).EvaluateAsString());
                // Row 2 gets the unknown product J23-NONE with 1 and PCS in columns 2 and 3.
                await rows.WriteStringAsync(2, 1, "J23-NONE");
                await rows.WriteStringAsync(2, 2, "1");
                await rows.WriteStringAsync(2, 3, "PCS");
                var upload = await template.Save(_fixture.Context.TempFolder, "J23 upload.xlsx");
                var messages = DispatchProxy.Create<IRapidOrderTakingMessageFormatter, MessageNames>();
                // The same proxy formats the messages for both import and export; the import
                // result is expected to be valid as a file despite the unknown product.
                var export = await draft.SaveOrderUploadResultsAsync((ExcelValidImportResult)await draft.GetImportOrderResultsAsync(upload, messages), messages);
                var exported = (await (await _fixture.Context.ExcelWorkbookFactory.CreateAsync(export)).GetWorksheetsAsync()).Single(x => x.Name == "RapidOrderTaking");
                Assert.Equal("J23-NONE", (await exported.ReadCellValueAsync(2, 1)).EvaluateAsString());
                // Column 5 of row 2 carries the proxy's message name for the unknown product.
                Assert.Equal("ProductNotFoundErrorMessage", (await exported.ReadCellValueAsync(2, 5)).EvaluateAsString());
                var failed = await draft.GetOrderSaveAsDraftValidationResultsAsync();
                // Results are mapped to text, so a failure message shows which validations failed.
                Assert.Empty(failed.Select(x => x.Type + " " + x.Identification + " " + x.CustomValidationText));
                await draft.SaveAsDraftAsync();

                // After saving, the customer has exactly this draft.
                var saved = Assert.Single(await (await customer.GetOrdersPresenterAsync()).GetOrderDraftsAsync());
                Assert.Equal(draft.OrderInternalId, saved.OrderInternalId);
                // Saving as final keeps the draft's internal id, moves the order into the history
                // and leaves no draft.
                var final = await draft.SaveAsFinalAsync();
                Assert.Equal(draft.OrderInternalId, final.OrderInternalId);
                Assert.Contains(await (await customer.GetFinalOrdersListPresenterAsync()).GetAllFinalOrdersAsync(), x => x.OrderInternalId == final.OrderInternalId);
                Assert.Empty(await (await customer.GetOrdersPresenterAsync()).GetOrderDraftsAsync());

                // In quick entry mode a bulk change gives every product of the list a row, and the
                // draft lists the changed copy.
                _fixture.Insert("HamOptionDef", ("HOD_ID", 23110), ("HOD_Global", 1), ("HOD_IntID", "GB_ORDER_SCREEN_MODE"));
                _fixture.Insert("HamOptionItemDef", ("HOD_ID", 23110), ("HOID_ID", 23111), ("HOID_IntID", "GB_ORDER_SCREEN_MODE.QUICK_ENTRY"), ("HOID_Default", 0));
                _fixture.Insert("HamOptGlbConfig", ("HOD_ID", 23110), ("HOID_ID", 23111));
                // The quick entry option takes effect only after the restart clears the caches.
                await RestartClearingCachesAsync();
                orders = await (await J46DraftAndPermissionTests.GetCustomerAsync(23101)).GetOrdersPresenterAsync();
                var quickDraft = await orders.CreateNewOrderDraftAsync((await orders.GetAvailableOrderTypesSTDataForNewDraftAsync((await orders.GetAvailableOrderTypesAsync()).Single(x => x.Value == "J23 standard order"))).Single());
                // With quick entry the available products come as a
                // QuickOrderProductListPresenter.
                var list = (QuickOrderProductListPresenter)await quickDraft.GetAvailableProductsAsync();
                Assert.Single(await list.GetProductCollectionAsync(0, 10));
                var bulkEdit = list.CreateOrderProductItemBulkEditPresenter(DispatchProxy.Create<IOrderItemFieldLabelFormatter, MessageNames>());
                // The bulk edit has a single field, an integer, set to 5.
                await ((IntegerEditableField)(await bulkEdit.GetFieldsAsync()).Values.Single()).SetValueAsync(5);
                // An empty list is passed, yet every product gets a row.
                var copy = await bulkEdit.UpdateAllAsync(new List<OrderProductItemBase>());
                // The draft's available products are replaced by the returned copy itself.
                Assert.Same(copy, quickDraft.AvailableProducts);
                var row = (OrderProductItemBase)Assert.Single(await copy.GetProductCollectionAsync(0, 10));
                Assert.Equal(5, (await row.GetEditableOrderItemAsync()).Quantity);
                // Reverting discards the quick draft, so it does not stay saved.
                await quickDraft.RevertChangesAsync();
            }
            finally
            {
                await new TripPresenter().EndCurrentTripAsync();
                // The quick entry config is deleted and the caches cleared again, even on failure,
                // so later tests get the default screen mode.
                JobServer.Execute(_fixture.DatabasePath, ApplicationLayerFixture.Key, "delete from HamOptGlbConfig where HOD_ID = 23110");
                await RestartClearingCachesAsync();
            }
        }

        /// <summary>
        /// A combo's members go to the final order with its row, also when an earlier row was
        /// removed, so the temporary and final row numbers differ.
        /// </summary>
        [Fact]
        public async Task AComboKeepsItsMembersWhenAnEarlierRowWasRemoved()
        {
            J46DraftAndPermissionTests.AllowAll(_fixture);
            InsertOrderingCustomer(_fixture, 23200, "J23C");
            _fixture.Insert("TABID", ("TB_ID", 23202), ("DEV_ID", 1), ("TB_NAME", "ORD_OrderID"), ("TB_MINID", 23200), ("TB_ACTUALID", 23200), ("TB_MAXID", 23299));
            // 23201 is the combo; 23200 and 23202 are plain products.
            foreach (var (id, combo) in new[] { (23200, 0), (23201, 1), (23202, 0) })
            {
                _fixture.Insert("Product", ("prd_id", id), ("prd_realid", "P" + id), ("prd_name", "J23C " + id), ("prd_price", 2), ("prd_flags", 0), ("prd_comboproduct", combo), ("PRD_BarcodeDefault", 0), ("PRD_DefaultPackagingUnit", "PCS"));
                _fixture.Insert("ProdPackU", ("PPU_ID", id), ("PRD_ID", id), ("PPU_Name", "PCS"), ("PPU_Qty", 1m));
            }
            // Only 23200 and 23201 are linked to the team; 23202 enters the order only as the
            // combo's member.
            _fixture.Insert("ProductST", ("PRD_ID", 23200), ("ST_ID", 23200), ("PST_Flags", 0));
            _fixture.Insert("ProductST", ("PRD_ID", 23201), ("ST_ID", 23200), ("PST_Flags", 0));
            // The combo holds 2 PCS of 23202.
            _fixture.Insert("ComboProductMember", ("CPRD_ParentProductID", 23201), ("CPRD_MemberProductID", 23202), ("CPRD_QTY", 2m), ("CPRD_Unit", "PCS"));
            _fixture.Restart();
            await new TripPresenter().StartNewTripAsync();
            try
            {
                var orders = await (await J46DraftAndPermissionTests.GetCustomerAsync(23201)).GetOrdersPresenterAsync();
                var draft = await orders.CreateNewOrderDraftAsync((await orders.GetAvailableOrderTypesSTDataForNewDraftAsync((await orders.GetAvailableOrderTypesAsync()).Single(x => x.Value == "J23C standard order"))).Single());
                var products = (await (await draft.GetAvailableProductsAsync()).GetProductCollectionAsync(0, 10)).Cast<OrderProductAggregated>().ToList();
                var waterItems = products.Single(x => x.ProductInternalId == 23200).GetEditableOrderItemListPresenter();
                // Water is ordered first, so the combo takes the second temporary row.
                var water = await waterItems.CreateNewEditableOrderItemAsync((await waterItems.GetAvailableTypesAsync()).First(), 1, null);
                var comboItems = products.Single(x => x.ProductInternalId == 23201).GetEditableOrderItemListPresenter();
                await comboItems.CreateNewEditableOrderItemAsync((await comboItems.GetAvailableTypesAsync()).First(), 1, null);
                // Removing water leaves the combo as row 1 of the final order while it was row 2
                // as a draft.
                await waterItems.RemoveEditableOrderItemAsync(water);

                var final = await draft.SaveAsFinalAsync();

                // The combo's member must be stored under final row 1; Scalar returns the value as
                // text.
                Assert.Equal("23202", JobServer.Scalar(_fixture.DatabasePath, ApplicationLayerFixture.Key, "select PRD_ID from OrderRowComboMember where ORD_TID = " + final.OrderInternalId + " and ORDR_ID = 1"));
            }
            finally
            {
                await new TripPresenter().EndCurrentTripAsync();
            }
        }

        [Fact]
        public async Task ABulkSurchargeValueIsStoredAsASurcharge()
        {
            J46DraftAndPermissionTests.AllowAll(_fixture);
            InsertOrderingCustomer(_fixture, 23300, "J23S");
            _fixture.Insert("Product", ("prd_id", 23300), ("prd_realid", "P23300"), ("prd_name", "J23S Juice"), ("prd_price", 2), ("prd_flags", 0), ("prd_comboproduct", 0), ("PRD_BarcodeDefault", 0), ("PRD_DefaultPackagingUnit", "PCS"));
            _fixture.Insert("ProductST", ("PRD_ID", 23300), ("ST_ID", 23300), ("PST_Flags", 0));
            _fixture.Insert("ProdPackU", ("PPU_ID", 23300), ("PRD_ID", 23300), ("PPU_Name", "PCS"), ("PPU_Qty", 1m));
            // A discount on all products with a price of 0, linked to the team just after.
            _fixture.Insert("ProdDiscount", ("PRDD_ID", 23300), ("PRDD_INTTYPE", 1), ("PRDD_FLAGS", 12), ("PRDD_Desc", "J23S surcharge"), ("PRDD_ProductAssignment", "AllProducts"), ("PRDD_OtherLimitation", -10m), ("PRDD_Price", 0m));
            _fixture.Insert("ProdDiscountST", ("PRDD_ID", 23300), ("ST_ID", 23300));
            // GB_PRCDATE set to CREATION_DATE globally, deleted again in finally.
            _fixture.Insert("HamOptionDef", ("HOD_ID", 23310), ("HOD_Global", 1), ("HOD_IntID", "GB_PRCDATE"));
            _fixture.Insert("HamOptionItemDef", ("HOD_ID", 23310), ("HOID_ID", 23311), ("HOID_IntID", "GB_PRCDATE.CREATION_DATE"), ("HOID_Default", 0));
            _fixture.Insert("HamOptGlbConfig", ("HOD_ID", 23310), ("HOID_ID", 23311));
            await RestartClearingCachesAsync();
            await new TripPresenter().StartNewTripAsync();
            try
            {
                var orders = await (await J46DraftAndPermissionTests.GetCustomerAsync(23301)).GetOrdersPresenterAsync();
                var draft = await orders.CreateNewOrderDraftAsync((await orders.GetAvailableOrderTypesSTDataForNewDraftAsync((await orders.GetAvailableOrderTypesAsync()).Single(x => x.Value == "J23S standard order"))).Single());
                var product = (OrderProductAggregated)Assert.Single(await (await draft.GetAvailableProductsAsync()).GetProductCollectionAsync(0, 10));
                var items = product.GetEditableOrderItemListPresenter();
                var item = await items.CreateNewEditableOrderItemAsync((await items.GetAvailableTypesAsync()).First(), 1, null);
                // A bulk update covering only this one product.
                var bulk = draft.CreateManualDiscountBulkUpdateOrderProducts(new[] { product });
                var type = Assert.Single(await bulk.GetAvailableOrderItemTypesAsync());
                ((BulkUpdateApplicableManualValueDiscount)Assert.Single(type.AplicableManualDiscounts)).ValueDiscount = 5;

                // Applies the 5 set on the single applicable manual discount of the single item
                // type.
                await bulk.ApplyManualDiscountAsync(type);

                // The item ends with one manual value discount of 5.
                var surcharge = (ApplicableManualValueDiscount)Assert.Single(await item.GetApplicableManualDiscountsAsync().WaitAsync(TimeSpan.FromSeconds(30)));
                Assert.Equal(5, surcharge.ValueDiscount);
                // Reverting leaves no saved draft behind.
                await draft.RevertChangesAsync();
            }
            finally
            {
                await new TripPresenter().EndCurrentTripAsync();
                JobServer.Execute(_fixture.DatabasePath, ApplicationLayerFixture.Key, "delete from HamOptGlbConfig where HOD_ID = 23310");
                await RestartClearingCachesAsync();
            }
        }

        /// <summary>
        /// A row removed on the ordered list of a standard order lowers the ordered count, also
        /// when the available list was built anew since the row was ordered.
        /// </summary>
        [Fact]
        public async Task ARowRemovedOnTheOrderedListLowersTheOrderedCount()
        {
            J46DraftAndPermissionTests.AllowAll(_fixture);
            InsertOrderingCustomer(_fixture, 23400, "J23R");
            _fixture.Insert("Product", ("prd_id", 23400), ("prd_realid", "P23400"), ("prd_name", "J23R Tea"), ("prd_price", 2), ("prd_flags", 0), ("prd_comboproduct", 0), ("PRD_BarcodeDefault", 0), ("PRD_DefaultPackagingUnit", "PCS"));
            _fixture.Insert("ProdPackU", ("PPU_ID", 23400), ("PRD_ID", 23400), ("PPU_Name", "PCS"), ("PPU_Qty", 1m));
            _fixture.Insert("ProductST", ("PRD_ID", 23400), ("ST_ID", 23400), ("PST_Flags", 0));
            _fixture.Restart();
            await new TripPresenter().StartNewTripAsync();
            try
            {
                var orders = await (await J46DraftAndPermissionTests.GetCustomerAsync(23401)).GetOrdersPresenterAsync();
                var draft = await orders.CreateNewOrderDraftAsync((await orders.GetAvailableOrderTypesSTDataForNewDraftAsync((await orders.GetAvailableOrderTypesAsync()).Single(x => x.Value == "J23R standard order"))).Single());
                var product = (OrderProductAggregated)Assert.Single(await (await draft.GetAvailableProductsAsync()).GetProductCollectionAsync(0, 10));
                var items = product.GetEditableOrderItemListPresenter();
                await items.CreateNewEditableOrderItemAsync((await items.GetAvailableTypesAsync()).First(), 1, null);
                // One row ordered gives a count of 1.
                Assert.Equal(1, await draft.GetOrderedItemsCountAsync());
                // Rebuilding the available list after the row was ordered is the case this test
                // covers.
                await draft.GetAvailableProductsAsync();
                var row = (OrderProductAggregated)Assert.Single(await (await draft.GetAllOrderedProductsAsync()).GetProductCollectionAsync(0, 10));
                // Subscribed before the removal so the count change cannot be missed; only the
                // first count is kept.
                var countChanged = new TaskCompletionSource<int>();
                draft.OrderedItemsCountChanged += (sender, e) => countChanged.TrySetResult(e.CurrentCount);

                var rowItems = row.GetEditableOrderItemListPresenter();
                // Removes the only item of that row from the ordered list.
                await rowItems.RemoveEditableOrderItemAsync(Assert.Single(await rowItems.GetEditableOrderItemsAsync()));

                // The count must drop to 0 within ten seconds.
                Assert.Equal(0, await countChanged.Task.WaitAsync(TimeSpan.FromSeconds(10)));
                await draft.RevertChangesAsync();
            }
            finally
            {
                await new TripPresenter().EndCurrentTripAsync();
            }
        }

        /// <summary>
        /// Pricing: a manual discount load that fails (a row whose id is no number) ends only that
        /// load; the next request is still loaded.
        /// </summary>
        [Fact]
        public async Task AFailedManualDiscountLoadLeavesTheNextRequestLoaded()
        {
            var calculator = CreatePricingCalculator();
            // Subscribed before Initialize so the load it starts cannot finish unseen.
            var loaded = ManualDiscountsLoaded(calculator);
            CallInternal(calculator, "Initialize", CreateInternal("Ixritec.BusinessLayer.Infrastructure.Pricing.Settings.DocumentSettings"));
            // Initialize's own manual discount load must end first.
            await loaded.WaitAsync(TimeSpan.FromSeconds(30));
            // A row item built with the id "J23", which is no number.
            CallInternal(calculator, "RequestManualDiscounts", CreateInternal(Calculators + "ManualDiscountPricingRowItem", "J23"));
            // The private field holds the task of the load just started.
            var failed = (Task)InternalField(calculator, "_actualTaskManualDiscounts").GetValue(calculator);
            // That load faults with a FormatException.
            await Assert.ThrowsAsync<FormatException>(() => failed.WaitAsync(TimeSpan.FromSeconds(30)));

            // A fresh subscription, since the first task has already completed.
            loaded = ManualDiscountsLoaded(calculator);
            // A request with null, made after the failed one, must still be loaded.
            CallInternal(calculator, "RequestManualDiscounts", new object[] { null });

            await loaded.WaitAsync(TimeSpan.FromSeconds(30));
        }

        /// <summary>
        /// Pricing: a manual discount request made after the running load has emptied its queue,
        /// but before that load has ended, is loaded.
        /// </summary>
        [Fact]
        public async Task AManualDiscountRequestMadeAsTheRunningLoadEndsIsLoaded()
        {
            var calculator = CreatePricingCalculator();
            var loaded = ManualDiscountsLoaded(calculator);
            CallInternal(calculator, "Initialize", CreateInternal("Ixritec.BusinessLayer.Infrastructure.Pricing.Settings.DocumentSettings"));
            await loaded.WaitAsync(TimeSpan.FromSeconds(30));
            // The load that emptied the queue is kept running, as between its last dequeue and its end.
            var task = InternalField(calculator, "_actualTaskManualDiscounts");
            // A TaskCompletionSource of the field's task result type, never completed, so the
            // field holds a load that looks as if it is still running.
            var running = Activator.CreateInstance(typeof(TaskCompletionSource<>).MakeGenericType(task.FieldType.GetGenericArguments()));
            // Replaces the finished load's task with the pending one.
            task.SetValue(calculator, running.GetType().GetProperty("Task").GetValue(running));

            loaded = ManualDiscountsLoaded(calculator);
            CallInternal(calculator, "RequestManualDiscounts", new object[] { null });

            // The request must be loaded within ten seconds although the field shows a running
            // load.
            await loaded.WaitAsync(TimeSpan.FromSeconds(10));
        }

        /// <summary>
        /// Pricing: a new document after an item-only cancel stops the previous document's
        /// initialization and manual discount loading, as it does without that cancel.
        /// </summary>
        [Fact]
        public void ANewDocumentAfterAnItemOnlyCancelStopsThePreviousDocumentsLoading()
        {
            var calculator = CreatePricingCalculator();
            var documentSettings = CreateInternal("Ixritec.BusinessLayer.Infrastructure.Pricing.Settings.DocumentSettings");
            // Initialize sets the calculator's cancel token source.
            CallInternal(calculator, "Initialize", documentSettings);
            // A reference to the first document's token source, checked at the end.
            var previous = InternalField(calculator, "_cancelTokenSource").GetValue(calculator);
            // The true argument asks for the item-only cancel.
            CallInternal(calculator, "CancelRunningOperations", true);

            // A second document is initialized on the same calculator.
            CallInternal(calculator, "Initialize", documentSettings);

            // Both non-public cancellation flags must be set on the first document's token source,
            // for initialization and for manual discounts.
            Assert.True((bool)previous.GetType().GetProperty("IsCancellationInitializeRequested", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(previous));
            Assert.True((bool)previous.GetType().GetProperty("IsCancellationManualDiscountsRequested", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(previous));
        }
    }
}
