using System;
using System.Security.Cryptography;
using System.Text;
using CryptUtil;
using Xunit;

namespace Tests
{
    public class NovaCryptUtilTests
    {
        [Fact]
        public void EncryptedTextComesBackWithTheSamePasswordOnly()
        {
            string text = "CPN=novaPDF\nCWL=http://localhost/ws/Activation.asmx";
            string encrypted = NovaCryptUtil.EncryptString(text, NovaCryptUtil.ENCRYPTION_PASSWORD);

            Assert.NotEqual(text, encrypted);
            Assert.Equal(text, NovaCryptUtil.DecryptString(encrypted, NovaCryptUtil.ENCRYPTION_PASSWORD));

            string wrong = null;
            try
            {
                wrong = NovaCryptUtil.DecryptString(encrypted, "another password");
            }
            catch (CryptographicException)
            {
            }
            Assert.NotEqual(text, wrong);
        }

        [Fact]
        public void EncryptECBWithSaltIsDeterministicAndHasTheBytesValidSecretKeyReads()
        {
            string key = Convert.ToBase64String(Encoding.Default.GetBytes("SECRET_KEY_PASSWORD_PLACEHOLDER"));
            byte[] first = NovaCryptUtil.EncryptECBWithSalt("ABCDE", key, "SALT_PLACEHOLDER");

            Assert.True(first.Length >= 32);
            Assert.Equal(first, NovaCryptUtil.EncryptECBWithSalt("ABCDE", key, "SALT_PLACEHOLDER"));
            Assert.NotEqual(first, NovaCryptUtil.EncryptECBWithSalt("ABCDF", key, "SALT_PLACEHOLDER"));
        }
    }
}
