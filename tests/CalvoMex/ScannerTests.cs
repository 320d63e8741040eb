/*
 * Drives one Zebra and one Toughbook scanner through a single ZebraScannerManager. Both scanners
 * are expected to reach its OnBarcodeScanned event with the barcode text, and the Zebra scan also
 * carries the scanner's id and serial number.
 */
using System.Text;
using CalvoMex.BarcodeInput.Scanner;
using CoreScanner;
using Xunit;

namespace Audit.Tests.CalvoMex
{
    [Collection("CalvoMex")]
    public class ScannerTests
    {
        [Fact]
        public void ScansReachOnBarcodeScannedWithTheBarcodeOfTheScanData()
        {
            var zebra = new ScannerDevice(7) { SerialNumber = "S7" };
            zebra.Attach();
            var toughbook = new Panasonic.Toughbook.BCR.BarcodeScanner();
            toughbook.Attach();
            var manager = new ZebraScannerManager();
            BarcodeScannedEventArgs scanned = null;
            manager.OnBarcodeScanned += (s, e) => scanned = e;

            zebra.Scan(Encoding.ASCII.GetBytes("1FTEW1E5"), 3);
            // The handler overwrites one shared variable, so each scan's arguments are copied out
            // right after that scan, before the next one replaces them.
            BarcodeScannedEventArgs fromZebra = scanned;
            toughbook.Scan("]C0", "3VWFE21C");
            BarcodeScannedEventArgs fromToughbook = scanned;
            // The Toughbook scanner is never detached here, so its IsEnabled being false
            // afterwards shows that disposing the manager is what disables it.
            manager.Dispose();
            zebra.Detach();

            Assert.True(manager.ApiOpen);
            Assert.Equal("1FTEW1E5", fromZebra.Barcode);
            Assert.Equal("7", fromZebra.Scanner.ScannerId);
            Assert.Equal("S7", fromZebra.Scanner.SerialNumber);
            Assert.Equal("3VWFE21C", fromToughbook.Barcode);
            Assert.False(toughbook.IsEnabled);
        }
    }
}
