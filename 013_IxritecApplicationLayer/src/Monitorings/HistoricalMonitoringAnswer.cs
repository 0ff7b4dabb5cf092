/*
 * Wraps a business-layer historical monitoring answer as a read-only application-layer answer.
 * Business-layer reads and calls run inside CustomTaskScheduler.Schedule delegates, and their
 * results come back as presenters. A filter builder and an "any filter active" flag are set by
 * SetProductsFiltersAsync. A sorting builder is set by SetQuestionColumnSorting. Both are read
 * later when the product list presenter is built. The configuration error, the product list
 * configuration and the per-question-type "all categories" collections are computed on first use
 * and cached for the object's lifetime. GetAvailableProductFiltersAsync runs configuration
 * validation, which may switch to the default configuration, before the product list configuration
 * is first built.
 */
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Dir;
using Ixritec.ApplicationLayer.Infrastructure.Printing;
using Ixritec.ApplicationLayer.Monitorings.CategoryQuestions;
using Ixritec.ApplicationLayer.Monitorings.Configurations;
using Ixritec.ApplicationLayer.Monitorings.Filters;
using Ixritec.ApplicationLayer.Monitorings.Questions;
using Ixritec.ApplicationLayer.PrintTemplates;
using Ixritec.ApplicationLayer.Users;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Monitorings;
using DistributionMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.DistributionMonitoringQuestion;
using FacingsMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.FacingsMonitoringQuestion;
using OutOfStockMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.OutOfStockMonitoringQuestion;
using ShareOfShelfMonitoringCategoryQuestion = Ixritec.ApplicationLayer.Monitorings.CategoryQuestions.ShareOfShelfMonitoringCategoryQuestion;

namespace Ixritec.ApplicationLayer.Monitorings
{
    /// <summary>
    /// Application-layer view of an answer that has already been recorded; it only reads and
    /// presents data, so IsReadOnly reports true.
    /// </summary>
    public class HistoricalMonitoringAnswer : MonitoringAnswer
    {
	    #region Fields

        /// <summary>
        /// Wrapped business-layer answer; every data read, print, validation and count in this
        /// class goes through it.
        /// </summary>
        private readonly BusinessLayer.Monitorings.HistoricalMonitoringAnswer _historicalMonitoringAnswer;
	    private readonly MonitoringDefinition _monitoringDefinition;

	    /// <summary>
	    /// Filter applied when the product list presenter is built; SetProductsFiltersAsync
	    /// replaces it with a new instance rather than changing it in place.
	    /// </summary>
	    private MonitoringProductCollectionFilterBuilder _productFilterBuilder;
        /// <summary>
        /// True only when a full-text search or a caller-supplied filter was applied; the built-in
        /// answered-status filter does not count.
        /// </summary>
        private bool _isAnyFilterActive;

	    /// <summary>
	    /// Cache for GetAllProductCategoriesAsync; stays null until the first call for distribution
	    /// questions.
	    /// </summary>
	    private CollectionPresenter<HistoricalDistributionMonitoringProductCategory> _allDistributionProductCategories;
	    private CollectionPresenter<HistoricalOutOfStockMonitoringProductCategory> _allOutOfStockProductCategories;
	    private CollectionPresenter<HistoricalFacingsMonitoringProductCategory> _allFacingsProductCategories;
	    private CollectionPresenter<HistoricalShareOfShelfMonitoringProductCategory> _allShareOfShelfProductCategories;
	    /// <summary>
	    /// Null means validation has not run yet; once set, the value is reused by every later
	    /// call.
	    /// </summary>
	    private MonitoringConfigurationAndCustomizationError? _monitoringConfigurationError;
	    /// <summary>
	    /// Built lazily from the answer's configuration XML, customer and sales team, then reused.
	    /// </summary>
	    private ProductListConfiguration _productListConfiguration;

	    #endregion

		#region ctors

        /// <summary>
        /// Starts with an empty filter builder, so a product list requested before
        /// SetProductsFiltersAsync is called loads with no filtering at all, not even the
        /// answered-status filter.
        /// </summary>
        internal HistoricalMonitoringAnswer(BusinessLayer.Monitorings.HistoricalMonitoringAnswer historicalMonitoringAnswer, MonitoringDefinition monitoringDefinition) : base(historicalMonitoringAnswer, monitoringDefinition)
        {
            _historicalMonitoringAnswer = historicalMonitoringAnswer;
            _monitoringDefinition = monitoringDefinition;
            _productFilterBuilder = new MonitoringProductCollectionFilterBuilder();
        }

		#endregion

		#region Properties

        /// <summary>
        /// Historical answers cannot be edited, so this is fixed to true whatever the underlying
        /// data says.
        /// </summary>
        public override bool IsReadOnly
        {
            get { return true; }
        }

        /// <summary>
        /// Null when the business layer has no answered date recorded.
        /// </summary>
        public DateTime? AnsweredDate
        {
            get { return _historicalMonitoringAnswer.AnsweredDate; }
        }

        public string ActualConfigurationXml
	    {
            get { return _historicalMonitoringAnswer.ActualConfigurationXml; }
	    }

	    public string DefaultConfigurationXml
	    {
            get { return _historicalMonitoringAnswer.DefaultConfigurationXml; }
	    }

        /// <summary>
        /// Gives other application-layer types and the brand and codelist lookups below access to
        /// the wrapped business object.
        /// </summary>
        internal BusinessLayer.Monitorings.HistoricalMonitoringAnswer BlHistoricalMonitoringAnswer
        {
            get { return _historicalMonitoringAnswer; }
            
        }

        #endregion

        #region Methods

        /// <summary>
        /// Supplies the customer for the base class from the wrapped answer, not from the
        /// monitoring definition.
        /// </summary>
        protected override BusinessLayer.Customers.Customer GetBlCustomer()
        {
            return _historicalMonitoringAnswer.Customer;
        }

		/// <summary>
		/// Loads the whole historical answer collection, then picks the one with the given id;
		/// returns null when no answer has that id.
		/// </summary>
		public static async Task<HistoricalMonitoringAnswer> GetHistoricalMonitoringAnswerAsync(int monitoringAnswerId)
        {
            HistoricalMonitoringAnswer result = null;

            // The work runs in the scheduler and writes to the captured result, which is read only
            // after the await completes.
            await CustomTaskScheduler.Schedule(() =>
            {
                var collection = new BusinessLayer.Monitorings.HistoricalMonitoringAnswerCollection();
                collection.LoadItems();

                var blHistoricalMonitoringAnswer = collection.GetMonitoringAnswer(monitoringAnswerId);

                if (blHistoricalMonitoringAnswer != null)
                {
                    // The definition wrapper is built from the business answer's own definition
                    // and customer, so both always refer to the same answer.
                    result = new HistoricalMonitoringAnswer(blHistoricalMonitoringAnswer, new MonitoringDefinition(blHistoricalMonitoringAnswer.MonitoringDefinition, blHistoricalMonitoringAnswer.Customer));
                }
            });

            return result;
        }

	    /// <summary>
	    /// Builds the product list from the current filter and sorting state, so call
	    /// SetProductsFiltersAsync and SetQuestionColumnSorting first if they should apply.
	    /// </summary>
	    public async Task<HistoricalMonitoringProductListPresenter> GetHistoricalMonitoringProductListPresenterAsync()
	    {
		    HistoricalMonitoringProductListPresenter result = null;

		    // Awaited before the scheduled load, which reads ProductSortingBuilder.
		    await SetCurrentSortingAsync();

			await CustomTaskScheduler.Schedule(() =>
			{
			    var monitoringProducts = _historicalMonitoringAnswer.MonitoringProducts;
				// The ids returned by LoadItems are copied into a list so the presenter receives a
				// fixed snapshot of what was loaded.
				var loadedProducts = new List<int>(monitoringProducts.LoadItems(_productFilterBuilder, ProductSortingBuilder));

				// Passes the active-filter flag on so the presenter can tell a filtered empty list
				// from an answer with no products.
				result = new HistoricalMonitoringProductListPresenter(monitoringProducts, _productFilterBuilder, this, ProductSortingBuilder, _isAnyFilterActive, loadedProducts);
			});

			return result;
        }

		/// <summary>
		/// Each call fetches categories again with no caching, unlike the internal
		/// GetAllProductCategoriesAsync overloads; the overload is chosen by the static type of the
		/// question, and the factory ties each category to that question and this answer.
		/// </summary>
		public async Task<CollectionPresenter<HistoricalFacingsMonitoringProductCategory>> GetProductCategoriesAsync(FacingsMonitoringQuestion facingsMonitoringQuestion)
		{
            var monitoringProductCategories = await GetMonitoringProductCategoriesCollection();

            return await MonitoringProductCategoryRepository.GetHistoricalProductCategoriesForQuestionAsync<HistoricalFacingsMonitoringProductCategory, FacingsMonitoringQuestion>(this, monitoringProductCategories, facingsMonitoringQuestion, (category, answer) => new HistoricalFacingsMonitoringProductCategory(category, facingsMonitoringQuestion, answer));
		}

        public async Task<CollectionPresenter<HistoricalDistributionMonitoringProductCategory>> GetProductCategoriesAsync(DistributionMonitoringQuestion distributionMonitoringQuestion)
		{
            var monitoringProductCategories = await GetMonitoringProductCategoriesCollection();

            return await MonitoringProductCategoryRepository.GetHistoricalProductCategoriesForQuestionAsync<HistoricalDistributionMonitoringProductCategory, DistributionMonitoringQuestion>(this, monitoringProductCategories, distributionMonitoringQuestion, (category, answer) => new HistoricalDistributionMonitoringProductCategory(category, distributionMonitoringQuestion, answer));
		}

		public async Task<CollectionPresenter<HistoricalOutOfStockMonitoringProductCategory>> GetProductCategoriesAsync(OutOfStockMonitoringQuestion outOfStockMonitoringQuestion)
		{
            var monitoringProductCategories = await GetMonitoringProductCategoriesCollection();

            return await MonitoringProductCategoryRepository.GetHistoricalProductCategoriesForQuestionAsync<HistoricalOutOfStockMonitoringProductCategory, OutOfStockMonitoringQuestion>(this, monitoringProductCategories, outOfStockMonitoringQuestion, (category, answer) => new HistoricalOutOfStockMonitoringProductCategory(category, outOfStockMonitoringQuestion, answer));
		}

        /// <summary>
        /// Share-of-shelf is a category-level question, so this overload uses the repository's
        /// category-question method instead of the per-product one.
        /// </summary>
        public async Task<CollectionPresenter<HistoricalShareOfShelfMonitoringProductCategory>> GetProductCategoriesAsync(ShareOfShelfMonitoringCategoryQuestion shareOfShelfMonitoringCategoryQuestion)
        {
            var monitoringProductCategories = await GetMonitoringProductCategoriesCollection();

            return await MonitoringProductCategoryRepository.GetHistoricalProductCategoriesForCategoryQuestionAsync<HistoricalShareOfShelfMonitoringProductCategory, ShareOfShelfMonitoringCategoryQuestion>(this, monitoringProductCategories, shareOfShelfMonitoringCategoryQuestion, (category, answer) => new HistoricalShareOfShelfMonitoringProductCategory(category, shareOfShelfMonitoringCategoryQuestion, answer));
        }

        /// <summary>
        /// The brands collection is passed as a delegate, so the repository reads it from the
        /// business answer only when it needs it.
        /// </summary>
        public async Task<CollectionPresenter<IShareOfShelfMonitoringProductBrand>> GetProductBrandsAsync(ShareOfShelfMonitoringCategoryQuestion shareOfShelfMonitoringCategoryQuestion)
        {
            return await MonitoringProductBrandRepository.GetProductBrandSubbrandsAsync(shareOfShelfMonitoringCategoryQuestion, this, () => BlHistoricalMonitoringAnswer.MonitoringProductBrands);
        }

        public async Task<CollectionPresenter<IShareOfShelfMonitoringProductCodelist>> GetProductCodelistsAsync(ShareOfShelfMonitoringCategoryQuestion shareOfShelfMonitoringCategoryQuestion)
        {
            return await MonitoringProductCodelistRepository.GetProductCodelistSubCodelistsAsync(shareOfShelfMonitoringCategoryQuestion, this, () => BlHistoricalMonitoringAnswer.MonitoringProductCodelist);
        }

        /// <summary>
        /// Runs the business-layer print inside the scheduler and returns null when it produces no
        /// file.
        /// </summary>
        public override async Task<PrintFile> PrintAsync(MonitoringPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
        {
            PrintFile result = null;

            BusinessLayer.Infrastructure.Printing.PrintFile printFile = null;
            Exception exception = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                try
                {
                    // Both the template and the export type are converted to business types; the
                    // enum cast maps by numeric value, so the two PrintEngineExportType enums must
                    // keep matching values.
                    printFile = _historicalMonitoringAnswer.Print(printTemplate.BlMonitoringPrintTemplate, (BusinessLayer.Infrastructure.Printing.PrintEngineExportType)printEngineExportType);
                }
                catch (Exception ex)
                {
                    // The exception is captured here because it would otherwise stay inside the
                    // scheduled work; it is rethrown below on the caller's side.
                    exception = ex;
                }
            });

            if (exception != null)
            {
                throw exception;
            }

            if (printFile != null)
            {
                result = new PrintFile(printFile);
            }

            return result;
        }

        /// <summary>
        /// Validates once and caches the result. If the configuration is corrupted or missing, it
        /// also switches the answer to its default configuration. Example: the first call gets
        /// MissingConfiguration and switches to the default. Later calls return
        /// MissingConfiguration from the cache without validating or switching again.
        /// </summary>
        public override async Task<MonitoringConfigurationAndCustomizationError> GetConfigurationAndCustomizationErrorAsync()
        {
            if (!_monitoringConfigurationError.HasValue)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    // The business result is cast by numeric value, so both error enums must keep
                    // matching values.
                    _monitoringConfigurationError = (MonitoringConfigurationAndCustomizationError)_historicalMonitoringAnswer.ValidateConfigurationAndCustomization();

                    if (_monitoringConfigurationError.Equals(MonitoringConfigurationAndCustomizationError.CorruptedConfigurationOrCustomization) || _monitoringConfigurationError.Equals(MonitoringConfigurationAndCustomizationError.MissingConfiguration))
                    {
                        _historicalMonitoringAnswer.SwitchActualConfigurationToDefaultConfiguration();
                    }
                });
            }

            // Set by the scheduled work on the first call; if validation threw, the exception
            // surfaces from the await before this line.
            return _monitoringConfigurationError.Value;
        }

        /// <summary>
        /// Returns the configured filters that have selectable items, plus an out-of-stock filter
        /// when the answer has an out-of-stock question.
        /// </summary>
        public async Task<CollectionPresenter<HistoricalMonitoringProductFilter>> GetAvailableProductFiltersAsync()
        {
            // Awaited only for its side effect: a corrupted or missing configuration is switched
            // to the default before the product list configuration is first built from the XML.
            await GetConfigurationAndCustomizationErrorAsync();

		    var productListConfiguration = await GetProductListConfigurationAsync();
            var questionsWithAdditionalColumns = await GetQuestionsWithAdditionalColumnsAsync();

		    var configuratedProductFilters = await productListConfiguration.GetAvailableHistoricalProductFiltersAsync(questionsWithAdditionalColumns);
		    var filters = new List<HistoricalMonitoringProductFilter>();

            // A configured filter with no available items is dropped so the user is not offered an
            // empty choice.
            foreach (var filter in configuratedProductFilters)
            {
                if (filter.HasAvailableItems)
                {
                    filters.Add(filter);
                }
            }

		    await CustomTaskScheduler.Schedule(() =>
		    {
                // Takes the first plain question whose data type is out-of-stock. The explicit
                // cast throws if that entry is not an OutOfStockMonitoringQuestion.
                var outOfStockQuestion = (OutOfStockMonitoringQuestion)questionsWithAdditionalColumns.FirstOrDefault(x => x.Type == MonitoringQuestionType.Question && x.DataType == MonitoringQuestionDataType.OutOfStock);

		        if (outOfStockQuestion != null)
		        {
		            // Added after the configured filters and without a HasAvailableItems check, so
		            // it is always last whenever such a question exists.
		            filters.Add(new HistoricalMonitoringProductOutOfStockIsFilter(outOfStockQuestion));
		        }
            });

		    return new CollectionPresenter<HistoricalMonitoringProductFilter>(filters);
		}

        /// <summary>
        /// Each overload passes the matching business-layer question to the wrapped answer; the
        /// initial 0 is returned only if the scheduled work does not assign a value.
        /// </summary>
        public override async Task<int> GetTargetExceptionCountAsync(DistributionMonitoringQuestion question)
        {
		    int result = 0;

		    await CustomTaskScheduler.Schedule(() =>
		    {
                result = _historicalMonitoringAnswer.GetTargetExceptionCount(question.BlDistributionMonitoringQuestion);
            });

		    return result;
		}

        public override async Task<int> GetTargetExceptionCountAsync(OutOfStockMonitoringQuestion question)
        {
		    int result = 0;

		    await CustomTaskScheduler.Schedule(() =>
		    {
                result = _historicalMonitoringAnswer.GetTargetExceptionCount(question.BlOutOfStockMonitoringQuestion);
            });

		    return result;
		}

        public override async Task<int> GetTargetExceptionCountAsync(FacingsMonitoringQuestion question)
        {
			int result = 0;

			await CustomTaskScheduler.Schedule(() =>
		    {
                result = _historicalMonitoringAnswer.GetTargetExceptionCount(question.BlFacingsMonitoringQuestion);
            });

		    return result;
		}

        public override async Task<int> GetTargetExceptionCountAsync(ShareOfShelfMonitoringCategoryQuestion question)
        {
            int result = 0;

            await CustomTaskScheduler.Schedule(() =>
            {
                result = _historicalMonitoringAnswer.GetTargetExceptionCount(question.BlShareOfShelfMonitoringCategoryQuestion);
            });

            return result;
        }

        /// <summary>
        /// Builds a new filter from scratch and swaps it in only after every filter has been
        /// applied, so the previous filter stays in effect until this method finishes.
        /// </summary>
        public async Task SetProductsFiltersAsync(string fullTextSearch, IEnumerable<HistoricalMonitoringProductFilter> productsFilters)
        {
            bool isAnyFilterActive = false;
            var filterBuilder = new MonitoringProductCollectionFilterBuilder();

            // Always restricts the list to products with at least one answered question; because
            // this is always on, it does not set the active flag.
            filterBuilder.FilterMonitoringProductsByAnsweredStatus(MonitoringProductAnswerStatus.AtLeastOneAnsweredQuestion);
            
            // A null, empty or whitespace-only search adds no full-text filter and leaves the flag
            // unchanged.
            if (!string.IsNullOrWhiteSpace(fullTextSearch))
            {
                filterBuilder.FilterMonitoringProductsUsingFulltext(fullTextSearch);
                isAnyFilterActive = true;
            }

            // A null filter list is allowed and means only the answered-status filter and the
            // optional search apply.
            if (productsFilters != null)
            {
                foreach (var productsFilter in productsFilters)
                {
                    // Each filter writes itself into the builder and reports whether it actually
                    // restricted anything; one true result is enough to mark filtering as active.
                    if (await productsFilter.SetFilter(filterBuilder))
                    {
                        isAnyFilterActive = true;
                    }
                }
            }

            _isAnyFilterActive = isAnyFilterActive;
            _productFilterBuilder = filterBuilder;
        }

		/// <summary>
		/// Maps the business-layer digital status to the presentation status, refining
		/// Pending by upload mode, photo upload progress and recorded analysis timing. Any
		/// business value not handled below stays NotMarked.
		/// </summary>
		public override async Task<DigitalProcessStatus> GetDigitalProcessStatusAsync()
		{
            // Stays NotMarked for any business status that the switch does not handle.
            var result = DigitalProcessStatus.NotMarked;
            var blDigitalProcessStatus = await GetBlDigitalProcessStatusAsync();
            
		    switch (blDigitalProcessStatus)
		    {
                case BusinessLayer.Monitorings.DigitalProcessStatus.NotMarked:
                    result = DigitalProcessStatus.NotMarked;
		            break;
                case BusinessLayer.Monitorings.DigitalProcessStatus.Pending:
		            // While a foreground upload presenter is active, a pending answer is shown as
		            // uploading without checking the per-answer photo status.
		            if (ApplicationSessionContext.Instance.UploadDirDataPresenter.Type.Equals(UploadDirDataPresenterType.Foreground))
		            {
		                result = DigitalProcessStatus.Uploading;
		            }
		            else
		            {
		                // Finds this answer's photo upload entry by matching the internal answer
		                // id; null means the uploader has no entry for it.
		                var photosStatus = (await ApplicationSessionContext.Instance.DirUploader.GetDirMetaDataPhotosStatuesAsync()).FirstOrDefault(x => x.MonitoringAnsId == MonitoringAnswerInternalId);

		                // Metadata not yet sent means the answer is still on the device. Example:
		                // 3 photos still queued gives Uploading. With 0 photos left, only the
		                // metadata remains, so the status is Sending.
		                if (photosStatus != null && !photosStatus.WasMetaDataSent)
		                {
		                    if (photosStatus.UploadPhotos > 0)
		                    {
		                        result = DigitalProcessStatus.Uploading;
		                    }
		                    else
		                    {
		                        result = DigitalProcessStatus.Sending;
		                    }
		                }
		                else
		                {
                            // Once upload is finished, the recorded analysis timing decides the
                            // status: a start without an end means analysis is still running.
                            if (DigitalProcessDuration.Instance.GetStart(MonitoringAnswerInternalId).HasValue && !DigitalProcessDuration.Instance.GetEnd(MonitoringAnswerInternalId).HasValue)
                            {
                                result = DigitalProcessStatus.Analyzing;
                            }
                            else if (DigitalProcessDuration.Instance.GetEndStatusCode(MonitoringAnswerInternalId)  == System.Net.HttpStatusCode.InternalServerError)
                            {
                                result = DigitalProcessStatus.Error;
                            }
                            else
                            {
                                result = DigitalProcessStatus.CompletedFailed;
                            }
		                }
		            }
                    break;
                case BusinessLayer.Monitorings.DigitalProcessStatus.Completed:
                    
                    // In the foreground the status also says whether a result scene exists, which
                    // needs the extra scene lookup; in the background that lookup is skipped and
                    // success is reported directly.
                    if (ApplicationSessionContext.Instance.UploadDirDataPresenter.Type.Equals(UploadDirDataPresenterType.Foreground))
                    {
                        var monitoringSceneType = await GetMonitoringResultSceneTypeAsync();
                        result = monitoringSceneType != null ? DigitalProcessStatus.CompletedSuccesful : DigitalProcessStatus.CompletedSuccesfulWithoutResultScene;
                    }
                    else
                    {
                        result = DigitalProcessStatus.CompletedSuccesful;
                    }
                    break;
            }


            return result;
		}

        /// <summary>
        /// Returns a result scene type built from the answer's scenes, or null when the answer has
        /// no scenes.
        /// </summary>
        public override async Task<MonitoringResultSceneType> GetMonitoringResultSceneTypeAsync()
        {
            MonitoringResultSceneType result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                var monitoringScenesDistinct = _historicalMonitoringAnswer.MonitoringScenes;
                monitoringScenesDistinct.LoadItems();

                // Keeps one scene type per internal id, the first one seen for that id. Example:
                // scenes A of type 1, B of type 2 and C of type 1 give types 1 and 2 in that
                // order.
                var monitoringSceneTypeDistinct = monitoringScenesDistinct.Select(x => x.MonitoringSceneType).GroupBy(x => x.MonitoringSceneTypeInternalId).Select(g => g.First());
                // Each distinct type is paired with all scenes of that type, and only the first
                // pair is returned. In the example above the result is type 1 with scenes A and C.
                result = monitoringSceneTypeDistinct.Select(monitoringSceneType => new MonitoringResultSceneType(monitoringSceneType, monitoringScenesDistinct.Where(x => x.MonitoringSceneType.MonitoringSceneTypeInternalId == monitoringSceneType.MonitoringSceneTypeInternalId))).FirstOrDefault();

            });

            return result;
        }

        /// <summary>
        /// Reloads digital data on the business answer; the cached values in this class are not
        /// cleared.
        /// </summary>
        public override async Task ReloadDigitalDataAsync()
        {
            await CustomTaskScheduler.Schedule(() =>
            {
		        _historicalMonitoringAnswer.ReloadDigitalData();
		    });
		}

        /// <summary>
        /// Replaces the current sorting with a new builder that applies the given question sortings
        /// in sequence order; an empty sequence clears sorting, and the argument must not be null.
        /// </summary>
        public void SetQuestionColumnSorting(IEnumerable<MonitoringQuestionSorting> questionSortings)
        {
		    var sortingBuilder = new MonitoringProductSortingBuilder();

		    foreach (var questionSorting in questionSortings)
			{
			    SortingByMonitoringQuestion(questionSorting, sortingBuilder);
            }

			// The new sorting is only used the next time the product list presenter is built.
			ProductSortingBuilder = sortingBuilder;
		}

	    public async Task<int> GetMonitoredProductsCountAsync()
	    {
            int result = 0;

            await CustomTaskScheduler.Schedule(() =>
            {
                result = _historicalMonitoringAnswer.GetMonitoredProductsCount();
            });

            return result;
	    }

		/// <summary>
		/// Returns null when the business answer has no user; otherwise wraps that user in a new
		/// application-layer User.
		/// </summary>
		public async Task<User> GetUserAsync()
		{
		    User result = null;

		    await CustomTaskScheduler.Schedule(() =>
		    {
		        if (_historicalMonitoringAnswer.User != null)
		        {
		            result = new User(_historicalMonitoringAnswer.User);
                }
            });

		    return result;
		}

		#endregion

		#region Internals

        /// <summary>
        /// The first call loads and caches the categories for the given question; later calls
        /// return the cached collection even if a different question is passed.
        /// </summary>
        internal async Task<CollectionPresenter<HistoricalFacingsMonitoringProductCategory>> GetAllProductCategoriesAsync(FacingsMonitoringQuestion facingsMonitoringQuestion)
        {
		    if (_allFacingsProductCategories == null)
		    {
                var monitoringProductCategories = await GetMonitoringProductCategoriesCollection();

                _allFacingsProductCategories = await MonitoringProductCategoryRepository.GetAllHistoricalProductCategoriesForQuestionAsync<HistoricalFacingsMonitoringProductCategory, FacingsMonitoringQuestion>(this, monitoringProductCategories, facingsMonitoringQuestion, (category, answer) => new HistoricalFacingsMonitoringProductCategory(category, facingsMonitoringQuestion, answer));
            }

		    return _allFacingsProductCategories;
        }

        internal async Task<CollectionPresenter<HistoricalDistributionMonitoringProductCategory>> GetAllProductCategoriesAsync(DistributionMonitoringQuestion distributionMonitoringQuestion)
        {
		    if (_allDistributionProductCategories == null)
		    {
                var monitoringProductCategories = await GetMonitoringProductCategoriesCollection();
                _allDistributionProductCategories = await MonitoringProductCategoryRepository.GetAllHistoricalProductCategoriesForQuestionAsync<HistoricalDistributionMonitoringProductCategory, DistributionMonitoringQuestion>(this, monitoringProductCategories, distributionMonitoringQuestion, (category, answer) => new HistoricalDistributionMonitoringProductCategory(category, distributionMonitoringQuestion, answer));
            }

		    return _allDistributionProductCategories;
		}

		internal async Task<CollectionPresenter<HistoricalOutOfStockMonitoringProductCategory>> GetAllProductCategoriesAsync(OutOfStockMonitoringQuestion outOfStockMonitoringQuestion)
        {
		    if (_allOutOfStockProductCategories == null)
		    {
                var monitoringProductCategories = await GetMonitoringProductCategoriesCollection();
                _allOutOfStockProductCategories = await MonitoringProductCategoryRepository.GetAllHistoricalProductCategoriesForQuestionAsync<HistoricalOutOfStockMonitoringProductCategory, OutOfStockMonitoringQuestion>(this, monitoringProductCategories, outOfStockMonitoringQuestion, (category, answer) => new HistoricalOutOfStockMonitoringProductCategory(category, outOfStockMonitoringQuestion, answer));
            }

		    return _allOutOfStockProductCategories;
		}

        /// <summary>
        /// Same caching rule as the other overloads, with the category-question repository method
        /// used for share-of-shelf.
        /// </summary>
        internal async Task<CollectionPresenter<HistoricalShareOfShelfMonitoringProductCategory>> GetAllProductCategoriesAsync(ShareOfShelfMonitoringCategoryQuestion outOfStockMonitoringQuestion)
        {
            if (_allShareOfShelfProductCategories == null)
            {
                var monitoringProductCategories = await GetMonitoringProductCategoriesCollection();
                _allShareOfShelfProductCategories = await MonitoringProductCategoryRepository.GetAllHistoricalProductCategoriesForCategoryQuestionAsync<HistoricalShareOfShelfMonitoringProductCategory, ShareOfShelfMonitoringCategoryQuestion>(this, monitoringProductCategories, outOfStockMonitoringQuestion, (category, answer) => new HistoricalShareOfShelfMonitoringProductCategory(category, outOfStockMonitoringQuestion, answer));
            }

            return _allShareOfShelfProductCategories;
        }

	    /// <summary>
	    /// The configuration is built on first use from the actual and default XML, the customer
	    /// and the definition's sales team, then reused.
	    /// </summary>
	    internal override async Task<ProductListConfiguration> GetProductListConfigurationAsync()
	    {
		    if (_productListConfiguration == null)
		    {
                await CustomTaskScheduler.Schedule(() =>
		        {
                    _productListConfiguration = new ProductListConfiguration(_historicalMonitoringAnswer.ActualConfigurationXml, _historicalMonitoringAnswer.DefaultConfigurationXml, _historicalMonitoringAnswer.Customer, _historicalMonitoringAnswer.MonitoringDefinition.SalesTeam);
                });
            }
				
		    return _productListConfiguration;
	    }

		#endregion

		#region Accessor methods

	    /// <summary>
	    /// Reads the category collection property inside the scheduler so that any business-layer
	    /// work behind it runs there, not on the caller's thread.
	    /// </summary>
	    private async Task<HistoricalMonitoringProductCategoryCollection> GetMonitoringProductCategoriesCollection()
	    {
		    HistoricalMonitoringProductCategoryCollection monitoringProductCategories = null;

		    await CustomTaskScheduler.Schedule(() =>
		    {
		        monitoringProductCategories = _historicalMonitoringAnswer.MonitoringProductCategories;
		    });

		    return monitoringProductCategories;
	    }

	    /// <summary>
	    /// NotMarked is only a default; the scheduled read always replaces it unless reading the
	    /// property throws.
	    /// </summary>
	    private async Task<BusinessLayer.Monitorings.DigitalProcessStatus> GetBlDigitalProcessStatusAsync()
	    {
		    BusinessLayer.Monitorings.DigitalProcessStatus result = BusinessLayer.Monitorings.DigitalProcessStatus.NotMarked;

		    await CustomTaskScheduler.Schedule(() =>
		    {
		        result = _historicalMonitoringAnswer.DigitalProcessStatus;
		    });

		    return result;
	    }

		#endregion
	}
}
