/*
 * Links an activity id to a recommendation id. The recommendation id is a long, so it is not
 * interchangeable with int keys.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.PrimaryKeys
{
    public struct RecommendationLogPrimaryKey
    {
        internal RecommendationLogPrimaryKey(int activityInternalId, long recommendationInternalId) : this()
        {
            ActivityInternalId = activityInternalId;
            RecommendationInternalId = recommendationInternalId;
        }

        public int ActivityInternalId { get; set; }

        public long RecommendationInternalId { get; set; }
    }
}
