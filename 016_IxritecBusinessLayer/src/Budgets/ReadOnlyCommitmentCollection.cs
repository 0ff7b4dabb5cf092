/*
 * Lists the created commitments of one customer that were committed by one user, newest first.
 * Each listed commitment is linked to an order, booking sheet or compensation, and to a
 * budget-territory assignment. The base collection works with COM_ID keys taken from the data
 * source and condition, and filters from a CommitmentCollectionFilterBuilder narrow the list
 * further. Each item is loaded on demand. A first query reads which link columns are set, and the
 * matching read-only subclass is then constructed.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Budgets
{
   public class ReadOnlyCommitmentCollection : BusinessObjectCollection<int, ReadOnlyCommitment>
   {
      private const string CreatedStatus = "Created";
      /// <summary>
      /// The inner join drops any commitment whose budget and territory pair has no
      /// BudgetTerritoryAssignment row.
      /// </summary>
      private const string DataSource =
         "\r\n         Commitment\r\n            join BudgetTerritoryAssignment \r\n" +
         "              on     BudgetTerritoryAssignment.BUD_ID = Commitment.BUD_ID\r\n" +
         "                 and BudgetTerritoryAssignment.TER_ID = Commitment.TER_ID";

      /// <summary>
      /// The last clause excludes commitments with none of the three links, which keeps the list to
      /// the cases LoadCommitment can build.
      /// </summary>
      private const string ConditionStatement =
         "\r\n         AND Commitment.CUS_ID = @cusId \r\n" +
         "         AND Commitment.COM_Status = @statusCreated \r\n" +
         "         AND Commitment.COM_CommitedBy = @userId\r\n" +
         "         AND (   (Commitment.Order_ORD_TID is not null) \r\n" +
         "              or (Commitment.BookingSheetOrder_BSOH_ID is not null)\r\n" +
         "              or (Commitment.Compensation_ORD_TID is not null))";

      private const string CommitmentTypeStatement =
         "\r\n         select Commitment.Order_ORD_TID as OrderInternalID,\r\n" +
         "                Commitment.BookingSheetOrder_BSOH_ID as BSOInternalID,\r\n" +
         "                Commitment.Compensation_ORD_TID as CompensationInternalID\r\n" +
         "           from Commitment\r\n" +
         "          where Commitment.COM_ID = @CommitmentId";

      internal ReadOnlyCommitmentCollection(Customer customer, User user)
         : base(
            "COM_ID", DataSource, ConditionStatement,
            new DbIntParameter("userId", user.UserInternalId),
            new DbIntParameter("cusId", customer.CustomerInternalId),
            new DbStringParameter("statusCreated", CreatedStatus))
      {
         // Sorts by commit time converted to local time, descending, so the newest commitment
         // comes first.
         this.SetItemsOrder(new SortingDescription("datetime(COM_CommitedAt,\'localtime\')", SortingDirection.Descending));
      }

      public ReadOnlyCommitment GetReadOnlyCommitment(int readOnlyCommitmentInternalId)
      {
         return this.GetObjectByInternalId(readOnlyCommitmentInternalId);
      }

      public ReadOnlyCommitment GeReadOnlyCommitmentAtIndex(int index)
      {
         return this.GetObjectAtIndex(index);
      }

      /// <summary>
      /// Accepts only the commitment filter builder and passes it on to the base LoadItems.
      /// </summary>
      public IEnumerable<int> LoadItems(CommitmentCollectionFilterBuilder filterBuilder)
      {
         return base.LoadItems(filterBuilder);
      }

      protected override ReadOnlyCommitment Load(int commitmentInternalId)
      {
         return LoadCommitment(commitmentInternalId);
      }

      private ReadOnlyCommitment LoadCommitment(int commitmentInternalId)
      {
         ReadOnlyCommitment result;
         using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
            CommitmentTypeStatement,
            true,
            new DbIntParameter("CommitmentId", commitmentInternalId)))
         {
            if (dataReaderRow == null)
               throw new RecordNotFoundException();

            // The order link is checked first, then compensation, then booking sheet, so a row
            // with several links becomes the first match. For example, a row with both an order id
            // and a compensation id loads as ReadOnlyOrderCommitment. A row with none throws
            // RecordNotFoundException, like a missing row.
            if (dataReaderRow.GetIntValue("OrderInternalID").HasValue)
               result = new ReadOnlyOrderCommitment(commitmentInternalId);
            else if (dataReaderRow.GetIntValue("CompensationInternalID").HasValue)
               result = new ReadOnlyCompensationCommitment(commitmentInternalId);
            else if (dataReaderRow.GetIntValue("BSOInternalID").HasValue)
               result = new ReadOnlyBookingSheetCommitment(commitmentInternalId);
            else
               throw new RecordNotFoundException();
         }

         return result;
      }
   }
}
