namespace CalvoMex.BarcodeInput.Scanner
{
    /// <summary>
    /// This enumerates the status flags that may be returned by the ADI API
    /// </summary>
    internal enum ScannerStatus : int
    {
        Success = 0,
        Locked = 10,
        InvalidAppHandle = 100,
        CommLibUnavailable = 101,
        NullBufferPointer = 102,
        InvalidBufferPointer = 103,
        IncorrectBufferSize = 104,
        DuplicateTypes = 105,
        IncorrectNumberOfTypes = 106,
        InvalidArg = 107,
        InvalidScannerId = 108,
        IncorrectNumberOfEvents = 109,
        DuplicateEventId = 110,
        InvalidEventId = 111,
        DeviceUnavailable = 112,
        InvalidOpcode = 113,
        InvalidType = 114,
        AsyncNotSupported = 115,
        OpcodeNotSupported = 116,
        OperationFailed = 117,
        RequestFailed = 118,

        AlreadyOpened = 200,
        AlreadyClosed = 201,
        Closed = 202,

        InvalidXml = 300,
        XmlReaderNotCreated = 301,
        XmlReaderInputNotSet = 302,
        XmlPropertyNotSet = 303,
        XmlWriterNotCreated = 304,
        XmlWriterOutputNotSet = 305,
        XmlWriterProprtyNotSet = 306,
        XmlElementCantRead = 307,
        XmlInvalidArg = 308,
        XmlWriteFail = 309,
        XmlInXmlLengthExceeded = 310,
        XmlExceedBufferLength = 311,

        NullPointer = 400,
        DuplicateClient = 401,

        FirmwareInvalidDatFile = 500,
        FirmwareUpdateFailedInScanner = 501,
        FirmwareReadFailedDatFile = 502,
        FirmwareUpdateInProgress = 503,
        FirmwareUpdateAlreadyAborted = 504, // stop called on already aborted watcher or a watcher which already aborted
        FirmwareUpdateAborted = 505,  // .Abort was called
        FirmwareScannerDetached = 506, // Scanner detached

        FirmwareSwCampResident = 600,
    }

    /// <summary>
    /// This enumerates the scanner types
    /// </summary>
    internal enum ScannerTypes : short
    {
        All = 1,
        Snapi = 2,
        Ssi = 3,
        Rsm = 4,
        Imaging = 5,
        Ibmhid = 6,
        Nixmodb = 7,
        Hidkb = 8,
    }
}
