/*
 * Draws a crosshair overlay on CrosshairCanvas as the mouse moves over Mychart. The overlay has
 * two dashed lines through the cursor, a dot at the cursor, a time label at the bottom, a
 * temperature label at the left edge and a RoR label at the right edge. The overlay elements are
 * kept in fields, built on the first move, and afterwards only repositioned and given new text.
 * The cursor is converted to chart values once. That X and Y feed both the labels and a snap tip
 * that names the BT, ET or RoR curve close to the cursor, and the tip is hidden when no curve is
 * close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;

using LiveCharts;
using LiveCharts.Defaults;

namespace DORVOLOR
{
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Each call recomputes everything from the current mouse position, and only the overlay
        /// elements themselves carry over between calls.
        /// </summary>
        private void Mychart_MouseMove(object sender, MouseEventArgs e)
        {
            // 1) Mouse positions
            Point pCanvas = e.GetPosition(CrosshairCanvas);
            // The same event gives two positions: the canvas one places the overlay shapes, and
            // the chart one is what LiveCharts converts into axis values.
            Point pChart = e.GetPosition(Mychart);

            // 2) Underlying X value under the cursor (inverse map)
            Point data = Mychart.ConvertToChartValues(pChart); // data.X is X-axis value
            // Returning here on a NaN conversion result leaves the overlay where the last valid
            // move put it.
            if (double.IsNaN(data.X) || double.IsNaN(data.Y)) return;


            // safety: if boxes not assigned, rebuild overlays once
            if (_lblXBox == null || _lblBTBox == null || _lblRORBox == null)
            {
                // Clearing _vLine makes the creation block below build every element again, so the
                // lines, dot and label boxes are created together.
                _vLine = null; _hLine = null; _dot = null;
            }

            // 3) Create overlay (first time)
            if (_vLine == null)
            {
                // The dash pattern 4,4 draws 4 units and then leaves a 4-unit gap, repeating.
                _vLine = new Line { Stroke = Brushes.Gray, StrokeThickness = 1, StrokeDashArray = new DoubleCollection { 4, 4 } };
                _hLine = new Line { Stroke = Brushes.Gray, StrokeThickness = 1, StrokeDashArray = new DoubleCollection { 4, 4 } };
                _dot = new Ellipse { Width = 6, Height = 6, Fill = Brushes.Yellow };
                // Title-bar colour behind each label so the text pops off busy backgrounds
                var _titleBarBg = (SolidColorBrush)new BrushConverter().ConvertFrom("#E27C32");
                var _titleBarFg = Brushes.White;
                _lblX = new TextBlock { Foreground = _titleBarFg, FontSize = 11, FontWeight = FontWeights.SemiBold };
                _lblBT = new TextBlock { Foreground = _titleBarFg, FontSize = 11, FontWeight = FontWeights.SemiBold };
                _lblROR = new TextBlock { Foreground = _titleBarFg, FontSize = 11, FontWeight = FontWeights.SemiBold };

                // All three boxes share one background brush, corner radius and padding, and
                // differ only in their child TextBlock.
                _lblXBox = new Border { Background = _titleBarBg, CornerRadius = new CornerRadius(6), Padding = new Thickness(6, 2, 6, 2), Child = _lblX, SnapsToDevicePixels = true };
                _lblBTBox = new Border { Background = _titleBarBg, CornerRadius = new CornerRadius(6), Padding = new Thickness(6, 2, 6, 2), Child = _lblBT, SnapsToDevicePixels = true };
                _lblRORBox = new Border { Background = _titleBarBg, CornerRadius = new CornerRadius(6), Padding = new Thickness(6, 2, 6, 2), Child = _lblROR, SnapsToDevicePixels = true };

                // Children added later are drawn on top, so the labels cover the lines where they
                // cross.
                CrosshairCanvas.Children.Add(_vLine);
                CrosshairCanvas.Children.Add(_hLine);
                CrosshairCanvas.Children.Add(_dot);
                CrosshairCanvas.Children.Add(_lblXBox);
                CrosshairCanvas.Children.Add(_lblBTBox);
                CrosshairCanvas.Children.Add(_lblRORBox);
            }

            // 4) Draw crosshair lines at mouse
            double w = CrosshairCanvas.ActualWidth, h = CrosshairCanvas.ActualHeight;
            // The vertical line spans the full canvas height at the cursor X, and the horizontal
            // one spans the full width at the cursor Y.
            _vLine.X1 = _vLine.X2 = pCanvas.X; _vLine.Y1 = 0; _vLine.Y2 = h;
            _hLine.Y1 = _hLine.Y2 = pCanvas.Y; _hLine.X1 = 0; _hLine.X2 = w;

            // Offsetting by half the 6-unit size centres the dot on the cursor; for example, a
            // cursor at (100, 50) puts the dot's top-left at (97, 47).
            Canvas.SetLeft(_dot, pCanvas.X - _dot.Width / 2);
            Canvas.SetTop(_dot, pCanvas.Y - _dot.Height / 2);

            // 5) TIME label (X)
            _lblX.Text = $"{data.X:F2} min";
            // Measuring with an unbounded size fills DesiredSize with the text's natural size
            // before layout has run, and the centring and edge offsets below need that size.
            _lblXBox.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Canvas.SetLeft(_lblXBox, pCanvas.X - _lblXBox.DesiredSize.Width / 2);
            Canvas.SetTop(_lblXBox, h - _lblXBox.DesiredSize.Height - 2); // near chart bottom = visually near X-axis

            // 6) TEMP (left) from BT axis
            double tempLeft = data.Y; // default
            double rorRight = double.NaN;
            try
            {
                if (Mychart.AxisY != null && Mychart.AxisY.Count > 1)
                {
                    var ax1 = Mychart.AxisY[0]; // BT/ET axis
                    var ax2 = Mychart.AxisY[1]; // RoR axis
                    double range1 = ax1.MaxValue - ax1.MinValue;
                    double range2 = ax2.MaxValue - ax2.MinValue;

                    if (range1 > 0 && range2 > 0)
                    {
                        // The cursor temperature becomes a 0..1 fraction of the left axis and is
                        // read off the right axis at the same fraction. For example, a left axis
                        // of 0..250 and a right axis of 0..25 with tempLeft 125 give norm 0.5 and
                        // rorRight 12.5.
                        double norm = (tempLeft - ax1.MinValue) / range1; // 0..1 vertical position within first axis
                        // Clamping keeps the mapped value inside the right axis range when the
                        // cursor is beyond the left axis limits.
                        if (norm < 0) norm = 0; if (norm > 1) norm = 1;
                        rorRight = ax2.MinValue + norm * range2;          // map to RoR axis at same vertical position
                    }
                }

                // rorRight is still NaN here when there are fewer than two Y axes or an axis span
                // is zero or negative; in that case 200 °C would show as 20.00.
                if (double.IsNaN(rorRight))
                {
                    // Fallback: rough conversion (~10°C span -> 1.0 °C/min)
                    rorRight = tempLeft / 10.0;
                }
            }
            catch
            {
                rorRight = tempLeft / 10.0; // best-effort fallback
            }

            // Math.Round with no mode rounds halves to even, so 92.5 shows as 92°C and 93.5 as
            // 94°C.
            _lblBT.Text = $"{Math.Round(tempLeft)}°C";
            _lblBTBox.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Canvas.SetLeft(_lblBTBox, 2); // small left margin, not the canvas edge
            Canvas.SetTop(_lblBTBox, pCanvas.Y - _lblBTBox.DesiredSize.Height / 2);

            // 6') ROR (right) in °C/min
            _lblROR.Text = $"{rorRight:F2} °C/min";
            _lblRORBox.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            // Right-aligns the box 2 units inside the right edge, using the width just measured.
            Canvas.SetLeft(_lblRORBox, w - _lblRORBox.DesiredSize.Width - 2); // small right margin
            Canvas.SetTop(_lblRORBox, pCanvas.Y - _lblRORBox.DesiredSize.Height / 2);

            // 7) SNAP TIP near nearest curve
            double xData = data.X;

            // Try each series for a sample at xData
            double? btV = null, etV = null, rorV = null;
            // BT
            var btVals = SerBT?.Values as ChartValues<ObservablePoint>;
            var btbVals = SerBTb?.Values as ChartValues<ObservablePoint>;
            // The first series is sampled when it has points. The second is used only when the
            // first is null, holds another value type, or is empty, and the same choice is made
            // for ET and RoR below.
            if (btVals != null && btVals.Count > 0) btV = SampleSeriesAtX(btVals, xData);
            else if (btbVals != null && btbVals.Count > 0) btV = SampleSeriesAtX(btbVals, xData);

            // ET
            var etVals = SerET?.Values as ChartValues<ObservablePoint>;
            var etbVals = SerETb?.Values as ChartValues<ObservablePoint>;
            if (etVals != null && etVals.Count > 0) etV = SampleSeriesAtX(etVals, xData);
            else if (etbVals != null && etbVals.Count > 0) etV = SampleSeriesAtX(etbVals, xData);

            // RoR
            var rorVals = SerROR?.Values as ChartValues<ObservablePoint>;
            var rorbVals = SerRORb?.Values as ChartValues<ObservablePoint>;
            if (rorVals != null && rorVals.Count > 0) rorV = SampleSeriesAtX(rorVals, xData);
            else if (rorbVals != null && rorbVals.Count > 0) rorV = SampleSeriesAtX(rorbVals, xData);

            // robust vertical mapping for RoR at this X
            double rorOnLeftScale = double.NaN;
            try
            {
                if (Mychart.AxisY != null && Mychart.AxisY.Count > 1)
                {
                    var axLeft = Mychart.AxisY[0];
                    var axRight = Mychart.AxisY[1];
                    double rng1 = axLeft.MaxValue - axLeft.MinValue;
                    double rng2 = axRight.MaxValue - axRight.MinValue;
                    if (rng1 > 0 && rng2 > 0)
                    {
                        double n = (tempLeft - axLeft.MinValue) / rng1;
                        if (n < 0) n = 0; if (n > 1) n = 1;
                        // This repeats the mapping used for the right label in its own try block,
                        // so a failure here only disables RoR snapping.
                        rorOnLeftScale = axRight.MinValue + n * rng2; // where RoR curve would be vertically at this X
                    }
                }
            }
            catch { rorOnLeftScale = double.NaN; }

            // find nearest value across series (with small thresholds)
            string curveName = null;
            double curveVal = double.NaN;
            // best starts at MaxValue, so the first curve that passes its threshold is always
            // taken.
            double best = double.MaxValue;

            // BT qualifies when it is within 3 of the cursor Y. ET then replaces it only if
            // strictly closer, so BT wins a tie.
            if (btV != null && Math.Abs(btV.Value - data.Y) < 3) { best = Math.Abs(btV.Value - data.Y); curveName = "BT"; curveVal = btV.Value; }
            if (etV != null && Math.Abs(etV.Value - data.Y) < 3) { if (Math.Abs(etV.Value - data.Y) < best) { best = Math.Abs(etV.Value - data.Y); curveName = "ET"; curveVal = etV.Value; } }
            if (rorV != null && !double.IsNaN(rorOnLeftScale))
            {
                // RoR is compared on its own axis against the cursor's mapped RoR value, and it
                // must be within 1.0 and closer than any temperature candidate. For example, BT
                // off by 2 and RoR off by 0.5 picks RoR.
                double dRor = Math.Abs(rorV.Value - rorOnLeftScale);
                if (dRor < 1.0 && dRor < best) { best = dRor; curveName = "RoR"; curveVal = rorV.Value; }
            }

            if (curveName == null)
            {
                // The tip box is created only on the first hit, so before that there is nothing to
                // hide.
                if (_snapTipBox != null) _snapTipBox.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (_snapTipBox == null)
                {
                    // same title-bar colour as the crosshair labels
                    var _snapTitleBarBg = (SolidColorBrush)new BrushConverter().ConvertFrom("#E27C32");
                    _snapTipText = new TextBlock { Foreground = Brushes.White, FontSize = 11, FontWeight = FontWeights.SemiBold };
                    _snapTipBox = new Border { Background = _snapTitleBarBg, CornerRadius = new CornerRadius(6), Padding = new Thickness(6, 2, 6, 2), Child = _snapTipText, SnapsToDevicePixels = true };
                    CrosshairCanvas.Children.Add(_snapTipBox);
                }
                _snapTipBox.Visibility = Visibility.Visible;

                // RoR in °C/min with two decimals, temperatures in °C with one
                if (curveName == "RoR")
                    _snapTipText.Text = $"RoR {curveVal:F2} °C/min";
                else
                    _snapTipText.Text = $"{curveName} {curveVal:0.#}°C";

                _snapTipBox.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

                // Place it near the mouse, clamped to chart area
                double sx = pCanvas.X + 8;
                // By default the tip sits 8 units right of and 4 units above the cursor.
                double sy = pCanvas.Y - _snapTipBox.DesiredSize.Height - 4;

                // If the tip would overflow the right edge, it flips to the left of the cursor.
                // For example, with a cursor X of 390, a canvas width of 400 and a tip width of
                // 80, 398 + 80 exceeds 400, so sx becomes 302.
                if (sx + _snapTipBox.DesiredSize.Width > w)
                    sx = pCanvas.X - _snapTipBox.DesiredSize.Width - 8;

                if (sx < 0) sx = 0;
                // Near the top the tip drops below the cursor instead, and the bottom clamp after
                // it keeps it inside the canvas height.
                if (sy < 0) sy = pCanvas.Y + 4;
                if (sy + _snapTipBox.DesiredSize.Height > h)
                    sy = h - _snapTipBox.DesiredSize.Height;

                Canvas.SetLeft(_snapTipBox, sx);
                Canvas.SetTop(_snapTipBox, sy);

            }
        }
    }
}
