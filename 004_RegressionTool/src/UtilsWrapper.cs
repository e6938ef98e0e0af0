/*
 * Implements IUtils by passing every argument straight to Utils.ExecuteHTTPRequestDefault, so
 * callers can depend on the interface instead of the static class.
 */
using System.Collections.Generic;
using System.Net;

namespace RegressionTool
{
    public class UtilsWrapper : IUtils
    {
        public byte[] ExecuteHTTPRequest(string url, string method, Dictionary<string, string> headers, CookieContainer cookieContainer, byte[] requestData, out HttpStatusCode responseCode, bool escapeUriString = true)
        {
            return Utils.ExecuteHTTPRequestDefault(url, method, headers, cookieContainer, requestData, out responseCode, escapeUriString);
        }
    }
}
