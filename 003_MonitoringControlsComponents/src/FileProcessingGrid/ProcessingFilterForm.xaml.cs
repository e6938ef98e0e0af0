/*
 * Holds the file processing filter. SetFilter fills the date, time, row limit and file name
 * fields. GetRequest turns the current fields into the XML request text. The Apply button only
 * raises OnApply, so the owner reads GetRequest in its handler.
 */
using System;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace MonitoringControls.Components.FileProcessingGrid
{
    /// <summary>
    /// The filter of the file processing screen: a period, a file name and the most rows to return;
    /// GetRequest gives the message statistics request for them.
    /// </summary>
    public partial class ProcessingFilterForm : UserControl
    {
        public event EventHandler OnApply;

        public ProcessingFilterForm()
        {
            InitializeComponent();
        }

        /// <summary>false locks the form's fields.</summary>
        public bool IsFilterUnlocked
        {
            get { return form.IsEnabled; }
            set { form.IsEnabled = value; }
        }

        public void SetFilter(DateTime? fromDate, DateTime? toDate, int maxRecords, string fileName)
        {
            fromdate.SelectedDate = fromDate;
            // With no date, the times default to 00:00 and 23:59, which spans a whole day once a
            // date is picked.
            fromtime.Text = fromDate.HasValue ? fromDate.Value.ToString("HH:mm") : "00:00";
            todate.SelectedDate = toDate;
            totime.Text = toDate.HasValue ? toDate.Value.ToString("HH:mm") : "23:59";
            maxrecord.Text = maxRecords.ToString();
            fileNameBox.Text = fileName ?? "";
        }

        static string Time(TextBox box)
        {
            // Turns the typed time into HHmm: "9:05" becomes "905" and then "0905". A text of four
            // or more characters keeps its length.
            return box.Text.Replace(":", "").PadLeft(4, '0');
        }

        /// <summary>
        /// A msg_message_stat request; a date not set leaves its bound out.
        /// </summary>
        public string GetRequest()
        {
            StringBuilder request = new StringBuilder();
            request.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?><EagleDBMLRequest version=\"2\"><RESULTFORMAT>EAGLEDBML</RESULTFORMAT><REQUEST><MSG_TYPE>msg_message_stat</MSG_TYPE><SUB_MSG_TYPE>rtr</SUB_MSG_TYPE><INPUT_PAR>");
            // The row limit is sent as typed, without a number check; Escape keeps '<' or '&' in
            // user text from breaking the XML.
            request.AppendLine("<PAR><TAG>number_returning_records</TAG><VAL>" + SecurityElement.Escape(maxrecord.Text) + "</VAL></PAR>");
            if (!string.IsNullOrEmpty(fileNameBox.Text))
                request.AppendLine("<PAR><TAG>file_name</TAG><VAL>" + SecurityElement.Escape(fileNameBox.Text) + "</VAL></PAR>");
            // A time is sent only with its date, so a time typed without a date is ignored.
            if (fromdate.SelectedDate.HasValue)
                request.AppendLine("<PAR><TAG>from_start_date</TAG><VAL>" + fromdate.SelectedDate.Value.ToString("yyyy-MM-dd") + "</VAL></PAR><PAR><TAG>from_start_time</TAG><VAL>" + SecurityElement.Escape(Time(fromtime)) + "</VAL></PAR>");
            if (todate.SelectedDate.HasValue)
                request.AppendLine("<PAR><TAG>to_start_date</TAG><VAL>" + todate.SelectedDate.Value.ToString("yyyy-MM-dd") + "</VAL></PAR><PAR><TAG>to_start_time</TAG><VAL>" + SecurityElement.Escape(Time(totime)) + "</VAL></PAR>");
            request.AppendLine("</INPUT_PAR></REQUEST></EagleDBMLRequest>");
            return request.ToString();
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            OnApply?.Invoke(this, EventArgs.Empty);
        }
    }
}
