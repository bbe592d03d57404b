/*
 * Loads a saved roast log into the window's playback chart, property boxes and summary fields.
 * OpenFileLog reads the file line by line. Lines holding "=" carry $-separated Key=Value
 * properties, lines holding "$" but no "=" carry a positional property record, and any other line
 * is a semicolon or comma row. A row whose first field is "time" is a header that maps column
 * names to indexes, and later rows become clsEvent records. The events are then drawn into the BT,
 * ET, burner, damper, drum and ROR series and the event markers, up to the first Drop row. Last,
 * the file is recorded as opened and recent, and ROR is recomputed from the drawn BT points.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using LiveCharts;
using LiveCharts.Defaults;

namespace DORVOLOR
{
    public partial class MainWindow : Window
    {
        // Nama kolom burner / damper / drum di roast log (juga bentuk lama); dipakai OpenFileLog dan ConvertWindow
        internal static readonly string[] BurnerCols = {
            "NILAI SLIDER A4",
            "NILAI SLIDER BURNER",
            "NILAI SLIDER MARKING BURNER",
            "BURNER",
            "SV_BURNER",
            "BURNER(%)",
            "NILAI BURNER"
        };
        /// <summary>
        /// Header names accepted for the damper/airflow column. FindCol uses them only while
        /// c_Damper is still unset, and four of them are also matched directly in the header
        /// switch, which can overwrite the FindCol result.
        /// </summary>
        internal static readonly string[] DamperCols = {
            "NILAI SLIDER A3",
            "NILAI SLIDER DAMPER",
            "NILAI SLIDER AIRFLOW",
            "NILAI SLIDER MARKING AIRFLOW",
            "AIRFLOW",
            "DAMPER",
            "NILAI AIRFLOW",
            "NILAI DAMPER"
        };
        /// <summary>
        /// Header names accepted for the drum column. Only "NILAI SLIDER DRUM" is also matched in
        /// the header switch, so the other three names are found through FindCol alone.
        /// </summary>
        internal static readonly string[] DrumCols = {
            "NILAI SLIDER DRUM",
            "DRUM",
            "NILAI DRUM",
            "DRUM(%)"
        };

        /// <summary>
        /// Parses and displays one log file. The property boxes are filled even when no data rows
        /// are found, and the ROR rebuild at the end runs whether or not any events were drawn.
        /// Read or parse errors outside the two try blocks propagate to the caller.
        /// </summary>
        private void OpenFileLog(string sfile)
        {
            // A blank path or a file that no longer exists ends the method here, so nothing on
            // screen is changed.
            if (string.IsNullOrWhiteSpace(sfile) || !File.Exists(sfile))
            {
                System.Windows.MessageBox.Show(
                    "File recent tidak ditemukan (mungkin sudah dipindah/terhapus).\nItem akan dihapus dari daftar Recent.",
                    "File tidak ditemukan",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Exclamation
                );
                // Drops the stale path so the next open of the Recent list no longer offers it.
                RemoveRecentAndRefresh(sfile);
                return;
            }
            // Every property starts empty, so a key missing from this file blanks its text box
            // instead of leaving the value from a previously opened log.
            string Dates = ""; string Batch = ""; string Beans = ""; string Crops = ""; string Weights = ""; string Volumes = ""; string Densitys = ""; string Moistures = "";
            string Colors = ""; string Organizations = ""; string Operators = ""; string Machines = ""; string Models = ""; string Heatings = ""; string Pressures = ""; string Speeds = ""; string Notes = "";
            // Collects one clsEvent per accepted data row, in file order; the drawing loop and
            // MyAutoEvents both read from this list.
            List<clsEvent> TheEvents = new List<clsEvent>();
            // The whole file is read at once; an I/O error here is not caught.
            string[] fileLines = File.ReadAllLines(sfile);
            if (fileLines.Length > 0)
            {
                // Column indexes stay -1 until a header row names them. Because they live outside
                // the line loop, a header must come before its data rows, and rows read earlier
                // fall back to the defaults below.
                int c_Time = -1;
                int c_BT = -1;
                int c_ET = -1;
                int c_Burner = -1;
                int c_Damper = -1;
                int c_ROR = -1;
                int c_Drum = -1;
                int e_Charge = -1;
                int e_TP = -1;
                int e_DryEnd = -1;
                int e_1Crack = -1;
                int e_2Crack = -1;
                int e_Drop = -1;
                int e_CoolEnd = -1;
                foreach (string s in fileLines)
                {
                    // The "=" test comes first, so any line containing "=" is handled as
                    // properties even if it also holds commas or semicolons.
                    if (s.Contains("="))
                    {
                        // Each $-separated segment is split at its first '=' only, so a value may
                        // itself contain '='. For example, "Note=a=b" gives key "Note" and value
                        // "a=b".
                        string[] props = s.Split('$');
                        foreach (string prop in props)
                        {
                            string[] vals = prop.Split(new[] { '=' }, 2);
                            if (vals.Length > 1)
                            {
                                string pKey = vals[0];
                                string pVal = vals[1];
                                // Keys match exactly and case-sensitively; unknown keys are
                                // ignored, and a key repeated later in the file overwrites the
                                // earlier value.
                                switch (pKey)
                                {
                                    case "Date":
                                        Dates = pVal;
                                        break;
                                    case "Batch":
                                        Batch = pVal;
                                        break;
                                    case "Beans":
                                        Beans = pVal;
                                        break;
                                    case "Crop":
                                        Crops = pVal;
                                        break;
                                    case "Weight":
                                        Weights = pVal;
                                        break;
                                    case "Volume":
                                        Volumes = pVal;
                                        break;
                                    case "Density":
                                        Densitys = pVal;
                                        break;
                                    case "Moisture":
                                        Moistures = pVal;
                                        break;
                                    case "Color":
                                        Colors = pVal;
                                        break;
                                    case "Organization":
                                        Organizations = pVal;
                                        break;
                                    case "Operator":
                                        Operators = pVal;
                                        break;
                                    case "Machine":
                                        Machines = pVal;
                                        break;
                                    case "Model":
                                        Models = pVal;
                                        break;
                                    case "Heating":
                                        Heatings = pVal;
                                        break;
                                    case "Pressure":
                                        Pressures = pVal;
                                        break;
                                    case "Speed":
                                        Speeds = pVal;
                                        break;
                                    case "Note":
                                        // Restores the {r} and {n} placeholders to CR and LF, so a
                                        // multi-line note can be stored on a single line of the
                                        // file.
                                        Notes = pVal.Replace("{r}", "\r").Replace("{n}", "\n");
                                        break;
                                }
                            }
                        }
                    }
                    else if (s.Contains("$"))
                    {
                        // Positional record: it needs at least 9 fields, or the line is ignored.
                        // With 10 or more fields, index 8 is Pressure and 9 is Operator; with
                        // exactly 9, index 8 is Operator and Pressure keeps its earlier value.
                        string[] fileProps = s.Split('$');
                        if (fileProps.Length > 8)
                        {
                            Beans = fileProps[0];
                            Weights = fileProps[1];
                            Moistures = fileProps[2];
                            Densitys = fileProps[3];
                            Dates = fileProps[4];
                            Batch = fileProps[5];
                            Models = fileProps[6];
                            Speeds = fileProps[7];
                            if (fileProps.Length > 9)
                            {
                                Pressures = fileProps[8];
                                Operators = fileProps[9];
                            }
                            else
                            {
                                Operators = fileProps[8];
                            }
                        }
                    }
                    else
                    {
                        // vals stays null for a line with neither ';' nor ',', such as a blank
                        // line, and the line is then skipped.
                        string[] vals = null;
                        // A semicolon takes precedence, so a semicolon row is never split on
                        // commas even if its values contain commas.
                        if (s.Contains(";"))
                        {
                            vals = s.Split(';');
                        }
                        else if (s.Contains(","))
                        {
                            // Splits only on commas that are followed by an even number of double
                            // quotes up to the line end, that is, commas outside quoted fields.
                            // For example, 12,"1,5",3 gives 12, "1,5" and 3, with the quotes kept
                            // in the middle field.
                            Regex re = new Regex(",(?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))");
                            vals = re.Split(s);
                        }
                        // The first field is compared lower-cased but untrimmed, so " time" is not
                        // taken as a header. A later header row re-maps the indexes for the rows
                        // after it.
                        if (vals != null && vals[0].ToLower() == "time")
                        {
                            // FindCol fills a channel index only if it is still unset; the switch
                            // below can still overwrite it when a header cell matches one of its
                            // cases.
                            if (c_Burner < 0) c_Burner = FindCol(vals, BurnerCols);
                            if (c_Damper < 0) c_Damper = FindCol(vals, DamperCols);
                            if (c_Drum < 0) c_Drum = FindCol(vals, DrumCols);
                            int i = 0;
                            foreach (string val in vals)
                            {
                                // Cells are trimmed and upper-cased so the match ignores case and
                                // surrounding spaces.
                                string v = val.Trim().ToUpper();
                                switch (v)
                                {
                                    case "TIME":
                                        c_Time = i;
                                        break;
                                    case "NILAI BT":
                                        c_BT = i;
                                        break;
                                    case "NILAI ET":
                                        c_ET = i;
                                        break;
                                    case "NILAI SLIDER A4":
                                        c_Burner = i;
                                        break;
                                    case "NILAI SLIDER BURNER":
                                        c_Burner = i;
                                        break;
                                    case "NILAI SLIDER MARKING BURNER":
                                        c_Burner = i;
                                        break;
                                    case "NILAI SLIDER A3":
                                        c_Damper = i;
                                        break;
                                    case "NILAI SLIDER DAMPER":
                                        c_Damper = i;
                                        break;
                                    case "NILAI SLIDER MARKING AIRFLOW":
                                        c_Damper = i;
                                        break;
                                    case "NILAI SLIDER AIRFLOW":
                                        c_Damper = i;
                                        break;
                                    case "ROR":
                                        c_ROR = i;
                                        break;
                                    case "NILAI SLIDER DRUM":
                                        c_Drum = i;
                                        break;
                                    case "EVENT CHARGE":
                                        e_Charge = i;
                                        break;
                                    case "EVENT TP":
                                        e_TP = i;
                                        break;
                                    case "EVENT DRY END":
                                        e_DryEnd = i;
                                        break;
                                    case "EVENT 1ST CRACK":
                                        e_1Crack = i;
                                        break;
                                    case "EVENT 2ND CRACK":
                                        e_2Crack = i;
                                        break;
                                    case "EVENT DROP":
                                        e_Drop = i;
                                        break;
                                    case "EVENT COOL END":
                                        e_CoolEnd = i;
                                        break;
                                }
                                // i advances for every cell, recognised or not, so each stored
                                // index is the cell's position within vals.
                                i++;
                            }
                        }
                        else if (vals != null && vals.Length > 11)
                        {
                            // A row shorter than a mapped index throws here and is skipped by the
                            // empty catch. Unmapped columns get defaults: "00:00" for time, "-1"
                            // for readings, "" for ROR and "0" for event flags.
                            try
                            {
                                clsEvent ce = new clsEvent();
                                if (c_Time >= 0) ce.Time = vals[c_Time];
                                else ce.Time = "00:00";
                                if (c_BT >= 0) ce.Val_BT = vals[c_BT];
                                else ce.Val_BT = "-1";
                                if (c_ET >= 0) ce.Val_ET = vals[c_ET];
                                else ce.Val_ET = "-1";
                                if (c_Burner >= 0) ce.Val_Burner = vals[c_Burner];
                                else ce.Val_Burner = "-1";
                                if (c_Damper >= 0) ce.Val_Damper = vals[c_Damper];
                                else ce.Val_Damper = "-1";
                                if (c_ROR >= 0) ce.Val_ROR = vals[c_ROR];
                                else ce.Val_ROR = string.Empty;
                                if (c_Drum >= 0) ce.Val_Drum = vals[c_Drum];
                                else ce.Val_Drum = "-1";
                                if (e_Charge >= 0) ce.Ev_Charge = vals[e_Charge];
                                else ce.Ev_Charge = "0";
                                if (e_TP >= 0) ce.Ev_TP = vals[e_TP];
                                else ce.Ev_TP = "0";
                                if (e_DryEnd >= 0) ce.Ev_DryEnd = vals[e_DryEnd];
                                else ce.Ev_DryEnd = "0";
                                if (e_1Crack >= 0) ce.Ev_Crack1 = vals[e_1Crack];
                                else ce.Ev_Crack1 = "0";
                                if (e_2Crack >= 0) ce.Ev_Crack2 = vals[e_2Crack];
                                else ce.Ev_Crack2 = "0";
                                if (e_Drop >= 0) ce.Ev_Drop = vals[e_Drop];
                                else ce.Ev_Drop = "0";
                                if (e_CoolEnd >= 0) ce.Ev_CoolEnd = vals[e_CoolEnd];
                                else ce.Ev_CoolEnd = "0";
                                TheEvents.Add(ce);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                // Copies the parsed properties into the property panel; the summary boxes below
                // repeat bean, weight (with " (g)" appended), model and operator.
                txtPropDate.Text = Dates;
                txtPropBatch.Text = Batch;
                txtPropBeans.Text = Beans;
                txtPropCrop.Text = Crops;
                txtPropWeight.Text = Weights;
                txtPropVolume.Text = Volumes;
                txtPropDensity.Text = Densitys;
                txtPropMoisture.Text = Moistures;
                txtPropColor.Text = Colors;
                txtPropOrganization.Text = Organizations;
                txtPropOperator.Text = Operators;
                txtPropMachine.Text = Machines;
                txtPropModel.Text = Models;
                txtPropHeating.Text = Heatings;
                txtPropPressure.Text = Pressures;
                txtPropSpeed.Text = Speeds;
                txtPropNote.Text = Notes;
                txtSingleorigin.Text = Beans;
                txtCap.Text = Weights + " (g)";
                txtType.Text = Models;
                txtOperator.Text = Operators;
            }
            // With no accepted rows the chart is left as it was and only a message is shown,
            // though the property boxes above were already refreshed.
            if (TheEvents.Count > 0)
            {
                ResetGraphicsB();
                pnlPropb.Visibility = Visibility.Visible;
                btnShowProp.Visibility = Visibility.Visible;
                // iMx is the 1-based count of rows processed, used to delay ROR. val_Last and
                // tmp_Last set to -1 mean no BT or ET point has been drawn yet.
                int iMx = 0;
                double val_Last = -1;
                double tmp_Last = -1;
                lstBTs.Clear();
                lstETs.Clear();
                lstRORs.Clear();
                foreach (clsEvent ce in TheEvents)
                {
                    iMx++;
                    // Time must be "m:ss"; int.Parse throws on any other form, and that exception
                    // is not caught. "5:30" becomes x = 5 + 30/60 = 5.5 minutes.
                    string[] ts = ce.Time.Split(':');
                    int min = int.Parse(ts[0]);
                    int sec = int.Parse(ts[1]);
                    double xct = min + (sec / 60d);
                    double val_Curr = String2Double(ce.Val_BT);
                    double tmp_Curr = String2Double(ce.Val_ET);
                    double vVal;
                    // Equal consecutive BT readings collapse into one point whose X moves to the
                    // latest time. For example, 100 at 0, 100 at 1 and 101 at 2 give the points
                    // (1,100) and (2,101).
                    if (val_Last == -1)
                    {
                        val_Last = val_Curr;
                        SerBTb.Values.Add(new ObservablePoint(xct, val_Curr));
                    }
                    else
                    {
                        if (val_Last != val_Curr)
                        {
                            SerBTb.Values.Add(new ObservablePoint(xct, val_Curr));
                            val_Last = val_Curr;
                        }
                        else
                        {
                            ObservablePoint p = SerBTb.Values[SerBTb.Values.Count - 1] as ObservablePoint;
                            p.X = xct;
                        }
                    }
                    // ET uses the same collapsing as BT, with its own last-value tracker.
                    if (tmp_Last == -1)
                    {
                        tmp_Last = tmp_Curr;
                        SerETb.Values.Add(new ObservablePoint(xct, tmp_Curr));
                    }
                    else
                    {
                        if (tmp_Last != tmp_Curr)
                        {
                            SerETb.Values.Add(new ObservablePoint(xct, tmp_Curr));
                            tmp_Last = tmp_Curr;
                        }
                        else
                        {
                            ObservablePoint p = SerETb.Values[SerETb.Values.Count - 1] as ObservablePoint;
                            p.X = xct;
                        }
                    }
                    // A marker is filled only while its panel is still Collapsed, and filling it
                    // makes the panel Visible, so a later row flagged for the same event does not
                    // move it. The marker Y is the parsed BT of that row.
                    if (ce.Ev_Charge == "1" && pnlChargeb.Visibility == Visibility.Collapsed)
                    {
                        txtChargeTimeb.Text = ce.Time;
                        txtChargeValb.Text = ce.Val_BT + "°";
                        ValCharge = ce.Val_BT;
                        visChargeb.X = xct;
                        visChargeb.Y = val_Curr;
                        pnlChargeb.Visibility = Visibility.Visible;
                        txtChargeTemp.Text = ce.Val_BT + " (°C)";
                    }
                    if (ce.Ev_TP == "1" && pnlTPb.Visibility == Visibility.Collapsed)
                    {
                        txtTPTimeb.Text = ce.Time;
                        txtTPValb.Text = ce.Val_BT + "°";
                        visTPb.X = xct;
                        visTPb.Y = val_Curr;
                        pnlTPb.Visibility = Visibility.Visible;
                    }
                    if (ce.Ev_DryEnd == "1" && pnlDryEndb.Visibility == Visibility.Collapsed)
                    {
                        txtDryEndTimeb.Text = ce.Time;
                        txtDryEndValb.Text = ce.Val_BT + "°";
                        visDryEndb.X = xct;
                        visDryEndb.Y = val_Curr;
                        pnlDryEndb.Visibility = Visibility.Visible;
                        // Shows the ROR text stored in the file at Dry End, which is empty when
                        // the log has no ROR column.
                        txtRor1.Text = ce.Val_ROR;
                    }
                    if (ce.Ev_Crack1 == "1" && pnlCrack1b.Visibility == Visibility.Collapsed)
                    {
                        txtCrack1Timeb.Text = ce.Time;
                        txtCrack1Valb.Text = ce.Val_BT + "°";
                        visCrack1b.X = xct;
                        visCrack1b.Y = val_Curr;
                        pnlCrack1b.Visibility = Visibility.Visible;
                        txtRor2.Text = ce.Val_ROR;
                    }
                    if (ce.Ev_Crack2 == "1" && pnlCrack2b.Visibility == Visibility.Collapsed)
                    {
                        txtCrack2Timeb.Text = ce.Time;
                        txtCrack2Valb.Text = ce.Val_BT + "°";
                        visCrack2b.X = xct;
                        visCrack2b.Y = val_Curr;
                        pnlCrack2b.Visibility = Visibility.Visible;
                    }
                    if (ce.Ev_Drop == "1" && pnlDropb.Visibility == Visibility.Collapsed)
                    {
                        txtDropTimeb.Text = ce.Time;
                        txtDropValb.Text = ce.Val_BT + "°";
                        visDropb.X = xct;
                        visDropb.Y = val_Curr;
                        pnlDropb.Visibility = Visibility.Visible;
                        txtDropTemp.Text = ce.Val_BT + " (°C)";
                        txtDuration.Text = ce.Time + " (Min)";
                        // Development time is drop minus first crack, in seconds. For example,
                        // crack "9:10" (550 s) and drop "11:05" (665 s) give 115 s, shown as "1:55
                        // (Min)".
                        if (pnlCrack1b.Visibility == Visibility.Visible) // waktu development hanya bila log ini punya 1ST CRACK
                        {
                            string sFCT = txtCrack1Timeb.Text;
                            string sDRP = txtDropTimeb.Text;
                            string[] arrFCTr = sFCT.Split(':');
                            string[] arrDRP = sDRP.Split(':');
                            int tFCT = int.Parse(arrFCTr[0]) * 60 + int.Parse(arrFCTr[1]);
                            int tDRP = int.Parse(arrDRP[0]) * 60 + int.Parse(arrDRP[1]);
                            int diff = tDRP - tFCT;
                            string sMM = (diff / 60).ToString();
                            string sSS = (diff % 60).ToString("00");
                            txtDevelop.Text = sMM + ":" + sSS + " (Min)";
                        }
                        else txtDevelop.Text = "-";
                        txtRor3.Text = ce.Val_ROR;
                    }
                    // vVal keeps the parsed burner value for the plain-mode branch further down;
                    // val_Curr is no longer needed for BT, because the markers above are already
                    // placed.
                    vVal = String2Double(ce.Val_Burner);
                    val_Curr = vVal;
                    // Block mode skips blank, "-1" and negative readings. A new value is compared
                    // with the second-to-last point, so each plateau keeps a start point and an
                    // end point that slides right. For example, 10,10,10,20,20 at t0..t4 give
                    // (t0,10), (t2,10), (t3,20), (t4,20).
                    if (burnerBlock >= 0)
                    {
                        string s = ce.Val_Burner;
                        if (!string.IsNullOrWhiteSpace(s) && s != "-1")
                        {
                            double valB = String2Double(s);
                            if (valB >= 0)
                            {
                                double xval = xct;
                                if (SerBurnerb.Values.Count > 1)
                                {
                                    ObservablePoint pB0 = (ObservablePoint)SerBurnerb.Values[SerBurnerb.Values.Count - 1];
                                    ObservablePoint pB1 = (ObservablePoint)SerBurnerb.Values[SerBurnerb.Values.Count - 2];
                                    if (pB1.Y != valB) SerBurnerb.Values.Add(new ObservablePoint(xval, valB));
                                    else pB0.X = xval;
                                }
                                else
                                {
                                    SerBurnerb.Values.Add(new ObservablePoint(xval, valB));
                                }
                            }
                        }
                    }
                    // Damper block mode follows the same filtering and two-point plateau rule as
                    // the burner above.
                    if (damperBlock >= 0)
                    {
                        string s = ce.Val_Damper;
                        if (!string.IsNullOrWhiteSpace(s) && s != "-1")
                        {
                            double valD = String2Double(s);
                            if (valD >= 0)
                            {
                                double xval = xct;
                                if (SerDamperb.Values.Count > 1)
                                {
                                    ObservablePoint pD0 = (ObservablePoint)SerDamperb.Values[SerDamperb.Values.Count - 1];
                                    ObservablePoint pD1 = (ObservablePoint)SerDamperb.Values[SerDamperb.Values.Count - 2];
                                    if (pD1.Y != valD) SerDamperb.Values.Add(new ObservablePoint(xval, valD));
                                    else pD0.X = xval;
                                }
                                else
                                {
                                    SerDamperb.Values.Add(new ObservablePoint(xval, valD));
                                }
                            }
                        }
                    }
                    // Drum block mode follows the same filtering and two-point plateau rule as the
                    // burner above.
                    if (drumBlock >= 0)
                    {
                        string s = ce.Val_Drum;
                        if (!string.IsNullOrWhiteSpace(s) && s != "-1")
                        {
                            double valR = String2Double(s);
                            if (valR >= 0)
                            {
                                double xval = xct;
                                if (SerDrumb.Values.Count > 1)
                                {
                                    ObservablePoint pR0 = (ObservablePoint)SerDrumb.Values[SerDrumb.Values.Count - 1];
                                    ObservablePoint pR1 = (ObservablePoint)SerDrumb.Values[SerDrumb.Values.Count - 2];
                                    if (pR1.Y != valR) SerDrumb.Values.Add(new ObservablePoint(xval, valR));
                                    else pR0.X = xval;
                                }
                                else
                                {
                                    SerDrumb.Values.Add(new ObservablePoint(xval, valR));
                                }
                            }
                        }
                    }
                    // In plain burner mode every row adds one point, with no collapsing and no
                    // filtering of -1 values.
                    if (burnerBlock < 0) // blok biasa hanya untuk kanal yang tidak digambar bloknya sendiri di atas
                    {
                        SerBurnerb.Values.Add(new ObservablePoint(xct, vVal));
                    }
                    // Plain damper mode collapses plateaus like block mode but does not skip -1 or
                    // negative values.
                    if (damperBlock < 0)
                    {
                        vVal = String2Double(ce.Val_Damper);
                        val_Curr = vVal;
                        if (SerDamperb.Values.Count > 1)
                        {
                            ObservablePoint p = (ObservablePoint)SerDamperb.Values[SerDamperb.Values.Count - 1];
                            ObservablePoint p1 = (ObservablePoint)SerDamperb.Values[SerDamperb.Values.Count - 2];
                            if (p1.Y != val_Curr) SerDamperb.Values.Add(new ObservablePoint(xct, val_Curr));
                            else p.X = xct;
                        }
                        else
                        {
                            SerDamperb.Values.Add(new ObservablePoint(xct, val_Curr));
                        }
                    }
                    // Plain drum mode collapses plateaus like block mode but does not skip -1 or
                    // negative values.
                    if (drumBlock < 0)
                    {
                        vVal = String2Double(ce.Val_Drum);
                        val_Curr = vVal;
                        if (SerDrumb.Values.Count > 1)
                        {
                            ObservablePoint p = (ObservablePoint)SerDrumb.Values[SerDrumb.Values.Count - 1];
                            ObservablePoint p1 = (ObservablePoint)SerDrumb.Values[SerDrumb.Values.Count - 2];
                            if (p1.Y != val_Curr) SerDrumb.Values.Add(new ObservablePoint(xct, val_Curr));
                            else p.X = xct;
                        }
                        else
                        {
                            SerDrumb.Values.Add(new ObservablePoint(xct, val_Curr));
                        }
                    }
                    // lstBTs is a sliding window of raw BT readings, cleared above. The ROR series
                    // gets a 0 point at the first row's time so that it starts at the same x as
                    // BT.
                    vVal = String2Double(ce.Val_BT);
                    lstBTs.Add(vVal);
                    if (SerRORb.Values.Count == 0)
                    {
                        SerRORb.Values.Add(new ObservablePoint(xct, 0d));
                    }
                    // Once ROR_Time rows are in, each raw ROR is (current BT − oldest BT in the
                    // window) / ROR_Delta, and the oldest entry is then removed. The plotted value
                    // averages the last ROR_Time raw RORs. With ROR_Time = 3, the first raw ROR
                    // comes at row 3 and the first plotted point at row 5.
                    if (iMx >= SetRoastPref.ROR_Time)
                    {
                        double BT_1 = lstBTs[0];
                        double BT_2 = vVal;
                        double my_ror = (BT_2 - BT_1) / SetRoastPref.ROR_Delta;
                        lstRORs.Add(my_ror);
                        if (lstRORs.Count >= SetRoastPref.ROR_Time)
                        {
                            my_ror = lstRORs.Average();
                            SerRORb.Values.Add(new ObservablePoint(xct, my_ror));
                            lstRORs.RemoveAt(0);
                        }
                        lstBTs.RemoveAt(0);
                    }
                    // Rows after the first Drop row are not drawn, though they remain in
                    // TheEvents.
                    if (ce.Ev_Drop == "1")
                    {
                        break;
                    }
                }
                // MyAutoEvents receives every parsed row, including any after Drop; its first
                // entry is read further down.
                MyAutoEvents = TheEvents;
                pnlChargeb.Opacity = 1;
                pnlTPb.Opacity = 1;
                pnlDryEndb.Opacity = 1;
                pnlCrack1b.Opacity = 1;
                pnlCrack2b.Opacity = 1;
                pnlDropb.Opacity = 1;
                pnlEndCoolb.Opacity = 1;
                SerBTb.Stroke = BT_STROKE;
                SerETb.Stroke = ET_STROKE;
                SerRORb.Stroke = ROR_STROKE;
                // Series get a 10% fill of their stroke color when bStarted is false, and no fill
                // when it is true.
                if (!bStarted)
                {
                    SerBTb.Fill = new SolidColorBrush(BT_STROKE.Color) { Opacity = .1 };
                    SerETb.Fill = new SolidColorBrush(ET_STROKE.Color) { Opacity = .1 };
                    SerRORb.Fill = new SolidColorBrush(ROR_STROKE.Color) { Opacity = .1 };
                }
                else
                {
                    SerBTb.Fill = Brushes.Transparent;
                    SerETb.Fill = Brushes.Transparent;
                    SerRORb.Fill = Brushes.Transparent;
                }
                SerBurnerb.Stroke = Brushes.Red;
                SerBurnerb.AlternativeStroke = Brushes.Red;
                SerBurnerb.PointForeground = Brushes.Red;
                SerDamperb.Stroke = Brushes.Green;
                SerDamperb.AlternativeStroke = Brushes.Green;
                SerDamperb.PointForeground = Brushes.Green;
                SerDrumb.Stroke = Brushes.Green;
                SerDrumb.AlternativeStroke = Brushes.Green;
                SerDrumb.PointForeground = Brushes.Green;
                CalcRatio(true);
                FileOpened = sfile;
                // Auto events can be enabled only while bConnected is set.
                if (bConnected) btnAutoEvents.IsEnabled = true;
                AddRecentFiles(sfile);
                if (bConnected)
                {
                    // Index 0 exists because this block runs only when TheEvents has rows. Each
                    // slider is set from the first row only when its panel is visible with the
                    // expected label and the stored text differs from what is currently shown.
                    clsEvent firstEvent = MyAutoEvents[0];
                    if (firstEvent.Val_BT != txtBT.Text)
                    {
                        if (pnlAna2.Visibility == Visibility.Visible && lblAna2.Text == "PID-BT")
                        {
                            sldAna2.Value = String2Double(firstEvent.Val_BT);
                        }
                    }
                    if (pnlAna4.Visibility == Visibility.Visible && lblAna4.Text == "BURNER")
                    {
                        if (firstEvent.Val_Burner != txtAna4.Text)
                            sldAna4.Value = String2Double(firstEvent.Val_Burner);
                    }
                    if (pnlAna3.Visibility == Visibility.Visible && lblAna3.Text == "DAMPER")
                    {
                        if (firstEvent.Val_Damper != txtAna3.Text)
                            sldAna3.Value = String2Double(firstEvent.Val_Damper);
                    }
                }
                SetChart2Back();
            }
            else
            {
                System.Windows.MessageBox.Show("Empty Data in File !");
            }
            // === ROR REBUILD (single-source saat BUKA FILE) ===
            try
            {
                // This runs after either branch above, so it also runs when the file held no rows.
                // The BT points passed in are the collapsed ones, cut off at Drop. If either
                // Values collection is not a ChartValues<ObservablePoint>, the cast passes null.
                if (SerBTb != null && SerBTb.Values != null)
                {
                    // Supplies an empty collection so the rebuild has a target to write into.
                    if (SerRORb == null || SerRORb.Values == null)
                        SerRORb.Values = new ChartValues<ObservablePoint>();

                    RebuildRorFromBtSeries(
                        SerBTb.Values as ChartValues<ObservablePoint>,
                        SerRORb.Values as ChartValues<ObservablePoint>,
                        ROR_WINDOW_SEC
                    );
                }
            }
            catch
            {
                // abaikan bila parsing XY gagal
            }
        }

    }
}
