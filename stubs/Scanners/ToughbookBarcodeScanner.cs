// Stand-in for the Panasonic Toughbook barcode reader API (namespace Panasonic.Toughbook.BCR): a plain built-in
// reader. GetBarcodeDevices lists the readers attached to this stand-in; an initialized and enabled reader turns a
// scanned label into scan data (text data prefixed with its three-digit length, AIM identifier apart) and raises
// DataReceived.
using System;
using System.Collections.Generic;
using System.Text;

namespace Panasonic.Toughbook.BCR
{
    public class ScanDataEventArgs : EventArgs
    {
        public string AimTextData { get; private set; }

        public int AimLength { get; private set; }

        public byte[] AimBinaryData { get; private set; }

        public string TextData { get; private set; }

        public int DataLength { get; private set; }

        public byte[] BinaryData { get; private set; }

        public ScanDataEventArgs(byte[] aimData, byte[] data)
        {
            AimBinaryData = aimData;
            AimLength = aimData.Length;
            AimTextData = Encoding.ASCII.GetString(aimData);
            BinaryData = data;
            DataLength = data.Length;
            TextData = Encoding.ASCII.GetString(data);
        }
    }

    public class BarcodeScanner
    {
        private static readonly List<BarcodeScanner> attached = new List<BarcodeScanner>();

        public bool IsInitialized { get; private set; }

        public bool IsEnabled { get; private set; }

        public event EventHandler<ScanDataEventArgs> DataReceived;

        public static BarcodeScanner[] GetBarcodeDevices()
        {
            lock (attached)
            {
                return attached.ToArray();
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

        public void Initialize()
        {
            IsInitialized = true;
        }

        public void Uninitialize()
        {
            IsEnabled = false;
            IsInitialized = false;
        }

        public void Enable()
        {
            if (!IsInitialized)
            {
                throw new InvalidOperationException("The barcode reader is not initialized.");
            }
            IsEnabled = true;
        }

        public void Disable()
        {
            IsEnabled = false;
        }

        /// <summary>
        /// Reads a label with its AIM symbology identifier; nothing is reported while the reader is disabled.
        /// </summary>
        public void Scan(string aimIdentifier, string label)
        {
            if (!IsEnabled)
            {
                return;
            }
            byte[] data = Encoding.ASCII.GetBytes(label.Length.ToString("D3") + label);
            DataReceived?.Invoke(this, new ScanDataEventArgs(Encoding.ASCII.GetBytes(aimIdentifier), data));
        }
    }
}
