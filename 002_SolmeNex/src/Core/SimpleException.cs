using System;

namespace SolmeNex.Core
{
    /// <summary>An error whose message alone is shown to the user.</summary>
    public class SimpleException : Exception
    {
        public SimpleException() { }
        public SimpleException(string message) : base(message) { }
        public SimpleException(string message, Exception inner) : base(message, inner) { }
    }
}
