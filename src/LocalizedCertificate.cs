/*
 * Wraps a certificate record from the certificate API and exposes it unchanged next to a display
 * name for its type, which is taken from localized resource strings; the wrapper keeps only the
 * reference passed to its constructor and works out the string on each read.
 */
namespace NationalInstruments.SoftFrontPanel.Certificates
{
    using System;

    using Certificates = NationalInstruments.Config.Certificates;

    /// <summary>
    /// Represents a certificate returned from the certificate API with information
    /// localized to the user's current culture.
    /// </summary>
    public class LocalizedCertificate
    {
        private const uint NoErrorId = 0;

        #region Fields
        private Certificates.Certificate certificateInfo;
        #endregion Fields


        #region Constructor
        public LocalizedCertificate(Certificates.Certificate certificate)
        {
            this.certificateInfo = certificate;
        }
        #endregion Constructor


        #region Properties
        public Certificates.Certificate CertificateInfo
        {
            get { return this.certificateInfo; }
        }

        public string CertificateTypeString
        {
            get
            {
                switch(certificateInfo.Type)
                {
                    case Certificates.CertificateType.ClientCertificate:
                        return Resources.Strings.ClientCertificate;
                    case Certificates.CertificateType.IntermediateCa:
                        return Resources.Strings.IntermediateCA;
                    case Certificates.CertificateType.TrustedRootCert:
                        return Resources.Strings.TrustedRootCert;
                }

                // Reached only for a type outside the three handled cases: the assertion logs the
                // failure under the zero error id, and the property then returns an empty string
                // rather than throwing.
                Core.Log.Assert(NoErrorId, false, "Invalid Certificate Type");
                return String.Empty;
            }
        }
        #endregion Properties
    }
}
