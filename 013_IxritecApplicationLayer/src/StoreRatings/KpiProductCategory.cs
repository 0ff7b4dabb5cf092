using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Products;
using Ixritec.ApplicationLayer.StoreRatings.Exceptions;

namespace Ixritec.ApplicationLayer.StoreRatings
{
    /// <summary>
    /// Pairs one key performance indicator with one product category. Every child category keeps
    /// the same parent indicator and the same repository.
    /// </summary>
    public class KpiProductCategory
    {
        readonly StoreRatingRepository _storeRatingRepository;

        /// <summary>
        /// Constructor.
        /// </summary>
        internal KpiProductCategory(KeyPerformanceIndicator keyPerformanceIndicator, ProductCategory productCategory, StoreRatingRepository storeRatingRepository)
        {
            KeyPerformanceIndicator = keyPerformanceIndicator;
            ProductCategory = productCategory;
            _storeRatingRepository = storeRatingRepository;
        }

        /// <summary>
        /// Gets the active date.
        /// </summary>
		public DateTime Date
        {
            // The date comes from the shared repository, so it always matches the parent
            // indicator's date.
            get { return _storeRatingRepository.Date; }
        }

        /// <summary>
        /// Gets the product category name.
        /// </summary>
        public string Name
        {
            get
            {
                string name = string.Empty;
                
                // The prefix is a formatted built-in name, or the raw CustomId for custom
                // indicators. For any other type it stays empty, which gives a name such as " -
                // Beverages".
                switch(KeyPerformanceIndicator.KeyPerformanceIndicatorBl.Type)
                {
                    case Ixritec.BusinessLayer.StoreRatings.KeyPerformanceIndicatorType.DistributionOfPowerProducts:
                        name = _storeRatingRepository.StoreRatingFormater.GetKeyPerformanceIndicatorName(KeyPerformanceIndicatorBuiltInType.DistributionOfPowerProducts);
	                    break;
                    case Ixritec.BusinessLayer.StoreRatings.KeyPerformanceIndicatorType.DistributionOfProducts:
                        name = _storeRatingRepository.StoreRatingFormater.GetKeyPerformanceIndicatorName(KeyPerformanceIndicatorBuiltInType.DistributionOfProducts);
	                    break;
                    case Ixritec.BusinessLayer.StoreRatings.KeyPerformanceIndicatorType.OutOfStock:
                        name = _storeRatingRepository.StoreRatingFormater.GetKeyPerformanceIndicatorName(KeyPerformanceIndicatorBuiltInType.OutOfStock);
	                    break;
                    case Ixritec.BusinessLayer.StoreRatings.KeyPerformanceIndicatorType.ProductFacings:
                        name = _storeRatingRepository.StoreRatingFormater.GetKeyPerformanceIndicatorName(KeyPerformanceIndicatorBuiltInType.ProductFacings);
	                    break;
                    case Ixritec.BusinessLayer.StoreRatings.KeyPerformanceIndicatorType.SecondaryLocations:
                        name = _storeRatingRepository.StoreRatingFormater.GetKeyPerformanceIndicatorName(KeyPerformanceIndicatorBuiltInType.SecondaryLocations);
	                    break;
                    case Ixritec.BusinessLayer.StoreRatings.KeyPerformanceIndicatorType.ShareOfShelf:
                        name = _storeRatingRepository.StoreRatingFormater.GetKeyPerformanceIndicatorName(KeyPerformanceIndicatorBuiltInType.ShareOfShelf);
	                    break;
                    case Ixritec.BusinessLayer.StoreRatings.KeyPerformanceIndicatorType.Custom:
                        // CustomId is used as it is; if it is null, string concatenation treats it
                        // as empty.
                        name = KeyPerformanceIndicator.KeyPerformanceIndicatorBl.CustomId;
                        break;
                }

                // For example, an OutOfStock prefix with the category "Dairy" gives "<formatted
                // name> - Dairy".
                name = name + " - " + ProductCategory.Name;

                return name;
            }
        }

        /// <summary>
        /// Gets the product category.
        /// </summary>
        public ProductCategory ProductCategory { get; private set; }

        /// <summary>
        /// Gets the parent key performance indicator.
        /// </summary>
        internal KeyPerformanceIndicator KeyPerformanceIndicator { get; private set; }
        
        /// <summary>
        /// Gets the achievement for this product category.
        /// </summary>
        /// <returns>Achivement percentage for this key performance indicator.</returns>
        public async Task<decimal?> GetAchievementAsync()
        {
            decimal? result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                // Achievement is calculated per category by the parent's business object. Null
                // means the business layer returned no value.
                result = KeyPerformanceIndicator.KeyPerformanceIndicatorBl.GetAchievementForProductCategory(ProductCategory.BlProductCategory);
            });

            return result;
        }

        /// <summary>
        /// Gets collection of children product categories.
        /// </summary>
        /// <returns>The collection of the product categories.</returns>
        public async Task<CollectionPresenter<KpiProductCategory>> GetChildrenAsync()
        {
            CollectionPresenter<KpiProductCategory> result = null;

            // Here the presenter is created inside the scheduled call, unlike in the parent's
            // category list, so it is null until the await completes.
            await CustomTaskScheduler.Schedule(() =>
            {
                List<KpiProductCategory> kpiProductCategories = new List<KpiProductCategory>();

                // Only direct children are loaded. Going deeper means calling GetChildrenAsync
                // again on each result.
                var productCategories = ProductCategory.BlProductCategory.Children;
                productCategories.LoadItems();
                foreach (var productCategory in productCategories)
                {
                    kpiProductCategories.Add(new KpiProductCategory(KeyPerformanceIndicator, new Products.ProductCategory(productCategory), _storeRatingRepository));
                }

                result = new CollectionPresenter<KpiProductCategory>(kpiProductCategories);
            });

            return result;
        }

        /// <summary>
        /// Gets the trend for this key performance indicator product category.
        /// </summary>
        /// <returns>Trend for this key performance indicator product category.</returns>
        /// <remarks>Returns 0 if there's no trend.</remarks>
        public async Task<decimal?> GetTrendAsync()
        {
            return await _storeRatingRepository.GetTrendAsync(this);
        }

        /// <summary>
        /// Method returns the collection of the key performance indicator product categories for the
        /// currently active period and the number of the defined historical periods.
        /// </summary>
        /// <returns>Collection of <c>KeyPerformanceIndicator</c> instances.</returns>
        public async Task<CollectionPresenter<KpiProductCategory>> GetHistoricalKpiProductCategoriesAsync()
        {
            // The parent indicator is passed together with this category, so the repository can
            // find history for this exact pairing.
            return await _storeRatingRepository.GetHistoricalKpiProductCategoriesAsync(KeyPerformanceIndicator, this);
        }

        /// <summary>
        /// Returns Key Performance Indiactor exeptions list with the specified product category.
        /// </summary>
        /// <returns>Collection of the <c>KeyPerformanceIndicatorException</c> instances for the selected Store Rating.</returns>
        public async Task<KpiException> GetKpiExceptionAsync()
        {
            // Goes through the parent so that the exception keeps this category, not the parent
            // indicator's own category.
            return await KeyPerformanceIndicator.GetKpiExceptionForProductCategoryAsync(ProductCategory);
        }
    }
}
