using System.Threading.Tasks;
using Ixritec.ApplicationLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.StoreRatings
{
    /// <summary>
    /// One team's rating. The repository may be null; in that case the rating is kept unscaled and
    /// the trend is null.
    /// </summary>
    public class SalesTeamRating
    {
        readonly decimal? _rating;
        readonly SalesTeam _salesTeam;
        readonly StoreRatingRepository _storeRatingRepository;

        internal SalesTeamRating(SalesTeam salesTeam, decimal? rating, StoreRatingRepository storeRatingRepository)
        {
            _salesTeam = salesTeam;
            // The value is scaled once, here. Rating returns the stored result and does no scaling
            // of its own.
            _rating = storeRatingRepository != null ? storeRatingRepository.StoreRatingFormater.GetScaledStoreRatingValue(rating, true) : rating;
            _storeRatingRepository = storeRatingRepository;
        }

        /// <summary>
        /// Gets the rating percentage.
        /// </summary>
        public decimal? Rating
        {
            get { return _rating; }
        }

        /// <summary>
        /// Gets the sales team for this rating.
        /// </summary>
        public SalesTeam SalesTeam
        {
            get { return _salesTeam; }
        }

        /// <summary>
        /// Gets the trend for this sales team rating.
        /// </summary>
        /// <returns>Trend for this sales team rating.</returns>
        /// <remarks>Returns 0 if there's no trend.</remarks>
        public async Task<decimal?> GetTrendAsync()
        {
            // Null stands for "no repository", which is different from a trend value coming back
            // from the repository.
            decimal? result = null;
            
            if (_storeRatingRepository != null)
            {
                // The trend is for the store as a whole, not per team, so every team built from
                // the same repository gets the same value.
                result = await _storeRatingRepository.GetTrendAsync();
            }
	        
            return result;
        }
    }
}
