namespace Ixritec.Sync.Client.Core
{
    /// <summary>
    /// The constants.
    /// </summary>
    internal class Constants
    {
        #region Constants and Fields

        /// <summary>
        /// DateTime format used in packages names.
        /// </summary>
        internal const string PackageDatetimeFormat = "yyyyMMddHHmmss";
        /// <summary>
        /// The upload package extension.
        /// </summary>
        internal const string UploadPackageExtension = ".zip";

        /// <summary>
        /// The download package extension.
        /// </summary>
        internal const string DownloadPackageExtension = ".xml";

        /// <summary>
        /// Package name separator.
        /// </summary>
        internal const char PackageSeparator = '_';

        /// <summary>
        /// Extension that UpgradeDatabase uses to find the downloaded script files.
        /// </summary>
        internal const string UpgradeScriptExtension = ".dat";

        /// <summary>
        /// Package name temporal extension.
        /// </summary>
        internal const string DownloadPackageTmpExtension = ".tmp";

        #endregion Constants and Fields
    }
}
