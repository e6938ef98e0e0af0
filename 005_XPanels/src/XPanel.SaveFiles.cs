/*
 * Builds the file contents an extension panel needs on save: the shared warehouse extensions
 * stylesheet, the panel's own stylesheet, the box's list of extension mappings and generated
 * include files. GetFileDataForSavePanelExtension_WarehouseCase reads the extensions stylesheet
 * through a FileManager and edits its CUSTOM_EXT template with LINQ to XML. When there is nothing
 * to edit, or the edit fails, it builds a minimal replacement as text. It then merges the panel's
 * template and returns FileInfo entries for the caller to write. GetFileDataForSavePanelExtension
 * rebuilds the line-based mapping text so the given mapping comes first. getIncludeData picks one
 * of three text generators by a mode string, and RemoveOldIncludeData strips an earlier
 * extension's lines from existing include text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using System.IO;
using System.IO.Compression;

using SolmeNex;
using SolmeNex.Core;
using SolmeNex.DataExchange;

using TaskDialogInterop;

using XPanels.Controls;
using XPanels.Controls.Export_And_Import.Extensions.Controls;

namespace XPanels
{
    public partial class XPanel : UserControl , IWindowCanPopupGlobalChildWindow
    {
        /// <summary>
        /// Prepare other meta information for Extension panel
        /// </summary>
        /// <param name="fileDataToUpdate"></param>
        /// <returns></returns>
        protected List<FileManager.FileInfo> GetFileDataForSavePanelExtension_WarehouseCase(string fileDataToUpdate, string panelName, string basePanelName, string extensionName, string baseGroupName)
        {
            #region intro vars for warehouse

            // Collects every file this method produces, in the order the caller receives them. It
            // is returned still empty when panelName, extensionName or baseGroupName is missing,
            // so no file is prepared at all.
            List<FileManager.FileInfo> fileInfoList = new List<FileManager.FileInfo>();

            FileManager fileManager = new FileManager();
            // Error popups raised while the file manager reads are owned by the current sub
            // window.
            fileManager.CustomErrorPopupOwner = Utils.SubActiveWindow;

            List<FileManager.FileInfo> whFileContents = new List<FileManager.FileInfo>();
            string whFilePath = string.Empty;

            // This guard also protects panelName[0] below, which would throw on an empty string.
            if (string.IsNullOrEmpty(panelName) == true || string.IsNullOrEmpty(extensionName) == true || string.IsNullOrEmpty(baseGroupName) == true)
                return fileInfoList;

            // whFilePath is the extensions stylesheet shared by all extensions in the warehouse
            // folder. warehouseFile is the panel's own stylesheet with its first letter
            // lower-cased; for example, panelName "MyPanel" gives "myPanel.xsl".
            whFilePath = PATH_TO_PANEL_SAVE_WAREHOUSE + @"warehouse_extensions.xsl";
            string warehouseFile = panelName[0].ToString().ToLower() + panelName.Substring(1) + ".xsl";
            // whTemplateName is the XSLT mode used both by the apply-templates call and by the
            // empty match template for this extension; for example, basePanelName
            // "warehousePosition" gives "warehousePosition_EXT".
            string whTemplateName = basePanelName + "_EXT";
            // Only these three modes take part in xref handling, where CUSTOM_EXT declares
            // varXrefSection and passes it on to the extension through xsl:with-param.
            bool isXrefMode = whTemplateName == "warehousePerformance_EXT" || whTemplateName == "warehousePosition_EXT" || whTemplateName == "warehouseOpenLot_EXT";

            whFileContents = new List<FileManager.FileInfo>();

            try
            {
                // A file that does not exist yet counts as empty; a read failure of an existing one
                // is passed on to the caller.
                whFileContents = fileManager.ReadByList(
                                         new List<FileManager.FileInfo>()
                                         {
                                             new FileManager.FileInfo()
                                             {
                                                  FileFolder = "EXPR#GetDirRoot()+'dynamic/'",
                                                  FileName = whFilePath
                                             }
                                         },
                                         FileManager.ProcessMode.AUTO,
                                         true,
                                         false, false, false);
            }
            catch
            {
                whFileContents = new List<FileManager.FileInfo>();
                // Whether the file exists is asked by listing the same path in the same folder
                // expression. A non-empty listing rethrows the original exception with a bare
                // throw, keeping its stack trace.
                if (!string.IsNullOrEmpty(fileManager.GetListFiles(whFilePath, true, "EXPR#GetDirRoot()+'dynamic/'"))) throw;
            }
            
            // hasWHContent turns true only once an edited copy of the existing stylesheet has been
            // queued; while it stays false, the fallback below builds one from scratch.
            bool hasWHContent = false;
            bool includeAlreadyAdded = false;

            #endregion intro vars for warehouse

            #region download from warehouse

            if (whFileContents.Count > 0)
            {
                // Only the first entry is used, since exactly one file was requested.
                string whAllFileData = whFileContents[0].FileData;

                // Empty file content or an empty basePanelName skips editing, so the fallback
                // stylesheet replaces the file under the same name.
                if (string.IsNullOrEmpty(whAllFileData) == false && string.IsNullOrEmpty(basePanelName) == false)
                {
                    XDocument whXDoc = null;

                    try
                    {
                        #region get data

                        #region define local vars

                        XNamespace xsl_ns;

                        XNamespace nsMap = XNamespace.Get("http://www.w3.org/1999/XSL/Transform");
                        // Parse throws on malformed text. The catch below then clears
                        // whAllFileData, and the minimal stylesheet is written instead of the
                        // existing content.
                        whXDoc = XDocument.Parse(whAllFileData);

                        // Every element lookup and creation below uses this namespace; an element
                        // named without it would not match the xsl:-prefixed elements in the file.
                        xsl_ns = "http://www.w3.org/1999/XSL/Transform";

                        #endregion define local vars

                        // function to remove all old templates 
                        if (whXDoc.Root.Elements().Where
                            (xe => xe.Name == xsl_ns + "template" &&
                                   ((string)xe.Attribute("match") ?? "").Contains("*")).Count() > 0)
                        {
                            // This removes every top-level xsl:template whose match contains "*".
                            // A top-level template with no match attribute is kept as it is.
                            whXDoc.Root.Elements().Where(xe => xe.Name == xsl_ns + "template" && ((string)xe.Attribute("match") ?? "").Contains("*")).Remove();
                        }

                        #region "CUSTOM_EXT" logic

                        // CUSTOM_EXT is found by its mode attribute on any child of the root,
                        // whatever the element name; when there are several, only the first is
                        // edited.
                        List<XElement> customExtList = whXDoc.Root.Elements().Where(x => (string)x.Attribute("mode") == "CUSTOM_EXT").ToList();
                        XElement customExt = null;

                        if (customExtList.Count > 0)
                        {
                            #region exists

                            customExt = customExtList[0];
                            // In xref mode the template needs the varXrefSection param and an
                            // apply-templates for this extension that forwards it. An empty
                            // template gets both. Otherwise each is added only when missing, so a
                            // repeated save changes nothing.
                            if (isXrefMode)
                            {
                                if (customExt.Elements().Count() == 0)
                                {
                                    XElement paramVarXrefSection = new XElement(xsl_ns + "param", new XAttribute("name", "varXrefSection"));
                                    // AddFirst keeps the param ahead of all other content, as XSLT
                                    // requires xsl:param to come first inside a template.
                                    customExt.AddFirst(paramVarXrefSection);

                                    XElement mustache = new XElement(xsl_ns + "apply-templates",
                                                                     new XAttribute("select", "welrilor:" + extensionName + "Ext"),
                                                                     new XAttribute("mode", whTemplateName));
                                    XElement mustacheWithParam = new XElement(xsl_ns + "with-param",
                                                                              new XAttribute("name", "varXrefSection"),
                                                                              new XAttribute("select", "$varXrefSection"));

                                    mustache.AddFirst(mustacheWithParam);

                                    customExt.Add(mustache);
                                }
                                else
                                {
                                    #region add with params

                                    // The param is matched by name alone. The apply-templates is
                                    // matched by its exact select and mode, so calls for other
                                    // extensions or modes do not count.
                                    List<XElement> templateWithParamList = customExt.Elements().Where(x => x.Name == xsl_ns + "param"
                                                                       && ((string)x.Attribute("name") == "varXrefSection")).ToList();
                                    List<XElement> applyTemplatesWithParamList = customExt.Elements().Where(x => x.Name == xsl_ns + "apply-templates"
                                                                       && (((string)x.Attribute("select")) == "welrilor:" + extensionName + "Ext")
                                                                       && (((string)x.Attribute("mode")) == whTemplateName)).ToList();

                                    if (templateWithParamList.Count == 0)
                                    {
                                        XElement paramVarXrefSection = new XElement(xsl_ns + "param", new XAttribute("name", "varXrefSection"));
                                        customExt.AddFirst(paramVarXrefSection);
                                    }

                                    if (applyTemplatesWithParamList.Count == 0)
                                    {
                                        // Added only when no matching call exists; an existing
                                        // matching call is left as it is, with or without a
                                        // with-param.
                                        XElement mustache = new XElement(xsl_ns + "apply-templates",
                                                                         new XAttribute("select", "welrilor:" + extensionName + "Ext"),
                                                                         new XAttribute("mode", whTemplateName));
                                        XElement mustacheWithParam = new XElement(xsl_ns + "with-param",
                                                                                  new XAttribute("name", "varXrefSection"),
                                                                                  new XAttribute("select", "$varXrefSection"));
                                        mustache.AddFirst(mustacheWithParam);

                                        customExt.Add(mustache);
                                    }

                                    #endregion add with params
                                }
                            }

                            // This runs in both modes. In xref mode the step above has already
                            // added the matching call, so nothing is added here; otherwise a call
                            // without parameters is appended when none exists.
                            if (customExtList[0].Elements().Where(x => x.Name == xsl_ns + "apply-templates"
                                                                                    && (((string)x.Attribute("select")) == "welrilor:" + extensionName + "Ext")
                                                                                    && (((string)x.Attribute("mode")) == whTemplateName)).Count() > 0)
                            {
                            }
                            else
                            {
                                XElement mustache = new XElement(xsl_ns + "apply-templates",
                                                                 new XAttribute("select", "welrilor:" + extensionName + "Ext"),
                                                                 new XAttribute("mode", whTemplateName));

                                customExtList[0].Add(mustache);
                            }

                            #endregion exists
                        }
                        else
                        {
                            #region not exists

                            // create a custom template
                            customExt = new XElement(xsl_ns + "template",
                                                            new XAttribute("match", "node()"),
                                                            new XAttribute("mode", "CUSTOM_EXT"));

                            // A newly made CUSTOM_EXT gets the param and forwarding call here only
                            // in xref mode. In the other mode it stays empty until the correction
                            // step adds its call.
                            if (isXrefMode)
                            {
                                XElement paramVarXrefSection = new XElement(xsl_ns + "param", new XAttribute("name", "varXrefSection"));
                                customExt.AddFirst(paramVarXrefSection);

                                XElement mustache = new XElement(xsl_ns + "apply-templates",
                                                                 new XAttribute("select", "welrilor:" + extensionName + "Ext"),
                                                                 new XAttribute("mode", whTemplateName));
                                XElement mustacheWithParam = new XElement(xsl_ns + "with-param",
                                                                          new XAttribute("name", "varXrefSection"),
                                                                          new XAttribute("select", "$varXrefSection"));

                                mustache.AddFirst(mustacheWithParam);

                                customExt.Add(mustache);
                            }

                            // The new template becomes the root's second node, placed right after
                            // whatever its first child node is.
                            whXDoc.Root.FirstNode.AddAfterSelf(customExt);

                            #endregion not exists
                        }

                        #region correction

                        // This check matches the mode only, not the select, so any apply-templates
                        // already in whTemplateName mode counts. A new non-xref CUSTOM_EXT, still
                        // empty, gets its call here.
                        if (customExt.Elements().Where(x => (x.Name == xsl_ns + "apply-templates" && ((string)x.Attribute("mode") == whTemplateName))).Count() == 0)
                        {
                            XElement mustache = new XElement(xsl_ns + "apply-templates",
                                                             new XAttribute("select", "welrilor:" + extensionName + "Ext"),
                                                             new XAttribute("mode", whTemplateName));

                            customExt.Add(mustache);
                        }

                        // The extension needs an empty template matching
                        // welrilor:<extensionName>Ext in this mode. It is added right after
                        // CUSTOM_EXT only when none exists, so repeated saves do not duplicate it.
                        List<XElement> xrfToActionList = whXDoc.Root.Elements().Where(x => (x.Name == xsl_ns + "template" && ((string)x.Attribute("match") == "welrilor:" + extensionName + "Ext") && ((string)x.Attribute("mode")) == whTemplateName)).ToList();
                        if (xrfToActionList.Count == 0)
                        {
                            XElement clearEntry = new XElement(xsl_ns + "template",
                                            new XAttribute("match", "welrilor:" + extensionName + "Ext"),
                                            new XAttribute("mode", whTemplateName));

                            // Placing the new template right after CUSTOM_EXT keeps the caller and
                            // its target next to each other.
                            customExt.AddAfterSelf(clearEntry);
                        }

                        #endregion correction

                        #endregion "CUSTOM_EXT" logic

                        // XDocument.ToString leaves out any XML declaration, so the saved text
                        // starts at the root element.
                        whAllFileData = whXDoc.ToString();

                        // The include is added by plain text replacement on the closing tag. It is
                        // added only if the serialized root is written as "xsl:stylesheet" and no
                        // include for this file exists yet.
                        if (!whXDoc.Root.Elements(xsl_ns + "include").Any(x => (string)x.Attribute("href") == warehouseFile))
                            whAllFileData = whAllFileData.Replace("</xsl:stylesheet>", "<xsl:include href=\"" + warehouseFile + "\" />" + Environment.NewLine + "</xsl:stylesheet>");

                        #endregion get data
                    }
                    catch
                    {
                        // Any failure while parsing or editing empties the text, which sends
                        // control to the fallback instead of queuing a partial edit.
                        whAllFileData = "";
                    }

                    if (string.IsNullOrEmpty(whAllFileData) == false)
                    {
                        // The edited stylesheet is written back under the same path and folder
                        // expression it was read from.
                        fileInfoList.Add(new FileManager.FileInfo()
                        {
                            FileFolder = "EXPR#GetDirRoot()+'dynamic/'",
                            FileName = whFilePath,
                            FileData = whAllFileData
                        });

                        hasWHContent = true;
                    }
                }
            }

            // This covers a missing file, empty content, an empty basePanelName, or
            // a failed edit. A minimal extensions stylesheet is built from the start, with the
            // same CUSTOM_EXT template, empty match template and include.
            if (hasWHContent == false)
            {
                // The fallback writes the same three parts as the XML edit, in the same order:
                // CUSTOM_EXT, the empty match template and the include. For example, extensionName
                // "Foo" with mode "warehousePosition_EXT" gives a call with select
                // "welrilor:FooExt" that also carries the varXrefSection param and with-param.
                StringBuilder whExtensionData = new StringBuilder();

                whExtensionData.AppendLine("<xsl:template match=\"node()\" mode=\"CUSTOM_EXT\">");
                if (isXrefMode)
                {
                    // The param is written before the apply-templates, matching the AddFirst order
                    // used in the XML edit.
                    whExtensionData.AppendFormat(" <xsl:param name=\"varXrefSection\" />{0}", Environment.NewLine);
                }
                whExtensionData.AppendFormat("<xsl:apply-templates select=\"welrilor:{0}Ext\" mode=\"{1}\">{2}", extensionName, whTemplateName, Environment.NewLine);
                if (isXrefMode)
                {
                    whExtensionData.AppendFormat("<xsl:with-param name=\"varXrefSection\" select=\"$varXrefSection\" />{0}", Environment.NewLine);
                }
                whExtensionData.AppendFormat("</xsl:apply-templates>{0}", Environment.NewLine);
                whExtensionData.AppendLine("</xsl:template>");

                whExtensionData.AppendFormat("<xsl:template match=\"welrilor:{0}Ext\" mode=\"{1}\" />{2}", extensionName, whTemplateName, Environment.NewLine);

                // The include ends the fragment, which is then passed to WrapFileDataForWareHouse
                // before being queued.
                whExtensionData.AppendFormat("<xsl:include href=\"{0}\" />", warehouseFile, Environment.NewLine);

                fileInfoList.Add(new FileManager.FileInfo()
                {
                    FileFolder = "EXPR#GetDirRoot()+'dynamic/'",
                    FileName = whFilePath,
                    FileData = WrapFileDataForWareHouse(whExtensionData.ToString())
                });
            }

            if (includeAlreadyAdded == false)
            {
                // fileDataToUpdate replaces the extension's template in the panel's stylesheet, the other
                // extensions' templates kept, as the import merges it; a file that cannot be read stops the save.
                string panelFileData = Imports.MergeXSLtemplate(FileWorker.GetFileData(PATH_TO_PANEL_SAVE_WAREHOUSE + warehouseFile), fileDataToUpdate);
                // MergeXSLtemplate reports failure as text starting with "[ERROR]" instead of
                // throwing. That text becomes the exception message, so no file list is returned
                // for a failed merge.
                if (panelFileData.StartsWith("[ERROR]")) throw new Exception(panelFileData);

                // creates a warehouse template 
                fileInfoList.Add(new FileManager.FileInfo()
                {
                    FileFolder = "EXPR#GetDirRoot()+'dynamic/'",
                    FileName = PATH_TO_PANEL_SAVE_WAREHOUSE + warehouseFile,
                    FileData = panelFileData
                });
            }

            // Returned order: the extensions stylesheet first, then the panel stylesheet.
            return fileInfoList;

            #endregion download from warehouse
        }

        /// <summary>
        /// Prepare other meta information for Extension panel
        /// </summary>
        /// <param name="extName"></param>
        /// <param name="extKey"></param>
        /// <param name="extMapping"></param>
        /// <returns></returns>
        protected string GetFileDataForSavePanelExtension(string extName, string extKey, string extMapping)
        {
            // Collects the new mapping text. The given mapping always ends up as its first line,
            // followed by the kept lines of the existing file.
            string extContent = "";

            // Both checks run before any file access, so an empty name or body never reaches the
            // read.
            if (string.IsNullOrEmpty(extName) == true)
                throw new Exception("Empty extension name to save");

            if (string.IsNullOrEmpty(extMapping) == true)
                throw new Exception("Empty extension body to save");

            // The mapping file is named after this panel with its first letter lower-cased; for
            // example, name "MyBox" gives "myBox.ext" under PATH_TO_BOX_EXT.
            List<string> fileNames = new List<string>()
                                {
                                    PATH_TO_BOX_EXT + this.name[0].ToString().ToLower() + this.name.Substring(1) + ".ext"
                                };

            FileManager fileManager = new FileManager();
            fileManager.CustomErrorPopupOwner = Utils.SubActiveWindow;
            List<FileManager.FileInfo> fileContents = new List<FileManager.FileInfo>();

            try
            {
                fileContents = fileManager.ReadByList(fileNames, FileManager.ProcessMode.AUTO, true);
            }
            catch
            {
                // A file that does not exist yet counts as empty; a read failure of an existing one
                // is passed on to the caller.
                fileContents = new List<FileManager.FileInfo>();
                if (!string.IsNullOrEmpty(fileManager.GetListFiles(fileNames[0], true))) throw;
            }

            // A missing file gives just the mapping followed by one newline.
            if (fileContents.Count == 0)
            {
                extContent = extMapping + Environment.NewLine;
            }
            else
            {
                string allFileData = fileContents[0].FileData;
                // Lines are split on Environment.NewLine, and RemoveEmptyEntries drops blank
                // lines, so empty lines are not carried over.
                string[] extensionNames = allFileData.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                if (extensionNames == null || extensionNames.Length == 0)
                {
                    extContent = extMapping + Environment.NewLine;
                }
                else
                {
                    bool alreadyAdded = false;

                    // Each line's key is the text before its first '|'. A line with no '|' is
                    // dropped, and a line keyed extKey + "Ext" is replaced by extMapping. For
                    // example, lines "aExt|x" and "bExt|y" with extKey "b" and mapping "bExt|z"
                    // give "bExt|z", then "aExt|x".
                    for (int i = 0; i < extensionNames.Length; ++i)
                    {
                        if (string.IsNullOrEmpty(extensionNames[i]))
                            continue;

                        if (extensionNames[i].IndexOf('|') == -1)
                            continue;

                        string extensionItem = extensionNames[i].Substring(0, extensionNames[i].IndexOf('|'));

                        if (extensionItem == extKey + "Ext")
                        {
                            // alreadyAdded makes a key that appears on several lines produce the
                            // mapping once; the other lines with that key are dropped.
                            if (alreadyAdded == false)
                            {
                                // Trimming CR and LF characters from both ends leaves exactly one
                                // newline after the mapping, however the caller ended it.
                                extContent = extMapping.Trim("\r\n".ToCharArray()) + Environment.NewLine + extContent;
                                alreadyAdded = true;
                            }
                        }
                        else
                        {
                            extContent = extContent + extensionNames[i].Trim("\r\n".ToCharArray()) + Environment.NewLine;
                        }
                    }

                    // When no existing line has the key, the mapping is still put in front, so a
                    // new extension is added as the first line.
                    if (alreadyAdded == false)
                        extContent = extMapping.Trim("\r\n".ToCharArray()) + Environment.NewLine + extContent;
                }
            }

            return extContent;
        }

        /// <summary>
        /// Prepare include data to save depending of the NEED table
        /// </summary>
        /// <param name="mapInfo1"></param>
        /// <param name="extName"></param>
        /// <returns></returns>
        private FileManager.FileInfo getIncludeData(List<string> dbItems, List<XSDMappingInfo> mapInfo1, string extName, string includeFileName = "OLD")
        {
            // The mode string picks the file name: "OLD" gives <name>.inc, "NEW" gives
            // <name>_streaming.inc, and any other value gives <name>_config.inc, with name
            // lower-cased in each case.
            List<string> inclFileNames = new List<string>()
                         {
                             PATH_TO_INCLUDE + (includeFileName.Equals("OLD") ? name.ToLower() : includeFileName.Equals("NEW") ? name.ToLower() + "_streaming" : name.ToLower() + "_config")  + ".inc"
                         };
            // The flag is set before generation, for every mode.
            this.IncludeIsCreated = true;
            if (includeFileName.Equals("OLD"))
                return generateOldIncludeData(dbItems, mapInfo1, extName, inclFileNames[0]);
            else if (includeFileName.Equals("NEW"))
                return generateNewIncludeData(dbItems, mapInfo1, extName, inclFileNames[0]);
            else
                return generateIncludeConfig(inclFileNames[0]);
        }

        /// <summary>
        /// Prepare include data to save for new streaming structure
        /// </summary>
        /// <param name="mapInfo1"></param>
        /// <param name="extName"></param>
        /// <returns></returns>
        private FileManager.FileInfo generateNewIncludeData(List<string> dbItems, List<XSDMappingInfo> mapInfo1, string extName, string fileName)
        {
            // colIndex is the 1-based position of each mapping item and is only used to keep
            // shortened variable names distinct.
            int colIndex = 0;
            StringBuilder str = new StringBuilder();
            // dbItems[0] is read here, so dbItems must hold at least one element or indexing
            // throws.
            str.AppendLine("<!-- Extension model for '" + dbItems[0] + "' extension -->");
            // &quot; stands in for double quotes while the text is built and is replaced with real
            // quotes in the returned data.
            str.AppendFormat("\t<OUTPUT XMLTAG=&quot;customExtensions&quot;> {0}", Environment.NewLine);
            str.AppendFormat("\t\t<OUTPUT XMLTAG=&quot;{0}&quot;> {1}", extName + "Ext", Environment.NewLine);
            string varName;
            foreach (XSDMappingInfo dbItem in mapInfo1)
            {
                colIndex++;
                // The variable suffix is the part of nodeMap after its last dot, upper-cased; a
                // nodeMap with no dot is used whole, since LastIndexOf returns -1. A name of 25 or
                // more characters keeps its first 23 characters plus the index; for example, the
                // third item gives 23 characters followed by "3".
                varName = dbItem.nodeMap.Substring(dbItem.nodeMap.LastIndexOf(".")+1).ToUpper();
                if (varName.Length >= 25)
                    varName = varName.Substring(0, 23) + colIndex;

                // Items of type "D" output an expression that wraps the EXTNS_ variable in nested
                // SubString and Find calls on ' ' and 'T'. All other types output the variable
                // directly.
                if (dbItem.nodeType == "D")
                    str.AppendFormat("\t\t\t<OUTPUT EXPRESSION=&quot;SubString( SubString( |EXTNS_{0}|,0,Find( |EXTNS_{0}|, ' ' )),0,Find( |EXTNS_{0}|, 'T' ))&quot; XMLTAG=&quot;{1}&quot;  /> {2}", varName, dbItem.nodeName, Environment.NewLine);
                else
                    str.AppendFormat("\t\t\t<OUTPUT VAR=&quot;EXTNS_{0}&quot; XMLTAG=&quot;{1}&quot;  />{2}", varName, dbItem.nodeName, Environment.NewLine);

                
            }

            // The two closing tags close the extension element first, then customExtensions,
            // reversing the opening order.
            str.AppendFormat("\t\t</OUTPUT> {0}", Environment.NewLine);
            str.AppendFormat("\t</OUTPUT> {0}", Environment.NewLine);
            str.AppendLine("<!-- END: Extension model for '" + dbItems[0] + "' extension -->");
            // Only the name and data are set; the caller supplies anything else needed to write
            // the file.
            return new FileManager.FileInfo()
            {
                FileData = str.ToString().Replace("&quot;", "\""),
                FileName = fileName
            };
        }

        /// <summary>
        /// Prepare include data to save for old structure
        /// </summary>
        /// <param name="mapInfo1"></param>
        /// <param name="extName"></param>
        /// <returns></returns>
        private FileManager.FileInfo generateOldIncludeData(List<string> dbItems, List<XSDMappingInfo> mapInfo1, string extName, string fileName)
        {
            // id is incremented before each use, so the first column gets TAG 20001, the next
            // 20002, and so on.
            int id = 20000;
            int colIndex = 0;
            
            StringBuilder str = new StringBuilder();
            str.AppendLine("<!-- Extension model for '" + dbItems[0] + "' extension -->");
            // A file name containing "smf", in any letter case, adds EXECUTEON="START" to every
            // COL line; otherwise nothing is inserted.
            string extra = fileName.ToLower().Contains("smf") ? "EXECUTEON=\"START\"" : "";
            string varName;
            foreach (XSDMappingInfo dbItem in mapInfo1)
            {
                id++;
                colIndex++;
                // The same shortening rule as in generateNewIncludeData applies, so both
                // structures produce the same EXTNS_ variable names for the same mapping.
                varName = dbItem.nodeMap.Substring(dbItem.nodeMap.LastIndexOf(".")+1).ToUpper();
                if (varName.Length >= 25)
                    varName = varName.Substring(0, 23) + colIndex;

                // Format arguments: {0} the TAG id, {1} the node name, {2} the extension element,
                // {3} the optional attribute, {4} the newline and {5} the variable suffix. The
                // escaped backslashes produce XMLPATH values such as customExtensions\FooExt\Node.
                if (dbItem.nodeType == "D")
                    str.AppendFormat("\t\t<COL TAG=&quot;{0}&quot; EXPRESSION=&quot;SubString( SubString( |EXTNS_{5}|,0,Find( |EXTNS_{5}|, ' ' )),0,Find( |EXTNS_{5}|, 'T' ))&quot; XMLPATH=&quot;customExtensions\\{2}\\{1}&quot; ELEMENTTYPE=&quot;XMLNode&quot; {3}/>{4}", id, dbItem.nodeName, extName + "Ext", extra, Environment.NewLine, varName);
                else
                    str.AppendFormat("\t\t<COL TAG=&quot;{0}&quot; EXPRESSION=&quot;|EXTNS_{5}|&quot; XMLPATH=&quot;customExtensions\\{2}\\{1}&quot; ELEMENTTYPE=&quot;XMLNode&quot; {3}/>{4}", id, dbItem.nodeName, extName + "Ext", extra, Environment.NewLine, varName);
            }

            // The closing comment repeats the same dbItems[0] text as the opening one.
            str.AppendLine("<!-- END: Extension model for '" + dbItems[0] + "' extension -->");

            // &quot; placeholders become real quotes here, and every other character is written
            // unchanged.
            return new FileManager.FileInfo()
            {
                FileData = str.ToString().Replace("&quot;", "\""),
                FileName = fileName
            };
        }

        /// <summary>
        /// Prepare include config data to save
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private FileManager.FileInfo generateIncludeConfig(string fileName)
        {

            StringBuilder str = new StringBuilder();
            // The output is a single CODE block that holds one assignment line.
            str.AppendLine("<CODE>");
            // &gt; is written as is. Only &quot; is replaced below, so the entity stays in the
            // file.
            str.AppendLine("\t:varEscapeExtExtract: := iif(StringLength(:EscapeExtensionExtract:)&gt;0, :EscapeExtensionExtract:, 'N');");
            str.AppendLine("</CODE>");

            return new FileManager.FileInfo()
            {
                FileData = str.ToString().Replace("&quot;", "\""),
                FileName = fileName
            };
        }
        /// <summary>
        /// Removess old include data depending on fileData
        /// </summary>
        /// <param name="fileData"></param>
        /// <returns></returns>
        private string RemoveOldIncludeData(List<string> dbItems, string fileData, string extName)
        {
            // Splitting on '\n' leaves any '\r' at the end of each line, and joining with '\n'
            // restores the original line endings of the kept lines.
            List<string> strList = fileData.Split('\n').ToList();
            // Lines are only filtered when extName occurs somewhere after the first character of
            // the whole text; otherwise the text is returned rebuilt but unchanged.
            if (fileData.IndexOf(extName) > 0)
            {
                // A line is removed when extName or dbItems[0] occurs after its first character.
                // The i-- after RemoveAt makes the loop look again at the line that moved into the
                // freed index.
                for (int i = 0; i < strList.Count; i++)
                    if (strList[i].IndexOf(extName) > 0 || strList[i].IndexOf(dbItems[0]) > 0)
                        strList.RemoveAt(i--);
            }
            // The joined result holds the kept lines in their original order.
            return string.Join("\n", strList);
        }
    }
}
