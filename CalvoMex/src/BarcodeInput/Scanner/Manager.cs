/*
 * Lazily creates one shared ICoreScanner while holding a lock. On first access it builds
 * CoreScannerComImpl, opens it for all scanner types and registers for Barcode and Other events,
 * and stores it only after both steps succeed. If either step throws, the field stays null and the
 * next access tries again. Every caller, including each MotorolaBarcodeScanner, shares this
 * instance and its WhenBarcodeScanned delegate.
 */
namespace CalvoMex.BarcodeInput.Scanner
{
   using CoreScanner;

   /// <summary>
   ///    Provides a minimal implementation to CoreScanner communication.
   /// </summary>
   internal class Manager
   {
      #region Singleton Implementation

      private static ICoreScanner _coreScannerInstance;

      private static readonly object CoreScannerMutex = new object();

      public static ICoreScanner Scanners
      {
         get
         {
            lock (CoreScannerMutex)
            {
               if (_coreScannerInstance == null)
               {
                  var coreScannerInstance = new CoreScannerComImpl();
                  coreScannerInstance.Open(ScannerTypes.All);
                  coreScannerInstance.RegisterEvents(ScannerEvents.Barcode | ScannerEvents.Other);
                  _coreScannerInstance = coreScannerInstance;
               }
               return _coreScannerInstance;
            }
         }
      }

      #endregion // Singleton Implementation
   }
}
