/*
 * Builds per-column value lists for the comparison grid by walking the filtered left records, each
 * joined to its right record through leftToRightRecordsMapping, and then the filtered right-only
 * records. One method gathers a column's sorted distinct values. One turns each record's
 * comparison state into a status text, and one builds a comment per record from its key-column
 * values. The status and comment methods rank record states the same way and look up differences
 * by path the same way. Both return one entry per record in the same order, tagged with 1-based
 * left and right record numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using RegressionTool.Components.ComparisonDialogs;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.Parsers;
using static RegressionTool.Utils;

namespace RegressionTool.Components
{
    public partial class XMLGridComparisonDialogFullNew : System.Windows.Controls.UserControl, IMultiComparisonResultsDialog
    {
        /// <summary>
        /// Collects the distinct non-empty values of one column across all filtered records, in
        /// sorted order, for use as a value list.
        /// </summary>
        private SortedSet<string> GetAllPKValues(HeaderItem headerItem)
        {
            var values = new SortedSet<string>();

			var value = string.Empty;

			for (var i = 0; i < filteredLeftRecordIDs.Count; i++)
			{
				int leftRecordID = filteredLeftRecordIDsList[i];
				bool missingColumn = leftOnlyRecordIDs.Contains(leftRecordID);

				var leftRecord = leftPagedXMLReader.GetParsedRecord(leftRecordID);

				// A right ID of -1 means the left record has no right partner; the empty
				// dictionary lets the lookups below run without a record.
				int rightRecordID = !missingColumn ? leftToRightRecordsMapping[leftRecordID] : -1;
				var rightRecord = rightRecordID != -1 ? rightPagedXMLReader.GetParsedRecord(rightRecordID) : new Dictionary<string, string>();

				value = string.Empty;

				// The left value wins whenever the column has a left physical header; the right
				// record is read only for columns that exist on the right side alone.
				if (!string.IsNullOrEmpty(headerItem.LeftPhysicalHeader))
				{
					leftRecord.TryGetValue(headerItem.LeftPhysicalHeader, out value);
				}
				else if (!string.IsNullOrEmpty(headerItem.RightPhysicalHeader) && rightRecordID != -1)
				{
					rightRecord.TryGetValue(headerItem.RightPhysicalHeader, out value);
				}

				// TryGetValue yields null when the key is absent, so records lacking the column
				// add nothing to the set.
				if (!values.Contains(value) && !string.IsNullOrEmpty(value))
				{
					values.Add(value);
				}
			}

			// Right-only records have no left side, so only the right physical header can supply a
			// value here.
			for (var i = 0; i < filteredRightOnlyRecordIDs.Count; i++)
			{
				int rightRecordID = filteredRightOnlyRecordIDsList[i];

				var rightRecord = rightPagedXMLReader.GetParsedRecord(rightRecordID);

				value = string.Empty;

				if (!string.IsNullOrEmpty(headerItem.RightPhysicalHeader) && rightRecordID != -1)
				{
					rightRecord.TryGetValue(headerItem.RightPhysicalHeader, out value);
				}

				if (!values.Contains(value) && !string.IsNullOrEmpty(value))
				{
					values.Add(value);
				}
			}

			return values;
        }

        /// <summary>
        /// Produces one status text per filtered record for the given column, paired with the
        /// 1-based left and right record numbers so each text can be placed against its rows.
        /// </summary>
        private List<Tuple<string, int?, int?>> GetDiffValues(HeaderItem headerItem)
        {
            var values = new List<Tuple<string, int?, int?>>();

            var valueToShow = string.Empty;
            var leftValue = string.Empty;
            var rightValue = string.Empty;

            for (var i = 0; i < filteredLeftRecordIDs.Count; i++)
            {
				int leftRecordID = filteredLeftRecordIDsList[i];

				bool isDuplicate = leftDuplicateRecordsIDs.Contains(leftRecordID);
				bool isNonUniqueJoin = leftNonUniqueJoins.Contains(leftRecordID);
				bool missingColumn = leftOnlyRecordIDs.Contains(leftRecordID);

				// When calculateStatusInOldWay is true, tolerance starts false and can only become
				// true through the full-path check further down.
				bool isUnmatched = !calculateStatusInOldWay ? unmatchedRecordsIDs.Contains(leftRecordID) : false;
				bool isWithinTolerance = !calculateStatusInOldWay ? matchedWithinToleranceRecordsIDs.Contains(leftRecordID) : false;
				var leftRecord = leftPagedXMLReader.GetParsedRecord(leftRecordID);

				int rightRecordID = !missingColumn ? leftToRightRecordsMapping[leftRecordID] : -1;
	            var rightRecord = rightRecordID != -1 ? rightPagedXMLReader.GetParsedRecord(rightRecordID) : new Dictionary<string, string>();
	            // Decides which lookup table is searched: diffsByPath when the right record holds
	            // the column, missingMismatches otherwise.
	            bool rightHeaderExists = headerItem.RightPhysicalHeader != null && rightRecord.ContainsKey(headerItem.RightPhysicalHeader);

				// Record-level states rank first: duplicate, then non-unique join, then left-only,
				// else regular; the path lookup below may refine only a regular state.
				var colState = isDuplicate ? DelimitedComparisonMultiRowDialog.PartState.DUPLICATE : isNonUniqueJoin ? DelimitedComparisonMultiRowDialog.PartState.NON_UNIQUE_JOIN : missingColumn ? DelimitedComparisonMultiRowDialog.PartState.MISSING : DelimitedComparisonMultiRowDialog.PartState.REGULAR;
				DifferenceDescription missingElem = null;

				var pathInRightColumn = rightHeaderExists ? headerItem.RightHeader : headerItem.LeftHeader;

				if (!missingColumn && !isDuplicate && !isNonUniqueJoin)
				{
					var pathItems = pathInRightColumn.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

					// Tries the longest path first and shortens it one segment at a time, so the
					// most specific recorded difference wins. For path "a/b/c" on right record 4
					// the keys tried are "4:a/b/c", "4:a/b", then "4:a".
					for (var j = pathItems.Length; j > 0; j--)
					{
						string path = string.Join("/", pathItems, 0, j);

						if (rightHeaderExists && diffsByPath.TryGetValue(rightRecordID + ":" + path, out missingElem) ||
							!rightHeaderExists && missingMismatches.TryGetValue(rightRecordID + ":" + path, out missingElem))
						{
							break;
						}
					}
				}

				// A found difference overrides the regular state: DIFF becomes DIFFERENCE, EXTRA
				// becomes EXTRA, and any other type is shown as MISSING.
				if (missingElem != null)
				{
					switch (missingElem.differenceType)
					{
						case DifferenceType.DIFF:
							{
								colState = DelimitedComparisonMultiRowDialog.PartState.DIFFERENCE;
								break;
							}
						case DifferenceType.EXTRA:
							{
								colState = DelimitedComparisonMultiRowDialog.PartState.EXTRA;
								break;
							}
						default:
							{
								colState = DelimitedComparisonMultiRowDialog.PartState.MISSING;
								break;
							}
					}
				}
				else if (!missingColumn && !isDuplicate && !isNonUniqueJoin && pathsToDifferencesWithinTolerance.Contains(rightRecordID + ":" + pathInRightColumn))
				{
					// Reached only when no path prefix matched; unlike the prefix search, this
					// check needs the full path of the column.
					isWithinTolerance = true;
				}

				// Reset for each record, so a header that is skipped below leaves null instead of
				// the previous record's value.
				leftValue = rightValue = null;

				if (!string.IsNullOrEmpty(headerItem.LeftPhysicalHeader))
				{
					leftRecord.TryGetValue(headerItem.LeftPhysicalHeader, out leftValue);
				}
				if (!string.IsNullOrEmpty(headerItem.RightPhysicalHeader) && rightRecordID != -1)
				{
					rightRecord.TryGetValue(headerItem.RightPhysicalHeader, out rightValue);
				}

				switch (colState)
				{
					case DelimitedComparisonMultiRowDialog.PartState.REGULAR:
						{
							// A regular record holding the column on neither side counts as a
							// match without calling the helper.
							if (leftValue == null && rightValue == null)
							{
								valueToShow = "match";
							}
							else
							{
								// The helper receives the tolerance flag and the default text
								// "match" or "match within tolerance" to build the display string
								// for this pair of values.
								valueToShow = ComparisonDialogHelper.DelimitedItem.GetDiffStringForElement(headerItem.LeftHeaderForDataset, headerItem.RightHeaderForDataset, ref leftValue, ref rightValue, isWithinTolerance ? "match within tolerance" : "match", isWithinTolerance, leftDataTypes, rightDataTypes);
							}

							break;
						}
					case DelimitedComparisonMultiRowDialog.PartState.DIFFERENCE:
						{
							valueToShow = ComparisonDialogHelper.DelimitedItem.GetDiffStringForElement(headerItem.LeftHeaderForDataset, headerItem.RightHeaderForDataset, ref leftValue, ref rightValue, "mismatch", false, leftDataTypes, rightDataTypes);

							break;
						}
					case DelimitedComparisonMultiRowDialog.PartState.EXTRA:
						{
							valueToShow = "right only";

							break;
						}
					case DelimitedComparisonMultiRowDialog.PartState.MISSING:
						{
							valueToShow = "left only";

							break;
						}
					case DelimitedComparisonMultiRowDialog.PartState.DUPLICATE:
						{
							valueToShow = "duplicate";

							break;
						}
					case DelimitedComparisonMultiRowDialog.PartState.NON_UNIQUE_JOIN:
						{
							valueToShow = "non-unique join";

							break;
						}
					default:
						{
							break;
						}
				}

				// Record IDs are zero-based and shown 1-based. For example, left record 0 mapped
				// to right record 5 gives (text, 1, 6); a left-only record gets null for the right
				// number.
				values.Add(new Tuple<string, int?, int?>(valueToShow, leftRecordID + 1, (missingColumn ? (int?)null : (rightRecordID + 1))));
			}

			// Right-only records come after all left records, so the list order matches the grid
			// rows.
			for (var i = 0; i < filteredRightOnlyRecordIDs.Count; i++)
			{
				var rightRecord = rightPagedXMLReader.GetParsedRecord(filteredRightOnlyRecordIDsList[i]);
				int rightRecordID = filteredRightOnlyRecordIDsList[i];

				bool isDuplicate = rightDuplicateRecordsIDs.Contains(rightRecordID);
				bool isNonUniqueJoin = rightNonUniqueJoins.Contains(rightRecordID);

				rightValue = null;

				if (!string.IsNullOrEmpty(headerItem.RightPhysicalHeader))
				{
					rightRecord.TryGetValue(headerItem.RightPhysicalHeader, out rightValue);
				}

				// A right-only record without the column is reported as a match, since nothing in
				// this column differs.
				if (rightValue == null)
				{
					valueToShow = "match";
				}
				else
				{
					var partState = isDuplicate ? DelimitedComparisonMultiRowDialog.PartState.DUPLICATE : isNonUniqueJoin ? DelimitedComparisonMultiRowDialog.PartState.NON_UNIQUE_JOIN : DelimitedComparisonMultiRowDialog.PartState.EXTRA;

					switch (partState)
					{
						case DelimitedComparisonMultiRowDialog.PartState.EXTRA:
							{
								valueToShow = "right only";

								break;
							}
						case DelimitedComparisonMultiRowDialog.PartState.DUPLICATE:
							{
								valueToShow = "duplicate";

								break;
							}
						case DelimitedComparisonMultiRowDialog.PartState.NON_UNIQUE_JOIN:
							{
								valueToShow = "non-unique join";

								break;
							}
						default:
							{
								break;
							}
					}
				}

				// Right-only entries carry no left record number.
				values.Add(new Tuple<string, int?, int?>(valueToShow, null, rightRecordID + 1));
			}

            return values;
        }

        /// <summary>
        /// Builds the comment text for each filtered record in the same order as GetDiffValues,
        /// passing the record's key-column values so GetComment can work them into the text.
        /// </summary>
        private List<Tuple<string, int?, int?>> GetCommentValues(HeaderItem headerItem)
        {
            List<HeaderItem> pkHeaders = getPKHeadersList();
            var pkValues = new SortedDictionary<HeaderItem, string>();
            var values = new List<Tuple<string, int?, int?>>();
            var comment = string.Empty;
            var pkValue = string.Empty;
            var leftValue = string.Empty;
            var rightValue = string.Empty;
            for (var i = 0; i < filteredLeftRecordIDs.Count; i++)
            {
                int leftRecordID = filteredLeftRecordIDsList[i];
                bool isDuplicate = leftDuplicateRecordsIDs.Contains(leftRecordID);
                bool isNonUniqueJoin = leftNonUniqueJoins.Contains(leftRecordID);
                bool missingColumn = leftOnlyRecordIDs.Contains(leftRecordID);

                var leftRecord = leftPagedXMLReader.GetParsedRecord(leftRecordID);
                int rightRecordID = !missingColumn ? leftToRightRecordsMapping[leftRecordID] : -1;
                var rightRecord = rightRecordID != -1 ? rightPagedXMLReader.GetParsedRecord(rightRecordID) : new Dictionary<string, string>();

                // One dictionary is reused and refilled for each record, so it holds only the
                // current record's key values.
                pkValues.Clear();

                foreach (var pkHeader in pkHeaders)
                {
                    pkValue = string.Empty;
                    // For key columns the physical header is used as the dictionary key, as for
                    // the compared column.
                    if (!string.IsNullOrEmpty(pkHeader.LeftPhysicalHeader))
                    {
                        leftRecord.TryGetValue(pkHeader.LeftPhysicalHeader, out pkValue);
                    }
                    else if (!string.IsNullOrEmpty(pkHeader.RightPhysicalHeader) && rightRecordID != -1)
                    {
                        rightRecord.TryGetValue(pkHeader.RightPhysicalHeader, out pkValue);
                    }
                    // A missing key value is stored as an empty string. Add throws on a repeated
                    // key, so each key header may appear only once in the list.
                    pkValues.Add(pkHeader, pkValue ?? string.Empty);
                }

                var rightHeaderExists = headerItem.RightPhysicalHeader != null && rightRecord.ContainsKey(headerItem.RightPhysicalHeader);
                var colState = isDuplicate ? DelimitedComparisonMultiRowDialog.PartState.DUPLICATE : isNonUniqueJoin ? DelimitedComparisonMultiRowDialog.PartState.NON_UNIQUE_JOIN : missingColumn ? DelimitedComparisonMultiRowDialog.PartState.MISSING : DelimitedComparisonMultiRowDialog.PartState.REGULAR;
                DifferenceDescription missingElem = null;

                var pathInRightColumn = rightHeaderExists ? headerItem.RightHeader : headerItem.LeftHeader;

                // Same prefix search as in GetDiffValues, walking from the full path down to its
                // first segment.
                if (!missingColumn && !isDuplicate && !isNonUniqueJoin)
                {
                    var pathItems = pathInRightColumn.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

                    for (int j = pathItems.Length; j > 0; j--)
                    {
                        string path = string.Join("/", pathItems, 0, j);

                        if ((rightHeaderExists && diffsByPath.TryGetValue(rightRecordID + ":" + path, out missingElem))
                            || (!rightHeaderExists && missingMismatches.TryGetValue(rightRecordID + ":" + path, out missingElem)))
                        {
                            break;
                        }
                    }
                }

                // Unlike GetDiffValues, there is no tolerance fallback here; a record with no
                // found difference keeps its record-level state.
                if (missingElem != null)
                {
                    switch (missingElem.differenceType)
                    {
                        case DifferenceType.DIFF:
                            {
                                colState = DelimitedComparisonMultiRowDialog.PartState.DIFFERENCE;
                                break;
                            }
                        case DifferenceType.EXTRA:
                            {
                                colState = DelimitedComparisonMultiRowDialog.PartState.EXTRA;
                                break;
                            }
                        default:
                            {
                                colState = DelimitedComparisonMultiRowDialog.PartState.MISSING;
                                break;
                            }
                    }
                }

                // Reset so that values from the previous record never reach GetComment.
                leftValue = rightValue = null;

                if (!string.IsNullOrEmpty(headerItem.LeftPhysicalHeader))
                {
                    leftRecord.TryGetValue(headerItem.LeftPhysicalHeader, out leftValue);
                }
                if (!string.IsNullOrEmpty(headerItem.RightPhysicalHeader) && rightRecordID != -1)
                {
                    rightRecord.TryGetValue(headerItem.RightPhysicalHeader, out rightValue);
                }

                // No comment is produced when neither side holds the column.
                comment = (leftValue == null && rightValue == null) ? string.Empty : GetComment(pkValues, colState, headerItem, leftValue, rightValue);

                values.Add(new Tuple<string, int?, int?>(comment, leftRecordID + 1, (missingColumn ? (int?)null : (rightRecordID + 1))));
            }

            for (var i = 0; i < filteredRightOnlyRecordIDs.Count; i++)
            {
                int rightRecordID = filteredRightOnlyRecordIDsList[i];
                var rightRecord = rightPagedXMLReader.GetParsedRecord(rightRecordID);
                bool isDuplicate = rightDuplicateRecordsIDs.Contains(rightRecordID);
                bool isNonUniqueJoin = rightNonUniqueJoins.Contains(rightRecordID);

                pkValues.Clear();

                foreach (var pkHeader in pkHeaders)
                {
                    pkValue = string.Empty;
                    // Right-only records take their key values from the right record alone.
                    if (!string.IsNullOrEmpty(pkHeader.RightPhysicalHeader) && rightRecordID != -1)
                    {
                        rightRecord.TryGetValue(pkHeader.RightPhysicalHeader, out pkValue);
                    }
                    pkValues.Add(pkHeader, pkValue ?? string.Empty);
                }

                // leftValue stays null for right-only records, so GetComment sees only the right
                // value.
                leftValue = rightValue = null;

                if (!string.IsNullOrEmpty(headerItem.RightPhysicalHeader))
                {
                    rightRecord.TryGetValue(headerItem.RightPhysicalHeader, out rightValue);
                }

                // Right-only records are duplicate, non-unique join or extra; they can never be
                // regular or missing.
                var colState = isDuplicate ? DelimitedComparisonMultiRowDialog.PartState.DUPLICATE : isNonUniqueJoin ? DelimitedComparisonMultiRowDialog.PartState.NON_UNIQUE_JOIN : DelimitedComparisonMultiRowDialog.PartState.EXTRA;

                // As on the left pass, a record without the column gets an empty comment.
                comment = rightValue == null ? string.Empty : GetComment(pkValues, colState, headerItem, leftValue, rightValue);

                values.Add(new Tuple<string, int?, int?>(comment, null, rightRecordID+1));
            }

            return values;
        }
    }
}
