/*
 * Carries the per-file request: a fixed file name, server URI, user credentials and stream, plus
 * settable basic-auth, certificate and storage-type options. The URI creator writes StorageType
 * during link creation and SalesFolder reads it right after, so each operation modifies the
 * object.
 */
using System.IO;
using Ixritec.SalesFolderService.Client.Core.NetworkCommunication;
using DalleZo.StorageManager.Contract;

namespace Ixritec.SalesFolderService.Client.Core
{
    public class SalesFolderParams
    {
        readonly string fileName;
        readonly string baseServerUri;
        readonly IUserCredentials userCredentials;
        readonly Stream stream;

        public SalesFolderParams(
            string fileName,
            string baseServerUri,
            IUserCredentials userCredentials,
            Stream stream)
        {
            this.fileName = fileName;
            this.baseServerUri = baseServerUri;
            this.userCredentials = userCredentials;
            this.stream = stream;
        }

        public string FileName => fileName;
        public string BaseServerUri => baseServerUri;
        public IUserCredentials UserCredentials => userCredentials;
        public Stream Stream => stream;
        public string BasicAuthLogin { get; set; }
        public string BasicAuthPassword { get; set; }
        public string ClientCertificateAlias { get; set; }

        /// <summary>
        /// Whatever the caller sets here is overwritten when a link is created.
        /// </summary>
        public StorageType StorageType { get; set; }
    }
}
