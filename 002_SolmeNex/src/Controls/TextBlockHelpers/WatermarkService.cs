/*
 * Draws a gray italic hint over an empty TextBox through an adorner on the box's adorner layer.
 * ShowWatermark adds the adorner once and redraws it on each text change. OnRender draws nothing
 * while the box holds text, so the hint disappears as text is typed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace SolmeNex.Controls.TextBlockHelpers
{
    /// <summary>Shows a hint over an empty text box: its ToolTip text (or "Filter"), in gray, until text is typed.</summary>
    public static class WatermarkService
    {
        private class WatermarkAdorner : Adorner
        {
            private readonly string _text;

            public WatermarkAdorner(TextBox box, string text) : base(box)
            {
                _text = text;
                // Lets clicks pass through the hint to the text box beneath.
                IsHitTestVisible = false;
            }

            protected override void OnRender(DrawingContext dc)
            {
                var box = (TextBox)AdornedElement;
                if (!string.IsNullOrEmpty(box.Text)) return;
                dc.DrawText(new FormattedText(_text, System.Globalization.CultureInfo.CurrentCulture, box.FlowDirection,
                    new Typeface(box.FontFamily, FontStyles.Italic, box.FontWeight, box.FontStretch), box.FontSize, Brushes.Gray,
                    VisualTreeHelper.GetDpi(box).PixelsPerDip), new Point(box.Padding.Left + 4, box.Padding.Top + 2));
            }
        }

        public static void ShowWatermark(TextBox box)
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(box);
            // With no adorner layer above the box, nothing is shown and the call does nothing.
            if (layer == null) return;
            // A later call finds the adorner already there and only redraws it, so no second hint
            // or handler is added.
            if (layer.GetAdorners(box) == null)
            {
                var adorner = new WatermarkAdorner(box, box.ToolTip as string ?? "Filter");
                layer.Add(adorner);
                box.TextChanged += (s, e) => adorner.InvalidateVisual();
            }
            else
            {
                foreach (var a in layer.GetAdorners(box)) a.InvalidateVisual();
            }
        }
    }
}
