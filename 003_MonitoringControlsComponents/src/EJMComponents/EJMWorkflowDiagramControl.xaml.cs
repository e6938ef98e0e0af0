/*
 * Shows a stored workflow diagram for a monitored process item and colours its shapes by run
 * state. Show finds the workflow name through the OrchestrationDetails table, walking up the
 * item's parents if needed. It then restores the diagram from cash, or downloads it asynchronously
 * and finishes the load in ShowAsyncCompleted. UpdateShapeStates resets every shape and matches
 * task shapes to child items, recording each match in steps. It also resolves data-event artifacts
 * against the supplied data events. A double-click either downloads a file for a successful data
 * artifact or raises ShapeDblClick with a step's correlation ID, and the slider drives the zoom of
 * the drawing container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using SolmeNex.Core;
using CanvasLib;
using CanvasLib.CanvasObject;
using CanvasLib.Objects;
using MonitoringControls.Data;
using System.Xml.Linq;
using System.Collections.ObjectModel;
using System.Data;

namespace MonitoringControls.Components.EJMComponents
{
  /// <summary>
  /// Interaction logic for EJMWorkflowDiagramControl.xaml
  /// </summary>
  public partial class EJMWorkflowDiagramControl : UserControl
  {
    /// <summary>
    /// Raised from the double-click handler with the matched step's correlation ID as sender and an
    /// empty EventArgs.
    /// </summary>
    public event ShapeDblClickHandler ShapeDblClick;

    //Private Properties
    private Dictionary<string, string> cash = new Dictionary<string, string>(); // storage for the paths & diagramms
    //Public Properties
    public MonitoringControls.Data.IRequestManager RequestManager { get; set; }
    public void SetRequestManager(MonitoringControls.Data.IRequestManager rm)
    {
      RequestManager = rm;
    }

    /// <summary>
    /// Its OrchestrationDetails table is queried by GetWorkflowName, FindStateByTitle,
    /// FindStateByUID and UpdateShapeStates, so it must be assigned before Show.
    /// </summary>
    public MonitoringControls.Data.DataStorage EJMDataStorage { get; set; }
    public void SetDataStorage(MonitoringControls.Data.DataStorage storage)
    {
      EJMDataStorage = storage;
    }

    public EJMWorkflowDiagramControl()
    {
      InitializeComponent();
      GetDrawingCanvas().LinesType = SolmeNex.Interfaces.eLineType.xStagger;
      GetDrawingCanvas().IsLocked = true;
      GetDrawingCanvas().IsMonitoringMode = true;
      // Subscribed once here, so the handler sees double-clicks for whatever diagram is restored
      // later.
      GetDrawingCanvas().OnShapeDblClick += new DrawAreaClickHandler(WorkflowViewer_OnShapeDblClick);
    }
    /// <summary>
    /// Handles two cases. A ShapeArtifact with a non-empty description and state SUCCESS triggers a
    /// file download, because UpdateShapeStates puts the initiator correlation ID into description.
    /// Any other shape that is a key in steps raises ShapeDblClick.
    /// </summary>
    private void WorkflowViewer_OnShapeDblClick(object sender, DrawAreaClickEventArgs e)
    {
      if (sender is ShapeArtifact && !string.IsNullOrEmpty((sender as ShapeArtifact).description) && (sender as ShapeArtifact).MonitoringState == "SUCCESS")
      {
        if (!string.IsNullOrEmpty((sender as ShapeArtifact).description))
        {
          try
          {
            string err = "";
            // The description is wrapped in wildcards as a file mask under cmw/in/; for
            // description "abc" the mask is "*abc*".
            string[] req = new[] { "DownloadDataFile", @"cmw/in/", "*" + ((sender as ShapeArtifact).description) + "*" };
            var result = RequestManager.WSRequest(MonitoringRequestDefinitions.GenerateMonitorAPIRequestText(req, ""), "", "downloading file cmw/in/" + (sender as ShapeArtifact).Comment, out err, "");
            // Failures arrive either through err or as an exception. Both go to the error card,
            // and no save dialog is shown.
            if (string.IsNullOrEmpty(err))
            {
              Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
              saveFileDialog.FileName = (sender as ShapeArtifact).Comment;
              // ShowDialog returns a nullable bool, so cancelling or closing the dialog writes
              // nothing.
              if (saveFileDialog.ShowDialog() == true)
                System.IO.File.WriteAllText(saveFileDialog.FileName, result);
            }
            else
            {
              ShowError(err);
            }
          }
          catch (Exception exc)
          {
            ShowError(exc.Message);
          }
        }
      }
      else if (sender is Shape && steps.ContainsKey(sender as Shape))
      {
        // steps holds only shapes matched to a child item by the latest UpdateShapeStates. The
        // event also needs a subscriber and a non-empty CorellationID.
        EJMProcessGridItem item = steps[sender as Shape];
        if (ShapeDblClick != null && item != null && !string.IsNullOrEmpty(item.CorellationID))
        {
          ShapeDblClick(item.CorellationID, new EventArgs());
        }
      }
    }

    public DrawingCanvas GetDrawingCanvas()
    {
      return drawarea_container1.draw_control;
    }

    // it should parse the activity item and find the exact workflow and step that caused it to coonvert in to model
    // then load the worlflow diagramm and show colors on areas with states we have

    protected Dictionary<Shape, EJMProcessGridItem> steps = new Dictionary<Shape, EJMProcessGridItem>();
    public delegate void ShapeDblClickHandler(object sender, EventArgs e);

    /// <summary>
    /// Empty input is ignored, leaving the current canvas as it is. Otherwise the serialized state
    /// replaces the canvas and the shapes are shifted toward the top-left.
    /// </summary>
    public void ShowData(string storedData)
    {
      if (string.IsNullOrEmpty(storedData))
        return;

      GetDrawingCanvas().RestoreFromState(storedData, true, false);
      AlignViewport();
    }
    /// <summary>
    /// Only hides the scroll area and zoom control. Shapes, cash and CurrentWorkflow are kept, and
    /// the next Show that reaches its visibility step makes them visible again.
    /// </summary>
    public void Clear()
    {
      scrollViewer_area.Visibility = Visibility.Hidden;
      zoomer.Visibility = Visibility.Hidden;
    }

    // move all loaded shapes to this minimum budget from two sides
    private void AlignViewport()
    {
      // Starting at Int32.MaxValue lets the first shape set the minimum. With no shapes, neither
      // loop runs and nothing moves.
      System.Windows.Point start_pt = new System.Windows.Point(Int32.MaxValue, Int32.MaxValue);
      System.Windows.Point end_pt = new System.Windows.Point(0, 0);

      // define the bounds
      foreach (Shape s in GetDrawingCanvas().shapes)
      {
        if (s.x < start_pt.X)
          start_pt.X = s.x;
        if (s.y < start_pt.Y)
          start_pt.Y = s.y;
        if (s.x + s.width > end_pt.X)
          end_pt.X = s.x + s.width;
        if (s.y + s.height > end_pt.Y)
          end_pt.Y = s.y + s.height;
      }

      end_pt.X = end_pt.X - start_pt.X + 30;
      end_pt.Y += (end_pt.Y - start_pt.Y + 30);

      // move all
      foreach (Shape s in GetDrawingCanvas().shapes)
      {
        // Each shape is translated so that the leftmost edge lands at x = 30 and the topmost at y
        // = 45. For minimum x 100 and minimum y 80, a shape at (100, 80) moves to (30, 45).
        s.move(new System.Windows.Point(s.x - start_pt.X + 30, s.y - start_pt.Y + 45)); //45 to overlap image header
      }
    }
    private double FitToScreenScale()
    {
      // Fits the diagram by comparing the control size with the shapes' far corner plus a 60
      // margin, measured from the canvas origin. The result is rounded to two decimals and clamped
      // to 0.1..2. With size 800×600 and far corner (740, 1140), scaleX = 800/800 = 1.0 and scaleY
      // = 600/1200 = 0.5, giving 0.5.
      System.Windows.Point start_pt = new System.Windows.Point(Int32.MaxValue, Int32.MaxValue);
      System.Windows.Point end_pt = new System.Windows.Point(0, 0);

      // define the bounds
      foreach (Shape s in GetDrawingCanvas().shapes)
      {
        if (s.x < start_pt.X)
          start_pt.X = s.x;
        if (s.y < start_pt.Y)
          start_pt.Y = s.y;
        if (s.x + s.width > end_pt.X)
          end_pt.X = s.x + s.width;
        if (s.y + s.height > end_pt.Y)
          end_pt.Y = s.y + s.height;
      }

      end_pt.X += 60;
      end_pt.Y += 60;

      double scaleX = ActualWidth / end_pt.X;
      double scaleY = ActualHeight / end_pt.Y;
      double scale = Math.Round(Math.Min(scaleX, scaleY), 2);
      if (scale < 0.1)
        scale = 0.1;
      if (scale > 2)
        scale = 2;
      return scale;
    }
    /// <summary>
    /// Picks the shape whose bottom-right corner lies nearest the origin and the one lying
    /// farthest. On equal distance, the nearest pick takes the later shape and the farthest keeps
    /// the earlier one. The span between their top-left corners is divided into the control size
    /// along the longer side, rounded, and clamped to 0.75..1.0.
    /// </summary>
    private double StartFitToScreenScale()
    {
      System.Windows.Point start_pt = new System.Windows.Point(0, 0);
      System.Windows.Point end_pt = new System.Windows.Point(GetDrawingCanvas().ActualWidth, GetDrawingCanvas().ActualHeight);

      var rule_for_start_point = new KeyValuePair<double, Shape>(0.0, null);
      var tail = new KeyValuePair<double, Shape>(0.0, null);

      // distance of each shape's far corner from the start point
      foreach (Shape s in GetDrawingCanvas().shapes)
      {
        var xw = s.x + s.width - start_pt.X;
        var yh = s.y + s.height - start_pt.Y;
        var coordinateLine = Math.Sqrt(xw * xw + yh * yh);

        if (rule_for_start_point.Key >= coordinateLine || rule_for_start_point.Value == null)
        {
          rule_for_start_point = new KeyValuePair<double, Shape>(coordinateLine, s);
        }

        if (tail.Key < coordinateLine || tail.Value == null)
        {
          tail = new KeyValuePair<double, Shape>(coordinateLine, s);
        }
      }

      // With no shapes, tail.Value is null and this throws; ScaleSliderToContent swallows that and
      // leaves the slider unchanged.
      var fullWidth = tail.Value.x - rule_for_start_point.Value.x;
      var fullHeight = tail.Value.y - rule_for_start_point.Value.y;

      double scaleRes;

      // Example: nearest shape at (10, 10) and farthest at (1610, 410) give width 1600 ≥ height
      // 400, so 1000/1600 = 0.625 is raised to 0.75. With a single shape both spans are 0, and the
      // infinite quotient clamps to 1.0.
      if (fullWidth >= fullHeight)
      {
        scaleRes = this.ActualWidth / fullWidth;
      }
      else
      {
        scaleRes = this.ActualHeight / fullHeight;
      }

      var scale = Math.Round(scaleRes, 2);
      if (scale <= 0.75)
        scale = 0.75;
      else if (scale > 1.0)
        scale = 1.0;
      return scale;
    }

    /// <summary>
    /// Doubles single quotes so the value can sit inside a quoted DataTable.Select literal; "a'b"
    /// becomes "a''b". Null is passed through as null.
    /// </summary>
    private static string EscapeFilterValue(string value)
    {
      return value == null ? null : value.Replace("'", "''");
    }

    /// <summary>
    /// Looks for a row with this correlation ID and a non-empty WorkflowName, and climbs to the
    /// parent item when none is found. Because the item is passed by ref, the caller's variable
    /// ends on the ancestor where the name was found, or on the root. The result is "" or null when
    /// nothing matches, including when the CorrelationId column is missing.
    /// </summary>
    protected string GetWorkflowName(ref EJMProcessGridItem activityItemModel)
    {
      string ret = "";
      while (true)
      {
        string corrid = activityItemModel.CorellationID;
        if (EJMDataStorage.OrchestrationDetails.Columns.Contains("CorrelationId"))
        {
          DataRow[] rows = EJMDataStorage.OrchestrationDetails.Select("CorrelationId = '" + EscapeFilterValue(corrid) + "'");
          foreach (var r in rows)
          {
            if (r.Table.Columns.Contains("WorkflowName"))
              if (r.Field<string>("WorkflowName") != "")
              {
                ret = r.Field<string>("WorkflowName");
                break;
              }
          }
        }

        if (string.IsNullOrEmpty(ret))
        { // try to walk up
          if (activityItemModel.Parent != null)
            activityItemModel = (EJMProcessGridItem)activityItemModel.Parent;
          else
          {
            break;
          }
        }
        else break;
      }
      return ret;
    }

    private void ShowError(string error)
    {
      ErrorDescr.Text = error;
      ErrorCard.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Holds the load path of the diagram currently on the canvas. It is set only after a
    /// successful restore, so a failed download leaves it as it was and the next Show retries.
    /// </summary>
    protected string CurrentWorkflow
    {
      get; set;
    }
    #region Loading Models

    /// <summary>
    /// A non-empty cur_loadpath means a download is pending, and calls made meanwhile are dropped.
    /// A new path resets the zoom to 1 and then restores from cash or starts an async download. The
    /// same path only refreshes shape states.
    /// </summary>
    public void Show(EJMProcessGridItem activityItemModel,  ObservableCollection<EJMDataFilesItem> dataEvents)
		{
      if (!string.IsNullOrEmpty(cur_loadpath))
      {
        return;
      }
      scrollViewer_area.Visibility = Visibility.Visible;
			zoomer.Visibility = Visibility.Visible;
			ErrorCard.Visibility = Visibility.Hidden;
			
			
			// From here activityItemModel may be the ancestor that carried the workflow name, and
			// that item is what the shape states are computed against.
			var workflowName = GetWorkflowName(ref activityItemModel);
      if (string.IsNullOrEmpty(workflowName))
      {
        ShowError("Diagram is not available");
        return;
      }

      var loadPath = "eis/ejmwf/" + workflowName + ".ejmwf";
      if (CurrentWorkflow != loadPath)
			{
				slider1.Value = 1;
				if (cash.ContainsKey(loadPath))
        {
          ShowData(PrepareWorksheetFile(cash[loadPath], "eisdata"));
          //просмотр диаграммы в масштабе 100%, окно просмотра в начале страницы (левый верхний угол) ///EJM-90
          this.scrollViewer_area.ScrollToVerticalOffset(0);
          this.scrollViewer_area.ScrollToHorizontalOffset(0);
          CurrentWorkflow = loadPath;
          UpdateShapeStates(activityItemModel, dataEvents);
        }
        else
        {
          // The item and events are parked in the cur_ fields because the callback receives only
          // the response text and a success flag.
          Loader.Visibility = Visibility.Visible;
          Action<string, bool> onDataReceived = ShowAsyncCompleted;
          LoaderDescr.Text = "Loading " + loadPath;
          cur_model = activityItemModel;
          cur_dataevents = dataEvents;
          cur_loadpath = loadPath;
          RequestManager.WSRequestAsync(MonitoringRequestDefinitions.GenerateDownloadRequestText("", loadPath),
            loadPath, "Loading " + loadPath, onDataReceived, "base64Binary");
        }
      }
      else // from cash
        UpdateShapeStates(activityItemModel, dataEvents);
    }
		
    /// <summary>
    /// Pending-download guard checked by Show; ShowAsyncCompleted clears it in every branch.
    /// </summary>
    string cur_loadpath = "";
    EJMProcessGridItem cur_model;
    ObservableCollection<EJMDataFilesItem> cur_dataevents;

    /// <summary>
    /// When flag is false, res is the error text. Errors mentioning "_restart.ejmwf" or
    /// "_schd.ejmwf" hide the diagram through Clear instead of showing the error card. On success,
    /// the version attribute of the first file element is read. A parse failure or a missing
    /// element leaves the version null, which skips the version check.
    /// </summary>
    private void ShowAsyncCompleted(string res, bool flag)
    {
      if (!flag)
      {
        if (!res.Contains("_restart.ejmwf") && !res.Contains("_schd.ejmwf"))
          ShowError(res);
        else Clear();
      }
      else
      {
        try
        {
          var d = res;
          string workerVersion = null;
          try
          {
            var parsed = System.Xml.Linq.XDocument.Parse(d);
            var files = Utils.XmlXPath.Select(parsed, "//file");
            if( files[0].Attribute("version") != null )
              workerVersion = files[0].Attribute("version").Value;
          }
          catch
          {
          }

          // Compared as strings with String.Compare, so a version ordering after "1.1" throws. The
          // throw lands in the outer catch, and the diagram is neither shown nor cached.
          if (!String.IsNullOrEmpty(workerVersion) && String.Compare(workerVersion, "1.1") > 0)
            throw new SimpleException(String.Format(ErrorInfo.getInstance().GetExceptionMessage(49), 
              "diagram", workerVersion, "1.1"));

          ShowData(PrepareWorksheetFile(d, "eisdata"));

          //просмотр диаграммы в масштабе 100%, окно просмотра в начале страницы (левый верхний угол) ///EJM-90
          this.scrollViewer_area.ScrollToVerticalOffset(0);
          this.scrollViewer_area.ScrollToHorizontalOffset(0);

          CurrentWorkflow = cur_loadpath;
          // The raw response is cached, not the extracted payload, so the cached branch in Show
          // runs PrepareWorksheetFile again.
          cash.SetKeyValue(CurrentWorkflow, d);
          UpdateShapeStates(cur_model, cur_dataevents);
        }
        catch (Exception e)
        {
          ShowError(e.Message);
        }

      }
      // Runs after success and failure alike, so the next Show is not blocked. The fitted scale
      // then replaces the 1 set in Show; the cached branch in Show keeps 1.
      cur_loadpath = "";
      Loader.Visibility = Visibility.Hidden;
      ScaleSliderToContent();
    }
    private string PrepareWorksheetFile(string data, string dataTag = "eisdata")
    {
      // An empty tag yields an empty string, which ShowData then ignores.
      if (string.IsNullOrEmpty(dataTag))
        return "";
      else
      {
        // LastIndexOf takes the final data tag; without one the data is returned unchanged. A tag at
        // the very start is found too. For "<r><eisdata>abc</eisdata></r>", the start is 3,
        // the substring begins at 3 + 7 + 2 = 12, and the cut before the closing tag leaves "abc"
        // for CDATA decoding.
        var eisdata_start = data.LastIndexOf("<" + dataTag + ">");
        if (eisdata_start >= 0)
        {
          var interest = data.Substring(eisdata_start + dataTag.Length + 2);
          // If the closing tag is missing, IndexOf returns -1 and Substring throws. In
          // ShowAsyncCompleted that exception reaches the error card.
          interest = Utils.CDATADecode(interest.Substring(0, interest.IndexOf("</" + dataTag + ">")));
          return interest;
        }
        else return data;
      }
    }

    #endregion
    #region Change Visuals

    /// <summary>
    /// Runs two passes over the canvas shapes and refreshes the canvas at the end. An exception
    /// inside either pass is reported and stops only the rest of that pass, so the second pass
    /// still runs after a first-pass failure.
    /// </summary>
    protected void UpdateShapeStates(EJMProcessGridItem rootItem, ObservableCollection<EJMDataFilesItem> dataEvents = null)
    {

      // Cleared first so that no entry from a previous diagram or item survives into the
      // double-click lookup.
      steps.Clear();
      List<Shape> shapes;
      var wshapes = GetDrawingCanvas();
      if (wshapes == null)
        return;
      try
      {
        shapes = wshapes.shapes;
      }
      catch
      {
        return;
      }
      try
      {
        foreach (var shape in shapes)
        {
          // Every shape is reset, so shapes that match nothing end with empty state and no error.
          shape.MonitoringState = "";
          shape.ValidationError = "";
          shape.hideOrder = true;

          EJMProcessGridItem subitem = null;

          if (shape is ShapeWorkflow)
          {
            // Subtask shapes are matched by UID against the Instance column, and task-like shapes
            // by title against TaskId. A missing match gives "NACK".
            if (shape.type == CanvasLib.EShapeTypes.SubType.STask)
            {
              subitem = FindStateByUID(rootItem, shape.UID);
              if (subitem != null)
                shape.MonitoringState = subitem.Status;
              else
                shape.MonitoringState = "NACK";
            }
            else if ((IsTask(shape) || IsXSLTTask(shape) || IsPaceJob(shape) || IsStarJob(shape) || IsCustomTask(shape) || IsCoreExtractTask(shape))
              || IsExtractorTask(shape))
            {
              subitem = FindStateByTitle(rootItem, shape.title);
              if (subitem != null)
                shape.MonitoringState = subitem.Status;
              else
              {
                shape.MonitoringState = "NACK";
                DataRow[] rows = EJMDataStorage.OrchestrationDetails.Select("CorrelationId = '" + EscapeFilterValue(rootItem.CorellationID) + "'");
                if (rows.Count() > 0)
                {
                  if (rows[0].Table.Columns.Contains("SubtasksState"))
                  {
                    var res = rows[0].Field<object>("SubtasksState");
                    if (res is string)
                    {
                      // Fallback for unmatched tasks: the root row's SubtasksState is split on
                      // '|'. Each part is parsed as tag-value pairs, and the first part whose
                      // taskId equals the raw title and which has a taskStatus sets the state.
                      var parts = (res as string).Split('|');
                      foreach (var p in parts)
                      {
                        var pp = Utils.ParseTagValueString(p);
                        if (pp.ContainsKey("taskId") && pp["taskId"] == shape.title)
                        {
                          if (pp.ContainsKey("taskStatus"))
                          {
                            shape.MonitoringState = pp["taskStatus"];
                            break;
                          }
                        }
                      }
                    }
                  }
                }
              }
            }
            else if (shape.type == CanvasLib.EShapeTypes.SubType.W3A1_StartEvent || shape.type == EShapeTypes.SubType.W3A1_IntermediateCatchEventTimerEvent)
            {
              // Start and timer-catch events mirror the root item's status. An end event takes it
              // only for SUCCESS or FAILED, adding the duration as a comment when one is set.
              shape.MonitoringState = rootItem.Status;
            }
            else if (shape.type == CanvasLib.EShapeTypes.SubType.W3A1_EndEvent && (rootItem.Status == "SUCCESS" || rootItem.Status == "FAILED"))
            {
              shape.MonitoringState = rootItem.Status;
              if (!string.IsNullOrEmpty(rootItem.DurationSpan))
                shape.Comment = "Duration: " + rootItem.DurationSpan;
            }
          }
          // try to find
          if (subitem != null)
          {
            // The match is stored for the double-click handler and the data-event pass, and its
            // status is applied again after the type branches.
            steps.SetKeyValue(shape, subitem);
            shape.MonitoringState = subitem.Status;
          }
          // A failed shape shows the matched child's error, or the root item's error when no child
          // matched.
          if (shape.MonitoringState == "FAILED")
          {
            if (subitem != null)
              shape.ValidationError = subitem.ErrorDescr;
            else
              shape.ValidationError = rootItem.ErrorDescr;
          }
        }
			}
			catch (Exception e)
			{ Utils.ReportException(e); }

      try
      {
        // Second pass, run only when data events are given. It handles only intermediate throw
        // data events with no incoming connection.
        if (dataEvents != null)
        {
          foreach (var shape in shapes)
          {
            
            if (shape is ShapeArtifact) 
            {
              if (shape.type == EShapeTypes.SubType.W3A1_IntermediateThrowDataEvent)
              {
                if (shape.inSlots.Count > 0)
                  continue;

                string eventId = "";
                // With one outgoing connection to a workflow shape, the event ID is that shape's
                // normalized title. With one connection to any other shape it stays "", and with
                // several or none it becomes "evnt" plus the UID.
                if (shape.outSlots.Count == 1)
                {
                  var conn = wshapes.getConnection(shape.outSlots[0]);
                  if (conn.toObj != null && conn.toObj is ShapeWorkflow)
                    eventId = NormalizeWRFStepName((conn.toObj as ShapeWorkflow).title);
                }
                else
                {
                  eventId = "evnt" + shape.UID;
                }

                string initiator = "";
                // find match
                if (string.IsNullOrEmpty(shape.Comment))
                  shape.Comment = (shape as ShapeArtifact).DataMask;
                // Direct match: an arrival whose EventId equals the event ID and whose target
                // subprocess is the root item. The first hit supplies the mask, the initiator and
                // the SUCCESS state.
                var s = dataEvents.Where(d => d.IsArrival && d.EventId == eventId && d.TargetSubProcCorrelationId == rootItem.CorellationID).
                  ToList();
                if (s.Count > 0)
                {
                  shape.Comment = s[0].DataMask;
                  initiator = s[0].OriginatingCorrelationId;
                  shape.MonitoringState = "SUCCESS";
                }
                else
                {
                  // Without a direct match, outgoing connections to shapes already in steps are
                  // followed. Targets of task kinds are searched by TargetCorrelationId and
                  // subtasks by TargetSubProcCorrelationId, each within the root's process. The
                  // subtask list is searched only when no task target was found.
                  List<string> implicit_tasks = new List<string>();
                  List<string> implicit_shape = new List<string>();
                  // find matches in following tasks
                  foreach (var c in (shape as ShapeArtifact).outSlots)
                  {
                    var conn = wshapes.getConnection(c);
                    if (steps.ContainsKey(conn.toObj as Shape))
                    {
                      var sh = conn.toObj as Shape;
                      if (sh.type == EShapeTypes.SubType.STask) // subtask
                      {
                        implicit_shape.Add(steps[sh].CorellationID);
                      }
                      else if (IsTask(sh) || IsXSLTTask(sh) || IsPaceJob(sh) || IsStarJob(sh))
                      {
                        implicit_tasks.Add(steps[sh].CorellationID);
                      }
                    }
                  }
                  if (implicit_tasks.Count > 0)
                  {
                    foreach (var cid in implicit_tasks)
                    {
                      s = dataEvents.Where(d => d.IsArrival && d.TargetCorrelationId == cid && rootItem.ProcessCorrelationId == d.TargetProcessCorrelationId).ToList();
                      if (s.Count > 0)
                      {
                        shape.Comment = s[0].DataMask;
                        initiator = s[0].OriginatingCorrelationId;
                        shape.MonitoringState = "SUCCESS";
                        break;
                      }
                    }
                  }else if(implicit_shape.Count > 0)
                  {
                    foreach (var cid in implicit_shape)
                    {
                      s = dataEvents.Where(d => d.IsArrival && d.TargetSubProcCorrelationId == cid && rootItem.ProcessCorrelationId == d.TargetProcessCorrelationId).ToList();
                      if (s.Count > 0)
                      {
                        shape.Comment = s[0].DataMask;
                        initiator = s[0].OriginatingCorrelationId;
                        shape.MonitoringState = "SUCCESS";
                        break;
                      }
                    }
                  }
                }

                // Events still unmatched become "ACK".
                if (string.IsNullOrEmpty(shape.MonitoringState))
                  shape.MonitoringState = "ACK";
                if (string.IsNullOrEmpty(shape.Comment))
                  shape.Comment = (shape as ShapeArtifact).DataMask;
                // description receives the initiator, or stays "". A non-empty value together with
                // SUCCESS is what enables the download on double-click.
                shape.description = "";
                if (!string.IsNullOrEmpty(initiator))
                  shape.description = initiator;
              }
            }
          }
        }
      }
      catch (Exception e)
      {
        Utils.ReportException(e);
      }
      wshapes.Refresh();

    }

    /// <summary>
    /// Counts plain tasks except those restricted to Calls, plus blank, schedule, restart and
    /// subprocess shapes.
    /// </summary>
    private static bool IsTask(Shape shape)
    {
      return (shape is ShapeWorkflow && (shape as ShapeWorkflow).type == CanvasLib.EShapeTypes.SubType.WTask && (shape as ShapeWorkflow).shapeRestriction != ShapeWorkflow.WorkflowShapeRestrictions.Calls)
        || (shape is ShapeWorkflow && (shape as ShapeWorkflow).type == CanvasLib.EShapeTypes.SubType.WBlankTask)
        || (shape is ShapeWorkflow && (shape as ShapeWorkflow).type == CanvasLib.EShapeTypes.SubType.WScheduleTask)
        || (shape is ShapeWorkflow && (shape as ShapeWorkflow).type == CanvasLib.EShapeTypes.SubType.WRestartTask)
        || (shape is ShapeWorkflow && (shape as ShapeWorkflow).type == CanvasLib.EShapeTypes.SubType.WSubproc);
    }
    private static bool IsXSLTTask(Shape shape)
    {
      return (shape is ShapeWorkflow && (shape as ShapeWorkflow).type == CanvasLib.EShapeTypes.SubType.WXSLTTask);
    }
    private static bool IsPaceJob(Shape shape)
    {
      return (shape is ShapeWorkflow && (shape as ShapeWorkflow).type == CanvasLib.EShapeTypes.SubType.WPaceJob);
    }
    private static bool IsStarJob(Shape shape)
    {
      return (shape is ShapeWorkflow && (shape as ShapeWorkflow).type == CanvasLib.EShapeTypes.SubType.WStarJob);
    }

    private static bool IsCustomTask(Shape shape)
    {
      return (shape is ShapeWorkflow && (shape as ShapeWorkflow).type == CanvasLib.EShapeTypes.SubType.WCustomTask);
    }
    private static bool IsCoreExtractTask(Shape shape)
    {
      // Covers both extract and reform task subtypes.
      return (shape is ShapeWorkflow && ((shape as ShapeWorkflow).type == CanvasLib.EShapeTypes.SubType.WExtractTask ||
        (shape as ShapeWorkflow).type == CanvasLib.EShapeTypes.SubType.WReformTask));
    }
    private static bool IsExtractorTask(Shape shape)
    {
      return (shape is ShapeWorkflow && (shape as ShapeWorkflow).type == EInternalShapeTypes.WXSLTExtractTask);
    }
    private static string NormalizeWRFStepName(string val)
    {
      // Removes every character outside letters, digits, underscore, dot and space; "Load-Data #1"
      // becomes "LoadData 1".
      return System.Text.RegularExpressions.Regex.Replace(val, "[^0-9a-zA-Z_. ]+", "");
    }
    // searches step in subitems by a regex name
    protected EJMProcessGridItem FindStateByTitle(EJMProcessGridItem rootItem, string title)
    {
      // Checks only direct children and returns the first one whose first non-empty TaskId row
      // equals the normalized title. A null ChildItems list, or no match, gives null.
      EJMProcessGridItem retsubitem = null;
      if (rootItem.ChildItems == null)
        return retsubitem;
      foreach (var subproc in rootItem.ChildItems)
      {
        var taskid = "";
        if (EJMDataStorage.OrchestrationDetails.Columns.Contains("CorrelationId"))
        {
          DataRow[] rows = EJMDataStorage.OrchestrationDetails.Select("CorrelationId = '" + EscapeFilterValue(subproc.CorellationID) + "'");
          foreach (var r in rows)
          {
            if (r.Table.Columns.Contains("TaskId"))
              if (r.Field<string>("TaskId") != "")
              {
                taskid = r.Field<string>("TaskId");
                break;
              }
          }
        }

        if (!string.IsNullOrEmpty(taskid))
          if (taskid == NormalizeWRFStepName(title))
          {
            retsubitem = subproc;
            break;
          }
      }

      return retsubitem;
    }
    protected EJMProcessGridItem FindStateByUID(EJMProcessGridItem rootItem, string UID)
    {
      // Same walk as FindStateByTitle, but it compares the first non-empty Instance value with the
      // UID unchanged.
      EJMProcessGridItem retsubitem = null;
      if (rootItem.ChildItems == null)
        return retsubitem;
      foreach (var subproc in rootItem.ChildItems)
      {
        var instanceguid = "";
        if (EJMDataStorage.OrchestrationDetails.Columns.Contains("CorrelationId"))
        {
          DataRow[] rows = EJMDataStorage.OrchestrationDetails.Select("CorrelationId = '" + EscapeFilterValue(subproc.CorellationID) + "'");
          foreach (var r in rows)
          {
            if (r.Table.Columns.Contains("Instance"))
              if (r.Field<string>("Instance") != "")
              {
                instanceguid = r.Field<string>("Instance");
                break;
              }
          }
        }

        if (!string.IsNullOrEmpty(instanceguid))
          if (instanceguid == UID)
          {
            retsubitem = subproc;
            break;
          }
      }
      return retsubitem;
    }
    #endregion

    private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Resets the zoom to 100%.
      slider1.Value = 1;
    }

    private void Image_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
    {
      // Fits the whole diagram into the control, within the 0.1..2 clamp.
      slider1.Value = FitToScreenScale();
    }
    public void ScaleSliderToContent()
    {
      try
      {
        // Exceptions, such as the one raised on an empty canvas, are swallowed and the current
        // scale stays.
        slider1.Value = StartFitToScreenScale();
      }
      catch
      {
      }
    }
    private void slider1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      // The render transform does not change layout size, so Width and Height are scaled too and
      // the scroll viewer gets the zoomed extent. For w = 1000 at 0.75, Width becomes 750.
      drawarea_container1.scale = e.NewValue;
      drawarea_container1.RenderTransform = new ScaleTransform() { ScaleX = e.NewValue, ScaleY = e.NewValue };
      drawarea_container1.Width = drawarea_container1.w * e.NewValue;
      drawarea_container1.Height = drawarea_container1.h * e.NewValue;
    }
  }
}
