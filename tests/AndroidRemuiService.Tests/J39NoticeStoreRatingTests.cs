/*
 * Checks customer notices and store ratings through the application layer. A notice is saved only
 * once it has a subject and a sales team shared by the user and the customer. The last store
 * rating before a visit is the one from the visit before it. Customers come from
 * J46DraftAndPermissionTests.InsertCustomerAsync, and all other rows are inserted directly into
 * the fixture's database.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core.AyncSupport;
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
            // Gives NTC_ID rows the id range 39100 to 39999, which the saved notice draws from.
            _fixture.Insert("TABID", ("DEV_ID", 1), ("TB_ID", 39001), ("TB_NAME", "NTC_ID"), ("TB_MINID", 39100), ("TB_ACTUALID", 39100), ("TB_MAXID", 39999));
            var customer = await J46DraftAndPermissionTests.InsertCustomerAsync(_fixture, 39001, 39001);
            var presenter = customer.NoticePresenter;

            var notice = await presenter.CreateNewNoticeAsync();
            notice.Subject = "J39 Shelf moved";
            notice.BodyAsPlainText = "Ask for the manager";
            notice.ValidTill = DateTime.Today.AddDays(7);
            // A new notice has no sales team yet, so validation reports the team mismatch even
            // though the subject is set.
            Assert.Equal(NoticeValidationResult.SalesTeamNotMatchingUserAndCustomer, await notice.ValidateAsync());
            // The user and this customer share exactly one sales team, and the notice gets that
            // team.
            await notice.SetSalesTeamAsync((await new Ixritec.ApplicationLayer.SalesTeams.SalesTeamPresenter().GetSalesTeamsForUserAndCustomerAsync(_fixture.Context.CurrentUser, customer)).Single());
            await notice.SaveAsync();

            var saved = (await customer.NoticePresenter.GetNoticeCollectionAsync()).Single(x => x.Subject == "J39 Shelf moved");
            // Compared after Trim, so whitespace around the stored body does not matter.
            Assert.Equal("Ask for the manager", saved.BodyAsPlainText.Trim());
            // The creator of the saved notice is the signed-in user.
            Assert.Equal(ApplicationLayerFixture.UserId, (await saved.GetCreatorAsync()).UserInternalId);

            var empty = await presenter.CreateNewNoticeAsync();
            Assert.Equal(NoticeValidationResult.EmptySubject, await empty.ValidateAsync());
            // Saving a notice that fails validation throws instead of storing it.
            await Assert.ThrowsAsync<InvalidOperationException>(() => empty.SaveAsync());
        }

        [Fact]
        public async Task TheLastRatingBeforeAVisitIsTheOneOfTheVisitBeforeIt()
        {
            var customer = await J46DraftAndPermissionTests.InsertCustomerAsync(_fixture, 39200, 39200);
            JobServer.Execute(_fixture.DatabasePath, ApplicationLayerFixture.Key, "update CustomerST set CST_HardListing = 0, CST_DocumentSignatureIsMandatory = 0, CST_DocumentPONumberIsMandatory = 0 where CUS_ID = 39200");
            // Two finished visits of the same customer, on day 3 and day 10 of one month, each
            // with store rating 3.
            foreach (var (id, day) in new[] { (39201, 3), (39202, 10) })
            {
                _fixture.Insert("Appointment", ("APP_ID", id), ("CUS_ID", 39200), ("USR_ID", ApplicationLayerFixture.UserId), ("APP_Status", 6),
                    ("APP_Start", new DateTime(2025, 3, day, 9, 0, 0).ToString("yyyy-MM-dd HH:mm:ss")), ("APP_End", new DateTime(2025, 3, day, 10, 0, 0).ToString("yyyy-MM-dd HH:mm:ss")));
                _fixture.Insert("StoreRatingHistory", ("APP_ID", id), ("ST_ID", 39200), ("SRH_StoreRating", 3));
            }
            CustomerActivity visit = null;
            // The activities are loaded through the business layer on the custom scheduler, and
            // visit 39202 is wrapped in an application-layer CustomerActivity.
            await CustomTaskScheduler.Schedule(() =>
            {
                var activities = new Ixritec.BusinessLayer.Activities.ActivityCollection(_fixture.Context.CurrentUser.BlUser);
                activities.LoadItems();
                visit = new CustomerActivity((Ixritec.BusinessLayer.Activities.CustomerActivity)activities.GetActivity(39202));
            });
            var salesTeam = (await new Ixritec.ApplicationLayer.SalesTeams.SalesTeamPresenter().GetSalesTeamsForUserAndCustomerAsync(_fixture.Context.CurrentUser, customer)).Single();

            var rating = await (await customer.GetSTDataAsync(salesTeam)).StoreRatingPresenter.GetLastStoreRatingBeforeActivityAsync(visit, null);

            // For the visit on day 10 the rating found is the one dated at the start of the visit
            // on day 3, not the visit's own.
            Assert.Equal(new DateTime(2025, 3, 3, 9, 0, 0), rating.Date);
        }
    }
}
