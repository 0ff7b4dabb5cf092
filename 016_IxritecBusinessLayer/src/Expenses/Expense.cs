/*
 * Represents one expense row of UserCosts, either loaded by id or created new for an activity and
 * an optional drivers log, and keeps it in step with its parent ExpenseCollection. Loading fills
 * the plain fields at once and wraps budget, sales team, user and drivers log in Lazy values that
 * query only on first use. Save and Delete first check IsReadOnly. When the parent keeps a
 * CacheExpenses list, they only change that list and the parent's items and report that the parent
 * must be saved; otherwise they call ExpenseRepository directly. Validate compares this expense,
 * plus cached ones on the same budget and territory, with what the budget still has available.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Cars;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Expenses.Repository;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Expenses
{
    public class Expense
    {
        private readonly Lazy<ExpenseRepository> _expenseRepository;

        /// <summary>
        /// Shared by every Expense; the expense-type codelist is built once, on the first read of
        /// AvailableTypes.
        /// </summary>
        private static readonly Lazy<CodelistItemCollection> _typeCollection =
            new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.ExpenseType));

        /// <summary>
        /// The left outer join keeps expenses that have no BudgetSpending row; for them
        /// TerritoryInternalId comes back null, which FillFieldsFromDataReader reads as a budget
        /// without budget spending.
        /// </summary>
        private const string ExpenseStatement =
        @"
         select UserCosts.UC_ID as ExpenseInternalId,
                UserCosts.APP_ID as ActivityId,
                UserCosts.UC_Type as TypeInternalId,
                UserCosts.UC_Date as Date,
                UserCosts.UC_Cost as Value,
                UserCosts.UC_ReceiptPhoto_StorageFileName as ReceiptPhoto,
                UserCosts.UC_Note as Note,
                UserCosts.BUD_ID as BudgetInternalId,
                UserCosts.ST_Id as SalesTeamId,
                UserCosts.USR_ID as UserId, 
                UserCosts.CB_ID as DriversLogId, 
                BudgetSpending.TER_ID as TerritoryInternalId
           from UserCosts
            left outer join BudgetSpending
              on BudgetSpending.UC_ID = UserCosts.UC_ID
          where UserCosts.UC_ID = @ExpenseId";

        /// <summary>
        /// Owner of the collection this expense belongs to; IsReadOnly compares its id with
        /// _userInternalId, and it is passed to the repository on save and delete.
        /// </summary>
        private readonly User _userOwner;
        private readonly ExpenseCollection _parentExpenseCollection;

        private CustomerActivity _activity;
        /// <summary>
        /// Set by Delete; once true, Save refuses to run.
        /// </summary>
        private bool _deletedItem;
        /// <summary>
        /// True when the row has a budget id but no territory; such an expense is always read-only.
        /// </summary>
        private bool _budgetWithoutBudgetSpending;
        private Lazy<BudgetData> _budget;
        /// <summary>
        /// Budget and territory the expense had when loaded; Validate uses it with OriginalValue to
        /// take the stored amount back out of the budget's spending.
        /// </summary>
        private Lazy<Budget> _originalBudget;
        private Lazy<SalesTeam> _salesTeam;
        private Lazy<User> _user;
        /// <summary>
        /// User id the expense is recorded for, held apart from _user so IsReadOnly needs no User
        /// to be loaded.
        /// </summary>
        private int? _userInternalId;
        private Lazy<DriversLog> _driversLog;

        /// <summary>
        /// Loads an existing expense; throws RecordNotFoundException when no UserCosts row has the
        /// id.
        /// </summary>
        internal Expense(int expenseInternalId, User user, ExpenseCollection parentExpenseCollection)
        {
            _userOwner = user;
            _parentExpenseCollection = parentExpenseCollection;

            using (DbDataReaderRow dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(ExpenseStatement, true, new DbIntParameter("ExpenseId", expenseInternalId)))
            {
                if (dataReaderRow == null)
                    throw new RecordNotFoundException();

                FillFieldsFromDataReader(dataReaderRow);
            }

            _expenseRepository = new Lazy<ExpenseRepository>(() => new ExpenseRepository()); 
        }

        /// <summary>
        /// Creates an unsaved expense with no budget. With a drivers log it is recorded for that
        /// log's user, otherwise for the owner, and it takes the owner's default sales team.
        /// </summary>
        internal Expense(CustomerActivity activity, User userOwner, DriversLog driversLog, ExpenseCollection parentExpenseCollection)
        {
            _activity = activity;
            _userOwner = userOwner;
            _parentExpenseCollection = parentExpenseCollection;
            _user = new Lazy<User>(() => driversLog != null ? driversLog.InternalUser : userOwner);
            // If the drivers log belongs to someone other than userOwner, the ids differ and the
            // new expense is read-only from the start.
            _userInternalId = driversLog != null ? (int?)driversLog.InternalUser.UserInternalId : userOwner.UserInternalId;
            _budget = new Lazy<BudgetData>(() => null);
            _originalBudget = new Lazy<Budget>(() => null);
            _budgetWithoutBudgetSpending = false;
            _expenseRepository = new Lazy<ExpenseRepository>(() => new ExpenseRepository());
            _salesTeam = new Lazy<SalesTeam>(() => userOwner.DefaultSalesTeam);
            _driversLog = new Lazy<DriversLog>(() => driversLog); 
        }

        public static CodelistItemCollection AvailableTypes
        {
            get { return _typeCollection.Value; }
        }

        public int? ExpenseInternalId { get; internal set; }

        public CodelistItem Type { get; set; }

        public DateTime? Date { get; internal set; }

        [MandatoryField]
        public decimal? Value { get; set; }

        public String ReceiptPhotoName { get; set; }

        public String Note { get; set; }

        public CustomerActivity Activity
        {
            get { return _activity; }
        }

        public SalesTeam SalesTeam
        {
            get { return _salesTeam.Value; }
        }

        public DriversLog DriversLog
        {
            get { return _driversLog.Value; }
        }

        public bool IsReadOnly
        {
            get
            {
                // Example: owner id 5 and _userInternalId 8 gives true, as does a stored budget
                // with no territory.
                return _budgetWithoutBudgetSpending ? true : !_userOwner.UserInternalId.Equals(_userInternalId);
            }
        }

        internal Budget OriginalBudget
        {
            get { return _originalBudget.Value; }
            // Replaces the lazy value outright, so the loaded original budget is never queried
            // after this.
            set { _originalBudget = new Lazy<Budget>(() => value); }
        }

        internal decimal OriginalValue { get; set; }

        /// <summary>
        /// May return a plain BudgetData or a Budget with a territory; only the latter is checked
        /// by Validate.
        /// </summary>
        public BudgetData GetBudget()
        {
            return _budget.Value;
        }

        public void SetBudget(Budget budget)
        {
            _budget = new Lazy<BudgetData>(() => budget);
        }

        /// <summary>
        /// Checks run in order: read-only, budget validation (warnings pass, errors fail),
        /// mandatory fields, deleted. Any failure throws InvalidOperationException before anything
        /// is stored.
        /// </summary>
        public ExpenseSaveResult Save()
        {
            if (IsReadOnly)
                throw new InvalidOperationException("Expense is ReadOnly.");

            if (!Validate().Result)
                throw new InvalidOperationException("Expense is invalid.");

            var tmpChecks = new CheckFields();
            if (!tmpChecks.AreMandatoryFieldsFilled(this))
                throw new InvalidOperationException("Mandatory field not filled !");

            if (_deletedItem)
                throw new InvalidOperationException("Expense is deleted !");

            var result = ExpenseSaveResult.SavedToDatabase;

             // With a cache the expense is only kept in memory, once even if saved again, until
             // ExpenseCollection.SaveCacheExpenses writes it; the caller is told the parent must
             // be saved.
             if (_parentExpenseCollection.CacheExpenses != null)
             {
                 if (!_parentExpenseCollection.CacheExpenses.Contains(this))
                     _parentExpenseCollection.CacheExpenses.Add(this);

                 result = ExpenseSaveResult.SavedToMemoryRelatedParentMustBeSaved;
             }
             else
             {
                 _expenseRepository.Value.Save(this, _userOwner);
             }

            // On both paths the expense is put at the front of the parent's items if it is not
            // there yet.
            _parentExpenseCollection.Insert(this);

            return result;
        }

        /// <summary>
        /// Adds an OverspentBudget result when the expense would exceed the budget's available
        /// amount; with no territory Budget attached nothing is checked and Result stays true.
        /// </summary>
        public ExpenseValidation Validate()
        {
            var result = new ExpenseValidation();

            Budget budget = GetBudget() as Budget;
            if ((object)budget != null)
            {                
                decimal? totalExpenses = 0;
                BudgetData budgetData;
                // With a cache, other unsaved expenses on the same budget id and territory are
                // counted together with this one, since none of them is in the stored spending
                // yet.
                if (_parentExpenseCollection.CacheExpenses != null)
                {
                    foreach (Expense expense in _parentExpenseCollection.CacheExpenses)
                    {
                        if (expense != this)
                        {
                            budgetData = expense.GetBudget();
                            if (budgetData != null && budgetData.BudgetInternalId == budget.BudgetInternalId && budget.TerritoryInternalId == ((Budget)budgetData).TerritoryInternalId)
                                totalExpenses += expense.Value;
                        }
                    }

                    totalExpenses += Value;
                }
                else
                {
                    // A null Value makes the total null; the comparison below is then false and no
                    // failure is added.
                    totalExpenses = Value;
                }

                // The original value is taken back out of spending only when the expense was
                // loaded with this same budget and territory, so an edit is not counted twice.
                decimal originalValue = OriginalBudget != null
                                        && OriginalBudget.BudgetInternalId == budget.BudgetInternalId
                                        && OriginalBudget.TerritoryInternalId == budget.TerritoryInternalId
                                            ? OriginalValue
                                            : decimal.Zero;
                // Totals are reloaded so that spending already stored is counted at its current
                // amount.
                budget.ReloadTotals();
                // Example: TotalAmount 1000, TotalSpending 700 including this expense's loaded
                // 100, and commitment 50 give 1000 - (700 - 100 + 50) = 350; a Value of 400
                // overspends by 50, a warning if overspending is allowed and an error otherwise.
                decimal availableAmount =
                    budget.TotalAmount - (budget.TotalSpending - originalValue + budget.TotalCommitment);
                if (availableAmount < totalExpenses)
                {
                    if (budget.OverspendingAllowed)
                        result.AddFailedValidation(new ExpenseBudgetValidationResult(ValidationResultType.Warning,
                                                                                     ExpenseValidationFailure.
                                                                                         OverspentBudget, budget,
                                                                                     totalExpenses.Value -
                                                                                     availableAmount));
                    else
                        result.AddFailedValidation(new ExpenseBudgetValidationResult(ValidationResultType.Error,
                                                                                     ExpenseValidationFailure.
                                                                                         OverspentBudget, budget,
                                                                                     totalExpenses.Value -
                                                                                     availableAmount));
                }
            }

            return result;
        }

        /// <summary>
        /// Mirrors Save: with a cache the expense moves from CacheExpenses to RemoveCacheExpenses
        /// for a later database delete; without one it is deleted at once, unless it was never
        /// stored.
        /// </summary>
        public ExpenseSaveResult Delete()
        {
            if (IsReadOnly)
                throw new InvalidOperationException("Expense is ReadOnly.");

            var result = ExpenseSaveResult.SavedToDatabase;

            if (_parentExpenseCollection.CacheExpenses != null)
            {
                if (_parentExpenseCollection.CacheExpenses.Contains(this))
                    _parentExpenseCollection.CacheExpenses.Remove(this);

                if (!_parentExpenseCollection.RemoveCacheExpenses.Contains(this))
                    _parentExpenseCollection.RemoveCacheExpenses.Add(this);

                result = ExpenseSaveResult.SavedToMemoryRelatedParentMustBeSaved;
            }
            else
            {
                if (ExpenseInternalId != null)
                    _expenseRepository.Value.Delete(this, _userOwner);
            }

            // Marked deleted on the cache path too, so any later Save throws.
            _deletedItem = true;
            _parentExpenseCollection.Delete(this);

            return result;
        }

        /// <summary>
        /// Fills fields from one ExpenseStatement row; a null id or value becomes 0. Only Type and
        /// Activity are built here, the rest wait behind Lazy values.
        /// </summary>
        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            ExpenseInternalId = dataReaderRow.GetIntValue("ExpenseInternalId") ?? 0;
            Date = dataReaderRow.GetDateTimeValue("Date");
            Value = dataReaderRow.GetDecimalValue("Value") ?? 0;
            ReceiptPhotoName = dataReaderRow.GetStringValue("ReceiptPhoto", true);
            Note = dataReaderRow.GetStringValue("Note", true);

            int? originalBudgetInternalId = dataReaderRow.GetIntValue("BudgetInternalId");
            int? territoryInternalId = dataReaderRow.GetIntValue("TerritoryInternalId");
        
            // Example: BudgetInternalId 4 with no BudgetSpending row sets this flag and makes the
            // expense read-only.
            _budgetWithoutBudgetSpending = originalBudgetInternalId != null && territoryInternalId == null;

            // A budget id and a territory give a Budget, a budget id alone gives a plain
            // BudgetData, and no budget id gives null.
            _budget = new Lazy<BudgetData>(() =>
                {
                    if (originalBudgetInternalId == null || territoryInternalId == null)
                     return originalBudgetInternalId == null ? null : new BudgetData(((int)originalBudgetInternalId));

                    return new Budget((int) originalBudgetInternalId, (int) territoryInternalId);
                });

            _originalBudget = new Lazy<Budget>(() =>
            {
                if (originalBudgetInternalId == null || territoryInternalId == null)
                    return null;

                return new Budget((int)originalBudgetInternalId, (int)territoryInternalId);
            });

            // Same stored amount as Value, kept so that a later edit to Value can be checked
            // against the spending already booked.
            OriginalValue = dataReaderRow.GetDecimalValue("Value") ?? 0;

            int? typeInternalId = dataReaderRow.GetIntValue("TypeInternalId");
            Type = typeInternalId != null
                       ? CodelistItemCollection.GetCodelistItem(CodelistItemId.ExpenseType, (int) typeInternalId)
                       : null;

            int? activityId = dataReaderRow.GetIntValue("ActivityId");
            _activity = activityId != null ? new CustomerActivity((int)activityId) : null;

            int? salesTeamId = dataReaderRow.GetIntValue("SalesTeamId");
            _salesTeam = new Lazy<SalesTeam>(() =>
            {
                if (salesTeamId == null)
                    return null;

                return new SalesTeam((int)salesTeamId);
            });

            _userInternalId = dataReaderRow.GetIntValue("UserId");
            // Reads _userInternalId when first evaluated, not when the Lazy is created.
            _user = new Lazy<User>(() =>
            {
                if (_userInternalId == null)
                    return null;

                return new User((int) _userInternalId);
            });

            int? driversLogId = dataReaderRow.GetIntValue("DriversLogId");
            // Needs _user, so resolving DriversLog also loads the user; it then loads every
            // drivers log of that user and picks the one with the stored id, or gives null when
            // either id is missing.
            _driversLog = new Lazy<DriversLog>(() =>
            {
                DriversLog driversLog = null;

                if (_user.Value != null && driversLogId != null)
                {
                    var driversLogCollection = new DriversLogCollection(_user.Value);
                    driversLogCollection.LoadItems();
                    driversLog = driversLogCollection.GetDriversLog((int)driversLogId);
                }

                return driversLog;
            }); 
        }
    }
}
