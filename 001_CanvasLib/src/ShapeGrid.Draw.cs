/*
 * Renders a grid shape onto the drawing canvas: its header, body, collapse arrow, setup link and
 * resize handles. It also builds custom property panels when the shape gains focus and passes
 * row-level data access through to the hosted spreadsheet control held in content. Most accessors
 * return an empty or sentinel value (empty string, -1, empty dictionary, null) when content is
 * null instead of calling it. draw places every element from the shape's x, y, width and height,
 * and IsVisibile decides which body and arrow are shown. getExportData turns the grid rows into
 * TAG or COL lines, chosen by subtype and direction.
 */
using CanvasLib.Controls.ScriptBar;
using SolmeNex.Core;
using SolmeNex.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using XSpreadSheet.Tests;
using XSpreadSheet;
using System.Windows.Documents;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using TextBox = System.Windows.Controls.TextBox;

namespace CanvasLib
{
    public partial class ShapeGrid:Shape, IDataSourceFormSource
    {
        /// <summary>
        /// Reads the value of row idx. value is set to "" first, so a false return because no
        /// content exists leaves an empty string rather than an unassigned one. It returns true
        /// whenever content exists, whatever the row holds.
        /// </summary>
        public bool TryToGetValue(out string value, int idx)
        {
            value = "";
            if (content == null) return false;
            value = content.GetRowValue(idx);
            return true;
        }
        /// <summary>
        /// Writes a value into row idx and does nothing when no content is attached.
        /// </summary>
        public void SetValue(string value, int idx)
        {
            if (content == null) return;
            content.SetRowValue(idx, value);
        }
        /// <summary>
        /// Sets the row-level expression; the trailing false is passed through to SetRowExpression
        /// unchanged.
        /// </summary>
        public void SetExpression(string value, int idx)
        {
            if (content != null)
                content.SetRowExpression(idx, value, false);
        }
        /// <summary>
        /// Does the same as SetExpression for a single cell, addressed by row and column.
        /// </summary>
        public void SetCellExpression(string value, int rowIdx, int colIdx)
        {
            if (content != null)
                content.SetCellExpression(rowIdx, colIdx, value, false);
        }
        /// <summary>
        /// Gives each row whose expression cell is blank a default expression: the row's name
        /// wrapped in pipes, so a row named Total gets |Total|. Row 0 of the matrix is skipped, so
        /// index 1 is the first row handled, and the same index is passed to SetExpression. Complex
        /// name cells are left alone.
        /// </summary>
        public void GenerateExpressionsByName()
        {
            // Matrix 0 is read as a list of rows of cells; column 0 holds the name and column 1
            // the expression.
            List<List<XSpreadSheet.Tests.DataCell>> list = this.GetSpreadSheetCtrl().GetCellsMatrix(0);
            if (list.Count > 0)
            {
                for (int index = 1; index < list.Count; ++index)
                {
                    List<XSpreadSheet.Tests.DataCell> dataCellList = list[index];
                    // A row with only one cell has no expression cell at all and is treated as
                    // blank.
                    if (!dataCellList[0].IsComplex && (dataCellList.Count < 2 || string.IsNullOrWhiteSpace(dataCellList[1].Text)))
                        this.SetExpression("|" + dataCellList[0].Text + "|", index);
                }
            }
            // Runs even when no row was changed, so connections are always rebuilt from the
            // current expressions.
            this.content.RefreshConnectionsByExpression(null);
        }
        /// <summary>
        /// Passes alias generation for row idx to content and returns "" when there is none.
        /// </summary>
        public string GenerateAlias(int idx)
        {
            if (content != null)
                return content.GenerateAlias(idx, false, "");
            return "";
        }
        /// <summary>
        /// Returns -1 when no content exists, so callers get the same not-found value either way.
        /// </summary>
        public int GetRowByAlias(string p)
        {
            if (content != null)
                return content.GetRowByAlias(p);
            return -1;
        }
        /// <summary>
        /// Without content, a fresh empty dictionary is returned, so callers can iterate without a
        /// null check.
        /// </summary>
        public Dictionary<string, int> GetAliases()
        {
            if (content != null)
                return content.GetAliases();
            return new Dictionary<string, int>();
        }
        /// <summary>
        /// Uses the same empty-dictionary fallback as GetAliases.
        /// </summary>
        public Dictionary<string, string> GetExpressions()
        {
            if (content != null)
                return content.GetExpressions();
            return new Dictionary<string, string>();
        }
        /// <summary>
        /// Collects the aliases that Utils.IsValidAlias rejects. Each maps to an adjusted row index
        /// and a replacement name made of "SpecAlias" plus that index. The index drops by one for
        /// every column-0 entry equal to IN_MESSAGE: an alias on row 5 with one such entry gives
        /// (4, "SpecAlias4"). Valid aliases are left out, so an empty result means every alias
        /// passed.
        /// </summary>
        public Dictionary<string, KeyValuePair<int, string>> ValidateAliases()
        {
            var result = new Dictionary<string, KeyValuePair<int, string>>();
            if (content != null)
            {
                var aliases = content.GetAliases();
                foreach (var a in aliases)
                {
                    // A non-empty string from IsValidAlias marks a failed alias; the message text
                    // itself is not kept.
                    string aliasError = Utils.IsValidAlias(a.Key);
                    if (!string.IsNullOrEmpty(aliasError))
                    {
                        var grididx = a.Value;
                        // The decrement counts every IN_MESSAGE entry in the column, not only
                        // those above the alias row.
                        var colList = this.GetSpreadSheetCtrl().SpreadSheet.GetColumnFromMatrix(0);
                        foreach (var c in colList)
                            if (c.Value == "IN_MESSAGE") grididx--;
                        // Keys come from another dictionary's keys, so each alias is added once
                        // and Add does not meet a duplicate.
                        result.Add(a.Key, new KeyValuePair<int, string>(grididx, "SpecAlias" + grididx));
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Returns null, not an empty collection, when no content exists, so callers must check for
        /// it.
        /// </summary>
        public SortedDictionary<int, string> GetPanelElement(int idx)
        {
            if (content != null)
                return content.GetPanelElement(idx);
            return null;
        }
        /// <summary>
        /// Turns a row's pixel position inside the spreadsheet into an offset from the shape's top:
        /// row position plus the content's canvas top minus y. A row at 40 px, in content placed at
        /// canvas top 130, in a shape at y 100, gives 70. Returns 0 without content.
        /// </summary>
        public double GetRowOffset(int idx)
        {
            if (content == null) return 0;
            // Requires the hosted control's Content to be an XSpreadSheetCtrl; the cast throws
            // InvalidCastException for any other type.
            return ((XSpreadSheetCtrl)content.Content).GetRowVerticalPositionPx(idx)
                    + Canvas.GetTop(content) - y;
        }
        /// <summary>
        /// Scrolls the hosted grid so that row idx is shown; does nothing without content.
        /// </summary>
        public void ScrollToSlot(int idx)
        {
            if (content == null) return;
            content.ScrollToRow(idx);
        }
        /// <summary>
        /// Builds export lines from the grid's base data. Outgoing source or XSLT-source shapes
        /// emit one TAG line for each row whose fourth column holds an alias. Incoming shapes emit
        /// one COL line for each row with an expression in column 1, using column 0 as the tag. Any
        /// other subtype and direction pair returns "".
        /// </summary>
        public override string getExportData()
        {
            string r = "";
            var list = content.GetBaseData(-1, false, true);

            if ((type == EShapeTypes.SubType.xSource || type == EShapeTypes.SubType.xXSLTSource) && direction == x_content_direction.OUT)
            {
                // idx counts only emitted tags, so rows without an alias leave no gap in the
                // numbering.
                int idx = 1;
                for (int i = 0; i < list.Count; i++)
                {
                    // Rows shorter than four cells have no alias column and are skipped.
                    if (list[i].Count < 4) continue;
                    var al = list[i][3].Text;
                    if (!string.IsNullOrEmpty(al))
                    {
                        // Pipes are stripped from the alias: |Amount| as the third emitted row
                        // becomes ID="3" with ALIAS="Amount".
                        r += "<TAG ID=\"" + (idx++) + "\" XMLPATH=\"\" ELEMENTTYPE=\"XMLNode\" ALIAS=\"" + al.Replace("|","")
                               + "\"/>\n";
                    }
                }
            }
            else if (direction == x_content_direction.IN)
            {
                int idx = 1;
                for (int i = 0; i < list.Count; i++)
                {
                    // A row needs at least the name cell and the expression cell to be exported.
                    if (list[i].Count < 2) continue;
                    var tag = list[i][0].Text;
                    var exp = list[i][1].Text;

                    // A row with an empty expression produces no line even if it has a tag; a null
                    // tag is written as an empty attribute.
                    if (!string.IsNullOrEmpty(exp))
                    {
                        // In the tag and the expression, ampersands are replaced first, then quotes,
                        // > and <, so the output of one replacement is never matched by a later one.
                        r += "<COL TAG=\"" + (tag ?? "").Replace("&", "&amp;").Replace("\"", "&quot;").Replace(">", "&gt;").Replace("<", "&lt;")
                               + "\" EXPRESSION=\"" + exp.Replace("&", "&amp;").Replace("\"", "&quot;").Replace(">", "&gt;").Replace("<", "&lt;")
                               + "\"/>\n";
                    }
                }
            }
            return r;
        }
        #region focus
        /// <summary>
        /// Losing focus does nothing here. On gaining focus, three cases get their own property
        /// panel: receivers on an Xs worksheet, join dataset shapes and join result shapes. All
        /// other shapes, including receivers on other worksheet types, fall back to the base panel.
        /// </summary>
        protected override void FocusSet(bool value)
        {
            if (!value) return;
            switch (type)
            {
                case EShapeTypes.SubType.xReceiver:
                    // GetWorksheet is checked for null before its type is read; the type decides
                    // whether the condition editor is offered.
                    if ((this.ctx as IDrawingCanvas).GetWorksheet() != null && (this.ctx as IDrawingCanvas).GetWorksheet().xtype == WorkSheetType.Xs)
                    {
                        StackPanel s = new StackPanel();
                        List<List<FrameworkElement>> props = new List<List<FrameworkElement>>();

                        props.Add(PropsHelper.GetPropLine("Name", title));
                        props.Add(PropsHelper.GetPropLine("Source", ""));
                        // The condition box writes back to ConditionExpression on every text
                        // change, so there is no separate apply step.
                        var l3 = PropsHelper.GetEditableCodeBoxLine("Condition",ConditionExpression);

                        ((TextBox)(l3[1])).TextChanged += (sender, e) =>
                        {
                            ConditionExpression = ((TextBox)sender).Text;
                        };
                        props.Add(l3);
                        s.Children.Add((PropsHelper.GetPropGrid(props)));
                        (this.ctx as IDrawingCanvas).props_win_content.Content = s;
                        (this.ctx as IDrawingCanvas).SetScriptGasket(new ScriptEditorGasket());
                    }
                    else
                        base.FocusSet(value);                
                    break;
                case EShapeTypes.SubType.xTranslatorJoinDataSet:
                    {
                        StackPanel s = new StackPanel();
                        List<List<FrameworkElement>> props = new List<List<FrameworkElement>>();
                        List<FrameworkElement> l = null;
                        // Renaming is allowed only while the shape has no outgoing relations;
                        // otherwise a read-only line carrying the outgoing-connections message is
                        // shown.
                        if (!HasOutgoingRelations())
                        {
                            l = PropsHelper.GetEditablePropLine("Name", title, null);
                            ((TextBox)(l[1])).TextChanged += (sender, e) =>
                            {
                                // Each text change updates the title and refreshes the canvas, so
                                // the header label follows the edit.
                                title = ((TextBox)sender).Text;
                                (this.ctx as IDrawingCanvas).Refresh();
                            };
                        }
                        else
                            l = PropsHelper.GetReadOnlyPropLine("Name", title, "Object has outgoing connections!");
                        
                        props.Add(l);
                        s.Children.Add((PropsHelper.GetPropGrid(props)));
                        (this.ctx as IDrawingCanvas).props_win_content.Content = s;
                    }
                    break;
                // Two combo boxes bind dataStore entries join_type and output_format. A stored
                // non-empty value preselects its item through Text; otherwise index 0 (Inner Join,
                // STAR) is selected. The handlers are attached only after this initial selection,
                // so showing the default does not write it to dataStore; the key stays absent
                // until the user picks an item.
                case EShapeTypes.SubType.xTranslatorJoinResult:
                    {
                        StackPanel s = new StackPanel();
                        List<List<FrameworkElement>> props = new List<List<FrameworkElement>>();
                        var tCbx = new ComboBox();
                        tCbx.FontSize = 10;
                        tCbx.VerticalAlignment = VerticalAlignment.Center;
                        tCbx.FontFamily = new FontFamily("&quot;Lucida Sans&quot;,&quot;Lucida Grande&quot;,Arial,Helvetica,sans-serif");

                        tCbx.BorderThickness = new System.Windows.Thickness(0);
                        tCbx.ItemsSource = new List<string>() { "Inner Join","Left Outer Join","Right Outer Join",
                             "Full Outer Join","Left Diff","Right Diff","Full Diff"};
                        if (dataStore.ContainsKey("join_type") && !string.IsNullOrEmpty(dataStore["join_type"]))
                            tCbx.Text = dataStore["join_type"];
                        else
                        {
                            tCbx.SelectedIndex = 0;
                        }
                        // The third slot is null, so this property row has only a label and an
                        // editor.
                        var l = new List<FrameworkElement>() { PropsHelper.GetSimpleText("Join Type"),
                                    tCbx, null };

                            tCbx.SelectionChanged += (sender, e) =>
                            {
                                dataStore["join_type"] = e.AddedItems[0] as string;
                            };

                        props.Add(l);

                        // The variable is reused for the second box; the first box's handler reads
                        // its own event, so reassigning tCbx does not affect it.
                        tCbx = new ComboBox();
                        tCbx.FontSize = 10;
                        tCbx.VerticalAlignment = VerticalAlignment.Center;
                        tCbx.FontFamily = new FontFamily("&quot;Lucida Sans&quot;,&quot;Lucida Grande&quot;,Arial,Helvetica,sans-serif");

                        tCbx.BorderThickness = new System.Windows.Thickness(0);
                        tCbx.ItemsSource = new List<string>() { "STAR", "TAGVALUE","XML"};
                        if (dataStore.ContainsKey("output_format") && !string.IsNullOrEmpty(dataStore["output_format"]))
                            tCbx.Text = dataStore["output_format"];
                        else
                        {
                            tCbx.SelectedIndex = 0;
                        }
                        l = new List<FrameworkElement>() { PropsHelper.GetSimpleText("Output format"),
                                    tCbx, null };

                        tCbx.SelectionChanged += (sender, e) =>
                        {
                            dataStore["output_format"] = e.AddedItems[0] as string;
                        };

                        props.Add(l);
                        s.Children.Add((PropsHelper.GetPropGrid(props)));
                        (this.ctx as IDrawingCanvas).props_win_content.Content = s;
                    }
                    break;
                default:
                    base.FocusSet(value);
                    break;
            }
        }

        #endregion
        /// <summary>
        /// Returns the first overlay name of the current worksheet, or "" when the overlay list is
        /// null or empty.
        /// </summary>
        public string GetOverlayName()
        {
            var names = (this.ctx as IDrawingCanvas).GetWorksheet().xNamesOverlay;
            if (names != null && names.Length > 0)
                return names[0];
            return "";
        }

        /// <summary>
        /// Adds every visual part of the shape to the canvas in a fixed order. The order is slots,
        /// frame, header label, header icon, validation icon, body, setup link, extension button,
        /// resize handles, then the refresh control. With equal z-index on a WPF Canvas, later
        /// additions draw over earlier ones.
        /// </summary>
        public override void draw()
        {
            CreateHeaderIcon();
            // Clearing the cached formatted title makes the drawer rebuild it from the current
            // title.
            _drawer.titleFormattedText = null;

            #region calibrate size
            // A collapsed shape that can minimize shrinks to collapsed_height, except join-key
            // shapes, which keep their height.
            if (this.isShapeCanMinimize() && IsVisibile == Visibility.Collapsed)
            {
                if(type != EShapeTypes.SubType.xTranslatorJoinKeys)
                    height = collapsed_height;
            }
            #endregion
            
            #region slots drawing
            // Each slot receives its index so it can place itself; false is passed through
            // unchanged.
            for (int i = 0; i < inSlotAreas.Count; i++)
                inSlotAreas[i].draw(i, false);
            for (int i = 0; i < outSlotAreas.Count; i++)
                outSlotAreas[i].draw(i, false);
            #endregion

            #region shape drawing
            Canvas.SetLeft(_drawer, x);
            Canvas.SetTop(_drawer, y);
            this.ctx.AddToCanvas(_drawer);
            #endregion

            #region header drawing
            // The label is bold while focused. It shifts 17 px right when a header icon exists: a
            // shape at x 100 puts the label at 126 rather than 109.
            var t = DrawHelper.GetHeaderLabel(this, title);
            if (InFocus) t.FontWeight = FontWeights.Bold;
            else t.FontWeight = FontWeights.Normal;
            t.Cursor = Cursors.SizeAll;
            Canvas.SetTop(t, y + 5);
            if (header_icon != null) Canvas.SetLeft(t, x + 9 + 17);
            else Canvas.SetLeft(t, x + 9);

            this.ctx.AddToCanvas(t);
            #endregion

            #region draw header icons
            // Hit testing is turned off so clicks on the icon reach the header elements beneath
            // it.
            if (header_vector_icon != null)
            {
                header_vector_icon.IsHitTestVisible = false;
                Canvas.SetTop(header_vector_icon, y + 3);
                Canvas.SetLeft(header_vector_icon, x + 3);
                this.ctx.AddToCanvas(header_vector_icon);
            }
            #endregion

            drawValidationIcon();                        
            
            #region body drawing
            // With alternative content, the collapsed state shows that content in place of the
            // grid, and the visible state shows the grid.
            if (hasAlternativeContent)
            {
                if (IsVisibile == Visibility.Collapsed)
                {
                    Canvas.SetLeft(alternative_content, x + 1);
                    Canvas.SetTop(alternative_content, y + _head_height);
                    this.ctx.AddToCanvas(alternative_content);

                    // The arrow sits 17 px in from the right edge and 6 px below the top. The
                    // nearly invisible 10x10 rectangle placed just left of it is the click target.
                    var arx = x + width - 17 ; var ary = y + 6;
                    var arrow = DrawHelper.GetContainerArrow(arx, ary, Colors.Black, 9);
                    this.ctx.AddToCanvas(arrow);
                    Rectangle rct2 = DrawHelper.GetRectangle(10, 10, new SolidColorBrush(Colors.Transparent), new SolidColorBrush(Color.FromArgb(0x01, 0xff, 0xff, 0xff)), 0.5);
                    rct2.Cursor = Cursors.Hand;
                    Canvas.SetTop(rct2, ary - 1);
                    Canvas.SetLeft(rct2, arx - 10);
                    this.ctx.AddToCanvas(rct2);
                    rct2.MouseLeftButtonUp += (sender, e) =>
                    {
                        // A click while collapsed sets IsVisibile to Visible.
                        IsVisibile = Visibility.Visible;
                    };
                    drawCondition();
                }
                else
                {
                    content.Visibility = Visibility.Visible;
                    Canvas.SetLeft(content, x + 1);
                    Canvas.SetTop(content, y + _head_height);
                    this.ctx.AddToCanvas(content);

                    // The expanded arrow sits one pixel further left and is turned 180 degrees
                    // about a point near its middle, so it points the other way.
                    var arx = x + width - 18; var ary = y + 6;
                    var arrow = DrawHelper.GetContainerArrow(arx, ary, Colors.Black, 9);
                    this.ctx.AddToCanvas(arrow);
                    arrow.RenderTransform = new RotateTransform {
                    CenterX = arx - 4, CenterY = ary + 4, Angle = 180 };
                    
                    Rectangle rct2 = DrawHelper.GetRectangle(10, 10, new SolidColorBrush(Colors.Transparent), new SolidColorBrush(Color.FromArgb(0x01, 0xff, 0xff, 0xff)), 0.5);
                    Canvas.SetTop(rct2, ary - 1);
                    Canvas.SetLeft(rct2, arx - 10);
                    rct2.Cursor = Cursors.Hand;
                    this.ctx.AddToCanvas(rct2);
                    rct2.MouseLeftButtonUp += (sender, e) =>
                    {
                    };
                }
            }
            else
            {
                // Without alternative content the grid is always added to the canvas; only its
                // Visibility follows the collapsed state.
                Canvas.SetLeft(content, x + 1);
                Canvas.SetTop(content, y + _head_height);
                this.ctx.AddToCanvas(content);
                if (this.isShapeCanMinimize())
                {
                    if (IsVisibile == Visibility.Collapsed)
                    {
                        content.Visibility = Visibility.Collapsed;
                        var arx = x + width - 17; var ary = y + 6;
                        var arrow = DrawHelper.GetContainerArrow(arx, ary, Colors.Black, 9);

                        this.ctx.AddToCanvas(arrow);
                        Rectangle rct2 = DrawHelper.GetRectangle(10, 10, new SolidColorBrush(Colors.Transparent), new SolidColorBrush(Color.FromArgb(0x01, 0xff, 0xff, 0xff)), 0.5);

                        rct2.Cursor = Cursors.Hand;
                        Canvas.SetTop(rct2, ary - 1);
                        Canvas.SetLeft(rct2, arx - 10);
                        this.ctx.AddToCanvas(rct2);
                        // A click expands the shape; the handler in the visible branch below
                        // collapses it again.
                        rct2.MouseLeftButtonUp += (sender, e) =>
                        {
                            IsVisibile = Visibility.Visible;
                        };
                        drawCondition();
                    }
                    else
                    {
                        content.Visibility = Visibility.Visible;
                        var arx = x + width - 18; var ary = y + 6;
                        var arrow = DrawHelper.GetContainerArrow(arx, ary, Colors.Black, 9);
                        this.ctx.AddToCanvas(arrow);
                        arrow.RenderTransform = new RotateTransform
                        {
                            CenterX = arx - 4,
                            CenterY = ary + 4,
                            Angle = 180
                        };

                        Rectangle rct2 = DrawHelper.GetRectangle(10, 10, new SolidColorBrush(Colors.Transparent), new SolidColorBrush(Color.FromArgb(0x01, 255, 255, 255)), 0.5);
                        Canvas.SetTop(rct2, ary - 1);
                        Canvas.SetLeft(rct2, arx - 10);
                        rct2.Cursor = Cursors.Hand;
                        this.ctx.AddToCanvas(rct2);
                        rct2.MouseLeftButtonUp += (sender, e) =>
                        {
                            IsVisibile = Visibility.Collapsed;
                        };
                    }
                    // For receivers on an Xs worksheet, drawCondition runs here in both states,
                    // even after the collapsed branch has already called it.
                    if (type == EShapeTypes.SubType.xReceiver)
                        if ((this.ctx as IDrawingCanvas).GetWorksheet() != null && (this.ctx as IDrawingCanvas).GetWorksheet().xtype == WorkSheetType.Xs)
                        {
                            drawCondition();
                        }
                }
            }
            #endregion

            #region setsource
            // The subtype picks the setup link's caption; other subtypes get none, and no link is
            // drawn.
            string setsource = null;
            switch (this.type)
            {
                case EShapeTypes.SubType.xSource:
                case EShapeTypes.SubType.xXSLTSource:
                case EShapeTypes.SubType.xTranslatorJoinDataSet:
                    setsource = "set source...";
                    break;
                case EShapeTypes.SubType.xReceiver:
                case EShapeTypes.SubType.xXSLTReceiver:
                    setsource = "set destination...";
                    break;
                case EShapeTypes.SubType.xIncludeInterfaceOut:
                case EShapeTypes.SubType.xIncludeInterfaceIn:
                case EShapeTypes.SubType.xStreamingOutput:
                    setsource = "fill...";
                    break;
            }
            if(!string.IsNullOrEmpty(setsource))
            {
                 var drawsetsource = true;
                // On a shape that can minimize, the link is drawn only while it is expanded.
                if (isShapeCanMinimize() && IsVisibile != Visibility.Visible)
                {
                    drawsetsource = false;
                }

                if(drawsetsource)
                {
                    var tb = new TextBlock() { FontFamily = new FontFamily("Arial,Helvetica,sans-serif"), Text = setsource, FontSize = 10, FontWeight = FontWeights.Bold, TextDecorations = TextDecorations.Underline, Cursor = Cursors.Hand, Background = Brushes.Transparent };
                    // In read-only mode the link is still drawn, but clicking it does nothing.
                    if (!IsReadOnly) tb.MouseLeftButtonUp += setsource_Click;
                    // The link sits 17 px above the bottom edge and 10 px in from the left.
                    Canvas.SetTop(tb, y + height - 17);
                    Canvas.SetLeft(tb, x + 10);
                    this.ctx.AddToCanvas(tb);
                }
            }
            #endregion

            DrawExtensionButton();

            drawResizer();
            drawRefresh();
        }
        /// <summary>
        /// Draws column captions above the grid, placed by direction. IN has Name, Expression and
        /// Value at thirds of the content width after a 20 px margin. BOTH has InMap and OutMap at
        /// halves with the same margin. Other directions have Name and Value at halves after 1 px.
        /// For a 300 px wide IN grid at x 0, the captions start at 30, 130 and 230.
        /// </summary>
        protected void drawGridHead()
        {
            var ctrl = this;
            double n_name_x, n_expression_x, n_value_x=0;
            
            if (direction == x_content_direction.IN || direction == x_content_direction.BOTH)
                n_name_x = ctrl.x + 20;
            else
                n_name_x = ctrl.x + 1;
            if (direction == x_content_direction.IN)
                n_expression_x = ctrl.x + 20 + ctrl.content.Width / 3;
            else if (direction == x_content_direction.BOTH)
                n_expression_x = ctrl.x + 20 + ctrl.content.Width / 2;
            else
                n_expression_x = ctrl.x + ctrl.content.Width / 2 + 1;
            if (direction == x_content_direction.IN)
                n_value_x = ctrl.x + 20 + ctrl.content.Width / 3 * 2;
            
            TextBlock t = new TextBlock();
            t.FontFamily = new FontFamily("Arial,Helvetica,sans-serif");
            t.Text = direction == x_content_direction.BOTH ? "InMap" : "Name";
            t.FontSize = 10;
            t.FontWeight = FontWeights.Bold;
            // Captions sit 27 px below the shape's top, under the header.
            Canvas.SetTop(t, ctrl.y + 22 + 5);
            Canvas.SetLeft(t, n_name_x + 10);
            this.ctx.AddToCanvas(t);

            t = new TextBlock();
            t.FontFamily = new FontFamily("Arial,Helvetica,sans-serif");
            t.Text = direction == x_content_direction.BOTH ? "OutMap" : 
                     (direction == x_content_direction.IN) ? "Expression" : "Value";
            t.FontSize = 10;
            t.FontWeight = FontWeights.Bold;
            Canvas.SetTop(t, ctrl.y + 22 + 5);
            Canvas.SetLeft(t, n_expression_x + 10);
            this.ctx.AddToCanvas(t);

            if (direction == x_content_direction.IN)
            {
                t = new TextBlock();
                t.FontFamily = new FontFamily("Arial,Helvetica,sans-serif");
                t.Text = "Value";
                t.FontSize = 10;
                t.FontWeight = FontWeights.Bold;
                Canvas.SetTop(t, ctrl.y + 22 + 5);
                Canvas.SetLeft(t, n_value_x + 10);
                this.ctx.AddToCanvas(t);
            }         
        }

        /// <summary>
        /// Adds eight transparent hit areas that show resize cursors: top and bottom strips, left
        /// and right strips, and four corner squares, each resizeBorderSize thick. Nothing is added
        /// while a shape that can minimize is collapsed.
        /// </summary>
        private void drawResizer()
        {
            Rectangle rct = null;
            var size = resizeBorderSize;

            if (this.isShapeCanMinimize() && IsVisibile == Visibility.Collapsed)
                return;

            #region resizer
            // Arguments read as height then width. The strips span only between the corners: with
            // size 5 and width 200, the top strip is 190 wide and starts at x + 5.
            rct = DrawHelper.GetRectangle(size, width - size * 2, Brushes.Transparent, Brushes.Transparent, 1);
            rct.Cursor = Cursors.SizeNS;
            Canvas.SetLeft(rct, x + size);
            Canvas.SetTop(rct, y);
            this.ctx.AddToCanvas(rct);

            rct = DrawHelper.GetRectangle(size, width - size * 2, Brushes.Transparent, Brushes.Transparent, 1);
            rct.Cursor = Cursors.SizeNS;
            Canvas.SetLeft(rct, x + size);
            Canvas.SetTop(rct, y + height - size);
            this.ctx.AddToCanvas(rct);

            rct = DrawHelper.GetRectangle(height - size * 2, size, Brushes.Transparent, Brushes.Transparent, 1);
            rct.Cursor = Cursors.SizeWE;
            Canvas.SetLeft(rct, x);
            Canvas.SetTop(rct, y + size);
            this.ctx.AddToCanvas(rct);

            rct = DrawHelper.GetRectangle(height - size * 2, size, Brushes.Transparent, Brushes.Transparent, 1);
            rct.Cursor = Cursors.SizeWE;
            Canvas.SetLeft(rct, x + width - size);
            Canvas.SetTop(rct, y + size);
            this.ctx.AddToCanvas(rct);

            // The top-left and bottom-right corners use the NWSE cursor; the other two corners use
            // NESW.
            rct = DrawHelper.GetRectangle(size, size, Brushes.Transparent, Brushes.Transparent, 1);
            rct.Cursor = Cursors.SizeNWSE;
            Canvas.SetLeft(rct, x);
            Canvas.SetTop(rct, y);
            this.ctx.AddToCanvas(rct);

            rct = DrawHelper.GetRectangle(size, size, Brushes.Transparent, Brushes.Transparent, 1);
            rct.Cursor = Cursors.SizeNWSE;
            Canvas.SetLeft(rct, x + width - size);
            Canvas.SetTop(rct, y + height - size);
            this.ctx.AddToCanvas(rct);

            rct = DrawHelper.GetRectangle(size, size, Brushes.Transparent, Brushes.Transparent, 1);
            rct.Cursor = Cursors.SizeNESW;
            Canvas.SetLeft(rct, x + width - size);
            Canvas.SetTop(rct, y);
            this.ctx.AddToCanvas(rct);

            rct = DrawHelper.GetRectangle(size, size, Brushes.Transparent, Brushes.Transparent, 1);
            rct.Cursor = Cursors.SizeNESW;
            Canvas.SetLeft(rct, x);
            Canvas.SetTop(rct, y + height - size);
            this.ctx.AddToCanvas(rct);
            #endregion
        }
    }
}
