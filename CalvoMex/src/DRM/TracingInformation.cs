/*
 * Holds the runtime tracking state kept next to a license: a usage count, a last-known UTC time,
 * and two lists of application values and two lists of device pairs. Every constructor chains to
 * the default one, which stamps the current UTC time and creates empty lists. The other
 * constructors then overwrite fields, so all four lists are non-null after construction.
 */
using System;
using System.Collections.Generic;

namespace CalvoMex.DRM
{
    public class TracingInformation
    {
        /// <summary>
        /// The current number of concurrent instances of the App
        /// </summary>
        public int CurrentAppUsages;

        /// <summary>
        /// The last known time tells us if the time has been tampered with
        /// </summary>
        public DateTime LastKnownTime;

        /// <summary>
        /// Lists to keep track of connected application instances
        /// </summary>
        public List<long> WorkingApps;

        public List<long> WaitingLineApps;

        /// <summary>
        /// Lists to keep track of connected devices
        /// </summary>
        public List<KeyValuePair<long, string>> ConnectedDevices;

        public List<KeyValuePair<long, string>> WaitingLineDevices;

        public TracingInformation()
        {
            LastKnownTime = DateTime.UtcNow;
            CurrentAppUsages = 0;
            WorkingApps = new List<long>();
            WaitingLineApps = new List<long>();
            ConnectedDevices = new List<KeyValuePair<long, string>>();
            WaitingLineDevices = new List<KeyValuePair<long, string>>();
        }
        /// <summary>
        /// The same start time goes into both WorkingApps and WaitingLineApps, so each list starts
        /// with one entry.
        /// </summary>
        public TracingInformation(long _appStartTime) : this()
        {
            WorkingApps.Add(_appStartTime);
            WaitingLineApps.Add(_appStartTime);
        }

        /// <summary>
        /// Sets only the count and time, and all four lists stay empty.
        /// </summary>
        public TracingInformation(int _currentAppUsages, DateTime _lastKnownTime) : this()
        {
            CurrentAppUsages = _currentAppUsages;
            LastKnownTime = _lastKnownTime;
        }

        /// <summary>
        /// Builds new lists, so later changes to the copy leave the source untouched. A null list
        /// in the source, such as one from JSON, becomes an empty list here instead of being copied
        /// as null.
        /// </summary>
        public TracingInformation(TracingInformation _other) : this()
        {
            CurrentAppUsages = _other.CurrentAppUsages;
            LastKnownTime = _other.LastKnownTime;
            if (_other.WorkingApps != null)
            {
                WorkingApps = new List<long>(_other.WorkingApps);
            }
            if (_other.WaitingLineApps != null)
            {
                WaitingLineApps = new List<long>(_other.WaitingLineApps);
            }
            if (_other.ConnectedDevices != null)
            {
                foreach (KeyValuePair<long, string> pair in _other.ConnectedDevices)
                {
                    ConnectedDevices.Add(new KeyValuePair<long, string>(pair.Key, pair.Value));
                }
            }
            if (_other.WaitingLineDevices != null)
            {
                foreach (KeyValuePair<long, string> pair in _other.WaitingLineDevices)
                {
                    WaitingLineDevices.Add(new KeyValuePair<long, string>(pair.Key, pair.Value));
                }
            }
        }

        /// <summary>
        /// _keyData and its TracingInfo must be non-null, or the chained copy constructor throws a
        /// NullReferenceException.
        /// </summary>
        public TracingInformation(EzKeyData _keyData) : this(_keyData.TracingInfo)
        {
        }

    }
}
