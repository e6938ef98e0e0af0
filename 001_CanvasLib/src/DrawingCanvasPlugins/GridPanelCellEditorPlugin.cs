/*
 * Provides a script-editing cell editor for a grid panel: a CodeBox registered under the key
 * "codebox", whose IntelliSense is filled from the other shapes on the parent shape's canvas.
 * AddEvents and RemoveEvents wire keyboard handlers onto TextBox editors. UpdateEditor loads the
 * cell text and the suggestions for the cell being edited. Tab hands the key back to the
 * spreadsheet, Escape restores the initial value and cancels, and losing focus commits the text
 * unless IntelliSense is showing.
 */
using CanvasLib.CanvasObject;
using CanvasLib.Controls.ScriptBar;
using CodeBoxControl;
using Decorations = CodeBoxControl.Decorations;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using XSpreadSheet.Controls;
using XSpreadSheet.Grid;

namespace CanvasLib.DrawingCanvasPlugins
{
    public class GridPanelCellEditorPlugin : CellEditorBase
    {
        /// <summary>
        /// Must be set before UpdateEditor for suggestions to be built. While it is null, the
        /// canvas scan is skipped and only the gasket's extensions are applied.
        /// </summary>
        public Shape parentShape = null;

        public GridPanelCellEditorPlugin()
        {
            CodeBox cd = new CodeBox
            {
                FontSize = 12,
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                FontFamily = new FontFamily("Consolas"),
                ShowLineNumbers = false,
                LineNumberMarginWidth = 0,
                DecorationScheme = Decorations.DecorationSchemes.EIS,
                AcceptsReturn = true
            };

            TextOptions.SetTextFormattingMode(cd, TextFormattingMode.Ideal);

            // The editor is created once per plugin instance; its text, undo history and
            // suggestions are reloaded by UpdateEditor.
            editorCollection.Add("codebox", cd);
        }

        /// <summary>
        /// While IntelliSense is visible, marking the event handled cancels the focus change, so
        /// the edit stays open. Otherwise the current text is committed through finishEdit.
        /// </summary>
        private void TextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var tb = sender as CodeBox;
            if (tb.IsIntelliSenseVisible)
            {
                e.Handled = true;
                return;
            }

            finishEdit(tb.Text);
        }

        /// <summary>
        /// Tab is swallowed, focus returns to the spreadsheet, and the key is re-raised through
        /// riseKeyDownEvent. Escape restores the initial value before cancelEdit. Other keys pass
        /// through unhandled.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                e.Handled = true;

                Keyboard.Focus(SpreadSheet.SpreadSheet);
                riseKeyDownEvent(e.Key);
            }
            else if (e.Key == Key.Escape)
            {
                e.Handled = true;

                var tb = sender as TextBox;
                tb.Text = getInitialValue();

                cancelEdit();
            }
        }

        protected override void AddEvents(UIElement editor)
        {
            if (editor is TextBox)
            {
                (editor as TextBox).PreviewKeyDown += TextBox_PreviewKeyDown;
                (editor as TextBox).PreviewLostKeyboardFocus += TextBox_PreviewLostKeyboardFocus;
            }
        }

        /// <summary>
        /// Detaches the same handlers AddEvents attached. Skipping this before another AddEvents
        /// would leave each handler subscribed twice and firing twice.
        /// </summary>
        protected override void RemoveEvents(UIElement editor)
        {
            if (editor is TextBox)
            {
                (editor as TextBox).PreviewKeyDown -= TextBox_PreviewKeyDown;
                (editor as TextBox).PreviewLostKeyboardFocus -= TextBox_PreviewLostKeyboardFocus;
            }
        }

        public override void UpdateEditor(UIElement editor, CellEditEventArgs e)
        {
            base.UpdateEditor(editor, e);

            if (editor is CodeBox)
            {
                // A new gasket per call collects suggestions for the edited cell's row and column.
                ScriptEditorGasket sg = new ScriptEditorGasket { owner = parentShape, slotIdx = e.Point.row, colIdx = e.Point.column };
                if (sg.owner != null)
                {
                    // The type tests are ordered, so a shape matching IShapeMultiExpression is
                    // never checked against later branches. Expression and constant outputs skip
                    // the owner, but grid, lookup and slot-panel entries are added even from the
                    // owner.
                    foreach (Shape shape in (parentShape.ctx as DrawingCanvas).shapes) // set aliases for constant expression success execution                        
                    {
                        if (shape is IShapeMultiExpression)
                        {
                            if (shape != sg.owner)
                            {
                                if (shape.outSlotAreas.Count > 0)
                                {
                                    foreach (var kvp in ((IShapeMultiExpression)shape).OutSlotAreasInfo)
                                    {
                                        // Each output slot becomes title.Name; for example, a
                                        // shape titled A with slot X gives A.X.
                                        sg.IntellisenseAddVar(shape.title + "." + kvp.Value.Name);
                                    }
                                }

                            }
                        }
                        else if (shape is ShapeExpression || shape is ShapeConstant)
                        {
                            if (shape != sg.owner)
                            {
                                if (shape.outSlotAreas.Count > 0)
                                    sg.IntellisenseAddVar(shape.title);
                            }
                        }
                        else if (shape is ShapeGrid)
                        {
                            var aliasesList = (shape as ShapeGrid).GetAliases();
                            foreach (var kvp in aliasesList)
                                sg.IntellisenseAddAlias(kvp.Key);
                        }
                        else if (shape is ShapeGridLookup)
                        {
                            var varList = (shape as ShapeGridLookup).GetOutVars();
                            foreach (var kvp in varList)
                                sg.IntellisenseAddExchangeVar(kvp.Value, shape.title);
                        }
                        else if (shape is ShapeSlotPanel)
                        {
                            var varList = (shape as ShapeSlotPanel).GetOutVars();
                            foreach (var kvp in varList)
                                sg.IntellisenseAddSlot("@" + kvp.Key + "@");
                        }
                    }
                    sg.IntellisenseAddFunctions();
                }

                // Runs even without an owner. A null result leaves the CodeBox's existing
                // ExtensionList in place.
                var scExt = sg.GetSimpleExtensions();
                if (scExt != null)
                    (editor as CodeBox).ExtensionList = scExt;
            }

            if (editor is TextBox)
            {
                var textBox = editor as TextBox;

                // Switching undo off and back on clears the undo history, so the loaded value
                // cannot be undone into earlier text.
                textBox.IsUndoEnabled = false;

                textBox.Text = e.oldValue;
                textBox.IsUndoEnabled = true;


                textBox.VerticalAlignment = VerticalAlignment.Stretch;
                textBox.HorizontalAlignment = HorizontalAlignment.Stretch;

                // A non-empty newValue overrides the old value just loaded; an empty or null one
                // keeps oldValue.
                if (!string.IsNullOrEmpty(e.newValue))
                    textBox.Text = e.newValue;

                // The caret goes to the end, so typing appends to the loaded text.
                textBox.CaretIndex = textBox.Text.Length;
                Keyboard.Focus(textBox);
            }
        }
    }
}
