/*
 * Holds the action names for broadcasts that the service sends about package creation, package
 * upload and unhandled failures.
 */
namespace DalleZo.AndroidIssueReporterService
{
    internal class BroadcastAction
    {
        public const string PackageCreated = "dalleZo.androidIssueReporterService.packageCreated";
        public const string PackageUploaded = "dalleZo.androidIssueReporterService.packageUploaded";
        /// <summary>
        /// The service sends this action with the exception text under the Exception extra when
        /// starting an upload fails.
        /// </summary>
        public const string UnhandledException = "dalleZo.androidIssueReporterService.unhandledException";
    }
}
