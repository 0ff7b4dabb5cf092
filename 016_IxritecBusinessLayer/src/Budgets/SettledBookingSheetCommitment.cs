/*
 * Loads one settled commitment linked to a booking-sheet order line, found by commitment id, and
 * exposes the three parts of that line's key. The constructor runs the shared joined commitment
 * query and fails with RecordNotFoundException when no row matches. It fills the common fields
 * through the base class, then reads the booking-sheet columns from the same row.
 */
namespace Ixritec.BusinessLayer.Budgets
{
   using Ixritec.BusinessLayer.Infrastructure;
   using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

   public class SettledBookingSheetCommitment : SettledCommitment
   {
      internal SettledBookingSheetCommitment(int commitmentInternalId)
      {
         // Only the commitment's own BookingSheetOrder columns are read from this result. The key
         // values are reported even when the joined booking-sheet row does not exist.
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

         using (DbDataReaderRow dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(queryString, true, new DbIntParameter("com_id", commitmentInternalId)))
         {
            if (dataReaderRow == null)
            {
               throw new RecordNotFoundException();
            }

            // Both fills must run while the reader is open. The base fill sets up Budget and the
            // user properties, which throw NullReferenceException if read before it runs.
            this.FillFieldsFromDataReader(dataReaderRow);
            this.FillBookingSheetFieldsFromDataReader(dataReaderRow);
         }
      }

      /// <summary>
      /// Together with ProductGroupInternalId and ProductInternalId, this forms the composite key
      /// that the query joins on (BSOH_ID, BSPG_ID, PRD_ID).
      /// </summary>
      public int BookingSheetOrderInternalId { get; private set; }

      public int ProductGroupInternalId { get; private set; }

      public int ProductInternalId { get; private set; }

      public override CommitmentType Type => CommitmentType.BookingSheet;

      /// <summary>
      /// A null column becomes 0, so a row with a missing group or product key reports 0 instead of
      /// failing. Callers cannot tell a real 0 from a missing value.
      /// </summary>
      private void FillBookingSheetFieldsFromDataReader(DbDataReaderRow dataReaderRow)
      {
         this.BookingSheetOrderInternalId = dataReaderRow.GetIntValue("BSOInternalID").GetValueOrDefault();
         this.ProductGroupInternalId = dataReaderRow.GetIntValue("BSOGInternalID").GetValueOrDefault();
         this.ProductInternalId = dataReaderRow.GetIntValue("BSOGPInternalID").GetValueOrDefault();
      }
   }
}
