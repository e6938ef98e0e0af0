/*
 * Holds one web service answer: a failure flag, a code, a message, a status, the response headers
 * and stream, and a free tag object.
 */
using System.Net;

namespace SolmeNex.DataExchange
{
    public class WSWelriLorAnsw
    {
        #region [PROPERTIES]

        public bool isNegative;
        public int code;
        public string message;
        public string dataNodeName;
        public string status;
        public object tag;

        public WebHeaderCollection responseHeaders;
        public System.IO.Stream messageStream;
        #endregion

        #region [CONSTRUCTOR]
        public WSWelriLorAnsw()
        {
            // Until a caller fills it in, the answer reads as a failed call with code -1.
            isNegative = true;
            code = -1;
            message = "Unknown reason.";
            status = "";
        }
        #endregion

    }
}
