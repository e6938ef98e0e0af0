/*
 * Wraps Encrypt.EncryptDataBase64 for strings: the text goes in as a UTF-8 stream, and the output
 * is read back from a memory stream, with the same fixed key bytes in all three methods. The
 * boolean argument chooses the direction, true to encrypt and false to decrypt. Encrypted
 * passwords carry the "base64aes~" prefix, and a failed call gives an empty string.
 */
using System.IO;
using System.Text;
using Eagle.Core.Security;

namespace RegressionTool
{
	public static partial class Utils
	{
		public static string GetBase64EncryptedPassword(string password)
		{
			using (MemoryStream memoryStream = new MemoryStream())
			{
				bool result = Encrypt.EncryptDataBase64(Eagle.Core.Utils.StrUtils.StringUTF8ToStream(password), memoryStream, true, Encoding.UTF8.GetBytes("ENCRYPTION_KEY_PLACEHOLDER"));
				if (result)
				{
					return "base64aes~" + Eagle.Core.Utils.StrUtils.StreamToString(memoryStream);
				}
				return string.Empty;
			}
		}
		
		public static string GetBase64DecryptedPassword(string password)
		{
			using (MemoryStream memoryStream = new MemoryStream())
			{
				// Replace removes every "base64aes~" in the text, not only a leading one, so a
				// value without the prefix is decrypted as it stands.
				bool result = Encrypt.EncryptDataBase64(Eagle.Core.Utils.StrUtils.StringUTF8ToStream(password.Replace("base64aes~", "")), memoryStream, false, Encoding.UTF8.GetBytes("ENCRYPTION_KEY_PLACEHOLDER"));
				if (result)
				{
					return Eagle.Core.Utils.StrUtils.StreamToString(memoryStream);
				}
				return string.Empty;
			}
		}

		public static string Base64EncryptDecryptDataWithEagleKey(string data, bool isEncrypt)
		{
			using (MemoryStream memoryStream = new MemoryStream())
			{
				bool result = Encrypt.EncryptDataBase64(Eagle.Core.Utils.StrUtils.StringUTF8ToStream(data), memoryStream, isEncrypt, Encoding.UTF8.GetBytes("ENCRYPTION_KEY_PLACEHOLDER"));
				if (result)
				{
					return Eagle.Core.Utils.StrUtils.StreamToString(memoryStream);
				}
				return string.Empty;
			}
		}
	}
}
