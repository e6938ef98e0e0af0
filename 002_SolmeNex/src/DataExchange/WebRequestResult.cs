/*
 * Holds one web request's outcome; strings start empty and ResultStream starts as an empty
 * MemoryStream, so none starts null.
 */
using System.IO;

namespace SolmeNex.DataExchange
{
    public sealed class WebRequestResult
    {
        public string Result { get; set; } = string.Empty;
        public Stream ResultStream { get; set; } = new MemoryStream();
        public string Error { get; set; } = string.Empty;

        public bool IsBinary { get; set; }
        public bool IsFailed { get; set; }
    }
}
