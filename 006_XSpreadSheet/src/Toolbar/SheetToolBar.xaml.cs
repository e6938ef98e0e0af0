/*
 * Code-behind for a toolbar that sends search, filter and preferences actions to the
 * IXSpreadSheetCtrl held in SpreadSheet. Buttons share Button_Click and are told apart by their
 * Tag string, while Enter in the search box searches forward. Nothing happens until SpreadSheet is
 * assigned.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace XSpreadSheet.Toolbar
{
    /// <summary>
    /// Interaction logic for SheetToolBar.xaml
    /// </summary>
    public partial class SheetToolBar : UserControl
    {
        public IXSpreadSheetCtrl SpreadSheet { get; set; }

        public SheetToolBar()
        {
            InitializeComponent();
            // Enter handling is wired here in code, not in the markup.
            this.searchText.KeyDown += new KeyEventHandler(searchText_KeyDown);
        }

        void searchText_KeyDown(object sender, KeyEventArgs e)
        {
            // Unlike the search buttons, Enter calls searchNext even when the box is blank.
            if (e.Key == Key.Return && SpreadSheet != null)
                SpreadSheet.searchNext(searchText.Text);
        }

        private void Button_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Collapsed also frees the button's layout space, which Hidden would not.
        /// </summary>
        public void HidePrefBtn()
        {
            this.BtnPref.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Dispatches on the sender's Tag. An unknown or missing tag does nothing. For the search,
        /// previous, next and filter actions, blank text marks the event handled and moves focus to
        /// the box instead of calling the sheet.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            String tag_label = (sender as FrameworkElement).Tag as String;
            if (SpreadSheet == null) return;
            switch (tag_label)
            {
                case "pref":
                    SpreadSheet.FireSettingsButtonMouseDownListener(sender, e);
                    break;
                case "search":
                    if (String.IsNullOrWhiteSpace(searchText.Text))
                    {
                        e.Handled = true;
                        searchText.Focus();
                        break;
                    }
                    SpreadSheet.searchNext(searchText.Text);
                    break;
                case "previous":
                    if (String.IsNullOrWhiteSpace(searchText.Text))
                    {
                        e.Handled = true;
                        searchText.Focus();
                        break;
                    }
                    SpreadSheet.searchPrevious(searchText.Text);
                    break;
                case "next":
                    if (String.IsNullOrWhiteSpace(searchText.Text))
                    {
                        e.Handled = true;
                        searchText.Focus();
                        break;
                    }
                    SpreadSheet.searchNext(searchText.Text);
                    break;
                case "filter":
                    if (String.IsNullOrWhiteSpace(searchText.Text))
                    {
                        e.Handled = true;
                        searchText.Focus();
                        break;
                    }
                    SpreadSheet.filter(searchText.Text);
                    break;
            }
        }

    }
}
