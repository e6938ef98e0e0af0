/*
 * Prompts for one line of text and reports the result through OnFinish. For the "ok" button it
 * passes the trimmed text as the sender, and for any other button it passes null. While the user
 * types, the text is normalised: in normal mode an uppercase first letter is lowercased, and in
 * extract mode underscores and spaces are removed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace XPanels.Controls
{
    public partial class TextWindow : UserControl
    {

        public event RoutedEventHandler OnFinish;
        private Boolean IsExtractTabActive = false;

        public TextWindow(Boolean IsExtract = false)
        {
            IsExtractTabActive = IsExtract;

            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(TextWindow_Loaded);
        }

        private void TextWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Keyboard.Focus(this.textField);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string str = null;

            if ((sender as Button).CommandParameter.ToString() == "ok")
            {
                // Empty text with "ok" raises nothing. Whitespace-only text is not empty here, so
                // "  " is reported as "" after Trim.
                if (string.IsNullOrEmpty(this.textField.Text)) return;

                str = this.textField.Text.Trim();
            }

            if (OnFinish != null) OnFinish(str, new RoutedEventArgs());
        }

        private void textField_TextChanged(object sender, TextChangedEventArgs e)
        {
            string textBefore = this.textField.Text;
            if (!string.IsNullOrEmpty(this.textField.Text) && char.IsUpper(this.textField.Text[0]) && !IsExtractTabActive)
                this.textField.Text = this.textField.Text.ToString().ToLower()[0].ToString() + this.textField.Text.Substring(1);

            // The IndexOf > 0 test skips a character found only at index 0, so "_a" stays as it
            // is. Once the test passes, Replace removes every occurrence, so "_a_b" becomes "ab".
            if (IsExtractTabActive && this.textField.Text.IndexOf('_') > 0)
            {
                this.textField.Text = this.textField.Text.Replace("_", "");
            }
            if (IsExtractTabActive && this.textField.Text.IndexOf(' ') > 0)
            {
                this.textField.Text = this.textField.Text.Replace(" ", "");
            }
            // Assigning Text resets the caret, so after a rewrite it is moved back to the end.
            if (this.textField.Text != textBefore)
                this.textField.SelectionStart = this.textField.Text.Length;
        }
    }
}
