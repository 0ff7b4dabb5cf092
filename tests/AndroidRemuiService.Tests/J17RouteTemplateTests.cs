using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Customers;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J17RouteTemplateTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J17RouteTemplateTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// A user works in a sales team (the default one gives the visits' activity type).
        /// </summary>
        private void AddSalesTeam(int id)
        {
            _fixture.Insert("SalesTeam", ("ST_ID", id), ("ST_Name", "Team " + id), ("ST_RealID", "ST" + id));
            _fixture.Insert("User_TabST", ("USR_ID", ApplicationLayerFixture.UserId), ("ST_ID", id));
            _fixture.Restart();
        }

        [Fact]
        public async Task ASavedRouteTemplateIsListedWithItsVisits()
        {
            AddSalesTeam(17000);
            _fixture.Insert("TABID", ("TB_ID", 17000), ("DEV_ID", 1), ("TB_NAME", "RT_ID"), ("TB_MINID", 17000), ("TB_ACTUALID", 17000), ("TB_MAXID", 17999));
            _fixture.Insert("Customer", ("CUS_ID", 17001), ("CUS_INTTYPE", 1), ("CUS_Name", "J17 Shop"), ("CUS_Distrib", 0), ("CUS_Flags", 0));
            _fixture.Insert("CustomerST", ("CUS_ID", 17001), ("ST_ID", 17000));
            var customer = await (await new CustomerPresenter().GetAvailableCustomersAsync()).GetCustomerAsync(17001);
            var presenter = _fixture.Context.CurrentUser.RouteTemplatePresenter;
            await presenter.GetRouteTemplatesAsync();

            var template = await presenter.CreateNewRouteTemplateAsync();
            template.Name = "J17 Monday";
            await template.GetRouteTemplateItemsAsync();
            await template.AddRouteTemplateItem(customer, 1);
            await template.SaveAsync();

            var saved = (await _fixture.Context.CurrentUser.RouteTemplatePresenter.GetRouteTemplatesAsync()).Single(x => x.Name == "J17 Monday");
            var item = (await saved.GetRouteTemplateItemsAsync()).Single();
            Assert.Equal(1, item.Day);
            Assert.Equal(1, item.Seqno);
            Assert.Equal(17001, item.Customer.CustomerInternalId);
        }
    }
}
