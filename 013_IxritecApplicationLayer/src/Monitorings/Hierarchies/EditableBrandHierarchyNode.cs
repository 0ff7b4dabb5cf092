/*
 * Represents a brand in an editable monitoring hierarchy. It reads and writes linear-space and
 * facings answers on the business-layer brand object, sums space over sub-brands and products, and
 * reports validation status. Setting an answer writes only when CanAnswerQuestion allows it. The
 * node is then validated against its computed total space, and the aggregated status is pushed
 * through the injected callback; aggregation climbs the parent chain. Work on business-layer
 * objects runs inside CustomTaskScheduler.Schedule delegates, whose results come back through
 * captured local variables.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Monitorings.Data;
using Ixritec.ApplicationLayer.Monitorings.Questions;

namespace Ixritec.ApplicationLayer.Monitorings.Hierarchies
{
	internal class	EditableBrandHierarchyNode : IEditableHierarchyNode
	{
		/// <summary>
		/// The single question this node accepts writes for; when null, CanAnswerQuestion is always
		/// false and no answer is ever written.
		/// </summary>
		private readonly MonitoringQuestion	_sosCalculationQuestion;

		private readonly	EditableMonitoringProductBrand	_brand;

		/// <summary>
		/// Writes are allowed only when this equals MonitoringHierarchyNodeType.Brand, so the same
		/// node can be read-only under another fill type.
		/// </summary>
		private readonly MonitoringHierarchyNodeType _totalSpaceFillType;

		/// <summary>
		/// Invoked once per SetAnswerAsync call, after validation, with the status aggregated up
		/// the parent chain.
		/// </summary>
		private readonly Func<ValidationStatus, Task> _updateValidationStatus;

		/// <summary>
		/// Null marks the top of the chain; any non-null parent is cast to
		/// EditableBrandHierarchyNode during aggregation, so another implementation here throws
		/// InvalidCastException.
		/// </summary>
		private readonly	IEditableHierarchyNode _parentNode;

		private readonly	BusinessLayer.Monitorings.EditableMonitoringProductCollection _loadedEditableMonitoringProductCollection;

		/// <summary>
		/// ProductCount and SubNodeCount are stored as passed and are not recomputed from the
		/// brand.
		/// </summary>
		public	EditableBrandHierarchyNode(EditableMonitoringProductBrand brand, int productCount, BusinessLayer.Monitorings.EditableMonitoringProductCollection loadedEditableMonitoringProductCollection, int subnodeCount, MonitoringQuestion sosCalculationQuestion, MonitoringHierarchyNodeType totalSpaceFillType, Func<ValidationStatus, Task> updateValidationStatus, IEditableHierarchyNode parentNode)
		{
			_sosCalculationQuestion = sosCalculationQuestion;
			_brand = brand;
			_loadedEditableMonitoringProductCollection = loadedEditableMonitoringProductCollection;
			ProductCount = productCount;
			SubNodeCount = subnodeCount;
			_totalSpaceFillType = totalSpaceFillType;
			_updateValidationStatus = updateValidationStatus;
			_parentNode = parentNode;
		}

		public	int	InternalId => _brand.ProductBrandInternalId;

		public string Name => _brand.Name;

		public int ProductCount
		{
			get;
		}

		public int SubNodeCount
		{
			get;
		}

		public MonitoringHierarchyNodeType NodeType => MonitoringHierarchyNodeType.Brand;

		internal	BusinessLayer.Monitorings.EditableMonitoringProductCollection EditableMonitoringProductCollection => _loadedEditableMonitoringProductCollection;

		public async Task<decimal?> GetAnswerAsync(LinearSpaceMonitoringQuestion question)
		{
			decimal? result = null;

			await CustomTaskScheduler.Schedule(() => { result = _brand.BlMonitoringProductBrand.GetAnswer(question.BlLinearSpaceMonitoringQuestion); });

			return result;
		}

		public async Task<int?> GetAnswerAsync(FacingsMonitoringQuestion question)
		{
			int? result = null;

			await CustomTaskScheduler.Schedule(() => { result = _brand.BlMonitoringProductBrand.GetAnswer(question.BlFacingsMonitoringQuestion); });

			return result;
		}

		/// <summary>
		/// This is the sum over the brand's direct sub-brands and products, not the node's own
		/// stored answer.
		/// </summary>
		public async Task<decimal> GetSumOfLinearSpaceAsync(LinearSpaceMonitoringQuestion question)
		{
			return await GetTotalSpaceSumForNodeAsync(_brand, question);
		}

		public async Task<int> GetSumOfFacingsAsync(FacingsMonitoringQuestion question)
		{
			return await GetTotalSpaceSumForNodeAsync(_brand, question);
		}

		internal EditableMonitoringProductBrand Brand => _brand;

		public async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerAsync(LinearSpaceMonitoringQuestion question, decimal? answer)
		{
			// If the question is not writable, the answer is dropped without notice, but
			// validation and the status callback still run, so the caller always receives the
			// current state.
			if (CanAnswerQuestion(question))
				await CustomTaskScheduler.Schedule(() => { Brand.BlMonitoringProductBrand.SetAnswer(question.BlLinearSpaceMonitoringQuestion, answer); });
			var result = await GetFailedQuestionValidationsAsync(question);
			// The callback is awaited before the validation collection is returned, so callers see
			// the status already propagated.
			await _updateValidationStatus(await GetAggregatedValidationStatus(result.ErrorCount, result.WarningCount, question));
			return result;
		}

		public async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerAsync(FacingsMonitoringQuestion question, int? answer)
		{
			if (CanAnswerQuestion(question))
				await CustomTaskScheduler.Schedule(() => { Brand.BlMonitoringProductBrand.SetAnswer(question.BlFacingsMonitoringQuestion, answer); });
			var result = await GetFailedQuestionValidationsAsync(question);
			await _updateValidationStatus(await GetAggregatedValidationStatus(result.ErrorCount, result.WarningCount, question));
			return result;
		}

		/// <summary>
		/// Questions are matched by MonitoringQuestionInternalId, not by reference.
		/// </summary>
		public bool CanAnswerQuestion(MonitoringQuestion question)
		{
			return _sosCalculationQuestion != null
				   && question != null
				   && question.MonitoringQuestionInternalId == _sosCalculationQuestion.MonitoringQuestionInternalId
				   && _totalSpaceFillType == MonitoringHierarchyNodeType.Brand;
		}

		/// <summary>
		/// Total space is computed from children first, because Validate checks the brand against
		/// it. For data types other than Facings and LinearSpace, it stays zero.
		/// </summary>
		public async Task<MonitoringQuestionValidationCollectionPresenter> GetFailedQuestionValidationsAsync(MonitoringQuestion monitoringQuestion)
		{
			var totalSpace = decimal.Zero;

			MonitoringQuestionValidationCollectionPresenter result = null;

			if (monitoringQuestion.DataType == MonitoringQuestionDataType.Facings)
			{
				// The cast relies on DataType matching the runtime type; a mismatch throws
				// InvalidCastException.
				var intVal = await GetTotalSpaceSumForNodeAsync(Brand, (FacingsMonitoringQuestion)monitoringQuestion);
				totalSpace = intVal;
			}
			else if (monitoringQuestion.DataType == MonitoringQuestionDataType.LinearSpace)
			{
				var decVal = await GetTotalSpaceSumForNodeAsync(Brand, (LinearSpaceMonitoringQuestion)monitoringQuestion);
				totalSpace = decVal;
			}

			await CustomTaskScheduler.Schedule(() =>
			{
				var errorCount = 0;
				var warningCount = 0;

				var failedValidations = new	System.Collections.Generic.List<MonitoringQuestionValidationResult>();

				// A failed validation whose type is neither Error nor Warning is still listed but
				// counted in neither total.
				foreach (var validationResult in Brand.BlMonitoringProductBrand.Validate(monitoringQuestion.BlMonitoringQuestion, totalSpace).FailedValidations)
				{
					failedValidations.Add(new MonitoringQuestionHierarchyNodeValidationResult(validationResult));

					if (validationResult.Type == BusinessLayer.Infrastructure.ValidationResultType.Error)
						errorCount++;
					if (validationResult.Type == BusinessLayer.Infrastructure.ValidationResultType.Warning)
						warningCount++;
				}

				result = new MonitoringQuestionValidationCollectionPresenter(failedValidations, errorCount, warningCount);
			});

			return result;
		}

		/// <summary>
		/// Errors take precedence over warnings; the inner return only leaves the delegate, and
		/// IsValid remains when nothing failed.
		/// </summary>
		public async Task<ValidationStatus> GetValidationStatusAsync()
		{
			var result = ValidationStatus.IsValid;

			await CustomTaskScheduler.Schedule(() =>
			{
				var validationResult = _brand.BlMonitoringProductBrand.GetBrandValidationResult();

				if (validationResult.FailedValidations.Any(v => v.Type == BusinessLayer.Infrastructure.ValidationResultType.Error))
				{
					result = ValidationStatus.OneOrMoreErrorValidationsFailed;
					return;
				}

				if (validationResult.FailedValidations.Any(v => v.Type == BusinessLayer.Infrastructure.ValidationResultType.Warning))
				{
					result = ValidationStatus.FailedOnlyWarningValidations;
				}
			});

			return result;
		}

		/// <summary>
		/// Same mapping as GetValidationStatusAsync, but it is fed only by the sub-brands'
		/// validation result.
		/// </summary>
		public async Task<ValidationStatus> GetValidationStatusSubnodesOnlyAsync()
		{
			var result = ValidationStatus.IsValid;

			await CustomTaskScheduler.Schedule(() =>
			{
				var validationResult = _brand.BlMonitoringProductBrand.GetSubBrandsValidationResult();

				if (validationResult.FailedValidations.Any(v => v.Type == BusinessLayer.Infrastructure.ValidationResultType.Error))
				{
					result = ValidationStatus.OneOrMoreErrorValidationsFailed;
					return;
				}

				if (validationResult.FailedValidations.Any(v => v.Type == BusinessLayer.Infrastructure.ValidationResultType.Warning))
				{
					result = ValidationStatus.FailedOnlyWarningValidations;
				}
			});

			return result;
		}

		/// <summary>
		/// Same mapping again, fed by the brand's products' validation result.
		/// </summary>
		public async Task<ValidationStatus> GetValidationStatusProductsOnlyAsync()
		{
			var result = ValidationStatus.IsValid;

			await CustomTaskScheduler.Schedule(() =>
			{
				var validationResult = _brand.BlMonitoringProductBrand.GetBrandProductsValidationResult();

				if (validationResult.FailedValidations.Any(v => v.Type == BusinessLayer.Infrastructure.ValidationResultType.Error))
				{
					result = ValidationStatus.OneOrMoreErrorValidationsFailed;
					return;
				}

				if (validationResult.FailedValidations.Any(v => v.Type == BusinessLayer.Infrastructure.ValidationResultType.Warning))
				{
					result = ValidationStatus.FailedOnlyWarningValidations;
				}
			});

			return result;
		}

		/// <summary>
		/// A sub-brand's own answer is used when present, and the method recurses into it only when
		/// it has none. For example, sub-brand A answered 3.5 and sub-brand B is unanswered with
		/// products 1.0 and 2.0; add a direct product of 0.5, and the total is 3.5 + 3.0 + 0.5 =
		/// 7.0. Products without an answer add nothing.
		/// </summary>
		private async Task<decimal> GetTotalSpaceSumForNodeAsync(EditableMonitoringProductBrand brand, LinearSpaceMonitoringQuestion question)
		{
			var subNodesresult = decimal.Zero;

			var productsResult = decimal.Zero;

			var subBrands = await brand.GetDirectChildrenAsync();

			foreach (var child in subBrands)
			{
				decimal? childAnswer = null;
				await CustomTaskScheduler.Schedule(() => { childAnswer = child.BlMonitoringProductBrand.GetAnswer(question.BlLinearSpaceMonitoringQuestion); });
				if (!childAnswer.HasValue)
				{
					var result = await GetTotalSpaceSumForNodeAsync(child, question);
					childAnswer = result;
				}

				subNodesresult += childAnswer.HasValue ? childAnswer.Value : decimal.Zero;
			}

			var productsOnNode = await brand.GetDirectChildProductsAsync();

			foreach (var product in productsOnNode)
			{
				// Each product is awaited one after another, so the sum is built sequentially.
				var productSpaceSize = await product.GetAnswerAsync(question);
				if (productSpaceSize.HasValue)
					productsResult += productSpaceSize.Value;
			}

			return subNodesresult + productsResult;
		}
		/// <summary>
		/// Same algorithm as the linear-space overload, using int facings counts.
		/// </summary>
		private async Task<int> GetTotalSpaceSumForNodeAsync(EditableMonitoringProductBrand brand, FacingsMonitoringQuestion question)
		{
			var subNodesresult = 0;

			var productsResult = 0;

			var subBrands = await brand.GetDirectChildrenAsync();

			foreach (var child in subBrands)
			{
				int? childAnswer = null;
				await CustomTaskScheduler.Schedule(() => { childAnswer = child.BlMonitoringProductBrand.GetAnswer(question.BlFacingsMonitoringQuestion); });
				if (!childAnswer.HasValue)
				{
					var result = await GetTotalSpaceSumForNodeAsync(child, question);
					childAnswer = result;
				}

				subNodesresult += childAnswer.HasValue ? childAnswer.Value : 0;
			}

			var productsOnNode = await brand.GetDirectChildProductsAsync();

			foreach (var product in productsOnNode)
			{
				var productFacingsCount = await product.GetAnswerAsync(question);
				if (productFacingsCount.HasValue)
					productsResult += productFacingsCount.Value;
			}

			return subNodesresult + productsResult;
		}

		/// <summary>
		/// Errors at this node end the walk at once. At the root, the warning count (including
		/// warnings carried up from descendants) decides the status. Otherwise the parent is
		/// revalidated for the same question and asked to aggregate, with this node's warnings
		/// added to its own. Example: a child with 0 errors and 2 warnings under a root with 0
		/// errors and 1 warning gives 3 warnings, so FailedOnlyWarningValidations.
		/// </summary>
		private async Task<ValidationStatus> GetAggregatedValidationStatus(int errorCount, int warningCount, MonitoringQuestion monitoringQuestion)
		{
			var result = ValidationStatus.IsValid;

			if (errorCount > 0)
			{
				result = ValidationStatus.OneOrMoreErrorValidationsFailed;
			}
			else if (_parentNode == null)
			{
				result = warningCount > 0 ? ValidationStatus.FailedOnlyWarningValidations : ValidationStatus.IsValid;
			}
			else
			{
				var parentBrand = (EditableBrandHierarchyNode)_parentNode;
				// The parent is revalidated with its own freshly summed total space, which
				// includes this node's newly written answer.
				var parentValidation = await parentBrand.GetFailedQuestionValidationsAsync(monitoringQuestion);

				result = await parentBrand.GetAggregatedValidationStatus(parentValidation.ErrorCount, parentValidation.WarningCount + warningCount, monitoringQuestion);
			}

			return result;
		}
	}
}
