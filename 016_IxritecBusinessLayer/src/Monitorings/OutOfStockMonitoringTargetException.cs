/*
 * Marks an out-of-stock target as an exception and finds the user action recorded for its product
 * category. The list of available actions is a static codelist, loaded once on first access and
 * shared by all instances. GetUserAction type-tests the category and asks that category's
 * repository, passing its answer storage proxy, its id and the question.
 */
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Products;
using System;

namespace Ixritec.BusinessLayer.Monitorings
{
    public class OutOfStockMonitoringTargetException : OutOfStockMonitoringTarget
    {
        private static readonly Lazy<CodelistItemCollection> _availableUserActions =
            new Lazy<CodelistItemCollection>(
                () => new CodelistItemCollection(CodelistItemId.MonitoringOutOfStockQuestionUserAction));

        /// <summary>
        /// Stored so GetUserAction can tell whether the category is editable or historical.
        /// </summary>
        private readonly ProductCategory _productCategory;

        /// <summary>
        /// Kept as a private copy of the constructor argument so GetUserAction can pass it to the
        /// repository.
        /// </summary>
        private readonly OutOfStockMonitoringQuestion _outOfStockMonitoringQuestion;

        internal OutOfStockMonitoringTargetException(ProductCategory productCategory, OutOfStockMonitoringQuestion outOfStockMonitoringQuestion,
            string targetDescription, decimal targetValue, decimal? currentValue)
            : base(outOfStockMonitoringQuestion, targetDescription, targetValue, currentValue)
        {
            _productCategory = productCategory;
            _outOfStockMonitoringQuestion = outOfStockMonitoringQuestion;
        }

        public override bool IsException
        {
            get { return true; }
        }

        public CodelistItem GetUserAction()
        {
            CodelistItem result = null;
            var editableProductCategory = _productCategory as EditableMonitoringProductCategory;
            // For any category that is neither editable nor historical, neither branch runs and
            // the method returns null.
            if (editableProductCategory != null)
                result =
                    editableProductCategory.MonitoringProductCategoryRepository.GetUserAction(
                        editableProductCategory.MonitoringAnswerStorageProxy,
                        editableProductCategory.ProductCategoryInternalId, _outOfStockMonitoringQuestion);
            // This check runs after the editable one, so its result replaces the earlier one if
            // both casts succeed.
            var historicalProductCategory = _productCategory as HistoricalMonitoringProductCategory;
            if (historicalProductCategory != null)
                result =
                    historicalProductCategory.MonitoringProductCategoryRepository.GetUserAction(
                        historicalProductCategory.MonitoringAnswerStorageProxy,
                        historicalProductCategory.ProductCategoryInternalId, _outOfStockMonitoringQuestion);
            return result;
        }

        public static CodelistItemCollection AvailableUserActions
        {
            get { return _availableUserActions.Value; }
        }
    }
}
