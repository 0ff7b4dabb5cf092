/*
 * Lists the settled commitments that a given user settled for a given customer, newest settlement
 * first. Each one is loaded as the subclass that matches its linked document. The base collection
 * works from the key column, data source and condition given to the constructor. When an item is
 * needed it calls Load, which reads the three link columns and picks the order, compensation or
 * booking-sheet class. That class then reruns its own full query.
 */
namespace Ixritec.BusinessLayer.Budgets
{
   using System.Collections.Generic;

   using Ixritec.BusinessLayer.Customers;
   using Ixritec.BusinessLayer.Infrastructure;
   using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
   using Ixritec.BusinessLayer.Users;

   public class SettledCommitmentCollection : BusinessObjectCollection<int, SettledCommitment>
   {
      private const string SettledStatus = "Settled";
      /// <summary>
      /// The inner join drops any commitment whose budget and territory pair has no
      /// BudgetTerritoryAssignment row.
      /// </summary>
      private const string DataSource = 
      @"
         Commitment
            join BudgetTerritoryAssignment 
              on     BudgetTerritoryAssignment.BUD_ID = Commitment.BUD_ID
                 and BudgetTerritoryAssignment.TER_ID = Commitment.TER_ID";

      /// <summary>
      /// Rows with none of the three document links are excluded, which matches LoadCommitment: it
      /// cannot build a commitment without one.
      /// </summary>
      private const string ConditionStatement = 
      @"
         AND Commitment.CUS_ID = @cusId 
         AND Commitment.COM_Status = @statusSettled 
         AND Commitment.COM_SettledBy = @userId
         AND (   (Commitment.Order_ORD_TID is not null) 
              or (Commitment.BookingSheetOrder_BSOH_ID is not null)
              or (Commitment.Compensation_ORD_TID is not null))";

      private const string CommitmentTypeStatement = 
      @"
         select Commitment.Order_ORD_TID as OrderInternalID,
                Commitment.BookingSheetOrder_BSOH_ID as BSOInternalID,
                Commitment.Compensation_ORD_TID as CompensationInternalID
           from Commitment
          where Commitment.COM_ID = @CommitmentId";

      internal SettledCommitmentCollection(Customer customer, User user)
         : base("COM_ID", DataSource, ConditionStatement,
            new DbIntParameter("userId", user.UserInternalId),
            new DbIntParameter("cusId", customer.CustomerInternalId),
            new DbStringParameter("statusSettled", SettledStatus, true))
      {
         // Applies the SQLite datetime function with the localtime modifier to the settlement
         // timestamp. Descending order puts the latest settlement at index 0.
         this.SetItemsOrder(new SortingDescription("datetime(COM_SettledAt,'localtime')", SortingDirection.Descending));
      }

      public SettledCommitment GetSettledCommitment(int settledCommitmentInternalId)
      {
         return this.GetObjectByInternalId(settledCommitmentInternalId);
      }

      public SettledCommitment GetSettledCommitmentAtIndex(int index)
      {
         return this.GetObjectAtIndex(index);
      }

      public IEnumerable<int> LoadItems(CommitmentCollectionFilterBuilder filterBuilder)
      {
         return base.LoadItems(filterBuilder);
      }

      protected override SettledCommitment Load(int commitmentInternalId)
      {
         return LoadCommitment(commitmentInternalId);
      }

      private SettledCommitment LoadCommitment(int commitmentInternalId)
      {
         // Only the link columns are read here. The chosen subclass constructor queries the same
         // row again for the full data, so each load costs two queries.
         using (DbDataReaderRow dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(CommitmentTypeStatement, true, new DbIntParameter("CommitmentId", commitmentInternalId)))
         {
            if (dataReaderRow == null)
            {
               throw new RecordNotFoundException();
            }

            // Checked in the order order, compensation, booking sheet. A row linked to both an
            // order and a compensation therefore loads as SettledOrderCommitment.
            if (dataReaderRow.GetIntValue("OrderInternalID") != null)
            {
               return new SettledOrderCommitment(commitmentInternalId);
            }

            if (dataReaderRow.GetIntValue("CompensationInternalID") != null)
            {
               return new SettledCompensationCommitment(commitmentInternalId);
            }

            if (dataReaderRow.GetIntValue("BSOInternalID") != null)
            {
               return new SettledBookingSheetCommitment(commitmentInternalId);
            }

            // Reached when the commitment exists but has no link, for example when it is loaded by
            // an id that the collection's condition would have excluded.
            throw new RecordNotFoundException();
         }
      }
   }
}
