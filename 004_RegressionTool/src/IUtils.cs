/*
 * Declares a single HTTP call that returns response bytes and passes back the status code.
 */
using System.Collections.Generic;
using System.Net;

namespace RegressionTool
{
    public interface IUtils
    {
        byte[] ExecuteHTTPRequest(string url, string method, Dictionary<string, string> headers, CookieContainer cookieContainer, byte[] requestData, out HttpStatusCode responseCode, bool escapeUriString = true);
    }
}
