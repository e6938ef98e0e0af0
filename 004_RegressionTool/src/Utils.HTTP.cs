using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;

namespace RegressionTool
{
    /// <summary>
    /// HTTP calls to the servers the tool talks to (JIRA, Jenkins and its plugin server,
    /// Artifactory). The calls go through UtilsWrapper, so another IUtils can stand in for them.
    /// </summary>
    public static partial class Utils
    {
        public static IUtils UtilsWrapper = new UtilsWrapper();

        public static byte[] ExecuteHTTPRequest(string url, string method, Dictionary<string, string> headers, CookieContainer cookieContainer, out HttpStatusCode responseCode, bool escapeUriString = true, bool enablelog = false, bool silent = false, bool showToastError = false)
        {
            return ExecuteHTTPRequest(url, method, headers, cookieContainer, (byte[])null, out responseCode, escapeUriString, enablelog, silent, showToastError);
        }

        /// <summary>
        /// With <paramref name="enablelog"/> the request and its answer's status are traced, with
        /// <paramref name="showToastError"/> an answer that is no success is traced as an error, and
        /// <paramref name="silent"/> traces nothing.
        /// </summary>
        public static byte[] ExecuteHTTPRequest(string url, string method, Dictionary<string, string> headers, CookieContainer cookieContainer, byte[] requestData, out HttpStatusCode responseCode, bool escapeUriString = true, bool enablelog = false, bool silent = false, bool showToastError = false)
        {
            byte[] result = UtilsWrapper.ExecuteHTTPRequest(url, method, headers, cookieContainer, requestData, out responseCode, escapeUriString);
            TraceHTTPRequest(method, url, responseCode, enablelog, silent, showToastError);
            return result;
        }

        /// <summary>The request body is written by <paramref name="writeRequest"/> straight into the request stream.</summary>
        public static byte[] ExecuteHTTPRequest(string url, string method, Dictionary<string, string> headers, CookieContainer cookieContainer, Action<Stream> writeRequest, out HttpStatusCode responseCode, bool escapeUriString = true, bool enablelog = false, bool silent = false, bool showToastError = false)
        {
            HttpWebRequest request = CreateHTTPRequest(escapeUriString ? Uri.EscapeUriString(url) : url, method, headers, cookieContainer);
            using (var stream = request.GetRequestStream())
                writeRequest(stream);
            byte[] result = ReadHTTPResponse(SendHTTPRequest(request, null), out responseCode);
            TraceHTTPRequest(method, url, responseCode, enablelog, silent, showToastError);
            return result;
        }

        /// <summary>
        /// Sends the request and returns the body of the answer, also for an error status, whose
        /// code is given back; only a failure to reach the server throws.
        /// </summary>
        public static byte[] ExecuteHTTPRequestDefault(string url, string method, Dictionary<string, string> headers, CookieContainer cookieContainer, byte[] requestData, out HttpStatusCode responseCode, bool escapeUriString = true)
        {
            return ReadHTTPResponse(SendHTTPRequest(CreateHTTPRequest(escapeUriString ? Uri.EscapeUriString(url) : url, method, headers, cookieContainer), requestData), out responseCode);
        }

        /// <summary>
        /// Sends the request and returns the answer for the caller to read and close; cancelling
        /// the token aborts the request.
        /// </summary>
        public static HttpWebResponse ExecuteCancellableHTTPRequest(string url, string method, Dictionary<string, string> headers, CookieContainer cookieContainer, byte[] requestData, CancellationToken token)
        {
            HttpWebRequest request = CreateHTTPRequest(url, method, headers, cookieContainer);
            using (token.Register(request.Abort))
            {
                token.ThrowIfCancellationRequested();
                return SendHTTPRequest(request, requestData);
            }
        }

        private static void TraceHTTPRequest(string method, string url, HttpStatusCode responseCode, bool enablelog, bool silent, bool showToastError)
        {
            bool failed = (int)responseCode < 200 || (int)responseCode > 299;
            if (!silent && (enablelog || (showToastError && failed)))
                Trace.WriteLine($"{(failed ? "HTTP error: " : "")}{method} {url}: {(int)responseCode} {responseCode}");
        }

        private static HttpWebRequest CreateHTTPRequest(string url, string method, Dictionary<string, string> headers, CookieContainer cookieContainer)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.CookieContainer = cookieContainer;
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    if (header.Key == "ContentType")
                        request.ContentType = header.Value;
                    else if (header.Key == "Accept")
                        request.Accept = header.Value;
                    else
                        request.Headers[header.Key] = header.Value;
                }
            }
            return request;
        }

        private static byte[] ReadHTTPResponse(HttpWebResponse response, out HttpStatusCode responseCode)
        {
            using (response)
            using (var stream = response.GetResponseStream())
            using (var memory = new MemoryStream())
            {
                responseCode = response.StatusCode;
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        private static HttpWebResponse SendHTTPRequest(HttpWebRequest request, byte[] requestData)
        {
            if (requestData != null)
            {
                request.ContentLength = requestData.Length;
                using (var stream = request.GetRequestStream())
                    stream.Write(requestData, 0, requestData.Length);
            }
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse errorResponse)
            {
                return errorResponse;
            }
        }
    }
}
