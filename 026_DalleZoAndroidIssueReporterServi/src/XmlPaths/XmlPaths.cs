/*
 * Holds the XPath expressions that locate fields in the UploadPackageData XML passed to the
 * service.
 */
namespace DalleZo.AndroidIssueReporterService.XmlPaths
{
    /// <summary>
    /// These paths have no leading slash, so they select from whatever node they are evaluated
    /// against; from the document node they reach the UploadPackageData root.
    /// </summary>
    internal class CreatePackageDataXmlPaths
    {
        internal const string FilesXmlPath = "UploadPackageData/Files/File";
        internal const string FoldersXmlPath = "UploadPackageData/Folders/Folder";
        internal const string PlatformXmlPath = "UploadPackageData/Platform";
        internal const string IdentifierXmlPath = "UploadPackageData/Identifier";
        internal const string UserLoginNameXmlPath = "UploadPackageData/UserLoginName";
    }

    /// <summary>
    /// These paths start with a slash, so they always select from the document root, whatever the
    /// context node.
    /// </summary>
    internal class UploadPackageDataXmlPaths
    {
        internal const string UserSessionIdXmlPath = "/UploadPackageData/UserSessionId";
        internal const string BaseUrlXmlPath = "/UploadPackageData/BaseUrl";
        internal const string ClientCertificateAliasXmlPath = "/UploadPackageData/ClientCertificateAlias";
        internal const string ServerCredentialUserNameXmlPath = "/UploadPackageData/ServerCredentialUserName";
        internal const string ServerCredentialPasswordXmlPath = "/UploadPackageData/ServerCredentialPassword";
        internal const string AllowMobileConnectionXmlPath = "/UploadPackageData/AllowMobileConnection";
        internal const string PackageSizeLimitXmlPath = "/UploadPackageData/PackageSizeLimit";
    }
}
