using System.Windows.Input;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CanvasLib.Controls.ScriptBar;
using SolmeNex.Interfaces;
using SolmeNex.Core;
using XSpreadSheet.Tests;
using Point = System.Windows.Point;

namespace CanvasLib
{
    /// <summary>
    /// Contract that shapes, lines and editors use to reach the canvas that hosts them, so they can
    /// connect, highlight, align and open wizards without depending on the concrete canvas.
    /// </summary>
    public interface IDrawingCanvas
    {
        /// <summary>
        /// Returns connection between to objects
        /// </summary>
        /// <param name="drawLine">Line</param>
        /// <returns></returns>
        CanvasLib.Objects.connection_t getConnection(DrawLine drawLine);

        /// <summary>
        /// Returns unique object title
        /// </summary>
        /// <param name="p"></param>
        /// <param name="shape_caller"></param>
        /// <returns></returns>
        string GetUniqueTitle(string p, Shape shape_caller);

        /// <summary>
        /// Removing focused object
        /// </summary>
        void DeleteFocusedObject();

        /// <summary>
        /// Highliting line
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="dir"></param>
        void highLight(DrawLine obj, string dir);

        /// <summary>
        /// Resetting highlighting
        /// </summary>
        void unHighLightAll();

        /// <summary>
        /// Refreshing canvas
        /// </summary>
        void Refresh();

        /// <summary>
        /// Creating connections
        /// </summary>
        /// <param name="s1">Outgoing shape</param>
        /// <param name="s2">Input shape</param>
        /// <param name="fromIdx">From slot</param>
        /// <param name="toIdx">To slot</param>
        /// <param name="isReadOnly">for script data source connection, always to 0, ReadOnly</param>
        void connect(DrawObject s1, DrawObject s2, int fromIdx = 0, int toIdx = 0,  bool isReadOnly = false, bool ignoreReadOnly = true);

        /// <summary>
        /// Destroy connection between objects
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="caller"></param>
        void destroyConnection(DrawLine conn, DrawObject caller = null);

        /// <summary>
        /// Saving state
        /// </summary>
        void SaveState();

        /// <summary>
        /// In case grid is "on"
        /// </summary>
        /// <param name="pi"></param>
        /// <returns></returns>
        System.Windows.Point AlignPointToGrid(System.Windows.Point pi);

        /// <summary>
        /// In case grid is "on"
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        System.Windows.Point AlignPointToGrid(double x, double y);

        /// <summary>
        /// Canvas-wide state read by shapes and lines; shapes is an EventList, so changes to it can
        /// be observed.
        /// </summary>
        SolmeNex.Interfaces.eLineType LinesType { get; set; }
        bool IsLocked { get; set; }
        bool IsMonitoringMode { get; set; }
        bool PythonBased { get; }
        ScrollViewer props_win_content { get; set; }
        EventList<Shape> shapes { get; set; }
        /// <summary>
        /// Number of canvas children that are fixed, kept apart from the shape collection.
        /// </summary>
        int _canvas_fixed_children_count { get; set; }

        #region Code Composer Only
        /// <summary>
        /// Script bar visual object
        /// </summary>
        /// <param name="gasket"></param>
        void SetScriptGasket(ScriptEditorGasket gasket);
        #endregion

        /// <summary>
        /// Resetting connections by set them from expression argument mySel
        /// </summary>
        /// <param name="mySel"></param>
        void SetConnectionsByExpression(Shape mySel, List<Shape> targets = null);
        /// <summary>
        /// Sets connections for a single grid row of mySel from the given expression; rowIdx picks
        /// the row.
        /// </summary>
        void SetGridConnectionsByExpression (Shape mySel, string expression, int rowIdx);
        // updates all expression-dependent connections on canvas - fixed and
        // expression-connected. Thus, targets is a list of shapes to update, null
        // means all shapes with expressions (not only editable, but all of them)
        void ResetAllConnections(List<Shape> shapes = null); 
        /// <summary>
        /// Slot insert and delete handlers take the slot area descriptor of the shape whose slot is
        /// being changed.
        /// </summary>
        void Shape_OnSlotDeliter(Shape mySel, Shape.slotAreaInfo_t sl_t);
        void Shape_OnSlotInserter(Shape mySel, Shape.slotAreaInfo_t sl_t);
        void Shape_OnExpressionEdit(Shape mySel, System.Windows.Input.MouseButtonEventArgs e);
        void OnDrawLineClick(DrawLine mySel);
        void ShowNewExtensionWizard(Shape shape, Dictionary<string, string> extParam = null);
        void ShowTranslatorWizard(Shape shape, string title, string settings, bool isChangeFormatDisabled = false);
        void ShowTaskFormatsWizard(Shape shape, string title, bool disableSourcePick = false);
        void ShowExportWizard(Shape shapeGrid);
        void ShowConnectorWizard(ShapeWorkflow shapeGrid);
        void ShowExchangeProperties(Shape shape);
        void ShowReferenceWorksheet(ShapeGridLookup shapeGrid);
        void ShowSubfunction(Shape shape);
        void SaveShapeAsLib(Shape shape);
        // returns parent shape ctx for mounted exts
        Dictionary<string, string> GetParentTaskDataStore();
        /// <summary>
        /// type selects which parent worksheet subtype to read the data store or base data from.
        /// </summary>
        Dictionary<string, string> GetParentWorkSheetDataStore(EShapeTypes.SubType type);
        List<List<XSpreadSheet.Tests.DataCell>> GetParentWorkSheetBaseData(EShapeTypes.SubType type);
        // returns sources that are not in connections and in ds-shapes, including included one (could be in include)
        List<string> GetNotMappedSourceAlias();
        // return list of in-ports:out-ports of known task item
        List<List<string>> GetInterfaceOfInclude(string includeSource);
        // returns window ctx def router
        System.Windows.Window GetCurrentWindow();
        /// <summary>
        /// Draw area mouse down event handler
        /// </summary>
        void drawRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e);
        /// <summary>
        /// Synchro routers after loading of file
        /// </summary>
        void SynchroRouters();

        /// <summary>
        /// Gives access to the worksheet and solution manager interfaces without exposing the
        /// concrete canvas.
        /// </summary>
        SolmeNex.Interfaces.IWorkSheet GetWorksheet();

        SolmeNex.Interfaces.ISolutionManager GetSolutionManager();

    }
}
