/*
 * Wraps one business-layer monitoring product category for a single distribution question and
 * exposes its answer, target and historical values as async calls. Each call runs the
 * business-layer work inside CustomTaskScheduler.Schedule, stores the value in a local from the
 * closure, and returns it once the scheduled work is awaited. Child wrappers are built with this
 * instance as their parent, so the wrappers form a tree that mirrors the category hierarchy. When
 * a hooked product reports a changed distribution trend, this category and then each ancestor in
 * turn raise trend, percentage and target-exception notifications. The summary count on the shared
 * answer is also refreshed.
 */
using System;
using System.Collections.Generic;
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
using BlCodelistItem = Ixritec.BusinessLayer.Codelists.CodelistItem;
using CodelistItem = Ixritec.ApplicationLayer.Codelists.CodelistItem;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.ApplicationLayer.Codelists;
using System.Diagnostics;
using DistributionMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.DistributionMonitoringQuestion;

namespace Ixritec.ApplicationLayer.Monitorings
{
    public class EditableDistributionMonitoringProductCategory : EditableMonitoringProductCategory
    {
        #region constructors

        /// <summary>
        /// The parent is kept so that change notifications can walk up the tree. A null parent ends
        /// that walk.
        /// </summary>
        internal EditableDistributionMonitoringProductCategory(BusinessLayer.Monitorings.EditableMonitoringProductCategory editableMonitoringProductCategory, DistributionMonitoringQuestion distributionMonitoringQuestion, EditableMonitoringAnswer editableMonitoringAnswer, EditableDistributionMonitoringProductCategory parent)
            : base(editableMonitoringProductCategory, editableMonitoringAnswer)
        {
            _editableMonitoringProductCategory = editableMonitoringProductCategory;
            _parent = parent;

            _distributionMonitoringQuestion = distributionMonitoringQuestion;
            _editableMonitoringAnswer = editableMonitoringAnswer;
        }

        #endregion

        #region public members

        /// <summary>
        /// The percentage answer for this category under the distribution question, or null when
        /// the business layer has none. The local is read only after the scheduled work has
        /// completed.
        /// </summary>
        public async Task<decimal?> GetPercentageAnswerAsync()
        {
            decimal? result = null;
            await CustomTaskScheduler.Schedule(() =>
                result = _editableMonitoringProductCategory.GetAnswer(_distributionMonitoringQuestion.BlDistributionMonitoringQuestion));
            return result;
        }

        public async Task<int> GetTargetExceptionCountOfSubtreeAsync()
        {
            int result = 0;
            await CustomTaskScheduler.Schedule(() =>
                result = _editableMonitoringProductCategory.GetTargetExceptionCountOfSubtree(_distributionMonitoringQuestion.BlDistributionMonitoringQuestion));
            return result;
        }

        /// <summary>
        /// Returns null when the category has no target for this question. A target flagged
        /// IsException is cast and wrapped as MonitoringDistributionTargetException, so callers can
        /// tell the two kinds apart.
        /// </summary>
        public async Task<MonitoringDistributionTarget> GetTargetAsync()
        {
            MonitoringDistributionTarget result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                DistributionMonitoringTarget target = _editableMonitoringProductCategory.GetTarget(_distributionMonitoringQuestion.BlDistributionMonitoringQuestion);
                if (target != null)
                    result = target.IsException ? new MonitoringDistributionTargetException((DistributionMonitoringTargetException)target) : new MonitoringDistributionTarget(target);
            });
            return result;
        }

        /// <summary>
        /// Finds the historical category whose ProductCategoryInternalId matches this one. The
        /// first match is used. If there is no match the result stays null and no target is read.
        /// </summary>
        public async Task<MonitoringDistributionTarget> GetHistoricalTargetAsync(HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            MonitoringDistributionTarget result = null;

            var distributionMonitoringProductCategory = (await historicalMonitoringAnswer.GetAllProductCategoriesAsync(_distributionMonitoringQuestion))
                .FirstOrDefault(x => x.BlHistoricalMonitoringProductCategory.ProductCategoryInternalId == _editableMonitoringProductCategory.ProductCategoryInternalId);

            if (distributionMonitoringProductCategory != null)
            {
                result = await distributionMonitoringProductCategory.GetTargetAsync();
            }
            return result;
        }

        /// <summary>
        /// LoadItems runs on the shared AvailableUserActions collection on every call. Each loaded
        /// business item is then wrapped in an application-layer CodelistItem.
        /// </summary>
        public async Task<CollectionPresenter<CodelistItem>> GetUserActionPossibleValuesAsync()
        {
            List<CodelistItem> userActions = new List<CodelistItem>();
            await CustomTaskScheduler.Schedule(() =>
            {
                CodelistItemCollection collection = DistributionMonitoringTargetException.AvailableUserActions;
                collection.LoadItems();
                foreach (var item in collection)
                {
                    userActions.Add(new CodelistItem(item));
                }
            });
            return new CollectionPresenter<CodelistItem>(userActions);
        }

        /// <summary>
        /// targetException is dereferenced without a check, so it must not be null. A null
        /// userAction is passed through as a null business-layer item.
        /// </summary>
        public async Task SetUserActionAsync(MonitoringDistributionTargetException targetException, CodelistItem userAction)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                BlCodelistItem blCodelistItem = userAction == null ? null : userAction.BlCodelistItem;
                _editableMonitoringProductCategory.SetUserAction(targetException.BlDistributionMonitoringTargetException, blCodelistItem);
            });
        }

        public async Task<decimal?> GetHistoricalAnswerAsync(HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            decimal? result = null;

            var distributionMonitoringProductCategory = (await historicalMonitoringAnswer.GetAllProductCategoriesAsync(_distributionMonitoringQuestion))
                .FirstOrDefault(x => x.BlHistoricalMonitoringProductCategory.ProductCategoryInternalId == _editableMonitoringProductCategory.ProductCategoryInternalId);

            if (distributionMonitoringProductCategory != null)
            {
                result = await distributionMonitoringProductCategory.GetPercentageAnswerAsync();
            }
            return result;
        }

        /// <summary>
        /// A missing value counts as zero on either side. For example, current 40.5 with no history
        /// gives 40.5, and no current answer with historical 30 gives -30.
        /// </summary>
        public async Task<decimal> GetAnswerTrendAsync(HistoricalMonitoringAnswer historicalMonitoringAnswer)
        {
            decimal? answer = await GetPercentageAnswerAsync();
            decimal? historicalAnswer = await GetHistoricalAnswerAsync(historicalMonitoringAnswer);
            return (answer.HasValue ? answer.Value : 0m) - (historicalAnswer.HasValue ? historicalAnswer.Value : 0m);
        }

        /// <summary>
        /// The child collection is read inside the scheduler. The repository then builds the child
        /// wrappers, and the factory gives each one the same question and this instance as its
        /// parent.
        /// </summary>
        public async Task<CollectionPresenter<EditableDistributionMonitoringProductCategory>> GetChildrenAsync()
        {
            EditableMonitoringProductCategoryCollection monitoringProductCategoryChildrenCollection = null;
            await CustomTaskScheduler.Schedule(() =>
                monitoringProductCategoryChildrenCollection = _editableMonitoringProductCategory.MonitoringProductCategoryChildren);

            return await MonitoringProductCategoryRepository.GetEditableProductCategoriesForQuestionAsync(_editableMonitoringAnswer,
                monitoringProductCategoryChildrenCollection,
                (category, answer) => new EditableDistributionMonitoringProductCategory(category, _distributionMonitoringQuestion, answer, this));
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

        /// <summary>
        /// Hides the base member with new. It notifies only when a target exists and its
        /// IsException differs from the last recorded flag. The flag starts as null, and
        /// bool.Equals against a null object is false, so the first non-null target always
        /// notifies. A null target resets the flag, so the next non-null target notifies again.
        /// </summary>
        protected new async Task ChangeTargetException()
        {
            MonitoringDistributionTarget currentTarget = await GetTargetAsync();

            if (currentTarget != null)
            {
                //only if both are the same do nothing
                if (!currentTarget.IsException.Equals(_lastTargetIsException))
                {
                    // Listeners are told about the new target first, and after that the
                    // answer-wide count event is raised.
                    OnTargetExceptionChanged(currentTarget);

                    //raise summary event
                    _editableMonitoringAnswer.RaiseDistributionTargetExceptionCountChangedEvent();
                }
            }

            _lastTargetIsException = currentTarget == null ? null : new Nullable<bool>(currentTarget.IsException);
        }

        protected virtual void OnDistributionAnswerTrendChanged()
        {
            Debug.WriteLine("HandleOnPercentageAnswerChanged - OnDistributionAnswerTrendChanged");
            if (DistributionAnswerTrendChanged != null)
            {
#pragma warning disable CS0618 // Type or member is obsolete
                DistributionAnswerTrendChanged(this, EventArgs.Empty);
#pragma warning restore CS0618 // Type or member is obsolete
            }
        }

        protected virtual void OnTargetExceptionChanged(MonitoringDistributionTarget monitoringDistributionTarget)
        {
            if (TargetExceptionChanged != null)
            {
#pragma warning disable CS0618 // Type or member is obsolete
                TargetExceptionChanged(this, monitoringDistributionTarget);
#pragma warning restore CS0618 // Type or member is obsolete
            }
        }

        protected virtual void OnPercentageAnswerChanged()
        {
            Debug.WriteLine("HandleOnPercentageAnswerChanged - OnPercentageAnswerChanged");
            if (PercentageAnswerChanged != null)
            {
#pragma warning disable CS0618 // Type or member is obsolete
                PercentageAnswerChanged(this, EventArgs.Empty);
#pragma warning restore CS0618 // Type or member is obsolete
            }
        }

        #endregion

        #region internal memebers

        /// <summary>
        /// Null at the root of the tree, which stops the upward loop in the trend handler.
        /// </summary>
        internal EditableDistributionMonitoringProductCategory Parent
        {
            get
            {
                return this._parent;
            }
        }

        #endregion

        #region overriden members

        /// <summary>
        /// Unhooking works because a new EventHandler for the same method and target compares equal
        /// to the one that was added.
        /// </summary>
        protected override void HookProduct(EditableMonitoringProduct product)
        {
            product.DistributionAnswerTrendChanged += new EventHandler(HandleOnDistributionAnswerTrendChanged);
        }

        protected override void UnHookProduct(EditableMonitoringProduct product)
        {
            product.DistributionAnswerTrendChanged -= new EventHandler(HandleOnDistributionAnswerTrendChanged);
        }

        #endregion

        #region events

        public event EventHandler DistributionAnswerTrendChanged;
        public event EventHandler<MonitoringDistributionTarget> TargetExceptionChanged;
        public event EventHandler PercentageAnswerChanged;

        #endregion

        #region private members

        private readonly BusinessLayer.Monitorings.EditableMonitoringProductCategory _editableMonitoringProductCategory;
        private readonly DistributionMonitoringQuestion _distributionMonitoringQuestion;
        /// <summary>
        /// Null means no target was seen on the last check. Otherwise it holds that target's
        /// IsException flag.
        /// </summary>
        private bool? _lastTargetIsException;
        private readonly EditableMonitoringAnswer _editableMonitoringAnswer;
        private readonly EditableDistributionMonitoringProductCategory _parent;

        /// <summary>
        /// Runs the three notifications on this category and then on each ancestor up to the root,
        /// awaiting each ChangeTargetException before moving on. A change on a product under a
        /// grandchild therefore notifies the grandchild, then its parent, then the root.
        /// </summary>
        private async void HandleOnDistributionAnswerTrendChanged(object sender, EventArgs e)
        {
            OnDistributionAnswerTrendChanged();
            OnPercentageAnswerChanged();
            await ChangeTargetException();

            EditableDistributionMonitoringProductCategory category = Parent;
            while (category != null)
            {
                category.OnDistributionAnswerTrendChanged();
                category.OnPercentageAnswerChanged();
                await category.ChangeTargetException();
                category = category.Parent;
            }
        }

        #endregion
    }
}
