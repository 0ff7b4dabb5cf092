/*
 * Logs a Login entry through the session's OperationLogsManager with this instance's hash code as
 * the id; Login is unpaired, so the entry is written without using the stack.
 */
using System.Threading.Tasks;
using Ixritec.BusinessLayer.OperationLogs;

namespace Ixritec.ApplicationLayer.OperationLogs
{
    public class StartAppOperationLog
    {
        public async Task LogAsync()
        {
            await ApplicationSessionContext.Instance.OperationLogsManager.LogAsync(OperationCode.Login, GetHashCode(), null, null);
        }
    } 
}
