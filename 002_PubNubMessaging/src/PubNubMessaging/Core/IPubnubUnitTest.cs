/*
 * Test hook naming a test class and case and returning a stub response for a web request.
 */
using System.Net;

namespace PubNubMessaging.Core
{
    public interface IPubnubUnitTest
    {
        bool EnableStubTest { get; set; }
        string TestClassName { get; set; }
        string TestCaseName { get; set; }
        string GetStubResponse(HttpWebRequest request);
    }
}
