/*
 * Static readers and builders for test suite and test plan JSON objects. Test case entries come
 * from the testCases array and are merged with the params entry named testCasesFailingTestPlan,
 * which decides which cases get StopTestSuiteOnFailure. TestCaseDefinition parses the external
 * links. They can come back as out parameters, be written straight into an IEditorWindow, or be
 * read one at a time, and they are built back from an editor window's three link properties. The
 * external interface is wrapped in TpExternalInterface in both directions, and missing user and
 * date fields read as "N/A".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Forms.ParametersOverrideForms;
using RegressionTool.Components.Forms.PublishConfigurationsForms;
using RegressionTool.Components.Helpers;
using RegressionTool.Editors.TestSuites;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RegressionTool.Editors.AdvancedTestSetEditor
{
    public static class TestSuiteInfo
    {
        private const string TEST_CASES = "testCases";

        public static JObject BuildExternalLinksObject(IEditorWindow editorWindow)
        {
            // The list order is Jira, source control, then data files storage, matching the
            // window's three link properties.
            return TestCaseDefinition.BuildExternalLinksObject(new List<IExternalLink>
            {
                editorWindow.JiraLink, editorWindow.SourceControlLink, editorWindow.DataFilesStorageLink
            });
        }

        public static JObject BuildExternalInterfaceObject(TpExternalInterface externalInterface)
        {
            return externalInterface.Serialize();
        }

        internal static IEnumerable<RunProfileRecord> ReadRunProfilesPaths(JObject testSuiteInfoObject)
        {
            if (testSuiteInfoObject["runProfiles"] is JArray runProfilesPathsArray)
            {
                // Same as the test case reader, except that each record is built with false.
                return runProfilesPathsArray.Select(x => new RunProfileRecord(x.ToString(), false));
            }
            return Enumerable.Empty<RunProfileRecord>();
        }

        public static TestSuiteCategory ReadSuiteCategory(JObject testSuiteInfoObject)
        {
            TestSuiteCategory suiteCategory = TestSuiteCategory.NONE;
            // The category field is parsed ignoring case.
            bool isParsed = Enum.TryParse((string)testSuiteInfoObject["category"], true, out suiteCategory);

            return suiteCategory;
        }


        public static IEnumerable<string> ReadTestCaseIds(JObject testSuiteInfoObject)
        {
            var testCaseIds = new List<string>();
            // The testCases field must be an array whose elements are all objects, because the
            // foreach casts each one to JObject; ids keep the array order and duplicates are kept.
            var testCasesArray = (JArray)testSuiteInfoObject[TEST_CASES];
            var testId = string.Empty;
            foreach (JObject testCaseObj in testCasesArray)
            {
                testId = (string)testCaseObj["testCaseId"];
                testCaseIds.Add(testId);
            }

            return testCaseIds;
        }

        public static IEnumerable<string> ReadFailingTestPlanTestCaseIds(JObject testSuiteObject)
        {
            // Only the first params entry named testCasesFailingTestPlan is used, and its value
            // elements are returned as strings; no params array, or no such entry, gives an empty
            // sequence.
            if (testSuiteObject["params"] is JArray paramsArray)
            {
                foreach (JObject predefinedParamObj in paramsArray)
                {
                    var currentPredefinedParamName = (string)predefinedParamObj["name"];
                    if (currentPredefinedParamName == "testCasesFailingTestPlan")
                    {
                        var value = predefinedParamObj["value"] as JArray;
                        return value.Select(x => x.ToString());
                    }
                }
            }

            return Enumerable.Empty<string>();
        }

        public static IEnumerable<TestCaseSummary> ReadTestCases(JObject testSuiteInfoObject)
        {
            var testCaseIds = ReadTestCaseIds(testSuiteInfoObject);
            IEnumerable<string> testCasesFailingTestPlanIds = ReadFailingTestPlanTestCaseIds(testSuiteInfoObject);
            // Example: testCases ids A, B, C with a failing-plan value of [B] give A and C with
            // StopTestSuiteOnFailure false and B with true; the result is lazy, so matching
            // happens when it is enumerated.
            return testCaseIds.Select(x => new TestCaseSummary()
            {
                ID = x,
                StopTestSuiteOnFailure = testCasesFailingTestPlanIds.Contains(x)
            });
        }

        public static string ReadLastModifiedUser(JObject testSuiteInfoObject)
        {
            var lastModifiedUser = (string)testSuiteInfoObject["userID"];
            return string.IsNullOrEmpty(lastModifiedUser) ? "N/A" : lastModifiedUser;
        }

        public static string ReadLastModifiedDate(JObject testSuiteInfoObject)
        {
            var lastModifiedDate = (string)testSuiteInfoObject["dateModified"];
            return string.IsNullOrEmpty(lastModifiedDate) ? "N/A" : lastModifiedDate;
        }

        public static void ReadExternalLinks(JObject testSuiteInfoObject, out JiraLink jiraLink, out ISourceControlLink sourceControlLink, out IDataFilesStorageLink dataFilesStorageLink)
        {
            TestCaseDefinition.ReadExternalLinks(testSuiteInfoObject, out jiraLink, out sourceControlLink, out dataFilesStorageLink);
        }

        /// <summary>
        /// Parses once and overwrites all three link properties of the window with the parsed
        /// values.
        /// </summary>
        public static void ReadExternalLinks(JObject testSuiteInfoObject, IEditorWindow editorWindow)
        {
            ISourceControlLink sourceControlLink;
            IDataFilesStorageLink dataFilesStorageLink;
            JiraLink jiraLink;
            ReadExternalLinks(testSuiteInfoObject, out jiraLink, out sourceControlLink, out dataFilesStorageLink);

            editorWindow.SourceControlLink = sourceControlLink;
            editorWindow.DataFilesStorageLink = dataFilesStorageLink;
            editorWindow.JiraLink = jiraLink;
        }

        /// <summary>
        /// This reader and the two after it each parse all three links and return one; a caller
        /// needing several can use ReadExternalLinks to parse once.
        /// </summary>
        public static JiraLink ReadJiraLink(JObject testSuiteInfoObject)
        {
            ISourceControlLink sourceControlLink;
            IDataFilesStorageLink dataFilesStorageLink;
            JiraLink jiraLink;
            TestCaseDefinition.ReadExternalLinks(testSuiteInfoObject, out jiraLink, out sourceControlLink, out dataFilesStorageLink);

            return jiraLink;
        }

        public static ISourceControlLink ReadSourceControlLink(JObject testSuiteInfoObject)
        {
            ISourceControlLink sourceControlLink;
            IDataFilesStorageLink dataFilesStorageLink;
            JiraLink jiraLink;
            TestCaseDefinition.ReadExternalLinks(testSuiteInfoObject, out jiraLink, out sourceControlLink, out dataFilesStorageLink);

            return sourceControlLink;
        }

        public static IDataFilesStorageLink ReadDataFilesStorageLink(JObject testSuiteInfoObject)
        {
            ISourceControlLink sourceControlLink;
            IDataFilesStorageLink dataFilesStorageLink;
            JiraLink jiraLink;
            TestCaseDefinition.ReadExternalLinks(testSuiteInfoObject, out jiraLink, out sourceControlLink, out dataFilesStorageLink);

            return dataFilesStorageLink;
        }

        internal static string ReadName(JObject testSuiteDefinitionObject)
        {
            // The suite's name is taken from the id field.
            return (string)testSuiteDefinitionObject["id"];
        }

        internal static TestSuiteTypeEnum ReadType(JObject testSuiteDefinitionObject)
        {
            // Exact, case-sensitive match of class against "TestPlan"; any other value, or a
            // missing class, gives TestSuite.
            return (string)testSuiteDefinitionObject["class"] == TestSuiteTypeEnum.TestPlan.ToString() ? TestSuiteTypeEnum.TestPlan : TestSuiteTypeEnum.TestSuite;
        }

        internal static string ReadDescription(JObject testSuiteDefinitionObject)
        {
            return (string)testSuiteDefinitionObject["description"];
        }

        public static TpExternalInterface ReadExternalInterface(JObject testSuiteDefinitionObject)
        {
            // A missing or non-object externalInterface gives a TpExternalInterface built with no
            // arguments, so callers always receive an instance.
            if (testSuiteDefinitionObject["externalInterface"] is JObject externalInterfaceObject)
            {
                return new TpExternalInterface(externalInterfaceObject);
            }
            return new TpExternalInterface();
        }
    }
}
