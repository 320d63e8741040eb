/*
 * Holds two numbering tables. SCANNER_EVENTS uses powers of two so that members can be combined as
 * bits. ScannerOpCodes maps command names to numeric opcodes. Where names overlap, the numbers
 * match ScannerCommand in CSSDK5Enums, for example GetVersion 1000, ClaimDevice 1500 and
 * AttrGetall/GetAllAttributes 5000.
 */
namespace CalvoMex.BarcodeInput.Scanner
{
   /// <summary>
   /// This enum has the same values as ScannerEvents but no [Flags] attribute, so ToString of a
   /// combined value prints a number rather than member names.
   /// </summary>
   public enum SCANNER_EVENTS
   {
      Barcode = 1,

      Image = 2,

      Video = 4,

      /// <summary>
      /// Not Implemented Yet
      /// </summary>
      Rmd = 8,

      /// <summary>
      /// Not Implemented Yet
      /// </summary>
      Pnp = 16,

      Other = 32,
   }

   /// <summary>
   /// The values fall in ranges by kind of operation: the 1000s for version and event registration,
   /// 1500s for claim and release, 2000s for device control, 3000–4000 for capture, the 5000s for
   /// attributes and firmware, the 6000s for port, host and keyboard settings, and the 7000s for
   /// the scale.
   /// </summary>
   public enum ScannerOpCodes
   {
      GetVersion = 1000,

      RegisterForEvents = 1001,

      UnregisterForEvents = 1002,

      ClaimDevice = 1500,

      ReleaseDevice = 1501,

      AbortMacropdf = 2000,

      AbortUpdateFirmware = 2001,

      AimOff = 2002,

      AimOn = 2003,

      FlushMacropdf = 2005,

      DevicePullTrigger = 2011,

      DeviceReleaseTrigger = 2012,

      ScanDisable = 2013,

      ScanEnable = 2014,

      SetParameterDefaults = 2015,

      DeviceSetParameters = 2016,

      SetParameterPersistance = 2017,

      RebootScanner = 2019,

      DeviceCaptureImage = 3000,

      DeviceCaptureBarcode = 3500,

      DeviceCaptureVideo = 4000,

      AttrGetall = 5000,

      AttrGet = 5001,

      AttrGetnext = 5002,

      AttrSet = 5004,

      AttrStore = 5005,

      GetDeviceTopology = 5006,

      StartNewFirmware = 5014,

      UpdateFirmware = 5016,

      UpdateFirmwareFromPlugin = 5017,

      UpdateDecodeTone = 5050,

      EraseDecodeTone = 5051,

      SetAction = 6000,

      DeviceSetSerialPortSettings = 6101,

      DeviceSwitchHostMode = 6200,

      KeyboardEmulatorEnable = 6300,

      KeyboardEmulatorSetLocale = 6301,

      KeyboardEmulatorGetConfig = 6302,

      ConfigureDadf = 6400,

      ResetDadf = 6401,

      ScaleReadWeight = 7000,

      ScaleZeroScale = 7002,

      ScaleSystemReset = 7015,
   }
}
