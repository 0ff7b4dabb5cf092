/*
 * Constants for an issue-reporting service contract: the XML namespace shared by the data
 * contracts, and a relative route plus HTTP verb for each operation. The original routes end with
 * "?userSessionId=" so a session value can follow directly. Each _v2 route either ends with "?" or
 * has no query string.
 */
namespace DalleZo.IssueReporter.Contract
{
    public class Definitions
    {
        /// <summary>
        /// The DataContract attributes in the result and connection classes use this as their
        /// namespace, so both sides must agree on it.
        /// </summary>
        public const string Namespace = "http://schemas.dallezo.example/VTE/v10";
        public const string UploadPackageUri = "/UploadPackage?userSessionId=";
        public const string UploadPackageUri_v2 = "/UploadPackage_v2?";
        public const string UploadPackageMethod = "POST";
        public const string FileWasSuccessfullyUploadedUri = "/FileWasSuccessfullyUploaded?userSessionId=";
        public const string FileWasSuccessfullyUploadedUri_v2 = "/FileWasSuccessfullyUploaded_v2";
        public const string FileWasSuccessfullyUploadedMethod = "POST";
        public const string GetStorageConnectionUri = "/GetStorageConnection?userSessionId=";
        public const string GetStorageConnectionUri_v2 = "/GetStorageConnection_v2?";
        public const string GetStorageConnectionMethod = "GET";
        /// <summary>
        /// Brace-delimited token for the session id, unlike the routes above that expect the value
        /// to be appended after them.
        /// </summary>
        public const string UserSessionIdPlaceholder = "{userSessionId}";
        /// <summary>
        /// The leading "&amp;" lets this follow a session value, for example
        /// "/UploadPackage?userSessionId=" + "abc" + "&amp;fileName=" + "x.zip".
        /// </summary>
        public const string FileNameParameter = "&fileName=";
        /// <summary>
        /// No leading "&amp;", so it can follow a _v2 route ending in "?", as in
        /// "/UploadPackage_v2?fileName_v2=".
        /// </summary>
        public const string FileNameParameter_v2 = "fileName_v2=";
        public const string FileNamePlaceholder = "{fileName}";
        public const string DeleteExpiredReportsUri = "/DeleteExpiredReports?userSessionId=";
        public const string DeleteExpiredReportsUri_v2 = "/DeleteExpiredReports_v2";
        public const string DeleteExpiredReportsMethod = "DELETE";
        public const string DeleteReportUri = "/DeleteReport?userSessionId=";
        public const string DeleteReportUri_v2 = "/DeleteReport_v2?";
        public const string DeleteReportMethod = "DELETE";
        public const string GetDownloadReportUri = "/GetDownloadReportUrl?userSessionId=";
        public const string GetDownloadReportUri_v2 = "/GetDownloadReportUrl_v2?";
        public const string GetDownloadReportUriMethod = "GET";
        public const string GetListOfReportsNamesUri = "/GetListOfReportsNames?userSessionId=";
        public const string GetListOfReportsNamesUri_v2 = "/GetListOfReportsNames_v2";
        public const string GetListOfReportsNamesUriMethod = "GET";
    }
}
