/*
 * Turns a string into AES ciphertext and back, deriving the key and IV from a password and salt
 * with PBKDF2. Both methods run the same derivation steps, so data encrypted with a given password
 * and salt decrypts only with that same pair. Neither method throws: failures come back as null
 * from Encrypt and as an empty string from Decrypt.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using DalleZo.IssueReporter.Core;

namespace DalleZo.AndroidIssueReporterService.Implementations
{
    internal class AesEncryption : IAesEncryption
    {
        /// <summary>
        /// Returns the ciphertext bytes, or null if any step throws, such as on a null password or
        /// salt.
        /// </summary>
        public byte[] Encrypt(string dataToEncrypt, string password, string salt)
        {
            AesManaged aes = null;
            MemoryStream output = null;
            CryptoStream cs = null;
            try
            {
                // The salt is encoded as UTF-16, so the same salt string must be passed to
                // Decrypt.
                var pdb = new Rfc2898DeriveBytes(password, Encoding.Unicode.GetBytes(salt));
                aes = new AesManaged();
                aes.Key = pdb.GetBytes(aes.KeySize / 8);
                // Reset restarts the derived byte stream, so the IV is taken from its beginning
                // again; Decrypt repeats these exact steps to get matching values.
                pdb.Reset();
                aes.IV = pdb.GetBytes(aes.BlockSize / 8);

                output = new MemoryStream();
                cs = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write);

                // Encoding.Unicode is UTF-16, so each character becomes two bytes; for example, 5
                // characters give 10 bytes, which padding fills out to one 16-byte block.
                var clearBytes = Encoding.Unicode.GetBytes(dataToEncrypt);
                cs.Write(clearBytes, 0, clearBytes.Length);
                // Writes the last padded block; without it, ToArray would miss the final block of
                // ciphertext.
                cs.FlushFinalBlock();
                return output.ToArray();
            }
#pragma warning disable CA1031 // Do not catch general exception types
            catch (Exception)
#pragma warning restore CA1031 // Do not catch general exception types
            {
                return null;
            }
            finally
            {
                cs?.Close();
                output?.Close();
                aes?.Clear();
            }
        }

        /// <summary>
        /// Returns the decrypted text, or an empty string when the password, salt or data don't
        /// match, because a padding or other failure is swallowed.
        /// </summary>
        public string Decrypt(byte[] dataToDecrypt, string password, string salt)
        {
            AesManaged aes = null;
            MemoryStream output = null;
            CryptoStream cs = null;
            var result = "";
            try
            {
                var pdb = new Rfc2898DeriveBytes(password, Encoding.Unicode.GetBytes(salt));
                aes = new AesManaged();
                aes.Key = pdb.GetBytes(aes.KeySize / 8);
                pdb.Reset();
                aes.IV = pdb.GetBytes(aes.BlockSize / 8);

                output = new MemoryStream();
                cs = new CryptoStream(output, aes.CreateDecryptor(), CryptoStreamMode.Write);

                cs.Write(dataToDecrypt, 0, dataToDecrypt.Length);
                cs.FlushFinalBlock();

                var finalResult = output.ToArray();
                // The bytes are read back as UTF-16 to mirror the encoding Encrypt used.
                result = Encoding.Unicode.GetString(finalResult, 0, finalResult.Length);
            }
#pragma warning disable CA1031 // Do not catch general exception types
            catch (Exception)
#pragma warning restore CA1031 // Do not catch general exception types
            {
            }
            finally
            {
                cs?.Close();
                output?.Close();
                aes?.Clear();
            }
            
            return result;
        }
    }
}
