/*
 * A sales driver of a store rating whose achievement and impact value are read through the store
 * rating's repository on each access, and whose KPI collection is created lazily on first use.
 */
using System;

namespace Ixritec.BusinessLayer.StoreRatings
{
    /// <summary>
    /// Klasa reprezentuje sterownik sprzedaży.
    /// </summary>
    public class SalesDriver
    {
        private readonly StoreRating _storeRating;
        private readonly Lazy<KeyPerformanceIndicatorCollection> _keyPerformanceIndicatorCollection;
        internal SalesDriver(StoreRating storeRating, int salesDriverInternalId, string description)
        {
            _storeRating = storeRating;
            SalesDriverInternalId = salesDriverInternalId;
            Description = description;
            // The collection is built once, on first access to KeyPerformanceIndicators; its
            // LoadItems must still be called before Count or GetKeyPerformanceIndicatorAtIndex,
            // which throw while it is unloaded.
            _keyPerformanceIndicatorCollection = new Lazy<KeyPerformanceIndicatorCollection>(() => new KeyPerformanceIndicatorCollection(storeRating, this));
        }

        /// <summary>
        /// Identyfikator sterownika sprzedaży.
        /// </summary>
        public int SalesDriverInternalId { get; private set; }

        /// <summary>
        /// Opis sterownika sprzedaży.
        /// </summary>
        public string Description { get; internal set; }

        /// <summary>
        /// Osiągnięcie.
        /// </summary>
        public decimal? KpiAchievement
        {
            // Without an activity id on the store rating no repository call is made and null is
            // returned; otherwise the repository is asked again on every read.
            get { return _storeRating.ActivityInternalId.HasValue == false ? null : _storeRating.StoreRatingRepository.GetKpiAchievement(this); }
        }

        /// <summary>
        /// Ważność.
        /// </summary>
        public decimal ImpactValue
        {
            get { return _storeRating.StoreRatingRepository.GetImpactValue(this); }
        }      

        /// <summary>
        /// Kolekcja wskaźników KPI.
        /// </summary>
        public KeyPerformanceIndicatorCollection KeyPerformanceIndicators 
        {
            get { return _keyPerformanceIndicatorCollection.Value; }
        }
    }
}
