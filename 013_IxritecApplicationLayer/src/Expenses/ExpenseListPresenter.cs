/*
 * Sits between UI code and a business-layer expense collection, listing, creating, validating,
 * saving and removing expenses. Business calls run on CustomTaskScheduler, and saves and removals
 * are reported through CollectionChanged on the UI context. The collection is fetched lazily from
 * the supplied function, and its items are loaded once before first use. Saving always validates
 * first. A save that only reached memory is completed by saving the parent drivers log, or, in the
 * journey constructors, its blob upload is held back until the journey is saved or added. Every
 * mutating call throws InvalidOperationException when the presenter lacks permission.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Expenses.Data;
using Ixritec.ApplicationLayer.Journeys;
using Ixritec.BusinessLayer.Cars;
using Ixritec.BusinessLayer.Expenses;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Expenses
{
	public class ExpenseListPresenter
	{
		private readonly Func<ExpenseCollection> _getExpenseCollectionFunc;
		private readonly InProgressDriversLog _parentDriversLogForSave;
		private ExpenseCollection _expenseCollection;
		private bool _expenseCollectionLoaded;
		private decimal _lastOverspendBudgetValue;
		private bool _hasPermission;
		/// <summary>
		/// Only the journey constructors create this list. When it is null, memory-only saves
		/// upload their blobs at once instead of waiting.
		/// </summary>
		private List<Expense> _notYetSynchronizedExpenses;

		/// <summary>
		/// The parent log is optional. Without it, a memory-only save is returned to the caller as
		/// SavedToMemoryRelatedParentMustBeSaved.
		/// </summary>
		internal ExpenseListPresenter(Func<ExpenseCollection> getExpenseCollectionFunc, InProgressDriversLog parentDriversLogForSave = null, bool hasPermission = true)
		{
			_getExpenseCollectionFunc = getExpenseCollectionFunc;
			_parentDriversLogForSave = parentDriversLogForSave;
			_hasPermission = hasPermission;
		}

		internal ExpenseListPresenter(Func<ExpenseCollection> getExpenseCollectionFunc, EndTripJourney endTripJourney, bool hasPermission)
		{
			_getExpenseCollectionFunc = getExpenseCollectionFunc;
			_hasPermission = hasPermission;
			_notYetSynchronizedExpenses = new List<Expense>();
			// When the journey is saved, the handler uploads blobs of the expenses held back by
			// SaveExpenseAsync.
			endTripJourney.JourneySaved += HandleEndTripJourneyOnSaved;
		}

		internal ExpenseListPresenter(Func<ExpenseCollection> getExpenseCollectionFunc, NewJourney newJourney, bool hasPermission = true)
		{
			_getExpenseCollectionFunc = getExpenseCollectionFunc;
			_hasPermission = hasPermission;
			_notYetSynchronizedExpenses = new List<Expense>();
			newJourney.JourneyAdded += HandleNewJourneyOnJourneyAdded;
		}
		public event EventHandler<ExpenseCollectionChangedEventArgs> CollectionChanged;

		/// <summary>
		/// Overspent amount from the last ValidateAsync or SaveExpenseAsync call. Both reset it to
		/// 0 first, so it stays 0 when no budget was overspent.
		/// </summary>
		public decimal BudgetOverSpendValue
		{
			get
			{
				return _lastOverspendBudgetValue;
			}
		}

		private ExpenseCollection ExpenseCollection
		{
			get
			{
				// The function is called only while no collection is cached; after a non-null
				// result it is never called again.
				if (_expenseCollection == null)
				{
					_expenseCollection = _getExpenseCollectionFunc();
				}
				return _expenseCollection;
			}
		}

		public async Task<CollectionPresenter<Expense>> GetExpenseCollectionAsync()
		{
			List<Expense> expenses = new List<Expense>();
			await CustomTaskScheduler.Schedule(() =>
			{
				// Items are loaded once per presenter, on the scheduler, before the first
				// enumeration.
				LoadedExpenseCollectionIfNeeded();
				foreach (BusinessLayer.Expenses.Expense expense in ExpenseCollection)
				{
					// Each call builds fresh wrappers around the current business items.
					expenses.Add(Expense.Create(expense, false));
				}
			});
			return new CollectionPresenter<Expense>(expenses);
		}

		public async Task<Expense> CreateNewExpenseAsync()
		{
			// Permission is checked before any work is scheduled, so a refused call leaves the
			// collection untouched.
			ThrowExceptionIfHasNotPermission();
			Expense expense = null;
			await CustomTaskScheduler.Schedule(() =>
			{
				LoadedExpenseCollectionIfNeeded();
				var businessLayerExpense = ExpenseCollection.AddExpense();
				expense = Expense.Create(businessLayerExpense, true);
			});
			return expense;
		}

		public async Task<Expense> CreateNewExpenseAsync(CustomerActivity activity)
		{
			ThrowExceptionIfHasNotPermission();
			Expense expense = null;
			await CustomTaskScheduler.Schedule(() =>
			{
				LoadedExpenseCollectionIfNeeded();
				// activity must not be null; its CustomerActivityBl is read inside the scheduled
				// work.
				var businessLayerExpense = ExpenseCollection.AddExpense(activity.CustomerActivityBl);
				expense = Expense.Create(businessLayerExpense, true);
			});
			return expense;
		}

		public async Task<CollectionPresenter<CodelistItem>> GetExpenseAvailableTypesAsync()
		{
			CollectionPresenter<CodelistItem> codelistValues = new CollectionPresenter<CodelistItem>(new List<CodelistItem>());
			BusinessLayer.Codelists.CodelistItemCollection codeListItems = null;
			await CustomTaskScheduler.Schedule(() =>
			{
				// AvailableTypes is read on the scheduler, then converted to application codelist
				// items by the extension method.
				codeListItems = BusinessLayer.Expenses.Expense.AvailableTypes;
			});
			return await Core.CodelistItemCollectionExtensions.GetCodelistValuesAsync(codeListItems);
		}

		public async Task<ExpenseValidation> ValidateAsync(Expense expense)
		{
			BusinessLayer.Expenses.ExpenseValidation expenseValidation;
			ThrowExceptionIfHasNotPermission();
			// Reset before validating, so an overspent amount from an earlier expense is never
			// reported for this one.
			_lastOverspendBudgetValue = default(decimal);

			var failedValidations = new List<ExpenseValidationResult>();
			if (expense != null)
			{
				// These two checks are made in the application layer and are always reported as
				// errors.
				if (!expense.Value.HasValue)
				{
					failedValidations.Add(new ExpenseValidationResult(Infrastructure.ValidationResultType.Error, ExpenseValidationFailure.EmptyValue));
				}
			
				if (expense.ExpenseBl.Type == null)
				{
					failedValidations.Add(new ExpenseValidationResult(Infrastructure.ValidationResultType.Error, ExpenseValidationFailure.EmptyType));
				}

				expenseValidation = null;
				await CustomTaskScheduler.Schedule(() =>
				{
					// Business validation runs on the scheduler after the local checks, and its
					// results are appended after theirs.
					expenseValidation = expense.ExpenseBl.Validate();
				});

				// Only OverspentBudget failures are carried over from the business result; other
				// business failures do not appear in the returned list. A business Warning stays a
				// warning, and any other severity becomes an error.
				foreach (BusinessLayer.Expenses.ExpenseValidationResult validationResult in expenseValidation.FailedValidations)
				{
					if (validationResult.Identification == BusinessLayer.Expenses.ExpenseValidationFailure.OverspentBudget)
					{
						// The cast relies on every OverspentBudget result being an
						// ExpenseBudgetValidationResult; any other type would throw
						// InvalidCastException.
						BusinessLayer.Expenses.ExpenseBudgetValidationResult expenseBudgetValidationResult = (BusinessLayer.Expenses.ExpenseBudgetValidationResult)validationResult;
						var validationResultType = Infrastructure.ValidationResultType.Error;
						if (validationResult.Type == BusinessLayer.Infrastructure.ValidationResultType.Warning)
						{
							validationResultType = Infrastructure.ValidationResultType.Warning;
						}
						failedValidations.Add(new ExpenseBudgetValidationResult(validationResultType, ExpenseValidationFailure.OverspentBudget, Budget.Create(expenseBudgetValidationResult.Budget), expenseBudgetValidationResult.OverspentBudgetAmount));
						// With several overspent budgets, the amount of the last one in iteration
						// order is kept.
						_lastOverspendBudgetValue = expenseBudgetValidationResult.OverspentBudgetAmount;
					}
				}
			}
			else
			{
				throw new ArgumentNullException(nameof(expense));
			}

			return new ExpenseValidation(failedValidations);
		}

		public async Task<ExpenseSaveResult> SaveExpenseAsync(Expense expense)
		{
			// Start value only; once validation passes it is replaced by the Save result.
			ExpenseSaveResult result = ExpenseSaveResult.SavedToDatabase;
			ThrowExceptionIfHasNotPermission();
			_lastOverspendBudgetValue = default(decimal);
			if (expense != null)
			{
				// Checks run in this order: permission, null, read-only, then validation. Each
				// failure throws and nothing is saved.
				if (expense.IsReadOnly)
				{
					throw new InvalidOperationException("Expense is read only.");
				}
				// ValidateAsync also resets and recomputes BudgetOverSpendValue. A result with
				// only warnings still lets the save go ahead.
				if ((await ValidateAsync(expense)).Result)
				{
					await CustomTaskScheduler.Schedule(() =>
					{
						// The business Save result is cast to the application enum by its numeric
						// value.
						result = (Ixritec.ApplicationLayer.Expenses.ExpenseSaveResult)expense.ExpenseBl.Save();
					
						// With a parent drivers log, a memory-only save is completed by saving
						// that log's expenses and is then reported as SavedToDatabase.
						if (result.Equals(ExpenseSaveResult.SavedToMemoryRelatedParentMustBeSaved)  &&  _parentDriversLogForSave != null)
						{
							_parentDriversLogForSave.SaveOnlyExpenses();
							result = ExpenseSaveResult.SavedToDatabase;
						}
					});
					// In journey presenters, memory-only saves are queued and their blobs uploaded
					// later by the journey handlers. Every other outcome uploads now.
					if (result == ExpenseSaveResult.SavedToMemoryRelatedParentMustBeSaved && _notYetSynchronizedExpenses != null)
					{
						_notYetSynchronizedExpenses.Add(expense);
					}
					else
					{
						await expense.BlobUploader.BackgroundSynchronizationAsync();
					}
					// IsNew is read before it is cleared below, so the first save of a new expense
					// raises Add and later saves raise Change.
					if (!expense.IsNew)
					{
						RaiseCollectionChangedEvent(expense, ExpenseCollectionAction.Change);
					}
					else
					{
						RaiseCollectionChangedEvent(expense, ExpenseCollectionAction.Add);
					}
					expense.IsNew = false;
				}
				else
				{
					throw new InvalidOperationException("Expense not valid.");
				}
			}
			else
			{
				throw new ArgumentNullException(nameof(expense));
			}
			return result;
		}

		public bool CanRemoveExpense(Expense expense)
		{
			var canRemove = false;
			if (expense != null)
			{
				// Non-throwing check for UI use: returns false for null, without permission, or
				// for a read-only business expense.
				canRemove = _hasPermission && !expense.ExpenseBl.IsReadOnly;
			}
			return canRemove;
		}

		public async Task RemoveExpenseAsync(Expense expense)
		{
			ThrowExceptionIfHasNotPermission();
			// A null expense is ignored, with no exception and no event.
			if (expense != null)
			{
				await CustomTaskScheduler.Schedule(() =>
				{
					var result = expense.ExpenseBl.Delete();

					// When the delete result equals SavedToMemoryRelatedParentMustBeSaved and a
					// parent log exists, the parent's expenses are saved.
					if (result.Equals(ExpenseSaveResult.SavedToMemoryRelatedParentMustBeSaved) && _parentDriversLogForSave != null)
					{
						_parentDriversLogForSave.SaveOnlyExpenses();
					}
				});
				// Raised after the scheduled delete completes, whatever its result.
				RaiseCollectionChangedEvent(expense, ExpenseCollectionAction.Remove);
			}
		}

		internal async Task RemoveAllExpensesAsync()
		{
			// Works on a fresh snapshot of wrappers and removes them one at a time, each with its
			// own permission check and Remove event.
			foreach (var expense in await GetExpenseCollectionAsync())
			{
				await RemoveExpenseAsync(expense);
			}
		}

		private void ThrowExceptionIfHasNotPermission()
		{
			if (!_hasPermission)
			{
				throw new InvalidOperationException();
			}
		}

		private void RaiseCollectionChangedEvent(Expense expense, ExpenseCollectionAction action)
		{
			// The handler is captured before posting, so the subscribers invoked through the UI
			// context are those present at this moment.
			var handler = CollectionChanged;
			if (handler != null)
			{
				ApplicationSessionContext.Instance.PostInUiContext(() =>
				{
					handler(this, new ExpenseCollectionChangedEventArgs(expense, action));
				});
			}
		}

		private void LoadedExpenseCollectionIfNeeded()
		{
			if (!_expenseCollectionLoaded)
			{
				// The flag is set only after LoadItems returns, so a load that throws is tried
				// again on the next call.
				ExpenseCollection.LoadItems();
				_expenseCollectionLoaded = true;
			}
		}

		/// <summary>
		/// As an async void handler, its upload failures cannot be caught by the code raising
		/// JourneyAdded.
		/// </summary>
		private async void HandleNewJourneyOnJourneyAdded(object sender, Journey e)
		{
			foreach (var expense in _notYetSynchronizedExpenses)
			{
				await expense.BlobUploader.BackgroundSynchronizationAsync();
			}
		}

		private async void HandleEndTripJourneyOnSaved(object sender, EventArgs e)
		{
			// Uploads run one after another, in the order the expenses were queued.
			foreach (var expense in _notYetSynchronizedExpenses)
			{
				await expense.BlobUploader.BackgroundSynchronizationAsync();
			}
		}
	}
}
