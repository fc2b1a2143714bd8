using System.Text;
using Ops;
using Xunit;

namespace Tests
{
    public class CryptographyTests
    {
        [Fact]
        public void HashFormsMatchKnownValues()
        {
            Assert.Equal("2tT6ibK9vI8ptm17ffUerw==", Cryptography.GetHash("novaPDF"));
            Assert.Equal("ba9f531920f40c2ea9eb6b01998ec354e7ab5e06", Cryptography.SHA1Hash("novaPDF"));
            Assert.Equal("96D03EB65A66B1F370FFEBCB0615FE7D9552D652C092BB8BF33E1B00E2FE6DCE", Cryptography.Sha256Hash(Encoding.UTF8.GetBytes("novaPDF")));
        }

        [Fact]
        public void VerifyHashAcceptsTheHashedTextOnly()
        {
            string hash = Cryptography.ComputeHashString("secret password", new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });

            Assert.True(Cryptography.VerifyHash("secret password", hash));
            Assert.False(Cryptography.VerifyHash("secret passworD", hash));
        }

        [Fact]
        public void DecodeRSAPublicKeyGivesThe2048BitKey()
        {
            var key = Cryptography.DecodeRSAPublicKey();

            Assert.Equal(2048, key.Modulus.BitLength);
            Assert.Equal(65537, key.Exponent.IntValue);
        }
    }
}
