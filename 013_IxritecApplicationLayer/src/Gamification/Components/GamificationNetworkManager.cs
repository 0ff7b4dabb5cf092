/*
 * Fetches a user's gamification data, per-game leaderboards and per-game events from the server,
 * and uploads locally changed KPI values, metrics and pending game events. Each network method
 * reads its session state from ApplicationSessionContext, skips the network entirely in
 * authentication offline mode, checks connectivity, sends the session id as a header and catches
 * any failure, logging it with the last seen status code. Loads then return null and uploads
 * return false. Uploads are incremental: a timestamp kept in application settings decides which
 * items count as changed, and GamificationTimelineManager supplies the game events and records
 * which ones were sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DalleZo.Core.Interfaces.NetworkCommunication;
using Ixritec.ApplicationLayer.Core.Sync;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Post;
using Ixritec.ApplicationLayer.NetworkCommunication;
using Ixritec.ApplicationLayer.Core;

namespace Ixritec.ApplicationLayer.Gamification.Components
{
    class GamificationNetworkManager : IGamificationNetworkManager
    {
        /// <summary>
        /// Settings key under which the Updated value of the last uploaded data is stored as a
        /// decimal string.
        /// </summary>
        const string LastGamificationUploadSuccessTimestampKey = "LastGamificationUploadSuccessTimestampKey";

        /// <summary>
        /// Read again on every access, so a change to the session's server path applies to the next
        /// request.
        /// </summary>
        string BaseUrl => ApplicationSessionContext.Instance.ServerBasePath;

        /// <summary>
        /// In these formats {0} is the server base path and {1} is a game id; for base path B and
        /// game id 7 the leaderboard URL becomes
        /// B/WebConsole/IgnitionApi/GamificationGateway/api/v2/GamificationGateway/Leaderboard/7.
        /// </summary>
        const string LeaderboardUrlFormat = "{0}/WebConsole/IgnitionApi/GamificationGateway/api/v2/GamificationGateway/Leaderboard/{1}";
        const string GameEventsUrlFormat = "{0}/WebConsole/IgnitionApi/GamificationEngine/api/GameEvents/{1}";
        const string GatewayUrlFormat = "{0}/WebConsole/IgnitionApi/GamificationGateway/api/v2/GamificationGateway";
        const string GamificationUpdateUrlFormat = "{0}/WebConsole/IgnitionApi/GamificationEngine/api/GamificationEngine/UpdatePlayerValues";

        readonly JsonSerializerSettings _jsonSerializerSettings;
        readonly SynchronizationRepository _synchronizationRepository;

        internal GamificationNetworkManager()
        {
            _synchronizationRepository = new SynchronizationRepository();
            // Local handling converts deserialized DateTime values to local time. These settings
            // are applied to user data and game events, but not to leaderboard parsing or to
            // serializing the upload request.
            _jsonSerializerSettings = new JsonSerializerSettings {DateTimeZoneHandling = DateTimeZoneHandling.Local};
        }

        public async Task<UserGamificationData> LoadGamificationDataFromNetworkAsync()
        {
            UserGamificationData loadGamificationData = null;

            var networkClientFactory = ApplicationSessionContext.Instance.NetworkClientFactory;
            // The token is fetched before the offline check, but it is only dereferenced inside
            // the try block, so a null token ends up logged rather than thrown to the caller.
            var token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();
            if (!ApplicationSessionContext.Instance.IsAuthenticationOfflineMode)
            {
                using (var networkClient = networkClientFactory.Create(null, null))
                {
                    // Nullable so the log shows an empty code when the failure happens before any
                    // response arrives, for example when no network is available.
                    int? statusCode = null;

                    try
                    {
                        ThrowInternetNotAvailableExceptionIfNeeded();

                        networkClient.AddSessionIdToRequestHeader(token.SessionId.ToString());

                        string responseString;
                        var url = string.Format(GatewayUrlFormat, BaseUrl);
                        using (var httpResponseMessage = await networkClient.GetAsync(url))
                        {
                            // Captured before EnsureSuccessStatusCode so the catch block can log
                            // the code if that call throws.
                            statusCode = (int) httpResponseMessage.StatusCode;

                            using (var responseMessage = httpResponseMessage.EnsureSuccessStatusCode())
                            {
                                statusCode = (int) responseMessage.StatusCode;

                                responseString = await responseMessage.ReadAsStringAsync();
                            }
                        }

                        // Any exception here or earlier leaves the result null.
                        loadGamificationData =
                            JsonConvert.DeserializeObject<UserGamificationData>(responseString, _jsonSerializerSettings);
                    }
                    catch (Exception ex)
                    {
                        await ApplicationSessionContext.Instance.Logger.LogErrorAsync(
                            $"GamificationManager.LoadGamificationDataFromNetworkAsync message: {ex.Message} statusCode: {statusCode}");
                    }
                }
            }

            // Null covers both offline mode and any logged failure, so callers must handle it.
            return loadGamificationData;
        }

        /// <summary>
        /// Returns true when nothing needs uploading, when synchronization is restricted, or when
        /// the server answers 200. It returns false in authentication offline mode, on any caught
        /// exception and on any other status that does not throw.
        /// </summary>
        public async Task<bool> SendKpiUpdateRequestAsync(UserGamificationData gamificationData)
        {
            bool uploadSuccess = false;

            // Restricted synchronization, or data with no games, skips the upload and reports
            // success.
            if (!_synchronizationRepository.IsSynchronizationRestricted() &&
                gamificationData?.Games?.Any() == true)
            {
                // Zero when no value is stored, so on the first run every item whose Updated is
                // above zero qualifies. long.Parse runs outside any try block, so a non-numeric
                // stored value propagates to the caller.
                long lastUploadTime = GetLastGamificationUploadSuccessTimestamp();
                // Example: if the stored value is 100 and the data's Updated is 150, a KPI with
                // Updated 120 is sent and one with Updated 90 is skipped. If the data's Updated is
                // 100 or less, nothing is examined.
                if (gamificationData.Updated > lastUploadTime)
                {
                    var kpiValuesForUpload = new List<KpiValueUpdateItem>();
                    var metricsForUpload = new List<MetricUpdateItem>();

                    // Game events are requested even when no KPI or metric changed, so pending
                    // events alone can trigger an upload.
                    var gameEventsForUpload =
                        await GamificationTimelineManager.Instance.GetGameEventsForUploadAsync();
                    foreach (var gameData in gamificationData.Games)
                    {
                        foreach (var kpi in gameData.Kpis)
                        {
                            if (kpi.Updated > lastUploadTime)
                            {
                                kpiValuesForUpload.Add(new KpiValueUpdateItem(kpi.Id, kpi.KpiValue));
                            }
                        }

                        foreach (var metric in gameData.Metrics)
                        {
                            if (metric.Updated > lastUploadTime)
                            {
                                metricsForUpload.Add(new MetricUpdateItem(metric.GameId, metric.MetricName, metric.Value));
                            }
                        }
                    }

                    // The post is made only when at least one of the three lists has entries;
                    // otherwise the method reports success.
                    if (kpiValuesForUpload.Any() || metricsForUpload.Any() || gameEventsForUpload.Any())
                    {
                        var gamificationUpdateRequest = new GamificationUpdateRequest(kpiValuesForUpload, metricsForUpload, gameEventsForUpload);
                        var networkClientFactory = ApplicationSessionContext.Instance.NetworkClientFactory;
                        int? statusCode = null;

                        var token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();
                        if (!ApplicationSessionContext.Instance.IsAuthenticationOfflineMode)
                        {
                            using (var networkClient = networkClientFactory.Create(null, null))
                            {
                                try
                                {
                                    ThrowInternetNotAvailableExceptionIfNeeded();

                                    networkClient.AddSessionIdToRequestHeader(token.SessionId.ToString());

                                    // Serialized with Json.NET defaults rather than
                                    // _jsonSerializerSettings.
                                    var content = new NetworkClientStringContent(JsonConvert.SerializeObject(gamificationUpdateRequest))
                                    {
                                        ContentType = "application/json"
                                    };
                                    var url = string.Format(GamificationUpdateUrlFormat, BaseUrl);

                                    using (var httpResponseMessage = await networkClient.PostAsync(url, content))
                                    {
                                        statusCode = (int) httpResponseMessage.StatusCode;

                                        using (var responseMessage = httpResponseMessage.EnsureSuccessStatusCode())
                                        {
                                            statusCode = (int) responseMessage.StatusCode;

                                            // Only 200 counts as success; any other status that
                                            // gets past EnsureSuccessStatusCode leaves the result
                                            // false.
                                            uploadSuccess = responseMessage.StatusCode == HttpStatusCode.OK;
                                        }
                                    }

                                    // Events are marked only after a 200, so events from an
                                    // unsuccessful post stay pending and are offered again next
                                    // time.
                                    if (uploadSuccess)
                                    {
                                        await GamificationTimelineManager.Instance
                                            .MarkEventsAsUploadedAsync(gameEventsForUpload);
                                    }

                                    // The stored value is the data's Updated rather than the
                                    // current time, so items with Updated at or below it are not
                                    // sent again. This line runs whenever no exception was thrown,
                                    // whatever the value of uploadSuccess.
                                    UpdateLastGamificationUploadSuccessTimestamp(gamificationData
                                        .Updated);
                                }
                                catch (Exception ex)
                                {
                                    await ApplicationSessionContext.Instance.Logger.LogErrorAsync(
                                        $"GamificationManager.SendKpiUpdateRequestAsync message: {ex.Message} statusCode: {statusCode}");
                                }
                            }
                        }
                    }
                    else
                    {
                        uploadSuccess = true; // if there are no changes on local, we're ok
                    }
                }
                else
                {
                    uploadSuccess = true; // if there are no changes on local, we're ok
                }
            }
            else
            {
                // No upload was attempted because synchronization is restricted or there are no
                // games, and that also counts as success.
                uploadSuccess = true;
            }

            return uploadSuccess;
        }

        /// <summary>
        /// Returns null in offline mode or on any logged failure, and otherwise the parsed list for
        /// the given game.
        /// </summary>
        public async Task<IEnumerable<LeaderboardPlayer>> LoadLeaderboardForGameAsync(Game game)
        {
            List<LeaderboardPlayer> leaderboard = null;

            var networkClientFactory = ApplicationSessionContext.Instance.NetworkClientFactory;
            var token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();
            if (!ApplicationSessionContext.Instance.IsAuthenticationOfflineMode)
            {
                using (var networkClient = networkClientFactory.Create(null, null))
                {
                    int? statusCode = null;

                    try
                    {
                        ThrowInternetNotAvailableExceptionIfNeeded();

                        networkClient.AddSessionIdToRequestHeader(token.SessionId.ToString());

                        string responseString;
                        var url = string.Format(LeaderboardUrlFormat, BaseUrl, game.Id);
                        using (var httpResponseMessage = await networkClient.GetAsync(url))
                        {
                            statusCode = (int) httpResponseMessage.StatusCode;

                            using (var responseMessage = httpResponseMessage.EnsureSuccessStatusCode())
                            {
                                statusCode = (int) responseMessage.StatusCode;

                                responseString = await responseMessage.ReadAsStringAsync();
                            }
                        }

                        // No serializer settings are passed here, so dates keep Json.NET's default
                        // time zone handling. A literal null body makes ToList throw, which is
                        // caught and logged, and the method returns null.
                        leaderboard = JsonConvert.DeserializeObject<LeaderboardPlayer[]>(responseString).ToList();
                    }
                    catch (Exception ex)
                    {
                        await ApplicationSessionContext.Instance.Logger.LogErrorAsync(
                            $"GamificationManager.LoadLeaderboardForGameAsync message: {ex.Message} statusCode: {statusCode}");
                    }
                }
            }

            return leaderboard;
        }

        /// <summary>
        /// Works like the leaderboard load, but uses the local-time settings and tags each event
        /// with the game it was requested for.
        /// </summary>
        public async Task<IEnumerable<GameEvent>> LoadGameEventsForGameAsync(Game game)
        {
            List<GameEvent> gameEvents = null;

            var networkClientFactory = ApplicationSessionContext.Instance.NetworkClientFactory;
            var token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();
            if (!ApplicationSessionContext.Instance.IsAuthenticationOfflineMode)
            {
                using (var networkClient = networkClientFactory.Create(null, null))
                {
                    int? statusCode = null;

                    try
                    {
                        ThrowInternetNotAvailableExceptionIfNeeded();

                        networkClient.AddSessionIdToRequestHeader(token.SessionId.ToString());

                        string responseString;
                        var url = string.Format(GameEventsUrlFormat, BaseUrl, game.Id);
                        using (var httpResponseMessage = await networkClient.GetAsync(url))
                        {
                            statusCode = (int) httpResponseMessage.StatusCode;

                            using (var responseMessage = httpResponseMessage.EnsureSuccessStatusCode())
                            {
                                statusCode = (int) responseMessage.StatusCode;

                                responseString = await responseMessage.ReadAsStringAsync();
                            }
                        }

                        // A literal null body makes ToList throw, which is caught and logged, and
                        // the method returns null.
                        gameEvents = JsonConvert.DeserializeObject<GameEvent[]>(responseString, _jsonSerializerSettings)
                            .ToList();
                        // The id of the requested game overwrites whatever GameId was
                        // deserialized, so every returned event is attributed to that game.
                        foreach (var gameEvent in gameEvents)
                        {
                            gameEvent.GameId = game.Id;
                        }
                    }
                    catch (Exception ex)
                    {
                        await ApplicationSessionContext.Instance.Logger.LogErrorAsync(
                            $"GamificationManager.LoadGameEventsForGameAsync message: {ex.Message} statusCode: {statusCode}");
                    }
                }
            }

            return gameEvents;
        }
        

        /// <summary>
        /// Each call gets a new repository from the factory and stores the value as a decimal
        /// string, which GetLastGamificationUploadSuccessTimestamp parses back.
        /// </summary>
        void UpdateLastGamificationUploadSuccessTimestamp(long timestamp)
        {
            var applicationSettingsRepository = ApplicationSessionContext.Instance.ApplicationSettingsFactory.Create();
            applicationSettingsRepository.SetSettingAsString(LastGamificationUploadSuccessTimestampKey, timestamp.ToString());
        }

        long GetLastGamificationUploadSuccessTimestamp()
        {
            long lastUploadTime = 0;

            var applicationSettingsRepository = ApplicationSessionContext.Instance.ApplicationSettingsFactory.Create();
            var lastUploadTimeAsString = applicationSettingsRepository.GetSettingAsString(LastGamificationUploadSuccessTimestampKey);
            // A null or empty setting keeps the default of zero.
            if (!string.IsNullOrEmpty(lastUploadTimeAsString))
            {
                lastUploadTime = long.Parse(lastUploadTimeAsString);
            }

            return lastUploadTime;
        }

        /// <summary>
        /// Called inside each try block, so missing connectivity becomes a logged error and a null
        /// or false result rather than an exception reaching the caller.
        /// </summary>
        void ThrowInternetNotAvailableExceptionIfNeeded()
        {
            if (!NetworkConnectivityRepository.GetIsNetworkAvailable())
            {
                throw new InternetNotAvailableException();
            }
        }
    }
}
