/*
 * Loads one commitment tied to an order and exposes it with a lazily built order and a way to
 * start settling it. The commitment is found either by its own id or by the order's id. Both
 * constructors run the same joined query with a different WHERE clause. The inherited field loader
 * and FillOrderFieldsFromDataReader then copy the row into properties before the reader is
 * disposed. The FinalOrder is created only when Order is first read. Settle hands out a
 * CommitmentSettlment with the caller's action and a callback that marks this object settled.
 */
namespace Ixritec.BusinessLayer.Budgets
{
   using System;

   using Ixritec.BusinessLayer.Documents.Orders;
   using Ixritec.BusinessLayer.Infrastructure;
   using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
   using Ixritec.BusinessLayer.Users;

   public class ReadOnlyOrderCommitment : ReadOnlyCommitment
   {
      /// <summary>
      /// Set only by the order-based constructor, and passed to every CommitmentSettlment
      /// unchanged.
      /// </summary>
      private readonly Action _handleCommitmentSettledAction;
      /// <summary>
      /// Only the callback that Settle gives to CommitmentSettlment sets this, not Settle itself.
      /// Repeated Settle calls therefore succeed until that callback has run.
      /// </summary>
      private bool _alreadySettled;
      /// <summary>
      /// The deferred order load. The FinalOrder is built at most once, on the first read of Order.
      /// </summary>
      private Lazy<FinalOrder> _finalOrder;

      /// <summary>
      /// Loads by commitment id with no settled-action, so a settlement started from this instance
      /// receives a null action.
      /// </summary>
      internal ReadOnlyOrderCommitment(int readOnlyCommitmentInternalId)
      {
         // The left joins keep the commitment row even when the linked order, booking-sheet row or
         // order row is gone. The matching Exists columns are then null, which is how the loaders
         // tell a dangling link from a present one.
         const string queryString =
         @"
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

         using (DbDataReaderRow dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(queryString, true, new DbIntParameter("com_id", readOnlyCommitmentInternalId)))
         {
            // An id with no commitment row yields no row, and this is reported as
            // RecordNotFoundException instead of returning a half-filled object.
            if (dataReaderRow == null)
            {
               throw new RecordNotFoundException();
            }

            // Both fill steps must run inside the using block, because the row is disposed when it
            // ends. The order lazy captures a copied int?, not the reader.
            this.FillFieldsFromDataReader(dataReaderRow);
            this.FillOrderFieldsFromDataReader(dataReaderRow);
         }
      }

      internal ReadOnlyOrderCommitment(FinalOrder finalOrder, Action handleCommitmentSettledAction)
      {
         this._handleCommitmentSettledAction = handleCommitmentSettledAction;

         // The same query as the id-based constructor, but matched on the order key, so the row
         // found is the commitment that points at the given order. Only the single row returned is
         // used.
         const string queryString =
         @"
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

         // finalOrder is dereferenced for its id, so a null order throws here before any query
         // runs.
         using (DbDataReaderRow dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(queryString, true, new DbIntParameter("ord_tid", finalOrder.OrderInternalId)))
         {
            if (dataReaderRow == null)
            {
               throw new RecordNotFoundException();
            }

            this.FillFieldsFromDataReader(dataReaderRow);
            this.FillOrderFieldsFromDataReader(dataReaderRow);
         }
      }

      /// <summary>
      /// The stored order key, kept even when the order row no longer exists. A null column becomes
      /// 0.
      /// </summary>
      public int OrderInternalId { get; private set; }

      /// <summary>
      /// Null when the joined order row was missing at load time. It is decided from the value
      /// captured then and is not re-queried.
      /// </summary>
      public FinalOrder Order => _finalOrder.Value;

      public override CommitmentType Type => CommitmentType.Order;

      /// <summary>
      /// Each call that passes the check returns a new CommitmentSettlment bound to this
      /// commitment.
      /// </summary>
      public CommitmentSettlment Settle()
      {
         if (_alreadySettled)
         {
            throw new InvalidOperationException("Cannot settle already settled commitment.");
         }

         return new CommitmentSettlment(this, _handleCommitmentSettledAction, () => { _alreadySettled = true; });
      }

      private void FillOrderFieldsFromDataReader(DbDataReaderRow dataReaderRow)
      {
         this.OrderInternalId = dataReaderRow.GetIntValue("OrderInternalID").GetValueOrDefault();

         int? finalOrderInternalId = dataReaderRow.GetIntValue("ExistsOrderInternalID");

         // Example: a commitment whose Order_ORD_TID is 42 but whose order row was deleted gives
         // OrderInternalId 42 and a null ExistsOrderInternalID, so Order returns null.
         this._finalOrder = new Lazy<FinalOrder>(
            () =>
               {
                  if (finalOrderInternalId == null)
                  {
                     return null;
                  }

                  return new FinalOrder(finalOrderInternalId.Value, false);
               });
      }
   }
}
