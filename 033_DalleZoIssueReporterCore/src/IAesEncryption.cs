namespace DalleZo.IssueReporter.Core
{
	/// <summary>
	/// Encrypts the stored upload settings of a package; the platform gives the implementation.
	/// </summary>
	public interface IAesEncryption
	{
		byte[] Encrypt(string dataToEncrypt, string password, string salt);

		string Decrypt(byte[] dataToDecrypt, string password, string salt);
	}
}
