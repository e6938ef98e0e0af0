using System.Linq;
using XSpreadSheet.Tests;
using Xunit;

namespace RegressionTool.Tests
{
    public class XSpreadSheetTests
    {
        [Fact]
        public void MakeCaptionSplitsCamelCase()
        {
            Assert.Equal("Org Info XML Data", XMLPanel.makeCaption("orgInfoXMLData"));
        }
    }
}
