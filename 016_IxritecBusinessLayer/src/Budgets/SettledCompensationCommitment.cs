/*
 * Loads one settled commitment linked to a compensation document line, by commitment id, and
 * exposes the compensation and its line as lazily built read-only objects. After the shared fields
 * are filled, FillCompensationFieldsFromDataReader reads the stored keys. From the joined order
 * row it also reads whether the line still exists and what type it is. The type decides which of
 * the two item properties can return an object. The other returns null, and both return null when
 * the line is missing.
 */
namespace Ixritec.BusinessLayer.Budgets
{
   using System;

   using Ixritec.BusinessLayer.Documents.Compensations;
   using Ixritec.BusinessLayer.Infrastructure;
   using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

   public class SettledCompensationCommitment : SettledCommitment
   {
      /// <summary>
      /// All three lazies are set in FillCompensationFieldsFromDataReader. The item lazies read
      /// this one, so they share a single FinalCompensation instance.
      /// </summary>
      private Lazy<FinalCompensation> _finalCompensation;
      private Lazy<ReadOnlyCompensatedItem> _compensatedItem;
      private Lazy<ReadOnlyCompensationItem> _compensationItem;

      internal SettledCompensationCommitment(int commitmentInternalId)
      {
         // CompensationItemType and ExistsCompensationItemInternalID come from the OrderRow join
         // on the compensation's order and line ids. Both are null when that row is missing.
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

            this.FillFieldsFromDataReader(dataReaderRow);
            this.FillCompensationFieldsFromDataReader(dataReaderRow);
         }
      }

      /// <summary>
      /// Stored keys from the commitment row, kept even when the linked line no longer exists. A
      /// null column becomes 0.
      /// </summary>
      public int CompensationInternalId { get; private set; }

      public int CompensationItemInternalId { get; private set; }

      /// <summary>
      /// Null when the joined line row is missing, even if the compensation document itself still
      /// exists, because only the line's presence is checked.
      /// </summary>
      public FinalCompensation Compensation => _finalCompensation.Value;

      public ReadOnlyCompensatedItem CompensatedItem => _compensatedItem.Value;

      public ReadOnlyCompensationItem CompensationItem => _compensationItem.Value;

      public override CommitmentType Type => CommitmentType.Compensation;

      private void FillCompensationFieldsFromDataReader(DbDataReaderRow dataReaderRow)
      {
         this.CompensationInternalId = dataReaderRow.GetIntValue("CompensationInternalID").GetValueOrDefault();
         this.CompensationItemInternalId = dataReaderRow.GetIntValue("CompensationItemInternalID").GetValueOrDefault();

         // Kept as a nullable local, so each lambda sees the result from load time without needing
         // the disposed reader.
         int? existsCompensationItemInternalId = dataReaderRow.GetIntValue("ExistsCompensationItemInternalID");

         this._finalCompensation = new Lazy<FinalCompensation>(
            () =>
            {
               if (existsCompensationItemInternalId == null)
               {
                  return null;
               }
               return new FinalCompensation(this.CompensationInternalId);
            });

         // The type comes from the joined order row, so it is null when that row is missing. A
         // null or unlisted type falls to the default case, where both item properties return
         // null.
         switch ((CompensationItemType?)dataReaderRow.GetIntValue("CompensationItemType"))
         {
            case CompensationItemType.Compensated:
               this._compensatedItem = new Lazy<ReadOnlyCompensatedItem>(
                  () =>
                     {
                        if (existsCompensationItemInternalId == null)
                        {
                           return null;
                        }

                        // The null check above ensures _finalCompensation.Value is not null here,
                        // because both lazies test the same captured value.
                        return new ReadOnlyCompensatedItem(this._finalCompensation.Value, this.CompensationItemInternalId);
                     });

               this._compensationItem = new Lazy<ReadOnlyCompensationItem>(() => null);

               break;
            case CompensationItemType.Compensation:

               this._compensatedItem = new Lazy<ReadOnlyCompensatedItem>(() => null);

               this._compensationItem = new Lazy<ReadOnlyCompensationItem>(
                  () =>
                  {
                     if (existsCompensationItemInternalId == null)
                     {
                        return null;
                     }

                     // Mirrors the Compensated branch with the roles swapped: only
                     // CompensationItem can yield an object.
                     return new ReadOnlyCompensationItem(this._finalCompensation.Value, this.CompensationItemInternalId);
                  });

               break;
            default:
               this._compensatedItem = new Lazy<ReadOnlyCompensatedItem>(() => null);
               this._compensationItem = new Lazy<ReadOnlyCompensationItem>(() => null);
               break;
         }
      }
   }
}
