/*
 * Keeps the BudgetSpending table and the BudgetTerritoryAssignment running total
 * (BTA_TotalSpending) in step when expenses, orders, compensations, commitment settlements and
 * payment items are booked against a budget or removed from it. Every write follows the same
 * pattern: call ReloadTotals on the budget object, shift its TotalSpending by the amount, insert
 * or delete the BudgetSpending rows, then write the new total back for the budget and territory
 * pair. Each BudgetSpending row is tied to its source by its own column set: UC_ID, Order_ORD_TID,
 * COM_ID, the Compensation pair or the PaymentItem pairs. The delete statements find rows by that
 * same set. Payment bookings and reversals also settle or revert commitments through the
 * BudgetCommitmentRepository held by the instance.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Documents.Compensations;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Expenses;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Payments;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Budgets.Repository
{
   /// <summary>
   /// Internal repository with no public surface. Each public-facing method opens its own
   /// DatabaseIdGenerator from a user's device, except the order insert, which takes one from the
   /// caller.
   /// </summary>
   internal class BudgetSpendingRepository
   {
      #region Consts

      /// <summary>
      /// Row created when a commitment is settled. Only COM_ID is set among the source columns.
      /// </summary>
      private const string InsertBudgetSpendingFromCommitmentStatement = @"
         insert into BudgetSpending(
            BS_ID, 
            BUD_ID, 
            TER_ID, 
            USR_ID,
            BS_Amount,  
            COM_ID)
         values (
            @budgetSpendingId,
            @budgetId,
            @territoryId,
            @userId,
            @amount,
            @comId)";

      /// <summary>
      /// Row created for an order draft. The source is stored in Order_ORD_TID, which is also the
      /// key DeleteOrderBudgetSpendingStatement uses to remove every row of an order at once.
      /// </summary>
      private const string InsertBudgetSpendingFromOrderStatement = @"
         insert into BudgetSpending(
            BS_ID, 
            BUD_ID, 
            TER_ID, 
            USR_ID,
            BS_Amount,  
            Order_ORD_TID)
         values (
            @budgetSpendingId,
            @budgetId,
            @territoryId,
            @userId,
            @amount,
            @orderId)";

      /// <summary>
      /// Row created for an expense. UC_ID carries the expense id, and the update and delete
      /// statements below also match on it, so one expense should own at most one row.
      /// </summary>
      private const string InsertBudgetSpendingFromExpenseStatement = @"
         insert into BudgetSpending(
            BS_ID, 
            BUD_ID, 
            TER_ID,
            USR_ID, 
            BS_Amount,  
            UC_ID)
         values (
            @budgetSpendingId,
            @budgetId,
            @territoryId,
            @userId,
            @amount,
            @userCostId)";

      /// <summary>
      /// Row created for a compensation or compensated item. The draft id and item id form a pair,
      /// and the existence check and delete statement match on that same pair.
      /// </summary>
      private const string InsertBudgetSpendingFromCompensationStatement = @"
         insert into BudgetSpending(
            BS_ID, 
            BUD_ID, 
            TER_ID, 
            USR_ID,
            BS_Amount,  
            Compensation_ORD_TID,
            Compensation_ORDR_ID)
         values (
            @budgetSpendingId,
            @budgetId,
            @territoryId,
            @userId,
            @amount,
            @compensationId,
            @compensationItemId)";

      /// <summary>
      /// Row created for a payment item. Booking sheet items fill the BSO pair and order or
      /// compensated items fill the ORD pair. The other pair is left null, and COM_ID is null when
      /// no commitment is involved.
      /// </summary>
      private const string InsertBudgetSpendingFromPaymentItemStatement = @"
         insert into BudgetSpending(
            BS_ID, 
            BUD_ID, 
            TER_ID, 
            USR_ID,
            BS_Amount,
            COM_ID,  
            PaymentItemBSO_PMT_ID,
            PaymentItemBSO_PMTI_ID,            
            PaymentItemORD_PMT_ID,
            PaymentItemORD_PMTI_ID)
         values (
            @budgetSpendingId,
            @budgetId,
            @territoryId,
            @userId,
            @amount,
            @commitmentId,
            @paymentItemBsoId,
            @paymentItemBsoItemId,
            @paymentItemOrdId,
            @paymentItemOrdItemId)";

      /// <summary>
      /// Overwrites the stored amount of an expense's row in place. It is used only when the
      /// expense keeps the same budget and territory.
      /// </summary>
      private const string UpdateBudgetSpendingStatement = @"
         update BudgetSpending
            set BS_Amount = @totalSpending
         where UC_ID = @userCostId";

      private const string DeleteExpenseBudgetSpendingStatement = @"
         delete from BudgetSpending
          where BudgetSpending.UC_ID = @userCostId";

      /// <summary>
      /// Writes an absolute total, not a delta. The caller must have computed the full new value in
      /// memory first.
      /// </summary>
      private const string UpdateBudgetTerritoryAsssignmentSpendingStatement = @"
         update BudgetTerritoryAssignment
            set BTA_TotalSpending = @totalSpending
         where BUD_ID = @budgetId 
           and TER_ID = @territoryId";

      private const string DeleteOrderBudgetSpendingStatement = @"
         delete from BudgetSpending
          where BudgetSpending.Order_ORD_TID = @ordTid";

      /// <summary>
      /// Existence probe. The compensation delete relies on it so that only items that actually
      /// have a spending row reduce the total.
      /// </summary>
      private const string CompensationBudgetSpendingStatement = @"
         select 1
           from BudgetSpending
          where BudgetSpending.Compensation_ORD_TID = @ordTid
            and BudgetSpending.Compensation_ORDR_ID = @ordrId";

      private const string DeleteCompensationBudgetSpendingStatement = @"
         delete from BudgetSpending
         where BudgetSpending.Compensation_ORD_TID = @ordTid
           and BudgetSpending.Compensation_ORDR_ID = @ordrId";

      /// <summary>
      /// Each of the two payment deletes matches on its own column pair. A delete run against the
      /// wrong pair would match nothing.
      /// </summary>
      private const string DeletePaymentBsoBudgetSpendingStatement = @"
         delete from BudgetSpending
         where BudgetSpending.PaymentItemBSO_PMT_ID = @bsoPmtId
           and BudgetSpending.PaymentItemBSO_PMTI_ID = @bsoPmtiId";

      private const string DeletePaymentOrderBudgetSpendingStatement = @"
         delete from BudgetSpending
         where BudgetSpending.PaymentItemORD_PMT_ID = @ordPmtId
           and BudgetSpending.PaymentItemORD_PMTI_ID = @ordPmtiId";

      #endregion

      /// <summary>
      /// Used to settle commitments when payment items are booked and to revert them when a
      /// historical payment is deleted.
      /// </summary>
      private readonly BudgetCommitmentRepository _budgetCommitmentRepository;

      internal BudgetSpendingRepository()
      {
         _budgetCommitmentRepository = new BudgetCommitmentRepository();
      }

      /// <summary>
      /// Chooses one of four cases by comparing the expense's current budget with OriginalBudget.
      /// Same budget and territory: update the amount. New budget only: insert. Budget cleared:
      /// delete. Budget changed: delete then insert. When both are null nothing is written.
      /// Expense.Value may be null: totals treat it as zero through GetValueOrDefault, but the
      /// nullable value itself is passed as the row amount.
      /// </summary>
      internal void InsertUpdateBudgetSpending(Expense expense, User user)
      {
         var budget = expense.GetBudget() as Budget;
         
         //update existing
         if (budget != null && expense.OriginalBudget != null && budget.BudgetInternalId == expense.OriginalBudget.BudgetInternalId
                            && budget.TerritoryInternalId == expense.OriginalBudget.TerritoryInternalId)
         {
            // Only the difference is applied to the total, because the old amount is already
            // counted in it. For example, an OriginalValue of 40 changed to 55 adds 15; changed to
            // 30 it subtracts 10.
            budget.ReloadTotals();
            budget.TotalSpending += expense.Value.GetValueOrDefault() - expense.OriginalValue;

            // The row amount is set to the full new value, while the territory total gets the
            // delta computed above.
            DatabaseContext.Current.Database
               .ExecuteNonQuery(UpdateBudgetSpendingStatement,
                                false,
                                new DbDecimalParameter("totalSpending", expense.Value),
                                new DbIntParameter("userCostId", expense.ExpenseInternalId));

            DatabaseContext.Current.Database
               .ExecuteNonQuery(UpdateBudgetTerritoryAsssignmentSpendingStatement,
                                false,
                                new DbDecimalParameter("totalSpending", budget.TotalSpending), 
                                new DbIntParameter("budgetId", budget.BudgetInternalId),
                                new DbIntParameter("territoryId", budget.TerritoryInternalId));
         }
         //insert new
         else if (budget != null && expense.OriginalBudget == null)
         {
            // A fresh id is needed only in the insert paths. The update path reuses the existing
            // row found by UC_ID.
            var databaseIdGenerator = new DatabaseIdGenerator(user.Device);
            var generatedBudgetSpendingId = databaseIdGenerator.GenerateTabId(DatabaseTable.BudgetSpending);            

            budget.ReloadTotals();
            // The full value is added, since this expense was not counted in any budget before.
            budget.TotalSpending += expense.Value.GetValueOrDefault();
            
            DatabaseContext.Current.Database
               .ExecuteNonQuery(InsertBudgetSpendingFromExpenseStatement,
                                false,
                                new DbIntParameter("budgetSpendingId", generatedBudgetSpendingId),
                                new DbIntParameter("budgetId", budget.BudgetInternalId),
                                new DbIntParameter("territoryId", budget.TerritoryInternalId),
                                new DbIntParameter("userId", user.UserInternalId),
                                new DbDecimalParameter("amount", expense.Value),
                                new DbIntParameter("userCostId", expense.ExpenseInternalId));

            DatabaseContext.Current.Database
              .ExecuteNonQuery(UpdateBudgetTerritoryAsssignmentSpendingStatement,
                               false,
                               new DbDecimalParameter("totalSpending", budget.TotalSpending),
                               new DbIntParameter("budgetId", budget.BudgetInternalId),
                               new DbIntParameter("territoryId", budget.TerritoryInternalId));
         }
         //delete
         else if (budget == null && expense.OriginalBudget != null)
         {
            // Removal goes through the shared helper, which subtracts OriginalValue from the
            // original budget's total.
            DeleteBudgetSpending(expense);
         }
         //update - delete - insert
         else if (budget != null && expense.OriginalBudget != null)
         {
            // This branch is reached only when both budgets are set and the first condition
            // failed, so the budget or territory ids differ here.
            if (budget.BudgetInternalId != expense.OriginalBudget.BudgetInternalId
               || budget.TerritoryInternalId != expense.OriginalBudget.TerritoryInternalId)
            {
               //delete
               DeleteBudgetSpending(expense);

               //insert
               var databaseIdGenerator = new DatabaseIdGenerator(user.Device);
               var generatedBudgetSpendingId = databaseIdGenerator.GenerateTabId(DatabaseTable.BudgetSpending);

               budget.ReloadTotals();
               // The new budget receives the whole current value, independent of the amount just
               // removed from the original budget.
               budget.TotalSpending += expense.Value.GetValueOrDefault();

               DatabaseContext.Current.Database
                  .ExecuteNonQuery(InsertBudgetSpendingFromExpenseStatement,
                                   false,
                                   new DbIntParameter("budgetSpendingId", generatedBudgetSpendingId),
                                   new DbIntParameter("budgetId", budget.BudgetInternalId),
                                   new DbIntParameter("territoryId", budget.TerritoryInternalId),
                                   new DbIntParameter("userId", user.UserInternalId),
                                   new DbDecimalParameter("amount", expense.Value),
                                   new DbIntParameter("userCostId", expense.ExpenseInternalId));
               
               DatabaseContext.Current.Database
                 .ExecuteNonQuery(UpdateBudgetTerritoryAsssignmentSpendingStatement,
                                  false,
                                  new DbDecimalParameter("totalSpending", budget.TotalSpending),
                                  new DbIntParameter("budgetId", budget.BudgetInternalId),
                                  new DbIntParameter("territoryId", budget.TerritoryInternalId));
            }
         }
      }

      /// <summary>
      /// Does nothing when the expense has no OriginalBudget. Otherwise it removes the expense's
      /// row by UC_ID and lowers the original budget's total by OriginalValue, the amount recorded
      /// when the row was written. It does not use the current Value. Callers include the delete
      /// and move branches above.
      /// </summary>
      internal void DeleteBudgetSpending(Expense expense)
      {
         if (expense.OriginalBudget != null)
         {
            expense.OriginalBudget.ReloadTotals();
            expense.OriginalBudget.TotalSpending -= expense.OriginalValue;

            DatabaseContext.Current.Database
               .ExecuteNonQuery(DeleteExpenseBudgetSpendingStatement,
                                false,
                                new DbIntParameter("userCostId", expense.ExpenseInternalId));

            DatabaseContext.Current.Database
               .ExecuteNonQuery(UpdateBudgetTerritoryAsssignmentSpendingStatement,
                                false,
                                new DbDecimalParameter("totalSpending", expense.OriginalBudget.TotalSpending),
                                new DbIntParameter("budgetId", expense.OriginalBudget.BudgetInternalId),
                                new DbIntParameter("territoryId", expense.OriginalBudget.TerritoryInternalId));
         }
      }

      /// <summary>
      /// Writes one row per budget spending of the draft, all tied to the draft's OrderInternalId.
      /// The id generator comes from the caller, so ids can be drawn from one generator across a
      /// larger save. An empty spending list writes nothing.
      /// </summary>
      internal void InsertBudgetSpending(OrderDraft orderDraft, DatabaseIdGenerator databaseIdGenerator)
      {
         var budgetSpendings = orderDraft.GetBudgetSpendings(false);
         budgetSpendings.LoadItems();

         foreach (var budgetSpending in budgetSpendings)
         {
            // A new id is drawn for every spending inside the loop, so each row gets its own key.
            var generatedBudgetSpendingId = databaseIdGenerator.GenerateTabId(DatabaseTable.BudgetSpending);
            
            DatabaseContext.Current.Database
               .ExecuteNonQuery(InsertBudgetSpendingFromOrderStatement,
                                false,
                                new DbIntParameter("budgetSpendingId", generatedBudgetSpendingId),
                                new DbIntParameter("budgetId", budgetSpending.Budget.BudgetInternalId),
                                new DbIntParameter("territoryId", budgetSpending.Budget.TerritoryInternalId),
                                new DbIntParameter("userId", orderDraft.User.UserInternalId),
                                new DbDecimalParameter("amount", budgetSpending.Amount),
                                new DbIntParameter("orderId", orderDraft.OrderInternalId));

            budgetSpending.Budget.ReloadTotals();
            // Totals are adjusted per spending. Two spendings on the same budget and territory
            // each reload and add their own amount, so the last write holds both increments only
            // if ReloadTotals returns the value written by the previous iteration.
            budgetSpending.Budget.TotalSpending += budgetSpending.Amount;

            DatabaseContext.Current.Database
               .ExecuteNonQuery(UpdateBudgetTerritoryAsssignmentSpendingStatement,
                                true,
                                new DbDecimalParameter("totalSpending", budgetSpending.Budget.TotalSpending),
                                new DbIntParameter("budgetId", budgetSpending.Budget.BudgetInternalId),
                                new DbIntParameter("territoryId", budgetSpending.Budget.TerritoryInternalId));
         }
      }

      /// <summary>
      /// Reverses InsertBudgetSpending for an order. Each spending's amount is subtracted from its
      /// territory total, then a single statement removes all of the order's rows by Order_ORD_TID.
      /// </summary>
      internal void DeleteBudgetSpending(FinalOrder finalOrder)
      {
         var budgetSpendings = finalOrder.GetBudgetSpendings();
         // The spendings are loaded before the delete statement below runs, so the amounts to
         // subtract are read while the rows still exist.
         budgetSpendings.LoadItems();

         foreach (var budgetSpending in budgetSpendings)
         {
            budgetSpending.Budget.ReloadTotals();
            budgetSpending.Budget.TotalSpending -= budgetSpending.Amount;

            DatabaseContext.Current.Database
               .ExecuteNonQuery(UpdateBudgetTerritoryAsssignmentSpendingStatement,
                                true,
                                new DbDecimalParameter("totalSpending", budgetSpending.Budget.TotalSpending),
                                new DbIntParameter("budgetId", budgetSpending.Budget.BudgetInternalId),
                                new DbIntParameter("territoryId", budgetSpending.Budget.TerritoryInternalId));
         }

         // One delete covers every row of the order, so it sits outside the loop and runs even
         // when the loaded collection is empty.
         DatabaseContext.Current.Database
            .ExecuteNonQuery(DeleteOrderBudgetSpendingStatement,
                             true,
                             new DbIntParameter("ordTid", finalOrder.OrderInternalId));
      }

      /// <summary>
      /// Books a compensated item against its budget. Items without a budget are skipped entirely,
      /// which is why the matching delete first checks that a row exists. The row is keyed by the
      /// draft id plus CompensatedItemInternalId.
      /// </summary>
      internal void InsertBudgetSpending(EditableCompensatedItem compensatedItem, CompensationDraft compensationDraft)
      {
         if (compensatedItem.Budget != null)
         {
            var databaseIdGenerator = new DatabaseIdGenerator(compensationDraft.User.Device);
            var generatedBudgetSpendingId = databaseIdGenerator.GenerateTabId(DatabaseTable.BudgetSpending);

            DatabaseContext.Current.Database
               .ExecuteNonQuery(InsertBudgetSpendingFromCompensationStatement,
                                false,
                                new DbIntParameter("budgetSpendingId", generatedBudgetSpendingId),
                                new DbIntParameter("budgetId", compensatedItem.Budget.BudgetInternalId),
                                new DbIntParameter("territoryId", compensatedItem.Budget.TerritoryInternalId),
                                new DbIntParameter("userId", compensationDraft.User.UserInternalId),
                                new DbDecimalParameter("amount", compensatedItem.Value),
                                new DbIntParameter("compensationId", compensationDraft.CompensationDraftInternalId),
                                new DbIntParameter("compensationItemId", compensatedItem.CompensatedItemInternalId));

            compensatedItem.Budget.ReloadTotals();
            // Value is added as stored. For example, an item value of -20 lowers the territory
            // total by 20.
            compensatedItem.Budget.TotalSpending += compensatedItem.Value;

            DatabaseContext.Current.Database
               .ExecuteNonQuery(UpdateBudgetTerritoryAsssignmentSpendingStatement,
                                true,
                                new DbDecimalParameter("totalSpending", compensatedItem.Budget.TotalSpending),
                                new DbIntParameter("budgetId", compensatedItem.Budget.BudgetInternalId),
                                new DbIntParameter("territoryId", compensatedItem.Budget.TerritoryInternalId));
         }
      }

      /// <summary>
      /// Same steps as the compensated-item overload, for a compensation item, keyed by
      /// CompensationItemInternalId. Both item kinds share the Compensation_ORD_TID/ORDR_ID
      /// columns.
      /// </summary>
      internal void InsertBudgetSpending(EditableCompensationItem compensationItem, CompensationDraft compensationDraft)
      {
         if (compensationItem.Budget != null)
         {
            var databaseIdGenerator = new DatabaseIdGenerator(compensationDraft.User.Device);
            var generatedBudgetSpendingId = databaseIdGenerator.GenerateTabId(DatabaseTable.BudgetSpending);
            DatabaseContext.Current.Database
               .ExecuteNonQuery(InsertBudgetSpendingFromCompensationStatement,
                                false,
                                new DbIntParameter("budgetSpendingId", generatedBudgetSpendingId),
                                new DbIntParameter("budgetId", compensationItem.Budget.BudgetInternalId),
                                new DbIntParameter("territoryId", compensationItem.Budget.TerritoryInternalId),
                                new DbIntParameter("userId", compensationDraft.User.UserInternalId),
                                new DbDecimalParameter("amount", compensationItem.Value),
                                new DbIntParameter("compensationId", compensationDraft.CompensationDraftInternalId),
                                new DbIntParameter("compensationItemId", compensationItem.CompensationItemInternalId));

            compensationItem.Budget.ReloadTotals();
            compensationItem.Budget.TotalSpending += compensationItem.Value;

            DatabaseContext.Current.Database
               .ExecuteNonQuery(UpdateBudgetTerritoryAsssignmentSpendingStatement,
                                true,
                                new DbDecimalParameter("totalSpending", compensationItem.Budget.TotalSpending),
                                new DbIntParameter("budgetId", compensationItem.Budget.BudgetInternalId),
                                new DbIntParameter("territoryId", compensationItem.Budget.TerritoryInternalId));
         }
      }

      /// <summary>
      /// Reverses both compensation insert paths. Compensation items and compensated items are
      /// handled in two loops, and only items with a BudgetTerritoryAssignment are considered.
      /// Totals are adjusted on that assignment object, not on a Budget.
      /// </summary>
      internal void DeleteBudgetSpending(FinalCompensation finalCompensation)
      {
         var compensationItems = new ReadOnlyCompensationItemCollection(finalCompensation);
         compensationItems.LoadItems();

         foreach (var compensationItem in compensationItems.Where(x => x.BudgetTerritoryAssignment != null))
         {
            // The probe is disposed by the using block. A null result means no spending row was
            // ever written for this item, so neither the delete nor the total change runs.
            using (var row = DatabaseContext.Current.Database
               .ExecuteQueryTopOne(CompensationBudgetSpendingStatement, true,
                                   new DbIntParameter("ordTid", finalCompensation.CompensationInternalId),
                                   new DbIntParameter("ordrId", compensationItem.CompensationItemInternalId)))
            {
               if (row != null)
               {
                  DatabaseContext.Current.Database
                     .ExecuteNonQuery(DeleteCompensationBudgetSpendingStatement,
                                      true,
                                      new DbIntParameter("ordTid", finalCompensation.CompensationInternalId),
                                      new DbIntParameter("ordrId", compensationItem.CompensationItemInternalId));

                  compensationItem.BudgetTerritoryAssignment.ReloadTotals();
                  // The same item Value that the insert added is subtracted, so the total returns
                  // to its earlier level as long as the value has not changed since booking.
                  compensationItem.BudgetTerritoryAssignment.TotalSpending -= compensationItem.Value;

                  DatabaseContext.Current.Database
                     .ExecuteNonQuery(UpdateBudgetTerritoryAsssignmentSpendingStatement,
                                      true,
                                      new DbDecimalParameter("totalSpending", compensationItem.BudgetTerritoryAssignment.TotalSpending),
                                      new DbIntParameter("budgetId", compensationItem.BudgetTerritoryAssignment.BudgetInternalId),
                                      new DbIntParameter("territoryId", compensationItem.BudgetTerritoryAssignment.TerritoryInternalId));
               }
            }
         }

         // The second loop uses the same id columns, with CompensatedItemInternalId in the ORDR_ID
         // position.
         var compensatedItems = new ReadOnlyCompensatedItemCollection(finalCompensation);
         compensatedItems.LoadItems();

         foreach (var compensatedItem in compensatedItems.Where(x => x.BudgetTerritoryAssignment != null))
         {
            using (var row = DatabaseContext.Current.Database
               .ExecuteQueryTopOne(CompensationBudgetSpendingStatement, true,
                                   new DbIntParameter("ordTid", finalCompensation.CompensationInternalId),
                                   new DbIntParameter("ordrId", compensatedItem.CompensatedItemInternalId)))
            {
               if (row != null)
               {
                  DatabaseContext.Current.Database
                     .ExecuteNonQuery(DeleteCompensationBudgetSpendingStatement,
                                      true,
                                      new DbIntParameter("ordTid", finalCompensation.CompensationInternalId),
                                      new DbIntParameter("ordrId", compensatedItem.CompensatedItemInternalId));

                  compensatedItem.BudgetTerritoryAssignment.ReloadTotals();
                  compensatedItem.BudgetTerritoryAssignment.TotalSpending -= compensatedItem.Value;

                  DatabaseContext.Current.Database
                     .ExecuteNonQuery(UpdateBudgetTerritoryAsssignmentSpendingStatement,
                                      true,
                                      new DbDecimalParameter("totalSpending", compensatedItem.BudgetTerritoryAssignment.TotalSpending),
                                      new DbIntParameter("budgetId", compensatedItem.BudgetTerritoryAssignment.BudgetInternalId),
                                      new DbIntParameter("territoryId", compensatedItem.BudgetTerritoryAssignment.TerritoryInternalId));
               }
            }
         }
      }

      /// <summary>
      /// Books a settled commitment. SettledAmount must have a value, because reading .Value on an
      /// empty nullable throws InvalidOperationException before anything is written. There is no
      /// null check on Budget or Commitment.
      /// </summary>
      internal void InsertBudgetSpending(CommitmentSettlment commitmentSettlment, User user)
      {
         var databaseIdGenerator = new DatabaseIdGenerator(user.Device);

         commitmentSettlment.Budget.ReloadTotals();
         // The in-memory total is raised before the id is generated and the row inserted. If
         // either later step fails, the object already holds the higher total, but the database
         // does not.
         commitmentSettlment.Budget.TotalSpending += commitmentSettlment.SettledAmount.Value;
         var generatedBudgetSpendingId = databaseIdGenerator.GenerateTabId(DatabaseTable.BudgetSpending);
         DatabaseContext.Current.Database
            .ExecuteNonQuery(InsertBudgetSpendingFromCommitmentStatement,
                             false,
                             new DbIntParameter("budgetSpendingId", generatedBudgetSpendingId),
                             new DbIntParameter("budgetId", commitmentSettlment.Budget.BudgetInternalId),
                             new DbIntParameter("territoryId", commitmentSettlment.Budget.TerritoryInternalId),
                             new DbIntParameter("userId", user.UserInternalId),
                             new DbDecimalParameter("amount", commitmentSettlment.SettledAmount),
                             new DbIntParameter("comId", commitmentSettlment.Commitment.CommitmentInternalId));

         DatabaseContext.Current.Database
            .ExecuteNonQuery(UpdateBudgetTerritoryAsssignmentSpendingStatement,
                             true,
                             new DbDecimalParameter("totalSpending", commitmentSettlment.Budget.TotalSpending),
                             new DbIntParameter("budgetId", commitmentSettlment.Budget.BudgetInternalId),
                             new DbIntParameter("territoryId", commitmentSettlment.Budget.TerritoryInternalId));
      }

      /// <summary>
      /// Books a booking sheet payment item only when the payment id, the item id, a budget and a
      /// value are all present. Otherwise it silently does nothing. The ids go into the BSO pair,
      /// and the item's booking sheet commitment is passed on to be settled.
      /// </summary>
      internal void InsertBudgetSpending(EditablePayment editablePayment, EditablePaymentBookingSheetItem editablePaymentBookingSheetItem, User user)
      {
         if (editablePayment.PaymentInternalId != null)
         {
            if (editablePaymentBookingSheetItem.PaymentItemInternalId != null)
            {
               if (editablePaymentBookingSheetItem.Budget != null)
               {
                  if (editablePaymentBookingSheetItem.Value.HasValue)
                  {
                     // The two nulls leave the ORD pair of columns empty for this row.
                     InsertBudgetSpending(
                        editablePayment.PaymentInternalId.Value,
                        editablePaymentBookingSheetItem.PaymentItemInternalId.Value,
                        null,
                        null,
                        editablePaymentBookingSheetItem.Budget,
                        editablePaymentBookingSheetItem.Value.Value,
                        editablePaymentBookingSheetItem.BookingSheetOrderProduct.ReadOnlyBookingSheetCommitment,
                        user);
                  }
               }
            }
         }
      }

      /// <summary>
      /// Order payment items fill the ORD pair and pass no commitment, so nothing is settled.
      /// TotalValue is passed without a HasValue check, unlike the booking sheet overload.
      /// </summary>
      internal void InsertBudgetSpending(EditablePayment editablePayment, EditablePaymentOrderItem editablePaymentOrderItem, User user)
      {
         if (editablePayment.PaymentInternalId != null)
         {
            if (editablePaymentOrderItem.PaymentItemInternalId != null)
            {
               if (editablePaymentOrderItem.Budget != null)
               {
                  InsertBudgetSpending(
                     null,
                     null,
                     editablePayment.PaymentInternalId.Value,
                     editablePaymentOrderItem.PaymentItemInternalId.Value,
                     editablePaymentOrderItem.Budget,
                     editablePaymentOrderItem.TotalValue,
                     null,
                     user);
               }
            }
         }
      }

      /// <summary>
      /// Compensated payment items also use the ORD pair, the same columns as order items, but they
      /// carry the compensation's commitment so that it is settled.
      /// </summary>
      internal void InsertBudgetSpending(EditablePayment editablePayment, EditablePaymentCompensatedItem editablePaymentCompensatedItem, User user)
      {
         if (editablePayment.PaymentInternalId != null)
         {
            if (editablePaymentCompensatedItem.PaymentItemInternalId != null)
            {
               if (editablePaymentCompensatedItem.Budget != null)
               {
                  InsertBudgetSpending(
                     null,
                     null,
                     editablePayment.PaymentInternalId.Value,
                     editablePaymentCompensatedItem.PaymentItemInternalId.Value,
                     editablePaymentCompensatedItem.Budget,
                     editablePaymentCompensatedItem.TotalValue,
                     editablePaymentCompensatedItem.ReadOnlyCompensatedItem.ReadOnlyCompensationCommitment,
                     user);
               }
            }
         }
      }

      /// <summary>
      /// Undoes payment bookings for every historical item that has a budget. The row is deleted
      /// with the statement matching the item's type, any commitment is reverted, then TotalValue
      /// is subtracted from the item's budget total.
      /// </summary>
      internal void DeleteBudgetSpending(HistoricalPayment historicalPayment)
      {
         var historicalPaymentItems = new HistoricalPaymentItemCollection(historicalPayment);
         historicalPaymentItems.LoadItems();

         foreach (var itemsWithBudgetSpendings in historicalPaymentItems.Where(x => x.Budget != null))
         {
            switch (itemsWithBudgetSpendings.Type)
            {
               // Booking sheet rows are keyed by the BSO pair, and their commitment is reverted.
               // The cast relies on BookingSheet items being HistoricalPaymentBookingSheetItem
               // instances.
               case PaymentItemType.BookingSheet:

                  DatabaseContext.Current.Database
                     .ExecuteNonQuery(DeletePaymentBsoBudgetSpendingStatement,
                                      true,
                                      new DbIntParameter("bsoPmtId", historicalPayment.PaymentInternalId),
                                      new DbIntParameter("bsoPmtiId", itemsWithBudgetSpendings.PaymentItemInternalId));

                  _budgetCommitmentRepository.RevertSettledCommitment((HistoricalPaymentBookingSheetItem)itemsWithBudgetSpendings);

                  break;

               // Order items settled no commitment when booked, so only the row is removed.
               case PaymentItemType.Order:

                  DatabaseContext.Current.Database
                     .ExecuteNonQuery(DeletePaymentOrderBudgetSpendingStatement,
                                      true,
                                      new DbIntParameter("ordPmtId", historicalPayment.PaymentInternalId),
                                      new DbIntParameter("ordPmtiId", itemsWithBudgetSpendings.PaymentItemInternalId));

                  break;

               // Compensated items were stored in the ORD pair, so they use the order delete
               // statement, and their commitment is also reverted.
               case PaymentItemType.Compensation:

                  DatabaseContext.Current.Database
                     .ExecuteNonQuery(DeletePaymentOrderBudgetSpendingStatement,
                                      true,
                                      new DbIntParameter("ordPmtId", historicalPayment.PaymentInternalId),
                                      new DbIntParameter("ordPmtiId", itemsWithBudgetSpendings.PaymentItemInternalId));

                  _budgetCommitmentRepository.RevertSettledCommitment((HistoricalPaymentCompensatedItem)itemsWithBudgetSpendings);

                  break;
            }

            // This runs for every item with a budget, including any type the switch does not
            // match. Such an item has its total lowered even though no row is deleted for it.
            itemsWithBudgetSpendings.Budget.ReloadTotals();
            itemsWithBudgetSpendings.Budget.TotalSpending -= itemsWithBudgetSpendings.TotalValue;

            DatabaseContext.Current.Database
               .ExecuteNonQuery(UpdateBudgetTerritoryAsssignmentSpendingStatement,
                                true,
                                new DbDecimalParameter("totalSpending", itemsWithBudgetSpendings.Budget.TotalSpending),
                                new DbIntParameter("budgetId", itemsWithBudgetSpendings.Budget.BudgetInternalId),
                                new DbIntParameter("territoryId", itemsWithBudgetSpendings.Budget.TerritoryInternalId));
         }
      }

      /// <summary>
      /// Shared writer for all payment item kinds. Exactly one of the BSO or ORD id pairs is
      /// expected to be set by the callers shown. When a commitment is given, it is settled with
      /// the same value and its id is stored in COM_ID. A null budget makes the call a no-op.
      /// </summary>
      private void InsertBudgetSpending(
         int? bsoPaymentInternalId, int? bsoPaymentItemInternalId, int? ordPaymentInternalId, int? ordPaymentItemInternalId,
         Budget budget, decimal value, ReadOnlyCommitment readOnlyCommitment, User user)
      {
         if (budget != null)
         {
            var databaseIdGenerator = new DatabaseIdGenerator(user.Device);

            // Despite its name, this holds the commitment's own id, not a newly generated one. It
            // stays null when no commitment is passed, which leaves COM_ID null.
            int? generatedCommitmentSpendingId = null;
            if (readOnlyCommitment != null)
            {
               generatedCommitmentSpendingId = readOnlyCommitment.CommitmentInternalId;
               // Settlement happens before any BudgetSpending write, so an exception from it
               // leaves no spending row and no total change behind.
               _budgetCommitmentRepository.SettleCommitment(readOnlyCommitment, value, user);
            }

            budget.ReloadTotals();
            // Value is added as passed. For example, a payment item of 120 on a total of 300
            // yields 320, which the last statement writes to BTA_TotalSpending.
            budget.TotalSpending += value;

            var generatedBudgetSpendingId = databaseIdGenerator.GenerateTabId(DatabaseTable.BudgetSpending);
            DatabaseContext.Current.Database
               .ExecuteNonQuery(InsertBudgetSpendingFromPaymentItemStatement,
                                false,
                                new DbIntParameter("budgetSpendingId", generatedBudgetSpendingId),
                                new DbIntParameter("budgetId", budget.BudgetInternalId),
                                new DbIntParameter("territoryId", budget.TerritoryInternalId),
                                new DbIntParameter("userId", user.UserInternalId),
                                new DbDecimalParameter("amount", value),
                                new DbIntParameter("commitmentId", generatedCommitmentSpendingId),
                                new DbIntParameter("paymentItemBsoId", bsoPaymentInternalId),
                                new DbIntParameter("paymentItemBsoItemId", bsoPaymentItemInternalId),
                                new DbIntParameter("paymentItemOrdId", ordPaymentInternalId),
                                new DbIntParameter("paymentItemOrdItemId", ordPaymentItemInternalId));

            DatabaseContext.Current.Database
               .ExecuteNonQuery(
                  UpdateBudgetTerritoryAsssignmentSpendingStatement,
                  true,
                  new DbDecimalParameter("totalSpending", budget.TotalSpending),
                  new DbIntParameter("budgetId", budget.BudgetInternalId),
                  new DbIntParameter("territoryId", budget.TerritoryInternalId));
         }
      }
   }
}
