namespace DorveNo.Common.Interfaces
{
	/// <summary>
	/// Interface for encryption service
	/// </summary>
	public interface IEncryptionService
	{
		/// <summary>
		/// Encrypts a string using Rijndael algorithm
		/// </summary>
		/// <param name="value">value to encrypt</param>
		/// <returns>encrypted string</returns>
		string EncryptStringRijndael(string value);
		/// <summary>
		/// Decrypts an encoded string, using Rijndael algorithm.
		/// </summary>
		/// <param name="input">A base64 encoded string to decrypt</param>
		/// <returns>decrypted string</returns>
		string DecryptString(string input);
	}
}
