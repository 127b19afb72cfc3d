using BriraVo;
using BriraVo.UI;
using BriraVo.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace SharedControls
{
    /// <summary>
    /// Interaction logic for ReaderTab.xaml
    /// </summary>
    public partial class ReaderTab : BaseUIDataControl
    {
        /// <summary>
        /// Allow the Farsens data selection in the Reader section of the UI when the reader supports it
        /// </summary>
        public bool AllowFarsens = true;

        /// <summary>
        /// Read Manager class
        /// </summary>
        private TagReaderManager readerManager = new TagReaderManager();
        /// <summary>
        /// Notification raised when the selected reader changes
        /// </summary>
        public delegate void UpdateSelectedReaderNotification(TagReader reader, string defaultName = null);

        /// <summary>
        /// Called whenever the selected reader information changes
        /// </summary>
        public UpdateSelectedReaderNotification UpdatedReaderNotification;

        /// <summary>
        /// Store the on screen reader settings so they can be recalled and applied when starting a read (they can be udpated before the read is started
        /// </summary>
        private bool readerModelCheckEnabled = true;
        private bool readerTempCalCheckEnabled = true;
        private bool readerTempCodeCheckEnabled = true;
        private bool readerRssiCodeS2CheckEnabled = true;
        private bool readerSensorCodeS2CheckEnabled = true;
        private bool readerRssiCodeS3CheckEnabled = true;
        private bool readerSensorCodeS3CheckEnabled = true;
        private bool readerContinuousReadCheckEnabled = true;
        private bool readerFarsensDataCheckEnabled = true;

        /// <summary>
        /// Class member for the status window modal
        /// </summary>
        private StatusWindow statusWindow;

        /// <summary>
        /// Any Strings that are not used internally and maybe user controlled should be placed here
        /// </summary>
        private const string noReaderRadioPowerText = "***";
        private const string readRadioPowerdBmText = "dBm";
        private const string noReaderReadTimeText = "***";
        private const string noReaderReadDelayText = "***";
        private const string unknownText = "<unknown>";
        private const string unsupportedText = "<unsupported>";
        private const string selectReaderText = "<select reader>";
        private const string MaxSensitivityText = "Max Sensitivity";
        private const string MidSensitivityText = "Mid Sensitivity";
        private const string MaxRateText = "Max Rate";

        /// <summary>
        /// Set up the reader tab UI
        /// </summary>
        public ReaderTab()
        {
            InitializeComponent();
            // The tune button stays hidden until a reader that supports tuning is selected.
            antennaTuneButton.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Resets the tab
        /// </summary>
        public override void Reset(TagReader newReader = null)
        {
            // Do nothing since the inventory tab would do this
        }

        /// <summary>
        /// Starts the data task
        /// </summary>
        public override void StartData()
        {
            // Starting the data only locks the controls. Reading itself is started through
            // StartReadingAsync.
            UpdateUIComponents(true);
        }

        /// <summary>
        /// Stops the data task
        /// </summary>
        public override void StopData()
        {
            TagReader reader = readerManager.ReaderSelected;
            if (reader != null)
            {
                // The reading is stopped before the controls are unlocked, so the settings cannot
                // change while the reader is still reading.
                reader.StopReading();
            }
            UpdateUIComponents(false);
        }

        /// <summary>
        /// Updates the device go the data specified in the tag list
        /// </summary>
        /// <param name="tagList">Data to use to update the logging window</param>
        public override bool UpdateData(List<BraviRenTag> tagList)
        {
            //The Read-MI doesn't update
            return true;
        }

        /// <summary>
        /// Checks if the device can start the requested data task
        /// </summary>
        /// <returns>true if the device can acquire the requested data, false if the device cannot</returns>
        public override bool CanStartData()
        {
            TagReader reader = readerManager.ReaderSelected;
            if (reader == null)
            {
                MessageBox.Show("You need to select a reader.", "No Reader Selected", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            //Select the region
            string selectedRegion = readerRegionCombo.SelectedItem as string;
            if (selectedRegion == null)
            {
                MessageBox.Show("You need to select a region.", "No Region Selected", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            //Update the read state
            if (!UpdateReaderFromSettings())
            {
                MessageBox.Show("The reader setup failed, try again.", "Setup Failure", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Applys the reader settings based on the form selections to the reader for the next reading
        /// </summary>
        private bool UpdateReaderFromSettings()
        {
            TagReader reader = readerManager.ReaderSelected;
            if (reader == null)
            {
                return false;
            }

            //Select the mode features requested
            TagReaderReadDataType data = 0;

            if (readerModelCheck.IsChecked == true)
            {
                data |= TagReaderReadDataType.Model;
            }

            if (readerTempCodeCheck.IsChecked == true)
            {
                data |= TagReaderReadDataType.Temperature;
            }

            if (readerSensorCodeS2Check.IsChecked == true)
            {
                data |= TagReaderReadDataType.SensorCodeS2;
            }

            if (readerRssiCodeS2Check.IsChecked == true)
            {
                data |= TagReaderReadDataType.RssiCodeS2;
            }

            if (readerSensorCodeS3Check.IsChecked == true)
            {
                data |= TagReaderReadDataType.SensorCodeS3;
            }

            if (readerRssiCodeS3Check.IsChecked == true)
            {
                data |= TagReaderReadDataType.RssiCodeS3;
            }

            if (readerTempCalCheck.IsChecked == true)
            {
                data |= TagReaderReadDataType.TempCalibration;
            }

            if (readerFarsensDataCheck.IsChecked == true)
            {
                // The single Farsens box requests both Farsens data types at once.
                data |= TagReaderReadDataType.FarsensAndyData;
                data |= TagReaderReadDataType.FarsensRockyData;
            }

            reader.ReaderDataTypes = data;

            //Select the sensitivity and speed/bandwidth
            if (radioSensitivityMaxRx.IsChecked == true)
            {
                reader.ReaderBlf = reader.MaxSensitivityLinkFrequency;
                reader.ReaderEncoding = reader.MaxSensitivityEncoding;
                reader.ReaderTari = reader.MaxSensitivityTari;
            }
            else if (radioSensitivityMid.IsChecked == true)
            {
                reader.ReaderBlf = reader.MidSensitivityLinkFrequency;
                reader.ReaderEncoding = reader.MidSensitivityEncoding;
                reader.ReaderTari = reader.MidSensitivityTari;
            }
            else if (radioSensitivityMaxRate.IsChecked == true)
            {
                reader.ReaderBlf = reader.MaxRateLinkFrequency;
                reader.ReaderEncoding = reader.MaxRateEncoding;
                reader.ReaderTari = reader.MaxRateTari;
            }

            //Select the population/inventory settings
            if (radioPopulationVerySmall.IsChecked == true)
            {
                reader.ReaderSession = TagReader.TagReaderRadioSession.S0;
                reader.ReaderTarget = TagReader.TagReaderRadioTarget.AB;
            }
            else if (radioPopulationSmall.IsChecked == true)
            {
                reader.ReaderSession = TagReader.TagReaderRadioSession.S1;
                reader.ReaderTarget = TagReader.TagReaderRadioTarget.AB;
            }
            else if (radioPopulationSmallMed.IsChecked == true)
            {
                reader.ReaderSession = TagReader.TagReaderRadioSession.S0;
                reader.ReaderTarget = TagReader.TagReaderRadioTarget.A;
            }
            else if (radioPopulationMedium.IsChecked == true)
            {
                reader.ReaderSession = TagReader.TagReaderRadioSession.S1;
                reader.ReaderTarget = TagReader.TagReaderRadioTarget.A;
            }
            else if (radioPopulationMedLarge.IsChecked == true)
            {
                reader.ReaderSession = TagReader.TagReaderRadioSession.S2;
                reader.ReaderTarget = TagReader.TagReaderRadioTarget.AB;
            }
            else if (radioPopulationLarge.IsChecked == true)
            {
                reader.ReaderSession = TagReader.TagReaderRadioSession.S2;
                reader.ReaderTarget = TagReader.TagReaderRadioTarget.A;
            }

            // This only reports false when no reader is selected. The property assignments above
            // have no result that is checked.
            return true;
        }

        /// <summary>
        /// This function displays a modal window with the appropriate text until EndStatus is called
        /// </summary>
        private void BeginStatus(string titleText, string contentText)
        {
            // The window is created and shown through the dispatcher, so BeginStatus can be called
            // from any thread. Any window that is already open is closed first, so only one status
            // window is ever open.
            Dispatcher.Invoke(() =>
            {
                if (statusWindow != null)
                {
                    statusWindow.StopModal();
                    statusWindow = null;
                }
                statusWindow = new StatusWindow();
                statusWindow.StartModal(this, titleText, contentText);
            });
        }

        /// <summary>
        /// End the modal dialog
        /// </summary>
        private void EndStatus()
        {
            // This runs on the calling thread. Every caller in this class calls it after an await
            // that returns to the UI context.
            if (statusWindow != null)
            {
                statusWindow.StopModal();
                statusWindow = null;
            }
        }

        /// <summary>
        /// This function executes the discover readers task asynchronously
        /// </summary>
        /// <returns>true if readers were found, false if not</returns>
        private Task<bool> DiscoverReadersAsync()
        {
            return Task.Run(() =>
            {
                // Discovery runs on a worker thread. Its result says whether any readers were
                // found.
                bool result = readerManager.DiscoverReaders();
                return result;
            }); /* Task */
        }

        /// <summary>
        /// This function opens the selected reader using the discovery data
        /// </summary>
        /// <param name="selectedReaderData">Discovery data for the reader the user wants to select</param>
        public async void SelectReader(DiscoveryData selectedReaderData)
        {
            //Close the current reader first
            CloseReaders();

            //Now select the new reader and configure it

            //Do the select on the UI dispatch thread first so the user knows what is happening and provides visual feedback
            BeginStatus("Connecting", "Connecting to reader, please wait...");

            //Do the work on a background thread
            bool success = await readerManager.SelectReader(selectedReaderData);

            EndStatus();

            //Check for success
            if (success)
            {
                //Update the information shown
                TagReader reader = readerManager.ReaderSelected;
                UpdateReaderInfo(reader);

                //Notify any other tab that we are changing reader information
                if (UpdatedReaderNotification != null)
                {
                    // This notifies other tabs a second time: UpdateReaderInfo has already
                    // notified them with the same reader.
                    UpdatedReaderNotification(reader, null);
                }
            }
            else
            {
                // After a failure, the previous reader stays closed and the labels still show
                // their earlier contents.
                MessageBox.Show("Connecting to reader failed.", "Reader Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// This function updates the readers discovery. NOTE: This is has a lot of blocking/slow UI operations!
        /// </summary>
        /// <param name="showDiscoveryPopup">true if show the popup window, false if not</param>
        /// <param name="defaultIp">IP Address if passed in, useful to preset the IP input box</param>
        /// <param name="forceSelectFirst">true to select the first reader when discovered</param>
        public async void UpdateReaders(bool showDiscoveryPopup = true, string defaultIp = null, bool forceSelectFirst = false)
        {
            //close the current reader, it may be resurfaced
            CloseReaders();
            // The reader list is cleared before discovery, so readers that are no longer found do
            // not appear again.
            readerManager.ClearReaderList();

            //Rather set something to null/blank to show that a reader no longer exists
            Dispatcher.Invoke(() =>
            {
                // Clearing the combo box empties its selection. A null selection is ignored by the
                // SelectionChanged handler, so no reader is opened here.
                selectReaderCombo.Items.Clear();
                UpdateReaderInfo(null);
            });

            //Notify any other tab that we are changing reader information
            if (UpdatedReaderNotification != null)
            {
                // Other tabs are told there is no reader until a new one is selected.
                UpdatedReaderNotification(null, null);
            }

            

            // Init/de-init discovery of mDNS MER-I readers
            bool initSuccess = false;
            Dispatcher.Invoke(() =>
            {
                // Discovery is initialised on the UI thread, and it is always de-initialised
                // afterwards, even if the init failed.
                initSuccess = readerManager.InitDiscoverReaders();
            });

            //Try to discover readers
            bool success = false;
            // If init fails, no discovery runs and success stays false. The selection window is
            // then shown so the user can enter a reader by hand.
            if (initSuccess)
            {
                //Do the select on the UI dispatch thread first so the user knows what is happening and provides visual feedback
                BeginStatus("Discovery", "Discovering readers, please wait...");

                //Do the work on a background thread
                success = await DiscoverReadersAsync();

                EndStatus();
            }

            Dispatcher.Invoke(() =>
            {
                // De-init discovery of mDNS MER-I readers
                readerManager.DeinitDiscoverReaders();
            });

            if (!initSuccess)
            {
                MessageBox.Show("Initializing for discovery failed. The Bonjour print services for Windows needs to be installed and can be downloaded at: https://developer.apple.com/bonjour/index.html", "Discovery Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            //Populate the list of discovered readers
            if (readerManager.AvailableReaders() > 0)
            {
                // Each item is added through the dispatcher, so the combo box is only changed on
                // its own thread.
                foreach (DiscoveryData discoveredData in readerManager.readersList)
                {
                    Dispatcher.Invoke(() =>
                    {
                        selectReaderCombo.Items.Add(discoveredData);
                    });
                }
            }

            //Show the the select reader form
            if ((success == true) && (readerManager.AvailableReaders() > 0) && (forceSelectFirst || (readerManager.AvailableReaders() == 1)))
            {
                //Just select the one option
                selectReaderCombo.SelectedIndex = 0;
            }
            else    
            {
                //Show the select form
                SelectReaderWindow SelectForm = new SelectReaderWindow();
                if (Application.Current.MainWindow != null)
                {
                    SelectForm.Owner = Application.Current.MainWindow;
                }
                if (defaultIp != null)
                {
                    SelectForm.ipAddressTextBox.Text= defaultIp;
                }
                SelectForm.DiscoveryList = readerManager.readersList;
                if (readerManager.readersList.Count > 0)
                {
                    // The first discovered reader is preselected in the dialog, to help the user.
                    SelectForm.SelectedData = readerManager.readersList[0];
                }
                SelectForm.ShowDialog();

                //Check for a selection
                if (SelectForm.DialogResult.HasValue)
                {
                    if (SelectForm.DialogResult.Value == true)
                    {
                        DiscoveryData selectedData = SelectForm.SelectedData;
                        if (selectedData != null)
                        {
                            //Find the matching discovery data in the combo box
                            DiscoveryData found = null;
                            foreach (DiscoveryData item in selectReaderCombo.Items)
                            {
                                // Names are compared ignoring case, so a reader entered by hand
                                // can match one that was discovered.
                                if (string.Compare(item.Name, selectedData.Name, true) == 0)
                                {
                                    found = item;
                                    break;
                                }
                            }

                            //Check if we found it or not
                            if (found == null)
                            {
                                //manual entry no discoverted already, so add it to the combo box and select it
                                selectReaderCombo.Items.Add(selectedData);
                                selectReaderCombo.SelectedItem = selectedData;
                            }
                            else
                            {
                                //select the discovered reader
                                selectReaderCombo.SelectedItem = found;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Closes the selected reader
        /// </summary>
        public bool CloseReaders()
        {
            bool closeOk = true;
            // A true result means there was no manager or the manager closed its readers.
            if (readerManager != null)
            {
                closeOk = readerManager.CloseReaders();
            }
            return closeOk;
        }

        /// <summary>
        /// This function starts reading with the selected reader
        /// </summary>
        /// <param name="resultsDelegate">Method to call whenever a tag is read</param>
        public async Task<bool> StartReadingAsync(ReadResultsDelegate resultsDelegate)
        {
            bool success = false;

            //store a reference to the current reader so it can be used in the thread if selection changes
            TagReader reader = readerManager.ReaderSelected;
            // Without a reader the method returns false, and no status window is shown.
            if (reader == null)
            {
                return success;
            }

            //STart the operation
            //Do the select on the UI dispatch thread first so the user knows what is happening and provides visual feedback
            BeginStatus("Starting Read", "Starting read, please wait...");

            //Do the work on a background thread
            success = await Task<bool>.Run(() =>
            {
                return reader.StartReading(resultsDelegate);
            });

            EndStatus();
            return success;
        }

        /// <summary>
        /// Show the reader temperature
        /// </summary>
        private void UpdateReaderTemp(TagReader reader)
        {
            if (reader.IsReaderRadioTempSupported)
            {
                int tempC = reader.ReaderRadioTemp;
                // A reading of -9999 from the reader is shown as unknown instead of as a
                // temperature.
                if (tempC != -9999)
                {
                    //Present the reader temp
                    string tempStr = tempC.ToString() + "°C";
                    readerTempLabel.Content = tempStr;
                }
                else
                {
                    readerTempLabel.Content = unknownText;
                }
            }
            else
            {
                readerTempLabel.Content = unsupportedText;
            }
        }

        /// <summary>
        /// Update the antenna check boxes
        /// </summary>
        private void UpdateAntennaCheck(TagReader reader, int index, CheckBox checkBox)
        {
            if ((reader == null) || (checkBox == null))
            {
                return;
            }

            //All boxes need to start off so no connection errors
            reader.SelectAntenna(index, false);

            //See if the antenna is there
            if (reader.IsAntennaAvailable(index))
            {
                //Show the check box
                checkBox.Visibility = System.Windows.Visibility.Visible;
                checkBox.IsEnabled = true;

                //Check if the antenna is connected
                if (reader.IsAntennaConnected(index))
                {
                    //Select it
                    checkBox.IsChecked = true;
                    // The reader's selection is set directly, besides setting the check box. The
                    // Checked handler does not run when IsChecked was already true, so this call
                    // keeps the reader in step in that case.
                    reader.SelectAntenna(index, true);
                }
                else
                {
                    //Deselect it
                    checkBox.IsChecked = false;
                }
            }
            else
            {
                //antenna is not there, hide the check box
                checkBox.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Update the regions and power from the reader
        /// </summary>
        private void UpdateRegionsInfo(TagReader reader)
        {
            //update regions

                //Store the reset value
                readerRegionCombo.Items.Clear();

                //Get the list of available regions
                List<string> availableRegions = reader.GetAvailableRegions();

                //Update the combo box
                foreach (string region in availableRegions)
                {
                    readerRegionCombo.Items.Add(region);
                }

                //Then select the one being used
                string selectedRegion = reader.GetCurrentRegion();
                // When the reader reports no current region, the power controls stay disabled
                // until a region is picked. In that case CanStartData refuses to read.
                if (selectedRegion != null)
                {
                    readerRegionCombo.SelectedItem = selectedRegion;

                    readerReadPowerSlider.Maximum = reader.RadioPowerMax();
                    readerReadPowerSlider.Minimum = reader.RadioPowerMin();
                    readerReadPowerSlider.Value = reader.RadioReadPower();
                    readerReadPowerLabel.Content = reader.RadioReadPowerdBm() + " " + readRadioPowerdBmText;

                    SetSliderTickMarks(readerReadPowerSlider);
                }
                else
                {
                    // The slider is disabled only in this branch. In the other branch it keeps its
                    // earlier enabled state, and UpdateUIComponents enables it later.
                    readerReadPowerSlider.IsEnabled = false;
                    readerReadPowerLabel.Content = noReaderRadioPowerText;
                }
        }

        /// <summary>
        /// Update the read time from the reader
        /// </summary>
        private void UpdateReadTime(TagReader reader)
        {
            if (reader.IsReadTimeSettingSupported)
            {
                //Get the read time
                int readTime = reader.ReadTime;

                //Make sure the controls are enabled
                readerReadTimeSlider.IsEnabled = true;
                readerReadTimeLabel.IsEnabled = true;

                //Set to the reader
                readerReadTimeSlider.Maximum = reader.ReadTimeMax();
                readerReadTimeSlider.Minimum = reader.ReadTimeMin();
                readerReadTimeSlider.Value = readTime;
                readerReadTimeLabel.Content = reader.ReadTimems() + "ms";

                SetSliderTickMarks(readerReadTimeSlider);
            }
            else
            {
                readerReadTimeSlider.IsEnabled = false;
                readerReadTimeLabel.IsEnabled = false;
                readerReadTimeLabel.Content = noReaderReadTimeText;
            }
        }

        /// <summary>
        /// Update the reading delay from the reader
        /// </summary>
        private void UpdateReadDelay(TagReader reader)
        {
            //Get the read delay
            int readDelay = reader.ReadDelay;

            //Make sure the controls are enabled
            readerReadDelaySlider.IsEnabled = true;
            readerReadDelayLabel.IsEnabled = true;

            //Set to the reader
            readerReadDelaySlider.Maximum = reader.ReadDelayMax();
            readerReadDelaySlider.Minimum = reader.ReadDelayMin();
            readerReadDelaySlider.Value = readDelay;
            readerReadDelayLabel.Content = reader.ReadDelayminutes() + " min";
        }

        /// <summary>
        /// Set the reader information to presented
        /// </summary>
        /// <param name="reader">new reader that has been selected, or null if none is selected</param>
        private void UpdateReaderInfo(TagReader reader)
        {
            //Check if none is selected
            if (reader == null)
            {
                //Notify any other tab that we are changing reader information
                if (UpdatedReaderNotification != null)
                {
                    // The notification sends the select-reader text as the default name along with
                    // a null reader, so other tabs can show the same placeholder.
                    UpdatedReaderNotification(null, selectReaderText);
                }

                //indicate none is selected
                readerTempLabel.Content = selectReaderText;

                readerSerialNumberLabel.Content = selectReaderText;
                readerSwVersionLabel.Content = selectReaderText;
                readerHwVersionLabel.Content = selectReaderText;
                readerApiVersionLabel.Content = selectReaderText;

                readerAnt1Check.IsChecked = false;
                readerAnt1Check.IsEnabled = false;
                readerAnt1Check.Visibility = System.Windows.Visibility.Hidden;

                readerAnt2Check.IsChecked = false;
                readerAnt2Check.IsEnabled = false;
                readerAnt2Check.Visibility = System.Windows.Visibility.Hidden;

                readerAnt3Check.IsChecked = false;
                readerAnt3Check.IsEnabled = false;
                readerAnt3Check.Visibility = System.Windows.Visibility.Hidden;

                readerAnt4Check.IsChecked = false;
                readerAnt4Check.IsEnabled = false;
                readerAnt4Check.Visibility = System.Windows.Visibility.Hidden;

                readerAnt5Check.IsChecked = false;
                readerAnt5Check.IsEnabled = false;
                readerAnt5Check.Visibility = System.Windows.Visibility.Hidden;

                readerAnt6Check.IsChecked = false;
                readerAnt6Check.IsEnabled = false;
                readerAnt6Check.Visibility = System.Windows.Visibility.Hidden;

                readerAnt7Check.IsChecked = false;
                readerAnt7Check.IsEnabled = false;
                readerAnt7Check.Visibility = System.Windows.Visibility.Hidden;

                readerAnt8Check.IsChecked = false;
                readerAnt8Check.IsEnabled = false;
                readerAnt8Check.Visibility = System.Windows.Visibility.Hidden;

                readerRegionCombo.Items.Clear();
                readerTempLabel.Content = selectReaderText;

                readerReadPowerSlider.IsEnabled = false;
                readerReadPowerLabel.Content = noReaderRadioPowerText;

                readerReadTimeSlider.IsEnabled = false;
                readerReadTimeLabel.IsEnabled = false;
                readerReadTimeLabel.Content = noReaderReadTimeText;

                readerReadDelaySlider.IsEnabled = false;
                readerReadDelayLabel.IsEnabled = false;
                readerReadDelayLabel.Content = noReaderReadDelayText;

                radioPopulationVerySmall.IsEnabled = false;
                radioPopulationSmall.IsEnabled = false;
                radioPopulationSmallMed.IsEnabled = false;
                radioPopulationMedium.IsEnabled = false;
                radioPopulationMedLarge.IsEnabled = false;
                radioPopulationLarge.IsEnabled = false;

                readerContinuousReadCheck.IsEnabled = false;
                readerContinuousReadCheck.IsChecked = false;

                antennaTuneButton.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                //Notify any other tab that we are changing reader information
                if (UpdatedReaderNotification != null)
                {
                    // Other tabs are notified before the labels are filled. SelectReader also
                    // notifies them again after this method returns.
                    UpdatedReaderNotification(reader, null);
                }


                //Update the information according to the new reader
                readerTempLabel.Content = "";

                readerSerialNumberLabel.Content = reader.ReaderId;
                readerSwVersionLabel.Content = reader.SoftwareVersion;
                readerHwVersionLabel.Content = reader.HardwareVersion;
                readerApiVersionLabel.Content = reader.ApiVersion;

                // The antennas are numbered 1 to 8, matching the check boxes in the layout and the
                // numbers used by the Checked and Unchecked handlers.
                UpdateAntennaCheck(reader, 1, readerAnt1Check);
                UpdateAntennaCheck(reader, 2, readerAnt2Check);
                UpdateAntennaCheck(reader, 3, readerAnt3Check);
                UpdateAntennaCheck(reader, 4, readerAnt4Check);
                UpdateAntennaCheck(reader, 5, readerAnt5Check);
                UpdateAntennaCheck(reader, 6, readerAnt6Check);
                UpdateAntennaCheck(reader, 7, readerAnt7Check);
                UpdateAntennaCheck(reader, 8, readerAnt8Check);

                // The region list is filled before the temperature, read time and delay are read.
                // Adding the selected region raises the region combo's SelectionChanged, which
                // applies that region to the reader and adjusts the power slider limits.
                UpdateRegionsInfo(reader);
                UpdateReaderTemp(reader);
                UpdateReadTime(reader);
                UpdateReadDelay(reader);

                //Sensitivity from reader
                radioSensitivityMaxRx.Content = MaxSensitivityText + 
                    " (BLF=" + TagReader.LinkFrequencyToString(reader.MaxSensitivityLinkFrequency) +
                    ", Enc=" + TagReader.EncodingToString(reader.MaxSensitivityEncoding) +
                    ", Tari=" + TagReader.TariToString(reader.MaxSensitivityTari) +
                    ")";
                radioSensitivityMid.Content =  MidSensitivityText + 
                    " (BLF=" + TagReader.LinkFrequencyToString(reader.MidSensitivityLinkFrequency) +
                    ", Enc=" + TagReader.EncodingToString(reader.MidSensitivityEncoding) +
                    ", Tari=" + TagReader.TariToString(reader.MidSensitivityTari) +
                    ")";
                radioSensitivityMaxRate.Content = MaxRateText + 
                    " (BLF=" + TagReader.LinkFrequencyToString(reader.MaxRateLinkFrequency) +
                    ", Enc=" + TagReader.EncodingToString(reader.MaxRateEncoding) +
                    ", Tari=" + TagReader.TariToString(reader.MaxRateTari) +
                    ")";
                if (reader.IsFarsensSupported && AllowFarsens)
                {
                    //show
                    readerFarsensDataCheck.Visibility = Visibility.Visible;
                }
                else
                {
                    //hide
                    readerFarsensDataCheck.IsChecked = false;
                    readerFarsensDataCheck.Visibility = Visibility.Hidden;
                }

                // Without target AB support, an AB population choice that is already checked is
                // replaced by the A choice with the same session: very small becomes small-medium
                // (S0), and medium-large becomes medium (S2 becomes S1). Small, which uses S1 with
                // AB, also becomes small-medium (S0 with A).
                if (reader.IsTargetABSupported)
                {
                    radioPopulationVerySmall.IsEnabled = true;
                    radioPopulationSmall.IsEnabled = true;
                    radioPopulationMedLarge.IsEnabled = true;
                }
                else
                {
                    radioPopulationVerySmall.IsEnabled = false;
                    radioPopulationSmall.IsEnabled = false;
                    radioPopulationMedLarge.IsEnabled = false;
                    if (radioPopulationVerySmall.IsChecked == true)
                    {
                        //Use A instead
                        radioPopulationVerySmall.IsChecked = false;
                        radioPopulationSmallMed.IsChecked = true;
                    }
                    else if (radioPopulationSmall.IsChecked == true)
                    {
                        //Use A instead
                        radioPopulationSmall.IsChecked = false;
                        radioPopulationSmallMed.IsChecked = true;
                    }
                    else if (radioPopulationMedLarge.IsChecked == true)
                    {
                        //Use A instead
                        radioPopulationMedLarge.IsChecked = false;
                        radioPopulationMedium.IsChecked = true;
                    }
                }
                // The A-target choices are enabled for every reader, so a population choice always
                // stays available.
                radioPopulationSmallMed.IsEnabled = true;
                radioPopulationMedium.IsEnabled = true;
                radioPopulationLarge.IsEnabled = true;

                if (reader.IsContinuousReadSupported)
                {
                    readerContinuousReadCheck.IsEnabled = true;
                }
                else
                {
                    readerContinuousReadCheck.IsEnabled = false;
                    readerContinuousReadCheck.IsChecked = false;
                }

                //Update the antenna tune button based on the selected reader
                if (reader.IsAntennaTuningSupported)
                {
                    antennaTuneButton.Visibility = Visibility.Visible;
                    antennaTuneButton.IsEnabled = true;
                }
                else
                {
                    antennaTuneButton.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Update the read data selction checkboxes in the continuous ready mode based on specific selection interactions
        /// </summary>
        private void UpdateReadDataSelections()
        {
            if (readerContinuousReadCheck.IsChecked == true)
            {


                // Continuous mode keeps at most one data option. The first ticked box wins in this
                // order: model, temperature code, S2 sensor, S2 RSSI, S3 sensor, S3 RSSI,
                // temperature calibration, Farsens. Every option later in this order is cleared.
                if (readerModelCheck.IsChecked == true)
                {
                    readerTempCodeCheck.IsChecked = false;
                    readerTempCalCheck.IsChecked = false;
                    readerSensorCodeS2Check.IsChecked = false;
                    readerRssiCodeS2Check.IsChecked = false;
                    readerSensorCodeS3Check.IsChecked = false;
                    readerRssiCodeS3Check.IsChecked = false;
                    readerFarsensDataCheck.IsChecked = false;
                }
                else if (readerTempCodeCheck.IsChecked == true)
                {
                    readerTempCalCheck.IsChecked = false;
                    readerSensorCodeS2Check.IsChecked = false;
                    readerRssiCodeS2Check.IsChecked = false;
                    readerSensorCodeS3Check.IsChecked = false;
                    readerRssiCodeS3Check.IsChecked = false;
                    readerFarsensDataCheck.IsChecked = false;
                }
                else if (readerSensorCodeS2Check.IsChecked == true)
                {
                    readerTempCalCheck.IsChecked = false;
                    readerRssiCodeS2Check.IsChecked = false;
                    readerSensorCodeS3Check.IsChecked = false;
                    readerRssiCodeS3Check.IsChecked = false;
                    readerFarsensDataCheck.IsChecked = false;
                }
                else if (readerRssiCodeS2Check.IsChecked == true)
                {
                    readerTempCalCheck.IsChecked = false;
                    readerSensorCodeS3Check.IsChecked = false;
                    readerRssiCodeS3Check.IsChecked = false;
                    readerFarsensDataCheck.IsChecked = false;
                }
                else if (readerSensorCodeS3Check.IsChecked == true)
                {
                    readerTempCalCheck.IsChecked = false;
                    readerRssiCodeS3Check.IsChecked = false;
                    readerFarsensDataCheck.IsChecked = false;
                }
                else if (readerRssiCodeS3Check.IsChecked == true)
                {
                    readerTempCalCheck.IsChecked = false;
                    readerFarsensDataCheck.IsChecked = false;
                }
                else if (readerTempCalCheck.IsChecked == true)
                {
                    readerFarsensDataCheck.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Update the UI components states based on the reading mode
        /// </summary>
        /// <param name="isReading">true to put the controls into the reading state, false to leave the reading state</param>
        private void UpdateUIComponents(bool isReading)
        {
            //Update the UI so certain components are not active while reading
            if (isReading == true)
            {
                //Save the current settings
                rescanButton.IsEnabled = false;
                selectReaderCombo.IsEnabled = false;
                readerRegionCombo.IsEnabled = false;

                readerReadPowerSlider.IsEnabled = false;

                readerReadTimeSlider.IsEnabled = false;
                readerReadTimeLabel.IsEnabled = false;

                readerReadDelaySlider.IsEnabled = false;
                readerReadDelayLabel.IsEnabled = false;

                readerAnt1Check.IsEnabled = false;
                readerAnt2Check.IsEnabled = false;
                readerAnt3Check.IsEnabled = false;
                readerAnt4Check.IsEnabled = false;
                readerAnt5Check.IsEnabled = false;
                readerAnt6Check.IsEnabled = false;
                readerAnt7Check.IsEnabled = false;
                readerAnt8Check.IsEnabled = false;

                // Each enabled state is saved before the control is disabled, so that leaving the
                // reading state puts back what the selected reader allowed, instead of enabling
                // everything. This only works if calls alternate reading then not reading. Two
                // reading calls in a row would save the already-disabled state.
                readerContinuousReadCheckEnabled = readerContinuousReadCheck.IsEnabled;
                readerContinuousReadCheck.IsEnabled = false;

                readerEpcCheck.IsEnabled = false;

                readerModelCheckEnabled = readerModelCheck.IsEnabled;
                readerModelCheck.IsEnabled = false;

                readerTempCalCheckEnabled = readerTempCalCheck.IsEnabled;
                readerTempCalCheck.IsEnabled = false;

                readerTempCodeCheckEnabled = readerTempCodeCheck.IsEnabled;
                readerTempCodeCheck.IsEnabled = false;

                readerRssiCodeS2CheckEnabled = readerRssiCodeS2Check.IsEnabled;
                readerRssiCodeS2Check.IsEnabled = false;

                readerSensorCodeS2CheckEnabled = readerSensorCodeS2Check.IsEnabled;
                readerSensorCodeS2Check.IsEnabled = false;

                readerRssiCodeS3CheckEnabled = readerRssiCodeS3Check.IsEnabled;
                readerRssiCodeS3Check.IsEnabled = false;

                readerSensorCodeS3CheckEnabled = readerSensorCodeS3Check.IsEnabled;
                readerSensorCodeS3Check.IsEnabled = false;

                readerFarsensDataCheckEnabled = readerFarsensDataCheck.IsEnabled;
                readerFarsensDataCheck.IsEnabled = false;

                radioSensitivityMaxRx.IsEnabled = false;
                radioSensitivityMid.IsEnabled = false;
                radioSensitivityMaxRate.IsEnabled = false;

                radioPopulationVerySmall.IsEnabled = false;
                radioPopulationSmall.IsEnabled = false;
                radioPopulationSmallMed.IsEnabled = false;
                radioPopulationMedium.IsEnabled = false;
                radioPopulationMedLarge.IsEnabled = false;
                radioPopulationLarge.IsEnabled = false;

                antennaTuneButton.IsEnabled = false;
            }
            else
            {
                //restore the enable/disable state of components so that menus are not always available
                rescanButton.IsEnabled = true;
                selectReaderCombo.IsEnabled = true;
                readerRegionCombo.IsEnabled = true;

                // These restores use the states saved when reading began, not fixed true values.
                // An unsupported option such as continuous read therefore stays disabled after a
                // read.
                readerContinuousReadCheck.IsEnabled = readerContinuousReadCheckEnabled;

                readerModelCheck.IsEnabled = readerModelCheckEnabled;
                readerTempCalCheck.IsEnabled = readerTempCalCheckEnabled;
                readerTempCodeCheck.IsEnabled = readerTempCodeCheckEnabled;
                readerRssiCodeS2Check.IsEnabled = readerRssiCodeS2CheckEnabled;
                readerSensorCodeS2Check.IsEnabled = readerSensorCodeS2CheckEnabled;
                readerRssiCodeS3Check.IsEnabled = readerRssiCodeS3CheckEnabled;
                readerSensorCodeS3Check.IsEnabled = readerSensorCodeS3CheckEnabled;
                readerFarsensDataCheck.IsEnabled = readerFarsensDataCheckEnabled;

                //Update the active component states based on the available options
                TagReader reader = readerManager.ReaderSelected;
                if (reader != null)
                {
                    // In continuous mode the read time and delay do not apply, so their controls
                    // stay disabled. In timed mode UpdateReadTime decides whether the read time
                    // controls can be enabled.
                    if (readerContinuousReadCheck.IsChecked == true)
                    {
                        readerReadTimeSlider.IsEnabled = false;
                        readerReadTimeLabel.IsEnabled = false;
                        readerReadDelaySlider.IsEnabled = false;
                        readerReadDelayLabel.IsEnabled = false;
                    }
                    else
                    {
                        //Always update since there is more than one component dependent on this
                        UpdateReadTime(reader);
                        readerReadDelaySlider.IsEnabled = true;
                        readerReadDelayLabel.IsEnabled = true;
                    }

                    // A reader with no current region has no valid power range, so the power
                    // slider stays disabled.
                    if (reader.GetCurrentRegion() != null)
                    {
                        readerReadPowerSlider.IsEnabled = true;
                    }

                    // Antenna check boxes are re-enabled only for antennas the reader reports as
                    // available. The same 1 to 8 numbering is used by UpdateAntennaCheck.
                    if (reader.IsAntennaAvailable(1) == true)
                    {
                        readerAnt1Check.IsEnabled = true;
                    }

                    if (reader.IsAntennaAvailable(2) == true)
                    {
                        readerAnt2Check.IsEnabled = true;
                    }

                    if (reader.IsAntennaAvailable(3) == true)
                    {
                        readerAnt3Check.IsEnabled = true;
                    }

                    if (reader.IsAntennaAvailable(4) == true)
                    {
                        readerAnt4Check.IsEnabled = true;
                    }

                    if (reader.IsAntennaAvailable(5) == true)
                    {
                        readerAnt5Check.IsEnabled = true;
                    }

                    if (reader.IsAntennaAvailable(6) == true)
                    {
                        readerAnt6Check.IsEnabled = true;
                    }

                    if (reader.IsAntennaAvailable(7) == true)
                    {
                        readerAnt7Check.IsEnabled = true;
                    }

                    if (reader.IsAntennaAvailable(8) == true)
                    {
                        readerAnt8Check.IsEnabled = true;
                    }

                    if (reader.IsAntennaTuningSupported)
                    {
                        antennaTuneButton.Visibility = Visibility.Visible;
                        antennaTuneButton.IsEnabled = true;
                    }
                    else
                    {
                        antennaTuneButton.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    //always need to fix this since it may have been disabled on disconnect
                    antennaTuneButton.Visibility = Visibility.Hidden;
                }

                radioSensitivityMaxRx.IsEnabled = true;
                radioSensitivityMid.IsEnabled = true;
                radioSensitivityMaxRate.IsEnabled = true;

                // The AB-target population choices are enabled only when the reader supports
                // target AB. With no reader they stay disabled, while the A-only choices are
                // always enabled.
                if (reader != null && reader.IsTargetABSupported)
                {
                    radioPopulationVerySmall.IsEnabled = true;
                    radioPopulationSmall.IsEnabled = true;
                    radioPopulationMedLarge.IsEnabled = true;
                }

                radioPopulationSmallMed.IsEnabled = true;
                radioPopulationMedium.IsEnabled = true;
                radioPopulationLarge.IsEnabled = true;
            }
        }

        /// <summary>
        /// Place the tick marks on the reader sliders so that they are less cluttered
        /// </summary>
        private void SetSliderTickMarks(Slider slider)
        {
            // Tick spacing starts at 1 and grows tenfold while a tenth of the range is still above
            // 10. A range of 100 gives i = 10, which is not above 10, so ticks stay at 1. A range
            // of 300 gives i = 30, so ticks become 10. A range of 3000 gives 300 and then 30, so
            // ticks become 100. Because the sliders snap to ticks, this spacing is also the step
            // the user can select.
            double tickFrequency = 1.0;
            // The loop condition is strictly greater than 10, so a tenth of the range equal to 10
            // keeps the finer step. A zero or negative range never enters the loop and leaves the
            // step at 1.
            for (double i = (slider.Maximum - slider.Minimum) / 10.0; i > 10.0; i = i / 10)
            {
                tickFrequency *= 10.0;
            }
            slider.TickFrequency = tickFrequency;
        }

        /// <summary>
        /// This function processes a change of the reader selection
        /// </summary>
        /// <param name="sender">The instance this function was called on</param>
        /// <param name="e">Argument for this event</param>
        private void selectReaderCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //Get the component
            ComboBox combo = sender as ComboBox;

            //Which one is the user selecting
            DiscoveryData selectedReaderData = combo.SelectedItem as DiscoveryData;
            if (selectedReaderData != null)
            {
                // A null selection is ignored, for example after the list is cleared. Any other
                // selection opens that reader.
                SelectReader(selectedReaderData);
            }
        }

        /// <summary>
        /// This function processes a check change for the antenna 1 checkbox
        /// </summary>
        /// <param name="sender">The instance this function was called on</param>
        /// <param name="e">Argument for this event</param>
        private void readerAnt1Check_Checked(object sender, RoutedEventArgs e)
        {
            TagReader reader = readerManager.ReaderSelected;
            bool select = true;
            if (reader != null)
            {
                reader.SelectAntenna(1, select);
            }
        }

        /// <summary>
        /// This function processes a check change for the antenna 1 checkbox
        /// </summary>
        /// <param name="sender">The instance this function was called on</param>
        /// <param name="e">Argument for this event</param>
        private void readerAnt1Check_Unchecked(object sender, RoutedEventArgs e)
        {
            TagReader reader = readerManager.ReaderSelected;
            bool select = false;
            if (reader != null)
            {
                reader.SelectAntenna(1, select);
            }
        }

        /// <summary>
        /// This function processes a check change for the antenna 2 checkbox
        /// </summary>
        /// <param name="sender">The instance this function was called on</param>
        /// <param name="e">Argument for this event</param>
        private void readerAnt2Check_Checked(object sender, RoutedEventArgs e)
        {
            TagReader reader = readerManager.ReaderSelected;
            bool select = true;
            if (reader != null)
            {
                reader.SelectAntenna(2, select);
            }
        }

        /// <summary>
        /// This function processes a check change for the antenna 2 checkbox
        /// </summary>
        /// <param name="sender">The instance this function was called on</param>
        /// <param name="e">Argument for this event</param>
        private void readerAnt2Check_Unchecked(object sender, RoutedEventArgs e)
        {
            TagReader reader = readerManager.ReaderSelected;
            bool select = false;
            if (reader != null)
            {
                reader.SelectAntenna(2, select);
            }
        }

        /// <summary>
        /// This function processes a check change for the antenna 3 checkbox
        /// </summary>
        /// <param name="sender">The instance this function was called on</param>
        /// <param name="e">Argument for this event</param>
        private void readerAnt3Check_Checked(object sender, RoutedEventArgs e)
        {
            TagReader reader = readerManager.ReaderSelected;
            bool select = true;
            if (reader != null)
            {
                reader.SelectAntenna(3, select);
            }
        }

        /// <summary>
        /// This function processes a check change for the antenna 3 checkbox
        /// </summary>
        /// <param name="sender">The instance this function was called on</param>
        /// <param name="e">Argument for this event</param>
        private void readerAnt3Check_Unchecked(object sender, RoutedEventArgs e)
        {
            TagReader reader = readerManager.ReaderSelected;
            bool select = false;
            if (reader != null)
            {
                reader.SelectAntenna(3, select);
            }
        }

        /// <summary>
        /// This function processes a check change for the antenna 4 checkbox
        /// </summary>
        /// <param name="sender">The instance this function was called on</param>
        /// <param name="e">Argument for this event</param>
        private void readerAnt4Check_Checked(object sender, RoutedEventArgs e)
        {
            TagReader reader = readerManager.ReaderSelected;
            bool select = true;
            if (reader != null)
            {
                reader.SelectAntenna(4, select);
            }
        }

        /// <summary>
        /// This function processes a check change for the antenna 4 checkbox
        /// </summary>
        /// <param name="sender">The instance this function was called on</param>
        /// <param name="e">Argument for this event</param>
        private void readerAnt4Check_Unchecked(object sender, RoutedEventArgs e)
        {
            TagReader reader = readerManager.ReaderSelected;
            bool select = false;
            if (reader != null)
            {
                reader.SelectAntenna(4, select);
            }
        }

        /// <summary>
        /// This function processes a check change for the antenna 5 checkbox
        /// </summary>
        /// <param name="sender">The instance this function was called on</param>
        /// <param name="e">Argument for this event</param>
        private void readerAnt5Check_Checked(object sender, RoutedEventArgs e)
        {
            TagReader reader = readerManager.ReaderSelected;
            bool select = true;
            if (reader != null)
            {
                reader.SelectAntenna(5, select);
            }
        }

        /// <summary>
        /// This function processes a check change for the antenna 5 checkbox
        /// </summary>
        /// <param name="sender">The instance this function was called on</param>
        /// <param name="e">Argument for this event</param>
        private void readerAnt5Check_Unchecked(object sender, RoutedEventArgs e)
        {
            TagReader reader = readerManager.ReaderSelected;
            bool select = false;
            if (reader != null)
            {
                reader.SelectAntenna(5, select);
            }
        }

        /// <summary>
        /// This function processes a check change for the antenna 6 checkbox
        /// </summary>
        /// <param name="sender">The instance this function was called on</param>
        /// <param name="e">Argument for this event</param>
        private void readerAnt6Check_Checked(object sender, RoutedEventArgs e)
        {
            TagReader reader = readerManager.ReaderSelected;
            bool select = true;
            if (reader != null)
            {
                reader.SelectAntenna(6, select);
            }
        }

        /// <summary>
        /// This function processes a check change for the antenna 6 checkbox
        /// </summary>
        /// <param name="sender">The instance this function was called on</param>
        /// <param name="e">Argument for this event</param>
        private void readerAnt6Check_Unchecked(object sender, RoutedEventArgs e)
        {
            TagReader reader = readerManager.ReaderSelected;
            bool select = false;
            if (reader != null)
            {
                reader.SelectAntenna(6, select);
            }
        }

        /// <summary>
        /// This function processes a check change for the antenna 7 checkbox
        /// </summary>
        /// <param name="sender">The instance this function was called on</param>
        /// <param name="e">Argument for this event</param>
        private void readerAnt7Check_Checked(object sender, RoutedEventArgs e)
        {
            TagReader reader = readerManager.ReaderSelected;
            bool select = true;
            if (reader != null)
            {
                reader.SelectAntenna(7, select);
            }
        }

        /// <summary>
        /// This function processes a check change for the antenna 7 checkbox
        /// </summary>
        /// <param name="sender">The instance this function was called on</param>
        /// <param name="e">Argument for this event</param>
        private void readerAnt7Check_Unchecked(object sender, RoutedEventArgs e)
        {
            TagReader reader = readerManager.ReaderSelected;
            bool select = false;
            if (reader != null)
            {
                reader.SelectAntenna(7, select);
            }
        }

        /// <summary>
        /// This function processes a check change for the antenna 8 checkbox
        /// </summary>
        /// <param name="sender">The instance this function was called on</param>
        /// <param name="e">Argument for this event</param>
        private void readerAnt8Check_Checked(object sender, RoutedEventArgs e)
        {
            TagReader reader = readerManager.ReaderSelected;
            bool select = true;
            if (reader != null)
            {
                reader.SelectAntenna(8, select);
            }
        }

        /// <summary>
        /// This function processes a check change for the antenna 8 checkbox
        /// </summary>
        /// <param name="sender">The instance this function was called on</param>
        /// <param name="e">Argument for this event</param>
        private void readerAnt8Check_Unchecked(object sender, RoutedEventArgs e)
        {
            TagReader reader = readerManager.ReaderSelected;
            bool select = false;
            if (reader != null)
            {
                reader.SelectAntenna(8, select);
            }
        }

        /// <summary>
        /// This function processes a value change for the read power slider
        /// </summary>
        /// <param name="sender">The instance this function was called on</param>
        /// <param name="e">Argument for this event</param>
        private void readerReadPowerSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            //get the slider
            Slider slider = sender as Slider;

            //get the reader
            TagReader reader = readerManager.ReaderSelected;

            //Perform any updates necessary
            if (slider != null && reader != null)
            {
                //Set to the reader
                int power = (int)slider.Value;
                reader.SetRadioReadPower(power);
                readerReadPowerLabel.Content = reader.RadioReadPowerdBm() + " " + readRadioPowerdBmText;
            }
        }

        /// <summary>
        /// This function processes a value change for the read time slider
        /// </summary>
        /// <param name="sender">The instance this function was called on</param>
        /// <param name="e">Argument for this event</param>
        private void readerReadTimeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            //get the slider
            Slider slider = sender as Slider;

            //get the reader
            TagReader reader = readerManager.ReaderSelected;

            //Perform any updates necessary
            if (slider != null && reader != null)
            {
                //Set to the reader
                int time = (int)slider.Value;
                reader.SetRadioReadTime(time);
                readerReadTimeLabel.Content = reader.ReadTimems() + "ms";
            }
        }

        /// <summary>
        /// This function processes a value change for the read delay slider
        /// </summary>
        /// <param name="sender">The instance this function was called on</param>
        /// <param name="e">Argument for this event</param>
        private void readerReadDelaySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            //get the slider
            Slider slider = sender as Slider;

            //get the reader
            TagReader reader = readerManager.ReaderSelected;

            //Perform any updates necessary
            if (slider != null && reader != null)
            {
                //Set to the reader
                int time = (int)slider.Value;
                reader.SetRadioReadDelay(time);
                readerReadDelayLabel.Content = reader.ReadDelayminutes() + " min";
            }
        }

        /// <summary>
        /// This function processes a check change for the continuous reader check box
        /// </summary>
        /// <param name="sender">The instance this function was called on</param>
        /// <param name="e">Argument for this event</param>
        private void readerContinuousReadCheck_Checked(object sender, RoutedEventArgs e)
        {
            TagReader reader = readerManager.ReaderSelected;
            if (reader != null)
            {
                // Read time and delay are disabled only when a reader is selected. Without a
                // reader they are already disabled by UpdateReaderInfo.
                reader.SetReadMode(TagReaderReadMode.Continuous);
                readerReadTimeSlider.IsEnabled = false;
                readerReadTimeLabel.IsEnabled = false;
                readerReadDelaySlider.IsEnabled = false;
                readerReadDelayLabel.IsEnabled = false;
            }

            // UpdateReadDataSelections runs even when no reader is selected, so turning continuous
            // mode on always trims the data options down to one.
            UpdateReadDataSelections();
        }

        /// <summary>
        /// This function processes a check change for the continuous reader check box
        /// </summary>
        /// <param name="sender">The instance this function was called on</param>
        /// <param name="e">Argument for this event</param>
        private void readerContinuousReadCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            TagReader reader = readerManager.ReaderSelected;
            if (reader != null)
            {
                // Going back to timed mode re-reads the read time support from the reader. Read
                // time is enabled only if the reader supports it, while read delay is always
                // re-enabled.
                reader.SetReadMode(TagReaderReadMode.Timed);
                UpdateReadTime(reader);
                readerReadDelaySlider.IsEnabled = true;
                readerReadDelayLabel.IsEnabled = true;
            }
        }

        /// <summary>
        /// This function processes a check change for the reader model check box
        /// </summary>
        /// <param name="sender">The instance this function was called on</param>
        /// <param name="e">Argument for this event</param>
        private void readerModelCheck_Checked(object sender, RoutedEventArgs e)
        {
            // In continuous mode, ticking model clears the other data options.
            if (readerContinuousReadCheck.IsChecked == true)
            {
                readerTempCodeCheck.IsChecked = false;
                readerTempCalCheck.IsChecked = false;
                readerSensorCodeS2Check.IsChecked = false;
                readerRssiCodeS2Check.IsChecked = false;
                readerSensorCodeS3Check.IsChecked = false;
                readerRssiCodeS3Check.IsChecked = false;
                readerFarsensDataCheck.IsChecked = false;
            }
        }

        /// <summary>
        /// This function processes a check change for the reader temp code check box
        /// </summary>
        /// <param name="sender">The instance this function was called on</param>
        /// <param name="e">Argument for this event</param>
        private void readerTempCodeCheck_Checked(object sender, RoutedEventArgs e)
        {
            // Each data handler keeps a single data option while continuous mode is on. In timed
            // mode any combination is allowed.
            if (readerContinuousReadCheck.IsChecked == true)
            {
                readerModelCheck.IsChecked = false;
                readerTempCalCheck.IsChecked = false;
                readerSensorCodeS2Check.IsChecked = false;
                readerRssiCodeS2Check.IsChecked = false;
                readerSensorCodeS3Check.IsChecked = false;
                readerRssiCodeS3Check.IsChecked = false;
                readerFarsensDataCheck.IsChecked = false;
            }
        }

        /// <summary>
        /// This function processes a check change for the sensor code s2 check box
        /// </summary>
        /// <param name="sender">The instance this function was called on</param>
        /// <param name="e">Argument for this event</param>
        private void readerSensorCodeS2Check_Checked(object sender, RoutedEventArgs e)
        {
            if (readerContinuousReadCheck.IsChecked == true)
            {
                readerModelCheck.IsChecked = false;
                readerTempCodeCheck.IsChecked = false;
                readerRssiCodeS2Check.IsChecked = false;
                readerTempCalCheck.IsChecked = false;
                readerSensorCodeS3Check.IsChecked = false;
                readerRssiCodeS3Check.IsChecked = false;
                readerFarsensDataCheck.IsChecked = false;
            }
        }

        /// <summary>
        /// This function processes a check change for the rssi code s2 check box
        /// </summary>
        /// <param name="sender">The instance this function was called on</param>
        /// <param name="e">Argument for this event</param>
        private void readerRssiCodeS2Check_Checked(object sender, RoutedEventArgs e)
        {
            if (readerContinuousReadCheck.IsChecked == true)
            {
                readerModelCheck.IsChecked = false;
                readerTempCodeCheck.IsChecked = false;
                readerSensorCodeS2Check.IsChecked = false;
                readerTempCalCheck.IsChecked = false;
                readerSensorCodeS3Check.IsChecked = false;
                readerRssiCodeS3Check.IsChecked = false;
                readerFarsensDataCheck.IsChecked = false;
            }
        }

        /// <summary>
        /// This function processes a check change for the sensor code s3 check box
        /// </summary>
        /// <param name="sender">The instance this function was called on</param>
        /// <param name="e">Argument for this event</param>
        private void readerSensorCodeS3Check_Checked(object sender, RoutedEventArgs e)
        {
            if (readerContinuousReadCheck.IsChecked == true)
            {
                readerModelCheck.IsChecked = false;
                readerTempCodeCheck.IsChecked = false;
                readerRssiCodeS3Check.IsChecked = false;
                readerTempCalCheck.IsChecked = false;
                readerSensorCodeS2Check.IsChecked = false;
                readerRssiCodeS2Check.IsChecked = false;
                readerFarsensDataCheck.IsChecked = false;
            }
        }

        /// <summary>
        /// This function processes a check change for the rssi code s3 check box
        /// </summary>
        /// <param name="sender">The instance this function was called on</param>
        /// <param name="e">Argument for this event</param>
        private void readerRssiCodeS3Check_Checked(object sender, RoutedEventArgs e)
        {
            if (readerContinuousReadCheck.IsChecked == true)
            {
                readerModelCheck.IsChecked = false;
                readerTempCodeCheck.IsChecked = false;
                readerSensorCodeS3Check.IsChecked = false;
                readerTempCalCheck.IsChecked = false;
                readerSensorCodeS2Check.IsChecked = false;
                readerRssiCodeS2Check.IsChecked = false;
                readerFarsensDataCheck.IsChecked = false;
            }
        }

        /// <summary>
        /// This function processes a check change for the reader temp cal check box
        /// </summary>
        /// <param name="sender">The instance this function was called on</param>
        /// <param name="e">Argument for this event</param>
        private void readerTempCalCheck_Checked(object sender, RoutedEventArgs e)
        {
            if (readerContinuousReadCheck.IsChecked == true)
            {
                readerModelCheck.IsChecked = false;
                readerTempCodeCheck.IsChecked = false;
                readerSensorCodeS2Check.IsChecked = false;
                readerRssiCodeS2Check.IsChecked = false;
                readerSensorCodeS3Check.IsChecked = false;
                readerRssiCodeS3Check.IsChecked = false;
                readerFarsensDataCheck.IsChecked = false;
            }
        }

        /// <summary>
        /// This function processes a check change for the Farsens data check box
        /// </summary>
        /// <param name="sender">The instance this function was called on</param>
        /// <param name="e">Argument for this event</param>
        private void readerFarsensDataCheck_Checked(object sender, RoutedEventArgs e)
        {
            if (readerContinuousReadCheck.IsChecked == true)
            {
                readerModelCheck.IsChecked = false;
                readerTempCodeCheck.IsChecked = false;
                readerSensorCodeS2Check.IsChecked = false;
                readerRssiCodeS2Check.IsChecked = false;
                readerSensorCodeS3Check.IsChecked = false;
                readerRssiCodeS3Check.IsChecked = false;
                readerTempCalCheck.IsChecked = false;
            }
        }

        /// <summary>
        /// This function processes a region selection change
        /// </summary>
        /// <param name="sender">The instance this function was called on</param>
        /// <param name="e">Argument for this event</param>
        private void selectRegionCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //Get the component
            ComboBox combo = sender as ComboBox;

            //Which one is the user selecting
            string selectedRegion = combo.SelectedItem as string;

            //Get the reader
            TagReader reader = readerManager.ReaderSelected;

            //Make sure there is something to do
            if (reader != null && selectedRegion != null)
            {
                //save the referenace to automatically go to max power
                int savePower = reader.RadioReadPower();
                // Both values are captured before the region changes, because the new region can
                // report different power limits. Comparing the old read power with the old maximum
                // shows whether the user was at full power.
                int savePowerMax = reader.RadioPowerMax();

                //Send to the reader
                reader.SetCurrentRegion(selectedRegion);

                //Check for only one power step
                if (reader.RadioPowerMax() == reader.RadioPowerMin())
                {
                    // When the minimum equals the maximum there is nothing to choose, so the
                    // slider is disabled. Its limits and value are then left as they were.
                    readerReadPowerSlider.IsEnabled = false;
                }
                else
                {
                    //Update due to limits
                    readerReadPowerSlider.IsEnabled = true;
                    readerReadPowerSlider.Maximum = reader.RadioPowerMax();
                    readerReadPowerSlider.Minimum = reader.RadioPowerMin();
                    SetSliderTickMarks(readerReadPowerSlider);

                    // A reader that was at the old maximum is moved to the new region's maximum.
                    // For example, power 30 of max 30 becomes 27 if the new region allows 27 at
                    // most. Any other power is left for the reader and the slider limits to
                    // handle.
                    if (savePower == savePowerMax)
                    {
                        reader.SetRadioReadPower(reader.RadioPowerMax());
                    }

                    //Update the read power
                    readerReadPowerSlider.Value = reader.RadioReadPower();
                }

                //Update the power value
                if (readerReadPowerSlider.IsEnabled == true)
                {
                    // The label is refreshed only while the slider is enabled. With a single power
                    // step, the label keeps its earlier text.
                    readerReadPowerLabel.Content = reader.RadioReadPowerdBm() + " " + readRadioPowerdBmText;
                }
            }
        }

        /// <summary>
        /// This function processes a click on the rescan button
        /// </summary>
        /// <param name="sender">The instance this function was called on</param>
        /// <param name="e">Argument for this event</param>
        private void RescanButton_Click(object sender, RoutedEventArgs e)
        {
            // A rescan always shows the discovery window, except when exactly one reader is found.
            UpdateReaders(true);
        }

        /// <summary>
        /// This function executes the reader antenna tune task asynchronously
        /// </summary>
        /// <returns>true if antenna tune worked, false if it did not</returns>
        private Task<bool> AntennaTuneAsync(TagReader reader)
        {
            return Task.Run(() =>
            {
                // Tuning runs on a worker thread, so the UI stays responsive while it runs.
                bool result = reader.TuneAntenna();
                return result;
            }); /* Task */
        }

        /// <summary>
        /// This function processes a click on the antenna tuning
        /// </summary>
        /// <param name="sender">The instance this function was called on</param>
        /// <param name="e">Argument for this event</param>
        private async void AntennaTuneButton_Click(object sender, RoutedEventArgs e)
        {
            //see if we have a reader
            TagReader reader = readerManager.ReaderSelected;
            if (reader != null)
            {
                // Support is checked again here, because the button could still be pressed after
                // the reader changed.
                if (reader.IsAntennaTuningSupported)
                {
                    BeginStatus("Antenna Tuning", "Running antenna tuning. Please wait as this may take a while...");

                    //Do the work on a background thread
                    bool success = await AntennaTuneAsync(reader);
                    EndStatus();

                    if (!success)
                    {
                        MessageBox.Show("Antenna tuning failed.", "Antenna Tuning Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
        }
    }
}
