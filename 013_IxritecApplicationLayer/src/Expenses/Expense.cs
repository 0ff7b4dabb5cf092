/*
 * Wraps a business-layer expense for the application layer, passing Value and Note reads and
 * writes straight through to it and keeping a cached application-layer budget beside it. Instances
 * come from Create, which must run under the custom scheduler and turns the business budget into
 * either a Budget or a plain BudgetData. The async getters run their business-layer reads inside
 * CustomTaskScheduler.Schedule and return new wrappers, or null when the reference is unset.
 * Receipt photos are stored as blobs, and the business expense records only their name; a new
 * upload happens only when the photo differs from the stored one.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.BusinessLayer.Expenses;
using Ixritec.BusinessLayer.Users;
using Ixritec.NetworkStorageHashing;

namespace Ixritec.ApplicationLayer.Expenses
{
    public class Expense
    {
        private readonly BusinessLayer.Expenses.Expense _expense;
        /// <summary>
        /// Cached view of the budget, set only by Create and SetBudget; GetBudget returns it
        /// without reloading.
        /// </summary>
        private BudgetData _budget;

        private Expense(BusinessLayer.Expenses.Expense expense, bool isNew)
        {
            _expense = expense;
            IsNew = isNew;
            // Each wrapper owns its uploader, which SetReceiptPhotoAsync hands to
            // BlobFile.CreateNewPhotoAsync.
            BlobUploader = new BlobUploader();
        }

        /// <summary>
        /// Up to 14 digits in total, at most 4 of them after the decimal point, for example
        /// 1234567890.1234.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? Value
        {
            get { return _expense.Value; }
            set { _expense.Value = value; }
        }

        public DateTime? Date => _expense.Date;

        public string Note
        {
            get { return _expense.Note; }
            set { _expense.Note = value; }
        }

        public bool IsReadOnly => _expense.IsReadOnly;

        internal BusinessLayer.Expenses.Expense ExpenseBl => _expense;
        internal bool IsNew { get; set; }

        public int? ExpenseInternalId => _expense.ExpenseInternalId;
        internal BlobUploader BlobUploader { get; }

        public BudgetData GetBudget()
        {
            return _budget;
        }

        public async Task<BlobFile> GetReceiptPhotoAsync(bool loadData = true)
        {
            // Looks up the blob by the name stored on the business expense, and passes loadData
            // through unchanged.
            return await BlobFile.LoadExistingFileAsync(_expense.ReceiptPhotoName, loadData);
        }

        public async Task<BlobFile> SetReceiptPhotoAsync(StandardizedPhoto photo, bool loadData = true)
        {
            BlobFile result = null;
            // Loads the stored photo with its data so that the new photo can be compared with it.
            var currentPhoto = await GetReceiptPhotoAsync();
            var currentPhotoData = currentPhoto != null ? new StandardizedPhoto(currentPhoto.Data) : null;
            // A non-empty photo that differs is uploaded and its name stored. A null or empty
            // photo clears the name. A photo equal to the stored one leaves the name unchanged.
            if (photo != null && photo.HasData() && !photo.Equals(currentPhotoData))
            {
                result = await BlobFile.CreateNewPhotoAsync(BlobUploader, photo, StandardizedPhotoResizingType.HighDefinition, "jpeg", NetworkStorageHash.ObjectType.MetaData, loadData);
                _expense.ReceiptPhotoName = result.Name;
            }
            else if (photo == null || !photo.HasData())
            {
                result = null;
                _expense.ReceiptPhotoName = null;
            }
            // Null both when the photo was cleared and when it matched the stored one, so a null
            // result does not always mean the photo was removed.
            return result;
        }

        public void SetBudget(Budget budget)
        {
            _budget = budget;
            // Updates the cache and the business expense together; passing null clears both.
            _expense.SetBudget(budget == null ? null : budget.BlBudget);
        }

        public void SetType(CodelistItem type)
        {
            _expense.Type = type != null ? type.BlCodelistItem : null;
        }

        public async Task<CollectionPresenter<Budget>> GetAvailableBudgetsAsync()
        {
            var budgets = new System.Collections.Generic.List<Budget>();
            // The current user is read before scheduling, on the caller's context.
            var user = ApplicationSessionContext.Instance.CurrentUser.BlUser;
            await CustomTaskScheduler.Schedule(() =>
            {
                BusinessLayer.Budgets.BudgetCollection budgetBlCollection = user.Budgets;
                var budgetFilter = new BusinessLayer.Budgets.BudgetCollectionFilterBuilder();
                // The filters combine: valid, spendable, matching the expense's sales team and,
                // only when an activity is set, its customer.
                budgetFilter.FitlerValidBudgets();
                budgetFilter.FitlerSpendableBudgets();
                budgetFilter.FilterBudgetsWithSalesteam(_expense.SalesTeam);
                if (_expense.Activity != null)
                {
                    budgetFilter.FilterBudgetsForCustomer(_expense.Activity.Customer);
                }
                budgetBlCollection.LoadItems(budgetFilter);
                // Each loaded business budget is wrapped through Budget.Create.
                budgets.AddRange(budgetBlCollection.Select(Budget.Create));
            });
            return new CollectionPresenter<Budget>(budgets);
        }

        public async Task<CodelistItem> GetTypeAsync()
        {
            CodelistItem result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_expense.Type != null)
                {
                    result = new CodelistItem(_expense.Type);
                }
            });
            return result;
        }

        public async Task<CustomerActivity> GetActivityAsync()
        {
            CustomerActivity result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_expense.Activity != null)
                {
                    // Only the business activity is supplied; the other three constructor
                    // arguments are null.
                    result = new CustomerActivity(_expense.Activity,
                                                  null,
                                                  null,
                                                  null);
                }
            });
            return result;
        }

        public async Task<SalesTeam> GetSalesTeamAsync()
        {
            SalesTeam result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_expense.SalesTeam != null)
                {
                    result = new SalesTeam(_expense.SalesTeam);
                }
            });
            return result;
        }

        public override bool Equals(object obj)
        {
            var result = false;
            var expenseObj = obj as Expense;
            if (expenseObj != null)
            {
                // Falls back to reference equality when either wrapped expense is null. Otherwise
                // it compares ExpenseInternalId, so two expenses whose ids are both null count as
                // equal.
                result = base.Equals(obj);
                if (_expense != null && expenseObj._expense != null)
                {
                    result = _expense.ExpenseInternalId == expenseObj._expense.ExpenseInternalId;
                }
            }
            return result;
        }

        [SchedulerInvocationRequired]
        internal static Expense Create(BusinessLayer.Expenses.Expense expense, bool isNew)
        {
            // A business Budget becomes a Budget through Budget.Create, any other non-null budget
            // becomes a BudgetData, and null stays null.
            var budget = expense.GetBudget();
            return new Expense(expense, isNew)
            {
                _budget = budget != null ? budget is BusinessLayer.Budgets.Budget ? Budget.Create(budget as BusinessLayer.Budgets.Budget) : BudgetData.Create(budget) : null
            };
        }
    }
}
