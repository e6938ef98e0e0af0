/*
 * Holds the look of one grid cell (font, margin, brushes, warning and marker flags) together with
 * its XML layout data and schema node. The constructor sets a default monospaced font, black text
 * on a transparent background and an empty tooltip. The IsSetRepeat setter rewrites Forecolor from
 * its own value and With_Error, so With_Error has to be set first for the error colour to show.
 * Copy returns shallow copies, and GetHashCode folds most of the settings into one integer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
namespace XSpreadSheet.Grid
{

    public class CellDisplaySettings
    {
        public FontStyle FontStyle { get; set; }
        public FontWeight FontWeight { get; set; }
        public FontStretch FontStretch { get; set; }
        public FontFamily FontFamily { get; set; }
        public double FontSize { get; set; }

        public int MarginLeft { get; set; }

        public Brush Background { get; set; }
        public Brush Forecolor { get; set; }
        /// <summary>
        /// Only the IsSetRepeat setter reads this flag. Changing it later leaves Forecolor as it is
        /// until IsSetRepeat is assigned again.
        /// </summary>
        public Boolean With_Error { get; set; } = false;
        protected Boolean _IsSetRepeat = false;
        /// <summary>
        /// Assigning this replaces any Forecolor set before. For example, true gives Blue; false
        /// gives Crimson when With_Error is true, otherwise Black.
        /// </summary>
        public Boolean IsSetRepeat
        {
            get
            {
                return _IsSetRepeat;
            }
            set
            {
                _IsSetRepeat = value;
                if (value)
                    this.Forecolor = Brushes.Blue;
                else
                    if (this.With_Error)
                    this.Forecolor = Brushes.Crimson;
                else
                    this.Forecolor = Brushes.Black;
            } 
        }

        public Boolean Warning_show { get; set; }
        public String Warning_tooltip { get; set; }

        /// <summary>
        /// Only for xsd
        /// </summary>
        public Boolean Lookup_show { get; set; }
        public Boolean Gear_show { get; set; }

        public Int32 XML_deep { get; set; }
        public Boolean XML_complex { get; set; }
        public Boolean XML_sectionStart { get; set; }
        public Boolean XML_sectionEnd { get; set; }
        public Int32 XML_sectionEndCount { get; set; }
        public Boolean XML_isparameter { get; set; }

        /// <summary>
        /// Copy shares this node reference between the copies, and GetHashCode does not include it.
        /// </summary>
        public Tests.NodeElement XSD_settings = null;

        /// <summary>
        /// A member-wise copy; brushes, fonts and the XSD node are shared with this one.
        /// </summary>
        public T Copy<T>() where T : CellDisplaySettings
        {
            // MemberwiseClone keeps the runtime type of this instance, so the cast only succeeds
            // when that type is T or derives from T; otherwise it throws InvalidCastException.
            return (T)MemberwiseClone();
        }

        public CellDisplaySettings()
        {
            FontStyle = FontStyles.Normal;
            FontWeight = FontWeights.Normal;
            FontStretch = FontStretches.Normal;
            // The comma-separated family list is a WPF fallback chain: each name is tried in order
            // until one is installed.
            FontFamily = new FontFamily("Monospaced, Courier New");
            FontSize = 11.0;
            Background = Brushes.Transparent;
            Forecolor = Brushes.Black;
            Warning_tooltip = String.Empty;
        }

        /// <summary>
        /// Starts at 17 and folds each field in as hash * 23 + fieldHash. With_Error and
        /// XSD_settings are left out, so settings that differ only in those two hash the same.
        /// Equals is not overridden here, so equality stays reference equality.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;

            if (this.FontStyle != null)
                hash = hash * 23 + this.FontStyle.GetHashCode();
            if (this.FontStretch != null)
                hash = hash * 23 + this.FontStretch.GetHashCode();
            if (this.FontFamily != null)
                hash = hash * 23 + this.FontFamily.GetHashCode();
            if (this.FontWeight != null)
                hash = hash * 23 + this.FontWeight.GetHashCode();
            hash = hash * 23 + this.FontSize.GetHashCode();
            hash = hash * 23 + this.MarginLeft.GetHashCode();
            if (this.Background != null)
                hash = hash * 23 + this.Background.GetHashCode();
            if (this.Forecolor != null)
                hash = hash * 23 + this.Forecolor.GetHashCode();
            hash = hash * 23 + this._IsSetRepeat.GetHashCode();
            hash = hash * 23 + this.Warning_show.GetHashCode();
            if (Warning_tooltip != null)
                hash = hash * 23 + Warning_tooltip.GetHashCode();
            hash = hash * 23 + this.Lookup_show.GetHashCode();
            hash = hash * 23 + this.Gear_show.GetHashCode();
            hash = hash * 23 + this.XML_deep.GetHashCode();
            hash = hash * 23 + this.XML_complex.GetHashCode();
            hash = hash * 23 + this.XML_sectionStart.GetHashCode();
            hash = hash * 23 + this.XML_sectionEnd.GetHashCode();
            hash = hash * 23 + this.XML_sectionEndCount.GetHashCode();
            hash = hash * 23 + this.XML_isparameter.GetHashCode();
            return hash;
        }


    }
}
