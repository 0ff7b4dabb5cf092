/*
 * Contract states running from Draft, value 0 and the default, to Inactive.
 */
namespace Ixritec.BusinessLayer.Contracts
{
    public enum ContractStatus
    {
        Draft = 0,
        Submitted = 1,
        Rejected = 2,
        Signed = 3,
        Active = 4,
        Inactive = 5,
    }
}
