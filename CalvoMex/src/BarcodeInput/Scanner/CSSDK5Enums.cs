/*
 * Provides the types the CoreScanner wrapper is built on. ScannerCommand values are passed as the
 * opcode to ExecCommand in CoreScannerComImpl. ScannerEvents is split into single flags for event
 * registration. Application.Handle supplies the handle value 0 for Open and Close. ICoreScanner is
 * the shape that Manager hands out to callers.
 */
namespace CalvoMex.BarcodeInput.Scanner
{
   using System;

   //Description is represtantive for API. Name is used for this program.
   internal enum ScannerCommand
   {
      /// <summary>
      /// Each value goes to the COM server unchanged as an opcode through ToValue, so renumbering a
      /// member changes the command that is actually sent.
      /// </summary>
      GetVersion = 1000,
      RegisterEvents = 1001,
      UnregisterEvents = 1002,
      ClaimDevice = 1500,
      ReleaseDevice = 1501,
      AbortMacroPdf = 2000,
      ArborUpdateFirmware = 2001, //Not supported
      DeviceAimOff = 2002,
      DeviceAimOn = 2003,
      FlushMacroPdf = 2005,
      GetAllParamters = 2006,
      GetParameters = 2007, //Not supported
      DeviceGetScannerCapabilities = 2008 /*Not supported*/,
      DeviceLedOff = 2009,
      DeviceLedOn = 2010,
      DevicePullTrigger = 2011,
      DeviceReleaseTrigger = 2012,
      DeviceScanDisable = 2013,
      DeviceScanEnable = 2014,
      SetParamterDefaults = 2015,
      DeviceSetParameters = 2016,
      SetParameterPersistance = 2017,
      DeviceBeepControl = 2018,
      RebootScanner = 2019,
      DeviceCaptureImage = 3000,
      AborImageTransfer = 3001,
      DeviceCaptureBarcode = 3500,
      DeviceCaptureVideo = 4000,
      GetAllAttributes = 5000,
      GetAttribute = 5001,
      GetNextAttribute = 5002,
      SetAttribute = 5004,
      StoreAttribute = 5005,
   }

   /// <summary>
   /// Each member is a separate bit, so GetFlags can recover the members from a combination. For
   /// example, Barcode | Other is 33, which splits into 1 and 32 for registration.
   /// </summary>
   [Flags]
   public enum ScannerEvents
   {
      Barcode = 1,
      Image = 2,
      Video = 4,
      Rmd = 8,
      Pnp = 16,
      Other = 32,
   }

   /// <summary>
   /// The short base type matches the short eventType argument that the barcode event callback
   /// receives.
   /// </summary>
   internal enum BarcodeEventType : short //https://developer.motorolasolutions.com/docs/DOC-1174
   {
      //Description = "Scanner decode" , Name = used in this app
      /// <summary>
      /// Scanner has succesfully decoded a barcode.
      /// </summary>
      ScannerDecodeGood = 1 //Others found in API
   }

   internal enum BarcodeDataType
   {
      Code39 = 1,
      Codabar = 2,
      Code128 = 3,
      Discrete2Of5 = 4,
      Iata = 5,
      Interleaved2Of5 = 6,
      Code93 = 7,
      Upca = 8,
      Upce0 = 9,
      Ean8 = 10,
      Ean13 = 11,
      Code11 = 12,
      Code49 = 13,
      Msi = 14,
      Ean128 = 15,
      Upce1 = 16,
      Pdf417 = 17
   }

   internal enum Application
   {
      /// <summary>
      /// Open and Close pass this value, 0, as the application handle.
      /// </summary>
      Handle = 0x00
   }

   /// <summary>
   /// WhenBarcodeScanned is a settable delegate property rather than an event. Any holder can add
   /// with +=, and a plain assignment replaces every existing subscriber.
   /// </summary>
   internal interface ICoreScanner
   {
      System.Collections.Generic.IEnumerable<ScannerInfo> GetScanners();

      ScannerInfo GetScannerInfo(int scannerId);

      EventHandler<BarcodeEventArgs> WhenBarcodeScanned { get; set; }
   }
}
