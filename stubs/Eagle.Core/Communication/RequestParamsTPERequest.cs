// Stand-in for Eagle.Core.Communication.RequestParamsTPERequest of the maker's core library: a
// request given by its path under the server's request folder, e.g. "tperequest.dll?ProcessRequest&1960&100&",
// or by its path from the server's root when it starts with '/'.
namespace Eagle.Core.Communication
{
    public class RequestParamsTPERequest : RequestParams
    {
        readonly string request;

        public RequestParamsTPERequest(string request)
        {
            this.request = request;
        }

        protected internal override void BuildRequest(EagleSession session)
        {
            url = session.URLBase() + (request.StartsWith("/") ? "" : "/tpe/ext/request/") + request;
            base.BuildRequest(session);
        }
    }
}
