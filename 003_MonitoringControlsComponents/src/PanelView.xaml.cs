/*
 * Code-behind for a WPF panel whose rows are combo boxes, date pickers, text boxes, check boxes
 * and lookup combos, each bound through its DataContext to a row object that exposes Status,
 * StatusColor and Settings. Validation-error handlers turn a binding error into a status message
 * and colour on that row, while change handlers mark the row green and clear its message once the
 * control holds a value. Date pickers keep their value in the row's DefaultValue as a "yyyyMMdd"
 * string; their inner PART_TextBox reaches its DatePicker through Tag. The save and load buttons
 * move the whole panel to and from a text file through PanelViewModel.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SolmeNex.Controls;
using Microsoft.Win32;

namespace MonitoringControls.Components
{
    /// <summary>
    /// Interaction logic for PanelView.xaml
    /// </summary>
    public partial class PanelView : UserControl
    {

        public PanelView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reacts only to errors being added; a removed error leaves the colour as it was, and the
        /// change handlers repaint it. The branches are tried in order and the first match wins.
        /// For example, an empty-value error with no selection, IsValueRequired true and IsEnabled
        /// true skips the first two branches and lands in the third: the message is shown with the
        /// error brush.
        /// </summary>
        private void cbItem_Error(object sender, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Removed)
            {
                return;
            }

            ComboBox cbItem = sender as ComboBox;
            if (cbItem == null)
            {
                return;
            }
            PanelRowBase row = cbItem.DataContext as PanelRowBase;
            if (row == null)
            {
                return;
            }
            // An empty-value error while an item is actually selected is treated as satisfied, so
            // the row goes green and its message is cleared.
            if ((e.Error.ErrorContent as string).Contains("Value cannot be empty") && cbItem.SelectedItem != null)
            {
                row.StatusColor = Brushes.Green;
                row.Status = "";
            }
            else if ((e.Error.ErrorContent as string).Contains("Value cannot be empty") && !row.Settings.IsValueRequired)
            {
                row.StatusColor = Brushes.Transparent;
            }
            else if (!string.IsNullOrEmpty(e.Error.ErrorContent as string) && row.Settings.IsEnabled)
            {
                row.Status = e.Error.ErrorContent as string;
                // BrushConverter parses the ARGB hex string into a brush; a new brush is built on
                // every call.
                row.StatusColor = new BrushConverter().ConvertFromString("#FFED1C24") as SolidColorBrush;
            }
            else if (!row.Settings.IsValueRequired)
            {
                row.StatusColor = new BrushConverter().ConvertFromString("#FFB3B3B3") as SolidColorBrush;
            }
            else { row.StatusColor = Brushes.Transparent; }
        }

        /// <summary>
        /// Only a ComboBoxItem whose Content is a non-empty string counts as a value; any other
        /// selected object yields null here and falls through to the optional or required branch.
        /// </summary>
        private void cbItem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cbItem = sender as ComboBox;
            if (cbItem == null)
            {
                return;
            }
            PanelRowBase row = cbItem.DataContext as PanelRowBase;
            if (row == null)
            {
                return;
            }
            if (!string.IsNullOrEmpty((cbItem.SelectedItem as ComboBoxItem)?.Content as string))
            {
                row.StatusColor = Brushes.Green;
                row.Status = "";
            }
            else if (!row.Settings.IsValueRequired)
            {
                row.StatusColor = new BrushConverter().ConvertFromString("#FFB3B3B3") as SolidColorBrush;
            }
            else { row.StatusColor = Brushes.Transparent; }
        }

        private void dtItem_Error(object sender, ValidationErrorEventArgs e)
        {

        }

        /// <summary>
        /// Same decision chain as cbItem_Error, but for the text box inside a DatePicker template,
        /// where "has a value" means the picker's SelectedDate is set.
        /// </summary>
        private void PART_TextBox_Error(object sender, System.Windows.Controls.ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Removed)
            {
                return;
            }
            
            // The DatePicker is reached through the text box's Tag, so the template must set Tag
            // to the owning picker or this handler returns without doing anything.
            DatePicker dtItem = (sender as TextBox).Tag as DatePicker;
            if (dtItem == null)
            {
                return;
            }
            PanelRowBase row = dtItem.DataContext as PanelRowBase;
            if (row == null)
            {
                return;
            }
            if ((e.Error.ErrorContent as string).Contains("Value cannot be empty") && dtItem.SelectedDate.HasValue)
            {
                row.StatusColor = Brushes.Green;
                row.Status = "";
            }
            else if ((e.Error.ErrorContent as string).Contains("Value cannot be empty") && !row.Settings.IsValueRequired)
            {
                row.StatusColor = Brushes.Transparent;
            }
            else if (!string.IsNullOrEmpty(e.Error.ErrorContent as string) && row.Settings.IsEnabled)
            {
                row.Status = e.Error.ErrorContent as string;
                row.StatusColor = new BrushConverter().ConvertFromString("#FFED1C24") as SolidColorBrush;
            }
            else if (!row.Settings.IsValueRequired)
            {
                row.StatusColor = new BrushConverter().ConvertFromString("#FFB3B3B3") as SolidColorBrush;
            }
            else { row.StatusColor = Brushes.Transparent; }
        }

        /// <summary>
        /// Parses each edit of the picker's text box as an exact eight-digit year-month-day value.
        /// On success it updates both the picker and the row's stored string; on failure it clears
        /// SelectedDate but leaves DefaultValue unchanged.
        /// </summary>
        private void PART_TextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            DatePicker dtItem = (sender as TextBox).Tag as DatePicker;
            if (dtItem == null)
            {
                return;
            }
            PanelDateTimeItem row = dtItem.DataContext as PanelDateTimeItem;
            if(row == null)
            {
                return;
            }
            DateTime date;
            // With an exact all-digit format the en-US culture has no effect on separators; text
            // with dashes or slashes, or fewer than eight digits, fails to parse.
            if (DateTime.TryParseExact((sender as TextBox).Text, "yyyyMMdd", new CultureInfo("en-US"), DateTimeStyles.None, out date))
            {
                dtItem.SelectedDate = date;
                row.DefaultValue = (sender as TextBox).Text;
            }
            else
            {
                dtItem.SelectedDate = null;
            }
            // Status is only improved here, never downgraded; an unparsable entry leaves whatever
            // colour the error handler set.
            if (dtItem.SelectedDate.HasValue)
            {
                row.StatusColor = Brushes.Green;
                row.Status = "";
            }
        }

        private void CellBox_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Stores a date picked from the calendar popup, only when it differs from the stored
        /// string, so closing the popup without a change leaves the row untouched. DefaultValue is
        /// expected to be non-null here, since Equals is called on it.
        /// </summary>
        private void CellBox_CalendarClosed(object sender, RoutedEventArgs e)
        {
            DatePicker dtItem = sender as DatePicker;
            if (dtItem == null)
            {
                return;
            }
            PanelDateTimeItem row = dtItem.DataContext as PanelDateTimeItem;
            if (row == null)
            {
                return;
            }
            if (dtItem.SelectedDate.HasValue && !row.DefaultValue.Equals(dtItem.SelectedDate.Value.ToString("yyyyMMdd")))
            {
                row.StatusColor = Brushes.Green;
                row.Status = "";
                row.DefaultValue = dtItem.SelectedDate.Value.ToString("yyyyMMdd");
            }
        }

        /// <summary>
        /// Runs once the template exists, which is needed because FindName on the template only
        /// resolves PART_TextBox after the template is applied.
        /// </summary>
        private void CellBox_Loaded(object sender, RoutedEventArgs e)
        {
            DatePicker dtItem = sender as DatePicker;
            if (dtItem == null)
            {
                return;
            }
            TextBox PART_TextBox = (TextBox)dtItem.Template.FindName("PART_TextBox", dtItem);
            if (PART_TextBox != null)
            {
                // Strips the inner text box's background and border so only the surrounding cell
                // styling shows.
                PART_TextBox.Background = Brushes.Transparent;
                PART_TextBox.BorderBrush = Brushes.Transparent;
                PART_TextBox.BorderThickness = new Thickness(0);
            }

            // Seeds the picker from the row's stored "yyyyMMdd" string; an unparsable or empty
            // string leaves SelectedDate as it was.
            if (dtItem.DataContext != null)
            {
                var dt = dtItem.DataContext as PanelDateTimeItem;
                DateTime date;
                if (DateTime.TryParseExact(dt.DefaultValue, "yyyyMMdd", new CultureInfo("en-US"), DateTimeStyles.None, out date))
                    dtItem.SelectedDate = date;
            }
        }

        private void txtItem_Error(object sender, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Removed)
            {
                return;
            }
            TextBox txtItem = sender as TextBox;
            if (txtItem == null)
            {
                return;
            }
            PanelRowBase row = txtItem.DataContext as PanelRowBase;
            if (row == null)
            {
                return;
            }
            // For text rows, "has a value" means the box's current Text is non-empty, so typed
            // text overrides an empty-value error.
            if ((e.Error.ErrorContent as string).Contains("Value cannot be empty") && !string.IsNullOrEmpty(txtItem.Text))
            {
                row.StatusColor = Brushes.Green;
                row.Status = "";
            }
            else if ((e.Error.ErrorContent as string).Contains("Value cannot be empty") && !row.Settings.IsValueRequired)
            {
                row.StatusColor = Brushes.Transparent;
            }
            else if (!string.IsNullOrEmpty(e.Error.ErrorContent as string) && row.Settings.IsEnabled)
            {
                row.Status = e.Error.ErrorContent as string;
                row.StatusColor = new BrushConverter().ConvertFromString("#FFED1C24") as SolidColorBrush;
            }
            else if (!row.Settings.IsValueRequired)
            {
                row.StatusColor = new BrushConverter().ConvertFromString("#FFB3B3B3") as SolidColorBrush;
            }
            else { row.StatusColor = Brushes.Transparent; }

        }

        /// <summary>
        /// Marks the row green as soon as any text is present; clearing the text does not reset the
        /// colour here.
        /// </summary>
        private void txtItem_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            TextBox txtItem = sender as TextBox;
            if (txtItem == null)
            {
                return;
            }
            PanelRowBase row = txtItem.DataContext as PanelRowBase;
            if (row == null)
            {
                return;
            }
            if (!string.IsNullOrEmpty(txtItem.Text))
            {
                row.StatusColor = Brushes.Green;
                row.Status = "";
            }
        }

        /// <summary>
        /// Unlike the other error handlers there is no branch that treats the control as already
        /// holding a value, so an empty-value error on a required, enabled row always shows the
        /// message.
        /// </summary>
        private void CheckBox_Error(object sender, System.Windows.Controls.ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Removed)
            {
                return;
            }
            CheckBox chkItem = sender as CheckBox;
            if (chkItem == null)
            {
                return;
            }
            PanelRowBase row = chkItem.DataContext as PanelRowBase;
            if (row == null)
            {
                return;
            }
            if ((e.Error.ErrorContent as string).Contains("Value cannot be empty") && !row.Settings.IsValueRequired)
            {
                row.StatusColor = Brushes.Transparent;
            }
            else if (!string.IsNullOrEmpty(e.Error.ErrorContent as string) && row.Settings.IsEnabled)
            {
                row.Status = e.Error.ErrorContent as string;
                row.StatusColor = new BrushConverter().ConvertFromString("#FFED1C24") as SolidColorBrush;
            }
            else if (!row.Settings.IsValueRequired)
            {
                row.StatusColor = new BrushConverter().ConvertFromString("#FFB3B3B3") as SolidColorBrush;
            }
            else { row.StatusColor = Brushes.Transparent; }
        }

        /// <summary>
        /// Only a checked box counts as a value; unchecking leaves the status as it was.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chkItem = sender as CheckBox;
            if (chkItem == null)
            {
                return;
            }
            PanelCheckBoxItem row = chkItem.DataContext as PanelCheckBoxItem;
            if (row == null)
            {
                return;
            }
            if (chkItem.IsChecked.Value)
            {
                row.StatusColor = Brushes.Green;
                row.Status = "";
            }
        }

        /// <summary>
        /// Same colouring as cbItem_SelectionChanged, but a lookup row also copies the selected
        /// item's text into DefaultValue, so the chosen value travels with the row.
        /// </summary>
        private void lkItem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cbItem = sender as ComboBox;
            if (cbItem == null)
            {
                return;
            }
            PanelLookupItem row = cbItem.DataContext as PanelLookupItem;
            if (row == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty((cbItem.SelectedItem as ComboBoxItem)?.Content as string))
            {
                row.StatusColor = Brushes.Green;
                row.Status = "";
                row.DefaultValue = (cbItem.SelectedItem as ComboBoxItem).Content as string;
            }
            else if (!row.Settings.IsValueRequired)
            {
                row.StatusColor = new BrushConverter().ConvertFromString("#FFB3B3B3") as SolidColorBrush;
            }
            else { row.StatusColor = Brushes.Transparent; }
        }

        /// <summary>
        /// Marks the row green whenever the combo box has any selected item, whatever its type.
        /// </summary>
        private void ComboBox_TextChanged(object sender, RoutedEventArgs e)
        {
            ComboBox cbItem = sender as ComboBox;
            if (cbItem == null)
            {
                return;
            }
            PanelRowBase row = cbItem.DataContext as PanelRowBase;
            if (row == null)
            {
                return;
            }
            if (cbItem.SelectedItem != null)
            {
                row.StatusColor = Brushes.Green;
                row.Status = "";
            }
        }


        /// <summary>
        /// The export text is built before the dialog opens; if the dialog is cancelled nothing is
        /// written and the text is discarded. An existing file at the chosen path is overwritten.
        /// </summary>
        private void saveBtn_Click(object sender, RoutedEventArgs e)
        {
            PanelViewModel viewModel = this.DataContext as PanelViewModel;
            string text = viewModel.GetExportData();
            SaveFileDialog sfd = new SaveFileDialog();
            if (sfd.ShowDialog() == true)
                File.WriteAllText(sfd.FileName, text);

        }

        /// <summary>
        /// An empty file is ignored, so ParseFile only ever receives non-empty text; parsing and
        /// applying the rows is left to the view model.
        /// </summary>
        private void loadBtn_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            if (ofd.ShowDialog() == true)
            {
                string text = File.ReadAllText(ofd.FileName);
                if (!string.IsNullOrEmpty(text))
                {
                    PanelViewModel viewModel = this.DataContext as PanelViewModel;
                    viewModel.ParseFile(text);
                }
            }
            
        }

    }
}
