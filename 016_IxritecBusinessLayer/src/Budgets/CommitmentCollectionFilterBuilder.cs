/*
 * Narrows a commitment query to one kind of commitment by adding a condition that the matching
 * link column of the Commitment row is set.
 */
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Budgets
{
   public class CommitmentCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
   {
      private const string OnlyOrderCommitmentStatement =
         "\r\n         AND (Commitment.Order_ORD_TID is not null) ";

      private const string OnlyBookingSheetCommitmentStatement =
         "\r\n         AND (Commitment.BookingSheetOrder_BSOH_ID is not null) ";

      private const string OnlyCompensationCommitmentStatement =
         "\r\n         AND (Commitment.Compensation_ORD_TID is not null) ";

      public void FilterCommitmentsWithType(CommitmentType commitmentType)
      {
         // Each filter text begins with AND, so it is appended to an existing condition. A
         // CommitmentType value not listed here adds no filter. Calling the method twice adds two
         // filters rather than replacing the first.
         switch (commitmentType)
         {
            case CommitmentType.Order:
               this.AddFilter(new Filter(
                  OnlyOrderCommitmentStatement));
               break;
            case CommitmentType.BookingSheet:
               this.AddFilter(new Filter(
                  OnlyBookingSheetCommitmentStatement));
               break;
            case CommitmentType.Compensation:
               this.AddFilter(new Filter(
                  OnlyCompensationCommitmentStatement));
               break;
         }
      }
   }
}
