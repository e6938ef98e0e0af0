namespace SolmeNex.Core
{
    /// <summary>
    /// The numbered message catalogue. The catalogue itself is not part of the sources, so each
    /// message only names its number and says that its text is missing.
    /// </summary>
    public class ErrorInfo
    {
        public enum WarningsCodes
        {
            EXPRESSION_IN_EVALSTAR_WAS_CHANGED
        }

        static readonly ErrorInfo instance = new ErrorInfo();

        public static ErrorInfo getInstance()
        {
            return instance;
        }

        public string GetExceptionMessage(int number)
        {
            return "Exception #" + number + " (message catalogue missing)";
        }

        public string GetErrorMessage(int number)
        {
            return "Error #" + number + " (message catalogue missing)";
        }

        public string GetErrorMessage(WarningsCodes code)
        {
            return "Warning " + code + " (message catalogue missing)";
        }
    }
}
