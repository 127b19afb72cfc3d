using BriraVo.Visualizations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using LiveCharts;
using BriraVo;
using BriraVo.UI;

namespace SharedControls
{
    public partial class GraphPlotTab : BaseUIDataControl
    {
        public GraphPlotTab()
        {
            InitializeComponent();
            // RSSI is the default choice; it is checked here, once listBoxPlotTags exists for its
            // Checked handler.
            radioPlotRssiCode.IsChecked = true;
            // Options and tag selection stay disabled until StartData enables them for a reading
            // run.
            listBoxPlotTags.IsEnabled = false;
            radioPlotRssiCode.IsEnabled = false;
            radioPlotSensorCode.IsEnabled = false;
            radioPlotTempCode.IsEnabled = false;
            radioPlotTempDegC.IsEnabled = false;
        }

        //
        // BaseUIDataControl Implementation
        //
        public override void Reset(TagReader newReader = null)
        {
            // Dispatcher.Invoke runs the body on the UI thread and blocks the caller until it
            // finishes. This allows Reset to be called from a reading thread.
            Dispatcher.Invoke(() => 
            { 
                // Disable radio buttons to make it clear the user cannot change options at this point
                radioPlotRssiCode.IsEnabled = false;
                radioPlotSensorCode.IsEnabled = false;
                radioPlotTempCode.IsEnabled = false;
                radioPlotTempDegC.IsEnabled = false;

                // Disable tag selection and clear selectable tags.
                listBoxPlotTags.IsEnabled = false;
                // Clearing the items also drops their selection. SelectionChanged then removes
                // those series from the chart.
                listBoxPlotTags.Items.Clear(); 

                // Clear out any old data
                realtimeTagDataChart.ResetData();  
            });
        }

        public override void StartData()
        {
            // In case this hasn't been reset yet...
            Reset();

            Dispatcher.Invoke(() =>
            {
                // Enable radio buttons so user can select what to view
                radioPlotRssiCode.IsEnabled = true;
                radioPlotSensorCode.IsEnabled = true;
                radioPlotTempCode.IsEnabled = true;
                radioPlotTempDegC.IsEnabled = true;

                // Enable tag listbox so user can select what tags to view
                listBoxPlotTags.IsEnabled = true;

                // Prepare chart for plotting
                realtimeTagDataChart.ResetDateTimeAdjust();
                // RSSI is checked by default, so the first run plots RSSI unless another option
                // was chosen.
                if (radioPlotRssiCode.IsChecked == true)
                {
                    realtimeTagDataChart.ChangeData(RealtimeTagDataChart.DataType.RssiCode);
                }
                else if (radioPlotSensorCode.IsChecked == true)
                {
                    realtimeTagDataChart.ChangeData(RealtimeTagDataChart.DataType.SensorCode);
                }
                else if (radioPlotTempCode.IsChecked == true)
                {
                    realtimeTagDataChart.ChangeData(RealtimeTagDataChart.DataType.TempCode);
                }
                else if (radioPlotTempDegC.IsChecked == true)
                {
                    realtimeTagDataChart.ChangeData(RealtimeTagDataChart.DataType.TempDegC);
                }
                else if (radioPlotFarsensSoilMoisture.IsChecked == true)
                {
                    realtimeTagDataChart.ChangeData(RealtimeTagDataChart.DataType.FarsensSoilMoisture);
                }
                realtimeTagDataChart.ChartLegendLocation = LegendLocation.Left;

                // Start plotting data
                realtimeTagDataChart.StartData();
            });
        }

        public override void StopData()
        {
            Dispatcher.Invoke(() => 
            { 
                realtimeTagDataChart.StopData(); 

                // Disable tag listbox so no additions to graph.  We can possibly leave this enabled, but don't want
                // users to think they're actively feeding the chart when we only plot while readings are occuring
                listBoxPlotTags.IsEnabled = false;

                // Disable radio buttons from changing since there's no data to show, and it may not be clear to users.
                radioPlotRssiCode.IsEnabled = false;
                radioPlotSensorCode.IsEnabled = false;
                radioPlotTempCode.IsEnabled = false;
                radioPlotTempDegC.IsEnabled = false;
            });  
        }

        public override bool UpdateData(List<BraviRenTag> tagList)
        {
            // The whole pass runs on the UI thread, because it touches the list box, radio buttons
            // and chart.
            Dispatcher.Invoke(() =>
            {
                bool isUpdated;
                double tempDegC;
                double soilMoisture;
                IList selectedTags;
                int tempCode;
                int rssiCode;
                int sensorCode;

                // Chart is updated when times change, which is when readings are taken, so data update is independent of log file writing
                foreach (BraviRenTag tag in tagList)
                {
                    // IsUpdated is called for every tag on every pass, whether or not the tag is
                    // selected or already listed.
                    isUpdated = tag.IsUpdated(false);

                    // Add tags to selection list whether they are in tag selection or not
                    if (listBoxPlotTags.Items.IndexOf(tag.Epc) < 0)
                    {
                        listBoxPlotTags.Items.Add(tag.Epc);
                    }
                    else
                    {

                        // Only check for new readings from tags the user has selected to add to the chart
                        selectedTags = listBoxPlotTags.SelectedItems;
                        // Readings from tags that are not selected are ignored, not buffered.
                        // Selecting a tag later shows only readings from that point on.
                        if (selectedTags != null && selectedTags.Contains(tag.Epc))
                        {
                            if (isUpdated)
                            {
                                if (radioPlotRssiCode.IsChecked == true)
                                {
                                    rssiCode = tag.RssiCodeInt;
                                    // A value of -1 marks a missing reading and is not plotted.
                                    if (rssiCode != -1)
                                    {
                                        realtimeTagDataChart.UpdateData(tag.Epc, tag.TimeStamp, rssiCode);
                                    }
                                }
                                else if (radioPlotSensorCode.IsChecked == true)
                                {
                                    sensorCode = tag.SensorCodeInt;
                                    if (sensorCode != -1)
                                    {
                                        realtimeTagDataChart.UpdateData(tag.Epc, tag.TimeStamp, sensorCode);
                                    }
                                }
                                else if (radioPlotTempCode.IsChecked == true)
                                {
                                    tempCode = tag.TempCodeInt;
                                    if (tempCode != -1)
                                    {
                                        realtimeTagDataChart.UpdateData(tag.Epc, tag.TimeStamp, tempCode);
                                    }
                                }
                                else if (radioPlotTempDegC.IsChecked == true)
                                {
                                    tempDegC = tag.TempDegCDouble;
                                    // Temperatures equal to InvalidTempDegC are skipped, like the
                                    // -1 codes above.
                                    if (tempDegC != BraviRenTag.InvalidTempDegC)
                                    {
                                        realtimeTagDataChart.UpdateData(tag.Epc, tag.TimeStamp, tempDegC);
                                    }
                                }
                                else if (radioPlotFarsensSoilMoisture.IsChecked == true)
                                {
                                    soilMoisture = tag.FarsensSoilMoisture;
                                    // No invalid-value check is applied here. Every soil moisture
                                    // value of an updated, selected tag is plotted.
                                    realtimeTagDataChart.UpdateData(tag.Epc, tag.TimeStamp, soilMoisture);
                                }
                            }
                        }
                    }
                }
            });
            // Always returns true, whatever was plotted.
            return true;
        }

        private void listBoxPlotTags_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each newly selected EPC gets a chart series, and each deselected EPC loses its
            // series. The casts assume the list holds only EPC strings, as UpdateData adds them.
            IList addedItems = e.AddedItems;
            if (addedItems != null && addedItems.Count > 0)
            {
                foreach (String tagEpc in addedItems)
                {
                    realtimeTagDataChart.AddData(tagEpc);
                }
            }
            IList removedItems = e.RemovedItems;
            if (removedItems != null && removedItems.Count > 0)
            {
                foreach (String tagEpc in removedItems)
                {
                    realtimeTagDataChart.RemoveData(tagEpc);
                }
            }
        }

        private void radioPlotRssiCode_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Deselecting first removes the series of the old data type through SelectionChanged.
            // Then the chart switches type, and the user selects tags again for the new quantity.
            listBoxPlotTags.UnselectAll();
            realtimeTagDataChart.ChangeData(RealtimeTagDataChart.DataType.RssiCode);
        }

        private void radioPlotSensorCode_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            listBoxPlotTags.UnselectAll();
            realtimeTagDataChart.ChangeData(RealtimeTagDataChart.DataType.SensorCode);
        }

        private void radioPlotTempCode_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            listBoxPlotTags.UnselectAll();
            realtimeTagDataChart.ChangeData(RealtimeTagDataChart.DataType.TempCode);
        }

        private void radioPlotTempDegC_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            listBoxPlotTags.UnselectAll();
            realtimeTagDataChart.ChangeData(RealtimeTagDataChart.DataType.TempDegC);
        }

        private void radioPlotFarsensSoilMoisture_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            listBoxPlotTags.UnselectAll();
            realtimeTagDataChart.ChangeData(RealtimeTagDataChart.DataType.FarsensSoilMoisture);
        }
    }
}
