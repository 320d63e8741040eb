/*
 * Severity levels for log entries, and Logger writes the level's name into each entry.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using DevExpress.Xpf.Core;
using CalvoMex;
using CalvoMex.Units;
using MoreLinq;

namespace CalvoMex.Debugging
{
    public enum LogType
    {
        Debug,
        Info,
        Warning,
        Error,
        Fatal
    }
}
