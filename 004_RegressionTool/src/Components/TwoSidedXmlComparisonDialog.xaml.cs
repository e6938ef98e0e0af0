/*
 * Builds a two-column review list that pairs fragments of an original XML document with the
 * matching fragments of a reporting XML file. Each fragment is marked as unchanged context, a
 * difference, an extra element or a missing element. The nested builder takes the differences
 * stored for one comparison ID and groups missing elements under their parent path. It then either
 * streams the whole reporting file or writes only the differing elements under synthetic
 * ancestors, cutting the output into PartInfo records. Each record becomes a ListItem whose
 * status, name-or-path mode and comment are seeded from the current mismatches profile, spread to
 * related rows when edited, and written back to the profiles on Apply.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Input;
using System.Xml;
using OfficeOpenXml;
using System.IO;
using System.Data;
using RegressionTool.Components.View;
using RegressionTool.Components.Helpers;
using TaskDialogInterop;
using SolmeNex.Core;

namespace RegressionTool.Components
{
    /// <summary>
    /// Interaction logic for TwoSidedXmlComparisonDialog.xaml
    /// </summary>
    public partial class TwoSidedXmlComparisonDialog : UserControl, ComparisonResultsDialog
    {
        /// <summary>
        /// Profile used to seed each row's status, mode and comment in buildItems; onApplyClick
        /// adds every visible mismatch row back into it.
        /// </summary>
        private MismatchesProfileParser.MismatchesProfile currentProfile;
        /// <summary>
        /// Receives on Apply only the rows whose status, name/path mode or comment differ from the
        /// entry currentProfile held before, or that had no entry at all.
        /// </summary>
        private MismatchesProfileParser.MismatchesProfile newEntriesProfile;
        /// <summary>
        /// Part of every profile key built here, and passed to onApplyPressed.
        /// </summary>
        private string comparisonID;

        /// <summary>
        /// No data grid backs this view, so this member of ComparisonResultsDialog always returns
        /// null.
        /// </summary>
        public DataGridView FindDataGridView()
        {
            return null;
        }

        #region Part classes

        /// <summary>
        /// REGULAR is unchanged context. DIFFERENCE has content on both sides, EXTRA only on the
        /// reporting side, and MISSING only on the original side.
        /// </summary>
        private enum PartState { REGULAR, MISSING, EXTRA, DIFFERENCE }
        /// <summary>
        /// Classification copied from the comparison results. NONE is given only to REGULAR parts;
        /// every mismatch part gets one of the other values, NOT_REVIEWED when no classification
        /// case matches.
        /// </summary>
        private enum PartSpecialState { NONE, RESOLVED, IGNORE, KNOWN_ISSUE, TRIAGE, NOT_REVIEWED, CRITICAL_ISSUE }
        /// <summary>
        /// One slice of the two-sided view. For mismatches, nodeName and pathFromRoot are the node
        /// name and slash-joined path used as profile keys; every REGULAR part is created with both
        /// left null.
        /// </summary>
        private class PartInfo
        {
            public PartState state;

            public PartSpecialState specialState;

            public string pathFromRoot;
            public string nodeName;

            public string originalContent;
            public string reportingContent;

            public PartInfo(PartState state, PartSpecialState specialState, string originalContent, string reportingContent,
                string nodeName = null, string pathFromRoot = null)
            {
                this.state = state;

                this.specialState = specialState;

                this.originalContent = originalContent;
                this.reportingContent = reportingContent;

                this.nodeName = nodeName;
                this.pathFromRoot = pathFromRoot;
            }
        }

        /// <summary>
        /// Cap on unchanged context in the full-file build. While no difference is open, the
        /// reporting buffer is cut back to this many bytes, and at most this many characters are
        /// read back into a REGULAR part. For example, 6000 bytes of context become a single part
        /// of at most 5120 characters.
        /// </summary>
        private const int REGULAR_PART_SIZE_LIMIT = 5 * 1024; // 5Kbytes

        /// <summary>
        /// Turns the stored differences for one comparison into an ordered list of PartInfo.
        /// Construct it, call buildParts once, then read getParts. The dictionaries and the parts
        /// list are shared by the private build methods and are never reset, so a second buildParts
        /// call would append to the same list.
        /// </summary>
        private class PartsBuilder
        {
            /// <summary>
            /// Differences keyed by element path as returned by Utils. Keys may use plain names or
            /// segments with an [index].
            /// </summary>
            private Dictionary<string, Utils.DifferenceDescription> diffsByPath = new Dictionary<string, Utils.DifferenceDescription>();
            /// <summary>
            /// MISSING differences grouped by parent path, so they can be emitted when that parent
            /// element closes in the reporting file.
            /// </summary>
            private Dictionary<string, List<Utils.DifferenceDescription>> missesByPaths = new Dictionary<string, List<Utils.DifferenceDescription>>();
            private HashSet<string> pathsContainingMismatches = new HashSet<string>();
            private List<PartInfo> parts = new List<PartInfo>();

            private string comparisonID;
            private XmlDocument comparisonResultsDocument;
            private string reportingFilePath;
            private bool renameXIds;
            private bool showOnlyMismatches;
            private Utils.ObjectType objectType;

            /// <summary>
            /// Copies the node the reader is on, and every node after it, to the writer. Only
            /// elements with their attributes, CDATA, comments and text are reproduced, so
            /// whitespace nodes and processing instructions are dropped. Every caller passes a
            /// reader over a single element string, so the loop ends after that element.
            /// </summary>
            private void writeXml(XmlReader from, XmlWriter to)
            {
                do
                {
                    if (from.NodeType == XmlNodeType.Element)
                    {
                        // Read before the attribute loop, because afterwards the reader sits on an
                        // attribute node rather than on the element.
                        bool isEmptyElement = from.IsEmptyElement;
                        
                        to.WriteStartElement(from.Name);
                        if (from.HasAttributes)
                        {
                            while (from.MoveToNextAttribute())
                            {
                                to.WriteAttributeString(from.Prefix, from.LocalName, from.NamespaceURI, from.Value);
                            }
                        }

                        // A self-closing element produces no EndElement node, so it must be closed
                        // here.
                        if (isEmptyElement)
                        {
                            to.WriteEndElement();
                        }
                    }
                    else if (from.NodeType == XmlNodeType.CDATA)
                    {
                        to.WriteCData(from.Value);
                    }
                    else if (from.NodeType == XmlNodeType.Comment)
                    {
                        to.WriteComment(from.Value);
                    }
                    else if (from.NodeType == XmlNodeType.Text)
                    {
                        to.WriteString(from.Value);
                    }
                    else if (from.NodeType == XmlNodeType.EndElement)
                    {
                        to.WriteEndElement();
                    }
                } while (from.Read());
            }

            /// <summary>
            /// Handles the close of the current element in the full-file build. If a difference is
            /// open and this is the element where it began, the buffered left and right text
            /// becomes one part. If no difference was open, the missing children of this element
            /// are emitted as MISSING parts before its end tag is written. It then pops the three
            /// path stacks and drops the child-name counters for this depth. State comes in by ref
            /// or as shared objects, so buildComplete sees every change.
            /// </summary>
            private void processEndElement(ref Utils.DifferenceDescription curDiff, XmlWriter leftWriter, XmlWriter rightWriter, 
                ref int curDepth, ref int writeDiffToDepth, 
                MemoryStream curLeftPart, MemoryStream curRightPart,
                Stack<string> curPath, Stack<string> curXPath, Stack<string> curPathWithoutRenames, Dictionary<int, Dictionary<string, int>> countByDepth)
            {
                // Remembers whether no difference was open on entry. When this call closes a
                // difference, flag stays false, so missing children are looked up only for
                // elements that close outside any difference.
                bool flag = curDiff == null;
                // Inside a difference the end tag goes into the right buffer first, so the
                // finished part contains the whole element.
                if (curDiff != null)
                {
                    rightWriter.WriteEndElement();
                }

                // Only the end tag at the depth where the difference began completes it. End tags
                // of nested elements just keep writing into the buffers.
                if (curDiff != null && curDepth == writeDiffToDepth)
                {
                    PartState type;
                    // Any difference type other than DIFF is shown as EXTRA here; MISSING parts
                    // are produced separately from missesByPaths.
                    switch(curDiff.differenceType)
                    {
                        case Utils.DifferenceType.DIFF:
                        type = PartState.DIFFERENCE;
                        break;

                        default:
                        type = PartState.EXTRA;
                        break;
                    }

                    PartSpecialState specialState;
                    switch(curDiff.classificationType)
                    {
                        case Utils.ClassificationType.RESOLVED:
                        specialState = PartSpecialState.RESOLVED;
                        break;

                        case Utils.ClassificationType.IGNORE:
                        specialState = PartSpecialState.IGNORE;
                        break;

                        case Utils.ClassificationType.KNOWN_ISSUE:
                        specialState = PartSpecialState.KNOWN_ISSUE;
                        break;

                        case Utils.ClassificationType.TRIAGE:
                        specialState = PartSpecialState.TRIAGE;
                        break;

                        case Utils.ClassificationType.CRITICAL_ISSUE:
                        specialState = PartSpecialState.CRITICAL_ISSUE;
                        break;

                        default:
                        specialState = PartSpecialState.NOT_REVIEWED;
                        break;
                    }

                    // Writers and streams are flushed before rewinding so the buffered XML is
                    // really in the MemoryStream. The readers are opened with leaveOpen true so
                    // the streams survive for the next part.
                    leftWriter.Flush();
                    rightWriter.Flush();
                    curLeftPart.Flush();
                    curRightPart.Flush();
                    string leftContent = null;
                    curLeftPart.Position = 0;
                    using (StreamReader reader = new StreamReader(curLeftPart, Encoding.UTF8, false, 8192, true))
                    {
                        leftContent = reader.ReadToEnd();
                    }
                    string rightContent = null;
                    curRightPart.Position = 0;
                    using (StreamReader reader = new StreamReader(curRightPart, Encoding.UTF8, false, 8192, true))
                    {
                        rightContent = reader.ReadToEnd();
                    }

                    // The node name is the top of the suffix-stripped stack. Stack.ToArray lists
                    // the top first, so Reverse restores root-to-leaf order; for example, pushes
                    // A, B, C give [C, B, A] and then "A/B/C".
                    parts.Add(new PartInfo(type, specialState, leftContent, rightContent, curPathWithoutRenames.Peek(), string.Join("/", curPathWithoutRenames.ToArray().Reverse())));
                    // SetLength(0) empties each buffer and also moves its position back to 0.
                    curLeftPart.SetLength(0);
                    curRightPart.SetLength(0);

                    // Clearing curDiff and setting writeDiffToDepth to -1 (no open difference)
                    // returns the builder to context mode for the following siblings.
                    curDiff = null;
                    writeDiffToDepth = -1;
                }

                if (flag)
                {
                    // Both key forms are tried because stored keys may use plain names or
                    // zero-based [index] segments. When the document element closes, both stacks
                    // are empty, so the empty key matches misses whose path had no slash.
                    string currentPath = string.Join("/", curPath.ToArray().Reverse());
                    string currentXPath = string.Join("/", curXPath.ToArray().Reverse());
                    if (missesByPaths.ContainsKey(currentPath) || missesByPaths.ContainsKey(currentXPath))
                    {
                        // if we have missing elements to add - first of all let's first finish writing the rest of the regular content
                        leftWriter.Flush();
                        rightWriter.Flush();
                        curLeftPart.Flush();
                        curRightPart.Flush();
                        if (curLeftPart.Length > 0 || curRightPart.Length > 0)
                        {
                            // Pending context is read only from the right buffer, at most
                            // REGULAR_PART_SIZE_LIMIT characters, and is shown identically in both
                            // columns.
                            string regularContent = null;
                            curRightPart.Position = 0;
                            using (StreamReader reader = new StreamReader(curRightPart, Encoding.UTF8, false, REGULAR_PART_SIZE_LIMIT, true))
                            {
                                char[] buffer = new char[REGULAR_PART_SIZE_LIMIT];
                                int bytesRead = reader.Read(buffer, 0, buffer.Length);
                                regularContent = new string(buffer, 0, bytesRead);
                            }
                            parts.Add(new PartInfo(PartState.REGULAR, PartSpecialState.NONE, regularContent, regularContent));
                            curLeftPart.SetLength(0);
                            curRightPart.SetLength(0);
                        }

                        // When both key forms are present, the plain path wins.
                        List<Utils.DifferenceDescription> itemsToAppend = missesByPaths.ContainsKey(currentPath) ? missesByPaths[currentPath] : missesByPaths[currentXPath];
                        foreach (Utils.DifferenceDescription diffDescr in itemsToAppend)
                        {
                            PartState type = PartState.MISSING;

                            PartSpecialState specialState;
                            switch (diffDescr.classificationType)
                            {
                                case Utils.ClassificationType.KNOWN_ISSUE:
                                    specialState = PartSpecialState.KNOWN_ISSUE;
                                    break;

                                case Utils.ClassificationType.IGNORE:
                                    specialState = PartSpecialState.IGNORE;
                                    break;

                                case Utils.ClassificationType.TRIAGE:
                                    specialState = PartSpecialState.TRIAGE;
                                    break;

                                case Utils.ClassificationType.RESOLVED:
                                    specialState = PartSpecialState.RESOLVED;
                                    break;

                                case Utils.ClassificationType.CRITICAL_ISSUE:
                                    specialState = PartSpecialState.CRITICAL_ISSUE;
                                    break;

                                default:
                                    specialState = PartSpecialState.NOT_REVIEWED;
                                    break;
                            }

                            string nodeName = null;
                            bool renamedByPropertyName = false;
                            // Each stored original element is parsed to learn its name and is then
                            // copied, whole, into the left buffer.
                            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(diffDescr.originalElement)))
                            {
                                using (XmlReader xmlReader = XmlReader.Create(stream))
                                {
                                    xmlReader.MoveToContent();
                                    nodeName = xmlReader.Name;
                                    // Same XMLDBAPI rule as the full build. An element whose name
                                    // starts with P and that has exactly one attribute, named n,
                                    // is labelled by that attribute's value; for example, <P1
                                    // n="Width"/> becomes Width.
                                    if (objectType == Utils.ObjectType.XMLDBAPI && nodeName.StartsWith("P"))
                                    {
                                        if (xmlReader.AttributeCount == 1 && xmlReader.MoveToFirstAttribute())
                                        {
                                            if (xmlReader.Name.Equals("n"))
                                            {
                                                nodeName = xmlReader.Value;
                                                renamedByPropertyName = true;
                                            }
                                        }
                                    }
                                    // Moves back to the element so that writeXml starts on the
                                    // element and not on its attribute.
                                    xmlReader.MoveToElement();
                                    writeXml(xmlReader, leftWriter);
                                }
                            }

                            string pathWithoutRenames = currentPath;
                            // The profile path of a missing element is the suffix-stripped path of
                            // its parent plus its own name. A trailing _digits is removed unless
                            // the name came from the n attribute, so Folder_3 under parent path
                            // A/B gives A/B/Folder.
                            string pathToRoot = string.Join("/", curPathWithoutRenames.ToArray().Reverse());

                            if (nodeName != null)
                            {
                                pathWithoutRenames += (string.IsNullOrEmpty(pathWithoutRenames) ? string.Empty : "/") + nodeName;

                                if (!renamedByPropertyName && System.Text.RegularExpressions.Regex.IsMatch(nodeName, @"^.*_[0-9]+$"))
                                    nodeName = nodeName.Substring(0, nodeName.LastIndexOf('_'));

                                pathToRoot += (string.IsNullOrEmpty(pathToRoot) ? string.Empty : "/") + nodeName;
                            }

                            leftWriter.Flush();
                            curLeftPart.Flush();
                            string leftContent = null;
                            curLeftPart.Position = 0;
                            using (StreamReader reader = new StreamReader(curLeftPart, Encoding.UTF8, false, 8192, true))
                            {
                                leftContent = reader.ReadToEnd();
                            }

                            // The reporting column stays empty because the element has no
                            // counterpart in the reporting file.
                            parts.Add(new PartInfo(type, specialState, leftContent, "", nodeName, pathToRoot));
                            curLeftPart.SetLength(0);
                        }
                    }

                    // The parent's own end tag is written after its missing children, so it
                    // becomes the start of the next REGULAR part.
                    rightWriter.WriteEndElement();

                    // Outside a difference, the right buffer is cut back to the cap after each
                    // write, which keeps memory bounded on large files.
                    if (curDiff == null && curRightPart.Length > REGULAR_PART_SIZE_LIMIT)
                    {
                        curRightPart.SetLength(REGULAR_PART_SIZE_LIMIT);
                    }
                }

                // The document element was never pushed, because it opened at depth 0. Nothing is
                // popped when it closes at depth 1.
                if (curDepth != 1)
                {
                    curPath.Pop();
                    curPathWithoutRenames.Pop();
                    curXPath.Pop();
                }

                // Dropping the counters for this element's children restarts sibling numbering
                // under the next parent; the depth then steps back to the parent's level.
                countByDepth.Remove(curDepth);
                curDepth--;
            }


            /// <summary>
            /// Only stores the settings; no work happens until buildParts.
            /// </summary>
            public PartsBuilder(string comparisonID, string reportingFilePath, XmlDocument comparisonResultsDocument, bool renameXIds, bool showOnlyMismatches, Utils.ObjectType objectType)
            {
                this.comparisonID = comparisonID;
                this.comparisonResultsDocument = comparisonResultsDocument;
                this.renameXIds = renameXIds;
                this.reportingFilePath = reportingFilePath;
                this.showOnlyMismatches = showOnlyMismatches;
                this.objectType = objectType;
            }

            /// <summary>
            /// Loads the differences for the comparison, indexes the MISSING ones by parent, then
            /// runs one of the two builds. The result accumulates in parts.
            /// </summary>
            public void buildParts()
            {
                // The comparison element is looked up by passing comparisonID as both ID
                // arguments.
                XmlElement comparisonElement = Utils.getComparisonStatusForComparisonID(comparisonID, comparisonID, comparisonResultsDocument);
                Dictionary<string, Utils.DifferenceDescription> childDiffsByKey;
                diffsByPath = Utils.getDifferencesFromTestElement(comparisonElement, out childDiffsByKey, false);

                foreach (string path in diffsByPath.Keys)
                {
                    Utils.DifferenceDescription diffDescr = diffsByPath[path];
                    if (diffDescr.differenceType != Utils.DifferenceType.MISSING)
                        continue;

                    // The parent path is everything before the last slash. A key with no slash
                    // belongs to the document element and is filed under the empty string; for
                    // example, "A/B/C" goes under "A/B" and "C" goes under "".
                    string curPath = "";
                    if (path.Contains("/") == true)
                        curPath = path.Substring(0, path.LastIndexOf('/'));
                    List<Utils.DifferenceDescription> currentMissingList = new List<Utils.DifferenceDescription>();

                    // Several missing siblings share one list, which keeps the order in which the
                    // keys were enumerated.
                    if (missesByPaths.ContainsKey(curPath) == true)
                    {
                        currentMissingList = missesByPaths[curPath];
                    }
                    else
                    {
                        missesByPaths.Add(curPath, currentMissingList);
                    }

                    currentMissingList.Add(diffDescr);
                }

                if (showOnlyMismatches)
                {
                    buildMismatchesOnly(objectType);
                }
                else
                {
                    buildComplete(reportingFilePath, objectType, renameXIds);
                }
            }

            /// <summary>
            /// Opens the ancestors of a difference under a synthetic "WelriLor" root. First it
            /// closes every element of lastAddedPath beyond the common prefix, then it opens the
            /// segments not yet in existingPaths. Example: last "WelriLor/A/B", new key "A/C/x"
            /// closes B and opens C.
            /// </summary>
            private void addPath(string pathToAdd, XmlWriter writer, HashSet<string> existingPaths, ref string lastAddedPath)
            {
                // 1. Normalize pathToAdd
                if (pathToAdd.Contains('/'))
                    pathToAdd = pathToAdd.Substring(0, pathToAdd.LastIndexOf('/'));
                else
                    pathToAdd = string.Empty;

                pathToAdd = "WelriLor" + (string.IsNullOrEmpty(pathToAdd) ? "" : "/") + pathToAdd;
                string[] splittedPathToAdd = pathToAdd.Split('/');

                // 2. Check if we need to go up the XML structure before adding pathToAdd
                if (string.IsNullOrEmpty(lastAddedPath) == false)
                {
                    string[] splittedLastAddedPath = lastAddedPath.Split('/');

                    int indexToStartWith = 0;
                    while (indexToStartWith < splittedLastAddedPath.Length && indexToStartWith < splittedPathToAdd.Length
                        && splittedLastAddedPath[indexToStartWith] == splittedPathToAdd[indexToStartWith])
                    {
                        indexToStartWith++;
                    }

                    while (indexToStartWith < splittedLastAddedPath.Length)
                    {
                        writer.WriteEndElement();
                        indexToStartWith++;
                    }
                }

                // 3. Add pathToAdd to XML structure if it's not present yet

                // 3.1. Build existing path
                StringBuilder sb = new StringBuilder();
                foreach (string item in splittedPathToAdd)
                {
                    if (sb.Length != 0)
                        sb.Append('/');

                    sb.Append(item);
                    string newlyAddedPath = sb.ToString();
                    
                    if (existingPaths.Contains(newlyAddedPath) == false)
                    {
                        string subElementToAdd = item;
                        if (subElementToAdd.Contains('['))
                            subElementToAdd = subElementToAdd.Substring(0, subElementToAdd.LastIndexOf('['));

                        existingPaths.Add(newlyAddedPath);
                        writer.WriteStartElement(subElementToAdd);
                    }
                }

                lastAddedPath = pathToAdd;
            }

            /// <summary>
            /// Builds a compact view that holds only the differing elements. Each one is wrapped in
            /// its ancestor elements, opened by addPath under a WelriLor root. The ancestor tags
            /// are emitted as a REGULAR part, and the element itself as a mismatch part. Nothing is
            /// read from the reporting file, and REGULAR parts here are not capped.
            /// </summary>
            private void buildMismatchesOnly(Utils.ObjectType objectType)
            {
                string lastAddedResultsPath = string.Empty;
                string lastAddedSourcePath = string.Empty;

                // Sorting by key keeps elements with a shared parent next to each other, so
                // addPath can leave those ancestors open between them.
                List<KeyValuePair<string, Utils.DifferenceDescription>> differencesSortedByPath = diffsByPath.OrderBy(item => item.Key).ToList();

                // Each side tracks its own set of opened ancestor paths and its own last path,
                // although both sides receive the same sequence of calls.
                HashSet<string> currentResultsPath = new HashSet<string>();
                HashSet<string> currentSourcePath = new HashSet<string>();

                MemoryStream leftStream = new MemoryStream();
                MemoryStream rightStream = new MemoryStream();
                // Fragment conformance allows several top-level pieces and unclosed elements in
                // one buffer. Indent with empty IndentChars puts each node on its own line without
                // leading spaces.
                XmlWriterSettings settings = new XmlWriterSettings
                {
                    OmitXmlDeclaration = true,
                    ConformanceLevel = ConformanceLevel.Fragment,
                    Indent = true,
                    IndentChars = string.Empty
                };
                
                XmlWriter writerLeft = XmlWriter.Create(leftStream, settings);
                XmlWriter writerRight = XmlWriter.Create(rightStream, settings);

                foreach (KeyValuePair<string, Utils.DifferenceDescription> item in differencesSortedByPath)
                {
                    string curPath = item.Key;
                    Utils.DifferenceDescription diffDescr = item.Value;

                    addPath(curPath, writerLeft, currentResultsPath, ref lastAddedResultsPath);
                    addPath(curPath, writerRight, currentSourcePath, ref lastAddedSourcePath);

                    writerLeft.Flush();
                    writerRight.Flush();
                    leftStream.Flush();
                    rightStream.Flush();
                    // Whatever addPath just wrote, the closing tags of the previous branch and the
                    // opening tags of this one, becomes a REGULAR part. Each side keeps its own
                    // text.
                    if (leftStream.Length > 0 || rightStream.Length > 0)
                    {
                        string leftRegularContent = null;
                        leftStream.Position = 0;
                        using (StreamReader reader = new StreamReader(leftStream, Encoding.UTF8, false, 8192, true))
                        {
                            leftRegularContent = reader.ReadToEnd();
                        }
                        string regularContent = null;
                        rightStream.Position = 0;
                        using (StreamReader reader = new StreamReader(rightStream, Encoding.UTF8, false, 8192, true))
                        {
                            regularContent = reader.ReadToEnd();
                        }
                        parts.Add(new PartInfo(PartState.REGULAR, PartSpecialState.NONE, leftRegularContent, regularContent));
                        leftStream.SetLength(0);
                        rightStream.SetLength(0);
                    }

                    // The left side receives the original element for DIFF and MISSING, and the
                    // right side the reporting element for DIFF and EXTRA. So a MISSING part has
                    // an empty right column and an EXTRA part an empty left one.
                    if (diffDescr.differenceType == Utils.DifferenceType.DIFF || diffDescr.differenceType == Utils.DifferenceType.MISSING)
                    {
                        using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(diffDescr.originalElement)))
                        {
                            using (XmlReader xmlReader = XmlReader.Create(stream))
                            {
                                xmlReader.MoveToContent();
                                writeXml(xmlReader, writerLeft);
                            }
                        }
                    }

                    if ((diffDescr.differenceType == Utils.DifferenceType.DIFF || diffDescr.differenceType == Utils.DifferenceType.EXTRA) &&
                        diffDescr.reportingElement != null)
                    {
                        using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(diffDescr.reportingElement)))
                        {
                            using (XmlReader xmlReader = XmlReader.Create(stream))
                            {
                                xmlReader.MoveToContent();
                                writeXml(xmlReader, writerRight);
                            }
                        }
                    }


                    // Unlike the full build, MISSING keeps its own state here, because missing
                    // elements pass through this same loop.
                    PartState type;
                    switch (diffDescr.differenceType)
                    {
                        case Utils.DifferenceType.DIFF:
                        type = PartState.DIFFERENCE;
                        break;

                        case Utils.DifferenceType.MISSING:
                        type = PartState.MISSING;
                        break;

                        default:
                        type = PartState.EXTRA;
                        break;
                    }

                    PartSpecialState specialState;
                    switch (diffDescr.classificationType)
                    {
                        case Utils.ClassificationType.KNOWN_ISSUE:
                        specialState = PartSpecialState.KNOWN_ISSUE;
                        break;

                        case Utils.ClassificationType.IGNORE:
                        specialState = PartSpecialState.IGNORE;
                        break;

                        case Utils.ClassificationType.TRIAGE:
                        specialState = PartSpecialState.TRIAGE;
                        break;

                        case Utils.ClassificationType.RESOLVED:
                        specialState = PartSpecialState.RESOLVED;
                        break;

                        case Utils.ClassificationType.CRITICAL_ISSUE:
                        specialState = PartSpecialState.CRITICAL_ISSUE;
                        break;

                        default:
                        specialState = PartSpecialState.NOT_REVIEWED;
                        break;
                    }

                    // Each key segment is reduced to a bare name for the profile path: a trailing
                    // [index] is cut, otherwise a trailing _digits. For example,
                    // "Root/Item[2]/Val_3" gives "Root/Item/Val" with node name Val. A segment
                    // such as X_1[0] loses only its index.
                    string[] splittedPath = curPath.Split('/');
                    List<string> entryNames = new List<string>();
                    foreach (string st in splittedPath)
                    {
                        string namePart = st;
                        if (namePart.Contains('['))
                        {
                            namePart = namePart.Substring(0, namePart.LastIndexOf('['));
                        }
                        else if (System.Text.RegularExpressions.Regex.IsMatch(namePart, @"^.*_[0-9]+$"))
                        {
                            namePart = namePart.Substring(0, namePart.LastIndexOf('_'));
                        }
                        entryNames.Add(namePart);
                    }
                    string pathFromRoot = string.Join("/", entryNames.ToArray());
                    string nodeNameFull = pathFromRoot;
                    if (nodeNameFull.Contains('/'))
                        nodeNameFull = nodeNameFull.Substring(nodeNameFull.LastIndexOf('/') + 1);

                    // write parts
                    writerLeft.Flush();
                    writerRight.Flush();
                    leftStream.Flush();
                    rightStream.Flush();
                    // The mismatch part holds only what was written since the REGULAR part was
                    // taken, that is, the element or elements themselves.
                    string leftContent = null;
                    leftStream.Position = 0;
                    using (StreamReader reader = new StreamReader(leftStream, Encoding.UTF8, false, 8192, true))
                    {
                        leftContent = reader.ReadToEnd();
                    }
                    string rightContent = null;
                    rightStream.Position = 0;
                    using (StreamReader reader = new StreamReader(rightStream, Encoding.UTF8, false, 8192, true))
                    {
                        rightContent = reader.ReadToEnd();
                    }

                    parts.Add(new PartInfo(type, specialState, leftContent, rightContent, nodeNameFull, pathFromRoot));
                    leftStream.SetLength(0);
                    rightStream.SetLength(0);
                }

                // write the last parts and close current parents
                addPath(string.Empty, writerLeft, currentResultsPath, ref lastAddedResultsPath);
                addPath(string.Empty, writerRight, currentSourcePath, ref lastAddedSourcePath);

                // addPath(empty) leaves "WelriLor" open on each side, so one more end tag closes
                // the root.
                writerLeft.WriteEndElement();
                writerRight.WriteEndElement();

                writerLeft.Flush();
                writerRight.Flush();
                leftStream.Flush();
                rightStream.Flush();

                // The closing tags become a final REGULAR part. When there are no differences at
                // all, addPath opens WelriLor on each side, so this part is just that element
                // opened and closed.
                if (leftStream.Length > 0 || rightStream.Length > 0)
                {
                    string leftRegularContent = null;
                    leftStream.Position = 0;
                    using (StreamReader reader = new StreamReader(leftStream, Encoding.UTF8, false, 8192, true))
                    {
                        leftRegularContent = reader.ReadToEnd();
                    }
                    string regularContent = null;
                    rightStream.Position = 0;
                    using (StreamReader reader = new StreamReader(rightStream, Encoding.UTF8, false, 8192, true))
                    {
                        regularContent = reader.ReadToEnd();
                    }
                    parts.Add(new PartInfo(PartState.REGULAR, PartSpecialState.NONE, leftRegularContent, regularContent));
                    leftStream.SetLength(0);
                    rightStream.SetLength(0);
                }
            }

            /// <summary>
            /// Streams the reporting file once and writes every node to the right buffer. Context
            /// outside differences is kept only up to the cap. It is flushed as a REGULAR part when
            /// a difference starts, when a parent with missing children closes, or when the file
            /// ends. A difference covers the element whose path matches a key, plus its whole
            /// subtree; for DIFF, the stored original element fills the left buffer. Paths are
            /// tracked in three stacks (names, suffix-stripped names, names with a zero-based
            /// sibling index).
            /// </summary>
            private void buildComplete(string reportingFilePath, Utils.ObjectType objectType, bool reanameXIds)
            {
                // Forces a full collection before buffering the file; another follows at the end.
                GC.Collect();

                Stack<string> curPath = new Stack<string>();
                Stack<string> curPathWithoutRenames = new Stack<string>();
                Stack<string> curXPath = new Stack<string>();
                Dictionary<int, Dictionary<string, int>> countByDepth = new Dictionary<int, Dictionary<string, int>>();
                int curDepth = 0;

                MemoryStream leftStream = new MemoryStream();
                MemoryStream rightStream = new MemoryStream();
                XmlWriterSettings settings = new XmlWriterSettings
                {
                    OmitXmlDeclaration = true,
                    ConformanceLevel = ConformanceLevel.Fragment,
                    Indent = true,
                    IndentChars = string.Empty
                };

                XmlWriter writerLeft = XmlWriter.Create(leftStream, settings);
                XmlWriter writerRight = XmlWriter.Create(rightStream, settings);
                int writeDiffToDepth = -1;

                // The counter at depth 0 holds the name count of the document element itself.
                countByDepth.Add(0, new Dictionary<string, int>());

                Utils.DifferenceDescription curDiff = null;
                // FileShare.ReadWrite lets the file be opened even while another handle has it
                // open for writing.
                using (FileStream reportingFileStream = new FileStream(reportingFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (XmlReader reader = XmlReader.Create(reportingFileStream))
                    {
                        // Skips the declaration and leading whitespace so the loop starts on the
                        // document element.
                        reader.MoveToContent();

                        do
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                Dictionary<string, int> counter = countByDepth[curDepth];
                                bool isEmptyElement = reader.IsEmptyElement;
                                int indexByName;
                                string nodeName = reader.Name;

                                bool renamedByPropertyName = false;
                                // With renameXIds, any name that contains xId followed by digits
                                // becomes plain xId, because the pattern is not anchored. For
                                // example, both xId17 and RowxId3 become xId.
                                if (reanameXIds && System.Text.RegularExpressions.Regex.IsMatch(nodeName, @"xId[0-9]+"))
                                    nodeName = "xId";
                                // XMLDBAPI property elements are keyed by their n attribute. The
                                // reader is moved back to the element afterwards so Name, Prefix
                                // and the attributes below refer to the element again.
                                if (objectType == Utils.ObjectType.XMLDBAPI && nodeName.StartsWith("P"))
                                {
                                    if (reader.AttributeCount == 1)
                                    {
                                        reader.MoveToFirstAttribute();
                                        if (reader.Name.Equals("n"))
                                        {
                                            nodeName = reader.Value;
                                            renamedByPropertyName = true;
                                        }
                                    }
                                    reader.MoveToElement();
                                }
                                // Counts same-named siblings under the current parent. The first
                                // Item gets 1 and the second gets 2, which become the XPath
                                // segments Item[0] and Item[1].
                                if (counter.ContainsKey(nodeName))
                                {
                                    indexByName = counter[nodeName] + 1;
                                    counter[nodeName] = indexByName;
                                }
                                else
                                {
                                    indexByName = 1;
                                    counter.Add(nodeName, indexByName);
                                }

                                // A variant without a trailing _digits, skipped when the name came
                                // from the n attribute; for example, Folder_12 becomes Folder.
                                string nodeNameWithFoldername = nodeName;
                                if (!renamedByPropertyName && System.Text.RegularExpressions.Regex.IsMatch(nodeNameWithFoldername, @"^.*_[0-9]+$"))
                                    nodeNameWithFoldername = nodeNameWithFoldername.Substring(0, nodeNameWithFoldername.LastIndexOf('_'));

                                // The document element is left out of all paths, so keys are
                                // relative to it.
                                if (curDepth != 0)
                                {
                                    curPath.Push(nodeName);
                                    curPathWithoutRenames.Push(nodeNameWithFoldername);
                                    curXPath.Push(nodeName + "[" + (indexByName - 1) + "]");
                                }

                                curDepth++;
                                // Fresh counter for this element's children, removed again in
                                // processEndElement.
                                countByDepth.Add(curDepth, new Dictionary<string, int>());

                                string curPathStr = string.Join("/", curPath.ToArray().Reverse());
                                string curXPathStr = string.Join("/", curXPath.ToArray().Reverse());
                                // A new difference starts only when none is open, so keys that
                                // match nested elements inside an open difference do not split it
                                // into separate parts.
                                if (curDiff == null && (diffsByPath.ContainsKey(curPathStr) || diffsByPath.ContainsKey(curXPathStr)))
                                {
                                    writerLeft.Flush();
                                    writerRight.Flush();
                                    leftStream.Flush();
                                    rightStream.Flush();
                                    if (leftStream.Length > 0 || rightStream.Length > 0)
                                    {
                                        // Pending context is taken from the right buffer only, at
                                        // most REGULAR_PART_SIZE_LIMIT characters, and shown
                                        // identically in both columns.
                                        string regularContent = null;
                                        rightStream.Position = 0;
                                        using (StreamReader streamReader = new StreamReader(rightStream, Encoding.UTF8, false, REGULAR_PART_SIZE_LIMIT, true))
                                        {
                                            char[] buffer = new char[REGULAR_PART_SIZE_LIMIT];
                                            int bytesRead = streamReader.Read(buffer, 0, buffer.Length);
                                            regularContent = new string(buffer, 0, bytesRead);
                                        }
                                        parts.Add(new PartInfo(PartState.REGULAR, PartSpecialState.NONE, regularContent, regularContent));
                                        leftStream.SetLength(0);
                                        rightStream.SetLength(0);
                                    }

                                    // writeDiffToDepth marks the depth whose end tag will close
                                    // this difference.
                                    curDiff = diffsByPath.ContainsKey(curPathStr) ? diffsByPath[curPathStr] : diffsByPath[curXPathStr];
                                    writeDiffToDepth = curDepth;
                                }

                                // The element's real prefix and name are written, not the renamed
                                // nodeName, because renames only affect path matching.
                                writerRight.WriteStartElement(reader.Prefix, reader.Name, reader.NamespaceURI);
                                if (reader.HasAttributes)
                                {
                                    while (reader.MoveToNextAttribute())
                                    {
                                        writerRight.WriteAttributeString(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
                                    }
                                }

                                // Outside a difference, anything beyond the cap is cut off so the
                                // right buffer never grows past it.
                                if (curDiff == null && rightStream.Length > REGULAR_PART_SIZE_LIMIT)
                                {
                                    rightStream.SetLength(REGULAR_PART_SIZE_LIMIT);
                                }

                                // The original side of a DIFF is written once, when its top
                                // element opens. An EXTRA difference leaves the left buffer empty.
                                if (curDiff != null && curDiff.differenceType == Utils.DifferenceType.DIFF && curDepth == writeDiffToDepth)
                                {
                                    using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(curDiff.originalElement)))
                                    {
                                        using (XmlReader xmlReader = XmlReader.Create(stream))
                                        {
                                            xmlReader.MoveToContent();
                                            writeXml(xmlReader, writerLeft);
                                        }
                                    }
                                }

                                // A self-closing element yields no EndElement node, so it is
                                // closed here at once. This may also complete a difference.
                                if (isEmptyElement)
                                {
                                    processEndElement(ref curDiff, writerLeft, writerRight,
                                    ref curDepth, ref writeDiffToDepth,
                                    leftStream, rightStream,
                                    curPath, curXPath, curPathWithoutRenames, countByDepth);
                                }

                                if (curDiff == null && rightStream.Length > REGULAR_PART_SIZE_LIMIT)
                                {
                                    rightStream.SetLength(REGULAR_PART_SIZE_LIMIT);
                                }
                            }
                            else if (reader.NodeType == XmlNodeType.EndElement)
                            {
                                // Every real end tag goes through the same handler as self-closing
                                // elements, so depth, stacks and counters stay in step.
                                processEndElement(ref curDiff, writerLeft, writerRight, 
                                    ref curDepth, ref writeDiffToDepth, 
                                    leftStream, rightStream,
                                    curPath, curXPath, curPathWithoutRenames, countByDepth);
                            }
                            else if (reader.NodeType == XmlNodeType.Comment)
                            {
                                // Comments, CDATA and text go to the right buffer only; the left
                                // side of a difference comes solely from the stored original
                                // element.
                                writerRight.WriteComment(reader.Value);

                                if (curDiff == null && rightStream.Length > REGULAR_PART_SIZE_LIMIT)
                                {
                                    rightStream.SetLength(REGULAR_PART_SIZE_LIMIT);
                                }
                            }
                            else if (reader.NodeType == XmlNodeType.CDATA)
                            {
                                writerRight.WriteCData(reader.Value);

                                if (curDiff == null && rightStream.Length > REGULAR_PART_SIZE_LIMIT)
                                {
                                    rightStream.SetLength(REGULAR_PART_SIZE_LIMIT);
                                }
                            }
                            else if (reader.NodeType == XmlNodeType.Text)
                            {
                                writerRight.WriteString(reader.Value);

                                if (curDiff == null && rightStream.Length > REGULAR_PART_SIZE_LIMIT)
                                {
                                    rightStream.SetLength(REGULAR_PART_SIZE_LIMIT);
                                }
                            }
                        }
                        while (reader.Read());

                        // Whatever context remains becomes a last REGULAR part, with the same cap;
                        // then the writers and streams are disposed.
                        writerLeft.Flush();
                        writerRight.Flush();
                        leftStream.Flush();
                        rightStream.Flush();

                        if (leftStream.Length > 0 || rightStream.Length > 0)
                        {
                            string regularContent = null;
                            rightStream.Position = 0;
                            using (StreamReader streamReader = new StreamReader(rightStream, Encoding.UTF8, false, REGULAR_PART_SIZE_LIMIT, true))
                            {
                                char[] buffer = new char[REGULAR_PART_SIZE_LIMIT];
                                int bytesRead = streamReader.Read(buffer, 0, buffer.Length);
                                regularContent = new string(buffer, 0, bytesRead);
                            }
                            parts.Add(new PartInfo(PartState.REGULAR, PartSpecialState.NONE, regularContent, regularContent));
                        }

                        writerLeft.Dispose();
                        writerRight.Dispose();
                        leftStream.Dispose();
                        rightStream.Dispose();
                    }
                }
                // Second forced collection, after the file and buffers have been released.
                System.GC.Collect();

            }

            /// <summary>
            /// Returns the builder's own list rather than a copy; it is empty until buildParts has
            /// run.
            /// </summary>
            public List<PartInfo> getParts()
            {
                return parts;
            }
            
        }

        #region List items

        /// <summary>
        /// Row model for one part, bound to the ListView. It holds the chosen status, whether the
        /// profile entry is keyed by node name or by path, and a comment. Changing any of them
        /// through the properties can also update matching rows (see setTypeAndComment). It also
        /// keeps the TextBoxes created for its row so search can select text in them.
        /// </summary>
        private class ListItem : NotifyPropertyChangedHelper
        {
            /// <summary>
            /// Status index: 0 to 4 mean Resolved, Ignore, Critical Issue, Triage and Known Issue,
            /// and 5 means no entry. buildItems and onApplyClick use the same order.
            /// </summary>
            private int entryTypeIndex = 5;
            private int namePathTypeIndex = (int)MismatchesProfileParser.NamePathType.NAME;

            private Visibility visibility;
            private string comment;

            /// <summary>
            /// The list whose ItemsSource is scanned when an edit spreads to other rows; while it
            /// or its ItemsSource is null, nothing spreads.
            /// </summary>
            private ListView list = null;

            /// <summary>
            /// Copied from the originating part. Rows where either value is null are skipped when
            /// edits spread.
            /// </summary>
            private string nodeName;
            private string nodePath;

            private bool isAutoIgnore = false;

            public TwoSidedXmlComparisonDialog.PartInfo OriginatingPart { get; }

            public string OriginalContentText { get; set; }
            public string ReportingContentText { get; set; }

            /// <summary>
            /// Set by the Initialized handlers once the row's template exists, so they stay null
            /// for rows that were never realised.
            /// </summary>
            public TextBox OriginalContentBox { get; set; }
            public TextBox ReportingContentBox { get; set; }

            public SolidColorBrush OriginalContentColor { get; set; }
            public SolidColorBrush ReportingContentColor { get; set; }

            /// <summary>
            /// Display text for EntryTypeIndex; any index outside 0 to 4 reads Not Reviewed.
            /// </summary>
            public string EntryTypeValue
            {
                get
                {
                    switch (EntryTypeIndex)
                    {
                        case 0:
                            return "Resolved";

                        case 1:
                            return "Ignore";

                        case 2:
                            return "Critical Issue";

                        case 3:
                            return "Triage";

                        case 4:
                            return "Known Issue";

                        default:
                            return "Not Reviewed";
                    }
                }
            }
            public int EntryTypeIndex {
                get
                {
                    return entryTypeIndex;
                }
                set
                {
                    setTypeAndComment(value, namePathTypeIndex, comment, true);
                }
            }

            public int NamePathTypeIndex {
                get
                {
                    return namePathTypeIndex;
                }
                set
                {
                    setTypeAndComment(entryTypeIndex, value, comment, true);
                }
            }

            /// <summary>
            /// Applies a status, a mode and a comment, raising a change notification only for
            /// values that really differ. A null comment leaves the stored one in place. When
            /// affectOthers is true and something changed, rows with the same part state are
            /// updated too, through calls with affectOthers false, so the update goes no further
            /// than one level.
            /// </summary>
            private void setTypeAndComment(int entryIndex, int namePathIndex, string comment, bool affectOthers)
            {
                int oldEntryType = entryTypeIndex;
                int oldNamePathType = namePathTypeIndex;
                string oldComment = this.comment;

                if (entryTypeIndex != entryIndex)
                {
                    entryTypeIndex = entryIndex;
                    NotifyPropertyChanged("EntryTypeIndex");
                }
                if (namePathTypeIndex != namePathIndex)
                {
                    namePathTypeIndex = namePathIndex;
                    NotifyPropertyChanged("NamePathTypeIndex");
                }

                if (comment != null && (this.comment == null || !this.comment.Equals(comment)))
                {
                    this.comment = comment;
                    NotifyPropertyChanged("Comment");
                }

                // During construction the list's ItemsSource is not assigned yet, so property sets
                // made while rows are being built never reach other rows.
                if (affectOthers && list != null && list.ItemsSource != null && !( oldEntryType == entryIndex &&
                    oldNamePathType == namePathIndex &&
                    oldComment.Equals(comment) ) )
                {
                    foreach (ListItem item in list.ItemsSource as List<ListItem>)
                    {
                        if (item.OriginatingPart.state != OriginatingPart.state)
                            continue;

                        if (item.nodeName == null || item.nodePath == null)
                            continue;

                        // Clearing to Not Reviewed: each reviewed row that matches by its own mode
                        // (same name in NAME mode, same path in PATH mode) is cleared too. It
                        // keeps its mode and takes this comment.
                        if (entryIndex == 5)
                        {
                            if (item.entryTypeIndex != 5 &&
                                item.namePathTypeIndex == (int)MismatchesProfileParser.NamePathType.NAME &&
                                item.nodeName.Equals(nodeName))
                            {
                                item.setTypeAndComment(entryIndex, item.namePathTypeIndex, comment, false);
                            }
                            else if (item.entryTypeIndex != 5 &&
                                item.namePathTypeIndex == (int)MismatchesProfileParser.NamePathType.PATH &&
                                item.nodePath.Equals(nodePath))
                            {
                                item.setTypeAndComment(entryIndex, item.namePathTypeIndex, comment, false);
                            }
                        }
                        else
                        {
                            // Setting a status in NAME mode copies status, mode and comment to
                            // every row with the same node name. In PATH mode, rows with the same
                            // path copy them; other NAME-mode rows with the same name, unless
                            // Resolved, are switched to PATH mode and keep their own status and
                            // comment.
                            if (namePathTypeIndex == (int)MismatchesProfileParser.NamePathType.NAME &&
                                item.nodeName.Equals(nodeName))
                            {
                                item.setTypeAndComment(entryIndex, namePathIndex, comment, false);
                            }
                            else if (namePathIndex == (int)MismatchesProfileParser.NamePathType.PATH)
                            {
                                if (item.nodePath.Equals(nodePath))
                                {
                                    item.setTypeAndComment(entryIndex, namePathIndex, comment, false);
                                }
                                else if (item.entryTypeIndex != 0 &&
                                    item.namePathTypeIndex == (int)MismatchesProfileParser.NamePathType.NAME &&
                                    item.nodeName.Equals(nodeName))
                                {
                                    item.setTypeAndComment(item.entryTypeIndex, (int)MismatchesProfileParser.NamePathType.PATH, item.comment, false);
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Auto-ignored rows are collapsed. Visibility is notified as well because its getter
            /// depends on this flag.
            /// </summary>
            public bool IsAutoIgnore
            {
                get
                {
                    return isAutoIgnore;
                }
                set
                {
                    isAutoIgnore = value;
                    NotifyPropertyChanged("IsAutoIgnore");
                    NotifyPropertyChanged("Visibility");
                }
            }

            public Visibility Visibility {
                get
                {
                    // Auto-ignore overrides the stored visibility, so the stored value comes back
                    // once the flag is cleared.
                    return isAutoIgnore ? Visibility.Collapsed : visibility;
                }
                set {
                    if (visibility != value)
                    {
                        visibility = value;
                        NotifyPropertyChanged("Visibility");
                    }
                }
            }

            /// <summary>
            /// Setting the comment goes through setTypeAndComment, so it spreads to matching rows
            /// like a status change does.
            /// </summary>
            public string Comment
            {
                get
                {
                    return comment;
                }
                set
                {
                    setTypeAndComment(entryTypeIndex, namePathTypeIndex, value, true);
                }
            }

            /// <summary>
            /// The property setters run before OriginatingPart, nodeName and nodePath are assigned.
            /// No spreading happens yet because the list has no ItemsSource at this point. Both
            /// columns share one text colour.
            /// </summary>
            public ListItem(ListView list, int entryTypeIndex, int namePathTypeIndex, Visibility visibility, Color textColor, string comment, PartInfo originatingPart, bool isAutoIgnore)
            {
                this.list = list;

                EntryTypeIndex = entryTypeIndex;
                NamePathTypeIndex = namePathTypeIndex;
                Visibility = visibility;
                Comment = comment;
                OriginatingPart = originatingPart;
                nodeName = originatingPart.nodeName;
                nodePath = originatingPart.pathFromRoot;
                
                OriginalContentText = originatingPart.originalContent;
                OriginalContentColor = new SolidColorBrush(textColor);

                ReportingContentText = originatingPart.reportingContent;
                ReportingContentColor = new SolidColorBrush(textColor);

                IsAutoIgnore = isAutoIgnore;
            }
        }

        #endregion

        #endregion


        /// <summary>
        /// Builds all parts synchronously from the reporting file, wraps them in rows and binds
        /// them to the list. Afterwards every mismatch row is switched to PATH mode through the
        /// property, which now may also spread to related rows because ItemsSource is set.
        /// </summary>
        public TwoSidedXmlComparisonDialog(string comparisonID, string reportingFilePath, XmlDocument comparisonResultsDocument, 
            MismatchesProfileParser.MismatchesProfile currentProfile, MismatchesProfileParser.MismatchesProfile newEntriesProfile,
            bool renameXIds, bool showOnlyMismatches, Utils.ObjectType objectType)
        {
            InitializeComponent();
            GC.Collect();

            // The reporting path is passed through Utils.AddExtendedLengthPathPrefix before the
            // builder opens it.
            reportingFilePath = Utils.AddExtendedLengthPathPrefix(reportingFilePath);

            this.comparisonID = comparisonID;
            this.currentProfile = currentProfile;
            this.newEntriesProfile = newEntriesProfile;
            List<PartInfo> parts = buildParts(comparisonID, reportingFilePath, comparisonResultsDocument, renameXIds, showOnlyMismatches, objectType);
            List<ListItem> items = buildItems(parts, list);
            list.ItemsSource = items;

            foreach (ListItem item in items)
            {
                // Only REGULAR parts carry NONE, so this condition selects every mismatch row,
                // overriding a NAME mode that was read from the profile.
                if (item.OriginatingPart.state != TwoSidedXmlComparisonDialog.PartState.REGULAR &&
                    item.OriginatingPart.specialState != TwoSidedXmlComparisonDialog.PartSpecialState.NONE)
                {
                    item.NamePathTypeIndex = (int)MismatchesProfileParser.NamePathType.PATH;
                }
            }
        }

        /// <summary>
        /// Raised by Apply with the comparison ID and true, after the profiles are updated and the
        /// popup has been asked to close.
        /// </summary>
        public event Action<string, bool> onApplyPressed;

        private List<PartInfo> buildParts(string comparisonID, string reportingFilePath, XmlDocument comparisonResultsDocument, 
            bool renameXIds, bool showOnlyMismatches, Utils.ObjectType objectType)
        {
            PartsBuilder builder = new PartsBuilder(comparisonID, reportingFilePath, comparisonResultsDocument, renameXIds, showOnlyMismatches, objectType);
            builder.buildParts();
            return builder.getParts();
        }

        /// <summary>
        /// Maps each part to a row. The colour comes from its classification. For visible mismatch
        /// rows, status, mode and comment come from the matching currentProfile entry, looked up by
        /// node name first and by path second.
        /// </summary>
        private List<ListItem> buildItems(List<PartInfo> parts, ListView list)
        {
            List<ListItem> items = new List<ListItem>();
            foreach(PartInfo part in parts)
            {
                Color textColor;
                Visibility visibility = Visibility.Visible;
                switch(part.specialState)
                {
                    case PartSpecialState.RESOLVED:
                    case PartSpecialState.IGNORE:
                        textColor = Colors.LimeGreen;
                        break;

                    case PartSpecialState.KNOWN_ISSUE:
                        textColor = Colors.Green;
                        break;

                    case PartSpecialState.TRIAGE:
                        textColor = Colors.Orange;
                        break;

                    case PartSpecialState.NOT_REVIEWED:
                        textColor = Colors.Firebrick;
                        break;

                    case PartSpecialState.CRITICAL_ISSUE:
                        textColor = Colors.Red;
                        break;

                    // Only REGULAR parts reach this branch. Their Hidden visibility keeps them out
                    // of Apply and leaves their status cell blank in the export.
                    default:
                        textColor = Colors.Black;
                        visibility = Visibility.Hidden;
                        break;
                }

                int entryIndex = 5; // no entry
                int namePathIndex = (int)MismatchesProfileParser.NamePathType.PATH;
                string comment = "";
                MismatchesProfileParser.EntryType origType = MismatchesProfileParser.EntryType.NOT_REVIEWED;
                if (visibility == Visibility.Visible && part.state != PartState.REGULAR)
                {
                    MismatchesProfileParser.MismatchType mismatchType =
                        part.state == PartState.DIFFERENCE ? MismatchesProfileParser.MismatchType.DIFF :
                        part.state == PartState.EXTRA ? MismatchesProfileParser.MismatchType.EXTRA :
                        MismatchesProfileParser.MismatchType.MISSING;

                    // Temporary entry built only as a lookup key for TryGetValue; its type and
                    // comment are placeholders.
                    MismatchesProfileParser.ProfileEntry tmpEntryByName = new MismatchesProfileParser.ProfileEntry(
                        null, MismatchesProfileParser.EntryType.NOT_REVIEWED, MismatchesProfileParser.TargetType.CELL,
                        comparisonID, new SortedDictionary<string, string>(), MismatchesProfileParser.NamePathType.NAME,
                        mismatchType, part.nodeName, string.Empty);
                    MismatchesProfileParser.ProfileEntry correspondingProfileEntry = null;
                    currentProfile.ProfileEntries.TryGetValue(tmpEntryByName, out correspondingProfileEntry);
                    if (correspondingProfileEntry == null)
                    {
                        MismatchesProfileParser.ProfileEntry tmpEntryByPath = new MismatchesProfileParser.ProfileEntry(
                            null, MismatchesProfileParser.EntryType.NOT_REVIEWED, MismatchesProfileParser.TargetType.CELL,
                            comparisonID, new SortedDictionary<string, string>(), MismatchesProfileParser.NamePathType.PATH,
                            mismatchType, part.pathFromRoot, string.Empty);
                        currentProfile.ProfileEntries.TryGetValue(tmpEntryByPath, out correspondingProfileEntry);
                    }

                    // Without a matching entry the row stays at index 5 with PATH mode and an
                    // empty comment.
                    if (correspondingProfileEntry != null)
                    {
                        switch (correspondingProfileEntry.EntryType)
                        {
                            case MismatchesProfileParser.EntryType.KNOWN_ISSUE:
                                entryIndex = 4;
                                break;

                            case MismatchesProfileParser.EntryType.TRIAGE:
                                entryIndex = 3;
                                break;

                            case MismatchesProfileParser.EntryType.CRITICAL_ISSUE:
                                entryIndex = 2;
                                break;

                            case MismatchesProfileParser.EntryType.IGNORE:
                                entryIndex = 1;
                                break;

                            case MismatchesProfileParser.EntryType.RESOLVED:
                                entryIndex = 0;
                                break;

                            default:
                                entryIndex = 5;
                                break;
                        }

                        origType = correspondingProfileEntry.EntryType;

                        // Single requires the stored entry to hold exactly one comment and throws
                        // otherwise.
                        MismatchesProfileParser.Comment comment1 = correspondingProfileEntry.Comments.Single().Value;
                        MismatchesProfileParser.NamePathType namePathType = comment1.NamePathType;
                        // NAME is stored as index 0 and anything else as 1, matching the
                        // conversion in onApplyClick.
                        namePathIndex = namePathType == MismatchesProfileParser.NamePathType.NAME ? 0 : 1;
                        comment = comment1.CurrentCommentMessage;
                    }
                }

                // A row classified IGNORE by the comparison but not marked Ignore in the profile
                // is auto-ignored and collapsed. For example, IGNORE with no profile entry leaves
                // origType at NOT_REVIEWED, so autoIgnore is true.
                bool autoIgnore = visibility == Visibility.Visible && part.specialState == PartSpecialState.IGNORE && (origType != MismatchesProfileParser.EntryType.IGNORE);
                ListItem item = new ListItem(list, entryIndex, namePathIndex, visibility, textColor, comment, part, autoIgnore);
                items.Add(item);
            }


            return items;
        }

        #region Event handlers

        /// <summary>
        /// Copies the selected rows as original text, a newline, then reporting text. Consecutive
        /// rows are appended with no separator between them.
        /// </summary>
        private void CtrlCCopyCmdExecutedFull(object sender, RoutedEventArgs e)
        {
            ListBox listBox = (ListBox)sender;
            IList selectedItems = listBox.SelectedItems;
            if (selectedItems != null)
            {
                StringBuilder sb = new StringBuilder();
                foreach(ListItem item in selectedItems)
                {
                    sb.Append(item.OriginalContentText);
                    sb.Append(Environment.NewLine);
                    sb.Append(item.ReportingContentText);
                }
                if (!string.IsNullOrEmpty(sb.ToString()))
                {
                    Clipboard.SetText(sb.ToString());
                }
            }
        }

        /// <summary>
        /// Finds the next occurrence of the text, ignoring case, starting from the selected row and
        /// the current text selection. It moves forward or backward through the rows, checking the
        /// original column and then the reporting column of each row. A hit selects the row and the
        /// matching characters; otherwise an information dialog reports the end or the start of the
        /// list.
        /// </summary>
        private void searchItemInList(string textToSearch, int startIndex, bool isForwardDirection)
        {
            // optimization - just to not calculate toLower over and over, try to think in all cases as it is lowercase string
            textToSearch = textToSearch.ToLower();
            // Backward search runs IndexOf on reversed strings with a reversed needle, so a single
            // forward scan serves both directions.
            string reversedTextToSearch = isForwardDirection ? textToSearch : new string(textToSearch.Reverse().ToArray());

            if (string.IsNullOrEmpty(textToSearch))
            {
                Application.Current.Dispatcher.Invoke(delegate { SolmeNex.Core.Utils.ReportException(new Exception("No text to search specified")); });
            }
            else
            {
                List<ListItem> curItems = (List<ListItem>)list.ItemsSource;
                // Only a search that starts from a selected row resumes after the existing text
                // selection; startIndex -1 means no row is selected.
                bool firstElementMatch = startIndex != -1;
                int count = curItems.Count;
                int indexInc = isForwardDirection ? 1 : -1;

                if (startIndex == -1)
                    startIndex = isForwardDirection ? 0 : count - 1;

                // j alternates 0 and 1, and i advances only after j was 1. So the visits are (row
                // 2, original), (row 2, reporting), (row 3, original) and so on, and in reverse
                // (row 2, original), (row 2, reporting), (row 1, original).
                for (int i = startIndex, j = 0; isForwardDirection ? i < count : i >= 0; i += indexInc * j, j = 1 - j)
                {
                    ListItem curItem = curItems[i];

                    // ReportingContentBox is null until its row's template is created. With a
                    // virtualised list, off-screen rows can have null boxes; both texts are still
                    // searched, and a hit there selects the row and ends the search.
                    TextBox textBox = (curItem.ReportingContentBox?.SelectionLength == 0) ? (j == 0 ? curItem.OriginalContentBox : curItem.ReportingContentBox) : curItem.ReportingContentBox;
                    string currentStr = ((curItem.ReportingContentBox?.SelectionLength ?? 0) == 0) ? (j == 0 ? curItem.OriginalContentText.ToLower() : curItem.ReportingContentText.ToLower()) :curItem.ReportingContentText.ToLower();
                    // When the reporting column already has a selection, only that column is
                    // searched for this row, and the next step moves on to the following row.
                    if (curItem.ReportingContentBox != null && curItem.ReportingContentBox.SelectionLength != 0)
                        j = 1;
                    currentStr = isForwardDirection ? currentStr : new string(currentStr.Reverse().ToArray());

                    int strLen = currentStr.Length;
                    // Forward example: text "abcabc", needle "bc", selection starting at 1, so
                    // IndexOf starts at 2 and finds 4. Backward: length 10, selection at 6, so
                    // from becomes 3 and the reversed scan starts at 4, which only finds matches
                    // ending before index 6.
                    int from = firstElementMatch && i == startIndex && textBox != null ? textBox.SelectionStart : (isForwardDirection ? -1 : strLen);
                    from = textBox != null && textBox.SelectionLength != 0 ? from : (isForwardDirection ? -1 : strLen);
                    from = isForwardDirection ? from : strLen - from - 1;

                    int foundIndex = currentStr.IndexOf(reversedTextToSearch, from + 1);
                    if (foundIndex != -1)
                    {
                        list.SelectedItem = curItem;
                        list.ScrollIntoView(curItem);
                        textBox = (curItem.ReportingContentBox?.SelectionLength == 0) ? (j == 0 ? curItem.OriginalContentBox : curItem.ReportingContentBox) : curItem.ReportingContentBox;
                        if (textBox != null)
                        {
                            textBox.Focus();
                            // Converts a reversed index back; with length 10, needle length 2 and
                            // reversed hit 4, the original start is 10 − 4 − 2 = 4.
                            foundIndex = isForwardDirection ? foundIndex : strLen - foundIndex - textToSearch.Length;
                            textBox.Select(foundIndex, textToSearch.Length);
                        }
                        return;
                    }
                    else
                    {
                        // Clearing the selection on a miss keeps a stale selection from steering
                        // the next column or the next search.
                        if (textBox != null)
                        {
                            textBox.SelectionLength = 0;
                        }
                    }
                }


                // The dialog is shown through the application dispatcher so it runs on the UI
                // thread.
                Application.Current.Dispatcher.Invoke(() => 
                {
                    TaskDialogOptions tdOptions = new TaskDialogOptions
                    {
                        CustomButtons = new[] { "&OK" },
                        Content = isForwardDirection ? "End of the list is reached" : "Start of the list is reached",
                        Owner = SolmeNex.Core.Utils.ActiveWindow,
                        Title = "No More Mismatches Found",
                        MainIcon = VistaTaskDialogIcon.Information
                    };

                    TaskDialog.Show(tdOptions);
                });
            }
        }

        private void searchNextClicked(object sender, RoutedEventArgs e)
        {
            searchItemInList(searchBox.Text, list.SelectedIndex, true);
        }

        private void searchPrevClicked(object sender, RoutedEventArgs e)
        {
            searchItemInList(searchBox.Text, list.SelectedIndex, false);
        }

        /// <summary>
        /// Writes every visible mismatch row into currentProfile. Rows that are new or changed also
        /// go into newEntriesProfile. Hidden REGULAR rows and collapsed auto-ignored rows are
        /// skipped. Then the popup is closed and onApplyPressed fires.
        /// </summary>
        private void onApplyClick(object sender, RoutedEventArgs e)
        {
            CommentsLibrary.CommentsLibraryEntry curEntry = currentProfile.GetOrAddCurrentCommentsLibraryEntry(comparisonID);

            StringBuilder sb = new StringBuilder();
            int itemsCount = (list.ItemsSource as List<ListItem>).Count;
            for (int i = 0; i < itemsCount; i++)
            {
                ListItem item = (list.ItemsSource as List<ListItem>)[i];

                if (item.Visibility != Visibility.Visible || item.OriginatingPart.state == PartState.REGULAR)
                    continue;

                // Same index order as EntryTypeValue: 0 Resolved through 4 Known Issue, anything
                // else Not Reviewed.
                MismatchesProfileParser.EntryType curType = item.EntryTypeIndex == 0 ? MismatchesProfileParser.EntryType.RESOLVED
                    : item.EntryTypeIndex == 1 ? MismatchesProfileParser.EntryType.IGNORE
                    : item.EntryTypeIndex == 2 ? MismatchesProfileParser.EntryType.CRITICAL_ISSUE
                    : item.EntryTypeIndex == 3 ? MismatchesProfileParser.EntryType.TRIAGE
                    : item.EntryTypeIndex == 4 ? MismatchesProfileParser.EntryType.KNOWN_ISSUE
                    : MismatchesProfileParser.EntryType.NOT_REVIEWED;

                MismatchesProfileParser.MismatchType mismatchType =
                    item.OriginatingPart.state == PartState.DIFFERENCE ? MismatchesProfileParser.MismatchType.DIFF :
                    item.OriginatingPart.state == PartState.EXTRA ? MismatchesProfileParser.MismatchType.EXTRA :
                    MismatchesProfileParser.MismatchType.MISSING;

                // Index 0 means NAME and any other index PATH; the key stored is the node name or
                // the path accordingly.
                MismatchesProfileParser.NamePathType namePathType = (MismatchesProfileParser.NamePathType)item.NamePathTypeIndex == 0 ? MismatchesProfileParser.NamePathType.NAME : MismatchesProfileParser.NamePathType.PATH;

                MismatchesProfileParser.ProfileEntry curEntryToAdd = new MismatchesProfileParser.ProfileEntry(
                    curEntry, curType, MismatchesProfileParser.TargetType.CELL,
                    comparisonID, new SortedDictionary<string, string>(), 
                    namePathType, mismatchType,
                    namePathType == MismatchesProfileParser.NamePathType.NAME ? item.OriginatingPart.nodeName : item.OriginatingPart.pathFromRoot,
                    item.Comment);
                MismatchesProfileParser.ProfileEntry correspondingProfileEntry = null;
                currentProfile.ProfileEntries.TryGetValue(curEntryToAdd, out correspondingProfileEntry);

                // An entry counts as new when no stored entry matches, or when the stored one
                // differs in status, name/path mode or comment text.
                bool isCurEntryNew = correspondingProfileEntry == null;

                if (correspondingProfileEntry != null)
                {
                    isCurEntryNew = isCurEntryNew || !correspondingProfileEntry.EntryType.Equals(curEntryToAdd.EntryType);
                    MismatchesProfileParser.Comment comment = correspondingProfileEntry.Comments.Single().Value;
                    isCurEntryNew = isCurEntryNew || !comment.NamePathType.Equals(namePathType);
                    isCurEntryNew = isCurEntryNew || comment.CurrentCommentMessage != item.Comment;
                }

                // Every row is added to currentProfile, changed or not; the second argument's
                // effect is defined by AddEntry.
                currentProfile.AddEntry(curEntryToAdd, true);
                if (isCurEntryNew)
                {
                    newEntriesProfile.AddEntry(curEntryToAdd, true);
                }
            }

            Application.Current.Dispatcher.Invoke(delegate { PopupGlobalChildWindow.Close(GlobalConfigs.mainWindow); });
            onApplyPressed?.Invoke(this.comparisonID, true);
        }

        /// <summary>
        /// Selects the next row, or the previous one, that is a mismatch not classified IGNORE.
        /// With row 3 selected, a forward search checks 4, 5 and so on. With nothing selected (-1),
        /// forward starts at 0 and backward at count − 1, through the adjusted sentinel.
        /// </summary>
        private void showMismatchInList(int startIndex, bool isForwardDirection)
        {
            List<ListItem> curItems = (List<ListItem>)list.ItemsSource;
            int count = curItems.Count;
            int indexInc = isForwardDirection ? 1 : -1;

            if (startIndex == -1)
                startIndex = isForwardDirection ? -1 : count;

            bool found = false;
            for (int i = startIndex + indexInc; isForwardDirection ? i < count : i >= 0; i += indexInc)
            {
                if (curItems[i].OriginatingPart.state != PartState.REGULAR && curItems[i].OriginatingPart.specialState != PartSpecialState.IGNORE)
                {
                    list.SelectedItems.Clear();
                    list.SelectedItem = curItems[i];
                    list.ScrollIntoView(curItems[i]);
                    found = true;
                    break;
                }
            }

            // Reaching the end without a hit is reported as an exception message through the
            // dispatcher.
            if (!found)
            {
                Application.Current.Dispatcher.Invoke(delegate { SolmeNex.Core.Utils.ReportException(new Exception("No mismatches found")); });
            }
        }

        private void showNextMismatchClicked(object sender, RoutedEventArgs e)
        {
            showMismatchInList(list.SelectedIndex, true);
        }

        /// <summary>
        /// Clears the text selections of rows that lose row selection, so the next search in them
        /// starts from the beginning.
        /// </summary>
        private void listSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (var removedItem in e.RemovedItems)
            {
                ListItem removedListItem = removedItem as ListItem;
                if (removedListItem == null)
                    continue;

                if (removedListItem.OriginalContentBox != null)
                {
                    removedListItem.OriginalContentBox.SelectionLength = 0;
                }
                if (removedListItem.ReportingContentBox != null)
                {
                    removedListItem.ReportingContentBox.SelectionLength = 0;
                }
            }
        }

        /// <summary>
        /// Links the original-content TextBox to its ListItem, found through the ContentPresenter
        /// that templates the row; search uses this link to select text.
        /// </summary>
        private void OriginalContentBoxInitialized(object sender, EventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox == null)
                return;

            ContentPresenter templatedParentPresenter = textBox.TemplatedParent as ContentPresenter;
            if (templatedParentPresenter == null)
                return;

            ListItem listItem = templatedParentPresenter.Content as ListItem;
            if (listItem == null)
                return;

            listItem.OriginalContentBox = textBox;
        }

        /// <summary>
        /// Same link for the reporting-content TextBox.
        /// </summary>
        private void ReportingContentBoxInitialized(object sender, EventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox == null)
                return;

            ContentPresenter templatedParentPresenter = textBox.TemplatedParent as ContentPresenter;
            if (templatedParentPresenter == null)
                return;

            ListItem listItem = templatedParentPresenter.Content as ListItem;
            if (listItem == null)
                return;

            listItem.ReportingContentBox = textBox;
        }

        /// <summary>
        /// Marks LostFocus as handled so ancestors do not process it further.
        /// </summary>
        private void ContentBoxLostFocus(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        private void showPrevMismatchClicked(object sender, RoutedEventArgs e)
        {
            showMismatchInList(list.SelectedIndex, false);
        }

        /// <summary>
        /// Scrolls by the raw wheel delta: a positive delta (wheel up) lowers the offset. Handling
        /// the event keeps inner controls from scrolling as well.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scv = (ScrollViewer)sender;
            scv.ScrollToVerticalOffset(scv.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        #endregion

        /// <summary>
        /// Nothing to load here; all parts are built in the constructor.
        /// </summary>
        public void loadResults() { }

        /// <summary>
        /// Exports every list row to a single-sheet workbook with columns for status, original
        /// content, reporting content and comment, then writes it to path. Rows that are not
        /// Visible get an empty status cell.
        /// </summary>
        public void exportToExcel(string path)
        {
            using (ExcelPackage excelDocument = new ExcelPackage())
            {
                var errorStyle = excelDocument.Workbook.Styles.CreateNamedStyle("errorStyle");
                errorStyle.Style.Font.Color.SetColor(System.Drawing.Color.Red);

                var successStyle = excelDocument.Workbook.Styles.CreateNamedStyle("successStyle");
                successStyle.Style.Font.Color.SetColor(System.Drawing.Color.Green);

                var diffStyle = excelDocument.Workbook.Styles.CreateNamedStyle("diffStyle");
                diffStyle.Style.Font.Color.SetColor(System.Drawing.Color.Blue);

                var headerStyle = excelDocument.Workbook.Styles.CreateNamedStyle("headerStyle");
                headerStyle.Style.Font.Bold = true;
                headerStyle.Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;

                var worksheet = excelDocument.Workbook.Worksheets.Add("Comparison Result");

                worksheet.Column(2).Width = 70;
                worksheet.Column(3).Width = 70;

                // The header goes on row 1, then writingRow becomes 1 and data is written at
                // writingRow + 2. So the first item lands on row 3 and row 2 stays empty.
                int writingRow = 0;

                worksheet.Cells[writingRow + 1, 1].StyleName = "headerStyle";
                worksheet.Cells[writingRow + 1, 1].Value = "Exception Status";

                worksheet.Cells[writingRow + 1, 2].StyleName = "headerStyle";
                worksheet.Cells[writingRow + 1, 2].Value = "Original Content";

                worksheet.Cells[writingRow + 1, 3].StyleName = "headerStyle";
                worksheet.Cells[writingRow + 1, 3].Value = "Reporting Content";

                worksheet.Cells[writingRow + 1, 4].StyleName = "headerStyle";
                worksheet.Cells[writingRow + 1, 4].Value = "Comment";

                writingRow++;

                // list.Items includes hidden and collapsed rows, so context and auto-ignored rows
                // are exported too.
                foreach (ListItem singleItem in list.Items)
                {
                    List<TableWriter.StatusItem> items = new List<TableWriter.StatusItem>();
                    items.Add(new TableWriter.StatusItem(singleItem.Visibility == Visibility.Visible ? singleItem.EntryTypeValue : string.Empty, null, false, null));
                    items.Add(new TableWriter.StatusItem(singleItem.OriginalContentText, singleItem.OriginalContentColor, false, null));
                    items.Add(new TableWriter.StatusItem(singleItem.ReportingContentText, singleItem.ReportingContentColor, false, null));
                    items.Add(new TableWriter.StatusItem(singleItem.Comment, null, false, null));

                    for (int i = 0, count = items.Count; i < count; i++)
                    {
                        TableWriter.StatusItem item = items[i];
                        // A cell takes the named style whose colour matches its item's colour when
                        // that colour equals red, green or blue.
                        if (System.Windows.Media.Color.Equals(item.color, System.Windows.Media.Colors.Red))
                        {
                            worksheet.Cells[writingRow + 2, i + 1].StyleName = "errorStyle";
                        }
                        else if (System.Windows.Media.Color.Equals(item.color, System.Windows.Media.Colors.Green))
                        {
                            worksheet.Cells[writingRow + 2, i + 1].StyleName = "successStyle";
                        }
                        else if (System.Windows.Media.Color.Equals(item.color, System.Windows.Media.Colors.Blue))
                        {
                            worksheet.Cells[writingRow + 2, i + 1].StyleName = "diffStyle";
                        }
                        // The two content columns wrap and align to the top, since fragments span
                        // many lines.
                        if (i == 1 || i == 2)
                        {
                            worksheet.Cells[writingRow + 2, i + 1].Style.WrapText = true;
                            worksheet.Cells[writingRow + 2, i + 1].Style.VerticalAlignment = OfficeOpenXml.Style.ExcelVerticalAlignment.Top;
                        }
                        worksheet.Cells[writingRow + 2, i + 1].Value = item.value;
                    }
                    writingRow++;
                }

                worksheet.Column(1).AutoFit();
                worksheet.Column(4).AutoFit();

                System.IO.FileInfo excelFile = new System.IO.FileInfo(path);

                if (excelFile.Exists)
                {
                    // we should delete the file first otherwise once the file has been open when hyper linking there will be an exception
                    try
                    {
                        excelFile.Delete();
                    }
                    catch (Exception)
                    {
                        // don't worry too much - will override it
                    }
                }
                using (Stream stream = excelFile.OpenWrite())
                {
                    excelDocument.SaveAs(stream);
                }
            }
        }
    }
}
