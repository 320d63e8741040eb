using System.Runtime.InteropServices;
using Panasonic.Toughbook.BCR;

namespace CalvoMex.BarcodeInput.Scanner
{
	public class Toughbook_wrapper
    {
		[DllImport("Toughbook_DotNET.dll", EntryPoint = "GetBarcodeDevices", CallingConvention = CallingConvention.Cdecl,CharSet = CharSet.Auto)]
		public static extern BarcodeScanner[] GetBCRDevices();
    }
}
