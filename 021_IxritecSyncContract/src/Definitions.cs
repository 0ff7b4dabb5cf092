/*
 * Shared string constants for the synchronization contract: the XML namespace for all data
 * contracts, plus a relative URI and an HTTP verb for each service operation. URIs ending in
 * "sessionId=" expect the session id appended directly, for example "/Cancel?sessionId=" followed
 * by the id.
 */
namespace Ixritec.Sync.Contract
{
    public class Definitions
    {
        #region Versioning

        /// <summary>
        /// Every DataContract in this contract uses this namespace, so changing it changes the
        /// serialized XML and breaks peers that still use the old one.
        /// </summary>
        public const string Namespace = "http://schemas.ixritec.com/VSE/v10";

        #endregion

        #region BeginSynchronization

        public const string BeginSynchronizationUri = "/BeginSynchronization";
        public const string BeginSynchronizationMethod = "POST";

        #endregion

        #region Upload

        /// <summary>
        /// Brace-delimited placeholders and the "&amp;name=" parameter prefixes are the pieces for
        /// building the upload query beyond its session id.
        /// </summary>
        public const string SessionIdPlaceholder = "{sessionId}";
        public const string SyncResultTypeParameter = "&syncResultType=";
        public const string SyncResultTypePlaceholder = "{syncResultType}";
        public const string PackageSizeParameter = "&packageSize=";
        public const string PackageSizePlaceholder = "{packageSize}";
        public const string UploadUri = "/Upload?sessionId=";
        public const string UploadMethod = "POST";
        /// <summary>
        /// A plain name with no leading slash or query syntax, unlike the URI constants around it.
        /// </summary>
        public const string UploadPackageId = "PackageId";

        #endregion

        #region Download

        public const string DownloadUri = "/Download?sessionId=";
        public const string DownloadMethod = "GET";

        #endregion

        #region Upgrade

        public const string UpgradeUri = "/Upgrade";
        public const string UpgradeMethod = "POST";

        #endregion

        #region EndSynchronization

        public const string EndSynchronizationUri = "/EndSynchronization?sessionId=";
        public const string EndSynchronizationMethod = "DELETE";

        #endregion

        #region Ping

        public const string PingUri = "/Ping";
        public const string PingMethod = "POST";

        #endregion

        #region Cancel

        public const string CancelUri = "/Cancel?sessionId=";
        public const string CancelMethod = "POST";

        #endregion

        #region Health

        public const string HealthUri = "/Health";
        public const string HealthMethod = "GET";

        #endregion

        #region IsDownloadFinished

        public const string IsDownloadFinishedUri = "/IsDownloadFinished?sessionId=";
        public const string IsDownloadFinishedMethod = "GET";

        #endregion
    }
}
