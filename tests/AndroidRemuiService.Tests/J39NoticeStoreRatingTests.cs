using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Notices;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J39NoticeStoreRatingTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J39NoticeStoreRatingTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task ASavedNoticeIsListedAtTheCustomerAndOneWithoutSubjectIsRefused()
        {
            // The saved notice takes its NTC_ID from this range.
            _fixture.Insert("TABID", ("DEV_ID", 1), ("TB_ID", 39001), ("TB_NAME", "NTC_ID"), ("TB_MINID", 39100), ("TB_ACTUALID", 39100), ("TB_MAXID", 39999));
            var customer = await J46DraftAndPermissionTests.InsertCustomerAsync(_fixture, 39001, 39001);
            var presenter = customer.NoticePresenter;

            var notice = await presenter.CreateNewNoticeAsync();
            notice.Subject = "J39 Shelf moved";
            notice.BodyAsPlainText = "Ask for the manager";
            notice.ValidTill = DateTime.Today.AddDays(7);
            // The subject is set, so the team is the only failing check at this point.
            Assert.Equal(NoticeValidationResult.SalesTeamNotMatchingUserAndCustomer, await notice.ValidateAsync());
            // Single: exactly one team is shared by the user and this new customer.
            await notice.SetSalesTeamAsync((await new Ixritec.ApplicationLayer.SalesTeams.SalesTeamPresenter().GetSalesTeamsForUserAndCustomerAsync(_fixture.Context.CurrentUser, customer)).Single());
            await notice.SaveAsync();

            var saved = (await customer.NoticePresenter.GetNoticeCollectionAsync()).Single(x => x.Subject == "J39 Shelf moved");
            Assert.Equal("Ask for the manager", saved.BodyAsPlainText.Trim());
            Assert.Equal(ApplicationLayerFixture.UserId, (await saved.GetCreatorAsync()).UserInternalId);

            var empty = await presenter.CreateNewNoticeAsync();
            Assert.Equal(NoticeValidationResult.EmptySubject, await empty.ValidateAsync());
            // Saving a notice that fails validation throws rather than storing it.
            await Assert.ThrowsAsync<InvalidOperationException>(() => empty.SaveAsync());
        }
    }
}
