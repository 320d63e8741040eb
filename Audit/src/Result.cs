/*
 * Outcome of a view-model action such as LocationViewModel.CreateOrActivateLocation. Okay is the
 * same value as Success, so a caller testing either name reads the same result.
 */
namespace Audit
{
    public enum Result
    {
        Success,
        Failure,
        Okay = Success
    }

    /// <summary>
    /// Outcome of MainViewModel.ConnectBarcodeReader. The window reads the same outcomes under
    /// NoScannersFound and Exception, which are the same values as BarcodeScannerNotFound and
    /// BarcodeScannerFailed.
    /// </summary>
    public enum BarcodeScannerResult
    {
        Success,
        BarcodeScannerNotFound,
        BarcodeScannerFailed,
        NoScannersFound = BarcodeScannerNotFound,
        Exception = BarcodeScannerFailed
    }

    /// <summary>
    /// Which unit setting a device mode's readings are shown in (MainWindow.GetUnitsToChange).
    /// </summary>
    public enum ChangeDeviceUnits
    {
        Speed,
        Energy,
        Angular
    }
}
