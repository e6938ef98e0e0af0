/*
 * Lets the user edit a copy of a caller's filter conditions. On Apply it checks every row, joins
 * the rows into one expression string and raises SaveForm with the edited copy. Rows are added and
 * removed through the bound grid. Picking a column in an autocomplete box fetches that column's
 * values from whichever comparison results tab is selected in the toolbar's results viewer or run
 * dialog. Two converters serve the XAML: one maps a location enum to radio-button states and back,
 * and the other hides a cell on the first row.
 */
using RegressionTool.Components.Controls;
using RegressionTool.Components.Helpers;
using SolmeNex.Windows;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;

namespace RegressionTool.Components.Forms
{
    /// <summary>
    /// Interaction logic for CheckoutExpressionsView.xaml
    /// </summary>
    public partial class CheckoutExpressionsView : UserControl
    {
        public event Action<Expression> SaveForm = null;
        /// <summary>
        /// Set once in the constructor. It stays null when neither dialog is open or the selected
        /// tab does not implement the interface; value lookups then throw inside
        /// AutoCompleteTextBox_DropDownClosed and are swallowed there.
        /// </summary>
        private IMultiComparisonResultsDialog comparisonResultsDialog = null;

        public Expression Expression { get; set; } = new Expression();

        public CheckoutExpressionsView(Expression expression)
        {
            InitializeComponent();

            // The results viewer dialog takes precedence; the run dialog's tab is used only when
            // no results viewer is open.
            comparisonResultsDialog = ((GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog != null 
                ? GlobalConfigs.toolbarInfo.CurrentResultsViewerDialog.TabControl.SelectedContent
                : GlobalConfigs.toolbarInfo.CurrentRunDialog != null ? GlobalConfigs.toolbarInfo.CurrentRunDialog.TabControl.SelectedContent : null) as IMultiComparisonResultsDialog);

            // Conditions are copied, each row too, so adding, removing or editing rows does not
            // touch the caller's conditions until Apply hands back the copy.
            var conditions = new ObservableCollection<Condition>(expression.Conditions.Select(c => new Condition { PropertyName = c.PropertyName, OperatorType = c.OperatorType, ConditionType = c.ConditionType, Value = c.Value, Values = c.Values, LeftParenthesesCount = c.LeftParenthesesCount, RightParenthesesCount = c.RightParenthesesCount }));

            // Columns is assigned by reference, so the dictionary is shared with the caller's
            // expression rather than copied.
            Expression = new Expression() { Columns = expression.Columns, Conditions = conditions, ReadOnlyMode = expression.ReadOnlyMode};

            // Bindings in the XAML therefore edit the copy, never the caller's object.
            DataContext = Expression;
        }


        private void Add_Click(object sender, RoutedEventArgs e)
        {
            Expression.Conditions.Add(new Condition());
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            string totalConditions = string.Empty;
            int leftParenthesesCount = 0, rightParenthesesCount = 0;
            // Only the grid's first row may leave ConditionType empty; each later row is prefixed
            // with its type. For example, rows "a" and "b" with type AND give "a AND b", where
            // each part comes from getConditionString. The loop stops at the first invalid row
            // without saving anything.
            foreach (Condition cond in Expression.Conditions)
            {
                leftParenthesesCount += cond.LeftParenthesesCount;
                rightParenthesesCount += cond.RightParenthesesCount;
                if (!cond.IsValid() || (String.IsNullOrEmpty(cond.ConditionType) && Grid.Items.IndexOf(cond) != 0))
                {
                    DialogService.ReportException("Some conditions is not valid", "", "");
                    return;
                }
                totalConditions += (Grid.Items.IndexOf(cond) != 0 ? " "+ cond.ConditionType + " " : "") + cond.getConditionString();
            }

            // Only the totals are compared, not their order, so a row with one closing parenthesis
            // followed by a row with one opening parenthesis still passes.
            if (leftParenthesesCount != rightParenthesesCount)
            {
                DialogService.ReportException("Some parentheses are not closed", "", "");
                return;
            }

            Expression.ExpressionString = totalConditions;
            // The window is not closed here. The edited copy goes only to SaveForm subscribers,
            // and nothing happens if there are none.
            SaveForm?.Invoke(Expression);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing this way raises no SaveForm, so every edit made to the copy is dropped.
            Window.GetWindow(this).Close();
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Image btn = (sender as Image);
            if (btn == null) return;
            // The image's DataContext is the row's Condition. Removing it from the observable
            // collection takes the row out of the grid.
            Condition condition = btn.DataContext as Condition;
            if (condition != null)
            {
                Expression.Conditions.Remove(condition);
            }
        }

        private void AutoCompleteTextBox_DropDownClosed(object sender, EventArgs e)
        {
            AutoCompleteTextBox textBox = sender as AutoCompleteTextBox;
            if (textBox == null) return;
            Condition condition = textBox.DataContext as Condition;
            if (condition == null) return;
            try
            {
                // Values are loaded only when the typed text exactly matches the content of one of
                // the dropdown items, that is, when an actual column was chosen.
                foreach (ComboBoxItem item in textBox.comboBox.Items)
                {
                    if (item.Content.ToString() == textBox.SearchedText)
                    {
                        string key = textBox.SearchedText;
                        // A key missing from Columns or a null results dialog throws here. The
                        // empty catch then leaves the row's Values as they were.
                        condition.Values = comparisonResultsDialog.GetAvailableValuesForColumn(key, Expression.Columns[key]).ToList();
                        break;
                    }
                }
            }
            catch { }
        }

    }

    /// <summary>
    /// The value is matched against the enum names as text, and the parameter names the radio
    /// button asking. For example, value Server with parameter "rtb_Server_Location" gives true.
    /// Any other combination gives false.
    /// </summary>
    public class CurrentLocationConverter : IValueConverter
    {
        public object Convert(object value, Type type, object parameter, CultureInfo culture)
        {
            if (value == null) return false;
            if (value.ToString() == BrowseFileFolderWindow.ItemsLocations.Local.ToString())
            {
                if (parameter.ToString() == "rtb_Local_Location")
                {
                    return true;
                }
                else if (parameter.ToString() == "rtb_Server_Location")
                {
                    return false;
                }
            }
            else if (value.ToString() == BrowseFileFolderWindow.ItemsLocations.Server.ToString())
            {
                if (parameter.ToString() == "rtb_Local_Location")
                {
                    return false;
                }
                else if(parameter.ToString() == "rtb_Server_Location")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unchecking one button selects the other location. A parameter naming neither button
        /// yields LocalAndServer.
        /// </summary>
        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            var isChecked = (bool)o;
            if (parameter.ToString() == "rtb_Local_Location")
            {
                if(isChecked) return BrowseFileFolderWindow.ItemsLocations.Local;
                else return BrowseFileFolderWindow.ItemsLocations.Server;
            }
            else if (parameter.ToString() == "rtb_Server_Location")
            {
                if (isChecked) return BrowseFileFolderWindow.ItemsLocations.Server;
                else return BrowseFileFolderWindow.ItemsLocations.Local;
            }
            return BrowseFileFolderWindow.ItemsLocations.LocalAndServer;

        }
    }

    public class Expression : NotifyPropertyChangedHelper
    {
        private ObservableCollection<Condition> conditions = new ObservableCollection<Condition>();
        /// <summary>
        /// Replacing the whole collection raises a change notification. Adding or removing rows is
        /// reported by the ObservableCollection itself.
        /// </summary>
        public ObservableCollection<Condition> Conditions
        {
            get
            {
                return conditions;
            }
            set
            {
                conditions = value;
                NotifyPropertyChanged("Conditions");
            }
        }

        private bool readOnlyMode = false;


        private Dictionary<string,HeaderItem> columns = new Dictionary<string, HeaderItem>();
        public Dictionary<string,HeaderItem> Columns
        {
            get
            {
                return columns;
            }
            set
            {
                columns = value;
                NotifyPropertyChanged("Columns");
            }
        }

        private string expressionString = string.Empty;
        public string ExpressionString
        {
            get
            {
                return expressionString;
            }
            set
            {
                expressionString = value;
                NotifyPropertyChanged("ExpressionString");
            }
        }

        public bool ReadOnlyMode
        {
            get { return readOnlyMode; }
            set
            {
                readOnlyMode = value;
                NotifyPropertyChanged("ReadOnlyMode");
            }
        }

    }

    /// <summary>
    /// With the parameter "AlternationIndex" the value is a row's alternation index, and index 0 is
    /// collapsed. Without that parameter, only a value whose text is "1" is collapsed.
    /// </summary>
    public class VisibilityOfFirstCondition : MarkupExtension, IValueConverter
    {
        private static VisibilityOfFirstCondition _instance;
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (parameter != null && parameter.ToString() == "AlternationIndex")
            {
                return value.ToString() == "0" ? Visibility.Collapsed : Visibility.Visible;
            }
            else
            {
                if (value.ToString() == "1")
                {
                    return Visibility.Collapsed;
                }
            }
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The same instance is returned for every XAML use. This works because the converter
            // holds no per-use state.
            return _instance ?? (_instance = new VisibilityOfFirstCondition());
        }
    }
}
