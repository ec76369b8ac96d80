// Stand-in for the Syncfusion chart (SfChart, PieSeries): it lays its series out as plain views,
// one row per data point (colour box and value, a pie also shows the share), so a text host can
// show them. It carries the unlicensed notice.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public class SfChart : ContentView
    {
        public SfChart()
        {
            Series.CollectionChanged += OnSeriesChanged;
            Redraw();
        }

        public ChartSeriesCollection Series { get; } = new ChartSeriesCollection();

        void OnSeriesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (ChartSeries series in e.OldItems ?? new ChartSeries[0])
                series.PropertyChanged -= OnSeriesPropertyChanged;
            foreach (ChartSeries series in e.NewItems ?? new ChartSeries[0])
                series.PropertyChanged += OnSeriesPropertyChanged;
            Redraw();
        }

        void OnSeriesPropertyChanged(object sender, PropertyChangedEventArgs e) => Redraw();

        void Redraw()
        {
            var layout = new StackLayout { Spacing = 2 };
            foreach (var series in Series)
            {
                // Only ChartDataPoint items are drawn. The chart is rebuilt only when the series
                // list or a series property changes, not when the ItemsSource collection itself
                // changes. Syncfusion's SfChart, by contrast, follows collection changes and binds
                // other item types through XBindingPath and YBindingPath.
                var points = series.ItemsSource?.OfType<ChartDataPoint>().ToList() ?? new List<ChartDataPoint>();
                var total = points.Sum(p => p.YValue);
                for (var i = 0; i < points.Count; i++)
                {
                    layout.Children.Add(new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new BoxView { Color = series.BrushAt(i), WidthRequest = 12, HeightRequest = 12, VerticalOptions = LayoutOptions.Center },
                            new Label { Text = series.Describe(points[i], total) }
                        }
                    });
                }
            }
            layout.Children.Add(new Label { Text = "Unlicensed chart" });
            Content = layout;
        }
    }

    public class ChartSeriesCollection : ObservableCollection<ChartSeries>
    {
    }

    public abstract class ChartSeries : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ChartSeries));

        public static readonly BindableProperty ColorModelProperty =
            BindableProperty.Create(nameof(ColorModel), typeof(ChartColorModel), typeof(ChartSeries));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public ChartColorModel ColorModel
        {
            get => (ChartColorModel)GetValue(ColorModelProperty);
            set => SetValue(ColorModelProperty, value);
        }

        internal Color BrushAt(int index) => (ColorModel ?? new ChartColorModel()).BrushAt(index);

        internal virtual string Describe(ChartDataPoint point, double total) => $"{point.XValue} {point.YValue}".Trim();
    }

    public class PieSeries : ChartSeries
    {
        internal override string Describe(ChartDataPoint point, double total) =>
            base.Describe(point, total) + (total > 0 ? $" ({point.YValue / total:P0})" : "");
    }

    public class ChartDataPoint
    {
        public ChartDataPoint(object xValue, double yValue)
        {
            XValue = xValue;
            YValue = yValue;
        }

        public object XValue { get; set; }
        public double YValue { get; set; }
    }

    public enum ChartColorPalette
    {
        Metro,
        Custom
    }

    public class ChartColorModel
    {
        static readonly Color[] MetroBrushes =
        {
            Color.FromHex("#00BDAE"), Color.FromHex("#404041"), Color.FromHex("#357CD2"), Color.FromHex("#E56590"),
            Color.FromHex("#F8B883"), Color.FromHex("#70AD47"), Color.FromHex("#DD8ABD"), Color.FromHex("#7F84E8")
        };

        public ChartColorPalette Palette { get; set; }

        public IList<Color> CustomBrushes { get; set; } = new List<Color>();

        internal Color BrushAt(int index)
        {
            var brushes = Palette == ChartColorPalette.Custom ? CustomBrushes : MetroBrushes;
            return brushes == null || brushes.Count == 0 ? Color.Gray : brushes[index % brushes.Count];
        }
    }
}
