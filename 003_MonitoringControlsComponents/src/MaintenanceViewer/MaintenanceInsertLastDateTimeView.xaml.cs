/*
 * Confirmation window that asks whether to insert a last date and time, optionally for the
 * delta-based UID typed in InstanceNameBox. On OK it hands a SOAP run-task request to
 * FileManager.ExecuteCMSync under the label LastDateTime. GetRTR builds the request text fresh on
 * each call, with a new id from Utils.GenerateUID, and reads InstanceNameBox again, so the prompt
 * and the request both follow the box's current text.
 */
using SolmeNex.Core;
using SolmeNex.DataExchange;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using TaskDialogInterop;

namespace MonitoringControls.Components.MaintenanceViewer
{
    /// <summary>
    /// Interaction logic for MaintenanceInsertLastDateTimeView.xaml
    /// </summary>
    public partial class MaintenanceInsertLastDateTimeView : Window
    {
        public MaintenanceInsertLastDateTimeView()
        {
            InitializeComponent();

        }

        private void Btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // The prompt names the UID only when the box has text, which matches whether GetRTR
            // adds a DeltaBasedUID parameter.
            var result = TaskDialog.Show(new TaskDialogInterop.TaskDialogOptions
                        {
                            MainIcon = VistaTaskDialogIcon.Information,
                            Title = "Insert...",
                            Content = (String.IsNullOrEmpty(InstanceNameBox.Text) ? "Insert LastDateTime?" : "Insert LastDateTime for " + InstanceNameBox.Text + " DetlaBasedUID?"),
                            Owner = this,
                            CommonButtons = TaskDialogCommonButtons.OKCancel,
                            AllowDialogCancellation = false

                        });

            // Only OK sends the request; any other result leaves the window open.
            if (result.Result == TaskDialogSimpleResult.Ok)
            {
                FileManager fileManager = new FileManager();
                // The window closes as soon as the call returns; no result is inspected here.
                fileManager.ExecuteCMSync(GetRTR(), "LastDateTime");
                this.Close();
            }
        }

        /// <summary>
        /// Builds the envelope as plain text: header, task identifier, then the fixed task
        /// parameters StreamName, ActionType, WorkflowName and DeltaBased, plus DeltaBasedUID when
        /// InstanceNameBox has text.
        /// </summary>
        private string GetRTR()
        {
            StringBuilder sb = new StringBuilder();

            // One id per call, used as messageId and as the suffix of both correlationId and
            // businessTaskId, so all three match within a request.
            string uid = Utils.GenerateUID();

            sb.AppendLine(@"<s:Envelope xmlns:s=""http://schemas.xmlsoap.org/soap/envelope/"">");
            sb.AppendLine(@"<s:Body xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">");
            sb.AppendLine(@"<runTaskRequest xmlns=""http://www.eagleinvsys.com/2011/wsdl/WelriLor-2-0"">");
            sb.Append(@"<WelriLor xmlns=""http://www.eagleinvsys.com/2011/WelriLor-2-0"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xsi:SchemaLocation=""http://www.eagleinvsys.com/2011/WelriLor-2-0 welrilor-main-2-0.xsd"" welrilorVersion=""2-0"" welrilorType=""RunTaskRequest"" xsi:type=""RunTaskRequest"">");
            sb.AppendLine(@"<header>");
            sb.AppendLine(@"<messageId>" + uid + @"</messageId>");
            // sentBy ends with the name returned by ZenraRel.GetUser(null).
            sb.AppendLine(@"<sentBy>http://www.client.com/" + ZenraRel.GetUser(null) + @"</sentBy>");
            sb.AppendLine(@"<sendTo>http://www.eagleinvsys.com/welrilor-2-0_default_cm_control_message</sendTo>");
            sb.AppendLine(@"<replyTo>http://www.client.com/Eagle Control Messages</replyTo>");
            // 'T' is copied literally and zz writes the signed hour offset, so a local offset of
            // plus two hours produces a stamp ending in '+02:00'. The minutes of the offset are
            // always written as 00.
            sb.AppendLine(@"<creationTimestamp>" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszz:00") + @"</creationTimestamp>");
            sb.AppendLine(@"</header>");
            // From here on Append adds no newlines, so the task part of the body forms one long
            // line; the XML does not depend on line breaks.
            sb.Append(@"     <taskIdentifier>");
            sb.Append(@"         <correlationId>INSERT_LASTDATETIME_" + uid + @"</correlationId>");
            sb.Append(@"         <businessTaskId>INSERT_LASTDATETIME_" + uid + @"</businessTaskId>");
            sb.Append(@"     </taskIdentifier>");
            sb.Append(@"     <taskTypeEnum>NEW</taskTypeEnum>");
            sb.Append(@"     <taskParameters>");
            sb.Append(@"        <taskParameter>");
            sb.Append(@"             <name>StreamName</name>");
            sb.Append(@"             <dataType>S</dataType>");
            sb.Append(@"             <value>welrilor-2-0_default_cm_execwkfl</value>");
            sb.Append(@"         </taskParameter>");
            sb.Append(@"         <taskParameter>");
            sb.Append(@"             <name>ActionType</name>");
            sb.Append(@"             <dataType>S</dataType>");
            sb.Append(@"             <value>EXECUTE</value>");
            sb.Append(@"         </taskParameter>");
            sb.Append(@"         <taskParameter>");
            sb.Append(@"             <name>WorkflowName</name>");
            sb.Append(@"             <dataType>S</dataType>");
            sb.Append(@"             <value>eagle_wrf_generic_extract</value>");
            sb.Append(@"         </taskParameter>");
            sb.Append(@"         <taskParameter>");
            sb.Append(@"             <name>DeltaBased</name>");
            sb.Append(@"             <dataType>S</dataType>");
            sb.Append(@"             <value>Y</value>");
            sb.Append(@"         </taskParameter>	");
            // Same emptiness test as the prompt, so the dialog text and the request agree on
            // whether a UID is sent.
            if (!string.IsNullOrEmpty(InstanceNameBox.Text))
            {
                sb.Append(@"         <taskParameter>");
                sb.Append(@"             <name>DeltaBasedUID</name>");
                sb.Append(@"             <dataType>S</dataType>");
                sb.Append(@"             <value>" + InstanceNameBox.Text + @"</value>");
                sb.Append(@"         </taskParameter>	");
            }
            sb.Append(@"     </taskParameters>");
            sb.Append(@" </WelriLor>");
            sb.AppendLine(@"</runTaskRequest>");
            sb.AppendLine(@"</s:Body>");
            sb.AppendLine(@"</s:Envelope>");
            return sb.ToString();
        }
    }
}
