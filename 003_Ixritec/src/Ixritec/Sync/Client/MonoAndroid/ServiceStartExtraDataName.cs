/*
 * Intent extra keys that callers set when starting SyncService to pass connection, server, user,
 * authentication, certificate, folder and mode settings.
 */
namespace Ixritec.Sync.Client.MonoAndroid
{
    public class ServiceStartExtraDataName
    {
        public const string ConnectionString = "connectionString";
        public const string ServerUri = "serverUri";
        public const string UserId = "userId";
        public const string SyncMode = "syncMode";
        public const string BasicAuthLogin = "basicAuthLogin";
        public const string BasicAuthPassword = "basicAuthPassword";
        public const string CertificateAlias = "certificateAlias";
        public const string NotificationDescription = "notificationDescription";
        public const string BlobsFolderPath = "blobsFolderPath";
        public const string DebugMode = "debugMode";
        public const string AllowMobileConnectionForData = "allowMobileConnectionForData";
        public const string AllowMobileConnectionForBlobs = "allowMobileConnectionForBlobs";
        public const string BlobFilePath = "blobFilePath";
        public const string ExecuteUpgrade = "executeUpgrade";
        /// <summary>
        /// AccessKey is capitalised, unlike the other public keys, and extra lookup is
        /// case-sensitive, so callers must use this exact spelling.
        /// </summary>
        public const string AccessKey = "AccessKey";
        /// <summary>
        /// Internal, so only this assembly can refer to the key name.
        /// </summary>
        internal const string UserSessionIdParam = "UserSessionId";
    }
}
