/*
 * Holds the configuration name and the XML element and attribute names that are read when loading
 * recommendation access keys.
 */
namespace Ixritec.BusinessLayer.Recommendations.Repository
{
    internal class RecommendationConfigurationConst
    {
        internal const string ConfigNameCustomer = "Recommendation";
        internal const string AccessKeys = "AccessKeys";
        internal const string AccessKey = "AccessKey";
        internal const string Id = "Id";
        internal const string Key = "Key";
    }
}
