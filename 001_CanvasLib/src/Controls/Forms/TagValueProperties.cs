/*
 * Provides a WPF control that edits a parameter string in two ways: as a grid of name/value text
 * box rows, or as raw text on a second tab. The string holds entries of the form
 * !taskParameterName:NAME:taskParameterValue:VALUE. When values are hidden, it is instead a
 * comma-separated list of names. Any edit in a grid row rebuilds Value and copies it into the raw
 * text box. When the raw box loses focus, its text is parsed back into the rows with freeze set,
 * and the grid is then re-read once so that Value ends up in normalized form.
 */
namespace CanvasLib.Controls.Forms
{
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

 

    public class TagValueProperties : UserControl
    {
         
        private string _value = "";
        /// <summary>
        /// Every assignment raises OnValueChanged. That includes each keystroke in the grid and the
        /// intermediate assignment in ChangeInRAW, so handlers can see several events for one edit.
        /// </summary>
        public string Value { get => _value;
            set { _value = value; OnValueChanged?.Invoke(this, new RoutedEventArgs()); }
        }
        public event RoutedEventHandler OnValueChanged;
        private  TabItem tb_grid = new TabItem() { Header = "Properties" };
        private TabItem tb_raw = new TabItem() { Header = "Properties RAW" };

        /// <summary>
        /// Minimum number of grid rows. MakeGrid pads with blank rows up to this count, and
        /// ChangeInRAW clears the rows after the last parsed entry up to it.
        /// </summary>
        private int gridLines = 300;

        /// <summary>
        /// One entry per grid row, in display order. ChangeInGrid, ChangeInRAW and CloseAction all
        /// read or write the row text boxes through this list.
        /// </summary>
        private List<GridPair> gridPairs = new List<GridPair>();
        private readonly bool _hideValues = false;
        private readonly bool _isRawVisible = true;
        private readonly bool _allowEmptyValues = true;

        public TagValueProperties(string value = "", bool hideValues = false, bool showRawTab = true, bool allowEmptyValues = true)
        {
            // The option fields are assigned before InitPropertyGrid because building the grid and
            // choosing whether to add the raw tab both read them.
            this.Value = value;
            this._hideValues = hideValues;
            this._isRawVisible = showRawTab;
            this._allowEmptyValues = allowEmptyValues;
            InitPropertyGrid();
        }

        private void InitPropertyGrid()
        {
            Background = new SolidColorBrush(Color.FromArgb(255, 222, 236, 252));
            HorizontalAlignment = HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Stretch;

            TextBox tb_raw_text = new TextBox()
            {
                TextAlignment = TextAlignment.Left, 
                Padding = new Thickness(1, 1, 1, 1) ,
                FontSize = 11, 
                VerticalAlignment = VerticalAlignment.Stretch, 
                HorizontalAlignment = HorizontalAlignment.Stretch,
                FontFamily = new FontFamily("&quot;Lucida Sans&quot;,&quot;Lucida Grande&quot;,Arial,Helvetica,sans-serif"),
                BorderThickness = new Thickness(0,0,0,0),
                Text = Value,
                TextWrapping = TextWrapping.Wrap,
                MaxWidth =  800 
            };
            // Raw edits are applied only when the box loses keyboard focus, not on each keystroke.
            // Marking the event handled stops it from bubbling further up the element tree.
            tb_raw_text.LostKeyboardFocus += (sender, e) =>
            {
                e.Handled = true;
                if (sender is TextBox tb) { ChangeInRAW(tb.Text); }
            };

           tb_grid.Content = new ScrollViewer() { Content = MakeGrid(Value)};
           // The raw tab gets its content even when the tab is not added, so ChangeInGrid and
           // CloseAction can still write its text box.
           tb_raw.Content = new ScrollViewer() { Content = tb_raw_text };

            TabControl tb = new TabControl() { Background =Background};
            tb.Items.Add(tb_grid);
            if(!_hideValues && _isRawVisible)
                tb.Items.Add(tb_raw);
            Content = tb;

        }

        private struct GridPair
        {
            public System.Windows.Controls.TextBox name;
            public System.Windows.Controls.TextBox value;
        }
        
        /// <summary>
        /// Parsed entries come first, in key order, followed by blank rows. The total is gridLines,
        /// or the entry count if that is larger, because the padding loop then runs zero times.
        /// Element 0 of each line is treated as the name box and element 1 as the value box, and
        /// both call ChangeInGrid on every text change.
        /// </summary>
        private Grid MakeGrid(string val)
        {
            gridPairs.Clear();
            var lines = new List<List<FrameworkElement>>();
            System.Collections.Generic.SortedDictionary<string, string> pairs = new System.Collections.Generic.SortedDictionary<string, string>();
            if (!_hideValues)
                pairs = ParseCMParams(val);
            else
            {
                // With values hidden, val is split on commas, so an empty val gives one entry with
                // an empty name, which shows as a blank row.
                string[] names = val.Split(',');
                foreach (var name in names) //그리드를 위해.
                {
                    pairs[name] = "";
                }

            }

           
            foreach (var kvp in pairs) {
                // Values are unescaped before display so the user sees the literal characters.
                var lup = PropsHelper.GetFullEditablePropLine(kvp.Key, ReplacingValue(kvp.Value, "ToEXPR"));

                if(lup[0] is TextBox tb)
                    tb.TextChanged += (sender, e) => { ChangeInGrid(); };
                if (lup[1] is TextBox tb2)
                {
                    tb2.TextChanged += (sender, e) => { ChangeInGrid(); };
                }

                 
                gridPairs.Add(new GridPair() { name = lup[0] as TextBox, value = lup[1] as TextBox });
                lines.Add(lup);
            }

            for (int i = 0; i < gridLines - (pairs.Count); i++) {
                var lup = PropsHelper.GetFullEditablePropLine("", "" );

                if(lup[0] is TextBox tb)
                    tb.TextChanged += (sender, e) => { ChangeInGrid(); };
                if (lup[1] is TextBox tb2)
                    tb2.TextChanged += (sender, e) => { ChangeInGrid(); };


                gridPairs.Add(new GridPair() { name = lup[0] as TextBox, value = lup[1] as TextBox });
                lines.Add(lup);
            }

            var g = PropsHelper.GetPropGrid(lines, _hideValues);

            return g;
        }

        /// <summary>
        /// Set by ChangeInRAW while it rewrites the rows. This makes the TextChanged calls to
        /// ChangeInGrid, and any CloseAction call, return at once instead of rebuilding Value from
        /// half-filled rows.
        /// </summary>
        private bool freeze = false;

        /// <summary>
        /// Splits on '!' and keeps only pieces with exactly four colon-separated fields, taking
        /// field 1 as the name and field 3 as the value; a later duplicate name overwrites the
        /// earlier one. For example,
        /// "!taskParameterName:a:taskParameterValue:1!taskParameterName:a:taskParameterValue:2"
        /// yields an empty leading piece (one field, skipped) and {a: 2}. A value holding an
        /// unescaped colon has more than four fields and is dropped.
        /// </summary>
        private static SortedDictionary<string, string> ParseCMParams(string cmparams) {


           SortedDictionary<string, string> result = new SortedDictionary<string, string>();
            string[] words = cmparams.Split('!');
          

            foreach (string word in words) {
                string[] props = word.Split(':');
                if (props.Length == 4) {
                    if (result.ContainsKey(props[1])) {
                        result[props[1]] = props[3];
                    }
                    else {
                        result.Add(props[1], props[3]);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// ToRAW replaces colon, '!' and '|' with backslash escape sequences, and angle brackets
        /// and double quotes with XML entities, so a value cannot break the splitting in
        /// ParseCMParams. ToEXPR reverses the same replacements. Any other repType returns val
        /// unchanged.
        /// </summary>
        private string ReplacingValue(string val, string repType) {

            if (repType.Equals("ToRAW")) {
                val = val.Replace(":", "\\5C3A").Replace(">", "&gt;").Replace("<", "&lt;").Replace("\"", "&quot;").Replace("|", "\\7C").Replace("!", "\\5C21");
            }
            else if (repType.Equals("ToEXPR")) {
                val = val.Replace("\\5C3A", ":").Replace("&gt;", ">").Replace("&lt;", "<").Replace("&quot;", "\"").Replace("\\7C",  "|").Replace("\\5C21","!");

            }
            return val;
        }

        private void ChangeInGrid() {

            if(freeze) return;

            string text = "";
            List<string> names = new List<string>();
            foreach (var gridPair in gridPairs)
            {
                if(!_hideValues)
                { 
                    // A row is skipped when its name is empty, or when empty values are disallowed
                    // and its value is empty. A nameless row also has its value box cleared.
                    if (string.IsNullOrEmpty(gridPair.name.Text) || (!_allowEmptyValues && string.IsNullOrEmpty(gridPair.value.Text)))
                    {
                        if (string.IsNullOrEmpty(gridPair.name.Text))
                        {
                            gridPair.value.Text = "";
                        }
                    }
                    else
                    {
                        // Substring check on the entry's prefix, so here the first row for a name
                        // wins and later rows with the same name are ignored. ParseCMParams and
                        // CloseAction do the opposite and keep the last one.
                        if (!text.Contains($"!taskParameterName:{gridPair.name.Text}:taskParameterValue:"))
                        {
                            text += $"!taskParameterName:{gridPair.name.Text}:taskParameterValue:" + ReplacingValue(gridPair.value.Text, "ToRAW");
                        }
                    }
                }
                else
                {
                    // With values hidden, distinct non-empty names are joined with commas in row
                    // order; for example, rows "a", "b", "a" give "a,b".
                    if (!string.IsNullOrEmpty(gridPair.name.Text))
                    {
                        if (!names.Contains(gridPair.name.Text))
                        {
                            names.Add(gridPair.name.Text);
                            if (string.IsNullOrEmpty(text))
                                text = gridPair.name.Text;
                            else
                                text += "," + gridPair.name.Text;
                        }
                    }
                }

            } 
            Value = text;
            
            // Overwriting the raw text box does not loop back into ChangeInRAW, because parsing
            // runs only on LostKeyboardFocus.
            var raw_content = tb_raw.Content as ScrollViewer;
            if (raw_content != null)
            {
                var raw_text = raw_content.Content as TextBox;
                if (raw_text != null)
                    raw_text.Text = Value;
            }

        }

        private void ChangeInRAW(string val) {
            freeze = true;
            Value = val;
            if (!_hideValues)
            {
                // Rows are filled in sorted key order rather than the raw text's order. Entries
                // beyond the number of rows are counted but not shown.
                SortedDictionary<string, string> pairs = ParseCMParams(val);
                int i = 0;
                foreach (var kvp in pairs)
                {
                    if (i < gridPairs.Count)
                    {
                        gridPairs[i].name.Text = kvp.Key;
                        gridPairs[i].value.Text = ReplacingValue(kvp.Value, "ToEXPR");
                    }
                    i++;
                }

                // Clears every remaining row up to gridLines so entries left over from the
                // previous content do not survive into the new Value.
                for (var j = i; j < gridLines; j++)
                {
                    gridPairs[j].name.Text = "";
                    gridPairs[j].value.Text = "";
                }
            }
            else
            {
                int i = 0;
                string[] names = val.Split(',');
                foreach (var name in names)
                {
                    if (i < gridPairs.Count)
                    {
                        gridPairs[i].name.Text = name;
                        gridPairs[i].value.Text = "";
                    }

                    i++;
                }

                for (var j = i; j < gridLines; j++)
                {
                    gridPairs[j].name.Text = "";
                    gridPairs[j].value.Text = "";
                }
            }
            // Unfreezing and then re-reading the grid once replaces Value and the raw text with
            // the normalized form. For example, raw text with no valid entries ends up as Value
            // "".
            freeze = false;
            ChangeInGrid();
        }

        /// <summary>
        /// Rebuilds Value from the rows, keeping the last row's value for a repeated name. It drops
        /// nameless rows and, when empty values are disallowed, rows with empty values. ChangeInRAW
        /// then redraws the rows compactly in sorted order. Does nothing while freeze is set.
        /// </summary>
        public void CloseAction() {

            if (freeze) return;
            string val = "";
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            foreach (var gridPair in gridPairs)
            {
                if (!string.IsNullOrEmpty(gridPair.name.Text) && (_allowEmptyValues || !string.IsNullOrEmpty(gridPair.value.Text)))
                {
                    if (pairs.Keys.Contains(gridPair.name.Text))
                    {
                        pairs[gridPair.name.Text] = gridPair.value.Text;
                    }
                    else
                    {
                        pairs.Add(gridPair.name.Text, gridPair.value.Text);
                    }
                }

            }
            foreach (var pair in pairs)
            {
                if(!_hideValues)
                    val += $"!taskParameterName:{pair.Key}:taskParameterValue:" + ReplacingValue(pair.Value, "ToRAW");
                else
                {
                    if (!string.IsNullOrEmpty(pair.Key))
                    {
                        if (!val.Split(',').Contains(pair.Key))
                        {
                            if (string.IsNullOrEmpty(val))
                                val = pair.Key;
                            else
                                val += "," + pair.Key;
                        }
                    }
                }
            }

            Value = val;
            ChangeInRAW(val);
            var raw_content = tb_raw.Content as ScrollViewer;
            if (raw_content != null)
            {
                var raw_text = raw_content.Content as TextBox;
                if (raw_text != null)
                    raw_text.Text = Value;
            }

        }

    }
}
