/*
 * Logs a user logout request through the session's OperationLogsManager, tagged with this
 * instance's hash code as its id.
 */
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.OperationLogs
{
    public class ExitAppOperationLog
    {
        public async Task LogAsync()
        {
            await ApplicationSessionContext.Instance.OperationLogsManager.LogAsync(BusinessLayer.OperationLogs.OperationCode.LogOutUserRequest, GetHashCode());
        }
    }
}
