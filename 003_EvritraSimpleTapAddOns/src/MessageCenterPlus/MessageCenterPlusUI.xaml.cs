namespace Evritra.SimpleTapAddOns.MessageCenterPlus
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using Evritra.SimpleTapAddOns.MessageCenterPlus.ViewModel;

    /// <summary>
    /// Interaction logic for MessageCenterPlusUI.xaml
    /// </summary>
    public partial class MessageCenterPlusUI : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the MessageCenterPlusUI class. 
        /// </summary>
        public MessageCenterPlusUI()
        {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// Clears the selection of the dismiss dropdown.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The System.Windows.Controls.SelectionChangedEventArgs instance containing the event data.
        /// </param>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cmbDismiss.SelectedIndex = -1;
        }        
    }
}
