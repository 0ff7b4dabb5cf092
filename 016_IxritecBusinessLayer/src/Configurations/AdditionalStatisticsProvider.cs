/*
 * Reads the customization configuration named StatisticsData from the Config table through the
 * current database context and returns it as a string. One lazily created instance is shared, and
 * the query runs again on each read of the property rather than being cached.
 */
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Configurations
{
    /// <summary>
    /// Поставщик данных конфигурации дополнительной статистики
    /// </summary>
    public class AdditionalStatisticsProvider
    {

        /// <summary>
        /// Имя конфигурации с данными
        /// </summary>
        private const string StatisticsDataConfigurationName = "StatisticsData";

        /// <summary>
        /// Coalesce takes CFG_DATASD first, then CFG_DATACD, then CFG_DATAVD. The limit 1 keeps the
        /// result to at most one row for the scalar read.
        /// </summary>
        private const string SelectStatement = @"
         SELECT Coalesce(Config.CFG_DATASD, Config.CFG_DATACD, Config.CFG_DATAVD) as Config
         FROM Config
         WHERE CFG_Name = @statisticsDataConfigurationName and CFG_Kind = ""Customization"" limit 1";

        private static AdditionalStatisticsProvider _instance;

        /// <summary>
        /// Возвращает экземпляр объекта
        /// </summary>
        public static AdditionalStatisticsProvider Instance
        {
            // The instance is built on the first read of Instance and reused afterwards.
            get { return _instance ?? (_instance = new AdditionalStatisticsProvider()); }
        }
        /// <summary>
        /// Возвращает значения конфигурации
        /// </summary>
        public string AdditionalStatisticsConfiguration => DatabaseContext.Current.Database.ExecuteScalar<string>(
                    SelectStatement, false, new DbStringParameter("statisticsDataConfigurationName", StatisticsDataConfigurationName, true));
    }
}
