/*
 * Contract for the approvals service: its URL, the count of pending customers with optional
 * cancellation, and the approval permission check.
 */
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Approvals
{
    public interface IApprovalsService
    {
        string GetApprovalsUrl();
        Task<int> CustomerPendingCountAsync(System.Threading.CancellationToken cancellation = default(System.Threading.CancellationToken));
        Task<bool> HasPermissionToApproveCustomers();
    }
}
