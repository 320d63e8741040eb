/*
 * Represents one scanner found through the shared Manager instance. It copies identity fields from
 * ScannerInfo and subscribes to the shared barcode delegate. It passes on only events whose
 * ScannerId matches its own, with the data label decoded as ASCII. Disconnect removes that
 * subscription and clears its own handlers.
 */
using System.Collections.Generic;

namespace CalvoMex.BarcodeInput.Scanner
{
    using System;
    using System.Linq;
    using System.Text;

    public class MotorolaBarcodeScanner
    {
        public EventHandler<BarcodeReceivedEventArgs> OnBarCodeReceived;

        private readonly int _scannerId;

        public DateTime DateOfManufacture { get; }

        public DeviceClass DeviceClass { get; }

        public Guid Guid { get; }

        public string ModelNumber { get; }

        public string SerialNumber { get; }

        internal MotorolaBarcodeScanner(ScannerInfo scannerInfo)
        {
            this.DateOfManufacture = scannerInfo.DateOfManufacture;
            this.DeviceClass = scannerInfo.DeviceClass;
            this.Guid = scannerInfo.Guid;
            this.ModelNumber = scannerInfo.ModelNumber;
            this._scannerId = scannerInfo.ScannerId;
            this.SerialNumber = scannerInfo.SerialNumber;

            Manager.Scanners.WhenBarcodeScanned += WhenBarcodeScanned;
        }

        /// <summary>
        /// Each read queries the COM server and builds new objects. Each new object adds another
        /// subscription to the shared delegate, and that subscription stays until Disconnect is
        /// called on it.
        /// </summary>
        public static List<MotorolaBarcodeScanner> Scanners => Manager.Scanners.GetScanners().Where(s => s != null).Select(scannerInfo => new MotorolaBarcodeScanner(scannerInfo)).ToList();

        private void WhenBarcodeScanned(object sender, BarcodeEventArgs e)
        {
            // Every instance receives every scan, so this id check is what keeps one scanner's
            // barcodes from reaching another scanner's handlers.
            if (e.ScannerId == _scannerId)
            {
                OnBarCodeReceived?.Invoke(this, new BarcodeReceivedEventArgs(Encoding.ASCII.GetString(e.DataLabel)));
            }
        }

        /// <summary>
        /// Clearing OnBarCodeReceived first means nothing is raised on this instance even if a scan
        /// lands before the unsubscribe.
        /// </summary>
        public void Disconnect()
        {
            OnBarCodeReceived = null;
            Manager.Scanners.WhenBarcodeScanned -= WhenBarcodeScanned;
        }
    }
}
