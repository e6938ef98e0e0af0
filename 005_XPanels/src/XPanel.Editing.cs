/*
 * Edits the extension spreadsheets of an XPanel and turns them into schema text. getBaseExtension
 * reads grid rows into either XSD text (a complexType extending the panel type, plus one group per
 * model) or a pipe-separated mapping string. Cell-edit, context-menu and drop handlers reshape the
 * grid through addNewGroup, AddRow, RemoveRow and setElementType. setPanel loads a panel, and the
 * left-hand extension list is built with open and delete handlers. Static helpers scan the
 * extension folder and parse extension XSD into a map from base type to extension element names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using System.Xml.Linq;
using SolmeNex.Core;
using SolmeNex.DataExchange;
using TaskDialogInterop;
using System.Linq;
using System.Globalization;
using XSpreadSheet;
using XSpreadSheet.Controls;
using XSpreadSheet.Grid;
using XSpreadSheet.Tests;
using XPanels.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace XPanels
{
	public partial class XPanel : UserControl, SolmeNex.Core.IWindowCanPopupGlobalChildWindow
	{
		//prepare the string type from .EXT file, which is merged with base xsd file
		public string getBaseExtension(List<List<DataCell>> items, string baseElementName, string extName, string baseGroupName, bool retMapping)
		{
			// The panel name becomes the base type of the generated xsd:extension, so the
			// panel name must match a complexType in the base schema.
			string nameType = PanelName;

			// Name of the model group now open; while null, element rows go straight into the root
			// sequence through settingsForModels.
			string prevModel = null;
			StringBuilder sbModels = new StringBuilder();
			// Elements that have mapping text in column 2, with the distinct model prefixes of
			// that text; both are used only when retMapping is true.
			List<XSDMappingInfo> lstMapping = new List<XSDMappingInfo>();
			List<string> models = new List<string>();

			string settingsForModels = "";

			for (int i = 0; i < items.Count; i++)
			{
				List<DataCell> row = items[i];

				// Rows whose first cell is null are skipped entirely and produce no output.
				if (row[0] == null)
					continue;

				// A depth-1 row starts a new model group, so any group still open is closed first.
				if (row[0].Deep == 1)
				{
					if (prevModel != null)
					{
						sbModels.AppendLine("\t</xsd:sequence>");
						sbModels.AppendLine("</xsd:group>");
					}
					// A blank header gets a generated name from the row index, e.g. extName
					// "sales" at row 3 gives "salesGroup3".
					prevModel = string.IsNullOrEmpty(row[0].Text) ? extName + "Group" + i : row[0].Text.Trim();

					//remove ".model" from the end of the group name
					if (prevModel.ToLower().EndsWith(".model"))
						prevModel = prevModel.Substring(0, prevModel.Length - 6);


					// Each group is referenced from the root sequence as optional, with ".model"
					// put back on the name.
					settingsForModels += "\t\t\t<xsd:group ref=\"" + prevModel + ".model\" minOccurs=\"0\"/>" + "\n";

					sbModels.AppendFormat("<xsd:group name=\"{0}.model\">{1}", prevModel, Environment.NewLine);
					sbModels.AppendLine("\t<xsd:sequence>");
				}
				else
				{
					string elementName = row[0].Text;
					// Fields default to xsd:string; a non-empty Tag on the cell replaces the type
					// name.
					string elementType = "string";
					//check the tag
					if (row[0].Tag != null && !string.IsNullOrEmpty(row[0].Tag.ToString()))
						elementType = row[0].Tag.ToString();

					// Rows with an empty element name emit nothing.
					if (!string.IsNullOrEmpty(elementName))
					{
						if (prevModel != null)
						{
							// Key fields become required (minOccurs 1), all others optional; the
							// tag is left open so that either an annotation body or "/>" can
							// finish it.
							sbModels.AppendFormat("\t\t<xsd:element name=\"{0}\" type=\"xsd:{1}\" minOccurs=\"{2}\" ", elementName, elementType, row[0].IsKeyField ? "1" : "0");

							// Mapping text in column 2 is written as an appinfo annotation and
							// also recorded for the mapping output.
							if (row.Count > 2 && !string.IsNullOrEmpty(row[2].Text))
							{
								sbModels.AppendLine(">");
								sbModels.AppendLine("\t\t\t<xsd:annotation>");
								sbModels.AppendFormat("\t\t\t\t<xsd:appinfo source=\"http://www.elderen.com/2011/WelriLor-2-0/DB\" >{0}</xsd:appinfo>{1}", row[2].Text, Environment.NewLine);
								sbModels.AppendLine("\t\t\t</xsd:annotation>");
								sbModels.AppendLine("\t\t</xsd:element>");

								//mapping

								string x = row[2].Text;
								// One-letter type code for the mapping: decimal gives F, date
								// gives D, anything else gives S.
								string nType = "S"; //by default - string
								if ((string)row[0].Tag == "decimal") nType = "F";
								if ((string)row[0].Tag == "date") nType = "D";

								if (!string.IsNullOrEmpty(x))
								{
									// The model is the mapping text up to its last dot, e.g.
									// "orders.customer.name" gives "orders.customer"; text with no
									// dot, or whose first dot is at position 0, is kept whole.
									if (x.IndexOf('.') > 0) x = x.Substring(0, x.LastIndexOf('.'));
									if (!models.Contains(x))
										models.Add(x);
									lstMapping.Add(new XSDMappingInfo { nodeName = elementName, nodeType = nType, nodeMap = row[2].Text.Trim(), isKey = row[0].IsKeyField });
								}
							}
							else
							{
								sbModels.AppendLine("/>");
							}
						}
						else
						{
							// Field rows that come before any model header become direct elements
							// of the extension's own sequence.
							settingsForModels += ("\t\t\t<xsd:element name=\"" + elementName + "\" type=\"xsd:" + elementType + "\" minOccurs=\"" + (row[0].IsKeyField ? "1" : "0") + "\"/>" + Environment.NewLine);
						}
					}
				}
			}

			// Closes the last group, which the loop leaves open.
			if (prevModel != null)
			{
				sbModels.AppendLine("\t</xsd:sequence>");
				sbModels.AppendLine("</xsd:group>");
			}

			//return mapping
			if (retMapping)
			{
				// Mapping output: extName, then each model, each followed by "|" and then its
				// entries "name!type!map" with "!1" added for keys and ";" after each.
				StringBuilder sbb = new StringBuilder();

				//сначала добавим корневую модель
				sbb.Append(extName + "|");

				foreach (string model in models)
				{
					sbb.Append(model + "|");

					string modelPrefix = model + ".";

					// Matching is by prefix, so with models "a" and "a.b" a map "a.b.c" is listed
					// under both.
					foreach (XSDMappingInfo xsdMappingInfo in lstMapping)
						if (xsdMappingInfo.nodeMap.StartsWith(modelPrefix))
							// Describe every node
							// 1) node name
							// 2) node type is Node(Group), Field(Scalar) or Dataset MULTIPLE-FLAGGED   
							sbb.AppendFormat("{0}!{1}!{2}{3};",
								xsdMappingInfo.nodeName,
								xsdMappingInfo.nodeType,
								xsdMappingInfo.nodeMap,
								xsdMappingInfo.isKey ? "!1" : "");
				}

				sbb.AppendLine();
				return sbb.ToString();
			}
			else
			{
				// Type name is extName with its first letter upper-cased, e.g. "sales" gives
				// "Sales"; extName must not be empty.
				string nameBigLetter = char.ToUpper(extName[0]) + extName.Substring(1); ;
				StringBuilder sb = new StringBuilder();

				sb.AppendFormat("<xsd:complexType name=\"{0}\">{1}", nameBigLetter, Environment.NewLine);
				sb.AppendLine("<xsd:complexContent>");
				// The panel name is the base type, so it must name a complexType in the base
				// schema.
				sb.AppendFormat("<xsd:extension base=\"{0}\">{1}", nameType, Environment.NewLine);
				sb.AppendLine("<xsd:sequence>");
				sb.Append(settingsForModels);
				sb.AppendLine("</xsd:sequence>");
				sb.AppendLine("</xsd:extension>");
				sb.AppendLine("</xsd:complexContent>");
				sb.AppendLine("</xsd:complexType>");
				// The extension element joins the referenceObject substitution group.
				sb.AppendFormat("<xsd:element name=\"{0}\" type=\"{1}\" substitutionGroup=\"referenceObject\"/>{2}", extName, nameBigLetter, Environment.NewLine);
				// The model groups follow the complexType that references them.
				sb.Append(sbModels);

				return sb.ToString();
			}
		}


		//get attr from XML string
		private string getAttrValue(NodeElement node, string attrName)
		{
			// Returns null when the attribute is missing, never an empty string.
			XAttribute attr = node.xmlElement.Attribute(attrName);

			if (attr != null)
				return attr.Value;
			return null;
		}

		private void spreadSheet_OnCellValueChange(object sender, CellValueChangeEventArgs e)
		{

			SpreadSheetCanvas xsheet = sender as SpreadSheetCanvas;

			// Only real changes in column 0 count; clearing an empty cell or re-entering the same
			// text does nothing.
			if ((string.IsNullOrEmpty(e.newValue) && string.IsNullOrEmpty(e.oldValue)) || e.Cell.column != 0 || e.newValue.Equals(e.oldValue))
				return;

			CellInfo ci = xsheet.GetCellFromMatrix(e.Cell.column, e.Cell.row);

			// A cell that is already an XSD item keeps its settings and type.
			if (ci is CellXSDItem)
				return;

			// Typed text becomes a non-complex depth-2 item, i.e. a field row rather than a model
			// header.
			CellDisplaySettings s = new CellDisplaySettings();
			s.XML_complex = false;
			s.XML_deep = 2;
			XSpreadSheet.Controls.CellXSDItem cell = new CellXSDItem(e.newValue, s);

			xsheet.AddToMatrix(e.Cell.column, e.Cell.row, cell);
			xsheet.MetricCols.EnableXMLMode(0);
			xsheet.InvalidateVisual();

			// New fields start as string; Tag and xsdTypeString hold the same type, as in
			// setElementType.
			cell.Tag = (cell.xsdTypeString = "string");
			// Resets the field column to a plain text editor to match the string type.
			xsheet.AddToMatrix(XMLPanel.COL_FIELDS, e.Cell.row, new CellText("", new CellDisplaySettings()));
		}

		private void SpreadSheet_OnCellRightMouseDown(object sender, CellEditEventArgs e)
		{
			var xsheet = (SpreadSheetCanvas)sender;

			CellInfo ci = xsheet.GetCellFromMatrix(e.Point.column, e.Point.row);
			// The "Set type" submenu is left out for model headers (complex XSD items), as types
			// apply only to fields.
			bool flag = true;

			if (ci is CellXSDItem && ci.Settings.XML_complex)
			{
				flag = false;
			}

			//define context menu
			ContextMenu cm = new ContextMenu();

			if (flag)
			{
				MenuItem mainElement = new MenuItem();
				mainElement.Header = "Set type";
				cm.Items.Add(mainElement);

				MenuItem child;

				child = new MenuItem();
				child.Header = "String";
				child.Tag = "string";
				// Each type item passes its own Tag as the type name to setElementType.
				child.Click += (o, args) => setElementType(xsheet, e, (string)(o as MenuItem).Tag);
				mainElement.Items.Add(child);

				child = new MenuItem();
				child.Header = "Date";
				child.Tag = "date";
				child.Click += (o, args) => setElementType(xsheet, e, (string)(o as MenuItem).Tag);
				mainElement.Items.Add(child);

				child = new MenuItem();
				child.Header = "Decimal";
				child.Tag = "decimal";
				child.Click += (o, args) => setElementType(xsheet, e, (string)(o as MenuItem).Tag);
				mainElement.Items.Add(child);
			}

			MenuItem menItem = new MenuItem();
			menItem.Header = "Add new model";
			menItem.Click += delegate(object o, RoutedEventArgs args)
			{
				addNewGroup(xsheet); //make new header (model)
			};
			cm.Items.Add(menItem);

			menItem = new MenuItem();
			menItem.Header = "Insert row after";
			menItem.Tag = e;
			menItem.Click += delegate(object o, RoutedEventArgs args)
			{
				AddRow(xsheet, e); //insert row after anywhere
			};
			cm.Items.Add(menItem);

			menItem = new MenuItem();
			menItem.Header = "Insert row before";
			menItem.Tag = e;
			menItem.Click += delegate(object o, RoutedEventArgs args)
			{
				AddRow(xsheet, e, true);
			};
			cm.Items.Add(menItem);
			// Insert-before is disabled on row 0.
			if (e.Point.row < 1) //not before the first row
			{
				menItem.IsEnabled = false;
			}

			menItem = new MenuItem();
			menItem.Header = "Remove row";
			menItem.Tag = e;
			menItem.Click += delegate(object o, RoutedEventArgs args) { RemoveRow(xsheet, e); };
			cm.Items.Add(menItem);

			// The menu is built on every right click and opened at once.
			cm.IsOpen = true;
		}

		private void b_refreshProfile_click(object sender, RoutedEventArgs e)
		{
			// Uses the panel name parsed from the link by setPanel.
			FillAllProfileToThisPanel(name, true);
		}

		private void b_addExtension_click(object sender, RoutedEventArgs e)
		{
			AddNewExtension();
		}

		private void b_refreshExtension_click(object sender, RoutedEventArgs e)
		{
			RefreshAllExtensionsToThisPanel();
		}
		private void spreadSheet_Drop(object sender, DragEventArgs e)
		{
			if (e.Data != null)
			{
				XSpreadSheetCtrl xGrid = sender as XSpreadSheetCtrl;

				// Only drags whose DragSource is a DBListTables are handled; "nameTBL" carries the
				// table name.
				object o = e.Data.GetData("DragSource");
				if (o is DBListTables)
				{
					object data = e.Data.GetData("nameTBL");
					//select table from DB
					List<DBListTables.DBTableField> fields = DBListTables.GetTableFields((string)data);

					// A table with no columns shows a warning instead of the selector.
					if (fields.Count > 0)
					{
						ColumnSelector sel = new ColumnSelector((string)data, fields);

						// When the selector finishes, addGroupFromList closes the popup and adds
						// the chosen columns as a model.
						sel.OnFinish += delegate
						{
							//create new model by selected data
							addGroupFromList(xGrid, sel.getSelectedDBfields((string)data, sel.Mapping));
						};
						popup.GlobalWindow.Show("   Create a new model", sel, -1, -1, 0.7, 0.8, false, true, false, "");
					}
					else
						TaskDialog.ShowMessage(Utils.SubActiveWindow, "Columns are not found!", "Information", TaskDialogCommonButtons.Close, VistaTaskDialogIcon.Warning);
				}
			}
		}

		private void tc_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The extension splitter is shown only while the tab control has tabs.
			splitExt.IsVisible = tabControl.tc.HasItems;
		}

		private void im2_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (!(sender is Image))
				return;
			// Uid holds the extension name and Tag holds its row in the list, both set in
			// _x_setExtensionList.
			string strInfo = ((Image)sender).Uid.ToString();
			if (string.IsNullOrEmpty(strInfo))
				return;
			//remove stack (image and link)
			StackPanel st = (sender as Image).Tag as StackPanel;
			if (st == null)
				return;


			TaskDialogSimpleResult ret = TaskDialog.ShowMessage(Utils.SubActiveWindow, "Extension \"" + strInfo + "\" will be removed. To delete it, click YES. To quit, click NO.", "Delete?", TaskDialogCommonButtons.YesNo, VistaTaskDialogIcon.Warning);
			if (ret == TaskDialogSimpleResult.Yes)
			{
				string cat = "";
				string grp = "";
				string elt = "";
				// Category, group and element fall back to "" when the parent has no panelMenu or a value
				// is empty.
				if (ParentControl.panelMenu != null && !string.IsNullOrEmpty(ParentControl.panelMenu.categoryName))
					cat = ParentControl.panelMenu.categoryName;

				if (ParentControl.panelMenu != null && !string.IsNullOrEmpty(ParentControl.panelMenu.baseGroupName))
					grp = ParentControl.panelMenu.baseGroupName;

				if (ParentControl.panelMenu != null && !string.IsNullOrEmpty(ParentControl.panelMenu.baseElement))
					elt = ParentControl.panelMenu.baseElement;

				// The row leaves the list only when the delete succeeds; the include config is
				// removed first.
				if (DeleteExtention(PanelName, strInfo, cat, elt, grp))
				{
					DeleteIncludeConfig();
					extensionList.Children.Remove(st);
				}
			}
		}

		private void lbl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (!(sender is TextBlock))
				return;
			string strInfo = ((TextBlock)sender).Text.ToString();
			if (string.IsNullOrEmpty(strInfo))
				return;
			// Loads the extension's text by name, then opens it with that text.
			string data = OpenExtentionByName(strInfo);

			OpenExtension(strInfo, data);
		}

		private void setElementType(SpreadSheetCanvas xsheet, CellEditEventArgs e, string newType)
		{
			// Always changes the column-0 cell of the clicked row, whatever column was clicked.
			CellXSDItem c = xsheet.GetCellFromMatrix(0, e.Point.row) as CellXSDItem;
			if (c != null)
			{
				c.Tag = c.xsdTypeString = newType;

				// The field column gets an editor matching the type; an unknown type leaves that
				// cell as it is.
				switch (newType)
				{
					case "string":
						xsheet.AddToMatrix(XSpreadSheet.Tests.XMLPanel.COL_FIELDS, e.Point.row, new XSpreadSheet.Controls.CellText("", new XSpreadSheet.Grid.CellDisplaySettings()));
						break;
					case "date":
						xsheet.AddToMatrix(XSpreadSheet.Tests.XMLPanel.COL_FIELDS, e.Point.row, new XSpreadSheet.Controls.CellDate("", new XSpreadSheet.Grid.CellDisplaySettings()));
						break;
					case "decimal":
						xsheet.AddToMatrix(XSpreadSheet.Tests.XMLPanel.COL_FIELDS, e.Point.row, new XSpreadSheet.Controls.CellDecimal("", new XSpreadSheet.Grid.CellDisplaySettings()));
						break;
				}

				xsheet.InvalidateVisual();
			}
		}

		//add new empty model to panel
		public int addNewGroup(XSpreadSheetCtrl xGrid, string name = null)
		{
			// Passes through to the canvas overload.
			SpreadSheetCanvas xsheet = xGrid.SpreadSheet;
			return addNewGroup(xsheet, name);
		}
		public int addNewGroup(SpreadSheetCanvas xsheet, string name = null)
		{
			//define row
			int row = xsheet.MaxCell.row;

			int prevRow = row;
			bool isFind = false;

			//go back to last unempty row
			for (int k = row; k > 0; k--)
			{
				Dictionary<int, CellInfo> r = xsheet.GetRow(k);

				foreach (int key in r.Keys)
				{
					// A row is in use if any cell is a typed field editor or has text; e.g. last
					// used row 3 places the header at row 4.
					if (r[key] is CellText || r[key] is CellDate || r[key] is CellDecimal || !string.IsNullOrEmpty(r[key].Text))
					{
						prevRow = k + 1;
						isFind = true;
						break;
					}
				}

				if (isFind)
				{
					break;
				}
			}

			//make the new model and fill it
			XMLPanel panel = new XMLPanel();
			// The header cell comes from a fixed group template parsed by XMLPanel, so its XSD
			// settings match imported models.
			List<List<DataCell>> items = panel.getPanel("<XRWGroup XRWMin=\"1\" XRWMax=\"1\" XRWUsed=\"1\" XRWScope=\"http://www.elderen.com/2011/WelriLor-2-0:TransactionHeader\"/>", "", XMLPanel.PanelDataTypes.XML);
			// Empty or null name gives "NewExtension".
			items[0][0].Text = string.IsNullOrEmpty(name) ? "NewExtension" : name;

			DataCell cell = items[0][0];
			//add DB element
			xsheet.AddToMatrix(XMLPanel.COL_HEADERS, prevRow, new CellXSDItem(cell.Text, new CellDisplaySettings { XSD_settings = cell.xsd_element, XML_complex = true, XML_sectionStart = true, XML_deep = cell.Deep }));

			// Column 4 of the template row holds the description, written only when it is not
			// empty.
			string description = items[0][4].Text;
			if ((!string.IsNullOrEmpty(description)))
				xsheet.AddToMatrix(XMLPanel.COL_DESCRIPTION, prevRow, new CellInfo(description, null));

			xsheet.InvalidateVisual();
			// Returns the row where the header was placed.
			return prevRow;
		}

		/// <summary>
		/// Adds a model made from DB columns (ColumnSelector) below the grid's rows and closes the
		/// selector; null rows (cancelled) add nothing.
		/// </summary>
		public void addGroupFromList(XSpreadSheetCtrl xGrid, List<List<DataCell>> rows)
		{
			// The popup closes even when the selection was cancelled; a non-null list must have at
			// least one row, whose first cell names the model.
			popup.GlobalWindow.Close();
			if (rows != null) xGrid.SpreadSheet.FetchXPanelRed(rows, rows[0][0].Text);
		}

		//add new empty row to panel
		private void AddRow(SpreadSheetCanvas xsheet, CellEditEventArgs e, bool isBefore = false)
		{
			int add = 0;
			if (!isBefore) add++;

			// The new row goes at the clicked row when inserting before, else at the next row,
			// e.g. clicked row 4 with "after" gives row 5.
			xsheet.InsertRow(e.Point.row + add, new List<DataCell>());
		}

		//remove row
		private void RemoveRow(SpreadSheetCanvas xsheet, CellEditEventArgs e)
		{
			//see if this is a model's begining - remove all model's fields

			CellInfo ci = xsheet.GetCellFromMatrix(0, e.Point.row);

			// Removing a model header removes its whole model.
			if (ci is CellXSDItem && ci.Settings.XML_complex)
			{
				//прыгаем на до следующей модели (или конца документа) и удаляем строки снизу до первой
				int u = e.Point.row;
				// Stops at the next header; u ends on the model's last row, or MaxCell.row if no
				// header follows.
				for (int i = e.Point.row + 1; i <= xsheet.MaxCell.row; i++)
				{
					ci = xsheet.GetCellFromMatrix(0, i);
					if (ci is CellXSDItem && ci.Settings.XML_complex)
						break;
					u = i;
				}

				// Removed bottom-up so that rows still to be removed keep their indices, e.g.
				// header 2 and next header 6 remove rows 5 down to 2.
				for (int j = u; j >= e.Point.row; j--)
					xsheet.RemoveRow(j);
			}
			else
			{
				xsheet.RemoveRow(e.Point.row);
			}
		}
		//
		//load panel 
		//
		public void setPanel(string data, string link, bool isExpand = false)
		{
			currentLink = link;

			try
			{
				// A link "a:b" sets name to "b"; with fewer than two parts name keeps its old
				// value.
				string[] links = link.Split(':');
				if (links != null && links.Length >= 2)
				{
					name = links[1];
				}
			}
			catch
			{
				// Only a failing Split, such as on a null link, clears the name.
				name = "";
			}

			// Caption updates are queued on the dispatcher rather than run inline.
			Dispatcher.BeginInvoke(new Action(() =>
			{
				tabControl.CloseAllItems();

				//change name of a panel caption
				if (!spreadSheet.SpreadSheet.IsProfileTabSelected)
				{
					panelName.Text = "WelriLor-2-0 Panel";
					if(!String.IsNullOrEmpty(name))
					{
                        panelName.Text += ": " + XMLPanel.makeCaption(name);
					}
				}
				else
                    panelName.Text = XMLPanel.makeCaption(name);
				// The caption has no profile part now, which Save As needs.
				ParentControl.rBtnSaveAsPanel.IsEnabled = false;

			}));

			//fill first tab-page base panel (spreadsheet)
			_x_setPanel(data, link);

			// Queued after the caption update; fills extensions or profiles depending on which tab
			// is selected.
			Dispatcher.BeginInvoke(new Action(() =>
			{
				//анализ текущей страницы: расширения или профили
				if (!spreadSheet.SpreadSheet.IsProfileTabSelected)
					FillAllExtensionsToThisPanel(false);
				else
					FillAllProfileToThisPanel(name, true);


			}));
		}

		//get a tab (spreadsheet) with the extension
		private string _getTabExtension(TabItem tab, string baseElementName, string extName, string baseGroupName, bool isMapping = false, bool isBaseExt = false)
		{
			// Returns null when there is no tab or its content is not a spreadsheet control.
			if (tab != null && tab.Content is XSpreadSheetCtrl)
			{
				return doExport((tab.Content as XSpreadSheetCtrl).SpreadSheet, baseElementName, extName, baseGroupName, isMapping, isBaseExt);
			}
			return null;
		}

		//get extension from the current spreadsheet
		public string getSelectedExtension(string baseElementName, string extName, string baseGroupName, bool isMapping = false, bool isBaseExt = false)
		{
			TabItem ti = tabControl.GetSelectedItem();
			return _getTabExtension(ti, baseElementName, extName, baseGroupName, isMapping, isBaseExt);
		}

		public void ShowWaitingBlockWithText(string text, bool isEnabledElements = false)
		{
			// Text mode shows the message and hides the ring; the caller chooses whether parent
			// elements stay enabled.
			shadow.Visibility = Visibility.Visible;
			prgRing.Visibility = Visibility.Hidden;
			prgBlock.Visibility = Visibility.Visible;
			prgBlock.Text = text;
			if (ParentControl != null)
				ParentControl.IsEnabledElement = isEnabledElements;
		}

		public void HideWatingBlock()
		{
			//hide waiting controlles
			shadow.Visibility = Visibility.Collapsed;
			// The ring is left visible but sits inside the collapsed shadow, so nothing shows.
			prgRing.Visibility = Visibility.Visible;
			prgBlock.Visibility = Visibility.Hidden;
			prgBlock.Text = string.Empty;
			if (ParentControl != null)
				ParentControl.IsEnabledElement = true;
		}

		public void ShowWaitingBlockWithoutText()
		{
			// Ring mode always disables the parent's elements.
			shadow.Visibility = Visibility.Visible;
			prgRing.Visibility = Visibility.Visible;
			prgBlock.Visibility = Visibility.Hidden;
			if (ParentControl != null)
				ParentControl.IsEnabledElement = false;
		}
		//show info about the extension in the left panel
		private bool _x_setExtensionList(List<string> extLst)
		{
			// Null returns false; an empty list returns true and adds nothing. Rows are appended,
			// so call clearExtensionList first to replace the list.
			if (extLst == null) return false;

			for (int i = 0; i < extLst.Count; i++)
			{
				TextBlock t = new TextBlock();

				StackPanel sp = new StackPanel();
				sp.Orientation = Orientation.Horizontal;

				Image im1 = new Image();
				im1.Source = new BitmapImage(new Uri(@"pack://application:,,,/XPanels;component/icons/tree_file.png", UriKind.RelativeOrAbsolute));
				im1.Width = 16;
				im1.Height = 16;
				sp.Children.Add(im1);

				t.Text = extLst[i];
				t.Height = 18;

				t.Padding = new Thickness(0, 0, 0, 0);
				t.Cursor = Cursors.Hand;
				// Clicking the name opens the extension.
				t.MouseLeftButtonUp += lbl_MouseLeftButtonUp;
				t.VerticalAlignment = VerticalAlignment.Top;
				t.HorizontalAlignment = HorizontalAlignment.Stretch;

				Image im2 = new Image();
				im2.Source = new BitmapImage(new Uri(@"pack://application:,,,/XPanels;component/icons/Delete_MIn.png", UriKind.RelativeOrAbsolute));
				im2.Width = 16;
				im2.Margin = new Thickness(5, 0, 0, 0);
				im2.Height = 16;
				im2.Cursor = Cursors.Hand;
				im2.ToolTip = "Delete extention";
				// Uid and Tag are what im2_MouseLeftButtonUp reads to name and remove this row.
				im2.Uid = extLst[i];
				im2.Tag = sp; //tag is stackPanel
				im2.MouseLeftButtonUp += im2_MouseLeftButtonUp;

				sp.Children.Add(t);
				sp.Children.Add(im2);
				extensionList.Children.Add(sp);
			}

			return true;

		}

		//clear left panel
		public bool clearExtensionList()
		{
			extensionList.Children.Clear();
			return true;
		}

		public static Dictionary<string, List<string>> GetAllExtensionsForAllPanels_ExtensionFolder()
		{
			Dictionary<string, List<string>> mappingModels = new Dictionary<string, List<string>>();

			FileManager f = new FileManager { CustomErrorPopupOwner = Utils.SubActiveWindow };

			string res = "";

			try
			{
				// If listing fails, an empty map is returned.
				res = f.GetListFiles(PATH_TO_BOX_EXT, false, null);
			}
			catch 
			{
				return mappingModels;
			}


			if (res == null)
				res = "";


			List<string> infoFilesPath = new List<string>();


			// The listing is one path per line; blank lines and paths without ".ext" are skipped.
			string[] array = res.Split(new[] { "\n" }, StringSplitOptions.None);

			List<string> entries = new List<string>();

			for (int i = 0; i < array.Length; i++)
			{
				if (string.IsNullOrEmpty(array[i])) continue;
				if (array[i].IndexOf(".ext") == -1)
					continue;
				// Every panel found gets a key with an empty list, so panels whose files can't be
				// read still appear.
				string panelName = GetPanelNameByFileName_ExtensionFolder(Path.GetFileName(array[i]));
				//ATTN: extension for another panel
				if (!mappingModels.ContainsKey(panelName))
				{
					mappingModels.Add(panelName, new List<string>());
				}

				// Listed paths are relative to PATH_TO_BOX_EXT.
				infoFilesPath.Add(XPanel.PATH_TO_BOX_EXT + array[i]);
			}

			if (infoFilesPath.Count > 0)
			{
				List<FileManager.FileInfo> infoFiles = new List<FileManager.FileInfo>();
				try
				{
					// A failed read leaves every panel with its empty list.
					infoFiles = f.ReadByList(infoFilesPath, FileManager.ProcessMode.AUTO, false);
				}
				catch
				{
					infoFiles = new List<FileManager.FileInfo>();
				}

				for (int i = 0; i < infoFiles.Count; i++)
				{
					string panelName = GetPanelNameByFileName_ExtensionFolder(Path.GetFileName(infoFiles[i].FileName));
					string fileData = infoFiles[i].FileData;

					if (string.IsNullOrEmpty(panelName) || string.IsNullOrEmpty(fileData))
						continue;

					if (mappingModels.ContainsKey(panelName))
					{
						// The list is replaced, not merged, so when two files map to one panel the
						// last file read wins.
						mappingModels[panelName] = GetAllExtensionsNamesInFiledata_ExtensionFolder(fileData);

					}
				}

			}
			return mappingModels;
		}

		//get all names from filedata by the ext.Name
		private static Dictionary<string, List<string>> parseXSDfile(string data, out List<XElement> elList, out double xsdVersion)
		{
			elList = new List<XElement>();
			// A version of -1 means no version attribute or one that can't be parsed.
			xsdVersion = -1;

			Dictionary<string, List<string>> lst = new Dictionary<string, List<string>>();

			// Empty input returns an empty map without parsing.
			if (string.IsNullOrEmpty(data)) return lst;

			// Malformed XML throws here to the caller.
			var doc = XDocument.Parse(data);
			XElement root = doc.Elements().FirstOrDefault();
			if (root.Attribute("version") != null)
			{
				// Commas become dots and are parsed with en-US rules, so "1,5" gives 1.5.
				if (!double.TryParse(root.Attribute("version").Value.Replace(",", "."), NumberStyles.AllowDecimalPoint, new CultureInfo("en-US"), out xsdVersion))
				{
					xsdVersion = -1;
				}
			}
			// Only top-level children of the schema root are examined.
			elList = root.Elements().Where(i => i.NodeType == XmlNodeType.Element).ToList();

			foreach (XElement element in elList)
			{
				//only .{http://www.w3.org/2001/XMLSchema}element
				if (element.Name.LocalName == "element")
				{
					string baseName = null;
					string name = null;
					XAttribute attribute = element.Attribute("name");
					if (attribute != null) name = attribute.Value;
					attribute = element.Attribute("type");
					if (!string.IsNullOrEmpty(name) && attribute != null)
					{
						string extType = attribute.Value;

						//IT MAY BE MORE THEN 1 ELEMENT!! GET THE LAST
						List<XElement> x = elList.Where(i => i.Name.LocalName == "complexType" && i.Attribute("name").Value == extType).ToList();
						if (x.Count > 0)
						{
							// The type must have complexContent/extension, the layout
							// getBaseExtension writes.
							XElement compElement = x[x.Count - 1].Element("{http://www.w3.org/2001/XMLSchema}complexContent").Element("{http://www.w3.org/2001/XMLSchema}extension");
							attribute = compElement.Attribute("base");
							if (attribute != null)
							{
								baseName = attribute.Value;
								// Groups element names by base type, e.g. element "sales" of type
								// "Sales" extending "Orders" adds "sales" to the "Orders" list.
								if (lst.ContainsKey(baseName))
								{
									lst[baseName].Add(name);
								}
								else
								{
									lst.Add(baseName, new List<string> { name });
								}
							}
						}
					}
				}

			}
			return lst;
		}

	}
}
