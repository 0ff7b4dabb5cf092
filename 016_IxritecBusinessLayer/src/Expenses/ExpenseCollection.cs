/*
 * Lists the expenses of one user or of one drivers log from UserCosts, newest first, and creates
 * new Expense objects bound to itself. For a new or in-progress drivers log it keeps CacheExpenses
 * and RemoveCacheExpenses lists, so Expense.Save and Delete only change memory until
 * SaveCacheExpenses writes them. Load hands back a cached instance when one exists, so the cache,
 * the listed items and any edits share one object per expense.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Cars;
using Ixritec.BusinessLayer.Expenses.Repository;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Expenses
{
    public class ExpenseCollection : BusinessObjectCollection<int, Expense>
    {
        private const string OnlyUserStatement =
        @"
         and (UserCosts.USR_ID = @userId)";

        private const string OnlyDriversLogStatement =
        @"
         and (UserCosts.CB_ID = @cbId)";

        private readonly User _userOwner;
        private readonly DriversLog _driversLog;

        /// <summary>
        /// Limits rows to the user's expenses. This constructor never creates cache lists, so saves
        /// from this collection go straight to the database.
        /// </summary>
        internal ExpenseCollection(User user)
            : base("UC_ID", "UserCosts", OnlyUserStatement, new DbIntParameter("userId", user.UserInternalId))
        {
            SetItemsOrder(new SortingDescription("datetime(UC_Date,'localtime')", SortingDirection.Descending));
            _userOwner = user;
            _driversLog = null;
        }

        /// <summary>
        /// driversLog must not be null, since its id is read to build the condition.
        /// </summary>
        internal ExpenseCollection(DriversLog driversLog, User user)
            : base("UC_ID", "UserCosts")
        {
            SetDefaultConditionForDriversLog(driversLog);
            SetItemsOrder(new SortingDescription("datetime(UC_Date,'localtime')", SortingDirection.Descending));
            _userOwner = user;
            _driversLog = driversLog;
        }

        internal List<Expense> CacheExpenses { get; private set; }
        internal List<Expense> RemoveCacheExpenses { get; private set; }

        /// <summary>
        /// Loaded expenses not yet cached join the cache, so Validate sums over them too.
        /// </summary>
        public override IEnumerable<int> LoadItems()
        {
            IEnumerable<int> result = base.LoadItems();
            if (CacheExpenses != null)
            {
                foreach (Expense expense in this)
                {
                    if (!CacheExpenses.Contains(expense))
                    {
                        CacheExpenses.Add(expense);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// With a cache, every expense of the drivers log is first loaded unfiltered into the
        /// cache, so budget checks also see expenses the filter hides; the filtered items are
        /// loaded last and returned.
        /// </summary>
        public IEnumerable<int> LoadItems(ExpenseCollectionFilterBuilder expenseCollectionFilterBuilder)
        {
            if (CacheExpenses != null)
            { 
                base.LoadItems();
                foreach (Expense expense in this)
                {
                    if (!CacheExpenses.Contains(expense))
                    {
                        CacheExpenses.Add(expense);
                    }
                }
            }
        
            return base.LoadItems(expenseCollectionFilterBuilder); 
        }

        public Expense GetExpense(int expenseInternalId)
        {
            return GetObjectByInternalId(expenseInternalId);
        }

        public Expense GetExpenseAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        public Expense AddExpense()
        {
            return new Expense(null, _userOwner, _driversLog, this);
        }

        public Expense AddExpense(CustomerActivity activity)
        {
            return new Expense(activity, _userOwner, _driversLog, this);
        }

        /// <summary>
        /// Clearing CacheExpenses first makes each Save and Delete take its database path. Only
        /// collections built for a drivers log can have a cache, so _driversLog is set whenever
        /// this branch runs.
        /// </summary>
        internal void SaveCacheExpenses()
        {
            if (CacheExpenses != null)
            {
                var expenses = CacheExpenses;
                CacheExpenses = null;

                foreach (Expense expense in expenses)
                {
                    expense.Save();
                }

                foreach (Expense expense in RemoveCacheExpenses)
                {
                    expense.Delete();
                }

                // Rebuilds the condition and replaces RemoveCacheExpenses, empty or null by the
                // log's kind; the saved expenses are then restored as the cache.
                SetDefaultConditionForDriversLog(_driversLog);    

                CacheExpenses = expenses;
            }
        }

        /// <summary>
        /// Adds the expense once and moves it to index 0, ahead of the date order.
        /// </summary>
        internal void Insert(Expense expense)
        {
            if (!this.Contains(expense))
            {
                InsertItem(expense);
                MoveItem(expense, 0);
            }
        }

        internal void Delete(Expense expense)
        {
            DeleteItem(expense);
        }

        private void SetDefaultConditionForDriversLog(DriversLog driversLog)
        {
            if (driversLog is NewDriversLog || driversLog is InProgressDriversLog)
            {
                CacheExpenses = new List<Expense>();
                RemoveCacheExpenses = new List<Expense>();
            }
            else
            {
                CacheExpenses = null;
                RemoveCacheExpenses = null;
            }
            ClearDefaultCondition();
            AddDefaultCondition(OnlyDriversLogStatement, new DbIntParameter("cbId", driversLog.InternalDriversLogId));
        }

        protected override Expense Load(int primaryKey)
        {
            // A reload hands back the cached instance, so the cache never holds two of one expense.
            return CacheExpenses?.FirstOrDefault(x => x.ExpenseInternalId == primaryKey) ?? new Expense(primaryKey, _userOwner, this);
        }
    }
}
