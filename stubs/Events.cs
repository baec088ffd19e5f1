// Stand-in for the device's certificate API (outside code that can't be had here):
// the completion events of CertificateManager's asynchronous calls.
namespace NationalInstruments.Config.Certificates
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    public delegate void GetCertificatesCompletedEventHandler(object sender, GetCertificatesCompletedEventArgs e);

    public delegate void RemoveCertificateCompletedEventHandler(object sender, AsyncCompletedEventArgs e);

    public delegate void UploadCertificateCompletedEventHandler(object sender, UploadCertificateCompletedEventArgs e);

    public class GetCertificatesCompletedEventArgs : AsyncCompletedEventArgs
    {
        public GetCertificatesCompletedEventArgs(IEnumerable<Certificate> certificates, Exception error, object userState)
            : base(error, false, userState)
        {
            this.Certificates = certificates;
        }

        /// <summary>
        /// Gets the certificates on the device, oldest upload first; null on error.
        /// </summary>
        public IEnumerable<Certificate> Certificates { get; private set; }
    }

    public class UploadCertificateCompletedEventArgs : AsyncCompletedEventArgs
    {
        public UploadCertificateCompletedEventArgs(Exception error, object userState)
            : base(error, false, userState)
        {
        }
    }
}
