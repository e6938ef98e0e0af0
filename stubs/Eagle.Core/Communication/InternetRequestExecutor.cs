// Stand-in for Eagle.Core.Communication.InternetRequestExecutor of the maker's core library: sends a
// request over HTTP to the session's server, with its cookies and credentials.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Eagle.Core.Communication
{
    public static class InternetRequestExecutor
    {
        /// <summary>Sends the request in session, or in the current session when none is given.</summary>
        public static InternetRequest Execute(RequestParams request, EagleSession session = null)
        {
            session = session ?? EagleSession.Current;
            var result = new InternetRequest();
            try
            {
                request.Build(session);
                var http = (HttpWebRequest)WebRequest.Create(request.Url);
                http.Timeout = request.Timeout;
                http.CookieContainer = session.Cookies;
                if (!string.IsNullOrEmpty(session.User))
                    http.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(session.User + ":" + session.Password));
                if (request.Body != null)
                {
                    http.Method = "POST";
                    http.ContentType = request.ContentType ?? "text/xml; charset=utf-8";
                    request.Body.Position = 0;
                    using (Stream s = http.GetRequestStream()) request.Body.CopyTo(s);
                }
                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)http.GetResponse();
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    response = (HttpWebResponse)ex.Response;
                    result.Error = InternetRequestError.ServerError;
                }
                using (response)
                {
                    var body = new MemoryStream();
                    response.GetResponseStream().CopyTo(body);
                    body.Position = 0;
                    result.ResponseStream = body;
                    result.ResponseText = Encoding.UTF8.GetString(body.ToArray());
                    result.ResponseHeaders = response.Headers;
                }
            }
            catch (WebException ex)
            {
                result.WebExceptionStatus = ex.Status;
                result.ErrorText = ex.Message;
            }
            catch (Exception ex)
            {
                result.WebExceptionStatus = WebExceptionStatus.UnknownError;
                result.ErrorText = ex.Message;
            }
            return result;
        }
    }
}
