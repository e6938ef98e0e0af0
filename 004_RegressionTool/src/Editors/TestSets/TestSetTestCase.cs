using System.IO;

namespace RegressionTool.Editors.TestSets
{
    /// <summary>A test case of a legacy advanced test plan: a subfolder of the plan's folder, named after the case.</summary>
    public class TestSetTestCase
    {
        public string TestCaseName { get; set; }
        public DirectoryInfo TestCaseDirectory { get; set; }

        public override string ToString()
        {
            return TestCaseName;
        }
    }
}
