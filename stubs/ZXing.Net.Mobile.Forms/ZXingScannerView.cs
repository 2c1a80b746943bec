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
        private bool _shown;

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
            // The camera is looked at once at the start (on the UI loop, so a code already in front of it
            // is read before the app is idle), then every 100 ms until scanning stops or the view has left
            // the screen.
            Device.BeginInvokeOnMainThread(Look);
            Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
            {
                if (!IsScanning || _shown && !OnScreen())
                {
                    _watching = false;
                    return false;
                }
                Look();
                return true;
            });
        }

        private void Look()
        {
            if (!IsScanning || !OnScreen())
                return;
            _shown = true;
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
        }

        // Under the app (its page pushed or shown modally), not on a page that was closed.
        private bool OnScreen()
        {
            Element top = this;
            while (top.Parent != null)
                top = top.Parent;
            return top is Application;
        }
    }
}
