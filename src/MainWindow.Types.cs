/*
 * Holds the fixed values and plain data classes that the MainWindow partial class shares with its
 * other parts. There are three TimeSpan guards, stroke brushes for the BT, ET and ROR curves with
 * faded copies of each, and one shared PNG encoder. The nested classes are property bags with no
 * logic of their own: the saved settings with clsSetAll at the root, a logged event row, file
 * entries and notification texts. Most numbers are kept as strings, so whatever reads them has to
 * parse them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DORVOLOR
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Fixed spans of 60, 120 and 150 seconds; being static readonly, they stay the same for
        /// the life of the program and are shared by every window instance.
        /// </summary>
        private static readonly TimeSpan _guardTPAfterCharge = TimeSpan.FromSeconds(60);
        private static readonly TimeSpan _guardDryFromTP = TimeSpan.FromSeconds(120);
        private static readonly TimeSpan _guardDropFromCrack1 = TimeSpan.FromSeconds(150);

        /// <summary>
        /// ColorConverter reads "#AARRGGBB" here; the six-digit form used for ROR_STROKE is read as
        /// "#RRGGBB" with full alpha, so all three base strokes are opaque.
        /// </summary>
        private static readonly SolidColorBrush BT_STROKE = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFE92027"));
        private static readonly SolidColorBrush ET_STROKE = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF0044EA"));
        private static readonly SolidColorBrush ROR_STROKE = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFA500"));
        /// <summary>
        /// Each faded brush copies the base brush's Color once, at type initialization, and sets
        /// Opacity to 0.35 rather than changing the colour's alpha. Static initializers in one file
        /// run in textual order, so the base brushes must stay declared above these lines, or
        /// .Color would be read from a null field.
        /// </summary>
        private static readonly SolidColorBrush BT_BG_STROKE = new SolidColorBrush(BT_STROKE.Color) { Opacity = 0.35 };
        private static readonly SolidColorBrush ET_BG_STROKE = new SolidColorBrush(ET_STROKE.Color) { Opacity = 0.35 };
        private static readonly SolidColorBrush ROR_BG_STROKE = new SolidColorBrush(ROR_STROKE.Color) { Opacity = 0.35 };

        /// <summary>
        /// A single public static encoder shared by every caller. Frames added to it stay on it,
        /// and a WPF BitmapEncoder can be saved only once, so each new image needs a new instance.
        /// </summary>
        public static PngBitmapEncoder png = new PngBitmapEncoder();

        /// <summary>
        /// Root of the settings tree. None of the list or object properties has an initializer, so
        /// on a fresh instance they are null until set, and code reading them must allow for that.
        /// </summary>
        public class clsSetAll
        {
            public string SetMachine { get; set; }
            public clsSetModbus SetModbus { get; set; }
            public clsSetHttp SetHttp { get; set; }
            public List<clsSetInput> SetInputs { get; set; }
            public List<clsSetExtraInput> SetExtraInputs { get; set; }
            public List<clsSetAnaWrite> SetAnaWrites { get; set; }
            public List<clsSetDigWrite> SetDigWrites { get; set; }
            public List<clsSetButton> SetButtons { get; set; }
            public clsSetRoastPref SetRoastPref { get; set; }
            public bool Set_BlinkBtn { get; set; }
            public bool Set_AiPredict { get; set; }
            public bool Set_PredCursor { get; set; }
            public bool Set_Buzzer { get; set; }
            public bool Set_Warning { get; set; }
            public string Set_Buzz_Status { get; set; }
            public string Set_Warn_Status { get; set; }
        }

        /// <summary>
        /// Serial settings (ComPort to Stopbits) and TCP settings (TcpIP, TcpPort) sit side by side
        /// as text; nothing here checks that they are numeric or in range.
        /// </summary>
        public class clsSetModbus
        {
            public string ModType { get; set; }
            public string ComPort { get; set; }
            public string Baudrate { get; set; }
            public string Parity { get; set; }
            public string Databits { get; set; }
            public string Stopbits { get; set; }
            public string TcpIP { get; set; }
            public string TcpPort { get; set; }
            public string Timeout { get; set; }
        }
        /// <summary>
        /// Address and credentials are held as plain strings with no encoding or protection in this
        /// class.
        /// </summary>
        public class clsSetHttp
        {
            public string IP { get; set; }
            public string User { get; set; }
            public string Pass { get; set; }
        }
        /// <summary>
        /// Every field, Register and Divider included, is text, so a blank or non-numeric entry
        /// only shows up when it is parsed.
        /// </summary>
        public class clsSetInput
        {
            public string Slave { get; set; }
            public string Register { get; set; }
            public string Function { get; set; }
            public string Divider { get; set; }
            public string Mode { get; set; }
            public string Decode { get; set; }
            public string Command { get; set; }
            public string Value { get; set; }
        }
        public class clsSetExtraInput
        {
            public bool Enable { get; set; }
            public string Label { get; set; }
            public string Slave { get; set; }
            public string Register { get; set; }
            public string Divider { get; set; }
            public string Command { get; set; }
            public string Value { get; set; }
        }
        /// <summary>
        /// Configuration text comes first (Offset, Factor, Min and Max are strings too). The
        /// properties after the blank line hold write requests, slider and status values, command
        /// targets and mouse state.
        /// </summary>
        public class clsSetAnaWrite
        {
            public bool Enable { get; set; }
            public string Label { get; set; }
            public string Action { get; set; }
            public string Scala { get; set; }
            public string Command { get; set; }
            public string Status { get; set; }
            public string Offset { get; set; }
            public string Factor { get; set; }
            public string Min { get; set; }
            public string Max { get; set; }
            public string Value { get; set; }

            public bool ReqWrite { get; set; }
            public string ValWrite { get; set; }
            public double ValSlide { get; set; }
            public string ValStatus { get; set; }
            public string ValStatus_ { get; set; }
            /// <summary>
            /// Unit ids as bytes and register addresses as ushorts match the Modbus ranges of 0 to
            /// 255 and 0 to 65535. The two lists are separate, so any pairing between them is by
            /// index and up to the code that fills them.
            /// </summary>
            public List<byte> lstCmdUid { get; set; }
            public List<ushort> lstCmdReg { get; set; }
            public bool SkipStatus { get; set; }
            public bool StatusChanged { get; set; }
            public bool bClicked { get; set; }
            public bool bMouseDown { get; set; }
            public bool bMouseUp { get; set; }
        }

        public class clsSetDigWrite
        {
            public bool Enable { get; set; }
            public string Label { get; set; }
            public string CommandOn { get; set; }
            public string CommandOff { get; set; }
            public string Status { get; set; }
            public string ValOn { get; set; }
            public string ValOff { get; set; }
            public bool ReqWrite { get; set; }
            public string ValWrite { get; set; }
            public string Value { get; set; }

            /// <summary>
            /// The On and Off commands each keep three parallel lists (unit id, register, value).
            /// The status source is one fixed unit id and register, stsUid and stsReg, not a list.
            /// </summary>
            public List<byte> lstOnUid { get; set; }
            public List<ushort> lstOnReg { get; set; }
            public List<ushort> lstOnVal { get; set; }
            public List<byte> lstOffUid { get; set; }
            public List<ushort> lstOffReg { get; set; }
            public List<ushort> lstOffVal { get; set; }
            public byte stsUid { get; set; }
            public ushort stsReg { get; set; }
            public string ValStatus { get; set; }
            public bool SkipStatus { get; set; }
        }
        public class clsSetButton
        {
            public bool Enable { get; set; }
            public string Label { get; set; }
            public string Command { get; set; }
            public bool ReqWrite { get; set; }
            /// <summary>
            /// The same three-list shape as a DigWrite command: unit ids, registers and values kept
            /// in separate lists.
            /// </summary>
            public List<byte> lstCmdUid { get; set; }
            public List<ushort> lstCmdReg { get; set; }
            public List<ushort> lstCmdVal { get; set; }
        }
        /// <summary>
        /// Times and thresholds are typed numbers here, unlike the string settings above;
        /// PrefDecCharge and PrefDecDrop are float while the ROR values are double.
        /// </summary>
        public class clsSetRoastPref
        {
            public int PrefDryend { get; set; }
            public int PrefCrack1 { get; set; }
            public int PrefCrack2 { get; set; }
            public int PrefInitCoolend { get; set; }
            public int PrefCoolend { get; set; }
            public float PrefDecCharge { get; set; }
            public float PrefDecDrop { get; set; }
            public int PrefDecChargeTime { get; set; }
            public int PrefDecDropTime { get; set; }
            public bool MarkCharge { get; set; }
            public bool MarkDryend { get; set; }
            public bool MarkCrack1 { get; set; }
            public bool MarkCrack2 { get; set; }
            public bool MarkDrop { get; set; }
            public bool MarkCoolend { get; set; }
            public double ROR_Delta { get; set; }
            public int ROR_Time { get; set; }
            /// <summary>
            /// The setter is internal, so only code in this assembly can change it; outside code
            /// can only read it.
            /// </summary>
            public double ROR_DeltaSpanBase { get; internal set; }
            /// <summary>
            /// These three start at 12.0, 0.6 and 10.0 when an instance is created, and keep those
            /// values unless a setter overwrites them.
            /// </summary>
            public double ROR_SmoothSec { get; set; } = 12.0;
            public double ROR_SlewPerSec { get; set; } = 0.6;
            public double ROR_DeltaSpanSec { get; set; } = 10.0;
        }
        /// <summary>
        /// One row of the event log, with every reading and event mark held as a string.
        /// </summary>
        public class clsEvent
        {
            public string Time { get; set; }
            public string Val_BT { get; set; }
            public string Val_Burner { get; set; }
            public string Val_Damper { get; set; }
            public string Val_ROR { get; set; }
            public string Val_Drum { get; set; }
            public string Ev_Charge { get; set; }
            public string Ev_TP { get; set; }
            public string Ev_DryEnd { get; set; }
            public string Ev_Crack1 { get; set; }
            public string Ev_Crack2 { get; set; }
            public string Ev_Drop { get; set; }
            public string Ev_CoolEnd { get; set; }
            public string Val_ET { get; set; }
        }

        public class clsFiles
        {
            public string Name { get; set; }
            public string File { get; set; }
        }
        public class clsNotifText
        {
            public string EN { get; set; }
            public string ID { get; set; }
        }
        /// <summary>
        /// One notification with its texts in a list of clsNotifText, each giving an EN and an ID
        /// string.
        /// </summary>
        public class clsNotif
        {
            public string No { get; set; }
            public string Urutan { get; set; }
            public List<clsNotifText> Texts { get; set; }
        }
    }
}
