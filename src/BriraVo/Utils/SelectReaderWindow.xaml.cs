/*
 * A dialog for choosing a tag reader from one of three sources: an entry in a discovered list, an
 * address typed in a text box, or a local serial port. Every choice starts disabled. On the
 * window's first activation, each source is enabled only if it has something to offer, a preset
 * SelectedData is preselected, and serial ports are listed. The radio handlers keep the Select
 * button enabled exactly while a source is checked. The Select button turns the checked source
 * into SelectedData and closes with DialogResult true, or null when nothing usable was chosen.
 */
using System;
using System.IO.Ports;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace BriraVo.Utils
{
    /// <summary>
    /// Interaction logic for SelectReaderWindow.xaml
    /// </summary>
    public partial class SelectReaderWindow : Window
    {
        #region ---------------- Variables ------------------------------

        private List<DiscoveryData> discoveryList;

        public List<DiscoveryData> DiscoveryList
        {
            get
            {
                return discoveryList;
            }
            set
            {
                discoveryList = value;

                // The combo box is rebuilt through the Dispatcher so the list can be assigned from
                // a thread other than the window's.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    discoveredCombo.Items.Clear();
                    if (discoveryList != null)
                    {
                        foreach (DiscoveryData readerData in value)
                        {
                            discoveredCombo.Items.Add(readerData);
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Serves both ways: set before showing to preselect a discovered entry, read afterwards
        /// for the result.
        /// </summary>
        public DiscoveryData SelectedData = null;



        #endregion

        #region ---------------- Main methods ---------------------------

        public SelectReaderWindow()
        {
            InitializeComponent();
            discoveredRadio.IsEnabled = false;
            discoveredRadio.IsChecked = false;
            discoveredCombo.IsEnabled = false;
            ipAddressRadio.IsEnabled = false;
            ipAddressRadio.IsChecked = false;
            serialRadio.IsEnabled = false;
            serialRadio.IsChecked = false;
            serialCombo.IsEnabled = false;
            selectButton.IsEnabled = false;
        }
        #endregion

                
        private bool firstTimeActive = true;
        /// <summary>
        /// Activated fires each time the window regains focus, so the flag limits setup to once;
        /// without it the serial ports would be added again on every activation.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            if (firstTimeActive)
            {
                firstTimeActive = false;

                // Discovered entries must be supplied through DiscoveryList before this first
                // activation to be offered.
                if (discoveredCombo.Items.Count > 0)
                {
                    discoveredRadio.IsEnabled = true;
                    discoveredCombo.IsEnabled = true;

                    if (SelectedData != null)
                    {
                        discoveredRadio.IsChecked = true;
                        discoveredCombo.SelectedItem = SelectedData;
                    }
                }


                // Text already in the address box at first activation enables and checks the
                // address choice.
                if (!string.IsNullOrWhiteSpace(ipAddressTextBox.Text))
                {
                    ipAddressRadio.IsEnabled = true;
                    ipAddressRadio.IsChecked = true;
                }


                string[] comPorts = SerialPort.GetPortNames();
                if (comPorts != null)
                {
                    foreach (string port in comPorts)
                    {
                        serialCombo.Items.Add(port);
                    }
                }

                if (serialCombo.Items.Count > 0)
                {
                    serialRadio.IsEnabled = true;
                    serialCombo.IsEnabled = true;
                    serialCombo.SelectedIndex = 0;
                }

                if ((discoveredRadio.IsChecked == true) || (ipAddressRadio.IsChecked == true) || (serialRadio.IsChecked == true))
                {
                    selectButton.IsEnabled = true;
                }
            }
        }

        private void selectButton_Click(object sender, RoutedEventArgs e)
        {
            SelectedData = null;

            // Sources are read in the order discovered, serial, address; only the first checked
            // one is used.
            if (discoveredRadio.IsChecked == true)
            {
                // A checked discovered radio with no combo selection leaves SelectedData null, so
                // the dialog closes with a null result.
                SelectedData = discoveredCombo.SelectedItem as DiscoveryData;
            }
            else if (serialRadio.IsChecked == true)
            {
                string comStr = serialCombo.SelectedItem as string;
                if(!string.IsNullOrWhiteSpace(comStr))
                {
                    SelectedData = new DiscoveryData();
                   
                    SelectedData.Name = comStr;
                    SelectedData.COMPort = comStr;
                    // A serial choice is recorded as a ThingMagic reader, with the port name used
                    // for both Name and COMPort.
                    SelectedData.ReaderType = TagReaderType.ThingMagic;
                }
            }
            else if ((ipAddressRadio.IsChecked == true) && (ipAddressTextBox.Text.Length > 0))
            {
                SelectedData = new DiscoveryData();
                SelectedData.Name = ipAddressTextBox.Text;
                SelectedData.Address = ipAddressTextBox.Text;
                SelectedData.IPAddress = ipAddressTextBox.Text;
                // A typed address fills Name, Address and IPAddress alike and sets the reader type
                // to Any.
                SelectedData.ReaderType = TagReaderType.Any;
            }
            
            if (SelectedData != null)
            {  
                this.DialogResult = true;
                this.Close();
            }
            else
            {
                this.DialogResult = null;
                this.Close();
            }
        }

        private void ipAddressTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Clearing the box also unchecks the address choice, so an empty address cannot stay
            // selected.
            if(ipAddressTextBox.Text.Length > 0)
            {
                ipAddressRadio.IsEnabled = true;
            }
            else
            {
                ipAddressRadio.IsEnabled = false;
                ipAddressRadio.IsChecked = false;
            }
        }

        /// <summary>
        /// Checked and Unchecked share this logic: Select is enabled while any of the three choices
        /// is checked.
        /// </summary>
        private void radio_Checked(object sender, RoutedEventArgs e)
        {
            if(discoveredRadio.IsChecked == true)
            {
                selectButton.IsEnabled = true;
            }
            else if(ipAddressRadio.IsChecked == true)
            {
                selectButton.IsEnabled = true;
            }
            else if(serialRadio.IsChecked == true)
            {
                selectButton.IsEnabled = true;
            }
            else
            {
                selectButton.IsEnabled = false;
            }
        }

        private void radio_Unchecked(object sender, RoutedEventArgs e)
        {
            if (discoveredRadio.IsChecked == true)
            {
                selectButton.IsEnabled = true;
            }
            else if (ipAddressRadio.IsChecked == true)
            {
                selectButton.IsEnabled = true;
            }
            else if (serialRadio.IsChecked == true)
            {
                selectButton.IsEnabled = true;
            }
            else
            {
                selectButton.IsEnabled = false;
            }
        }
    }
}
