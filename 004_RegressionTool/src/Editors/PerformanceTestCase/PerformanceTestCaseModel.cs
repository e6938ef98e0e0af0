using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Services.Description;
using Newtonsoft.Json.Linq;
using SolmeNex.Core;
using RegressionTool.Components.Helpers;
using RegressionTool.Editors.TestSuites;

namespace RegressionTool.Editors.PerformanceTestCase
{
    /// <summary>
    /// A generic performance test case: one web-service request of the region (a SOAP operation
    /// read from the service's WSDL, or a REST path) sent by a number of users a number of times
    /// through a JMeter plan (dataset/NAME.jmx), with tolerances on the measured response times.
    /// The performance definition holds the request and the users, runs and ramp-up period; the
    /// metrics collection lists the tolerances set, as name/particle baselines.
    /// </summary>
    public class PerformanceTestCaseModel : NotifyPropertyChangedHelper
    {
        /// <summary>The metrics a tolerance can be set on, as "metric/particle".</summary>
        public static readonly string[] METRICS = { "Response Time/mean", "Response Time/deviation", "Response Time/mean90", "Response Time/deviation90", "Failed Requests/max" };

        private string _TestCaseName = string.Empty;
        private List<ServiceItem> _Services = new List<ServiceItem>();
        private string _SOAPAction = string.Empty;
        private string _Request = string.Empty;

        public event Action<string> TestCaseName_Changed;

        public PerformanceTestCaseModel()
        {
        }

        public PerformanceTestCaseModel(JObject testCaseDefinitionObject) : this()
        {
            TestCaseName = (string)testCaseDefinitionObject["name"] ?? string.Empty;
            Description = (string)testCaseDefinitionObject["description"] ?? string.Empty;
            Category = (string)testCaseDefinitionObject["testCaseCategory"] ?? Category;
            var processing = testCaseDefinitionObject["processingWorkflow"] as JObject;
            if (processing?["performanceDefinitions"]?.FirstOrDefault() is JObject definition)
            {
                IsSOAP = (bool?)definition["isSOAP"] ?? true;
                ServicePath = (string)definition["path"] ?? string.Empty;
                SOAPAction = (string)definition["soapAction"] ?? string.Empty;
                Request = (string)definition["payload"] ?? string.Empty;
                Users = (int?)definition["users"] ?? Users;
                Runs = (int?)definition["runs"] ?? Runs;
                RampUpPeriod = (int?)definition["rampUp"] ?? RampUpPeriod;
            }
            foreach (JObject metric in (processing?["metricsCollection"] as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>())
            {
                foreach (JObject baseline in (metric["metricDetails"]?["baselines"] as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>())
                {
                    ToleranceRecord record = ToleranceRecords.FirstOrDefault(x => x.MetricName == (string)metric["name"] + "/" + (string)baseline["particle"]);
                    if (record != null)
                    {
                        record.BaseValue = (double?)baseline["baseValue"] ?? 0d;
                        record.ToleranceType = (ToleranceTypeEnum)((int?)baseline["tolerance"]?["toleranceType"] ?? 0);
                        record.LeftMargin = (double?)baseline["tolerance"]?["leftMargin"] ?? double.NegativeInfinity;
                        record.RightMargin = (double?)baseline["tolerance"]?["rightMargin"] ?? double.PositiveInfinity;
                    }
                }
            }
        }

        public string TestCaseName
        {
            get => _TestCaseName;
            set { _TestCaseName = value; NotifyPropertyChanged(nameof(TestCaseName)); TestCaseName_Changed?.Invoke(value); }
        }
        public string Description { get; set; } = string.Empty;
        public string Category { get; set; } = TestCaseCategory.Performance.ToString();

        public bool IsSOAP { get; set; } = true;
        /// <summary>The path of the web service on the region: the SOAP service (its WSDL is read at PATH?wsdl) or the REST resource with its query.</summary>
        public string ServicePath { get; set; } = string.Empty;
        public string SOAPAction { get => _SOAPAction; set { _SOAPAction = value; NotifyPropertyChanged(nameof(SOAPAction)); } }
        /// <summary>The SOAP message sent; a REST request has none.</summary>
        public string Request { get => _Request; set { _Request = value; NotifyPropertyChanged(nameof(Request)); } }
        public int Users { get; set; } = 1;
        public int Runs { get; set; } = 1;
        public int RampUpPeriod { get; set; } = 1;

        /// <summary>The SOAP services read from the definition, with their ports and operations.</summary>
        public List<ServiceItem> Services { get => _Services; private set { _Services = value; NotifyPropertyChanged(nameof(Services)); } }

        public List<ToleranceRecord> ToleranceRecords { get; } = METRICS.Select(x => new ToleranceRecord(x)).ToList();

        public bool IsValid(out string errorMessage)
        {
            errorMessage = string.Empty;
            if (string.IsNullOrEmpty(TestCaseName)) { errorMessage += "Test case name can't be empty" + Environment.NewLine; }
            if (string.IsNullOrEmpty(ServicePath)) { errorMessage += "The web service path is not specified" + Environment.NewLine; }
            if (IsSOAP && string.IsNullOrEmpty(Request)) { errorMessage += "The SOAP request is not specified" + Environment.NewLine; }
            if (Users < 1 || Runs < 1) { errorMessage += "Users and runs must be at least 1" + Environment.NewLine; }
            return errorMessage.Length == 0;
        }

        public JObject BuildPerformanceDefinition()
        {
            return new JObject
            {
                ["isSOAP"] = IsSOAP,
                ["path"] = ServicePath,
                ["soapAction"] = SOAPAction,
                ["payload"] = Request,
                ["users"] = Users,
                ["runs"] = Runs,
                ["rampUp"] = RampUpPeriod
            };
        }

        /// <summary>The tolerances set (a bounded margin), grouped by metric, each particle with its base value and margins.</summary>
        public JArray BuildMetricsCollection()
        {
            return new JArray(ToleranceRecords.Where(x => !double.IsNegativeInfinity(x.LeftMargin) || !double.IsPositiveInfinity(x.RightMargin))
                .GroupBy(x => x.MetricName.Substring(0, x.MetricName.LastIndexOf('/')))
                .Select(metric => new JObject
                {
                    ["name"] = metric.Key,
                    ["metricDetails"] = new JObject
                    {
                        ["baselines"] = new JArray(metric.Select(x => new JObject
                        {
                            ["particle"] = x.MetricName.Substring(x.MetricName.LastIndexOf('/') + 1),
                            ["baseValue"] = x.BaseValue,
                            ["tolerance"] = new JObject { ["toleranceType"] = (int)x.ToleranceType, ["leftMargin"] = x.LeftMargin, ["rightMargin"] = x.RightMargin }
                        }))
                    }
                }));
        }

        /// <summary>The host, port and basic authorization of the region of the active session.</summary>
        public static void GetRegionAddress(out string host, out string port, out string authorization)
        {
            string address = ZenraRel.GetHost() ?? string.Empty;
            int colon = address.LastIndexOf(':');
            host = colon < 0 ? address : address.Substring(0, colon);
            port = colon < 0 ? string.Empty : address.Substring(colon + 1);
            authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(ZenraRel.GetUser() + ":" + ZenraRel.GetPwd()));
        }

        /// <summary>Writes the JMeter plan, NAME.jmx, into the test case's dataset folder.</summary>
        public void PublishJMeterDefinition(DirectoryInfo datasetDirectory)
        {
            GetRegionAddress(out string host, out string port, out string authorization);
            Utils.GenerateJMeterDefinition(TestCaseName, Users, Runs, RampUpPeriod, Utils.JMeterRequestType.SYNC_EXTRACT_HTTP_SAMPLER, IsSOAP ? Request : string.Empty,
                    host, port, ZenraRel.GetProtocol(), ServicePath, IsSOAP ? "POST" : "GET", authorization, new Dictionary<string, string>(),
                    IsSOAP ? Utils.JMeterAssertionType.EJM_STATUS_SOAP : Utils.JMeterAssertionType.NONE, false, TestCaseName,
                    contentType: IsSOAP ? "text/xml;charset=utf-8" : "application/json", soapAction: SOAPAction)
                .Save(Path.Combine(datasetDirectory.FullName, TestCaseName + ".jmx"));
        }

        /// <summary>Reads the WSDL of the SOAP service at ServicePath into Services.</summary>
        public void ReadServiceDefinition_Click()
        {
            List<Utils.SOAPWebServiceInfo> definitions = null;
            if (!Utils.ExecuteActionInBackground(() => definitions = Utils.ReadSOAPWebServiceDefinition(ZenraRel.GetProtocol() + "://" + ZenraRel.GetHost() + ServicePath,
                    ZenraRel.GetUser(), ZenraRel.GetPwd()), "Reading service definition..."))
            {
                return;
            }
            Services = definitions.Select(definition =>
            {
                var service = new ServiceItem { Name = definition.Service.Name, ServiceInfo = definition };
                foreach (var port in definition.GetAvailableOperationNames())
                {
                    var portItem = new PortItem(port.Key, service);
                    portItem.Operations.AddRange(port.Value.Select(x => new OperationItem(x, portItem)));
                    service.Ports.Add(portItem);
                }
                return service;
            }).ToList();
        }

        /// <summary>Takes the operation's SOAP action and starts its request: an envelope with the operation's element in the service's namespace.</summary>
        public void ChooseOperation(OperationItem operation)
        {
            var serviceInfo = operation.PortItem.ServiceItem.ServiceInfo;
            SOAPAction = serviceInfo.PortBindings.Where(x => x.Key.Type.Name == operation.PortItem.Name)
                .SelectMany(x => x.Key.Operations.Cast<OperationBinding>()).Where(x => x.Name == operation.Name)
                .SelectMany(x => x.Extensions.OfType<SoapOperationBinding>()).Select(x => x.SoapAction).FirstOrDefault() ?? string.Empty;
            Request = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ns=\"" + serviceInfo.Service.ServiceDescription?.TargetNamespace + "\">"
                + Environment.NewLine + "  <soapenv:Header/>" + Environment.NewLine + "  <soapenv:Body>" + Environment.NewLine + "    <ns:" + operation.Name + "/>"
                + Environment.NewLine + "  </soapenv:Body>" + Environment.NewLine + "</soapenv:Envelope>";
        }

        /// <summary>Edits the tolerances in a dialog; Apply copies the edited values back.</summary>
        public void ConfigureBaseline()
        {
            var form = new PerformanceBaselineForm(ToleranceRecords);
            form.Apply_Click = records =>
            {
                for (int i = 0; i < records.Count; i++) { ToleranceRecords[i].CopyValues(records[i]); }
            };
            DialogService.ShowDialog(form, new WindowOptions { Title = "Baseline" });
        }

        /// <summary>Sends the request once and shows the response.</summary>
        public void TestRequest()
        {
            DialogService.ShowDialog(new TestRequestForm(IsSOAP, ServicePath, SOAPAction, Request), new WindowOptions { Title = "Test Request" });
        }
    }
}
