/*
 * Exposes one product category of an editable monitoring answer for a share-of-shelf category
 * question, as an awaitable view over the business-layer category. Most getters run a
 * business-layer call inside a delegate passed to CustomTaskScheduler.Schedule and store the value
 * in a captured local. That local is returned after the await, and it keeps its default (null or
 * 0) unless the delegate assigns it. Historical values are found by matching this category's
 * ProductCategoryInternalId among the categories of a given historical answer. Trends subtract
 * those historical values from the current ones, and children are built through
 * MonitoringProductCategoryRepository with this instance's question.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Monitorings.CategoryQuestions;

namespace Ixritec.ApplicationLayer.Monitorings
{
    public class EditableShareOfShelfMonitoringProductCategory : EditableMonitoringProductCategory
    {
        /// <summary>
        /// Business-layer category that every read and write in this class goes through; the base
        /// constructor receives the same object.
        /// </summary>
        readonly BusinessLayer.Monitorings.EditableMonitoringProductCategory _editableMonitoringProductCategory;
        /// <summary>
        /// Question whose business-layer counterpart is passed to each answer, target and
        /// exception-count call, and which is reused for every child built in GetChildrenAsync.
        /// </summary>
        readonly ShareOfShelfMonitoringCategoryQuestion _shareOfShelfMonitoringCategoryQuestion;
        /// <summary>
        /// Answer this category belongs to, kept so GetChildrenAsync can hand it to the repository.
        /// </summary>
        readonly EditableMonitoringAnswer _editableMonitoringAnswer;

        internal EditableShareOfShelfMonitoringProductCategory(BusinessLayer.Monitorings.EditableMonitoringProductCategory editableMonitoringProductCategory, ShareOfShelfMonitoringCategoryQuestion shareOfShelfMonitoringCategoryQuestion, EditableMonitoringAnswer editableMonitoringAnswer) : base(editableMonitoringProductCategory, editableMonitoringAnswer)
        {
            _editableMonitoringProductCategory = editableMonitoringProductCategory;
            _shareOfShelfMonitoringCategoryQuestion = shareOfShelfMonitoringCategoryQuestion;
            _editableMonitoringAnswer = editableMonitoringAnswer;
        }

        /// <summary>
        /// Current share-of-shelf answer for this question; the result stays null if the
        /// business-layer value is null.
        /// </summary>
        public async Task<decimal?> GetAnswerAsync()
        {
            decimal? result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(delegate { result = _editableMonitoringProductCategory.GetAnswer(_shareOfShelfMonitoringCategoryQuestion.BlShareOfShelfMonitoringCategoryQuestion); });

            return result;
        }

        public async Task<int> GetTargetExceptionCountOfSubtreeAsync()
        {
            var result = 0;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(delegate { result = _editableMonitoringProductCategory.GetTargetExceptionCountOfSubtree(_shareOfShelfMonitoringCategoryQuestion.BlShareOfShelfMonitoringCategoryQuestion); });

            return result;
        }

        /// <summary>
        /// Wraps the business-layer target in an application type. When IsException is set, the
        /// object is cast to ShareOfShelfMonitoringTargetException and wrapped as
        /// MonitoringShareOfShelfTargetException. Otherwise it becomes a plain
        /// MonitoringShareOfShelfTarget, and a null target gives null.
        /// </summary>
        public async Task<MonitoringShareOfShelfTarget> GetTargetAsync()
        {
            MonitoringShareOfShelfTarget result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(delegate
            {
                var blMonitoringShareOfShelfTarget = _editableMonitoringProductCategory.GetTarget(_shareOfShelfMonitoringCategoryQuestion.BlShareOfShelfMonitoringCategoryQuestion);
                if (blMonitoringShareOfShelfTarget != null)
                {
                    result = blMonitoringShareOfShelfTarget.IsException ? new MonitoringShareOfShelfTargetException((BusinessLayer.Monitorings.ShareOfShelfMonitoringTargetException)blMonitoringShareOfShelfTarget) : new MonitoringShareOfShelfTarget(blMonitoringShareOfShelfTarget);
                }
            });

            return result;
        }

        /// <summary>
        /// Looks up this category in the given historical answer by ProductCategoryInternalId and
        /// returns the first match's target. The result is null when the historical answer has no
        /// category with that id.
        /// </summary>
        public async Task<MonitoringShareOfShelfTarget> GetHistoricalTargetAsync(HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            MonitoringShareOfShelfTarget result = null;
            var historicalProduct = (await historicalMonitoringAnswer.GetAllProductCategoriesAsync(_shareOfShelfMonitoringCategoryQuestion)).FirstOrDefault(x => x.BlHistoricalMonitoringProductCategory.ProductCategoryInternalId == _editableMonitoringProductCategory.ProductCategoryInternalId);
            if (historicalProduct != null)
            {
                result = await historicalProduct.GetTargetAsync();
            }

            return result;
        }

        /// <summary>
        /// Builds the user actions offered for share-of-shelf target exceptions. LoadItems runs on
        /// the static AvailableUserActions list before it is read, and the mapped items are added
        /// inside the scheduled delegate. The presenter is created only after the await, so it
        /// receives the filled list.
        /// </summary>
        public async Task<CollectionPresenter<Codelists.CodelistItem>> GetUserActionPossibleValuesAsync()
        {
            var userActions = new List<Codelists.CodelistItem>();
            await Core.AyncSupport.CustomTaskScheduler.Schedule(delegate
            {
                // Inicializace
                var blPossibleUserActions = BusinessLayer.Monitorings.ShareOfShelfMonitoringTargetException.AvailableUserActions;
                blPossibleUserActions.LoadItems();
                // Mapování na ApplikačníLayer
                foreach (var blCodelistItem in blPossibleUserActions)
                {
                    userActions.Add(new Codelists.CodelistItem(blCodelistItem));
                }
            });

            return new CollectionPresenter<Codelists.CodelistItem>(userActions);
        }

        /// <summary>
        /// Records the chosen user action on a target exception. A null userAction is passed on as
        /// a null business-layer item, but targetException must not be null, since its
        /// business-layer object is read inside the delegate.
        /// </summary>
        public async Task SetUserActionAsync(MonitoringShareOfShelfTargetException targetException, Codelists.CodelistItem userAction)
        {
            await Core.AyncSupport.CustomTaskScheduler.Schedule(delegate
            {
                var userActionBl = userAction != null ? userAction.BlCodelistItem : null;
                _editableMonitoringProductCategory.SetUserAction(targetException.BlShareOfShelfMonitoringTargetException, userActionBl);
            });
        }

        public async Task<int> GetProductCountOfSubtreeAsync()
        {
            var result = 0;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(delegate { result = _editableMonitoringProductCategory.GetProductCountOfSubtree(); });

            return result;
        }

        /// <summary>
        /// Same lookup by ProductCategoryInternalId as GetHistoricalTargetAsync, returning the
        /// matched category's answer, or null when no category matches.
        /// </summary>
        public async Task<decimal?> GetHistoricalAnswerAsync(HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            decimal? result = null;
            var historicalProductCategory = (await historicalMonitoringAnswer.GetAllProductCategoriesAsync(_shareOfShelfMonitoringCategoryQuestion)).FirstOrDefault(x => x.BlHistoricalMonitoringProductCategory.ProductCategoryInternalId == _editableMonitoringProductCategory.ProductCategoryInternalId);
            if (historicalProductCategory != null)
            {
                result = await historicalProductCategory.GetAnswerAsync();
            }

            return result;
        }

        /// <summary>
        /// Current answer minus historical answer, with a missing value counted as zero. Current
        /// 42.5 and historical 30 give 12.5, and current null with historical 30 gives -30, so a
        /// zero result can also mean both are missing.
        /// </summary>
        public async Task<decimal> GetAnswerTrendAsync(HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            var currentAnswer = await GetAnswerAsync();
            var currentHistoricalResult = await GetHistoricalAnswerAsync(historicalMonitoringAnswer);
            return (currentAnswer ?? 0) - (currentHistoricalResult ?? 0);
        }

        /// <summary>
        /// Reads the business-layer child collection on the scheduler, then lets the repository
        /// wrap each child. The factory lambda passes this instance's question, so the whole
        /// subtree answers the same question, and it uses the answer the repository supplies.
        /// </summary>
        public async Task<CollectionPresenter<EditableShareOfShelfMonitoringProductCategory>> GetChildrenAsync()
        {
            BusinessLayer.Monitorings.EditableMonitoringProductCategoryCollection monitoringProductCategoryChildrenCollection = null;
            await Core.AyncSupport.CustomTaskScheduler.Schedule(delegate { monitoringProductCategoryChildrenCollection = _editableMonitoringProductCategory.MonitoringProductCategoryChildren; });

            return await MonitoringProductCategoryRepository.GetEditableProductCategoriesForCategoryQuestionAsync<EditableShareOfShelfMonitoringProductCategory, ShareOfShelfMonitoringCategoryQuestion>(_editableMonitoringAnswer, monitoringProductCategoryChildrenCollection, (category, answer) => new EditableShareOfShelfMonitoringProductCategory(category, _shareOfShelfMonitoringCategoryQuestion, answer), _shareOfShelfMonitoringCategoryQuestion);
        }

        /// <summary>
        /// Both overrides do nothing, so hooking or unhooking a product leaves this category
        /// unchanged.
        /// </summary>
        protected override void HookProduct(EditableMonitoringProduct product)
        {
        }

        protected override void UnHookProduct(EditableMonitoringProduct product)
        {
        }
    }
}
