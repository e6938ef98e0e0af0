/*
 * Merges package XML documents from a folder, from in-memory strings or from a zip archive into
 * one package document. It also produces an empty package from a template and a CSV summary of
 * packages. Each Parse method walks every source document once for each name in PackageTypes and
 * hands the matches to SetChilds, which appends them to section elements held in fields.
 * BuildPackage then puts those sections under the package root in a fixed order and stores a copy
 * with duplicate siblings removed. Sections keep growing across Parse calls on one instance, so
 * several sources can be merged before a build. Parse errors are swallowed, leaving package unset
 * or as last built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Linq;
using Ionic.Zip;
using System.Linq;
using System.Xml;
using System.Data;

namespace SolmeNex.Export
{
    public static class PackageUtils
    {
        /// <summary>
        /// Each name is looked up with Descendants in every source document and then routed by
        /// SetChilds; a name added here also needs a case in SetChilds, or its matches are
        /// collected and then dropped.
        /// </summary>
        public static readonly string[] PackageTypes = { "ruleset","schedulerule","package","rule","panel",
                                                "overlay","profile","lookup","other","datafile",
                                                "includefile","autoincludefile","xsltfile","xsdfile","preprocessing_tool"};

        public static readonly string[] PackageIgnoreList = { "/tpe/dynamic/msgcenter/welrilor-2-0_cm/out/tagvalue/workflow_restart.xml",
                                                     "/tpe/dynamic/msgcenter/welrilor-2-0_cm/out/tagvalue/workflow_restart.rsf",
                                                     "/tpe/dynamic/msgcenter/welrilor-2-0_cm/schedule/workflow_restart.sch"
                                                    };
    }

    /// <summary>
    /// Основной класс для работы с пакетами
    /// </summary>
    public class PackageBuilder
    {
        /// <summary>
        /// Column order for Packages2CSV: each entry becomes one CSV column filled from the first
        /// fld element whose name attribute equals it, in this order.
        /// </summary>
        public static readonly string[] PackageParameters = { "Msg Stream Id", "Msg Stream Title", "Delivery Method",
        "Delivery Format","Stream Direction","Ruleset Dir","Ruleset File","Stream Parameters","Priority",
        "Processing Rate","Split Type","Split Rule","Schedule Rule","Validation Rule","Validation Rule",
        "Stream Status","Stream Category 1","Stream Category 2","Stream Category 3","Interface Type","Rule Storage",
        "Visibleonly","Update Date","Update Source","Schedule Type"
        };

        /// <summary>
        /// Result of the last BuildPackage, null before then; it is built from fresh copies, so
        /// later changes to the section fields do not reach it.
        /// </summary>
        private XDocument _package;
        public XDocument package { get { return _package; } }

        #region PACK Attributes
        /// <summary>
        /// Root of the built package; the constructor overwrites name and skip-stream-path, and
        /// BuildPackage appends the section elements below beneath it.
        /// </summary>
        private XElement _packageNode = new XElement("package", new XAttribute("name", ""),
                                         new XAttribute("shared", "1"),
                                         new XAttribute("skip-stream-path", "1"));
        /// <summary>
        /// Section elements filled by SetChilds; each keeps all children added since the instance
        /// was created, across every Parse call.
        /// </summary>
        private XElement _packageDescNode = new XElement("description");
        /// <summary>
        /// Receives the rebuilt package entries, each holding only a name as text.
        /// </summary>
        private XElement _packageIncludes = new XElement("include");
        /// <summary>
        /// Holds both ruleset and schedulerule elements, since SetChilds sends both here.
        /// </summary>
        private XElement _packageRulesets = new XElement("main_info");
        private XElement _packageRules = new XElement("rules");
        private XElement _packagePanels = new XElement("panels");
        private XElement _packageOverlays = new XElement("overlays");
        private XElement _packageProfiles = new XElement("profiles");
        private XElement _packageLookups = new XElement("lookups");
        private XElement _packageOthers = new XElement("others");
        private XElement _packageDatafiles = new XElement("datafiles");
        private XElement _packageIncludefiles = new XElement("includefiles");
        private XElement _packageAutoincludefiles = new XElement("autoincludefiles");
        private XElement _packageXsltfiles = new XElement("xsltfiles");
        private XElement _packageXsdfiles = new XElement("xsdfiles");
        private XElement _packagePreprocessingTools = new XElement("preprocessing_tools");
        #endregion


        /// <summary>
        /// skipStreamPath is stored as "1" or "0"; ParseFromDataStrings can overwrite it later.
        /// </summary>
        public PackageBuilder(string packageName, bool skipStreamPath = true)
        {
            _packageNode.Attribute("name").Value = packageName;
            _packageNode.Attribute("skip-stream-path").Value = skipStreamPath ? "1" : "0";
        }

        /// <summary>
        /// Fixed empty-package template read only by CreateEmptyPkg; its datafiles element is the
        /// one filled with entries, and the rest is returned as written.
        /// </summary>
        private string emptyPkg = "<package name=\"eagle_iws_service_data_empty\" skip-stream-path=\"1\"><description></description><include /><main_info><stream><fld name=\"Msg Stream Id\">-666</fld><fld name=\"Msg Stream Title\">eagle_iws_service_data_empty</fld><fld name=\"Delivery Method\">FILE</fld><fld name=\"Delivery Format\">STAR</fld><fld name=\"Stream Direction\">I</fld><fld name=\"Ruleset Dir\">brilelin</fld><fld name=\"Ruleset File\">csv-0.rsf</fld><fld name=\"Stream Parameters\">&lt;PARAMETERS&gt;&lt;delivery_folder&gt;&lt;/delivery_folder&gt;&lt;write_to_file&gt;&lt;/write_to_file&gt;&lt;max_concurrently_processing_files&gt;&lt;/max_concurrently_processing_files&gt;&lt;databaseupdatelevel&gt;All information&lt;/databaseupdatelevel&gt;&lt;failure_tolerance&gt;20&lt;/failure_tolerance&gt;&lt;executeon&gt;OnData&lt;/executeon&gt;&lt;/PARAMETERS&gt;</fld><fld name=\"Priority\">0</fld><fld name=\"Processing Rate\">1</fld><fld name=\"App Id\">26704</fld><fld name=\"Split Type\">0</fld><fld name=\"Split Rule\"></fld><fld name=\"Instance Name\">pkghost.example 26704</fld><fld name=\"Schedule Rule\"></fld><fld name=\"Validation Rule\"></fld><fld name=\"Stream Status\"></fld><fld name=\"Stream Category 1\">BRILELIN</fld><fld name=\"Stream Category 2\"></fld><fld name=\"Stream Category 3\"></fld><fld name=\"Interface Type\"></fld><fld name=\"Rule Storage\"></fld><fld name=\"Visibleonly\"></fld><fld name=\"Update Date\">20140408154700</fld><fld name=\"Update Source\">IWS</fld><fld name=\"Schedule Type\">MC</fld><fld name=\"Event Log Level\">All information</fld><fld name=\"Failure Tolerance\">20</fld><fld name=\"Polling Type\">OnData</fld></stream><ruleset linkTo=\"eagle_iws_service_data_empty\">/tpe/dynamic/msgcenter/brilelin/csv-0.rsf</ruleset></main_info><rules/><panels /><overlays /><profiles /><lookups /><others /><datafiles></datafiles><includefiles/><autoincludefiles /><xsltfiles /><xsdfiles /><preprocessing_tools /></package>";
        /// <summary>
        /// Попытка создания пустого пакета
        /// </summary>
        /// <param name="files">Список файлов</param>
        /// <param name="name">Наименование пакета</param>
        /// <returns></returns>
        public KeyValuePair<string, string> CreateEmptyPkg(Dictionary<string, string> files, bool skipStreamPath = true, string name = "")
        {
            // Any failure, including a null files dictionary, returns a pair of empty strings
            // instead of throwing.
            try
            {
                var datafiles = new List<XElement>();
                // Only the keys are used and the values are ignored; an empty dictionary leaves
                // datafiles empty. Example: key a.csv becomes a datafile element with text a.csv
                // and the fixed parentitemname attribute.
                foreach (string str in files.Keys)
                {
                    XElement dataFile = new XElement("datafile", new XAttribute("parentitemname", "brilelin/csv-0.rsf"));
                    dataFile.Value = str;
                    datafiles.Add(dataFile);
                }

                // Parsed anew on each call, so the template string itself is never changed.
                var pkg = XDocument.Parse(emptyPkg);
                pkg.Root.Attribute("skip-stream-path").Value = skipStreamPath ? "1" : "0";

                var nodeDatafiles = pkg.Descendants("datafiles").FirstOrDefault();
                if (nodeDatafiles != null)
                {
                    nodeDatafiles.Add(datafiles);
                }

                // name only labels the returned pair; the XML keeps the template's own package
                // name. A null or empty name falls back to the default file name.
                var streamPackageName = (string.IsNullOrEmpty(name)) ? "eagle_iws_service_data_empty.pkg" : name;

                return new KeyValuePair<string, string>(streamPackageName, pkg.ToString());
            }
            catch
            {
                return new KeyValuePair<string, string>("", "");
            }
        }

        /// <summary>
        /// Попытка сборки пакета из папки
        /// </summary>
        /// <param name="path">Путь к папке с файлами пакетов</param>
        public void ParseFromLocalPath(string path)
        {
            // A failure on any file stops the loop and skips BuildPackage, but elements already
            // handed to SetChilds stay in the section fields.
            try
            {
                // Top-level files only, no subfolders; each file must be well-formed XML or the
                // whole call ends.
                var files = Directory.GetFiles(path);
                foreach (var fileName in files.ToArray())
                {
                    XDocument pkg = XDocument.Load(fileName);

                    // Descendants also matches the document root, so each source's own package
                    // element yields an include entry with that source's name; nested matches
                    // count too, so a rule inside a ruleset lands both in main_info, inside its
                    // ruleset, and in rules.
                    foreach (string pkgType in PackageUtils.PackageTypes)
                    {
                        var nodes = new List<XElement>();
                        var elements = pkg.Descendants(pkgType);
                        if (elements.Count() > 0)
                        {
                            foreach (var el in elements)
                            {
                                // Package elements are replaced by a bare element holding just the
                                // name, so a whole source package is never nested into the include
                                // section.
                                if (pkgType.Equals("package"))
                                {
                                    XElement node = new XElement("package");
                                    // A "package" element without a name attribute contributes
                                    // its text, as in the include entries this builder writes.
                                    node.Value = (string)el.Attribute("name") ?? el.Value;
                                    nodes.Add(node);
                                }
                                else
                                {
                                    // These elements still belong to the source document, so Add
                                    // in SetChilds attaches copies and the source tree is left as
                                    // is.
                                    nodes.Add(el);
                                }
                            }
                        }
                        if (nodes.Count > 0)
                        {
                            SetChilds(pkgType, nodes);
                        }
                    }
                }

                // Built once after all files are read, so deduplication sees the merged sections.
                BuildPackage();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Попытка сборки пакета коллекцией из строк
        /// </summary>
        /// <param name="files"></param>
        public void ParseFromDataStrings(Dictionary<string, string> files, bool skipStreamPath = true)
        {
            // Same collection loop as ParseFromLocalPath, over the dictionary values with keys
            // ignored; a malformed string ends the call without a build.
            try
            {
                foreach (var pkgData in files.Values)
                {
                    XDocument pkg = XDocument.Parse(pkgData);
                    foreach (string pkgType in PackageUtils.PackageTypes)
                    {
                        var nodes = new List<XElement>();
                        var elements = pkg.Descendants(pkgType);
                        if (elements.Count() > 0)
                        {
                            foreach (var el in elements)
                            {
                                if (pkgType.Equals("package"))
                                {
                                    XElement node = new XElement("package");
                                    node.Value = (string)el.Attribute("name") ?? el.Value;
                                    nodes.Add(node);
                                }
                                else
                                {
                                    nodes.Add(el);
                                }
                            }
                        }
                        if (nodes.Count > 0)
                        {
                            SetChilds(pkgType, nodes);
                        }
                    }

                    // The flag given here replaces the constructor's on the built package.
                    var attrSkipStreamPath = _packageNode.Attribute("skip-stream-path");
                    if (attrSkipStreamPath != null)
                    {
                        attrSkipStreamPath.Value = skipStreamPath ? "1" : "0";
                    }
                }
                BuildPackage();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Попытка сборки пакета из zip архива
        /// </summary>
        /// <param name="pathToZip"></param>
        public void ParseFromZip(string pathToZip)
        {
            // Same collection loop over the text of each zip entry; an unreadable archive gives an
            // empty list, so BuildPackage still runs and yields a package whose sections hold only
            // what earlier calls added.
            try
            {
                var data = getZip(pathToZip);

                foreach (var doc in data)
                {
                    XDocument pkg = XDocument.Parse(doc);

                    foreach (string pkgType in PackageUtils.PackageTypes)
                    {
                        var nodes = new List<XElement>();
                        var elements = pkg.Descendants(pkgType);
                        if (elements.Count() > 0)
                        {
                            foreach (var el in elements)
                            {
                                if (pkgType.Equals("package"))
                                {
                                    XElement node = new XElement("package");
                                    node.Value = (string)el.Attribute("name") ?? el.Value;
                                    nodes.Add(node);
                                }
                                else
                                {
                                    nodes.Add(el);
                                }
                            }
                        }
                        if (nodes.Count > 0)
                        {
                            SetChilds(pkgType, nodes);
                        }
                    }
                }

                BuildPackage();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Распаковка zip архива
        /// </summary>
        /// <param name="path">Путь к zip архиву</param>
        /// <returns>Коллекция файлов</returns>
        private List<string> getZip(string path)
        {
            // Entries are collected in archive order; on any error the entries read so far are
            // returned instead of throwing.
            var files = new List<string>();
            try
            {
                using (ZipFile zip = ZipFile.Read(path))
                {
                    zip.ToList().ForEach((entry) =>
                    {
                        using (var stream = new MemoryStream())
                        {
                            entry.Extract(stream);
                            // Extract leaves the position at the end, so without rewinding
                            // ReadToEnd would return an empty string.
                            stream.Seek(0, SeekOrigin.Begin);
                            // Text is decoded with StreamReader's default, UTF-8 unless a
                            // byte-order mark says otherwise.
                            var reader = new StreamReader(stream);
                            var pkgData = reader.ReadToEnd();
                            files.Add(pkgData);
                        }
                    });
                }

                return files;
            }
            catch
            {
                return files;
            }
        }

        /// <summary>
        /// Рекурсивная функция для удаления дубликатов в сборке пакетов
        /// </summary>
        /// <param name="nodes">Список xml-элементов плоской структуры</param>
        /// <returns></returns>
        private IEnumerable<XNode> FilterDuplicates(IEnumerable<XNode> nodes)
        {

            // A node survives only if no earlier sibling in the original tree is deep-equal to it,
            // so the first copy wins. Comparison uses unfiltered subtrees: r with children x,x and
            // a later r with one x differ, so both are kept, the first then reduced to one x.
            // Every node is compared with each earlier sibling.
            foreach (var node in nodes.Where((XNode n) => !n.NodesBeforeSelf().Any((XNode s) => XNode.DeepEquals(n, s))))
            {

                // Each kept node is recreated, so the output shares no nodes with the input.
                switch (node.NodeType)
                {
                    case XmlNodeType.Element:
                        XElement element = node as XElement;
                        if (element != null)
                            yield return new XElement(element.Name, new object[] { element.Attributes(), this.FilterDuplicates(element.Nodes()) });
                        break;
                    case XmlNodeType.Text:
                        yield return new XText(node as XText);
                        break;
                    case XmlNodeType.CDATA:
                        yield return new XCData(node as XCData);
                        break;
                    case XmlNodeType.Comment:
                        yield return new XComment(node as XComment);
                        break;
                    case XmlNodeType.ProcessingInstruction:
                        yield return new XProcessingInstruction(node as XProcessingInstruction);
                        break;
                    // Other node kinds, such as a document type, are left out of the output.
                    default:
                        continue;
                }
            }
        }

        /// <summary>
        /// Построение пакета из xml-элементов
        /// </summary>
        public void BuildPackage()
        {
            // Sections go under the root in this fixed order, which becomes the output order;
            // empty sections stay as empty elements.
            _packageNode.Add(new object[]
            {
                _packageDescNode,
            _packageIncludes,
            _packageRulesets,
            _packageRules,
            _packagePanels,
            _packageOverlays,
            _packageProfiles,
            _packageLookups,
            _packageOthers,
            _packageDatafiles,
            _packageIncludefiles,
            _packageAutoincludefiles,
            _packageXsltfiles,
            _packageXsdfiles,
            _packagePreprocessingTools
            });
            // The first document only wraps the root so its nodes can be enumerated; the
            // deduplicated second one replaces it.
            this._package = new XDocument(new object[] { this._packageNode });
            this._package = new XDocument(new object[]
            {
                this.FilterDuplicates(this.package.Nodes())
            });
        }

        /// <summary>
        /// Установка описания к пакету
        /// </summary>
        /// <param name="name">Описание</param>
        public void SetDescription(string name)
        {
            // Null or empty text is ignored.
            if (!string.IsNullOrEmpty(name))
            {
                // After a build the text goes into the built document, since the description field
                // is no longer part of it; before a build it goes into the field and BuildPackage
                // picks it up.
                if (_package != null)
                {
                    var desc = _package.Descendants("description").FirstOrDefault();
                    if (desc != null)
                    {
                        desc.Value = name;
                    }
                }
                else
                {
                    _packageDescNode.Value = name;
                }
            }
        }

        /// <summary>
        /// Размещение дочерних элементов в корневые теги пакета
        /// </summary>
        /// <param name="type">тип транспортного пакета</param>
        /// <param name="nodes">Список xml-элементов для размещения</param>
        public void SetChilds(string type, List<XElement> nodes)
        {
            // Unknown types fall through without effect; Add appends after existing children, so
            // elements keep the order in which sources were read.
            switch (type)
            {
                case "ruleset":
                    _packageRulesets.Add(nodes);
                    break;
                case "package":
                    _packageIncludes.Add(nodes);
                    break;
                case "rule":
                    _packageRules.Add(nodes);
                    break;
                // schedulerule shares the main_info section with ruleset.
                case "schedulerule":
                    _packageRulesets.Add(nodes);
                    break;
                case "panel":
                    _packagePanels.Add(nodes);
                    break;
                case "overlay":
                    _packageOverlays.Add(nodes);
                    break;
                case "profile":
                    _packageProfiles.Add(nodes);
                    break;
                case "lookup":
                    _packageLookups.Add(nodes);
                    break;
                case "other":
                    _packageOthers.Add(nodes);
                    break;
                case "datafile":
                    _packageDatafiles.Add(nodes);
                    break;
                case "includefile":
                    _packageIncludefiles.Add(nodes);
                    break;
                case "autoincludefile":
                    _packageAutoincludefiles.Add(nodes);
                    break;
                case "xsltfile":
                    _packageXsltfiles.Add(nodes);
                    break;
                case "xsdfile":
                    _packageXsdfiles.Add(nodes);
                    break;
                case "preprocessing_tool":
                    _packagePreprocessingTools.Add(nodes);
                    break;
            }
        }

        /// <summary>
        /// Преобразование списка пакетов в сsv
        /// </summary>
        /// <param name="packages">Список пакетов</param>
        /// <returns>Файл csv в виде строки</returns>
        public static string Packages2CSV(IEnumerable<string> packages)
        {
            // Each package string gives one line; an empty sequence returns an empty string, and a
            // package that is not well-formed XML throws, as nothing here catches.
            StringBuilder csv = new StringBuilder();
            foreach (var package in packages)
            {
                StringBuilder strParams = new StringBuilder();
                XDocument doc = XDocument.Parse(package);
                // All fld elements anywhere in the package, matched by name attribute; when a name
                // repeats, only the first is used.
                var elements = doc.Descendants("fld");
                foreach (var parameter in PackageParameters)
                {
                    var parameterValue = elements.Where(x => x.Attribute("name") != null && x.Attribute("name").Value.Equals(parameter)).FirstOrDefault();
                    if (parameterValue == null)
                    {
                        // A missing field still writes its comma so later columns stay aligned.
                        strParams.Append(",");
                    }
                    else if (parameter.Equals("Stream Parameters"))
                    {
                        strParams.Append(CsvField(parameterValue.Value) + ",");
                        // Replace runs on the whole row built so far, after quoting, so brackets
                        // in earlier columns are rewritten too while later columns keep theirs.
                        // Example: <PARAMETERS> becomes @ltPARAMETERS@gt.
                        strParams.Replace("<", "@lt");
                        strParams.Replace(">", "@gt");
                    }
                    else
                    {
                        strParams.Append(CsvField(parameterValue.Value) + ",");
                    }
                }
                var desc = doc.Descendants("description").FirstOrDefault();
                if (desc != null)
                {
                    // The description is trimmed before quoting; a missing one leaves an empty
                    // column.
                    strParams.Append(CsvField(desc.Value.Trim()) + ",");
                }
                else
                {
                    strParams.Append(",");
                }

                // Final column, written without a trailing comma and 0 when no Create PACE Event
                // field exists; a row thus has one column per PackageParameters entry plus two.
                var isPACE = elements.Where(x => x.Attribute("name") != null && x.Attribute("name").Value.Equals("Create PACE Event")).FirstOrDefault();
                if (isPACE != null)
                {
                    strParams.Append(CsvField(isPACE.Value));
                }
                else
                {
                    strParams.Append("0");
                }

                // AppendLine ends each row with Environment.NewLine.
                csv.AppendLine(strParams.ToString());
            }
            return csv.ToString();
        }

        /// <summary>
        /// Quotes a value only when it contains a comma, quote, CR or LF, doubling inner quotes:
        /// a,"b" becomes "a,""b""". Other values pass unchanged.
        /// </summary>
        private static string CsvField(string value)
        {
            if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
                return value;
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }
}
