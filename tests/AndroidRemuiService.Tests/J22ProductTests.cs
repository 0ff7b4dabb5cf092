using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Products;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J22ProductTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J22ProductTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task ProductPresenterListsTheProducts()
        {
            _fixture.Insert("Product", ("prd_id", 22001), ("prd_realid", "P22001"), ("prd_name", "J22 Cola"), ("prd_price", 1.5), ("prd_flags", 0), ("prd_comboproduct", 0), ("PRD_BarcodeDefault", 0));
            var presenter = new ProductPresenter();
            await presenter.GetConfigurationErrorAsync();
            var list = await presenter.GetProductCollectionAsync();
            var products = await list.GetProductsAsync(0, 1000);
            var product = products.Single(x => x.ProductInternalId == 22001);
            Assert.Equal("J22 Cola", product.Name);
            Assert.Equal("P22001", product.Id);
        }
    }
}
