namespace NationalInstruments.SoftFrontPanel.Certificates
{
    using System.Windows;
    using System.ComponentModel;
    using System.Windows.Controls;

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Windows.Threading;

    using Certificates = NationalInstruments.Config.Certificates;

    /// <summary>
    /// Window for managing certificates on a device. This window makes all
    /// necessary queries in its constructor.
    /// </summary>
    public partial class CertificateManagementWindow : NationalInstruments.SoftFrontPanel.Controls.SettingsWindow, INotifyPropertyChanged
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
        /// A collection of localized certificates which this window has
        /// queried from the device.
        /// </summary>
        ObservableCollection<LocalizedCertificate> certificates = new ObservableCollection<LocalizedCertificate>();

        /// <summary>
        /// Whether the window is currently searching for certificates.
        /// </summary>
        bool currentlySearching;

        /// <summary>
        /// A warning which is shown to the user (if any).
        /// </summary>
        string warningMessage;

        /// <summary>
        /// Set when the upload dialog closes so the next batch of added certificates triggers
        /// selection of the last list item.
        /// </summary>
        bool newItemFlag = false;
        /// <summary>
        /// Raised by the collection handler and consumed by the next LayoutUpdated, once the list
        /// box has generated the new items.
        /// </summary>
        bool chooseListBoxItemFlag = false;
        #endregion Fields


        #region Events
        /// <summary>
        /// Hides the base class event; bindings on LayoutRoot see changes through this declaration,
        /// so notifications raised on the base event would not reach them.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;
        #endregion Events


        #region Constructor
        /// <summary>
        /// The device is queried here, since setting DeviceUri starts the first asynchronous
        /// certificate fetch.
        /// </summary>
        public CertificateManagementWindow(Uri deviceUri)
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
        /// Gets the collection of certificates which the manager has retrieved
        /// from the device.
        /// </summary>
        public ObservableCollection<LocalizedCertificate> Certificates
        {
            get { return this.certificates; }
        }

        /// <summary>
        /// Gets or sets the device URI whose certificates will be managed by
        /// this window.
        /// </summary>
        public Uri DeviceUri
        {
            get { return this.deviceUri; }
            set
            {
                this.deviceUri = value;

                // Each assignment creates a new manager and adds another CollectionChanged handler
                // to the same collection, so setting this twice runs
                // OnCertificatesCollectionChanged twice per change.
                this.certificateManager = new Certificates.CertificateManager(deviceUri);
                this.certificateManager.GetCertificatesCompleted += new Certificates.GetCertificatesCompletedEventHandler(this.GetCertificatesCompleted);
                this.certificateManager.RemoveCertificateCompleted += new Certificates.RemoveCertificateCompletedEventHandler(this.RemoveCertificateCompleted);
                this.certificates.CollectionChanged += new NotifyCollectionChangedEventHandler(this.OnCertificatesCollectionChanged);
                this.IsSearching = true;
                // Passes this window as the user state; completion arrives through
                // GetCertificatesCompleted, possibly off the UI thread.
                this.certificateManager.GetCertificatesAsync(this);
            }
        }

        /// <summary>
        /// Gets whether the window is currently retrieving certificate
        /// information from the device.
        /// </summary>
        /// <value><c>true</c> if the window is currently searching.</value>
        public bool IsSearching
        {
            get
            {
                return this.currentlySearching;
            }
            private set
            {
                this.currentlySearching = value;
                this.OnPropertyChanged("IsSearching");
            }
        }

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
        #endregion Properties


        #region Methods
        /// <summary>
        /// This event handler is invoked when a certificate is finished being
        /// removed from the device.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">Event arguments.</param>
        public void RemoveCertificateCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // An error is shown but the list is still re-read, so a failed removal leaves the
            // display matching the device.
            if (e.Error != null)
            {
                this.WarningMessage = e.Error.Message;
            }

            // Re-read the certificate list.
            this.IsSearching = true;
            this.certificateManager.GetCertificatesAsync(this);
        }

        #region Private Methods

        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Only the list update is marshalled to the dispatcher; WarningMessage is set on whatever
        /// thread raised the event and reaches the UI only through its PropertyChanged binding.
        /// </summary>
        private void GetCertificatesCompleted(object sender, Certificates.GetCertificatesCompletedEventArgs e)
        {
            this.IsSearching = false;

            // Check for an error.
            if (e.Error != null)
            {
                this.WarningMessage = e.Error.Message;
                return;
            }

            // A null list with no error is treated as a failure rather than as an empty device.
            if (e.Certificates != null)
            {
                // Update certificate list.
                this.Dispatcher.BeginInvoke(new Action(delegate()
                    { this.UpdateCertificateList(e.Certificates); }
                ));
            }
            else
            {
                this.WarningMessage = NationalInstruments.SoftFrontPanel.Resources.Strings.GenericCertificateError;
            }
        }

        private void UpdateCertificateList(IEnumerable<Certificates.Certificate> certificates)
        {
            // Clearing and re-adding raises one CollectionChanged per item, so the empty-list
            // message and the new-item check run for each step.
            this.Certificates.Clear();

            // Transform certificates to localized versions and add them to the collection.
            foreach (Certificates.Certificate certificate in certificates)
            {
                this.Certificates.Add(new LocalizedCertificate(certificate));
            }
        }
        #endregion Private Methods


        #region UI Events
        /// <summary>
        /// Handles the click event on any of the certificate details remove
        /// buttons.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">Event arguments.</param>
        void OnRemoveButtonClick(object sender, RoutedEventArgs e)
        {
            // The Tag is bound to CertificateInfo.Name in the item template, so the name passed on
            // is that of the row whose button was clicked.
            Button button = (Button)e.OriginalSource;
            string name = button.Tag as string;

            this.certificateManager.RemoveCertificateAsync(name, this);
        }

        /// <summary>
        /// Handles the SelectionChanged event on the
        /// <see cref="loadedCertificates"/> <see cref="ListBox"/>.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">Event arguments.</param>
        void OnLoadedCertificatesSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 after the list is cleared on refresh, which hides the details
            // pane until a new selection is made.
            if (this.loadedCertificates.SelectedIndex == -1)
            {
                this.DataSection.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                this.DataSection.Visibility = System.Windows.Visibility.Visible;
            }

            this.DataSection.ScrollToHome();
            
            // Collapsing the details makes each newly selected certificate start from the summary
            // view.
            this.detailsExpander.IsExpanded = false;
        }

        private void OnCertificatesCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // Only additions that follow an upload set the selection flag, and the first such
            // addition clears newItemFlag so later additions do not repeat it.
            if(notifyCollectionChangedEventArgs!=null && notifyCollectionChangedEventArgs.NewItems != null && notifyCollectionChangedEventArgs.NewItems.Count > 0 && newItemFlag == true)
            {
                this.chooseListBoxItemFlag = true;
                this.newItemFlag = false;
            }
            
            // Recomputed on every change, including the Reset raised by Clear, so the message
            // shows only while the list is empty.
            this.NoCertificatesMessage.Visibility = this.Certificates.Count == 0 ?
                System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        private void OnLoadedCertificatesLayoutUpdated(object sender, EventArgs e)
        {
            // Selection is deferred to LayoutUpdated because items added to the collection may not
            // yet be in the list box's Items when CollectionChanged fires.
            if (chooseListBoxItemFlag)
            {
                // Selects the last certificate uploaded.
                this.loadedCertificates.SelectedIndex = this.loadedCertificates.Items.Count - 1;

                this.chooseListBoxItemFlag = false;
            }
        }

        /// <summary>
        /// Opens the certificate uploader window when the upload certificate
        /// button is clicked.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">Event arguments.</param>
        void OnUploadCertificateButtonClick(object sender, RoutedEventArgs e)
        {
            UploadCertificateWindow uploadCertificateWindow =
                new UploadCertificateWindow(this.deviceUri);
            uploadCertificateWindow.Owner = this;
            // ShowDialog blocks until the upload dialog closes, so the refresh below runs after
            // any upload attempt or cancel.
            uploadCertificateWindow.ShowDialog();

            this.IsSearching = true;
            this.certificateManager.GetCertificatesAsync(this);

            // Set after the fetch is started; the fetch completes asynchronously and its items are
            // dispatched to this thread, so they arrive after the flag is set.
            this.newItemFlag = true;
        }
        #endregion UI Events
        #endregion Methods
    }
}
