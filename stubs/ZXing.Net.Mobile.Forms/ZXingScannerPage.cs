// Stand-in for the ZXing.Net.Mobile.Forms package (not served by the registry): the scanner page
// with only the members the app calls. The phone stand-in hands it the text of the QR code that
// the camera sees through Scan, and the page raises OnScanResult with ZXing.Net's Result.
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage
    {
        public delegate void ScanResultDelegate(Result result);

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning { get; set; } = true;

        /// <summary>The camera sees a QR code holding text; ignored once scanning has stopped.</summary>
        public void Scan(string text)
        {
            if (IsScanning)
                OnScanResult?.Invoke(new Result(text, null, null, BarcodeFormat.QR_CODE));
        }
    }
}
