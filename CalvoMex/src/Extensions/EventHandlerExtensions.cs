/*
 * Extension methods that call an event delegate only when it has subscribers, so callers need no
 * null check. Because the delegate arrives as a parameter, the check and the call use the same
 * snapshot even if handlers are removed meanwhile.
 */
using System;

namespace CalvoMex.Extensions
{
    public static class EventHandlerExtensions
    {
        /// <summary>
        /// Invokes the event handler if it exists.
        /// </summary>
        /// <param name="handler">The handler.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        public static void SafeInvoke(this EventHandler handler, object sender, EventArgs e)
        {
            // A null handler means there are no subscribers, and the call then does nothing.
            if (handler != null)
                handler(sender, e);
        }

        /// <summary>
        /// Invokes the event handler if it exists.
        /// </summary>
        /// <typeparam name="T">The type of the <see cref="EventArgs"/> to be passed.</typeparam>
        /// <param name="handler">The handler.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        public static void SafeInvoke<T>(this EventHandler<T> handler, object sender, T e) where T : EventArgs
        {
            // The generic form follows the same rule and passes e through unchanged.
            if (handler != null)
                handler(sender, e);
        }
    }
}
