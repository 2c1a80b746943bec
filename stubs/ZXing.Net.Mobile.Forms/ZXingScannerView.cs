// Stand-in for ZXing.Net.Mobile.Forms' ZXingScannerView (not served here). The phone's camera is
// Headless.Phone.CameraPayload (the text a QR code in front of it holds); while IsScanning, each new
// payload is raised once through OnScanResult on the UI thread, as a ZXing.Result of the served ZXing.Net.
using System;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public delegate void ScanResultDelegate(Result result);

        public event ScanResultDelegate OnScanResult;

        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false,
                propertyChanged: (b, o, n) => ((ZXingScannerView)b).ScanningChanged((bool)n));

        private bool _watching;
        private string _lastPayload;

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        private void ScanningChanged(bool scanning)
        {
            if (!scanning || _watching)
                return;
            _watching = true;
            // The camera is looked at on the UI loop until scanning stops.
            Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
            {
                if (!IsScanning)
                {
                    _watching = false;
                    return false;
                }
                var payload = Headless.Phone.CameraPayload;
                if (payload != null && payload != _lastPayload)
                {
                    _lastPayload = payload;
                    OnScanResult?.Invoke(new Result(payload, null, null, BarcodeFormat.QR_CODE));
                }
                else if (payload == null)
                {
                    _lastPayload = null;
                }
                return true;
            });
        }
    }
}
