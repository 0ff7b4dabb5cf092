/*
 * Adapts DocumentOperationLog to a recommendation, using the RecommendationStart and
 * RecommendationEnd pair and taking the internal id of the recommendation's business object as the
 * document id.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Recommendations;
using Ixritec.BusinessLayer.OperationLogs;

namespace Ixritec.ApplicationLayer.OperationLogs
{
    public class RecommendationOperationLog : DocumentOperationLog
    {
        private Recommendation _recommendation;

        public RecommendationOperationLog(Recommendation recommendation) : base(OperationCode.RecommendationStart, OperationCode.RecommendationEnd)
        {
            this._recommendation = recommendation;
        }

        /// <summary>
        /// Recommendations supply no definition id, so an already completed task holding null is
        /// returned.
        /// </summary>
        protected override Task<int?> GetDefinitionIdAsync()
        {
            return Task.FromResult(default(int?));
        }

        /// <summary>
        /// Read through the business object each time, so it reflects whatever id that object
        /// currently holds.
        /// </summary>
        protected override long? DocumentId => _recommendation.RecommendationBl.RecommendationInternalId;
    }
}
