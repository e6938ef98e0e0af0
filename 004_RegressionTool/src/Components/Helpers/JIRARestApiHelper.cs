/*
 * Wraps the Jira REST API version 2 as static calls that build a URL under /rest/api/2, send it
 * through Utils.ExecuteHTTPRequest with the caller's Authorization header and optional cookie
 * container, and turn the JSON reply into the tool's own link, issue, project, component and item
 * objects. Reads that cover many issues pass a JQL string and a collector delegate to the private
 * ApplyJQLFilter, which pages through search results and hands each page to the delegate to fill a
 * local list or dictionary. Writes assemble a JObject body, serialize it as compact UTF-8 JSON,
 * and throw when the status is not the one expected for that endpoint. Most operations come in
 * pairs: an overload taking a user object unpacks its server URL and authorization and calls the
 * string-based overload. GetJIRA_Item chains several of these calls to assemble one complete item.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Forms.JIRAForms;
using RegressionTool.Components.Forms.PublishConfigurationsForms;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using static System.Environment;

namespace RegressionTool.Components.Helpers
{
    /// <summary>
    /// Declared abstract but holds only static members, so it is never instantiated. Callers use it
    /// as a namespace of REST calls that share the static random generator and the replaceable
    /// _helper.
    /// </summary>
    public abstract class JIRARestApiHelper
    {
        /// <summary>
        /// Seeded from the current Unix time in seconds. It is used only to pick the characters of
        /// multipart boundaries in AddAttachment.
        /// </summary>
        private static Random random = new Random((int)DateTimeOffset.Now.ToUnixTimeSeconds());

        /// <summary>
        /// Public and mutable, so the release-note call below can be redirected by assigning
        /// another IJIRARestApiHelper implementation. Only SetReleaseNoteForTestPlan(IUser, ...)
        /// goes through it.
        /// </summary>
        public static IJIRARestApiHelper _helper = new JIRAHelperWrapper();

        /// <summary>
        /// Sends the cheapest possible search (empty JQL, only the key field, one result) with a
        /// fresh cookie container and discards the reply. The caller learns nothing from a return
        /// value; only what ExecuteHTTPRequest itself does on a failed request reaches the caller.
        /// </summary>
        public static void testAuth(string url, string auth)
        {
            var responseText = Utils.ExecuteHTTPRequest(url + "/rest/api/2/search?jql=&fields=key&maxResults=1", "GET", new Dictionary<string, string>() { { "Authorization", auth } }, new CookieContainer(), out _, true);
        }

        /// <summary>
        /// Return actual JiraLink with issue id and actual project name.
        /// </summary>
        public static JiraLink GetActualJiraLink(JIRA_User user, string issueKey, CookieContainer cookies = null)
        {
            return GetActualJiraLink(user.ServerURL, user.Name, user.EncryptedPassword, user.Authorization, issueKey, null);
        }

        /// <summary>
        /// Return actual JiraLink with issue id and actual project name.
        /// </summary>
        public static JiraLink GetActualJiraLink(string url, string user, string encryptedPassword, string auth, string issueKey, CookieContainer cookies = null)
        {
            try
            {
                var headers = new Dictionary<string, string>() { { "Authorization", auth } };
                // Asking only for the key field keeps the reply small; the method reads the
                // top-level key and id, which sit outside the fields object and so are present
                // whatever field list is requested.
                var bytes = Utils.ExecuteHTTPRequest($"{url}/rest/api/2/issue/{issueKey}?fields=key", "GET", headers, cookies, out var httpStatusCode, true);
                var responseText = Encoding.UTF8.GetString(bytes);
                // The non-OK case is thrown inside the try, so the catch below wraps it a second
                // time and the final message repeats the prefix.
                if (httpStatusCode != HttpStatusCode.OK)
                    throw new Exception("Failed to actual issue id. Reason: " + httpStatusCode);

                var responseObject = JObject.Parse(responseText);
                string key = responseObject[nameof(key)].ToString();
                string id = responseObject[nameof(id)].ToString();
                return new JiraLink(url, key, id, user, encryptedPassword);
            }
            catch (Exception ex)
            {
                // Every failure, including JSON parsing or a missing key or id, ends up as a plain
                // Exception whose inner exception is the original one.
                throw new Exception("Failed to actual issue id. Reason: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Batch version of GetActualJiraLink().
        /// Return actual JiraLink with issue id and actual project name for multiple issues.
        /// </summary>
        public static IEnumerable<JiraLink> GetActualJiraLinks(JIRA_User user, IEnumerable<string> issueKeys, CookieContainer cookies = null)
        {
            return GetActualJiraLinks(user.ServerURL, user.Name, user.EncryptedPassword, user.Authorization, issueKeys, cookies);
        }

        /// <summary>
        /// Batch version of GetActualJiraLink().
        /// Return actual JiraLink with issue id and actual project name for multiple issues.
        /// </summary>
        public static IEnumerable<JiraLink> GetActualJiraLinks(string url, string user, string encryptedPassword, string auth, IEnumerable<string> issueKeys, CookieContainer cookies = null)
        {
            try
            {
                var result = new List<JiraLink>();

                // For keys A-1 and B-2 this builds the JQL key+in+(A-1,B-2); the extra query
                // options are appended to the same string because ApplyJQLFilter inserts it
                // directly after jql= in the URL.
                var issueString = string.Join(",", issueKeys);
                // validateQuery=false lets the search tolerate keys the server does not know
                // instead of rejecting the whole query. maxResults=-1 leaves the page size to the
                // server, and ApplyJQLFilter advances by whatever page size comes back.
                var jqlString = $"key+in+({issueString})&fields=key&validateQuery=false&maxResults=-1";
                var finalParameterString = "";

                // Runs once per page of search results; it closes over result, so links accumulate
                // across pages in the order the server returns them, which need not match the
                // order of issueKeys.
                Action<JObject> collect = (responseObject) =>
                {
                    foreach (JObject issueObject in responseObject["issues"])
                    {
                        string key = issueObject[nameof(key)].ToString();
                        string id = issueObject[nameof(id)].ToString();
                        result.Add(new JiraLink(url, key, id, user, encryptedPassword));
                    }
                };

                ApplyJQLFilter(url, jqlString, finalParameterString, auth, cookies, collect);

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to get actual jira links. Reason: " + ex.Message, ex);
            }
        }

        public static bool IsIssueExists(JIRA_User user, string issueKey, CookieContainer cookies = null)
        {
            return IsIssueExists(user.ServerURL, user.Authorization, issueKey, cookies);
        }

        public static bool IsIssueExists(string url, string auth, string issueKey, CookieContainer cookies = null)
        {
            try
            {
                var headers = new Dictionary<string, string>() { { "Authorization", auth } };
                var bytes = Utils.ExecuteHTTPRequest($"{url}/rest/api/2/issue/{issueKey}", "GET", headers, cookies, out var httpStatusCode, true);
                var responseText = Encoding.UTF8.GetString(bytes);
                // Both conditions must hold: an OK status and no errorMessages property in the
                // parsed body. A body that is not valid JSON raises a parse exception, which is
                // not a WebException and so escapes the catch below.
                return httpStatusCode == HttpStatusCode.OK && JObject.Parse(responseText)["errorMessages"] == null;
            }
            catch (WebException)
            {
                // Only WebException is turned into false; any other exception raised by the
                // request or parsing propagates to the caller.
                return false;
            }
        }

        /// <summary>
        /// Check if issue key has component assigned.
        /// </summary>
        public static bool IsIssueExistsAndHasComponent(JIRA_User user, string issueKey, CookieContainer cookies = null)
        {
            return IsIssueExistsAndHasComponent(user.ServerURL, user.Authorization, issueKey, cookies);
        }

        /// <summary>
        /// Check if issue key has component assigned.
        /// </summary>
        public static bool IsIssueExistsAndHasComponent(string url, string auth, string issueKey, CookieContainer cookies = null)
        {
            try
            {
                var headers = new Dictionary<string, string>() { { "Authorization", auth } };
                // Requesting only the components field keeps the reply small while still returning
                // the issue's key and id.
                var bytes = Utils.ExecuteHTTPRequest($"{url}/rest/api/2/issue/{issueKey}?fields=components", "GET", headers, cookies, out var httpStatusCode, true);
                var responseText = Encoding.UTF8.GetString(bytes);
                var responseJson = JObject.Parse(responseText);
                // The issue counts only if the request succeeded, the reply has no errorMessages,
                // and fields.components is a non-empty array; any missing level along the way
                // falls through to false.
                if (httpStatusCode == HttpStatusCode.OK && responseJson != null && responseJson["errorMessages"] == null)
                {

                    if (responseJson["fields"] != null)
                    {
                        var fields = (JObject)responseJson["fields"];
                        if (fields["components"] != null)
                        {
                            var components = (JArray)fields["components"];
                            if (components.Count != 0)
                            {
                                return true;
                            }
                        }
                    }

                }

                return false;
            }
            catch (WebException)
            {
                return false;
            }
        }

        /// <summary>
        /// Check if the issues exist in Jira and returns missing issue ids.
        /// </summary>
        public static bool IsIssuesExists(JIRA_User user, Dictionary<string, string> issueIdToSummaryDict, out IEnumerable<string> missingIssueIds, CookieContainer cookies = null)
        {
            return IsIssuesExists(user.ServerURL, user.Authorization, issueIdToSummaryDict, out missingIssueIds, cookies);
        }

        /// <summary>
        /// Check if the issues exist in Jira and returns missing issue ids.
        /// </summary>
        public static bool IsIssuesExists(string url, string auth, Dictionary<string, string> issueIdToSummaryDict, out IEnumerable<string> missingIssueIds, CookieContainer cookies = null)
        {
            try
            {
                // Collects key to summary for the issues that the search finds and that have at
                // least one component; issues without a component are treated as missing.
                var existingIssues = new Dictionary<string, string>();
                var issueIdsString = string.Join(",", issueIdToSummaryDict.Keys);
                // Same batched key+in JQL as GetActualJiraLinks, but also asks for summary and
                // components so the collector can filter and record summaries.
                var jqlString = $"key+in+({issueIdsString})&fields=summary,components&validateQuery=false&maxResults=-1";
                var finalParameterString = "";

                Action<JObject> collect = (responseObject) =>
                {
                    foreach (JObject issueObject in responseObject["issues"])
                    {
                        string key = issueObject[nameof(key)].ToString();
                        var fields = (JObject)issueObject["fields"];
                        JArray components = (JArray)fields[nameof(components)];
                        // A JSON null components value casts to a null JArray, so both the null
                        // and the empty case are skipped here.
                        if (components != null && components.Count != 0)
                        {
                            string summary = fields[nameof(summary)].ToString();

                            existingIssues.Add(key, summary);
                        }
                    }
                };

                ApplyJQLFilter(url, jqlString, finalParameterString, auth, cookies, collect);
                // Success is decided by count alone: if the number of found issues with a
                // component equals the number of requested keys, nothing is reported missing.
                if ((existingIssues.Count == issueIdToSummaryDict.Count()))
                {
                    missingIssueIds = Enumerable.Empty<string>();
                    return true;
                }

                // Otherwise an input entry is reported missing only when its key was not found and
                // its summary value also does not match any found summary. The Where is deferred,
                // so it is evaluated against existingIssues each time the caller enumerates
                // missingIssueIds.
                missingIssueIds = issueIdToSummaryDict
                    .Where(x => !existingIssues.ContainsKey(x.Key) && !existingIssues.ContainsValue(x.Value))
                    .Select(x => x.Key);
                return false;

            }
            catch (WebException)
            {
                // On a WebException the out value is empty and the result false, so callers cannot
                // tell a network failure from issues that are all missing.
                missingIssueIds = Enumerable.Empty<string>();
                return false;
            }
        }

        /// <summary>
        /// List all linked issues by key.
        /// </summary>
        public static Dictionary<string, string> GetListOfIssuesWithEpic(string url, string auth, CookieContainer cookies, IEnumerable<string> issueIds)
        {
            var issuesList = new Dictionary<string, string>();
            // For ids A-1, B-2 and C-3 this yields A-1+OR+key=B-2+OR+key=C-3, which the next line
            // prefixes with key= to form a complete OR query.
            var issueIdString = string.Join("+OR+key=", issueIds);
            string requestUrl = $"key={issueIdString}&fields=key,customfield_10004&maxResults=-1";
            string finalParametersString = "";

            Action<JObject> collect = (responseObject) =>
            {
                foreach (JObject issueObject in responseObject["issues"])
                {
                    var key = issueObject["key"].ToString();
                    var fields = (JObject)issueObject["fields"];
                    // customfield_10004 is the same field GetEpicFromIssue reads and
                    // SetEpicForIssue writes; an issue without it maps to null.
                    var epic = (string)fields["customfield_10004"];
                    // Assigning through the indexer rather than Add means a key that appears again
                    // simply overwrites the earlier value instead of throwing.
                    issuesList[key] = epic;
                }
            };

            ApplyJQLFilter(url, requestUrl, finalParametersString, auth, cookies, collect);

            return issuesList;
        }

        /// <summary>
        /// Returns a map from the key of each inward-linked issue whose type name equals
        /// linkedIssuesType to the id of the link itself, not of the issue; those link ids are the
        /// input DeleteIssueLinks expects.
        /// </summary>
        public static Dictionary<string, string> GetInwardLinkedIssues(string url, string auth, CookieContainer cookies, string issueKey, string linkedIssuesType)
        {
            var issuesList = new Dictionary<string, string>();
            var headers = new Dictionary<string, string>() { { "Authorization", auth } };
            var bytes = Utils.ExecuteHTTPRequest($"{url}/rest/api/2/issue/{issueKey}", "GET", headers, cookies, out var httpStatusCode, true);
            var responseText = Encoding.UTF8.GetString(bytes);
            JToken errorMessages = null;
            // The || short-circuits: when the status is not OK, TryGetValue never runs,
            // errorMessages stays null and the message falls back to the status code; only an OK
            // reply that still carries errorMessages reports the server's messages.
            if (httpStatusCode != HttpStatusCode.OK || JObject.Parse(responseText).TryGetValue("errorMessages", out errorMessages))
            {
                throw new Exception("Failed list linked inward issues. Reason: " + (errorMessages == null ? httpStatusCode.ToString() : errorMessages.ToString(Formatting.None)));
            }

            var parsedResponse = JObject.Parse(responseText);

            var fields = (JObject)parsedResponse["fields"];

            var issuelinks = (JArray)fields["issuelinks"];
            // Each issuelinks entry describes one link and carries either an inwardIssue or an
            // outwardIssue, depending on the link's direction relative to this issue.
            for (int i = 0, length = issuelinks.Count; i < length; i++)
            {
                var issuelink = (JObject)issuelinks[i];

                if (issuelink["inwardIssue"] == null)
                {
                    continue;
                }

                var linkedIssue = (JObject)issuelink["inwardIssue"];
                var linkedIssueFields = (JObject)linkedIssue["fields"];
                var linkedIssueType = (JObject)linkedIssueFields["issuetype"];
                string linkedIssueTypeName = (string)linkedIssueType["name"];

                // The comparison is exact and case-sensitive against the issuetype name of the
                // linked issue.
                if (linkedIssueTypeName != linkedIssuesType)
                {
                    continue;
                }

                var linkedIssueKey = (string)linkedIssue["key"];
                var linkedIssueId = (string)issuelink["id"];
                // If the same issue is linked inward more than once with a matching type, the last
                // link's id wins.
                issuesList[linkedIssueKey] = linkedIssueId;
            }

            return issuesList;
        }

        public static IEnumerable<IssueLink> GetOutwardLinkedIssues(JIRA_User user, string issueKey, CookieContainer cookies = null)
        {
            return GetOutwardLinkedIssues(user.ServerURL, user.Authorization, issueKey, cookies);
        }

        /// <summary>
        /// Fetches only the issuelinks field and keeps the entries that point outward, handing each
        /// raw link object to IssueLink to interpret.
        /// </summary>
        public static IEnumerable<IssueLink> GetOutwardLinkedIssues(string url, string auth, string issueKey, CookieContainer cookies = null)
        {
            var issueLinksList = new List<IssueLink>();
            var headers = new Dictionary<string, string>() { { "Authorization", auth } };
            var bytes = Utils.ExecuteHTTPRequest($"{url}/rest/api/2/issue/{issueKey}?fields=issuelinks", "GET", headers, cookies, out var httpStatusCode, true);
            var responseText = Encoding.UTF8.GetString(bytes);
            JToken errorMessages = null;
            if (httpStatusCode != HttpStatusCode.OK || JObject.Parse(responseText).TryGetValue("errorMessages", out errorMessages))
            {
                throw new Exception("Failed list linked outward issues. Reason: " + (errorMessages == null ? httpStatusCode.ToString() : errorMessages.ToString(Formatting.None)));
            }

            var parsedResponse = JObject.Parse(responseText);
            var fields = (JObject)parsedResponse["fields"];
            var issuelinks = (JArray)fields["issuelinks"];
            foreach (JObject issuelink in issuelinks)
            {
                if (issuelink["outwardIssue"] == null)
                {
                    continue;
                }

                issueLinksList.Add(new IssueLink(url, issuelink));
            }

            return issueLinksList;
        }

        public static IEnumerable<JiraProject> GetAvailableProjects(JIRA_User user, CookieContainer cookies = null)
        {
            return GetAvailableProjects(user.ServerURL, user.Authorization, cookies);
        }

        public static IEnumerable<JiraProject> GetAvailableProjects(string url, string auth, CookieContainer cookies = null)
        {
            var result = new List<JiraProject>();

            var headers = new Dictionary<string, string>() { { "Authorization", auth } };
            // Lists all projects visible to the authorization; the reply is a top-level JSON array
            // rather than an object.
            var bytes = Utils.ExecuteHTTPRequest($"{url}/rest/api/2/project", "GET", headers, cookies, out var httpStatusCode, true);
            var responseText = Encoding.UTF8.GetString(bytes);
            JToken errorMessages = null;
            if (httpStatusCode != HttpStatusCode.OK)
            {
                // The body is parsed for errorMessages only when it is non-empty, so an empty
                // error reply still produces a message built from the status code.
                if (!string.IsNullOrEmpty(responseText))
                {
                    JObject.Parse(responseText).TryGetValue("errorMessages", out errorMessages);
                }

                throw new Exception("Failed to list projects. Reason: " + (errorMessages == null ? httpStatusCode.ToString() : errorMessages.ToString(Formatting.None)));
            }

            // Select is lazy: the JiraProject objects are built only when the caller enumerates
            // the result, and each enumeration builds them again.
            return JArray.Parse(responseText).Cast<JObject>().Select(x => new JiraProject(x));
        }

        /// <summary>
        /// Runs a JQL search page by page: each request starts at the current offset, the offset
        /// then grows by the page size the server reports, and total bounds the loop. Every parsed
        /// page is passed to collectResults, so callers gather results through closures rather than
        /// a return value.
        /// </summary>
        private static void ApplyJQLFilter(string url, string jql, string parameters, string auth, CookieContainer cookies, Action<JObject> collectResults)
        {
            // Normalizes the extra parameters to start with an ampersand: fields=summary becomes
            // &fields=summary, an already prefixed value is kept, and null or empty becomes empty.
            parameters = !string.IsNullOrEmpty(parameters) ? (parameters.StartsWith("&") ? parameters : "&" + parameters) : string.Empty;

            // -1 means the total is not yet known, which forces the first request; after that the
            // loop runs while offset is below the reported total.
            var resultNumber = -1;
            for (var offset = 0; offset < resultNumber || resultNumber == -1;)
            {
                var headers = new Dictionary<string, string>() { { "Authorization", auth } };

                var bytes = Utils.ExecuteHTTPRequest(
                    $"{url}/rest/api/2/search?jql={jql}&startAt={offset}{parameters}",
                    "GET", headers,
                    cookies, out var httpStatusCode, enablelog: true);

                var responseText = Encoding.UTF8.GetString(bytes);
                JToken errorMessages = null;
                // Any non-OK status or an errorMessages property aborts the whole search with an
                // exception, even if earlier pages were already handed to the collector.
                if (httpStatusCode != HttpStatusCode.OK || (!string.IsNullOrEmpty(responseText) && JObject.Parse(responseText).TryGetValue("errorMessages", out errorMessages)))
                {
                    throw new Exception("Failed to apply JQL filter. Reason: " + (errorMessages == null ? httpStatusCode.ToString() : errorMessages.ToString(Formatting.None)));
                }

                if (!string.IsNullOrEmpty(responseText))
                {
                    var responseObject = JObject.Parse(responseText);

                    // Example: total 120 and a page size of 50 gives requests at startAt 0, 50 and
                    // 100; the offset then reaches 150, which is not below 120, so the loop ends
                    // after three calls.
                    offset += (int)responseObject["maxResults"];
                    resultNumber = (int)responseObject["total"];

                    collectResults?.Invoke(responseObject);
                }
            }
        }

        /// <summary>
        /// Returns the keys of every issue of one type in one project; the project name is quoted
        /// in the JQL so names containing spaces still form a single value.
        /// </summary>
        public static List<string> GetListOfIssuesByType(string url, string project, string issueType, string auth, CookieContainer cookies)
        {
            var issuesList = new List<string>();

            Action<JObject> collect = (responseObject) =>
            {
                foreach (JObject issueObject in responseObject["issues"])
                {
                    issuesList.Add((string)issueObject["key"]);
                }
            };
            // For type Story and project Demo the JQL reads
            // issuetype=Story+AND+project='Demo'&fields=key&maxResults=-1.
            var requestUrl = $"issuetype={issueType}+AND+project='{project}'&fields=key&maxResults=-1";
            var finalParametersString = "";

            ApplyJQLFilter(url, requestUrl, finalParametersString, auth, cookies, collect);

            return issuesList;
        }

        public static List<string> ListTestCaseIssues(string url, string project, string auth, CookieContainer cookies)
        {
            // Thin shortcut that fixes the issue type to CI-CASE; ListStoryIssues and
            // ListEpicIssues do the same for Story and Epic.
            return GetListOfIssuesByType(url, project, "CI-CASE", auth, cookies);
        }

        public static List<string> ListStoryIssues(string url, string project, string auth, CookieContainer cookies)
        {
            return GetListOfIssuesByType(url, project, "Story", auth, cookies);
        }

        /// <summary>
        /// List issues with summary and type, filtering by types, project name and component id.
        /// </summary>
        public static IEnumerable<SimpleJiraIssue> ListIssuesWithSummaryWithTypes(JIRA_User user, IEnumerable<string> types, string project, string componentId, CookieContainer cookies = null)
        {
            return ListIssuesWithSummaryWithTypes(user.ServerURL, user.Authorization, types, project, componentId, cookies);
        }

        /// <summary>
        /// List issues with summary and type, filtering by types, project name and component id.
        /// </summary>
        public static IEnumerable<SimpleJiraIssue> ListIssuesWithSummaryWithTypes(string url, string auth, IEnumerable<string> types, string project, string componentId, CookieContainer cookies = null)
        {
            // For types Bug and Task, project P and component 100 this becomes
            // (issueType=Bug+OR+issueType=Task)+AND+project='P'+AND+component=100&maxResults=-1.
            var requestUrl = $"({string.Join("+OR+", types.Select(x => "issueType=" + x))})+AND+project='{project}'+AND+component={componentId}&maxResults=-1";
            // Passed as the parameters argument, so ApplyJQLFilter appends it after startAt as
            // &fields=summary,issuetype.
            var finalParametersString = "fields=summary,issuetype";

            var issuesList = new List<SimpleJiraIssue>();
            Action<JObject> collect = (responseObject) =>
            {
                foreach (JObject issueObject in responseObject["issues"])
                {
                    issuesList.Add(new SimpleJiraIssue(url, issueObject));
                }
            };

            ApplyJQLFilter(url, requestUrl, finalParametersString, auth, cookies, collect);

            return issuesList;
        }

        /// <summary>
        /// List issues with summary and type, filtering by NOT types, project name and component id.
        /// </summary>
        public static IEnumerable<SimpleJiraIssue> ListIssuesWithSummaryExceptTypes(JIRA_User user, IEnumerable<string> types, string project, string componentId, CookieContainer cookies = null)
        {
            return ListIssuesWithSummaryExceptTypes(user.ServerURL, user.Authorization, types, project, componentId, cookies);
        }

        /// <summary>
        /// List issues with summary and type, filtering by NOT types, project name and component id.
        /// </summary>
        public static IEnumerable<SimpleJiraIssue> ListIssuesWithSummaryExceptTypes(string url, string auth, IEnumerable<string> types, string project, string componentId, CookieContainer cookies = null)
        {
            // The inverse filter joins the exclusions with AND, for Bug and Task giving
            // (issueType!=Bug+AND+issueType!=Task), and sorts the results by key.
            var requestUrl = $"({string.Join("+AND+", types.Select(x => "issueType!=" + x))})+AND+project='{project}'+AND+component={componentId} order by key&maxResults=-1";
            var finalParametersString = "fields=summary,issuetype";

            var issuesList = new List<SimpleJiraIssue>();
            Action<JObject> collect = (responseObject) =>
            {
                foreach (JObject issueObject in responseObject["issues"])
                {
                    issuesList.Add(new SimpleJiraIssue(url, issueObject));
                }
            };

            ApplyJQLFilter(url, requestUrl, finalParametersString, auth, cookies, collect);

            return issuesList;
        }

        public static List<string> ListEpicIssues(string url, string project, string auth, CookieContainer cookies = null)
        {
            return GetListOfIssuesByType(url, project, "Epic", auth, cookies);
        }

        public static IEnumerable<SimpleJiraIssue> ListIssuesInEpic(string url, string auth, string epic, string issueType, CookieContainer cookies = null)
        {
            var issuesList = new List<SimpleJiraIssue>();
            Action<JObject> collect = (responseObject) =>
            {
                foreach (JObject issueObject in responseObject["issues"])
                {
                    // Only the summary field is requested, so the issue type is passed in
                    // explicitly rather than read from the reply.
                    var issue = new SimpleJiraIssue(url, issueObject, issueType);
                    issuesList.Add(issue);
                }
            };

            // Selects issues of the given type whose Epic Link equals epic; GetJIRA_Item passes a
            // numeric issue id here rather than a key.
            var requestUrl = $"issuetype={issueType}+AND+\"Epic Link\"={epic}&fields=summary&maxResults=-1";
            var finalParametersString = "";

            ApplyJQLFilter(url, requestUrl, finalParametersString, auth, cookies, collect);

            return issuesList;
        }

        /// <summary>
        /// Returns the raw JSON text of the issue restricted to its attachment field;
        /// DeleteAllAttachments parses it to find attachment ids.
        /// </summary>
        public static string ListAttachments(string url, string issue, string auth, CookieContainer cookies)
        {
            var headers = new Dictionary<string, string>() { { "Authorization", auth } };
            var bytes = Utils.ExecuteHTTPRequest($"{url}/rest/api/2/issue/{issue}?fields=attachment", "GET", headers, cookies, out var httpStatusCode, true);
            var responseText = Encoding.UTF8.GetString(bytes);
            JToken errorMessages = null;
            if (httpStatusCode != HttpStatusCode.OK || (!string.IsNullOrEmpty(responseText) && JObject.Parse(responseText).TryGetValue("errorMessages", out errorMessages)))
            {
                throw new Exception("Failed to list attachments. Reason: " + (errorMessages == null ? httpStatusCode.ToString() : errorMessages.ToString(Formatting.None)));
            }

            return responseText;
        }

        /// <summary>
        /// Returns only the project key found under fields.project of the issue.
        /// </summary>
        public static string GetProjectFromIssue(string url, string issue, string auth, CookieContainer cookies)
        {
            var headers = new Dictionary<string, string>() { { "Authorization", auth } };
            var bytes = Utils.ExecuteHTTPRequest($"{url}/rest/api/2/issue/{issue}?fields=project", "GET", headers, cookies, out var httpStatusCode, true);
            var responseText = Encoding.UTF8.GetString(bytes);
            JToken errorMessages = null;
            if (httpStatusCode != HttpStatusCode.OK || (!string.IsNullOrEmpty(responseText) && JObject.Parse(responseText).TryGetValue("errorMessages", out errorMessages)))
            {
                throw new Exception("Failed to get project for issue. Reason: " + (errorMessages == null ? httpStatusCode.ToString() : errorMessages.ToString(Formatting.None)));
            }

            var parsedResponse = JObject.Parse(responseText);
            var fields = (JObject)parsedResponse["fields"];
            var project = (JObject)fields["project"];
            var projectKey = (string)project["key"];

            return projectKey;
        }

        /// <summary>
        /// Reads customfield_10004 as a plain string; an issue where the field is unset yields null
        /// rather than an exception.
        /// </summary>
        public static string GetEpicFromIssue(string url, string issue, string auth, CookieContainer cookies)
        {
            var headers = new Dictionary<string, string>() { { "Authorization", auth } };
            var bytes = Utils.ExecuteHTTPRequest($"{url}/rest/api/2/issue/{issue}?fields=customfield_10004", "GET", headers, cookies, out var httpStatusCode, true);
            var responseText = Encoding.UTF8.GetString(bytes);
            JToken errorMessages = null;
            if (httpStatusCode != HttpStatusCode.OK || (!string.IsNullOrEmpty(responseText) && JObject.Parse(responseText).TryGetValue("errorMessages", out errorMessages)))
            {
                throw new Exception("Failed to get epic for issue. Reason: " + (errorMessages == null ? httpStatusCode.ToString() : errorMessages.ToString(Formatting.None)));
            }

            var parsedResponse = JObject.Parse(responseText);
            var fields = (JObject)parsedResponse["fields"];
            var epic = (string)fields["customfield_10004"];

            return epic;
        }

        /// <summary>
        /// Fetches summary and issuetype and passes the whole issue object, including its top-level
        /// key and id, to SimpleJiraIssue.
        /// </summary>
        public static SimpleJiraIssue GetIssueByKey(string url, string auth, string issue, CookieContainer cookies = null)
        {
            var headers = new Dictionary<string, string>() { { "Authorization", auth } };
            var bytes = Utils.ExecuteHTTPRequest($"{url}/rest/api/2/issue/{issue}?fields=summary,issuetype", "GET", headers, cookies, out var httpStatusCode, true);
            var responseText = Encoding.UTF8.GetString(bytes);
            JToken errorMessages = null;
            if (httpStatusCode != HttpStatusCode.OK || (!string.IsNullOrEmpty(responseText) && JObject.Parse(responseText).TryGetValue("errorMessages", out errorMessages)))
            {
                throw new Exception("Failed to get summary for issue. Reason: " + (errorMessages == null ? httpStatusCode.ToString() : errorMessages.ToString(Formatting.None)));
            }

            return new SimpleJiraIssue(url, JObject.Parse(responseText));
        }

        /// <summary>
        /// Get components list of the project.
        /// </summary>
        public static IEnumerable<JiraComponent> GetComponentsList(JIRA_User user, string project, CookieContainer cookies = null)
        {
            return GetComponentsList(user.ServerURL, user.Authorization, project, cookies);
        }

        /// <summary>
        /// Get components list of the project.
        /// </summary>
        public static IEnumerable<JiraComponent> GetComponentsList(string url, string auth, string project, CookieContainer cookies = null)
        {
            try
            {
                // The reply is a JSON array of the project's components, addressed by project key
                // or id in the path.
                var apiUrl = $"{url}/rest/api/2/project/{project}/components";
                var headers = new Dictionary<string, string>() { { "Authorization", auth } };
                var bytes = Utils.ExecuteHTTPRequest(apiUrl,
                    "GET", headers,
                    cookies, out var httpStatusCode, enablelog: true);

                var responseText = Encoding.UTF8.GetString(bytes);
                if (httpStatusCode != HttpStatusCode.OK)
                {
                    throw new Exception(httpStatusCode.ToString());
                }

                var parsedResponse = JArray.Parse(responseText);
                // The projection is lazy and runs outside the try, so a failure while building a
                // JiraComponent surfaces when the caller enumerates, without the wrapping message
                // from the catch below.
                return parsedResponse.Select(x => new JiraComponent(x as JObject));
            }
            catch (Exception ex)
            {
                // The new exception keeps only the original message and does not attach it as the
                // inner exception.
                throw new Exception("Failed to load list of available components. Reason: " + Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// Get Jira Metadata.
        /// </summary>
        public static JiraMetadata GetMetaData(JIRA_User user, string projectKey, CookieContainer cookies = null)
        {
            return GetMetaData(user.ServerURL, user.Authorization, projectKey, cookies);
        }

        /// <summary>
        /// Get Jira Metadata.
        /// </summary>
        public static JiraMetadata GetMetaData(string url, string auth, string projectKey, CookieContainer cookies = null)
        {
            try
            {
                // Requests the create metadata for one project restricted to the CI-CASE issue
                // type, expanded down to the field definitions of each issue type.
                var apiUrl = $"{url}/rest/api/2/issue/createmeta?projectKeys={projectKey}&issuetypeNames=CI-CASE&expand=projects.issuetypes.fields";
                var headers = new Dictionary<string, string>() { { "Authorization", auth } };
                var bytes = Utils.ExecuteHTTPRequest(apiUrl,
                    "GET", headers,
                    cookies, out var httpStatusCode, enablelog: true);

                var responseText = Encoding.UTF8.GetString(bytes);
                if (httpStatusCode != HttpStatusCode.OK)
                {
                    throw new Exception(httpStatusCode.ToString());
                }

                JObject parsedResponse = JObject.Parse(responseText);
                var projects = parsedResponse["projects"] as JArray;
                // Returns null when the reply has no projects array or an empty one, for example
                // when the project key is unknown to the user; callers must check for null.
                return projects != null && projects.Any() ? new JiraMetadata(JObject.Parse(responseText)) : null;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to load metadata. Reason: " + Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// Both user-based overloads only unpack the user's server URL, name, encrypted password
        /// and authorization and forward to the string-based CreateIssue; this one also reads the
        /// key of the project object and the id of the component object.
        /// </summary>
        public static JiraLink CreateIssue(
            JIRA_User user,
            JiraProject project,
            JiraComponent component,
            string issueSummary,
            string issueDescription,
            string issueType,
            string solution,
            string requestingclient,
            CookieContainer cookies = null)
        {
            return CreateIssue(
                user.ServerURL,
                user.Name,
                user.EncryptedPassword,
                user.Authorization,
                project.Key,
                component.Id,
                issueSummary,
                issueDescription,
                issueType,
                solution,
                requestingclient,
                cookies);
        }

        public static JiraLink CreateIssue(JIRA_User user,
            string projectKey,
            string componentId,
            string issueSummary,
            string issueDescription,
            string issueType,
            string solution,
            string requestingclient,
            CookieContainer cookies = null)
        {
            return CreateIssue(
                user.ServerURL,
                user.Name,
                user.EncryptedPassword,
                user.Authorization,
                projectKey,
                componentId,
                issueSummary,
                issueDescription,
                issueType,
                solution,
                requestingclient,
                cookies);
        }

        /// <summary>
        /// Creates an issue with a POST to /issue and returns a JiraLink built from the key and id
        /// in the reply, together with the name and encrypted password it was given.
        /// </summary>
        public static JiraLink CreateIssue(
            string url,
            string user,
            string encryptedPassword,
            string auth,
            string projectKey,
            string componentId,
            string issueSummary,
            string issueDescription,
            string issueType,
            string solutionId,
            string requestingclientId,
            CookieContainer cookies = null)
        {
            // Builds the body {"fields":{...}}; the project and issue type are identified by key
            // and name, and the component by id inside a one-element array.
            var requestObject = new JObject();
            var fields = new JObject();
            requestObject.Add(nameof(fields), fields);

            var project = new JObject();
            fields.Add("project", project);
            project.Add("key", projectKey);

            var components = new JArray();
            var component = new JObject();
            component.Add("id", componentId);
            components.Add(component);
            fields.Add("components", components);

            var issueTypeObject = new JObject();
            fields.Add("issuetype", issueTypeObject);
            issueTypeObject.Add("name", issueType);

            fields.Add("summary", issueSummary);
            // An empty or null description is replaced by the summary, so the description field is
            // always sent with text as long as the summary has some.
            fields.Add("description", string.IsNullOrEmpty(issueDescription) ? issueSummary : issueDescription);

            // Only for the Epic type is the summary copied into customfield_10006 as well.
            if (issueType == "Epic")
            {
                fields.Add("customfield_10006", issueSummary);
            }

            // The two optional option fields are added only when an id is supplied; each is sent
            // as a one-element array of {"id": value}. When omitted they are left out of the body
            // entirely, unlike UpdateIssue which sends null.
            if (!string.IsNullOrEmpty(solutionId))
            {
                var soluction = new JObject();
                soluction.Add("id", solutionId);

                var soluctions = new JArray()
                {
                    soluction
                };

                fields.Add("customfield_11547", soluctions);
            }

            if (!string.IsNullOrEmpty(requestingclientId))
            {
                var requestingclient = new JObject();
                requestingclient.Add("id", requestingclientId);

                var requestingclients = new JArray()
                {
                    requestingclient
                };

                fields.Add("customfield_11571", requestingclients);
            }

            var requestData = Encoding.UTF8.GetBytes(requestObject.ToString(Formatting.None));
            var responseBytes = Utils.ExecuteHTTPRequest(
                $"{url}/rest/api/2/issue/",
                "POST", new Dictionary<string, string>() { { "Authorization", auth }, { "ContentType", "application/json" }, { "Accept", "application/json" } },
                cookies, requestData, out var httpStatusCode, enablelog: true);

            var responseText = Encoding.UTF8.GetString(responseBytes);
            JToken errorMessages = null;
            // Creation counts as successful only with 201 Created and no errorMessages; with a
            // non-Created status the errors are not parsed and the message shows the status code.
            if (httpStatusCode != HttpStatusCode.Created || JObject.Parse(responseText).TryGetValue("errorMessages", out errorMessages))
            {
                throw new Exception("Failed to create issue. Reason: " + (errorMessages == null ? httpStatusCode.ToString() : errorMessages.ToString(Formatting.None)));
            }
            else
            {
                var responseObject = JObject.Parse(responseText);
                string key = responseObject[nameof(key)].ToString();
                string id = responseObject[nameof(id)].ToString();

                return new JiraLink(url, key, id, user, encryptedPassword);
            }
        }

        /// <summary>
        /// Moves the issue through a workflow transition with the fixed id "31", posting
        /// {"update":{},"transition":{"id":"31"}} to the issue's transitions endpoint.
        /// </summary>
        public static void SetReadyForTest(string url, string auth, string issueKey, CookieContainer cookies)
        {
            try
            {
                // A null container is replaced so the request always receives a cookie container.
                cookies = cookies ?? new CookieContainer();

                var requestObject = new JObject();

                var update = new JObject();
                requestObject.Add("update", update);


                var transition = new JObject();
                requestObject.Add("transition", transition);
                transition.Add("id", "31");


                var requestData = Encoding.UTF8.GetBytes(requestObject.ToString(Formatting.None));
                var responseBytes = Utils.ExecuteHTTPRequest(
                    $"{url}/rest/api/2/issue/{issueKey}/transitions?expand=transitions.fields",
                    "POST", new Dictionary<string, string>() { { "Authorization", auth }, { "ContentType", "application/json" }, { "Accept", "application/json" } },
                    cookies, requestData, out var httpStatusCode, enablelog: true);

                // Only 204 No Content counts as success; any other status becomes an exception
                // carrying the status name, which the catch below wraps with the inner exception
                // kept.
                if (httpStatusCode != HttpStatusCode.NoContent)
                {
                    throw new Exception(httpStatusCode.ToString());
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to change issue status to 'Ready For Test'. Reason: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Takes a User rather than a JIRA_User and forwards its server URL and authorization.
        /// </summary>
        public static void SetReadyForTest(User user, string issueKey, CookieContainer cookies)
        {
            SetReadyForTest(user.ServerURL, user.Authorization, issueKey, cookies);
        }

        public static void AddIssueLink(JIRA_User user, string sourceIssueKey, string targetIssueKey, string linkName, CookieContainer cookies = null)
        {
            AddIssueLink(user.ServerURL, user.Authorization, sourceIssueKey, targetIssueKey, linkName, cookies);
        }

        /// <summary>
        /// The link type is chosen by name; sourceIssueKey goes in the inwardIssue slot and
        /// targetIssueKey in the outwardIssue slot, which decides the link's direction. Success
        /// requires 201 Created.
        /// </summary>
        public static void AddIssueLink(string url, string auth, string sourceIssueKey, string targetIssueKey, string linkName, CookieContainer cookies = null)
        {
            var infoObject = new JObject();

            var type = new JObject();
            infoObject.Add("type", type);
            type.Add("name", linkName);

            var inwardIssue = new JObject();
            infoObject.Add("inwardIssue", inwardIssue);
            inwardIssue.Add("key", sourceIssueKey);

            var outwardIssue = new JObject();
            infoObject.Add("outwardIssue", outwardIssue);
            outwardIssue.Add("key", targetIssueKey);

            var requestData = Encoding.UTF8.GetBytes(infoObject.ToString(Formatting.None));
            var responseBytes = Utils.ExecuteHTTPRequest(
                $"{url}/rest/api/2/issueLink",
                "POST", new Dictionary<string, string>() { { "Authorization", auth }, { "ContentType", "application/json" }, { "Accept", "application/json" } },
                cookies, requestData, out var httpStatusCode, enablelog: true);
            var responseText = Encoding.UTF8.GetString(responseBytes);
            JToken errorMessages = null;
            if (httpStatusCode != HttpStatusCode.Created || (!string.IsNullOrEmpty(responseText) && JObject.Parse(responseText).TryGetValue("errorMessages", out errorMessages)))
            {
                throw new Exception("Failed to add issue link. Reason: " + (errorMessages == null ? httpStatusCode.ToString() : errorMessages.ToString(Formatting.None)));
            }
        }

        /// <summary>
        /// Uploads one file as multipart/form-data under the form field name "file", streaming the
        /// input straight into the request body instead of buffering it.
        /// </summary>
        public static void AddAttachment(string url, string issue, string attachmentName, Stream inputStream, string auth, CookieContainer cookies = null)
        {
            cookies = cookies ?? new CookieContainer();

            // The boundary is 24 dashes followed by 16 characters each drawn at random from the
            // 16-character set, so it is unlikely to appear inside the uploaded data.
            var boundary = "------------------------" + new string(Enumerable.Repeat("abcdef0123456789", 16).Select(s => s[random.Next(16)]).ToArray());

            // Handed to ExecuteHTTPRequest, which calls it with the request stream; the body is a
            // single part framed by the opening boundary with its headers and the closing
            // boundary.
            Action<Stream> uploadStreamToRequestStream = (outputStream) =>
            {
                // The part is always labelled application/zip whatever the file is, and a blank
                // line separates the part headers from the data as multipart framing requires.
                var preBytes = Encoding.UTF8.GetBytes($"--{boundary}{NewLine}Content-Disposition: form-data; name=\"file\"; filename=\"{attachmentName}\"{NewLine}Content-Type: application/zip{NewLine}{NewLine}");
                outputStream.Write(preBytes, 0, preBytes.Length);

                // Copies from the input stream's current position to its end; a stream already
                // read to the end uploads an empty file.
                inputStream.CopyTo(outputStream);

                // The trailing -- after the boundary marks the end of the multipart body.
                var postBytes = Encoding.UTF8.GetBytes($"{NewLine}--{boundary}--{NewLine}");
                outputStream.Write(postBytes, 0, postBytes.Length);
            };

            var responseBytes = Utils.ExecuteHTTPRequest(
                $"{url}/rest/api/2/issue/{issue}/attachments", "POST",
                new Dictionary<string, string>()
                {
                        { "Authorization", auth },
                        { "ContentType", $"multipart/form-data; boundary={boundary}" },
                        { "X-Atlassian-Token", "no-check" }
                }, cookies, uploadStreamToRequestStream, out HttpStatusCode httpStatusCode, true);
            var responseText = Encoding.UTF8.GetString(responseBytes);
            JToken errorMessages = null;
            // Success here is 200 OK, unlike the PUT and DELETE calls that expect 204; the reply
            // body is checked for errorMessages only on failure and only when it is non-empty.
            if (httpStatusCode != HttpStatusCode.OK)
            {
                if (!string.IsNullOrEmpty(responseText))
                {
                    JObject.Parse(responseText).TryGetValue("errorMessages", out errorMessages);
                }

                throw new Exception("Failed to add attachment. Reason: " + (errorMessages == null ? httpStatusCode.ToString() : errorMessages.ToString(Formatting.None)));
            }
        }

        public static void AddAttachment(string url, string issue, string attachmentName, byte[] attachmentData, string auth, CookieContainer cookies = null)
        {
            // Wraps the bytes in a MemoryStream positioned at zero so the stream overload uploads
            // the whole array.
            var inputMemoryStream = new MemoryStream(attachmentData);
            AddAttachment(url, issue, attachmentName, inputMemoryStream, auth, cookies);
        }

        /// <summary>
        /// Updates an existing issue by id with a PUT; project and issue type are not sent, so they
        /// stay as they are, and issueType only decides whether the summary is also written to
        /// customfield_10006.
        /// </summary>
        public static void UpdateIssue(
            string url,
            string user,
            string encryptedPassword,
            string auth,
            string issueId,
            string componentId,
            string issueSummary,
            string issueDescription,
            string issueType,
            string solutionId,
            string requestingclientId,
            CookieContainer cookies = null)
        {
            var requestObject = new JObject();
            var fields = new JObject();
            requestObject.Add(nameof(fields), fields);

            var components = new JArray();
            var component = new JObject();
            component.Add("id", componentId);
            components.Add(component);
            fields.Add("components", components);

            fields.Add("summary", issueSummary);
            fields.Add("description", string.IsNullOrEmpty(issueDescription) ? issueSummary : issueDescription);

            if (issueType == "Epic")
            {
                fields.Add("customfield_10006", issueSummary);
            }

            if (!string.IsNullOrEmpty(solutionId))
            {
                var soluction = new JObject();
                soluction.Add("id", solutionId);

                var soluctions = new JArray()
                {
                    soluction
                };

                fields.Add("customfield_11547", soluctions);
            }
            else
            {
                // Sending an explicit JSON null clears the field on the server, so an empty
                // solution id removes any existing value rather than leaving it untouched.
                fields.Add("customfield_11547", null);
            }

            if (!string.IsNullOrEmpty(requestingclientId))
            {
                var requestingclient = new JObject();
                requestingclient.Add("id", requestingclientId);

                var requestingclients = new JArray()
                {
                    requestingclient
                };

                fields.Add("customfield_11571", requestingclients);
            }
            else
            {
                // Same clearing rule as for the solution field: an empty id writes null.
                fields.Add("customfield_11571", null);
            }

            var requestData = Encoding.UTF8.GetBytes(requestObject.ToString(Formatting.None));
            var responseBytes = Utils.ExecuteHTTPRequest(
                $"{url}/rest/api/2/issue/{issueId}",
                "PUT", new Dictionary<string, string>() { { "Authorization", auth }, { "ContentType", "application/json" }, { "Accept", "application/json" } },
                cookies, requestData, out var httpStatusCode, enablelog: true);

            var responseText = Encoding.UTF8.GetString(responseBytes);
            var errorMessages = default(JToken);
            // Success requires 204 No Content and no errorMessages in a non-empty body.
            if (httpStatusCode != HttpStatusCode.NoContent || (!string.IsNullOrEmpty(responseText) && JObject.Parse(responseText).TryGetValue("errorMessages", out errorMessages)))
            {
                throw new Exception("Failed to create issue. Reason: " + (errorMessages == null ? httpStatusCode.ToString() : errorMessages.ToString(Formatting.None)));
            }
        }

        public static void SetEpicForIssue(JIRA_User user, string issue, string epic, CookieContainer cookies = null)
        {
            SetEpicForIssue(user.ServerURL, user.Authorization, issue, epic, cookies);
        }

        /// <summary>
        /// Writes customfield_10004 with the given value; a null epic is serialized as JSON null,
        /// which is how RemoveEpicForIssue clears the field.
        /// </summary>
        public static void SetEpicForIssue(string url, string auth, string issue, string epic, CookieContainer cookies = null)
        {
            var requestObject = new JObject();
            var fields = new JObject();
            requestObject.Add(nameof(fields), fields);

            fields.Add("customfield_10004", epic);

            var requestData = Encoding.UTF8.GetBytes(requestObject.ToString(Formatting.None));
            var responseBytes = Utils.ExecuteHTTPRequest(
                $"{url}/rest/api/2/issue/{issue}",
                "PUT", new Dictionary<string, string>() { { "Authorization", auth }, { "ContentType", "application/json" } },
                cookies, requestData, out var httpStatusCode, enablelog: true);

            var responseText = Encoding.UTF8.GetString(responseBytes);
            var errorMessages = default(JToken);
            if (httpStatusCode != HttpStatusCode.NoContent || (!string.IsNullOrEmpty(responseText) && JObject.Parse(responseText).TryGetValue("errorMessages", out errorMessages)))
            {
                throw new Exception("Failed to set epic for issue. Reason: " + (errorMessages == null ? httpStatusCode.ToString() : errorMessages.ToString(Formatting.None)));
            }
        }

        /// <summary>
        /// Writes customfield_11567 as a plain string and replaces a null cookie container with a
        /// new one; passing null for scmLink clears the field, which ClearSCMLinkForIssue relies
        /// on.
        /// </summary>
        public static void SetSCMLinkForIssue(string url, string issue, string scmLink, string auth, CookieContainer cookies)
        {
            cookies = cookies ?? new CookieContainer();

            var requestObject = new JObject();
            var fields = new JObject();
            requestObject.Add(nameof(fields), fields);

            fields.Add("customfield_11567", scmLink);

            var requestData = Encoding.UTF8.GetBytes(requestObject.ToString(Formatting.None));
            var responseBytes = Utils.ExecuteHTTPRequest(
                $"{url}/rest/api/2/issue/{issue}",
                "PUT", new Dictionary<string, string>() { { "Authorization", auth }, { "ContentType", "application/json" } },
                cookies, requestData, out var httpStatusCode, enablelog: true);

            var responseText = Encoding.UTF8.GetString(responseBytes);
            JToken errorMessages = null;
            if (httpStatusCode != HttpStatusCode.NoContent || (!string.IsNullOrEmpty(responseText) && JObject.Parse(responseText).TryGetValue("errorMessages", out errorMessages)))
            {
                throw new Exception("Failed to set scm link for issue. Reason: " + (errorMessages == null ? httpStatusCode.ToString() : errorMessages.ToString(Formatting.None)));
            }
        }

        public static void ClearSCMLinkForIssue(string url, string issue, string auth, CookieContainer cookies)
        {
            SetSCMLinkForIssue(url, issue, null, auth, cookies);
        }

        /// <summary>
        /// Writes summary and description in one PUT, with the same fallback as CreateIssue: an
        /// empty description is replaced by the name.
        /// </summary>
        public static void SetNameAndDescription(string url, string issue, string name, string description, string auth, CookieContainer cookies = null)
        {
            var requestObject = new JObject();
            var fields = new JObject();
            requestObject.Add(nameof(fields), fields);

            fields.Add("summary", name);
            fields.Add("description", string.IsNullOrEmpty(description) ? name : description);

            var requestData = Encoding.UTF8.GetBytes(requestObject.ToString(Formatting.None));
            var responseBytes = Utils.ExecuteHTTPRequest(
                $"{url}/rest/api/2/issue/{issue}",
                "PUT", new Dictionary<string, string>() { { "Authorization", auth }, { "ContentType", "application/json" } },
                cookies, requestData, out var httpStatusCode, enablelog: true);

            var responseText = Encoding.UTF8.GetString(responseBytes);
            JToken errorMessages = null;
            if (httpStatusCode != HttpStatusCode.NoContent || (!string.IsNullOrEmpty(responseText) && JObject.Parse(responseText).TryGetValue("errorMessages", out errorMessages)))
            {
                throw new Exception("Failed to set name and description for issue. Reason: " + (errorMessages == null ? httpStatusCode.ToString() : errorMessages.ToString(Formatting.None)));
            }
        }

        /// <summary>
        /// Remove Epic for the issue.
        /// </summary>
        public static void RemoveEpicForIssue(JIRA_User user, string issue, CookieContainer cookies = null)
        {
            RemoveEpicForIssue(user.ServerURL, user.Authorization, issue, cookies);
        }

        /// <summary>
        /// Remove Epic for the issue.
        /// </summary>
        public static void RemoveEpicForIssue(string url, string auth, string issue, CookieContainer cookies = null)
        {
            // Delegates to SetEpicForIssue with a null epic, so the field is sent as JSON null.
            SetEpicForIssue(url, auth, issue, null, cookies);
        }

        public static void SetReleaseNoteForTestPlan(IUser user, string issue, string releaseNote, CookieContainer cookies = null)
        {
            // Goes through the static _helper rather than calling the string overload directly, so
            // its behavior depends on whatever implementation is assigned there.
            _helper.SetReleaseNoteForTestPlan(user, issue, releaseNote, cookies);
        }


        /// <summary>
        /// Calls the string-based overload directly, bypassing _helper.
        /// </summary>
        public static void SetReleaseNoteForTestPlanDefault(IUser user, string issue, string releaseNote, CookieContainer cookies = null)
        {
            SetReleaseNoteForTestPlan(user.ServerURL, user.Authorization, issue, releaseNote, cookies);
        }

        /// <summary>
        /// Writes customfield_11572 as a plain string; a null releaseNote is sent as JSON null.
        /// </summary>
        public static void SetReleaseNoteForTestPlan(string url, string auth, string issue, string releaseNote, CookieContainer cookies = null)
        {
            var requestObject = new JObject();
            var fields = new JObject();
            requestObject.Add(nameof(fields), fields);

            fields.Add("customfield_11572", releaseNote);

            var requestData = Encoding.UTF8.GetBytes(requestObject.ToString(Formatting.None));
            var responseBytes = Utils.ExecuteHTTPRequest(
                $"{url}/rest/api/2/issue/{issue}",
                "PUT", new Dictionary<string, string>() { { "Authorization", auth }, { "ContentType", "application/json" } },
                cookies, requestData, out var httpStatusCode, enablelog: true);

            var responseText = Encoding.UTF8.GetString(responseBytes);
            JToken errorMessages = null;
            if (httpStatusCode != HttpStatusCode.NoContent || (!string.IsNullOrEmpty(responseText) && JObject.Parse(responseText).TryGetValue("errorMessages", out errorMessages)))
            {
                throw new Exception("Failed to set release note for issue. Reason: " + (errorMessages == null ? httpStatusCode.ToString() : errorMessages.ToString(Formatting.None)));
            }
        }

        public static void DeleteIssueLinks(JIRA_User user, IEnumerable<string> linkIDs, CookieContainer cookies = null)
        {
            DeleteIssueLinks(user.ServerURL, user.Authorization, linkIDs, cookies);
        }

        /// <summary>
        /// Deletes links one at a time in the order given; the first failure throws and stops the
        /// loop, and links deleted before it stay deleted.
        /// </summary>
        public static void DeleteIssueLinks(string url, string auth, IEnumerable<string> linkIDs, CookieContainer cookies = null)
        {
            foreach (var linkId in linkIDs)
            {
                var bytes = Utils.ExecuteHTTPRequest($"{url}/rest/api/2/issueLink/{linkId}",
                    "DELETE",
                    new Dictionary<string, string> { { "Authorization", auth }, { "Accept", "application/json" } },
                    cookies, out HttpStatusCode httpStatusCode, true);
                var responseText = Encoding.UTF8.GetString(bytes);
                JToken errorMessages = null;
                // Either 204 No Content or 200 OK is accepted as success for a link deletion.
                if ((httpStatusCode != HttpStatusCode.NoContent && httpStatusCode != HttpStatusCode.OK) || (!string.IsNullOrEmpty(responseText) && JObject.Parse(responseText).TryGetValue("errorMessages", out errorMessages)))
                {
                    throw new Exception("Failed to delete issue link. Reason: " + (errorMessages == null ? httpStatusCode.ToString() : errorMessages.ToString(Formatting.None)));
                }
            }
        }

        /// <summary>
        /// Deletes a single attachment by id; only 204 No Content counts as success.
        /// </summary>
        public static void DeleteAttachment(string url, string attachmentId, string auth, CookieContainer cookies)
        {
            var headers = new Dictionary<string, string>() { { "Authorization", auth } };
            var bytes = Utils.ExecuteHTTPRequest($"{url}/rest/api/2/attachment/{attachmentId}", "DELETE", headers, cookies, out var httpStatusCode, true);
            var responseText = Encoding.UTF8.GetString(bytes);
            var errorMessages = default(JToken);
            if (httpStatusCode != HttpStatusCode.NoContent || (!string.IsNullOrEmpty(responseText) && JObject.Parse(responseText).TryGetValue("errorMessages", out errorMessages)))
            {
                throw new Exception("Failed to delete attachment. Reason: " + (errorMessages == null ? httpStatusCode.ToString() : errorMessages.ToString(Formatting.None)));
            }
        }

        /// <summary>
        /// Lists the issue's attachments and deletes each by id, so a failure partway through
        /// leaves the remaining attachments in place; the listing and each deletion use their own
        /// new cookie container.
        /// </summary>
        public static void DeleteAllAttachments(string url, string issueKey, string auth, CookieContainer cookies)
        {
            cookies = cookies ?? new CookieContainer();

            var resultString = ListAttachments(url, issueKey, auth, new CookieContainer());
            var responseObject = JObject.Parse(resultString);
            var fields = responseObject["fields"];
            var attachments = fields["attachment"] as JArray;
            // An issue with no attachments results in the listing request only.
            if (attachments.Count != 0)
            {
                foreach (JObject attachment in attachments)
                {
                    DeleteAttachment(url, (string)attachment["id"], auth, new CookieContainer());
                }
            }
        }

        public static JIRA_Item GetJIRA_Item(JIRA_User user, string issueKey, bool isTestPlan, CookieContainer cookies = null)
        {
            return GetJIRA_Item(user.ServerURL, user.Authorization, issueKey, isTestPlan, cookies);
        }

        /// <summary>
        /// Builds a JIRA_Item in one issue request plus one follow-up: for a test plan it lists the
        /// CI-CASE issues in its epic, otherwise it fetches the issue named in customfield_10004.
        /// </summary>
        public static JIRA_Item GetJIRA_Item(string url, string auth, string issueKey, bool isTestPlan, CookieContainer cookies = null)
        {
            var item = new JIRA_Item(url);
            // customfield_10004 is requested only when the item is not a test plan, which matches
            // the read further down that happens only in that case.
            var fields = "project,summary,issuelinks,components,customfield_11547,customfield_11571" + (isTestPlan ? "" : ",customfield_10004");

            var bytes = Utils.ExecuteHTTPRequest($"{url}/rest/api/2/issue/{issueKey}?fields={fields}", "GET", new Dictionary<string, string>() { { "Authorization", auth } }, cookies, out var httpStatusCode, true);
            var responseText = Encoding.UTF8.GetString(bytes);
            if (httpStatusCode != HttpStatusCode.OK)
            {
                throw new Exception("Failed to get epic for issue. Reason: " + httpStatusCode);
            }
            var parsedResponse = JObject.Parse(responseText);
            item.IssueKey = (string)parsedResponse["key"];
            item.IssueId = (string)parsedResponse["id"];
            var jiraFields = (JObject)parsedResponse["fields"];
            var project = (JObject)jiraFields["project"];
            var projectKey = (string)project["key"];
            item.ProjectKey = projectKey;

            // type
            if (jiraFields["issuetype"] != null)
            {
                item.IssueType = (string)jiraFields["issuetype"]["name"];
            }

            // component
            var components = (JArray)jiraFields["components"];
            // Only the first component is kept; further components of the issue are ignored. The
            // same first-entry rule applies to the two option fields below.
            if (components != null && components.Any())
            {
                item.Component = new JiraComponent(components.First as JObject);
            }

            // solution
            var solutions = jiraFields["customfield_11547"] as JArray;
            if (solutions != null && solutions.Any())
            {
                item.Solution = new JiraCustomfieldOption(solutions.First as JObject);
            }

            // requestingclient
            var requestingclients = jiraFields["customfield_11571"] as JArray;
            if (requestingclients != null && requestingclients.Any())
            {
                item.RequestingClient = new JiraCustomfieldOption(requestingclients.First as JObject);
            }

            // summary
            item.Summary = (string)jiraFields["summary"];

            // Keeps outward links only, and among them drops links to issues of type Epic or
            // CI-CASE, so AttachedToJIRAIssues holds the remaining outward links.
            var issuelinks = (JArray)jiraFields["issuelinks"];
            var attachedToJIRAIssues = new List<IssueLink>();
            foreach (JObject issuelink in issuelinks)
            {
                if (issuelink["outwardIssue"] == null)
                {
                    continue;
                }

                var outwardIssue = (JObject)issuelink["outwardIssue"];
                var fieldsObject = (JObject)outwardIssue["fields"];
                var issueTypeObject = (JObject)fieldsObject["issuetype"];
                var issueType = (string)issueTypeObject["name"];
                if (issueType == "Epic" || issueType == "CI-CASE")
                {
                    continue;
                }

                attachedToJIRAIssues.Add(new IssueLink(url, issuelink));
            }

            item.AttachedToJIRAIssues = attachedToJIRAIssues;

            // A non-test-plan item gets its epic from a second request when the field is set; a
            // test plan instead gets its test cases by searching for CI-CASE issues whose Epic
            // Link is this item's numeric id.
            if (!isTestPlan)
            {
                var epic = (string)jiraFields["customfield_10004"];
                if (!string.IsNullOrEmpty(epic))
                {
                    // epic
                    item.TestPlanEpic = GetIssueByKey(url, auth, epic, cookies);
                }
            }
            else
            {
                // test cases
                item.TestCases = ListIssuesInEpic(url, auth, item.IssueId, "CI-CASE", cookies);
            }

            return item;
        }
    }
}
