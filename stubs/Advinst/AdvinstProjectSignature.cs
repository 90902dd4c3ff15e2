// A plain stand-in for the installer tool's automation API (Advinst.Interop), written from the
// callers: the project's signing settings, kept in the .aip's DIGITAL_SIGNATURE element.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Advinst.Interop
{
    public partial class AdvinstProject
    {
        #region IDigitalSignature
        /// <summary>
        /// The stand-in keeps no certificate store, so it lists no certificate.
        /// </summary>
        public object[] Certificates
        {
            get { return new object[0]; }
        }

        /// <summary>
        /// The stand-in predefines no timestamp service.
        /// </summary>
        public string[] PredefinedTimestampServices
        {
            get { return new string[0]; }
        }

        public bool EnableSigning { get; set; }
        public CertificateSource CertificateSource { get; set; }
        public IDigitalCertificate StoreCertificate { get; private set; }
        public string CertificateFile { get; private set; } = "";
        public string Password { get; private set; } = "";
        public string AzureTenantID { get; set; } = "";
        public string AzureAppID { get; set; } = "";
        public string AzureVaultName { get; set; } = "";
        public string AzureCertificateName { get; set; } = "";
        public string AzureCertificateVersion { get; set; } = "";
        public string Description { get; set; } = "";
        public string DescriptionURL { get; set; } = "";
        public string TimestampServiceURl { get; set; } = "";
        public uint TimestampDelayMs { get; set; }
        public bool EnableInstallingPatcheshWithoutElevation { get; set; }

        /// <summary>
        /// A self-signed certificate record valid for a year; its thumbprint is the SHA-1 of the
        /// subject, name and creation time, since the stand-in signs nothing. The friendly name is
        /// not part of IDigitalCertificate and is not kept.
        /// </summary>
        public IDigitalCertificate CreateCertificate(string aSubject, string aFriendlyName)
        {
            DateTime now = DateTime.Now;
            string commonName = aSubject.Split(',').Select(p => p.Trim())
                .Where(p => p.StartsWith("CN=", StringComparison.OrdinalIgnoreCase)).Select(p => p.Substring(3)).FirstOrDefault();
            using (var sha1 = SHA1.Create())
            {
                byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(aSubject + "|" + aFriendlyName + "|" + now.Ticks));
                return new DigitalCertificate
                {
                    Subject = aSubject,
                    Issuer = aSubject,
                    SubjectSimpleName = commonName ?? aSubject,
                    Thumbprint = string.Concat(hash.Select(b => b.ToString("X2"))),
                    DateBegin = now.ToShortDateString(),
                    DateEnd = now.AddYears(1).ToShortDateString(),
                    Store = "My",
                    CommercialUse = false
                };
            }
        }

        public void SetUseFromPersonalCertificate(IDigitalCertificate aCertificate)
        {
            StoreCertificate = DigitalCertificate.Copy(aCertificate);
            CertificateSource = CertificateSource.certsrcUsrSelStore;
        }

        public void SetCertificatePasswordAutomatically(string aPassword)
        {
            Password = aPassword ?? "";
        }

        /// <summary>
        /// No password is kept: it is asked for when the package is signed.
        /// </summary>
        public void SetCertificatePasswordManually()
        {
            Password = "";
        }

        public void SetUseFileFromDisk(string aFile)
        {
            CertificateFile = aFile ?? "";
            CertificateSource = CertificateSource.certsrcUsrSelFile;
        }
        #endregion

        #region IDigitalSignature2
        public string TrustedSignerEndPoint { get; set; } = "";
        public string TrustedSignerAccountName { get; set; } = "";
        public string TrustedSignerCertName { get; set; } = "";
        public string TrustedSignerCorrelationID { get; set; } = "";
        #endregion

        #region File
        private XElement SignatureToXml()
        {
            return new XElement("DIGITAL_SIGNATURE",
                AipXml.Set("EnableSigning", EnableSigning), AipXml.Set("CertificateSource", CertificateSource),
                AipXml.Set("CertificateFile", CertificateFile), AipXml.Set("Password", Password),
                AipXml.Set("AzureTenantID", AzureTenantID), AipXml.Set("AzureAppID", AzureAppID),
                AipXml.Set("AzureVaultName", AzureVaultName), AipXml.Set("AzureCertificateName", AzureCertificateName),
                AipXml.Set("AzureCertificateVersion", AzureCertificateVersion),
                AipXml.Set("Description", Description), AipXml.Set("DescriptionURL", DescriptionURL),
                AipXml.Set("TimestampServiceURl", TimestampServiceURl), AipXml.Set("TimestampDelayMs", TimestampDelayMs),
                AipXml.Set("EnableInstallingPatcheshWithoutElevation", EnableInstallingPatcheshWithoutElevation),
                AipXml.Set("TrustedSignerEndPoint", TrustedSignerEndPoint), AipXml.Set("TrustedSignerAccountName", TrustedSignerAccountName),
                AipXml.Set("TrustedSignerCertName", TrustedSignerCertName), AipXml.Set("TrustedSignerCorrelationID", TrustedSignerCorrelationID),
                (StoreCertificate as DigitalCertificate)?.ToXml());
        }

        /// <summary>
        /// A file without the element leaves signing off and every setting empty.
        /// </summary>
        private void SignatureFromXml(XElement aElement)
        {
            aElement = aElement ?? new XElement("DIGITAL_SIGNATURE");
            Func<string, string> get = aName => AipXml.Get(aElement, aName);
            EnableSigning = AipXml.GetBool(aElement, "EnableSigning");
            CertificateSource = AipXml.GetEnum<CertificateSource>(aElement, "CertificateSource");
            CertificateFile = get("CertificateFile");
            Password = get("Password");
            AzureTenantID = get("AzureTenantID");
            AzureAppID = get("AzureAppID");
            AzureVaultName = get("AzureVaultName");
            AzureCertificateName = get("AzureCertificateName");
            AzureCertificateVersion = get("AzureCertificateVersion");
            Description = get("Description");
            DescriptionURL = get("DescriptionURL");
            TimestampServiceURl = get("TimestampServiceURl");
            TimestampDelayMs = get("TimestampDelayMs").Length > 0 ? uint.Parse(get("TimestampDelayMs")) : 0;
            EnableInstallingPatcheshWithoutElevation = AipXml.GetBool(aElement, "EnableInstallingPatcheshWithoutElevation");
            TrustedSignerEndPoint = get("TrustedSignerEndPoint");
            TrustedSignerAccountName = get("TrustedSignerAccountName");
            TrustedSignerCertName = get("TrustedSignerCertName");
            TrustedSignerCorrelationID = get("TrustedSignerCorrelationID");
            XElement certificate = aElement.Element("STORE_CERTIFICATE");
            StoreCertificate = certificate != null ? DigitalCertificate.FromXml(certificate) : null;
        }
        #endregion
    }
}
