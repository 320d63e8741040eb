// Stand-in for the Zebra CoreScanner COM API (namespace CoreScanner): a plain scanner service. Scanners are
// attached to it as ScannerDevice objects; GetScanners lists them, ExecCommand answers event registration and
// attribute queries from the device's own attributes, and a device's Scan raises BarcodeEvent with the scan
// data of the label it was given on every opened service object.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace CoreScanner
{
    public delegate void _ICoreScannerEvents_BarcodeEventEventHandler(short eventType, ref string pscanData);

    public interface CCoreScanner
    {
        event _ICoreScannerEvents_BarcodeEventEventHandler BarcodeEvent;

        void Open(int appHandle, short[] sfScannerTypes, short lengthOfScannerTypes, out int status);

        void Close(int appHandle, out int status);

        void GetScanners(out short numberOfScanners, int[] sfScannerIDList, out string outXml, out int status);

        void ExecCommand(int opcode, ref string inXml, out string outXml, out int status);
    }

    public class CCoreScannerClass : CCoreScanner
    {
        private const int StatusSuccess = 0;
        private const int StatusInvalidArg = 107;
        private const int StatusInvalidScannerId = 108;
        private const int StatusOpcodeNotSupported = 116;
        private const int StatusClosed = 202;

        internal static readonly List<CCoreScannerClass> OpenedServices = new List<CCoreScannerClass>();

        public event _ICoreScannerEvents_BarcodeEventEventHandler BarcodeEvent;

        public void Open(int appHandle, short[] sfScannerTypes, short lengthOfScannerTypes, out int status)
        {
            if (sfScannerTypes == null || lengthOfScannerTypes < 1 || lengthOfScannerTypes > sfScannerTypes.Length)
            {
                status = StatusInvalidArg;
                return;
            }
            lock (OpenedServices)
            {
                if (!OpenedServices.Contains(this))
                {
                    OpenedServices.Add(this);
                }
            }
            status = StatusSuccess;
        }

        public void Close(int appHandle, out int status)
        {
            lock (OpenedServices)
            {
                status = OpenedServices.Remove(this) ? StatusSuccess : StatusClosed;
            }
        }

        public void GetScanners(out short numberOfScanners, int[] sfScannerIDList, out string outXml, out int status)
        {
            // Only scanners added through ScannerDevice.Attach are listed here, where the
            // CoreScanner service lists the scanners actually connected to the computer.
            List<ScannerDevice> devices = ScannerDevice.AttachedDevices();
            numberOfScanners = (short)Math.Min(devices.Count, sfScannerIDList.Length);
            for (int i = 0; i < numberOfScanners; i++)
            {
                sfScannerIDList[i] = devices[i].ScannerId;
            }
            outXml = new XElement("scanners", devices.Select(d => d.ToScannerXml())).ToString();
            status = StatusSuccess;
        }

        public void ExecCommand(int opcode, ref string inXml, out string outXml, out int status)
        {
            outXml = "";
            XElement inArgs = XElement.Parse(inXml);
            switch (opcode)
            {
                // Registering and unregistering are answered with success but nothing is recorded,
                // so BarcodeEvent fires on every opened service whether or not events were
                // registered; the CoreScanner service delivers barcode events only to an
                // application that registered for them.
                case 1001: // register events
                case 1002: // unregister events
                    status = StatusSuccess;
                    return;
                case 5000: // all attribute ids
                case 5001: // attribute values
                    break;
                // Every opcode other than event registration and the two attribute queries gives
                // status 116 here, whereas the CoreScanner service carries out further commands
                // such as beeping or setting attributes.
                default:
                    status = StatusOpcodeNotSupported;
                    return;
            }

            int scannerId;
            ScannerDevice device = int.TryParse((string)inArgs.Element("scannerID"), out scannerId)
                ? ScannerDevice.AttachedDevices().FirstOrDefault(d => d.ScannerId == scannerId)
                : null;
            if (device == null)
            {
                status = StatusInvalidScannerId;
                return;
            }

            IEnumerable<int> ids = device.Attributes.Keys;
            if (opcode == 5001)
            {
                string list = (string)inArgs.Descendants("attrib_list").FirstOrDefault() ?? "";
                ids = list.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).Where(device.Attributes.ContainsKey);
            }
            outXml = new XElement("outArgs",
                new XElement("scannerID", device.ScannerId),
                new XElement("arg-xml",
                    new XElement("modelnumber", device.ModelNumber),
                    new XElement("serialnumber", device.SerialNumber),
                    new XElement("GUID", device.Guid.ToString("N").ToUpperInvariant()),
                    new XElement("response",
                        new XElement("opcode", opcode),
                        new XElement("attrib_list", ids.Select(id => opcode == 5000
                            ? new XElement("attribute", id)
                            : new XElement("attribute", new XElement("id", id), new XElement("value", device.Attributes[id]))))))).ToString();
            status = StatusSuccess;
        }

        internal void RaiseBarcodeEvent(short eventType, string scanData)
        {
            BarcodeEvent?.Invoke(eventType, ref scanData);
        }
    }

    /// <summary>
    /// A scanner attached to the stand-in service: it lists itself with its identity and attributes and turns a
    /// scanned label into the service's scan data.
    /// </summary>
    public class ScannerDevice
    {
        private static readonly List<ScannerDevice> attached = new List<ScannerDevice>();

        public int ScannerId { get; private set; }

        public string ModelNumber { get; set; }

        public string SerialNumber { get; set; }

        public Guid Guid { get; set; }

        /// <summary>Attribute values by attribute id, as the service reports them.</summary>
        public Dictionary<int, string> Attributes { get; private set; }

        public ScannerDevice(int scannerId)
        {
            ScannerId = scannerId;
            ModelNumber = "";
            SerialNumber = "";
            Guid = Guid.NewGuid();
            Attributes = new Dictionary<int, string>();
        }

        internal static List<ScannerDevice> AttachedDevices()
        {
            lock (attached)
            {
                return new List<ScannerDevice>(attached);
            }
        }

        public void Attach()
        {
            lock (attached)
            {
                if (!attached.Contains(this))
                {
                    attached.Add(this);
                }
            }
        }

        public void Detach()
        {
            lock (attached)
            {
                attached.Remove(this);
            }
        }

        internal XElement ToScannerXml()
        {
            return new XElement("scanner",
                new XElement("scannerID", ScannerId),
                new XElement("serialnumber", SerialNumber),
                new XElement("GUID", Guid.ToString("N").ToUpperInvariant()),
                new XElement("modelnumber", ModelNumber));
        }

        /// <summary>
        /// Reads a label: every opened service raises a good-decode barcode event whose scan data carries the
        /// label bytes in hexadecimal.
        /// </summary>
        public void Scan(byte[] label, int dataType)
        {
            string hex = string.Join(" ", label.Select(b => "0x" + b.ToString("X2")));
            string scanData = new XElement("outArgs",
                new XElement("scannerID", ScannerId),
                new XElement("arg-xml",
                    new XElement("scandata",
                        new XElement("modelnumber", ModelNumber),
                        new XElement("serialnumber", SerialNumber),
                        new XElement("GUID", Guid.ToString("N").ToUpperInvariant()),
                        new XElement("datatype", dataType),
                        new XElement("datalabel", hex),
                        new XElement("rawdata", hex)))).ToString();
            List<CCoreScannerClass> services;
            lock (CCoreScannerClass.OpenedServices)
            {
                services = new List<CCoreScannerClass>(CCoreScannerClass.OpenedServices);
            }
            foreach (CCoreScannerClass service in services)
            {
                service.RaiseBarcodeEvent(1, scanData);
            }
        }
    }
}
