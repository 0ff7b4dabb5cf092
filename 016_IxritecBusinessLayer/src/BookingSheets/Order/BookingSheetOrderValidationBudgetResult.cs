using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
   /// <summary>
   /// Represents the result of BookingSheetOrder budget validation
   /// </summary>
   public class BookingSheetOrderValidationBudgetResult : BookingSheetOrderValidationResult
   {
      /// <summary>
      /// Gets the instance of Budget
      /// </summary>
      public Budget Budget { get; private set; }
      /// <summary>
      /// Gets total amount of overspent budget
      /// </summary>
      public decimal OverspentBudgetAmount { get; private set; }

      /// <summary>
      /// Carries the budget concerned and the amount by which it would be overspent alongside the
      /// base type and identification.
      /// </summary>
      internal BookingSheetOrderValidationBudgetResult(ValidationResultType type, BookingSheetOrderValidationFailure identification, Budget budget, decimal overspentBudgetAmount)
         : base(type, identification)
      {
         Budget = budget;
         OverspentBudgetAmount = overspentBudgetAmount;
      }
   }
}
