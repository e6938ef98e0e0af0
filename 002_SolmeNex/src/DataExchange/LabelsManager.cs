/*
 * Keeps an in-memory table of labelled solution categories and persists it as XML through
 * FileManager in local mode. InitLabelsList starts an asynchronous read of LabelsPath.
 * ResponseOfReadLabels then raises LabelsListIsRead with either the file text or, when the read
 * answer is negative, a default XML built from DefaultCategories. A one-shot listener parses that
 * text into labelsList. Until that happens labelsList stays null, so ToggleCategoryState does
 * nothing and IsSolutionAdded returns false; ToggleCategoryState writes every change back by
 * exporting the whole table and saving it.
 */
using SolmeNex.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml.Linq;

namespace SolmeNex.DataExchange
{
    public static class LabelsManager
    {
        static readonly string LabelsPath = "\\brilelin\\Labels.xml";
        /// <summary>
        /// The position in this list becomes the category ID: Favorites is "0" and Recent is "1".
        /// ExportLabelsList and IsSolutionAdded test those ID strings, so reordering the list
        /// changes which category they treat as recent or checked.
        /// </summary>
        static List<string> DefaultCategories = new List<string>() { "Favorites", "Recent" };
        /// <summary>
        /// Keyed by the (ID, Name) pair, so two categories with the same ID but different names are
        /// separate entries.
        /// </summary>
        public static Dictionary<KeyValuePair<string, string>, List<SolutionInfo>> labelsList = null;

        /// <summary>
        /// List.Contains and Remove compare instances by field values, so two entries match only
        /// when Host and Path are equal as case-sensitive strings.
        /// </summary>
        public struct SolutionInfo
        {
            public string Host;
            public string Path;
        }

        /// <summary>
        /// Raised with the XML text as the sender rather than in the event args; the listener reads
        /// it with ToString.
        /// </summary>
        private static event EventHandler LabelsListIsRead;

        /// <summary>
        /// The parsing listener is registered before the read starts, so it is already in place
        /// whenever the answer arrives. It unsubscribes itself before parsing, so a later raise of
        /// the event does not parse again. Exceptions thrown while starting the read are swallowed,
        /// and labelsList then stays null.
        /// </summary>
        public static void InitLabelsList()
        {
            EventHandler listener = null;
            listener = (_object, args) =>
            {
                LabelsListIsRead -= listener;
                labelsList = ReadFromLabelsList(_object.ToString());
            };
            LabelsListIsRead += listener;
            Action<WSWelriLorAnsw, string> responseHandler = ResponseOfReadLabels;
            FileManager fileManager = new FileManager();
            try
            {
                fileManager.ReadAsync(LabelsPath, null, responseHandler, FileManager.ProcessMode.MANUAL_LOCAL_MODE);
            }
            catch { }
        }

        /// <summary>
        /// A positive answer hands its message to the parser as the XML text. A negative answer
        /// falls back to the default XML, which is parsed but not saved here.
        /// </summary>
        private static void ResponseOfReadLabels(WSWelriLorAnsw res, string path)
        {
            if (!res.isNegative)
            {            
                if (LabelsListIsRead != null)
                {
                    LabelsListIsRead(res.message, new EventArgs());
                }
            }
            else
            {
                string data = CreateLabelsList();
                if (data != null)
                {
                    if (LabelsListIsRead != null)
                    {
                        LabelsListIsRead(data, new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// Builds one Category element per DefaultCategories entry, using the entry's index as ID,
        /// and adds Solution lines only under Recent. For the two defaults this gives ID='0'
        /// Name='Favorites' with no children and ID='1' Name='Recent' holding the recent-open
        /// section.
        /// </summary>
        private static string CreateLabelsList()
        {
            StringBuilder data = new StringBuilder("");
            data.AppendFormat("<Root>{0}", Environment.NewLine);
            for (int index = 0; index < DefaultCategories.Count; index++)
            {
                string item = DefaultCategories[index];
                data.AppendFormat("\t<Category ID='{0}' Name='{1}'>{2}", index.ToString(), item, Environment.NewLine);
                if (item.ToUpper() == "RECENT")
                {
                    data.Append(GetRecentOpenSection());
                }
                data.AppendFormat("\t</Category>{0}", Environment.NewLine);
            }
            data.Append("</Root>");

            return data.ToString();
        }

        /// <summary>
        /// Subscribes a one-shot handler and then asks RecentOpenManager to load. The string is
        /// taken as soon as LoadRecentOpenDocumentsInfo returns, so it holds Solution lines only if
        /// RecentOpenLoaded was raised before that return. A negative result or empty data gives an
        /// empty string.
        /// </summary>
        private static string GetRecentOpenSection()
        {
            StringBuilder data = new StringBuilder("");
            RecentOpenManager.RecentOpenLoadedEventHandler recentOpenLoadedEventHandler = null;
            recentOpenLoadedEventHandler = new RecentOpenManager.RecentOpenLoadedEventHandler((object s, RecentOpenManager.RoutedEventArgsForRecentOpenLoaded e) =>
            {
                RecentOpenManager.RecentOpenLoaded -= recentOpenLoadedEventHandler;
                if (!e.IsNegative)
                {
                    Dictionary<string, List<string>> recentData = e.RecentOpenData;
                    if (recentData.Count > 0)
                    {
                        foreach (var host in recentData)
                        {
                            foreach (var item in host.Value)
                            {
                                // Host and Path are escaped because they are placed inside
                                // single-quoted XML attributes.
                                data.AppendFormat("\t\t<Solution Host='{0}' Path='{1}' />{2}", SecurityElement.Escape(host.Key), SecurityElement.Escape(item), Environment.NewLine);
                            }
                        }
                    }
                }
            });
            RecentOpenManager.RecentOpenLoaded += recentOpenLoadedEventHandler;
            RecentOpenManager.LoadRecentOpenDocumentsInfo();

            return data.ToString();
        }

        /// <summary>
        /// Seeds an empty list for every default category, so those categories exist even when the
        /// XML lacks them or fails to parse. Only the children of the first document node are read,
        /// and that node must be an element; a leading comment therefore leaves just the defaults.
        /// Attribute names match case-insensitively, and empty values are ignored.
        /// </summary>
        private static Dictionary<KeyValuePair<string, string>, List<SolutionInfo>> ReadFromLabelsList(string data)
        {
            Dictionary<KeyValuePair<string, string>, List<SolutionInfo>> labelsList = new Dictionary<KeyValuePair<string, string>, List<SolutionInfo>>();
            XDocument xdoc = new XDocument();
            try
            {
                for (int index = 0; index < DefaultCategories.Count; index++)
                {
                    labelsList.Add(new KeyValuePair<string, string>(index.ToString(), DefaultCategories[index]), new List<SolutionInfo>());
                }
                xdoc = XDocument.Parse(data);
                XElement xElement = xdoc.FirstNode as XElement;
                if (xElement != null)
                {
                    for (XNode nodeCategory = xElement.FirstNode; nodeCategory != null; nodeCategory = nodeCategory.NextNode)
                    {
                        string catId = "";
                        string catName = "";
                        XElement node = nodeCategory as XElement;
                        if (node != null)
                        {
                            for (XAttribute catAttribute = node.FirstAttribute; catAttribute != null; catAttribute = catAttribute.NextAttribute)
                            {
                                if (catAttribute.Name.LocalName.ToUpper() == "ID" && catAttribute.Value != "")
                                {
                                    catId = catAttribute.Value;
                                }
                                if (catAttribute.Name.LocalName.ToUpper() == "NAME" && catAttribute.Value != "")
                                {
                                    catName = catAttribute.Value;
                                }
                                // Solution children are read once both ID and Name have been seen;
                                // the check runs after each attribute, whatever their order.
                                if (catId != "" && catName != "")
                                {
                                    XNode nodeSolution = node.FirstNode;
                                    List<SolutionInfo> solutions = new List<SolutionInfo>();
                                    for (; nodeSolution != null; nodeSolution = nodeSolution.NextNode)
                                    {
                                        SolutionInfo sInfo = new SolutionInfo();
                                        XElement xNode = nodeSolution as XElement;
                                        if (xNode != null)
                                        {
                                            for (XAttribute attribute = xNode.FirstAttribute; attribute != null; attribute = attribute.NextAttribute)
                                            {
                                                switch (attribute.Name.LocalName.ToUpper())
                                                {
                                                    case "HOST":
                                                        sInfo.Host = attribute.Value;
                                                        break;
                                                    case "PATH":
                                                        sInfo.Path = attribute.Value;
                                                        break;
                                                    default:
                                                        break;
                                                }

                                                // A Solution is kept only when both Host and Path
                                                // have non-empty values.
                                                if (!string.IsNullOrEmpty(sInfo.Host) && !string.IsNullOrEmpty(sInfo.Path))
                                                {
                                                    solutions.Add(sInfo);
                                                }
                                            }
                                        }
                                    }
                                    KeyValuePair<string, string> categoryDesk = new KeyValuePair<string, string>(catId, catName);
                                    // A category whose ID and Name both equal a seeded default
                                    // replaces that default's empty list; any other pair is added
                                    // as a new key. For example, ID='0' Name='Favs' becomes a
                                    // third entry beside ("0", "Favorites").
                                    if (labelsList.ContainsKey(categoryDesk))
                                    {
                                        labelsList[categoryDesk] = solutions;
                                    }
                                    else
                                    {
                                        labelsList.Add(categoryDesk, solutions);
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch
            {
                CreateLabelsList();
            }
            // After a parse error this holds the seeded defaults plus any categories completed
            // before the error.
            return labelsList;
        }

        /// <summary>
        /// Produces the same shape that ReadFromLabelsList accepts, escaping IDs and names. A null
        /// table gives just an empty Root element.
        /// </summary>
        public static string ExportLabelsList()
        {
            StringBuilder data = new StringBuilder("");
            data.Append("<Root>" + Environment.NewLine);
            if (labelsList != null)
            {
                foreach (var category in labelsList)
                {
                    data.AppendFormat("\t<Category ID='{0}' Name='{1}' >{2}", SecurityElement.Escape(category.Key.Key), SecurityElement.Escape(category.Key.Value), Environment.NewLine);
                    // Category "1" is always rebuilt from recent-open data, so its stored
                    // solutions, including those changed by ToggleCategoryState, are not written.
                    if (category.Key.Key == "1")
                    {
                        data.Append(GetRecentOpenSection());
                    }
                    else
                    {
                        foreach (SolutionInfo solutionInfo in category.Value)
                        {
                            data.AppendFormat("\t\t<Solution Host='{0}' Path='{1}' />{2}", SecurityElement.Escape(solutionInfo.Host), SecurityElement.Escape(solutionInfo.Path), Environment.NewLine);
                        }
                    }

                    data.AppendFormat("\t</Category>{0}", Environment.NewLine);
                }
            }
            data.Append("</Root>");

            return data.ToString();
        }

        /// <summary>
        /// Returns true once SaveByList returns without throwing. Null or empty text returns false
        /// and nothing is written.
        /// </summary>
        public static bool SaveLabelsList(string data)
        {
            try
            {
                if (!string.IsNullOrEmpty(data))
                {
                    List<FileManager.FileInfo> FileData = new List<FileManager.FileInfo>();
                    FileData.Add(new FileManager.FileInfo { FileName = LabelsPath, FileData = data.ToString() });
                    FileManager fileManager = new FileManager();
                    fileManager.SaveByList(FileData, FileManager.ProcessMode.MANUAL_LOCAL_MODE, null);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Adds the current-host entry to every category whose ID equals catId, or removes it where
        /// it is already present, then saves the exported table. A null table makes this a no-op,
        /// and nothing is saved.
        /// </summary>
        public static void ToggleCategoryState(string path, string catId)
        {
            if (labelsList != null)
            {
                // The host passed to ZenraRel.GetHost(null) is the current one, so entries
                // stored for other hosts never match here.
                SolutionInfo solutionInfo = new SolutionInfo { Host = ZenraRel.GetHost(null), Path = path };
                foreach (var category in labelsList)
                {
                    if (category.Value != null)
                    {
                        if (category.Key.Key == catId)
                        {
                            if (category.Value.Contains(solutionInfo))
                            {
                                category.Value.Remove(solutionInfo);
                            }
                            else
                            {
                                category.Value.Add(solutionInfo);
                            }
                        }
                    }
                }
                SaveLabelsList(ExportLabelsList());
            }
        }

        /// <summary>
        /// Returns true when the current-host entry for path is in a category with ID "0"; a null
        /// table gives false.
        /// </summary>
        public static bool IsSolutionAdded(string path, string catId)
        {
            bool result = false;
            if (labelsList != null)
            {
                SolutionInfo solutionInfo = new SolutionInfo { Host = ZenraRel.GetHost(null), Path = path };
                foreach (var category in labelsList)
                {
                    if (category.Key.Key == "0")
                    {
                        if (category.Value != null)
                        {
                            if (category.Value.Contains(solutionInfo))
                            {
                                result = true;
                            }
                        }
                    }
                }
            }
            return result;
        }
    }
}
