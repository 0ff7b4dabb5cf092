/*
 * Shared string constants for the updater contract: the XML namespace for its data contracts,
 * relative URIs appended after the service base path, operation method names and request parameter
 * names.
 */
namespace Ixritec.Updater.Contract
{
    public class Definitions
    {
        /// <summary>
        /// Each data contract here uses this as its XML namespace, so changing it changes the
        /// serialized form that peers must match.
        /// </summary>
        public const string Namespace = "http://schemas.ixritec.example/2012/07/Updater";

        public const string BaseUriPostfix = "/Updater/UpdaterService.svc";
        public const string GetAllPackageListUri = "/AllPackageList";
        public const string GetPackageListUri = "/PackageList";
        public const string GetPackageUri = "/Package";
        /// <summary>
        /// The session id travels in the query string; SessionIdPlaceholder is the token to
        /// replace, while the _v2 path leaves it out.
        /// </summary>
        public const string CheckForUpdatesUri = "/CheckForUpdates?sessionId={sessionId}";
        public const string CheckForUpdatesUri_v2 = "/CheckForUpdates";
        public const string AcknowledgeInstallationUri = "/AcknowledgeInstallation";
        public const string ColdStartUri = "/ColdStart";
        public const string HealthUri = "/Health";

        public const string GetAllPackageListMethod = "GetAllPackageList";
        public const string GetPackageListMethod = "GetPackageList";
        public const string GetPackageMethod = "GetPackage";
        public const string CheckForUpdatesMethod = "CheckForAvailableUpdates";
        public const string AcknowledgeInstallationMethod = "AcknowledgeInstallation";

        public const string HamiltonLoginParameter = "login";
        public const string HamiltonPasswordParameter = "password";
        public const string PlatformParamater = "platform";
        public const string PackageIdParameter = "packageId";
        public const string InstallationResultParameter = "installationResult";
        public const string HamiltonSessionIdParameter = "sessionId";
        public const string SessionIdPlaceholder = "{sessionId}";
    }
}
