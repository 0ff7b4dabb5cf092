/*
 * Marks a share-of-shelf target as an exception and finds the user action recorded for its product
 * category. The list of available actions is a static codelist, loaded once on first access and
 * shared by all instances. GetUserAction type-tests the category and asks that category's
 * repository, passing its answer storage proxy, its id and the question.
 */
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Products;
using System;

namespace Ixritec.BusinessLayer.Monitorings
{
    public class ShareOfShelfMonitoringTargetException : ShareOfShelfMonitoringTarget
    {
        private static readonly Lazy<CodelistItemCollection> _availableUserActions =
            new Lazy<CodelistItemCollection>(
                () => new CodelistItemCollection(CodelistItemId.MonitoringShareOfShelfCategoryQuestionUserAction));

        /// <summary>
        /// Stored so GetUserAction can tell whether the category is editable or historical.
        /// </summary>
        private readonly ProductCategory _productCategory;

        /// <summary>
        /// Kept as a private copy of the constructor argument so GetUserAction can pass it to the
        /// repository.
        /// </summary>
        private readonly ShareOfShelfMonitoringCategoryQuestion _shareOfShelfMonitoringCategoryQuestion;

        internal ShareOfShelfMonitoringTargetException(ProductCategory productCategory, ShareOfShelfMonitoringCategoryQuestion shareOfShelfMonitoringCategoryQuestion,
            string targetDescription, decimal targetValue, decimal? currentValue)
            : base(shareOfShelfMonitoringCategoryQuestion, targetDescription, targetValue, currentValue)
        {
            _productCategory = productCategory;
            _shareOfShelfMonitoringCategoryQuestion = shareOfShelfMonitoringCategoryQuestion;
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
                        editableProductCategory.ProductCategoryInternalId, _shareOfShelfMonitoringCategoryQuestion);
            // This check runs after the editable one, so its result replaces the earlier one if
            // both casts succeed.
            var historicalProductCategory = _productCategory as HistoricalMonitoringProductCategory;
            if (historicalProductCategory != null)
                result =
                    historicalProductCategory.MonitoringProductCategoryRepository.GetUserAction(
                        historicalProductCategory.MonitoringAnswerStorageProxy,
                        historicalProductCategory.ProductCategoryInternalId, _shareOfShelfMonitoringCategoryQuestion);
            return result;
        }

        /// <summary>
        /// Shared by all instances. The first read loads the codelist, and later reads return the
        /// same collection.
        /// </summary>
        public static CodelistItemCollection AvailableUserActions
        {
            get { return _availableUserActions.Value; }
        }
    }
}
