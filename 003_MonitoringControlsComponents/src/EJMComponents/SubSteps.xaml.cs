/*
 * Shows a list of processing steps and offers a right-click menu to drill into one step. ApplyData
 * parses newline-separated key:value text into SubStepsGridItem rows in the bound gridItems
 * collection, then sorts and refreshes the grid. Right-clicking over a realized row builds a
 * context menu whose items first notify the DataStorage and then raise this control's own event
 * with the selected step's msg_stat_id. SetDataStorage must be called before any menu item is
 * clicked, because the click handlers use EJMDataStorage without a null check. MTMode changes the
 * first item's label and decides whether a failed-messages item can appear.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using MonitoringControls.Components.CommonGrid;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;
using MonitoringControls.Data;

namespace MonitoringControls.Components.EJMComponents
{
    /// <summary>
    /// Логика взаимодействия для SubSteps.xaml
    /// </summary>
    public partial class SubSteps : UserControl
    {
        public SubSteps()
        {
            InitializeComponent();
            // The binding is set once; ApplyData clears and refills this same collection instead
            // of replacing it, so the grid keeps tracking it.
            dataGrid.ItemsSource = gridItems;
        } 

        public event Action<string> OnShowAllRequestedForStep;

        public void RiseOnShowAllRequested(string msgstatid)
        {
            OnShowAllRequestedForStep?.Invoke(msgstatid);
        }

        public event Action<string> OnShowFailedRequestedForStep;

        public void RiseOnShowFailedRequestedForStep(string msgstatid)
        {
            OnShowFailedRequestedForStep?.Invoke(msgstatid);
        }

        public DataStorage EJMDataStorage { get; set; }
        public void SetDataStorage(DataStorage storage)
        {
            EJMDataStorage = storage;
        }

        /// <summary>
        /// When true, the first menu item reads "Show All Messages", and a "Show Failed Messages"
        /// item is offered for steps with failures.
        /// </summary>
        public bool MTMode = false;
        public ObservableCollection<SubStepsGridItem> gridItems = new ObservableCollection<SubStepsGridItem>();

        /// <summary>
        /// The empty body means the base OnApplyTemplate is not invoked from here.
        /// </summary>
        public override void OnApplyTemplate()
        {
        }
        /// <summary>
        /// Only the Hours and Minutes components are applied to times, so an offset of 1 day 3
        /// hours adds just 3 hours.
        /// </summary>
        private TimeSpan timeOffset;
        /// <summary>
        /// Each line holds alternating keys and values split on ':', so
        /// "msg_stat_id:42:file_name:a.txt" sets the id to "42" and the file name to "a.txt". A
        /// trailing key with no value and any unknown key are ignored.
        /// </summary>
        internal void ApplyData(string data, TimeSpan ts)
        {
            gridItems.Clear();
            timeOffset = ts;


            string[] savedCats = data.Split(new[] { '\n' });
            foreach (var savedCat in savedCats)
            {
                var gr = new SubStepsGridItem();

                var props = savedCat.Split(new[] { ':' });
                for (int i = 0; i < props.Length; i++)
                {
                    if (i % 2 == 0 && i < props.Length - 1)
                    {
                        if (props[i] == "msg_stat_id")
                        {
                            gr.msg_stat_id = props[i + 1];
                            // A non-numeric id throws FormatException out of ApplyData, leaving
                            // gridItems cleared and only partly refilled.
                            gr.msg_stat_id_int = Convert.ToInt32(props[i + 1]);
                        }
                        else
                        if (props[i] == "file_name") gr.file_name = props[i + 1];
                        else
                        if (props[i] == "start_processing_time")
                        {
                            // Colons inside a time are sent as \3A so the ':' split does not cut
                            // them, and they are restored here. The value is parsed with the
                            // current culture, shifted by the offset and reformatted.
                            gr.start_processing_time = DateTime.Parse(props[i + 1].Replace("\\3A", ":")) // for incorrect date formats
                                .AddHours(timeOffset.Hours)
                                .AddMinutes(timeOffset.Minutes).ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        else
                        if (props[i] == "end_processing_time")
                        {
                            gr.end_processing_time = DateTime.Parse(props[i + 1].Replace("\\3A", ":"))
                                .AddHours(timeOffset.Hours)
                                .AddMinutes(timeOffset.Minutes).ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        else
                        if (props[i] == "no_of_records") gr.no_of_records = props[i + 1];
                        else
                        if (props[i] == "no_of_failed") gr.no_of_failed = props[i + 1];
                        else
                        if (props[i] == "msg_stream_title") gr.msg_stream_title = props[i + 1];
                        else
                        if (props[i] == "processing_status") gr.processing_status = props[i + 1];
                    }
                }
                // Lines without an id, such as an empty line after a trailing '\n', produce no
                // row.
                if (!string.IsNullOrEmpty(gr.msg_stat_id)) gridItems.Add(gr);
            }

            // The sort key names the string msg_stat_id property rather than msg_stat_id_int.
            dataGrid.Sort(new SortDescription("msg_stat_id", ListSortDirection.Descending));
            dataGrid.Items.Refresh();
        }

        private void dataGrid_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing first means a right-click outside any row, or any failure below, leaves the
            // grid with no menu.
            dataGrid.ContextMenu = null;
            int rowIndex = -1;
            try
            {
                // This walk assumes the template's first child is a Border wrapping a
                // ScrollViewer; any other shape throws and is swallowed by the catch.
                ScrollViewer scrollViewer = (ScrollViewer)(VisualTreeHelper.GetChild(((Border)VisualTreeHelper.GetChild(dataGrid, 0)), 0));
                ScrollContentPresenter scp = (ScrollContentPresenter)scrollViewer.Template.FindName("PART_ScrollContentPresenter", scrollViewer);

                Point mousePosition = e.GetPosition(scp);

                ListViewItem listViewItem = null;
                for (int i = 0; i < dataGrid.Items.Count; i++)
                {
                    // Virtualized rows have no container and yield null, so only realized rows can
                    // be hit.
                    listViewItem = dataGrid.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    if (listViewItem != null)
                    {
                        Rect r = LayoutInformation.GetLayoutSlot(listViewItem);
                        if (r.Contains(mousePosition))
                        {
                            rowIndex = i;
                            break;
                        }
                    }
                }


                // The hit row only gates whether a menu is shown; the menu items act on
                // SelectedItem, which may be a different row.
                if (rowIndex != -1)
                {
                    var cm = new ContextMenu();

                    MenuItem mi1;
                    var item = dataGrid.SelectedItem as SubStepsGridItem;
                    // Convert.ToInt32 turns a null count into 0, which disables the item. A
                    // non-numeric count throws, and the catch leaves no menu.
                    mi1 = new MenuItem
                    {
                        Header = MTMode ? "Show All Messages" : "Show Sub Steps",
                        IsEnabled = item != null && Convert.ToInt32(item.no_of_records) > 0,
                    };
                    mi1.Click += (m_sender1, m_e1) =>
                    {
                        var selected = (SubStepsGridItem)dataGrid.SelectedItem;
                        // The storage is notified before this control's event fires; the cast and
                        // EJMDataStorage are both used unchecked.
                        EJMDataStorage.RiseOnShowMessageDetailsChanged(selected.msg_stat_id, null);
                        RiseOnShowAllRequested(selected.msg_stat_id);
                    };
                    cm.Items.Add(mi1);

                    MenuItem mi2;
                    var item1 = dataGrid.SelectedItem as SubStepsGridItem;
                    // The failed item exists only in MTMode and when the selected step reports
                    // more than zero failures.
                    if (item1 != null && Convert.ToInt32(item1.no_of_failed) > 0 && MTMode)
                    {

                        mi2 = new MenuItem
                        {
                            Header = "Show Failed Messages",
                        };
                        mi2.Click += (m_sender1, m_e1) =>
                        {
                            // The selection is checked again at click time, because it may have
                            // changed after the menu was built.
                            var selected = dataGrid.SelectedItem as SubStepsGridItem;
                            if (selected == null) return;
                            string msgStatId = selected.msg_stat_id;
                            if (string.IsNullOrEmpty(msgStatId)) return;
                            EJMDataStorage.RiseOnShowFailedMessageDetailsChanged(msgStatId, null);
                            RiseOnShowFailedRequestedForStep(msgStatId);
                        };
                        cm.Items.Add(mi2);
                    }


                    dataGrid.ContextMenu = cm;

                }
            }
            catch
            {
            }
        }
    }

}
