/*
 * Budget validity states: not yet valid, valid or no longer valid.
 */
namespace Ixritec.ApplicationLayer.Budgets
{
    public enum BudgetValidityStatus
    {
        NotValidYet,
        Valid,
        NoLongerValid,
    }
}
