/*
 * Integration tests for the campaign presenters, run against the shared ApplicationLayerFixture
 * database. Each test seeds campaign rows (MarkAct with its groups, rows and condition groups) and
 * products through _fixture.Insert. It then walks the presenter chain, from the current user or
 * from a customer's new order draft, down to the campaign list and a campaign's order wizard. The
 * tests that build an order draft seed a customer first and restart the fixture before loading it.
 * They open a trip before the draft, revert the draft before the end, and close the trip in a
 * finally block, so a failed assertion still ends the trip.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Campaigns;
using Ixritec.ApplicationLayer.Campaigns.Data;
using Ixritec.ApplicationLayer.Campaigns.Data.Filters;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Documents.Orders.Filters;
using Ixritec.ApplicationLayer.WorkingDay;
using Xunit;

namespace AndroidRemuiService.Tests
{
    /// <summary>
    /// The xUnit collection gives this class the one ApplicationLayerFixture instance shared by the
    /// collection, so rows inserted here stay visible to the other tests that use it.
    /// </summary>
    [Collection(ApplicationLayerCollection.Name)]
    public class J24CampaignTests
    {
        /// <summary>
        /// Shared fixture: it holds the database the rows are inserted into, and the application
        /// context the presenters are read from.
        /// </summary>
        private readonly ApplicationLayerFixture _fixture;

        public J24CampaignTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Seeds a campaign that lasts from start to end as an instore period, in yyyy-MM-dd text.
        /// It also adds one MarkActRow and one product, both with the campaign's own id, so each
        /// campaign gets a product of its own. Unlike the later tests, it sets no wizard groups and
        /// MA_Flags stays 0.
        /// </summary>
        private void InsertCampaign(int id, string name, DateTime start, DateTime end)
        {
            _fixture.Insert("MarkAct", ("MA_ID", id), ("MA_Name", name), ("MA_Type", 1), ("MA_Flags", 0), ("MA_ScaledCampaign", 0), ("MA_AssignedToSubterritories", 0), ("MA_FulfillmentUsage", "OneGroup"), ("MA_ConditionsMetBy", "EitherGroup"),
                ("MA_InstorePeriodStart", start.ToString("yyyy-MM-dd")), ("MA_InstorePeriodEnd", end.ToString("yyyy-MM-dd")));
            _fixture.Insert("MarkActRow", ("MA_ID", id), ("PRD_ID", id));
            _fixture.Insert("Product", ("prd_id", id), ("prd_realid", "P" + id), ("prd_name", "J24 product " + id), ("prd_flags", 0), ("prd_comboproduct", 0), ("PRD_BarcodeDefault", 0));
        }

        /// <summary>
        /// The user's campaign list holds only campaigns whose period runs in the coming days,
        /// while the count also includes campaigns that the list leaves out.
        /// </summary>
        [Fact]
        public async Task CampaignListHoldsTheCampaignsRunningInTheComingDays()
        {
            J46DraftAndPermissionTests.AllowAll(_fixture);
            // Runs from three days back to three days ahead, so today lies inside the period.
            InsertCampaign(24001, "J24 Summer", DateTime.Today.AddDays(-3), DateTime.Today.AddDays(3));
            // Starts a year from today and lasts a week, far outside any few-day window.
            InsertCampaign(24002, "J24 Next year", DateTime.Today.AddYears(1), DateTime.Today.AddYears(1).AddDays(7));

            var presenter = await _fixture.Context.CurrentUser.GetCampaignsPresenterAsync();
            var campaigns = await (await presenter.GetCampaignListPresenterAsync()).GetCampaignCollectionAsync();

            Assert.Contains(campaigns, x => x.Name == "J24 Summer");
            Assert.DoesNotContain(campaigns, x => x.Name == "J24 Next year");
            // Checked with >= 2 rather than an exact count, because the shared database also holds
            // campaigns that other tests in this class insert.
            Assert.True(await presenter.CountAllCampaignAsync() >= 2);
        }

        /// <summary>
        /// Setting the time-range filter to the same new value twice must still be reported as a
        /// filter change.
        /// </summary>
        [Fact]
        public async Task ATimeRangeChosenTwiceIsStillAFilterChange()
        {
            J46DraftAndPermissionTests.AllowAll(_fixture);
            var presenter = await _fixture.Context.CurrentUser.GetCampaignsPresenterAsync();
            var filters = await presenter.GetAvailableFiltersAsync();
            var period = filters.OfType<CampaignTimePeriodWithCampaignTypesFilter>().Single();
            // Picks whichever of TwoDays and ThreeDays differs from the current value, so the
            // first assignment is a real change whatever the default is. For example, a default of
            // TwoDays gives ThreeDays.
            var range = period.Value.TimeRange == CampaignDisplayedDaysType.TwoDays ? CampaignDisplayedDaysType.ThreeDays : CampaignDisplayedDaysType.TwoDays;

            period.Value.TimeRange = range;
            // The repeat assigns a value equal to the one just set; the assertion checks that this
            // does not cancel the change recorded by the first assignment.
            period.Value.TimeRange = range;

            Assert.True(presenter.WasChangeSomeFilter(filters));
        }

        /// <summary>
        /// Two campaigns whose condition groups both have MACG_ID 1 must each keep their own group
        /// on the order items they produce.
        /// </summary>
        [Fact]
        public async Task ItemsOfTwoCampaignsWhoseConditionGroupsShareAnIdKeepTheirOwnCampaignsGroup()
        {
            J46DraftAndPermissionTests.AllowAll(_fixture);
            // Seeds the customer and sales team 24200 under the prefix "J24G". The test later
            // loads customer 24201 and picks the order type "J24G standard order".
            J23OrderTests.InsertOrderingCustomer(_fixture, 24200, "J24G");
            // Group ids are counted per campaign, so both campaigns have a condition group 1.
            foreach (var (id, name) in new[] { (24210, "J24 Tea"), (24220, "J24 Coffee") })
            {
                // These campaigns set MA_Flags to 1 and a wholesaler buying period around today,
                // where InsertCampaign sets 0 and an instore period.
                _fixture.Insert("MarkAct", ("MA_ID", id), ("MA_Name", name), ("MA_Type", 1), ("MA_Flags", 1), ("MA_ScaledCampaign", 0), ("MA_AssignedToSubterritories", 0), ("MA_FulfillmentUsage", "OneGroup"), ("MA_ConditionsMetBy", "EitherGroup"),
                    ("MA_WholesalerBuyingPeriodStart", DateTime.Today.AddDays(-3).ToString("yyyy-MM-dd")), ("MA_WholesalerBuyingPeriodEnd", DateTime.Today.AddDays(3).ToString("yyyy-MM-dd")));
                _fixture.Insert("MarkActGroup", ("MA_ID", id), ("MAG_ID", 1), ("MAG_Name", name + " group"));
                _fixture.Insert("MarkActConditionGroup", ("MA_ID", id), ("MACG_ID", 1), ("MACG_Name", name + " conditions"));
                // The product id is the campaign id plus one, 24211 for Tea and 24221 for Coffee,
                // so each campaign has its own product. PCS is its default unit.
                _fixture.Insert("Product", ("prd_id", id + 1), ("prd_realid", "P" + (id + 1)), ("prd_name", name + " pack"), ("prd_price", 2), ("prd_flags", 0), ("prd_comboproduct", 0), ("PRD_BarcodeDefault", 0), ("PRD_DefaultPackagingUnit", "PCS"));
                // A PCS package of quantity 1 gives the product the default unit that is set on it
                // below.
                _fixture.Insert("ProdPackU", ("PPU_ID", id + 1), ("PRD_ID", id + 1), ("PPU_Name", "PCS"), ("PPU_Qty", 1m));
                _fixture.Insert("MarkActRow", ("MA_ID", id), ("MAG_ID", 1), ("PRD_ID", id + 1));
                _fixture.Insert("MarkActConditionGroupProduct", ("MA_ID", id), ("MACG_ID", 1), ("PRD_ID", id + 1));
                // Linking the product to sales team 24200 makes it orderable for the seeded
                // customer's team.
                _fixture.Insert("ProductST", ("PRD_ID", id + 1), ("ST_ID", 24200), ("PST_Flags", 0));
            }
            // Restarted after all inserts and before the customer is loaded, so the presenters
            // below start from the seeded rows.
            _fixture.Restart();
            var customer = await J46DraftAndPermissionTests.GetCustomerAsync(24201);
            await new TripPresenter().StartNewTripAsync();
            try
            {
                var orders = await customer.GetOrdersPresenterAsync();
                var type = (await orders.GetAvailableOrderTypesAsync()).Single(x => x.Value == "J24G standard order");
                var draft = await orders.CreateNewOrderDraftAsync((await orders.GetAvailableOrderTypesSTDataForNewDraftAsync(type)).Single());
                // The campaign list comes from the draft's own campaign presenter, so what the
                // wizard orders lands in this draft.
                var campaigns = await (await (await draft.GetCampaignsPresenterAsync()).GetCampaignListPresenterAsync()).GetCampaignCollectionAsync();
                foreach (var name in new[] { "J24 Tea", "J24 Coffee" })
                {
                    // Each wizard has one condition group holding one product. Two of its default
                    // unit are ordered through the condition presenter, so each campaign adds one
                    // item to the draft.
                    var wizard = await campaigns.Single(x => x.Name == name).PrepareForEditCampaignOrderAsync();
                    var group = Assert.Single(await wizard.EditableCampaignConditionPresenter.GetCampaignConditionGroupsAsync());
                    var product = (EditableCampaignConditionProduct)Assert.Single(await group.GetCampaignConditionProductsAsync());
                    await product.SetQuantityAsync(2);
                    await product.SetUnitAsync(await product.GetDefaultPackageAsync());
                }

                // Sorting by internal product id puts 24211 (Tea) before 24221 (Coffee), which
                // fixes the order of the expected names.
                var items = (await draft.GetOrderItemsAsync()).OrderBy(x => x.BlEditableOrderItem.Product.ProductInternalId).ToList();

                // Both groups share MACG_ID 1 and only their campaign tells them apart, so the
                // distinct names show that each item kept its own campaign's condition group.
                Assert.Equal(new[] { "J24 Tea conditions", "J24 Coffee conditions" },
                    items.Select(x => ((Ixritec.BusinessLayer.Documents.Orders.OrderCampaignConditionItemType)x.BlEditableOrderItem.Type).CampaignConditionGroup.Name).ToArray());
                // Drops the draft's changes before the trip is ended.
                await draft.RevertChangesAsync();
            }
            finally
            {
                await new TripPresenter().EndCurrentTripAsync();
            }
        }

        /// <summary>
        /// Covers the wizard's refusal for a campaign with no orderable product, the orderable-only
        /// product filter, counting products already in the draft, converting quantities to another
        /// unit, and condition product sorting.
        /// </summary>
        [Fact]
        public async Task TheCampaignWizardFiltersAndSortsItsProductsAndConditionProducts()
        {
            J46DraftAndPermissionTests.AllowAll(_fixture);
            // Seeds customer and team 24100 under the prefix "J24"; the test later loads customer
            // 24101 and the order type "J24 standard order".
            J23OrderTests.InsertOrderingCustomer(_fixture, 24100, "J24");
            _fixture.Insert("MarkAct", ("MA_ID", 24100), ("MA_Name", "J24 Wizard"), ("MA_Type", 1), ("MA_Flags", 1), ("MA_ScaledCampaign", 0), ("MA_AssignedToSubterritories", 0), ("MA_FulfillmentUsage", "OneGroup"), ("MA_ConditionsMetBy", "EitherGroup"),
                ("MA_WholesalerBuyingPeriodStart", DateTime.Today.AddDays(-3).ToString("yyyy-MM-dd")), ("MA_WholesalerBuyingPeriodEnd", DateTime.Today.AddDays(3).ToString("yyyy-MM-dd")));
            // J24 Closed holds only product 24112, which is not orderable, so its wizard is refused.
            _fixture.Insert("MarkAct", ("MA_ID", 24120), ("MA_Name", "J24 Closed"), ("MA_Type", 1), ("MA_Flags", 1), ("MA_ScaledCampaign", 0), ("MA_AssignedToSubterritories", 0), ("MA_FulfillmentUsage", "OneGroup"), ("MA_ConditionsMetBy", "EitherGroup"),
                ("MA_WholesalerBuyingPeriodStart", DateTime.Today.AddDays(-3).ToString("yyyy-MM-dd")), ("MA_WholesalerBuyingPeriodEnd", DateTime.Today.AddDays(3).ToString("yyyy-MM-dd")));
            // This row has no MAG_ID, unlike the wizard campaign's rows.
            _fixture.Insert("MarkActRow", ("MA_ID", 24120), ("PRD_ID", 24112));
            // The wizard campaign gets one product group and one condition group, both with id
            // 24100, and both products are put in each.
            _fixture.Insert("MarkActGroup", ("MA_ID", 24100), ("MAG_ID", 24100), ("MAG_Name", "J24 group"));
            _fixture.Insert("MarkActConditionGroup", ("MA_ID", 24100), ("MACG_ID", 24100), ("MACG_Name", "J24 conditions"));
            // Product 24111 is of the team (orderable), 24112 is not; their names sort against their ids.
            foreach (var (id, name) in new[] { (24111, "J24 Water"), (24112, "J24 Juice") })
            {
                _fixture.Insert("Product", ("prd_id", id), ("prd_realid", "P" + id), ("prd_name", name), ("prd_price", 2), ("prd_flags", 0), ("prd_comboproduct", 0), ("PRD_BarcodeDefault", 0), ("PRD_DefaultPackagingUnit", "PCS"));
                _fixture.Insert("ProdPackU", ("PPU_ID", id), ("PRD_ID", id), ("PPU_Name", "PCS"), ("PPU_Qty", 1m));
                _fixture.Insert("MarkActRow", ("MA_ID", 24100), ("MAG_ID", 24100), ("PRD_ID", id));
                _fixture.Insert("MarkActConditionGroupProduct", ("MA_ID", 24100), ("MACG_ID", 24100), ("PRD_ID", id));
            }
            // A second package for 24111, CRT holding 3 pieces, with PPU_ID 24113; the outside
            // item switches to it below.
            _fixture.Insert("ProdPackU", ("PPU_ID", 24113), ("PRD_ID", 24111), ("PPU_Name", "CRT"), ("PPU_Qty", 3m));
            // Only 24111 is linked to team 24100, which is what makes it orderable and 24112 not.
            _fixture.Insert("ProductST", ("PRD_ID", 24111), ("ST_ID", 24100), ("PST_Flags", 0));
            _fixture.Restart();
            var customer = await J46DraftAndPermissionTests.GetCustomerAsync(24101);
            await new TripPresenter().StartNewTripAsync();
            try
            {
                var orders = await customer.GetOrdersPresenterAsync();
                var type = (await orders.GetAvailableOrderTypesAsync()).Single(x => x.Value == "J24 standard order");
                var draft = await orders.CreateNewOrderDraftAsync((await orders.GetAvailableOrderTypesSTDataForNewDraftAsync(type)).Single());
                var campaigns = await (await (await draft.GetCampaignsPresenterAsync()).GetCampaignListPresenterAsync()).GetCampaignCollectionAsync();
                var closed = campaigns.Single(x => x.Name == "J24 Closed");
                // Opening the wizard of a campaign whose only product is not orderable throws.
                await Assert.ThrowsAsync<InvalidOperationException>(() => closed.PrepareForEditCampaignOrderAsync());
                var wizard = await campaigns.Single(x => x.Name == "J24 Wizard").PrepareForEditCampaignOrderAsync();

                var products = wizard.EditableCampaignProductListPresenter;
                // The product list offers exactly one filter; setting it to Orderable and applying
                // it leaves only 24111 in the single product group.
                var filter = (OrderableFromCampaignFilter)Assert.Single(await products.GetAvailableProductFiltersAsync());
                filter.Value = CampaignProductOrderableFilterValueType.Orderable;
                await products.SetProductFiltersAsync(new[] { filter });
                Assert.True(products.IsAnyFilterActive);
                var group = Assert.Single(await products.GetCampaignProductGroupsAsync());
                var product = (EditableCampaignProduct)Assert.Single(await group.GetCampaignProductsAsync());
                Assert.Equal(24111, product.ProductInternalId);
                // Ordering 3 PCS through the wizard puts an ordered item in the draft, which
                // HasAnyOrderedItemsAsync confirms.
                await product.SetQuantityAsync(3);
                await product.SetUnitAsync(await product.GetDefaultPackageAsync());
                Assert.True(await draft.HasAnyOrderedItemsAsync());
                // Opened again, the campaign order counts the products the draft already holds.
                var reopened = await campaigns.Single(x => x.Name == "J24 Wizard").PrepareForEditCampaignOrderAsync();
                Assert.DoesNotContain(await reopened.GetFailedValidationsAsync(), x => x.Identification == CampaignValidationFailure.ZeroCampaignProducts);

                var conditions = wizard.EditableCampaignConditionPresenter;
                var conditionGroup = Assert.Single(await conditions.GetCampaignConditionGroupsAsync());
                // The condition products are not limited by the product-list filter, so both
                // products appear. By default they are sorted by name, Juice before Water, which
                // is 24112 then 24111.
                Assert.Equal(new[] { 24112, 24111 }, (await conditionGroup.GetCampaignConditionProductsAsync()).Select(x => x.ProductInternalId).ToArray());
                // The 3 pieces ordered outside the conditions, shown in cartons of 3 instead, are one carton.
                var conditionProduct = (EditableCampaignConditionProduct)(await conditionGroup.GetCampaignConditionProductsAsync()).Single(x => x.ProductInternalId == 24111);
                // Built from the one item for 24111 that lies outside the campaign conditions, the
                // 3 PCS ordered above, with PCS as its starting unit.
                var outside = new OrderItemOutsideCampaignDeliverySchedule(draft, conditionProduct, Assert.Single(await conditions.GetOutsideCampaignItemsAsync(conditionProduct.BlProduct)), await product.GetDefaultPackageAsync(), true);
                // Package "24113" is the CRT of 3 pieces, so 3 pieces become 3 / 3 = 1 carton in
                // the single delivery schedule.
                outside.UnitChanged(await product.GetPackageAsync("24113"));
                Assert.Equal(1, Assert.Single(await outside.GetDeliverySchedulesAsync()).Quantity);
                // Switching to ProductIdAscending reverses the name order to 24111, 24112.
                conditions.SetProductSorting((await conditions.GetAvailableSortingsAsync()).Single(x => x.SortingType == OrderProductSorting.ProductIdAscending));
                Assert.Equal(new[] { 24111, 24112 }, (await conditionGroup.GetCampaignConditionProductsAsync()).Select(x => x.ProductInternalId).ToArray());
                await draft.RevertChangesAsync();
            }
            finally
            {
                await new TripPresenter().EndCurrentTripAsync();
            }
        }
    }
}
