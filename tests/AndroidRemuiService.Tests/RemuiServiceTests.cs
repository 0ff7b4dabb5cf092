using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class RemuiServiceTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public RemuiServiceTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void StartRunsTheApplicationLayerAsTheDatabaseUser()
        {
            Assert.True(Ixritec.ApplicationLayer.Android.AndroidApplicationLayerState.Instance.IsStarted);
            Assert.Equal(ApplicationLayerFixture.UserId, _fixture.Context.CurrentUser.UserInternalId);
        }
    }
}
