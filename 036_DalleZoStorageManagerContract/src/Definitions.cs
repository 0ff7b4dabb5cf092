/*
 * String constants shared by the storage contract. They cover the data-contract XML namespace,
 * service endpoint paths, query parameter names with matching {..} placeholders, the %..% macros
 * that the link creators substitute into connection URLs, object type names and single-letter
 * permission codes. Several of them only work when combined with others.
 */
namespace DalleZo.StorageManager.Contract
{
    // ReSharper disable once InconsistentNaming
    public class Definitions
    {
        public const string Namespace = "http://schemas.dallezo.com/VTE/v10";

        /// <summary>
        /// Endpoint paths end in '?' and parameter names end in '='. A query is therefore built as
        /// path, then name, then value, with any further pairs joined by MoreParamterSymbol.
        /// </summary>
        public const string StorageConnectionUri_v2 = "/StorageConnection_v2?";
        public const string StorageConnectionUri = "/StorageConnection?";

        public const string StorageHealthCheckUri = "/HealthCheck?";

        public const string GetStorageConnectionUri = "/GetStorageConnection?";

        public const string StorageConnectionMethod = "GET";

        public const string VerificationNonceUri = "/VerificationNonce?";

        public const string VerificationNonceMethod = "GET";

        public const string NonceParameterName = "nonce=";

        public const string NoncePlaceholder = "{nonce}";

        public const string UserSessionIdPlaceholder = "{userSessionId}";

        public const string UserSessiodIdParameterName = "userSessionId=";

        public const string ObjectTypePlaceholder = "{objectType}";

        public const string ObjectTypeParameterName = "objectType=";

        public const string VerificationKeyParameterName = "verificationKey=";

        public const string VerificationKeyPlaceholder = "{verificationKey}";

        public const string PermissionsParameterName = "permissions=";

        public const string PermissionsPlaceholder = "{permissions}";

        public const string UrlAdditionalsParameterName = "urlAdditionals=";

        public const string UrlAdditionalsPlaceholder = "{urlAdditionals}";

        public const string MoreParamterSymbol = "&";

        /// <summary>
        /// UrlAzureLinkCreator substitutes UrlAdditionalMacro, and
        /// UrlOnPremiseWithSasTokenLinkCreator substitutes MacroMethodName and BaseUrlParameter.
        /// Both substitute MacroMethodParameter.
        /// </summary>
        public const string UrlAdditionalMacro = "%UrlAdditional%";

        public const string MacroMethodParameter = "%MethodParameter%";

        public const string MacroBlobsPrefix = "%BlobsPrefix%";

        public const string MacroMethodName = "%MethodName%";

        /// <summary>
        /// This is a composite format string in which {0} takes the listing prefix. For example,
        /// prefix "in/" gives "?restype=container&amp;comp=list&amp;prefix=in/&amp;", and the
        /// trailing '&amp;' leaves room for the rest of the connection URL's query.
        /// </summary>
        public const string ListOfBlobsUriParameterWithPrefix = "?restype=container&comp=list&prefix={0}&";

        public const string FileUriWithToken = "/FileWithToken?fileName=";

        public const string FilesMetadataWithToken = "/FilesMetadataWithToken?prefix=";

        /// <summary>
        /// This value itself contains the %MethodParameter% macro. The Azure creator must therefore
        /// insert it before replacing %MethodParameter%, or the file name never reaches the path.
        /// </summary>
        public const string BlobActionUriParameter = "/%MethodParameter%?";

        public const string BaseUrlParameter = "%baseUrl%";

        /// <summary>
        /// These are the object type names as sent on the wire. Dir and Ocr are spelled "DIR" and
        /// "OCR" here, and InterfaceFiles has no BlobType member.
        /// </summary>
        public const string ObjectTypeInterfaceFiles = "InterfaceFiles";

        public const string ObjectTypeInterfaceArtefacts = "InterfaceArtefacts";

        public const string ObjectTypeBlob = "Blob";

        public const string ObjectTypeDir = "DIR";

        public const string ObjectTypeIssueReports = "IssueReports";

        public const string ObjectTypeSalesFolder = "SalesFolder";

        public const string ObjectTypeSynchronization = "Synchronization";

        public const string ObjectTypeOcr = "OCR";

        /// <summary>
        /// Single-letter permission codes for the permissions parameter.
        /// </summary>
        public const string ReadPermission = "r";

        public const string WritePermission = "w";

        public const string DeletePermission = "d";

        public const string ListPermission = "l";

        public const string AddPermission = "a";

        public const string CreatePermission = "c";

        public const string UpdatePermission = "u";

        public const string ProcessPermission = "p";
    }
}
