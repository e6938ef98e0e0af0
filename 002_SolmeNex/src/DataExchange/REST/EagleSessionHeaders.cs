/*
 * Holds the header names used for the session identifier and language.
 */
namespace SolmeNex.DataExchange.REST
{
    public class EagleSessionHeaders
    {
        public static string EagleSessionIdentifier = "EagleSessionID";

        public static string EagleLanguage = "EagleLanguage";
    }
}
