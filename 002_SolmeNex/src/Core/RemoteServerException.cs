using System;

namespace SolmeNex.Core
{
    /// <summary>The region server answered a request with an error.</summary>
    public class RemoteServerException : Exception
    {
        public RemoteServerException(string message) : base(message) { }
    }
}
