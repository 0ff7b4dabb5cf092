/*
 * Holds the names of the intent extras that the service reads and writes.
 */
namespace DalleZo.AndroidIssueReporterService
{
    internal class ServiceExtraDataName
    {
        public const string UploadPackageData = "UploadPackageData";
        public const string PackageCreateDateTime = "PackageCreateDateTime";
        public const string PackageFilePath = "PackageFilePath";
        /// <summary>
        /// Carries the exception text in the unhandled-exception broadcast.
        /// </summary>
        public const string Exception = "Exception";
        public const string PackageFileName = "PackageFileName";
        public const string PackageFileSize = "PackageFileSize";
    }
}
