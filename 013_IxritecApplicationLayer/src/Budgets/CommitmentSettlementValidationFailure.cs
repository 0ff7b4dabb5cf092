/*
 * Reasons a commitment settlement fails: empty amount, or more than the committed amount.
 */
namespace Ixritec.ApplicationLayer.Budgets
{
    public enum CommitmentSettlementValidationFailure
    {
        SettledAmountIsEmpty,
        SettledAmountGreaterThanCommitedAmount
    }
}
