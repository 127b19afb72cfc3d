// Stand-in for the LiveCharts WPF chart renderer (assembly LiveCharts.Wpf): the types that
// RealtimeTagDataChart and GraphPlotTab use. A renderer is not rebuilt here: the chart keeps its
// series and axes, and draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LiveCharts
{
    public enum LegendLocation
    {
        None,
        Top,
        Bottom,
        Left,
        Right
    }

    /// <summary>The points of one series.</summary>
    public interface IChartValues
    {
        int Count { get; }
        void RemoveAt(int index);
        void Add(object item);
    }

    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
        void IChartValues.Add(object item)
        {
            Add((T)item);
        }
    }

    public interface ISeriesView
    {
        string Title { get; set; }
        IChartValues Values { get; set; }
    }

    public class SeriesCollection : ObservableCollection<ISeriesView>
    {
    }

    /// <summary>Global registry of the mappers that turn a point type into chart coordinates.</summary>
    public static class Charting
    {
        private static readonly Dictionary<Type, object> configurations = new Dictionary<Type, object>();

        public static void For<T>(object config)
        {
            lock (configurations)
            {
                // The mapper is stored here but never read, so it has no effect. In LiveCharts it
                // decides where points of type T are plotted.
                configurations[typeof(T)] = config;
            }
        }
    }
}

namespace LiveCharts.Configurations
{
    public class CartesianMapper<T>
    {
        public Func<T, double> XMapping { get; private set; }
        public Func<T, double> YMapping { get; private set; }

        public CartesianMapper<T> X(Func<T, double> predicate)
        {
            XMapping = predicate;
            return this;
        }

        public CartesianMapper<T> Y(Func<T, double> predicate)
        {
            YMapping = predicate;
            return this;
        }
    }

    public static class Mappers
    {
        public static CartesianMapper<T> Xy<T>()
        {
            return new CartesianMapper<T>();
        }
    }
}

namespace LiveCharts.Defaults
{
    // RealtimeTagDataChart imports this namespace and uses none of its point types; this keeps
    // the namespace present.
    internal static class NamespaceMarker
    {
    }
}

namespace LiveCharts.Wpf
{
    /// <summary>
    /// These are plain properties on a plain class. In LiveCharts, LineSeries is a FrameworkElement
    /// whose properties are dependency properties, so bindings and styles that target them don't
    /// work with this stub.
    /// </summary>
    public class LineSeries : ISeriesView
    {
        public string Title { get; set; }
        public IChartValues Values { get; set; }
        public double PointGeometrySize { get; set; }
        public double LineSmoothness { get; set; }
        public double StrokeThickness { get; set; }
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
    }

    public class AxesCollection : ObservableCollection<Axis>
    {
    }

    public class Separator : FrameworkElement
    {
        public static readonly DependencyProperty StepProperty =
            DependencyProperty.Register("Step", typeof(double), typeof(Separator), new PropertyMetadata(double.NaN));

        public double Step
        {
            get { return (double)GetValue(StepProperty); }
            set { SetValue(StepProperty, value); }
        }
    }

    public class Axis : FrameworkElement
    {
        public static readonly DependencyProperty LabelFormatterProperty =
            DependencyProperty.Register("LabelFormatter", typeof(Func<double, string>), typeof(Axis));
        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(double), typeof(Axis), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(double), typeof(Axis), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty UnitProperty =
            DependencyProperty.Register("Unit", typeof(double), typeof(Axis), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty SeparatorProperty =
            DependencyProperty.Register("Separator", typeof(Separator), typeof(Axis));

        public Func<double, string> LabelFormatter
        {
            get { return (Func<double, string>)GetValue(LabelFormatterProperty); }
            set { SetValue(LabelFormatterProperty, value); }
        }

        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public double Unit
        {
            get { return (double)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
        }

        public Separator Separator
        {
            get { return (Separator)GetValue(SeparatorProperty); }
            set { SetValue(SeparatorProperty, value); }
        }
    }

    public class CartesianChart : Control
    {
        public static readonly DependencyProperty SeriesProperty =
            DependencyProperty.Register("Series", typeof(SeriesCollection), typeof(CartesianChart));
        public static readonly DependencyProperty AxisXProperty =
            DependencyProperty.Register("AxisX", typeof(AxesCollection), typeof(CartesianChart));
        public static readonly DependencyProperty AxisYProperty =
            DependencyProperty.Register("AxisY", typeof(AxesCollection), typeof(CartesianChart));
        public static readonly DependencyProperty LegendLocationProperty =
            DependencyProperty.Register("LegendLocation", typeof(LegendLocation), typeof(CartesianChart), new PropertyMetadata(LegendLocation.None));

        public CartesianChart()
        {
            AxisX = new AxesCollection();
            AxisY = new AxesCollection();
        }

        public SeriesCollection Series
        {
            get { return (SeriesCollection)GetValue(SeriesProperty); }
            set { SetValue(SeriesProperty, value); }
        }

        public AxesCollection AxisX
        {
            get { return (AxesCollection)GetValue(AxisXProperty); }
            set { SetValue(AxisXProperty, value); }
        }

        public AxesCollection AxisY
        {
            get { return (AxesCollection)GetValue(AxisYProperty); }
            set { SetValue(AxisYProperty, value); }
        }

        public LegendLocation LegendLocation
        {
            get { return (LegendLocation)GetValue(LegendLocationProperty); }
            set { SetValue(LegendLocationProperty, value); }
        }
    }
}
