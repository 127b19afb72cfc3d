using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Net.NetworkInformation;

using Microsoft.Win32;

using BriraVo;
using SharedControls;

namespace TagReaderApp
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window
  {
    /// <summary> the literal string displayed when the reader is not yet connected </summary>
    private const string unknownText = "<unknown>";

    /// <summary> a flag to run connect code only the first Activation of this window </summary>
    bool firstTimeActive = true;

    /// <summary> Remember if we're currently reading the tags </summary>
    bool isReading = false;

    /// <summary>
    /// The reader notification is hooked up right after InitializeComponent because readersTab
    /// exists only from that point.
    /// </summary>
    public MainWindow()
    {
      InitializeComponent();
      readersTab.UpdatedReaderNotification = UpdatedReader;
    }

    /// <summary>
    /// Every data control is reset to the new reader before the name label changes; a null reader
    /// shows defaultName, or the unknown text when that is null too.
    /// </summary>
    private void UpdatedReader(TagReader reader, string defaultName = null)
    {
      tagsTab.Reset(reader);
      graphTab.Reset(reader);
      loggingCtrl.Reset(reader);
      gpioTab.Reset(reader);

      // The label is written through its Dispatcher because this notification may arrive off the
      // UI thread.
      readerNameLabel.Dispatcher.Invoke(() =>
      {
        if (reader == null)
        {
          if (defaultName == null)
          {
            readerNameLabel.Content = unknownText;
          }
          else
          {
            readerNameLabel.Content = defaultName;
          }
        }
        else
        {
          readerNameLabel.Content = reader.GetReaderName();
        }
      });
    }

    /// <summary>
    /// Catch the data and send it to each of the data controls, tags, graph and log.
    /// Within the data this function is running on a different thread than the UI uses,
    /// so we have to move the data on to the UI thread to do any updates, see the code below.
    /// </summary>
    /// <param name="reader">the data source</param>
    /// <param name="tagList">a list of tags</param>
    internal void HandleReadResults(TagReader reader, List<BraviRenTag> tagList)
    {
      // Each control does its own Dispatcher hop; this method runs on the reader's thread and
      // touches no UI directly.
      tagsTab.UpdateData(tagList);
      graphTab.UpdateData(tagList);
      loggingCtrl.UpdateData(tagList);
      gpioTab.UpdateData(tagList);

      // since the tags are updated now, reset the updated status
      foreach (BraviRenTag tag in tagList)
      {
        // Updated flags are cleared only after all four controls have seen the list, so each of
        // them sees the same set of changed tags.
        tag.ClearUpdated();
      }
    }

    /// <summary>
    /// Update the button text to reflect current reading state
    /// uses local variable isReading
    /// </summary>
    private void UpdateUIComponents()
    {
      if (isReading == false)
      {
        readerReadButton.Content = "Read";
      }
      else
      {
        readerReadButton.Content = "Stop";
      }
    }

    /// <summary>
    /// Toggle the reading state from starting to stopping
    /// </summary>
    private async void ToggleReadState()
    {
      // are we stopping a read?
      if (isReading == true)
      {
        // reset the read state...
        isReading = false;

        // ask all our data sinks to stop...
        readersTab.StopData();
        // Stopping does not check results; every sink is told to stop even if one of them does
        // nothing.
        tagsTab.StopData();
        graphTab.StopData();
        loggingCtrl.StopData();
        gpioTab.StopData();

        // update any UI items...
        UpdateUIComponents();
      }
      // else we're starting a read
      else if ((readersTab.CanStartData() == true) && (tagsTab.CanStartData() == true) && (graphTab.CanStartData() == true) && (loggingCtrl.CanStartData() == true) && (gpioTab.CanStartData() == true))
      {
        // start reading the tags...
        bool result = await readersTab.StartReadingAsync(HandleReadResults);

        // if we're set
        if (result == true)
        {
          // stuff we'll need when we're set...
          isReading = true;
          // Sinks start only after the reader reports success, so a failed start leaves isReading
          // false and the button reading Read.
          readersTab.StartData();
          tagsTab.StartData();
          graphTab.StartData();
          loggingCtrl.StartData();
          gpioTab.StartData();

          // update any UI items...
          UpdateUIComponents();

          // switch to the tag tab to show it's working...
          selectionsTabControl.SelectedItem = tagsTabItem;
        }
        // else we failed to start the read, so...
        else
        {
          // put up a message letting the user know...
          MessageBox.Show("Starting read of the tags failed.", "Read Failed", MessageBoxButton.OK, MessageBoxImage.Error);
        }
      }
    }

    /// <summary>
    /// callback for the Read/Stop button to start/stop reading
    /// </summary>
    /// <param name="sender">the sender object (readButton)</param>
    /// <param name="e">the event arguments for the read button</param>
    private void ReadButton_Click(object sender, RoutedEventArgs e)
    {
      // ToggleReadState is async void; an exception from the awaited start is not caught here.
      ToggleReadState();
    }

    /// <summary>
    /// capture the activation message and update the readers/writer combo boxes.
    /// If this is the first activation that we're picking up, then we need to do
    /// some connect things like scanning the local subnet for readers.
    /// </summary>
    /// <param name="sender">the sender of the event, which we don't use</param>
    /// <param name="e">the event for this activation, which we don't use</param>
    private void MainWindow_Activated(object sender, EventArgs e)
    {
      /// handle the first activation with initial placeholders and such ...
      if (firstTimeActive == true)
      {
        // only do the reader search the first time
        firstTimeActive = false;
        
        // update the readers...
        readersTab.UpdateReaders(true, null, false);
      }
    }

    /// <summary>
    /// Make sure the connections are closed when we close the application
    /// </summary>
    /// <param name="sender">the sender of this message, ignored</param>
    /// <param name="e">the event arguments to this message, ignored</param>
    private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // close the readers and writer...
      readersTab.CloseReaders();
    }
  }
}
