// Stands in for ZXing.Net.Mobile.Forms' ZXingScannerView (not served), on the served ZXing.Net for Result and
// BarcodeFormat. There is no camera: the code "held in front of it" is the one a run gives, in DORVENO_SCAN_CODE
// (read when scanning starts) or through ZXingScannerView.ShowCode; a scanning view of one of the wanted formats
// reports it through OnScanResult, off the UI thread, as the camera does.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public int DelayBetweenAnalyzingFrames { get; set; }
        public int DelayBetweenContinuousScans { get; set; }
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
        public bool UseNativeScanning { get; set; }
        public bool? TryHarder { get; set; }
        public bool? TryInverted { get; set; }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public delegate void ScanResultDelegate(Result result);

        public static readonly BindableProperty IsScanningProperty = BindableProperty.Create(
            nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false,
            propertyChanged: (b, o, n) => ((ZXingScannerView)b).ScanningChanged((bool)n));

        public static readonly BindableProperty IsTorchOnProperty = BindableProperty.Create(
            nameof(IsTorchOn), typeof(bool), typeof(ZXingScannerView), false);

        static readonly List<ZXingScannerView> Scanning = new List<ZXingScannerView>();

        public event ScanResultDelegate OnScanResult;

        public MobileBarcodeScanningOptions Options { get; set; } = new MobileBarcodeScanningOptions();

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        public bool IsTorchOn
        {
            get => (bool)GetValue(IsTorchOnProperty);
            set => SetValue(IsTorchOnProperty, value);
        }

        public void AutoFocus()
        {
        }

        // Shows a code to every view that is scanning now.
        public static void ShowCode(string text, BarcodeFormat format = BarcodeFormat.CODE_39)
        {
            ZXingScannerView[] views;
            lock (Scanning)
                views = Scanning.ToArray();
            foreach (var view in views)
                view.Report(text, format);
        }

        void ScanningChanged(bool scanning)
        {
            lock (Scanning)
            {
                Scanning.Remove(this);
                if (scanning)
                    Scanning.Add(this);
            }
            var code = Environment.GetEnvironmentVariable("DORVENO_SCAN_CODE");
            if (scanning && !string.IsNullOrEmpty(code))
                Report(code, BarcodeFormat.CODE_39);
        }

        void Report(string text, BarcodeFormat format)
        {
            var formats = Options?.PossibleFormats;
            if (formats != null && formats.Count > 0 && !formats.Contains(format))
                return;
            var result = new Result(text, null, null, format);
            Task.Run(() =>
            {
                if (IsScanning)
                    OnScanResult?.Invoke(result);
            });
        }
    }
}
