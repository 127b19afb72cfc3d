/*
 * Writes tag readings to a CSV file chosen by the user while data collection runs. CanStartData
 * closes any earlier writer, asks whether to append to or overwrite an existing file, and opens
 * the writer. UpdateData then writes one row for each updated reading, and StopData flushes and
 * releases the writer. The logFile field is the state these calls share: UpdateData writes nothing
 * unless CanStartData has left it set. StartData and StopData lock and unlock the path controls
 * around a run.
 */
using System.IO;
using System.IO.Ports;
using System.Management;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BriraVo;
using BriraVo.UI;
using BriraVo.Utils;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Wpf;
using Microsoft.Win32;
using System.Messaging;
using System.Net.Http;

namespace SharedControls
{
    public partial class LoggingControl : BaseUIDataControl
    {
        /// <summary>
        /// The writer for the current run. It is null when logging is unchecked, when opening
        /// failed, or after StopData, and UpdateData checks it to decide whether to log.
        /// </summary>
        private StreamWriter logFile = null;
        private MessageQueue messageQueue = null;

        public LoggingControl()
        {
            InitializeComponent();

            // The path controls start enabled so a file can be chosen before a run; StartData
            // disables them and StopData re-enables them.
            readerLogCheck.IsEnabled = true;
            readerLogPathTextBox.IsEnabled = true;
            readerLogBrowseButton.IsEnabled = true;
        }

        /// <summary>
        /// Does nothing, so an open writer is kept; only StopData or the next CanStartData closes
        /// it.
        /// </summary>
        public override void Reset(TagReader newReader = null)
        {
        }

        public override void StartData()
        {
            // Locking the path controls keeps the file in use from being changed in the middle of
            // a run.
            readerLogCheck.IsEnabled = false;
            readerLogPathTextBox.IsEnabled = false;
            readerLogBrowseButton.IsEnabled = false;
        }

        // Try to verify things are good before we start data.  If something fails, return false.
        public override bool CanStartData()
        {
            // Close any open log file just in case.
            if (logFile != null) {
                // A writer left over from an earlier run is closed first so it does not keep the
                // same file open when it is reopened below; close errors are ignored and the field
                // is cleared either way.
                try {
                    logFile.Close();
                    logFile.Dispose();
                }
                catch {}
                logFile = null;
            }

            // Open the log file
            if (readerLogCheck.IsChecked == true) {
                // Get the file name
                string logFileName = readerLogPathTextBox.Text;

                // Only a blank or whitespace name is rejected here; any other bad path shows up as
                // an exception from the StreamWriter constructor below.
                if (string.IsNullOrWhiteSpace(logFileName)) {
                    // Show an error
                    MessageBox.Show("You need to enter a valid log file name.", "Invalid File Name", MessageBoxButton.OK, MessageBoxImage.Error);

                    return false;
                }
                else {
                    // See if the file already exists and ask to overwrite or append.
                    bool append = true;
                    // Records whether a header row may already exist. Appending to an existing
                    // file skips the header, while a new or overwritten file gets one.
                    bool fileAlreadyExists = false;
                    if (File.Exists(logFileName)) {
                        // File already exists.  Ask if we should append or overwrite.
                        fileAlreadyExists = true;

                        // Get info from the user.
                        OverwriteAppendWindow overwriteAppendWindow = new OverwriteAppendWindow();
                        // Setting the owner keeps the modal dialog above the main window, and
                        // ShowDialog blocks until the user answers.
                        overwriteAppendWindow.Owner = System.Windows.Application.Current.MainWindow;
                        overwriteAppendWindow.ShowDialog();

                        // Save the answer
                        if (overwriteAppendWindow.Result == OverwriteAppendWindow.ResultValue.Append) {
                            // Append
                            append = true;
                        }
                        else if (overwriteAppendWindow.Result == OverwriteAppendWindow.ResultValue.Overwrite) {
                            append = false;
                        }
                        else {
                            // If we ended up with something besides Overwrite or Append, cancel
                            return false;
                        }
                    }

                    // Create the file
                    try {
                        // The append flag only matters when the file existed. For example, an
                        // existing file with Append opens in append mode with no header, while
                        // Overwrite truncates the file and writes the header.
                        if (fileAlreadyExists && append != false) {
                            logFile = new StreamWriter(logFileName, true);
                        }
                        else {
                            logFile = new StreamWriter(logFileName, false);
                            // The header names 15 columns. Every row built in UpdateData fills the
                            // same 15 positions and leaves blank the fields its reading type
                            // lacks.
                            logFile.WriteLine("EPC, Model, antenna, frequency, RSSI code, sensor code, temperature, temp code, timestamp, cal code1, cal temp1, cal code2, cal temp2, farsens resistance, soil humidity %");
                        }
                    }
                    catch {
                        // Show an error
                        MessageBox.Show("Failed creating/opening the log file.", "Log File Error", MessageBoxButton.OK, MessageBoxImage.Error);

                        // Returning false tells the caller not to start, and logFile stays null so
                        // no rows are written.
                        return false;
                    }
                }
            }

            // Also reached when logging is unchecked; the run starts with logFile null and nothing
            // is logged.
            return true;
        }

        public override void StopData()
        {
            readerLogCheck.IsEnabled = true;
            readerLogPathTextBox.IsEnabled = true;
            readerLogBrowseButton.IsEnabled = true;

            // Close the file if we have.
            if (logFile != null) {
                try {
                    // Flush writes any buffered rows to disk before the writer is closed.
                    logFile.Flush();     // Make sure we flush before closing.
                    logFile.Close();
                    logFile.Dispose();
                    logFile = null;
                }
                catch {
                    // The file is still closed, and the reference is cleared even on failure so
                    // the next start opens a fresh writer.
                    try {
                        logFile.Dispose();
                    }
                    catch {
                    }
                    logFile = null;
                }
            }
        }

        /// <summary>
        /// Returns false only when a write or send threw, and true when nothing was attempted
        /// because logging is off.
        /// </summary>
        public override bool UpdateData(List<BraviRenTag> tagList)
        {
            // If logging to the file
            if (logFile != null) {
                // Any write or queue failure ends the rest of this batch, and the method then
                // returns false.
                try {
                    // Output the new data to the file and message queue.
                    foreach (BraviRenTag tag in tagList) {
                        // Each tag can add up to three rows per call: sensor code, temperature and
                        // Farsens. Each is tested on its own in that order.
                        if (tag.IsUpdatedSensorCode(false)) {
                            TagData sensorData = tag.LatestSensorData();
                            if (sensorData != null) {
                                string logStr = tag.Epc + ", " + tag.ModelWithName + ", " + sensorData.AntennaStr + ", " + sensorData.FrequencyStr + ", " + sensorData.RssiCodeStr + ", " + sensorData.SensorCodeStr + ", , , , , , , , , ";
                                logFile.WriteLine(logStr);
                                // Flushing after every row keeps the file current even if the
                                // program ends without StopData, at the cost of one disk write per
                                // row.
                                logFile.Flush();

                                if (messageQueue != null) {
                                    messageQueue.Send(logStr);
                                }
                            }
                        }
                        if (tag.IsUpdatedTemp(false)) {
                            TagData tempData = tag.LatestTempData();
                            if (tempData != null) {
                                // Fills the temperature column, the temp code, the timestamp and
                                // the tag's two calibration pairs; the RSSI, sensor code and last
                                // two columns stay empty.
                                string logStr = tag.Epc + ", " + tag.ModelWithName + ", " + tempData.AntennaStr + ", " + tempData.FrequencyStr + ", , , " + tag.TempDegCStrFromTempCode(tempData.tempCode) + ", " + tempData.TempCodeStr + ", " + tempData.TimeStampUtc + ", " + tag.TempCalCode1Str + ", " + tag.TempCalTemp1Str + ", " + tag.TempCalCode2Str + ", " + tag.TempCalTemp2Str + ", , ";
                                logFile.WriteLine(logStr);
                                logFile.Flush();

                                if (messageQueue != null) {
                                    messageQueue.Send(logStr);
                                }
                            }
                        }
                        if (tag.IsUpdatedFarsensData(false)) {
                            TagData farsensData = tag.LatestFarsensData();
                            if (farsensData != null) {
                                // Resistance and soil moisture both come from the same raw
                                // FarsensResistanceData, and the temperature is computed from that
                                // resistance.
                                double resistance = tag.FarsensResistanceFromData(farsensData.FarsensResistanceData);
                                string resistanceStr = tag.FarsensResistanceStrFromResistance(resistance);
                                double farsensTemp = tag.FarsensTemperatureFromResistance(resistance);
                                string farsensTempStr = tag.FarsensTempDegCStrFromFarsensTemp(farsensTemp);
                                double moistLevel = tag.FarsensSoilMoistureFromData(farsensData.FarsensResistanceData);
                                string moistLevelStr = tag.FarsensSoilMoistureStrFromMoistureLevel(moistLevel);

                                // The Farsens temperature goes in the shared temperature column,
                                // and resistance and moisture fill the last two columns.
                                string logStr = tag.Epc + ", " + tag.ModelWithName + ", " + farsensData.AntennaStr + ", " + farsensData.FrequencyStr + ", " + farsensData.RssiCodeStr + ", " + farsensData.SensorCodeStr + ", " + farsensTempStr + ", , " + farsensData.TimeStampUtc + ", , , , , " + resistanceStr + ", " + moistLevelStr;

                                logFile.WriteLine(logStr);
                                logFile.Flush();

                                if (messageQueue != null) {
                                    messageQueue.Send(logStr);
                                }
                            }
                        }

                    }
                }
                catch {
                    // Rows written before the failure stay in the file, and the writer stays open,
                    // so the next call tries again with a new batch.
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Only fills in the path box; the file is not created or opened until CanStartData runs.
        /// Cancelling the dialog leaves the current path unchanged.
        /// </summary>
        private void readerLogBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.SaveFileDialog();

            dlg.FileName = "TagReaderLog"; // Default file name
            dlg.DefaultExt = ".csv"; // Default file extension
            dlg.Filter = "CSV documents (.csv)|*.csv"; // Filter files by extension
            // The dialog does not ask about overwriting because CanStartData asks whether to
            // append or overwrite when the run starts.
            dlg.OverwritePrompt = false;  // We'll ask later

            // Show dialog
            bool? result = dlg.ShowDialog();

            // Process dialog box results
            if (result == true) {
                // Save the name in the text
                readerLogPathTextBox.Text = dlg.FileName;
            }

        }

    }
}
