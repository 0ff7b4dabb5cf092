/*
 * Wraps a business-layer key performance indicator for the application layer. Create builds the
 * wrapper and copies a snapshot of the business values into read-only properties. Date, InternalId
 * and the async methods instead read the wrapped object or the shared StoreRatingRepository at
 * call time. Business-layer calls run inside CustomTaskScheduler.Schedule, and their results are
 * turned into application objects after the await. Both exception getters fetch raw exception data
 * and pass it to GetKpiException, which picks a wrapper class from the data's ExceptionDataType.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Products;
using Ixritec.ApplicationLayer.StoreRatings.Exceptions;
using BlKeyPerformanceIndicator = Ixritec.BusinessLayer.StoreRatings.KeyPerformanceIndicator;
using BlKeyPerformanceIndicatorType = Ixritec.BusinessLayer.StoreRatings.KeyPerformanceIndicatorType;
using BlTargetOperator = Ixritec.BusinessLayer.StoreRatings.TargetOperator;
using BlProductCategory = Ixritec.BusinessLayer.Products.ProductCategory;
using BlProductCategoryCollection = Ixritec.BusinessLayer.Products.ProductCategoryCollection;
using BlKpiProductException = Ixritec.BusinessLayer.StoreRatings.KpiProductException;
using BlKpiProductWithValueException = Ixritec.BusinessLayer.StoreRatings.KpiProductWithValueException;
using BlKpiLocationsException = Ixritec.BusinessLayer.StoreRatings.KpiLocationsException;
using BlCustomKpiProductException = Ixritec.BusinessLayer.StoreRatings.CustomKpiProductException;
using BlCustomKpiLocationException = Ixritec.BusinessLayer.StoreRatings.CustomKpiLocationException;
using BlCustomKpiProductWithValueException = Ixritec.BusinessLayer.StoreRatings.CustomKpiProductWithValueException; 
using BlCustomKpiOtherException = Ixritec.BusinessLayer.StoreRatings.CustomKpiOtherException;
using BlCustomKpiGenInfoException = Ixritec.BusinessLayer.StoreRatings.CustomKpiGenInfoException;
using BlCustomKpiGenInfoWithValueException = Ixritec.BusinessLayer.StoreRatings.CustomKpiGenInfoWithValueException;
using BlKpiExceptionData = Ixritec.BusinessLayer.StoreRatings.KpiExceptionData;
using BlKpiExceptionDataType = Ixritec.BusinessLayer.StoreRatings.KpiExceptionDataType;

namespace Ixritec.ApplicationLayer.StoreRatings
{
    /// <summary>
    /// Instances can only come from the static Create method because the constructor is private, so
    /// every instance has had FillProperties applied.
    /// </summary>
    public class KeyPerformanceIndicator
    {
        /// <summary>
        /// Wrapped business object that the live properties, product category loading and exception
        /// lookups read from; it is also handed to callers through KeyPerformanceIndicatorBl.
        /// </summary>
        readonly BlKeyPerformanceIndicator _keyPerformanceIndicator;
        /// <summary>
        /// Repository shared with the sales driver, product categories and exception wrappers;
        /// trend and history requests are delegated to it with this instance as the key.
        /// </summary>
        readonly StoreRatingRepository _storeRatingRepository;

        /// <summary>
        /// Constructor.
        /// </summary>
        KeyPerformanceIndicator(BlKeyPerformanceIndicator keyPerformanceIndicator, SalesDriver salesDriver, StoreRatingRepository storeRatingRepository)
        {
            // Only the references are stored here; the snapshot properties stay at their defaults
            // until FillProperties runs, which is why Create calls it immediately after
            // construction.
            _keyPerformanceIndicator = keyPerformanceIndicator;
            SalesDriver = salesDriver;
            _storeRatingRepository = storeRatingRepository;
        }

        /// <summary>
        /// Gets the active date.
        /// </summary>
		public DateTime Date
        {
            // Read from the repository on every access rather than copied, so it reports whatever
            // date the repository currently holds.
            get { return _storeRatingRepository.Date; }
        }

        /// <summary>
        /// Gets the internal ID of the key performance indicator.
        /// </summary>
        public string InternalId
        {
            // Read through to the business object on each access, unlike Description and the other
            // snapshot properties.
            get { return _keyPerformanceIndicator.KeyPerformanceIndicatorInternalId; }
        }

        /// <summary>
        /// Gets the description of the key performance indicator.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Gets the indicator achievement type.
        /// </summary>
        public AchievementType AchievementType { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is fully achieved.
        /// </summary>
        public bool TargetIsFullyAchieved { get; private set; }

        /// <summary>
        /// Gets the achievement in percent.
        /// </summary>
        public decimal? Achievement { get; private set; }

        /// <summary>
        /// Gets a value indicating whether [product category is valid].
        /// </summary>
        public bool ProductCategoryIsValid { get; private set; }

        /// <summary>
        /// Gets the target operator.
        /// </summary>
        public TargetOperator TargetOperator { get; private set; }

        /// <summary>
        /// Gets the target value.
        /// </summary>
        public decimal TargetValue { get; private set; }

        /// <summary>
        /// Gets the impact value.
        /// </summary>
        public decimal ImpactValue { get; private set; }

        /// <summary>
        /// Gets wraped business object
        /// Is internal because used by the business object method calls.
        /// </summary>
        internal BlKeyPerformanceIndicator KeyPerformanceIndicatorBl
        {
            // Lets KpiProductCategory and other application classes reach the business object to
            // read its Type and CustomId and to request per-category achievement.
            get { return _keyPerformanceIndicator; }
        }

        /// <summary>
        /// Gets the sales driver.
        /// Is internal because used by the business object method calls.
        /// </summary>
        internal SalesDriver SalesDriver { get; private set; }

        /// <summary>
        /// Gets the type of the key performance indicator.
        /// </summary>
        /// <returns>The <see cref="KeyPerformanceIndicatorBuiltInType"/> for built in key performance indicators otherwise null.</returns>
        internal KeyPerformanceIndicatorBuiltInType? BuiltInType
        {
            get
            {
                // Starts as null, so Custom and any business type without a case below yield null
                // rather than a built-in type.
                KeyPerformanceIndicatorBuiltInType? type = null;
                
                // Maps the six listed business types one-to-one onto the application enum; for
                // example OutOfStock becomes KeyPerformanceIndicatorBuiltInType.OutOfStock.
                switch(_keyPerformanceIndicator.Type)
                {
                    case BlKeyPerformanceIndicatorType.DistributionOfPowerProducts:
                        type = KeyPerformanceIndicatorBuiltInType.DistributionOfPowerProducts;
                        break;
                    case BlKeyPerformanceIndicatorType.DistributionOfProducts:
                        type = KeyPerformanceIndicatorBuiltInType.DistributionOfProducts;
                        break;
                    case BlKeyPerformanceIndicatorType.OutOfStock:
                        type = KeyPerformanceIndicatorBuiltInType.OutOfStock;
                        break;
                    case BlKeyPerformanceIndicatorType.ProductFacings:
                        type = KeyPerformanceIndicatorBuiltInType.ProductFacings;
                        break;
                    case BlKeyPerformanceIndicatorType.SecondaryLocations:
                        type = KeyPerformanceIndicatorBuiltInType.SecondaryLocations;
                        break;
                    case BlKeyPerformanceIndicatorType.ShareOfShelf:
                        type = KeyPerformanceIndicatorBuiltInType.ShareOfShelf;
                        break;
                }

                // Callers that use .Value on this result must first be sure the type is one of the
                // six mapped built-in types.
                return type;
            }
        }

        /// <summary>
        /// Gets collection of KPI products categories.
        /// </summary>
        /// <returns>The collection of the key performance indicators.</returns>
        public async Task<CollectionPresenter<KpiProductCategory>> GetKpiProductCategoriesAsync()
        {
            // The list is filled inside the scheduled lambda and only read after the await, so the
            // returned collection is complete when the task finishes.
            List<KpiProductCategory> kpiProductCategories = new List<KpiProductCategory>();

            // SecondaryLocations is not in this list, so those indicators, and any other unlisted
            // type, get an empty collection without any scheduled work.
            if (_keyPerformanceIndicator.Type.Equals(BlKeyPerformanceIndicatorType.DistributionOfProducts) ||
                _keyPerformanceIndicator.Type.Equals(BlKeyPerformanceIndicatorType.DistributionOfPowerProducts) ||
                _keyPerformanceIndicator.Type.Equals(BlKeyPerformanceIndicatorType.OutOfStock) ||
                _keyPerformanceIndicator.Type.Equals(BlKeyPerformanceIndicatorType.ProductFacings) ||
                _keyPerformanceIndicator.Type.Equals(BlKeyPerformanceIndicatorType.ShareOfShelf) ||
                _keyPerformanceIndicator.Type.Equals(BlKeyPerformanceIndicatorType.Custom))
            {
                // Loading the business collections runs through the custom scheduler, like every
                // other business-layer call in this class.
                await CustomTaskScheduler.Schedule(() =>
                {
                    // When the indicator has its own category, only that category's direct
                    // children are returned, not the category itself.
                    if(_keyPerformanceIndicator.ProductCategory != null)
                    {
                        var productCategories = _keyPerformanceIndicator.ProductCategory.Children;
                        // Items are loaded explicitly before enumeration, matching how every
                        // business collection in these classes is read.
                        productCategories.LoadItems();
                        foreach (var productCategory in productCategories)
                        {
                            // Each child is wrapped twice, first as an application ProductCategory
                            // and then as a KpiProductCategory tied back to this indicator and the
                            // shared repository.
                            kpiProductCategories.Add(new KpiProductCategory(this, new Products.ProductCategory(productCategory), _storeRatingRepository));
                        }
                    }
                    else if(_keyPerformanceIndicator.AllowedRecalculateProductCategories)
                    {
                        // Reached only when there is no own category and the business object
                        // allows recalculating categories; if neither holds, the result stays
                        // empty.
                        var productCategories = new BlProductCategoryCollection(true, false);
                        productCategories.LoadItems();
                        foreach (var productCategory in productCategories)
                        {
                            kpiProductCategories.Add(new KpiProductCategory(this, new Products.ProductCategory(productCategory), _storeRatingRepository));
                        }
                    }
                });
            }

            // The result is never null; unsupported types or a lack of categories give an empty
            // presenter.
            return new CollectionPresenter<KpiProductCategory>(kpiProductCategories);
        }

        /// <summary>
        /// Gets the trend for this key performance indicator.
        /// </summary>
        /// <returns>Trend for this key performance indicator.</returns>
        /// <remarks>Returns 0 if there's no trend.</remarks>
		public async Task<decimal?> GetTrendAsync()
        {
            // The repository computes the trend and is given this instance so it can identify
            // which indicator to look up.
            return await _storeRatingRepository.GetTrendAsync(this);
        }

        /// <summary>
        /// Gets the trend for this key performance indicator.
        /// </summary>
        /// <returns>Trend for this key performance indicator.</returns>
        /// <remarks>Returns 0 if there's no trend.</remarks>
        public async Task<decimal?> GetTrendInPercentageAsync()
        {
            // Same delegation as GetTrendAsync, but the repository returns the trend expressed as
            // a percentage.
            return await _storeRatingRepository.GetTrendInPercentageAsync(this);
        }

        /// <summary>
        /// Method returns the collection of the key performance indicators for the 
        /// currently active period and the number of the defined historical periods.
        /// </summary>
        /// <returns>Collection of <c>KeyPerformanceIndicator</c> instances.</returns>
        public async Task<CollectionPresenter<KeyPerformanceIndicator>> GetHistoricalKeyPerformanceIndicatorsAsync()
        {
            // History is assembled by the repository from this indicator, covering the active
            // period plus the configured historical periods.
            return await _storeRatingRepository.GetHistoricalKeyPerformanceIndicatorsAsync(this);
        }

        /// <summary>
        /// Returns Key Performance Indiactor exeptions list for StoreRating.
        /// </summary>
        /// <returns>Collection of the <c>KeyPerformanceIndicatorException</c> instances for the selected Store Rating.</returns>
        public async Task<KpiException> GetKpiExceptionAsync()
        {
            // Both locals are assigned inside the scheduled lambda and read only after the await
            // completes.
            BlKpiExceptionData blException = null;
            ProductCategory productCategory = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                // May be null when the business object reports no exception data, and
                // GetKpiException then returns null.
                blException = _keyPerformanceIndicator.GetKpiException();

                BlProductCategory blProductCategory = _keyPerformanceIndicator.ProductCategory;
                // A missing business category is passed on as null, so exception wrappers built
                // from this path may have no category.
                productCategory = blProductCategory != null ? new ProductCategory(blProductCategory) : null;
            });

            // The mapping to application wrappers happens after the await, outside the scheduler.
            return GetKpiException(blException, productCategory);
        }

        /// <summary>
        /// Returns Key Performance Indiactor exeptions list with the specified product category for StoreRating.
        /// </summary>
        /// <returns>Collection of the <c>KeyPerformanceIndicatorException</c> instances for the selected Store Rating.</returns>
        internal async Task<KpiException> GetKpiExceptionForProductCategoryAsync(ProductCategory productCategory)
        {
            BlKpiExceptionData blException = null;
    
            await CustomTaskScheduler.Schedule(() => 
            {
                // The caller must pass a non-null category, because its BlProductCategory is
                // dereferenced here without a check.
                blException = _keyPerformanceIndicator.GetKpiExceptionForProductCategory(productCategory.BlProductCategory);
            });

            // The same category object the caller supplied is attached to the resulting exception
            // wrapper.
            return GetKpiException(blException, productCategory);
        }

        /// <summary>
        /// Creates the KeyPerformanceIndicator object and populates it's data.
        /// </summary>
        /// <param name="keyPerformanceIndicator"></param>
        /// <returns>The KeyPerformanceIndicator object.</returns>
        internal static KeyPerformanceIndicator Create(BlKeyPerformanceIndicator keyPerformanceIndicator, SalesDriver salesDriver, StoreRatingRepository storeRatingRepository)
        {
            // Construction and filling must happen in this order, because FillProperties only sets
            // properties and relies on the instance already existing.
            var result = new KeyPerformanceIndicator(keyPerformanceIndicator, salesDriver, storeRatingRepository);
            result.FillProperties(keyPerformanceIndicator);

            return result;
        }

        /// <summary>
        /// Fills the data.
        /// </summary>
        /// <param name="keyPerformanceIndicator">The key performance indicator.</param>
        void FillProperties(BlKeyPerformanceIndicator keyPerformanceIndicator)
        {
            Description = keyPerformanceIndicator.Description;
            // A plain numeric cast, so the application AchievementType values must line up
            // numerically with the business enum values.
            AchievementType = (AchievementType)keyPerformanceIndicator.AchievementType;
            TargetIsFullyAchieved = keyPerformanceIndicator.TargetIsFullyAchieved;
            Achievement = keyPerformanceIndicator.Achievement;
            ProductCategoryIsValid = keyPerformanceIndicator.ProductCategoryIsValid;
            TargetValue = keyPerformanceIndicator.TargetValue;
            ImpactValue = keyPerformanceIndicator.ImpactValue;
            // Inclusive and exclusive operators are collapsed: LessThanOrEqual and LessThan both
            // become LessThan, and the two greater variants become GreaterThan. Any other business
            // value leaves TargetOperator at its default.
            switch(keyPerformanceIndicator.TargetOperator)
            {
                case BlTargetOperator.LessThanOrEqual:
                case BlTargetOperator.LessThan:
                    TargetOperator = TargetOperator.LessThan;
                    break;
                case BlTargetOperator.GreaterThanOrEqual:
                case BlTargetOperator.GreaterThan:
                    TargetOperator = TargetOperator.GreaterThan;
                    break;
            }
        }

        /// <summary>
        /// Converts raw business exception data into the matching application exception wrapper,
        /// sharing the repository and the given category with it.
        /// </summary>
        KpiException GetKpiException(BlKpiExceptionData blException, ProductCategory productCategory)
        {
            // Stays null when no data was returned or when the data type matches none of the cases
            // below.
            KpiException kpiException = null;

            if (blException != null)
            {
                // Each case casts the data to the business subclass that corresponds to its
                // ExceptionDataType tag, so the tag and the runtime type must agree or the cast
                // throws InvalidCastException.
                switch (blException.ExceptionDataType)
                {
                    case BlKpiExceptionDataType.ProductExceptionData:
                        // The three built-in cases read BuiltInType.Value, which throws
                        // InvalidOperationException unless this indicator's type is one of the six
                        // mapped built-in types.
                        kpiException = new KpiProductException((BlKpiProductException)blException, _storeRatingRepository, BuiltInType.Value, productCategory);
                        break;
                    case BlKpiExceptionDataType.ProductWithValueExceptionData:
                        kpiException = new KpiProductWithValueException((BlKpiProductWithValueException)blException, _storeRatingRepository, BuiltInType.Value, productCategory);
                        break;
                    case BlKpiExceptionDataType.LocationExceptionData:
                        kpiException = new KpiLocationsException((BlKpiLocationsException)blException, _storeRatingRepository, BuiltInType.Value, productCategory);
                        break;
                    // The custom cases do not take a built-in type, so they work for indicators
                    // whose BuiltInType is null.
                    case BlKpiExceptionDataType.CustomProductExceptionData:
                        kpiException = new CustomKpiProductException((BlCustomKpiProductException)blException, _storeRatingRepository, productCategory);
                        break;
                    case BlKpiExceptionDataType.CustomLocationExceptionData:
                        kpiException = new CustomKpiLocationException((BlCustomKpiLocationException)blException, _storeRatingRepository, productCategory);
                        break;
                    case BlKpiExceptionDataType.CustomOtherExceptionData:
                        kpiException = new CustomKpiOtherException((BlCustomKpiOtherException)blException, _storeRatingRepository, productCategory);
                        break;
                    case BlKpiExceptionDataType.CustomProductWithValueExceptionData:
                        kpiException = new CustomKpiProductWithValueException((BlCustomKpiProductWithValueException)blException, _storeRatingRepository, productCategory);
                        break;
                    case BlKpiExceptionDataType.CustomGenInfoExceptionData:
                        kpiException = new CustomKpiGenInfoException((BlCustomKpiGenInfoException)blException, _storeRatingRepository, productCategory);
                        break;
                    case BlKpiExceptionDataType.CustomGenInfoWithValueExceptionData:
                        kpiException = new CustomKpiGenInfoWithValueException((BlCustomKpiGenInfoWithValueException)blException, _storeRatingRepository, productCategory);
                        break;
                    // Unknown data types fall through and return null instead of throwing.
                    default:
                        break;
                }
            }

            return kpiException;
        }
    }
}
