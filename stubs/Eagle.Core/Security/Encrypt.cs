// Stand-in for Eagle.Core.Security.Encrypt of the maker's core library: AES encryption of a stream
// to base64 text and back.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Eagle.Core.Security
{
    public static class Encrypt
    {
        /// <summary>
        /// encrypt: writes base64 of the random IV followed by the AES cipher of input; else reads
        /// such base64 text from input and writes the plain bytes. The AES key is the SHA-256 of key.
        /// False when the input cannot be decrypted.
        /// </summary>
        public static bool EncryptDataBase64(Stream input, Stream output, bool encrypt, byte[] key)
        {
            try
            {
                using (var aes = Aes.Create())
                using (var sha = SHA256.Create())
                {
                    aes.Key = sha.ComputeHash(key);
                    var data = new MemoryStream();
                    input.CopyTo(data);
                    byte[] result;
                    if (encrypt)
                    {
                        byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(data.ToArray(), 0, (int)data.Length);
                        var all = new byte[aes.IV.Length + cipher.Length];
                        aes.IV.CopyTo(all, 0);
                        cipher.CopyTo(all, aes.IV.Length);
                        result = Encoding.ASCII.GetBytes(Convert.ToBase64String(all));
                    }
                    else
                    {
                        byte[] all = Convert.FromBase64String(Encoding.ASCII.GetString(data.ToArray()));
                        byte[] iv = new byte[16];
                        Array.Copy(all, iv, 16);
                        aes.IV = iv;
                        result = aes.CreateDecryptor().TransformFinalBlock(all, 16, all.Length - 16);
                    }
                    output.Write(result, 0, result.Length);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
