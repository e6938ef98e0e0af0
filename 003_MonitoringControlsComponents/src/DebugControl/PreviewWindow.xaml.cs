/*
 * Hosts a text preview in one of two modes chosen at construction. Mode 1 shows the given text and
 * can toggle it to a pipe-split layout. Mode 2 builds an indented XML cancel request for a
 * workflow named by a file path. In mode 2 the buttons can rebuild the request with a fresh ID, or
 * pass the displayed text to ExistingI2IWorkflowsControl.SendTaskRequest and close the popup. The
 * workflowName, isIndent and rawData fields carry state from construction to the click handlers.
 */
using CodeBoxControl;
using SolmeNex.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace MonitoringControls.Components.DebugControl
{
	/// <summary>
	/// Interaction logic for PreviewWindow.xaml
	/// </summary>
	public partial class PreviewWindow : UserControl
	{
		/// <summary>
		/// Set only in mode 2 and read by GenerateListCancel and sendRequest_Click; in mode 1 it
		/// stays empty.
		/// </summary>
		private string workflowName = "";
		private bool isIndent = false;
		/// <summary>
		/// Holds the text from before the split view was shown, so the second toggle click can
		/// restore it.
		/// </summary>
		private string rawData = "";
		public PreviewWindow()
		{
			InitializeComponent();
			InitializeUI();
		}
		public PreviewWindow(string str, int mode)
		{
			InitializeComponent();
			InitializeUI(str, mode);
		}

		private void InitializeUI(string str = "", int mode = 1)
		{
			// Null or empty input leaves the box blank with no mode buttons, which is all the
			// parameterless constructor produces.
			if (string.IsNullOrEmpty(str)) return;

			switch (mode)
			{
				case 1:
					previewText1.Text = str;
					makeIndent.Visibility = Visibility.Visible;
					break;
				case 2:
					// For example, a path ending in Nightly.xml gives the workflow name "Nightly".
					workflowName = Path.GetFileNameWithoutExtension(str);
					generateButton.Visibility = Visibility.Visible;
					SendButton.Visibility = Visibility.Visible;
					setData();
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Each call makes a new UID and timestamp and replaces the box contents, discarding any
		/// user edits.
		/// </summary>
		private void setData()
		{
			previewText1.Text = MakeXMLFormatting(GenerateListCancel());
		}

		private string GenerateListCancel()
		{
			string _msgId = Utils.GenerateUID();
			// zz writes the signed offset hours and ":00" is literal, so a +3 hour offset ends the
			// timestamp with "+03:00".
			string _timestamp = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszz:00");
			StringBuilder bufferBuilder = new StringBuilder();

			bufferBuilder.Append(@"<WelriLor welrilorVersion=""2-0"" welrilorType=""RunTaskRequest"" xsi:schemaLocation=""http://www.eagleinvsys.com/2011/WelriLor-2-0 welrilor-main-2-0.xsd"" xsi:type=""RunTaskRequest"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns=""http://www.eagleinvsys.com/2011/WelriLor-2-0"">");

			bufferBuilder.Append(@"<header><messageId>");
			bufferBuilder.Append(_msgId);
			bufferBuilder.Append(@"</messageId><sentBy>http://www.eagleinvsys.com/</sentBy><sendTo>http://www.eagleinvsys.com/welrilor-2-0_default_cm_control_message</sendTo><creationTimestamp>");
			bufferBuilder.Append(_timestamp);
			bufferBuilder.Append(@"</creationTimestamp></header>");

			bufferBuilder.Append(@"<taskIdentifier><correlationId correlationIdScheme=""correlationIdScheme"">");
			// The same generated ID serves as both messageId and correlationId.
			bufferBuilder.Append(_msgId);
			bufferBuilder.Append(@"</correlationId><businessTaskId correlationIdScheme=""businessTaskIdScheme"">CANCEL_");
			// The name and timestamp are upper-cased, so "Nightly" yields "CANCEL_NIGHTLY"
			// followed by the date digits, T, time digits, offset hours and "00".
			bufferBuilder.Append((workflowName + DateTime.Now.ToString("yyyyMMddTHHmmsszz00")).ToUpper());
			bufferBuilder.Append(@"</businessTaskId></taskIdentifier>");

			bufferBuilder.Append(@"<synchronousExecution>yes</synchronousExecution>");

			bufferBuilder.Append(@"<taskParameters>");

			bufferBuilder.Append(@"<taskParameter><name>ActionType</name><dataType>S</dataType><value>CANCEL</value></taskParameter>");
			bufferBuilder.Append(@"<taskParameter><name>StreamName</name><dataType>S</dataType><value>welrilor-2-0_default_cm_execwkfl</value></taskParameter>");
			bufferBuilder.Append(@"<taskParameter><name>CancelWorkflowName</name><dataType>S</dataType><value>");
			bufferBuilder.Append(workflowName);
			bufferBuilder.Append(@"</value></taskParameter>");
			bufferBuilder.Append(@"<taskParameter><name>CancelEvents</name><dataType>S</dataType><value>1</value></taskParameter>");

			bufferBuilder.Append(@"</taskParameters>");

			bufferBuilder.Append(@"</WelriLor>");

			return bufferBuilder.ToString();
		}

		private void button_Click(object sender, RoutedEventArgs e)
		{
			PopupGlobalChildWindow.Close(Window.GetWindow(this) as IWindowCanPopupGlobalChildWindow);
		}

		private void generateNewUID_Click(object sender, RoutedEventArgs e)
		{
			setData();
		}

		private void sendRequest_Click(object sender, RoutedEventArgs e)
		{
			// Sends whatever the box holds now, so manual edits to the generated XML are included.
			ExistingI2IWorkflowsControl.SendTaskRequest(previewText1.Text, workflowName);
			PopupGlobalChildWindow.Close(Window.GetWindow(this) as IWindowCanPopupGlobalChildWindow);
		}

		private void makeIndent_Click(object sender, RoutedEventArgs e)
		{
			// The first click saves the raw text and shows the split layout; the next click
			// restores the saved text, so edits made in the split view are dropped.
			if (!isIndent)
			{
				rawData = previewText1.Text;
				previewText1.Text = MakeNoXMLFormatting(previewText1.Text);
				isIndent = true;
				makeIndent.Content = "Raw";
			}
			else
			{
				previewText1.Text = rawData;
				isIndent = false;
				makeIndent.Content = "Indent";
			}
		}

		/// <summary>
		/// Lays out pipe-delimited text as key|value pairs, one per line, with a blank line after
		/// each input line; "A|1|B|2" becomes "A|1", "B|2" and then an empty line.
		/// </summary>
		private string MakeNoXMLFormatting(string str)
		{
			char tab = '\t';
			string rs = "";
			string[] row = str.Replace("\r", "").Split('\n');

			foreach (string line in row)
			{
				string _line = "";
				if (!string.IsNullOrEmpty(line))
				{
					List<string> splitedStr = line.Split('|').ToList();
					// Even indexes are keys and the next item is their value; an odd count gives
					// the last key an empty value, and pairs with an empty key are skipped.
					for (int i = 0; i <= splitedStr.Count - 1; i += 2)
					{
						if (!string.IsNullOrEmpty(splitedStr[i]))
						{
							string nextPart = i + 1 < splitedStr.Count ? splitedStr[i + 1] : "";
							// Such values are split on '!' and each piece goes on its own
							// tab-indented line ending in '!'.
							if (nextPart.Contains("taskParameterName"))
							{
								_line = _line + splitedStr[i] + "|\n";
								string[] splitedLine = nextPart.Split('!');
								foreach (string sl in splitedLine)
								{
									_line = _line + tab + sl + "!\n";
								}
							}
							else
							{
								_line = _line + splitedStr[i] + "|" + nextPart + "\n";
							}
						}
					}
				}

				rs = rs + _line + "\n";
			}

			return rs;
		}

		private string MakeXMLFormatting(string xml)
		{
			if (!string.IsNullOrEmpty(xml))
			{
				StringBuilder bufferBuilder = new StringBuilder();

				try
				{
					XDocument doc = XDocument.Parse(xml);

					XmlWriterSettings settings = new XmlWriterSettings()
					{
						OmitXmlDeclaration = true,
						Indent = true,
						NewLineOnAttributes = false
					};

					using (XmlWriter writer = XmlWriter.Create(bufferBuilder, settings))
					{
						doc.Save(writer);
						writer.Close();
					}

					return bufferBuilder.ToString();
				}
				catch
				{
					try
					{
						if (!xml.StartsWith("<"))
						{
							return xml;
						}
						else
						{
							// Wrapping the text in a temporary root lets fragments with several
							// top-level elements parse.
							XDocument doc = XDocument.Parse("<re1>" + xml + "</re1>");

							XmlWriterSettings settings = new XmlWriterSettings()
							{
								OmitXmlDeclaration = true,
								Indent = true,
								NewLineOnAttributes = false
							};

							using (XmlWriter writer = XmlWriter.Create(bufferBuilder, settings))
							{
								doc.Save(writer);
								writer.Close();
							}

							// With the default CRLF newline and two-space indent, the output
							// starts with "<re1>", CRLF and two spaces (9 chars) and ends with
							// CRLF and "</re1>" (8 chars), so 9 and 17 strip the wrapper.
							return bufferBuilder.ToString().Substring(9, bufferBuilder.Length - 17);
						}
					}
					catch
					{
						return xml;
					}
				}
			}
			else return xml;
		}
	}
}
