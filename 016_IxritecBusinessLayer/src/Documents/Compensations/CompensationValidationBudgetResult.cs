/*
 * Compensation validation result that also carries the affected budget and how much it is
 * overspent; the caller supplies both the failure identifier and the severity.
 */
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Documents.Compensations
{
   public class CompensationValidationBudgetResult : CompensationValidationResult
   {
      internal CompensationValidationBudgetResult(ValidationResultType type, CompensationValidationFailure identification, Budget budget, decimal overspentBudgetAmount)
         : base(type, identification)
      {
         Budget = budget;
         OverspentBudgetAmount = overspentBudgetAmount;
      }

      public Budget Budget { get; private set; }

      public decimal OverspentBudgetAmount { get; private set; }
   }
}
