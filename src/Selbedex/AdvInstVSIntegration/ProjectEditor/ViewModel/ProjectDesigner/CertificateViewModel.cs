/*
 * Copies a digital certificate's fields into plain properties at construction, so later reads
 * never go back to the source object. ToString joins them into a one-line summary.
 */
using System;
using Advinst.Interop;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner
{
    public class CertificateViewModel
    {
        public CertificateViewModel(IDigitalCertificate aCertObject)
        {
            // aCertObject must not be null. The values are a snapshot and are not updated if the
            // certificate object changes.
            Issuer = aCertObject.Issuer;
            Subject = aCertObject.Subject;
            SubjectSimpleName = aCertObject.SubjectSimpleName;
            Thumbprint = aCertObject.Thumbprint;
            DateBegin = aCertObject.DateBegin;
            DateEnd = aCertObject.DateEnd;
            Store = aCertObject.Store;
            CommercialUse = aCertObject.CommercialUse;
        }

        public string Issuer { get; set; }

        public string Subject { get; set; }

        public string SubjectSimpleName { get; set; }

        public string Thumbprint { get; set; }

        public string DateBegin { get; set; }

        public string DateEnd { get; set; }

        public string Store { get; set; }

        public bool CommercialUse { get; set; }

        public override string ToString()
        {
            // Dates are used as the strings the certificate supplied; for example this gives
            // "Name. Issuer: CA. Valid from D1 to D2. Store: My".
            return String.Format("{0}. Issuer: {1}. Valid from {2} to {3}. Store: {4}",
                                 SubjectSimpleName, Issuer, DateBegin, DateEnd, Store);
        }
    }
}
