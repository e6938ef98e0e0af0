/*
 * Creates shapes on the canvas at a clicked point and moves shape selections to and from JSON for
 * cut, copy and paste. AddShape snaps the point to the grid and finds the topmost visible
 * container or router under it. It then picks a concrete shape class from the type and subtype,
 * adds it to the shared shapes list, attaches it to the container, saves state and refreshes. Cut
 * and copy build a WorksheetObject from the focused shapes and their connections and serialize it
 * into the clipboard. Paste deserializes the clipboard, loads the shapes, multi-selects them and
 * shifts the group to the requested offset.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Collections.Generic;
using SolmeNex.Core;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CanvasLib.Objects;
using System.Windows.Threading;
using SolmeNex.Interfaces;
using System.Windows.Documents;
using Newtonsoft.Json;
using XSpreadSheet.Tests;
using SolmeNex.Serialization;
using CanvasLib.DrawingCanvasPlugins;
using XSpreadSheet.Grid;

namespace CanvasLib.CanvasObject
{
	public partial class DrawingCanvas : Canvas, INotifyPropertyChanged, IDrawingCanvas
	{
		//==============================================
		// Adding a new element to the canvas by clicking left button
		//==============================================
		public Shape AddShape(EShapeTypes.Type type, EShapeTypes.SubType subtype, Point p, bool isLibraryItem = false, FxItem originalFxItem = null)
		{
			// Negative coordinates are rejected before any snapping, and null is returned, so
			// every caller must handle a null result.
			double x = p.X, y = p.Y;

			if (x < 0 || y < 0)
				return null;

			if (IsLocked)
				return null;

			// From here on, all hit-tests and constructors use the snapped coordinates, not the
			// raw click point.
			Point pt = AlignPointToGrid(x, y);
			x = pt.X;
			y = pt.Y;

			Shape res = null;

			ShapeContainer container = null;
			ShapeWorkflowRouter router = null;

			// The list is walked from its end, so the most recently added shape under the point
			// wins. The loop stops at the first visible container or any router containing the
			// point. If a router is found first, container stays null even when a container lies
			// beneath it.
			for (int i = shapes.Count - 1; i >= 0; i--)
			{
				if (shapes[i] as ShapeContainer != null)
				{
					// Hidden containers are skipped, so a new shape is never attached to an
					// invisible container.
					if ((shapes[i] as ShapeContainer).IsVisibile == Visibility.Visible)
						if (shapes[i].ContainsFull(x, y))
						{
							container = shapes[i] as ShapeContainer;
							break;
						}
				}
				else if (shapes[i] as ShapeWorkflowRouter != null)
				{
					if (shapes[i].ContainsFull(x, y))
					{
						router = shapes[i] as ShapeWorkflowRouter;
						break;
					}
				}
			}

			// This is an ordered chain and the first matching condition wins. For example, an
			// xMessageTranslator dropped where no router was found fails its own branch and
			// reaches the generic WORKFLOW_ACTIVITY branch, becoming a plain ShapeWorkflow.
			if (type == EShapeTypes.Type.CONTAINERS)
			{
				res = new ShapeContainer(this, x, y, subtype, "");
				shapes.Add(res);
			}
			else if (type == EShapeTypes.Type.WORKFLOW_ARTIFACT_ATTACHMENT)
			{
				// No new shape is created here, so res stays null. Every workflow under the point
				// is offered the artifact because the loop does not break. An XSLT artifact file
				// dropped on a workflow whose type is not xTaskXSLT, or a refusal from
				// AddArtifact, returns null at once and skips SaveState.
				for (int i = shapes.Count - 1; i >= 0; i--)
				{
					if (shapes.ElementAt(i) as ShapeWorkflow != null)
						if (shapes.ElementAt(i).ContainsFull(x, y)
							)
						{
							if (subtype == EShapeTypes.SubType.xXSLTArtifactFile && shapes.ElementAt(i).type != EShapeTypes.SubType.xTaskXSLT)
								return null;

							if (!(shapes.ElementAt(i) as ShapeWorkflow).AddArtifact(subtype))
								return null;
						}
				}

			}
			else if (type == EShapeTypes.Type.WORKFLOW_ARTIFACT)
			{
				res = new ShapeArtifact(this, x, y, subtype, "");
				shapes.Add(res);
			}
			else if (type == EShapeTypes.Type.WORKFLOW_ACTIVITY && subtype == EShapeTypes.SubType.xMessageRouter)
			{
				res = new ShapeWorkflowRouter(this, x, y, subtype, "");
				shapes.Add(res);
			}
			else if (type == EShapeTypes.Type.WORKFLOW_ACTIVITY && subtype == EShapeTypes.SubType.xMessageTranslator && router != null)
			{
				// Adds a case to the router's source first, then asks the router for a new output
				// slot; the returned x, y and idx drive placement and wiring.
				var new_case = AddCaseToRouter(router.Source);

				var new_output_slot_info = router.AddTranslator(new_case);

				// The translator is placed 180 units right of the new slot and then snapped; for
				// example, slot (400, 120) gives a requested point (580, 120).
				Point newTranslatorPos = AlignPointToGrid(new_output_slot_info.x + 180, new_output_slot_info.y);
				var msgTranslator = new ShapeWorkflow(this, newTranslatorPos.X, newTranslatorPos.Y, EShapeTypes.SubType.xMessageTranslator, "");
				shapes.Add(msgTranslator);

				// Wires the router's new slot idx to the translator's input 0. The translator's
				// output 0 is then wired to the first xWorkflowEnd found in shapes, if there is
				// one.
				connect(router, msgTranslator, new_output_slot_info.idx, 0, msgTranslator.IsReadOnly, true);

				foreach (var c in shapes)
					if (c is ShapeWorkflow && (c as ShapeWorkflow).type == EShapeTypes.SubType.xWorkflowEnd)
					{
						connect(msgTranslator, c, 0, 0, c.IsReadOnly, true);
						break;
					}

				FocusSingleShape(msgTranslator, true);
				res = msgTranslator;

			}
			else if (type == EShapeTypes.Type.WORKFLOW_ACTIVITY && subtype == EShapeTypes.SubType.xQueryRuleResult)
			{
				var newExtractRes = new ShapeSourceExtrRes(this, x, y, subtype, "");
				shapes.Add(newExtractRes);
				res = newExtractRes;
			}
			else if (type == EShapeTypes.Type.WORKFLOW_ACTIVITY && (subtype == EShapeTypes.SubType.xMessageRouterCase || subtype == EShapeTypes.SubType.xMessageRouterDefCase))
			{
				ShapeRouterChoice newCase = new ShapeRouterChoice(this, x, y, subtype);

				// Only the default-case subtype sets IsDefault; both case subtypes use the same
				// class.
				if (subtype == EShapeTypes.SubType.xMessageRouterDefCase)
					newCase.IsDefault = true;

				shapes.Add(newCase);
				res = newCase;
			}
			else if (subtype == EShapeTypes.SubType.xChoice || subtype == EShapeTypes.SubType.xDefaultChoice)
			{
				ShapeChoice newCase = new ShapeChoice(this, x, y, subtype);

				if (subtype == EShapeTypes.SubType.xDefaultChoice)
					newCase.IsDefault = true;

				shapes.Add(newCase);
				res = newCase;
			}
			else if (subtype == EShapeTypes.SubType.xXSLTCallIncludeXSLT)
			{
				ShapeXSLTInclude newCase = new ShapeXSLTInclude(this, x, y, subtype);

				shapes.Add(newCase);
				res = newCase;
			}
			else if (subtype == EShapeTypes.SubType.xXSLTForeach)
			{
				ShapeXSLTForEach newCase = new ShapeXSLTForEach(this, x, y, subtype);

				shapes.Add(newCase);
				res = newCase;
			}
			else if (subtype == EShapeTypes.SubType.xXSLTEditCheck)
			{
				ShapeXSLTEditCheck newCase = new ShapeXSLTEditCheck(this, x, y);

				shapes.Add(newCase);
				res = newCase;
			}
			else if (type == EShapeTypes.Type.WORKFLOW_ACTIVITY)
			{
				// The generic workflow shape is shifted up and left; a snapped click at (200, 100)
				// gives a shape origin of (155, 70).
				x -= 45;
				y -= 30;

				var shp = new ShapeWorkflow(this, x, y, subtype, "");
				shapes.Add(shp);
				res = shp;
			}
			else if (subtype == EShapeTypes.SubType.xTranslatorGroup)
			{
				var container_object = new ShapeGROUP(this, x, y);
				shapes.Add(container_object);
				res = container_object;
			}
			else if (type == EShapeTypes.Type.WORKFLOW_GATEWAY)
			{
				// Gateways are shifted by 30 on both axes before construction, so snapped (200,
				// 100) becomes (170, 70).
				x -= 30;
				y -= 30;

				res = new ShapeRhomb(this, x, y, subtype);
				shapes.Add(res);
			}
			else if (type == EShapeTypes.Type.COMPOSITE_OBJECT)
			{
				// These subtypes may exist only once, and null is returned if any shape of the
				// same subtype is present. xReceiver counts as single only when the worksheet is
				// not Object_XML_Mapping.
				if ((subtype == EShapeTypes.SubType.xSource ||
					(subtype == EShapeTypes.SubType.xReceiver && GetWorksheet()?.xtype != WorkSheetType.Object_XML_Mapping) ||
					subtype == EShapeTypes.SubType.xXSLTSource ||
					subtype == EShapeTypes.SubType.xXSLTReceiver ||
					subtype == EShapeTypes.SubType.xInParams ||
					subtype == EShapeTypes.SubType.xOutParams ||
					subtype == EShapeTypes.SubType.xExtractReceiver)
					&& shapes.Any(s => s.type == subtype))
					return null;

				if (subtype == EShapeTypes.SubType.xSource ||
					subtype == EShapeTypes.SubType.xXSLTSource ||
					subtype == EShapeTypes.SubType.xTranslatorJoinDataSet)
				{
					// Source-like grids use OUT direction. In Object_CoreTranslator worksheets the
					// TranslatorJoinPlugin processes the new grid before the row-click handler is
					// attached.
					var shape1 = new ShapeGrid(this, x, y, ShapeGrid.x_content_direction.OUT, subtype);
					shapes.Add(shape1);

					if (myws != null && myws.xtype == WorkSheetType.Object_CoreTranslator)
					{
						TranslatorJoinPlugin plugin = getPlugin<TranslatorJoinPlugin>();
						plugin.processShape(shape1);
					}

					shape1.OnRowClick += ShapeGrid_OnRowClick;

					res = shape1;
				}
				else if (subtype == EShapeTypes.SubType.xReceiver ||
						 subtype == EShapeTypes.SubType.xXSLTReceiver ||
						 subtype == EShapeTypes.SubType.xTranslatorJoinKeys ||
						 subtype == EShapeTypes.SubType.xTranslatorJoinResult)
				{
					// Receiver-like and join key or result grids use IN direction and get the same
					// plugin processing in core translator worksheets.
					var shape1 = new ShapeGrid(this, x, y, ShapeGrid.x_content_direction.IN, subtype);
					shapes.Add(shape1);

					if (myws != null && myws.xtype == WorkSheetType.Object_CoreTranslator)
					{
						var plugin = getPlugin<TranslatorJoinPlugin>();
						plugin.processShape(shape1);
					}

					shape1.OnRowClick += ShapeGrid_OnRowClick;

					res = shape1;
				}
				else if (subtype == EShapeTypes.SubType.xDataLookup ||
						 subtype == EShapeTypes.SubType.xRunPanel ||
						 subtype == EShapeTypes.SubType.xInclude ||
						 subtype == EShapeTypes.SubType.xLoopFor ||
						 subtype == EShapeTypes.SubType.xLoopWhile ||
						 subtype == EShapeTypes.SubType.xTranslatorProcessInStream ||
						 subtype == EShapeTypes.SubType.xTranslatorParameter ||
						 subtype == EShapeTypes.SubType.xTranslatorForEach ||
						 subtype == EShapeTypes.SubType.xTranslatorSplitString ||
						 subtype == EShapeTypes.SubType.xTranslatorPreprocessor ||
						 subtype == EShapeTypes.SubType.xTranslatorJoin ||
						 subtype == EShapeTypes.SubType.xXSLTDBLookup ||
						 subtype == EShapeTypes.SubType.xXSLTDBLookup_SQL ||
						 subtype == EShapeTypes.SubType.xTranslatorXSDValidation ||
						 subtype == EShapeTypes.SubType.xExtractReceiver)
				{
					// The handler is attached before the shape is added, and RestoreToDefaultState
					// runs only after the shape is in the list.
					var shape1 = new ShapeGridLookup(this, x, y, subtype);
					shape1.OnRowClick += ShapeGridLookup_OnRowClick;
					shapes.Add(shape1);

					res = shape1;

					shape1.RestoreToDefaultState();
				}
				else if (subtype == EShapeTypes.SubType.xIncludeInterfaceIn)
				{
					// This branch and the next three grid branches add and wire the shape but
					// leave res unset. For these subtypes the method returns null, and the shape
					// is neither marked as a library item nor attached to a container.
					var shape1 = new ShapeGrid(this, x, y, ShapeGrid.x_content_direction.IN, subtype);
					shape1.OnRowClick += ShapeGrid_OnRowClick;
					shapes.Add(shape1);
				}
				else if (subtype == EShapeTypes.SubType.xIncludeInterfaceOut)
				{
					var shape1 = new ShapeGrid(this, x, y, ShapeGrid.x_content_direction.OUT, subtype);
					shape1.OnRowClick += ShapeGrid_OnRowClick;
					shapes.Add(shape1);
				}
				else if (subtype == EShapeTypes.SubType.xXSLTExternalParams)
				{
					var shape1 = new ShapeGrid(this, x, y, ShapeGrid.x_content_direction.OUT, subtype);
					shapes.Add(shape1);

					shape1.OnRowClick += ShapeGrid_OnRowClick;
				}
				else if (subtype == EShapeTypes.SubType.xXSLTGeneralParams)
				{
					var shape1 = new ShapeGrid(this, x, y, ShapeGrid.x_content_direction.OUT, subtype);
					shapes.Add(shape1);

					shape1.OnRowClick += ShapeGrid_OnRowClick;
				}
				else if (subtype == EShapeTypes.SubType.xGlobalVarsSource || subtype == EShapeTypes.SubType.xInParams)
				{
					var shape1 = new ShapeGrid(this, x, y, ShapeGrid.x_content_direction.OUT, subtype);
					shapes.Add(shape1);
					shape1.OnRowClick += ShapeGrid_OnRowClick;

					res = shape1;
				}
				else if (subtype == EShapeTypes.SubType.xOutParams)
				{
					var shape1 = new ShapeGrid(this, x, y, ShapeGrid.x_content_direction.IN, subtype);
					shapes.Add(shape1);
					shape1.OnRowClick += ShapeGrid_OnRowClick;

					res = shape1;
				}
				else if (subtype == EShapeTypes.SubType.xStreamingOutput)
				{
					var shape1 = new ShapeGrid(this, x, y, ShapeGrid.x_content_direction.IN, subtype);
					shapes.Add(shape1);
					shape1.OnRowClick += ShapeGrid_OnRowClick;

					res = shape1;
				}
			}
			else
			if (type == EShapeTypes.Type.MSG_EXCHANGES)
			{
				// Message exchange shapes also take single focus after being added.
				var shape1 = new ShapeGridLookup(this, x, y, subtype);
				shape1.OnRowClick += ShapeGridLookup_OnRowClick;
				shapes.Add(shape1);

				FocusSingleShape(shape1, true);
				res = shape1;
			}
			else if (type == EShapeTypes.Type.TRANSLATOR_OBJS)
			{
				if (subtype == EShapeTypes.SubType.xFxConst)
				{
					res = new ShapeConstant(this, x, y);
					shapes.Add(res);
				}
				else if (subtype == EShapeTypes.SubType.xFxExpression)
				{
					// A data-filter worksheet gets the simple expression shape; any other
					// worksheet, or a null worksheet, gets the full ShapeExpression.
					res = myws == null || myws.xtype != WorkSheetType.Object_CoreTranslator_DataFilter ? new ShapeExpression(this, x, y) : new ShapeSimpleExpression(this, x, y);
					shapes.Add(res);
				}
				else if (subtype == EShapeTypes.SubType.xDbCommit || subtype == EShapeTypes.SubType.xDbRollback)
				{
					res = new ShapeSimpleExpression(this, x, y, subtype);
					shapes.Add(res);
				}
				else if (subtype == EShapeTypes.SubType.xFxSpecial)
				{
					// A special Fx shape needs the library item it came from; without one nothing
					// is created and null is returned. For titles registered as singletons, a
					// second ShapeSpecial with the same title is refused.
					if (originalFxItem != null)
					{
						//--------------- Check the shape uniqueness condition ------------------------------
						bool addShape = true;
						if (ShapeSpecial.ListOfFormatSpecificShapes.Instance.IsSingletonShape(originalFxItem.title))
							foreach (var sh in shapes)
								if (sh is ShapeSpecial && (sh as ShapeSpecial).title == originalFxItem.title)
								{
									addShape = false;
									break;
								}
						//--------------- Check the shape uniqueness condition ------------------------------

						if (addShape)
						{
							res = new ShapeSpecial(this, x, y, originalFxItem.title, EShapeTypes.SubType.xFxSpecial);
							shapes.Add(res);
						}
					}
				}
				else if (
					subtype == EShapeTypes.SubType.xDataQuery ||
					subtype == EShapeTypes.SubType.xTranslatorInclude ||
					subtype == EShapeTypes.SubType.xPythonLookup ||
					subtype == EShapeTypes.SubType.xFileMashup
					)
				{
					// The title is chosen in order: fixed names for Python lookup and file mashup,
					// then the library item's title, then the registered type title.
					string title = subtype == EShapeTypes.SubType.xPythonLookup ? "PyLookup" : (subtype == EShapeTypes.SubType.xFileMashup ? "FileMashup" : (originalFxItem != null ? originalFxItem.title : EShapeTypes.GetTypeInfo(subtype).Title));

					var specialShape = new ShapeSpecial(this, x, y, title, subtype);

					shapes.Add(specialShape);
					res = specialShape;
				}
				else if (subtype == EShapeTypes.SubType.xTranslatorShellCommand)
				{
					var specialShape = new ShapeSpecial(this, x, y, EShapeTypes.GetTypeInfo(subtype).Title, subtype);
					shapes.Add(specialShape);
					res = specialShape;
				}
				else if (subtype == EShapeTypes.SubType.xTranslatorStatus ||
						 subtype == EShapeTypes.SubType.xTranslatorWarning ||
						 subtype == EShapeTypes.SubType.xLoopWait ||
						 subtype == EShapeTypes.SubType.xLoopContinue ||
						 subtype == EShapeTypes.SubType.xLoopBreak ||
						 subtype == EShapeTypes.SubType.xTranslatorEvaluate)
				{
					res = new ShapeExpressionStatus(this, x, y, subtype);
					shapes.Add(res);
				}
				else if (subtype == EShapeTypes.SubType.xTranslatorEditcheck)
				{
					res = new ShapeEditCheck(this, x, y);
					shapes.Add(res);
				}
				else if (subtype == EShapeTypes.SubType.xFxRaiseException)
				{
					res = new ShapeRaiseException(this, x, y);
					shapes.Add(res);
				}
				else if (subtype == EShapeTypes.SubType.xTranslatorCode)
				{
					res = new ShapeCode(this, x, y);
					shapes.Add(res);
				}
				else if (subtype == EShapeTypes.SubType.xTranslatorConvert)
				{
					res = new ShapeExpressionConvert(this, x, y);
					shapes.Add(res);
				}
				else if (subtype == EShapeTypes.SubType.xTranslatorMessageProcessing)
				{
					var shp = new ShapeWorkflow(this, x, y, subtype, "");
					shapes.Add(shp);
					res = shp;
				}
				else if (subtype == EShapeTypes.SubType.xTranslatorXSLTransform)
				{
					res = new ShapeXslTransform(this, x, y);
					shapes.Add(res);
				}
				else if (subtype == EShapeTypes.SubType.xDataPartition)
				{
					// After creating the partition shape, its inputs are pre-filled from a
					// receiver grid when one exists. With more than one receiver, the first one
					// that cannot be deleted is used. Its panel name looks up the default keys
					// string, which is null when the name is absent.
					res = new ShapeSpecial(this, x, y, "Data Partition", subtype);
					shapes.Add(res);

					if (shapes.Any(s => s.type == EShapeTypes.SubType.xReceiver && s is ShapeGrid))
					{
						var all_receivers = shapes.Where(s => s.type == EShapeTypes.SubType.xReceiver && s is ShapeGrid);
						var receiver_shape = all_receivers.Count() > 1 ? (ShapeGrid)all_receivers.First(s => !s.AllowDelete) : (ShapeGrid)all_receivers.First();

						string keys_str = ZenraRel.PyPartitionKeysDict.GetDefaultedValue(receiver_shape.content.GetPanelName(false) ?? "", null);

						if (!string.IsNullOrEmpty(keys_str))
							if (shapes.Any(s => s.type == EShapeTypes.SubType.xReceiver && s is ShapeGrid))
							{
								// The key substitution reads the receiver chosen above.
								var grid = receiver_shape;

								// Each row maps the name in column 0 to the text in column 1.
								// Whole tokens bounded by start, end, whitespace or '+' are
								// replaced. With keys "A+B", a row A→X gives "X+B". A row for B
								// with empty column 1 removes B and its separators, so "A+B"
								// becomes "A".
								foreach (var tmp_cells in grid.GetSpreadSheetCtrl().GetCellsMatrix(0))
								{
									if (!string.IsNullOrEmpty(tmp_cells[1].Text))
										keys_str = Regex.Replace(keys_str, @"(?<=^|\s|\+)" + tmp_cells[0].Text + @"(?=$|\s|\+)", tmp_cells[1].Text);
									else
										keys_str = Regex.Replace(keys_str, @"(\s|\+)*(?<=^|\s|\+)" + tmp_cells[0].Text + @"(?=$|\s|\+)(\s|\+)*", "");
								}

								// The slots are filled only if some keys survive the substitution;
								// slot 0 gets the fixed expression shown and slot 1 gets the keys
								// string.
								if (!string.IsNullOrEmpty(keys_str))
								{
									(res as ShapeSpecial).InSlotAreasInfo[0].Expression = 4.ToString();
									(res as ShapeSpecial).InSlotAreasInfo[1].Expression = keys_str;
								}
							}
					}
				}
				else if (subtype == EShapeTypes.SubType.xFilterExpression)
				{
					// Only one filter expression may exist per canvas; a second attempt returns
					// null.
					if (shapes.Any(s => s.type == EShapeTypes.SubType.xFilterExpression))
						return null;

					res = new ShapeSimpleExpression(this, x, y, subtype);
					res.title = "Filter Expression";
					shapes.Add(res);
				}
			}

			// Flag and container attachment apply only when a shape was returned, which excludes
			// the grid branches that leave res unset.
			if (res != null) res.IsLibraryItem = isLibraryItem;

			if (container != null && res != null)
				res.AttachToContainer(container);

			// State is saved on every path that reaches here, including those where res is null.
			SaveState();

			// For REST gateway rules, REST client callback rules and data-filter worksheets, the
			// new shape's order display is hidden.
			if (myws != null && (myws.xtype == WorkSheetType.rest_gw_rules || myws.xtype == WorkSheetType.REST_Client_Callback_Rules || myws.xtype == WorkSheetType.Object_CoreTranslator_DataFilter) && res != null)
				res.hideOrder = true;

			Refresh();

			return res;
		}

		//==============================================
		// Check if UID is unique
		//==============================================
		protected bool IsUID_Unique(string uid)
		{
			// This is a linear scan over all shapes, so the cost grows with canvas size.
			foreach (Shape sh in shapes)
				if (sh.UID == uid)
					return false;
			return true;
		}

		//==============================================
		// Generate unique shape title
		//==============================================
		public string GetUniqueTitle(string p, Shape shape_caller)
		{
			// The caller's own title is excluded, so a shape keeping its current name is not
			// reported as a clash.
			List<string> titles = new List<string>();
	
			foreach (Shape sh in shapes)
				if(sh != shape_caller)
					titles.Add(sh.title);

			// Spaces become underscores before any comparison, so "My Query" is checked as
			// "My_Query", and "My_Query_1" is returned if that name is taken.
			p = p.Replace(" ", "_");

			if (!titles.Contains(p))
				return p;

			string tmp = p;
			// A suffix after the last underscore is stripped only when it parses as an integer. If
			// "Q_3" is taken, numbering restarts from "Q_1". "a_b" keeps its whole text and tries
			// "a_b_1".
			if (p.LastIndexOf("_") > -1)
			{
				int num = 0;
				string numS = p.Substring(p.LastIndexOf("_") + 1);
				if (Int32.TryParse(numS, out num))
				{
					tmp = tmp.Substring(0, p.LastIndexOf("_"));
				}
			}
			int currentNum = 1;
			string res = tmp + "_" + currentNum.ToString();

			while (titles.Contains(res))
			{
				currentNum++;
				res = tmp + "_" + currentNum.ToString();
			}
			return res;
		}

		//==============================================
		// Clipboard -> Cut
		//==============================================
		public void Clipboard_Cut()
		{
			// When serialization is disabled, cut does nothing, neither copying nor deleting.
			if (!IsSerializationEnabled)
				return;

			try
			{
				// The size out parameter receives the width and height of the serialized
				// selection. If serialization throws, the delete below is skipped and the error is
				// only reported.
				clipboard.value = _getJsonData(out clipboard.size); // selected objects -> JSON string

				_deleteFocusedObjects(false);
				SaveState();
			}
			catch (Exception ex)
			{
				ex.ReportException();
			}
		}

		//==============================================
		// Clipboard -> Copy
		//==============================================
		public void Clipboard_Copy()
		{
			if (!IsSerializationEnabled)
				return;

			try
			{
				clipboard.value = _getJsonData(out clipboard.size); // selected shapes -> JSON string
			}
			catch (Exception ex)
			{
				ex.ReportException();
			}
		}


		//==============================================
		// Clipboard -> Paste
		//==============================================
		public void Clipboard_Paste(double HorizontalOffset = 0, double VerticalOffset = 0, WS_Clipboard cb = null)
		{
			if (!IsSerializationEnabled)
				return;

			// A clipboard passed by the caller overrides the canvas's own clipboard.
			WS_Clipboard ClipBoard = clipboard;
			if (cb != null) ClipBoard = cb;

			if (ClipBoard.value == "")
				return;

			if (IsLocked)
				return;

			try
			{
				// Parsing happens before the selection is reset, so a parse failure leaves the
				// current selection untouched.
				var object_to_place = _setJsonData(ClipBoard.value);
				
				ResetMultiSelection(); // resetting previous multi selection
				ResetFocusFromAll(); // resetting previous focused object

				if (object_to_place != null)
				{
					var tmpShapes = LoadObjectsFromSerialized(object_to_place, false);

					if (tmpShapes.Count > 0)
					{
						// The offset is computed from selectionZoneTL as it stands after
						// multi-selecting the pasted shapes.
						MuliSelectShapes(tmpShapes);

						// Each shape moves to its position minus this offset, which places the
						// group's top-left at (HorizontalOffset, VerticalOffset + 15). For
						// example, a corner of (300, 200) with offsets (50, 40) gives xO = 250 and
						// yO = 160, moving (300, 200) to (50, 55).
						double xO = selectionZoneTL.X - HorizontalOffset;
						double yO = selectionZoneTL.Y - VerticalOffset;

						List<Shape> containers_only = new List<Shape>();

						// Pasted query and file mashup shapes are renamed to avoid title clashes.
						// A shape is not moved itself when its parent container is already in the
						// move list. Skipping therefore depends on the container appearing earlier
						// in the loaded list.
						foreach (var s in tmpShapes)
						{
							if(s.type == EShapeTypes.SubType.xDataQuery || s.type == EShapeTypes.SubType.xFileMashup)
								s.title = GetUniqueTitle(s.title, s);

							if (s.parentContainer != null && containers_only.Contains(s.parentContainer))
								continue;

							containers_only.Add(s);
						}

						foreach (var s in containers_only)
							s.move(new Point(s.x - xO, s.y - yO + 15));

						// after movement
						CalcSelectionLimits(containers_only, out this.selectionZoneTL, out this.selectionZoneBR);
					}
				}
			}
			catch (Exception ex)
			{
				ex.ReportException();
			}

			// Saving and refreshing run even when the paste threw and was reported, but not after
			// the early returns above.
			SaveState();

			Refresh();
		}

		//==============================================
		// Get the worksheet object
		//==============================================
		WorksheetObject _getWorksheetObject(out Size selection_size, bool SerializeAll = false)
		{
			var tmp_worksheet_object = new WorksheetObject();

			try
			{
				var allShapesIDs = new List<string>();
				var shapes2 = new List<Shape>();

				var shapesToReturn = new SerializationObjectsList();

				// Slot panels are never serialized, and ordering by UID gives a stable shape order
				// for the same set.
				var processedShapeList = shapes.Where(o => !(o is ShapeSlotPanel)).OrderBy(o=>o.UID).ToList();

				foreach (var o in processedShapeList)
				{
					// Unless SerializeAll is set, only focused shapes are included, which is what
					// copy and cut rely on.
					if (!SerializeAll && !o.InFocus)
						continue;

					var serializationInfo = new CustomSerializationInfo();
					o.GetObjectData(serializationInfo);

					shapes2.Add(o);
					allShapesIDs.Add(o.UID);
					shapesToReturn.Add(serializationInfo);
				}

				tmp_worksheet_object.shapes = shapesToReturn;

				Point selZoneTL;
				Point selZoneBR;

				CalcSelectionLimits(shapes2, out selZoneTL, out selZoneBR);
				selection_size = new Size(selZoneBR.X - selZoneTL.X, selZoneBR.Y - selZoneTL.Y);
				
				if (PinDataObjects)
				{
					tmp_worksheet_object.isPinned = PinDataObjects;
					tmp_worksheet_object.pinnedDestination = new Rect(_pin_origsize_destination.X, _pin_origsize_destination.Y, _pin_origsize_destination.Width, _pin_origsize_destination.Height);
					tmp_worksheet_object.pinnedSource = new Rect(_pin_origsize_source.X, _pin_origsize_source.Y, _pin_origsize_source.Width, _pin_origsize_source.Height);
				}

				if (IsDisabled)
					tmp_worksheet_object.isDisabled = true;

				if (PythonBased)
					tmp_worksheet_object.PythonBased = true;
				
				var connection_info = new SerializationObjectsList();
				// Connections touching a slot panel are dropped. A connection is kept only when
				// both of its ends were serialized, so copying part of a diagram drops connections
				// that would dangle.
				var processedConnectionsList = conns.Where(o => !(o.fromObj is ShapeSlotPanel) && !(o.toObj is ShapeSlotPanel)).OrderBy(o => o.fromObj.UID) .ToList();

				foreach (var conn in processedConnectionsList)
				{
					if (allShapesIDs.Contains(conn.fromObj.UID)
						&& allShapesIDs.Contains(conn.toObj.UID)
						)
					{
						var serializedConnection = new serialized_connection(conn);
						var serializationInfo = new CustomSerializationInfo();
						serializedConnection.GetObjectData(serializationInfo);

						connection_info.Add(serializationInfo);
					}
				}
				tmp_worksheet_object.connections = connection_info;

				// The container size and the connection visibility flags are written only when a
				// draw container exists.
				if (drawContainer != null)
				{
					tmp_worksheet_object.mainContainerSize = new Size(drawContainer.w, drawContainer.h);

					tmp_worksheet_object.ShowActiveConnections = ShowActiveConnections;
					tmp_worksheet_object.ShowInactiveConnections = ShowInactiveConnections;
				}

				if (myws != null)
				{
					// Properties and the main data store are copied into new dictionaries, so
					// later changes to the worksheet's dictionaries do not alter this snapshot.
					tmp_worksheet_object.WorkSheetProperties = new Dictionary<string, string>(myws.WorkSheetProperties);
					tmp_worksheet_object.WorkSheetPattern = myws.WorkSheetPattern;
					tmp_worksheet_object.UID = myws.UID;

					if (myws.mainDataStore != null)
						tmp_worksheet_object.mainDataStore = new Dictionary<string, string>(myws.mainDataStore);

					tmp_worksheet_object.Warnings = myws.Warnings;
				}
			}
			catch (Exception ex)
			{
				// The size is reset to empty before the exception is rethrown to the caller.
				selection_size = new Size();

				throw ex;
			}

			return tmp_worksheet_object;
		}

		/// <summary>
		/// This overload serializes an already built WorksheetObject; an exception is rethrown
		/// rather than returned as an empty string.
		/// </summary>
		public string _getJsonData(WorksheetObject full_info)
		{
			string result = "";

			try
			{
				result = WorksheetSerializer.Serialize(full_info);
			}
			catch (Exception ex)
			{
				result = "";

				throw ex;
			}

			return result;
		}

		//==============================================
		// Get the Json string
		//==============================================
		public string _getJsonData(out Size selection_size, bool SerializeAll = false)
		{
			string result = "";

			try
			{
				// The worksheet object is built first; with SerializeAll true, every non-panel
				// shape is included regardless of focus.
				var info = _getWorksheetObject(out selection_size, SerializeAll);

				result = WorksheetSerializer.Serialize(info);
			}
			catch (Exception ex)
			{
				result = "";
				selection_size = new Size();

				throw ex;
			}

			return result;
		}
	}
}
