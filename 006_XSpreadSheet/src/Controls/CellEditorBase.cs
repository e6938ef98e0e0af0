/*
 * Base for cell editors that keeps named editor elements and wires them to the sheet control in
 * SpreadSheet. getEditor looks an editor up by name and attaches key and focus handlers to TextBox
 * editors, and resetEditor detaches them. UpdateEditor loads the cell text and focuses the box.
 * Tab and Return hand focus back to the sheet, and losing focus commits the edit. Escape restores
 * the initial value and cancels.
 */
#region using

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using XSpreadSheet;
using XSpreadSheet.Grid;
using System.Windows.Input;

#endregion

namespace XSpreadSheet.Controls {
    public class CellEditorBase {
        

        /// <summary>
        /// Runs on any focus loss, including the one caused by Tab or Return. BeforeCellEditFinish
        /// gets the cell as (column, row) with the initial and current text before the text is
        /// committed.
        /// </summary>
        private void TextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            TextBox box = sender as TextBox;
            if (SpreadSheet.SpreadSheet.BeforeCellEditFinish != null)
                SpreadSheet.SpreadSheet.BeforeCellEditFinish.Invoke(this, new CellEditEventArgs {
                    Point = new SPoint(SpreadSheet.CellEdit_cell.column, SpreadSheet.CellEdit_cell.row),
                    oldValue = SpreadSheet.CellEdit_initial_value,
                    newValue = box.Text
                });

            finishEdit(box.Text);
        }

        /// <summary>
        /// Tab and Return are marked handled so the box never inserts them. Moving focus to the
        /// sheet first fires the lost-focus commit, and only then is the key re-raised so the sheet
        /// can navigate.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Tab || e.Key == Key.Return) {
                e.Handled = true;
                Keyboard.Focus(SpreadSheet.SpreadSheet);
                riseKeyDownEvent(e.Key);
            }
            else if (e.Key == Key.Escape) {
                e.Handled = true;
                TextBox box = sender as TextBox;
                box.Text = getInitialValue();
                cancelEdit();
            }
        }

        protected string getInitialValue() {
            return SpreadSheet.CellEdit_initial_value;
        }

        /// <summary>
        /// Builds a synthetic PreviewKeyDown with timestamp 0 and raises it directly on the sheet
        /// control, so its preview key handlers see the key as if typed there.
        /// </summary>
        protected void riseKeyDownEvent(Key key) {
            SpreadSheet.SpreadSheet.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice,
              PresentationSource.FromVisual(SpreadSheet.SpreadSheet),
              0, key) { RoutedEvent = Keyboard.PreviewKeyDownEvent });
        }

        protected void finishEdit(string text) {
            SpreadSheet.FinishCustomCellEdit(text);
        }

        protected void cancelEdit() {
            SpreadSheet.CancelCustomCellEdit();
        }

        /// <summary>
        /// getEditor calls this on every lookup, so each lookup needs a matching resetEditor.
        /// Otherwise the handlers are attached again and fire more than once.
        /// </summary>
        protected virtual void AddEvents (UIElement editor) {
            if (editor is TextBox) {//if event isn't added or some changes also applying to default text editor
                (editor as TextBox).PreviewKeyDown += new KeyEventHandler(TextBox_PreviewKeyDown);
                (editor as TextBox).PreviewLostKeyboardFocus += new KeyboardFocusChangedEventHandler(TextBox_PreviewLostKeyboardFocus);
            }
        }

        /// <summary>
        /// Removal works with fresh delegate instances because delegates over the same method and
        /// target compare equal.
        /// </summary>
        protected virtual void RemoveEvents (UIElement editor) {
            if (editor is TextBox) {
                (editor as TextBox).PreviewKeyDown -= new KeyEventHandler(TextBox_PreviewKeyDown);
                (editor as TextBox).PreviewLostKeyboardFocus -= new KeyboardFocusChangedEventHandler(TextBox_PreviewLostKeyboardFocus);
            }
        }

        /// <summary>
        /// Undo is off while oldValue is loaded, so it is not an undoable step. A typed first
        /// character then replaces it: oldValue "12" and newValue "5" give text "5" with the caret
        /// at 1.
        /// </summary>
        public virtual void UpdateEditor(UIElement editor, CellEditEventArgs e) {
            if (editor is TextBox) {
                TextBox textEditor = (editor as TextBox);
                textEditor.IsUndoEnabled = false;
                textEditor.Text = e.oldValue;
                textEditor.IsUndoEnabled = true;
                textEditor.VerticalAlignment = VerticalAlignment.Stretch;
                textEditor.HorizontalAlignment = HorizontalAlignment.Stretch;
                if (!String.IsNullOrEmpty(e.newValue)) textEditor.Text = e.newValue; //if first symbol was typed
                textEditor.CaretIndex = textEditor.Text.Length;
                Keyboard.Focus(textEditor);
            }
        }

        /// <summary>
        /// An unknown name returns null without attaching anything.
        /// </summary>
        public UIElement getEditor(string editorName) {
            UIElement editor = null;
            if (editorCollection.TryGetValue(editorName, out editor)) {
                AddEvents(editor);
                return editor;
            } else return null;
        }

        public void resetEditor(UIElement editor) {
            RemoveEvents(editor);
        }

        public bool IsResizable {
            get {
                return _isResizable;
            } set {
                // SpreadSheet must be assigned before this setter runs, because it changes
                // ResizeEditorButton.
                SpreadSheet.ResizeEditorButton.Visibility = 
                    (value ? Visibility.Visible : Visibility.Collapsed); ;
                _isResizable = value;
            }
        }


        private bool _isResizable = true;

    /// <summary>
    /// Every method here dereferences this, so it must be set before any editor is used.
    /// </summary>
    public IXSpreadSheetCtrl SpreadSheet = null;
    public Dictionary<string, UIElement> editorCollection = new Dictionary<string, UIElement>();

}
}
