/*
 * Wraps one product codelist item as an editable node in a monitoring hierarchy, so the node can
 * show, store and validate a total-space answer: a decimal for linear space and an int for
 * facings. Sums are built from the answers of the products directly under the codelist, and that
 * sum is passed into the business-layer validation. After each write the aggregated status goes to
 * a callback supplied by the creator. Each call on business-layer objects runs inside a
 * CustomTaskScheduler.Schedule delegate that fills a local, and the local is returned after the
 * await. NodeType is fixed at construction from the codelist's type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Monitorings.Data;
using Ixritec.ApplicationLayer.Monitorings.Questions;
using Ixritec.BusinessLayer.Monitorings;
using FacingsMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.FacingsMonitoringQuestion;
using LinearSpaceMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.LinearSpaceMonitoringQuestion;
using MonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.MonitoringQuestion;

namespace Ixritec.ApplicationLayer.Monitorings.Hierarchies
{
    class EditableCodelistHierarchyNode : IEditableHierarchyNode
    {
        /// <summary>
        /// Question whose answer may be stored on this node; when it is null, CanAnswerQuestion is
        /// false for every question, so SetAnswerAsync only revalidates.
        /// </summary>
        private readonly MonitoringQuestion _sosCalculationQuestion;
        /// <summary>
        /// Hierarchy level at which total space is entered; CanAnswerQuestion compares it with this
        /// node's NodeType.
        /// </summary>
        private readonly MonitoringHierarchyNodeType _totalSpaceFillType;
        /// <summary>
        /// Receives the aggregated validation status after every SetAnswerAsync, whether or not the
        /// answer was stored.
        /// </summary>
        private readonly Func<ValidationStatus, Task> _updateValidationStatus;

        /// <summary>
        /// NodeType is resolved here, so a codelist whose type is outside
        /// ProductCodelist1–ProductCodelist12 makes the constructor throw InvalidDataException.
        /// </summary>
        public EditableCodelistHierarchyNode(EditableMonitoringProductCodelist codelist, int productCount,
            EditableMonitoringProductCollection loadedEditableMonitoringProductCollection, int subnodeCount,
            MonitoringQuestion sosCalculationQuestion, MonitoringHierarchyNodeType totalSpaceFillType, Func<ValidationStatus, Task> updateValidationStatus)
        {
            _sosCalculationQuestion = sosCalculationQuestion;
            Codelist = codelist;
            EditableMonitoringProductCollection = loadedEditableMonitoringProductCollection;
            ProductCount = productCount;
            SubNodeCount = subnodeCount;
            _totalSpaceFillType = totalSpaceFillType;
            _updateValidationStatus = updateValidationStatus;
            NodeType = GetMonitoringHierarchyNodeType(codelist);
        }

        public int InternalId => Codelist.CodelistItemInternalId;

        public string Name => Codelist.Value;

        public int ProductCount { get; }

        public int SubNodeCount { get; }

        public MonitoringHierarchyNodeType NodeType { get; }

        internal EditableMonitoringProductCollection EditableMonitoringProductCollection { get; }

        internal EditableMonitoringProductCodelist Codelist { get; }

        #region Answers

        /// <summary>
        /// Reads the answer stored on the business-layer codelist itself, not a sum over products;
        /// the local is set inside the scheduled delegate and read only after the await.
        /// </summary>
        public async Task<decimal?> GetAnswerAsync(LinearSpaceMonitoringQuestion question)
        {
            decimal? result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                result = Codelist.BlMonitoringProductCodelist.GetAnswer(question.BlLinearSpaceMonitoringQuestion);
            });
            return result;
        }

        public async Task<int?> GetAnswerAsync(FacingsMonitoringQuestion question)
        {
            int? result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                result = Codelist.BlMonitoringProductCodelist.GetAnswer(question.BlFacingsMonitoringQuestion);
            });
            return result;
        }
        /// <summary>
        /// Unlike GetAnswerAsync, this is the total of the direct child products' answers, not the
        /// node's own answer.
        /// </summary>
        public async Task<decimal> GetSumOfLinearSpaceAsync(LinearSpaceMonitoringQuestion question)
        {
            return await GetTotalSpaceSumForNodeAsync(Codelist, question);
        }

        public async Task<int> GetSumOfFacingsAsync(FacingsMonitoringQuestion question)
        {
            return await GetTotalSpaceSumForNodeAsync(Codelist, question);
        }

        /// <summary>
        /// Storing happens before validation so the validation sees the new value. When
        /// CanAnswerQuestion is false the answer is dropped without error, but validation and the
        /// status callback still run, so the caller always gets a current result.
        /// </summary>
        public async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerAsync(LinearSpaceMonitoringQuestion question, decimal? answer)
        {
            if (CanAnswerQuestion(question))
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    Codelist.BlMonitoringProductCodelist.SetAnswer(question.BlLinearSpaceMonitoringQuestion, answer);
                });
            }
            var failedValidations = await GetFailedQuestionValidationsAsync(question);
            // For example, 0 errors and 2 warnings send FailedOnlyWarningValidations; 1 error and
            // any number of warnings send OneOrMoreErrorValidationsFailed.
            await _updateValidationStatus(GetAggregatedValidationStatus(failedValidations.ErrorCount, failedValidations.WarningCount));
            return failedValidations;
        }
       
        /// <summary>
        /// Same flow as the linear-space overload: store only when allowed, then validate against
        /// the facings sum and report the status.
        /// </summary>
        public async Task<MonitoringQuestionValidationCollectionPresenter> SetAnswerAsync(FacingsMonitoringQuestion question, int? answer)
        {
            if (CanAnswerQuestion(question))
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    Codelist.BlMonitoringProductCodelist.SetAnswer(question.BlFacingsMonitoringQuestion, answer);
                });
            }
            var failedValidations = await GetFailedQuestionValidationsAsync(question);
            await _updateValidationStatus(GetAggregatedValidationStatus(failedValidations.ErrorCount, failedValidations.WarningCount));
            return failedValidations;
        }

        #endregion

        /// <summary>
        /// All four conditions must hold: an answerable question exists, one was passed in, both
        /// have the same MonitoringQuestionInternalId (matched by id, not by reference), and this
        /// node sits at the fill level.
        /// </summary>
        public bool CanAnswerQuestion(MonitoringQuestion question)
        {
            return _sosCalculationQuestion != null
                   && question != null
                   && question.MonitoringQuestionInternalId ==
                   _sosCalculationQuestion.MonitoringQuestionInternalId
                   && _totalSpaceFillType == NodeType;
        }

        /// <summary>
        /// The product sum is awaited before the scheduled validation, because collecting product
        /// answers is itself asynchronous. For a data type other than Facings or LinearSpace,
        /// totalSpace stays 0 and validation runs against zero.
        /// </summary>
        public async Task<MonitoringQuestionValidationCollectionPresenter> GetFailedQuestionValidationsAsync(MonitoringQuestion monitoringQuestion)
        {
            decimal totalSpace = 0m;
            MonitoringQuestionValidationCollectionPresenter result = null;
            if (monitoringQuestion.DataType == MonitoringQuestionDataType.Facings)
            {
                var totalFacings = await GetTotalSpaceSumForNodeAsync(Codelist, (FacingsMonitoringQuestion)monitoringQuestion);
                totalSpace = totalFacings;
            }
            else if (monitoringQuestion.DataType == MonitoringQuestionDataType.LinearSpace)
            {
                var totalLinearSpace = await GetTotalSpaceSumForNodeAsync(Codelist, (LinearSpaceMonitoringQuestion)monitoringQuestion);
                totalSpace = totalLinearSpace;
            }
            await CustomTaskScheduler.Schedule(() =>
            {
                int errors = 0;
                int warnings = 0;
                var failedValidations = new List<MonitoringQuestionValidationResult>();
                // Every failed validation goes into the list, but only the Error and Warning types
                // add to the counts, so the counts may total fewer than the list length.
                foreach (var error in Codelist.BlMonitoringProductCodelist.Validate(monitoringQuestion.BlMonitoringQuestion, totalSpace).FailedValidations)
                {
                    failedValidations.Add(new MonitoringQuestionHierarchyNodeValidationResult(error));
                    if (error.Type == Ixritec.BusinessLayer.Infrastructure.ValidationResultType.Error)
                    {
                        errors++;
                    }
                    if (error.Type == Ixritec.BusinessLayer.Infrastructure.ValidationResultType.Warning)
                    {
                        warnings++;
                    }
                }
                result = new MonitoringQuestionValidationCollectionPresenter(failedValidations, errors,
                    warnings);
            });
            return result;
        }

        /// <summary>
        /// Only the subcodelist result is checked here; product validations are not part of this
        /// status.
        /// </summary>
        public async Task<ValidationStatus> GetValidationStatusAsync()
        {
            return await GetValidationStatusSubnodesOnlyAsync();
        }

        /// <summary>
        /// Error takes precedence: if any failed subcodelist validation is an Error, warnings are
        /// not looked at. If nothing failed, the result stays IsValid.
        /// </summary>
        public async Task<ValidationStatus> GetValidationStatusSubnodesOnlyAsync()
        {
            ValidationStatus result = ValidationStatus.IsValid;
            await CustomTaskScheduler.Schedule(() =>
            {
                var blSubnodesValidation = Codelist.BlMonitoringProductCodelist.GetSubCodelistsValidationResult();
                if (blSubnodesValidation.FailedValidations.Any(v =>
                    v.Type == Ixritec.BusinessLayer.Infrastructure.ValidationResultType.Error))
                {
                    result = ValidationStatus.OneOrMoreErrorValidationsFailed;
                }
                else if (blSubnodesValidation.FailedValidations.Any(v =>
                    v.Type == Ixritec.BusinessLayer.Infrastructure.ValidationResultType.Warning))
                {
                    result = ValidationStatus.FailedOnlyWarningValidations;
                }
            });
            return result;
        }

        /// <summary>
        /// Same precedence as the subnode check, applied to the validation result for the
        /// codelist's own products.
        /// </summary>
        public async Task<ValidationStatus> GetValidationStatusProductsOnlyAsync()
        {
            ValidationStatus result = ValidationStatus.IsValid;
            await CustomTaskScheduler.Schedule(() =>
            {
                var blProductsValidation = Codelist.BlMonitoringProductCodelist.GetCodelistProductsValidationResult();
                if (blProductsValidation.FailedValidations.Any(v =>
                    v.Type == Ixritec.BusinessLayer.Infrastructure.ValidationResultType.Error))
                {
                    result = ValidationStatus.OneOrMoreErrorValidationsFailed;
                }
                else if (blProductsValidation.FailedValidations.Any(v =>
                    v.Type == Ixritec.BusinessLayer.Infrastructure.ValidationResultType.Warning))
                {
                    result = ValidationStatus.FailedOnlyWarningValidations;
                }
            });
            return result;
        }

        /// <summary>
        /// Answers that are null are skipped, not counted as zero. For example, child answers 2.5,
        /// null and 1.0 give 3.5; a node with no products gives 0.
        /// </summary>
        private async Task<decimal> GetTotalSpaceSumForNodeAsync(EditableMonitoringProductCodelist codelist, LinearSpaceMonitoringQuestion question)
        {
            decimal productsResult = 0m;

            var products = await codelist.GetDirectChildProductsAsync();
            foreach (var product in products)
                {
                    var space = await product.GetAnswerAsync(question);
                    if (space != null)
                    {
                        productsResult += space.Value;
                    }
                }
            return productsResult;
        }

        /// <summary>
        /// Facings counterpart of the linear-space sum: null answers are skipped and an empty
        /// product list gives 0.
        /// </summary>
        private async Task<int> GetTotalSpaceSumForNodeAsync(EditableMonitoringProductCodelist codelist, FacingsMonitoringQuestion question)
        {
            int productsResult = 0;
            
            var products = await codelist.GetDirectChildProductsAsync();

            foreach (var product in products)
                {
                    var space = await product.GetAnswerAsync(question);
                    if (space != null)
                    {
                        productsResult += space.Value;
                    }
                }
            return productsResult;
        }
       
        /// <summary>
        /// Errors win over warnings. For example, (0, 3) gives FailedOnlyWarningValidations, (2, 0)
        /// gives OneOrMoreErrorValidationsFailed, and (0, 0) gives IsValid.
        /// </summary>
        private ValidationStatus GetAggregatedValidationStatus(int errorCount, int warningCount)
        {
            ValidationStatus result;
            if (errorCount > 0)
            {
                result = ValidationStatus.OneOrMoreErrorValidationsFailed;
            }
            else
            {
                result = warningCount > 0 ? ValidationStatus.FailedOnlyWarningValidations : ValidationStatus.IsValid;
            }

            return result;
        }

        /// <summary>
        /// Maps each ProductCodelistN to the matching CodelistN node type one to one; any other
        /// type throws, which stops construction.
        /// </summary>
        private MonitoringHierarchyNodeType GetMonitoringHierarchyNodeType(
            EditableMonitoringProductCodelist codelist)
        {
            MonitoringHierarchyNodeType nodeType;

            switch (codelist.BlMonitoringProductCodelist.Type)
            {
                case Ixritec.BusinessLayer.Codelists.CodelistItemId.ProductCodelist1:
                    nodeType = MonitoringHierarchyNodeType.Codelist1;
                    break;
                case Ixritec.BusinessLayer.Codelists.CodelistItemId.ProductCodelist2:
                    nodeType = MonitoringHierarchyNodeType.Codelist2;
                    break;
                case Ixritec.BusinessLayer.Codelists.CodelistItemId.ProductCodelist3:
                    nodeType = MonitoringHierarchyNodeType.Codelist3;
                    break;
                case Ixritec.BusinessLayer.Codelists.CodelistItemId.ProductCodelist4:
                    nodeType = MonitoringHierarchyNodeType.Codelist4;
                    break;
                case Ixritec.BusinessLayer.Codelists.CodelistItemId.ProductCodelist5:
                    nodeType = MonitoringHierarchyNodeType.Codelist5;
                    break;
                case Ixritec.BusinessLayer.Codelists.CodelistItemId.ProductCodelist6:
                    nodeType = MonitoringHierarchyNodeType.Codelist6;
                    break;
                case Ixritec.BusinessLayer.Codelists.CodelistItemId.ProductCodelist7:
                    nodeType = MonitoringHierarchyNodeType.Codelist7;
                    break;
                case Ixritec.BusinessLayer.Codelists.CodelistItemId.ProductCodelist8:
                    nodeType = MonitoringHierarchyNodeType.Codelist8;
                    break;
                case Ixritec.BusinessLayer.Codelists.CodelistItemId.ProductCodelist9:
                    nodeType = MonitoringHierarchyNodeType.Codelist9;
                    break;
                case Ixritec.BusinessLayer.Codelists.CodelistItemId.ProductCodelist10:
                    nodeType = MonitoringHierarchyNodeType.Codelist10;
                    break;
                case Ixritec.BusinessLayer.Codelists.CodelistItemId.ProductCodelist11:
                    nodeType = MonitoringHierarchyNodeType.Codelist11;
                    break;
                case Ixritec.BusinessLayer.Codelists.CodelistItemId.ProductCodelist12:
                    nodeType = MonitoringHierarchyNodeType.Codelist12;
                    break;
                default:
                    throw new System.IO.InvalidDataException(
                        "Unsupported codelist type for EditableCodelistHierarchyNode");
            }

            return nodeType;
        }
    }
}
