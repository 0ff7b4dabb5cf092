/*
 * Serves a paged timeline of game events per game from the local repository, adding a one-time
 * server download of each game's events. For each game it caches the event GUIDs and a dates count
 * from the repository; saving events for a game drops that cache entry so the next query reloads
 * it and listeners are told through GameEventsForGameUpdated. Whether a game's server events were
 * already stored is kept as an application setting named by a prefix plus the game id. Stored
 * events become display objects by looking up levels and quests in the Game and customer names
 * through CustomTaskScheduler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Gamification.Components;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Post;
using Ixritec.ApplicationLayer.Gamification.Repositories;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Gamification
{
    internal class GamificationTimelineManager
    {
        /// <summary>
        /// The game id is appended to form each per-game key; the prefix alone finds all of them
        /// when clearing.
        /// </summary>
        private const string GameEventsWereDownloadedFromServerKey = "GameEventsWereDownloadedForGameKey_";
        private static GamificationTimelineManager _instance;
        private readonly GamificationTimelineRepository _repository;
        /// <summary>
        /// Its own instance, separate from the one GamificationManager uses.
        /// </summary>
        private readonly GamificationNetworkManager _gamificationNetworkManager;
        /// <summary>
        /// Item1 holds event GUIDs in repository order and Item2 the dates count; entries are found
        /// by Game key equality.
        /// </summary>
        private Dictionary<Game, Tuple<List<Guid>, int>> _gameEventsCollections;

        internal event EventHandler<Game> GameEventsForGameUpdated;

        private GamificationTimelineManager()
        {
            _repository = new GamificationTimelineRepository();
            _gamificationNetworkManager = new GamificationNetworkManager();
            _gameEventsCollections = new Dictionary<Game, Tuple<List<Guid>, int>>();
        }

        internal static GamificationTimelineManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GamificationTimelineManager();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Walks the cached GUIDs from startIndex, loading each event; events that map to null are
        /// skipped but still count toward length. Example: 12 GUIDs, startIndex 10, length 5 gives
        /// indexes 10 and 11, so at most 2 events.
        /// </summary>
        internal async Task<List<IGameEvent>> GetGameEventsForGameAsync(Game game, int startIndex, int length)
        {
            await InitGameEventsCollectionForGameIfNeeded(game);
            var gameEvents = new List<IGameEvent>();
            var gameEventsCollection = _gameEventsCollections[game];

            for(int collectionCount = gameEventsCollection.Item1.Count, currentIndex = startIndex, resultCount = 0; resultCount < length && currentIndex < collectionCount; resultCount++)
            {
                var dbEvent = await _repository.GetGameEvent(gameEventsCollection.Item1[currentIndex++]);
                var loggedEvent = await CreateIGameEventAsync(game, dbEvent);
                if (loggedEvent != null)
                {
                    gameEvents.Add(loggedEvent);
                }
            }

            return gameEvents;
        }

        internal async Task<List<GameEventUpdateItem>> GetGameEventsForUploadAsync()
        {
            return await _repository.GetGameEventsForUploadAsync();
        }

        internal async Task MarkEventsAsUploadedAsync(List<GameEventUpdateItem> uploadedEvents)
        {
            await _repository.UpdateUploadedStatusForGameEventsAsync(uploadedEvents);
        }

        /// <summary>
        /// Stored as local events, then each distinct game id in the list drops its cache entry and
        /// notifies listeners once.
        /// </summary>
        internal async Task SaveEventsToDatabaseAsync(List<GameEvent> events)
        {
            await _repository.SaveGameEventsAsync(events, eventsFromServer: false);
            foreach (var gameId in events.Select(x => x.GameId).Distinct())
            {
                OnGameEventsForGameUpdated(gameId);
            }
        }

        /// <summary>
        /// Only games currently cached are checked; each irrelevant one loses its rows, cache entry
        /// and download flag, so it is downloaded again if it returns.
        /// </summary>
        internal async Task ClearIrrelevantGameEvents(List<Game> relevantGames)
        {
            var irrelevantGames = _gameEventsCollections.Where(x => !relevantGames.Contains(x.Key)).Select(x => x.Key).ToList();
            foreach (var irrelevantGame in irrelevantGames)
            {
                await _repository.ClearTableAsync(irrelevantGame.Id);
                _gameEventsCollections.Remove(irrelevantGame);
                DiscardGameEventsWereDownloadedForGame(irrelevantGame);
            }
        }

        /// <summary>
        /// Also discards every download flag, so each game is downloaded from the server again on
        /// its next query.
        /// </summary>
        internal async Task ClearAllGameEventsAsync()
        {
            await _repository.ClearTableAsync();
            _gameEventsCollections.Clear();
            DiscardGameEventsWereDownloadedForAllGames();
        }

        internal async Task<int> GetGameEventsCountForGameAsync(Game game)
        {
            await InitGameEventsCollectionForGameIfNeeded(game);
            return _gameEventsCollections[game].Item1.Count;
        }

        internal async Task<int> GetGameEventsDaysCountForGameAsync(Game game)
        {
            await InitGameEventsCollectionForGameIfNeeded(game);
            return _gameEventsCollections[game].Item2;
        }

        private void DiscardGameEventsWereDownloadedForAllGames()
        {
            var settings = ApplicationSessionContext.Instance.ApplicationSettingsFactory.Create();
            var keys = settings.GetSettingKeysStartingOn(GameEventsWereDownloadedFromServerKey);
            foreach (var key in keys)
            {
                settings.DiscardSetting(key);
            }
        }

        private void DiscardGameEventsWereDownloadedForGame(Game game)
        {
            var settings = ApplicationSessionContext.Instance.ApplicationSettingsFactory.Create();
            settings.DiscardSetting(GameEventsWereDownloadedFromServerKey + game.Id);
        }

        /// <summary>
        /// The flag is checked after the download, so events are saved only if no other call marked
        /// this game as downloaded in the meantime; the notification then drops the cache so the
        /// next query includes them.
        /// </summary>
        private async void LoadGameEventsFromServer(Game game)
        {
            var eventsFromServer = await _gamificationNetworkManager.LoadGameEventsForGameAsync(game);
            if (eventsFromServer != null && !GetGameEventsWereDownloadedForGame(game))
            {
                await _repository.SaveGameEventsAsync(eventsFromServer, eventsFromServer: true);
                SetGameEventsWereDownloadedForGame(game);
                OnGameEventsForGameUpdated(game.Id);
            }
        }

        /// <summary>
        /// A missing or empty setting counts as not downloaded; otherwise the stored text is parsed
        /// as written by SetGameEventsWereDownloadedForGame.
        /// </summary>
        private bool GetGameEventsWereDownloadedForGame(Game game)
        {
            var downloaded = false;
            var downloadedStateString = ApplicationSessionContext.Instance.ApplicationSettingsFactory.Create().GetSettingAsString(key: GameEventsWereDownloadedFromServerKey + game.Id);
            if (!string.IsNullOrEmpty(downloadedStateString))
            {
                downloaded = bool.Parse(downloadedStateString);
            }
            return downloaded;
        }

        private void SetGameEventsWereDownloadedForGame(Game game)
        {
            var settings = ApplicationSessionContext.Instance.ApplicationSettingsFactory.Create();
            settings.SetSettingAsString(GameEventsWereDownloadedFromServerKey + game.Id, true.ToString());
        }

        /// <summary>
        /// Only games already in the cache are found by id; for others nothing is removed and no
        /// event is raised.
        /// </summary>
        private void OnGameEventsForGameUpdated(int gameId)
        {
            var game = _gameEventsCollections.Keys.FirstOrDefault(x => x.Id == gameId);
            if (game != null)
            {
                if (_gameEventsCollections.ContainsKey(game))
                {
                    _gameEventsCollections.Remove(game);
                }
                GameEventsForGameUpdated?.Invoke(this, game);
            }
        }

        /// <summary>
        /// Checked again after the await because another call may have added the entry meanwhile;
        /// the first entry stays.
        /// </summary>
        private async Task InitGameEventsCollectionForGameIfNeeded(Game game)
        {
            if (!_gameEventsCollections.ContainsKey(game))
            {
                var gameEventGuidsForGame = await GetGameEventsGuidsForGameAsync(game);
                if (!_gameEventsCollections.ContainsKey(game))
                {
                    _gameEventsCollections.Add(game, gameEventGuidsForGame);
                }
            }
        }

        /// <summary>
        /// The server download is started without waiting, so this result holds only local events;
        /// the later save raises GameEventsForGameUpdated.
        /// </summary>
        private async Task<Tuple<List<Guid>, int>> GetGameEventsGuidsForGameAsync(Game game)
        {
            var gameEventGuids = await _repository.GetGameEventsGuidsForGameAsync(game.Id);
            var gameEventDatesCount = await _repository.GetGameEventsDatesCountForGameAsync(game.Id);

            if (!GetGameEventsWereDownloadedForGame(game))
            {
                LoadGameEventsFromServer(game);
            }

            return new Tuple<List<Guid>, int>(gameEventGuids, gameEventDatesCount);
        }

        /// <summary>
        /// RefValue1 is the level number for LevelUp and the quest KPI id for the other types.
        /// Quest-based types give null when no quest matches; LevelUp passes whatever level lookup
        /// found, including null; unknown types throw InvalidDataException.
        /// </summary>
        private async Task<IGameEvent> CreateIGameEventAsync(Game game, GameEvent gameEvent)
        {
            IGameEvent resultGameEvent = null;
            switch (gameEvent.Type)
            {
                case GameEventType.LevelUp:
                    resultGameEvent = new LevelUpGameEvent(
                        game.GetAllLevels().FirstOrDefault(x => x.LevelNumber == gameEvent.RefValue1.Value),
                        gameEvent.Timestamp);
                    break;
                case GameEventType.QuestCompleted:
                    var questCompleted = game.GetAllQuests().FirstOrDefault(x => x.GameKpi.Id == gameEvent.RefValue1.Value);
                    if (questCompleted != null)
                    {
                        resultGameEvent = new QuestCompletedGameEvent(questCompleted, gameEvent.Timestamp);
                    }
                    break;
                case GameEventType.PointsEarned:
                    var quest = game.GetAllQuests().FirstOrDefault(x => x.GameKpi.Id == gameEvent.RefValue1.Value);
                    if (quest != null)
                    {
                        // Commas become dots before an invariant parse, so "12,5" gives 12.5; a
                        // null or unparsable value leaves change at 0.
                        decimal.TryParse(gameEvent.RefValue2?.Replace(',', '.') ?? string.Empty, System.Globalization.NumberStyles.Any,
                            System.Globalization.CultureInfo.InvariantCulture, out var change);
                        resultGameEvent = new PointsEarnedGameEvent(
                            change,
                            quest,
                            gameEvent.Timestamp);
                    }
                    break;
                case GameEventType.ProgressIncreased:
                    var questIncreased = game.GetAllQuests().FirstOrDefault(x => x.GameKpi.Id == gameEvent.RefValue1.Value);
                    if (questIncreased != null)
                    {
                        // RefValue3 carries the customer id used for the name.
                        var customerIncreased = await GetCustomerNameAsync(gameEvent.RefValue3);
                        resultGameEvent = new ProgressIncreasedGameEvent(
                            gameEvent.Timestamp, gameEvent.RefValue2, questIncreased.Name, customerIncreased);
                    }
                    break;
                case GameEventType.CustomerCompletionIncreased:
                    var questCustomerCompletionIncreased = game.GetAllQuests().FirstOrDefault(x => x.GameKpi.Id == gameEvent.RefValue1.Value);
                    if (questCustomerCompletionIncreased != null)
                    {
                        var customer = await GetCustomerNameAsync(gameEvent.RefValue3);
                        resultGameEvent = new CustomerCompletionIncreasedGameEvent(
                            gameEvent.Timestamp, gameEvent.RefValue2, questCustomerCompletionIncreased.Name, customer);
                    }
                    break;
                default:
                    throw new System.IO.InvalidDataException($"Unknown game event type: {gameEvent.Type}");
            }

            return resultGameEvent;
        }

        /// <summary>
        /// Runs the customer lookup through CustomTaskScheduler; gives an empty string when there
        /// is no id or the name is null.
        /// </summary>
        private async Task<string> GetCustomerNameAsync(int? customerId)
        {
            var result = string.Empty;
            await CustomTaskScheduler.Schedule(() =>
            {
                if(customerId.HasValue)
                {
                    var customer = new Ixritec.BusinessLayer.Customers.Customer(customerId.Value);
                    result = new Ixritec.ApplicationLayer.Customers.Customer(customer)?.Name ?? string.Empty;
                }
            });
            return result;
        }
    }
}
