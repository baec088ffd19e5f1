/*
 * Lets the user pick a certificate file, and optionally a private key file with a password, then
 * reads the files into byte arrays and hands them to the certificate manager's asynchronous
 * upload. The browse handlers set CertificateFile and PrivateKeyFile, and every setter raises
 * change notifications, including CanUpload and CanCancel, so that bound controls re-enable
 * themselves. An upload click copies the password, checks CanUpload, sets IsUploading and starts
 * the upload. UploadCertificateCompleted either shows the error or closes the window, then resets
 * the form. DeviceUri must be set before uploading, because it creates the manager and wires the
 * completion handler.
 */
namespace NationalInstruments.SoftFrontPanel.Certificates
{
    using System.Windows;
    using System.ComponentModel;
    using System.Windows.Controls;

    using System;
    using System.IO;
    using Microsoft.Win32;
    using System.Windows.Threading;

    using Certificates = NationalInstruments.Config.Certificates;

    /// <summary>
    /// Interaction logic for UploadCertificateWindow.xaml
    /// </summary>
    public partial class UploadCertificateWindow : NationalInstruments.SoftFrontPanel.Controls.SettingsWindow, INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// The <see cref="CertificateManager"/> instance which is used by this
        /// window to query certificate information and make modifications.
        /// </summary>
        Certificates.CertificateManager certificateManager;

        /// <summary>
        /// The device URI of the target device to which this window is
        /// connected.
        /// </summary>
        Uri deviceUri;

        /// <summary>
        /// A warning which is shown to the user (if any).
        /// </summary>
        string warningMessage;

        FileInfo certificateFile;
        FileInfo privateKeyFile;
        bool uploadingPrivateKey;
        string privateKeyPassword;
        bool uploading;
        #endregion Fields


        #region Events
        public new event PropertyChangedEventHandler PropertyChanged;
        #endregion Events


        #region Constructor
        public UploadCertificateWindow(Uri deviceUri)
            : base((UIElement)null)
        {
            this.InitializeComponent();

            this.DeviceUri = deviceUri;

            // Set data context.
            this.LayoutRoot.DataContext = this;
        }
        #endregion Constructor


        #region Properties
        /// <summary>
        /// Gets the warning message which is currently being shown to the
        /// user.
        /// </summary>
        public string WarningMessage
        {
            get { return this.warningMessage; }
            private set
            {
                this.warningMessage = value;
                this.OnPropertyChanged("WarningMessage");
            }
        }

        /// <summary>
        /// Also raises CanUpload, because whether a certificate file is chosen and exists decides
        /// whether upload is allowed.
        /// </summary>
        public FileInfo CertificateFile
        {
            get { return certificateFile; }
            set
            {
                certificateFile = value;
                this.OnPropertyChanged("CertificateFile");
                this.OnPropertyChanged("CanUpload");
            }
        }

        public Uri DeviceUri
        {
            get { return this.deviceUri; }
            set
            {
                this.deviceUri = value;

                // Each assignment creates a new manager for the given device and subscribes the
                // completion handler to it, so later uploads go through the most recently created
                // manager.
                this.certificateManager = new Certificates.CertificateManager(deviceUri);
                this.certificateManager.UploadCertificateCompleted +=
                    new Certificates.UploadCertificateCompletedEventHandler(this.UploadCertificateCompleted);
            }
        }

        public FileInfo PrivateKeyFile
        {
            get { return privateKeyFile; }
            set
            {
                privateKeyFile = value;
                this.OnPropertyChanged("PrivateKeyFile");

                // The key file affects CanUpload only while key upload is on, so the notification
                // is skipped otherwise; turning IsUploadingPrivateKey on raises CanUpload itself.
                if (this.IsUploadingPrivateKey)
                {
                    this.OnPropertyChanged("CanUpload");
                }
            }
        }

        public string PrivateKeyPassword
        {
            get { return privateKeyPassword; }
            set
            {
                privateKeyPassword = value;
                this.OnPropertyChanged("PrivateKeyPassword");
            } 
        }

        public bool IsUploadingPrivateKey
        {
            get { return uploadingPrivateKey; }
            set
            {
                uploadingPrivateKey = value;
                this.OnPropertyChanged("IsUploadingPrivateKey");
                this.OnPropertyChanged("CanUpload");
            }
        }

        /// <summary>
        /// With key upload on and no existing key file, the result is false whatever the
        /// certificate is. Otherwise an existing certificate file and no upload in progress give
        /// true; for example, an existing certificate plus an upload underway gives false.
        /// </summary>
        public bool CanUpload
        {
            get
            {
                if (uploadingPrivateKey)
                {
                    if ( (this.PrivateKeyFile == null) || (!this.PrivateKeyFile.Exists) )
                    {
                        return false;
                    }
                }

                return ( (this.CertificateFile != null) && (this.CertificateFile.Exists) && (!this.IsUploading) );
            }
        }

        /// <summary>
        /// Cancel is disabled while an upload runs and comes back when IsUploading is reset in the
        /// completion handler.
        /// </summary>
        public bool CanCancel
        {
            get { return !this.IsUploading; }
        }

        public bool IsUploading
        {
            get { return uploading; }
            private set
            {
                // The three notifications keep the Upload and Cancel enablement in step with the
                // upload state.
                this.uploading = value;
                this.OnPropertyChanged("IsUploading");
                this.OnPropertyChanged("CanUpload");
                this.OnPropertyChanged("CanCancel");
            }
        }
        #endregion Properties


        #region Methods
        /// <summary>
        /// This event handler is invoked when a certificate upload is complete.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">Event arguments.</param>
        public void UploadCertificateCompleted(object sender, Certificates.UploadCertificateCompletedEventArgs e)
        {
            // Check for an error.
            if (e.Error != null)
            {
                // On failure the window stays open and shows the error message, so the user can
                // correct the input and retry.
                this.WarningMessage = e.Error.Message;
            }
            else
            {
                // Close the window.
                this.Dispatcher.Invoke(new Action(delegate() { this.Close(); }));
            }

            // Requests the certificate list again whether the upload succeeded or failed.
            this.certificateManager.GetCertificatesAsync(this);

            // Clears the form so that CanUpload is false until new files are chosen; IsUploading
            // is reset last so Cancel is re-enabled after the other fields are cleared.
            this.CertificateFile = null;
            this.PrivateKeyFile = null;
            this.PrivateKeyPassword = String.Empty;
            this.IsUploadingPrivateKey = false;
            this.IsUploading = false;
        }

        #region Private Methods
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion Private Methods

        #region UI Methods

        void OnUploadCertificateFileBrowseButtonClick(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = NationalInstruments.SoftFrontPanel.Resources.Strings.CertFileFilter;

            // ShowDialog returns a nullable bool, and only true counts; cancelling the dialog
            // leaves the current file unchanged.
            if (openFileDialog.ShowDialog() == true)
            {
                this.CertificateFile = new FileInfo(openFileDialog.FileName);
            }
        }

        void OnUploadKeyFileBrowseButtonClick(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = NationalInstruments.SoftFrontPanel.Resources.Strings.KeyFileFilter;

            if (openFileDialog.ShowDialog() == true)
            {
                this.PrivateKeyFile = new FileInfo(openFileDialog.FileName);
            }
        }

        void OnUploadButtonClick(object sender, RoutedEventArgs e)
        {
            // The password is read from the password box at click time, so the upload sends
            // whatever was entered at that moment.
            this.PrivateKeyPassword = this.privateKeyPasswordBox.Password;
            this.UploadCertificate();
        }
        #endregion UI Methods

        private void UploadCertificate()
        {
            // Repeats the enablement check, so a call made while an upload is running or with
            // missing files does nothing.
            if (!this.CanUpload)
            {
                return;
            }

            // Disables Upload and Cancel until UploadCertificateCompleted arrives.
            this.IsUploading = true;

            byte[] certificateContent;
            // Stays empty unless key upload is on, in which case it is replaced with the key
            // file's bytes.
            byte[] privateKeyContent = new byte[0];

            using (var certificateStream = this.CertificateFile.OpenRead())
            {
                // Sizes the buffer to the stream length and fills it with a single Read call.
                certificateContent = new byte[certificateStream.Length];
                certificateStream.Read(certificateContent, 0, certificateContent.Length);
            }

            if (this.IsUploadingPrivateKey)
            {
                using (var privateKeyStream = this.PrivateKeyFile.OpenRead())
                {
                    privateKeyContent = new byte[privateKeyStream.Length];
                    privateKeyStream.Read(privateKeyContent, 0, privateKeyContent.Length);
                }

                // Passes only the file names, not full paths, together with the contents, key and
                // password; this window is passed as the final argument to the asynchronous call.
                this.certificateManager.UploadCertificateAsync(
                    this.certificateFile.Name, certificateContent,
                    this.privateKeyFile.Name, privateKeyContent, this.privateKeyPassword, this);
            }
            else
            {
                // Without a key, the key name, key content and password are all passed as null.
                this.certificateManager.UploadCertificateAsync(
                    this.certificateFile.Name, certificateContent,
                    null, null, null, this);
            }
        }
        #endregion Methods
    }
}
