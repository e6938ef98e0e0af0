/*
 * Turns comparison result files into data for the tool's views. getComparisonResultsDetails loads
 * one entry from a JSON details document, found by getComparisonResultsDetailsObject. It turns
 * that entry into record mappings, ID sets per category, and mismatch descriptions keyed by right
 * record ID and path. getStatusesFromSummaryFile reads a JSON summary and
 * getStatusesFromComparisonResultsDocument streams an XML results document; both keep only the
 * entries for one test case. For each kept entry they emit a row of status strings and a parallel
 * row of colors, and they also collect reporting file names and original file names grouped by
 * lowercased comparison type. The XML path reads each test element through
 * readStatusFromComparisonResultsReader, which hands it to getStatusByComparisonResults for status
 * text, colors and comments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Media;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RegressionTool
{
    public static partial class Utils
    {
        /// <summary>
        /// Scans the JSON array in the details document and returns the first entry that fits the
        /// query, or null when none does; the whole file is read and parsed on every call. A null
        /// testCaseID matches any test case. When both the entry and the query carry a comparison
        /// ID, only those IDs decide; otherwise the left and right file IDs decide, and each null
        /// query ID matches anything. Example: a query with only leftFileID "A" returns the first
        /// entry whose leftFileID is "A".
        /// </summary>
        public static JObject getComparisonResultsDetailsObject(
            string comparisonDetailsDocumentPath,
            string testCaseID,
            string comparisonID,
            string leftFileID,
            string rightFileID)
        {
            comparisonDetailsDocumentPath = AddExtendedLengthPathPrefix(comparisonDetailsDocumentPath);
            JArray comparisonResultsDetailsArray = JArray.Parse(File.ReadAllText(comparisonDetailsDocumentPath));

            for (int i = 0; i < comparisonResultsDetailsArray.Count; ++i)
            {
                JObject currentResults = (JObject)comparisonResultsDetailsArray[i];
                string currentTestCaseID = (string)currentResults["testCaseID"];
                string currentComparisonID = null;
                // comparisonID is optional in an entry; a missing key leaves currentComparisonID
                // null, which sends the test below to the file ID branch.
                if (currentResults["comparisonID"] != null)
                {
                    currentComparisonID = (string)currentResults["comparisonID"];
                }
                string currentLeftFileID = (string)currentResults["leftFileID"];
                string currentRightFileID = (string)currentResults["rightFileID"];
                // When both comparison IDs are present but differ, the file IDs are not consulted,
                // so the entry is rejected even if its file IDs equal the query's.
                if ((currentTestCaseID == testCaseID || testCaseID == null) &&
                    ((currentComparisonID != null && comparisonID != null && currentComparisonID == comparisonID) ||
                     ((currentComparisonID == null || comparisonID == null) &&
                      (currentLeftFileID == leftFileID || leftFileID == null) &&
                      (currentRightFileID == rightFileID || rightFileID == null))))
                {
                    return currentResults;
                }
            }

            return null;
        }

        /// <summary>
        /// Fills the out collections from the entry chosen by getComparisonResultsDetailsObject
        /// with the same query arguments. Each element of the entry's "records" array is a row with
        /// optional left ("l") and right ("r") record IDs, a "state" read as a RowState number, and
        /// optional "mismatches", "matchesWithinTolerance" and "subElementsMapping" arrays.
        /// Mismatch and tolerance keys use the right ID's Value, so rows carrying those arrays need
        /// an "r" value.
        /// </summary>
        public static void getComparisonResultsDetails(
            string comparisonDetailsDocumentPath,
            string testCaseID,
            string comparisonID,
            string leftFileID,
            string rightFileID,
            bool isLeftRecordDriven,
            out Dictionary<int, int> rightToLeftRecordsMapping,
            out Dictionary<int, int> leftToRightRecordsMapping,
            out Dictionary<string, DifferenceDescription> mismatchesDescriptions,
            out Dictionary<string, DifferenceDescription> leftOnlyMismatchesDescriptions,
            out ISet<int> unmatchedRecordsIDs,
            out ISet<int> matchedWithinToleranceRecordsIDs,
            out HashSet<string> pathsToMatchesWithinTolerance,
            out SortedSet<int> leftOnlyRecordsIDs,
            out SortedSet<int> rightOnlyRecordsIDs,
            out ISet<int> leftDuplicateRecordsIDs,
            out ISet<int> rightDuplicateRecordsIDs,
            out ISet<int> leftNonUniqueJoinRecordsIDs,
            out ISet<int> rightNonUniqueJoinRecordsIDs,
            out Dictionary<int, Dictionary<string, string>> subElementsMappings,
            out bool renameXIDs)
        {
            // Every out value is set before the lookup, so when no entry matches the caller gets
            // empty collections and renameXIDs false rather than nulls.
            leftToRightRecordsMapping = new Dictionary<int, int>();
            rightToLeftRecordsMapping = new Dictionary<int, int>();
            mismatchesDescriptions = new Dictionary<string, DifferenceDescription>();
            unmatchedRecordsIDs = new HashSet<int>();
            matchedWithinToleranceRecordsIDs = new HashSet<int>();
            pathsToMatchesWithinTolerance = new HashSet<string>();
            leftOnlyMismatchesDescriptions = new Dictionary<string, DifferenceDescription>();
            leftOnlyRecordsIDs = new SortedSet<int>();
            rightOnlyRecordsIDs = new SortedSet<int>();
            leftDuplicateRecordsIDs = new HashSet<int>();
            rightDuplicateRecordsIDs = new HashSet<int>();
            leftNonUniqueJoinRecordsIDs = new HashSet<int>();
            rightNonUniqueJoinRecordsIDs = new HashSet<int>();
            subElementsMappings = new Dictionary<int, Dictionary<string, string>>();
            renameXIDs = false;

            JObject resultForTest = getComparisonResultsDetailsObject(comparisonDetailsDocumentPath,
                                                                      testCaseID,
                                                                      comparisonID,
                                                                      leftFileID,
                                                                      rightFileID);
            if (resultForTest == null)
            {
                return;
            }

            // renameXIDs is optional in the entry and stays false when absent.
            if (resultForTest["renameXIDs"] != null)
            {
                renameXIDs = (bool)resultForTest["renameXIDs"];
            }

            JArray recordsData = (JArray)resultForTest["records"];
            for (int rowIterator = 0; rowIterator < recordsData.Count; ++rowIterator)
            {
                JObject rowResult = (JObject)recordsData[rowIterator];
                // A missing "l" or "r" key gives a null ID for that side.
                int? leftRecordID = rowResult["l"] != null ? (int?)rowResult["l"] : null;
                int? rightRecordID = rowResult["r"] != null ? (int?)rowResult["r"] : null;
                RowState state = (RowState)(int)rowResult["state"];
                // Only rows with both sides feed the two mappings, which are inverses of each
                // other; Dictionary.Add throws ArgumentException if a left or right ID appears in
                // two paired rows.
                if (leftRecordID != null && rightRecordID != null)
                {
                    leftToRightRecordsMapping.Add((int)leftRecordID, (int)rightRecordID);
                    rightToLeftRecordsMapping.Add((int)rightRecordID, (int)leftRecordID);
                }

                // States not listed here add nothing beyond the mappings and the arrays handled
                // after the switch.
                switch (state)
                {
                    case RowState.UNMATCHED:
                        // isLeftRecordDriven is fixed for the call, so the set holds only left IDs
                        // or only right IDs; the same choice applies to matches within tolerance.
                        unmatchedRecordsIDs.Add((int)(isLeftRecordDriven ? leftRecordID : rightRecordID));
                        break;
                    case RowState.MATCHED_WITHIN_TOLERANCE:
                        matchedWithinToleranceRecordsIDs.Add((int)(isLeftRecordDriven ? leftRecordID : rightRecordID));
                        break;
                    case RowState.LEFT_ONLY:
                        // A left-only row is keyed by its left ID alone, such as "12", and marked
                        // MISSING in the left-only dictionary. A right-only row goes to
                        // mismatchesDescriptions as EXTRA, keyed by its right ID. Both kinds also
                        // land in sorted ID sets, so callers can walk them in ID order.
                        // Whole-record keys have no colon, so they never collide with the
                        // "id:path" field keys below.
                        leftOnlyMismatchesDescriptions.Add(leftRecordID.Value.ToString(),
                                                           new DifferenceDescription
                                                           {
                                                               differenceType = DifferenceType.MISSING,
                                                               classificationType = ClassificationType.NONE
                                                           });
                        leftOnlyRecordsIDs.Add((int)leftRecordID);
                        break;
                    case RowState.RIGHT_ONLY:
                        mismatchesDescriptions.Add(rightRecordID.Value.ToString(),
                                                   new DifferenceDescription
                                                   {
                                                       differenceType = DifferenceType.EXTRA,
                                                       classificationType = ClassificationType.NONE
                                                   });
                        rightOnlyRecordsIDs.Add((int)rightRecordID);
                        break;
                    case RowState.DUPLICATE:
                        // A duplicate row is credited to the left side when it has a left ID and
                        // to the right side otherwise; non-unique join rows follow the same rule.
                        if (leftRecordID != null)
                        {
                            leftDuplicateRecordsIDs.Add((int)leftRecordID);
                        }
                        else
                        {
                            rightDuplicateRecordsIDs.Add((int)rightRecordID);
                        }
                        break;
                    case RowState.NON_UNIQUE_JOIN:
                        if (leftRecordID != null)
                        {
                            leftNonUniqueJoinRecordsIDs.Add((int)leftRecordID);
                        }
                        else
                        {
                            rightNonUniqueJoinRecordsIDs.Add((int)rightRecordID);
                        }
                        break;
                }

                // Field mismatches are keyed "rightID:path"; for right record 7 and path "a/b" the
                // key is "7:a/b". MISSING goes to the left-only dictionary and every other type to
                // mismatchesDescriptions, with the same key format in both. A key repeated within
                // one dictionary makes Add throw.
                if (rowResult["mismatches"] != null)
                {
                    JArray mismatchesArray = (JArray)rowResult["mismatches"];

                    for (int j = 0; j < mismatchesArray.Count; ++j)
                    {
                        JObject currentMismatch = (JObject)mismatchesArray[j];
                        string path = (string)currentMismatch["p"];
                        DifferenceType mismatchType = (DifferenceType)(int)currentMismatch["type"];
                        if (mismatchType != DifferenceType.MISSING)
                        {
                            mismatchesDescriptions.Add(rightRecordID.Value + ":" + path,
                                                       new DifferenceDescription
                                                       {
                                                           differenceType = mismatchType,
                                                           classificationType = ClassificationType.NONE
                                                       });
                        }
                        else
                        {
                            leftOnlyMismatchesDescriptions.Add(rightRecordID.Value + ":" + path,
                                                               new DifferenceDescription
                                                               {
                                                                   differenceType = mismatchType,
                                                                   classificationType = ClassificationType.NONE
                                                               });
                        }
                    }
                }

                // Tolerance matches are kept only as "rightID:path" strings in one set shared by
                // all rows, in the same format as the mismatch keys.
                if (rowResult["matchesWithinTolerance"] != null)
                {
                    JArray matchesWithinToleranceArray = (JArray)rowResult["matchesWithinTolerance"];

                    for (int j = 0; j < matchesWithinToleranceArray.Count; ++j)
                    {
                        JObject currentMatch = (JObject)matchesWithinToleranceArray[j];
                        string path = (string)currentMatch["p"];
                        pathsToMatchesWithinTolerance.Add(rightRecordID.Value + ":" + path);
                    }
                }

                // The per-record dictionary is created on first use and reused if another row has
                // the same right ID, so such rows merge. Add throws if a left index repeats within
                // one record's map.
                if (rightRecordID != null && rowResult["subElementsMapping"] != null)
                {
                    Dictionary<string, string> rowSubElementsMapping;
                    if (!subElementsMappings.TryGetValue((int)rightRecordID, out rowSubElementsMapping))
                    {
                        rowSubElementsMapping = new Dictionary<string, string>();
                        subElementsMappings.Add((int)rightRecordID, rowSubElementsMapping);
                    }

                    JArray mappingsArray = (JArray)rowResult["subElementsMapping"];

                    for (int j = 0; j < mappingsArray.Count; ++j)
                    {
                        JObject currentMapping = (JObject)mappingsArray[j];
                        // Indices are read as strings and stored left to right without conversion.
                        string leftIndex = (string)currentMapping["l"];
                        string rightIndex = (string)currentMapping["r"];
                        rowSubElementsMapping.Add(leftIndex, rightIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the JSON summary and, for each entry in "testCases" whose testCaseId equals
        /// testCaseName, appends an 8-column status row and an 8-color row at the same index in
        /// statuses and colors. The statistics pair is looked up by comparison ID, and the
        /// ComparisonStatisticalData objects found there can be changed in place. Synchronized on a
        /// static method locks the type, so this and the other synchronized method here run one
        /// call at a time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void getStatusesFromSummaryFile(string testCaseName, string summaryFilePath, string resultsFolder,
            bool advancedStatus,
            ref KeyValuePair<Dictionary<string, ProgressStatus.ComparisonStatisticalData>, Dictionary<string, ProgressStatus.ComparisonStatisticalData>> comparisonStatisticalDataForComparisons,
            out List<String[]> statuses,
            out List<Color[]> colors,
            out HashSet<string> reportingFileNames,
            out Dictionary<string, HashSet<string>> originalFilesByComparisonType,
            out Dictionary<string, string> comparisonDetailsFileNamesByFileName,
            out Dictionary<string, string> leftDatasetDefinitionsByFileName,
            out Dictionary<string, string> rightDatasetDefinitionsByFileName,
            out Dictionary<string, string> matchingDefinitionsByFileName,
            out string mismatchProfilePath)
        {
            statuses = new List<string[]>();
            colors = new List<Color[]>();
            reportingFileNames = new HashSet<string>();
            originalFilesByComparisonType = new Dictionary<string, HashSet<string>>();
            comparisonDetailsFileNamesByFileName = new Dictionary<string, string>();
            leftDatasetDefinitionsByFileName = new Dictionary<string, string>();
            rightDatasetDefinitionsByFileName = new Dictionary<string, string>();
            matchingDefinitionsByFileName = new Dictionary<string, string>();
            mismatchProfilePath = null;

            JObject resultSummary = JObject.Parse(File.ReadAllText(summaryFilePath));
            JArray testCasesSummaries = (JArray)resultSummary["testCases"];

            for (int i = 0; i < testCasesSummaries.Count; ++i)
            {
                JObject testCaseSummary = (JObject)testCasesSummaries[i];
                string testCaseId = (string)testCaseSummary["testCaseId"];
                // string.Equals here is ordinal and case-sensitive.
                if (!testCaseId.Equals(testCaseName)) continue;

                string comparisonID = null;
                // An entry with a "comparisonID" key counts as the 3R format, and its ID fills the
                // first column of the row. Otherwise the reporting file name is used as the ID for
                // the lookups and dictionary keys below, and the first column stays null.
                bool isComparison3RFORMAT = testCaseSummary["comparisonID"] != null;
                if (isComparison3RFORMAT)
                {
                    comparisonID = (string)testCaseSummary["comparisonID"];
                }
                string originalTaskName = (string)testCaseSummary["originalFileName"];
                string reportingFileName = (string)testCaseSummary["reportingFileName"];
                if (comparisonID == null)
                {
                    comparisonID = reportingFileName;
                }

                // Either side of the pair is null when its dictionary has no entry for the ID; a
                // null Key switches status and color to the simple notReviewed rule below.
                KeyValuePair<ProgressStatus.ComparisonStatisticalData, ProgressStatus.ComparisonStatisticalData> statistics = new KeyValuePair<ProgressStatus.ComparisonStatisticalData, ProgressStatus.ComparisonStatisticalData>(
                                                                                                    comparisonStatisticalDataForComparisons.Key.ContainsKey(comparisonID) ? comparisonStatisticalDataForComparisons.Key[comparisonID] : null,
                                                                                                    comparisonStatisticalDataForComparisons.Value.ContainsKey(comparisonID) ? comparisonStatisticalDataForComparisons.Value[comparisonID] : null);
                // For each per-comparison name only the first entry seen is kept, so later entries
                // with the same ID do not overwrite it.
                if (testCaseSummary["planDetailsFileName"] != null)
                {
                    string comparisonDetailsFileName = (string)testCaseSummary["planDetailsFileName"];
                    if (!comparisonDetailsFileNamesByFileName.ContainsKey(comparisonID))
                    {
                        comparisonDetailsFileNamesByFileName.Add(comparisonID, comparisonDetailsFileName);
                    }
                }

                if (testCaseSummary["leftDatasetName"] != null)
                {
                    string leftDataset = (string)testCaseSummary["leftDatasetName"];
                    if (!leftDatasetDefinitionsByFileName.ContainsKey(comparisonID))
                    {
                        leftDatasetDefinitionsByFileName.Add(comparisonID, leftDataset);
                    }
                }

                if (testCaseSummary["rightDatasetName"] != null)
                {
                    string rightDataset = (string)testCaseSummary["rightDatasetName"];
                    if (!rightDatasetDefinitionsByFileName.ContainsKey(comparisonID))
                    {
                        rightDatasetDefinitionsByFileName.Add(comparisonID, rightDataset);
                    }
                }

                if (testCaseSummary["matchingDefinition"] != null)
                {
                    string matchingDefinition = (string)testCaseSummary["matchingDefinition"];
                    if (!matchingDefinitionsByFileName.ContainsKey(comparisonID))
                    {
                        matchingDefinitionsByFileName.Add(comparisonID, matchingDefinition);
                    }
                }

                // Unlike the maps above, the mismatches profile path is overwritten by each entry
                // that has it, so the last one wins.
                if (testCaseSummary["mismatchesProfilePath"] != null)
                {
                    mismatchProfilePath = (string)testCaseSummary["mismatchesProfilePath"];
                }

                string comparisonType = (string)testCaseSummary["comparisonType"];
                JObject dashboardMetrics = (JObject)testCaseSummary["dashboardMetrics"];
                int rightSideDupsCount = 0;
                int leftSideDupsCount = 0;
                // Without dashboardMetrics both duplicate counts stay 0; below they are used only
                // as their sum.
                if (dashboardMetrics != null)
                {
                    leftSideDupsCount = dashboardMetrics["rightDuplicateRecordsCount"] != null ? (int)dashboardMetrics["rightDuplicateRecordsCount"] : 0;
                    rightSideDupsCount = dashboardMetrics["leftDuplicateRecordsCount"] != null ? (int)dashboardMetrics["leftDuplicateRecordsCount"] : 0;
                }

                JObject summary = (JObject)testCaseSummary["summary"];
                // -1 marks a missing threshold or total; a tooManyDiffs of -1 turns off the "Too
                // many" prefix.
                int tooManyDiffs = -1;
                if (summary["tooManyDifferences"] != null)
                {
                    tooManyDiffs = (int)summary["tooManyDifferences"];
                }
                int allDiffs = summary["totalDiffs"] == null ? -1 : (int)summary["totalDiffs"];
                int allMissed = summary["totalMissed"] == null ? -1 : (int)summary["totalMissed"];
                int allExtra = summary["totalExtra"] == null ? -1 : (int)summary["totalExtra"];
                int allResolved = summary["totalResolved"] == null ? -1 : (int)summary["totalResolved"];
                int allErrors = summary["totalErrors"] == null ? -1 : (int)summary["totalErrors"];
                int allKnownIssues = summary["totalKnownIssues"] == null ? -1 : (int)summary["totalKnownIssues"];
                int allDuplicates = summary["totalDuplicates"] == null ? -1 : (int)summary["totalDuplicates"];
                int allTriages = summary["totalTriages"] == null ? -1 : (int)summary["totalTriages"];
                int allIgnored = summary["totalIgnored"] == null ? -1 : (int)summary["totalIgnored"];
                // Absent message arrays become empty arrays, so the comment loops below need no
                // null checks.
                JArray errorMessages = testCaseSummary["errorMessages"] == null ? new JArray() : (JArray)testCaseSummary["errorMessages"];
                JArray triageMessages = testCaseSummary["triageMessages"] == null ? new JArray() : (JArray)testCaseSummary["triageMessages"];
                JArray resolvedMessages = testCaseSummary["resolvedMessages"] == null ? new JArray() : (JArray)testCaseSummary["resolvedMessages"];
                JArray knownIssueMessages = testCaseSummary["knownIssueMessages"] == null ? new JArray() : (JArray)testCaseSummary["knownIssueMessages"];

                // When totalNotReviewed is absent it is derived as diffs + missed + extra - errors
                // - triages - ignored; for example 5 + 2 + 1 - 3 - 1 - 0 = 4. allMismatches adds
                // the duplicates of both sides to the three totals.
                int notReviewed = summary["totalNotReviewed"] == null ? allDiffs + allMissed + allExtra - allErrors - allTriages - allIgnored : (int)summary["totalNotReviewed"];
                int allMismatches = allDiffs + allMissed + allExtra + rightSideDupsCount + leftSideDupsCount;

                // When the summary has no totalDuplicates, the Key object takes the metrics'
                // duplicate sum and the Value object's Duplicates becomes -1, which makes the
                // "new" counts below skip duplicates. These writes change the objects held in the
                // caller's dictionaries.
                if (statistics.Key != null && summary["totalDuplicates"] == null)
                {
                    statistics.Key.Duplicates = rightSideDupsCount + leftSideDupsCount;
                    if (statistics.Value != null)
                    {
                        statistics.Value.Duplicates = -1;
                    }
                }

                // With statistics, the first condition that holds wins, in this order: DUPLICATE,
                // CRITICAL ISSUE, NEW NOT REVIEWED, NOT REVIEWED, TRIAGE, KNOWN ISSUE, RESOLVED,
                // then SUCCESS. NEW NOT REVIEWED means Key's NotReviewed exceeds a known Value
                // count, such as 5 against 3; a Value count of -1 counts as unknown. Without
                // statistics, only notReviewed decides between ERROR and SUCCESS.
                string status = statistics.Key == null ? (notReviewed > 0 ? "ERROR" : "SUCCESS") : (statistics.Key.Duplicates > 0 ? "DUPLICATE" : (statistics.Key.CriticalIssues > 0 ? "CRITICAL ISSUE" : (statistics.Value != null && statistics.Value.NotReviewed != -1 && statistics.Key.NotReviewed - statistics.Value.NotReviewed > 0 ? "NEW NOT REVIEWED" : (statistics.Key.NotReviewed > 0 ? "NOT REVIEWED" : (statistics.Key.Triages > 0 ? "TRIAGE" : (statistics.Key.KnownIssues > 0 ? "KNOWN ISSUE" : (statistics.Key.Resolved > 0 ? "RESOLVED" : "SUCCESS")))))));
                // In simple mode the status ignores statistics and reviews and depends only on
                // whether diffs + missed + extra is zero.
                if (!advancedStatus)
                {
                    status = allDiffs + allMissed + allExtra == 0 ? "SUCCESS" : "WARNING";
                }

                // Only positive counts are added, in this fixed order of labels.
                Dictionary<string, int> statusCountes = new Dictionary<string, int>();
                if (rightSideDupsCount + leftSideDupsCount > 0) statusCountes["duplicate"] = rightSideDupsCount + leftSideDupsCount;
                if (allErrors > 0) statusCountes["critical issue"] = allErrors;
                if (notReviewed > 0) statusCountes["not reviewed"] = notReviewed;
                if (allTriages > 0) statusCountes["triage"] = allTriages;
                if (allKnownIssues > 0) statusCountes["known issue"] = allKnownIssues;
                if (allResolved > 0) statusCountes["resolved"] = allResolved;
                if (allIgnored > 0) statusCountes["ignore"] = allIgnored;
                Dictionary<string, int> newChanges = new Dictionary<string, int>();
                // For each label, the new count is the current count minus the matching Value
                // field, floored at 0; 7 not reviewed against 4 gives "not reviewed: 3". A field
                // of -1 skips the label.
                if (statistics.Value != null)
                {
                    foreach (KeyValuePair<string, int> statusCount in statusCountes)
                    {
                        int totalChanged = statusCount.Key == "duplicate" ? statistics.Value.Duplicates :
                                              statusCount.Key == "critical issue" ? statistics.Value.CriticalIssues :
                                                  statusCount.Key == "not reviewed" ? statistics.Value.NotReviewed :
                                                  statusCount.Key == "triage" ? statistics.Value.Triages :
                                                  statusCount.Key == "known issue" ? statistics.Value.KnownIssues :
                                                  statusCount.Key == "resolved" ? statistics.Value.Resolved :
                                                  statusCount.Key == "ignore" ? statistics.Value.Ignored : -1;
                        if (totalChanged < 0) continue;
                        newChanges[statusCount.Key] = statusCount.Value - totalChanged < 0 ? 0 : statusCount.Value - totalChanged;
                    }
                }

                // Example: tooManyDiffs 100, allMismatches 150, 150 not reviewed and a Value count
                // of 140 give "Too many (more than 100) total - not reviewed: 150\nnew - not
                // reviewed: 10". When allMismatches is zero, no counts are shown.
                string comparisonState = allMismatches == 0 ? "No mismatches found" :
                    ((tooManyDiffs != -1 && allMismatches >= tooManyDiffs) ? "Too many (more than " + tooManyDiffs + ") " : "") +
                        "total - " + string.Join(", ", statusCountes.Select((x) => x.Key + ": " + x.Value).ToList()) + (newChanges.Count > 0 ? "\nnew - " + string.Join(", ", newChanges.Select((x) => x.Key + ": " + x.Value).ToList()) : "");
                if (!advancedStatus)
                {
                    comparisonState = allDiffs + allMissed + allExtra == 0 ? "No mismatches found" : (allDiffs + allMissed + allExtra) + " mismatches (diff: " + allDiffs + ", missed: " + allMissed + ", extra: " + allExtra + ")";
                }

                // Follows the status priority: red for critical issues, duplicates or new not
                // reviewed items; firebrick for not reviewed; yellow for triage; green for known
                // issues; lime green otherwise, resolved included. Without statistics it is red
                // when notReviewed is positive, else lime green.
                Color testCaseColor = statistics.Key == null ? (notReviewed > 0 ? Color.FromRgb(255, 0, 0) : Color.FromRgb(50, 205, 50)) : (statistics.Key.CriticalIssues > 0 || statistics.Key.Duplicates > 0 ? Color.FromRgb(255, 0, 0) : (statistics.Value != null && statistics.Value.NotReviewed != -1 && statistics.Key.NotReviewed - statistics.Value.NotReviewed > 0 ? Color.FromRgb(255, 0, 0) : (statistics.Key.NotReviewed > 0 ? Color.FromRgb(178, 34, 34) : (statistics.Key.Triages > 0 ? Color.FromRgb(255, 255, 0) : (statistics.Key.KnownIssues > 0 ? Color.FromRgb(0, 128, 0) : Color.FromRgb(50, 205, 50))))));
                if (!advancedStatus)
                {
                    testCaseColor = allDiffs + allMissed + allExtra == 0 ? Color.FromRgb(50, 205, 50) : Color.FromRgb(255, 255, 0);
                }
                // In simple mode testCaseStatusColor is given the same value as testCaseColor, so
                // the two are equal in both modes.
                Color testCaseStatusColor = testCaseColor;
                if (!advancedStatus)
                {
                    testCaseStatusColor = allDiffs + allMissed + allExtra == 0 ? Color.FromRgb(50, 205, 50) : Color.FromRgb(255, 255, 0);
                }
                // A set, so a message repeated within or across the four arrays shows only once in
                // the joined comment text.
                HashSet<string> allComments = new HashSet<string>();
                for (int counter = 0; counter < errorMessages.Count; counter++)
                {
                    allComments.Add((string)errorMessages[counter]);
                }
                for (int counter = 0; counter < triageMessages.Count; counter++)
                {
                    allComments.Add((string)triageMessages[counter]);
                }
                for (int counter = 0; counter < resolvedMessages.Count; counter++)
                {
                    allComments.Add((string)resolvedMessages[counter]);
                }
                for (int counter = 0; counter < knownIssueMessages.Count; counter++)
                {
                    allComments.Add((string)knownIssueMessages[counter]);
                }
                // Status, summary text and comments, with colors at matching indices; the comments
                // cell is transparent.
                string[] newStatus = new string[3]
                {
                    status,
                    comparisonState,
                    String.Join(Environment.NewLine, allComments)
                };

                Color[] newStatusColors = new Color[3]
                {
                    testCaseColor,
                    testCaseStatusColor,
                    Colors.Transparent
                };

                if (reportingFileName != null)
                    reportingFileNames.Add(reportingFileName);

                // Original file names are grouped by lowercased comparison type, so types that
                // differ only in case share one set.
                string lowercaseType = comparisonType.ToLower();
                HashSet<string> originalFiles;
                if (originalFilesByComparisonType.ContainsKey(lowercaseType))
                    originalFiles = originalFilesByComparisonType[lowercaseType];
                else
                {
                    originalFiles = new HashSet<string>();
                    originalFilesByComparisonType.Add(lowercaseType, originalFiles);
                }
                if (originalTaskName != null)
                    originalFiles.Add(originalTaskName);

                // Columns: comparison ID (3R format only), original file name, an empty cell,
                // comparison type, status, summary text, an anchor to the reporting file (empty
                // when there is none), and comments. resultsFolder is joined to the file name with
                // no separator added, so it must end with its own separator.
                string[] state = new string[8] { isComparison3RFORMAT ? comparisonID : null, originalTaskName, string.Empty, comparisonType, newStatus[0], newStatus[1], (reportingFileName == null ? string.Empty : "<a href=\"file:///" + resultsFolder + reportingFileName + "\"></a>"), newStatus[2] };
                // Status and summary cells share testCaseColor, the anchor cell takes
                // testCaseStatusColor, and the four leading cells are transparent.
                Color[] stateColors = new Color[8] { Colors.Transparent, Colors.Transparent, Colors.Transparent, Colors.Transparent, newStatusColors[0], newStatusColors[0], newStatusColors[1], newStatusColors[2] };

                statuses.Add(state);
                colors.Add(stateColors);
            }
        }

        /// <summary>
        /// Streams the XML results document over each "test" element under "tests" and keeps those
        /// whose testGroupId equals testCaseName. For each kept element it appends a 7-column row,
        /// with no comparison ID column, and its colors. Synchronized like
        /// getStatusesFromSummaryFile.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void getStatusesFromComparisonResultsDocument(
            string testCaseName,
            string comparisonResultPath,
            string resultsFolder,
            bool advancedStatus,
            out List<string[]> statuses,
            out List<Color[]> colors,
            out HashSet<string> reportingFileNames,
            out Dictionary<string, HashSet<string>> originalFilesByComparisonType,
            out string mismatchesProfilePath)
        {
            statuses = new List<string[]>();
            colors = new List<Color[]>();
            reportingFileNames = new HashSet<string>();
            originalFilesByComparisonType = new Dictionary<string, HashSet<string>>();
            mismatchesProfilePath = null;

            // FileShare.Read lets other readers open the file while it is parsed but refuses
            // writers.
            using (FileStream stream = new FileStream(comparisonResultPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (XmlReader xReader = XmlReader.Create(stream))
                {
                    xReader.ReadToDescendant("tests");
                    xReader.ReadToDescendant("test");
                    // After ReadNode the reader sits on the node following the element, which may
                    // already be the next test's start tag. IsStartElement checks for that, and
                    // ReadToFollowing searches further, ending the loop when no test remains.
                    do
                    {
                        string[] comparisonState; Color[] comparisonColors;
                        // The element is read before the test case filter because reading is what
                        // moves the reader past it. The continue below jumps to the loop
                        // condition, so skipped tests still advance the reader.
                        string[] stateInfo = readStatusFromComparisonResultsReader(xReader, advancedStatus, out comparisonState, out comparisonColors);
                        string testCase = stateInfo[0];

                        if (!testCase.Equals(testCaseName)) continue;

                        string originalTaskName = stateInfo[1];
                        string reportingFileName = stateInfo[2];
                        // Missing tags arrive as empty strings, so names are added without a null
                        // check; mismatchesProfilePath ends up from the last kept test.
                        reportingFileNames.Add(reportingFileName);
                        string comparisonType = stateInfo[3];
                        string lowercaseName = comparisonType.ToLower();
                        mismatchesProfilePath = stateInfo[4];

                        HashSet<string> originalFiles;
                        if (originalFilesByComparisonType.ContainsKey(lowercaseName))
                            originalFiles = originalFilesByComparisonType[lowercaseName];
                        else
                        {
                            originalFiles = new HashSet<string>();
                            originalFilesByComparisonType.Add(lowercaseName, originalFiles);
                        }
                        originalFiles.Add(originalTaskName);

                        // Same layout as the JSON rows minus the leading comparison ID column; the
                        // anchor is built even when the reporting file name is empty.
                        string[] state = new string[7] { originalTaskName, "", comparisonType, comparisonState[0], comparisonState[1], "<a href=\"file:///" + resultsFolder + reportingFileName + "\"></a>", comparisonState[2] };
                        Color[] stateColors = new Color[7] { Colors.Transparent, Colors.Transparent, Colors.Transparent, comparisonColors[0], comparisonColors[0], comparisonColors[1], comparisonColors[2] };

                        statuses.Add(state);
                        colors.Add(stateColors);
                    } while (xReader.IsStartElement("test") || xReader.ReadToFollowing("test"));
                }
            }
        }

        /// <summary>
        /// Derives status strings, colors, comments and the mismatches profile path for one test
        /// element. Each total comes from the first descendant with that tag, which must exist and
        /// parse as an int. Returns the status, the summary text and the comments, with colors for
        /// status, summary and background.
        /// </summary>
        public static void getStatusByComparisonResults(XmlElement testElement,
            bool advancedStatus,
            out string[] comparisonState,
            out Color[] comparisonColors,
            out string mismatchesProfilePath)
        {
            int totalDiffs = int.Parse(testElement.GetElementsByTagName("totalDiffs")[0].InnerText);
            int totalMissed = int.Parse(testElement.GetElementsByTagName("totalMissed")[0].InnerText);
            int totalExtra = int.Parse(testElement.GetElementsByTagName("totalExtra")[0].InnerText);
            int totalErrors = int.Parse(testElement.GetElementsByTagName("totalErrors")[0].InnerText);
            int totalTriages = int.Parse(testElement.GetElementsByTagName("totalTriages")[0].InnerText);
            int totalIgnored = int.Parse(testElement.GetElementsByTagName("totalIgnored")[0].InnerText);

            HashSet<string> errorComments = new HashSet<string>();
            HashSet<string> triageComments = new HashSet<string>();

            // Only direct children named difference, missed or extra are inspected, and only the
            // first classification in each; its type and comment tags must exist.
            XmlNodeList nodes = testElement.ChildNodes;
            for (int j = 0; j < nodes.Count; j++)
            {
                if (!nodes[j].Name.Equals("difference") && !nodes[j].Name.Equals("missed") && !nodes[j].Name.Equals("extra")) continue;
                XmlElement difference = nodes[j] as XmlElement;
                XmlNodeList classifications = difference.GetElementsByTagName("classification");
                if (classifications.Count == 0) continue;
                XmlElement classification = classifications[0] as XmlElement;
                string type = classification.GetElementsByTagName("type")[0].InnerText;
                string comment = classification.GetElementsByTagName("comment")[0].InnerText;
                // Errors and known issues share the "ERROR : " prefix; empty comments and other
                // types are dropped, and the sets drop repeats.
                if ((type.Equals("error") || type.Equals("known_issue")) && !String.IsNullOrEmpty(comment))
                {
                    errorComments.Add("ERROR : " + comment);
                }
                else if (type.Equals("triage") && !String.IsNullOrEmpty(comment))
                {
                    triageComments.Add("TRIAGE : " + comment);
                }
            }

            // Ignored mismatches are subtracted. For example, 4 diffs, 1 missed, 0 extra and 1
            // ignored give 4; with 1 error and 2 triages the text is "4 mismatches (err: 1,
            // triage: 2, unknown: 1)" and the status is ERROR.
            int totalMismatches = totalDiffs + totalMissed + totalExtra - totalIgnored;
            string status = totalErrors == 0 ? (totalMismatches == 0 ? "SUCCESS" : "WARNING") : "ERROR";
            if (!advancedStatus)
            {
                status = totalDiffs + totalMissed + totalExtra == 0 ? "SUCCESS" : "WARNING";
            }

            string state = totalMismatches == 0 ? "No mismatches found" : totalMismatches + " mismatches (err: " + totalErrors + ", triage: " + totalTriages + ", unknown: " + (totalMismatches - totalErrors - totalTriages) + ")";
            if (!advancedStatus)
            {
                state = totalDiffs + totalMissed + totalExtra == 0 ? "No mismatches found" : (totalDiffs + totalMissed + totalExtra) + " mismatches (diff: " + totalDiffs + ", missed: " + totalMissed + ", extra: " + totalExtra + ")";
            }

            // Any error makes the text red; otherwise it is lime green with no mismatches and
            // yellow with some. textColor2 is computed the same way in both modes.
            Color textColor = totalErrors == 0 ? (totalMismatches == 0 ? Color.FromRgb(50, 205, 50) : Color.FromRgb(255, 255, 0)) : Color.FromRgb(255, 0, 0);
            if (!advancedStatus)
            {
                textColor = totalDiffs + totalMissed + totalExtra == 0 ? Color.FromRgb(50, 205, 50) : Color.FromRgb(255, 255, 0);
            }
            Color textColor2 = totalErrors == 0 ? (totalMismatches == 0 ? Color.FromRgb(50, 205, 50) : Color.FromRgb(255, 255, 0)) : Color.FromRgb(255, 0, 0);
            if (!advancedStatus)
            {
                textColor2 = totalDiffs + totalMissed + totalExtra == 0 ? Color.FromRgb(50, 205, 50) : Color.FromRgb(255, 255, 0);
            }

            // The background does not depend on advancedStatus: red on errors, yellow with
            // triages, else transparent.
            Color backgroundColor = totalErrors == 0 ? (totalTriages == 0 ? Colors.Transparent : Colors.Yellow) : Color.FromRgb(255, 0, 0);
            StringBuilder allComments = new StringBuilder();

            // Error comments come before triage comments, each ending with a newline.
            foreach (string errorComment in errorComments)
            {
                allComments.Append(errorComment + Environment.NewLine);
            }

            foreach (string triageComment in triageComments)
            {
                allComments.Append(triageComment + Environment.NewLine);
            }

            comparisonState = new string[3] { status, state, allComments.ToString() };
            comparisonColors = new Color[3] { textColor, textColor2, backgroundColor };

            mismatchesProfilePath = null;
            // The first mismatchesProfilePath descendant is used; when there is none the path
            // stays null.
            XmlNodeList mismatchesProfilePathForComparison = testElement.GetElementsByTagName("mismatchesProfilePath");
            if (mismatchesProfilePathForComparison.Count > 0)
            {
                mismatchesProfilePath = mismatchesProfilePathForComparison[0].InnerText;
            }
        }

        /// <summary>
        /// Reads the "test" element at the reader, which ends up after it, and gives its test
        /// case (testGroupId), file name, reporting file name, comparison type and mismatches
        /// profile path, with its status as getStatusByComparisonResults gives it.
        /// </summary>
        private static string[] readStatusFromComparisonResultsReader(XmlReader reader, bool advancedStatus, out string[] comparisonState, out Color[] comparisonColors)
        {
            // ReadNode consumes the whole element subtree and leaves the reader on the next node,
            // which the caller's loop depends on.
            XmlElement testElement = (XmlElement)new XmlDocument().ReadNode(reader);
            getStatusByComparisonResults(testElement, advancedStatus, out comparisonState, out comparisonColors, out string mismatchesProfilePath);
            // Missing tags yield an empty string; the order of the returned array is the order the
            // caller indexes.
            Func<string, string> valueOf = name => testElement.GetElementsByTagName(name).Count > 0 ? testElement.GetElementsByTagName(name)[0].InnerText : string.Empty;
            return new[] { valueOf("testGroupId"), valueOf("name"), valueOf("reportingFileName"), valueOf("comparisonType"), mismatchesProfilePath };
        }
    }
}
