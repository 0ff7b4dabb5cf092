/*
 * How a compensation draws on a budget: commitment (0) or spending (1).
 */
namespace Ixritec.BusinessLayer.Documents.Compensations
{
    public enum BudgetDeductionType
    {
        Commitment,
        Spending
    }
}
