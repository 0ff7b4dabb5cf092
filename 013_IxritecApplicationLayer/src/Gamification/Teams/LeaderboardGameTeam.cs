/*
 * Leaderboard row standing for a whole territory team rather than one player, shown under the
 * territory's name with no last name or profile picture. Its score, target, level, rank and member
 * rows start empty and are filled by TerritorialGameTeam.FillCompetitiveTeams from the players in
 * Users.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.BusinessLayer.Territories;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.ApplicationLayer.Gamification.Teams
{
	public class LeaderboardGameTeam : ILeaderboardItem
	{
		public int UserId { get; set; }

		public LeaderboardItemType Type => LeaderboardItemType.LeaderboardGameTeam;
		public string FirstName => Territory.Name;
		public string LastName => null;

		private string _initials;
		public string Initials
		{
			get
			{
				InitInitialsIfNeeded();
				return _initials;
			}
		}

		public int Rank { get; set; }

		public int NumberOfConcurrentTeams { get; set; }

		public int Level { get; set; }

		public decimal Score { get; set; }

		public short MandatoryFinished { get; set; }

		public long LatestEarnedPointsTimeTicks { get; set; }

		public bool IsRelatedToCurrentPlayer { get; internal set; }

		public decimal Target { get; set; }

		/// <summary>
		/// Example: Score 45 and Target 60 give 75; a zero Target gives 0 instead of dividing by
		/// zero.
		/// </summary>
		public decimal TargetPercentage => Target != 0 ? (Score / Target) * 100 : 0;

		public bool IsTargetMode { get; internal set; }

		public List<ILeaderboardItem> LeaderboardItems { get; internal set; }

		internal SalesTeam SalesTeam { get; }

		internal Territory Territory { get; }

		internal List<User> Users { get; }

		internal LeaderboardGameTeam(SalesTeam salesTeam, Territory territory, List<User> users)
		{
			SalesTeam = salesTeam;
			Territory = territory;
			Users = users;
			LeaderboardItems = new List<ILeaderboardItem>();
		}

		/// <summary>
		/// Completes at once with null.
		/// </summary>
		public Task<BlobFile> GetProfilePictureDataAsync() => Task.FromResult<BlobFile>(null);

		private void InitInitialsIfNeeded()
		{
			// Initials are built once by the converter and cached in upper case; later reads
			// return the cached value.
			if (_initials == null)
			{
				string initials = GamificationObjectsToInitialsConverter.ForLeaderboardGameTeam(this);
				_initials = initials.ToUpper();
			}
		}
	}
}
