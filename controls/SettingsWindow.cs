namespace NationalInstruments.SoftFrontPanel.Controls
{
    using System.ComponentModel;
    using System.Windows;

    /// <summary>
    /// Base class of the settings dialogs, which the host application opens
    /// for a device.
    /// </summary>
    public class SettingsWindow : Window, INotifyPropertyChanged
    {
        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion Events


        #region Constructor
        /// <summary>
        /// Creates the window, owned by the window that holds
        /// <paramref name="owner"/> when one is given.
        /// </summary>
        /// <param name="owner">An element of the owning window, or null.</param>
        public SettingsWindow(UIElement owner)
        {
            if (owner != null)
            {
                this.Owner = Window.GetWindow(owner);
            }
        }
        #endregion Constructor
    }
}
