/*
 * Event argument types, each of which names the EZSimpleDevice it concerns. Alongside it they
 * carry what the device reported: an error message, a reading, a ready kind, downloaded curve
 * points, a failed download command, or whether it is sending and receiving. Every type takes its
 * values in its constructor and only exposes them through properties with private setters, so a
 * handler can read them but not replace them. The device is passed by reference, so a handler sees
 * its current state, not its state when the event was raised.
 */
using System;
using System.Collections.ObjectModel;
using CalvoMex.EZAnything.Data;
using CalvoMex.EZAnything.Data.Models;

namespace CalvoMex.EZAnything
{
    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(EZSimpleDevice device, string message)
        {
            Device = device;
            Message = message;
        }

        public EZSimpleDevice Device { get; private set; }

        public string Message { get; private set; }
    }

    public class MeasurementEventArgs : EventArgs
    {
        public MeasurementEventArgs(EZSimpleDevice device, Measurement measurement)
        {
            Device = device;
            // The reading is kept as given, so changes a handler makes to it also show wherever
            // else the same Measurement is held.
            Measurement = measurement;
        }

        public EZSimpleDevice Device { get; private set; }

        public Measurement Measurement { get; private set; }
    }

    public class ReadyEventArgs : EventArgs
    {
        public ReadyEventArgs(EZSimpleDevice device, ReadyType type)
        {
            Device = device;
            Type = type;
        }

        public EZSimpleDevice Device { get; private set; }

        public ReadyType Type { get; private set; }
    }

    public class SessionEndEventArgs : EventArgs
    {
        public SessionEndEventArgs(EZSimpleDevice device)
        {
            Device = device;
        }

        public EZSimpleDevice Device { get; private set; }
    }

    public class DownloadDataEventArgs : EventArgs
    {
        public DownloadDataEventArgs(EZSimpleDevice device, string messageType, ObservableCollection<CurveData> data)
        {
            Device = device;
            MessageType = messageType;
            // The collection is stored, not copied, so points the raiser adds or removes later,
            // and changes a handler makes, show on both sides.
            Data = data;
        }

        public EZSimpleDevice Device { get; private set; }

        public string MessageType { get; private set; }

        public ObservableCollection<CurveData> Data { get; private set; }
    }

    public class DownloadDataErrorEventArgs : EventArgs
    {
        public DownloadDataErrorEventArgs(EZSimpleDevice device, string messageType)
        {
            Device = device;
            MessageType = messageType;
        }

        public EZSimpleDevice Device { get; private set; }

        /// <summary>
        /// The download command that failed: "ReadForceData", "ReadGyroData", "ReadPressureData" or "ReadManualData".
        /// </summary>
        public string MessageType { get; private set; }
    }

    /// <summary>
    /// A gauge in manual mode has a curve ready to download.
    /// </summary>
    public class DownloadDataReadyArgs : EventArgs
    {
        public DownloadDataReadyArgs(EZSimpleDevice device)
        {
            Device = device;
        }

        public EZSimpleDevice Device { get; private set; }
    }

    /// <summary>
    /// A gauge in manual mode measured zero, so it has nothing to download.
    /// </summary>
    public class DownloadDataZeroEventArgs : EventArgs
    {
        public DownloadDataZeroEventArgs(EZSimpleDevice device)
        {
            Device = device;
        }

        public EZSimpleDevice Device { get; private set; }
    }

    public class CurrentlySendingAndReceivingChangedArgs : EventArgs
    {
        public CurrentlySendingAndReceivingChangedArgs(EZSimpleDevice device, bool currentlySendingAndReceiving)
        {
            Device = device;
            // The flag is the state at the moment the event was made; read the device for anything
            // else.
            CurrentlySendingAndReceiving = currentlySendingAndReceiving;
        }

        public EZSimpleDevice Device { get; private set; }

        public bool CurrentlySendingAndReceiving { get; private set; }
    }
}
