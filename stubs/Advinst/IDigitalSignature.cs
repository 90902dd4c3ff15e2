// A plain stand-in for the installer tool's automation API (Advinst.Interop), written from the
// callers: the project's signing settings.
namespace Advinst.Interop
{
    public interface IDigitalCertificate
    {
        string Issuer { get; }
        string Subject { get; }
        string SubjectSimpleName { get; }
        string Thumbprint { get; }
        string DateBegin { get; }
        string DateEnd { get; }
        string Store { get; }
        bool CommercialUse { get; }
    }

    public interface IDigitalSignature
    {
        object[] Certificates { get; }
        bool EnableSigning { get; set; }
        string[] PredefinedTimestampServices { get; }
        CertificateSource CertificateSource { get; set; }
        IDigitalCertificate StoreCertificate { get; }
        string CertificateFile { get; }
        string Password { get; }
        string AzureTenantID { get; set; }
        string AzureAppID { get; set; }
        string AzureVaultName { get; set; }
        string AzureCertificateName { get; set; }
        string AzureCertificateVersion { get; set; }
        string Description { get; set; }
        string DescriptionURL { get; set; }
        string TimestampServiceURl { get; set; }
        uint TimestampDelayMs { get; set; }
        bool EnableInstallingPatcheshWithoutElevation { get; set; }

        IDigitalCertificate CreateCertificate(string aSubject, string aFriendlyName);
        void SetUseFromPersonalCertificate(IDigitalCertificate aCertificate);
        void SetCertificatePasswordAutomatically(string aPassword);
        void SetCertificatePasswordManually();
        void SetUseFileFromDisk(string aFile);
    }

    public interface IDigitalSignature2 : IDigitalSignature
    {
        string TrustedSignerEndPoint { get; set; }
        string TrustedSignerAccountName { get; set; }
        string TrustedSignerCertName { get; set; }
        string TrustedSignerCorrelationID { get; set; }
    }
}
