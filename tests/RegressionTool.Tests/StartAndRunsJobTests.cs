using System;
using Xunit;
namespace RegressionTool.Tests
{
    public class StartAndRunsJobTests
    {
        [Fact] public void P1() { var c = new Configs(); Assert.False(c.IsVersionSupportsFileOperationsAPI()); }
        [Fact] public void P2() { var r = new RunResults(new Configs(), "/tmp/x", "n", "c"); Assert.Equal("n", r.Name); }
        [Fact] public void P3() { try { Utils.GetInitialFilesForRunAndSave("c", "/tmp/x", out string m, out string d, out int? code, 100, 1, true); } catch (Exception e) { Assert.Equal("", e.GetType() + e.Message); } }
        [Fact] public void P4() { try { Utils.DownloadAndUnpackResult("c"); } catch (Exception e) { Assert.Equal("", e.GetType() + e.Message); } }
    }
}
