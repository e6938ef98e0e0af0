using System.Linq;
using System.Text;
using RegressionTool.Editors;
using RegressionTool.Editors.DISTestCase;
using RegressionTool.Editors.TemplatedTestCase;
using RegressionTool.Editors.TestCaseTemplates.PythonTransform;
using Xunit;

namespace RegressionTool.Tests
{
    public class RegressionToolCoreTests
    {
        [Fact]
        public void Crc32_GivesTheStandardCheckValue_AndCarriesStateUntilRefreshed()
        {
            var crc = new Crc32();
            crc.ComputeChecksum(Encoding.ASCII.GetBytes("1234"));
            crc.ComputeChecksum(Encoding.ASCII.GetBytes("56789"));
            Assert.Equal(0xCBF43926u, crc.GetResult());

            crc.RefreshCRCValue();
            crc.ComputeChecksum(Encoding.ASCII.GetBytes("123456789"));
            Assert.Equal(0xCBF43926u, crc.GetResult());
        }

        // The last pairs of each table are checked too: a repeated key in the static constructor
        // would silently leave the later entries out.
        [Theory]
        [InlineData("EntityList", "_ENTITYLIST_")]
        [InlineData("Issuer", "_ISSUERMI_")]
        [InlineData("FinancialEvent", "_FINANCIALEVENT_")]
        public void FeedTypeConverter_MapsDeleteAndLoadObjectsBothWays(string objectName, string feedType)
        {
            Assert.Equal(feedType, FeedTypeConverter.ObjectNameToFeedType(objectName, GenerateActionType.Delete));
            Assert.Equal(feedType, FeedTypeConverter.ObjectNameToFeedType(objectName, ActionType.Delete));
            Assert.Equal(objectName, FeedTypeConverter.FeedTypeToObjectName(feedType, GenerateActionType.Load));
            Assert.Equal(objectName, FeedTypeConverter.FeedTypeToObjectName(feedType, ActionType.Load));
        }

        [Fact]
        public void FeedTypeConverter_UnknownNamesGiveNull_ExtractPassesThrough_OtherActionsGiveEmpty()
        {
            Assert.Null(FeedTypeConverter.ObjectNameToFeedType("NoSuchObject", GenerateActionType.Delete));
            Assert.Null(FeedTypeConverter.FeedTypeToObjectName("_ISSUER_", GenerateActionType.Load));
            Assert.Equal("ANYEXTRACT", FeedTypeConverter.ObjectNameToFeedType("ANYEXTRACT", GenerateActionType.ExtractCM));
            Assert.Equal("ANYEXTRACT", FeedTypeConverter.FeedTypeToObjectName("ANYEXTRACT", ActionType.Extract));
            Assert.Equal(string.Empty, FeedTypeConverter.ObjectNameToFeedType("EntityList", GenerateActionType.Load));
            Assert.Equal(string.Empty, FeedTypeConverter.FeedTypeToObjectName("_ENTITYLIST_", ActionType.CustomWorkflow));
        }

        [Theory]
        [InlineData("ENTITYEXTRACT", "eagle_wrf_csv_entity_generic")]
        [InlineData("WRHSTRADEEXTRACT", "eagle_wrf_csv_wh_trade")]
        [InlineData("XYZ", null)]
        public void FeedTypeConverter_GivesTheImportWorkflowOfAnExtractFeed(string feedType, string workflow)
        {
            Assert.Equal(workflow, FeedTypeConverter.FeedTypeToImportServiceWorkflow(feedType));
        }

        [Fact]
        public void FeedTypeConverter_ListsFeedTypesPerAction()
        {
            var extracts = FeedTypeConverter.GetFeedTypesList(null, GenerateActionType.Extract);
            Assert.Contains("ACCRUEDINCOMEEXTRACT", extracts);
            Assert.Equal(extracts.OrderBy(x => x), extracts);
            Assert.Contains("FinancialEvent", FeedTypeConverter.GetFeedTypesList(null, ActionType.Load));
            Assert.Empty(FeedTypeConverter.GetFeedTypesList(null, GenerateActionType.CustomWorkflow));
        }
    }
}
