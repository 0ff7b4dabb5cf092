/*
 * Converts the wrapped business order draft's validation results into application-layer
 * presenters, loads manual discounts through event-driven requests, and prints the draft. Work on
 * the business draft goes through CustomTaskScheduler.Schedule. Results come back either in locals
 * read after the await or in TaskCompletionSources completed by event handlers. Save-as-draft and
 * finalized validation first wait for barcode operations and internal pricing. Allowed-discount
 * loads are chained through a lock-guarded list of completion sources, so each call waits for the
 * one registered before it.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	
	using Ixritec.ApplicationLayer.Budgets;
	using Ixritec.ApplicationLayer.Codelists;
	using Ixritec.ApplicationLayer.Core;
	using Ixritec.ApplicationLayer.Core.AyncSupport;
	using Ixritec.ApplicationLayer.Core.Presenters;
	using Ixritec.ApplicationLayer.Documents.Orders.Filters;
	using Ixritec.ApplicationLayer.Infrastructure;
	using Ixritec.ApplicationLayer.Infrastructure.Printing;
	using Ixritec.ApplicationLayer.PrintTemplates;
	using Ixritec.ApplicationLayer.Products;
	using Ixritec.BusinessLayer.Budgets;
	using Ixritec.BusinessLayer.Campaigns;
	using Ixritec.BusinessLayer.Codelists;
	using Ixritec.BusinessLayer.Contracts;
	using Ixritec.BusinessLayer.Discounts;
	using Ixritec.BusinessLayer.Documents.Orders;
	using Ixritec.BusinessLayer.PrintTemplates;
	using Ixritec.BusinessLayer.Products;
	
	public partial class EditableOrderDraft : Order, IDisposable
	{
		/// <summary>
		/// An empty presenter is returned when validation yields null or no mapped failure. Each
		/// mapped result keeps the business Type but carries no custom text, id, campaign or
		/// navigation action.
		/// </summary>
		public async Task<CollectionPresenter<OrderValidationResult<OrderSaveAsDraftValidationFailure>>> GetOrderSaveAsDraftValidationResultsAsync()
		{
			var saveAsDraftValidation = default(OrderValidation);
			var formattedFailedValidations = new List<OrderValidationResult<OrderSaveAsDraftValidationFailure>>();

			// Validation runs only after pending barcode operations and internal pricing have
			// finished, so it sees the draft with those changes applied.
			await this.WaitForAllBarcodeOperationFinishedAsync();
			await this.WaitForInternalPricingFinishedAsync();

			await CustomTaskScheduler
				.Schedule(
					() =>
					{
						// The result is assigned inside the scheduled delegate and read only after
						// the await, so it is set by the time the null check runs.
						saveAsDraftValidation = this._orderDraft.ValidateAsDraft();
					});

			if (saveAsDraftValidation != null)
			{
				// Only MandatoryFieldHasNoValue and OneOrMoreOneTimePartnerValidationsFailed
				// are mapped; any other identification is skipped.
				foreach (var failedValidation in saveAsDraftValidation.FailedValidations)
				{
					if (failedValidation.Identification == BusinessLayer.Documents.Orders.OrderValidationFailure.MandatoryFieldHasNoValue)
					{
						formattedFailedValidations.Add(
							new OrderValidationResult<OrderSaveAsDraftValidationFailure>(
								type: failedValidation.Type,
								identification: OrderSaveAsDraftValidationFailure.MandatoryFieldHasNoValue,
								customValidationText: null,
								customValidationId: null,
								campaign: null,
								customValidationNavigationActionType: OrderCustomValidationNavigationActionType.None));
					}
					else if (failedValidation.Identification == BusinessLayer.Documents.Orders.OrderValidationFailure.OneOrMoreOneTimePartnerValidationsFailed)
					{
						formattedFailedValidations.Add(
							new OrderValidationResult<OrderSaveAsDraftValidationFailure>(
								type: failedValidation.Type,
								identification: OrderSaveAsDraftValidationFailure.OneOrMoreOneTimePartnerValidationsFailed,
								customValidationText: null,
								customValidationId: null,
								campaign: null,
								customValidationNavigationActionType: OrderCustomValidationNavigationActionType.None));
					}
				}
			}

			return new CollectionPresenter<OrderValidationResult<OrderSaveAsDraftValidationFailure>>(formattedFailedValidations);
		}

		/// <summary>
		/// Follows the save-as-draft pattern but calls Validate(true). Only SignatureIsMandatory is
		/// carried over, so a draft failing other checks can still produce an empty list here.
		/// </summary>
		public async Task<CollectionPresenter<OrderValidationResult<OrderFinalizedDocumentValidationFailure>>> GetOrderFinalizedDocumentValidationResultsAsync()
		{
			await this.WaitForAllBarcodeOperationFinishedAsync();
			await this.WaitForInternalPricingFinishedAsync();

			var finalizedDocumentValidation = default(OrderValidation);
			var formattedFailedValidations = new List<OrderValidationResult<OrderFinalizedDocumentValidationFailure>>();

			await CustomTaskScheduler
				.Schedule(
					() =>
					{
						finalizedDocumentValidation = this._orderDraft.Validate(true);
					});

			if (finalizedDocumentValidation != null)
			{
				foreach (var failedValidation in finalizedDocumentValidation.FailedValidations)
				{
					if (failedValidation.Identification == BusinessLayer.Documents.Orders.OrderValidationFailure.SignatureIsMandatory)
					{
						formattedFailedValidations.Add(
							new OrderValidationResult<OrderFinalizedDocumentValidationFailure>(
								type: failedValidation.Type,
								identification: OrderFinalizedDocumentValidationFailure.SignatureIsMandatory,
								customValidationText: null,
								customValidationId: null,
								campaign: null,
								customValidationNavigationActionType: OrderCustomValidationNavigationActionType.None));
					}
				}
			}

			return new CollectionPresenter<OrderValidationResult<OrderFinalizedDocumentValidationFailure>>(formattedFailedValidations);
		}

		public async Task<CollectionPresenter<OrderValidationResult<OrderValidationFailure>>> GetOrderValidationResultsAsync()
		{
			// The shared list is replaced by a new one on every call before any results are added.
			this._failedValidations = new List<OrderValidationResult<OrderValidationFailure>>();
			// _orderValidationResult is read after this scheduled refresh. If it stays null, only
			// the delivery-date check below can add a result.
			await CustomTaskScheduler.Schedule(this.RefreshValidationIfNeeded);

			if (this._orderValidationResult != null)
			{
				// The flag makes budget spendings load and process at most once per call, even
				// when several NoCampaignIsInBudget failures appear. Those failures themselves are
				// never added to the result list.
				var isBudgetSpendingsProcessingPending = true;

				foreach (var failedValidation in this._orderValidationResult.FailedValidations)
				{
					if (failedValidation.Identification == BusinessLayer.Documents.Orders.OrderValidationFailure.NoCampaignIsInBudget)
					{
						if (isBudgetSpendingsProcessingPending)
						{
							// Spendings are fetched outside the scheduler, but both processing
							// steps then run together inside a single scheduled delegate.
							var budgetSpendings = await this.GetBudgetSpendingsAsync(false);

							await CustomTaskScheduler.Schedule(() =>
							{
								this.ProcessBudgetSpendings(budgetSpendings);
								this.ProcessCommitmentBudgetIfNecessary(budgetSpendings);
							});

							isBudgetSpendingsProcessingPending = false;
						}
					}
					else if (this.OrderMode.IsQuickOrderModeEnabled && failedValidation.Identification.Equals(BusinessLayer.Documents.Orders.OrderValidationFailure.OneOrMoreOrderItemValidationsFailed))
					{
						var itemsFailure = (Ixritec.BusinessLayer.Documents.Orders.OrderValidationItemsFailedResult)failedValidation;

						if (itemsFailure.ErrorCount > 0)
						{
							this._failedValidations.Add(
								new OrderValidationItemsFailedResult(
									type: ValidationResultType.Error,
									count: itemsFailure.ErrorCount));
						}

						if (itemsFailure.WarningCount > 0)
						{
							this._failedValidations.Add(
								new OrderValidationItemsFailedResult(
									type: ValidationResultType.Warning,
									count: itemsFailure.WarningCount));
						}
					}
					else
					{
						// Every other failure, including OneOrMoreOrderItemValidationsFailed
						// outside quick order mode, is copied field by field. Only its navigation
						// action type is converted.
						this._failedValidations.Add(
							new OrderValidationResult<OrderValidationFailure>(
								type: failedValidation.Type,
								identification: failedValidation.Identification,
								customValidationText: failedValidation.CustomValidationText,
								customValidationId: failedValidation.CustomValidationId,
								campaign: failedValidation.Campaign,
								customValidationNavigationActionType: this.GetCustomValidationNavigationActionType(failedValidation.CustomValidationNavigationActionType)));
					}
				}
			}

			// A missing delivery date adds a DeliveryDayShouldBeSet warning unless a
			// DeliveryDateInThePastIsNotAllowed failure is already in the list, so the two never
			// appear together.
			if (!this._orderDraft.DeliveryDate.HasValue)
			{
				if (this._failedValidations.All(x => x.Identification != OrderValidationFailure.DeliveryDateInThePastIsNotAllowed))
				{
					var deliveryDateNotSetValidation = new OrderValidationResult<OrderValidationFailure>(
						type: ValidationResultType.Warning,
						identification: OrderValidationFailure.DeliveryDayShouldBeSet,
						customValidationText: null,
						customValidationId: null,
						campaign: null,
						customValidationNavigationActionType: OrderCustomValidationNavigationActionType.None);
					this._failedValidations.Add(deliveryDateNotSetValidation);
				}
			}

			return new CollectionPresenter<OrderValidationResult<OrderValidationFailure>>(this._failedValidations);
		}
		
		/// <summary>
		/// The result comes through the request's DiscountsLoaded event, not from the scheduled call.
		/// The handler completes the TaskCompletionSource that is awaited below.
		/// </summary>
		public async Task<Ixritec.ApplicationLayer.Core.Presenters.CollectionPresenter<Ixritec.BusinessLayer.Discounts.DiscountDefinition>> GetApplicableManualDiscountsProductRequestAsync(Ixritec.BusinessLayer.Products.Product product, Ixritec.BusinessLayer.Codelists.CodelistItem rowType)
		{
			TaskCompletionSource<Ixritec.ApplicationLayer.Core.Presenters.CollectionPresenter<Ixritec.BusinessLayer.Discounts.DiscountDefinition>> getApplicableManualDiscountsProductRequestTask = new TaskCompletionSource<Ixritec.ApplicationLayer.Core.Presenters.CollectionPresenter<Ixritec.BusinessLayer.Discounts.DiscountDefinition>>();
			
			var manualDiscountProductRequest = this._orderDraft.GetManualDiscountProductRequest(product, rowType);

			// The lambda captures this call's completion source, so the shared handler completes
			// the task belonging to this particular request.
			EventHandler onGetApplicableManualDiscountsProductRequestFinished = (sender, arg) => { HandleOnManualDiscountsProductREquestFinished(sender, arg, getApplicableManualDiscountsProductRequestTask); };
			manualDiscountProductRequest.DiscountsLoaded += onGetApplicableManualDiscountsProductRequestFinished;

			// Awaiting here only waits for Post to be scheduled and run. The discounts themselves
			// arrive later, when the event handler completes the task source.
			await CustomTaskScheduler.Schedule(() =>
				{
					manualDiscountProductRequest.Post();
				});

			var applicableManualDiscounts = await getApplicableManualDiscountsProductRequestTask.Task;

			// Detaching the handler once the result arrives stops the request from keeping this
			// draft reachable through the closure.
			manualDiscountProductRequest.DiscountsLoaded -= onGetApplicableManualDiscountsProductRequestFinished;

			return applicableManualDiscounts;
		}
		
		public async Task<CollectionPresenter<ApplicableManualDiscount>> GetAllowedApplicableManualDiscountsAsync()
		{
			// Each call appends its own completion source and waits on the one appended before it.
			// If calls A, B and C start together, B runs after A sets its result, and C runs after
			// B.
			var previousLastTask = default(TaskCompletionSource<bool>);
			var allowedApplicableManualDiscountsTask = default(TaskCompletionSource<bool>);

			lock (this._createAllowedApplicableManualDiscountsTask)
			{
				// Waits for previous task to finish, before starting new task
				previousLastTask = this._allowedApplicableManualDiscountsTasks.LastOrDefault();

				allowedApplicableManualDiscountsTask = new TaskCompletionSource<bool>();
				this._allowedApplicableManualDiscountsTasks.Add(allowedApplicableManualDiscountsTask);
			}

			if (previousLastTask != null)
			{
				await previousLastTask.Task;
			}

			// This method only awaits the field's task, and completion has to come from elsewhere.
			// The field is therefore set before the collection-changed handler is attached and
			// LoadItems is scheduled. The chain above keeps concurrent calls from overwriting it.
			this._getApplicableManualDiscountsTask = new TaskCompletionSource<CollectionPresenter<ApplicableManualDiscount>>();
			var allowedDiscounts = this._orderDraft.ApplicableManualDiscounts;
			allowedDiscounts.BusinessCollectionChanged += this.HandleApplicableManualDiscountsOnBusinessCollectionChanged;
			await CustomTaskScheduler.Schedule(allowedDiscounts.LoadItems);

			var presenter = await this._getApplicableManualDiscountsTask.Task;

			// Unsubscribing after the presenter arrives keeps later changes to the shared
			// collection from reaching the handler once the field is cleared.
			allowedDiscounts.BusinessCollectionChanged -= this.HandleApplicableManualDiscountsOnBusinessCollectionChanged;
			
			// The field is cleared before the result is set. The next queued call can resume
			// during TrySetResult and create its own field task, so clearing afterwards could wipe
			// it.
			this._getApplicableManualDiscountsTask = null;
			allowedApplicableManualDiscountsTask.TrySetResult(true);
			this._allowedApplicableManualDiscountsTasks.Remove(allowedApplicableManualDiscountsTask);
			return presenter;
		}

		/// <summary>
		/// The export type is cast between enums, which relies on both types using matching
		/// underlying values.
		/// </summary>
		public async Task<Ixritec.BusinessLayer.Infrastructure.Printing.PrintFile> CreateOrderDocumentPrintFileAsync(PrintTemplates.OrderPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
		{
			var exception = default(Exception);
			var printFile = default(Ixritec.BusinessLayer.Infrastructure.Printing.PrintFile);

			// Any exception from Print is caught inside the scheduled delegate and kept, so it
			// surfaces on the caller after the await instead of being lost in the scheduler.
			await CustomTaskScheduler.Schedule(() =>
				{
					try
					{
						printFile = this._orderDraft.Print(printTemplate.BlOrderPrintTemplate, (BusinessLayer.Infrastructure.Printing.PrintEngineExportType)printEngineExportType);
					}
					catch (Exception ex)
					{
						exception = ex;
					}
				});

			if (exception != default(Exception))
			{
				// The caller receives the same exception object that Print threw, rather than a
				// wrapper.
				throw exception;
			}

			return printFile;
		}
	}
}
