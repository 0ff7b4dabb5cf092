/*
 * Loads one booking-sheet commitment by its id. The constructor runs a single query on the
 * Commitment row, left-joined to the order, booking-sheet row and order row tables. It fills the
 * shared fields through the base class, then the three booking-sheet keys. If no row matches,
 * RecordNotFoundException is thrown and no object is created.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;


namespace Ixritec.BusinessLayer.Budgets
{
   public class ReadOnlyBookingSheetCommitment : ReadOnlyCommitment
   {
      internal ReadOnlyBookingSheetCommitment(int readOnlyCommitmentInternalId)
      {
         // The query returns more columns than this class reads, such as the settlement values and
         // the Exists columns. The left joins keep the Commitment row even when a linked order,
         // booking-sheet row or order row is missing; the matching Exists column is then null. The
         // three booking-sheet keys together are what the join to BookingSheetOrderRow matches on.
         using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
            "\r\n         SELECT Commitment.COM_ID as CommitmentInternalId,\r\n" +
            "                Commitment.BUD_ID as BudgetInternalId,\r\n" +
            "                Commitment.TER_ID as TerritoryInternalId,\r\n" +
            "                Commitment.COM_CommitedAt as CommitedDate,\r\n" +
            "                Commitment.COM_CommitedBy as CommitingUser,\r\n" +
            "                Commitment.COM_Note as Note,\r\n" +
            "                Commitment.COM_CommitmentAmount as Amount,\r\n" +
            "                Commitment.COM_SettlementAmount as SettledAmount,\r\n" +
            "                Commitment.COM_SettledAt as SettledDate,\r\n" +
            "                Commitment.COM_SettledBy as SettlingUser,\r\n" +
            "                Commitment.COM_SettlementReceipt_StorageFileName as Photo,\r\n" +
            "                Commitment.Order_ORD_TID as OrderInternalID,\r\n" +
            "                Commitment.BookingSheetOrder_BSOH_ID as BSOInternalID,\r\n" +
            "                Commitment.BookingSheetOrder_BSPG_ID as BSOGInternalID,\r\n" +
            "                Commitment.BookingSheetOrder_PRD_ID as BSOGPInternalID,\r\n" +
            "                Commitment.Compensation_ORD_TID as CompensationInternalID,\r\n" +
            "                Commitment.Compensation_ORDR_ID as CompensationItemInternalID,\r\n" +
            "                Order_tab.ORD_TID as ExistsOrderInternalID,\r\n" +
            "                BookingSheetOrderRow.PRD_ID as ExistsBSOGPInternalID,\r\n" +
            "                OrderRow.ORDR_ID as ExistsCompensationItemInternalID,\r\n" +
            "                OrderRow.ORDR_IntType as CompensationItemType\r\n" +
            "         FROM Commitment \r\n" +
            "            left outer join Order_tab\r\n" +
            "               on Order_tab.ORD_TID = Commitment.Order_ORD_TID\r\n" +
            "            left outer join BookingSheetOrderRow\r\n" +
            "               on BookingSheetOrderRow.BSOH_ID = Commitment.BookingSheetOrder_BSOH_ID\r\n" +
            "              and BookingSheetOrderRow.BSPG_ID = Commitment.BookingSheetOrder_BSPG_ID\r\n" +
            "              and BookingSheetOrderRow.PRD_ID = Commitment.BookingSheetOrder_PRD_ID\r\n" +
            "            left outer join OrderRow\r\n" +
            "               on OrderRow.ORD_TID = Commitment.Compensation_ORD_TID\r\n" +
            "              and OrderRow.ORDR_ID = Commitment.Compensation_ORDR_ID" +
            "                  \r\n" +
            "         where Commitment.COM_ID = @com_id",
            true,
            new DbIntParameter("com_id", readOnlyCommitmentInternalId)))
         {
            if (dataReaderRow == null)
               throw new RecordNotFoundException();

            // Both fill steps read from the row inside the using block, because the row is
            // disposed when the block ends.
            FillFieldsFromDataReader(dataReaderRow);
            FillBookingSheetFieldsFromDataReader(dataReaderRow);
         }
      }

      public int BookingSheetOrderInternalId { get; private set; }

      public int ProductGroupInternalId { get; private set; }

      public int ProductInternalId { get; private set; }

      public override CommitmentType Type => CommitmentType.BookingSheet;

      /// <summary>
      /// A null key column becomes 0, so a row without a booking-sheet link gives 0 for all three
      /// ids instead of failing.
      /// </summary>
      private void FillBookingSheetFieldsFromDataReader(DbDataReaderRow dataReaderRow)
      {
         this.BookingSheetOrderInternalId = dataReaderRow.GetIntValue("BSOInternalID").GetValueOrDefault();
         this.ProductGroupInternalId = dataReaderRow.GetIntValue("BSOGInternalID").GetValueOrDefault();
         this.ProductInternalId = dataReaderRow.GetIntValue("BSOGPInternalID").GetValueOrDefault();
      }
   }
}
