/*
 * Territorial game team whose leaderboard lists competing territory teams instead of players.
 * CompetitiveTeams is filled first; a leaderboard request then builds the flat list of all member
 * users once, gets their player rows from LeaderboardPlayerRetrievalFunc, and gives each team
 * summed scores and targets, its highest level, finished missions and latest earned-points time,
 * and a rank. Only teams with at least one player row are returned, ordered by rank.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.BusinessLayer.Territories;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.ApplicationLayer.Gamification.Teams
{
	public class TerritorialGameTeam : GameTeam
	{
		internal SalesTeam SalesTeam { get; }

		internal Territory Territory { get; }

		internal List<LeaderboardGameTeam> CompetitiveTeams { get; set; }

		private List<User> _allBelongingUsers;

		private string _displayName;

		public LeaderboardGameTeam CurrentPlayerRelatedLeaderboardGameTeam { get; internal set; }

		public override GameTeamType Type => GameTeamType.Territorial;

		public override string DisplayName
		{
			get
			{
				// Recomputed while the cached name is null or whitespace; once a non-blank name is
				// set it is kept.
				if (string.IsNullOrWhiteSpace(_displayName))
				{
					_displayName = GetDisplayName();
				}
				return _displayName;
			}
		}

		internal bool ContainsCurrentUser { get; set; }

		internal TerritorialGameTeam(
			IGameTeamFormatter gameTeamFormatter,
			SalesTeam salesTeam,
			Territory territory,
			Func<Game, List<User>, GameTeam, bool, List<ILeaderboardItem>> leaderboardPlayerRetrievalFunc)
			: base(gameTeamFormatter, null, leaderboardPlayerRetrievalFunc)
		{
			SalesTeam = salesTeam;
			Territory = territory;
			CompetitiveTeams = new List<LeaderboardGameTeam>();
		}

		public override List<ILeaderboardItem> GetLeaderboardItemsForGame(Game game) => GetLeaderboardItemsForGame(game, true);

		internal override List<ILeaderboardItem> GetLeaderboardItemsForGameInternal(Game game) => GetLeaderboardItemsForGame(game, false);

		private List<ILeaderboardItem> GetLeaderboardItemsForGame(Game game, bool getNewData)
		{
			// The users list is cached on first call, so CompetitiveTeams and their Users must be
			// complete before the first leaderboard request; users of teams added later are not
			// included.
			InitAllBelongingUsersIfNeeded();
			FillCompetitiveTeams(game, getNewData);

			return CompetitiveTeams.Where(x => x.LeaderboardItems.Any()).Cast<ILeaderboardItem>().OrderBy(x => x.Rank).ToList();
		}

		private void InitAllBelongingUsersIfNeeded()
		{
			if (_allBelongingUsers == null)
			{
				_allBelongingUsers = new List<User>();
				foreach (LeaderboardGameTeam competitiveTeam in CompetitiveTeams)
				{
					_allBelongingUsers.AddRange(competitiveTeam.Users);
				}
			}
		}

		private void FillCompetitiveTeams(Game game, bool getNewData)
		{
			List<ILeaderboardItem> linkedLeaderboardItems = LeaderboardPlayerRetrievalFunc(game, _allBelongingUsers, this, getNewData);
			var competitiveTeamInfos = new List<Tuple<LeaderboardGameTeam, int, long>>();
			foreach (LeaderboardGameTeam competitiveTeam in CompetitiveTeams)
			{
				// Reset on each pass so a flag from an earlier call does not survive when the
				// current player is no longer linked.
				competitiveTeam.IsRelatedToCurrentPlayer = false;
				decimal competitiveTeamScore = 0;
				decimal competitiveTeamTarget = 0;
				int competitiveTeamLevel = 0;
				short competitiveTeamMissions = 0;
				long competitiveLatestEarnedPointsTimeTicks = 0;
				var existingLeaderboardItems = new List<ILeaderboardItem>();
				foreach (User user in competitiveTeam.Users)
				{
					// Users with no matching player row add nothing. Example: members at levels 3
					// and 5 with scores 40 and 60 give level 5 and score 100.
					ILeaderboardItem leaderboardItem = linkedLeaderboardItems.FirstOrDefault(x => x.UserId == user.UserInternalId);
					if (leaderboardItem != null)
					{
						existingLeaderboardItems.Add(leaderboardItem);
						competitiveTeamScore += leaderboardItem.Score;
						competitiveTeamTarget += leaderboardItem.Target;
						competitiveTeamLevel = competitiveTeamLevel < leaderboardItem.Level ? leaderboardItem.Level : competitiveTeamLevel;
						competitiveTeamMissions = competitiveTeamMissions < leaderboardItem.MandatoryFinished ? leaderboardItem.MandatoryFinished : competitiveTeamMissions;
						competitiveLatestEarnedPointsTimeTicks = competitiveLatestEarnedPointsTimeTicks < leaderboardItem.LatestEarnedPointsTimeTicks ? leaderboardItem.LatestEarnedPointsTimeTicks : competitiveLatestEarnedPointsTimeTicks;
					}
				}

				if (existingLeaderboardItems.Any(x => x.IsRelatedToCurrentPlayer))
				{
					competitiveTeam.IsRelatedToCurrentPlayer = true;
				}
				else if (CurrentPlayerRelatedLeaderboardGameTeam != null
					&& competitiveTeam.Territory.HierarchyPath.Contains(CurrentPlayerRelatedLeaderboardGameTeam.Territory.TerritoryInternalId))
				{
					competitiveTeam.IsRelatedToCurrentPlayer = true;
				}

				competitiveTeam.LeaderboardItems = existingLeaderboardItems.OrderBy(x => x.Rank).ToList();
				competitiveTeam.Score = competitiveTeamScore;
				competitiveTeam.Target = competitiveTeamTarget;
				competitiveTeam.Level = competitiveTeamLevel;
				competitiveTeam.MandatoryFinished = competitiveTeamMissions;
				competitiveTeam.LatestEarnedPointsTimeTicks = competitiveLatestEarnedPointsTimeTicks;
				competitiveTeam.IsTargetMode = existingLeaderboardItems.Any(x => x.IsTargetMode);
				// Teams without any player row keep zeroed totals but are not ranked, so their
				// Rank and NumberOfConcurrentTeams are not updated.
				if (existingLeaderboardItems.Any())
				{
					competitiveTeamInfos.Add(new Tuple<LeaderboardGameTeam, int, long>(competitiveTeam, competitiveTeamMissions, competitiveLatestEarnedPointsTimeTicks));
				}
			}

			// Sorted descending by target percentage in target-mode games and by score otherwise;
			// ties go to more finished missions, then to the earlier latest-points time. Example:
			// two teams at 100 points and 2 missions with ticks 300 and 500 rank 1 and 2.
			var sortedCompetitiveTeamInfos = competitiveTeamInfos
				.OrderByDescending(x => game.IsTargetMode ? x.Item1.TargetPercentage : x.Item1.Score)
				.ThenByDescending(x => x.Item2)
				.ThenBy(x => x.Item3).ToList();
			// Ranks run from 1 to n without shared ranks, and every ranked team receives the count
			// n.
			int rank = 1;
			int competitiveTeamsCount = sortedCompetitiveTeamInfos.Count;
			foreach (Tuple<LeaderboardGameTeam, int, long> competitiveTeamInfo in sortedCompetitiveTeamInfos)
			{
				competitiveTeamInfo.Item1.Rank = rank;
				competitiveTeamInfo.Item1.NumberOfConcurrentTeams = competitiveTeamsCount;
				rank++;
			}
		}

		private string GetDisplayName()
		{
			string displayName;
			if (ContainsCurrentUser)
			{
				displayName = string.Format(GameTeamFormatter.KnownTerritoryLevelGameTeamName, Territory.Name);
			}
			else
			{
				// Without the current user, the name depends on how deep the first competing team
				// sits. Example: own path length 2 and team path length 3 use
				// KnownTerritoryGameTeamName; length 4 passes 4 to
				// UnknownTerritoryLevelGameTeamName. First throws on an empty list, so at least
				// one competitive team must exist here.
				if (CompetitiveTeams.First().Territory.HierarchyPath.Count == Territory.HierarchyPath.Count + 1)
				{
					displayName = string.Format(GameTeamFormatter.KnownTerritoryGameTeamName, Territory.Name);
				}
				else
				{
					displayName = string.Format(GameTeamFormatter.UnknownTerritoryLevelGameTeamName, CompetitiveTeams.First().Territory.HierarchyPath.Count);
				}
			}

			return displayName;
		}
	}
}
