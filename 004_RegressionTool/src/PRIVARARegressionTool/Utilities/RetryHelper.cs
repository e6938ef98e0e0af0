using System;

namespace RegressionTool.PRIVARARegressionTool.Utilities
{
    /// <summary>Runs an action again when it throws, up to a number of attempts.</summary>
    public static class RetryHelper
    {
        /// <summary>The exception of the last attempt is thrown when every attempt failed.</summary>
        public static void Do(Action action, int attempts)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (Exception e) when (attempt < attempts && !(e is OperationCanceledException))
                {
                }
            }
        }
    }
}
