using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J37ObjectiveTargetTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J37ObjectiveTargetTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task TargetsOfTheUsersTerritoryAreListedWithTheirAchievement()
        {
            _fixture.Insert("Territory", ("TER_ID", 37001), ("TER_NAME", "J37 North"), ("TER_IDPATH", "37001"));
            _fixture.Insert("UserPrimaryTerritoriesView", ("TER_ID", 37001), ("USR_ID", ApplicationLayerFixture.UserId));
            _fixture.Insert("Codelist", ("CL_ID", 261), ("CL_KEY", 37001), ("CL_TParam", "J37 Volume"));
            _fixture.Insert("TargetDef", ("TAD_ID", 37001), ("TAD_Subject", "J37 Cases sold"), ("TAD_Group", 37001));
            _fixture.Insert("TargetAchievement", ("TAA_ID", 37001), ("TAD_ID", 37001), ("TER_ID", 37001), ("TAA_TARGET", 120), ("TAA_ACHIEVEMENT", 30),
                ("TAA_LASTRECALC", DateTime.Today.AddDays(-2).ToString("yyyy-MM-dd HH:mm:ss")));
            J46DraftAndPermissionTests.AllowAll(_fixture);

            var target = (await _fixture.Context.CurrentUser.GetTargetsAsync()).Single(x => x.Subject == "J37 Cases sold");

            Assert.Equal(120m, target.TargetValue);
            Assert.Equal(25m, target.GetActualAchievemntPercentRatio());
            Assert.Equal(2, target.GetDaysFromLastUpdate());
            Assert.Equal("J37 North", target.Territory.Name);
            var group = (await _fixture.Context.CurrentUser.GetTargetGroupsAsync()).Single(x => x.Targets.Any(t => t.Subject == "J37 Cases sold"));
            Assert.Equal("J37 Volume", group.Name);
        }
    }
}
