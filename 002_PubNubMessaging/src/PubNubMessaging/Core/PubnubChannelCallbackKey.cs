/*
 * Pairs a channel name with a response type in one small value type.
 */
using UnityEngine;
using System;
using System.Timers;
using System.Security.Cryptography;

namespace PubNubMessaging.Core
{
    internal struct PubnubChannelCallbackKey
    {
        public string Channel;
        public ResponseType Type;
    }
}
