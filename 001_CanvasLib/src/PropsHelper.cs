/*
 * Builds WPF property-editor rows and lays them out in grids. Row factories create a label
 * TextBlock, a value editor picked by kind (text box, combo with a drop-down form, code box,
 * spinner, check box, time box or file browser) and an optional side button. GetPropGrid or
 * GetPopupPropGrid then places those three-item lists into grid rows. Combo-based editors build
 * one form per row, show it inside their drop-down on each opening, and copy the form's value back
 * into the combo text through handlers wired at creation. TagValueToCsv turns a tag-value string
 * into the comma-separated name preview that those combos can show.
 */
using CanvasLib.Controls.Forms;
using CodeBoxControl;
using CodeBoxControl.Decorations;
using SolmeNex.Controls;
using SolmeNex.Core;
using SolmeNex.Interfaces;
using SolmeNex.Windows;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;

namespace CanvasLib
{
    /// <summary>
    /// Factory for property-editor rows and the grids that lay them out. Each row is a three-item
    /// list: label, value editor, optional side button (null when absent). Every editor reads
    /// ZenraRel.isReadOnlyModeEnabled once, at creation, so switching mode later does not
    /// affect rows that already exist.
    /// </summary>
    public static class PropsHelper
    {
        /// <summary>
        /// Builds a small bold section caption. The 8-point size and the 5/2/0/2 margin keep it
        /// compact and indent it slightly from the rows below.
        /// </summary>
        internal static TextBlock GetHeader(string text)
        {
            TextBlock res = new TextBlock();
            res.Text = text;
            res.FontWeight = FontWeights.Bold;
            res.FontFamily = new FontFamily("&quot;Lucida Sans&quot;,&quot;Lucida Grande&quot;,Arial,Helvetica,sans-serif");
            res.Margin = new Thickness(5, 2, 0, 2);
            res.FontSize = 8;
            return res;
        }
        /// <summary>
        /// Builds the label used as the first item of most rows. Because long text is cut with an
        /// ellipsis, the full text is also set as the tooltip so a truncated label can still be
        /// read by hovering.
        /// </summary>
        internal static TextBlock GetSimpleText(string text)
        {
            TextBlock res = new TextBlock();
            res.Text = text;
            res.TextAlignment = TextAlignment.Left;
            res.Padding = new Thickness(1, 1, 1, 1);
            res.FontSize = 10;
            res.VerticalAlignment = VerticalAlignment.Center;
            res.FontFamily = new FontFamily("&quot;Lucida Sans&quot;,&quot;Lucida Grande&quot;,Arial,Helvetica,sans-serif");
            res.TextTrimming = TextTrimming.CharacterEllipsis;
            ToolTipService.SetToolTip(res, text);
            return res;
        }

        /// <summary>
        /// Returns a horizontal separator 200 wide and 2 high: a grey fill with a 1-pixel white
        /// bottom border and 10 units of space above and below. It is a separator and does not fit
        /// into a three-item row.
        /// </summary>
        internal static Border GetLimiter()
        {
            return new Border() { Width = 200, Height = 2, Background = new SolidColorBrush(Color.FromArgb(255, 179, 179, 179)), BorderBrush = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)), Margin = new Thickness(0, 10, 0, 10), BorderThickness = new Thickness(0, 0, 0, 1) };
        }
        /// <summary>
        /// Multi-line text box: AcceptsReturn lets Enter insert line breaks and wrapping keeps long
        /// text inside the width. Like the other editors it is disabled when read-only mode is on
        /// at creation time.
        /// </summary>
        internal static TextBox GetBigTextBox()
        {
            return new TextBox() { AcceptsReturn = true, FontFamily = new FontFamily("&quot;Lucida Sans&quot;,&quot;Lucida Grande&quot;,Arial,Helvetica,sans-serif"), TextWrapping = TextWrapping.Wrap, VerticalContentAlignment = VerticalAlignment.Top, TextAlignment = TextAlignment.Left, IsEnabled = !ZenraRel.isReadOnlyModeEnabled };
        }
        /// <summary>
        /// Side button for the third slot of a row. IsTabStop is false so tabbing moves between
        /// value editors and skips these buttons. The content is a GetSimpleText block, so long
        /// labels are trimmed and shown in a tooltip.
        /// </summary>
        internal static Button GetButton(string label)
        {
            return new Button() { Margin = new Thickness(0, 0, 0, 0), Content = GetSimpleText(label), IsTabStop = false, IsEnabled = !ZenraRel.isReadOnlyModeEnabled };
        }
        /// <summary>
        /// Display-only row: both the label and the value are plain trimmed TextBlocks, so nothing
        /// in it can be edited apart from whatever the optional button does.
        /// </summary>
        internal static List<FrameworkElement> GetPropLine(string label, string text, Button btn = null)
        {
            return new List<FrameworkElement>() { GetSimpleText(label), GetSimpleText(text), btn };
        }
        /// <summary>
        /// Display-only row whose value TextBlock is not trimmed. The optional toolTip argument is
        /// set first, but when text is non-empty SetToolTip writes the same ToolTip property, so
        /// the value text replaces it.
        /// </summary>
        internal static List<FrameworkElement> GetNonEditablePropLine(string label, string text, string toolTip = null, Button btn = null)
        {
            TextBlock tb = new TextBlock();
            tb.Text = text;
            tb.TextAlignment = TextAlignment.Left;
            tb.Padding = new Thickness(1, 1, 1, 1);
            tb.FontSize = 10;
            if (!string.IsNullOrEmpty(toolTip)) tb.ToolTip = toolTip;
            tb.VerticalAlignment = VerticalAlignment.Center;
            tb.FontFamily = new FontFamily("&quot;Lucida Sans&quot;,&quot;Lucida Grande&quot;,Arial,Helvetica,sans-serif");
            if (!string.IsNullOrEmpty(text)) ToolTipService.SetToolTip(tb, text);
            return new List<FrameworkElement>() { GetSimpleText(label), tb, btn };
        }
        /// <summary>
        /// Value shown in a borderless read-only TextBox rather than a TextBlock, so the user can
        /// select and copy it. It stays read-only whatever the global read-only mode is.
        /// </summary>
        internal static List<FrameworkElement> GetReadOnlyPropLine(string label, string text, string toolTip = null, Button btn = null)
        {
            TextBox tb = new TextBox()
            {
                Text = text,
                TextAlignment = TextAlignment.Left,
                Padding = new Thickness(1),
                BorderThickness = new Thickness(0),
                FontSize = 10,
                VerticalAlignment = VerticalAlignment.Center,
                FontFamily = new FontFamily("&quot;Lucida Sans&quot;,&quot;Lucida Grande&quot;,Arial,Helvetica,sans-serif"),
                IsReadOnly = true
            };
            // A non-empty text overwrites this tooltip on the next line, because both calls set
            // the same ToolTip property.
            if (!string.IsNullOrEmpty(toolTip)) tb.ToolTip = toolTip;
            if (!string.IsNullOrEmpty(text)) ToolTipService.SetToolTip(tb, text);
            return new List<FrameworkElement>() { GetSimpleText(label), tb, btn };
        }

        /// <summary>
        /// Combo row whose drop-down hosts a TagValueProperties form instead of a list. With
        /// hideValues the combo shows only the names extracted by TagValueToCsv, not the raw
        /// tag-value string. A null value gives empty text.
        /// </summary>
        public static List<FrameworkElement> GetEditableTagValueLine(string label, object value, Button btn = null, bool hideValues = false, bool hideRawTab = true, bool allowEmptyValues = true, bool showWatermark = true)
        {
            ComboBox cBox = new ComboBox()
            {
                FontFamily = new FontFamily("&quot;Lucida Sans&quot;,&quot;Lucida Grande&quot;,Arial,Helvetica,sans-serif"),
                HorizontalContentAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Padding = new Thickness(1, 1, 1, 1),
                FontSize = 11,
                BorderThickness = new Thickness(0),
                Text = (value != null ? (!hideValues ? value.ToString() : TagValueToCsv(value.ToString())) : ""),
                IsEnabled = !ZenraRel.isReadOnlyModeEnabled
            };
            // The style dictionary is loaded from the SolmeNex assembly on every call. The custom
            // look, transparent border and fixed 20-unit height are applied only when the key is
            // present, and otherwise the default ComboBox template is kept.
            ResourceDictionary rd = new ResourceDictionary();
            rd.Source = new Uri("/SolmeNex;component/Themes/ControlsStyle.xaml", UriKind.RelativeOrAbsolute);
            if (rd.Contains("MCComboBoxStyle"))
            {
                cBox.Style = (Style)rd["MCComboBoxStyle"];
                cBox.BorderBrush = Brushes.Transparent;
                cBox.Padding = new Thickness(0);
                cBox.Height = 20;
            }

            // The hint text box is a named part of the custom template. It can only be looked up
            // after Loaded, when the template has been applied. A null result, such as with a
            // template that has no such part, is skipped.
            if (showWatermark)
            {
                cBox.Loaded += (sender, e) =>
                {
                    TextBox hintTB = (TextBox)cBox.Template.FindName("PART_HintTextBox", cBox);
                    if (hintTB != null)
                    {
                        hintTB.Visibility = Visibility.Visible;
                        hintTB.Text = cBox.Text;
                    }
                };
            }

            // The form is seeded with cBox.Text as it stands here, so with hideValues it receives
            // the CSV preview rather than the raw value. hideRawTab is inverted because the
            // constructor takes a show flag.
            TagValueProperties cb_form = new TagValueProperties(cBox.Text, hideValues, !hideRawTab, allowEmptyValues);
            // When the form reports a change, the combo text and the hint box are refreshed. The
            // hint box also re-reads read-only mode at that moment instead of the value captured
            // at creation.
            cb_form.OnValueChanged += (sender, e) =>
            {
                cBox.Text = cb_form.Value;
                if (showWatermark)
                {
                    TextBox hintTB = (TextBox)cBox.Template.FindName("PART_HintTextBox", cBox);
                    if (hintTB != null)
                    {
                        hintTB.Visibility = Visibility.Visible;
                        hintTB.Text = cBox.Text;
                        hintTB.IsEnabled = !ZenraRel.isReadOnlyModeEnabled;
                    }
                }
            };

            // The popup is enlarged to at least 250 by 200. When the combo is narrower, the popup
            // is shifted left by the difference so their right edges line up. Example: ActualWidth
            // 120 gives an offset of -(250 - 120) = -130.
            cBox.DropDownOpened += (sender, e) =>
            {
                ComboBox sndr = sender as ComboBox;
                if (sndr != null)
                {
                    Popup pp = (Popup)sndr.Template.FindName("PART_Popup", sndr);
                    if (pp != null)
                    {
                        pp.MinWidth = 250;
                        pp.MinHeight = 200;
                        if (sndr.ActualWidth < pp.MinWidth)
                            pp.HorizontalOffset = -1 * (pp.MinWidth - sndr.ActualWidth);
                        else
                            pp.HorizontalOffset = 0;

                        // The template's drop-down border is given a minimum 10 smaller in each
                        // direction (240 by 190) and its content is replaced with the form. The
                        // same form instance is put back on every opening, so its state carries
                        // over between openings.
                        Border bord = (Border)sndr.Template.FindName("DropDownBorder", sndr);
                        if (bord != null)
                        {
                            bord.MinHeight = pp.MinHeight - 10;
                            bord.MinWidth = pp.MinWidth - 10;

                            bord.Child = cb_form;
                        }
                    }
                }
            };

            // Closing the drop-down lets the form run its close logic. The cb_form null check can
            // never fail here, because the variable was assigned above and is never cleared.
            cBox.DropDownClosed += (sender, e) =>
            {
                if (cb_form != null)
                {
                    cb_form.CloseAction();
                }
            };

            return new List<FrameworkElement>() { GetSimpleText(label), cBox, btn };
        }

        /// <summary>
        /// Splits the input on '!' into items and keeps only items with exactly four ':'-separated
        /// fields, taking the second field as a name. Empty names are skipped and duplicates are
        /// kept once, in first-seen order. Example: "a:X:b:c!d:Y:e:f!g:X:h:i!j:k" gives "X,Y"; the
        /// third item repeats X and the last item has only two fields. A null argument throws on
        /// Split.
        /// </summary>
        public static string TagValueToCsv(string tagValue)
        {
            string result = "";
            string[] splitted = tagValue.Split('!');
            foreach (var line in splitted)
            {
                var spl = line.Split(':');
                if (spl.Length == 4)
                {
                    // The duplicate test compares whole items of the text built so far. Empty
                    // names are never added.
                    if (spl[1].Length > 0 && !result.Split(',').Contains(spl[1]))
                    {
                        if (string.IsNullOrEmpty(result))
                        {
                            result+= spl[1];
                        }
                        else
                            result += "," + spl[1];
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Combo row whose drop-down hosts a GridProperties form over a key/value dictionary. The
        /// combo cannot be typed in (IsEditable false) and only previews the keys. Example: keys A
        /// and B give "A, B"; a null or empty dictionary gives "".
        /// </summary>
        public static List<FrameworkElement> GetEditableGridLine(string label, Dictionary<string, string> values, Button btn = null, bool hideValues = false)
        {
            // previewText is captured by the Loaded and OnValueChanged closures. Changes made by
            // the form are therefore also shown if the combo is loaded again later.
            string previewText = "";
            if (values != null)
            {
                // Appends "key, " for each entry and then removes the trailing separator. The
                // result is the same as joining the keys with ", ".
                values.ToList().ForEach(par => { previewText += par.Key + ", "; });
                if (previewText.EndsWith(", "))
                    previewText = previewText.Substring(0, previewText.Length - 2);
            }

            ComboBox cBox = new ComboBox()
            {
                FontFamily = new FontFamily("&quot;Lucida Sans&quot;,&quot;Lucida Grande&quot;,Arial,Helvetica,sans-serif"),
                HorizontalContentAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Padding = new Thickness(1, 1, 1, 1),
                FontSize = 11,
                BorderThickness = new Thickness(0),
                IsEditable = false,
                IsEnabled = !ZenraRel.isReadOnlyModeEnabled,
                Text = previewText
            };
            ResourceDictionary rd = new ResourceDictionary();
            rd.Source = new Uri("/SolmeNex;component/Themes/ControlsStyle.xaml", UriKind.RelativeOrAbsolute);
            if (rd.Contains("MCComboBoxStyle"))
            {
                cBox.Style = (Style)rd["MCComboBoxStyle"];
                cBox.BorderBrush = Brushes.Transparent;
                cBox.Padding = new Thickness(0);
                cBox.Height = 20;
            }
            cBox.Loaded += (sender, e) =>
            {
                TextBox hintTB = (TextBox)cBox.Template.FindName("PART_HintTextBox", cBox);
                if (hintTB != null)
                {
                    hintTB.Visibility = Visibility.Visible;
                    hintTB.Text = previewText;

                }
            };
            GridProperties cb_form = new GridProperties(values);
            // The form is stored in Tag so code holding only the combo can reach the form and its
            // current Values.
            cBox.Tag = cb_form;
            // After an edit, the preview is rebuilt from the form's Values rather than from the
            // dictionary passed in. It is written only to the hint box, while cBox.Text keeps the
            // preview taken at creation.
            cb_form.OnValueChanged += (sender, e) =>
            {
                previewText = "";

                cb_form.Values.ToList().ForEach(par => { previewText += par.Key + ", "; });
                if (previewText.EndsWith(", "))
                {
                    previewText = previewText.Substring(0, previewText.Length - 2);
                }

                TextBox hintTB = (TextBox)cBox.Template.FindName("PART_HintTextBox", cBox);
                if (hintTB != null)
                {
                    hintTB.Visibility = Visibility.Visible;
                    hintTB.Text = previewText;
                    hintTB.IsEnabled = !ZenraRel.isReadOnlyModeEnabled;
                }
            };
            // Same popup sizing as the tag-value combo: at least 250 by 200 and shifted left when
            // the combo is narrower, with the form placed in the template's DropDownBorder.
            cBox.DropDownOpened += (sender, e) =>
            {
                ComboBox sndr = sender as ComboBox;
                if (sndr != null)
                {
                    Popup pp = (Popup)sndr.Template.FindName("PART_Popup", sndr);
                    if (pp != null)
                    {
                        pp.MinWidth = 250;
                        pp.MinHeight = 200;
                        if (sndr.ActualWidth < pp.MinWidth)
                            pp.HorizontalOffset = -1 * (pp.MinWidth - sndr.ActualWidth);
                        else
                            pp.HorizontalOffset = 0;

                        Border bord = (Border)sndr.Template.FindName("DropDownBorder", sndr);
                        if (bord != null)
                        {
                            bord.MinHeight = pp.MinHeight - 10;
                            bord.MinWidth = pp.MinWidth - 10;

                            bord.Child = cb_form;
                        }
                    }
                }
            };

            // Lets the form run its close logic each time the drop-down closes.
            cBox.DropDownClosed += (sender, e) =>
            {
                if (cb_form != null) cb_form.CloseAction();
            };

            return new List<FrameworkElement>() { GetSimpleText(label), cBox, btn };
        }

        /// <summary>
        /// Combo row whose drop-down hosts a CustomTagValues form. The form is built with null and
        /// false, so it does not start from the combo's current text. Its Value is copied into the
        /// combo text when it changes.
        /// </summary>
        public static List<FrameworkElement> GetEditableAlarmProp(string label, object value, Button btn = null)
        {
            ComboBox cBox = new ComboBox()
            {
                FontFamily = new FontFamily("&quot;Lucida Sans&quot;,&quot;Lucida Grande&quot;,Arial,Helvetica,sans-serif"),
                HorizontalContentAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Padding = new Thickness(1, 1, 1, 1),
                FontSize = 11,
                BorderThickness = new Thickness(0),
                Text = (value != null ? value.ToString() : ""),
                IsEnabled = !ZenraRel.isReadOnlyModeEnabled
            };
            // Loads the shared style as in the other combo rows. The style and the 20-unit height
            // apply only when the key exists.
            ResourceDictionary rd = new ResourceDictionary();
            rd.Source = new Uri("/SolmeNex;component/Themes/ControlsStyle.xaml", UriKind.RelativeOrAbsolute);
            if (rd.Contains("MCComboBoxStyle"))
            {
                cBox.Style = (Style)rd["MCComboBoxStyle"];
                cBox.BorderBrush = Brushes.Transparent;
                cBox.Padding = new Thickness(0);
                cBox.Height = 20;
            }
            // After the template is applied, the hint box shows the initial text. The Loaded
            // handler is needed because template parts cannot be found earlier.
            cBox.Loaded += (sender, e) =>
            {
                TextBox hintTB = (TextBox)cBox.Template.FindName("PART_HintTextBox", cBox);
                if (hintTB != null)
                {
                    hintTB.Visibility = Visibility.Visible;
                    hintTB.Text = cBox.Text;

                }
            };
            CustomTagValues cb_form = new CustomTagValues(null, false);
            // Copies the form value into the combo and the hint box, and re-reads read-only mode
            // for the hint box at that moment.
            cb_form.OnValueChanged += (sender, e) =>
            {
                cBox.Text = cb_form.Value;
                TextBox hintTB = (TextBox)cBox.Template.FindName("PART_HintTextBox", cBox);
                if (hintTB != null)
                {
                    hintTB.Visibility = Visibility.Visible;
                    hintTB.Text = cBox.Text;
                    hintTB.IsEnabled = !ZenraRel.isReadOnlyModeEnabled;
                }
            };
            // Sizes the popup to at least 250 by 200, left-aligns it to the combo's right edge
            // when the combo is narrower, and hosts the form in DropDownBorder. No DropDownClosed
            // handler is wired for this row.
            cBox.DropDownOpened += (sender, e) =>
            {
                ComboBox sndr = sender as ComboBox;
                if (sndr != null)
                {
                    Popup pp = (Popup)sndr.Template.FindName("PART_Popup", sndr);
                    if (pp != null)
                    {
                        pp.MinWidth = 250;
                        pp.MinHeight = 200;
                        if (sndr.ActualWidth < pp.MinWidth)
                            pp.HorizontalOffset = -1 * (pp.MinWidth - sndr.ActualWidth);
                        else
                            pp.HorizontalOffset = 0;

                        Border bord = (Border)sndr.Template.FindName("DropDownBorder", sndr);
                        if (bord != null)
                        {
                            bord.MinHeight = pp.MinHeight - 10;
                            bord.MinWidth = pp.MinWidth - 10;

                            bord.Child = cb_form;
                        }
                    }
                }
            };
            return new List<FrameworkElement>() { GetSimpleText(label), cBox, btn };
        }
        /// <summary>
        /// Editable lookup combo whose drop-down hosts a TorraViaStreamProperties picker filtered
        /// by the typed text. The label "PACEEventType" also drives an event-type filter.
        /// </summary>
        public static List<FrameworkElement> GetEditableLookupProp(string label, object value, Button btn = null, List<string> tmp = null)
        {
            // Unlike the other drop-down combos this one is editable, so typed text reaches the
            // template's PART_EditableTextBox and drives the picker's filter.
            ComboBox cBox = new ComboBox()
            {
                FontFamily = new FontFamily("&quot;Lucida Sans&quot;,&quot;Lucida Grande&quot;,Arial,Helvetica,sans-serif"),
                HorizontalContentAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Padding = new Thickness(1, 1, 1, 1),
                FontSize = 11,
                BorderThickness = new Thickness(0),
                Text = (value != null ? value.ToString() : ""),
                IsEnabled = !ZenraRel.isReadOnlyModeEnabled
                ,IsEditable = true
            };
            // With the custom style this combo is made 16 high, lower than the 20 used by the
            // other styled combos.
            ResourceDictionary rd = new ResourceDictionary();
            rd.Source = new Uri("/SolmeNex;component/Themes/ControlsStyle.xaml", UriKind.RelativeOrAbsolute);
            if (rd.Contains("MCComboBoxStyle"))
            {
                cBox.Style = (Style)rd["MCComboBoxStyle"];
                cBox.BorderBrush = Brushes.Transparent;
                cBox.Padding = new Thickness(0);
                cBox.Height = 16;

            }

            // The picker receives the label and the optional list and is built once per row. The
            // Loaded, change, close and open handlers below all share this instance.
            TorraViaStreamProperties ps_form = new TorraViaStreamProperties(label, tmp);
            cBox.Loaded += (sender, e) =>
            {
                
                // Because the combo is editable, the visible text lives in PART_EditableTextBox
                // rather than a hint box. It is restyled as plain black, borderless, unpadded,
                // non-italic text.
                TextBox hintTB = (TextBox)cBox.Template.FindName("PART_EditableTextBox", cBox);
                

                if (hintTB != null)
                {
                    hintTB.Visibility = Visibility.Visible;
                    hintTB.Text = cBox.Text;
                    hintTB.Foreground = Brushes.Black;
                    hintTB.BorderThickness = new Thickness(0);
                    hintTB.Padding = new Thickness(0);
                    hintTB.BorderBrush = Brushes.Transparent;
                    hintTB.FontStyle = FontStyles.Normal;

                    // Each keystroke pushes the whole combo text into the picker's filter box. For
                    // the PACEEventType label, clearing the text also removes the event-type
                    // filter so the full list comes back.
                    hintTB.TextChanged += (senderT, eT) =>
                    {
                        ps_form.SetFilterBoxText(cBox.Text);
                        if ((label.Equals(@"PACEEventType")) & (String.IsNullOrEmpty(cBox.Text)))
                        {
                            ps_form.RemoveFilterByPaceType();
                        }

                    };

                }
                // Hides the template's element named "rectangle" when it exists. A template
                // without it is left as it is.
                System.Windows.Shapes.Rectangle rTB = (System.Windows.Shapes.Rectangle)cBox.Template.FindName("rectangle", cBox);
                if (rTB !=null)
                {
                    rTB.Visibility = Visibility.Hidden;
                }




            };

            // A selection from the picker replaces the typed text only when it is non-empty, so an
            // empty value keeps what the user typed.
            ps_form.OnValueChanged += (sender, e) =>
            {
                if(!string.IsNullOrEmpty(ps_form.Value))
                {
                    cBox.Text = ps_form.Value;
                }

                // For PACEEventType the combo text is matched against the singleton's event list.
                // Each positive key whose value equals the text is passed to SetEventNameFilter,
                // so with several matches the last one enumerated wins. Key 0 and negative keys
                // are never used as a filter.
                if (label.Equals(@"PACEEventType")) {
                    if (TorraViaStreamSingleton.getInstance().GetlistE().ContainsValue(cBox.Text))
                    {
                        foreach (KeyValuePair<int, string> item in TorraViaStreamSingleton.getInstance().GetlistE())
                            if (item.Key > 0)
                                if (cBox.Text.Equals(item.Value))
                                    TorraViaStreamSingleton.getInstance().SetEventNameFilter(item.Key);
                    }
                }


                // Mirrors the new text into the editable text box and re-reads read-only mode,
                // since setting Text alone does not restyle the box.
                TextBox hintTB = (TextBox)cBox.Template.FindName("PART_EditableTextBox", cBox);
                if (hintTB != null)
                {
                    hintTB.Visibility = Visibility.Visible;
                    hintTB.Text = cBox.Text;
                    hintTB.Foreground = Brushes.Black;
                    hintTB.FontStyle = FontStyles.Normal;
                    hintTB.IsEnabled = !ZenraRel.isReadOnlyModeEnabled;
                }
            };

            // When the picker signals it is done, its value is moved into the combo and then
            // cleared. Closing the drop-down then raises DropDownClosed, which finds an empty
            // Value and does not copy it a second time.
            ps_form.ReadyToClose += (sender, e) => {
                
                if (!string.IsNullOrEmpty(ps_form.Value))
                {
                    cBox.Text = ps_form.Value;
                    ps_form.Value = "";
                }

                cBox.IsDropDownOpen = false;

            };

            // Covers closing by other means, such as clicking outside. A pending non-empty value
            // is applied once and cleared so it is not applied again on the next close.
            cBox.DropDownClosed += (sender, e) =>
            {
                if (!string.IsNullOrEmpty(ps_form.Value))
                {
                    cBox.Text = ps_form.Value;
                    ps_form.Value = "";
                }
                cBox.IsDropDownOpen = false;
            };
            // Before the popup shows, the picker filter is set to the current text. For
            // PACEEventType the event-type filter is applied only when there is text; an empty
            // text leaves it off, matching the TextChanged handler.
            cBox.DropDownOpened += (sender, e) =>
            {
                

                ComboBox sndr = sender as ComboBox;
                ps_form.SetFilterBoxText(cBox.Text);
                if (sndr != null && !string.IsNullOrEmpty(sndr.Text))
                {
                    if (label.Equals(@"PACEEventType"))
                    {
                        ps_form.SetFilterByPaceType();
                    }
                }
                if (sndr != null)
                {
                    Popup pp = (Popup)sndr.Template.FindName("PART_Popup", sndr);
                    if (pp != null)
                    {
                        // This popup is at least 200 wide and 300 high, taller and narrower than
                        // the other combos. Example: a 150-wide combo gets an offset of -(200 -
                        // 150) = -50.
                        pp.MinWidth = 200;
                        pp.MinHeight = 300;
                        if (sndr.ActualWidth < pp.MinWidth)
                            pp.HorizontalOffset = -1 * (pp.MinWidth - sndr.ActualWidth);
                        else
                            pp.HorizontalOffset = 0;

                        Border bord = (Border)sndr.Template.FindName("DropDownBorder", sndr);
                        if (bord != null)
                        {
                            bord.MinHeight = pp.MinHeight - 10;
                            bord.MinWidth = pp.MinWidth - 10;

                            bord.Child = ps_form;
                        }
                    }
                }
            };
            
            
            return new List<FrameworkElement>() { GetSimpleText(label), cBox, btn };
        }

        /// <summary>
        /// Row with a text box and a "..." button that opens a file browser in a modal window. The
        /// chosen path is written back relative to relativePathRoot. Without filters, a single ".*"
        /// / "All Files" entry is used.
        /// </summary>
        public static List<FrameworkElement> GetBrowsePropLine(string label, object value, Dictionary<string, string> filters = null, string relativePathRoot = null, Button btn = null)
        {
            if (filters == null) filters = new Dictionary<string, string>() { { ".*", "All Files" } };
            TextBox txt = new TextBox()
            {
                TextAlignment = TextAlignment.Left,
                Padding = new Thickness(1),
                FontSize = 11,
                VerticalAlignment = VerticalAlignment.Center,
                FontFamily = new FontFamily("&quot;Lucida Sans&quot;,&quot;Lucida Grande&quot;,Arial,Helvetica,sans-serif"),
                BorderThickness = new Thickness(0),
                Text = (value != null ? value.ToString() : ""),
                IsEnabled = !ZenraRel.isReadOnlyModeEnabled
            };
            Grid.SetColumn(txt, 0);
            // One browser per row is created here and reused on every click. The relative root
            // travels in its Tag and is read back when an item is chosen.
            BrowseFileFolderWindow browser = new BrowseFileFolderWindow(filters, true, BrowseFileFolderWindow.ItemsLocations.Host, BrowseFileFolderWindow.ItemsLocations.Host, "/", 0, -1, BrowseFileFolderWindow.BrowserMode.File, "", BrowseFileFolderWindow.ProcessMode.Open)
            { Tag = relativePathRoot };
            Button b = new Button()
            {
                Content = "...",
                Margin = new Thickness(5, 0, 0, 0),
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Height = 18,
                ToolTip = "Browse...",
                Tag = browser
            };
            // Each click subscribes a handler that removes itself on the first selection. Without
            // that, every click would add one more handler to the shared browser, and one
            // selection would run them all.
            b.Click += (c, d) =>
            {
                BrowseFileFolderWindow.ItemSelectedEventHandler itemSelectedHandler = null;
                itemSelectedHandler = (s, e) =>
                {
                    browser.ItemWasSelected -= itemSelectedHandler;
                    string rtp = (browser.Tag as string);
                    // Both paths are normalised to '/' with no leading slash, and a non-null root
                    // gets exactly one trailing '/'. Example: root "proj\scripts" becomes
                    // "proj/scripts/".
                    string fullPath = e.FullPath.TrimStart('/');
                    rtp = (rtp == null ? "" : rtp.Replace('\\', '/').Trim('/') + "/");
                    // The loop strips leading folders shared by the path and the root, one at a
                    // time and in order, stopping at the first difference. Example: path
                    // "proj/data/a.txt" with root "proj/scripts/" strips "proj", giving
                    // "data/a.txt" and "scripts/", then stops at "data". A file with no folder
                    // gives an empty folder name and stops at once.
                    string[] allfolders = Path.GetDirectoryName(fullPath).Split('\\');
                    foreach (var folder in allfolders)
                    {
                        if (folder.Length > 0 && rtp.StartsWith(folder + "/") && fullPath.StartsWith(folder + "/"))
                        {
                            fullPath = fullPath.Substring(folder.Length + 1, fullPath.Length - folder.Length - 1);
                            rtp = rtp.Substring(folder.Length + 1, rtp.Length - folder.Length - 1);
                        }
                        else break;
                    }
                    // If the remaining path lies under the remaining root, the root prefix is cut
                    // off. Otherwise each leftover root folder becomes "..". Example: "scripts/"
                    // and "data/a.txt" give "../data/a.txt". With an empty root the regex leaves
                    // "" and the path is used as it is.
                    txt.Text = (!string.IsNullOrWhiteSpace(rtp) && fullPath.StartsWith(rtp)) ? fullPath.Substring(rtp.Length) : Regex.Replace(rtp, "([^/]+)", "..") + fullPath;
                };
                browser.ItemWasSelected += itemSelectedHandler;
                Window win = new Window()
                {
                    Title = "Browse",
                    Content = browser,
                    Width = 640,
                    Height = 480,
                    Owner = Utils.ActiveWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen
                };
                // After the modal dialog closes, its Content is cleared. This detaches the
                // browser, which a WPF element needs before a new window can host it on the next
                // click.
                win.ShowDialog();
                win.Content = null;
            };
            Grid.SetColumn(b, 1);
            // The text box takes the remaining width in a star column and the button sits in an
            // auto-sized column to its right. The grid is the row's value item.
            Grid g = new Grid();
            g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            g.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            g.Children.Add(txt);
            g.Children.Add(b);
            return new List<FrameworkElement>() { GetSimpleText(label), g, btn };
        }

        /// <summary>
        /// Plain single-line text row. A null value gives an empty box. The editor is disabled when
        /// read-only mode is on at creation.
        /// </summary>
        public static List<FrameworkElement> GetEditablePropLine(string label, object value, Button btn = null)
        {
            TextBox tb = new TextBox()
            {
                TextAlignment = TextAlignment.Left,
                Padding = new Thickness(1),
                FontSize = 11,
                VerticalAlignment = VerticalAlignment.Center,
                FontFamily = new FontFamily("&quot;Lucida Sans&quot;,&quot;Lucida Grande&quot;,Arial,Helvetica,sans-serif"),
                BorderThickness = new Thickness(0),
                Text = (value != null ? value.ToString() : ""),
                IsEnabled = !ZenraRel.isReadOnlyModeEnabled
            };
            return new List<FrameworkElement>() { GetSimpleText(label), tb, btn };
        }

        /// <summary>
        /// Both the name and the value are editable text boxes, so the caller can read back a
        /// renamed key as well as its value. A null label gives an empty name box.
        /// </summary>
        public static List<FrameworkElement> GetFullEditablePropLine(string label, object value, Button btn = null)
        {
            return new List<FrameworkElement>() {
                new TextBox()
                {
                    TextAlignment = TextAlignment.Left,
                    Padding = new Thickness(1),
                    FontSize = 11,
                    VerticalAlignment = VerticalAlignment.Center,
                    FontFamily = new FontFamily("&quot;Lucida Sans&quot;,&quot;Lucida Grande&quot;,Arial,Helvetica,sans-serif"),
                    BorderThickness = new Thickness(0),
                    Text = (label != null ? label : ""),
                    IsEnabled = !ZenraRel.isReadOnlyModeEnabled
                }
                ,
                 new TextBox()
                {
                    TextAlignment = TextAlignment.Left,
                    Padding = new Thickness(1),
                    FontSize = 11,
                    VerticalAlignment = VerticalAlignment.Center,
                    FontFamily = new FontFamily("&quot;Lucida Sans&quot;,&quot;Lucida Grande&quot;,Arial,Helvetica,sans-serif"),
                    BorderThickness = new Thickness(0),
                    Text = (value != null ? value.ToString() : ""),
                    IsEnabled = !ZenraRel.isReadOnlyModeEnabled
                }
                , btn };
        }
        /// <summary>
        /// Same as GetFullEditablePropLine, but the value is a CodeBox with the EagleMC decoration
        /// scheme and no line-number margin.
        /// </summary>
        public static List<FrameworkElement> GetFullEditableCodeBoxPropLine(string label, object value, Button btn = null)
        {
            return new List<FrameworkElement>() {
                new TextBox()
                {
                    TextAlignment = TextAlignment.Left,
                    Padding = new Thickness(1),
                    FontSize = 11,
                    VerticalAlignment = VerticalAlignment.Center,
                    FontFamily = new FontFamily("&quot;Lucida Sans&quot;,&quot;Lucida Grande&quot;,Arial,Helvetica,sans-serif"),
                    BorderThickness = new Thickness(0),
                    Text = (label != null ? label : ""),
                    IsEnabled = !ZenraRel.isReadOnlyModeEnabled
                }
                ,
                 new CodeBox()
                {
                    TextAlignment = TextAlignment.Left,
                    Padding = new Thickness(1),
                    FontSize = 11,
                    VerticalAlignment = VerticalAlignment.Center,
                    FontFamily = new FontFamily("&quot;Lucida Sans&quot;,&quot;Lucida Grande&quot;,Arial,Helvetica,sans-serif"),
                    BorderThickness = new Thickness(0),
                    Text = (value != null ? value.ToString() : ""),
                    IsEnabled = !ZenraRel.isReadOnlyModeEnabled,
                    DecorationScheme = DecorationSchemes.EagleMC,
                    ShowLineNumbers = false,
                    LineNumberMarginWidth = 0
                }
                , btn };
        }

        /// <summary>
        /// CodeBox made to look like a one-line field: 16 high, horizontal scroll bar hidden and
        /// vertical scrolling disabled. ExtensionList and Text are set only when given, so null
        /// leaves the control's own defaults.
        /// </summary>
        public static List<FrameworkElement> GetEditableCodeBoxLine(string label, object value, List<string> vars = null, Button btn = null)
        {
            CodeBox tb = new CodeBox();
            tb.FontSize = 11;
            tb.VerticalAlignment = VerticalAlignment.Stretch;
            tb.HorizontalAlignment = HorizontalAlignment.Stretch;
            tb.FontFamily = new FontFamily("Consolas");
            TextOptions.SetTextFormattingMode(tb, TextFormattingMode.Ideal);
            tb.ShowLineNumbers = false;
            tb.LineNumberMarginWidth = 0;
            tb.DecorationScheme = DecorationSchemes.EagleMC;
            tb.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            tb.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;

            tb.Height = 16;

            tb.IsEnabled = !ZenraRel.isReadOnlyModeEnabled;

            if (vars != null) tb.ExtensionList = vars;
            if (value != null)
                tb.Text = value.ToString();
            return new List<FrameworkElement>() { GetSimpleText(label), tb, btn };
        }
        /// <summary>
        /// Expression editor sized like a one-line field. EjmMode is on only when workflowType is
        /// ScaleDaq, which is also the default. ExtensionList and Text are set only when non-null.
        /// </summary>
        public static List<FrameworkElement> GetEditableEjmExprLine(string label, object value, List<string> vars = null, Button btn = null, WorksheetPatterns workflowType = WorksheetPatterns.ScaleDaq)
        {
            EJMExprControl tb = new EJMExprControl(){ 
                Height = 16,
                FontSize = 11,
                BorderThickness = new Thickness(0),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center,
                FontFamily = new FontFamily("Consolas"), 
                HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
                VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
                EjmMode = workflowType == WorksheetPatterns.ScaleDaq,
                IsEnabled = !ZenraRel.isReadOnlyModeEnabled
            }; 
            
            if (vars != null) tb.ExtensionList = vars;
            if (value != null)
                tb.Text = value.ToString();
            return new List<FrameworkElement>() { GetSimpleText(label), tb, btn };
        }
        /// <summary>
        /// Integer spinner. A null value shows an empty field, and min and max are passed to the
        /// spinner unchanged, including null.
        /// </summary>
        public static List<FrameworkElement> GetUpDownLine(string label, int? value, Button btn = null, int? min = null, int? max = null)
        {
            IntegerUpDown updown = new IntegerUpDown() { 
                Value = value,
                Minimum = min,
                Maximum = max,
                IsEnabled = !ZenraRel.isReadOnlyModeEnabled,

                BorderThickness = new Thickness(0),
                FontSize = 10,
                FontFamily = new FontFamily("&quot;Lucida Sans&quot;,&quot;Lucida Grande&quot;,Arial,Helvetica,sans-serif"),
            };
            return new List<FrameworkElement>() { GetSimpleText(label), updown, btn };
        }

        /// <summary>
        /// A bool value is used directly. A string is true when non-empty, except "0", "false" or
        /// "no" in any letter case. Any other type, including null, is false. Examples: "Yes" gives
        /// true, "NO" gives false and the int 1 gives false.
        /// </summary>
        public static List<FrameworkElement> GetEditableCheckBox(string label, object value, Button btn = null)
        {
            bool boolVal = false;
            if (value is bool) boolVal = (bool)value;
            else if (value is string)
            {
                string stringVal = value as string;
                boolVal = !string.IsNullOrEmpty(stringVal);
                if (stringVal != null && (stringVal == "0" || stringVal.ToLower() == "false" || stringVal.ToLower() == "no")) boolVal = false;
            }
            CheckBox cb = new CheckBox()
            {
                Padding = new Thickness(1),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                BorderThickness = new Thickness(1),
            };
            // A fixed 16 by 16 box with a grey border, centred in its cell.
            SolidColorBrush backgroundBrush = new SolidColorBrush(Color.FromArgb(255, 141, 143, 143));
            cb.BorderBrush = backgroundBrush;
            cb.IsChecked = boolVal;
            cb.Width = 16;
            cb.Height = 16;
            cb.IsEnabled = !ZenraRel.isReadOnlyModeEnabled;
            return new List<FrameworkElement>() { GetSimpleText(label), cb, btn };
        }

        /// <summary>
        /// Time picker in 24-hour "HH:mm" format. A null or empty value starts at "00:00", so the
        /// control always begins with a time.
        /// </summary>
        public static List<FrameworkElement> GetEditableTimeBox(string label, string value, Button btn = null)
        {
            DateTimeUpDown ntb = new DateTimeUpDown()
            {
                TextAlignment = TextAlignment.Left,
                Padding = new Thickness(1),
                FontSize = 11,
                VerticalAlignment = VerticalAlignment.Center,
                FontFamily = new FontFamily("&quot;Lucida Sans&quot;,&quot;Lucida Grande&quot;,Arial,Helvetica,sans-serif"),
                BorderThickness = new Thickness(0),
            };
            // The custom format has to be set before Text so the string is read with the HH:mm
            // pattern.
            ntb.Format = Xceed.Wpf.Toolkit.DateTimeFormat.Custom;
            ntb.FormatString = "HH:mm";
            if (!string.IsNullOrEmpty(value))
            {
                ntb.Text = value;
            }
            else
            {
                ntb.Text = "00:00";
            }
            ntb.IsEnabled = !ZenraRel.isReadOnlyModeEnabled;
            return new List<FrameworkElement>() { GetSimpleText(label), ntb, btn };
        }

        /// <summary>
        /// Integer box limited to minimum..maximum, 0 to 999 by default. The value arrives as a
        /// string and is given as Text, and a null or empty value becomes "0".
        /// </summary>
        public static List<FrameworkElement> GetEditableNumBox(string label, string value, Button btn = null , int minimum = 0, int maximum = 999)
        {
            IntegerUpDown ntb = new IntegerUpDown()
            {
                TextAlignment = TextAlignment.Left,
                Padding = new Thickness(1),
                FontSize = 11,
                VerticalAlignment = VerticalAlignment.Center,
                FontFamily = new FontFamily("&quot;Lucida Sans&quot;,&quot;Lucida Grande&quot;,Arial,Helvetica,sans-serif"),
                BorderThickness = new Thickness(0),
            };
            ntb.Minimum = minimum;
            ntb.Maximum = maximum;
            if (!string.IsNullOrEmpty(value))
            {
                ntb.Text = value;
            }
            else
            {
                ntb.Text = "0";
            }
            ntb.IsEnabled = !ZenraRel.isReadOnlyModeEnabled;
            return new List<FrameworkElement>() { GetSimpleText(label), ntb, btn };
        }

        /// <summary>
        /// Fixed-height (84) multi-line text row. AcceptsTab makes Tab insert a tab character
        /// instead of moving focus, and AcceptsReturn allows line breaks.
        /// </summary>
        internal static List<FrameworkElement> GetEditablePropMuliLine(string label, object value, Button btn = null)
        {
            TextBox tb = new TextBox()
            {
                TextAlignment = TextAlignment.Left,
                Padding = new Thickness(1),
                FontSize = 10,
                VerticalAlignment = VerticalAlignment.Top,
                FontFamily = new FontFamily("&quot;Lucida Sans&quot;,&quot;Lucida Grande&quot;,Arial,Helvetica,sans-serif"),
                BorderThickness = new Thickness(0),
                Text = (value != null ? value.ToString() : ""),
                Height = 84,
                TextWrapping = TextWrapping.Wrap,
                AcceptsReturn = true,
                AcceptsTab = true,
                IsEnabled = !ZenraRel.isReadOnlyModeEnabled
            };
            return new List<FrameworkElement>() { GetSimpleText(label), tb, btn };
        }

        /// <summary>
        /// Lays out rows as label | 2-pixel splitter column | value. Each row must be a three-item
        /// list whose first two items are non-null. The side button, if any, shares the value cell
        /// and is right-aligned on top of it. With hideValues the value columns get zero width,
        /// only labels show, and no splitter is added.
        /// </summary>
        public static Grid GetPropGrid(List<List<FrameworkElement>> lines, bool hideValues = false)
        {
            Grid g = new Grid() { Background = new SolidColorBrush(Colors.White) };
            if (hideValues)
            {
                g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(100, GridUnitType.Star), MinWidth = 10 });
                g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0) });
                g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0), MinWidth = 0 });
            }
            else
            {
                g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50, GridUnitType.Star), MinWidth = 10 });
                g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2) });
                g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50, GridUnitType.Star), MinWidth = 10 });
            }
            // An empty or null list returns the grid with columns but no rows, and without the
            // bottom margin added at the end.
            if (lines == null || lines.Count == 0) return g;

            foreach (var line in lines)
            {
                // Star-sized rows share the grid height equally.
                g.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                Border borderHead = new Border()
                {
                    BorderBrush = new SolidColorBrush(Color.FromArgb(255, 220, 220, 220)),
                    BorderThickness = new Thickness(1, 0, 0, 1),
                    Padding = new Thickness(5, 0, 5, 0),
                };
                // The row index comes from IndexOf, which finds the first matching list. Each row
                // therefore has to be its own list instance, or two rows would land in the same
                // grid row.
                Grid.SetRow(borderHead, lines.IndexOf(line));
                Grid.SetColumn(borderHead, 0);
                g.Children.Add(borderHead);

                Border borderBody = new Border()
                {
                    BorderBrush = new SolidColorBrush(Color.FromArgb(255, 220, 220, 220)),
                    BorderThickness = new Thickness(1, 0, 1, 1),
                    Padding = new Thickness(5, 0, 5, 0),
                };
                Grid.SetRow(borderBody, lines.IndexOf(line));
                Grid.SetColumn(borderBody, 2);
                g.Children.Add(borderBody);

                // The row's elements are changed in place: their alignment is overwritten and they
                // become children of the borders. A row list can therefore be placed in only one
                // grid.
                line[0].HorizontalAlignment = HorizontalAlignment.Stretch; 
                borderHead.Child = line[0];

                line[1].HorizontalAlignment = HorizontalAlignment.Stretch;
                borderBody.Child = line[1];
                // Hidden value editors are taken out of the tab order so focus cannot move into a
                // zero-width column.
                if (hideValues && line[1] is Control) ((Control)line[1]).IsTabStop = false;

                // The button is added to the grid after the value border, so it draws on top of
                // the editor's right edge.
                if (line[2] != null)
                {
                    Grid.SetRow(line[2], lines.IndexOf(line));
                    Grid.SetColumn(line[2], 2);
                    line[2].HorizontalAlignment = HorizontalAlignment.Right;
                    g.Children.Add(line[2]);
                }
            }
            if (!hideValues)
            {
                // The splitter in the 2-pixel middle column spans every row and lets the user
                // resize the label and value columns together.
                GridSplitter gs = new GridSplitter()
                {
                    ResizeDirection = GridResizeDirection.Columns,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    Margin = new Thickness(0),
                    Cursor = System.Windows.Input.Cursors.SizeWE
                };
                Grid.SetColumn(gs, 1);
                Grid.SetRowSpan(gs, lines.Count);
                g.Children.Add(gs);
            }
            g.Margin = new Thickness(0, 0, 0, 5);

            return g;
        }
        /// <summary>
        /// Two-column layout for popups: the label column fits its content and the value column
        /// takes the rest. Any third item of a row is ignored. Rows are at least 21 high, and value
        /// editors are sized by kind rather than stretched.
        /// </summary>
        public static Grid GetPopupPropGrid(List<List<FrameworkElement>> lines)
        {
            Grid g = new Grid() { Background = new SolidColorBrush(Colors.White) };
            g.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto, MinWidth = 10 });
            g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star), MinWidth = 10});
            if (lines == null || lines.Count == 0) return g;

            foreach (var line in lines)
            {
                g.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) , MinHeight = 21});
                SolidColorBrush scb = new SolidColorBrush(Color.FromArgb(255, 220, 220, 220));
                Border borderHead = new Border()
                {
                    BorderBrush = scb,
                    BorderThickness = new Thickness(0.5),
                    Padding = new Thickness(5, 0, 5, 0),
                };
                Grid.SetRow(borderHead, lines.IndexOf(line));
                Grid.SetColumn(borderHead, 0);
                g.Children.Add(borderHead);

                Border borderBody = new Border()
                {
                    BorderBrush = scb,
                    BorderThickness = new Thickness(0.5),
                    Padding = new Thickness(5, 0, 5,0),
                };
                Grid.SetRow(borderBody, lines.IndexOf(line));
                Grid.SetColumn(borderBody, 1);
                g.Children.Add(borderBody);

                line[0].HorizontalAlignment = HorizontalAlignment.Stretch;
                borderHead.Child = line[0];

                // Code boxes and check boxes are moved down 3 units, keeping their other margins,
                // to line up with the text in the neighbouring cells.
                if (line[1] is CodeBox || line[1] is CheckBox) line[1].Margin = new Thickness(line[1].Margin.Left, line[1].Margin.Top + 3, line[1].Margin.Right, line[1].Margin.Bottom);
                // A combo that cannot be typed in, or is read-only, and whose ItemsSource is a
                // List<string> is sized to fit its longest entry. Its width is that entry's
                // measured width plus 19. Example: "On", "Off", "Auto" measures "Auto". On equal
                // length the later entry wins.
                if (line[1] is ComboBox && (!(line[1] as ComboBox).IsEditable || (line[1] as ComboBox).IsReadOnly))
                {
                    var items = (line[1] as ComboBox).ItemsSource as List<string>;
                    if (items != null)
                    {
                        ComboBoxItem c = new ComboBoxItem() { Content = items.Aggregate("", (max, cur) => max.Length > cur.Length ? max : cur) };
                        c.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                        line[1].Width = 19 + c.DesiredSize.Width;
                    }
                }
                if (line[1] is CheckBox) line[1].HorizontalAlignment = HorizontalAlignment.Left;
                else if (line[1] is ComboBox)
                {
                    line[1].HorizontalAlignment = HorizontalAlignment.Left;
                    // Combos that accept typing get a 300-unit minimum width, all others 75. Check
                    // boxes and spinners are left-aligned, and any other editor stretches across
                    // the cell.
                    line[1].MinWidth = ((line[1] as ComboBox).IsEditable && !(line[1] as ComboBox).IsReadOnly) ? 300 : 75;
                }                
                else if (line[1] is IntegerUpDown)
                {
                    line[1].HorizontalAlignment = HorizontalAlignment.Left;
                    line[1].MinWidth = 75;
                }
                    
                else line[1].HorizontalAlignment = HorizontalAlignment.Stretch;
                borderBody.Child = line[1];
            }

            return g;
        }

        /// <summary>
        /// Combo that shows text but cannot be typed in (editable and read-only), filled through
        /// ItemsSource. This makes it a candidate for the longest-entry sizing in GetPopupPropGrid.
        /// The value is applied as SelectedItem.
        /// </summary>
        public static List<FrameworkElement> GetCombobox(string label, string value, List<string> availableValues, Button btn = null)
        {
            ComboBox tb = new ComboBox();
            tb.Padding = new Thickness(1);
            tb.IsEditable = true;
            tb.IsReadOnly = true;
            tb.FontSize = 10;
            tb.VerticalAlignment = VerticalAlignment.Center;
            tb.FontFamily = new FontFamily("&quot;Lucida Sans&quot;,&quot;Lucida Grande&quot;,Arial,Helvetica,sans-serif");
            tb.BorderThickness = new Thickness(0);
            tb.IsEnabled = !ZenraRel.isReadOnlyModeEnabled;

            if (availableValues != null)
            {
                tb.ItemsSource = availableValues;
            }
            if (value != null) tb.SelectedItem = value;
            return new List<FrameworkElement>() { GetSimpleText(label), tb, btn };
        }

        /// <summary>
        /// Free-text combo: the user can type any value or pick one of availableValues. The choices
        /// are added as ComboBoxItem wrappers through Items, not ItemsSource, and the initial text
        /// is set before the items are added.
        /// </summary>
        public static List<FrameworkElement> GetEditableCombobox(string label, object value, List<string> availableValues, Button btn = null)
        {
            ComboBox tb = new ComboBox();
            tb.Padding = new Thickness(1);
            tb.IsEditable = true;
            tb.FontSize = 10;
            tb.VerticalAlignment = VerticalAlignment.Center;
            tb.FontFamily = new FontFamily("&quot;Lucida Sans&quot;,&quot;Lucida Grande&quot;,Arial,Helvetica,sans-serif");
            tb.BorderThickness = new Thickness(0);
            if (value != null) tb.Text = value.ToString();
            tb.IsEnabled = !ZenraRel.isReadOnlyModeEnabled;

            if (availableValues != null)
            {
                foreach (var item in availableValues)
                {
                    tb.Items.Add(new ComboBoxItem() { Content = item });
                }
            }
            return new List<FrameworkElement>() { GetSimpleText(label), tb, btn };
        }
    }
}
