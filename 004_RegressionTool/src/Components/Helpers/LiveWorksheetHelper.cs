using System.Collections.Generic;
using SolmeNex.DataExchange;

namespace RegressionTool.Components.Helpers
{
    /// <summary>
    /// Check-out and check-in of a comparison's records on the region (the live worksheet), through
    /// the region's autotester utils service. A positive answer's message is base64 text of zipped
    /// JSON holding a statusItem.
    /// </summary>
    public static class LiveWorksheetHelper
    {
        private const string AUTOTESTER_UTILS = "http://www.vendor.example/autotester_utils";

        /// <summary>Checks out the records that the expression selects.</summary>
        public static WSWelriLorAnsw CheckOutAnsw(string runCorrelationID, string testCaseId, string comparisonID, string expression)
        {
            return Send("CHECKOUT", runCorrelationID, testCaseId, comparisonID, expression);
        }

        /// <summary>Checks in every record the current user has checked out in the comparison.</summary>
        public static WSWelriLorAnsw CheckInAnsw(string runCorrelationID, string testCaseId, string comparisonID)
        {
            return Send("CHECKIN", runCorrelationID, testCaseId, comparisonID, null);
        }

        private static WSWelriLorAnsw Send(string operation, string runCorrelationID, string testCaseId, string comparisonID, string expression)
        {
            var parameters = new Dictionary<string, string>
            {
                { "Action", "LIVE_WORKSHEET_OPERATIONS" },
                { "Operation", operation },
                { "RunCorrelationID", runCorrelationID },
                { "TestCaseID", testCaseId },
                { "ComparisonID", comparisonID }
            };
            if (expression != null)
                parameters["Expression"] = expression;
            return WSWelriLor.WSRequest(null, WSWelriLor.GenerateWelriLorRequestText(AUTOTESTER_UTILS, parameters, out string requestText), "base64Binary", 600000).Result;
        }
    }
}
