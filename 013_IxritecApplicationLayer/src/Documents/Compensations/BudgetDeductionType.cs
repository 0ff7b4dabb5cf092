/*
 * Budget deduction kinds: Commitment (0), then Spending (1).
 */
namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    public enum BudgetDeductionType
    {
        Commitment = 0,
        Spending
    }
}
