// Stand-in for the device's certificate API (outside code that can't be had here):
// a certificate as the device reports it.
namespace NationalInstruments.Config.Certificates
{
    /// <summary>
    /// The kinds of certificate that a device holds.
    /// </summary>
    public enum CertificateType
    {
        ClientCertificate,
        IntermediateCa,
        TrustedRootCert
    }

    /// <summary>
    /// A certificate installed on a device.
    /// </summary>
    public class Certificate
    {
        #region Fields
        private string description;
        #endregion Fields


        #region Constructor
        /// <param name="name">The name the certificate was uploaded under.</param>
        /// <param name="type">The kind of certificate.</param>
        /// <param name="description">The details that <see cref="ToString"/> gives.</param>
        public Certificate(string name, CertificateType type, string description)
        {
            this.Name = name;
            this.Type = type;
            this.description = description;
        }
        #endregion Constructor


        #region Properties
        public string Name { get; private set; }

        public CertificateType Type { get; private set; }
        #endregion Properties


        #region Methods
        /// <summary>
        /// Gets the certificate's subject, issuer, validity and thumbprint.
        /// </summary>
        public override string ToString()
        {
            return this.description;
        }
        #endregion Methods
    }
}
