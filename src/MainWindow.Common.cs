/*
 * Handles several main-window jobs: writing the settings file, capturing a screenshot of the
 * active window, hiding header panels on narrow widths, loading the notification texts, blinking
 * the button for the current guidance step, parsing numbers, finding CSV columns, switching the
 * theme, opening a roast log, and turning loaded curves into background reference curves.
 * SaveSettings picks the target path and hands the whole clsSetAll to SaveSettingsFile, which
 * turns it into one text file. LoadNotifList fills the MyNotifs field. TimerBlink_Tick reads
 * Notif_Step on each tick. ConvertCsvToBackground moves data from the foreground series (SerBT,
 * SerET, SerROR) into the background series (SerBTb, SerETb, SerRORb).
 */
using LiveCharts;
using LiveCharts.Defaults;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Application = System.Windows.Application; // hindari ambigu MessageBox

namespace DORVOLOR
{
  public partial class MainWindow : Window
  {
    /// <summary>
    /// Builds the whole file in memory as one "Key=value" line per setting, each ending in CRLF,
    /// then writes it in a single call that replaces any existing file. List entries (inputs, extra
    /// inputs, analog, digital, buttons) take one line per item, with fields joined by '#' in a
    /// fixed order. A reader must split in that same order.
    /// </summary>
    public void SaveSettingsFile(clsSetAll setAll, string sfile)
    {
      try
      {
        string status = "";

        status = status + "Machine=" + setAll.SetMachine + "\r\n";
        status = status + "ModType=" + setAll.SetModbus.ModType + "\r\n";
        status = status + "ComPort=" + setAll.SetModbus.ComPort + "\r\n";
        status = status + "Baudrate=" + setAll.SetModbus.Baudrate + "\r\n";
        status = status + "Parity=" + setAll.SetModbus.Parity + "\r\n";
        status = status + "Databits=" + setAll.SetModbus.Databits + "\r\n";
        status = status + "Stopbits=" + setAll.SetModbus.Stopbits + "\r\n";
        status = status + "ModTcpIp=" + setAll.SetModbus.TcpIP + "\r\n";
        status = status + "ModTcpPort=" + setAll.SetModbus.TcpPort + "\r\n";
        status = status + "Timeout=" + setAll.SetModbus.Timeout + "\r\n";

        status = status + "HttpIp=" + setAll.SetHttp.IP + "\r\n";
        status = status + "HttpUser=" + setAll.SetHttp.User + "\r\n";
        status = status + "HttpPass=" + setAll.SetHttp.Pass + "\r\n";


        // One line per input, in list order, for example
        // "Input=slave#register#function#divider#mode#decode#command". An empty list writes no
        // Input lines.
        foreach (var si in setAll.SetInputs)
        {
          status = status + "Input=" + si.Slave + "#" + si.Register + "#" + si.Function + "#" + si.Divider + "#" + si.Mode + "#" + si.Decode + "#" + si.Command + "\r\n";
        }

        foreach (var si in setAll.SetExtraInputs)
        {
          status = status + "ExtraInput=" + si.Enable.ToString() + "#" + si.Label + "#" + si.Slave + "#" + si.Register + "#" + si.Divider + "#" + si.Command + "\r\n";
        }

        foreach (var sa in setAll.SetAnaWrites)
        {
          status = status + "Analog=" + sa.Enable.ToString() + "#" + sa.Label + "#" + sa.Action + "#" + sa.Scala + "#" + sa.Command + "#" + sa.Status + "#" + sa.Offset + "#" + sa.Factor + "#" + sa.Min + "#" + sa.Max + "\r\n";
        }

        foreach (var sd in setAll.SetDigWrites)
        {
          // Only the two Digital command strings have CR and LF removed, so a multi-line command
          // still fits on one line. Other fields are written exactly as they are.
          status = status + "Digital=" + sd.Enable.ToString() + "#" + sd.Label + "#" + sd.CommandOn.Replace("\r", "").Replace("\n", "") + "#" + sd.CommandOff.Replace("\r", "").Replace("\n", "") + "#" + sd.Status + "#" + sd.ValOn + "#" + sd.ValOff + "\r\n";
        }

        foreach (var sb in setAll.SetButtons)
        {
          status = status + "Button=" + sb.Enable.ToString() + "#" + sb.Label + "#" + sb.Command + "\r\n";
        }

        // ToString uses the current culture, so a fractional value can be written with ',' or '.'
        // depending on the machine. String2Float and String2Double below accept either separator.
        status = status + "PrefDryend=" + setAll.SetRoastPref.PrefDryend.ToString() + "\r\n";
        status = status + "PrefCrack1=" + setAll.SetRoastPref.PrefCrack1.ToString() + "\r\n";
        status = status + "PrefCrack2=" + setAll.SetRoastPref.PrefCrack2.ToString() + "\r\n";
        status = status + "PrefInitCoolend=" + setAll.SetRoastPref.PrefInitCoolend.ToString() + "\r\n";
        status = status + "PrefCoolend=" + setAll.SetRoastPref.PrefCoolend.ToString() + "\r\n";
        status = status + "PrefDecCharge=" + setAll.SetRoastPref.PrefDecCharge.ToString() + "\r\n";
        status = status + "PrefDecChargeTime=" + setAll.SetRoastPref.PrefDecChargeTime.ToString() + "\r\n";
        status = status + "PrefDecDrop=" + setAll.SetRoastPref.PrefDecDrop.ToString() + "\r\n";
        status = status + "PrefDecDropTime=" + setAll.SetRoastPref.PrefDecDropTime.ToString() + "\r\n";
        status = status + "MarkCharge=" + setAll.SetRoastPref.MarkCharge.ToString() + "\r\n";
        status = status + "MarkDryend=" + setAll.SetRoastPref.MarkDryend.ToString() + "\r\n";
        status = status + "MarkCrack1=" + setAll.SetRoastPref.MarkCrack1.ToString() + "\r\n";
        status = status + "MarkCrack2=" + setAll.SetRoastPref.MarkCrack2.ToString() + "\r\n";
        status = status + "MarkDrop=" + setAll.SetRoastPref.MarkDrop.ToString() + "\r\n";
        status = status + "MarkCoolend=" + setAll.SetRoastPref.MarkCoolend.ToString() + "\r\n";
        status = status + "RORDelta=" + setAll.SetRoastPref.ROR_Delta.ToString() + "\r\n";
        status = status + "RORTime=" + setAll.SetRoastPref.ROR_Time.ToString() + "\r\n";
        status = status + "RORSmoothSec=" + setAll.SetRoastPref.ROR_SmoothSec.ToString() + "\r\n";
        status = status + "RORSlewPerSec=" + setAll.SetRoastPref.ROR_SlewPerSec.ToString() + "\r\n";
        status = status + "RORDeltaSpanSec=" + setAll.SetRoastPref.ROR_DeltaSpanSec.ToString() + "\r\n";

        status = status + "BlinkBtn=" + setAll.Set_BlinkBtn.ToString() + "\r\n";
        status = status + "AiPredict=" + setAll.Set_AiPredict.ToString() + "\r\n";
        status = status + "PredCursor=" + setAll.Set_PredCursor.ToString() + "\r\n";
        status = status + "Buzzer=" + setAll.Set_Buzzer.ToString() + "\r\n";
        status = status + "Warning=" + setAll.Set_Warning.ToString() + "\r\n";
        status = status + "BuzzerStatus=" + setAll.Set_Buzz_Status + "\r\n";
        status = status + "WarningStatus=" + setAll.Set_Warn_Status + "\r\n";


        // Save to file 

        File.WriteAllText(sfile, status);
      }
      catch (Exception exSave)
      {
        // Any failure, including one while building the text, is shown to the user and not
        // rethrown, so the caller cannot tell that the save failed.
        MessageBox.Show("Error Save to file! " + exSave.Message);
      }
    }

    /// <summary>
    /// Chooses which Settings.txt to overwrite and delegates the writing to SaveSettingsFile.
    /// </summary>
    public void SaveSettings(clsSetAll setAll)
    {
      try
      {
        string sfile = System.AppDomain.CurrentDomain.BaseDirectory + @"\Settings.txt";
        string sfile2 = @"C:" + @"\Dorvolor\" + "Settings.txt";

        // Prefer external settings path if the file exists there; otherwise create one next to EXE
        string targetPath = sfile;
        // The external path is used only if a file already exists there. This method never creates
        // that folder or file, so a fresh install saves next to the executable.
        if (System.IO.File.Exists(sfile2)) targetPath = sfile2;

        SaveSettingsFile(setAll, targetPath);
      }
      catch (Exception exSave)
      {
        MessageBox.Show("Error Save to file! " + exSave.Message);
      }
    }


    /// <summary>
    /// Renders the active window into a 96 DPI bitmap the size of the window, adds it as a frame to
    /// the shared png encoder field, then opens a CaptureWindow.
    /// </summary>
    private void btnCapture_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // Single throws when no window is active or more than one is, for example when the click
        // arrives while another window has focus. The empty catch below swallows that, and then
        // nothing is captured.
        var window = Application.Current.Windows.OfType<Window>().Single(x => x.IsActive);
        var rtb = new RenderTargetBitmap((int)window.ActualWidth, (int)window.ActualHeight, 96, 96, PixelFormats.Pbgra32);
        rtb.Render(window);
        // The encoder is created once and reused, so each click appends another frame to the same
        // encoder.
        if (png == null) png = new PngBitmapEncoder();
        png.Frames.Add(BitmapFrame.Create(rtb));
        CaptureWindow cw = new CaptureWindow();
        cw.Show();
      }
      catch (Exception ex) { ex.ToString(); }
    }


    private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      var W = e.NewSize.Width;
      // Below 1124 pixels of width the link and logo panels collapse. For example, 1100 hides both
      // and 1124 shows both again.
      if (W < 1124)
      {
        pnlLinks.Visibility = Visibility.Collapsed;
        pnlLogo.Visibility = Visibility.Collapsed;
      }
      else
      {
        pnlLinks.Visibility = Visibility.Visible;
        pnlLogo.Visibility = Visibility.Visible;
      }
    }

    private void btnAiLang_Click(object sender, RoutedEventArgs e)
    {
      // Keeps the label and Notif_Lang in step. Any label text other than "EN" switches both to
      // "EN".
      if (txtAiLang.Text == "EN") { txtAiLang.Text = "ID"; Notif_Lang = "ID"; }
      else { txtAiLang.Text = "EN"; Notif_Lang = "EN"; }
    }

    /// <summary>
    /// Reads Notifs.csv from the executable folder into MyNotifs. Rows with the same number become
    /// one clsNotif holding several EN/ID texts. A missing file throws out of this method. An empty
    /// file returns before Clear, so the existing list stays.
    /// </summary>
    private void LoadNotifList()
    {
      string sfile = AppDomain.CurrentDomain.BaseDirectory + "Notifs.csv";
      var lines = System.IO.File.ReadAllLines(sfile);
      if (lines.Length == 0) return;
      MyNotifs.Clear();

      string sno_ = "";
      char delimiterChar = ','; // default fallback

      foreach (var sline in lines)
      {
        // A header line starting with "NO." is skipped. "NO.;" switches the delimiter to ';' for
        // the lines that follow, so the header must come before the data rows.
        if (sline.ToUpper().StartsWith("NO."))
        {
          // detect delimiter from header
          if (sline.ToUpper().StartsWith("NO.;"))
            delimiterChar = ';';
          continue;
        }

        string[] cols;
        if (delimiterChar == ',')
        {
          // split only on commas outside quotes
          Regex csvSplit = new Regex(",(?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))");
          // Splits only at commas followed by an even number of quote marks, which means commas
          // outside quoted fields. For example, 1,a,"Hello, world",Halo gives four columns. The
          // quotes stay in the fields until they are stripped below.
          cols = csvSplit.Split(sline);
        }
        else
        {
          cols = sline.Split(new char[] { delimiterChar });
        }

        // Rows with fewer than four columns are ignored.
        if (cols.Length > 3)
        {
          string sno = cols[0];
          string urutan = cols[1];
          string en = cols[2].Replace("\"", "");
          string id = cols[3].Replace("\"", "");

          // A blank number column reuses the last number seen. So the rows 3,1,A,B and ,2,C,D
          // produce one notification "3" with two texts, and its Urutan comes only from the first
          // row.
          if (sno != "") sno_ = sno;

          int idx = MyNotifs.FindIndex(a => a.No == sno_);
          if (idx < 0)
          {
            clsNotif md = new clsNotif
            {
              No = sno,
              Urutan = urutan,
              Texts = new List<clsNotifText>()
            };
            clsNotifText mdT = new clsNotifText
            {
              EN = en,
              ID = id
            };
            md.Texts.Add(mdT);
            MyNotifs.Add(md);
          }
          else
          {
            clsNotifText mdT = new clsNotifText
            {
              EN = en,
              ID = id
            };
            MyNotifs[idx].Texts.Add(mdT);
          }
        }
      }
    }


    /// <summary>
    /// Maps Notif_Step to the button the user should press next. On each tick it toggles that
    /// button's opacity between 1.0 and 0.7. Steps outside 0–7 blink nothing.
    /// </summary>
    private void TimerBlink_Tick(object sender, EventArgs e)
    {
      Button btn = null;
      Button btn2 = null; // optional second button (Cracking steps)

      // Mapping step → tombol target
      switch (Notif_Step)
      {
        case 0: btn = btnConnect; break;
        case 1: btn = btnStart; break;
        case 2: btn = btnCharge; break;
        case 3: btn = btnDryEnd; break;
        case 4: btn = btnCrack1; break;
        // Step 5 blinks Crack2 and Drop together, because either one can come next.
        case 5: btn = btnCrack2; btn2 = btnDrop; break; // Crack2 + Drop
        case 6: btn = btnDrop; break;
        case 7: btn = btnStop; break;
        default: break;
      }

      // Blink utama
      if (btn != null)
      {
        btn.Opacity = (btn.Opacity == 1.0) ? 0.7 : 1.0;
      }

      // Blink tombol ke-2 untuk step cracking
      if (btn2 != null)
      {
        btn2.Opacity = (btn2.Opacity == 1.0) ? 0.7 : 1.0;
      }
    }


    /// <summary>
    /// Returns -1 for null or empty input and 0 when parsing fails, so the caller cannot tell these
    /// from real values of -1 or 0. Both '.' and ',' are rewritten to the current culture's decimal
    /// separator before parsing. For example, "12.5" on a ',' culture becomes "12,5" and parses to
    /// 12.5.
    /// </summary>
    float String2Float(string sval)
    {
      if (sval == null || sval == "") return -1;
      float nval = 0;
      try
      {
        // Convert.ToChar throws if the culture's separator is longer than one character. That case
        // ends in the catch and returns 0.
        var sep = Convert.ToChar(System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator);
        if (sep == ',') sval = sval.Replace('.', ',');
        else if (sep == '.') sval = sval.Replace(',', '.');
        nval = float.Parse(sval);
      }
      catch { }
      return nval;
    }

    /// <summary>
    /// Same rules as String2Float but returns a double: -1 for null or empty input, 0 on a parse
    /// failure, and either separator accepted.
    /// </summary>
    double String2Double(string sval)
    {
      if (sval == null || sval == "") return -1;
      double nval = 0;
      try
      {
        var sep = Convert.ToChar(System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator);
        if (sep == ',') sval = sval.Replace('.', ',');
        else if (sep == '.') sval = sval.Replace(',', '.');

        nval = double.Parse(sval);
      }
      catch { }
      return nval;
    }

    /// <summary>
    /// Returns the index of the first column whose trimmed, lower-cased header equals or contains
    /// any candidate. Column order wins over candidate order. For example, headers ["Time","BT
    /// (C)"] with candidate "bt" give 1. Null cols or no match gives -1.
    /// </summary>
    internal static int FindCol(string[] cols, params string[] candidates)
    {
      if (cols == null) return -1;
      for (int i = 0; i < cols.Length; i++)
      {
        string c = (cols[i] ?? "").Trim();
        string cl = c.ToLowerInvariant();

        foreach (string cand in candidates)
        {
          string candl = cand.ToLowerInvariant();

          // exact match atau mengandung kandidat
          if (cl == candl || cl.Contains(candl)) return i;
        }
      }
      return -1;
    }


    /// <summary>
    /// Fires once: the timer stops itself, then runs the cool-end handler with null sender and
    /// args, so that handler must not use them.
    /// </summary>
    private void TimerCoolend_Tick(object sender, EventArgs e)
    {
      TimerCoolend.Stop();
      btnCoolEnd_Click(null, null);
    }

    /// <summary>
    /// Sliders 1 to 4 map to SetAnaWrites indexes 0 to 3, so that list needs at least four entries.
    /// On release, the drag flag is cleared and the mouse-up flag is raised for that analog output.
    /// </summary>
    private void sldAna1_PreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
      SetAnaWrites[0].bClicked = false;
      SetAnaWrites[0].bMouseUp = true;
    }

    private void sldAna2_PreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
      SetAnaWrites[1].bClicked = false;
      SetAnaWrites[1].bMouseUp = true;
    }

    private void sldAna3_PreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
      SetAnaWrites[2].bClicked = false;
      SetAnaWrites[2].bMouseUp = true;
    }

    private void sldAna4_PreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
      SetAnaWrites[3].bClicked = false;
      SetAnaWrites[3].bMouseUp = true;
    }

    /// <summary>
    /// Both toggle events go to SetTheme, which reads the toggle's current state itself.
    /// </summary>
    private void Toggle_Checked(object sender, RoutedEventArgs e)
    {
      SetTheme();
    }

    private void Toggle_Unchecked(object sender, RoutedEventArgs e)
    {
      SetTheme();
    }

    /// <summary>
    /// Dark applies only when IsChecked is true; false or null gives light. The theme is stored in
    /// settings, the translucent brushes, logo text colour and chart separators are restyled, and
    /// then App.SetTheme is called and the settings are saved, so the choice persists across
    /// restarts.
    /// </summary>
    private void SetTheme()
    {
      if (Toggle.IsChecked == true)
      {
        Properties.Settings.Default.Theme = BaseTheme.Dark;

        // Top-to-bottom gradient with alpha between 25 and 35 out of 255, so the chart behind the
        // panel stays visible.
        LinearGradientBrush glassGradient = new LinearGradientBrush();
        glassGradient.StartPoint = new Point(0, 0);
        glassGradient.EndPoint = new Point(0, 1);
        glassGradient.GradientStops.Add(new GradientStop(Color.FromArgb(35, 10, 20, 35), 0));
        glassGradient.GradientStops.Add(new GradientStop(Color.FromArgb(30, 20, 35, 55), 0.5));
        glassGradient.GradientStops.Add(new GradientStop(Color.FromArgb(25, 10, 18, 32), 1));

        // Both chart header grids share the same brush instance.
        grdTopChart1.Background = glassGradient;
        grdTopChart2.Background = glassGradient;

        secProg.Fill = bDark;

        sepChartX.Stroke = fDark;
        sepChartY.Stroke = fDark;

        // Hardcode: make the custom logo text pure white
        try
        {
          if (txtYourLogo != null)
            txtYourLogo.Foreground = new SolidColorBrush(Color.FromRgb(240, 240, 240)); // near-white
        }
        catch { }

        if (Mychart != null)
        {
          // Only the first X and first Y axis are restyled. The count checks avoid an index error
          // when the chart has no axes yet.
          if (Mychart.AxisX.Count > 0)
          {
            Mychart.AxisX[0].Separator.Stroke = new SolidColorBrush(Color.FromArgb(60, 100, 100, 100));
            Mychart.AxisX[0].Separator.StrokeThickness = 0.125;
          }

          if (Mychart.AxisY.Count > 0)
          {
            Mychart.AxisY[0].Separator.Stroke = new SolidColorBrush(Color.FromArgb(60, 100, 100, 100));
            Mychart.AxisY[0].Separator.StrokeThickness = 0.125;
          }
        }
      }
      else
      {
        Properties.Settings.Default.Theme = BaseTheme.Light;

        LinearGradientBrush glassGradient = new LinearGradientBrush();
        glassGradient.StartPoint = new Point(0, 0);
        glassGradient.EndPoint = new Point(0, 1);
        glassGradient.GradientStops.Add(new GradientStop(Color.FromArgb(40, 255, 255, 255), 0));
        glassGradient.GradientStops.Add(new GradientStop(Color.FromArgb(35, 220, 220, 220), 0.5));
        glassGradient.GradientStops.Add(new GradientStop(Color.FromArgb(30, 180, 180, 180), 1));

        grdTopChart1.Background = glassGradient;
        grdTopChart2.Background = glassGradient;

        secProg.Fill = bLight;

        sepChartX.Stroke = fLight;
        sepChartY.Stroke = fLight;

        // Hardcode: make the custom logo text dark gray
        try
        {
          if (txtYourLogo != null)
            txtYourLogo.Foreground = new SolidColorBrush(Color.FromRgb(20, 20, 20)); // dark gray (nearly black)
        }
        catch { }

        if (Mychart != null)
        {
          if (Mychart.AxisX.Count > 0)
          {
            Mychart.AxisX[0].Separator.Stroke = new SolidColorBrush(Color.FromArgb(80, 200, 200, 200));
            Mychart.AxisX[0].Separator.StrokeThickness = 0.5;
          }

          if (Mychart.AxisY.Count > 0)
          {
            Mychart.AxisY[0].Separator.Stroke = new SolidColorBrush(Color.FromArgb(80, 200, 200, 200));
            Mychart.AxisY[0].Separator.StrokeThickness = 0.5;
          }
        }
      }

      ((App)Application.Current).SetTheme(Properties.Settings.Default.Theme);
      // Saves the settings after the application theme has been applied.
      Properties.Settings.Default.Save();
    }

    private void Window_Unloaded(object sender, RoutedEventArgs e)
    {
      // Closes the settings window together with the main window, so it is not left open.
      if (setWin != null) setWin.Close();
    }

    /// <summary>
    /// Loads a roast log into the chart and can bring this window to the front. A blank path does
    /// nothing. Load errors are shown in a message box and not rethrown.
    /// </summary>
    public void OpenRoastlogFromInventory(string path, bool bringToFront = true)
    {
      if (string.IsNullOrWhiteSpace(path)) return;

      try
      {
        // 1) Buka file log dan muat ke chart
        OpenFileLog(path);

        // 2) Taruh window ini di depan
        if (bringToFront)
        {
          // Restores a minimized window first, so that Show and Activate have something visible to
          // focus.
          if (this.WindowState == WindowState.Minimized)
            this.WindowState = WindowState.Normal;

          this.Show();
          this.Activate();

          // Paksa foreground (trik singkat)
          this.Topmost = true;
          // Setting Topmost on and then straight off raises the window above the others without
          // keeping it pinned on top.
          this.Topmost = false;
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(
          "Gagal membuka file dari Inventory/Export:\n" + ex.Message,
          "Open Roast Log",
          MessageBoxButton.OK,
          MessageBoxImage.Error
        );
      }
    }

    /// <summary>
    /// Turns the currently loaded curves into thin background reference lines and empties the
    /// foreground series, so a new roast can be drawn over the historical one.
    /// </summary>
    private void ConvertCsvToBackground()
    {
      try
      {
        // 1) Ambil data sumber — seri background kalau ada, else seri foreground
        var srcBT = (SerBTb?.Values as ChartValues<ObservablePoint>)
                  ?? (SerBT?.Values as ChartValues<ObservablePoint>);

        var srcET = (SerETb?.Values as ChartValues<ObservablePoint>)
                  ?? (SerET?.Values as ChartValues<ObservablePoint>);

        var srcROR = (SerRORb?.Values as ChartValues<ObservablePoint>)
                   ?? (SerROR?.Values as ChartValues<ObservablePoint>);

        // An existing background BT series is chosen even when it is empty. An empty or missing BT
        // source ends the method without any changes.
        if (srcBT == null || srcBT.Count == 0) return; // minimal ada BT background

        // 2) Background: BT/ET/ROR garis tipis
        double bkgThickness = 1.9;

        // Each background series gets a new ChartValues built from its source. Clearing the
        // foreground collections in step 3 therefore leaves these points in place.
        SerBTb.Values = new ChartValues<ObservablePoint>(srcBT);
        SerBTb.Stroke = BT_BG_STROKE;
        SerBTb.Fill = Brushes.Transparent;
        SerBTb.StrokeThickness = bkgThickness;
        SerBTb.PointGeometry = null;
        SerBTb.LineSmoothness = 1.0;

        // ET is optional. Without it the background ET series is set to an empty collection.
        var srcETsafe = srcET ?? new ChartValues<ObservablePoint>();
        SerETb.Values = new ChartValues<ObservablePoint>(srcETsafe);
        SerETb.Stroke = ET_BG_STROKE;
        SerETb.Fill = Brushes.Transparent;
        SerETb.StrokeThickness = bkgThickness;  // sama tipis dengan BT
        SerETb.PointGeometry = null;
        SerETb.LineSmoothness = 1.0;

        var rorTerm = new ChartValues<ObservablePoint>();

        if (srcROR != null && srcROR.Count > 0)
        {
          // Pakai ROR yang sudah berupa time-based
          rorTerm = new ChartValues<ObservablePoint>(srcROR);
        }
        else
        {
          // Fallback: hitung ROR background dari BT
          // Tidak pakai indeks sampel, jadi tetap konsisten per detik
          try
          {
            // If no ROR data exists, ROR is recomputed from BT over ROR_WINDOW_SEC. A failure
            // leaves an empty ROR curve instead of stopping the whole conversion.
            RebuildRorFromBtSeries(srcBT, rorTerm, ROR_WINDOW_SEC);
          }
          catch
          {
            rorTerm.Clear();
          }
        }

        SerRORb.Values = rorTerm;
        SerRORb.Stroke = ROR_BG_STROKE;
        SerRORb.Fill = Brushes.Transparent;
        SerRORb.StrokeThickness = bkgThickness;  // tipis juga
        SerRORb.PointGeometry = null;
        SerRORb.LineSmoothness = 1.0;            // ← smooth

        // 3) Kosongkan series foreground untuk tampilan historis
        if (SerBT?.Values is ChartValues<ObservablePoint> bt) bt.Clear();
        if (SerET?.Values is ChartValues<ObservablePoint> et) et.Clear();
        if (SerROR?.Values is ChartValues<ObservablePoint> ror) ror.Clear();

        // 4) Pastikan background tampil normal (tidak ngeblur dan terlihat jelas)
        if (Mychart != null) Mychart.Opacity = 1.0;
      }
      catch (Exception ex)
      {
        // Errors go only to debug output. Series restyled before the failure keep their changes.
        System.Diagnostics.Debug.WriteLine("ConvertCsvToBackground Error: " + ex.Message);
      }
    }

    // Ambil NILAI TEPAT di X target (vertikal). Snap ke titik terdekat di X.
    private double? SampleSeriesAtX(ChartValues<ObservablePoint> values, double xTarget)
    {
      if (values == null || values.Count == 0) return null;

      // pencarian linear, simple & aman
      int bestIdx = 0;
      // Linear nearest-X search that does not need the points sorted. Ties keep the earlier index
      // because of the strict '<'. For example, X values 0, 2, 4 with target 3 give distances 3,
      // 1, 1 and return the Y at X=2.
      double bestDx = Math.Abs(values[0].X - xTarget);
      for (int i = 1; i < values.Count; i++)
      {
        var dx = Math.Abs(values[i].X - xTarget);
        if (dx < bestDx)
        {
          bestDx = dx; bestIdx = i;
        }
      }

      return values[bestIdx].Y;
    }

    private void Mychart_MouseEnter(object sender, MouseEventArgs e)
    {
      // The crosshair layer is visible only while the pointer is over the chart.
      CrosshairCanvas.Visibility = Visibility.Visible;
    }

    private void Mychart_MouseLeave(object sender, MouseEventArgs e)
    {
      CrosshairCanvas.Visibility = Visibility.Collapsed;
    }
  }

}
