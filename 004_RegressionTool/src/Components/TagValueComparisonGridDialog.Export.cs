/*
 * Exports the comparison grid to an .xlsx workbook with the Open XML SDK, building two sheets:
 * "Comparison results", with the visible grid columns and records, and "Comparison summary
 * results", with status, file and column metrics. The comparison sheet is streamed first, page by
 * page through BuildItems and an OpenXmlWriter. While it is written, the code collects one cell
 * format per distinct cell colour, the first qualifying cell for each HeaderItem, and per-record
 * exception, approval and comment statuses. Those statuses are then pushed back into the dialog.
 * The summary sheet is written next, with column-metric names linking to the recorded cells. The
 * stylesheet is attached last, because its fill and format lists grow during both passes.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Newtonsoft.Json;
using RegressionTool.Components.ComparisonDialogs;
using RegressionTool.Components.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Web.Services.Description;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Border = DocumentFormat.OpenXml.Spreadsheet.Border;
using Color = DocumentFormat.OpenXml.Spreadsheet.Color;
using Font = DocumentFormat.OpenXml.Spreadsheet.Font;
using Fonts = DocumentFormat.OpenXml.Spreadsheet.Fonts;

namespace RegressionTool.Components
{
	/// <summary>
	/// Interaction logic for TagValueComparisonGridDialog.xaml
	/// </summary>
	public partial class TagValueComparisonGridDialog : UserControl, IMultiComparisonResultsDialog
	{
		/// <summary>
		/// Writes the workbook to path, replacing any existing file. The summary sheet is
		/// registered first (SheetId 1) but filled last, because its hyperlinks need cell locations
		/// found while writing the comparison sheet (SheetId 2). It also changes dialog state: it
		/// cancels a running background job and replaces the stored exception and approval
		/// statuses.
		/// </summary>
		public void exportToExcel(string path)
		{
			// Lower bound for every written column width, in character units; a short header such
			// as "Status" is widened to this.
			double minTrackedColumnWidth = 20;
			FileInfo fileInfo = new FileInfo(path);
			// The existing file is removed so SpreadsheetDocument.Create starts from an empty
			// package.
			if (fileInfo.Exists)
			{
				fileInfo.Delete();
			}

			// CancelAsync only sets a cancellation request on the worker. The refresh buttons are
			// re-enabled at once, and the export itself recomputes the statuses and comment
			// metrics further down.
			if (asyncWorker.IsBusy)
			{
				asyncWorker.CancelAsync();
				BtnRefreshCommentMetrics.IsEnabled = true;
				BtnRefreshMetrics.IsEnabled = true;
			}
			using (SpreadsheetDocument document = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook))
			{
				// Maps each distinct grid cell colour to the cellFormats index created for it, so
				// a colour used by many cells adds only one fill and one format. Transparent is
				// never stored.
				Dictionary<System.Windows.Media.Color, uint> cells = new Dictionary<System.Windows.Media.Color, uint>();
				WorkbookPart workbookPart = document.AddWorkbookPart();
				workbookPart.Workbook = new Workbook();
				Sheets sheets = workbookPart.Workbook.AppendChild(new Sheets());
				// The stylesheet is built in memory and attached only at the end, because fills
				// and cell formats keep being appended while rows are written.
				WorkbookStylesPart stylesPart = workbookPart.AddNewPart<WorkbookStylesPart>();
				Stylesheet stylesheet1 = new Stylesheet();
				Fonts fonts1 = new Fonts();
				Font font = new Font() { FontName = new FontName() { Val = "Calibri" }, FontSize = new FontSize() { Val = 11D } };
				fonts1.Append(font);
				// Font 0 is plain Calibri 11. Font 1 adds theme colour 10 and an underline and is
				// referenced only by the hyperlink format created after the comparison sheet.
				Font font1 = new Font() { FontName = new FontName() { Val = "Calibri" }, FontSize = new FontSize() { Val = 11D }, Color = new Color() { Theme = (UInt32Value)10U }, FontFamilyNumbering = new FontFamilyNumbering() { Val = 2 }, FontScheme = new FontScheme() { Val = FontSchemeValues.Minor }, Underline = new Underline() };

				fonts1.Append(font1);
				fonts1.Count = (UInt32Value)2U;
				stylesheet1.Append(fonts1);

				// fillsStartIndex is the id the next appended fill will get, and it ends up as the
				// fills Count. The first two fills are the none and gray125 patterns that
				// SpreadsheetML reserves at ids 0 and 1.
				uint fillsStartIndex = 0;        // patternNone
				// <fills>
				Fills fills1 = new Fills();
				// <fill> - PatternNone
				Fill fill1 = new Fill() { PatternFill = new PatternFill() { PatternType = PatternValues.None } };
				fills1.AppendChild(fill1);
				Fill fill2 = new Fill() { PatternFill = new PatternFill() { PatternType = PatternValues.Gray125 } };
				fills1.AppendChild(fill2);
				fillsStartIndex += 2; // patternNone, gray125
									  // </fills>
				uint cellFormatsIndex = 0; // first two are default excel file formats

				// <cellFormats>
				CellFormats cellFormats1 = new CellFormats();
				// cellFormatsIndex does the same for cellFormats. Index 0 is an empty format and
				// index 1 uses font 0; index 1 is also the default s value for plain cells below,
				// so custom formats start at 2.
				CellFormat cellFormat1 = new CellFormat() { };
				cellFormats1.AppendChild(cellFormat1);
				CellFormat cellFormat2 = new CellFormat() { FontId = 0, ApplyFont = true, FormatId = 0 };
				cellFormats1.AppendChild(cellFormat2);
				cellFormatsIndex += 2; // default format
									   // </cellFormats>


				double textWidth = System.Windows.Forms.TextRenderer.MeasureText("0", new System.Drawing.Font("Calibri", 11f)).Width;
				// textWidth above is the pixel width of "0" in Calibri 11, measured with WinForms,
				// and serves as the digit width in the column-width formula. This dictionary
				// stores, per HeaderItem, the comparison-sheet cell the summary links to: Key is
				// the 1-based row, Value the 1-based column.
				Dictionary<HeaderItem, KeyValuePair<int, int>> mappingOfLinkLocation = new Dictionary<HeaderItem, KeyValuePair<int, int>>();
				WorksheetPart aggregrateSheetPart = workbookPart.AddNewPart<WorksheetPart>();
				Sheet aggregrateSheet = new Sheet()
				{
					Id = document.WorkbookPart.GetIdOfPart(aggregrateSheetPart),
					SheetId = 1,
					Name = "Comparison summary results"
				};
				sheets.Append(aggregrateSheet);
				// The summary writer stays open with only its Worksheet start element until the
				// comparison writer is closed, so two OpenXmlWriter instances are open on separate
				// parts at the same time.
				var aggregrateSheetWriter = OpenXmlWriter.Create(aggregrateSheetPart);
				aggregrateSheetWriter.WriteStartElement(new Worksheet());
				// Keyed by display position, so columns come out in the order the user sees. Each
				// value is {header text, HeaderItem or null}. A column whose DisplayIndex is -1 is
				// keyed by its running visible-column count, and two columns landing on the same
				// key make Add throw.
				SortedDictionary<int, object[]> columnHeadersWithType = new SortedDictionary<int, object[]>();
				int cnt = 0;
				foreach (DataGridColumn column in paramsDataGrid.parametersDataGrid.Columns)
				{
					if (column.Visibility == Visibility.Visible)
					{
						cnt++;
						string title = column.Header.ToString();
						// These fixed columns get no HeaderItem, so they never become hyperlink
						// targets.
						if (title == "Status" || title == "R Row#" || title == "L Row#" || title == "Consolidated Comments" || title == "Approval Status" || title == "Exception Status" || title.Equals("Checked-Out by"))
							columnHeadersWithType.Add(column.DisplayIndex == -1 ? cnt : column.DisplayIndex, new object[] { title, null });
						else
						{
							// Data columns take their HeaderItem from the DataGridHelper.Tag
							// attached property. The as-cast yields null if none is set, and the
							// column is then handled like a fixed one.
							HeaderItem headerItem = column.GetValue(DataGridHelper.Tag) as HeaderItem;
							columnHeadersWithType.Add(column.DisplayIndex == -1 ? cnt : column.DisplayIndex, new object[] { title, headerItem });
						}
					}
				}
				// With no visible column, the method returns before the comparison sheet, the
				// statuses or the styles are touched.
				if (cnt == 0)
					return;
				WorksheetPart comparisonSheetPart = workbookPart.AddNewPart<WorksheetPart>();
				Sheet comparisonSheet = new Sheet()
				{
					Id = document.WorkbookPart.GetIdOfPart(comparisonSheetPart),
					SheetId = 2,
					Name = "Comparison results"
				};
				sheets.Append(comparisonSheet);
				var comparisonSheetWriter = OpenXmlWriter.Create(comparisonSheetPart);
				comparisonSheetWriter.WriteStartElement(new Worksheet());
				// Maps a 1-based column number (in display order) to the reference text from
				// Utils.GetExcelCellReferenceByColumnNmber. A cell's r attribute is this text
				// followed by the row number.
				Dictionary<int, string> columnNumberToCNReference = new Dictionary<int, string>();
				for (int i = 1, l = columnHeadersWithType.Count; i <= l; i++)
				{
					columnNumberToCNReference.Add(i, Utils.GetExcelCellReferenceByColumnNmber(i));
				}
				// In SpreadsheetML the cols element precedes sheetData, so widths are written
				// first and are derived from header text alone.
				comparisonSheetWriter.WriteStartElement(new Columns()); //Columns
				uint excelColumnFormatIndex = 1;
				foreach (var item in columnHeadersWithType.Values)
				{
					string columnHeader = item[0] as string;
					// Width in character units: header length times digit width, plus 35 pixels of
					// padding, divided by the digit width and truncated to 1/256. With an 8 px
					// digit, a 39-character header gives (312 + 35) / 8 = 43.375, which is kept; a
					// 6-character header gives 10.375 and is raised to 20.
					double width = Math.Truncate(((columnHeader.Length * textWidth + 35) / textWidth) * 256) / 256;
					comparisonSheetWriter.WriteElement(new Column()
					{
						Min = excelColumnFormatIndex,
						Max = excelColumnFormatIndex,
						Width = Math.Max(width, minTrackedColumnWidth),
						CustomWidth = true
					});
					excelColumnFormatIndex++;
				}
				comparisonSheetWriter.WriteEndElement(); // end Columns
				comparisonSheetWriter.WriteStartElement(new SheetData());
				// Per-record statuses keyed by the record's DisplayIndex. They are collected for
				// every mismatching, non-unique-join or duplicate record, and after the sheet is
				// written they replace the dialog's stored statuses.
				Dictionary<int, string> exceptionStatusPerRowKeyValuePairs = new Dictionary<int, string>();
				Dictionary<int, string> approvalStatusPerRowKeyValuePairs = new Dictionary<int, string>();
				Dictionary<int, bool> commentStatusPerRowKeyValuePairs = new Dictionary<int, bool>(); // false - if not all comments added, true - if all comments were added
				// Records a link target for a HeaderItem. The first call stores its cell; a later
				// call replaces it only if the new cell is in the same or an earlier row and a
				// strictly earlier column. For example, a stored (2, 3) stays when (5, 1) arrives,
				// because 2 < 5.
				Action<HeaderItem, int, int> fillMappingForLinkLocation = (HeaderItem headerItem, int rowId, int columnId) =>
				{
					if (!mappingOfLinkLocation.ContainsKey(headerItem))
					{
						mappingOfLinkLocation.Add(headerItem, new KeyValuePair<int, int>(rowId, columnId));
					}
					else
					{
						if (mappingOfLinkLocation[headerItem].Key >= rowId && mappingOfLinkLocation[headerItem].Value > columnId)
						{
							mappingOfLinkLocation[headerItem] = new KeyValuePair<int, int>(rowId, columnId);
						}
					}
				};
				// rowIndexGlobal is the sheet row where the current page starts. Row 1 holds the
				// headers, so page 0 writes rows 1..Count+1, and each later page starts right
				// after the previous one.
				int rowIndexGlobal = 1;
				// Each page is built on demand with BuildItems and streamed out before the next
				// one is built.
				for (int q = 0; q < leftPagesCount + rightPagesCount; q++)
				{
					ObservableCollection<ComparisonDialogHelper.ListItem> listItems = BuildItems(leftParser, rightParser, q);
					int idx = rowIndexGlobal;
					// Example: page 0 with 3 items gives idx 1..4 (header plus items 0..2), and
					// rowIndexGlobal becomes 5. A page 1 with 2 items then gives idx 5..6, mapped
					// to items 0..1 with no header offset, and rowIndexGlobal becomes 7.
					int last = listItems.Count + rowIndexGlobal - (q > 0 ? 1 : 0); // first elem in each page always has less value
					while (idx <= last)
					{
						// Sheet row 1 has no record; on page 0 the extra -1 steps past it.
						var currentItem = idx == 1 ? null : listItems[idx - rowIndexGlobal - (q == 0 ? 1 : 0)];
						// Statuses are collected before the visibility check, so collapsed records
						// still count. DisplayIndex must be unique across pages, because Add
						// throws on a repeated key.
						if (currentItem != null && (currentItem.ContainsMismatch || currentItem.IsNonUniqueJoin || currentItem.IsDuplicate))
						{
							var type = currentItem.DisplayEntryType;
							exceptionStatusPerRowKeyValuePairs.Add(currentItem.DisplayIndex, type.ToString());
							approvalStatusPerRowKeyValuePairs.Add(currentItem.DisplayIndex, currentItem.IsApproved ? "Y" : "N");
							foreach (ComparisonDialogHelper.DelimitedItem item in currentItem.Items.Values)
							{
								if (item.CanEditComment())
								{
									// A record's comment status is true only if each editable item
									// has a non-empty DisplayComment. Items with comments "a" then
									// "" give true, then true && false = false. A record with no
									// editable item gets no entry.
									commentStatusPerRowKeyValuePairs[currentItem.DisplayIndex] = commentStatusPerRowKeyValuePairs.ContainsKey(currentItem.DisplayIndex) ? commentStatusPerRowKeyValuePairs[currentItem.DisplayIndex] && !String.IsNullOrEmpty(item.DisplayComment) : !String.IsNullOrEmpty(item.DisplayComment);
								}
							}
						}
						// Hidden records produce no row, but idx still advances. The sheet
						// therefore keeps their row numbers as gaps, and later row numbers match
						// their place in the page sequence.
						if (currentItem != null && currentItem.RecordVisibility == Visibility.Collapsed)
						{
							idx++;
							continue;
						}
						List<OpenXmlAttribute> rowAttributes = new List<OpenXmlAttribute>();
						// An explicit r attribute is needed because rows may be skipped.
						rowAttributes.Add(new OpenXmlAttribute("r", null, idx.ToString()));
						comparisonSheetWriter.WriteStartElement(new Row(), rowAttributes);
						int columnIndex = 1;
						foreach (var item in columnHeadersWithType.Values)
						{
							string columnHeader = item[0] as string;
							string cellValue = String.Empty;
							// Style 1 (the plain font-0 format) stays for the header row and for
							// Transparent cells, since the dictionary lookup is skipped for those.
							uint index = 1;
							if (idx == 1)
							{
								cellValue = columnHeader;
							}
							else
							{
								HeaderItem columnHeaderItem = item[1] as HeaderItem;
								if (columnHeaderItem != null)
								{
									var val = idx;
									// For a column listed in mismatchesToResordIds, a cell is a
									// link target only if the record's RightRecordNumber minus one
									// is in that column's set, or if the set is empty. Columns not
									// listed accept any row.
									if (mismatchesToResordIds.ContainsKey(columnHeaderItem)) // -1 because we compare with numbers of record from the right file
									{
										if (mismatchesToResordIds[columnHeaderItem].Contains(currentItem.RightRecordNumber - 1) || mismatchesToResordIds[columnHeaderItem].Count == 0)
										{
											fillMappingForLinkLocation(columnHeaderItem, val, columnIndex);
										}
									}
									else
									{
										fillMappingForLinkLocation(columnHeaderItem, val, columnIndex);
									}
								}
								// Cell text and colour come from the record itself, given both the
								// header text and the HeaderItem, which may be null.
								cellValue = currentItem.GetValueFromColumn(columnHeader, columnHeaderItem, false);
								System.Windows.Media.Color color = currentItem.GetColumnColor(columnHeader, columnHeaderItem);
								// A new colour appends a solid fill and a format pointing at it,
								// and both counters advance together. The first two colours get
								// fills 2 and 3 and formats 2 and 3; a repeated colour reuses its
								// stored format through TryGetValue.
								if (color != System.Windows.Media.Colors.Transparent && !cells.TryGetValue(color, out index))
								{
									Fill fill = new Fill();
									PatternFill patternFill = new PatternFill() { PatternType = PatternValues.Solid };
									// WPF Color.ToString gives #AARRGGBB, and dropping the #
									// leaves the ARGB hex that the rgb attribute takes;
									// Colors.Yellow becomes FFFFFF00.
									ForegroundColor foregroundColor = new ForegroundColor { Rgb = new HexBinaryValue() { Value = color.ToString(CultureInfo.InvariantCulture).Substring(1) } };

									patternFill.AppendChild(foregroundColor);
									fill.AppendChild(patternFill);
									fills1.Append(fill);
									CellFormat cellFormat = new CellFormat() { FontId = 0, ApplyFont = true, FillId = fillsStartIndex, ApplyFill = true, FormatId = cellFormatsIndex }; // cell format should be updated
									cellFormats1.AppendChild(cellFormat);
									cells.Add(color, cellFormatsIndex);
									fillsStartIndex++;
									index = cellFormatsIndex++;
								}
							}
							List<OpenXmlAttribute> cellAttributes = new List<OpenXmlAttribute>();
							cellAttributes.Add(new OpenXmlAttribute("r", null, columnNumberToCNReference[columnIndex] + idx));
							// Every cell here is written with type str and a literal value, so
							// grid values appear in Excel as text.
							cellAttributes.Add(new OpenXmlAttribute("t", null, "str"));
							// s is the index into cellFormats.
							cellAttributes.Add(new OpenXmlAttribute("s", null, index.ToString()));
							comparisonSheetWriter.WriteStartElement(new Cell(), cellAttributes);
							comparisonSheetWriter.WriteElement(new CellValue(cellValue));
							comparisonSheetWriter.WriteEndElement();
							columnIndex++;
						}
						comparisonSheetWriter.WriteEndElement();
						idx++;
					}
					// Page 0 used one extra row for the headers.
					rowIndexGlobal += listItems.Count + (q == 0 ? 1 : 0);
				}
				// The collected statuses replace the dialog's fields and the status warning is
				// hidden. These calls run before the summary sheet reads the exception, approval
				// and comment status grids.
				allExceptionStatusRecords = exceptionStatusPerRowKeyValuePairs;
				allApprovalStatusRecords = approvalStatusPerRowKeyValuePairs;
				dpExcAprStatusWarning.Visibility = Visibility.Collapsed;
				refreshAprExcStatuses();
				refreshCommentMetrics(commentStatusPerRowKeyValuePairs);
				// Closing the comparison writer completes that part; mappingOfLinkLocation does
				// not change after this point.
				comparisonSheetWriter.WriteEndElement(); // SheetData
				comparisonSheetWriter.WriteEndElement(); // Worksheet
				comparisonSheetWriter.Close();
				// The yellow header format and the hyperlink format are added after all colour
				// formats and continue the same counters. With two grid colours, yellow gets fill
				// 4 and format 4, and the hyperlink format gets 5.
				Fill yellowFill = new Fill();
				PatternFill patternFillYellow = new PatternFill() { PatternType = PatternValues.Solid };
				ForegroundColor foregroundColorYellow = new ForegroundColor { Rgb = new HexBinaryValue() { Value = System.Windows.Media.Colors.Yellow.ToString(CultureInfo.InvariantCulture).Substring(1) } };
				patternFillYellow.AppendChild(foregroundColorYellow);
				yellowFill.AppendChild(patternFillYellow);
				fills1.Append(yellowFill);
				CellFormat cellFormatY = new CellFormat() { FontId = 0, ApplyFont = true, FillId = fillsStartIndex, ApplyFill = true, FormatId = cellFormatsIndex }; // cell format should be updated
				cellFormats1.AppendChild(cellFormatY);
				fillsStartIndex++;
				uint yellowBackgroundIndex = cellFormatsIndex++;

				// Uses font 1 and sets no FillId, so it shows the default fill. It styles the
				// column-metric names that become hyperlinks.
				cellFormatY = new CellFormat() { FontId = 1, ApplyFont = true, ApplyFill = true, FormatId = cellFormatsIndex }; // cell format should be updated
				cellFormats1.AppendChild(cellFormatY);
				uint blueFontsIndex = cellFormatsIndex++;


				aggregrateSheetWriter.WriteStartElement(new Columns()); //Columns
				textWidth = System.Windows.Forms.TextRenderer.MeasureText("0", new System.Drawing.Font("Calibri", 11f)).Width;
				// Ten fixed summary widths; the rows below use at most the first eight columns.
				string[] columns = new string[] { "Name of Parameter", "Match", "Match (precision diff)", "Match within Tolerance", "Match within Tolerance (precision diff)", "Unmatched", "Total", "Percent Matched", "Comment Status", "Value" };

				for (uint i = 0; i < columns.Length; i++)
				{
					string columnHeader = columns[i];
					double width = Math.Truncate(((columnHeader.Length * textWidth + 35) / textWidth) * 256) / 256;
					aggregrateSheetWriter.WriteElement(new Column()
					{
						Min = i + 1,
						Max = i + 1,
						Width = Math.Max(width, minTrackedColumnWidth),
						CustomWidth = true
					});
				}
				aggregrateSheetWriter.WriteEndElement(); // end Columns
				aggregrateSheetWriter.WriteStartElement(new SheetData());
				// Covers columns 1..10, which includes every reference written on this sheet.
				Dictionary<int, string> columnNumberToCellReference = new Dictionary<int, string>();
				for (int i = 1; i <= columns.Length; i++)
				{
					columnNumberToCellReference.Add(i, Utils.GetExcelCellReferenceByColumnNmber(i));
				}

				///////////////////// added this section of code for Exception/ Process Status and Comment Status /////////////////////
				int currentRow = 1;
				// Row 1 puts the three status titles at columns 1, 4 and 7 (i * 3 + 1), which
				// leaves one empty column after each Name/Value pair.
				List<OpenXmlAttribute> rowAttributesSummaryStatus = new List<OpenXmlAttribute>();
				rowAttributesSummaryStatus.Add(new OpenXmlAttribute("r", null, currentRow.ToString()));
				aggregrateSheetWriter.WriteStartElement(new Row(), rowAttributesSummaryStatus);
				string[] headers = { "Exception Status", "Approval Status", "Comment Status" };
				for (int i = 0; i < headers.Length; i++)
				{
					List<OpenXmlAttribute> cellSummaryHeader = new List<OpenXmlAttribute>();
					cellSummaryHeader.Add(new OpenXmlAttribute("r", null, columnNumberToCellReference[i * 3 + 1].ToString() + currentRow));
					cellSummaryHeader.Add(new OpenXmlAttribute("t", null, "str"));
					cellSummaryHeader.Add(new OpenXmlAttribute("s", null, "1"));
					aggregrateSheetWriter.WriteStartElement(new Cell(), cellSummaryHeader);
					aggregrateSheetWriter.WriteElement(new CellValue(headers[i]));
					aggregrateSheetWriter.WriteEndElement();
				}
				aggregrateSheetWriter.WriteEndElement();
				currentRow++;
				///////////////////// added this section of code for Exception/ Process Status and Comment Status /////////////////////

				string[] subHeader = new string[] { "Name of Parameter", "Value" }; // parameters are predifined
				List<OpenXmlAttribute> rowAttributesSummaryStatusForStatus = new List<OpenXmlAttribute>();
				rowAttributesSummaryStatusForStatus.Add(new OpenXmlAttribute("r", null, currentRow.ToString()));
				// Row 2 writes a yellow Name/Value header pair for each block, at columns 1-2, 4-5
				// and 7-8.
				aggregrateSheetWriter.WriteStartElement(new Row(), rowAttributesSummaryStatusForStatus);
				for (int i = 0; i <= headers.Length - 1; i++)
				{
					List<OpenXmlAttribute> cellSummaryStatus = new List<OpenXmlAttribute>();
					cellSummaryStatus.Add(new OpenXmlAttribute("r", null, columnNumberToCellReference[i * 3 + 1].ToString() + currentRow));
					cellSummaryStatus.Add(new OpenXmlAttribute("t", null, "str"));
					cellSummaryStatus.Add(new OpenXmlAttribute("s", null, yellowBackgroundIndex.ToString()));
					aggregrateSheetWriter.WriteStartElement(new Cell(), cellSummaryStatus);
					aggregrateSheetWriter.WriteElement(new CellValue(subHeader[0]));
					aggregrateSheetWriter.WriteEndElement();

					cellSummaryStatus = new List<OpenXmlAttribute>();
					cellSummaryStatus.Add(new OpenXmlAttribute("r", null, columnNumberToCellReference[i * 3 + 2].ToString() + currentRow));
					cellSummaryStatus.Add(new OpenXmlAttribute("t", null, "str"));
					cellSummaryStatus.Add(new OpenXmlAttribute("s", null, yellowBackgroundIndex.ToString()));
					aggregrateSheetWriter.WriteStartElement(new Cell(), cellSummaryStatus);
					aggregrateSheetWriter.WriteElement(new CellValue(subHeader[1]));
					aggregrateSheetWriter.WriteEndElement();
				}
				aggregrateSheetWriter.WriteEndElement();
				currentRow++;

				// The exception-status grid sets the number of rows. Approval and comment entries
				// sit beside it at columns 4-5 and 7-8 when their list has an i-th item; entries
				// beyond the exception count are not written.
				for (int i = 1; i <= parametersExceptionStatus.Items.Count; i++)
				{
					///////////////////// added this block of code for Exception/ Process Status and Comment Status /////////////////////
					// Use exception status items to increment the rows
					List<OpenXmlAttribute> rowAttributesExceptionStatus = new List<OpenXmlAttribute>();
					rowAttributesExceptionStatus.Add(new OpenXmlAttribute("r", null, currentRow.ToString()));
					aggregrateSheetWriter.WriteStartElement(new Row(), rowAttributesExceptionStatus);
					for (int j = 1; j <= 2; j++)
					{
						List<OpenXmlAttribute> cellExceptionStatus = new List<OpenXmlAttribute>();
						cellExceptionStatus.Add(new OpenXmlAttribute("r", null, columnNumberToCellReference[j].ToString() + currentRow));
						cellExceptionStatus.Add(new OpenXmlAttribute("t", null, "str"));
						cellExceptionStatus.Add(new OpenXmlAttribute("s", null, "1"));
						aggregrateSheetWriter.WriteStartElement(new Cell(), cellExceptionStatus);
						var item = (parametersExceptionStatus.Items[i - 1] as SumParameter);
						var exceptionStatus = new List<string>() { item.NameParameter, item.ValueParameter };
						aggregrateSheetWriter.WriteElement(new CellValue(exceptionStatus[j - 1]));
						aggregrateSheetWriter.WriteEndElement();
					}
					// Check if there is a corresponding item in the approval status list
					if (parametersApprovalStatus.Items.Count >= i)
					{
						for (int j = 1; j <= 2; j++)
						{
							List<OpenXmlAttribute> cellApprovalStatus = new List<OpenXmlAttribute>();
							cellApprovalStatus.Add(new OpenXmlAttribute("r", null, columnNumberToCellReference[j + 3].ToString() + currentRow));
							cellApprovalStatus.Add(new OpenXmlAttribute("t", null, "str"));
							cellApprovalStatus.Add(new OpenXmlAttribute("s", null, "1"));
							aggregrateSheetWriter.WriteStartElement(new Cell(), cellApprovalStatus);
							var item = (parametersApprovalStatus.Items[i - 1] as SumParameter);
							var approvalStatus = new List<string>() { item.NameParameter, item.ValueParameter };
							aggregrateSheetWriter.WriteElement(new CellValue(approvalStatus[j - 1]));
							aggregrateSheetWriter.WriteEndElement();
						}
					}
					// Check if there is a corresponding item in the comments status list
					if (parametersCommentsStatus.Items.Count >= i)
					{
						for (int j = 1; j <= 2; j++)
						{
							List<OpenXmlAttribute> cellCommentsStatus = new List<OpenXmlAttribute>();
							cellCommentsStatus.Add(new OpenXmlAttribute("r", null, columnNumberToCellReference[j + 6].ToString() + currentRow));
							cellCommentsStatus.Add(new OpenXmlAttribute("t", null, "str"));
							cellCommentsStatus.Add(new OpenXmlAttribute("s", null, "1"));
							aggregrateSheetWriter.WriteStartElement(new Cell(), cellCommentsStatus);
							var item = (parametersCommentsStatus.Items[i - 1] as SumParameter);
							var commentsStatus = new List<string>() { item.NameParameter, item.ValueParameter };
							aggregrateSheetWriter.WriteElement(new CellValue(commentsStatus[j - 1]));
							aggregrateSheetWriter.WriteEndElement();
						}
					}
					aggregrateSheetWriter.WriteEndElement();
					currentRow++;
					///////////////////// added this block of code for Exception/ Process Status and Comment Status /////////////////////
				}
				// Leaves three empty rows before the File Metrics block; because row numbers are
				// explicit, skipped rows are simply absent.
				currentRow += 3;

				List<OpenXmlAttribute> fileRowAttributesSummaryStatus = new List<OpenXmlAttribute>();
				fileRowAttributesSummaryStatus.Add(new OpenXmlAttribute("r", null, currentRow.ToString()));
				aggregrateSheetWriter.WriteStartElement(new Row(), fileRowAttributesSummaryStatus);
				List<OpenXmlAttribute> cellFileRowAttributesSummaryStatus = new List<OpenXmlAttribute>();
				cellFileRowAttributesSummaryStatus.Add(new OpenXmlAttribute("r", null, columnNumberToCellReference[1].ToString() + currentRow));
				cellFileRowAttributesSummaryStatus.Add(new OpenXmlAttribute("t", null, "str"));
				cellFileRowAttributesSummaryStatus.Add(new OpenXmlAttribute("s", null, "1"));
				aggregrateSheetWriter.WriteStartElement(new Cell(), cellFileRowAttributesSummaryStatus);
				aggregrateSheetWriter.WriteElement(new CellValue("File Metrics"));
				aggregrateSheetWriter.WriteEndElement();
				aggregrateSheetWriter.WriteEndElement();
				currentRow++;

				string[] fileMetricsHeader = { "Name of Parameter", "Value" };

				List<OpenXmlAttribute> fileRowAttributesSummaryStatusHeaders = new List<OpenXmlAttribute>();
				fileRowAttributesSummaryStatusHeaders.Add(new OpenXmlAttribute("r", null, currentRow.ToString()));
				aggregrateSheetWriter.WriteStartElement(new Row(), fileRowAttributesSummaryStatusHeaders);
				for (int i = 1; i <= fileMetricsHeader.Length; i++)
				{
					List<OpenXmlAttribute> cellFileRowAttributesSummaryStatusHeaders = new List<OpenXmlAttribute>();
					cellFileRowAttributesSummaryStatusHeaders.Add(new OpenXmlAttribute("r", null, columnNumberToCellReference[i].ToString() + currentRow));
					cellFileRowAttributesSummaryStatusHeaders.Add(new OpenXmlAttribute("t", null, "str"));
					cellFileRowAttributesSummaryStatusHeaders.Add(new OpenXmlAttribute("s", null, yellowBackgroundIndex.ToString()));
					aggregrateSheetWriter.WriteStartElement(new Cell(), cellFileRowAttributesSummaryStatusHeaders);
					aggregrateSheetWriter.WriteElement(new CellValue(fileMetricsHeader[i - 1]));
					aggregrateSheetWriter.WriteEndElement();
				}
				aggregrateSheetWriter.WriteEndElement();
				currentRow++;

				// Writes one Name/Value row per entry. ItemsSource must be an
				// ObservableCollection<SumParameter>; otherwise the as-cast yields null and the
				// foreach throws.
				foreach (SumParameter item in (parametersSumDataGrid.ItemsSource as ObservableCollection<SumParameter>))
				{
					List<OpenXmlAttribute> fileRowAttributesSummaryStatusValues = new List<OpenXmlAttribute>();
					fileRowAttributesSummaryStatusValues.Add(new OpenXmlAttribute("r", null, currentRow.ToString()));
					aggregrateSheetWriter.WriteStartElement(new Row(), fileRowAttributesSummaryStatusValues);
					string[] columnsVal = new string[] { item.NameParameter, item.ValueParameter };
					for (int i = 1; i <= columnsVal.Length; i++)
					{
						List<OpenXmlAttribute> celluFileRowAttributesSummaryStatusValues = new List<OpenXmlAttribute>();
						celluFileRowAttributesSummaryStatusValues.Add(new OpenXmlAttribute("r", null, columnNumberToCellReference[i].ToString() + currentRow));
						celluFileRowAttributesSummaryStatusValues.Add(new OpenXmlAttribute("t", null, "str"));
						celluFileRowAttributesSummaryStatusValues.Add(new OpenXmlAttribute("s", null, "1"));
						aggregrateSheetWriter.WriteStartElement(new Cell(), celluFileRowAttributesSummaryStatusValues);
						aggregrateSheetWriter.WriteElement(new CellValue(columnsVal[i - 1]));
						aggregrateSheetWriter.WriteEndElement();
					}
					aggregrateSheetWriter.WriteEndElement();
					currentRow++;
				}

				// Two empty rows separate File Metrics from Column Metrics.
				currentRow += 2;

				List<OpenXmlAttribute> columnRowAttributesSummaryStatus = new List<OpenXmlAttribute>();
				columnRowAttributesSummaryStatus.Add(new OpenXmlAttribute("r", null, currentRow.ToString()));
				aggregrateSheetWriter.WriteStartElement(new Row(), columnRowAttributesSummaryStatus);
				List<OpenXmlAttribute> cellcolumnRowAttributesSummaryStatus = new List<OpenXmlAttribute>();
				cellcolumnRowAttributesSummaryStatus.Add(new OpenXmlAttribute("r", null, columnNumberToCellReference[1].ToString() + currentRow));
				cellcolumnRowAttributesSummaryStatus.Add(new OpenXmlAttribute("t", null, "str"));
				cellcolumnRowAttributesSummaryStatus.Add(new OpenXmlAttribute("s", null, "1"));
				aggregrateSheetWriter.WriteStartElement(new Cell(), cellcolumnRowAttributesSummaryStatus);
				aggregrateSheetWriter.WriteElement(new CellValue("Column Metrics"));
				aggregrateSheetWriter.WriteEndElement();
				aggregrateSheetWriter.WriteEndElement();
				currentRow++;

				string[] columnMetricsHeader = { "Column Headers", "Match", "Match (precision diff)", "Match within Tolerance", "Match within Tolerance (precision diff)", "Unmatched", "Total", "Percent Matched" };

				List<OpenXmlAttribute> columnRowAttributesSummaryStatusHeaders = new List<OpenXmlAttribute>();
				columnRowAttributesSummaryStatusHeaders.Add(new OpenXmlAttribute("r", null, currentRow.ToString()));
				aggregrateSheetWriter.WriteStartElement(new Row(), columnRowAttributesSummaryStatusHeaders);
				for (int i = 1; i <= columnMetricsHeader.Length; i++)
				{
					List<OpenXmlAttribute> cellcolumnRowAttributesSummaryStatusHeaders = new List<OpenXmlAttribute>();
					cellcolumnRowAttributesSummaryStatusHeaders.Add(new OpenXmlAttribute("r", null, columnNumberToCellReference[i].ToString() + currentRow));
					cellcolumnRowAttributesSummaryStatusHeaders.Add(new OpenXmlAttribute("t", null, "str"));
					cellcolumnRowAttributesSummaryStatusHeaders.Add(new OpenXmlAttribute("s", null, yellowBackgroundIndex.ToString()));
					aggregrateSheetWriter.WriteStartElement(new Cell(), cellcolumnRowAttributesSummaryStatusHeaders);
					aggregrateSheetWriter.WriteElement(new CellValue(columnMetricsHeader[i - 1]));
					aggregrateSheetWriter.WriteEndElement();
				}
				aggregrateSheetWriter.WriteEndElement();
				currentRow++;

				// Iterates the default collection view, so rows follow any sort or filter applied
				// to that grid rather than the raw source order.
				foreach (SumColumnsParameter item in System.Windows.Data.CollectionViewSource.GetDefaultView(parametersSumColumnDataGrid.ItemsSource))
				{
					List<OpenXmlAttribute> columnRowAttributesSummaryStatusValues = new List<OpenXmlAttribute>();
					columnRowAttributesSummaryStatusValues.Add(new OpenXmlAttribute("r", null, currentRow.ToString()));
					aggregrateSheetWriter.WriteStartElement(new Row(), columnRowAttributesSummaryStatusValues);
					string[] columnsVal = new string[] { item.ColumnHeader, item.Match.ToString(), item.MatchPrecisionDiff.ToString(), item.MatchWithTolerance.ToString(), item.MatchWithTolerancePrecisionDiff.ToString(), item.Unmatched.ToString(), item.Total.ToString(), item.PercentMatched.ToString() };
					for (int i = 1; i <= columnsVal.Length; i++)
					{
						// The name cell becomes a HYPERLINK formula when its HeaderItem was
						// recorded as a link target. It uses the font-1 format and is written
						// without r or t attributes.
						if (i == 1 && item.HeaderItem != null && mappingOfLinkLocation.ContainsKey(item.HeaderItem))
						{
							List<OpenXmlAttribute> formatCellAttributes = new List<OpenXmlAttribute>();
							formatCellAttributes.Add(new OpenXmlAttribute("s", null, blueFontsIndex.ToString()));
							aggregrateSheetWriter.WriteStartElement(new Cell(), formatCellAttributes);
							// node is the target cell on the comparison sheet: the reference text
							// for the stored column followed by the stored row. Column 3 and row 2
							// give column 3's reference plus "2".
							var node = Utils.FormatDimensionForExcelColumnIndex(mappingOfLinkLocation[item.HeaderItem].Value) + mappingOfLinkLocation[item.HeaderItem].Key;
							// CELL("filename") returns path[workbook]sheet, and MID with SEARCH
							// cuts out the workbook name between the brackets. The link thus
							// points inside the file under whatever name it is saved as; the
							// second argument is the text shown.
							aggregrateSheetWriter.WriteElement(new CellFormula() { Text = "HYPERLINK(\"[\"&MID(CELL(\"filename\"),SEARCH(\"[\",CELL(\"filename\"))+1, SEARCH(\"]\",CELL(\"filename\"))-SEARCH(\"[\",CELL(\"filename\"))-1)&\"]'Comparison results'!" + node + "\",\"" + columnsVal[i - 1] + "\")", CalculateCell = true });
							aggregrateSheetWriter.WriteEndElement();
						}
						else
						{
							List<OpenXmlAttribute> cellcolumnRowAttributesSummaryStatusValues = new List<OpenXmlAttribute>();
							cellcolumnRowAttributesSummaryStatusValues.Add(new OpenXmlAttribute("r", null, columnNumberToCellReference[i].ToString() + currentRow));
							cellcolumnRowAttributesSummaryStatusValues.Add(new OpenXmlAttribute("t", null, "str"));
							cellcolumnRowAttributesSummaryStatusValues.Add(new OpenXmlAttribute("s", null, "1"));
							aggregrateSheetWriter.WriteStartElement(new Cell(), cellcolumnRowAttributesSummaryStatusValues);
							aggregrateSheetWriter.WriteElement(new CellValue(columnsVal[i - 1]));
							aggregrateSheetWriter.WriteEndElement();
						}
					}
					aggregrateSheetWriter.WriteEndElement();
					currentRow++;

					// The "Consolidated matches" row is followed by one row per entry of its
					// SumColumnsParameterWithoutMismatch list, in the same eight-column layout and
					// plain style.
					if (item.ColumnHeader == "Consolidated matches")
					{
						foreach (var item1 in item.SumColumnsParameterWithoutMismatch)
						{
							List<OpenXmlAttribute> consolidatedRowAttributes = new List<OpenXmlAttribute>();
							consolidatedRowAttributes.Add(new OpenXmlAttribute("r", null, currentRow.ToString()));
							aggregrateSheetWriter.WriteStartElement(new Row(), consolidatedRowAttributes);
							string[] otherColumns = new string[] { item1.ColumnHeader, item1.Match.ToString(), item1.MatchPrecisionDiff.ToString(), item1.MatchWithTolerance.ToString(), item1.MatchWithTolerancePrecisionDiff.ToString(), item1.Unmatched.ToString(), item1.Total.ToString(), item1.PercentMatched.ToString() };
							for (int i = 1; i <= otherColumns.Length; i++)
							{
								List<OpenXmlAttribute> cellcolumnRowAttributesSummaryStatusValues = new List<OpenXmlAttribute>();
								cellcolumnRowAttributesSummaryStatusValues.Add(new OpenXmlAttribute("r", null, columnNumberToCellReference[i].ToString() + currentRow));
								cellcolumnRowAttributesSummaryStatusValues.Add(new OpenXmlAttribute("t", null, "str"));
								cellcolumnRowAttributesSummaryStatusValues.Add(new OpenXmlAttribute("s", null, "1"));
								aggregrateSheetWriter.WriteStartElement(new Cell(), cellcolumnRowAttributesSummaryStatusValues);
								aggregrateSheetWriter.WriteElement(new CellValue(otherColumns[i - 1]));
								aggregrateSheetWriter.WriteEndElement();
							}
							aggregrateSheetWriter.WriteEndElement();
							currentRow++;
						}
					}

				}
				// Both writers are closed before the styles are attached and the workbook is
				// saved.
				aggregrateSheetWriter.WriteEndElement();// SheetData for supporting sheet
				aggregrateSheetWriter.WriteEndElement();// Worksheet
				aggregrateSheetWriter.Close();

				// Count equals the next free id: 2 defaults + one per colour + yellow.
				fills1.Count = (UInt32Value)fillsStartIndex;
				// Children are appended as fonts, fills, borders and cellFormats, the order the
				// stylesheet schema requires.
				stylesheet1.Append(fills1);
				Borders borders = new Borders();
				// A single empty border fills the required borders list; the formats set no
				// BorderId, so they use border 0.
				Border border = new Border() { LeftBorder = new LeftBorder(), RightBorder = new RightBorder(), TopBorder = new TopBorder(), BottomBorder = new BottomBorder(), DiagonalBorder = new DiagonalBorder() };

				borders.AppendChild(border);

				borders.Count = (UInt32Value)1U;
				stylesheet1.AppendChild(borders);
				// cellFormats count is 2 defaults + one per colour + yellow + hyperlink.
				cellFormats1.Count = (UInt32Value)cellFormatsIndex;
				stylesheet1.Append(cellFormats1);
				stylesPart.Stylesheet = stylesheet1;
				// Saving the workbook part stores the sheets list; the package itself is written
				// when the using block disposes the document.
				workbookPart.Workbook.Save();
			}
		}
	}
}
