using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;
using SolmeNex.DataExchange;

namespace RegressionTool
{
    public static partial class Utils
    {
        /// <summary>
        /// Sends one MISMATCHES_PROFILES_OPERATIONS request about a comparison of a run: the
        /// operation names what the region does, extra holds its own values.
        /// </summary>
        private static WSWelriLorAnsw MismatchesProfilesOperation(string operation, string runCorrelationID, string testCase, string comparisonID,
                                                                   Dictionary<string, string> extra = null, int timeout = 120000)
        {
            var parameters = new Dictionary<string, string>
            {
                { "Action", ActionType.MISMATCHES_PROFILES_OPERATIONS.ToString() },
                { "Operation", operation },
                { "RunCorrelationID", runCorrelationID },
                { "TestCase", testCase },
                { "ComparisonID", comparisonID }
            };
            if (extra != null)
                foreach (var item in extra)
                    parameters[item.Key] = item.Value;
            return WSWelriLor.WSRequest(null, WSWelriLor.GenerateWelriLorRequestText("http://www.elderen.com/eagle_autotester_utils", parameters, out _), "base64Binary", timeout).Result;
        }

        /// <summary>The reply of a positive answer: base64 text of zipped UTF-8 JSON (empty gives an empty object). A negative answer throws its message.</summary>
        private static JObject ReadMismatchesProfilesReply(WSWelriLorAnsw answer)
        {
            if (answer.isNegative)
                throw new Exception(answer.message);
            string text = Encoding.UTF8.GetString(SolmeNex.Core.Utils.UnzipToBytes(Convert.FromBase64String(answer.message)));
            return string.IsNullOrEmpty(text) ? new JObject() : JObject.Parse(text);
        }

        /// <summary>
        /// Reads a revision of the comparison's mismatches profile from the region (an empty
        /// revision asks for the latest) with its two comments libraries, and where it is kept.
        /// </summary>
        public static MismatchesProfileParser.MismatchesProfile GetMismatchesProfileRevisionBackground(string runCorrelationID, string testCaseName, string comparisonID, string revision,
                                                                                                      out string profilePath, out string profileSourceCaseName, out int? profileRunSequence)
        {
            var reply = ReadMismatchesProfilesReply(MismatchesProfilesOperation("GET_REVISION", runCorrelationID, testCaseName, comparisonID,
                                                                                new Dictionary<string, string> { { "Revision", revision } }));
            profilePath = (string)reply["profilePath"];
            profileSourceCaseName = (string)reply["sourceTestCaseName"];
            profileRunSequence = (int?)reply["runSequence"];

            var parser = new MismatchesProfileParser();
            parser.Parse((string)reply["profile"] ?? string.Empty, (string)reply["currentComments"], (string)reply["priorComments"]);
            return parser.Profile;
        }

        /// <summary>
        /// Sends the profile's updates as a new revision of the comparison's mismatches profile,
        /// trying up to retries times, behind a progress dialog when showDialog is set. The region
        /// answers with the id, status and expected time of the request when it runs it later.
        /// </summary>
        public static void CreateMismatchesProfileRevisionBackground(string runCorrelationID, string testCaseName, string comparisonID, MismatchesProfileParser.MismatchesProfile profileUpdates,
                                                                     out string requestCorrelationId, out string requestStatus, out int? estimatedTimeout,
                                                                     int timeout, int retries, bool showDialog, string dialogMessage, string dialogCaption)
        {
            JObject reply = null;
            var profile = new Dictionary<string, string>
            {
                { "Profile", profileUpdates.ToString() },
                { "CurrentComments", profileUpdates.CurrentCommentsLibrary.ToString() },
                { "PriorComments", profileUpdates.PriorCommentsLibrary.ToString() }
            };
            Action create = () =>
            {
                for (int attempt = 1; ; attempt++)
                {
                    try
                    {
                        reply = ReadMismatchesProfilesReply(MismatchesProfilesOperation("CREATE_REVISION", runCorrelationID, testCaseName, comparisonID, profile, timeout));
                        return;
                    }
                    catch (Exception) when (attempt < retries) { }
                }
            };

            if (!showDialog)
                create();
            else if (!ExecuteActionInBackground(create, dialogMessage, dialogCaption, null, out Exception error))
                throw error;

            requestCorrelationId = (string)reply["requestCorrelationId"];
            requestStatus = (string)reply["requestStatus"];
            estimatedTimeout = (int?)reply["estimatedTimeout"];
        }
    }
}
