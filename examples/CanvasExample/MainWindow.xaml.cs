using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using CanvasLib;
using CanvasLib.CanvasObject;

namespace CanvasExample
{
    /// <summary>
    /// The host's part of an editable canvas: the canvas unlocked, its script bar and properties
    /// panel shown, shapes added, and the edit keys passed to the canvas.
    /// </summary>
    public partial class MainWindow : Window
    {
        DrawingCanvas Drawing => container.draw_control;

        public MainWindow()
        {
            InitializeComponent();
            Drawing.IsLocked = false;
            Drawing.IsMonitoringMode = false;
            scriptBarHost.Content = Drawing.script_bar;
            propsHost.Content = Drawing.props_win_content;
            // The empty canvas is the first undo state.
            Drawing.Undo_ClearAll();
        }

        void AddShape_Click(object sender, RoutedEventArgs e)
        {
            var subtype = (EShapeTypes.SubType)Enum.Parse(typeof(EShapeTypes.SubType), (string)((FrameworkElement)sender).Tag);
            var type = subtype == EShapeTypes.SubType.xFxExpression ? EShapeTypes.Type.TRANSLATOR_OBJS : EShapeTypes.Type.COMPOSITE_OBJECT;
            // Each new shape goes right of the last one.
            Drawing.AddShape(type, subtype, new Point(30 + 300 * Drawing.shapes.Count, 30));
        }

        void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Keys typed into the script bar or a grid cell stay there.
            if (e.OriginalSource is TextBoxBase) return;
            bool ctrl = Keyboard.Modifiers == ModifierKeys.Control;
            if (ctrl && e.Key == Key.Z) Drawing.Undo();
            else if (ctrl && e.Key == Key.Y) Drawing.Redo();
            else if (ctrl && e.Key == Key.C) Drawing.Clipboard_Copy();
            else if (ctrl && e.Key == Key.X) Drawing.Clipboard_Cut();
            else if (ctrl && e.Key == Key.V) Drawing.Clipboard_Paste();
            else if (e.Key == Key.Delete) Drawing.DeleteFocusedObject();
            else return;
            e.Handled = true;
        }
    }
}
