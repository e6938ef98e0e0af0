/*
 * Builds a small form in code: a prompt, a number box filled with the current value, a red error
 * line and an OK button that is the default button, so Enter submits. On OK the number is checked;
 * a bad number shows the error and leaves the pop-up open, a good one closes the hosting window's
 * global child pop-up and then raises PageWasSelected with the number.
 */
using System.Windows;
using System.Windows.Controls;
using SolmeNex.Core;

namespace RegressionTool.Components
{
    /// <summary>
    /// The pop-up of the paged grids that asks for a number: in "PageNumber" mode a page from 1 to
    /// the number of pages, in "PerPage" mode a number of records per page (no upper bound when the
    /// maximum is 0).
    /// </summary>
    public class GoToPageControl : UserControl
    {
        public class RoutedEventArgsForSelPage : RoutedEventArgs
        {
            public int ChooseNumber { get; set; }
        }

        public delegate void PageSelectedEventHandler(object sender, RoutedEventArgsForSelPage e);

        public event PageSelectedEventHandler PageWasSelected;

        private readonly TextBox _NumberBox;
        private readonly TextBlock _ErrorText = new TextBlock { Foreground = System.Windows.Media.Brushes.Red, Margin = new Thickness(0, 5, 0, 0) };
        private readonly int _Maximum;

        public GoToPageControl(int currentNumber, int maximum, string mode)
        {
            _Maximum = maximum;
            _NumberBox = new TextBox { Text = currentNumber.ToString(), Margin = new Thickness(0, 5, 0, 0) };
            var okButton = new Button { Content = "OK", MinWidth = 75, IsDefault = true, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 10, 0, 0) };
            okButton.Click += (s, e) => Choose();
            var panel = new StackPanel { Margin = new Thickness(10) };
            // Any mode other than "PerPage" gets the page-number prompt.
            panel.Children.Add(new TextBlock { Text = mode == "PerPage" ? "Number of records per page:" : $"Page number (1 - {maximum}):" });
            panel.Children.Add(_NumberBox);
            panel.Children.Add(_ErrorText);
            panel.Children.Add(okButton);
            Content = panel;
        }

        private void Choose()
        {
            // Surrounding spaces are ignored; with maximum 5, " 3 " passes while "0", "6" and
            // "abc" fail; with maximum 0 only the lower bound of 1 applies.
            if (!int.TryParse(_NumberBox.Text.Trim(), out int number) || number < 1 || (_Maximum > 0 && number > _Maximum))
            {
                _ErrorText.Text = _Maximum > 0 ? $"Enter a number from 1 to {_Maximum}." : "Enter a number greater than 0.";
                return;
            }
            // The pop-up is closed before the handlers run, so a handler that opens another pop-up
            // is not affected by this close.
            PopupGlobalChildWindow.Close(Window.GetWindow(this) as IWindowCanPopupGlobalChildWindow);
            PageWasSelected?.Invoke(this, new RoutedEventArgsForSelPage { ChooseNumber = number });
        }
    }
}
