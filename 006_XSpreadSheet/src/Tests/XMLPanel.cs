/*
 * Turns an XML document whose elements carry XRW-prefixed attributes into a tree of NodeElement
 * objects, then into a flat list of table rows: one row of six DataCells per element or attribute.
 * getPanel parses the text and reads an object type from header/objectType. getRule and the
 * recursive getNodeElement then build the tree, giving each node a name, type, path, limits,
 * alias, option list and description. For the editor data types, setEditorKinds relabels node
 * types. buildPanel walks the tree depth-first in document order to emit the rows. getPanel sets
 * rootElement, document and the object type before buildPanel reads them, while Aliases
 * accumulates across calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace XSpreadSheet.Tests
{
    public partial class XMLPanel
    {
        /// <summary>
        /// Order matters: getPanel treats Schema and every value declared after it (lookup,
        /// lookupExt, panel, panelExt) as editor types by comparing with &gt;=, so inserting a
        /// value changes which types get relabelled.
        /// </summary>
        public enum PanelDataTypes { UNDEFINED, XML, XRWRule, DBBind, EaglePanel, COMPLEX, xml_welrilorxsd, Schema, lookup, lookupExt, panel, panelExt };

        /// <summary>
        /// In DBBind mode, an element whose name equals DBBind_Node_ind and that has a non-empty
        /// attribute named by DBBind_AttrName_ind is shown under that attribute's value. With the
        /// defaults, a P element with n set to Total becomes a row named Total.
        /// </summary>
        public string DBBind_Node_ind = "P";  
        public string DBBind_AttrName_ind = "n";  
        /// <summary>
        /// Set from header/objectType on each getPanel call; when non-null it filters which appinfo
        /// entries form a node's description.
        /// </summary>
        string _objectType;

        /// <summary>
        /// Both are replaced on every getPanel call; buildPanel reads rootElement afterwards.
        /// </summary>
        public NodeElement rootElement = null;
        public XDocument document = null;

        /// <summary>
        /// Malformed input makes XDocument.Parse throw. path becomes the root's Path, and an empty
        /// path marks the root as IsRoot.
        /// </summary>
        public List<List<DataCell>> getPanel(string data = null, string path = "", PanelDataTypes dataType = PanelDataTypes.XML, bool isNeedBuildAttributesAsItems = false, bool exc = false)
        {
            // Cleared first so an object type from a previous document cannot filter this one's
            // descriptions.
            _objectType = null;
            // Null or empty input falls back to the embedded SampleXML resource when a debugger is
            // attached, and to an empty record element otherwise.
            if (string.IsNullOrEmpty(data)) data = Debugger.IsAttached ? Resource.SampleXML : "<record/>";
            XDocument doc = XDocument.Parse(data);
            XDocument tmpDoc = new XDocument();
            tmpDoc = doc;

            var header = tmpDoc.Elements().FirstOrDefault();
            // The XPath is relative to the document's root element, so it looks for a header child
            // that holds an objectType child.
            var h = header.XPathSelectElement("header/objectType");
            if (h != null)
            {
                var p = header.XPathSelectElement("header/objectType").Attribute("XRWExpression");
                // Surrounding single quotes are stripped, so a quoted value such as 'abc' is
                // stored as abc.
                if (p != null) _objectType = p.Value.Trim('\'');
            }

            //1. Поиск в корневом элементе и его потомках
            rootElement = getRule(tmpDoc, path, dataType, isNeedBuildAttributesAsItems);
            // The types the diagram editor's grids ask for (Schema and after) get the kinds they read.
            if (dataType >= PanelDataTypes.Schema) setEditorKinds(rootElement);
            //3. Вывод результатов анализа на экран - перечисление сгрупированных элементов для отображения в таблице

            return buildPanel();
        }

        /// <summary>
        /// Stack based approah is use to form the data
        /// Parent node is pushed into the Stack first & the recursion begins.
        /// </summary>
        /// <returns></returns>
        private List<List<DataCell>> buildPanel()
        {
            var stack = new Stack<NodeElement>();
            bool goingDeeper = true;
            NodeElement _node;

            List<List<DataCell>> list = new List<List<DataCell>>();

            // The root's row is added outside the loop because the loop never adds a row for the
            // bottom stack entry. If the root has no children, the first pass pops it and the loop
            // ends, leaving that single row.
            stack.Push(rootElement);
            addArrElement(rootElement, list);
            do
            {
                _node = stack.Peek();
                // goingDeeper is true only right after a node was pushed, so each node gets its
                // row exactly once, on arrival, and never when control climbs back to it.
                if (goingDeeper && stack.Count > 1)
                {
                    addArrElement(_node, list);
                }
                // Descend into the first child; later siblings are reached through the parent once
                // this subtree is finished.
                if (goingDeeper && _node.children.Length > 0)
                    stack.Push(_node.children[0]);
                else
                {
                    // The node is finished: it has no children, or the walk is returning from its
                    // subtree.
                    stack.Pop(); //временная нода

                    if (stack.Count > 0)
                    {
                        NodeElement parentNode = stack.Peek();
                        // The next sibling is found by locating the finished node in its parent's
                        // children array with Array.IndexOf, which compares with Equals.
                        int nextIndex = Array.IndexOf(parentNode.children, _node);
                        nextIndex++;

                        // Past the last sibling, goingDeeper stays false, so the next pass pops
                        // the parent too; the walk climbs until some parent still has an unvisited
                        // child.
                        if (nextIndex < parentNode.children.Length)
                        {
                            _node = parentNode.children[nextIndex];
                            stack.Push(_node);

                            goingDeeper = true;
                        }
                        else
                            goingDeeper = false;
                    }
                    else
                    {
                        goingDeeper = false;
                    }
                }
            } while (stack.Count > 1);

            // The loop ends when only the root is left on the stack, i.e. after the root's last
            // child is done. Rows are therefore in pre-order, each node's attribute rows ahead of
            // its element children.
            return list;
        }

        private void addArrElement(NodeElement el, List<List<DataCell>> items)
        {
            var item = new List<DataCell>();
            bool isComplex = false;
            // Structural node types and the editor's Element kind mark the first cell as complex;
            // every other type, attribute rows included, is a leaf.
            if (el.Type == NodeElement.NodeType.xChItem || el.Type == NodeElement.NodeType.xChoice || el.Type == NodeElement.NodeType.xGroup || el.Type == NodeElement.NodeType.xContainer || el.Type == NodeElement.NodeType.Element)
            {
                isComplex = true;
            }

            // Only this first cell carries the node itself, its type, its path and Deep, the
            // segment count from getDeep; the other five cells are plain text in a fixed column
            // order.
            item.Add(new DataCell() { Text = getCaption(el.Name), IsComplex = isComplex , Deep = getDeep(el.Path), xsd_element = el, xsdType = el.Type, xsdPath = (el == null ? null : el.Path) });
            item.Add(new DataCell() { Text = el.Expression });
            item.Add(new DataCell() { Text = el.Value });
            item.Add(new DataCell() { Text = el.Alias });
            item.Add(new DataCell() { Text = el.DataType });
            item.Add(new DataCell() { Text = el.Description });
            items.Add(item);
        }


        /// <summary>
        /// A node holding elements (or a type) of its own is an Element, whose children the editor
        /// fetches and clones; any other element is an element (optional when Min is 0); an
        /// attribute row is an ATTRIBUTE.
        /// </summary>
        private static void setEditorKinds(NodeElement node)
        {
            bool complex = node.Type == NodeElement.NodeType.xContainer || node.Type == NodeElement.NodeType.xChoice || node.Type == NodeElement.NodeType.xChItem || node.Type == NodeElement.NodeType.xGroup;
            // xAttr becomes ATTRIBUTE, the four structural types become Element, and every other
            // type (xText, xCombo, xLookup, xHref, xDatepick) becomes element; the whole subtree
            // is relabelled recursively.
            node.Type = node.Type == NodeElement.NodeType.xAttr ? NodeElement.NodeType.ATTRIBUTE : complex ? NodeElement.NodeType.Element : NodeElement.NodeType.element;
            foreach (NodeElement child in node.children) setEditorKinds(child);
        }

        /// <summary>
        /// Get Max Group Rule
        /// </summary>
        /// <param name="doc">export relaxNG</param>
        /// <returns>Maximum group rule</returns>
        private NodeElement getRule(XDocument doc, string path = "", PanelDataTypes dataType = PanelDataTypes.XML, bool isNeedBuildAttributesAsItems = false)
        {
            // Kept on the instance so the parsed document stays reachable after getPanel returns.
            document = doc;
            var header = doc.Elements().FirstOrDefault();
            // Tree building starts at the document's root element.
            return getNodeElement(header, path, dataType, isNeedBuildAttributesAsItems);
        }

        /// <summary>
        /// Get node data
        /// </summary>
        /// <param name="node">Node of relaxNG</param>
        /// <returns>View of Node</returns>
        private NodeElement getNodeElement(XElement node, string path, PanelDataTypes dataType = PanelDataTypes.XML, bool isNeedBuildAttributesAsItems = false)
        {
            // Each call builds one node plus its attribute rows, and recurses for every child
            // element, so recursion depth follows element nesting depth.
            NodeElement n = new NodeElement();
            n.xmlElement = node;

            string name;
            // For XRWElement wrappers the display name comes from XRWNodename; a missing or empty
            // one gives an empty name, used for a record without a tag.
            if (node.Name.LocalName == "XRWElement")
            {
                name = getAttrValue(node, "XRWNodename");
                if (name == null || name == "")
                    n.Name = "";//обработка для записи без тега
                else
                    n.Name = name;
            }
            else
                n.Name = node.Name.LocalName;


            if (dataType == PanelDataTypes.DBBind)
            {
                if (string.Equals(n.Name, DBBind_Node_ind) && node.Attribute(DBBind_AttrName_ind) != null && node.Attribute(DBBind_AttrName_ind).Value != null && node.Attribute(DBBind_AttrName_ind).Value.Length > 0)
                {
                    n.Name = node.Attribute(DBBind_AttrName_ind).Value;
                }
            }

            // Applied after any DBBind rename, so the prefix search looks for the renamed text.
            n.Name = updateNameByNamespace(node, n.Name);

            n.Type = getType(node);
            if (path == "")
            {
                n.IsRoot = true;
            }
            n.DataType = getAttrValue(node, "XRWType");
            // The XML Schema namespace and its colon are removed, so an XML Schema string type
            // reads as just string.
            if (!string.IsNullOrEmpty(n.DataType)) n.DataType = n.DataType.Replace("http://www.w3.org/2001/XMLSchema:", "");


            name = getAttrValue(node, "XRWMin");
            // Without XRWMin, structural nodes (choice, choice item, group, container) get a
            // minimum of 1 and all others 0. A non-numeric or empty XRWMin makes int.Parse throw,
            // which aborts the whole getPanel call.
            n.Min = int.Parse(name != null ? name : (n.Type == NodeElement.NodeType.xChoice || n.Type == NodeElement.NodeType.xChItem || n.Type == NodeElement.NodeType.xGroup || n.Type == NodeElement.NodeType.xContainer) ? "1" : "0");

            name = getAttrValue(node, "XRWMax");
            // A missing XRWMax or XRWUsed defaults to 0.
            n.Max = int.Parse(name != null ? name : "0");
            name = getAttrValue(node, "XRWUsed");
            n.Used = int.Parse(name != null ? name : "0");
            n.Scope = getAttrValue(node, "XRWScope");
            n.ElementSchema = getAttrValue(node, "XRWType_L");
            n.Attributes = node.Attributes();
            n.TagId = getAttrValue(node, "XRWTagId");
            string _alias = getAttrValue(node, "XRWAlias");
            if (_alias != null && _alias.Length > 0)
            {
                // Aliases is not cleared between getPanel calls, so an alias is unique across
                // everything this instance has built. A repeated x becomes |x_1|, and a repeat of
                // that becomes |x_1_1|, because pipes are stripped before the suffix is added.
                while (Aliases.ContainsKey(_alias))
                {
                    _alias = "|" + _alias.Replace("|", "") + "_1|";
                }
                Aliases.Add(_alias, null);
                n.Alias = _alias;
            }
            n.Expression = getAttrValue(node, "XRWExpression");
            n.Path = path; // изначально приходит из аргументов функции
            // Structural nodes get no Value and no option list; for other nodes, Value is the
            // concatenated text of the element and all its descendants.
            if (n.Type != NodeElement.NodeType.xChoice && n.Type != NodeElement.NodeType.xChItem && n.Type != NodeElement.NodeType.xGroup && n.Type != NodeElement.NodeType.xContainer)
            {
                n.Value = node.Value;
                string enumeration = getAttrValue(node, "XRWRestr_enumeration");
                if (enumeration != null && enumeration.Length > 0)
                {
                    // Options are comma-separated, empty entries are dropped, and one empty option
                    // is appended at the end: a,,b gives a, b and an empty string.
                    string[] arr = enumeration.Split(',');
                    n.List = new List<string>();
                    for (int i = 0; i < arr.Length; i++)
                    {
                        if (arr[i] != "")
                            n.List.Add(arr[i]);
                    }
                    n.List.Add("");
                }
            }

            string _descr = getAttrValue(node, "XRWDoc");
            if (!string.IsNullOrEmpty(_descr))
            {
                try
                {
                    // Text not starting with <xsd: is read as hex: each pair of characters becomes
                    // one byte, and the bytes are decoded as UTF-8. An odd length or a non-hex
                    // pair throws, and the catch below swallows it, leaving Description as built
                    // so far.
                    if (!_descr.StartsWith("<xsd:"))//значит это hex строка 
                    {
                        byte[] arr = Enumerable.Range(0, _descr.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(_descr.Substring(x, 2), 16)).ToArray();
                        _descr = Encoding.UTF8.GetString(arr);
                    }
                    // Removing every xsd: prefix lets the appinfo elements be found by their bare
                    // names.
                    _descr = _descr.Replace("xsd:", "");
                    var doc = XDocument.Parse(_descr);
                    var header = doc.Elements().FirstOrDefault();
                    var apps = header.Elements("appinfo").ToList();
                    foreach (var appinfo in apps)
                    {
                        // With an object type known, appinfo entries whose source attribute names
                        // a different type are skipped; entries without a source attribute are
                        // always used.
                        if (_objectType != null && appinfo.Attributes().Any(a => a.Name == "source" && a.Value != _objectType)) continue;
                        // Entries are joined with a single space unless the text so far already
                        // ends in one.
                        if (!string.IsNullOrEmpty(n.Description) && !n.Description.EndsWith(" ")) n.Description += " ";
                        n.Description += appinfo.Value;
                    }
                }
                catch { }
            }

            // nameCounts holds, for each child name, how many same-named siblings have been seen
            // so far; that count becomes the [n] index in child paths.
            int iterator = 1;
            string prevName = "";
            Dictionary<string, int> nameCounts = new Dictionary<string, int>();

            // Elements() yields only child elements, so text and comments inside the node produce
            // no rows.
            var childs = node.Elements().Where(e => e.NodeType == XmlNodeType.Element).ToArray();

            // Attribute rows are added to childS before the element children, so they appear first
            // under their parent.
            List<NodeElement> childS = new List<NodeElement>();

            // build attributes as items
            if (isNeedBuildAttributesAsItems && (dataType != PanelDataTypes.XRWRule))
            {
                foreach (var attr in (IEnumerable<XAttribute>)n.Attributes)
                {
                    NodeElement attrNode = new NodeElement();
                    attrNode.Name = attr.Name.LocalName;
                    attrNode.Name = updateNameByNamespace(attr, attrNode.Name);

                    attrNode.Name = "@" + attrNode.Name;
                    attrNode.Type = NodeElement.NodeType.xAttr;
                    attrNode.Value = attr.Value;

                    attrNode.Expression = attr.Value;
                    // The path uses the attribute's local name without any prefix (e.g.
                    // /a[1]/@code), while the displayed name may carry a prefix.
                    attrNode.Path = path + "/@" + attr.Name.LocalName;
                    attrNode.children = new List<NodeElement>().ToArray();
                    childS.Add(attrNode);
                }
            }
            else if (dataType == PanelDataTypes.XRWRule)
            {
                foreach (var attr in (IEnumerable<XAttribute>)n.Attributes)
                {
                    // Attributes whose names begin with XRW hold node metadata and get no row.
                    if (attr.Name.LocalName.IndexOf("XRW") == 0) continue;
                    NodeElement attrNode = new NodeElement();
                    string _name = attr.Name.LocalName;
                    string namespaceNameStr = "";
                    // Names that start with At and split by underscores into exactly three parts
                    // show only the last part: AtR_x_code is shown as code, though its path still
                    // uses the full name.
                    if (_name != null && _name.IndexOf("At") == 0)
                    {
                        string[] sarr = _name.Split('_');
                        // если есть пространство имен, тогда берем атрибут, без пространства имен
                        // если в нашем распоряжении сразу все атрибуты с пространством имен,
                        // только тот, у которого нет префикса, показываем на панели               
                        if (sarr.Length == 3)
                        {
                            namespaceNameStr = sarr[1];
                            _name = sarr[2];
                        }
                    }
                    attrNode.Name = _name;
                    attrNode.Name = updateNameByNamespace(attr, attrNode.Name);

                    attrNode.Name = "@" + attrNode.Name;
                    attrNode.Type = NodeElement.NodeType.xAttr;
                    attrNode.Value = attr.Value;

                    attrNode.Expression = attr.Value;
                    attrNode.Path = path + "/@" + attr.Name.LocalName;
                    attrNode.children = new List<NodeElement>().ToArray();
                    childS.Add(attrNode);
                }
            }
            else if (dataType == PanelDataTypes.DBBind)
            {
                foreach (var attr in (IEnumerable<XAttribute>)n.Attributes)
                {
                    NodeElement attrNode = new NodeElement();
                    attrNode.Name = attr.Name.LocalName;
                    attrNode.Name = updateNameByNamespace(attr, attrNode.Name);
                    // The name attribute gets no row, since on P elements its value already serves
                    // as the node's name.
                    if (string.Equals(attrNode.Name, DBBind_AttrName_ind)) continue;


                    attrNode.Name = "@" + attrNode.Name;
                    attrNode.Type = NodeElement.NodeType.xAttr;
                    attrNode.Value = attr.Value;

                    attrNode.Expression = attr.Value;
                    attrNode.Path = path + "/@" + attr.Name.LocalName;
                    attrNode.children = new List<NodeElement>().ToArray();
                    childS.Add(attrNode);
                }
            }

            // process all nested nodes
            for (int i = 0; i < childs.Length; i++)
            {
                var child = childs[i];
                string name2 = child.Name.LocalName;

                // Child paths use the DBBind name, so a P child with n set to Total contributes a
                // Total[1] segment.
                if (dataType == PanelDataTypes.DBBind)
                {
                    if (string.Equals(name2, DBBind_Node_ind) && child.Attribute(DBBind_AttrName_ind) != null && child.Attribute(DBBind_AttrName_ind).Value != null && child.Attribute(DBBind_AttrName_ind).Value.Length > 0)
                    {
                        name2 = child.Attribute(DBBind_AttrName_ind).Value;
                    }

                }
                name2 = updateNameByNamespace(child, name2);
                // The position index counts all earlier same-named siblings: a,a,b,a gives
                // a[1], a[2], b[1], a[3].
                if (nameCounts.TryGetValue(name2, out iterator))
                    iterator++;
                else
                    iterator = 1;
                nameCounts[name2] = iterator;
                // Each child path is the parent path plus /name[index]; under a root path of empty
                // text, the first b child gets /b[1].
                string curPath = path;
                curPath += "/";
                curPath += name2 + "[" + iterator + "]";
                // The child's whole subtree is built here before the next sibling is looked at.
                NodeElement current = getNodeElement(child, curPath, dataType, isNeedBuildAttributesAsItems);
                prevName = name2;
                childS.Add(current);
            }

            // The final order is attribute rows first, then element children in document order.
            n.children = childS.ToArray();
            return n;
        }

        private string updateNameByNamespace(XElement elem, string name)
        {
            string result = name;
            if (elem.Name.NamespaceName != null && elem.Name.NamespaceName.Length > 0)
            {
                string _str = elem.ToString();
                // The name is put into the pattern escaped, and [A-z] also matches the
                // characters between Z and a. The first prefixed start tag in the element's text
                // wins, which could be a descendant's.
                Regex regex = new Regex(@"(<[A-z0-9]+\:" + Regex.Escape(result) + ")");
                MatchCollection matches = regex.Matches(_str);
                if (matches.Count > 0)
                {
                    // Substring(1) drops the leading <, leaving prefix:name, e.g. <xs:item gives
                    // xs:item.
                    result = matches[0].ToString().Substring(1);
                }
            }//определяем префикс для имени элемента
            return result;
        }

        private string updateNameByNamespace(XAttribute attr, string name)
        {
            string result = name;
            if (attr.Name.NamespaceName != null && attr.Name.NamespaceName.Length > 0)
            {
                string _str = attr.ToString();
                // When the attribute's text form shows prefix:name, that match becomes the name;
                // otherwise the plain name passed in is kept.
                Regex regex = new Regex(@"([A-z0-9]+\:" + result + ")");
                MatchCollection matches = regex.Matches(_str);
                if (matches.Count > 0)
                {
                    result = matches[0].ToString();
                }
            }//определяем префикс для имени элемента
            return result;
        }

        

        /// <summary>
        /// Get depth of path
        /// </summary>
        /// <param name="Path">8/putPeriod/bookKeeping/business/businessPartner/orgInfo/offBalanceST[2]/stdChapters[2]/stdChapter[2]/stdAccount[2]/bookEntry</param>
        /// <returns></returns>
        private int getDeep(string Path)
        {
            // Counts slash-separated segments: an empty root path gives 1, /a[1] gives 2, and
            // /a[1]/@x gives 3.
            string val = Path;
            string[] arr = val.Split('/');
            return arr.Length;
        }


        /// <summary>
        /// Convert var name to caption
        /// </summary>
        /// <param name="value">name of var</param>
        /// <returns>caption</returns>
        public string getCaption(string value)
        {
            if (string.IsNullOrEmpty(value)) return "";
            string result = value;
            // XRWChItem has its own caption; every other name loses each XRW occurrence, so
            // XRWChoice shows as Choice.
            if (result == "XRWChItem") result = "ChoiceLeg";
            result = result.Replace("XRW", "");
            return result;
        }

        /// <summary>
        /// Drops every segment that mentions a choice, choice item or group wrapper, e.g.
        /// /a[1]/XRWChoice[1]/b[1] becomes /a[1]/b[1]. The loop runs backwards so each removal
        /// leaves the indexes still to be visited unchanged.
        /// </summary>
        public static string makePath(string path, char separator = '/')
        {
            string[] arr = path.Split(separator);
            List<string> newArr = new List<string>(arr.Length);
            newArr.AddRange(arr);
            for (int i = newArr.Count - 1; i >= 0; i--)
            {

                if (newArr[i].IndexOf("XRWChItem") >= 0 || newArr[i].IndexOf("XRWChoice") >= 0 || newArr[i].IndexOf("XRWGroup") >= 0)
                    newArr.RemoveAt(i);
            }
            return string.Join(separator.ToString(), newArr);
        }

        /// <summary>
        /// Splits camel case into words and upper-cases the first character: bookEntry becomes Book
        /// Entry, and XMLData becomes XML Data. A character counts as upper case when ToUpper
        /// leaves it unchanged, which also holds for digits and underscores. A null argument makes
        /// string.Copy throw.
        /// </summary>
        public static string makeCaption(string capt)
        {
            string caption = string.Copy(capt);
            string newCaption = "";
            for (int i = 0; i < caption.Length; i++)
            {
                if (i == 0)
                {
                    newCaption += caption[i].ToString().ToUpper();
                }
                else if (caption[i].ToString().ToUpper().Equals(caption[i].ToString()))
                {
                    // A space goes before a capital that follows a lower-case letter, or before
                    // the last capital of a run when a lower-case letter comes next; in XMLData,
                    // only D gets one.
                    if ((!caption[i - 1].ToString().ToUpper().Equals(caption[i - 1].ToString())) && caption[i].ToString() != "_")
                        newCaption += " ";
                    else if (i + 1 < caption.Length && !caption[i + 1].ToString().ToUpper().Equals(caption[i + 1].ToString()))
                        newCaption += " ";
                    newCaption += caption[i].ToString();
                }
                else
                {
                    newCaption += caption[i].ToString();
                }

            }

            return newCaption;
        }

        /// <summary>
        /// The checks run in a fixed order and the first hit wins: wrapper names first, then any
        /// child element (making a container), then attributes in document order. So a node with
        /// child elements is a container whatever its attributes, and an XRWType of date that comes
        /// before an enumeration attribute gives a date picker. Names are compared in full,
        /// namespace included.
        /// </summary>
        private NodeElement.NodeType getType(XElement node)
        {
            if (node.Name.ToString() == "XRWChoice")
            {
                return NodeElement.NodeType.xChoice;
            }
            else if (node.Name.ToString() == "XRWChItem")
            {
                return NodeElement.NodeType.xChItem;
            }
            else if (node.Name.ToString() == "XRWGroup")
            {
                return NodeElement.NodeType.xGroup;
            }
            else
            {
                XNode nd = node.FirstNode;
                while (nd != null)
                {
                    if (nd.NodeType == XmlNodeType.Element)
                    {
                        return NodeElement.NodeType.xContainer;
                    }
                    nd = nd.NextNode;
                }

                foreach (XAttribute att in node.Attributes())
                {
                    string attrName = att.Name.ToString();
                    string attrValue = att.Value;
                    if (attrName == "XRWType_L")
                    {
                        return NodeElement.NodeType.xContainer;
                    }
                    else if (attrName.IndexOf("XRWAtOp_anyURI_") != -1 || attrName.IndexOf("XRWAtR_anyURI_") != -1)//lookupLink
                    {
                        return NodeElement.NodeType.xLookup;
                    }
                    else if (attrName.IndexOf("XRWAtR_IDREF_href") != -1)
                    {
                        return NodeElement.NodeType.xHref;
                    }
                    else if (attrName.IndexOf("XRWRestr_enumeration") != -1)
                    {
                        return NodeElement.NodeType.xCombo;
                    }
                    else if (attrName == "XRWType")
                    {
                        // Other XRWType values do not end the scan: later attributes can still
                        // decide, and if none matches, the node is plain text.
                        if (attrValue == "http://www.w3.org/2001/XMLSchema:date")
                            return NodeElement.NodeType.xDatepick;
                    }
                }
                return NodeElement.NodeType.xText;
            }
        }

        /// <summary>
        /// Null means the attribute is absent; a present but empty attribute returns an empty
        /// string, which callers such as the XRWMin parse do not treat as missing.
        /// </summary>
        private string getAttrValue(XElement node, string attrName)
        {
            var n = node.Attribute(attrName);
            if (n != null) return n.Value;
            else return null;
        }

        /// <summary>
        /// Only the keys matter here; getNodeElement always stores null as the value.
        /// </summary>
        Dictionary<string, object> Aliases = new Dictionary<string, object>();
        /// <summary>
        /// Returns a new list, so changing it does not affect the dictionary.
        /// </summary>
        public List<string> GetAliases()
        {
            return Aliases.Keys.ToList();
        }

    }
}
