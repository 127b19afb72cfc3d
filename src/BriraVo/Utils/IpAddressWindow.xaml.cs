using System;
using System.Windows;
using System.Windows.Controls;

namespace BriraVo.Utils
{
    /// <summary>
    /// Interaction logic for IpAddressWindow.xaml
    /// </summary>
    public partial class IpAddressWindow : Window
    {

        public String NetworkAddress
        {
            get { return networkAddress; }
        }

        /// <summary>
        /// Starts empty so a caller reading this after Skip or closing the window gets "" rather
        /// than null.
        /// </summary>
        private String networkAddress = "";
        
        public IpAddressWindow()
        {
            InitializeComponent();
        }

        // Called when user clicks OK or when they hit ENTER and the OK button is the Default button.
        void okButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the first line of the box is read. Skip never runs this handler, so the address
            // stays empty.
            networkAddress = ipAddressTextBox.GetLineText(0);
            // Setting DialogResult closes the window and makes ShowDialog return true. Skip, as
            // the cancel button, returns false.
            DialogResult = true;
        }

        // Called when user types into the ipAddressTextBox text field
        void ipAddressTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Whitespace-only text counts as empty, so Enter skips.
            if (String.IsNullOrWhiteSpace(ipAddressTextBox.Text))             // the network address field is empty
            {
                if (okButton.IsDefault)                                     // if OK button is currently the default button
                {
                    // Exactly one button stays default. The XAML starts with Skip as default to
                    // match the initially empty field.
                    okButton.IsDefault = false;                             // make Skip the default button instead
                    skipButton.IsDefault = true;
                }
            }
            else                                                            // there is valid text in the network address text field
            {
                if (!okButton.IsDefault)                                    // if OK is not currently the default button
                {
                    okButton.IsDefault = true;                              // make OK the default button instead
                    skipButton.IsDefault = false;
                }
            }
        }
    }
}
