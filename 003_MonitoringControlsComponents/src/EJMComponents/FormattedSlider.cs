/*
 * Slider whose drag tooltip can be shown through a supplied value converter. On each drag start
 * and drag step, the base slider updates its value and tooltip, and then the tooltip content is
 * replaced with Format applied to Value. The tooltip is the base Slider's private one, reached by
 * reflection.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Reflection;
using System.Text;
using System.Windows.Data;
using System;
using System.Dynamic;

namespace MonitoringControls.Components.EJMComponents
{
    public class FormattedSlider : Slider
    {

        static FormattedSlider()
        {
            // WPF then looks up a theme style keyed by FormattedSlider rather than by Slider.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(FormattedSlider),
                new FrameworkPropertyMetadata(typeof(FormattedSlider)));
        }

        ToolTip _autoToolTip;
        IValueConverter _Format;
        /// <summary>
        /// Converter for the tooltip text; when it is null, the tooltip shows what the base Slider
        /// put there.
        /// </summary>
        public IValueConverter Format
        {
            get { return _Format; }
            set { _Format = value; }
        }

        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            // The base handler runs first, so Value and its own tooltip text are set before the
            // formatted text overwrites them.
            base.OnThumbDragStarted(e);
            formatAutoTooltipContent();
        }

        protected override void OnThumbDragDelta(DragDeltaEventArgs e)
        {
            base.OnThumbDragDelta(e);
            formatAutoTooltipContent();
        }

        private void formatAutoTooltipContent()
        {
            if (Format != null)
            {
                // The culture is fixed to en-US whatever the UI culture is, and targetType and
                // parameter are passed as null.
                AutoToolTip.Content = Format.Convert(Value, null, null, new System.Globalization.CultureInfo("en-US"));
            }
        }

        private ToolTip AutoToolTip
        {
            get
            {
                if (_autoToolTip == null)
                {
                    // Reads the base Slider's non-public _autoToolTip field. Once a non-null
                    // tooltip is found it is cached; until then, the lookup repeats on each call.
                    FieldInfo field = typeof(Slider).GetField("_autoToolTip", BindingFlags.NonPublic | BindingFlags.Instance);
                    _autoToolTip = field.GetValue(this) as ToolTip;
                }

                return _autoToolTip;
            }
        }
    }
}
