namespace Ixritec.ApplicationLayer.Monitorings
{
	using System;
	using System.Linq;
	using System.Threading.Tasks;
	using Ixritec.ApplicationLayer.Codelists;
	using Ixritec.ApplicationLayer.Core.AyncSupport;
	using Ixritec.ApplicationLayer.Core.Presenters;
	using Ixritec.ApplicationLayer.Monitorings.Questions;
	using Ixritec.BusinessLayer.Monitorings;
	using OutOfStockMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.OutOfStockMonitoringQuestion;

	/// <summary>
	/// An editable monitoring product category for the Out of Stock report.
	/// </summary>
	public class EditableOutOfStockMonitoringProductCategory : EditableMonitoringProductCategory
	{
		#region Private fields

		private readonly BusinessLayer.Monitorings.EditableMonitoringProductCategory _editableMonitoringProductCategory;
		private readonly OutOfStockMonitoringQuestion _ofStockMonitoringQuestion;
		private readonly EditableMonitoringAnswer _editableMonitoringAnswer;
		private readonly EditableOutOfStockMonitoringProductCategory _parent;
		/// <summary>
		/// Null means no target was seen at the last check; used to raise exception events only
		/// when IsException flips.
		/// </summary>
		private bool? _lastTargetIsException;

		#endregion

		#region Constructor

		internal EditableOutOfStockMonitoringProductCategory(
			BusinessLayer.Monitorings.EditableMonitoringProductCategory editableMonitoringProductCategory, 
			OutOfStockMonitoringQuestion ofStockMonitoringQuestion,
			EditableMonitoringAnswer editableMonitoringAnswer,
			EditableOutOfStockMonitoringProductCategory parent)
			: base(editableMonitoringProductCategory, editableMonitoringAnswer)
		{
			_editableMonitoringProductCategory = editableMonitoringProductCategory;
			_parent = parent;
			_ofStockMonitoringQuestion = ofStockMonitoringQuestion;
			_editableMonitoringAnswer = editableMonitoringAnswer;
		}

		#endregion		
		
		#region Public events
		
		/// <summary>
		/// An event which is raised when the answer of this product category was changed.
		/// </summary>
		public event EventHandler OutOfStockAnswerTrendChanged;		

		/// <summary>
		/// An event which is raised when the number of target exceptions changed.
		/// </summary>
		public event EventHandler<MonitoringOutOfStockTarget> TargetExceptionChanged;

		/// <summary>
		/// An event which is raised when the percentage answer of this product category changed.
		/// </summary>
		public event EventHandler PercentageAnswerChanged;

		#endregion

		#region Public methods

		/// <summary>
		/// Gets the answer of this product category (percentage value).
		/// </summary>
		/// <returns>An asynchronous task encapsulating the resulting value of this product category.</returns>
		public async Task<decimal?> GetPercentageAnswerAsync()
		{
			decimal? result = null;

			// Business-layer reads go through CustomTaskScheduler; the result is captured by the
			// closure and read after the await.
			await CustomTaskScheduler.Schedule(() =>
				{
					result = this._editableMonitoringProductCategory.GetAnswer(_ofStockMonitoringQuestion.BlOutOfStockMonitoringQuestion);
				});

			return result;
		}

		/// <summary>
		/// Gets the number of target exceptions of the subtree of this product category (without the product category on which it is being called).
		/// </summary>
		/// <returns>An asynchronous task encapsulating the result.</returns>
		public async Task<int> GetTargetExceptionCountOfSubtreeAsync()
		{
			int result = 0;

			await CustomTaskScheduler.Schedule(() =>
			{
				result = this._editableMonitoringProductCategory.GetTargetExceptionCountOfSubtree(_ofStockMonitoringQuestion.BlOutOfStockMonitoringQuestion);
			});

			return result;
		}

		/// <summary>
		/// Gets the target of the product category or null if this category doesn't have a target.
		/// </summary>
		/// <returns>An asynchronous task encapsulating the result.</returns>
		public async Task<MonitoringOutOfStockTarget> GetTargetAsync()
		{
			MonitoringOutOfStockTarget result = null;

			await CustomTaskScheduler.Schedule(() =>
			{
				var blTarget = _editableMonitoringProductCategory.GetTarget(_ofStockMonitoringQuestion.BlOutOfStockMonitoringQuestion);

				if (blTarget != null)
				{
					// Exception targets are wrapped in the exception subtype so callers can get at
					// user-action data; the cast relies on IsException matching the runtime type.
					result = blTarget.IsException ? 
						new MonitoringOutOfStockTargetException((OutOfStockMonitoringTargetException)blTarget) :
						new MonitoringOutOfStockTarget(blTarget);
				}
			});

			return result;
		}
		
		/// <summary>
		/// Gets the historical target of the product category or null if this product doesn't have a historical target.
		/// </summary>
		/// <param name="historicalMonitoringAnswer">The historical monitoring answer from which we should take the historical target.</param>
		/// <returns>An asynchronous task encapsulating the result.</returns>
		public async Task<MonitoringOutOfStockTarget> GetHistoricalTargetAsync(HistoricalMonitoringAnswer historicalMonitoringAnswer)
		{
			MonitoringOutOfStockTarget result = null;
			// The historical category is matched by ProductCategoryInternalId; no match gives a
			// null target instead of an error.
			var historicalPC = (await historicalMonitoringAnswer.GetAllProductCategoriesAsync(_ofStockMonitoringQuestion)).FirstOrDefault(x => x.BlHistoricalMonitoringProductCategory.ProductCategoryInternalId == _editableMonitoringProductCategory.ProductCategoryInternalId);						

			if (historicalPC != null)
			{
				result = await historicalPC.GetTargetAsync();
			}

			return result;
		}
		
		/// <summary>
		/// Gets the user actions possible values.
		/// </summary>
		/// <returns>An asynchronous task encapsulating the result.</returns>
		public async Task<CollectionPresenter<CodelistItem>> GetUserActionPossibleValuesAsync()
		{
			var userActions = new System.Collections.Generic.List<CodelistItem>();

			await CustomTaskScheduler.Schedule(() =>
				{
					var codelistItemCollection = OutOfStockMonitoringTargetException.AvailableUserActions;

					// Items are loaded before enumeration; each business item is wrapped into a
					// new CodelistItem.
					codelistItemCollection.LoadItems();

					foreach (var codelistItem in codelistItemCollection)
					{
						userActions.Add(new CodelistItem(codelistItem));
					}
				});

			return new CollectionPresenter<CodelistItem>(userActions);
		}
		
		/// <summary>
		/// Sets the selected user action for the specified product category.
		/// </summary>
		/// <param name="targetException">An out of stock exception.</param>
		/// <param name="userAction">A selected user action.</param>		
		/// <returns>An asynchronous task.</returns>
		public async Task SetUserActionAsync(MonitoringOutOfStockTargetException targetException, CodelistItem userAction)
		{			
			await CustomTaskScheduler.Schedule(() =>
				{
					// A null userAction is passed on as null, so the call also serves to clear the
					// selection.
					var blUserAction = userAction != null ? userAction.BlCodelistItem : null;
					this._editableMonitoringProductCategory.SetUserAction(targetException.BlOutOfStockMonitoringTargetException, blUserAction);
				});
		}
		
		/// <summary>
		/// Gets the historical answer of this product category or null if this product doesn't have a historical answer.
		/// </summary>
		/// <param name="historicalMonitoringAnswer">The historical monitoring answer from which we should take the historical answer.</param>
		/// <returns>An asynchronous task encapsulating the result.</returns>
		public async Task<decimal?> GetHistoricalAnswerAsync(HistoricalMonitoringAnswer historicalMonitoringAnswer)
		{
			decimal? result = null;
			// Matched by ProductCategoryInternalId as for the historical target; no match gives a
			// null historical answer.
			var historicalCategory = (await historicalMonitoringAnswer.GetAllProductCategoriesAsync(_ofStockMonitoringQuestion)).FirstOrDefault(x => x.BlHistoricalMonitoringProductCategory.ProductCategoryInternalId == _editableMonitoringProductCategory.ProductCategoryInternalId);

			if (historicalCategory != null)
			{
				result = await historicalCategory.GetPercentageAnswerAsync();				
			}

			return result;
		}
		
		/// <summary>
		/// Gets the answer trend of this pc.
		/// </summary>
		/// <param name="historicalMonitoringAnswer">The historical monitoring answer from which we should take the historical answer (if exist).</param>
		/// <returns>An asynchronous task encapsulating the result.</returns>
		public async Task<decimal> GetAnswerTrendAsync(HistoricalMonitoringAnswer historicalMonitoringAnswer)
		{
			var answer = await GetPercentageAnswerAsync();
			var historicalAnswer = await GetHistoricalAnswerAsync(historicalMonitoringAnswer);

			// A missing answer counts as 0 on either side; e.g. current 12.5 with no history gives
			// a trend of 12.5, and no current with history 8 gives -8.
			return (answer ?? 0) - (historicalAnswer ?? 0);
		}

		/// <summary>
		/// Gets the child product categories under this product category.
		/// </summary>
		/// <returns>An asynchronous task encapsulating the result; a populated collection if there are children, an empty collection otherwise.</returns>
		public async Task<CollectionPresenter<EditableOutOfStockMonitoringProductCategory>> GetChildrenAsync()
		{
			BusinessLayer.Monitorings.EditableMonitoringProductCategoryCollection monitoringProductCategoryChildrenCollection = null;

			await CustomTaskScheduler.Schedule(() =>
			{
				monitoringProductCategoryChildrenCollection = this._editableMonitoringProductCategory.MonitoringProductCategoryChildren;
			});

			return await MonitoringProductCategoryRepository.GetEditableProductCategoriesForQuestionAsync(
				_editableMonitoringAnswer,
				monitoringProductCategoryChildrenCollection,
				(category, answer) =>
				{
					// Children get this instance as parent so product changes can walk up the
					// tree.
					return new EditableOutOfStockMonitoringProductCategory(category, _ofStockMonitoringQuestion, answer, this);
				});
		}

		/// <summary>
		/// Gets the product count of this product category and whole subtree.
		/// </summary>
		/// <returns>An asynchronous task encapsulating the result.</returns>
		public async Task<int> GetProductCountOfSubtreeAsync()
		{
			var result = 0;

			await CustomTaskScheduler.Schedule(() =>
				{
					result = this._editableMonitoringProductCategory.GetProductCountOfSubtree();
				});

			return result;
		}

		/// <summary>
		/// Gets the products for this product category or an empty collection if there are no children.
		/// </summary>
		/// <returns>An asynchronous task encapsulating the result.</returns>
		public async Task<CollectionPresenter<EditableMonitoringProduct>> GetProductsAsync()
		{
			return await this.GetEditableMonitoringProductsAsync();
		}

		#endregion

		#region Event raising

		/// <summary>
		/// Changes the target exception value.
		/// </summary>		
		/// <returns>An asynchronous task.</returns>
		protected async Task ChangeTargetException()
		{
			var monitoringOutOfStockTarget = await GetTargetAsync();

			if (monitoringOutOfStockTarget != null)
			{
				// A boolean compared with a bool? is unequal when the stored value is null, so a
				// first target seen always raises.
				if (!monitoringOutOfStockTarget.IsException.Equals(_lastTargetIsException))
				{
					this.OnTargetExceptionChanged(monitoringOutOfStockTarget);
					// The answer-level count event follows the per-category event only on a flip.
					_editableMonitoringAnswer.RaiseOutOfStockTargetExceptionCountChangedEvent();
				}
			}

			// Stored after the comparison even when the target is now null, so a later target
			// reappearing raises again.
			this._lastTargetIsException = monitoringOutOfStockTarget == null ? (bool?)null : monitoringOutOfStockTarget.IsException;
		}

		/// <summary>
		/// Raises the <see cref="OutOfStockAnswerTrendChanged"/> event.
		/// </summary>	
		protected virtual void OnOutOfStockAnswerTrendChanged()
		{
			EventHandler handler = this.OutOfStockAnswerTrendChanged;

			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}		

		/// <summary>
		/// Raises the <see cref="TargetExceptionChanged"/> event.
		/// </summary>
		/// <param name="monitoringOutOfStockTarget"><see cref="MonitoringOutOfStockTarget"/></param>		
		protected virtual void OnTargetExceptionChanged(MonitoringOutOfStockTarget monitoringOutOfStockTarget)
		{
			EventHandler<MonitoringOutOfStockTarget> handler = this.TargetExceptionChanged;

			if (handler != null)
			{
				handler(this, monitoringOutOfStockTarget);
			}	
		}

		/// <summary>
		/// Raises the <see cref="PercentageAnswerChanged"/> event.
		/// </summary>		
		protected virtual void OnPercentageAnswerChanged()
		{
			EventHandler handler = this.PercentageAnswerChanged;

			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
		
		#endregion

		#region Internal properties

		/// <summary>
		/// Gets the parent of the product category.
		/// </summary>
		internal EditableOutOfStockMonitoringProductCategory Parent
		{
			get
			{
				return this._parent;
			}
		}

		#endregion		

		#region Hooking/unhooking methods

		/// <summary>
		/// Hooks the specified product.
		/// </summary>
		/// <param name="product">The product to hook.</param>
		protected override void HookProduct(EditableMonitoringProduct product)
		{
			product.OutOfStockAnswerTrendChanged += this.HandleOnOutOfStockAnswerTrendChangedd;
		}

		/// <summary>
		/// Unhooks the products.
		/// </summary>
		/// <param name="product">The product to unhook.</param>
		protected override void UnHookProduct(EditableMonitoringProduct product)
		{
			product.OutOfStockAnswerTrendChanged -= this.HandleOnOutOfStockAnswerTrendChangedd;
		}

		#endregion
		
		#region Event handling methods

		/// <summary>
		/// async void event handler: exceptions after the first await go unobserved by the product
		/// raising the event.
		/// </summary>
		private async void HandleOnOutOfStockAnswerTrendChangedd(object sender, EventArgs e)
		{
			OnOutOfStockAnswerTrendChanged();
			OnPercentageAnswerChanged();
			await this.ChangeTargetException();
			// Every ancestor up to the root raises the same three notifications in order, since a
			// product change alters subtree figures for each level.
			var counter = this.Parent;

			while (counter != null)
			{
				counter.OnOutOfStockAnswerTrendChanged();
				counter.OnPercentageAnswerChanged();
				// Awaited per level so ancestors update one at a time, bottom to top.
				await counter.ChangeTargetException();
				counter = counter.Parent;
			}
		}

		#endregion
	}
}
