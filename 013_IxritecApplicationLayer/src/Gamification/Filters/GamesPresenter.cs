/*
 * Turns the current user's gamification data into game lists, point totals, performance tips, team
 * lists and leaderboards for the UI, and keeps them cached until the data is replaced.
 * InvalidateAsync stores the new UserGamificationData and clears every cache; the game list, team
 * list and per-game leaderboards and teams are then rebuilt lazily on the next request. Point
 * totals and tips walk the active non-manager games and their KPIs, check each KPI against a
 * GameContext and ask CustomerFilterProvider whether it is relevant. Leaderboards are fetched in
 * the background: the cached data is returned at once, and fresh results later replace the cache
 * and arrive through events. Every event is re-raised through PostInUiContext, so subscribers run
 * on the UI context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Forms;
using Ixritec.ApplicationLayer.Gamification;
using Ixritec.ApplicationLayer.Gamification.Components;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get;
using Ixritec.ApplicationLayer.Gamification.Teams;
using Ixritec.ApplicationLayer.Monitorings;
using Ixritec.ApplicationLayer.SalesTeams;
using Task = Ixritec.ApplicationLayer.Tasks.Task;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.BusinessLayer.Territories;
using Ixritec.BusinessLayer.Users;
using Ixritec.ApplicationLayer.Core.VisitModules;
using Ixritec.ApplicationLayer.Tasks.Data;

namespace Ixritec.ApplicationLayer.Gamification.Filters
{
    // Service working with game filters providing sorted game collections    
    public class GamesPresenter
    {
        /// <summary>
        /// Answers the relevance questions for KPIs against a game context or a temporary object,
        /// and is handed to every Game this class creates.
        /// </summary>
        private readonly CustomerFilterProvider _customerFilterProvider;
        private readonly ActivityGameManager _activityGameManager;
        private readonly CustomerKpiManager _customerKpiManager;

        /// <summary>
        /// Taken from the GamificationTimelineManager singleton, so the game events are shared with
        /// every other user of that instance.
        /// </summary>
        private readonly GamificationTimelineManager _timelineManager;

        /// <summary>
        /// Stays null until InvalidateAsync runs; every method treats null, a null Games list or an
        /// empty one as having no games.
        /// </summary>
        private UserGamificationData _gamificationData = null;

        private GamificationManager _gamificationManager;
        /// <summary>
        /// Last leaderboard fetched for each game. An empty list is stored before the first fetch
        /// finishes, and each later fetch overwrites it.
        /// </summary>
        private Dictionary<Game, IEnumerable<ILeaderboardItem>> _leadeboardsCache;

        /// <summary>
        /// Filled lazily by GetAllGames and emptied by InvalidateAsync; the same list instance is
        /// handed to callers.
        /// </summary>
        private List<Game> _allGames;
        /// <summary>
        /// Built once by InitGameTeamsIfNeeded from the user's sales teams and territories, and
        /// shared by all games. It is only rebuilt after InvalidateAsync empties it.
        /// </summary>
        private List<GameTeam> _allTeams;
        /// <summary>
        /// Stores cached <see cref="GameTeam"/>
        /// for concrete <see cref="Game"/>.
        /// </summary>
        private Dictionary<Game, List<GameTeam>> _teamsCache;

        // ~~~ Events ~~~
        /// <summary>
        /// Event which is called when <see cref="GamificationManager"/> updates gained points.
        /// </summary>
        public event EventHandler GainedPointsUpdated;

        /// <summary>
        /// Event called when the games have changed.
        /// </summary>
        public event EventHandler GamesChanged;
        /// <summary>
        /// Raised when <see cref="GamesPresenter.GetLeaderboardForGameAsync"/> obtains data from Backend.
        /// </summary>
        public event EventHandler<LeaderboardDataUpdatedEventArgs> LeaderboardDataUpdated;
        /// <summary>
        /// Raised when Game events for <see cref="Game"/> changed.
        /// </summary>
        public event EventHandler<Game> GameEventsForGameUpdated;
        /// <summary>
        /// Raised when <see cref="_teamsCache"/> for concrete <see cref="Game"/> changed.
        /// <see cref="Game.Id"/> inside <see cref="GameTeamsUpdatedEventArgs"/> can be used for <see cref="Quest.GameId"/> match.
        /// </summary>
        public event EventHandler<GameTeamsUpdatedEventArgs> GameTeamsDataUpdated;

        // ~~~ Public methods ~~~ 
        // Constructor
        internal GamesPresenter(
            CustomerFilterProvider customerFilterProvider,
            ActivityGameManager activityGameManager,
            GamificationManager gamificationManager,
            CustomerKpiManager customerKpiManager
        )
        {
            _customerFilterProvider = customerFilterProvider;
            _activityGameManager = activityGameManager;
            _customerKpiManager = customerKpiManager;

            _gamificationManager = gamificationManager;
            // Gained-point changes from the manager are forwarded as this class's
            // GainedPointsUpdated event, posted to the UI context.
            _gamificationManager.GainedPointsUpdated += HandleOnGamificationManagerGainedPointsUpdated;

            _timelineManager = GamificationTimelineManager.Instance;
            // Timeline updates for a game are forwarded as GameEventsForGameUpdated on the UI
            // context.
            _timelineManager.GameEventsForGameUpdated += HandleOnGameEventsForGameUpdated;

            _leadeboardsCache = new Dictionary<Game, IEnumerable<ILeaderboardItem>>();

            _allGames = new List<Game>();
            _allTeams = new List<GameTeam>();
            _teamsCache = new Dictionary<Game, List<GameTeam>>();
        }

        // filtering
        /// <summary>
        /// Count the total collectible points.
        /// </summary>
        /// <param name="customer">Customer on which to count points.</param>
        /// <returns></returns>
        public async Task<int?> GetAllCollectiblePointsAsync(Customer customer)
        {
            // Builds a customer-wide context, so every active KPI relevant to this customer counts
            // toward the total.
            return await this.GetCollectiblePointsAsync(GameContext.CreateGameContextForCustomer(customer));
        }

        /// <summary>
        /// Count the collectible points for an activity step with monitoring.
        /// </summary>
        /// <param name="activity">Activity on whose customer to count points.</param>
        /// <param name="activityStep">Activity step with monitoring on which to count points.</param>
        /// <returns></returns>
        public async Task<int?> GetCollectiblePointsForActivityStepAsync(
            CustomerActivity activity,
            IActivityStep activityStep
        )
        {
            // Stays null when the step type matches none of the branches below, or when no
            // gamification data is loaded.
            int? collectiblePoints = null;

            var customer = await activity.GetCustomerAsync();
            // Command steps map to a quest context by the kind of list or command they open. Order
            // commands share one context, and monitoring, task and form lists pass null for the
            // specific object, so the context is not tied to one definition.
            if (activityStep.Type == ActivityStepType.WithCommand)
            {
                GameContext context = null;
                switch (((ActivityStepWithCommand)activityStep).ActivityStepWithCommandType)
                {
                    case ActivityStepWithCommandType.CreateNewOrder:
                    case ActivityStepWithCommandType.OrdersList:
                        context = GameContext.CreateGameContextForOrderQuests(activity, customer);
                        break;
                    case ActivityStepWithCommandType.ActivitiesList:
                        context = GameContext.CreateGameContextForActivityQuests(customer);
                        break;
                    case ActivityStepWithCommandType.MonitoringsList:
                        context = GameContext.CreateGameContextForMonitoringQuests(activity, customer, null);
                        break;
                    case ActivityStepWithCommandType.TasksList:
                        context = GameContext.CreateGameContextForTaskQuests(activity, customer, null);
                        break;
                    case ActivityStepWithCommandType.FormsList:
                        context = GameContext.CreateGameContextForFormQuests(activity, customer, null);
                        break;
                }

                // An unmatched command type leaves context null, and the result is then null
                // rather than zero.
                collectiblePoints = context != null ? await this.GetCollectiblePointsAsync(context) : null;
            }
            else if (activityStep.Type == ActivityStepType.RelatedToMonitoring)
            {
                // We handle monitoring
                MonitoringDefinition monitoring = await ((ActivityStepRelatedToMonitoring)activityStep).GetMonitoringAsync();
                // Steps linked to one monitoring definition count only the points for quests on
                // that monitoring.
                GameContext context = GameContext.CreateGameContextForMonitoringQuests(activity, customer, monitoring);

                collectiblePoints = context != null ? await this.GetCollectiblePointsAsync(context) : null;
            }
            else if (activityStep.Type == ActivityStepType.RelatedToForm)
            {
                // We handle form
                FormDefinition form = await ((ActivityStepRelatedToForm)activityStep).GetFormAsync();
                GameContext context = GameContext.CreateGameContextForFormQuests(activity, customer, form);

                collectiblePoints = context != null ? await this.GetCollectiblePointsAsync(context) : null;
            }
            else if (activityStep.Type == ActivityStepType.RelatedToTask)
            {
                // We handle task
                Task task = await ((ActivityStepRelatedToTask)activityStep).GetTaskAsync();
                GameContext context = GameContext.CreateGameContextForTaskQuests(activity, customer, task);

                // First the points for the task itself; a task linked to a monitoring or a form
                // adds that object's points below.
                collectiblePoints = context != null ? await this.GetCollectiblePointsAsync(context) : null;

                // Check for linked monitoring/form tasks. They might be connected to 
                // KPI's, that they should be taken into account in this case.
                
                // Storage for the calculated helper task points.
                int? helperTaskPoints = null;
                
                // Check for the task type.
                if (task.IntType == TaskIntType.LinkedToMonitoring)
                {                    
                    // We handle monitoring
                    MonitoringDefinition monitoring = await ((Tasks.TaskLinkedToMonitoring)task).GetMonitoringAsync();
                    GameContext monitoringContext = GameContext.CreateGameContextForMonitoringQuests(activity, customer, monitoring);
                    
                    // Put the monitoring contexts points.
                    helperTaskPoints = monitoringContext != null ? await this.GetCollectiblePointsAsync(monitoringContext) : null;
                }
                else if (task.IntType is TaskIntType.LinkedToForm)
                {                    
                    // We handle form
                    FormDefinition form = await ((Tasks.TaskLinkedToForm)task).GetFormAsync();
                    GameContext formContext = GameContext.CreateGameContextForFormQuests(activity, customer, form);
                    
                    // Put the form contexts points.
                    helperTaskPoints = formContext != null ? await this.GetCollectiblePointsAsync(formContext) : null;
                }
                
                // The helper points are added only when both sums exist. For example, 10 points
                // for the task and 5 for its linked monitoring give 15. If either is null, the
                // task value is returned unchanged.
                if (helperTaskPoints.HasValue && collectiblePoints.HasValue)
                    collectiblePoints += helperTaskPoints.Value;
            }
            // Null means no applicable context or no gamification data; 0 means data exists but no
            // relevant KPI was found.
            return collectiblePoints;
        }

        /// <summary>
        ///  Game filter returning games for an activity.
        /// </summary>
        /// <param name="activity">Activity for which we compute the games.</param>
        public async Task<IEnumerable<Game>> GetGamesForActivityAsync(CustomerActivity activity)
        {
            // Stays empty when the activity, its customer or the gamification data is missing.
            var games = new List<Game>();

            var customer = activity != null ? await activity.GetCustomerAsync() : null;
            if (this._gamificationData != null && this._gamificationData.Games != null && _gamificationData.Games.Any() && customer != null)
            {
                GameContext context = GameContext.CreateGameContextForActivity(activity, customer);
                // Finished quests are included, so games whose quests for this activity are
                // already done are still listed.
                context.ShowFinishedQuests = true;
                // Manager games are skipped; only games the user plays can be tied to the user's
                // activity.
                foreach (UserGame userGame in _gamificationData.GetActiveGames().Where(x => !x.IsManager))
                {
                    foreach (GameKpi gameKpi in userGame.Kpis)
                    {
                        // A KPI with no level applies at every level; otherwise it must match the
                        // game's current level.
                        var gameValidOnCurrentLevel = ((gameKpi.Level == null) || (gameKpi.Level == userGame.GetCurrentLevel()));

                        if (context.GetIsKpiValidForContext(gameKpi, userGame, false) && gameValidOnCurrentLevel)
                        {
                            var isRelevant = await IsRelevantToContextAsync(gameKpi, context);
                            if (isRelevant)
                            {
                                games.Add(new Game(userGame, _activityGameManager, _customerFilterProvider, _customerKpiManager));
                                // One relevant KPI is enough to list the game, so each game is
                                // added at most once and the remaining KPIs are not checked.
                                break;
                            }
                        }
                    }
                }
            }

            // Prepare the ordered result.
            return games
                .OrderBy(x => x.ActiveFrom)
                .ThenBy(x => x.Name);
        }

        /// <summary>
        /// Game filter returning all games.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Game> GetAllGames()
        {
            // The list is rebuilt only while it is empty. With no data it stays empty, so every
            // call tries again until games arrive.
            if (!_allGames.Any())
            {
                if (this._gamificationData?.Games != null && _gamificationData.Games.Any())
                {
                    // Active games come first, then planned, then finished. Each group is sorted
                    // on its own by ActiveFrom and then Name, so a planned game never comes before
                    // an active one, whatever its dates.
                    var userGames = _gamificationData.GetActiveGames()
                        .OrderBy(x => x.ActiveFrom)
                        .ThenBy(x => x.Name)
                        .ToList();
                    userGames.AddRange(_gamificationData.GetPlannedGames().OrderBy(x => x.ActiveFrom).ThenBy(x => x.Name));
                    userGames.AddRange(_gamificationData.GetFinishedGames().OrderBy(x => x.ActiveFrom).ThenBy(x => x.Name));

                    // Each UserGame is wrapped in a Game that shares this presenter's managers and
                    // filter provider.
                    _allGames.AddRange(userGames.Select(userGame => new Game(userGame, _activityGameManager, _customerFilterProvider, _customerKpiManager)));
                }
            }

            return _allGames;
        }

        /// <summary>
        /// Returns the player from the loaded gamification data, or null before InvalidateAsync has
        /// supplied any.
        /// </summary>
        public Player GetActualPlayer()
        {
            Player player = null;
            if (_gamificationData != null)
            {
                player = _gamificationData.Player;
            }
            return player;
        }

        /// <summary>
        /// Retrieves <see cref="GameEvent"/> for Game using pagination.
        /// </summary>
        /// <param name="game"></param>
        /// <param name="startIndex"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public async Task<IEnumerable<IGameEvent>> GetGameEventsAsync(Game game, int startIndex, int length)
        {
            // Pagination is left to the timeline manager; startIndex and length are passed through
            // unchanged.
            return await _timelineManager.GetGameEventsForGameAsync(game, startIndex, length);
        }

        /// <summary>
        /// Retrieves count of <see cref="GameEvent"/> for Game.
        /// </summary>
        /// <param name="game"></param>
        /// <returns></returns>
        public async Task<int> GetGameEventsCountAsync(Game game)
        {
            return await _timelineManager.GetGameEventsCountForGameAsync(game);
        }

        /// <summary>
        /// Retrieves count of eventful days of <see cref="GameEvent"/> for Game.
        /// </summary>
        /// <param name="game"></param>
        /// <returns></returns>
        public async Task<int> GetGameEventsDaysCountAsync(Game game)
        {
            return await _timelineManager.GetGameEventsDaysCountForGameAsync(game);
        }

        /// <summary>
        /// Returns all available <see cref="GameTeam"/> for concrete <see cref="Game"/>
        /// using an initial request.
        /// </summary>
        /// <param name="game">Concrete <see cref="Game"/> for get an initial leaderboard request.</param>
        /// <param name="gameTeamFormatter"></param>
        public async Task<List<GameTeam>> GetAvailableGameTeamsAsync(Game game, IGameTeamFormatter gameTeamFormatter)
        {
            // Makes sure the shared team list exists before it is filtered for this game.
            await InitGameTeamsIfNeeded(gameTeamFormatter, game);
            if (!_teamsCache.ContainsKey(game))
            {
                // Filters the teams against the leaderboard already cached, possibly empty, and
                // starts a background fetch. That fetch may later replace this entry and raise
                // GameTeamsDataUpdated.
                var gameTeams = FilterGameTeams(game, GetLeaderboardPlayersForGame(game, null, null, true));

                // The fetch started above can already have stored teams for this game if it
                // completes without suspending, and Dictionary.Add would throw on a duplicate key,
                // so the key is checked again.
                if (!_teamsCache.ContainsKey(game))
                {
                    _teamsCache.Add(game, gameTeams);
                }
            }

            return _teamsCache[game];
        }

        /// <summary>
        /// Provides performance tips for editable order draft.
        /// </summary>
        /// <returns></returns>
        public async Task<List<PerformanceTip>> GetPerformanceTipForOrderAsync(EditableOrderDraft orderDraft)
        {
            // The context comes from the draft; its temporary id then marks which KPIs the draft
            // itself already satisfies.
            var context = await GameContext.CreateGameContextForEditableOrderDraftAsync(orderDraft);
            
            return await GetPerformanceTipsAsync(context, orderDraft.BlOrderDraft.TemporaryOrderInternalId);
        }

        /// <summary>
        /// Provides performance tips for editable monitoring.
        /// </summary>
        /// <returns></returns>
        public async Task<List<PerformanceTip>> GetPerformanceTipForMonitoringAnswerAsync(EditableMonitoringAnswer monitoringAnswer)
        {
            var context = await GameContext.CreateGameContextForEditableMonitoringAnswerAsync(monitoringAnswer);
            
            // The Guid-like temporary answer id is turned into a string to match the temp-object
            // lookup used by the other tip methods.
            return await GetPerformanceTipsAsync(context, monitoringAnswer.TemporaryAnswerInternalId.ToString());
        }

        /// <summary>
        /// Provides performance tips for editable form answer.
        /// </summary>
        /// <returns></returns>
        public async Task<List<PerformanceTip>> GetPerformanceTipForFormAnswerAsync(EditableFormAnswer formAnswer)
        {
            var context = await GameContext.CreateGameContextForEditableFormAnswerAsync(formAnswer);

            return await GetPerformanceTipsAsync(context, formAnswer.TemporaryAnswerInternalId);
        }

        /// <summary>
        /// Wraps each game from GetAllGames in a dashboard module, keeping that list's active,
        /// planned, finished order, and returns a materialised list.
        /// </summary>
        internal IEnumerable<GameModule> GetListOfGamesDashboardModulesInternal(IModuleFormatter formatter)
        {
            return GetAllGames().Select(game => new GameModule(game, formatter)).ToList();
        }

        /// <summary>
        /// Loads the customer quest data, then runs the per-KPI progress lookup through
        /// CustomTaskScheduler and returns what it produced.
        /// </summary>
        internal async Task<List<CustomerQuestProgress>> GetCustomersProgressForKpiAsync(int gameKpiId)
        {
            var customerQuestData = await _customerKpiManager.GetCustomerQuestDataAsync();
            var result = new List<CustomerQuestProgress>();

            await CustomTaskScheduler.Schedule(() =>
            {
                // The empty list created above is replaced by the scheduled result once the
                // scheduled work finishes.
                result = customerQuestData.GetProgressForKpi(gameKpiId);
            });

            return result;
        }

        /// <summary>
        /// Replaces the gamification data and drops every cache built from the old data, then
        /// rebuilds the game list for the timeline and notifies listeners.
        /// </summary>
        internal async System.Threading.Tasks.Task InvalidateAsync(UserGamificationData gamificationData)
        {
            // Must be set before the caches are cleared and GetAllGames is called below; otherwise
            // the game list would be rebuilt from the old data.
            _gamificationData = gamificationData;

            // Leaderboards and teams belong to the old games, so they are cleared along with the
            // game list.
            _leadeboardsCache.Clear();

            _allGames.Clear();

            _allTeams.Clear();
            _teamsCache.Clear();

            // GetAllGames rebuilds the list here from the new data, and the timeline drops events
            // for games that are no longer in it.
            await _timelineManager.ClearIrrelevantGameEvents(GetAllGames().ToList());

            // Raised last, so listeners that read the games see the rebuilt list.
            OnRaiseGamesChanged();
        }

        /// <summary>
        /// Builds the team list shared by all games: an all-players team, one current-player team
        /// per territory of the user's that has other users, and territorial teams for each
        /// territory depth.
        /// </summary>
        private async System.Threading.Tasks.Task InitGameTeamsIfNeeded(IGameTeamFormatter gameTeamFormatter, Game game)
        {
            // The all-players team added below keeps the list non-empty, so this build runs only
            // once until InvalidateAsync clears the list.
            if (!_allTeams.Any())
            {
                    // Each team receives GetLeaderboardPlayersForGame as a callback, so teams read
                    // their leaderboards from this presenter's cache.
                    _allTeams = new List<GameTeam>
                    {
                        new AllPlayersGameTeam(gameTeamFormatter, GetLeaderboardPlayersForGame)
                    };

                    // The teams are built once for each sales team the current user belongs to.
                    foreach (var salesTeam in await ApplicationSessionContext.Instance.CurrentUser.GetSalesTeamsForUserOnlyAsync())
                    {
                    // The territory and user collections are loaded synchronously inside scheduled
                    // work, which is awaited before the next sales team is processed.
                    await CustomTaskScheduler.Schedule(() =>
                    {
                        // Only territories of this sales team that belong to the current player
                        // become current-player teams.
                        TerritoryCollection salesTeamTerritories = new TerritoryCollection(false);
                        TerritoryCollectionFilterBuilder territoryFilterBuilderFinal = new TerritoryCollectionFilterBuilder();
                        territoryFilterBuilderFinal.FilterOnlyTerritoriesForPlayer(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                        territoryFilterBuilderFinal.FilterOnlyTerritoriesForSalesTeam(salesTeam.BlSalesTeam);
                        salesTeamTerritories.LoadItems(territoryFilterBuilderFinal);

                        foreach (var salesTeamTerritory in salesTeamTerritories)
                        {
                            UserCollection salesTeamTerritoryUsers = new UserCollection();
                            UserCollectionFilterBuilder userFilterBuilder = new UserCollectionFilterBuilder();
                            userFilterBuilder.FilterPrimaryAndSecondaryUsersFromSubTerritories(salesTeamTerritory);
                            salesTeamTerritoryUsers.LoadItems(userFilterBuilder);

                            // A team is created only if its territory has at least one user
                            // besides the current one; a team made up of only the player would
                            // have no one to compete with.
                            if (salesTeamTerritoryUsers.Any(x=>x.UserInternalId != ApplicationSessionContext.Instance.CurrentUser.UserInternalId))
                            {
                                _allTeams.Add(
                                    new CurrentPlayerGameTeam(gameTeamFormatter, salesTeam, salesTeamTerritory, salesTeamTerritoryUsers.ToList(), GetLeaderboardPlayersForGame)
                                );
                            }
                        }

                        // Handle for Territorial game teams.
                        List<Tuple<Territory, List<User>>> collection = new List<Tuple<Territory, List<User>>>();

                        // All territories of the sales team are loaded here, each with its users
                        // from the territory and its subterritories.
                        TerritoryCollection t1 = new TerritoryCollection(false);
                        TerritoryCollectionFilterBuilder territoryFilterBuilderFinal2 = new TerritoryCollectionFilterBuilder();
                        territoryFilterBuilderFinal2.FilterOnlyTerritoriesForSalesTeam(salesTeam.BlSalesTeam);
                        t1.LoadItems(territoryFilterBuilderFinal2);

                        foreach (var terr in t1)
                        {
                            UserCollection u1 = new UserCollection();
                            UserCollectionFilterBuilder userFilterBuilder = new UserCollectionFilterBuilder();
                            userFilterBuilder.FilterPrimaryAndSecondaryUsersFromTerritoryAndSubTerritories(terr);
                            u1.LoadItems(userFilterBuilder);

                            collection.Add(new Tuple<Territory, List<User>>(terr, u1.ToList()));
                        }

                        // Groups territories by the length of their hierarchy path and processes
                        // the groups from shortest to longest path.
                        var t = collection.GroupBy(x => x.Item1.HierarchyPath.Count).OrderBy(x => x.Key);
                        Tuple<Territory, List<User>> currentPlayerTerritory = null;
                        // currentPlayerTerritory keeps the last territory, at this or an earlier
                        // depth, that contains the current user, and it carries over to later
                        // groups.
                        foreach (var i in t)
                        {
                            // Takes the first territory at this depth whose users include the
                            // current player, or null when none do.
                            Tuple<Territory, List<User>> player = i.FirstOrDefault(x => x.Item2.Any(y => y.UserInternalId == ApplicationSessionContext.Instance.CurrentUser.UserInternalId));
                            if (player != null)
                            {
                                currentPlayerTerritory = player;
                            }
                            // A depth with a single territory gives nothing to compete with; it
                            // only updates currentPlayerTerritory.
                            if (i.Count() > 1)
                            {
                                // The player belongs to one of this depth's territories, so the
                                // team is anchored there and marked as containing the current
                                // user. Territories without users are left out of the competitive
                                // teams.
                                if (player != null)
                                {
                                    var gameTeams = new List<LeaderboardGameTeam>();
                                    foreach (var tuple in i)
                                    {
                                        if (tuple.Item2.Any())
                                        {
                                            gameTeams.Add(new LeaderboardGameTeam(salesTeam, tuple.Item1, tuple.Item2));
                                        }
                                    }

                                    if (gameTeams.Any())
                                    {
                                        var territorialGameTeam = new TerritorialGameTeam(gameTeamFormatter, salesTeam, player.Item1, GetLeaderboardPlayersForGame)
                                        {
                                            ContainsCurrentUser = true,
                                            CompetitiveTeams = gameTeams
                                        };

                                        _allTeams.Add(territorialGameTeam);
                                    }
                                }
                                else if (currentPlayerTerritory != null)
                                {
                                    // The player is in none of this depth's territories but was
                                    // found at a shorter path, so the team is anchored on that
                                    // territory with ContainsCurrentUser false. If the player was
                                    // never found, no team is added for this depth.
                                    var gameTeams = new List<LeaderboardGameTeam>();

                                    foreach (var tuple in i)
                                    {
                                        if (tuple.Item2.Any())
                                        {
                                            gameTeams.Add(new LeaderboardGameTeam(salesTeam, tuple.Item1, tuple.Item2));
                                        }
                                    }

                                    if (gameTeams.Any())
                                    {
                                        var territorialGameTeam = new TerritorialGameTeam(gameTeamFormatter, salesTeam, currentPlayerTerritory.Item1, GetLeaderboardPlayersForGame)
                                        {
                                            ContainsCurrentUser = false,
                                            CompetitiveTeams = gameTeams
                                        };

                                        _allTeams.Add(territorialGameTeam);
                                    }
                                }
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Sums the display points of every KPI that is valid for the context and relevant to it,
        /// across all active non-manager games.
        /// </summary>
        private async Task<int?> GetCollectiblePointsAsync(GameContext context)
        {
            int? collectiblePoints = null;

            if (this._gamificationData != null && this._gamificationData.Games != null && _gamificationData.Games.Any())
            {
                // Caches the relevance answer per KpiId for this call, so the same KPI appearing
                // in several games is sent to the filter only once.
                var relevantKpiIds = new Dictionary<int, bool>();
                // Starts at 0 once data exists, so a context with no relevant KPIs returns 0
                // rather than null.
                collectiblePoints = 0;
                foreach (UserGame userGame in _gamificationData.GetActiveGames().Where(x => !x.IsManager))
                {
                    foreach (GameKpi kpi in userGame.Kpis)
                    {
                        if (context.GetIsKpiValidForContext(kpi, userGame, justForCurrentLevel: false))
                        {
                            bool relevant;
                            if (!relevantKpiIds.TryGetValue(kpi.KpiId, out relevant))
                            {
                                relevant = await IsRelevantToContextAsync(kpi, context);
                                relevantKpiIds[kpi.KpiId] = relevant;
                            }

                            if (relevant)
                            {
                                // Points are added for every matching KPI even when its relevance
                                // came from the cache. For example, KPI 7 in two games worth 3 and
                                // 4 points gives 7 with one filter call.
                                collectiblePoints += kpi.GetDisplayPoints();
                            }
                        }
                    }
                }
            }

            return collectiblePoints;
        }

        /// <summary>
        /// Asks the filter provider whether the KPI applies to the given context.
        /// </summary>
        private async Task<bool> IsRelevantToContextAsync(GameKpi gameKpi, GameContext context)
        {
            // We just call code inside filter.
            return await _customerFilterProvider.GetIsKpiRelevantToGameContextAsync(gameKpi, context);
        }

        /// <summary>
        /// Asks the filter provider whether the KPI is already counted for the temporary object
        /// with this id.
        /// </summary>
        private async Task<bool> IsRelevantToTempObjectAsync(GameKpi gameKpi, string tempsObjectId)
        {
            // We just call code inside filter.
            return await _customerFilterProvider.GetIsKpiRelevantToTempObjectAsync(gameKpi, tempsObjectId);
        }

        /// <summary>
        /// Runs fire-and-forget from GetLeaderboardPlayersForGame. It fetches the leaderboard,
        /// stores it in the cache, recomputes the game's teams and raises events for anything that
        /// changed.
        /// </summary>
        private async void GetLeaderboardForGameAsync(Game game, GameTeam team)
        {
            var leaderboardData = await _gamificationManager.GetLeaderboardForGameAsync(game);
            if (leaderboardData != null)
            {
                var player = GetActualPlayer();
                foreach (LeaderboardPlayer leaderboardPlayer in leaderboardData)
                {
                    // Marks the current player's row, which FilterGameTeams and the territorial
                    // leaderboards use to find the user's team.
                    if (leaderboardPlayer.Id == player.Id)
                    {
                        leaderboardPlayer.IsRelatedToCurrentPlayer = true;
                    }

                    // Each row takes the game's target mode flag.
                    leaderboardPlayer.IsTargetMode = game.IsTargetMode;
                }
            }
            else
            {
                // A null result is cached as an empty list so later reads of the cache do not
                // fail.
                leaderboardData = new List<LeaderboardPlayer>();
            }

            if (!_leadeboardsCache.ContainsKey(game))
            {
                _leadeboardsCache.Add(game, leaderboardData);
            }
            else
            {
                _leadeboardsCache[game] = leaderboardData;
            }
            // An empty leaderboard leaves the game's cached teams untouched and raises no
            // leaderboard event.
            if (leaderboardData.Any())
            {
                var gameTeams = FilterGameTeams(game, leaderboardData);

                if (_teamsCache.ContainsKey(game))
                {
                    // Cached teams are replaced and GameTeamsDataUpdated is raised only when the
                    // number of teams changes; a different set of the same size keeps the old
                    // list.
                    if (_teamsCache[game].Count != gameTeams.Count)
                    {
                        _teamsCache[game] = gameTeams;
                        OnGameTeamsDataUpdated(game, gameTeams);
                    }
                }
                else
                {
                    // The first team list for a game is stored without raising
                    // GameTeamsDataUpdated.
                    _teamsCache.Add(game, gameTeams);
                }

                // LeaderboardDataUpdated is raised only for a team still in the game's list; a
                // null team, as passed by GetAvailableGameTeamsAsync, matches no team.
                if (_teamsCache[game].Contains(team))
                {
                    OnLeaderboardDataUpdated(game, team, team.GetLeaderboardItemsForGameInternal(game));
                }
            }
        }

        /// <summary>
        /// Limits the leaderboard to the given users and numbers the remaining rows from 1 in list
        /// order.
        /// </summary>
        private List<ILeaderboardItem> FilterLeaderboard(List<ILeaderboardItem> leaderboard, List<User> users)
        {
            // With null users every row is kept. Otherwise a row stays if its UserId matches a
            // user's UserInternalId.
            List<ILeaderboardItem> result = users == null ? leaderboard : leaderboard.Where(x => users.Any(y => y.UserInternalId == x.UserId)).ToList();
            // Ranks are written onto the items. For example, if users match only the 2nd and 4th
            // of five rows, those rows get ranks 1 and 2.
            for (int i = 0; i < result.Count; i++)
            {
                result[i].Rank = i + 1;
            }

            return result;
        }

        /// <summary>
        /// Re-raises the timeline event for the game on the UI context, using a snapshot of the
        /// handler taken before posting.
        /// </summary>
        private void HandleOnGameEventsForGameUpdated(object sender, Game game)
        {
            var handler = GameEventsForGameUpdated;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                    handler(this, game));
            }
        }

        #region Utils

        /// <summary>
        /// Filters <see cref="GameTeam"/> for the given leaderboard.
        /// <para/> 
        /// <see cref="GameTeamType.AllPlayers"/> are always added to collection.
        /// <see cref="GameTeamType.CurrentPlayer"/> teams are added when the leaderboard holds one of their players other than the current player.
        /// <see cref="GameTeamType.Territorial"/> teams are added when they have more than one competitive team; the team related to the current player is marked.
        /// </summary>
        /// <param name="game"></param>
        /// <param name="leaderboard"></param>
        private List<GameTeam> FilterGameTeams(Game game, IEnumerable<ILeaderboardItem> leaderboard)
        {
            // Materialised once, because the leaderboard is scanned once for every team.
            var leaderboardList = leaderboard.ToList();
            // Declared outside the loop, so a territorial team can fall back to the current-player
            // team found by an earlier territorial team in the list.
            LeaderboardGameTeam currentPlayerTerritorialLeaderboardTeam = null;

            var gameTeams = new List<GameTeam>();
            foreach (GameTeam gameTeam in _allTeams)
            {
                if (gameTeam.Type == GameTeamType.AllPlayers)
                {
                    gameTeams.Add(gameTeam);
                }
                else if (gameTeam.Type == GameTeamType.CurrentPlayer)
                {
                    // When the team has more users than the leaderboard has rows, the team's users
                    // are looked up in the leaderboard; otherwise the leaderboard rows are checked
                    // with ContainsPlayer. Either way the team needs a player other than the
                    // current one.
                    if (leaderboardList.Count < gameTeam.Users.Count)
                    {
                        var containsOtherPlayer = gameTeam.Users.Any(user => leaderboardList.Any(x => x.UserId == user.UserInternalId && !x.IsRelatedToCurrentPlayer));
                        if (containsOtherPlayer)
                        {
                            gameTeams.Add(gameTeam);
                        }
                    }
                    else if (leaderboardList.Any(player => gameTeam.ContainsPlayer(player) && !player.IsRelatedToCurrentPlayer))
                    {
                        gameTeams.Add(gameTeam);
                    }
                }
                else if (gameTeam.Type == GameTeamType.Territorial)
                {
                    // Builds one leaderboard per competitive territory of this team, each of them
                    // a LeaderboardGameTeam.
                    var territorialGameTeam = (TerritorialGameTeam)gameTeam;
                    var gameTeamLeaderboards = territorialGameTeam.GetLeaderboardItemsForGameInternal(game).Cast<LeaderboardGameTeam>().ToList();

                    // Filter concurrent rank. For get a current player's concurrent rank.
                    var currentPlayerTeam = gameTeamLeaderboards.FirstOrDefault(x => x.LeaderboardItems.Any(y => y.IsRelatedToCurrentPlayer));
                    // For current player rank - choose leaderboard by current player
                    if (currentPlayerTeam != null)
                    {
                        // The territory whose rows include the current player becomes the
                        // reference team for this and later territorial teams.
                        currentPlayerTerritorialLeaderboardTeam = currentPlayerTeam;
                    }
                    else if (game.IsCurrentPlayerGameManager)
                    {
                        // For management
                        // add current player's selected team, it have to be displayed in team tab
                        var selectedTeam = territorialGameTeam.CompetitiveTeams.FirstOrDefault(x => x.Territory.TerritoryInternalId == territorialGameTeam.Territory.TerritoryInternalId);
                        // Managers have no rows of their own, so the competitive team matching the
                        // anchor territory is used, and it records how many teams it competes
                        // against.
                        if (selectedTeam != null)
                        {
                            selectedTeam.NumberOfConcurrentTeams = gameTeamLeaderboards.Count;
                            currentPlayerTerritorialLeaderboardTeam = selectedTeam;
                        }
                    }
                    // For current player rank - choose leaderboard by the lowest team
                    else if (currentPlayerTerritorialLeaderboardTeam != null)
                    {
                        // With no own row here, rows whose territory HierarchyPath contains the
                        // remembered team's territory id are marked as related to the current
                        // player.
                        foreach (LeaderboardGameTeam item in gameTeamLeaderboards)
                        {
                            if (item.Territory.HierarchyPath.Contains(
                                currentPlayerTerritorialLeaderboardTeam.Territory.TerritoryInternalId))
                            {
                                item.IsRelatedToCurrentPlayer = true;
                            }
                        }
                    }
                    // Set in every case, so it can hold a team found for an earlier territorial
                    // team, or null.
                    territorialGameTeam.CurrentPlayerRelatedLeaderboardGameTeam = currentPlayerTerritorialLeaderboardTeam;
                    
                    // One competitive leaderboard gives no comparison, so the team is shown only
                    // with two or more.
                    if (gameTeamLeaderboards.Count > 1)
                    {
                        gameTeams.Add(territorialGameTeam);
                    }
                }
            }

            return gameTeams;
        }

        /// <summary>
        /// Lists a tip for each KPI that is valid at the current level and relevant to the context
        /// but not yet satisfied by the temporary object being edited.
        /// </summary>
        private async Task<List<PerformanceTip>> GetPerformanceTipsAsync(GameContext context, string tempObjectId)
        {
            List<PerformanceTip> tips = new List<PerformanceTip>();

            if (this._gamificationData != null && this._gamificationData.Games != null && _gamificationData.Games.Any())
            {
                // The relevance answers are cached per KpiId for this call, as in
                // GetCollectiblePointsAsync.
                var relevantKpiIds = new Dictionary<int, bool>();

                foreach (UserGame userGame in _gamificationData.GetActiveGames().Where(x => !x.IsManager))
                {
                    foreach (GameKpi kpi in userGame.Kpis)
                    {
                        // Unlike the point totals, only KPIs of the game's current level produce
                        // tips.
                        if (context.GetIsKpiValidForContext(kpi, userGame, justForCurrentLevel: true))
                        {
                            bool relevant;
                            if (!relevantKpiIds.TryGetValue(kpi.KpiId, out relevant))
                            {
                                relevant = await IsRelevantToContextAsync(kpi, context);
                                relevantKpiIds[kpi.KpiId] = relevant;
                            }

                            if (relevant)
                            {
                                // The temp-object check is not cached, so it runs for every
                                // relevant KPI.
                                if (!await IsRelevantToTempObjectAsync(kpi, tempObjectId))
                                {
                                    // The tip links the KPI back to its game from GetAllGames and
                                    // to the quest built from that KPI.
                                    Game game = GetAllGames().FirstOrDefault(x => x.Id == userGame.Id);
                                    Quest quest = game.GetAllQuests().FirstOrDefault(x => x.GameKpiId == kpi.Id);

                                    tips.Add(new PerformanceTip(game, quest));
                                }
                            }
                        }
                    }
                }
            }

            return tips;
        }

        // Event handler for the GamificationManager that gained points were updated
        private void HandleOnGamificationManagerGainedPointsUpdated(object sender, EventArgs e)
        {
            // Takes a snapshot of the handler and posts the call to the UI context, so subscribers
            // run there and not on the manager's thread.
            EventHandler handler = GainedPointsUpdated;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                    handler(this, EventArgs.Empty));
            }
        }

        // Event raiser for the GamesChanged that the items has changed
        private void OnRaiseGamesChanged()
        {
            // GamesChanged is posted to the UI context after InvalidateAsync has rebuilt the
            // games.
            EventHandler handler = GamesChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                    handler(this, EventArgs.Empty));
            }
        }
        /// <summary>
        /// Posts GameTeamsDataUpdated with the game and its new team list to the UI context.
        /// </summary>
        private void OnGameTeamsDataUpdated(Game game, List<GameTeam> newGameTeams)
        {
            EventHandler<GameTeamsUpdatedEventArgs> handler = GameTeamsDataUpdated;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                    handler(this, new GameTeamsUpdatedEventArgs(game, newGameTeams)));
            }
        }
        /// <summary>
        /// Posts LeaderboardDataUpdated for one team of a game, together with that team's
        /// leaderboard items, to the UI context.
        /// </summary>
        private void OnLeaderboardDataUpdated(
            Game game,
            GameTeam gameTeam,
            IEnumerable<ILeaderboardItem> leaderboards
        )
        {
            var updatedHandler = LeaderboardDataUpdated;
            if (updatedHandler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                    updatedHandler(this, new LeaderboardDataUpdatedEventArgs(game, gameTeam, leaderboards)));
            }
        }

        /// <summary>
        /// The callback teams use to read leaderboards: it returns cached rows filtered to the
        /// given users and can start a refresh.
        /// </summary>
        private List<ILeaderboardItem> GetLeaderboardPlayersForGame(Game game, List<User> users, GameTeam gameTeam, bool shouldGetNewData)
        {
            // An empty entry is added first so the cache lookup below cannot fail before any fetch
            // has finished.
            if (!_leadeboardsCache.ContainsKey(game))
            {
                _leadeboardsCache.Add(game, new List<LeaderboardPlayer>());
            }

            // The refresh is not awaited; this call returns the cached rows, and fresh data
            // arrives later through the events raised in GetLeaderboardForGameAsync.
            if (shouldGetNewData)
            {
                GetLeaderboardForGameAsync(game, gameTeam);
            }

            // A copy of the cached list is filtered, so the cache keeps all its rows, but the
            // ranks are written onto the shared items.
            return FilterLeaderboard(_leadeboardsCache[game].ToList(), users);
        }

        #endregion Utils
    }
}
