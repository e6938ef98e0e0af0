/*
 * Converts comparison results into other forms and looks them up. It rounds JSON metric fields to
 * three decimals. It renders a result XML tree as an indented HTML page: transformXMLToHTML drives
 * transformXMLToHTMLStep and importEscaped, serialises the page with nodeToString, then escapes
 * every tag not in HTML_ONLY_NAMES. processNode copies such HTML back to XML, dropping those same
 * wrapper tags. A diff comment is always read together with the node right after it, in both the
 * HTML and the text output. Other helpers build slash paths from the root and read tests and
 * differences from result files, with the file lookups sharing the type-wide lock of Synchronized
 * static methods.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace RegressionTool
{
    public static partial class Utils
    {

        
        /// <summary>
        /// Fills six output strings from the same-named keys of metricObject. Every output starts
        /// empty, so a missing key leaves "" rather than a number. A value that parses as a double
        /// under the invariant culture is rounded to three places and written with three decimals:
        /// "12.34567" becomes 12.346 and then "12.346", and "7" becomes "7.000". A value that does
        /// not parse is returned unchanged as its raw string.
        /// </summary>
        public static void readResourceConsumptionMetricData(JObject metricObject, out string min, out string max, out string average, out string start, out string end, out string delta)
        {
            min = String.Empty;
            max = String.Empty;
            average = String.Empty;
            start = String.Empty;
            end = String.Empty;
            delta = String.Empty;            
            // The indexer gives null for an absent key, so this check keeps the empty default; the
            // same parse, round and format block repeats for each of the six keys.
            if (metricObject["min"] != null)
            {
                min = (string)metricObject["min"];
                double value;
                if (double.TryParse(min, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                {
                    // Math.Round without a MidpointRounding argument rounds exact halves to even,
                    // and the F3 format pads short values, so 2.5 is written as "2.500".
                    value = Math.Round(value, 3);
                    min = String.Format(CultureInfo.InvariantCulture, "{0:F3}", value);
                }
            }
            if (metricObject["max"] != null)
            {
                max = (string)metricObject["max"];
                double value;
                if (double.TryParse(max, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                {
                    value = Math.Round(value, 3);
                    max = String.Format(CultureInfo.InvariantCulture, "{0:F3}", value);
                }
            }
            if (metricObject["average"] != null)
            {
                average = (string)metricObject["average"];
                double value;
                if (double.TryParse(average, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                {
                    value = Math.Round(value, 3);
                    average = String.Format(CultureInfo.InvariantCulture, "{0:F3}", value);
                }
            }
            if (metricObject["start"] != null)
            {
                start = (string)metricObject["start"];
                double value;
                if (double.TryParse(start, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                {
                    value = Math.Round(value, 3);
                    start = String.Format(CultureInfo.InvariantCulture, "{0:F3}", value);
                }
            }
            if (metricObject["end"] != null)
            {
                end = (string)metricObject["end"];
                double value;
                if (double.TryParse(end, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                {
                    value = Math.Round(value, 3);
                    end = String.Format(CultureInfo.InvariantCulture, "{0:F3}", value);
                }
            }
            if (metricObject["delta"] != null)
            {
                delta = (string)metricObject["delta"];
                double value;
                if (double.TryParse(delta, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                {
                    value = Math.Round(value, 3);
                    delta = String.Format(CultureInfo.InvariantCulture, "{0:F3}", value);
                }
            }
        }


        /// <summary>
        /// Copies the tree under nodeInHTMLDoc into the document that nodeInResultingDoc is or
        /// belongs to, one shallow node at a time. Three kinds of node are not copied: nodes whose
        /// lower-cased name is in HTML_ONLY_NAMES, the document node itself, and text directly
        /// under the target document. Their children are still visited and attached to the current
        /// target parent, so wrapper elements are peeled off and their contents move up one level.
        /// </summary>
        private static void processNode(XmlNode nodeInHTMLDoc, XmlNode nodeInResultingDoc)
        {            
            // Stays as the incoming parent when the node is skipped, so a skipped node's children
            // land where the node itself would have gone.
            XmlNode currResultingNode = nodeInResultingDoc;

            if (!HTML_ONLY_NAMES.Contains(nodeInHTMLDoc.Name.ToLower()) && nodeInHTMLDoc.NodeType != XmlNodeType.Document && 
                !(nodeInHTMLDoc.NodeType == XmlNodeType.Text && nodeInResultingDoc.NodeType == XmlNodeType.Document)) // XMLDocument can have just one child node.
            {
                XmlNode importedNode = null;
                if (nodeInResultingDoc.NodeType == XmlNodeType.Document)
                {
                    XmlDocument resultingDoc = nodeInResultingDoc as XmlDocument;                        
                    // A shallow import copies an element's attributes but not its children; the
                    // children arrive through the recursive calls below, each checked against the
                    // skip rules again. A document has no OwnerDocument, which is why this branch
                    // imports through the document itself.
                    importedNode = resultingDoc.ImportNode(nodeInHTMLDoc, false);
                    resultingDoc.AppendChild(importedNode);                        
                }
                else
                {
                    importedNode = nodeInResultingDoc.OwnerDocument.ImportNode(nodeInHTMLDoc, false);
                    nodeInResultingDoc.AppendChild(importedNode);                                            
                }
                currResultingNode = importedNode;
            }

            XmlNodeList nodeChildNodes = nodeInHTMLDoc.ChildNodes;
            // The count is read once; appending to the target tree leaves the source's child list
            // untouched, so the cached count stays valid.
            for (int j = 0, _jCount = nodeChildNodes.Count; j < _jCount; ++j)
            {
                processNode(nodeChildNodes.Item(j), currResultingNode);
            }
        }

        /// <summary>
        /// Mirrors the children of nodeInOriginalDoc under nodeInHTMLDoc, then recurses so each
        /// copied node receives its own children. Ordinary nodes are wrapped in a div and text is
        /// appended bare. A diff comment and the node after it each get a coloured bold box.
        /// nodeInHTMLDoc must belong to a document, since every new node is created through its
        /// OwnerDocument.
        /// </summary>
        private static void transformXMLToHTMLStep(XmlNode nodeInOriginalDoc, XmlNode nodeInHTMLDoc)
        {
            XmlNodeList originalDocChildNodes = nodeInOriginalDoc.ChildNodes;

            for (int i = 0, _iCount = originalDocChildNodes.Count; i < _iCount; ++i)
            {
                XmlNode crtChildNode = originalDocChildNodes[i];
                // The shallow escaped copy is made before the type test so every branch appends
                // the same node, and the recursion at the end uses it as the parent for this
                // node's children.
                XmlNode importedNode = importEscaped(nodeInHTMLDoc.OwnerDocument, crtChildNode);
                // Only comments that start with one of these five prefixes count as diff markers;
                // any other comment falls to the last branch and gets a plain div.
                if (crtChildNode.NodeType == XmlNodeType.Comment && (crtChildNode.InnerText.StartsWith("Node is different") || crtChildNode.InnerText.StartsWith("Appeared") || 
                                                                     crtChildNode.InnerText.StartsWith("Missed") || crtChildNode.InnerText.StartsWith("Ignored") || 
                                                                     crtChildNode.InnerText.StartsWith("Triage")))
                {
                    string color = null;
                    string crtCommentString = crtChildNode.InnerText;
                    // The ERROR check runs first, so it outranks the prefix: a comment starting
                    // "Appeared" that contains "ERROR : " is red, not blue. Without that marker,
                    // Node is different, Appeared and Missed give blue, Triage gives orange, and
                    // the one prefix left, Ignored, gives green.
                    if (crtCommentString.Contains("ERROR : "))
                    {
                        color = "red";
                    }
                    else if (crtCommentString.StartsWith("Node is different") || crtCommentString.StartsWith("Appeared") || crtCommentString.StartsWith("Missed"))
                    {
                        color = "blue";
                    }
                    else if (crtCommentString.StartsWith("Triage"))
                    {
                        color = "orange";
                    }
                    else
                    {
                        color = "green";
                    }

                    // A fresh div, font and b are built for each box, and the colour is set as the
                    // font element's color attribute.
                    XmlElement divElem = nodeInHTMLDoc.OwnerDocument.CreateElement("div");
                    XmlElement fontElem = nodeInHTMLDoc.OwnerDocument.CreateElement("font");
                    fontElem.SetAttribute("color", color);
                    XmlElement bElem = nodeInHTMLDoc.OwnerDocument.CreateElement("b");
                    bElem.AppendChild(importedNode);
                    fontElem.AppendChild(bElem);
                    divElem.AppendChild(fontElem);
                    nodeInHTMLDoc.AppendChild(divElem);

                    // The node right after a diff comment is the compared node it describes, so it
                    // gets the same colour box; ++i below skips it in the loop, and the recursion
                    // that follows then descends into that node rather than into the comment.
                    // A comment that is the last child has no such node.
                    if (i + 1 < _iCount)
                    {
                        divElem = nodeInHTMLDoc.OwnerDocument.CreateElement("div");
                        fontElem = nodeInHTMLDoc.OwnerDocument.CreateElement("font");
                        fontElem.SetAttribute("color", color);
                        bElem = nodeInHTMLDoc.OwnerDocument.CreateElement("b");
                        // The partner node is imported again here and replaces importedNode, so
                        // the recursion below attaches the partner's children inside this copy
                        // rather than under the comment.
                        importedNode = importEscaped(nodeInHTMLDoc.OwnerDocument, originalDocChildNodes[i + 1]);
                        bElem.AppendChild(importedNode);
                        fontElem.AppendChild(bElem);
                        divElem.AppendChild(fontElem);
                        nodeInHTMLDoc.AppendChild(divElem);

                        ++i;
                    }
                }
                else if(crtChildNode.NodeType == XmlNodeType.Text)
                {
                    // Text gets no wrapper, so it sits directly inside its parent's copy.
                    nodeInHTMLDoc.AppendChild(importedNode);
                }
                else
                {
                    // Every other node gets its own div. Nested divs each take the page rule
                    // "position:relative; left:40px", so each level of the source tree appears
                    // 40px further right than its parent.
                    XmlElement divElem = nodeInHTMLDoc.OwnerDocument.CreateElement("div");
                    divElem.AppendChild(importedNode);
                    nodeInHTMLDoc.AppendChild(divElem);
                }
                // After a diff comment with a partner, i already points at the partner, so the
                // recursion goes into the compared node. For a text or comment node there are no
                // children and the call returns at once.
                transformXMLToHTMLStep(originalDocChildNodes[i], importedNode);
            }
        }

        /// <summary>
        /// A shallow copy whose text, comment and attribute values hold '&amp;', '&lt;', '&gt;' and
        /// '"' as character references, so the written HTML stays well-formed (a comment is then
        /// one tag to the escaping of the data tags); the readers only turn "&amp;lt;" and
        /// "&amp;gt;" of the escaped data tags back.
        /// </summary>
        private static XmlNode importEscaped(XmlDocument htmlDoc, XmlNode node)
        {
            // The ampersand is replaced first. Otherwise the "&" inside the references added for
            // <, > and " would be escaped again, and "a<b" would end as "a&#38;#60;b" instead of
            // "a&#60;b".
            Func<string, string> escape = value => value.Replace("&", "&#38;").Replace("<", "&#60;").Replace(">", "&#62;").Replace("\"", "&#34;");
            if (node.NodeType == XmlNodeType.Text)
            {
                // Text and comments are created anew from their escaped value; other node types
                // are imported and only their attribute values are escaped.
                return htmlDoc.CreateTextNode(escape(node.Value));
            }
            if (node.NodeType == XmlNodeType.Comment)
            {
                return htmlDoc.CreateComment(escape(node.Value));
            }
            // A shallow import keeps the element's name and attributes but not its children;
            // transformXMLToHTMLStep adds the children by recursion.
            XmlNode importedNode = htmlDoc.ImportNode(node, false);
            if (importedNode.Attributes != null)
            {
                foreach (XmlAttribute attribute in importedNode.Attributes)
                {
                    attribute.Value = escape(attribute.Value);
                }
            }
            return importedNode;
        }

        /// <summary>
        /// Copies htmlDocument into a new XmlDocument through processNode, dropping elements named
        /// in HTML_ONLY_NAMES and keeping what they wrap. XmlDocument allows one document element,
        /// so the surviving top-level content has to reduce to a single root.
        /// </summary>
        public static XmlDocument transformHTMLToXML(XmlDocument htmlDocument)
        {
            XmlDocument resultingXmlDoc = new XmlDocument();
            processNode(htmlDocument, resultingXmlDoc);
            return resultingXmlDoc;
        }

        /// <summary>
        /// Builds a page with the given title and an indentation style rule, renders xmlDocument
        /// into its body, serialises it with nodeToString, and finally escapes every non-HTML tag
        /// so the data markup shows as text. The order matters: importEscaped keeps '&lt;' and
        /// '&gt;' out of the text and attribute values taken from xmlDocument, so those values
        /// cannot form a match for the regex below.
        /// </summary>
        public static string transformXMLToHTML(XmlDocument xmlDocument, string title)
        {
            XmlDocument resultingHTML = new XmlDocument();
            XmlElement htmlElem = resultingHTML.CreateElement("html");
            XmlElement headElem = resultingHTML.CreateElement("head");
            XmlElement titleElem = resultingHTML.CreateElement("title");
            titleElem.AppendChild(resultingHTML.CreateTextNode(title));
            headElem.AppendChild(titleElem);
            XmlElement styleElem = resultingHTML.CreateElement("style");
            styleElem.SetAttribute("type", "text/css");
            styleElem.AppendChild(resultingHTML.CreateTextNode("div {position:relative; left:40px;}"));
            headElem.AppendChild(styleElem);
            htmlElem.AppendChild(headElem);
            XmlElement bodyElem = resultingHTML.CreateElement("body");
            htmlElem.AppendChild(bodyElem);
            resultingHTML.AppendChild(htmlElem);

            transformXMLToHTMLStep(xmlDocument, bodyElem);
            // nodeToString writes text and attribute values as stored, so the character references
            // made by importEscaped reach the string unchanged and are decoded only by the
            // browser.
            string resultingString = nodeToString(resultingHTML.DocumentElement);

            // The report is built as XML, so every data tag is real markup. This pass escapes each
            // tag whose name is not in HTML_ONLY_NAMES so the browser shows it as text. For
            // example, <trade id="1"> becomes &lt;trade id="1"&gt;, while <font color="red"> stays
            // as it is.
            string tagPattern = "<([^<>]+?)>";
            // The lazy match stops at the first '>', and [^<>] keeps each match inside one tag.
            // Comments are matched as well; the name looked up is then the text between "<" and
            // the first space, so "<!--Missed x-->" is looked up as "!--Missed".
            string convertedStr = Regex.Replace(resultingString, tagPattern,
                                                match =>
                                                {
                                                    string capturedStr = match.Groups[1].Value;
                                                    if (capturedStr.StartsWith("/"))
                                                    {
                                                        // A closing tag is looked up under the same name as
                                                        // its opening tag, so "</font>" and "<font
                                                        // color=...>" get the same decision.
                                                        capturedStr = capturedStr.Substring(1);
                                                    }
                                                    if (capturedStr.Contains(' '))
                                                    {
                                                        // Attributes are cut off at the first space, but a
                                                        // self-closing tag keeps its slash, so "<leaf/>" is
                                                        // looked up as "leaf/".
                                                        capturedStr = capturedStr.Substring(0, capturedStr.IndexOf(' '));
                                                    }
                                                    // The name is looked up as written, without
                                                    // lower-casing, and the kept or escaped tag always
                                                    // carries its full original text, attributes
                                                    // included.
                                                    if (HTML_ONLY_NAMES.Contains(capturedStr))
                                                    {
                                                        return "<" + match.Groups[1] + ">";
                                                    }
                                                    else
                                                    {
                                                        return "&lt;" + match.Groups[1] + "&gt;";
                                                    }
                                                }
                                                );

            return convertedStr;
        }

        /// <summary>
        /// Walks the whole results tree. For each diff comment, it appends the comment and then the
        /// serialised node right after it. Every other node adds nothing, so a document without
        /// diff comments gives an empty string. Each such comment needs a following sibling,
        /// because NextSibling is serialised without a check.
        /// </summary>
        public static string transformXmlResultsToTextFile(XmlDocument xmlComparisonResults)
        {
            StringBuilder result = new StringBuilder();
            NodeOperation nodeOp = new NodeOperation(
                (XmlNode node) => {
                    if (node.NodeType == XmlNodeType.Comment && (node.InnerText.StartsWith("Node is different") || node.InnerText.StartsWith("Appeared") ||
                                                                     node.InnerText.StartsWith("Missed") || node.InnerText.StartsWith("Ignored") ||
                                                                     node.InnerText.StartsWith("Triage")))
                    {
                        // For a comment "Missed x" followed by <a>1</a>, this adds two newlines,
                        // two tabs, "<!--Missed x-->", a newline, two tabs and then "<a>1</a>".
                        result.Append(Environment.NewLine + Environment.NewLine + "\t\t" + nodeToString(node) + Environment.NewLine + "\t\t");
                        result.Append(nodeToString(node.NextSibling));
                    }
                });
            applyOperationOnDocument(xmlComparisonResults, nodeOp);
            
            return result.ToString();
        }
        
        /// <summary>
        /// Visits node and then every descendant in document order, invoking operation once on
        /// each. A node's children are copied into a list only after the operation has run on that
        /// node. So children the operation adds to the node it is given are visited, and changes to
        /// the live ChildNodes list made deeper in the walk cannot shift this loop.
        /// </summary>
        public static void applyOperationOnDocument(XmlNode node, NodeOperation operation)
        {
            operation.Invoke(node);

            XmlNodeList nodeChildNodes = node.ChildNodes;
            List<XmlNode> crtNodeList = new List<XmlNode>();
            for (int i = 0, _iCount = nodeChildNodes.Count; i < _iCount; ++i)
            {
                crtNodeList.Add(nodeChildNodes[i]);
            }

            foreach (XmlNode crtChildNode in crtNodeList)
            {
                applyOperationOnDocument(crtChildNode, operation);
            }
        }
        
        /// <summary>
        /// Serialises a node to markup by hand, writing names, attribute values and text exactly as
        /// stored, with no escaping. An element with no children closes itself, one whose only
        /// child is text stays on one line, and any other element puts each child on its own line.
        /// For example, &lt;a&gt;&lt;b x="1"&gt;t&lt;/b&gt;&lt;c/&gt;&lt;/a&gt; gives &lt;a&gt;,
        /// &lt;b x="1"&gt;t&lt;/b&gt;, &lt;c/&gt; and &lt;/a&gt; joined by "\n". Node types other
        /// than text, comment, element and document, such as CDATA or whitespace, give "".
        /// </summary>
        public static string nodeToString(XmlNode node)
        {
            StringBuilder result = new StringBuilder();
            if (node.NodeType == XmlNodeType.Text)
                return node.InnerText;
            else if (node.NodeType == XmlNodeType.Comment)
                return "<!--" + node.InnerText + "-->";
            else if (node.NodeType == XmlNodeType.Element)
            {
                if (node.ChildNodes.Count == 0)
                {
                    StringBuilder crtStrResult = new StringBuilder("<" + node.Name);

                    foreach (XmlNode attributeNode in node.Attributes)
                    {
                        crtStrResult.Append(" " + attributeNode.Name + "=\"" + attributeNode.Value + "\"");
                    }
                    crtStrResult.Append("/>");

                    return crtStrResult.ToString();
                }
                else if(node.ChildNodes.Count == 1 && node.ChildNodes.Item(0).NodeType == XmlNodeType.Text)
                {
                    StringBuilder crtStrResult = new StringBuilder("<" + node.Name);

                    foreach (XmlNode attributeNode in node.Attributes)
                    {
                        crtStrResult.Append(" " + attributeNode.Name + "=\"" + attributeNode.Value + "\"");
                    }
                    crtStrResult.Append(">" + node.InnerText + "</" + node.Name + ">");

                    return crtStrResult.ToString();
                }
                else
                {                
                    result.Append("<" + node.Name);

                    foreach (XmlNode attributeNode in node.Attributes)
                    {
                        result.Append(" "+ attributeNode.Name + "=\"" + attributeNode.Value + "\"");
                    }
                    result.Append(">\n");

                    XmlNodeList nodeChildNodes = node.ChildNodes;
                    for (int j = 0, _jCount = nodeChildNodes.Count; j < _jCount; ++j)
                    {
                        result.Append(nodeToString(nodeChildNodes.Item(j)) + "\n");
                    }
                    result.Append("</" + node.Name + ">");

                    return result.ToString();
                }
            }
            else if (node.NodeType == XmlNodeType.Document)
            {
                // Each child of a document is followed by "\n"; the XML declaration is not a
                // handled type, so it contributes an empty line.
                XmlNodeList nodeChildNodes = node.ChildNodes;
                for (int j = 0, _jCount = nodeChildNodes.Count; j < _jCount; ++j)
                {
                    result.Append(nodeToString(nodeChildNodes.Item(j)) + "\n");
                }

                return result.ToString();
            }
            return "";
        }

        /// <summary>
        /// Follows the same layout rules as nodeToString but returns one list entry per line
        /// instead of one string: &lt;a&gt;&lt;b&gt;t&lt;/b&gt;&lt;c/&gt;&lt;/a&gt; gives
        /// "&lt;a&gt;", "&lt;b&gt;t&lt;/b&gt;", "&lt;c/&gt;", "&lt;/a&gt;". Unhandled node types
        /// give an empty list, so they add no entry, unlike the empty line they add in
        /// nodeToString.
        /// </summary>
        public static List<string> nodeToList(XmlNode node)
        {
            List<string> result = new List<string>();

            if (node.NodeType == XmlNodeType.Text)
            {
                result.Add(node.InnerText);
            }
            else if (node.NodeType == XmlNodeType.Comment)
            {
                result.Add("<!--" + node.InnerText + "-->");
            }
            else if (node.NodeType == XmlNodeType.Element)
            {
                if (node.ChildNodes.Count == 0)
                {
                    StringBuilder crtStrResult = new StringBuilder("<" + node.Name);

                    foreach (XmlNode attributeNode in node.Attributes)
                    {
                        crtStrResult.Append(" " + attributeNode.Name + "=\"" + attributeNode.Value + "\"");
                    }
                    crtStrResult.Append("/>");

                    result.Add(crtStrResult.ToString());
                }
                else if (node.ChildNodes.Count == 1 && node.ChildNodes.Item(0).NodeType == XmlNodeType.Text)
                {
                    StringBuilder crtStrResult = new StringBuilder("<" + node.Name);

                    foreach (XmlNode attributeNode in node.Attributes)
                    {
                        crtStrResult.Append(" " + attributeNode.Name + "=\"" + attributeNode.Value + "\"");
                    }
                    crtStrResult.Append(">" + node.InnerText + "</" + node.Name + ">");

                    result.Add(crtStrResult.ToString());
                }
                else
                {
                    StringBuilder crtStrResult = new StringBuilder();
                    crtStrResult.Append("<" + node.Name);

                    foreach (XmlNode attributeNode in node.Attributes)
                    {
                        crtStrResult.Append(" " + attributeNode.Name + "=\"" + attributeNode.Value + "\"");
                    }
                    crtStrResult.Append(">");
                    // The opening tag is added before the children and the closing tag after them,
                    // so the list keeps document order.
                    result.Add(crtStrResult.ToString());

                    XmlNodeList nodeChildNodes = node.ChildNodes;
                    for (int j = 0, _jCount = nodeChildNodes.Count; j < _jCount; ++j)
                    {
                        result.AddRange(nodeToList(nodeChildNodes.Item(j)));
                    }
                    result.Add("</" + node.Name + ">");
                }
            }
            else if (node.NodeType == XmlNodeType.Document)
            {
                XmlNodeList nodeChildNodes = node.ChildNodes;
                for (int j = 0, _jCount = nodeChildNodes.Count; j < _jCount; ++j)
                {
                    result.AddRange(nodeToList(nodeChildNodes.Item(j)));
                }
            }

            return result;
        }
        
        /// <summary>
        /// Builds a slash-separated path of element names from the document element down to node.
        /// Non-element nodes are skipped, so a text node yields its parent element's path. With
        /// ignoreRenames, a trailing underscore plus digits is cut at the last underscore: price
        /// inside trade_2 inside root gives "root/trade/price". Elements named WelriLor after that
        /// trimming are left out.
        /// </summary>
        public static string getPathFromRoot(XmlNode node, bool ignoreRenames)
        {
            // "a_b_12" matches and becomes "a_b"; "a_12b" does not match and is kept as it is.
            Regex nodeNamesRenamePattern = new Regex("^.*_[0-9]+$");

            List<string> names = new List<string>();
            XmlNode crtNode = node;
            while (crtNode != null)
            {
                if (crtNode.NodeType == XmlNodeType.Element)
                {
                    string nodeName = crtNode.Name;
                    if (ignoreRenames && nodeNamesRenamePattern.IsMatch(nodeName))
                    {
                        nodeName = nodeName.Substring(0, nodeName.LastIndexOf('_'));                        
                    }
                    // The WelriLor element is left out of the path at any depth.
                    if (!nodeName.Equals("WelriLor"))
                    {
                        names.Add(nodeName);
                    }
                }
                crtNode = crtNode.ParentNode;
            }

            StringBuilder resultedPathBuilder = new StringBuilder();
            // Names were gathered from node upwards, so the loop runs backwards to put the root
            // first; an empty list gives "".
            for (int i = names.Count - 1; i >= 0; --i)
            {
                resultedPathBuilder.Append(names[i]);
                if (i != 0)
                {
                    resultedPathBuilder.Append("/");
                }
            }
            return resultedPathBuilder.ToString();
        }

        /// <summary>
        /// Works like getPathFromRoot, with three differences. An element whose only attribute is
        /// "n" contributes that attribute's value instead of its tag name, WelriLor is kept, and
        /// the outermost element is dropped. With ignoreRenames, f in &lt;db&gt;&lt;rec_3&gt;&lt;f
        /// n="x_1"/&gt;&lt;/rec_3&gt;&lt;/db&gt; gives "rec/x_1": rec_3 is trimmed, the attribute
        /// value x_1 is not, and db is left out.
        /// </summary>
        public static string getXMLDBAPIPathFromRoot(XmlNode node, bool ignoreRenames)
        {
            Regex nodeNamesRenamePattern = new Regex("^.*_[0-9]+$");

            List<string> names = new List<string>();
            XmlNode crtNode = node;
            while (crtNode != null)
            {
                if (crtNode.NodeType == XmlNodeType.Element)
                {
                    XmlAttributeCollection attributes = crtNode.Attributes;

                    string nodeName = "";
                    bool nodeNameFromAttribute = false;

                    // An element with two or more attributes, or with one attribute of another
                    // name, falls back to its tag name.
                    if (attributes != null && attributes.Count == 1 && attributes[0].Name.Equals("n"))
                    {
                        nodeName = attributes[0].Value;
                        nodeNameFromAttribute = true;
                    }
                    else
                    {
                        nodeName = crtNode.Name;
                    }

                    if (ignoreRenames && nodeNamesRenamePattern.IsMatch(nodeName) && !nodeNameFromAttribute)
                    {
                        nodeName = nodeName.Substring(0, nodeName.LastIndexOf('_'));
                    }

                    names.Add(nodeName);
                }
                crtNode = crtNode.ParentNode;
            }

            StringBuilder resultedPathBuilder = new StringBuilder();
            // Starting at Count - 2 skips the last name gathered, which belongs to the outermost
            // element; the document element itself, or a node with no element ancestors, gives "".
            for (int i = names.Count - 2; i >= 0; --i)
            {
                resultedPathBuilder.Append(names[i]);
                if (i != 0)
                {
                    resultedPathBuilder.Append("/");
                }
            }
            return resultedPathBuilder.ToString();
        }

        /// <summary>
        /// Streams the results file and reports whether the first name descendant of any test
        /// element has text equal to testFileName, compared ordinally and case-sensitively. The
        /// Synchronized attribute on a static method locks on the Utils type, so this and the other
        /// synchronized lookups never run at the same time. FileShare.Read still lets other readers
        /// open the file.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static bool isComparisonResultPresentsForTestName(string testFileName, string comparisonResultPath)
        {
            bool found = false;
            using (FileStream fs = new FileStream(comparisonResultPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (XmlReader reader = XmlReader.Create(fs))
                {
                    // The reader only moves forward: before the loop it goes into the first tests
                    // element and then its first test. "test" matches only that exact element
                    // name, never "tests".
                    reader.ReadToDescendant("tests");
                    reader.ReadToDescendant("test");
                    do
                    {
                        reader.ReadToDescendant("name");
                        // Reading the content moves the reader past the name's end tag, and
                        // ReadToFollowing then jumps to the next test element anywhere later in
                        // the file; the loop ends when none is left.
                        string crtTestName = reader.ReadElementContentAsString();
                        if (crtTestName.Equals(testFileName))
                        {
                            found = true;
                            break;
                        }
                    } while (reader.ReadToFollowing("test"));
                }
            }
            return found;
        }

        /// <summary>
        /// Loads the whole JSON summary and returns true at the first entry of its testCases array
        /// whose testCaseId equals testCaseName exactly; the file is read again on every call.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static bool isComparisonResultPresentsInSummaryFile(string testCaseName, string summaryFilePath)
        {
            JObject htmlSummaryFileContentsJSON = JObject.Parse(File.ReadAllText(summaryFilePath));
            JArray testsArray = (JArray)htmlSummaryFileContentsJSON["testCases"];
            for (int i = 0, _iCount = testsArray.Count; i < _iCount; ++i)
            {
                JObject crtTestDetails = (JObject)testsArray[i];
                string crtTestCaseName = (string)crtTestDetails["testCaseId"];
                if (crtTestCaseName.Equals(testCaseName))
                    return true;
            }            
            return false;
        }

        /// <summary>
        /// Follows the same streaming walk as isComparisonResultPresentsForTestName, but each test
        /// is matched on the text of its first testGroupId descendant against testCaseName.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static bool isComparisonResultPresentsForTestCase(string testCaseName, string comparisonResultPath)
        {
            bool found = false;
            using (FileStream fs = new FileStream(comparisonResultPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (XmlReader reader = XmlReader.Create(fs))
                {
                    reader.ReadToDescendant("tests");
                    reader.ReadToDescendant("test");
                    do
                    {
                        // get testGroupId
                        reader.ReadToDescendant("testGroupId");
                        string crtTestGroupName = reader.ReadElementContentAsString();
                        if (crtTestGroupName.Equals(testCaseName))
                        {
                            found = true;
                            break;
                        }
                    } while (reader.ReadToFollowing("test"));
                }
            }
            return found;
        }

        /// <summary>
        /// Returns the first matching test element under the first tests element, or null. When
        /// both the caller's comparisonID and the test's first comparisonID are present, they alone
        /// decide; if either is missing, the test's first name text is matched against leftFileID
        /// instead. So a test with comparisonID "c2" is not chosen for "c1", even if its name
        /// equals leftFileID.
        /// </summary>
        public static XmlElement getComparisonStatusForComparisonID(string comparisonID, string leftFileID, XmlDocument comparisonResultsDoc)
        {
            XmlElement comparisonTestStatus = null;
            XmlElement testsElement = comparisonResultsDoc.GetElementsByTagName("tests")[0] as XmlElement; // tests
            // GetElementsByTagName searches all descendants in document order, not only direct
            // children.
            foreach (XmlNode currentChild in testsElement.GetElementsByTagName("test")) // tests/test
            {
                XmlElement currentChildAsElement = currentChild as XmlElement;
                XmlNodeList currCompIDElements = currentChildAsElement.GetElementsByTagName("comparisonID");
                string crtComparisonID = currCompIDElements.Count > 0 ? currCompIDElements[0].InnerText : null;
                // Every test is expected to have a name element; its first one is read even when
                // the comparisonID decides.
                string crtTestName = currentChildAsElement.GetElementsByTagName("name")[0].InnerText; // tests/test/name
                if ((crtComparisonID != null && comparisonID != null && crtComparisonID == comparisonID) ||
                    ((crtComparisonID == null || comparisonID == null) && crtTestName == leftFileID))
                {
                    comparisonTestStatus = currentChildAsElement;
                    break;
                }                
            }       
            return comparisonTestStatus;
        }

        /// <summary>
        /// Reads the direct children of a test element. Each missing, extra or difference child
        /// becomes a DifferenceDescription keyed by the text of its first path descendant. Each
        /// differenceWithinTolerance child adds its path to the tolerance set, and other children
        /// are ignored. A null testElem gives an empty map and empty out collections. When a path
        /// is seen twice, the first entry is kept in both maps.
        /// </summary>
        public static Dictionary<string, DifferenceDescription> getDifferencesFromTestElement(XmlElement testElem, out Dictionary<string, DifferenceDescription> missingMismatches, out HashSet<string> pathsToDifferencesWithinTolerance, bool doNotIncludeMissingMismatchesInMainMap = false)
        {
            missingMismatches = new Dictionary<string, DifferenceDescription>();
            pathsToDifferencesWithinTolerance = new HashSet<string>();
            Dictionary<string, DifferenceDescription> resultMap = new Dictionary<string, DifferenceDescription>(); // "path" - "DiffDescription"
            if (testElem == null)
                return resultMap;
            foreach (XmlNode crtDifferenceNode in testElem.ChildNodes) // tests/test/*
            {
                if (crtDifferenceNode.Name.Equals("missing") || crtDifferenceNode.Name.Equals("extra") || crtDifferenceNode.Name.Equals("difference"))
                {
                    DifferenceDescription diffDesc = new DifferenceDescription();
                    switch (crtDifferenceNode.Name)
                    {
                        case "missing":
                            {
                                diffDesc.differenceType = DifferenceType.MISSING;
                                break;
                            }
                        case "extra":
                            {
                                diffDesc.differenceType = DifferenceType.EXTRA;
                                break;
                            }
                        default:
                            {
                                diffDesc.differenceType = DifferenceType.DIFF;
                                break;
                            }
                    }

                    XmlElement currentDifferenceAsElem = crtDifferenceNode as XmlElement;
                    string diffPath = currentDifferenceAsElem.GetElementsByTagName("path")[0].InnerText; // path = tests/test/*/path

                    // Only CDATA children are concatenated; plain text or elements inside
                    // originalContent are skipped. So content without CDATA yields "", while a
                    // missing originalContent yields null.
                    if (currentDifferenceAsElem.GetElementsByTagName("originalContent").Count > 0) // originalContent = tests/test/*/originalContent
                    {
                        string originalNodeString = "";
                        foreach (XmlNode crtOriginalNodeChild in currentDifferenceAsElem.GetElementsByTagName("originalContent")[0].ChildNodes)
                        {
                            if (crtOriginalNodeChild.NodeType == XmlNodeType.CDATA)
                            {
                                XmlCDataSection crtOriginalNodeCDataSect = crtOriginalNodeChild as XmlCDataSection;
                                originalNodeString += crtOriginalNodeCDataSect.Data;
                            }
                        }
                        diffDesc.originalElement = originalNodeString;
                    }
                    else
                    {
                        diffDesc.originalElement = null;
                    }

                    if (currentDifferenceAsElem.GetElementsByTagName("reportingContent").Count > 0) // reportingContent = tests/test/*/reportingContent
                    {
                        string reportingNodeString = "";
                        foreach (XmlNode crtReportingNodeChild in currentDifferenceAsElem.GetElementsByTagName("reportingContent")[0].ChildNodes)
                        {
                            if (crtReportingNodeChild.NodeType == XmlNodeType.CDATA)
                            {
                                XmlCDataSection crtReportingNodeCDataSect = crtReportingNodeChild as XmlCDataSection;
                                reportingNodeString += crtReportingNodeCDataSect.Data;
                            }
                        }
                        diffDesc.reportingElement = reportingNodeString;
                    }
                    else
                    {
                        diffDesc.reportingElement = null;
                    }

                    // content is read after originalContent and also writes originalElement, so
                    // when both are present, content wins.
                    if (currentDifferenceAsElem.GetElementsByTagName("content").Count > 0) // content = tests/test/*/content
                    {
                        string elementNodeString = "";
                        foreach (XmlNode crtElementNodeChild in currentDifferenceAsElem.GetElementsByTagName("content")[0].ChildNodes)
                        {
                            if (crtElementNodeChild.NodeType == XmlNodeType.CDATA)
                            {
                                XmlCDataSection crtElementNodeCDataSect = crtElementNodeChild as XmlCDataSection;
                                elementNodeString += crtElementNodeCDataSect.Data;
                            }
                        }
                        diffDesc.originalElement = elementNodeString;
                    }

                    XmlNodeList classificationNodes = currentDifferenceAsElem.GetElementsByTagName("classification"); // classification = tests/test/*/classification
                    // A classification counts only when there is exactly one among all
                    // descendants; zero or several give NONE and an empty comment. Its type maps
                    // error, known_issue, triage, resolved and ignore to the matching members, and
                    // any other text to NOT_REVIEWED. A comment element is then read as well.
                    if (classificationNodes.Count == 1)
                    {
                        XmlElement currentClassification = classificationNodes[0] as XmlElement;
                        string classificationTypeStr = currentClassification.GetElementsByTagName("type")[0].InnerText;
                        // classification/type
                        switch (classificationTypeStr)
                        {
                            case "error":
                                diffDesc.classificationType = ClassificationType.CRITICAL_ISSUE;
                                break;
                            case "known_issue":
                                diffDesc.classificationType = ClassificationType.KNOWN_ISSUE;
                                break;
                            case "triage":
                                diffDesc.classificationType = ClassificationType.TRIAGE;
                                break;
                            case "resolved":
                                diffDesc.classificationType = ClassificationType.RESOLVED;
                                break;
                            case "ignore":
                                diffDesc.classificationType = ClassificationType.IGNORE;
                                break;
                            default:
                                diffDesc.classificationType = ClassificationType.NOT_REVIEWED;
                                break;
                            }
                            diffDesc.comment = currentClassification.GetElementsByTagName("comment")[0].InnerText; // classification/comment
                    }
                    else
                    {
                        diffDesc.classificationType = ClassificationType.NONE;
                        diffDesc.comment = "";
                    }
                    // Every missing entry goes into missingMismatches under its first path,
                    // whatever doNotIncludeMissingMismatchesInMainMap says.
                    if (diffDesc.differenceType == DifferenceType.MISSING && !missingMismatches.ContainsKey(diffPath))
                    {
                        missingMismatches.Add(diffPath, diffDesc);
                    }
                    // With the flag set, a missing entry is kept out of resultMap. That case also
                    // takes the else branch, so the console line is written for it even when the
                    // path is new.
                    if (!(resultMap.ContainsKey(diffPath) || (diffDesc.differenceType == DifferenceType.MISSING && doNotIncludeMissingMismatchesInMainMap)))
                        resultMap.Add(diffPath, diffDesc);
                    else
                        Console.WriteLine("Duplicate path '" + diffPath + "' for test '" + testElem.GetElementsByTagName("name")[0].InnerText + "'");                    
                }
                else if (crtDifferenceNode.Name.Equals("differenceWithinTolerance")) // differenceWithinTolerance
                {
                    XmlElement test = crtDifferenceNode as XmlElement;
                    // The HashSet ignores repeated paths, and these paths are not checked against
                    // resultMap.
                    string path = test.GetElementsByTagName("path")[0].InnerText; // path = tests/test/differenceWithinTolerance/path
                    pathsToDifferencesWithinTolerance.Add(path);
                }
            }
            return resultMap;
        }

        /// <summary>
        /// Serves callers that do not need the paths of differences within tolerance; that set is
        /// still built and then dropped.
        /// </summary>
        public static Dictionary<string, DifferenceDescription> getDifferencesFromTestElement(XmlElement testElem, out Dictionary<string, DifferenceDescription> missingMismatches, bool doNotIncludeMissingMismatchesInMainMap = false)
        {
            HashSet<string> pathsToDifferencesWithinTolerance;
            return getDifferencesFromTestElement(testElem, out missingMismatches, out pathsToDifferencesWithinTolerance, doNotIncludeMissingMismatchesInMainMap);
        }
    }
}
