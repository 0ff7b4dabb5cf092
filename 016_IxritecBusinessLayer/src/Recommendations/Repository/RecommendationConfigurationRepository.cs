/*
 * Reads recommendation access keys from the XML configuration named Recommendation and caches them
 * in a static list shared by all instances. The first call to GetRecommendationAccessKeyItems
 * loads the document and collects every AccessKey element under an AccessKeys element inside
 * Configuration. It keeps only those with a non-empty Id attribute. Later calls return the cached
 * list until ClearCache drops it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Recommendations.Repository
{
    internal class RecommendationConfigurationRepository: ConfigurationRepository
    {
        /// <summary>
        /// Null means not loaded yet, while an empty list means loaded with no keys. A missing
        /// document is therefore not retried until ClearCache runs.
        /// </summary>
        private static List<RecommendationAccessKeyItem> _cacheRecommendationAccessKeyItems;
        private XDocument _configurationDocument;

        internal IEnumerable<RecommendationAccessKeyItem> GetRecommendationAccessKeyItems()
        {
            if (_cacheRecommendationAccessKeyItems == null)
            {
                _cacheRecommendationAccessKeyItems = new List<RecommendationAccessKeyItem>();
                InitConfiguration();

                if (_configurationDocument != null)
                {
                    foreach (var accessKeyElement in GetAccessKeyElements())
                    {
                        var accessKeyId = GetAttributeValue(accessKeyElement.Attribute(RecommendationConfigurationConst.Id));
                        var accessKeysKey = GetAttributeValue(accessKeyElement.Attribute(RecommendationConfigurationConst.Key));

                        // The Key attribute may be empty; only the Id decides whether an item is
                        // kept.
                        if (!string.IsNullOrEmpty(accessKeyId))
                        {
                            _cacheRecommendationAccessKeyItems
                                .Add(new RecommendationAccessKeyItem(accessKeyId, accessKeysKey));
                        }
                    }
                }
            }

            return _cacheRecommendationAccessKeyItems;
        }

        internal static void ClearCache()
        {
            if (_cacheRecommendationAccessKeyItems != null)
            {
                _cacheRecommendationAccessKeyItems.Clear();
                // Setting the field to null, not just clearing the list, makes the next read load
                // the configuration again.
                _cacheRecommendationAccessKeyItems = null;
            }
        }

        private void InitConfiguration()
        {
            XmlConfigurationRepository.InitConfiguration(RecommendationConfigurationConst.ConfigNameCustomer, out _configurationDocument);
        }

        private IEnumerable<XElement> GetAccessKeyElements()
        {
            var accessKeyElements = new List<XElement>();
            // Without an AccessKeys element under Configuration, the result is an empty list.
            // AccessKey elements are matched at any depth below AccessKeys.
            if (_configurationDocument.Descendants("Configuration").Descendants()
                    .FirstOrDefault(x => x.Name == RecommendationConfigurationConst.AccessKeys) != null)
            {
                accessKeyElements.AddRange(_configurationDocument
                    .Descendants("Configuration")
                    .Descendants(RecommendationConfigurationConst.AccessKeys)
                    .Descendants()
                    .Where(x => x.Name == RecommendationConfigurationConst.AccessKey));
            }
            return accessKeyElements;
        }
    }
}
