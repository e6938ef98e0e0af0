/*
 * Exports the comparison grid to an Excel workbook with a summary sheet as the first tab and a
 * detailed results sheet as the second. The grid shows one page at a time, so the export walks
 * every left and right page twice through BuildViewForPage: first to collect the visible columns
 * in page order, then to stream each row as cells. Both sheets are written with OpenXmlWriter. The
 * summary writer stays open while the results sheet is written, and its hyperlinks target the
 * first results cell recorded for each column. One shared stylesheet grows as new fill colours
 * appear and is attached last.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using RegressionTool.Components.ComparisonDialogs;
using RegressionTool.Components.Helpers;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

using Border = DocumentFormat.OpenXml.Spreadsheet.Border;
using Colors = System.Windows.Media.Colors;

namespace RegressionTool.Components {
	public partial class JSONGridComparisonDialog : UserControl, ComparisonResultsDialog, IMultiComparisonResultsDialog {
		/// <summary>
		/// Writes the workbook to path, replacing any file already there. The on-screen grid
		/// changes page while this runs, because BuildViewForPage switches pages. It is set back to
		/// curPageNumber before returning, including on the early return when no columns were
		/// found.
		/// </summary>
		public void exportToExcel(string path) {
			// Lower bound, in Excel character units, for every column width computed below, so
			// short headers still get a 20-character column.
			double minExcelColumnWidth = 20.0;

			FileInfo fileInformation = new FileInfo(path);

			// SpreadsheetDocument.Create is given a fresh path, so a previous export at the same
			// location is removed first.
			if ( fileInformation.Exists ) {
				fileInformation.Delete();
			}

			// A running background job is asked to cancel, and both refresh buttons are enabled
			// again so they can be used after the export.
			if ( this.asyncWorker.IsBusy ) {
				this.asyncWorker.CancelAsync();
				BtnRefreshCommentMetrics.IsEnabled = true;
				BtnRefreshMetrics.IsEnabled = true;
			}

			using ( SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook) ) {
				// Maps a reporting colour to the index of the cell format that fills with it, so
				// each distinct colour adds only one fill and one format to the stylesheet.
				Dictionary<System.Windows.Media.Color, uint> styleIndexByFgColor = new Dictionary<System.Windows.Media.Color, uint>();
				WorkbookPart workbookPart = spreadsheetDocument.AddWorkbookPart();
				workbookPart.Workbook = new DocumentFormat.OpenXml.Spreadsheet.Workbook();

				// Sheets are listed in the order they are appended. The summary sheet is appended
				// first, so it becomes the first tab even though its content is written last.
				Sheets sheets = workbookPart.Workbook.AppendChild(new Sheets());
				WorkbookStylesPart stylesPart = workbookPart.AddNewPart<WorkbookStylesPart>();
				Stylesheet stylesheet = new Stylesheet();
				// Font 0 is plain Calibri 11 and is used by the default formats. Font 1 is an
				// underlined, theme-coloured variant used later by the hyperlink title style.
				Fonts fonts = new Fonts();
				Font font = new Font {
					FontName = new FontName { Val = "Calibri" },
					FontSize = new FontSize { Val = 11.0 }
				};
				fonts.Append(font);
				Font fontWithTheme = new Font {
					FontName = new FontName { Val = "Calibri" },
					FontSize = new FontSize { Val = 11.0 },
					Color = new Color { Theme = 10U },
					FontFamilyNumbering = new FontFamilyNumbering {
						Val = 2
					},
					FontScheme = new FontScheme { Val = FontSchemeValues.Minor },
					Underline = new Underline()
				};
				fonts.Append(fontWithTheme);
				fonts.Count = 2U;
				stylesheet.Append(fonts);
				// Despite its name, cellCount counts fills. It is the number of Fill elements
				// appended so far, which is also the FillId the next new fill receives, and it
				// ends up as fills.Count.
				UInt32 cellCount = 0;
				Fills fills = new Fills();
				// Fill 0 (no pattern) and fill 1 (gray125) are the two entries SpreadsheetML
				// reserves at the start of the fills list, so colour fills start at index 2.
				Fill fillWithoutFgColor = new Fill {
					PatternFill = new PatternFill {
						PatternType = PatternValues.None
					}
				};
				fills.AppendChild(fillWithoutFgColor);
				Fill fillWithLightGray = new Fill {
					PatternFill = new PatternFill {
						PatternType = PatternValues.Gray125
					}
				};
				fills.AppendChild(fillWithLightGray);
				cellCount += 2;
				// cellFormatCount is the number of CellFormat entries so far, and therefore the
				// style index the next appended format receives.
				UInt32 cellFormatCount = 0;
				CellFormats cellFormats = new CellFormats();
				// Format 0 is the empty default. Format 1 applies font 0 and is the style index 1
				// that ordinary cells use throughout both sheets.
				CellFormat cellFormat = new CellFormat();
				cellFormats.AppendChild(cellFormat);
				CellFormat cellFormatWithFont = new CellFormat {
					FontId = 0,
					ApplyFont = true,
					FormatId = 0
				};
				cellFormats.AppendChild(cellFormatWithFont);
				cellFormatCount += 2;
				Fill fillWithFgColor;

				// g is the pixel width of the digit 0 in Calibri 11, measured with WinForms text
				// rendering. Column widths below are expressed in multiples of it.
				double g = System.Windows.Forms.TextRenderer.MeasureText("0", new System.Drawing.Font("Calibri", 11.0f)).Width;

				// Comparison summary sheet
				Dictionary<HeaderItem, KeyValuePair<int, int>> mappingOfLinkLocation = new Dictionary<HeaderItem, KeyValuePair<int, int>>();

				// The summary part gets SheetId 1 and its writer is opened now, but only the
				// opening Worksheet element is written here. The rest follows after the results
				// sheet is finished, with summaryWriter left open in between.
				WorksheetPart summaryWorksheetPart = workbookPart.AddNewPart<WorksheetPart>();
				Sheet summarySheet = new Sheet { Id = spreadsheetDocument.WorkbookPart.GetIdOfPart(summaryWorksheetPart), SheetId = 1, Name = "Comparison summary results" };
				sheets.Append(summarySheet);

				OpenXmlWriter summaryWriter = OpenXmlWriter.Create(summaryWorksheetPart);
				summaryWriter.WriteStartElement(new Worksheet());

				// leftHeaders is the ordered column layout of the results sheet. Each key is a
				// page offset plus the column's position on its page, and each value holds the
				// header text and its HeaderItem, which is null for fixed columns. leftHeaderItems
				// deduplicates across pages: fixed columns by header text, data columns by
				// HeaderItem within each prefix group.
				SortedDictionary<int, object[]> leftHeaders = new SortedDictionary<int, object[]>();
				Dictionary<string, HashSet<HeaderItem>> leftHeaderItems = new Dictionary<string, HashSet<HeaderItem>>();
				// Despite its name, rowCount is the running column offset. After each page it
				// grows by that page's largest column position, so columns from later pages sort
				// after those of earlier pages.
				int rowCount = 0;
				int currentPageNumber = this.curPageNumber;
				// First pass: each page is rebuilt only so its visible columns can be read; no
				// rows are read here.
				for ( int pageNumber = 0; pageNumber < leftPagesCount + rightPagesCount; pageNumber++ ) {
					BuildViewForPage(pageNumber);
					int maxColNumber = 0;
					// Columns whose DisplayIndex is -1 have no display position, so this counter
					// numbers them instead. It advances only when such a column is actually added.
					int tempColIndex = 1;
					foreach ( DataGridColumn column in this.paramsDataGrid.parametersDataGrid.Columns ) {
						if ( column.Visibility != Visibility.Visible ) {
							continue;
						}

						string columnHeader = column.Header.ToString();
						// Fixed columns are recorded once under their header text with a null
						// HeaderItem, so the first page that shows one decides its position.
						if ( columnHeader == "Status" || columnHeader == "R Row#" || columnHeader == "L Row#" || columnHeader == "Consolidated Comments" ||
							columnHeader == "Approval Status" || columnHeader == "Exception Status" || columnHeader == "Checked-Out by" ) {
							if ( !leftHeaderItems.ContainsKey(columnHeader) ) {
								leftHeaderItems[ columnHeader ] = null;
								// Example: on the second page with rowCount 5, a column at
								// DisplayIndex 2 gets key 8, after every key from the first page
								// (1 to 5).
								leftHeaders[ rowCount + (column.DisplayIndex == -1 ? tempColIndex : column.DisplayIndex + 1) ] = new object[] { columnHeader, null };
								maxColNumber = Math.Max(maxColNumber, (column.DisplayIndex == -1 ? tempColIndex++ : column.DisplayIndex + 1));
							}

							continue;
						}
						// The prefix groups data columns, so one HeaderItem can appear once as
						// LEFT, once as RIGHT, once as DIFF and so on, but never twice in the same
						// group.
						string directionChar = null;
						if ( columnHeader.StartsWith("DISPLAY_LEFT") ) {
							directionChar = "DISPLAY_LEFT";
						} else if ( columnHeader.StartsWith("DISPLAY_RIGHT") ) {
							directionChar = "DISPLAY_RIGHT";
						} else if ( columnHeader.StartsWith("LEFT") ) {
							directionChar = "LEFT";
						} else if ( columnHeader.StartsWith("RIGHT") ) {
							directionChar = "RIGHT";
						} else if ( columnHeader.StartsWith("DIFF") ) {
							directionChar = "DIFF";
						} else if ( columnHeader.StartsWith("Comment") ) {
							directionChar = "Comment";
						} else if ( columnHeader.StartsWith("PK") ) {
							directionChar = "PK";
						}

						// The HeaderItem is attached to the column through the DataGridHelper.Tag
						// attached property. It is the key that links cells to item.Items and to
						// the column metrics.
						HeaderItem headerItem = column.GetValue(DataGridHelper.Tag) as HeaderItem;

						HashSet<HeaderItem> resultedList;
						if ( !leftHeaderItems.TryGetValue(directionChar, out resultedList) ) {
							resultedList = new HashSet<HeaderItem>();
							leftHeaderItems[ directionChar ] = resultedList;
						}
						if ( !resultedList.Contains(headerItem) ) {
							resultedList.Add(headerItem);
							leftHeaders[ rowCount + (column.DisplayIndex == -1 ? tempColIndex : column.DisplayIndex + 1) ] = new object[] { columnHeader, headerItem };
							maxColNumber = Math.Max(maxColNumber, (column.DisplayIndex == -1 ? tempColIndex++ : column.DisplayIndex + 1));
						}
					}

					rowCount += maxColNumber;
				}

				// rowCount is 0 only when no page had any visible column.
				if ( rowCount == 0 ) {
					// This means there is no relationship file and therefor no meaning to save excel workbook
					BuildViewForPage(currentPageNumber);
					return;
				}

				// Comparison results sheet
				WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
				// The results sheet gets SheetId 2 and is appended after the summary sheet, so it
				// is the second tab.
				Sheet sheet = new Sheet { Id = spreadsheetDocument.WorkbookPart.GetIdOfPart(worksheetPart), SheetId = 2, Name = "Comparison results" };
				sheets.Append(sheet);

				// OpenXmlWriter emits elements in the order they are written, so Columns is
				// written completely and closed before SheetData starts.
				OpenXmlWriter writer = OpenXmlWriter.Create(worksheetPart);
				writer.WriteStartElement(new Worksheet());
				writer.WriteStartElement(new Columns());
				// One Column element is written per leftHeaders entry, in key order, so sheet
				// column N is the Nth collected header.
				UInt32 index_col = 1;
				foreach ( object[] headerRow in leftHeaders.Values ) {
					string columnHeader = headerRow[ 0 ] as string;
					// The width in character units comes from the header length: (length × g + 35)
					// / g, truncated to 1/256. Example with g = 7 and a 10-character header: (70 +
					// 35) / 7 = 15, so the 20.0 minimum applies.
					var excelCellWidth = Math.Truncate((columnHeader.Length * g + 35) / g * 256) / 256;
					writer.WriteElement(new Column {
						Min = index_col,
						Max = index_col,
						Width = Math.Max(excelCellWidth, minExcelColumnWidth),
						CustomWidth = true
					});
					index_col++;
				}
				writer.WriteEndElement();
				writer.WriteStartElement(new SheetData());

				// Column letters for positions 1 up to the number of headers, looked up by
				// colIndex when building each cell reference.
				Dictionary<int, string> headerColumnsExcelRefList = new Dictionary<int, string>();

				for ( int i = 1, maxexcelRef = leftHeaders.Count; i <= maxexcelRef; i++ ) {
					headerColumnsExcelRefList.Add(i, Utils.GetExcelCellReferenceByColumnNmber(i));
				}
				// Records, per HeaderItem, the results-sheet (row, column) where its column is
				// first filled. A later call replaces the entry only when its row is not below the
				// stored row and its column is strictly left of it. Rows and columns are written
				// in increasing order, so the first recorded cell is kept.
				System.Action<HeaderItem, int, int> mapHeaderLocation = (header, headerRowId, headerColumnId) => {
					// Map the mismatch to its first apperance
					if ( !mappingOfLinkLocation.ContainsKey(header) ) {
						mappingOfLinkLocation.Add(header, new KeyValuePair<int, int>(headerRowId, headerColumnId));
					} else {
						// It fills this condition only if the header is seen before
						// This condtion keeps the top-left-most mismatch in excel sheet
						if ( mappingOfLinkLocation[ header ].Key >= headerRowId && mappingOfLinkLocation[ header ].Value > headerColumnId ) {
							mappingOfLinkLocation[ header ] = new KeyValuePair<int, int>(headerRowId, headerColumnId);
						}
					}
				};
				// These are collected over all pages for items with a mismatch, a non-unique join
				// or a duplicate, keyed by DisplayIndex: the entry type, the approval flag as Y or
				// N, and whether every commentable field has a comment. Because Add is used, each
				// DisplayIndex must occur only once across all pages.
				Dictionary<int, string> aggregateParameters = new Dictionary<int, string>();
				Dictionary<int, string> approvalStatusRecords = new Dictionary<int, string>();
				Dictionary<int, bool> commentsStatusRecords = new Dictionary<int, bool>();
				// curRowIndex is the Excel row where the current page's rows start. Row 1 holds
				// the header text and is written only while on page 0.
				int curRowIndex = 1;
				for ( int pageNumber = 0; pageNumber < leftPagesCount + rightPagesCount; pageNumber++ ) {
					BuildViewForPage(pageNumber);
					int initStartLoop = curRowIndex;
					// Page 0 covers rows 1 to Count + 1, the header plus one row per item. Later
					// pages cover Count rows starting at curRowIndex. Example: page 0 with 3 items
					// writes rows 1 to 4, then page 1 with 2 items writes rows 5 and 6.
					int initEndLoop = paramsDataGrid.parametersDataGrid.Items.Count + curRowIndex - (pageNumber > 0 ? 1 : 0);
					for ( int rowIndex = initStartLoop; rowIndex <= initEndLoop; rowIndex++ ) {
						int sourceRowId = rowIndex - curRowIndex;
						// Maps the Excel row back to a grid item. On page 0, row r reads item r −
						// 2; on later pages, row r reads item r − curRowIndex. Row 1 has no item.
						ComparisonDialogHelper.ListItem item = rowIndex <= 1 ? null : this.paramsDataGrid.parametersDataGrid.Items[ sourceRowId - (pageNumber == 0 ? 1 : 0) ] as ComparisonDialogHelper.ListItem;
						// The aggregates are taken before the filter check, so records hidden by
						// the current filter still count toward the status metrics.
						if ( item != null && ( item.ContainsMismatch || item.IsNonUniqueJoin || item.IsDuplicate ) ) {
							MismatchesProfileParser.EntryType tempType = item.DisplayEntryType;
							aggregateParameters.Add(item.DisplayIndex, tempType.ToString());
							approvalStatusRecords.Add(item.DisplayIndex, item.IsApproved ? "Y" : "N");
							foreach ( ComparisonDialogHelper.DelimitedItem delimitedItem in item.Items.Values ) {
								if ( delimitedItem.CanEditComment() ) {
									// A record's comment status starts from its first commentable
									// field and is ANDed with each further one, so it is true only
									// when all of them have a non-empty comment.
									commentsStatusRecords[ item.DisplayIndex ] = commentsStatusRecords.ContainsKey(item.DisplayIndex) ?
										commentsStatusRecords[ item.DisplayIndex ] && !string.IsNullOrEmpty(delimitedItem.DisplayComment) :
										!string.IsNullOrEmpty(delimitedItem.DisplayComment);
								}
							}
						}

						// Skip this record as it is filtered
						if ( item != null && item.RecordVisibility == Visibility.Collapsed ) {
							// The row number is still consumed, so a filtered record leaves an
							// empty row in the sheet rather than shifting later rows up.
							continue;
						}

						// Each row carries its 1-based index as the r attribute, so it keeps the
						// number computed above.
						List<OpenXmlAttribute> rowAttributes = new List<OpenXmlAttribute>();

						// Add a new Row object to the top of the list.
						rowAttributes.Add(new OpenXmlAttribute("r", null, rowIndex.ToString()));

						// Write the data to the workbook
						writer.WriteStartElement(new Row(), rowAttributes);

						int colIndex = 1;
						foreach ( object[] headerRow in leftHeaders.Values ) {
							// Style index 1 is the plain default-font format. Only LEFT, RIGHT,
							// DIFF and Comment cells with a coloured reporting value get a fill
							// style instead.
							UInt32 rowItemValueStyle = 1;
							string columnHeader = headerRow[ 0 ] as string;
							string cellValue = string.Empty;
							// Row 1 holds the header text. Every other row fills each column from
							// the item, choosing the value by the header text collected in the
							// first pass.
							if ( rowIndex == 1 ) {
								cellValue = columnHeader;
							} else {
								if ( columnHeader == "Status" ) {
									cellValue = item.SortParam;
								} else if ( columnHeader == "Checked-Out by" ) {
									cellValue = item.UserCheckedOutTheRecord;
								} else if ( columnHeader == "R Row#" ) {
									// A record number of 0 is shown as a blank cell.
									cellValue = item.RightRecordNumber == 0 ? string.Empty : item.RightRecordNumber.ToString();
								} else if ( columnHeader == "L Row#" ) {
									cellValue = item.LeftRecordNumber == 0 ? string.Empty : item.LeftRecordNumber.ToString();
								} else if ( columnHeader == "Approval Status" ) {
									cellValue = item.IsApproved ? "Y" : "N";
								} else if ( columnHeader == "Exception Status" ) {
									// Shows MATCHED or MATCHED_WITHIN_TOLERANCE for the two
									// matched states, and the item's entry type name otherwise.
									cellValue = item.SortParam == "Matched"
										? "MATCHED"
										: ( item.SortParam == "Matched within tolerance" ? "MATCHED_WITHIN_TOLERANCE" : item.DisplayEntryType.ToString() );
								} else if ( columnHeader == "Consolidated Comments" ) {
									// Writes one line per LinksToComment entry: its key, then the
									// display text of the linked fields joined by commas.
									// AppendLine ends each line, so the cell holds one entry per
									// line.
									StringBuilder sb = new StringBuilder();
									foreach ( var kvp in item.LinksToComment ) {
										sb.AppendLine(kvp.Key + " : Fields Impact : " + string.Join(",", kvp.Value.Select(link => link.DisplayText)) + ";");
									}

									cellValue = sb.ToString();
								} else {
									// The text before the first underscore picks the value. For
									// example, LEFT_Amount gives LEFT, while DISPLAY_LEFT_Amount
									// gives DISPLAY, which falls through to the DISPLAY_ checks
									// further down.
									var parsedHeader = columnHeader.Split('_')[ 0 ]; // This is to clean extra prefix added by Regression Tool
									HeaderItem headerItem = headerRow[ 1 ] as HeaderItem; // It should be not null when index greater than 1
									// Where mismatchesToResordIds has a list for this column, a
									// row is offered as a link target only if its right record
									// number minus one is in the list, or if the list is empty.
									// Columns without a list offer every row.
									if ( headerItem != null ) {
										int rowDataIndex = rowIndex;

										if ( mismatchesToResordIds.ContainsKey(headerItem) ) {
											if ( mismatchesToResordIds[ headerItem ].Contains(item.RightRecordNumber - 1) || mismatchesToResordIds[ headerItem ].Count == 0 ) {
												mapHeaderLocation(headerItem, rowDataIndex, colIndex);
											}
										} else {
											mapHeaderLocation(headerItem, rowDataIndex, colIndex);
										}

									}
									// A column the item has no value for shows match in DIFF
									// columns and stays empty otherwise.
									if ( !item.Items.ContainsKey(headerItem) ) {
										cellValue = parsedHeader == "DIFF" ? "match" : string.Empty;
									} else {
										ComparisonDialogHelper.DelimitedItem delimitedItem = item.Items[ headerItem ];

										if ( parsedHeader == "LEFT" || parsedHeader == "RIGHT" || parsedHeader == "DIFF" || parsedHeader == "Comment" ) {
											// LEFT shows the original value, RIGHT the reporting
											// value, DIFF the diff message, and Comment the
											// displayed comment.
											cellValue = parsedHeader == "LEFT" ? delimitedItem.OriginalValue : ( parsedHeader == "RIGHT" ? delimitedItem.ReportingValue : ( parsedHeader == "DIFF" ? delimitedItem.DiffMessage : delimitedItem.DisplayComment ) );
											// A non-transparent reporting colour gets a solid
											// fill. On a cache hit, TryGetValue sets
											// rowItemValueStyle to the cached format index. On a
											// miss, a new fill and format are appended, taking
											// their indexes from cellCount and cellFormatCount
											// before both advance.
											if ( delimitedItem.ReportingContentColor.Color != Colors.Transparent ) {
												if ( !styleIndexByFgColor.TryGetValue(delimitedItem.ReportingContentColor.Color, out rowItemValueStyle) ) {
													fillWithFgColor = new Fill();
													PatternFill patternFill = new PatternFill {
														PatternType = PatternValues.Solid
													};
													// Color.ToString with the invariant culture gives
													// #AARRGGBB. Dropping the # leaves the ARGB hex that
													// ForegroundColor.Rgb takes; for example, #FFFF0000
													// becomes FFFF0000.
													ForegroundColor fgColorForThisReporType = new ForegroundColor {
														Rgb = delimitedItem.ReportingContentColor.Color.ToString(CultureInfo.InvariantCulture).Substring(1)
													};
													patternFill.AppendChild(fgColorForThisReporType);
													fillWithFgColor.AppendChild(patternFill);
													fills.Append(fillWithFgColor);
													CellFormat cellFormatWithFill = new CellFormat {
														FontId = 0,
														ApplyFont = true,
														FillId = cellCount,
														ApplyFill = true,
														FormatId = cellFormatCount,
													};
													cellFormats.AppendChild(cellFormatWithFill);
													styleIndexByFgColor.Add(delimitedItem.ReportingContentColor.Color, cellFormatCount);
													cellCount += 1;
													rowItemValueStyle = cellFormatCount++;
												}
											}
										} else {
											// DISPLAY_LEFT and DISPLAY_RIGHT show one side without
											// colour. Any other data column, such as PK, shows the
											// original value, or the reporting value when the
											// original is empty.
											if ( columnHeader.StartsWith("DISPLAY_LEFT") || columnHeader.StartsWith("DISPLAY_RIGHT") ) {
												cellValue = columnHeader.StartsWith("DISPLAY_LEFT") ? delimitedItem.OriginalValue : delimitedItem.ReportingValue;
											} else {
												cellValue = string.IsNullOrEmpty(delimitedItem.OriginalValue) ? delimitedItem.ReportingValue : delimitedItem.OriginalValue;
											}

										}
									}
								}
							}

							List<OpenXmlAttribute> attributes = new List<OpenXmlAttribute>();

							// cellReference - A cell which is like A1, B1, C1.
							attributes.Add(new OpenXmlAttribute("r", null, headerColumnsExcelRefList[ colIndex ] + rowIndex));
							// Every cell is written with type str, so all values, including
							// numbers, go in as text.
							attributes.Add(new OpenXmlAttribute("t", null, "str"));
							attributes.Add(new OpenXmlAttribute("s", null, rowItemValueStyle.ToString()));

							writer.WriteStartElement(new Cell(), attributes);
							writer.WriteElement(new CellValue(cellValue));
							writer.WriteEndElement();
							colIndex++;
						}

						writer.WriteEndElement();
					}
					// Page 0 consumed Count + 1 rows including the header, and other pages consume
					// Count rows, which keeps row numbers contiguous across pages.
					curRowIndex += paramsDataGrid.parametersDataGrid.Items.Count + (pageNumber > 0 ? 0 : 1);
				}

				// The collected records replace the stored ones, and the status and comment
				// metrics are refreshed from them before the summary sheet below reads the status
				// grids.
				this.allExceptionStatusRecords = aggregateParameters;
				this.allApprovalStatusRecords = approvalStatusRecords;
				this.dpExcAprStatusWarning.Visibility = Visibility.Collapsed;
				this.refreshAprExcStatuses();

				this.refreshCommentMetrics(commentsStatusRecords);

				// Closes SheetData and then Worksheet of the results sheet.
				writer.WriteEndElement();
				writer.WriteEndElement();

				// Close the writer. This is necessary!
				writer.Close();


				// The yellow header style is added after the results pass, so its fill and format
				// indexes follow any per-colour entries created there. Colors.Yellow becomes
				// FFFFFF00 once the # is dropped.
				fillWithFgColor = new Fill();
				PatternFill patternFill6 = new PatternFill {
					PatternType = PatternValues.Solid
				};
				ForegroundColor fgColorForThisReporType2 = new ForegroundColor {
					Rgb = Colors.Yellow.ToString(CultureInfo.InvariantCulture).Substring(1)
				};
				patternFill6.AppendChild(fgColorForThisReporType2);
				fillWithFgColor.AppendChild(patternFill6);
				fills.Append(fillWithFgColor);
				CellFormat cellFormatWithFill2 = new CellFormat {
					FontId = 0,
					ApplyFont = true,
					FillId = cellCount,
					ApplyFill = true,
					FormatId = cellFormatCount,
				};
				cellFormats.AppendChild(cellFormatWithFill2);
				cellCount += 1;
				UInt32 styleIndexYellow = cellFormatCount++;
				// Title style: font 1 for the hyperlink cells in the column metrics.
				// cellFormatCount is advanced past it so the final count includes it.
				CellFormat cellFormatWithFont2 = new CellFormat {
					FontId = 1,
					ApplyFont = true,
					ApplyFill = true,
					FormatId = cellFormatCount,
				};
				cellFormats.AppendChild(cellFormatWithFont2);
				UInt32 styleIndexTitle = cellFormatCount++;

				// Goto header Sheet
				writer = summaryWriter;
				// The summary sheet already has its opening Worksheet element from before the
				// results pass, so Columns and then SheetData now follow it.
				writer.WriteStartElement(new Columns());

				// The digit width is measured again with the same font, so widths here use the
				// same scale as the results sheet.
				g = System.Windows.Forms.TextRenderer.MeasureText("0", new System.Drawing.Font("Calibri", 11.0f)).Width;
				// These labels only size ten columns. The rows below place other labels in the
				// same columns.
				string[] headerNames = new string[] { "Name of Parameter", "Match", "Match (precision diff)", "Match within Tolerance", "Match within Tolerance (precision diff)", "Unmatched", "Total", "Percent Matched", "Comment Status", "Value" };
				for ( UInt32 i = 0; i < headerNames.Length; i++ ) {
					string header = headerNames[ i ];

					var excelCellWidth = Math.Truncate((header.Length * g + 35) / g * 256) / 256;

					writer.WriteElement(new Column {
						Min = i + 1,
						Max = i + 1,
						Width = Math.Max(excelCellWidth, minExcelColumnWidth),
						CustomWidth = true
					});
				}

				writer.WriteEndElement();
				writer.WriteStartElement(new SheetData());
				Dictionary<int, string> headerColumnsExcelRef = new Dictionary<int, string>();

				for ( int i = 1; i <= headerNames.Length; i++ ) {
					headerColumnsExcelRef.Add(i, Utils.GetExcelCellReferenceByColumnNmber(i));
				}

				// Row 1 labels three side-by-side blocks starting at columns 1, 4 and 7, computed
				// as i × 3 + 1.
				int rowId = 1;
				List<OpenXmlAttribute> leadingRowattributes = new List<OpenXmlAttribute>();

				// Add a new Row object to the top of the list.
				leadingRowattributes.Add(new OpenXmlAttribute("r", null, rowId.ToString()));

				writer.WriteStartElement(new Row(), leadingRowattributes);

				string[] leadingHeaders = new string[] { "Exception Status", "Approval Status", "Comment Status" };
				for ( int i = 0; i < leadingHeaders.Length; i++ ) {
					List<OpenXmlAttribute> attributes = new List<OpenXmlAttribute>();

					// cellReference - A cell which is like A1, B1, C1.
					attributes.Add(new OpenXmlAttribute("r", null, headerColumnsExcelRef[ i * 3 + 1 ] + rowId));
					attributes.Add(new OpenXmlAttribute("t", null, "str"));
					attributes.Add(new OpenXmlAttribute("s", null, "1")); // 1 is style index for the default font

					// Add header data here
					writer.WriteStartElement(new Cell(), attributes);
					writer.WriteElement(new CellValue(leadingHeaders[ i ]));
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
				rowId++;

				string[] summaryHeaders = new string[] { "Name of Parameter", "Value" };

				// Add a new Row object to the top of the list.
				List<OpenXmlAttribute> summarySecondRowAttributes = new List<OpenXmlAttribute>();
				// Add a new Row object to the top of the list.
				summarySecondRowAttributes.Add(new OpenXmlAttribute("r", null, rowId.ToString()));
				writer.WriteStartElement(new Row(), summarySecondRowAttributes);

				// Row 2 repeats a yellow Name of Parameter and Value pair in each block, at
				// columns i × 3 + 1 and i × 3 + 2.
				for ( int i = 0; i <= leadingHeaders.Length - 1; i++ ) {
					List<OpenXmlAttribute> attributes = new List<OpenXmlAttribute>();

					// cellReference - A cell which is like A1, B1, C1.
					attributes.Add(new OpenXmlAttribute("r", null, headerColumnsExcelRef[ i * 3 + 1 ] + rowId));
					attributes.Add(new OpenXmlAttribute("t", null, "str"));
					attributes.Add(new OpenXmlAttribute("s", null, styleIndexYellow.ToString()));

					// Add header data here
					writer.WriteStartElement(new Cell(), attributes);
					writer.WriteElement(new CellValue(summaryHeaders[ 0 ]));
					writer.WriteEndElement();

					attributes = new List<OpenXmlAttribute>();

					// cellReference - A cell which is like A1, B1, C1.
					attributes.Add(new OpenXmlAttribute("r", null, headerColumnsExcelRef[ i * 3 + 2 ] + rowId));
					attributes.Add(new OpenXmlAttribute("t", null, "str"));
					attributes.Add(new OpenXmlAttribute("s", null, styleIndexYellow.ToString()));

					// Add header data here
					writer.WriteStartElement(new Cell(), attributes);
					writer.WriteElement(new CellValue(summaryHeaders[ 1 ]));
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
				rowId++;

				// One row is written per exception status entry. The approval and comment blocks
				// fill columns 4–5 and 7–8 of the same row, each using its entry at the same
				// position only when its list is long enough, so the row count follows the
				// exception status list.
				for ( int i = 1; i <= this.parametersExceptionStatus.Items.Count; i++ ) {
					List<OpenXmlAttribute> summaryExceptionStatusRowAttributes = new List<OpenXmlAttribute>();
					// Add a new Row object to the top of the list.
					summaryExceptionStatusRowAttributes.Add(new OpenXmlAttribute("r", null, rowId.ToString()));

					writer.WriteStartElement(new Row(), summaryExceptionStatusRowAttributes);

					for ( int j = 1; j <= 2; j++ ) {
						List<OpenXmlAttribute> attributes = new List<OpenXmlAttribute>();

						// cellReference - A cell which is like A1, B1, C1.
						attributes.Add(new OpenXmlAttribute("r", null, headerColumnsExcelRef[ j ] + rowId));
						attributes.Add(new OpenXmlAttribute("t", null, "str"));
						attributes.Add(new OpenXmlAttribute("s", null, "1")); // 1 is style index for the default font
						writer.WriteStartElement(new Cell(), attributes);

						// j picks the parameter name for the first cell of the block and its value
						// for the second.
						SumParameter tempData = this.parametersExceptionStatus.Items[ i - 1 ] as SumParameter;
						List<string> parametersToWrite = new List<string> { tempData.NameParameter, tempData.ValueParameter };

						writer.WriteElement(new CellValue(parametersToWrite[ j - 1 ]));
						writer.WriteEndElement();
					}

					if ( this.parametersApprovalStatus.Items.Count >= i ) {
						for ( int j = 1; j <= 2; j++ ) {
							List<OpenXmlAttribute> attributes = new List<OpenXmlAttribute>();

							// cellReference - A cell which is like A1, B1, C1.
							attributes.Add(new OpenXmlAttribute("r", null, headerColumnsExcelRef[ j + 3 ] + rowId));
							attributes.Add(new OpenXmlAttribute("t", null, "str"));
							attributes.Add(new OpenXmlAttribute("s", null, "1")); // 1 is style index for the default font
							writer.WriteStartElement(new Cell(), attributes);

							SumParameter tempData = this.parametersApprovalStatus.Items[ i - 1 ] as SumParameter;
							List<string> parametersToWrite = new List<string> { tempData.NameParameter, tempData.ValueParameter };

							writer.WriteElement(new CellValue(parametersToWrite[ j - 1 ]));
							writer.WriteEndElement();
						}
					}
					if ( this.parametersCommentsStatus.Items.Count >= i ) {
						for ( int j = 1; j <= 2; j++ ) {
							List<OpenXmlAttribute> attributes = new List<OpenXmlAttribute>();

							// cellReference - A cell which is like A1, B1, C1.
							attributes.Add(new OpenXmlAttribute("r", null, headerColumnsExcelRef[ j + 6 ] + rowId));
							attributes.Add(new OpenXmlAttribute("t", null, "str"));
							attributes.Add(new OpenXmlAttribute("s", null, "1")); // 1 is style index for the default font
							writer.WriteStartElement(new Cell(), attributes);

							SumParameter tempData = this.parametersCommentsStatus.Items[ i - 1 ] as SumParameter;
							List<string> parametersToWrite = new List<string> { tempData.NameParameter, tempData.ValueParameter };

							writer.WriteElement(new CellValue(parametersToWrite[ j - 1 ]));
							writer.WriteEndElement();
						}
					}

					writer.WriteEndElement();
					rowId++;
				}

				// Three row numbers are skipped before the File Metrics label. Example: four
				// status rows occupy rows 3 to 6, rowId becomes 7, and File Metrics goes to row
				// 10.
				rowId = rowId + 3;

				List<OpenXmlAttribute> fileAttributesRowAttributes = new List<OpenXmlAttribute>();

				// Add a new Row object to the top of the list.
				fileAttributesRowAttributes.Add(new OpenXmlAttribute("r", null, rowId.ToString()));

				writer.WriteStartElement(new Row(), fileAttributesRowAttributes);

				List<OpenXmlAttribute> finalSummaryAttributes = new List<OpenXmlAttribute>();

				// cellReference - A cell which is like A1, B1, C1.
				finalSummaryAttributes.Add(new OpenXmlAttribute("r", null, headerColumnsExcelRef[ 1 ] + rowId));
				finalSummaryAttributes.Add(new OpenXmlAttribute("t", null, "str"));
				finalSummaryAttributes.Add(new OpenXmlAttribute("s", null, "1")); // 1 is style index for the default font

				// Add header data here
				writer.WriteStartElement(new Cell(), finalSummaryAttributes);
				writer.WriteElement(new CellValue("File Metrics"));
				writer.WriteEndElement();

				writer.WriteEndElement();
				rowId++;

				summaryHeaders = new string[] { "Name of Parameter", "Value" };

				List<OpenXmlAttribute> fileAtributes = new List<OpenXmlAttribute>();

				// Add a new Row object to the top of the list.
				fileAtributes.Add(new OpenXmlAttribute("r", null, rowId.ToString()));

				writer.WriteStartElement(new Row(), fileAtributes);

				for ( int i = 1; i <= summaryHeaders.Length; i++ ) {
					List<OpenXmlAttribute> attributes = new List<OpenXmlAttribute>();

					// cellReference - A cell which is like A1, B1, C1.
					attributes.Add(new OpenXmlAttribute("r", null, headerColumnsExcelRef[ i ] + rowId));
					attributes.Add(new OpenXmlAttribute("t", null, "str"));
					attributes.Add(new OpenXmlAttribute("s", null, styleIndexYellow.ToString()));

					// Add header data here
					writer.WriteStartElement(new Cell(), attributes);
					writer.WriteElement(new CellValue(summaryHeaders[ i - 1 ]));
					writer.WriteEndElement();
				}

				writer.WriteEndElement();
				rowId++;

				// Writes one Name and Value row per entry of the file metrics grid's
				// ObservableCollection source.
				foreach ( SumParameter tempData in ( this.parametersSumDataGrid.ItemsSource as ObservableCollection<SumParameter> ) ) {
					List<OpenXmlAttribute> exceptionStatusRowAttributes = new List<OpenXmlAttribute>();
					// Add a new Row object to the top of the list.
					exceptionStatusRowAttributes.Add(new OpenXmlAttribute("r", null, rowId.ToString()));

					writer.WriteStartElement(new Row(), exceptionStatusRowAttributes);

					string[] cellValues = new string[] { tempData.NameParameter, tempData.ValueParameter };
					for ( int i = 1; i <= cellValues.Length; i++ ) {
						List<OpenXmlAttribute> attributes = new List<OpenXmlAttribute>();

						// cellReference - A cell which is like A1, B1, C1.
						attributes.Add(new OpenXmlAttribute("r", null, headerColumnsExcelRef[ i ] + rowId));
						attributes.Add(new OpenXmlAttribute("t", null, "str"));
						attributes.Add(new OpenXmlAttribute("s", null, "1")); // 1 is style index for the default font

						// Add header data here
						writer.WriteStartElement(new Cell(), attributes);
						writer.WriteElement(new CellValue(cellValues[ i - 1 ]));
						writer.WriteEndElement();
					}

					writer.WriteEndElement();
					rowId++;
				}

				// Row Count Metrics
				rowId = rowId + 2;

				// Two row numbers were skipped after the file metrics; this row labels the column
				// metrics block.
				List<OpenXmlAttribute> summaryColSumRowAttributes = new List<OpenXmlAttribute>();
				// Add a new Row object to the top of the list.
				summaryColSumRowAttributes.Add(new OpenXmlAttribute("r", null, rowId.ToString()));
				writer.WriteStartElement(new Row(), summaryColSumRowAttributes);

				List<OpenXmlAttribute> colSumAttributes = new List<OpenXmlAttribute>();

				// cellReference - A cell which is like A1, B1, C1.
				colSumAttributes.Add(new OpenXmlAttribute("r", null, headerColumnsExcelRef[ 1 ] + rowId));
				colSumAttributes.Add(new OpenXmlAttribute("t", null, "str"));
				colSumAttributes.Add(new OpenXmlAttribute("s", null, "1")); // 1 is style index for the default font

				// Add header data here
				writer.WriteStartElement(new Cell(), colSumAttributes);
				writer.WriteElement(new CellValue("Column Metrics"));
				writer.WriteEndElement();

				writer.WriteEndElement();
				rowId++;

				summaryHeaders = new string[] { "Column Headers", "Match", "Match (precision diff)", "Match within Tolerance", "Match within Tolerance (precision diff)", "Unmatched", "Total", "Percent Matched" };

				List<OpenXmlAttribute> fileAttributes = new List<OpenXmlAttribute>();

				// Add a new Row object to the top of the list.
				fileAttributes.Add(new OpenXmlAttribute("r", null, rowId.ToString()));

				writer.WriteStartElement(new Row(), fileAttributes);

				for ( int i = 1; i <= summaryHeaders.Length; i++ ) {
					List<OpenXmlAttribute> attributes = new List<OpenXmlAttribute>();

					// cellReference - A cell which is like A1, B1, C1.
					attributes.Add(new OpenXmlAttribute("r", null, headerColumnsExcelRef[ i ] + rowId));
					attributes.Add(new OpenXmlAttribute("t", null, "str"));
					attributes.Add(new OpenXmlAttribute("s", null, styleIndexYellow.ToString()));

					// Add header data here
					writer.WriteStartElement(new Cell(), attributes);
					writer.WriteElement(new CellValue(summaryHeaders[ i - 1 ]));
					writer.WriteEndElement();
				}

				writer.WriteEndElement();
				rowId++;

				// The column metrics are read through the default collection view of the grid's
				// source, so rows follow that view's current sort and filter.
				foreach ( SumColumnsParameter tempData in System.Windows.Data.CollectionViewSource.GetDefaultView(this.parametersSumColumnDataGrid.ItemsSource) ) {
					List<OpenXmlAttribute> summaryColumnRowAttributes = new List<OpenXmlAttribute>();
					// Add a new Row object to the top of the list.
					summaryColumnRowAttributes.Add(new OpenXmlAttribute("r", null, rowId.ToString()));

					writer.WriteStartElement(new Row(), summaryColumnRowAttributes);

					string[] cellValues = new string[] { tempData.ColumnHeader, tempData.Match.ToString(), tempData.MatchPrecisionDiff.ToString(), tempData.MatchWithTolerance.ToString(), tempData.MatchWithTolerancePrecisionDiff.ToString(), tempData.Unmatched.ToString(), tempData.Total.ToString(), tempData.PercentMatched.ToString() };
					for ( int i = 1; i <= cellValues.Length; i++ ) {
						// When a first-cell location was recorded for this column's HeaderItem,
						// the first cell becomes a hyperlink to that cell on the results sheet
						// instead of plain text.
						if ( i == 1 && tempData.HeaderItem != null && mappingOfLinkLocation.ContainsKey(tempData.HeaderItem) ) {
							List<OpenXmlAttribute> attributes = new List<OpenXmlAttribute>();

							// This cell is written without an r attribute. It is the first cell of
							// its row, so it sits in the first column.
							attributes.Add(new OpenXmlAttribute("s", null, styleIndexTitle.ToString()));
							// Add data here
							writer.WriteStartElement(new Cell(), attributes);

							// The link target is built from the stored column index, turned into
							// its column reference, followed by the stored row number.
							String cellReferenceTargetedByThisMismatch = Utils.FormatDimensionForExcelColumnIndex(mappingOfLinkLocation[ tempData.HeaderItem ].Value) + mappingOfLinkLocation[ tempData.HeaderItem ].Key.ToString();
							// The formula extracts the workbook name between the brackets of
							// CELL("filename") and links to that workbook's Comparison results
							// sheet at the target cell, showing the column header as the link
							// text. No cached value is written, so Excel computes the link text
							// when it calculates the formula.
							writer.WriteElement(new CellFormula() {
								Text = $"HYPERLINK(\"[\"&MID(CELL(\"filename\"),SEARCH(\"[\",CELL(\"filename\"))+1, SEARCH(\"]\",CELL(\"filename\"))-SEARCH(\"[\",CELL(\"filename\"))-1)&\"]'Comparison results'!{cellReferenceTargetedByThisMismatch}\",\"{cellValues[ i - 1 ]}\")",
								CalculateCell = true
							});
							writer.WriteEndElement();
							continue;
						}
						List<OpenXmlAttribute> attributes1 = new List<OpenXmlAttribute>();

						// cellReference - A cell which is like A1, B1, C1.
						attributes1.Add(new OpenXmlAttribute("r", null, headerColumnsExcelRef[ i ] + rowId));
						attributes1.Add(new OpenXmlAttribute("t", null, "str"));
						attributes1.Add(new OpenXmlAttribute("s", null, "1")); // 1 is style index for the default font

						// Add data here
						writer.WriteStartElement(new Cell(), attributes1);
						writer.WriteElement(new CellValue(cellValues[ i - 1 ]));
						writer.WriteEndElement();
					}

					writer.WriteEndElement();
					rowId++;

					// The Consolidated matches row is followed by one row per entry of its
					// SumColumnsParameterWithoutMismatch list, in the same eight-column layout.
					if ( tempData.ColumnHeader == "Consolidated matches" ) {
						foreach ( SumColumnsParameter tempDataWithoutMismatch in tempData.SumColumnsParameterWithoutMismatch ) {
							List<OpenXmlAttribute> consolidatedRowAttributes = new List<OpenXmlAttribute>();
							consolidatedRowAttributes.Add(new OpenXmlAttribute("r", null, rowId.ToString()));
							writer.WriteStartElement(new Row(), consolidatedRowAttributes);

							string[] cellValues1 = new string[] { tempDataWithoutMismatch.ColumnHeader, tempDataWithoutMismatch.Match.ToString(), tempDataWithoutMismatch.MatchPrecisionDiff.ToString(), tempDataWithoutMismatch.MatchWithTolerance.ToString(), tempDataWithoutMismatch.MatchWithTolerancePrecisionDiff.ToString(), tempDataWithoutMismatch.Unmatched.ToString(), tempDataWithoutMismatch.Total.ToString(), tempDataWithoutMismatch.PercentMatched.ToString() };
							for ( int i = 1; i <= cellValues1.Length; i++ ) {
								List<OpenXmlAttribute> attributes = new List<OpenXmlAttribute>();

								// cellReference - A cell which is like A1, B1, C1.
								attributes.Add(new OpenXmlAttribute("r", null, headerColumnsExcelRef[ i ] + rowId));
								attributes.Add(new OpenXmlAttribute("t", null, "str"));
								attributes.Add(new OpenXmlAttribute("s", null, "1")); // 1 is style index for the default font

								// Add data here
								writer.WriteStartElement(new Cell(), attributes);
								writer.WriteElement(new CellValue(cellValues1[ i - 1 ]));
								writer.WriteEndElement();
							}

							writer.WriteEndElement();
							rowId++;
						}
					}
				}

				// Closes SheetData and then Worksheet of the summary sheet.
				writer.WriteEndElement();
				writer.WriteEndElement();

				// Close the writer. This is necessary!
				writer.Close();

				// Fill and format counts are final only now, after both sheets have added their
				// colour styles. The stylesheet children are appended in schema order: fonts,
				// fills, borders, then cell formats.
				fills.Count = cellCount;
				stylesheet.Append(fills);
				Borders borders = new Borders();
				// A single empty border; every cell format here leaves BorderId unset and so
				// refers to this entry 0.
				Border borderNone = new Border {
					LeftBorder = new LeftBorder(),
					RightBorder = new RightBorder(),
					TopBorder = new TopBorder(),
					BottomBorder = new BottomBorder(),
					DiagonalBorder = new DiagonalBorder()
				};
				borders.AppendChild(borderNone);
				borders.Count = 1;
				stylesheet.AppendChild(borders);
				cellFormats.Count = cellFormatCount;
				stylesheet.Append(cellFormats);
				// The stylesheet is attached and the workbook saved only after both worksheet
				// writers are closed.
				stylesPart.Stylesheet = stylesheet;
				workbookPart.Workbook.Save();

				// Restores the page that was on screen when the export started.
				BuildViewForPage(currentPageNumber);
			}
		}

	}
}
