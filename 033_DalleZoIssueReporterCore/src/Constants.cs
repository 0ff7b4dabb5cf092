/*
 * Shared names and formats: the service URL template filled with a base URL and a path, working
 * subfolder names, the timestamp format, and the settings-file extension.
 */
namespace DalleZo.IssueReporter.Core
{
    internal class Constants
    {
        internal const string IssueReporterServiceUrlPattern = "{0}/WebConsole/Addons/IssueReporterService/IssueReporterservice.svc{1}";

        internal const string TempFolderName = "Temp";

        internal const string PackageFolderName = "Packages";

        internal const string UploadFolderName = "Upload";

        internal const string DateTimeFormat = "yyyyMMddHHmm";

        internal const string DataFileExtension = ".dat";
    }
}
