/*
 * Loads a performance extract test case from its JSON definition into one SimpleExtract and, on
 * save, writes it back out as a JMeter plan, a definition file and, where test suites are
 * supported, an info file. The loading constructor reads performanceParams and
 * performanceConfigurations by name, and BuildPerformanceDefinition writes the same keys, so the
 * two must change together. Any property change of the model or its extract sets the dirty flag,
 * which loading and saving callers clear through Dirty. _FolderPathInRegion is set only by Save,
 * just before the definition and info are built, so the paths in them depend on Save's
 * folderPathInRegion argument.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolmeNex.Core;
using SolmeNex.DataExchange;
using RegressionTool.Components.Controls.Forms;
using RegressionTool.Components.Forms;
using RegressionTool.Components.Forms.ParametersOverrideForms;
using RegressionTool.Components.Forms.PublishConfigurationsForms;
using RegressionTool.Components.Helpers;
using RegressionTool.Editors.DISTestCase;
using RegressionTool.Editors.TestCaseTemplates.EBS_Holdings;
using RegressionTool.Editors.TestSuites;

namespace RegressionTool.Editors.PerformanceExtractEditor
{
    /// <summary>
    /// A performance test case that measures one extract: a JMeter plan (dataset/NAME.jmx) sends
    /// the extract request for the users and runs asked and the back-end's JMeter workflow runs it.
    /// The plan holds the request in every form (SOAP and REST, each request mode); the launch
    /// parameters Service, RequestType, OutputFormat, RequestMode and SaveResponses pick one, so a
    /// run profile can change them, as it can Users and Runs. The definition is a
    /// "performance_extract" test case whose processing workflow has one performance definition:
    /// performanceParams (FeedType and the request parameters) and performanceConfigurations
    /// (the launch settings, users, runs and timeouts).
    /// </summary>
    public class PerformanceExtractModel : NotifyPropertyChangedHelper, IEditorTestCaseWindow, IRunnableWithOverridesTc
    {
        /// <summary>
        /// Named both as the processing workflow in the definition and in GetWorkflowItems.
        /// </summary>
        public const string JMETER_WORKFLOW = "welrilor_autotest_jmeter";
        /// <summary>
        /// Extract.RequestTypeIndex indexes this array; the definition stores the string, and an
        /// unknown string reads back as index 0, so the first entry is the fallback.
        /// </summary>
        public static readonly string[] REQUEST_TYPES = { "SOAP", "REST" };
        /// <summary>
        /// Extract.RequestModeIndex indexes this array in the same way; an unknown or missing mode
        /// reads back as the first entry.
        /// </summary>
        public static readonly string[] REQUEST_MODES = { "Sync via JMeter HTTP Sampler", "Sync via WelriLor API Client", "Async via WelriLor API Client" };
        private static readonly string[] YES_NO = { "Y", "N" };
        /// <summary>
        /// Checks characters only; IsValid checks the length limit of 100 apart from it.
        /// </summary>
        private static readonly Regex _NameRegex = new Regex(@"^[A-Za-z0-9_-]+$");

        private string _CurrentName = string.Empty;
        private string _TestCaseDescription = string.Empty;
        /// <summary>
        /// Prefixed to every region path in the definition and info with no separator added, so it
        /// must carry its own trailing separator; empty until Save sets it.
        /// </summary>
        private string _FolderPathInRegion = string.Empty;
        private bool _Dirty;

        public PerformanceExtractModel()
        {
            // Setting properties in the loading constructor marks the model dirty too, which is
            // why that constructor clears Dirty at its end.
            PropertyChanged += (s, e) => _Dirty = true;
            Extract.PropertyChanged += (s, e) => _Dirty = true;
        }

        /// <summary>
        /// A null savePathInRegion means the test case is not in the region yet; summary may be
        /// null, leaving run profiles, user and date empty.
        /// </summary>
        public PerformanceExtractModel(TestCaseSummary summary, JObject testCaseDefinitionObject, DirectoryInfo testCaseFolder, string savePathInRegion) : this()
        {
            try
            {
                CurrentName = (string)testCaseDefinitionObject["name"];
                TestCaseDescription = (string)testCaseDefinitionObject["description"] ?? string.Empty;
                TestCaseID = (string)testCaseDefinitionObject["id"] ?? string.Empty;
                SavePathInRegion = savePathInRegion ?? Path.DirectorySeparatorChar + CurrentName;
                IsExsistInRegion = savePathInRegion != null;
                TestCaseDefinition.ReadExternalLinks(testCaseDefinitionObject, this);
                ExternalInterface = TestCaseDefinition.ReadExternalInterface(testCaseDefinitionObject);
                RunProfiles = summary?.RunProfiles ?? Enumerable.Empty<RunProfileRecord>();
                UserID = summary?.UserID ?? string.Empty;
                DateModified = summary?.DateModified ?? string.Empty;

                // Only the first performance definition is read; a missing one leaves both
                // dictionaries empty and every field at its default.
                var performanceDefinition = testCaseDefinitionObject["processingWorkflow"]?["performanceDefinitions"]?.FirstOrDefault() as JObject;
                var parameters = ReadNameValues(performanceDefinition?["performanceParams"]);
                var configurations = ReadNameValues(performanceDefinition?["performanceConfigurations"]);
                // FeedType is dropped here because BuildPerformanceDefinition writes it again from
                // Extract.FeedType.
                parameters.Remove("FeedType");
                Extract.Parameters = parameters;
                // A missing or non-integer value gives the default; for example "users":"abc"
                // reads as 1.
                int Read(string name, int defaultValue) => configurations.TryGetValue(name, out string value) && int.TryParse(value, out int number) ? number : defaultValue;
                configurations.TryGetValue("objectName", out string objectName);
                Extract.ObjectName = objectName ?? string.Empty;
                // A service or format name that does not parse leaves the extract's current value.
                if (configurations.TryGetValue("service", out string service) && Enum.TryParse(service, out ServiceType serviceType)) { Extract.ServiceType = serviceType; }
                if (configurations.TryGetValue("outputFormat", out string format) && Enum.TryParse(format, out OutputFormat outputFormat)) { Extract.OutputFormat = outputFormat; }
                configurations.TryGetValue("requestType", out string requestType);
                // IndexOf returns -1 for a missing or unknown type, which Math.Max turns into 0;
                // "REST" gives 1.
                Extract.RequestTypeIndex = Math.Max(0, Array.IndexOf(REQUEST_TYPES, requestType));
                configurations.TryGetValue("requestMode", out string requestMode);
                Extract.RequestModeIndex = Math.Max(0, Array.IndexOf(REQUEST_MODES, requestMode));
                // Only the exact value "Y" turns saving on; anything else, or no entry, leaves it
                // off.
                Extract.IsSaveResponse = configurations.TryGetValue("saveResponses", out string save) && save == "Y";
                Extract.UsersCount = Read("users", 1);
                Extract.RunsCount = Read("runs", 1);
                Extract.RampUpPeriod = Read("rampUp", 1);
                // Both timeouts default to 60000, matching the initial values of Extract.
                Extract.ConnectTimeout = Read("connectTimeout", 60000);
                Extract.ReadTimeout = Read("readTimeout", 60000);
            }
            catch (Exception ex)
            {
                // Fields read before the failure keep their values and the constructor still
                // completes with Dirty cleared.
                ReportOpenFailure(ex);
            }
            // Also copies CurrentName into PrevName, so a freshly loaded test case is not dirty.
            Dirty = false;
        }

        /// <summary>Kept apart so that reading a definition needs no WPF until a failure is shown.</summary>
        private static void ReportOpenFailure(Exception ex)
        {
            DialogService.ReportException("Failed to open performance extract test case", ex);
        }

        #region Model

        /// <summary>The extract measured: its object (feed type), parameters, service, request and load settings.</summary>
        public SimpleExtract Extract { get; } = new SimpleExtract { UsersCount = 1, RunsCount = 1, ConnectTimeout = 60000, ReadTimeout = 60000 };

        public string TestCaseDescription
        {
            get => _TestCaseDescription;
            set { _TestCaseDescription = value; NotifyPropertyChanged(nameof(TestCaseDescription)); }
        }

        /// <summary>The services a run may send the requests to.</summary>
        public virtual IEnumerable<string> Services => Enum.GetNames(typeof(ServiceType));
        /// <summary>
        /// Virtual members let a derived template narrow the services, object names and request.
        /// </summary>
        public virtual bool IsServiceSelectable => true;
        public virtual string Service => Extract.ServiceType.ToString();
        public string FeedType => Extract.FeedType;
        public virtual IEnumerable<string> AvailableObjectNames => FeedTypeConverter.GetFeedTypesList(GlobalConfigs.toolbarInfo.Swagger, ActionType.Extract);
        /// <summary>Written as testCaseTemplateType; null for a plain performance extract.</summary>
        protected virtual string TemplateType => null;
        public IEnumerable<string> RequestModes => REQUEST_MODES;

        /// <summary>
        /// Maps the stored index back to its name; BuildPerformanceDefinition and the launch
        /// parameters use this string.
        /// </summary>
        public string RequestType => REQUEST_TYPES[Extract.RequestTypeIndex];
        /// <summary>The output format as the plan's conditions name it: a REST call asks for JSON rather than EagleJSON.</summary>
        public string OutputFormat => RequestType == "REST" && Extract.OutputFormat == TestCaseTemplates.EBS_Holdings.OutputFormat.EagleJSON ? "JSON" : Extract.OutputFormat.ToString();
        public string RequestMode => REQUEST_MODES[Extract.RequestModeIndex];

        /// <summary>The parameters of the extract request, with the keys the service needs.</summary>
        public virtual Dictionary<string, string> GetRequestParameters()
        {
            // Starts from a copy of the user's parameters; the three fixed keys overwrite any
            // same-named entries.
            var parameters = new Dictionary<string, string>(Extract.Parameters)
            {
                ["FeedType"] = FeedType,
                ["ActionType"] = "EXTRACT",
                ["StreamName"] = Extract.ServiceType == ServiceType.ExtractService ? "welrilor-2-0_default_out_extract_service" : "welrilor-2-0_default_out_q"
            };
            if (Extract.ServiceType == ServiceType.ExtractService)
            {
                // For the Extract Service, EagleJSON becomes "JSON" and every other format
                // "WelriLor", replacing any OutputFormat the user set; for Message Center a user
                // OutputFormat is kept.
                parameters["OutputFormat"] = Extract.OutputFormat == TestCaseTemplates.EBS_Holdings.OutputFormat.EagleJSON ? "JSON" : "WelriLor";
            }
            return parameters;
        }

        /// <summary>The namespace of the SOAP request.</summary>
        protected virtual string RequestNamespace => "http://www.elderen.com/" + (Extract.ServiceType == ServiceType.ExtractService
            ? "welrilor-2-0_default_out_extract_service" : "welrilor-2-0_default_cm_control_message");

        /// <summary>
        /// The JMeter plan of the region of the active session, with its thread group set to the
        /// users, runs and ramp-up period of the test case.
        /// </summary>
        public XDocument BuildJMeterDefinition()
        {
            // Host, port and authorization come from the region of the active session, so the plan
            // is built for that region at save time.
            PerformanceTestCase.PerformanceTestCaseModel.GetRegionAddress(out string host, out string port, out string authorization);
            // Values are escaped but keys are not; for example {A: "x y"} gives "?A=x%20y", and no
            // parameters leave a trailing "?".
            string restPath = Uri.EscapeUriString("/eagle/v2" + GlobalConfigs.toolbarInfo.Swagger?.GetRESTResourceForFeedType(FeedType)) + "?"
                + string.Join("&", Extract.Parameters.Select(x => x.Key + "=" + Uri.EscapeDataString(x.Value ?? string.Empty)));
            string soapPayload = WSWelriLor.GenerateWelriLorRequestText(RequestNamespace, GetRequestParameters(), out string messageId);
            XDocument jmx = Utils.GenerateJMeterPerformanceExtractMultiDefinition(ZenraRel.GetProtocol(), host, port, authorization, restPath, soapPayload, CurrentName, Extract.ConnectTimeout, Extract.ReadTimeout);
            // Every stringProp with one of these names anywhere in the plan is overwritten, not
            // just the first.
            foreach (XElement property in jmx.Descendants("stringProp"))
            {
                switch ((string)property.Attribute("name"))
                {
                    // Each user's loop count is the run count, so total requests are users times
                    // runs; for example 5 users and 10 runs send 50.
                    case "LoopController.loops": property.Value = Extract.RunsCount.ToString(); break;
                    case "ThreadGroup.num_threads": property.Value = Extract.UsersCount.ToString(); break;
                    case "ThreadGroup.ramp_time": property.Value = Extract.RampUpPeriod.ToString(); break;
                }
            }
            return jmx;
        }

        public JObject BuildPerformanceDefinition()
        {
            // FeedType is put back into the parameters here after the loading constructor removed
            // it.
            var parameters = new Dictionary<string, string>(Extract.Parameters) { ["FeedType"] = FeedType };
            // outputFormat is the raw enum name, not the REST-mapped OutputFormat property, so
            // reading it back restores the exact choice.
            var configurations = new Dictionary<string, string>
            {
                ["objectName"] = Extract.ObjectName,
                ["service"] = Service,
                ["requestType"] = RequestType,
                ["outputFormat"] = Extract.OutputFormat.ToString(),
                ["requestMode"] = RequestMode,
                ["saveResponses"] = Extract.IsSaveResponse ? "Y" : "N",
                ["users"] = Extract.UsersCount.ToString(),
                ["runs"] = Extract.RunsCount.ToString(),
                ["rampUp"] = Extract.RampUpPeriod.ToString(),
                ["connectTimeout"] = Extract.ConnectTimeout.ToString(),
                ["readTimeout"] = Extract.ReadTimeout.ToString()
            };
            // Both halves are stored as name/value arrays, which ReadNameValues turns back into
            // dictionaries.
            return new JObject
            {
                ["performanceParams"] = TestCaseDefinition.BuildWorkflowParamsArray(parameters),
                ["performanceConfigurations"] = TestCaseDefinition.BuildWorkflowParamsArray(configurations)
            };
        }

        public string BuildTestCaseDefinition()
        {
            var definition = new JObject { ["name"] = CurrentName };
            // The id is written only where test suites are supported; otherwise the definition has
            // no id.
            if (GlobalConfigs.toolbarInfo.IsSupportsTestSuites) { definition["id"] = TestCaseID; }
            definition["description"] = TestCaseDescription;
            definition["testCaseType"] = TestCaseModule.performance_extract.ToString();
            if (TemplateType != null) { definition["testCaseTemplateType"] = TemplateType; }
            definition["testCaseCategory"] = Category;
            definition["testCaseFolder"] = _FolderPathInRegion;
            definition["definitionFile"] = _FolderPathInRegion + "definition/testcase_definition.cfg";
            // The single data file is the plan Save writes into dataset, named after the test
            // case.
            definition["dataFiles"] = new JArray(_FolderPathInRegion + "dataset/" + CurrentName + ".jmx");
            definition["workflows"] = new JArray();
            definition["externalLinks"] = TestCaseDefinition.BuildExternalLinksObject(this);
            definition[TestCaseDefinition.OVERRIDABLE_PARAMETERS] = TestCaseDefinition.BuildExternalInterfaceArray(ExternalInterface);
            definition["acquireWorkflow"] = TestCaseDefinition.BuildAcquireWorkflow();
            // The processing workflow gets the same .jmx as its one data file, then the
            // performance definition is attached to it.
            JObject processingWorkflow = TestCaseDefinition.BuildProcessingWorkflow(JMETER_WORKFLOW, false, new List<DataFile> { new DataFile(CurrentName + ".jmx") });
            processingWorkflow["performanceDefinitions"] = new JArray(BuildPerformanceDefinition());
            processingWorkflow["metricsCalculationMode"] = "DELEGATE_TO_STEP";
            definition["processingWorkflow"] = processingWorkflow;
            definition["profileName"] = "profile.cfg";
            // Three profile paths under profiles, the folder Save creates empty.
            definition["mismatchesProfiles"] = new JArray(new[] { "profile.cfg", "profile_current.dat", "profile_prior.dat" }.Select(x => _FolderPathInRegion + "profiles/" + x));
            return definition.ToString(Formatting.Indented);
        }

        private static Dictionary<string, string> ReadNameValues(JToken array)
        {
            // A non-array gives an empty dictionary, entries without a name are skipped, and for a
            // repeated name the last value wins; for example a=1 then a=2 gives a=2.
            return (array as JArray)?.OfType<JObject>().Where(x => (string)x["name"] != null)
                .GroupBy(x => (string)x["name"]).ToDictionary(x => x.Key, x => (string)x.Last()["value"]) ?? new Dictionary<string, string>();
        }

        #endregion

        #region Launch parameters

        private static TcLaunchParameter Parameter(string name, string description, IEnumerable<string> values, string defaultValue)
        {
            // A null value list means free text is allowed; a list restricts the choice to it.
            return new TcLaunchParameter { Name = name, Description = description, AvailableValues = values, IsCustomValueAllowed = values == null, DefaultValue = defaultValue };
        }

        /// <summary>The launch parameters of a performance extract run, with the test case's values as defaults when one is given.</summary>
        public static List<TcLaunchParameter> BuildLaunchParameters(IEnumerable<string> services, PerformanceExtractModel model)
        {
            // With a null model every default is null, so the list can describe the parameters
            // without a test case.
            return new List<TcLaunchParameter>
            {
                Parameter("Service", "Defines the service the extract requests are sent to", services, model?.Service),
                Parameter("RequestType", "Defines whether the extract requests are SOAP or REST calls", REQUEST_TYPES, model?.RequestType),
                Parameter("OutputFormat", "Defines the format of the extracts", new[] { "WelriLor", "XML", "EagleJSON", "JSON", "CSV" }, model?.OutputFormat),
                Parameter("RequestMode", "Defines how the extract requests are sent and waited for", REQUEST_MODES, model?.RequestMode),
                Parameter("Users", "Defines the number of users sending extract requests at once", null, model?.Extract.UsersCount.ToString()),
                Parameter("Runs", "Defines the number of extract requests each user sends", null, model?.Extract.RunsCount.ToString()),
                Parameter("SaveResponses", "Defines whether the responses are saved", YES_NO, model == null ? null : model.Extract.IsSaveResponse ? "Y" : "N")
            };
        }

        public IEnumerable<RunProfileRecord> RunProfiles { get; set; } = Enumerable.Empty<RunProfileRecord>();

        public TcExternalInterface ExternalInterface { get; set; } = new TcExternalInterface();

        /// <summary>The test case's own parameters first; an external interface parameter of the same name is left out.</summary>
        public IEnumerable<LaunchParameter> GetLaunchParameters()
        {
            var parameters = BuildLaunchParameters(Services, this);
            // Only external parameters whose names clash with the built-in ones are left out;
            // duplicates among the external ones stay.
            parameters.AddRange(ExternalInterface.Parameters.Where(x => !parameters.Any(y => y.Name == x.Name)));
            return parameters;
        }

        public void UpdateInfoFile(string newProfilePath)
        {
            // Builds a summary from the current state and takes back the run profiles it holds
            // after the update.
            var testCaseSummary = new TestCaseSummary(this);
            testCaseSummary.UpdateInfoFile(newProfilePath);
            RunProfiles = testCaseSummary.RunProfiles;
        }

        #endregion

        #region IEditorTestCaseWindow

        public event Action<string> TestNameChanged;
        public event Action RunRequested;

        public string CurrentName
        {
            get => _CurrentName;
            // TestNameChanged is raised on every set, even when the name is unchanged.
            set { _CurrentName = value; NotifyPropertyChanged(nameof(CurrentName)); TestNameChanged?.Invoke(value); }
        }
        public string PrevName { get; set; } = string.Empty;
        public string SavePathInRegion { get; set; } = string.Empty;
        public bool IsExsistInRegion { get; set; }
        public string DefinitionFileName { get; set; } = string.Empty;
        public JiraLink JiraLink { get; set; }
        public ISourceControlLink SourceControlLink { get; set; }
        public IDataFilesStorageLink DataFilesStorageLink { get; set; }
        public bool IsLegacy { get; set; }
        public string TestCaseID { get; set; } = string.Empty;
        public string Category => TestCaseCategory.Performance.ToString();
        public string Description => TestCaseDescription;
        public string UserID { get; set; } = string.Empty;
        public string DateModified { get; set; } = string.Empty;

        /// <summary>Any change since the last save or load; clearing it takes the current name as the saved one.</summary>
        public bool Dirty
        {
            // A rename alone makes the model dirty, because PrevName keeps the name of the last
            // save or load.
            get => _Dirty || CurrentName != PrevName;
            set { _Dirty = value; if (!value) { PrevName = CurrentName; } }
        }

        public bool IsValid(bool checkName = true)
        {
            string errors = string.Empty;
            // The name check can be skipped, but the extract checks always run.
            if (checkName && (string.IsNullOrEmpty(CurrentName) || CurrentName.Length > 100 || !_NameRegex.IsMatch(CurrentName)))
            {
                errors += "Test case name must be 1 to 100 characters of A-Z, a-z, 0-9, -, _" + Environment.NewLine;
            }
            if (string.IsNullOrEmpty(FeedType)) { errors += "The extract's feed type is not specified" + Environment.NewLine; }
            if (Extract.UsersCount < 1 || Extract.RunsCount < 1) { errors += "Users and runs must be at least 1" + Environment.NewLine; }
            // REST with Message Center is rejected, since REST goes only through the Extract
            // Service.
            if (RequestType == "REST" && Service != ServiceType.ExtractService.ToString()) { errors += "REST requests are served by the Extract Service only" + Environment.NewLine; }
            if (errors.Length == 0) { return true; }
            // All failed checks are reported together in one message.
            DialogService.ReportException("Failed to publish test case", errors, "");
            return false;
        }

        /// <summary>
        /// Writes definition/testcase_definition.cfg and dataset/NAME.jmx into the folder and,
        /// where test suites are supported, the info file into the temp testcaseinfo folder.
        /// </summary>
        public bool Save(string saveFolderPath, bool addNamePart = false, string folderPathInRegion = "", bool saveTestPlanInNewDirect = false)
        {
            try
            {
                // The prefix is added before the name part so the combined path keeps it.
                saveFolderPath = Utils.AddExtendedLengthPathPrefix(saveFolderPath);
                if (addNamePart) { saveFolderPath = Path.Combine(saveFolderPath, CurrentName); }
                _FolderPathInRegion = folderPathInRegion;
                // CreateDirectory succeeds when the folder exists and returns it, which is why its
                // FullName is used for each file.
                Directory.CreateDirectory(Path.Combine(saveFolderPath, "profiles"));
                // The plan is rebuilt here, so it takes the users, runs and region current at save
                // time.
                BuildJMeterDefinition().Save(Path.Combine(Directory.CreateDirectory(Path.Combine(saveFolderPath, "dataset")).FullName, CurrentName + ".jmx"));
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(saveFolderPath, "definition")).FullName, "testcase_definition.cfg"), BuildTestCaseDefinition());
                if (GlobalConfigs.toolbarInfo.IsSupportsTestSuites)
                {
                    // The info file goes to the temp testcaseinfo folder as NAME.cfg, not into the
                    // save folder.
                    string infoFolder = Utils.AddExtendedLengthPathPrefix(GlobalConfigs.TempTestCaseInfoFolder);
                    File.WriteAllText(Path.Combine(Directory.CreateDirectory(infoFolder).FullName, CurrentName + ".cfg"), BuildTestCaseInfo());
                }
                return true;
            }
            catch (Exception ex)
            {
                // Files written before the failure stay on disk.
                DialogService.ReportException("Failed to publish test case", ex);
                return false;
            }
        }

        public void Run()
        {
            // Only raises RunRequested; the subscriber starts the run.
            RunRequested?.Invoke();
        }

        public HashSet<string> GetRelevantFiles()
        {
            // The same two relative paths Save writes under the save folder.
            return new HashSet<string> { "definition/testcase_definition.cfg", "dataset/" + CurrentName + ".jmx" };
        }

        /// <summary>The info file: the test case summary, stamped with the user and server time, as a performance extract.</summary>
        public string BuildTestCaseInfo()
        {
            var summary = new TestCaseSummary(this);
            summary.UpdateDateAndUser();
            JObject info = summary.Serialize();
            // These overwrite the type and paths in the serialized summary with the performance
            // extract's values.
            info["testCaseType"] = TestCaseModule.performance_extract.ToString();
            info["testCaseDefinitionFile"] = _FolderPathInRegion + "definition/testcase_definition.cfg";
            info["testCaseFolder"] = _FolderPathInRegion;
            // Written compact, unlike the indented definition.
            return info.ToString(Formatting.None);
        }

        /// <summary>The workflows the definition names: its acquire workflow and the JMeter workflow that processes it.</summary>
        public List<WorkflowItem> GetWorkflowItems()
        {
            // The acquire workflow's name is taken from the object BuildAcquireWorkflow returns.
            return new List<WorkflowItem> { new WorkflowItem((string)TestCaseDefinition.BuildAcquireWorkflow()["name"]), new WorkflowItem(JMETER_WORKFLOW) };
        }

        #endregion
    }
}
