// Stand-in for Eagle.Core.Communication.RequestParamsMessageCenter of the maker's core library: a
// request to the message center: a table read in a format, or a command.
namespace Eagle.Core.Communication
{
    public class RequestParamsMessageCenter : RequestParamsKeyValue
    {
        /// <param name="post">The request carries a body (PostBody).</param>
        public RequestParamsMessageCenter(bool post)
        {
            path = "/tpe/ext/request/msgcenter.dll?ProcessRequest&";
            if (post) PostBody = "";
        }

        public RequestParamsMessageCenter(string table, string format) : this(false)
        {
            SetKeyValue("table", table);
            SetKeyValue("format", format);
        }

        public string DBRequestCMD
        {
            set { SetKeyValue("cmd", value); }
        }
    }
}
