using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Messages;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J44MessageTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J44MessageTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task APersonalDistributionListIsSavedWithItsMembers()
        {
            _fixture.Insert("TABID", ("DEV_ID", 1), ("TB_ID", 44001), ("TB_NAME", "DISTL_ID"), ("TB_MINID", 44100), ("TB_ACTUALID", 44100), ("TB_MAXID", 44999));
            _fixture.Insert("User_tab", ("USR_ID", 44001), ("Active", 1), ("USR_FirstName", "Petra"), ("USR_LastName", "J44Kolar"));
            var list = await _fixture.Context.CurrentUser.PersonalDistributionListPresenter.CreateNewPersonalDistributionList();
            list.Name = "J44 Team";
            var colleague = (await list.MemberPresenter.GetAvaliableMembersAsync()).Single(x => x.UserInternalId == 44001);
            await list.MemberPresenter.AddMemberAsync(colleague);
            await list.SaveAsync();

            var saved = (await _fixture.Context.CurrentUser.PersonalDistributionListPresenter.GetPersonalDistributionCollectionAsync("J44 Team")).Single();
            Assert.Equal("J44 Team", saved.Name);
            Assert.Equal(new[] { 44001 }, (await saved.MemberPresenter.GetMembersAsync()).Select(x => x.UserInternalId));

            var twin = await _fixture.Context.CurrentUser.PersonalDistributionListPresenter.CreateNewPersonalDistributionList();
            twin.Name = "J44 Team";
            Assert.Contains((await twin.ValidateAsync()).FailedValidations, x => x.Identification == PersonalDistributionListValidationFailure.NameIsAlreadyUsed);
            await Assert.ThrowsAsync<InvalidOperationException>(() => twin.SaveAsync());
        }
    }
}
