using System;

namespace SolmeNex.Core
{
    /// <summary>A change was refused because the session is read-only.</summary>
    public class ReadOnlyException : Exception
    {
        public ReadOnlyException(string message) : base(message) { }
    }
}
