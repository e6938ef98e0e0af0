/*
 * Shows a workflow diagram on a locked DrawingCanvas and lets the user zoom it. Stored data, which
 * may be wrapped in an eisdata element, is unwrapped by PrepareWorksheetFile, restored onto the
 * canvas by ShowData, and then shifted by AlignViewport so the shapes start near the top-left
 * corner. Zoom is driven by slider1: its change handler scales the drawing container, and two fit
 * helpers compute slider values from the shapes' positions. Double-clicks on task shapes are
 * passed on through ShapeDblClick. A percentage converter and a Slider subclass format a slider's
 * drag tooltip.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;

using Aga.Controls.Tree;

using CanvasLib;
using CanvasLib.CanvasObject;
using CanvasLib.Objects;

using SolmeNex;
using SolmeNex.Core;
using SolmeNex.Interfaces;



using Shape = CanvasLib.Shape;
using TextBlock = System.Windows.Controls.TextBlock;

namespace RegressionTool.Components
{
    /// <summary>
    /// Interaction logic for SimpleWorkflowEditor.xaml
    /// </summary>
    public partial class SimpleWorkflowEditor : UserControl
    {
        public delegate void ShapeDblClickHandler(object sender, EventArgs e);

        /// <summary>
        /// Raised only for double-clicks on shapes of type ShapeTask, with the canvas's sender and
        /// event args passed through unchanged.
        /// </summary>
        public event ShapeDblClickHandler ShapeDblClick;
        Dictionary<string, string> cash = new Dictionary<string, string>();

        public SimpleWorkflowEditor()
        {
            InitializeComponent();

            // The canvas is set up read-only: straight connectors, locked editing and monitoring
            // mode off.
            GetDrawingCanvas().LinesType = eLineType.xStraight;
            GetDrawingCanvas().IsLocked = true;
            GetDrawingCanvas().IsMonitoringMode = false;
            GetDrawingCanvas().OnShapeDblClick += SimpleWorkflowEditor_OnShapeDblClick;

            GetDrawingCanvas().props_win_content.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            GetDrawingCanvas().props_win_content.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            // The canvas's property panel is re-parented into this control's PropertiesContainer,
            // with its own scroll bars hidden.
            PropertiesContainer.Children.Add(GetDrawingCanvas().props_win_content);
        }

        void SimpleWorkflowEditor_OnShapeDblClick(object sender, DrawAreaClickEventArgs e)
        {
            var shape = sender as Shape;
            // The 'as' cast yields null for non-Shape senders, so those clicks and all non-task
            // shapes are dropped silently.
            if (shape != null && shape.type == EShapeTypes.SubType.ShapeTask)
            {
                if (ShapeDblClick != null)
                {
                    ShapeDblClick(sender, e);
                }
            }
        }

        public DrawingCanvas GetDrawingCanvas()
        {
            return drawarea_container1.draw_control;
        }
        public void ShowData(string storedData)
        {
            // Null or empty input leaves the current canvas and its content unchanged.
            if (String.IsNullOrEmpty(storedData)) return;
            GetDrawingCanvas().RestoreFromState(storedData, true, false);

            // Alignment runs after the restore, so it works on the shapes just loaded.
            AlignViewport();
        }
        public void PrepareAndShowData(string dataToPrepare)
        {
            ShowData(PrepareWorksheetFile(dataToPrepare));
        }
        public void Clear()
        {
            // Only hides the scroll area and the zoom control; shapes already on the canvas are
            // not removed.
            scrollViewer_area.Visibility = Visibility.Collapsed;
            zoomer.Visibility = Visibility.Collapsed;
        }

        private void AlignViewport()
        {
            // Start begins at int.MaxValue so the first shape always lowers it to that shape's
            // top-left corner.
            Point start = new Point(int.MaxValue, int.MaxValue);
            Point end = new Point(0, 0);

            foreach (Shape shape in GetDrawingCanvas().shapes)
            {
                if (shape.x < start.X)
                    start.X = shape.x;

                if (shape.y < start.Y)
                    start.Y = shape.y;

                if (shape.x + shape.width > end.X)
                    end.X = shape.x + shape.width;

                if (shape.y + shape.height > end.Y)
                    end.Y = shape.y + shape.height;
            }

            end.X = end.X - start.X + 30;
            end.Y += end.Y - start.Y + 30;

            foreach (Shape shape in GetDrawingCanvas().shapes)
            {
                // Each shape is moved so the smallest x lands at 30 and the smallest y at 45; a
                // shape at (130, 245) with minimum (100, 200) goes to (60, 90).
                shape.move(new Point(shape.x - start.X + 30, shape.y - start.Y + 45));
            }
        }

        /// <summary>
        /// Returns a zoom that fits the area from the origin to the farthest right and bottom
        /// edges, plus a 60-unit margin, into this control's current size.
        /// </summary>
        private double FitToScreenScale()
        {
            Point start = new Point(int.MaxValue, int.MaxValue);
            Point end = new Point(0, 0);

            foreach (Shape shape in GetDrawingCanvas().shapes)
            {
                if (shape.x < start.X)
                    start.X = shape.x;

                if (shape.y < start.Y)
                    start.Y = shape.y;

                if (shape.x + shape.width > end.X)
                    end.X = shape.x + shape.width;

                if (shape.y + shape.height > end.Y)
                    end.Y = shape.y + shape.height;
            }

            end.X += 60;
            end.Y += 60;

            double newXredaw = ActualWidth / end.X;
            double newYredaw = ActualHeight / end.Y;

            // The smaller ratio wins so both axes fit: a 1000x600 control with edges at 740 and
            // 1140 gives min(1000/800, 600/1200) = 0.5, which is then kept within 0.1 to 2. With
            // no shapes the extent is 60 by 60, which usually clamps to 2.
            double scale = Math.Round(Math.Min(newXredaw, newYredaw), 2);
            if (scale < 0.1)
                scale = 0.1;
            if (scale > 2)
                scale = 2;

            return scale;
        }
        private double StartFitToScreenScale()
        {
            // Точка отсчета
            Point offsetPoint = new Point(0, 0);

            // Диагональ монитора
            Point monitorDiagonal = new Point(GetDrawingCanvas().ActualWidth, GetDrawingCanvas().ActualHeight);

            // Самый близкий к точке отсчета блок
            KeyValuePair<double, Shape> closest = new KeyValuePair<double, Shape>();

            // Самый далекий от точки отсчета блок
            KeyValuePair<double, Shape> most_far = new KeyValuePair<double, Shape>();

            // Each shape is measured by the distance of its bottom-right corner from the origin;
            // with equal distances the later shape becomes the closest one.
            foreach (Shape shape in GetDrawingCanvas().shapes)
            {
                double IdX = shape.x + shape.width - offsetPoint.X;
                double IdY = shape.y + shape.height - offsetPoint.Y;

                double distance = Math.Sqrt(IdX * IdX + IdY * IdY);

                if (closest.Key >= distance || closest.Value == null)
                    closest = new KeyValuePair<double, Shape>(distance, shape);

                if (most_far.Key < distance || most_far.Value == null)
                    most_far = new KeyValuePair<double, Shape>(distance, shape);
            }

            // With no shapes both entries keep null values and this line throws, which
            // ScaleSliderToContent absorbs.
            double DiagXy = most_far.Value.x - closest.Value.x;

            double DiagYx = most_far.Value.y - closest.Value.y;

            // Сравнение какой параметр больше, если ширина больше - то масштабируем к ширине монитора, если длиннее - то к высоте
            double newXredaw;
            // Only the larger of the two spans is fitted: closest at x 100, farthest at x 900 with
            // a y span of 400 gives 800 and uses the width, so a 500-wide control yields 0.625,
            // clamped up to 0.75. A single shape gives 0 spans, an infinite ratio and a zoom of 1.
            if (DiagXy >= DiagYx)
                newXredaw = this.ActualWidth / DiagXy;
            else
                newXredaw = this.ActualHeight / DiagYx;


            double scale = Math.Round(newXredaw, 2);

            // Ограничение зуммирования
            if (scale <= 0.75)
                scale = 0.75;
            if (scale > 1)
                scale = 1;

            return scale;
        }

        private void ShowError(string error)
        {
            ErrorDescr.Text = error;
            ErrorCard.Visibility = Visibility.Visible;
        }

        protected string CurrentWorkflow { get; set; }
        /// <summary>
        /// An empty tag name returns an empty string, and input without the opening tag is returned
        /// as is.
        /// </summary>
        string PrepareWorksheetFile(string data, string dataTag="eisdata")
        {
            if (string.IsNullOrEmpty(dataTag))
                return "";

            int dataLocation = data.LastIndexOf("<" + dataTag + ">");
            if (dataLocation >= 0)
            {
                // Adding tag length plus 2 skips the '<' and '>' so the text starts right after
                // the last opening tag; for "<x><eisdata>A</eisdata></x>" the decoded result is
                // "A".
                string result = data.Substring(dataLocation + dataTag.Length + 2);
                // If no closing tag follows, IndexOf returns -1 and Substring throws
                // ArgumentOutOfRangeException.
                result = Utils.CDATADecode(result.Substring(0, result.IndexOf("</" + dataTag + ">")));
                return result;
            }
            else
            {
                return data;
            }
        }

        static bool IsTask(Shape shape)
        {
            // Since && binds tighter than ||, this is true for a selectable ShapeWorkflowTask or
            // for a ShapeWorkflow whose numeric type is 1011, 1012 or 1025.
            return shape is ShapeWorkflow && shape.type == EShapeTypes.SubType.ShapeWorkflowTask && ((ShapeWorkflow)shape).shapeRestriction != ShapeWorkflow.WorkflowShapeRestrictions.NotSelectable || shape is ShapeWorkflow && (int)shape.type == 1011 || shape is ShapeWorkflow && (int)shape.type == 1012 || shape is ShapeWorkflow && (int)shape.type == 1025;
        }
        static bool IsXSLTTask(Shape shape)
        {
            return shape is ShapeWorkflow && (int)shape.type == 135;
        }
        static bool IsPaceJob(Shape shape)
        {
            return shape is ShapeWorkflow && (int)shape.type == 140;
        }
        static bool IsStarJob(Shape shape)
        {
            return shape is ShapeWorkflow && (int)shape.type == 139;
        }
        static bool IsCustomTask(Shape shape)
        {
            return shape is ShapeWorkflow && (int)shape.type == 1010;
        }
        static bool IsCoreExtractTask(Shape shape)
        {
            return shape is ShapeWorkflow && ((int)shape.type == 1019 || (int)shape.type == 1020);
        }
        static bool IsExtractorTask(Shape shape)
        {
            return shape is ShapeWorkflow && (int)shape.type == 174;
        }

        static string NormalizeWRFStepName(string val)
        {
            // Strips every character except ASCII letters, digits, underscore, dot and space, so
            // "Step #1-a" becomes "Step 1a".
            return Regex.Replace(val, "[^0-9a-zA-Z_. ]+", "");
        }
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Resets zoom to 100%; the slider change handler applies the new scale.
            slider1.Value = 1;
        }

        private void Image_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            slider1.Value = FitToScreenScale();
        }

        /// <summary>
        /// Any exception from the calculation, such as a canvas with no shapes, is swallowed and
        /// the slider keeps its value.
        /// </summary>
        public void ScaleSliderToContent()
        {
            try{
                slider1.Value = StartFitToScreenScale();
            }
            catch { }
        }

        private void slider1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            drawarea_container1.scale = e.NewValue;
            // A RenderTransform does not change layout size, so Width and Height are set from the
            // unscaled w and h as well; otherwise the scroll area would keep the unzoomed extent.
            drawarea_container1.RenderTransform = new ScaleTransform()
            {
                ScaleX = e.NewValue,
                ScaleY = e.NewValue
            };

            drawarea_container1.Width = drawarea_container1.w * e.NewValue;
            drawarea_container1.Height = drawarea_container1.h * e.NewValue;
        }
    }

    public class PercentFormatter : IValueConverter
    {
        public static PercentFormatter Instance = new PercentFormatter();

        #region IValueConverter Members

        public object Convert(object value,
            Type targetType, object parameter, CultureInfo culture)
        {
            // Expects a boxed double, where 1.0 means 100%; other types throw
            // InvalidCastException.
            double val = (double) value;
            // Math.Round uses banker's rounding, so 0.756 shows as "76%" but 0.125 shows as "12%".
            val = Math.Round(val*100, 0);
            return val.ToString() + "%";
        }

        public object ConvertBack(object value,
            Type targetType, object parameter, CultureInfo culture)
        {
            // The converter is one-way; only display of the value is supported.
            throw
                new NotSupportedException("This method should never be called");
        }

        #endregion
    }

    public class FormattedSlider : Slider
    {
        private System.Windows.Controls.ToolTip _autoToolTip;

        private IValueConverter _Format;
        public IValueConverter Format
        {
            get
            {
                return _Format;
            }
            set
            {
                _Format = value;
            }
        }

        static FormattedSlider()
        {
            // Points the default style lookup at FormattedSlider, so the control takes a theme
            // style keyed to this type and not the base Slider style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FormattedSlider),
                new FrameworkPropertyMetadata(typeof(FormattedSlider)));
        }
        protected override void OnThumbDragStarted(System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            // The base call runs first so it sets the auto tooltip with its own text; the
            // formatted text then replaces it.
            base.OnThumbDragStarted(e);
            formatAutoTooltipContent();
        }

        protected override void OnThumbDragDelta(System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            base.OnThumbDragDelta(e);
            formatAutoTooltipContent();
        }

        void formatAutoTooltipContent()
        {
            if (Format != null)
            {
                // Formatting always uses the en-US culture, whatever the UI culture is.
                AutoToolTip.Content = Format.Convert(this.Value, null, null, new CultureInfo("en-US"));
            }
        }

        private System.Windows.Controls.ToolTip AutoToolTip
        {
            get
            {
                if (_autoToolTip == null)
                {
                    // Slider keeps its auto tooltip in a private field, so it is read through
                    // reflection; a null result is not cached and is looked up again on the next
                    // access.
                    FieldInfo field = typeof(System.Windows.Controls.Slider).GetField("_autoToolTip", BindingFlags.Instance | BindingFlags.NonPublic);

                    _autoToolTip = field.GetValue(this) as System.Windows.Controls.ToolTip;
                }

                return _autoToolTip;
            }
        }
    }
}
