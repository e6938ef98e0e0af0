/*
 * Converts the JSON test case definition between Newtonsoft JObject trees and the editor's phase,
 * step and link models, in both directions. Loading starts with ReadTestCaseDefinitionFile. The
 * Read methods then each pick one workflow section (acquire, setup/preprocessing, processing,
 * reporting, comparison) or a top-level list and fill a TestCasePhase or TestCaseStep, or return
 * plain values. The Build methods produce the matching sections from the same models. Shared
 * helpers turn parameters, data files, settings, performance definitions, steps and accounting
 * events into JSON and back, so a key renamed on one side must be renamed on the other. The class
 * holds no mutable state; building consults GlobalConfigs and Utils for region configuration, core
 * matchings and dataset paths.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using RegressionTool.Components;
using RegressionTool.Components.Controls;
using RegressionTool.Components.Controls.Forms;
using RegressionTool.Components.Forms;
using RegressionTool.Components.Forms.ParametersOverrideForms;
using RegressionTool.Components.Forms.PublishConfigurationsForms;
using RegressionTool.Components.Helpers;
using RegressionTool.Editors.DISTestCase;
using RegressionTool.Editors.TemplatedTestCase;
using RegressionTool.Editors.TestSuites;
using RegressionTool.Editors.TestCaseTemplates.EBS_Holdings;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace RegressionTool.Editors
{
    /// <summary>
    /// Stateless helper whose only fields are JSON key constants. Readers and builders must agree
    /// on these keys for a definition to survive a save and a reload.
    /// </summary>
    public static class TestCaseDefinition
    {
        //shared fields
        public const string TESTCASE_DEFINITION_FILENAME = "testcase_definition.cfg";

        /// <summary>
        /// A phase saved under one of these DISABLED_ keys is still loaded in full by the phase
        /// readers, but its IsEnabled is false. IsEnabled is true only when the plain key is
        /// present.
        /// </summary>
        public const string DISABLED_PREPROCESSING_WORKFLOW = "DISABLED_preprocessingWorkflow";
        public const string DISABLED_PROCESSING_WORKFLOW = "DISABLED_processingWorkflow";
        public const string DISABLED_REPORTING_WORKFLOW = "DISABLED_reportingWorkflow";
        public const string DISABLED_COMPARISON_WORKFLOW = "DISABLED_comparisonWorkflow";
        public const string ACQUIRE_WORKFLOW = "acquireWorkflow";
        public const string PREPROCESSING_WORKFLOW = "preprocessingWorkflow";
        public const string PROCESSING_WORKFLOW = "processingWorkflow";
        public const string REPORTING_WORKFLOW = "reportingWorkflow";
        public const string COMPARISON_WORKFLOW = "comparisonWorkflow";
        /// <summary>
        /// Keys used inside a single step definition or workflow section rather than at the top
        /// level of the test case definition.
        /// </summary>
        public const string DATASOURCE = "dataSource";
        public const string DATAFILE_MASK = "dataFileMask";
        public const string DATAFILE_TYPES = "dataFileTypes";
        public const string WORKFLOW_PARAMS = "params";
        public const string PERFORMANCE_DEFS = "performanceDefinitions";
        public const string STEPS_DEFS = "stepsDefinitions";
        public const string MODE = "mode";
        public const string EXTRENAL_LINKS = "externalLinks";
        public const string EXISTING_PHASE_DEFINITION = "existingPhaseDefinition";
        public const string OVERRIDABLE_PARAMETERS = "overridableParameters";
        public const string ACCOUNTING_EVENTS_MODEL = "accountingEventsModel";
        public const string ENTITIES = "entities";
        public const string DISTRIBUTION_LOCATIONS = "distributionLocations";
        public const string SQL_CONFIGRECORD = "sQLConfigRecord";

        /// <summary>
        /// Phase-level acquire reader: returns false and leaves the phase untouched when the
        /// definition has no acquire section. Otherwise it replaces ConfigRecords with a fresh
        /// observable collection and expands the phase only when at least one record was read.
        /// </summary>
        public static bool ReadAcquireWorkflow(JObject testCaseDefinitionObject, TestCasePhase phase)
        {
            // The record list and the comment are read through the overload below; the comment is
            // then read again here so the phase gets it even though that overload's out value is
            // discarded.
            if (testCaseDefinitionObject[ACQUIRE_WORKFLOW] != null)
            {
                var acquireConfigurations = ReadAcquireWorkflow(testCaseDefinitionObject);
                phase.ConfigRecords = new System.Collections.ObjectModel.ObservableCollection<ConfigRecord>(acquireConfigurations);
                var acquireWorkflowObject1 = (JObject)testCaseDefinitionObject[ACQUIRE_WORKFLOW];
                phase.Comment = (acquireWorkflowObject1["comment"] != null) ? (string)acquireWorkflowObject1["comment"] : string.Empty;
                phase.IsExpanded = phase.ConfigRecords.Count != 0;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Convenience overload that drops the comment; it returns an empty sequence when the
        /// acquire section is missing.
        /// </summary>
        public static IEnumerable<ConfigRecord> ReadAcquireWorkflow(JObject testCaseDefinitionObject)
        {
            var s = string.Empty;
            return ReadAcquireWorkflow(testCaseDefinitionObject, out s);
        }

        /// <summary>
        /// Every element of acquireConfigurations becomes a ConfigRecord, in array order. The out
        /// comment is always assigned, and is empty when either the section or its comment is
        /// missing.
        /// </summary>
        public static IEnumerable<ConfigRecord> ReadAcquireWorkflow(JObject testCaseDefinitionObject, out string comment)
        {
            var toReturn = new List<ConfigRecord>();
            comment = string.Empty;

            if (testCaseDefinitionObject[ACQUIRE_WORKFLOW] != null)
            {
                var acquireWorkflowObject = (JObject)testCaseDefinitionObject[ACQUIRE_WORKFLOW];

                if (acquireWorkflowObject["acquireConfigurations"] != null)
                {
                    // Each element is cast to JObject, so a non-object entry in this array stops
                    // the read with a cast exception.
                    var acquireConfigurations = (JArray)acquireWorkflowObject["acquireConfigurations"];
                    for (var i = 0; i < acquireConfigurations.Count; i++)
                    {
                        var acquireConfigObject = (JObject)acquireConfigurations[i];
                        toReturn.Add(new ConfigRecord(acquireConfigObject));
                    }
                }

                comment = (acquireWorkflowObject["comment"] != null) ? (string)acquireWorkflowObject["comment"] : string.Empty;
            }

            return toReturn;
        }

        /// <summary>
        /// Step-level reader for single-workflow test cases: copies action type, name, comment,
        /// data files and parameters from the enabled preprocessing section only. The DISABLED_
        /// variant is ignored here, unlike the phase-level overload.
        /// </summary>
        public static bool ReadPreprocessingWorkflow(JObject testCaseDefinitionObject, DirectoryInfo testCaseFolder, TestCaseStep step)
        {
            if (testCaseDefinitionObject[PREPROCESSING_WORKFLOW] != null)
            {
                var preprocessingWorkflowObject = (JObject)testCaseDefinitionObject[PREPROCESSING_WORKFLOW];

                // Missing actionType falls back to CustomWorkflow; a present value is mapped by
                // ActionTypeConverter.
                step.ActionType = (preprocessingWorkflowObject["actionType"] != null) ? ActionTypeConverter.GetActionType((string)preprocessingWorkflowObject["actionType"]) : ActionType.CustomWorkflow;
                step.WorkflowName = (preprocessingWorkflowObject["name"] != null) ? (string)preprocessingWorkflowObject["name"] : string.Empty;
                step.Comment = (preprocessingWorkflowObject["comment"] != null) ? (string)preprocessingWorkflowObject["comment"] : string.Empty;

                step.DataFiles = ReadDataFileTypes(preprocessingWorkflowObject, testCaseFolder);

                step.WorkflowParameters = ReadWorkflowParams(preprocessingWorkflowObject);

                // Extract steps also get an ExtractModel built from performanceDefinitions, or
                // from the section's params when that array is absent, as handled in
                // ReadPerformanceDefinition.
                if (step.ActionType == ActionType.Extract)
                {
                    var extracts = ReadPerformanceDefinition(preprocessingWorkflowObject);
                    step.ExtractModel = new ComplexExtract(step.WorkflowName, extracts);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Phase-level setup reader. The enabled section wins over the DISABLED_ one when both
        /// exist. When neither exists the phase is only collapsed and false is returned, so its
        /// other properties keep whatever they held before.
        /// </summary>
        public static bool ReadPreprocessingWorkflow(JObject testCaseDefinitionObject, DirectoryInfo testCaseFolder, TestCasePhase phase)
        {
            var found = false;
            var workflowObject = testCaseDefinitionObject[PREPROCESSING_WORKFLOW] != null ?
                (JObject)testCaseDefinitionObject[PREPROCESSING_WORKFLOW] :
                    testCaseDefinitionObject[DISABLED_PREPROCESSING_WORKFLOW] != null ?
                    (JObject)testCaseDefinitionObject[DISABLED_PREPROCESSING_WORKFLOW] : null;
            if (workflowObject != null)
            {
                phase.PhaseType = TestCasePhase.Phase.Setup;
                // An explicit mode must match a ModeEnum name exactly, because Enum.Parse throws
                // otherwise. Without a mode, an advancedTemplated test case defaults to Generate
                // and every other type to Existing.
                phase.Mode = (workflowObject[MODE] != null) ?
                   (TestCasePhase.ModeEnum)Enum.Parse(typeof(TestCasePhase.ModeEnum), (string)workflowObject[MODE]) :
                    (((string)testCaseDefinitionObject["testCaseType"] == "advancedTemplated") ? TestCasePhase.ModeEnum.Generate : TestCasePhase.ModeEnum.Existing);

                if (phase.Mode == TestCasePhase.ModeEnum.Generate)
                {
                    // In Generate mode the phase is rebuilt from stepsDefinitions by AddStep;
                    // ExistingWorkflowDefinition is not touched on this path.
                    var steps = ReadStepsDefinitions(workflowObject, testCaseFolder);
                    foreach (var step in steps)
                    {
                        phase.AddStep(step);
                    }
                }
                else
                {
                    //there is definition of existing step in the file
                    phase.ExistingWorkflowDefinition = ReadPhaseAsStep(workflowObject, testCaseFolder);
                }

                // delegateExecutionToTestPlan defaults to false when absent; a present value must
                // be a JSON boolean for the cast to succeed.
                phase.DelegateToTestPlan = (workflowObject["delegateExecutionToTestPlan"] != null) ? (bool)workflowObject["delegateExecutionToTestPlan"] : false;

                //run configurations
                bool isSync = false;
                // Endpoint and IsSync are applied together and only when a non-empty endpoint was
                // read, so a section without runConfigurations leaves the phase's earlier endpoint
                // settings in place.
                var endpoint = ReadRunConfigurations(workflowObject, out isSync);
                if (!string.IsNullOrEmpty(endpoint))
                {
                    phase.Endpoint = endpoint;
                    phase.IsSync = isSync;
                }

                // AllowErrors is true only when a settings entry named allowErrors is present; see
                // ReadSettings.
                phase.AllowErrors = ReadSettings(workflowObject);

                phase.Comment = (workflowObject["comment"] != null) ? (string)workflowObject["comment"] : string.Empty;

                phase.IsEnabled = testCaseDefinitionObject[PREPROCESSING_WORKFLOW] != null;
                // Expansion rule: Existing mode, or Generate mode with at least one step, follows
                // IsEnabled, while Generate with no steps stays collapsed. For example, a
                // DISABLED_ section in Existing mode gives IsEnabled false and therefore
                // IsExpanded false.
                phase.IsExpanded = phase.Mode != TestCasePhase.ModeEnum.Generate || phase.Steps.Count > 0 ? phase.IsEnabled : false;
                found = true;
            }
            else
            {
                phase.IsExpanded = false;
            }

            return found;
        }
        /// <summary>
        /// Step-level processing reader; it works like the preprocessing step reader but on the
        /// processingWorkflow key, and it does not read negative testing.
        /// </summary>
        public static bool ReadProcessingWorkflow(JObject testCaseDefinitionObject, DirectoryInfo testCaseFolder, TestCaseStep step)
        {
            if (testCaseDefinitionObject[PROCESSING_WORKFLOW] != null)
            {
                var processingWorkflowObject = (JObject)testCaseDefinitionObject[PROCESSING_WORKFLOW];

                step.ActionType = (processingWorkflowObject["actionType"] != null) ? ActionTypeConverter.GetActionType((string)processingWorkflowObject["actionType"]) : ActionType.CustomWorkflow;
                step.WorkflowName = (processingWorkflowObject["name"] != null) ? (string)processingWorkflowObject["name"] : string.Empty;
                step.Comment = (processingWorkflowObject["comment"] != null) ? (string)processingWorkflowObject["comment"] : string.Empty;

                step.DataFiles = ReadDataFileTypes(processingWorkflowObject, testCaseFolder);

                step.WorkflowParameters = ReadWorkflowParams(processingWorkflowObject);

                if (step.ActionType == ActionType.Extract)
                {
                    var extracts = ReadPerformanceDefinition(processingWorkflowObject);
                    step.ExtractModel = new ComplexExtract(step.WorkflowName, extracts);
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Phase-level processing reader; it follows the same section choice, mode default and
        /// expansion rules as the setup reader and also loads negative-testing expectations.
        /// </summary>
        public static bool ReadProcessingWorkflow(JObject testCaseDefinitionObject, DirectoryInfo testCaseFolder, TestCasePhase phase)
        {
            var found = false;
            var workflowObject = testCaseDefinitionObject[PROCESSING_WORKFLOW] != null ?
                (JObject)testCaseDefinitionObject[PROCESSING_WORKFLOW] :
                    testCaseDefinitionObject[DISABLED_PROCESSING_WORKFLOW] != null ?
                    (JObject)testCaseDefinitionObject[DISABLED_PROCESSING_WORKFLOW] : null; ;
            if (workflowObject != null)
            {
                phase.PhaseType = TestCasePhase.Phase.Processing;
                phase.Mode = (workflowObject[MODE] != null) ?
                    (TestCasePhase.ModeEnum)Enum.Parse(typeof(TestCasePhase.ModeEnum), (string)workflowObject[MODE]) :
                    (((string)testCaseDefinitionObject["testCaseType"] == "advancedTemplated") ? TestCasePhase.ModeEnum.Generate : TestCasePhase.ModeEnum.Existing);

                if (phase.Mode == TestCasePhase.ModeEnum.Generate)
                {
                    var steps = ReadStepsDefinitions(workflowObject, testCaseFolder);
                    foreach (var step in steps)
                    {
                        phase.AddStep(step);
                    }
                }
                else
                {
                    //there is definition of existing step in the file
                    phase.ExistingWorkflowDefinition = ReadPhaseAsStep(workflowObject, testCaseFolder);
                }

                phase.DelegateToTestPlan = (workflowObject["delegateExecutionToTestPlan"] != null) ? (bool)workflowObject["delegateExecutionToTestPlan"] : false;

                //run configurations
                bool isSync = false;
                var endpoint = ReadRunConfigurations(workflowObject, out isSync);
                if (!string.IsNullOrEmpty(endpoint))
                {
                    phase.Endpoint = endpoint;
                    phase.IsSync = isSync;
                }

                //load negative testing rows
                if (workflowObject["negativeTesting"] != null)
                {
                    // Negative testing maps each task name to its expected errors, where each
                    // error is an optional numeric code paired with a pattern string.
                    var negativeTesting = new Dictionary<string, List<KeyValuePair<int?, string>>>();

                    var negativeTestingJasonArr = (JArray)workflowObject["negativeTesting"];
                    for (int i = 0; i < negativeTestingJasonArr.Count; i++)
                    {
                        var errorsArr = new List<KeyValuePair<int?, string>>();
                        var negativeTestingObj = (JObject)negativeTestingJasonArr[i];
                        // Task names become dictionary keys, so the same taskName appearing twice
                        // makes Dictionary.Add throw once both entries contain valid errors.
                        var taskName = (string)negativeTestingObj["taskName"];

                        // The errors array is required for each entry; a missing one leaves
                        // innerErrorsArr null and the Count access fails.
                        var innerErrorsArr = (JArray)negativeTestingObj["errors"];
                        for (int j = 0; j < innerErrorsArr.Count; j++)
                        {
                            var innerErrorsObj = (JObject)innerErrorsArr[j];
                            int? errorCode = null;
                            if (innerErrorsObj["errorCode"] != null)
                                errorCode = (int)innerErrorsObj["errorCode"];
                            string patternMatch = "";
                            if (innerErrorsObj["patternMatch"] != null)
                                patternMatch = (string)innerErrorsObj["patternMatch"];
                            // An error is kept only if it has a code or a non-empty pattern. For
                            // example, {"errorCode":5} is kept as (5, ""), {"patternMatch":"x"} as
                            // (null, "x"), and {} is dropped.
                            if (errorCode != null || !string.IsNullOrEmpty(patternMatch))
                                errorsArr.Add(new KeyValuePair<int?, string>(errorCode, patternMatch));
                        }
                        // A task with no kept errors is omitted entirely. This matches
                        // BuildProcessingWorkflow, which also skips empty tasks when writing.
                        if (errorsArr.Count > 0)
                            negativeTesting.Add(taskName, errorsArr);
                    }
                    // Assigned only when the negativeTesting key exists, so a definition without
                    // it leaves any previous descriptions on the phase unchanged.
                    phase.SourceNegativeTestingDescriptions = negativeTesting;
                }

                phase.AllowErrors = ReadSettings(workflowObject);

                phase.Comment = (workflowObject["comment"] != null) ? (string)workflowObject["comment"] : string.Empty;

                phase.IsEnabled = testCaseDefinitionObject[PROCESSING_WORKFLOW] != null;
                phase.IsExpanded = phase.Mode != TestCasePhase.ModeEnum.Generate || phase.Steps.Count > 0 ? phase.IsEnabled : false;

                found = true;
            }
            else
            {
                phase.IsExpanded = false;
            }

            return found;
        }

        /// <summary>
        /// Step-level reporting reader. Unlike the preprocessing and processing step readers, an
        /// Extract step here ends with empty WorkflowParameters, because its parameters are carried
        /// by the ExtractModel instead.
        /// </summary>
        public static bool ReadReportingWorkflow(JObject testCaseDefinitionObject, DirectoryInfo testCaseFolder, TestCaseStep step)
        {
            if (testCaseDefinitionObject[REPORTING_WORKFLOW] != null)
            {
                var reportingWorkflowObject = (JObject)testCaseDefinitionObject[REPORTING_WORKFLOW];

                step.ActionType = (reportingWorkflowObject["actionType"] != null) ? ActionTypeConverter.GetActionType((string)reportingWorkflowObject["actionType"]) : ActionType.CustomWorkflow;
                step.WorkflowName = (reportingWorkflowObject["name"] != null) ? (string)reportingWorkflowObject["name"] : string.Empty;
                step.Comment = (reportingWorkflowObject["comment"] != null) ? (string)reportingWorkflowObject["comment"] : string.Empty;

                step.DataFiles = ReadDataFileTypes(reportingWorkflowObject, testCaseFolder);

                // The settings array is walked and each entry's name is read. A missing name makes
                // the Equals call throw on null, so every settings entry must carry a name.
                if (reportingWorkflowObject["settings"] != null)
                {
                    var settings = (JArray)reportingWorkflowObject["settings"];
                    for (int i = 0; i < settings.Count; i++)
                    {
                        var setting = (JObject)settings[i];
                        var name = (string)setting["name"];
                        if (name.Equals("allowNoData"))
                        {
                        }
                    }
                }

                step.WorkflowParameters = ReadWorkflowParams(reportingWorkflowObject);

                if (step.ActionType == ActionType.Extract)
                {
                    // Reset happens before ReadPerformanceDefinition, which still sees the
                    // section's params. Without performanceDefinitions those params become the
                    // single extract's Parameters.
                    step.WorkflowParameters = new Dictionary<string, string>();
                    var extracts = ReadPerformanceDefinition(reportingWorkflowObject);
                    step.ExtractModel = new ComplexExtract(step.WorkflowName, extracts);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Phase-level reporting reader; it follows the same section choice, mode default and
        /// expansion rules as the setup reader, plus allowNoData and distribution locations.
        /// </summary>
        public static bool ReadReportingWorkflow(JObject testCaseDefinitionObject, DirectoryInfo testCaseFolder, TestCasePhase phase)
        {
            var found = false;
            var workflowObject = testCaseDefinitionObject[REPORTING_WORKFLOW] != null ?
                (JObject)testCaseDefinitionObject[REPORTING_WORKFLOW] :
                    testCaseDefinitionObject[DISABLED_REPORTING_WORKFLOW] != null ?
                    (JObject)testCaseDefinitionObject[DISABLED_REPORTING_WORKFLOW] : null; ;
            if (workflowObject != null)
            {
                phase.PhaseType = TestCasePhase.Phase.Reporting;
                phase.Mode = (workflowObject[MODE] != null) ?
                    (TestCasePhase.ModeEnum)Enum.Parse(typeof(TestCasePhase.ModeEnum), (string)workflowObject[MODE]) :
                    (((string)testCaseDefinitionObject["testCaseType"] == "advancedTemplated") ? TestCasePhase.ModeEnum.Generate : TestCasePhase.ModeEnum.Existing);

                if (phase.Mode == TestCasePhase.ModeEnum.Generate)
                {
                    var steps = ReadStepsDefinitions(workflowObject, testCaseFolder);
                    foreach (var step in steps)
                    {
                        phase.AddStep(step);
                    }
                }
                else
                {
                    //there is definition of existing step in the file
                    phase.ExistingWorkflowDefinition = ReadPhaseAsStep(workflowObject, testCaseFolder);
                }

                phase.DelegateToTestPlan = (workflowObject["delegateExecutionToTestPlan"] != null) ? (bool)workflowObject["delegateExecutionToTestPlan"] : false;

                // AllowNoData is only ever set to true here, never reset, so a phase object reused
                // across loads keeps an earlier true value.
                if (workflowObject["settings"] != null)
                {
                    var settings = (JArray)workflowObject["settings"];
                    for (int i = 0; i < settings.Count; i++)
                    {
                        var setting = (JObject)settings[i];
                        var name = (string)setting["name"];
                        if (name.Equals("allowNoData"))
                        {
                            phase.AllowNoData = true;
                        }
                    }
                }

                // The as-less cast yields null for a missing key, which
                // ReadDistributionLocationsArray turns into an empty sequence.
                phase.DistributionLocations = ReadDistributionLocationsArray((JArray)workflowObject[DISTRIBUTION_LOCATIONS]);

                //run configurations
                bool isSync = false;
                var endpoint = ReadRunConfigurations(workflowObject, out isSync);
                if (!string.IsNullOrEmpty(endpoint))
                {
                    phase.Endpoint = endpoint;
                    phase.IsSync = isSync;
                }

                phase.Comment = (workflowObject["comment"] != null) ? (string)workflowObject["comment"] : string.Empty;

                phase.IsEnabled = testCaseDefinitionObject[REPORTING_WORKFLOW] != null;
                phase.IsExpanded = phase.Mode != TestCasePhase.ModeEnum.Generate || phase.Steps.Count > 0 ? phase.IsEnabled : false;
                found = true;
            }
            else
            {
                phase.IsExpanded = false;
            }

            return found;
        }

        /// <summary>
        /// Step-level comparison reader. The action type defaults to Compare rather than
        /// CustomWorkflow, and data files are read in baseline mode, so files fall back to the
        /// baseline folder.
        /// </summary>
        public static bool ReadComparisonWorkflow(JObject testCaseDefinitionObject, DirectoryInfo testCaseFolder, TestCaseStep step)
        {
            if (testCaseDefinitionObject[COMPARISON_WORKFLOW] != null)
            {
                var comparisonWorkflowObject = (JObject)testCaseDefinitionObject[COMPARISON_WORKFLOW];

                step.ActionType = (comparisonWorkflowObject["actionType"] != null) ? ActionTypeConverter.GetActionType((string)comparisonWorkflowObject["actionType"]) : ActionType.Compare;
                step.WorkflowName = (comparisonWorkflowObject["name"] != null) ? (string)comparisonWorkflowObject["name"] : string.Empty;
                step.Comment = (comparisonWorkflowObject["comment"] != null) ? (string)comparisonWorkflowObject["comment"] : string.Empty;

                // Baseline mode resolves static files under the baseline folder. When the section
                // has no dataFileTypes, every file in that folder is taken.
                step.DataFiles = ReadDataFileTypes(comparisonWorkflowObject, testCaseFolder, true);

                var details = ReadComparisonDetails(comparisonWorkflowObject);
                step.ComparisonDetails = details;
                if (testCaseDefinitionObject["profileName"] != null)
                {
                    var comparisonProfileName = (string)testCaseDefinitionObject["profileName"];
                }

                step.WorkflowParameters = ReadWorkflowParams(comparisonWorkflowObject);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Phase-level comparison reader. It has no mode or steps: it loads baseline files,
        /// parameters, the allowFailedComparisons flag, comparison details and the comparison
        /// profile path.
        /// </summary>
        public static bool ReadComparisonWorkflow(JObject testCaseDefinitionObject, DirectoryInfo testCaseFolder, TestCasePhase phase)
        {
            var found = false;
            var workflowObject = testCaseDefinitionObject[COMPARISON_WORKFLOW] != null ?
                (JObject)testCaseDefinitionObject[COMPARISON_WORKFLOW] :
                    testCaseDefinitionObject[DISABLED_COMPARISON_WORKFLOW] != null ?
                    (JObject)testCaseDefinitionObject[DISABLED_COMPARISON_WORKFLOW] : null; ;
            if (workflowObject != null)
            {
                phase.PhaseType = TestCasePhase.Phase.Compare;
                var baselineFiles = ReadDataFileTypes(workflowObject, testCaseFolder, true);
                phase.BaselineFiles = baselineFiles;

                var workflowParams = ReadWorkflowParams(workflowObject);
                phase.WorkflowParameters = workflowParams;

                if (workflowObject["settings"] != null)
                {
                    var settings = (JArray)workflowObject["settings"];
                    for (int i = 0; i < settings.Count; i++)
                    {
                        var setting = (JObject)settings[i];
                        var name = (string)setting["name"];
                        // A settings entry without a name makes Equals throw on null, the same as
                        // in the reporting reader.
                        if (name.Equals("allowFailedComparisons"))
                        {
                            phase.AllowFailedComparisons = true;
                        }
                    }
                }

                var comparisonDetails = ReadComparisonDetails(workflowObject);
                // Details go through the comparison model's SetDetails rather than a property
                // assignment. HasDetails on that model then decides expansion below.
                phase.ComparisonModel.SetDetails(comparisonDetails);

                //profileName 
                if (testCaseDefinitionObject["profileName"] != null)
                {
                    var comparisonProfileName = (string)testCaseDefinitionObject["profileName"];
                    // The profile path is testCaseFolder/profiles/profileName after the
                    // extended-length prefix is removed. For example, \\?\UNC\srv\share\tc becomes
                    // \\srv\share\tc and \\?\C:\tc becomes C:\tc. The UNC form must be replaced
                    // first, or the second Replace would turn \\?\UNC\srv into UNC\srv.
                    phase.ComparisonProfilePath = Path.Combine(testCaseFolder.FullName.Replace(@"\\?\UNC\", @"\\").Replace(@"\\?\", ""), "profiles", comparisonProfileName);
                }

                phase.Comment = (workflowObject["comment"] != null) ? (string)workflowObject["comment"] : string.Empty;

                phase.IsEnabled = (testCaseDefinitionObject[COMPARISON_WORKFLOW] != null);
                // A comparison phase expands only when it is enabled and its model reports
                // details.
                phase.IsExpanded = phase.ComparisonModel.HasDetails ? phase.IsEnabled : false;
                found = true;
            }
            else
            {
                phase.IsExpanded = false;
            }

            return found;
        }

        /// <summary>
        /// Each array element must be a JSON object. The result is a deferred LINQ query, so new
        /// records are constructed each time the sequence is enumerated.
        /// </summary>
        public static IEnumerable<DistributionLocationsRecord> ReadDistributionLocationsArray(JArray distributionLocationsArray)
        {
            if (distributionLocationsArray != null)
            {
                return distributionLocationsArray.Select(x => new DistributionLocationsRecord((JObject)x));
            }
            else return Enumerable.Empty<DistributionLocationsRecord>();
        }

        /// <summary>
        /// Each entity is taken through JToken.ToString. A null array yields an empty sequence,
        /// which BuildEntitiesArray writes back as an empty array.
        /// </summary>
        public static IEnumerable<string> ReadEntitiesArray(JArray entitiesArray)
        {
            return entitiesArray != null ? entitiesArray.Select(x => x.ToString()) : Enumerable.Empty<string>();
        }

        /// <summary>
        /// A null object yields a default-constructed model. Otherwise the star2Pace parameters are
        /// read only when isStar2Pace is true and stay null when it is false.
        /// </summary>
        public static AccountingEventsModel ReadAccountingEventsModel(JObject accountingEvents)
        {
            if (accountingEvents != null)
            {
                var isStar2Pace = (accountingEvents["isStar2Pace"] != null) ? (bool)accountingEvents["isStar2Pace"] : false;

                Dictionary<string, string> star2PaceParameters = null;
                if (isStar2Pace)
                {
                    JArray parametersArr = accountingEvents["star2PaceParameters"] as JArray;
                    star2PaceParameters = ReadParametersArray(parametersArr);
                }

                var eventsArray = accountingEvents["events"] as JArray;
                var events = new List<EventRecord>();
                if (eventsArray != null)
                {
                    // Each event must be a JSON object. A missing eventName becomes an empty
                    // string, and missing parameters become an empty dictionary through
                    // ReadParametersArray.
                    foreach (JObject eventObj in eventsArray)
                    {
                        var eventName = eventObj["eventName"] != null ? eventObj["eventName"].ToString() : string.Empty;
                        var parametersArr = eventObj["parameters"] as JArray;
                        var eventParameters = ReadParametersArray(parametersArr);
                        var eventRecord = new EventRecord(eventName, eventParameters);
                        events.Add(eventRecord);
                    }
                }

                return new AccountingEventsModel(isStar2Pace, star2PaceParameters, events);
            }

            return new AccountingEventsModel();
        }

        /// <summary>
        /// Builds the launch interface from overridableParameters; with no such key the interface
        /// has an empty parameter list. Each parameter must carry availableValues and
        /// parameterMappings arrays and a boolean isCustomValueAllowed, since these are used
        /// without null checks.
        /// </summary>
        public static TcExternalInterface ReadExternalInterface(JObject testCaseDefinitionObject)
        {
            //read external interface
            List<TcLaunchParameter> extParameters = new List<TcLaunchParameter>();
            if (testCaseDefinitionObject[OVERRIDABLE_PARAMETERS] != null)
            {
                var parameters = (JArray)testCaseDefinitionObject[OVERRIDABLE_PARAMETERS];
                foreach (JObject parameter in parameters)
                {
                    TcLaunchParameter extParam = new TcLaunchParameter();

                    //name
                    extParam.Name = (string)parameter["name"];

                    //available values
                    var availablevaluesArray = (JArray)parameter["availableValues"];
                    // Values are copied into a new list in array order, which is the same order
                    // BuildExternalInterfaceArray writes them in.
                    extParam.AvailableValues = new List<string>(availablevaluesArray.Select(x => (string)x));

                    //default values
                    extParam.DefaultValue = (string)parameter["defaultValue"];

                    //custom values allowed
                    extParam.IsCustomValueAllowed = (bool)parameter["isCustomValueAllowed"];

                    //parameter mappings
                    var parameterMappingsArray = (JArray)parameter["parameterMappings"];
                    // Each mapping pairs a step name with the parameter name inside that step.
                    // Both are read as strings and may be null when absent.
                    extParam.ParameterMapping = new List<TcParameterMappingRecord>(parameterMappingsArray.Select(x =>
                    {
                        var step = (string)x["step"];
                        var parameterName = (string)x["parameterName"];
                        return new TcParameterMappingRecord(step, parameterName);
                    }));

                    //description
                    extParam.Description = (string)parameter["description"];

                    extParameters.Add(extParam);
                }
            }
            return new TcExternalInterface(extParameters);
        }

        //not related to intial load
        public static string ReadTestCaseName(JObject testCaseDefinitionObject)
        {
            return (string)testCaseDefinitionObject["name"];
        }

        public static string ReadTestCaseFolder(JObject testCaseDefinitionObject)
        {
            return (string)testCaseDefinitionObject["testCaseFolder"];
        }

        /// <summary>
        /// The dataFiles, mismatchesProfiles and matchingDefinitions lists share one pattern: each
        /// token is turned into a string via ToString, and a missing key gives an empty sequence.
        /// GetAllRelatedFiles combines them.
        /// </summary>
        public static IEnumerable<string> ReadDataFiles(JObject testCaseDefinitionObject)
        {
            if (testCaseDefinitionObject["dataFiles"] != null)
            {
                var dataFilesArray = (JArray)testCaseDefinitionObject["dataFiles"];
                return dataFilesArray.Select(x => x.ToString());
            }
            else
            {
                return Enumerable.Empty<string>();
            }
        }

        public static IEnumerable<string> ReadMismatchesProfiles(JObject testCaseDefinitionObject)
        {
            if (testCaseDefinitionObject["mismatchesProfiles"] != null)
            {
                var mismatchesProfiles = (JArray)testCaseDefinitionObject["mismatchesProfiles"];
                return mismatchesProfiles.Select(x => x.ToString());
            }
            else
            {
                return Enumerable.Empty<string>();
            }
        }

        public static IEnumerable<string> ReadMatchingDefinitions(JObject testCaseDefinitionObject)
        {
            if (testCaseDefinitionObject["matchingDefinitions"] != null)
            {
                var matchings = (JArray)testCaseDefinitionObject["matchingDefinitions"];
                return matchings.Select(x => x.ToString());
            }
            else
            {
                return Enumerable.Empty<string>();
            }
        }

        public static string ReadDefinitionFilePath(JObject testCaseDefinitionObject)
        {
            return (string)testCaseDefinitionObject["definitionFile"];
        }

        /// <summary>
        /// Accepts two shapes of externalLinks. The array shape yields only the link whose
        /// storageType equals the literal checked, and the last such entry wins. The object shape
        /// reads three named keys. All outputs are null when the definition or the key is missing.
        /// </summary>
        public static void ReadExternalLinks(JObject testCaseDefinitionObject, out JiraLink jiraLink, out ISourceControlLink sourceControlLink, out IDataFilesStorageLink dataFilesStorageLink)
        {
            jiraLink = null;
            sourceControlLink = null;
            dataFilesStorageLink = null;

            if ((testCaseDefinitionObject != null) && (testCaseDefinitionObject[EXTRENAL_LINKS] != null))
            {
                try
                {
                    // Array form: entries whose storageType is anything else are ignored, so
                    // source control and data-file storage links stay null in this shape.
                    if (testCaseDefinitionObject[EXTRENAL_LINKS] is JArray)
                    {
                        var arr = (JArray)testCaseDefinitionObject[EXTRENAL_LINKS];
                        foreach (JObject link in arr)
                        {
                            var type = (string)link["storageType"];
                            if (type == "JIRA")
                            {
                                jiraLink = new JiraLink(link);
                            }
                        }
                    }
                    else
                    {
                        var allLinks = (JObject)testCaseDefinitionObject[EXTRENAL_LINKS];

                        if (allLinks["jira"] != null)
                        {
                            jiraLink = new JiraLink((JObject)allLinks["jira"]);
                        }

                        if (allLinks["sourceControl"] != null)
                        {
                            var sourceControlLinkJason = (JObject)allLinks["sourceControl"];
                            // The source control type must be present. It is accepted when it
                            // equals the Git enum name or one other literal; any other value
                            // leaves sourceControlLink null without an error.
                            var type = sourceControlLinkJason["type"].ToString();
                            if (type == SourceControl.Git.ToString() || type == "Bitbucket")
                            {
                                sourceControlLink = new SourceControlLink(sourceControlLinkJason);
                            }
                        }

                        if (allLinks["dataFilesStorage"] != null)
                        {
                            var dataFilesStorageLinkJason = (JObject)allLinks["dataFilesStorage"];
                            var type = dataFilesStorageLinkJason["type"].ToString();
                            // Only this one storage type string produces a data-files storage
                            // link; other types leave it null.
                            if (type == "Artifactory")
                            {
                                dataFilesStorageLink = new ArtifactoryLink((JObject)allLinks["dataFilesStorage"]);
                            }
                        }
                    }

                }
                catch (Exception e)
                {
                    // Any parsing failure, such as a missing type key or a wrong token kind, is
                    // rethrown as one exception that keeps the original as InnerException, so
                    // callers see a single message prefix.
                    throw new Exception("Failed to read external links in test case definition. Reason: " + e.Message, e);
                }

            }
        }

        /// <summary>
        /// Reads all three links and assigns them to the window, overwriting existing links with
        /// null when the definition does not provide them.
        /// </summary>
        public static void ReadExternalLinks(JObject testCaseDefinitionObject, IEditorTestCaseWindow testCase)
        {
            JiraLink jiraLink = null;
            ISourceControlLink sourceControlLink = null;
            IDataFilesStorageLink dataFilesStorageLink = null;

            ReadExternalLinks(testCaseDefinitionObject, out jiraLink, out sourceControlLink, out dataFilesStorageLink);

            testCase.JiraLink = jiraLink;
            testCase.SourceControlLink = sourceControlLink;
            testCase.DataFilesStorageLink = dataFilesStorageLink;
        }

        /// <summary>
        /// The legacy workflow array of plain names takes precedence when both keys exist, and each
        /// such name becomes an item that is checked and enabled. In exportConfigurations,
        /// isChecked and isEnabled are required booleans.
        /// </summary>
        public static List<WorkflowItem> ReadExportConfigurations(JObject testCaseDefinitionObject)
        {
            List<WorkflowItem> workflows = new List<WorkflowItem>();
            if (testCaseDefinitionObject["workflow"] != null)//old format support
            {
                var infoJasonArr = (JArray)testCaseDefinitionObject["workflow"];

                foreach (var name in infoJasonArr)
                {
                    var workflowName = (string)name;
                    var workflow = new WorkflowItem(workflowName, true, true);
                    workflows.Add(workflow);
                }
            }
            else if (testCaseDefinitionObject["exportConfigurations"] != null)
            {
                var infoJasonArr = (JArray)testCaseDefinitionObject["exportConfigurations"];

                foreach (JObject infoObj in infoJasonArr)
                {
                    var name = (string)infoObj["name"];
                    var isChecked = (bool)infoObj["isChecked"];
                    var isEnabled = (bool)infoObj["isEnabled"];
                    var workflow = new WorkflowItem(name, isChecked, isEnabled);
                    workflows.Add(workflow);
                }
            }
            return workflows;
        }

        /// <summary>
        /// Returns an empty dictionary when params is missing or is not an array, because the as
        /// cast yields null in both cases.
        /// </summary>
        public static Dictionary<string, string> ReadWorkflowParams(JObject workflowObject)
        {
            var parametersArray = workflowObject[WORKFLOW_PARAMS] as JArray;
            return ReadParametersArray(parametersArray);
        }

        /// <summary>
        /// Entries with an empty name or an empty value are skipped, and a repeated name keeps its
        /// last value. For example, [{a:1},{a:2},{b:""}] gives {a:2}. Each entry must be a JSON
        /// object for the foreach cast.
        /// </summary>
        private static Dictionary<string, string> ReadParametersArray(JArray parametersArray)
        {
            var workflowParams = new Dictionary<string, string>();
            if (parametersArray != null)
            {
                foreach (JObject paramObj in parametersArray)
                {
                    var key = (string)paramObj["name"];
                    var value = (string)paramObj["value"];
                    if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
                    {
                        if (workflowParams.ContainsKey(key))
                        {
                            workflowParams[key] = value;
                        }
                        else
                        {
                            workflowParams.Add(key, value);
                        }
                    }
                }
            }

            return workflowParams;
        }

        /// <summary>
        /// Three sources, tried in order. A dataFileTypes array wins. Otherwise, outside baseline
        /// mode, the legacy dataFiles name list is read and resolved under the dataset folder.
        /// Otherwise, in baseline mode only, every file in the baseline folder is taken. A
        /// non-baseline section with neither key gives an empty list.
        /// </summary>
        public static List<DataFile> ReadDataFileTypes(JObject workflowObject, DirectoryInfo testCaseFolder, bool isBaseline = false)
        {
            var dataFiles = new List<DataFile>();
            if (workflowObject[DATAFILE_TYPES] != null)
            {
                var dataFileTypesArray = (JArray)workflowObject[DATAFILE_TYPES];
                foreach (JObject dataFileObj in dataFileTypesArray)
                {
                    var dataFile = ReadDataFile(dataFileObj, testCaseFolder, isBaseline);
                    dataFiles.Add(dataFile);
                }
                return dataFiles;
            }
            else if (workflowObject["dataFiles"] != null && isBaseline == false)
            {
                var dataFilesArray = (JArray)workflowObject["dataFiles"];

                for (int i = 0; i < dataFilesArray.Count; i++)
                {
                    var name = (string)dataFilesArray[i];
                    // The prefix-stripped folder path is joined with \dataset\ by string
                    // concatenation rather than Path.Combine, so the separator is always a
                    // backslash.
                    dataFiles.Add(new DataFile(new FileInfo(testCaseFolder.FullName.Replace(@"\\?\UNC\", @"\\").Replace(@"\\?\", "") + @"\dataset\" + name)));
                }
                return dataFiles;
            }
            else
            {
                if (isBaseline)
                {
                    DirectoryInfo baselineFolder = new DirectoryInfo(testCaseFolder.FullName.Replace(@"\\?\UNC\", @"\\").Replace(@"\\?\", "") + @"\baseline");
                    if (baselineFolder.Exists)
                    {
                        // File enumeration order is whatever the filesystem returns; nothing here
                        // sorts the files. A missing baseline folder gives an empty list rather
                        // than an error.
                        var files = baselineFolder.EnumerateFiles().ToList();
                        foreach (FileInfo file in files)
                        {
                            dataFiles.Add(new DataFile(file));
                        }
                    }
                }
            }
            return dataFiles;
        }

        /// <summary>
        /// Only a Static data file is tied to a path, under dataset or baseline depending on
        /// isBaseline. Any other type produces a DataFile identified only by its dataFileID.
        /// </summary>
        public static DataFile ReadDataFile(JObject dataFileObj, DirectoryInfo testCaseFolder, bool isBaseline = false)
        {
            FileType type = FileType.Dynamic;
            string fileTypeString = (string)dataFileObj["dataFileType"];
            if (!string.IsNullOrEmpty(fileTypeString))
            {
                // Enum.TryParse assigns type even when parsing fails, setting it to FileType's
                // zero value, so the Dynamic preset holds only when dataFileType is missing or
                // empty.
                Enum.TryParse(fileTypeString, out type);
            }
            var name = (string)dataFileObj["dataFileID"];

            if (type == FileType.Static)
            {
                if (!isBaseline)
                {
                    return new DataFile(new FileInfo(testCaseFolder.FullName.Replace(@"\\?\UNC\", @"\\").Replace(@"\\?\", "") + @"\dataset\" + name));
                }
                else
                {
                    return new DataFile(new FileInfo(testCaseFolder.FullName.Replace(@"\\?\UNC\", @"\\").Replace(@"\\?\", "") + @"\baseline\" + name));
                }
            }
            else
            {
                return new DataFile(name);
            }
        }

        /// <summary>
        /// Returns on the first allowErrors entry. Other setting names, such as allowNoData, are
        /// ignored here, and a missing settings key means false.
        /// </summary>
        private static bool ReadSettings(JObject workflowObject)
        {
            //settings is now an array of settings with name and title
            if (workflowObject["settings"] != null)
            {
                var settings = (JArray)workflowObject["settings"];
                for (int i = 0; i < settings.Count; i++)
                {
                    var setting = (JObject)settings[i];
                    var name = (string)setting["name"];
                    if (name.Equals("allowErrors"))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null without a runConfigurations object. When the object is present, isSync is
        /// required to be a boolean, and endpoint may still come back null or empty, which the
        /// callers treat as no endpoint.
        /// </summary>
        private static string ReadRunConfigurations(JObject workflowObject, out bool isSynk)
        {
            isSynk = false;
            if (workflowObject["runConfigurations"] != null)
            {
                var runConfigsObj = (JObject)workflowObject["runConfigurations"];
                isSynk = (bool)runConfigsObj["isSync"];
                return (string)runConfigsObj["endpoint"];
            }
            return null;
        }

        /// <summary>
        /// Returns one SimpleExtract per performanceDefinitions entry. Without that array but with
        /// params, it returns a single extract built from the section's params. With neither it
        /// returns an empty list, never null.
        /// </summary>
        private static List<SimpleExtract> ReadPerformanceDefinition(JObject workflowObject)
        {
            if (workflowObject[PERFORMANCE_DEFS] != null)
            {
                var extracts = new List<SimpleExtract>();

                var performanceDefinitionsArray = (JArray)workflowObject[PERFORMANCE_DEFS];

                for (int i = 0; i < performanceDefinitionsArray.Count; i++)
                {
                    var extract = new SimpleExtract();
                    var extractDefinition = (JObject)performanceDefinitionsArray[i];
                    //name
                    if (extractDefinition["name"] != null)
                    {
                        extract.Name = (string)extractDefinition["name"];
                    }

                    //runs = runs_count
                    int runs;
                    // Each numeric field is read through its string form with Int32.TryParse. A
                    // missing or unparsable value leaves the SimpleExtract's own default in place,
                    // except rampUpPeriod and requestMode, which get explicit fallbacks below.
                    if (extractDefinition["runs"] != null && Int32.TryParse((string)extractDefinition["runs"], out runs))
                    {
                        extract.RunsCount = runs;
                    }

                    //users = users_count
                    int users = 0;
                    // users is read before rampUpPeriod because the ramp-up fallback is derived
                    // from it; it stays 0 when missing or invalid.
                    if (extractDefinition["users"] != null && Int32.TryParse((string)extractDefinition["users"], out users))
                    {
                        extract.UsersCount = users;
                    }

                    //rampUpPeriod = ramp_up_period
                    int rampUpPeriod;
                    if (extractDefinition["rampUpPeriod"] != null && Int32.TryParse((string)extractDefinition["rampUpPeriod"], out rampUpPeriod))
                    {
                        extract.RampUpPeriod = rampUpPeriod;
                    }
                    else
                    {
                        // The fallback is half the users, with a floor of 1. For example, users 10
                        // gives 5, users 3 gives 1, and a missing users value gives max(0,1) = 1.
                        extract.RampUpPeriod = Math.Max(users / 2, 1);
                    }

                    //service
                    int service;
                    if (extractDefinition["service"] != null && Int32.TryParse((string)extractDefinition["service"], out service))
                    {
                        extract.ServiceType = (ServiceType)service;
                    }

                    //requestMode = request_mode
                    int requestModeIndex;
                    if (extractDefinition["requestMode"] != null && Int32.TryParse((string)extractDefinition["requestMode"], out requestModeIndex))
                    {
                        extract.RequestModeIndex = requestModeIndex;
                    }
                    else
                    {
                        // -1 marks an unspecified request mode so that the sync handling below can
                        // pick one.
                        extract.RequestModeIndex = -1;
                    }

                    //requesttype = request_type
                    if (extractDefinition["requestType"] != null && Int32.TryParse((string)extractDefinition["requestType"], out int requestTypeIndex))
                    {
                        extract.RequestTypeIndex = requestTypeIndex;
                    }

                    //connect timeout
                    int connectTimeout;
                    if (extractDefinition["connectTimeout"] != null && Int32.TryParse((string)extractDefinition["connectTimeout"], out connectTimeout))
                    {
                        extract.ConnectTimeout = connectTimeout;
                    }

                    //read timeout
                    int readTimeout;
                    if (extractDefinition["readTimeout"] != null && Int32.TryParse((string)extractDefinition["readTimeout"], out readTimeout))
                    {
                        extract.ReadTimeout = readTimeout;
                    }

                    //format
                    int mode;
                    if (extractDefinition["outputFormat"] != null && Int32.TryParse((string)extractDefinition["outputFormat"], out mode))
                    {
                        extract.OutputFormat = (OutputFormat)mode;
                    }

                    //save responses
                    if (extractDefinition["isSaveResponse"] != null)
                    {
                        extract.IsSaveResponse = (bool)extractDefinition["isSaveResponse"];
                    }

                    //baseline file name
                    if (extractDefinition["baselineFileName"] != null)
                    {
                        extract.BaselineFileName = (string)extractDefinition["baselineFileName"];
                    }

                    //baseline parameters
                    if (extractDefinition["tolerances"] != null)
                    {
                        var baselineArray = (JObject)extractDefinition["tolerances"];

                        var baselineParameters = new List<BaselineParameter>();

                        foreach (KeyValuePair<string, JToken> baselineObj in baselineArray)
                        {
                            var name = baselineObj.Key;
                            var tolerance = baselineObj.Value;
                            double tolerance_double;

                            // A tolerance that does not parse as a double still keeps its
                            // parameter, just without a tolerance. Parsing uses the invariant
                            // culture.
                            var baselineParameter = double.TryParse((string)tolerance, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out tolerance_double) ? new BaselineParameter(name, tolerance_double) : new BaselineParameter(name);
                            baselineParameters.Add(baselineParameter);
                        }

                        extract.HasBaseline = true;
                        extract.BaselineParameters = baselineParameters;
                    }

                    //sync
                    if (extractDefinition["sync"] != null)
                    {
                        extract.IsSync = (bool)extractDefinition["sync"];
                        // With sync present and no explicit requestMode, the index becomes 0 for
                        // sync true and 2 for sync false; an explicit requestMode always stays.
                        // Since this runs after the requestMode read, reordering these blocks
                        // would change the result.
                        extract.RequestModeIndex = extract.RequestModeIndex == -1 ? extract.IsSync ? 0 : 2 : extract.RequestModeIndex;
                    }
                    if (extractDefinition["extractWaitTimeout"] != null)
                    {
                        // extractWaitTimeout is cast directly to int, unlike the TryParse fields,
                        // so a non-numeric value throws instead of being skipped.
                        extract.ExtractWaitTimeout = (int)extractDefinition["extractWaitTimeout"];
                    }

                    //params
                    if (extractDefinition[WORKFLOW_PARAMS] != null)
                    {
                        extract.Parameters = ReadWorkflowParams(extractDefinition);
                        if (extract.Parameters != null && extract.Parameters.ContainsKey("FeedType"))
                        {
                            // When a FeedType parameter exists, the object name is derived from it
                            // for the Extract action.
                            extract.ObjectName = FeedTypeConverter.FeedTypeToObjectName(extract.Parameters["FeedType"], ActionType.Extract);
                        }
                    }

                    extracts.Add(extract);
                }

                return extracts;
            }
            else if (workflowObject[WORKFLOW_PARAMS] != null)
            {
                //old test case didn't have support for complex extract.
                var extracts = new List<SimpleExtract>();
                var extract = new SimpleExtract();
                if (workflowObject[WORKFLOW_PARAMS] != null)
                {
                    extract.Parameters = ReadWorkflowParams(workflowObject);
                    if (extract.Parameters != null && extract.Parameters.ContainsKey("FeedType"))
                    {
                        extract.ObjectName = FeedTypeConverter.FeedTypeToObjectName(extract.Parameters["FeedType"], ActionType.Extract);
                    }
                }
                extracts.Add(extract);

                return extracts;
            }

            return new List<SimpleExtract>();
        }

        /// <summary>
        /// Builds PhaseStep objects for a Generate-mode phase in array order. Each field is set
        /// only when its key exists, so missing keys keep PhaseStep's defaults.
        /// BuildStepsDefinitionsArray writes the same keys.
        /// </summary>
        private static List<PhaseStep> ReadStepsDefinitions(JObject workflowObject, DirectoryInfo testCaseFolder)
        {
            var steps = new List<PhaseStep>();
            if (workflowObject[STEPS_DEFS] != null)
            {
                var stepsDefinitionsArr = (JArray)workflowObject[STEPS_DEFS];

                for (int i = 0; i < stepsDefinitionsArr.Count; i++)
                {
                    var phaseStep = new PhaseStep();
                    var stepDefinition = (JObject)stepsDefinitionsArr[i];

                    if (stepDefinition["name"] != null)
                    {
                        phaseStep.Name = (string)stepDefinition["name"];
                    }

                    if (stepDefinition["actionType"] != null)
                    {
                        var actionType = GenerateActionType.CustomWorkflow;
                        // As in ReadDataFile, TryParse overwrites the CustomWorkflow preset with
                        // the enum's zero value when the text does not match a GenerateActionType
                        // name.
                        Enum.TryParse((string)stepDefinition["actionType"], out actionType);
                        phaseStep.ActionType = actionType;
                    }

                    if (stepDefinition["workflowOrStreamName"] != null)
                    {
                        phaseStep.WorkflowOrStreamName = (string)stepDefinition["workflowOrStreamName"];
                    }
                    if (stepDefinition["cmDeliveryStream"] != null)
                    {
                        phaseStep.CMDeliveryStream = (stepDefinition["cmDeliveryStream"]).ToString();
                    }
                    if (stepDefinition["streamingMode"] != null)
                    {
                        phaseStep.StreamingMode = (bool)stepDefinition["streamingMode"];
                    }
                    // objectName is read only after the action type, stream and streaming mode are
                    // set, because IsFeedTypeField_Enabled is a property of the step being filled
                    // and is checked against those earlier assignments.
                    if (phaseStep.IsFeedTypeField_Enabled)
                    {
                        // object name is relevant only in mapping stage
                        if (stepDefinition["objectName"] != null)
                        {
                            phaseStep.ObjectName = (string)stepDefinition["objectName"];
                        }
                    }
                    if (stepDefinition[DATASOURCE] != null)
                    {
                        phaseStep.DataSource = (string)stepDefinition[DATASOURCE];
                    }
                    if (stepDefinition[DATAFILE_MASK] != null)
                    {
                        phaseStep.DataFileMask = (string)stepDefinition[DATAFILE_MASK];
                    }
                    if (stepDefinition[DATAFILE_TYPES] != null)
                    {
                        var dataFiles = ReadDataFileTypes(stepDefinition, testCaseFolder);
                        if (dataFiles != null) phaseStep.DataFiles = dataFiles;
                    }

                    //for Extract action type we have performance definitions
                    if (phaseStep.ActionType == GenerateActionType.Extract && stepDefinition[PERFORMANCE_DEFS] != null)
                    {
                        var extracts = ReadPerformanceDefinition(stepDefinition);
                        if (extracts != null) phaseStep.ExtractModel = new ComplexExtract(phaseStep.WorkflowOrStreamName, extracts);
                    }
                    //for accounting_setup we have entities
                    else if (phaseStep.ActionType == GenerateActionType.AccountingSetup)
                    {
                        var entitiesArray = stepDefinition[ENTITIES] as JArray;
                        phaseStep.Entities = ReadEntitiesArray(entitiesArray);
                    }
                    //for accounting_processing we have accounting events model
                    else if (phaseStep.ActionType == GenerateActionType.AccountingProcessing)
                    {
                        var eventsModelObject = stepDefinition[ACCOUNTING_EVENTS_MODEL] as JObject;
                        phaseStep.AccountingEventsModel = ReadAccountingEventsModel(eventsModelObject);
                    }
                    if (stepDefinition[WORKFLOW_PARAMS] != null)
                    {
                        var stepParameters = ReadWorkflowParams(stepDefinition);
                        if (stepParameters != null) phaseStep.WorkflowParameters = stepParameters;
                    }
                    if (stepDefinition["comment"] != null)
                    {
                        phaseStep.Comment = (string)stepDefinition["comment"];
                    }
                    if (stepDefinition[SQL_CONFIGRECORD] != null)
                    {
                        // The SQL config record is stored as a JSON string, not a nested object,
                        // so it is parsed a second time here. BuildStepsDefinitionsArray writes it
                        // with ToString to match.
                        phaseStep.SQLConfigRecord = new ConfigRecord(JObject.Parse((string)stepDefinition[SQL_CONFIGRECORD]));
                    }
                    // Any step that carries an accounting events model gets it here whatever its
                    // action type, which is how STAREvent steps get back the events written for
                    // them. AccountingProcessing steps read the same key twice with the same
                    // result.
                    if (stepDefinition[ACCOUNTING_EVENTS_MODEL] != null)
                    {
                        phaseStep.AccountingEventsModel = ReadAccountingEventsModel(stepDefinition[ACCOUNTING_EVENTS_MODEL] as JObject);
                    }
                    steps.Add(phaseStep);
                }
            }

            return steps;
        }

        /// <summary>
        /// Builds the single workflow description for an Existing-mode phase. Parameters and data
        /// files are null, not empty, when their keys are absent, and the action type defaults to
        /// CustomWorkflow without an existingPhaseDefinition.
        /// </summary>
        public static ExistingPhaseStep ReadPhaseAsStep(JObject workflowObject, DirectoryInfo testCaseFolder)
        {
            var workflowName = (workflowObject["name"] != null) ? (string)workflowObject["name"] : string.Empty;
            var workflowParams = workflowObject[WORKFLOW_PARAMS] != null ? ReadWorkflowParams(workflowObject) : null;
            var dataFiles = workflowObject[DATAFILE_TYPES] != null ? ReadDataFileTypes(workflowObject, testCaseFolder) : null;

            var actionType = ExistingActionType.CustomWorkflow;
            ComplexExtract extractModel = null;
            IEnumerable<string> entities = null;
            AccountingEventsModel accountingEventsModel = null;

            if (workflowObject[EXISTING_PHASE_DEFINITION] != null)
            {
                var actionTypeObj = (JObject)workflowObject[EXISTING_PHASE_DEFINITION];
                if (actionTypeObj["actionType"] != null)
                {
                    // On a failed parse TryParse sets actionType to ExistingActionType's zero
                    // value rather than keeping the CustomWorkflow preset.
                    Enum.TryParse((string)actionTypeObj["actionType"], out actionType);
                }

                if (actionType == ExistingActionType.Extract)
                {
                    // Performance definitions, entities and the events model are read from inside
                    // existingPhaseDefinition, not from the workflow section itself.
                    var extracts = ReadPerformanceDefinition(actionTypeObj);
                    extractModel = new ComplexExtract(workflowName, extracts);
                }
                else if (actionType == ExistingActionType.AccountingSetup)
                {
                    var entitiesArray = actionTypeObj[ENTITIES] as JArray;
                    entities = ReadEntitiesArray(entitiesArray);
                }
                else if (actionType == ExistingActionType.AccountingProcessing)
                {
                    var eventsModelObject = actionTypeObj[ACCOUNTING_EVENTS_MODEL] as JObject;
                    accountingEventsModel = ReadAccountingEventsModel(eventsModelObject);
                }
            }

            return new ExistingPhaseStep(workflowName, actionType, dataFiles, workflowParams, extractModel, entities, accountingEventsModel);
        }

        /// <summary>
        /// Builds comparison details in array order, skipping entries flagged as performance
        /// comparisons. An entry with compareType uses the simple constructor; any other entry is
        /// read as a left-versus-right file comparison.
        /// </summary>
        public static List<ComparisonDetail> ReadComparisonDetails(JObject comparisonWorkflowObject)
        {
            var comparisonDetails = new List<ComparisonDetail>();
            if (comparisonWorkflowObject["comparisonDetails"] != null)
            {
                var comparisonDetailsArray = (JArray)comparisonWorkflowObject["comparisonDetails"];

                for (int i = 0; i < comparisonDetailsArray.Count; i++)
                {
                    var compareDetailsObj = (JObject)comparisonDetailsArray[i];
                    //skip performance comparisons
                    var isPerformanceComparison = false;
                    if (compareDetailsObj["isPerformanceComparison"] != null)
                    {
                        isPerformanceComparison = (bool)compareDetailsObj["isPerformanceComparison"];
                    }
                    if (isPerformanceComparison)
                    {
                        continue;
                    }
                    //end of skipping performance comparisons

                    var comparisonID = (string)null;
                    if (compareDetailsObj["comparisonID"] != null)
                    {
                        comparisonID = (string)compareDetailsObj["comparisonID"];
                    }

                    if (compareDetailsObj["compareType"] != null)
                    {
                        //without isFlowXML
                        var compareType = (string)compareDetailsObj["compareType"];
                        var compareTypeString = "";
                        var baselineFile = "";
                        // compareType is matched case-insensitively and stored in a canonical
                        // spelling. ItoO takes its file from incomingFileName, the other two from
                        // baselineFileName. An unknown type leaves both the type string and the
                        // file empty.
                        if (compareType.ToUpper() == "ITOO")
                        {
                            compareTypeString = "ItoO";
                            baselineFile = (string)compareDetailsObj["incomingFileName"];
                        }
                        else if (compareType.ToUpper() == "BASELINE")
                        {
                            compareTypeString = "Baseline";
                            baselineFile = (string)compareDetailsObj["baselineFileName"];
                        }
                        else if (compareType.ToUpper() == "FILE_TO_FILE")
                        {
                            compareTypeString = "FILE_TO_FILE";
                            baselineFile = (string)compareDetailsObj["baselineFileName"];
                        }

                        // Without an explicit comparisonID the file name becomes the ID. For
                        // example, a Baseline entry with baselineFileName out.csv and no ID gets
                        // ID out.csv.
                        if (comparisonID == null)
                        {
                            comparisonID = baselineFile;
                        }

                        var innerLogType = "";
                        var innerLogDetail = "";
                        // Only the first task key present is used, in this order: preprocessing
                        // TSR, processing TSR, reporting TSR, reporting extract, reporting file
                        // name. Any later keys are ignored.
                        if (compareDetailsObj["preprocessingTaskTSR"] != null)
                        {
                            innerLogType = "Preprocessing Task TSR";
                            innerLogDetail = (string)compareDetailsObj["preprocessingTaskTSR"];
                        }
                        else if (compareDetailsObj["processingTaskTSR"] != null)
                        {
                            innerLogType = "Processing Task TSR";
                            innerLogDetail = (string)compareDetailsObj["processingTaskTSR"];
                        }
                        else if (compareDetailsObj["reportingTaskTSR"] != null)
                        {
                            innerLogType = "Reporting Task TSR";
                            innerLogDetail = (string)compareDetailsObj["reportingTaskTSR"];
                        }
                        else if (compareDetailsObj["reportingTask"] != null)
                        {
                            innerLogType = "Reporting Task Extract";
                            innerLogDetail = (string)compareDetailsObj["reportingTask"];
                        }
                        else if (compareDetailsObj["reportingFileName"] != null)
                        {
                            innerLogType = "Reporting File Name";
                            innerLogDetail = (string)compareDetailsObj["reportingFileName"];
                        }

                        var matchingDefinition = string.Empty;
                        if (compareDetailsObj["matchingDefinition"] != null)
                        {
                            matchingDefinition = (string)compareDetailsObj["matchingDefinition"];
                        }
                        var comparisonDetail = new ComparisonDetail(comparisonID, compareTypeString, baselineFile, innerLogType, innerLogDetail, null, matchingDefinition);
                        comparisonDetails.Add(comparisonDetail);
                        //end of without is flowXML
                    }
                    else
                    {
                        //with isFlowXML
                        var leftSideType = (FileTypeEnum)Enum.Parse(typeof(FileTypeEnum), (string)compareDetailsObj["leftFileType"]);
                        var leftSideSource = (FileSourceEnum)Enum.Parse(typeof(FileSourceEnum), (string)compareDetailsObj["leftFileSource"]); ;
                        var leftSideTask = (string)compareDetailsObj["leftFileTaskName"];
                        var rightSideType = (FileTypeEnum)Enum.Parse(typeof(FileTypeEnum), (string)compareDetailsObj["rightFileType"]); ;
                        var rightSideSource = (FileSourceEnum)Enum.Parse(typeof(FileSourceEnum), (string)compareDetailsObj["rightFileSource"]);
                        var rightSideTask = (string)compareDetailsObj["rightFileTaskName"];
                        var localMatchingDef = string.Empty;
                        if (compareDetailsObj["matchingDefinition"] != null)
                        {
                            localMatchingDef = (string)compareDetailsObj["matchingDefinition"];
                        }

                        // The XPath list is a set, so repeated paths in the JSON collapse to one
                        // and the order is not kept.
                        var xPathsToCompare = new HashSet<string>();
                        if (compareDetailsObj["xPathsToCompare"] != null)
                        {
                            var xPathsToCompareJson = (JArray)compareDetailsObj["xPathsToCompare"];

                            for (int j = 0; j < xPathsToCompareJson.Count; j++)
                            {
                                xPathsToCompare.Add((string)xPathsToCompareJson[j]);
                            }
                        }

                        bool rolloverApprovals = false;
                        if (compareDetailsObj["rolloverApprovals"] != null)
                        {
                            rolloverApprovals = (bool)compareDetailsObj["rolloverApprovals"];
                        }
                        var comparisonDetail = new ComparisonDetail(comparisonID, leftSideType, leftSideSource, leftSideTask, rightSideType, rightSideSource, rightSideTask, null, localMatchingDef, xPathsToCompare, rolloverApprovals);
                        comparisonDetails.Add(comparisonDetail);
                    }
                }
            }
            return comparisonDetails;
        }

        /// <summary>
        /// Builds the acquire section under a fixed workflow name. The HaveConfig=Y parameter and
        /// the configuration array are added together, and only when at least one non-null record
        /// produced JSON.
        /// </summary>
        public static JObject BuildAcquireWorkflow(IEnumerable<ConfigRecord> configRecords = null, string comment = null)
        {
            string workflowName = @"welrilor_acquire_workflow";

            JObject acquireWorkflowObject = new JObject();
            acquireWorkflowObject.Add("name", workflowName);

            var acquireConfigurationsArray = BuildAcquireConfigurationsArray(configRecords);
            // If every record is null, the helper returns an empty array rather than null, and
            // this count check still leaves out the parameter and the configurations.
            if ((acquireConfigurationsArray != null) && (acquireConfigurationsArray.Count > 0))
            {
                var tempParams = new Dictionary<string, string>();
                tempParams.Add("HaveConfig", "Y");
                var tempParamsArray = BuildWorkflowParamsArray(tempParams);
                if (tempParamsArray != null)
                {
                    acquireWorkflowObject.Add(WORKFLOW_PARAMS, tempParamsArray);
                }
                acquireWorkflowObject.Add("acquireConfigurations", acquireConfigurationsArray);
            }

            if (!string.IsNullOrEmpty(comment))
            {
                acquireWorkflowObject.Add("comment", comment);
            }

            return acquireWorkflowObject;
        }
        
        public static JObject BuildAcquireWorkflow(TestCasePhase phase)
        {
            return BuildAcquireWorkflow(phase.ConfigRecords, phase.Comment);
        }

        /// <summary>
        /// With an empty workflow name the result is an empty JObject with no keys at all.
        /// Otherwise delegateExecutionToTestPlan is always written, and the other keys only when
        /// they carry data.
        /// </summary>
        public static JObject BuildPreprocessingWorkflow(string workflowName,
            bool delegateToTestPlan,
            List<DataFile> dataFiles = null,
            bool allowErrors = false,
            Dictionary<string, string> workflowParams = null,
            ActionType actionType = ActionType.CustomWorkflow,
            string comment = null,
            bool isSync = false,
            string endpoint = null)
        {
            var preprocessingWorkflowObject = new JObject();
            if (!string.IsNullOrEmpty(workflowName))
            {
                preprocessingWorkflowObject.Add("actionType", actionType.ToString());
                preprocessingWorkflowObject.Add("name", workflowName);

                if (!string.IsNullOrEmpty(comment))
                {
                    preprocessingWorkflowObject.Add("comment", comment);
                }

                preprocessingWorkflowObject.Add("delegateExecutionToTestPlan", delegateToTestPlan);

                // An empty but non-null endpoint is still written here, while the readers ignore
                // an empty endpoint on load.
                if (endpoint != null)
                {
                    var runConfigurationsObject = BuildRunConfigurationsObject(isSync, endpoint);
                    if (runConfigurationsObject != null)
                    {
                        preprocessingWorkflowObject.Add("runConfigurations", runConfigurationsObject);
                    }
                }

                // Data files are written twice: as a plain name list under dataFiles when the list
                // is non-null, and as typed objects under dataFileTypes, which is always present.
                // ReadDataFileTypes prefers the typed form.
                var dataFilesArray = BuildDataFilesArray(dataFiles);
                if (dataFilesArray != null)
                {
                    preprocessingWorkflowObject.Add("dataFiles", dataFilesArray);
                }
                var dataFileTypesArray = BuildDataFileTypesArray(dataFiles);
                preprocessingWorkflowObject.Add(DATAFILE_TYPES, dataFileTypesArray);

                // A null settings array means allowErrors was false, so the key is left out and
                // ReadSettings returns false on reload.
                var settingsArray = BuildSettingsArray(allowErrors);
                if (settingsArray != null)
                {
                    preprocessingWorkflowObject.Add("settings", settingsArray);
                }

                var workflowParamsArray = BuildWorkflowParamsArray(workflowParams);
                if (workflowParamsArray != null)
                {
                    preprocessingWorkflowObject.Add(WORKFLOW_PARAMS, workflowParamsArray);
                }
            }
            return preprocessingWorkflowObject;
        }

        /// <summary>
        /// For a single step, delegation and allowErrors are fixed to false and no endpoint is
        /// written. Extract steps then swap the generic params for extract-specific output.
        /// </summary>
        public static JObject BuildPreprocessingWorkflow(TestCaseStep step)
        {
            var phaseObject = step != null ? BuildPreprocessingWorkflow(step.WorkflowName, false, step.DataFiles, false, step.WorkflowParameters, step.ActionType, step.Comment) : null;
            if (phaseObject != null)
            {
                if (step.ActionType == ActionType.Extract)
                {
                    // extractType records whether the step runs as a performance test, decided by
                    // IsJMeterStep.
                    var extractType = step.IsJMeterStep ? "performance" : "functional";
                    phaseObject.Add("extractType", extractType);

                    // Extract steps never keep their ordinary workflow params. Only the one
                    // generic multi-extract workflow named here gets a params array, generated
                    // from the extract model and the global swagger data.
                    if (phaseObject[WORKFLOW_PARAMS] != null)
                    {
                        phaseObject.Remove(WORKFLOW_PARAMS);
                    }

                    if (step.WorkflowName == "eagle_wrf_generic_extract")
                    {
                        var multiExtractParametersArray = BuildMultiExtractParamsArray(step);
                        if (multiExtractParametersArray != null)
                        {
                            phaseObject.Add(WORKFLOW_PARAMS, multiExtractParametersArray);
                        }
                    }

                    var performanceDefinitionsArray = BuildPerformanceDefinitionArray(step);

                    if (performanceDefinitionsArray != null)
                    {
                        phaseObject.Add(PERFORMANCE_DEFS, performanceDefinitionsArray);
                    }
                }
            }

            return phaseObject;
        }

        /// <summary>
        /// Returns null for a null phase. In Existing mode the parameters come from
        /// ExistingWorkflowDefinition, which must then be non-null. Generate mode writes no params
        /// and stores per-step parameters inside stepsDefinitions instead.
        /// </summary>
        public static JObject BuildPreprocessingWorkflow(TestCasePhase phase, string testCaseName)
        {
            if (phase != null)
            {
                var workflowName = phase.GetWorkflowName(testCaseName);
                var phaseObject = BuildPreprocessingWorkflow(workflowName, phase.DelegateToTestPlan, phase.DataFiles, phase.AllowErrors,
                    phase.Mode == TestCasePhase.ModeEnum.Generate ? null : phase.ExistingWorkflowDefinition.WorkflowParameters, comment: phase.Comment, isSync: phase.IsSync, endpoint: phase.Endpoint);
                if (phaseObject != null)
                {
                    // MODE is always written, so on reload the testCaseType default for the mode
                    // is never needed.
                    phaseObject.Add(MODE, phase.Mode.ToString());
                    if (phase.Mode == TestCasePhase.ModeEnum.Generate)
                    {
                        var stepsDefinitionsArray = BuildStepsDefinitionsArray(phase);
                        phaseObject.Add(STEPS_DEFS, stepsDefinitionsArray);
                    }
                    else if (phase.Mode == TestCasePhase.ModeEnum.Existing)
                    {
                        var existingPhaseDefinition = BuildExistingPhaseStepDefinition(phase.ExistingWorkflowDefinition);
                        phaseObject.Add(EXISTING_PHASE_DEFINITION, existingPhaseDefinition);
                    }
                }
                return phaseObject;
            }

            return null;
        }

        /// <summary>
        /// Same layout as BuildPreprocessingWorkflow, with negative testing added between the data
        /// files and the settings.
        /// </summary>
        public static JObject BuildProcessingWorkflow(string workflowName,
            bool delegateToTestPlan,
            List<DataFile> dataFiles = null,
            Dictionary<string, List<KeyValuePair<int?, string>>> negativeTesting = null,
            bool allowErrors = false,
            Dictionary<string, string> workflowParams = null,
            ActionType actionType = ActionType.CustomWorkflow,
            string comment = null,
            bool isSync = false,
            string endpoint = null)
        {
            var processingWorkflowObject = new JObject();
            if (!string.IsNullOrEmpty(workflowName))
            {
                processingWorkflowObject.Add("actionType", actionType.ToString());
                processingWorkflowObject.Add("name", workflowName);

                if (!string.IsNullOrEmpty(comment))
                {
                    processingWorkflowObject.Add("comment", comment);
                }

                processingWorkflowObject.Add("delegateExecutionToTestPlan", delegateToTestPlan);

                if (endpoint != null)
                {
                    var runConfigurationsObject = BuildRunConfigurationsObject(isSync, endpoint);
                    if (runConfigurationsObject != null)
                    {
                        processingWorkflowObject.Add("runConfigurations", runConfigurationsObject);
                    }
                }

                var dataFilesArray = BuildDataFilesArray(dataFiles);
                if (dataFilesArray != null)
                {
                    processingWorkflowObject.Add("dataFiles", dataFilesArray);
                }

                var dataFileTypesArray = BuildDataFileTypesArray(dataFiles);
                processingWorkflowObject.Add(DATAFILE_TYPES, dataFileTypesArray);

                //negative testing
                var negativeTestingArray = new JArray();
                // The inverse of the negative-testing reader. Errors with neither a code nor a
                // pattern are skipped, tasks left with no errors are skipped, and the key is
                // written only when at least one task remains.
                if (negativeTesting != null)
                {
                    foreach (var source in negativeTesting.Keys)
                    {
                        var innerErrorsArray = new JArray();
                        foreach (var negativeInfo in negativeTesting[source])
                        {
                            if (!negativeInfo.Key.HasValue && string.IsNullOrEmpty(negativeInfo.Value))
                                continue;

                            var errorsObject = new JObject();
                            // errorCode and patternMatch are each written only when they carry a
                            // value, matching the reader, which treats a missing key as no code or
                            // an empty pattern.
                            if (negativeInfo.Key.HasValue)
                                errorsObject.Add("errorCode", negativeInfo.Key.Value);
                            if (!string.IsNullOrEmpty(negativeInfo.Value))
                                errorsObject.Add("patternMatch", negativeInfo.Value);
                            innerErrorsArray.Add(errorsObject);
                        }
                        if (innerErrorsArray.Count > 0)
                        {
                            var negativeNodeObject = new JObject();
                            negativeNodeObject.Add("taskName", source);
                            negativeNodeObject.Add("errors", innerErrorsArray);
                            negativeTestingArray.Add(negativeNodeObject);
                        }
                    }
                    if (negativeTestingArray.Count > 0)
                        processingWorkflowObject.Add("negativeTesting", negativeTestingArray);
                }

                var settingsArray = BuildSettingsArray(allowErrors);
                if (settingsArray != null)
                {
                    processingWorkflowObject.Add("settings", settingsArray);
                }

                var workflowParamsArray = BuildWorkflowParamsArray(workflowParams);
                if (workflowParamsArray != null)
                {
                    processingWorkflowObject.Add(WORKFLOW_PARAMS, workflowParamsArray);
                }
            }
            return processingWorkflowObject;
        }

        /// <summary>
        /// Single-step processing builder; it passes no negative testing, false for delegation and
        /// allowErrors, and no endpoint.
        /// </summary>
        public static JObject BuildProcessingWorkflow(TestCaseStep step)
        {
            var phaseObject = step != null ? BuildProcessingWorkflow(step.WorkflowName, false, step.DataFiles, null, false, step.WorkflowParameters, step.ActionType, step.Comment) : null;
            if (phaseObject != null)
            {
                if (step.ActionType == ActionType.Extract)
                {
                    var extractType = step.IsJMeterStep ? "performance" : "functional";
                    phaseObject.Add("extractType", extractType);

                    if (phaseObject[WORKFLOW_PARAMS] != null)
                    {
                        phaseObject.Remove(WORKFLOW_PARAMS);
                    }

                    if (step.WorkflowName == "eagle_wrf_generic_extract")
                    {
                        var multiExtractParametersArray = BuildMultiExtractParamsArray(step);
                        if (multiExtractParametersArray != null)
                        {
                            phaseObject.Add(WORKFLOW_PARAMS, multiExtractParametersArray);
                        }
                    }

                    var performanceDefinitionsArray = BuildPerformanceDefinitionArray(step);

                    if (performanceDefinitionsArray != null)
                    {
                        phaseObject.Add(PERFORMANCE_DEFS, performanceDefinitionsArray);
                    }
                }
            }

            return phaseObject;
        }

        /// <summary>
        /// Same structure as the phase-level setup builder, but it also passes the phase's
        /// negative-testing descriptions.
        /// </summary>
        public static JObject BuildProcessingWorkflow(TestCasePhase phase, string testCaseName)
        {
            if (phase != null)
            {
                var workflowName = phase.GetWorkflowName(testCaseName);
                var phaseObject = BuildProcessingWorkflow(workflowName, phase.DelegateToTestPlan, phase.DataFiles, phase.SourceNegativeTestingDescriptions, phase.AllowErrors,
                    phase.Mode == TestCasePhase.ModeEnum.Generate ? null : phase.ExistingWorkflowDefinition.WorkflowParameters, comment: phase.Comment, isSync: phase.IsSync, endpoint: phase.Endpoint);
                if (phaseObject != null)
                {
                    phaseObject.Add(MODE, phase.Mode.ToString());
                    if (phase.Mode == TestCasePhase.ModeEnum.Generate)
                    {
                        var stepsDefinitionsArray = BuildStepsDefinitionsArray(phase);
                        phaseObject.Add(STEPS_DEFS, stepsDefinitionsArray);
                    }
                    else if (phase.Mode == TestCasePhase.ModeEnum.Existing)
                    {
                        var existingPhaseDefinition = BuildExistingPhaseStepDefinition(phase.ExistingWorkflowDefinition);
                        phaseObject.Add(EXISTING_PHASE_DEFINITION, existingPhaseDefinition);
                    }
                }
                return phaseObject;
            }

            return null;
        }

        /// <summary>
        /// Differs from the other phase builders only in its setting: BuildSettingsArray is called
        /// with isAllowNoData true, so a true flag writes allowNoData, which ReadReportingWorkflow
        /// looks for.
        /// </summary>
        public static JObject BuildReportingWorkflow(string workflowName,
            bool delegateToTestPlan,
            List<DataFile> dataFiles = null,
            bool allowNoData = false,
            Dictionary<string, string> workflowParams = null,
            ActionType actionType = ActionType.CustomWorkflow,
            string comment = null,
            bool isSync = false,
            string endpoint = null)
        {
            var reportingWorkflowObject = new JObject();
            if (!string.IsNullOrEmpty(workflowName))
            {
                reportingWorkflowObject.Add("actionType", actionType.ToString());
                reportingWorkflowObject.Add("name", workflowName);

                if (!string.IsNullOrEmpty(comment))
                {
                    reportingWorkflowObject.Add("comment", comment);
                }

                reportingWorkflowObject.Add("delegateExecutionToTestPlan", delegateToTestPlan);

                if (endpoint != null)
                {
                    var runConfigurationsObject = BuildRunConfigurationsObject(isSync, endpoint);
                    if (runConfigurationsObject != null)
                    {
                        reportingWorkflowObject.Add("runConfigurations", runConfigurationsObject);
                    }
                }

                var dataFilesArray = BuildDataFilesArray(dataFiles);
                if (dataFilesArray != null)
                {
                    reportingWorkflowObject.Add("dataFiles", dataFilesArray);
                }

                var dataFileTypesArray = BuildDataFileTypesArray(dataFiles);
                reportingWorkflowObject.Add(DATAFILE_TYPES, dataFileTypesArray);

                var settingsArray = BuildSettingsArray(allowNoData, true);
                if (settingsArray != null)
                {
                    reportingWorkflowObject.Add("settings", settingsArray);
                }

                var workflowParamsArray = BuildWorkflowParamsArray(workflowParams);
                if (workflowParamsArray != null)
                {
                    reportingWorkflowObject.Add(WORKFLOW_PARAMS, workflowParamsArray);
                }
            }
            return reportingWorkflowObject;
        }
        public static JObject BuildReportingWorkflow(TestCasePhase phase, string testCaseName)
        {
            if (phase != null)
            {
                var workflowName = phase.GetWorkflowName(testCaseName);
                var phaseObject = BuildReportingWorkflow(workflowName, phase.DelegateToTestPlan, phase.DataFiles, phase.AllowNoData,
                    phase.Mode == TestCasePhase.ModeEnum.Generate ? null : phase.ExistingWorkflowDefinition.WorkflowParameters, comment: phase.Comment, isSync: phase.IsSync, endpoint: phase.Endpoint);
                if (phaseObject != null)
                {
                    // Distribution locations are written only when the phase has at least one.
                    // Count and the build each enumerate the sequence, so a deferred sequence from
                    // ReadDistributionLocationsArray creates its records twice.
                    if (phase.DistributionLocations != null && phase.DistributionLocations.Count() > 0)
                    {
                        var distributionLocationsArray = BuildDistributionLocationsArray(phase.DistributionLocations);
                        phaseObject.Add(DISTRIBUTION_LOCATIONS, distributionLocationsArray);
                    }

                    phaseObject.Add(MODE, phase.Mode.ToString());
                    if (phase.Mode == TestCasePhase.ModeEnum.Generate)
                    {
                        var stepsDefinitionsArray = BuildStepsDefinitionsArray(phase);
                        phaseObject.Add(STEPS_DEFS, stepsDefinitionsArray);
                    }
                    else if (phase.Mode == TestCasePhase.ModeEnum.Existing)
                    {
                        var existingPhaseDefinition = BuildExistingPhaseStepDefinition(phase.ExistingWorkflowDefinition);
                        phaseObject.Add(EXISTING_PHASE_DEFINITION, existingPhaseDefinition);
                    }
                }
                return phaseObject;
            }

            return null;
        }
        /// <summary>
        /// Writes the comparison section and reports, through matchingDefinitionsArray, the
        /// matching definition files the details need that are not core matchings. The out array is
        /// created first, so it is non-null even when the name is empty and nothing else is
        /// written.
        /// </summary>
        public static JObject BuildComparisonWorkflow(out JArray matchingDefinitionsArray, string workflowName = @"welrilor_compare_workflow", bool allowFailedComparisons = false, List<DataFile> baselineFiles = null, IEnumerable<ComparisonDetail> comparisonDetails = null, Dictionary<string, string> workflowParams = null, string comment = null, bool ignoreErrorsOnBuild = false)
        {
            var comparisonWorkflowObject = new JObject();
            matchingDefinitionsArray = new JArray();
            // Core matchings are fetched once per build, before the loop, so every detail is
            // checked against the same list.
            var coreMatchings = Utils.GetCoreMatchings();
            if (!string.IsNullOrEmpty(workflowName))
            {
                comparisonWorkflowObject.Add("actionType", ActionType.Compare.ToString());

                comparisonWorkflowObject.Add("name", workflowName);

                if (!string.IsNullOrEmpty(comment))
                {
                    comparisonWorkflowObject.Add("comment", comment);
                }

                var dataFilesArray = BuildDataFileTypesArray(baselineFiles);
                comparisonWorkflowObject.Add(DATAFILE_TYPES, dataFilesArray);

                if (comparisonDetails != null)
                {
                    var comparisonDetailsArray = new JArray();
                    var uniqueComparisonIDSet = new HashSet<string>();
                    foreach (var comparisonDetail in comparisonDetails)
                    {
                        // Unless validation is skipped, an invalid detail or a repeated
                        // ComparisonID stops the whole build with an exception. Details handled
                        // before that point have already added their matching definitions to the
                        // out array.
                        if (!ignoreErrorsOnBuild)
                        {
                            string comparisonDetailErrors;
                            if (!comparisonDetail.IsValid(out comparisonDetailErrors))
                            {
                                throw new Exception("Failed to build comparison workflow. Reason: " + comparisonDetailErrors);
                            }
                            //validation of unique comparison id
                            if (!uniqueComparisonIDSet.Add(comparisonDetail.ComparisonID))
                            {
                                throw new Exception("Failed to build comparison workflow. Reason: Comparison ID '" + comparisonDetail.ComparisonID + "' is not unique");
                            }
                            //end of validation of unique comparison id
                        }

                        // A matching named trades is reported as /matchingdefs/trades.json unless
                        // the core list contains
                        // dynamic/msgcenter/auto_tester/matchingdefs/trades.json, built with the
                        // alternate separator character. The array is not deduplicated, so two
                        // details using the same matching add it twice.
                        if (!string.IsNullOrEmpty(comparisonDetail.MatchingDefinition) && !coreMatchings.Contains($"dynamic/msgcenter/auto_tester/matchingdefs{Path.AltDirectorySeparatorChar}{comparisonDetail.MatchingDefinition}.json"))
                        {
                            matchingDefinitionsArray.Add($"/matchingdefs/{comparisonDetail.MatchingDefinition}.json");
                        }

                        // The serialization form depends on the current region's configuration:
                        // the flag passed is true when that version does not support enhanced
                        // comparison.
                        var comparisonDetailJObject = comparisonDetail.ToJSONObject(!GlobalConfigs.toolbarInfo.CurrentRegionDialog.Configs.IsVersionSupportsEnhancedComparison());
                        comparisonDetailsArray.Add(comparisonDetailJObject);
                    }
                    if (comparisonDetailsArray.Count > 0)
                    {
                        comparisonWorkflowObject.Add("comparisonDetails", comparisonDetailsArray);
                    }
                }

                var tempWorkflowParamsArray = BuildWorkflowParamsArray(workflowParams);
                if (tempWorkflowParamsArray != null)
                {
                    comparisonWorkflowObject.Add(WORKFLOW_PARAMS, tempWorkflowParamsArray);
                }

                // Only allowFailedComparisons is ever written as a setting here, and only when it
                // is true.
                if (allowFailedComparisons)
                {
                    var settingsArray = new JArray();
                    var settingsObj = new JObject();
                    settingsObj.Add("name", "allowFailedComparisons");
                    settingsArray.Add(settingsObj);
                    comparisonWorkflowObject.Add("settings", settingsArray);
                }
            }

            return comparisonWorkflowObject;
        }

        /// <summary>
        /// Single-step overload: it keeps the step's workflow name, never allows failed comparisons
        /// and always validates details.
        /// </summary>
        public static JObject BuildComparisonWorkflow(TestCaseStep step, out JArray matchingDefinitionsArray)
        {
            matchingDefinitionsArray = null;
            return step != null ? BuildComparisonWorkflow(out matchingDefinitionsArray, step.WorkflowName, false, step.DataFiles, step.ComparisonDetails, step.WorkflowParameters, step.Comment) : null;
        }

        /// <summary>
        /// Phase overload: it uses the default workflow name and copies the model's details into a
        /// list before building. When the phase is null it returns null and leaves
        /// matchingDefinitionsArray null.
        /// </summary>
        public static JObject BuildComparisonWorkflow(TestCasePhase phase, out JArray matchingDefinitionsArray, bool ignoreFailsOnBuild)
        {
            matchingDefinitionsArray = null;
            if (phase != null)
            {
                var comparisonWorkflowObject = phase != null ? BuildComparisonWorkflow(out matchingDefinitionsArray, allowFailedComparisons: phase.AllowFailedComparisons,
                    baselineFiles: phase.BaselineFiles, comparisonDetails: phase.ComparisonModel.Details.ToList(), workflowParams: phase.WorkflowParameters, comment: phase.Comment
                    , ignoreErrorsOnBuild: ignoreFailsOnBuild) : null;

                return comparisonWorkflowObject;
            }

            return null;
        }

        /// <summary>
        /// Each record serializes itself through BuildJson. Unlike most builders here, a null
        /// sequence is not handled.
        /// </summary>
        public static JArray BuildDistributionLocationsArray(IEnumerable<DistributionLocationsRecord> records)
        {
            return new JArray(records.Select(x => x.BuildJson()));
        }

        public static JArray BuildEntitiesArray(IEnumerable<string> entities)
        {
            var entitiesArray = new JArray();
            if (entities != null)
            {
                foreach (var entity in entities)
                {
                    entitiesArray.Add(entity);
                }
            }
            return entitiesArray;
        }

        /// <summary>
        /// A null model yields an empty object, which the reader turns back into a model with
        /// isStar2Pace false and no events. Events that fail IsValid are dropped on write.
        /// </summary>
        public static JObject BuildAccountingEventsModel(AccountingEventsModel eventsModel)
        {
            var accountingEventsModelObject = new JObject();

            if (eventsModel != null)
            {
                accountingEventsModelObject.Add("isStar2Pace", eventsModel.IsStar2Pace);
                if (eventsModel.IsStar2Pace)
                {
                    // When the flag is set, the parameters are taken from Star2PaceRecord, which
                    // must then be non-null. Empty parameter pairs are handled by
                    // BuildWorkflowParamsArray.
                    var parametersArray = BuildWorkflowParamsArray(eventsModel.Star2PaceRecord.Parameters);
                    accountingEventsModelObject.Add("star2PaceParameters", parametersArray);
                }
                var eventsArray = new JArray();
                foreach (var eventRecord in eventsModel.Events.Where(x => x.IsValid()))
                {
                    var eventObject = new JObject();
                    eventObject.Add("eventName", eventRecord.EventName);
                    var parametersArray = BuildWorkflowParamsArray(eventRecord.Parameters);
                    eventObject.Add("parameters", parametersArray);
                    eventsArray.Add(eventObject);
                }
                accountingEventsModelObject.Add("events", eventsArray);
            }

            return accountingEventsModelObject;
        }

        /// <summary>
        /// The step must be non-null. actionType is always written; only one of performance
        /// definitions, entities or events is added, chosen by the action type, and an Extract step
        /// without an ExtractModel writes only its action type.
        /// </summary>
        public static JObject BuildExistingPhaseStepDefinition(ExistingPhaseStep step)
        {
            var existingPhaseObject = new JObject();
            existingPhaseObject.Add("actionType", step.ActionType.ToString());
            if (step.ActionType == ExistingActionType.Extract && step.ExtractModel != null)
            {
                var performanceDefinitionsArray = BuildPerformanceDefinitionArray(step.ExtractModel);
                if (performanceDefinitionsArray != null) existingPhaseObject.Add(PERFORMANCE_DEFS, performanceDefinitionsArray);
            }
            else if (step.ActionType == ExistingActionType.AccountingSetup)
            {
                var entitiesArray = BuildEntitiesArray(step.Entities);
                existingPhaseObject.Add(ENTITIES, entitiesArray);
            }
            else if (step.ActionType == ExistingActionType.AccountingProcessing)
            {
                var accountingEventsModelObject = BuildAccountingEventsModel(step.AccountingEventsModel);
                existingPhaseObject.Add(ACCOUNTING_EVENTS_MODEL, accountingEventsModelObject);
            }
            return existingPhaseObject;
        }

        /// <summary>
        /// Inverse of ReadExternalInterface, writing the same keys. AvailableValues and
        /// ParameterMapping must be non-null for the JArray constructors.
        /// </summary>
        public static JArray BuildExternalInterfaceArray(TcExternalInterface externalInterface)
        {
            var externalInterfaceArray = new JArray();
            foreach (TcLaunchParameter param in externalInterface.Parameters)
            {
                var parameterObject = new JObject();
                parameterObject.Add("name", param.Name);
                parameterObject.Add("availableValues", new JArray(param.AvailableValues));
                parameterObject.Add("defaultValue", param.DefaultValue);
                parameterObject.Add("isCustomValueAllowed", param.IsCustomValueAllowed);
                var parameterMappingsArray = new JArray(param.ParameterMapping.Select(x =>
                {
                    var parameterMappingsObject = new JObject();
                    parameterMappingsObject.Add("step", x.Step);
                    parameterMappingsObject.Add("parameterName", x.ParameterName);
                    return parameterMappingsObject;
                }));
                parameterObject.Add("parameterMappings", parameterMappingsArray);
                parameterObject.Add("description", param.Description);

                externalInterfaceArray.Add(parameterObject);
            }
            return externalInterfaceArray;
        }

        /// <summary>
        /// Links are stored under one key per kind. A null entry matches none of the is checks and
        /// is skipped. Two links of the same kind would make JObject.Add throw on the repeated key.
        /// </summary>
        public static JObject BuildExternalLinksObject(IEnumerable<IExternalLink> links)
        {
            JObject linksObj = new JObject();
            foreach (var link in links)
            {
                if (link is JiraLink)
                {
                    var jira = link.BuildLinkObject();
                    linksObj.Add("jira", jira);
                }

                if (link is ISourceControlLink)
                {
                    var sourceControl = link.BuildLinkObject();
                    linksObj.Add("sourceControl", sourceControl);
                }

                if (link is IDataFilesStorageLink)
                {
                    var dataFilesStorage = link.BuildLinkObject();
                    linksObj.Add("dataFilesStorage", dataFilesStorage);
                }
            }

            return linksObj;
        }

        /// <summary>
        /// The window and summary overloads pass all three links, any of which may be null and is
        /// then left out.
        /// </summary>
        public static JObject BuildExternalLinksObject(IEditorTestCaseWindow testCase)
        {
            return BuildExternalLinksObject(new List<IExternalLink>(){
                testCase.JiraLink,
                testCase.SourceControlLink,
                testCase.DataFilesStorageLink
            });
        }

        public static JObject BuildExternalLinksObject(TestCaseSummary testCase)
        {
            return BuildExternalLinksObject(new List<IExternalLink>(){
                testCase.JiraLink,
                testCase.SourceControlLink,
                testCase.DataFilesStorageLink
            });
        }


        /// <summary>
        /// Writes the exportConfigurations form only; the legacy workflow name list is never
        /// produced.
        /// </summary>
        public static JArray BuildExportConfigurationsArray(List<WorkflowItem> items)
        {
            JArray exportConfigurationsArray = new JArray();
            foreach (var item in items)
            {
                var itemObj = new JObject();
                itemObj.Add("name", item.Name);
                itemObj.Add("isChecked", item.IsChecked);
                itemObj.Add("isEnabled", item.IsEnabled);
                exportConfigurationsArray.Add(itemObj);
            }
            return exportConfigurationsArray;
        }

        /// <summary>
        /// Returns null, not an empty array, for a null list so that callers can omit the legacy
        /// dataFiles key entirely.
        /// </summary>
        public static JArray BuildDataFilesArray(List<DataFile> dataFiles)
        {
            JArray dataFilesArray = new JArray();
            if (dataFiles != null)
            {
                foreach (DataFile dataFile in dataFiles)
                {
                    dataFilesArray.Add(dataFile.Name);
                }

                return dataFilesArray;
            }
            else
            {
                return null;
            }
        }

        public static JObject BuildRunConfigurationsObject(bool isSync, string endpoint)
        {
            var runConfigurationsObj = new JObject();
            runConfigurationsObj.Add("endpoint", endpoint);
            runConfigurationsObj.Add("isSync", isSync);
            return runConfigurationsObj;
        }


        /// <summary>
        /// Always returns an array, possibly empty, so dataFileTypes is present in every section
        /// built by these methods.
        /// </summary>
        public static JArray BuildDataFileTypesArray(List<DataFile> dataFiles)
        {
            var dataFilesArray = new JArray();
            if (dataFiles != null)
            {
                foreach (DataFile dataFile in dataFiles)
                {
                    var dataFilesObj = BuildDataFileTypeObject(dataFile);
                    dataFilesArray.Add(dataFilesObj);
                }
            }
            return dataFilesArray;
        }

        /// <summary>
        /// dataFileID holds the file's Name and dataFileType its enum name. ReadDataFile reverses
        /// this and rebuilds a path only for Static files.
        /// </summary>
        public static JObject BuildDataFileTypeObject(DataFile dataFile)
        {
            var dataFilerObj = new JObject();
            dataFilerObj.Add("dataFileID", dataFile.Name);
            dataFilerObj.Add("dataFileType", dataFile.Type.ToString());
            return dataFilerObj;
        }

        /// <summary>
        /// A pair is written when either its name or its value is non-empty, while
        /// ReadParametersArray needs both. So {"A":""} is written here but dropped on reload. A
        /// null dictionary gives null so callers can omit the key.
        /// </summary>
        public static JArray BuildWorkflowParamsArray(Dictionary<string, string> workflowParams)
        {
            var paramsArray = new JArray();
            if (workflowParams != null)
            {
                foreach (KeyValuePair<string, string> entry in workflowParams)
                {
                    if (!string.IsNullOrEmpty(entry.Key) || !string.IsNullOrEmpty(entry.Value))
                    {
                        var paramObj = new JObject();
                        paramObj.Add("name", entry.Key);
                        paramObj.Add("value", entry.Value);
                        paramsArray.Add(paramObj);
                    }
                }
                return paramsArray;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null when the flag is false, so no settings key is written. Otherwise it returns
        /// a single-entry array named allowErrors or, for reporting, allowNoData.
        /// </summary>
        private static JArray BuildSettingsArray(bool value, bool isAllowNoData = false)
        {
            if (value)
            {
                var settingsArr = new JArray();
                if (!isAllowNoData)
                {
                    var settingsObj = new JObject();
                    settingsObj.Add("name", "allowErrors");
                    settingsArr.Add(settingsObj);
                }
                else
                {
                    var settingsObj2 = new JObject();
                    settingsObj2.Add("name", "allowNoData");
                    settingsArr.Add(settingsObj2);
                }

                return settingsArr;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The keys written depend on the model. Performance models write every field, including
        /// tolerances keyed by parameter name. REST models write name and output format; SOAP
        /// models add service, sync and wait timeout. Any other model writes only the parameters.
        /// </summary>
        private static JArray BuildPerformanceDefinitionArray(ComplexExtract extractModel)
        {
            if (extractModel.Extracts != null)
            {
                var performanceDefinitionsArction = new JArray();
                foreach (SimpleExtract extractRow in extractModel.Extracts)
                {
                    var performanceDefinition = new JObject();
                    if (extractModel.IsPerformance)
                    {
                        performanceDefinition.Add("name", extractRow.Name);
                        performanceDefinition.Add("runs", extractRow.RunsCount);
                        performanceDefinition.Add("users", extractRow.UsersCount);
                        performanceDefinition.Add("rampUpPeriod", extractRow.RampUpPeriod);
                        performanceDefinition.Add("service", (int)extractRow.ServiceType);
                        performanceDefinition.Add("sync", extractRow.IsSync);
                        performanceDefinition.Add("requestMode", extractRow.RequestModeIndex);
                        performanceDefinition.Add("requestType", extractRow.RequestTypeIndex);
                        performanceDefinition.Add("outputFormat", (int)extractRow.OutputFormat);
                        performanceDefinition.Add("connectTimeout", extractRow.ConnectTimeout);
                        performanceDefinition.Add("readTimeout", extractRow.ReadTimeout);
                        performanceDefinition.Add("isSaveResponse", extractRow.IsSaveResponse);
                        // Only the file name part of BaselineFilePath is written, so the directory
                        // is not stored. For example, C:\x\base.csv is saved as base.csv.
                        performanceDefinition.Add("baselineFileName", Path.GetFileName(extractRow.BaselineFilePath));
                        if (extractRow.BaselineParameters != null && extractRow.BaselineParameters.Count > 0)
                        {
                            var tolerances = new JObject();
                            foreach (var baselineParam in extractRow.BaselineParameters)
                            {
                                // Tolerances form an object keyed by parameter name, so two
                                // baseline parameters with the same name would make Add throw.
                                tolerances.Add(baselineParam.Name, baselineParam.Tolerance);
                            }
                            performanceDefinition.Add("tolerances", tolerances);
                        }
                    }
                    else if (extractModel.RequestType == DISTestCase.RequestType.REST)
                    {
                        performanceDefinition.Add("name", extractRow.Name);
                        performanceDefinition.Add("outputFormat", (int)extractRow.OutputFormat);
                    }
                    else if (extractModel.RequestType == DISTestCase.RequestType.SOAP)
                    {
                        performanceDefinition.Add("name", extractRow.Name);
                        performanceDefinition.Add("service", (int)extractRow.ServiceType);
                        performanceDefinition.Add("outputFormat", (int)extractRow.OutputFormat);
                        performanceDefinition.Add("sync", extractRow.IsSync);
                        performanceDefinition.Add("extractWaitTimeout", extractRow.ExtractWaitTimeout);
                    }

                    // Parameters are written for every model type, but only when the extract has
                    // at least one.
                    if (extractRow.Parameters != null && extractRow.Parameters.Count > 0)
                    {
                        performanceDefinition.Add(WORKFLOW_PARAMS, BuildWorkflowParamsArray(extractRow.Parameters));
                    }
                    performanceDefinitionsArction.Add(performanceDefinition);
                }

                return performanceDefinitionsArction;
            }
            return null;
        }

        private static JArray BuildPerformanceDefinitionArray(TestCaseStep step)
        {
            return BuildPerformanceDefinitionArray(step.ExtractModel);
        }

        /// <summary>
        /// Asks the step's extract model to generate its parameter set using the global swagger
        /// data, then writes it with the shared parameter writer.
        /// </summary>
        private static JArray BuildMultiExtractParamsArray(TestCaseStep step)
        {
            var swagger = GlobalConfigs.toolbarInfo.Swagger;
            var extractsParams = step.ExtractModel.GenerateExtractsParameters(swagger);
            var multiExtractParametersArray = BuildWorkflowParamsArray(extractsParams);

            return multiExtractParametersArray;
        }

        /// <summary>
        /// Inverse of ReadStepsDefinitions. It returns an empty array for a null phase or one
        /// without steps, and Generate-mode builders always add the result under stepsDefinitions.
        /// </summary>
        internal static JArray BuildStepsDefinitionsArray(TestCasePhase phase)
        {
            var stepsDefinitionsArray = new JArray();
            if (phase != null && phase.Steps.Count > 0)
            {
                foreach (var step in phase.Steps)
                {
                    var stepDefinition = new JObject();
                    stepDefinition.Add("name", step.Name);
                    stepDefinition.Add("actionType", step.ActionType.ToString());
                    stepDefinition.Add("workflowOrStreamName", step.WorkflowOrStreamName);
                    // streamingMode is written only when true, and cmDeliveryStream only for steps
                    // that execute CM. On reload a missing key leaves the PhaseStep default.
                    if (step.StreamingMode) { stepDefinition.Add("streamingMode", step.StreamingMode); }
                    if (step.IsExecuteCM)
                    {
                        stepDefinition.Add("cmDeliveryStream", step.CMDeliveryStream);
                    }
                    if (step.IsFeedTypeField_Enabled)
                    {
                        stepDefinition.Add("objectName", step.ObjectName);
                    }
                    stepDefinition.Add(DATASOURCE, step.DataSource);
                    // The data file mask is blanked when there is no data source, so a leftover
                    // mask is not saved without a source.
                    stepDefinition.Add(DATAFILE_MASK, string.IsNullOrEmpty(step.DataSource) ? string.Empty : step.DataFileMask);
                    var dataFileTypesArray = BuildDataFileTypesArray(step.DataFiles);
                    stepDefinition.Add(DATAFILE_TYPES, dataFileTypesArray);

                    var stepWorkflowParams = BuildWorkflowParamsArray(step.WorkflowParameters);
                    if (stepWorkflowParams != null) stepDefinition.Add(WORKFLOW_PARAMS, stepWorkflowParams);

                    if (step.ActionType == GenerateActionType.Extract && step.ExtractModel != null)
                    {
                        var performanceDefinitionsArray = BuildPerformanceDefinitionArray(step.ExtractModel);
                        if (performanceDefinitionsArray != null) stepDefinition.Add(PERFORMANCE_DEFS, performanceDefinitionsArray);
                    }
                    else if (step.ActionType == GenerateActionType.AccountingSetup)
                    {
                        var entitiesArray = BuildEntitiesArray(step.Entities);
                        stepDefinition.Add(ENTITIES, entitiesArray);
                    }
                    else if (step.ActionType == GenerateActionType.AccountingProcessing)
                    {
                        var accountingEventsModelObject = BuildAccountingEventsModel(step.AccountingEventsModel);
                        stepDefinition.Add(ACCOUNTING_EVENTS_MODEL, accountingEventsModelObject);
                    }
                    stepDefinition.Add("comment", step.Comment);
                    if (step.ActionType == GenerateActionType.SQL)
                    {
                        // SQL steps require a non-null SQLConfigRecord. Its JSON is saved as a
                        // string, which ReadStepsDefinitions parses again.
                        stepDefinition.Add(SQL_CONFIGRECORD, step.SQLConfigRecord.GetRecordJObject().ToString());
                    }
                    // STAREvent steps reuse the accounting events key; the reader restores their
                    // model through its separate check for that key.
                    if (step.ActionType == GenerateActionType.STAREvent)
                    {
                        var events = BuildAccountingEventsModel(step.AccountingEventsModel);
                        stepDefinition.Add(ACCOUNTING_EVENTS_MODEL, events);
                    }

                    stepsDefinitionsArray.Add(stepDefinition);
                }
            }

            return stepsDefinitionsArray;
        }

        /// <summary>
        /// Null or empty input gives null. Null records inside a non-empty input are skipped, so
        /// the result can still be an empty array.
        /// </summary>
        private static JArray BuildAcquireConfigurationsArray(IEnumerable<ConfigRecord> configRecords)
        {
            if ((configRecords != null) && (configRecords.Count() > 0))
            {
                var acquireConfigurationsArray = new JArray();
                foreach (var configRecord in configRecords)
                {
                    if (configRecord != null)
                    {
                        acquireConfigurationsArray.Add(configRecord.GetRecordJObject());
                    }
                }
                return acquireConfigurationsArray;
            }
            else return null;
        }

        /// <summary>
        /// Merges export configurations across several test cases by name. The first occurrence is
        /// kept and marked checked if any test case checks it, and each test case that lists it is
        /// added to its InfoItems. For example, A unchecked in one and checked in another gives one
        /// checked A with two info items.
        /// </summary>
        public static IEnumerable<WorkflowItem> GetExportConfigurations(IEnumerable<JObject> testCaseDefinitions)
        {
            List<WorkflowItem> items = new List<WorkflowItem>();
            foreach (var defintionObject in testCaseDefinitions)
            {
                var infoName = ReadTestCaseName(defintionObject);
                InfoItem infoItem = new InfoItem(infoName);
                WorkflowItem duplicate = null;
                var exportConfigurations = ReadExportConfigurations(defintionObject);
                foreach (var item in exportConfigurations)
                {
                    if (items.Any(x => x.Name == item.Name))
                    {
                        duplicate = items.First(x => x.Name == item.Name);
                        // IsEnabled is taken from the first test case only, while IsChecked is
                        // ORed across all of them.
                        duplicate.IsChecked |= item.IsChecked;
                        duplicate.InfoItems.Add(infoItem);
                    }
                    else
                    {
                        item.InfoItems.Add(infoItem);
                        items.Add(item);
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// This overload returns matching definitions separately through the out value, without
        /// looking up their dataset files. The file list holds the definition file path when
        /// present, then the data files, then the mismatch profiles.
        /// </summary>
        public static IEnumerable<string> GetAllRelatedFiles(JObject testCaseDefinitionObject, out IEnumerable<string> matchingDefinitions)
        {
            var files = new List<string>();

            var definitionFilePath = ReadDefinitionFilePath(testCaseDefinitionObject);

            if (definitionFilePath != null)
            {
                files.Add(definitionFilePath);
            }

            var dataFiles = ReadDataFiles(testCaseDefinitionObject);
            files.AddRange(dataFiles);

            var mismatchesProfiles = ReadMismatchesProfiles(testCaseDefinitionObject);
            files.AddRange(mismatchesProfiles);

            matchingDefinitions = ReadMatchingDefinitions(testCaseDefinitionObject);

            return files;
        }

        /// <summary>
        /// Same list as the other overload, with the matching definitions and their dataset paths
        /// appended. Dataset lookup uses the distinct matchings, but the matchings themselves are
        /// appended as read, repeats included.
        /// </summary>
        public static IEnumerable<string> GetAllRelatedFiles(JObject testCaseDefinitionObject)
        {
            var files = new List<string>();

            var definitionFilePath = ReadDefinitionFilePath(testCaseDefinitionObject);

            if (definitionFilePath != null)
            {
                files.Add(definitionFilePath);
            }

            var dataFiles = ReadDataFiles(testCaseDefinitionObject);
            files.AddRange(dataFiles);

            var mismatchesProfiles = ReadMismatchesProfiles(testCaseDefinitionObject);
            files.AddRange(mismatchesProfiles);


            var matchingDefinitions = ReadMatchingDefinitions(testCaseDefinitionObject);
            var datasetFilesNames = Utils.GetDatasetsPathsForMatchings(matchingDefinitions.Distinct());

            files.AddRange(matchingDefinitions);
            files.AddRange(datasetFilesNames);

            return files;
        }

        /// <summary>
        /// Only matching definitions and the dataset paths derived from their distinct set, in that
        /// order.
        /// </summary>
        public static IEnumerable<string> GetMatchingsAndDatasets(JObject testCaseDefinitionObject)
        {
            var files = new List<string>();

            var matchingDefinitions = ReadMatchingDefinitions(testCaseDefinitionObject);
            var datasetFilesNames = Utils.GetDatasetsPathsForMatchings(matchingDefinitions.Distinct());

            files.AddRange(matchingDefinitions);
            files.AddRange(datasetFilesNames);

            return files;
        }

        /// <summary>
        /// A phase counts as present when it has generated steps, or when it is in Existing mode
        /// with a non-empty workflow name. The Existing branch dereferences
        /// ExistingWorkflowDefinition, so it must be non-null in that case.
        /// </summary>
        public static bool IsPhasePresentsInTemplatedTestCase(TestCasePhase phase)
        {
            return (phase.Steps.Count > 0) || ((phase.Mode == TestCasePhase.ModeEnum.Existing) && (!string.IsNullOrEmpty(phase.ExistingWorkflowDefinition.WorkflowName)));
        }

        /// <summary>
        /// Loads the definition from the definition subfolder of the test case folder by taking the
        /// first file whose name ends with .cfg. Enumeration order comes from the filesystem and
        /// the suffix check is case-sensitive, so a file ending in .CFG is not found.
        /// </summary>
        public static JObject ReadTestCaseDefinitionFile(DirectoryInfo testCaseFolder)
        {
            try
            {
                var definitionFolder = new DirectoryInfo(Path.Combine(testCaseFolder.FullName, "definition"));
                if (!definitionFolder.Exists)
                {
                    throw new Exception("'definition' folder not found");
                }

                FileInfo testCaseDefinitionFile = null;
                foreach (FileInfo file in definitionFolder.EnumerateFiles())
                {
                    if (file.Name.EndsWith(".cfg"))
                    {
                        testCaseDefinitionFile = file;
                        break;
                    }
                }

                if (testCaseDefinitionFile == null)
                {
                    throw new Exception("Test case definition file not found");
                }
                // The whole file is read as text and parsed; malformed JSON surfaces through the
                // wrapping catch below.
                return JObject.Parse(File.ReadAllText(testCaseDefinitionFile.FullName));
            }
            catch (Exception e)
            {
                // Missing folders, missing files and parse errors all leave as one exception with
                // this prefix, and the original error is kept as InnerException.
                throw new Exception("Failed to read defintion file. Reason: " + e.Message, e);
            }
        }

        private enum DatasetFileType
        {
            ITOO, BASELINE, PRIOR, FILE_TO_FILE
        }
    }
}
