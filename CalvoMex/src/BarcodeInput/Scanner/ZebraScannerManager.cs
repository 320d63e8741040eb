/*
 * Merges two scanner sources behind the single OnBarcodeScanned delegate. One is the CoreScanner
 * COM object, whose events carry XML with the data label as hex bytes. The other is the Panasonic
 * Toughbook readers, whose events carry text. The constructor subscribes to COM events, opens the
 * API and then initializes and enables each Toughbook reader. Each COM event re-runs GetScanners
 * to find the BarcodeScanner whose id matches the event. Dispose shuts down only the Toughbook
 * readers.
 */
namespace CalvoMex.BarcodeInput.Scanner
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Xml.Linq;
    using MoreLinq;
    using Panasonic.Toughbook.BCR;

    using CalvoMex.Debugging;

    /// <summary>
    ///    Provides a minimal implementation to CoreScanner communication.
    /// </summary>
    public class ZebraScannerManager
    {
        private CoreScanner.CCoreScannerClass _cCoreScannerClass;
        /// <summary>
        /// Public and set in the constructor, which is why Dispose checks it for null before
        /// looping.
        /// </summary>
        public Panasonic.Toughbook.BCR.BarcodeScanner[] toughScanners;


        /// <summary>
        /// True only when Open returned Success. The constructor continues with the Toughbook
        /// readers either way.
        /// </summary>
        public bool ApiOpen
        {
            get;
            set;
        }

        public ZebraScannerManager()
        {
            _cCoreScannerClass = new CoreScanner.CCoreScannerClass();
            // This subscription is made before Open runs.
            _cCoreScannerClass.BarcodeEvent += MotorolaBarcodeScanned;
            ApiOpen = OpenApi(ScannerTypes.All);

            toughScanners = Toughbook_wrapper.GetBCRDevices();
            foreach (Panasonic.Toughbook.BCR.BarcodeScanner b in toughScanners)
            {
                b.DataReceived += PanasonicBarcodeScanned;
                b.Initialize();
                b.Enable();
            }
        }

        /// <param name="scannerType">Bar code scanner type.</param>
        private bool OpenApi(ScannerTypes scannerType)
        {
            // The whole ScannerTypes value is cast to one short with a count of 1, unlike
            // CoreScannerComImpl.Open, which splits the value into separate flags.
            short type = (short)scannerType;
            short[] scannerTypes = new short[1] { type };//set scanner type
            short numberOfScannerTypes = 1; // size of array

            int status = 0;//status code return

            _cCoreScannerClass.Open(Application.Handle.ToValue(), scannerTypes, numberOfScannerTypes, out status);
            // Only 0 counts as success. StatusLocked, 10, gets its own log message but still makes
            // the method return false.
            CoreScannerStatus coreScannerStatus = (CoreScannerStatus)status;

            switch (coreScannerStatus)
            {
                case CoreScannerStatus.Success:
                    Logger.Log("Core Scanner API Started Successfully", LogType.Info);
                    break;
                case CoreScannerStatus.StatusLocked:
                    Logger.Log("Core Scanner API Locked.", LogType.Error);
                    break;
                default:
                    Logger.Log($"Core Scanner API Failed To Start, Error Code: {coreScannerStatus}", LogType.Error);
                    break;

            }
            return (coreScannerStatus == CoreScannerStatus.Success);
        }

        /// <summary>
        /// Gets a list of scanners.
        /// </summary>
        private List<BarcodeScanner> GetScanners()
        {

            List<BarcodeScanner> ret = new List<BarcodeScanner>();
            int status;
            short numberOfScanners;
            int[] connectedScannerIDList = new int[255];
            string scannerDetailsXml;
            // The list is built from the returned XML: one BarcodeScanner per scanner element,
            // each given that element's XML text. The status is not checked before parsing.
            _cCoreScannerClass.GetScanners(out numberOfScanners, connectedScannerIDList, out scannerDetailsXml, out status);

            XDocument xDoc = XDocument.Parse(scannerDetailsXml);
            xDoc.Descendants("scanner").ForEach(scanner =>
            {
                // Create A Scanner To Represent This Information:
                BarcodeScanner sc = new BarcodeScanner(scanner.ToString());

                // Add Scanner To Array:
                ret.Add(sc);
            });
            // Return All Barcode Scanners:
            return ret;
        }

        private void PanasonicBarcodeScanned(object sender, ScanDataEventArgs scanData)
        {
            Console.WriteLine("Toughbook Scanner Scanned Barcode ");
            Console.WriteLine($"AimTextData: {scanData.AimTextData}");
            Console.WriteLine("AimLength" + scanData.AimLength);
            string AimBinaryDataString = "";
            scanData.AimBinaryData.ForEach(b =>
            {
                AimBinaryDataString += (int)b + " ";
            });
            Console.WriteLine("AimBinaryData(as int): " + AimBinaryDataString);
            Console.WriteLine("TextData: " + scanData.TextData);
            Console.WriteLine("DataLength" + scanData.DataLength);
            string BinaryDataString = "";
            scanData.BinaryData.ForEach(b =>
            {
                BinaryDataString += (int)b + " ";
            });
            Console.WriteLine("BinaryData(as int): " + BinaryDataString);

            // Substring(3) throws ArgumentOutOfRangeException when TextData has fewer than three
            // characters. Scanner and PScanData are left null for Toughbook scans.
            this.OnBarcodeScanned?.Invoke(this, new BarcodeScannedEventArgs()
            {
                Barcode = scanData.TextData.Substring(3), //Remove length (whoop whoop) in Beginning of barcode
            });

        }

        private void MotorolaBarcodeScanned(short eventType, ref string pscanData)
        {
            XDocument pscanXdoc = XDocument.Parse(pscanData);
            // Takes the first datalabel under arg-xml/scandata and strips every "0x". For example,
            // "0x41 0x42 0x43" becomes "41 42 43". If no datalabel exists, FirstOrDefault yields
            // null and Replace throws.
            string dataLabel = pscanXdoc.Descendants("arg-xml").Descendants("scandata").Elements().Where(e => e.Name == "datalabel").Select(e => e.Value).FirstOrDefault().Replace("0x", "");
            string scannerScanningId = (pscanXdoc.Descendants("scannerID").FirstOrDefault())?.Value;
            Console.WriteLine(scannerScanningId);

            // Every scan issues a fresh COM query for the scanner list and matches the event's
            // scannerID text against each ScannerId.
            BarcodeScanner scanningScanner = this.GetScanners().FirstOrDefault(s => s.ScannerId == scannerScanningId);

            // Each space-separated piece is parsed as hex. Continuing the example, 41 42 43 become
            // 65, 66 and 67, and those append as "ABC". An empty piece, for example from a double
            // space, makes int.Parse throw.
            IEnumerable<int> decimalValues = dataLabel.Split(' ').Select(a => int.Parse(a, System.Globalization.NumberStyles.HexNumber));

            StringBuilder barcodeString = new StringBuilder();
            foreach (int d in decimalValues)
                barcodeString.Append((char)d);

            this.OnBarcodeScanned?.Invoke(this, new BarcodeScannedEventArgs()
            {
                Barcode = barcodeString.ToString(),
                Scanner = scanningScanner,
                PScanData = pscanData,
            });
        }

        /// <summary>
        /// Each reader is handled in its own try block, so a failure on one still lets the
        /// remaining readers be disabled and uninitialized.
        /// </summary>
        public void Dispose()
        {
            if (toughScanners == null)
                return;
            foreach (Panasonic.Toughbook.BCR.BarcodeScanner b in toughScanners)
            {
                try
                {
                    if (b.IsEnabled)
                        b.Disable();
                    b.Uninitialize();
                }
                catch
                {
                    //Silently ignore failure. If disabled fails and uninitialize is called then form hangs on exit.
                }
            }
        }

        #region Events
        /// <summary>
        /// A public delegate field, null until assigned or added to, which is why both sources
        /// invoke it with ?.
        /// </summary>
        public EventHandler<BarcodeScannedEventArgs> OnBarcodeScanned;
        #endregion
    }

    /// <summary>
    /// Scanner and PScanData are filled only for COM scans. Toughbook scans set only Barcode.
    /// </summary>
    public class BarcodeScannedEventArgs
    {
        public BarcodeScanner Scanner;
        public string Barcode;
        public string PScanData;
    }




}
