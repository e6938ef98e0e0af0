/*
 * Defines the argument types for row-change and row-click events, and a base UserControl that
 * shows rows inside a ScrollViewer. The constructor wraps an empty StackPanel in a ScrollViewer
 * and starts a 20 ms DispatcherTimer. On each tick the timer polls the vertical scroll offset and
 * raises OnScroll only when the rounded value has changed. The virtual methods Compose,
 * ComposeByXML, DrawRow and composeHeader are the hooks for building the layout, and data_rows
 * holds the values behind each drawn row. Code that extends the control raises the three events
 * through the protected Fire helpers.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using System.Windows.Threading;

using System.Windows.Documents;

namespace CanvasLib
{
    public delegate void GridRowChangedEventHandler(object sender, GridRowChangedEventArgs e);
    
    /// <summary>
    /// Carries which row changed and how. The action, row index and connectable flag are set by the
    /// three-argument constructor, and dir keeps its default unless a caller assigns it.
    /// </summary>
    public class GridRowChangedEventArgs : EventArgs
    {
        /// <summary>
        /// INSERT_AFTER is pinned to 3, so CREATE is 0, REMOVE is 1 and PUSH is 4. No member has
        /// the value 2, so keep these numbers if values are stored or compared as integers.
        /// </summary>
        public enum x_action_type
        {
            CREATE,
            REMOVE,
            INSERT_AFTER = 3,
            PUSH,
        }

        public enum x_row_direction
        {
            IN,
            OUT,
            BOTH
        }



        public x_action_type action;
        public int rowIdx;
        /// <summary>
        /// Neither constructor sets dir, so every instance starts as BOTH.
        /// </summary>
        public x_row_direction dir = x_row_direction.BOTH;
        public bool isConnectable;

        /// <summary>
        /// With this constructor isConnectable stays false, while the other constructor defaults it
        /// to true.
        /// </summary>
        public GridRowChangedEventArgs() {}

        public GridRowChangedEventArgs( x_action_type action, int rowIdx, bool isConnectable = true)
        {
            this.action = action;
            this.rowIdx = rowIdx;
            this.isConnectable = isConnectable;
        }



    }

    public delegate void GridRowClickHandler(object sender, GridRowClickEventArgs e);

    public class GridRowClickEventArgs : EventArgs
    {
        public enum x_row_direction
        {
            IN,
            OUT
        }

        public int rowIdx;
        public int colIdx;
        public string alias;
        public string var_name;
        public string expression;

        public XSpreadSheet.XSpreadSheetCtrl spreadSheet;
        public int row;
        /// <summary>
        /// A click counts as OUT unless the raiser sets dir to IN.
        /// </summary>
        public x_row_direction dir = x_row_direction.OUT;
        public bool isDblClick = false;
        public bool hasCellEditor = false;


    }
    

    /// <summary>
    /// Hosts its rows either in the ScrollViewer built by the constructor or in a ListView that
    /// replaces Content. Scroll polling and SetWidth check at run time which of the two is present.
    /// </summary>
    public class GridObj : UserControl, IFixedDrawObject 
    {
        public event GridRowChangedEventHandler OnRowChanges;
        public event ScrollerEventHandler OnScroll;
        public event GridRowClickHandler OnRowClick;

                

        /// <summary>
        /// Stored for row drawing; the shown members only assign it.
        /// </summary>
        public double RowHeight;
        public Shape ParentShape
        { get; set; }

        /// <summary>
        /// Indexed by row position. GetRowValue and GetRowExpression read this list, and an index
        /// past its end yields an empty string.
        /// </summary>
        protected List<GridDataRow> data_rows = new List<GridDataRow>();
        /// <summary>
        /// Running row counter used by parseNode as the index of the next row it draws.
        /// </summary>
        protected int linesCount = 0;
        protected ScrollViewer scrollviewer;
        /// <summary>
        /// Last offset reported through OnScroll. Both branches of frameTimer_Tick compare against
        /// it, so an event fires only when the value moves.
        /// </summary>
        protected double lastVerticalOffset = 0;
        /// <summary>
        /// GetBaseData serialises this document. It stays null until something assigns it.
        /// </summary>
        protected XDocument xd;
        public GridObj( Shape parent, double width, double height, double rowHeight)  
        {

            this.ParentShape = parent;
            this.Height = height;
            this.Width = width;
            this.RowHeight = rowHeight;
            // The horizontal bar is hidden and the vertical bar appears only when needed. Zero
            // padding and margin keep the content flush with the control's edges.
            scrollviewer = new ScrollViewer();
            scrollviewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            scrollviewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            scrollviewer.Padding = new Thickness(0);
            scrollviewer.Margin = new Thickness(0);

            // The 20 ms interval is how often the scroll offset is polled, which is the only way
            // OnScroll is raised here.
            DispatcherTimer frameTimer = new DispatcherTimer();
            frameTimer.Interval = new TimeSpan(0, 0, 0, 0, 20);
            frameTimer.Tick += new EventHandler(frameTimer_Tick);
            frameTimer.Start();
            // The timer is also started here so that it runs again after an Unloaded stopped it,
            // and it does not tick while the control is off the visual tree.
            this.Loaded += (s, e) => frameTimer.Start();
            this.Unloaded += (s, e) => frameTimer.Stop();

            // The StackPanel is the default row host. SetWidth only resizes columns when this
            // content is a Grid, and the tick only reads this ScrollViewer when Content is not a
            // ListView.
            scrollviewer.Content = new StackPanel();

            this.Content = scrollviewer;

        }


        /// <summary>
        /// Returns the XML text of xd, or an empty string when xd is null.
        /// </summary>
        public string GetBaseData() {
            if (xd != null)
                return xd.ToString();
                
            else return "";
        }
        /// <summary>
        /// Turns polled scroll offsets into OnScroll events of type EndScroll that carry the new
        /// offset. The ListView branch has to dig the ScrollViewer out of the list's visual tree,
        /// while the other branch reads the constructor's ScrollViewer directly.
        /// </summary>
        protected virtual void frameTimer_Tick(object sender, EventArgs e)
        {
            if (this.Content is ListView)
            {
                ListView listview = this.Content as ListView;
                // Before the ListView's template is applied it has no visual children, so the tick
                // does nothing and tries again 20 ms later.
                if (VisualTreeHelper.GetChildrenCount(listview) == 0) return;

                // Expects the first visual child to be a Decorator wrapping the ScrollViewer. If
                // either cast fails, the tick does nothing.
                Decorator border = VisualTreeHelper.GetChild(listview, 0) as Decorator;
                if (border != null)
                {
                    ScrollViewer scrollView = border.Child as ScrollViewer;
                    if (scrollView != null)
                    {
                        // The offset is scaled by 21 and rounded to one decimal place. For
                        // example, VerticalOffset 2.5 gives 52.5, and a move to 2.504 gives 52.6
                        // and fires a new event.
                        double verticalOffset = Math.Round(scrollView.VerticalOffset * 21, 1);
                        if (verticalOffset != lastVerticalOffset)
                        {
                            lastVerticalOffset = verticalOffset;
                            ScrollEventArgs arg = new ScrollEventArgs(ScrollEventType.EndScroll, lastVerticalOffset);
                            if (OnScroll != null) OnScroll(this, arg);
                        }
                    }
                }
            }
            else
            {
                // Rounded to a whole number, so 12.4 and 11.6 both give 12 and do not fire again
                // once 12 has been reported.
                double verticalOffset = Math.Round(scrollviewer.VerticalOffset );
                if (verticalOffset != lastVerticalOffset)
                {
                    lastVerticalOffset = verticalOffset;
                    ScrollEventArgs arg = new ScrollEventArgs(ScrollEventType.EndScroll, lastVerticalOffset);
                    if (OnScroll != null) OnScroll(this, arg);
                }

            }
        }

        /// <summary>
        /// Sets the control and ScrollViewer width, then splits it across the two columns of
        /// whichever layout is present. A Grid needs at least two column definitions, and a
        /// GridView needs at least two columns.
        /// </summary>
        public virtual void SetWidth(double w) {
            this.Width = w;

            this.scrollviewer.Width = w;
            if (scrollviewer.Content is Grid)
            {
                Grid grid = scrollviewer.Content as Grid;
                grid.Width = w;
                // Each Grid column gets exactly half the width. For example, w = 300 gives two
                // columns of 150.
                grid.ColumnDefinitions[0].Width = new GridLength(w / 2);
                grid.ColumnDefinitions[1].Width = new GridLength(w / 2);
            }
            if (this.Content is ListView)
            {
                GridView gridView = (this.Content as ListView).View as GridView;
                if (gridView != null)
                {
                    // The ListView columns get half the width less 5 and less 13. For example, w =
                    // 300 gives 145 and 137.
                    gridView.Columns[0].Width = this.Width / 2 - 5;
                    gridView.Columns[1].Width = this.Width / 2 - 13;
                }
            }
        }

        public virtual void Compose() { }
        internal virtual void ComposeByXML(XDocument xd, string additionalSchema) { }

        protected virtual ShapeGrid.x_content_direction getPanelType() {return ShapeGrid.x_content_direction.IN; }
        protected virtual void composeHeader( Grid DynamicGrid) {}

        /// <summary>
        /// Walks an XML element tree depth first and draws one row per element at index linesCount.
        /// Non-element nodes such as text and comments return at once, so they add no rows.
        /// </summary>
        private void parseNode(XmlNode node, Grid obj, int offset) {
            if (node.NodeType != XmlNodeType.Element) return;

            string str = "";
            // The indent is one space per nesting level, so a child of the root is labelled "
            // name" and a grandchild "  name".
            for (int i = 0; i < offset; i++) str += " ";
            str += node.Name;

            // An element whose first child is an element is drawn as a bold, non-connectable
            // heading with an empty value. Any other element is drawn with its InnerXml as the
            // value. For example, for <a><b>1</b></a>, row 0 is "a" in bold and row 1 is " b" with
            // value "1".
            if (node.HasChildNodes && node.FirstChild.NodeType == XmlNodeType.Element )
                DrawRow(obj, linesCount, str, "",node, false, true);
            else
                DrawRow(obj, linesCount, str, node.InnerXml,node);
            // Incremented before the children are visited, so each child's row index comes after
            // its parent's.
            linesCount++;

            foreach (XmlNode child in node.ChildNodes) {
                parseNode(child, obj, offset + 1);
            }
        }

        /// <summary>
        /// Events can only be invoked inside the declaring class, so these helpers let subclasses
        /// raise OnRowChanges, OnScroll and OnRowClick. Each does nothing when no handler is
        /// attached.
        /// </summary>
        protected void FireRowChange(object sender, GridRowChangedEventArgs arg)
        {
            if (OnRowChanges != null) OnRowChanges(sender, arg);
        }

        protected void FireScroll(object sender, ScrollEventArgs arg)
        {
            if (OnScroll != null) OnScroll(sender, arg);
        }

        protected void FireRowClick( object sender, GridRowClickEventArgs arg) 
        {
            if (OnRowClick != null) OnRowClick(sender, arg);
        }

        protected virtual void DrawRow(Grid DynamicGrid, int i, string name, string value, XmlNode node, bool isConnectable = true, bool bold = false)
        { }

        /// <summary>
        /// Only the upper bound is checked. An index at or past Count gives "", but idx must not be
        /// negative.
        /// </summary>
        internal virtual string GetRowValue(int idx)
        {
            string result = "";
            if (data_rows.Count > idx) {

                result = data_rows[idx].data;            
            }
            return result;
        }

        internal virtual string GetRowExpression(int idx)
        {
            string result = "";
            if (data_rows.Count > idx)
            {

                result = data_rows[idx].expression;
            }
            // Removes one leading "=", so a stored "=A1+2" is returned as "A1+2", while "A1" is
            // returned unchanged.
            if (result.StartsWith("=")) result = result.Substring(1);
            return result;
        }

        internal virtual void SetRowValue(int idx, string value)
        {

        }

        internal virtual void SetRowExpression(int idx, string value)
        {

        }

        





        /// <summary>
        /// One displayed row: its label, its value and its expression text, the TextBlocks that
        /// show the value and the expression, and the XML node it came from.
        /// </summary>
        protected class GridDataRow
        {
            public string label;
            public string data;
            public string expression;
            public TextBlock textBlock_data;
            public TextBlock textBlock_expression;
            public XmlNode node;

        }

    }
}
