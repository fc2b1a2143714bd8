using System;
using System.Security.Cryptography;
using System.Text;

namespace CryptUtil
{
    /// <summary>
    /// Encryption helpers of the product's clients.
    /// </summary>
    public static class NovaCryptUtil
    {
        /// <summary>
        /// Password of the product's encrypted files and registry values (.ctm, Manual, Activation)
        /// </summary>
        public const string ENCRYPTION_PASSWORD = "ENCRYPTION_PASSWORD_PLACEHOLDER";

        private static readonly byte[] passwordSalt = Encoding.ASCII.GetBytes("NovaCryptUtil");

        /// <summary>
        /// Encrypts a text with AES-256 (CBC), key and IV derived from the password.
        /// </summary>
        /// <returns>The encrypted text, Base64</returns>
        public static string EncryptString(string clearText, string password)
        {
            byte[] clearBytes = Encoding.Unicode.GetBytes(clearText);
            using (Aes aes = CreateAes(password))
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                return Convert.ToBase64String(encryptor.TransformFinalBlock(clearBytes, 0, clearBytes.Length));
            }
        }

        /// <summary>
        /// Decrypts a text encrypted by EncryptString with the same password.
        /// </summary>
        /// <exception cref="CryptographicException">The text was not encrypted with this password</exception>
        public static string DecryptString(string cipherText, string password)
        {
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            using (Aes aes = CreateAes(password))
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                return Encoding.Unicode.GetString(decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length));
            }
        }

        /// <summary>
        /// Encrypts salt + data with AES-256 (ECB); the key is the SHA-256 of the Base64 key's bytes.
        /// </summary>
        /// <returns>The encrypted bytes (32 or more when salt + data has 16 bytes or more)</returns>
        public static byte[] EncryptECBWithSalt(string data, string key, string salt)
        {
            byte[] clearBytes = Encoding.UTF8.GetBytes(salt + data);
            using (SHA256 sha = SHA256.Create())
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = sha.ComputeHash(Convert.FromBase64String(key));
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    return encryptor.TransformFinalBlock(clearBytes, 0, clearBytes.Length);
                }
            }
        }

        private static Aes CreateAes(string password)
        {
            using (Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(password, passwordSalt, 1000))
            {
                Aes aes = Aes.Create();
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = pdb.GetBytes(32);
                aes.IV = pdb.GetBytes(16);
                return aes;
            }
        }
    }
}
