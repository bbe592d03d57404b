// Stand-in for the LiveCharts.Wpf package (not served here). A renderer is not rebuilt: the chart draws plainly,
// each visible series as a polyline (steps for StepLineSeries) scaled to AxisX[0] and AxisY[ScalesYAt]
// (MinValue/MaxValue where set, else the data's range), sections as filled bands, separators with labels,
// and each VisualElement's UIElement at its X/Y. No animation, tooltip or legend.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using LiveCharts.Defaults;

namespace LiveCharts.Wpf
{
    // A part of a chart (series, axis, separator, section): a change to it redraws the charts.
    public abstract class ChartPart : FrameworkElement
    {
        protected void Set<T>(ref T field, T value)
        {
            field = value;
            ChartUpdates.Touch();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == VisibilityProperty) ChartUpdates.Touch();
        }
    }

    /// <summary>
    /// Series properties here are plain CLR properties that call ChartUpdates.Touch on assignment,
    /// unlike LiveCharts, where they are dependency properties, so a XAML Binding on them cannot be
    /// set in this stub.
    /// </summary>
    public abstract class Series : ChartPart
    {
        private IChartValues values;
        private string title;
        private Brush stroke, fill, pointForeground;
        private double strokeThickness = 2;
        private DoubleCollection strokeDashArray;
        private Geometry pointGeometry;
        private int scalesYAt;

        public IChartValues Values { get => values; set => Set(ref values, value); }
        public string Title { get => title; set => Set(ref title, value); }
        public Brush Stroke { get => stroke; set => Set(ref stroke, value); }
        /// <summary>
        /// Fill, PointGeometry and PointForeground are stored but never drawn, because OnRender
        /// strokes the series geometry with a null fill and adds no point markers, unlike
        /// LiveCharts, which fills the area under a line series and draws a marker at each point.
        /// </summary>
        public Brush Fill { get => fill; set => Set(ref fill, value); }
        public double StrokeThickness { get => strokeThickness; set => Set(ref strokeThickness, value); }
        public DoubleCollection StrokeDashArray { get => strokeDashArray; set => Set(ref strokeDashArray, value); }
        public Geometry PointGeometry { get => pointGeometry; set => Set(ref pointGeometry, value); }
        public Brush PointForeground { get => pointForeground; set => Set(ref pointForeground, value); }
        public int ScalesYAt { get => scalesYAt; set => Set(ref scalesYAt, value); }

        internal virtual bool Steps => false;

        // The series' points: an ObservablePoint as it is, a plain number at its index.
        internal List<Point> GetPoints()
        {
            var points = new List<Point>();
            if (Values == null) return points;
            int i = 0;
            foreach (object v in Values.Cast<object>().ToArray())
            {
                Point p = v is ObservablePoint o ? new Point(o.X, o.Y)
                        : v is IConvertible c ? new Point(i, c.ToDouble(CultureInfo.InvariantCulture))
                        : new Point(double.NaN, double.NaN);
                if (!double.IsNaN(p.X) && !double.IsNaN(p.Y) && !double.IsInfinity(p.X) && !double.IsInfinity(p.Y))
                    points.Add(p);
                i++;
            }
            return points;
        }
    }

    public class LineSeries : Series
    {
        private double lineSmoothness;
        /// <summary>
        /// LineSmoothness is stored but ignored: OnRender joins the points with straight LineTo
        /// segments whatever the value, unlike LiveCharts, which curves the line more as the value
        /// rises from 0 to 1.
        /// </summary>
        public double LineSmoothness { get => lineSmoothness; set => Set(ref lineSmoothness, value); }
    }

    public class StepLineSeries : Series
    {
        private Brush alternativeStroke;
        /// <summary>
        /// AlternativeStroke is stored but ignored: OnRender draws the horizontal and vertical
        /// parts of each step with the same pen, unlike LiveCharts, which uses this brush for part
        /// of each step.
        /// </summary>
        public Brush AlternativeStroke { get => alternativeStroke; set => Set(ref alternativeStroke, value); }
        internal override bool Steps => true;
    }

    /// <summary>
    /// A RowSeries is drawn as a polyline like any other series, unlike LiveCharts, which draws
    /// horizontal bars for it.
    /// </summary>
    public class RowSeries : Series { }

    public class Separator : ChartPart
    {
        private Brush stroke = new SolidColorBrush(Color.FromArgb(40, 128, 128, 128));
        private double strokeThickness = 1;
        public Brush Stroke { get => stroke; set => Set(ref stroke, value); }
        public double StrokeThickness { get => strokeThickness; set => Set(ref strokeThickness, value); }
    }

    public class AxisSection : ChartPart
    {
        private double value, sectionWidth;
        private Brush fill;
        public double Value { get => value; set => Set(ref this.value, value); }
        public double SectionWidth { get => sectionWidth; set => Set(ref sectionWidth, value); }
        public Brush Fill { get => fill; set => Set(ref fill, value); }
    }

    public class Axis : ChartPart
    {
        private double minValue = double.NaN, maxValue = double.NaN;
        private bool showLabels = true;
        private Separator separator = new Separator();
        private SectionsCollection sections = new SectionsCollection();

        public double MinValue { get => minValue; set => Set(ref minValue, value); }
        public double MaxValue { get => maxValue; set => Set(ref maxValue, value); }
        public bool ShowLabels { get => showLabels; set => Set(ref showLabels, value); }
        public Separator Separator { get => separator; set => Set(ref separator, value); }
        public SectionsCollection Sections { get => sections; set => Set(ref sections, value); }
    }

    // Places its UIElement on the chart at (X, Y), centred.
    public class VisualElement : Decorator
    {
        private double x, y;
        public double X { get => x; set { x = value; ChartUpdates.Touch(); } }
        public double Y { get => y; set { y = value; ChartUpdates.Touch(); } }
        public UIElement UIElement { get => Child; set { Child = value; ChartUpdates.Touch(); } }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == VisibilityProperty) ChartUpdates.Touch();
        }
    }

    public class TouchingCollection<T> : ObservableCollection<T>
    {
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            ChartUpdates.Touch();
        }
    }

    public class AxesCollection : TouchingCollection<Axis> { }
    public class SectionsCollection : TouchingCollection<AxisSection> { }
    public class VisualElementsCollection : TouchingCollection<VisualElement> { }

    public class CartesianChart : Charts.Base.Chart { }
}

namespace LiveCharts.Wpf.Charts.Base
{
    public abstract class Chart : Canvas
    {
        private static readonly Brush[] Palette =
        {
            Brushes.DodgerBlue, Brushes.OrangeRed, Brushes.SeaGreen, Brushes.Goldenrod, Brushes.MediumPurple,
            Brushes.SlateGray, Brushes.Teal, Brushes.Crimson
        };
        private const double LabelSpace = 34, LabelHeight = 16;

        private SeriesCollection series = new SeriesCollection();
        private AxesCollection axisX = new AxesCollection(), axisY = new AxesCollection();
        private VisualElementsCollection visualElements = new VisualElementsCollection();

        // Layout of the last redraw: the plot area and each axis' range.
        private Rect plot = Rect.Empty;
        private Range rangeX;
        private readonly List<Range> rangesY = new List<Range>();
        private Dictionary<Series, List<Point>> seriesPoints = new Dictionary<Series, List<Point>>();

        public SeriesCollection Series { get => series; set { series = value; ChartUpdates.Touch(); } }
        public AxesCollection AxisX { get => axisX; set { axisX = value; ChartUpdates.Touch(); } }
        public AxesCollection AxisY { get => axisY; set { axisY = value; ChartUpdates.Touch(); } }
        public VisualElementsCollection VisualElements { get => visualElements; set { visualElements = value; ChartUpdates.Touch(); } }
        public bool DisableAnimations { get; set; }
        public bool Hoverable { get; set; }
        public UserControl DataTooltip { get; set; }

        protected Chart()
        {
            ClipToBounds = true;
            Background = Brushes.Transparent; // the mouse reaches the whole chart
            Loaded += (_, __) => { ChartUpdates.Redraw += Redraw; Redraw(); };
            Unloaded += (_, __) => ChartUpdates.Redraw -= Redraw;
            SizeChanged += (_, __) => Redraw();
        }

        // Screen point (relative to the chart) to values on AxisX[0] and AxisY[0].
        public Point ConvertToChartValues(Point screenPoint)
        {
            if (plot.IsEmpty || plot.Width <= 0 || plot.Height <= 0 || rangesY.Count == 0)
                return new Point(double.NaN, double.NaN);
            return new Point(rangeX.Min + (screenPoint.X - plot.Left) / plot.Width * rangeX.Size,
                             rangesY[0].Min + (plot.Bottom - screenPoint.Y) / plot.Height * rangesY[0].Size);
        }

        private IEnumerable<Series> VisibleSeries => Series.Where(s => s != null && s.Visibility == Visibility.Visible);

        private void Redraw()
        {
            var data = seriesPoints = VisibleSeries.ToDictionary(s => s, s => s.GetPoints());

            rangeX = GetRange(AxisX.FirstOrDefault(), data.Values.SelectMany(p => p).Select(p => p.X));
            rangesY.Clear();
            for (int i = 0; i < Math.Max(1, AxisY.Count); i++)
            {
                int axisIndex = i;
                rangesY.Add(GetRange(AxisY.ElementAtOrDefault(i),
                    data.Where(d => YIndex(d.Key) == axisIndex).SelectMany(d => d.Value).Select(p => p.Y)));
            }

            bool labelsX = AxisX.FirstOrDefault()?.ShowLabels ?? true;
            bool labelsLeft = AxisY.FirstOrDefault()?.ShowLabels ?? true;
            bool labelsRight = AxisY.Count > 1 && AxisY[1].ShowLabels;
            plot = new Rect(labelsLeft ? LabelSpace : 0, 0,
                Math.Max(0, ActualWidth - (labelsLeft ? LabelSpace : 0) - (labelsRight ? LabelSpace : 0)),
                Math.Max(0, ActualHeight - (labelsX ? LabelHeight : 0)));

            // visual elements: children of this canvas, centred on their point
            foreach (var child in Children.OfType<VisualElement>().Except(VisualElements).ToList())
                Children.Remove(child);
            foreach (var ve in VisualElements.Where(v => v != null))
            {
                if (!Children.Contains(ve)) Children.Add(ve);
                ve.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                SetLeft(ve, ToScreenX(ve.X) - ve.DesiredSize.Width / 2);
                SetTop(ve, ToScreenY(ve.Y, 0) - ve.DesiredSize.Height / 2);
            }

            InvalidateVisual();
        }

        private int YIndex(Series s) => s.ScalesYAt >= 0 && s.ScalesYAt < Math.Max(1, AxisY.Count) ? s.ScalesYAt : 0;

        // The axis' MinValue/MaxValue where set, else the data's (and the sections') range.
        private static Range GetRange(Axis axis, IEnumerable<double> values)
        {
            var all = values.ToList();
            if (axis != null)
                foreach (var s in axis.Sections.Where(s => s != null && s.Visibility == Visibility.Visible))
                {
                    all.Add(s.Value);
                    all.Add(s.Value + s.SectionWidth);
                }
            double min = axis != null && !double.IsNaN(axis.MinValue) ? axis.MinValue : all.Count > 0 ? all.Min() : 0;
            double max = axis != null && !double.IsNaN(axis.MaxValue) ? axis.MaxValue : all.Count > 0 ? all.Max() : 1;
            if (max <= min) max = min + 1;
            return new Range(min, max);
        }

        private double ToScreenX(double x) => plot.Left + (x - rangeX.Min) / rangeX.Size * plot.Width;
        private double ToScreenY(double y, int axis) => plot.Bottom - (y - rangesY[axis].Min) / rangesY[axis].Size * plot.Height;

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            if (plot.IsEmpty || plot.Width <= 0 || plot.Height <= 0 || rangesY.Count == 0) return;

            dc.PushClip(new RectangleGeometry(plot));
            foreach (var section in AxisX.Where(a => a != null && a.Visibility == Visibility.Visible).Take(1).SelectMany(a => a.Sections))
                if (section != null && section.Visibility == Visibility.Visible && section.Fill != null)
                {
                    // a section without width is drawn as a marker line
                    double x1 = ToScreenX(section.Value), x2 = Math.Max(ToScreenX(section.Value + section.SectionWidth), x1 + 2);
                    dc.DrawRectangle(section.Fill, null, new Rect(new Point(x1, plot.Top), new Point(x2, plot.Bottom)));
                }
            for (int i = 0; i < AxisY.Count && i < rangesY.Count; i++)
                foreach (var section in AxisY[i].Sections.Where(s => s != null && s.Visibility == Visibility.Visible && s.Fill != null))
                    dc.DrawRectangle(section.Fill, null, new Rect(new Point(plot.Left, ToScreenY(section.Value, i)),
                                                              new Point(plot.Right, ToScreenY(section.Value + section.SectionWidth, i))));
            dc.Pop();

            DrawSeparators(dc);

            dc.PushClip(new RectangleGeometry(plot));
            int index = 0;
            foreach (var s in Series)
            {
                var brush = s?.Stroke ?? Palette[index % Palette.Length];
                index++;
                if (s == null || !seriesPoints.TryGetValue(s, out var points) || points.Count == 0) continue;
                int axis = YIndex(s);

                var geometry = new StreamGeometry();
                using (var ctx = geometry.Open())
                {
                    Point last = new Point(ToScreenX(points[0].X), ToScreenY(points[0].Y, axis));
                    ctx.BeginFigure(last, false, false);
                    foreach (var p in points.Skip(1))
                    {
                        var next = new Point(ToScreenX(p.X), ToScreenY(p.Y, axis));
                        if (s.Steps) ctx.LineTo(new Point(next.X, last.Y), true, false);
                        ctx.LineTo(next, true, false);
                        last = next;
                    }
                }
                geometry.Freeze();
                var pen = new Pen(brush, s.StrokeThickness);
                if (s.StrokeDashArray != null) pen.DashStyle = new DashStyle(s.StrokeDashArray, 0);
                dc.DrawGeometry(null, pen, geometry);
            }
            dc.Pop();
        }

        // Separator lines at round steps, with the values as labels where the axis shows them.
        private void DrawSeparators(DrawingContext dc)
        {
            var fg = TextElement.GetForeground(this) ?? Brushes.Gray;
            double dip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            var axisX0 = AxisX.FirstOrDefault();
            if (axisX0 == null || axisX0.Visibility == Visibility.Visible)
                foreach (double v in Ticks(rangeX))
                {
                    double x = ToScreenX(v);
                    var sep = axisX0?.Separator;
                    if (sep?.Stroke != null && sep.Visibility == Visibility.Visible)
                        dc.DrawLine(new Pen(sep.Stroke, sep.StrokeThickness), new Point(x, plot.Top), new Point(x, plot.Bottom));
                    if (axisX0?.ShowLabels ?? true)
                    {
                        var text = Label(v, fg, dip);
                        dc.DrawText(text, new Point(x - text.Width / 2, plot.Bottom + 1));
                    }
                }
            for (int i = 0; i < AxisY.Count && i < 2; i++)
            {
                var axis = AxisY[i];
                if (axis == null || axis.Visibility != Visibility.Visible) continue;
                foreach (double v in Ticks(rangesY[i]))
                {
                    double y = ToScreenY(v, i);
                    if (i == 0 && axis.Separator?.Stroke != null && axis.Separator.Visibility == Visibility.Visible)
                        dc.DrawLine(new Pen(axis.Separator.Stroke, axis.Separator.StrokeThickness), new Point(plot.Left, y), new Point(plot.Right, y));
                    if (!axis.ShowLabels) continue;
                    var text = Label(v, fg, dip);
                    dc.DrawText(text, new Point(i == 0 ? plot.Left - text.Width - 3 : plot.Right + 3, y - text.Height / 2));
                }
            }
        }

        private static FormattedText Label(double v, Brush fg, double dip) =>
            new FormattedText(v.ToString("0.##", CultureInfo.CurrentCulture), CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                              new Typeface("Segoe UI"), 10, fg, dip);

        private static IEnumerable<double> Ticks(Range r)
        {
            double raw = r.Size / 6, pow = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double step = new[] { 1, 2, 5, 10 }.Select(m => m * pow).First(s => s >= raw);
            for (double v = Math.Ceiling(r.Min / step) * step; v <= r.Max + step / 1000; v += step)
                yield return v;
        }

        private struct Range
        {
            public readonly double Min, Size;
            public Range(double min, double max) { Min = min; Size = max - min; }
            public double Max => Min + Size;
        }
    }
}
