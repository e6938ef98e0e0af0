using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using Eagle.Core.Communication;
using SolmeNex.Core;

namespace SolmeNex.DataExchange
{
    /// <summary>
    /// Client of the region server. Each operation is a WelriLor RunTaskRequest posted to the
    /// control message service of the session; the answer holds a status and its data in an
    /// element named by the data type ("string" or "base64Binary"). File contents travel as base64
    /// of zlib data (Utils.Zip), folder and cache downloads as base64 of a zlib-packed zip archive.
    /// Callbacks run on the UI thread when there is one.
    /// </summary>
    public static class WSWelriLor
    {
        public const string WelriLorNamespace = "http://www.elderen.com/2011/WelriLor-2-0";
        public const string ControlMessageService = "http://www.elderen.com/welrilor-2-0_default_cm_control_message";
        public const string ExecWorkflowStream = "welrilor-2-0_default_cm_execwkfl";
        /// <summary>Path of the WelriLor web service under the session's URL.</summary>
        public const string WebService = "/WelriLorWebService20";

        #region Transport

        /// <summary>Sends request in the session and turns the outcome into an answer, logging it for the request monitor.</summary>
        static WSWelriLorAnsw Send(RequestParams request, EagleSession session, string description)
        {
            string id = Utils.GenerateUID();
            RequestManager.Instance.AddRequest(new RequestManager.RequestItem { id = id, eaglePath = description, postData = request.PostBody });
            InternetRequest r = InternetRequestExecutor.Execute(request, session);
            var answer = new WSWelriLorAnsw { responseHeaders = r.ResponseHeaders, messageStream = r.ResponseStream };
            if (r.WebExceptionStatus != System.Net.WebExceptionStatus.Success)
                answer.message = r.ErrorText;
            else if (r.Error != InternetRequestError.Success)
                answer.message = r.ResponseText;
            else
            {
                answer.isNegative = false;
                answer.code = 0;
                answer.message = r.ResponseText;
            }
            RequestManager.Instance.SetResponse(id, answer.message ?? "");
            RequestManager.Instance.SetResponse(id, answer);
            RequestManager.Instance.UpdateRequestProperty(id, "isNegative", answer.isNegative);
            return answer;
        }

        /// <summary>
        /// Reads a WelriLor answer: a fault or an error status makes it negative with the error
        /// text; else message is the text of the data element (dataNodeName, else the element named
        /// dataType, else the "string" or "base64Binary" one the server sent). An answer that is no
        /// XML, or has no such element, stays as it came.
        /// </summary>
        static WSWelriLorAnsw ReadAnswer(WSWelriLorAnsw answer, string dataType, string dataNodeName)
        {
            if (answer.isNegative || string.IsNullOrEmpty(answer.message) || !answer.message.TrimStart().StartsWith("<")) return answer;
            try
            {
                var elements = XElement.Parse(answer.message).DescendantsAndSelf().ToList();
                Func<string, XElement> find = name => elements.FirstOrDefault(e => e.Name.LocalName == name);
                answer.status = find("status")?.Value ?? "";
                XElement error = find("faultstring") ?? find("errorMessage");
                if (error != null || answer.status == "FAILED" || answer.status == "ERROR")
                {
                    answer.isNegative = true;
                    answer.code = -1;
                    answer.message = error?.Value ?? answer.status;
                    return answer;
                }
                XElement data = string.IsNullOrEmpty(dataNodeName) ? find(dataType) ?? find("string") ?? find("base64Binary") : find(dataNodeName);
                if (data != null)
                {
                    answer.dataNodeName = data.Name.LocalName;
                    answer.message = data.Value;
                }
            }
            catch (XmlException)
            {
            }
            return answer;
        }

        static void Callback(Action<WSWelriLorAnsw, string> action, Task<WSWelriLorAnsw> task, string key)
        {
            task.ContinueWith(t =>
            {
                WSWelriLorAnsw answer = t.IsFaulted ? new WSWelriLorAnsw { message = t.Exception.GetOriginalException().Message } : t.Result;
                if (Application.Current != null) Application.Current.Dispatcher.Invoke(() => action(answer, key));
                else action(answer, key);
            });
        }

        /// <summary>
        /// Posts a WelriLor message to the web service of the session (servicePath, by default
        /// WebService) and reads its answer, trying up to retries times while it is negative.
        /// soap wraps the message in a SOAP envelope; throwOnError faults the task on a negative answer.
        /// </summary>
        public static Task<WSWelriLorAnsw> WSRequest(string sessionUID, string request, string dataType = "string", int timeout = 600000,
            bool soap = false, string servicePath = null, int retries = 1, string parameters = null, string dataNodeName = "", bool throwOnError = false)
        {
            return Task.Run(() =>
            {
                if (soap && !request.Contains("Envelope"))
                    request = "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" + request + "</soap:Body></soap:Envelope>";
                string path = (servicePath ?? WebService) + (string.IsNullOrEmpty(parameters) ? "" : "?" + parameters);
                WSWelriLorAnsw answer = null;
                for (int i = 0; i < Math.Max(1, retries) && (answer == null || answer.isNegative); i++)
                {
                    var p = new RequestParamsTPERequest(path) { PostBody = request, Timeout = timeout };
                    answer = ReadAnswer(Send(p, ZenraRel.GetSesssion(sessionUID), path), dataType, dataNodeName);
                }
                if (throwOnError && answer.isNegative) throw new RemoteServerException(answer.message);
                return answer;
            });
        }

        public static void WSRequestAsync(Action<WSWelriLorAnsw, string> action, int timeout, string sessionUID, string request, string dataType = "string",
            bool isExt = false, string servicePath = null, string dataNodeName = "", bool soap = false)
        {
            Callback(action, WSRequest(sessionUID, request, dataType, timeout, soap, servicePath, 1, null, dataNodeName), request);
        }

        /// <summary>The data of the answer as it came; the task faults on a negative answer.</summary>
        public static Task<string> WSRequestRAW(string parameters, string request, string dataType, string servicePath = null)
        {
            return WSRequest(null, request, dataType, 600000, false, servicePath, 1, parameters, "", true).ContinueWith(t => t.Result.message);
        }

        public static Task<WSWelriLorAnsw> WSExecuteTask(int timeout, string sessionUID, string request, string dataType, bool soap = false)
        {
            return WSRequest(sessionUID, request, dataType, timeout, soap);
        }

        /// <summary>Sends a task of the control message service with these parameters.</summary>
        static Task<WSWelriLorAnsw> RunTask(string dataType, string sessionUID, int timeout, params string[] nameValues)
        {
            var pars = new Dictionary<string, string>();
            for (int i = 0; i < nameValues.Length; i += 2) pars[nameValues[i]] = nameValues[i + 1] ?? "";
            string id;
            return WSRequest(sessionUID, GenerateWelriLorRequestText(ControlMessageService, pars, out id), dataType, timeout);
        }

        /// <summary>
        /// Sends an HTTP request to url, signed in as login when one is given; the answer's message
        /// is the response text.
        /// </summary>
        public static Task<WSWelriLorAnsw> WSSendRequest(string url, string method = "GET", string data = null, int timeout = 120000,
            string login = null, string password = null, string contentType = null)
        {
            return Task.Run(() =>
            {
                var uri = new Uri(url);
                var session = new EagleSession { Protocol = uri.Scheme, Host = uri.Authority, User = login, Password = password };
                var p = new RequestParamsTPERequest(uri.PathAndQuery) { Timeout = timeout, ContentType = contentType };
                if (method != "GET") p.PostBody = data ?? "";
                return Send(p, session, method + " " + url);
            });
        }

        public static void WSSendRequestAsync(Action<WSWelriLorAnsw, string> action, string url, string method = "GET", string data = null,
            int timeout = 120000, string login = null, string password = null, string contentType = null)
        {
            Callback(action, WSSendRequest(url, method, data, timeout, login, password, contentType), url);
        }

        /// <summary>A request of the WelriLor panel processor: GET of its URL followed by linkParams ("&amp;name=value...").</summary>
        public static Task<WSWelriLorAnsw> WSWelriLorRequest(string linkParams, bool isExt = false)
        {
            return Task.Run(() =>
            {
                string path = "/web_rp/PanelProcessor/?GetRequest" + linkParams;
                return Send(new RequestParamsTPERequest(path), ZenraRel.GetSesssion(null), path);
            });
        }

        public static void WSWelriLorRequestAsync(string linkParams, bool isExt, Action<WSWelriLorAnsw, string> action)
        {
            Callback(action, WSWelriLorRequest(linkParams, isExt), linkParams);
        }

        #endregion

        #region Files

        /// <summary>Content of folder + path (folder: a server folder expression; none for the user's files) as base64 zlib data.</summary>
        public static Task<WSWelriLorAnsw> WSDownloadFile(string path, string folder = null, int timeout = 600000, string sessionUID = "")
        {
            return RunTask("base64Binary", sessionUID, timeout, "ActionType", "DOWNLOAD", "FileName", path, "Folder", folder);
        }

        public static void WSDownloadFileAsync(string path, string folder, Action<WSWelriLorAnsw, string> action)
        {
            Callback(action, WSDownloadFile(path, folder), path);
        }

        /// <summary>Writes data (base64 zlib data) to folder + name.</summary>
        public static Task<WSWelriLorAnsw> WSUploadFile(string name, string folder, string data, int timeout = -1, string sessionUID = "")
        {
            return RunTask("string", sessionUID, timeout > 0 ? timeout : 600000, "ActionType", "UPLOAD", "FileName", name, "Folder", folder, "Data", data);
        }

        public static Task<WSWelriLorAnsw> WSDeleteFile(string path, string folder, int timeout = -1, string sessionUID = "")
        {
            return RunTask("string", sessionUID, timeout > 0 ? timeout : 600000, "ActionType", "DELETE", "FileName", path, "Folder", folder);
        }

        /// <summary>Renames or moves a file or folder.</summary>
        public static Task<WSWelriLorAnsw> WSRenameFile(string oldPath, string newPath, int timeout = -1, string sessionUID = "")
        {
            return RunTask("string", sessionUID, timeout > 0 ? timeout : 600000, "ActionType", "RENAME", "FileName", oldPath, "NewFileName", newPath);
        }

        /// <summary>The folders, then the files, of path: one name a line.</summary>
        public static Task<WSWelriLorAnsw> WSListFiles(string path, string folder = null, int timeout = -1, string sessionUID = "")
        {
            return RunTask("string", sessionUID, timeout > 0 ? timeout : 600000, "ActionType", "LISTFILES", "FileName", path, "Folder", folder);
        }

        public static void WSListFilesAsync(string path, string folder, Action<WSWelriLorAnsw, string> action)
        {
            Callback(action, WSListFiles(path, folder), path);
        }

        /// <summary>A folder as a zip archive; mode "FilesOnly" leaves out the subfolders.</summary>
        public static Task<WSWelriLorAnsw> WSDownloadFolder(string folderName, string root, string mode)
        {
            return RunTask("base64Binary", null, 600000, "ActionType", "DOWNLOADFOLDER", "FileName", folderName, "Root", root, "Mode", mode);
        }

        /// <summary>Runs the shell script at path on the server; the answer is its output.</summary>
        public static void WSGetShellAsync(string path, Action<WSWelriLorAnsw, string> action)
        {
            Callback(action, RunTask("string", null, 600000, "ActionType", "SHELL", "FileName", path), path);
        }

        #endregion

        #region Cache

        /// <summary>cmd: mode ("GetSolutionCache", "GetFolders", "Getfiles"), path(s), root, copy mode; the answer is a zip archive.</summary>
        public static Task<WSWelriLorAnsw> WSCacheAPI(string[] cmd, string sessionUID, string useOldLogic = "N")
        {
            return RunTask("base64Binary", sessionUID, 600000, "ActionType", "CACHE", "Mode", cmd[0], "FileName", cmd[1], "Root", cmd[2], "CopyMode", cmd[3], "UseOldLogic", useOldLogic);
        }

        public static void WSCacheAPIAsync(string[] cmd, Action<WSWelriLorAnsw, string> action, string useOldLogic = "N")
        {
            Callback(action, WSCacheAPI(cmd, "", useOldLogic), cmd[1]);
        }

        public static Task<WSWelriLorAnsw> WSCache(string[] paths, CacheMode mode, CachePath rootPath, CacheCopyMode copyMode, int compressionLevel,
            string useOldLogic, string showLog, string sessionUID)
        {
            return RunTask("base64Binary", sessionUID, 600000, "ActionType", "CACHE", "Mode", mode.ToString(), "FileName", string.Join(";", paths),
                "Root", rootPath.ToString(), "CopyMode", copyMode.ToString(), "CompressionLevel", compressionLevel.ToString(), "UseOldLogic", useOldLogic, "ShowLog", showLog);
        }

        public static void WSCacheAsync(Action<WSWelriLorAnsw, string> action, string[] paths, CacheMode mode, CachePath rootPath, CacheCopyMode copyMode,
            int compressionLevel, string useOldLogic, string showLog)
        {
            Callback(action, WSCache(paths, mode, rootPath, copyMode, compressionLevel, useOldLogic, showLog, ""), string.Join(";", paths));
        }

        #endregion

        #region Workflows and streams

        /// <summary>
        /// Runs workflow wrfName through the workflow stream, with the profile and the parameters
        /// of pars (which may replace StreamName and ActionType). guid, when given, is its correlation id.
        /// </summary>
        public static Task<WSWelriLorAnsw> WSRunWorkflow(string wrfName, Dictionary<string, string> pars, string profileName = null, string profileFolder = null,
            bool synchronous = false, string guid = "", string sessionUID = "", int timeout = 600000)
        {
            var all = new Dictionary<string, string> { { "StreamName", ExecWorkflowStream }, { "ActionType", "EXECUTE" }, { "WorkflowName", wrfName } };
            if (!string.IsNullOrEmpty(profileName)) all["ProfileName"] = profileName;
            if (!string.IsNullOrEmpty(profileFolder)) all["ProfileFolder"] = profileFolder;
            foreach (var p in pars ?? new Dictionary<string, string>()) all[p.Key] = p.Value;
            string id;
            string text = GenerateWelriLorRequestText(ControlMessageService, all, out id, synchronous, guid);
            return WSRequest(sessionUID, text, "string", timeout);
        }

        public static Task<WSWelriLorAnsw> WSCancelWorkflow(string wrfName, string wrfCorrId = "")
        {
            return RunTask("string", null, 600000, "ActionType", "CANCEL", "StreamName", ExecWorkflowStream, "CancelWorkflowName", wrfName,
                "CancelCorrelationId", wrfCorrId, "CancelEvents", "1");
        }

        public static void WSCancelWorkflowAsync(string wrfName, string wrfCorrId, Action<WSWelriLorAnsw, string> action)
        {
            Callback(action, WSCancelWorkflow(wrfName, wrfCorrId), wrfName);
        }

        /// <summary>Sends a control message as it is.</summary>
        public static Task<WSWelriLorAnsw> WSRunCM(string cm, string sessionUID)
        {
            return WSRequest(sessionUID, cm);
        }

        public static Task<WSWelriLorAnsw> InstallStreams(string streamPackages, string sessionUID)
        {
            return RunTask("string", sessionUID, 600000, "ActionType", "INSTALL", "StreamPackages", streamPackages);
        }

        /// <summary>Exports stream packages and files; download returns the export as a zip archive.</summary>
        public static Task<WSWelriLorAnsw> ExportMCE(string streamPackages, string streamFiles, int timeout, bool download, string sessionUID)
        {
            return RunTask(download ? "base64Binary" : "string", sessionUID, timeout, "ActionType", "EXPORT", "StreamPackages", streamPackages,
                "StreamFiles", streamFiles, "Download", download ? "Y" : "N");
        }

        #endregion

        #region DB requests

        /// <summary>Runs an EagleDBMLRequest on the server's database; the answer is the dbResponse XML.</summary>
        public static Task<WSWelriLorAnsw> WSSendDBRequest(string dbRequest, string vstrProtocol = "")
        {
            return RunTask("string", vstrProtocol, 600000, "ActionType", "EXECUTE", "StreamName", "ExecuteDBRequest", "DBRequest", dbRequest);
        }

        public static void WSSendDBRequestAsync(string dbRequest, Action<WSWelriLorAnsw, string> action, string vstrProtocol = "")
        {
            Callback(action, WSSendDBRequest(dbRequest, vstrProtocol), dbRequest);
        }

        /// <summary>The stored procedures of the database user (package) path, as a dbResponse cursor.</summary>
        public static void WSGetAvailableDBProceduresAsync(string path, Action<WSWelriLorAnsw, string> action)
        {
            Callback(action, RunTask("string", null, 600000, "ActionType", "EXECUTE", "StreamName", "GetDBProcedures", "FileName", path), path);
        }

        /// <summary>An EagleDBMLRequest running the Oracle (OCI) or SQL Server (OLEDB) text, answering in resultFormat.</summary>
        public static string GenerateSqlRequestText(string ociSql, string oledbSql = null, string resultFormat = "EAGLEDBML")
        {
            var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><EagleDBMLRequest version=\"2\"><REQUEST>");
            if (!string.IsNullOrEmpty(ociSql)) sb.AppendFormat("<IMPL DRIVER=\"OCI\" SQLTYPE=\"SQL\">{0}</IMPL>", SecurityElement.Escape(ociSql));
            if (!string.IsNullOrEmpty(oledbSql)) sb.AppendFormat("<IMPL DRIVER=\"OLEDB\" SQLTYPE=\"SQL\">{0}</IMPL>", SecurityElement.Escape(oledbSql));
            sb.AppendFormat("</REQUEST><RESULTFORMAT>{0}</RESULTFORMAT></EagleDBMLRequest>", resultFormat);
            return sb.ToString();
        }

        /// <summary>
        /// The message center request for the streams (msgType "msg_streams", or "msg_streams_short"),
        /// or for the stream of that title only.
        /// </summary>
        public static string GenerateStreamListRequest(string title = "", string msgType = "")
        {
            var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><EagleDBMLRequest version=\"2\"><RESULTFORMAT>EAGLEDBML</RESULTFORMAT><REQUEST>");
            sb.AppendFormat("<MSG_TYPE>{0}</MSG_TYPE><SUB_MSG_TYPE>rtr</SUB_MSG_TYPE><INPUT_PAR>", string.IsNullOrEmpty(msgType) ? "msg_streams" : msgType);
            if (!string.IsNullOrEmpty(title))
                sb.AppendFormat("<PAR><TAG>msg_stream_title</TAG><VAL>{0}</VAL></PAR><PAR><TAG>msg_stream_title_switch</TAG><VAL>EQUAL</VAL></PAR>", SecurityElement.Escape(title));
            sb.Append("</INPUT_PAR></REQUEST></EagleDBMLRequest>");
            return sb.ToString();
        }

        /// <summary>
        /// The rows of a dbResponse cursor (record/cursor/columns/col[@id], record/cursor/row), each
        /// by column id; a missing cell gives "". No rows for an empty or unreadable answer.
        /// </summary>
        public static List<Dictionary<string, string>> ParseDBAnswerAsCursor(string DBResult)
        {
            List<Dictionary<string, string>> parsedAsCursor = new List<Dictionary<string, string>>();
            if (!string.IsNullOrEmpty(DBResult))
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(Utils.ReplaceDOCTYPEinXML(DBResult));

                    List<string> colsIds = new List<string>();
                    foreach (XmlNode col in doc.SelectNodes("//record/cursor/columns/col"))
                        if (col.Attributes != null && col.Attributes["id"] != null && !String.IsNullOrEmpty(col.Attributes["id"].Value))
                            colsIds.Add(col.Attributes["id"].Value);

                    foreach (XmlNode row in doc.SelectNodes("//record/cursor/row"))
                    {
                        var cells = new Dictionary<string, string>();
                        foreach (var id in colsIds)
                        {
                            XmlNode cell = row.SelectSingleNode(id);
                            if (!cells.ContainsKey(id))
                                cells.Add(id, cell != null && !String.IsNullOrEmpty(cell.InnerText) ? cell.InnerText : "");
                        }
                        parsedAsCursor.Add(cells);
                    }
                }
                catch { }
            }
            return parsedAsCursor;
        }

        /// <summary>The rows of a dbResponse cursor by their index.</summary>
        public static Dictionary<int, Dictionary<string, string>> ParseDbRequestToCursor(string DBResult)
        {
            return ParseDBAnswerAsCursor(DBResult).Select((row, i) => new { row, i }).ToDictionary(x => x.i, x => x.row);
        }

        #endregion

        /// <summary>
        /// A WelriLor RunTaskRequest for the service ns with the parameters pars. messageId gets
        /// the new message id, which is also the correlation id unless correlationId is given.
        /// </summary>
        public static string GenerateWelriLorRequestText(string ns, Dictionary<string, string> pars, out string messageId, bool synchronous = true,
            string correlationId = "", string businessTaskId = "", string replyTo = "")
        {
            messageId = Utils.GenerateUID();
            XNamespace w = WelriLorNamespace;
            XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
            var header = new XElement(w + "header", new XElement(w + "messageId", messageId), new XElement(w + "sentBy", "http://www.elderen.com/"),
                new XElement(w + "sendTo", ns), new XElement(w + "creationTimestamp", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz")));
            if (!string.IsNullOrEmpty(replyTo)) header.Add(new XElement(w + "replyTo", replyTo));
            var doc = new XElement(w + "WelriLor", new XAttribute(XNamespace.Xmlns + "xsi", xsi), new XAttribute("welrilorVersion", "2-0"),
                new XAttribute("welrilorType", "RunTaskRequest"), new XAttribute(xsi + "type", "RunTaskRequest"),
                header,
                new XElement(w + "taskIdentifier",
                    new XElement(w + "correlationId", string.IsNullOrEmpty(correlationId) ? messageId : correlationId),
                    new XElement(w + "businessTaskId", string.IsNullOrEmpty(businessTaskId) ? messageId : businessTaskId)),
                new XElement(w + "taskTypeEnum", "NEW"),
                new XElement(w + "synchronousExecution", synchronous ? "yes" : "no"),
                new XElement(w + "taskParameters", (pars ?? new Dictionary<string, string>()).Select(p => new XElement(w + "taskParameter",
                    new XElement(w + "name", p.Key), new XElement(w + "dataType", "S"), new XElement(w + "value", p.Value ?? "")))));
            return doc.ToString(SaveOptions.DisableFormatting);
        }
    }
}
