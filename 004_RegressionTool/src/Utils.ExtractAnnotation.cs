/*
 * Marks up an XML extract with the results of a regression comparison. The extract is parsed and
 * its root element name picks the XMLDBAPI or plain XML path scheme. The method then loads the
 * differences recorded for the test, keyed by path. It can optionally rename numbered xId
 * elements, then walks the tree and inserts a comment before each node whose path has a recorded
 * difference. Finally it re-inserts each element reported as missing, with a comment, under the
 * parent its path names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace RegressionTool {
    public static partial class Utils {
        public static XmlDocument applyComparisonResultsToExtract(string testFileName, string extractContent, XmlDocument comparisonResultsDoc, bool renameXIds = false) {
            XmlDocument extract = new XmlDocument();
            extract.LoadXml(extractContent);
            ObjectType objectType;
            if (extract.DocumentElement.Name.Equals("LOT_EGL_GEN_INTERFACE") || extract.DocumentElement.Name.Equals("POS_EGL_GEN_INTERFACE")) {
                objectType = ObjectType.XMLDBAPI;
            } else {
                objectType = ObjectType.XML;
            }
            // The test file name is passed both as the file name and as the comparison ID, so the
            // report is looked up under that one name.
            XmlElement testReport = getComparisonStatusForComparisonID(testFileName, testFileName, comparisonResultsDoc);
            // A difference whose key matches no path built below is never annotated; MISSING entries
            // are handled in the loop after the tree walk.
            Dictionary<string, DifferenceDescription> diffsByPath = getDifferencesFromTestElement(testReport, out Dictionary<string, DifferenceDescription> diffsByPathForIndex, false);

            //take all xId elements and rename them to xId
            NodeOperation renameXIdOperation = (XmlNode node) => {
                if (node == null || node.NodeType != XmlNodeType.Element || !Regex.IsMatch(node.Name, "xId[0-9]+"))
                    return;
                XmlNode xIdNode = node.OwnerDocument.CreateNode(node.NodeType, "xId", node.NamespaceURI);
                XmlAttributeCollection attributes = node.Attributes;
                for (int i = 0; i < attributes.Count; i++) {
                    XmlAttribute newAttribute = node.OwnerDocument.CreateAttribute(attributes[i].Name);
                    newAttribute.Value = attributes[i].Value;
                    xIdNode.Attributes.Append(newAttribute);
                }
                for (int i = 0; i < node.ChildNodes.Count; i++) {
                    XmlNode child = node.ChildNodes[i];
                    xIdNode.AppendChild(child.CloneNode(true));
                }
                node.ParentNode.ReplaceChild(xIdNode, node);

            };
            // Renaming has to run before the paths are collected below, because ReplaceChild swaps
            // in new node objects and xPaths is keyed by node identity.
            if (renameXIds) {
                applyOperationOnDocument(extract, renameXIdOperation);
            }
            //add comments to extract for changed nodes
            Dictionary<XmlNode, string> xPaths = objectType == ObjectType.XMLDBAPI ? getXMLDBAPIPathsInXPathForm(extract.DocumentElement, "") : getPathsInXPathForm(extract.DocumentElement, "");
            NodeOperation addCommentsToDOMOperation = (XmlNode node) => {
                if (node.NodeType != XmlNodeType.Element)
                    return;
                // An empty element gets an empty text child, so the later checks find exactly one
                // text child and ChildNodes[0] always exists.
                if (node.ChildNodes.Count == 0) {
                    node.AppendChild(node.OwnerDocument.CreateTextNode(""));
                }
                // An element not in the xPaths map falls back to an empty key, so only its
                // root-relative path can match.
                string xFullPath = xPaths.ContainsKey(node) ? xPaths[node] : "";
                string nodePath;
                if (objectType == ObjectType.XMLDBAPI) {
                    nodePath = getXMLDBAPIPathFromRoot(node, false);
                } else {
                    nodePath = getPathFromRoot(node, false);
                }
                if (!diffsByPath.ContainsKey(nodePath) && !diffsByPath.ContainsKey(xFullPath))
                    return;
                // When both keys are recorded, the difference stored under the XPath-form key wins
                // over the root-path key.
                DifferenceDescription difDescr = diffsByPath.ContainsKey(xFullPath) ? diffsByPath[xFullPath] : diffsByPath[nodePath];
                string comment = null;
                if (difDescr.differenceType == DifferenceType.DIFF) {
                    XmlDocument differenceDOM = new XmlDocument();
                    // originalElement holds the serialized incoming element; its first child is
                    // taken as that element and padded with an empty text child in the same way as
                    // the extract node.
                    differenceDOM.LoadXml(difDescr.originalElement);
                    XmlElement originalNode = differenceDOM.FirstChild as XmlElement;
                    if (originalNode.NodeType == XmlNodeType.Element && originalNode.ChildNodes.Count == 0) {
                        originalNode.AppendChild(originalNode.OwnerDocument.CreateTextNode(""));
                    }
                    comment = difDescr.classificationType == ClassificationType.TRIAGE ? "Triage difference" : difDescr.classificationType == ClassificationType.IGNORE ? "Ignored difference" : "Node is different";
                    // Text against text shows the incoming value, for example "Node is different.
                    // Value in incoming is (5)". If only one side is a single text child, the
                    // comment names a type mismatch. Element against element gets no suffix.
                    if (node.ChildNodes.Count == 1 && node.ChildNodes[0].NodeType == XmlNodeType.Text && originalNode.ChildNodes.Count == 1 && originalNode.ChildNodes[0].NodeType == XmlNodeType.Text) {
                        comment += ". Value in incoming is (" + originalNode.InnerText + ")";
                    } else if ((node.ChildNodes.Count > 1 || node.ChildNodes[0].NodeType != XmlNodeType.Text) && originalNode.ChildNodes.Count == 1 && originalNode.ChildNodes[0].NodeType == XmlNodeType.Text) {
                        comment += ". Type mismatch: incoming type is TEXT_NODE - extract type is ELEMENT_NODE";
                    } else if (node.ChildNodes.Count == 1 && node.ChildNodes[0].NodeType == XmlNodeType.Text && (originalNode.ChildNodes.Count > 1 || originalNode.ChildNodes[0].NodeType != XmlNodeType.Text)) {
                        comment += ". Type mismatch: incoming type is ELEMENT_NODE - extract type is TEXT_NODE";
                    }
                } else if (difDescr.differenceType == DifferenceType.EXTRA) {
                    comment = difDescr.classificationType == ClassificationType.TRIAGE ? "Triage appearance" : difDescr.classificationType == ClassificationType.IGNORE ? "Ignored appearance" : "Appeared in extract";
                }
                // A KNOWN_ISSUE note is appended with an ERROR prefix even when it is empty. Other
                // classifications add their note in parentheses only when it is non-empty.
                if (difDescr.classificationType == ClassificationType.KNOWN_ISSUE) {
                    comment += " (ERROR : " + difDescr.comment + ")";
                } else if (!String.IsNullOrEmpty(difDescr.comment)) {
                    comment += " (" + difDescr.comment + ")";
                }
                // The comment is inserted as the preceding sibling, so it sits directly above the
                // node it describes.
                node.ParentNode.InsertBefore(extract.CreateComment(comment), node);
            };
            applyOperationOnDocument(extract, addCommentsToDOMOperation); //added -missed in extract elements
            foreach (string path in diffsByPath.Keys) {
                DifferenceDescription difDescr = diffsByPath[path];
                if (difDescr.differenceType != DifferenceType.MISSING) continue;
                XmlDocument differenceDOM = new XmlDocument();
                differenceDOM.LoadXml(difDescr.originalElement);
                XmlElement originalNode = differenceDOM.FirstChild as XmlElement;
                if (originalNode.NodeType == XmlNodeType.Element && originalNode.ChildNodes.Count == 0) {
                    originalNode.AppendChild(originalNode.OwnerDocument.CreateTextNode(""));
                }
                // Every segment except the last is walked, because the last segment names the
                // missing element itself. For "A/B[2]/C", parent becomes the first "A" and then B
                // at index 2 of the "B" elements under it, and C is inserted there.
                string[] pathElements = path.Split('/');
                XmlElement parent = extract.DocumentElement;
                for (int i = 0; i < pathElements.Length - 1; i++) {
                    string pathEl = pathElements[i];
                    int index = -1;
                    if (Regex.IsMatch(pathEl, ".*\\[[0-9]+\\]$")) {
                        index = int.Parse(pathEl.Substring(pathEl.LastIndexOf('[') + 1, pathEl.LastIndexOf(']') - pathEl.LastIndexOf('[') - 1));
                        pathEl = pathEl.Substring(0, pathEl.LastIndexOf('['));
                    }
                    if (index == -1) {
                        // GetElementsByTagName searches all descendants, not just direct children,
                        // and the bracketed number is used directly as a zero-based index into
                        // that list.
                        parent = parent.GetElementsByTagName(pathEl)[0] as XmlElement;
                    } else {
                        parent = parent.GetElementsByTagName(pathEl)[index] as XmlElement;
                    }
                }
                string comment = difDescr.classificationType == ClassificationType.TRIAGE ? "Triage missing" : difDescr.classificationType == ClassificationType.IGNORE ? "Ignored missing" : "Missed in extract";
                if (difDescr.classificationType == ClassificationType.KNOWN_ISSUE) {
                    comment += " (ERROR : " + difDescr.comment + ")";
                } else if (!String.IsNullOrEmpty(difDescr.comment)) {
                    comment += " (" + difDescr.comment + ")";
                }
                // The comment and a deep import of the incoming element are appended as the
                // parent's last two children, in that order.
                parent.AppendChild(extract.CreateComment(comment));
                parent.AppendChild(extract.ImportNode(originalNode, true));
            }
            return extract;
        }
    }
}
