#region using

using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using XSpreadSheet.Controls;
using System.Windows.Media;
using System.Globalization;
using System.Linq;

#endregion

namespace XSpreadSheet.Grid {
    // --- aids to drawing grid ---
    internal static class TitleDrawHelper {
        static int fontsize = 10;
        static System.Windows.Media.Brush font_forecolor = Brushes.Black;
        static Typeface typeface = new Typeface(new System.Windows.Media.FontFamily("Arial,Helvetica,sans-serif"),
            FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
        /// <summary>
        /// Entries are never removed, so every distinct text and rectangle pair stays cached for
        /// the life of the process.
        /// </summary>
        static Hashtable _cachedTitleDrawings = new Hashtable();

        // create title drawing for rectangle area
        public static DrawingGroup MakeTitle(string Text, Rect rectangle) {
            // The cache key is only a combined hash of text and rectangle, so two different titles
            // whose hashes collide would share one drawing.
            int hash = 17;
            // hash drawing group
            unchecked {
                if (Text != null) hash = hash * 23 + Text.GetHashCode();
                hash = hash * 23 + rectangle.X.GetHashCode();
                hash = hash * 23 + rectangle.Y.GetHashCode();
                hash = hash * 23 + rectangle.Width.GetHashCode();
                hash = hash * 23 + rectangle.Height.GetHashCode();
            }
            // look up in cache
            if (_cachedTitleDrawings.ContainsKey(hash))
                return (DrawingGroup)_cachedTitleDrawings[hash];
            // format the text for title
            FormattedText ftext = new FormattedText(Text, 
                CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, 
                typeface, fontsize, font_forecolor) {
                Trimming=TextTrimming.CharacterEllipsis
            };
            // calculate position of text
            double width = ftext.Width;
            double height = ftext.Height;
            // Keeps two pixels of padding top and bottom; the height is left unlimited when the
            // rectangle is 4 or shorter, since it must be greater than zero.
            if (rectangle.Height > 4) ftext.MaxTextHeight = rectangle.Height - 4;
            Point pos = rectangle.TopLeft;
            // Centring uses the unclipped text size measured before MaxTextHeight is set; e.g. a
            // 30-high rectangle and 13-high text puts the top at Ceiling(8.5)+2 = 11 below
            // rectangle.Top.
            pos.Y = rectangle.Top + Math.Ceiling((rectangle.Height - height) / 2) + 2;
            pos.X = pos.X + Math.Ceiling((rectangle.Width - width) / 2) + 1;
            // draw area
            DrawingVisual vis = new DrawingVisual();
            TextOptions.SetTextFormattingMode(vis, TextFormattingMode.Display);
            TextOptions.SetTextRenderingMode(vis, TextRenderingMode.ClearType);
            using (DrawingContext dc = vis.RenderOpen()) {
                dc.DrawText(ftext, pos);
                dc.Close();
            }
            DrawingGroup group = new DrawingGroup();
            if (vis.Drawing != null) group.Children.Add(vis.Drawing);
            // Clipping to the rectangle keeps centred text that is wider than the cell from
            // drawing over its neighbours.
            group.ClipGeometry = new RectangleGeometry(rectangle);
            // Freezing makes the cached group read-only, so the same instance can be returned on
            // every later hit.
            group.Freeze();
            // cache drawing
            _cachedTitleDrawings[hash] = group;
            return group;
        }
    } // end of class
}
