/*
 * Presents one user game to the application: levels, quests, scores and targets, all read from the
 * wrapped UserGame. Levels and quests are built the first time they are needed and cached in
 * fields, so later calls return the same list instances. Quest lists are filtered by level and,
 * for an activity, by the customer's game context and the filter provider. They are then ordered
 * by one of four sorting modes, and the activity path awaits each quest's score for that activity.
 * Activity points come from the activity game manager's per-appointment scores, summed over
 * non-internal KPIs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Gamification.Components;
using Ixritec.ApplicationLayer.Gamification.Filters;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get;

namespace Ixritec.ApplicationLayer.Gamification
{
    public class Game
    {
        #region Private fields

        private readonly UserGame _userGame;
        private readonly ActivityGameManager _activityGameManager;
        private readonly CustomerKpiManager _customerKpiManager;
        private readonly CustomerFilterProvider _customerFilterProvider;
        /// <summary>
        /// Both lists stay null until InitLevelsIfNeeded or InitQuestsIfNeeded fills them, and they
        /// are never rebuilt afterwards.
        /// </summary>
        private List<Level> _levels;
        private List<Quest> _quests;

        #endregion

        #region Constructors

        /// <summary>
        /// Only stores its dependencies; no level or quest data is read from the UserGame until a
        /// method first needs it.
        /// </summary>
        internal Game(UserGame userGame, ActivityGameManager activityGameManager, 
            CustomerFilterProvider customerFilterProvider,
            CustomerKpiManager customerKpiManager)
        {
            _userGame = userGame;
            _activityGameManager = activityGameManager;
            _customerFilterProvider = customerFilterProvider;
            _customerKpiManager = customerKpiManager;
        }

        #endregion

        #region Public properties
        public string Name => _userGame.Name;
        public string Description => _userGame.Description;
        public DateTime ActiveFrom => _userGame.ActiveFrom;
        public DateTime ActiveTill => _userGame.ActiveTill;
        /// <summary>
        /// Managers get an empty quest list for activities and 0 points to the next level from the
        /// methods below.
        /// </summary>
        public bool IsCurrentPlayerGameManager => _userGame.IsManager;
        public bool IsTargetMode => _userGame.IsTargetMode;

        #endregion

        #region Internal properties

        internal int Id => _userGame.Id;

        #endregion

        #region Public methods

        /// <summary>
        /// Get details about current game level
        /// </summary>
        /// <returns>Game Level User currently is assigned with</returns>
        public Level GetCurrentLevel()
        {
            InitLevelsIfNeeded();
            // Returns null when no level is flagged current, for example when the UserGame's
            // current level number matches no defined level key.
            return _levels.FirstOrDefault(x => x.IsCurrent);
        }

        /// <summary>
        /// Get details about all game levels
        /// </summary>
        /// <returns>List of all game levels</returns>
        public List<Level> GetAllLevels()
        {
            InitLevelsIfNeeded();
            // Returns the cached list itself, so a caller that changes it changes what every later
            // call on this game sees.
            return _levels;
        }

        /// <summary>
        /// Get all Quests (goals that generate points in game) for current game level
        /// </summary>
        /// <param name="sorting">Sorting methodology</param>
        /// <returns>List of quests for current game level set in desired order</returns>
        public List<Quest> GetQuestsForCurrentLevel(QuestSortingType sorting = QuestSortingType.NotStartedQuestsFirst)
        {
            // The default sorting is NotStartedQuestsFirst, as in every public quest method here.
            return GetQuestsForLevel(GetCurrentLevel(), sorting);
        }

        /// <summary>
        /// Get all Quests (goals that generate points in game) for current game level relevant to customer in activity
        /// </summary>
        /// <param name="activity">Activity where filter is applied</param>
        /// <param name="sorting">Sorting methodology</param>
        /// <returns>List of quests relevant to customer in activity for current game level set in desired order</returns>
        public async Task<List<Quest>> GetQuestsForCurrentLevelRelevantToActivityAsync(CustomerActivity activity,  QuestSortingType sorting = QuestSortingType.NotStartedQuestsFirst)
        {
            return await GetQuestsForLevelRelevantToActivityAsync(GetCurrentLevel(), activity, sorting);
        }

        /// <summary>
        /// Get all Quests (goals that generate points in game) for specific game level
        /// </summary>
        /// <param name="level">Level for which quests are returned</param>
        /// <param name="sorting">Sorting methodology</param>
        /// <returns>List of quests for specific game level set in desired order</returns>
        public List<Quest> GetQuestsForLevel(Level level, QuestSortingType sorting = QuestSortingType.NotStartedQuestsFirst)
        {
            InitQuestsIfNeeded();
            List<Quest> quests = new List<Quest>();
            // Level membership is decided by Quest; a null level gets only quests without a level.
            foreach (var quest in _quests.Where(x => x.GetQuestBelongsToLevel(level)))
            {
                quests.Add(quest);
            }
            return GetSortedQuest(quests, sorting);
        }

        /// <summary>
        /// Get all Quests (goals that generate points in game) for specific game level relevant in activity
        /// </summary>
        /// <param name="level">Level for which quests are returned</param>
        /// <param name="activity">Activity where filter is applied</param>
        /// <param name="sorting">Sorting methodology</param>
        /// <returns>List of quests relevant to activity for specific game level set in desired order</returns>
        public async Task<List<Quest>> GetQuestsForLevelRelevantToActivityAsync(Level level, CustomerActivity activity,  QuestSortingType sorting = QuestSortingType.NotStartedQuestsFirst)
        {
            InitQuestsIfNeeded();
            var quests = new List<Quest>();
            // A null activity, or one that yields no customer, leaves the list empty, and it is
            // still passed through sorting below.
            var customer = activity != null ? await activity.GetCustomerAsync() : null;
            if (customer != null && !IsCurrentPlayerGameManager)
            {
                var gameContext = GameContext.CreateGameContextForActivity(activity, customer);
                // Set before either relevance check below reads this context.
                gameContext.ShowFinishedQuests = true;
                foreach (var quest in _quests.Where(x => x.GetQuestBelongsToLevel(level)))
                {
                    // A two-stage filter: the context's own KPI check runs first, and the filter
                    // provider is consulted only for KPIs that pass it.
                    if (gameContext.GetIsKpiValidForContext(quest.GameKpi, _userGame, false))
                    {
                        if (await IsRelevantToContext(quest.GameKpi, gameContext))
                        {
                            quests.Add(quest);
                        }
                    }
                }
            }
            // Sorting here uses activity-specific scores, unlike GetQuestsForLevel.
            return await GetSortedQuestForActivityAsync(quests, activity, sorting);
        }

        /// <summary>
        /// Get all points collected for current terriotry
        /// </summary>
        /// <returns>Overall points collected for current territory</returns>
        public decimal GetOverallPoints()
        {
            return _userGame.GetCurrentScore();
        }

        /// <summary>
        /// Get game target for current territory
        /// </summary>
        /// <returns>Game target for current territory</returns>
        public decimal GetOverallTarget()
        {
            return _userGame.Target;
        }

        /// <summary>
        /// Get completed percentage for current territory target
        /// </summary>
        /// <returns>Percentage of overall achieved points from game target</returns>
        public decimal GetOverallTargetPercentage()
        {
            var target = GetOverallTarget();
            var points = GetOverallPoints();
            // A zero target returns 0 instead of dividing by zero. Example: target 200 and 50
            // points give 25.
            if (target == 0)
                return 0;
            return (points / target) * 100;
        }

        /// <summary>
        /// Get points collected in current activity
        /// </summary>
        /// <param name="activity">Customer Activity</param>
        /// <returns>Sum of all points player generated for current activity</returns>
        public async Task<decimal> GetPointsForActivityAsync(CustomerActivity activity)
        {
            return await CalculateTotalPoints(activity);
        }

        /// <summary>
        /// Get number of points to reach next level
        /// </summary>
        /// <returns>Number of points needed to achieve to reach next level</returns>
        public decimal GetPointsToNextLevel()
        {
            decimal result = 0;
            // Managers always get 0.
            if (!IsCurrentPlayerGameManager)
            {
                InitLevelsIfNeeded();
                var currentLevel = GetCurrentLevel();
                // The next level is found by number + 1, so a gap in level numbering makes this
                // return 0. This also returns 0 if there is no current level.
                var nextLevel = currentLevel == null ? null : _levels.FirstOrDefault(x => x.LevelNumber == (currentLevel.LevelNumber + 1));
                if (nextLevel != null)
                {
                    // The result is not clamped, so points past the next threshold give a negative
                    // value. Example: threshold 500 with 320 points gives 180; with 600 points it
                    // gives -100.
                    result = (nextLevel.Threshold - GetOverallPoints());
                }
            }
            return result;
        }
        internal List<Quest> GetAllQuests()
        {
            InitQuestsIfNeeded();
            return _quests;
        }
        #endregion

        #region Private methods
        private void InitLevelsIfNeeded()
        {
            if (_levels == null)
            {
                _levels = new List<Level>();
                if (_userGame.Definition.Levels != null)
                {
                    // Each level is flagged current by comparing its key with this number, so at
                    // most one level per key matches.
                    var currentLevelNumber = _userGame.GetCurrentLevel();

                    foreach (var levelData in _userGame.Definition.Levels)
                    {
                        // The dictionary key becomes the level number, and the list follows the
                        // enumeration order of Definition.Levels.
                        _levels.Add(new Level(levelData.Key, levelData.Value.Threshold, levelData.Key == currentLevelNumber));
                    }
                }
                else
                {
                    // Without level definitions there is a single current level 1 with threshold
                    // 0, so GetCurrentLevel is never null in that case.
                    _levels.Add(new Level(1, 0, true));
                }
            }
        }

        private void InitQuestsIfNeeded()
        {
            if (_quests == null)
            {
                _quests = new List<Quest>();
                // Internal KPIs never become quests; CalculateTotalPoints skips them too, so
                // activity points match the visible quests.
                foreach (var questKpi in _userGame.Kpis.Where(x => !x.Internal))
                {
                    _quests.Add(Quest.CreateQuest(questKpi, _userGame, _activityGameManager, _customerKpiManager));
                }
            }
        }

        private async Task<decimal> CalculateTotalPoints(CustomerActivity activity)
        {
            // Fetched on every call; nothing here caches the points data.
            ActivityQuestsData activityPoints = await _activityGameManager.GetActivityPointsDataAsync();
            decimal totalPointsAmount = 0;
            if (activityPoints != null && activity != null)
            {
                // Missing points data, a null activity, or an activity without an internal id all
                // give 0.
                if (activity.ActivityInternalId.HasValue)
                {
                    foreach (var gameKpi in _userGame.Kpis)
                    {
                        if (gameKpi.Internal)
                        {
                            continue;
                        }
                        // Scores are looked up by appointment id and KPI id and summed. Example:
                        // two non-internal KPIs scoring 10 and 5 for this appointment give 15.
                        var result = activityPoints.GetScoreForAppointment(activity.ActivityInternalId.Value, gameKpi.Id);
                        totalPointsAmount += result;
                    }
                }
            }
            return totalPointsAmount;
        }

        private List<Quest> GetSortedQuest(List<Quest> quests, QuestSortingType sorting)
        {
            var list = new List<Quest>();
            // There is no default branch, so a sorting value not listed here returns an empty
            // list.
            switch (sorting)
            {
                case (QuestSortingType.NotStartedQuestsFirst):
                    list = GetNotStartedQuestsFirst(quests);
                    break;
                case (QuestSortingType.HighestEarnedPointsFirst):
                    list = GetQuestWithHighestEarnedPointsFirst(quests);
                    break;
                case (QuestSortingType.MandatoryThenOptionalThenRepetitive):
                    list = GetMandatoryThenOptionalThenRepetitiveQuest(quests);
                    break;
                case (QuestSortingType.None):
                    list = quests;
                    break;
            }
            return list;
        }
        /// <summary>
        /// Quests without MaxProgress are classed by Score alone: positive counts as completed,
        /// otherwise not started. Quests with MaxProgress are classed by Progress: 0 is not
        /// started, below the maximum is partial, and anything else is completed. Example:
        /// MaxProgress 10 with Progress 4 is partial, and Progress 10 is completed.
        /// </summary>
        private List<Quest> GetNotStartedQuestsFirst(List<Quest> quests)
        {
            var list = new List<Quest>();
            List<Quest> completedQuests = new List<Quest>();
            List<Quest> partiallyCompleteQuests = new List<Quest>();
            List<Quest> notStartedQuests = new List<Quest>();
            foreach (var quest in quests)
            {
                if (quest.MaxProgress == null)
                {
                    if (quest.Score > 0)
                    {
                        completedQuests.Add(quest);
                    } else
                    {
                        notStartedQuests.Add(quest);
                    }
                    continue;
                } else
                {
                    if (quest.Progress == 0)
                    {
                        notStartedQuests.Add(quest);
                    }
                    else if (quest.Progress < quest.MaxProgress)
                    {
                        partiallyCompleteQuests.Add(quest);
                    } else
                    {
                        completedQuests.Add(quest);
                    }
                }
            }
            // OrderBy puts false before true, so quests that have a MaxProgress come first within
            // each group, then GameKpiId breaks ties.
            list.AddRange(notStartedQuests.OrderBy(x => x.MaxProgress == null).ThenBy(y => y.GameKpiId));
            list.AddRange(partiallyCompleteQuests.OrderBy(x => x.GameKpiId));
            list.AddRange(completedQuests.OrderBy(x => x.MaxProgress == null).ThenBy(y => y.GameKpiId));

            return list;
        }
        private List<Quest> GetQuestWithHighestEarnedPointsFirst(List<Quest> quests)
        {
            var list = new List<Quest>();
            var questsWithScore = quests.Select(quest => new Tuple<Quest, decimal>(quest, quest.Score)).ToList();

            // OrderByDescending is stable, so quests with equal scores keep their input order.
            list.AddRange(questsWithScore.OrderByDescending(x => x.Item2).Select(x => x.Item1));

            return list;
        }
        private List<Quest> GetMandatoryThenOptionalThenRepetitiveQuest(List<Quest> quests)
        {
            // Descending on booleans puts true first, giving mandatory quests first, then
            // non-repeatable before repeatable, then alphabetical by name.
            return quests.OrderByDescending(x => x.Mandatory).ThenByDescending(y => !y.IsRepeatable).ThenBy(z => z.Name).ToList();
        }
        private async Task<List<Quest>> GetSortedQuestForActivityAsync(List<Quest> quests, CustomerActivity activity, QuestSortingType sorting)
        {
            var list = new List<Quest>();
            switch (sorting)
            {
                case (QuestSortingType.NotStartedQuestsFirst):
                    list = await GetNotStartedQuestsFirstAsync(quests, activity);
                    break;
                case (QuestSortingType.HighestEarnedPointsFirst):
                    list = await GetQuestWithHighestEarnedPointsFirstAsync(quests, activity);
                    break;
                case (QuestSortingType.MandatoryThenOptionalThenRepetitive):
                    // This mode ignores the activity and matches the synchronous ordering.
                    list = GetMandatoryThenOptionalThenRepetitiveQuest(quests);
                    break;
                case (QuestSortingType.None):
                    list = quests;
                    break;
            }
            return list;
        }
        /// <summary>
        /// Uses the same buckets as GetNotStartedQuestsFirst, but a quest without MaxProgress is
        /// classed by its score for this activity. Progress is still read from the quest itself. No
        /// GameKpiId ordering is applied here, so input order is kept within ties.
        /// </summary>
        private async Task<List<Quest>> GetNotStartedQuestsFirstAsync(List<Quest> quests, CustomerActivity activity)
        {
            var sortedQuests = new List<Quest>();
            List<Quest> completedQuests = new List<Quest>();
            List<Quest> partiallyCompleteQuests = new List<Quest>();
            List<Quest> notStartedQuests = new List<Quest>();
            foreach (var quest in quests)
            {
                // Scores are awaited one quest at a time, in list order.
                var score = await quest.GetScoreAsync(activity);
                if (quest.MaxProgress == null)
                {
                    if (score > 0)
                    {
                        completedQuests.Add(quest);
                    }
                    else
                    {
                        notStartedQuests.Add(quest);
                    }
                    continue;
                }
                else
                {
                    if (quest.Progress == 0)
                    {
                        notStartedQuests.Add(quest);
                    }
                    else if (quest.Progress < quest.MaxProgress)
                    {
                        partiallyCompleteQuests.Add(quest);
                    }
                    else
                    {
                        completedQuests.Add(quest);
                    }
                }

            }
            sortedQuests.AddRange(notStartedQuests.OrderBy(x => x.MaxProgress == null));
            sortedQuests.AddRange(partiallyCompleteQuests);
            sortedQuests.AddRange(completedQuests.OrderBy(x => x.MaxProgress == null));

            return sortedQuests;
        }
        private async Task<List<Quest>> GetQuestWithHighestEarnedPointsFirstAsync(List<Quest> quests, CustomerActivity activity)
        {
            var sortedQuests = new List<Quest>();
            var questsWithScore = new List<Tuple<Quest, decimal>>();
            foreach (var quest in quests)
            {
                // Each score is awaited in turn before sorting, so the sort itself runs on already
                // fetched values.
                var score = await quest.GetScoreAsync(activity);
                questsWithScore.Add(new Tuple<Quest, decimal>(quest, score));
            }          
            sortedQuests.AddRange(questsWithScore.OrderByDescending(x => x.Item2).Select(x => x.Item1));

            return sortedQuests;
        }
        private async Task<bool> IsRelevantToContext(GameKpi gameKpi, GameContext context)
        {
            return await _customerFilterProvider.GetIsKpiRelevantToGameContextAsync(gameKpi, context);
        }
        #endregion

        #region Equals
        /// <summary>
        /// Compares by game Id only, and a null argument gives false. This is an overload taking
        /// Game, not an override of object.Equals.
        /// </summary>
        public bool Equals(Game game)
        {
            return game != null && game.Id == Id;
        }
        #endregion
    }
}
