/*
 * Loads one compensation commitment by id, using a single query over the Commitment row and its
 * left-joined order, booking-sheet and order rows. After the shared fields, it records the
 * compensation and item ids and sets up lazy accessors. The compensation and its item are built
 * only when the linked order row still exists. The item type column decides whether the item
 * appears as a compensated item or as a compensation item. A missing commitment row throws
 * RecordNotFoundException.
 */
using System;
using Ixritec.BusinessLayer.Documents.Compensations;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Budgets
{
   public class ReadOnlyCompensationCommitment : ReadOnlyCommitment
   {
      /// <summary>
      /// All three Lazy fields are assigned in FillCompensationFieldsFromDataReader. The item
      /// accessors read _finalCompensation.Value, so the compensation object is built once and
      /// shared with the item.
      /// </summary>
      private Lazy<FinalCompensation> _finalCompensation;
      private Lazy<ReadOnlyCompensatedItem> _compensatedItem;
      private Lazy<ReadOnlyCompensationItem> _compensationItem;

      internal ReadOnlyCompensationCommitment(int readOnlyCommitmentInternalId)
      {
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
            // An unknown id fails here, so no half-filled object is returned.
            if (dataReaderRow == null)
               throw new RecordNotFoundException();

            // Both fill steps must run inside the using block, while the row is still open.
            FillFieldsFromDataReader(dataReaderRow);
            this.FillCompensationFieldsFromDataReader(dataReaderRow);
         }
      }

      public int CompensationInternalId { get; private set; }

      public int CompensationItemInternalId { get; private set; }

      public FinalCompensation Compensation => _finalCompensation.Value;

      public ReadOnlyCompensatedItem CompensatedItem => _compensatedItem.Value;

      public ReadOnlyCompensationItem CompensationItem => _compensationItem.Value;

      public override CommitmentType Type => CommitmentType.Compensation;

      private void FillCompensationFieldsFromDataReader(DbDataReaderRow dataReaderRow)
      {
         // Null ids become 0. The Exists column below, not these ids, tells whether the linked
         // order row is present.
         this.CompensationInternalId = dataReaderRow.GetIntValue("CompensationInternalID").GetValueOrDefault();
         this.CompensationItemInternalId = dataReaderRow.GetIntValue("CompensationItemInternalID").GetValueOrDefault();
         // Comes from the left join on OrderRow. It is null when no row matches the stored order
         // and item ids, even when those ids are set.
         var existsCompensationItemInternalId = dataReaderRow.GetIntValue("ExistsCompensationItemInternalID");
         // The compensation is built only when the item row exists. For example, ids 12 and 3 with
         // no matching OrderRow make Compensation return null.
         _finalCompensation = new Lazy<FinalCompensation>(
            () => !existsCompensationItemInternalId.HasValue
                     ? null
                     : new FinalCompensation(this.CompensationInternalId));

         var itemType = dataReaderRow.GetIntValue("CompensationItemType");
         // The stored integer is cast straight to the enum, and a null column stays null.
         CompensationItemType? compensationItemType = itemType.HasValue ? (CompensationItemType)itemType.Value : (CompensationItemType?)null;
         // With a null or unlisted item type both CompensatedItem and CompensationItem
         // return null.
         switch (compensationItemType)
         {
            // Compensated type: only CompensatedItem can be non-null. It is built from the shared
            // compensation and the item id, and only when the item row exists.
            case CompensationItemType.Compensated:
               _compensatedItem = new Lazy<ReadOnlyCompensatedItem>(() => !existsCompensationItemInternalId.HasValue
                                                                       ? null
                                                                       : new ReadOnlyCompensatedItem(_finalCompensation.Value, this.CompensationItemInternalId));
               _compensationItem = new Lazy<ReadOnlyCompensationItem>(() => null);
               break;
            // Compensation type is the mirror of the case above: only CompensationItem can be
            // non-null, under the same existence check.
            case CompensationItemType.Compensation:
               _compensatedItem = new Lazy<ReadOnlyCompensatedItem>(() => null);
               _compensationItem = new Lazy<ReadOnlyCompensationItem>(() => !existsCompensationItemInternalId.HasValue
                                                                          ? null
                                                                          : new ReadOnlyCompensationItem(_finalCompensation.Value, this.CompensationItemInternalId));
               break;
            default:
               _compensatedItem = new Lazy<ReadOnlyCompensatedItem>(() => null);
               _compensationItem = new Lazy<ReadOnlyCompensationItem>(() => null);
               break;
         }
      }
   }
}
