using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RegressionTool
{
    /// <summary>
    /// The connection, permissions and back-end versions of one region. A feature is supported
    /// when the revision, the last part of the back-end version (1.0.0.N), reaches the
    /// revision that brought it.
    /// </summary>
    public class Configs
    {
        public string protocol;
        public string host;
        public string username;
        public string password;
        public System.Net.CookieContainer cookies;
        public string sessionID;
        public bool isUseSQLBinds;
        public bool isUsingStarAuthorization;

        public bool canUserApprove;
        public bool canUserCreateDatasetsAndMatchings;
        public bool canUserScheduleTestPlans;
        public bool canUserRunTestPlans;

        public string backEndVersion;
        public string jmeterBackEndVersion;

        /// <summary>The region folder that holds the runs' results, from the region root.</summary>
        public string resultsStorageLocation = "data/msgcenter/auto_tester/results/";
        public EMLRegressionRegionDialog regionWindow;

        public int comparisonResultCheckoutExpirationTime = GlobalConfigs.comparisonResultCheckoutExpirationTimeDefault;
        public int comparisonResultCheckoutExpireConfirmationTime = GlobalConfigs.comparisonResultCheckoutExpireConfirmationTimeDefault;

        /// <summary>Reads the back-end versions from the region again.</summary>
        public void ReadRegionConfig()
        {
            backEndVersion = Utils.GetModuleVersion(GlobalConfigs.ART_BACK_END_COMPONENT_NAME);
            jmeterBackEndVersion = Utils.GetModuleVersion(GlobalConfigs.ART_JMETER_COMPONENT_NAME);
        }

        /// <summary>
        /// Reads the check-out times (in seconds) from the tool's local config file; throws
        /// FileNotFoundException when there is none.
        /// </summary>
        public void ReadConfigs()
        {
            JObject config = JObject.Parse(File.ReadAllText(GlobalConfigs.ToolDataFolder + "\\" + GlobalConfigs.CONFIG_FILE_NAME));
            comparisonResultCheckoutExpirationTime = (int?)config["comparisonResultCheckoutExpirationTime"] ?? comparisonResultCheckoutExpirationTime;
            comparisonResultCheckoutExpireConfirmationTime = (int?)config["comparisonResultCheckoutExpireConfirmationTime"] ?? comparisonResultCheckoutExpireConfirmationTime;
        }

        /// <summary>The results folder (plus a sub-folder), as a path or as a region folder expression.</summary>
        public string GetResultsURL(string folder, bool asFolderExpression)
        {
            string path = resultsStorageLocation + folder;
            return asFolderExpression ? "EXPR#GetDirRoot() + '" + path + "'" : path;
        }

        private bool IsRevisionAtLeast(int revision)
        {
            return int.TryParse(backEndVersion?.Split('.').Last(), out int current) && current >= revision;
        }

        // Test suites need 1.0.0.166, the version the messages name ("Run of test case unsupported
        // in RT version before 1.0.0.166"); the messages name no version for the other checks.
        public bool IsVersionSupportingTestSuites() => IsRevisionAtLeast(166);
        public bool IsVersionSupportsFileOperationsAPI() => IsRevisionAtLeast(120);
        public bool IsVersionSupportsGetFoldersListing() => IsRevisionAtLeast(120);
        public bool IsVersionSupportsSeparatePathsListForGetListingFiles() => IsRevisionAtLeast(130);
        public bool IsVersionSupportsSeparatePathsListForGetFiles() => IsRevisionAtLeast(130);
        public bool IsVersionSupportsGetListingRuns() => IsRevisionAtLeast(130);
        public bool IsVersionSupportsGetCoreMatchings() => IsRevisionAtLeast(140);
        public bool IsVersionSupportsEnhancedComparison() => IsRevisionAtLeast(140);
        public bool IsVersionSupportsMismatchesProfilesOperations() => IsRevisionAtLeast(150);
        public bool IsVersionIsSupportingLiveWorksheet() => IsRevisionAtLeast(150);
        public bool IsVersionSupportsReportDistribution() => IsRevisionAtLeast(160);
        public bool IsVersionSupportingSavingByArchive() => IsRevisionAtLeast(161);
    }
}
