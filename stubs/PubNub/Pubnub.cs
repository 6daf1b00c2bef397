// Stand-in for the rest of the PubNub client (no registry serves the version these files come from):
// the base classes and core that the first commit's PubnubWebRequest, PubnubWebResponse,
// ReconnectState and EventExtensions are built on, and a Pubnub whose Subscribe long-polls
// {PUBNUB_ORIGIN}/subscribe/{key}/{channel}/0/{timetoken} and calls back once per message.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PubNubMessaging.Core
{
    public enum ResponseType
    {
        Subscribe,
        Unsubscribe
    }

    public class PubnubClientError
    {
        public string Message;
        public string Channel;
    }

    public class RequestState<T>
    {
        public PubnubWebRequest Request;
        public PubnubWebResponse Response;
        public long Timetoken;
    }

    public abstract class PubnubWebRequestBase : WebRequest
    {
        protected HttpWebRequest request;
        internal IPubnubUnitTest pubnubUnitTest;

        protected PubnubWebRequestBase(HttpWebRequest request)
        {
            this.request = request;
        }

        protected PubnubWebRequestBase(HttpWebRequest request, IPubnubUnitTest pubnubUnitTest) : this(request)
        {
            this.pubnubUnitTest = pubnubUnitTest;
        }
    }

    public abstract class PubnubWebResponseBase : WebResponse
    {
        protected WebResponse response;
        private readonly Stream responseStream;
        private readonly HttpStatusCode statusCode;

        protected PubnubWebResponseBase(WebResponse response) : this(response, HttpStatusCode.OK) { }

        protected PubnubWebResponseBase(WebResponse response, HttpStatusCode statusCode)
        {
            this.response = response;
            this.statusCode = statusCode;
        }

        protected PubnubWebResponseBase(Stream responseStream) : this(responseStream, HttpStatusCode.OK) { }

        protected PubnubWebResponseBase(Stream responseStream, HttpStatusCode statusCode)
        {
            this.responseStream = responseStream;
            this.statusCode = statusCode;
        }

        public HttpStatusCode HttpStatusCode
        {
            get { return statusCode; }
        }

        public override Stream GetResponseStream()
        {
            return response != null ? response.GetResponseStream() : responseStream;
        }
    }

    /// <summary>The JSON back end, on Newtonsoft.Json.</summary>
    public class NewtonsoftJsonLibrary : IJsonPluggableLibrary
    {
        public bool IsArrayCompatible(string jsonString)
        {
            return jsonString.TrimStart().StartsWith("[");
        }

        public bool IsDictionaryCompatible(string jsonString)
        {
            return jsonString.TrimStart().StartsWith("{");
        }

        public string SerializeToJsonString(object objectToSerialize)
        {
            return JsonConvert.SerializeObject(objectToSerialize);
        }

        public List<object> DeserializeToListOfObject(string jsonString)
        {
            return JsonConvert.DeserializeObject<List<object>>(jsonString);
        }

        public object DeserializeToObject(string jsonString)
        {
            return JsonConvert.DeserializeObject(jsonString);
        }

        public Dictionary<string, object> DeserializeToDictionaryOfObject(string jsonString)
        {
            return JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonString);
        }
    }

    public class Pubnub
    {
        private readonly string subscribeKey;
        private readonly IJsonPluggableLibrary jsonLibrary = new NewtonsoftJsonLibrary();
        private readonly Dictionary<PubnubChannelCallbackKey, object> channelStates = new Dictionary<PubnubChannelCallbackKey, object>();

        public string AuthenticationKey;

        public Pubnub(string publishKey, string subscribeKey)
        {
            this.subscribeKey = subscribeKey;
            PubnubWebRequest.ServicePointConnectionLimit = 300;
        }

        /// <summary>
        /// The host comes only from the PUBNUB_ORIGIN or MITENIA_SERVER environment variable in
        /// this stub, and it is null when neither is set; the PubNub client instead connects to its
        /// own service host by default.
        /// </summary>
        private static string Origin
        {
            get { return Environment.GetEnvironmentVariable("PUBNUB_ORIGIN") ?? Environment.GetEnvironmentVariable("MITENIA_SERVER"); }
        }

        /// <summary>
        /// Listens on the channel on a background thread; userCallback gets each message as JSON text
        /// and connectCallback the channel once the first poll has answered.
        /// </summary>
        public void Subscribe<T>(string channel, Action<T> userCallback, Action<T> connectCallback, Action<PubnubClientError> errorCallback)
        {
            PubnubChannelCallbackKey key = new PubnubChannelCallbackKey { Channel = channel, Type = ResponseType.Subscribe };
            ReconnectState<T> state = new ReconnectState<T>();
            state.Channels = new string[] { channel };
            state.Type = ResponseType.Subscribe;
            state.Callback = userCallback;
            state.ConnectCallback = connectCallback;
            state.ErrorCallback = errorCallback;
            state.Timetoken = 0L;
            state.Reconnect = true;
            lock (channelStates)
            {
                if (channelStates.ContainsKey(key)) return;
                channelStates[key] = state;
            }
            Thread thread = new Thread(() => SubscribeLoop(state));
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Here Unsubscribe takes only the channel and reports nothing back, while the PubNub
        /// client's Unsubscribe also takes callbacks that are told of the disconnect or of an
        /// error.
        /// </summary>
        public void Unsubscribe<T>(string channel)
        {
            PubnubChannelCallbackKey key = new PubnubChannelCallbackKey { Channel = channel, Type = ResponseType.Subscribe };
            lock (channelStates)
            {
                object state;
                if (channelStates.TryGetValue(key, out state)) ((ReconnectState<T>)state).Reconnect = false;
                channelStates.Remove(key);
            }
        }

        private void SubscribeLoop<T>(ReconnectState<T> state)
        {
            string channel = state.Channels[0];
            bool connected = false;
            while (state.Reconnect)
            {
                RequestState<T> request = new RequestState<T>();
                request.Timetoken = (long)state.Timetoken;
                try
                {
                    string url = string.Format("{0}/subscribe/{1}/{2}/0/{3}", Origin, Uri.EscapeDataString(subscribeKey), Uri.EscapeDataString(channel), request.Timetoken);
                    if (!string.IsNullOrEmpty(AuthenticationKey)) url += "?auth=" + Uri.EscapeDataString(AuthenticationKey);
                    request.Request = new PubnubWebRequest((HttpWebRequest)WebRequest.Create(url));
                    request.Request.Timeout = 310000;
                    string json;
                    using (request.Response = new PubnubWebResponse(request.Request.GetResponse()))
                    using (StreamReader reader = new StreamReader(request.Response.GetResponseStream()))
                    {
                        json = reader.ReadToEnd();
                    }
                    List<object> result = jsonLibrary.DeserializeToListOfObject(json);
                    state.Timetoken = Convert.ToInt64(result[1]);
                    if (!state.Reconnect) break;
                    if (!connected)
                    {
                        connected = true;
                        if (state.ConnectCallback != null) state.ConnectCallback((T)(object)channel);
                    }
                    foreach (JToken message in (JArray)result[0])
                    {
                        if (state.Callback != null) state.Callback((T)(object)jsonLibrary.SerializeToJsonString(message));
                    }
                }
                catch (Exception ex)
                {
                    if (!state.Reconnect) break;
                    if (state.ErrorCallback != null) state.ErrorCallback(new PubnubClientError { Message = ex.Message, Channel = channel });
                    Thread.Sleep(2000);
                }
            }
        }
    }
}
