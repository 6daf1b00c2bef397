#if (SILVERLIGHT || WINDOWS_PHONE || __ANDROID__ || IOS )
using System.IO;
using PubnubMessaging.Core;
using Net40 = PubnubMessaging.Core;
#else
using System.Net;
using System.IO;
using Net40 = System.Net;
#endif


namespace PubNubMessaging.Core
{
    /// <summary>
    /// Wrapper class for the System.Net.HttpWebResponse. This allows us to create a OOP abstract out of WebResponse and Stream
    /// </summary>
    public class PubnubWebResponse : PubnubWebResponseBase
    {
        /// <summary>
        /// Constructor initializes the internal protected members
        /// </summary>
        /// <param name="response">The System.WebResponse object</param>
        public PubnubWebResponse(WebResponse response) : base(response) { }

        /// <summary>
        /// Constructor initializes the internal protected members
        /// </summary>
        /// <param name="response">The System.WebResponse object</param>
        /// <param name="statusCode">HttpStatusCode result of the operation</param>
        public PubnubWebResponse(WebResponse response, System.Net.HttpStatusCode statusCode) : base(response, statusCode) { }

        /// <summary>
        /// Constructor initializes the internal protected members
        /// </summary>
        /// <param name="responseStream">The Stream object</param>
        public PubnubWebResponse(Stream responseStream): base(responseStream) { }

        /// <summary>
        /// Constructor initializes the internal protected members
        /// </summary>
        /// <param name="responseStream">The Stream object</param>
        /// <param name="statusCode">HttpStatusCode result of the operation</param>
        public PubnubWebResponse(Stream responseStream, System.Net.HttpStatusCode statusCode) : base(responseStream, statusCode) { }

        /// <summary>
        /// Closes the response object
        /// </summary>
        public override void Close() 
        {
            if (response != null)
            {
                response.Close();
            }
        }

    }
}
