/*
 * Numeric result codes for sync outcomes, from missing parameters to canceled blob transfers. The
 * numbers are not contiguous, and any code that checks them by value breaks if one is changed.
 */
namespace Ixritec.Sync.Client.MonoAndroid
{
    public class AndroidReturnCode
    {
        public const int MandatoryParametersMissing = 1;
        public const int UnknownSyncMode = 2;
        public const int CertificateWithAliasNotFound = 12;
        public const int ErrorWhenLoadingCertificateWithAlias = 14;
        public const int SynServiceKilled = 15;
        public const int UnknownError = 16;
        public const int DownloadingBlobsFailure = 20;
        public const int UploadingBlobsFailure = 21;
        public const int NoInternetConnection = 550;
        public const int ServerError = 560;
        public const int UploadBlobsCanceled = 5001;
        public const int DownloadBlobsCanceled = 5002;
    }
}
