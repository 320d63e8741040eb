/*
 * Returns the barcode reader devices reported by the scanner library.
 */
using Panasonic.Toughbook.BCR;

namespace CalvoMex.BarcodeInput.Scanner
{
	public class Toughbook_wrapper
    {
		public static Panasonic.Toughbook.BCR.BarcodeScanner[] GetBCRDevices()
		{
			return Panasonic.Toughbook.BCR.BarcodeScanner.GetBarcodeDevices();
		}
    }
}
