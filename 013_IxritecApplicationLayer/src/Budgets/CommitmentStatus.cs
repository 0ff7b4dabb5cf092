/*
 * Commitment lifecycle states, from draft through created to settled.
 */
namespace Ixritec.ApplicationLayer.Budgets
{
    public enum CommitmentStatus
    {
        Draft,
        Created,
        Settled,
    }
}
