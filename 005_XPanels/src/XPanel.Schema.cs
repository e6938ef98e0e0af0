/*
 * Reads XPanel extension definitions from XSD schema files, brings older schema files up to the
 * current layout once per process, and maps each panel name to the names of its extensions.
 * GetAllExtensionsForAllPanels chooses a source: a file listing of saved XSD names for old schema
 * versions, otherwise GetExtensionsFromSchema, which reads the files, calls parseXSDfiles and
 * caches the result. Until IsSchemaFixed is set, parseXSDfiles runs fixXSDschema, which uses
 * fixXSDfiles and the small merge helpers and saves every rewritten file in one batch. The static
 * IsSchemaFixed flag and _extensionList cache are shared by both GetExtensionsFromSchema
 * overloads, and deleteExtensionFromXSD only queues a rewritten file in files2modify for the
 * caller to save.
 */
namespace XPanels
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Xml.Linq;
    using SolmeNex;
    using SolmeNex.Core;
    using SolmeNex.DataExchange;
    using FileInfo = SolmeNex.DataExchange.FileManager.FileInfo;

    /// <summary>
    /// Interaction logic for XPanel.xaml
    /// </summary>
    public partial class XPanel : UserControl
    {
        #region EXTENSIONS

        /// <summary>
        /// Merges schema elements into elListTo by their name attribute, creating the list through
        /// ref when it is null. Source elements with no name, or whose name is already present, are
        /// skipped, and the return value is the number added. Example: a source of [A, B, A2],
        /// where A2 is also named "A", adds A2 and then B and returns 2.
        /// </summary>
        private static int appendXSDElements(ref List<XElement> elListTo, List<XElement> elListFrom)
        {
            if(elListTo == null)
                elListTo = new List<XElement>();
            if(elListFrom == null || elListFrom.Count == 0)
                return 0;
            int counter = 0;
            // Walking backwards means the last source element with a given name is the one kept,
            // and new elements are appended in reverse source order.
            var i = elListFrom.Count - 1;
            while(i > -1)
            {
                string extName = null;
                var extEl = elListFrom[i];
                var attr = extEl.Attribute(XName.Get("name"));
                if(attr != null)
                    extName = attr.Value;

                if(!string.IsNullOrEmpty(extName))
                {
                    // Names are matched against the whole target list, so elements added earlier
                    // in this loop also block later duplicates.
                    var eItems = elListTo.Where(e => { var attr2 = e.Attribute(XName.Get("name")); return attr2 != null && attr2.Value == extName; })
                        .ToList();
                    if(eItems.Count == 0)
                    {
                        elListTo.Add(extEl);
                        counter++;
                    }
                }
                i--;
            }
            return counter;
        }
        /// <summary>
        /// Merges panel-to-names maps and returns how many names were added. For a key that already
        /// exists, only names not yet in its list are appended. A new key is counted by its full
        /// list length, with no removal of duplicates inside that list.
        /// </summary>
        private static int appendExtensionNames(ref Dictionary<string, List<string>> extListTo, Dictionary<string, List<string>> extListFrom)
        {
            int counter = 0;
            foreach(var s in extListFrom.Keys)
            {
                var nList = extListFrom[s];
                if(extListTo.ContainsKey(s))
                {
                    foreach(var n in nList)
                    {
                        if(!extListTo[s].Contains(n))
                        {
                            extListTo[s].Add(n);
                            counter++;
                        }
                    }
                }
                else 
                {
                    // The source list instance itself is stored under the new key, so the two
                    // dictionaries share it from then on.
                    extListTo.Add(s, nList);
                    counter += nList.Count;
                }
            }
            return counter;
        }
        /// <summary>
        /// Flattens each top-level complexType whose first child is complexContent whose own first
        /// child is sequence, so the shape complexType/complexContent/sequence becomes
        /// complexType/sequence. Only local names are compared, so any namespace prefix matches.
        /// Returns true if at least one element was changed.
        /// </summary>
        private static bool fixXSDElements(ref List<XElement> xelementList)
        {
            bool modified = false;
            int index2delelte = 0;
            foreach(var xel in xelementList)
            {
                var name1 = xel.Name.LocalName;
                if(xel.FirstNode != null)
                {
                    // The first child nodes are cast to XElement, so this relies on the first node
                    // of each level being an element rather than text or a comment.
                    var name2 = ((XElement)xel.FirstNode).Name.LocalName;
                    var name3 = ((XElement)xel.FirstNode).FirstNode == null ? "" : ((XElement)((XElement)xel.FirstNode).FirstNode).Name.LocalName;
                    if(name1 == "complexType" && name2 == "complexContent" && name3 == "sequence")
                    {
                        var xl = ((XElement)(xel.FirstNode)).FirstNode;
                        // index2delelte always equals the position of xel, so this replaces xel's
                        // complexContent with its sequence child; because the sequence is still
                        // attached to complexContent, LINQ to XML inserts a copy of it.
                        xelementList[index2delelte].FirstNode.ReplaceWith(xl);

                        modified = true;
                    }
                }
                index2delelte++;
            }
            return modified;
        }
        /// <summary>
        /// Migrates extension definitions into the current extension file and returns the extension
        /// names recovered from older files. It is called only for an xsdVersion below 1.24,
        /// including -1 when the current file could not be read. The rewritten file is appended to
        /// filesToSave and not written here.
        /// </summary>
        private static Dictionary<string, List<string>> fixXSDfiles(List<FileInfo> xsdFiles, ref List<FileInfo> filesToSave, double xsdVersion, List<XElement> xelementList)
        {
            FileInfo fi;
            List<XElement> arGetExtensions = new List<XElement>();
            Dictionary<string, List<string>> ExtensionList = new Dictionary<string, List<string>>();
            string stringData = null;

            int cx = 0;
            double version;
            // Below 1.23 both older extension files are parsed, and their elements and names are
            // merged; cx counts the elements that were actually added.
            if(xsdVersion < 1.23)
            {
                fi = xsdFiles.SingleOrDefault(i => i.FileName == PATH_TO_EXT_FILE_1_1);
                if (FileManager.FileInfoCheck(fi) == 0)
                {
                    stringData = fi.FileData;
                    // stringData keeps the raw text of this older file, and it is what gets saved
                    // under the current name if the rebuild below does not run.
                    ExtensionList = parseXSDfile(stringData, out arGetExtensions, out version);
                    cx = appendXSDElements(ref xelementList, arGetExtensions);
                }
                fi = xsdFiles.SingleOrDefault(i => i.FileName == PATH_TO_EXT_FILE_1_0);
                if (FileManager.FileInfoCheck(fi) == 0)
                {
                    var el = new List<XElement>();
                    var listX = parseXSDfile(fi.FileData, out el, out version);
                    cx += appendXSDElements(ref xelementList, el);
                    appendExtensionNames(ref ExtensionList, listX);
                }
            }
            bool isModifiedXSDfiles = false;
            // Inside this method this check always holds, because its only caller tests the same
            // condition first.
            if(xsdVersion < 1.24)
            {
                if(xelementList == null)
                    xelementList = new List<XElement>();
                isModifiedXSDfiles = fixXSDElements(ref xelementList);
            }
            // The file is rebuilt when older elements were merged, when the stored version is
            // behind the current schema version, or when a type was flattened.
            if(cx > 0 || xsdVersion < ZenraRel.xpanels_schema_version || isModifiedXSDfiles)
            {
                var sb = new StringBuilder();

                // Writes the schema root with its version set to the current schema version,
                // formatted with two decimals in US culture so that 1.24 stays "1.24" on machines
                // that use a comma separator, and follows it with one serialized element per line.
                sb.AppendFormat("<xsd:schema xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.elderen.com/2011/WelriLor-2-0\" xmlns:welrilor=\"http://www.elderen.com/2011/WelriLor-2-0\" targetNamespace=\"http://www.elderen.com/2011/WelriLor-2-0\" elementFormDefault=\"qualified\" attributeFormDefault=\"unqualified\" version=\"{0}\">{1}", ZenraRel.xpanels_schema_version.ToString("F2", new System.Globalization.CultureInfo("en-US")), Environment.NewLine);
                foreach(var xel in xelementList)
                {
                    sb.AppendLine(xel.ToString());
                }
                sb.AppendLine("</xsd:schema>");
                stringData = sb.ToString();
            }

            // Nothing is queued when no older file was read and no rebuild happened, which happens
            // only at xsdVersion 1.23 or above.
            if(!string.IsNullOrEmpty(stringData))
                filesToSave.Add(new FileInfo { FileName = XPanel.PATH_TO_EXT_FILE_1_2, FileData = stringData, FileFolder = "EXPR#GetDirRoot()+'dynamic/'" });

            return ExtensionList;
        }
        /// <summary>
        /// Runs the one-time schema repair in a fixed order and saves every change in a single
        /// batch. The order is: rewrite the newer base file, add the extension include to the main
        /// file, comment out the old include in the older base file, then migrate the extension
        /// elements. Returns the extension names found in older files, or an empty map when no
        /// migration ran.
        /// </summary>
        private static Dictionary<string, List<string>> fixXSDschema(List<FileInfo> xsdFiles, List<XElement> xelementList, double xsdVersion)
        {
            Dictionary<string, List<string>> ExtensionList = new Dictionary<string, List<string>>();

            var fi = xsdFiles.SingleOrDefault(i => i.FileName == PATH_TO_EXT_BASE_FILE_1_2);
            // Holds "1" only as a flag meaning the include is absent, and is later reused for the
            // text of the files being written.
            string MODIFIED_XSD_DATA = null;
            if (FileManager.FileInfoCheck(fi) == 0)
            {
                //check MODIFIED_XSD_DATA
                if (!fi.FileData.Contains("<xsd:include schemaLocation=\"welrilor-custom-2-0.xsd\"/>"))
                {
                    MODIFIED_XSD_DATA = "1";
                }
            }

            List<FileInfo> filesToSave = new List<FileInfo>();
            // When the check gives -1, or the include is absent, the base file is fully replaced
            // by a schema that only includes the custom file, and any earlier content in it is not
            // kept.
            if (FileManager.FileInfoCheck(fi) == -1 || MODIFIED_XSD_DATA == "1")
            {
                var sb = new StringBuilder();
                sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                sb.AppendLine("<!--");
                sb.AppendLine("== Copyright (c) 2011. All rights reserved.");
                sb.AppendLine("== Fabrikam Markup Language XSD");
                sb.AppendLine("== please find us on http://www.fabrikam.example");
                sb.AppendLine("-->");
                sb.AppendLine("<xsd:schema xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.elderen.com/2011/WelriLor-2-0\" xmlns:welrilor=\"http://www.elderen.com/2011/WelriLor-2-0\" targetNamespace=\"http://www.elderen.com/2011/WelriLor-2-0\" elementFormDefault=\"qualified\" attributeFormDefault=\"unqualified\" version=\"$Revision: 1 $\">");
                sb.AppendLine(" <xsd:include schemaLocation=\"welrilor-custom-2-0.xsd\"/>");
                sb.AppendLine("</xsd:schema>");

                MODIFIED_XSD_DATA = sb.ToString();
                filesToSave.Add(new FileInfo { FileData = MODIFIED_XSD_DATA, FileName = PATH_TO_EXT_BASE_FILE_1_2, FileFolder = "EXPR#GetDirRoot()+'dynamic/'" });
            }

            // The flag is cleared so that the main-file step starts from nothing.
            fi = xsdFiles.SingleOrDefault(i => i.FileName == PATH_TO_MAIN_FILE);
            MODIFIED_XSD_DATA = null;
            if (FileManager.FileInfoCheck(fi) == 0)
            {
                //check MODIFIED_XSD_DATA
                if (!fi.FileData.Contains("<xsd:include schemaLocation=\"welrilor-extension-2-0.xsd\"/>"))
                {
                    MODIFIED_XSD_DATA = fi.FileData;
                    // The include is placed just before the first element declaration; if the main
                    // file has no "<xsd:element" text, it is left unsaved.
                    int index = MODIFIED_XSD_DATA.IndexOf("<xsd:element");
                    if (index != -1)
                    {
                        MODIFIED_XSD_DATA = MODIFIED_XSD_DATA.Insert(index, "<xsd:include schemaLocation=\"welrilor-extension-2-0.xsd\"/>" + Environment.NewLine);
                        filesToSave.Add(new FileInfo { FileData = MODIFIED_XSD_DATA, FileName = PATH_TO_MAIN_FILE, FileFolder = "EXPR#GetDirRoot()+'dynamic/'" });
                    }
                }
            }

            // Here the include in the older base file is turned into an XML comment rather than
            // deleted, and only while the current schema version is below 1.24.
            if(ZenraRel.xpanels_schema_version < 1.24)
            {
                fi = xsdFiles.SingleOrDefault(i => i.FileName == PATH_TO_EXT_BASE_FILE_1_1);
                if (FileManager.FileInfoCheck(fi) == 0)
                {
                    //check MODIFIED_XSD_DATA
                    if (fi.FileData.Contains("<xsd:include schemaLocation=\"welrilor-custom.xsd\"/>"))
                    {
                        MODIFIED_XSD_DATA = fi.FileData;
                        MODIFIED_XSD_DATA = MODIFIED_XSD_DATA.Replace("<xsd:include schemaLocation=\"welrilor-custom.xsd\"/>", "<!--xsd:include schemaLocation=\"welrilor-custom.xsd\"/-->");
                        filesToSave.Add(new FileInfo { FileData = MODIFIED_XSD_DATA, FileName = PATH_TO_EXT_BASE_FILE_1_1, FileFolder = "EXPR#GetDirRoot()+'dynamic/'" });
                    }
                }
            }
            // xsdVersion is the version of the current extension file, or -1 when it could not be
            // read, so an absent file always goes through migration.
            if(xsdVersion < 1.24)
            {
                ExtensionList = fixXSDfiles(xsdFiles, ref filesToSave, xsdVersion, xelementList);
            }

            // Save errors are swallowed and the save result is not inspected, so callers still get
            // the collected names when writing fails.
            if (filesToSave.Count > 0)
            {
                var fmgr = new FileManager { CustomErrorPopupOwner = Utils.SubActiveWindow };
                var ret = new List<FileInfo>();

                try
                {
                    ret = fmgr.SaveByList(filesToSave, FileManager.ProcessMode.AUTO);
                }
                catch
                {

                }
            }
            return ExtensionList;
        }
        /// <summary>
        /// Parses the current extension file and, until the schema has been fixed once per process,
        /// runs the repair and merges the names it recovers from older files. arGetExtensions stays
        /// null when the file is absent, which fixXSDfiles accepts by starting from an empty list.
        /// </summary>
        private static Dictionary<string, List<string>> parseXSDfiles(List<FileInfo> xsdFiles)
        {
            Dictionary<string, List<string>> ExtensionList = new Dictionary<string, List<string>>();

            List<XElement> arGetExtensions = null;

            var fi = xsdFiles.SingleOrDefault(i => i.FileName == PATH_TO_EXT_FILE_1_2);
            string stringData = null;
            // -1 stays here when the current extension file is unusable, and it makes every
            // below-1.23 and below-1.24 branch in the repair run.
            double version = -1;
            if (FileManager.FileInfoCheck(fi) == 0)
            {
                stringData = fi.FileData;
                ExtensionList = parseXSDfile(stringData, out arGetExtensions, out version);
            }

            //fix XSD 
            if (!IsSchemaFixed)
            {
                var list = fixXSDschema(xsdFiles, arGetExtensions, version);
                appendExtensionNames(ref ExtensionList, list);
            }

            return ExtensionList;
        }

        /// <summary>
        /// Returns the panel-to-extensions map, served from _extensionList once the schema has been
        /// fixed unless force is set. Before the fix it also reads the base, older and main files
        /// so that parseXSDfiles can repair them; after the fix, a forced call rereads only the
        /// current extension file. On an exception the error is reported, IsSchemaFixed is reset so
        /// the next call retries the repair, and an empty map is returned.
        /// </summary>
        public static Dictionary<string, List<string>> GetExtensionsFromSchema(bool force)
        {
            // A null cache falls through to a full read even when the schema is marked fixed.
            if (IsSchemaFixed && !force)
            {
                if (_extensionList != null)
                    return _extensionList;
            }

            Dictionary<string, List<string>> ExtensionList = new Dictionary<string, List<string>>();
            Dictionary<string, string> BaseXPanelNames = new Dictionary<string, string>();

            var fmgr = new FileManager { CustomErrorPopupOwner = Utils.SubActiveWindow };
            List<FileInfo> filesToGet;

            try
            {
                var filesToRead = new List<FileInfo>();
                filesToRead.Add(new FileInfo { FileFolder = "EXPR#GetDirRoot()+'dynamic/'", FileName = PATH_TO_EXT_FILE_1_2 });
                // parseXSDfiles finds files by name, so their order in this list does not matter,
                // but each name must appear only once because it is looked up with
                // SingleOrDefault.
                if(!IsSchemaFixed)
                {
                    filesToRead.Add(new FileInfo { FileFolder = "EXPR#GetDirRoot()+'dynamic/'", FileName = PATH_TO_EXT_BASE_FILE_1_2 });
                    filesToRead.Add(new FileInfo { FileFolder = "EXPR#GetDirRoot()+'dynamic/'", FileName = PATH_TO_EXT_FILE_1_1 });
                    if (ZenraRel.xpanels_schema_version < 1.24)
                    {
                        filesToRead.Add(new FileInfo { FileFolder = "EXPR#GetDirRoot()+'dynamic/'", FileName = PATH_TO_EXT_BASE_FILE_1_1 });
                    }
                    filesToRead.Add(new FileInfo { FileFolder = "EXPR#GetDirRoot()+'dynamic/'", FileName = PATH_TO_MAIN_FILE });
                }

                filesToGet = fmgr.ReadByList(filesToRead, FileManager.ProcessMode.AUTO, false, true, false, false);

                ExtensionList = parseXSDfiles(filesToGet);

                // The flag is set only after parsing and repair have finished without an
                // exception.
                IsSchemaFixed = true;
                _extensionList = ExtensionList;
            }
            catch (Exception ex)
            {
                IsSchemaFixed = false;
                Utils.ReportException(ex, Utils.SubActiveWindow);
            }
            return ExtensionList;
        }

        /// <summary>
        /// Does the same work as the overload with force, but never returns the cache, reads each
        /// file one at a time with GetDataFromFile, and uses a FileManager with no popup owner. It
        /// still sets IsSchemaFixed and _extensionList on success.
        /// </summary>
        public static Dictionary<string, List<string>> GetExtensionsFromSchema()
        {
            Dictionary<string, List<string>> ExtensionList = new Dictionary<string, List<string>>();
            var fmgr = new FileManager();
            var filesToGet = new List<FileInfo>();

            try
            {
                var filesToRead = new List<FileInfo>();
                filesToRead.Add(new FileInfo { FileFolder = "EXPR#GetDirRoot()+'dynamic/'", FileName = PATH_TO_EXT_FILE_1_2 });
                if (!IsSchemaFixed)
                {
                    filesToRead.Add(new FileInfo { FileFolder = "EXPR#GetDirRoot()+'dynamic/'", FileName = PATH_TO_EXT_BASE_FILE_1_2 });
                    filesToRead.Add(new FileInfo { FileFolder = "EXPR#GetDirRoot()+'dynamic/'", FileName = PATH_TO_EXT_FILE_1_1 });
                    if (ZenraRel.xpanels_schema_version < 1.24)
                    {
                        filesToRead.Add(new FileInfo { FileFolder = "EXPR#GetDirRoot()+'dynamic/'", FileName = PATH_TO_EXT_BASE_FILE_1_1 });
                    }
                    filesToRead.Add(new FileInfo { FileFolder = "EXPR#GetDirRoot()+'dynamic/'", FileName = PATH_TO_MAIN_FILE });
                }

                foreach (var fileInfo in filesToRead)
                {
                    filesToGet.Add(fmgr.GetDataFromFile(fileInfo));
                }
                // Only the first result, the current extension file, aborts the read when it
                // fails; a failure in any other file is left to FileInfoCheck during parsing.
                if(filesToGet.Count > 0 && filesToGet[0].isNegative)
                {
                    throw new Exception(filesToGet[0].message);
                }

                ExtensionList = parseXSDfiles(filesToGet);

                IsSchemaFixed = true;
                _extensionList = ExtensionList;
            }
            catch (Exception ex)
            {
                IsSchemaFixed = false;
                Utils.ReportException(ex, Utils.SubActiveWindow);
            }
            return ExtensionList;
        }

        /// <summary>
        /// Returns extension names grouped by panel. Schema versions above 1.21 use the
        /// schema-based path and its cache. Older versions derive the names from the file names in
        /// the extension save folder on every call, and a failed listing gives an empty map.
        /// </summary>
        public static Dictionary<string, List<string>> GetAllExtensionsForAllPanels(bool force = false)
        {
            if (ZenraRel.xpanels_schema_version > 1.21)
            {
                return GetExtensionsFromSchema(force);
            }

            Dictionary<string, List<string>> result = new Dictionary<string, List<string>>();
            var fmgr = new FileManager { CustomErrorPopupOwner = Utils.SubActiveWindow };
            string uncooked = "";
            try
            {
                // The listing is a single string with one file name per line.
                uncooked = fmgr.GetListFiles(PATH_TO_EXT_SAVE, true);
            }
            catch { return result; }

            if (uncooked == null) uncooked = "";

            var flist = uncooked.Split(new string[] { "\n" }, StringSplitOptions.None);

            var tmp_ExtensionName = new List<string>();
            for (int i = 0; i < flist.Length; i++)
            {
                if (string.IsNullOrEmpty(flist[i])) continue;
                if (flist[i].IndexOf("__") == -1) continue;
                if (flist[i].IndexOf(".xsd") == -1) continue;

                // Example: "Grid_v2__Sorting.xsd" gives "Grid_v2" before the first "__", which is
                // cut at its first "_" to "Grid"; an "_" at index 0 is kept because the test needs
                // an index above 0.
                string pname = flist[i].Substring(0, flist[i].IndexOf("__"));
                if (pname.IndexOf("_") > 0)
                {
                    pname = pname.Substring(0, pname.IndexOf("_"));
                }
                // This takes the text between the first "__" and the first ".xsd", so the example
                // above gives "Sorting".
                string extname = flist[i].Substring(flist[i].IndexOf("__") + 2, flist[i].IndexOf(".xsd") - flist[i].IndexOf("__") - 2);

                // Names are appended without a duplicate check, so the same extension listed twice
                // appears twice.
                if (result.ContainsKey(pname))
                {
                    result[pname].Add(extname);
                }
                else
                {
                    result.Add(pname, new List<string> { extname });
                }
            }
            return result;
        }

        #region EXTENSIONS_EXTENSION_FIIES

        /// <summary>
        /// Returns the text before the first '|' on each line of an extension-folder file, in file
        /// order. Example: "Sort|a\nFilter|b" gives ["Sort", "Filter"]. Lines without '|' are
        /// skipped, and a line that starts with '|' adds an empty name.
        /// </summary>
        public static List<string> GetAllExtensionsNamesInFiledata_ExtensionFolder(string fileData)
        {
            List<string> result = new List<string>();
            if (string.IsNullOrEmpty(fileData)) return result;

            var flist = fileData.Split(new string[] { "\n" }, StringSplitOptions.None);
            for (int i = 0; i < flist.Length; i++)
            {
                if (string.IsNullOrEmpty(flist[i])) continue;
                if (flist[i].IndexOf('|') == -1) continue;

                string extname = flist[i].Substring(0, flist[i].IndexOf('|'));

                result.Add(extname);
            }
            return result;
        }
        /// <summary>
        /// Returns the whole first line whose name before '|' equals extensionName, name included,
        /// so "Sort|a" is returned for "Sort". Returns "" for empty input or when no line matches.
        /// </summary>
        public static string GetExtensionBodyInFileData_ExtensionFolder(string fileData, string extensionName)
        {
            string result = "";
            if (string.IsNullOrEmpty(fileData) || string.IsNullOrEmpty(extensionName)) return result;

            var flist = fileData.Split(new string[] { "\n" }, StringSplitOptions.None);
            for (int i = 0; i < flist.Length; i++)
            {
                if (string.IsNullOrEmpty(flist[i])) continue;
                if (flist[i].IndexOf('|') == -1) continue;

                string extname = flist[i].Substring(0, flist[i].IndexOf('|'));
                if (extensionName == extname)
                {
                    result = flist[i];
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Turns an extension file name into a panel name by upper-casing the first character and
        /// cutting at the last ".ext". Example: "grid.ext" gives "G" plus Substring(1, 3), that is
        /// "Grid". Returns "" when ".ext" does not occur.
        /// </summary>
        public static string GetPanelNameByFileName_ExtensionFolder(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return "";
            if (fileName.IndexOf(".ext") == -1) return "";

            return fileName[0].ToString().ToUpper() + fileName.Substring(1, fileName.LastIndexOf(".ext") - 1);
        }

        /// <summary>
        /// Lists extension names from the panel's own ".ext" file in the extension folder rather
        /// than from the schema. PanelName needs at least one character, because its first
        /// character is read to build the file name. A read failure yields an empty list.
        /// </summary>
        public static List<string> GetAvailableExtensionsForPanel_ExtensionFolder(string PanelName)
        {
            List<string> result = new List<string>();
            // The first character is lower-cased, so "Grid" reads "grid.ext", which
            // GetPanelNameByFileName_ExtensionFolder maps back to "Grid".
            var fileNames = new List<string> { PATH_TO_BOX_EXT + PanelName[0].ToString().ToLower() + PanelName.Substring(1) + ".ext" };

            var fmgr = new FileManager { CustomErrorPopupOwner = Utils.SubActiveWindow };
            List<FileInfo> filesRead = new List<FileInfo>();
            try
            {
                filesRead = fmgr.ReadByList(fileNames, FileManager.ProcessMode.AUTO, false);
            }
            catch
            {
                filesRead = new List<FileInfo>();
            }
            // Each file that is read replaces result; since one file is requested, the names come
            // from that file when its name and data are usable.
            for (int i = 0; i < filesRead.Count; i++)
            {
                var panelName = GetPanelNameByFileName_ExtensionFolder(Path.GetFileName(filesRead[i].FileName));
                var fileData = filesRead[i].FileData;
                if (string.IsNullOrEmpty(panelName) || string.IsNullOrEmpty(fileData)) continue;

                result = GetAllExtensionsNamesInFiledata_ExtensionFolder(fileData);
            }
            return result;
        }
        #endregion
        #region EXTENSIONS_SCHEMA

        /// <summary>
        /// Looks up one panel in the map from GetAllExtensionsForAllPanels, with force left false,
        /// and returns a new empty list when the panel has no entry.
        /// </summary>
        public static List<string> GetAvailableExtensionsForPanel(string PanelName)
        {
            List<string> result = new List<string>();
            var arAllExt = GetAllExtensionsForAllPanels();
            if (arAllExt.ContainsKey(PanelName))
                result = arAllExt[PanelName];

            return result;
        }

        /// <summary>
        /// Removes extensionName from the current extension file: its element declaration, the
        /// complexType named by that element's type attribute when that type extends panelName, and
        /// any attributeGroup with the extension's name. The rewritten document is queued in
        /// files2modify and not saved here. The method returns true in every case.
        /// </summary>
        private static bool deleteExtensionFromXSD(string panelName, string extensionName, string baseGroupName, string basePanelName, List<FileInfo> files, ref List<FileInfo> files2modify)
        {
            var fi = files.SingleOrDefault(i => i.FileName == PATH_TO_EXT_FILE_1_2);

            if (FileManager.FileInfoCheck(fi) == 0)
            {
                //update data
                if (!string.IsNullOrEmpty(fi.FileData))
                {
                    XDocument xdoc = null;
                    try
                    {
                        xdoc = XDocument.Parse(fi.FileData);
                        var schemaEl = xdoc.Elements().FirstOrDefault();

                        // The top-level children are copied into a list first, so elements can be
                        // removed from the document while this loop and the lookups below use the
                        // snapshot.
                        var extensionElements = schemaEl.Elements().Where(i => i.NodeType == System.Xml.XmlNodeType.Element).ToList();
                        foreach (var el in extensionElements)
                        {
                            if (el.Name.LocalName == "element")
                            {
                                string typeAttName = null;
                                string extName = null;

                                XAttribute attr = el.Attribute(XName.Get("name"));
                                if (attr != null)
                                    extName = attr.Value;

                                attr = el.Attribute(XName.Get("type"));
                                if (!string.IsNullOrEmpty(extName) && attr != null)
                                {
                                    // Only declarations that have both a name and a type
                                    // attribute, and whose name matches, get past this point.
                                    if (extName != extensionName)
                                    {
                                        continue;
                                    }
                                    typeAttName = attr.Value;

                                    // The type is found by comparing the name attribute of every
                                    // top-level element, not only complexType elements.
                                    var elComplexTypeList = extensionElements.Where(i => { var attr2 = i.Attribute(XName.Get("name")); return attr2 != null && attr2.Value == typeAttName; }).ToList();
                                    if (elComplexTypeList.Count > 0)
                                    {
                                        foreach (var elComplexType in elComplexTypeList)
                                        {
                                            XElement elComplexContent = elComplexType.Element(XName.Get("complexContent", "http://www.w3.org/2001/XMLSchema"));
                                            XElement elExtension = elComplexContent.Element(XName.Get("extension", "http://www.w3.org/2001/XMLSchema"));
                                            attr = elExtension.Attribute(XName.Get("base"));
                                            string baseValue = null;

                                            if (attr != null)
                                            {
                                                baseValue = attr.Value;
                                                // The base attribute is compared as raw text with
                                                // panelName, so an extension with the same name that
                                                // belongs to another panel is left alone.
                                                if (panelName == baseValue)
                                                {
                                                    // The attribute group is found by the extension's
                                                    // own name, not by the type name.
                                                    var elAttributeGroupList = extensionElements.Where(i => { var attr2 = i.Attribute(XName.Get("name")); return attr2 != null && attr2.Value == extensionName && i.Name.LocalName == "attributeGroup"; }).ToList();
                                                    foreach (var elElementToDel in elAttributeGroupList)
                                                    {
                                                        elElementToDel.Remove();
                                                    }
                                                    elComplexType.Remove();
                                                    el.Remove();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {

                    }

                    // Any exception after a successful parse ends the scan, but the document, with
                    // the removals made up to that point, is still queued; if parsing fails,
                    // nothing is queued.
                    if (xdoc != null)
                        files2modify.Add(new FileInfo { FileFolder = "EXPR#GetDirRoot()+'dynamic/'", FileName = PATH_TO_EXT_FILE_1_2, FileData = xdoc.ToString() });
                }
            }
            return true; //delete finished and should modify XSD files
        }
        #endregion
        #endregion
    }
}
