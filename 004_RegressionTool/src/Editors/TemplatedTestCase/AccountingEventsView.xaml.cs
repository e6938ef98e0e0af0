/*
 * Edits the accounting events of a step in a dialog that works on copies, so the caller's model
 * stays untouched until Apply. The constructor copies the Star2Pace parameters and every event,
 * each with its own parameter dictionary, into a collection bound to the grid.
 * ShowSTAREventsDialog builds the view, stores the callback and shows it. Apply commits any
 * pending row edit, builds a new model from the copies, passes it to the callback and closes the
 * window. Cancel closes without calling back.
 */
using RegressionTool.Components.Forms;
using RegressionTool.Components.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RegressionTool.Editors.TemplatedTestCase
{
    /// <summary>Edits a copy of the accounting events a step raises; Apply hands the copy back.</summary>
    public partial class AccountingEventsView : UserControl
    {
        /// <summary>
        /// The grid's items source, so rows that Add and Remove change show up at once.
        /// </summary>
        private readonly ObservableCollection<EventRecord> _Events;
        private Dictionary<string, string> _Star2PaceParameters;
        private Action<AccountingEventsModel> _Apply;

        public AccountingEventsView(AccountingEventsModel model)
        {
            InitializeComponent();
            model = model ?? new AccountingEventsModel();
            Star2PaceBox.IsChecked = model.IsStar2Pace;
            // Copied so that edits made through the parameters form do not reach the caller's
            // record. When there is no Star2Pace record, this starts empty.
            _Star2PaceParameters = new Dictionary<string, string>(model.Star2PaceRecord?.Parameters ?? new Dictionary<string, string>());
            // Each event gets a new record with a new dictionary, so editing a row's name or
            // parameters leaves the model passed in unchanged.
            _Events = new ObservableCollection<EventRecord>(model.Events.Select(x => new EventRecord(x.EventName, new Dictionary<string, string>(x.Parameters))));
            EventsGrid.ItemsSource = _Events;
        }

        public static void ShowSTAREventsDialog(AccountingEventsModel model, Action<AccountingEventsModel> apply)
        {
            // _Apply is set by the initializer only after the constructor has run. Apply_Click
            // therefore guards it with ?.
            var form = new AccountingEventsView(model) { _Apply = apply };
            DialogService.ShowDialog(form, new WindowOptions { Title = "Accounting Events", SizeType = WindowOptions.SizeTypeEnum.Absolute, Width = 600, Height = 400 });
        }

        private void Star2PaceParameters_Click(object sender, RoutedEventArgs e)
        {
            // The callback replaces the whole dictionary with the one the form hands back.
            CustomWorkflowParametersForm.ShowDialog(_Star2PaceParameters, parameters => _Star2PaceParameters = parameters);
        }

        private void EventParameters_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's DataContext is the grid row's record. Any other sender is
            // ignored.
            if ((sender as FrameworkElement)?.DataContext is EventRecord record)
                CustomWorkflowParametersForm.ShowDialog(record.Parameters, parameters => record.Parameters = parameters);
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            // A new row starts with an empty name. EventRecord turns the null parameters into an
            // empty dictionary.
            _Events.Add(new EventRecord(string.Empty, null));
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            // The selection is snapshotted with ToList, because each removal changes SelectedItems
            // while it is being read.
            foreach (var record in EventsGrid.SelectedItems.OfType<EventRecord>().ToList())
                _Events.Remove(record);
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            // Commits a row still being edited, so a name just typed is in the record before the
            // list is copied.
            EventsGrid.CommitEdit(DataGridEditingUnit.Row, true);
            // A null IsChecked counts as unchecked. The model then sets Star2PaceRecord to null
            // and drops the copied parameters.
            _Apply?.Invoke(new AccountingEventsModel(Star2PaceBox.IsChecked == true, _Star2PaceParameters, _Events.ToList()));
            Window.GetWindow(this)?.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this)?.Close();
        }
    }
}
