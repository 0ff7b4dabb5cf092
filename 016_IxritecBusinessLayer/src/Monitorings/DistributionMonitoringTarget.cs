/*
 * Describes a distribution target: a description, a target value, a current value that may be
 * null, and the question it belongs to, all fixed at construction. The subclass marks a target as
 * an exception and looks up the user's chosen action for it through the repository of its product
 * category. That lookup works only when the category is an editable or a historical monitoring
 * category. The list of possible actions is a shared code list built once.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings
{
    /// <summary>
    /// Цель достижения по дестрибуции
    /// </summary>
    public class DistributionMonitoringTarget
    {
        internal DistributionMonitoringTarget(DistributionMonitoringQuestion distributionMonitoringQuestion, string targetDescription, decimal targetValue, decimal? currentValue)
        {
            DistributionMonitoringQuestion = distributionMonitoringQuestion;
            TargetDescription = targetDescription;
            TargetValue = targetValue;
            CurrentValue = currentValue;
        }

        public string TargetDescription { get; private set; }

        public decimal TargetValue { get; private set; }

        /// <summary>
        /// Fixed for every target, whatever the constructor arguments.
        /// </summary>
        public MonitoringTargetOperator TargetOperator => MonitoringTargetOperator.MoreOrEqual;

        public decimal? CurrentValue { get; private set; }

        /// <summary>
        /// Значение с исключением
        /// </summary>
        public virtual bool IsException => false;

        /// <summary>
        /// Связанный вопрос
        /// </summary>
        internal DistributionMonitoringQuestion DistributionMonitoringQuestion { get; private set; }
    }

    /// <summary>
    /// Значение с исключением
    /// </summary>
    public class DistributionMonitoringTargetException : DistributionMonitoringTarget
    {
        /// <summary>
        /// Held as the base type; GetUserAction decides at runtime which concrete category type it
        /// is.
        /// </summary>
        private readonly ProductCategory _productCategory;
        private readonly DistributionMonitoringQuestion _distributionMonitoringQuestion;

        internal DistributionMonitoringTargetException(ProductCategory productCategory, DistributionMonitoringQuestion distributionMonitoringQuestion, string targetDescription, decimal targetValue, decimal? currentValue)
            : base(distributionMonitoringQuestion, targetDescription, targetValue, currentValue)
        {
            _productCategory = productCategory;
            _distributionMonitoringQuestion = distributionMonitoringQuestion;
        }

        /// <summary>
        /// Значение с исключением
        /// </summary>
        public override bool IsException => true;

        /// <summary>
        /// Действие пользователя при наличии исключения
        /// </summary>
        public BusinessLayer.Codelists.CodelistItem GetUserAction()
        {
            BusinessLayer.Codelists.CodelistItem result = null;

            // Each supported category type supplies its own repository, answer storage proxy and
            // internal id, and the lookup is also keyed by this question.
            var editableMonitoringProductCategory = _productCategory as EditableMonitoringProductCategory;
            if (editableMonitoringProductCategory != null)
            {
                result = editableMonitoringProductCategory.MonitoringProductCategoryRepository.GetUserAction(editableMonitoringProductCategory.MonitoringAnswerStorageProxy, editableMonitoringProductCategory.ProductCategoryInternalId, _distributionMonitoringQuestion);
            }

            var historicalMonitoringProductCategory = _productCategory as HistoricalMonitoringProductCategory;
            if (historicalMonitoringProductCategory != null)
            {
                result = historicalMonitoringProductCategory.MonitoringProductCategoryRepository.GetUserAction(historicalMonitoringProductCategory.MonitoringAnswerStorageProxy,
                                                                                                               historicalMonitoringProductCategory.ProductCategoryInternalId,
                                                                                                               _distributionMonitoringQuestion);
            }

            // Null when the category is neither an editable nor a historical monitoring category,
            // or when the repository returns no action.
            return result;
        }

        /// <summary>
        /// Возможные действия пользователя при наличии исключения
        /// </summary>
        public static Codelists.CodelistItemCollection AvailableUserActions => _availableUserActions.Value;

        /// <summary>
        /// Uses Lazy's default thread-safety mode, so the code list is built once, on the first
        /// read of AvailableUserActions, and shared by all instances.
        /// </summary>
        private static readonly Lazy<Codelists.CodelistItemCollection> _availableUserActions =
                new Lazy<Codelists.CodelistItemCollection>(() => new Codelists.CodelistItemCollection(Codelists.CodelistItemId.MonitoringDistributionQuestionUserAction));
    }
}
