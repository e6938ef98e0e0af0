/*
 * Builds the pieces a custom extension of a base element needs from grids of DataCell rows: an XSD
 * fragment wrapped in an xpanel element, an XSL stylesheet that routes the extension element to
 * its own mode, a pipe-separated mapping line in an ext file, and the text of three .inc include
 * files. BuildMappingParams first reduces the rows to distinct tables (map text up to its last
 * dot) and one name/type/map entry per usable row. GetMapping, GetContentForWarehouse and the
 * include generators then walk those lists table by table. Stylesheets are either read through
 * FileWorker and edited as XDocument trees, or assembled as text and wrapped by
 * WrapFileDataForWareHouse, whose namespace declarations let the generated welrilor: and xsl:
 * prefixes parse. Content that begins with "[ERROR]" is passed back unchanged instead of being
 * rebuilt, and the class keeps no state of its own.
 */
using FileInfo = SolmeNex.DataExchange.FileManager.FileInfo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using XSpreadSheet.Tests;

namespace XPanels.Controls.Export_And_Import.Extensions.Controls
{
    public static class Imports
    {
        /// <summary>
        /// Method for Test purposes
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        static public string BuildXSLcontent(string data)
        {
            // Puts data between the stylesheet opening tag and its closing tag, after an indented
            // xsl:output; nothing is parsed, so the result is well-formed only if data is.
            return WrapFileDataForWareHouse(data);
        }

        /// <summary>
        /// The panel's stylesheet (fileContent, "" when there is none yet) with the extension's template (its
        /// requests, in the form the panel save writes) in place of the one it had, the other extensions' templates kept.
        /// </summary>
        static public string BuildXSLcontent(string fileContent, string data, string extName, string baseElementName)
        {
            // The mode name is the base element with its first letter lowered plus _EXT, so
            // WarehousePosition gives warehousePosition_EXT; an empty baseElementName throws at
            // the index.
            string templateName = baseElementName[0].ToString().ToLower() + baseElementName.Substring(1) + "_EXT";
            // The template matches welrilor:{extName}Ext in that mode, the same element and mode
            // the CUSTOM_EXT dispatcher applies templates to. Data becomes its body as raw text,
            // so it must be XSL whose prefixes resolve against the wrapper's declarations.
            return MergeXSLtemplate(fileContent, string.Format("<xsl:template match=\"welrilor:{0}Ext\" mode=\"{1}\" >", extName, templateName) + data + "</xsl:template>");
        }

        /// <summary>
        /// The panel's stylesheet (fileContent, "" when there is none yet) with the template in place of the one
        /// of its match and mode, the others kept; the panel save gives its template whole.
        /// </summary>
        static public string MergeXSLtemplate(string fileContent, string template)
        {
            // As in BuildXSLContent: no file gets a new stylesheet, an error is returned as it is.
            if (string.IsNullOrEmpty(fileContent)) return BuildXSLcontent(template);
            if (fileContent.StartsWith("[ERROR]")) return fileContent;
            // A malformed stylesheet throws XmlException here; unlike InsertExtIntoXSLFile,
            // nothing catches it in this method.
            XDocument xDoc = XDocument.Parse(fileContent);
            // The template is parsed inside the wrapper so its welrilor: prefix resolves;
            // xsl:output comes first in the wrapper, so only the last top-level element of
            // template is kept.
            XElement newTemplate = XDocument.Parse(BuildXSLcontent(template)).Root.Elements().Last();
            // Removes every top-level element whose match and mode both equal the new template's;
            // a missing attribute reads as null and equals another missing one. Example: saving
            // welrilor:myPosExt in mode warehousePosition_EXT again replaces the earlier copy of
            // that pair, while a myFeeExt template is kept.
            xDoc.Root.Elements().Where(x => (string)x.Attribute("match") == (string)newTemplate.Attribute("match") && (string)x.Attribute("mode") == (string)newTemplate.Attribute("mode")).Remove();
            // The replacement goes to the end of the root, after any xsl:include, not to the place
            // of the removed template.
            xDoc.Root.Add(newTemplate);
            // XDocument.ToString writes no XML declaration and reindents the whole document.
            return xDoc.ToString();
        }

        /// <summary>
        /// Create new file content
        /// </summary>
        /// <param name="extName"></param>
        /// <param name="baseGroupName"></param>
        /// <param name="baseElementName"></param>
        /// <returns></returns>
        static private string BuildNewXSLConent(string extName, string baseGroupName, string baseElementName)
        {
            // Assembles a complete stylesheet for an empty .xsl file: a CUSTOM_EXT dispatcher, an
            // empty template for the extension's element and mode, and an include of the base
            // element's own stylesheet.
            StringBuilder sb = new StringBuilder();
            // For example, WarehousePosition gives warehousePosition.xsl.
            string includeFileName = baseElementName[0].ToString().ToLower() + baseElementName.Substring(1) + ".xsl";
            string templateName = baseElementName + "_EXT";
            // Lowering the first character after appending _EXT gives the same mode name as
            // BuildXSLcontent and InsertExtIntoXSLFile, for example warehousePosition_EXT.
            templateName = templateName[0].ToString().ToLower() + templateName.Substring(1);

            // These three modes pass varXrefSection through; they correspond to the base elements
            // whose constant parameters (GetConstParamsForWarehousePerf, and
            // GetConstParamsForWarehousePos for position and open lot) declare that parameter and
            // copy it into each request. The comparison is case-sensitive on the derived name.
            bool needVarSection = templateName == "warehousePerformance_EXT" || templateName == "warehousePosition_EXT" || templateName == "warehouseOpenLot_EXT";

            // The dispatcher matches any node in mode CUSTOM_EXT and forwards to the extension's
            // element in its own mode.
            sb.AppendLine("<xsl:template match=\"node()\" mode=\"CUSTOM_EXT\">");

            if (needVarSection)
            {
                // Written as the first child, the position XSLT requires for xsl:param inside a
                // template.
                sb.AppendFormat(" <xsl:param name=\"varXrefSection\" />{0}", Environment.NewLine);
            }

            sb.AppendFormat("<xsl:apply-templates select=\"welrilor:{0}Ext\" mode=\"{1}\">{2}", extName, templateName, Environment.NewLine);

            if (needVarSection)
            {
                // Hands the dispatcher's own varXrefSection value on unchanged to the extension
                // template.
                sb.AppendFormat("<xsl:with-param name=\"varXrefSection\" select=\"$varXrefSection\" />{0}", Environment.NewLine);
            }

            sb.AppendFormat("</xsl:apply-templates>{0}", Environment.NewLine);
            sb.AppendLine("</xsl:template>");
            // An empty template for the same match and mode, so the element produces no output
            // until MergeXSLtemplate replaces it with the saved requests.
            sb.AppendFormat("<xsl:template match=\"welrilor:{0}Ext\" mode=\"{1}\" />{2}", extName, templateName, Environment.NewLine);
            sb.AppendFormat("<xsl:include href=\"{0}\" />", includeFileName, Environment.NewLine);
            return WrapFileDataForWareHouse(sb.ToString());
        }

        /// <summary>
        /// Insert new content in existing files
        /// </summary>
        /// <param name="extName"></param>
        /// <param name="baseGroupName"></param>
        /// <param name="baseElementName"></param>
        /// <param name="fileContent"></param>
        /// <returns></returns>
        static private string InsertExtIntoXSLFile(string extName, string baseGroupName, string baseElementName, string fileContent)
        {
            // Holds the returned text; the catch below sets it back to the input on any failure.
            string result = "";

            string fileName = baseElementName[0].ToString().ToLower() + baseElementName.Substring(1) + ".xsl";
            string templateName = baseElementName + "_EXT";
            // Same include name and mode derivation as BuildNewXSLConent, so both paths give one
            // base element the same names.
            templateName = templateName[0].ToString().ToLower() + templateName.Substring(1);

            bool needVarSection = templateName == "warehousePerformance_EXT" || templateName == "warehousePosition_EXT" || templateName == "warehouseOpenLot_EXT";

            XDocument xDoc = null;

            try
            {
                xDoc = XDocument.Parse(fileContent);

                // New elements are named in the XSLT namespace; on output they take the xsl prefix
                // the root already declares.
                XNamespace xsl_ns = "http://www.w3.org/1999/XSL/Transform";

                // remove existing include of the extension file
                if (xDoc.Root.Elements().Where(x => (string)x.Attribute("href") == fileName).Count() > 0)
                {
                    // The include is taken out here and written back just before the closing tag
                    // at the end, so after every run it appears once and as the last child.
                    xDoc.Root.Elements().Where(x => (string)x.Attribute("href") == fileName).Remove();
                }

                // Dispatchers are found by their mode alone; when a file has several, only the
                // first one is edited.
                var extensionTemplates = xDoc.Root.Elements().Where(x => (string)x.Attribute("mode") == "CUSTOM_EXT").ToList();

                XElement templateElement = null;

                if (extensionTemplates.Count > 0)
                {
                    templateElement = extensionTemplates[0];

                    // if warehouse
                    if (needVarSection)
                    {
                        // настройка контента param varXrefSection

                        // param is empty, add new section  </xsl:template>
                        if (templateElement.Elements().Count() == 0)
                        {
                            // An empty dispatcher receives both the param and the forwarding
                            // apply-templates with its with-param, as BuildNewXSLConent writes
                            // them.
                            XElement xParam = new XElement(xsl_ns + "param", new XAttribute("name", "varXrefSection"));
                            templateElement.AddFirst(xParam);

                            XElement xApply = new XElement(xsl_ns + "apply-templates", new XAttribute("select", "welrilor:" + extName + "Ext"), new XAttribute("mode", templateName));
                            XElement xWith = new XElement(xsl_ns + "with-param", new XAttribute("name", "varXrefSection"), new XAttribute("select", "$varXrefSection"));

                            xApply.AddFirst(xWith);
                            templateElement.Add(xApply);
                        }
                        // param is not empty, check content
                        else
                        {
                            // Children are checked one by one, so a dispatcher that already has
                            // the param or the forwarding call does not get a second copy.
                            var foundParamVarSection = templateElement.Elements().Where(x => x.Name == xsl_ns + "param" && (string)x.Attribute("name") == "varXrefSection").ToList();

                            // The forwarding call is matched by its select only; one with the same
                            // select but another mode counts as present here, and the check below
                            // then adds a second call in the right mode, without with-param.
                            var foundApplyTemplate = templateElement.Elements().Where(x => x.Name == xsl_ns + "apply-templates" && (string)x.Attribute("select") == "welrilor:" + extName + "Ext").ToList();

                            if (foundParamVarSection.Count == 0)
                            {
                                XElement xParam = new XElement(xsl_ns + "param", new XAttribute("name", "varXrefSection"));
                                templateElement.AddFirst(xParam);
                            }

                            if (foundApplyTemplate.Count == 0)
                            {
                                XElement xApply = new XElement(xsl_ns + "apply-templates", new XAttribute("select", "welrilor:" + extName + "Ext"), new XAttribute("mode", templateName));
                                XElement xWith = new XElement(xsl_ns + "with-param", new XAttribute("name", "varXrefSection"), new XAttribute("select", "$varXrefSection"));

                                xApply.AddFirst(xWith);
                                templateElement.Add(xApply);
                            }
                        }
                    }

                    // Makes sure the dispatcher applies templates to the extension element in this
                    // mode; for the three var-section modes the call added above already satisfies
                    // this, so nothing is added twice.
                    if (extensionTemplates[0].Elements().Where(x => (string)x.Attribute("select") == "welrilor:" + extName + "Ext" && (string)x.Attribute("mode") == templateName).Count() > 0)
                    {

                    }
                    else
                    {
                        XElement xApply1 = new XElement(xsl_ns + "apply-templates", new XAttribute("select", "welrilor:" + extName + "Ext"), new XAttribute("mode", templateName));

                        extensionTemplates[0].Add(xApply1);

                    }
                }
                // TEMPLATE nit found in file then add new
                else
                {
                    // With no dispatcher in the file a new one is built; for other modes it stays
                    // empty here and gets its plain apply-templates from the check after this
                    // branch.
                    templateElement = new XElement(xsl_ns + "template", new XAttribute("match", "node()"), new XAttribute("mode", "CUSTOM_EXT"));

                    if (needVarSection)
                    {
                        XElement xParam = new XElement(xsl_ns + "param", new XAttribute("name", "varXrefSection"));
                        templateElement.AddFirst(xParam);

                        XElement xApply = new XElement(xsl_ns + "apply-templates", new XAttribute("select", "welrilor:" + extName + "Ext"), new XAttribute("mode", templateName));
                        XElement xWith = new XElement(xsl_ns + "with-param", new XAttribute("name", "varXrefSection"), new XAttribute("select", "$varXrefSection"));

                        xApply.AddFirst(xWith);
                        templateElement.Add(xApply);
                    }

                    // Placed right after the root's first node, since Parse drops insignificant
                    // whitespace; if the root has no child nodes FirstNode is null, the call
                    // throws, and the catch returns the original text.
                    xDoc.Root.FirstNode.AddAfterSelf(templateElement);
                }

                // Shared by both branches: it fills a freshly built non-var dispatcher, and in
                // every other case finds the same select and mode already present and adds
                // nothing.
                if (templateElement.Elements().Where(x => (string)x.Attribute("select") == "welrilor:" + extName + "Ext" && (string)x.Attribute("mode") == templateName).Count() == 0)
                {
                    XElement xApply1 = new XElement(xsl_ns + "apply-templates", new XAttribute("select", "welrilor:" + extName + "Ext"), new XAttribute("mode", templateName));

                    templateElement.Add(xApply1);

                }

                // add template <xsl:template match="welrilor:warehousePositionExt" mode="warehousePosition_EXT" />
                extensionTemplates = xDoc.Root.Elements().Where(x => (string)x.Attribute("match") == "welrilor:" + extName + "Ext" && (string)x.Attribute("mode") == templateName).ToList();

                if (extensionTemplates.Count == 0)
                {
                    XElement xTempl2 = new XElement(xsl_ns + "template", new XAttribute("match", "welrilor:" + extName + "Ext"), new XAttribute("mode", templateName));

                    // The empty template goes right after the dispatcher; MergeXSLtemplate later
                    // swaps it for the real body.
                    templateElement.AddAfterSelf(xTempl2);

                }

                result = xDoc.ToString();

                // A text replace, not a tree insert: it relies on the root being written as
                // xsl:stylesheet with that prefix, as the wrapper writes it; a root named or
                // prefixed otherwise gets no include.
                result = result.Replace("</xsl:stylesheet>", "<xsl:include href=\"" + fileName + "\" />" + Environment.NewLine + "</xsl:stylesheet>");
            }
            catch
            {
                // Any failure, including a parse error or a root without children, gives back the
                // content as read, so the file's text is returned unchanged.
                result = fileContent;
            }

            return result;
        }

        /// <summary>
        /// Read file content from Warehouse
        /// </summary>
        /// <param name="pathToFile"></param>
        /// <param name="data"></param>
        /// <param name="extName"></param>
        /// <param name="baseGroupName"></param>
        /// <param name="baseElementName"></param>
        /// <returns></returns>
        static public string BuildXSLContent(string pathToFile, string data, string extName, string baseGroupName, string baseElementName)
        {
            // Only paths ending in .xsl, compared case-sensitively, are handled; anything else
            // yields an empty string.
            if (string.IsNullOrEmpty(pathToFile) || !pathToFile.EndsWith(".xsl")) return "";

            string exstData = "";

            // The checks below treat an empty result as a new file and a result starting with
            // [ERROR] as a failed read.
            exstData = FileWorker.GetFileData(pathToFile);
            // True for everything except an error text, so an error string skips both branches and
            // is returned as it came.
            if (string.IsNullOrEmpty(exstData) || !exstData.StartsWith("[ERROR]"))
            {
                //if file content is not exist
                if (string.IsNullOrEmpty(exstData))
                {
                    exstData = BuildNewXSLConent(extName, baseGroupName, baseElementName);
                }
                else
                {
                    exstData = InsertExtIntoXSLFile(extName, baseGroupName, baseElementName, exstData);
                }
            }
            return exstData;
        }

        /// <summary>
        /// Update ext.inc file
        /// </summary>
        /// <param name="pathTofile"></param>
        /// <param name="extName"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        static public string UpdateExtFile(string pathTofile, string extName, List<List<DataCell>> data)
        {
            List<string> dbItems = new List<string>();
            List<XSDMappingInfo> mapInfo = new List<XSDMappingInfo>();

            // The rows are reduced and turned into one mapping line, which replaces this
            // extension's old line in the ext file's text; the text is returned, not written.
            BuildMappingParams(data, ref dbItems, ref mapInfo);

            return InsertIntoExtFile(pathTofile, extName, GetMapping(dbItems, mapInfo, extName));

        }

        /// <summary>
        /// Returns the ext file's text with newData as the first line and every other extension's
        /// line after it in file order; the file is only read here.
        /// </summary>
        static string InsertIntoExtFile(string pathTofile, string extName, string newData)
        {
            string result = "";

            string currentFileContent = FileWorker.GetFileData(pathTofile);

            if (string.IsNullOrEmpty(currentFileContent)) return newData + Environment.NewLine;
            // A file that cannot be read is returned as its error, so it is not saved over.
            if (currentFileContent.StartsWith("[ERROR]")) return currentFileContent;

            // Splits on the platform newline only and drops empty lines, so a file whose lines end
            // otherwise arrives as a single line.
            string[] extLines = currentFileContent.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            if (extLines == null || extLines.Length == 0)
            {
                result = newData + Environment.NewLine;
            }
            else
            {
                bool added = false;

                for (int i = 0; i < extLines.Length; i++)
                {
                    if (string.IsNullOrEmpty(extLines[i])) continue;

                    // Lines without a pipe carry no extension name and are left out of the result.
                    if (extLines[i].IndexOf('|') != -1)
                    {
                        // The name is the text before the first pipe, as GetMapping writes it, for
                        // example myPosExt in myPosExt|POS|...
                        string extensionConfigName = extLines[i].Substring(0, extLines[i].IndexOf('|'));
                        if (extensionConfigName == extName + "Ext")
                        {
                            //add data here

                            if (!added)
                            {
                                // The new line goes to the front, not to the old line's place, and
                                // only the first match is replaced; later lines with the same name
                                // are dropped. Example: lines aExt|... and bExt|... with extName b
                                // give the new bExt line, then aExt|...
                                result = newData.Trim("\r\n".ToCharArray()) + Environment.NewLine + result;
                                added = true;
                            }
                        }
                        else
                        {
                            // Other extensions' lines keep their order, each trimmed of CR and LF
                            // and ended with one newline.
                            result += extLines[i].Trim("\r\n".ToCharArray()) + Environment.NewLine;
                        }
                    }
                }

                // An extension not yet in the file is put first as well.
                if (!added) result = newData.Trim("\r\n".ToCharArray()) + Environment.NewLine + result;
            }
            return result;
        }

        /// <summary>
        /// Generate XSD from incoming data
        /// </summary>
        /// <param name="data"></param>
        /// <param name="extName"></param>
        /// <param name="baseGroupName"></param>
        /// <param name="baseElementName"></param>
        /// <returns></returns>
        static public string GetXSDContent(List<List<DataCell>> data, string extName, string baseGroupName, string baseElementName)
        {

            // Name of the group being written; null until the first depth-1 row, and it decides
            // whether a field goes into a group or straight into the Ext type.
            string selectValue = null;
            StringBuilder retVal = new StringBuilder();

            // Collects the children of the {Ext}Ext complex type: one optional group reference per
            // group, plus any fields that come before the first group.
            string listGroups = "";
            int started = 0;

            for (int i = 0; i < data.Count; i++)
            {
                List<DataCell> itemData = data[i];

                // A row whose first cell is null writes nothing but still counts in the index i.
                if (itemData[0] == null) continue;

                // Depth 1 marks a group heading; a row at any other depth is a field of the group
                // opened most recently.
                if (itemData[0].Deep == 1)
                {
                    // Closes the previous group before opening the next, so groups are never
                    // nested.
                    if (selectValue != null)
                    {
                        retVal.AppendLine("\t</xsd:sequence>");
                        retVal.AppendLine("</xsd:group>");
                    }
                    // An empty heading is named from the extension and the row index, for example
                    // myPosGroup3 for row 3.
                    selectValue = string.IsNullOrEmpty(itemData[0].Text) ? extName + "Group" + i.ToString() : itemData[0].Text.Trim();
                    // A trailing .model in any case is cut because the suffix is appended below:
                    // Fees.Model becomes Fees, then the group Fees.model.
                    if (selectValue.ToLower().EndsWith(".model")) selectValue = selectValue.Substring(0, selectValue.Length - 6);

                    listGroups += "\t\t\t<xsd:group ref=\"" + selectValue + ".model\" minOccurs=\"0\"/>\n";

                    retVal.AppendFormat("<xsd:group name=\"{0}.model\">{1}", selectValue, Environment.NewLine);
                    retVal.AppendLine("\t<xsd:sequence>");
                }
                else
                {
                    string welriLorName = itemData[0].Text;
                    string type = "string";

                    // The type is the first cell's Tag text when present, otherwise string, and it
                    // is written with the xsd: prefix, so Tags such as decimal or date name XSD
                    // built-in types.
                    if (itemData[0].Tag != null && !string.IsNullOrEmpty(itemData[0].Tag.ToString())) type = itemData[0].Tag.ToString();

                    // Rows with no name write nothing but still count in the row index used for
                    // generated group names.
                    if (!string.IsNullOrEmpty(welriLorName))
                    {
                        if (selectValue != null)
                        {
                            retVal.AppendFormat("\t\t<xsd:element name=\"{0}\" type=\"xsd:{1}\" minOccurs=\"0\" ", welriLorName, type);

                            // The annotation is written when a third cell has text, but its
                            // appinfo carries the second cell's text, the same table.column map
                            // that BuildMappingParams reads.
                            if (itemData.Count > 2 && !string.IsNullOrEmpty(itemData[2].Text))
                            {
                                retVal.AppendLine(">");
                                retVal.AppendLine("\t\t\t<xsd:annotation>");
                                retVal.AppendFormat("\t\t\t\t<xsd:appinfo source=\"http://www.elderen.com/2011/WelriLor-2-0/DB\" >{0}</xsd:appinfo>{1}", itemData[1].Text, Environment.NewLine);
                                retVal.AppendLine("\t\t\t</xsd:annotation>");
                                retVal.AppendLine("\t\t</xsd:element>");
                            }
                            else
                            {
                                retVal.AppendLine("/>");
                            }
                        }
                        else
                        {
                            // A field before any group becomes a direct optional element of the
                            // Ext type instead of a group member.
                            listGroups += "\t\t\t<xsd:element name=\"" + welriLorName + "\" type=\"xsd:" + type + "\" minOccurs=\"0\"/>" + Environment.NewLine;
                        }
                    }

                }

                started++;
            }

            // Closes the last open group; with no group rows nothing is written.
            if (selectValue != null)
            {
                retVal.AppendLine("\t</xsd:sequence>");
                retVal.AppendLine("</xsd:group>");

            }

            // Type names start with extName capitalized, so myPos gives MyPos,
            // MyPosCustomExtension and MyPosExt, while element names keep extName as given; an
            // empty extName throws here.
            string composedGroupName = char.ToUpper(extName[0]) + extName.Substring(1);

            StringBuilder sb = new StringBuilder();

            // The extension type derives from the base element's type and adds one required
            // customExtensions element.
            sb.AppendFormat("<xsd:complexType name=\"{0}\">{1}", composedGroupName, Environment.NewLine);
            sb.AppendLine("<xsd:complexContent>");
            sb.AppendFormat("<xsd:extension base=\"{0}\">{1}", baseElementName, Environment.NewLine);
            sb.AppendLine("<xsd:sequence>");
            sb.AppendFormat("<xsd:element name=\"customExtensions\" type=\"{0}CustomExtension\" minOccurs=\"1\" maxOccurs=\"1\"/>{1}", composedGroupName, Environment.NewLine);
            sb.AppendLine("</xsd:sequence>");
            sb.AppendLine("</xsd:extension>");
            sb.AppendLine("</xsd:complexContent>");
            sb.AppendLine("</xsd:complexType>");

            string groupRef = "";

            // The substitution group lets the extension element appear wherever the group's object
            // element is allowed; matching is case-insensitive and an unknown group falls back to
            // referenceObject.
            switch (baseGroupName.ToLower())
            {
                case "referencetransaction":
                    groupRef = "referenceObject";
                    break;
                case "warehousetransaction":
                    groupRef = "warehouseObject";
                    break;
                case "entitytransaction":
                    groupRef = "entityObject";
                    break;
                default:
                    groupRef = "referenceObject";
                    break;
            }

            sb.AppendFormat("<xsd:element name=\"{0}\" type=\"{1}\" substitutionGroup=\"{2}\"/>{3}", extName, composedGroupName, groupRef, Environment.NewLine);
            sb.AppendFormat("<xsd:complexType name=\"{0}CustomExtension\">{1}", composedGroupName, Environment.NewLine);
            sb.AppendLine("<xsd:sequence>");
            sb.AppendFormat("<xsd:element name=\"{0}Ext\" type=\"{1}Ext\" minOccurs=\"1\"/>{2}", extName, composedGroupName, Environment.NewLine);
            sb.AppendLine("</xsd:sequence>");
            sb.AppendLine("</xsd:complexType>");
            sb.AppendFormat("<xsd:complexType name=\"{0}Ext\">{1}", composedGroupName, Environment.NewLine);
            sb.AppendLine("<xsd:sequence>");
            // listGroups is raw text built above; the group definitions collected in retVal follow
            // after all complex types.
            sb.Append(listGroups);
            sb.AppendLine("</xsd:sequence>");
            sb.AppendLine("</xsd:complexType>");
            sb.Append(retVal.ToString());

            return sb.ToString();
        }

        /// <summary>
        /// Generate content for extracted data
        /// </summary>
        /// <param name="data"></param>
        /// <param name="extName"></param>
        /// <param name="baseGroupName"></param>
        /// <param name="baseElementName"></param>
        /// <returns></returns>
        static public string GetExtContent(List<List<DataCell>> data, string extName, string baseGroupName, string baseElementName)
        {
            List<string> dbItems = new List<string>();
            List<XSDMappingInfo> mapInfo = new List<XSDMappingInfo>();

            // Both outputs come from the same reduced lists: distinct tables in first-seen order
            // and one entry per usable row.
            BuildMappingParams(data, ref dbItems, ref mapInfo);

            // if Warehouse....
            if (IsWarehouseType(baseGroupName))
            {
                return GetContentForWarehouse(dbItems, mapInfo, baseElementName, extName, baseGroupName);
            }
            else
            {
                return GetMapping(dbItems, mapInfo, extName);
            }
        }

        /// <summary>
        /// Build mapping line for extension
        /// </summary>
        /// <param name="dbItems"></param>
        /// <param name="mapInfo"></param>
        /// <param name="extName"></param>
        /// <returns></returns>
        static private string GetMapping(List<string> dbItems, List<XSDMappingInfo> mapInfo, string extName)
        {
            StringBuilder sb = new StringBuilder();

            // Line format is {ext}Ext|table|name!type!map;...|next table|... Example: extName
            // myPos, rows Fee (F, POS.FEE) and Side (S, TRD.SIDE) give
            // myPosExt|POS|Fee!F!POS.FEE;TRD|Side!S!TRD.SIDE; and a newline.
            sb.Append(extName + "Ext|");

            foreach (string item in dbItems)
            {
                sb.Append(item + "|");
                string key = item + ".";

                foreach (var info in mapInfo)
                {
                    // The trailing dot in the key keeps table POS from taking entries that map to
                    // POSX.COL.
                    if (info.nodeMap.StartsWith(key))
                    {
                        sb.AppendFormat("{0}!{1}!{2};", info.nodeName, info.nodeType, info.nodeMap);
                    }
                }
            }

            sb.AppendLine();

            return sb.ToString();
        }

        /// <summary>
        /// Writes one REQUEST per table, each with the base element's constant parameters and then
        /// one P per mapped field of that table; with no tables the result is empty and the base
        /// element is never checked.
        /// </summary>
        static private string GetContentForWarehouse(List<string> dbItems, List<XSDMappingInfo> mapInfo, string baseElementName, string extName, string baseGroupName)
        {
            StringBuilder sb = new StringBuilder();

            foreach (string table in dbItems)
            {
                sb.AppendLine("<REQUEST>");
                sb.AppendLine("<MSG_TYPE>adhoc</MSG_TYPE>");
                sb.AppendLine("<SUB_MSG_TYPE>" + table + "</SUB_MSG_TYPE>");
                sb.AppendLine("<INPUT_PAR>");

                // Chosen again for every table although it depends only on the base element; an
                // unknown base element throws instead of producing a request without constant
                // parameters.
                switch (baseElementName.ToLower())
                {
                    case "warehouseperformance":
                        sb.AppendLine(GetConstParamsForWarehousePerf());
                        break;
                    case "warehousenav":
                    case "warehousecashflowprojection":
                    case "warehouseglbalances":
                    case "warehousecashactivity":
                        sb.AppendLine(GetConstParamsForWarehouseNav());
                        break;
                    case "warehouseposition":
                    case "warehousetrade":
                    case "warehouseopenlot":
                    case "warehousecloselot":
                        sb.AppendLine(GetConstParamsForWarehousePos(baseElementName.ToLower()));
                        break;
                    case "warehousebrokertradequote":
                        sb.AppendLine(GetConstParamsForWarehouseTrade());
                        break;
                    default:
                        throw new Exception("Unsupported warehouse object " + baseElementName);
                }

                string key = table + ".";

                foreach (var info in mapInfo)
                {
                    if (info.nodeMap.StartsWith(key))
                    {
                        // The field's P is written only when the source element has non-blank
                        // text, so an empty value sends no parameter.
                        sb.AppendFormat("<xsl:if test=\"normalize-space(welrilor:{0}) !=''\">{1}", info.nodeName, Environment.NewLine);
                        // The parameter name is the map with the table prefix removed, so
                        // POS.FEE_AMT gives n=FEE_AMT, and t carries S, F or D from
                        // BuildMappingParams.
                        sb.AppendFormat("<P n=\"{0}\" t=\"{1}\" ><xsl:value-of select=\"welrilor:{2}\" /></P>{3}", info.nodeMap.Replace(key, ""), info.nodeType, info.nodeName, Environment.NewLine);
                        sb.AppendLine("</xsl:if>");
                    }
                }
                sb.AppendLine("</INPUT_PAR>");

                sb.AppendLine("</REQUEST>");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Wrap XSD content into xpanel element
        /// </summary>
        /// <param name="extName"></param>
        /// <param name="baseGroupName"></param>
        /// <param name="baseElementName"></param>
        /// <param name="xsdContent"></param>
        /// <returns></returns>
        static public string GetXPanelXSDContent(string extName, string baseGroupName, string baseElementName, string xsdContent)
        {
            string result = "";
            // Attribute values are inserted as given; the wrapper declares the xsd prefix so the
            // fragment's xsd: names are in scope when the whole text is parsed.
            result += "<xpanel xmlns:xsd=\"http\" extElement=\"" + extName + "\" baseElement=\"" + baseElementName + "\" baseGroup=\"" + baseGroupName + "\">";
            result += xsdContent;
            result += "</xpanel>";
            return result;
        }

        /// <summary>
        /// Build element name for XSD
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        static public string GetWelriLorNameForXSD(string name)
        {
            if (string.IsNullOrEmpty(name)) return "";

            // Removes every space and uppercases only the first letter, so trade date becomes
            // Tradedate.
            string retVal = name.Replace(" ", "");
            retVal = retVal[0].ToString().ToUpper() + retVal.Substring(1);

            return retVal;
        }

        /// <summary>
        /// Method for generate new file content
        /// </summary>
        /// <param name="fileData"></param>
        /// <returns></returns>
        static private string WrapFileDataForWareHouse(string fileData)
        {
            // This supplies the xsl and welrilor namespace declarations that every generated
            // template relies on.
            return "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\" xmlns:welrilor=\"http://www.elderen.com/2011/WelriLor-2-0\" exclude-result-prefixes=\"welrilor\">\n<xsl:output indent=\"yes\" />" + fileData + "</xsl:stylesheet>";
        }

        /// <summary>
        /// Check xsd group element 
        /// </summary>
        /// <param name="baseGroupName"></param>
        /// <returns></returns>
        static public bool IsWarehouseType(string baseGroupName)
        {
            // Case-insensitive; only warehousetransaction counts, so null, empty and every other
            // group name give false.
            if (string.IsNullOrEmpty(baseGroupName)) return false;

            if (baseGroupName.ToLower() == "warehousetransaction") return true;

            return false;
        }


        /// <summary>
        /// Get list of db items and db info
        /// </summary>
        /// <param name="data"></param>
        /// <param name="dbItems"></param>
        /// <param name="mapInfo"></param>
        static private void BuildMappingParams(List<List<DataCell>> data, ref List<string> dbItems, ref List<XSDMappingInfo> mapInfo)
        {
            // dbItems gets each distinct table once in first-seen order, mapInfo one entry per
            // usable row in row order. A row is skipped when it is null, when its first cell has
            // no Tag or no text, or when its second cell has no map.
            for (int i = 0; i < data.Count; i++)
            {
                List<DataCell> row = data[i];

                if (row == null) continue;

                if (row[0].Tag == null) continue;

                string nodeMap = row[1].Text;
                string nodeName = row[0].Text;
                string nodeType = "S";

                if (string.IsNullOrEmpty(nodeName)) continue;

                // if type is decimal
                if ((string)row[0].Tag == "decimal") nodeType = "F";
                // Any other Tag, string included, stays S, so F, D and S are the only type codes
                // produced.
                if ((string)row[0].Tag == "date") nodeType = "D";

                if (!string.IsNullOrEmpty(nodeMap))
                {
                    // if has expression then remove it
                    if (nodeMap.IndexOf('.') > 0) nodeMap = nodeMap.Substring(0, nodeMap.LastIndexOf('.'));

                    if (!dbItems.Contains(nodeMap)) dbItems.Add(nodeMap);

                    // The entry keeps the full map text, not the table; GetMapping,
                    // GetContentForWarehouse and the include generators split it again.
                    mapInfo.Add(new XSDMappingInfo { nodeName = nodeName, nodeType = nodeType, nodeMap = row[1].Text });
                }
            }
        }

        /// <summary>
        /// Appends an xsl:choose to the caller's builder, reading args as pairs of test and select
        /// and ignoring an odd last argument; the otherwise branch appears only for a non-empty
        /// defValue. Example: args (a, b, c, d) give two when branches, a selecting b and c
        /// selecting d.
        /// </summary>
        static private void chooseStatement(ref StringBuilder sb, string defValue, params string[] args)
        {
            sb.Append("<xsl:choose>");

            for (int i = 0; i < args.Length - 1; i += 2)
            {
                string expression = args[i];
                string nodeName = args[i + 1];

                sb.AppendFormat("<xsl:when test=\"{0}\">", expression);
                sb.AppendFormat("<xsl:value-of select=\"{0}\" />", nodeName);
                sb.AppendFormat("</xsl:when>");
            }

            if (!string.IsNullOrEmpty(defValue))
            {
                sb.AppendFormat("<xsl:otherwise>");
                sb.AppendFormat("<xsl:value-of select=\"{0}\"/>", defValue);
                sb.AppendFormat("</xsl:otherwise>");
            }

            sb.Append("</xsl:choose>");
        }

        /// <summary>
        /// Writes the two parameters for cross-reference slot xrefNum: in_x_id_N takes the
        /// document's own idField when it is non-empty, otherwise the xrefIdentifiers/xIdN id;
        /// in_x_id_type_N takes typeField in the first case, otherwise that entry's xIdType. With
        /// neither present both stay empty, since no default is passed.
        /// </summary>
        static private void xref_id(ref StringBuilder sb, int xrefNum, string idField, string typeField)
        {
            sb.AppendFormat("<P n=\"in_x_id_{0}\">", xrefNum.ToString());

            chooseStatement(
                    ref sb
                    , null
                    , "string-length(../../welrilor:" + idField + ") &gt; 0", "../../welrilor:" + idField
                    , "string-length(../../welrilor:xrefIdentifiers/welrilor:xId" + xrefNum.ToString() + "/welrilor:xId) &gt; 0", "../../welrilor:xrefIdentifiers/welrilor:xId" + xrefNum.ToString() + "/welrilor:xId"

            );
            sb.AppendLine("</P>");

            sb.AppendFormat("<P n=\"in_x_id_type_{0}\">", xrefNum.ToString());

            chooseStatement(
                     ref sb
                     , null
                     , "string-length(../../welrilor:" + idField + ") &gt; 0", typeField
                    , "string-length(../../welrilor:xrefIdentifiers/welrilor:xId" + xrefNum.ToString() + "/welrilor:xId) &gt; 0", "../../welrilor:xrefIdentifiers/welrilor:xId" + xrefNum.ToString() + "/welrilor:xIdType"

            );

            sb.AppendLine("</P>");
        }

        /// <summary>
        /// Method for Warehouse
        /// </summary>
        /// <returns></returns>
        static private string GetConstParamsForWarehouse()
        {
            // Builds constant parameters for a generic warehouse request, all read two levels
            // above the extension element: source name, entity id, ten cross-reference slots and
            // several single fields.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<P n=\"in_short_desc\"><xsl:value-of select=\"../../welrilor:sourceName\" /></P>");
            sb.AppendLine("<P n=\"in_entity_id\"><xsl:value-of select=\"../../welrilor:entityId\" /></P>");

            // Slot 1 takes its type from the document's primaryAssetType; slots 2 to 10 use quoted
            // XPath string literals as fixed type codes.
            xref_id(ref sb, 1, "primaryAssetId", "../../welrilor:primaryAssetType");
            xref_id(ref sb, 2, "ticker", "'TICKER'");
            xref_id(ref sb, 3, "cusip", "'CUSIP'");
            xref_id(ref sb, 4, "isin", "'ISIN'");
            xref_id(ref sb, 5, "sedol", "'SEDOL'");
            xref_id(ref sb, 6, "bloombergId", "'BLOOMBERGID'");
            xref_id(ref sb, 7, "sicovmId", "'SICOVMID'");
            xref_id(ref sb, 8, "valorenId", "'VALORENID'");
            xref_id(ref sb, 9, "cedel", "'CEDEL'");
            xref_id(ref sb, 10, "cinsId", "'CINSID'");

            // The exchange code is read from slot 10 only.
            sb.AppendLine("<P n=\"in_xref_exchange\"><xsl:value-of select=\"../../welrilor:xrefIdentifiers/welrilor:xId10/welrilor:xExchangeCode\" /></P>");
            sb.AppendLine("<P n=\"in_sm_inactive_flag\"><xsl:value-of select=\"../../welrilor:smInactiveFlag\" /></P>");
            // translate removes every dash, so a yyyy-mm-dd value is sent as yyyymmdd.
            sb.AppendLine("<P n=\"in_effective_date\"><xsl:value-of select=\"translate(../../welrilor:effectiveDate, '-', '')\" /></P>");
            sb.AppendLine("<P n=\"in_master_ticket_number\"><xsl:value-of select=\"../../welrilor:masterTicketNumber\" /></P>");
            sb.AppendLine("<P n=\"in_security_alias\"><xsl:value-of select=\"../../welrilor:securityAlias\" /></P>");
            sb.AppendLine("<P n=\"in_local_currency\"><xsl:value-of select=\"../../welrilor:localCurrency\" /></P>");
            sb.AppendLine("<P n=\"in_update_switch\"><xsl:value-of select=\"../../welrilor:updateSwitch\" /></P>");
            return sb.ToString();
        }

        static private string GetConstParamsForWarehouseNav()
        {
            // NAV, cash flow projection, GL balances and cash activity requests carry only entity,
            // effective date and source name, the last as in_src_intfc_desc.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<P n=\"in_entity_id\"><xsl:value-of select=\"../../welrilor:entityId\" /></P>");
            sb.AppendLine("<P n=\"in_effective_date\"><xsl:value-of select=\"translate(../../welrilor:effectiveDate, '-', '')\" /></P>");
            sb.AppendLine("<P n=\"in_src_intfc_desc\"><xsl:value-of select=\"../../welrilor:sourceName\" /></P>");
            return sb.ToString();
        }

        static private string GetConstParamsForWarehousePos(string type)
        {
            StringBuilder sb = new StringBuilder();

            // Position and open lot declare varXrefSection, the same cases for which the
            // stylesheet code passes it on with with-param.
            if (type == "warehouseposition" || type == "warehouseopenlot")
                sb.AppendLine("<xsl:param name=\"varXrefSection\" />");

            // When entityId is blank, the entity falls back to the part of the header's batchKey
            // before the first ^, three levels up; without a ^ that fallback is empty.
            sb.AppendLine("<P n=\"in_entity_id\"><xsl:choose>\n<xsl:when test=\"normalize-space(../../welrilor:entityId) !=''\">\n<xsl:value-of select=\"../../welrilor:entityId\" />\n</xsl:when>\n<xsl:otherwise><xsl:value-of select=\"substring-before(../../../welrilor:header/welrilor:batchKey,'^')\" /></xsl:otherwise>\n</xsl:choose></P>");



            sb.AppendLine("<P n=\"in_effective_date\"><xsl:value-of select=\"translate(../../welrilor:effectiveDate, '-', '')\" /></P>");
            sb.AppendLine("<P n=\"in_src_intfc_desc\"><xsl:value-of select=\"../../welrilor:sourceName\" /></P>");

            if (type == "warehouseposition" || type == "warehouseopenlot")
            {
                // copy-of inserts the passed-in cross-reference section whole, instead of per-slot
                // xref parameters.
                sb.AppendLine("<xsl:copy-of select=\"$varXrefSection\" />");
                sb.AppendLine("<P n=\"in_long_short_ind\"><xsl:value-of select=\"../../welrilor:longShortIndicator\" /></P>");

                // Only open lot adds the master ticket number.
                if (type == "warehouseopenlot")
                    sb.AppendLine("<P n=\"in_master_ticket_number\"><xsl:value-of select=\"../../welrilor:masterTicketNumber\" /></P>");
            }
            return sb.ToString();
        }

        static private string GetConstParamsForWarehousePerf()
        {
            StringBuilder sb = new StringBuilder();
            // Performance also declares varXrefSection, matching warehousePerformance_EXT in the
            // stylesheet code.
            sb.AppendLine("<xsl:param name=\"varXrefSection\" />");

            sb.AppendLine("<P n=\"in_entity_id\"><xsl:value-of select=\"../../welrilor:entityId\" /></P>");
            // Performance takes its effective date from endDate, not effectiveDate, with dashes
            // removed.
            sb.AppendLine("<P n=\"in_effective_date\"><xsl:value-of select=\"translate(../../welrilor:endDate, '-', '')\" /></P>");
            sb.AppendLine("<P n=\"in_src_intfc_desc\"><xsl:value-of select=\"../../welrilor:sourceName\" /></P>");

            sb.AppendLine("<xsl:copy-of select=\"$varXrefSection\" />");
            sb.AppendLine("<P n=\"in_perf_freq_code\"><xsl:value-of select=\"../../welrilor:perfFreqCode\" /></P>");
            sb.AppendLine("<P n=\"in_dictionary_name\"><xsl:value-of select=\"../../welrilor:dictionaryName\" /></P>");
            return sb.ToString();
        }

        static private string GetConstParamsForWarehouseTrade()
        {
            StringBuilder sb = new StringBuilder();
            // Broker trade quote requests carry only the trade id.
            sb.AppendLine("<P n=\"in_trade_id\"><xsl:value-of select=\"../../welrilor:tradeId\" /></P>");
            return sb.ToString();
        }

        /// <summary>
        /// Returns three files for one base element, in the order plain include, streaming include,
        /// config file; all come from the same reduced lists and none is written here.
        /// </summary>
        static public List<FileInfo> GetExtractIncludeList(List<List<DataCell>> data, string extName, string baseElementName)
        {
            List<FileInfo> returnList = new List<FileInfo>();

            List<string> dbItems = new List<string>();
            List<XSDMappingInfo> mapInfo = new List<XSDMappingInfo>();

            BuildMappingParams(data, ref dbItems, ref mapInfo);

            returnList.Add(GetIncludeData(dbItems, mapInfo, extName, baseElementName, "OLD"));
            returnList.Add(GetIncludeData(dbItems, mapInfo, extName, baseElementName, "NEW"));
            returnList.Add(GetIncludeData(dbItems, mapInfo, extName, baseElementName, "CONFIG"));
            return returnList;
        }

        static private FileInfo GetIncludeData(List<string> dbItems, List<XSDMappingInfo> mapInfo1, string extName, string baseElementName, string includeFileName = "OLD")
        {
            // Example: WarehousePosition gives warehouseposition.inc,
            // warehouseposition_streaming.inc and warehouseposition_config.inc after
            // Config.PATH_TO_INCLUDE; any kind other than OLD or NEW is treated as the config
            // file.
            string pathTofile = Config.PATH_TO_INCLUDE + (
                includeFileName.Equals("OLD") ? baseElementName.ToLower() :
                includeFileName.Equals("NEW") ? baseElementName.ToLower() + "_streaming" :
                baseElementName.ToLower() + "_config"
                ) + ".inc";

            if (includeFileName.Equals("OLD")) return GenerateOldIncludeData(dbItems, mapInfo1, extName, pathTofile);
            else if (includeFileName.Equals("NEW")) return GenerateNewIncludeData(dbItems, mapInfo1, extName, pathTofile);
            else return GenerateIncludeConfig(pathTofile);
        }
        /// <summary>
        /// Stream ext.inc file
        /// </summary>
        /// <param name="dbItems"></param>
        /// <param name="mapInfo1"></param>
        /// <param name="extName"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        static private FileInfo GenerateNewIncludeData(List<string> dbItems, List<XSDMappingInfo> mapInfo1, string extName, string fileName)
        {
            int pos = 0;
            StringBuilder sb = new StringBuilder();
            // The first table only names the comment markers, but an empty dbItems throws here, so
            // at least one mapped row is needed.
            sb.AppendLine(string.Format("<!-- Extension model for '{0}' extension -->", dbItems[0]));
            // The &quot; placeholders are turned into real quotes when FileData is built.
            sb.AppendFormat("\t<OUTPUT XMLTAG=&quot;customExtensions&quot;> {0}", Environment.NewLine);
            sb.AppendFormat("\t\t<OUTPUT XMLTAG=&quot;{0}&quot;> {1}", extName + "Ext", Environment.NewLine);

            foreach (var info in mapInfo1)
            {
                pos++;
                // The column is the map's last segment in upper case, so POS.fee_amt gives FEE_AMT
                // and the variable EXTNS_FEE_AMT.
                string colName = info.nodeMap.Substring(info.nodeMap.LastIndexOf(".") + 1).ToUpper();

                // Names of 25 characters or more are cut to 23 and given the entry's 1-based
                // position, so a 30-character column at position 3 becomes 23 characters plus 3;
                // the plain include uses the same rule and order, so both name the same variable.
                if (colName.Length >= 25) colName = colName.Substring(0, 23) + pos;

                // Dates get an EXPRESSION of nested SubString calls up to Find of a space and of a
                // T over the variable, instead of the plain VAR used for other types.
                if (info.nodeType == "D")
                    sb.AppendFormat("\t\t\t<OUTPUT EXPRESSION=&quot;SubString( SubString( |EXTNS_{0}|,0,Find( |EXTNS_{0}|, ' ' )),0,Find( |EXTNS_{0}|, 'T' ))&quot; XMLTAG=&quot;{1}&quot;  /> {2}", colName, info.nodeName, Environment.NewLine);
                else
                    sb.AppendFormat("\t\t\t<OUTPUT VAR=&quot;EXTNS_{0}&quot; XMLTAG=&quot;{1}&quot;  />{2}", colName, info.nodeName, Environment.NewLine);
            }

            sb.AppendFormat("\t\t</OUTPUT> {0}", Environment.NewLine);
            sb.AppendFormat("\t</OUTPUT> {0}", Environment.NewLine);
            sb.AppendLine(string.Format("<!-- END: Extension model for '{0}' extension -->", dbItems[0]));
            // The &quot; placeholders become real quotes here, while other entities such as &gt;
            // stay as written.
            return new FileInfo() { FileData = sb.ToString().Replace("&quot;", "\""), FileName = fileName };
        }

        /// <summary>
        /// Build old ext.inc file
        /// </summary>
        /// <param name="dbItems"></param>
        /// <param name="mapInfo1"></param>
        /// <param name="extName"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        static private FileInfo GenerateOldIncludeData(List<string> dbItems, List<XSDMappingInfo> mapInfo1, string extName, string fileName)
        {
            // TAG numbers start at 20001, because the counter is raised before each use, one per
            // mapping entry.
            int startValue = 20000;
            int pos = 0;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("<!-- Extension model for '{0}' extension -->", dbItems[0]));
            // Paths containing smf in any case get EXECUTEON="START" on every column; other paths
            // leave that slot empty.
            string execOn = fileName.ToLower().Contains("smf") ? "EXECUTEON=\"START\"" : "";
            foreach (var info in mapInfo1)
            {
                startValue++;
                pos++;
                string colName = info.nodeMap.Substring(info.nodeMap.LastIndexOf(".") + 1).ToUpper();

                if (colName.Length >= 25) colName = colName.Substring(0, 23) + pos;

                // Argument order differs from the text: {0} tag, {1} field, {2} {ext}Ext, {3}
                // execOn, {4} newline, {5} column. XMLPATH customExtensions\{ext}Ext\{field}
                // follows the customExtensions and {ext}Ext nesting in the XSD.
                if (info.nodeType == "D")
                    sb.AppendFormat("\t\t<COL TAG=&quot;{0}&quot; EXPRESSION=&quot;SubString( SubString( |EXTNS_{5}|,0,Find( |EXTNS_{5}|, \' \' )),0,Find( |EXTNS_{5}|, \'T\' ))&quot; XMLPATH=&quot;customExtensions\\{2}\\{1}&quot; ELEMENTTYPE=&quot;XMLNode&quot; {3}/>{4}", startValue, info.nodeName, extName + "Ext", execOn, Environment.NewLine, colName);
                else
                    sb.AppendFormat("\t\t<COL TAG=&quot;{0}&quot; EXPRESSION=&quot;|EXTNS_{5}|&quot; XMLPATH=&quot;customExtensions\\{2}\\{1}&quot; ELEMENTTYPE=&quot;XMLNode&quot; {3}/>{4}", startValue, info.nodeName, extName + "Ext", execOn, Environment.NewLine, colName);
            }
            sb.AppendLine(string.Format("<!-- END: Extension model for '{0}' extension -->", dbItems[0]));
            return new FileInfo() { FileData = sb.ToString().Replace("&quot;", "\""), FileName = fileName };
        }

        /// <summary>
        /// Add new  ext.config file
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        static private FileInfo GenerateIncludeConfig(string fileName)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<CODE>");
            // The config include holds only this fixed CODE block; its &gt; stays escaped because
            // only &quot; is replaced.
            sb.AppendLine("\t:varEscapeExtExtract: := iif(StringLength(:EscapeExtensionExtract:)&gt;0, :EscapeExtensionExtract:, 'N');");
            sb.AppendLine("</CODE>");
            return new FileInfo() { FileData = sb.ToString().Replace("&quot;", "\""), FileName = fileName };

        }

        static private string RemoveOldIncludeData(List<string> dbItems, string fileData, string extName)
        {
            // Lines are removed only when the whole text mentions extName after its first
            // character. Each line that mentions extName or the first table after its first
            // character is then dropped, and i steps back so the line moving into that slot is
            // checked too. A match at the very start of a line does not count.
            List<string> sb = fileData.Split(new char[] { '\n' }).ToList();
            if (fileData.IndexOf(extName) > 0)
            {
                for (int i = 0; i < sb.Count; i++)
                    if (sb[i].IndexOf(extName) > 0 || sb[i].IndexOf(dbItems[0]) > 0)
                    {
                        sb.RemoveAt(i);
                        i--;
                    }


            }
            // Rejoined with \n, the separator it was split on, so any \r characters stay where
            // they were.
            return string.Join("\n", sb);

        }
    }
}
