/*
 * Static readers that pull single fields out of a test case info JSON object; plain string readers
 * return null when a field is missing. The user and date readers substitute "N/A" instead. The
 * category reader falls back to deriving a category from testCaseType, so objects without a
 * category field still get one. Link and external-interface parsing is handed to
 * TestCaseDefinition. Run profiles are read as RunProfileRecord values and written back as a plain
 * array of paths.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RegressionTool.Components.Forms.ParametersOverrideForms;
using RegressionTool.Components.Forms.PublishConfigurationsForms;
using RegressionTool.Components.Helpers;
using RegressionTool.Editors.TestSuites;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;

namespace RegressionTool.Editors.AdvancedTestSetEditor
{
    public static class TestCaseInfo
    {
        public static string ReadTestCaseId(JObject testCaseInfoObject)
        {
            return (string)testCaseInfoObject["id"];
        }

        public static string ReadTestCaseName(JObject testCaseInfoObject)
        {
            return (string)testCaseInfoObject["name"];
        }

        public static TestCaseModule ReadTestCaseModule(JObject testCaseInfoObject)
        {
            TestCaseModule module = TestCaseModule.NONE;
            // Parsing ignores case, so a testCaseType of "EBS" or "ebs" gives the same member.
            Enum.TryParse((string)testCaseInfoObject["testCaseType"], true, out module);
            return module;
        }

        public static TestCaseCategory ReadTestCaseCategory(JObject testCaseInfoObject)
        {
            TestCaseCategory category = TestCaseCategory.NONE;
            if (!Enum.TryParse((string)testCaseInfoObject["testCaseCategory"], true, out category))
            {
                //extract test case category from module for compatibility with old test cases
                TestCaseModule module;
                if (Enum.TryParse((string)testCaseInfoObject["testCaseType"], true, out module))
                {
                    // Example: with no testCaseCategory and testCaseType "pythonTransform" the
                    // result is Performance; any other recognised type, such as one not in this
                    // list, gives Functional.
                    switch (module)
                    {
                        case TestCaseModule.performance:
                        case TestCaseModule.performance_extract:
                        case TestCaseModule.EBS:
                        case TestCaseModule.JMS_OUTBOUND:
                        case TestCaseModule.pythonTransform:
                            category = TestCaseCategory.Performance;
                            break;
                        default:
                            category = TestCaseCategory.Functional;
                            break;
                    }

                }
            }
            return category;
        }

        public static string ReadTestCaseDescription(JObject testCaseInfoObject)
        {
            return (string)testCaseInfoObject["description"];
        }

        public static string ReadTestCaseDfinitionFilePath(JObject testCaseInfoObject)
        {
            return (string)testCaseInfoObject["testCaseDefinitionFile"];
        }

        public static string ReadLastModifiedUser(JObject testCaseInfoObject)
        {
            var lastModifiedUser = (string)testCaseInfoObject["userID"];
            // Null and empty both become "N/A", so callers never get a blank user to display.
            return string.IsNullOrEmpty(lastModifiedUser) ? "N/A" : lastModifiedUser;
        }

        public static string ReadLastModifiedDate(JObject testCaseInfoObject)
        {
            var lastModifiedDate = (string)testCaseInfoObject["dateModified"];
            return string.IsNullOrEmpty(lastModifiedDate) ? "N/A" : lastModifiedDate;
        }

        public static void ReadExternalLinks(JObject testCaseInfoObject, out JiraLink jiraLink, out ISourceControlLink sourceControlLink, out IDataFilesStorageLink dataFilesStorageLink)
        {
            // Parsing is delegated to TestCaseDefinition, the same routine TestSuiteInfo uses for
            // suite objects.
            TestCaseDefinition.ReadExternalLinks(testCaseInfoObject, out jiraLink, out sourceControlLink, out dataFilesStorageLink);
        }

        internal static TcExternalInterface ReadParametersOverridesInterface(JObject testCaseInfoObject)
        {
            return TestCaseDefinition.ReadExternalInterface(testCaseInfoObject);
        }

        internal static IEnumerable<RunProfileRecord> ReadRunProfilesPaths(JObject testCaseInfoObject)
        {
            // A missing or non-array runProfiles field yields an empty sequence; each element's
            // text becomes a path, and the record is built with true, whereas the suite reader
            // passes false.
            if (testCaseInfoObject["runProfiles"] is JArray runProfilesPathsArray)
            {
                return runProfilesPathsArray.Select(x => new RunProfileRecord(x.ToString(), true));
            }
            return Enumerable.Empty<RunProfileRecord>();
        }

        public static JArray BuildRunProfilesArray(IEnumerable<RunProfileRecord> runProfiles)
        {
            if (runProfiles == null)
            {
                throw new ArgumentNullException(nameof(runProfiles));
            }

            // Only each record's Path is kept, so the flag given at read time is not written out;
            // an empty sequence gives [].
            return new JArray(runProfiles.Select(x => x.Path));
        }

        internal static string ReadFolderPathInRegion(JObject testCaseInfoObject)
        {
            // Interpolation turns a missing field into an empty string rather than null.
            return $"{testCaseInfoObject["testCaseFolder"]}";
        }
    }
}
