/*
 * Checks how the program's service starts and stops through intents sent with the shared fixture,
 * which has the program running before each test. The first test confirms that the running
 * program's user comes from the database, then stops it and checks the stopped broadcast and
 * state. The second moves the database aside and expects the start to fail with a DatabaseMissing
 * log entry. Both tests end by starting the program again, so later tests in the collection still
 * find it running.
 */
using System.IO;
using Android.Content;
using Ixritec.ApplicationLayer.Android;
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
        public void StartRunsTheApplicationLayerAsTheDatabaseUserAndStopEndsIt()
        {
            Assert.True(AndroidApplicationLayerState.Instance.IsStarted);
            Assert.Equal(ApplicationLayerFixture.UserId, _fixture.Context.CurrentUser.UserInternalId);
            Assert.Equal(ApplicationLayerFixture.UserLastName, _fixture.Context.CurrentUser.LastName);

            var stop = _fixture.Send(new Intent("ixritec.remui.stop"));

            Assert.Contains(ApplicationLayerFixture.StoppedAction, stop.Broadcasts);
            Assert.False(AndroidApplicationLayerState.Instance.IsStarted);
            // Restarting here leaves the program running for the next test, which relies on it.
            Assert.Contains(ApplicationLayerFixture.StartedAction, _fixture.Send(_fixture.StartIntent()).Broadcasts);
        }

        [Fact]
        public void StartWithoutTheDatabaseReportsItMissing()
        {
            _fixture.Send(new Intent("ixritec.remui.stop"));
            // The stop comes first, so the program no longer holds the file while it is moved.
            File.Move(_fixture.DatabasePath, _fixture.DatabasePath + ".away");
            try
            {
                var start = _fixture.Send(_fixture.StartIntent());

                Assert.DoesNotContain(ApplicationLayerFixture.StartedAction, start.Broadcasts);
                Assert.Contains("CORE starting failed: DatabaseMissing", start.Log);
                Assert.False(AndroidApplicationLayerState.Instance.IsStarted);
            }
            finally
            {
                // The finally block restores the file and restarts the program even when an
                // assertion above has failed.
                File.Move(_fixture.DatabasePath + ".away", _fixture.DatabasePath);
                _fixture.Send(_fixture.StartIntent());
            }
        }
    }
}
