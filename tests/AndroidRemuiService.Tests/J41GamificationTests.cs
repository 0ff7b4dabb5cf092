/*
 * Tests gamification. A JobServer serves games and player data from a JSON file written into its
 * directory, and the manager is expected to report that a player beyond the last defined level has
 * no current level. The customers of a KPI quest are computed from an SQL template in
 * configuration. The server tests sign in, ask the singleton GamificationManager.Instance to
 * update, then poll up to 100 times at 100 ms because the data arrives asynchronously. Each test
 * picks its game by a name of its own instead of assuming that game is the only one.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Gamification;
using Ixritec.ApplicationLayer.Gamification.Components;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get;
using Ixritec.ApplicationLayer.Gamification.Repositories;
using Newtonsoft.Json;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J41GamificationTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J41GamificationTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task TheServersGamesArriveWithThePlayersScore()
        {
            // The game is active from a day ago to 30 days ahead, so it is active at test time;
            // the "o" format writes round-trip ISO 8601 text.
            var from = DateTime.UtcNow.AddDays(-1).ToString("o");
            var till = DateTime.UtcNow.AddDays(30).ToString("o");
            using (var server = new JobServer(_fixture, prepare: dir =>
            {
                Directory.CreateDirectory(Path.Combine(dir, "gamification", "players"));
                // The player file is named after the user id and holds one game in target mode
                // with a target of 200 and a Score metric of 150.
                File.WriteAllText(Path.Combine(dir, "gamification", "players", ApplicationLayerFixture.UserId + ".json"),
                    "{\"player\":{\"id\":7,\"firstName\":\"Jana\",\"lastName\":\"Novak\"},\"updated\":" + DateTime.UtcNow.Ticks + ",\"games\":[{\"id\":41001,\"name\":\"J41 Spring cup\",\"activeFrom\":\"" + from + "\",\"activeTill\":\"" + till +
                    "\",\"definition\":{\"levels\":{}},\"kpis\":[],\"metrics\":[{\"gameId\":41001,\"metricName\":\"Score\",\"value\":150}],\"isManager\":false,\"isTargetMode\":true,\"target\":200}]}");
            }))
            {
                await server.SignInAsync();
                var manager = GamificationManager.Instance;
                await manager.UpdateGamificationDataAsync();
                // Waits at most about ten seconds for the update to make gamification available.
                for (int i = 0; i < 100 && !manager.IsGamificationAvailable; i++)
                {
                    await Task.Delay(100);
                }

                Assert.True(manager.IsGamificationAvailable);
                var game = manager.GamesManager.GetAllGames().Single(x => x.Name == "J41 Spring cup");
                Assert.Equal(150m, game.GetOverallPoints());
                // 150 points of a 200 target gives 150 / 200 = 75 percent.
                Assert.Equal(75m, game.GetOverallTargetPercentage());
                Assert.Equal("Novak", manager.GamesManager.GetActualPlayer().LastName);
            }
        }

        [Fact]
        public async Task APlayerPastTheLastLevelHasNoPointsToANextLevel()
        {
            var from = DateTime.UtcNow.AddDays(-1).ToString("o");
            var till = DateTime.UtcNow.AddDays(30).ToString("o");
            using (var server = new JobServer(_fixture, prepare: dir =>
            {
                Directory.CreateDirectory(Path.Combine(dir, "gamification", "players"));
                File.WriteAllText(Path.Combine(dir, "gamification", "players", ApplicationLayerFixture.UserId + ".json"),
                    "{\"player\":{\"id\":7,\"firstName\":\"Jana\",\"lastName\":\"Novak\"},\"updated\":" + DateTime.UtcNow.Ticks + ",\"games\":[{\"id\":41002,\"name\":\"J41 Summer cup\",\"activeFrom\":\"" + from + "\",\"activeTill\":\"" + till +
                    "\",\"definition\":{\"levels\":{\"1\":{\"threshold\":0},\"2\":{\"threshold\":300}}},\"kpis\":[],\"metrics\":[{\"gameId\":41002,\"metricName\":\"Score\",\"value\":450},{\"gameId\":41002,\"metricName\":\"Level\",\"value\":3}],\"isManager\":false,\"isTargetMode\":true,\"target\":500}]}");
            }))
            {
                await server.SignInAsync();
                var manager = GamificationManager.Instance;
                await manager.UpdateGamificationDataAsync();
                // The "!= true" comparison also keeps polling while GamesManager is still null.
                for (int i = 0; i < 100 && manager.GamesManager?.GetAllGames().Any(x => x.Name == "J41 Summer cup") != true; i++)
                {
                    await Task.Delay(100);
                }

                var game = manager.GamesManager.GetAllGames().Single(x => x.Name == "J41 Summer cup");
                Assert.Null(game.GetCurrentLevel());
                // With no defined level above the player, zero points to the next level are
                // expected.
                Assert.Equal(0m, game.GetPointsToNextLevel());
            }
        }

        [Fact]
        public async Task TheCustomersInAQuestAreThoseWhoseCityIsTheQuestsFilterValue()
        {
            // A KPI definition whose filter is a WHERE template with placeholders for the customer
            // context, the operator and the value.
            _fixture.Insert("Config", ("CFG_Name", "GamificationKpiDefinitions"), ("CFG_Kind", "Configuration"), ("CFG_DATASD",
                "{\"definitions\":{\"J41 City\":{\"customDataContext\":{\"context\":\"customer\",\"select\":\"select 1 from Customer c\"},\"filters\":[{\"id\":\"city\",\"customDataContext\":{\"context\":\"customer\",\"where\":\"c.CUS_ID = {{context}} and c.CUS_City {{operator}} {{value}}\",\"valueType\":\"string\"}}]}}}"));
            _fixture.Insert("Customer", ("CUS_ID", 41011), ("CUS_INTTYPE", 1), ("CUS_Name", "J41 Abruzzo Market"), ("CUS_City", "L'Aquila"), ("CUS_Distrib", 0), ("CUS_Flags", 0));
            _fixture.Insert("Customer", ("CUS_ID", 41012), ("CUS_INTTYPE", 1), ("CUS_Name", "J41 Apulia Market"), ("CUS_City", "Lecce"), ("CUS_Distrib", 0), ("CUS_Flags", 0));
            // Both customers belong to the same sales team, so the quest filter alone separates
            // them.
            _fixture.Insert("CustomerST", ("CUS_ID", 41011), ("ST_ID", 41010));
            _fixture.Insert("CustomerST", ("CUS_ID", 41012), ("ST_ID", 41010));
            // Filters city with "=" on a value that contains an apostrophe; the single expected
            // match depends on that value reaching the comparison intact.
            var gameKpi = JsonConvert.DeserializeObject<GameKpi>("{\"id\":41101,\"metricName\":\"J41 City\",\"kpiData\":{\"filter\":{\"id\":\"city\",\"operator\":\"=\",\"value\":\"L'Aquila\"}}}");

            var customers = await new KpiValueCalculator(new GamificationKpiLastValueRepository()).GetCustomersInQuest(gameKpi);

            Assert.Equal(1, customers.Count);
            Assert.NotNull(await customers.GetCustomerAsync(41011));
        }
    }
}
