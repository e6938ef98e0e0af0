using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RegressionTool.Components.Helpers
{
    /// <summary>Edits a list of values: values are added from the text box and removed from the list.</summary>
    public partial class AvailableValuesForm : UserControl
    {
        private readonly ObservableCollection<string> _Values;

        /// <summary>Raised with the edited values when Apply is pressed.</summary>
        public event Action<IEnumerable<string>> Apply_Click;

        public AvailableValuesForm(IEnumerable<string> values)
        {
            InitializeComponent();
            // A null list starts empty. The values are copied into the collection, so edits here
            // never change the caller's sequence.
            _Values = new ObservableCollection<string>(values ?? Enumerable.Empty<string>());
            ValuesList.ItemsSource = _Values;
        }

        public static void ShowDialog(string title, IEnumerable<string> values, Action<IEnumerable<string>> apply)
        {
            ShowDialog(values, apply, title, null);
        }

        /// <summary>Shows the form; <paramref name="hint"/> is the tooltip of the box new values are typed in.</summary>
        public static void ShowDialog(IEnumerable<string> values, Action<IEnumerable<string>> apply, string title, string hint)
        {
            var form = new AvailableValuesForm(values);
            form.NewValueBox.ToolTip = hint;
            // apply runs only when Apply is pressed; Cancel or closing the window calls nothing.
            form.Apply_Click += apply;
            DialogService.ShowDialog(form, new WindowOptions { Title = title, SizeType = WindowOptions.SizeTypeEnum.Absolute, Width = 400, Height = 400 });
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            // Values are trimmed. Empty values and exact, case-sensitive duplicates are not added,
            // and the box is cleared either way.
            string value = NewValueBox.Text.Trim();
            if (value.Length > 0 && !_Values.Contains(value))
                _Values.Add(value);
            NewValueBox.Clear();
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied first because removing items changes SelectedItems during
            // the loop.
            foreach (string value in ValuesList.SelectedItems.Cast<string>().ToList())
                _Values.Remove(value);
        }

        private void Apply_Button_Click(object sender, RoutedEventArgs e)
        {
            // A copy is passed, so later edits to the list don't reach the handler.
            Apply_Click?.Invoke(_Values.ToList());
            Window.GetWindow(this)?.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this)?.Close();
        }
    }
}
