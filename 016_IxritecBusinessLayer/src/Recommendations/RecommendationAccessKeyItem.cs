/*
 * Holds one placeholder id and the key text that Recommendation substitutes for it in URLs.
 */
namespace Ixritec.BusinessLayer.Recommendations
{
    public class RecommendationAccessKeyItem
    {
        internal RecommendationAccessKeyItem(string id, string key)
        {
            Id = id;
            Key = key;
        }

        public string Id { get; }
        
        public string Key { get; }
    }
}
