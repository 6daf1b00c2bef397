using System;

namespace PubNubMessaging.Core
{
    /// <summary>
    /// Class implements extensions to event argument type.
    /// </summary>
    /// <typeparam name="T">Parameter T.</typeparam>
    internal class CustomEventArgs<T> : EventArgs
    {
        /// <summary>
        /// There is no constructor, so any field the raiser leaves unset stays null or false.
        /// </summary>
        internal string message;
        internal RequestState<T> pubnubRequestState;
        internal bool isError;
        internal bool isTimeout;

    }
}
