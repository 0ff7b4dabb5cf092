/*
 * Adapts the application's IAesEncryption to the issue reporter's IAesEncryption interface.
 * Encrypt and Decrypt pass their data, password and salt straight to the wrapped instance.
 */
namespace Ixritec.ApplicationLayer.Core.ReportIssues.Wrappers
{
    internal class IssueReporterAesEncryption : DalleZo.IssueReporter.Core.IAesEncryption
    {
        /// <summary>
        /// The application-side encryptor that does all the work; this wrapper adds no logic of its
        /// own.
        /// </summary>
        private readonly IAesEncryption _aesEncryption;

        internal IssueReporterAesEncryption(IAesEncryption aesEncryption)
        {
            _aesEncryption = aesEncryption;
        }

        public byte[] Encrypt(string dataToEncrypt, string password, string salt)
        {
            return _aesEncryption.Encrypt(dataToEncrypt, password, salt);
        }

        public string Decrypt(byte[] dataToDecrypt, string password, string salt)
        {
            return _aesEncryption.Decrypt(dataToDecrypt, password, salt);
        }
    }
}
