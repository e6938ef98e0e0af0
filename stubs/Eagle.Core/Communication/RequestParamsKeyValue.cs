// Stand-in for Eagle.Core.Communication.RequestParamsKeyValue of the maker's core library: a request
// whose parameters are key=value pairs of the query.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Eagle.Core.Communication
{
    public class RequestParamsKeyValue : RequestParams
    {
        protected readonly List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>>();
        /// <summary>Path of the endpoint under the session's URL, used when a subclass sets no url.</summary>
        protected string path = "/tpe/ext/request/tperequest.dll?ProcessRequest&";
        /// <summary>The pairs go as the body instead of in the URL.</summary>
        protected bool valuesInBody;

        public void SetKeyValue(string key, string value)
        {
            values.Add(new KeyValuePair<string, string>(key, value));
        }

        protected static string Query(IEnumerable<KeyValuePair<string, string>> pairs)
        {
            return string.Concat(pairs.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value ?? "") + "&"));
        }

        protected internal override void BuildRequest(EagleSession session)
        {
            if (valuesInBody) postStream = new MemoryStream(Encoding.UTF8.GetBytes(Query(values)));
            url = (url ?? session.URLBase() + path) + (valuesInBody ? "" : Query(values));
            base.BuildRequest(session);
        }
    }
}
