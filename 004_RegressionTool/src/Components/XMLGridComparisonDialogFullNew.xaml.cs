/*
 * Shows a paged, side-by-side comparison of left and right XML records in a data grid. Left
 * records, whether matched or left-only, fill the pages first, and right-only records continue
 * after them. Navigation handlers (first, previous, next, last, go-to-page and page-size change)
 * clear the current page's filters and call BuildViewForPage. BuildViewForPage calls BuildItems to
 * turn parsed records and precomputed difference, duplicate and mapping sets into rows, then binds
 * those rows and their generated columns into the grid. BuildItems also records each row's global
 * position and comment headers in dictionaries that are kept across pages, and context-menu
 * handlers keep the hide-matched-columns flag in step with a checkbox.
 */
using SolmeNex.Core;
using RegressionTool.Components.ComparisonDialogs;
using RegressionTool.Components.Controls;
using RegressionTool.Components.Helpers;
using RegressionTool.Components.Parsers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TaskDialogInterop;
using static RegressionTool.Components.ComparisonDialogs.ComparisonDialogHelper;
namespace RegressionTool.Components
{
	public partial class XMLGridComparisonDialogFullNew : UserControl, IMultiComparisonResultsDialog
	{
		public event Action<string, bool> onApplyPressed;

		/// <summary>
		/// Rebuilds the grid for a zero-based page. BuildItems produces the rows, GetColumnsAsView
		/// derives columns from them, and both go into the shared model before column hiding,
		/// sorting, check-out marks and width fitting run, since those steps act on the columns
		/// just created.
		/// </summary>
		private void BuildViewForPage(int pageNumber)
		{
			this.curPageNumber = pageNumber;
			ObservableCollection<ComparisonDialogHelper.ListItem> items = this.BuildItems(this.leftPagedXMLReader, this.rightPagedXMLReader, pageNumber);
			System.Windows.Data.BindingOperations.SetBinding(paramsDataGrid.parametersDataGrid, ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding("ListItems")
			{
				Source = this.dc.DataGridMultiRowModel
			});
			this.dc.DataGridMultiRowModel.Columns.Clear();
			ObservableCollection<DataGridColumn> columns;
			// Also reports whether the data has primary-key columns as null, true or false; below,
			// null is treated like true when deciding on live worksheet.
			ComparisonDialogHelper.GetColumnsAsView(items, this.Resources, this.leftDataTypes, this.rightDataTypes, out bool? IsContainsPKColumns, out columns, null, null);
			paramsDataGrid.parametersDataGrid.ItemsSource = items;
			this.dc.DataGridMultiRowModel.ListItems = items;
			this.dc.DataGridMultiRowModel.Columns = columns;
			// Stored only after BuildItems has run, so the unlock decision inside BuildItems uses
			// the value left by the previous page build.
			this.IsContainsPKColumns = IsContainsPKColumns;
			// curPageNumber is zero-based, so page 0 of 5 shows as "Page: 1 / 5"; the total is
			// left-record pages plus right-only pages.
			LabelPageNumber.Content = "Page: " + (pageNumber + 1) + " / " + (this.leftPagesCount + this.rightPagesCount);
			// Runs after the columns are set, because hideFullyMatchedColumns walks the grid's
			// current column list.
			if (this.hideMatchedColumns)
			{
				hideFullyMatchedColumns(items);
			}
			// Left rows order by left id plus one, and right-only rows by left RecordCount plus
			// right id plus one, so this sort puts right-only rows after every left row.
			paramsDataGrid.parametersDataGrid.Items.SortDescriptions.Add(new SortDescription("DisplayIndex", ListSortDirection.Ascending));
			bool enableLiveWorksheet;
			// Live worksheet is enabled only when the toolbar supports it and IsContainsPKColumns
			// is null or true; false disables it.
			if (GlobalConfigs.toolbarInfo.IsSupportsLiveWorksheet)
			{
				bool? isContainsPKColumns = this.IsContainsPKColumns;
				enableLiveWorksheet = (!isContainsPKColumns.HasValue || isContainsPKColumns.GetValueOrDefault());
			}
			else
			{
				enableLiveWorksheet = false;
			}
			if (enableLiveWorksheet)
			{
				// The check-out sets held on the control are reapplied to this page's rows, which
				// are new ListItem objects built by BuildItems.
				if (this.otherUsersCheckedOutRecords.Count > 0)
				{
					paramsDataGrid.CheckOutRecordsByOtherUsersInCurrPage(this.otherUsersCheckedOutRecords);
				}
				if (this.userCheckedOutRecords.Count > 0)
				{
					paramsDataGrid.CheckOutRecordsInCurrPage(this.userCheckedOutRecords);
				}
				GlobalConfigs.toolbarInfo.IsLiveWorksheetEnabled = true;
			}
			paramsDataGrid.FitToCharacterLength();
			paramsDataGrid.UpdateColumnsIcons();
			// A pending change marks the view outdated and shows the comment-status warning;
			// isDirty is cleared so later page builds do not repeat this, while isOutdated stays
			// set.
			if (this.isDirty)
			{
				this.isOutdated = true;
				this.dpCommentStatusWarning.Visibility = Visibility.Visible;
				this.isDirty = false;
			}
		}

		/// <summary>
		/// Adds to notFullyMatchedColumns each compared header whose DiffMessage is neither "match"
		/// nor "0" in any given row, then shows only those among the LEFT, RIGHT, DIFF and Comment
		/// columns. The set is added to and not cleared here, so a header that mismatched on an
		/// earlier page stays visible on later pages.
		/// </summary>
		private void hideFullyMatchedColumns(IEnumerable<ComparisonDialogHelper.ListItem> listItems)
		{
			foreach (ComparisonDialogHelper.ListItem listItem in listItems)
			{
				foreach (KeyValuePair<HeaderItem, ComparisonDialogHelper.DelimitedItem> item in listItem.Items)
				{
					// Headers not flagged IsToCompare are not added here, so their data columns
					// get collapsed.
					if (item.Value.IsToCompare && !(item.Value.DiffMessage == "match") && !(item.Value.DiffMessage == "0"))
					{
						this.notFullyMatchedColumns.Add(item.Key);
					}
				}
			}
			foreach (DataGridColumn column in this.paramsDataGrid.parametersDataGrid.Columns)
			{
				string headerText = column.Header.ToString();
				// A column whose header starts with none of LEFT, RIGHT, DIFF or Comment stays
				// visible whatever the match state.
				if (!(headerText.StartsWith("LEFT") || headerText.StartsWith("RIGHT") || headerText.StartsWith("DIFF")) && !headerText.StartsWith("Comment"))
				{
					column.Visibility = Visibility.Visible;
					continue;
				}
				// Data columns are matched against the set through the HeaderItem stored in the
				// DataGridHelper.Tag attached property.
				HeaderItem headerItem = column.GetValue(DataGridHelper.Tag) as HeaderItem;
				column.Visibility = (this.notFullyMatchedColumns.Contains(headerItem) ? Visibility.Visible : Visibility.Collapsed);
			}
		}

		/// <summary>
		/// Timer callback that passes the check-out timer, expression, expiration and confirmation
		/// times, the restart method and CheckInRecords on to LiveWorksheetCheckOut.Expired.
		/// </summary>
		private void OnTimedEvent(object source, System.Timers.ElapsedEventArgs e) => LiveWorksheetCheckOut.Expired(checkOutTimer, expression, сheckoutExpirationTime, сheckoutConfirmationTime, startCheckOutTimer, CheckInRecords);

		/// <summary>
		/// Builds the rows for one page. First comes the slice of filtered left records, each
		/// paired with its mapped right record when it has one; then, from the last left page on,
		/// right-only records fill the remaining slots. Each row gets one item per field path, with
		/// a state and special state taken from the duplicate, join and difference lookups, and a
		/// final pass records display positions and comment headers.
		/// </summary>
		private ObservableCollection<ComparisonDialogHelper.ListItem> BuildItems(XMLParser leftParser, XMLParser rightParser, int pageNumber)
		{
			ObservableCollection<ComparisonDialogHelper.ListItem> items = new ObservableCollection<ComparisonDialogHelper.ListItem>();
			// With RECORDS_PER_PAGE 50 and 120 filtered left records, page 2 covers indexes
			// 100..119; page 3 gives 150..119, so no left rows are added.
			int firstIndex = this.RECORDS_PER_PAGE * pageNumber;
			int lastIndex = Math.Min(this.filteredLeftRecordIDs.Count, this.RECORDS_PER_PAGE * (pageNumber + 1)) - 1;
			for (int i = firstIndex; i <= lastIndex; i++)
			{
				int leftRecordId = this.filteredLeftRecordIDsList[i];
				bool isDuplicate = this.leftDuplicateRecordsIDs.Contains(leftRecordId);
				bool isNonUniqueJoin = this.leftNonUniqueJoins.Contains(leftRecordId);
				bool isLeftOnly = this.leftOnlyRecordIDs.Contains(leftRecordId);
				// The unmatched and within-tolerance row flags are set only when
				// calculateStatusInOldWay is false.
				bool isUnmatched = !this.calculateStatusInOldWay && this.unmatchedRecordsIDs.Contains(leftRecordId);
				bool onlyWithinTolerance = !this.calculateStatusInOldWay && this.matchedWithinToleranceRecordsIDs.Contains(leftRecordId);
				Dictionary<string, string> leftRecord = this.leftPagedXMLReader.GetParsedRecord(leftRecordId);
				// Left-only records use -1 as right id, which yields an empty right record, so the
				// right-only field loop adds nothing for them.
				int rightRecordId = isLeftOnly ? (-1) : this.leftToRightRecordsMapping[leftRecordId];
				Dictionary<string, string> rightRecord = (rightRecordId != -1) ? this.rightPagedXMLReader.GetParsedRecord(rightRecordId) : new Dictionary<string, string>();
				ComparisonDialogHelper.ListItem listItem = new ComparisonDialogHelper.ListItem(items, leftRecordId + 1, isLeftOnly ? null : new int?(rightRecordId + 1), true, !isLeftOnly, isDuplicate, isNonUniqueJoin, isUnmatched, onlyWithinTolerance, leftRecordId + 1);
				bool unlockForEditing;
				// A row is unlocked when live worksheet is not supported, or when it is and
				// IsContainsPKColumns is false; a null or true value leaves
				// setLockRecordForEditing uncalled.
				if (GlobalConfigs.toolbarInfo.IsSupportsLiveWorksheet)
				{
					bool? isContainsPKColumns = this.IsContainsPKColumns;
					unlockForEditing = (isContainsPKColumns != null && !isContainsPKColumns.GetValueOrDefault());
				}
				else
				{
					unlockForEditing = true;
				}
				if (unlockForEditing)
				{
					listItem.setLockRecordForEditing(isCheckedOut: true, "");
				}
				items.Add(listItem);
				IEnumerable<string> leftKeys = leftRecord.Keys;
				IEnumerable<string> rightKeys = rightRecord.Keys;
				// A record with no entry gets an empty mapping, so none of its left prefixes is
				// redirected to a different right prefix.
				if (!this.subElementsMappings.TryGetValue(rightRecordId, out Dictionary<string, string> subElementsMapping))
				{
					subElementsMapping = new Dictionary<string, string>();
				}
				// matchedRightPaths collects right paths already paired with a left path so the
				// right-only loop skips them; addedPaths detects display paths that occur twice.
				HashSet<string> matchedRightPaths = new HashSet<string>();
				HashSet<string> addedPaths = new HashSet<string>();
				foreach (string leftPath in leftKeys)
				{
					string[] pathParts = leftPath.Split(new char[1]
					{
						'/'
					}, StringSplitOptions.RemoveEmptyEntries);
					string mappedPrefix = leftPath;
					int mappedDepth = pathParts.Length;
					// Walks prefixes from the full path down to the first segment, so the deepest
					// repeatable sub-element decides. Example: left "a/b[2]/c" with "a/b"
					// repeatable and "a/b[2]" mapped to "a/b[1]" stops at depth 2 and yields the
					// right path "a/b[1]/c".
					for (int depth = pathParts.Length; depth > 0; depth--)
					{
						string partialPath = string.Join("/", pathParts, 0, depth);
						string repeatableSubElementPath = convertXPathToPath(partialPath);
						// Prefixes are compared after their indexes are stripped, so "a/b[2]"
						// matches a repeatable entry "a/b".
						if (!this.repeatableSubElements.Contains(repeatableSubElementPath))
						{
							continue;
						}
						if (subElementsMapping.ContainsKey(partialPath))
						{
							mappedPrefix = subElementsMapping[partialPath];
							mappedDepth = depth;
							break;
						}
						// A repeatable prefix with no mapping for this record that is in
						// mappedSubElements, or that has a missing mismatch recorded for this
						// right record, has no right counterpart: rightPath becomes null and the
						// field shows only a left value.
						if (this.mappedSubElements.Contains(partialPath) || (rightRecordId > -1 && this.missingMismatches.ContainsKey($"{rightRecordId}:{partialPath}")))
						{
							mappedPrefix = null;
							mappedDepth = -1;
							break;
						}
					}
					// With no repeatable prefix found, mappedDepth stays at the full length and
					// the right path equals the left path. Otherwise the mapped prefix is joined
					// with the unmapped tail, with "/" inserted only when the prefix is non-empty
					// and a tail exists.
					string rightPath = (mappedPrefix == null) ? null : (mappedPrefix + ((!string.IsNullOrEmpty(mappedPrefix) && mappedDepth != pathParts.Length) ? "/" : string.Empty) + ((mappedDepth != pathParts.Length) ? string.Join("/", pathParts, mappedDepth, pathParts.Length - mappedDepth) : string.Empty));
					bool hasLeftValue = leftRecord.ContainsKey(leftPath);
					bool hasRightValue = ((rightPath == null) ? false : rightRecord.ContainsKey(rightPath));
					// The record-level flag has already been passed to the ListItem, so the
					// variable now holds this field's within-tolerance flag.
					onlyWithinTolerance = false;
					// The starting state is DUPLICATE, then NON_UNIQUE_JOIN, then MISSING for
					// left-only records, else REGULAR; only left-only fields start with the
					// DIFFERENCE special state.
					DelimitedComparisonMultiRowDialog.PartState state = isDuplicate ? DelimitedComparisonMultiRowDialog.PartState.DUPLICATE : (isNonUniqueJoin ? DelimitedComparisonMultiRowDialog.PartState.NON_UNIQUE_JOIN : ((!isLeftOnly) ? DelimitedComparisonMultiRowDialog.PartState.REGULAR : DelimitedComparisonMultiRowDialog.PartState.MISSING));
					DelimitedComparisonMultiRowDialog.PartSpecialState specialState = isDuplicate || isNonUniqueJoin || !isLeftOnly ? DelimitedComparisonMultiRowDialog.PartSpecialState.NONE : DelimitedComparisonMultiRowDialog.PartSpecialState.DIFFERENCE;
					Utils.DifferenceDescription differenceDescription = null;
					// A field paired with a right value is shown under the right path, so the
					// lookup keys below combine right-side naming with the right record id.
					string displayPath = hasRightValue ? rightPath : leftPath;
					if (!isLeftOnly && !isDuplicate && !isNonUniqueJoin)
					{
						string[] displayPathParts = displayPath.Split(new char[1]
						{
							'/'
						}, StringSplitOptions.RemoveEmptyEntries);
						// Deepest prefix first, so a difference recorded on a parent element
						// applies to every field under it unless a deeper entry exists. Fields
						// with a right value look in diffsByPath, and fields without one look in
						// missingMismatches.
						for (int depth = displayPathParts.Length; depth > 0; depth--)
						{
							string partialDisplayPath = string.Join("/", displayPathParts, 0, depth);
							if ((hasRightValue && this.diffsByPath.TryGetValue($"{rightRecordId}:{partialDisplayPath}", out differenceDescription)) || (!hasRightValue && this.missingMismatches.TryGetValue($"{rightRecordId}:{partialDisplayPath}", out differenceDescription)))
							{
								break;
							}
						}
					}
					if (differenceDescription != null)
					{
						// Any difference type other than EXTRA and DIFF is shown as MISSING, and
						// any classification other than the three listed becomes DIFFERENCE.
						switch (differenceDescription.differenceType)
						{
						case Utils.DifferenceType.EXTRA:
							state = DelimitedComparisonMultiRowDialog.PartState.EXTRA;
							break;
						case Utils.DifferenceType.DIFF:
							state = DelimitedComparisonMultiRowDialog.PartState.DIFFERENCE;
							break;
						default:
							state = DelimitedComparisonMultiRowDialog.PartState.MISSING;
							break;
						}
						switch (differenceDescription.classificationType)
						{
						case Utils.ClassificationType.KNOWN_ISSUE:
							specialState = DelimitedComparisonMultiRowDialog.PartSpecialState.ERROR;
							break;
						case Utils.ClassificationType.IGNORE:
							specialState = DelimitedComparisonMultiRowDialog.PartSpecialState.IGNORE;
							break;
						case Utils.ClassificationType.TRIAGE:
							specialState = DelimitedComparisonMultiRowDialog.PartSpecialState.TRIAGE;
							break;
						default:
							specialState = DelimitedComparisonMultiRowDialog.PartSpecialState.DIFFERENCE;
							break;
						}
					}
					else if (!isLeftOnly && !isDuplicate && !isNonUniqueJoin && this.pathsToDifferencesWithinTolerance.Contains($"{rightRecordId}:{displayPath}"))
					{
						// Within tolerance is checked only when no difference was found, and only
						// for the exact display path, not its parents.
						onlyWithinTolerance = true;
					}
					if (hasRightValue)
					{
						matchedRightPaths.Add(rightPath);
					}
					// Add returns false for a path already added, for example two left paths
					// mapped to the same right path; the repeat gets null for the second, fourth
					// and sixth header arguments, which include the right node path.
					bool isRepeated = !addedPaths.Add(displayPath);
					string path = convertXPathToPath(displayPath);
					// Node paths put each side's message node prefix before the index-free path,
					// giving "/" + prefix + "/a/b/c".
					listItem.AddItem(state, specialState, new HeaderItem(displayPath, isRepeated ? null : displayPath, displayPath, isRepeated ? null : displayPath, "/" + this.leftMessageNodePathPrefix + "/" + path, isRepeated ? null : ("/" + this.rightMessageNodePathPrefix + "/" + path), path, path, leftPath, rightPath), hasLeftValue ? leftRecord[leftPath] : string.Empty, hasRightValue ? rightRecord[rightPath] : string.Empty, onlyWithinTolerance, this.keyTags, this.compareTags, this.showTags, true, this.leftDataTypes, this.rightDataTypes);
				}
				// Right fields not paired with any left path are added to the same row with an
				// empty left value.
				foreach (string rightOnlyPath in rightKeys)
				{
					if (matchedRightPaths.Contains(rightOnlyPath))
					{
						continue;
					}
					DelimitedComparisonMultiRowDialog.PartState state2 = isDuplicate ? DelimitedComparisonMultiRowDialog.PartState.DUPLICATE : (isNonUniqueJoin ? DelimitedComparisonMultiRowDialog.PartState.NON_UNIQUE_JOIN : DelimitedComparisonMultiRowDialog.PartState.REGULAR);
					DelimitedComparisonMultiRowDialog.PartSpecialState specialState2 = DelimitedComparisonMultiRowDialog.PartSpecialState.NONE;
					Utils.DifferenceDescription differenceDescription2 = null;
					// Duplicate and non-unique-join rows skip the difference lookup and keep the
					// NONE special state.
					if (!isDuplicate && !isNonUniqueJoin)
					{
						string[] rightPathParts = rightOnlyPath.Split(new char[1]
						{
							'/'
						}, StringSplitOptions.RemoveEmptyEntries);
						for (int depth = rightPathParts.Length; depth > 0; depth--)
						{
							string partialRightPath = string.Join("/", rightPathParts, 0, depth);
							if (this.diffsByPath.TryGetValue($"{rightRecordId}:{partialRightPath}", out differenceDescription2))
							{
								break;
							}
						}
					}
					if (differenceDescription2 != null)
					{
						// Only EXTRA changes the state here; other difference types keep REGULAR
						// but still set the special state from the classification.
						if (differenceDescription2.differenceType == Utils.DifferenceType.EXTRA)
						{
							state2 = DelimitedComparisonMultiRowDialog.PartState.EXTRA;
						}
						switch (differenceDescription2.classificationType)
						{
						case Utils.ClassificationType.KNOWN_ISSUE:
							specialState2 = DelimitedComparisonMultiRowDialog.PartSpecialState.ERROR;
							break;
						case Utils.ClassificationType.IGNORE:
							specialState2 = DelimitedComparisonMultiRowDialog.PartSpecialState.IGNORE;
							break;
						case Utils.ClassificationType.TRIAGE:
							specialState2 = DelimitedComparisonMultiRowDialog.PartSpecialState.TRIAGE;
							break;
						default:
							specialState2 = DelimitedComparisonMultiRowDialog.PartSpecialState.DIFFERENCE;
							break;
						}
					}
					string path2 = convertXPathToPath(rightOnlyPath);
					// A right-only path equal to a display path already shown from the left loop
					// gets null for the first, third, fifth and ninth header arguments, which
					// include the left node path and left path.
					bool isAlreadyShown = addedPaths.Contains(rightOnlyPath);
					listItem.AddItem(state2, specialState2, new HeaderItem(isAlreadyShown ? null : rightOnlyPath, rightOnlyPath, isAlreadyShown ? null : rightOnlyPath, rightOnlyPath, isAlreadyShown ? null : ("/" + this.leftMessageNodePathPrefix + "/" + path2), "/" + this.rightMessageNodePathPrefix + "/" + path2, path2, path2, isAlreadyShown ? null : rightOnlyPath, rightOnlyPath), string.Empty, rightRecord[rightOnlyPath], false, this.keyTags, this.compareTags, this.showTags, true, this.leftDataTypes, this.rightDataTypes);
				}
			}
			// Right-only records begin on the last left page, filling the slots it leaves free,
			// and continue on the pages after it.
			if (pageNumber >= this.leftPagesCount - 1)
			{
				// With RECORDS_PER_PAGE 50, leftPagesCount 3 and leftLastPageNumberOfRecords 20,
				// page 2 takes right-only indexes 0..29 to fill its 30 free slots, page 3 takes
				// 30..79 and page 4 takes 80..129, each capped by the right-only count.
				int firstRightOnlyIndex = ((pageNumber == this.leftPagesCount - 1) ? 0 : ((pageNumber - this.leftPagesCount) * this.RECORDS_PER_PAGE + this.RECORDS_PER_PAGE - this.leftLastPageNumberOfRecords));
				int lastRightOnlyIndex = (pageNumber - this.leftPagesCount + 1) * this.RECORDS_PER_PAGE + this.RECORDS_PER_PAGE - this.leftLastPageNumberOfRecords;
				lastRightOnlyIndex = Math.Min(this.filteredRightOnlyRecordIDs.Count, lastRightOnlyIndex) - 1;
				for (int i = firstRightOnlyIndex; i <= lastRightOnlyIndex; i++)
				{
					int rightOnlyRecordId = this.filteredRightOnlyRecordIDsList[i];
					bool isRightDuplicate = this.rightDuplicateRecordsIDs.Contains(rightOnlyRecordId);
					bool isRightNonUniqueJoin = this.rightNonUniqueJoins.Contains(rightOnlyRecordId);
					// Right-only rows have no left id; their ordering value, RecordCount plus id
					// plus one, places them after every left row.
					ComparisonDialogHelper.ListItem listItem2 = new ComparisonDialogHelper.ListItem(items, null, new int?(rightOnlyRecordId + 1), false, true, isRightDuplicate, isRightNonUniqueJoin, false, false, this.leftPagedXMLReader.RecordCount + rightOnlyRecordId + 1);
					bool unlockForEditing2;
					if (GlobalConfigs.toolbarInfo.IsSupportsLiveWorksheet)
					{
						bool? isContainsPKColumns2 = this.IsContainsPKColumns;
						unlockForEditing2 = (isContainsPKColumns2 != null && !isContainsPKColumns2.GetValueOrDefault());
					}
					else
					{
						unlockForEditing2 = true;
					}
					if (unlockForEditing2)
					{
						listItem2.setLockRecordForEditing(isCheckedOut: true, "");
					}
					items.Add(listItem2);
					Dictionary<string, string> rightOnlyRecord = this.rightPagedXMLReader.GetParsedRecord(rightOnlyRecordId);
					foreach (string key in rightOnlyRecord.Keys)
					{
						string path3 = convertXPathToPath(key);
						// Each field is EXTRA with the DIFFERENCE special state, unless the record
						// is a duplicate or non-unique join, which takes that state with NONE.
						listItem2.AddItem(isRightDuplicate ? DelimitedComparisonMultiRowDialog.PartState.DUPLICATE : (isRightNonUniqueJoin ? DelimitedComparisonMultiRowDialog.PartState.NON_UNIQUE_JOIN : DelimitedComparisonMultiRowDialog.PartState.EXTRA), (isRightDuplicate || isRightNonUniqueJoin) ? DelimitedComparisonMultiRowDialog.PartSpecialState.NONE : DelimitedComparisonMultiRowDialog.PartSpecialState.DIFFERENCE, new HeaderItem(key, key, key, key, "/" + this.leftMessageNodePathPrefix + "/" + path3, "/" + this.rightMessageNodePathPrefix + "/" + path3, path3, path3, key, key), string.Empty, rightOnlyRecord[key], false, this.keyTags, this.compareTags, this.showTags, true, this.leftDataTypes, this.rightDataTypes);
					}
				}
			}
			int rowNumber = 1;
			int pageOffset = this.RECORDS_PER_PAGE * pageNumber;
			int displayIndex = 0;
			foreach (ComparisonDialogHelper.ListItem item in items)
			{
				// Applies the current mismatch profile to the row before its consolidated comment
				// links are built from it.
				item.applyMismatchesProfile(this.comparisonID, this.currentProfile);
				item.LinksToComment = DelimitedComparisonMultiRowDialog.UpdateConsolidatedCommentColumn(item);
				// Global one-based position: with 50 per page, the first row of page 2 gets 100 +
				// 1 = 101. mappingOfDisplayIndexes keeps entries from every page built so far.
				displayIndex = pageOffset + rowNumber;
				this.mappingOfDisplayIndexes[item.DisplayIndex] = displayIndex;
				// Groups, per comment key, the header each row uses; the first header seen for a
				// row's DisplayIndex under a key is kept and later ones are ignored.
				foreach (KeyValuePair<long, HeaderItem> commentHeaderItem in item.CommentsMapping)
				{
					if (this.commentsMappings.ContainsKey(commentHeaderItem.Key))
					{
						if (!this.commentsMappings[commentHeaderItem.Key].ContainsKey(item.DisplayIndex))
						{
							this.commentsMappings[commentHeaderItem.Key].Add(item.DisplayIndex, commentHeaderItem.Value);
						}
					}
					else
					{
						Dictionary<int, HeaderItem> displayIndexMapping = new Dictionary<int, HeaderItem>
						{
							{
								item.DisplayIndex,
								commentHeaderItem.Value
							}
						};
						this.commentsMappings.Add(commentHeaderItem.Key, displayIndexMapping);
					}
				}
				rowNumber++;
			}
			return items;
		}

		/// <summary>
		/// Removes the bracketed part of every segment, so "/a[1]/b[2]" becomes "/a/b". Empty
		/// segments are kept, so a leading slash survives.
		/// </summary>
		private string convertXPathToPath(string xPath)
		{
			return string.Join("/", from xPathPart in xPath.Split(new char[1]
			{
				'/'
			})
				select (!string.IsNullOrEmpty(xPathPart) && xPathPart.Contains('[')) ? xPathPart.Substring(0, xPathPart.IndexOf('[')) : xPathPart);
		}

		/// <summary>
		/// Searches forward for a mismatch, starting from the selected row.
		/// </summary>
		private void NextMismatchRowClick(object sender, RoutedEventArgs e)
		{
			ShowMismatchInList(this.paramsDataGrid.getSelectedIndex(), true);
		}

		/// <summary>
		/// The picker shows the current page as one-based, and the chosen number is turned back
		/// into a zero-based page before building.
		/// </summary>
		private void GoToPage_Click(object sender, RoutedEventArgs e)
		{
			Action<int> open = delegate(int PageNamber)
			{
				this.paramsDataGrid.ClearFiltersForCurrentPage();
				this.BuildViewForPage(PageNamber - 1);
			};
			int amount2 = this.leftPagesCount + this.rightPagesCount;
			GoToPageControl GoToPage = new GoToPageControl(this.curPageNumber + 1, amount2, "PageNumber");
			PopupShowConfig config = new PopupShowConfig
			{
				caption = "Go to Page",
				content = GoToPage,
				isResizable = false,
				isMovable = false,
				isAlwaysInCenter = true,
				isWithScroller = false,
				initialHeight = 170,
				initialWidth = 320
			};
			GoToPage.PageWasSelected += delegate(object s, GoToPageControl.RoutedEventArgsForSelPage arg)
			{
				open(arg.ChooseNumber);
			};
			PopupGlobalChildWindow.Show(GlobalConfigs.mainWindow, config);
		}

		/// <summary>
		/// Restores file column order with the key OriginalRank * 4 plus a slot: LEFT or
		/// DISPLAY_LEFT 0, RIGHT or DISPLAY_RIGHT 1, DIFF 2, Comment 3, any other header 0, so rank
		/// 5 gives 20, 21, 22 and 23. Columns without a HeaderItem tag are left out, and a column
		/// whose key is already taken replaces the earlier one.
		/// </summary>
		private void paramsDataGrid_DG_PART_RestoreFileOrder_MenuItem_Click(object sender, RoutedEventArgs e)
		{
			if (!(sender is MenuItem))
			{
				return;
			}
			SortedDictionary<int, DataGridColumn> sortedDictionary = new SortedDictionary<int, DataGridColumn>();
			foreach (DataGridColumn column in this.dc.DataGridMultiRowModel.Columns)
			{
				HeaderItem headerItem = column?.GetValue(DataGridHelper.Tag) as HeaderItem;
				if (!(headerItem == null))
				{
					string headerText = column.Header.ToString();
					int originalRank = headerItem.OriginalRank;
					sortedDictionary[originalRank * 4 + ((!headerText.StartsWith("LEFT") && !headerText.StartsWith("DISPLAY_LEFT")) ? ((!headerText.StartsWith("RIGHT") && !headerText.StartsWith("DISPLAY_RIGHT")) ? ((!headerText.StartsWith("DIFF")) ? (headerText.StartsWith("Comment") ? 3 : 0) : 2) : 1) : 0)] = column;
				}
			}
			this.dc.DataGridMultiRowModel.Columns = new ObservableCollection<DataGridColumn>(sortedDictionary.Values);
		}

		/// <summary>
		/// After confirmation, the page counts are recalculated before page 0 is built, because
		/// BuildItems relies on leftPagesCount and leftLastPageNumberOfRecords.
		/// </summary>
		private void DynamicPageSize_Click(object sender, RoutedEventArgs e)
		{
			Action<int> open = delegate(int NumberOfRows)
			{
				TaskDialogResult taskDialogResult = TaskDialog.Show(new TaskDialogOptions
				{
					Owner = SolmeNex.Core.Utils.ActiveWindow,
					Title = "Confirmation",
					Content = "Changing a number of records per page can be time consuming.\nDo you want to proceed?",
					CommonButtons = TaskDialogCommonButtons.YesNo,
					AllowDialogCancellation = false,
					MainIcon = VistaTaskDialogIcon.Warning
				});
				if (taskDialogResult.Result == TaskDialogSimpleResult.Yes)
				{
					this.paramsDataGrid.ClearFiltersForCurrentPage();
					this.RECORDS_PER_PAGE = NumberOfRows;
					this.CalculateNumberOfPages();
					this.BuildViewForPage(0);
					this.LabelPerPage.Content = "Per page: " + NumberOfRows;
				}
			};
			// Uses the same picker control as go-to-page, in "PerPage" mode and preset with the
			// current page size.
			GoToPageControl SetNumberPerPage = new GoToPageControl(this.RECORDS_PER_PAGE, 0, "PerPage");
			PopupShowConfig config = new PopupShowConfig
			{
				caption = "Change Number of Records per Page",
				content = SetNumberPerPage,
				isResizable = false,
				isMovable = false,
				isAlwaysInCenter = true,
				isWithScroller = false,
				initialHeight = 170,
				initialWidth = 320
			};
			SetNumberPerPage.PageWasSelected += delegate(object s, GoToPageControl.RoutedEventArgsForSelPage arg)
			{
				open(arg.ChooseNumber);
			};
			PopupGlobalChildWindow.Show(GlobalConfigs.mainWindow, config);
		}

		/// <summary>
		/// When the menu opens, sets the hide-matched checkbox, found in the template of the menu's
		/// first item, from hideMatchedColumns.
		/// </summary>
		private void paramsDataGrid_DG_RootContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			if (!(sender is MenuItem))
			{
				return;
			}
			if (!(((MenuItem)sender).Items[0] is MenuItem menuItem))
			{
				return;
			}
			CheckBox checkBox = menuItem.Template.FindName("PART_ContainMismatch", menuItem) as CheckBox;
			if (checkBox != null)
			{
				checkBox.IsChecked = this.hideMatchedColumns;
			}
		}

		private void NextPageClick(object sender, RoutedEventArgs e)
		{
			int pagesCount = this.leftPagesCount + this.rightPagesCount;
			// Pages are zero-based, so the last page is the total minus one; on that page a
			// message is shown and the view does not move.
			if (this.curPageNumber == pagesCount - 1)
			{
				TaskDialog.Show(new TaskDialogOptions
				{
					CustomButtons = new string[1]
					{
						"&OK"
					},
					Content = "Last page reached",
					Owner = SolmeNex.Core.Utils.ActiveWindow,
					Title = "No More Pages",
					MainIcon = VistaTaskDialogIcon.Information
				});
				return;
			}
			this.paramsDataGrid.ClearFiltersForCurrentPage();
			this.BuildViewForPage(this.curPageNumber + 1);
		}

		private void PrevPageClick(object sender, RoutedEventArgs e)
		{
			// On page 0 a message is shown and the view does not move.
			if (this.curPageNumber == 0)
			{
				TaskDialog.Show(new TaskDialogOptions
				{
					CustomButtons = new string[1]
					{
						"&OK"
					},
					Content = "First page reached",
					Owner = SolmeNex.Core.Utils.ActiveWindow,
					Title = "No More Pages",
					MainIcon = VistaTaskDialogIcon.Information
				});
			}
			else
			{
				this.paramsDataGrid.ClearFiltersForCurrentPage();
				this.BuildViewForPage(this.curPageNumber - 1);
			}
		}

		/// <summary>
		/// Rebuilds page 0 without any bounds message, even when it is already shown.
		/// </summary>
		private void FirstPageClick(object sender, RoutedEventArgs e)
		{
			this.paramsDataGrid.ClearFiltersForCurrentPage();
			this.BuildViewForPage(0);
		}

		private void LastPageClick(object sender, RoutedEventArgs e)
		{
			this.paramsDataGrid.ClearFiltersForCurrentPage();
			int pagesCount = this.leftPagesCount + this.rightPagesCount;
			// The last page counts both left pages and right-only pages.
			this.BuildViewForPage(pagesCount - 1);
		}

		private void paramsDataGrid_DG_OnCheckInAllCheckedOutRecords()
		{
			// Checks in every checked-out record, with check-in running in the background.
			this.CheckInRecords(checkInInBackground: true);
		}

		/// <summary>
		/// Copies the checkbox state into hideMatchedColumns when the menu closes. After a toggle,
		/// the first close copies the state and sets checkBoxStateTaken; later closes only clear
		/// the flag when the box is unchecked and do not set it.
		/// </summary>
		private void paramsDataGrid_DG_RootContextMenu_Closed(object sender, RoutedEventArgs e)
		{
			if (!(sender is ContextMenu contextMenu))
			{
				return;
			}
			MenuItem menuItem = contextMenu.Template.FindName("PART_columns_menu_item", contextMenu) as MenuItem;
			if (!(menuItem.Items[0] is MenuItem menuItem2))
			{
				return;
			}
			CheckBox checkBox = menuItem2.Template.FindName("PART_ContainMismatch", menuItem2) as CheckBox;
			if (checkBox == null)
			{
				return;
			}
			if (!this.checkBoxStateTaken)
			{
				this.hideMatchedColumns = checkBox.IsChecked.Value;
				this.checkBoxStateTaken = true;
			}
			else if (!checkBox.IsChecked.Value)
			{
				this.hideMatchedColumns = false;
			}
		}

		/// <summary>
		/// A toggle resets checkBoxStateTaken so the next menu close records the new state.
		/// Checking hides fully matched columns for the current rows; unchecking shows every column
		/// but leaves hideMatchedColumns for the close handler to update.
		/// </summary>
		private void paramsDataGrid_DG_MenuItem_OnlyMismatches_Changed(object sender, RoutedEventArgs e)
		{
			this.checkBoxStateTaken = false;
			if (sender is CheckBox checkBox && checkBox.IsChecked.Value)
			{
				hideFullyMatchedColumns(this.paramsDataGrid.parametersDataGrid.ItemsSource as IEnumerable<ComparisonDialogHelper.ListItem>);
			}
			else if (sender is CheckBox)
			{
				foreach (DataGridColumn column in this.paramsDataGrid.parametersDataGrid.Columns)
				{
					column.Visibility = Visibility.Visible;
				}
			}
		}

		private void PrevMismatchRowClick(object sender, RoutedEventArgs e)
		{
			// Searches backward for a mismatch, starting from the selected row.
			ShowMismatchInList(this.paramsDataGrid.getSelectedIndex(), isForwardDirection: false);
		}
	}
}
