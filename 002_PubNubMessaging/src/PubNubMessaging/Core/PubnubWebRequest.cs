#if (SILVERLIGHT || WINDOWS_PHONE)
  using System.Net;
  using System.Net.Security;
  using System.Security.Authentication;
  using Net40 = PubnubMessaging.Core;
#else
  using System.Net;
  using System.Net.Cache;
  using System.Security.Cryptography.X509Certificates;
  using Net40 = System.Net;
#endif

namespace PubNubMessaging.Core
{
    /// <summary>
    /// The class extends PubnubWebRequestBase. This allows us to create OOP abstract of WebRequest 
    /// and overcome the issue of methods being static.
    /// </summary>
    public class PubnubWebRequest : PubnubWebRequestBase
    {
        private int _timeout;
        /// <summary>
        /// Initializes PubnubWebRequest with the given System.Net.HttpWebRequest object
        /// </summary>
        public PubnubWebRequest(HttpWebRequest request) : base(request) { this.request.ServicePoint.ConnectionLimit = ServicePointConnectionLimit;
        }

        /// <summary>
        /// Initializes PubnubWebRequest with the given System.Net.HttpWebRequest object
        /// </summary>
        public PubnubWebRequest(HttpWebRequest request, IPubnubUnitTest pubnubUnitTest) : base(request, pubnubUnitTest) { this.request.ServicePoint.ConnectionLimit = ServicePointConnectionLimit;
        }

        /// <summary>
        /// The Timeout property for this request
        /// </summary>
        public override int Timeout
        {
            get
            {
                return _timeout;
            }
            set
            {
                _timeout = value;
                if (this.request != null)
                {
                    this.request.Timeout = _timeout;
                }
            }
        }

        /// <summary>
        /// The Proxy property for this request
        /// </summary>
        public override IWebProxy Proxy { get { return request.Proxy; } set { request.Proxy = value; } }

        /// <summary>
        /// The PreAuthenticate property for this request
        /// </summary>
        public override bool PreAuthenticate { get { return request.PreAuthenticate; } set { request.PreAuthenticate = value; } }

        /// <summary>
        /// The CachePolicy property for this request
        /// </summary>
        public override RequestCachePolicy CachePolicy { get { return request.CachePolicy; } }

        /// <summary>
        /// The ConnectionGroupName property for this request
        /// </summary>
        public override string ConnectionGroupName { get { return request.ConnectionGroupName; } }

        /// <summary>
        /// Gets the response from the internal System.Net.HttpWebRequest object as WebResponse 
        /// </summary>
        /// <returns></returns>
        public override WebResponse GetResponse() { return request.GetResponse(); }
        internal static int ServicePointConnectionLimit { get; set; }
    }
}
