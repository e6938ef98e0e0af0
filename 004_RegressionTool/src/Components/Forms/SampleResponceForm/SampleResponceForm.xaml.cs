/*
 * Shows a sample request and its response, lets the user send the request, and lets the user save
 * either side to an XML file. Each view model keeps the request text (RTR) and the response in its
 * own SampleResponseTemplate, re-raises that model's change notifications, and builds the request
 * once in its constructor. Sending either stamps fresh identifiers into an XML request or issues a
 * GET for a REST path, then sets WaitForResponse. GetResponse is handed to WSWelriLor as the
 * callback; it clears that flag and fills Response. The EBS model always builds an XML request,
 * while the extract model picks between a REST query and a SOAP or control-message request by
 * service type and request index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using SolmeNex.DataExchange;
using System.Xml.Linq;
using RegressionTool.Commands;
using RegressionTool.Components.Helpers;
using RegressionTool.Editors.DISTestCase;
using RegressionTool.Editors.TestCaseTemplates.EBS_Holdings;
using System.IO;
using SolmeNex.Core;
using Microsoft.Win32;
namespace RegressionTool.Components.Forms.SampleResponceForm
{
    /// <summary>
    /// Interaction logic for SampleResponseView.xaml
    /// </summary>
    public partial class SampleResponseView : UserControl
    {
        /// <summary>
        /// DataContext is set before InitializeComponent, so the bindings created while the XAML
        /// loads resolve against the given view model. The two constructors differ only in the view
        /// model type.
        /// </summary>
        public SampleResponseView(SampleResponseEBSTemplate_VM viewModel)
        {
            this.DataContext = viewModel;
            InitializeComponent();
        }
        public SampleResponseView(SampleResponseExtractTemplate_VM viewModel)
        {
            this.DataContext = viewModel;
            InitializeComponent();
        }
    }
    /// <summary>
    /// SampleResponseEBSTemplate_VM - View Model of SampleResponsetEBSTemplate
    /// </summary>
    public class SampleResponseEBSTemplate_VM : NotifyPropertyChangedHelper
    {
        /// <summary>
        /// Holds RTR and Response. The properties below read and write it directly, and the
        /// constructor re-raises its change events from this view model.
        /// </summary>
        public SampleResponseTemplate Model { get; }
        public string RTR
        {
            get { return Model.RTR; }
            set { Model.RTR = value; }
        }
        public string Response
        {
            get { return Model.Response; }
            set { Model.Response = value; }
        }
        /// <summary>
        /// True only after a non-negative answer, and cleared at the start of each send.
        /// </summary>
        public bool IsSuccessResponse {
            get { return _IsSuccessResponse; }
            set { _IsSuccessResponse = value; NotifyPropertyChanged("IsSuccessResponse"); }
        }
        private bool _IsSuccessResponse = false;
        /// <summary>
        /// Set while a request is outstanding, and cleared by GetResponse when the answer arrives.
        /// </summary>
        public bool WaitForResponse
        {
            get { return _WaitForResponse; }
            set { _WaitForResponse = value; NotifyPropertyChanged("WaitForResponse"); }
        }
        private bool _WaitForResponse = false;
        /// <summary>
        /// The constructor replaces this initial dictionary with the caller's dictionary.
        /// </summary>
        private Dictionary<string, string> parameters = new Dictionary<string, string>();
        private RegressionTool.Commands.SimpleCommand _SendExtractRequestCommand;
        public RegressionTool.Commands.SimpleCommand SendExtractRequestCommand
        {
            get
            {
                // Created on first access and cached, so every binding gets the same command
                // instance.
                return _SendExtractRequestCommand ??
                    (_SendExtractRequestCommand = new RegressionTool.Commands.SimpleCommand((obj) => { SendExtractRequest(); }));
            }
        }
        private SimpleCommand _SaveExtractFileCommand;
        public SimpleCommand SaveExtractFileCommand
        {
            get
            {
                return _SaveExtractFileCommand ??
                    (_SaveExtractFileCommand = new SimpleCommand((obj) => { SaveExtractFile(); }));
            }
        }
        /// <summary>
        /// Uses RelayCommand rather than SimpleCommand, but is created lazily and cached in the
        /// same way.
        /// </summary>
        private RelayCommand _SaveRTRFileCommand;
        public RelayCommand SaveRTRFileCommand
        {
            get
            {
                return _SaveRTRFileCommand ??
                    (_SaveRTRFileCommand = new RelayCommand((obj) => { SaveRTRFile(); }));
            }
        }
        /// <summary>
        /// Convenience form that supplies a fresh, empty SampleResponseTemplate.
        /// </summary>
        public SampleResponseEBSTemplate_VM(string EBSInterface, Dictionary<string, string> parameters, RegressionTool.Editors.TestCaseTemplates.EBS_Holdings.OutputFormat outputFormat)
            : this(EBSInterface, parameters, outputFormat, new SampleResponseTemplate()) { }
        private string _FileName;
        private RegressionTool.Editors.TestCaseTemplates.EBS_Holdings.OutputFormat OutputFormat;

        public SampleResponseEBSTemplate_VM(string EBSSInterface, Dictionary<string, string> parameters, RegressionTool.Editors.TestCaseTemplates.EBS_Holdings.OutputFormat outputFormat, SampleResponseTemplate model)
        {
            Model = model;
            // The caller's dictionary is stored by reference, not copied. The OutputFormat,
            // FeedType and ActionType entries written next therefore also appear in it, and later
            // changes made by the caller reach GenerateRTR.
            this.parameters = parameters;
            this.parameters["OutputFormat"] = outputFormat.ToString();
            this.parameters["FeedType"] = EBSSInterface;
            this.parameters["ActionType"] = "EBS";
            // Re-raising under the same property name lets a view bound to this view model's RTR
            // or Response update when the model changes, including the RTR assignment made in
            // GenerateRTR just below.
            Model.PropertyChanged += (s, e) => { NotifyPropertyChanged(e.PropertyName); };
            // Builds the request straight away, so RTR and _FileName are filled as soon as the
            // object exists.
            GenerateRTR();
        }
        public void GenerateRTR()
        {
            string FileName;
            // This value is passed as the first argument of the request builder.
            // SendExtractRequest passes the same value when it rebuilds an empty RTR.
            string serviceURL = "http://www.elderen.com/eagle_default_ruleservice";

            Dictionary<String, String> filters = new Dictionary<string, string>();
            foreach (KeyValuePair<String, String> par in parameters)
            {
                // Null and empty values are skipped, so those keys never reach the request as
                // filters.
                if (!String.IsNullOrEmpty(par.Value))
                {
                    // Decodes the five XML entities first, then re-escapes &, > and <. This way
                    // values already escaped are not escaped twice: "A&amp;B" becomes "A&B", then
                    // "A&amp;B" again, and "x<y" becomes "x&lt;y". Quotes and apostrophes stay
                    // unescaped. The "&amp;" decode must run last among the decodes, and the "&"
                    // encode must run before the others, or the result gets double-escaped.
                    System.Text.StringBuilder sb = new System.Text.StringBuilder(par.Value);
                    sb.Replace("&gt;", ">");
                    sb.Replace("&lt;", "<");
                    sb.Replace("&quot;", "\"");
                    sb.Replace("&apos;", "'");
                    sb.Replace("&amp;", "&");
                    sb.Replace("&", "&amp;");
                    sb.Replace(">", "&gt;");
                    sb.Replace("<", "&lt;");
                    filters[par.Key] = sb.ToString();
                }
            }

            // The builder returns the request text and, through FileName, an identifier. That
            // identifier is kept in _FileName as the default name for both save dialogs.
            string rtr = WSWelriLor.GenerateWelriLorRequestText(serviceURL, filters, out FileName);
            // Parsing and re-serialising with XDocument indents the text for display. Malformed
            // output throws XmlException here, which also escapes the constructor.
            RTR = XDocument.Parse(rtr).ToString();
            _FileName = FileName;
        }
        public void SendExtractRequest()
        {
            try
            {
                // Resetting both first means a pending or failed send never shows the previous
                // answer as successful.
                Response = string.Empty;
                IsSuccessResponse = false;

                // A new identifier is created for each send and stamped into the request below, so
                // repeated sends do not reuse ids.
                string FileName = Utils.GetRandomId(6);
                const string ExtractServiceNamespace = "http://www.elderen.com/eagle_default_ruleservice";

                XDocument RTRDoc;

                // Rebuilds from the raw parameters, without the escaping done in GenerateRTR. The
                // out argument then overwrites the random FileName, so this branch stamps the
                // builder's identifier instead.
                if (string.IsNullOrEmpty(RTR))
                {
                    string rtr = WSWelriLor.GenerateWelriLorRequestText(ExtractServiceNamespace, parameters, out FileName);
                    RTR = XDocument.Parse(rtr).ToString();
                }

                RTRDoc = XDocument.Parse(RTR);
                // For each of messageId, correlationId and businessTaskId, only the first element
                // in that namespace is changed, and all three get the same value. A request
                // lacking one of them is sent with that element absent.
                foreach (var element in RTRDoc.Descendants("{http://www.elderen.com/2011/WelriLor-2-0}messageId"))
                {
                    element.Value = FileName;
                    break;
                }

                foreach (var element in RTRDoc.Descendants("{http://www.elderen.com/2011/WelriLor-2-0}correlationId"))
                {
                    element.Value = FileName;
                    break;
                }

                foreach (var element in RTRDoc.Descendants("{http://www.elderen.com/2011/WelriLor-2-0}businessTaskId"))
                {
                    element.Value = FileName;
                    break;
                }

                // Writing back to RTR shows the stamped ids in the view and makes SaveRTRFile
                // write them too.
                RTR = RTRDoc.ToString();
                _FileName = FileName;
                // Set before the asynchronous call, because GetResponse clears it once the answer
                // arrives.
                WaitForResponse = true;
                WSWelriLor.WSRequestAsync(GetResponse, 60000, string.Empty, RTR, "string", false, "/WelriLorWebService30", "", true);
            }
            catch (Exception ex)
            {
                // Any failure, such as an RTR that does not parse, is reported in a dialog instead
                // of propagating out of the command.
                DialogService.ReportException("Failed to send extract request", ex);
            }
        }
        public void SaveExtractFile()
        {
            Microsoft.Win32.SaveFileDialog Dialog = new Microsoft.Win32.SaveFileDialog();
            Dialog.Title = "Save to File";
            // Falls back to "Unnamed" when no request identifier exists yet. The .xml extension is
            // always appended here.
            Dialog.FileName = (string.IsNullOrEmpty(_FileName) ? "Unnamed" : _FileName) + ".xml";
            Dialog.CheckPathExists = true;
            Dialog.Filter = "XML Files (*.xml)|*.xml|All Files (*.*)|*.*";
            // ShowDialog returns a nullable bool, so comparing with true treats cancel and a null
            // result alike and writes nothing.
            if (Dialog.ShowDialog(SolmeNex.Core.Utils.ActiveWindow) == true)
            {
                // Overwrites an existing file of that name. Response is written as it stands,
                // including an "Error: " text after a failed send.
                File.WriteAllText(Dialog.FileName, Response);
            }
        }
        private void SaveRTRFile()
        {
            Microsoft.Win32.SaveFileDialog Dialog = new Microsoft.Win32.SaveFileDialog();
            Dialog.Title = "Save Extract File";
            // Example: id A1b2C3 gives A1b2C3.xml, while a name already ending in .xml is kept as
            // it is.
            Dialog.FileName = _FileName.EndsWith(".xml") ? _FileName : _FileName + ".xml";
            Dialog.CheckPathExists = true;
            Dialog.Filter = "XML Files (*.xml)|*.xml|All Files (*.*)|*.*";
            if (Dialog.ShowDialog(SolmeNex.Core.Utils.ActiveWindow) == true)
            {
                File.WriteAllText(Dialog.FileName, RTR);
            }
        }
        /// <summary>
        /// Callback for WSWelriLor requests. Only the answer object is read; the response string
        /// argument is not used.
        /// </summary>
        private void GetResponse(WSWelriLorAnsw answer, String response)
        {
            // Cleared before anything else, so the busy state ends for both outcomes.
            WaitForResponse = false;
            if (answer.isNegative)
            {
                // A non-empty status other than FAILED is shown in place of the message. Example:
                // status FAILED with message "bad filter" gives "Error: bad filter", while status
                // TIMEOUT gives "Error: TIMEOUT".
                Response = "Error: " + (string.IsNullOrEmpty(answer.status) ? answer.message :
                            ((answer.status == "FAILED") ? answer.message : answer.status));
            }
            else
            {
                IsSuccessResponse = true;
                Response = answer.message;
            }
        }
    }
    /// <summary>
    /// SampleResponseExtractTemplate_VM - View Model of SampleResponsetExtractTemplate
    /// </summary>
    public class SampleResponseExtractTemplate_VM : NotifyPropertyChangedHelper
    {
        /// <summary>
        /// Same model arrangement as the EBS view model. Here RTR holds either XML or, in REST
        /// mode, a relative URL.
        /// </summary>
        public SampleResponseTemplate Model { get; }
        public string RTR
        {
            get { return Model.RTR; }
            set { Model.RTR = value; }
        }
        public string Response
        {
            get { return Model.Response; }
            set { Model.Response = value; }
        }
        public bool IsSuccessResponse
        {
            get { return _IsSuccessResponse; }
            set { _IsSuccessResponse = value; NotifyPropertyChanged("IsSuccessResponse"); }
        }
        private bool _IsSuccessResponse = false;
        public bool WaitForResponse
        {
            get { return _WaitForResponse; }
            set { _WaitForResponse = value; NotifyPropertyChanged("WaitForResponse"); }
        }
        private bool _WaitForResponse = false;


        /// <summary>
        /// Resource path found in the Swagger description for the feed type. It is null when the
        /// lookup fails, which leaves the REST path as the fixed prefix alone.
        /// </summary>
        private string RestResource;
        private int requestTypeIndex;
        private ServiceType serviceType;
        Dictionary<string, string> _ExtractParameters = new Dictionary<string, string>();

        private SimpleCommand _SendExtractRequestCommand;

        /// <summary>
        /// Read from the global toolbar settings on every access, so a later change there is picked
        /// up.
        /// </summary>
        private RegressionTool.Components.Helpers.Swagger _Swagger => GlobalConfigs.toolbarInfo.Swagger;

        public SimpleCommand SendExtractRequestCommand
        {
            get
            {
                return _SendExtractRequestCommand ??
                    (_SendExtractRequestCommand = new SimpleCommand((obj) => { SendExtractRequest(); }));
            }
        }
        private SimpleCommand _SaveExtractFileCommand;
        public SimpleCommand SaveExtractFileCommand
        {
            get
            {
                return _SaveExtractFileCommand ??
                    (_SaveExtractFileCommand = new SimpleCommand((obj) => { SaveExtractFile(); }));
            }
        }
        private RelayCommand _SaveRTRFileCommand;
        public RelayCommand SaveRTRFileCommand
        {
            get
            {
                return _SaveRTRFileCommand ??
                    (_SaveRTRFileCommand = new RelayCommand((obj) => { SaveRTRFile(); }));
            }
        }
        /// <summary>
        /// Convenience form that supplies a fresh, empty SampleResponseTemplate.
        /// </summary>
        public SampleResponseExtractTemplate_VM(Dictionary<string, string> parameters, ServiceType serviceType, int requestTypeIndex, OutputFormat outputFormat)
            : this(new SampleResponseTemplate(), parameters, serviceType, requestTypeIndex, outputFormat) { }
        private string _FileName;
        private string _FeedType;

        public SampleResponseExtractTemplate_VM(SampleResponseTemplate model, Dictionary<string, string> parameters, ServiceType serviceType, int requestTypeIndex, OutputFormat outputFormat)
        {
            Model = model;
            Model.PropertyChanged += (s, e) => { NotifyPropertyChanged(e.PropertyName); };
            this.serviceType = serviceType;
            this.requestTypeIndex = requestTypeIndex;

            // Works on a private copy, so the per-mode edits below leave the caller's dictionary
            // unchanged.
            _ExtractParameters = new Dictionary<string, string>(parameters);
            // REST mode means the extract service with request index 1. The same test is repeated
            // in GenerateRequest, SendExtractRequest and SaveRTRFile, and all four must agree.
            if (serviceType == ServiceType.ExtractService && requestTypeIndex == 1)
            {
                // extract REST service request
                var feedType = _ExtractParameters["FeedType"];
                // The FeedType lookup above throws KeyNotFoundException when the key is absent.
                // The value is kept in _FeedType so SaveRTRFile can restore it for the SOAP form.
                _FeedType = feedType;
                // These keys are control values rather than query filters, so they are removed
                // before the query is built. OutputFormat is added back below in lowercase.
                _ExtractParameters.Remove("FeedType");
                _ExtractParameters.Remove("ActionType");
                _ExtractParameters.Remove("StreamName");
                _ExtractParameters.Remove("OutputFormat");

                RestResource = null;
                // The assignment inside the condition stores the lookup result. An empty feed type
                // skips the lookup and leaves RestResource null.
                if (string.IsNullOrEmpty(feedType) || ((RestResource = this._Swagger.GetRESTResourceForFeedType(feedType)) == null))
                {
                    // This is only a warning: construction continues, and the request is built
                    // without a resource path.
                    DialogService.ReportWarning($"Unable to find REST resource in swagger for feed type '{feedType}'");
                }

                // REST expects lowercase format names, while SOAP uses "JSON" or "WelriLor".
                _ExtractParameters["OutputFormat"] = outputFormat == OutputFormat.EagleJSON ? "json" : "welrilor";
            }
            else
            {
                // extract SOAP or EMQ control message request
                _ExtractParameters["ActionType"] = "EXTRACT";
                // The stream name depends only on the service type. Every other service type
                // reaches this branch as a control message.
                _ExtractParameters["StreamName"] = serviceType == ServiceType.ExtractService ? "welrilor-2-0_default_out_extract_service" : "welrilor-2-0_default_out_q";
                // For control-message requests, the caller's OutputFormat entry, if present, is
                // kept unchanged.
                if (serviceType == ServiceType.ExtractService)
                {
                    _ExtractParameters["OutputFormat"] = outputFormat == OutputFormat.EagleJSON ? "JSON" : "WelriLor";
                }
            }

            GenerateRequest();
        }

        public void GenerateRequest()
        {
            if (serviceType == ServiceType.ExtractService && requestTypeIndex == 1)
            {
                // extract REST service request
                RTR = GenerateRestRequest();
            }
            else
            {
                // extract SOAP service request,
                // SOAP and EMQ control message request
                RTR = GenerateSoapRequest(false, out string FileName);
                // Only the SOAP branch sets _FileName. In REST mode it stays null until
                // SaveRTRFile assigns one.
                _FileName = FileName;
            }
        }

        private string GenerateRestRequest()
        {
            // Keys are joined without escaping, null values become empty, and order follows the
            // dictionary's enumeration. Example: RestResource /holdings with {Entity: "A B"} gives
            // /eagle/v2/holdings?Entity=A%20B.
            string filters = string.Join("&", _ExtractParameters.Select(filter => filter.Key + "=" + Uri.EscapeDataString(filter.Value ?? string.Empty)));
            // Each value is escaped on its own, so & and = inside a value cannot split the query.
            // EscapeUriString is applied to the path only.
            return Uri.EscapeUriString($"{"/eagle/v2"}{RestResource}") + "?" + filters;
        }

        /// <summary>
        /// forRest builds the SOAP counterpart of a REST request: OutputFormat is dropped, and
        /// FeedType, which the constructor removed, is put back from _FeedType.
        /// </summary>
        private string GenerateSoapRequest(bool forRest, out string guid)
        {
            string ns = "http://www.elderen.com/" + (serviceType == ServiceType.ExtractService ? "welrilor-2-0_default_out_extract_service" : "welrilor-2-0_default_cm_control_message");

            // Copied so the forRest edits never touch _ExtractParameters, and the REST query stays
            // as built.
            var reqProps = new Dictionary<string, string>(_ExtractParameters);
            if (forRest)
            {
                reqProps.Remove("OutputFormat");
                reqProps["FeedType"] = _FeedType;
            }

            Dictionary<String, String> filters = new Dictionary<string, string>();
            foreach (KeyValuePair<String, String> par in reqProps)
            {
                // Null or empty values are skipped. The rest go through the same
                // decode-then-escape steps as GenerateRTR.
                if (!String.IsNullOrEmpty(par.Value))
                {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder(par.Value);
                    sb.Replace("&gt;", ">");
                    sb.Replace("&lt;", "<");
                    sb.Replace("&quot;", "\"");
                    sb.Replace("&apos;", "'");
                    sb.Replace("&amp;", "&");
                    sb.Replace("&", "&amp;");
                    sb.Replace(">", "&gt;");
                    sb.Replace("<", "&lt;");
                    filters[par.Key] = sb.ToString();
                }
            }
            string rtr = WSWelriLor.GenerateWelriLorRequestText(ns, filters, out guid);
            // Re-serialising indents the XML for display, and throws XmlException if the builder's
            // text is malformed.
            var doc = XDocument.Parse(rtr);
            return doc.ToString();
        }

        public void SendExtractRequest()
        {
            try
            {
                // Same reset as the EBS view model, applied before either kind of send.
                IsSuccessResponse = false;
                Response = string.Empty;
                if (serviceType == ServiceType.ExtractService && requestTypeIndex == 1)
                {
                    // extract REST service request
                    this.WaitForResponse = true;
                    // RTR holds only the path and query here, so protocol, host and credentials
                    // are taken from ZenraRel at send time.
                    WSWelriLor.WSSendRequestAsync(GetResponse, $"{ZenraRel.GetProtocol()}://{ZenraRel.GetHost()}{RTR}", "GET", null, 60000, ZenraRel.GetUser(), ZenraRel.GetPwd(), null);
                }
                else
                {
                    // Generate unique Id for the request.
                    String FileName = Utils.GetRandomId(6);

                    string serviceURL = "http://www.elderen.com/" + (serviceType == ServiceType.ExtractService ?
                                                                                "welrilor-2-0_default_out_extract_service" : 
                                                                                "welrilor-2-0_default_cm_control_message");
                    // Identifiers are stamped as in the EBS view model: the first messageId,
                    // correlationId and businessTaskId each get the new id.
                    var rtr = XDocument.Parse(RTR);

                    // extract SOAP service request,
                    // SOAP and EMQ control message request
                    foreach (var element in rtr.Descendants("{http://www.elderen.com/2011/WelriLor-2-0}messageId"))
                    {
                        element.Value = FileName;
                        break;
                    }

                    foreach (var element in rtr.Descendants("{http://www.elderen.com/2011/WelriLor-2-0}correlationId"))
                    {
                        element.Value = FileName;
                        break;
                    }

                    foreach (var element in rtr.Descendants("{http://www.elderen.com/2011/WelriLor-2-0}businessTaskId"))
                    {
                        element.Value = FileName;
                        break;
                    }

                    RTR = rtr.ToString();
                    _FileName = FileName;
                    this.WaitForResponse = true;
                    // The endpoint path depends on the service type, in step with the namespace
                    // chosen in GenerateSoapRequest.
                    WSWelriLor.WSRequestAsync(GetResponse, 60000, string.Empty, RTR, "string", false, serviceType == ServiceType.ExtractService ?
                                                                                                                                "/WelriLorWebService30" :
                                                                                                                                "/WelriLorWebService20", "", false);
                }
            }
            catch (Exception ex)
            {
                // Failures while parsing or sending are reported in a dialog rather than thrown
                // from the command.
                DialogService.ReportException("Failed to send extract request", ex);
            }
        }
        public void SaveExtractFile()
        {
            Microsoft.Win32.SaveFileDialog Dialog = new Microsoft.Win32.SaveFileDialog();
            Dialog.Title = "Save Extract File";
            // Unlike the EBS version, a name already ending in .xml is not extended, and a null or
            // empty name gives Unnamed.xml.
            Dialog.FileName = string.IsNullOrEmpty(_FileName) ? "Unnamed.xml" : (_FileName.EndsWith(".xml") ? _FileName : _FileName + ".xml");
            Dialog.CheckPathExists = true;
            Dialog.Filter = "XML Files (*.xml)|*.xml|All Files (*.*)|*.*";
            if (Dialog.ShowDialog(SolmeNex.Core.Utils.ActiveWindow) == true)
            {
                File.WriteAllText(Dialog.FileName, Response);
            }
        }
        private void SaveRTRFile()
        {
            string rtr;
            if (serviceType == ServiceType.ExtractService && requestTypeIndex == 1)
            {
                // In REST mode RTR is a URL, so a SOAP form of the same request is built for
                // saving. Its new identifier becomes _FileName, which the dialog then offers as
                // the default name.
                rtr = GenerateSoapRequest(true, out string reqId);
                _FileName = reqId;
            }
            else
            {
                // Otherwise the displayed request is saved as it is, including any ids stamped by
                // the last send.
                rtr = RTR;
            }

            Microsoft.Win32.SaveFileDialog Dialog = new Microsoft.Win32.SaveFileDialog();
            Dialog.Title = "Save Extract File";
            Dialog.FileName = _FileName.EndsWith(".xml") ? _FileName : _FileName + ".xml";
            Dialog.CheckPathExists = true;
            Dialog.Filter = "XML Files (*.xml)|*.xml|All Files (*.*)|*.*";
            if (Dialog.ShowDialog(SolmeNex.Core.Utils.ActiveWindow) == true)
            {
                File.WriteAllText(Dialog.FileName, rtr);
            }
        }
        private void GetResponse(WSWelriLorAnsw answer, String response)
        {
            // Same answer handling as the EBS view model: the busy flag is cleared first, and
            // status or message is chosen the same way.
            WaitForResponse = false;
            if (answer.isNegative)
            {
                Response = "Error: " + (string.IsNullOrEmpty(answer.status) ? answer.message :
                            ((answer.status == "FAILED") ? answer.message : answer.status));
            }
            else
            {
                IsSuccessResponse = true;
                Response = answer.message;
            }
        }
    }
}
