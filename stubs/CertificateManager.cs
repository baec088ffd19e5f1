// Stand-in for the device's certificate API (outside code that can't be had here).
// The device is not rebuilt: the device URI is a file URI naming a folder on this
// machine that plays the device's certificate store. Each certificate is kept there
// as <name>.cer (DER), and its private key, when one was uploaded, as <name>.key.
namespace NationalInstruments.Config.Certificates
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Threading.Tasks;

    /// <summary>
    /// Queries and changes the certificates on a device. Each call does its
    /// work off the caller's thread and reports through its completed event;
    /// failures arrive in the event's Error.
    /// </summary>
    public class CertificateManager
    {
        private const string CertificateExtension = ".cer";
        private const string KeyExtension = ".key";

        #region Fields
        private Uri deviceUri;
        #endregion Fields


        #region Events
        public event GetCertificatesCompletedEventHandler GetCertificatesCompleted;

        public event RemoveCertificateCompletedEventHandler RemoveCertificateCompleted;

        public event UploadCertificateCompletedEventHandler UploadCertificateCompleted;
        #endregion Events


        #region Constructor
        public CertificateManager(Uri deviceUri)
        {
            this.deviceUri = deviceUri;
        }
        #endregion Constructor


        #region Methods
        /// <summary>
        /// Reads every certificate on the device, oldest upload first.
        /// </summary>
        public void GetCertificatesAsync(object userState)
        {
            this.RunAsync(userState, this.GetCertificates, (result, error) =>
                this.GetCertificatesCompleted?.Invoke(this, new GetCertificatesCompletedEventArgs((IEnumerable<Certificate>)result, error, userState)));
        }

        /// <summary>
        /// Removes the named certificate and its private key from the device.
        /// </summary>
        public void RemoveCertificateAsync(string name, object userState)
        {
            this.RunAsync(userState, () => this.RemoveCertificate(name), (result, error) =>
                this.RemoveCertificateCompleted?.Invoke(this, new AsyncCompletedEventArgs(error, false, userState)));
        }

        /// <summary>
        /// Installs a certificate (PEM or DER) under <paramref name="certificateName"/>,
        /// with its PEM private key when <paramref name="privateKey"/> is not null.
        /// </summary>
        public void UploadCertificateAsync(string certificateName, byte[] certificate, string privateKeyName, byte[] privateKey, string password, object userState)
        {
            this.RunAsync(userState, () => this.UploadCertificate(certificateName, certificate, privateKey, password), (result, error) =>
                this.UploadCertificateCompleted?.Invoke(this, new UploadCertificateCompletedEventArgs(error, userState)));
        }

        #region Private Methods
        private void RunAsync(object userState, Func<object> work, Action<object, Exception> raiseCompleted)
        {
            AsyncOperation operation = AsyncOperationManager.CreateOperation(userState);
            Task.Run(() =>
            {
                object result = null;
                Exception error = null;
                try
                {
                    result = work();
                }
                catch (Exception exception)
                {
                    error = exception;
                }

                operation.PostOperationCompleted(state => raiseCompleted(result, error), null);
            });
        }

        /// <summary>
        /// Gets the path of a certificate in the device's store, less its extension.
        /// </summary>
        private string PathOf(string name)
        {
            if (!this.deviceUri.IsFile || !Directory.Exists(this.deviceUri.LocalPath))
            {
                throw new IOException(string.Format("The device {0} can't be reached.", this.deviceUri));
            }

            return Path.Combine(this.deviceUri.LocalPath, name);
        }

        private object GetCertificates()
        {
            var certificates = new List<Certificate>();
            var store = new DirectoryInfo(this.PathOf(string.Empty));
            foreach (FileInfo file in store.GetFiles("*" + CertificateExtension).OrderBy(file => file.LastWriteTimeUtc))
            {
                string name = Path.GetFileNameWithoutExtension(file.Name);
                using (X509Certificate2 stored = X509CertificateLoader.LoadCertificateFromFile(file.FullName))
                {
                    CertificateType type =
                        File.Exists(Path.ChangeExtension(file.FullName, KeyExtension)) ? CertificateType.ClientCertificate :
                        stored.Subject == stored.Issuer ? CertificateType.TrustedRootCert :
                        CertificateType.IntermediateCa;
                    string description = string.Format(
                        "Subject: {0}\nIssuer: {1}\nValid from: {2}\nValid to: {3}\nThumbprint: {4}",
                        stored.Subject, stored.Issuer, stored.NotBefore, stored.NotAfter, stored.Thumbprint);
                    certificates.Add(new Certificate(name, type, description));
                }
            }

            return certificates;
        }

        private object RemoveCertificate(string name)
        {
            string path = this.PathOf(name);
            if (!File.Exists(path + CertificateExtension))
            {
                throw new FileNotFoundException(string.Format("No certificate named {0} is installed on the device.", name));
            }

            File.Delete(path + CertificateExtension);
            File.Delete(path + KeyExtension);
            return null;
        }

        private object UploadCertificate(string certificateName, byte[] certificate, byte[] privateKey, string password)
        {
            string path = this.PathOf(certificateName);
            using (X509Certificate2 parsed = X509CertificateLoader.LoadCertificate(certificate))
            {
                if (privateKey != null)
                {
                    // Pairing throws on a wrong password or on a key that isn't the certificate's.
                    string certificatePem = parsed.ExportCertificatePem();
                    string keyPem = Encoding.ASCII.GetString(privateKey);
                    X509Certificate2 paired = keyPem.Contains("ENCRYPTED PRIVATE KEY") ?
                        X509Certificate2.CreateFromEncryptedPem(certificatePem, keyPem, password) :
                        X509Certificate2.CreateFromPem(certificatePem, keyPem);
                    paired.Dispose();
                    File.WriteAllBytes(path + KeyExtension, privateKey);
                }
                else
                {
                    File.Delete(path + KeyExtension);
                }

                File.WriteAllBytes(path + CertificateExtension, parsed.RawData);
            }

            return null;
        }
        #endregion Private Methods
        #endregion Methods
    }
}
