/*
 * Commitment states numbered 0 to 2; Draft is the default value.
 */
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Budgets
{
    public enum CommitmentStatus {
        Draft = 0,
        Created = 1,
        Settled = 2
    }
}
