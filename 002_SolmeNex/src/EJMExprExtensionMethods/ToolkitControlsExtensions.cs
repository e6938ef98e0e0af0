/*
 * Converts text between a plain form and an escaped string form, and reads or writes that form
 * through ComboBox, DateTimePicker, IntegerUpDown and CodeBox controls. Each control's inner
 * TextBox is found by template part name. When that TextBox is a CodeBox, reading and writing go
 * through the CodeBox overloads; otherwise the text is escaped on read and unescaped on write. A
 * CodeBox keeps an expression flag in a toggle button, taken from its template or from its Tag. A
 * checked button makes GetText put an "EXPR#" prefix on the result, and SetText turns that prefix
 * back into the button state.
 */
using CodeBoxControl;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Xceed.Wpf.Toolkit;

namespace EJMExprExtensionMethods
{
    public static class ToolkitControlsExtensions
    {
        #region Expression Converter Methods
        /// <summary>
        /// Replaces each ':', '!' and '|' with its own backslash sequence, so the result contains
        /// none of the three characters; "a:b" becomes "a", then the sequence for ':', then "b".
        /// Every other character, including an existing backslash, passes through unchanged.
        /// </summary>
        public static string EncodeCharacters(string value)
        {
            return value
                .Replace(":", "\\5C3A")
                .Replace("!", "\\5C21")
                .Replace("|", "\\7C");
        }
        /// <summary>
        /// Reverses EncodeCharacters but matches only the upper-case forms that EncodeCharacters
        /// writes; Expression2Text also accepts lower-case hex digits.
        /// </summary>
        public static string DecoreCharacters(string value)
        {
            return value
                .Replace("\\5C3A", ":")
                .Replace("\\5C21", "!")
                .Replace("\\7C", "|");

        }
        /// <summary>
        /// Marks a value as an expression, so "a|b" becomes "EXPR#a", then the sequence for '|',
        /// then "b". CodeBox.GetText uses this when the expression button is checked.
        /// </summary>
        public static string Text2Expression(string value)
        {
            return "EXPR#" + EncodeCharacters(value);
        }
        public static string Expression2Text(string value)
        {
            // Unescapes upper-, lower- and mixed-case forms of the three sequences, then drops a
            // leading "EXPR#" matched without regard to case. The prefix length is measured on the
            // input, and it still fits the replaced string because no replacement touches the
            // prefix. For example, "expr#x" followed by the lower-case sequence for '!' and "y"
            // gives "x!y". Text without the prefix comes back only unescaped.
            return value
                .Replace("\\5C3A", ":")
                .Replace("\\5c3a", ":")
                .Replace("\\5C3a", ":")
                .Replace("\\5c3A", ":")
                .Replace("\\5C21", "!")
                .Replace("\\5c21", "!")
                .Replace("\\7C", "|")
                .Replace("\\7c", "|")
                .Substring((value.ToUpper().StartsWith("EXPR#") ? "EXPR#".Length : 0));

        }
        #endregion
        /// <summary>
        /// Extension Method for ComboBox
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static TextBox GetTextBox(this ComboBox element)
        {
            // The editable part exists only after the template is applied, so a failed lookup
            // triggers ApplyTemplate and a second lookup. The result is null if the template has
            // no such part.
            TextBox cbox = element.Template.FindName("PART_EditableTextBox", element) as TextBox;
            if (cbox == null)
            {
                element.ApplyTemplate();
            }
            return cbox ?? element.Template.FindName("PART_EditableTextBox", element) as TextBox;
        }
        /// <summary>
        /// Get Text Value of a Combo Box
        /// </summary>
        /// <param name="element">Static Class ComboBox</param>
        /// <returns>(string)</returns>
        public static string GetText(this ComboBox element)
        {
            if (element.SelectedItem != null)
            {
                // A selected item must be a ComboBoxItem. The stored value comes from its Tag, not
                // from the displayed content, and a Tag that is not a string gives null.
                return ((ComboBoxItem)(element.SelectedItem)).Tag as string;
            }
            else
            {
                TextBox textbox = element.GetTextBox();
                // For typed text, a CodeBox applies its own expression handling, while a plain
                // TextBox is only escaped.
                if (textbox is CodeBox)
                {
                    return ((CodeBox)textbox).GetText();
                }
                else
                {
                    return EncodeCharacters(textbox.Text);
                }
            }
        }
        /// <summary>
        /// Set a Text Value into Combo Box
        /// </summary>
        /// <param name="element">Static Class ComboBox</param>
        /// <param name="value"></param>
        public static void SetText(this ComboBox element, string value)
        {
            // An item whose Tag equals the value is selected, and nothing is written to the text
            // box. Only a value with no matching item falls through to free text.
            foreach (ComboBoxItem item in element.Items)
            {
                if (item.Tag as string == value)
                {
                    element.SelectedItem = item;
                    return;
                }
            }
            TextBox cbox = element.GetTextBox();
            if (cbox is CodeBox)
            {
                ((CodeBox)cbox).SetText(value);
            }
            else
            {
                // The value is decoded before it is written.
                cbox.Text = DecoreCharacters(value);
            }
        }

        /// <summary>
        /// Get a Element from a DateTimePicker by Name
        /// </summary>
        /// <param name="element">Static Class DateTimePicker</param>
        /// <returns>(object) or NULL(if this element is NULL) + ApplyTemplate()</returns>
        public static TextBox GetTextBox(this DateTimePicker element)
        {
            // With no template there is no part to find, so null is returned. GetText and SetText
            // for this control treat that as no value.
            if (element.Template == null)
            {
                return null;
            }
            TextBox dbox = element.Template.FindName("CodeBox", element) as TextBox;
            if (dbox == null)
            {
                element.ApplyTemplate();
            }
            return dbox ?? element.Template.FindName("CodeBox", element) as TextBox;
        }
        /// <summary>
        /// Get Text Value from a DateTimePicker
        /// </summary>
        /// <param name="element">Static Class DateTimePicker</param>
        /// <returns>(string) or NULL (if the element is NULL) </returns>
        public static string GetText(this DateTimePicker element)
        {
            TextBox textbox = element.GetTextBox();

            // A missing text box gives null here, not an empty string.
            if (textbox == null)
            {
                return null;
            }
            else
            {
                if (textbox is CodeBox)
                {
                    return ((CodeBox)textbox).GetText();
                }
                else
                {
                    return EncodeCharacters(textbox.Text);
                }
            }
        }

        public static void SetText(this DateTimePicker element, string value)
        {
            TextBox textbox = element.GetTextBox();
            if (textbox is CodeBox)
            {
                ((CodeBox)textbox).SetText(value);
            }
            else if (textbox != null)
            {
                // When there is no text box at all, the call does nothing.
                textbox.Text = DecoreCharacters(value);
            }
        }

        /// <summary>
        /// Get a Text Control from a IntegerUpDown 
        /// </summary>
        /// <param name="element">Static Class IntegerUpDown</param>
        /// <returns>(TextBox)</returns>
        public static TextBox GetTextBox(this IntegerUpDown element)
        {
            // Unlike the ComboBox and DateTimePicker lookups, there is no ApplyTemplate retry, so
            // the part must already exist.
            return element.Template.FindName("PART_TextBox", element) as TextBox;
        }

        /// <summary>
        /// Get Text Value from a IntegerUpDown
        /// </summary>
        /// <param name="element">Static Class IntegerUpDown</param>
        /// <returns>(string) </returns>
        public static string GetText(this IntegerUpDown element)
        {
            TextBox textbox = element.GetTextBox();
            if (textbox is CodeBox)
            {
                return ((CodeBox)textbox).GetText();
            }
            else
            {
                return EncodeCharacters(textbox.Text);
            }
        }
        /// <summary>
        ///  Set Text (Value) into a IntegerUpDown
        /// </summary>
        /// <param name="element">Static Class IntegerUpDown</param>
        /// <param name="value">String</param>
        public static void SetText(this IntegerUpDown element, string value)
        {
            TextBox textbox = element.GetTextBox();
            if (textbox is CodeBox)
            {
                ((CodeBox)textbox).SetText(value);
            }
            else
            {
                // The value is written as given, without the decoding that the other SetText
                // overloads apply.
                textbox.Text = value;
            }
        }


        #region CodeBox

        /// <summary>
        /// Looks for the "IsExpressionBtn" template part first. If the template has none, a
        /// ToggleButton held in Tag is used instead, and anything else gives null.
        /// </summary>
        private static ToggleButton GetIsExpressionBtn(this Control element)
        {
            //Get a Element From a Element()
            ToggleButton IsExpressionBtn = element.Template.FindName("IsExpressionBtn", element) as ToggleButton;
            if (IsExpressionBtn == null)
            {
                if (element.Tag is ToggleButton)
                {
                    return ((ToggleButton)(element.Tag));
                }
            }
            else
            {
                return (IsExpressionBtn);
            }
            return null;
        }

        public static bool IsInExpressionMode(this CodeBox element)
        {
            if (element != null)
            {
                ToggleButton IsExpressionBtn = element.GetIsExpressionBtn();
                if (IsExpressionBtn != null)
                {
                    // A missing control, a missing button and an IsChecked of null all count as
                    // not in expression mode.
                    return IsExpressionBtn.IsChecked == true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Get Text Value From a Element()()
        /// </summary>
        /// <param name="element">Element()</param>
        /// <returns>(string) if this element is CodeBox with button </returns>
        public static string GetText(this CodeBox element)
        {
            bool IsExpression = false;

            if (element != null)
            {
                ToggleButton IsExpressionBtn = element.GetIsExpressionBtn();

                if (IsExpressionBtn != null)
                {
                    IsExpression = IsExpressionBtn.IsChecked == true;
                }
            }


            // A null CodeBox reads as empty text without the expression flag, so the result is an
            // empty string rather than null.
            string value = element != null ? element.Text : "";

            // With the button checked, "a:b" becomes "EXPR#" plus the escaped text. Unchecked, it
            // is escaped only.
            value = IsExpression ? Text2Expression(value) : EncodeCharacters(value);

            return value;
        }

        /// <summary>
        /// Set Text Value to a Element()()
        /// </summary>
        /// <param name="element">Element()</param>
        /// <param name="value">string</param>
        public static void SetText(this CodeBox element, string value)
        {
            if (element != null)
            {
                // The prefix test ignores case, the same way Expression2Text strips the prefix.
                bool isExpression = value.ToUpper().StartsWith("EXPR#");

                ToggleButton IsExpressionBtn = GetIsExpressionBtn(element);

                // When there is no button yet, the template is applied and a Loaded handler looks
                // for the button later. That handler sets the button state from the prefix and
                // gives the box keyboard focus. It unsubscribes itself first, so it runs on the
                // first Loaded only.
                if (IsExpressionBtn == null)
                {

                    element.ApplyTemplate();

                    // Declared before it is assigned so the lambda can refer to its own variable
                    // when unsubscribing.
                    RoutedEventHandler loadedHandler = null;
                    loadedHandler = new RoutedEventHandler((s, e) =>
                    {
                        element.Loaded -= loadedHandler;

                        IsExpressionBtn = element.GetIsExpressionBtn();

                        Keyboard.Focus(element);

                        if (IsExpressionBtn != null)
                        {
                            IsExpressionBtn.IsChecked = isExpression;
                        }
                    });
                    element.Loaded += loadedHandler;
                    // Plain text is decoded here, so a round trip through GetText restores it.
                    element.Text = isExpression ? Expression2Text(value) : DecoreCharacters(value);
                    return;
                }
                else if (IsExpressionBtn != null)
                {
                    // When the button already exists, the flag and the text are set at once.
                    IsExpressionBtn.IsChecked = isExpression;
                    element.Text = isExpression ? Expression2Text(value) : DecoreCharacters(value);
                    return;
                }
            }
        }
        #endregion


    }
}
