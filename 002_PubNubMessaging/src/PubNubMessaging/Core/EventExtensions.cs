using System;
using System.Linq;

namespace PubNubMessaging.Core
{
    /// <summary>
    /// Class implements extensions to common event handler.
    /// </summary>
    internal static class EventExtensions
    {
        /// <summary>
        /// Helps minimize the event call back to one line. Client code doesn't have to write
        /// if statement to check for null.
        /// </summary>
        /// <typeparam name="T">Event Arg that derives from EventArgs class.</typeparam>
        /// <param name="handler">The event handler.</param>
        /// <param name="sender">The publisher of the event.</param>
        /// <param name="args">The arguments passed by the publisher of the event.</param>
        public static void Raise<T>(this EventHandler<T> handler, object sender, T args) where T : EventArgs
        {
            // A null handler means there are no subscribers, so raising does nothing. The handler
            // is a parameter copy, so an unsubscribe after this check cannot null it here.
            if (handler != null)
                handler(sender, args);
        }
    }
}
