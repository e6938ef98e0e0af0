/*
 * Talks to two servers. The Jenkins instance itself is used only to check credentials through its
 * crumb issuer endpoint. A separate plugin server's /ci-api endpoints list regions and list, add,
 * run, update and delete schedules. Each operation has an overload taking a JenkinsUser, which
 * pulls PluginServer or ServerURL and the Authorization value from it, and a raw overload taking a
 * base URL and an authorization string. A status other than 200 becomes an exception named after
 * the status, and JSON replies carrying a status field are checked by ReadResponse or inline in
 * RunNow. Failures are rethrown with an operation-specific message, which
 * GetJenkinsUserFromCredentialManager relies on when it probes stored credentials.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace RegressionTool.Components.Helpers
{
    public static class JenkinsApiHelper
    {
        #region Endpoints

        /// <summary>
        /// Relative to the Jenkins base URL, so Authorization inserts a slash before it. The
        /// /ci-api paths below already start with a slash and are appended directly to the plugin
        /// server URL.
        /// </summary>
        private const string AUTH = "crumbIssuer/api/json";

        // regions
        private const string LIST_REGIONS = "/ci-api/regions";

        // schedules
        private const string LIST_SCHEDULES = "/ci-api/allSchedules";
        private const string ADD_SCHEDULE = "/ci-api/schedule";
        /// <summary>
        /// {scheduleName} is replaced as plain text in RunNow, without URL escaping.
        /// </summary>
        private const string RUN_NOW = "/ci-api/schedule/{scheduleName}/runNow";
        /// <summary>
        /// Add and update share one path and differ only by verb, POST versus PUT; DeleteSchedule
        /// appends /name to the same path.
        /// </summary>
        private const string UPDATE_SCHEDULE = "/ci-api/schedule";
        private const string DELETE_SCHEDULE = "/ci-api/schedule";

        #endregion Endpoints

        /// <summary>
        /// Serves as the plugin server for users built from stored credentials and as the default
        /// for JenkinsUser.PluginServer.
        /// </summary>
        public const string DEFAULT_PLUGIN_SERVER = "http://ci-plugin.example:10000";

        public static bool Authorization(JenkinsUser user, System.Net.CookieContainer cookies = null)
        {
            return Authorization(user.ServerURL, user.Authorization, cookies);
        }

        /// <summary>
        /// This endpoint is instance of Jenkins
        /// </summary>
        public static bool Authorization(string url, string auth, System.Net.CookieContainer cookies = null)
        {
            // Returns true on a 200 and otherwise throws, so it never returns false.
            // GetJenkinsUserFromCredentialManager catches that exception to reject stored
            // credentials.
            try
            {
                System.Net.HttpStatusCode resCode;
                var result = Utils.ExecuteHTTPRequest(url + "/" + AUTH, "GET", new Dictionary<string, string> { { "Authorization", auth } }, cookies, out resCode);
                if (resCode != HttpStatusCode.OK) throw new Exception(resCode.ToString());
                return true;
            }
            catch (Exception e)
            {
                // Only the caught message is kept, prefixed by the URL and a line break; the
                // original exception is not attached as the inner exception.
                throw new Exception("Failed to authorize in Jenkins '" + url + "'. Reason: " + Environment.NewLine + e.Message);
            }
        }

        public static IEnumerable<JObject> GetListOfAvailableSchedules(JenkinsUser user)
        {
            return GetListOfAvailableSchedules(user.PluginServer, user.Authorization);
        }

        /// <summary>
        /// This endpoint is plugin server, not jenkins
        /// </summary>
        public static IEnumerable<JObject> GetListOfAvailableSchedules(string url, string auth)
        {
            try
            {
                System.Net.HttpStatusCode resCode;
                // Calls to the plugin server pass no cookie container; only the Authorization
                // header identifies the caller.
                var result = Utils.ExecuteHTTPRequest(url + LIST_SCHEDULES, "GET", new Dictionary<string, string> { { "Authorization", auth } }, null, out resCode);
                var jsondata = System.Text.Encoding.UTF8.GetString(result);
                if (resCode != HttpStatusCode.OK) throw new Exception(resCode.ToString());
                var ar = JArray.Parse(jsondata);
                // Cast is lazy: each element is converted to JObject only when the caller
                // enumerates, outside this try block. A non-object element therefore throws
                // InvalidCastException there, without the wrapping message.
                return ar.Cast<JObject>();
            }
            catch (Exception e)
            {
                throw new Exception("Failed to load list of available schedules from Jenkins. Reason:" + Environment.NewLine + e.Message, e);
            }
        }

        public static IEnumerable<JObject> GetListOfAvailableRegions(JenkinsUser user)
        {
            return GetListOfAvailableRegions(user.PluginServer, user.Authorization);
        }

        /// <summary>
        /// This endpoint is plugin server, not jenkins
        /// </summary>
        public static IEnumerable<JObject> GetListOfAvailableRegions(string url, string auth)
        {
            try
            {
                System.Net.HttpStatusCode resCode;
                var result = Utils.ExecuteHTTPRequest(url + LIST_REGIONS, "GET", new Dictionary<string, string> { { "Authorization", auth } }, null, out resCode);
                var jsondata = System.Text.Encoding.UTF8.GetString(result);
                if (resCode != HttpStatusCode.OK) throw new Exception(resCode.ToString());
                var ar = JArray.Parse(jsondata);
                // The same lazy Cast applies as for schedules.
                return ar.Cast<JObject>();
            }
            catch (Exception e)
            {
                throw new Exception("Failed to load list of available regions from Jenkins. Reason:" + Environment.NewLine + e.Message, e);
            }
        }

        public static string RunNow(JenkinsUser user, string scheduleName)
        {
            return RunNow(user.PluginServer, user.Authorization, scheduleName);
        }

        /// <summary>
        /// This endpoint is plugin server, not jenkins
        /// </summary>
        public static string RunNow(string url, string auth, string scheduleName)
        {
            // Starts a schedule immediately and returns the build number the plugin server
            // reports. The reply must be a 200 carrying a JSON object whose status is "success";
            // e.g. {"status":"success","buildNumber":"42"} returns "42", and a reply without
            // buildNumber returns null.
            try
            {
                System.Net.HttpStatusCode resCode;
                var headers = new Dictionary<string, string>();
                headers.Add("Authorization", auth);
                headers.Add("ContentType", "application/json");
                headers.Add("Accept", "application/json");
                // The schedule name goes into the path unescaped, unlike DeleteSchedule, which
                // escapes it.
                var result = Utils.ExecuteHTTPRequest(
                    url + RUN_NOW.Replace("{scheduleName}", scheduleName),
                    "GET",
                    headers,
                    null,
                    out resCode);
                var jsondata = System.Text.Encoding.UTF8.GetString(result);
                if (resCode != HttpStatusCode.OK) throw new Exception(resCode.ToString());
                if (result == null) throw new Exception("No response.");
                var responseText = System.Text.Encoding.UTF8.GetString(result);
                var responseObj = JObject.Parse(responseText);
                string status = string.Empty;
                if (responseObj["status"] != null)
                {
                    status = (string)responseObj["status"];
                    // "failed" raises the server's message, or "Operation is failed." when the
                    // message is missing or empty. Any other status, and a body with no status,
                    // are errors too, which is stricter than ReadResponse.
                    if (status == "failed")
                    {
                        string errorMessage = string.Empty;
                        if (responseObj["message"] != null)
                        {
                            errorMessage = (string)responseObj["message"];
                        }
                        errorMessage = string.IsNullOrEmpty(errorMessage) ? "Operation is failed." : errorMessage;
                        throw new Exception(errorMessage);
                    }
                    else if (status == "success")
                    {
                        return (string)responseObj["buildNumber"];
                    }
                    else
                    {
                        throw new Exception("Unexpected status '" + status + "'");
                    }
                }
                else
                {
                    throw new Exception("Status node is missing");
                }
            }
            catch (Exception e)
            {
                throw new Exception("Failed to execute schedule '" + scheduleName + "' in Jenkins. Reason:" + Environment.NewLine + e.Message, e);
            }
        }

        public static void AddSchedule(JenkinsUser user, string scheduleName, string jiraItem, string cron, Dictionary<string, string> parameters, IEnumerable<string> regions)
        {
            AddSchedule(user.PluginServer, user.Authorization, scheduleName, jiraItem, cron, parameters, regions);
        }

        /// <summary>
        /// This endpoint is plugin server, not jenkins
        /// </summary>
        public static void AddSchedule(string url, string auth, string scheduleName, string jiraItem, string cron, Dictionary<string, string> parameters, IEnumerable<string> regions)
        {
            // Builds the schedule JSON from separate arguments. schName, jiraItem and cron are
            // always set, customParams only when parameters has entries, and regions always, as an
            // empty array when null. No tpName is sent, unlike UpdateSchedule. E.g. parameters
            // {branch: trunk} add customParams [{"name":"branch","value":"trunk"}].
            var scheduleObj = new JObject();
            scheduleObj.Add("schName", scheduleName);
            scheduleObj.Add("jiraItem", jiraItem);
            scheduleObj.Add("cron", cron);
            if (parameters != null && parameters.Any())
            {
                var prms = new JArray();
                foreach (var p in parameters)
                {
                    var prm = new JObject();
                    prm.Add("name", p.Key);
                    prm.Add("value", p.Value);
                    prms.Add(prm);
                }
                scheduleObj.Add("customParams", prms);
            }
            var rgs = new JArray();
            if (regions != null)
            {
                foreach (var r in regions) rgs.Add(r);
            }
            scheduleObj.Add("regions", rgs);

            AddSchedule(url, auth, scheduleObj);
        }

        public static void AddSchedule(JenkinsUser user, JObject scheduleObj)
        {
            AddSchedule(user.PluginServer, user.Authorization, scheduleObj);
        }

        /// <summary>
        /// This endpoint is plugin server, not jenkins.
        /// 'scheduleObj' should be in the following JSON format:
        /// {
        ///schName: "shedule to add",
        ///jiraItem: "1.3.3.6",
        ///tpName: "RT test plan",
        ///cron: "0 12 * * MON-FRI",
        ///customParams: [{
        ///    name: hot,
        ///    value: fix
        ///},
        ///{
        ///    name: branch,
        ///    value: trunk
        ///}],
        ///regions: ["Default", "Moscow", "London", "Minsk", "Oslo", "England", "Kipr"]
        ///}
        /// </summary>
        public static void AddSchedule(string url, string auth, JObject scheduleObj)
        {
            try
            {
                // Serialized without indentation and POSTed. Success needs both a 200 status and a
                // body that ReadResponse does not reject.
                var data = Encoding.UTF8.GetBytes(scheduleObj.ToString(Newtonsoft.Json.Formatting.None));
                System.Net.HttpStatusCode resCode;
                var headers = new Dictionary<string, string>();
                headers.Add("Authorization", auth);
                headers.Add("ContentType", "application/json");
                headers.Add("Accept", "application/json");
                var result = Utils.ExecuteHTTPRequest(url + ADD_SCHEDULE, "POST", headers, null, data, out resCode);
                if (resCode != HttpStatusCode.OK) throw new Exception(resCode.ToString());
                ReadResponse(result);
            }
            catch (Exception e)
            {
                throw new Exception("Failed to add schedule to Jenkins. Reason:" + Environment.NewLine + e.Message, e);
            }
        }

        public static void UpdateSchedule(JenkinsUser user, string scheduleName, string testPlanName, string jiraItem, string cron, Dictionary<string, string> parameters, IEnumerable<string> regions)
        {
            UpdateSchedule(user.PluginServer, user.Authorization, scheduleName, testPlanName, jiraItem, cron, parameters, regions);
        }

        /// <summary>
        /// This endpoint is plugin server, not jenkins
        /// </summary>
        public static void UpdateSchedule(string url, string auth, string scheduleName, string testPlanName, string jiraItem, string cron, Dictionary<string, string> parameters, IEnumerable<string> regions)
        {
            // Same shape as AddSchedule's builder plus tpName from testPlanName. Null or empty
            // parameters omit customParams, and null regions send an empty array.
            var scheduleObj = new JObject();
            scheduleObj.Add("schName", scheduleName);
            scheduleObj.Add("jiraItem", jiraItem);
            scheduleObj.Add("tpName", testPlanName);
            scheduleObj.Add("cron", cron);
            if (parameters != null && parameters.Any())
            {
                var prms = new JArray();
                foreach (var p in parameters)
                {
                    var prm = new JObject();
                    prm.Add("name", p.Key);
                    prm.Add("value", p.Value);
                    prms.Add(prm);
                }
                scheduleObj.Add("customParams", prms);
            }
            var rgs = new JArray();
            if (regions != null)
            {
                foreach (var r in regions) rgs.Add(r);
            }
            scheduleObj.Add("regions", rgs);

            UpdateSchedule(url, auth, scheduleObj);
        }

        public static void UpdateSchedule(JenkinsUser user, JObject scheduleObj)
        {
            UpdateSchedule(user.PluginServer, user.Authorization, scheduleObj);
        }

        /// <summary>
        /// This endpoint is plugin server, not jenkins.
        /// 'scheduleObj' should be in the following JSON format:
        /// {
        ///schName: "shedule to update",
        ///jiraItem: "1.3.3.6",
        ///tpName: "RT test plan",
        ///cron: "0 12 * * MON-FRI",
        ///customParams: [{
        ///    name: hot,
        ///    value: fix
        ///},
        ///{
        ///    name: branch,
        ///    value: trunk
        ///}],
        ///regions: ["Default", "Moscow", "London", "Minsk", "Oslo", "England", "Kipr"]
        ///}
        /// </summary>
        public static void UpdateSchedule(string url, string auth, JObject scheduleObj)
        {
            try
            {
                // Sent by PUT to the same path AddSchedule POSTs to, with the same rule: a 200
                // plus a body that ReadResponse accepts.
                var data = Encoding.UTF8.GetBytes(scheduleObj.ToString(Newtonsoft.Json.Formatting.None));
                System.Net.HttpStatusCode resCode;
                var headers = new Dictionary<string, string>();
                headers.Add("Authorization", auth);
                headers.Add("ContentType", "application/json");
                headers.Add("Accept", "application/json");
                var result = Utils.ExecuteHTTPRequest(url + UPDATE_SCHEDULE, "PUT", headers, null, data, out resCode);
                var resStr = System.Text.Encoding.UTF8.GetString(result);
                if (resCode != HttpStatusCode.OK) throw new Exception(resCode.ToString());
                ReadResponse(result);
            }
            catch (Exception e)
            {
                throw new Exception("Failed to update schedule in Jenkins. Reason:" + Environment.NewLine + e.Message, e);
            }
        }

        public static void DeleteSchedule(JenkinsUser user, string scheduleName)
        {
            DeleteSchedule(user.PluginServer, user.Authorization, scheduleName);
        }

        /// <summary>
        /// This endpoint is plugin server, not jenkins
        /// </summary>
        public static void DeleteSchedule(string url, string auth, string scheduleName)
        {
            try
            {
                // EscapeDataString also escapes slashes and spaces, so a name like "nightly run"
                // becomes the single path segment nightly%20run.
                scheduleName = Uri.EscapeDataString(scheduleName);
                System.Net.HttpStatusCode resCode;
                var result = Utils.ExecuteHTTPRequest(url + DELETE_SCHEDULE + "/" + scheduleName, "DELETE", new Dictionary<string, string> { { "Authorization", auth } }, null, out resCode, false);
                var jsondata = System.Text.Encoding.UTF8.GetString(result);
                if (resCode != HttpStatusCode.OK) throw new Exception(resCode.ToString());
                ReadResponse(result);
            }
            catch (Exception e)
            {
                throw new Exception("Failed to delete schedule from Jenkins. Reason:" + Environment.NewLine + e.Message, e);
            }
        }

        public static JenkinsUser GetJenkinsUserFromCredentialManager(string serverUrl)
        {
            // Returns a verified user or null. Null results from an empty URL, no stored
            // credential, an empty password, or any exception, including a failed Authorization
            // check, since that throws instead of returning false. The stored entry is looked up
            // by the server URL, and the new user always gets DEFAULT_PLUGIN_SERVER.
            if (!string.IsNullOrEmpty(serverUrl))
            {
                try
                {
                    var creds = RegressionTool.Components.Forms.PublishConfigurationsForms.CredentialManager.ReadCredential(serverUrl);
                    if (creds != null && !string.IsNullOrEmpty(creds.Password))
                    {
                        var result = new JenkinsUser(serverUrl, creds.UserName, creds.Password, DEFAULT_PLUGIN_SERVER);
                        if (Authorization(result.ServerURL, result.Authorization))
                        {
                            return result;
                        }
                    }
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the URL from every component except the port and drops one trailing slash; e.g.
        /// host h, port 8080 and path /jenkins/ give scheme, h and /jenkins with no port. A
        /// relative or malformed URL makes the Uri constructor throw UriFormatException, and null
        /// or empty input is returned unchanged.
        /// </summary>
        private static string CutPort(string url)
        {
            if (string.IsNullOrEmpty(url)) return url;

            Uri uri = new Uri(url);
            string result = uri.GetComponents(UriComponents.Scheme |
                                              UriComponents.UserInfo |
                                              UriComponents.Host |
                                              UriComponents.Path |
                                              UriComponents.Query |
                                              UriComponents.Fragment,
                                              UriFormat.SafeUnescaped);

            if (result.EndsWith("/"))
                result = result.Substring(0, result.Length - 1);

            return result;
        }

        /// <summary>
        /// Checks a plugin server reply. A null body passes, only status "failed" throws (with the
        /// server's message or "Operation is failed."), and any other or missing status passes. A
        /// body that is not a JSON object makes JObject.Parse throw, and the calling method wraps
        /// that exception.
        /// </summary>
        private static void ReadResponse(byte[] responseData)
        {
            if (responseData == null) return;
            var responseText = System.Text.Encoding.UTF8.GetString(responseData);
            var responseObj = JObject.Parse(responseText);
            string status = string.Empty;
            if (responseObj["status"] != null)
            {
                status = (string)responseObj["status"];
                if (status == "failed")
                {
                    string errorMessage = string.Empty;
                    if (responseObj["message"] != null)
                    {
                        errorMessage = (string)responseObj["message"];
                    }
                    errorMessage = string.IsNullOrEmpty(errorMessage) ? "Operation is failed." : errorMessage;
                    throw new Exception(errorMessage);
                }
            }
        }
    }
}
