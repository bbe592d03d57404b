/*
 * Builds a two-ring flavor wheel on the canvas: each category is an inner segment, and each of its
 * sub-flavors is an outer segment in a paler shade. The constructor walks the table once and
 * advances one shared angle, so segments follow each other clockwise from the top. AddSegment
 * draws each segment with a tooltip and a rotated label, using At to turn an angle and a radius
 * into canvas points.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DORVOLOR
{
    // Coffee taster's flavor wheel: kategori utama di lingkar dalam, sub-kategorinya di lingkar luar.
    // Setiap sub-kategori mendapat sudut yang sama, jadi lebar kategori mengikuti jumlah sub-kategorinya.
    public partial class CoffeeFlavorWheel : Window
    {
        private static readonly (string Name, string Color, string[] Subs)[] Wheel =
        {
            ("Floral", "#DA1D7E", new[] { "Black Tea", "Floral" }),
            ("Fruity", "#DA1D23", new[] { "Berry", "Dried Fruit", "Other Fruit", "Citrus Fruit" }),
            ("Sour/Fermented", "#EBB40F", new[] { "Sour", "Alcohol/Fermented" }),
            ("Green/Vegetative", "#187A2F", new[] { "Olive Oil", "Raw", "Green/Vegetative", "Beany" }),
            ("Other", "#0AA3B5", new[] { "Papery/Musty", "Chemical" }),
            ("Roasted", "#C94930", new[] { "Pipe Tobacco", "Tobacco", "Burnt", "Cereal" }),
            ("Spices", "#AD213E", new[] { "Pungent", "Pepper", "Brown Spice" }),
            ("Nutty/Cocoa", "#A87B64", new[] { "Nutty", "Cocoa" }),
            ("Sweet", "#E65832", new[] { "Brown Sugar", "Vanilla", "Vanillin", "Overall Sweet", "Sweet Aromatics" })
        };

        private const double Center = 350, RadiusHole = 60, RadiusInner = 180, RadiusOuter = 345;

        public CoffeeFlavorWheel()
        {
            InitializeComponent();
            // The table holds 28 sub-flavors, so step is 360/28 ≈ 12.86 degrees and Fruity, with
            // 4, spans about 51.4. Each inner segment starts at its first sub-flavor's angle, so
            // the two rings line up.
            double step = 360.0 / Wheel.Sum(c => c.Subs.Length), angle = 0;
            foreach (var category in Wheel)
            {
                var color = (Color)ColorConverter.ConvertFromString(category.Color);
                AddSegment(category.Name, category.Name, angle, angle + step * category.Subs.Length, RadiusHole, RadiusInner, color);
                // Averaging each channel with 255 mixes the colour halfway to white: #DA1D23 (218,
                // 29, 35) becomes (236, 142, 145).
                var light = Color.FromRgb((byte)((color.R + 255) / 2), (byte)((color.G + 255) / 2), (byte)((color.B + 255) / 2));
                foreach (var sub in category.Subs)
                {
                    AddSegment(sub, category.Name + " › " + sub, angle, angle + step, RadiusInner, RadiusOuter, light);
                    angle += step;
                }
            }
        }

        // Ring segment from angle a0 to a1 (degrees, clockwise from the top) between radius r0 and r1, labelled along its middle.
        private void AddSegment(string label, string tip, double a0, double a1, double r0, double r1, Color color)
        {
            bool large = a1 - a0 > 180;
            // The outline runs out along the start radius, clockwise along the outer arc, in along
            // the end radius and back counterclockwise along the inner arc.
            var figure = new PathFigure { StartPoint = At(a0, r0), IsClosed = true };
            figure.Segments.Add(new LineSegment(At(a0, r1), true));
            figure.Segments.Add(new ArcSegment(At(a1, r1), new Size(r1, r1), 0, large, SweepDirection.Clockwise, true));
            figure.Segments.Add(new LineSegment(At(a1, r0), true));
            figure.Segments.Add(new ArcSegment(At(a0, r0), new Size(r0, r0), 0, large, SweepDirection.Counterclockwise, true));
            canWheel.Children.Add(new Path
            {
                Data = new PathGeometry(new[] { figure }),
                Fill = new SolidColorBrush(color),
                Stroke = Brushes.White,
                StrokeThickness = 1.5,
                ToolTip = tip
            });

            double mid = (a0 + a1) / 2;
            // The label ignores the mouse so the segment beneath it still shows its tooltip.
            var text = new TextBlock { Text = label, FontSize = 12, Foreground = Brushes.Black, IsHitTestVisible = false };
            text.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            var size = text.DesiredSize;
            var at = At(mid, (r0 + r1) / 2);
            // along the radius, turned so that it never reads upside down
            text.RenderTransform = new RotateTransform(mid < 180 ? mid - 90 : mid + 90, size.Width / 2, size.Height / 2);
            Canvas.SetLeft(text, at.X - size.Width / 2);
            Canvas.SetTop(text, at.Y - size.Height / 2);
            canWheel.Children.Add(text);
        }

        private static Point At(double angle, double radius)
        {
            // Subtracting 90 puts angle 0 at the top: because canvas Y grows downward, At(0, r)
            // lies straight above the centre and At(90, r) to its right.
            double rad = (angle - 90) * Math.PI / 180;
            return new Point(Center + radius * Math.Cos(rad), Center + radius * Math.Sin(rad));
        }
    }
}
