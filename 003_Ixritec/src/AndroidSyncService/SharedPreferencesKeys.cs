/*
 * Key names under which the sync service's settings and state are stored in shared preferences;
 * LastSyncDate uses the last-successful-sync key.
 */
namespace AndroidSyncService
{
    public class SharedPreferencesKeys
    {
        /// <summary>
        /// Each value is the stored key text itself, so changing a value leaves any setting already
        /// saved under the old text unreachable.
        /// </summary>
        public const string AllowMobileConnectionForData = "AllowMobileConnectionForDataKey";
        public const string AllowMobileConnectionForBlobs = "AllowMobileConnectionForBlobsKey";
        public const string ConnectionString = "ConnectionStringKey";
        public const string ServerUri = "ServerUriKey";
        public const string BaseUri = "BaseUriKey";
        public const string ServerAuthLogin = "ServerAuthLoginKey";
        public const string ServerAuthPass = "ServerAuthPassKey";
        public const string CertificateAlias = "CertificateAliasKey";
        public const string UserId = "UserIdKey";
        public const string BlobsFolderPath = "BlobsFolderPathKey";
        public const string AllowExecuteUpgrade = "AllowExecuteUpgrade";
        public const string DebugMode = "DebugModeKey";

        public const string LastSynchronizationSuccessfulDateTimeKey = " LastSynchronizationSuccessfulDateTime";
        public const string ConnectivityKey = "ConnectivityKey";
        public const string MobileDataConnectivityKey = "MobileDataConnectivityKey";
    }
}
