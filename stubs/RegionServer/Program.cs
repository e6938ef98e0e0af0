// Stand-in for the product's region server (not in this repository): answers the programs' HTTP requests
// on this machine from a folder that stands for the region's file tree. Usage:
//   RegionServer.exe [address] [folder]   (default http://127.0.0.1:8085/ and the shipped stubs/RegionServer/region)
// It logs one line a request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace RegionServer
{
    public static class Program
    {
        /// <summary>The shipped folder stubs/RegionServer/region, as the project was built.</summary>
        public static string DefaultFolder => typeof(Program).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "RegionFolder").Value;

        static void Main(string[] args)
        {
            var server = new Server(args.Length > 0 ? args[0] : "http://127.0.0.1:8085/", args.Length > 1 ? args[1] : DefaultFolder, Console.Out);
            server.Start();
            Console.WriteLine("Region server at " + server.Address + " serving " + server.Region.Root + " (Ctrl+C stops it)");
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>
    /// The HTTP side: POST /WelriLorWebService20 carries WelriLor task messages (Tasks answers them);
    /// GET of /eagle/v2/swagger.json and of /web_rp/PanelProcessor/?GetRequest&amp;... serve files of the folder
    /// (a panel processor request with updatefile updates a schema file of the folder); a DB connection validation
    /// (tperequest.dll with UiCommand=validate_db_connection) tries a TCP connection to the host and port it names.
    /// </summary>
    public class Server
    {
        readonly HttpListener listener = new HttpListener();
        readonly TextWriter log;
        readonly Tasks tasks;

        public string Address { get; }
        public Region Region { get; }

        public Server(string address, string folder, TextWriter log)
        {
            Address = address.EndsWith("/") ? address : address + "/";
            Region = new Region(folder);
            tasks = new Tasks(Region);
            this.log = TextWriter.Synchronized(log ?? TextWriter.Null);
            listener.Prefixes.Add(Address);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); }
                    catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        void Serve(HttpListenerContext ctx)
        {
            HttpListenerRequest request = ctx.Request;
            string path = request.Url.AbsolutePath.TrimEnd('/'), what = "";
            byte[] answer;
            try
            {
                if (request.HttpMethod == "POST" && path == "/WelriLorWebService20")
                {
                    string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                    answer = Encoding.UTF8.GetBytes(tasks.Answer(body, User(request), out what));
                    ctx.Response.ContentType = "text/xml; charset=utf-8";
                }
                else if (request.HttpMethod == "POST" && path == "/tpe/ext/request/tperequest.dll" && request.QueryString["UiCommand"] == "validate_db_connection")
                {
                    answer = Encoding.UTF8.GetBytes(ValidateDbConnection(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd()));
                    ctx.Response.ContentType = "text/xml; charset=utf-8";
                }
                else if (request.HttpMethod == "GET" && path == "/web_rp/PanelProcessor" && request.QueryString["updatefile"] != null)
                {
                    // A schema update: the declarations sent (base64, read from the raw query, where '+' is no space) replace
                    // those of the same kind and name in the schema file named, or are added to it; the answer is "ok".
                    string query = request.Url.Query, data = query.Substring(query.IndexOf("updatefiledata=") + "updatefiledata=".Length);
                    string schema = "dynamic/welrilor/schema/" + Path.GetFileName(request.QueryString["updatefile"]);
                    XDocument doc = XDocument.Parse(Encoding.UTF8.GetString(Region.Read(schema)));
                    foreach (XElement e in XElement.Parse("<x xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" + Encoding.UTF8.GetString(Convert.FromBase64String(Uri.UnescapeDataString(data))) + "</x>").Elements())
                    {
                        doc.Root.Elements().Where(o => o.Name == e.Name && (string)o.Attribute("name") == (string)e.Attribute("name")).Remove();
                        doc.Root.Add(e);
                    }
                    Region.Write(schema, Encoding.UTF8.GetBytes(doc.ToString()));
                    answer = Encoding.UTF8.GetBytes("ok");
                }
                else if (request.HttpMethod == "GET" && path == "/web_rp/PanelProcessor")
                {
                    // The panel processor's answer for the type asked (gettype=namespace:Name) is what a save put into the
                    // schema files for it, else the file Name.xml with the extensions saved for the type.
                    string type = (request.QueryString["gettype"] ?? "").Split(':').Last();
                    List<XElement> declared = Declared();
                    answer = SavedType(type, declared) ?? PanelType(type, declared);
                }
                else if (request.HttpMethod == "GET")
                    answer = File.ReadAllBytes(Region.Full(path));
                else
                    throw new FileNotFoundException("No such service: " + path);
            }
            catch (Exception e)
            {
                ctx.Response.StatusCode = e is FileNotFoundException || e is DirectoryNotFoundException ? 404 : 500;
                answer = Encoding.UTF8.GetBytes(e.Message);
            }
            log.WriteLine("{0:HH:mm:ss} {1} {2}{3} -> {4}", DateTime.Now, request.HttpMethod, request.Url.PathAndQuery, what == "" ? "" : " " + what, ctx.Response.StatusCode);
            try
            {
                ctx.Response.ContentLength64 = answer.Length;
                ctx.Response.OutputStream.Write(answer, 0, answer.Length);
                ctx.Response.Close();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The answer to a DB connection validation, in the View message form the dialog reads: Green when a TCP
        /// connection opens to the host and port its connection string names ("(...(HOST=h)(PORT=p)...)", "h:p/service"
        /// or "h,p"), Red with the reason otherwise.
        /// </summary>
        static string ValidateDbConnection(string body)
        {
            string tns = (string)XElement.Parse(body).Element("DbConnection")?.Element("DbConnectionString") ?? "";
            Match m = Regex.Match(tns, @"HOST\s*=\s*([^)\s]+).*?PORT\s*=\s*(\d+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!m.Success) m = Regex.Match(tns, @"^(?://)?([^:,/;\s]+)\s*[:,]\s*(\d+)");
            string category = "Red", message;
            if (!m.Success)
                message = "The connection string names no host and port: " + tns;
            else
                try
                {
                    using (var client = new TcpClient())
                        if (!client.ConnectAsync(m.Groups[1].Value, int.Parse(m.Groups[2].Value)).Wait(10000))
                            throw new TimeoutException("no answer in 10 seconds");
                    category = "Green";
                    message = "Connected to " + m.Groups[1].Value + ":" + m.Groups[2].Value + ".";
                }
                catch (Exception e)
                {
                    message = "Cannot connect to " + m.Groups[1].Value + ":" + m.Groups[2].Value + ": " + e.GetBaseException().Message;
                }
            return new XElement("View", new XElement("Messages", new XElement("Message", new XElement("Category", category), new XElement("Msg", message)))).ToString();
        }

        /// <summary>The declarations of the schema files in dynamic/welrilor/schema, where a save puts an extension; none without the folder.</summary>
        List<XElement> Declared()
        {
            string schemas = Region.Full("dynamic/welrilor/schema");
            return Directory.Exists(schemas) ? Directory.GetFiles(schemas, "*.xsd").SelectMany(f => XDocument.Load(f).Root.Elements()).ToList() : new List<XElement>();
        }

        /// <summary>
        /// A type declared in the schema files of dynamic/welrilor/schema (where a save puts an extension): its
        /// declarations with those they name (type, ref, base) that the files hold, as a schema; null when none is.
        /// </summary>
        byte[] SavedType(string type, List<XElement> declared)
        {
            XNamespace xsd = "http://www.w3.org/2001/XMLSchema";
            var found = new List<XElement>();
            var names = new Queue<string>(new[] { type });
            while (names.Count > 0)
            {
                string name = names.Dequeue();
                foreach (XElement e in declared.Where(d => (string)d.Attribute("name") == name && !found.Contains(d)).ToList())
                {
                    found.Add(e);
                    foreach (XAttribute a in e.DescendantsAndSelf().Attributes().Where(a => a.Name == "type" || a.Name == "ref" || a.Name == "base"))
                        names.Enqueue(a.Value.Split(':').Last());
                }
            }
            return found.Count == 0 ? null : Encoding.UTF8.GetBytes(new XElement(xsd + "schema", new XAttribute(XNamespace.Xmlns + "xsd", xsd), found).ToString());
        }

        /// <summary>
        /// The file web_rp/PanelProcessor/Name.xml with the extensions of the type Name in its customExtensions choice:
        /// the elements of the schema files whose type extends Name, as a save declares an extension of the panel.
        /// </summary>
        byte[] PanelType(string type, List<XElement> declared)
        {
            XNamespace xsd = "http://www.w3.org/2001/XMLSchema";
            XDocument panel = XDocument.Load(Region.Full("web_rp/PanelProcessor/" + type + ".xml"));
            XElement choice = panel.Descendants(xsd + "element").Where(e => (string)e.Attribute("name") == "customExtensions").Descendants(xsd + "choice").FirstOrDefault();
            if (choice != null)
            {
                var extending = new HashSet<string>(declared.Where(d => d.Name == xsd + "complexType"
                    && d.Descendants(xsd + "extension").Any(x => ((string)x.Attribute("base")).Split(':').Last() == type)).Select(d => (string)d.Attribute("name")));
                foreach (XElement e in declared.Where(d => d.Name == xsd + "element" && extending.Contains(((string)d.Attribute("type") ?? "").Split(':').Last())))
                    if (!choice.Elements().Any(c => (string)c.Attribute("ref") == (string)e.Attribute("name")))
                        choice.Add(new XElement(xsd + "element", new XAttribute("ref", (string)e.Attribute("name"))));
            }
            return Encoding.UTF8.GetBytes(panel.ToString());
        }

        /// <summary>The user signed in by Basic authorization; any user and password are taken.</summary>
        static string User(HttpListenerRequest request)
        {
            string auth = request.Headers["Authorization"];
            if (auth == null || !auth.StartsWith("Basic ")) return "";
            string pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6)));
            return pair.Split(':')[0];
        }
    }
}
