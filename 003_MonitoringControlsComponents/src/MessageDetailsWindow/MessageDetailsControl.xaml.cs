/*
 * Pairs a message details grid with a message log view, so that picking a grid row shows that
 * message's details in the log view. ShowDetails empties both parts, hands the same DataStorage to
 * each, and then has the grid load the rows for a statistic ID. When the user picks a row, the log
 * view's item lists and both message documents are emptied first, and then the log view loads that
 * row by its detail id and reference number, using the grid's time offset.
 */
using System.Windows;
using System.Windows.Controls;
using MonitoringControls.Data;
using TimeSpan = System.TimeSpan;

namespace MonitoringControls.Components.MessageDetailsWindow
{
    /// <summary>
    /// Interaction logic for MessageDetailsControl.xaml
    /// </summary>
    public partial class MessageDetailsControl : UserControl
    {
        public MessageDetailsControl()
        {
            InitializeComponent();
        }
        public MessageLogView GetLogView()
        {
            return messageLogView;
        }
        public MessageDetailsGrid GetDetailsGrid()
        {
            return messageDetailsGrid;
        }

        private void messageDetailsGrid_SelectionChanged(object sender, MessageDetailsGrid.MsgDetailsGridEventArgs e)
        {
            // The old lists and documents are emptied first so that the previous row's messages
            // and log entries are not mixed into the new row's details.
            messageLogView.outMsgItems.Clear();
            messageLogView.logItems.Clear();
            messageLogView.IncomingMsg.Document = null;
            messageLogView.OutgoingMsg.Document = null;
            messageLogView.ShowDetails(e.SelectedItem.msg_detail_id.ToString(),e.SelectedItem.reference_no,messageDetailsGrid.TimeOffset, e);
        }

        /// <summary>
        /// Gives all the space to row 0 by setting rows 1 and 2 to zero star height, and clears the
        /// view so no hidden content is left behind.
        /// </summary>
        private void messageDetailsGrid_MsgDetailsGridProperty()
        {
            ClearView();
            Grids.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
            Grids.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Star);
            Grids.RowDefinitions[2].Height = new GridLength(0, GridUnitType.Star);
        }
        /// <summary>
        /// Shows queued incoming and outgoing messages details in the View
        /// </summary>
        /// <param name="msg_stat_id">Message statistic ID for displaying</param>
        /// <param name="ds">Data to be displayed</param>
        public void ShowDetails(string msg_stat_id, DataStorage ds, TimeSpan ts)
        {
            // The view is cleared before the data storage is swapped, so nothing drawn from the
            // previous storage stays on screen.
            ClearView();
            messageLogView.SetDataStorage(ds);
            messageDetailsGrid.SetDataStorage(ds);
            messageDetailsGrid.ShowDetails(msg_stat_id, ds, ts, true, 1);
        }

        public void ClearView()
        {
            // Dropping the grid's filter here means every ShowDetails call starts unfiltered.
            messageDetailsGrid.ClearFilter();
            messageLogView.outMsgItems.Clear();
            messageLogView.logItems.Clear();
            messageLogView.IncomingMsg.Document = null;
            messageLogView.OutgoingMsg.Document = null;
        }
    }
}
