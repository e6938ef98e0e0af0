/*
 * Renders one grid cell into a frozen DrawingGroup that callers read from CellCrop. Setting Text
 * builds a FormattedText and measures ActualWidth from the current Settings. MakeGlyph then lays
 * that text out inside rectangle and can add tree connector lines, a background mask, an XSD
 * container marker and at most one of three side icons. The three static image holders decode
 * their embedded data once and are shared by every cell. Each icon helper records its area in
 * optionalRect, which getOptionalRect exposes, and GetHashCode fingerprints the layout inputs so
 * MakeGlyph can skip rebuilding an unchanged drawing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using XSpreadSheet.Styles;
using XSpreadSheet.Tests;

namespace XSpreadSheet.Grid {
    /// <summary>
    /// Holds one shared, frozen bitmap that is decoded once, the first time the type is used;
    /// DrawWarningControls draws it when Settings.Warning_show is set.
    /// </summary>
    public static class WrnImg {
        public static BitmapImage OptionalItem = new BitmapImage();

        /// <summary>
        /// Decodes the Base64 text to bytes and loads them as the bitmap's stream source. OnLoad
        /// caching makes EndInit read the whole stream, so disposing the stream at the end of the
        /// using block leaves the image usable. Freeze then makes it read-only so all cells can
        /// share it.
        /// </summary>
        static WrnImg() {
            string data_str = "iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAACg0lEQVR42pVTbUhTYRQ+73vn7jQ0TDGzoQb1Y0EEJpZkP4IsTBRXgiAIEUkf9if8ZyAUaQT+0YSKiIh+hIXZ+sAyolXmUBD8QCZSpohfm9uud9ttd7t7b+edEloT8cCB9z73nOec85z3JRDH9MWzCXJ38G7Un2CeMMsXjli/uBBm8WJJPFD5XmEFOe8FzcwVvE5bU1Z1ZxPCIc69KQGbrtgRdGTYkk6cLyLidvDbu2YHZnuqii/ZB/B3ZFMCpcd6RUgvbTfuP0yAqaAtSeB2dDw9cPFJnUcKB/8dZR1BdKxsjzKS8yGppHYfpR4EwqAbsiA00hcYH+o8l1f38S2GhdeOso4g0FXZIlqq6g3mHOi2z4DOGJwuSgUWMoH0tbO3tctWdbNjcpHX+o/gd29ZoS7nvzcds6YQdRrefAuC378M1ScxNpIGocF+mBpzXLNcdzxYK2iMgDnLRWU047mpoLBcEBUAeQbqWydB8rrh0a1MgLkARKkRfJ/mnK/GF621z6Z+Ypr2l0B5V14DobSHpnyDSFwzACqDq/eRiOjQ3rAb4JcXgBpAXdDANeFuy24ebuBN89okOlC6U/7sfp1cbC4QKG4poKJMXGgKkJyI02KnszLAMgq6NwMk+7xneN5XefzeRB8XlAQeH22kongj8VDqSnJEjxGcaZZi2rxsSAfwYbEAik8prsAI3lGXbVfzUA1vnngaD/allOQWAhVWVOXFeVU+nUBwE3hSIqBH8MB0IAhLvQue9NuDFgxaJksteXc0t3qKGQ0apTi0TjBVjyVyoREBnS+Nrd4fjZnCGvuR3ea8jF8+LqIBfRu6aaO3sYGp/OqQ1SRh1bdivCVtKxXj2h/FIBU2PDNu/gAAAABJRU5ErkJggg==";
            var image_bytes = Convert.FromBase64String(data_str);
            using (var img_stream = new MemoryStream(image_bytes, 0, image_bytes.Length)) {
                OptionalItem.BeginInit();
                OptionalItem.StreamSource = img_stream;
                OptionalItem.CacheOption = BitmapCacheOption.OnLoad;
                OptionalItem.EndInit();
                OptionalItem.Freeze();
            }
        }
    }

    /// <summary>
    /// Loads its bitmap the same way as WrnImg; DrawLookupControls draws it at a fixed 14x14 size.
    /// </summary>
    public static class LkpImg {
        public static BitmapImage OptionalItem = new BitmapImage();

        static LkpImg() {
            string data_str = "iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAABmJLR0QA/wD/AP+gvaeTAAAACXBIWXMAAA7EAAAOxAGVKw4bAAAAB3RJTUUH3wkYFQoigmPRrgAAAg1JREFUOMuVk89LVFEUxz/3vvfUZnQUh9FAShBSDMqFm37QH2CLalkSlAStI2vXNtqYFS1qI7ToD8hV0caiCFvMIkrDjBiaZqGOouM4M/reO6fFjM9oDPPAXd1zvvfzPedcU7zXPWzau+5j3XZA+b8wSLCiK7nbpvjk5IIU5ju0lGc/YWJJbGtf3lXrtGkpD9ap3lgXr+88pvUwYWaKIJvGeE6dgJaW0TabsCIaYTuHTpO4U8E9PoyJp4hdfknz9fcQhrtSiKjaqN56xEfeUnzch//pOcH3VxTudqDlVZqGHoBKvYAqVqQq4B27SDA3iXNwAMl/JfwxhWl0KE+O0HDiBurrbgRYrRGYWApZzSClJWRhBpyqbyks1bLrLeifBOHPd3gDVwjm30TFAN7Rc8jiDMZld4Kw5i3ITCOLX4iPvMbEO1E/xD1yltilSbbST7Gp3ro1CVVwtwmM57AxcYamoXFaRnPVhIXPlF9c5cCFZwBsTJwizH0ETERgsmODlcR6ujHaA5VqwwSMC6Y5ScvNX+A2AmZHRIRCy+Cmlb/HYyymwcE0OeA6aGWN9YfdqF8GlPi1D9i2ntoYZaeJ/w5FSysUH/VAsFV9o7kjsuCq1gztKbLM+lgnNtVPmJ3eHqOxob+1auNJkHCPE6CVtajYxpKEgV9ws3Ozo9LbP24buhL7+Y2y6Rdy32Zv/QYmBw+BT3jzaAAAAABJRU5ErkJggg==";
            var image_bytes = Convert.FromBase64String(data_str);
            using (var img_stream = new MemoryStream(image_bytes, 0, image_bytes.Length)) {
                OptionalItem.BeginInit();
                OptionalItem.StreamSource = img_stream;
                OptionalItem.CacheOption = BitmapCacheOption.OnLoad;
                OptionalItem.EndInit();
                OptionalItem.Freeze();
            }
        }
    }

    /// <summary>
    /// Loads its bitmap the same way as WrnImg; DrawGearControls draws it at a fixed 16x16 size.
    /// </summary>
    public static class GearImg {
        public static BitmapImage OptionalItem = new BitmapImage();

        static GearImg() {
            string data_str = "iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAAKnRFWHRDcmVhdGlvbiBUaW1lAFNvIDQgSmFuIDIwMDQgMTk6MDg6NDAgKzAxMDAUW3h/AAAAB3RJTUUH0wgICjoR7zTcUgAAAAlwSFlzAAALEgAACxIB0t1+/AAAAARnQU1BAACxjwv8YQUAAALOSURBVHjapZNdSFNhGMef8zU/5uZJcer8jM2BpJSSY5QyKMILEbrxA9JI0IsKoaQVNYmQCOqqwUSkGWSkkCDhLlplCpFpXUgyaxOH1mzL5qZucrZ5tnNO7xYbRkUXPhfnPe/zvs/v/J//eV+AfQb2t+Tg4MLNlJRd3cbG7nWdrs6o15uvMMyOShDYXoPhnGfvXnzvZGDATcbGUIg93NxclSGTUXd6e83PKivz77W0HOvieZH+nwqMxo99WVn8JZcrOFtcLK6tq1OkezxB4HkeRCICfL4dGB5+bRAE6jGGkaKhobOzvwFGRhYCTU0VkmCQBaczAJEIBzSdFh/9/jBEowLYbCvx+erq95DT6S4bHdW5iASgouJ0AY7jap7HgKIIyMxMheVlD1JAgFQqQgAOsrNpKCjIRS1GKJvNsbq0NP0h3nNPz1Otz+eRMIwcLaZDXp4E+vsnBKv166P8fNlGTU35haqqUjGGCQi6BpOT7wKos5lYbRxA09SrtraTFEkS4PEwSCYPXm9wwWy+0RFbV6s/ZYTD0fME0kughyAIrkhkl04COI7fYhiQ8fwv05BE0GjKK5XKt7eLiko2xGK+OZbHMBxycg5Ad/eZcoNh+CEqPRgHuFxb/SbT88sUBXR7+ylgmDBUVysIvz+k57gokGgXSeIIzIHD8QOUShV6R24nFJhMnX2trfefKBR5iwBCKscJyLQI+n0U4LiAJGNxVevrWzA2Zv7G89wkx+GWJCAWLMt11dcfTfV6d5APIeR2DmonjPyIIoWbIJfnglicBjHzpqbudiTqkgD0lQmL5X2P2+2jGCbgLCs7JG9oUJNzc4swP28XNBo1qFQlmFQqOb73JCbPgd3+Yo2ma+ZYNvxyfJzolEq/qAsLS1UWyxt2e9t7xGr97LDbV05sbvqNTufM9H9vmVZ77WJj4y1Wq736IJGrre2S7vf2/hE/AZWMTPXgVqBtAAAAAElFTkSuQmCC";
            var image_bytes = Convert.FromBase64String(data_str);
            using (var img_stream = new MemoryStream(image_bytes, 0, image_bytes.Length)) {
                OptionalItem.BeginInit();
                OptionalItem.StreamSource = img_stream;
                OptionalItem.CacheOption = BitmapCacheOption.OnLoad;
                OptionalItem.EndInit();
                OptionalItem.Freeze();
            }
        }
    }

    /// <summary>
    /// Per-cell state and rendering: the caller sets rectangle, then calls MakeGlyph and draws
    /// CellCrop, which is clipped to the cell bounds.
    /// </summary>
    public class CellInfo : ICloneable {
        /// <summary>
        /// Cell bounds in drawing coordinates. MakeGlyph adds 3 to Height on each call that has
        /// formatted text, so the caller must reset the bounds before each build.
        /// </summary>
        public Rect rectangle = new Rect();
        public GlyphRun CellGlyph;
        public DrawingGroup CellCrop;
        /// <summary>
        /// Width the text needs, including the left margin and 5 px of padding; the Text setter
        /// recomputes it.
        /// </summary>
        public double ActualWidth = 0;
        public double LastRenderedWidth = 0;

        public int BeforeSortRowInd = -1;

        /// <summary>
        /// Text is never assigned here, so _formattedText stays null and MakeGlyph can draw at most
        /// the lookup icon.
        /// </summary>
        public CellInfo() {
            CreateSetting();
        }

        /// <summary>
        /// Settings must be applied before Text, because the Text setter reads the typeface, font
        /// size, colour and MarginLeft.
        /// </summary>
        public CellInfo(string s = "", CellDisplaySettings settings = null) {
            CreateSetting(settings);
            Text = s;
        }

        internal void CreateSetting(CellDisplaySettings settings = null) {
            // A null argument gets a fresh CellDisplaySettings. A supplied instance is used as is
            // and modified by the lines below.
            Settings = settings != null ? settings : new CellDisplaySettings();
            
            // When this runs from a constructor, IsXMLEnabled is still false, so the else branch
            // sets the margin: XML_deep 3 gives 3*4+4 = 16.
            if (Settings.XML_deep > 0 && IsXMLEnabled)
                Settings.MarginLeft = Settings.XML_deep*10 + 2;
            else
                Settings.MarginLeft = Settings.XML_deep*4 + 4;
            if (Settings.XML_complex)
                Settings.FontWeight = FontWeights.Bold;
            // Parameter nodes always get the gear icon flag and italic text.
            if (Settings.XML_isparameter) {
                Settings.Gear_show = true;
                Settings.FontStyle = FontStyles.Italic;
            }

            // The typeface is built after the weight and style overrides above, so the overrides
            // take effect.
            typeface = new Typeface(Settings.FontFamily, Settings.FontStyle, Settings.FontWeight, Settings.FontStretch);

            // The glyph typeface result is only checked here. A font family without one makes
            // construction throw.
            if (!typeface.TryGetGlyphTypeface(out glyphTypeface))
                throw new InvalidOperationException("No glyphtypeface found");
        }

        /// <summary>
        /// When true, MakeGlyph fills rectangle with Settings.Background before it draws the text.
        /// </summary>
        public bool NeedMask { get; set; }
        /// <summary>
        /// MakeGlyph sets this to true on each build. It is also part of the hash.
        /// </summary>
        public bool NeedCrop { get; set; }

        public bool IsXMLEnabled {
            get { return _XMLEnabled; }
            set {
                // An unchanged value returns early and skips re-measuring the text.
                if (value == _XMLEnabled) return;
                _XMLEnabled = value;

                // Enabled with XML_deep 3 gives 3*10+2 = 32. Disabled gives 3*2+2 = 8, which uses
                // deep*2+2 rather than CreateSetting's deep*4+4.
                if (Settings.XML_deep > 0 && _XMLEnabled)
                    Settings.MarginLeft = Settings.XML_deep*10 + 2;
                else
                    Settings.MarginLeft = Settings.XML_deep*2 + 2;
                // Reassigning Text re-measures ActualWidth against the new margin.
                Text = _text;
            }
        }

        public string Text {
            get { return _text; }
            set {
                // Null is stored as an empty string, so _text is never null after assignment.
                _text = value == null ? "" : value;
                // The culture is fixed, so layout does not vary with the machine's culture. Text
                // that exceeds the MaxTextWidth set in MakeGlyph is cut off with an ellipsis.
                _formattedText = new FormattedText(_text,
                                                   CultureInfo.GetCultureInfo("en-us"),
                                                   FlowDirection.LeftToRight,
                                                   typeface,
                                                   Settings.FontSize,
                                                   Settings.Forecolor) {Trimming = TextTrimming.CharacterEllipsis};
                // Example: text 40.3 wide with margin 16 gives Floor(40.3+16+5) = 61.
                ActualWidth = Math.Floor(_formattedText.Width + Settings.MarginLeft + 5);
            }
        }

        /// <summary>
        /// Null until Text is first set. MakeGlyph chooses its branch on this, and later mutates
        /// its size limits and brush.
        /// </summary>
        public FormattedText _formattedText;
        public CellDisplaySettings Settings;
        protected bool _XMLEnabled = false;
        protected string _text = "";
        GlyphTypeface glyphTypeface;
        Typeface typeface;

        /// <summary>
        /// Hash of the inputs from the last text-branch build of CellCrop.
        /// </summary>
        int _lastHash = 0;

        /// <summary>
        /// Builds CellCrop from the current rectangle and Settings. With no formatted text it draws
        /// only the lookup icon. Otherwise it sizes the text, then either reuses the previous
        /// drawing or redraws the layers in order.
        /// </summary>
        public void MakeGlyph() {
            if (_formattedText == null) {
                // Without formatted text, the lookup icon is the only content that can be drawn.
                if (Settings.Lookup_show) {
                    var vis = new DrawingVisual();
                    using (var dc = vis.RenderOpen()) {
                        double stuffHeight = 11.5;
                        Point orgn = rectangle.TopLeft;
                        orgn.X += Settings.MarginLeft;
                        // Vertical centring for content 11.5 high: top 100 and height 20 give 100
                        // + Ceiling(4.25) + 2 = 107.
                        orgn.Y = rectangle.Top + Math.Ceiling((rectangle.Height - stuffHeight)/2) + 2;
                        DrawLookupControls(dc, orgn);
                        dc.Close();
                        CellCrop = new DrawingGroup();
                        if (vis.Drawing != null)
                            CellCrop.Children.Add(vis.Drawing);
                        // Clipping to the cell bounds stops the icon from bleeding into
                        // neighbouring cells.
                        CellCrop.ClipGeometry = new RectangleGeometry(rectangle);
                        CellCrop.Freeze();
                        NeedCrop = true;
                    }
                }
            } else {
                double stuffHeight = 11.5;
                var org = rectangle.TopLeft;
                org.X += Settings.MarginLeft;
                org.Y = rectangle.Top + Math.Ceiling((rectangle.Height - stuffHeight)/2) + 2;

                // Warning and gear icons sit in front of the text, so 18 px is reserved. The text
                // moves right by 18 and its width limit shrinks by the same amount.
                int rightsubtract = (Settings.Warning_show || Settings.Gear_show) ? 18 : 0;

                // The width limit is clamped at 0 and the height limit kept above 0 because
                // FormattedText rejects a negative width and a height that is not positive,
                // which tiny or collapsed cells would otherwise produce.
                _formattedText.MaxTextHeight = Math.Max(double.Epsilon, rectangle.Height - 2);
                // Example: width 100, margin 16 and an icon shown give 100-16-18 = 66.
                _formattedText.MaxTextWidth = Math.Max(0, rectangle.Width - Settings.MarginLeft - rightsubtract);
                _formattedText.SetForegroundBrush(Settings.Forecolor);

                // Height grows before the hash is taken, so both the hash and the clip use the
                // enlarged rectangle.
                rectangle.Height += 3;
                NeedCrop = true;
                // The size limits above are applied on every call. If the hash matches the last
                // build, the existing CellCrop is kept and the drawing is not rebuilt.
                int curHash = GetHashCode();
                if (curHash == _lastHash) return;
                _lastHash = curHash;

                var vis = new DrawingVisual();
                // These options make text on this visual render with display-aligned ClearType.
                TextOptions.SetTextFormattingMode(vis, TextFormattingMode.Display);
                TextOptions.SetTextRenderingMode(vis, TextRenderingMode.ClearType);
                using (var dc = vis.RenderOpen()) {
                    if (IsXMLEnabled)
                        DrawTreeStuff(dc);

                    // The mask is drawn after the tree lines and before the text.
                    if (NeedMask)
                        dc.DrawRectangle(Settings.Background, GridStyle._pen_transaprent, rectangle);

                    if (!string.IsNullOrEmpty(_text)) {
                        dc.DrawText(_formattedText, new Point(org.X + rightsubtract, org.Y));
                    }

                    if (Settings.XSD_settings != null)
                        DrawXSDControls(dc, org);

                    // Only one side icon is drawn, with priority warning, then lookup, then gear.
                    // Each icon helper, and DrawXSDControls, overwrites optionalRect, so the last
                    // helper that ran decides what getOptionalRect returns.
                    if (Settings.Warning_show)
                        DrawWarningControls(dc, org);
                    else if (Settings.Lookup_show)
                        DrawLookupControls(dc, org);
                    else if (Settings.Gear_show)
                        DrawGearControls(dc, org);

                    dc.Close();
                }

                // A frozen group cannot be changed, so it is replaced. An unfrozen one is cleared
                // and reused.
                if (CellCrop == null || CellCrop.IsFrozen)
                    CellCrop = new DrawingGroup();
                else
                    CellCrop.Children.Clear();


                // When nothing was drawn, no clip is set, but the group is still frozen.
                if (vis.Drawing != null) {
                    CellCrop.Children.Add(vis.Drawing);
                    CellCrop.ClipGeometry = new RectangleGeometry(rectangle);
                }
                CellCrop.Freeze();
            }
        }

        private void DrawXSDControls(DrawingContext dc, Point origin) {
            optionalRect = new Rect();

            if (Settings.XSD_settings.Type == NodeElement.NodeType.xContainer) {
                // The marker is drawn only for an xContainer whose Min is 0 and whose Used is at
                // most 1; otherwise optionalRect stays empty.
                if (Settings.XSD_settings.Min == 0 && Settings.XSD_settings.Used <= 1) {

                    var brush = new LinearGradientBrush(new GradientStopCollection() {
                        new GradientStop(Color.FromArgb(255, 232,249,220), 0),
                        new GradientStop(Color.FromArgb(255, 113,184,60), 0.5),
                        new GradientStop(Color.FromArgb(255, 137,166,116), 1)
                    }, new Point(0.5, 0), new Point(0.5, 1));

                    var group = new DrawingGroup();
                    group.Children.Add(new GeometryDrawing() {
                        Geometry = Geometry.Parse("m 0.5,0.5 38.000001,0 0,38 L 0.5,38.5 Z"),
                        Brush = brush
                    });


                    // Used below 1 and Used exactly 1 each pick their own path and fill.
                    if (Settings.XSD_settings.Used < 1)
                        group.Children.Add(new GeometryDrawing() {
                            Geometry = Geometry.Parse("m 34.109371,20 -10.6411,9.7064 0,-7.6533 -16.974111,0.108 C 5.00639,20.3145 5.29467,18.7493 6.67094,17.4067 l 16.797331,0 0,-8.104 z"),
                            Brush = new SolidColorBrush(Color.FromArgb(255, 255, 255, 50))
                        });
                    else if (Settings.XSD_settings.Used == 1)
                        group.Children.Add(new GeometryDrawing() {
                            Geometry = Geometry.Parse("m 5.5015007,20 10.6411003,9.7064 0,-7.6533 16.974111,0.108 c 1.48777,-1.8466 1.19949,-3.4118 -0.17678,-4.7544 l -16.797331,0 0,-8.104 z"),
                            Brush = new SolidColorBrush(Color.FromArgb(255, 202, 0, 0))
                        });

                    Size sz = new Size(17, 17);
                    // The hit area is 17x17 and sits just left of the margin-shifted origin, at
                    // origin.X-17.
                    Rect r = new Rect(new Point(origin.X - 17, rectangle.Top + Math.Ceiling(rectangle.Height / 2 - 8)), sz);

                    // The scale comes first, so the 39-unit path shrinks to about 12.9 px
                    // (39*0.33). The translation after it is therefore in cell pixels rather than
                    // path units.
                    group.Transform = new TransformGroup();
                    (group.Transform as TransformGroup).Children.Add(new ScaleTransform(0.33, 0.33));
                    (group.Transform as TransformGroup).Children.Add(new TranslateTransform(origin.X - 16, rectangle.Top + Math.Ceiling(rectangle.Height / 2 - 7) + 1));
                    dc.DrawDrawing(group);

                    optionalRect = r;
                }
            }
        }

        private void DrawWarningControls(DrawingContext dc, Point origin) {
            if (Settings.Warning_show) {
                optionalRect = new Rect();

                // Uses the bitmap's own size, centred vertically with a 1 px nudge: height 20 and
                // image height 16 give Top + Ceiling(10-8) + 1 = Top + 3.
                Rect r = new Rect(new Point(origin.X, rectangle.Top + Math.Ceiling(rectangle.Height / 2 - WrnImg.OptionalItem.Height / 2) + 1), new Size(WrnImg.OptionalItem.Width, WrnImg.OptionalItem.Height));
                optionalRect = r;
                dc.DrawImage(WrnImg.OptionalItem, r);
            }
        }

        private void DrawLookupControls(DrawingContext dc, Point origin) {
            optionalRect = new Rect();
            if (Settings.Lookup_show) {
                // The left edge is origin.X + rectangle.Width - image width + 1, and origin.X
                // already includes MarginLeft. The ceiling is taken before halving, so height 21
                // with image height 14 gives Ceiling(7)/2 = 3.5.
                Rect r = new Rect(new Point(origin.X + rectangle.Width - LkpImg.OptionalItem.Width + 1, rectangle.Top + Math.Ceiling(rectangle.Height - LkpImg.OptionalItem.Height) / 2), new Size(14, 14));
                // An empty cell moves the icon down 2 px.
                if (string.IsNullOrEmpty(Text))
                    r.Y += 2;
                optionalRect = r;
                dc.DrawImage(LkpImg.OptionalItem, r);
            }
        }

        private void DrawGearControls(DrawingContext dc, Point origin) {
            optionalRect = new Rect();

            if (Settings.Gear_show) {
                Size sz = new Size(16, 16);
                // Example: height 20 gives Top + Ceiling(10-8) + 1 = Top + 3.
                Rect r = new Rect(new Point(origin.X, rectangle.Top + Math.Ceiling(rectangle.Height / 2 - sz.Height / 2) + 1), sz);
                optionalRect = r;
                dc.DrawImage(GearImg.OptionalItem, r);
            }
        }

        /// <summary>
        /// Only the icon helpers update this, so it reflects the last helper that ran during a
        /// MakeGlyph build.
        /// </summary>
        public Rect getOptionalRect() {
            return optionalRect;
        }

        private void DrawTreeStuff(DrawingContext dc) {
            if (Settings.XML_deep > 0) {
                int moveX = 10;
                // One dotted guide is drawn per ancestor level, 10 px apart. With XML_deep 3 and
                // XML_sectionEndCount 1: level 0 has 2 > 1 and gets a full-height line. Level 1
                // has 1, which is not greater than 1, so it gets a half line ending in a 7 px
                // stub.
                for (int ii = 0; ii < Settings.XML_deep - 1; ii++) {
                    if (Settings.XML_deep - (ii + 1) > Settings.XML_sectionEndCount)
                        dc.DrawLine(GridStyle._pen_tree_dotted,
                                    new Point(rectangle.Left + ii*moveX + 4.5, rectangle.Top),
                                    new Point(rectangle.Left + ii*moveX + 4.5, rectangle.Bottom));
                    else {
                        dc.DrawLine(GridStyle._pen_tree_dotted,
                                    new Point(rectangle.Left + ii*moveX + 4.5, rectangle.Top),
                                    new Point(rectangle.Left + ii*moveX + 4.5, rectangle.Bottom - rectangle.Height/2));
                        dc.DrawLine(GridStyle._pen_tree_dotted,
                                    new Point(rectangle.Left + ii*moveX + 4.5, rectangle.Bottom - rectangle.Height/2),
                                    new Point(rectangle.Left + ii*moveX + 4.5 + (moveX - 3), rectangle.Bottom - rectangle.Height/2));
                    }
                }
                // The horizontal connector into this node's own level, drawn at x = Left +
                // (deep-2)*10 + 4.5.
                if (Settings.XML_deep > 1)
                    dc.DrawLine(GridStyle._pen_tree_dotted,
                                new Point(rectangle.Left + (Settings.XML_deep - 2)*moveX + 4.5, rectangle.Bottom - rectangle.Height/2),
                                new Point(rectangle.Left + (Settings.XML_deep - 2)*moveX + 4.5 + (moveX - 3), rectangle.Bottom - rectangle.Height/2));

                // A section start gets a white 9x9 square one level deeper, centred on the
                // rounded-up midline.
                if (Settings.XML_sectionStart) {
                    double middleheight = Math.Ceiling(rectangle.Top + rectangle.Height/2);
                    Rect r = new Rect(new Point(rectangle.Left + (Settings.XML_deep - 1)*moveX + 0.5, middleheight - 4.5),
                                      new Point(rectangle.Left + (Settings.XML_deep - 1)*moveX + 9.5, middleheight + 4.5));
                    dc.DrawRectangle(Brushes.White, GridStyle._pen_tree, r);
                }
            }
        }

        private Rect optionalRect = new Rect();

        /// <summary>
        /// Combines the layout inputs with the 17/23 multiply-add pattern; overflow wraps under
        /// C#'s default unchecked arithmetic. Settings contributes whatever its own GetHashCode
        /// returns, so a settings change triggers a rebuild only if that hash reflects it.
        /// </summary>
        public override int GetHashCode() {
            int hash = 17;
            hash = hash*23 + rectangle.X.GetHashCode();
            hash = hash*23 + rectangle.Y.GetHashCode();
            hash = hash*23 + rectangle.Width.GetHashCode();
            hash = hash*23 + rectangle.Height.GetHashCode();
            hash = hash*23 + ActualWidth.GetHashCode();
            hash = hash*23 + NeedMask.GetHashCode();
            hash = hash*23 + NeedCrop.GetHashCode();
            hash = hash*23 + _XMLEnabled.GetHashCode();
            if (_text != null)
                hash = hash*23 + _text.GetHashCode();
            if (Settings != null)
                hash = hash*23 + Settings.GetHashCode();

            return hash;
        }

        /// <summary>
        /// Prefers a non-empty XSD path and falls back to Text.
        /// </summary>
        public override string ToString() {
            string s = "";
            if (Settings != null && Settings.XSD_settings != null && !string.IsNullOrEmpty(Settings.XSD_settings.Path)) {
                s = Settings.XSD_settings.Path;
            }
            if (string.IsNullOrEmpty(s)) return Text;
            else return s;
        }

        /// <summary>
        /// A shallow copy: rectangle is a struct and is copied, but Settings, CellCrop and
        /// _formattedText are shared. Changing the margin or calling MakeGlyph on a clone therefore
        /// changes the original's settings and text layout.
        /// </summary>
        public object Clone() {
            return this.MemberwiseClone();
        }
     }
}
