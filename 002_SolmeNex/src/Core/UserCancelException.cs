using System;

namespace SolmeNex.Core
{
    /// <summary>The user cancelled the operation; reported to no one.</summary>
    public class UserCancelException : Exception
    {
        public UserCancelException(string message) : base(message) { }
    }
}
