/*
 * Renders a selected process's final status into a FlowDocument shown in the FinalStatusBrowser
 * viewer. InitFinalStatus builds a fresh document with a header, the non-empty process fields and
 * record counts summed from EJMDataStorage subtask rows. ParserTSRToFlowDocument then parses
 * transaction status record XML and appends error blocks to that same document, so it expects
 * InitFinalStatus to have run first. Both read the tables of EJMDataStorage, which must be set
 * beforehand through SetDataStorage. The generated hyperlinks carry tags of the form
 * "msg_stat:<id>" or "msg_stat:<id>:msg_detail:<id>", which the click handlers split to raise
 * events on the storage and on this control.
 */
using MonitoringControls.Components.EJMComponents;
using MonitoringControls.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml.Linq;

namespace MonitoringControls.Components.FinalStatusViewer
{
	/// <summary>
	/// The Control for FinalStatus Errors
	/// </summary>
	public partial class FinalStatusView : UserControl
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public FinalStatusView()
		{
			// Loads the control's markup; every method below writes into its FinalStatusBrowser
			// viewer.
			InitializeComponent();
		}               
        #region Controller methods

        /// <summary>
        /// Builds the header of the process info and the status of records
        /// of the failed child processes in FlowDocumentScrollViewer
        /// </summary>
        public void InitFinalStatus(EJMProcessGridItem selectedItem,List<EJMProcessGridItem> failedChilds)
		{
            // Converts the hex colour strings used for the failed and successful lines into
            // brushes.
            BrushConverter bc = new BrushConverter();
            // Running sums over all failed children; they stay 0 when no matching subtask row has
            // both count columns.
            int total =0;
            int faild = 0;
            // A new document is built on every call, replacing whatever was shown;
            // ParserTSRToFlowDocument later appends its blocks to this document.
            FlowDocument container = new FlowDocument();
            container.FontFamily = new FontFamily("Segoe UI");
            container.FontSize = 12;

            Paragraph par = new Paragraph();
            
            par.Inlines.Add(new Run(selectedItem.ProcessName));
            // Stream processes get an italic title and all others a bold one.
            if (selectedItem.IsStream) { par.FontStyle = FontStyles.Italic; }
            else { par.FontWeight = FontWeights.Bold; }
            
            // The profile name is appended in gray only when present, e.g. "Load (Daily)".
            if (!string.IsNullOrEmpty(selectedItem.ProfileName))
            {
                Run r = new Run(" (" + selectedItem.ProfileName + ")");
                r.Foreground = Brushes.Gray;
                par.Inlines.Add(r);
            }
            par.Margin = new Thickness(0,0,0,5);
            
            container.Blocks.Add(par);
            
            #region Process Info
            // Each info line is added only when its value is non-empty, so an item with only
            // StartDt set produces a single indented line.
            if (!string.IsNullOrEmpty(selectedItem.StartDt))
            {
                par = new Paragraph(new Run("Start Date:  " + selectedItem.StartDt));
                par.Margin = new Thickness(10, 0, 0, 3);
                par.TextAlignment = TextAlignment.Left;
                container.Blocks.Add(par);
            }

            if (!string.IsNullOrEmpty(selectedItem.DurationSpan))
            {
                par = new Paragraph(new Run("Duration:  " + selectedItem.DurationSpan));
                par.Margin = new Thickness(10, 0, 0, 3);
                par.TextAlignment = TextAlignment.Left;
                container.Blocks.Add(par);
            }

            if (!string.IsNullOrEmpty(selectedItem.CorellationID))
            {
                par = new Paragraph(new Run("CorrelationID:  " + selectedItem.CorellationID));
                par.Margin = new Thickness(10, 0, 0, 3);
                par.TextAlignment = TextAlignment.Left;
                container.Blocks.Add(par);
            }

            if (!string.IsNullOrEmpty(selectedItem.BusTaskId))
            {
                par = new Paragraph(new Run("BusinessTaskID:  " + selectedItem.BusTaskId));
                // The last info line uses a bottom margin of 5 instead of 3 to separate the block
                // from what follows.
                par.Margin = new Thickness(10, 0, 0, 5);
                par.TextAlignment = TextAlignment.Left;
                container.Blocks.Add(par);
            } 
            #endregion

            #region Is Tree Is Subtasks

            // The record status section appears only when there is at least one failed child and
            // the subtask table has a msg_stat_id column, which keeps the filter below from naming
            // a column the table lacks.
            if (failedChilds.Count > 0 && EJMDataStorage.SubTasksData.Columns.Contains("msg_stat_id"))
            {
              foreach (EJMProcessGridItem item in failedChilds)
              {
                // The filter is built as a string, so the ID is escaped to keep a quote in it from
                // ending the literal; only the first matching row is used.
                DataRow sub_row = EJMDataStorage.SubTasksData.Select("msg_stat_id = '" + EscapeFilterValue(item.MsgStatId) + "'").FirstOrDefault();
                // Rows lacking either count column contribute nothing to the sums.
                if (sub_row != null && sub_row.Table.Columns.Contains("no_of_failed") && sub_row.Table.Columns.Contains("no_of_records"))
                {                    
                    // Counts accumulate across children, e.g. rows with 10 records/2 failed and 5
                    // records/1 failed give total 15 and failed 3.
                    int faild_cound = Convert.ToInt32(sub_row["no_of_failed"]);
                    int total_count = Convert.ToInt32(sub_row["no_of_records"]);                    
                    total += total_count;
                    faild += faild_cound;
                }                
              }

              // Heading for the three count lines, indented 10 with a top margin of 15 to set it
              // off from the process info.
              Paragraph subtasks_par = new Paragraph(new Run("Status of records assosiated with the process: "));
              subtasks_par.Margin = new Thickness(10, 15, 0, 3);
              subtasks_par.TextAlignment = TextAlignment.Left;              
              container.Blocks.Add(subtasks_par);

              Paragraph sub_total = new Paragraph(new Run("Totall: " + total ));
              sub_total.Margin = new Thickness(20, 0, 0, 3);
              sub_total.TextAlignment = TextAlignment.Left;
              // Each count line is inserted directly after the previous one, giving the order
              // heading, total, failed, successful.
              container.Blocks.InsertAfter(subtasks_par, sub_total);

              Paragraph sub_faild = new Paragraph(new Run("Failed: "));
              sub_faild.Margin = new Thickness(20, 0, 0, 3);
              sub_faild.TextAlignment = TextAlignment.Left;
              // Label and number share the same colour so the whole failed line reads as one.
              sub_faild.Foreground= (Brush)bc.ConvertFromString("#FFD54815");
              Hyperlink h = new Hyperlink();
              h.Foreground = (Brush)bc.ConvertFromString("#FFD54815");
              h.Inlines.Add(faild.ToString());
              sub_faild.Inlines.Add(h);
              container.Blocks.InsertAfter(sub_total, sub_faild);

              Paragraph sub_succ = new Paragraph(new Run("Successful: "));
              sub_succ.Margin = new Thickness(20, 0, 0, 0);
              sub_succ.TextAlignment = TextAlignment.Left;
              sub_succ.Foreground = (Brush)bc.ConvertFromString("#FF15762E");
              h = new Hyperlink();
              h.Foreground = (Brush)bc.ConvertFromString("#FF15762E");
              // Successful is derived as total minus failed, e.g. 15 - 3 = 12.
              h.Inlines.Add((total - faild).ToString());
              sub_succ.Inlines.Add(h);
              container.Blocks.InsertAfter(sub_faild, sub_succ);
            }

            #endregion

            // Assigning the document replaces any content the viewer held before.
            FinalStatusBrowser.Document = container;
		}
               

		/// <summary>
		/// Parsing of TransactionStatusRecord for showing collected messages 
		/// in FlowDocumentScrollViewer
		/// </summary>
		public void ParserTSRToFlowDocument(EJMProcessGridItem selectedItem, List<string> tsr)
		{
			// Any exception from parsing, a missing element or a lookup is caught and discarded,
			// so the blocks appended before the failure stay in the document and the rest are not
			// added.
			try
			{
                // Without a msg_stat_id column in the subtask table nothing is appended at all.
                if (!EJMDataStorage.SubTasksData.Columns.Contains("msg_stat_id")) { return;  }

                #region FinalStatus
                BrushConverter bc = new BrushConverter();

                // Each string is a separate XML document; their blocks are appended in list order.
                foreach (string tsrItem in tsr)
				{
					XDocument doc = XDocument.Parse(tsrItem);

					// All lookups use the root's default namespace, so elements in another
					// namespace are not found.
					XNamespace ns = doc.Root.GetDefaultNamespace();
					// The presence of a taskUnit element selects the stream branch; documents
					// without one go to the orchestration branch.
					XElement taskUnitEl = doc.Root.Descendants(ns + "taskUnit").FirstOrDefault();
					XElement severityEl = doc.Root.Descendants(ns + "severityCode").FirstOrDefault();
					IEnumerable<XElement> statFiles = doc.Descendants(ns + "file");

					if (taskUnitEl != null) //Stream FinalStatus
					{
						// A stream record without file elements adds nothing.
						if (statFiles.Count() > 0)
						{
                              
                            foreach (XElement stat in statFiles)
                            {
                                // Error numbering restarts at 1 for each file and continues across
                                // all records within that file.
                                int eIncr = 0;                               

                                var msg_stat_id_el = stat.Descendants(ns + "eagleStatId").FirstOrDefault();
                                // When the selected item has a message stat ID only the file whose
                                // eagleStatId matches is rendered; an empty MsgStatId shows every
                                // file. A file without eagleStatId makes the Value access throw,
                                // which ends parsing through the catch.
                                if (!string.IsNullOrEmpty(selectedItem.MsgStatId) && !selectedItem.MsgStatId.Equals(msg_stat_id_el.Value)) { continue; }

                                // The stream title comes from the matching subtask row and stays
                                // empty when there is no row or no msg_stream_title column.
                                DataRow sub_row = EJMDataStorage.SubTasksData.Select("msg_stat_id = '" + EscapeFilterValue(msg_stat_id_el.Value) + "'").FirstOrDefault();
                                string stream_title = "";
                                if (sub_row != null && sub_row.Table.Columns.Contains("msg_stream_title")) { stream_title = sub_row.Field<string>("msg_stream_title"); }

                                IEnumerable<XElement> records = stat.Descendants(ns + "record");
                                // Files without record elements produce no heading or separator.
                                if (records.Count() > 0)
                                {
                                    #region Summary

                                    // Builds "Error(s) at <title> (Message Stat ID - <id>):",
                                    // where the title link asks for the process to be highlighted
                                    // in the tree and the ID link shows all messages.
                                    Paragraph summaryPar = new Paragraph();
                                    Run leftSummaryRun = new Run("Error(s) at ");
                                    Hyperlink portionHeader = new Hyperlink(new Run(stream_title));
                                    portionHeader.FontStyle = FontStyles.Italic;
                                    portionHeader.Foreground = Brushes.Black;
                                    portionHeader.ToolTip = "Find in tree";
                                    // Tag format parsed by HighlightClick, which uses only the
                                    // part after "msg_stat:".
                                    portionHeader.Tag = "msg_stat:" + msg_stat_id_el.Value;
                                    portionHeader.Click += HighlightClick;
                                    Run middleSummaryRun = new Run(" (Message Stat ID - ");

                                    Hyperlink msgStatLink = new Hyperlink(new Run(msg_stat_id_el.Value));
                                    msgStatLink.Tag = "msg_stat:" + msg_stat_id_el.Value;
                                    msgStatLink.Click += showAllMsg_Click;
                                    msgStatLink.ToolTip = "Show All Messages";                              

                                    Run rightSummaryRun = new Run("):");
                                    summaryPar.Margin = new Thickness(20, 10, 0, 3);
                                    summaryPar.TextAlignment = TextAlignment.Left;
                                    summaryPar.Inlines.Add(leftSummaryRun);
                                    summaryPar.Inlines.Add(portionHeader);
                                    summaryPar.Inlines.Add(middleSummaryRun);
                                    summaryPar.Inlines.Add(msgStatLink);
                                    summaryPar.Inlines.Add(rightSummaryRun);

                                    // A thin gray separator above each file's summary, wrapped in
                                    // a BlockUIContainer so a control can sit among the document
                                    // blocks; a NaN width means auto sizing, so it stretches
                                    // across the available width.
                                    Separator summaryBreak = new Separator();
                                    summaryBreak.Background = new SolidColorBrush(System.Windows.Media.Colors.Gray);
                                    summaryBreak.Height = 0.5;
                                    summaryBreak.Margin = new Thickness(0, 5, 0, 0);
                                    summaryBreak.Width = double.NaN;
                                    summaryBreak.SnapsToDevicePixels = true;
                                    BlockUIContainer resultSummaryLine = new BlockUIContainer(summaryBreak);

                                    // The separator is added before the summary so it sits above
                                    // it.
                                    FinalStatusBrowser.Document.Blocks.Add(resultSummaryLine);
                                    FinalStatusBrowser.Document.Blocks.Add(summaryPar); 

                                    #endregion
                                    foreach (XElement recordElement in records)
                                    {
                                        if (recordElement == null) { continue; }
                                        IEnumerable<XElement> reasons = recordElement.Descendants(ns + "reason");
                                        // The detail ID is optional; when present a separator and
                                        // a "Message Detail ID" line precede the record's errors.
                                        var msgDetIdEl = recordElement.Descendants(ns + "eagleDetailId").FirstOrDefault();
                                        if (reasons == null) { continue; }
                                        if (msgDetIdEl != null)
                                        {
                                            #region Message Detail ID for this record:

                                            Paragraph msgDetLinkPar = new Paragraph();
                                            Run msgDetLeftRun = new Run("Message Detail ID for this record: ");
                                            msgDetLeftRun.Foreground = Brushes.Gray;
                                            Hyperlink msgDetLink = new Hyperlink(new Run(msgDetIdEl.Value));
                                            // Four-part tag so showAllMsg_Click passes both the
                                            // stat and the detail ID.
                                            msgDetLink.Tag = "msg_stat:" + msg_stat_id_el.Value + ":msg_detail:" + msgDetIdEl.Value;
                                            msgDetLink.Click += showAllMsg_Click;
                                            msgDetLink.ToolTip = "Show Message Details for this record";                                           
                                            msgDetLinkPar.Margin = new Thickness(25, 3, 0, 0);
                                            msgDetLinkPar.TextAlignment = TextAlignment.Left;
                                            msgDetLinkPar.Inlines.Add(msgDetLeftRun);
                                            msgDetLinkPar.Inlines.Add(msgDetLink);


                                            Separator errorBreak = new Separator();
                                            errorBreak.Background = new SolidColorBrush(System.Windows.Media.Colors.Gray);
                                            errorBreak.Height = 0.5;
                                            errorBreak.Margin = new Thickness(25, 5, 0, 0);
                                            errorBreak.Width = double.NaN;
                                            errorBreak.SnapsToDevicePixels = true;
                                            BlockUIContainer resultErrorLine = new BlockUIContainer(errorBreak);

                                            FinalStatusBrowser.Document.Blocks.Add(resultErrorLine);
                                            FinalStatusBrowser.Document.Blocks.Add(msgDetLinkPar);
                                            #endregion

                                        }
                                        // A reason is shown only when it has both reasonCode and
                                        // description; others are skipped without taking a number,
                                        // so reasons ok, missing description, ok yield Error#1 and
                                        // Error#2.
                                        foreach (XElement reason in reasons)
                                        {

                                            XElement reasonCode = reason.Descendants(ns + "reasonCode").FirstOrDefault();
                                            XElement description = reason.Descendants(ns + "description").FirstOrDefault();

                                            if (reasonCode != null && description != null)
                                            {
                                                eIncr++;

                                                Paragraph errorPar = new Paragraph(new Run("Error#" + eIncr + ":"));
                                                errorPar.Margin = new Thickness(30, 10, 0, 3);
                                                errorPar.TextAlignment = TextAlignment.Left;
                                                FinalStatusBrowser.Document.Blocks.Add(errorPar);

                                                Paragraph reasonPar = new Paragraph(new Run("ReasonCode: " + reasonCode.Value));
                                                reasonPar.Margin = new Thickness(40, 3, 0, 3);
                                                reasonPar.TextAlignment = TextAlignment.Left;
                                                FinalStatusBrowser.Document.Blocks.Add(reasonPar);

                                                // The label sits in its own paragraph; the
                                                // description text follows in the next one.
                                                Paragraph descriptionPar = new Paragraph(new Run("Description: "));
                                                descriptionPar.Margin = new Thickness(40, 0, 0, 3);
                                                descriptionPar.TextAlignment = TextAlignment.Left;
                                                FinalStatusBrowser.Document.Blocks.Add(descriptionPar);

                                                Paragraph expandPar = new Paragraph();
                                                expandPar.Margin = new Thickness(40, 0, 0, 3);
                                                expandPar.TextAlignment = TextAlignment.Left;

                                                Hyperlink expander = new Hyperlink();
                                                expander.ToolTip = "Show Errors";
                                                expander.Click += showFaildMsg_Click;
                                                // The detail ID is put into the tag only when the
                                                // record has one, so showFaildMsg_Click then passes
                                                // an empty detail ID.
                                                expander.Tag = msgDetIdEl != null
                                                    ? "msg_stat:" + msg_stat_id_el.Value + ":msg_detail:" + msgDetIdEl.Value
                                                    : "msg_stat:" + msg_stat_id_el.Value;
                                                expander.Foreground = (Brush)bc.ConvertFromString("#FFD54815");
                                                
                                                // Descriptions longer than 100 characters show the
                                                // first 100 plus "..." followed by a "full message"
                                                // link whose Tag holds the full text; a
                                                // 250-character description shows 100 until
                                                // expanded. ExpandClick relies on that link directly
                                                // following the expander in the same paragraph.
                                                if (description.Value.Length > 100)
                                                {
                                                    expander.Inlines.Add(description.Value.Substring(0, 100) + "...");
                                                    Hyperlink fullMessageLink = new Hyperlink();
                                                    fullMessageLink.Inlines.Add("full message");
                                                    fullMessageLink.Tag = description.Value;
                                                    fullMessageLink.Click += ExpandClick;
                                                    expandPar.Inlines.Add(expander);
                                                    expandPar.Inlines.Add(fullMessageLink);
                                                }
                                                else
                                                {
                                                    expander.Inlines.Add(description.Value);
                                                    expandPar.Inlines.Add(expander);
                                                }
                                                FinalStatusBrowser.Document.Blocks.Add(expandPar);
                                            }
                                        }
                                    }
                                }
                                
                            }                            
                        }
                    }
					else
					{
						// Orchestration branch: the first description element anywhere in the
						// document is the error text.
						XElement taskUnitEl2 = doc.Descendants(ns + "description").FirstOrDefault();
						XElement corralationIdEl = doc.Descendants(ns + "correlationId").FirstOrDefault();
						// Two-step lookup: the record's correlationId finds an Orchestration row,
						// whose process_correlation_id then finds a subtask row, whose msg_stat_id
						// ties the error to a message stat. A missing correlationId element throws
						// and ends parsing through the catch.
						DataRow sub_row = EJMDataStorage.Orchestration.Select("correlation_id = '" + EscapeFilterValue(corralationIdEl.Value) + "'").FirstOrDefault();
                        string msg_stat_id = "";
                        string proc_correlation = "";
						if (sub_row != null && sub_row.Table.Columns.Contains("process_correlation_id")) { proc_correlation = sub_row.Field<string>("process_correlation_id"); }
                        // If the first lookup missed, proc_correlation is empty and the filter
                        // matches rows whose correlation_id is empty.
                        sub_row = EJMDataStorage.SubTasksData.Select("correlation_id = '" + EscapeFilterValue(proc_correlation) + "'").FirstOrDefault();
                        // If either lookup misses, msg_stat_id stays empty and the link tag
                        // becomes "msg_stat:", which showFaildMsg_Click ignores because the stat
                        // part is empty.
                        if (sub_row != null && sub_row.Table.Columns.Contains("msg_stat_id")) { msg_stat_id = sub_row.Field<string>("msg_stat_id"); }

                        if (taskUnitEl2 != null) //Orchestration FinalStatus
                        {

                            Paragraph pHeader = new Paragraph(new Run("Error:"));
                            pHeader.Margin = new Thickness(20, 3, 0, 3);
                            pHeader.TextAlignment = TextAlignment.Left;
                            FinalStatusBrowser.Document.Blocks.Add(pHeader);

                            #region FirstRowOfDecription

                            // Uses the severityCode found at the start of this document; a
                            // document without one throws here and ends parsing through the catch.
                            Paragraph pSeverityCode = new Paragraph(new Run("SeverityCode: " + severityEl.Value));
                            pSeverityCode.Margin = new Thickness(30, 3, 0, 3);
                            pSeverityCode.TextAlignment = TextAlignment.Left;
                            FinalStatusBrowser.Document.Blocks.Add(pSeverityCode);

                            Paragraph pDescribe = new Paragraph(new Run("Description: "));
                            pDescribe.Margin = new Thickness(30, 0, 0, 3);
                            pDescribe.TextAlignment = TextAlignment.Left;

                            Hyperlink expander2 = new Hyperlink();
                            expander2.ToolTip = "Show Errors";
                            expander2.Click += showFaildMsg_Click;
                            expander2.Tag = "msg_stat:" + msg_stat_id;
                            expander2.Foreground = (Brush)bc.ConvertFromString("#FFD54815");

                            // Same truncation as the stream branch: over 100 characters shows a
                            // prefix and a "full message" link holding the whole text.
                            if (taskUnitEl2.Value.Length > 100)
                            {

                                expander2.Inlines.Add(taskUnitEl2.Value.Substring(0, 100) + "...");
                                Hyperlink fullMessageLink = new Hyperlink();
                                fullMessageLink.Inlines.Add("full message");
                                fullMessageLink.Tag = taskUnitEl2.Value;
                                fullMessageLink.Click += ExpandClick;
                                pDescribe.Inlines.Add(expander2);
                                pDescribe.Inlines.Add(fullMessageLink);
                            }
                            else
                            {
                                expander2.Inlines.Add(taskUnitEl2.Value);
                                pDescribe.Inlines.Add(expander2);
                            }

                            if (!FinalStatusBrowser.Document.Blocks.Contains(pDescribe))
                                FinalStatusBrowser.Document.Blocks.Add(pDescribe);

                            #endregion
                            
                        }
                    }
				}

				#endregion                
			}
			catch (Exception e) { }
		}

		/// <summary>
		/// Doubles single quotes for a DataTable.Select string literal, e.g. a'b becomes a''b; null
		/// is returned as null, which string concatenation turns into an empty literal.
		/// </summary>
		private static string EscapeFilterValue(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Handler of a "full message" link: it swaps that link for a "fold message" link and
		/// replaces the truncated text of the preceding expander with the full text stored in the
		/// clicked link's Tag.
		/// </summary>
		private void ExpandClick(object sender, RoutedEventArgs e)
		{
			Hyperlink hyperlink = sender as Hyperlink;
			if (hyperlink == null) return;

			// Unsubscribes because the clicked link is removed from the paragraph below.
			hyperlink.Click -= ExpandClick;

			Paragraph text = hyperlink.Parent as Paragraph;

			if (text == null) return;

			// The expander must be the inline just before the clicked link, as
			// ParserTSRToFlowDocument adds them; it is read before the clicked link is removed.
			Hyperlink binding = hyperlink.PreviousInline as Hyperlink;

			if (binding == null) return;

			Hyperlink fold = new Hyperlink(new Run("  fold message"));
			fold.Click += CollapseClick; ;
			// The new link stores the currently shown truncated text, so CollapseClick can put it
			// back; text added to a link as a string becomes a Run, which is why FirstInline is
			// read as one.
			fold.Tag = (binding.Inlines.FirstInline as Run).Text;

			// The new link is added at the end before the old one is removed, which leaves it
			// directly after the expander.
			text.Inlines.Add(fold);

			text.Inlines.Remove(hyperlink);

			binding.Inlines.Clear();
			binding.Inlines.Add(new Run(hyperlink.Tag as string));

		}

		/// <summary>
		/// Handler of a "fold message" link and the mirror of ExpandClick: it restores the
		/// truncated text from its Tag and puts back a "full message" link that holds the full
		/// text, so the two links alternate on each click.
		/// </summary>
		private void CollapseClick(object sender, RoutedEventArgs e)
		{
			Hyperlink hyperlink = sender as Hyperlink;
			if (hyperlink == null) return;

			hyperlink.Click -= CollapseClick;

			Paragraph text = hyperlink.Parent as Paragraph;

			if (text == null) return;

			Hyperlink binding = hyperlink.PreviousInline as Hyperlink;

			if (binding == null) return;

			Hyperlink fold = new Hyperlink(new Run("  full message"));
			fold.Click += ExpandClick; ;
			// The full text currently shown by the expander is kept in the new link's Tag for the
			// next expand.
			fold.Tag = (binding.Inlines.FirstInline as Run).Text;

			text.Inlines.Add(fold);

			text.Inlines.Remove(hyperlink);

			binding.Inlines.Clear();
			binding.Inlines.Add(new Run(hyperlink.Tag as string));
		}

		/// <summary>
		/// Handler of the stream title link: a Tag such as "msg_stat:42" yields "42", which is
		/// passed to OnHighlightRequested; any other tag form raises nothing.
		/// </summary>
		private void HighlightClick(object sender, RoutedEventArgs e)
		{
			Hyperlink hyperlink = sender as Hyperlink;
			if (hyperlink == null) return;

			string[] elements = (hyperlink.Tag as string).Split(':');
			if (elements == null) return;

			string stat = "";

			if (elements.Count() > 1 && elements[0].Equals("msg_stat"))
				stat = elements[1];


			if (!string.IsNullOrEmpty(stat))
			{
				RiseOnHighlightRequested(stat);
			}
		}



		/// <summary>
		/// Raised with a message stat ID when the user asks to find that process in the tree.
		/// </summary>
		public event Action<string> OnHighlightRequested;
		public void RiseOnHighlightRequested(string msgstatid)
		{
			// Copying the delegate to a local first means an unsubscribe between the null check
			// and the call cannot make the call fail.
			Action<string> handler = OnHighlightRequested;
			if (handler != null)
				handler(msgstatid);
		}

		/// <summary>
		/// Carries the message stat ID and the detail ID; the detail ID is empty when the clicked
		/// link had none.
		/// </summary>
		public event Action<string, string> OnShowAllRequested;
		/// <summary>
		/// Raises the <see cref="OnShowAllRequested"/> event, which requests showing all messages of a message stat.
		/// </summary>
		public void RiseOnShowAllRequested(string msgstatid, string msgdetid)
		{
			Action<string, string> handler = OnShowAllRequested;
			if (handler != null)
				handler(msgstatid, msgdetid);
		}


		#endregion

		/// <summary>
		/// Carries the message stat ID and the detail ID for the failed messages view; the detail
		/// ID may be empty.
		/// </summary>
		public event Action<string, string> OnShowFailedRequested;
		/// <summary>
		/// Raises the <see cref="OnShowFailedRequested"/> event, which requests showing the failed messages of a message stat.
		/// </summary>
		public void RiseOnShowFailedRequested(string msgstatid, string msgdetid)
		{
			Action<string, string> handler = OnShowFailedRequested;
			if (handler != null)
				handler(msgstatid, msgdetid);
		}

		#region DataStorage
		/// <summary>
		/// Source of the SubTasksData and Orchestration tables read by both builders; it must be
		/// set before they run.
		/// </summary>
		public DataStorage EJMDataStorage { get; set; }

		public void SetDataStorage(DataStorage storage)
		{
			EJMDataStorage = storage;
		}

		/// <summary>
		/// Handler of the stat and detail ID links: "msg_stat:7:msg_detail:9" yields stat 7 and
		/// detail 9, while "msg_stat:7" yields stat 7 and an empty detail.
		/// </summary>
		private void showAllMsg_Click(object sender, RoutedEventArgs e)
		{
			Hyperlink hyperlink = sender as Hyperlink;
			if (hyperlink == null) return;

			string[] elements = (hyperlink.Tag as string).Split(':');
			if (elements == null) return;

			string stat = "";
			string det = "";

			if (elements.Count() > 1 && elements[0].Equals("msg_stat"))
                stat = elements[1];
            if (elements.Count() > 3 && elements[2].Equals("msg_detail"))
                det = elements[3];


            // Nothing happens without a stat ID; otherwise the storage is notified first, then
            // this control's own event is raised.
            if (!string.IsNullOrEmpty(stat))
            {   
				EJMDataStorage.RiseOnShowMessageDetailsChanged(stat, det);
                RiseOnShowAllRequested(stat, det);
            }            
        }

		/// <summary>
		/// Handler of the description links: it parses the tag like showAllMsg_Click but raises the
		/// failed-message notifications instead.
		/// </summary>
		private void showFaildMsg_Click(object sender, RoutedEventArgs e)
		{
			Hyperlink hyperlink = sender as Hyperlink;
			if (hyperlink == null) return;

			string[] elements = (hyperlink.Tag as string).Split(':');
			if (elements == null) return;

			string stat = "";
			string det = "";

			if (elements.Count() > 1 && elements[0].Equals("msg_stat"))
				stat = elements[1];
			if (elements.Count() > 3 && elements[2].Equals("msg_detail"))
				det = elements[3];


			// The orchestration link with an empty msg_stat_id stops here without raising
			// anything.
			if (!string.IsNullOrEmpty(stat))
			{
				EJMDataStorage.RiseOnShowFailedMessageDetailsChanged(stat, det);
				RiseOnShowFailedRequested(stat, det);
			}
		}
		#endregion
	}
}
