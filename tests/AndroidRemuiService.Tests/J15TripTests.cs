using System.Threading.Tasks;
using Ixritec.ApplicationLayer.WorkingDay;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J15TripTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J15TripTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task StartingTheDayMakesARunningCurrentTripAndEndingItClearsIt()
        {
            var ctx = _fixture.Context;
            Assert.Null(ctx.CurrentTrip);
            // The id range the server hands the device for new trips.
            _fixture.Insert("TABID", ("TB_ID", 15000), ("DEV_ID", 1), ("TB_NAME", "TRIP_ID"), ("TB_MINID", 15000), ("TB_ACTUALID", 15000), ("TB_MAXID", 15999));

            var start = await new TripPresenter().StartNewTripAsync();

            Assert.True(start.IsEverythingOk);
            Assert.Equal(TripStatus.Running, ctx.CurrentTrip.Status);
            var id = ctx.CurrentTrip.Id;

            var end = await new TripPresenter().EndCurrentTripAsync();

            Assert.True(end.IsEverythingOk);
            Assert.Null(ctx.CurrentTrip);
            _fixture.Restart();
            Assert.Null(ctx.CurrentTrip);
            Assert.Null(await new TripPresenter().GetRunningTripAsync());
        }
    }
}
