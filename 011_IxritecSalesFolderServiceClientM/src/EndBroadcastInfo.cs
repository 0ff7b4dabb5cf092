/*
 * Holds one request's outcome until it becomes an end broadcast intent: the fixed broadcast
 * action, a return code, the caller's request id and optional details.
 */
namespace Ixritec.SalesFolderService.Client.MonoAndroid
{
    public class EndBroadcastInfo
    {
        private readonly string action;
        public EndBroadcastInfo(string action)
        {
            this.action = action;
        }

        public string Action
        {
            get
            {
                return action;
            }
        }
        public int ReturnCode { get; set; }
        public string? IntentId { get; set; }
        public string? ReturnCodeDetails { get; set; }
    }
}
