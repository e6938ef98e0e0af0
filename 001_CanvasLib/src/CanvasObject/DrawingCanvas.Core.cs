using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using CanvasLib.Controls.ScriptBar;
using CanvasLib.DrawingCanvasPlugins;
using CanvasLib.Objects;
using SolmeNex.Core;
using SolmeNex.Interfaces;
using XSpreadSheet.Tests;

namespace CanvasLib.CanvasObject
{
    /// <summary>
    /// State, events and mouse wiring of the diagram canvas; the other pieces draw, edit, connect,
    /// save and validate with them.
    /// </summary>
    public partial class DrawingCanvas : Canvas, IDrawingCanvas, INotifyPropertyChanged
    {
        #region fields

        EventList<Shape> _shapes;
        public List<connection_t> conns = new List<connection_t>();
        public List<DrawLine> lines = new List<DrawLine>();
        public List<DrawDropzone> dropzones = new List<DrawDropzone>();

        /// <summary>
        /// The object being dragged or resized.
        /// </summary>
        public DrawObject selection;
        Point selectionZoneTL, selectionZoneBR;
        Rectangle multiselect_rectangle;
        Rectangle resizer_rectangle;
        Point multiselect_pivot;
        Shape.ResizerLocations activeResizer = Shape.ResizerLocations.NONE;

        public WS_Clipboard clipboard = new WS_Clipboard();
        System.Windows.Controls.ContextMenu contextMenu;
        internal DatagramValidator validator = new DatagramValidator();
        List<IDCPlugin> dcPlugins = new List<IDCPlugin>();
        public DrawingContainer drawContainer;
        DispatcherTimer frameTimer = new DispatcherTimer();
        Rect _visibleFrame;
        Stopwatch sWatch = new Stopwatch();
        List<SolmeNex.Serialization.WorksheetObject> _undoredo_list = new List<SolmeNex.Serialization.WorksheetObject>();
        int _undoredo_currIdx = -1;
        Rect _pin_origsize_source, _pin_origsize_destination;
        NewOverlayWindow nw;

        bool isLeftBtnPressed = false;
        bool dragging = false;
        bool resizing = false;
        double dragoffx, dragoffy;
        bool valid = false;

        public IWorkSheet myws;
        public ScriptEditor script_bar;
        public ISolutionManager SolutionManager;
        public ISolutionDef SolutionDef;

        #endregion

        #region properties

        public EventList<Shape> shapes
        {
            get { return _shapes; }
            set
            {
                if (_shapes != null)
                {
                    _shapes.ListChanged -= ShapesOnListChanged;
                    _shapes.BeforeListChanged -= ShapesOnBeforeListChanged;
                }
                _shapes = value;
                if (_shapes != null)
                {
                    _shapes.ListChanged += ShapesOnListChanged;
                    _shapes.BeforeListChanged += ShapesOnBeforeListChanged;
                }
            }
        }

        public ScrollViewer props_win_content { get; set; }

        /// <summary>
        /// Number of canvas children that stay when the canvas is redrawn.
        /// </summary>
        public int _canvas_fixed_children_count { get; set; }

        bool _isLocked;
        /// <summary>
        /// A locked canvas lets shapes be selected and opened but not edited.
        /// </summary>
        public bool IsLocked
        {
            get { return _isLocked; }
            set { _isLocked = value; OnPropertyChanged("IsLocked"); Refresh(); }
        }

        bool _isMonitoringMode;
        /// <summary>
        /// Monitoring shows the run state of each shape and the decoded validation texts.
        /// </summary>
        public bool IsMonitoringMode
        {
            get { return _isMonitoringMode; }
            set { _isMonitoringMode = value; OnPropertyChanged("IsMonitoringMode"); Refresh(); }
        }

        eLineType _linesType = eLineType.xStraight;
        public eLineType LinesType
        {
            get { return _linesType; }
            set { _linesType = value; OnPropertyChanged("LinesType"); Refresh(); }
        }

        public bool IsDisabled { get; set; }

        /// <summary>
        /// Off while a state is being restored, so restoring writes no undo step.
        /// </summary>
        public bool IsSerializationEnabled { get; set; } = true;

        /// <summary>
        /// Keeps the source and destination grids pinned to the sides of the visible frame.
        /// </summary>
        public bool PinDataObjects { get; set; }

        public bool PythonBased { get; set; }
        public bool? ShowActiveConnections { get; set; }
        public bool? ShowInactiveConnections { get; set; }

        /// <summary>
        /// The shapes in execution order, as of the last draw.
        /// </summary>
        public List<Shape> OrderedShapeList { get; private set; } = new List<Shape>();

        #endregion

        #region events

        public event DrawAreaClickHandler OnShapeDblClick;
        public event DrawAreaClickHandler OnShapeRightClick;
        public event RoutedEventHandler OnUpdateHint;
        public event RoutedEventHandler OnStateChanged;
        public event RedrawHandler OnRedraw;
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        public DrawingCanvas()
        {
            shapes = new EventList<Shape>();
            props_win_content = new ScrollViewer() { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            script_bar = new ScriptEditor();
            Background = Brushes.Transparent;
            ClipToBounds = true;

            multiselect_rectangle = new Rectangle() { Stroke = Brushes.RoyalBlue, StrokeThickness = 1, StrokeDashArray = new DoubleCollection(new double[] { 3, 3 }), IsHitTestVisible = false };
            resizer_rectangle = new Rectangle() { Stroke = Brushes.RoyalBlue, StrokeThickness = 1, StrokeDashArray = new DoubleCollection(new double[] { 3, 3 }), IsHitTestVisible = false };

            frameTimer.Interval = new TimeSpan(0, 0, 0, 0, 20);
            frameTimer.Tick += new EventHandler(frameTimer_Tick);

            MouseLeftButtonDown += drawRoot_MouseLeftButtonDown;
            MouseLeftButtonUp += drawRoot_MouseLeftButtonUp;
            MouseRightButtonUp += drawRoot_MouseRightButtonUp;
            MouseMove += drawRoot_MouseMove;
        }

        /// <summary>
        /// Drags the selection (a shape, with the other focused shapes of a selection zone, or the
        /// loose end of a new line), follows a resize, or spans the selection band.
        /// </summary>
        void drawRoot_MouseMove(object sender, MouseEventArgs e)
        {
            Point p = e.GetPosition(this);
            if (e.LeftButton != MouseButtonState.Pressed || !isLeftBtnPressed) return;

            if (resizing && selection is Shape)
            {
                Shape s = selection as Shape;
                Rect r = new Rect(s.x, s.y, s.width, s.height);
                double l = r.Left, t = r.Top, rr = r.Right, b = r.Bottom;
                switch (activeResizer)
                {
                    case Shape.ResizerLocations.LEFT: l = p.X; break;
                    case Shape.ResizerLocations.RIGHT: rr = p.X; break;
                    case Shape.ResizerLocations.TOP: t = p.Y; break;
                    case Shape.ResizerLocations.BOTTOM: b = p.Y; break;
                    case Shape.ResizerLocations.TOPLEFT: l = p.X; t = p.Y; break;
                    case Shape.ResizerLocations.TOPRIGHT: rr = p.X; t = p.Y; break;
                    case Shape.ResizerLocations.BOTTOMLEFT: l = p.X; b = p.Y; break;
                    default: rr = p.X; b = p.Y; break;
                }
                Rect n = s.CalcRect(new Size(Math.Max(0, rr - l), Math.Max(0, b - t)), activeResizer);
                SetLeft(resizer_rectangle, n.X);
                SetTop(resizer_rectangle, n.Y);
                resizer_rectangle.Width = n.Width;
                resizer_rectangle.Height = n.Height;
                if (!Children.Contains(resizer_rectangle)) Children.Add(resizer_rectangle);
                return;
            }

            if (dragging && selection != null && !IsLocked)
            {
                if (!IsMouseCaptured) CaptureMouse();
                if (selection is DrawDropzone)
                    selection.move(p);
                else if (selection is Shape)
                {
                    Shape s = selection as Shape;
                    double dx = p.X - dragoffx - s.x, dy = p.Y - dragoffy - s.y;
                    s.move(new Point(p.X - dragoffx, p.Y - dragoffy));
                    if (selectionZoneBR.X != 0 && selectionZoneBR.Y != 0)
                        foreach (Shape o in shapes.Where(o => o.InFocus && o != s))
                            o.move(new Point(o.x + dx, o.y + dy));
                }
                Refresh();
                return;
            }

            if (!dragging && !IsLocked && selection == null)
            {
                SetLeft(multiselect_rectangle, Math.Min(p.X, multiselect_pivot.X));
                SetTop(multiselect_rectangle, Math.Min(p.Y, multiselect_pivot.Y));
                multiselect_rectangle.Width = Math.Abs(p.X - multiselect_pivot.X);
                multiselect_rectangle.Height = Math.Abs(p.Y - multiselect_pivot.Y);
                Refresh();
            }
        }

        /// <summary>
        /// While a toolbox item is dragged over the canvas, the shape it would be dropped on (a
        /// workflow step for an attachment, a router for a translator) is highlighted.
        /// </summary>
        public void drawRoot_MouseDragOver(object item, double x, double y)
        {
            FxItem fx = item as FxItem;
            unHighLightAll();
            if (fx != null)
            {
                for (int i = shapes.Count - 1; i >= 0; i--)
                {
                    Shape s = shapes[i];
                    bool target = (fx.type == EShapeTypes.Type.WORKFLOW_ARTIFACT_ATTACHMENT && s is ShapeWorkflow)
                        || (fx.subtype == EShapeTypes.SubType.xMessageTranslator && s is ShapeWorkflowRouter)
                        || (s is ShapeContainer && (s as ShapeContainer).IsVisibile == Visibility.Visible);
                    if (target && s.ContainsFull(x, y))
                    {
                        s.highLight();
                        break;
                    }
                }
            }
            Refresh();
        }

        public void drawRoot_MouseDragEnd()
        {
            unHighLightAll();
            Refresh();
        }

        /// <summary>
        /// A new case of the router whose definition is at source; the solution manager writes it.
        /// </summary>
        public object AddCaseToRouter(string source)
        {
            return SolutionManager != null ? SolutionManager.AddCaseToRouter(source) : Guid.NewGuid().ToString();
        }

        public void RemoveCaseFromRouter(string source, string routeName)
        {
            if (SolutionManager != null && routeName != null) SolutionManager.RemoveCaseFromRouter(source, routeName);
        }

        /// <summary>
        /// Lets the solution manager bring each router's routes in line with its definition.
        /// </summary>
        public void SynchroRouters()
        {
            if (SolutionManager == null) return;
            foreach (Shape s in shapes.Where(s => s is ShapeWorkflowRouter).ToList())
                SolutionManager.SynchroRouters(s);
        }

        /// <summary>
        /// Settings of the task the sheet belongs to.
        /// </summary>
        public Dictionary<string, string> GetParentTaskDataStore()
        {
            return SolutionManager != null && myws != null ? SolutionManager.GetParentTaskSettings(myws) : null;
        }

        Shape GetParentWorkSheetShape(EShapeTypes.SubType type)
        {
            DrawingCanvas parent = myws != null && myws.ParentWorksheet != null ? myws.ParentWorksheet.GetDrawingCanvasAsObject() as DrawingCanvas : null;
            return parent == null ? null : parent.shapes.FirstOrDefault(s => s.type == type);
        }

        /// <summary>
        /// Data store of the shape of the kind on the parent sheet, or null.
        /// </summary>
        public Dictionary<string, string> GetParentWorkSheetDataStore(EShapeTypes.SubType type)
        {
            Shape s = GetParentWorkSheetShape(type);
            return s == null ? null : s.dataStore;
        }

        /// <summary>
        /// Rows of the grid of the kind on the parent sheet, or null.
        /// </summary>
        public List<List<DataCell>> GetParentWorkSheetBaseData(EShapeTypes.SubType type)
        {
            ShapeGrid s = GetParentWorkSheetShape(type) as ShapeGrid;
            return s == null ? null : s.content.GetBaseData(-1, false, true);
        }
    }
}
