/*
 * Tests loading products into, and unloading them from, the current user's van stock. GetVanAsync
 * seeds the van, a damaged-goods store, four products, a global option and two id ranges once per
 * run, then restarts the fixture. Every test and GetStockAsync go through GetVanAsync, so all
 * tests work on one van and may see stock changed by another. Quantities are entered in BOX
 * packages of 6 and stock is read in single pieces.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Warehouses;
using Ixritec.ApplicationLayer.Warehouses.Filters;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J45VanStockTests
    {
        /// <summary>
        /// Static, so the rows are inserted once even though xUnit builds a new instance of this
        /// class for each test.
        /// </summary>
        private static bool _vanInserted;

        private readonly ApplicationLayerFixture _fixture;

        public J45VanStockTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Every product gets a BOX package of 6; a stock value adds an availability row in van
        /// 45000, and a null stock adds no availability row at all.
        /// </summary>
        private void InsertProduct(int id, string name, decimal? stock, int flags = 0)
        {
            _fixture.Insert("Product", ("prd_id", id), ("prd_realid", "P" + id), ("prd_name", name), ("prd_price", 2m), ("prd_flags", flags), ("prd_comboproduct", 0), ("PRD_BarcodeDefault", 0));
            _fixture.Insert("ProdPackU", ("PPU_ID", id), ("PRD_ID", id), ("PPU_Name", "BOX"), ("PPU_Qty", 6m));
            if (stock.HasValue)
            {
                _fixture.Insert("ProdAvail", ("PRD_ID", id), ("STO_ID", 45000), ("PRA_Quantity", stock.Value));
            }
        }

        /// <summary>
        /// The user's van (and a damaged-goods store that is not it), its products, the id ranges and
        /// the global setting allowing inventory adjustments in.
        /// </summary>
        private async Task<Warehouse> GetVanAsync()
        {
            if (!_vanInserted)
            {
                _fixture.Insert("Stock", ("STO_ID", 45000), ("STO_RealID", "VAN45"), ("STO_Name", "J45 van"), ("STO_Type", "GoodStock"), ("USR_ID", 7));
                _fixture.Insert("Stock", ("STO_ID", 45001), ("STO_RealID", "BAD45"), ("STO_Name", "J45 damaged"), ("STO_Type", "Damaged"), ("USR_ID", 7));
                InsertProduct(45010, "J45 water", 12m);
                InsertProduct(45011, "J45 juice", null);
                InsertProduct(45012, "J45 tea", 18m);
                // The banner, given flags 4, is the only product the POS-materials-only filter
                // keeps in the unload test.
                InsertProduct(45013, "J45 banner", 6m, 4);
                _fixture.Insert("HamOptionDef", ("HOD_ID", 45020), ("HOD_IntID", "SR_INVENTORY_ADJUSTMENT_IN"), ("HOD_Global", 1));
                _fixture.Insert("HamOptionItemDef", ("HOID_ID", 45021), ("HOD_ID", 45020), ("HOID_IntID", "SR_INVENTORY_ADJUSTMENT_IN.ENABLED"), ("HOID_Default", 0));
                _fixture.Insert("HamOptGlbConfig", ("HOD_ID", 45020), ("HOID_ID", 45021));
                _fixture.Insert("TABID", ("DEV_ID", 1), ("TB_ID", 45030), ("TB_NAME", "PM_TID"), ("TB_MINID", 45100), ("TB_ACTUALID", 45100), ("TB_MAXID", 45999));
                _fixture.Insert("TABID", ("DEV_ID", 1), ("TB_ID", 45031), ("TB_NAME", "PM_ID"), ("TB_MINID", 45100), ("TB_ACTUALID", 45100), ("TB_MAXID", 45999));
                _vanInserted = true;
                // The restart comes after all inserts and before the warehouse is fetched.
                _fixture.Restart();
            }
            return await _fixture.Context.CurrentUser.GetWarehouseAsync();
        }

        private async Task<decimal> GetStockAsync(string productName)
        {
            var availabilities = await (await GetVanAsync()).GetProductAvailabilitiesPresenterAsync();
            // Fetches every row, from 0 up to Count, and picks the product by its name, which must
            // be unique.
            return (await availabilities.GetProductAvailabilitiesCollectionAsync(0, availabilities.Count)).Single(x => x.ProductName == productName).Quantity;
        }

        /// <summary>
        /// Awaits the filter collection and sets its one POSMaterialsOnly filter to the given
        /// value; Single throws if that filter is missing or repeated.
        /// </summary>
        private static async Task SetPosMaterialsOnlyAsync(Task<Ixritec.ApplicationLayer.Core.Presenters.CollectionPresenter<WarehouseProductFilter>> filters, bool value)
        {
            ((POSMaterialsOnlyWarehouseProductFilter)(await filters).Single(x => x.Type == WarehouseProductFilterType.POSMaterialsOnly)).Value = value;
        }

        [Fact]
        public async Task LoadingAddsToTheVanStock()
        {
            var warehouse = await GetVanAsync();
            Assert.Equal("J45 van", warehouse.Name);
            var load = await warehouse.GetLoadProductsPresenterAsync();
            await SetPosMaterialsOnlyAsync(load.GetAvailableWarehouseProductFiltersAsync(), false);
            var list = await load.GetLoadProductListPresenterAsync();
            var products = (await list.GetProductsAsync(0, list.Count)).ToList();
            // With the POS-materials filter off, the banner 45013 is not offered for loading.
            Assert.DoesNotContain(products, x => x.Product.ProductInternalId == 45013);
            var water = products.Single(x => x.Product.ProductInternalId == 45010);
            var juice = products.Single(x => x.Product.ProductInternalId == 45011);
            // Water's 12 pieces are 12 / 6 = 2 boxes in the default package.
            Assert.Equal(2m, water.OriginalQuantitInDefaultPackage);
            water.QuantityToLoadInCurrentPackage = 3m;
            juice.QuantityToLoadInCurrentPackage = 1m;
            Assert.True(water.IsToLoad);
            await load.SaveAsync();

            // Water: 12 + 3 × 6 = 30; juice had no availability row, so 0 + 1 × 6 = 6.
            Assert.Equal(30m, await GetStockAsync("J45 water"));
            Assert.Equal(6m, await GetStockAsync("J45 juice"));
        }

        [Fact]
        public async Task UnloadingMoreThanTheVanHoldsIsRefused()
        {
            var unload = await (await GetVanAsync()).GetUnloadProductsPresenterAsync();
            await SetPosMaterialsOnlyAsync(unload.GetAvailableWarehouseProductFiltersAsync(), true);
            var list = await unload.GetAvailableProductsToUnloadAsync();
            // With the filter on, the banner is the only product to unload; clearing the one
            // active filter brings the others back.
            Assert.Equal(45013, (await list.GetProductsAsync(0, list.Count)).Single().Product.ProductInternalId);
            (await unload.GetAvailableWarehouseProductFiltersAsync()).Single(x => x.IsActive).ClearValue();
            list = await unload.GetAvailableProductsToUnloadAsync();
            var tea = (await list.GetProductsAsync(0, list.Count)).Single(x => x.Product.ProductInternalId == 45012);

            // Tea holds 18 pieces, 3 boxes; 4 boxes is 24 pieces, over the stock, so the save
            // throws and stock stays 18, while 2 boxes takes 12 and leaves 6.
            tea.QuantityToUnloadInCurrentPackage = 4m;
            Assert.True(tea.IsOverQuantity);
            await Assert.ThrowsAsync<InvalidOperationException>(() => unload.SaveAsync());
            Assert.Equal(18m, await GetStockAsync("J45 tea"));

            tea.QuantityToUnloadInCurrentPackage = 2m;
            Assert.False(tea.IsOverQuantity);
            await unload.SaveAsync();
            Assert.Equal(6m, await GetStockAsync("J45 tea"));
        }

        [Fact]
        public async Task UnloadingAllBeforeAnyPageIsShownUnloadsTheWholeStock()
        {
            var unload = await (await GetVanAsync()).GetUnloadProductsPresenterAsync();
            await SetPosMaterialsOnlyAsync(unload.GetAvailableWarehouseProductFiltersAsync(), false);
            var list = await unload.GetAvailableProductsToUnloadAsync();

            // Unload all runs before any page of products is fetched, yet tea afterwards must be
            // marked for unloading with its whole original quantity.
            await list.UnloadAllProductsAsync();

            var tea = (await list.GetProductsAsync(0, list.Count)).Single(x => x.Product.ProductInternalId == 45012);
            Assert.True(tea.IsToUnload);
            Assert.Equal(tea.OriginalQuantitInDefaultPackage, tea.QuantityToUnloadInCurrentPackage);
        }
    }
}
