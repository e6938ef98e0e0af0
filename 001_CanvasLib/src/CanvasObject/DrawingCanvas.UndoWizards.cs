/*
 * Implements the canvas's undo/redo history, restoring saved worksheet snapshots, wizard
 * forwarding and script-editor intellisense. SaveState records snapshots from _getWorksheetObject
 * in _undoredo_list, with _undoredo_currIdx pointing at the entry on screen. Undo and Redo step
 * that index and hand the chosen snapshot to RestoreFromState. RestoreFromState clears the canvas,
 * copies worksheet-level settings into myws and rebuilds shapes through LoadObjectsFromSerialized.
 * SetScriptGasket decides whether intellisense and validation apply, fills the gasket through
 * AppendIntellisenseDataToGasket, and passes it to script_bar.
 */
using CanvasLib.Controls.ScriptBar;
using CanvasLib.DrawingCanvasPlugins;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using System.Xml.Schema;
using SolmeNex.Serialization;
using System.Windows.Controls;
using SolmeNex.Core;
using SolmeNex.Interfaces;
using Microsoft.Win32;
using TaskDialogInterop;
using XSpreadSheet.Grid;

namespace CanvasLib.CanvasObject
{
    public partial class DrawingCanvas : Canvas, IDrawingCanvas
	{
		/// <summary>
		/// Records a snapshot of the current canvas. Example with entries A,B,C,D,E and index 4:
		/// nothing is truncated, the trim leaves C,D,E, and appending F gives C,D,E,F with index 3,
		/// so the history never holds more than four entries. Failures are reported through
		/// Utils.ReportException and not rethrown.
		/// </summary>
		public void SaveState()
		{
			if (!IsSerializationEnabled) return;
			try
			{
				Size mainContainerSize = new Size();
				WorksheetObject cur_s = _getWorksheetObject(out mainContainerSize, true);

				// The snapshot is compared with == against the last entry of the list, not the
				// entry at the current index, and an equal snapshot records nothing.
				if (_undoredo_list.Count > 0)
				{
					if (_undoredo_list[_undoredo_list.Count - 1] == cur_s)
						return;
				}

				// After an undo, entries past the current index form the redo branch. Recording a
				// new state discards them, so Redo has nothing left to step to.
				if (_undoredo_currIdx < _undoredo_list.Count - 1)
					_undoredo_list.RemoveRange(_undoredo_currIdx + 1, _undoredo_list.Count - (_undoredo_currIdx + 1));

				// Trimming runs after the redo branch is cut, so the count includes only entries
				// that stay reachable. Clearing references first lets the old snapshots be
				// collected.
				if (_undoredo_list.Count > 3)
				{
					// очищаем ссылки
					for (int i = 0; i < _undoredo_list.Count - 3; i++) _undoredo_list[i] = null;

					// удаляем
					_undoredo_list.RemoveRange(0, _undoredo_list.Count - 3);
				}

				_undoredo_list.Add(cur_s);
				_undoredo_currIdx = _undoredo_list.Count - 1;
				
				if (OnStateChanged != null)
					OnStateChanged(cur_s, new RoutedEventArgs());
			}
			catch (Exception ex)
			{
				Utils.ReportException(ex);
			}
		}

		/// <summary>
		/// Rebuilds the canvas from a serialized string. Unlike the WorksheetObject overload, it
		/// also restores connection visibility, mainDataStore, PythonBased and IsDisabled, and
		/// raises OnStateChanged with the string as sender. It does not copy Warnings.
		/// </summary>
		public void RestoreFromState(string s, bool clear=true, bool asReadOnly = false)
		{
			if (!IsSerializationEnabled) return;

			try
			{
				// With clear set, every shape is selected and then deleted, so loaded shapes
				// replace the current content instead of being added to it.
				if (clear)
				{
					this.SelectAllShapes();
					this._deleteFocusedObjects(false);
				}

				// The worksheet format is tried first. Only a null result falls back to
				// SerializationDrawAreaInfo, whose result is converted to a WorksheetObject below.
				object j_des = _setJsonData(s);

				if (j_des == null)
					j_des = Utils.Deserialize<SerializationDrawAreaInfo>(s);

				if (j_des == null) return;

				WorksheetObject des = null;
                if (j_des is SerializationDrawAreaInfo)
                {
					des = WorksheetSerializer.ConvertCanvasObject(j_des as SerializationDrawAreaInfo);
				}
                else
                {
					des = j_des as WorksheetObject;
				}
                    

				if (drawContainer != null)
				{
					drawContainer.SetHeight(des.mainContainerSize.Height);
					drawContainer.SetWidth(des.mainContainerSize.Width);
					ShowActiveConnections = des.ShowActiveConnections;
					ShowInactiveConnections = des.ShowInactiveConnections;
				}

				if (myws != null)
				{
					if (des.WorkSheetProperties != null)
					{
						// Values are merged key by key into the existing dictionary. Keys missing
						// from the snapshot stay as they were.
						foreach (var kv in des.WorkSheetProperties)
						{
							myws.WorkSheetProperties.SetKeyValue(kv.Key, kv.Value);
						}
					}

					if (des.mainDataStore != null)
					{
						foreach (var kv in des.mainDataStore)
						{
							if (myws.mainDataStore == null) myws.mainDataStore = new Dictionary<string, string>();
							myws.mainDataStore.SetKeyValue(kv.Key, kv.Value);
						}
					}

					myws.UID = des.UID;
					myws.WorkSheetPattern = des.WorkSheetPattern;


					// A combined PRF_WRF pattern is narrowed by the merged PRFWRF_SWITCH property.
					// "PRF" gives PRF, "WRF" gives WRF, and any other value keeps PRF_WRF. Without
					// that key the pattern stays PRF_WRF.
					if (des.WorkSheetPattern == WorksheetPatterns.PRF_WRF)
					{
						if (myws.WorkSheetProperties != null && myws.WorkSheetProperties.ContainsKey("PRFWRF_SWITCH"))
						{
							if (myws.WorkSheetProperties["PRFWRF_SWITCH"] == "PRF")
							{
								myws.WorkSheetPattern = WorksheetPatterns.PRF;
							}
							else if (myws.WorkSheetProperties["PRFWRF_SWITCH"] == "WRF")
							{
								myws.WorkSheetPattern = WorksheetPatterns.WRF;
							}
							else
								myws.WorkSheetPattern = WorksheetPatterns.PRF_WRF;
						}
					}

				}
				PythonBased = des.PythonBased;

				List <Shape> ret_list=LoadObjectsFromSerialized(des, asReadOnly);

				IsDisabled = des.isDisabled;

				// For a pinned snapshot, the saved source and destination rectangles are stored as
				// the original pin sizes, and PinDataObjects is switched off.
				if(des.isPinned)
				{
					Rect pin_destination = des.pinnedDestination;
					_pin_origsize_destination = des.pinnedDestination;
					Rect pin_source = des.pinnedSource;
					_pin_origsize_source = des.pinnedSource;
					PinDataObjects = false;
				}


				
				if (OnStateChanged != null)
					OnStateChanged(s, new RoutedEventArgs());
			}
			catch (Exception ex)
			{
				Utils.ReportException(ex);
			}
		}

		/// <summary>
		/// Restores from a snapshot object; Undo and Redo use this overload. Compared with the
		/// string overload it also copies Warnings. It leaves connection visibility, mainDataStore,
		/// PythonBased and IsDisabled untouched. A null snapshot does nothing.
		/// </summary>
		public void RestoreFromState(WorksheetObject des, bool clear = true, bool asReadOnly = false)
		{
			if (!IsSerializationEnabled) return;
			if (des == null) return;
			try
			{
				if (clear)
				{
					this.SelectAllShapes();
					this._deleteFocusedObjects(false);
				}

				if (drawContainer != null)
				{
					drawContainer.SetHeight(des.mainContainerSize.Height);
					drawContainer.SetWidth(des.mainContainerSize.Width);
				}
				if (myws != null)
				{
					if (des.WorkSheetProperties != null)
					{
						foreach (var kv in des.WorkSheetProperties)
						{
							myws.WorkSheetProperties.SetKeyValue(kv.Key, kv.Value);
						}
					}

					myws.UID = des.UID;
					myws.WorkSheetPattern = des.WorkSheetPattern;

					if (des.WorkSheetPattern == WorksheetPatterns.PRF_WRF)
					{
						if (myws.WorkSheetProperties != null && myws.WorkSheetProperties.ContainsKey("PRFWRF_SWITCH"))
						{
							if (myws.WorkSheetProperties["PRFWRF_SWITCH"] == "PRF")
							{
								myws.WorkSheetPattern = WorksheetPatterns.PRF;
							}
							else if (myws.WorkSheetProperties["PRFWRF_SWITCH"] == "WRF")
							{
								myws.WorkSheetPattern = WorksheetPatterns.WRF;
							}
							else
								myws.WorkSheetPattern = WorksheetPatterns.PRF_WRF;
						}
					}
					myws.Warnings = des.Warnings;
				}

				List<Shape> ret_list = LoadObjectsFromSerialized(des, asReadOnly);


				if(des.isPinned)
				{
					Rect pin_destination = des.pinnedDestination;
					_pin_origsize_destination = des.pinnedDestination;
					Rect pin_source = des.pinnedSource;
					_pin_origsize_source = des.pinnedSource;
					PinDataObjects = false;
				}


				
				if (OnStateChanged != null)
					OnStateChanged(des, new RoutedEventArgs());
			}
			catch (Exception ex)
			{
				Utils.ReportException(ex);
			}
		}

		/// <summary>
		/// Builds a fresh snapshot of the canvas without adding it to the undo history. The
		/// container size it returns is discarded.
		/// </summary>
		public WorksheetObject GetActualObject()
		{
			Size mainContainerSize = new Size();
			return _getWorksheetObject(out mainContainerSize, true);
		}

		public string GetActualSerializedString()
		{
			return _getJsonData(GetActualObject());
		}


		/// <summary>
		/// Restores the previous entry, with clear defaulting to true, and then moves the index
		/// back. OnStateChanged therefore fires while the index still points at the old entry.
		/// Nothing happens at index 0 or below, or while the canvas is locked.
		/// </summary>
		public void Undo()
		{
			if (_undoredo_currIdx <= 0) return;
			if (IsLocked) return;

			RestoreFromState(_undoredo_list[_undoredo_currIdx - 1]);
			_undoredo_currIdx--;
		}

		public void Redo()
		{
			// An empty history has index -1 and Count - 1 of -1, so this check also stops Redo
			// when nothing was ever saved.
			if (_undoredo_currIdx == _undoredo_list.Count - 1) return;
			if (IsLocked) return;

			RestoreFromState(_undoredo_list[_undoredo_currIdx + 1]);
			_undoredo_currIdx++;
		}


		/// <summary>
		/// Resets the history to index -1, then SaveState makes the current canvas the only entry,
		/// at index 0.
		/// </summary>
		public void Undo_ClearAll()
		{
			_undoredo_list.Clear();
			_undoredo_currIdx = -1;
			SaveState();
		}

		#region Wizards
		/// <summary>
		/// Each wizard method below forwards to SolutionManager and does nothing when it is null.
		/// On translator worksheets this one opens the single-format wizard instead, needs a
		/// non-null shape, and ignores disableSourcePick.
		/// </summary>
		public void ShowTaskFormatsWizard(Shape shape, string title, bool disableSourcePick=false)
		{
			if(SolutionManager!=null)
            {
                if (myws != null && myws.xtype == WorkSheetType.TRANSLATOR)
                {
                    if (shape != null)
                        SolutionManager.ShowSingleFormatWizard(shape, title);
                }
                else
                    SolutionManager.ShowTaskFormatsWizard(shape, title, disableSourcePick);
            }
		}

		public void ShowNewExtensionWizard(Shape shape, Dictionary<string, string> extParam = null)
		{
			if (SolutionManager != null)
				SolutionManager.ShowNewExtensionWizard(shape, extParam);
		}

		public void ShowTranslatorWizard(Shape shape, string title, string settings, bool isChangeFormatDisabled = false)
		{
			if (SolutionManager != null)
				SolutionManager.ShowTranslatorWizard(shape, title, settings, isChangeFormatDisabled);
		}

		public void ShowConnectorWizard(ShapeWorkflow shape)
		{
			if (SolutionManager != null)
				SolutionManager.ShowConnectorWizard(shape);
		}

		public void ShowExchangeProperties(Shape shape)
		{
			if (SolutionManager != null)
				SolutionManager.ShowExchangeProperties(shape);
		}

		public void ShowExportWizard(Shape shapeGrid)
		{
			if (SolutionManager != null)
				SolutionManager.ShowExportWizard(shapeGrid);
		}

		public void ShowWSProperties(Shape shape)
		{
			if (SolutionManager != null)
				SolutionManager.ShowWSProperties(shape);
		}

		public void ShowRTRPreview(Shape shape)
        {
            if (SolutionManager != null)
                SolutionManager.ShowRTRPreview(shape);
        }

		public void ShowCustomizeTaskWindow(Shape shape)
		{
			if (SolutionManager != null)
				SolutionManager.ShowCustomizeTaskWindow(shape);
		}

		/// <summary>
		/// Возможность добавления декоратора XSLT для узлов Workflow целиком (повторяет существующую фичу в DK с редактированием Лейаута для мапов) 
		/// </summary>
		/// <param name="shape"></param>
		/// <param name="name"></param>
		public void AddOverlayForXSLT(Shape shape, string name)
		{
			if (SolutionManager != null)
				if (SolutionManager != null)
					SolutionManager.AddOverlayForXSLT(shape, name);
		}


		public void AddWSToLib(Shape shape)
		{
			if (SolutionManager != null)
				SolutionManager.AddWSToLib(shape);
		}

		/// <summary>
		/// Opens the lookup by raising OnShapeDblClick with the lookup as sender, the same event a
		/// double click on a shape raises.
		/// </summary>
		public void ShowReferenceWorksheet(ShapeGridLookup shapeGrid)
		{
			if (OnShapeDblClick != null)
				OnShapeDblClick(shapeGrid, new Objects.DrawAreaClickEventArgs());
		}
		#endregion Wizards

		/// <summary>
		/// Lists names scripts can reference. Expressions and constants with at least one output
		/// slot give ":title:", grid aliases are added as they are, and a lookup output "Rate" on
		/// shape "Calc" gives ":Calc.Rate:". The result is sorted, and duplicates are kept.
		/// </summary>
		public List<string> CollectScriptVariables()
		{
			List<string> ret = new List<string>();

			foreach (Shape s in this.shapes)
			{
				if(s is ShapeExpression || s is ShapeConstant)
				{
					if (s.outSlotAreas.Count > 0)
						ret.Add(":" + s.title + ":");
				}
				else if (s is ShapeGrid)
				{
					Dictionary<string, int> aliases = (s as ShapeGrid).GetAliases();
					foreach (var a in aliases)
						ret.Add(a.Key);
				}
				else if (s is ShapeGridLookup)
				{
					SortedDictionary<int, string> outvars = (s as ShapeGridLookup).GetOutVars();
					foreach (var a in outvars)
						ret.Add(":" + s.title + "." + a.Value + ":");
				}
				
			}

			ret.Sort();

			return ret;
		}


		public List<string> GetWorkflowVariables()
		{
			List<string> res = new List<string>();

			// Only WRF worksheets expose task variables. Begin, end, event, subprocess and
			// preprocessor nodes are excluded. Task "Load" yields ":TASK_Load_STATUS:",
			// ":TASK_Load_SEVERITYCODE:" and ":TASK_Load_CORRID:".
			if (GetWorksheet().getWorkflowPattern() == WorksheetPatterns.WRF)
			{
                foreach (var cf in this.shapes.Where(s => s is ShapeWorkflow && ((ShapeWorkflow)s).type != EShapeTypes.SubType.xWorkflowBegin && ((ShapeWorkflow)s).type != EShapeTypes.SubType.xWorkflowBegin_Scheduler &&
																				((ShapeWorkflow)s).type != EShapeTypes.SubType.xWorkflowEnd && ((ShapeWorkflow)s).type != EShapeTypes.SubType.xPaceEvent && ((ShapeWorkflow)s).type != EShapeTypes.SubType.xStarEvent &&
																				((ShapeWorkflow)s).type != EShapeTypes.SubType.xPRFSubproccess && ((ShapeWorkflow)s).type != EShapeTypes.SubType.xSubProcess && ((ShapeWorkflow)s).type != EShapeTypes.SubType.xPreprocessor))
				{
					res.Add(":TASK_" + cf.title + "_STATUS:");
					res.Add(":TASK_" + cf.title + "_SEVERITYCODE:");
					res.Add(":TASK_" + cf.title + "_CORRID:");
				}
			}
			return res;
		}



		/// <summary>
		/// Fills the gasket's intellisense lists from the shapes on this canvas. Functions are
		/// always added. Shape-derived variables and data queries are skipped when the owner is a
		/// ShapeConstant, and global variables depend on the worksheet type.
		/// </summary>
		public void AppendIntellisenseDataToGasket(ref ScriptEditorGasket gasket)
		{
			if (myws != null && myws.xtype == WorkSheetType.TRANSLATOR) 	// translator - exposed all vars
			{
				// For a simple expression on a translator, aliases come from the XRWNodename
				// attributes on the child elements of the first node in the task source's
				// "xmlResult" XML. Each distinct value is added once, wrapped as "|name|".
				if (gasket.owner is ShapeSimpleExpression && shapes.Any(s => s.type == EShapeTypes.SubType.xTaskSource))
				{
					Shape tasksource = shapes.First(s => s.type == EShapeTypes.SubType.xTaskSource);
					Dictionary<string, string> settings = WorksheetSerializer.DeserializeObject<Dictionary<string, string>>((tasksource).dataStore.GetDefaultedValue("settings", null), true);

					if (settings != null)
					{
						string res_str = WorksheetSerializer.UnpackString(settings.GetDefaultedValue("xmlResult", ""));

						List<string> arrAliases = new List<string>();

						try
						{
							XDocument xml = XDocument.Parse(res_str);
							var childs = ((XElement)xml.FirstNode).Elements().ToList();

							foreach (XElement child in childs)
								if (child.Attribute("XRWNodename") != null)
								{
									string attr = child.Attribute("XRWNodename").Value;
									if (!arrAliases.Contains(attr))
										arrAliases.Add(attr);
								}
						}
						catch { }

						foreach (string s in arrAliases)
							gasket.IntellisenseAddAlias("|" + s + "|");
					}
				}
			}

			if (!(gasket.owner is ShapeConstant))
			{
				foreach (Shape s in this.shapes)
				{
					// Multi-expression shapes are tested first, so they expose one "title.slot"
					// entry per output slot instead of their bare title. The owner never suggests
					// itself.
					if (s is IShapeMultiExpression)
					{
						if (s != gasket.owner && s.outSlotAreas.Count > 0)
						{
                            foreach (var sl in (s as IShapeMultiExpression).OutSlotAreasInfo)
							{
								gasket.IntellisenseAddVar(s.title + "." + sl.Value.Name);
							}
						}
					}
					else if(s is ShapeExpression || s is ShapeConstant)
					{
						if (s != gasket.owner && s.outSlotAreas.Count > 0)
							gasket.IntellisenseAddVar(s.title);
					}
                    else if (s is ShapeGrid)
                    {
                        Dictionary<string, int> aliases = (s as ShapeGrid).GetAliases();
                        foreach (var a in aliases)
                            gasket.IntellisenseAddAlias(a.Key);
                    }
                    // Выбираем полный список экспортных переменных только для того, чтобы эти переменные добавляли в интеллисенс. 
                    // Получение точного списка для Push4Pull более сложный вопрос (см ShapeGridLookup.GetDefaultOutVars)
                    else if (s is ShapeGridLookup)
                    {
						if (s.type == EShapeTypes.SubType.xTranslatorSplitString)
						{
							continue; //Это делать не стоит
						}
                        else if (s.type == EShapeTypes.SubType.xTranslatorForEach)
                        {
                            SortedDictionary<int, string> outvars = (s as ShapeGridLookup).GetOutVars();

                            foreach (var o in outvars)
                                gasket.IntellisenseAddSlot(":" + o.Value + ":");
                        }
						else
						{
							SortedDictionary<int, string> outvars;
							// For these exchange types the output names come from per-type
							// defaults rather than the shape's own outputs. They are indexed by
							// position.
							if (s.type == EShapeTypes.SubType.xFxMsgExchangeDB 
							||  s.type == EShapeTypes.SubType.xFxMsgExchangeDB_SQL 
							||  s.type == EShapeTypes.SubType.xReciverFxMsgExchangeDB
							|| 	s.type == EShapeTypes.SubType.xExtractReceiver
							)
							{
								List<string> arrOutAliases = null;
								List<string> arrOutNames = null;

								EShapeTypes.SubType s_type = s.type;

								// An extract receiver whose task settings have formId "EagleForm"
								// takes the defaults of xDataLookup instead.
								if (s.type == EShapeTypes.SubType.xExtractReceiver)
								{
									string s_settings;
									if (((ShapeGridLookup)s).TryToGetSettingsFromTask(out s_settings))
									{
										Dictionary<string, string> settings = s_settings.DeserializeObject<Dictionary<string, string>>(true);
										if (settings != null && settings.GetDefaultedValue("formId", null) == "EagleForm")
											s_type = EShapeTypes.SubType.xDataLookup;
									}
								}

								ShapeGridLookup.GetDefaultOutVars(s_type, ref arrOutAliases, ref arrOutNames);

								outvars = new SortedDictionary<int, string>();
								for (int i = 0; i < arrOutAliases.Count; i++)
									outvars.Add(i, arrOutAliases.ElementAt(i));
							}
							else
								outvars = (s as ShapeGridLookup).GetOutVars();

							foreach (var o in outvars) {
								gasket.IntellisenseAddExchangeVar(o.Value, s.title);
							}
						}
                    }
                    else if (s is ShapeSlotPanel)
                    {
                        List<KeyValuePair<string, string>> outvars = (s as ShapeSlotPanel).GetOutVars();

                        foreach (var o in outvars)
                            gasket.IntellisenseAddSlot("@" + o.Key + "@");
                    }

                }

                //add defined data queries
                if (myws != null && myws.IsDataQuery == false && (myws.ParentWorksheet == null || myws.ParentWorksheet.IsDataQuery == false))
				{
					// A null owner uses the general cache. Otherwise the owner's worksheet chooses
					// the XSLT cache when IsXSLT is set.
					Dictionary<string, CustomSerializationInfo> dics = gasket.owner == null ? SolutionManager.DataQueryCache
										: (gasket.owner.ctx as DrawingCanvas).myws.IsXSLT ? SolutionManager.XSLTDataQueryCache : SolutionManager.DataQueryCache;
					foreach (var dq in dics)
                    {
						// Query "Get Rate" with input slots a and b gives key "dq_Get_Rate". pars
						// grows to " a, b,", loses its trailing comma, and becomes "( a, b )". A
						// query without input slots gets "( )".
						string dqKey = "dq_" + dq.Key.Replace(" ", "_");
						string pars = "";
						if (dq.Value.ContainsKey(ShapeSpecial.IN_SLOTS_INFO_DEF))
							((SortedDictionary<int, ShapeSpecial.ShapeSpecialSlotDef>)dq.Value[ShapeSpecial.IN_SLOTS_INFO_DEF]).Values.ToList().ForEach(s => pars += " " + s.name + ",");
						pars = pars.TrimEnd(',');
						pars = "(" + pars + " )";
						string dqInfo = "";
						if (dq.Value.ContainsKey("description"))
							dqInfo += dq.Value["description"] as string;
						if (dq.Value.ContainsKey("defaultSlot"))
                        {
							if (!string.IsNullOrEmpty(dqInfo))
								dqInfo += Environment.NewLine;
							dqInfo += "Default output: " + dq.Value["defaultSlot"];
                        }

						gasket.isvs.Add(new ScriptEditorGasket.IS_info { name = dqKey, text2paste = dqKey + pars, info = dqInfo, format = "string " + dqKey + pars, parametersTemplate=pars, type = "fx" });
					}
				}
			}

			gasket.IntellisenseAddFunctions();

			if (this.myws != null)
			{
				// Common globals go to mapper, extension and application-project worksheets.
				// Python globals go to Python worksheets only when that worksheet's canvas is
				// PythonBased.
				if (this.myws.xtype == WorkSheetType.CrossMapper || this.myws.xtype == WorkSheetType.CrossMapperTable || 
						this.myws.xtype == WorkSheetType.Extension || this.myws.xtype == WorkSheetType.ApplicationProject)
					gasket.IntellisenseAddCommonGlobalVars();
				else if (this.myws.xtype == WorkSheetType.Python && ((DrawingCanvas)this.myws.GetDrawingCanvasAsObject()).PythonBased)
					gasket.IntellisenseAddPythonGlobalVars();
			}
		}


		public void UpdateScriptGasketValue(string newValue)
		{
			script_bar.UpdateScriptText(newValue);
		}

		public void UpdateScriptGasketRowAndCol(int row, int col)
		{
			script_bar.UpdateScriptRowAndCol(row, col);
		}

		/// <summary>
		/// Intellisense data is gathered only for gaskets with an owner. For a grid cell, an
		/// explicit false on the "Expression" cell of row slotIdx disables it. Otherwise a false on
		/// the focused column disables it, and a cell value of true does not override that.
		/// </summary>
		public void SetScriptGasket(ScriptEditorGasket gasket)
		{
			bool canIntellisenseData = true;

			if (gasket.owner != null)
			{
				if (gasket.owner is ShapeGrid)
				{
					ShapeGrid cell = (ShapeGrid)gasket.owner;
					bool? attr_intellisanse = cell.GetSpreadSheetCtrl().SpreadSheet.MetricCells.GetIntellisenseEnabled(gasket.slotIdx, cell.GetSpreadSheetCtrl().SpreadSheet.GetColIdxByName("Expression"));
					if (attr_intellisanse != null && attr_intellisanse == false)
						canIntellisenseData = false;
					else if (cell.GetSpreadSheetCtrl().SpreadSheet.MetricCols.GetIntellisenseEnabled(cell.GetSpreadSheetCtrl().SpreadSheet.FocusPoint.column) == false)
						canIntellisenseData = false;
				}
				if (canIntellisenseData)
					AppendIntellisenseDataToGasket(ref gasket);
			}

			// Without intellisense data or a worksheet, validation stays WarningAndError with
			// StarCalc validation off. Otherwise StarCalc validation is on only when the
			// worksheet's type is ErrorOnly.
			bool starCalcValidationAllowableAndEnabled = false;
			SolmeNex.Core.ErrorsManager.ValidationTypes valType = SolmeNex.Core.ErrorsManager.ValidationTypes.WarningAndError;
			if (canIntellisenseData && GetWorksheet() != null)
			{
				valType = GetWorksheet().GetValidationType();
				starCalcValidationAllowableAndEnabled = valType == SolmeNex.Core.ErrorsManager.ValidationTypes.ErrorOnly;
			}
			gasket.isStarCalcValidationEnabled = canIntellisenseData & starCalcValidationAllowableAndEnabled;
			gasket.validationType = valType;
			script_bar.SetGasket(gasket);
		}

		/// <summary>
		/// Recomputes connections from expressions, for all shapes by default. Grids and lookups
		/// refresh through their content, and every other shape goes through
		/// SetConnectionsByExpression.
		/// </summary>
		public void ResetAllConnections(List<Shape> shapes=null)
		{
			if (shapes == null)
				shapes = this.shapes;

			foreach (Shape shape in shapes)
				if (shape is ShapeGrid)
					(shape as ShapeGrid).content.RefreshConnectionsByExpression();
				else if (shape is ShapeGridLookup)
					(shape as ShapeGridLookup).content.RefreshConnectionsByExpression();
				else
					SetConnectionsByExpression(shape);
		}
	}
}
