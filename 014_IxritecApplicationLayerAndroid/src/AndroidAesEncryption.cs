/*
 * Encrypts a string into AES bytes and decrypts those bytes back into a string. The key and IV are
 * derived from a password and salt with PBKDF2, and both methods repeat the same derivation steps,
 * so only the same pair can reverse a result. Text, salt and plaintext are handled as UTF-16
 * bytes. Failures are not thrown: Encrypt returns null and Decrypt returns an empty string.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Ixritec.ApplicationLayer.Core;

namespace Ixritec.ApplicationLayer.Android
{
    public class AndroidAesEncryption : IAesEncryption
    {
			public byte[] Encrypt(string dataToEncrypt, string password, string salt)
			{
				try
				{
					var key = new Rfc2898DeriveBytes(password, Encoding.Unicode.GetBytes(salt));

					using (var aes = new AesManaged())
					{
						// With the default 256-bit key size this takes 32 bytes. Reset then
						// restarts the byte stream, so a given password and salt always yield the
						// same IV of 16 bytes.
						aes.Key = key.GetBytes(aes.KeySize / 8);
						key.Reset();
						aes.IV = key.GetBytes(aes.BlockSize / 8);

						using (var memoryStream = new MemoryStream())
						{
							using (var encryptStreem = new CryptoStream(memoryStream, aes.CreateEncryptor(),
							                                            CryptoStreamMode.Write))
							{
								// UTF-16 means the ciphertext length covers two bytes per
								// character before padding.
								var chipherBinary = Encoding.Unicode.GetBytes(dataToEncrypt);
								encryptStreem.Write(chipherBinary, 0, chipherBinary.Length);
								// Pads and writes the last block; without this the stream holds an
								// incomplete final block.
								encryptStreem.FlushFinalBlock();

								return memoryStream.ToArray();
							}
						}
					}
				}
				catch (Exception)
				{
					return null;
				}
			}

			public string Decrypt(byte[] dataToDecrypt, string password, string salt)
			{
				try
				{
					var key = new Rfc2898DeriveBytes(password, Encoding.Unicode.GetBytes(salt));
					using (var aes = new AesManaged())
					{
						aes.Key = key.GetBytes(aes.KeySize / 8);
						key.Reset();
						aes.IV = key.GetBytes(aes.BlockSize / 8);

						using (var memoryStream = new MemoryStream())
						{
							using (var encryptStreem = new CryptoStream(
								memoryStream, aes.CreateDecryptor(), CryptoStreamMode.Write))
							{
								// The decryptor writes plaintext into memoryStream, and
								// FlushFinalBlock strips the padding. A wrong password or salt
								// typically fails there with a padding error, which returns the
								// empty string.
								encryptStreem.Write(dataToDecrypt, 0, dataToDecrypt.Length);
								encryptStreem.FlushFinalBlock();
								var result = memoryStream.ToArray();

								return Encoding.Unicode.GetString(result, 0, result.Length);
							}
						}
					}
				}
				catch (Exception)
				{
					return string.Empty;
				}
			}
    }
}
