/*
 * Writes expenses to the UserCosts table and keeps budget spending in step with them. Save
 * collects the optional foreign ids first. Then, inside a transaction delegate, it inserts a new
 * row or updates an existing one, updates budget spending and records the saved value and budget
 * as the new originals. Delete removes the budget spending and then the expense row, also inside a
 * transaction delegate. Whether an expense is new is decided only by a null ExpenseInternalId.
 */
using System;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Budgets.Repository;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.WorkingDay;

namespace Ixritec.BusinessLayer.Expenses.Repository
{
    internal class ExpenseRepository
    {
        private const string InsertExpenseStatement = @"
         insert into UserCosts(
            UC_ID, 
            UC_Type, 
            UC_Date, 
            UC_Cost, 
            UC_ReceiptPhoto_StorageFileName, 
            USR_ID, 
            ST_ID, 
            APP_ID, 
            CB_ID,
            UC_Note,
            BUD_ID,
            TRIP_ID)
         values (
            @expenseId,
            @type,
            @date,
            @cost,
            @photo,
            @userId,
            @salesTeamId,
            @activityId,
            @driversLogId,
            @note,
            @budgetId,
            @tripId)";

        /// <summary>
        /// An update changes only type, cost, photo, note and budget. Date, user, sales team,
        /// activity, driver's log and trip keep their inserted values.
        /// </summary>
        private const string UpdateExpenseStatement = @"
         update UserCosts
            set UC_Type = @type, 
                UC_Cost = @cost, 
                UC_ReceiptPhoto_StorageFileName = @photo,  
                UC_Note = @note,
                BUD_ID = @budgetId
         where UC_ID = @expenseId";

        private const string DeleteExpenseStatement = @"
         delete 
           from UserCosts
          where UserCosts.UC_ID = @expenseId";

        /// <summary>
        /// Optional links become null ids when the related object is missing, so the SQL parameters
        /// get null for them.
        /// </summary>
        internal void Save(Expense expense, Users.User user)
        {
            int? typeInternalId = null;
            if (expense.Type != null)
            {
                typeInternalId = expense.Type.CodelistItemInternalId;
            }

            int? tripId = null;
            // The running trip is looked up on every save, but tripId is written only by the
            // insert branch. Editing an expense never moves it to a different trip.
            var actualTrip = new TripPresenter().GetActualRunningTrip(user);
            if (actualTrip != null)
            {
                tripId = actualTrip.TripInternalId;
            }

            int? activityInternalId = null;
            if (expense.Activity != null)
            {
                activityInternalId = expense.Activity.GetActivityInternalId();
            }

            int? driversLogInternalId = null;
            if (expense.DriversLog != null)
            {
                driversLogInternalId = expense.DriversLog.InternalDriversLogId;
            }

            DatabaseContext.Current.Database.ExecuteWithinTransaction(delegate
                {
                    // The as cast yields null when GetBudget returns anything other than a Budget,
                    // and budgetId is then written as null.
                    Budget budget = expense.GetBudget() as Budget;
                    if (expense.ExpenseInternalId == null)
                    {
                        // The id is generated from the user's device and assigned to the expense
                        // before the insert. From then on the expense counts as saved, and later
                        // calls to Save update it.
                        var idGenerator = new DatabaseIdGenerator(user.Device);
                        expense.ExpenseInternalId = idGenerator.GenerateTabId(DatabaseTable.Expense);

                        if(expense.DriversLog != null)
                        {
                            if (expense.DriversLog.InternalDate.HasValue)
                            {
                                DateTime currentTime = CurrentDateTime.Instance.Get();
                                // This keeps the driver's log day but uses the current time of
                                // day, truncated to whole seconds. For example, with the current
                                // time 14:05:09.750, the expense date becomes the log's date at
                                // 14:05:09.
                                expense.Date = expense.DriversLog.InternalDate.Value.Date.AddHours(currentTime.Hour).AddMinutes(currentTime.Minute).AddSeconds(currentTime.Second);
                            }
                            else
                            {
                                // A driver's log with no date falls back to the current date and
                                // time, just like an expense without a log.
                                expense.Date = CurrentDateTime.Instance.Get();
                            }
                        }
                        else
                        {
                            expense.Date = CurrentDateTime.Instance.Get();
                        }

                        DatabaseContext.Current.Database.ExecuteNonQuery(InsertExpenseStatement, false
                                                                     , new DbIntParameter("expenseId", expense.ExpenseInternalId)
                                                                     , new DbIntParameter("type", typeInternalId)
                                                                     , new DbDateTimeParameter("date", expense.Date)
                                                                     , new DbDecimalParameter("cost", expense.Value)
                                                                     , new DbStringParameter("photo", expense.ReceiptPhotoName, true)
                                                                     , new DbIntParameter("userId", user.UserInternalId)
                                                                     , new DbIntParameter("salesTeamId", user.DefaultSalesTeam.SalesTeamInternalId)
                                                                     , new DbIntParameter("activityId", activityInternalId)
                                                                     , new DbIntParameter("tripId", tripId)
                                                                     , new DbIntParameter("driversLogId", driversLogInternalId)
                                                                     , new DbStringParameter("note", expense.Note, true)
                                                                     , new DbIntParameter("budgetId", budget?.BudgetInternalId));
                        }
                        else
                        {
                            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateExpenseStatement, false
                                                                             , new DbIntParameter("type", typeInternalId)
                                                                             , new DbDecimalParameter("cost", expense.Value)
                                                                             , new DbStringParameter("photo", expense.ReceiptPhotoName, true)
                                                                             , new DbStringParameter("note", expense.Note, true)
                                                                             , new DbIntParameter("expenseId", expense.ExpenseInternalId)
                                                                             , new DbIntParameter("budgetId", budget?.BudgetInternalId));
                        }
                        
                        // This runs after the row is written but before OriginalValue and
                        // OriginalBudget are overwritten. InsertUpdateBudgetSpending therefore
                        // still sees the values from the previous save.
                        var spendingRepository = new BudgetSpendingRepository();
                        spendingRepository.InsertUpdateBudgetSpending(expense, user);

                        // A null Value is stored as 0 in OriginalValue.
                        expense.OriginalValue = expense.Value.GetValueOrDefault();
                        expense.OriginalBudget = budget;
                    });
                }

        /// <summary>
        /// The user parameter is not read in this method.
        /// </summary>
        internal void Delete(Expense expense, Users.User user)
        {
            DatabaseContext.Current.Database.ExecuteWithinTransaction(delegate
                {
                    // The budget spending is removed before the expense row, inside the same
                    // transaction delegate.
                    var spendingRepository = new BudgetSpendingRepository();
                    spendingRepository.DeleteBudgetSpending(expense);

                    DatabaseContext.Current.Database.ExecuteNonQuery(DeleteExpenseStatement, false
                                                                 , new DbIntParameter("expenseId", expense.ExpenseInternalId));
                });
        }
    }
}
