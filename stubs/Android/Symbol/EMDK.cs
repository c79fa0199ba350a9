// Stand-in of Zebra's EMDK for Xamarin (Symbol.XamarinEMDK, .Barcode): the EMDK manager opens
// on a Zebra phone, its barcode scanner reports its states and delivers the codes the user
// scans (Android.StandIn.Devices.Scan) while a read is pending.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Symbol.XamarinEMDK
{
    public class EMDKResults
    {
        public enum STATUS_CODE { Success, Failure }
        public STATUS_CODE StatusCode { get; internal set; }
    }

    public class EMDKBase : Java.Lang.Object
    {
    }

    public class EMDKManager : Java.Lang.Object
    {
        public enum FEATURE_TYPE { Barcode }

        public interface IEMDKListener : Android.Runtime.IJavaObject
        {
            void OnOpened(EMDKManager emdkManager);
            void OnClosed();
        }

        Barcode.BarcodeManager barcode;

        /// <summary>
        /// Always reports success and ignores the context; the manager opens later on the UI
        /// thread, once the posted callback runs. The real EMDK can report failure, for example on
        /// a device without EMDK support.
        /// </summary>
        public static EMDKResults GetEMDKManager(Android.Content.Context context, IEMDKListener listener)
        {
            var m = new EMDKManager();
            Android.StandIn.Phone.Post(() => listener.OnOpened(m));
            return new EMDKResults { StatusCode = EMDKResults.STATUS_CODE.Success };
        }

        /// <summary>
        /// The feature argument is ignored, and the one barcode manager is created on first use and
        /// then reused. The real EMDK hands out a manager for each supported feature type.
        /// </summary>
        public EMDKBase GetInstance(FEATURE_TYPE feature) =>
            barcode ??= new Barcode.BarcodeManager();

        public void Release(FEATURE_TYPE feature)
        {
            barcode?.Scanner?.Release();
            barcode = null;
        }

        public void Release() => Release(FEATURE_TYPE.Barcode);
    }
}

namespace Symbol.XamarinEMDK.Barcode
{
    public class ScannerException : Java.Lang.Exception
    {
        public ScannerException(string message) : base(message) { }
        public string LocalizedMessage => Message;
    }

    /// <summary>Java enum: compared by reference.</summary>
    public sealed class ScannerResults : Java.Lang.Object
    {
        ScannerResults(string name, string description) { this.name = name; Description = description; }
        readonly string name;
        public string Description { get; }
        public override string ToString() => name;
        public static readonly ScannerResults Success = new ScannerResults("SUCCESS", "Success");
    }

    public class StatusData : Java.Lang.Object
    {
        public sealed class ScannerStates : Java.Lang.Object
        {
            readonly string name;
            ScannerStates(string n) { name = n; }
            public override string ToString() => name;
            public static readonly ScannerStates Idle = new ScannerStates("IDLE"), Waiting = new ScannerStates("WAITING"),
                Scanning = new ScannerStates("SCANNING"), Disabled = new ScannerStates("DISABLED"), Error = new ScannerStates("ERROR");
        }

        public StatusData(ScannerStates state) { State = state; }
        public ScannerStates State { get; }
    }

    public class ScanDataCollection : Java.Lang.Object
    {
        public enum LabelType { CODE128, EAN13 }

        public class ScanData : Java.Lang.Object
        {
            public ScanData(string data) { Data = data; }
            public string Data { get; }
            /// <summary>
            /// The label type is guessed from the text: thirteen digits give EAN13, and anything
            /// else gives CODE128. For example, "4006381333931" gives EAN13 and "ABC123" gives
            /// CODE128. The real scanner reports the symbology it actually decoded, from a much
            /// longer list.
            /// </summary>
            public LabelType LabelType => Data.Length == 13 && Data.All(char.IsDigit) ? LabelType.EAN13 : LabelType.CODE128;
        }

        readonly List<ScanData> data;
        public ScanDataCollection(ScannerResults result, params string[] codes) { Result = result; data = new List<ScanData>(Array.ConvertAll(codes, c => new ScanData(c))); }
        public ScannerResults Result { get; }
        public IList<ScanData> GetScanData() => data;
    }

    public class ScannerInfo : Java.Lang.Object
    {
        /// <summary>
        /// This is always the same fixed name. A real device reports the name of its own scanner.
        /// </summary>
        public string FriendlyName => "2D Barcode Imager";
    }

    public class ScannerConfig : Java.Lang.Object
    {
        public enum SkipOnUnSupported { None, All }
        public enum DecodeLEDFeedbackMode { Local }
        public enum LcdMode { Disabled, Enabled }
        public enum IlluminationMode { Off, On }
        public enum AimingPattern { Off, On }
        public enum CheckDigitType { No }
        public enum SecurityLevel { Level0, Level1 }
        public enum Preamble { None, CountryAndSysChar }

        public class Decoder
        {
            public bool Enabled, ReportCheckDigit, Redundancy, ConvertToEan13, ReducedQuietZone;
            public int Length1, Length2;
            public CheckDigitType VerifyCheckDigit;
            public SecurityLevel SecurityLevel;
            public Preamble Preamble;
        }

        public class DecoderParameters
        {
            public Decoder AustralianPostal = new(), Aztec = new(), CanadianPostal = new(), Chinese2of5 = new(), CodaBar = new(),
                Code11 = new(), Code39 = new(), Code93 = new(), Code128 = new(), CompositeAB = new(), CompositeC = new(),
                DataMatrix = new(), D2of5 = new(), DutchPostal = new(), Ean8 = new(), Ean13 = new(), Gs1Databar = new(),
                Gs1DatabarExp = new(), Gs1DatabarLim = new(), HanXin = new(), JapanesePostal = new(), Korean3of5 = new(),
                I2of5 = new(), Matrix2of5 = new(), MaxiCode = new(), MailMark = new(), MicroPDF = new(), MicroQR = new(),
                Msi = new(), Pdf417 = new(), QrCode = new(), Signature = new(), Tlc39 = new(), TriOptic39 = new(),
                UkPostal = new(), Upca = new(), Upce0 = new(), Upce1 = new(), Us4State = new(), Us4StateFics = new(),
                UsPostNet = new(), UsPlanet = new();
        }

        public class ScanParameters
        {
            public bool DecodeLEDFeedback, DecodeHapticFeedback;
            public DecodeLEDFeedbackMode DecodeLEDFeedbackMode;
            public int DecodeLEDTime;
        }

        public class ImagerSpecificParameters
        {
            public LcdMode LcdMode;
            public IlluminationMode IlluminationMode;
            public int IlluminationBrightness;
            public AimingPattern AimingPattern;
        }

        public class ReaderSpecificParameters { public ImagerSpecificParameters ImagerSpecific = new(); }
        public class ReaderParameters { public ReaderSpecificParameters ReaderSpecific = new(); }

        public SkipOnUnSupported SkipOnUnsupported;
        public ScanParameters ScanParams = new();
        public ReaderParameters ReaderParams = new();
        public DecoderParameters DecoderParams = new();
    }

    public class BarcodeManager : EMDKBase
    {
        public enum DeviceIdentifier { Default }
        internal Scanner Scanner;
        public Scanner GetDevice(DeviceIdentifier id) => Scanner ??= new Scanner();
    }

    /// <summary>The phone's hard-trigger scanner. Events come off the UI thread, as on the device.</summary>
    public class Scanner : Java.Lang.Object
    {
        public enum TriggerTypes { Hard, Soft }

        public class DataEventArgs : EventArgs
        {
            public DataEventArgs(ScanDataCollection p0) { P0 = p0; }
            public ScanDataCollection P0 { get; }
        }

        public class StatusEventArgs : EventArgs
        {
            public StatusEventArgs(StatusData p0) { P0 = p0; }
            public StatusData P0 { get; }
        }

        public event EventHandler<DataEventArgs> Data;
        public event EventHandler<StatusEventArgs> Status;

        ScannerConfig config = new ScannerConfig();
        bool released;
        public bool IsEnabled { get; private set; }
        public bool IsReadPending { get; private set; }
        public TriggerTypes TriggerType { get; set; }
        public ScannerInfo ScannerInfo { get; } = new ScannerInfo();

        void Check() { if (released) throw new ScannerException("Scanner is released."); }
        void Report(StatusData.ScannerStates s) => Status?.Invoke(this, new StatusEventArgs(new StatusData(s)));

        public void Enable()
        {
            Check();
            IsEnabled = true;
            Android.StandIn.Devices.ZebraScanner = this;
            System.Threading.Tasks.Task.Delay(200).ContinueWith(_ => Report(StatusData.ScannerStates.Idle));   // once the imager is powered up
        }

        public void Disable()
        {
            Check();
            IsEnabled = IsReadPending = false;
            System.Threading.Tasks.Task.Run(() => Report(StatusData.ScannerStates.Disabled));
        }

        public void Read()
        {
            Check();
            if (!IsEnabled) throw new ScannerException("Scanner is not enabled.");
            if (Data == null) throw new ScannerException("Scan read is issued without adding the data listener.");
            if (IsReadPending) throw new ScannerException("A read is already pending.");
            IsReadPending = true;
            System.Threading.Tasks.Task.Run(() => Report(StatusData.ScannerStates.Waiting));
        }

        public void CancelRead() { Check(); IsReadPending = false; }

        public ScannerConfig GetConfig() => config;
        /// <summary>
        /// The config object is only stored, so none of its decoder, reader or feedback settings
        /// affect what Deliver hands to the Data event.
        /// </summary>
        public void SetConfig(ScannerConfig c) { Check(); config = c; }

        public void Release()
        {
            IsEnabled = IsReadPending = false;
            released = true;
            if (Android.StandIn.Devices.ZebraScanner == this) Android.StandIn.Devices.ZebraScanner = null;
        }

        /// <summary>The user pulls the trigger over a code: delivered if a read is pending.</summary>
        internal bool Deliver(string code)
        {
            if (!IsEnabled || !IsReadPending) return false;
            IsReadPending = false;
            Report(StatusData.ScannerStates.Scanning);
            Data?.Invoke(this, new DataEventArgs(new ScanDataCollection(ScannerResults.Success, code)));
            Report(StatusData.ScannerStates.Idle);
            return true;
        }
    }
}

namespace Com.Symbol.Emdk.Barcode
{
    public class ScannerStatusCallback : Java.Lang.Object
    {
    }
}
