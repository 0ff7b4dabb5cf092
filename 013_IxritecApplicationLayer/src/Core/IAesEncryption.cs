/*
 * Encrypts a string to bytes and decrypts bytes back, each using a password and salt.
 */
namespace Ixritec.ApplicationLayer.Core
{
    internal interface IAesEncryption 
    {
        byte[] Encrypt(string dataToEncrypt, string password, string salt);

        string Decrypt(byte[] dataToDecrypt, string password, string salt);
    }
}
