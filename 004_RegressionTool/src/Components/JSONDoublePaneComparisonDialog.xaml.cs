/*
 * Shows two JSON files side by side as alternating blocks of matching and mismatching text, lets
 * the user classify each mismatch, and writes those classifications into mismatch profiles. The
 * constructor runs PartsBuilder, which parses both files, merges their leaf paths into one sorted
 * order, reads the recorded differences for the comparison ID from the results XML, and walks the
 * paths, rebuilding JSON-like bracket text and starting a new part at each mismatch root.
 * buildItems turns each part into a ListItem seeded from currentProfile. Search, mismatch
 * navigation, copy and Excel export read those items and the text boxes their templates register
 * on them. onApplyClick writes visible mismatch items back to the profiles, closes the popup and
 * raises onApplyPressed.
 */
using SolmeNex;
using SolmeNex.Core;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.Parsers;
using RegressionTool.Components.View;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;

namespace RegressionTool.Components
{
    /// <summary>
    /// Interaction logic for JSONDoublePaneComparisonDialog.xaml
    /// </summary>
    public partial class JSONDoublePaneComparisonDialog : UserControl, ComparisonResultsDialog
    {
        #region Refactor - ListView virtualization
        /// <summary>
        /// Always returns null, so callers going through ComparisonResultsDialog get no
        /// DataGridView from this dialog.
        /// </summary>
        public DataGridView FindDataGridView()
        {
            return null;
        }
        #endregion

        private const int REGULAR_PART_SIZE_LIMIT = 5 * 1024 * 1024;
        /// <summary>
        /// Kind of a part. MISSING parts carry text only on the original (left) side and EXTRA
        /// parts only on the reporting (right) side, as the PartInfo calls in buildComplete show.
        /// DIFFERENCE parts carry both sides, and REGULAR is used for every stretch between
        /// mismatches.
        /// </summary>
        private enum PartState {
            REGULAR, MISSING, EXTRA, DIFFERENCE
        }
        /// <summary>
        /// Mirrors Utils.ClassificationType one to one, plus NONE for regular parts. buildItems
        /// compares these names as strings against MismatchesProfileParser.EntryType names, so
        /// renaming a member changes which items are auto-ignored.
        /// </summary>
        private enum PartSpecialState {
            NONE, RESOLVED, IGNORE, KNOWN_ISSUE, TRIAGE, NOT_REVIEWED, CRITICAL_ISSUE
        }
        /// <summary>
        /// One block of the side-by-side view. pathFromRoot is the mismatch root with every "[n]"
        /// index stripped, and it stays null for regular parts, which ListItem relies on to exclude
        /// them from propagation.
        /// </summary>
        private class PartInfo {
            public PartState state;
            public PartSpecialState specialState;
            public string pathFromRoot;
            public string originalContent;
            public string reportingContent;

            public PartInfo(PartState state, PartSpecialState specialState, string originalContent, string reportingContent, string pathFromRoot = null) {
                this.state = state;
                this.specialState = specialState;
                this.originalContent = originalContent;
                this.reportingContent = reportingContent;
                this.pathFromRoot = pathFromRoot;
            }
        }

        /// <summary>
        /// Single-use builder: construct it, call buildParts once, then read getParts. The parts
        /// list is only appended to, so a second buildParts call would add a second copy of every
        /// part.
        /// </summary>
        private class PartsBuilder {
            private string comparisonID;
            private XmlDocument comparisonResultsDocument;
            private string leftFilePath;
            private string rightFilePath;

            /// <summary>
            /// Both maps are keyed by the XPath form with "[n]" indices on every segment, the same
            /// form as the parser keys. buildParts replaces them, so the initial empty instances
            /// are only placeholders.
            /// </summary>
            private Dictionary<string, Utils.DifferenceDescription> diffsByPath = new Dictionary<string, Utils.DifferenceDescription>();
            private Dictionary<string, Utils.DifferenceDescription> missesByPath = new Dictionary<string, Utils.DifferenceDescription>();

            /// <summary>
            /// Parts in document order. Regular and mismatch parts alternate, and a regular part is
            /// only added when it has text on at least one side.
            /// </summary>
            private List<PartInfo> parts = new List<PartInfo>();

            public PartsBuilder(string comparisonID, string leftFilePath, string rightFilePath, XmlDocument comparisonResultsDocument) {
                this.comparisonID = comparisonID;
                this.leftFilePath = leftFilePath;
                this.rightFilePath = rightFilePath;
                this.comparisonResultsDocument = comparisonResultsDocument;
            }

            public void buildParts() {
                // Finds the status element for this comparison, then splits its differences: the
                // return value holds value differences and the out parameter receives missing and
                // extra entries. Both are looked up by path prefix in buildComplete.
                XmlElement comparisonStatus = Utils.getComparisonStatusForComparisonID(comparisonID, comparisonID, comparisonResultsDocument);
                diffsByPath = Utils.getDifferencesFromTestElement(comparisonStatus, out missesByPath);

                buildComplete(leftFilePath, rightFilePath);
            }

            /// <summary>
            /// Turns an indexed XPath into the path stored in profiles by cutting each segment at
            /// its last "[". For example, "root[1]/items[1]/[3]" becomes "root/items/", because an
            /// array element segment has no name before its bracket. A non-empty segment without
            /// "[" would make Substring receive -1 and throw, and null or empty input is returned
            /// unchanged.
            /// </summary>
            private string convertXPathToPath(string xPath) {
                if (string.IsNullOrEmpty(xPath)) {
                    return xPath;
                }
                    
                return string.Join("/", xPath.Split('/')
                                             .Select(xPathPart => string.IsNullOrEmpty(xPathPart) ? xPathPart : xPathPart.Substring(0, xPathPart.LastIndexOf('['))));
            }

            /// <summary>
            /// Orders paths segment by segment, comparing names first and then the "[n]" index as a
            /// number, so "[2]" comes before "[10]". A path sorts before its descendants.
            /// </summary>
            private static int compareXPaths(string left, string right) {
                // Segments are compared pairwise up to the shorter path's length. If one path is a
                // prefix of the other, the length comparison at the end decides the order.
                var leftDirs = left.Split('/');
                var rightDirs = right.Split('/');
                for (var i = 0; i < leftDirs.Length && i < rightDirs.Length; i++) {
                    var leftBracket = leftDirs[i].LastIndexOf('[');
                    var rightBracket = rightDirs[i].LastIndexOf('[');
                    long leftIndex, rightIndex;
                    int result;
                    // Numeric ordering only applies when both segments end in a parseable "[n]".
                    // Otherwise the whole segments are compared as text.
                    if (leftBracket >= 0 && rightBracket >= 0 &&
                        long.TryParse(leftDirs[i].Substring(leftBracket + 1).TrimEnd(']'), out leftIndex) &&
                        long.TryParse(rightDirs[i].Substring(rightBracket + 1).TrimEnd(']'), out rightIndex)) {
                        // Names are compared before indices, so "a[10]" and "b[2]" are ordered by
                        // "a" against "b". "a[2]" and "a[10]" reach the index comparison, where 2
                        // < 10.
                        result = string.Compare(leftDirs[i].Substring(0, leftBracket), rightDirs[i].Substring(0, rightBracket));
                        if (result == 0) {
                            result = leftIndex.CompareTo(rightIndex);
                        }
                    } else {
                        result = string.Compare(leftDirs[i], rightDirs[i]);
                    }
                    // string.Compare is culture-aware and can return 0 for different strings. The
                    // ordinal tie-break keeps distinct paths distinct, and that matters because
                    // the SortedSet in buildComplete drops any key its comparer reports as equal
                    // to an existing one.
                    if (result == 0) {
                        result = string.CompareOrdinal(leftDirs[i], rightDirs[i]);
                    }
                    if (result != 0) {
                        return result;
                    }
                }
                return leftDirs.Length.CompareTo(rightDirs.Length);
            }

            /// <summary>
            /// Kind of a structural node. buildComplete marks a path ARRAY when its children are
            /// "[n]" segments and OBJECT when they are named, and any path never marked as a parent
            /// counts as LITERAL and prints no brackets.
            /// </summary>
            public enum ElementType {
                ARRAY, OBJECT, LITERAL
            }

            /// <summary>
            /// Produces the bracket text needed to move from prevPath to curPath. Closings run from
            /// the deepest level of prevPath up to the shared prefix, and openings run from the
            /// shared prefix down to curPath. Closings at depth &gt;= prevMismatchDepth go to
            /// prevPartContent and shallower ones to intermediatePartContent. Openings at depth
            /// &lt; curMismatchDepth go to intermediatePartContent and deeper ones to
            /// curPartContent. A depth of -1 sends all closings to prev and all openings to cur.
            /// Each fragment starts with a newline.
            /// </summary>
            private void getPartsContent(string prevPath, string curPath, int prevMismatchDepth, int curMismatchDepth, out string prevPartContent, out string intermediatePartContent, out string curPartContent, Dictionary<string, ElementType> elementTypesByPaths, bool isFirstPathOccurrence) {
                var prevPartContentBuilder = new StringBuilder();
                var intermediatePartContentBuilder = new StringBuilder();
                var curPartContentBuilder = new StringBuilder();

                var prevPartDirs = prevPath.Split('/');
                var curPartDirs = curPath.Split('/');

                // lcStart ends as the number of leading segments both paths share. For example,
                // "a[1]/b[1]" and "a[1]/c[1]" give 1, and identical paths give their full length.
                int lcStart = 0;

                // Split always returns at least one element, so index 0 is always valid. The
                // length checks inside the loop stop it once either path runs out.
                while (prevPartDirs[lcStart] == curPartDirs[lcStart]) {
                    lcStart++;
                    if (lcStart >= prevPartDirs.Length || 
                        lcStart >= curPartDirs.Length) {
                        break;
                    }
                }

                // Depth i is the prefix of i segments. Only ARRAY and OBJECT prefixes emit a
                // closing bracket; a literal leaf needs none.
                for (int i = prevPartDirs.Length; i > lcStart; i--) {
                    var path = string.Join("/", prevPartDirs, 0, i);
                    var elementType = elementTypesByPaths.ContainsKey(path) ? elementTypesByPaths[path] : ElementType.LITERAL;
                    var closeStructBracket = elementType == ElementType.ARRAY ? "]" :  (elementType == ElementType.OBJECT ? "}" : string.Empty);
                    if (!string.IsNullOrEmpty(closeStructBracket)) {
                        // Closings at or below the mismatch depth belong to the mismatch part
                        // still being built, while shallower closings are shared structure that
                        // belongs to the text after it.
                        if (i >= prevMismatchDepth) {
                            prevPartContentBuilder.Append('\n');
                            prevPartContentBuilder.Append(closeStructBracket);
                        } else { 
                            intermediatePartContentBuilder.Append('\n');
                            intermediatePartContentBuilder.Append(closeStructBracket);
                        }
                    }
                }

                // Continuing the example "a[1]/b[1]" to "a[1]/c[1]" with "a[1]/c[1]" a literal,
                // this emits only "\n,c : " at depth 2: a comma, the name and no bracket.
                for (int i = lcStart + 1, iMax = curPartDirs.Length; i <= iMax; i++) {
                    var nodeName = curPartDirs[i - 1];
                    var path = string.Join("/", curPartDirs, 0, i);
                    var openСourlyBracket = elementTypesByPaths.ContainsKey(path) ? elementTypesByPaths[path] : ElementType.LITERAL;
                    // The comma goes only on the first newly opened level. It is dropped when
                    // there is no previous path, and also when prevPath is an ancestor of curPath
                    // that has not yet served as a previous path, which is the first child right
                    // after an opening bracket.
                    var coma = i == (lcStart + 1) && !string.IsNullOrEmpty(prevPath) && !(lcStart == prevPartDirs.Length && isFirstPathOccurrence == true) ? "," : string.Empty;
                    // Array element segments such as "[2]" print no key. Named segments print
                    // their name without the index, so "items[1]" prints "items : ".
                    var nodeToPrint = !Regex.IsMatch(nodeName, "^\\[\\d+\\]$") ? nodeName.Substring(0, nodeName.LastIndexOf('[')) + " : " : string.Empty;
                    var openStructBracket = openСourlyBracket == ElementType.ARRAY ? "[" :  (openСourlyBracket == ElementType.OBJECT ? "{" : string.Empty);
                    var out_str = coma + nodeToPrint + openStructBracket;
                    // Openings shallower than the new mismatch root stay in the shared text before
                    // the mismatch, and the rest start the mismatch part itself.
                    if (i < curMismatchDepth) {
                        intermediatePartContentBuilder.Append('\n');
                        intermediatePartContentBuilder.Append(out_str);
                    } else {
                        curPartContentBuilder.Append('\n');
                        curPartContentBuilder.Append(out_str);
                    }
                }
                // Empty fragments become null, and every caller tests them with
                // string.IsNullOrEmpty before appending.
                prevPartContent = prevPartContentBuilder.Length > 0 ? prevPartContentBuilder.ToString() : null;
                intermediatePartContent = intermediatePartContentBuilder.Length > 0 ? intermediatePartContentBuilder.ToString() : null;
                curPartContent = curPartContentBuilder.Length > 0 ? curPartContentBuilder.ToString() : null;
            }

            /// <summary>
            /// Walks every leaf path of both files in sorted order, keeping one text accumulator
            /// per side. Text goes into those accumulators until a path under a recorded difference
            /// appears. The pending text is then closed off as a REGULAR part, and a mismatch part
            /// starts at the deepest differing prefix and collects the paths below it. When a path
            /// outside that prefix arrives, the mismatch part is closed with its closing brackets
            /// and regular accumulation resumes.
            /// </summary>
            private void buildComplete(string leftFilePath, string rightFilePath) {
                GC.Collect();

                var leftParser = new JSONParser(leftFilePath, string.Empty);
                leftParser.CreatePagesMarkup();
                // The root record is used as a map from indexed XPath to the text printed for that
                // leaf. Only its keys and indexer are relied on below.
                var leftRootRecord = leftParser.GetParsedRecord(0);

                var rightParser = new JSONParser(rightFilePath, string.Empty);
                rightParser.CreatePagesMarkup();
                var rightRootRecord = rightParser.GetParsedRecord(0);

                // Keeps the left paths that no different right path extends, so an object that
                // holds a value on the left but has children on the right is represented by the
                // right's children. For example, left "r[1]/a[1]" is dropped when the right has
                // "r[1]/a[1]/b[1]". The next line applies the same rule with the sides swapped.
                var xPathsLeft = leftRootRecord.Keys.Where(leftXPath => !rightRootRecord.Keys.Any(rightXPath => leftXPath != rightXPath && rightXPath.StartsWith(leftXPath)));
                var xPathsRight = rightRootRecord.Keys.Where(rightXPath => !leftRootRecord.Keys.Any(leftXPath => leftXPath != rightXPath && leftXPath.StartsWith(rightXPath)));
                // The union removes paths present in both files, and the set orders the rest with
                // compareXPaths so the walk follows document order.
                var xPaths = new SortedSet<string>(xPathsLeft.Union(xPathsRight), Comparer<string>.Create(compareXPaths));

                // Infers each structural node's kind from its children. For
                // "r[1]/items[1]/[2]/v[1]", the prefix "r[1]/items[1]/[2]" becomes OBJECT because
                // its child is "v[1]", "r[1]/items[1]" becomes ARRAY because its child is "[2]",
                // and "r[1]" becomes OBJECT. Later paths overwrite earlier marks for the same
                // parent.
                var elementTypesByPaths = new Dictionary<string, ElementType>();
                foreach (var xPath in xPaths) {
                    if (string.IsNullOrEmpty(xPath) ||
                        xPath.IndexOf('/') < 0) {
                        continue;
                    }

                    var pathParts = xPath.Split('/');
                    for (var i = pathParts.Length; i > 1; i--) {
                        var path = string.Join("/", pathParts, 0, i);
                        var parentPath = path.Substring(0, path.LastIndexOf('/'));
                        var nodeName = path.Substring(path.LastIndexOf('/') + 1);
                        var elementType = Regex.IsMatch(nodeName, "^\\[\\d+\\]$") ? ElementType.ARRAY : ElementType.OBJECT;
                        elementTypesByPaths[parentPath] = elementType;
                    }
                }
                // The empty entry queued after all real paths gives the loop one more pass through
                // the final-state switch, so a mismatch part still pending at the end is flushed.
                var xPathsQueue = new Queue<string>();
                foreach (var xPath in xPaths) {
                    xPathsQueue.Enqueue(xPath);
                }
                xPathsQueue.Enqueue(string.Empty);

                // The previous path handled on each side. Bracket text is always computed relative
                // to these, so each side's text is only correct if they are updated every time
                // text is appended for that side.
                var prevLeftPath = string.Empty;
                var prevRightPath = string.Empty;
                // Root path of the mismatch part currently being built, or null while regular text
                // is being accumulated.
                string prevMatchInnerPath = null;
                
                PartState partState = PartState.REGULAR;
                PartSpecialState partSpecialState = PartSpecialState.NONE;
                var leftPartContent = new StringBuilder();
                var rightPartContent = new StringBuilder();

                // Paths that have already served as a previous path on each side. getPartsContent
                // uses them to decide whether the first child of a freshly opened node needs a
                // leading comma.
                var leftPathsToBeAdded = new HashSet<string>();
                var rightPathsToBeAdded = new HashSet<string>();

                while (xPathsQueue.Count > 0) {
                    var leftXPath = xPathsQueue.Dequeue();
                    
                    // While a MISSING or EXTRA part is pending, every following path under its
                    // root belongs to that part and is appended only to the side that has content.
                    // The path is not checked again against the difference maps.
                    if (prevMatchInnerPath != null &&
                        leftXPath.StartsWith(prevMatchInnerPath) &&
                        (partState == PartState.MISSING ||
                        partState == PartState.EXTRA)) {
                        string leftPart, intermediatePart, rightPart;
                        if (partState == PartState.MISSING) {
                            // Closing text deeper than the mismatch root and the opening text for
                            // the new leaf are both appended to the left accumulator, followed by
                            // the leaf's own text. The intermediate fragment is not used on this
                            // path.
                            getPartsContent(prevLeftPath, leftXPath, prevMatchInnerPath.Split('/').Length, -1, out leftPart, out intermediatePart, out rightPart, elementTypesByPaths, !leftPathsToBeAdded.Contains(prevLeftPath));
                            
                            leftPartContent.Append(leftPart).Append(rightPart).Append(leftRootRecord[leftXPath]);
                            leftPathsToBeAdded.Add(prevLeftPath);
                            prevLeftPath = leftXPath;
                        } else {
                            getPartsContent(prevRightPath, leftXPath, prevMatchInnerPath.Split('/').Length, -1, out leftPart, out intermediatePart, out rightPart, elementTypesByPaths, !rightPathsToBeAdded.Contains(prevRightPath));
                            
                            rightPartContent.Append(leftPart).Append(rightPart).Append(rightRootRecord[leftXPath]);
                            rightPathsToBeAdded.Add(prevRightPath);
                            prevRightPath = leftXPath;
                        }
                    } else {
                        // Walks the path from its full length down to one segment and stops at the
                        // first prefix recorded as a difference or a miss. This finds the deepest
                        // differing ancestor and its depth in segments, while longestMatchCount
                        // stays -1 when there is none.
                        Utils.DifferenceDescription diffDescription = null;
                        string longestDiffXPath = null;
                        int longestMatchCount = -1;
                        var leftXPathDirs = leftXPath.Split('/');
                        for (var i = leftXPathDirs.Length; i > 0; i--) {
                            var leftXPathDirSubstring = string.Join("/", leftXPathDirs, 0, i);
                            if (diffsByPath.TryGetValue(leftXPathDirSubstring, out diffDescription) ||
                                missesByPath.TryGetValue(leftXPathDirSubstring, out diffDescription)) {
                                longestDiffXPath = leftXPathDirSubstring;
                                longestMatchCount = i;
                                break;
                            }
                        }

                        // A path with no recorded difference stays REGULAR/NONE. Any difference
                        // type other than EXTRA or MISSING becomes DIFFERENCE, and any
                        // classification not listed becomes NOT_REVIEWED.
                        var partStateNew = PartState.REGULAR;
                        var partSpecialStateNew = PartSpecialState.NONE;
                        if (diffDescription != null) {
                            switch (diffDescription.differenceType) {
                                case Utils.DifferenceType.EXTRA:
                                    partStateNew = PartState.EXTRA;
                                    break;
                                case Utils.DifferenceType.MISSING:
                                    partStateNew = PartState.MISSING;
                                    break;
                                default:
                                    partStateNew = PartState.DIFFERENCE;
                                    break;
                            }

                            switch (diffDescription.classificationType) {
                                case Utils.ClassificationType.RESOLVED:
                                    partSpecialStateNew = PartSpecialState.RESOLVED;
                                    break;
                                case Utils.ClassificationType.IGNORE:
                                    partSpecialStateNew = PartSpecialState.IGNORE;
                                    break;
                                case Utils.ClassificationType.KNOWN_ISSUE:
                                    partSpecialStateNew = PartSpecialState.KNOWN_ISSUE;
                                    break;
                                case Utils.ClassificationType.TRIAGE:
                                    partSpecialStateNew = PartSpecialState.TRIAGE;
                                    break;
                                case Utils.ClassificationType.CRITICAL_ISSUE:
                                    partSpecialStateNew = PartSpecialState.CRITICAL_ISSUE;
                                    break;
                                default:
                                    partSpecialStateNew = PartSpecialState.NOT_REVIEWED;
                                    break;
                            }
                        }

                        string preLeftNodeContent = null;
                        string leftNodeContent = null;
                        string postLeftNodeContent = null;
                        // The left side is advanced when the path exists there or when the
                        // difference root has a parent. In the second case the left text is moved
                        // only as far as that parent, so an EXTRA subtree that is absent on the
                        // left still gets its surrounding brackets.
                        if (leftRootRecord.ContainsKey(leftXPath) ||
                            !string.IsNullOrEmpty(longestDiffXPath) && longestDiffXPath.Contains('/')) {
                            // For example, an EXTRA entry at "r[1]/x[1]" that the left lacks moves
                            // the left text to "r[1]" only.
                            var leftXPathToHandle = leftRootRecord.ContainsKey(leftXPath) ? leftXPath : longestDiffXPath.Substring(0, longestDiffXPath.LastIndexOf('/'));
                            // If the left side is already at this path, nothing is emitted, so the
                            // same brackets are not printed twice.
                            if (prevLeftPath != leftXPathToHandle) {
                                string partLeftPrevPart;
                                string partLeftMidPart;
                                string partLeftCurPart;
                                // A pending part's depth is used only if that part has content on
                                // the left (not EXTRA), so its deeper closings go into it. The new
                                // difference depth is used only if the new part has left content,
                                // so shallower openings stay in the shared text.
                                getPartsContent(prevLeftPath, leftXPathToHandle,
                                                prevMatchInnerPath != null &&
                                                (partState != PartState.EXTRA) ? prevMatchInnerPath.Split('/').Length : -1,
                                                partStateNew != PartState.EXTRA ? longestMatchCount : -1,
                                                out partLeftPrevPart, out partLeftMidPart, out partLeftCurPart,
                                                elementTypesByPaths, !leftPathsToBeAdded.Contains(prevLeftPath));
                                preLeftNodeContent = partLeftPrevPart;
                                leftNodeContent = partLeftMidPart;
                                postLeftNodeContent = partLeftCurPart;
                                // The old previous path is recorded as used before it is replaced.
                                // From then on, a child directly following it gets a comma.
                                leftPathsToBeAdded.Add(prevLeftPath);
                                prevLeftPath = leftXPathToHandle;
                            }
                        }

                        string preRightNodeContent = null;
                        string middleRightNodeContent = null;
                        string postRightNodeContent = null;
                        // Mirror of the left-side step for the reporting file. Here MISSING takes
                        // the place of EXTRA, because a MISSING part has no reporting content.
                        if (rightRootRecord.ContainsKey(leftXPath) ||
                            !string.IsNullOrEmpty(longestDiffXPath) && longestDiffXPath.Contains('/')) {
                            var leftXPathToHandle = rightRootRecord.ContainsKey(leftXPath) ? leftXPath : longestDiffXPath.Substring(0, longestDiffXPath.LastIndexOf('/'));
                            if (prevRightPath != leftXPathToHandle) {
                                string partRightPrevPart;
                                string partRightMidPart;
                                string partRightCurPart;
                                getPartsContent(prevRightPath, leftXPathToHandle,
                                                prevMatchInnerPath != null &&
                                                (partState != PartState.MISSING) ? prevMatchInnerPath.Split('/').Length : -1,
                                                partStateNew != PartState.MISSING ? longestMatchCount : -1,
                                                out partRightPrevPart, out partRightMidPart, out partRightCurPart,
                                                elementTypesByPaths, !rightPathsToBeAdded.Contains(prevRightPath));

                                preRightNodeContent = partRightPrevPart;
                                middleRightNodeContent = partRightMidPart;
                                postRightNodeContent = partRightCurPart;
                                rightPathsToBeAdded.Add(prevRightPath);
                                prevRightPath = leftXPathToHandle;
                            }
                        }

                        // The switch acts on the state before this path. A pending mismatch part
                        // receives its closing text and is stored, and fresh accumulators then get
                        // the shared text that follows it. In the REGULAR case, the text is simply
                        // appended to the current accumulators.
                        switch (partState) {
                            // A MISSING part is stored with left text only. The pending right
                            // accumulator is replaced, and the right's closing text starts the new
                            // right accumulator.
                            case PartState.MISSING:
                                if (!string.IsNullOrEmpty(preLeftNodeContent)) {
                                    leftPartContent.Append(preLeftNodeContent);
                                }
                                parts.Add(new PartInfo(partState, partSpecialState, leftPartContent.ToString(), string.Empty, convertXPathToPath(prevMatchInnerPath)));
                                prevMatchInnerPath = null;
                                partState = PartState.REGULAR;
                                partSpecialState = PartSpecialState.NONE;

                                leftPartContent = new StringBuilder();
                                if (!string.IsNullOrEmpty(leftNodeContent)) {
                                    leftPartContent.Append(leftNodeContent);
                                }
                                // Opening text for the new path goes into the regular accumulator
                                // here only when it does not start a mismatch with left content.
                                // Otherwise the block after the switch places it in the new
                                // mismatch part. Either way it is appended exactly once.
                                if ((partStateNew == PartState.REGULAR || partStateNew == PartState.EXTRA) &&
                                    !string.IsNullOrEmpty(postLeftNodeContent)) {
                                    leftPartContent.Append(postLeftNodeContent);
                                }
                                // A leaf's own text is added here only for a regular path. For a
                                // new mismatch it goes into the mismatch accumulator below.
                                if (partStateNew == PartState.REGULAR && 
                                    leftRootRecord.ContainsKey(leftXPath)) {
                                    leftPartContent.Append(leftRootRecord[leftXPath]);
                                }

                                rightPartContent = new StringBuilder();
                                if (!string.IsNullOrEmpty(preRightNodeContent)) {
                                    rightPartContent.Append(preRightNodeContent);
                                }
                                if (!string.IsNullOrEmpty(middleRightNodeContent)) {
                                    rightPartContent.Append(middleRightNodeContent);
                                }
                                if (!string.IsNullOrEmpty(postRightNodeContent) &&
                                    (partStateNew == PartState.REGULAR ||
                                     partStateNew == PartState.MISSING)) {
                                    rightPartContent.Append(postRightNodeContent);
                                }
                                if (partStateNew == PartState.REGULAR &&
                                    rightRootRecord.ContainsKey(leftXPath)) {
                                    rightPartContent.Append(rightRootRecord[leftXPath]);
                                }
                                break;
                            // An EXTRA part is stored with right text only. Its closing text is
                            // added to the right accumulator first, and the left's closing text
                            // then starts the new left accumulator.
                            case PartState.EXTRA:
                                if (!string.IsNullOrEmpty(preRightNodeContent)) {
                                    rightPartContent.Append(preRightNodeContent);
                                }
                                parts.Add(new PartInfo(partState, partSpecialState, string.Empty, rightPartContent.ToString(), convertXPathToPath(prevMatchInnerPath)));
                                prevMatchInnerPath = null;
                                partState = PartState.REGULAR;
                                partSpecialState = PartSpecialState.NONE;

                                leftPartContent = new StringBuilder();
                                if (!string.IsNullOrEmpty(preLeftNodeContent)) {
                                    leftPartContent.Append(preLeftNodeContent);
                                }
                                if (!string.IsNullOrEmpty(leftNodeContent)) {
                                    leftPartContent.Append(leftNodeContent);
                                }
                                if (!string.IsNullOrEmpty(postLeftNodeContent) &&
                                    (partStateNew == PartState.REGULAR ||
                                    partStateNew == PartState.EXTRA)) {
                                    leftPartContent.Append(postLeftNodeContent);
                                }
                                if (partStateNew == PartState.REGULAR &&
                                    leftRootRecord.ContainsKey(leftXPath)) {
                                    leftPartContent.Append(leftRootRecord[leftXPath]);
                                }

                                rightPartContent = new StringBuilder();
                                if (!string.IsNullOrEmpty(middleRightNodeContent)) {
                                    rightPartContent.Append(middleRightNodeContent);
                                }
                                if (!string.IsNullOrEmpty(postRightNodeContent) &&
                                    (partStateNew == PartState.REGULAR ||
                                     partStateNew == PartState.MISSING)) {
                                    rightPartContent.Append(postRightNodeContent);
                                }
                                if (partStateNew == PartState.REGULAR &&
                                    rightRootRecord.ContainsKey(leftXPath)) {
                                    rightPartContent.Append(rightRootRecord[leftXPath]);
                                }
                                break;
                            // A DIFFERENCE part receives closing text on both sides and is stored
                            // with both, before the shared text that follows is split off as in
                            // the other cases.
                            case PartState.DIFFERENCE:
                                if (!string.IsNullOrEmpty(preLeftNodeContent)) {
                                    leftPartContent.Append(preLeftNodeContent);
                                }
                                if (!string.IsNullOrEmpty(preRightNodeContent)) {
                                    rightPartContent.Append(preRightNodeContent);
                                }

                                parts.Add(new PartInfo(partState, partSpecialState, leftPartContent.ToString(), rightPartContent.ToString(), convertXPathToPath(prevMatchInnerPath)));
                                prevMatchInnerPath = null;
                                partState = PartState.REGULAR;
                                partSpecialState = PartSpecialState.NONE;

                                leftPartContent = new StringBuilder();
                                if (!string.IsNullOrEmpty(leftNodeContent)) {
                                    leftPartContent.Append(leftNodeContent);
                                }
                                if (!string.IsNullOrEmpty(postLeftNodeContent) &&
                                    (partStateNew == PartState.REGULAR ||
                                    partStateNew == PartState.EXTRA)) {
                                    leftPartContent.Append(postLeftNodeContent);
                                }
                                if (partStateNew == PartState.REGULAR && 
                                    leftRootRecord.ContainsKey(leftXPath)) {
                                    leftPartContent.Append(leftRootRecord[leftXPath]);
                                }

                                rightPartContent = new StringBuilder();
                                if (!string.IsNullOrEmpty(middleRightNodeContent)) {
                                    rightPartContent.Append(middleRightNodeContent);
                                }
                                if (!string.IsNullOrEmpty(postRightNodeContent) &&
                                    (partStateNew == PartState.REGULAR ||
                                     partStateNew == PartState.MISSING)) {
                                    rightPartContent.Append(postRightNodeContent);
                                }
                                if (partStateNew == PartState.REGULAR && 
                                    rightRootRecord.ContainsKey(leftXPath)) {
                                    rightPartContent.Append(rightRootRecord[leftXPath]);
                                }
                                break;
                            // No mismatch is pending, so all closing, intermediate and (when no
                            // new mismatch starts on that side) opening text plus the leaf's text
                            // continues the current regular accumulators.
                            default:
                                if (!string.IsNullOrEmpty(preLeftNodeContent)) {
                                    leftPartContent.Append(preLeftNodeContent);
                                }
                                if (!string.IsNullOrEmpty(preRightNodeContent)) {
                                    rightPartContent.Append(preRightNodeContent);
                                }
                                
                                if (!string.IsNullOrEmpty(leftNodeContent)) {
                                    leftPartContent.Append(leftNodeContent);
                                }
                                if (!string.IsNullOrEmpty(postLeftNodeContent) &&
                                    (partStateNew == PartState.REGULAR ||
                                    partStateNew == PartState.EXTRA)) {
                                    leftPartContent.Append(postLeftNodeContent);
                                }
                                if (partStateNew == PartState.REGULAR && 
                                    leftRootRecord.ContainsKey(leftXPath)) {
                                    leftPartContent.Append(leftRootRecord[leftXPath]);
                                }

                                if (!string.IsNullOrEmpty(middleRightNodeContent)) {
                                    rightPartContent.Append(middleRightNodeContent);
                                }
                                if (!string.IsNullOrEmpty(postRightNodeContent) &&
                                    (partStateNew == PartState.REGULAR ||
                                     partStateNew == PartState.MISSING)) {
                                    rightPartContent.Append(postRightNodeContent);
                                }
                                if (partStateNew == PartState.REGULAR && 
                                    rightRootRecord.ContainsKey(leftXPath)) {
                                    rightPartContent.Append(rightRootRecord[leftXPath]);
                                }

                                break;
                        }

                        // A new mismatch starts here. The regular text gathered so far becomes its
                        // own part, and the accumulators are restarted with the mismatch's opening
                        // text and leaf text.
                        if (diffDescription != null) {
                            if (leftPartContent.Length > 0 || rightPartContent.Length > 0) {
                                parts.Add(new PartInfo(PartState.REGULAR, PartSpecialState.NONE, leftPartContent.ToString(), rightPartContent.ToString()));
                            }

                            leftPartContent = new StringBuilder();
                            // Opening text is skipped on a side the new mismatch does not cover,
                            // because the switch has already placed it in the regular part.
                            if (partStateNew != PartState.EXTRA &&
                                !string.IsNullOrEmpty(postLeftNodeContent)) {
                                leftPartContent.Append(postLeftNodeContent);
                            }
                            if (leftRootRecord.ContainsKey(leftXPath)) {
                                leftPartContent.Append(leftRootRecord[leftXPath]);
                            }

                            rightPartContent = new StringBuilder();
                            if (partStateNew != PartState.MISSING &&
                                !string.IsNullOrEmpty(postRightNodeContent)) {
                                rightPartContent.Append(postRightNodeContent);
                            }
                            if (rightRootRecord.ContainsKey(leftXPath)) {
                                rightPartContent.Append(rightRootRecord[leftXPath]);
                            }

                            // The pending state persists until a path outside longestDiffXPath
                            // arrives, or, for DIFFERENCE, until the next path of any kind,
                            // because the first branch only absorbs MISSING and EXTRA.
                            partState = partStateNew;
                            partSpecialState = partSpecialStateNew;
                            prevMatchInnerPath = longestDiffXPath;
                        }
                    }
                }

                // Flushes whatever regular text remains after the last path, so the document's
                // final closing brackets are not lost.
                if (leftPartContent.Length > 0 || rightPartContent.Length > 0) {
                    parts.Add(new PartInfo(PartState.REGULAR, PartSpecialState.NONE, leftPartContent.ToString(), rightPartContent.ToString()));
                }
            }

            /// <summary>
            /// Returns the builder's own list rather than a copy.
            /// </summary>
            public List<PartInfo> getParts() {
                return parts;
            }
        }

        string comparisonID;

        /// <summary>
        /// currentProfile is read to seed each item's classification and receives every applied
        /// entry. newEntriesProfile receives only entries that differ from what currentProfile held
        /// before Apply.
        /// </summary>
        private MismatchesProfileParser.MismatchesProfile currentProfile;
        private MismatchesProfileParser.MismatchesProfile newEntriesProfile;

        /// <summary>
        /// Row model for the ListView. Besides the displayed text and colours, it holds the
        /// classification index, the name-or-path mode and the comment. It also holds the TextBoxes
        /// the row template creates, which search uses for selection.
        /// </summary>
        private class ListItem : NotifyPropertyChangedHelper
        {
            /// <summary>
            /// 5 means Not Reviewed. Indices 0 to 4 follow EntryTypeValue, and buildItems and
            /// onApplyClick use the same numbering, so all three must change together.
            /// </summary>
            private int entryTypeIndex = 5;
            private int namePathTypeIndex = 0;              // 0 for XPath, 1 for path

            public PartInfo OriginatingPart {
                get;
            }

            public string OriginalContentText {
                get;
                set;
            }

            public string ReportingContentText {
                get;
                set;
            }

            public TextBox OriginalContentBox {
                get;
                set;
            }

            public TextBox ReportingContentBox {
                get;
                set;
            }

            public SolidColorBrush OriginalContentColor
            {
                get;
                set;
            }
            public SolidColorBrush ReportingContentColor
            {
                get;
                set;
            }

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

            /// <summary>
            /// Both setters go through setTypeAndComment, so a change made in the UI can spread to
            /// other rows.
            /// </summary>
            public int EntryTypeIndex {
                get
                {
                    return entryTypeIndex;
                }
                set
                {
                    setTypeAndComment(value, namePathTypeIndex, comment);
                }
            }

            public int NamePathTypeIndex {
                get
                {
                    return namePathTypeIndex;
                }
                set {
                    setTypeAndComment(entryTypeIndex, value, comment);
                }
            }
            private ListView list = null;
            /// <summary>
            /// Stores the new values and raises change notifications for the ones that differ. If
            /// affectOthers is set and a value changed, it copies the change to other rows with the
            /// same part state and the same path. Those recursive calls pass affectOthers false, so
            /// propagation goes only one level deep.
            /// </summary>
            private void setTypeAndComment(int entryIndex, int namePathIndex, string comment, bool affectOthers = true) {
                var oldEntryTypeIndex = this.entryTypeIndex;
                var oldNamePathTypeIndex = this.namePathTypeIndex;
                var oldComment = this.comment;
                
                if (entryTypeIndex != entryIndex) {
                    entryTypeIndex = entryIndex;
                    NotifyPropertyChanged(nameof(EntryTypeIndex));
                }
                if (namePathTypeIndex != namePathIndex) {
                    namePathTypeIndex = namePathIndex;
                    NotifyPropertyChanged(nameof(NamePathTypeIndex));
                }
                // A null comment leaves the stored comment unchanged. This lets the index setters
                // pass the current comment through without clearing it.
                if (comment != null && (this.comment == null || !this.comment.Equals(comment))) {
                    this.comment = comment;
                    NotifyPropertyChanged(nameof(Comment));
                }

                // Propagation is skipped during the recursive calls, when no list or items are
                // attached, and when nothing changed. In the constructor shown, ItemsSource is
                // assigned only after buildItems returns, so rows created there do not propagate.
                if (!affectOthers ||
                    list == null ||
                    list.ItemsSource == null ||
                    oldEntryTypeIndex == entryIndex &&
                    oldNamePathTypeIndex == namePathIndex &&
                    oldComment.Equals(comment)) {
                    return;
                }

                // Rows of a different part state, and regular rows whose nodePath is null, are
                // never touched.
                foreach (var item in list.ItemsSource as List<ListItem>) {
                    if (item.OriginatingPart.state  != OriginatingPart.state ||
                        item.nodePath == null) {
                        continue;
                    }
                    
                    // Resetting to Not Reviewed reverts only other rows that are in path mode and
                    // still classified, giving them the same comment.
                    if (entryIndex == 5) {
                        //for not reviewed (we revert to default namePathIndex and not affecting others)
                        if (item.entryTypeIndex != 5 &&
                            item.namePathTypeIndex == 1 &&
                            item.nodePath.Equals(nodePath)) {
                            item.setTypeAndComment(entryIndex, item.namePathTypeIndex, comment, false);
                        }
                    } else {
                        // A classification other than Not Reviewed spreads only in path mode (1),
                        // and then to every row whose path matches. Name mode changes only this
                        // row.
                        if (namePathIndex == 1) {
                            if (item.nodePath.Equals(nodePath)) {
                                item.setTypeAndComment(entryIndex, namePathIndex, comment, false);
                            }
                        }
                    }

                }
            }

            private Visibility visibility;
            /// <summary>
            /// Auto-ignored rows report Collapsed whatever was set. onApplyClick and exportToExcel
            /// read this getter, so such rows are skipped on Apply and get an empty status in the
            /// export.
            /// </summary>
            public Visibility Visibility
            {
                get
                {
                    return isAutoIgnore ? Visibility.Collapsed : visibility;
                }
                set
                {
                    if (visibility != value) {
                        visibility = value;
                        NotifyPropertyChanged("Visibility");
                    }
                }
            }

            private string comment;
            private string nodePath;
            public string Comment
            {
                get
                {
                    return comment;
                }
                set
                {
                    setTypeAndComment(entryTypeIndex, namePathTypeIndex, value);
                }
            }

            private bool isAutoIgnore = false;
            public bool IsAutoIgnore
            {
                get
                {
                    return isAutoIgnore;
                }
                set
                {
                    isAutoIgnore = value;
                    NotifyPropertyChanged(nameof(IsAutoIgnore));
                    NotifyPropertyChanged(nameof(Visibility));
                }
            }

            /// <summary>
            /// OriginatingPart is assigned after the index and comment setters run. This only works
            /// because those setters return early before reading OriginatingPart while the list has
            /// no ItemsSource.
            /// </summary>
            public ListItem(ListView list, int entryTypeIndex, int namePathTypeIndex, Visibility visibility, Color textColor, string comment, PartInfo originatingPart, bool isAutoIgnore) {
                this.list = list;

                EntryTypeIndex = entryTypeIndex;
                NamePathTypeIndex = namePathTypeIndex;
                Visibility = visibility;
                Comment = comment;
                OriginatingPart = originatingPart;

                nodePath = originatingPart.pathFromRoot;
                OriginalContentText = originatingPart.originalContent;
                OriginalContentColor = new SolidColorBrush(textColor);
                ReportingContentText = originatingPart.reportingContent;
                ReportingContentColor = new SolidColorBrush(textColor);
                IsAutoIgnore = isAutoIgnore;
            }
        }

        /// <summary>
        /// Runs the whole parse and diff synchronously on the calling thread and returns the parts
        /// in document order.
        /// </summary>
        List<PartInfo> buildParts(string comparisonID, string leftFilePath, string rightFilePath, XmlDocument comparisonResultsDocument) {
            var builder = new PartsBuilder(comparisonID, leftFilePath, rightFilePath, comparisonResultsDocument);
            builder.buildParts();

            return builder.getParts();
        }

        public JSONDoublePaneComparisonDialog(string comparisonID,
                                          string leftFilePath, 
                                          string rightFilePath, 
                                          XmlDocument comparisonResultsDocument, 
                                          MismatchesProfileParser.MismatchesProfile currentProfile,
                                          MismatchesProfileParser.MismatchesProfile newEntriesProfile)
        {
            InitializeComponent();

            GC.Collect();
            leftFilePath = Utils.AddExtendedLengthPathPrefix(leftFilePath);
            rightFilePath = Utils.AddExtendedLengthPathPrefix(rightFilePath);

            this.comparisonID = comparisonID;
            this.currentProfile = currentProfile;
            this.newEntriesProfile = newEntriesProfile;
            var parts = buildParts(comparisonID, leftFilePath, rightFilePath, comparisonResultsDocument);
            // Items are built before ItemsSource is set, which keeps their initial setters from
            // propagating to one another.
            var itemsSource = buildItems(parts, list);
            list.ItemsSource = itemsSource;
            
            // Now that ItemsSource is attached, each classified mismatch row is switched to path
            // mode. Rows already in path mode see no change and return early. Rows a profile put
            // in name mode become path mode and propagate to rows with the same path.
            foreach (var item in itemsSource) {
                if (item.OriginatingPart.state != PartState.REGULAR &&
                    item.OriginatingPart.specialState != PartSpecialState.NONE) {
                    item.NamePathTypeIndex = 1;
                }
            }
        }

        /// <summary>
        /// Raised after Apply with the comparison ID and true, once the popup close has been
        /// dispatched.
        /// </summary>
        public event Action<string, bool> onApplyPressed;

        /// <summary>
        /// Maps each part to a row. The colour and visibility come from the comparison's
        /// classification, and the classification index, name-or-path mode and comment come from a
        /// matching currentProfile entry when one exists. Regular parts and NONE classifications
        /// get defaults: Not Reviewed, path mode and an empty comment.
        /// </summary>
        private List<ListItem> buildItems(List<PartInfo> parts, ListView list) {
            List<ListItem> items = new List<ListItem>();
            foreach (var part in parts) {
                Color textColor;
                Visibility visibility = Visibility.Visible;
                switch (part.specialState) {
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
                    default:
                        textColor = Colors.Black;
                        // Unclassified parts, which are the regular ones, are Hidden. Apply,
                        // export and the auto-ignore flag all skip rows that are not Visible.
                        visibility = Visibility.Hidden;
                        break;
                }

                int entryIndex = 5;
                int namePathIndex = 1;
                string comment = "";
                var entryType = MismatchesProfileParser.EntryType.NOT_REVIEWED;
                // Only visible mismatch parts are looked up in the profile. Other rows keep the
                // Not Reviewed defaults.
                if (visibility == Visibility.Visible &&
                    part.state != PartState.REGULAR) {
                    
                    var mismatchType = part.state == PartState.DIFFERENCE ? MismatchesProfileParser.MismatchType.DIFF : 
                                       part.state == PartState.EXTRA ? MismatchesProfileParser.MismatchType.EXTRA :
                                       MismatchesProfileParser.MismatchType.MISSING;
                    // Built only as a lookup key for ProfileEntries. It carries the comparison ID,
                    // target, mismatch type and path, and ProfileEntry decides which fields count
                    // toward a match.
                    var indexableEntry = new MismatchesProfileParser.ProfileEntry((CommentsLibrary.CommentsLibraryEntry)null,
                                                                                  MismatchesProfileParser.EntryType.NOT_REVIEWED,
                                                                                  MismatchesProfileParser.TargetType.CELL,
                                                                                  this.comparisonID,
                                                                                  new SortedDictionary<string, string>(),
                                                                                  MismatchesProfileParser.NamePathType.PATH,
                                                                                  mismatchType,
                                                                                  part.pathFromRoot,
                                                                                  string.Empty);
                    MismatchesProfileParser.ProfileEntry profileEntry = null;
                    currentProfile.ProfileEntries.TryGetValue(indexableEntry, out profileEntry);

                    if (profileEntry != null) {
                        switch (profileEntry.EntryType) {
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
                        entryType = profileEntry.EntryType;
                        // A matched entry is expected to hold exactly one comment, because Single
                        // throws if it holds none or more than one.
                        var comment_temp = profileEntry.Comments.Single().Value;
                        var namePathIndexType = comment_temp.NamePathType;
                        namePathIndex = namePathIndexType == MismatchesProfileParser.NamePathType.NAME ? 0 : 1;
                        comment = comment_temp.CurrentCommentMessage;
                    }
                }

                // Compares enum names across the two enums. A visible row whose comparison
                // classification differs from the profile's entry type is auto-ignored and
                // collapsed; with no entry the type is NOT_REVIEWED. For example, a TRIAGE part
                // with no profile entry gives "TRIAGE" against "NOT_REVIEWED", so the row is
                // collapsed.
                var isVisibilityMatchesParsed = visibility == Visibility.Visible && 
                                                !part.specialState.ToString().Equals(entryType.ToString());
                var itemToInsert = new ListItem(list, entryIndex, namePathIndex, visibility, textColor, comment, part, isVisibilityMatchesParsed );
                items.Add(itemToInsert);
            }


            return items;
        }

        /// <summary>
        /// Copy handler. Each selected row contributes its original text, a newline, then its
        /// reporting text, and the clipboard is left untouched when the result is empty.
        /// </summary>
        private void CtrlCCopyCmdExecutedFull(object sender, RoutedEventArgs e) {
            var listBox = (ListBox)sender;

            var itemsSelected = listBox.SelectedItems;
            if (itemsSelected == null) {
                return;
            }

            var text = new StringBuilder();
            foreach (ListItem item in itemsSelected) {
                text.Append(item.OriginalContentText);
                text.Append(Environment.NewLine);
                text.Append(item.ReportingContentText);
            }

            if (!string.IsNullOrEmpty(text.ToString())) {
                Clipboard.SetText(text.ToString());
            }
        }

        /// <summary>
        /// Case-insensitive text search that visits each row's original box first and its reporting
        /// box second, starting from the selected row and the current selection within it. Backward
        /// search reverses both the content and the search text and searches forward, then maps the
        /// match back.
        /// </summary>
        private void searchItemInList(string textToSearch, int startIndex, bool isForwardDirection) {
            textToSearch = textToSearch.ToLower();
            var revTextToSearch = isForwardDirection ? textToSearch : new string(textToSearch.Reverse().ToArray());
            // The text is lowered before this check, so the check sees the lowered string.
            if (string.IsNullOrEmpty(textToSearch)) {
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    SolmeNex.Core.Utils.ReportException(new Exception("No text to search specified"));
                }));
                return;
            }
                
            var items = (List<ListItem>)list.ItemsSource;
            bool isStartIndexSpecified = startIndex != -1;
            int itemsCount = items.Count;
            int iterincrement = isForwardDirection ? 1 : -1;
            // With no selected row, a forward search starts at the first row and a backward search
            // at the last.
            if (startIndex == -1) {
                startIndex = isForwardDirection ? 0 : itemsCount - 1;
            }
            var i = startIndex;
            int j = 0;
            while (isForwardDirection ? i < itemsCount : i >= 0) {
                var item = items[i];
                // If the reporting box already has a selection, the search continues in the
                // reporting text. Otherwise j picks the box: 0 for original, 1 for reporting. The
                // content line below makes the same choice.
                var contentBox = items[i].ReportingContentBox?.SelectionLength == 0 ? j == 0 ? items[i].OriginalContentBox : items[i].ReportingContentBox : items[i].ReportingContentBox;

                var content = (item.ReportingContentBox?.SelectionLength ?? 0) == 0 ? j == 0 ? item.OriginalContentText.ToLower() : item.ReportingContentText.ToLower() : item.ReportingContentText.ToLower();
                if (item.ReportingContentBox != null &&
                    item.ReportingContentBox.SelectionLength != 0) {
                    // With a selection in the reporting box, the original box of this row is
                    // skipped; j becomes 1 so the step below moves on to the next row.
                    j = 1;
                }
                content = isForwardDirection ? content : new string(content.Reverse().ToArray());
                int contentLength = content.Length;
                // Forward: on the starting row, the search starts just after the current selection
                // start, otherwise from 0. Backward: the position is mirrored into the reversed
                // string. For content of length 10 and a selection starting at 6, startingIndex
                // becomes 3 and IndexOf starts at 4, which finds only matches ending before
                // position 6.
                int startingIndex = isStartIndexSpecified &&
                                    i == startIndex && contentBox != null ? contentBox.SelectionStart :
                                                isForwardDirection ? -1 : contentLength;
                startingIndex =  contentBox != null && contentBox.SelectionLength != 0 ? startingIndex : isForwardDirection ? -1 : contentLength;
                startingIndex = isForwardDirection ? startingIndex : contentLength - startingIndex - 1;


                int requiredIndex = content.IndexOf(revTextToSearch, startingIndex + 1);
                if (requiredIndex != -1) {
                    list.SelectedItem = item;
                    list.ScrollIntoView(item);
                    contentBox = item.ReportingContentBox?.SelectionLength == 0 ? j == 0 ? item.OriginalContentBox : item.ReportingContentBox : item.ReportingContentBox;
                    if (contentBox != null) {
                        contentBox.Focus();
                        // Maps a match in the reversed string back to a forward position. For
                        // "abcab" and "ab", the reversed content is "bacba" and the reversed text
                        // "ba" is found at 0, which gives 5 - 0 - 2 = 3.
                        requiredIndex = isForwardDirection ? requiredIndex : contentLength - requiredIndex - textToSearch.Length;
                        contentBox.Select(requiredIndex, textToSearch.Length);
                    }

                    return;
                } else {
                    if (contentBox != null) {
                        contentBox.SelectionLength = 0;
                    }
                }

                // The row index advances only after the reporting box has been tried. Starting
                // forward at row 4, the order is row 4 original, row 4 reporting, row 5 original,
                // and so on.
                i += iterincrement * j;
                j = 1 - j;
            }

            // Reached when no box from the start point to the end of the list contains the text.
            Application.Current.Dispatcher.Invoke(new Action(() => {
                DialogService.ShowInfo("No More Mismatches Found",
                                       isForwardDirection ? "End of the list is reached" : "Start of the list is reached");
            }));

        }

        /// <summary>
        /// Passes the selected row index, which is -1 with no selection, so the search starts from
        /// the list boundary.
        /// </summary>
        private void searchNextClicked(object sender, RoutedEventArgs e) {
            var searchString = searchBox.Text;
            searchItemInList(searchString, list.SelectedIndex, true);
        }

        private void searchPrevClicked(object sender, RoutedEventArgs e) {
            var searchString = searchBox.Text;
            searchItemInList(searchString, list.SelectedIndex, false);
        }

        /// <summary>
        /// Writes every visible mismatch row back as a profile entry built with the current
        /// comments-library entry, the row's classification, mismatch type, name-or-path mode, path
        /// and comment. Every row goes into currentProfile, and only rows that add or change an
        /// entry also go into newEntriesProfile.
        /// </summary>
        private void onApplyClick(object sender, RoutedEventArgs e)
        {
            var commentsLibraryEntryToModify = currentProfile.GetOrAddCurrentCommentsLibraryEntry(this.comparisonID);

            var items = (List<ListItem>)list.ItemsSource;
            var itemsCount = items.Count;
            for (var i = 0; i < itemsCount; i++)
            {
                var item = items[i];
                // Hidden regular rows and collapsed auto-ignored rows are left out, because the
                // Visibility getter reports Collapsed for the latter.
                if (item.Visibility == Visibility.Visible &&
                    item.OriginatingPart.state != PartState.REGULAR)
                {
                    // Reverses the index numbering used by EntryTypeValue and buildItems. Any
                    // index outside 0 to 4 is stored as NOT_REVIEWED.
                    var newELetType = item.EntryTypeIndex == 0 ? MismatchesProfileParser.EntryType.RESOLVED :
                                      item.EntryTypeIndex == 1 ? MismatchesProfileParser.EntryType.IGNORE :
                                      item.EntryTypeIndex == 2 ? MismatchesProfileParser.EntryType.CRITICAL_ISSUE :
                                      item.EntryTypeIndex == 3 ? MismatchesProfileParser.EntryType.TRIAGE :
                                      item.EntryTypeIndex == 4 ? MismatchesProfileParser.EntryType.KNOWN_ISSUE :
                                      MismatchesProfileParser.EntryType.NOT_REVIEWED;
                    
                    var mismatchType = item.OriginatingPart.state == PartState.DIFFERENCE ? MismatchesProfileParser.MismatchType.DIFF :
                                       item.OriginatingPart.state == PartState.EXTRA ? MismatchesProfileParser.MismatchType.EXTRA :
                                       MismatchesProfileParser.MismatchType.MISSING;
                    var namePathType = item.NamePathTypeIndex == 0 ? MismatchesProfileParser.NamePathType.NAME :
                                                                     MismatchesProfileParser.NamePathType.PATH;
                    var newProfileEntry = new MismatchesProfileParser.ProfileEntry(commentsLibraryEntryToModify,
                                                                                   newELetType,
                                                                                   MismatchesProfileParser.TargetType.CELL,
                                                                                   this.comparisonID,
                                                                                   new SortedDictionary<string, string>(),
                                                                                   namePathType,
                                                                                   mismatchType,
                                                                                   item.OriginatingPart.pathFromRoot,
                                                                                   item.Comment);

                    MismatchesProfileParser.ProfileEntry equivalentCurrentEntry = null;
                    currentProfile.ProfileEntries.TryGetValue(newProfileEntry, out equivalentCurrentEntry);
                    // The entry counts as new when the profile has no match, or when the match
                    // differs in entry type, name-or-path mode or comment text. Single expects the
                    // matched entry to hold exactly one comment.
                    bool foundNotEquivalent = equivalentCurrentEntry == null;
                    if (equivalentCurrentEntry != null) {
                        foundNotEquivalent |= equivalentCurrentEntry.EntryType != newProfileEntry.EntryType;
                        
                        var equivalentCurrentComment = equivalentCurrentEntry.Comments.Single().Value;
                        foundNotEquivalent |= equivalentCurrentComment.NamePathType != namePathType;
                        foundNotEquivalent |= equivalentCurrentComment.CurrentCommentMessage != item.Comment;
                    }

                    // The changed check above runs before currentProfile is updated, so it
                    // compares against the state from before this Apply.
                    currentProfile.AddEntry(newProfileEntry, true);
                    if (foundNotEquivalent) {
                        newEntriesProfile.AddEntry(newProfileEntry, true);
                    }
                }
            }

            // Dispatcher.Invoke runs the close on the UI thread and waits for it, so the popup
            // close has run before the event is raised.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                PopupGlobalChildWindow.Close(GlobalConfigs.mainWindow);
            }));

            onApplyPressed?.Invoke(comparisonID, true);
        }

        /// <summary>
        /// Selects the next or previous row whose part is a mismatch and whose comparison
        /// classification is not IGNORE. A row the user has marked Ignore in the dialog is still
        /// visited, because only OriginatingPart is checked.
        /// </summary>
        private void showMismatchInList(int startIndex, bool isForwardDirection) {
            int iterIncrement = isForwardDirection ? 1 : -1;
            var items = (List<ListItem>)list.ItemsSource;
            var itemsCount = items.Count;
            if (startIndex == -1)
            {
                // With nothing selected, -1 forward makes the first step land on row 0, and
                // itemsCount backward makes it land on the last row.
                startIndex = isForwardDirection ? -1 : itemsCount;
            }
            bool shouldAddLength = false;
            for (int i = startIndex + iterIncrement; isForwardDirection ? (i < itemsCount) : (i >= 0); i += iterIncrement)
            {
                if (items[i].OriginatingPart.state !=  PartState.REGULAR &&
                    items[i].OriginatingPart.specialState != PartSpecialState.IGNORE)
                {
                    list.SelectedItems.Clear();
                    list.SelectedItem = items[i];
                    list.ScrollIntoView(items[i]);
                    shouldAddLength = true;
                    break;
                }
            }
            
            // An exception is reported when no qualifying row exists beyond the start point in the
            // chosen direction. The search does not wrap around.
            if (!shouldAddLength) {
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    SolmeNex.Core.Utils.ReportException(new Exception("No mismatches found"));
                }));
            }
        }
        private void showNextMismatchClicked(object sender, RoutedEventArgs e)
        {
            showMismatchInList(list.SelectedIndex, true);
        }
        /// <summary>
        /// Clears the text selection in the rows that lose selection. The text search treats a
        /// leftover selection as its start point, so this keeps the next search from resuming
        /// inside a row the user has left.
        /// </summary>
        private void listSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var removedItems = e.RemovedItems;
            foreach (var item in removedItems)
            {
                var listItem = item as ListItem;
                if (listItem == null)
                {
                    continue;
                }

                if (listItem.OriginalContentBox != null)
                {
                    listItem.OriginalContentBox.SelectionLength = 0;
                }

                if (listItem.ReportingContentBox != null)
                {
                    listItem.ReportingContentBox.SelectionLength = 0;
                }
            }
        }

        /// <summary>
        /// Links the template's original TextBox to its row through the ContentPresenter's Content.
        /// Search and selection clearing rely on this link, and rows whose template has not been
        /// created yet keep a null box.
        /// </summary>
        private void OriginalContentBoxInitialized(object sender, EventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }

            var contentPresenter = textBox.TemplatedParent as ContentPresenter;
            if (contentPresenter == null)
            {
                return;
            }

            var listItem = contentPresenter.Content as ListItem;
            if (listItem == null)
            {
                return;
            }

            listItem.OriginalContentBox = textBox;
        }

        private void ReportingContentBoxInitialized(object sender, EventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }

            var contentPresenter = textBox.TemplatedParent as ContentPresenter;
            if (contentPresenter == null)
            {
                return;
            }

            var listItem = contentPresenter.Content as ListItem;
            if (listItem == null)
            {
                return;
            }

            listItem.ReportingContentBox = textBox;
        }

        /// <summary>
        /// Marks LostFocus handled so the routed event stops at the text box.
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
        /// Scrolls the outer viewer by the raw wheel delta, which WPF reports as 120 per notch, and
        /// marks the event handled so nested text boxes do not consume the wheel.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scroller = sender as ScrollViewer;
            scroller.ScrollToVerticalOffset(scroller.VerticalOffset - e.Delta);
            e.Handled = true;
        }
        
        public void loadResults() {
        }

        /// <summary>
        /// Writes a single worksheet with a bold header row and then one row per list item,
        /// including hidden and collapsed ones. The columns are status, original text, reporting
        /// text and comment.
        /// </summary>
        public void exportToExcel(String path)
        {
                ExcelPackage excel = null;

                using (excel = new ExcelPackage())
                {
                    // Named styles must exist in the workbook before cells can refer to them by
                    // StyleName in the loop below.
                    var errorStyle = excel.Workbook.Styles.CreateNamedStyle("errorStyle");
                    errorStyle.Style.Font.Color.SetColor(System.Drawing.Color.Red);

                    var successStyle = excel.Workbook.Styles.CreateNamedStyle("successStyle");
                    successStyle.Style.Font.Color.SetColor(System.Drawing.Color.Green);

                    var diffStyle = excel.Workbook.Styles.CreateNamedStyle("diffStyle");
                    diffStyle.Style.Font.Color.SetColor(System.Drawing.Color.Blue);

                    var headerStyle = excel.Workbook.Styles.CreateNamedStyle("headerStyle");
                    headerStyle.Style.Font.Bold = true;
                    headerStyle.Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;

                    var sheet = excel.Workbook.Worksheets.Add("Comparison Result");
                    sheet.Column(2).Width = 70;
                    sheet.Column(3).Width = 70;

                    // rowOff counts the rows already written and is advanced once for the header
                    // and once per item.
                    int rowOff = 0;

                    {
                        sheet.Cells[rowOff + 1, 1].StyleName = "headerStyle";
                        sheet.Cells[rowOff + 1, 1].Value = "Exception Status";
                        sheet.Cells[rowOff + 1, 2].StyleName = "headerStyle";
                        sheet.Cells[rowOff + 1, 2].Value = "Original Content";
                        sheet.Cells[rowOff + 1, 3].StyleName = "headerStyle";
                        sheet.Cells[rowOff + 1, 3].Value = "Reporting Content";
                        sheet.Cells[rowOff + 1, 4].StyleName = "headerStyle";
                        sheet.Cells[rowOff + 1, 4].Value = "Comment";
                        rowOff++;

                        foreach (ListItem item in list.Items) {
                            List<TableWriter.StatusItem> items = new List<TableWriter.StatusItem>();

                            // Only visible rows get a status label. Regular and auto-ignored rows
                            // leave the status cell empty.
                            items.Add(new TableWriter.StatusItem((item.Visibility == Visibility.Visible ? item.EntryTypeValue : string.Empty), null));
                            items.Add(new TableWriter.StatusItem(item.OriginalContentText, item.OriginalContentColor));
                            items.Add(new TableWriter.StatusItem(item.ReportingContentText, item.ReportingContentColor));
                            items.Add(new TableWriter.StatusItem(item.Comment, null));
                            for (int i = 0, length = items.Count; i < length; i++)
                            {
                                var line = items[i];
                                if (Color.Equals(line.color, Colors.Red))
                                {
                                    sheet.Cells[rowOff + 2, i + 1].StyleName = "errorStyle";
                                }
                                else if (Color.Equals(line.color, Colors.Green))
                                {
                                    sheet.Cells[rowOff + 2, i + 1].StyleName = "successStyle";
                                }
                                else if (Color.Equals(line.color, Colors.Blue))
                                {
                                    sheet.Cells[rowOff + 2, i + 1].StyleName = "diffStyle";
                                }

                                // The two content columns wrap and align to the top, so long JSON
                                // fragments in the 70-wide columns stay readable.
                                if (i == 1 || i == 2) {
                                    sheet.Cells[rowOff + 2, i + 1].Style.WrapText = true;
                                    sheet.Cells[rowOff + 2, i + 1].Style.VerticalAlignment = ExcelVerticalAlignment.Top;
                                }

                                sheet.Cells[rowOff + 2, i + 1].Value = line.value;
                            }
                            rowOff++;
                        }

                        sheet.Column(1).AutoFit();
                        sheet.Column(4).AutoFit();
                    }

                    // An existing file is deleted first, and a failed delete is ignored. The
                    // workbook is then written through OpenWrite.
                    FileInfo file = new FileInfo(path);
                    if (file.Exists)
                    {
                        try
                        {
                            file.Delete();
                        }
                        catch (Exception)
                        {
                        }
                    }

                    using (var stream = file.OpenWrite())
                    {
                        excel.SaveAs(stream);
                    }
                }
        }
    }


}
