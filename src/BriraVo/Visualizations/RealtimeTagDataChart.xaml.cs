/*
 * Draws a live line chart with one LiveCharts line series per EPC string, plotting timestamped
 * values against time held as DateTime ticks. A 50 ms dispatcher timer started by StartData slides
 * the x-axis window forward. UpdateData adds points only while updating is active and grows the
 * y-axis range when a value falls outside it. ChangeData loads fixed y-axis presets for each data
 * type. The control is its own DataContext, so the XAML binds to the axis properties, and their
 * setters raise PropertyChanged to refresh the chart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;

using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Defaults;
using LiveCharts.Wpf;


namespace BriraVo.Visualizations
{
    /// <summary>
    /// Interaction logic for RealtimeTagDataChart.xaml
    /// </summary>
    public partial class RealtimeTagDataChart : UserControl, INotifyPropertyChanged
    {
        public Brush StrokeBrush { get; set; } = null;
        /// <summary>
        /// Caps the points kept per series; UpdateData trims before adding, so a series holds at
        /// most 301 points.
        /// </summary>
        private static int maxUpdateValues = 300;
        public int PointThickness { get; set; } = 3;
        public int StrokeThickness { get; set; } = 1;
        private LegendLocation legendLocation = new LegendLocation();
        public LegendLocation ChartLegendLocation { get { return legendLocation; }  set { legendLocation = value; } }
        private int defaultStepTimeSeconds = 10;
        private int defaultLeadTimeSeconds = 10;
        private int defaultTrailTimeSeconds = 150;

        private bool isUpdating = false;

        // used to synchronize adjust date/time stamp offset of any other 
        // Thing Magic readers since Thing Magic read API is in year 2000
        private Int64 dateTimeAdjustment = 0;
        /// <summary>
        /// False until the first point arrives after construction or ResetDateTimeAdjust;
        /// UpdateData then captures the offset once.
        /// </summary>
        private bool isDateTimeAdjusted = false;
        /// <summary>
        /// When false, the x-axis window follows system UTC time and ignores the captured offset.
        /// </summary>
        public bool UseDateTimeAdjust = true;
        public void ResetDateTimeAdjust()
        {
            isDateTimeAdjusted = false;
        }
        /// <summary>
        /// Stores the tick difference between system UTC time and the tag's timestamp. If tag times
        /// run one hour behind system time, the offset is +1 hour, and SetAxisLimits moves the
        /// window back by that amount so new points land near its right edge.
        /// </summary>
        private void SetDateTimeAdjust(DateTime systemTime, DateTime readerTagTime)
        {
            dateTimeAdjustment = systemTime.Ticks - readerTagTime.Ticks;
            isDateTimeAdjusted = true;
        }

        System.Windows.Threading.DispatcherTimer updateChartTimer;
        ///////////////////////////////

        private double tempCodeAxisMin = 2200.0;
        private double tempCodeAxisMax = 2400.0;
        private double tempCodeAxisStep = 10.0;
        private double tempCodeAxisUnit = 10.0;

        private double tempDegCAxisMin = 21.0;
        private double tempDegCAxisMax = 31.0;
        private double tempDegCAxisStep = 1.0;
        private double tempDegCAxisUnit = 1.0;

        private double sensorCodeAxisMin = 20.0;
        private double sensorCodeAxisMax = 31.0;
        private double sensorCodeAxisStep = 1.0;
        private double sensorCodeAxisUnit = 1.0;

        private double rssiCodeAxisMin = 1.0;
        private double rssiCodeAxisMax = 31.0;
        private double rssiCodeAxisStep = 5.0;
        private double rssiCodeAxisUnit = 5.0;

        private double farsensSoilMoistureAxisMin = 0.0;
        private double farsensSoilMoistureAxisMax = 30.0;
        private double farsensSoilMoistureAxisStep = 1.0;
        private double farsensSoilMoistureAxisUnit = 1.0;

        private double axisStepY;
        private double axisUnitY;
        private double axisMin = 0;
        private double axisMax = 0;
        private double axisMinY = 0;
        private double axisMaxY = 0;

        /// <summary>
        /// Event to handle INotifyPropertyChanged Interface
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;


        public RealtimeTagDataChart()
        {
            InitializeComponent();

            SeriesCollection = new SeriesCollection();
            // The x value is the timestamp in ticks and the y value is the measurement, so the
            // axis limits and the formatter below also work in ticks.
            var dayConfig = Mappers.Xy<DateTimeMeasure>()
                .X(model => model.TimeStamp.Ticks)   //use the date time as X
                .Y(model => model.Value);

            // Registers this mapping with LiveCharts for the DateTimeMeasure type, so series
            // holding that type are plotted with it.
            Charting.For<DateTimeMeasure>(dayConfig);

            // Turns an x-axis tick count back into a minutes:seconds label.
            DateTimeFormatter = value => (new DateTime((long)value).ToString("mm:ss"));

            // Grid step and unit are both 10 seconds, expressed in ticks (100,000,000).
            AxisStep = System.TimeSpan.FromSeconds(defaultStepTimeSeconds).Ticks;
            AxisUnit = System.TimeSpan.FromSeconds(defaultStepTimeSeconds).Ticks;
            SetAxisLimits(DateTime.UtcNow);

            AxisStepY = 1;
            AxisUnitY = 1;
            // Initial y range of 36 to 40, used until ChangeData or incoming data changes it.
            SetAxisLimitsY(36, 40);

            // Binding to itself lets the XAML read SeriesCollection, the formatter and the axis
            // properties.
            this.DataContext = this;

        }

        /// <summary>
        /// Timer callback that moves the x-axis window to the current time every tick.
        /// </summary>
        public void UpdateChartAxisHandler(Object sender, EventArgs e)
        {
            DateTime now = DateTime.UtcNow;
            SetAxisLimits(now);
        }

        public enum DataType
        {
            TempCode,
            TempDegC,
            RssiCode,
            SensorCode,
            FarsensSoilMoisture
        }

        /// <summary>
        /// While updating, existing series are cleared first, so lines for one data type are not
        /// drawn against another type's scale.
        /// </summary>
        public void ChangeData(DataType dataType)
        {
            if (isUpdating)
            {
                ResetData();
            }

            switch(dataType)
            {
                case DataType.FarsensSoilMoisture:
                    AxisStepY = farsensSoilMoistureAxisStep;
                    AxisUnitY = farsensSoilMoistureAxisUnit;
                    SetAxisLimitsY(farsensSoilMoistureAxisMin, farsensSoilMoistureAxisMax);
                    break;
                case DataType.TempCode:
                    AxisStepY = tempCodeAxisStep;
                    AxisUnitY = tempCodeAxisUnit;
                    SetAxisLimitsY(tempCodeAxisMin, tempCodeAxisMax);
                    break;
                case DataType.TempDegC:
                    AxisStepY = tempDegCAxisStep;
                    AxisUnitY = tempDegCAxisUnit;
                    SetAxisLimitsY(tempDegCAxisMin, tempDegCAxisMax);
                    break;
                case DataType.RssiCode:
                    AxisStepY = rssiCodeAxisStep;
                    AxisUnitY = rssiCodeAxisUnit;
                    SetAxisLimitsY(rssiCodeAxisMin, rssiCodeAxisMax);
                    break;
                case DataType.SensorCode:
                    AxisStepY = sensorCodeAxisStep;
                    AxisUnitY = sensorCodeAxisUnit;
                    SetAxisLimitsY(sensorCodeAxisMin, sensorCodeAxisMax);
                    break;
            }
        }

        /// <summary>
        /// Removes every series; series are created again on the next AddData or UpdateData.
        /// </summary>
        public void ResetData()
        {
            SeriesCollection.Clear();
        }

        /// <summary>
        /// Applies the legend location on every call, even when updating is already active.
        /// </summary>
        public void StartData()
        {
            cartesianChart.LegendLocation = ChartLegendLocation;
            if (isUpdating == false)
            {
                // set chart to update every 50 millisecond
                isUpdating = true;
                SeriesCollection.Clear();

                // This DispatcherTimer constructor starts the timer at once, so only later
                // restarts need Start. Send priority runs the axis update ahead of other queued
                // dispatcher work.
                if (this.updateChartTimer == null)
                {
                    updateChartTimer = new System.Windows.Threading.DispatcherTimer(TimeSpan.FromMilliseconds(50), System.Windows.Threading.DispatcherPriority.Send, this.UpdateChartAxisHandler, this.Dispatcher);
                }
                else
                {
                    ((System.Windows.Threading.DispatcherTimer)updateChartTimer).Start();
                }
            }
        }
        /// <summary>
        /// Stopping the timer freezes the x-axis window, and UpdateData stops adding points because
        /// isUpdating is false.
        /// </summary>
        public void StopData()
        {
            if (isUpdating)
            {
                // terminate updating
                isUpdating = false;
                ((System.Windows.Threading.DispatcherTimer)updateChartTimer).Stop();
            }
        }

        /// <summary>
        /// Series are matched by title, which is the EPC. Unknown EPCs and any exception are
        /// ignored.
        /// </summary>
        public void RemoveData(string epc)
        {
            try
            {
                ISeriesView epcView = SeriesCollection.FirstOrDefault(line => line.Title == epc);
                if (epcView != null)
                {
                    SeriesCollection.Remove(epcView);
                }
            }
            catch { }
        }

        /// <summary>
        /// Creates an empty series for the EPC if none exists; an existing series is left as is,
        /// including its colour.
        /// </summary>
        public void AddData(string epc, Brush dataBrush = null)
        {
            try
            {
                ISeriesView epcView = SeriesCollection.FirstOrDefault(line => line.Title == epc);

                if (epcView == null)
                {
                    // line chart with no filled areas
                    LineSeries lineSeries = new LineSeries
                    {
                        Title = epc,
                        Values = new ChartValues<DateTimeMeasure>(),
                        PointGeometrySize = PointThickness,
                        LineSmoothness = 0,
                        StrokeThickness = StrokeThickness,
                        Fill = new SolidColorBrush()

                    };

                    // The brush passed in wins over StrokeBrush. With neither set, LiveCharts
                    // picks its default stroke.
                    if (dataBrush != null)
                    {
                        lineSeries.Stroke = dataBrush;
                    }
                    else if (StrokeBrush != null)
                    {
                        lineSeries.Stroke = StrokeBrush;
                    }

                    SeriesCollection.Add(lineSeries);
                }
            }
            catch 
            {
            }
        }


        /// <summary>
        /// Points are stored only while updating is active, but the y-axis check further down runs
        /// on every call.
        /// </summary>
        public void UpdateData(string epc, DateTime timeStamp, double dataValue, Brush dataBrush = null)
        {
            try
            {
                if (isUpdating)
                {


                    // The first point after construction or ResetDateTimeAdjust fixes the offset
                    // between this reader's clock and system time.
                    if (!isDateTimeAdjusted)
                    {
                        SetDateTimeAdjust(DateTime.UtcNow, timeStamp);
                    }

                    // Missing series are built with the same settings as in AddData, so data can
                    // arrive without a prior AddData call.
                    ISeriesView epcView = SeriesCollection.FirstOrDefault(line => line.Title == epc);

                    if (epcView == null)
                    {
                        // line chart with no filled areas
                        LineSeries lineSeries = new LineSeries();
                        lineSeries.Title = epc;
                        lineSeries.Values = new ChartValues<DateTimeMeasure>();
                        lineSeries.PointGeometrySize = PointThickness;
                        lineSeries.LineSmoothness = 0;
                        lineSeries.StrokeThickness = StrokeThickness;
                        lineSeries.Fill = new SolidColorBrush();

                        if (dataBrush != null)
                        {
                            lineSeries.Stroke = dataBrush;
                        }
                        else if (StrokeBrush != null)
                        {
                            lineSeries.Stroke = StrokeBrush;
                        }

                        // add to collection
                        epcView = lineSeries;
                        SeriesCollection.Add(epcView);
                    }

                    

                    if (epcView != null)
                    {
                        // Removes the oldest point once the count passes 300. At 301 points, one
                        // is removed and one added, so the count stays at 301.
                        if (epcView.Values.Count > maxUpdateValues)
                        {
                            epcView.Values.RemoveAt(0);
                        }

                        epcView.Values.Add(item: new DateTimeMeasure { TimeStamp = timeStamp, Value = dataValue });
                    }
                }

                //update scale
                bool updateChartScale = false;
                // The y range only widens here; it narrows again only through ChangeData or the
                // constructor's initial limits.
                double newChartMinY = AxisMinY;
                double newChartMaxY = AxisMaxY;
                // Leaves one unit of headroom. With max 40 and unit 1, the value 45 gives a new
                // max of 46.
                if (dataValue > AxisMaxY)
                {
                    // time for a new max
                    newChartMaxY = dataValue + AxisUnitY;
                    updateChartScale = true;
                }
                else if (dataValue < AxisMinY)
                {
                    // time for a new min
                    newChartMinY = dataValue - AxisUnitY;
                    // The lower limit never goes below zero, even for negative values.
                    if (newChartMinY < 0)
                    {
                        newChartMinY = 0;
                    }
                    updateChartScale = true;
                }

                // now change the step and unit for the Y axis
                double newChartStepY = AxisStepY;
                double newChartUnitY = AxisUnitY;
                // Wider ranges get coarser grid steps. For example, with min 36, unit 1 and value
                // 100, the range is 101 − 36 = 65, which is over 50, so the step becomes 10. A
                // range of 10 or less keeps the current step.
                if (updateChartScale)
                {
                    // 3-nines
                    if ((newChartMaxY - newChartMinY) > 1000.0)
                    {
                        newChartStepY = 100.0;
                        newChartUnitY = 100.0;
                    }
                    // 2.5-nines
                    else if ((newChartMaxY - newChartMinY) > 250.0)
                    {
                        newChartStepY = 50.0;
                        newChartUnitY = 50.0;
                    }
                    // 2-nines
                    else if ((newChartMaxY - newChartMinY) > 100.0)
                    {
                        newChartStepY = 20.0;
                        newChartUnitY = 20.0;
                    }
                    // 1.5-nine
                    else if ((newChartMaxY - newChartMinY) > 50.0)
                    {
                        newChartStepY = 10.0;
                        newChartUnitY = 10.0;
                    }
                    // 1-nine
                    else if ((newChartMaxY - newChartMinY) > 25.0)
                    {
                        newChartStepY = 5.0;
                        newChartUnitY = 5.0;
                    }
                    // single digit
                    else if ((newChartMaxY - newChartMinY) > 10.0)
                    {
                        newChartStepY = 2.0;
                        newChartUnitY = 2.0;
                    }

                    // Each setter raises PropertyChanged, so values are only assigned when they
                    // differ.
                    if (newChartStepY != AxisStepY)
                    {
                        AxisStepY = newChartStepY;
                    }
                    if (newChartUnitY != AxisUnitY)
                    {
                        AxisUnitY = newChartUnitY;
                    }

                    // now redraw the chart
                    SetAxisLimitsY(newChartMinY, newChartMaxY);
                }
             }
            catch { }
        }


        /// <summary>
        /// Bound by the chart in XAML and changed in place by the methods above.
        /// </summary>
        public SeriesCollection SeriesCollection { get; set; }
        public Func<double, string> DateTimeFormatter { get; set; }        

        /// <summary>
        /// Step-size for the x-axis (seconds by default)
        /// </summary>
        public double AxisStep { get; set; }
        /// <summary>
        /// Unit-size for the x-axis (seconds by default)
        /// </summary>
        public double AxisUnit { get; set; }

        /// <summary>
        /// y-Step-size for the y-axis 
        /// </summary>
        public double AxisStepY { get { return axisStepY; } set { axisStepY = value; OnPropertyChanged("AxisStepY"); } }
        /// <summary>
        /// y-Unit-size for the y-axis 
        /// </summary>
        public double AxisUnitY { get { return axisUnitY; } set { axisUnitY = value; OnPropertyChanged("AxisUnitY"); } }

        /// <summary>
        /// Min viewing time on x-axis (dynamic and rendered based on SetAxisLimits()
        /// </summary>
        public double AxisMin { get { return axisMin; } set { axisMin = value; OnPropertyChanged("AxisMin"); } }
        /// <summary>
        /// Max viewing time on x-axis (dynamic and rendered based on SetAxisLimits()
        /// </summary>
        public double AxisMax { get { return axisMax; } set { axisMax = value; OnPropertyChanged("AxisMax"); } }
        /// <summary>
        /// Shows from 150 seconds before the adjusted time to 10 seconds after it. Subtracting the
        /// offset lines up system time with the reader's timestamps.
        /// </summary>
        private void SetAxisLimits(DateTime now)
        {
            Int64 lastTicks = now.Ticks;

            if (UseDateTimeAdjust)
            {
                lastTicks -= dateTimeAdjustment;
            }

            Int64 maxTicks = lastTicks + System.TimeSpan.FromSeconds(defaultLeadTimeSeconds).Ticks;
            Int64 minTicks = lastTicks - System.TimeSpan.FromSeconds(defaultTrailTimeSeconds).Ticks;
            AxisMax = maxTicks;
            AxisMin = minTicks;
        }

        /// <summary>
        /// Min viewing amount on y-axis 
        /// </summary>
        public double AxisMinY { get { return axisMinY; } set { axisMinY = value; OnPropertyChanged("AxisMinY"); } }
        /// <summary>
        /// Max viewing amount on y-axis 
        /// </summary>
        public double AxisMaxY { get { return axisMaxY; } set { axisMaxY = value; OnPropertyChanged("AxisMaxY"); } }
        /// <summary>
        /// Sets the max before the min. Each assignment raises its own change notification.
        /// </summary>
        private void SetAxisLimitsY(double newMin, double newMax)
        {
            AxisMaxY = newMax;
            AxisMinY = newMin;
        }

        /// <summary>
        /// INotifyPropertyChanged Interface to handle user changes to data
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            // Bound chart axes listen for this event and redraw when an axis property changes.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
