/*
 * Parses the XML reply from the GetAttribute command into scanner identity fields. scannerID is
 * read from the outArgs root. GUID, model number, serial number and an attrib_list of id/value
 * pairs are read from arg-xml. Attribute 20007 supplies the device class text and 535 the
 * manufacture date. A missing element, a missing attribute or unknown device class text throws.
 * Only a GUID that fails to parse is tolerated, and it becomes Guid.Empty.
 */
namespace CalvoMex.BarcodeInput.Scanner
{
   using System;
   using System.Linq;
   using System.Xml.Linq;

   /// <summary>
   ///    Describes information based upon the type of scanner connected to the machine.
   /// </summary>
   internal class ScannerInfo
   {
      #region Fields

      private readonly Guid _guid;

      #endregion // Fields

      #region Properties

      public DateTime DateOfManufacture { get; }

      public DeviceClass DeviceClass { get; }

      public Guid Guid => this._guid;

      public string ModelNumber { get; }

      public int ScannerId { get; }

      public string SerialNumber { get; }

      #endregion // Properties

      #region Constructors

      /// <summary>
      ///    Scans information describing a scanner based upon the information provided to describing the scanner.
      /// </summary>

      public ScannerInfo(string xmlArgs)
      {
         var rootXElement = XDocument.Parse(xmlArgs).Element("outArgs");

         var argXmlXElement = rootXElement.Element("arg-xml");
         var attributeList = argXmlXElement.Element("response").Element("attrib_list").Elements();
         // First throws InvalidOperationException when no attribute has this id, and a missing id
         // or value element throws NullReferenceException.
         var deviceClass = attributeList.First(a => a.Element("id").Value == "20007").Element("value").Value.Trim();// deviceclass = "Cordless Imager"
         var dateOfManufacturing = attributeList.First(a => a.Element("id").Value == "535").Element("value").Value.Trim();

         this.DeviceClass = this.ParseDeviceClass(deviceClass);
         // DateTime.Parse uses the current culture, so how the date text is read depends on the
         // machine's regional settings.
         this.DateOfManufacture = DateTime.Parse(dateOfManufacturing);
         if (!Guid.TryParse(argXmlXElement.Element("GUID").Value.Trim(), out this._guid))
         {
            this._guid = Guid.Empty;
         }

         this.ModelNumber = argXmlXElement.Element("modelnumber").Value.Trim();
         this.ScannerId = int.Parse(rootXElement.Element("scannerID").Value.Trim());
         this.SerialNumber = argXmlXElement.Element("serialnumber").Value.Trim();
      }

      /// <summary>
      /// Only the exact strings "Cordless Imager" and "Cordless Base" are accepted. Anything else
      /// throws ArgumentException, which GetScanners in CoreScannerComImpl catches, dropping that
      /// scanner from the list.
      /// </summary>
      private DeviceClass ParseDeviceClass(string dc)
      {
          switch (dc)
          {
              case "Cordless Imager":
                  return DeviceClass.CordlessImager;
              case "Cordless Base":
                  return DeviceClass.CordlessBase;
              default:
                  throw new ArgumentException();
          }
      }

      #endregion // Constructors
   }
}
