/*
 * Holds the intent action string that the issue reporter service registers for and that starts a
 * package upload.
 */
namespace DalleZo.AndroidIssueReporterService
{
    public class ActionTypeName
    {
        internal const string UploadPackage = "dalleZo.issueReporter.uploadPackage";
    }
}
