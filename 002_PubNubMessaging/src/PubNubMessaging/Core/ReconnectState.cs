using System;

namespace PubNubMessaging.Core
{
    /// <summary>
    /// This class holds information that 
    /// needs to be persisted when 
    /// subsribe call is made
    /// to ensure that reconnect
    /// can happen when responding to
    /// network events, suspend/resume
    /// AppHibernate etc
    /// </summary>
    /// <typeparam name="T">If it is subscriber, type will be string, else object</typeparam>
    public class ReconnectState<T>
    {
        public string[] Channels;
        public ResponseType Type;
        public Action<T> Callback;
        public Action<PubnubClientError> ErrorCallback;
        public Action<T> ConnectCallback;
        public object Timetoken;
        public bool Reconnect;
        /// <summary>
        /// Sets the same values the fields already default to. Type and ErrorCallback are
        /// untouched, so every member starts null, false or the enum's zero value.
        /// </summary>
        public ReconnectState()
        {
            Channels = null;
            Callback = null;
            ConnectCallback = null;
            Timetoken = null;
            Reconnect = false;
        }
    }
}
