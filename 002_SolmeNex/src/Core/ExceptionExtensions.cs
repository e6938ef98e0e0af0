using System;

namespace SolmeNex.Core
{
    public static class ExceptionExtensions
    {
        /// <summary>The innermost exception, the one that started the chain.</summary>
        public static Exception GetOriginalException(this Exception ex)
        {
            while (ex.InnerException != null) ex = ex.InnerException;
            return ex;
        }

        /// <summary>Shows the exception to the user, as Utils.ReportException does.</summary>
        public static void ReportException(this Exception ex)
        {
            Utils.ReportException(ex);
        }
    }
}
