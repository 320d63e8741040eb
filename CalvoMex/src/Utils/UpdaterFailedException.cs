/*
 * Exception type for updater failures, offering the usual message and inner-exception
 * constructors.
 */
using System;

namespace CalvoMex.Utils
{
    public class UpdaterFailedException : Exception
    {
        public UpdaterFailedException() { }
        public UpdaterFailedException(string message) : base(message) { }
        public UpdaterFailedException(string message, Exception inner) : base(message, inner) { }
    }
}
