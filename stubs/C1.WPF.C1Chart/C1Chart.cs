// Stand-in for the ComponentOne WPF chart (C1.WPF.C1Chart.dll): a renderer, so this plain control
// only holds the chart type, palette and data series the program gives it; it draws nothing.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace C1.WPF.C1Chart
{
    public enum ChartType
    {
        Line,
        Area
    }

    public class C1Chart : Control
    {
        private ChartData data = new ChartData();

        public ChartType ChartType { get; set; }

        public IEnumerable<Brush> CustomPalette { get; set; }

        public ChartData Data
        {
            get { return data; }
            set { data = value ?? new ChartData(); }
        }
    }

    public class ChartData
    {
        private readonly DataSeriesCollection children = new DataSeriesCollection();

        public DataSeriesCollection Children
        {
            get { return children; }
        }

        public IEnumerable ItemNames { get; set; }
    }

    public class DataSeriesCollection : Collection<DataSeries>
    {
    }

    public class DataSeries : FrameworkElement
    {
        public string Label { get; set; }

        public IEnumerable ValuesSource { get; set; }

        public Brush ConnectionStroke { get; set; }
    }

    public class XYDataSeries : DataSeries
    {
        public IEnumerable XValuesSource { get; set; }
    }
}
