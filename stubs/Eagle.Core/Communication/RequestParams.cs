// Stand-in for Eagle.Core.Communication.RequestParams of the maker's core library: one request to
// a region server, built into a URL and a body for the session it is sent in.
using System.IO;
using System.Text;

namespace Eagle.Core.Communication
{
    public class RequestParams
    {
        public bool AllowCache { get; set; }
        public string PostBody { get; set; }
        public int Timeout { get; set; } = 600000;
        public string ContentType { get; set; }

        /// <summary>The absolute URL, set by BuildRequest.</summary>
        protected string url;
        /// <summary>The body; a request without one is sent as GET.</summary>
        protected Stream postStream;

        internal string Url => url;
        internal Stream Body => postStream;

        public void SetPostDataString(string data)
        {
            PostBody = data;
        }

        /// <summary>Builds the request afresh, so the same parameters can be sent again.</summary>
        internal void Build(EagleSession session)
        {
            url = null;
            postStream = null;
            BuildRequest(session);
        }

        /// <summary>Fills url and postStream for the session; the base posts PostBody when no body is set.</summary>
        protected internal virtual void BuildRequest(EagleSession session)
        {
            if (postStream == null && PostBody != null)
                postStream = new MemoryStream(Encoding.UTF8.GetBytes(PostBody));
        }
    }
}
