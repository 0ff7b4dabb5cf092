/*
 * Records budget commitments against orders, compensation lines and booking sheet products in the
 * Commitment table. For most of these changes it also keeps the running commitment total on the
 * matching budget territory assignment row in step. When a total changes, the code first writes or
 * updates the commitment row. It then reloads the budget's totals, adjusts TotalCommitment in
 * memory by the commitment amount, and writes the new absolute total back, keyed by budget and
 * territory ids. Inserting with Created status raises the total. Settling or deleting lowers it,
 * and reverting a settlement raises it again. All SQL runs through the shared
 * DatabaseContext.Current database.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.BookingSheets.Order;
using Ixritec.BusinessLayer.Documents.Compensations;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Payments;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Budgets.Repository
{
   /// <summary>
   /// Holds no state of its own; each method reaches the database through DatabaseContext.Current,
   /// directly or through one of the private helpers, so instances can be created freely.
   /// </summary>
   class BudgetCommitmentRepository
   {
      #region Statements
      /// <summary>
      /// Reads every commitment with the link columns of whichever source it belongs to. The left
      /// outer joins keep each commitment row. The Exists columns come back null when the linked
      /// order, booking sheet row or compensation row is absent, which lets a reader tell a
      /// dangling link from a live one.
      /// </summary>
      private const string SelectStatement = @"
         SELECT Commitment.COM_ID as CommitmentInternalId,
                Commitment.BUD_ID as BudgetInternalId,
                Commitment.TER_ID as TerritoryInternalId,
                Commitment.COM_CommitedAt as CommitedDate,
                Commitment.COM_CommitedBy as CommitingUser,
                Commitment.COM_Note as Note,
                Commitment.COM_CommitmentAmount as Amount,
                Commitment.COM_SettlementAmount as SettledAmount,
                Commitment.COM_SettledAt as SettledDate,
                Commitment.COM_SettledBy as SettlingUser,
                Commitment.COM_SettlementReceipt_StorageFileName as Photo,
                Commitment.Order_ORD_TID as OrderInternalID,
                Commitment.BookingSheetOrder_BSOH_ID as BSOInternalID,
                Commitment.BookingSheetOrder_BSPG_ID as BSOGInternalID,
                Commitment.BookingSheetOrder_PRD_ID as BSOGPInternalID,
                Commitment.Compensation_ORD_TID as CompensationInternalID,
                Commitment.Compensation_ORDR_ID as CompensationItemInternalID,
                Order_tab.ORD_TID as ExistsOrderInternalID,
                BookingSheetOrderRow.PRD_ID as ExistsBSOGPInternalID,
                OrderRow.ORDR_ID as ExistsCompensationItemInternalID,
                OrderRow.ORDR_IntType as CompensationItemType
         FROM Commitment 
            left outer join Order_tab
               on Order_tab.ORD_TID = Commitment.Order_ORD_TID
            left outer join BookingSheetOrderRow
               on BookingSheetOrderRow.BSOH_ID = Commitment.BookingSheetOrder_BSOH_ID
              and BookingSheetOrderRow.BSPG_ID = Commitment.BookingSheetOrder_BSPG_ID
              and BookingSheetOrderRow.PRD_ID = Commitment.BookingSheetOrder_PRD_ID
            left outer join OrderRow
               on OrderRow.ORD_TID = Commitment.Compensation_ORD_TID
              and OrderRow.ORDR_ID = Commitment.Compensation_ORDR_ID";

      /// <summary>
      /// Same column list and joins as SelectStatement, limited to one commitment by COM_ID.
      /// </summary>
      internal const string SelectForCommitmentStatement = @"
         SELECT Commitment.COM_ID as CommitmentInternalId,
                Commitment.BUD_ID as BudgetInternalId,
                Commitment.TER_ID as TerritoryInternalId,
                Commitment.COM_CommitedAt as CommitedDate,
                Commitment.COM_CommitedBy as CommitingUser,
                Commitment.COM_Note as Note,
                Commitment.COM_CommitmentAmount as Amount,
                Commitment.COM_SettlementAmount as SettledAmount,
                Commitment.COM_SettledAt as SettledDate,
                Commitment.COM_SettledBy as SettlingUser,
                Commitment.COM_SettlementReceipt_StorageFileName as Photo,
                Commitment.Order_ORD_TID as OrderInternalID,
                Commitment.BookingSheetOrder_BSOH_ID as BSOInternalID,
                Commitment.BookingSheetOrder_BSPG_ID as BSOGInternalID,
                Commitment.BookingSheetOrder_PRD_ID as BSOGPInternalID,
                Commitment.Compensation_ORD_TID as CompensationInternalID,
                Commitment.Compensation_ORDR_ID as CompensationItemInternalID,
                Order_tab.ORD_TID as ExistsOrderInternalID,
                BookingSheetOrderRow.PRD_ID as ExistsBSOGPInternalID,
                OrderRow.ORDR_ID as ExistsCompensationItemInternalID,
                OrderRow.ORDR_IntType as CompensationItemType
         FROM Commitment 
            left outer join Order_tab
               on Order_tab.ORD_TID = Commitment.Order_ORD_TID
            left outer join BookingSheetOrderRow
               on BookingSheetOrderRow.BSOH_ID = Commitment.BookingSheetOrder_BSOH_ID
              and BookingSheetOrderRow.BSPG_ID = Commitment.BookingSheetOrder_BSPG_ID
              and BookingSheetOrderRow.PRD_ID = Commitment.BookingSheetOrder_PRD_ID
            left outer join OrderRow
               on OrderRow.ORD_TID = Commitment.Compensation_ORD_TID
              and OrderRow.ORDR_ID = Commitment.Compensation_ORDR_ID                  
         where Commitment.COM_ID = @com_id";

      /// <summary>
      /// Same column list and joins again, limited to the commitments whose Order_ORD_TID matches
      /// the given order id.
      /// </summary>
      internal const string SelectForOrderStatement = @"
         SELECT Commitment.COM_ID as CommitmentInternalId,
                Commitment.BUD_ID as BudgetInternalId,
                Commitment.TER_ID as TerritoryInternalId,
                Commitment.COM_CommitedAt as CommitedDate,
                Commitment.COM_CommitedBy as CommitingUser,
                Commitment.COM_Note as Note,
                Commitment.COM_CommitmentAmount as Amount,
                Commitment.COM_SettlementAmount as SettledAmount,
                Commitment.COM_SettledAt as SettledDate,
                Commitment.COM_SettledBy as SettlingUser,
                Commitment.COM_SettlementReceipt_StorageFileName as Photo,
                Commitment.Order_ORD_TID as OrderInternalID,
                Commitment.BookingSheetOrder_BSOH_ID as BSOInternalID,
                Commitment.BookingSheetOrder_BSPG_ID as BSOGInternalID,
                Commitment.BookingSheetOrder_PRD_ID as BSOGPInternalID,
                Commitment.Compensation_ORD_TID as CompensationInternalID,
                Commitment.Compensation_ORDR_ID as CompensationItemInternalID,
                Order_tab.ORD_TID as ExistsOrderInternalID,
                BookingSheetOrderRow.PRD_ID as ExistsBSOGPInternalID,
                OrderRow.ORDR_ID as ExistsCompensationItemInternalID,
                OrderRow.ORDR_IntType as CompensationItemType
         FROM Commitment 
            left outer join Order_tab
               on Order_tab.ORD_TID = Commitment.Order_ORD_TID
            left outer join BookingSheetOrderRow
               on BookingSheetOrderRow.BSOH_ID = Commitment.BookingSheetOrder_BSOH_ID
              and BookingSheetOrderRow.BSPG_ID = Commitment.BookingSheetOrder_BSPG_ID
              and BookingSheetOrderRow.PRD_ID = Commitment.BookingSheetOrder_PRD_ID
            left outer join OrderRow
               on OrderRow.ORD_TID = Commitment.Compensation_ORD_TID
              and OrderRow.ORDR_ID = Commitment.Compensation_ORDR_ID                  
         where Commitment.Order_ORD_TID = @ord_tid";

      /// <summary>
      /// Insert for an order commitment: Order_ORD_TID is the only link column filled, and the
      /// settlement columns are not set here; UpdateCommitmentStatement sets them later.
      /// </summary>
      private const string InsertOrderCommitmentStatement = @"
         insert into Commitment(
         COM_ID, 
         COM_CommitmentAmount, 
         COM_CommitedAt, 
         COM_CommitedBy, 
         COM_Status, 
         COM_Note, 
         BUD_ID,
         CUS_ID,
         TER_ID,
         Order_ORD_TID)
         values (
         @comId,
         @amount, 
         @date, 
         @userId, 
         @status, 
         @note, 
         @budgetId,
         @cusId,
         @territoryId,
         @ordTid)";

      /// <summary>
      /// Insert for a compensation commitment. The compensation id plus a line id identify the
      /// line, and both compensation items and compensated items put their id into the same
      /// Compensation_ORDR_ID column.
      /// </summary>
      private const string InsertCompensationCommitmentStatement = @"
         insert into Commitment(
         COM_ID, 
         COM_CommitmentAmount, 
         COM_CommitedAt, 
         COM_CommitedBy, 
         COM_Status, 
         COM_Note, 
         BUD_ID,
         CUS_ID,
         TER_ID,
         Compensation_ORD_TID,
         Compensation_ORDR_ID)
         values (
         @comId,
         @amount, 
         @date, 
         @userId, 
         @status, 
         @note, 
         @budgetId,
         @cusId,
         @territoryId,
         @compensationId,
         @compensationItemId)";

      /// <summary>
      /// Insert for a booking sheet commitment, linked by the three-part key of order header,
      /// product group and product, the same key the join in SelectStatement matches on.
      /// </summary>
      private const string InsertBookingSheetCommitmentStatement = @"
         insert into Commitment(
         COM_ID, 
         COM_CommitmentAmount, 
         COM_CommitedAt, 
         COM_CommitedBy, 
         COM_Status, 
         COM_Note, 
         BUD_ID,
         CUS_ID,
         TER_ID,
         BookingSheetOrder_BSOH_ID,
         BookingSheetOrder_BSPG_ID,
         BookingSheetOrder_PRD_ID)
         values (
         @comId,
         @amount, 
         @date, 
         @userId, 
         @status, 
         @note, 
         @budgetId,
         @cusId,
         @territoryId,
         @bookingSheetOrderId,
         @bookingSheetGroupId,
         @bookingSheetProductId)";

      /// <summary>
      /// Shared by settling and reverting: settle passes the amount, time, user and Settled status,
      /// while revert passes nulls and Created. COM_Note is always overwritten, so a revert clears
      /// any note.
      /// </summary>
      private const string UpdateCommitmentStatement = @"
         UPDATE Commitment
         SET COM_SettlementAmount = @settlementAmount,
             COM_SettledAt = @settledDate,
             COM_SettledBy = @userId,
             COM_Status = @statusSettled,
             COM_SettlementReceipt_StorageFileName = @photo,
             COM_Note = @note
        WHERE COM_ID = @comId";

      /// <summary>
      /// Removes every commitment tied to one order id, whatever its status.
      /// </summary>
      private const string DeleteCommitmentOrderStatement = @"
         delete from Commitment
         where Commitment.Order_ORD_TID = @ordTid";

      /// <summary>
      /// Looks up the commitment of one compensation line by compensation id and line id; callers
      /// read only the first row.
      /// </summary>
      private const string CommitmentCompensationStatement = @"
         select Commitment.COM_ID as CommitmentId,
                Commitment.COM_CommitmentAmount as CommitmentAmount
           from Commitment
          where Commitment.Compensation_ORD_TID = @ordTid
            and Commitment.Compensation_ORDR_ID = @ordrId";

      /// <summary>
      /// Removes all commitments of one compensation line, pairing with the lookup above.
      /// </summary>
      private const string DeleteCommitmentCompensationStatement = @"
         delete from Commitment
         where Commitment.Compensation_ORD_TID = @ordTid
           and Commitment.Compensation_ORDR_ID = @ordrId";

      /// <summary>
      /// Removes a single commitment by id; the booking sheet path uses it because each product
      /// holds its commitment id.
      /// </summary>
      private const string DeleteCommitmentStatement = @"
         delete from Commitment
          where Commitment.COM_ID = @comId";

      /// <summary>
      /// Sets an absolute total rather than adding to the stored one, so each caller computes the
      /// new figure itself, after reloading the budget's totals.
      /// </summary>
      private const string UpdateBudgetTerritoryAsssignmentCommitmentStatement = @"
         update BudgetTerritoryAssignment
            set BTA_TotalCommitment = @totalCommitment
         where BUD_ID = @budgetId AND TER_ID = @terId";

      /// <summary>
      /// Finds the commitment of one booking sheet product by the same three-part key used on
      /// insert.
      /// </summary>
      private const string CommitmentBookingSheetStatement = @"
         select Commitment.COM_ID as CommitmentId,
                Commitment.COM_CommitmentAmount as CommitmentAmount
           from Commitment
          where Commitment.BookingSheetOrder_BSOH_ID = @bookingSheetOrderId
            and Commitment.BookingSheetOrder_BSPG_ID = @bookingSheetGroupId
            and Commitment.BookingSheetOrder_PRD_ID = @bookingSheetProductId";

      #endregion

      /// <summary>
      /// Status written by both settle methods; the private revert writes CommitmentStatusCreated
      /// over it.
      /// </summary>
      private const string SettledState = "Settled";
      /// <summary>
      /// Status under which a commitment counts in the budget total: the order path raises the
      /// total only for it, and the compensation and booking sheet inserts always use it.
      /// </summary>
      internal const string CommitmentStatusCreated = "Created";
      /// <summary>
      /// Status an order commitment can be stored with while leaving the budget total untouched,
      /// since the order InsertCommitment adjusts totals only for Created.
      /// </summary>
      internal const string CommitmentStatusDraft = "Draft";

      /// <summary>
      /// Settles a commitment from a settlement record. It marks the row settled with the current
      /// time, the settled amount, the photo name and the note, takes the commitment off the budget
      /// total and then records spending. SettledAmount must have a value, because its Value is
      /// read directly and throws on null.
      /// </summary>
      internal void SettleCommitment(CommitmentSettlment commitmentSettlment, User user)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCommitmentStatement, true,
               new DbDecimalParameter("settlementAmount", commitmentSettlment.SettledAmount.Value),
               new DbDateTimeParameter("settledDate", CurrentDateTime.Instance.Get()),
               new DbIntParameter("userId", user.UserInternalId),
               new DbStringParameter("statusSettled", SettledState),
               new DbStringParameter("photo", commitmentSettlment.PhotoName),
               new DbStringParameter("note", commitmentSettlment.Note),
               new DbIntParameter("comId", commitmentSettlment.Commitment.CommitmentInternalId));

         // commitmentSettlment.Amount, not SettledAmount, is taken off. With a total of 1000 and
         // an Amount of 200, the total written is 800, whatever SettledAmount holds.
         commitmentSettlment.Budget.ReloadTotals();
         commitmentSettlment.Budget.TotalCommitment -= commitmentSettlment.Amount;

         DatabaseContext.Current.Database.ExecuteNonQuery(UpdateBudgetTerritoryAsssignmentCommitmentStatement, true,
            new DbDecimalParameter("totalCommitment", commitmentSettlment.Budget.TotalCommitment),
            new DbIntParameter("budgetId", commitmentSettlment.Budget.BudgetInternalId),
            new DbIntParameter("terId", commitmentSettlment.Budget.TerritoryInternalId));

         // add spending
         BudgetSpendingRepository budgetSpendingRepository = new BudgetSpendingRepository();
         // Spending is written only after the commitment row and the budget total are updated;
         // this overload is the only settle path in this class that writes spending.
         budgetSpendingRepository.InsertBudgetSpending(commitmentSettlment, user);
      }

      /// <summary>
      /// Settles with a bare amount instead of a settlement record: photo and note are written as
      /// null, and no spending is written by this method.
      /// </summary>
      internal void SettleCommitment(ReadOnlyCommitment readOnlyCommitment, Decimal settlementAmount, User user)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCommitmentStatement, true,
               new DbDecimalParameter("settlementAmount", settlementAmount),
               new DbDateTimeParameter("settledDate", CurrentDateTime.Instance.Get()),
               new DbIntParameter("userId", user.UserInternalId),
               new DbStringParameter("statusSettled", SettledState),
               new DbStringParameter("photo", null),
               new DbStringParameter("note", null),
               new DbIntParameter("comId", readOnlyCommitment.CommitmentInternalId));

         // Same subtraction as the other overload, using the commitment's own Amount;
         // settlementAmount only goes into the row.
         readOnlyCommitment.Budget.ReloadTotals();
         readOnlyCommitment.Budget.TotalCommitment -= readOnlyCommitment.Amount;

         DatabaseContext.Current.Database.ExecuteNonQuery(UpdateBudgetTerritoryAsssignmentCommitmentStatement, true,
            new DbDecimalParameter("totalCommitment", readOnlyCommitment.Budget.TotalCommitment),
            new DbIntParameter("budgetId", readOnlyCommitment.Budget.BudgetInternalId),
            new DbIntParameter("terId", readOnlyCommitment.Budget.TerritoryInternalId));
      }

      /// <summary>
      /// Replaces an order draft's commitment. Any existing rows for the order are deleted first. A
      /// new row is written only when there is a positive amount and a budget, and an id already on
      /// the draft is reused rather than regenerated.
      /// </summary>
      internal void InsertCommitment(OrderDraft orderDraft, string commitmentStatus,
         DatabaseIdGenerator databaseIdGenerator)
      {
         // DeleteCommitment(OrderDraft) removes rows by order id and does not touch the budget
         // total.
         if (orderDraft.Commitment.CommitmentInternalId != null)
         {
            DeleteCommitment(orderDraft);
         }

         // With an amount of zero or less, or no budget, the method ends after the delete: the
         // draft keeps any id it had, but no row exists for it.
         if (orderDraft.Commitment.Amount > 0 && orderDraft.Commitment.Budget != null)
         {
            // A fresh id is drawn only when the draft has none yet.
            if (orderDraft.Commitment.CommitmentInternalId == null)
            {
               orderDraft.Commitment.CommitmentInternalId =
                  databaseIdGenerator.GenerateTabId(DatabaseTable.Commitment);
            }

            // UserInternal must have a value, because its Value is read directly.
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertOrderCommitmentStatement, true,
               new DbIntParameter("comId", orderDraft.Commitment.CommitmentInternalId),
               new DbDecimalParameter("amount", orderDraft.Commitment.Amount),
               new DbDateTimeParameter("date", CurrentDateTime.Instance.Get()),
               new DbIntParameter("userId", orderDraft.UserInternal.Value.UserInternalId),
               new DbStringParameter("note", orderDraft.Commitment.Note),
               new DbStringParameter("status", commitmentStatus),
               new DbIntParameter("budgetId", orderDraft.Commitment.Budget.BudgetInternalId),
               new DbIntParameter("cusId", orderDraft.Customer.CustomerInternalId),
               new DbIntParameter("territoryId", orderDraft.Commitment.Budget.TerritoryInternalId),
               new DbIntParameter("ordTid", orderDraft.OrderInternalId));

            // Only Created adds to the budget. With a total of 300 and an amount of 50, the total
            // written is 350, while a Draft row leaves it at 300.
            if (commitmentStatus == CommitmentStatusCreated)
            {
               orderDraft.Commitment.Budget.ReloadTotals();
               orderDraft.Commitment.Budget.TotalCommitment += orderDraft.Commitment.Amount;

               DatabaseContext.Current.Database.ExecuteNonQuery(UpdateBudgetTerritoryAsssignmentCommitmentStatement, true,
                  new DbDecimalParameter("totalCommitment", orderDraft.Commitment.Budget.TotalCommitment),
                  new DbIntParameter("budgetId", orderDraft.Commitment.Budget.BudgetInternalId),
                  new DbIntParameter("terId", orderDraft.Commitment.Budget.TerritoryInternalId));
            }
         }
      }

      /// <summary>
      /// Commits the value of a compensated item against its budget; an item without a budget gets
      /// no commitment. Each call draws a new id from a generator built on the user's device.
      /// Status is always Created with a null note, so the total is adjusted every time a row is
      /// written.
      /// </summary>
      internal void InsertCommitment(EditableCompensatedItem compensatedItem,
         CompensationDraft compensationDraft)
      {
         if (compensatedItem.Budget != null)
         {
            DatabaseIdGenerator databaseIdGenerator = new DatabaseIdGenerator(compensationDraft.User.Device);

            int newComId = databaseIdGenerator.GenerateTabId(DatabaseTable.Commitment);
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertCompensationCommitmentStatement, true,
               new DbIntParameter("comId", newComId),
               new DbDecimalParameter("amount", compensatedItem.Value),
               new DbDateTimeParameter("date", CurrentDateTime.Instance.Get()),
               new DbIntParameter("userId", compensationDraft.User.UserInternalId),
               new DbStringParameter("note", null),
               new DbStringParameter("status", CommitmentStatusCreated),
               new DbIntParameter("budgetId", compensatedItem.Budget.BudgetInternalId),
               new DbIntParameter("cusId", compensationDraft.Customer.CustomerInternalId),
               new DbIntParameter("territoryId", compensatedItem.Budget.TerritoryInternalId),
               new DbIntParameter("compensationId", compensationDraft.CompensationDraftInternalId),
               new DbIntParameter("compensationItemId", compensatedItem.CompensatedItemInternalId));

            // Reload, then add: a value of 40 on a reloaded total of 100 writes 140.
            compensatedItem.Budget.ReloadTotals();
            compensatedItem.Budget.TotalCommitment = compensatedItem.Budget.TotalCommitment + compensatedItem.Value;

            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateBudgetTerritoryAsssignmentCommitmentStatement, true,
               new DbDecimalParameter("totalCommitment", compensatedItem.Budget.TotalCommitment),
               new DbIntParameter("budgetId", compensatedItem.Budget.BudgetInternalId),
               new DbIntParameter("terId", compensatedItem.Budget.TerritoryInternalId));
         }
      }

      /// <summary>
      /// Same steps as the compensated item overload, for a compensation item. Both kinds write the
      /// same link columns and are told apart only by their line id.
      /// </summary>
      internal void InsertCommitment(EditableCompensationItem compensationItem,
         CompensationDraft compensationDraft)
      {
         if (compensationItem.Budget != null)
         {
            DatabaseIdGenerator databaseIdGenerator = new DatabaseIdGenerator(compensationDraft.User.Device);

            int newComId = databaseIdGenerator.GenerateTabId(DatabaseTable.Commitment);
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertCompensationCommitmentStatement, true,
               new DbIntParameter("comId", newComId),
               new DbDecimalParameter("amount", compensationItem.Value),
               new DbDateTimeParameter("date", CurrentDateTime.Instance.Get()),
               new DbIntParameter("userId", compensationDraft.User.UserInternalId),
               new DbStringParameter("note", null),
               new DbStringParameter("status", CommitmentStatusCreated),
               new DbIntParameter("budgetId", compensationItem.Budget.BudgetInternalId),
               new DbIntParameter("cusId", compensationDraft.Customer.CustomerInternalId),
               new DbIntParameter("territoryId", compensationItem.Budget.TerritoryInternalId),
               new DbIntParameter("compensationId", compensationDraft.CompensationDraftInternalId),
               new DbIntParameter("compensationItemId", compensationItem.CompensationItemInternalId));

            compensationItem.Budget.ReloadTotals();
            compensationItem.Budget.TotalCommitment = compensationItem.Budget.TotalCommitment + compensationItem.Value;

            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateBudgetTerritoryAsssignmentCommitmentStatement, true,
               new DbDecimalParameter("totalCommitment", compensationItem.Budget.TotalCommitment),
               new DbIntParameter("budgetId", compensationItem.Budget.BudgetInternalId),
               new DbIntParameter("terId", compensationItem.Budget.TerritoryInternalId));
         }
      }

      /// <summary>
      /// Creates the commitment for an official booking sheet product from its budget assignment
      /// and confirmed rebate, then stores the returned id on the product. When no commitment was
      /// made, the stored id is null.
      /// </summary>
      internal void InsertCommitment(BookingSheetOrder bookingSheetOrder,
         OfficialBookingSheetOrderProduct officialBookingSheetOrderProduct)
      {
         int? commitmentInternalId = InsertCommitment(bookingSheetOrder,
            officialBookingSheetOrderProduct.BookingSheetProductGroupInternalId,
            officialBookingSheetOrderProduct.ProductInternalId,
            officialBookingSheetOrderProduct.BudgetTerritoryAssignment,
            officialBookingSheetOrderProduct.ConfirmedRebate);

         officialBookingSheetOrderProduct.SetReadOnlyBookingSheetCommitment(commitmentInternalId);
      }

      /// <summary>
      /// Same as the official overload, for a suggested product.
      /// </summary>
      internal void InsertCommitment(BookingSheetOrder bookingSheetOrder,
         SuggestedBookingSheetOrderProduct suggestedBookingSheetOrderProduct)
      {
         int? commitmentInternalId = InsertCommitment(bookingSheetOrder,
            suggestedBookingSheetOrderProduct.BookingSheetProductGroupInternalId,
            suggestedBookingSheetOrderProduct.ProductInternalId,
            suggestedBookingSheetOrderProduct.BudgetTerritoryAssignment,
            suggestedBookingSheetOrderProduct.ConfirmedRebate);

         suggestedBookingSheetOrderProduct.SetReadOnlyBookingSheetCommitment(commitmentInternalId);
      }

      /// <summary>
      /// Same again, for a confirmed suggested product.
      /// </summary>
      internal void InsertCommitment(BookingSheetOrder bookingSheetOrder,
         ConfirmedSuggestedBookingSheetOrderProduct confirmedSuggestedBookingSheetOrderProduct)
      {
         int? commitmentInternalId = InsertCommitment(bookingSheetOrder,
            confirmedSuggestedBookingSheetOrderProduct.BookingSheetProductGroupInternalId,
            confirmedSuggestedBookingSheetOrderProduct.ProductInternalId,
            confirmedSuggestedBookingSheetOrderProduct.BudgetTerritoryAssignment,
            confirmedSuggestedBookingSheetOrderProduct.ConfirmedRebate);

         confirmedSuggestedBookingSheetOrderProduct.SetReadOnlyBookingSheetCommitment(commitmentInternalId);
      }

      /// <summary>
      /// Removes the order's commitment rows without changing any budget total; the order
      /// InsertCommitment calls it to clear old rows before writing new ones.
      /// </summary>
      internal void DeleteCommitment(OrderDraft orderDraft)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(DeleteCommitmentOrderStatement, true,
            new DbIntParameter("ordTid", orderDraft.OrderInternalId));
      }

      /// <summary>
      /// Removes a final order's commitment and takes its amount off the budget. Only a Created
      /// commitment is handled; a Settled one keeps its row, and its amount was already subtracted
      /// when it was settled.
      /// </summary>
      internal void DeleteCommitment(FinalOrder finalOrder)
      {
         if (finalOrder.Commitment != null && finalOrder.Commitment.Status == CommitmentStatus.Created)
         {
            // The cast requires the runtime object to be a ReadOnlyCommitment; any other type
            // throws InvalidCastException.
            ReadOnlyCommitment readOnlyCommitment = (ReadOnlyCommitment)finalOrder.Commitment;
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteCommitmentOrderStatement, true,
               new DbIntParameter("ordTid", finalOrder.OrderInternalId));

            readOnlyCommitment.Budget.ReloadTotals();
            // With a reloaded total of 500 and an amount of 120, the total written is 380.
            readOnlyCommitment.Budget.TotalCommitment -= readOnlyCommitment.Amount;

            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateBudgetTerritoryAsssignmentCommitmentStatement,
               true,
               new DbDecimalParameter("totalCommitment", readOnlyCommitment.Budget.TotalCommitment),
               new DbIntParameter("budgetId", readOnlyCommitment.Budget.BudgetInternalId),
               new DbIntParameter("terId", readOnlyCommitment.Budget.TerritoryInternalId));
         }
      }

      /// <summary>
      /// Removes a final compensation's commitments line by line. Compensation items are handled
      /// first, then compensated items, and only lines that have a budget assignment are looked at.
      /// </summary>
      internal void DeleteCommitment(FinalCompensation finalCompensation)
      {
         var compensationItems = new ReadOnlyCompensationItemCollection(finalCompensation);
         compensationItems.LoadItems();

         foreach (var compensationItem in compensationItems.Where(x => x.BudgetTerritoryAssignment != null))
         {
            // The lookup acts as an existence check, so the total is reduced only for lines that
            // still have a commitment row. A second run finds no rows and subtracts nothing.
            using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(CommitmentCompensationStatement, true,
               new DbIntParameter("ordTid", finalCompensation.CompensationInternalId),
               new DbIntParameter("ordrId", compensationItem.CompensationItemInternalId)))
            {
               if (row != null)
               {
                  DatabaseContext.Current.Database.ExecuteNonQuery(DeleteCommitmentCompensationStatement, true,
                     new DbIntParameter("ordTid", finalCompensation.CompensationInternalId),
                     new DbIntParameter("ordrId", compensationItem.CompensationItemInternalId));

                  // The line's Value is subtracted; the row read above is used only to decide
                  // whether to act.
                  compensationItem.BudgetTerritoryAssignment.ReloadTotals();
                  compensationItem.BudgetTerritoryAssignment.TotalCommitment =
                     compensationItem.BudgetTerritoryAssignment.TotalCommitment - compensationItem.Value;

                  DatabaseContext.Current.Database.ExecuteNonQuery(UpdateBudgetTerritoryAsssignmentCommitmentStatement,
                     true,
                     new DbDecimalParameter("totalCommitment", compensationItem.BudgetTerritoryAssignment.TotalCommitment),
                     new DbIntParameter("budgetId", compensationItem.BudgetTerritoryAssignment.BudgetInternalId),
                     new DbIntParameter("terId", compensationItem.BudgetTerritoryAssignment.TerritoryInternalId));
               }
            }
         }

         // Second pass, with the same lookup, delete and subtraction, for compensated items.
         var compensatedItems = new ReadOnlyCompensatedItemCollection(finalCompensation);
         compensatedItems.LoadItems();

         foreach (var compensatedItem in compensatedItems.Where(x => x.BudgetTerritoryAssignment != null))
         {
            using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(CommitmentCompensationStatement, true,
               new DbIntParameter("ordTid", finalCompensation.CompensationInternalId),
               new DbIntParameter("ordrId", compensatedItem.CompensatedItemInternalId)))
            {
               if (row != null)
               {
                  DatabaseContext.Current.Database.ExecuteNonQuery(DeleteCommitmentCompensationStatement, true,
                     new DbIntParameter("ordTid", finalCompensation.CompensationInternalId),
                     new DbIntParameter("ordrId", compensatedItem.CompensatedItemInternalId));

                  compensatedItem.BudgetTerritoryAssignment.ReloadTotals();
                  compensatedItem.BudgetTerritoryAssignment.TotalCommitment =
                     compensatedItem.BudgetTerritoryAssignment.TotalCommitment - compensatedItem.Value;

                  DatabaseContext.Current.Database.ExecuteNonQuery(UpdateBudgetTerritoryAsssignmentCommitmentStatement,
                     true,
                     new DbDecimalParameter("totalCommitment", compensatedItem.BudgetTerritoryAssignment.TotalCommitment),
                     new DbIntParameter("budgetId", compensatedItem.BudgetTerritoryAssignment.BudgetInternalId),
                     new DbIntParameter("terId", compensatedItem.BudgetTerritoryAssignment.TerritoryInternalId));
               }
            }
         }
      }

      /// <summary>
      /// Removes one booking sheet product's commitment and subtracts its stored amount from the
      /// product's budget total. The three booking sheet order overloads below use it.
      /// </summary>
      private static void DeleteCommitment(BookingSheetOrderProduct bookingSheetOrderProduct)
      {
         // The id comes from the product's commitment, which each caller has already checked is
         // not null.
         DatabaseContext.Current.Database.ExecuteNonQuery(DeleteCommitmentStatement, true,
            new DbIntParameter("@comId", bookingSheetOrderProduct.ReadOnlyBookingSheetCommitment.CommitmentInternalId));

         // The product's budget assignment must not be null here. Its total is reduced by the
         // stored commitment amount: 700 minus 150 writes 550.
         var budget = bookingSheetOrderProduct.BudgetTerritoryAssignment;
         budget.ReloadTotals();
         budget.TotalCommitment -= bookingSheetOrderProduct.ReadOnlyBookingSheetCommitment.Amount;

         DatabaseContext.Current.Database.ExecuteNonQuery(UpdateBudgetTerritoryAsssignmentCommitmentStatement, true,
            new DbDecimalParameter("totalCommitment", budget.TotalCommitment),
            new DbIntParameter("budgetId", budget.BudgetInternalId),
            new DbIntParameter("terId", budget.TerritoryInternalId));
      }

      /// <summary>
      /// Removes the commitments of every product in an official booking sheet order. Product
      /// groups and products are loaded on demand when they are not loaded yet.
      /// </summary>
      internal void DeleteCommitment(OfficialBookingSheetOrder officialBookingSheetOrder)
      {
         if (!officialBookingSheetOrder.ProductGroups.IsLoaded)
         {
            officialBookingSheetOrder.ProductGroups.LoadItems();
         }

         // Groups are walked one by one, and each group's products are loaded before filtering.
         foreach (OfficialBookingSheetOrderProductGroup officialBookingSheetOrderProductGroup in officialBookingSheetOrder.ProductGroups.AllProductGroups)
         {
            if (!officialBookingSheetOrderProductGroup.OfficialBookingSheetOrderProducts.IsLoaded)
            {
               officialBookingSheetOrderProductGroup.OfficialBookingSheetOrderProducts.LoadItems();
            }

            // Only products holding a commitment are visited.
            foreach (OfficialBookingSheetOrderProduct officialBookingSheetOrderProduct in officialBookingSheetOrderProductGroup.OfficialBookingSheetOrderProducts.AllProducts.Where(x => x.ReadOnlyBookingSheetCommitment != null))
            {
               // Clearing the product's reference right after the delete means a repeated call
               // finds nothing to remove and does not subtract again.
               DeleteCommitment(officialBookingSheetOrderProduct);

               // zeroing out the bookingsheetcommitment
               officialBookingSheetOrderProduct.SetReadOnlyBookingSheetCommitment(null);
            }
         }
      }

      /// <summary>
      /// Same steps as the official booking sheet overload, applied to suggested orders.
      /// </summary>
      internal void DeleteCommitment(SuggestedBookingSheetOrder suggestedBookingSheetOrder)
      {
         // Loading happens only when needed, so groups and products already in memory are used as
         // they are.
         if (!suggestedBookingSheetOrder.ProductGroups.IsLoaded)
         {
            suggestedBookingSheetOrder.ProductGroups.LoadItems();
         }

         foreach (SuggestedBookingSheetOrderProductGroup productGroup in suggestedBookingSheetOrder.ProductGroups.AllProductGroups)
         {
            if (!productGroup.SuggestedBookingSheetOrderProducts.IsLoaded)
            {
               productGroup.SuggestedBookingSheetOrderProducts.LoadItems();
            }

            foreach (SuggestedBookingSheetOrderProduct product in productGroup.SuggestedBookingSheetOrderProducts.AllProducts.Where(x => x.ReadOnlyBookingSheetCommitment != null))
            {
               // Same per-product helper and clearing as the official overload.
               DeleteCommitment(product);

               // zeroing out the bookingsheetcommitment
               product.SetReadOnlyBookingSheetCommitment(null);
            }
         }
      }

      /// <summary>
      /// Same steps as the official booking sheet overload, applied to confirmed and final suggested orders.
      /// </summary>
      internal void DeleteCommitment(IConfirmedSuggestedBookingSheetOrder confirmedSuggestedBookingSheetOrder)
      {
         // Takes the interface, so this one method serves every order type that implements it.
         if (!confirmedSuggestedBookingSheetOrder.ProductGroups.IsLoaded)
         {
            confirmedSuggestedBookingSheetOrder.ProductGroups.LoadItems();
         }

         // Each group is cast to ConfirmedSuggestedBookingSheetOrderProductGroup in the foreach.
         foreach (ConfirmedSuggestedBookingSheetOrderProductGroup productGroup in confirmedSuggestedBookingSheetOrder.ProductGroups.AllProductGroups)
         {
            if (!productGroup.ConfirmedSuggestedBookingSheetOrderProducts.IsLoaded)
            {
               productGroup.ConfirmedSuggestedBookingSheetOrderProducts.LoadItems();
            }

            foreach (ConfirmedSuggestedBookingSheetOrderProduct product in productGroup.ConfirmedSuggestedBookingSheetOrderProducts.AllProducts.Where(x => x.ReadOnlyBookingSheetCommitment != null))
            {
               DeleteCommitment(product);

               // zeroing out the bookingsheetcommitment
               product.SetReadOnlyBookingSheetCommitment(null);
            }
         }
      }

      /// <summary>
      /// Undoes the settlement of a booking sheet product's commitment. It finds the commitment by
      /// the three-part key and passes its id and stored amount to the private revert.
      /// </summary>
      internal void RevertSettledCommitment(HistoricalPaymentBookingSheetItem historicalPaymentBookingSheetItem)
      {
         // read commitment id 
         using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(CommitmentBookingSheetStatement, true,
            new DbIntParameter("@bookingSheetOrderId", historicalPaymentBookingSheetItem.BookingSheetOrder.BookingSheetOrderInternalId),
            new DbIntParameter("@bookingSheetGroupId", historicalPaymentBookingSheetItem.BookingSheetOrderProduct.BookingSheetProductGroupInternalId),
            new DbIntParameter("@bookingSheetProductId", historicalPaymentBookingSheetItem.BookingSheetOrderProduct.ProductInternalId)))
         {
            // Nothing happens when no commitment row exists or when its id or amount column is
            // null.
            if (row != null)
            {
               int? comId = row.GetIntValue("CommitmentId");
               decimal? comAmount = row.GetDecimalValue("CommitmentAmount");
               if (comId != null && comAmount != null)
               {
                  // The figure added back is the amount read from COM_CommitmentAmount.
                  RevertSettledCommitment(comId.Value, historicalPaymentBookingSheetItem.Budget, comAmount.Value);
               }
            }
         }            
      }

      /// <summary>
      /// Same lookup and revert for a compensated item, keyed by compensation id and item id.
      /// </summary>
      internal void RevertSettledCommitment(HistoricalPaymentCompensatedItem historicalPaymentCompensatedItem)
      {
         // read commitment id 
         using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(CommitmentCompensationStatement, true,
            new DbIntParameter("@ordTid", historicalPaymentCompensatedItem.FinalCompensation.CompensationInternalId),
            new DbIntParameter("@ordrId", historicalPaymentCompensatedItem.ReadOnlyCompensatedItem.CompensatedItemInternalId)))
         {
            if (row != null)
            {
               int? comId = row.GetIntValue("CommitmentId");
               decimal? comAmount = row.GetDecimalValue("CommitmentAmount");
               if (comId != null && comAmount != null)
               {
                  RevertSettledCommitment(comId.Value, historicalPaymentCompensatedItem.Budget, comAmount.Value);
               }
            }
         }
      }

      /// <summary>
      /// Turns a commitment back into a Created one: it clears the settlement fields and adds its
      /// amount back to the budget total.
      /// </summary>
      private void RevertSettledCommitment(int commitmnetInternalId, Budget budget, decimal value)
      {
         // clear settled state
         DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCommitmentStatement, true,
            new DbDecimalParameter("settlementAmount", null),
            new DbDateTimeParameter("settledDate", null),
            new DbIntParameter("userId", null),
            new DbStringParameter("statusSettled", CommitmentStatusCreated),
            new DbStringParameter("photo", null),
            new DbStringParameter("note", null),
            new DbIntParameter("comId", commitmnetInternalId));

         // update commitment for budget-ta
         budget.ReloadTotals();
         // A reloaded total of 800 with a value of 200 writes 1000.
         budget.TotalCommitment += value;

         DatabaseContext.Current.Database.ExecuteNonQuery(UpdateBudgetTerritoryAsssignmentCommitmentStatement, true,
            new DbDecimalParameter("totalCommitment", budget.TotalCommitment),
            new DbIntParameter("budgetId", budget.BudgetInternalId),
            new DbIntParameter("terId", budget.TerritoryInternalId));
      }

      /// <summary>
      /// Shared insert for the three booking sheet overloads. It returns the new id, or null when
      /// there is no budget or no rebate value. A value of zero is still inserted and still written
      /// to the total.
      /// </summary>
      private int? InsertCommitment(BookingSheetOrder bookingSheetOrder, int groupInternalId, int productInternalId, Budget budget, decimal? value)
      {
         int? commitmentInternalId = null;
         if (budget != null && value != null)
         {
            DatabaseIdGenerator databaseIdGenerator = new DatabaseIdGenerator(bookingSheetOrder.User.Device);

            commitmentInternalId = databaseIdGenerator.GenerateTabId(DatabaseTable.Commitment);

            DatabaseContext.Current.Database.ExecuteNonQuery(InsertBookingSheetCommitmentStatement, true,
               new DbIntParameter("comId", commitmentInternalId),
               new DbDecimalParameter("amount", value),
               new DbDateTimeParameter("date", CurrentDateTime.Instance.Get()),
               new DbIntParameter("userId", bookingSheetOrder.User.UserInternalId),
               new DbStringParameter("note", null),
               new DbStringParameter("status", CommitmentStatusCreated),
               new DbIntParameter("budgetId", budget.BudgetInternalId),
               new DbIntParameter("cusId", bookingSheetOrder.Customer.CustomerInternalId),
               new DbIntParameter("territoryId", budget.TerritoryInternalId),
               new DbIntParameter("@bookingSheetOrderId", bookingSheetOrder.BookingSheetOrderInternalId),
               new DbIntParameter("@bookingSheetGroupId", groupInternalId),
               new DbIntParameter("@bookingSheetProductId", productInternalId));

            budget.ReloadTotals();
            // A rebate of 25 on a reloaded total of 400 writes 425.
            budget.TotalCommitment += value.Value;

            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateBudgetTerritoryAsssignmentCommitmentStatement, true,
               new DbDecimalParameter("totalCommitment", budget.TotalCommitment),
               new DbIntParameter("budgetId", budget.BudgetInternalId),
               new DbIntParameter("terId", budget.TerritoryInternalId));
         }
         // A null result leads the caller to store no commitment on the product.
         return commitmentInternalId;
      }
   }
}
