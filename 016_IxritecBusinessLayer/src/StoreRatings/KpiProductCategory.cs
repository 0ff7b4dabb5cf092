/*
 * A product category paired with a KPI achievement, either fixed at construction or fetched on
 * demand through a delegate that takes the category id and the owning indicator.
 */
using System;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.StoreRatings
{
    /// <summary>
    /// Kategoria produktowa powiązana ze wskaźnikiem KPI.
    /// </summary>
    internal class KpiProductCategory : ProductCategory
    {
        private decimal? _achievement;
        private readonly int _productCategoryInternalId;
        private readonly Func<int, KeyPerformanceIndicator, decimal?> _getAchievement;
        private readonly KeyPerformanceIndicator _keyPerformanceIndicator;
        /// <summary>
        /// Lazy form, as built by KeyPerformanceIndicator for Custom indicators; the achievement
        /// stays null until GetAchievement is called.
        /// </summary>
        internal KpiProductCategory(int productCategoryInternalId, KeyPerformanceIndicator keyPerformanceIndicator, Func<int, KeyPerformanceIndicator, decimal?> getAchievement)
            :base(productCategoryInternalId)
        {
            _achievement = null;
            _productCategoryInternalId = productCategoryInternalId;
            _keyPerformanceIndicator = keyPerformanceIndicator;
            _getAchievement = getAchievement;
        }
        /// <summary>
        /// Fixed form: with no indicator or delegate, GetAchievement always returns the value given
        /// here.
        /// </summary>
        internal KpiProductCategory(int productCategoryInternalId, decimal achievement)
            : base(productCategoryInternalId)
        {
            _productCategoryInternalId = productCategoryInternalId;
            _achievement = achievement;
            _keyPerformanceIndicator = null;
            _getAchievement = null;
        }

        /// <summary>
        /// Metoda pobiera osiągnięcie kategorii produktowej powiązanej z wskaźnikiem KPI.
        /// </summary>
        /// <returns>Osiąnięcie kategorii produktowej.</returns>
        internal decimal? GetAchievement()
        {
            // When both are set the delegate runs on every call and overwrites the stored value,
            // so results are not cached.
            if (_keyPerformanceIndicator != null && _getAchievement != null)
            {
                _achievement = _getAchievement(_productCategoryInternalId, _keyPerformanceIndicator);
            }
            return _achievement;
        }
    }
}
