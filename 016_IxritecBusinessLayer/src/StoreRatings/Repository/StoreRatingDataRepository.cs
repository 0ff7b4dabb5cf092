/*
 * Abstract base that holds the state shared by store rating data repositories and the contract
 * that derived classes fill in. The constructor stores the given rating and formatter, then
 * creates its own configuration repository, four value converters and two empty int-keyed
 * dictionaries. None of these objects are shared between repository instances. Derived classes
 * read this state through protected fields and supply the description, note, default flag, sales
 * drivers, KPIs and KPI achievement through six abstract methods.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.StoreRatings.Repository
{
    /// <summary>
    /// This is the base repository for the Store Rating data
    /// </summary>
    internal abstract class StoreRatingDataRepository
    {
        #region Fields

        protected readonly StoreRating StoreRating;
        protected readonly IStoreRatingFormater StoreRatingFormater;
        protected readonly XmlConfigurationRepository XmlConfigurationRepository;

        protected readonly RecalculationKpiAchievementTypeToDbValueConverter RecalculationKpiAchievementTypeToDbValueConverter;
        protected readonly RecalculationKpiOverAchievementTypeToDbValueConverter RecalculationKpiOverAchievementTypeToDbValueConverter;
        protected readonly AchievementTypeToDbValueConverter AchievementTypeToDbValueConverter;
        protected readonly TargetOperatorToDbValueConverter TargetOperatorToDbValueConverter;

        /// <summary>
        /// Starts empty, and nothing in this class adds entries, so a derived class must fill it
        /// before reading it; each int key maps to a whole list of KPIs.
        /// </summary>
        protected readonly Dictionary<int, List<KeyPerformanceIndicator>> KeyPerformanceIndicators;
        /// <summary>
        /// The values are nullable, so a key can be present with a null achievement, which a lookup
        /// can tell apart from a missing key.
        /// </summary>
        protected readonly Dictionary<int, decimal?> SalesDriverKpiAchievements;

        #endregion

        #region Constructor

        /// <summary>
        /// Both arguments are stored without null checks, so a null formatter only fails later,
        /// when a derived class uses it.
        /// </summary>
        protected StoreRatingDataRepository(StoreRating storeRating, IStoreRatingFormater storeRatingFormater)
        {
            this.StoreRating = storeRating;
            StoreRatingFormater = storeRatingFormater;
            XmlConfigurationRepository = new XmlConfigurationRepository();

            this.RecalculationKpiAchievementTypeToDbValueConverter = new RecalculationKpiAchievementTypeToDbValueConverter();
            this.RecalculationKpiOverAchievementTypeToDbValueConverter = new RecalculationKpiOverAchievementTypeToDbValueConverter();
            this.AchievementTypeToDbValueConverter = new AchievementTypeToDbValueConverter();
            this.TargetOperatorToDbValueConverter = new TargetOperatorToDbValueConverter();

            KeyPerformanceIndicators = new Dictionary<int, List<KeyPerformanceIndicator>>();
            SalesDriverKpiAchievements = new Dictionary<int, decimal?>();
        }

        #endregion

        #region Abstract methods

        internal abstract string GetStoreRatingDescription();

        internal abstract string GetStoreRatingNote();

        internal abstract bool GetIsDefaultConfiguration();

        internal abstract List<SalesDriver> GetSalesDrivers(List<SalesDriver> salesDrivers);

        internal abstract List<KeyPerformanceIndicator> GetKeyPerformanceIndicators(SalesDriver salesDriver);

        /// <summary>
        /// May return null instead of a number.
        /// </summary>
        internal abstract decimal? GetKpiAchievement(SalesDriver salesDriver);

        #endregion
    }
}
