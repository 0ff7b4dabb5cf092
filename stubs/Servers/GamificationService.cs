// Stand-in for the gamification gateway and engine (WebConsole/IgnitionApi/Gamification*): each player's games in data/gamification/players/{userId}.json, timeline events in data/gamification/events/{userId}_{gameId}.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    internal class GamificationService
    {
        private const string GatewayPath = "/WebConsole/IgnitionApi/GamificationGateway/api/v2/GamificationGateway";
        private const string GameEventsPath = "/WebConsole/IgnitionApi/GamificationEngine/api/GameEvents/{gameId:int}";
        private const string UpdatePlayerValuesPath = "/WebConsole/IgnitionApi/GamificationEngine/api/GamificationEngine/UpdatePlayerValues";
        private static readonly JsonSerializerOptions Indented = new JsonSerializerOptions { WriteIndented = true };

        private readonly string _dataFolder;
        private readonly string _playersFolder;
        private readonly string _eventsFolder;

        public GamificationService(string dataFolder)
        {
            _dataFolder = dataFolder;
            _playersFolder = Path.Combine(dataFolder, "gamification", "players");
            _eventsFolder = Path.Combine(dataFolder, "gamification", "events");
        }

        public void Map(WebApplication app)
        {
            app.MapGet(GatewayPath, GetUserGamificationDataAsync);
            app.MapGet(GatewayPath + "/Leaderboard/{gameId:int}", GetLeaderboardAsync);
            app.MapGet(GameEventsPath, GetGameEventsAsync);
            app.MapPost(UpdatePlayerValuesPath, UpdatePlayerValuesAsync);
        }

        /// <summary>
        /// The player's data; a user without a file has no games (player from the sign-in users).
        /// </summary>
        private Task GetUserGamificationDataAsync(HttpContext context)
        {
            var session = DataFiles.GetSession(_dataFolder, context);
            if (session == null)
            {
                context.Response.StatusCode = StatusCodes.Status403Forbidden;
                return Task.CompletedTask;
            }
            JsonNode data;
            lock (DataFiles.Lock)
            {
                data = LoadPlayer(session.UserInternalId);
                if (data == null)
                {
                    var user = DataFiles.Read<List<PasswordPolicyService.User>>(Path.Combine(_dataFolder, "security", "users.json"))
                        .FirstOrDefault(x => x.UserInternalId == session.UserInternalId);
                    data = new JsonObject
                    {
                        ["player"] = new JsonObject { ["id"] = session.UserInternalId, ["firstName"] = user?.FirstName, ["lastName"] = user?.LastName },
                        ["games"] = new JsonArray(),
                        ["updated"] = 0
                    };
                }
            }
            return WriteJsonAsync(context, data);
        }

        /// <summary>
        /// Every player of the game, by score (Score metric) from the highest; equal scores share
        /// a rank. Level is the Level metric (1 without it), mandatoryFinished the mandatory KPIs
        /// with a value above zero.
        /// </summary>
        private Task GetLeaderboardAsync(HttpContext context)
        {
            var session = DataFiles.GetSession(_dataFolder, context);
            if (session == null)
            {
                context.Response.StatusCode = StatusCodes.Status403Forbidden;
                return Task.CompletedTask;
            }
            var gameId = int.Parse((string)context.Request.RouteValues["gameId"]);
            var players = new List<JsonObject>();
            lock (DataFiles.Lock)
            {
                foreach (var file in Directory.Exists(_playersFolder) ? Directory.GetFiles(_playersFolder, "*.json") : new string[0])
                {
                    int userId;
                    var data = JsonNode.Parse(File.ReadAllText(file));
                    var game = FindGame(data, gameId);
                    if (game == null || !int.TryParse(Path.GetFileNameWithoutExtension(file), out userId))
                    {
                        continue;
                    }
                    var score = FindMetric(game, "Score");
                    var scoreValue = score?["value"]?.GetValue<decimal>() ?? 0;
                    var target = game["target"]?.GetValue<decimal>() ?? 0;
                    players.Add(new JsonObject
                    {
                        ["id"] = (int?)data["player"]?["id"] ?? userId,
                        ["userId"] = userId,
                        ["firstName"] = (string)data["player"]?["firstName"],
                        ["lastName"] = (string)data["player"]?["lastName"],
                        ["picture"] = (string)data["player"]?["picture"],
                        ["level"] = (int)(FindMetric(game, "Level")?["value"]?.GetValue<decimal>() ?? 1),
                        ["score"] = scoreValue,
                        ["target"] = target,
                        ["targetPercentage"] = target > 0 ? Math.Round(scoreValue / target * 100, 2) : 0,
                        ["mandatoryFinished"] = Items(game["kpis"]).Count(x => (bool?)x["mandatory"] == true && (x["kpiValue"]?.GetValue<decimal>() ?? 0) > 0),
                        ["latestEarnedPointsTimeTicks"] = score?["updated"]?.GetValue<long>() ?? 0
                    });
                }
            }
            var leaderboard = new JsonArray();
            foreach (var player in players.OrderByDescending(x => x["score"].GetValue<decimal>()).ThenBy(x => x["latestEarnedPointsTimeTicks"].GetValue<long>()))
            {
                player["rank"] = 1 + players.Count(x => x["score"].GetValue<decimal>() > player["score"].GetValue<decimal>());
                leaderboard.Add(player);
            }
            return WriteJsonAsync(context, leaderboard);
        }

        private Task GetGameEventsAsync(HttpContext context)
        {
            var session = DataFiles.GetSession(_dataFolder, context);
            if (session == null)
            {
                context.Response.StatusCode = StatusCodes.Status403Forbidden;
                return Task.CompletedTask;
            }
            var path = Path.Combine(_eventsFolder, session.UserInternalId + "_" + int.Parse((string)context.Request.RouteValues["gameId"]) + ".json");
            JsonNode events;
            lock (DataFiles.Lock)
            {
                events = File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)) : new JsonArray();
            }
            return WriteJsonAsync(context, events);
        }

        /// <summary>
        /// Applies kpiValueUpdates (by game KPI id), metricUpdates (by game and metric name, added
        /// when missing) and timelineEvents (kept once per guid) to the player's data; 404 for a
        /// player without data.
        /// </summary>
        private async Task UpdatePlayerValuesAsync(HttpContext context)
        {
            var session = DataFiles.GetSession(_dataFolder, context);
            if (session == null)
            {
                context.Response.StatusCode = StatusCodes.Status403Forbidden;
                return;
            }
            var request = JsonNode.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync());
            var now = DateTime.UtcNow;
            lock (DataFiles.Lock)
            {
                var data = LoadPlayer(session.UserInternalId);
                if (data == null)
                {
                    context.Response.StatusCode = StatusCodes.Status404NotFound;
                    return;
                }
                foreach (var update in Items(request["kpiValueUpdates"]))
                {
                    var kpi = Items(data["games"]).SelectMany(x => Items(x["kpis"])).FirstOrDefault(x => (int?)x["id"] == (int?)update["gameKpiId"]);
                    if (kpi != null)
                    {
                        kpi["kpiValue"] = update["value"].GetValue<decimal>();
                        kpi["kpiValueLastChange"] = now.ToString("o");
                        kpi["updated"] = now.Ticks;
                    }
                }
                foreach (var update in Items(request["metricUpdates"]))
                {
                    var game = FindGame(data, (int)update["gameId"]);
                    if (game == null)
                    {
                        continue;
                    }
                    var metric = FindMetric(game, (string)update["metricName"]);
                    if (metric == null)
                    {
                        if (game["metrics"] == null)
                        {
                            game["metrics"] = new JsonArray();
                        }
                        game["metrics"].AsArray().Add(metric = new JsonObject { ["gameId"] = (int)update["gameId"], ["metricName"] = (string)update["metricName"] });
                    }
                    metric["value"] = update["value"].GetValue<decimal>();
                    metric["updated"] = now.Ticks;
                }
                foreach (var gameEvents in Items(request["timelineEvents"]).GroupBy(x => (int)x["gameId"]))
                {
                    var path = Path.Combine(_eventsFolder, session.UserInternalId + "_" + gameEvents.Key + ".json");
                    var events = File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)).AsArray() : new JsonArray();
                    foreach (var gameEvent in gameEvents.Where(x => !Items(events).Any(e => (string)e["guid"] == (string)x["guid"])))
                    {
                        events.Add(gameEvent.DeepClone());
                    }
                    Directory.CreateDirectory(_eventsFolder);
                    File.WriteAllText(path, events.ToJsonString(Indented));
                }
                data["updated"] = now.Ticks;
                File.WriteAllText(Path.Combine(_playersFolder, session.UserInternalId + ".json"), data.ToJsonString(Indented));
            }
        }

        private JsonNode LoadPlayer(int userId)
        {
            var path = Path.Combine(_playersFolder, userId + ".json");
            return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)) : null;
        }

        private static JsonNode FindGame(JsonNode data, int gameId)
        {
            return Items(data["games"]).FirstOrDefault(x => (int?)x["id"] == gameId);
        }

        private static JsonNode FindMetric(JsonNode game, string metricName)
        {
            return Items(game["metrics"]).FirstOrDefault(x => (string)x["metricName"] == metricName);
        }

        private static IEnumerable<JsonNode> Items(JsonNode array)
        {
            return array is JsonArray ? array.AsArray().Where(x => x != null) : Enumerable.Empty<JsonNode>();
        }

        private static Task WriteJsonAsync(HttpContext context, JsonNode data)
        {
            context.Response.ContentType = "application/json";
            return context.Response.WriteAsync(data.ToJsonString());
        }
    }
}
