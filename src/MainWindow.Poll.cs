/*
 * Polls a device once per call to refresh the in-memory input and status lists, then sends any
 * writes the UI has queued. When SetModbus.ModType is "HTTP", it fetches /status and splits the
 * JSON text by hand into key:value pairs. Each key, prefixed with "/status:", is matched against
 * the configured Command or Status strings. Any other mode reads Modbus registers entry by entry,
 * sends the queued writes, and then reads back status registers for the analog and digital write
 * entries. Both paths share the ReqWrite, SkipStatus and StatusChanged flags with the UI, plus the
 * bBuzzer, bWarning, ltx and lrx fields.
 */
using System;
using System.ComponentModel;
using RestSharp;

namespace DORVOLOR
{
    public partial class MainWindow : System.Windows.Window
    {

        /// <summary>
        /// The DoWorkEventArgs signature matches a BackgroundWorker DoWork handler, and e is never
        /// used.
        /// </summary>
        private void BwPoll_DoWork(object sender, DoWorkEventArgs e)
        {
            // Only the exact text "HTTP" selects the REST path; any other value, including null,
            // falls through to Modbus.
            if (SetModbus.ModType == "HTTP")
            {
                try
                {
                    // The relative path "/status" is resolved against the base address configured
                    // in restClient.
                    RestRequest restRequest = new RestRequest("/status");
                    RestResponse restResponse = restClient.Execute(restRequest);

                    if (restResponse != null && restResponse.Content != null)
                    {
                        string content = restResponse.Content;
                        // Braces and quotes are stripped and the text is split on commas, so
                        // {"temp":23.5,"buzz":true} yields "temp:23.5" and "buzz:true"; only
                        // strF[1] is kept, so a value like "12:30" becomes "12".
                        string[] strArr = content.Replace("{", "").Replace("}", "").Replace("\"", "").Split(',');

                        foreach (string strVal in strArr)
                        {
                            string[] strF = strVal.Split(':');
                            // Fragments without a colon are skipped, so empty content produces one
                            // empty fragment and changes nothing.
                            if (strF.Length > 1)
                            {
                                string skey = strF[0].Trim();
                                string sval = strF[1].Trim();

                                // Configured Command and Status strings include the resource path,
                                // so the key "temp" matches "/status:temp".
                                string skey_ = "/status:" + skey;

                                // One key can update an entry in several lists at once; FindIndex
                                // returns only the first match in each list.
                                int idx = SetInputs.FindIndex(a => a.Command == skey_);
                                if (idx >= 0)
                                {
                                    SetInputs[idx].Value = sval;
                                }

                                idx = SetExtraInputs.FindIndex(a => a.Command == skey_);
                                if (idx >= 0)
                                {
                                    SetExtraInputs[idx].Value = sval;
                                }

                                idx = SetDigWrites.FindIndex(a => a.Status == skey_);
                                if (idx >= 0)
                                {
                                    // The comparison is exact text, so "1.0" does not match a
                                    // ValOn of "1"; a value matching neither leaves ValStatus
                                    // unchanged.
                                    if (sval == SetDigWrites[idx].ValOff)
                                    {
                                        SetDigWrites[idx].ValStatus = "OFF";
                                    }
                                    else if (sval == SetDigWrites[idx].ValOn)
                                    {
                                        SetDigWrites[idx].ValStatus = "ON";
                                    }
                                }

                                idx = SetAnaWrites.FindIndex(a => a.Status == skey_);
                                // angka JSON selalu bertitik desimal; nilai yang bukan angka dilewati, sisa status dan penulisan tetap jalan
                                if (idx >= 0 && double.TryParse(sval, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double dVal))
                                {
                                    // The cast truncates toward zero: 42.9 becomes 42 and -3.7
                                    // becomes -3.
                                    int iVal = (int)dVal;
                                    sval = iVal.ToString();

                                    // StatusChanged is raised only when the truncated text differs
                                    // from the last status, so an unchanged value produces no new
                                    // notification.
                                    if (SetAnaWrites[idx].ValStatus != sval)
                                    {
                                        SetAnaWrites[idx].ValStatus = sval;
                                        SetAnaWrites[idx].ValSlide = iVal;
                                        SetAnaWrites[idx].StatusChanged = true;
                                    }
                                }

                                if (Set_Buzz_Status == skey_)
                                {
                                    // "true" in any letter case or "1" sets the flag; every other
                                    // value, such as "false" or "0", clears it; if the key is
                                    // absent, the flag is left as it was.
                                    if (sval.ToLower().Trim() == "true" || sval.Trim() == "1")
                                    {
                                        bBuzzer = true;
                                    }
                                    else
                                    {
                                        bBuzzer = false;
                                    }
                                }

                                if (Set_Warn_Status == skey_)
                                {
                                    if (sval.ToLower().Trim() == "true" || sval.Trim() == "1")
                                    {
                                        bWarning = true;
                                    }
                                    else
                                    {
                                        bWarning = false;
                                    }
                                }
                            }

                        }
                    }

                    // foreach gives no index, so i tracks each entry's list position for
                    // CmdAnaWrite, CmdDigWrite and CmdBtnWrite; writes go out only after the
                    // status has been parsed.
                    int i = 0;
                    foreach (clsSetAnaWrite anaWrite in SetAnaWrites)
                    {
                        if (anaWrite.ReqWrite)
                        {
                            // Only analog entries with Action "HTTP" are sent, but ReqWrite is
                            // cleared for every requested entry, so a request with another Action
                            // is discarded. If int.Parse throws, control jumps to the catch with
                            // ReqWrite still set, so the entry is tried again next cycle and the
                            // remaining writes wait.
                            if (anaWrite.Action == "HTTP")
                            {
                                CmdAnaWrite(i, int.Parse(anaWrite.ValWrite));
                            }
                            anaWrite.ReqWrite = false;
                            anaWrite.SkipStatus = true;
                        }
                        i++;
                    }
                    i = 0;
                    foreach (clsSetDigWrite digWrite in SetDigWrites)
                    {
                        if (digWrite.ReqWrite)
                        {
                            CmdDigWrite(i, digWrite.ValWrite);
                            digWrite.ReqWrite = false;
                            digWrite.SkipStatus = true;
                        }
                        i++;
                    }
                    i = 0;
                    foreach (clsSetButton btn in SetButtons)
                    {
                        if (btn.ReqWrite)
                        {
                            CmdBtnWrite(i);
                            btn.ReqWrite = false;
                        }
                        i++;
                    }
                }
                catch (Exception ex)
                {
                    // One exception ends the whole HTTP cycle, including any pending writes; the
                    // string from ex.ToString() is discarded.
                    ex.ToString();
                }
            }
            else
            {
                int[] iArr = null;

                // Inputs are read only while Loop_Poll is 2 or more; below that, only the writes
                // and status readback further down run.
                if (Loop_Poll >= 2)
                {
                    foreach (clsSetInput setInput in SetInputs)
                    {

                        try
                        {
                            // The connection is checked per entry because it can drop partway
                            // through the loop.
                            if (MyModbus == null || MyModbus.Connected == false)
                            {
                                continue;
                            }

                            // byte.Parse throws for text outside 0–255 or non-numeric text; the
                            // per-entry catch then skips only this input.
                            byte bsUID = byte.Parse(setInput.Slave);
                            MyModbus.UnitIdentifier = bsUID;
                            int Quantity = 1;
                            // A "Float" decode needs two consecutive registers; every other decode
                            // reads one.
                            if (setInput.Decode == "Float")
                            {
                                Quantity = 2;
                            }
                            iArr = null;
                            // Function "3" reads holding registers and "4" reads input registers;
                            // any other function leaves iArr null, so the entry and the counters
                            // stay untouched.
                            if (setInput.Function == "3")
                            {
                                ltx += 1;
                                iArr = MyModbus.ReadHoldingRegisters(int.Parse(setInput.Register), Quantity);
                            }
                            else if (setInput.Function == "4")
                            {
                                ltx += 1;
                                iArr = MyModbus.ReadInputRegisters(int.Parse(setInput.Register), Quantity);
                            }

                            if (iArr != null)
                            {
                                // ltx counts requests sent and lrx counts replies accepted; a
                                // reply counts only if the link is still up after the read.
                                if (MyModbus.Connected == true)
                                {
                                    lrx += 1;
                                    string sval = "";

                                    if (setInput.Decode == "Int")
                                    {
                                        sval = iArr[0].ToString();

                                        // A raw 1234 with "1/10" gives "123.4"; the N format also
                                        // inserts group separators, so 12345 with "1/10" gives
                                        // "1,234.5" in en-US.
                                        if (setInput.Divider == "1/10")
                                        {
                                            sval = (iArr[0] / 10.0).ToString("N1");
                                        }
                                        else if (setInput.Divider == "1/100")
                                        {
                                            sval = (iArr[0] / 100.0).ToString("N2");
                                        }
                                    }
                                    else if (setInput.Decode == "Float")
                                    {
                                        // Casting to short keeps the 16-bit register bits; the
                                        // first register is passed as hi and the second as lo to
                                        // ConvertDW2FloatSwap.
                                        short hi = (short)iArr[0];
                                        short lo = (short)iArr[1];

                                        sval = ConvertDW2FloatSwap(hi, lo).ToString();
                                    }
                                    // A Decode other than "Int" or "Float" stores an empty string.
                                    setInput.Value = sval;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ex.ToString();
                        }
                    }

                    foreach (clsSetExtraInput setInput in SetExtraInputs)
                    {

                        try
                        {
                            // Disabled extra inputs are skipped; enabled ones are always read as
                            // one holding register, whatever function is configured.
                            if (MyModbus == null || MyModbus.Connected == false || setInput.Enable == false)
                            {
                                continue;
                            }

                            byte bsUID = byte.Parse(setInput.Slave);
                            MyModbus.UnitIdentifier = bsUID;
                            int Quantity = 1;
                            iArr = MyModbus.ReadHoldingRegisters(int.Parse(setInput.Register), Quantity);

                            if (iArr != null)
                            {
                                if (MyModbus.Connected == true)
                                {
                                    lrx += 1;
                                    string sval = iArr[0].ToString();

                                    if (setInput.Divider == "1/10")
                                    {
                                        sval = (iArr[0] / 10.0).ToString("N1");
                                    }
                                    else if (setInput.Divider == "1/100")
                                    {
                                        sval = (iArr[0] / 100.0).ToString("N2");
                                    }
                                    setInput.Value = sval;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ex.ToString();
                        }
                    }
                }

                // Without a connection nothing below runs, so queued writes keep ReqWrite set
                // until the link is back.
                if (MyModbus == null || MyModbus.Connected == false)
                {
                    return;
                }

                int i = 0;
                foreach (clsSetAnaWrite anaWrite in SetAnaWrites)
                {
                    if (anaWrite.ReqWrite && MyModbus.Connected)
                    {
                        // Only analog entries with Action "Modbus Command" are sent here; requests
                        // with any other Action are cleared without being sent.
                        if (anaWrite.Action == "Modbus Command")
                        {
                            CmdAnaWrite(i, int.Parse(anaWrite.ValWrite));
                        }
                        anaWrite.ReqWrite = false;
                        anaWrite.SkipStatus = true;
                    }
                    i++;
                }
                i = 0;
                foreach (clsSetDigWrite digWrite in SetDigWrites)
                {
                    if (digWrite.ReqWrite && MyModbus.Connected)
                    {
                        CmdDigWrite(i, digWrite.ValWrite);
                        digWrite.ReqWrite = false;
                        digWrite.SkipStatus = true;
                    }
                    i++;
                }
                i = 0;
                foreach (clsSetButton btn in SetButtons)
                {
                    if (btn.ReqWrite && MyModbus.Connected)
                    {
                        CmdBtnWrite(i);
                        btn.ReqWrite = false;
                    }
                    i++;
                }

                foreach (clsSetAnaWrite setAna in SetAnaWrites)
                {
                    try
                    {
                        // Readback needs at least two entries in lstCmdUid and lstCmdReg because
                        // index 1 holds the status address; disabled entries or entries with no
                        // Status are skipped.
                        if (MyModbus == null || MyModbus.Connected == false || setAna.Enable == false || (setAna.Status == null || setAna.Status == "") || setAna.lstCmdUid.Count <= 1 || setAna.lstCmdReg.Count <= 1)
                        {
                            continue;
                        }

                        byte bsUID = setAna.lstCmdUid[1];
                        MyModbus.UnitIdentifier = bsUID;
                        int Quantity = 1;
                        iArr = MyModbus.ReadHoldingRegisters(setAna.lstCmdReg[1], Quantity);
                        if (iArr == null || MyModbus.Connected == false)
                        {
                            continue;
                        }

                        string sFactor = setAna.Factor;
                        string sOffset = setAna.Offset;

                        // An empty Factor or Offset defaults to 1 or 0, so the raw value passes
                        // through unscaled.
                        if (sFactor == "")
                        {
                            sFactor = "1";
                        }
                        if (sOffset == "")
                        {
                            sOffset = "0";
                        }

                        int i_val = iArr[0];

                        // Displayed value = (raw − offset) / factor, rounded by N0; for example,
                        // raw 250 with offset 50 and factor 2 gives "100".
                        string sval = ((double)((i_val - String2Float(sOffset)) / String2Float(sFactor))).ToString("N0");

                        // N0 has no decimals, so any "." or "," is a group separator; removing it
                        // turns "1,500" into "1500" for comparison and display.
                        if (sval.Contains(".") || sval.Contains(","))
                        {
                            sval = sval.Replace(".", "").Replace(",", "");
                        }
                        if (sval != setAna.ValStatus)
                        {
                            setAna.ValStatus = sval;
                            // ValSlide receives the raw register value, not the scaled one shown
                            // in ValStatus.
                            setAna.ValSlide = i_val;
                            setAna.StatusChanged = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.ToString();
                    }

                }

                foreach (clsSetDigWrite setDig in SetDigWrites)
                {
                    try
                    {
                        if (MyModbus == null || MyModbus.Connected == false || setDig.Status == null || setDig.Status == "" || setDig.ValOn == null || setDig.ValOn == "" || setDig.ValOff == null || setDig.ValOff == "")
                        {
                            continue;
                        }

                        // Digital readback uses the separate stsUid and stsReg address rather than
                        // the write command address.
                        byte bsUID = setDig.stsUid;
                        MyModbus.UnitIdentifier = bsUID;
                        int Quantity = 1;
                        iArr = MyModbus.ReadHoldingRegisters(setDig.stsReg, Quantity);

                        if (iArr != null)
                        {

                            if (MyModbus.Connected == true)
                            {
                                int i_val = iArr[0];
                                // ValOn and ValOff are parsed as integers; non-numeric text throws
                                // and skips this entry, and a register value matching neither
                                // leaves ValStatus unchanged.
                                if (i_val == int.Parse(setDig.ValOn))
                                {
                                    setDig.ValStatus = "ON";
                                }
                                else if (i_val == int.Parse(setDig.ValOff))
                                {
                                    setDig.ValStatus = "OFF";
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Each readback failure is contained to its own entry, so the remaining
                        // digital entries are still polled.
                        ex.ToString();
                    }
                }
            }
        }
    }
}
