/*
 * Wraps one business-layer monitoring product category for a facings question and exposes integer
 * answer sums, historical sums, trends, children and products as async calls. Each value is
 * computed inside CustomTaskScheduler.Schedule and returned after that work is awaited. Child
 * wrappers receive this instance as their parent, which forms a tree. A facings trend change
 * reported by a hooked product raises FacingsAnswerTrendChanged on this category and then
 * synchronously on each ancestor.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.ApplicationLayer.Monitorings.Data;
using Ixritec.ApplicationLayer.Monitorings.Questions;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.Products;
using System.Diagnostics;
using FacingsMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.FacingsMonitoringQuestion;

namespace Ixritec.ApplicationLayer.Monitorings
{
    public class EditableFacingsMonitoringProductCategory : EditableMonitoringProductCategory
    {
        #region constructors

        /// <summary>
        /// The parent is stored only for walking notifications upward, and a null parent marks the
        /// root.
        /// </summary>
        internal EditableFacingsMonitoringProductCategory(BusinessLayer.Monitorings.EditableMonitoringProductCategory editableMonitoringProductCategory, FacingsMonitoringQuestion facingsMonitoringQuestion, EditableMonitoringAnswer editableMonitoringAnswer, EditableFacingsMonitoringProductCategory parent)
            : base(editableMonitoringProductCategory, editableMonitoringAnswer)
        {
            _editableMonitoringProductCategory = editableMonitoringProductCategory;
            _parent = parent;

            _facingsMonitoringQuestion = facingsMonitoringQuestion;
            _editableMonitoringAnswer = editableMonitoringAnswer;
        }
        #endregion

        #region public members

        /// <summary>
        /// Asks the business layer for the summed answer, passing the
        /// AnswerBeforeAnswerFromDigitalMerchandising preference. The result is null when the
        /// business layer returns none.
        /// </summary>
        public async Task<int?> GetAnswerSumAsync()
        {
            int? result = null;
            await CustomTaskScheduler.Schedule(() =>
                result = _editableMonitoringProductCategory.GetAnswerSum(_facingsMonitoringQuestion.BlFacingsMonitoringQuestion, PreferedMonitoringAnswerType.AnswerBeforeAnswerFromDigitalMerchandising));
            return result;
        }

        /// <summary>
        /// Uses the first historical category whose ProductCategoryInternalId matches this one and
        /// reads its answer sum. If nothing matches, the result is null.
        /// </summary>
        public async Task<int?> GetHistoricalAnswerAsync(HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            int? result = null;

            var facingsMonitoringProductCategory = (await historicalMonitoringAnswer.GetAllProductCategoriesAsync(_facingsMonitoringQuestion))
                .FirstOrDefault(x => x.BlHistoricalMonitoringProductCategory.ProductCategoryInternalId == _editableMonitoringProductCategory.ProductCategoryInternalId);

            if (facingsMonitoringProductCategory != null)
            {
                result = await facingsMonitoringProductCategory.GetAnswerSumAsync();
            }
            return result;
        }

        public async Task<int> GetTargetExceptionCountOfSubtreeAsync()
        {
            int result = 0;
            await CustomTaskScheduler.Schedule(() =>
                result = _editableMonitoringProductCategory.GetTargetExceptionCountOfSubtree(_facingsMonitoringQuestion.BlFacingsMonitoringQuestion));
            return result;
        }

        /// <summary>
        /// A missing value counts as zero. For example, 12 now against 9 before gives 3, and no
        /// current sum against 5 before gives -5.
        /// </summary>
        public async Task<int> GetAnswerTrendAsync(HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            int? answer = await GetAnswerSumAsync();
            int? historicalAnswer = await GetHistoricalAnswerAsync(historicalMonitoringAnswer);
            return (answer.HasValue ? answer.Value : 0) - (historicalAnswer.HasValue ? historicalAnswer.Value : 0);
        }

        /// <summary>
        /// The children are read inside the scheduler. Each child wrapper is created with the same
        /// question and this instance as its parent.
        /// </summary>
        public async Task<CollectionPresenter<EditableFacingsMonitoringProductCategory>> GetChildrenAsync()
        {
            EditableMonitoringProductCategoryCollection monitoringProductCategoryChildrenCollection = null;
            await CustomTaskScheduler.Schedule(() =>
                monitoringProductCategoryChildrenCollection = _editableMonitoringProductCategory.MonitoringProductCategoryChildren);
            return await MonitoringProductCategoryRepository.GetEditableProductCategoriesForQuestionAsync(_editableMonitoringAnswer,
                monitoringProductCategoryChildrenCollection,
                (category, answer) => new EditableFacingsMonitoringProductCategory(category, _facingsMonitoringQuestion, answer, this));
        }

        public async Task<int> GetProductCountOfSubtreeAsync()
        {
            int result = 0;
            await CustomTaskScheduler.Schedule(() =>
                result = _editableMonitoringProductCategory.GetProductCountOfSubtree());
            return result;
        }

        public async Task<CollectionPresenter<EditableMonitoringProduct>> GetProductsAsync()
        {
            return await GetEditableMonitoringProductsAsync();
        }

        #endregion

        #region protected members

        protected virtual void OnFacingsAnswerTrendChanged()
        {
            Debug.WriteLine("HandleOnFacingsAnswerTrendChanged - OnFacingsAnswerTrendChanged");
            if (FacingsAnswerTrendChanged != null)
            {
#pragma warning disable CS0618 // Type or member is obsolete
                FacingsAnswerTrendChanged(this, EventArgs.Empty);
#pragma warning restore CS0618 // Type or member is obsolete
            }
        }

        #endregion

        #region internal memebers

        /// <summary>
        /// Null at the root, which ends the upward loop in the handler.
        /// </summary>
        internal EditableFacingsMonitoringProductCategory Parent
        {
            get
            {
                return this._parent;
            }
        }

        #endregion

        #region overriden members

        /// <summary>
        /// Removal in UnHookProduct matches because a delegate for the same method and target
        /// compares equal.
        /// </summary>
        protected override void HookProduct(EditableMonitoringProduct product)
        {
            product.FacingsAnswerTrendChanged += new EventHandler(HandleOnFacingsAnswerTrendChanged);
        }

        protected override void UnHookProduct(EditableMonitoringProduct product)
        {
            product.FacingsAnswerTrendChanged -= new EventHandler(HandleOnFacingsAnswerTrendChanged);
        }

        #endregion

        #region events

        public event EventHandler FacingsAnswerTrendChanged;

        #endregion

        #region private members

        private readonly BusinessLayer.Monitorings.EditableMonitoringProductCategory _editableMonitoringProductCategory;
        private readonly FacingsMonitoringQuestion _facingsMonitoringQuestion;
        private readonly EditableMonitoringAnswer _editableMonitoringAnswer;
        private readonly EditableFacingsMonitoringProductCategory _parent;

        /// <summary>
        /// Unlike the distribution handler, this one is synchronous and raises a single event. It
        /// notifies this category first and then every ancestor in order up to the root.
        /// </summary>
        private void HandleOnFacingsAnswerTrendChanged(object sender, EventArgs e)
        {
            OnFacingsAnswerTrendChanged();

            EditableFacingsMonitoringProductCategory category = Parent;
            while (category != null)
            {
                category.OnFacingsAnswerTrendChanged();
                category = category.Parent;
            }
        }

        #endregion

    }
}
