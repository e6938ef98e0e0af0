/*
 * Wraps the artifact server's REST interface in static calls that download, list, upload and
 * delete items. Each call builds a URL from a base address, a repository name and a path, and
 * sends the caller's value as the Authorization header. The work goes to Utils.ExecuteHTTPRequest
 * or its cancellable sibling. A method given a null CookieContainer uses a new empty one, so
 * cookies carry between calls only when the caller passes the same container each time. A status
 * other than the expected one becomes an exception named after the status. Every failure is
 * rethrown with a message naming the operation, with the original kept as the inner exception.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;

namespace RegressionTool.Components.Helpers
{
    public static class ArtifactoryRestApiHelper
    {
        /// <summary>
        /// Joins the three parts with single slashes and no escaping, so the base should have no
        /// trailing slash and the path should already use forward slashes; e.g. base B, repository
        /// libs and path a/b.zip give B/libs/a/b.zip.
        /// </summary>
        public static byte[] RetrieveArtifact(string url, string repository, string pathInRepository, string auth, System.Net.CookieContainer cookies = null)
        {
            return RetrieveArtifact(url + "/" + repository + "/" + pathInRepository, auth, cookies);
        }

        public static byte[] RetrieveArtifact(string link, string auth, System.Net.CookieContainer cookies = null)
        {
            cookies = cookies ?? new System.Net.CookieContainer();
            try
            {
                System.Net.HttpStatusCode resCode;
                var result = Utils.ExecuteHTTPRequest(link, "GET", new Dictionary<string, string> { { "Authorization", auth } }, cookies, out resCode);
                // Only 200 counts as success, and the status exception is rewrapped by the catch
                // below; e.g. a 404 ends as "Failed to retrieve artifact from artifactory. Reason:
                // NotFound".
                if (resCode != HttpStatusCode.OK) throw new Exception(resCode.ToString());
                return result;
            }
            catch (Exception e)
            {
                throw new Exception("Failed to retrieve artifact from artifactory. Reason: " + e.Message, e);
            }
        }

        /// <summary>
        /// Returns the open response instead of a byte array, so the caller owns it and must close
        /// it. On a non-200 status the response is closed here before throwing. A null response
        /// from the helper is returned as null, not treated as an error.
        /// </summary>
        public static HttpWebResponse RetrieveArtifactCancelSupport(string link, string auth, CancellationToken ct, System.Net.CookieContainer cookies = null)
        {
            cookies = cookies ?? new System.Net.CookieContainer();
            try
            {
                var result = Utils.ExecuteCancellableHTTPRequest(link,
                    "GET",
                    new Dictionary<string, string> { { "Authorization", auth } },
                    cookies, null,
                    ct);
                if (result != null && result.StatusCode != HttpStatusCode.OK)
                {
                    var status = result.StatusCode;
                    // The status is copied out first because the response is closed before the
                    // exception is built.
                    result.Close();
                    throw new Exception(status.ToString());
                }
                return result;
            }
            catch (Exception e)
            {
                throw new Exception("Failed to retrieve artifact from artifactory. Reason: " + e.Message, e);
            }
        }

        /// <summary>
        /// Keeps only repositories whose type is LOCAL, compared case-insensitively through
        /// ToUpper, and returns their keys in the server's order; e.g. {key:"libs",type:"local"}
        /// and {key:"cache",type:"remote"} yield ["libs"].
        /// </summary>
        public static List<string> GetAvailableRepositories(string url, string auth, System.Net.CookieContainer cookies = null)
        {
            List<string> repos = new List<string>();
            cookies = cookies ?? new System.Net.CookieContainer();
            try
            {
                System.Net.HttpStatusCode resCode;

                var result = Utils.ExecuteHTTPRequest(url + "/api/repositories", "GET", new Dictionary<string, string> { { "Authorization", auth } }, cookies, out resCode);
                var jsondata = Encoding.UTF8.GetString(result);
                if (resCode != HttpStatusCode.OK) throw new Exception(resCode.ToString());
                var ar = JArray.Parse(jsondata);

                foreach (JObject repo in ar)
                {
                    if (((string)repo["type"]).ToUpper() == "LOCAL")
                    {
                        string repoName = (string)repo["key"];
                        repos.Add(repoName);
                    }
                }
                return repos;
            }
            catch (Exception e)
            {
                throw new Exception("Failed to retrieve available repositories from artifactory. Reason: " + e.Message, e);
            }
        }

        public static Dictionary<string, bool> GetFolderInfo(string url, string auth, string repositoryName, string pathInRepository, System.Net.CookieContainer cookies = null)
        {
            CancellationToken ct = CancellationToken.None;
            return GetFolderInfo(url, auth, repositoryName, pathInRepository, ct, cookies);
        }

        /// <summary>
        /// Maps each child of a folder, as listed by the storage API, to whether that child is
        /// itself a folder. Keys are the child uri strings exactly as returned, not full paths. The
        /// finally block closes the response whether or not parsing succeeds.
        /// </summary>
        public static Dictionary<string, bool> GetFolderInfo(string url, string auth, string repositoryName, string pathInRepository, CancellationToken ct, System.Net.CookieContainer cookies = null)
        {
            HttpWebResponse response = null;
            Dictionary<string, bool> filesInfo = new Dictionary<string, bool>();
            cookies = cookies ?? new System.Net.CookieContainer();
            try
            {
                // Backslashes in the path become forward slashes, so a Windows-style path a\b is
                // sent as a/b.
                response = Utils.ExecuteCancellableHTTPRequest(url + "/api/storage/" + repositoryName + "/" + pathInRepository.Replace("\\", "/"),
                    "GET", new Dictionary<string, string> { { "Authorization", auth } },
                    cookies,
                    null,
                    ct);

                if (response != null && response.StatusCode != HttpStatusCode.OK)
                    throw new Exception(response.StatusCode.ToString());

                byte[] resultData;
                // The body is copied into memory in 8 KB chunks and then decoded as UTF-8, because
                // JObject.Parse needs the whole text.
                using (var stream = response.GetResponseStream())
                using (var responseMs = new System.IO.MemoryStream())
                {
                    int bytesRead;
                    var readBuffer = new byte[8192];
                    while ((bytesRead = stream.Read(readBuffer, 0, readBuffer.Length)) > 0)
                    {
                        responseMs.Write(readBuffer, 0, bytesRead);
                    }
                    resultData = responseMs.ToArray();
                }

                var jsondata = Encoding.UTF8.GetString(resultData);
                var jo = JObject.Parse(jsondata);

                var list = (JArray)jo["children"];
                foreach (JObject fileInfo in list)
                {
                    var uri = (string)fileInfo["uri"];
                    var isFolder = (bool)fileInfo["folder"];
                    // Dictionary.Add throws on a repeated uri, so duplicate children fail the
                    // whole call instead of overwriting each other.
                    filesInfo.Add(uri, isFolder);
                }
                return filesInfo;
            }
            catch (Exception e)
            {
                throw new Exception("Failed to retrieve folder info from artifactory. Reason: " + e.Message, e);
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// Uploads with PUT to base/repository/path and succeeds only on 201 Created; any other
        /// status throws, including other 2xx codes. It returns true on success and never false.
        /// The source stream is read from its current position to its end and is not disposed here.
        /// </summary>
        public static bool DeployArtifact(string url, string auth, string repositoryName, string pathInRepository, System.IO.Stream stream, System.Net.CookieContainer cookies = null)
        {
            cookies = cookies ?? new System.Net.CookieContainer();

            try
            {
                // The HTTP helper supplies the request stream to this writer, which copies the
                // source in 8 MB blocks, so the lambda holds at most 8 MB of the file at a time.
                Action<System.IO.Stream> sendFileFunc = new Action<System.IO.Stream>(
                                                (System.IO.Stream outStream) =>
                                                {
                                                    int streamBufferSize = 1024 * 1024 * 8;

                                                    byte[] fileToSend = new byte[streamBufferSize]; //8 MB

                                                    int bytesRead = 0;

                                                    while ((bytesRead = stream.Read(fileToSend, 0, fileToSend.Length)) != 0)
                                                    {
                                                        outStream.Write(fileToSend, 0, bytesRead);
                                                    }
                                                }
                                             );

                // Only the file name is percent-escaped; directory segments are used as given.
                // When the path ends in a separator, GetFileName returns empty and the path is
                // left unchanged.
                var fileName = System.IO.Path.GetFileName(pathInRepository);
                if (!string.IsNullOrEmpty(fileName))
                {
                    var dirName = System.IO.Path.GetDirectoryName(pathInRepository);
                    // EscapeUriString escapes characters such as spaces, and the chained replaces
                    // then escape the listed reserved characters; e.g. "a b&c.zip" becomes
                    // "a%20b%26c.zip". The % signs that EscapeUriString produces are left alone
                    // because % is not in the replace list.
                    pathInRepository = dirName + (string.IsNullOrEmpty(dirName) ? "" : "/") + Uri.EscapeUriString(fileName)
                        .Replace("[", "%5B")
                        .Replace("]", "%5D")
                        .Replace("=", "%3D")
                        .Replace(";", "%3B")
                        .Replace("#", "%23")
                        .Replace("@", "%40")
                        .Replace("$", "%24")
                        .Replace("&", "%26")
                        .Replace("+", "%2B")
                        .Replace(",", "%2C");
                }

                System.Net.HttpStatusCode resCode;
                // The backslash replace also covers the directory part returned by
                // GetDirectoryName, so every separator in the URL ends up as a forward slash.
                var result = Utils.ExecuteHTTPRequest(url + "/" + repositoryName + "/" + pathInRepository.Replace("\\", "/"),
                    "PUT",
                    new Dictionary<string, string> { { "Authorization", auth } },
                    cookies,
                    sendFileFunc,
                    out resCode,
                    false);
                var resultStr = System.Text.Encoding.UTF8.GetString(result);
                if (resCode != HttpStatusCode.Created) throw new Exception(resCode.ToString());

                return true;
            }
            catch (Exception e)
            {
                throw new Exception("Failed to upload file to artifactory. Reason: " + e.Message, e);
            }
        }

        /// <summary>
        /// Wraps the array in a MemoryStream, which is disposed once the upload returns or throws.
        /// </summary>
        public static bool DeployArtifact(string url, string auth, string repositoryName, string pathInRepository, Byte[] fileData, System.Net.CookieContainer cookies = null)
        {
            using (var stream = new System.IO.MemoryStream(fileData))
            {
                return DeployArtifact(url, auth, repositoryName, pathInRepository, stream, cookies);
            }
        }

        /// <summary>
        /// Accepts both 200 and 204 as success; any other status throws. Returns true on success
        /// and never false.
        /// </summary>
        public static bool DeleteItem(string url, string auth, string repositoryName, string pathInRepository, System.Net.CookieContainer cookies = null)
        {
            cookies = cookies ?? new System.Net.CookieContainer();

            try
            {
                System.Net.HttpStatusCode resCode;
                var result = Utils.ExecuteHTTPRequest(url + "/" + repositoryName + "/" + pathInRepository.Replace("\\", "/"), "DELETE", new Dictionary<string, string> { { "Authorization", auth } }, cookies, out resCode);
                if (resCode != HttpStatusCode.OK && resCode != HttpStatusCode.NoContent) throw new Exception(resCode.ToString());

                return true;
            }
            catch (Exception e)
            {
                throw new Exception("Failed to delete file from artifactory. Reason: " + e.Message, e);
            }
        }
    }
}
