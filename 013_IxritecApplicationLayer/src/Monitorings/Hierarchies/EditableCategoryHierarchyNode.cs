/*
 * Wraps one editable product category as a node in a monitoring hierarchy so the node can answer
 * and validate a share-of-space question. An answer is written only when the question is the
 * node's share-of-space calculation question and the hierarchy is filled at category level. After
 * each write, the answer is checked against the total summed from child categories and products.
 * The resulting status is combined with each ancestor's validation before it goes to the status
 * callback. Every call into the business-layer category runs through CustomTaskScheduler.Schedule,
 * so callers await these methods rather than touching the business objects directly.
 */
namespace Ixritec.ApplicationLayer.Monitorings.Hierarchies
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Core.AyncSupport;
    using Core.Presenters;
    using Data;
    using Questions;
    using Ixritec.BusinessLayer.Monitorings;
    using FacingsMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.FacingsMonitoringQuestion;
    using LinearSpaceMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.LinearSpaceMonitoringQuestion;
    using MonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.MonitoringQuestion;
    using MonitoringQuestionDataType = Ixritec.ApplicationLayer.Monitorings.MonitoringQuestionDataType;
    using MonitoringQuestionValidationResult = Ixritec.ApplicationLayer.Monitorings.MonitoringQuestionValidationResult;

    /// <summary>
    /// Serves both the editable and the read-only node interfaces from one wrapped category; counts
    /// and names are read from the values and category it was built with.
    /// </summary>
    internal class EditableCategoryHierarchyNode : IEditableHierarchyNode, IReadOnlyHierarchyNode
    {
        /// <summary>
        /// The one question this node accepts answers for; when null, CanAnswerQuestion is false
        /// for every question.
        /// </summary>
        private readonly MonitoringQuestion _sosCalculationQuestion;
        private readonly EditableMonitoringProductCategory _category;
        /// <summary>
        /// Answers are stored only when this equals MonitoringHierarchyNodeType.Category, meaning
        /// the total space is filled in at category level.
        /// </summary>
        private readonly MonitoringHierarchyNodeType _totalSpaceFillType;
        /// <summary>
        /// Invoked once per SetAnswerAsync call with the status combined across this node and its
        /// ancestors.
        /// </summary>
        private readonly Func<ValidationStatus, Task> _updateValidationStatus;
        /// <summary>
        /// Null marks the root. When set, GetAggregatedValidationStatus casts it to
        /// EditableCategoryHierarchyNode, so a parent of any other node type would throw
        /// InvalidCastException there.
        /// </summary>
        private readonly IEditableHierarchyNode _parentNode;
        private readonly EditableMonitoringProductCollection _loadedEditableMonitoringProductCollection;

        /// <summary>
        /// productCount and subnodeCount are stored as given and are not recomputed from the
        /// category, so they can drift from its real children.
        /// </summary>
        public EditableCategoryHierarchyNode(
            EditableMonitoringProductCategory category,
            int productCount,
            EditableMonitoringProductCollection loadedEditableMonitoringProductCollection,
            int subnodeCount,
            MonitoringQuestion sosCalculationQuestion,
            MonitoringHierarchyNodeType totalSpaceFillType,
            Func<ValidationStatus, Task> updateValidationStatus,
            IEditableHierarchyNode parentNode)
        {
            this._sosCalculationQuestion = sosCalculationQuestion;
            this._category = category;
            this._loadedEditableMonitoringProductCollection = loadedEditableMonitoringProductCollection;
            this.ProductCount = productCount;
            this.SubNodeCount = subnodeCount;
            this._totalSpaceFillType = totalSpaceFillType;
            this._updateValidationStatus = updateValidationStatus;
            this._parentNode = parentNode;
        }

        public int InternalId => this._category.ProductCategoryInternalId;

        public string Name => this._category.Name;

        public int ProductCount { get; }

        public int SubNodeCount { get; }

        public MonitoringHierarchyNodeType NodeType => MonitoringHierarchyNodeType.Category;

        internal EditableMonitoringProductCategory Category => this._category;

        internal EditableMonitoringProductCollection EditableMonitoringProductCollection => this._loadedEditableMonitoringProductCollection;

        /// <summary>
        /// When the question can't be answered here, the write is skipped without any signal, but
        /// validation and the status callback still run. The order matters: the validation must see
        /// the freshly written answer.
        /// </summary>
        public async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerAsync(LinearSpaceMonitoringQuestion question, decimal? answer)
        {
            if (this.CanAnswerQuestion(question))
            {
                // Awaiting the scheduled write ensures the stored answer is in place before
                // GetFailedQuestionValidationsAsync reads it.
                await CustomTaskScheduler.Schedule(() =>
                {
                    Category.BlMonitoringProductCategory.SetAnswer(question.BlLinearSpaceMonitoringQuestion, answer);
                });
            }

            var result = await this.GetFailedQuestionValidationsAsync(question);

            await this._updateValidationStatus(await this.GetAggregatedValidationStatus(result.ErrorCount, result.WarningCount, question));

            return result;
        }

        /// <summary>
        /// The facings variant follows the same write, validate and report sequence as the
        /// linear-space overload, using whole-number answers.
        /// </summary>
        public async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerAsync(FacingsMonitoringQuestion question, int? answer)
        {
            if (this.CanAnswerQuestion(question))
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    Category.BlMonitoringProductCategory.SetAnswer(question.BlFacingsMonitoringQuestion, answer);
                });
            }

            var result = await this.GetFailedQuestionValidationsAsync(question);

            await this._updateValidationStatus(await this.GetAggregatedValidationStatus(result.ErrorCount, result.WarningCount, question));

            return result;
        }
        
        /// <summary>
        /// Questions are matched by MonitoringQuestionInternalId, not by reference, so separate
        /// instances of the same question are accepted.
        /// </summary>
        public bool CanAnswerQuestion(MonitoringQuestion question)
        {
            return this._sosCalculationQuestion != null 
                   && question != null 
                   && question.MonitoringQuestionInternalId == this._sosCalculationQuestion.MonitoringQuestionInternalId 
                   && this._totalSpaceFillType == MonitoringHierarchyNodeType.Category;
        }
        
        /// <summary>
        /// Validates this category's stored answer against the total space summed from its subtree,
        /// then counts the failures by severity.
        /// </summary>
        public async Task<MonitoringQuestionValidationCollectionPresenter> GetFailedQuestionValidationsAsync(MonitoringQuestion monitoringQuestion)
        {
            decimal totalSpace = 0;
            MonitoringQuestionValidationCollectionPresenter result = null;

            // Only Facings and LinearSpace questions get a computed total; any other data type is
            // validated against a total space of 0.
            if (monitoringQuestion.DataType == MonitoringQuestionDataType.Facings)
            {
                // The sum is computed before the scheduled block because the sum helpers schedule
                // and await work themselves.
                var total = await this.GetTotalSpaceSumForNodeAsync(Category, (FacingsMonitoringQuestion)monitoringQuestion);
                totalSpace = total;
            }
            else if (monitoringQuestion.DataType == MonitoringQuestionDataType.LinearSpace)
            {
                var total = await this.GetTotalSpaceSumForNodeAsync(Category, (LinearSpaceMonitoringQuestion)monitoringQuestion);
                totalSpace = total;
            }

            // The presenter is built inside the scheduled lambda and handed out through the
            // captured local.
            await CustomTaskScheduler.Schedule(() =>
            {
                var erroCount = 0;
                var warningCount = 0;

                var failedValidations = new List<MonitoringQuestionValidationResult>();
                foreach (var failedValidation in Category.BlMonitoringProductCategory
                    .Validate(monitoringQuestion.BlMonitoringQuestion, totalSpace).FailedValidations)
                {
                    // Every failed validation is kept in the list, but only Error and Warning
                    // types raise the counters.
                    failedValidations.Add(new MonitoringQuestionHierarchyNodeValidationResult(failedValidation));

                    if (failedValidation.Type == BusinessLayer.Infrastructure.ValidationResultType.Error)
                    {
                        erroCount++;
                    }

                    if (failedValidation.Type == BusinessLayer.Infrastructure.ValidationResultType.Warning)
                    {
                        warningCount++;
                    }
                }

                result = new MonitoringQuestionValidationCollectionPresenter(failedValidations, erroCount, warningCount);
            });

            return result;
        }

        /// <summary>
        /// Error takes precedence: the early return keeps a warning from overwriting an error
        /// result. When nothing failed, the result stays IsValid.
        /// </summary>
        public async Task<ValidationStatus> GetValidationStatusAsync()
        {
            var result = ValidationStatus.IsValid;

            await CustomTaskScheduler.Schedule(() =>
            {
                var validation = this._category.BlMonitoringProductCategory.GetCategoryValidationResult();

                if (validation.FailedValidations.Any(v => v.Type == BusinessLayer.Infrastructure.ValidationResultType.Error))
                {
                    result = ValidationStatus.OneOrMoreErrorValidationsFailed;
                    return;
                }

                if (validation.FailedValidations.Any(v => v.Type == BusinessLayer.Infrastructure.ValidationResultType.Warning))
                {
                    result = ValidationStatus.FailedOnlyWarningValidations;
                }
            });

            return result;
        }

        /// <summary>
        /// Applies the same precedence rule as GetValidationStatusAsync, but only to the
        /// sub-category validation result.
        /// </summary>
        public async Task<ValidationStatus> GetValidationStatusSubnodesOnlyAsync()
        {
            var result = ValidationStatus.IsValid;

            await CustomTaskScheduler.Schedule(() =>
            {
                var validation = this._category.BlMonitoringProductCategory.GetSubCategoriesValidationResult();

                if (validation.FailedValidations.Any(v => v.Type == BusinessLayer.Infrastructure.ValidationResultType.Error))
                {
                    result = ValidationStatus.OneOrMoreErrorValidationsFailed;
                    return;
                }

                if (validation.FailedValidations.Any(v => v.Type == BusinessLayer.Infrastructure.ValidationResultType.Warning))
                {
                    result = ValidationStatus.FailedOnlyWarningValidations;
                }
            });

            return result;
        }

        /// <summary>
        /// Applies the same precedence rule, but only to validation of the category's own products.
        /// </summary>
        public async Task<ValidationStatus> GetValidationStatusProductsOnlyAsync()
        {
            var result = ValidationStatus.IsValid;

            await CustomTaskScheduler.Schedule(() =>
            {
                var validation = this._category.BlMonitoringProductCategory.GetCategoryProductsValidationResult();

                if (validation.FailedValidations.Any(v => v.Type == BusinessLayer.Infrastructure.ValidationResultType.Error))
                {
                    result = ValidationStatus.OneOrMoreErrorValidationsFailed;
                    return;
                }

                if (validation.FailedValidations.Any(v => v.Type == BusinessLayer.Infrastructure.ValidationResultType.Warning))
                {
                    result = ValidationStatus.FailedOnlyWarningValidations;
                }
            });

            return result;
        }

        /// <summary>
        /// Returns the stored answer, which is null when none is set, and does not sum children.
        /// </summary>
        public async Task<decimal?> GetAnswerAsync(LinearSpaceMonitoringQuestion question)
        {
            decimal? result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                result = this._category.BlMonitoringProductCategory.GetAnswer(question.BlLinearSpaceMonitoringQuestion);
            });

            return result;
        }
        
        public async Task<int?> GetAnswerAsync(FacingsMonitoringQuestion question)
        {
            int? result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                result = this._category.BlMonitoringProductCategory.GetAnswer(question.BlFacingsMonitoringQuestion);
            });

            return result;
        }

        /// <summary>
        /// Unlike GetAnswerAsync, this is the derived subtree total rather than the stored value.
        /// </summary>
        public async Task<decimal> GetSumOfLinearSpaceAsync(LinearSpaceMonitoringQuestion question)
        {
            return await this.GetTotalSpaceSumForNodeAsync(this._category, question);
        }

        public async Task<int> GetSumOfFacingsAsync(FacingsMonitoringQuestion question)
        {
            return await this.GetTotalSpaceSumForNodeAsync(this._category, question);
        }

        /// <summary>
        /// For each direct child category, its own stored answer is used when present; otherwise
        /// the method recurses into that child's subtree. A stored answer, even 0, therefore stops
        /// the descent. Direct products with a null answer add nothing. Example: child A has answer
        /// 3, child B has no answer and its products hold 2 and 4, and the node's own products hold
        /// 1 and null. The result is 3 + 6 + 1 = 10.
        /// </summary>
        private async Task<decimal> GetTotalSpaceSumForNodeAsync(EditableMonitoringProductCategory category, LinearSpaceMonitoringQuestion question)
        {
            decimal subNodesresult = 0;
            foreach (var child in await category.GetDirectChildrenAsync())
            {
                decimal? childAnswer = null;

                await CustomTaskScheduler.Schedule(() =>
                {
                    childAnswer = child.BlMonitoringProductCategory.GetAnswer(question.BlLinearSpaceMonitoringQuestion);
                });

                if(childAnswer == null)
                {
                    childAnswer = await this.GetTotalSpaceSumForNodeAsync(child, question);
                }

                // After the recursion childAnswer is never null, since the recursive call returns
                // a plain decimal, but the guard keeps the addition defined.
                subNodesresult += childAnswer != null ? childAnswer.Value : decimal.Zero;
            }

            decimal productsResult = 0;
            foreach (var child in await category.GetDirectChildProductsAsync())
            {
                var childAnswer = await child.GetAnswerAsync(question);

                if(childAnswer != null)
                {
                    productsResult += childAnswer.Value;
                }
            }

            return subNodesresult + productsResult;
        }

        /// <summary>
        /// Same traversal as the linear-space overload, summing integer facings instead of decimal
        /// space.
        /// </summary>
        private async Task<int> GetTotalSpaceSumForNodeAsync(EditableMonitoringProductCategory category, FacingsMonitoringQuestion question)
        {
            int subNodesresult = 0;
            foreach (var child in await category.GetDirectChildrenAsync())
            {
                int? childAnswer = null;

                await CustomTaskScheduler.Schedule(() =>
                {
                    childAnswer = child.BlMonitoringProductCategory.GetAnswer(question.BlFacingsMonitoringQuestion);
                });

                if (childAnswer == null)
                {
                    childAnswer = await this.GetTotalSpaceSumForNodeAsync(child, question);
                }

                subNodesresult += childAnswer != null ? childAnswer.Value : 0;
            }

            int productsResult = 0;
            foreach (var child in await category.GetDirectChildProductsAsync())
            {
                var childAnswer = await child.GetAnswerAsync(question);

                if (childAnswer != null)
                {
                    productsResult += childAnswer.Value;
                }
            }

            return subNodesresult + productsResult;
        }

        /// <summary>
        /// Walks up the parent chain. Errors at this node end the walk with an error status. At the
        /// root, the accumulated warnings decide between a warnings-only status and IsValid.
        /// Otherwise the parent re-validates the same question, and its warnings plus the ones
        /// carried so far are passed upward. Example: a child has 0 errors and 1 warning, and its
        /// root parent has 0 errors and 0 warnings. The root receives a warning count of 1 and
        /// returns FailedOnlyWarningValidations.
        /// </summary>
        private async Task<ValidationStatus> GetAggregatedValidationStatus(int errorCount, int warningCount, MonitoringQuestion monitoringQuestion)
        {
            var status = ValidationStatus.IsValid;

            if (errorCount > 0)
            {
                status = ValidationStatus.OneOrMoreErrorValidationsFailed;
            } 
            else if (this._parentNode == null)
            {
                status = warningCount > 0 ? ValidationStatus.FailedOnlyWarningValidations : ValidationStatus.IsValid;
            }
            else
            {
                var parentCategory = (EditableCategoryHierarchyNode)this._parentNode;
                // Re-running the parent's validation picks up the parent total, which now includes
                // the answer just written below it.
                var validation = await parentCategory.GetFailedQuestionValidationsAsync(monitoringQuestion);

                status = await parentCategory
                    .GetAggregatedValidationStatus(validation.ErrorCount, validation.WarningCount + warningCount, monitoringQuestion);
            }

            return status;
        }
    }
}
