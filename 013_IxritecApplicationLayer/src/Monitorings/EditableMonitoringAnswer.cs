/*
 * Wraps a business-layer monitoring answer for editing and adds lazily computed validation state,
 * product list presenters and filters, digital merchandising submission and status, photo import
 * and saving. Most reads and writes of the business object run inside CustomTaskScheduler.Schedule
 * delegates; each delegate stores its result in a captured local, which the method returns after
 * the await. Product and hierarchy validation statuses are cached in nullable fields. Getters
 * compute them on first use, ResetValidations clears them, and the Update methods either escalate
 * them directly or revalidate. Changes are announced through events, several of them posted to the
 * UI context, and the subscriptions made in the constructor stay in place until Dispose removes
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers.Assortment;
using Ixritec.ApplicationLayer.Dir;
using Ixritec.ApplicationLayer.Gamification;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.ApplicationLayer.Infrastructure.Printing;
using Ixritec.ApplicationLayer.Monitorings.Configurations;
using Ixritec.ApplicationLayer.Monitorings.Data;
using Ixritec.ApplicationLayer.Monitorings.Filters;
using Ixritec.ApplicationLayer.Monitorings.Hierarchies;
using Ixritec.ApplicationLayer.Monitorings.Import;
using Ixritec.ApplicationLayer.Monitorings.Questions;
using Ixritec.ApplicationLayer.PrintTemplates;
using Ixritec.ApplicationLayer.Tasks;
using DalleZo.Dir.Contract;
using DalleZo.PushNotifications.Contract;
using BusinessLayerMonitorings = Ixritec.BusinessLayer.Monitorings;
using ValidationStatus = Ixritec.ApplicationLayer.Monitorings.Data.ValidationStatus;
using Task = System.Threading.Tasks.Task;

namespace Ixritec.ApplicationLayer.Monitorings
{
	/// <summary>
	/// Editable view of a monitoring answer. IsReadOnly is always false here. PreviewMode, taken
	/// from the definition, makes SaveAsync throw and makes the scene-related methods return null
	/// or false.
	/// </summary>
	public class EditableMonitoringAnswer : MonitoringAnswer, IDisposable
	{
		#region Events

		/// <summary>
		/// Posted to the UI context by RaiseValidationStatusChanged. SetStatus(ValidationStatus)
		/// and ResetValidations raise it on every call, SetHierarchyStatus raises it only on an
		/// actual change, and ValidateProductsAsync raises it only when the product status differs.
		/// </summary>
		public event EventHandler ValidationStatusChanged;
		public event EventHandler AnsweredDateChanged;
		public event EventHandler FacingsTargetExceptionCountChanged;
		public event EventHandler DistributionTargetExceptionCountChanged;
		public event EventHandler OutOfStockTargetExceptionCountChanged;
		public event EventHandler MonitoringProductsCountChanged;
		public event EventHandler MonitoredProductsCountChanged;
		/// <summary>
		/// Forwarded from the business answer's QuestionAvailabilityForBulkAnswerChanged after the
		/// business question is wrapped into an application-layer question; the invocation is
		/// posted to the UI context.
		/// </summary>
		public event EventHandler<MonitoringQuestionAvailabilityChangedEventArgs> QuestionAvailabilityChanged;
		public event EventHandler DigitalProcessStatusChanged;

		/// <summary>
		/// Raised synchronously by OnImportStatusChanged and OnImportFinished with the arguments
		/// they receive.
		/// </summary>
		public event EventHandler<MonitoringImportStatusChangedEventArgs> ImportStatusChanged;

		public event EventHandler<MonitoringImportFinishedEventArgs> ImportFinished;
		#endregion

		#region private properties

		/// <summary>
		/// The wrapped business object; every data operation of this class delegates to it.
		/// </summary>
		private readonly BusinessLayerMonitorings.EditableMonitoringAnswer _editableMonitoringAnswer;
		private readonly MonitoringDefinition _monitoringDefinition;
		private readonly TaskLinkedToMonitoring _taskLinkedToMonitoring;

		/// <summary>
		/// Each semaphore is created with a count of one, so it works as an async lock. The first
		/// guards the lazy load of scene types and the second serializes UpdateValidationStatus.
		/// </summary>
		private readonly SemaphoreSlim _sceneTypesSemaphore, _validationStatusSemaphore;

		/// <summary>
		/// Null means not yet computed. InitValidationIfNecessary and
		/// InitHierarchyValidationIfNecessary fill these on demand, and ResetValidations sets both
		/// back to null.
		/// </summary>
		private ValidationStatus? _status;
		private ValidationStatus? _hierarchyStatus;

		/// <summary>
		/// Guards PrepareForEditAsync so the business Edit call happens at most once per instance.
		/// </summary>
		private bool _isPreparedForEdit;
		/// <summary>
		/// Stays null until SetDefaultProductFilters or SetProductsFiltersAsync assigns it; once it
		/// is non-null, the default filters are no longer applied.
		/// </summary>
		private BusinessLayerMonitorings.MonitoringProductCollectionFilterBuilder _productFilterBuilder;
		private bool _isAnyFilterActive;
		private List<EditableMonitoringSceneType> _sceneTypes;
		private MonitoringBarcodeProcessor _barcodeProcessor;
		private EditableMonitoringProductListPresenter _editableMonitoringProductListPresenter;
		private MonitoringConfigurationAndCustomizationError? _monitoringConfigurationError;
		private ProductListConfiguration _productListConfiguration;
		private AssortmentBanner _assortmentBanner;

		/// <summary>
		/// Filter choices remembered by SetProductsFiltersAsync and passed to every product list
		/// presenter built afterwards.
		/// </summary>
		private FilterProductStatus _filterProductStatus;
		private FilterShoppingListOption _filterShoppingListOption;
		private FilterCheckedProductOption _filterCheckedProductOption;

		private EditableMonitoringImportPhotoPresenter _importPhotoPresenter;
		#endregion

		#region ctor, dispose
		/// <summary>
		/// Used when the answer is opened for a linked task; GetSourceTaskAsync then returns that
		/// task without looking one up.
		/// </summary>
		internal EditableMonitoringAnswer(BusinessLayerMonitorings.EditableMonitoringAnswer editableMonitoringAnswer, MonitoringDefinition monitoringDefinition, TaskLinkedToMonitoring taskLinkedToMonitoring)
			: this(editableMonitoringAnswer, monitoringDefinition)
		{
			_taskLinkedToMonitoring = taskLinkedToMonitoring;
		}

		internal EditableMonitoringAnswer(BusinessLayerMonitorings.EditableMonitoringAnswer editableMonitoringAnswer, MonitoringDefinition monitoringDefinition)
			: base(editableMonitoringAnswer, monitoringDefinition)
		{
			_editableMonitoringAnswer = editableMonitoringAnswer;
			_monitoringDefinition = monitoringDefinition;

			_sceneTypesSemaphore = new SemaphoreSlim(1);
			_validationStatusSemaphore = new SemaphoreSlim(1);
			// Initial filter state: only products in the monitoring, and all shopping list and
			// checked product options.
			_filterProductStatus = FilterProductStatus.InMonitoring;
			_filterShoppingListOption = FilterShoppingListOption.All;
			_filterCheckedProductOption = FilterCheckedProductOption.All;
			BlobUploader = new BlobUploader();

			// Both handlers are removed again in Dispose. The uploader is reached through
			// ApplicationSessionContext.Instance, so until then it holds a reference to this
			// answer through its handler.
			_editableMonitoringAnswer.QuestionAvailabilityForBulkAnswerChanged += HandleOnEditableMonitoringAnswerQuestionAvailabilityForBulkAnswerChanged;
			ApplicationSessionContext.Instance.DirUploader.UploadingStatusChanged += HandleOnDirUploaderOnUploadingStatusChanged;
		}

		/// <summary>
		/// Disposes each cached scene type and empties the list, unhooks the current product list
		/// presenter, detaches and disposes the banner, and removes the two subscriptions made in
		/// the constructor.
		/// </summary>
		public void Dispose()
		{
			_importPhotoPresenter = null;

			if (_sceneTypes != null)
			{
				foreach (var sceneType in _sceneTypes)
				{
					sceneType.Dispose();
				}

				_sceneTypes.Clear();
			}

			if (_editableMonitoringProductListPresenter != null)
			{
				_editableMonitoringProductListPresenter.UnHookEvents();
			}

			if (_assortmentBanner != null)
			{
				_assortmentBanner.TypologyChanged -= HandleOnAssortmentBannerOnTypologyChanged;
				_assortmentBanner.Dispose();
			}

			_editableMonitoringAnswer.QuestionAvailabilityForBulkAnswerChanged -= HandleOnEditableMonitoringAnswerQuestionAvailabilityForBulkAnswerChanged;
			ApplicationSessionContext.Instance.DirUploader.UploadingStatusChanged -= HandleOnDirUploaderOnUploadingStatusChanged;
		}
        #endregion

        #region public properties

        /// <summary>
        /// Created on first access and reused afterwards; the processor receives this answer.
        /// </summary>
        public MonitoringBarcodeProcessor MonitoringBarcodeScanner
		{
			get
			{
				if (_barcodeProcessor == null)
				{
					_barcodeProcessor = new MonitoringBarcodeProcessor(this);
				}

				return _barcodeProcessor;
			}
		}

		/// <summary>
		/// Null when the business answer has no banner. Otherwise the banner is created once, and
		/// its TypologyChanged handler is attached so that typology edits trigger revalidation.
		/// </summary>
		public AssortmentBanner AssortmentBanner
		{
			get
			{
				if (_assortmentBanner == null && _editableMonitoringAnswer.AssortmentBanner != null)
				{
					_assortmentBanner = new AssortmentBanner(_editableMonitoringAnswer.AssortmentBanner);
					_assortmentBanner.TypologyChanged += HandleOnAssortmentBannerOnTypologyChanged;
				}

				return _assortmentBanner;
			}
        }

		public override bool IsReadOnly
		{
			get { return false; }
		}

		public Guid TemporaryAnswerInternalId
		{
			get { return _editableMonitoringAnswer.TemporaryAnswerInternalId; }
		}

		public DateTime? AnsweredDate
		{
			get { return _editableMonitoringAnswer.AnsweredDate; }
		}

		public string ActualConfigurationXml
		{
			get { return _editableMonitoringAnswer.ActualConfigurationXml; }
		}

		public string DefaultConfigurationXml
		{
			get { return _editableMonitoringAnswer.DefaultConfigurationXml; }
		}

		public bool AreAvailableAdditionalProducts
		{
			get { return _editableMonitoringAnswer.AreAvailableAdditionalProducts; }
		}

		public bool PreviewMode
		{
			get { return _monitoringDefinition.PreviewMode; }
		}

		internal EditableMonitoringProductListPresenter EditableMonitoringProductListPresenter
		{
			get { return this._editableMonitoringProductListPresenter; }
		}

		/// <summary>
		/// Created in the constructor; SaveAsync runs its background synchronization after the user
		/// data is saved.
		/// </summary>
		internal BlobUploader BlobUploader { get; }

		/// <summary>
		/// Customer of the definition; GetBlCustomer reads the business answer's customer instead.
		/// </summary>
		internal Ixritec.BusinessLayer.Customers.Customer BlCustomer
		{
			get { return _monitoringDefinition.Customer; }
		}

		internal BusinessLayerMonitorings.EditableMonitoringAnswer BlEditableMonitoringAnswer
		{
			get { return _editableMonitoringAnswer; }
		}

		internal bool WasSceneSubmitted { get; set; }
		#endregion

		#region public methods
		protected override Ixritec.BusinessLayer.Customers.Customer GetBlCustomer()
		{
			return _editableMonitoringAnswer.Customer;
		}

		/// <summary>
		/// Returns null when no stored answer exists for guidId. The definition wrapper is built
		/// with the customer of the current customer activity, so the session must have a customer
		/// activity set.
		/// </summary>
		public static async Task<EditableMonitoringAnswer> GetEditableMonitoringAnswerAsync(Guid guidId)
		{
			EditableMonitoringAnswer result = null;

			// The existence check and the construction both run in the scheduled delegate; result
			// stays null when nothing is found.
			await CustomTaskScheduler.Schedule(delegate
			{
				if (BusinessLayerMonitorings.EditableMonitoringAnswer.CheckIfExists(guidId))
				{
					BusinessLayerMonitorings.EditableMonitoringAnswer editableMonitoringAnswer = new BusinessLayerMonitorings.EditableMonitoringAnswer(guidId);
					MonitoringDefinition monitoringDefinition = new MonitoringDefinition(editableMonitoringAnswer.MonitoringDefinition, ApplicationSessionContext.Instance.CurrentCustomerActivity.CustomerActivityBl.Customer);
					result = new EditableMonitoringAnswer(editableMonitoringAnswer, monitoringDefinition);
				}
			});

			return result;
		}

		/// <summary>
		/// The cached status is computed on the first call and then returned unchanged until a
		/// reset or an Update call alters it, so _status.Value is set by the time it is read.
		/// </summary>
		public async Task<ValidationStatus> GetValidationStatusProductsAsync()
		{
			await InitValidationIfNecessary();
			return _status.Value;
		}

		public async Task<ValidationStatus> GetValidationStatusHierarchyNodesAsync()
		{
			await InitHierarchyValidationIfNecessary();
			return _hierarchyStatus.Value;
		}

		/// <summary>
		/// Runs a fresh product validation without touching the cached status. True means the
		/// all-products-answered failure is present, whether it is reported as an error or as a
		/// warning.
		/// </summary>
		public async Task<bool> GetValidationResultOfAllProductsAnsweredAsync()
		{
			BusinessLayerMonitorings.MonitoringAnswerValidation monitoringAnswerValidation = null;

			await CustomTaskScheduler.Schedule(delegate
			{
				monitoringAnswerValidation = _editableMonitoringAnswer.ValidateProducts();
			});

			return monitoringAnswerValidation.FailedValidations.Any(x => x.Identification == BusinessLayerMonitorings.MonitoringAnswerValidationFailure.MonitoringMustHaveAllProductsAnswered);
		}

		/// <summary>
		/// Unhooks the previous presenter first so that only the newest one reacts to events.
		/// Sorting is refreshed, default filters are applied only if no filter builder exists yet,
		/// and the IDs returned by LoadItems seed the new presenter.
		/// </summary>
		public async Task<EditableMonitoringProductListPresenter> GetEditableMonitoringProductListPresenterAsync()
		{
			if (_editableMonitoringProductListPresenter != null)
			{
				_editableMonitoringProductListPresenter.UnHookEvents();
			}

			EditableMonitoringProductListPresenter result = null;

			await SetCurrentSortingAsync();

			await CustomTaskScheduler.Schedule(delegate
			{
				BusinessLayerMonitorings.EditableMonitoringProductCollection monitoringProductCollection = _editableMonitoringAnswer.MonitoringProducts;

				SetDefaultProductFilters();
				var ids = new List<int>(monitoringProductCollection.LoadItems(_productFilterBuilder, ProductSortingBuilder));

				result = new EditableMonitoringProductListPresenter(monitoringProductCollection, _productFilterBuilder, ProductSortingBuilder, this, _filterProductStatus, _filterShoppingListOption, _filterCheckedProductOption, _isAnyFilterActive, ids);
			});

			// Stored and hooked only after the delegate completes, so this field is replaced only
			// by a fully built presenter.
			_editableMonitoringProductListPresenter = result;
			_editableMonitoringProductListPresenter.HookEvents();

			return result;
		}

		/// <summary>
		/// Throws in preview mode. Saving happens only for IsValid or FailedOnlyWarningValidations.
		/// IsEmpty, error and TypologiesWereChangedWithoutRequest statuses are returned unsaved for
		/// the caller to handle. Because ignoreWarning is false here, the typology check runs only
		/// for IsValid.
		/// </summary>
		public async Task<EditableMonitoringAnswerSaveValidationStatus> SaveAsync()
		{
			if (PreviewMode)
			{
				throw new InvalidOperationException("Cannot save monitoring answer in preview mode.");
			}

			var editableMonitoringAnswerSaveValidationStatus = await GetValidationStatusBeforeSaveAsync();

			if (editableMonitoringAnswerSaveValidationStatus == EditableMonitoringAnswerSaveValidationStatus.IsValid ||
			    editableMonitoringAnswerSaveValidationStatus == EditableMonitoringAnswerSaveValidationStatus.FailedOnlyWarningValidations)
			{
				// Import logs are added before SaveUserData and the imported photos are saved
				// after it. The presenter is null unless GetImportPhotoPresenterAsync ran since
				// the last PrepareForEditAsync.
				if (_importPhotoPresenter != null)
				{
					await _importPhotoPresenter.AddImportLogsAsync();
				}

				await CustomTaskScheduler.Schedule(_editableMonitoringAnswer.SaveUserData);

				if (_importPhotoPresenter != null)
				{
					await _importPhotoPresenter.SaveAsync();
				}

				// After the data is stored, blobs are synchronized, AnsweredDateChanged is raised
				// synchronously, and gamification is recalculated for this answer's id.
				await BlobUploader.BackgroundSynchronizationAsync();
				RaiseAnsweredDateChangedEvent();

				await GamificationManager.Instance.RecalculateObjectAsync(GameObjectType.Monitorings, MonitoringAnswerInternalId);
			}

			return editableMonitoringAnswerSaveValidationStatus;
		}

		/// <summary>
		/// Combines product validation, hierarchy validation, answer emptiness and typology changes
		/// into one save status. Example: products FailedOnlyWarningValidations with hierarchy
		/// OneOrMoreErrorValidationsFailed gives OneOrMoreErrorValidationsFailed. Products IsValid
		/// with hierarchy IsValid and a changed typology gives TypologiesWereChangedWithoutRequest.
		/// </summary>
		public async Task<EditableMonitoringAnswerSaveValidationStatus> GetValidationStatusBeforeSaveAsync(bool ignoreWarning = false)
		{
			EditableMonitoringAnswerSaveValidationStatus statusForSave = EditableMonitoringAnswerSaveValidationStatus.IsValid;
			var validationStatus = await GetValidationStatusProductsAsync();
			var hierarchyValidationStatus = await GetValidationStatusHierarchyNodesAsync();

			// With no answered question the product status is not consulted. A digital
			// merchandising answer with at least one captured scene stays IsValid, and every other
			// case becomes IsEmpty. The hierarchy checks below can still replace IsEmpty with an
			// error or a warning status.
			if (await GetIsLeastOneQuestionFilled() == false)
			{
				if (_monitoringDefinition.IsDigitalMerchandising && await GetLeastOneCapturedSceneExists())
                {
                    // OK
                }
                else if (_monitoringDefinition.IsDigitalMerchandising == false)
                {
					statusForSave = EditableMonitoringAnswerSaveValidationStatus.IsEmpty;
                }
				else
				{
					statusForSave = EditableMonitoringAnswerSaveValidationStatus.IsEmpty;
				}
			}
			else if (validationStatus == ValidationStatus.FailedOnlyWarningValidations)
			{
				statusForSave = EditableMonitoringAnswerSaveValidationStatus.FailedOnlyWarningValidations;
			}
			else if (validationStatus == ValidationStatus.OneOrMoreErrorValidationsFailed)
			{
				statusForSave = EditableMonitoringAnswerSaveValidationStatus.OneOrMoreErrorValidationsFailed;
			}

			// Hierarchy results override the product result, since the hierarchy check is applied
			// last, but a hierarchy warning never replaces a product error.
			if (hierarchyValidationStatus == ValidationStatus.OneOrMoreErrorValidationsFailed)
			{
				statusForSave = EditableMonitoringAnswerSaveValidationStatus.OneOrMoreErrorValidationsFailed;
			}
			else if (hierarchyValidationStatus == ValidationStatus.FailedOnlyWarningValidations &&
			         statusForSave != EditableMonitoringAnswerSaveValidationStatus.OneOrMoreErrorValidationsFailed)
			{
				statusForSave = EditableMonitoringAnswerSaveValidationStatus.FailedOnlyWarningValidations;
			}

			// Typologies are compared only when nothing failed, or when warnings are ignored and
			// only warnings failed. Reading AssortmentBanner may create the banner and attach its
			// handler. Example: ignoreWarning true, FailedOnlyWarningValidations and changed
			// typologies gives TypologiesWereChangedWithoutRequest.
			var typologyWereChanged = (statusForSave == EditableMonitoringAnswerSaveValidationStatus.IsValid ||
			                           ignoreWarning && statusForSave == EditableMonitoringAnswerSaveValidationStatus.FailedOnlyWarningValidations) && AssortmentBanner != null;

			if (typologyWereChanged)
			{
				typologyWereChanged = await AssortmentBanner.AreTypologiesChangedAsync();
			}

			if (typologyWereChanged)
			{
				statusForSave = EditableMonitoringAnswerSaveValidationStatus.TypologiesWereChangedWithoutRequest;
			}

			return statusForSave;
		}

		/// <summary>
		/// Calls Edit on the business answer at most once and never when that answer is read-only.
		/// Dropping _importPhotoPresenter makes the next GetImportPhotoPresenterAsync reload the
		/// photos from the repository.
		/// </summary>
		public async Task PrepareForEditAsync()
		{
			await CustomTaskScheduler.Schedule(delegate
			{
				if (!_isPreparedForEdit && !_editableMonitoringAnswer.IsReadOnly)
				{
					_editableMonitoringAnswer.Edit();
					_isPreparedForEdit = true;
				}
			});

			_importPhotoPresenter = null;
		}

		/// <summary>
		/// Each of these overloads fetches the category collection through the scheduler and has
		/// the repository wrap every category together with the given question. The share of shelf
		/// overload also passes the question itself to the repository.
		/// </summary>
		public async Task<CollectionPresenter<EditableFacingsMonitoringProductCategory>> GetProductCategoriesAsync(Questions.FacingsMonitoringQuestion facingsMonitoringQuestion)
		{
			var monitoringProductCategories = await GetMonitoringProductCategoriesCollection();

			return await MonitoringProductCategoryRepository.GetEditableProductCategoriesForQuestionAsync<EditableFacingsMonitoringProductCategory>(this, monitoringProductCategories,
				(category, answer) => new EditableFacingsMonitoringProductCategory(category, facingsMonitoringQuestion, answer, null));
		}

		public async Task<CollectionPresenter<EditableDistributionMonitoringProductCategory>> GetProductCategoriesAsync(Questions.DistributionMonitoringQuestion distributionMonitoringQuestion)
		{
			var monitoringProductCategories = await GetMonitoringProductCategoriesCollection();

			return await MonitoringProductCategoryRepository.GetEditableProductCategoriesForQuestionAsync<EditableDistributionMonitoringProductCategory>(this, monitoringProductCategories,
				(category, answer) => new EditableDistributionMonitoringProductCategory(category, distributionMonitoringQuestion, answer, null));
		}

		public async Task<CollectionPresenter<EditableOutOfStockMonitoringProductCategory>> GetProductCategoriesAsync(Questions.OutOfStockMonitoringQuestion outOfStockMonitoringQuestion)
		{
			var monitoringProductCategories = await GetMonitoringProductCategoriesCollection();

			return await MonitoringProductCategoryRepository.GetEditableProductCategoriesForQuestionAsync<EditableOutOfStockMonitoringProductCategory>(this, monitoringProductCategories,
				(category, answer) => new EditableOutOfStockMonitoringProductCategory(category, outOfStockMonitoringQuestion, answer, null));
		}

		public async Task<CollectionPresenter<EditableShareOfShelfMonitoringProductCategory>> GetProductCategoriesAsync(CategoryQuestions.ShareOfShelfMonitoringCategoryQuestion shareOfShelfMonitoringCategoryQuestion)
		{
			var monitoringProductCategories = await GetMonitoringProductCategoriesCollection();

			return await MonitoringProductCategoryRepository.GetEditableProductCategoriesForCategoryQuestionAsync<EditableShareOfShelfMonitoringProductCategory, CategoryQuestions.ShareOfShelfMonitoringCategoryQuestion>(this, monitoringProductCategories,
				(category, answer) => new EditableShareOfShelfMonitoringProductCategory(category, shareOfShelfMonitoringCategoryQuestion, answer), shareOfShelfMonitoringCategoryQuestion);
		}

		public async Task<CollectionPresenter<IShareOfShelfMonitoringProductBrand>> GetProductBrandsAsync(CategoryQuestions.ShareOfShelfMonitoringCategoryQuestion shareOfShelfMonitoringCategoryQuestion)
		{
			return await MonitoringProductBrandRepository.GetProductBrandSubbrandsAsync(shareOfShelfMonitoringCategoryQuestion, this, () => BlEditableMonitoringAnswer.MonitoringProductBrands);
		}

		public async Task<CollectionPresenter<IShareOfShelfMonitoringProductCodelist>> GetProductCodelistsAsync(CategoryQuestions.ShareOfShelfMonitoringCategoryQuestion shareOfShelfMonitoringCategoryQuestion)
		{
			return await MonitoringProductCodelistRepository.GetProductCodelistSubCodelistsAsync(shareOfShelfMonitoringCategoryQuestion, () => BlEditableMonitoringAnswer.MonitoringProductCodelists);
		}

		/// <summary>
		/// An exception thrown by Print inside the scheduled delegate is captured there and
		/// rethrown here after the await. Returns null when the business layer produced no file.
		/// </summary>
		public override async Task<Infrastructure.Printing.PrintFile> PrintAsync(PrintTemplates.MonitoringPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
		{
			Infrastructure.Printing.PrintFile result = null;

			Ixritec.BusinessLayer.Infrastructure.Printing.PrintFile printFile = null;
			Exception exception = null;

			await CustomTaskScheduler.Schedule(delegate
			{
				try
				{
					printFile = _editableMonitoringAnswer.Print(printTemplate.BlMonitoringPrintTemplate, (BusinessLayer.Infrastructure.Printing.PrintEngineExportType)printEngineExportType);
				}
				catch (Exception e)
				{
					exception = e;
				}
			});

			if (exception != null)
			{
				throw exception;
			}

			if (printFile != null)
			{
				result = new Infrastructure.Printing.PrintFile(printFile);
			}

			return result;
		}

		/// <summary>
		/// Prefers the task passed to the constructor. Otherwise it asks the base class, but only
		/// when the answer has an internal id; without one it returns null.
		/// </summary>
		public override async Task<TaskLinkedToMonitoring> GetSourceTaskAsync()
		{
			TaskLinkedToMonitoring task = null;
			if (_taskLinkedToMonitoring != null)
			{
				task = _taskLinkedToMonitoring;
			}
			else
			{
				if (MonitoringAnswerInternalId != null)
				{
					task = await base.GetSourceTaskAsync();
				}
			}

			return task;
		}

		/// <summary>
		/// Computed once and then cached. For a corrupted or missing configuration, the actual
		/// configuration is switched to the default in the same scheduled step, so the switch
		/// happens at most once per instance.
		/// </summary>
		public override async Task<MonitoringConfigurationAndCustomizationError> GetConfigurationAndCustomizationErrorAsync()
		{
			if (_monitoringConfigurationError == null)
			{
				await CustomTaskScheduler.Schedule(delegate
				{
					_monitoringConfigurationError = (MonitoringConfigurationAndCustomizationError)_editableMonitoringAnswer.ValidateConfigurationAndCustomization();

					if (_monitoringConfigurationError.Equals(MonitoringConfigurationAndCustomizationError.CorruptedConfigurationOrCustomization) || _monitoringConfigurationError.Equals(MonitoringConfigurationAndCustomizationError.MissingConfiguration))
					{
						_editableMonitoringAnswer.SwitchActualConfigurationToDefaultConfiguration();
					}
				});
			}

			return _monitoringConfigurationError.Value;
		}

		/// <summary>
		/// The configuration check runs first, so any switch to the default configuration happens
		/// before GetProductListConfigurationAsync builds and caches its configuration from the
		/// XML. Filter order is: validation status, question status, product status (only with
		/// additional products), configuration filters that have items, out of stock, shopping
		/// list, checked product.
		/// </summary>
		public async Task<CollectionPresenter<EditableMonitoringProductFilter>> GetAvailableProductFiltersAsync()
		{
			await GetConfigurationAndCustomizationErrorAsync();
			var productListConfiguration = await GetProductListConfigurationAsync();

			var modifiedQuestions = await GetQuestionsWithAdditionalColumnsAsync();
			var availableFilterFromConfiguration = await productListConfiguration.GetAvailableEditableProductFiltersAsync(modifiedQuestions);

			List<EditableMonitoringProductFilter> filters = new List<EditableMonitoringProductFilter>();

			await CustomTaskScheduler.Schedule(delegate
			{
				filters.Add(new EditableMonitoringProductValidationStatusFilter());
				var editableMonitoringProductQuestionStatusFilter = new EditableMonitoringProductQuestionStatusFilter();
				filters.Add(editableMonitoringProductQuestionStatusFilter);

				// Matches SetDefaultProductFilters: when the answer requests unanswered products,
				// the question status filter starts on NotAnswered.
				if (_editableMonitoringAnswer.IsSetUnansweredProductsFilter)
				{
					editableMonitoringProductQuestionStatusFilter.Value = new List<FilterQuestionStatus> { FilterQuestionStatus.NotAnswered };
				}

				if (_editableMonitoringAnswer.AreAvailableAdditionalProducts)
				{
					EditableMonitoringProductStatusFilter editableMonitoringProductStatusFilter = new EditableMonitoringProductStatusFilter();
					editableMonitoringProductStatusFilter.Value = FilterProductStatus.InMonitoring;
					filters.Add(editableMonitoringProductStatusFilter);
				}

				foreach (var filter in availableFilterFromConfiguration)
				{
					if (filter.HasAvailableItems)
					{
						filters.Add(filter);
					}
				}

				// Only the first plain out-of-stock question gets a filter; none is added when
				// there is no such question.
				var oosQuestion = (OutOfStockMonitoringQuestion)modifiedQuestions.FirstOrDefault(x => x.Type == MonitoringQuestionType.Question && x.DataType == MonitoringQuestionDataType.OutOfStock);
				if (oosQuestion != null)
				{
					filters.Add(new EditableMonitoringProductOutOfStockIsFilter(oosQuestion));
				}

				// Because of the && short circuit, the casts to ActionColumn are reached only for
				// questions of type Action.
				if (modifiedQuestions.Any(x => x.Type == MonitoringQuestionType.Action && (((Questions.ActionColumns.ActionColumn)x).ActionColumnType.Equals(Questions.ActionColumns.ActionColumnType.ShoppingList) ||
												((Questions.ActionColumns.ActionColumn)x).ActionColumnType.Equals(Questions.ActionColumns.ActionColumnType.ShoppingListWithQuantity))))
				{
					filters.Add(new EditableMonitoringShoppingListFilter());
				}

				if (modifiedQuestions.Any(x => x.Type == MonitoringQuestionType.Action && (((Questions.ActionColumns.ActionColumn)x).ActionColumnType.Equals(Questions.ActionColumns.ActionColumnType.CheckProduct))))
				{
					filters.Add(new EditableMonitoringCheckedProductFilter());
				}
			});

			return new CollectionPresenter<EditableMonitoringProductFilter>(filters);
		}

		/// <summary>
		/// The result stays 0 unless the business call assigns it. The four overloads differ only
		/// in which business question they pass.
		/// </summary>
		public override async Task<int> GetTargetExceptionCountAsync(Questions.DistributionMonitoringQuestion question)
		{
			var result = 0;

			await CustomTaskScheduler.Schedule(delegate
			{
				result = _editableMonitoringAnswer.GetTargetExceptionCount(question.BlDistributionMonitoringQuestion);
			});

			return result;
		}

		public override async Task<int> GetTargetExceptionCountAsync(Questions.OutOfStockMonitoringQuestion question)
		{
			var result = 0;

			await CustomTaskScheduler.Schedule(delegate
			{
				result = _editableMonitoringAnswer.GetTargetExceptionCount(question.BlOutOfStockMonitoringQuestion);
			});

			return result;
		}

		public override async Task<int> GetTargetExceptionCountAsync(Questions.FacingsMonitoringQuestion question)
		{
			var result = 0;

			await CustomTaskScheduler.Schedule(delegate
			{
				result = _editableMonitoringAnswer.GetTargetExceptionCount(question.BlFacingsMonitoringQuestion);
			});

			return result;
		}

		public override async Task<int> GetTargetExceptionCountAsync(CategoryQuestions.ShareOfShelfMonitoringCategoryQuestion question)
		{
			var result = 0;

			await CustomTaskScheduler.Schedule(delegate
			{
				result = _editableMonitoringAnswer.GetTargetExceptionCount(question.BlShareOfShelfMonitoringCategoryQuestion);
			});

			return result;
		}

		/// <summary>
		/// Builds a fresh filter builder and replaces the stored one, so earlier conditions are
		/// dropped. The result takes effect in the next presenter built by
		/// GetEditableMonitoringProductListPresenterAsync. A blank search with a null filter list
		/// leaves the builder empty and marks no filter as active.
		/// </summary>
		public async Task SetProductsFiltersAsync(string fullTextSearch, IEnumerable<EditableMonitoringProductFilter> productsFilters)
		{
			var isAnyFilterActive = false;
			BusinessLayerMonitorings.MonitoringProductCollectionFilterBuilder filterBuilder = new BusinessLayerMonitorings.MonitoringProductCollectionFilterBuilder();

			if (!string.IsNullOrWhiteSpace(fullTextSearch))
			{
				filterBuilder.FilterMonitoringProductsUsingFulltext(fullTextSearch);
				isAnyFilterActive = true;
			}

			if (productsFilters != null)
			{
				foreach (var productFilter in productsFilters)
				{
					// SetFilter reports whether the filter added a condition; a single true is
					// enough to mark filtering as active.
					if (await productFilter.SetFilter(filterBuilder))
					{
						isAnyFilterActive = true;
					}

					// Remembers the selected values of the three filter types the presenter needs.
					// When one of them is missing from the list, its earlier value stays.
					switch (productFilter.Type)
					{
						case EditableMonitoringProductFilterType.ProductStatus:
							_filterProductStatus = ((EditableMonitoringProductStatusFilter)productFilter).Value;
							break;
						case EditableMonitoringProductFilterType.ShoppingList:
							_filterShoppingListOption = ((EditableMonitoringShoppingListFilter)productFilter).Value;
							break;
						case EditableMonitoringProductFilterType.CheckedProduct:
							_filterCheckedProductOption = ((EditableMonitoringCheckedProductFilter)productFilter).Value;
							break;
					}
				}
			}

			_isAnyFilterActive = isAnyFilterActive;
			_productFilterBuilder = filterBuilder;
		}

		/// <summary>
		/// Returns the first scene type, or null in preview mode or when the definition has none.
		/// The loaded list is kept for later calls and disposed in Dispose.
		/// </summary>
		public async Task<EditableMonitoringSceneType> GetEditableMonitoringSceneTypeAsync()
		{
			EditableMonitoringSceneType result = null;

			if (!PreviewMode)
			{
				await _sceneTypesSemaphore.WaitAsync();

				try
				{
					if (_sceneTypes == null)
					{
						// The list is assigned before it is filled. The semaphore keeps concurrent
						// callers waiting until the fill ends, so scene types are not loaded
						// twice.
						_sceneTypes = new List<EditableMonitoringSceneType>();

						await CustomTaskScheduler.Schedule(delegate
						{
							var collection = _monitoringDefinition.MonitoringSceneTypes;
							collection.LoadItems();

							_sceneTypes.AddRange(collection.Select(monitoringSceneType => new EditableMonitoringSceneType(monitoringSceneType, this)));
						});
					}
				}
				finally
				{
					_sceneTypesSemaphore.Release();
				}

				// Read after the semaphore is released; by then this caller's load has finished.
				result = _sceneTypes.FirstOrDefault();
			}

			return result;
		}

		/// <summary>
		/// Builds its own scene type wrappers instead of using the cached list, and stops at the
		/// first type for which a scene can be restored.
		/// </summary>
		public async Task<bool> GetHasAnyUnsubmittedSceneAsync()
		{
			var result = false;

			if (!PreviewMode)
			{
				List<EditableMonitoringSceneType> sceneTypes = new List<EditableMonitoringSceneType>();

				await CustomTaskScheduler.Schedule(delegate
				{
					var collection = _monitoringDefinition.MonitoringSceneTypes;
					collection.LoadItems();
					sceneTypes.AddRange(collection.Select(monitoringSceneType => new EditableMonitoringSceneType(monitoringSceneType, this)));
				});

				foreach (var editableMonitoringSceneType in sceneTypes)
				{
					if (await EditableMonitoringScene.RestoreEditableMonitoringSceneAsync(editableMonitoringSceneType, this) != null)
					{
						result = true;
						break;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// True only when the business status is NotMarked, the answer is not in preview, a scene
		/// type exists, and its upload status is anything but None.
		/// </summary>
		public async Task<bool> CanSubmitMonitoringForDigitalMerchandisingAsync()
		{
			var result = false;

			if (await GetBlDigitalProcessStatusAsync() == BusinessLayerMonitorings.DigitalProcessStatus.NotMarked && !PreviewMode)
			{
				var sceneType = await GetEditableMonitoringSceneTypeAsync();
				var status = sceneType != null ? await sceneType.GetUpdateStatusAsync() : UploadStatus.None;
				if (status != UploadStatus.None)
				{
					result = true;
				}
			}

			return result;
		}

		public async Task<IEnumerable<DirSessionProduct>> GetDirSessionProductsAsync()
		{
			return await DirRepository.Instance.GetDirSessionProductsAsync(this, Customer);
		}

		/// <summary>
		/// Throws unless CanSubmitMonitoringForDigitalMerchandisingAsync allows it. That call also
		/// loads _sceneTypes, which the foreground branch below iterates.
		/// </summary>
		public async Task SubmitMonitoringForDigitalMerchandisingAsync()
		{
			if (!await CanSubmitMonitoringForDigitalMerchandisingAsync())
			{
				throw new InvalidOperationException("Unable submit monitoring for digital merchandizing");
			}

			// In background mode, unsubmitted scenes are cleared and the start time is recorded
			// before marking. The session is sent afterwards, except on Android phones and
			// tablets. Scene images are removed only in foreground mode, so none are removed on
			// this path.
			if (ApplicationSessionContext.Instance.UploadDirDataPresenter.Type.Equals(UploadDirDataPresenterType.Background))
			{
				await DigitalMerchandizingDataStorage.Instance.ClearUnsubmittedScenesAsync();

				// This recorded start is what GetDigitalProcessStatusAsync later uses to report
				// Analyzing while no end is recorded.
				DigitalProcessDuration.Instance.SetStart(MonitoringAnswerInternalId);

				await MarkMonitoringForDigitalMerchandisingAndRemoveImagesAsync();

				if (ApplicationSessionContext.Instance.PlatformType != PlatformType.AndroidPhone && ApplicationSessionContext.Instance.PlatformType != PlatformType.AndroidTablet)
				{
					await DirRepository.Instance.SendRirSessionAsync(this.MonitoringDefinition.MonitoringDefinitionInternalId, this);
				}
			}
			else
			{
				// In foreground mode, the captured scenes of every scene type are counted and sent
				// with the session before the answer is marked; completed scene images are removed
				// during marking.
				var sceneCount = 0;

				foreach (var editableMonitoringSceneType in _sceneTypes)
				{
					var scenes = await editableMonitoringSceneType.GetCapturedScenesAsync();
					if (scenes != null)
					{
						sceneCount += scenes.Count;
					}
				}

				if (ApplicationSessionContext.Instance.PlatformType != PlatformType.AndroidPhone && ApplicationSessionContext.Instance.PlatformType != PlatformType.AndroidTablet)
				{
					await DirRepository.Instance.SendDirSessionAsync(this.MonitoringDefinition.MonitoringDefinitionInternalId, this, sceneCount);
				}

				await MarkMonitoringForDigitalMerchandisingAndRemoveImagesAsync();
			}
		}

		/// <summary>
		/// This maps the business status to a display status. Pending is refined by upload mode, by
		/// uploader metadata for this answer, and by recorded durations.
		/// </summary>
		public override async Task<DigitalProcessStatus> GetDigitalProcessStatusAsync()
		{
			var result = DigitalProcessStatus.NotMarked;
			var blDigitalProcessStatus = await GetBlDigitalProcessStatusAsync();

			switch (blDigitalProcessStatus)
			{
				case BusinessLayerMonitorings.DigitalProcessStatus.NotMarked:
					result = DigitalProcessStatus.NotMarked;
					break;

				case BusinessLayerMonitorings.DigitalProcessStatus.Pending:
					// Foreground mode always reports Uploading while the status is pending.
					if (ApplicationSessionContext.Instance.UploadDirDataPresenter.Type.Equals(UploadDirDataPresenterType.Foreground))
					{
						result = DigitalProcessStatus.Uploading;
					}
					else
					{
                        // In background mode, the uploader's metadata for this answer decides
                        // first. If the metadata is not yet sent, the status is Uploading while
                        // photos remain to upload and Sending once none remain.
                        var dirData = (await ApplicationSessionContext.Instance.DirUploader.GetDirMetaDataPhotosStatuesAsync()).FirstOrDefault(x => x.MonitoringAnsId == MonitoringAnswerInternalId);
						if (dirData != null && !dirData.WasMetaDataSent)
						{
							if (dirData.UploadPhotos > 0)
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
							// When the metadata is sent or absent, a recorded start without an end
							// means Analyzing. After an end, an HTTP 500 end code maps to Error
							// and any other outcome to CompletedFailed.
							if (DigitalProcessDuration.Instance.GetStart(MonitoringAnswerInternalId) != null &&
								DigitalProcessDuration.Instance.GetEnd(MonitoringAnswerInternalId) == null)
							{
								result = DigitalProcessStatus.Analyzing;
							}
							else
							{
								var endStatusCode = DigitalProcessDuration.Instance.GetEndStatusCode(MonitoringAnswerInternalId);

								if (endStatusCode == HttpStatusCode.InternalServerError)
								{
									result = DigitalProcessStatus.Error;
								}
								else
								{
									result = DigitalProcessStatus.CompletedFailed;
								}
							}
						}
					}
					break;

				case BusinessLayerMonitorings.DigitalProcessStatus.Completed:
					// Completed counts as successful only if a result scene type can be built from
					// the answer's scenes.
					var resultSceneType = await GetMonitoringResultSceneTypeAsync();

					if (resultSceneType != null)
					{
						result = DigitalProcessStatus.CompletedSuccesful;
					}
					else
					{
						result = DigitalProcessStatus.CompletedFailed;
					}
					break;
			}

			return result;
		}

		/// <summary>
		/// Loads the answer's scenes, keeps one scene type per internal id (the first occurrence),
		/// and wraps the first such type together with all scenes of that type. Returns null when
		/// there are no scenes or in preview mode.
		/// </summary>
		public override async Task<MonitoringResultSceneType> GetMonitoringResultSceneTypeAsync()
		{
			MonitoringResultSceneType result = null;

			if (!PreviewMode)
			{
				await CustomTaskScheduler.Schedule(delegate
				{
					var collection = _editableMonitoringAnswer.MonitoringScenes;
					collection.LoadItems();

					var monitoringSceneTypes = collection.Select(x => x.MonitoringSceneType).GroupBy(x => x.MonitoringSceneTypeInternalId).Select(g => g.First());

					result = monitoringSceneTypes.Select(monitoringSceneType =>
					{
						return new MonitoringResultSceneType(monitoringSceneType, collection.Where(x => { return x.MonitoringSceneType.MonitoringSceneTypeInternalId == monitoringSceneType.MonitoringSceneTypeInternalId; }));
					}).FirstOrDefault();
				});
			}

			return result;
		}

		/// <summary>
		/// The cached validation statuses are cleared after reloading digital data, and
		/// ValidationStatusChanged is raised so listeners query them again.
		/// </summary>
		public override async Task ReloadDigitalDataAsync()
		{
			await CustomTaskScheduler.Schedule(() => _editableMonitoringAnswer.ReloadDigitalData());
			ResetValidations();
		}

		public async Task<int> GetMonitoringProductsCountAsync()
		{
			int result = 0;

			await CustomTaskScheduler.Schedule(delegate
			{
				result = _editableMonitoringAnswer.GetMonitoringProductsCount();
			});

			return result;
		}

		public async Task<int> GetMonitoredProductsCountAsync()
		{
			int result = 0;

			await CustomTaskScheduler.Schedule(delegate
			{
				result = _editableMonitoringAnswer.GetMonitoredProductsCount();
			});

			return result;
		}

		public async Task<bool> CanImportPhotosAsync()
		{
			return await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToImportMonitoringPhotos();
		}

		/// <summary>
		/// Throws InvalidOperationException without the import permission. The presenter is created
		/// once and loaded with the stored photos; imported photos that were not yet saved are
		/// reverted when it is created.
		/// </summary>
		public async Task<EditableMonitoringImportPhotoPresenter> GetImportPhotoPresenterAsync()
		{
			if (!await CanImportPhotosAsync())
			{
				throw new InvalidOperationException();
			}

			if (_importPhotoPresenter == null)
			{
				List<EditableMonitoringImportPhoto> monitoringImportPhotos = await MonitoringImportPhotoRepository.Instance.GetPhotosAsync(this);

				_importPhotoPresenter = new EditableMonitoringImportPhotoPresenter(this, monitoringImportPhotos);
				await _importPhotoPresenter.RevertNotSavedImportedPhotosAsync();
			}

			return _importPhotoPresenter;
		}

		public async Task<bool> GetQuestionIsAvailableForBulkAnswerAsync(MonitoringQuestion question)
		{
			var result = false;
			await CustomTaskScheduler.Schedule(() => result = _editableMonitoringAnswer.GetQuestionIsAvailableForBulkAnswer(question.BlMonitoringQuestion));

			return result;
		}

		/// <summary>
		/// Makes sure the product status is cached, then asks the business layer for the count.
		/// </summary>
		public async Task<int> GetNumberOfFailedProductValidationsAsync()
		{
			await InitValidationIfNecessary();
			int failedValidationsCount = 0;

			await CustomTaskScheduler.Schedule(delegate
			{
				failedValidationsCount = _editableMonitoringAnswer.GetProductValidationCount();
			});

			return failedValidationsCount;
		}

		/// <summary>
		/// Returns 0 when the definition has no default hierarchy type.
		/// </summary>
		public async Task<int> GetNumberOfFailedHierarchyValidationsAsync()
		{
			await InitHierarchyValidationIfNecessary();
			int failedValidationsCount = 0;

			var hierarchyType = await MonitoringDefinition.GetDefaultHierarchyTypeAsync();
			if (hierarchyType != MonitoringHierarchyType.None)
			{
				await CustomTaskScheduler.Schedule(delegate
				{
					failedValidationsCount = _editableMonitoringAnswer.GetHierarchyValidationCount((BusinessLayer.Configurations.MonitoringDefaultHierarchyType)hierarchyType);
				});
			}

			return failedValidationsCount;
		}
		#endregion

		#region internal methods

		/// <summary>
		/// The semaphore serializes concurrent updates. Plain escalations (IsValid to warning or
		/// error, warning to error) are set directly without revalidating; any other change runs a
		/// full product validation. Example: current FailedOnlyWarningValidations with new IsValid
		/// triggers ValidateProducts, and the event is raised only if the recomputed status differs
		/// from the old one.
		/// </summary>
		internal async Task UpdateValidationStatus(ValidationStatus newProductValidationStatus)
		{
			await _validationStatusSemaphore.WaitAsync();
			try
			{
				// GetValidationStatusProductsAsync does not take this semaphore, so calling it
				// here cannot block on it.
				var currentStatus = await GetValidationStatusProductsAsync();

				if (currentStatus != newProductValidationStatus)
				{
					if (currentStatus == ValidationStatus.IsValid && newProductValidationStatus == ValidationStatus.FailedOnlyWarningValidations)
					{
						SetStatus(ValidationStatus.FailedOnlyWarningValidations);
					}
					else if (currentStatus == ValidationStatus.IsValid && newProductValidationStatus == ValidationStatus.OneOrMoreErrorValidationsFailed)
					{
						SetStatus(ValidationStatus.OneOrMoreErrorValidationsFailed);
					}
					else if (currentStatus == ValidationStatus.FailedOnlyWarningValidations && newProductValidationStatus == ValidationStatus.OneOrMoreErrorValidationsFailed)
					{
						SetStatus(ValidationStatus.OneOrMoreErrorValidationsFailed);
					}
					else
					{
						await ValidateProducts();
						var newStatus = await GetValidationStatusProductsAsync();

						if (currentStatus != newStatus)
						{
							SetStatus(newStatus);
						}
					}
				}
			}
			finally
			{
				_validationStatusSemaphore.Release();
			}
		}

		/// <summary>
		/// Applies the same escalation rules as UpdateValidationStatus to the hierarchy status,
		/// without a semaphore. SetHierarchyStatus raises the event only on an actual change.
		/// </summary>
		internal async Task UpdateHierarchyValidationStatus(ValidationStatus newHierarchyValidationStatus)
		{
			var currentStatus = await GetValidationStatusHierarchyNodesAsync();

			if (currentStatus != newHierarchyValidationStatus)
			{
				if (currentStatus == ValidationStatus.IsValid && newHierarchyValidationStatus == ValidationStatus.FailedOnlyWarningValidations)
				{
					SetHierarchyStatus(ValidationStatus.FailedOnlyWarningValidations);
				}
				else if (currentStatus == ValidationStatus.IsValid && newHierarchyValidationStatus == ValidationStatus.OneOrMoreErrorValidationsFailed)
				{
					SetHierarchyStatus(ValidationStatus.OneOrMoreErrorValidationsFailed);
				}
				else if (currentStatus == ValidationStatus.FailedOnlyWarningValidations && newHierarchyValidationStatus == ValidationStatus.OneOrMoreErrorValidationsFailed)
				{
					SetHierarchyStatus(ValidationStatus.OneOrMoreErrorValidationsFailed);
				}
				else
				{
					await ValidateHierarchy();
				    var newStatus = await GetValidationStatusHierarchyNodesAsync();

					if (currentStatus != newStatus)
					{
						SetHierarchyStatus(newStatus);
					}
				}
			}
		}

		/// <summary>
		/// Marks the answer as collected; completed scene images are removed only in foreground
		/// mode. MonitoringAnswerInternalId.Value throws when the id has no value, so in that mode
		/// the answer needs an id.
		/// </summary>
		internal async Task MarkMonitoringForDigitalMerchandisingAndRemoveImagesAsync()
		{
			await CustomTaskScheduler.Schedule(() => _editableMonitoringAnswer.MarkDigitalMerchandisingDataCollected());

			if (ApplicationSessionContext.Instance.UploadDirDataPresenter.Type.Equals(UploadDirDataPresenterType.Foreground))
			{
				await DigitalMerchandizingDataStorage.Instance.RemoveSceneImagesForAnswerWithStatusAsync(MonitoringAnswerInternalId.Value, UploadStatus.Completed);
			}
		}

		internal async Task MarkForDigitalMerchandisingAsync()
		{
			await CustomTaskScheduler.Schedule(() => _editableMonitoringAnswer.MarkForDigitalMerchandising());
		}

		/// <summary>
		/// Loads a clone with an empty filter builder, so every product is included and the shared
		/// collection is left alone, while the presenter still receives the current filter state.
		/// The presenter is neither stored nor hooked here.
		/// </summary>
		internal async Task<EditableMonitoringProductListPresenter> GetAllProductsFromMonitoringAsync()
		{
			EditableMonitoringProductListPresenter editableMonitoringProductListPresenter = null;

			await SetCurrentSortingAsync();

			await CustomTaskScheduler.Schedule(delegate
			{
				BusinessLayerMonitorings.EditableMonitoringProductCollection monitoringProductCollection = _editableMonitoringAnswer.MonitoringProducts.Clone();

				var ids = new List<int>(monitoringProductCollection.LoadItems(new BusinessLayerMonitorings.MonitoringProductCollectionFilterBuilder(), ProductSortingBuilder));

				editableMonitoringProductListPresenter = new EditableMonitoringProductListPresenter(monitoringProductCollection, _productFilterBuilder, ProductSortingBuilder, this, _filterProductStatus, _filterShoppingListOption, _filterCheckedProductOption, _isAnyFilterActive, ids);
			});

			return editableMonitoringProductListPresenter;
		}

		/// <summary>
		/// After a bulk answer, the cached statuses are cleared so they are recomputed on demand,
		/// and listeners are told that the monitored count changed.
		/// </summary>
		internal void ExecuteAfterBulkAnswer()
		{
			ResetValidations();
			RaiseMonitoredProductsCountChangedEvent();
		}

		internal async Task<Ixritec.BusinessLayer.Campaigns.Campaign> GetCampaignAsync()
		{
			Ixritec.BusinessLayer.Campaigns.Campaign result = null;
			var campaign = await _monitoringDefinition.GetCampaignAsync();

			if (campaign != null)
			{
				result = campaign.BlCampaign;
			}

			return result;
		}

		internal async Task<Ixritec.BusinessLayer.SalesTeams.SalesTeam> GetSalesTeamAsync()
		{
			Ixritec.BusinessLayer.SalesTeams.SalesTeam result = null;
			var salesTeam = await _monitoringDefinition.GetSalesTeamAsync();

			if (salesTeam != null)
			{
				result = salesTeam.BlSalesTeam;
			}

			return result;
		}

		/// <summary>
		/// This and the next three raisers invoke handlers synchronously on the calling thread,
		/// unlike the raisers that post to the UI context.
		/// </summary>
		internal void RaiseFacingsTargetExceptionCountChangedEvent()
		{
			if (FacingsTargetExceptionCountChanged != null)
			{
				FacingsTargetExceptionCountChanged.Invoke(this, EventArgs.Empty);
			}
		}

		internal void RaiseDistributionTargetExceptionCountChangedEvent()
		{
			if (DistributionTargetExceptionCountChanged != null)
			{
				DistributionTargetExceptionCountChanged.Invoke(this, EventArgs.Empty);
			}
		}

		internal void RaiseOutOfStockTargetExceptionCountChangedEvent()
		{
			if (OutOfStockTargetExceptionCountChanged != null)
			{
				OutOfStockTargetExceptionCountChanged.Invoke(this, EventArgs.Empty);
			}
		}

		internal void RaiseMonitoringProductsCountChangedEvent()
		{
			if (MonitoringProductsCountChanged != null)
			{
				MonitoringProductsCountChanged.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// The handler is copied before posting, so the posted call uses the subscribers present
		/// when the event was raised.
		/// </summary>
		internal void RaiseMonitoredProductsCountChangedEvent()
		{
			EventHandler handler = MonitoredProductsCountChanged;
			if (handler != null)
			{
				ApplicationSessionContext.Instance.PostInUiContext(() => handler.Invoke(this, EventArgs.Empty));
			}
		}

		internal void RaiseDigitalProcessStatusChangedEvent()
		{
			EventHandler handler = DigitalProcessStatusChanged;
			if (handler != null)
			{
				ApplicationSessionContext.Instance.PostInUiContext(() => handler.Invoke(this, EventArgs.Empty));
			}
		}

		/// <summary>
		/// ValidateProducts sets _status without raising an event, so the values before and after
		/// are compared here to raise ValidationStatusChanged only on a change.
		/// </summary>
		internal async Task ValidateProductsAsync()
		{
			var currentValidationStatus = _status;
			await ValidateProducts();
			var newValidationStatus = _status;

			if (currentValidationStatus != newValidationStatus)
			{
				RaiseValidationStatusChanged();
			}
		}

		/// <summary>
		/// Without a default hierarchy type, the hierarchy is treated as IsValid.
		/// </summary>
		internal async Task ValidateHierarchy()
		{
			var hierarchyType = await MonitoringDefinition.GetDefaultHierarchyTypeAsync();
			if (hierarchyType != MonitoringHierarchyType.None)
			{
				BusinessLayerMonitorings.MonitoringAnswerValidation monitoringAnswerHierarchyValidation = null;

				await CustomTaskScheduler.Schedule(delegate
				{
					monitoringAnswerHierarchyValidation = _editableMonitoringAnswer.ValidateHierarchy((BusinessLayer.Configurations.MonitoringDefaultHierarchyType)hierarchyType);
				});

				SetHierarchyStatus(monitoringAnswerHierarchyValidation);
			}
			else
			{
				SetHierarchyStatus(ValidationStatus.IsValid);
			}
		}

		/// <summary>
		/// Like ValidateHierarchy, but the business layer validates only the hierarchy nodes above
		/// the given product; the result still replaces the whole hierarchy status.
		/// </summary>
		internal async Task ValidateHierarchyFromProductUpward(EditableMonitoringProduct product)
		{
			var hierarchyType = await MonitoringDefinition.GetDefaultHierarchyTypeAsync();
			if (hierarchyType != MonitoringHierarchyType.None)
			{
				BusinessLayerMonitorings.MonitoringAnswerValidation monitoringAnswerHierarchyValidation = null;

				await CustomTaskScheduler.Schedule(delegate
				{
					monitoringAnswerHierarchyValidation = _editableMonitoringAnswer.ValidateHierarchyOnAncestorsOfProduct((BusinessLayer.Configurations.MonitoringDefaultHierarchyType)hierarchyType, product.BlProduct);
				});

				SetHierarchyStatus(monitoringAnswerHierarchyValidation);
			}
			else
			{
				SetHierarchyStatus(ValidationStatus.IsValid);
			}
		}

		internal async Task ReloadCachedBulkAnswerQuestionsAvailability(MonitoringQuestion question)
		{
			await CustomTaskScheduler.Schedule(() => _editableMonitoringAnswer.ReloadCachedBulkAnswerQuestionsAvailability(question.BlMonitoringQuestion));
		}

		/// <summary>
		/// Answered products are searched on a clone, so the shared product collection keeps its
		/// loaded items. Brands, categories and codelists are then checked in turn, stopping at the
		/// first one with an answered question in its subtree. As a side effect, default product
		/// filters are set here.
		/// </summary>
		internal async Task<bool> GetIsLeastOneQuestionFilled()
		{
			bool result = false;

			await SetCurrentSortingAsync();

			await CustomTaskScheduler.Schedule(delegate
			{
				BusinessLayerMonitorings.EditableMonitoringProductCollection monitoringProductCollection = _editableMonitoringAnswer.MonitoringProducts.Clone();
				BusinessLayerMonitorings.MonitoringProductCollectionFilterBuilder filterBuilder = new BusinessLayerMonitorings.MonitoringProductCollectionFilterBuilder();
				filterBuilder.FilterMonitoringProductsByAnsweredStatus(BusinessLayerMonitorings.MonitoringProductAnswerStatus.AtLeastOneAnsweredQuestion);
				monitoringProductCollection.LoadItems(filterBuilder, ProductSortingBuilder);
				result = monitoringProductCollection.Count > 0;

				SetDefaultProductFilters();

				if (!result)
				{
					BusinessLayerMonitorings.EditableMonitoringProductBrandCollection monitoringProductBrandCollection = _editableMonitoringAnswer.MonitoringProductBrands;
					BusinessLayerMonitorings.MonitoringProductBrandCollectionFilterBuilder monitoringProductBrandFilterBuilder = new BusinessLayerMonitorings.MonitoringProductBrandCollectionFilterBuilder();
					monitoringProductBrandFilterBuilder.FilterMonitoringProductBrandsWhereAtLeastOneQuestionIsAnsweredInSubtree();
					monitoringProductBrandCollection.LoadItems(monitoringProductBrandFilterBuilder);
					result = monitoringProductBrandCollection.Count > 0;
				}

				if (!result)
				{
					BusinessLayerMonitorings.EditableMonitoringProductCategoryCollection monitoringProductCategoryCollection = _editableMonitoringAnswer.MonitoringProductCategories;
					BusinessLayerMonitorings.MonitoringProductCategoryCollectionFilterBuilder monitoringProductCategoryFilterBuilder = new BusinessLayerMonitorings.MonitoringProductCategoryCollectionFilterBuilder();
					monitoringProductCategoryFilterBuilder.FilterMonitoringProductCategoriesWhereAtLeastOneQuestionIsAnsweredInSubtree();
					monitoringProductCategoryCollection.LoadItems(monitoringProductCategoryFilterBuilder);
					result = monitoringProductCategoryCollection.Count > 0;
				}

				if (!result)
				{
					BusinessLayerMonitorings.EditableMonitoringProductCodelistCollection monitoringProductCodelistCollection = _editableMonitoringAnswer.MonitoringProductCodelists;
					BusinessLayerMonitorings.MonitoringProductCodelistCollectionFilterBuilder monitoringProductCodelistFilterBuilder = new BusinessLayerMonitorings.MonitoringProductCodelistCollectionFilterBuilder();
					monitoringProductCodelistFilterBuilder.FilterMonitoringProductCodelistsWhereAtLeastOneQuestionIsAnsweredInSubtree();
					// The codelist collection may be null, in which case it counts as zero.
					monitoringProductCodelistCollection?.LoadItems(monitoringProductCodelistFilterBuilder);
					result = (monitoringProductCodelistCollection?.Count ?? 0) > 0;
				}
			});

			return result;
		}

		/// <summary>
		/// Built once from the actual and default configuration XML, the customer and the
		/// definition's sales team, then cached.
		/// </summary>
		internal override async Task<ProductListConfiguration> GetProductListConfigurationAsync()
		{
			if (_productListConfiguration == null)
			{
				await CustomTaskScheduler.Schedule(delegate
				{
					_productListConfiguration = new ProductListConfiguration(_editableMonitoringAnswer.ActualConfigurationXml, _editableMonitoringAnswer.DefaultConfigurationXml, Customer.BlCustomer,
																				_editableMonitoringAnswer.MonitoringDefinition.SalesTeam);
				});
			}

			return _productListConfiguration;
		}

		internal void OnImportStatusChanged(MonitoringImportStatusChangedEventArgs e)
		{
			ImportStatusChanged?.Invoke(this, e);
		}

		internal virtual void OnImportFinished(MonitoringImportFinishedEventArgs e)
		{
			ImportFinished?.Invoke(this, e);
		}
	    #endregion

        #region private methods

        /// <summary>
        /// Both cached statuses return to null, so the next getter reruns validation.
        /// </summary>
        private void ResetValidations()
        {
            _status = null;
            _hierarchyStatus = null;
            RaiseValidationStatusChanged();
        }

		/// <summary>
		/// Copies the handler before posting it to the UI context, so later unsubscriptions do not
		/// affect this call.
		/// </summary>
		private void RaiseValidationStatusChanged()
		{
			EventHandler handler = ValidationStatusChanged;
			if (handler != null)
			{
				ApplicationSessionContext.Instance.PostInUiContext(() => handler.Invoke(this, EventArgs.Empty));
			}
		}

		/// <summary>
		/// True only when a scene type exists and has at least one captured scene, which makes it
		/// false in preview mode.
		/// </summary>
		internal async Task<bool> GetLeastOneCapturedSceneExists()
		{
			var result = false;
			var sceneType = await GetEditableMonitoringSceneTypeAsync();
			var scenes = sceneType != null ? await sceneType.GetCapturedScenesAsync() : null;

			if (scenes != null && scenes.Count > 0)
			{
				result = true;
			}

			return result;
		}

		private async Task InitValidationIfNecessary()
		{
			if (_status == null)
			{
				await ValidateProducts();
			}
		}

		private async Task InitHierarchyValidationIfNecessary()
		{
			if (_hierarchyStatus == null)
			{
				await ValidateHierarchy();
			}
		}

		private async Task ValidateProducts()
		{
			BusinessLayerMonitorings.MonitoringAnswerValidation monitoringAnswerProductsValidation = null;

			await CustomTaskScheduler.Schedule(delegate
			{
				monitoringAnswerProductsValidation = _editableMonitoringAnswer.ValidateProducts();
			});

			SetStatus(monitoringAnswerProductsValidation);
		}

		private void RaiseAnsweredDateChangedEvent()
		{
			if (AnsweredDateChanged != null)
			{
				AnsweredDateChanged.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Sets _status from the first failure with the all-products-answered identification: Error
		/// maps to OneOrMoreErrorValidationsFailed, Warning to FailedOnlyWarningValidations, and no
		/// such failure to IsValid. No event is raised here.
		/// </summary>
		private void SetStatus(BusinessLayerMonitorings.MonitoringAnswerValidation monitoringAnswerValidation)
		{
			var monitoringAnswerValidationResult = monitoringAnswerValidation.FailedValidations.FirstOrDefault(x => x.Identification == BusinessLayerMonitorings.MonitoringAnswerValidationFailure.MonitoringMustHaveAllProductsAnswered);

			_status = ValidationStatus.IsValid;

			if (monitoringAnswerValidationResult != null)
			{
				if (monitoringAnswerValidationResult.Type == Ixritec.BusinessLayer.Infrastructure.ValidationResultType.Error)
				{
					_status = ValidationStatus.OneOrMoreErrorValidationsFailed;
				}
				else if (monitoringAnswerValidationResult.Type == Ixritec.BusinessLayer.Infrastructure.ValidationResultType.Warning)
				{
					_status = ValidationStatus.FailedOnlyWarningValidations;
				}
			}
		}

		/// <summary>
		/// Maps the validation the same way as SetStatus, but through SetHierarchyStatus, so the
		/// event is raised when the hierarchy status changes.
		/// </summary>
		private void SetHierarchyStatus(BusinessLayerMonitorings.MonitoringAnswerValidation monitoringAnswerValidation)
		{
			var monitoringAnswerValidationResult = monitoringAnswerValidation.FailedValidations.FirstOrDefault(x => x.Identification == BusinessLayerMonitorings.MonitoringAnswerValidationFailure.MonitoringMustHaveAllProductsAnswered);

			var status = ValidationStatus.IsValid;

			if (monitoringAnswerValidationResult != null)
			{
				if (monitoringAnswerValidationResult.Type == Ixritec.BusinessLayer.Infrastructure.ValidationResultType.Error)
				{
					status = ValidationStatus.OneOrMoreErrorValidationsFailed;
				}
				else if (monitoringAnswerValidationResult.Type == Ixritec.BusinessLayer.Infrastructure.ValidationResultType.Warning)
				{
					status = ValidationStatus.FailedOnlyWarningValidations;
				}
			}

			SetHierarchyStatus(status);
		}

		/// <summary>
		/// Raises the event on every call, even when the status is unchanged.
		/// </summary>
		private void SetStatus(ValidationStatus status)
		{
			_status = status;
			RaiseValidationStatusChanged();
		}

		/// <summary>
		/// Comparing with the nullable field means the first assignment after a reset always counts
		/// as a change.
		/// </summary>
		private void SetHierarchyStatus(ValidationStatus status)
		{
			var hasChanged = status != _hierarchyStatus;
			_hierarchyStatus = status;

			if (hasChanged)
			{
				RaiseValidationStatusChanged();
			}
		}

		/// <summary>
		/// NotMarked is only the initial value, which the scheduled read overwrites.
		/// </summary>
		private async Task<BusinessLayerMonitorings.DigitalProcessStatus> GetBlDigitalProcessStatusAsync()
		{
			var status = BusinessLayerMonitorings.DigitalProcessStatus.NotMarked;
			await CustomTaskScheduler.Schedule(() => status = _editableMonitoringAnswer.DigitalProcessStatus);
			return status;
		}

		/// <summary>
		/// Applies defaults only when no builder exists yet: products in the monitoring when
		/// additional products are available, and products with at least one unanswered question
		/// when the answer requests it. Each default marks filtering as active.
		/// </summary>
		private void SetDefaultProductFilters()
		{
			if (_productFilterBuilder == null)
			{
				_productFilterBuilder = new BusinessLayerMonitorings.MonitoringProductCollectionFilterBuilder();

				if (AreAvailableAdditionalProducts)
				{
					_productFilterBuilder.FilterMonitoringProductsInMonitoring();
					_isAnyFilterActive = true;
				}

				if (_editableMonitoringAnswer.IsSetUnansweredProductsFilter)
				{
					_productFilterBuilder.FilterMonitoringProductsByAnsweredStatus(BusinessLayerMonitorings.MonitoringProductAnswerStatus.AtLeastOneNotAnsweredQuestion);
					_isAnyFilterActive = true;
				}
			}
		}

		private async Task<BusinessLayerMonitorings.EditableMonitoringProductCategoryCollection> GetMonitoringProductCategoriesCollection()
		{
			BusinessLayerMonitorings.EditableMonitoringProductCategoryCollection monitoringProductCategories = null;

			await CustomTaskScheduler.Schedule(delegate
			{
				monitoringProductCategories = _editableMonitoringAnswer.MonitoringProductCategories;
			});

			return monitoringProductCategories;
		}

		/// <summary>
		/// An async void handler that does nothing without subscribers. Otherwise it reads the
		/// decimal places setting, which is needed to build the application-layer question, before
		/// posting the event to the UI context.
		/// </summary>
		private async void HandleOnEditableMonitoringAnswerQuestionAvailabilityForBulkAnswerChanged(object sender, BusinessLayerMonitorings.MonitoringQuestionAvailabilityChangedEventArgs monitoringQuestionAvailabilityChangedEventArgs)
		{
			var handler = QuestionAvailabilityChanged;
			if (handler != null)
			{
				int numberOfDecimalPlaces = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetNumberOfDecimalPlacesAsync();
				// The question wrapper is created inside the posted lambda, so it is built on the
				// UI context.
				ApplicationSessionContext.Instance.PostInUiContext(() => handler.Invoke(this,
					new MonitoringQuestionAvailabilityChangedEventArgs(Questions.MonitoringQuestion.Create(monitoringQuestionAvailabilityChangedEventArgs.Question, numberOfDecimalPlaces), monitoringQuestionAvailabilityChangedEventArgs.IsAvailable)));
			}
		}

		/// <summary>
		/// Uploader status changes that belong to other answers are ignored.
		/// </summary>
		private void HandleOnDirUploaderOnUploadingStatusChanged(object sender, DirMetaDataPhotosStatus e)
		{
			if (e.MonitoringAnsId == MonitoringAnswerInternalId)
			{
				RaiseDigitalProcessStatusChangedEvent();
			}
		}

		/// <summary>
		/// A typology change revalidates the hierarchy first, then the products (raising
		/// ValidationStatusChanged if the product status changed), and then announces the product
		/// count change.
		/// </summary>
		private async void HandleOnAssortmentBannerOnTypologyChanged(object sender, EventArgs e)
		{
			await ValidateHierarchy();
			await ValidateProductsAsync();
			RaiseMonitoringProductsCountChangedEvent();
		}
		#endregion
	}
}
