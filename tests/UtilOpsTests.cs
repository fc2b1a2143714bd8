using System;
using System.IO;
using System.Text;
using CryptUtil;
using Ops;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Security;
using Xunit;

namespace Tests
{
    public class UtilOpsTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "UtilOpsTests" + Guid.NewGuid().ToString("N"));

        public UtilOpsTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void GetKeyReadsTheCtmFile()
        {
            string content = "NCTM#01" + NovaCryptUtil.EncryptString("CPN=novaPDF\nKST=1\nCWL=http://localhost/a=b", NovaCryptUtil.ENCRYPTION_PASSWORD);
            File.WriteAllText(Path.Combine(folder, "oem.ctm"), content, Encoding.Unicode);

            Assert.Equal("1", UtilOps.GetKey("oem", "KST", FileType.Ctm, folder));
            Assert.Equal("http://localhost/a=b", UtilOps.GetKey("oem", "CWL", FileType.Ctm, folder));
            Assert.Equal(string.Empty, UtilOps.GetKey("oem", "KCU", FileType.Ctm, folder));
        }

        [Fact]
        public void LicenseThatDoesNotVerifyGivesNothing()
        {
            // signed, but with a key that is not the product's; then the same signature with altered text
            string text = "KPV=8\nKLK=0123-4567-89AB-CDEF-0123-4567-89AB-CDEF\nKTR=0\nKOV=1";
            RsaKeyPairGenerator generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            AsymmetricCipherKeyPair keyPair = generator.GenerateKeyPair();
            ISigner signer = SignerUtilities.GetSigner("Sha1WithRSAEncryption");
            signer.Init(true, keyPair.Private);
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            signer.BlockUpdate(bytes, 0, bytes.Length);
            string signature = Convert.ToBase64String(signer.GenerateSignature());

            foreach (string licenseText in new[] { text, text.Replace("KTR=0", "KTR=1") })
            {
                string license = "SLIC#01" + Convert.ToBase64String(Encoding.UTF8.GetBytes(licenseText)) + "\r\n" + signature;
                File.WriteAllText(Path.Combine(folder, "oem.lic"), license, Encoding.Unicode);
                File.WriteAllText(Path.Combine(folder, "oem.act"), license.Replace("KLK", "StickerCode"), Encoding.Unicode);

                Assert.Equal(string.Empty, UtilOps.GetKey("oem", "KLK", FileType.License, folder));
                Assert.Equal(string.Empty, UtilOps.GetKeyFromCustomPath("KLK", Path.Combine(folder, "oem.lic")));
                Assert.False(UtilOps.ValidLicense("oem", folder));
                Assert.False(UtilOps.ValidBlackListLicense("oem", folder));
                Assert.False(UtilOps.ValidActivationLicense("oem", folder));
            }
        }
    }
}
