namespace CalvoMex.BarcodeInput.Scanner
{
   public enum CoreScannerStatus : short
   {
      /// <summary>The operation completed successfully.</summary>
      Success = 0,

      /// <summary>The Core Scanner Server operation has been locked by another application instance.</summary>
      StatusLocked = 10,

      /// <summary>The application handle passed in is invalid.</summary>
      ErrorInvalidApphandle = 100,

      /// <summary>The communications library is unavailable.</summary>
      ErrorCommlibUnavailable,

      /// <summary>The buffer pointer is null.</summary>
      ErrorNullBufferPointer,

      /// <summary>The buffer pointer is invalid.</summary>
      ErrorInvalidBufferPointer,

      /// <summary>The buffer size is invalid.</summary>
      ErrorIncorrectBufferSize,

      /// <summary>The types array contains duplicates.</summary>
      ErrorDuplicateTypes,

      /// <summary>The number of data types is invalid.</summary>
      ErrorIncorrectNumberOfTypes,

      /// <summary>An input argument is invalid.</summary>
      ErrorInvalidArg,

      /// <summary>The scanner id is invalid.</summary>
      ErrorScannerid,

      /// <summary>The number of event types is invalid.</summary>
      ErrorIncorrectNumberOfEvents,

      /// <summary>The event id is duplicated.</summary>
      ErrorDuplicateEventid,

      /// <summary>The event id is invalid.</summary>
      ErrorInvalidEventid,

      /// <summary>The scanner device is unavailable.</summary>
      ErrorDeviceUnavailable,

      /// <summary>The scanner operation code is invalid.</summary>
      ErrorInvalidOpcode,

      /// <summary>The scanner type value is invalid.</summary>
      ErrorInvalidType,

      /// <summary>The device does not support and requires asynchronous execution.</summary>
      ErrorAsyncNotSupported,

      /// <summary>The operation code is not supported.</summary>
      ErrorOpcodeNotSupported,

      /// <summary>The operation has failed. </summary>
      ErrorOperationFailed,

      /// <summary>The operation has failed.</summary>
      ErrorRequestFailed,

      /// <summary>The operation is not supported for auxiliary scanners.</summary>
      ErrorOperationNotSupportedForAuxiliaryScanners,

      /// <summary>The device is busy.</summary>
      ErrorDeviceBusy,
   }

   public enum DeviceClass
   {
      CordlessImager = 0x00,
      CordlessBase = 0x01
   }

}
