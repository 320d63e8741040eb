/*
 * Parses XML text sent by a barcode scanner into typed objects. BarcodeEventArgs walks a fixed
 * outArgs/arg-xml/scandata path of a scan event and decodes its hex byte lists, while
 * BarcodeScanner searches a device description at any depth and tolerates absent elements.
 * BarcodeReceivedEventArgs only carries a barcode string that is already decoded. Each constructor
 * parses its own string once and shares no state with the others.
 */
using System;
using System.Xml.Linq;
using System.Linq;

namespace CalvoMex.BarcodeInput.Scanner
{
    public class BarcodeReceivedEventArgs : EventArgs
    {
        public string Barcode { get; }

        public BarcodeReceivedEventArgs(string barcode)
        {
            Barcode = barcode;
        }
    }

    /// <summary>
    /// Read-only view of one scan event; every field is set once in the constructor from the
    /// event's XML.
    /// </summary>
    class BarcodeEventArgs : EventArgs
    {
        private readonly byte[] _dataLabel;
        private readonly BarcodeDataType _dataType;
        private readonly BarcodeEventType _eventType;
        private readonly Guid _guid;
        private readonly string _modelNumber;
        private readonly byte[] _rawData;
        private readonly int _scannerId;
        private readonly string _serialNumber;

        public byte[] DataLabel
        {
            get
            {
                return _dataLabel;
            }
        }

        public BarcodeDataType DataType
        {
            get
            {
                return _dataType;
            }
        }

        public BarcodeEventType EventType
        {
            get
            {
                return _eventType;
            }
        }

        public Guid Guid
        {
            get
            {
                return _guid;
            }
        }

        public string ModelNumber
        {
            get
            {
                return _modelNumber;
            }
        }

        public byte[] RawData
        {
            get
            {
                return _rawData;
            }
        }

        public int ScannerId
        {
            get
            {
                return _scannerId;
            }
        }

        public string SerialNumber
        {
            get
            {
                return _serialNumber;
            }
        }

        /// <summary>
        /// Expects root outArgs with a scannerID child and an arg-xml/scandata element holding
        /// datalabel, datatype, GUID, modelnumber, rawdata and serialnumber; a missing element
        /// makes .Value throw NullReferenceException and an unparsable number or GUID throws from
        /// its Parse call, so construction either fully succeeds or throws.
        /// </summary>
        public BarcodeEventArgs(short eventType, string pscanData)
        {
            var outArg = XDocument.Parse(pscanData).Element("outArgs");
            var outData = outArg.Element("arg-xml").Element("scandata");
            
            // Each space-separated token loses its 0x prefix and is read as hex, e.g. "0x31 0x32"
            // gives bytes 49 and 50; tokens must be split by single spaces, since an empty token
            // from a double space or blank text fails byte.Parse.
            _dataLabel = outData.Element("datalabel").Value.Trim().Split(' ').Select(s => byte.Parse(s.Replace("0x", string.Empty), System.Globalization.NumberStyles.HexNumber)).ToArray();
            // The integer is cast straight to the enum, so an undefined number still yields a
            // BarcodeDataType value rather than failing.
            _dataType = (BarcodeDataType)int.Parse(outData.Element("datatype").Value.Trim());
            _eventType = (BarcodeEventType)eventType;
            _guid = Guid.Parse(outData.Element("GUID").Value.Trim());
            _modelNumber = outData.Element("modelnumber").Value.Trim();
            _rawData = outData.Element("rawdata").Value.Trim().Split(' ').Select(s => byte.Parse(s.Replace("0x", string.Empty), System.Globalization.NumberStyles.HexNumber)).ToArray();
            // scannerID is read from outArgs itself, not from scandata like the other fields.
            _scannerId = int.Parse(outArg.Element("scannerID").Value.Trim());
            _serialNumber = outData.Element("serialnumber").Value.Trim();
        }
    }

    public class BarcodeScanner
    {
        public string ScannerId { get; set; }
        public string SerialNumber { get; set; }
        public string Guid { get; set; }
        public string Vid { get; set; }
        public string Pid { get; set; }
        public string ModelNumber { get; set; }
        public string ManufactureDate { get; set; }
        public string Firmware { get; set; }

        /// <summary>
        /// Descendants searches the whole document, so each property takes the first matching
        /// element in document order; absent elements leave the property null, except ScannerId,
        /// which falls back to "0".
        /// </summary>
        public BarcodeScanner(string barcodeXml)
        {

            var barcodeAsXml = XDocument.Parse(barcodeXml);

            //Grabs the scanner ID from XML and stores it as an attribute.
            //First because sometimes we receive a arrival event with id and we don't want to overwirte it.
            ScannerId = barcodeAsXml.Descendants("scannerID").FirstOrDefault()?.Value ?? "0";

            SerialNumber = barcodeAsXml.Descendants("serialnumber").FirstOrDefault()?.Value;
            Guid = barcodeAsXml.Descendants("GUID").FirstOrDefault()?.Value;
            Vid = barcodeAsXml.Descendants("VID").FirstOrDefault()?.Value;
            Pid = barcodeAsXml.Descendants("PID").FirstOrDefault()?.Value;
            ModelNumber = barcodeAsXml.Descendants("modelnumber").FirstOrDefault()?.Value;
            ManufactureDate = barcodeAsXml.Descendants("DoM").FirstOrDefault()?.Value;
            Firmware = barcodeAsXml.Descendants("firmware").FirstOrDefault()?.Value;
        }
    }
}
