using System;

namespace RegressionTool.PRIVARARegressionTool.Utilities
{
    /// <summary>Argument checks that throw the standard exceptions.</summary>
    public static class Ensure
    {
        public static void ArgumentNotNull(object argument, string name)
        {
            if (argument == null)
                throw new ArgumentNullException(name);
        }
    }
}
