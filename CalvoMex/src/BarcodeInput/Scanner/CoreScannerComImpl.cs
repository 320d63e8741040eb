/*
 * Wraps the CoreScanner COM object. Commands are sent as XML strings through ExecCommand with an
 * opcode taken from ScannerCommand. Each call's integer status is converted to ScannerStatus and
 * checked by ValidateStatus, which throws for anything other than Success. The constructor hooks
 * the COM barcode event and forwards it to WhenBarcodeScanned. Manager calls Open and then
 * RegisterEvents before handing the instance out. Discovery takes two steps: list the scanner ids,
 * then for each id fetch its attribute ids and their values, which ScannerInfo parses.
 */
namespace CalvoMex.BarcodeInput.Scanner
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Xml.Linq;

   using CoreScanner;

   /// <summary>
   ///    Provides a basic eventing implementation for CoreScanner Communications.
   /// </summary>
   internal class CoreScannerComImpl : ICoreScanner
   {
      #region Fields

      /// <summary>
      /// This single COM object serves every command and carries the barcode event subscription.
      /// </summary>
      private readonly CCoreScanner _cCoreScanner;

      #endregion

      #region Events

      /// <summary>
      /// Null until someone subscribes, which is why the forwarder invokes it with ?.
      /// </summary>
      public EventHandler<BarcodeEventArgs> WhenBarcodeScanned { get; set; }

      #endregion // Events

      public CoreScannerComImpl()
      {
         this._cCoreScanner = new CCoreScannerClass();
         // Subscribing here means events are forwarded from construction onward, before any events
         // are registered with the server.
         this._cCoreScanner.BarcodeEvent += this.CCoreScannerOnBarcodeEvent;
      }

      #region Methods

      /// <summary>
      /// Three statuses map to specific exception types. Any other value except Success throws
      /// InvalidOperationException naming the status. Success returns normally.
      /// </summary>
      private void ValidateStatus(ScannerStatus status)
      {
         switch (status)
         {
            case ScannerStatus.CommLibUnavailable:
               throw new InvalidOperationException("COM library unavailable");
            case ScannerStatus.InvalidAppHandle:
               throw new ArgumentException("Application handle is invalid");
            case ScannerStatus.OperationFailed:
               throw new Exception("Operation Failed");
            default:
               if (status != ScannerStatus.Success)
                  throw new InvalidOperationException("Scanner status " + status);
               break;
         }
      }

      /// <summary>
      ///    Called when a barcode is scanned from a bar code scanner CoreScanner communication is connected to.
      /// </summary>
      /// <param name="eventType">A value representing the type of event that occured during a scan.</param>
      /// <param name="pscanData">The data received when a barcode is scanned.</param>
      private void CCoreScannerOnBarcodeEvent(short eventType, ref string pscanData)
      {
         // The event type and the raw scan string are passed through unchanged; BarcodeEventArgs
         // does the parsing.
         this.WhenBarcodeScanned?.Invoke(this, new BarcodeEventArgs(eventType, pscanData));
      }

      public void Open(ScannerTypes scannerTypes)
      {
         int status;
         // GetFlags turns the combined ScannerTypes value into the member values set in it, as
         // shorts. The array length is passed as the count.
         var scannerTypesArray = scannerTypes.GetFlags<short>().ToArray();

         this._cCoreScanner.Open(Application.Handle.ToValue(), scannerTypesArray, (short)scannerTypesArray.Length, out status);
         this.ValidateStatus(status.ToStatusEnum());
      }

      public void Close()
      {
         int status;
         this._cCoreScanner.Close(Application.Handle.ToValue(), out status);
         this.ValidateStatus(status.ToStatusEnum());
      }

      public void RegisterEvents(Scanner.ScannerEvents scannerEvents)
      {
         string usXmlInArgs, usXmlOutArgs;
         int status = 0;
         // For example, Barcode | Other gives [1, 32] and a count of 2. That produces two arg-int
         // elements, "2" and "1,32".
         var scannerEventArray = scannerEvents.GetFlags<int>().ToArray();
         var numberOfEvents = scannerEventArray.Length;
         // When no flags are set, no command is sent and the initial status of 0 is what
         // ValidateStatus checks.
         if (numberOfEvents > 0)
         {
            usXmlInArgs =
               new XElement("inArgs",
                  new XElement("cmdArgs",
                     new XElement("arg-int", numberOfEvents),
                     new XElement("arg-int", string.Join(",", scannerEventArray))
                  )
               ).ToString();

            this._cCoreScanner.ExecCommand(ScannerCommand.RegisterEvents.ToValue(), ref usXmlInArgs, out usXmlOutArgs, out status);
         }
         this.ValidateStatus(status.ToStatusEnum());
      }

      public void UnregisterEvents(Scanner.ScannerEvents scannerEvents)
      {
         string usXmlInArgs, usXmlOutArgs;
         var scannerEventArray = scannerEvents.GetFlags<int>().ToArray();
         var numberOfEvents = scannerEventArray.Length;
         // Unlike RegisterEvents, the status is validated only when a command was actually sent.
         if (numberOfEvents > 0)
         {
            usXmlInArgs =
               new XElement("inArgs",
                  new XElement("cmdArgs",
                     new XElement("arg-int", numberOfEvents),
                     new XElement("arg-int", string.Join(",", scannerEventArray))
                  )
               ).ToString();

            int status;
            this._cCoreScanner.ExecCommand(ScannerCommand.UnregisterEvents.ToValue(), ref usXmlInArgs, out usXmlOutArgs, out status);
            this.ValidateStatus(status.ToStatusEnum());
         }
      }

      public IEnumerable<ScannerInfo> GetScanners()
      {
         short numberOfScanners;
         int status;
         string outXml;
         // The 255-slot array receives the scanner ids. Only the first numberOfScanners entries
         // are used.
         var scannerArray = new int[255];
         this._cCoreScanner.GetScanners(out numberOfScanners, scannerArray, out outXml, out status);
         this.ValidateStatus(status.ToStatusEnum());
         // The query is lazy, so GetScannerInfo runs again each time the result is enumerated. A
         // scanner whose info fails to load for any reason becomes null and is filtered out
         // instead of failing the whole list.
         return scannerArray.Take(numberOfScanners).Select(scannerId =>
         {
            try
            {
               return this.GetScannerInfo(scannerId);
            }
            catch
            {
               return null;
            }
         }).Where(scannerInfo => scannerInfo != null);
      }

      public ScannerInfo GetScannerInfo(int scannerId)
      {
         // The first command, GetAllAttributes, returns the ids of every attribute the scanner
         // has.
         var inXml = new XElement("inArgs", new XElement("scannerID", scannerId)).ToString();
         string outXml;
         int status;
         this._cCoreScanner.ExecCommand(ScannerCommand.GetAllAttributes.ToValue(), ref inXml, out outXml, out status);
         this.ValidateStatus(status.ToStatusEnum());

         var outArgs = XElement.Parse(outXml);
         // The ids are joined into a comma list for the second request. For example, attribute
         // elements 1, 2 and 535 become attrib_list "1,2,535".
         inXml =
            new XElement("inArgs",
               new XElement("scannerID", scannerId),
               new XElement("cmdArgs",
                  new XElement("arg-xml",
                     new XElement("attrib_list",
                        string.Join(",", outArgs.Descendants().Where(e => e.Name == "attribute" ).Select(e => e.Value)))
                     )
                  )
               ).ToString();

         // GetAttribute fetches the values for all of those ids at once. ScannerInfo then needs
         // ids 20007 and 535 to be present in the reply.
         this._cCoreScanner.ExecCommand(ScannerCommand.GetAttribute.ToValue(), ref inXml, out outXml, out status);
         this.ValidateStatus(status.ToStatusEnum());

         return new ScannerInfo(outXml);
      }

      #endregion // Methods
   }
}
