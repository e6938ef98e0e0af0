// Stand-in for Eagle.Core.Communication.InternetRequest of the maker's core library: the outcome of
// one request sent to a region server.
using System.IO;
using System.Net;

namespace Eagle.Core.Communication
{
    public class InternetRequest
    {
        /// <summary>Success unless the server could not be reached or did not answer.</summary>
        public WebExceptionStatus WebExceptionStatus { get; set; } = WebExceptionStatus.Success;
        public string ErrorText { get; set; } = "";
        /// <summary>Success unless the server answered with an error status.</summary>
        public InternetRequestError Error { get; set; }
        public string ResponseText { get; set; } = "";
        public Stream ResponseStream { get; set; } = new MemoryStream();
        public WebHeaderCollection ResponseHeaders { get; set; }
    }
}
