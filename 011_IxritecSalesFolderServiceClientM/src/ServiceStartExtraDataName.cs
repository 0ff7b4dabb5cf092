/*
 * Extra keys a caller puts on a start intent. Each action lists which ones must be present. Basic
 * auth, certificate alias and notification description are read when present but are not among the
 * Download or Remove requirements.
 */
namespace Ixritec.SalesFolderService.Client.MonoAndroid
{
    public class ServiceStartExtraDataName
    {
        public const string IntentId = "intentId";
        public const string StorageRoot = "storageRoot";
        public const string FileId = "fileId";
        public const string FileUpdated = "fileUpdated";
        public const string FileName = "fileName";
        public const string ServerUri = "serverUri";
        public const string SessionId = "sessionId";
        public const string BasicAuthLogin = "basicAuthLogin";
        public const string BasicAuthPassword = "basicAuthPassword";
        public const string CertificateAlias = "certificateAlias";
        public const string NotificationDescription = "notificationDescription";
    }
}
