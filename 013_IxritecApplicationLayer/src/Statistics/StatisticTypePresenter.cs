/*
 * Lists the statistics a user can pin, and keeps which ones are pinned to each location both in
 * memory and in the application settings. Pinned lists load lazily. The first read after
 * construction or ResetStatisticTypes parses the stored configuration and fills every location at
 * once. Pin and unpin change the in-memory list, then rewrite the stored lists of all locations,
 * then raise StatisticTypePinned or StatisticTypeUnpinned. The configured statistics are parsed
 * from an XML string on every call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Configurations;

namespace Ixritec.ApplicationLayer.Statistics
{
    /// <summary>
    /// Holds the statistics pinned to each location for the signed-in user. They are kept in the
    /// application settings as a StatisticsConfiguration under a key of the user, by their Key.
    /// The statistics built from the configuration are read from the StatisticsData
    /// customization: &lt;Customization&gt; holding a &lt;Statistic Id Label Parameter /&gt; for each.
    /// </summary>
    public class StatisticTypePresenter
    {
        /// <summary>
        /// The user's internal id is appended, so each user has separate pinned lists.
        /// </summary>
        private const string StatisticsConfigurationSetting = "StatisticsConfiguration_";

        /// <summary>
        /// One entry per PinnedLocation value. An entry whose StatisticTypes is null counts as not
        /// loaded.
        /// </summary>
        private readonly List<PinnedStatisticTypes> _pinnedStatisticTypes =
            Enum.GetValues(typeof(PinnedLocation)).Cast<PinnedLocation>().Select(x => new PinnedStatisticTypes(x)).ToList();

        public event EventHandler<PinnedEventArgs> StatisticTypePinned;
        public event EventHandler<PinnedEventArgs> StatisticTypeUnpinned;

        /// <summary>
        /// Drops the pinned statistics of every location, so they are loaded again for the user.
        /// </summary>
        public void ResetStatisticTypes()
        {
            foreach (var pinnedStatisticTypes in _pinnedStatisticTypes)
            {
                pinnedStatisticTypes.StatisticTypes = null;
            }
        }

        /// <summary>
        /// One statistic of each type, then the statistics built from the configuration.
        /// </summary>
        public CollectionPresenter<Statistic> GetStatisticTypes()
        {
            // Each StatisticType except ConfigurationBuildIn gets a plain Statistic. Statistics of
            // that kind come only from the parsed configuration, each with its own id, label and
            // parameter.
            return new CollectionPresenter<Statistic>(Enum.GetValues(typeof(StatisticType)).Cast<StatisticType>()
                .Where(x => x != StatisticType.ConfigurationBuildIn).Select(x => new Statistic(x))
                .Concat(GetConfigurationBuildInStatistics()).ToList());
        }

        public CollectionPresenter<Statistic> GetPinnedStatisticTypes(PinnedLocation location)
        {
            // The list is copied with ToList, so changing the returned collection does not pin or
            // unpin anything.
            return new CollectionPresenter<Statistic>(GetPinnedStatisticTypesList(location).ToList());
        }

        /// <summary>
        /// A statistic already pinned to the location is not pinned again.
        /// </summary>
        public void PinStatisticType(Statistic statistic, PinnedLocation location)
        {
            var statisticTypes = GetPinnedStatisticTypesList(location);
            if (statisticTypes.Contains(statistic))
            {
                // Returning here also skips the save and the event.
                return;
            }

            statisticTypes.Add(statistic);
            // The list changes before the save, so the new pin is written; the event follows the
            // store.
            SaveStatisticsConfiguration();
            OnStatisticTypePinned(new PinnedEventArgs(statistic, location));
        }

        public void UnpinStatisticType(Statistic statistic, PinnedLocation location)
        {
            // Remove returns false when the statistic was not pinned there; then nothing is saved
            // and no event fires.
            if (GetPinnedStatisticTypesList(location).Remove(statistic))
            {
                SaveStatisticsConfiguration();
                OnStatisticTypeUnpinned(new PinnedEventArgs(statistic, location));
            }
        }

        protected virtual void OnStatisticTypePinned(PinnedEventArgs e)
        {
            // The delegate is copied first, so an unsubscribe between the check and the call
            // cannot lead to calling null.
            var handler = StatisticTypePinned;
            if (handler != null)
                handler(this, e);
        }

        protected virtual void OnStatisticTypeUnpinned(PinnedEventArgs e)
        {
            var handler = StatisticTypeUnpinned;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// The first read after a reset loads every location; keys that name neither a configured
        /// statistic nor a statistic type are skipped.
        /// </summary>
        private List<Statistic> GetPinnedStatisticTypesList(PinnedLocation location)
        {
            // Single throws when no entry matches, but the field initializer creates one for each
            // enum value.
            var pinnedStatisticTypes = _pinnedStatisticTypes.Single(x => x.Location == location);
            // One stored configuration holds every list, so all locations are loaded together.
            if (pinnedStatisticTypes.StatisticTypes == null)
            {
                var statisticsConfiguration = ReadStatisticsConfiguration();
                var configurationBuildInStatistics = GetConfigurationBuildInStatistics();
                foreach (var pinned in _pinnedStatisticTypes)
                {
                    pinned.StatisticTypes = new List<Statistic>();
                    // A location with no stored list loads as empty.
                    foreach (var key in GetPinnedKeys(statisticsConfiguration, pinned.Location) ?? new List<string>())
                    {
                        StatisticType type;
                        // A configured Id is tried before a type name, so an Id that equals a type
                        // name resolves to the configured statistic. A key that is neither is
                        // dropped. Enum.TryParse also accepts numeric strings, such as "3".
                        var configurationBuildInStatistic = configurationBuildInStatistics.FirstOrDefault(x => x.Id == key);
                        if (configurationBuildInStatistic != null)
                        {
                            pinned.StatisticTypes.Add(configurationBuildInStatistic);
                        }
                        else if (Enum.TryParse(key, out type))
                        {
                            pinned.StatisticTypes.Add(new Statistic(type));
                        }
                    }
                }
            }

            return pinnedStatisticTypes.StatisticTypes;
        }

        private static List<ConfigurationBuildInStatistic> GetConfigurationBuildInStatistics()
        {
            // Null or empty gives no configured statistics; malformed XML makes XDocument.Parse
            // throw.
            var value = AdditionalStatisticsProvider.Instance.AdditionalStatisticsConfiguration;
            if (string.IsNullOrEmpty(value))
            {
                return new List<ConfigurationBuildInStatistic>();
            }

            // Statistic elements are found at any depth, and a missing attribute casts to null
            // instead of throwing.
            return XDocument.Parse(value).Descendants("Statistic")
                .Select(x => new ConfigurationBuildInStatistic((string)x.Attribute("Id"), (string)x.Attribute("Label"), (string)x.Attribute("Parameter")))
                .ToList();
        }

        private static List<string> GetPinnedKeys(StatisticsConfiguration statisticsConfiguration, PinnedLocation location)
        {
            switch (location)
            {
                case PinnedLocation.ActivityDashboard:
                    return statisticsConfiguration.ActivityDashboardString;
                case PinnedLocation.DayEndSummary:
                    return statisticsConfiguration.DayEndSummaryString;
                case PinnedLocation.ActivityEndSummary:
                    return statisticsConfiguration.ActivityEndSummaryString;
                default:
                    // Any other location, MainDashboard included, uses the main dashboard list.
                    return statisticsConfiguration.MainDashboardString;
            }
        }

        private string GetSettingKey()
        {
            // CurrentUser is read without a null check, so a user must be signed in.
            return StatisticsConfigurationSetting + ApplicationSessionContext.Instance.CurrentUser.UserInternalId;
        }

        private StatisticsConfiguration ReadStatisticsConfiguration()
        {
            var value = ApplicationSessionContext.Instance.ApplicationSettingsFactory.Create().GetSettingAsString(GetSettingKey());
            if (string.IsNullOrEmpty(value))
            {
                // With nothing stored, every location starts with no pins.
                return new StatisticsConfiguration();
            }

            // Reads the XML that SaveStatisticsConfiguration writes with the same serializer type.
            using (var reader = XmlReader.Create(new StringReader(value)))
            {
                return (StatisticsConfiguration)new DataContractSerializer(typeof(StatisticsConfiguration)).ReadObject(reader);
            }
        }

        /// <summary>
        /// Writes the pinned statistics of every location; the statistics set stays as stored.
        /// </summary>
        private void SaveStatisticsConfiguration()
        {
            // The stored object is read again and only the location lists are replaced.
            var statisticsConfiguration = ReadStatisticsConfiguration();
            // Each list is saved as the statistics' Key values. On load these are matched again,
            // first against configured Ids and then against type names.
            statisticsConfiguration.MainDashboardString = GetPinnedStatisticTypesList(PinnedLocation.MainDashboard).Select(x => x.Key).ToList();
            statisticsConfiguration.ActivityDashboardString = GetPinnedStatisticTypesList(PinnedLocation.ActivityDashboard).Select(x => x.Key).ToList();
            statisticsConfiguration.DayEndSummaryString = GetPinnedStatisticTypesList(PinnedLocation.DayEndSummary).Select(x => x.Key).ToList();
            statisticsConfiguration.ActivityEndSummaryString = GetPinnedStatisticTypesList(PinnedLocation.ActivityEndSummary).Select(x => x.Key).ToList();

            var value = new StringBuilder();
            // The writer is disposed before the builder is read, so all output has been flushed
            // into it.
            using (var writer = XmlWriter.Create(value))
            {
                new DataContractSerializer(typeof(StatisticsConfiguration)).WriteObject(writer, statisticsConfiguration);
            }

            ApplicationSessionContext.Instance.ApplicationSettingsFactory.Create().SetSettingAsString(GetSettingKey(), value.ToString());
        }
    }
}
