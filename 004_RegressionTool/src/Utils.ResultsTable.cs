/*
 * Fills the regression results table from a progress XML document. It first reads run-level counts
 * from an optional statisticalData element, then treats every progressStatus element as one row.
 * For performance and JMS plans it builds a PerformanceTestCaseData per row from an embedded JSON
 * definition, a request file and a metrics JSON file found through additionalFilesWithPaths. Each
 * row is then written stage by stage. When comparisonDocVersion is "1.0" this goes through a
 * TableUpdater with per-cell colors. Otherwise, for rows with a testGroupId, it goes through
 * updateStatus with a stage slot, and finalizeStatuses runs once after the last row.
 */
namespace RegressionTool
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows.Media;
    using System.Xml;
    using System.Collections.Concurrent;
    using System.Data;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Windows.Controls;
    using System.Windows;

    using SolmeNex.Core;
    using RegressionTool.Components.Helpers;
    using System.Globalization;
    using Ookii.Dialogs.Wpf;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Newtonsoft.Json.Serialization;
    using System.Windows.Documents;


    public static partial class Utils
    {
        /// <summary>
        /// Reads progressDocument once, from top to bottom, and writes every row into tableWriter.
        /// diffDocPath and summaryFilePath are only read in the comparison stage, and
        /// summaryFilePath is preferred when both are set. additionalFilesWithPaths maps bare file
        /// names from the test definitions to paths on disk; a name with no entry counts as an
        /// absent file, not an error. JSON parse errors and request or metrics file read errors are
        /// not caught here, so they leave the method before finalizeStatuses runs.
        /// </summary>
        public static void composeTableByDiffDocAndProgressDoc(TableWriter tableWriter, string diffDocPath, XmlDocument progressDocument,
            string resultsFolder, string comparisonDocVersion, TestPlanTypeEnum testPlanType, string summaryFilePath, Dictionary<string, string> additionalFilesWithPaths,
            out Dictionary<string, KeyValuePair<ProgressStatus.ComparisonStatisticalData, ProgressStatus.ComparisonStatisticalData>> comparisonStatisticalData, 
            out bool isStatisticalDataPresents, out int testCasesCount, out int amountOfNotCompletedTestCasesFromPriorRun, 
            out int amountOfNotCompletedTestCaseFromCurrentRun, out string priorRunCorrelationID)
        {
            // Every out parameter gets its default before any parsing, and -1 marks a count as
            // unknown. testCasesCount is later replaced by the number of progressStatus elements
            // if the statistical data gives no count. The prior-run count stays -1 when no
            // parsable priorRun value exists. The current-run count starts at 0 because each
            // failed stage below adds one to it. priorRunCorrelationID stays null without a
            // priorRun element.
            comparisonStatisticalData = new Dictionary<string, KeyValuePair<ProgressStatus.ComparisonStatisticalData, ProgressStatus.ComparisonStatisticalData>>();
            isStatisticalDataPresents = false;
            testCasesCount = -1;
            amountOfNotCompletedTestCasesFromPriorRun = -1;
            amountOfNotCompletedTestCaseFromCurrentRun = 0;
            priorRunCorrelationID = null;
            // Holds, per test name, the message of an EXTRACT stage that ended in SUCCESS. Only
            // the "1.0" path fills and reads it: the COMPARISON stage of the same row appends that
            // message to resultsFolder to build the link cell. Because Dictionary.Add is used, a
            // second row with the same test name reaching that point throws ArgumentException.
            var testCasesAndComparisonsMessages = new Dictionary<string, string>();
            // The updater wraps the same tableWriter and is used only in the "1.0" branches, which
            // address a whole row by its position i. The automated branches call tableWriter
            // directly and address rows by testGroupId and a stage slot.
            TestEventHandler.TableUpdater tU = new TestEventHandler.TableUpdater(tableWriter);
            // GetElementsByTagName searches all descendants, so a statisticalData element at any
            // depth counts; when several exist, only the first is read.
            XmlNodeList getStatisticalData = progressDocument.GetElementsByTagName("statisticalData");
            if (getStatisticalData.Count > 0)
            {
                // The flag only records that the element exists; it stays true even when none of
                // its children parse.
                isStatisticalDataPresents = true;
                XmlElement statisticalDataXmlElement = (XmlElement)getStatisticalData.Item(0);
                // The helper's result is indexed with ?[0], so a missing list gives null instead
                // of throwing. int.TryParse sets its out value to 0 on failure, which is why the
                // value is reset afterwards: a testCasesCount of "abc" would otherwise be reported
                // as 0 instead of -1.
                string testsCount = GetValuesOfXmlElementByName(statisticalDataXmlElement, "testCasesCount")?[0];
                if (string.IsNullOrEmpty(testsCount) || !int.TryParse(testsCount, out testCasesCount))
                {
                    testCasesCount = -1;
                }

                // priorRun is looked up only inside the first statisticalData element; without it
                // the correlation ID stays null and the prior-run count stays -1.
                XmlNodeList priorRunXmlNodeList = statisticalDataXmlElement.GetElementsByTagName("priorRun");
                if (priorRunXmlNodeList.Count > 0)
                {
                    XmlElement priorRunXmlElement = (XmlElement)priorRunXmlNodeList.Item(0);
                    // The correlation ID is passed on as found, with no parsing or checks, and is
                    // null when the priorRun element has no such child.
                    priorRunCorrelationID = GetValuesOfXmlElementByName(priorRunXmlElement, "correlationID")?[0];
                    string notCompletedTestCasesCount = GetValuesOfXmlElementByName(priorRunXmlElement, "notCompletedTestCasesCount")?[0];
                    // Same reset as for testCasesCount: an empty or non-numeric count, for example
                    // "n/a", ends as -1 and not as the 0 that TryParse leaves behind.
                    if (string.IsNullOrEmpty(notCompletedTestCasesCount) || !int.TryParse(notCompletedTestCasesCount, out amountOfNotCompletedTestCasesFromPriorRun))
                    {
                        amountOfNotCompletedTestCasesFromPriorRun = -1;
                    }
                }
            }
            // The root element is used even when a declaration or comment comes first in the
            // document.
            XmlElement documentElement = progressDocument.DocumentElement;
            // Each progressStatus element becomes one row. Its position i is the row index given
            // to updateState, and i + 1 is the number shown in the first cell. The search covers
            // all descendants, so nested progressStatus elements also become rows.
            XmlNodeList testExecutions = documentElement.GetElementsByTagName("progressStatus");
            // A count from statisticalData wins over the number of elements actually present.
            // Example: testCasesCount 50 with 30 progressStatus elements reports 50; with no
            // usable count the result is 30.
            testCasesCount = testCasesCount != -1 ? testCasesCount : testExecutions.Count;
            
            for (int i = 0; i < testExecutions.Count; i++)
            {
                // The list comes from a tag-name search, so every item is an element and the as
                // cast does not give null here.
                XmlElement testElm = testExecutions[i] as XmlElement;
                // A testGroupId child is what makes a row automated, and isAutomated gates every
                // non-"1.0" stage update below. Rows without it keep an empty testGroupId, which
                // is still passed as the row key to updateState, setJIRALink and the JMS log file
                // name.
                string testGroupId = String.Empty;
                bool isAutomated = false;
                if (testElm.GetElementsByTagName("testGroupId").Count > 0)
                {
                    testGroupId = testElm.GetElementsByTagName("testGroupId")[0].InnerText;
                    isAutomated = true;
                }
                // testName stays null when the element has no testName child. It is shown in the
                // name cell and, in the "1.0" path, used to build log file names and as a
                // dictionary and lookup key.
                string testName = null;
                if (testElm.GetElementsByTagName("testName").Count > 0)
                {
                    testName = testElm.GetElementsByTagName("testName")[0].InnerText;
                }

                // A link object is created only when the first link element has a url value.
                // Otherwise setJIRALink receives null together with the row description.
                JiraLink jiraLink = null;

                if (testElm.GetElementsByTagName("jiraLink").Count > 0)
                {
                    XmlNodeList jiraLinkXmlNodeList = testElm.GetElementsByTagName("jiraLink");
                    XmlElement jiraLinkXmlElement = (XmlElement)jiraLinkXmlNodeList.Item(0);
                    var url = GetValuesOfXmlElementByName(jiraLinkXmlElement, "url")?[0];
                    if(url != null)
                    {
                        jiraLink = new JiraLink(url);
                    }
                }

                XmlNodeList getObjectType = testElm.GetElementsByTagName("objectType");
                // Rows without an objectType child show "UNKNOWN" in the third cell of the "1.0"
                // rows.
                string objectType = "UNKNOWN";
                if (getObjectType.Count > 0)
                {
                    objectType = getObjectType[0].InnerText;
                }

                // A new data object per row, so no value carries over from one test case to the
                // next. It is only filled, and only passed to the table, for the performance and
                // JMS plan types.
                PerformanceTestCaseData testCaseData = new PerformanceTestCaseData();
                // These JMS counters are kept as locals, not on testCaseData, and go straight into
                // the JMS column arrays. Each stays an empty string when the metrics file lacks
                // the key or the plan is not a JMS plan.
                string successfullyProcessedACKs = string.Empty;
                string acksToProcess = string.Empty;
                string extractsToProcess = string.Empty;
                string successfullyProcessedExtracts = string.Empty;
                string tsrsToProcess = string.Empty;
                string successfullyProcessedTSRs = string.Empty;
                string successfullySentMessages = string.Empty;

                // Get all required properties and values from the XML
                if (testPlanType == TestPlanTypeEnum.PERFORMANCE_EXTRACT || testPlanType == TestPlanTypeEnum.PERFORMANCE || testPlanType == TestPlanTypeEnum.JMS_INBOUND || testPlanType == TestPlanTypeEnum.JMS_OUTBOUND)
                {
                    // The outer condition admits four plan types. This inner check splits off the
                    // two performance types, whose test definition is JSON, from the two JMS types
                    // handled further down, whose file names come from plain XML elements.
                    if (testPlanType == TestPlanTypeEnum.PERFORMANCE_EXTRACT || testPlanType == TestPlanTypeEnum.PERFORMANCE)
                    {
                        // Performance Extract/Performance specific property parsing
                        XmlNodeList performanceDefinitionNodeList = testElm.GetElementsByTagName("performanceDefinition");
                        if (performanceDefinitionNodeList.Count > 0)
                        {
                            // The definition is JSON stored as the text of the first
                            // performanceDefinition element. Malformed JSON makes JObject.Parse
                            // throw out of this method, and each top-level key below is optional.
                            JObject performanceDefinition = JObject.Parse(performanceDefinitionNodeList[0].InnerText);

                            // Process all of the parameters together
                            Dictionary<string, string> performanceParametersMap = new Dictionary<string, string>();
                            if (performanceDefinition["performanceParams"] != null)
                            {
                                string feedType = null;
                                // FeedType gets its own column, and every other parameter is
                                // joined into one string. Example: name/value pairs FeedType=X,
                                // a=1, b=2 give FeedType "X" and Parameters "a=1; b=2". A repeated
                                // name keeps its last value through the indexer assignment, and
                                // FeedType stays null when no parameter has that name.
                                JArray performanceParameters = (JArray)performanceDefinition["performanceParams"];
                                for (int j = 0; j < performanceParameters.Count; j++)
                                {
                                    JObject performanceParameter = (JObject)performanceParameters[j];
                                    string parameterName = (string)performanceParameter["name"];
                                    string parameterValue = (string)performanceParameter["value"];
                                    if (parameterName == "FeedType")
                                    {
                                        feedType = parameterValue;
                                    }
                                    else
                                    {
                                        performanceParametersMap[parameterName] = parameterValue;
                                    }
                                }
                                testCaseData.FeedType = feedType;
                                testCaseData.Parameters = string.Join("; ", performanceParametersMap.Select(parameter => parameter.Key + "=" + parameter.Value));
                            }

                            // Process all of the parameters and configurations
                            if (performanceDefinition["performanceConfigurations"] != null)
                            {
                                // Only three configuration names are mapped: maxRows to Records,
                                // runs to Runs and users to Users. Any other name is ignored, a
                                // repeated name keeps its last value, and values are copied as
                                // strings without parsing.
                                JArray performanceConfigurations = (JArray)performanceDefinition["performanceConfigurations"];
                                for (int j = 0; j < performanceConfigurations.Count; j++)
                                {
                                    JObject performanceConfiguration = (JObject)performanceConfigurations[j];
                                    string configurationName = (string)performanceConfiguration["name"];
                                    string configurationValue = (string)performanceConfiguration["value"];
                                    if (configurationName == "maxRows")
                                    {
                                        testCaseData.Records = configurationValue;
                                    }
                                    else if (configurationName == "runs")
                                    {
                                        testCaseData.Runs = configurationValue;
                                    }
                                    else if (configurationName == "users")
                                    {
                                        testCaseData.Users = configurationValue;
                                    }
                                }
                            }

                            // Parse request details file for testcase request details
                            if (performanceDefinition["requestFileName"] != null)
                            {
                                // The request file name is recorded even when
                                // additionalFilesWithPaths has no entry for it; only a resolved
                                // file is read. Its JSON must be an object. Each of url, headers,
                                // method, payload and serverConfiguration is optional, and an
                                // absent key leaves the matching property unset.
                                testCaseData.RequestFileName = (string)performanceDefinition["requestFileName"];
                                if (additionalFilesWithPaths.TryGetValue(testCaseData.RequestFileName, out string requestFilePath))
                                {
                                    // The resolved path goes through AddExtendedLengthPathPrefix
                                    // before File.ReadAllText. A read or parse error here is not
                                    // caught and ends the whole table build.
                                    requestFilePath = RegressionTool.Utils.AddExtendedLengthPathPrefix(requestFilePath);
                                    JObject requestFileContentsJObject = JObject.Parse(File.ReadAllText(requestFilePath));
                                    if (requestFileContentsJObject["url"] != null)
                                    {
                                        testCaseData.URL = (string)requestFileContentsJObject["url"];
                                    }
                                    if (requestFileContentsJObject["headers"] != null)
                                    {
                                        testCaseData.RequestHeaders = (string)requestFileContentsJObject["headers"];
                                    }
                                    if (requestFileContentsJObject["method"] != null)
                                    {
                                        testCaseData.RequestMethod = (string)requestFileContentsJObject["method"];
                                    }
                                    if (requestFileContentsJObject["payload"] != null)
                                    {
                                        testCaseData.RequestPayload = (string)requestFileContentsJObject["payload"];
                                    }
                                    if (requestFileContentsJObject["serverConfiguration"] != null)
                                    {
                                        // serverConfiguration is cast to JObject. Its lscpu and
                                        // mount values are read through string conversions, which
                                        // give null for a missing key.
                                        JObject serverDetails = (JObject)requestFileContentsJObject["serverConfiguration"];
                                        testCaseData.LSCPU = (string)serverDetails["lscpu"];
                                        testCaseData.Mount = (string)serverDetails["mount"];
                                    }
                                }
                            }

                            // Log file name
                            if (performanceDefinition["logFileName"] != null)
                            {
                                // Log and metrics file names are stored as given. The metrics name
                                // is resolved and read further down by code shared with the JMS
                                // branch.
                                testCaseData.LogFileName = (string)performanceDefinition["logFileName"];
                            }

                            // Result metrics file name
                            if (performanceDefinition["resultMetricsFileName"] != null)
                            {
                                testCaseData.ResultMetricsFileName = (string)performanceDefinition["resultMetricsFileName"];
                            }
                        }
                    }
                    // JMS plans take the metrics and request-details file names straight from XML
                    // elements and derive the log file name from the group ID. Example:
                    // testGroupId "G7" gives "G7_jms_requests_executor_log.log"; a row without
                    // testGroupId gets "_jms_requests_executor_log.log".
                    if (testPlanType == TestPlanTypeEnum.JMS_INBOUND || testPlanType == TestPlanTypeEnum.JMS_OUTBOUND)
                    {
                        // JMS Extract/AR Specific property parsing
                        XmlNodeList measureMetricsNodeList = testElm.GetElementsByTagName("measuredMetricsFilePath");
                        if (measureMetricsNodeList.Count > 0)
                        {
                            testCaseData.ResultMetricsFileName = measureMetricsNodeList[0].InnerText;
                        }
                        XmlNodeList jmsRequestsDetailsFilePathNodeList = testElm.GetElementsByTagName("jmsRequestsDetailsFilePath");
                        if (jmsRequestsDetailsFilePathNodeList.Count > 0)
                        {
                            testCaseData.DetailedFileName = jmsRequestsDetailsFilePathNodeList[0].InnerText;
                        }
                        testCaseData.LogFileName = testGroupId + "_jms_requests_executor_log.log";
                    }

                    // Parse the measured metrics file for the testcase metrics
                    if (!String.IsNullOrEmpty(testCaseData.ResultMetricsFileName))
                    {
                        // ResultMetricsFileName may come from either branch above. A name missing
                        // from additionalFilesWithPaths leaves every metrics column unset without
                        // an error. The file must hold a top-level JSON array, and each element is
                        // either a summary entry or a per-server entry, told apart by its server
                        // key.
                        if (additionalFilesWithPaths.TryGetValue(testCaseData.ResultMetricsFileName, out string metricsFilePath))
                        {
                            metricsFilePath = RegressionTool.Utils.AddExtendedLengthPathPrefix(metricsFilePath);
                            JArray metricsArray = JArray.Parse(File.ReadAllText(metricsFilePath));
                            // These four lists collect lines across all entries of the array. They
                            // are only sorted and joined after the loop, so lines from every
                            // server end up in the same four cells.
                            List<string> cpuPerProcessList = new List<string>();
                            List<string> cpuOverallList = new List<string>();
                            List<string> memoryPerProcessList = new List<string>();
                            List<string> memoryOverallList = new List<string>();

                            for (int j = 0; j < metricsArray.Count; j++)
                            {
                                JObject metricsObject = (JObject)metricsArray[j];

                                // Entries with no server value, or an empty one, hold test-wide
                                // figures. Rate, Mean, Deviation, Mean90, Deviation90 and
                                // AverageResourceConsumption are assigned on every such entry even
                                // when empty. With several summary entries, the last one decides
                                // those cells.
                                if(metricsObject["server"] == null || String.IsNullOrEmpty((string)metricsObject["server"]))
                                {
                                    string minRequests = String.Empty;
                                    string maxRequests = String.Empty;
                                    string averageRequests = String.Empty;
                                    // Throughput metrics, check for empty-first entry
                                    if (metricsObject["minRequestsPerSecond"] != null)
                                    {
                                        // Numbers are parsed with the invariant culture and
                                        // rewritten with exactly three decimals. For example,
                                        // "12.34567" becomes "12.346" and "5" becomes "5.000"; a
                                        // value that does not parse is kept as written.
                                        minRequests = (string)metricsObject["minRequestsPerSecond"];
                                        if (Double.TryParse(minRequests, NumberStyles.Any, CultureInfo.InvariantCulture, out double minRequestsDouble))
                                        {
                                            minRequestsDouble = Math.Round(minRequestsDouble, 3);
                                            minRequests = String.Format(CultureInfo.InvariantCulture, "{0:F3}", minRequestsDouble);
                                        }
                                    }
                                    if (metricsObject["maxRequestsPerSecond"] != null)
                                    {
                                        maxRequests = (string)metricsObject["maxRequestsPerSecond"];
                                        if (Double.TryParse(maxRequests, NumberStyles.Any, CultureInfo.InvariantCulture, out double maxRequestsDouble))
                                        {
                                            maxRequestsDouble = Math.Round(maxRequestsDouble, 3);
                                            maxRequests = String.Format(CultureInfo.InvariantCulture, "{0:F3}", maxRequestsDouble);
                                        }
                                    }
                                    // The average rate comes from averageRequestsPerSecond when
                                    // that key exists. Otherwise it comes from the average field
                                    // of the nested "Throughput (Requests per Second)" object, so
                                    // the flat key wins when both are present.
                                    JObject throughputPerSecondObject = metricsObject["Throughput (Requests per Second)"] != null ? (JObject)metricsObject["Throughput (Requests per Second)"] : null;
                                    if (metricsObject["averageRequestsPerSecond"] != null || (throughputPerSecondObject != null && throughputPerSecondObject["average"] != null))
                                    {
                                        averageRequests = metricsObject["averageRequestsPerSecond"] != null ? (string)metricsObject["averageRequestsPerSecond"] : (string)throughputPerSecondObject["average"];
                                        if (Double.TryParse(averageRequests, NumberStyles.Any, CultureInfo.InvariantCulture, out double averageRequestsDouble))
                                        {
                                            averageRequestsDouble = Math.Round(averageRequestsDouble, 3);
                                            averageRequests = String.Format(CultureInfo.InvariantCulture, "{0:F3}", averageRequestsDouble);
                                        }
                                    }
                                    // Rate is set even when neither source exists, so it becomes
                                    // an empty string in that case.
                                    testCaseData.Rate = averageRequests;
                                    // Request totals are copied verbatim, without rounding, and
                                    // only replace earlier values when their key is present.
                                    if (metricsObject["totalRequests"] != null)
                                    {
                                        testCaseData.TotalRequests = (string)metricsObject["totalRequests"];
                                    }
                                    if (metricsObject["failedRequests"] != null)
                                    {
                                        testCaseData.FailedRequests = (string)metricsObject["failedRequests"];
                                    }
                                    // Overall Request Counts
                                    if (metricsObject["totalRequestsProcessingTime"] != null)
                                    {
                                        testCaseData.TotalRequestsProcessingTime = (string)metricsObject["totalRequestsProcessingTime"];
                                    }
                                    // The message and acknowledgement counters are read only for
                                    // JMS plans. For performance plans the locals stay empty even
                                    // if the file has these keys.
                                    if (testPlanType == TestPlanTypeEnum.JMS_INBOUND || testPlanType == TestPlanTypeEnum.JMS_OUTBOUND)
                                    {
                                        if(metricsObject["successfullyProcessedACKs"] != null)
                                        {
                                            successfullyProcessedACKs = (string)metricsObject["successfullyProcessedACKs"];
                                        }
                                        if(metricsObject["acksToProcess"] != null)
                                        {
                                            acksToProcess = (string)metricsObject["acksToProcess"];
                                        }
                                        if(metricsObject["successfullyProcessedExtracts"] != null)
                                        {
                                            successfullyProcessedExtracts = (string)metricsObject["successfullyProcessedExtracts"];
                                        }
                                        if(metricsObject["extractsToProcess"] != null)
                                        {
                                            extractsToProcess = (string)metricsObject["extractsToProcess"];
                                        }
                                        if(metricsObject["tsrsToProcess"] != null)
                                        {
                                            tsrsToProcess = (string)metricsObject["tsrsToProcess"];
                                        }
                                        if(metricsObject["successfullyProcessedTSRs"] != null)
                                        {
                                            successfullyProcessedTSRs = (string)metricsObject["successfullyProcessedTSRs"];
                                        }
                                        if(metricsObject["successfullySentMessages"] != null)
                                        {
                                            successfullySentMessages = (string)metricsObject["successfullySentMessages"];
                                        }
                                        if(metricsObject["receivedACKs"] != null)
                                        {
                                            testCaseData.ReceivedACKs = (string)metricsObject["receivedACKs"];
                                        }
                                        if(metricsObject["receivedTSRs"] != null)
                                        {
                                            testCaseData.ReceivedTSRs = (string)metricsObject["receivedTSRs"];
                                        }
                                        if(metricsObject["receivedExtracts"] != null)
                                        {
                                            testCaseData.ReceivedExtracts = (string)metricsObject["receivedExtracts"];
                                        }

                                    }
                                    // Like the rate, each timing value prefers the flat key and
                                    // falls back to the nested "Request Processing Time
                                    // (Roundtrip)" object.
                                    JObject roundTripMetricsObject = metricsObject["Request Processing Time (Roundtrip)"] != null ? (JObject)metricsObject["Request Processing Time (Roundtrip)"] : null;
                                    // Mean and Deviation
                                    string meanMS = String.Empty;
                                    if (metricsObject["mean"] != null || (roundTripMetricsObject != null && roundTripMetricsObject["mean"] != null))
                                    {
                                        meanMS = metricsObject["mean"] != null ? (string)metricsObject["mean"] : (string)roundTripMetricsObject["mean"];
                                        // Timing values are divided by 1000 before the
                                        // three-decimal rounding. Example: mean 1234 becomes
                                        // "1.234" and deviation 250 becomes "0.250".
                                        if (Double.TryParse(meanMS, NumberStyles.Any, CultureInfo.InvariantCulture, out double meanMSDouble))
                                        {
                                            meanMSDouble = Math.Round(meanMSDouble / 1000, 3);
                                            meanMS = String.Format(CultureInfo.InvariantCulture, "{0:F3}", meanMSDouble);
                                        }
                                    }
                                    // Mean is assigned even when both sources are absent, leaving
                                    // an empty string; the same holds for Deviation, Mean90 and
                                    // Deviation90 below.
                                    testCaseData.Mean = meanMS;
                                    string deviationMS = String.Empty;
                                    if (metricsObject["deviation"] != null || (roundTripMetricsObject != null && roundTripMetricsObject["deviation"] != null))
                                    {
                                        deviationMS = metricsObject["deviation"] != null ? (string)metricsObject["deviation"] : (string)roundTripMetricsObject["deviation"];
                                        if (Double.TryParse(deviationMS, NumberStyles.Any, CultureInfo.InvariantCulture, out double deviationMSDouble))
                                        {
                                            deviationMSDouble = Math.Round(deviationMSDouble / 1000, 3);
                                            deviationMS = String.Format(CultureInfo.InvariantCulture, "{0:F3}", deviationMSDouble);
                                        }
                                    }
                                    testCaseData.Deviation = deviationMS;
                                    string mean90MS = String.Empty;
                                    if (metricsObject["mean90"] != null || (roundTripMetricsObject != null && roundTripMetricsObject["mean90"] != null))
                                    {
                                        mean90MS = metricsObject["mean90"] != null ? (string)metricsObject["mean90"] : (string)roundTripMetricsObject["mean90"];
                                        if (Double.TryParse(mean90MS, NumberStyles.Any, CultureInfo.InvariantCulture, out double mean90MSDouble))
                                        {
                                            mean90MSDouble = Math.Round(mean90MSDouble / 1000, 3);
                                            mean90MS = String.Format(CultureInfo.InvariantCulture, "{0:F3}", mean90MSDouble);
                                        }
                                    }
                                    testCaseData.Mean90 = mean90MS;
                                    string deviation90MS = String.Empty;
                                    if (metricsObject["deviation90"] != null || (roundTripMetricsObject != null && roundTripMetricsObject["deviation90"] != null))
                                    {
                                        deviation90MS = metricsObject["deviation90"] != null ? (string)metricsObject["deviation90"] : (string)roundTripMetricsObject["deviation90"];
                                        if (Double.TryParse(deviation90MS, NumberStyles.Any, CultureInfo.InvariantCulture, out double deviation90MSDouble))
                                        {
                                            deviation90MSDouble = Math.Round(deviation90MSDouble / 1000, 3);
                                            deviation90MS = String.Format(CultureInfo.InvariantCulture, "{0:F3}", deviation90MSDouble);
                                        }
                                    }
                                    testCaseData.Deviation90 = deviation90MS;


                                    // Build Per Test Case (Overall test case, not per server) CPU and RSS avg
                                    List<string> averageResourceConsumptionList = new List<string>();
                                    // Each of the four resource averages becomes a labelled line,
                                    // and a line only appears when its key is present. These use
                                    // Math.Round(...).ToString() without a culture, unlike the F3
                                    // values above. They therefore follow the current culture's
                                    // decimal separator and drop trailing zeros: under a culture
                                    // with a dot, 45.67891 gives "CPU per Server: 45.679%" and
                                    // 12.5 gives "12.5".
                                    string averageCPUPerServer = String.Empty;
                                    if (metricsObject["averageCPUPercentPerServer"] != null)
                                    {
                                        averageCPUPerServer = (string)metricsObject["averageCPUPercentPerServer"];
                                        if (Double.TryParse(averageCPUPerServer, NumberStyles.Any, CultureInfo.InvariantCulture, out double averageCPUPerServerDouble))
                                        {
                                            averageCPUPerServer = Math.Round(averageCPUPerServerDouble, 3).ToString();
                                        }
                                        averageResourceConsumptionList.Add("CPU per Server: " + averageCPUPerServer + "%");
                                    }
                                    string averageCPUPerProcess = String.Empty;
                                    if (metricsObject["averageCPUPercentPerProcess"] != null)
                                    {
                                        averageCPUPerProcess = (string)metricsObject["averageCPUPercentPerProcess"];
                                        if (Double.TryParse(averageCPUPerProcess, NumberStyles.Any, CultureInfo.InvariantCulture, out double averageCPUPerProcessDouble))
                                        {
                                            averageCPUPerProcess = Math.Round(averageCPUPerProcessDouble, 3).ToString();
                                        }
                                        averageResourceConsumptionList.Add("CPU per Process: " + averageCPUPerProcess + "%");
                                    }
                                    string averageRSSPerServer = String.Empty;
                                    if (metricsObject["averageMemoryResidentPerServer"] != null)
                                    {
                                        averageRSSPerServer = (string)metricsObject["averageMemoryResidentPerServer"];
                                        if (Double.TryParse(averageRSSPerServer, NumberStyles.Any, CultureInfo.InvariantCulture, out double averageRSSPerServerDouble))
                                        {
                                            averageRSSPerServer = Math.Round(averageRSSPerServerDouble, 3).ToString();
                                        }
                                        averageResourceConsumptionList.Add("RSS per Server: " + averageRSSPerServer + " MB");
                                    }
                                    string averageRSSPerProcess = String.Empty;
                                    if (metricsObject["averageMemoryResidentPerProcess"] != null)
                                    {
                                        averageRSSPerProcess = (string)metricsObject["averageMemoryResidentPerProcess"];
                                        if (Double.TryParse(averageRSSPerProcess, NumberStyles.Any, CultureInfo.InvariantCulture, out double averageRSSPerProcessDouble))
                                        {
                                            averageRSSPerProcess = Math.Round(averageRSSPerProcessDouble, 3).ToString();
                                        }
                                        averageResourceConsumptionList.Add("RSS per Process: " + averageRSSPerProcess + " MB");
                                    }
                                    // The lines are joined with a newline after all four checks,
                                    // so an entry with none of the four keys leaves the cell
                                    // empty.
                                    testCaseData.AverageResourceConsumption = string.Join("\n", averageResourceConsumptionList);
                                }
                                else
                                {
                                    // Other items, min, avg, max, start, end resource values per server
                                    string currentServer = (string)metricsObject["server"];
                                    // Inside a per-server entry, every property whose value is a
                                    // JSON object is treated as a process name. Scalar properties
                                    // such as server, or the memory and CPU figures read below,
                                    // are skipped by the type check.
                                    foreach (KeyValuePair<string, JToken> serverProperty in metricsObject)
                                    {
                                        if (serverProperty.Value.Type != JTokenType.Object)
                                        {
                                            continue;
                                        }
                                        string processName = serverProperty.Key;
                                        JObject processProperties = (JObject)serverProperty.Value;
                                        JObject processCpuProperties = null;
                                        // CPU and Memory sub-objects are each optional and are
                                        // cast to JObject when present.
                                        if(processProperties["CPU"] != null)
                                        {
                                            processCpuProperties = (JObject)processProperties["CPU"];
                                        }
                                        JObject processRssProperties = null;
                                        if(processProperties["Memory"] != null)
                                        {
                                            processRssProperties = (JObject)processProperties["Memory"];
                                        }
                                        if (processCpuProperties != null)
                                        {
                                            // Each metric object is reduced by
                                            // readResourceConsumptionMetricData and written as
                                            // "server metric: start/avg/max/change". The process
                                            // name "ALL" sends the line to the overall list
                                            // without a process name; any other process adds its
                                            // name. Example: server "s1", process "p", metric "m"
                                            // with start 10, avg 12, max 15, change 5 gives "s1 p
                                            // m: 10/12/15/5".
                                            foreach (KeyValuePair<string, JToken> metric in processCpuProperties)
                                            {
                                                if (metric.Value.Type != JTokenType.Object)
                                                {
                                                    continue;
                                                }
                                                string metricName = metric.Key;
                                                JObject metricDetailsObject = (JObject)metric.Value;
                                                readResourceConsumptionMetricData(metricDetailsObject, out string minMetricData, out string maxMetricData, 
                                                    out string avgMetricData, out string startMetricData, out string endMetricData, out string changeMetricData);
                                                if (processName == "ALL")
                                                {
                                                    cpuOverallList.Add(currentServer + " " + metricName + ": " + startMetricData + "/" + avgMetricData + "/" + maxMetricData + "/" + changeMetricData);
                                                }
                                                else
                                                {   
                                                    cpuPerProcessList.Add(currentServer + " " + processName + " " + metricName + ": " + startMetricData + "/" + avgMetricData + "/" + maxMetricData + "/" + changeMetricData);
                                                }
                                            }
                                        }
                                        if (processRssProperties != null)
                                        {
                                            // Memory metrics use the same line format and the same
                                            // "ALL" split, but go into the memory lists.
                                            foreach (KeyValuePair<string, JToken> metric in processRssProperties)
                                            {
                                                if (metric.Value.Type != JTokenType.Object)
                                                {
                                                    continue;
                                                }
                                                string metricName = metric.Key;
                                                JObject metricDetailsObject = (JObject)metric.Value;
                                                readResourceConsumptionMetricData(metricDetailsObject, out string minMetricData, out string maxMetricData,
                                                    out string avgMetricData, out string startMetricData, out string endMetricData, out string changeMetricData);
                                                if (processName == "ALL")
                                                {
                                                    memoryOverallList.Add(currentServer + " " + metricName + ": " + startMetricData + "/" + avgMetricData + "/" + maxMetricData + "/" + changeMetricData);
                                                }
                                                else
                                                {
                                                    memoryPerProcessList.Add(currentServer + " " + processName + " " + metricName + ": " + startMetricData + "/" + avgMetricData + "/" + maxMetricData + "/" + changeMetricData);
                                                }
                                            }
                                        }
                                    }
                                    string averageFreeRssChange = String.Empty;
                                    string averageFreeRss = String.Empty;
                                    string freeRssStart = String.Empty;
                                    string freeRssEnd = String.Empty;
                                    string minFreeRss = String.Empty;
                                    string maxFreeRss = String.Empty;
                                    // Server-level memory figures are rounded to three decimals
                                    // the same way as the throughput values.
                                    if (metricsObject["minMemory"] != null)
                                    {
                                        minFreeRss = (string)metricsObject["minMemory"];
                                        if (Double.TryParse(minFreeRss, NumberStyles.Any, CultureInfo.InvariantCulture, out double minFreeRssDouble))
                                        {
                                            minFreeRssDouble = Math.Round(minFreeRssDouble, 3);
                                            minFreeRss = String.Format(CultureInfo.InvariantCulture, "{0:F3}", minFreeRssDouble);
                                        }
                                    }
                                    if (metricsObject["averageMemory"] != null)
                                    {
                                        averageFreeRss = (string)metricsObject["averageMemory"];
                                        if (Double.TryParse(averageFreeRss, NumberStyles.Any, CultureInfo.InvariantCulture, out double averageFreeRssDouble))
                                        {
                                            averageFreeRssDouble = Math.Round(averageFreeRssDouble, 3);
                                            averageFreeRss = String.Format(CultureInfo.InvariantCulture, "{0:F3}", averageFreeRssDouble);
                                        }
                                    }
                                    if (metricsObject["maxMemory"] != null)
                                    {
                                        maxFreeRss = (string)metricsObject["maxMemory"];
                                        if (Double.TryParse(maxFreeRss, NumberStyles.Any, CultureInfo.InvariantCulture, out double maxFreeRssDouble))
                                        {
                                            maxFreeRssDouble = Math.Round(maxFreeRssDouble, 3);
                                            maxFreeRss = String.Format(CultureInfo.InvariantCulture, "{0:F3}", maxFreeRssDouble);
                                        }
                                    }
                                    if (metricsObject["startMemory"] != null)
                                    {
                                        freeRssStart = (string)metricsObject["startMemory"];
                                        if (Double.TryParse(freeRssStart, NumberStyles.Any, CultureInfo.InvariantCulture, out double freeRssStartDouble))
                                        {
                                            freeRssStartDouble = Math.Round(freeRssStartDouble, 3);
                                            freeRssStart = String.Format(CultureInfo.InvariantCulture, "{0:F3}", freeRssStartDouble);
                                        }
                                    }
                                    if (metricsObject["endMemory"] != null)
                                    {
                                        freeRssEnd = (string)metricsObject["endMemory"];
                                        if (Double.TryParse(freeRssEnd, NumberStyles.Any, CultureInfo.InvariantCulture, out double freeRssEndDouble))
                                        {
                                            freeRssEndDouble = Math.Round(freeRssEndDouble, 3);
                                            freeRssEnd = String.Format(CultureInfo.InvariantCulture, "{0:F3}", freeRssEndDouble);
                                        }
                                    }
                                    // Change in FreeRSS during the test
                                    if(!String.IsNullOrEmpty(freeRssStart) && !String.IsNullOrEmpty(maxFreeRss))
                                    {
                                        // The change is the maximum minus the start value, not end
                                        // minus start, and it needs both to be present and
                                        // numeric. Both were already rewritten as invariant F3
                                        // strings when they parsed, so parsing them again
                                        // succeeds. Example: start "100.000" and max "130.500"
                                        // give "30.500".
                                        if (Double.TryParse(freeRssStart, NumberStyles.Any, CultureInfo.InvariantCulture, out double freeRSSStartMemoryDouble))
                                        {
                                            if (Double.TryParse(maxFreeRss, NumberStyles.Any, CultureInfo.InvariantCulture, out double maxFreeRssDouble))
                                            {
                                                double averageFreeRssChangeDouble = Math.Round(maxFreeRssDouble - freeRSSStartMemoryDouble, 3);
                                                averageFreeRssChange = String.Format(CultureInfo.InvariantCulture, "{0:F3}", averageFreeRssChangeDouble);
                                            }
                                        }
                                    }
                                    // A server memory line goes into the per-process list, not the
                                    // overall one, when start, end or change is non-empty. Its
                                    // form is "server: start/end/change", e.g. "s1:
                                    // 100.000/120.000/30.500". Missing parts appear as empty
                                    // segments, as in "s1: 100.000//".
                                    if(!String.IsNullOrEmpty(freeRssStart) || !String.IsNullOrEmpty(freeRssEnd) || !String.IsNullOrEmpty(averageFreeRssChange))
                                    {
                                        memoryPerProcessList.Add(currentServer + ": " + freeRssStart + "/" + freeRssEnd + "/" + averageFreeRssChange);
                                    }
                                    // Other item, CPU Data, min, avg, max, start, end resource values per server
                                    string minCPULoad = String.Empty;
                                    string averageCPULoad = String.Empty;
                                    string maxCPULoad = String.Empty;
                                    string cpuLoadStart = String.Empty;
                                    string cpuLoadEnd = String.Empty;
                                    // Server-level CPU figures get the same three-decimal
                                    // treatment as the memory figures.
                                    if (metricsObject["minCPU"] != null)
                                    {
                                        minCPULoad = (string)metricsObject["minCPU"];
                                        if (Double.TryParse(minCPULoad, NumberStyles.Any, CultureInfo.InvariantCulture, out double minCPULoadDouble))
                                        {
                                            minCPULoadDouble = Math.Round(minCPULoadDouble, 3);
                                            minCPULoad = String.Format(CultureInfo.InvariantCulture, "{0:F3}", minCPULoadDouble);
                                        }
                                    }
                                    if (metricsObject["averageCPU"] != null)
                                    {
                                        averageCPULoad = (string)metricsObject["averageCPU"];
                                        if (Double.TryParse(averageCPULoad, NumberStyles.Any, CultureInfo.InvariantCulture, out double averageCPULoadDouble))
                                        {
                                            averageCPULoadDouble = Math.Round(averageCPULoadDouble, 3);
                                            averageCPULoad = String.Format(CultureInfo.InvariantCulture, "{0:F3}", averageCPULoadDouble);
                                        }
                                    }
                                    if (metricsObject["maxCPU"] != null)
                                    {
                                        maxCPULoad = (string)metricsObject["maxCPU"];
                                        if (Double.TryParse(maxCPULoad, NumberStyles.Any, CultureInfo.InvariantCulture, out double maxCPULoadDouble))
                                        {
                                            maxCPULoadDouble = Math.Round(maxCPULoadDouble, 3);
                                            maxCPULoad = String.Format(CultureInfo.InvariantCulture, "{0:F3}", maxCPULoadDouble);
                                        }
                                    }
                                    if (metricsObject["startCPU"] != null)
                                    {
                                        cpuLoadStart = (string)metricsObject["startCPU"];
                                        if (Double.TryParse(cpuLoadStart, NumberStyles.Any, CultureInfo.InvariantCulture, out double cpuLoadStartDouble))
                                        {
                                            cpuLoadStartDouble = Math.Round(cpuLoadStartDouble, 3);
                                            cpuLoadStart = String.Format(CultureInfo.InvariantCulture, "{0:F3}", cpuLoadStartDouble);
                                        }
                                    }
                                    if (metricsObject["endCPU"] != null)
                                    {
                                        cpuLoadEnd = (string)metricsObject["endCPU"];
                                        if (Double.TryParse(cpuLoadEnd, NumberStyles.Any, CultureInfo.InvariantCulture, out double cpuLoadEndDouble))
                                        {
                                            cpuLoadEndDouble = Math.Round(cpuLoadEndDouble, 3);
                                            cpuLoadEnd = String.Format(CultureInfo.InvariantCulture, "{0:F3}", cpuLoadEndDouble);
                                        }
                                    }

                                    // Change in CPU during the test
                                    string overallCPULoadChange = String.Empty;
                                    // As for memory, the CPU change is maximum minus start.
                                    // Example: start "20.000" and max "85.250" give "65.250".
                                    if (!String.IsNullOrEmpty(cpuLoadStart) && !String.IsNullOrEmpty(maxCPULoad))
                                    {
                                        if (Double.TryParse(cpuLoadStart, NumberStyles.Any, CultureInfo.InvariantCulture, out double cpuLoadStartDouble))
                                        {
                                            if (Double.TryParse(maxCPULoad, NumberStyles.Any, CultureInfo.InvariantCulture, out double maxCPULoadDouble))
                                            {
                                                double overallCPULoadChangeDouble = Math.Round(maxCPULoadDouble - cpuLoadStartDouble, 3);
                                                overallCPULoadChange = String.Format(CultureInfo.InvariantCulture, "{0:F3}", overallCPULoadChangeDouble);
                                            }
                                        }
                                    }
                                    // The CPU line also goes into the per-process list, in the
                                    // same "server: start/end/change" form.
                                    if (!String.IsNullOrEmpty(cpuLoadStart) || !String.IsNullOrEmpty(cpuLoadEnd) || !String.IsNullOrEmpty(overallCPULoadChange))
                                    {
                                        cpuPerProcessList.Add(currentServer + ": " + cpuLoadStart + "/" + cpuLoadEnd + "/" + overallCPULoadChange);
                                    }
                                }
                            }
                            // Each list is sorted with the default string comparer before joining.
                            // Their order therefore depends on the line text, which starts with
                            // the server name, and not on file order. The four properties are only
                            // set when the metrics file was found.
                            testCaseData.MemoryPerProcess = string.Join("\n", memoryPerProcessList.OrderBy(entry => entry));
                            testCaseData.MemoryOverall = string.Join("\n", memoryOverallList.OrderBy(entry => entry));
                            testCaseData.CPUPerProcess = string.Join("\n", cpuPerProcessList.OrderBy(entry => entry));
                            testCaseData.CPUOverall = string.Join("\n", cpuOverallList.OrderBy(entry => entry));
                        }
                    }
                }

                // Proceed with update of the UI based on user-configured comparison doc
                XmlElement comparisonStatusElement = null;
                // In "1.0" mode each stage writes a row through updateState. The cells are the
                // number, name and object type; then one cell each for the delete, load, extract
                // and comparison stages; then two more comparison cells. A row with an UNKNOWN
                // status element shows its message in the last cell and marks type and message
                // red. Its continue then skips every later stage, setJIRALink included.
                if (comparisonDocVersion.Equals("1.0"))
                {
                    if (ProgressStatus.containsElementForStatusType(ProgressStatus.StatusType.UNKNOWN, testElm, out comparisonStatusElement))
                    {
                        ProgressStatus testProgressStatus = new ProgressStatus(comparisonStatusElement);
                        tU.updateState(testGroupId, i, new string[] { (i + 1).ToString(), testName, objectType, "-", "-", "-", "-", "-", testProgressStatus.Message },
                            new System.Windows.Media.Color?[] { System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Red,
                                System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent,
                                System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Red});
                        continue;
                    }
                }
                if (comparisonDocVersion.Equals("1.0"))
                {
                    // A failed DELETE step saves its message to a text file named after the test,
                    // with dots turned into dashes. The name is appended directly to
                    // resultsFolder, so resultsFolder needs a trailing separator: "C:\out\" and
                    // "a.b" give "C:\out\a-b.txt". A write error is reported, not thrown, and the
                    // row still gets its ERROR cell before continue skips the later stages.
                    if (ProgressStatus.containsElementForStatusType(ProgressStatus.StatusType.DELETE, testElm, out comparisonStatusElement))
                    {
                        ProgressStatus currentProgressStatus = new ProgressStatus(comparisonStatusElement);
                        if (currentProgressStatus.Status == ProgressStatus.State.FAILED)
                        {
                            try
                            {
                                System.IO.File.WriteAllText(resultsFolder + testName.Replace('.', '-') + ".txt", currentProgressStatus.Message);
                            }
                            catch (Exception e)
                            {
                                // Dispatcher.Invoke runs the report on the application
                                // dispatcher's thread and blocks until it finishes, so the loop
                                // resumes only after the report is done.
                                Application.Current.Dispatcher.Invoke(
                                () =>
                                {
                                    SolmeNex.Core.Utils.ReportException(new Exception("Unable to save delete log file for '" + testName + "' to '" + resultsFolder + "'. Reason: " + e.Message));
                                });
                            }
                            // The error text goes into the delete cell and the later stage cells
                            // show "-"; only the delete cell is colored red.
                            tU.updateState(testGroupId, i, new string[] { (i + 1).ToString(), testName, objectType, "ERROR:" + currentProgressStatus.Message, "-", "-", "-", "-", "" },
                                new System.Windows.Media.Color?[] { System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent,
                                    System.Windows.Media.Colors.Red, System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent,
                                    System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent});
                            continue;
                        }
                        else
                        {
                            // Any state other than FAILED and SUCCESS, such as WARNING or NO_DATA,
                            // shows "WARNING:" plus the message in yellow. Processing of the row
                            // then carries on to the load stage.
                            String deleteStatus = currentProgressStatus.Status == ProgressStatus.State.SUCCESS ? "SUCCESS" : ("WARNING:" + currentProgressStatus.Message);
                            System.Windows.Media.Color deleteColor = currentProgressStatus.Status == ProgressStatus.State.SUCCESS ? System.Windows.Media.Colors.LimeGreen : System.Windows.Media.Colors.Yellow;
                            tU.updateState(testGroupId, i, new string[] { (i + 1).ToString(), testName, objectType, deleteStatus, "", "", "", "", "" },
                                new System.Windows.Media.Color?[] { System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent,
                                            deleteColor, System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent,
                                            System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent });
                        }

                    }
                    else
                    {
                        // Without a DELETE element, the delete cell shows "-" and the remaining
                        // stage cells are written as empty strings.
                        tU.updateState(testGroupId, i, new string[] { (i + 1).ToString(), testName, objectType, "-", "", "", "", "", "" },
                            new System.Windows.Media.Color?[] { System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent,
                                        System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent,
                                        System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent });
                    }
                }
                if (comparisonDocVersion.Equals("1.0"))
                {
                    // The LOAD stage repeats the delete pattern one cell further right. It passes
                    // null, not a value, for both the delete cell's text and its color. A failed
                    // load writes its message to the same "<name with dashes>.txt" path scheme and
                    // then ends the row.
                    if (comparisonDocVersion.Equals("1.0") && ProgressStatus.containsElementForStatusType(ProgressStatus.StatusType.LOAD, testElm, out comparisonStatusElement))
                    {
                        ProgressStatus currentProgressStatus = new ProgressStatus(comparisonStatusElement);
                        if (currentProgressStatus.Status == ProgressStatus.State.FAILED)
                        {
                            try
                            {
                                System.IO.File.WriteAllText(resultsFolder + testName.Replace('.', '-') + ".txt", currentProgressStatus.Message);
                            }
                            catch (Exception e)
                            {
                                Application.Current.Dispatcher.Invoke(
                                () =>
                                {
                                    SolmeNex.Core.Utils.ReportException(new Exception("Unable to save load log file for '" + testName + "' to '" + resultsFolder + "'. Reason: " + e.Message));
                                });
                            }
                            // A failed load marks only the load cell red and puts "-" in the
                            // extract and comparison cells.
                            tU.updateState(testGroupId, i, new string[] { (i + 1).ToString(), testName, objectType, null, "ERROR:" + currentProgressStatus.Message, "-", "-", "-", "" },
                                new System.Windows.Media.Color?[] { System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent,
                                    null, System.Windows.Media.Colors.Red,
                                    System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent });
                            continue;
                        }
                        else
                        {
                            // As with delete, anything but SUCCESS or FAILED shows as a yellow
                            // WARNING, and the row continues to the extract stage.
                            String loadStatus = currentProgressStatus.Status == ProgressStatus.State.SUCCESS ? "SUCCESS" : ("WARNING:" + currentProgressStatus.Message);
                            System.Windows.Media.Color loadColor = currentProgressStatus.Status == ProgressStatus.State.SUCCESS ? System.Windows.Media.Colors.LimeGreen : System.Windows.Media.Colors.Yellow;
                            tU.updateState(testGroupId, i, new string[] { (i + 1).ToString(), testName, objectType, null, loadStatus, "", "", "", "" },
                                new System.Windows.Media.Color?[] { System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent,
                                            null, loadColor,
                                            System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent });

                        }
                    }
                    else
                    {
                        // With no LOAD element, the load cell shows "-", the delete cell gets null
                        // and the rest get empty strings.
                        tU.updateState(testGroupId, i, new string[] { (i + 1).ToString(), testName, objectType, null, "-", "", "", "", "" },
                            new System.Windows.Media.Color?[] { System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent,
                                        null, System.Windows.Media.Colors.Transparent,
                                        System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent });
                    }
                }
                if (comparisonDocVersion.Equals("1.0"))
                {

                    // Unlike delete and load, an EXTRACT WARNING also ends the row with continue,
                    // so only a successful or unreported extract reaches the comparison stage. On
                    // SUCCESS the message is remembered for the comparison link. A state outside
                    // FAILED, WARNING and SUCCESS, such as NO_DATA, writes no cell and does not
                    // stop the row.
                    if (ProgressStatus.containsElementForStatusType(ProgressStatus.StatusType.EXTRACT, testElm, out comparisonStatusElement))
                    {
                        ProgressStatus tableMessageForTest = new ProgressStatus(comparisonStatusElement);
                        if (tableMessageForTest.Status == ProgressStatus.State.FAILED)
                        {
                            tU.updateState(testGroupId, i, new string[] { (i + 1).ToString(), testName, objectType, null, null, "ERROR:" + tableMessageForTest.Message, "-", "-", "" },
                                new System.Windows.Media.Color?[] { System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent,
                                    null, null, System.Windows.Media.Colors.Red,
                                    System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent });
                            continue;
                        }
                        else if (tableMessageForTest.Status == ProgressStatus.State.WARNING)
                        {
                            tU.updateState(testGroupId, i, new string[] { (i + 1).ToString(), testName, objectType, null, null, "WARNING:" + tableMessageForTest.Message, "-", "-", "" },
                                new System.Windows.Media.Color?[] { System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent,
                                    null, null, System.Windows.Media.Colors.Yellow,
                                    System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent });
                            continue;
                        }
                        else if (tableMessageForTest.Status == ProgressStatus.State.SUCCESS)
                        {
                            // A successful extract writes empty strings to the comparison cells,
                            // which the comparison stage below fills.
                            tU.updateState(testGroupId, i, new string[] { (i + 1).ToString(), testName, objectType, null, null, "SUCCESS", "", "", "" },
                                new System.Windows.Media.Color?[] { System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent,
                                    null, null, System.Windows.Media.Colors.LimeGreen,
                                    System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent });
                            testCasesAndComparisonsMessages.Add(testName, tableMessageForTest.Message);
                        }
                    }
                    else
                    {
                        // With no EXTRACT element, the extract cell shows "-" and the row
                        // continues to the comparison stage.
                        tU.updateState(testGroupId, i, new string[] { (i + 1).ToString(), testName, objectType, null, null, "-", "", "", "" },
                            new System.Windows.Media.Color?[] { System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent,
                            null, null, System.Windows.Media.Colors.Transparent,
                            System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent });

                    }
                }
                // The testCaseDescription text is passed as objectName to setJIRALink and to
                // several updateStatus calls below. It is empty when the element is absent.
                string objectName = string.Empty;
                XmlNodeList getTestCaseDescriptionInnerText = testElm.GetElementsByTagName("testCaseDescription");
                if (getTestCaseDescriptionInnerText.Count > 0)
                {
                    objectName = getTestCaseDescriptionInnerText[0].InnerText;
                }
                // setJIRALink runs in either mode for every row that got this far, with a null
                // link when none was parsed.
                tableWriter.setJIRALink(testGroupId, jiraLink, objectName);

                // Update Global Column Data
                if (!comparisonDocVersion.Equals("1.0") & isAutomated)
                {
                    // Each stage maps its state to a color the same way. FAILED is red and adds
                    // one to the current-run count, WARNING and NO_DATA are yellow, and SUCCESS is
                    // lime green. Any other state stays Transparent, which the calls below replace
                    // with foreground. The count grows once per failed stage, so a test that fails
                    // in two stages adds 2.
                    if (ProgressStatus.containsElementForStatusType(ProgressStatus.StatusType.ACQUIRE, testElm, out comparisonStatusElement))
                    {
                        ProgressStatus tableMessageForTest = new ProgressStatus(comparisonStatusElement);
                        // actionName is the enum name, so the status cell reads like "FAILED:"
                        // followed by the message.
                        string actionName = tableMessageForTest.Status.ToString();
                        System.Windows.Media.Color messageColor = System.Windows.Media.Colors.Transparent;
                        switch (tableMessageForTest.Status)
                        {
                            case ProgressStatus.State.FAILED:
                                amountOfNotCompletedTestCaseFromCurrentRun += 1;
                                messageColor = System.Windows.Media.Colors.Red;
                                break;
                            case ProgressStatus.State.WARNING:
                            case ProgressStatus.State.NO_DATA:
                                messageColor = System.Windows.Media.Colors.Yellow;
                                break;
                            case ProgressStatus.State.SUCCESS:
                                messageColor = System.Windows.Media.Colors.LimeGreen;
                                break;
                        }
                        // ADVANCED plans give each stage its own slot, 0 here for ACQUIRE, with
                        // two cells: the file names and "STATE:message". Performance plans always
                        // use slot 0, with the stage message followed by the parsed test case
                        // columns and a single color. JMS plans write nothing at this stage.
                        switch (testPlanType)
                        {
                            case TestPlanTypeEnum.ADVANCED:
                                tableWriter.updateStatus(testGroupId, 0, tableMessageForTest.CorrelationId, objectName, tableMessageForTest.Duration,
                                    new string[] { tableMessageForTest.FileNames, actionName + ":" + tableMessageForTest.Message },
                                    new System.Windows.Media.Color[] { foreground, messageColor == System.Windows.Media.Colors.Transparent ? foreground : messageColor });
                                break;
                            case TestPlanTypeEnum.PERFORMANCE_EXTRACT:
                            case TestPlanTypeEnum.PERFORMANCE:
                                tableWriter.updateStatus(testGroupId, 0, tableMessageForTest.CorrelationId, objectName, tableMessageForTest.Duration,
                                    new string[] { actionName + ":" + tableMessageForTest.Message, testCaseData.FeedType, testCaseData.Parameters, testCaseData.Users, testCaseData.Runs,
                                        testCaseData.Records, testCaseData.Rate, testCaseData.AverageResourceConsumption, testCaseData.MemoryOverall, testCaseData.CPUOverall, 
                                        testCaseData.MemoryPerProcess, testCaseData.CPUPerProcess, testCaseData.URL,
                                        testCaseData.LogFileName, testCaseData.RequestFileName, testCaseData.ResultMetricsFileName, testCaseData.RequestPayload, testCaseData.RequestHeaders, testCaseData.RequestMethod, testCaseData.LSCPU, testCaseData.Mount,
                                        testCaseData.Mean, testCaseData.Deviation, testCaseData.Mean90, testCaseData.Deviation90,
                                        testCaseData.TotalRequests, testCaseData.FailedRequests, testCaseData.TotalRequestsProcessingTime },
                                    new System.Windows.Media.Color[] { messageColor == System.Windows.Media.Colors.Transparent ? foreground : messageColor });
                                break;
                            default:
                                break;
                        }
                    }
                    else if (testPlanType == TestPlanTypeEnum.ADVANCED)
                    {
                        // Without an ACQUIRE element, ADVANCED rows get an empty file cell and "-"
                        // in the foreground color.
                        tableWriter.updateStatus(testGroupId, 0, null, objectName, TimeSpan.Zero, new string[] { "", "-" },
                                    new System.Windows.Media.Color[] { foreground, foreground });
                    }
                    else if (testPlanType == TestPlanTypeEnum.PERFORMANCE_EXTRACT || testPlanType == TestPlanTypeEnum.PERFORMANCE)
                    {
                        // Performance rows still get their parsed columns, with an empty status
                        // text drawn in black rather than foreground.
                        tableWriter.updateStatus(testGroupId, 0, null, objectName, TimeSpan.Zero,
                            new string[] { "", testCaseData.FeedType, testCaseData.Parameters, testCaseData.Users, testCaseData.Runs,
                                testCaseData.Records, testCaseData.Rate, testCaseData.AverageResourceConsumption, testCaseData.MemoryOverall, testCaseData.CPUOverall,
                                testCaseData.MemoryPerProcess, testCaseData.CPUPerProcess, testCaseData.URL,
                                testCaseData.LogFileName, testCaseData.RequestFileName, testCaseData.ResultMetricsFileName, testCaseData.RequestPayload, testCaseData.RequestHeaders, testCaseData.RequestMethod, testCaseData.LSCPU, testCaseData.Mount,
                                testCaseData.Mean, testCaseData.Deviation, testCaseData.Mean90, testCaseData.Deviation90,
                                testCaseData.TotalRequests, testCaseData.FailedRequests, testCaseData.TotalRequestsProcessingTime },
                            new System.Windows.Media.Color[] { System.Windows.Media.Colors.Black });
                    }
                }

                if (!comparisonDocVersion.Equals("1.0") & isAutomated)
                {
                    // PREPROCESSING follows the ACQUIRE pattern with ADVANCED slot 1. Performance
                    // plans again use slot 0, so this call addresses the same slot as the ACQUIRE
                    // call for that row.
                    if (ProgressStatus.containsElementForStatusType(ProgressStatus.StatusType.PREPROCESSING, testElm, out comparisonStatusElement))
                    {
                        ProgressStatus tableMessageForTest = new ProgressStatus(comparisonStatusElement);
                        string actionName = tableMessageForTest.Status.ToString();
                        System.Windows.Media.Color messageColor = System.Windows.Media.Colors.Transparent;
                        switch (tableMessageForTest.Status)
                        {
                            case ProgressStatus.State.FAILED:
                                amountOfNotCompletedTestCaseFromCurrentRun += 1;
                                messageColor = System.Windows.Media.Colors.Red;
                                break;
                            case ProgressStatus.State.WARNING:
                            case ProgressStatus.State.NO_DATA:
                                messageColor = System.Windows.Media.Colors.Yellow;
                                break;
                            case ProgressStatus.State.SUCCESS:
                                messageColor = System.Windows.Media.Colors.LimeGreen;
                                break;
                        }
                        switch (testPlanType)
                        {
                            case TestPlanTypeEnum.ADVANCED:
                                tableWriter.updateStatus(testGroupId, 1, tableMessageForTest.CorrelationId, objectName, tableMessageForTest.Duration,
                                    new string[] { tableMessageForTest.FileNames, actionName + ":" + tableMessageForTest.Message },
                                    new System.Windows.Media.Color[] { foreground, messageColor == System.Windows.Media.Colors.Transparent ? foreground : messageColor });
                                break;
                            case TestPlanTypeEnum.PERFORMANCE_EXTRACT:
                            case TestPlanTypeEnum.PERFORMANCE:
                                tableWriter.updateStatus(testGroupId, 0, tableMessageForTest.CorrelationId, objectName, tableMessageForTest.Duration,
                                    new string[] { actionName + ":" + tableMessageForTest.Message, testCaseData.FeedType, testCaseData.Parameters, testCaseData.Users, testCaseData.Runs,
                                        testCaseData.Records, testCaseData.Rate, testCaseData.AverageResourceConsumption, testCaseData.MemoryOverall, testCaseData.CPUOverall,
                                        testCaseData.MemoryPerProcess, testCaseData.CPUPerProcess, testCaseData.URL,
                                        testCaseData.LogFileName, testCaseData.RequestFileName, testCaseData.ResultMetricsFileName, testCaseData.RequestPayload, testCaseData.RequestHeaders, testCaseData.RequestMethod, testCaseData.LSCPU, testCaseData.Mount,
                                        testCaseData.Mean, testCaseData.Deviation, testCaseData.Mean90, testCaseData.Deviation90,
                                        testCaseData.TotalRequests, testCaseData.FailedRequests, testCaseData.TotalRequestsProcessingTime },
                                    new System.Windows.Media.Color[] { messageColor == System.Windows.Media.Colors.Transparent ? foreground : messageColor });
                                break;
                            default:
                                break;
                        }
                    }
                    else if (testPlanType == TestPlanTypeEnum.ADVANCED)
                    {
                        tableWriter.updateStatus(testGroupId, 1, null, objectName, TimeSpan.Zero, new string[] { "", "-" },
                            new System.Windows.Media.Color[] { foreground, foreground });

                    }
                    else if (testPlanType == TestPlanTypeEnum.PERFORMANCE_EXTRACT || testPlanType == TestPlanTypeEnum.PERFORMANCE)
                    {
                        tableWriter.updateStatus(testGroupId, 0, null, objectName, TimeSpan.Zero,
                            new string[] { "", testCaseData.FeedType, testCaseData.Parameters, testCaseData.Users, testCaseData.Runs,
                                testCaseData.Records, testCaseData.Rate, testCaseData.AverageResourceConsumption, testCaseData.MemoryOverall, testCaseData.CPUOverall,
                                testCaseData.MemoryPerProcess, testCaseData.CPUPerProcess, testCaseData.URL,
                                testCaseData.LogFileName, testCaseData.RequestFileName, testCaseData.ResultMetricsFileName, testCaseData.RequestPayload, testCaseData.RequestHeaders, testCaseData.RequestMethod, testCaseData.LSCPU, testCaseData.Mount,
                                testCaseData.Mean, testCaseData.Deviation, testCaseData.Mean90, testCaseData.Deviation90,
                                testCaseData.TotalRequests, testCaseData.FailedRequests, testCaseData.TotalRequestsProcessingTime },
                            new System.Windows.Media.Color[] { System.Windows.Media.Colors.Black });
                    }
                }

                if (!comparisonDocVersion.Equals("1.0") & isAutomated)
                {
                    // PROCESSING uses ADVANCED slot 2 and passes null instead of objectName. When
                    // TimeProcessingString is set, it goes after the state on a new line in
                    // parentheses: SUCCESS with "00:05" and message "ok" gives
                    // "SUCCESS\n(00:05):ok".
                    if (ProgressStatus.containsElementForStatusType(ProgressStatus.StatusType.PROCESSING, testElm, out comparisonStatusElement))
                    {
                        ProgressStatus tableMessageForTest = new ProgressStatus(comparisonStatusElement);
                        string actionName = tableMessageForTest.Status.ToString();
                        System.Windows.Media.Color messageColor = System.Windows.Media.Colors.Transparent;
                        switch (tableMessageForTest.Status)
                        {
                            case ProgressStatus.State.FAILED:
                                amountOfNotCompletedTestCaseFromCurrentRun += 1;
                                messageColor = System.Windows.Media.Colors.Red;
                                break;
                            case ProgressStatus.State.NO_DATA:
                            case ProgressStatus.State.WARNING:
                                messageColor = System.Windows.Media.Colors.Yellow;
                                break;
                            case ProgressStatus.State.SUCCESS:
                                messageColor = System.Windows.Media.Colors.LimeGreen;
                                break;
                        }
                        switch (testPlanType)
                        {
                            case TestPlanTypeEnum.ADVANCED:
                                tableWriter.updateStatus(testGroupId, 2, tableMessageForTest.CorrelationId, null, tableMessageForTest.Duration,
                                    new string[] { tableMessageForTest.FileNames, actionName +
                                    (String.IsNullOrEmpty(tableMessageForTest.TimeProcessingString) ? "" : ("\n(" + tableMessageForTest.TimeProcessingString + ")")) + ":" + tableMessageForTest.Message },
                                    new System.Windows.Media.Color[] { foreground, messageColor == System.Windows.Media.Colors.Transparent ? foreground : messageColor });
                                break;
                            case TestPlanTypeEnum.PERFORMANCE_EXTRACT:
                            case TestPlanTypeEnum.PERFORMANCE:
                                tableWriter.updateStatus(testGroupId, 0, tableMessageForTest.CorrelationId, null, tableMessageForTest.Duration,
                                     new string[] { actionName + ":" + tableMessageForTest.Message, testCaseData.FeedType, testCaseData.Parameters, testCaseData.Users, testCaseData.Runs,
                                        testCaseData.Records, testCaseData.Rate, testCaseData.AverageResourceConsumption, testCaseData.MemoryOverall, testCaseData.CPUOverall,
                                        testCaseData.MemoryPerProcess, testCaseData.CPUPerProcess, testCaseData.URL,
                                        testCaseData.LogFileName, testCaseData.RequestFileName, testCaseData.ResultMetricsFileName, testCaseData.RequestPayload, testCaseData.RequestHeaders, testCaseData.RequestMethod, testCaseData.LSCPU, testCaseData.Mount,
                                        testCaseData.Mean, testCaseData.Deviation, testCaseData.Mean90, testCaseData.Deviation90,
                                        testCaseData.TotalRequests, testCaseData.FailedRequests, testCaseData.TotalRequestsProcessingTime },
                                    new System.Windows.Media.Color[] { messageColor == System.Windows.Media.Colors.Transparent ? foreground : messageColor });
                                break;
                            case TestPlanTypeEnum.JMS_OUTBOUND:
                            case TestPlanTypeEnum.JMS_INBOUND:
                                // JMS plans get their first status call here. Their array starts
                                // with the resource cells and holds no status text, so the stage
                                // state shows only through the single color.
                                tableWriter.updateStatus(testGroupId, 0, tableMessageForTest.CorrelationId, objectName, tableMessageForTest.Duration,
                                    new string[] {testCaseData.AverageResourceConsumption, testCaseData.MemoryOverall, testCaseData.CPUOverall, testCaseData.MemoryPerProcess, testCaseData.CPUPerProcess, testCaseData.DetailedFileName, testCaseData.RequestFileName, testCaseData.ResultMetricsFileName, testCaseData.TotalRequestsProcessingTime, testCaseData.TotalRequests, successfullySentMessages,
                                    acksToProcess, successfullyProcessedACKs, tsrsToProcess, successfullyProcessedTSRs, extractsToProcess, successfullyProcessedExtracts,
                                        testCaseData.Mean, testCaseData.Deviation, testCaseData.Mean90, testCaseData.Deviation90, testCaseData.Rate,
                                    testCaseData.ReceivedACKs, testCaseData.ReceivedTSRs, testCaseData.ReceivedExtracts,
                                    testCaseData.LogFileName},
                                    new System.Windows.Media.Color[] { messageColor == System.Windows.Media.Colors.Transparent ? foreground : messageColor });
                                break;
                            default:
                                break;
                        }
                    }
                    else if (testPlanType == TestPlanTypeEnum.ADVANCED)
                    {
                        // A missing PROCESSING element only writes a placeholder for ADVANCED
                        // plans. This placeholder uses Transparent colors, not foreground as in
                        // the ACQUIRE and PREPROCESSING placeholders.
                        tableWriter.updateStatus(testGroupId, 2, null, null, TimeSpan.Zero, new string[] { "", "-" },
                            new System.Windows.Media.Color[] { System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent });

                    }
                }
                if (!comparisonDocVersion.Equals("1.0") & isAutomated)
                {
                    // REPORTING mirrors PROCESSING with ADVANCED slot 3, including the optional
                    // processing-time line; JMS plans write nothing at this stage.
                    if (ProgressStatus.containsElementForStatusType(ProgressStatus.StatusType.REPORTING, testElm, out comparisonStatusElement))
                    {
                        ProgressStatus tableMessageForTest = new ProgressStatus(comparisonStatusElement);
                        string actionName = tableMessageForTest.Status.ToString();
                        System.Windows.Media.Color messageColor = System.Windows.Media.Colors.Transparent;
                        switch (tableMessageForTest.Status)
                        {
                            case ProgressStatus.State.FAILED:
                                amountOfNotCompletedTestCaseFromCurrentRun += 1;
                                messageColor = System.Windows.Media.Colors.Red;
                                break;
                            case ProgressStatus.State.NO_DATA:
                            case ProgressStatus.State.WARNING:
                                messageColor = System.Windows.Media.Colors.Yellow;
                                break;
                            case ProgressStatus.State.SUCCESS:
                                messageColor = System.Windows.Media.Colors.LimeGreen;
                                break;
                        }
                        switch (testPlanType)
                        {
                            case TestPlanTypeEnum.ADVANCED:
                                tableWriter.updateStatus(testGroupId, 3, tableMessageForTest.CorrelationId, null, tableMessageForTest.Duration,
                                    new string[] { tableMessageForTest.FileNames, actionName +
                                    (String.IsNullOrEmpty(tableMessageForTest.TimeProcessingString) ? "" : ("\n(" + tableMessageForTest.TimeProcessingString + ")")) + ":" + tableMessageForTest.Message },
                                    new System.Windows.Media.Color[] { foreground, messageColor == System.Windows.Media.Colors.Transparent ? foreground : messageColor });
                                break;
                            case TestPlanTypeEnum.PERFORMANCE_EXTRACT:
                            case TestPlanTypeEnum.PERFORMANCE:
                                tableWriter.updateStatus(testGroupId, 0, tableMessageForTest.CorrelationId, null, tableMessageForTest.Duration,
                                    new string[] { actionName + ":" + tableMessageForTest.Message, testCaseData.FeedType, testCaseData.Parameters, testCaseData.Users, testCaseData.Runs,
                                        testCaseData.Records, testCaseData.Rate, testCaseData.AverageResourceConsumption, testCaseData.MemoryOverall, testCaseData.CPUOverall,
                                        testCaseData.MemoryPerProcess, testCaseData.CPUPerProcess, testCaseData.URL,
                                        testCaseData.LogFileName, testCaseData.RequestFileName, testCaseData.ResultMetricsFileName, testCaseData.RequestPayload, testCaseData.RequestHeaders, testCaseData.RequestMethod, testCaseData.LSCPU, testCaseData.Mount,
                                        testCaseData.Mean, testCaseData.Deviation, testCaseData.Mean90, testCaseData.Deviation90,
                                        testCaseData.TotalRequests, testCaseData.FailedRequests, testCaseData.TotalRequestsProcessingTime },
                                    new System.Windows.Media.Color[] { messageColor == System.Windows.Media.Colors.Transparent ? foreground : messageColor });
                                break;
                            default:
                                break;
                        }
                    }
                    else if (testPlanType == TestPlanTypeEnum.ADVANCED)
                    {
                        tableWriter.updateStatus(testGroupId, 3, null, null, TimeSpan.Zero, new string[] { "", "-" },
                            new System.Windows.Media.Color[] { System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent });

                    }
                }

                // configured mode
                if (comparisonDocVersion.Equals("1.0"))
                {
                    // In "1.0" mode a failed COMPARISON shows its error in the comparison cell,
                    // and the loop then moves to the next row. Any other state rebuilds the row's
                    // comparison cells from the diff document.
                    if (ProgressStatus.containsElementForStatusType(ProgressStatus.StatusType.COMPARISON, testElm, out comparisonStatusElement))
                    {
                        ProgressStatus currentProgressStatus = new ProgressStatus(comparisonStatusElement);
                        if (currentProgressStatus.Status == ProgressStatus.State.FAILED)
                        {
                            tU.updateState(testGroupId, i, new string[] { (i + 1).ToString(), testName, objectType, null, null, null, "ERROR:" + currentProgressStatus.Message, "-", "" },
                                new System.Windows.Media.Color?[] { System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent,
                                    null, null, null, System.Windows.Media.Colors.Red,
                                    System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent });
                        }
                        else
                        {
                            String[] statuses;
                            System.Windows.Media.Color[] colors;
                            String statusFilesPath;
                            XmlDocument diffDoc = new XmlDocument();
                            // The diff document is loaded from diffDocPath again for each row that
                            // reaches here, and the row's result is looked up by test name. Three
                            // statuses and colors are read from the outputs: statuses 0 and 1 fill
                            // the two comparison cells in color 0, and status 2 goes into a
                            // further cell with color 2.
                            diffDoc.Load(diffDocPath);
                            getStatusByComparisonResults(getComparisonStatusForComparisonID(null, testName, diffDoc), true, out statuses, out colors, out statusFilesPath);
                            tU.updateState(testGroupId, i, new string[] { (i + 1).ToString(), testName, objectType, null,
                                null, null, statuses[0], statuses[1],
                                "<a href=\"file:///" + resultsFolder + (testCasesAndComparisonsMessages.TryGetValue(testName, out string comparisonMessage) ? comparisonMessage : string.Empty) + "\"></a>", statuses[2]},
                                new System.Windows.Media.Color?[] { System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent,
                                null, null, null, colors[0], colors[0], colors[1], colors[2]});
                            // In "1.0" mode the mismatch profile path is keyed by test name; the
                            // automated path below keys it by testGroupId.
                            tableWriter.setMismatchesProfilePath(testName, statusFilesPath);
                        }
                    }
                    else
                    {
                        tU.updateState(testGroupId, i, new string[] { (i + 1).ToString(), testName, objectType, null, null, null, "-", "-", "" },
                            new System.Windows.Media.Color?[] { System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent,
                                        null, null, null, System.Windows.Media.Colors.Transparent,
                                        System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent });
                    }
                }
                else if (isAutomated)
                {
                    if (ProgressStatus.containsElementForStatusType(ProgressStatus.StatusType.COMPARISON, testElm, out comparisonStatusElement))
                    {
                        ProgressStatus tableMessageForTest = new ProgressStatus(comparisonStatusElement);
                        // The detailed current and prior statistics are paired so that
                        // getStatusesFromSummaryFile can receive and replace them by ref.
                        KeyValuePair<Dictionary<string, ProgressStatus.ComparisonStatisticalData>, Dictionary<string, ProgressStatus.ComparisonStatisticalData>> testDetailedComparisonStatisticalData =
                            new KeyValuePair<Dictionary<string, ProgressStatus.ComparisonStatisticalData>, Dictionary<string, ProgressStatus.ComparisonStatisticalData>>(
                                tableMessageForTest.CurrentRunDetailedComparisonStatisticalData, tableMessageForTest.PriorRunDetailedComparisonStatisticalData); //could be null
                        // The summary pair is stored under testGroupId, and a repeated group ID
                        // replaces the earlier entry through the indexer. The Duplicates
                        // adjustment further down happens after this assignment.
                        comparisonStatisticalData[testGroupId] = new KeyValuePair<ProgressStatus.ComparisonStatisticalData, ProgressStatus.ComparisonStatisticalData>(
                            tableMessageForTest.CurrentRunSummaryComparisonStatisticalData, 
                            tableMessageForTest.PriorRunSummaryComparisonStatisticalData); // could be null

                        // If neither summaryFilePath nor diffDocPath is set, statusDetails and
                        // detailsColors stay null and are passed as null to updateStatus.
                        List<string[]> statusDetails = null;
                        List<System.Windows.Media.Color[]> detailsColors = null;
                        HashSet<string> uniqueProfiles;
                        Dictionary<string, HashSet<string>> actualStatusFilesPathsByProfileNames;
                        if (summaryFilePath != null)
                        {
                            // The summary file is preferred over the diff document and may replace
                            // the detailed statistics through ref. It also gives the ignored,
                            // not-reviewed, missing and extra file maps passed to
                            // setComparisonDetails.
                            getStatusesFromSummaryFile(testGroupId, summaryFilePath, resultsFolder, true,
                                ref testDetailedComparisonStatisticalData,
                                out statusDetails, out detailsColors, out uniqueProfiles, out actualStatusFilesPathsByProfileNames,
                                out Dictionary<string, string> ignoredBy, out Dictionary<string, string> notReviewedBy, out Dictionary<string, string> missingFiles,
                                out Dictionary<string, string> extraFiles, out string statusFilesPath);

                            // Adjust statistical data
                            if (tableMessageForTest.CurrentRunSummaryComparisonStatisticalData != null)
                            {
                                // Summary Duplicates are recomputed as the sum over the detailed
                                // entries after the summary file was read; detailed entries with 2
                                // and 3 duplicates give 5. This step has to stay before
                                // comparisonStatus below, which checks Duplicates first.
                                tableMessageForTest.CurrentRunSummaryComparisonStatisticalData.Duplicates = testDetailedComparisonStatisticalData.Key.Values.Sum(x => x.Duplicates);
                            }
                            if (tableMessageForTest.PriorRunSummaryComparisonStatisticalData != null)
                            {
                                tableMessageForTest.PriorRunSummaryComparisonStatisticalData.Duplicates = testDetailedComparisonStatisticalData.Value.Values.Sum(x => x.Duplicates);
                            }

                            tableWriter.setComparisonDetails(testGroupId, ignoredBy, notReviewedBy, missingFiles, extraFiles);
                            tableWriter.setMismatchesProfilePath(testGroupId, statusFilesPath);
                        }
                        else if (diffDocPath != null)
                        {
                            // The diff document path fills the same status outputs but no
                            // comparison detail maps, so setComparisonDetails is not called here.
                            getStatusesFromComparisonResultsDocument(testGroupId, diffDocPath, resultsFolder, true,
                                out statusDetails, out detailsColors, out uniqueProfiles, out actualStatusFilesPathsByProfileNames, out String statusFilesPath);
                            tableWriter.setMismatchesProfilePath(testGroupId, statusFilesPath);
                        }

                        // For ADVANCED plans with current summary data, the label is the first
                        // category that applies: DUPLICATE, CRITICAL ISSUE, NEW NOT REVIEWED, NOT
                        // REVIEWED, TRIAGE, KNOWN ISSUE, RESOLVED, else the state name. NEW NOT
                        // REVIEWED needs a prior count other than -1 and a rise: current 5 against
                        // prior 3 gives it, while a prior of -1 falls through to NOT REVIEWED.
                        // Other plans, or missing current data, show the plain state name.
                        string comparisonStatus = testPlanType == TestPlanTypeEnum.ADVANCED ?
                            (tableMessageForTest.CurrentRunSummaryComparisonStatisticalData == null ? tableMessageForTest.Status.ToString() :
                            (tableMessageForTest.CurrentRunSummaryComparisonStatisticalData.Duplicates > 0 ? "DUPLICATE" :
                            (tableMessageForTest.CurrentRunSummaryComparisonStatisticalData.CriticalIssues > 0 ? "CRITICAL ISSUE" :
                            (tableMessageForTest.PriorRunSummaryComparisonStatisticalData != null && tableMessageForTest.PriorRunSummaryComparisonStatisticalData.NotReviewed != -1 && (tableMessageForTest.CurrentRunSummaryComparisonStatisticalData.NotReviewed - tableMessageForTest.PriorRunSummaryComparisonStatisticalData.NotReviewed) > 0 ? "NEW NOT REVIEWED" :
                            (tableMessageForTest.CurrentRunSummaryComparisonStatisticalData.NotReviewed > 0 ? "NOT REVIEWED" :
                            (tableMessageForTest.CurrentRunSummaryComparisonStatisticalData.Triages > 0 ? "TRIAGE" :
                            (tableMessageForTest.CurrentRunSummaryComparisonStatisticalData.KnownIssues > 0 ? "KNOWN ISSUE" :
                            (tableMessageForTest.CurrentRunSummaryComparisonStatisticalData.Resolved > 0 ? "RESOLVED" : tableMessageForTest.Status.ToString())))))))) : tableMessageForTest.Status.ToString();
                        string statisticalDataString = string.Empty;
                        System.Windows.Media.Color messageColor = System.Windows.Media.Colors.Transparent;
                        // The color follows the state, not the label: a FAILED comparison is red
                        // whatever its statistics say. Only SUCCESS on an ADVANCED plan looks at
                        // the statistics.
                        switch (tableMessageForTest.Status)
                        {
                            case ProgressStatus.State.FAILED:
                                amountOfNotCompletedTestCaseFromCurrentRun += 1;
                                messageColor = System.Windows.Media.Colors.Red;
                                break;
                            case ProgressStatus.State.WARNING:
                            case ProgressStatus.State.NO_DATA:
                                messageColor = System.Windows.Media.Colors.Yellow;
                                break;
                            case ProgressStatus.State.SUCCESS:
                                // This flag only feeds the ", new:" part of the statistics string
                                // below.
                                bool isPriorRunStatisticalDataPresent = tableMessageForTest.PriorRunSummaryComparisonStatisticalData != null;
                                if (testPlanType == TestPlanTypeEnum.ADVANCED)
                                {
                                    // The SUCCESS color mirrors the label order. Duplicates,
                                    // critical issues and newly not-reviewed items are red, and
                                    // other not-reviewed items are firebrick. Triages are yellow
                                    // and known issues green. Resolved-only or clean results, and
                                    // rows without current data, are lime green.
                                    messageColor = tableMessageForTest.CurrentRunSummaryComparisonStatisticalData == null ? System.Windows.Media.Colors.LimeGreen :
                                        (tableMessageForTest.CurrentRunSummaryComparisonStatisticalData.CriticalIssues > 0 || tableMessageForTest.CurrentRunSummaryComparisonStatisticalData.Duplicates > 0 ? System.Windows.Media.Colors.Red :
                                            (tableMessageForTest.PriorRunSummaryComparisonStatisticalData != null && tableMessageForTest.PriorRunSummaryComparisonStatisticalData.NotReviewed != -1 && (tableMessageForTest.CurrentRunSummaryComparisonStatisticalData.NotReviewed - tableMessageForTest.PriorRunSummaryComparisonStatisticalData.NotReviewed) > 0 ? System.Windows.Media.Colors.Red :
                                            (tableMessageForTest.CurrentRunSummaryComparisonStatisticalData.NotReviewed > 0 ? System.Windows.Media.Colors.Firebrick :
                                                (tableMessageForTest.CurrentRunSummaryComparisonStatisticalData.Triages > 0 ? System.Windows.Media.Colors.Yellow :
                                                (tableMessageForTest.CurrentRunSummaryComparisonStatisticalData.KnownIssues > 0 ? System.Windows.Media.Colors.Green :System.Windows.Media.Colors.LimeGreen)))));
                                    // The statistics cell reports the first non-zero category, in
                                    // the same order as the label, as "total: N". It adds ", new:
                                    // D" when prior data exists and its value is not -1. Example:
                                    // CriticalIssues 4 now and 1 before gives "total: 4, new: 3",
                                    // while 2 now and 5 before gives ", new: -3". The cell stays
                                    // empty for every other state and plan.
                                    statisticalDataString = tableMessageForTest.CurrentRunSummaryComparisonStatisticalData == null ? string.Empty :
                                        (tableMessageForTest.CurrentRunSummaryComparisonStatisticalData.Duplicates > 0 ? "total: " + tableMessageForTest.CurrentRunSummaryComparisonStatisticalData.Duplicates + (isPriorRunStatisticalDataPresent && tableMessageForTest.PriorRunSummaryComparisonStatisticalData.Duplicates != -1 ? ", new: " + (tableMessageForTest.CurrentRunSummaryComparisonStatisticalData.Duplicates - tableMessageForTest.PriorRunSummaryComparisonStatisticalData.Duplicates) : string.Empty) :
                                        (tableMessageForTest.CurrentRunSummaryComparisonStatisticalData.CriticalIssues > 0 ? "total: " + tableMessageForTest.CurrentRunSummaryComparisonStatisticalData.CriticalIssues + (isPriorRunStatisticalDataPresent && tableMessageForTest.PriorRunSummaryComparisonStatisticalData.CriticalIssues != -1 ? ", new: " + (tableMessageForTest.CurrentRunSummaryComparisonStatisticalData.CriticalIssues - tableMessageForTest.PriorRunSummaryComparisonStatisticalData.CriticalIssues) : string.Empty) :
                                        (tableMessageForTest.CurrentRunSummaryComparisonStatisticalData.NotReviewed > 0 ? "total: " + tableMessageForTest.CurrentRunSummaryComparisonStatisticalData.NotReviewed + (isPriorRunStatisticalDataPresent && tableMessageForTest.PriorRunSummaryComparisonStatisticalData.NotReviewed != -1 ? ", new: " + (tableMessageForTest.CurrentRunSummaryComparisonStatisticalData.NotReviewed - tableMessageForTest.PriorRunSummaryComparisonStatisticalData.NotReviewed) : string.Empty) :
                                        (tableMessageForTest.CurrentRunSummaryComparisonStatisticalData.Triages > 0 ? "total: " + tableMessageForTest.CurrentRunSummaryComparisonStatisticalData.Triages + (isPriorRunStatisticalDataPresent && tableMessageForTest.PriorRunSummaryComparisonStatisticalData.Triages != -1 ? ", new: " + (tableMessageForTest.CurrentRunSummaryComparisonStatisticalData.Triages - tableMessageForTest.PriorRunSummaryComparisonStatisticalData.Triages) : string.Empty) :
                                        (tableMessageForTest.CurrentRunSummaryComparisonStatisticalData.KnownIssues > 0 ? "total: " + tableMessageForTest.CurrentRunSummaryComparisonStatisticalData.KnownIssues + (isPriorRunStatisticalDataPresent && tableMessageForTest.PriorRunSummaryComparisonStatisticalData.KnownIssues != -1 ? ", new: " + (tableMessageForTest.CurrentRunSummaryComparisonStatisticalData.KnownIssues - tableMessageForTest.PriorRunSummaryComparisonStatisticalData.KnownIssues) : string.Empty) :
                                        (tableMessageForTest.CurrentRunSummaryComparisonStatisticalData.Resolved > 0 ? "total: " + tableMessageForTest.CurrentRunSummaryComparisonStatisticalData.Resolved + (isPriorRunStatisticalDataPresent && tableMessageForTest.PriorRunSummaryComparisonStatisticalData.Resolved != -1 ? ", new: " + (tableMessageForTest.CurrentRunSummaryComparisonStatisticalData.Resolved - tableMessageForTest.PriorRunSummaryComparisonStatisticalData.Resolved) : string.Empty) : string.Empty))))));
                                }
                                else
                                {
                                    messageColor = System.Windows.Media.Colors.LimeGreen;
                                }
                                break;
                        }
                        switch (testPlanType)
                        {
                            case TestPlanTypeEnum.ADVANCED:
                                // ADVANCED plans use slot 4 and are the only ones given the
                                // statistics string. All three plan families pass statusDetails
                                // and detailsColors, which may be null.
                                tableWriter.updateStatus(testGroupId, 4, tableMessageForTest.CorrelationId, null, tableMessageForTest.Duration,
                                    new string[] { tableMessageForTest.FileNames, comparisonStatus + ":" + tableMessageForTest.Message },
                                    new System.Windows.Media.Color[] { foreground, messageColor == System.Windows.Media.Colors.Transparent ? foreground : messageColor },
                                    statusDetails, detailsColors, statisticalDataString);
                                break;
                            case TestPlanTypeEnum.PERFORMANCE_EXTRACT:
                            case TestPlanTypeEnum.PERFORMANCE:
                                 // Performance plans show the comparison label in slot 0, followed
                                 // by the same parsed columns as the earlier stages.
                                 tableWriter.updateStatus(testGroupId, 0, tableMessageForTest.CorrelationId, null, tableMessageForTest.Duration,
                                    new string[] { comparisonStatus + ":" + tableMessageForTest.Message, testCaseData.FeedType, testCaseData.Parameters, testCaseData.Users, testCaseData.Runs,
                                        testCaseData.Records, testCaseData.Rate, testCaseData.AverageResourceConsumption, testCaseData.MemoryOverall, testCaseData.CPUOverall,
                                        testCaseData.MemoryPerProcess, testCaseData.CPUPerProcess, testCaseData.URL,
                                        testCaseData.LogFileName, testCaseData.RequestFileName, testCaseData.ResultMetricsFileName, testCaseData.RequestPayload, testCaseData.RequestHeaders, testCaseData.RequestMethod, testCaseData.LSCPU, testCaseData.Mount,
                                        testCaseData.Mean, testCaseData.Deviation, testCaseData.Mean90, testCaseData.Deviation90,
                                        testCaseData.TotalRequests, testCaseData.FailedRequests, testCaseData.TotalRequestsProcessingTime },
                                    new System.Windows.Media.Color[] { messageColor == System.Windows.Media.Colors.Transparent ? foreground : messageColor },
                                    statusDetails, detailsColors, null);
                                break;
                            case TestPlanTypeEnum.JMS_OUTBOUND:
                            case TestPlanTypeEnum.JMS_INBOUND:
                                // JMS plans write the same column layout as in the PROCESSING
                                // stage, now with the details lists added.
                                tableWriter.updateStatus(testGroupId, 0, tableMessageForTest.CorrelationId, objectName, tableMessageForTest.Duration,
                                    new string[] {testCaseData.AverageResourceConsumption, testCaseData.MemoryOverall, testCaseData.CPUOverall, testCaseData.MemoryPerProcess, testCaseData.CPUPerProcess, 
                                    testCaseData.DetailedFileName, testCaseData.RequestFileName, testCaseData.ResultMetricsFileName, testCaseData.TotalRequestsProcessingTime, testCaseData.TotalRequests, successfullySentMessages,
                                    acksToProcess, successfullyProcessedACKs, tsrsToProcess, successfullyProcessedTSRs, extractsToProcess, successfullyProcessedExtracts,
                                        testCaseData.Mean, testCaseData.Deviation, testCaseData.Mean90, testCaseData.Deviation90, testCaseData.Rate,
                                    testCaseData.ReceivedACKs, testCaseData.ReceivedTSRs, testCaseData.ReceivedExtracts,
                                    testCaseData.LogFileName},
                                    new System.Windows.Media.Color[] { messageColor == System.Windows.Media.Colors.Transparent ? foreground : messageColor },
                                    statusDetails, detailsColors, null);
                                break;
                            default:
                                break;
                        }
                    }
                    else if (testPlanType == TestPlanTypeEnum.ADVANCED)
                    {
                        // A row with no COMPARISON element gets a placeholder only on ADVANCED
                        // plans, with Transparent colors.
                        tableWriter.updateStatus(testGroupId, 4, null, null, TimeSpan.Zero, new string[] { "", "-" },
                            new System.Windows.Media.Color[] { System.Windows.Media.Colors.Transparent, System.Windows.Media.Colors.Transparent });
                    }
                }
            }
            // Called once, after every row has been written; an exception thrown inside the loop
            // leaves the method before this call.
            tableWriter.finalizeStatuses();
        }

    }
}
