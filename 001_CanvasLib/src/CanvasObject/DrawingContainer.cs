/*
 * Hosts a fixed-size WPF canvas that layers a frame rectangle, a grid background canvas, a drawing
 * canvas and a floating tip, and alignObjects repositions all of them whenever an accepted width
 * or height is set. Drag-and-drop events are routed to the drawing canvas. An FxItem payload
 * forwards the pointer for previewing and adds a shape on drop. A dictionary payload either writes
 * a generated data-query call into an editable receiver slot under the pointer or adds a new shape
 * configured from the dictionary's entries. Pasting resets the scale transform, grows the
 * container in 50-pixel steps until the clipboard content fits, then reapplies the stored scale.
 * FxItem carries the type, subtype, title and source that a drop turns into a shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CanvasLib.CanvasObject
{
  /// <summary>
  /// Control that represents a drawing container for a given worksheet. It's an intermediate
  /// layer between a <see cref="DrawingCanvas"/> and the parent <see cref="WS_Interface.CanvasEditor{T}"/> control.
  /// </summary>
  public class DrawingContainer : Canvas, DragNDrop<FxItem>.IThumbnailDropSpot
  {
    #region fields
    /// <summary>
    /// Drawing control (canvas) that is the actual entity where the shapes are being drawn.
    /// </summary>
    public DrawingCanvas draw_control;

    /// <summary>
    /// Canvas that encapsulates the background grid.
    /// </summary>
    protected Canvas draw_bg;

    /// <summary>
    /// Rectangle that represents the container boundaries.
    /// </summary>
    protected Rectangle frame;

    /// <summary>
    /// Container's width in pixels.
    /// </summary>
    public double w = 5000;

    /// <summary>
    /// Container's height in pixels.
    /// </summary>
    public double h = 5000;

    /// <summary>
    /// Margin surrounding the draw control area (inside the frame element).
    /// </summary>
    protected double margin = 1;
    /// <summary>
    /// Padding between container and frame.
    /// </summary>
    protected double padding = 1;

    /// <summary>
    /// Current scale.
    /// </summary>
    public double scale = 1;

    /// <summary>
    /// Floating add expression tip on DataQuery drag-n-drop.
    /// </summary>
    private TextBlock floatingTip = new TextBlock { Visibility = System.Windows.Visibility.Collapsed };

    #endregion

    #region constructors

    /// <summary>
    /// Default constructor.
    /// </summary>
    public DrawingContainer()
    {
      // alignObjects reads Width and Height rather than w and h, so these must be set before it
      // runs at the end of the constructor.
      Width = w;
      Height = h;

      frame = new Rectangle();
      frame.StrokeThickness = 0;
      frame.Stroke = new SolidColorBrush(Color.FromArgb(255, 138, 138, 138));
      frame.Fill = new SolidColorBrush(Color.FromArgb(255, 242, 242, 242));
      // The order of Children.Add sets the stacking order: frame at the bottom, then the grid,
      // then the drawing canvas, with the tip on top so it stays visible over shapes.
      Children.Add(frame);

      draw_bg = new Canvas();
      draw_bg.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
      Children.Add(draw_bg);

      draw_control = new DrawingCanvas();
      // This back reference lets the drawing canvas reach the container hosting it.
      draw_control.drawContainer = this;
      Children.Add(draw_control);
      Children.Add(floatingTip);

      // Without AllowDrop, WPF raises none of the three drag events subscribed below.
      AllowDrop = true;
      Drop += DrawingContainer_Drop;
      DragOver += DrawingContainer_DragOver;
      DragLeave += DrawingContainer_DragLeave;

      alignObjects();
    }

    #endregion

    #region events...

    /// <summary>
    /// Leaving the container ends the drawing canvas's drag preview, the same call Drop makes
    /// first.
    /// </summary>
    private void DrawingContainer_DragLeave(object sender, DragEventArgs e)
    {
      draw_control.drawRoot_MouseDragEnd();
    }

    private void DrawingContainer_DragOver(object sender, DragEventArgs e)
    {
      // The tip is hidden at the start of every DragOver, so it stays visible only while each move
      // lands on a matching slot.
      floatingTip.Visibility = System.Windows.Visibility.Collapsed;

      object fxItem = e.Data.GetData(typeof(FxItem));
      if (fxItem != null)
      {
        // Coordinates are taken relative to draw_control, where the shapes live, not relative to
        // this container; by default the two differ by padding plus margin, which is 2 px.
        double startx = e.GetPosition(draw_control).X;
        double starty = e.GetPosition(draw_control).Y;
        draw_control.drawRoot_MouseDragOver(fxItem, startx, starty);
      }
      else if (e.Data.GetData(typeof(Dictionary<string, object>)) != null)
      {
        Dictionary<string, object> info = e.Data.GetData(typeof(Dictionary<string, object>)) as Dictionary<string, object>;
        if (info != null)
        {
          // The dictionary must contain "type"; the indexer throws if the key is absent.
          string type = info["type"].ToString();
          if (type == "DATAQUERY" || type == "XSLTDATAQUERY")
          {
            double startx = e.GetPosition(draw_control).X;
            double starty = e.GetPosition(draw_control).Y;

            // Every shape is checked, so if several overlapping receivers match, the last one sets
            // the tip position.
            foreach (Shape s in draw_control.shapes as List<Shape>)
            {
              // Only the three receiver subtypes qualify, and only when the pointer is inside the
              // shape's full bounds and the shape is editable.
              if ((s.type == EShapeTypes.SubType.xReceiver || s.type == EShapeTypes.SubType.xXSLTReceiver || s.type == EShapeTypes.SubType.xReciverFxMsgExchangeDB)
                && s.ContainsFull(startx, starty)
                && !s.IsReadOnly)
              {
                // The probe x is shifted one pixel right. Receivers that are not ShapeGrid are
                // treated as ShapeGridLookup, whose input grid comes from GetInSpreadSheetCtrl;
                // editability is checked in column 1 of the slot row.
                int slotIdx = s is ShapeGrid ? ((ShapeGrid)s).GetInSlotIdx(startx + 1, starty) : ((ShapeGridLookup)s).GetInSlotIdx(startx + 1, starty);
                bool isEnabled = s is ShapeGrid ? ((ShapeGrid)s).GetSpreadSheetCtrl().SpreadSheet.IsCellEditEnabled(slotIdx, 1) : ((ShapeGridLookup)s).GetInSpreadSheetCtrl().SpreadSheet.IsCellEditEnabled(slotIdx, 1);
                if (slotIdx != -1 && isEnabled)
                {
                  string dataPath = (string)info["path"];
                  // Paths starting with "IWS." in any letter case are kept as they are. Others go
                  // through Path2Absolute, so the comparison against the cached "path" values uses
                  // that form.
                  if (!dataPath.ToUpper().StartsWith("IWS."))
                    dataPath = draw_control.SolutionManager.Path2Absolute((string)info["path"]);

                  // The tip appears only when the query is already in the data-query cache or the
                  // XSLT cache, which is the same lookup Drop uses to build the expression.
                  if (draw_control.SolutionManager.DataQueryCache.Values.Any(i => ((Dictionary<string, object>)i)["path"].Equals(dataPath))
                    || draw_control.SolutionManager.XSLTDataQueryCache.Values.Any(i => ((Dictionary<string, object>)i)["path"].Equals(dataPath)))
                  {
                    floatingTip.Visibility = System.Windows.Visibility.Visible;
                    floatingTip.Text = "Drop here to create an expression";
                    // The margin is in container coordinates while startx and starty are relative
                    // to draw_control, so the tip sits 20 px below a point 2 px up and left of the
                    // pointer.
                    floatingTip.Margin = new System.Windows.Thickness(startx, starty + 20, 0, 0);
                  }
                }
              }
            }
          }
        }
      }
      else
      {
        // Any other payload type is refused by reporting no drop effect.
        e.Effects = DragDropEffects.None;
      }
    }

    private void DrawingContainer_Drop(object sender, DragEventArgs e)
    {
      // The tip and preview are cleared before any branch, so the early returns below leave
      // nothing on screen.
      floatingTip.Visibility = System.Windows.Visibility.Collapsed;
      draw_control.drawRoot_MouseDragEnd();
      FxItem fxItem = e.Data.GetData(typeof(FxItem)) as FxItem;
      if (fxItem == null)
      {
        if (e.Data.GetData(typeof(Dictionary<string, object>)) != null)
        {
          Dictionary<string, object> info;
          try
          {
            // AddWSFromLib turns the raw payload into the info dictionary; a null result ends the
            // drop silently.
            info = draw_control.SolutionManager.AddWSFromLib(e.Data.GetData(typeof(Dictionary<string, object>)));
            if (info == null) return;
          }
          catch
          {
            // Any exception from AddWSFromLib shows an error dialog and abandons the drop without
            // adding a shape.
            TaskDialogInterop.TaskDialogOptions taskdlgoption = new TaskDialogInterop.TaskDialogOptions
            {
              MainIcon = TaskDialogInterop.VistaTaskDialogIcon.Error,
              Title = "Error",
              Owner = SolmeNex.Core.Utils.ActiveWindow,
              Content = SolmeNex.Core.ErrorInfo.getInstance().GetErrorMessage(69),
              CustomButtons = new string[] { "&OK" }
            };
            TaskDialogInterop.TaskDialog.Show(taskdlgoption);
            return;
          }

          if (info != null)
          {
            double xpos = e.GetPosition(draw_control).X;
            double ypos = e.GetPosition(draw_control).Y;

            try
            {
              // A data-query item first tries to attach to a receiver under the pointer; when it
              // finds one, the method returns without creating a shape.
              if ((EShapeTypes.SubType)info["subtype"] == EShapeTypes.SubType.xDataQuery)
              {
                string dataPath = (string)info["path"];
                if (!dataPath.ToUpper().StartsWith("IWS."))
                  dataPath = draw_control.SolutionManager.Path2Absolute((string)info["path"]);

                // The data-query cache is searched first, then the XSLT cache. If the path is in
                // neither, control falls through to adding a new shape.
                var custInfo = draw_control.SolutionManager.DataQueryCache.Values.FirstOrDefault(i => ((Dictionary<string, object>)i)["path"].Equals(dataPath));
                if (custInfo == null) custInfo = draw_control.SolutionManager.XSLTDataQueryCache.Values.FirstOrDefault(i => ((Dictionary<string, object>)i)["path"].Equals(dataPath));
                if (custInfo != null)
                {
                  foreach (Shape s in draw_control.shapes as List<Shape>)
                  {
                    if ((s.type == EShapeTypes.SubType.xReceiver || s.type == EShapeTypes.SubType.xReciverFxMsgExchangeDB || s.type == EShapeTypes.SubType.xXSLTReceiver)
                      && s.ContainsFull(xpos, ypos)
                      && !s.IsReadOnly)
                    {
                      // For a query named "Sales Report" with input slots a and b, the result is
                      // "dq_Sales_Report( a, b )". With no input slots it is "dq_Sales_Report( )".
                      string pivotExpr = "dq_" + ((string)custInfo["name"]).Replace(" ", "_") + "(";
                      // Slot names follow the integer key order of the SortedDictionary.
                      var inSlots = ((SortedDictionary<int, ShapeSpecial.ShapeSpecialSlotDef>)custInfo[ShapeSpecial.IN_SLOTS_INFO_DEF]).Values;
                      for (int _si = 0; _si < inSlots.Count; _si++)
                      {
                        pivotExpr += " " + inSlots.ElementAt(_si).name;
                        if (_si != inSlots.Count - 1) pivotExpr += ",";
                      }
                      pivotExpr += " )";

                      if (s.type == EShapeTypes.SubType.xReceiver || s.type == EShapeTypes.SubType.xXSLTReceiver)
                      {
                        // The probe uses the shape's left edge plus one pixel instead of the
                        // pointer x, so only the row at ypos decides the slot.
                        int slotIdx = ((ShapeGrid)s).GetInSlotIdx(s.x + 1, ypos);

                        if (slotIdx != -1 &&
                          ((ShapeGrid)s).GetSpreadSheetCtrl().SpreadSheet.IsCellEditEnabled(slotIdx, 1))
                        {
                          // Cells 0 and 1 of the slot supply the name and description shown in the
                          // confirmation.
                          string pivotSlotName = ((ShapeGrid)s).GetSpreadSheetCtrl().SpreadSheet.GetCellFromMatrix(0, slotIdx).Text;
                          string pivotDesc = ((ShapeGrid)s).GetSpreadSheetCtrl().SpreadSheet.GetCellFromMatrix(1, slotIdx).Text;

                          // If either cell is empty, the expression is written without asking.
                          // Otherwise it is written only when the user answers Yes to the
                          // formatted message.
                          if (string.IsNullOrEmpty(pivotDesc) || string.IsNullOrEmpty(pivotSlotName)
                            || MessageBox.Show(string.Format(SolmeNex.Core.ErrorInfo.getInstance().GetErrorMessage(15), pivotSlotName, pivotDesc, pivotExpr),
                                "", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) ((ShapeGrid)s).SetExpression(pivotExpr, slotIdx);
                        }
                      }
                      else if (s.type == EShapeTypes.SubType.xReciverFxMsgExchangeDB)
                      {
                        int slotIdx = ((ShapeGridLookup)s).GetInSlotIdx(s.x + 1, ypos);

                        if (slotIdx != -1 &&
                          ((ShapeGridLookup)s).GetInSpreadSheetCtrl().SpreadSheet.IsCellEditEnabled(slotIdx, 1))
                        {
                          string pivotSlotName = ((ShapeGridLookup)s).GetInSpreadSheetCtrl().SpreadSheet.GetCellFromMatrix(0, slotIdx).Text;
                          string pivotDesc = ((ShapeGridLookup)s).GetInSpreadSheetCtrl().SpreadSheet.GetCellFromMatrix(1, slotIdx).Text;

                          if (string.IsNullOrEmpty(pivotDesc) || string.IsNullOrEmpty(pivotSlotName)
                            || MessageBox.Show(string.Format(SolmeNex.Core.ErrorInfo.getInstance().GetErrorMessage(15), pivotSlotName, pivotDesc, pivotExpr),
                                "", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) ((ShapeGridLookup)s).SetExpression(pivotExpr, slotIdx);
                        }
                      }


                      // The method returns after the first qualifying receiver, even when the slot
                      // was not editable or the user declined, so no new shape is created over a
                      // receiver.
                      return;
                    }
                  }
                }
              }
            }
            catch (Exception ex)
            {
              // Errors in the slot path are reported, and control then continues to add a new
              // shape.
              SolmeNex.Core.Utils.ReportException(ex);
            }

            // Positions are clamped to at least 15 px; a drop at (4, 200) places the shape at (15,
            // 200).
            if (xpos < 15) xpos = 15;
            if (ypos < 15) ypos = 15;
            Point pos = new Point(xpos, ypos);

            // isLibraryItem defaults to false when the dictionary has no such key.
            bool isLibraryItem = false;
            if (info != null && info.ContainsKey("isLibraryItem"))
            {
              isLibraryItem = (bool)info["isLibraryItem"];
            }
            // fxItem is always null in this branch.
            Shape s1 = draw_control.AddShape((EShapeTypes.Type)info["type"], (EShapeTypes.SubType)info["subtype"], pos, isLibraryItem, fxItem);
            // A null shape ends the drop without a refresh.
            if (s1 == null) return;

            s1.title = info["name"] as string;
            if (s1 is ShapeWorkflow)
            {
              // For a library task with path "lib/calc.xml", Source becomes
              // "/ejmtsk/calc/calc.xml"; ext holds the whole file name, not just the extension.
              if (s1.type == EShapeTypes.SubType.xTask && isLibraryItem)
              {
                if (!string.IsNullOrEmpty(info["path"] as string))
                {
                  string fileName = System.IO.Path.GetFileNameWithoutExtension(info["path"] as string);
                  string ext = System.IO.Path.GetFileName(info["path"] as string);
                  (s1 as ShapeWorkflow).Source = @"/ejmtsk/" + fileName + @"/" + ext;
                }

                // These two checks run only when Source is still empty, which means an empty path.
                // Stream then falls back to "stream" if present, otherwise to the item name.
                if (string.IsNullOrEmpty((s1 as ShapeWorkflow).Stream) && string.IsNullOrEmpty((s1 as ShapeWorkflow).Source) && !info.Keys.Contains("stream"))
                {
                  (s1 as ShapeWorkflow).Stream = info["name"] as string;
                }

                if (string.IsNullOrEmpty((s1 as ShapeWorkflow).Stream) && string.IsNullOrEmpty((s1 as ShapeWorkflow).Source) && info.Keys.Contains("stream"))
                {
                  (s1 as ShapeWorkflow).Stream = info["stream"] as string;
                }

                // wsProperties is stored in dataStore in its string form.
                if (info.Keys.Contains("wsProperties"))
                {
                  s1.dataStore["wsProperties"] = info["wsProperties"].ToString();
                }
              }
              else
              {
                (s1 as ShapeWorkflow).Source = info["path"] as string;
                // For other workflow shapes, Source is copied straight from "path", and "stream"
                // applies only when both Source and Stream are empty.
                if (string.IsNullOrEmpty((s1 as ShapeWorkflow).Stream) && string.IsNullOrEmpty((s1 as ShapeWorkflow).Source) && info.Keys.Contains("stream"))
                {
                  (s1 as ShapeWorkflow).Stream = info["stream"] as string;
                }
              }

              // The title is set only once the shape has a stream or a source.
              if (!string.IsNullOrEmpty((s1 as ShapeWorkflow).Stream) || !string.IsNullOrEmpty((s1 as ShapeWorkflow).Source))
                (s1 as ShapeWorkflow).Title = info["name"] as string;
            }
            else if (s1 is ShapeGridLookup)
            {
              // Lookup grids take the dataStore, and they are filled only when both base-data keys
              // are present.
              if (info.ContainsKey("dataStore")) (s1 as ShapeGridLookup).dataStore = info["dataStore"] as Dictionary<string, string>;
              if (info.ContainsKey("base_data_in") && info.ContainsKey("base_data_out"))
                (s1 as ShapeGridLookup).fillGrid(info["base_data_in"], info["base_data_out"]);
            }
            else if (s1 is ShapeSpecial)
            {
              if (s1.type == EShapeTypes.SubType.xDataQuery)
              {
                (s1 as ShapeSpecial).Id = XSpreadSheet.Grid.DictionaryExtensions.GetDefaultedValue(info, "id", (object)"Data Query") as string;
                // Each optional key is applied only when present; a missing key leaves the shape's
                // default.
                if (info.ContainsKey("description")) s1.description = info["description"] as string;
                // "data" is first deserialized as a worksheet; if that yields null, it is
                // converted from hex. A null entry sets the subfunction to null.
                if (info.ContainsKey("data"))
                  (s1 as ShapeSpecial).SerializiedSubfunction = info["data"] != null ?
                    SolmeNex.Serialization.WorksheetSerializer.Deserialize(info["data"].ToString()) ?? Shape.convertHexInfo2WorksheetObject(info["data"] as string) :
                    null;

                // Slot definitions arrive as serialized strings; a missing key passes null for
                // that side to UpdateSlotAreasByDefs.
                SortedDictionary<int, ShapeSpecial.ShapeSpecialSlotDef> inSlotsInfoDef = null, outSlotsInfoDef = null;
                if (info.ContainsKey(ShapeSpecial.IN_SLOTS_INFO_DEF)) inSlotsInfoDef = SolmeNex.Serialization.WorksheetSerializer.DeserializeObject<SortedDictionary<int, ShapeSpecial.ShapeSpecialSlotDef>>(info[ShapeSpecial.IN_SLOTS_INFO_DEF] as string, true);
                if (info.ContainsKey(ShapeSpecial.OUT_SLOTS_INFO_DEF)) outSlotsInfoDef = SolmeNex.Serialization.WorksheetSerializer.DeserializeObject<SortedDictionary<int, ShapeSpecial.ShapeSpecialSlotDef>>(info[ShapeSpecial.OUT_SLOTS_INFO_DEF] as string, true);
                (s1 as ShapeSpecial).UpdateSlotAreasByDefs(inSlotsInfoDef, outSlotsInfoDef, false);

                if (info.ContainsKey("contentScript")) (s1 as ShapeSpecial).ContentScript = info["contentScript"] as string;
                if (info.ContainsKey("dataStore")) s1.dataStore = info["dataStore"] as Dictionary<string, string>;

                // The flag matches only the exact text of bool.TrueString, "True".
                if (info.ContainsKey("_israwsql") && info["_israwsql"].ToString() == bool.TrueString)
                  (s1 as ShapeSpecial).IsRawSQLForm = true;

                // Library items are renamed through the solution manager when GetUniqueTitle
                // returns a different title, and only when the shape's ctx is an IDrawingCanvas.
                if (isLibraryItem)
                {
                  var idc = s1.ctx as IDrawingCanvas;
                  if (idc != null)
                  {
                    var uniqueTitle = idc.GetUniqueTitle(info["name"] as string, s1);
                    if (s1.title != uniqueTitle)
                      idc.GetSolutionManager().RenameObject(s1, uniqueTitle, true);
                  }
                }
              }
            }

            draw_control.Refresh();
          }
        }
      }
      else
      {
        // Streaming tasks are accepted even when the worksheet's IsShapeAllowed rejects them.
        if (draw_control.myws.IsShapeAllowed(fxItem) || fxItem.subtype == EShapeTypes.SubType.xTask_Streaming)
        {
          DragDropExit();

          try
          {
            // In SOLUTION or WOParallelProccess worksheets, an existing subprocess file is read.
            // If IndexOf finds "#PRF_compilation#" at a position greater than zero, fxItem itself
            // is switched to xPRFSubproccess. Any error leaves the subtype unchanged.
            if (fxItem.subtype == EShapeTypes.SubType.xSubProcess && fxItem.fromExisting && (draw_control.myws.xtype == SolmeNex.Interfaces.WorkSheetType.SOLUTION || draw_control.myws.xtype == SolmeNex.Interfaces.WorkSheetType.WOParallelProccess))
            {
              String sourceToAdd = fxItem.source;
              var fm = new SolmeNex.DataExchange.FileManager();
              var insertingFileInfo = new List<SolmeNex.DataExchange.FileManager.FileInfo>();
              insertingFileInfo.Add(new SolmeNex.DataExchange.FileManager.FileInfo { FileName = sourceToAdd });
              var fileItem = fm.ReadByList(insertingFileInfo, SolmeNex.DataExchange.FileManager.ProcessMode.AUTO, true, false, false, false);
              if (fileItem.Count != 0)
              {
                var file = fileItem[0];
                if (file.FileData.IndexOf("#PRF_compilation#") > 0)
                {
                  fxItem.subtype = EShapeTypes.SubType.xPRFSubproccess;
                }
              }
            }
          }
          catch { }

          double xpos = e.GetPosition(draw_control).X;
          double ypos = e.GetPosition(draw_control).Y;

          if (xpos < 15) xpos = 15;
          if (ypos < 15) ypos = 15;

          var subtype = fxItem.subtype;
          // Answering Yes (custom button 0) changes only the local subtype to streaming;
          // fxItem.subtype keeps its original value.
          if (fxItem.fromExisting && fxItem.subtype == EShapeTypes.SubType.xTask)
          {
            var result = TaskDialogInterop.TaskDialog.Show(new TaskDialogInterop.TaskDialogOptions
            {
              MainIcon = TaskDialogInterop.VistaTaskDialogIcon.Information,
              Owner = SolmeNex.Core.Utils.ActiveWindow,
              Title = "Add existing task",
              MainInstruction = "Task type",
              Content = "Do you want to create this task as \"streaming\"?",
              CustomButtons = new string[] { "&Yes", "&No" },
              AllowDialogCancellation = false
            });
            if (result.CustomButtonResult == 0) subtype = EShapeTypes.SubType.xTask_Streaming;
          }

          Point pos = new Point(xpos, ypos);
          var ndTask = draw_control.AddShape(fxItem.type, subtype, pos, false, fxItem);
          if (ndTask != null && ndTask is ShapeWorkflow)
          {
            if (!string.IsNullOrEmpty(fxItem.title))
            {
              // A title equal to the default for fxItem's subtype is not copied, so the shape
              // keeps whatever title AddShape gave it.
              bool defaultTitle = (EShapeTypes.GetTypeInfo(fxItem.subtype)).Title == fxItem.title;
              if (!defaultTitle) (ndTask as ShapeWorkflow).Title = fxItem.title;
            }
            // A source takes precedence; without one, the title becomes the stream only for items
            // flagged isMCStream.
            if (!string.IsNullOrEmpty(fxItem.source))
              (ndTask as ShapeWorkflow).Source = fxItem.source;
            else if (!string.IsNullOrEmpty(fxItem.title) && fxItem.isMCStream)
              (ndTask as ShapeWorkflow).Stream = fxItem.title;

            // The event is marked handled only when a workflow shape was created.
            e.Handled = true;
          }

          draw_control.Refresh();

        }
      }
    }

    #endregion

    #region IThumbnailDropSpot Members

    public void DragDropEnter()
    {
    }


    /// <summary>
    /// Called when the drag & drop operation exits the drop area.
    /// </summary>
    public void DragDropExit()
    {
    }

    /// <summary>
    /// Called when somethnihg is dropped into the caniva.
    /// </summary>
    public void ThumbnailDroping(FxItem dataContext, FrameworkElement cursor, Point cursorPosition, System.Windows.Input.MouseEventArgs e)
    {
      // Unlike Drop, this route neither clamps the position to 15 px nor checks IsShapeAllowed.
      DragDropExit();

      double xpos = e.GetPosition(draw_control).X;
      double ypos = e.GetPosition(draw_control).Y;

      Point pos = new Point(xpos, ypos);

      // This overload receives no FxItem, so title and source are not applied.
      draw_control.AddShape(dataContext.type, dataContext.subtype, pos, false);
      draw_control.Refresh();
    }
    #endregion

    #region scaling and redrawing

    /// <summary>
    /// Called when the height is changed to some new value.
    /// </summary>
    /// <param name="p">New height in pixels.</param>
    public void NewHeight(int p)
    {
      // The state is saved even when SetHeight then rejects a value below 250.
      draw_control.SaveState();
      SetHeight(p);
    }

    /// <summary>
    /// Called when the width is changed to some new value.
    /// </summary>
    /// <param name="p">New width in pixels.</param>
    public void NewWidth(int p)
    {
      draw_control.SaveState();
      SetWidth(p);
    }

    /// <summary>
    /// Setter for the <see cref="w"/> property.
    /// </summary>
    public void SetWidth(double new_w)
    {
      // Widths below 250 are ignored, leaving w, Width and the layout unchanged.
      if (new_w < 250) return;
      w = new_w;
      Width = w;
      alignObjects();
    }

    /// <summary>
    ///  Setter for the <see cref="h"/> property.
    /// </summary>
    public void SetHeight(double new_h)
    {
      if (new_h < 250) return;
      h = new_h;
      Height = h;
      alignObjects();
    }

    /// <summary>
    /// Aligns all objects.
    /// </summary>
    public void alignObjects()
    {
      // With defaults of 5000, padding 1 and margin 1, the frame sits at (1,1) sized 4998×4998,
      // and the grid and drawing canvas sit at (2,2) sized 4996×4996.
      double pad = padding;
      double top = padding;
      double hh = Height - (padding + padding);
      double ww = Width - (padding + padding);

      Canvas.SetTop(frame, top); Canvas.SetLeft(frame, pad);
      frame.Height = hh; frame.Width = ww;

      Canvas.SetLeft(draw_bg, pad + margin); Canvas.SetTop(draw_bg, top + margin);
      draw_bg.Height = hh - (margin + margin); draw_bg.Width = ww - (margin + margin);
      // DrawGrid reads draw_bg's size, so it must run after that size is set.
      DrawGrid();

      Canvas.SetLeft(draw_control, pad + margin); Canvas.SetTop(draw_control, top + margin);
      draw_control.Height = hh - (margin + margin); draw_control.Width = ww - (margin + margin);
      draw_control.Refresh();
    }

    /// <summary>
    /// Grid drawing procedure.
    /// </summary>
    public void DrawGrid()
    {
      // Lines are spaced 15 px apart, and every fourth one (each multiple of 60) is darker. For a
      // width of 4996, vertical lines run at 0 through 4995, which is 334 lines. The 0.5 offset
      // centers the 1 px lines on pixels.
      double x = 0;
      double y = 0;

      // These locals shadow the w and h fields and take the grid canvas size instead.
      double w = draw_bg.Width;
      double h = draw_bg.Height;

      // Clearing first keeps repeated calls from stacking duplicate lines.
      draw_bg.Children.Clear();
      for (double i = y; i - y < w; i += 15)
      {
        Color c;
        if ((i - y) % (15 * 4) == 0) c = Color.FromArgb(255, 229, 229, 229); else c = Color.FromArgb(255, 242, 242, 242);
        var pl = DrawHelper.GetPathLine(new Point(0.5 + i, x), new Point(0.5 + i, h + x), c);
        draw_bg.Children.Add(pl);
      }
      for (double i = x; i - x < h; i += 15)
      {
        Color c;
        if ((i - x) % (15 * 4) == 0) c = Color.FromArgb(255, 229, 229, 229); else c = Color.FromArgb(255, 242, 242, 242);
        var pl = DrawHelper.GetPathLine(new Point(y, 0.5 + i), new Point(w + y, 0.5 + i), c);
        draw_bg.Children.Add(pl);
      }

    }
    /// <summary>
    /// Handles the scaling of the entire canvas, which is useful for
    /// actions such as pasting, which may need to allocate more canvas space
    /// for the new objects.
    /// </summary>
    protected void scale_me(double scale)
    {
      // RenderTransform does not affect layout, so Width and Height are also scaled from w and h
      // to match the drawn size.
      ScaleTransform st = new ScaleTransform();
      st.ScaleX = scale;
      st.ScaleY = scale;

      RenderTransform = st;

      Width = w * scale;
      Height = h * scale;
    }

    /// <summary>
    /// Performs a paste action. Pastes the
    /// current content of the clipboard into the drawing container.
    /// </summary>
    public void Clipboard_Paste(double HorizontalOffset = 0, double VerticalOffset = 0, WS_Clipboard cb = null)
    {
      // A supplied clipboard overrides the canvas's own; cb is passed on unchanged, possibly null.
      WS_Clipboard clipboard = draw_control.clipboard;
      if (cb != null)
        clipboard = cb;

      // Scale 1 is applied so the fit checks work in unscaled sizes; the scale field is untouched
      // and is restored at the end.
      scale_me(1);

      // An offset of 400 at scale 2 becomes 400/2 − 2 = 198, with 2 being draw_control's default
      // left.
      double xpos = HorizontalOffset / scale - Canvas.GetLeft(draw_control);
      double ypos = VerticalOffset / scale - Canvas.GetTop(draw_control);
      // After clamping to 0, the loops below add 50 px until content plus 20 px fits. With draw
      // width 4996, xpos 4900 and clipboard width 100, 5020 exceeds 4996, so SetWidth(5050) yields
      // a draw width of 5046 and the loop stops.
      if (xpos < 0) xpos = 0;
      if (ypos < 0) ypos = 0;

      while (xpos + clipboard.size.Width + 20 > draw_control.Width) SetWidth(Width + 50);
      while (ypos + clipboard.size.Height + 20 > draw_control.Height) SetHeight(Height + 50);

      draw_control.Clipboard_Paste(xpos, ypos, cb);
      // The stored scale is reapplied, resizing the container from the possibly enlarged w and h.
      scale_me(scale);
    }

    #endregion
  }

  /// <summary>
  /// Base Function item code structure.
  /// </summary>
  public class FxItem
  {
    /// <summary>
    /// FxItem's title.
    /// </summary>
    public String title;
    /// <summary>
    /// A non-empty source becomes the workflow shape's Source on drop and is the file read for the
    /// subprocess marker check.
    /// </summary>
    public String source;
    public EShapeTypes.Type type;
    public EShapeTypes.SubType subtype;
    public bool isVisible;
    /// <summary>
    /// When set and no source is given, the title is used as the shape's Stream.
    /// </summary>
    public bool isMCStream = false;
    /// <summary>
    /// Enables both the subprocess file check and the streaming prompt on drop.
    /// </summary>
    public bool fromExisting = false;

    /// <summary>
    /// Default constructor.
    /// </summary>
    public FxItem(EShapeTypes.Type type, EShapeTypes.SubType subtype, string title = "", bool isVisible = true, bool isMCStream = false)
    {
      // Only an empty string falls back to the subtype's default title; an explicit null is kept
      // as null.
      if (title != "") { this.title = title; }
      else { this.title = EShapeTypes.GetTypeInfo(subtype).Title; }

      this.type = type;
      this.subtype = subtype;
      this.isVisible = isVisible;
      this.isMCStream = isMCStream;
    }
  }
}
