using NovaPDFUtils.NovaUtil;
using WAFramework;

namespace NovaPDFComponent.SignaturesComponentNamespace
{
    /// <summary>
    /// Where the signing certificate comes from
    /// </summary>
    public enum CertificateType
    {
        FileCertificate,
        SystemCertificate
    }

    /// <summary>
    /// A digital signature: its certificate and the image shown where the signature is placed
    /// </summary>
    public class SignaturesPreset : Preset
    {
        public CertificateType CertificateType { get; set; }

        public string ImageFileName { get; set; }

        public LocationType ImageLocation { get; set; }

        public string ImageUserName { get; set; }

        public string ImagePassword { get; set; }
    }
}
