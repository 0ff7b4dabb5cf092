using System.Linq;
using Ixritec.ApplicationLayer.PosMaterials;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J34PosMaterialTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J34PosMaterialTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Each POS material gets its own product, so the combo flag and the name are set per
        /// material.
        /// </summary>
        private void InsertPosMaterial(int id, int customerId, int productId, string name, int combo, string serialNumber)
        {
            _fixture.Insert("Product", ("PRD_ID", productId), ("PRD_RealID", "P" + productId), ("PRD_Name", name), ("PRD_Price", 1), ("PRD_Flags", 0), ("PRD_ComboProduct", combo), ("PRD_BarcodeDefault", 0));
            _fixture.Insert("POSDetail", ("PD_ID", id), ("PD_RealID", "POS" + id), ("CUS_ID", customerId), ("PRD_ID", productId), ("PD_SerialNumber", serialNumber), ("PD_Quantity", 1));
        }

        [Fact]
        public async System.Threading.Tasks.Task CustomerListsItsPosMaterialsByNameWithTheirSerialNumbers()
        {
            J46DraftAndPermissionTests.AllowAll(_fixture);
            var customer = await J46DraftAndPermissionTests.InsertCustomerAsync(_fixture, 34000, 34000);
            InsertPosMaterial(34001, 34000, 34001, "J34 Fridge", 0, "SN-1");
            InsertPosMaterial(34002, 34000, 34002, "J34 Banner", 0, null);
            // The combo product must be left out, and 34004 belongs to another customer.
            InsertPosMaterial(34003, 34000, 34003, "J34 Combo", 1, null);
            InsertPosMaterial(34004, 34999, 34004, "J34 Elsewhere", 0, "SN-2");

            var materials = (await (await customer.GetCustomerPosMaterialsPresenterAsync()).GetPosMaterialsAsync()).ToList();

            // Materials are ordered by product name, so Banner comes before Fridge.
            Assert.Equal(new[] { "POS34002", "POS34001" }, materials.Select(x => x.PosMaterialId));
            // A null serial number must yield the type without a serial number.
            Assert.IsType<PosMaterialWithoutSerialNumber>(materials[0]);
            Assert.Equal("SN-1", Assert.IsType<PosMaterialWithSerialNumber>(materials[1]).SerialNumber);
        }
    }
}
