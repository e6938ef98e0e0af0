using System;

namespace SolmeNex.Core
{
    /// <summary>The server cannot publish what was asked.</summary>
    public class UnsupportedPublishException : Exception
    {
        public UnsupportedPublishException(string message) : base(message) { }
    }
}
